/*
 * Checks what happens when the game fails, each case in a process of its own started through
 * GameRun.launch. A failure during play must leave a crash screen that Escape closes with exit
 * code 0, and a failure while loading content must come out of Game.Run as that same exception.
 * The crash screen belongs to another process, so the display is read back through X11
 * command-line tools.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Nucleon.Tests
{
    public class CrashScreenTests
    {
        /// <summary>
        /// Fails on its first update, after content has loaded, so the failure happens during play.
        /// </summary>
        private sealed class CrashingGame : Game1
        {
            protected override void Update(GameTime game_time)
            {
                throw new InvalidOperationException("The game broke.");
            }
        }

        /// <summary>
        /// It takes no parameters, so GameRun.Main invokes it as it is rather than as a script
        /// against a new Game1.
        /// </summary>
        private static void crash()
        {
            Program.Run<CrashingGame>();
        }

        private sealed class GameWithoutContent : Game1
        {
            protected override void LoadContent()
            {
                throw new InvalidOperationException("The content is missing.");
            }
        }

        /// <summary>
        /// Runs as Program.Run does before it shows the crash screen, and fails unless the game
        /// stops with the failure it started with.
        /// </summary>
        private static void start_without_content()
        {
            try
            {
                using (Game game = new GameWithoutContent()) { game.Run(); }
            }
            catch (InvalidOperationException e) when (e.Message == "The content is missing.")
            {
                return;
            }
            // Reached only when Run returned normally; any other exception escapes as well, and in
            // both cases GameRun.Main prints it and exits with 1.
            throw new Exception("The game went on past a failed start.");
        }

        private static string x11(string command, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                MemoryStream output = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                // Base64 carries binary output such as raw pixels through a string unchanged;
                // callers decode it back.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        private static int white_pixels_on_screen()
        {
            byte[] screen = Convert.FromBase64String(x11("import", "-window root -depth 8 rgb:-"));
            // Each pixel is three bytes, R, G and B at depth 8, and only pure white counts.
            return Enumerable.Range(0, screen.Length / 3).Count(i => screen[3 * i] == 255 && screen[3 * i + 1] == 255 && screen[3 * i + 2] == 255);
        }

        [Fact]
        public void An_exception_from_the_game_shows_the_crash_screen_until_escape()
        {
            using (Process process = GameRun.launch(typeof(CrashScreenTests).GetMethod(nameof(crash), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)))
            {
                // The player sees the message and stack trace as white text, then presses Escape.
                int white = 0;
                // Polls every half second for up to 30 seconds, and stops once 200 white pixels
                // show.
                for (int attempt = 0; attempt < 60 && white < 200; attempt++)
                {
                    Thread.Sleep(500);
                    white = white_pixels_on_screen();
                }
                Assert.True(white >= 200, "No crash screen was drawn.");
                // xdotool may list several windows for the process, and the last id is the one
                // taken.
                string window = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(x11("xdotool", "search --pid " + process.Id))).Trim().Split('\n').Last();
                x11("xdotool", "windowfocus --sync " + window + " keydown Escape sleep 0.3 keyup Escape");
                Assert.True(process.WaitForExit(20000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void A_failure_while_starting_up_stops_the_game_with_that_failure()
        {
            using (Process process = GameRun.launch(typeof(CrashScreenTests).GetMethod(nameof(start_without_content), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)))
            {
                // Standard error is read to its end before waiting, and it becomes the assertion's
                // message if the exit code is not 0.
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, errors);
            }
        }
    }
}
