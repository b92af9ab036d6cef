/*
 * Runs the whole game loop as a state machine that moves from a splash icon, to a menu-background
 * fade, to a pulsing press-start prompt, to four menu buttons fading in one after another, and
 * then to the main menu, instructions, scrolling credits or a game session with pause and
 * trial-mode screens. Update picks the first stage whose field is still set, advances it and
 * returns early, and Draw walks the same chain to choose what to render. Button presses are
 * detected as edges against the prev_* snapshots, so every exit from Update refreshes them. The
 * high score is kept in an XML-serialized SaveGameData read and written on thread-pool threads,
 * which report progress through storage_string for Draw to show.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Threading;
using System.IO;
using System.Xml.Serialization;

namespace Nucleon
{

    public class Game1 : Game
    {
        /// <summary>
        /// Fade rate and hold time handed to the Action cause that makes the press-start prompt
        /// fade in and out on each cycle.
        /// </summary>
        private const int PRESS_START_FADE_RATE = 325;
        private const float PRESS_START_DISPLAY_DURATION = 0.8f;

        /// <summary>
        /// Layout Y coordinates in the fixed 1280x720 menu space. The prompt and the credits button
        /// share 483, but the prompt is only drawn before Start is pressed and the credits button
        /// only after.
        /// </summary>
        private const int PROMPT_START_Y = 483;
        private const int STARTGAME_Y = 362;
        private const int INSTRUCTION_Y = 424;
        private const int CREDITS_Y = 483;
        private const int EXIT_Y = 542;
        /// <summary>
        /// Menu indexes run 1 to 4 (start, instructions, credits, exit), and moving past either end
        /// wraps around.
        /// </summary>
        private const int maxMenuItemNumber = 4;
        /// <summary>
        /// Scale applied to every menu button texture. Buttons are centred as (1280 - 0.3 * width)
        /// / 2, so a 1000-pixel-wide texture is drawn 300 wide at x = 490.
        /// </summary>
        private const float menuCompressionRatio = 0.3f;
        /// <summary>
        /// The pause menu has two items: 1 resumes and 2 quits to the main menu.
        /// </summary>
        private const int max_pause_menu_item = 2;
        private const string SAVING_STRING = "Saving...Do Not Disconnect!";
        private const string LOADING_STRING = "Loading...";
        private const string MENU_BACKGROUND_TEXTURE = "Textures\\Menu\\Background";
        private const string CREDITS_BACKGROUND_TEXTURE = "background-notext";

        /// <summary>
        /// Static, so the chosen item survives each load_menu rebuild. load_menu reads it to decide
        /// which fade-in texture is the highlighted one.
        /// </summary>
        private static int menuItemChosen = 1;
        private static bool isInstructionMenuShown = false;
        private static bool isCreditsVideoShown = false;
        private static bool is_paused = false;

        private static int pause_menu_item_chosen = 1;
        /// <summary>
        /// Status text written by the thread-pool save and load workers and drawn by Draw every
        /// frame. complete_storage_action resets it.
        /// </summary>
        private static string storage_string = "";
        /// <summary>
        /// Input snapshots from the previous Update. The is_*_new helpers compare the live state
        /// against these to report only the first frame of a press.
        /// </summary>
        private KeyboardState prev_keyboard_state = Keyboard.GetState();
        private MouseState prev_mouse_state;
        private GamePadState prev_gamepad_state = GamePad.GetState(Global.Controller);
        private GamePadState pause_prev_gamepad_state;
        private GamePadState gamepad_state;
        private SpriteBatch sprite_batch;
        private Character startMenu = Character.construct();
        private List<Sprite> menuList = new List<Sprite>();
        private Sprite menuBackground;
        private Sprite instructionBackground;
        /// <summary>
        /// Each button field points at either its NHL or HL variant. Highlighting swaps the
        /// reference rather than changing any texture.
        /// </summary>
        private Sprite startBtn;
        private Sprite startBtnNHL;
        private Sprite startBtnHL;
        private Sprite instructionBtn;
        private Sprite instructionBtnNHL;
        private Sprite instructionBtnHL;
        private Sprite exitBtn;
        private Sprite exitBtnNHL;
        private Sprite exitBtnHL;
        private Sprite creditsBtn;
        private Sprite creditsBtnNHL;
        private Sprite creditsBtnHL;
        private Sprite creditsBackground;
        private Sprite pauseBackground;
        private Sprite resumeBtn;
        private Sprite resumeBtnNHL;
        private Sprite resumeBtnHL;
        private Sprite pExitBtn;
        private Sprite pExitBtnNHL;
        private Sprite pExitBtnHL;
       
        private Video creditsVideo;
        private VideoPlayer videoPlayer;

        private Sprite credits_sprite_part_one;
        private Sprite credits_sprite_part_two;
        private Sprite credits_sprite_filler;
        private Sprite credits_background;
        /// <summary>
        /// Seconds the credits hold still before they start scrolling. Update consumes this before
        /// moving any credit sprites.
        /// </summary>
        private float credits_pause_before_scroll_duration;

        private SpriteFont font;

        /// <summary>
        /// Score label positions are in 1280x720 layout units, and Draw multiplies them by the
        /// current scale.
        /// </summary>
        private Color fontColor = new Color(218, 215, 236, 255);
        private Vector2 lastScorePosition = new Vector2(290, 50);
        private Vector2 highScorePosition = new Vector2(800, 50);

        /// <summary>
        /// Fixed layout size used to centre buttons and to compute background scales, independent
        /// of the real window size.
        /// </summary>
        private float windowWidth;
        private float windowHeight;
        
        private Character team_icon;
        private Character menu_after_icon;

        /// <summary>
        /// Fade-in characters, one per menu stage. Update sets each to null when its fade ends or
        /// is skipped, and that null is what moves both Update and Draw to the next stage.
        /// </summary>
        private Character fadeInOutPressStart;
        private Character fadeInStartGame;
        private Character fadeInInstruction;
        private Character fadeInCredits;
        private Character fadeInExitGame;

        /// <summary>
        /// Pending storage-selector operation, started and then polled by load_saved_data.
        /// </summary>
        IAsyncResult result;
        private bool is_directory_established = false;
        /// <summary>
        /// Guards load_saved_data so the storage selector is requested only once, unless
        /// LoadSavedData resets it after an exception.
        /// </summary>
        private bool is_guide_begun = false;
        private StorageDevice storage_device;

        /// <summary>
        /// Buttons that claim a controller. Only Start is listed, so the first pad seen holding
        /// Start becomes Global.Controller.
        /// </summary>
        private Buttons[] establishing_buttons = {Buttons.Start};
        private bool is_controller_established = false;

        private Sprite trialModeScreen;
        private Sprite trialModeTextScreen;
        /// <summary>
        /// Set when the marketplace has been requested from the trial screen. On the next visible
        /// frame the trial branch then resolves the screen instead of fading it.
        /// </summary>
        private bool has_shown_market_place = false;
        /// <summary>
        /// Becomes true after the first frame of the prompt stage. Start is not checked on that
        /// frame, and Draw waits for this flag before showing the prompt.
        /// </summary>
        private bool m_prompt_user_for_press_start = false;
        private bool m_user_has_press_start = false;

        /// <summary>
        /// Static flag raised by OnExiting, which ends the garbage_collect loop.
        /// </summary>
        public static bool m_is_exiting_game = false;

        SpriteBatch fadeoutBatch;
        float render_width;
        float render_height;
        /// <summary>
        /// Off-screen target handed to the map's Draw. Its size is set in initialize_render_target.
        /// </summary>
        RenderTarget2D render_target;
        bool m_already_playing_introductory_music;
        /// <summary>
        /// Latches once the storage selector has completed, after which LoadSavedData stops
        /// polling.
        /// </summary>
        bool m_has_loaded_save_data = false;
        int alphaCounter;



        /// <summary>
        /// The only data persisted: one high score that XmlSerializer writes and reads as the
        /// public Score field.
        /// </summary>
        public struct SaveGameData
        {
            public float Score;
        };

        /// <summary>
        /// Content paths resolve under "Content". The graphics device manager is created here so
        /// that it exists before the framework calls Initialize. GamerServicesComponent backs the
        /// Guide, storage selector and SignedInGamers calls used later.
        /// </summary>
        public Game1()
        {
            Content.RootDirectory = "Content";
            Global.initialize(new GraphicsDeviceManager(this), Content);
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Builds the map and all full-screen sprites before base.Initialize, because
        /// base.Initialize calls LoadContent, which needs menuBackground and the map. Backgrounds
        /// use Math.Max of the two axis ratios so the image covers all of 1280x720. A 1024x768
        /// texture gets ratios 1.25 and 0.9375, is scaled 1.25, and overflows vertically.
        /// </summary>
        protected override void Initialize()
        {
            fadeoutBatch = new SpriteBatch(GraphicsDevice);
            // The map is registered with Global before resize_map runs, and Global.get_map() is
            // used throughout the rest of the class.
            Map m = new Map();
            Global.set_map(m);
            m.resize_map(null, null);

            windowWidth = 1280;
            windowHeight = 720;
            menuBackground = new Sprite(Content, MENU_BACKGROUND_TEXTURE);
            menuBackground.set_position(0, 0, 1f);
            float widthRatio = windowWidth / menuBackground.get_width();
            float heightRatio = windowHeight / menuBackground.get_height();
            menuBackground.set_scale(Math.Max(widthRatio, heightRatio));

            credits_background = new Sprite(Content, CREDITS_BACKGROUND_TEXTURE);
            credits_background.set_position(0, 0, 1f);
            widthRatio = windowWidth / credits_background.get_width();
            heightRatio = windowHeight / credits_background.get_height();
            credits_background.set_scale(Math.Max(widthRatio, heightRatio));

            // The first menu build includes the splash icon. Every later rebuild passes false.
            load_menu(true);

            instructionBackground = new Sprite(Content, "Textures\\Menu\\nucleon-instructions-XBOX");
            instructionBackground.set_position(0,0, 1f);
            widthRatio = windowWidth/ instructionBackground.get_width();
            heightRatio = windowHeight / instructionBackground.get_height();
            instructionBackground.set_scale(Math.Max(widthRatio, heightRatio));

            pauseBackground = new Sprite(Content, "Textures\\Menu\\PauseBackground");
            pauseBackground.set_position(0, 0, 1f);
            widthRatio = windowWidth / pauseBackground.get_width();
            heightRatio = windowHeight / pauseBackground.get_height();
            pauseBackground.set_scale(Math.Max(widthRatio, heightRatio));

            creditsBackground = new Sprite(Content, "Textures\\Menu\\CreditsBtnNHL");
            creditsBackground.set_position(0, 0, 1f);
            widthRatio = windowWidth / creditsBackground.get_width();
            heightRatio = windowHeight / creditsBackground.get_height();
            // Unlike the other backgrounds, this one is stretched by separate width and height
            // ratios, so it fills 1280x720 exactly and ignores its aspect ratio.
            creditsBackground.set_scale(widthRatio, heightRatio);


            trialModeScreen = new Sprite(Content, "nucleus-bgcolor-1080p");
            trialModeScreen.set_position(0, 0, 1f);
            widthRatio = windowWidth / trialModeScreen.get_width();
            heightRatio = windowHeight / trialModeScreen.get_height();
            trialModeScreen.set_scale(Math.Max(widthRatio, heightRatio));
            // The trial overlays start fully transparent. Update raises their Transparency while
            // the trial screen is requested.
            trialModeScreen.Transparency = 0;

            trialModeTextScreen = new Sprite(Content, "Nucleon_TrialModeText");
            trialModeTextScreen.set_position(0, 0, 1f);
            widthRatio = windowWidth / trialModeTextScreen.get_width();
            heightRatio = windowHeight / trialModeTextScreen.get_height();
            trialModeTextScreen.set_scale(Math.Max(widthRatio, heightRatio));
            trialModeTextScreen.Transparency = 0;

            fadeInOutPressStart = Character.construct("Textures\\Menu\\press-start");
            fadeInOutPressStart.LoadContent(Content);
            fadeInOutPressStart.Transparency = 0;
            // The prompt is centred like the buttons. It is marked dead so that the first
            // FadeInOutForeverHandler call revives it and queues its first fade cycle.
            fadeInOutPressStart.set_position((windowWidth - menuCompressionRatio * fadeInOutPressStart.get_width()) / 2, PROMPT_START_Y, 0);
            fadeInOutPressStart.set_scale(menuCompressionRatio);
            fadeInOutPressStart.dies(); // set initial character condition to dead

            videoPlayer = new VideoPlayer();
            
            Window.Title = "Nucleon";
            Window.AllowUserResizing = true;
            // Window resizes call the map's resize_map. Initialize and every Draw also call it
            // directly with null arguments.
            Window.ClientSizeChanged += new EventHandler<EventArgs>(Global.get_map().resize_map);

            try
            {
                // Errors during base initialisation are printed and passed on, so start-up stops
                // and Program shows them.
                base.Initialize();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                throw;
            }

        }

        /// <summary>
        /// Raises the static exit flag before the framework shuts down, so the garbage_collect loop
        /// can stop.
        /// </summary>
        protected override void OnExiting(Object sender, EventArgs args)
        {
            m_is_exiting_game = true;
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Rebuilds the menu visuals after clearing the recycle stacks of Character, ParticleEffect
        /// and Action.Cause. It runs at start-up, when credits or instructions close, and when a
        /// session ends. The fade-in characters are recreated, so the button fade chain replays
        /// each time.
        /// </summary>
        private void load_menu(bool load_splash_screen)
        {
            Character.clear_recycle_stack();
            ParticleEffect.clear_recycle_stack();
            Action.Cause.clear_recycle_stack();

            // Only the start-up call shows a real splash. Otherwise team_icon is created already
            // dead: Draw skips it, and once the splash delay has run out, the next Update hands
            // straight to the menu-background fade.
            if (load_splash_screen)
            {
                //set splash screen
                team_icon = Character.construct(Map.TEAM_ICON_TEXTURE_NAME);
                team_icon.LoadContent(Content);
                team_icon.Transparency = 0;
                team_icon.set_position_offset(team_icon.get_width() / 2.0f, team_icon.get_height() / 2.0f);
                team_icon.set_planar_position(windowWidth / 2, 340);
                team_icon.set_scale(Map.TEAM_ICON_SCALE);
            }
            else
            {
                team_icon = Character.construct(Map.TEAM_ICON_TEXTURE_NAME);
                team_icon.dies(); // set initial character condition to dead
            }

            // The background fade character. It is not alive-checked here; Update nulls it when
            // its fade cause ends.
            menu_after_icon = Character.construct(MENU_BACKGROUND_TEXTURE);
            menu_after_icon.LoadContent(Content);
            float widthRatio = windowWidth / menu_after_icon.get_width();
            float heightRatio = windowHeight / menu_after_icon.get_height();
            menu_after_icon.Transparency = 0;
            menu_after_icon.set_position(0, 0, 1f);
            menu_after_icon.set_scale(Math.Max(widthRatio, heightRatio));

            startBtnNHL = new Sprite(Content, "Textures\\Menu\\StartBtnNHL");
            startBtnNHL.set_position((windowWidth - menuCompressionRatio * startBtnNHL.get_width()) / 2, STARTGAME_Y, 0);
            startBtnNHL.set_scale(menuCompressionRatio);

            startBtnHL = new Sprite(Content, "Textures\\Menu\\StartBtnHL");
            startBtnHL.set_position((windowWidth - menuCompressionRatio * startBtnHL.get_width()) / 2, STARTGAME_Y, 0);
            startBtnHL.set_scale(menuCompressionRatio);

            // This assignment is temporary. update_menu_button_highlight at the end of load_menu
            // sets the final highlighted reference.
            startBtn = startBtnHL;

            resumeBtnNHL = new Sprite(Content, "Textures\\Menu\\ResumeBtnNHL");
            resumeBtnNHL.set_position((windowWidth - menuCompressionRatio * resumeBtnNHL.get_width()) / 2, STARTGAME_Y, 0);
            resumeBtnNHL.set_scale(menuCompressionRatio);

            resumeBtnHL = new Sprite(Content, "Textures\\Menu\\ResumeBtnHL");
            resumeBtnHL.set_position((windowWidth - menuCompressionRatio * resumeBtnHL.get_width()) / 2, STARTGAME_Y, 0);
            resumeBtnHL.set_scale(menuCompressionRatio);

            resumeBtn = resumeBtnHL;

            pExitBtnNHL = new Sprite(Content, "Textures\\Menu\\ExitBtnNHL");
            pExitBtnNHL.set_position((windowWidth - menuCompressionRatio * pExitBtnNHL.get_width()) / 2, INSTRUCTION_Y, 0);
            pExitBtnNHL.set_scale(menuCompressionRatio);

            pExitBtnHL = new Sprite(Content, "Textures\\Menu\\ExitBtnHL");
            pExitBtnHL.set_position((windowWidth - menuCompressionRatio * pExitBtnHL.get_width()) / 2, INSTRUCTION_Y, 0);
            pExitBtnHL.set_scale(menuCompressionRatio);

            pExitBtn = pExitBtnNHL;

            // The fading start button uses the highlighted texture only if item 1 is chosen, so
            // the fade matches the highlight left by update_menu_button_highlight. The other three
            // fade-ins do the same for items 2, 3 and 4.
            fadeInStartGame = Character.construct((menuItemChosen == 1) ? "Textures\\Menu\\StartBtnHL" : "Textures\\Menu\\StartBtnNHL");
            fadeInStartGame.LoadContent(Content);
            fadeInStartGame.Transparency = 0;
            // Each fade-in character takes the position of its static button, so the swap to the
            // static sprite after the fade is seamless.
            fadeInStartGame.set_position(startBtn.get_position());
            fadeInStartGame.set_scale(menuCompressionRatio);

            instructionBtnNHL = new Sprite(Content, "Textures\\Menu\\InstructionsBtnNHL");
            instructionBtnNHL.set_position((windowWidth - menuCompressionRatio * instructionBtnNHL.get_width()) / 2, INSTRUCTION_Y, 0);
            instructionBtnNHL.set_scale(menuCompressionRatio);

            instructionBtnHL = new Sprite(Content, "Textures\\Menu\\InstructionsBtnHL");
            instructionBtnHL.set_position((windowWidth - menuCompressionRatio * instructionBtnHL.get_width()) / 2, INSTRUCTION_Y, 0);
            instructionBtnHL.set_scale(menuCompressionRatio);

            instructionBtn = instructionBtnNHL;

            fadeInInstruction = Character.construct((menuItemChosen == 2) ? "Textures\\Menu\\InstructionsBtnHL" : "Textures\\Menu\\InstructionsBtnNHL");
            fadeInInstruction.LoadContent(Content);
            fadeInInstruction.Transparency = 0;
            fadeInInstruction.set_position(instructionBtn.get_position());
            fadeInInstruction.set_scale(menuCompressionRatio);

            creditsBtnNHL = new Sprite(Content, "Textures\\Menu\\CreditsBtnNHL");
            creditsBtnNHL.set_position((windowWidth - menuCompressionRatio * creditsBtnNHL.get_width()) / 2, CREDITS_Y, 0);
            creditsBtnNHL.set_scale(menuCompressionRatio);

            creditsBtnHL = new Sprite(Content, "Textures\\Menu\\CreditsBtnHL");
            creditsBtnHL.set_position((windowWidth - menuCompressionRatio * creditsBtnHL.get_width()) / 2, CREDITS_Y, 0);
            creditsBtnHL.set_scale(menuCompressionRatio);

            creditsBtn = creditsBtnNHL;

            fadeInCredits = Character.construct((menuItemChosen == 3) ? "Textures\\Menu\\CreditsBtnHL" : "Textures\\Menu\\CreditsBtnNHL");
            fadeInCredits.LoadContent(Content);
            fadeInCredits.Transparency = 0;
            fadeInCredits.set_position(creditsBtn.get_position());
            fadeInCredits.set_scale(menuCompressionRatio);

            exitBtnNHL = new Sprite(Content, "Textures\\Menu\\ExitBtnNHL");
            exitBtnNHL.set_position((windowWidth - menuCompressionRatio * exitBtnNHL.get_width()) / 2, EXIT_Y, 0);
            exitBtnNHL.set_scale(menuCompressionRatio);

            exitBtnHL = new Sprite(Content, "Textures\\Menu\\ExitBtnHL");
            exitBtnHL.set_position((windowWidth - menuCompressionRatio * exitBtnHL.get_width()) / 2, EXIT_Y, 0);
            exitBtnHL.set_scale(menuCompressionRatio);

            exitBtn = exitBtnNHL;

            fadeInExitGame = Character.construct((menuItemChosen == 4) ? "Textures\\Menu\\ExitBtnHL" : "Textures\\Menu\\ExitBtnNHL");
            fadeInExitGame.LoadContent(Content);
            fadeInExitGame.Transparency = 0;
            fadeInExitGame.set_position(exitBtn.get_position());
            fadeInExitGame.set_scale(menuCompressionRatio);

            // Wraps and applies the current choice without the highlight sound that UpdateMenu
            // plays.
            update_menu_button_highlight(menuItemChosen);

        }

        /// <summary>
        /// Starts a fresh session: clears the game-over flag, zeroes the score, starts the level
        /// music, loads map content and drops any pending causes.
        /// </summary>
        public void load_game_session()
        {
            Global.game_over = false;
            Global.Score = 0;
            Global.soundBank.PlayCue("BgmLevel");
            Global.get_map().LoadContent(Content);
            Action.clear_causes();
        }

       /// <summary>
       /// Called from base.Initialize after the sprites above exist, so Camera.LoadContent can use
       /// menuBackground and the map's sprites of interest.
       /// </summary>
       protected override void LoadContent()
        {
            sprite_batch = new SpriteBatch(GraphicsDevice);
            Global.LoadContent();

            Camera.LoadContent(menuBackground, Global.get_map().get_sprites_of_interest());
            font = Global.load("Miramonte");

            // Preloads these textures into the ContentManager cache, so later loads by the same
            // name reuse the cached asset instead of reading from disk mid-game.
            Content.Load<Texture2D>("Alpha");
            Content.Load<Texture2D>("Background");
            Content.Load<Texture2D>("Battery");
            Content.Load<Texture2D>("Battery_Bar");
            Content.Load<Texture2D>("Battery_Bar_original");
            Content.Load<Texture2D>("Beta");
            Content.Load<Texture2D>("Capacitor");
            Content.Load<Texture2D>("Capacitor_Bar");
            Content.Load<Texture2D>("electricity sprite sheet");
            Content.Load<Texture2D>("ElectronBody");
            Content.Load<Texture2D>("ElectronShadow01");
            Content.Load<Texture2D>("ElectronShadow02");
            Content.Load<Texture2D>("Gamma");
            Content.Load<Texture2D>("LightningTail");
            Content.Load<Texture2D>("neutron death sprite sheet");
            Content.Load<Texture2D>("Neutron");

            Content.Load<Texture2D>("Pixel");

            Content.Load<Texture2D>("proton death sprite sheet");
            Content.Load<Texture2D>("Proton");
            Content.Load<Texture2D>("start");
            Content.Load<Texture2D>("Team_Awesome_Fabulous_Glow_Icon");
            Content.Load<Texture2D>("Sphere");
            Content.Load<Texture2D>("Particle Effect");
            Content.Load<Texture2D>("creditscontent_01");
            Content.Load<Texture2D>("creditscontent_02");

            // The render target depends on the window size reported by Global, so it is created
            // after Global.LoadContent.
            initialize_render_target();
        }

        protected override void UnloadContent()
        {
        }


        /// <summary>
        /// Polled from Update. load_saved_data returns false until the storage selector completes.
        /// Any exception clears is_guide_begun, so the next poll asks for the selector again.
        /// </summary>
        private void LoadSavedData()
        {
            if (!m_has_loaded_save_data)
            {
                try
                {
                    m_has_loaded_save_data = load_saved_data();
                }
                catch (Exception E)
                {
                    is_guide_begun = false;
                    m_has_loaded_save_data = false;
                }
            }
        }

        /// <summary>
        /// Each frame runs controller detection, audio update and then at most one menu or game
        /// stage. Every early return refreshes the prev_* snapshots first, so a press is acted on
        /// in only one frame.
        /// </summary>
        protected override void Update(GameTime game_time)
        {
            // Check for any controller setting up the game
            if (!is_controller_established)
            {
                // Scans all four pad slots until a Start press claims a controller. break leaves
                // only the button loop, so if several pads hold Start in the same frame, the
                // highest-numbered one ends up as Global.Controller.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    GamePadState state = GamePad.GetState(i);
                    if (state.IsConnected)
                    {
                        foreach (Buttons button in establishing_buttons)
                        {
                            state = GamePad.GetState(i);
                            if (state.IsButtonDown(button))
                            {
                                Global.Controller = i;
                                is_controller_established = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Update volume presets
            Global.engine.Update();

            // Get Control States
            KeyboardState keyboard_state = Keyboard.GetState();
            // Re-read each frame because Global.Controller can change during detection above.
            gamepad_state = GamePad.GetState(Global.Controller);

            // Get time elapsed since last update tick
            float seconds = (float)game_time.ElapsedGameTime.TotalSeconds;



            //============================================
            // IN-GAME MENUS
            //============================================
            if (!Guide.IsVisible)
            {
                // Credits scroll before the stage chain runs. Without a return here, the chain
                // below still executes on the same frame.
                if (isCreditsVideoShown)
                {
                    // Spends frame time on the hold first. With 0.01 s of hold left and a 0.0167 s
                    // frame, the hold becomes -0.0067 and only 0.0067 s of scroll is applied, so
                    // the scroll does not jump.
                    if (credits_pause_before_scroll_duration > 0)
                    {
                        credits_pause_before_scroll_duration -= seconds;

                        if (credits_pause_before_scroll_duration >= 0)
                        {
                            seconds = 0;
                        }
                        else
                        {
                            seconds = -credits_pause_before_scroll_duration;
                        }
                    }

                    // All three credit sprites move by the same amount, keeping them stacked as
                    // laid out when credits open.
                    credits_sprite_part_one.set_position_y(credits_sprite_part_one.get_position_y() - Map.CREDITS_SCREEN_SCROLL_RATE * seconds);
                    credits_sprite_part_two.set_position_y(credits_sprite_part_two.get_position_y() - Map.CREDITS_SCREEN_SCROLL_RATE * seconds);
                    credits_sprite_filler.set_position_y(credits_sprite_filler.get_position_y() - Map.CREDITS_SCREEN_SCROLL_RATE * seconds);

                    // Credits end once the bottom of part two has passed the top of the screen.
                    // The filler below it may still be visible at that point.
                    if (credits_sprite_part_two.get_position_y()+credits_sprite_part_two.get_height() <= 0)
                    {
                        isCreditsVideoShown = false;
                        load_menu(false);
                    }
                }
                // Splash stage, in three steps: a countdown with an early return, then one frame
                // that queues the icon's fade-in-and-out cause, then waiting for the icon to die.
                // A skip press is ignored during the countdown because that branch returns first.
                if (team_icon != null) // splash screen
                {
                    if (Map.delay_before_splash_screen > 0)
                    {
                        Map.delay_before_splash_screen -= seconds;

                        // Get music on very soon before splash screen fades completely in
                        if (Map.delay_before_splash_screen < Map.SPLASH_SCREEN_DELAY_TIME_LEFT_BEFORE_PLAYING_MUSIC && !m_already_playing_introductory_music)
                        {
                            Global.engine.GetCategory("nonstreamed music").SetVolume(Map.DEFAULT_VOLUME);
                            Global.soundBank.PlayCue("BgmTitle");
                            m_already_playing_introductory_music = true;
                        }

                        if (Map.delay_before_splash_screen < 0) 
                        {
                            // Clamped to exactly 0 so the == 0 test below fires on the next frame.
                            Map.delay_before_splash_screen = 0;
                        }
                        // update control states   
                        update_prev_control_states();
                        base.Update(game_time);
                        return;
                    }
                    else if (is_activation_control())
                    {
                        // A skip drops all pending causes, including the icon's own fade, and
                        // starts the menu-background fade at once.
                        team_icon = null;
                        Action.clear_causes();
                        Action.Cause menu_after_icon_cause = Action.Cause.construct(menu_after_icon, Action.process_die_after_fade_in, Map.MENU_BACKGROUND_FADE_RATE, 0);
                        menu_after_icon_cause.character = menu_after_icon;
                        Action.add_cause(menu_after_icon_cause);

                        update_prev_control_states();
                        base.Update(game_time);
                        return;
                    }
                    else if (!team_icon.is_alive())
                    {
                        team_icon = null;
                        Action.Cause menu_after_icon_cause = Action.Cause.construct(menu_after_icon, Action.process_die_after_fade_in, Map.MENU_BACKGROUND_FADE_RATE, 0);
                        menu_after_icon_cause.character = menu_after_icon;
                        Action.add_cause(menu_after_icon_cause);
                    }


                    Action.Update(game_time);

                    // Setting -1 makes this fire only once, so the icon's fade cause is queued a
                    // single time.
                    if (Map.delay_before_splash_screen == 0) // we are officially dead
                    {
                        Map.delay_before_splash_screen = -1;
                        Action.Cause team_icon_cause = Action.Cause.construct(team_icon, Action.process_die_after_fade_in_and_out, Map.TEAM_ICON_FADE_RATE, Map.TEAM_ICON_DISPLAY_DURATION);
                        team_icon_cause.character = team_icon;
                        Action.add_cause(team_icon_cause);
                    }

                    // update control states        
                    update_prev_control_states();
                    base.Update(game_time);
                    return;


                } // if team_icon
                else if (menu_after_icon != null)
                {
                    // After a first Start press, as when returning from a session, the background
                    // fade hands on to the button chain. Before that press, its successor is null
                    // and the prompt stage follows.
                    menu_after_icon = m_user_has_press_start ? FadeInHandler(menu_after_icon, fadeInStartGame, game_time) : FadeInHandler(menu_after_icon, null, game_time);
                    // update control states
                    update_prev_control_states();
                    base.Update(game_time);
                    return;
                    

                } // if menu_after_icon
                else if (!m_user_has_press_start)
                {
                    // The prompt pulses until Start or Enter is pressed. The full activation set
                    // does not apply here.
                    fadeInOutPressStart = FadeInOutForeverHandler(fadeInOutPressStart, game_time);

                    if (m_prompt_user_for_press_start)
                    {
                        if (is_button_press_down_new(Buttons.Start) || 
                            is_key_press_down_new(Keys.Enter))
                        {
                            m_user_has_press_start = true;
                            // The first Start press also begins the storage-selector request for
                            // the high score.
                            LoadSavedData();

                            // Queues the start button's fade. Because fadeInStartGame is not null,
                            // the next frame enters the button chain.
                            Action.Cause fadein_start_game_cause = Action.Cause.construct(fadeInStartGame, Action.process_die_after_fade_in, Map.MENU_FADE_RATE, Map.MENU_DISPLAY_DURATION);
                            fadein_start_game_cause.character = fadeInStartGame;
                            Action.add_cause(fadein_start_game_cause);
                        }
                    }
                    // Set after the input check, so the press that skipped the background fade
                    // cannot also count as Start on this stage's first frame.
                    m_prompt_user_for_press_start = true;

                    // update control states
                    update_prev_control_states();
                    base.Update(game_time);
                    return; // end of update, nothing below should execute
                    

                } // if press start to enter game
                else if (fadeInStartGame != null)
                {
                    // Each chain step hands over to the next fade-in character: start,
                    // instructions, credits, exit. A skip press jumps one step, not the whole
                    // chain.
                    fadeInStartGame = FadeInHandler(fadeInStartGame, fadeInInstruction, game_time);
                    update_prev_control_states();
                    base.Update(game_time);
                    return; // end of update, nothing below should execute

                } // if fadeInStartGame
                else if (fadeInInstruction != null)
                {
                    fadeInInstruction = FadeInHandler(fadeInInstruction, fadeInCredits, game_time);
                    update_prev_control_states();
                    base.Update(game_time);
                    return; // end of update, nothing below should execute
                } // if fadeInInstruction
                else if (fadeInCredits != null)
                {
                    fadeInCredits = FadeInHandler(fadeInCredits, fadeInExitGame, game_time);
                    update_prev_control_states();
                    base.Update(game_time);
                    return; // end of update, nothing below should execute
                } // if fadeInCredits
                else if (fadeInExitGame != null)
                {
                    fadeInExitGame = FadeInHandler(fadeInExitGame, null, game_time);
                    // Volume is forced to full on every frame of the last fade.
                    Global.set_volume(1.0f);
                    update_prev_control_states();
                    base.Update(game_time);
                    return; // end of update, nothing below should execute
                }
                else
                {
                    // Keeps polling the storage selector on every menu and game frame until it
                    // completes.
                    LoadSavedData();
                    if (!Global.get_map().m_game_session_started && 
                       !isInstructionMenuShown && 
                       !isCreditsVideoShown)
                    {
                        SetPresence(GamerPresenceMode.AtMenu);

                        // Menu navigation is active only on the bare main menu. This blocks it
                        // while instructions or credits are up, so menuItemChosen still identifies
                        // the open screen.
                        if (is_key_press_down_new(Keys.Down) || 
                            is_key_press_down_new(Keys.S) ||
                            is_button_press_down_new(Buttons.LeftThumbstickDown) || 
                            is_button_press_down_new(Buttons.DPadDown))
                        {
                            menuItemChosen++;
                            menuItemChosen = UpdateMenu(menuItemChosen);
                        }
                        if (is_key_press_down_new(Keys.Up) || 
                            is_key_press_down_new(Keys.W) ||
                            is_button_press_down_new(Buttons.LeftThumbstickUp) || 
                            is_button_press_down_new(Buttons.DPadUp))
                        {
                            menuItemChosen--;
                            menuItemChosen = UpdateMenu(menuItemChosen);
                        }
                    }
                    // B closes instructions (item 2) or credits (item 3). Items 1 and 4 cannot
                    // have either screen open, so they do nothing.
                    if (isInstructionMenuShown || isCreditsVideoShown)
                    {
                        if (is_button_press_down_new(Buttons.B))
                        {
                            switch (menuItemChosen)
                            {
                                case 1:
                                case 4:
                                    break;
                                case 2:
                                    Global.soundBank.PlayCue("SfxButtonPress");
                                    isInstructionMenuShown = !isInstructionMenuShown;
                                    alphaCounter = 0;
                                    if (!isInstructionMenuShown) load_menu(false);
                                    break;
                                case 3:
                                    Global.soundBank.PlayCue("SfxButtonPress");
                                    isCreditsVideoShown = !isCreditsVideoShown;
                                    if (!isCreditsVideoShown) load_menu(false);
                                    break;
                            }
                        }
                    }
                    // Activation also applies while instructions or credits are shown. It toggles
                    // them closed, like B, because the switch flips the same flags.
                    if (is_activation_control() && !Global.get_map().m_game_session_started)
                    {
                        Global.soundBank.PlayCue("SfxButtonPress");
                        // it is at this switch statement where the jump
                        // off the menu and into game action occurs.
                        switch (menuItemChosen)
                        {
                            case 1:
                                // Seeds Global's camera with the player's camera, so Draw's first
                                // interpolation in the session starts from the player rather than
                                // from the default camera.
                                Global.get_map().m_simulate_game = false;
                                Global.set_volume(Map.DEFAULT_VOLUME);
                                alphaCounter = 0;
                                load_game_session();
                                Global.get_map().m_game_session_started = true;
                                Global.set_camera_info(Camera.get_info(Global.player_1.get_character(), Global.get_map().get_sprites_of_interest()));
                                break;
                            case 2:
                                isInstructionMenuShown = !isInstructionMenuShown;
                                alphaCounter = 0;
                                if (!isInstructionMenuShown) load_menu(false);
                                break;
                            case 3:
                                // shows credits
                                isCreditsVideoShown = !isCreditsVideoShown;

                                // Credit sprites are loaded when credits open. Part two sits
                                // directly below part one, and the filler below part two.
                                if (isCreditsVideoShown)
                                {
                                    // Split up the facilities to allow us to initialize our
                                    // new sprites on demand:
                                    credits_sprite_part_one = new Sprite(Content, "creditscontent_01");
                                    credits_sprite_part_two = new Sprite(Content, "creditscontent_02");

                                    credits_sprite_part_two.set_position_y(credits_sprite_part_one.get_height());

                                    credits_sprite_filler = new Sprite(Content, "creditscontent_03");
                                    credits_sprite_filler.set_position_y(credits_sprite_part_two.get_position_y() + credits_sprite_part_two.get_height());

                                    credits_pause_before_scroll_duration = Map.CREDITS_SCREEN_PAUSE_BEFORE_SCROLL_DURATION;
                                }
                                else load_menu(false);
                                break;
                            case 4:
                                // The sound bank is disposed before Exit is requested.
                                Global.soundBank.Dispose();
                                Exit();
                                break;
                        } // endof switch - menu actions
                    } // activation control in the menu
                    else if (Global.get_map().m_game_session_started)
                    {
                        SetPresence(GamerPresenceMode.Score);
                        if (Global.display_trial_mode_screen)
                        {
                            // The marketplace was requested on an earlier frame and the guide has
                            // since closed. A player still in trial ends the game; a player who
                            // bought the game returns to it paused. Either way the overlay is
                            // reset.
                            if (has_shown_market_place)
                            {
                                if (Guide.IsTrialMode)
                                {
                                    Global.game_over = true;
                                }
                                else
                                {
                                    is_paused = true;
                                }
                                Global.display_trial_mode_screen = false;
                                has_shown_market_place = false;
                                trialModeScreen.Transparency = 0;
                                trialModeTextScreen.Transparency = 0;
                            }

                            else if (!Guide.IsTrialMode)
                            {
                                Global.display_trial_mode_screen = false;
                                has_shown_market_place = false;
                                trialModeScreen.Transparency = 0;
                                trialModeTextScreen.Transparency = 0;
                            }

                            else
                            {
                                // Fades the overlay in at about 150 alpha per second, so at 60
                                // updates a second it reaches the 255 cap in roughly 1.7 s. The
                                // text layer copies the background's value.
                                if (trialModeScreen.Transparency < 255)
                                {
                                    trialModeScreen.Transparency += (int)MathExt.round(seconds * 150);
                                    if (trialModeScreen.Transparency > 255)
                                    {
                                        trialModeScreen.Transparency = 255;
                                    }
                                    trialModeTextScreen.Transparency = trialModeScreen.Transparency;
                                }
                                if (is_key_press_down_new(Keys.Space) ||
                                    is_key_press_down_new(Keys.Enter) ||
                                    is_button_press_down_new(Buttons.A) ||
                                    is_button_press_down_new(Buttons.Start) ||
                                    is_mouse_left_click_new())
                                {
                                    // Set before the call, so the next frame with the guide closed
                                    // resolves the screen. An exception from ShowMarketplace is
                                    // discarded.
                                    has_shown_market_place = true;
                                    try
                                    {
                                        Guide.ShowMarketplace(Global.Controller);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }

                            // Called on the frames where player controls are not updated, as in
                            // the pause branch below.
                            Global.player_1.set_previous_state();
                        }
                        else if (is_paused)
                        {
                            if (is_key_press_down_new(Keys.Down) || 
                                is_key_press_down_new(Keys.S) ||
                                is_button_press_down_new(Buttons.LeftThumbstickDown) || 
                                is_button_press_down_new(Buttons.DPadDown))
                            {
                                pause_menu_item_chosen++;
                                pause_menu_item_chosen = UpdatePauseMenu(pause_menu_item_chosen);
                            }
                            if (is_key_press_down_new(Keys.Up) || 
                                is_key_press_down_new(Keys.W) ||
                                is_button_press_down_new(Buttons.LeftThumbstickUp) || 
                                is_button_press_down_new(Buttons.DPadUp))
                            {
                                pause_menu_item_chosen--;
                                pause_menu_item_chosen = UpdatePauseMenu(pause_menu_item_chosen);
                            }
                            // Any activation closes the pause menu. Item 1 only resumes; item 2
                            // ends the session, returns to the menu, saves the high score if a
                            // storage device was chosen, and resets the pause choice to 1.
                            if (is_activation_control())
                            {
                                Global.soundBank.PlayCue("SfxButtonPress");
                                is_paused = false;

                                switch (pause_menu_item_chosen)
                                {
                                    case 1:
                                        break;
                                    case 2:
                                        Global.get_map().m_game_session_started = false;
                                        Global.set_opening_volume(Map.DEFAULT_VOLUME);
                                        Global.soundBank.PlayCue("BgmTitle");
                                        load_menu(false);

                                        if (storage_device != null)
                                        {
                                            save_data();
                                        }

                                        pause_menu_item_chosen = 1;
                                        break;
                                    
                                }
                            }


                            Global.player_1.set_previous_state();
                        }

                        // Pause the game while transitioning to the guide screen:
                        else if (Keyboard.GetState().IsKeyDown(Keys.Escape) || 
                                 is_button_press_down_new(Buttons.Start) || 
                                 Guide.IsVisible || 
                                 !GamePad.GetState(Global.Controller).IsConnected)
                        {
                            is_paused = true;
                            // Clears the player's movement so the character does not keep moving
                            // under the pause screen.
                            Global.player_1.get_character().reset_move_direction();
                        }

                        else
                        {
                            // update player input
                            if (this.IsActive)
                            {
                                Global.player_1.update_controls();
                            }

                            // update elements on map interface - check Map.cs for updates.
                            Global.get_map().Update(game_time);
                            
                            // Charge grows by a fixed amount per update, not per second, and is
                            // clamped to 0..1. A rate of 0.01 would fill it from empty in 100
                            // updates.
                            Global.player_1.get_character().ram_charge = MathHelper.Clamp(Global.player_1.get_character().ram_charge + Map.ram_charge_rate, 0, 1);

                        }
                    }
                    // Game over is handled after every branch, including the trial screen's. It
                    // stops the map, clears causes, returns to the menu with title music, and
                    // saves the high score if a storage device was chosen.
                    if (Global.game_over)
                    {
                        Global.get_map().freeze_update();
                        Action.clear_causes();
                        Global.get_map().m_game_session_started = false;
                        Global.game_over = false;
                        Global.soundBank.PlayCue("BgmTitle");
                        load_menu(false);

                        if (storage_device != null)
                        {
                            save_data();
                        }
                    }
                } // endif we are in-game

            }

            // Update control states prior to exiting:
            update_prev_control_states();

            // at the end we should call whatever custom update function we created
            base.Update(game_time);


        } // endof Update

        /// <summary>
        /// Returns the new value for the caller's stage field, where null means the stage is
        /// finished. A skip press clears all causes, queues the next fade and returns null without
        /// advancing causes this frame. Otherwise the stage ends once the character is dead,
        /// meaning its cause has finished, and the next fade is queued then.
        /// </summary>
        private Character FadeInHandler(Character character, Character nextCharacter, GameTime game_time)
        {
            if (is_activation_control())
            {
                Action.clear_causes();
                if (nextCharacter != null)
                {
                    Action.Cause nextCharacterCause = Action.Cause.construct(nextCharacter, Action.process_die_after_fade_in, Map.MENU_FADE_RATE, Map.MENU_DISPLAY_DURATION);
                    nextCharacterCause.character = nextCharacter;
                    Action.add_cause(nextCharacterCause);
                    character = null;
                }
                return null;
            }
            else if (!character.is_alive())
            {
                character = null;
                if (nextCharacter != null)
                {
                    Action.Cause nextCharacterCause = Action.Cause.construct(nextCharacter, Action.process_die_after_fade_in, Map.MENU_FADE_RATE, Map.MENU_DISPLAY_DURATION);
                    nextCharacterCause.character = nextCharacter;
                    Action.add_cause(nextCharacterCause);
                }
            }
            Action.Update(game_time);
            return character;
        }

        /// <summary>
        /// Never returns null. Each time the fade-in-and-out cycle ends, the character is revived
        /// and a new cycle is queued, so the prompt pulses until the caller leaves the stage.
        /// </summary>
        private Character FadeInOutForeverHandler(Character character, GameTime game_time)
        {
            if (!character.is_alive())
            {
                character.revives();
                Action.Cause nextCharacterCause = Action.Cause.construct(character, Action.process_die_after_fade_in_and_out, PRESS_START_FADE_RATE, PRESS_START_DISPLAY_DURATION);
                nextCharacterCause.character = character;

                Action.add_cause(nextCharacterCause);
            }

            Action.Update(game_time);
            return character;
        }

        /// <summary>
        /// Must run before every return from Update. Without it, the is_*_new helpers would report
        /// the same press again on the next frame.
        /// </summary>
        private void update_prev_control_states()
        {
            prev_keyboard_state = Keyboard.GetState();
            prev_mouse_state = Mouse.GetState();
            prev_gamepad_state = GamePad.GetState(Global.Controller);
        }

        /// <summary>
        /// The shared confirm set: Enter, Space, pad A, pad Start, or either mouse button, each
        /// counted only on the frame it goes down.
        /// </summary>
        private bool is_activation_control()
        {
            return is_key_press_down_new(Keys.Enter) ||
                is_key_press_down_new(Keys.Space) ||
                is_button_press_down_new(Buttons.A) ||
                is_button_press_down_new(Buttons.Start) ||
                is_mouse_left_click_new() ||
                is_mouse_right_click_new();
        }

        /// <summary>
        /// True only on the first frame a key is down. Holding the key gives false until it is
        /// released and pressed again.
        /// </summary>
        private bool is_key_press_down_new(Keys key)
        {
            KeyboardState keyboard_state = Keyboard.GetState();
            return (keyboard_state.IsKeyDown(key) && !prev_keyboard_state.IsKeyDown(key));
        }

        /// <summary>
        /// Clicks while the window is inactive are ignored, as are held buttons.
        /// </summary>
        private bool is_mouse_left_click_new()
        {
            MouseState mouse_state = Mouse.GetState();
            return (mouse_state.LeftButton == ButtonState.Pressed && prev_mouse_state.LeftButton != ButtonState.Pressed && IsActive);
        }

        private bool is_mouse_right_click_new()
        {
            MouseState mouse_state = Mouse.GetState();
            return (mouse_state.RightButton == ButtonState.Pressed && prev_mouse_state.RightButton != ButtonState.Pressed && IsActive);
        }

        /// <summary>
        /// Reads the pad chosen as Global.Controller, against the snapshot taken from that same
        /// pad.
        /// </summary>
        private bool is_button_press_down_new(Buttons button)
        {
            GamePadState gamepad_state = GamePad.GetState(Global.Controller);
            return (gamepad_state.IsButtonDown(button) && !prev_gamepad_state.IsButtonDown(button));
        }

        /// <summary>
        /// Updates the highlighted buttons in the pause menu
        /// </summary>
        /// <param name="pause_menu_item_chosen">Represents which button is to be highlighted</param>
        /// <returns>The pause_menu_item_chosen again</returns>
        private int UpdatePauseMenu(int pause_menu_item_chosen)
        {
            if (pause_menu_item_chosen < 1)
            {
                pause_menu_item_chosen = max_pause_menu_item;
            }
            else if (pause_menu_item_chosen > max_pause_menu_item)
            {
                pause_menu_item_chosen = 1;
            }

            Global.soundBank.PlayCue("SfxButtonHighlight");

            resumeBtn = resumeBtnNHL;
            pExitBtn = pExitBtnNHL;

            switch (pause_menu_item_chosen)
            {
                case 1:
                    resumeBtn = resumeBtnHL;
                    break;
                case 2:
                    pExitBtn = pExitBtnHL;
                    break;
                default:
                    break;
            }

            return pause_menu_item_chosen;
        }

        /// <summary>
        /// Upates the highlighted buttons in the New Game menu
        /// </summary>
        /// <param name="menuItemChosen">Represents which button is to be highlighted</param>
        /// <returns>The menuItemChosen again</returns>
        private int UpdateMenu(int menuItemChosen)
        {
            Global.soundBank.PlayCue("SfxButtonHighlight");

            return update_menu_button_highlight(menuItemChosen);
        }

        /// <summary>
        /// Wraps 0 to 4 and 5 to 1 before resetting all four buttons to un-highlighted and
        /// highlighting the chosen one. Values further out of range are not wrapped and leave all
        /// four un-highlighted.
        /// </summary>
        private int update_menu_button_highlight(int menuItemChosen)
        {
            if (menuItemChosen < 1)
            {            
                menuItemChosen = maxMenuItemNumber;
            }
            else if (menuItemChosen > maxMenuItemNumber)
            {
                menuItemChosen = 1;
            }

            startBtn = startBtnNHL;
            instructionBtn = instructionBtnNHL;
            creditsBtn = creditsBtnNHL;
            exitBtn = exitBtnNHL;

            switch (menuItemChosen)
            {
                case 1:
                    startBtn = startBtnHL;
                    break;
                case 2:
                    instructionBtn = instructionBtnHL;
                    break;
                case 3:
                    creditsBtn = creditsBtnHL;
                    break;
                case 4:
                    exitBtn = exitBtnHL;
                    break;
                default:
                    break;
            }

            return menuItemChosen;
        }

        /// <summary>
        /// Chooses what to render with the same stage order as Update. Earlier buttons are drawn as
        /// static sprites beneath the one currently fading.
        /// </summary>
        protected override void Draw(GameTime game_time)
        {
            
            // Rendering
            // Doesn't care about current game state.
            GraphicsDevice.Clear(Color.Black);

            // Outside a session the default camera info is used. In a session the camera is
            // interpolated from last frame's stored info and stored back, so the next frame
            // continues from it.
            Camera.Info camera = new Camera.Info();
            if (Global.player_1 != null && Global.get_map().m_game_session_started)
            {
                camera = Camera.get_info(Global.player_1.get_character(), Global.get_map().get_sprites_of_interest());
                camera = Camera.get_interpolated_camera(Global.get_camera_info(), camera);
            }

            Global.set_camera_info(camera);

            // Immediate mode draws in call order, so backgrounds must be drawn before buttons and
            // text.
            sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            Global.get_map().resize_map(null, null);

            // The map's fitting scale only ever shrinks the scene, so a larger window still draws
            // at 1. The map offset is applied only when the scale drops below 1.
            float scale = Math.Min(Global.get_map().get_scale().X, 1.0f);
            Vector2 sprite_matrix = new Vector2(scale, scale);
            Vector2 position_offset = scale < 1.0f ? Global.get_map().get_position_offset() : Vector2.Zero;

            // A dead splash icon, as created by load_menu(false), is skipped and falls through to
            // the next stage.
            if (team_icon != null && team_icon.is_alive()){
                team_icon.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (menu_after_icon != null)
            {
                menu_after_icon.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (!m_user_has_press_start && m_prompt_user_for_press_start)
            {
                menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                fadeInOutPressStart.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (fadeInStartGame != null)
            {
                menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                fadeInStartGame.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (fadeInInstruction != null)
            {
                menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                startBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                fadeInInstruction.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (fadeInCredits != null)
            {
                menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                startBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                instructionBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                fadeInCredits.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else if (fadeInExitGame != null)
            {
                menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                startBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                instructionBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                creditsBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                fadeInExitGame.Draw(camera, sprite_batch, position_offset, sprite_matrix);
            }
            else // it's on!
            {
                if (!Global.get_map().m_game_session_started)
                {
                    if (!isInstructionMenuShown)
                    {
                        if (isCreditsVideoShown)
                        {
                            // The credits scroll over their own background, with the three parts
                            // placed by their scrolled Y positions.
                            GraphicsDevice.Clear(Color.Black);
                            credits_background.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            credits_sprite_part_one.Draw(Global.get_camera_info(), sprite_batch, position_offset, sprite_matrix);
                            credits_sprite_part_two.Draw(Global.get_camera_info(), sprite_batch, position_offset, sprite_matrix);
                            credits_sprite_filler.Draw(Global.get_camera_info(), sprite_batch, position_offset, sprite_matrix);
                        }
                        else
                        {
                            menuBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            startBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            instructionBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            creditsBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            exitBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                            // Score text is placed in layout units and then scaled. At scale 0.5,
                            // the label at (290, 50) lands at (145, 25) plus the map offset, and
                            // the number sits 27 layout units lower.
                            sprite_batch.DrawString(font, "Last Score", sprite_matrix * lastScorePosition + position_offset, fontColor, 0.0f, Vector2.Zero, sprite_matrix, SpriteEffects.None, 0);
                            sprite_batch.DrawString(font, ((int)MathExt.round(Global.Score)).ToString(), sprite_matrix * (lastScorePosition + new Vector2(0.0f, 27.0f)) + position_offset, fontColor, 0.0f, Vector2.Zero, sprite_matrix, SpriteEffects.None, 0);
                            sprite_batch.DrawString(font, "High Score", sprite_matrix * highScorePosition + position_offset, fontColor, 0.0f, Vector2.Zero, sprite_matrix, SpriteEffects.None, 0);
                            sprite_batch.DrawString(font, ((int)MathExt.round(Global.HighScore)).ToString(), sprite_matrix * (highScorePosition + new Vector2(0.0f, 27.0f)) + position_offset, fontColor, 0.0f, Vector2.Zero, sprite_matrix, SpriteEffects.None, 0);
                        }

                    }
                    else
                    {
                        // Instructions are drawn over the credits background.
                        credits_background.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                        instructionBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                    }
                }

                else
                {
                    // The session clears to white before the map draws its scene through the
                    // render target.
                    GraphicsDevice.Clear(Color.White);

                    Global.get_map().Draw(camera, sprite_batch, render_target, position_offset, sprite_matrix);

                    if (is_paused)
                    {
                        pauseBackground.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                        resumeBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                        pExitBtn.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                    }
                }

                // The trial overlay is drawn over whatever the menu or session drew this frame.
                if (Global.display_trial_mode_screen)
                {
                    trialModeScreen.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                    trialModeTextScreen.Draw(camera, sprite_batch, position_offset, sprite_matrix);
                }
            }
            // Draw read/write feedback area:
            sprite_batch.DrawString(font, storage_string, new Vector2(760, 580), fontColor);
            sprite_batch.End();

            // at the end we should call whatever custom update function we created
            base.Draw(game_time);
        }

        /// <summary>
        /// Creates a sprite from the named texture, places it at the scene's width and height, and
        /// draws it with the given camera.
        /// </summary>
        private void load_sprite(Camera.Info camera, string texture_name)
        {
            Sprite new_sprite = new Sprite(Content, texture_name);

            new_sprite.set_position(Global.get_scene_width(), Global.get_scene_height(), 0);
            new_sprite.Draw(camera, sprite_batch);
        }


        /// <summary>
        /// Opens the "Nucleon" container, creates an empty file named highscores.sav with
        /// File.Create if File.Exists reports none, and then disposes the container.
        /// </summary>
        private static void DoCreateGame(StorageDevice device)
        {
            StorageContainer container = OpenContainer(device, "Nucleon");
            string file_name = "highscores.sav";

            if (!File.Exists(file_name))
            {
                FileStream new_file = File.Create(file_name);
                new_file.Close();
            }

            container.Dispose();
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous container open finishes, then closes
        /// the wait handle. Callers on the update thread would stall the game for that wait.
        /// </summary>
        private static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            IAsyncResult result = storageDevice.BeginOpenContainer(saveGameName, null, null);

            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = storageDevice.EndOpenContainer(result);

            result.AsyncWaitHandle.Close();

            return container;
        }


        /// <summary>
        /// Runs on a thread-pool thread. A missing directory or any other open error just clears
        /// the status. A missing file is created by saving the current high score through
        /// DoSaveGame, which clears the status itself.
        /// </summary>
        private void DoOpenFile(object stateInfo)
        {
            storage_string = LOADING_STRING;
                    
            StorageContainer container = OpenContainer(storage_device, "Nucleon");
            string file_name = "highscores.sav";
            Stream file = null;

            try
            {
                file = container.OpenFile(file_name, FileMode.Open);
            }
            catch (DirectoryNotFoundException ex)
            {
                // Do this if directory has not yet been found:
                container.Dispose();
                complete_storage_action();
                return;
            }
            catch (FileNotFoundException ex)
            {
                // OpenFile threw before assigning file, so it is still null here. Only the
                // container needs disposing.
                if (file != null)
                {
                    file.Close();
                }
                container.Dispose();

                DoSaveGame(null);
                return;
            }
            catch (Exception ex)
            {
                if (file != null)
                {
                    file.Close();
                }
                container.Dispose();
                complete_storage_action();
                return;
            }

            XmlSerializer serial = new XmlSerializer(typeof(SaveGameData));
            
            SaveGameData data;

            // A malformed file leaves the high score as it was.
            try
            {
                // A successful read replaces Global.HighScore from the worker thread.
                data = (SaveGameData)serial.Deserialize(file);
            }
            catch (Exception ex)
            {
                container.Dispose();
                file.Close();
                complete_storage_action();
                return;
            }
            // load data
            Global.HighScore = data.Score;

            // Close streams and containers
            file.Close();                       // close stream
            container.Dispose();                // close data container

            complete_storage_action();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Any failure is logged, what was opened is closed, and the
        /// saving message is cleared.
        /// </summary>
        private void DoSaveGame(object stateInfo)
        {
            StorageContainer container = null;
            Stream file = null;
            try
            {
                storage_string = SAVING_STRING;
                SaveGameData data = new SaveGameData();
                // save data
                data.Score = Global.HighScore;

                container = OpenContainer(storage_device, "Nucleon");
                string file_name = "highscores.sav";
                // FileMode.Create truncates any existing save, so the file holds only this
                // serialization.
                file = container.OpenFile(file_name, FileMode.Create);

                XmlSerializer serial = new XmlSerializer(typeof(SaveGameData));
                serial.Serialize(file, data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while saving data: " + ex.Message);
            }
            finally
            {
                // Close streams and containers
                if (file != null)
                {
                    file.Close();
                }
                if (container != null)
                {
                    container.Dispose();
                }
                complete_storage_action();
            }
        }

        /// <summary>
        /// Clears the status text that Draw shows. Every save and load path ends here.
        /// </summary>
        private static void complete_storage_action() {
            storage_string = "";
        }

        /// <summary>
        /// Non-blocking. The first call opens the storage selector once, and later calls poll it.
        /// When it completes, it stores the chosen device, queues DoOpenFile if the device is
        /// connected, and returns true exactly once. It returns false while the selector is still
        /// pending.
        /// </summary>
        private bool load_saved_data()
        {
            if (!is_directory_established && !Guide.IsVisible && !is_guide_begun)
            {
                is_guide_begun = true;
                
                if (!Guide.IsVisible) {
                    result = StorageDevice.BeginShowSelector(null, null);
                }
            }
            
            if (!is_directory_established && result.IsCompleted)
            {
                is_directory_established = true;
                storage_device = StorageDevice.EndShowSelector(result);
                
                // The null check covers a selector that returned no device. Saves are later
                // skipped while storage_device is null.
                if (storage_device != null && storage_device.IsConnected)
                {
                    ThreadPool.QueueUserWorkItem(DoOpenFile);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Queues DoSaveGame only if the chosen device is still connected. A failure here is only
        /// logged.
        /// </summary>
        private void save_data()
        {
            try
            {
                if (storage_device.IsConnected)
                {
                    ThreadPool.QueueUserWorkItem(DoSaveGame);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error attempting to invoke save data.");
            }
        }

        /// <summary>
        /// Sets the presence mode for every signed-in gamer. In Score mode it also publishes the
        /// current score, truncated to an int.
        /// </summary>
        public void SetPresence(GamerPresenceMode mode)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = mode;
                if (mode == GamerPresenceMode.Score)
                    gamer.Presence.PresenceValue = (int)Global.Score;
            }
        }

        #region Initialization methods
        /// <summary>
        /// Caps the render target at 1280x720. A 1920x1080 window gives 1280x720, and a 1024x600
        /// window keeps 1024x600. It matches the back buffer's format and multisampling, with
        /// mipmaps and a 24-bit depth plus stencil buffer.
        /// </summary>
        private void initialize_render_target()
        {
            render_width = Math.Min(Global.get_window_width(), 1280);
            render_height = Math.Min(Global.get_window_height(), 720);

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            SurfaceFormat format = GraphicsDevice.PresentationParameters.BackBufferFormat;
            bool mipmap = true;

            render_target = new RenderTarget2D(GraphicsDevice, (int)render_width, (int)render_height, mipmap, format, DepthFormat.Depth24Stencil8, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }
        #endregion

        /// <summary>
        /// Forces a full collection every 1.25 seconds until OnExiting sets m_is_exiting_game.
        /// </summary>
        private void garbage_collect()
        {
            while (true)
            {
                if (m_is_exiting_game)
                {
                    break;
                }
                GC.Collect();
                System.Threading.Thread.Sleep(1250);
            }
        }
    }
}
