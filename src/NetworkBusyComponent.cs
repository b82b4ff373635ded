using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Pwned
{
    /// <summary>
    /// This is a game component that displays an overlay while network operations are happening.
    /// </summary>
    class NetworkBusyComponent : DrawableGameComponent, IPwnedNetworkBusy
    {
        /// <summary>
        /// The xna SpriteBatch helper class.
        /// </summary>
        SpriteBatch spriteBatch;
        
        /// <summary>
        /// The spritefont loaded for drawing the warning.
        /// </summary>
        SpriteFont font;

        /// <summary>
        /// The IAsyncResult being watched for completion.
        /// </summary>
        IAsyncResult asyncResult;

        /// <summary>
        /// The delegate to invoke on completion.
        /// </summary>
        EventHandler<OperationCompletedEventArgs> operationComplete;

        /// <summary>
        /// The background texture - a gradient.
        /// </summary>
        Texture2D gradientTexture;

        // padding to be used around the text being displayed
        const int hPad = 32;
        const int vPad = 16;

        Texture2D catTexture;
        Random rand = new Random();

        public NetworkBusyComponent(Game game)
            : base(game)
        {
            // The overlay stays idle and hidden until Activate is called, so it neither polls nor
            // draws in the meantime.
            Enabled = false;
            Visible = false;
            // A high draw order places the overlay above components drawn earlier in the frame.
            DrawOrder = 1200;
            // Registered as a service so other components can reach it through IPwnedNetworkBusy
            // without holding a direct reference.
            game.Services.AddService(typeof(IPwnedNetworkBusy), this);
        }

        /// <summary>
        /// A simple property for setting the delegate (in case some components want to change this).
        /// </summary>
        public EventHandler<OperationCompletedEventArgs> OperationComplete
        {
            set
            {
                // Only one handler is kept; assigning replaces any earlier one instead of adding
                // to it.
                operationComplete = value;
            }
        }

        /// <summary>
        /// Activate this NBC.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult being watched for for.</param>
        /// <param name="e">The delegate to invoke when it's complete.</param>
        public void Activate(IAsyncResult asyncResult, EventHandler<OperationCompletedEventArgs> e)
        {
            OperationComplete = e;
            // A later Activate call replaces the watched result, so an operation started before it
            // is no longer reported.
            this.asyncResult = asyncResult;
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// Deactivate this NBC and set everything back to normal.
        /// </summary>
        public void Deactivate()
        {
            // The watched result and handler are left in place, so a later Activate with a new
            // result is what resumes polling.
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Load overlay content and initialize sprite helper class.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager Content = Game.Content;
            
            // create font and scale sizes appropriately
            font = Content.Load<SpriteFont>(@"Fonts\" + XNAUtil.Resolution.ToString() + @"\Warning");

            spriteBatch = new SpriteBatch(GraphicsDevice);

            gradientTexture = Content.Load<Texture2D>(@"Textures\gradient");
            catTexture = Content.Load<Texture2D>(@"Textures\pieces\wpawn");
        }

        /// <summary>
        /// Simple update method that runs while the NBC is active, 
        /// watches for the delegate in question then invokes.
        /// </summary>
        /// <param name="gameTime">xna gameTime</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (asyncResult != null && asyncResult.IsCompleted)
            {
                // The overlay is deactivated and the field cleared before the handler runs, so a
                // handler that calls Activate again installs a fresh operation that is not wiped
                // out afterwards.
                this.Deactivate();
                IAsyncResult completedResult = asyncResult;
                asyncResult = null;
                
                if (operationComplete != null)
                    operationComplete(this, new OperationCompletedEventArgs(completedResult));
            }
        }

        /// <summary>
        /// This method is run while the NBC is active and responsible for
        /// drawing the component overlay.
        /// 
        /// Draws a gradient box, a brief message of why the screen is locked, and a pawn.
        /// </summary>
        /// <param name="gameTime">xna GameTime</param>
        public override void Draw(GameTime gameTime)
        {
            // get screen message and initialize variables
            string warning = Strings.NetworkBusy;
            float scale = 0.5f;

            // scale the pawn based upon screen resolution
            if (XNAUtil.Resolution == ResolutionEnum.Low)
                scale = 0.25f;
            else if (XNAUtil.Resolution == ResolutionEnum.Med)
                scale = 0.35f;

            // get window center and text size
            Viewport viewport = this.Game.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = font.MeasureString(warning);

            // determine overlay size and placement on screen
            Vector2 catSize = new Vector2(catTexture.Width);
            // The box is as wide as the wider of the text and the scaled pawn; at scale 0.5 a 128
            // pixel pawn needs 64.
            textSize.X = Math.Max(textSize.X, catSize.X*scale);
            // The pawn sits below the text, so its scaled height plus one vertical pad is added to
            // the box height.
            textSize.Y += catSize.Y * scale + vPad;
            Vector2 textPosition = (viewportSize - textSize) / 2.0f;
            // The rectangle grows by hPad on each side horizontally, but starts vPad above the
            // text and adds hPad in total to the height; with hPad 32 and vPad 16 that leaves 16
            // pixels below the pawn.
            Rectangle textRectangle = new Rectangle((int)textPosition.X - hPad, (int)textPosition.Y - vPad, (int)textSize.X + 2 * hPad, (int)textSize.Y + hPad);

            // Immediate mode draws in call order, so the gradient lands under the text and pawn
            // drawn after it.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // draw the gradient around the text, then draw the text
            spriteBatch.Draw(gradientTexture, textRectangle, Theme.GradientDialog);
            spriteBatch.DrawString(font, warning, textPosition, Theme.TextDefault);
            
            // animate the pawn slightly
            float curValue = scale + (0.5f - (float)rand.NextDouble()) * 0.03f;

            // determine pawn placement
            Vector2 catPosition = new Vector2(textPosition.X + textSize.X / 2.0f,
                textPosition.Y + textSize.Y - catSize.Y * curValue / 2.0f);


            // draw the pawn
            spriteBatch.Draw(catTexture, catPosition, null, Theme.TextDefault,
                                0, catSize / 2.0f, curValue, SpriteEffects.None, 0);

            spriteBatch.End();
        }
    }
}
