/*
 * Checks the high-score save across runs by giving each GameRun.play its own data directory.
 * new_data_home makes an empty directory, and data_home_with_save makes one holding the given save
 * text. A first run writes a zero save, scores one alpha and exits, writing 5000, which a later
 * run on the same directory must load. A truncated save, and a directory sitting where the save
 * file belongs, must both leave the game playable with no status message.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Nucleon.Tests
{
    /// <summary>
    /// The high score in storage, across runs of the game.
    /// </summary>
    public class StorageTests
    {
        private static readonly Color MENU_FONT = new Color(218, 215, 236);
        /// <summary>
        /// The menu region where a loading or saving message would appear in MENU_FONT.
        /// </summary>
        private static readonly Rectangle STATUS_TEXT = new Rectangle(760, 580, 400, 30);

        [Fact]
        public void A_later_run_loads_the_high_score_the_last_one_saved()
        {
            string data_home = GameRun.new_data_home();
            GameRun.play(first_run, data_home);
            // The save lives at Nucleon/highscores.sav under the data home, and 5000 is one
            // alpha's worth.
            Assert.Contains("<Score>5000</Score>", File.ReadAllText(Path.Combine(data_home, "Nucleon", "highscores.sav")));
            GameRun.play(later_run, data_home);
        }

        private static IEnumerable<int> first_run(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            // A first save is written when there is none.
            while (GameRun.saved_score() != 0f) yield return 1;
            // Enter on row 1 starts play. Escape, Down and Enter after the ram exit the session,
            // which writes the save.
            run.press(Keys.Enter);
            yield return 3;
            foreach (int frames in SessionTests.ram_alphas(run, 1)) yield return frames;
            run.press(Keys.Escape);
            yield return 3;
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Enter);
            while (GameRun.saved_score() != 5000f) yield return 1;
        }

        private static IEnumerable<int> later_run(GameRun run)
        {
            // The saved score is read before reaching the menu, so the loop waits for exactly what
            // the first run left.
            float saved = GameRun.saved_score();
            foreach (int frames in run.to_menu()) yield return frames;
            while (Global.HighScore != saved) yield return 1;
        }

        [Fact]
        public void A_malformed_save_file_leaves_the_game_running_with_its_high_score()
        {
            GameRun.play(malformed, GameRun.data_home_with_save("<?xml version=\"1.0\"?><SaveGameData><Sco"));
        }

        private static IEnumerable<int> malformed(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            foreach (int frames in run.wait(1.0)) yield return frames;
            // The truncated XML leaves the high score at 0, shows no message, and a session can
            // still start afterwards.
            Assert.Equal(0f, Global.HighScore);
            Assert.False(run.has_text(STATUS_TEXT, MENU_FONT));
            foreach (int frames in run.start_session()) yield return frames;
        }

        [Fact]
        public void A_save_file_that_cannot_be_opened_leaves_no_loading_or_saving_message()
        {
            string data_home = GameRun.new_data_home();
            // A directory at the save path makes the file impossible to open as a file.
            Directory.CreateDirectory(Path.Combine(data_home, "Nucleon", "highscores.sav"));
            GameRun.play(unopenable, data_home);
        }

        private static IEnumerable<int> unopenable(GameRun run)
        {
            // Exiting a session after the malformed checks triggers a save attempt, which must
            // also leave no message after a second.
            foreach (int frames in malformed(run)) yield return frames;
            run.press(Keys.Escape);
            yield return 3;
            run.press(Keys.Down);
            yield return 3;
            run.press(Keys.Enter);
            yield return 3;
            foreach (int frames in run.wait(1.0)) yield return frames;
            Assert.False(run.has_text(STATUS_TEXT, MENU_FONT));
        }
    }
}
