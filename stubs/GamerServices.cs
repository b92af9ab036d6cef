// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the Xbox sign-in, guide and
// marketplace services), which MonoGame does not have. Nobody is signed in, no guide is shown, the
// game is in trial mode (unpaid) and the marketplace buys nothing; only a test may mark it bought.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }

        public static bool IsTrialMode { get; internal set; } = true;

        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public enum GamerPresenceMode
    {
        AtMenu,
        Score,
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }

        public int PresenceValue { get; set; }
    }

    public abstract class Gamer
    {
        public static IReadOnlyList<SignedInGamer> SignedInGamers { get; } = new List<SignedInGamer>();
    }

    public class SignedInGamer : Gamer
    {
        public GamerPresence Presence { get; } = new GamerPresence();
    }
}
