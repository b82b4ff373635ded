/*
 * Shows a banner along the top of the title-safe area when a king is in check or a draw can be
 * claimed, and rumbles the players' controllers on check. CheckForCheck is the entry point: it
 * asks the chess engine whether each side's king is in check, builds the message, plays the check
 * cue and switches Visible on or off by whether a message remains. Draw then paints that stored
 * string over a gradient bar unless one of five menus is showing. PostInit must run after the
 * other services are registered, because Draw and CheckForCheck dereference what it resolves.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pwned
{
    class CheckComponent : DrawableGameComponent,IPwnedCheck
    {
        SpriteFont msgfont;
        SpriteBatch spriteBatch;
        Texture2D gradientTexture;
        /// <summary>
        /// Rectangle of the bar from the most recent Draw; it is assigned nowhere else, so it stays
        /// the default empty rectangle until a banner has been drawn once.
        /// </summary>
        Rectangle box;
        /// <summary>
        /// The banner text; the empty string means no banner, and both CheckForCheck and Draw test
        /// for it by comparing with the empty string.
        /// </summary>
        string checkString = "";
        IPwnedBoard board;
        /// <summary>
        /// Last computed check flags. They are written only while the game is in progress, so once
        /// the game has ended they keep their last values.
        /// </summary>
        bool whiteInCheck = false;
        bool blackInCheck = false;
        IPwnedNetwork network;
        IPwnedInput input;
        Color checkColor;
        IPwnedStatusBar status;
        IPwnedSound pwnedSound;

        IPwnedMainMenu mainmenu;
        IPwnedSlotsMenu slots;
        IPwnedOptionsMenu options;
        IPwnedStateMenu state;
        IPwnedGameOver gameover;
        IPwnedPiece pieces;

        #region Startup

        public CheckComponent(Game game)
            : base(game)
        {
            // Starts disabled and hidden, so the component only ever draws; CheckForCheck turns
            // Visible on when there is something to show. DrawOrder 840 places it among the other
            // drawable components, which draw in ascending order.
            Enabled = false;
            Visible = false;
            DrawOrder = 840;
            // Registered in the constructor so that a PostInit run after all components are
            // constructed can find it.
            game.Services.AddService(typeof(IPwnedCheck), this);
        }

        /// <summary>
        /// Resolves every collaborator from the game's service container. GetService yields null
        /// for a service not yet registered, so this must run after all components have been
        /// constructed.
        /// </summary>
        public void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            pwnedSound = (IPwnedSound)Game.Services.GetService(typeof(IPwnedSound));

            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            gameover = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
            pieces = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
        }

        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            ContentManager Content = Game.Content;
            // The font is loaded from a folder named after XNAUtil.Resolution, so the message size
            // follows the selected resolution.
            msgfont = Content.Load<SpriteFont>(@"Fonts\" + XNAUtil.Resolution + @"\Message");

            spriteBatch = new SpriteBatch(GraphicsDevice);

            gradientTexture = Game.Content.Load<Texture2D>(@"Textures\gradient");
        }

        #endregion

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while any of these menus is up, even when Visible is true and a
            // message is pending.
            if (slots.Visible) return;
            if (mainmenu.Visible) return;
            if (gameover.Visible) return;
            if (options.Visible) return;
            if (state.Visible) return;

            if (checkString != "")
            {
                // Immediate sorting with alpha blending draws the bar and then the text in call
                // order, so the text lands on top of the gradient.
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                Rectangle titleSafeArea;
                titleSafeArea = this.GraphicsDevice.Viewport.TitleSafeArea;

                Vector2 size = msgfont.MeasureString(checkString);

                // The bar spans the whole viewport width but starts at the title-safe top edge and
                // is exactly one font line tall.
                box = new Rectangle(0, titleSafeArea.Top, GraphicsDevice.Viewport.Width, msgfont.LineSpacing);
                spriteBatch.Draw(gradientTexture, box, Theme.GradientLine);

                // Using half the measured string size as origin centres the text on the given
                // point: horizontally on the title-safe centre, vertically on the bar's centre.
                // For a string measuring 200 by 30 the origin is (100, 15).
                spriteBatch.DrawString(msgfont, checkString,
                   new Vector2(titleSafeArea.Center.X, box.Center.Y),
                   Color.White, 0, size / 2, 1, SpriteEffects.None, 0);


                spriteBatch.End();
            }
        }

        /// <summary>
        /// Returns the bar rectangle computed in the last Draw; it is not recalculated here.
        /// </summary>
        public Rectangle Box
        {
            get
            {
                return box;
            }
        }

        /// <summary>
        /// Rebuilds the banner from scratch on each call: the message is cleared first, then
        /// refilled from check state and draw availability, and Visible follows the result.
        /// </summary>
        public void CheckForCheck()
        {
            checkString = "";

            // Check flags are recomputed only while the game is in progress; otherwise the values
            // from the previous call are reused.
            if (GameLibrary.ChessGame.GameBoard.State.GameState == global::Pwned.Chess.GameStatus.InProgress)
            {
                whiteInCheck = global::Pwned.Chess.Pieces.King.IsInCheck(global::Pwned.Chess.PlayerColor.White, GameLibrary.ChessGame.GameBoard);
                blackInCheck = global::Pwned.Chess.Pieces.King.IsInCheck(global::Pwned.Chess.PlayerColor.Black, GameLibrary.ChessGame.GameBoard);
            }

            if (whiteInCheck || blackInCheck)
            {
                // We have a check situation.
                string msg = null;

                // With no network session both players are handled here, so both controllers may
                // rumble and the player in check is named from the board.
                if (network.Network == null)
                {
                    if (whiteInCheck)
                    {

                        // A player index of -1 means no controller is assigned to that colour, so
                        // there is nothing to shake. The side in check gets a strong 0.5 shake if
                        // its vibration setting is Always or Captured; the other side gets a light
                        // 0.15 shake under Always or Capturing.
                        if (board.WhitePlayerIndex > -1)
                        {
                            if ((Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Always
                                || Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Captured))
                            {
                                input.DoubleShake(board.WhitePlayerIndex, .5f, .5f);
                            }
                        }

                        if (board.BlackPlayerIndex > -1)
                        {
                            if ((Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Always
                                || Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                            {
                                input.DoubleShake(board.BlackPlayerIndex, .15f, .15f);
                            }
                        }
                        // If both flags are true, the black branch below runs afterwards and its
                        // message and colour replace these.
                        msg = string.Format(Strings.SomeguyIsInCheck, board.WhitePlayerName);
                        checkColor = Color.White;
                    }
                    if (blackInCheck)
                    {
                        if (board.WhitePlayerIndex > -1)
                        {
                            if ((Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Always
                                || Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                            {
                                input.DoubleShake(board.WhitePlayerIndex, .15f, .15f);
                            }
                        }

                        if (board.BlackPlayerIndex > -1)
                        {
                            if ((Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Always
                                || Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Captured))
                            {
                                input.DoubleShake(board.BlackPlayerIndex, .5f, .5f);
                            }
                        }
                        msg = string.Format(Strings.SomeguyIsInCheck, board.BlackPlayerName);
                        checkColor = Color.Black;
                    }
                }
                else
                {
                    // When board.PlayerColor matches the side in check the message is
                    // YouAreInCheck; otherwise the name shown comes from the first remote gamer.
                    // The shake rules are the same as in the local branch.
                    if (whiteInCheck)
                    {
                        if (board.PlayerColor == global::Pwned.Chess.PlayerColor.White)
                        {
                            if (board.WhitePlayerIndex > -1)
                            {
                                if ((Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Always
                                    || Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Captured))
                                {
                                    input.DoubleShake(board.WhitePlayerIndex, .5f, .5f);
                                }
                            }
                            msg = Strings.YouAreInCheck;
                        }
                        else
                        {
                            if (board.BlackPlayerIndex > -1)
                            {
                                if ((Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Always
                                    || Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                                {
                                    input.DoubleShake(board.BlackPlayerIndex, .15f, .15f);
                                }
                            }

                            string gamertag;
                            // With no remote gamers left in the session the placeholder "???" is
                            // used as the name.
                            if (network.Network.RemoteGamers.Count > 0)
                            {
                                gamertag = network.Network.RemoteGamers[0].Gamertag;
                            }
                            else
                            {
                                gamertag = "???";
                            }
                            
                            msg = string.Format(Strings.SomeguyIsInCheck, gamertag);
                        }
                        checkColor = Color.White;
                    }
                    if (blackInCheck)
                    {
                        if (board.PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                        {
                            if (board.BlackPlayerIndex > -1)
                            {
                                if ((Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Always
                                    || Pwned.SettingsFor((PlayerIndex)board.BlackPlayerIndex).Vibration == Settings.VibrateEnum.Captured))
                                {
                                    input.DoubleShake(board.BlackPlayerIndex, .5f, .5f);
                                }
                            }
                            msg = Strings.YouAreInCheck;
                        }
                        else
                        {
                            if (board.WhitePlayerIndex > -1)
                            {
                                if ((Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Always
                                    || Pwned.SettingsFor((PlayerIndex)board.WhitePlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                                {
                                    input.DoubleShake(board.WhitePlayerIndex, .15f, .15f);
                                }
                            }

                            string gamertag;
                            if (network.Network.RemoteGamers.Count > 0)
                            {
                                gamertag = network.Network.RemoteGamers[0].Gamertag;
                            }
                            else
                            {
                                gamertag = "???";
                            }

                            msg = string.Format(Strings.SomeguyIsInCheck, gamertag);
                        }
                        checkColor = Color.Black;
                    }
                }

                // The cue plays on every call that finds a check, not only when the check first
                // appears.
                pwnedSound.SoundBank.PlayCue("check");

                checkString = msg;
            }

            // check to see if this board says "c, a draw is availble"
            // or just say that a draw is available, or nothing at all
            if (board.DrawAvailable)
            {
                // The combined text does not keep the player name built above; any check message
                // is replaced wholesale.
                if (checkString == "")
                {
                    checkString = "A draw is available";
                }
                else
                {
                    checkString = "Check, a draw is available";
                }
            }

            // Visibility tracks whether any message survived, so the banner disappears on the
            // first call after both check and draw offer have ended.
            if (checkString == "")
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }
        }
    }
}
