/*
 * Holds game-wide static state and helpers: graphics and content managers, camera info, the
 * current map, the human player, a shared Random, audio objects and scoring. initialize must run
 * first, because LoadContent, the window queries, load and the audio setters all use the managers
 * and engine it stores. Scoring works as a combo: each scored point is scaled by a multiplier that
 * grows with every score. Crossing a multiple of the map's neutron points goal spawns neutrons.
 * reset_score_multiplier ends the combo and can hand its totals to the map for display. Mouse
 * helpers convert screen coordinates to scene coordinates through the stored camera info.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Nucleon
{
    // global variables and methods
    // should be initialized at the start of the game
    public static class Global
    {
        /// <summary>
        /// Read by get_mouse_x and get_mouse_y to undo padding, zoom and scrolling.
        /// </summary>
        static Camera.Info m_camera = new Camera.Info();

        /// <summary>
        /// Null until initialize; every method using it depends on initialize having run.
        /// </summary>
        static GraphicsDeviceManager m_graphics_dm;
        static ContentManager m_content_manager;

        /// <summary>
        /// score spawns neutrons on whichever map is current, so set_map also redirects spawning.
        /// </summary>
        static Map m_map = new Map();

        public static Player player_1;               // human player
        public static Random random = new Random();

        // for the score
        static float m_score_multiplier = 1f;
        /// <summary>
        /// Number of score calls since the last reset, and the summed multiplied points for that
        /// run.
        /// </summary>
        static int m_combo = 0;
        static float m_combo_score = 0f;

        // for the Game Over screen
        static float m_score = 0;
        /// <summary>
        /// score raises this whenever the running score passes it.
        /// </summary>
        static float m_highScore = 0;

        // volume level (1.0 = 100%)
        public static float volume_level = 1;

        public static bool game_over = false;
        public static bool display_trial_mode_screen = false;

        /// <summary>
        /// Read by Control through Controller to choose which gamepad is polled.
        /// </summary>
        private static PlayerIndex controllingPlayer;

        public static float Score
        {
            get { return m_score; }
            set { m_score = value; }
        }

        public static float HighScore
        {
            get { return m_highScore; }
            set { m_highScore = value; }
        }

        public static PlayerIndex Controller
        {
            get { return controllingPlayer; }
            set { controllingPlayer = value; }
        }

        public static void initialize(
            GraphicsDeviceManager graphics_dm,
            ContentManager content_manager)
        {
            m_graphics_dm = graphics_dm;
            m_content_manager = content_manager;

            // Need to change the window size to match the pixel count, which is 1280x720.
            float scale_factor = 1.0f;
            // With the scale factor at 1.0, the back buffer is requested at the fixed scene size,
            // 1280 by 720.
            int width = (int)MathExt.round(scale_factor * Global.get_scene_width());
            int height = (int)MathExt.round(scale_factor * Global.get_scene_height());

            // These are preferences the GraphicsDeviceManager applies when it creates or resets
            // the device.
            m_graphics_dm.PreferredBackBufferWidth = width;
            m_graphics_dm.PreferredBackBufferHeight = height;

            // sound stuff
            engine = new AudioEngine("Content\\Audio\\Nucleon.xgs");
            // Both banks attach to the engine created just before, so the engine must exist first.
            soundBank = new SoundBank(engine, "Content\\Audio\\nSoundBank.xsb");
            waveBank = new WaveBank(engine, "Content\\Audio\\nWaveBank.xwb");


            Action.initialize(content_manager);
        }

        // MUST be called after initialize
        public static void LoadContent()
        {
            m_pixel = m_content_manager.Load<Texture2D>("Pixel");
        }

        public static int get_window_width()
        {
            // The real back buffer size, which can differ from the fixed scene size returned
            // below.
            return m_graphics_dm.GraphicsDevice.PresentationParameters.BackBufferWidth;
        }

        public static int get_window_height()
        {
            return m_graphics_dm.GraphicsDevice.PresentationParameters.BackBufferHeight;
        }

        public static int get_scene_width()
        {
            return 1280;
        }

        public static int get_scene_height()
        {
            return 720;
        }

        public static Rectangle get_title_safe_rectangle()
        {
            return m_graphics_dm.GraphicsDevice.Viewport.TitleSafeArea;
        }

        public static void set_window_width(int width)
        {
            m_graphics_dm.GraphicsDevice.PresentationParameters.BackBufferWidth = width;
        }

        public static void set_window_height(int height)
        {
            m_graphics_dm.GraphicsDevice.PresentationParameters.BackBufferHeight = height;
        }

        public static Camera.Info get_camera_info()
        {
            return m_camera;
        }

        public static void set_camera_info(Camera.Info camera)
        {
            m_camera = camera;
        }

        public static void load(Character c)
        {
            c.LoadContent(m_content_manager);
        }

        public static GraphicsDeviceManager get_graphics_device_manager()
        {
            return m_graphics_dm;
        }

        public static ContentManager get_content_manager()
        {
            return m_content_manager;
        }

        public static SpriteFont load(string s)
        {
            return m_content_manager.Load<SpriteFont>(s);
        }

        public static Map get_map()
        {
            return m_map;
        }

        public static void set_map(Map map)
        {
            m_map = map;
        }

        public static float get_mouse_x()
        {
            // Screen to scene: with mouse x 700, padding 40, zoom 2 and screen position 100, the
            // result is (700 - 40) / 2 - 100 = 230.
            return (Mouse.GetState().X - m_camera.get_padding_shift().X) / m_camera.get_zoom_ratio() - m_camera.get_screen_position().X;
        }

        public static float get_mouse_y()
        {
            return (Mouse.GetState().Y - m_camera.get_padding_shift().Y) / m_camera.get_zoom_ratio() - m_camera.get_screen_position().Y;
        }

        // score a point
        public static void score(float points_worth)
        {
            // We use these two variables to determine whether we should make a new neutron and spawn it.
            int score_multiplied_factor_beginning = (int)Math.Floor(m_score / m_map.m_neutron_spawn_points_goal);

            // The multiplier is applied before it grows, so each increase affects only later
            // points.
            float total_score = m_score_multiplier * points_worth;

            ++m_combo;
            m_combo_score += total_score;
            m_score += total_score;
            m_score_multiplier += Map.m_score_multiplier_increase_rate;

            int score_multiplied_factor_end = (int)Math.Floor(m_score / m_map.m_neutron_spawn_points_goal);
            // One neutron per goal multiple crossed: with a goal of 100, the score going from 190
            // to 220 gives floor 1 to floor 2, so one spawn; a drop gives a negative count and no
            // spawn.
            for (int i = score_multiplied_factor_end - score_multiplied_factor_beginning; i > 0; --i)
                m_map.spawn_neutron();

            if (Score > HighScore)
            {
                HighScore = Score;
            }
        }

        public static void reset_score_multiplier()
        {
            // A combo display is only sent when at least one point was scored since the last
            // reset.
            if (m_combo > 0)
            {
                get_map().set_combo_score_display(m_combo_score, m_combo);
            }

            Global.reset_score_multiplier_without_display();
        }

        public static void reset_score_multiplier_without_display()
        {
            m_score_multiplier = 1.0f;
            m_combo = 0;
            m_combo_score = 0.0f;
        }

        public static void LoadContent(Sprite sprite)
        {
            sprite.LoadContent(m_content_manager);
        }

        public static void enter_full_screen_mode()
        {
            // ToggleFullScreen switches the mode each call, so calling this twice returns to
            // windowed mode; the map is then resized with null arguments.
            m_graphics_dm.ToggleFullScreen();
            m_map.resize_map(null, null);
        }

        // sound
        public static AudioEngine engine;
        public static SoundBank soundBank;
        public static WaveBank waveBank;

        public static void set_volume(float volume)
        {
            // The same volume is applied to five named categories from the audio project loaded in
            // initialize.
            engine.GetCategory("Global").SetVolume(volume);
            engine.GetCategory("Default").SetVolume(volume);
            engine.GetCategory("nonstreamed music").SetVolume(volume);
            engine.GetCategory("Music").SetVolume(volume);
            engine.GetCategory("Apoc").SetVolume(volume);
         }

        public static void set_opening_volume(float volume)
        {
            // Only the non-streamed music category changes here; the others keep their level.
            engine.GetCategory("nonstreamed music").SetVolume(volume);

        }


        // method to check if mouse is within window
        public static bool mouse_is_within_window()
        {
            // get the current mouse position
            MouseState mouse_state = Mouse.GetState();
            return is_within_window(new Vector2(mouse_state.X, mouse_state.Y));
        }

        // method to check if point is within window
        public static bool is_within_window(Vector2 point)
        {
            // Bounds are inclusive, so in a 1280-wide window x = 1280 still counts as inside.
            return (point.X >= 0
                    && point.Y >= 0
                    && point.X <= get_window_width()
                    && point.Y <= get_window_height());
        }

        public static int num_units = 0;
		
        ///mini map
		public static Texture2D m_pixel;
		
		/// <summary>
		/// Static initializers run before the first use of any Global static field, so these
		/// shadows are constructed before initialize stores the content manager.
		/// </summary>
		public static Character shadow1 = Character.construct(Map.ELECTRON_AFTERIMAGE_1);
		public static Character shadow2 = Character.construct(Map.ELECTRON_AFTERIMAGE_2);
    }
}
