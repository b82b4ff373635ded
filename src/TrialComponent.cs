/*
 * Shows a trial banner while Guide reports trial mode and registers itself as the IPwnedTrial
 * service. Once trial mode ends, Draw switches the component off and, if it had seen trial mode,
 * asks the main menu to rebuild once. PostInit must run after the main menu service exists and
 * before that rebuild happens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Pwned
{
    public class TrialComponent : DrawableGameComponent, IPwnedTrial
    {
        private SpriteFont msgfont;
        private SpriteBatch spriteBatch;
        private bool IsTrial;
        private bool marketplaceOpen;
        private IPwnedMainMenu mainmenu;
        /// <summary>
        /// Set by other code; Draw clears it once the game is active again.
        /// </summary>
        public bool MarketplaceOpen
        {
            get { return marketplaceOpen; }
            set { marketplaceOpen = value; }
        }

        public TrialComponent(Game game)
            : base(game)
        {
            this.Enabled = false;
            this.Visible = false;
            this.DrawOrder = 2500;
            game.Services.AddService(typeof(IPwnedTrial), this);
        }

        public void PostInit()
        {
            this.mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
        }

        public void Activate(){
            Enabled = true;
            Visible = true;
        }

        public void Deactivate()
        {
            Enabled = false;
            Visible = false;
        }
        Texture2D gradientTexture;
        SpriteFont titlefont;
        protected override void LoadContent()
        {
            ContentManager cm = Game.Content;
            msgfont = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\TinyMessage");
            titlefont = cm.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\Title");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            gradientTexture = Game.Content.Load<Texture2D>("Textures\\gradient");
            
        }

        public override void Draw(GameTime gameTime)
        {
            if (MarketplaceOpen && Game.IsActive) MarketplaceOpen = false;

            if (Guide.IsTrialMode)
            {
                IsTrial = true;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                Rectangle tsa = this.GraphicsDevice.Viewport.TitleSafeArea;
                string trialmessage = Strings.TrialVersion;
                Vector2 msgsize = msgfont.MeasureString(trialmessage);
                
                // The strip spans the full viewport width, sits one title line height below the
                // top of the safe area and is as tall as the message.
                Rectangle line = new Rectangle(0, tsa.Top+titlefont.LineSpacing, GraphicsDevice.Viewport.Width, (int)msgsize.Y);

                spriteBatch.Draw(gradientTexture, line, Theme.GradientLine);
                // Setting the origin to half the text size centres the message on the strip.
                spriteBatch.DrawString(msgfont, trialmessage, new Vector2(tsa.Center.X, line.Center.Y), Theme.TextTitle, 0, msgsize/2f, 1f, SpriteEffects.None, 0);
                spriteBatch.End();
            }else{
                Deactivate();
                // IsTrial starts false, so a game that never ran in trial mode skips the rebuild;
                // after the first rebuild the component is already disabled and hidden.
                if (IsTrial)
                {
                    IsTrial = false;
                    mainmenu.BuildMenu();
                }
            }
        }
    }
}
