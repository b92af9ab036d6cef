/*
 * Plays game sessions from the menu through to game over, checking Global and Map state, the
 * electron held in GameRun.electron, and back-buffer pixels. Scripts enter play with
 * run.start_session, or with to_menu and a pad Start press. Some scripts inject schedule steps by
 * executing a Map.DifficultyComponent on the live map, so spawns and the trial screen happen on
 * cue. ram_alphas is shared with StorageTests to put a known score on the board. Score checks
 * compare Global.Score with multiples of ALPHA_WORTH and BETA_WORTH, and text is detected by
 * colour with run.has_text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Nucleon.Tests
{
    /// <summary>
    /// A game session, from Start Game to game over, played through the real game.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// The score each kind of radiation is expected to give, and the HUD and menu text colours
        /// that has_text looks for.
        /// </summary>
        private const float BETA_WORTH = 2000f;
        private static readonly Color FONT = new Color(184, 180, 219), MENU_FONT = new Color(218, 215, 236);

        private const float ALPHA_WORTH = 5000f;

        /// <summary>
        /// Spawns alphas together straight below the electron, as a difficulty step does, and rams
        /// them once they are nearer than the edge.
        /// </summary>
        internal static IEnumerable<int> ram_alphas(GameRun run, int count)
        {
            // A step with start time 0 spawns count alphas at 3 * PiOver2 radians. Half a second
            // lets them close in before Space starts the ram. The loop waits for isRamming to
            // clear, then two more frames let the kills register.
            new Map.DifficultyComponent(0f) { alpha_spawn_angle = 3 * MathHelper.PiOver2, m_alpha_swarm = count }.execute(Global.get_map());
            foreach (int frames in run.wait(0.5)) yield return frames;
            run.press(Keys.Space);
            yield return 2;
            while (GameRun.electron.isRamming) yield return 1;
            yield return 2;
        }

        /// <summary>
        /// The pause menu counts as shown when either of its first two rows is highlighted, so
        /// moving the highlight between them still reads as paused.
        /// </summary>
        private static bool is_paused(GameRun run)
        {
            return GameRun.near(run.pixel(640, GameRun.MENU_ROWS[1] + 20), GameRun.HIGHLIGHTED) ||
                GameRun.near(run.pixel(640, GameRun.MENU_ROWS[2] + 20), GameRun.HIGHLIGHTED);
        }

        [Fact]
        public void Start_game_loads_a_session_that_runs()
        {
            GameRun.play(start_game);
        }

        /// <summary>
        /// A started session must hold the electron, three Neutrons, one Proton and six GUI
        /// sprites. The first beta must then appear between 1.5 and 3 s in and move within half a
        /// second.
        /// </summary>
        private static IEnumerable<int> start_game(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            Map map = Global.get_map();
            CharacterCollection characters = map.get_characters();
            Assert.Contains(GameRun.electron, characters);
            Assert.Equal(3, characters.Count(c => c.get_texture_name() == "Neutron"));
            Assert.Single(characters, c => c.get_texture_name() == "Proton");
            Assert.Equal(6, map.get_gui().Count);

            // The schedule's first step starts betas at one a second after 1 s.
            double started = run.seconds;
            while (map.get_radiations().Count == 0) yield return 1;
            Assert.InRange(run.seconds - started, 1.5, 3.0);
            Character beta = map.get_radiations()[0];
            Vector2 spawned_at = beta.get_planar_position();
            foreach (int frames in run.wait(0.5)) yield return frames;
            Assert.NotEqual(spawned_at, beta.get_planar_position());
        }

        [Fact]
        public void Start_on_the_pad_opens_the_game_running()
        {
            GameRun.play(start_on_pad);
        }

        /// <summary>
        /// Start on the pad at the menu must open play directly and unpaused. Holding Right for 0.3
        /// s must move the electron more than 50 px, which shows updates are running.
        /// </summary>
        private static IEnumerable<int> start_on_pad(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            run.press_button(GameRun.SDL_BUTTON_START);
            yield return 3;
            Assert.True(Global.get_map().m_game_session_started);
            Assert.False(is_paused(run));
            float x = GameRun.electron.get_position_x();
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            Assert.True(GameRun.electron.get_position_x() > x + 50);
        }

        [Fact]
        public void The_electron_moves_with_the_keys_and_the_pad()
        {
            GameRun.play(move);
        }

        /// <summary>
        /// Moves right with the keyboard, then left with the d-pad. GamePadStandIn.set_button holds
        /// the button for 0.3 s and releases it, and two frames pass before the position is read.
        /// </summary>
        private static IEnumerable<int> move(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            float x = GameRun.electron.get_position_x();
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            Assert.True(GameRun.electron.get_position_x() > x + 50);

            x = GameRun.electron.get_position_x();
            GamePadStandIn.set_button(GameRun.SDL_BUTTON_DPAD_LEFT, true);
            foreach (int frames in run.wait(0.3)) yield return frames;
            GamePadStandIn.set_button(GameRun.SDL_BUTTON_DPAD_LEFT, false);
            yield return 2;
            Assert.True(GameRun.electron.get_position_x() < x - 50);
        }

        [Fact]
        public void The_ram_chains_kills_raising_the_multiplier_showing_the_chain_and_charging_the_apocalypse()
        {
            GameRun.play(ram);
        }

        /// <summary>
        /// The chain text region must be empty before the ram and show FONT text after it.
        /// </summary>
        private static IEnumerable<int> ram(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            Assert.False(run.has_text(new Rectangle(95, 235, 200, 50), FONT));
            // Three kills in one chain score 1.0 + 1.1 + 1.2 = 3.3 alphas, which is 16500 at 5000
            // each. The check allows 1 either way for float rounding.
            foreach (int frames in ram_alphas(run, 3)) yield return frames;

            // Each kill in a chain is worth 0.1 more of an alpha than the one before.
            Assert.InRange(Global.Score, ALPHA_WORTH * 3.3f - 1, ALPHA_WORTH * 3.3f + 1);
            Assert.True(run.has_text(new Rectangle(95, 235, 200, 50), FONT));
            Assert.True(GameRun.electron.apoc_charge > 0f);
        }

        [Fact]
        public void The_apocalypse_blast_grows_over_the_scene_clears_the_radiation_and_the_wave_advances()
        {
            GameRun.play(apocalypse);
        }

        /// <summary>
        /// Copies the 120 by 30 block at (113, 100), where the wave label sits. Whole copies are
        /// compared, so any changed pixel counts as a new label.
        /// </summary>
        private static Color[] wave_text(GameRun run)
        {
            Color[] data = new Color[120 * 30];
            run.GraphicsDevice.GetBackBufferData(new Rectangle(113, 100, 120, 30), data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// The share of white points, on a 20 px grid, whose distance from centre lies in the range
        /// (0 where the range is off screen).
        /// </summary>
        private static float white_share(Color[] screen, Vector2 centre, float from, float to)
        {
            // Samples every 20th pixel of a 1280 by 720 frame, indexed row by row as y * 1280 + x,
            // and counts only pure (255, 255, 255) as white. For example, the range 50 to 90
            // around (640, 360) includes the grid point (700, 360), 60 px out.
            int points = 0, white = 0;
            for (int y = 0; y < 720; y += 20)
            {
                for (int x = 0; x < 1280; x += 20)
                {
                    float distance = Vector2.Distance(centre, new Vector2(x, y));
                    if (distance < from || distance > to) continue;
                    Color color = screen[y * 1280 + x];
                    points++;
                    if (color.R == 255 && color.G == 255 && color.B == 255) white++;
                }
            }
            // With no sampled points the share is 0, which avoids dividing by zero.
            return points == 0 ? 0f : (float)white / points;
        }

        /// <summary>
        /// Lets the first wave fill the arena, then conjures the apocalypse at full charge. Each
        /// frame of the blast is checked against its radius. Afterwards the radiation must be gone
        /// and scored, and by 19 s the wave label must have changed.
        /// </summary>
        private static IEnumerable<int> apocalypse(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            double started = run.seconds;
            Map map = Global.get_map();
            Color[] first_wave = wave_text(run);

            // The first wave stops spawning at 11 s and waits for a clear arena before the next.
            while (run.seconds < started + 11.2) yield return 1;
            int radiations = map.get_radiations().Count;
            // More than five betas alive at 11.2 s gives the blast something to clear.
            Assert.True(radiations > 5);
            float score = Global.Score;

            // The charge is set directly, so Left Shift can conjure at once without earning it.
            GameRun.electron.apoc_charge = 1f;
            run.press(Keys.LeftShift);
            yield return 1;
            Assert.Equal(Character.State.ConjuringApocalypse, GameRun.electron.get_action_state());
            Vector2 centre = GameRun.electron.get_planar_position();
            int frames_drawn = 0;
            while (GameRun.electron.get_action_state() == Character.State.ConjuringApocalypse)
            {
                // The blast is drawn white to its radius (the electron on top aside), and the scene
                // stays drawn outside it.
                float radius = GameRun.electron.apoc_radius;
                // Below a radius of 100 the band from 50 to radius - 10 is too thin to sample. The
                // 10 px margins keep the rim itself out of both the inside and outside samples.
                if (radius > 100)
                {
                    Color[] screen = new Color[1280 * 720];
                    run.GraphicsDevice.GetBackBufferData(screen);
                    Assert.True(white_share(screen, centre, 50, radius - 10) > 0.8f);
                    Assert.True(white_share(screen, centre, radius + 10, radius + 100) < 0.2f);
                    frames_drawn++;
                }
                // The corner (5, 5) is about centre.Length() from the centre, so while the radius
                // is shorter than that, the corner must still show the game background.
                if (GameRun.electron.apoc_radius < centre.Length() - 10)
                {
                    Assert.True(GameRun.near(run.pixel(5, 5), GameRun.GAME_BACKGROUND));
                }
                yield return 1;
            }
            Assert.True(frames_drawn > 0);
            Assert.Empty(map.get_radiations());
            // Each cleared beta must score at least BETA_WORTH; for example, 6 betas must add at
            // least 12000.
            Assert.True(Global.Score >= score + radiations * BETA_WORTH);

            // The wave number, drawn as "Wave: 02", once the bursts have flown off.
            while (run.seconds < started + 19) yield return 1;
            Assert.NotEqual(first_wave, wave_text(run));
        }

        [Fact]
        public void Pause_stops_play_resume_goes_on_and_exit_returns_to_the_menu_and_saves()
        {
            GameRun.play(pause);
        }

        /// <summary>
        /// Pauses with Escape and checks that movement stops and the highlight moves between resume
        /// and exit. Resuming must keep the same electron and score. Pad Start then pauses again,
        /// and choosing exit ends the session and saves.
        /// </summary>
        private static IEnumerable<int> pause(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            Map map = Global.get_map();
            foreach (int frames in ram_alphas(run, 1)) yield return frames;
            Assert.Equal(ALPHA_WORTH, Global.Score);

            run.press(Keys.Escape);
            yield return 3;
            Assert.True(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[1] + 20), GameRun.HIGHLIGHTED));
            float x = GameRun.electron.get_position_x();
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            // An unchanged position after holding Right shows the paused game ignores movement.
            Assert.Equal(x, GameRun.electron.get_position_x());
            run.press(Keys.Down);
            yield return 3;
            Assert.True(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[2] + 20), GameRun.HIGHLIGHTED));
            run.press(Keys.Up);
            yield return 3;
            Assert.True(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[1] + 20), GameRun.HIGHLIGHTED));

            Character electron = GameRun.electron;
            float score = Global.Score;
            run.press(Keys.Enter);
            yield return 3;
            Assert.False(is_paused(run));
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            Assert.True(GameRun.electron.get_position_x() > x + 50);
            // The same object shows that resume kept the session rather than starting a new one.
            Assert.Same(electron, GameRun.electron);
            Assert.Equal(score, Global.Score);

            run.press_button(GameRun.SDL_BUTTON_START);
            yield return 3;
            Assert.True(is_paused(run));
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Enter);
            yield return 3;
            // Exit clears the flag at once, but the save is written later, so the next loop polls
            // saved_score until it matches Global.HighScore.
            Assert.False(map.m_game_session_started);
            while (GameRun.saved_score() != Global.HighScore) yield return 1;
            foreach (int frames in run.to_menu()) yield return frames;
        }

        [Fact]
        public void Game_over_when_the_proton_dies_returns_to_the_menu_with_the_score_and_saves()
        {
            GameRun.play(game_over);
        }

        private static IEnumerable<int> game_over(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            Map map = Global.get_map();
            foreach (int frames in ram_alphas(run, 1)) yield return frames;
            Assert.Equal(ALPHA_WORTH, Global.Score);
            float score = Global.Score;

            // The proton is killed directly. The session then ends on its own, and the menu must
            // show the kept score in MENU_FONT near the top before the save catches up.
            map.get_characters().First(c => c.get_texture_name() == "Proton").dies();
            while (map.m_game_session_started) yield return 1;
            foreach (int frames in run.to_menu()) yield return frames;
            Assert.Equal(score, Global.Score);
            Assert.True(run.has_text(new Rectangle(290, 77, 100, 25), MENU_FONT));
            while (GameRun.saved_score() != score) yield return 1;
        }

        [Fact]
        public void Trial_screen_unpaid_opens_the_marketplace_and_ends_the_game()
        {
            GameRun.play(trial_unpaid);
        }

        /// <summary>
        /// Raises the trial screen by executing a schedule step on the live map. The corner's red
        /// rising over half a second shows the screen fading in.
        /// </summary>
        private static IEnumerable<int> show_trial_screen(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            // The schedule's step at the first rampup.
            new Map.DifficultyComponent(0f) { m_display_trial_mode_screen = true }.execute(Global.get_map());
            Assert.True(Global.display_trial_mode_screen);
            yield return 3;
            Color fading = run.pixel(20, 20);
            foreach (int frames in run.wait(0.5)) yield return frames;
            Assert.True(run.pixel(20, 20).R > fading.R);
        }

        /// <summary>
        /// While the trial screen shows, holding Right must not move the electron. Enter must end
        /// the session and clear the flag.
        /// </summary>
        private static IEnumerable<int> trial_unpaid(GameRun run)
        {
            foreach (int frames in show_trial_screen(run)) yield return frames;
            float x = GameRun.electron.get_position_x();
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            Assert.Equal(x, GameRun.electron.get_position_x());

            run.press(Keys.Enter);
            yield return 3;
            Assert.False(Global.get_map().m_game_session_started);
            Assert.False(Global.display_trial_mode_screen);
        }

        [Fact]
        public void Trial_screen_once_purchased_lets_play_go_on()
        {
            GameRun.play(trial_purchased);
        }

        private static IEnumerable<int> trial_purchased(GameRun run)
        {
            foreach (int frames in show_trial_screen(run)) yield return frames;
            // Clearing Guide.IsTrialMode, with no key pressed, must drop the flag within two
            // frames and let play go on.
            Guide.IsTrialMode = false;
            yield return 2;
            Assert.False(Global.display_trial_mode_screen);
            float x = GameRun.electron.get_position_x();
            foreach (int frames in run.hold_for(Keys.Right, 0.3)) yield return frames;
            Assert.True(GameRun.electron.get_position_x() > x + 50);
            Assert.True(Global.get_map().m_game_session_started);
        }

        [Fact]
        public void The_first_battery_bar_stops_at_half_charge()
        {
            GameRun.play(battery_bar);
        }

        /// <summary>
        /// With full charge, the HUD sprite at GUI index 1 is drawn alone. Row 510 of the returned
        /// 1280-wide frame is cut out, and the last pixel with nonzero alpha gives the bar's right
        /// edge.
        /// </summary>
        private static IEnumerable<int> battery_bar(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            GameRun.electron.apoc_charge = 1f;
            yield return 2;

            // The bar alone, as the HUD draws it, at 0.18 scale from x 110.
            Sprite bar = Global.get_map().get_gui()[1];
            Color[] row = run.draw_alone(bar, new Camera.Info()).Skip(510 * 1280).Take(1280).ToArray();
            int right_edge = System.Array.FindLastIndex(row, color => color.A > 0);
            // The expected edge is 110 + 0.18 × 547 ≈ 208.5, checked as about 206.5 to 210.5.
            Assert.InRange(right_edge, 110 + 0.18f * 547 - 2, 110 + 0.18f * 547 + 2);
        }

        [Fact]
        public void An_alpha_kill_bursts_in_its_colour_with_a_brighter_inner_ring_that_slows_at_its_set_rate()
        {
            GameRun.play(burst);
        }

        /// <summary>
        /// Rams one alpha and watches 30 frames for both burst rings on screen. It also measures
        /// how fast the first particle effect's speed falls.
        /// </summary>
        private static IEnumerable<int> burst(GameRun run)
        {
            foreach (int frames in run.start_session()) yield return frames;
            new Map.DifficultyComponent(0f) { alpha_spawn_angle = 3 * MathHelper.PiOver2, m_alpha_swarm = 1 }.execute(Global.get_map());
            foreach (int frames in run.wait(0.5)) yield return frames;
            run.press(Keys.Space);

            // Alpha bursts are (255, 255, 125), and their inner ring 50 brighter, at most 255.
            bool inner_ring = false, outer_ring = false;
            // The effects collection is private to Map, so it is read by reflection.
            CharacterCollection effects = (CharacterCollection)typeof(Map).GetField("m_particle_effects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.get_map());
            Character effect = null;
            double first_seen = 0, slowing = 0;
            float first_speed = 0;
            for (int frame = 0; frame < 30; frame++)
            {
                if (effect == null && effects.Count > 0)
                {
                    effect = effects[0];
                    first_seen = run.seconds;
                    first_speed = effect.get_base_speed_modifier_x();
                }
                else if (effect != null && slowing == 0 && run.seconds >= first_seen + 0.3)
                {
                    // The speed drop divided by at least 0.3 s of elapsed time gives a rate; for
                    // example, 1.0 falling to 0.7 across 0.3 s gives 1.0, within the accepted
                    // range.
                    slowing = (first_speed - effect.get_base_speed_modifier_x()) / (run.seconds - first_seen);
                }
                Color[] screen = new Color[1280 * 720];
                run.GraphicsDevice.GetBackBufferData(screen);
                // The blue bounds split the two near-colour tests: above 170 matches only the
                // inner ring and below 130 only the outer, so one pixel cannot count for both.
                inner_ring |= screen.Any(color => GameRun.near(color, new Color(255, 255, 175)) && color.B > 170);
                outer_ring |= screen.Any(color => GameRun.near(color, new Color(255, 255, 125)) && color.B < 130);
                yield return 1;
            }
            Assert.True(outer_ring);
            Assert.True(inner_ring);

            // Task.gradual_decelerate takes about 1.06 of the burst's speed a second, once a frame.
            Assert.InRange(slowing, 0.9, 1.2);
        }
    }
}
