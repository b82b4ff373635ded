/*
 * Draws a one-line message bar along the bottom of the title-safe area across the full viewport
 * width, and registers itself as IPwnedStatusBar. Activate stores the message and turns the bar
 * on; Deactivate clears the message and turns it off. PostInit fetches the other screens from the
 * game services. Draw checks the lobby, network-busy screen, message box, slots menu and options
 * menu, and draws nothing while any of them is visible. The bar's rectangle is recomputed on each
 * draw that shows a message.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Pwned
{
    public class StatusBarComponent : Microsoft.Xna.Framework.DrawableGameComponent, IPwnedStatusBar
    {

        SpriteFont msgfont;
        SpriteBatch spriteBatch;
        Texture2D gradientTexture;

        string message = "";

        Rectangle box;

        IPwnedSlotsMenu slots;
        IPwnedOptionsMenu options;
        IPwnedLobby lobby;
        IPwnedNetworkMenu networkMenu;
        IPwnedMessageBox messagebox;
        IPwnedNetworkBusy networkbusy;
        IPwnedSessionsMenu sessions;
        #region Properties
        /// <summary>
        /// Holds the rectangle from the last draw that showed a message. It is all zeros before any
        /// such draw and keeps its last value after Deactivate.
        /// </summary>
        public Rectangle Box
        {
            get { return box; }
        }
        #endregion

        #region Constructor

        public StatusBarComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;

            
            // A DrawOrder of 2500, higher than the scroll window's 1500, draws the bar after that
            // window.
            this.DrawOrder = 2500;
             
            game.Services.AddService(typeof(IPwnedStatusBar), this);
        }
        
        /// <summary>
        /// Must run before the first Draw, which reads lobby, networkbusy, messagebox, slots and
        /// options without null checks.
        /// </summary>
        public void PostInit()
        {
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            lobby = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
            networkMenu = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            networkbusy = (IPwnedNetworkBusy)Game.Services.GetService(typeof(IPwnedNetworkBusy));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            sessions = (IPwnedSessionsMenu)Game.Services.GetService(typeof(IPwnedSessionsMenu));
        }
        #endregion


        #region Activate and Deactivate

        /// <summary>
        /// Enables the status bar and sets the message.
        /// </summary>
        /// <param name="message">The message to display.</param>
        public void Activate(string message)
        {
            this.message = message;

            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// Clears the message and disables the status bar.
        /// </summary>
        public void Deactivate()
        {
            message = "";

            Enabled = false;
            Visible = false;
        }

        #endregion

        #region Content and drawing

        /// <summary>
        /// Loads the font we need for status messages.
        /// </summary>
        protected override void LoadContent()
        {
            ContentManager content = Game.Content;

            msgfont = content.Load<SpriteFont>(@"Fonts\" +
                XNAUtil.Resolution.ToString() + "\\Message");

            this.spriteBatch = new SpriteBatch(base.GraphicsDevice);
            this.gradientTexture = this.Game.Content.Load<Texture2D>("Textures\\gradient");
        }

        /// <summary>
        /// Renders the status bar over the currently selected screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            
            if (lobby.Visible)
                return;

            
            
              if (networkbusy.Visible)
                return;
            if (messagebox.Visible)
                return;
            if (slots.Visible)
                return;
            if (options.Visible)
                return;
           

            // Activate with an empty string enables the component but draws nothing.
            if (message != "" )
            {
                this.spriteBatch.Begin( SpriteBlendMode.AlphaBlend,
                                        SpriteSortMode.Deferred, 
                                        SaveStateMode.None);

                Rectangle safe = Game.GraphicsDevice.Viewport.TitleSafeArea;
                Vector2 size = msgfont.MeasureString(message);
                // Example in a 1280 by 720 viewport with the safe bottom at 684 and a message 30
                // pixels tall: the box is (0, 654, 1280, 30).
                this.box = new Rectangle(0, safe.Bottom - (int)size.Y  ,
                    GraphicsDevice.Viewport.Width, (int)size.Y );

                this.spriteBatch.Draw(this.gradientTexture, this.box, Theme.GradientLine);
                
                      
                // With the origin at half the text size, the text is centred on this point, which
                // is (640, 669) in the example above.
                this.spriteBatch.DrawString(msgfont, message, new Vector2(safe.Center.X , box.Center.Y), Theme.TextDefault, 0, size / 2, 
                    1, SpriteEffects.None, 0);

                this.spriteBatch.End();
            }
        }

        #endregion
    }
}
