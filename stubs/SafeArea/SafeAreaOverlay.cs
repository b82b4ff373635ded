// A stand-in for the title-safe-area overlay the game used, which is outside code and not in the
// repository. It shades the screen outside Viewport.TitleSafeArea with a translucent border.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SafeArea
{
    public class SafeAreaOverlay : DrawableGameComponent
    {
        SpriteBatch spriteBatch;
        Texture2D white;

        public SafeAreaOverlay(Game game)
            : base(game)
        {
            DrawOrder = 100000;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            white = new Texture2D(GraphicsDevice, 1, 1);
            white.SetData(new Color[] { Color.White });
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            Rectangle safe = viewport.TitleSafeArea;
            Color shade = new Color(Color.Black, 0.3f);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(white, new Rectangle(0, 0, viewport.Width, safe.Top), shade);
            spriteBatch.Draw(white, new Rectangle(0, safe.Bottom, viewport.Width, viewport.Height - safe.Bottom), shade);
            spriteBatch.Draw(white, new Rectangle(0, safe.Top, safe.Left, safe.Height), shade);
            spriteBatch.Draw(white, new Rectangle(safe.Right, safe.Top, viewport.Width - safe.Right, safe.Height), shade);
            spriteBatch.End();
        }
    }
}
