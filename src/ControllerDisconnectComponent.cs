namespace Pwned
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Overlay drawn above most components (DrawOrder 750) while the local player's pad is
    /// unplugged during a game.
    /// </summary>
    internal class ControllerDisconnectComponent : DrawableGameComponent, IPwnedControllerDisconnect
    {
        private string message = "";

        private SpriteBatch spriteBatch;

        private SpriteFont font;

        private Texture2D gradientTexture;

        private Texture2D catTexture;

        private IPwnedBoard board;

        // horizontal lines have this many pixels of padding on each side
        private const int hPad = 32;

        // vertical lines have this many pixels of padding on each side
        private const int vPad = 16;

        private Random rand = new Random();

        private TextElement textelement;

        private SpriteFont buttonfont;

        public ControllerDisconnectComponent(Game game)
            : base(game)
        {
            // Starts hidden; Update turns Visible on and off itself, and PostInit enables updating
            // once the board service exists.
            this.Enabled = false;
            this.Visible = false;
            this.DrawOrder = 750;

            game.Services.AddService(typeof(IPwnedControllerDisconnect), this);
        }

        public void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            this.Enabled = true;
        }

        /// <summary>
        /// Load graphics resources.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            // This font is overwritten by Theme.FontMessage a few lines below, so the loaded font
            // is not used for drawing.
            font = content.Load<SpriteFont>(@"Fonts\" + XNAUtil.Resolution + @"\" + "Warning");

            // A spriteBatch is used for drawing 2D graphics.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            gradientTexture = content.Load<Texture2D>(@"Textures\gradient");
            catTexture = content.Load<Texture2D>(@"Textures\con_front_ortho");

            font = Theme.FontMessage;
            buttonfont = Theme.FontButtons;

            textelement = new TextElement(font, buttonfont, "[A] or [B]   Close", Theme.TextTitle);
        }

        /// <summary>
        /// Checks whether this player's controller is still connected.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The overlay shows only while a game is in progress; in any other
            // state it is hidden.
            bool wasVisible = false;

            if (GameLibrary.ChessGame.GameBoard.State.GameState == global::Pwned.Chess.GameStatus.InProgress && board.BoardState == BoardStates.Playing)
            {
                if (!GamePad.GetState(board.ThisPlayerIndex).IsConnected)
                {
                    Visible = true;
                    wasVisible = true;
                }
                else
                {
                    Visible = false;
                    wasVisible = false;
                }
            }
            else
            {
                Visible = false;
            }

            if (wasVisible)
            {
                // The message is rebuilt every frame the pad is missing, using the lower-case
                // player index name, e.g. "one".
                message = "There is a problem with controller " + board.ThisPlayerIndex.ToString().ToLower() + ".  Please reconnect, or use a different controller to select \"Change Controller\" from the main menu.";
            }
        }

        /// <summary>
        /// Draws the disconnect warning.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // the controller image is scaled according to the screen resolution

            float catScale = 0.25f;
            // Smaller resolutions shrink the controller picture: 0.15 low, 0.18 medium, 0.25
            // otherwise.
            if (XNAUtil.Resolution == ResolutionEnum.Low)
            {
                catScale = 0.15f;
            }
            else if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                catScale = 0.18f;
            }

            Viewport viewport = Game.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 textSize = font.MeasureString(message);
            // The picture is treated as square, using its width for both dimensions.
            Vector2 catSize = new Vector2(catTexture.Width);

            // total area the text will occupy
            textSize.X = Math.Max(textSize.X, catSize.X * catScale);
            textSize.Y += catSize.Y * catScale + vPad;

            Rectangle titleSafeArea = viewport.TitleSafeArea;
            textelement.Size = new Vector2(titleSafeArea.Width - 128, titleSafeArea.Height / 2);
            textelement.Text = message;
            // The size computed above is replaced by the text element's own measurement, so the
            // picture-based sizing does not affect layout.
            textSize = textelement.GetTextSize();

            // center the text
            Vector2 textPosition = (viewportSize - textSize) / 2;
            // Shifts the block 32 pixels down from true centre.
            textPosition.Y = textPosition.Y + 32;
            textelement.Position = textPosition;

            // a background gradient draws behind the text
            Rectangle gradientRectangle = new Rectangle((int)textPosition.X - hPad, (int)textPosition.Y - hPad, (int)textSize.X + hPad * 2, (int)textSize.Y + vPad * 3 + font.LineSpacing);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            spriteBatch.Draw(gradientTexture, gradientRectangle, Theme.GradientDialog);

            textelement.Draw(spriteBatch);

            // the controller image, with a slight jitter in scale
            float kittenscale = catScale + (0.5f - (float)rand.NextDouble()) * 0.01f;

            // The picture is centred horizontally on the gradient and placed below the middle of
            // the text, offset by half its own scaled height plus vPad.
            Vector2 catPosition = new Vector2(gradientRectangle.Center.X, textPosition.Y + textSize.Y / 2 + catSize.Y * kittenscale / 2 + vPad);

            spriteBatch.Draw(catTexture, catPosition, null, Theme.TextDefault, 0.0f, catSize / 2, kittenscale, SpriteEffects.None, 0.0f);

            spriteBatch.End();
        }
    }
}
