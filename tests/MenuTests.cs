/*
 * Drives the real game through start-up and the main menu with scripts that GameRun.play runs.
 * Each script is an iterator that yields a count back to it, named frames where one script
 * forwards another's. Each test hands one private script to GameRun.play. Most scripts first reach
 * the menu through run.to_menu, then press keys or pad buttons and let a few frames pass before
 * checking colours at fixed points with GameRun.near. Menu rows are probed 20 px below each
 * GameRun.MENU_ROWS entry. The highlighted entry is read with run.highlighted_item, numbered from
 * 1, with instructions at 2, credits at 3 and exit at 4, as the test names give.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Nucleon.Tests
{
    /// <summary>
    /// The start-up flow and the main menu, played through the real game.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Colours expected at the probe points: ICON at the splash centre, PRESS_START for the lit
        /// prompt, INSTRUCTIONS at the corner of that screen, and the two credits strips just above
        /// and below y 400.
        /// </summary>
        private static readonly Color ICON = new Color(0xe0, 0xa0, 0xff), PRESS_START = Color.White;
        private static readonly Color INSTRUCTIONS = new Color(0x38, 0x58, 0x28);
        private static readonly Color CREDITS_ONE = new Color(0x50, 0x60, 0x70), CREDITS_TWO = new Color(0x60, 0x70, 0x50);

        [Fact]
        public void Start_fades_the_splash_in_and_out_then_the_menu_in_and_pulses_press_start()
        {
            GameRun.play(start);
        }

        /// <summary>
        /// Watches the splash point rise to ICON and fall to black, then the corner rise to the
        /// menu background. Along the way it records that in-between colours were seen, so a hard
        /// cut would fail. It then counts prompt pulses.
        /// </summary>
        private static IEnumerable<int> start(GameRun run)
        {
            bool icon_part_faded = false, background_part_faded = false;
            while (!GameRun.near(run.pixel(640, 340), ICON))
            {
                Color icon = run.pixel(640, 340);
                // R above 40 leaves out the black start, so only a pixel that is partly lit but
                // not yet near ICON sets the flag.
                icon_part_faded |= icon.R > 40 && !GameRun.near(icon, ICON);
                yield return 1;
            }
            while (run.pixel(640, 340) != Color.Black) yield return 1;
            while (!GameRun.near(run.pixel(20, 20), GameRun.MENU_BACKGROUND))
            {
                // Any frame with blue above 20 before the background is reached shows the fade
                // passed through in-between shades.
                background_part_faded |= run.pixel(20, 20).B > 20;
                yield return 1;
            }
            Assert.True(icon_part_faded);
            Assert.True(background_part_faded);

            // A pulse counts on each rise to PRESS_START, and is_shown resets only when the prompt
            // drops to the background, so a prompt that stays lit counts once over the 240 frames.
            int pulses = 0;
            bool is_shown = false;
            for (int frame = 0; frame < 60 * 4; frame++)
            {
                Color prompt = run.pixel(640, 510);
                if (!is_shown && GameRun.near(prompt, PRESS_START)) { is_shown = true; pulses++; }
                if (is_shown && GameRun.near(prompt, GameRun.MENU_BACKGROUND)) is_shown = false;
                yield return 1;
            }
            // Two rises mean the prompt went lit, dark and lit again.
            Assert.True(pulses >= 2);
        }

        [Fact]
        public void Press_start_loads_the_high_score_and_fades_the_buttons_in_one_by_one()
        {
            // The save holds a score of 1234, which the script's last loop waits to see in
            // Global.HighScore.
            GameRun.play(press_start, GameRun.data_home_with_save("<?xml version=\"1.0\"?><SaveGameData><Score>1234</Score></SaveGameData>"));
        }

        /// <summary>
        /// Enter is pressed every third frame until the menu background shows, skipping the splash.
        /// The single Enter after that acts as press start and begins the button fade-in.
        /// </summary>
        private static IEnumerable<int> press_start(GameRun run)
        {
            while (!GameRun.near(run.pixel(20, 20), GameRun.MENU_BACKGROUND))
            {
                run.press(Keys.Enter);
                yield return 3;
            }
            yield return 2;
            run.press(Keys.Enter);
            yield return 2;

            // The flag is set on any frame where row 1 is already highlighted while row 2 is still
            // only background, which shows the buttons appear one after another. The loop ends
            // once row 2 reaches its resting colour.
            bool start_before_instructions = false;
            while (!GameRun.near(run.pixel(640, GameRun.MENU_ROWS[2] + 20), GameRun.NOT_HIGHLIGHTED))
            {
                start_before_instructions |= GameRun.near(run.pixel(640, GameRun.MENU_ROWS[1] + 20), GameRun.HIGHLIGHTED) &&
                    GameRun.near(run.pixel(640, GameRun.MENU_ROWS[2] + 20), GameRun.MENU_BACKGROUND);
                yield return 1;
            }
            Assert.True(start_before_instructions);

            // The credits button is fading in: an activation skips the rest of its fade.
            while (GameRun.near(run.pixel(640, GameRun.MENU_ROWS[3] + 20), GameRun.MENU_BACKGROUND)) yield return 1;
            // Row 3 has left the background but is not yet at NOT_HIGHLIGHTED, so it is mid-fade
            // when Enter is pressed.
            Assert.False(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[3] + 20), GameRun.NOT_HIGHLIGHTED));
            run.press(Keys.Enter);
            yield return 2;
            Assert.True(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[3] + 20), GameRun.NOT_HIGHLIGHTED));
            // Row 4 still short of its resting colour shows the press finished only row 3's fade.
            Assert.False(GameRun.near(run.pixel(640, GameRun.MENU_ROWS[4] + 20), GameRun.NOT_HIGHLIGHTED));

            while (Global.HighScore != 1234f) yield return 1;
        }

        [Fact]
        public void Menu_up_and_down_move_the_highlight_and_wrap()
        {
            GameRun.play(navigate);
        }

        /// <summary>
        /// From row 1, Up wraps to row 4 and Down wraps back. S and W, and the d-pad, must move the
        /// highlight the same way the arrows do, each given 3 frames before the check.
        /// </summary>
        private static IEnumerable<int> navigate(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            Assert.Equal(1, run.highlighted_item());
            run.press(Keys.Up);
            yield return 3;
            Assert.Equal(4, run.highlighted_item());
            run.press(Keys.Down);
            yield return 3;
            Assert.Equal(1, run.highlighted_item());
            run.press(Keys.S);
            yield return 3;
            Assert.Equal(2, run.highlighted_item());
            run.press(Keys.W);
            yield return 3;
            Assert.Equal(1, run.highlighted_item());
            run.press_button(GameRun.SDL_BUTTON_DPAD_UP);
            yield return 3;
            Assert.Equal(4, run.highlighted_item());
            run.press_button(GameRun.SDL_BUTTON_DPAD_DOWN);
            yield return 3;
            Assert.Equal(1, run.highlighted_item());
        }

        [Fact]
        public void Instructions_open_from_item_two_and_close_with_activation_or_b()
        {
            GameRun.play(instructions);
        }

        /// <summary>
        /// Opens instructions from row 2 and closes them, first with Enter twice, then with pad A
        /// and B. After each close, the menu must come back with row 2 still highlighted.
        /// </summary>
        private static IEnumerable<int> instructions(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Enter);
            yield return 3;
            // The corner shows INSTRUCTIONS only while that screen is open, so the same probe
            // checks both opening and closing.
            Assert.True(GameRun.near(run.pixel(20, 20), INSTRUCTIONS));
            run.press(Keys.Enter);
            yield return 3;
            Assert.False(GameRun.near(run.pixel(20, 20), INSTRUCTIONS));
            foreach (int frames in run.to_menu()) yield return frames;
            Assert.Equal(2, run.highlighted_item());

            run.press_button(GameRun.SDL_BUTTON_A);
            yield return 3;
            Assert.True(GameRun.near(run.pixel(20, 20), INSTRUCTIONS));
            run.press_button(GameRun.SDL_BUTTON_B);
            yield return 3;
            Assert.False(GameRun.near(run.pixel(20, 20), INSTRUCTIONS));
            foreach (int frames in run.to_menu()) yield return frames;
            Assert.Equal(2, run.highlighted_item());
        }

        [Fact]
        public void Credits_hold_then_scroll_off_back_to_the_menu_and_b_closes_them_early()
        {
            GameRun.play(credits);
        }

        /// <summary>
        /// Down twice reaches row 3. The opening time is taken one frame after Enter, so every
        /// timing below is measured from about when the credits opened.
        /// </summary>
        private static IEnumerable<int> credits(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Enter);
            yield return 1;
            double opened = run.seconds;

            // The strips meet at y 400 and hold still for 1.5 s.
            while (run.seconds < opened + 1.3)
            {
                // Probing 5 px either side of y 400 checks that the first strip stays above the
                // second for 1.3 s, leaving 0.2 s of slack before the hold ends.
                Assert.True(GameRun.near(run.pixel(640, 395), CREDITS_ONE));
                Assert.True(GameRun.near(run.pixel(640, 405), CREDITS_TWO));
                yield return 1;
            }
            while (run.seconds < opened + 2.3) yield return 1;
            // At 2.3 s the strips have scrolled for about 0.8 s, long enough for the second strip
            // to cover y 395.
            Assert.True(GameRun.near(run.pixel(640, 395), CREDITS_TWO));

            // The second strip's bottom, 800 px down at the start, leaves the top at 150 px a second.
            while (!GameRun.near(run.pixel(20, 20), GameRun.MENU_BACKGROUND)) yield return 1;
            // The return is expected no earlier than 1.5 + 800 / 150 ≈ 6.83 s, with up to 1.5 s of
            // slack, so between about 6.83 and 8.33 s.
            Assert.InRange(run.seconds - opened, 1.5 + 800 / 150.0, 1.5 + 800 / 150.0 + 1.5);
            foreach (int frames in run.to_menu()) yield return frames;
            // Credits ending by themselves must leave row 3 highlighted.
            Assert.Equal(3, run.highlighted_item());

            // A second opening is closed with B while the strips still hold, and the menu comes
            // back on row 3.
            run.press(Keys.Enter);
            yield return 3;
            Assert.True(GameRun.near(run.pixel(640, 395), CREDITS_ONE));
            run.press_button(GameRun.SDL_BUTTON_B);
            yield return 3;
            Assert.False(GameRun.near(run.pixel(640, 395), CREDITS_ONE));
            foreach (int frames in run.to_menu()) yield return frames;
            Assert.Equal(3, run.highlighted_item());
        }

        [Fact]
        public void Exit_from_item_four_ends_the_program()
        {
            GameRun.play(exit);
        }

        /// <summary>
        /// Up from row 1 wraps to row 4, so Enter activates exit.
        /// </summary>
        private static IEnumerable<int> exit(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            run.press(Keys.Up);
            yield return 3;
            run.press(Keys.Enter);
            // Only the game ending itself ends this script in time.
            while (true) yield return 1;
        }
    }
}
