using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nucleon.Tests
{
    /// <summary>
    /// Runs the real Game1 with a script that plays it: the script runs once a frame after the game
    /// has drawn, presses keys and pad buttons as SDL input, and reads what was drawn.
    /// </summary>
    public sealed class GameRun : DrawableGameComponent
    {
        public const int SDL_BUTTON_A = 0, SDL_BUTTON_B = 1, SDL_BUTTON_START = 6, SDL_BUTTON_DPAD_UP = 11, SDL_BUTTON_DPAD_DOWN = 12, SDL_BUTTON_DPAD_LEFT = 13;

        // Menu layout and placeholder colours (src/Content): button rows and their centres.
        public static readonly int[] MENU_ROWS = { 0, 362, 424, 483, 542 };
        public static readonly Color HIGHLIGHTED = new Color(0xf0, 0xc0, 0x40), NOT_HIGHLIGHTED = new Color(0x60, 0x70, 0xa0);
        public static readonly Color MENU_BACKGROUND = new Color(0x28, 0x38, 0x58), GAME_BACKGROUND = new Color(0x18, 0x20, 0x30);

        private const int FRAME_LIMIT = 60 * 120;

        private static readonly Dictionary<Keys, int> SDL_KEYCODES = new Dictionary<Keys, int>
        {
            { Keys.Enter, 13 }, { Keys.Escape, 27 }, { Keys.Space, 32 }, { Keys.W, 'w' }, { Keys.S, 's' },
            { Keys.Right, 0x4000004F }, { Keys.Left, 0x40000050 }, { Keys.Down, 0x40000051 }, { Keys.Up, 0x40000052 },
            { Keys.LeftShift, 0x400000E1 },
        };

        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_PushEvent(byte[] sdl_event);
        [DllImport("libSDL2-2.0.so.0")] private static extern int SDL_SetWindowInputFocus(IntPtr window);

        public readonly Game1 game;
        /// <summary>
        /// The game's time at this frame; several updates may run between two frames.
        /// </summary>
        public double seconds;
        private readonly IEnumerator<int> m_steps;
        private readonly List<System.Action> m_releases = new List<System.Action>();
        private int m_wait;
        private int m_frames;
        private ExceptionDispatchInfo m_failure;

        private GameRun(Game1 game, Func<GameRun, IEnumerable<int>> script) : base(game)
        {
            this.game = game;
            m_steps = script(this).GetEnumerator();
        }

        /// <summary>
        /// Plays one run of the game to the end of the script (or until the game exits) in a process
        /// of its own, as the program runs. The save folder is data_home, or a new empty one.
        /// </summary>
        public static void play(Func<GameRun, IEnumerable<int>> script, string data_home = null)
        {
            using (Process process = launch(script.Method, data_home))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(180000))
                {
                    process.Kill();
                }
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, output.Result + errors.Result);
            }
        }

        /// <summary>
        /// Starts this assembly's Main on the method, with the README's settings for a machine with
        /// no sound card and no gamepad under Xvfb.
        /// </summary>
        public static Process launch(MethodInfo method, string data_home = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(typeof(GameRun).Assembly.Location);
            start.ArgumentList.Add(method.DeclaringType.FullName);
            start.ArgumentList.Add(method.Name);
            start.Environment["XDG_DATA_HOME"] = data_home ?? new_data_home();
            start.Environment[GamePadStandIn.VARIABLE] = "1";
            start.Environment["ALSOFT_DRIVERS"] = "null";
            start.Environment["SDL_VIDEO_X11_FORCE_EGL"] = "1";
            start.Environment["LD_PRELOAD"] = "libGLdispatch.so.0";
            return Process.Start(start);
        }

        /// <summary>
        /// The process that launch starts: runs the named script against a new Game1, or the named
        /// method as it is.
        /// </summary>
        public static int Main(string[] args)
        {
            MethodInfo method = typeof(GameRun).Assembly.GetType(args[0]).GetMethod(args[1], BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            try
            {
                if (method.GetParameters().Length == 0)
                {
                    method.Invoke(null, null);
                    return 0;
                }
                using (Game1 game = new Game1())
                {
                    GameRun run = new GameRun(game, (Func<GameRun, IEnumerable<int>>)method.CreateDelegate(typeof(Func<GameRun, IEnumerable<int>>)));
                    game.Components.Add(run);
                    game.Run();
                    run.m_failure?.Throw();
                }
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                return 1;
            }
        }

        public static string data_home_with_save(string contents)
        {
            string data_home = new_data_home();
            Directory.CreateDirectory(Path.Combine(data_home, "Nucleon"));
            File.WriteAllText(Path.Combine(data_home, "Nucleon", "highscores.sav"), contents);
            return data_home;
        }

        public static string new_data_home()
        {
            string folder = Path.Combine(Path.GetTempPath(), "nucleon-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public override void Draw(GameTime game_time)
        {
            seconds = game_time.TotalGameTime.TotalSeconds;
            if (m_frames++ == 0)
            {
                SDL_SetWindowInputFocus(game.Window.Handle);
            }
            if (m_frames > FRAME_LIMIT)
            {
                m_failure = ExceptionDispatchInfo.Capture(new TimeoutException("The script did not finish within " + FRAME_LIMIT + " frames."));
                game.Exit();
                return;
            }

            foreach (System.Action release in m_releases)
            {
                release();
            }
            m_releases.Clear();

            if (--m_wait > 0)
            {
                return;
            }
            try
            {
                if (m_steps.MoveNext())
                {
                    m_wait = m_steps.Current;
                    return;
                }
            }
            catch (Exception exception)
            {
                // Thrown again once the game has ended the usual way.
                m_failure = ExceptionDispatchInfo.Capture(exception);
            }
            game.Exit();
        }

        public void hold(Keys key, bool is_down)
        {
            byte[] sdl_event = new byte[56];
            BitConverter.TryWriteBytes(sdl_event.AsSpan(0), is_down ? 0x300 : 0x301);
            sdl_event[12] = (byte)(is_down ? 1 : 0);
            BitConverter.TryWriteBytes(sdl_event.AsSpan(20), SDL_KEYCODES[key]);
            SDL_PushEvent(sdl_event);
        }

        /// <summary>
        /// Presses the key for one frame; the script should wait two frames before the next press.
        /// </summary>
        public void press(Keys key)
        {
            hold(key, true);
            m_releases.Add(() => hold(key, false));
        }

        public void press_button(int sdl_button)
        {
            GamePadStandIn.set_button(sdl_button, true);
            m_releases.Add(() => GamePadStandIn.set_button(sdl_button, false));
        }

        public IEnumerable<int> hold_for(Keys key, double duration)
        {
            hold(key, true);
            double pressed = seconds;
            while (seconds < pressed + duration) yield return 1;
            hold(key, false);
            yield return 2;
        }

        public IEnumerable<int> wait(double duration)
        {
            double start = seconds;
            while (seconds < start + duration) yield return 1;
        }

        public static Character electron
        {
            get { return Global.player_1.get_character(); }
        }

        /// <summary>
        /// Where the storage stand-in keeps the game's save file in this run.
        /// </summary>
        public static string save_file
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Nucleon", "highscores.sav"); }
        }

        public static float saved_score()
        {
            try
            {
                string text = File.ReadAllText(save_file);
                int start = text.IndexOf("<Score>") + 7;
                return float.Parse(text.Substring(start, text.IndexOf("</Score>") - start), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return float.NaN;
            }
        }

        public Color pixel(int x, int y)
        {
            Color[] data = new Color[1];
            GraphicsDevice.GetBackBufferData(new Rectangle(x, y, 1, 1), data, 0, 1);
            return data[0];
        }

        public void dump(string path)
        {
            int w = GraphicsDevice.PresentationParameters.BackBufferWidth, h = GraphicsDevice.PresentationParameters.BackBufferHeight;
            Color[] data = new Color[w * h];
            GraphicsDevice.GetBackBufferData(data);
            using (var t = new Texture2D(GraphicsDevice, w, h)) { t.SetData(data); using (var f = System.IO.File.Create(path)) t.SaveAsPng(f, w, h); }
        }

        /// <summary>
        /// Draws the sprite by itself, through the camera, onto a clear 1280x720 target.
        /// </summary>
        public Color[] draw_alone(Sprite sprite, Camera.Info camera)
        {
            RenderTarget2D target = new RenderTarget2D(GraphicsDevice, 1280, 720);
            SpriteBatch sprite_batch = new SpriteBatch(GraphicsDevice);
            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Transparent);
            sprite_batch.Begin();
            sprite.Draw(camera, sprite_batch);
            sprite_batch.End();
            GraphicsDevice.SetRenderTarget(null);
            Color[] drawn = new Color[1280 * 720];
            target.GetData(drawn);
            return drawn;
        }

        public bool has_text(Rectangle region, Color font)
        {
            Color[] data = new Color[region.Width * region.Height];
            GraphicsDevice.GetBackBufferData(region, data, 0, data.Length);
            return data.Any(color => near(color, font));
        }

        public static bool near(Color a, Color b)
        {
            return Math.Abs(a.R - b.R) <= 8 && Math.Abs(a.G - b.G) <= 8 && Math.Abs(a.B - b.B) <= 8;
        }

        /// <summary>
        /// The highlighted main menu item, read from the button rows as drawn.
        /// </summary>
        public int highlighted_item()
        {
            int item = 0;
            for (int i = 1; i <= 4; i++)
            {
                if (near(pixel(640, MENU_ROWS[i] + 20), HIGHLIGHTED))
                {
                    Assert.Equal(0, item);
                    item = i;
                }
            }
            return item;
        }

        /// <summary>
        /// Skips the splash and every fade and presses start, as a player in a hurry does, and
        /// waits until the four menu buttons are drawn.
        /// </summary>
        public IEnumerable<int> to_menu()
        {
            while (!near(pixel(640, MENU_ROWS[4] + 20), NOT_HIGHLIGHTED) && !near(pixel(640, MENU_ROWS[4] + 20), HIGHLIGHTED))
            {
                press(Keys.Enter);
                yield return 3;
            }
            // The last fade may still be finishing.
            yield return 5;
        }

        public IEnumerable<int> start_session()
        {
            foreach (int frames in to_menu()) yield return frames;
            press(Keys.Enter);
            yield return 3;
            Assert.True(Global.get_map().m_game_session_started);
        }
    }
}
