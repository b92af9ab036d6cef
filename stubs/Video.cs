// Stand-in for XNA's Video and VideoPlayer, which MonoGame's DesktopGL build does not have. The
// game declares a Video and makes a VideoPlayer but plays nothing, so these hold nothing.
namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
    }

    public sealed class VideoPlayer
    {
    }
}
