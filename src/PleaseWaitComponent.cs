/*
 * Draws a message box with a spinning sprite at the top right of the title-safe area and registers
 * itself as the IPwnedPleaseWait service. Activate resets the box and shows it; Deactivate only
 * asks for a fade, which Update times from its next frame and ends by hiding and disabling the
 * component after fadeTime milliseconds. During that fade Draw lowers the alpha of the box and
 * text and speeds up the spin. The font comes from Theme, so Theme.LoadResources must run before
 * LoadContent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    class PleaseWaitComponent : DrawableGameComponent, IPwnedPleaseWait
    {
        private const int hPad = 16;
        private const int vPad = 8;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D gradientTexture;
        private Texture2D catTexture;
        private string message;
        private GameTime lastGameTime;
        private double startTime;
        private bool startFade;
        /// <summary>
        /// Fade length in milliseconds, used both to end the fade in Update and to scale alpha and
        /// spin in Draw.
        /// </summary>
        private float fadeTime = 500;
        private float speed;
        private float rotation;

        public PleaseWaitComponent(Game game)
            :base(game)
        {
            this.Enabled = false;
            this.Visible = false;
            this.DrawOrder = 1200;
            game.Services.AddService(typeof(IPwnedPleaseWait), this);
        }

        public void Activate()
        {
            Activate(Strings.PleaseWait);
        }

        public void Activate(string message)
        {
            this.speed = 3f;
            this.rotation = 0f;
            this.message = message;
            Enabled = true;
            Visible = true;
            // A startTime of 0 means the fade has not been stamped yet, and Update relies on that.
            this.startTime = 0;
            this.startFade = false;
        }

        public void Deactivate()
        {
            startFade = true;
        }

        protected override void LoadContent()
        {
            ContentManager cm = Game.Content;
            font = Theme.FontTinyMessage;
            spriteBatch = new SpriteBatch(GraphicsDevice);
            gradientTexture = cm.Load<Texture2D>("Textures\\gradient");
            catTexture = cm.Load<Texture2D>("Textures\\pieces\\wpawn");
        }

        public override void Update(GameTime gameTime)
        {
            lastGameTime = gameTime;

            if (startFade)
            {
                // The first Update after Deactivate records the start; the component is switched
                // off once more than 500 ms have passed since then.
                if (startTime == 0)
                {
                    this.startTime = gameTime.TotalGameTime.TotalMilliseconds;
                }
                else
                {
                    if (gameTime.TotalGameTime.TotalMilliseconds - fadeTime > startTime)
                    {
                        this.startTime = 0;
                        startFade = false;
                        this.Enabled = false;
                        this.Visible = false;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport vp = Game.GraphicsDevice.Viewport;
            Rectangle tsa = vp.TitleSafeArea;
            Vector2 msgsize = font.MeasureString(message);
            Vector2 catsize = new Vector2(catTexture.Width, catTexture.Height);
            Vector2 catorigin = new Vector2(catTexture.Width, catTexture.Height);
            Vector2 catscale = catsize * 0.25f;
            // The box is as wide as the text, the quarter-size sprite and two horizontal pads, and
            // sits flush with the right edge of the safe area; its height is the text height plus
            // two vertical pads.
            Rectangle recttext = new Rectangle((int)(tsa.Right - msgsize.X - catscale.X-hPad*2), tsa.Top, (int)(msgsize.X + catscale.X+hPad*2), (int)(msgsize.Y+vPad*2));
            Vector2 positiontext = new Vector2((float)(recttext.Left+hPad), (int)(recttext.Center.Y - (font.LineSpacing/2f)));
            
            
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            Color gradientcolor = Theme.GradientDialog;
            // Nothing fades until Update stamps the start.
            bool fading = startFade && startTime != 0;
            if (fading)
            {
                // Runs 1 to 0 over the fade.
                float deltatime = 1-(float)((gameTime.TotalGameTime.TotalMilliseconds - startTime) / fadeTime);
                // For example, 250 ms into the fade deltatime is 0.5 and the alpha becomes 127.
                gradientcolor.A = (byte)(deltatime*255);
            }
            spriteBatch.Draw(gradientTexture, recttext, gradientcolor);

            Color textcolor = Theme.TextTitle;
            if (fading)
            {
                float deltatime = 1-(float)((gameTime.TotalGameTime.TotalMilliseconds - startTime) / fadeTime);
                textcolor.A = (byte)(deltatime*255);
            }
            spriteBatch.DrawString(font, message, positiontext, textcolor);

            if (fading)
            {
                // Each frame speed grows by a third of the fade fraction, for example by about
                // 0.17 at 250 ms, so the spin speeds up as the box fades.
                this.speed+=(float)((gameTime.TotalGameTime.TotalMilliseconds-startTime)/fadeTime)/3f;
            }

            // The angle advances by the last frame's elapsed time and is kept in rotation.
            rotation += ((speed*(float)gameTime.ElapsedGameTime.TotalMilliseconds) / 16f);
            Vector2 positioncat = new Vector2(positiontext.X + msgsize.X + hPad, positiontext.Y + msgsize.Y / 2f);

            // The origin is half the texture size, so the sprite spins about its centre, and the
            // scale catscale.X / catorigin.X is 0.25. At speed 3 with 16 ms frames, the rotation
            // advances 3 radians a frame.
            spriteBatch.Draw(catTexture, positioncat, null, textcolor, rotation, catorigin/2f, catscale.X/catorigin.X  , SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
