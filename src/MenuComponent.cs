/*
 * Drives a scrollable, themed menu screen that subclasses fill with IMenuEntry items and respond
 * to through OnCancel and the entry callbacks. Update polls keyboard, mouse and up to four
 * gamepads, moves the selected index y and the first visible row z, and dispatches select, action
 * and cancel to the entry at y. Draw lays the rows out from menuRect, draws scroll arrows when
 * rows are hidden, and also selects or scrolls by mouse hover. PostInit must run before Update or
 * Activate, because it fetches the shared services that both use, and Activate must run before the
 * component is enabled and drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Pwned;

namespace Pwned
{
    abstract class MenuComponent : DrawableGameComponent
    {
        /***** Private *****/
        private List<IMenuEntry> menuEntries = new List<IMenuEntry>();
        /// <summary>
        /// Number of rows visible at once; the constructor raises it to 8 or 9 for medium or high
        /// resolution.
        /// </summary>
        private int maxSize = 7;
        private IPwnedInput pwnedInput;
        /// <summary>
        /// Total game milliseconds of the last hover-driven scroll, used in Draw to limit arrow
        /// scrolling to one step per 500 ms.
        /// </summary>
        private double scrollTime;
        /// <summary>
        /// Per-gamepad thumbstick repeat accumulator in milliseconds, indexed by PlayerIndex 0 to
        /// 3.
        /// </summary>
        private double[] menuTime = new double[4];

        /***** Protected *****/
        protected SpriteBatch spriteBatch;
        /// <summary>
        /// Index of the selected entry.
        /// </summary>
        protected int y;
        /// <summary>
        /// Index of the first visible entry; rows z to z + maxSize - 1 are drawn, and MenuUp and
        /// MenuDown keep y inside that window.
        /// </summary>
        protected int z;
        protected string menuTitle;
        /// <summary>
        /// An empty string means no message bar is drawn.
        /// </summary>
        protected string menuMessage = "";

        protected IPwnedCursor cursor;
        private IPwnedMessageBox messageBox;
        protected IPwnedStats stats;
        private IPwnedHistory history;
        private IPwnedError error;
        private IPwnedBoard board;
        protected Rectangle menuRect = new Rectangle();

        protected Texture2D gradientTexture;
        private IPwnedSound sound;
        private IPwnedHelp help;
        private Texture2D backgroundTexture;

        /// <summary>
        /// Total game seconds at which the background fade-in began; 0 means no fade is running.
        /// </summary>
        protected double fadeStart = 0;
        /// <summary>
        /// Set by Update and Fade(GameTime); Fade() reads it, so one of those must have run first.
        /// </summary>
        protected GameTime lastGameTime;

        public PlayerIndex playerIndex;
        protected abstract void OnCancel();

        /// <summary>
        /// Runs Setup, so every menu starts hidden and disabled until Activate.
        /// </summary>
        public MenuComponent(Game game) : base(game)
        {
            // Fixed update and draw orders place this component relative to the game's other
            // components.
            this.UpdateOrder = 777;
            if(XNAUtil.Resolution == ResolutionEnum.High)
            {
                maxSize = 9;
            }
            else if(XNAUtil.Resolution == ResolutionEnum.Med)
            {
                maxSize = 8;
            }
            Setup();
        }
        protected void Setup()
        {
            this.DrawOrder = 800;

            this.Visible = false;
            this.Enabled = false;
        }

        /// <summary>
        /// Moves the on-screen cursor to the mouse only when the mouse has actually moved, so
        /// keyboard or pad positioning is not overwritten by a resting mouse. A left click counts
        /// only on the released-to-pressed edge and selects for the main controller.
        /// </summary>
        private void UpdateMouse()
        {
            MouseState mouseState = Mouse.GetState();
            // hover
            if(mouseState.X != pwnedInput.PreviousMouseState.X || mouseState.Y != pwnedInput.PreviousMouseState.Y)
            {
                cursor.CursorPos = new Vector2(mouseState.X, mouseState.Y);
            }
            // click
            if (mouseState.LeftButton == ButtonState.Pressed && pwnedInput.PreviousMouseState.LeftButton == ButtonState.Released)
            {
                // Records the current mouse state in pwnedInput before the entry's handler runs.
                pwnedInput.SetMouseState(mouseState);
                MenuSelect((PlayerIndex)Pwned.MainController, false);
            }
        }
        /// <summary>
        /// Returns the given index if a non-guest gamer is signed in on it, otherwise falls back to
        /// Pwned.MainController. For example, a guest on Two yields MainController.
        /// </summary>
        protected PlayerIndex ValidPlayerIndex(PlayerIndex playerIndex)
        {
            PlayerIndex retVal = playerIndex;
            int signedInIndex = -1;
            for (var i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex && !Gamer.SignedInGamers[i].IsGuest)
                {
                    signedInIndex = i;
                }
            }
            if (signedInIndex < 0)
            {
                retVal = (PlayerIndex)Pwned.MainController;
            }
            return retVal;
        }

        /// <summary>
        /// Restarts the background fade-in from the last seen game time and shows the board behind
        /// it; Draw hides the board again once the fade completes.
        /// </summary>
        public void Fade()
        {
            fadeStart = lastGameTime.TotalGameTime.TotalSeconds;
            board.Visible = true;
        }
        /// <summary>
        /// Starts the fade from an explicit time and stores that time; unlike Fade() it leaves the
        /// board's visibility alone.
        /// </summary>
        public void Fade(GameTime gameTime)
        {
            this.lastGameTime = gameTime;
            this.fadeStart = this.lastGameTime.TotalGameTime.TotalSeconds;
        }

        /// <summary>
        /// Up and Down move the selection, Enter selects, X selects with back set to true, and
        /// Escape cancels, all as the main controller.
        /// </summary>
        private void UpdateKeyboard()
        {
            if (IsNewKeyPress(Keys.Up))
            {
                MenuUp();
            }
            if (IsNewKeyPress(Keys.Down))
            {
                MenuDown();

            }
            if (IsNewKeyPress(Keys.Enter))
            {
                pwnedInput.SetKeyboardState(Keyboard.GetState()); 
                MenuSelect((PlayerIndex)Pwned.MainController, false);
            }
            if (IsNewKeyPress(Keys.X))
            {
                pwnedInput.SetKeyboardState(Keyboard.GetState());
                MenuSelect((PlayerIndex)Pwned.MainController, true);
            }

            if (IsNewKeyPress(Keys.Escape))
            {
                pwnedInput.SetKeyboardState(Keyboard.GetState());
                MenuCancel();
            }
        }

        /// <summary>
        /// When true, Update reads only the gamepad matching playerIndex; Deactivate clears it.
        /// </summary>
        public Boolean IgnoreOtherPlayers { get; set; }

        public override void Update(GameTime gameTime)
        {
            // Stored before the overlay checks so Fade() has a current time even while another
            // overlay blocks input.
            this.lastGameTime = gameTime;
            // While any shared overlay is visible the menu ignores all input.
            if (this.messageBox.Visible) return;
            if (this.stats.Visible) return;
            if (this.error.Visible) return;
            if (this.help.Visible) return;
            if (this.history.Visible) return;

            UpdateKeyboard();
            UpdateMouse();

            // Each of the four pads is polled in turn, so two players pressing in the same frame
            // can each move or select.
            for (int i = 0; i < 4; i++)
            {
                // Read the gamepad.
                PlayerIndex playerIndex = (PlayerIndex)i;
                if (this.IgnoreOtherPlayers && this.playerIndex != playerIndex)
                    continue; // Ignore all other players, if desired.
                GamePadState gamePadState = GamePad.GetState(playerIndex);

                float tilt;
                int actionType;

                // Raising to the power 1 leaves the absolute stick deflection unchanged, giving
                // tilt in 0 to 1.
                tilt = (float)Math.Pow(Math.Abs(gamePadState.ThumbSticks.Left.Y), 1);
                actionType = 0;

                // Stick pushed down past the 0.1 dead zone moves the selection down; pushed up
                // past it moves it up.
                if (gamePadState.ThumbSticks.Left.Y < -.1f)
                {
                    actionType = 1;
                }
                else if (gamePadState.ThumbSticks.Left.Y > .1f)
                {
                    actionType = 2;
                }

                float maxDelay = 150f;
                if (actionType == 1)
                {
                    // Time accrues scaled by how far the stick is pushed. At full tilt (tilt =
                    // 1) a step fires about every 150 ms; at 0.5 tilt it fires about every 300 ms.
                    menuTime[i] += gameTime.ElapsedGameTime.TotalMilliseconds * tilt;
                    if (menuTime[i] > maxDelay)
                    {
                        menuTime[i] = 0;
                        MenuDown();
                    }
                }
                else if (actionType == 2)
                {
                    menuTime[i] += gameTime.ElapsedGameTime.TotalMilliseconds * tilt;
                    if (menuTime[i] > maxDelay)
                    {
                        MenuUp();
                        menuTime[i] = 0;
                    }
                }
                else
                {
                    // Parking the accumulator far above maxDelay makes the first push after the
                    // stick returns to neutral fire on its first frame, then repeat at the
                    // tilt-scaled rate.
                    menuTime[i] = 3000;
                }

                if (IsNewButtonPress(Buttons.DPadUp, playerIndex))
                {
                    MenuUp();
                }
                if (IsNewButtonPress(Buttons.DPadDown, playerIndex))
                {
                    MenuDown();
                }

                // Y triggers the entry's secondary action, X selects with back set to true, A
                // selects normally, and B, Back or Start cancel; each stores the pad state in
                // pwnedInput first.
                if (IsNewButtonPress(Buttons.Y, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamePadState);
                    MenuAction(playerIndex, new EventArgs());
                }

                if (IsNewButtonPress(Buttons.X, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamePadState);
                    MenuSelect(playerIndex, true);
                }
                if (IsNewButtonPress(Buttons.A, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamePadState);
                    MenuSelect(playerIndex, false);
                }

                if (IsNewButtonPress(Buttons.B, playerIndex) || IsNewButtonPress(Buttons.Back, playerIndex) || IsNewButtonPress(Buttons.Start, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamePadState);
                    MenuCancel();
                }

            }
        }

        /// <summary>
        /// True only on the frame the key goes down, comparing the live keyboard with the previous
        /// state held by pwnedInput.
        /// </summary>
        private bool IsNewKeyPress(Keys key)
        {
            KeyboardState currentKeyboardState = Keyboard.GetState();
            return currentKeyboardState.IsKeyDown(key) &&
                   pwnedInput.PreviousKeyboardState.IsKeyUp(key);
        }
        /// <summary>
        /// Same edge test for a pad button, using pwnedInput's per-player previous pad state.
        /// </summary>
        private bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            return (GamePad.GetState(playerIndex).IsButtonDown(button) &&
                    pwnedInput.PreviousGamePadState[(int)playerIndex].IsButtonUp(button));
        }
        /// <summary>
        /// Looks up every shared service from Game.Services; until this runs the service fields are
        /// null and Update, Activate and the menu actions cannot be used.
        /// </summary>
        public virtual void PostInit()
        {
            this.pwnedInput = (IPwnedInput)this.Game.Services.GetService(typeof(IPwnedInput));

            this.cursor = (IPwnedCursor)this.Game.Services.GetService(typeof(IPwnedCursor));

            this.messageBox = (IPwnedMessageBox)this.Game.Services.GetService(typeof(IPwnedMessageBox));

            this.sound = (IPwnedSound)this.Game.Services.GetService(typeof(IPwnedSound));

            this.stats = (IPwnedStats)this.Game.Services.GetService(typeof(IPwnedStats));

            this.error = (IPwnedError)this.Game.Services.GetService(typeof(IPwnedError));

            this.help = (IPwnedHelp)this.Game.Services.GetService(typeof(IPwnedHelp));

            this.history = (IPwnedHistory)this.Game.Services.GetService(typeof(IPwnedHistory));

            this.board = (IPwnedBoard)this.Game.Services.GetService(typeof(IPwnedBoard));
        }

        /// <summary>
        /// Unlike ValidPlayerIndex, guests count here; true if any signed-in gamer holds the index.
        /// </summary>
        protected Boolean IsSignedIn(PlayerIndex playerIndex)
        {
            int i = -1;
            for (var ind = 0; ind < Gamer.SignedInGamers.Count; ind++)
            {
                if (Gamer.SignedInGamers[ind].PlayerIndex == playerIndex)
                {
                    i = ind;
                }
            }
            if (i > -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects entry i and makes it the first visible row, then moves the cursor and runs the
        /// selection hook.
        /// </summary>
        protected void SetNewSelection(int i)
        {
            y = i;
            z = i;
            SetCursorPosition();
            NewItemSelected();
        }

        /// <summary>
        /// Enables and shows the menu, computes menuRect from the title-safe area, and places the
        /// cursor on the current selection.
        /// </summary>
        public void Activate()
        {
            this.Enabled = true;
            this.Visible = true;

            this.cursor.Revolve();
            Vector2 size = Theme.FontMenu.MeasureString("This is an average menu item");

            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            // Left edge sits a tenth of the safe width in from the left, and the block of maxSize
            // rows is centred vertically. For example, a centre of 360, a spacing of 40 and 7 rows
            // give a top of 360 - 140 = 220.
            this.menuRect = new Rectangle(titleSafeArea.Left + titleSafeArea.Width / 10, titleSafeArea.Center.Y - Theme.FontMenu.LineSpacing * maxSize / 2, 100, (int)size.Y * maxSize);
            // A selection left over from a larger entry list is reset to the top.
            if (y > this.menuEntries.Count - 1)
            {
                y = 0;
                z = 0;
            }
            // Have to set this position after you set titleSafeArea above or it will be wrong
            SetCursorPosition();

            this.NewItemSelected();
        }

        /// <summary>
        /// Hides and disables the menu and clears IgnoreOtherPlayers, so the next activation
        /// listens to all pads unless told otherwise.
        /// </summary>
        public void Deactivate()
        {
            this.cursor.RevolveB();
            this.Enabled = false;
            this.Visible = false;
            this.IgnoreOtherPlayers = false;
        }
        
        protected int SelectedId
        {
            get
            {
                return this.y;
            }
        }
        /// <summary>
        /// Cancel is ignored while disabled or while a message box is shown; otherwise the subclass
        /// decides what cancelling means.
        /// </summary>
        private void MenuCancel()
        {
            if (this.Enabled && !this.messageBox.Visible)
            {
                // Raise the cancelled event.
                OnCancel();
            }
        }
        /// <summary>
        /// Plays the select cue and hands the selected entry the acting player and whether this is
        /// a back-style selection. It checks only the message box, not Enabled.
        /// </summary>
        protected void MenuSelect(PlayerIndex playerIndex, Boolean back)
        {
            if (!this.messageBox.Visible)
            {
                this.sound.SoundBank.PlayCue("menu_select");
                this.menuEntries[this.y].OnSelectEntry(playerIndex, back);
            }
        }
        protected void MenuAction(object sender, EventArgs e)
        {
            if (this.Enabled && !this.messageBox.Visible)
            {
                this.menuEntries[this.y].OnActionEntry();
            }
        }
        /// <summary>
        /// Wraps from the last entry to the first, resetting the window. Otherwise, when y moves
        /// past the bottom of the window, the window shifts down by one. For example, with maxSize
        /// 7, z 0 and y going to 7: 7 + 1 - 0 = 8 &gt; 7, so z becomes 1.
        /// </summary>
        private void MenuDown()
        {
            if (this.messageBox.Visible) return;
            if (this.Enabled)
            {
                // When disabled, y is left unchanged but the wrap and window checks still run and
                // the cursor is still repositioned.
                y++;
            }
            if (y > this.menuEntries.Count - 1)
            {
                y = 0;
                z = 0;
            }
            if (y + 1 - z > maxSize)
            {
                z = z + 1;
            }
            SetCursorPosition();
            this.NewItemSelected();
        }
        /// <summary>
        /// Hook called whenever the selection changes; the base version spins the cursor, and
        /// overrides should keep that if they want the same feedback.
        /// </summary>
        protected virtual void NewItemSelected()
        {
            this.cursor.Spin();
        }
        /// <summary>
        /// Wraps from the first entry to the last, showing the final maxSize rows. For example, 10
        /// entries and maxSize 7 give y 9 and z 3. With fewer entries than maxSize, z goes negative
        /// and is clamped to 0 below.
        /// </summary>
        private void MenuUp()
        {
            if (this.messageBox.Visible) return;
            if (this.Enabled)
            {
                y--;
            }
            if (y < 0)
            {
                y = this.menuEntries.Count - 1;
                z = this.menuEntries.Count - maxSize;
            }

            // y + 1 - z < 1 means y has moved above the first visible row, so the window scrolls
            // up by one.
            if (y + 1 - z < 1)
            {
                z--;
            }
            if (z < 0) { z = 0; }
            SetCursorPosition();
            this.NewItemSelected();
        }
        /// <summary>
        /// Row k of the window sits at menuRect.Top + (k + 1) * LineSpacing, matching Draw, which
        /// skips one line before the first row. The system mouse is moved to the cursor and that
        /// state is recorded in pwnedInput.
        /// </summary>
        protected void SetCursorPosition()
        {
            this.cursor.CursorPos = new Vector2(menuRect.Left + 50, menuRect.Top + (y - z + 1) * Theme.FontMenu.LineSpacing);
            Mouse.SetPosition((int)this.cursor.CursorPos.X, (int)this.cursor.CursorPos.Y);
            this.pwnedInput.SetMouseState(Mouse.GetState());
        }

        protected IList<IMenuEntry> MenuEntries
        {
            get
            {
                return this.menuEntries;
            }
        }
        /***** Overrides *****/
        protected override void LoadContent()
        {
            ContentManager content = this.Game.Content;
            spriteBatch = new SpriteBatch(this.GraphicsDevice);

            gradientTexture = content.Load<Texture2D>("Textures\\gradient");

            // Picks the background matching the display aspect ratio.
            if (XNAUtil.AspectRatio == AspectRatioEnum.Standard)
            {
                backgroundTexture = content.Load<Texture2D>("Textures\\standard_background");
            }
            else
            {
                backgroundTexture = content.Load<Texture2D>("Textures\\wide_background");
            }
        }
        /// <summary>
        /// Draws the background with its fade, the scroll arrows, the visible rows, the title and
        /// the optional message bar, all in one AlphaBlend batch. It also changes y and z through
        /// mouse hover.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            string text = "^";
            Vector2 size = Theme.FontMenu.MeasureString(text);
            
            Viewport viewport = this.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            // Recomputed each frame from the safe area, 10 pixels lower than in Activate and sized
            // from the arrow glyph's height.
            this.menuRect = new Rectangle(titleSafeArea.Left + titleSafeArea.Width / 10, titleSafeArea.Center.Y - Theme.FontMenu.LineSpacing * maxSize / 2 + 10, 100, (int)size.Y * maxSize);

            Vector2 titleSize = Theme.FontTitle.MeasureString(this.menuTitle);

            Vector2 titlePosition = new Vector2(titleSafeArea.Left + titleSafeArea.Width / 2 - titleSize.X / 2, titleSafeArea.Top + 10);
            Rectangle menuChange = Rectangle.Union(new Rectangle((int)titlePosition.X, (int)titlePosition.Y, (int)titleSize.X, (int)titleSize.Y), menuRect);
            menuChange.Height = menuChange.Height + Theme.FontMenu.LineSpacing;
            menuChange.Width = this.Game.GraphicsDevice.Viewport.Width;
            menuChange.X = 0;
            menuChange.Y = menuChange.Y - Theme.FontMenu.LineSpacing/8;

            Rectangle newBackgroundRect = new Rectangle(0, 0, this.GraphicsDevice.Viewport.Width, this.GraphicsDevice.Viewport.Height);
            float power;
            // Background alpha rises linearly over 15 seconds; for example, 7.5 s after Fade it is
            // 0.5. Past 15 s the board is hidden and the fade ends.
            if (this.fadeStart > 0)
            {
                double d = gameTime.TotalGameTime.TotalSeconds - this.fadeStart;
                power = (float)d;
                power = power / 15;
                if (d > 15)
                {
                    this.board.Visible = false;
                    power = 1;
                    this.fadeStart = 0;
                }
            }
            else
            {
                power = 1;
            }
            
            

            this.spriteBatch.Draw(this.backgroundTexture, newBackgroundRect, null, new Microsoft.Xna.Framework.Graphics.Color(1f, 1f, 1f, power));

            MouseState mouseState = Mouse.GetState();

            // Draw each menu entry in turn.
            Vector2 position = new Vector2(menuRect.Left, menuRect.Top);
            int visibleEnd = this.menuEntries.Count;
            // More entries lie below the window, so only maxSize rows are drawn and a down arrow
            // is shown.
            if (this.menuEntries.Count > z + maxSize)
            {
                visibleEnd = z + maxSize;

                Microsoft.Xna.Framework.Graphics.Color tColor = Theme.TextDefault;
                // Hover strip for the down arrow, one line below the last visible row, spanning
                // the full screen width.
                Rectangle downRect = new Rectangle(0, menuRect.Top + Theme.FontMenu.LineSpacing * (maxSize+1) - (int)(size.Y / 3), XNAUtil.ResolutionX, Theme.FontMenu.LineSpacing);

                if(downRect.Contains(mouseState.X, mouseState.Y))
                {
                    // Hovering scrolls at most once every 500 ms rather than every frame.
                    if (scrollTime < gameTime.TotalGameTime.TotalMilliseconds - 500)
                    {
                        scrollTime = gameTime.TotalGameTime.TotalMilliseconds;
                        this.MenuDown();
                    }
                    tColor = Theme.TextHighlight;
                }
                // The down arrow is the same glyph rotated by pi about its centre.
                this.spriteBatch.DrawString(Theme.FontMenu, text, new Vector2(menuRect.Left + size.X / 2 + 50, downRect.Top), tColor, (float)Math.PI, size / 2, 1, SpriteEffects.None, 0f);
                    
            }
            // Entries are hidden above the window, so an up arrow is drawn in the line above the
            // first row.
            if (this.z > 0)
            {
                Microsoft.Xna.Framework.Graphics.Color c = Theme.TextDefault;
                Rectangle upRect = new Rectangle(0, menuRect.Top, XNAUtil.ResolutionX, Theme.FontMenu.LineSpacing);
                if(upRect.Contains(mouseState.X, mouseState.Y))
                {
                    if (scrollTime < gameTime.TotalGameTime.TotalMilliseconds - 500)
                    {
                        scrollTime = gameTime.TotalGameTime.TotalMilliseconds;
                        this.MenuUp();
                    }
                    c = Theme.TextHighlight;
                }
                this.spriteBatch.DrawString(Theme.FontMenu, text, new Vector2(menuRect.Left + size.X / 2 + 50, upRect.Top + size.Y / 2), c, 0, size / 2, 1, SpriteEffects.None, 0f);
            }

            // The first row is drawn one line below menuRect.Top, leaving that line for the up
            // arrow.
            position.Y = position.Y + Theme.FontMenu.LineSpacing;
            bool hoverSelected = false;
            for (int i = z; i < visibleEnd; i++)
            {
                IMenuEntry menuEntry = this.menuEntries[i];

                string text1 = "";
                if(menuEntry.Text != null)
                {
                    text1 = menuEntry.Text;
                }

                Vector2 size1 = Theme.FontMenu.MeasureString(text1);

                Rectangle newMenuRect = new Rectangle(0, (int)position.Y - Theme.FontMenu.LineSpacing/2, XNAUtil.ResolutionX, Theme.FontMenu.LineSpacing);

                // Hovering over a row selects it, at most once per frame (hoverSelected), and only
                // when the selection actually changes. This keeps NewItemSelected from firing
                // every frame while the mouse rests on a row.
                if (newMenuRect.Contains(mouseState.X, mouseState.Y) && !hoverSelected && y != i && !this.messageBox.Visible)
                {
                    y = i;
                    hoverSelected = true;
                    this.NewItemSelected();
                }
                    // Read after the hover check, so a row selected by hover is highlighted in the
                    // same frame.
                    bool isSelected = i == this.y;
                    this.DrawMenuEntry(menuEntry, position, isSelected, gameTime);
                    position.Y = position.Y + Theme.FontMenu.LineSpacing;
            }

            this.spriteBatch.DrawString(Theme.FontTitle, this.menuTitle, titlePosition, Theme.TextTitle, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);

            // The message is centred over a gradient strip along the bottom of the title-safe
            // area.
            if(this.menuMessage != "")
            {

                Vector2 menuMessageSize = Theme.FontMessage.MeasureString(this.menuMessage);

                Rectangle menuMessageRect = new Rectangle(0, titleSafeArea.Bottom - (int)menuMessageSize.Y, this.GraphicsDevice.Viewport.Width, (int)menuMessageSize.Y);
                spriteBatch.Draw(this.gradientTexture, menuMessageRect, Theme.GradientLine);
                this.spriteBatch.DrawString(Theme.FontMessage, this.menuMessage, new Vector2(titleSafeArea.Center.X, menuMessageRect.Center.Y), Theme.TextDefault, 0f, menuMessageSize / 2, 1f, SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }
        /// <summary>
        /// Virtual so subclasses can draw rows differently; the origin is the left edge at vertical
        /// centre, so position.Y is the row's middle line.
        /// </summary>
        public virtual void DrawMenuEntry(IMenuEntry menuEntry, Vector2 position, bool isSelected, GameTime gameTime)
        {
            Microsoft.Xna.Framework.Graphics.Color color = isSelected ? Theme.TextHighlight : Theme.TextDefault;

            double time = gameTime.TotalGameTime.TotalSeconds;

            // Ranges from 0 to 2, so a selected row in an enabled menu scales between 1.0 and 1.08
            // with a period of about 10.5 seconds.
            float pulsate = (float)Math.Sin(time * 0.6) + 1;

            float scale = 1;
            if (isSelected && this.Enabled)
            {
                scale = scale + pulsate * 0.04f;
            }

            Vector2 origin = new Vector2(0, Theme.FontMenu.LineSpacing / 2);
            string text = "";
            if(menuEntry.Text != null)
            {
                text = menuEntry.Text;
            }


            // The selected row uses its own font with a drop shadow offset by one pixel, drawn
            // before the text so it stays underneath.
            if (isSelected)
            {
                Vector2 size = Theme.FontMenuSelected.MeasureString(text);
                origin = new Vector2(0, (size.Y / 2));
                this.spriteBatch.DrawString(Theme.FontMenuSelected, text, new Vector2(position.X + 1, position.Y + 1), Theme.TextDropShadow, 0f, origin, scale, SpriteEffects.None, 0f);
                this.spriteBatch.DrawString(Theme.FontMenuSelected, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
            }
            else
            {
                Vector2 size = Theme.FontMenu.MeasureString(text);
                origin = new Vector2(0, (size.Y / 2));
                this.spriteBatch.DrawString(Theme.FontMenu, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
            }

        }
    }
}
