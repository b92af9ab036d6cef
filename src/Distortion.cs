using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Nucleon
{
    /// <summary>
    /// The apocalypse blast, drawn over the scene already on the back buffer.
    /// </summary>
    public static class Distortion
    {
        private const string BLAST_TEXTURE_NAME = "Sphere";

        /// <summary>
        /// Draws the blast, a sphere of the given radius around centre (both in back buffer pixels),
        /// into the render target over background_color, then adds the render target onto the back
        /// buffer through the effect (null for none). A black background adds nothing, so the scene
        /// stays visible around the blast. The back buffer keeps its contents while the render
        /// target is bound, instead of being cleared when it is bound again.
        /// </summary>
        public static void distort_test(SpriteBatch sprite_batch, GraphicsDevice graphics_device, ContentManager content_manager,
            RenderTarget2D render_target, Color background_color, Effect effect, Vector2 centre, float radius)
        {
            Texture2D blast = content_manager.Load<Texture2D>(BLAST_TEXTURE_NAME);
            Rectangle back_buffer = graphics_device.Viewport.Bounds;
            Vector2 target_scale = new Vector2((float)render_target.Width / back_buffer.Width, (float)render_target.Height / back_buffer.Height);

            graphics_device.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
            graphics_device.SetRenderTarget(render_target);
            graphics_device.Clear(background_color);

            sprite_batch.Begin();
            sprite_batch.Draw(blast, new Rectangle((int)((centre.X - radius) * target_scale.X), (int)((centre.Y - radius) * target_scale.Y),
                (int)(2 * radius * target_scale.X), (int)(2 * radius * target_scale.Y)), Color.White);
            sprite_batch.End();

            graphics_device.SetRenderTarget(null);

            sprite_batch.Begin(SpriteSortMode.Immediate, BlendState.Additive, null, null, null, effect);
            sprite_batch.Draw(render_target, back_buffer, Color.White);
            sprite_batch.End();
        }
    }
}
