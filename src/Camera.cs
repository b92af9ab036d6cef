using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleon
{
    /// <summary>
    /// Draws through a camera that maps scene units to window pixels as
    /// window = (scene + screen_position) * zoom + padding_shift, the inverse of Global.get_mouse_x
    /// and get_mouse_y.
    /// </summary>
    public static class Camera
    {
        /// <summary>
        /// The share of the way from last frame's camera to the target that one frame covers.
        /// </summary>
        private const float EASING_RATIO = 0.1f;

        public class Info
        {
            private Vector2 m_screen_position = Vector2.Zero;
            private float m_zoom_ratio = 1.0f;
            private Vector2 m_padding_shift = Vector2.Zero;

            /// <summary>
            /// The menus' camera: no offset, zoom 1 and no shift.
            /// </summary>
            public Info()
            {
            }

            public Info(Vector2 screen_position, float zoom_ratio, Vector2 padding_shift)
            {
                m_screen_position = screen_position;
                m_zoom_ratio = zoom_ratio;
                m_padding_shift = padding_shift;
            }

            public Vector2 get_screen_position()
            {
                return m_screen_position;
            }

            public float get_zoom_ratio()
            {
                return m_zoom_ratio;
            }

            public Vector2 get_padding_shift()
            {
                return m_padding_shift;
            }
        }

        /// <summary>
        /// A new scene starts on its own camera rather than easing from the last scene's.
        /// </summary>
        public static void LoadContent(Sprite focus, SpriteCollection sprites_of_interest)
        {
            Global.set_camera_info(get_info(focus, sprites_of_interest));
        }

        /// <summary>
        /// Keeps the focus and the sprites of interest in view: the scene is grown to take in every
        /// one of their positions, then zoomed out and centred to fit the 1280x720 scene. While they
        /// all lie inside the scene this is zoom 1 with no offset or shift.
        /// </summary>
        public static Info get_info(Sprite focus, SpriteCollection sprites_of_interest)
        {
            float scene_width = Global.get_scene_width();
            float scene_height = Global.get_scene_height();
            float left = 0.0f;
            float top = 0.0f;
            float right = scene_width;
            float bottom = scene_height;

            foreach (Sprite sprite in sprites_of_interest.Prepend(focus))
            {
                Vector2 position = sprite.get_planar_position();
                if (position.X < left) left = position.X;
                if (position.X > right) right = position.X;
                if (position.Y < top) top = position.Y;
                if (position.Y > bottom) bottom = position.Y;
            }

            float zoom_ratio = System.Math.Min(scene_width / (right - left), scene_height / (bottom - top));
            Vector2 padding_shift = new Vector2(scene_width - (right - left) * zoom_ratio, scene_height - (bottom - top) * zoom_ratio) / 2.0f;

            return new Info(new Vector2(-left, -top), zoom_ratio, padding_shift);
        }

        public static Info get_interpolated_camera(Info previous, Info target)
        {
            return new Info(Vector2.Lerp(previous.get_screen_position(), target.get_screen_position(), EASING_RATIO),
                MathHelper.Lerp(previous.get_zoom_ratio(), target.get_zoom_ratio(), EASING_RATIO),
                Vector2.Lerp(previous.get_padding_shift(), target.get_padding_shift(), EASING_RATIO));
        }

        public static void Draw(Info camera, SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle? source_rectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layer_depth)
        {
            Vector2 window_position = (position + camera.get_screen_position()) * camera.get_zoom_ratio() + camera.get_padding_shift();
            sprite_batch.Draw(texture, window_position, source_rectangle, color, rotation, origin, scale * camera.get_zoom_ratio(), effects, layer_depth);
        }

        public static void Draw(Info camera, SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle? source_rectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layer_depth)
        {
            Draw(camera, sprite_batch, texture, position, source_rectangle, color, rotation, origin, new Vector2(scale), effects, layer_depth);
        }
    }
}
