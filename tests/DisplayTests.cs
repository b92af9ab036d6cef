/*
 * Plays the real game in its own process through GameRun scripts, each of which yields the number
 * of frames to wait before its next step. One script draws a sprite through a hand-made camera,
 * then checks where it lands and that the mouse mapping turns that window position back into the
 * scene position. The other resizes the window through SDL and reads pixels back from the back
 * buffer to check how the scene is scaled and placed.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Nucleon.Tests
{
    /// <summary>
    /// Where the scene is drawn: the camera, and the window's size.
    /// </summary>
    public class DisplayTests
    {
        /// <summary>
        /// Changes the game window's size through SDL, and the script then waits for the back
        /// buffer to follow.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")] private static extern void SDL_SetWindowSize(System.IntPtr window, int width, int height);

        [Fact]
        public void A_sprite_is_drawn_through_the_camera_where_the_mouse_mapping_points_back()
        {
            GameRun.play(camera);
        }

        private static IEnumerable<int> camera(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            Camera.Info camera = new Camera.Info(new Vector2(100, 50), 2f, new Vector2(10, 20));
            Sprite sprite = new Sprite(run.game.Content, "Pixel");
            sprite.set_position(30, 40, 0);

            Color[] window = run.draw_alone(sprite, camera);

            // (30 + 100) * 2 + 10 = 270 and (40 + 50) * 2 + 20 = 200, two pixels wide at zoom 2.
            int first = System.Array.IndexOf(window, Color.White);
            Assert.Equal(200 * 1280 + 270, first);
            Assert.Equal(Color.White, window[201 * 1280 + 271]);
            // The one-pixel texture at zoom 2 covers only 270 to 271 across and 200 to 201 down,
            // so the next pixel on the diagonal stays clear.
            Assert.Equal(Color.Transparent, window[202 * 1280 + 272]);

            Mouse.SetPosition(270, 200);
            yield return 3;
            // The mouse mapping inverts the camera: (270 - 10) / 2 - 100 = 30 and (200 - 20) / 2 -
            // 50 = 40.
            Global.set_camera_info(camera);
            Assert.Equal(30f, Global.get_mouse_x());
            Assert.Equal(40f, Global.get_mouse_y());
        }

        [Fact]
        public void A_smaller_window_shows_the_whole_scene_scaled_down_and_centred_and_a_larger_one_at_full_size()
        {
            GameRun.play(resize);
        }

        private static IEnumerable<int> resize(GameRun run)
        {
            foreach (int frames in run.to_menu()) yield return frames;
            SDL_SetWindowSize(run.game.Window.Handle, 800, 360);
            while (run.GraphicsDevice.PresentationParameters.BackBufferWidth != 800) yield return 1;
            yield return 2;

            // Half size, 80 px in from the left: the Start button's centre (640, 382) is at (400, 191).
            Assert.True(GameRun.near(run.pixel(400, 191), GameRun.HIGHLIGHTED));
            Assert.True(GameRun.near(run.pixel(90, 10), GameRun.MENU_BACKGROUND));
            Assert.True(GameRun.near(run.pixel(710, 350), GameRun.MENU_BACKGROUND));
            // 800 by 360 fits the scene at zoom min(800 / 1280, 360 / 720) = 0.5, which makes it
            // 640 wide and leaves black bars from 0 to 80 and from 720 to 800.
            Assert.Equal(Color.Black, run.pixel(40, 180));
            Assert.Equal(Color.Black, run.pixel(760, 180));

            run.press(Keys.Enter);
            yield return 3;
            // The game's background overhangs the scene by 123 px on the left, 61 px at half size;
            // a session clears to white around it.
            Assert.True(GameRun.near(run.pixel(25, 10), GameRun.GAME_BACKGROUND));
            Assert.Equal(Color.White, run.pixel(10, 180));

            SDL_SetWindowSize(run.game.Window.Handle, 1600, 900);
            while (run.GraphicsDevice.PresentationParameters.BackBufferWidth != 1600) yield return 1;
            yield return 2;
            // At full size the background ends at (1401, 780).
            Assert.True(GameRun.near(run.pixel(1395, 775), GameRun.GAME_BACKGROUND));
            Assert.Equal(Color.White, run.pixel(1410, 775));
            Assert.Equal(Color.White, run.pixel(1395, 790));
        }
    }
}
