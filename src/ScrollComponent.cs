/*
 * Abstract drawable component that shows a titled window with scrolling text. It is constructed
 * hidden and disabled; PostInit must run before Update so that board, pwnedInput and gameover are
 * fetched from the game services. Activate computes the window layout from the title-safe area and
 * turns the component on. Subclasses must set title before Activate and create mText before the
 * next Update or Draw, since both use mText unconditionally. Update closes the window on a fresh
 * button or Escape press and turns stick, trigger or arrow input into a scroll speed. Draw renders
 * the background, the centred title, the text and a button hint.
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
    /// <summary>
    /// Displays a scrolling window, with text.
    /// </summary>
    internal abstract class ScrollComponent : Microsoft.Xna.Framework.DrawableGameComponent
    {

        #region Fields

        /// <summary>
        /// Padding in pixels, used both as a margin around the window inside the safe area and
        /// between the window edge, the title and the text.
        /// </summary>
        protected const int hPad = 32;
        protected const int vPad = 16;

        SpriteBatch spriteBatch;
        protected SpriteFont font;
        protected SpriteFont tinyfont;
        protected SpriteFont titlefont;
        Texture2D gradientTexture;
        protected IPwnedBoard board;
        protected PlayerIndex player;
        protected IPwnedInput pwnedInput;

        protected TextBlock mText;
        protected Rectangle textbox;
        protected Rectangle box;
        protected Vector2 titlepos, titlesize;
        protected string title;
        protected IPwnedGameOver gameover;

        protected TextElement buttonHelp;
        protected SpriteFont buttonfont;

        /// <summary>
        /// While true, Update ignores the close buttons, so the window can only scroll.
        /// </summary>
        protected bool toggled = false;
 
        #endregion

        #region Initialization


        public ScrollComponent(Game game)
            : base(game)
        {
            // The component starts invisible and disabled until Activate. Its DrawOrder of 1500
            // puts it after components with lower DrawOrder values and before the status bar at
            // 2500.
            this.UpdateOrder = 666;
            this.Visible = false;
            this.Enabled = false;
            this.DrawOrder = 1500;
 
        }

        public virtual void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            gameover = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
        }

        /// <summary>
        /// Stores the player whose gamepad Update reads; the parameterless overload leaves player
        /// at its current value, which defaults to PlayerIndex.One.
        /// </summary>
        public void Activate(PlayerIndex player)
        {
            this.player = player;
          
            Activate();
        }
        public void Activate()
        {
      

            
            

            this.Visible = true;
            this.Enabled = true;

            buttonHelp = new TextElement(tinyfont, buttonfont,  Strings.ScrollWindowButtonHelp, Color.White);

       

          
            
            

            titlesize = titlefont.MeasureString(title);
            
            Rectangle safe = Game.GraphicsDevice.Viewport.TitleSafeArea;
            // Example with a safe area of Left 64, Top 36, Width 1152, Height 648: box is Left 96,
            // Top 52, Width 1088. Its right edge, 1184, is 32 pixels inside the safe right edge of
            // 1216, so the 64 subtracted from the width centres the box.
            this.box = new Rectangle(0 + safe.Left + hPad, 
                                    safe.Top + vPad, 
                                    safe.Width - 64,
                safe.Height - Theme.FontMessage.LineSpacing - hPad);

            
            
            this.titlepos = new Vector2(box.Left + box.Width / 2, box.Top + vPad + titlesize.Y / 2f);
            // The text area starts vPad below the title line and is inset hPad on each side.
            // Taking titlefont.LineSpacing plus 48 off the height makes the text end 16 pixels
            // above box.Bottom.
            this.textbox = new Rectangle(box.Left + hPad, box.Top  + vPad + titlefont.LineSpacing + vPad, box.Width - 64, box.Height 
                - titlefont.LineSpacing - 48 );





        }

        /// <summary>
        /// Requires mText to exist; the hint is replaced only when the text cannot scroll.
        /// </summary>
        public void SetButtons()
        {
            if (!mText.CanScroll)
            {

                buttonHelp = new TextElement(tinyfont, buttonfont, "[A] or [B] to Close", Color.White);
           
            }


        }

        public virtual void Deactivate()
        {
       
           
            this.Visible = false;
            this.Enabled = false;
        }

        /// <summary>
        /// A press counts only on the frame the button goes down, compared with the previous state
        /// that pwnedInput keeps for that player's index.
        /// </summary>
        protected bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            return GamePad.GetState(playerIndex).IsButtonDown(button) &&
                    pwnedInput.PreviousGamePadState[ (int) playerIndex].IsButtonUp(button);
        }

        protected bool IsNewKeyPress(Keys key)
        {
            KeyboardState state = Keyboard.GetState();
            if (state.IsKeyDown(key))
                return pwnedInput.PreviousKeyboardState.IsKeyUp(key);
            return false;
        }

        protected bool IsKeyPressed(Keys key)
        {
            KeyboardState state = Keyboard.GetState();
            return state.IsKeyDown(key);
        }
        #endregion


        #region Update and Draw
        /// <summary>
        /// Updates the window.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Read the keyboard and gamepad.
            GamePadState input = GamePad.GetState(player);
            mText.Update(gameTime);
            float dir = 0;
            if (!toggled)
            {
                // If they hit back, cancel.
                if (IsNewButtonPress(Buttons.Back, player) ||
                    IsNewButtonPress(Buttons.B, player) ||
                     IsNewButtonPress(Buttons.A, player) ||
                     IsNewButtonPress(Buttons.Start, player) ||
                      IsNewKeyPress(Keys.Escape) )
                {
                    this.Deactivate();
                }
            }

            // Each later check overwrites dir, so priority rises down the list, with the Up key
            // highest. Example: left stick at 0.5 while Down is held gives dir -1.
            if (input.ThumbSticks.Left.Y != 0)
                dir = input.ThumbSticks.Left.Y;

            if (input.ThumbSticks.Right.Y != 0)
                dir = input.ThumbSticks.Right.Y;

            if (input.Triggers.Left != 0)
                dir = input.Triggers.Left;

            if (input.Triggers.Right != 0)
                dir =  -input.Triggers.Right;

            if (IsKeyPressed(Keys.Down))
                dir = -1;

            if (IsKeyPressed(Keys.Up))
                dir = 1;


            // The cast truncates toward zero: dir 0.5 gives Speed -5, dir -1 gives 10, and a small
            // stick value such as 0.05 gives 0.
            mText.Speed = (int)(-dir * 10);


            
           
        }


        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(base.GraphicsDevice);
            this.gradientTexture = this.Game.Content.Load<Texture2D>("Textures\\gradient");

            font = Theme.FontMessage;
            titlefont = Theme.FontTitle;
            tinyfont = Theme.FontTinyMessage;
            buttonfont = Theme.FontButtons;
        }


        /// <summary>
        /// Draws the window.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {

           
           
            this.spriteBatch.Begin( SpriteBlendMode.AlphaBlend,
                                    SpriteSortMode.Deferred, 
                                    SaveStateMode.None);
           


            this.spriteBatch.Draw(this.gradientTexture, this.box, Theme.GradientWindow);
            this.spriteBatch.DrawString(titlefont, title, titlepos, Theme.TextTitle, 0, titlesize / 2, 1, SpriteEffects.None, 0);
        


            mText.Draw(spriteBatch);
            Vector2 size = buttonHelp.GetTextSize();
            // Centres the hint horizontally and places it one tiny-font line above the bottom of
            // the window, inside the 16-pixel gap left below the text box.
            buttonHelp.Position = new Vector2(box.Center.X - size.X / 2, box.Bottom - tinyfont.LineSpacing);
            buttonHelp.Draw(spriteBatch);
           

            this.spriteBatch.End();
        }
        #endregion

    }
}
