/*
 * Runs one round of the game on a circular arena. LoadContent builds the electron player and its
 * two afterimages, the proton and neutrons at the center, the HUD bars and input bindings, then
 * hands the map to a difficulty setting. Each Update spawns alpha, beta and gamma radiation at the
 * ring edge on per-type timers, fires queued DifficultyComponent entries with leftover frame time
 * carried forward, updates and culls entities, resolves collisions, and drives the proton death
 * sequence that ends the game. Draw sorts world sprites by depth and layers the player, particles,
 * text and HUD on top, or shows only the menu while no session has started. Entities live in
 * layered lists, so the paired add_ and remove_ helpers must be used to keep them in step, and
 * several tuning values are static and shared by all maps.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Nucleon
{
    public class Map
    {
        /// <summary>
        /// The logical arena size; get_display_width and get_display_height multiply these by the
        /// uniform scale from scale_map, and LoadContent clamps the ring radius with the width.
        /// </summary>
        public const int MAP_WIDTH = 1280;
        public const int MAP_HEIGHT = 720;
        public const float SPLASH_SCREEN_DELAY_TIME_LEFT_BEFORE_PLAYING_MUSIC = 0.5f;
        public const string TEAM_ICON_TEXTURE_NAME = "Team_Awesome_Fabulous_Glow_Icon";
        public const int TEAM_ICON_FADE_RATE = 75;
        public const int MENU_BACKGROUND_FADE_RATE = 255;
        public const float TEAM_ICON_DISPLAY_DURATION = 1.25f;
        public const float TEAM_ICON_SCALE = 1f;
        public const int MENU_FADE_RATE = 800;
        public const float MENU_DISPLAY_DURATION = 0.2f;
        public const string BACKGROUND_IMAGE = "nucleus-gamebg-1080";
        public const float BACKGROUND_SCALE = 0.794f;
        public const float CREDITS_SCREEN_SCROLL_RATE = 150f;
        public const float CREDITS_SCREEN_PAUSE_BEFORE_SCROLL_DURATION = 1.5f;
        /// <summary>
        /// Cap on live particle effects; Update removes entries from the front of
        /// m_particle_effects while the count is above it, on top of removing dead ones.
        /// </summary>
        const uint MAX_PARTICLE_EFFECTS_ON_SCREEN = 20;
        /// <summary>
        /// Bursts start at 10 inner and 5 outer particles and shrink with Global.num_units, the
        /// kills since the last combo display: inner loses 2 per kill down to 0, outer loses 1 per
        /// kill down to 2. With num_units 3 a burst has 4 inner and 2 outer particles.
        /// </summary>
        const int NUMBER_OF_INNER_RING_PARTICLE_EFFECTS = 10;
        const int NUMBER_OF_OUTER_RING_PARTICLE_EFFECTS = 5;
        const int MIN_NUMBER_OF_INNER_PARTICLES = 0;
        const int MIN_NUMBER_OF_OUTER_PARTICLES = 2;
        const int NUMBER_OF_INNER_PARTICLES_DECREASED_PER_COMBO = 2;
        const float PARTICLE_EFFECT_FRAME_DURATION = 0.12f;
        public const float PARTICLE_EFFECT_SPEED_MODIFIER_MINIMUM_THRESHOLD = 0.1f;
        public const float PARTICLE_EFFECT_SLOW_DOWN_DURATION = 0.9f;
        public const float PARTICLE_EFFECT_LIFE_DURATION = 1.1f;
        public const float PARTICLE_EFFECT_FADE_DURATION = 1f;
        public const float PARTICLE_EFFECT_SPEED = 800f;
        public const float PARTICLE_EFFECT_DECELERATION_RATIO = 0.95454544f;
        const float PARTICLE_EFFECT_MIN_SCALE = 0.4f;
        const float PARTICLE_EFFECT_MAX_SCALE = 1f;
        const float PARTICLE_EFFECT_INNER_RING_SPEED_RATIO = 0.95f;
        const float PARTICLE_EFFECT_INNER_RING_SCALE_RATIO = 1.3f;
        const float PARTICLE_EFFECT_INNER_RING_LIFE_DURATION_RATIO = 1.9f;
        const float PARTICLE_EFFECT_INNER_RING_FADE_DURATION_RATIO = 1.4f;
        /// <summary>
        /// The jitter helpers draw an integer from Global.random up to range × precision and divide
        /// back, so 100000 gives random fractions in steps of 0.00001.
        /// </summary>
        const float PARTICLE_EFFECT_LIFE_DURATION_JITTER_PRECISION = 100000f;
        const float ANGLE_JITTER_PRECISION = 100000f;
        const float SPEED_JITTER_PRECISION = 100000f;
        public const float DEFAULT_APOC_CHARGE_RATE = 0.01f;
        public const float DEFAULT_APOC_ENERGY_USED_PER_ATTACK = 0.5f;
        public const float DEFAULT_RAM_CHARGE_RATE = 0.03f;
        public const float DEFAULT_NEUTRON_SPAWN_POINTS_GOAL = 1000000f;
        public const float ELECTRON_START_POSITION_X = 640f;
        /// <summary>
        /// 77 + 430 = 507, which puts the start point 147 below the ring center y of 360 used in
        /// LoadContent.
        /// </summary>
        public const float ELECTRON_START_POSITION_Y = 77f + 430f;
        public const float ELECTRON_START_POSITION_Z = 0;
        public const string ELECTRON_TEXTURE_NAME = "ElectronBody";
        public const string ELECTRON_AFTERIMAGE_1 = "ElectronShadow01";
        public const string ELECTRON_AFTERIMAGE_2 = "ElectronShadow02";
        public const uint ELECTRON_FRAME_WIDTH = 480;
        public const uint ELECTRON_FRAME_HEIGHT = 270;
        public const float ELECTRON_BASE_SPEED = 400f;
        const float ELECTRON_CHAIN_LIGHTNING_SPEED = 5000f;
        public const float MENU_POSITION_X = 0f;
        public const float MENU_POSITION_Y = 0f;
        public const float MENU_POSITION_Z = 1f;
        const string ALPHA_TEXTURE_NAME = "Beta";
        const string BETA_TEXTURE_NAME = "Alpha";
        const string GAMMA_TEXTURE_NAME = "Gamma";
        /// <summary>
        /// All three default to zero, which the rate setters turn into an infinite timer, so no
        /// timed radiation spawns until a DifficultyComponent sets a positive rate.
        /// </summary>
        const float DEFAULT_ALPHA_SPAWN_RATE = 0f;
        const float DEFAULT_BETA_SPAWN_RATE = 0f;
        const float DEFAULT_GAMMA_SPAWN_RATE = 0f;
        const float DEFAULT_ALPHA_SCORE_WORTH = 5000f;
        const float DEFAULT_BETA_SCORE_WORTH = 2000f;
        const float DEFAULT_GAMMA_SCORE_WORTH = 5000f;
        /// <summary>
        /// The afterimages move once every 3 Draw calls; alpha 30 for the nearer one and 15 for the
        /// farther one makes the nearer afterimage twice as opaque.
        /// </summary>
        const int DEFAULT_SHADOW_UPDATE_TIMER = 3;
        const int DEFAULT_SHADOW_UPDATE_COUNTER = 0;
        const byte DEFAULT_SHADOW_2_TRANSPARENCY = 15;
        const byte DEFAULT_SHADOW_1_TRANSPARENCY = 30;
        const float DEFAULT_SCORE_MULTIPLIER_INCREASE_RATE = 0.1f;
        public const int APOCALYPSE_FADE_RATE = 450;
        public const float APOCALYPSE_WHITE_DURATION = 0.2f;
        public const float APOCALYPSE_GROWTH_RATE = 1300f;

        const float DEFAULT_ALPHA_SPEED = 67.76f;
        const float DEFAULT_BETA_SPEED = 42.35f;
        const float DEFAULT_BETA_ROTATION_SPEED = 1f;
        const float DEFAULT_GAMMA_SPEED = 84.71f;
        const float ALPHA_COLLISION_RADIUS = 43.52f;
        const float BETA_COLLISION_RADIUS = 44.88f;
        const float GAMMA_COLLISION_RADIUS = 44.88f;
        const float ALPHA_SCALE = 0.5f;
        const float BETA_SCALE = 0.5f;
        const float GAMMA_SCALE = 0.5f;
        const float PROTON_SCALE = 0.204f;
        const float NEUTRON_SCALE = 0.204f;
        public const float ELECTRON_SCALE = 0.168f;

        /// <summary>
        /// Radius of the small ring on which spawn_neutron places neutrons around the map center.
        /// </summary>
        const float NEUTRON_DISTANCE_AWAY_FROM_PROTON_CENTER = 16.94f;
        /// <summary>
        /// LoadContent places this many neutrons at evenly spaced random angles.
        /// </summary>
        const int initial_neutron_count = 3;

        public const float CHAIN_LIGHTNING_TO_RING_KNOCK_BACK_DISTANCE = 12.71f;
        public const float LIGHTNING_TAIL_DURATION = 0.5f;
        public const float LIGHTNING_BALL_DURATION = 0.5f;
        public const float LIGHTNING_TAIL_SCALE = 0.608f;
        public const float LIGHTNING_BALL_SCALE = 0.3388f;
        public const float LIGHTNING_BALL_COLLISION_RADIUS = 325f;
        const float LIGHTNING_BAR_FRAME_DURATION = 0.1f;
        /// <summary>
        /// Death animations play frames 0 to 3, and the dying character lives frames × frame
        /// duration: 4 × 0.07 = 0.28 s for a neutron and 4 × 0.15 = 0.6 s for the proton.
        /// DEAD_PROTON_SCREEN_FADE_RATE is the rate given to every fade-out cause when the proton
        /// dies.
        /// </summary>
        const int DEAD_NEUTRON_ANIMATION_NUMBER_OF_FRAMES = 4;
        const float DEAD_NEUTRON_ANIMATION_FRAME_DURATION = 0.07f;
        const int DEAD_PROTON_ANIMATION_NUMBER_OF_FRAMES = 4;
        const float DEAD_PROTON_ANIMATION_FRAME_DURATION = 0.15f;
        const int DEAD_PROTON_SCREEN_FADE_RATE = 100;
        /// <summary>
        /// Seconds the combo text stays fully opaque before Update starts fading it.
        /// </summary>
        const float COMBO_SCORE_DISPLAY_DURATION_BEFORE_FADE = 0.75f;

        /// <summary>
        /// Static and shared by all Map instances; remove_proton resets the global volume to it
        /// when the game ends.
        /// </summary>
        public static float DEFAULT_VOLUME = 1.0f;
        public static float delay_before_splash_screen = 1.5f;

        /// <summary>
        /// Static, so shared by every map; reset_parameters restores the defaults, and a
        /// DifficultyComponent can overwrite the score multiplier rate through its own field.
        /// </summary>
        public static float apoc_energy_used_per_attack = DEFAULT_APOC_ENERGY_USED_PER_ATTACK;
        public static float ram_charge_rate = DEFAULT_RAM_CHARGE_RATE;
        public static float m_score_multiplier_increase_rate = DEFAULT_SCORE_MULTIPLIER_INCREASE_RATE;


        public static float apoc_combo_multiplier = 1f;
        public const float apoc_combo_multiplier_rate = 0.2f;

        /// <summary>
        /// Draw shows the game world when true and only the menu sprites when false;
        /// clear_collections sets it false.
        /// </summary>
        public bool m_game_session_started;
        /// <summary>
        /// When true, add_neutron skips the neutron spawn sound; no other code here reads it.
        /// </summary>
        public bool m_simulate_game;

        /// <summary>
        /// The center character whose death ends the game; during the death sequence Update
        /// replaces it with a skeleton playing the death animation, and remove_proton sets it to
        /// null.
        /// </summary>
        Character m_proton;
        Sprite apocalypse_bar;
        Sprite apocalypse_bar2;
        Sprite lightning_bar;
        /// <summary>
        /// Milliseconds counter for the full-battery blink in Update: below 200 shows the steady
        /// full colour, 200 to 399 the flash colour, and it wraps to 0 at 400.
        /// </summary>
        int highlight_full = 0;
        /// <summary>
        /// Set in LoadContent; radiation spawns at this distance from the center, and the boundary
        /// circle uses it as its radius.
        /// </summary>
        public float MAP_RADIUS;

        /// <summary>
        /// Set by freeze_update when the proton dies; Update then skips spawning and most per-frame
        /// updates, still advancing the proton and, while its radius is above 0, the electron's
        /// apocalypse action.
        /// </summary>
        bool m_stop_update = false;

        /// <summary>
        /// Total seconds of spawning time, summed in spawn_enemies and zeroed by reset_parameters.
        /// </summary>
        float m_game_running_time = 0f;

        SpriteFont font;
        Vector2 scorePosition;

        /// <summary>
        /// Seconds until each radiation type spawns next. A timer runs negative when a frame
        /// overshoots it, and the rate setters store +infinity when the rate is zero or less so it
        /// never reaches zero.
        /// </summary>
        float m_alpha_spawn_timer;
        float m_beta_spawn_timer;
        float m_gamma_spawn_timer;

        /// <summary>
        /// Queue of timed difficulty changes consumed front first by spawn_enemies; each entry's
        /// timer starts counting only after the one before it has fired.
        /// </summary>
        private LinkedList<DifficultyComponent> m_difficulty_components = new LinkedList<DifficultyComponent>();

        /// <summary>
        /// One scheduled change to the map. Fields left at their sentinel (-1, or 0 for the neutron
        /// goal and apocalypse charge rate) are skipped by execute, so a component overrides only
        /// what the caller set; spawn angles use separate flags because setting -1 still marks a
        /// list as set.
        /// </summary>
        public class DifficultyComponent
        {
            /// <summary>
            /// Seconds to wait, measured from when the previous component in the queue fired;
            /// spawn_enemies decrements it only while this component is at the front.
            /// </summary>
            public float m_timer;
            /// <summary>
            /// When true, spawn_enemies stops at this component and does not count down its timer
            /// while any radiation particle is on the map.
            /// </summary>
            public bool m_pause_timer_until_all_enemies_are_dead = false;
            bool m_increment_wave_number = false;
            /// <summary>
            /// Angles added through the setter, in insertion order; stays null until the setter
            /// runs.
            /// </summary>
            LinkedList<float> m_alpha_spawn_angles;
            /// <summary>
            /// Reading gives the first queued angle, or -1 when there is none. Writing marks the
            /// list as set and appends non-negative values; -1 appends nothing, so execute hands
            /// the map an empty list and alpha spawns fall back to random angles. Other negative
            /// values print an error and are not added.
            /// </summary>
            public float alpha_spawn_angle
            {
                get
                {
                    if(m_alpha_spawn_angles == null)
                    {
                        return -1;
                    }
                    if(m_alpha_spawn_angles.Count == 0)
                    {
                        return -1;
                    }
                    return m_alpha_spawn_angles.First.Value;
                }
                set
                {
                    m_has_set_alpha_spawn_angle = true;
                    if(m_alpha_spawn_angles == null)
                    {
                        m_alpha_spawn_angles = new LinkedList<float>();
                    }
                    if(value >= 0f)
                    {
                        m_alpha_spawn_angles.AddLast( value );
                    }else if(value != -1)
                    {
                        Console.WriteLine( "Error: A DifficultyComponent's alpha_spawn_angle is set to a negative value: " + value );
                    }
                }
            }
            bool m_has_set_alpha_spawn_angle = false;

            LinkedList<float> m_beta_spawn_angles;
            /// <summary>
            /// Works like alpha_spawn_angle, except a negative value other than -1 is dropped
            /// without a message.
            /// </summary>
            public float beta_spawn_angle
            {
                get
                {
                    if (m_beta_spawn_angles == null)
                    {
                        return -1;
                    }
                    if (m_beta_spawn_angles.Count == 0)
                    {
                        return -1;
                    }
                    return m_beta_spawn_angles.First.Value;
                }
                set
                {
                    m_has_set_beta_spawn_angle = true;
                    if (m_beta_spawn_angles == null)
                    {
                        m_beta_spawn_angles = new LinkedList<float>();
                    }
                    if (value >= 0f)
                    {
                        m_beta_spawn_angles.AddLast( value );
                    }
                }
            }
            bool m_has_set_beta_spawn_angle = false;

            LinkedList<float> m_gamma_spawn_angles;
            /// <summary>
            /// Works like beta_spawn_angle, for gamma radiation.
            /// </summary>
            public float gamma_spawn_angle
            {
                get
                {
                    if (m_gamma_spawn_angles == null)
                    {
                        return -1;
                    }
                    if (m_gamma_spawn_angles.Count == 0)
                    {
                        return -1;
                    }
                    return m_gamma_spawn_angles.First.Value;
                }
                set
                {
                    m_has_set_gamma_spawn_angle = true;
                    if (m_gamma_spawn_angles == null)
                    {
                        m_gamma_spawn_angles = new LinkedList<float>();
                    }
                    if (value >= 0f)
                    {
                        m_gamma_spawn_angles.AddLast( value );
                    }
                }
            }
            bool m_has_set_gamma_spawn_angle = false;

            
            /// <summary>
            /// -1 means leave the map's current value; execute copies any value of 0 or more, so 0
            /// is a valid rate that turns timed spawning of that type off.
            /// </summary>
            public float m_alpha_spawn_rate = -1f;
            public float m_beta_spawn_rate = -1f;
            public float m_gamma_spawn_rate = -1f;
            public float m_alpha_speed = -1f;
            public float m_beta_speed = -1f;
            public float m_gamma_speed = -1f;
            public float m_alpha_score_worth = -1f;
            public float m_beta_score_worth = -1f;
            public float m_gamma_score_worth = -1f;
            /// <summary>
            /// Copied to the map's gamma settings when 0 or more; reset_parameters does not restore
            /// these two on the map side.
            /// </summary>
            public float gamma_randomness_const = -1f;
            public int gamma_duration = -1;

            /// <summary>
            /// Number of enemies spawned at once when the component fires; only values above 0 act,
            /// and with spawn angles set each count spawns one enemy per angle.
            /// </summary>
            public int m_alpha_swarm = -1;
            public int m_beta_swarm = -1;
            public int m_gamma_swarm = -1;

            /// <summary>
            /// Defaults to 0, and execute copies it only when above 0, so 0 leaves the map's goal
            /// unchanged.
            /// </summary>
            public float m_neutron_spawn_points_goal;

            /// <summary>
            /// Same rule as the neutron goal: copied only when above 0.
            /// </summary>
            public float apoc_charge_rate;

            /// <summary>
            /// Written to the static Map field when 0 or more, so it affects every map.
            /// </summary>
            public float m_score_multiplier_increase_rate = -1f;
            /// <summary>
            /// Only raises the global trial flag when the XNA Guide reports trial mode.
            /// </summary>
            public bool m_display_trial_mode_screen = false;


            /// <summary>
            /// timer is the delay in seconds after the previous queued component fires.
            /// </summary>
            public DifficultyComponent(float timer)
            {
                m_timer = timer;
            }

            /// <summary>
            /// Defers the wave counter increment until execute runs.
            /// </summary>
            public void increment_wave_number()
            {
                m_increment_wave_number = true;
            }

            /// <summary>
            /// Called by spawn_enemies after the component leaves the queue. Steps run in order:
            /// wave counter, rates (whose setters reschedule the spawn timers), speeds, spawn angle
            /// lists, score worths and gamma settings, then swarms. Because angle lists are
            /// assigned before swarms, a swarm in the same component uses that component's angles.
            /// The lists are handed over by reference, so map and component share one list
            /// afterwards.
            /// </summary>
            public void execute( Map map )
            {
                if(m_increment_wave_number)
                {
                    map.increment_wave_number();
                }
                if (m_alpha_spawn_rate >= 0f)
                {
                    map.m_alpha_spawn_rate = m_alpha_spawn_rate;
                }
                if (m_beta_spawn_rate >= 0f)
                {
                    map.m_beta_spawn_rate = m_beta_spawn_rate;
                }
                if (m_gamma_spawn_rate >= 0f)
                {
                    map.m_gamma_spawn_rate = m_gamma_spawn_rate;
                }
                if (m_alpha_speed >= 0f)
                {
                    map.m_alpha_speed = m_alpha_speed;
                }
                if (m_beta_speed >= 0f)
                {
                    map.m_beta_speed = m_beta_speed;
                }
                if (m_gamma_speed >= 0f)
                {
                    map.m_gamma_speed = m_gamma_speed;
                }
                if(m_has_set_alpha_spawn_angle)
                {
                    map.m_alpha_spawn_angles = m_alpha_spawn_angles;
                }
                if (m_has_set_beta_spawn_angle)
                {
                    map.m_beta_spawn_angles = m_beta_spawn_angles;
                }
                if (m_has_set_gamma_spawn_angle)
                {
                    map.m_gamma_spawn_angles = m_gamma_spawn_angles;
                }
                if (m_alpha_score_worth >= 0f)
                {
                    map.m_alpha_score_worth = m_alpha_score_worth;
                }
                if (m_beta_score_worth >= 0f)
                {
                    map.m_beta_score_worth = m_beta_score_worth;
                }
                if (m_gamma_score_worth >= 0f)
                {
                    map.m_gamma_score_worth = m_gamma_score_worth;
                }
                if (gamma_randomness_const >= 0f)
                {
                    map.gamma_randomness_const = gamma_randomness_const;
                }
                if (gamma_duration >= 0)
                {
                    map.gamma_duration = gamma_duration;
                }
                if (m_alpha_swarm > 0)
                {
                    map.spawn_alpha_swarm( m_alpha_swarm );
                }
                if (m_beta_swarm > 0)
                {
                    map.spawn_beta_swarm( m_beta_swarm );
                }
                if (m_gamma_swarm > 0)
                {
                    map.spawn_gamma_swarm( m_gamma_swarm );
                }
                if(m_neutron_spawn_points_goal > 0f)
                {
                    map.m_neutron_spawn_points_goal = m_neutron_spawn_points_goal;
                }
                if(apoc_charge_rate > 0f)
                {
                    map.apoc_charge_rate = apoc_charge_rate;
                }
                if(m_score_multiplier_increase_rate >= 0f)
                {
                    Map.m_score_multiplier_increase_rate = m_score_multiplier_increase_rate;
                }
                if(m_display_trial_mode_screen && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    Global.display_trial_mode_screen = true;
                }
            }
        }

        /// <summary>
        /// Layered membership: add_character puts a character in m_characters, m_tangibles and
        /// m_sprites; radiation and neutrons also join their own lists, lightning joins only
        /// m_sprites and m_lightnings, and particle effects live only in m_particle_effects, which
        /// Draw and Update walk separately. The paired add_ and remove_ methods keep these in step.
        /// </summary>
        SpriteCollection m_hud = new SpriteCollection();
        SpriteCollection m_menu = new SpriteCollection();
        OrderedList<Sprite> m_sprites = new OrderedList< Sprite >();
        List<Sprite> m_intangibles = new List<Sprite>();
        List<Tangible> m_tangibles = new List<Tangible>();
        CharacterCollection m_characters = new CharacterCollection();
        CharacterCollection m_radiation_particles = new CharacterCollection();
        CharacterCollection m_neutrons = new CharacterCollection();
        CharacterCollection m_lightnings = new CharacterCollection();
        CharacterCollection m_particle_effects = new CharacterCollection();
        /// <summary>
        /// Rebuilds the whole round: empties every collection, then creates the background,
        /// boundary, electron with afterimages, bindings, HUD and the nucleus. reset_parameters
        /// runs before the difficulty setting at the end because it clears the difficulty queue,
        /// and any component queued before it would be lost.
        /// </summary>
        public void LoadContent(ContentManager content_manager)
        {
            clear_collections();

            // The background sits at z -1, which compare_sprite_order sorts before sprites at z 0,
            // so it is drawn first.
            Sprite background = new Sprite(content_manager, BACKGROUND_IMAGE);
            background.set_scale( BACKGROUND_SCALE );
            background.set_position(-123f, -77, -1f);
            add_sprite( background );

            // min(1280, 677.65) / 2 - 2 = 336.825, the ring radius used for spawning and the
            // boundary.
            MAP_RADIUS = (Math.Min( MAP_WIDTH, 677.65f) / 2f) - 2f;
            // Ring center: x matches the electron start, y is 360.
            Vector3 center_position = new Vector3(ELECTRON_START_POSITION_X, 360f, 0f);

            scale_map();

            // get_center reads this collidable's planar position, so spawns, neutrons and the
            // proton are all placed relative to it.
            m_circle_boundary.set_position_offset(center_position + new Vector3(0f, -8f, 0f));
            // Added as a physics solid of the ring radius; handle_collisions tests every tangible
            // and the electron against this collidable.
            Circle circle_solid = new Circle( MAP_RADIUS, Vector3.Zero, true );
            m_circle_boundary.add_physics_solid(circle_solid);

            // A new Player each load; its character, the electron, is what the HUD, Draw and the
            // spawn fade checks read.
            Global.player_1 = new Player();
            Character electron = Character.construct( ELECTRON_BASE_SPEED );
            Global.player_1.set_character(electron);

            // The afterimages are ordinary characters in the map lists; their alpha comes from
            // shadow1transparency and shadow2transparency and is set again on every Draw.
            Global.shadow1 = Character.construct(ELECTRON_AFTERIMAGE_1);
            Global.shadow2 = Character.construct(ELECTRON_AFTERIMAGE_2);

            add_character(electron);

            Global.shadow2.sprite_color.A = Global.get_map().shadow2transparency;
            Global.shadow1.sprite_color.A = Global.get_map().shadow1transparency;
            
            add_character(Global.shadow1);
            add_character(Global.shadow2);

            // Camera receives the electron and a fresh snapshot from get_sprites_of_interest on
            // the global map.
            Camera.LoadContent(Global.player_1.get_character(), Global.get_map().get_sprites_of_interest());

            electron.set_frame_dimensions( ELECTRON_FRAME_WIDTH, ELECTRON_FRAME_HEIGHT );
            electron.set_texture_name( ELECTRON_TEXTURE_NAME );
            // Half the frame size, so the sprite is drawn around its position.
            electron.set_position_offset(ELECTRON_FRAME_WIDTH / 2f, ELECTRON_FRAME_HEIGHT / 2f);
            electron.set_scale(ELECTRON_SCALE);

            Global.shadow1.set_position(ELECTRON_START_POSITION_X, ELECTRON_START_POSITION_Y, ELECTRON_START_POSITION_Z);
            Global.shadow1.set_frame_dimensions(ELECTRON_FRAME_WIDTH, ELECTRON_FRAME_HEIGHT);
            // Afterimages use an x offset 15 less than the electron's.
            Global.shadow1.set_position_offset(ELECTRON_FRAME_WIDTH / 2f - 15f, ELECTRON_FRAME_HEIGHT / 2f);
            Global.shadow1.set_scale(ELECTRON_SCALE);

            Global.shadow2.set_position(ELECTRON_START_POSITION_X, ELECTRON_START_POSITION_Y, ELECTRON_START_POSITION_Z);
            Global.shadow2.set_frame_dimensions(ELECTRON_FRAME_WIDTH, ELECTRON_FRAME_HEIGHT);
            Global.shadow2.set_position_offset(ELECTRON_FRAME_WIDTH / 2f - 15f, ELECTRON_FRAME_HEIGHT / 2f);
            Global.shadow2.set_scale(ELECTRON_SCALE);

            // Circle of radius 105 that handle_main_character_boundary_collision uses for the
            // electron against the ring.
            CollisionSolid boundary_solid = new Circle( 210 / 2f, Vector3.Zero, false );
            electron.add_boundary_collidable_solid( boundary_solid );
            // One single-frame animation shared by every electron and afterimage state.
            Animation.Info idle_animation_info = new Animation.Info(0, 0, false);
            electron.add_animation(Character.State.Running, idle_animation_info);
            electron.add_animation(Character.State.Ramming, idle_animation_info);
            electron.add_animation(Character.State.Idle, idle_animation_info);
            electron.add_animation(Character.State.ConjuringApocalypse, idle_animation_info);

            Global.shadow2.add_animation(Character.State.Running, idle_animation_info);
            Global.shadow2.add_animation(Character.State.Ramming, idle_animation_info);
            Global.shadow2.add_animation(Character.State.Idle, idle_animation_info);
            Global.shadow2.add_animation(Character.State.ConjuringApocalypse, idle_animation_info);

            Global.shadow1.add_animation(Character.State.Running, idle_animation_info);
            Global.shadow1.add_animation(Character.State.Ramming, idle_animation_info);
            Global.shadow1.add_animation(Character.State.Idle, idle_animation_info);
            Global.shadow1.add_animation(Character.State.ConjuringApocalypse, idle_animation_info);

            // Ram action with magnitude 5000; the same Info object is shared by all six bindings
            // below.
            Action.Info action = new Action.Info( Action.ram, 0f, Character.State.Ramming );
            action.Magnitude = ELECTRON_CHAIN_LIGHTNING_SPEED;
            action.set_sound_name("SfxLightningUse");
            
            Global.player_1.bind_control_action( Keys.T, action ); 
            Global.player_1.bind_control_action( Keys.J, action );
            Global.player_1.bind_control_action( Keys.Space, action );
            Global.player_1.bind_control_action( Control.CombinationInputs.MouseButtons.LEFT_BUTTON, action );
            Global.player_1.bind_control_action(Buttons.RightTrigger, action);
            Global.player_1.bind_control_action(Buttons.A, action);

            // Apocalypse action, likewise shared by its seven bindings.
            action = new Action.Info( Action.apocalypse, 0f, Character.State.ConjuringApocalypse );
            action.set_sound_name("SfxSpecialUse");
            electron.apoc_fade_rate = 1.7647059f;
            Global.player_1.bind_control_action(Keys.Y, action);
            Global.player_1.bind_control_action(Keys.K, action);
            Global.player_1.bind_control_action(Keys.RightShift, action);
            Global.player_1.bind_control_action(Keys.LeftShift, action);
            Global.player_1.bind_control_action(Control.CombinationInputs.MouseButtons.RIGHT_BUTTON, action);
            Global.player_1.bind_control_action(Buttons.LeftTrigger, action);
            Global.player_1.bind_control_action(Buttons.X, action);

            // Each direction gets one shared Info bound to WASD, arrow keys, left thumbstick and
            // D-pad.
            Action.Info move_up = new Action.Info(Action.move_up);
            Action.Info move_down = new Action.Info(Action.move_down);
            Action.Info move_left = new Action.Info(Action.move_left);
            Action.Info move_right = new Action.Info(Action.move_right);
            move_up.set_sound_name("SfxElectronMove");
            move_down.set_sound_name("SfxElectronMove");
            move_left.set_sound_name("SfxElectronMove");
            move_right.set_sound_name("SfxElectronMove");

            Global.player_1.bind_control_action(Keys.W, move_up);
            Global.player_1.bind_control_action(Keys.S, move_down);
            Global.player_1.bind_control_action(Keys.A, move_left);
            Global.player_1.bind_control_action(Keys.D, move_right);

            Global.player_1.bind_control_action(Keys.Up, move_up);
            Global.player_1.bind_control_action(Keys.Down, move_down);
            Global.player_1.bind_control_action(Keys.Left, move_left);
            Global.player_1.bind_control_action(Keys.Right, move_right);

            Global.player_1.bind_control_action(Buttons.LeftThumbstickUp, move_up);
            Global.player_1.bind_control_action(Buttons.LeftThumbstickDown, move_down);
            Global.player_1.bind_control_action(Buttons.LeftThumbstickLeft, move_left);
            Global.player_1.bind_control_action(Buttons.LeftThumbstickRight, move_right);

            Global.player_1.bind_control_action(Buttons.DPadUp, move_up);
            Global.player_1.bind_control_action(Buttons.DPadDown, move_down);
            Global.player_1.bind_control_action(Buttons.DPadLeft, move_left);
            Global.player_1.bind_control_action(Buttons.DPadRight, move_right);

            electron.set_position(ELECTRON_START_POSITION_X, ELECTRON_START_POSITION_Y, ELECTRON_START_POSITION_Z);
            Global.player_1.set_previous_state();
            reset_parameters();
            // Loads content for the sprites already in m_sprites; characters created later, such
            // as radiation, call Global.load themselves.
            foreach(Sprite s in m_sprites)
            {
                s.LoadContent(content_manager);
            }

            font = Global.load("Miramonte");
            // Score text sits at (995, 100); the wave label shares its y at x 113 and the combo
            // text sits 135 lower at x 95.
            scorePosition = new Vector2(995, 100);
            m_wave_number_position = new Vector2(113, scorePosition.Y);
            m_combo_score_position = new Vector2(95, scorePosition.Y + (160-25));
             
            // The locals named like the fields are different sprites: the fields hold the
            // Capacitor_Bar and Battery_Bar sprites that Update resizes and recolours, while the
            // locals hold the Capacitor and Battery images.
            Sprite lightning_bar = new Sprite( content_manager, "Capacitor" );
            Sprite apocalypse_bar = new Sprite( content_manager, "Battery" );
            Sprite apocalypse_bar2 = new Sprite( content_manager, "Battery" );
            Sprite lightning_bar_image = new Sprite( content_manager, "Capacitor_Bar" );
            this.apocalypse_bar = new Sprite(content_manager, "Battery_Bar");
            this.apocalypse_bar2 = new Sprite(content_manager, "Battery_Bar");            
            this.lightning_bar = lightning_bar_image;

            lightning_bar.set_planar_position(new Vector2(1080f - 140f, 65f + 385f));
            apocalypse_bar.set_planar_position(new Vector2(109f + 1, 55f + 445f));
            apocalypse_bar2.set_planar_position(new Vector2(109f + 91f, 55f + 445f));
            lightning_bar_image.set_planar_position(new Vector2(1080f - 140f, 65f + 385f));
            this.apocalypse_bar.set_planar_position(new Vector2(109f + 1, 55f + 445f));
            this.apocalypse_bar2.set_planar_position(new Vector2(109f + 91f, 55f + 445f));

            lightning_bar.set_scale(0.4f);
            apocalypse_bar.set_scale(0.18f);
            apocalypse_bar2.set_scale(0.18f);
            lightning_bar_image.set_scale(0.4f);
            this.apocalypse_bar.set_scale(0.18f);
            this.apocalypse_bar2.set_scale(0.18f);

            // Frames 0 to 3 looping at 0.1 s each animate the capacitor bar.
            Animation.Info lightning_animation_info = new Animation.Info(0, 3, true);
            lightning_animation_info.set_frame_duration( LIGHTNING_BAR_FRAME_DURATION );

            this.lightning_bar.set_frame_dimensions( 662u, 496u );
            this.lightning_bar.set_animation( lightning_animation_info );

            // Update finds the bars by position in m_hud: 0 is the capacitor bar, 1 and 2 the two
            // battery bars. clear_collections emptied m_hud, so these three must stay the first
            // adds.
            add_gui(lightning_bar_image);
            add_gui(this.apocalypse_bar);
            add_gui(this.apocalypse_bar2);
            add_gui( lightning_bar );
            add_gui( apocalypse_bar );
            add_gui( apocalypse_bar2 );

            // Neutrons go first, placed around get_center, where spawn_proton then puts the
            // proton.
            LinkedList<float> neutron_angles = MathExt.get_random_evenly_spaced_angles(initial_neutron_count);

            foreach(float angle in neutron_angles)
                spawn_neutron(angle);

            spawn_proton();

            TelvetroDifficultySetting.set_difficulty_setting( this );
        }

        /// <summary>
        /// Empties every entity list, drops the proton and clears the session flag so Draw returns
        /// to the menu. The lists are cleared in place, so references held elsewhere see them
        /// empty.
        /// </summary>
        void clear_collections()
        {
            m_game_session_started = false;
            m_prev_logged_chain_lightning_position = Vector2.Zero;

            m_hud.Clear();
            m_menu.Clear();
            m_sprites.Clear();
            m_intangibles.Clear();
            m_tangibles.Clear();
            m_characters.Clear();
            m_lightnings.Clear();
            m_radiation_particles.Clear();
            m_neutrons.Clear();
            m_proton = null;
            m_particle_effects.Clear();
        }

        /// <summary>
        /// Map-side values a DifficultyComponent can overwrite; gamma_randomness_const and
        /// gamma_duration are not reset by reset_parameters.
        /// </summary>
        public float gamma_randomness_const = 0.3f;
        public int gamma_duration = 30;
        public float apoc_charge_rate = DEFAULT_APOC_CHARGE_RATE;
        public float m_neutron_spawn_points_goal = DEFAULT_NEUTRON_SPAWN_POINTS_GOAL;

        /// <summary>
        /// When a list has entries, each spawn tick spawns one enemy per angle instead of one at a
        /// random angle. reset_parameters clears them in place, which also empties any component
        /// list that execute shared.
        /// </summary>
        LinkedList<float> m_alpha_spawn_angles = new LinkedList<float>();
        LinkedList<float> m_beta_spawn_angles = new LinkedList<float>();
        LinkedList<float> m_gamma_spawn_angles = new LinkedList<float>();

        /// <summary>
        /// Backing fields for the rate properties; write through the properties so the spawn timers
        /// are rescheduled.
        /// </summary>
        float _alpha_spawn_rate;
        float _beta_spawn_rate;
        float _gamma_spawn_rate;

        float m_alpha_score_worth = DEFAULT_ALPHA_SCORE_WORTH;
        float m_beta_score_worth = DEFAULT_BETA_SCORE_WORTH;
        float m_gamma_score_worth = DEFAULT_GAMMA_SCORE_WORTH;

        /// <summary>
        /// Setting a rate keeps progress through the current interval. Elapsed time is the old
        /// interval minus time left, or the overshoot when the timer is negative; the new timer is
        /// the new interval minus that. Example: rate 0.5 with 0.5 s left has 1.5 s elapsed, and
        /// switching to rate 1 gives 1 - 1.5 = -0.5, so the next spawn_enemies fires at once. A
        /// rate of 0 or less parks the timer at +infinity.
        /// </summary>
        float m_alpha_spawn_rate
        {
            get
            {
                return _alpha_spawn_rate;
            }
            set
            {
                float current_timer = 0f;
                if (_alpha_spawn_rate > 0f)
                {
                    if(m_alpha_spawn_timer < 0f)
                    {
                        current_timer = -m_alpha_spawn_timer;
                    }else if (m_alpha_spawn_timer > 0f && _alpha_spawn_rate > 0f)
                    {
                        current_timer = 1f / _alpha_spawn_rate - m_alpha_spawn_timer;
                    }
                }

                _alpha_spawn_rate = value;

                if (_alpha_spawn_rate <= 0f)
                {
                    m_alpha_spawn_timer = float.PositiveInfinity;
                    return;
                }

                m_alpha_spawn_timer = (1f / _alpha_spawn_rate) - current_timer;
            }
        }

        /// <summary>
        /// Same rescheduling as m_alpha_spawn_rate, for beta.
        /// </summary>
        float m_beta_spawn_rate
        {
            get
            {
                return _beta_spawn_rate;
            }
            set
            {
                float current_timer = 0f;
                if (_beta_spawn_rate > 0f)
                {
                    if (m_beta_spawn_timer < 0f)
                    {
                        current_timer = -m_beta_spawn_timer;
                    }
                    else if (m_beta_spawn_timer > 0f && _beta_spawn_rate > 0f)
                    {
                        current_timer = 1f / _beta_spawn_rate - m_beta_spawn_timer;
                    }
                }

                _beta_spawn_rate = value;

                if (_beta_spawn_rate <= 0f)
                {
                    m_beta_spawn_timer = float.PositiveInfinity;
                    return;
                }

                m_beta_spawn_timer = (1f / _beta_spawn_rate) - current_timer;
            }
        }

        /// <summary>
        /// Same rescheduling as m_alpha_spawn_rate, for gamma.
        /// </summary>
        float m_gamma_spawn_rate
        {
            get
            {
                return _gamma_spawn_rate;
            }
            set
            {
                float current_timer = 0f;
                if (_gamma_spawn_rate > 0f)
                {
                    if (m_gamma_spawn_timer < 0f)
                    {
                        current_timer = -m_gamma_spawn_timer;
                    }
                    else if (m_gamma_spawn_timer > 0f && _gamma_spawn_rate > 0f)
                    {
                        current_timer = 1f / _gamma_spawn_rate - m_gamma_spawn_timer;
                    }
                }

                _gamma_spawn_rate = value;

                if (_gamma_spawn_rate <= 0f)
                {
                    m_gamma_spawn_timer = float.PositiveInfinity;
                    return;
                }

                m_gamma_spawn_timer = (1f / _gamma_spawn_rate) - current_timer;
            }
        }

        /// <summary>
        /// Restores tuning to defaults, empties the spawn angle lists and the difficulty queue,
        /// sets the wave to 1 and hides the combo display. Setting each rate to 0 parks its timer
        /// at +infinity.
        /// </summary>
        void reset_parameters()
        {
            m_stop_update = false;
            m_game_running_time = 0f;

            apoc_charge_rate = DEFAULT_APOC_CHARGE_RATE;
            apoc_energy_used_per_attack = DEFAULT_APOC_ENERGY_USED_PER_ATTACK;
            ram_charge_rate = DEFAULT_RAM_CHARGE_RATE;
            m_neutron_spawn_points_goal = DEFAULT_NEUTRON_SPAWN_POINTS_GOAL;

            m_alpha_spawn_rate = DEFAULT_ALPHA_SPAWN_RATE;
            m_beta_spawn_rate = DEFAULT_BETA_SPAWN_RATE;
            m_gamma_spawn_rate = DEFAULT_GAMMA_SPAWN_RATE;
            m_alpha_score_worth = DEFAULT_ALPHA_SCORE_WORTH;
            m_beta_score_worth = DEFAULT_BETA_SCORE_WORTH;
            m_gamma_score_worth = DEFAULT_GAMMA_SCORE_WORTH;

            shadow_update_timer = DEFAULT_SHADOW_UPDATE_TIMER;
            shadow_update_counter = DEFAULT_SHADOW_UPDATE_COUNTER;
            shadow2transparency = DEFAULT_SHADOW_2_TRANSPARENCY;
            shadow1transparency = DEFAULT_SHADOW_1_TRANSPARENCY;

            m_score_multiplier_increase_rate = DEFAULT_SCORE_MULTIPLIER_INCREASE_RATE;

            m_alpha_speed = DEFAULT_ALPHA_SPEED;
            m_beta_speed = DEFAULT_BETA_SPEED;
            m_beta_rotation_speed = DEFAULT_BETA_ROTATION_SPEED;
            m_gamma_speed = DEFAULT_GAMMA_SPEED;

            m_alpha_spawn_angles.Clear();
            m_beta_spawn_angles.Clear();
            m_gamma_spawn_angles.Clear();

            m_difficulty_components.Clear();

            m_wave_number = 1;

            m_combo_score = 0;
            m_combo = 0;
            m_combo_score_display_duration_before_fade = 0;
            m_combo_score_alpha_color = 0;
        }

        Color fontColor = new Color(184, 180, 219);
        /// <summary>
        /// Expects sprite_batch to be begun already: it ends the batch after the world sprites, may
        /// apply the apocalypse distortion to render_target, then begins a new Immediate,
        /// AlphaBlend batch that is still open when Draw returns. The electron is skipped in the
        /// sorted pass and drawn after its afterimages so it sits on top.
        /// </summary>
        public void Draw(Camera.Info camera, SpriteBatch sprite_batch, RenderTarget2D render_target, Vector2 position_offset, Vector2 scale)
        {
            if(m_game_session_started)
            {
                // Sorted every frame by z, then y, then x, then hash code, so at equal z sprites
                // lower on screen draw over higher ones.
                m_sprites.Sort(compare_sprite_order);

                // Afterimage trail: every 3rd call shadow2 takes shadow1's old spot and shadow1
                // takes the electron's, so they lag about 3 and 6 Draw calls behind.
                shadow_update_counter++;

                if (shadow_update_counter >= shadow_update_timer)
                {
                    Global.shadow2.set_planar_position(Global.shadow1.get_planar_position());
                    Global.shadow1.set_planar_position(Global.player_1.get_character().get_planar_position());
                    shadow_update_counter = 0;
                }

                foreach (Sprite s in m_sprites)
                {
                    if(s != Global.player_1.get_character())
                        s.Draw(camera, sprite_batch, position_offset, scale);
                }

                sprite_batch.End();

                // While the electron conjures the apocalypse, the distortion is drawn at its
                // screen position with its apoc_radius scaled by scale.X.
                if (Global.player_1.get_character().get_action_state() == Character.State.ConjuringApocalypse)
                {
                    Distortion.distort_test(sprite_batch, Global.get_graphics_device_manager().GraphicsDevice,
                                            Global.get_content_manager(), render_target, Color.Black, null,
                                            Global.player_1.get_character().get_planar_position() * scale + position_offset,
                                            Global.player_1.get_character().apoc_radius * scale.X );
                }

                sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                
                Global.shadow2.sprite_color.A = Global.get_map().shadow2transparency;
                Global.shadow1.sprite_color.A = Global.get_map().shadow1transparency;
                
                Global.shadow2.Draw(camera, sprite_batch, position_offset, scale);
                Global.shadow1.Draw(camera, sprite_batch, position_offset, scale);
                Global.player_1.get_character().Draw(camera, sprite_batch, position_offset, scale);

                foreach (ParticleEffect p in m_particle_effects)
                {
                    p.Draw(camera, sprite_batch, position_offset, scale);
                }

                // Text alpha follows the electron's Transparency, so score text fades with the
                // apocalypse and death fades.
                fontColor.A = (byte)Global.player_1.get_character().Transparency;
                
                // Text positions are in map units, multiplied by scale and shifted by
                // position_offset like the sprites, and drawn at the same scale.
                sprite_batch.DrawString( font, "Score", scale * scorePosition + position_offset, fontColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );
                sprite_batch.DrawString( font, ((int)MathExt.round(Global.Score)).ToString(), scale * (scorePosition + new Vector2( 0f, 27 )) + position_offset, fontColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );
                sprite_batch.DrawString( font, "High Score", scale * (scorePosition + new Vector2( 0f, 75 )) + position_offset, fontColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );
                sprite_batch.DrawString( font, ((int)MathExt.round( Global.HighScore )).ToString(), scale * (scorePosition + new Vector2( 0f, 75 + 27 )) + position_offset, fontColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f );

                foreach (Sprite s in m_hud)
                {
                    s.Draw(camera, sprite_batch, position_offset, scale);
                }

                // The wave is zero-padded to two digits, so wave 3 shows as 03.
                sprite_batch.DrawString(font, "Wave: " + String.Format("{0,-2:00}", m_wave_number), scale * m_wave_number_position + position_offset, fontColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // Combo text shows only until Update's fade brings its alpha to 0.
                if (m_combo_score_alpha_color > 0)
                {
                    Color text_color = fontColor;
                    float combo_score_scale = 0.9f * scale.X;
                    string combo_string = String.Format("{0,0:00}", m_combo.ToString()) + (m_combo > 1 ? " CHAINS!" : " CHAIN!");
                    string combo_score_string = "+" + String.Format("{0,0:00}", m_combo_score) + "   ";
                    // Shifts the score line right so it sits roughly centered under the chain
                    // line, which is drawn 1.25 times larger: the length gap times 25 units. A
                    // 9-character chain line and an 8-character score line give (11.25 - 8) / 2 ×
                    // 25 ≈ 40.6.
                    float combo_score_offset = (combo_string.Length * 1.25f - combo_score_string.Length) / 2f;
                    text_color.A = (byte)m_combo_score_alpha_color;

                    sprite_batch.DrawString(font, combo_string, scale * m_combo_score_position + position_offset, text_color, 0f, Vector2.Zero, combo_score_scale * 1.25f, SpriteEffects.None, 0f);
                    sprite_batch.DrawString(font, combo_score_string, scale * m_combo_score_position + new Vector2(combo_score_offset * 25, 60) + position_offset, text_color, 0f, Vector2.Zero, combo_score_scale, SpriteEffects.None, 0f);
                }
                Action.Draw( camera, sprite_batch, position_offset, scale );
            }else
            {
                // Before a session starts only the menu sprites are drawn.
                foreach (Sprite s in m_menu)
                {
                    s.Draw( camera, sprite_batch, position_offset, scale );
                }
            }
        }
        
        /// <summary>
        /// Per-frame order: combo fade, handling of dead radiation, the particle pass, dead
        /// neutrons, the proton death sequence, removal of dead lightning and characters, HUD bars,
        /// then spawning and entity updates unless frozen, the global Action causes, collisions,
        /// and last the particle cap.
        /// </summary>
        public virtual void Update(GameTime game_time)
        {
            // Combo text keeps full alpha for its display time, then loses about 450 alpha per
            // second: a 0.016 s frame past zero subtracts round(7.2), about 7, and the countdown
            // is pinned at 0 so each later frame subtracts only its own time. From 255 that takes
            // about 0.57 s.
            m_combo_score_display_duration_before_fade -= (float)game_time.ElapsedGameTime.TotalSeconds;
            if (m_combo_score_display_duration_before_fade < 0f)
            {
                m_combo_score_alpha_color += (int)MathExt.round( 450 * m_combo_score_display_duration_before_fade );
                m_combo_score_display_duration_before_fade = 0f;
                if(m_combo_score_alpha_color < 0)
                {
                    m_combo_score_alpha_color = 0;
                }
            }

            // While the proton is dead, a dead radiation particle is revived and its damaging
            // volume cleared, so it stays on the map but harmless; otherwise remove_radiation
            // plays its death effects and the index steps back to recheck the slot that shifted
            // down.
            for (int i = 0; i < m_radiation_particles.Count; i++)
            {
                if (!m_radiation_particles[i].is_alive())
                {
                    if (!m_proton.is_alive())
                    {
                        m_radiation_particles[i].revives();
                        m_radiation_particles[i].clear_damaging_volume();
                    }
                    else
                    {
                        remove_radiation(m_radiation_particles[i]);
                        i--;
                    }
                }
            }

            // With no ancillary thread the particle pass runs inline right here.
            update_ancillary_thread_game_time = game_time;
            if(m_ancillary_thread == null)
            {
                execute_ancillary_thread_task(game_time);
            }

            // A neutron that died while the proton lives is replaced by a skeleton at the same
            // spot that plays frames 0 to 3 and dies after 4 × 0.07 = 0.28 s; the skeleton joins
            // only the character lists, not m_neutrons.
            for (int i = 0; i < m_neutrons.Count; i++)
            {
                if (!m_neutrons[i].is_alive() && m_proton.is_alive())
                {
                    Character neutron = m_neutrons[i];
                    Character neutron_skeleton = Character.construct();
                    neutron_skeleton.set_frame_dimensions(ELECTRON_FRAME_WIDTH - 30, ELECTRON_FRAME_HEIGHT);
                    neutron_skeleton.set_texture_name("neutron death sprite sheet");
                    neutron_skeleton.set_position_offset((ELECTRON_FRAME_WIDTH - 30) / 2, ELECTRON_FRAME_HEIGHT / 2);
                    neutron_skeleton.set_scale(NEUTRON_SCALE);
                    Global.load(neutron_skeleton);
                    Animation.Info neutron_death_animation_info = new Animation.Info( 0, 3, false );
                    neutron_death_animation_info.set_frame_duration( DEAD_NEUTRON_ANIMATION_FRAME_DURATION );
                    neutron_skeleton.add_animation( Character.State.Idle, neutron_death_animation_info );
                    neutron_skeleton.add_animation( Character.State.Dying, neutron_death_animation_info );
                    neutron_skeleton.set_planar_position(neutron.get_planar_position());

                    add_character(neutron_skeleton);

                    Action.Info neutron_death_action_info = new Action.Info( Action.die_after_magnitude_seconds, 0f, Character.State.Dying, Character.State.Dying );
                    neutron_death_action_info.Magnitude = DEAD_NEUTRON_ANIMATION_NUMBER_OF_FRAMES * DEAD_NEUTRON_ANIMATION_FRAME_DURATION;
                    neutron_skeleton.execute_action( neutron_death_action_info );
                    
                    remove_neutron(neutron);
                    i--;
                }
            }

            // Proton death runs in stages over several frames, and any dead proton freezes
            // updates. First pass, not yet Fading: every other sprite, HUD item, particle effect
            // and both afterimages get a fade-out cause, the proton loses its damagable and
            // physics volumes, is revived, set Fading, and given a
            // process_die_after_fade_out_duration cause. Dead again while Fading: a
            // death-animation skeleton replaces m_proton. Dead with action state Dying:
            // remove_proton ends the game.
            if (m_proton != null && !m_proton.is_alive())
            {
                freeze_update();
                if (m_proton.get_action_state() != Character.State.Dying)
                {
                    if ( m_proton.get_animation_state() != Character.State.Fading && m_proton.get_animation_state() != Character.State.Dying )
                    {
                        // make all non-essentials fade out.
                        Action.clear_causes();
                        foreach(Sprite s in m_sprites)
                        {
                            if (s != m_proton)
                            {
                                Action.Cause c = Action.Cause.construct( s, Action.process_fade_out, DEAD_PROTON_SCREEN_FADE_RATE );
                                Action.add_cause( c );
                            }
                        }

                        foreach(Sprite s in m_hud)
                        {
                            Action.Cause c = Action.Cause.construct( s, Action.process_fade_out, DEAD_PROTON_SCREEN_FADE_RATE );
                            Action.add_cause( c );
                        }

                        foreach(Sprite s in m_particle_effects)
                        {
                            Action.Cause c = Action.Cause.construct( s, Action.process_fade_out, DEAD_PROTON_SCREEN_FADE_RATE );
                            Action.add_cause( c );
                        }

                        Action.Cause cc = Action.Cause.construct( Global.shadow1, Action.process_fade_out, DEAD_PROTON_SCREEN_FADE_RATE );
                        Action.add_cause( cc );
                        cc = Action.Cause.construct( Global.shadow2, Action.process_fade_out, DEAD_PROTON_SCREEN_FADE_RATE );
                        Action.add_cause( cc );

                        m_proton.clear_damagable_volume();
                        m_proton.clear_physics_volume();
                        m_proton.set_animation_state( Character.State.Fading );
                        m_proton.revives();

                        cc = Action.Cause.construct( null, Action.process_die_after_fade_out_duration, DEAD_PROTON_SCREEN_FADE_RATE );
                        cc.character = m_proton;
                        Action.add_cause( cc );
                    }else if(m_proton.get_animation_state() != Character.State.Dying)
                    {
                        // The skeleton's death animation lasts 4 × 0.15 = 0.6 s. The old proton
                        // stays dead, so the removal loop below drops it from the map lists in
                        // this same frame.
                        Character proton_skeleton = Character.construct();
                        Global.soundBank.PlayCue("SfxProtonDeath");
                        proton_skeleton.set_frame_dimensions(ELECTRON_FRAME_WIDTH - 105, ELECTRON_FRAME_HEIGHT);
                        proton_skeleton.set_texture_name("proton death sprite sheet");
                        proton_skeleton.set_position_offset((ELECTRON_FRAME_WIDTH - 105) / 2f, ELECTRON_FRAME_HEIGHT / 2);
                        proton_skeleton.set_scale(PROTON_SCALE);
                        Global.load(proton_skeleton);
                        Animation.Info proton_death_animation_info = new Animation.Info( 0, 3, false );
                        proton_death_animation_info.set_frame_duration( DEAD_PROTON_ANIMATION_FRAME_DURATION );
                        proton_skeleton.add_animation( Character.State.Idle, proton_death_animation_info );
                        proton_skeleton.add_animation( Character.State.Dying, proton_death_animation_info );
                        proton_skeleton.set_planar_position(m_proton.get_planar_position());

                        add_character(proton_skeleton);

                        Action.Info proton_death_action_info = new Action.Info( Action.die_after_magnitude_seconds, 0f, Character.State.Dying, Character.State.Dying );
                        proton_death_action_info.Magnitude = DEAD_PROTON_ANIMATION_NUMBER_OF_FRAMES * DEAD_PROTON_ANIMATION_FRAME_DURATION;
                        proton_skeleton.execute_action( proton_death_action_info );

                        m_proton = proton_skeleton;
                    }
                }else
                {
                    remove_proton( m_proton );
                }
            }

            // While updates are frozen, the proton still advances its actions and animation so the
            // fade and death animation keep running.
            if(m_proton != null)
            {
                if (m_stop_update)
                {
                    m_proton.update_actions( game_time );
                    m_proton.update_animation( game_time );
                }
                
            }

            // Dead lightning and characters are removed by index, stepping back after each removal
            // so the shifted entry is not skipped.
            for (int i = 0; i < m_lightnings.Count; i++)
            {
                if (!m_lightnings[i].is_alive())
                {
                    remove_lightning(m_lightnings[i]);
                    i--;
                }
            }

            for (int i = 0; i < m_characters.Count; i++)
            {
                if (!m_characters[i].is_alive())
                {
                    remove_character(m_characters[i]);
                    i--;
                }
            }

            // j is the position in m_hud set up by LoadContent: 0 capacitor bar, 1 first battery
            // bar, 2 second battery bar; later entries only get Update.
            int j = 0;
            foreach(Sprite bar in m_hud)
            {
                if (j == 0)
                {
                    // Width is 182 plus 275 × ram_charge, so ram_charge 0.5 gives 182 + 137 = 319.
                    bar.set_capacitor_bar_width(182 + (int)(275f * Global.player_1.get_character().ram_charge));
                }
                if (j == 1)
                {
                    // The first battery fills over apoc_charge 0 to 0.5: width 135 + 2 × (int)(413
                    // × charge), so 0.25 gives 135 + 206 = 341 and 0.5 gives 547.
                    bar.set_capacitor_bar_width(135 + 2 * (int)(413f * Math.Min( Global.player_1.get_character().apoc_charge, 0.5f )));
                    // Only this branch advances highlight_full, so the blink runs while the first
                    // battery holds one attack's worth of charge: 0 to 199 ms steady, 200 to 399
                    // ms flash, then reset.
                    if (Global.player_1.get_character().apoc_charge >= apoc_energy_used_per_attack)
                    {
                        if (highlight_full >= 200)
                        {
                            bar.set_color(APOC_BAR_FLASH_COLOR);
                            highlight_full += game_time.ElapsedGameTime.Milliseconds;
                            if (highlight_full >= 400)
                            {
                                highlight_full = 0;
                            }
                        }
                        else
                        {
                            bar.set_color(APOC_BAR_FULL_CHARGE_COLOR);
                            highlight_full += game_time.ElapsedGameTime.Milliseconds;
                        }
                    }
                    else
                    {
                        bar.set_color(APOC_BAR_UNCHARGED_COLOR);
                    }
                }
                if(j == 2)
                {
                    // The second battery fills over charge 0.5 to 1: width 135 + max(2 × (int)(413
                    // × charge) - 412, 0), so 0.75 gives 135 + 206 = 341 and 1.0 gives 549. It
                    // reads highlight_full without advancing it, so both batteries blink in step.
                    int barWidth = 412;
                    bar.set_capacitor_bar_width(135 + System.Math.Max(2 * (int)(413f * Global.player_1.get_character().apoc_charge) - barWidth,0));
                    // Lit only when the charge covers two attacks, 1.0 with the default cost of
                    // 0.5.
                    if (Global.player_1.get_character().apoc_charge >= 2* apoc_energy_used_per_attack)
                    {
                        if ( highlight_full >= 200 )
                        {
                            bar.set_color(APOC_BAR_FLASH_COLOR);
                        }
                        else
                        {
                            bar.set_color(APOC_BAR_FULL_CHARGE_COLOR);
                        }
                    }
                    else
                    {
                        bar.set_color(APOC_BAR_UNCHARGED_COLOR);
                    }
                }
                j++;
                bar.Update(game_time);
            }


            // Frozen frames skip spawning and entity updates; the electron's actions still run
            // while its apocalypse radius is above 0 so a running apocalypse can finish.
            if(!m_stop_update)
            {
                spawn_enemies(game_time);

                // Previous positions are recorded before any action or task moves an entity this
                // frame.
                for (int i = 0; i < m_tangibles.Count; i++)
                {
                    m_tangibles[i].set_previous_position(m_tangibles[i].get_position());
                }

                // Each kind of update runs over the whole list before the next kind starts.
                for (int i = 0; i < m_lightnings.Count; i++)
                {
                    m_lightnings[i].update_actions(game_time);
                }

                for (int i = 0; i < m_lightnings.Count; i++)
                {
                    m_lightnings[i].update_animation(game_time);
                }

                for (int i = 0; i < m_characters.Count; i++)
                {
                    m_characters[i].update_actions(game_time);
                }

                for (int i = 0; i < m_characters.Count; i++)
                {
                    m_characters[i].update_tasks(game_time);
                }

                for (int i = 0; i < m_tangibles.Count; i++)
                {
                    m_tangibles[i].update_animation(game_time);
                }
                
                for (int i = 0; i < m_intangibles.Count; i++)
                {
                    m_intangibles[i].Update(game_time);
                }
                
            }else
            {
                if(Global.player_1.get_character().apoc_radius > 0f)
                {
                    Global.player_1.get_character().update_actions( game_time );
                }
            }

            // Global causes advance every frame, frozen or not, which is what lets the death fade
            // progress.
            Action.Update( game_time );

            // Collisions run every frame, including frozen ones.
            handle_collisions();

            // Removes dead effects, and while more than 20 remain removes entries from the front,
            // so the earliest in the list go first.
            for (int i = 0; i < m_particle_effects.Count; i++)
            {
                if (m_particle_effects.Count > MAX_PARTICLE_EFFECTS_ON_SCREEN || !m_particle_effects[i].is_alive())
                {
                    remove_particle_effect(m_particle_effects[i]);
                    i--;
                }
            }
            // The particle update runs here only when no one has taken this frame's game time;
            // execute_ancillary_thread_task clears it once it has done the same work.
            if (!m_stop_update && update_ancillary_thread_game_time != null)
            {
                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_actions(game_time);
                }

                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_tasks(game_time);
                }

                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_animation(game_time);
                }
            }

            // Clears the handoff so the next frame starts with no pending particle work.
            update_ancillary_thread_game_time = null;
            while(update_ancillary_thread_game_time != null)
            {
                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Returns a new collection with the characters present at the call; characters added to
        /// the map later do not appear in it.
        /// </summary>
        public SpriteCollection get_sprites_of_interest()
        {
            SpriteCollection sprites_of_interest = new SpriteCollection();

            foreach (Character c in m_characters)
                sprites_of_interest.Add(c);

            return sprites_of_interest;
        }

        /// <summary>
        /// Returns the live list, not a copy; removing through it leaves the map's other lists
        /// untouched.
        /// </summary>
        public CharacterCollection get_characters()
        {
            return m_characters;
        }

        public CharacterCollection get_radiations()
        {
            return m_radiation_particles;
        }

        /// <summary>
        /// Radiation damages each neutron and the proton, the electron damages each radiation
        /// particle, radiation is pushed against neutrons and the proton, then every tangible and
        /// the electron are kept inside the ring.
        /// </summary>
        public void handle_collisions()
        {
            for (int i = 0; i < m_radiation_particles.Count; i++)
            {
                for (int j = 0; j < m_neutrons.Count; j++)
                {
                    Collidable.handle_damaging_collision(m_radiation_particles[i], m_neutrons[j]);
                }
                Collidable.handle_damaging_collision(m_radiation_particles[i], m_proton);
            }
            for (int i = 0; i < m_radiation_particles.Count; i++)
            {
                Collidable.handle_damaging_collision(Global.player_1.get_character(), m_radiation_particles[i]);
            }

            for (int i = 0; i < m_radiation_particles.Count; i++)
            {
                    for (int j = 0; j < m_neutrons.Count; j++)
                    {
                        Collidable.handle_physics_collision(m_radiation_particles[i], m_neutrons[j]);
                    }
                    if (m_proton != null)
                    {
                        Collidable.handle_physics_collision(m_radiation_particles[i], m_proton);
                    }
            }
            for (int i = 0; i < m_tangibles.Count; i++)
            {
                Collidable.handle_boundary_collision(m_circle_boundary, m_tangibles[i]);
            }

            Collidable.handle_main_character_boundary_collision(m_circle_boundary, Global.player_1.get_character());
        }

        public void add_menu_gui(Sprite sprite)
        {
            m_menu.Add(sprite);
        }

        public void add_gui(Sprite sprite)
        {
            m_hud.Add(sprite);
        }

        public void remove_gui(Sprite sprite)
        {
            m_hud.Remove(sprite);
        }

        public SpriteCollection get_gui()
        {
            return m_hud;
        }

        public OrderedList<Sprite> get_sprites()
        {
            return m_sprites;
        }

        public void add_sprite(Sprite sprite)
        {
            m_sprites.Add(sprite);
        }

        public void remove_sprite(Sprite sprite)
        {
            m_sprites.Remove(sprite);
        }

        /// <summary>
        /// Intangibles are drawn and get a plain Update each frame but take part in no collisions.
        /// </summary>
        public void add_intangible(Sprite intangible)
        {
            add_sprite( intangible );
            m_intangibles.Add( intangible );
        }

        public void remove_intangible(Sprite intangible)
        {
            remove_sprite( intangible );
            m_intangibles.Remove( intangible );
        }

        public void add_tangible(Tangible tangible)
        {
            add_sprite( tangible );
            m_tangibles.Add( tangible );
        }

        public void remove_tangible(Tangible tangible)
        {
            remove_sprite( tangible );
            m_tangibles.Remove( tangible );
        }

        /// <summary>
        /// A character is also a tangible and a sprite, so it is drawn, updated and kept inside the
        /// ring.
        /// </summary>
        public void add_character( Character character )
        {
            add_tangible( character );
            m_characters.Add( character );
        }

        public void remove_character( Character character )
        {
            remove_tangible( character );
            m_characters.Remove( character );
        }

        /// <summary>
        /// Lightning is drawn and updated through m_lightnings but is not a tangible, so it gets no
        /// boundary checks or previous-position tracking.
        /// </summary>
        public void add_lightning(Character lightning)
        {
            add_sprite( lightning );
            m_lightnings.Add( lightning );
        }

        public void remove_lightning(Character lightning)
        {
            remove_sprite( lightning );
            m_lightnings.Remove( lightning );
            // destruct runs after the lightning has left both lists.
            lightning.destruct();
        }

        public void add_radiation(Character radiation)
        {
            add_character( radiation );
            m_radiation_particles.Add( radiation );
        }

        /// <summary>
        /// Besides removal this plays a death cue and a particle burst chosen by texture name, then
        /// increments Global.num_units, which shrinks later bursts until set_combo_score_display
        /// resets it. The burst for this kill uses the count from before the increment.
        /// </summary>
        public void remove_radiation(Character radiation)
        {
            remove_character( radiation );
            m_radiation_particles.Remove( radiation );
            radiation.destruct();

            if ( radiation.get_texture_name() == ALPHA_TEXTURE_NAME )
            {
                Global.soundBank.PlayCue("SfxAlphaDeath");
                spawn_particle_effects( radiation.get_position(), ALPHA_PARTICLE_EFFECT_COLOR );
            }else if(radiation.get_texture_name() == BETA_TEXTURE_NAME)
            {
                Global.soundBank.PlayCue("SfxBetaDeath");
                spawn_particle_effects( radiation.get_position(), BETA_PARTICLE_EFFECT_COLOR );
            }else if(radiation.get_texture_name() == GAMMA_TEXTURE_NAME)
            {
                Global.soundBank.PlayCue("SfxGammaDeath");
                spawn_particle_effects( radiation.get_position(), GAMMA_PARTICLE_EFFECT_COLOR );
            }

            Global.num_units++;
        }

        /// <summary>
        /// Particle effects join only this list; Draw and Update handle them apart from m_sprites.
        /// </summary>
        public void add_particle_effect(Character particle)
        {
            m_particle_effects.Add(particle);
        }

        public void remove_particle_effect(Character particle)
        {
            m_particle_effects.Remove(particle);
            particle.destruct();
        }

        public void add_neutron( Character neutron )
        {
            add_character( neutron );
            m_neutrons.Add( neutron );
            if(!m_simulate_game)
            {
                Global.soundBank.PlayCue("SfxNeutronSpawn");
            }
        }

        /// <summary>
        /// Plays the death cue unconditionally, unlike add_neutron, which is silent while
        /// m_simulate_game is set.
        /// </summary>
        public void remove_neutron( Character neutron )
        {
            remove_character( neutron );
            m_neutrons.Remove( neutron );
            neutron.destruct();
            Global.soundBank.PlayCue("SfxNeutronDeath");
        }

        public void add_proton( Character proton )
        {
            add_character( proton );
            m_proton = proton;
        }

        /// <summary>
        /// Ends the game: clears m_proton, sets Global.game_over and restores the default volume.
        /// </summary>
        public void remove_proton( Character proton )
        {
            remove_character( proton );
            m_proton = null;
            Global.game_over = true;
            Global.set_volume(DEFAULT_VOLUME);
        }

        /// <summary>
        /// Spawn positions, neutron angles and the proton position are all measured from here.
        /// </summary>
        public Vector2 get_center()
        {
            return m_circle_boundary.get_planar_position();
        }

        /// <summary>
        /// Spawns a two-ring burst at position. One life jitter in [0, 1.5) s is drawn per burst,
        /// so outer particles live 1.1 s plus that. Outer ring: star_animation frames 0 to 3, speed
        /// 800 × a factor in (0.65, 1], scale in [0.4, 1). Inner ring: the colour lifted by 50 per
        /// channel up to 255, one of three star_dust textures, speed 760 × a fresh factor, scale
        /// 1.3, life × 1.9, fade duration 1.4.
        /// </summary>
        private void spawn_particle_effects(Vector3 position, Color color)
        {
            // Example with num_units 3: inner max(10 - 6, 0) = 4, outer max(5 - 3, 2) = 2.
            int num_inner_ring_particle_effects = Math.Max( NUMBER_OF_INNER_RING_PARTICLE_EFFECTS - Global.num_units * NUMBER_OF_INNER_PARTICLES_DECREASED_PER_COMBO, MIN_NUMBER_OF_INNER_PARTICLES );
            int num_outer_ring_particle_effects = Math.Max( NUMBER_OF_OUTER_RING_PARTICLE_EFFECTS - Global.num_units, MIN_NUMBER_OF_OUTER_PARTICLES );

            int life_duration_jitter = Global.random.Next( (int)(PARTICLE_EFFECT_LIFE_DURATION_JITTER * PARTICLE_EFFECT_LIFE_DURATION_JITTER_PRECISION) );
            float real_life_duration_jitter = life_duration_jitter / PARTICLE_EFFECT_LIFE_DURATION_JITTER_PRECISION;

            LinkedList<float> thetas = MathExt.get_random_evenly_spaced_angles( num_outer_ring_particle_effects );
            foreach (float theta in thetas)
            {
                // Each particle's angle is its evenly spaced slot plus a jitter in [-0.3, 0.3)
                // radians.
                float modified_theta = theta + get_jitter_angle();

                Vector2 move_direction = MathExt.get_vector( modified_theta );

                spawn_particle_effect( "star_animation", 3, ParticleEffect.Type.OUTER_RING, position, new Vector3( move_direction, 0 ), color, get_jitter_speed_scale() * PARTICLE_EFFECT_SPEED, get_jitter_scale( PARTICLE_EFFECT_MIN_SCALE, PARTICLE_EFFECT_MAX_SCALE ), PARTICLE_EFFECT_LIFE_DURATION + real_life_duration_jitter, PARTICLE_EFFECT_FADE_DURATION );
            }

            thetas = MathExt.get_random_evenly_spaced_angles( num_inner_ring_particle_effects );
            float modified_speed = PARTICLE_EFFECT_SPEED * PARTICLE_EFFECT_INNER_RING_SPEED_RATIO;
            foreach ( float theta in thetas )
            {
                float modified_theta = theta + get_jitter_angle();

                Vector2 move_direction = MathExt.get_vector( modified_theta );

                {
                    Color new_color = new Color( Math.Min( color.R + 50, 255 ), Math.Min( color.G + 50, 255 ), Math.Min( color.B + 50, 255 ), 255 );
                    string texture_name = "star_dust_0" + (Global.random.Next( 3 ) + 1).ToString();

                    spawn_particle_effect( texture_name, 1, ParticleEffect.Type.INNER_RING, position, new Vector3( move_direction, 0 ), new_color, get_jitter_speed_scale() * modified_speed, PARTICLE_EFFECT_INNER_RING_SCALE_RATIO, (PARTICLE_EFFECT_LIFE_DURATION + real_life_duration_jitter) * PARTICLE_EFFECT_INNER_RING_LIFE_DURATION_RATIO, PARTICLE_EFFECT_INNER_RING_FADE_DURATION_RATIO );
                }
            }

            // Resets ParticleEffect's shared list of recently created types once the whole burst
            // is spawned.
            ParticleEffect.m_recently_created_particle_effect_types.Clear();
        }
        /// <summary>
        /// Instance fields, not constants; the jitter helpers multiply them by the precision
        /// constants.
        /// </summary>
        float PARTICLE_EFFECT_LIFE_DURATION_JITTER = 1.5f;
        float ANGLE_JITTER = 0.6f;
        float SPEED_JITTER = 0.35f;

        Color ALPHA_PARTICLE_EFFECT_COLOR = new Color( 255, 255, 125, 255 );
        Color BETA_PARTICLE_EFFECT_COLOR = new Color( 150, 150, 255, 255 );
        Color GAMMA_PARTICLE_EFFECT_COLOR = new Color( 255, 200, 200, 255 );

        /// <summary>
        /// Battery bar colours: uncharged, steady full, and the blink highlight.
        /// </summary>
        Color APOC_BAR_UNCHARGED_COLOR = new Color(236, 86, 14, 255);
        Color APOC_BAR_FULL_CHARGE_COLOR = new Color(123, 227, 78, 255);
        Color APOC_BAR_FLASH_COLOR = new Color(168, 255, 123, 255);

        /// <summary>
        /// Returns min plus a random step in [0, max - min) at 100000 steps per unit; for 0.4 to 1
        /// that is 0.4 + Next(60000) / 100000.
        /// </summary>
        private float get_jitter_scale( float min_scale, float max_scale )
        {
            int scale = Global.random.Next( (int)((max_scale - min_scale) * PARTICLE_EFFECT_LIFE_DURATION_JITTER_PRECISION) );
            return min_scale + scale / PARTICLE_EFFECT_LIFE_DURATION_JITTER_PRECISION;
        }

        /// <summary>
        /// round(0.6 × 100000) = 60000 steps, giving Next(60000) / 100000 - 0.3, a value in [-0.3,
        /// 0.3) radians.
        /// </summary>
        float get_jitter_angle()
        {
            int angle_precision = (int)MathExt.round( ANGLE_JITTER * ANGLE_JITTER_PRECISION );
            return Global.random.Next( angle_precision ) / ANGLE_JITTER_PRECISION - ANGLE_JITTER / 2f;
        }

        /// <summary>
        /// 1 minus Next(35000) / 100000, so the factor lies in (0.65, 1] and only ever slows a
        /// particle.
        /// </summary>
        float get_jitter_speed_scale()
        {
            int speed_precision = (int)MathExt.round( SPEED_JITTER * SPEED_JITTER_PRECISION );
            return 1 - Global.random.Next( speed_precision ) / SPEED_JITTER_PRECISION;
        }

        /// <summary>
        /// Loads the texture, normalizes the direction and builds the effect through
        /// ParticleEffect.construct; the effect then loops frames 0 to end_frame, fades and dies
        /// after life_duration, and decelerates over the same time.
        /// </summary>
        private void spawn_particle_effect( string texture_name, uint end_frame, ParticleEffect.Type type, Vector3 position, Vector3 move_direction, Color color, float speed, float scale, float life_duration, float fade_duration )
        {
            Texture2D texture = Global.get_content_manager().Load<Texture2D>( texture_name );
            move_direction = MathExt.get_normal(ref move_direction);

            ParticleEffect particle_effect = ParticleEffect.construct( type, texture, speed, color, scale, position, move_direction );

            //if particle effect factory fails to create a particle effect...
            if(particle_effect == null)
            {
                return;
            }

            particle_effect.set_position_offset(new Vector2(63f / 2f, 63f / 2f));
            particle_effect.set_frame_dimensions( 63, 63 );

            particle_effect.set_scale( scale );
            particle_effect.set_color(color);
            particle_effect.set_move_direction( move_direction );
            particle_effect.set_position( position );

            Animation.Info animation_info = new Animation.Info( 0, end_frame, true );
            animation_info.set_frame_duration( PARTICLE_EFFECT_FRAME_DURATION );
            particle_effect.set_animation( animation_info );

            // Random start frame from 0 to end_frame, so particles in one burst do not animate in
            // lockstep.
            particle_effect.load_frame((uint)Global.random.Next( (int)end_frame + 1 ));

            particle_effect.add_animation( Character.State.Running, animation_info );
            particle_effect.add_animation( Character.State.Idle, animation_info );

            Action.Info action_info = new Action.Info( Action.fade_and_die_after_magnitude_seconds, 0f, Character.State.Idle, Character.State.Idle );
            action_info.Magnitude = life_duration;
            action_info.m_particle_fade_duration = fade_duration;
            particle_effect.execute_action( action_info );

            Task.Info task_info = new Task.Info( Task.gradual_decelerate, Vector3.Zero, life_duration, 0.0f );
            particle_effect.add_task( task_info );

            add_particle_effect( particle_effect );
            
        }

        /// <summary>
        /// Counts the three spawn timers down by the frame time; a timer at or below zero
        /// reschedules itself by assigning its rate to itself, which keeps the overshoot, and
        /// spawns one round, at each listed angle or at one random angle. At most one round per
        /// type happens per frame, and a large overshoot carries into the next frame.
        /// </summary>
        void spawn_enemies(GameTime game_time)
        {
            float time_remaining = (float)game_time.ElapsedGameTime.TotalSeconds;
            m_game_running_time += time_remaining;

            m_alpha_spawn_timer -= time_remaining;
            m_beta_spawn_timer -= time_remaining;
            m_gamma_spawn_timer -= time_remaining;

            if (m_alpha_spawn_timer <= 0f)
            {
                m_alpha_spawn_rate = m_alpha_spawn_rate;

                if ( m_alpha_spawn_angles.Count > 0)
                {
                    foreach(float angle in m_alpha_spawn_angles)
                    {
                        spawn_alpha(angle);
                    }
                }else
                {
                    spawn_alpha();
                }
            }
            if (m_beta_spawn_timer <= 0f)
            {
                m_beta_spawn_rate = m_beta_spawn_rate;
                if ( m_beta_spawn_angles.Count > 0)
                {
                    foreach(float angle in m_beta_spawn_angles)
                    {
                        spawn_beta( angle );
                    }
                }else
                {
                    spawn_beta();
                }
            }
            if (m_gamma_spawn_timer <= 0f)
            {
                m_gamma_spawn_rate = m_gamma_spawn_rate;
                if ( m_gamma_spawn_angles.Count >= 1)
                {
                    foreach(float angle in m_gamma_spawn_angles)
                    {
                        spawn_gamma( angle );
                    }
                }else
                {
                    spawn_gamma();
                }
            }

            // Then hands frame time to the difficulty queue: the front timer absorbs it, and when
            // it reaches zero the overshoot moves on to the next. Example: a 0.016 s frame with a
            // 0.01 s component fires it and leaves 0.006 s for the next. A front component that
            // waits for an empty map returns early while radiation exists, holding the whole
            // queue.
            while (m_difficulty_components.Count > 0 && time_remaining > 0)
            {
                LinkedListNode<DifficultyComponent> list_node = m_difficulty_components.First;
                DifficultyComponent component = list_node.Value;
                if(component.m_pause_timer_until_all_enemies_are_dead)
                {
                    if(any_radiation_particle_exists())
                    {
                        return;
                    }
                }
                component.m_timer -= time_remaining;

                if ( component.m_timer <= 0f )
                {
                    time_remaining = -component.m_timer;
                    m_difficulty_components.RemoveFirst();

                    component.execute( this );
                }else
                {
                    time_remaining = 0;
                }
            }
        }

        float m_alpha_speed = DEFAULT_ALPHA_SPEED;
        float m_beta_speed = DEFAULT_BETA_SPEED;
        float m_beta_rotation_speed = DEFAULT_BETA_ROTATION_SPEED;
        float m_gamma_speed = DEFAULT_GAMMA_SPEED;

        /// <summary>
        /// With spawn angles set, spawns number rounds of one alpha per angle, so number 2 with two
        /// angles gives four; otherwise number alphas at evenly spaced random angles.
        /// </summary>
        void spawn_alpha_swarm(int number)
        {
            if ( m_alpha_spawn_angles.Count > 0)
            {
                while(number > 0)
                {
                    number--;
                    foreach(float angle in m_alpha_spawn_angles)
                    {
                        spawn_alpha( angle );
                    }
                }
                return;
            }

            LinkedList<float> angles = MathExt.get_random_evenly_spaced_angles( number );
            foreach ( float angle in angles )
            {
                spawn_alpha( angle );
            }
        }

        /// <summary>
        /// Same rule as spawn_alpha_swarm, for beta.
        /// </summary>
        void spawn_beta_swarm(int number)
        {
            if ( m_beta_spawn_angles.Count > 0)
            {
                while(number > 0)
                {
                    number--;
                    foreach(float angle in m_beta_spawn_angles)
                    {
                        spawn_beta( angle );
                    }
                }
                return;
            }

            LinkedList<float> angles = MathExt.get_random_evenly_spaced_angles( number );
            foreach ( float angle in angles )
            {
                spawn_beta( angle );
            }
        }

        /// <summary>
        /// Same rule as spawn_alpha_swarm, for gamma.
        /// </summary>
        void spawn_gamma_swarm(int number)
        {
            if ( m_gamma_spawn_angles.Count > 0)
            {
                while(number > 0)
                {
                    number--;
                    foreach(float angle in m_gamma_spawn_angles)
                    {
                        spawn_gamma( angle );
                    }
                }
                return;
            }

            LinkedList<float> angles = MathExt.get_random_evenly_spaced_angles( number );
            foreach ( float angle in angles )
            {
                spawn_gamma( angle );
            }
        }

        void spawn_alpha()
        {
            spawn_alpha( MathExt.get_random_angle() );
        }

        /// <summary>
        /// Adds the alpha to the map lists first, then sets it up on the ring at radians, with one
        /// circle for physics, damage dealt and damage taken. If the electron is not fully opaque,
        /// the alpha copies its transparency and gets a fade-in cause so it matches the current
        /// screen fade.
        /// </summary>
        void spawn_alpha(float radians)
        {
            Character alpha = Character.construct( m_alpha_speed );
            alpha.ScoreWorth = m_alpha_score_worth;
            add_radiation( alpha );
            alpha.set_frame_dimensions(136, 136);
            alpha.set_texture_name( ALPHA_TEXTURE_NAME );
            alpha.set_position_offset(136f / 2f, 64.6f);
            alpha.set_scale(ALPHA_SCALE);
            alpha.set_planar_position( get_ring_position( radians ) );
            Global.load( alpha );
            
            CollisionSolid solid = new Circle(ALPHA_COLLISION_RADIUS, Vector3.Zero, false);
            alpha.add_physics_solid( solid );
            alpha.add_damaging_solid(solid);
            alpha.add_damagable_solid(solid);

            Animation.Info animation_info = new Animation.Info(0, 0, true);
            animation_info.set_frame_duration(0.1f);
            alpha.add_animation(Character.State.Running, animation_info);
            alpha.add_animation(Character.State.Idle, animation_info);

            Action.Info action = new Action.Info( Action.alpha_movement, 0f, Character.State.Idle, Character.State.Idle );
            alpha.execute_action( action );

            if(Global.player_1.get_character().Transparency != 255)
            {
                alpha.Transparency = Global.player_1.get_character().Transparency;
                Action.add_cause( Action.Cause.construct( alpha, Action.process_fade_in, APOCALYPSE_FADE_RATE, APOCALYPSE_WHITE_DURATION ) );
            }
        }

        void spawn_beta()
        {
            spawn_beta( MathExt.get_random_angle() );
        }

        /// <summary>
        /// Same setup as spawn_alpha, with beta speed, score worth and texture, and the rotation
        /// speed from m_beta_rotation_speed.
        /// </summary>
        void spawn_beta(float radians)
        {
            Character beta = Character.construct( m_beta_speed );
            beta.ScoreWorth = m_beta_score_worth;
            add_radiation( beta );
            beta.set_frame_dimensions(136, 136);
            beta.set_texture_name( BETA_TEXTURE_NAME );
            beta.set_position_offset(67.388f, 136f / 2f);
            beta.set_planar_position( get_ring_position( radians ) );
            beta.set_scale(BETA_SCALE);
            Global.load( beta );

            CollisionSolid solid = new Circle(BETA_COLLISION_RADIUS, Vector3.Zero, false);
            beta.add_physics_solid( solid );
            beta.add_damaging_solid(solid);
            beta.add_damagable_solid(solid);
            Animation.Info animation_info = new Animation.Info(0, 0, true);
            animation_info.set_frame_duration(0.1f);
            beta.add_animation(Character.State.Idle, animation_info);

            Action.Info action = new Action.Info( Action.beta_movement, 0f, Character.State.Idle, Character.State.Idle );
            action.set_rotation_speed( m_beta_rotation_speed );
            beta.execute_action( action );

            if (Global.player_1.get_character().Transparency != 255)
            {
                beta.Transparency = Global.player_1.get_character().Transparency;
                Action.add_cause( Action.Cause.construct( beta, Action.process_fade_in, APOCALYPSE_FADE_RATE, APOCALYPSE_WHITE_DURATION ) );
            }
        }

        void spawn_gamma()
        {
            spawn_gamma( MathExt.get_random_angle() );
        }

        /// <summary>
        /// Same setup as spawn_alpha, with gamma speed, score worth and texture.
        /// </summary>
        void spawn_gamma(float radians)
        {
            Character gamma = Character.construct( m_gamma_speed );
            gamma.ScoreWorth = m_gamma_score_worth;
            add_radiation( gamma );
            gamma.set_frame_dimensions(136, 136);
            gamma.set_texture_name( GAMMA_TEXTURE_NAME );
            gamma.set_position_offset(136f / 2f, 136f / 2f);
            gamma.set_scale(GAMMA_SCALE);
            gamma.set_planar_position( get_ring_position( radians ) );
            Global.load( gamma );

            CollisionSolid solid = new Circle(GAMMA_COLLISION_RADIUS, Vector3.Zero, false);
            gamma.add_physics_solid( solid );
            gamma.add_damaging_solid(solid);
            gamma.add_damagable_solid(solid);
            Animation.Info animation_info = new Animation.Info(0, 0, true);
            animation_info.set_frame_duration(0.1f);
            gamma.add_animation(Character.State.Idle, animation_info);

            Action.Info action = new Action.Info( Action.gamma_movement, 0f, Character.State.Idle, Character.State.Idle );
            gamma.execute_action( action );

            if (Global.player_1.get_character().Transparency != 255)
            {
                gamma.Transparency = Global.player_1.get_character().Transparency;
                Action.add_cause( Action.Cause.construct( gamma, Action.process_fade_in, APOCALYPSE_FADE_RATE, APOCALYPSE_WHITE_DURATION ) );
            }
        }

        /// <summary>
        /// Places the proton at the ring center with one circle of radius 98 for physics and damage
        /// taken, and none for dealing damage.
        /// </summary>
        void spawn_proton()
        {
            Character proton = Character.construct();
            add_proton(proton);
            proton.set_frame_dimensions(ELECTRON_FRAME_WIDTH, ELECTRON_FRAME_HEIGHT);
            proton.set_texture_name( "Proton" );
            proton.set_position_offset(233.75f, 128.75f);
            proton.set_scale(PROTON_SCALE);
            proton.set_planar_position( get_center() );
            Global.load( proton );

            CollisionSolid solid = new Circle(196f / 2f, Vector3.Zero, false);
            proton.add_physics_solid( solid );
            proton.add_damagable_solid(solid);
            Animation.Info animation_info = new Animation.Info(0, 0, true);
            animation_info.set_frame_duration(0.1f);
            proton.add_animation(Character.State.Idle, animation_info);
            proton.add_animation(Character.State.Dying, animation_info);
        }

        /// <summary>
        /// Puts a new neutron in the middle of the widest gap between existing ones. After sorting
        /// by angle, each gap is next minus current, and the last wraps to the first as 2π - last +
        /// first. Neutrons at 0.5 and 2.5 rad give gaps 2.0 and 4.28, so the angle is 2.5 + 2.14 =
        /// 4.64. One neutron at 1.0 gives 1.0 + π; with none, the angle is random in 0 to 6.279.
        /// </summary>
        public void spawn_neutron()
        {
            m_neutrons.Sort( compare_neutron );

            float angle_length = 0;
            float angle = Global.random.Next( 6280 ) / 1000f;
            for(int i = 0; i < m_neutrons.Count; i++)
            {
                if(i != m_neutrons.Count - 1)
                {
                    
                    Character left_neutron = m_neutrons[i];
                    Character right_neutron = m_neutrons[i+1];
                    float left_angle = get_position_angle_around_center( left_neutron );
                    float right_angle = get_position_angle_around_center( right_neutron );
                    float angle_diff = right_angle - left_angle;
                    if(angle_length < angle_diff)
                    {
                        angle_length = angle_diff;
                        angle = left_angle + angle_diff / 2f;
                    }
                }else
                {
                    Character left_neutron = m_neutrons[i];
                    Character right_neutron = m_neutrons[0];
                    float left_angle = get_position_angle_around_center( left_neutron );
                    float right_angle = get_position_angle_around_center( right_neutron );
                    float angle_diff = 2f * (float)Math.PI - left_angle + right_angle;
                    if ( angle_length < angle_diff )
                    {
                        angle_length = angle_diff;
                        angle = left_angle + angle_diff / 2f;
                    }
                }
            }

            spawn_neutron(angle);
        }

        /// <summary>
        /// Places the neutron 16.94 from the center in the direction of angle. The Global.player_1
        /// check lets this run before a player exists.
        /// </summary>
        public void spawn_neutron(float angle)
        {
            Character neutron = Character.construct();
            neutron.set_frame_dimensions(ELECTRON_FRAME_WIDTH, ELECTRON_FRAME_HEIGHT);
            neutron.set_texture_name( "Neutron" );
            neutron.set_position_offset(233.75f, 128.75f);
            neutron.set_scale(NEUTRON_SCALE);
            Global.load( neutron );

            CollisionSolid solid = new Circle(196f / 2f, Vector3.Zero, false);
            neutron.add_physics_solid( solid );
            neutron.add_damagable_solid(solid);
            Animation.Info animation_info = new Animation.Info(0, 0, true);
            animation_info.set_frame_duration(0.1f);
            neutron.add_animation(Character.State.Idle, animation_info);

            Vector2 direction = MathExt.get_vector( angle );

            neutron.set_planar_position( get_center() + direction * NEUTRON_DISTANCE_AWAY_FROM_PROTON_CENTER );
            add_neutron( neutron );

            if(Global.player_1 != null)
            {
                if (Global.player_1.get_character().Transparency != 255)
                {
                    neutron.Transparency = Global.player_1.get_character().Transparency;
                    Action.add_cause( Action.Cause.construct( neutron, Action.process_fade_in, APOCALYPSE_FADE_RATE, APOCALYPSE_WHITE_DURATION ) );
                }
            }
        }

        /// <summary>
        /// Orders neutrons by their angle around the center, ascending, for the gap search in
        /// spawn_neutron.
        /// </summary>
        int compare_neutron(Character a, Character b)
        {
            float a_angle = get_position_angle_around_center( a );
            float b_angle = get_position_angle_around_center( b );

            float diff = a_angle - b_angle;
            if (diff < 0)
            {
                return -1;
            }
            if (diff > 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Orders by z, then y, then x, so higher z and sprites lower on screen draw later; hash
        /// code breaks remaining ties.
        /// </summary>
        int compare_sprite_order(Sprite a, Sprite b)
        {
            float a_z = a.get_position_z();
            float b_z = b.get_position_z();
            float z_diff = a_z - b_z;
            if( z_diff < 0)
            {
                return -1;
            }
            if (z_diff > 0)
            {
                return 1;
            }

            float a_y = a.get_position_y();
            float b_y = b.get_position_y();
            float y_diff = a_y - b_y;
            if (y_diff < 0)
            {
                return -1;
            }
            if (y_diff > 0)
            {
                return 1;
            }
            
            float a_x = a.get_position_x();
            float b_x = b.get_position_x();
            float x_diff = a_x - b_x;
            if (x_diff < 0)
            {
                return -1;
            }
            if (x_diff > 0)
            {
                return 1;
            }
            
            int a_hash_code = a.GetHashCode();
            int b_hash_code = b.GetHashCode();
            int hash_diff = a_hash_code - b_hash_code;
            if (hash_diff < 0)
            {
                return -1;
            }
            if (hash_diff > 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns the angle in [0, 2π) of the character's direction from the center: to the right
        /// gives 0, straight below gives π/2, and straight above gives 2π - π/2 = 3π/2.
        /// </summary>
        float get_position_angle_around_center(Character neutron)
        {
            Vector2 direction = neutron.get_planar_position() - get_center();
            direction.Normalize();

            if (direction.Y >= 0)
                return (float)Math.Acos(direction.X);

            return (float)(Math.PI * 2f - Math.Acos(direction.X));
        }

        private Vector2 get_arbitrary_ring_position()
        {
            float radians = MathExt.get_random_angle();
            return get_ring_position( radians );
        }

        /// <summary>
        /// y uses -sin because screen y grows downward, so π/2 gives the top of the ring, center +
        /// (0, -336.825).
        /// </summary>
        private Vector2 get_ring_position(float radians)
        {
            return get_center() + MAP_RADIUS * new Vector2( (float)Math.Cos( radians ), -(float)Math.Sin( radians ) );
        }

        /// <summary>
        /// Stops spawning and most updates in Update; the proton death sequence sets it, and
        /// unfreeze_update clears it.
        /// </summary>
        public void freeze_update()
        {
            m_stop_update = true;
        }

        public void unfreeze_update()
        {
            m_stop_update = false;
        }

        /// <summary>
        /// Stored and returned as is; clear_collections resets it to zero.
        /// </summary>
        public Vector2 get_prev_logged_chain_lightning_position()
        {
            return m_prev_logged_chain_lightning_position;
        }

        public void set_prev_logged_chain_lightning_position(Vector2 position)
        {
            m_prev_logged_chain_lightning_position = position;
        }

        Vector2 m_prev_logged_chain_lightning_position = Vector2.Zero;
        int shadow_update_timer = DEFAULT_SHADOW_UPDATE_TIMER;

        private int shadow_update_counter = DEFAULT_SHADOW_UPDATE_COUNTER;
        public byte shadow2transparency = DEFAULT_SHADOW_2_TRANSPARENCY;
        public byte shadow1transparency = DEFAULT_SHADOW_1_TRANSPARENCY;

        /// <summary>
        /// Event-handler signature around scale_map, so a window resize recomputes scale and
        /// offset.
        /// </summary>
        public void resize_map(object sender, EventArgs e)
        {
            scale_map();
        }

        Vector2 m_scale = new Vector2( 1f, 1f );
        Vector2 m_position_offset = Vector2.Zero;

        Collidable m_circle_boundary = new Collidable();
        /// <summary>
        /// Takes the smaller of the window-to-scene ratios as one uniform scale, then centers the
        /// scaled map. With a 1920×1200 window and a 1280×720 scene, ratios 1.5 and 1.667 give
        /// scale 1.5, display 1920×1080 and offset (0, 60).
        /// </summary>
        private void scale_map()
        {
            float x_scale = (float)Global.get_window_width() / (float)Global.get_scene_width();
            float y_scale = (float)Global.get_window_height() / (float)Global.get_scene_height();

            float max_scale = Math.Min( x_scale, y_scale );

            m_scale = new Vector2(max_scale, max_scale);

            m_position_offset.X = MathExt.round( (Global.get_window_width() - get_display_width()) / 2f );
            m_position_offset.Y = MathExt.round( (Global.get_window_height() - get_display_height()) / 2f );
        }

        public Vector2 get_scale()
        {
            return m_scale;
        }

        public Vector2 get_position_offset()
        {
            return m_position_offset;
        }

        public float get_display_width()
        {
            return MathExt.round( m_scale.X * MAP_WIDTH );
        }

        public float get_display_height()
        {
            return MathExt.round( m_scale.Y * MAP_HEIGHT );
        }

        bool any_radiation_particle_exists()
        {
            return m_radiation_particles.Count > 0;
        }

        /// <summary>
        /// Busy loop: whenever Update has published a game time it runs the particle pass, which
        /// clears the field; when idle it yields with Sleep(0) and exits once
        /// Game1.m_is_exiting_game is set.
        /// </summary>
        void update_ancillary_updates()
        {
            while(true)
            {
                if(update_ancillary_thread_game_time != null)
                {
                    GameTime game_time = update_ancillary_thread_game_time;

                    execute_ancillary_thread_task(game_time);
                    
                }else
                {
                    if (Game1.m_is_exiting_game)
                        break;
                    Thread.Sleep(0);
                }
            }
        }

        /// <summary>
        /// Removes dead particle effects, advances the live ones unless updates are frozen, then
        /// clears update_ancillary_thread_game_time, which tells Update the particle pass is done
        /// for this frame.
        /// </summary>
        void execute_ancillary_thread_task(GameTime game_time)
        {
            for (int i = 0; i < m_particle_effects.Count; i++)
            {
                if (!m_particle_effects[i].is_alive())
                {
                    remove_particle_effect(m_particle_effects[i]);
                    i--;
                }
            }
            if(!m_stop_update)
            {
                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_actions(game_time);
                }

                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_tasks(game_time);
                }

                for (int i = 0; i < m_particle_effects.Count; i++)
                {
                    m_particle_effects[i].update_animation(game_time);
                }
            }

            update_ancillary_thread_game_time = null;
        }

        /// <summary>
        /// Non-null only between Update publishing a frame's time and the particle pass finishing.
        /// </summary>
        private GameTime update_ancillary_thread_game_time = null;
        private Thread m_ancillary_thread;

        Vector2 m_wave_number_position;
        /// <summary>
        /// Starts at 0 but reset_parameters sets it to 1, the first wave shown.
        /// </summary>
        uint m_wave_number = 0;
        public void increment_wave_number()
        {
            m_wave_number++;
        }

        float m_combo_score = 0;
        int m_combo = 0;
        float m_combo_score_display_duration_before_fade = 0;
        int m_combo_score_alpha_color = 0;
        Vector2 m_combo_score_position;
        /// <summary>
        /// Shows the combo at full alpha for 0.75 s before Update fades it, and resets
        /// Global.num_units so the next particle burst is full size again.
        /// </summary>
        public void set_combo_score_display(float combo_score, int combo)
        {
            m_combo_score = combo_score;
            m_combo = combo;
            m_combo_score_alpha_color = 255;
            m_combo_score_display_duration_before_fade = Map.COMBO_SCORE_DISPLAY_DURATION_BEFORE_FADE;
            Global.num_units = 0;
        }

        /// <summary>
        /// Appends to the back of the queue; time_until_execution counts from the firing of the
        /// component before it. The caller fills in fields on the returned object before it fires.
        /// </summary>
        public DifficultyComponent construct_and_add_difficulty_component(float time_until_execution)
        {
            DifficultyComponent component = new DifficultyComponent(time_until_execution);
            m_difficulty_components.AddLast( component );
            return component;
        }
    }
}
