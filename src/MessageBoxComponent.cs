/*
 * A modal message overlay drawn over the other components. It reads the A/B buttons of one
 * player's gamepad, or Enter/Escape, and reports the choice through Accepted or Cancelled
 * callbacks. The Activate overloads set the mode. Plain OK boxes ignore cancel. Yes/No boxes
 * accept both keys. A timed box counts down and cancels itself on expiry. A press is passed to the
 * input service before the callback runs, and the box closes itself before calling the handler.
 * That lets the handler open the box again safely.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
    class MessageBoxComponent : DrawableGameComponent, IPwnedMessageBox
    {
        SpriteBatch spriteBatch;
        SpriteFont font;
        /// <summary>
        /// Zero means no countdown is running. Otherwise it holds the total game time in seconds at
        /// which the box expires.
        /// </summary>
        double msgEndTime = 0;
        int startTimeout = 0;
        string message;
        Texture2D gradientTexture;
        /// <summary>
        /// Set by the timed Activate. The end time is computed on the next Update, because GameTime
        /// is not available until then.
        /// </summary>
        bool startTimer = false;
        event EventHandler<EventArgs> _accepted;
        /// <summary>
        /// Every Activate overload assigns the backing field directly. A handler added through this
        /// event lasts only until the next Activate.
        /// </summary>
        public event EventHandler<EventArgs> Accepted
        {
            add { _accepted += value; }
            remove { _accepted -= value; }
        }

        event EventHandler<EventArgs> _cancelled;
        public event EventHandler<EventArgs> Cancelled
        {
            add { _cancelled += value; }
            remove { _cancelled -= value; }
        }

        IPwnedInput pwnedInput;
        /// <summary>
        /// True for OK-only boxes. B and Escape are then ignored and the button line shows only
        /// "[A] Ok".
        /// </summary>
        bool nocancel = false;
        PlayerIndex playerIndex;

        /// <summary>
        /// These starting values are used at low resolution. Draw raises them for medium and high
        /// resolutions.
        /// </summary>
        int hPad = 32;
        int vPad = 16;

        TextElement textelement;
        SpriteFont buttonfont;
        /// <summary>
        /// When false, Draw leaves out the button line and shrinks the background to fit.
        /// </summary>
        bool buttons = false;

        public MessageBoxComponent(Game game)
            : base(game)
        {
            Visible = false;
            Enabled = false;
            // A higher DrawOrder draws later in XNA, so the box paints over components that have
            // lower values.
            DrawOrder = 1990;
            game.Services.AddService(typeof(IPwnedMessageBox), this);
        }

        public void PostInit()
        {
            pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
        }

        /// <summary>
        /// Resets the timer sentinel and the cancel mode. It leaves the buttons flag and the
        /// handlers in place, and the next Activate overwrites them.
        /// </summary>
        public void Deactivate()
        {
            nocancel = false;
            msgEndTime = 0;
            Visible = false;
            Enabled = false;
        }

        /// <summary>
        /// A timed box. The seconds count from the first Update after this call. Expiry and B both
        /// raise e as the cancel callback. Accepted is cleared, so pressing A just closes the box.
        /// </summary>
        public void Activate(PlayerIndex player, string message, int timeout, EventHandler<EventArgs> e)
        {
            playerIndex = player;
            startTimer = true;
            buttons = true;
            startTimeout = timeout;
            DoActivate(message);
            _cancelled = e;
            _accepted = null;
        }

        /// <summary>
        /// A box that can be cancelled, with separate handlers and a choice about showing the
        /// button line. nocancel is not set here, so it keeps the value that Deactivate last reset.
        /// </summary>
        public void Activate(PlayerIndex player, string message, EventHandler<EventArgs> accepted, EventHandler<EventArgs> cancelled, bool buttons)
        {
            this.buttons = buttons;
            playerIndex = player;
            _cancelled = cancelled;
            _accepted = accepted;
            DoActivate(message);
        }

        public void Activate(PlayerIndex player, string message, EventHandler<EventArgs> accepted, EventHandler<EventArgs> cancelled)
        {
            playerIndex = player;
            buttons = true;
            _cancelled = cancelled;
            _accepted = accepted;
            DoActivate(message);
        }

        /// <summary>
        /// OK-only. The same handler goes to both callbacks, so closing the box always calls e.
        /// </summary>
        public void Activate(PlayerIndex player, string message, EventHandler<EventArgs> e)
        {
            playerIndex = player;
            buttons = true;
            nocancel = true;
            _cancelled = e;
            _accepted = e;
            DoActivate(message);
        }

        private void DoActivate(string message)
        {
            this.message = message;
            Enabled = true;
            Visible = true;
        }

        /// <summary>
        /// OK-only with no callbacks at all. Accepting just closes the box.
        /// </summary>
        public void Activate(PlayerIndex player, string message)
        {
            playerIndex = player;
            buttons = true;
            nocancel = true;
            _cancelled = null;
            _accepted = null;
            DoActivate(message);
        }

        /// <summary>
        /// Deactivate runs first, so a handler that calls Activate again is not undone straight
        /// after.
        /// </summary>
        protected void AcceptSelected()
        {
            Deactivate();
            if (_accepted != null)
                _accepted(this, new EventArgs());
        }

        protected void CancelSelected()
        {
            Deactivate();
            if (_cancelled != null)
                _cancelled(this, new EventArgs());
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            gradientTexture = Game.Content.Load<Texture2D>("Textures\\gradient");
            font = Theme.FontMessage;
            buttonfont = Theme.FontButtons;
            textelement = new TextElement(font, buttonfont, "[A] or [B]   Close", Theme.TextTitle);
        }

        /// <summary>
        /// A press counts only when the button is down now and was up in the input service's
        /// previous state. Holding the button does not fire again each frame.
        /// </summary>
        private bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            return GamePad.GetState(playerIndex).IsButtonDown(button) &&
                pwnedInput.PreviousGamePadState[(int)playerIndex].IsButtonUp(button);
        }

        private bool IsNewKeyPress(Keys key)
        {
            KeyboardState ks = Keyboard.GetState();
            if (ks.IsKeyDown(key))
                return pwnedInput.PreviousKeyboardState.IsKeyUp(key);
            return false;
        }

        public override void Update(GameTime gameTime)
        {
            GamePadState gamestate = GamePad.GetState(playerIndex);

            // Accept is read only while no countdown is running. Once a timed box's end time is
            // set, A is ignored and only B or expiry can close it.
            if (msgEndTime == 0)
            {
                if (IsNewButtonPress(Buttons.A, playerIndex) || IsNewKeyPress(Keys.Enter))
                {
                    // The current pad and keyboard state go to the input service before the
                    // callback. The handler then sees state that already includes this press.
                    pwnedInput.SetState(playerIndex, gamestate);
                    pwnedInput.SetKeyboardState(Keyboard.GetState());
                    AcceptSelected();
                }
            }

            if (!nocancel)
            {
                if (IsNewButtonPress(Buttons.B, playerIndex) || IsNewKeyPress(Keys.Escape))
                {
                    pwnedInput.SetState(playerIndex, gamestate);
                    pwnedInput.SetKeyboardState(Keyboard.GetState());
                    CancelSelected();
                }
            }

            // On the first Update after a timed Activate, the end time is fixed. For example, with
            // 30 seconds requested at game time 100.0, the box expires on the first frame past
            // 130.0.
            if (startTimer)
            {
                startTimer = false;
                msgEndTime = gameTime.TotalGameTime.TotalSeconds + startTimeout;
            }

            if (msgEndTime != 0)
            {
                // On expiry the box closes and raises the cancel event, as a timed box promises.
                if (msgEndTime < gameTime.TotalGameTime.TotalSeconds)
                {
                    msgEndTime = 0;
                    CancelSelected();
                }
            }

        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                vPad = 30;
                hPad = 40;
            }else if (XNAUtil.Resolution == ResolutionEnum.High)
            {
                vPad = 40;
                hPad = 70;
            }

            Vector2 textSize = font.MeasureString(message);
            Rectangle rect = viewport.TitleSafeArea;
            // The text box is the title-safe width less four horizontal pads, at half its height.
            // A 1000-pixel safe area with hPad 32 wraps the text at 872 pixels.
            textelement.Size = new Vector2(rect.Width - (hPad * 4), rect.Height / 2);
            textelement.Text = message;
            textSize = textelement.GetTextSize();
            // The text is centred in the viewport and then moved down by two vertical pads. The
            // background below starts at the centred position. For example, 100-pixel-high text in
            // a 720-pixel viewport with vPad 16 starts at 342, and the background top is at 310.
            Vector2 topLeftOrigin = (viewportSize - textSize) / 2;
            topLeftOrigin.Y += vPad * 2;
            textelement.Position = topLeftOrigin;

            Rectangle background;
            // With buttons, the background grows by one more pad and a line of spacing to fit the
            // button row under the text.
            if (buttons)
                background = new Rectangle((int)topLeftOrigin.X - hPad, (int)topLeftOrigin.Y - (vPad * 2),
                    (int)textSize.X + hPad * 2, (int)textSize.Y + vPad * 3 + font.LineSpacing);
            else
                background = new Rectangle((int)topLeftOrigin.X - hPad, (int)topLeftOrigin.Y - (vPad * 2),
                    (int)textSize.X + hPad * 2, (int)textSize.Y + vPad * 2);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            spriteBatch.Draw(gradientTexture, background, Theme.GradientDialog);
            textelement.Draw(spriteBatch);

            // The same text element is reused for the button line. Its Text and Position are
            // changed after the message has been drawn, and Draw sets them back again on the next
            // frame.
            if (buttons)
            {
                if (nocancel)
                {
                    textelement.Text = "[A] Ok";
                    Vector2 buttonSize = textelement.GetTextSize();
                    Vector2 buttonLocation = new Vector2(viewport.Width / 2 - buttonSize.X / 2, topLeftOrigin.Y + textSize.Y + buttonSize.Y / 2);
                    textelement.Position = buttonLocation;
                    textelement.Draw(spriteBatch);
                }
                else
                {
                    if (msgEndTime != 0)
                    {
                        // The cast truncates, so 4.9 seconds left shows as 4. The count turns red
                        // once fewer than 5 whole seconds remain.
                        int secondsLeft = (int)(msgEndTime - gameTime.TotalGameTime.TotalSeconds);
                        Color cancelColor = Theme.TextDefault;
                        if (secondsLeft < 5)
                            cancelColor = Color.Red;
                        textelement.Text = "[B] Cancel";
                        Vector2 buttonSize = textelement.GetTextSize();
                        Vector2 buttonLocation = new Vector2(viewport.Width / 2 - buttonSize.X / 2, topLeftOrigin.Y + textSize.Y + buttonSize.Y / 2);
                        spriteBatch.DrawString(font, string.Format(Strings.Xseconds, secondsLeft),
                            new Vector2((int)topLeftOrigin.X, (int)buttonLocation.Y - buttonSize.Y / 2), cancelColor);
                        textelement.Position = buttonLocation;
                        textelement.Draw(spriteBatch);
                    }
                    else
                    {
                        textelement.Text = "[A] Yes   [B] No";
                        Vector2 buttonSize = textelement.GetTextSize();
                        Vector2 buttonLocation = new Vector2(viewport.Width / 2 - buttonSize.X / 2, topLeftOrigin.Y + textSize.Y + buttonSize.Y / 2);
                        textelement.Position = buttonLocation;
                        textelement.Draw(spriteBatch);
                    }
                }
            }
            spriteBatch.End();
        }
    }
}
