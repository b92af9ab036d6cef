using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Nucleon
{
#if WINDOWS || XBOX
    public static class Program
    {
        private static void Main(string[] args)
        {
            Run<Game1>();
        }

        public static void Run<T>() where T : Game, new()
        {
            if (Debugger.IsAttached)
            {
                try
                {
                    using (Game game = new T()) { game.Run(); }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);

                    // let the game run so that it can debug
                    Game game = new T();
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (Game game = new T()) { game.Run(); }
                }
                catch (Exception e)
                {
                    using (Game game = new ExceptionGame(e))
                    { game.Run(); }
                }
            }
        }
    }
#endif
}
