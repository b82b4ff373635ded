/*
 * Runs the local lobby where each of up to four controllers picks a side. A spot value of -1 seats
 * a controller as White, 1 seats it as Black and 0 leaves it out, and Draw places each controller
 * under the matching column. One of three Activate overloads opens the lobby: a new two-player
 * game, a new single-player game, or changing sides in a game already on the board. For a change
 * of sides, changing is set and the seats come from the board's indices. Update polls every pad
 * and the keyboard each frame, moves seats with Left and Right, and confirms or backs out.
 * Confirming runs SetSides to write the indices to the board, then starts a new game or resumes
 * the current one.
 */
using System;
using static Pwned.GameLibrary;
using Pwned.Chess;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class LobbyComponent : DrawableGameComponent, IPwnedLobby
    {
        #region Fields

        const int hPad = 32;
        const int vPad = 16;

        SpriteBatch spriteBatch;
        Texture2D gradientTexture;

        IPwnedInput pwnedInput;
        Texture2D controllerTexture;

        /// <summary>
        /// These three arrays are indexed by PlayerIndex 0 to 3. connected and tags are replaced on
        /// every GetConnected call; spot holds the seat chosen for each controller.
        /// </summary>
        bool[] connected = new bool[4];
        string[] tags = new string[4];
        int[] spot = new int[4];

        /// <summary>
        /// These are filled only by SetSides and cleared by Update when their pad disconnects.
        /// </summary>
        int whiteIndex = -1;
        int blackIndex = -1;

        IPwnedNetworkMenu network;
        IPwnedBoard board;
        IPwnedStorage storage;
        IPwnedMessageBox messagebox;

        /// <summary>
        /// True only after Activate(string). It makes Accept resume the game on the board and
        /// Cancel return to the main menu instead of the network menu.
        /// </summary>
        bool changing = false;
        IPwnedMainMenu mainmenu;
        IPwnedCursor cursor;

        SpriteFont buttonfont;
        TextElement textelement;

        bool singlePlayer = false;
        IPwnedSinglePlayer single;


        #endregion

        #region Initialization

        public LobbyComponent(Game game)
            : base(game)
        {
            this.Visible = false;
            this.Enabled = false;
            // With a DrawOrder of 1200, the lobby draws after components that have lower draw
            // orders.
            this.DrawOrder = 1200;
            game.Services.AddService(typeof(IPwnedLobby), this);
        }

        public void PostInit()
        {
            pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            network = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            single = (IPwnedSinglePlayer)Game.Services.GetService(typeof(IPwnedSinglePlayer));
        }

        #endregion

        #region Handle Input

        public void Deactivate()
        {
            cursor.Visible = true;
            changing = false;
            this.Visible = false;
            this.Enabled = false;
        }

        public void Activate(PlayerIndex player)
        {
            // The controller that opened the lobby is seated as White; every other controller
            // starts unseated.
            cursor.Visible = false;
            board.Visible = true;
            GetConnected();
            for (int i = 0; i < 4; i++)
            {
                spot[i] = 0;
            }
            spot[(int)player] = -1;
            singlePlayer = false;
            this.Enabled = true;
            this.Visible = true;
        }

        public void Activate(PlayerIndex player, string mode)
        {
            // Only the "single" mode does anything; any other string leaves the lobby inactive.
            if (mode == "single")
            {
                cursor.Visible = false;
                board.Visible = true;
                singlePlayer = true;
                GetConnected();
                for (int i = 0; i < 4; i++)
                {
                    spot[i] = 0;
                }
                spot[(int)player] = -1;
                this.Enabled = true;
                this.Visible = true;
            }
        }

        public void Activate(string action)
        {
            // The board's current WhitePlayerIndex and BlackPlayerIndex decide the starting seats,
            // with -1 meaning that side has no controller.
            board.Deactivate();
            if (action == "changesingle")
            {
                singlePlayer = true;
            }
            else
            {
                singlePlayer = false;
            }
            changing = true;
            GetConnected();
            for (int i = 0; i < 4; i++)
            {
                spot[i] = 0;
            }

            if (singlePlayer)
            {
                // In single-player only the human's seat is restored, on the side given by
                // board.PlayerColor.
                if (board.PlayerColor == PlayerColor.Black)
                {
                    spot[board.BlackPlayerIndex] = 1;
                }
                else
                {
                    spot[board.WhitePlayerIndex] = -1;
                }
            }
            else
            {
                if (board.BlackPlayerIndex > -1)
                {
                    spot[board.BlackPlayerIndex] = 1;
                }
                if (board.WhitePlayerIndex > -1)
                {
                    spot[board.WhitePlayerIndex] = -1;
                }
            }
            // If neither side has a controller, the main controller is seated as White so that
            // someone can confirm.
            if (board.BlackPlayerIndex == -1 && board.WhitePlayerIndex == -1)
            {
                spot[Pwned.MainController] = -1;
            }
            this.Enabled = true;
            this.Visible = true;
        }

        /// <summary>
        /// Moves this controller one step toward White, stopping at -1. Once it is seated, everyone
        /// else except a Black-seated controller is unseated, so at most one controller holds
        /// White. In single-player the Black-seated one is unseated too, as in Right.
        /// </summary>
        void Left(PlayerIndex playerIndex)
        {
            if (spot[(int)playerIndex] > -1)
            {
                spot[(int)playerIndex]--;
            }

            if (spot[(int)playerIndex] != 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i != (int)playerIndex && (singlePlayer || spot[i] != 1))
                    {
                        spot[i] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Moves this controller one step toward Black, stopping at 1. Once it is seated, all other
        /// controllers are unseated, except that in two-player a White-seated one keeps its seat.
        /// For example, spots [-1,0,0,0] with controller 1 pressing Right become [-1,1,0,0] in
        /// two-player and [0,1,0,0] in single-player.
        /// </summary>
        void Right(PlayerIndex playerIndex)
        {
            if (spot[(int)playerIndex] < 1)
            {
                spot[(int)playerIndex]++;
            }

            // A controller that lands back on 0 unseats nobody; only taking a seat clears the
            // other controllers.
            if (spot[(int)playerIndex] != 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i != (int)playerIndex)
                    {
                        if (singlePlayer)
                        {
                            spot[i] = 0;
                        }
                        else
                        {
                            if (spot[i] != -1)
                            {
                                spot[i] = 0;
                            }
                        }
                    }
                }
            }
        }

        protected void AcceptSelected(PlayerIndex player)
        {
            // Accept and Cancel are ignored while the message box is up, and a controller that is
            // not seated cannot confirm.
            if (!messagebox.Visible)
            {
                if (changing)
                {
                    if (spot[(int)player] != 0)
                    {
                        if (singlePlayer)
                        {
                            // The seated controller's side becomes the human's colour. If several
                            // controllers were seated, the one with the highest index decides.
                            for (int i = 0; i < 4; i++)
                            {
                                if (spot[i] == 1)
                                {
                                    board.PlayerColor = PlayerColor.Black;
                                }
                                if (spot[i] == -1)
                                {
                                    board.PlayerColor = PlayerColor.White;
                                }
                            }
                        }
                        Deactivate();
                        SetSides();
                        board.Activate();
                        board.SetStatus();

                        // In single-player, if the game is still in progress and the turn is not
                        // the human's, the single-player service is activated right away.
                        board.LoadSettings();
                        if (singlePlayer)
                        {
                            if (ChessGame.GameBoard.State.WhosTurn != board.PlayerColor && ChessGame.GameBoard.State.GameState == GameStatus.InProgress)
                            {
                                single.Activate();
                            }
                        }
                    }

                }
                else
                {
                    if (spot[(int)player] != 0)
                    {
                        bool forward = false;
                        // For example, with three pads connected and only one controller seated,
                        // numConnected is 3 and numPlayersSeated is 1. That triggers the
                        // confirmation below.
                        int numConnected = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            if (connected[i])
                            {
                                numConnected++;
                            }
                        }
                        int numPlayersSeated = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            if (spot[i] != 0)
                            {
                                numPlayersSeated++;
                            }
                        }
                        if (numConnected > 1 && numPlayersSeated < 2 && !singlePlayer)
                        {
                            forward = true;
                            this.Visible = false;
                            board.Deactivate();
                            board.Visible = true;

                            // The lobby is hidden but stays enabled. Confirming starts the game
                            // with the one seated controller; declining only shows the lobby
                            // again, with the seats unchanged.
                            messagebox.Activate(player, Strings.StartOneController,
                                delegate(object o, EventArgs e)
                                {
                                    StartGame(player);
                                },
                                delegate(object o, EventArgs e)
                                {
                                    this.Visible = true;
                                });
                        }
                        board.HighlightRules = HighlightRulesEnum.All;
                        if (!forward)
                        {
                            StartGame(player);
                        }
                    }
                }
            }
        }

        public void SetSides()
        {
            whiteIndex = -1;
            blackIndex = -1;
            for (int i = 0; i < 4; i++)
            {
                // If more than one spot held the same value, the highest index would win; Left and
                // Right keep it to one per side.
                if (spot[i] == -1)
                {
                    whiteIndex = i;
                }
                else if (spot[i] == 1)
                {
                    blackIndex = i;
                }

            }
            board.WhitePlayerIndex = whiteIndex;
            board.BlackPlayerIndex = blackIndex;
            // With one side empty, both indices point at the single seated controller and
            // StartColor is the side it took. For example, spots [0,-1,0,0] give White = Black = 1
            // and StartColor White. If no controller is seated, both branches run, so both indices
            // stay -1 and StartColor ends up Black.
            if (blackIndex == -1)
            {
                board.BlackPlayerIndex = whiteIndex;
                board.WhitePlayerIndex = whiteIndex;
                board.StartColor = PlayerColor.White;
            }
            if (whiteIndex == -1)
            {
                board.StartColor = PlayerColor.Black;
                board.BlackPlayerIndex = blackIndex;
                board.WhitePlayerIndex = blackIndex;
            }
        }

        public void StartGame(PlayerIndex playerIndex)
        {
            Deactivate();
            SetSides();
            // In two-player the board colour is always White; in single-player it follows the
            // human's seat, as in AcceptSelected.
            if (singlePlayer)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (spot[i] == 1)
                    {
                        board.PlayerColor = PlayerColor.Black;
                    }
                    if (spot[i] == -1)
                    {
                        board.PlayerColor = PlayerColor.White;
                    }
                }
            }
            else
            {
                board.PlayerColor = PlayerColor.White;
            }
            board.BoardState = BoardStates.Playing;
            board.Activate();
            board.ChooseCameraStart();
            board.StartGame(singlePlayer);
            // Only controllers that are seated and signed in get their localStarted count raised
            // and saved. The Draw warning about stats covers the seated controllers that are not
            // signed in.
            for (int i = 0; i < 4; i++)
            {
                if (spot[i] != 0)
                {
                    if (IsSignedIn((PlayerIndex)i))
                    {
                        Stats stats = storage.LoadStats((PlayerIndex)i);
                        stats.localStarted++;
                        storage.SaveStats((PlayerIndex)i, stats);
                    }
                }
            }
        }

        bool IsNewKeyPress(Keys key)
        {
            // A key counts only on the frame it goes down. The previous frame's keyboard state
            // comes from the input service.
            KeyboardState state = Keyboard.GetState();
            if (state.IsKeyDown(key))
            {
                return (pwnedInput.PreviousKeyboardState.IsKeyUp(key));
            }
            return false;
        }

        bool IsSignedIn(PlayerIndex playerIndex)
        {
            int index = -1;
            // Returns true if any signed-in gamer is on this controller index.
            for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
            {
                if (SignedInGamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    index = i;
                }
            }
            if (index > -1)
            {
                return true;
            }
            return false;
        }

        protected void CancelSelected()
        {
            if (this.Enabled)
            {
                if (!messagebox.Visible)
                {
                    if (changing)
                    {
                        Deactivate();
                        mainmenu.Activate();
                    }
                    else
                    {
                        Deactivate();
                        network.Activate();
                    }
                }
            }
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            gradientTexture = Game.Content.Load<Texture2D>("Textures\\gradient");
            controllerTexture = Game.Content.Load<Texture2D>("Textures\\con_front_ortho");

            // The button font is loaded from a folder named after the current resolution value.
            buttonfont = Game.Content.Load<SpriteFont>("Fonts\\" + XNAUtil.Resolution.ToString() + "\\xboxControllerSpriteFont");
            textelement = new TextElement(Theme.FontTinyMessage, buttonfont, "[A] or [B]   Close", Theme.TextTitle);

        }

        #endregion

        void GetConnected()
        {
            // Fresh arrays make every slot with no signed-in gamer null and every pad disconnected
            // until the loop below fills it in.
            tags = new string[4];
            connected = new bool[4];
            for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
            {
                tags[(int)SignedInGamer.SignedInGamers[i].PlayerIndex] = SignedInGamer.SignedInGamers[i].Gamertag;
            }
            for (int i = 0; i < 4; i++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)i);
                connected[i] = state.IsConnected;
            }
        }

        public override void Update(GameTime gameTime)
        {
            GetConnected();
            for (int i = 0; i < 4; i++)
            {
                if (GamePad.GetState((PlayerIndex)i).IsConnected)
                {
                    connected[i] = true;
                }
                else
                {
                    // A disconnected pad loses its remembered side index, but its spot is left
                    // alone, so it still counts as seated.
                    connected[i] = false;
                    if (blackIndex == i)
                    {
                        blackIndex = -1;
                    }
                    if (whiteIndex == i)
                    {
                        whiteIndex = -1;
                    }
                }
            }
            UpdateKeyboard();
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex player = (PlayerIndex)i;
                GamePadState state = GamePad.GetState(player);
                if (IsNewButtonPress(Buttons.LeftThumbstickLeft, player) || IsNewButtonPress(Buttons.DPadLeft, player))
                {
                    Left(player);
                }
                if (IsNewButtonPress(Buttons.LeftThumbstickRight, player) || IsNewButtonPress(Buttons.DPadRight, player))
                {
                    Right(player);
                }

                if (IsNewButtonPress(Buttons.A, player) || IsNewButtonPress(Buttons.Start, player))
                {
                    // The pad's current state is passed to the input service before the accept or
                    // cancel is handled.
                    pwnedInput.SetState(player, state);
                    AcceptSelected(player);
                }

                if (IsNewButtonPress(Buttons.B, player) || IsNewButtonPress(Buttons.Back, player))
                {
                    pwnedInput.SetState(player, state);
                    CancelSelected();
                }
            }
        }

        void UpdateKeyboard()
        {
            if (IsNewKeyPress(Keys.Escape))
            {
                CancelSelected();
            }
            if (IsNewKeyPress(Keys.Enter))
            {
                AcceptSelected((PlayerIndex)Pwned.MainController);
            }
        }

        bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            GamePadState state = GamePad.GetState(playerIndex);
            // A press counts only when the button is down now and was up in the previous pad state
            // held by the input service, so holding a button does not repeat the action.
            return state.IsButtonDown(button) && pwnedInput.PreviousGamePadState[(int)playerIndex].IsButtonUp(button);
        }

        public override void Draw(GameTime gameTime)
        {
            // Controller icon scale by resolution: 0.2 for High, 0.15 for Med, otherwise 0.05.
            float textureScale = 0.05f;
            if (XNAUtil.Resolution == ResolutionEnum.High)
            {
                textureScale = 0.2f;
            }
            else if (XNAUtil.Resolution == ResolutionEnum.Med)
            {
                textureScale = 0.15f;
            }
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle window = new Rectangle(titleSafeArea.Left, titleSafeArea.Top, titleSafeArea.Width, titleSafeArea.Height);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            spriteBatch.Draw(gradientTexture, window, Theme.GradientWindow);

            Vector2 titleSize = Theme.FontSubTitle.MeasureString(Strings.White);
            // The White header is centred at one quarter of the title-safe width and the Black
            // header at three quarters; seated controllers take those X positions.
            Vector2 titlePosition = new Vector2(window.Left + window.Width / 4, window.Top + vPad + titleSize.Y / 2);
            spriteBatch.DrawString(Theme.FontSubTitle, Strings.White, titlePosition, Color.White, 0f, titleSize / 2, 1f, SpriteEffects.None, 0f);

            titleSize = Theme.FontSubTitle.MeasureString(Strings.Black);
            Vector2 blackPosition = new Vector2(window.Right - window.Width / 4, window.Top + vPad + titleSize.Y / 2);
            spriteBatch.DrawString(Theme.FontSubTitle, Strings.Black, blackPosition, Color.White, 0f, titleSize / 2, 1f, SpriteEffects.None, 0f);

            bool anyAvail = false;
            bool anyComp = false;
            Rectangle tRect;

            for (int i = 0; i < 4; i++)
            {
                // Rows stack down from a header band of one tiny line plus two message lines. Each
                // row is one tiny line plus the scaled icon height. For example, with tiny spacing
                // 20, message spacing 30, icon height 400 and scale 0.15, rows are 80 apart and
                // row 2 sits 240 below the top.
                Vector2 pspot = new Vector2(window.Center.X, window.Top + Theme.FontTinyMessage.LineSpacing + (Theme.FontMessage.LineSpacing * 2) + (Theme.FontTinyMessage.LineSpacing + (controllerTexture.Height * textureScale)) * i);
                Vector2 controllerOrigin = new Vector2(controllerTexture.Width / 2, controllerTexture.Height / 2);
                string tag = "";
                if (spot[i] == -1)
                {
                    // A seated controller gets the not-signed-in label unless a gamertag replaces
                    // it; an unseated controller with no gamer gets an empty label.
                    tag = Strings.NotSignedIn;
                    pspot.X = titlePosition.X;
                }
                if (spot[i] == 1)
                {
                    tag = Strings.NotSignedIn;
                    pspot.X = blackPosition.X;
                }
                if (tags[i] != null)
                {
                    tag = tags[i];
                }

                // anyAvail marks a White-seated controller with no gamer and anyComp a
                // Black-seated one; each shows the stats warning under its column.
                if (tag == Strings.NotSignedIn)
                {
                    if (spot[i] == -1)
                    {
                        anyAvail = true;
                    }
                    if (spot[i] == 1)
                    {
                        anyComp = true;
                    }
                }
                if (connected[i])
                {
                    spriteBatch.Draw(controllerTexture, pspot, null, Color.White, 0.0f, controllerOrigin, textureScale, SpriteEffects.None, 0.0f);
                }
                else
                {
                    spriteBatch.Draw(controllerTexture, pspot, null, Color.Gray, 0.0f, controllerOrigin, textureScale, SpriteEffects.None, 0.0f);
                }

                titleSize = Theme.FontTinyMessage.MeasureString(tag);
                Vector2 messagepos = pspot + new Vector2(0, controllerTexture.Height * textureScale / 2 + Theme.FontTinyMessage.LineSpacing / 2);
                spriteBatch.DrawString(Theme.FontTinyMessage, tag, messagepos, Color.White, 0f, titleSize / 2, 1f, SpriteEffects.None, 0f);
            }

            if (anyAvail)
            {
                string message;
                // titleSize here holds the size of the last label measured in the loop. The box
                // starts at about row 5 and spans two fifths of the width on the left edge.
                tRect = new Rectangle(window.Left + hPad, (int)(window.Top + (titleSize.Y / 2) + 32 + (Theme.FontTinyMessage.LineSpacing + (controllerTexture.Height * textureScale)) * 5), (int)(window.Width / 2.5f), Theme.FontTinyMessage.LineSpacing * 3);
                message = XNAUtil.WordWrap(Strings.StatsWillNotBeRecorded, Theme.FontTinyMessage, tRect.Width, 10);
                // Using half the box size as the origin and the box centre as the position puts
                // the text's top-left at the box's top-left.
                spriteBatch.DrawString(Theme.FontTinyMessage, message, new Vector2(tRect.Center.X, tRect.Center.Y), Color.White, 0, new Vector2(tRect.Width / 2, tRect.Height / 2), 1, SpriteEffects.None, 0);
            }
            if (anyComp)
            {
                string message;
                tRect = new Rectangle((int)(window.Right - window.Width / 2.5f), (int)(window.Top + (titleSize.Y / 2) + 32 + (Theme.FontTinyMessage.LineSpacing + (controllerTexture.Height * textureScale)) * 5), (int)(window.Width / 2.5f), Theme.FontTinyMessage.LineSpacing * 3);
                message = XNAUtil.WordWrap(Strings.StatsWillNotBeRecorded, Theme.FontTinyMessage, tRect.Width, 10);
                spriteBatch.DrawString(Theme.FontTinyMessage, message, new Vector2(tRect.Center.X, tRect.Center.Y), Color.White, 0, new Vector2(tRect.Width / 2, tRect.Height / 2), 1, SpriteEffects.None, 0);
            }
            textelement.Text = "[A] " + Strings.Start + " [B] " + Strings.Back;
            Vector2 textSize = textelement.GetTextSize();
            // The prompt is centred horizontally, one tiny line plus vPad above the bottom of the
            // title-safe area.
            Vector2 tPos = new Vector2(titleSafeArea.Left + (titleSafeArea.Width - textSize.X) / 2, titleSafeArea.Bottom - Theme.FontTinyMessage.LineSpacing - vPad);
            textelement.Position = tPos;
            textelement.Draw(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Matches the EventHandler signature so it can be attached as a callback that shows the
        /// lobby again.
        /// </summary>
        void endTimer(object sender, EventArgs e)
        {
            this.Visible = true;
        }

    }
}
