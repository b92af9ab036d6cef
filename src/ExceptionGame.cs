using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Nucleon
{
    /// <summary>
    /// Runs in place of a game that threw: it shows the exception's message and stack trace until
    /// the player closes the window (Escape, the pad's Back, or the close box).
    /// </summary>
    public class ExceptionGame : Game
    {
        private readonly Exception m_exception;
        private SpriteBatch sprite_batch;
        private SpriteFont font;

        public ExceptionGame(Exception exception)
        {
            m_exception = exception;
            new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            sprite_batch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("Miramonte");
        }

        protected override void Update(GameTime game_time)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) ||
                GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back))
            {
                Exit();
            }

            base.Update(game_time);
        }

        protected override void Draw(GameTime game_time)
        {
            GraphicsDevice.Clear(Color.Black);

            sprite_batch.Begin();
            sprite_batch.DrawString(font, m_exception.Message + "\n\n" + m_exception.StackTrace, new Vector2(20, 20), Color.White, 0.0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0.0f);
            sprite_batch.End();

            base.Draw(game_time);
        }
    }
}
