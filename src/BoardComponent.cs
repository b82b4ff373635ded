/*
 * Runs the chessboard screen. It draws the board, either as a 3D model or as a flat grid of tiles,
 * and turns keyboard and gamepad input into a cursor square, a selected piece and moves on the
 * shared GameLibrary game. It then animates each result through the piece service and records
 * end-of-game stats. The constructor registers the component as the IPwnedBoard service, and
 * PostInit must run after the other services exist, because almost every method uses the service
 * fields that PostInit fills. Each Update, when no overlay is open and no piece is moving, reads
 * the keyboard and all four pads; cursor helpers change mouseOverSquareId, MoveMouse places the
 * pointer, and SquareClicked selects a source square or calls MakeMoveTo. mouseOverSquareId and
 * sourceSquareId hold square numbers 0–63 (column = id % 8, row = id / 8) or -1 for none, and
 * input, highlighting, drawing and network calls all share them.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;
#endregion

namespace Pwned
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class BoardComponent : Microsoft.Xna.Framework.DrawableGameComponent, IPwnedBoard
    {
        /// <summary>
        /// Duration passed to pwnedInput.Shake by QuickShake for an offline move; the networked
        /// branch there passes 150 instead.
        /// </summary>
        const int moveDelayMS = 100;

        /// <summary>
        /// Creates the board object and publishes this component as the IPwnedBoard service. Other
        /// services are not looked up here but in PostInit, which has to run before Update, drawing
        /// or MoveMouse touch them.
        /// </summary>
        public BoardComponent(Game game)
            : base(game)
        {
            // The component starts with both input and drawing off; Activate turns both on when
            // the game screen is shown.
            Enabled = false;
            Visible = false;

            // The board GameObject carries the model loaded in LoadContent and the world transform
            // used by drawing, projection and ray casting. Its height of 1 is the base to which
            // CastRay adds its 0.125 plane offset.
            board = new GameObject();
            board.Position = new Vector3(0.0f, +1f, 0.0f);

            // Registering in the constructor lets services created later find the board through
            // Game.Services.
            game.Services.AddService(typeof(IPwnedBoard), this);

            HighlightRules = HighlightRulesEnum.All;

            // Sets where this component's Update runs relative to the other components; the value
            // only serves as a sort key.
            UpdateOrder = 888;
        }

        /// <summary>
        /// Read by HandleEndGame in networked checkmates: a win with this set raises bossWins and
        /// sets Pwned.IsBoss, and a loss resets both unless the local settings have Unbeatable set.
        /// </summary>
        public bool BossBattle { get; set; }

        /// <summary>
        /// MakeMoveTo sets this when a move result carries HasDrawClaim; ResetBoard and ResetBoard2
        /// clear it.
        /// </summary>
        public bool DrawAvailable { get; set; }

        /// <summary>
        /// When set, pressing Start, B or Back on a pad opens the edit menu instead of the main
        /// menu.
        /// </summary>
        public bool EditMode { get; set; }

        /// <summary>
        /// Used by HandleEndGame when one controller plays both colours: a checkmate counts as a
        /// win for that controller when the winner equals this colour.
        /// </summary>
        private PlayerColor startColor;
        private GameObject board;
        private Effect effect;
        /// <summary>
        /// The pawn move waiting for a piece choice. DoPromote stores it, and CompletePromotion
        /// reads its To square and passes it to the game library.
        /// </summary>
        private global::Pwned.Chess.Move promoteTarget;
        private IPwnedCamera cameraManager;
        private IPwnedInput pwnedInput;
        private IPwnedCursor pwnedCursor;
        private IPwnedGameOver gameover;
        private IPwnedMainMenu mainmenu;
        private IPwnedNetwork networkSession;
        private IPwnedPiece pieceManager;
        private IPwnedLight lightManager;
        private IPwnedSound pwnedSound;
        private IPwnedStats stats;
        private IPwnedDebug pwnedDebug;
        private IPwnedHelp help;
        private IPwnedHistory history;
        private IPwnedError error;
        private IPwnedOptionsMenu options;
        private IPwnedSlotsMenu slots;
        private IPwnedStateMenu state;
        private IPwnedPieceMenu piecemenu;
        private IPwnedPromoteMenu promote;
        private IPwnedStorage storage;
        private IPwnedCheck check;
        /// <summary>
        /// True for games against the computer. In that mode the computer is started through
        /// single.Activate whenever the turn passes to the colour that is not PlayerColor.
        /// </summary>
        private bool singlePlayer;
        private IPwnedSinglePlayer single;
        /// <summary>
        /// Details of the last capture. MakeMoveTo fills these before starting the capture
        /// animation, and copies them into the Move only when the capture also promotes.
        /// </summary>
        private int capturedSquare;
        private PieceType capturedPieceType;
        private PlayerColor capturedPlayerColor;

        /// <summary>
        /// Controller index of the black player, or -1 when no controller is assigned; the index
        /// properties turn -1 into Pwned.MainController.
        /// </summary>
        public int BlackPlayerIndex
        {
            get
            {
                return blackPlayerIndex;
            }
            set
            {
                blackPlayerIndex = value;
            }
        }


        /// <summary>
        /// Controller index of the white player, or -1 when no controller is assigned; the same -1
        /// fallback applies as for black.
        /// </summary>
        public int WhitePlayerIndex
        {
            get
            {
                return whitePlayerIndex;
            }
            set
            {
                whitePlayerIndex = value;
            }
        }

        /// <summary>
        /// Playing or Setup; this decides which branch SquareClicked, SquareCleared, SetStatus and
        /// the input handlers take.
        /// </summary>
        public BoardStates BoardState
        {
            get
            {
                return boardState;
            }
            set
            {
                boardState = value;
            }
        }

        /// <summary>
        /// World-space point under the cursor. CastRay or Cast2DRay sets it, and it is passed to
        /// the light service as the light's target.
        /// </summary>
        public Vector3 TargetMouse
        {
            get
            {
                return targetMouse;
            }
            set
            {
                targetMouse = value;
            }
        }

        /// <summary>
        /// The colour this board's user plays in networked and single-player games. SetActiveLight
        /// also reads it when choosing a light, even offline.
        /// </summary>
        public PlayerColor PlayerColor
        {
            get
            {
                return playerColor;
            }
            set
            {
                playerColor = value;
            }
        }

        /// <summary>
        /// Only StartGame sets the value behind this property.
        /// </summary>
        public bool IsSinglePlayer
        {
            get
            {
                return singlePlayer;
            }
        }

        #region IPwnedBoard Members

        /// <summary>
        /// Resolves every service this component calls. It must run after all of them are
        /// registered. It must also run before the first MoveMouse, which it calls at the end and
        /// which reads the menu services fetched here.
        /// </summary>
        public void PostInit()
        {
            pwnedInput = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            help = (IPwnedHelp)Game.Services.GetService(typeof(IPwnedHelp));
            pwnedCursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            gameover = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            pwnedSound = (IPwnedSound)Game.Services.GetService(typeof(IPwnedSound));
            pwnedDebug = (IPwnedDebug)Game.Services.GetService(typeof(IPwnedDebug));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            error = (IPwnedError)Game.Services.GetService(typeof(IPwnedError));
            promote = (IPwnedPromoteMenu)Game.Services.GetService(typeof(IPwnedPromoteMenu));
            check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            networkSession = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            piecemenu = (IPwnedPieceMenu)Game.Services.GetService(typeof(IPwnedPieceMenu));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            stats = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            // pwnedDebug and debug get the same service, as do pwnedCursor and cursor. MoveMouse
            // writes positions through pwnedCursor, while ChooseCamera, StartGame and
            // SquareClicked call cursor.
            debug = (IPwnedDebug)Game.Services.GetService(typeof(IPwnedDebug));
            history = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            cursor = (IPwnedCursor)Game.Services.GetService(typeof(IPwnedCursor));
            skybox = (IPwnedSkybox)Game.Services.GetService(typeof(IPwnedSkybox));
            messageDisplay = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            single = (IPwnedSinglePlayer)Game.Services.GetService(typeof(IPwnedSinglePlayer));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            edit = (IPwnedEditMenu)Game.Services.GetService(typeof(IPwnedEditMenu));
            // Puts the cursor on square 36 (column 4, row 4) and forces both the pointer and the
            // drawn cursor onto it.
            mouseOverSquareId = 36;
            MoveMouse(true);
        }

        #endregion
        /// <summary>
        /// Gets or sets the hasmoved.
        /// </summary>
        /// <value>The hasmoved.</value>
        public bool HasMoved { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BoardComponent"/> is strange.
        /// </summary>
        /// <value><c>true</c> if strange; otherwise, <c>false</c>.</value>
        public bool Strange
        {
            get
            {
                // Returns true only when all seven black and seven white bitboards equal the fixed
                // values checked below and at least one castling flag is off. A single mismatched
                // bitboard gives false whatever the flags say. Each check runs even after an
                // earlier mismatch, so both arrays must have at least seven entries.
                ulong[] blackBitBoards = GameLibrary.ChessGame.GameBoard.BlackBitBoards;
                ulong[] whiteBitBoards = GameLibrary.ChessGame.GameBoard.WhiteBitBoards;
                bool startingPieces = true;
                if (blackBitBoards[0] != 16)
                    startingPieces = false;
                if (blackBitBoards[1] != 8)
                    startingPieces = false;
                if (blackBitBoards[2] != 129)
                    startingPieces = false;
                if (blackBitBoards[3] != 36)
                    startingPieces = false;
                if (blackBitBoards[4] != 66)
                    startingPieces = false;
                if (blackBitBoards[5] != 65280)
                    startingPieces = false;
                if (blackBitBoards[6] != 65535)
                    startingPieces = false;

                if (whiteBitBoards[0] != 1152921504606846976)
                    startingPieces = false;
                if (whiteBitBoards[1] != 576460752303423488)
                    startingPieces = false;
                if (whiteBitBoards[2] != 9295429630892703744)
                    startingPieces = false;
                if (whiteBitBoards[3] != 2594073385365405696)
                    startingPieces = false;
                if (whiteBitBoards[4] != 4755801206503243776)
                    startingPieces = false;
                if (whiteBitBoards[5] != 71776119061217280)
                    startingPieces = false;
                if (whiteBitBoards[6] != 18446462598732840960)
                    startingPieces = false;
                // Cleared when any of the CanCastleKS or CanCastleQS flags for index 0 or 1 is
                // false.
                bool allCastlingAllowed = true;

                if (!GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0])
                    allCastlingAllowed = false;
                if (!GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1])
                    allCastlingAllowed = false;
                if (!GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0])
                    allCastlingAllowed = false;
                if (!GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1])
                    allCastlingAllowed = false;
                if (startingPieces && !allCastlingAllowed)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Gets the active player index.
        /// </summary>
        /// <value>The index of the active player.</value>
        public int ActivePlayerIndex
        {
            get
            {
                // Networked, the result follows this board's own colour, so it names the local
                // player whoever's turn it is. Offline it follows the side to move. In both cases
                // -1 becomes Pwned.MainController. Example: offline, black to move,
                // blackPlayerIndex 2 gives 2; with blackPlayerIndex -1 it gives MainController.
                if (networkSession != null && networkSession.Network != null)
                {
                    if (this.PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                    {
                        if (blackPlayerIndex == -1)
                            return Pwned.MainController;
                        return blackPlayerIndex;
                    }
                    if (whitePlayerIndex == -1)
                        return Pwned.MainController;
                    return whitePlayerIndex;
                }
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                {
                    if (blackPlayerIndex == -1)
                        return Pwned.MainController;
                    return blackPlayerIndex;
                }
                else
                {
                    if (whitePlayerIndex == -1)
                        return Pwned.MainController;
                    return whitePlayerIndex;
                }

            }
        }
        /// <summary>
        /// Gets the name of the white player.
        /// </summary>
        /// <value>The name of the white player.</value>
        public string WhitePlayerName
        {
            get
            {
                
                // Offline with white assigned, this tries white's controller first, then black's,
                // then SignedInTagGuest, which gives the first signed-in gamer or the guest
                // string. With white unassigned the order starts at black's controller.
                if (this.networkSession.Network == null)
                {
                    if (WhitePlayerIndex > -1)
                    {
                        string t = SignedInTag((PlayerIndex)WhitePlayerIndex);
                        if (t == null)
                        {
                            t = SignedInTag((PlayerIndex)BlackPlayerIndex);
                            if (t == null)
                                t = SignedInTagGuest();
                        }
                        return t;
                    }
                    else
                    {
                        string t = SignedInTag((PlayerIndex)BlackPlayerIndex);
                        if (t == null)
                        {
                            t = SignedInTag((PlayerIndex)WhitePlayerIndex);
                            if (t == null)
                                t = SignedInTagGuest();
                        }
                        return t;

                    }
                }
                
                    // Networked, the local gamer's tag is returned when this board plays white.
                    // Otherwise it returns the first remote gamer's tag, or "???" while no one has
                    // joined.
                    if (this.PlayerColor == global::Pwned.Chess.PlayerColor.White)
                    {
                        return this.networkSession.Network.LocalGamers[0].Gamertag;
                    }
                    else
                    {
                        if (this.networkSession.Network.RemoteGamers.Count > 0)
                        {
                            return this.networkSession.Network.RemoteGamers[0].Gamertag;
                        }
                        return "???";
                    }

            }
 
        }

        /// <summary>
        /// Gets the name of the black player.
        /// </summary>
        /// <value>The name of the black player.</value>
        public string BlackPlayerName
        {
            get
            {
                
                    // Unlike WhitePlayerName, the offline lookup tries only one controller
                    // (black's when assigned, otherwise white's) and then falls back to the
                    // literal "guest". The networked branch mirrors WhitePlayerName for black.
                    if (this.networkSession.Network == null)
                    {
                        if (BlackPlayerIndex > -1)
                        {
                            string t = SignedInTag((PlayerIndex)BlackPlayerIndex);
                            if (t == null)
                                t = "guest";
                            return t;
                        }
                        else
                        {
                            string t = SignedInTag((PlayerIndex)WhitePlayerIndex);
                            if (t == null)
                                t = "guest";
                            return t;
                        }
                    }
                    else
                    {
                        if (this.PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                        {
                            return this.networkSession.Network.LocalGamers[0].Gamertag;
                        }
                        else
                        {
                            if (this.networkSession.Network.RemoteGamers.Count > 0)
                            {
                                return this.networkSession.Network.RemoteGamers[0].Gamertag;
                            }
                            return "???";
                        }
                    }
 
              

            }

        }

        /// <summary>
        /// Gets the inactive player index.
        /// </summary>
        /// <value>The index of the inactive player.</value>
        public PlayerIndex InactivePlayerIndex
        {
            get
            {
                
                // Networked, this returns the same index as ActivePlayerIndex, the local player's.
                // Offline it gives the controller of the side not to move, again turning -1 into
                // MainController. MakeMoveTo passes it to every piece animation.
                if (networkSession != null && networkSession.Network != null)
                {
                    if (this.PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                    {
                        if (blackPlayerIndex == -1)
                            return (PlayerIndex)Pwned.MainController;
                        return (PlayerIndex)blackPlayerIndex;
                    }
                    if (whitePlayerIndex == -1)
                        return (PlayerIndex)Pwned.MainController;
                    return (PlayerIndex)whitePlayerIndex;
                }
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                {
                    if (whitePlayerIndex == -1)
                        return (PlayerIndex)Pwned.MainController;
                    return (PlayerIndex)whitePlayerIndex;
                }
                else
                {
                    if (blackPlayerIndex == -1)
                        return (PlayerIndex)Pwned.MainController;
                    return (PlayerIndex)blackPlayerIndex;
                }
            }
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void Activate()
        {
            // Turns input and drawing back on. The status bar stays hidden while Pwned.Animating
            // is set. Highlights are then recomputed and the pointer moved to the cursor square
            // without forcing.
            Enabled = true;
            Visible = true;
            if (!Pwned.Animating)
                status.Visible = true;
            else
                status.Visible = false;
            Highlighter.Update();
            MoveMouse(false);
        }

        /// <summary>
        /// Gets the player for.
        /// </summary>
        /// <param name="playerIndex">Index of the player.</param>
        /// <returns></returns>
        public string GetPlayerFor(int playerIndex)
        {
            // Returns the font-safe tag of the gamer signed in on that controller. It returns ""
            // when the index is -1, no one is signed in, or no gamer matches; SetStatus reads ""
            // as "no name".
            if (playerIndex == -1)
                return "";
            if (Gamer.SignedInGamers.Count == 0)
                return "";
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if ((int)Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    return XNAUtil.MakeFontSafe(Gamer.SignedInGamers[i].Gamertag);
                }
            }
            return "";
        }
        /// <summary>
        /// Chooses the camera start.
        /// </summary>
        public void ChooseCameraStart()
        {
            // Networked, the camera starts on the local colour's side. If that player's
            // CameraSwitch setting is Far, it swaps to the opposite side.
            if (this.networkSession.Network != null)
            {
                if (PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                    cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                else
                    cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Far)
                {
                    if (PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                        cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                    else
                        cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                }

            }
            else
            {
                // Offline, the camera starts on the side to move, again swapped when the setting
                // is Far. Example: white to move with Far gives BlackId.
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                    cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                else
                    cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Far)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                        cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                    else
                        cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                }
            }
            // Light, status text and a render refresh follow, so the new view is drawn with
            // matching lighting.
            SetActiveLight();
            SetStatus();
            this.render.Unresolve();
        }

        /// <summary>
        /// Picks one of four light indices from whose turn it is and this board's PlayerColor. With
        /// black to move a black board gets 1 and any other gets 2; with white to move a white
        /// board gets 0 and any other gets 3. The light service is then moved to that light
        /// camera's position.
        /// </summary>
        private void SetActiveLight()
        {
            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
            {
                if (this.PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                {
                    cameraManager.ActiveLightIndex = 1;
                }
                else
                {
                    cameraManager.ActiveLightIndex = 2;
                }
                lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
            }
            else
            {
                if (this.PlayerColor == global::Pwned.Chess.PlayerColor.White)
                {
                    cameraManager.ActiveLightIndex = 0;
                }
                else
                {
                    cameraManager.ActiveLightIndex = 3;
                }
                lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
            }
        } 

        /// <summary>
        /// Chooses the camera.
        /// </summary>
        public void ChooseCamera()
        {
            // Called from move-animation handlers. Offline, Near puts the camera on the mover's
            // side and Far on the opposite one; any other setting leaves the camera where it is.
            // The light index copied from the camera is replaced just below.
            if (this.networkSession.Network == null)
            {
                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Near)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                        cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                    else
                        cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                    cameraManager.ActiveLightIndex = cameraManager.ActiveCameraIndex;
                    lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
                }
                else if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Far)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                        cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                    else
                        cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                    cameraManager.ActiveLightIndex = cameraManager.ActiveCameraIndex; 
                    lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
                }
                // Overrides the light chosen above in every offline case: black to move gets light
                // 1, white gets light 0.
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                {
                    cameraManager.ActiveLightIndex = 1;
                    lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
                }
                else
                {
                    cameraManager.ActiveLightIndex = 0;
                    lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
                }
            }
            else
            {
                // Networked, camera and light change only on the local player's turn, so the view
                // stays put while the remote move is awaited. SetActiveLight runs in either case.
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor)
                {
                    if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Near)
                    {
                        if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                        {
                            cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                            cameraManager.ActiveLightIndex = cameraManager.BlackId;
                        }
                        else
                        {
                            cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                            cameraManager.ActiveLightIndex = cameraManager.WhiteId;
                        }
                    }
                    else if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).CameraSwitch == Settings.CameraSwitchEnum.Far)
                    {
                        if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                        {
                            cameraManager.ActiveCameraIndex = cameraManager.WhiteId;
                            cameraManager.ActiveLightIndex = cameraManager.WhiteId;
                        }
                        else
                        {
                            cameraManager.ActiveCameraIndex = cameraManager.BlackId;
                            cameraManager.ActiveLightIndex = cameraManager.BlackId;
                        }
                    }
                    lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
                }
                SetActiveLight();
            }
            // Cursor visibility follows the ShowCursor setting of ActivePlayerIndex. The scene is
            // then marked for re-rendering, the status is refreshed and the pointer is forced onto
            // the cursor square.
            if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).ShowCursor == Settings.ShowCursorEnum.No)
                cursor.Deactivate();
            else
                cursor.Activate();
            this.render.Unresolve();
            SetStatus();
            MoveMouse(true);
        }
        /// <summary>
        /// Sets the status.
        /// </summary>
        public void SetStatus()
        {
            // Does nothing once the game has left InProgress, so status text set for a finished
            // game stays as it is.
            if (GameLibrary.ChessGame.GameBoard.State.GameState != global::Pwned.Chess.GameStatus.InProgress) return;
            string player = GameLibrary.ChessGame.GameBoard.State.WhosTurn.ToString();
            string black = GetPlayerFor(this.blackPlayerIndex);
            string white = GetPlayerFor(this.whitePlayerIndex);
            // In single player the opponent's name becomes "Computer"; which side gets it depends
            // on PlayerColor.
            if (singlePlayer)
            {
                if (PlayerColor == PlayerColor.Black)
                    white = "Computer";
                else
                    black = "Computer";
            }
            // Names the side to move. Without a tag the name becomes the guest string, or the
            // guest format filled with the other side's name. Example: black to move, no black tag
            // and a white tag gives SomeguysGuest formatted with the white tag.
            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor.Black)
            {
                if (black == "")
                {
                    if (white == "")
                        player = Strings.Guest;
                    else
                        player = string.Format(Strings.SomeguysGuest, white);
                }
                else
                    player = black;
            }
            else if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor.White)
            {
                if (white == "")
                {
                    if (black == "")
                        player = Strings.Guest;
                    else
                        player = string.Format(Strings.SomeguysGuest, black);
                }
                else
                    player = white;

            }
            // In setup mode the bar is deactivated first and then reactivated with setup text.
            // Networked, this text tracks the sit-down handshake, which needs exactly two gamers
            // and everyone ready.
            if (boardState == BoardStates.Setup)
            {
                status.Deactivate();
                if (this.networkSession.Network != null)
                {
                    if (this.networkSession.Network.AllGamers.Count == 2)
                    {

                        if (this.networkSession.Network.IsEveryoneReady == false)
                        {
                            if (!this.networkSession.Network.LocalGamers[0].IsReady)
                            {
                                status.Activate("You need to sit down");
                            }
                            else
                            {
                                string opponent;
                                if (this.networkSession.Network.RemoteGamers.Count > 0)
                                {
                                    opponent = this.networkSession.Network.RemoteGamers[0].Gamertag;
                                }
                                else
                                {
                                    opponent = "???";
                                }
                                status.Activate("Waiting for " + opponent + " to sit");

                            }
                        }
                    }
                    else
                    {
                        status.Activate(Strings.AwaitingOpponentFromNetwork);
                    }
                }
                else
                {
                    status.Activate("Board setup mode, not a game");
                }
            }
            else if (this.networkSession.Network != null)
            {
                // Networked play waits for a second gamer. Once everyone is ready the bar says
                // whose turn it is, naming the first remote gamer or "???". Before that it repeats
                // the sit-down messages used in setup.
                if (this.networkSession.Network.AllGamers.Count < 2)
                {
                    status.Activate(Strings.AwaitingOpponentFromNetwork);

                }
                else if (this.networkSession.Network.IsEveryoneReady == true)
                {
                    if (this.PlayerColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                    {
                        status.Activate(Strings.ItsYourTurn);

                    }
                    else
                    {
                        string gt;
                        if (this.networkSession.Network.RemoteGamers.Count > 0)
                        {
                            gt = this.networkSession.Network.RemoteGamers[0].Gamertag;
                        }
                        else
                        {
                            gt = "???";
                        }
                       
                        status.Activate(string.Format(Strings.WaitingForSomeguyToMove, gt));
                    }
                }
                else
                {
                    if (!this.networkSession.Network.LocalGamers[0].IsReady)
                    {
                        status.Activate("You need to sit down");
                    }
                    else
                    {
                        string opponent;
                        if (this.networkSession.Network.RemoteGamers.Count > 0)
                        {
                            opponent = this.networkSession.Network.RemoteGamers[0].Gamertag;
                        }
                        else
                        {
                            opponent = "???";
                        }
                        status.Activate("Waiting for " + opponent + " to sit");

                    }
                }
            }
            else
                status.Activate(string.Format(Strings.WaitingForSomeguyToMove, player));
            // Offline games fall through to the waiting message with the mover's name built above.
            // Whatever text was set, the bar is hidden while Pwned.Animating is set.
            if (Pwned.Animating)
                status.Visible = false;
        }
        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        public void Deactivate()
        {
            // Only input stops; Visible stays on, so the board keeps drawing beneath menus and the
            // promote menu.
            Enabled = false;
        }

        /// <summary>
        /// Mains the menu selected.
        /// </summary>
        /// <param name="playerIndex">Index of the player.</param>
        private void MainMenuSelected(PlayerIndex playerIndex)
        {
            // Input stops before the overlay opens. A game in progress opens the main menu for the
            // pad that asked; a finished game reopens the game-over screen.
            Deactivate();
            if (GameLibrary.ChessGame.GameBoard.State.GameState == global::Pwned.Chess.GameStatus.InProgress)
            {
                mainmenu.Activate(playerIndex);
                
            }
            else
                gameover.Activate();
        }

        /// <summary>
        /// Slots 0 and 1 hold the two square textures in use, filled by SetBoard. Both drawing
        /// paths choose between the slots by square parity.
        /// </summary>
        private Texture2D[] boardTextures = new Texture2D[2];

        /// <summary>
        /// Sets the board.
        /// </summary>
        /// <param name="b">The b.</param>
        public void SetBoard(Settings.Boards b)
        {
            // The Boards value packs two choices: the quotient by 4 picks from whiteTextures into
            // slot 0, and the remainder picks from blackTextures into slot 1. Example: value 6
            // gives 6 / 4 = 1 and 6 % 4 = 2, so whiteTextures[1] and blackTextures[2]. LoadContent
            // must already have filled both four-entry arrays, so values range 0–15.
            int index = (int)b;
            int hiIndex;
            int lowIndex;
            hiIndex = index / 4;

            lowIndex = index % 4;
            boardTextures[0] = whiteTextures[hiIndex];
            boardTextures[1] = blackTextures[lowIndex];
        }

        /// <summary>
        /// Cursor square, 0–63 or -1 for none. It starts at -1, and PostInit moves it to 36.
        /// </summary>
        private int mouseOverSquareId = -1;
        /// <summary>
        /// Square of the selected piece, or -1 when nothing is selected. SquareClicked sets it;
        /// MakeMoveTo, the reset methods and StartGame clear it.
        /// </summary>
        private int sourceSquareId = -1;
        /// <summary>
        /// Resets the board.
        /// </summary>
        public void ResetBoard()
        {
            // Clears the selection and the move flags, then restores the library board. Everything
            // else is then rebuilt from that board in order: camera for the side to move, check
            // state, piece models, highlights. The game-over overlay is hidden if there is one.
            sourceSquareId = -1;
            this.HasMoved = false;
            this.DrawAvailable = false;
            GameLibrary.ResetBoard();
            ChooseCameraStart();
            check.CheckForCheck();
            pieceManager.SetupPieces();
            Highlighter.Update();
            if (gameover != null)
            {
                gameover.Visible = false;
                gameover.Enabled = false;
            }
        }

        /// <summary>
        /// Resets the board2.
        /// </summary>
        public void ResetBoard2()
        {
            // Runs the same refresh without resetting the library board, the selection, HasMoved
            // or the highlights, for when the library already holds the position to show.
            ChooseCameraStart();
            this.DrawAvailable = false;
            check.CheckForCheck();
            pieceManager.SetupPieces();
            if (gameover != null)
            {
                gameover.Visible = false;
                gameover.Enabled = false;
            }
        }

        /// <summary>
        /// Gets or sets the index of the mouse over square.
        /// </summary>
        /// <value>The index of the mouse over square.</value>
        public int MouseOverSquare
        {
            get
            {
                return mouseOverSquareId;
            }
            set
            {
                mouseOverSquareId = value;
            }
        }

        /// <summary>
        /// Gets or sets the index of the source square.
        /// </summary>
        /// <value>The index of the source square.</value>
        public int SourceSquare
        {
            get
            {
                return sourceSquareId;
            }
            set
            {
                sourceSquareId = value;
            }
        }



        /// <summary>
        /// Loads the content.
        /// </summary>
        protected override void LoadContent()
        {

            // Loads the board model, effects and sprite sheets. The loop reads files numbered 1 to
            // 4 into array slots 0 to 3, which SetBoard then indexes.
            ContentManager content = Game.Content;

            board.model = content.Load<Model>(@"Models\board");
            spriteBatch = new SpriteBatch(GraphicsDevice);
            solidTexture = content.Load<Texture2D>(@"Textures\blank");
            effect = Game.Content.Load<Effect>(@"Shaders\board_high");
            solid2deffect = Game.Content.Load<Effect>(@"Shaders\solid_2d");
            board2deffect = Game.Content.Load<Effect>(@"Shaders\board_2d");
            rankAndFileTexture = Game.Content.Load<Texture2D>(@"Textures\spritesheet");
            rankAndFileTextureA = Game.Content.Load<Texture2D>(@"Textures\spritesheetA");
            rankAndFileTextureB = Game.Content.Load<Texture2D>(@"Textures\spritesheetB");
            for (int i = 1; i < 5; i++)
            {
                whiteTextures[i - 1] = content.Load<Texture2D>(@"Textures\boards\white" + i.ToString());
                blackTextures[i - 1] = content.Load<Texture2D>(@"Textures\boards\black" + i.ToString());
            }
        }

        /// <summary>
        /// Determines whether [is standard board].
        /// </summary>
        /// <returns></returns>
        public bool IsStandardBoard()
        {
            // Compares the current library board with a freshly built initial state through
            // Board.Equals. StartGame uses the result to decide whether to ask before starting
            // from a custom layout.
            global::Pwned.Chess.Board sb = global::Pwned.Chess.Util.InitialGameState();
            return GameLibrary.ChessGame.GameBoard.Equals(sb);
        }

        private SpriteBatch spriteBatch;
        /// <summary>
        /// 
        /// </summary>
        private IPwnedRender render;
        private PlayerColor playerColor;
        /// <summary>
        /// 
        /// </summary>
        private IPwnedStatusBar status;
        /// <summary>
        /// 
        /// </summary>
        private IPwnedDebug debug;
        /// <summary>
        /// 
        /// </summary>
        private IPwnedMessageBox messagebox;
        /// <summary>
        /// Set by Draw2DModel each frame. Its size is 8 × sSize, and its Left and Top are the
        /// centre of the top-left drawn square, because square sprites are drawn around their
        /// centres.
        /// </summary>
        private Rectangle boardRec;
        /// <summary>
        /// Side length of one 2D square in pixels. Draw2DModel computes it, and MoveMouse uses it
        /// to place the pointer.
        /// </summary>
        private int sSize;
        private Texture2D solidTexture;
        private IPwnedCursor cursor;
        private IPwnedSkybox skybox;
        /// <summary>
        /// 
        /// </summary>
        private GameTime lastGameTime;
        private IMessageDisplay messageDisplay;

        /// <summary>
        /// Starts the game.
        /// </summary>
        /// <param name="singlePlayer">if set to <c>true</c> [single player].</param>
        public void StartGame(bool singlePlayer)
        {
            
            // Records the mode and clears the selection and HasMoved before checking the layout.
            this.singlePlayer = singlePlayer;
            sourceSquareId = -1;
            this.HasMoved = false;
            bool standard = IsStandardBoard();
            // A non-standard layout turns input off and asks the player. The first handler resets
            // to the initial layout, the second keeps the custom one; both reactivate unless the
            // main menu is showing, and then call StartingMove. The box does not block, so the
            // rest of StartGame runs at once, and the StartingMove call below is skipped so the
            // computer starts only from the box.
            if (!standard)
            {
                this.Deactivate();
                this.messagebox.Activate(ThisPlayerIndex, Strings.BoardLayoutIsNotStandard, 
                    delegate(object o, EventArgs a)
                    {
                        this.ResetBoard();
                        this.ChooseCameraStart();
                        if (!mainmenu.Visible)
                        {
                            Activate();
                        }
                        this.StartingMove();
                    },
                    delegate(object o, EventArgs a)
                    {
                        if (!mainmenu.Visible)
                        {
                            Activate();
                        }
                        this.StartingMove();
                    }

                    );
            }
            // Settings load before ShowCursor is read, so the cursor follows the players' stored
            // settings.
            LoadSettings();
            lightManager.SetCameraPosition(cameraManager.ActiveLightCamera.Position);
            if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).ShowCursor == Settings.ShowCursorEnum.No)
                cursor.Deactivate();
            else
                cursor.Activate();
            SetStatus();
            if (standard)
            {
                StartingMove();
            }
        }

        private void StartingMove()
        {
            // Starts the computer when it moves first, that is in single player when the side to
            // move is not PlayerColor. Otherwise the human starts and nothing happens.
            if(this.singlePlayer)
            {
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn != this.PlayerColor)
                    single.Activate();
            }
        }

        public void LoadSettings()
        {
            // Each assigned controller gets its own stored settings if signed in, or the main
            // controller's stored settings if not. The result is always stored under the player's
            // own index, so SettingsFor can be asked per controller. Sides with -1 are skipped.
            if (blackPlayerIndex != -1)
            {
                if (this.IsSignedIn((PlayerIndex)blackPlayerIndex))
                {
                    Pwned.SetSettingsFor((PlayerIndex)blackPlayerIndex, storage.LoadSettings((PlayerIndex)blackPlayerIndex));
                }
                else
                {
                    Pwned.SetSettingsFor((PlayerIndex)blackPlayerIndex, storage.LoadSettings((PlayerIndex)Pwned.MainController));
                }
            }
            if (whitePlayerIndex != -1)
            {
                if (this.IsSignedIn((PlayerIndex)whitePlayerIndex))
                {

                    Pwned.SetSettingsFor((PlayerIndex)whitePlayerIndex, storage.LoadSettings((PlayerIndex)whitePlayerIndex));

                }
                else
                {
                    Pwned.SetSettingsFor((PlayerIndex)whitePlayerIndex, storage.LoadSettings((PlayerIndex)Pwned.MainController));
                }
            }
        }

        /// <summary>
        /// A press counts only on the update where the key goes down: it must be down now and up in
        /// the input service's previous state. Holding a key therefore moves the cursor once.
        /// </summary>
        private bool IsNewKeyPress(Keys key)
        {
            // Read the current state of the keyboard and gamepad and store it
            KeyboardState keyboardState = Keyboard.GetState();

            // Has the user pressed the button or key during this update?
            if (keyboardState.IsKeyDown(key))
                return pwnedInput.PreviousKeyboardState.IsKeyUp(key);
            return false;
        }

        /// <summary>
        /// Completes the promotion.
        /// </summary>
        /// <param name="p">The p.</param>
        public void CompletePromotion(PieceType p)
        {
            // Order matters. The piece model is swapped first, then the promotion is committed in
            // the game library, which passes the turn and can end the game; then check is
            // re-evaluated and the computer is started if it is now its turn.
            this.pieceManager.PromotePiece(promoteTarget.To.SqNum, p);
            MoveResult moveResult = GameLibrary.ChessGame.CompletePromotion(promoteTarget, p);
            this.check.CheckForCheck();
            if (this.singlePlayer && (moveResult & MoveResult.EndGame) != MoveResult.EndGame)
            {
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn != this.PlayerColor)
                    single.Activate();
            }
            // Piece models are rebuilt from the library after the promotion, whether or not the
            // game ended; HandleEndGame then shows any result.
            pieceManager.ResetPieces();
            if ((moveResult & MoveResult.EndGame) == MoveResult.EndGame)
            {
                HandleEndGame();
            }
        }

        /// <summary>
        /// Finishes the promotion.
        /// </summary>
        /// <param name="p">The p.</param>
        public void FinishPromotion(PieceType p)
        {
            // Receives the player's choice from the promote menu. The choice is applied locally,
            // sent to the network peer, and then input is turned back on, since DoPromote turned
            // it off while the menu was open.
            CompletePromotion(p);
            networkSession.CompletePromotion(p);
            this.Enabled = true;

        }
        private void SetRotation(float r)
        {
            // Board and pieces get the same Y rotation so the pieces stay on their squares.
            board.Rotation = new Vector3(0, r, 0);
            pieceManager.Yrot(r);
        }

        private void Cast2DRay()
        {


            // Converts the cursor square into the world point the light aims at in 2D mode.
            // Example: square 10 is row 1, column 2, giving (7 - 2 - 4, 0, -1) + (0.5, 1.075, 3.5)
            // = (1.5, 1.075, 2.5). With no cursor square the target is kept.
            if (mouseOverSquareId > -1)
            {
                int r, l;
                r = mouseOverSquareId / 8;
                l=mouseOverSquareId % 8;
                Vector3 at = new Vector3(7 - l - 4, 0, 0 - r);
                at += new Vector3(0.5f, 1.075f, 3.5f);

                targetMouse = at;
                UpdateTargetLightPosition();
            }
            // On the local player's networked turn, the cursor square is sent so the remote side
            // can follow it.
            if (this.networkSession.Network != null && PlayerColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
            {
                this.networkSession.UpdateMouseTarget(mouseOverSquareId);
            }


        }

        /// <summary>
        /// 
        /// </summary>
        private Vector3 targetMouse = Vector3.Zero;

        private void SelectCursorSquare()
        {
            // Reverses the mapping in Cast2DRay. The target point is unrotated by the board's Y
            // rotation, floored to a grid cell and turned into a square number. Example: (1.5, y,
            // 2.5) at rotation 0 gives x = 4 + 1 = 5 and z = 3 - 2 = 1, so 7 - 5 + 8 = 10. Points
            // outside the 8×8 grid leave the cursor unchanged.
            Vector3 screenCenter = Vector3.Transform(this.targetMouse,
                Matrix.CreateRotationY(
                -1.0f * board.Rotation.Y));

            
            int x, z;
            x = 4 + Convert.ToInt32(Math.Floor(screenCenter.X));
            z = 3 - Convert.ToInt32(Math.Floor(screenCenter.Z));
            if (z > -1 && z < 8 && x > -1 && x < 8)
            {
                mouseOverSquareId = 7 - x + z * 8;
                Highlighter.Update();
            }
        }

        /// <summary>
        /// Screen position last projected by MoveMouse in 3D mode.
        /// </summary>
        Vector3 lastPos = Vector3.Zero;

        /// <summary>
        /// Builds a ray from the mouse by unprojecting its screen position at depth 0 and depth 1
        /// through the active camera. The ray's hit on a horizontal plane just above the board
        /// becomes the light target.
        /// </summary>
        private void CastRay()
        {

            // obtain the mouse state
            MouseState mouseState = Mouse.GetState();

            // setup the unproject parameters
            // p1, p2 used for the ray cast
            Vector3 p1 = GraphicsDevice.Viewport.Unproject(new Vector3(
                              (float)mouseState.X,
                              (float)mouseState.Y, 0.0f),
                              cameraManager.ActiveCamera.Projection,
                              cameraManager.ActiveCamera.View, Matrix.Identity);
            Vector3 p2 = GraphicsDevice.Viewport.Unproject(new Vector3(
                              (float)mouseState.X,
                              (float)mouseState.Y, 1.0f),
                              cameraManager.ActiveCamera.Projection,
                              cameraManager.ActiveCamera.View, Matrix.Identity);
            // create the ray
            Ray mouseRay = new Ray(p1, Vector3.Normalize(p2 - p1));

            // setup a plane - Pushed... it's actually relative to the board
            float yOffset = 0.125f;
            // All three points share one height, so the plane is horizontal at board.Position.Y +
            // 0.125.
            Plane xzPlane = new Plane(
                new Vector3(0, board.Position.Y + yOffset, 0),
                new Vector3(1, board.Position.Y + yOffset, 0),
                new Vector3(0, board.Position.Y + yOffset, 1));

            // obtain the mouse co-ordinates with the plane
            float? xzmp = mouseRay.Intersects(xzPlane);

            // if the mouse is in a valid position, save it
            if (xzmp.HasValue)
            {
                // Intersects returns the distance along the normalized direction, so position +
                // direction × distance is the hit point. A ray parallel to the plane, or one
                // pointing away from it, gives null and the target is kept.
                targetMouse = mouseRay.Position +
                    mouseRay.Direction * xzmp.Value;
                
                
                
                UpdateTargetLightPosition();

                // The square sent is the current mouseOverSquareId; the hit point does not change
                // it here.
                if (PlayerColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                {
                    this.networkSession.UpdateMouseTarget(mouseOverSquareId);
                }
            }


        }

        public void UpdateTargetLightPosition()
        {
            // The light animates toward the new target rather than jumping to it.
            lightManager.AnimateTargetTo(this.targetMouse);
        }

        private void SquareCleared()
        {
            // Setup only. Empties the cursor square unless it holds a king, in which case a
            // message is shown. Attack moves are regenerated so legality and highlights match the
            // new board, piece models are rebuilt, and a selection on the cleared square is
            // dropped. An empty square passes the king test and is cleared too.
            if (boardState == BoardStates.Setup)
            {
                if (mouseOverSquareId > -1)
                {
                    global::Pwned.Chess.Square s = new global::Pwned.Chess.Square(mouseOverSquareId);
                    global::Pwned.Chess.PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(s);
                    if (p != global::Pwned.Chess.PieceType.King)
                    {
                        GameLibrary.ChessGame.GameBoard.ClearSquare(s);
                        GameLibrary.ChessGame.GameBoard.GenerateAttackMoves();
                        pieceManager.SetupPieces();
                        if (mouseOverSquareId == sourceSquareId)
                        {
                            sourceSquareId = -1;
                            Highlighter.Update();
                        }
                    }
                    else
                    {
                        this.messageDisplay.ShowMessage("You can not delete kings");
                    }
                }
            }
        }
        /// <summary>
        /// How many moves back from the end of MoveHistory the history view stands, 0 being the
        /// last move.
        /// </summary>
        private int whichLastMove = 0;
        /// <summary>
        /// True when the last history step replayed a move, false when it undid one. The Y-button
        /// handler uses it to decide whether the next step reuses the same index.
        /// </summary>
        private bool goingForward;
        /// <summary>
        /// Move result stored before DoPromote in the non-capture path of MakeMoveTo.
        /// </summary>
        private global::Pwned.Chess.MoveResult promoteResult;
        private Texture2D rankAndFileTexture;
        private Texture2D rankAndFileTextureA;
        private Texture2D rankAndFileTextureB;

        private void ShowLastMove(bool forward)
        {

            // Animates one history entry without changing the library: the move whichLastMove
            // places from the end is replayed when forward is true and undone otherwise. An empty
            // history skips this and only refreshes the render.
            if (GameLibrary.ChessGame.MoveHistory.Count > 0)
            {
                global::Pwned.Chess.Move move = GameLibrary.ChessGame.MoveHistory[GameLibrary.ChessGame.MoveHistory.Count - (1 + whichLastMove)];

                if (forward)
                {
                    // Replaying turns the pawn model into the promoted piece before it moves;
                    // undoing turns it back into a pawn on its destination.
                    if ((move.Result & MoveResult.PromotePawn) == MoveResult.PromotePawn)
                    {
                        pieceManager.PromotePiece(move.From.SqNum, move.PromotePiece);
                    }
                    pieceManager.PieceAt(move.From.SqNum).DestSquare = move.To.SqNum;


                    // A castle moves a second piece, chosen by the mover's destination: 6 moves
                    // the piece on 7 to 5, 2 moves 0 to 3, 58 moves 56 to 59, and 62 moves 63 to
                    // 61. Undoing runs each pair backwards.
                    if ((move.Result & MoveResult.Castle) == MoveResult.Castle)
                    {
                        if (move.To.SqNum == 6) pieceManager.PieceAt(7).DestSquare = 5;
                        if (move.To.SqNum == 2) pieceManager.PieceAt(0).DestSquare = 3;
                        if (move.To.SqNum == 58) pieceManager.PieceAt(56).DestSquare = 59;
                        if (move.To.SqNum == 62) pieceManager.PieceAt(63).DestSquare = 61;

                    }
                }
                else
                {
                    if ((move.Result & MoveResult.PromotePawn) == MoveResult.PromotePawn)
                    {
                        pieceManager.PromotePiece(move.To.SqNum, PieceType.Pawn);
                    }
                    pieceManager.PieceAt(move.To.SqNum).DestSquare = move.From.SqNum;


                    if ((move.Result & MoveResult.Castle) == MoveResult.Castle)
                    {
                        if (move.To.SqNum == 6) pieceManager.PieceAt(5).DestSquare = 7;
                        if (move.To.SqNum == 2) pieceManager.PieceAt(3).DestSquare = 0;
                        if (move.To.SqNum == 58) pieceManager.PieceAt(59).DestSquare = 56;
                        if (move.To.SqNum == 62) pieceManager.PieceAt(61).DestSquare = 63;
                    }


                }
                // Captures, en passant ones included, hide the piece when replaying and put it back
                // on its own square when undoing.
                if ((move.Result & MoveResult.EnPassentCapture) == MoveResult.EnPassentCapture)
                {
                    if (forward)
                        pieceManager.PieceAt((int)move.CapturedSquare).alive = false;
                    else
                        pieceManager.PlacePieceAt((int)move.CapturedSquare, move.CapturedPieceType, move.CapturedPlayerColor);
                }
                if ((move.Result & MoveResult.Capture) == MoveResult.Capture)
                {
                    if (forward)
                        pieceManager.PieceAt((int)move.CapturedSquare).alive = false;
                    else
                        pieceManager.PlacePieceAt((int)move.CapturedSquare, move.CapturedPieceType, move.CapturedPlayerColor);
                }

            }
            // Marks the scene for re-rendering so the changed piece targets are drawn.
            this.render.Unresolve();
        }

        /// <summary>
        /// Shows the this move.
        /// </summary>
        public void ShowThisMove()
        {
            // Ends history view for every controller and rebuilds the pieces from the library
            // board, which undoes whatever ShowLastMove animated.
            for (int i = 0; i < 4; i++)
            {
                showingLastMove[i] = false;
            }
            pieceManager.SetupPieces();
        }

        private bool IsSquareGood()
        {
            return IsThisSquareGood(mouseOverSquareId);
        }

        private bool IsThisSquareGood(int m)
        {
            // A square is good if it holds a piece of the side to move with at least one legal
            // move. When a piece is selected, a square is also good if it is one of that piece's
            // legal targets. A value of -1 fails the first test. Smart cursor moves and stick
            // picking land only on good squares.
            bool good = false;
            if (m > -1)
            {
                global::Pwned.Chess.Square s = global::Pwned.Chess.Util.Square(m);
                if (GameLibrary.ChessGame.GameBoard.GetColorAt(s) == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                {
                    ulong vm = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(s);
                    if (vm > 0)
                    {
                        return true;
                    }
                }
            }
            if (sourceSquareId > -1)
            {
                global::Pwned.Chess.Square ss = global::Pwned.Chess.Util.Square(sourceSquareId);
                // BB is the square's single-bit mask, so the AND is non-zero exactly when the
                // square is among the selected piece's moves.
                if ((global::Pwned.Chess.Util.Square(m).BB & GameLibrary.ChessGame.GameBoard.GetValidMovesBB(ss)) > 0)
                {
                    return true;
                }
            }
            return good;

        }

        private void SmartLeft()
        {
            // Jumps to the nearest good square in any column left of the cursor (a smaller
            // column), by straight-line distance, so the row may change. Only a strictly shorter
            // distance replaces a candidate, so ties keep the lowest index; with no candidate the
            // cursor stays. Example: from 36 (column 4, row 4), with good squares 33 (distance 3)
            // and 42 (column 2, row 5, about 2.24), it picks 42.
            bool good = false;
            int idx = mouseOverSquareId;

            if (!good)
            {
                mouseOverSquareId = idx;
                int x2 = idx % 8;
                int y2 = idx / 8;
                // 100 stands for "none found"; no two squares are farther apart than about 9.9.
                float shortest = 100;
                for (int xr = 0; xr < 64; xr++)
                {
                    int xo = xr % 8;
                    int yo = xr / 8;

                    if (xo < x2 && IsThisSquareGood((yo) * 8 + xo))
                    {

                        float d = Vector2.Distance(new Vector2(x2, y2), new Vector2(xo, yo));
                        if (d < shortest)
                        {
                            shortest = d;
                            mouseOverSquareId = xr;
                        }
                    }
                }
            }
        }

        private void DumbRight()
        {
            // One step right within the row; column 7 stays put.
            int x = mouseOverSquareId % 8;
            if (x < 7)
                mouseOverSquareId++;
        }

        private void DumbLeft()
        {
            // One step left within the row; column 0 stays put.
            int x = mouseOverSquareId % 8;
            if (x > 0)
                mouseOverSquareId--;
        }

        private void DumbUp()
        {
            // Up lowers the row by one, subtracting 8; row 0 stays put.
            int y = mouseOverSquareId / 8;
            if (y > 0)
                mouseOverSquareId -= 8;
        }

        private void DumbDown()
        {
            // Down raises the row by one, adding 8; row 7 stays put.
            int y = mouseOverSquareId / 8;
            if (y < 7)
                mouseOverSquareId += 8;
        }
        private void SmartRight()
        {
            int x;
            int y;
            // Mirror of SmartLeft: nearest good square in a larger column, with the same distance
            // and tie rules.
            bool good = false;
            int idx = mouseOverSquareId;

            if (!good)
            {
                mouseOverSquareId = idx;
                x = idx % 8;
                y = idx / 8;
                float shortest = 100;
                for (int xr = 0; xr < 64; xr++)
                {
                    int xo = xr % 8;
                    int yo = xr / 8;

                    if (xo > x && IsThisSquareGood(yo * 8 + xo))
                    {
                        float d = Vector2.Distance(new Vector2(x, y), new Vector2(xo, yo));
                        if (d < shortest)
                        {
                            shortest = d;
                            mouseOverSquareId = xr;
                        }
                    }
                }
            }
        }

        private bool SmartMover()
        {
            // Smart jumps are used only while playing with SimpleSelector Off and, when networked,
            // only on the local turn. Setup mode, the simple selector and the opponent's turn use
            // single steps.
            if (this.boardState == BoardStates.Playing &&
                Pwned.SettingsFor(ThisPlayerIndex).SimpleSelector == Settings.SimpleSelectorEnum.Off)
            {
                if (this.networkSession.Network != null)
                {
                    if (this.playerColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private void SquareLeft()
        {
            // Maps the Left key to a board direction from the camera rotation. Within π/4 of 0 it
            // moves up, within π/4 of ±π down, between -3π/4 and -π/4 left, and between π/4 and
            // 3π/4 right. The tests are strict, so a rotation of exactly 0 or on a boundary
            // matches no branch and the cursor stays.
            float qd = (float)-System.Math.PI / 4.0f;
            float tqd = -3.0f * (float)System.Math.PI / 4.0f;
            float qu = (float)System.Math.PI / 4.0f;
            float tqu = 3.0f * (float)System.Math.PI / 4.0f;
            if ((cameraManager.Rot < 0 && cameraManager.Rot > qd) ||
                (cameraManager.Rot > 0 && cameraManager.Rot < qu))
            {
                if (this.SmartMover())
                    SmartUp();
                else
                    DumbUp();

            }
            else if ((cameraManager.Rot < tqd &&
                cameraManager.Rot > -(float)System.Math.PI) || (cameraManager.Rot > tqu && cameraManager.Rot < (float)System.Math.PI))
            {
                if (this.SmartMover())
                    SmartDown();
                else
                    DumbDown();
            }
            else if (cameraManager.Rot < qd && cameraManager.Rot > tqd)
            {
                if (this.SmartMover())
                    SmartLeft();
                else
                    DumbLeft();

            }
            else if (cameraManager.Rot > qu && cameraManager.Rot < tqu)
            {
                if (this.SmartMover())
                    SmartRight();
                else
                    DumbRight();
            }

            // The pointer is placed before the highlight update here; the other arrow handlers do
            // these two calls the other way round.
            MoveMouse(false);
            Highlighter.Update();
        }

        public void MoveMouse(bool force)
        {

            // Skips while a menu or the game-over screen is up, so the pointer is not moved
            // beneath them.
            if (mainmenu.Visible)
                return;
            if (options.Visible)
                return;
            if (slots.Visible)
                return;
            if (state.Visible)
                return;
            if (gameover.Visible)
                return;
            // In 3D, finds the board mesh whose name, after its first three characters, parses to
            // the cursor square. It projects that mesh's bounding-sphere centre to the screen,
            // with the board lifted 0.25 and rotated by its Yrot. If no mesh matches, such as for
            // -1, the board origin is projected instead.
            if (render.Dimensions == Settings.DimensionsEnum.Three)
            {
                Vector3 at = board.Position;
                foreach (ModelMesh mesh in board.model.Meshes)
                {
                    int index = Convert.ToInt16(mesh.Name.Substring(3));
                    if (index == mouseOverSquareId)
                    {
                        at = mesh.BoundingSphere.Center;
                        break;
                    }
                }
                Vector3 y1 = board.Position;
                y1.Y += 0.25f;
                Vector3 p = this.GraphicsDevice.Viewport.Project(at,
                    cameraManager.ActiveCamera.Projection,
                    cameraManager.ActiveCamera.View, Matrix.Identity * Matrix.CreateTranslation(y1) * Matrix.CreateRotationY(board.Yrot));
                lastPos = p;

                int x = (int)p.X;
                int y = (int)p.Y;

                // Both the system pointer and the drawn cursor move. force writes ForceCursorPos,
                // otherwise CursorPos is written; CastRay then updates the light target from the
                // new pointer.
                Mouse.SetPosition(x, y);
                if (!force)
                    pwnedCursor.CursorPos = new Vector2((float)x, (float)y);
                else
                    pwnedCursor.ForceCursorPos = new Vector2((float)x, (float)y);


                CastRay();
            }
            else
            {
                int x, y;
                // In 2D, camera indices 0 and 3 use the board unflipped and other indices mirror
                // both axes, which agrees with Draw2DModel for indices 0 to 3. boardRec.Left +
                // column × sSize is already the square's centre. Example: sSize 80, square 10,
                // camera 1 gives column 7 - 2 = 5 and row 7 - 1 = 6, so (Left + 400, Top + 480).
                if (cameraManager.ActiveCameraIndex == 0 || cameraManager.ActiveCameraIndex == 3)
                {
                    int xs = mouseOverSquareId % 8;
                    int ys = mouseOverSquareId / 8;
                    x = boardRec.Left + xs * sSize;
                    y = boardRec.Top + ys * sSize;


                }



                else
                {

                    int xs = mouseOverSquareId % 8;
                    int ys = mouseOverSquareId / 8;
                    xs = 7 - xs;
                    ys = 7 - ys;
                    x = boardRec.Left + xs * sSize;
                    y = boardRec.Top + ys * sSize;
                }

                Mouse.SetPosition(x, y);
                if (!force)
                    pwnedCursor.CursorPos = new Vector2((float)x, (float)y);
                else
                    pwnedCursor.ForceCursorPos = new Vector2((float)x, (float)y);

                Cast2DRay();

            }


        }

        private void SquareUp()
        {
            // Maps the Up key by camera rotation: near 0 it moves right, near ±π left, on the
            // negative quarter up, and on the positive quarter down.
            float qd = (float)-System.Math.PI / 4.0f;
            float tqd = -3.0f * (float)System.Math.PI / 4.0f;
            float qu = (float)System.Math.PI / 4.0f;
            float tqu = 3.0f * (float)System.Math.PI / 4.0f;
            if ((cameraManager.Rot < 0 && cameraManager.Rot > qd) ||
                (cameraManager.Rot > 0 && cameraManager.Rot < qu))
            {
                if (this.SmartMover())
                    SmartRight();
                else
                    DumbRight();

            }
            else if ((cameraManager.Rot < tqd &&
                    cameraManager.Rot > -(float)System.Math.PI) || (cameraManager.Rot > tqu && cameraManager.Rot < (float)System.Math.PI))
            {
                if (this.SmartMover())
                    SmartLeft();
                else

                    DumbLeft();
            }
            else if (cameraManager.Rot < qd && cameraManager.Rot > tqd)
            {
                if (this.SmartMover())
                    SmartUp();
                else
                    DumbUp();

            }
            else if (cameraManager.Rot > qu && cameraManager.Rot < tqu)
            {
                if (this.SmartMover())
                    SmartDown();
                else
                    DumbDown();
            }

            Highlighter.Update();
            MoveMouse(false);
        }

        private void SmartDown()
        {

            // Nearest good square in any row below the cursor (a larger row number), with the
            // distance and tie rules of SmartLeft.
            bool good = false;
            int idx = mouseOverSquareId;

            if (!good)
            {
                mouseOverSquareId = idx;
                int x = idx % 8;
                int y = idx / 8;
                float shortest = 100;
                for (int xr = 0; xr < 64; xr++)
                {
                    int yo = xr / 8;

                    if (yo > y && IsThisSquareGood((yo) * 8 + xr % 8))
                    {

                        float d = Vector2.Distance(new Vector2(x, y), new Vector2(xr % 8, yo));
                        if (d < shortest)
                        {
                            shortest = d;
                            mouseOverSquareId = xr;
                        }
                    }
                }
            }

        }

        private void SmartUp()
        {
            // Nearest good square in any row above the cursor (a smaller row number), with the
            // same rules.
            bool good = false;
            int idx = mouseOverSquareId;

            if (!good)
            {
                mouseOverSquareId = idx;
                int x = idx % 8;
                int y = idx / 8;
                float shortest = 100;
                for (int xr = 0; xr < 64; xr++)
                {
                    int yo = xr / 8;

                    if (yo < y && IsThisSquareGood((yo) * 8 + xr % 8))
                    {

                        float d = Vector2.Distance(new Vector2(x, y), new Vector2(xr % 8, yo));
                        if (d < shortest)
                        {
                            shortest = d;
                            mouseOverSquareId = xr;
                        }
                    }
                }
            }
        }

        private void SquareDown()
        {

            // Maps the Down key by camera rotation: near 0 it moves left, near ±π right, on the
            // negative quarter down, and on the positive quarter up.
            float qd = (float)-System.Math.PI / 4.0f;
            float tqd = -3.0f * (float)System.Math.PI / 4.0f;
            float qu = (float)System.Math.PI / 4.0f;
            float tqu = 3.0f * (float)System.Math.PI / 4.0f;
            if ((cameraManager.Rot < 0 && cameraManager.Rot > qd) ||
                (cameraManager.Rot > 0 && cameraManager.Rot < qu))
            {
                if (this.SmartMover())
                    SmartLeft();
                else
                    DumbLeft();

            }
            else if ((cameraManager.Rot < tqd &&
            cameraManager.Rot > -(float)System.Math.PI) || (cameraManager.Rot > tqu && cameraManager.Rot < (float)System.Math.PI))
            {
                if (this.SmartMover())
                    SmartRight();
                else

                    DumbRight();
            }
            else if (cameraManager.Rot < qd && cameraManager.Rot > tqd)
            {
                if (this.SmartMover())
                    SmartDown();
                else
                    DumbDown();

            }
            else if (cameraManager.Rot > qu && cameraManager.Rot < tqu)
            {
                if (this.SmartMover())
                    SmartUp();
                else

                    DumbUp();
            }

            Highlighter.Update();
            MoveMouse(false);
        }

        private int GoodSquare()
        {
            // With nothing selected and the cursor on the board, returns the lowest-numbered
            // square holding a movable piece of the side to move; otherwise it returns -1.
            if (sourceSquareId == -1)
            {
                if (mouseOverSquareId > -1)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        global::Pwned.Chess.Square s = global::Pwned.Chess.Util.Square(i);
                        if (GameLibrary.ChessGame.GameBoard.GetColorAt(s) == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                        {
                            ulong vm = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(s);
                            if (vm > 0)
                            {
                                return i;
                            }
                        }
                    }
                }
            }
            return -1;
        }
        private void SquareRight()
        {
            // Maps the Right key by camera rotation: near 0 it moves down, near ±π up, on the
            // negative quarter right, and on the positive quarter left.
            float qd = (float)-System.Math.PI / 4.0f;
            float tqd = -3.0f * (float)System.Math.PI / 4.0f;
            float qu = (float)System.Math.PI / 4.0f;
            float tqu = 3.0f * (float)System.Math.PI / 4.0f;
            if ((cameraManager.Rot < 0 && cameraManager.Rot > qd) ||
                (cameraManager.Rot > 0 && cameraManager.Rot < qu))
            {
                if (this.SmartMover())
                    SmartDown();
                else
                    DumbDown();

            }
            else if ((cameraManager.Rot < tqd &&
                cameraManager.Rot > -(float)System.Math.PI) || (cameraManager.Rot > tqu && cameraManager.Rot < (float)System.Math.PI))
            {

                if (this.SmartMover())
                    SmartUp();
                else
                    DumbUp();
            }
            else if (cameraManager.Rot < qd && cameraManager.Rot > tqd)
            {
                if (this.SmartMover())
                    SmartRight();
                else
                    DumbRight();

            }
            else if (cameraManager.Rot > qu && cameraManager.Rot < tqu)
            {
                if (this.SmartMover())
                    SmartLeft();
                else
                    DumbLeft();
            }

            Highlighter.Update();
            MoveMouse(false);
        }


        /// <summary>
        /// Squares the clicked.
        /// </summary>
        private void SquareClicked()
        {


            if (boardState == BoardStates.Playing)
            {
                // A networked click counts only on the local turn and once both players are ready;
                // a single-player click counts only on the human's turn.
                if (this.networkSession.Network != null)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn != this.PlayerColor)
                        return;
                    if (this.networkSession.Network.IsEveryoneReady == false)
                        return;
                }
                if (this.singlePlayer)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn != this.PlayerColor)
                        return;
                }
                // With nothing selected, a piece of the side to move becomes the source if it has
                // legal moves; PieceType.All marks an empty square. The pickup flag is set before
                // the legal-move test, so a piece without moves is lifted but not selected. The
                // network peer learns of the source, the cursor spins and a cue plays.
                if (sourceSquareId == -1)
                {
                    if (mouseOverSquareId != -1)
                    {
                        global::Pwned.Chess.PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(new global::Pwned.Chess.Square(mouseOverSquareId));
                        if (p != global::Pwned.Chess.PieceType.All)
                        {
                            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == GameLibrary.ChessGame.GameBoard.GetColorAt(new global::Pwned.Chess.Square(mouseOverSquareId)))
                            {
                                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                                    pieceManager.PieceAt(mouseOverSquareId).Pickup = true;
                                ulong vm = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(new global::Pwned.Chess.Square(mouseOverSquareId));
                                if (vm > 0)
                                {
                                    sourceSquareId = mouseOverSquareId;
                                    this.networkSession.SourceClick(sourceSquareId);
                                    
                                    cursor.Spin();
                                    Highlighter.Update();
                                    this.pwnedSound.SoundBank.PlayCue("square_select");
                                }

                            }
                        }

                    }

                }
                else
                {
                    // With a source selected, clicking another own piece that has moves switches
                    // the selection. Any other square is tried as the move's destination. Clicking
                    // the source again keeps the selection and only lifts the piece again.
                    if (mouseOverSquareId != sourceSquareId)
                    {
                        if (mouseOverSquareId > -1)
                        {


                            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == GameLibrary.ChessGame.GameBoard.GetColorAt(new global::Pwned.Chess.Square(mouseOverSquareId)))
                            {
                                ulong vm = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(new global::Pwned.Chess.Square(mouseOverSquareId));
                                if (vm > 0)
                                {
                                    if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                                        pieceManager.PieceAt(mouseOverSquareId).Pickup = true;
                                    sourceSquareId = mouseOverSquareId;
                                    this.networkSession.SourceClick(sourceSquareId);
                                    Highlighter.Update();
                                    cursor.Spin();
                                    this.pwnedSound.SoundBank.PlayCue("square_select");
                                }
                            }
                            else
                            {
                                // The peer is told the destination before MakeMoveTo runs, so the
                                // call is made even when the move is then refused.
                                this.networkSession.DestClick(mouseOverSquareId);
                                
                                MakeMoveTo(mouseOverSquareId);

                            }
                        }
                    }
                    else
                    {
                        if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                            pieceManager.PieceAt(mouseOverSquareId).Pickup = true;
                    }
                }
            }
            else if (boardState == BoardStates.Setup)
            {
                // In setup, a click on any piece selects it whatever its colour. A click on an
                // empty square with nothing selected turns input off and opens the piece menu for
                // that square.
                if (sourceSquareId == -1)
                {
                    if (mouseOverSquareId != -1)
                    {
                        global::Pwned.Chess.PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(new global::Pwned.Chess.Square(mouseOverSquareId));
                        if (p != global::Pwned.Chess.PieceType.All)
                        {

                            if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                                pieceManager.PieceAt(mouseOverSquareId).Pickup = true;


                            sourceSquareId = mouseOverSquareId;
                            Highlighter.Update();
                            cursor.Spin();

                        }
                        else
                        {
                            this.Deactivate();
                            piecemenu.Activate(new global::Pwned.Chess.Square(mouseOverSquareId));

                        }

                    }

                }
                else
                {
                    // In a networked setup with two gamers present, moving the selected piece is
                    // ignored.
                    if (this.networkSession.Network != null)
                    {
                        if (this.networkSession.Network.AllGamers.Count == 2)
                        {
                            return;
                        }
                    }
                    if (mouseOverSquareId != -1)
                    {
                        if (sourceSquareId == mouseOverSquareId)
                        {
                            sourceSquareId = -1;
                        }
                        else
                        {
                            global::Pwned.Chess.Square ms = new global::Pwned.Chess.Square(mouseOverSquareId);
                            global::Pwned.Chess.Square ss = new global::Pwned.Chess.Square(sourceSquareId);
                            global::Pwned.Chess.PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(new global::Pwned.Chess.Square(mouseOverSquareId));
                            // Moving onto an empty square relocates the piece, unless it is a pawn
                            // landing on row 0 or row 7 (square number / 8). Example: a pawn moved
                            // to 60 gives 60 / 8 = 7, so it is refused with a message.
                            if (p == global::Pwned.Chess.PieceType.All)
                            {
                                global::Pwned.Chess.PieceType sp = GameLibrary.ChessGame.GameBoard.GetPieceAt(ss);
                                global::Pwned.Chess.PlayerColor c = GameLibrary.ChessGame.GameBoard.GetColorAt(ss);
                                bool pm = false;
                                if (sp == global::Pwned.Chess.PieceType.Pawn)
                                {
                                    if (ms.SqNum / 8 == 7)
                                        pm = true;
                                    if (ms.SqNum / 8 == 0)
                                        pm = true;
                                }
                                if (!pm)
                                {
                                    GameLibrary.ChessGame.GameBoard.ClearSquare(ss);
                                    GameLibrary.ChessGame.GameBoard.PlacePiece(sp, c, ms);
                                    GameLibrary.ChessGame.GameBoard.GenerateAttackMoves();
                                    pieceManager.SetupPieces();
                                    sourceSquareId = -1;
                                    this.render.Unresolve();
                                }
                                else
                                {
                                    this.messageDisplay.ShowMessage("You can not place pawns on back ranks");
                                }
                            }
                            else
                            {
                                global::Pwned.Chess.PieceType pp = GameLibrary.ChessGame.GameBoard.GetPieceAt(ss);
                                global::Pwned.Chess.PlayerColor pc = GameLibrary.ChessGame.GameBoard.GetColorAt(ss);
                                bool pm = false;
                                if (pp == global::Pwned.Chess.PieceType.Pawn)
                                {
                                    if (ms.SqNum / 8 == 7)
                                        pm = true;
                                    if (ms.SqNum / 8 == 0)
                                        pm = true;
                                }

                                // Moving onto an occupied square swaps the two pieces, unless
                                // either pawn would land on row 0 or 7. Two identical pieces of
                                // one colour would swap to no effect, so the click moves the
                                // selection to the clicked square instead.
                                if (!pm)
                                {
                                    if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                                        pieceManager.PieceAt(mouseOverSquareId).Pickup = true;
                                    global::Pwned.Chess.PieceType mp = GameLibrary.ChessGame.GameBoard.GetPieceAt(ms);
                                    if (mp != global::Pwned.Chess.PieceType.All)
                                    {
                                        global::Pwned.Chess.PlayerColor mc = GameLibrary.ChessGame.GameBoard.GetColorAt(ms);
                                        pm = false;
                                        if (mp == global::Pwned.Chess.PieceType.Pawn)
                                        {
                                            if (ss.SqNum / 8 == 7)
                                                pm = true;
                                            if (ss.SqNum / 8 == 0)
                                                pm = true;
                                        }
                                        if (!pm)
                                        {
                                            if (mp != pp || (mp == pp && pc != mc))
                                            {
                                                GameLibrary.ChessGame.GameBoard.ClearSquare(ss);
                                                GameLibrary.ChessGame.GameBoard.ClearSquare(ms);
                                                GameLibrary.ChessGame.GameBoard.PlacePiece(pp, pc, ms);
                                                GameLibrary.ChessGame.GameBoard.PlacePiece(mp, mc, ss);
                                                GameLibrary.ChessGame.GameBoard.GenerateAttackMoves();
                                                sourceSquareId = -1;
                                                pieceManager.SetupPieces();
                                                this.render.Unresolve();
                                            }
                                            else
                                            {
                                                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).MoveAnimation == Settings.MoveAnimationEnum.Yes)
                                                    pieceManager.PieceAt(mouseOverSquareId).Pickup = true;
                                                sourceSquareId = mouseOverSquareId;
                                                Highlighter.Update();
                                                cursor.Spin();
                                            }
                                        }
                                        else
                                        {
                                            this.messageDisplay.ShowMessage("You can not place pawns on back ranks");
                                        }
                                    }
                                }
                                else
                                {
                                    this.messageDisplay.ShowMessage("You can not place pawns on back ranks");
                                }
                            }

                        }

                    }
                    // Every setup click made with a selection spins the cursor and refreshes
                    // highlights, whatever the outcome.
                    cursor.Spin();

                    Highlighter.Update();

                }
            }
        }

        /// <summary>
        /// Gets the signed in tag.
        /// </summary>
        /// <param name="playerIndex">Index of the player.</param>
        /// <returns></returns>
        public string SignedInTag(PlayerIndex playerIndex)
        {
            // Returns the tag of the first signed-in gamer on the given controller, or null when
            // there is none.
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    return Gamer.SignedInGamers[i].Gamertag;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the signed in tag guest.
        /// </summary>
        /// <returns></returns>
        public string SignedInTagGuest()
        {
            // Takes the first signed-in gamer, on whichever controller.
            if (Gamer.SignedInGamers.Count > 0)
                return Gamer.SignedInGamers.First().Gamertag;
            else
                return Strings.Guest;
        }

        /// <summary>
        /// Determines whether [is signed in] [the specified player index].
        /// </summary>
        /// <param name="playerIndex">Index of the player.</param>
        /// <returns>
        /// 	<c>true</c> if [is signed in] [the specified player index]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsSignedIn(PlayerIndex playerIndex)
        {
            // True when any signed-in gamer is on the given controller; the loop keeps the last
            // match's position, but only whether one was found is used.
            int i;
            int ret = -1;
            for (i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    ret = i;
                }
            }
            if (ret > -1)
                return true;
            return false;
        }

        /// <summary>
        /// Does the promote.
        /// </summary>
        /// <param name="m">A <see cref="global::Pwned.Chess.Move"/> instance.</param>
        /// <param name="destSquareId">The dest square id.</param>
        private void DoPromote(global::Pwned.Chess.Move m, int destSquareId)
        {

            // Opens the piece choice for the human who is promoting and turns input off while the
            // menu is up. Networked, only the board whose colour is to move shows the menu. In
            // single player the computer's promotion completes at once as a queen, without a menu.
            pwnedSound.SoundBank.PlayCue("promote");
            if (this.networkSession.Network != null)
            {

                if (this.PlayerColor == global::Pwned.Chess.PlayerColor.Black && GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.Black)
                {
                    this.Deactivate();
                    promote.Activate(this);
                }
                else if (this.PlayerColor == global::Pwned.Chess.PlayerColor.White && GameLibrary.ChessGame.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.White)
                {
                    this.Deactivate();
                    promote.Activate(this);
                }
            }
            else
            {
                if (this.singlePlayer)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == this.PlayerColor)
                    {
                        this.Deactivate();
                        promote.Activate(this);
                    }
                    else
                    {
                        this.promoteTarget = m;

                        CompletePromotion(global::Pwned.Chess.PieceType.Queen);
                    }
                }
                else
                {
                    this.Deactivate();
                    promote.Activate(this);
                }
            }
            // promoteTarget is set last on every path, so CompletePromotion, which may run later
            // from FinishPromotion, finds the move. The computer branch also sets it before its
            // immediate CompletePromotion.
            this.promoteTarget = m;

        }

        /// <summary>
        /// Handles the end game.
        /// </summary>
        private void HandleEndGame()
        {
            // Reacts to the library's game state after a move. Checkmate, stalemate and draw each
            // turn input off, record stats and open the game-over screen; any other state changes
            // nothing.
            switch (GameLibrary.ChessGame.GameBoard.State.GameState)
            {
                case global::Pwned.Chess.GameStatus.Checkmate:
                    this.Deactivate();
                    // Networked, only the local player's stats are kept, in the system-link or
                    // live counters depending on the session type, and only when that player is
                    // signed in.
                    if (this.networkSession.Network != null)
                    {
                        if (this.IsSignedIn(this.ThisPlayerIndex))
                        {
                            Stats st = storage.LoadStats(this.ThisPlayerIndex);
                            if (this.networkSession.Network.SessionType == NetworkSessionType.SystemLink)
                            {
                                st.systemlinkFinished++;
                                if (GameLibrary.ChessGame.GameBoard.State.Winner == this.playerColor)
                                {
                                    // In a boss battle a win raises bossWins and sets
                                    // Pwned.IsBoss; a loss clears both unless the local settings
                                    // have Unbeatable set.
                                    if (this.BossBattle)
                                    {
                                        st.bossWins++;
                                        Pwned.IsBoss = true;
                                    }
                                    this.pwnedSound.SoundBank.PlayCue("win");
                                    st.systemlinkWon++;
                                }
                                else
                                {
                                    if (this.BossBattle && !Pwned.SettingsFor(this.ThisPlayerIndex).Unbeatable)
                                    {
                                        st.bossWins = 0;
                                        Pwned.IsBoss = false;
                                    }
                                    this.pwnedSound.SoundBank.PlayCue("lose");
                                    st.systemlinkLost++;
                                }
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }
                            else
                            {
                                st.liveFinished++;
                                if (GameLibrary.ChessGame.GameBoard.State.Winner == this.playerColor)
                                {
                                    if (this.BossBattle)
                                    {
                                        st.bossWins++;
                                        Pwned.IsBoss = true;
                                    }
                                    this.pwnedSound.SoundBank.PlayCue("win");

                                    st.liveWon++;
                                }
                                else
                                {
                                    if (this.BossBattle && !Pwned.SettingsFor(this.ThisPlayerIndex).Unbeatable)
                                    {
                                        st.bossWins = 0;
                                        Pwned.IsBoss = false;
                                    }
                                    this.pwnedSound.SoundBank.PlayCue("lose");
                                    st.liveLost++;
                                }
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }

                        }
                    }
                    else
                    {
                        // Offline with one controller on both sides, a single record is updated,
                        // and a win is judged against startColor. With separate controllers each
                        // signed-in side updates its own record; sides with -1 are skipped.
                        if (this.blackPlayerIndex == this.whitePlayerIndex)
                        {
                            if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                            {
                                Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                st.localFinished++;

                                if (GameLibrary.ChessGame.GameBoard.State.Winner == this.startColor)
                                {
                                    st.localWon++;
                                }
                                else
                                {
                                    st.localLost++;
                                }
                                storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                            }
                        }
                        else
                        {
                            if (this.blackPlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                    st.localFinished++;
                                    if (GameLibrary.ChessGame.GameBoard.State.Winner == PlayerColor.Black)
                                    {
                                        st.localWon++;
                                    }
                                    else
                                    {
                                        st.localLost++;
                                    }
                                    storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                                }
                            }
                            if (this.whitePlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.whitePlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.whitePlayerIndex);
                                    st.localFinished++;
                                    if (GameLibrary.ChessGame.GameBoard.State.Winner == PlayerColor.White)
                                    {
                                        st.localWon++;
                                    }
                                    else
                                    {
                                        st.localLost++;
                                    }
                                    storage.SaveStats((PlayerIndex)this.whitePlayerIndex, st);
                                }
                            }
                        }
                    }
                    // The winner and the elapsed time of the last Update go to the game-over
                    // screen.
                    gameover.Activate(GameLibrary.ChessGame.GameBoard.State.Winner, this.lastGameTime.TotalGameTime.TotalSeconds);


                    break;
                // Stalemate and draw raise the same drawn counters and report no winner through
                // PlayerColor.All.
                case global::Pwned.Chess.GameStatus.StaleMate:
                    this.Deactivate();
                    if (this.networkSession.Network != null)
                    {
                        if (this.IsSignedIn(this.ThisPlayerIndex))
                        {
                            Stats st = storage.LoadStats(this.ThisPlayerIndex);
                            if (this.networkSession.Network.SessionType == NetworkSessionType.SystemLink)
                            {
                                st.systemlinkFinished++;
                                st.systemlinkDrawn++;
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }
                            else
                            {
                                st.liveFinished++;
                                st.liveDrawn++;
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }
                        }
                    }
                    else
                    {
                        if (this.blackPlayerIndex == this.whitePlayerIndex)
                        {
                            if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                            {
                                Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                st.localFinished++;
                                st.localDrawn++;
                                storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                            }
                        }
                        else
                        {
                            if (this.blackPlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                    st.localFinished++;
                                    st.localDrawn++;
                                    storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                                }
                            }
                            if (this.whitePlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.whitePlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.whitePlayerIndex);
                                    st.localFinished++;
                                    st.localDrawn++;
                                    storage.SaveStats((PlayerIndex)this.whitePlayerIndex, st);
                                }
                            }
                        }
                    }
                    gameover.Activate(PlayerColor.All, this.lastGameTime.TotalGameTime.TotalSeconds);

                    break;
                case global::Pwned.Chess.GameStatus.Drawn:
                    this.Deactivate();
                    if (this.networkSession.Network != null)
                    {
                        if (this.IsSignedIn(this.ThisPlayerIndex))
                        {
                            Stats st = storage.LoadStats(this.ThisPlayerIndex);
                            if (this.networkSession.Network.SessionType == NetworkSessionType.SystemLink)
                            {
                                st.systemlinkFinished++;
                                st.systemlinkDrawn++;
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }
                            else
                            {
                                st.liveFinished++;
                                st.liveDrawn++;
                                storage.SaveStats(this.ThisPlayerIndex, st);
                            }
                        }
                    }
                    else
                    {
                        if (this.blackPlayerIndex == this.whitePlayerIndex)
                        {
                            if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                            {
                                Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                st.localFinished++;
                                st.localDrawn++;
                                storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                            }
                        }
                        else
                        {
                            if (this.blackPlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.blackPlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.blackPlayerIndex);
                                    st.localFinished++;
                                    st.localDrawn++;
                                    storage.SaveStats((PlayerIndex)this.blackPlayerIndex, st);
                                }
                            }
                            if (this.whitePlayerIndex > -1)
                            {
                                if (this.IsSignedIn((PlayerIndex)this.whitePlayerIndex))
                                {
                                    Stats st = storage.LoadStats((PlayerIndex)this.whitePlayerIndex);
                                    st.localFinished++;
                                    st.localDrawn++;
                                    storage.SaveStats((PlayerIndex)this.whitePlayerIndex, st);
                                }
                            }
                        }
                    }
                    gameover.Activate(PlayerColor.All, this.lastGameTime.TotalGameTime.TotalSeconds);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes a move.  m may be invalid.
        /// </summary>
        /// <param name="destSquareId">The destination square id.</param>
        public void MakeMoveTo(int destSquareId)
        {
            // Builds a move from the selected square to the target. The captured fields start as
            // All, which the code uses to mean "none".
            global::Pwned.Chess.Move m = new global::Pwned.Chess.Move((global::Pwned.Chess.Square)sourceSquareId, (global::Pwned.Chess.Square)destSquareId);
            m.CapturedPlayerColor = global::Pwned.Chess.PlayerColor.All;
            m.CapturedPieceType = global::Pwned.Chess.PieceType.All;
            global::Pwned.Chess.MoveResult res = global::Pwned.Chess.MoveResult.Invalid;
            // The library refuses a move by throwing. Each refusal plays the error cue and writes
            // the reason to the debug status; only a move into check also shows a message. The
            // selection is kept, so another target can be tried.
            try
            {
                res = GameLibrary.ChessGame.MakeMove(m);
            }
            catch (global::Pwned.Chess.InvalidMoveDummy x)
            {
                pwnedSound.SoundBank.PlayCue("error");
                pwnedDebug["Status"]=x.Message;
                return;
            }
            catch (global::Pwned.Chess.NotUrTurnDummy x)
            {
                pwnedSound.SoundBank.PlayCue("error");
                pwnedDebug["Status"]=x.Message;
                return;
            }
            catch (global::Pwned.Chess.PutsUInCheckDummy x)
            {
                this.messageDisplay.ShowMessage("That move would put you in check");
                pwnedSound.SoundBank.PlayCue("error");
                pwnedDebug["Status"]=x.Message;
                return;
            }
            catch (global::Pwned.Chess.UrInCheckDummy x)
            {
                pwnedSound.SoundBank.PlayCue("error");
                pwnedDebug["Status"]=x.Message;
                return;
            }
            // HasMoved is set and the end of the game is handled before any animation starts, so
            // the game-over screen opens while the final move is still animating.
            this.HasMoved = true;
            if ((res & MoveResult.EndGame) == MoveResult.EndGame)
            {
                HandleEndGame();
            }
            
            // An Invalid result returns without clearing the selection or animating.
            if (res == global::Pwned.Chess.MoveResult.Invalid)
            {
                pwnedDebug["Status"]="Invalid move!";
                return;
            }
            else
            {
                // Capture is tested before EnPassentCapture and Castle, so any result with the
                // Capture flag takes this branch; both controllers get a capture shake.
                if ((res & MoveResult.Capture) == MoveResult.Capture)
                {
                    CaptureShake();

                    // They are copied into the Move only when the capture also promotes, just
                    // before DoPromote; a promotion is not applied yet, so these reads still find
                    // the captured piece on the target square.
                    capturedPieceType = GameLibrary.ChessGame.GameBoard.GetPieceAt(global::Pwned.Chess.Util.Square(destSquareId));
                    capturedPlayerColor = GameLibrary.ChessGame.GameBoard.GetColorAt(global::Pwned.Chess.Util.Square(destSquareId));
                    capturedSquare = destSquareId;

                    pwnedSound.SoundBank.PlayCue("capture");
                    // When the capture animation finishes, its handler continues the turn. If the
                    // capture also promotes, it copies the capture details into the Move and opens
                    // promotion; it then chooses the camera.
                    this.pieceManager.Capture(this.InactivePlayerIndex,
                        sourceSquareId, destSquareId, this.targetMouse,
                        delegate(object o, EventArgs a)
                        {
                            if((res & MoveResult.PromotePawn)==MoveResult.PromotePawn)
                            {
                                m.CapturedPlayerColor=this.capturedPlayerColor;
                                m.CapturedPieceType=this.capturedPieceType;
                                m.CapturedSquare=global::Pwned.Chess.Util.Square(capturedSquare);
                                m.Result=res;
                                DoPromote(m,destSquareId);
                            }
                            ChooseCamera();
                        }
                        );
                }
                else if ((res & MoveResult.EnPassentCapture) == MoveResult.EnPassentCapture)
                {
                    CaptureShake();
                    // The colour read at the destination is inverted before use. The captured
                    // square comes from the board's CapturedSquare, since a pawn taken en passant
                    // stands on a different square from the destination.
                    capturedPieceType = GameLibrary.ChessGame.GameBoard.GetPieceAt(global::Pwned.Chess.Util.Square(destSquareId));
                    capturedPlayerColor = GameLibrary.ChessGame.GameBoard.GetColorAt(global::Pwned.Chess.Util.Square(destSquareId));
                    if (capturedPlayerColor == PlayerColor.White)
                        capturedPlayerColor = PlayerColor.Black;
                    else
                        capturedPlayerColor = PlayerColor.White;
                    capturedSquare = GameLibrary.ChessGame.GameBoard.CapturedSquare.SqNum;

                    pwnedSound.SoundBank.PlayCue("capture");
                    this.pieceManager.EnPassentCapture(this.InactivePlayerIndex,
                        sourceSquareId, destSquareId, GameLibrary.ChessGame.GameBoard.CapturedSquare.SqNum, this.targetMouse,
                        delegate(object o, EventArgs a)
                        {
                            ChooseCamera();
                        }
                        );

                }
                else if ((res & MoveResult.Castle) == MoveResult.Castle)
                {
                    // For a castle the mover and the second piece animate together; the second is
                    // chosen by destination (6: 7→5, 2: 0→3, 58: 56→59, 62: 63→61). Each finished
                    // handler calls ChooseCamera.
                    pwnedSound.SoundBank.PlayCue("slide");
                    this.pieceManager.Move(this.InactivePlayerIndex,
                        sourceSquareId, destSquareId,
                        delegate(object o, EventArgs a)
                        {
                            ChooseCamera();
                            pwnedSound.SoundBank.PlayCue("non_capture");
                            
                        }
                    );
                    if (destSquareId == 6)
                    {
                        this.pieceManager.Move(this.InactivePlayerIndex,
                            7, 5,
                            delegate(object o, EventArgs a)
                            {
                                ChooseCamera();
                            }
                            );
                    }
                    if (destSquareId == 2)
                    {

                        this.pieceManager.Move(this.InactivePlayerIndex,
                            0, 3, delegate(object o, EventArgs a)
                        {
                            ChooseCamera();
                        }
                            );
                    }
                    if (destSquareId == 58)
                    {
                        this.pieceManager.Move(this.InactivePlayerIndex,
                            56, 59, delegate(object o, EventArgs a)
                        {
                            ChooseCamera();
                        }
                            );
                    }
                    if (destSquareId == 62)
                    {
                        this.pieceManager.Move(this.InactivePlayerIndex,
                            63, 61, delegate(object o, EventArgs a)
                        {
                            ChooseCamera();
                        }
                            );
                    }
                }
                else
                {
                    // For plain moves, HasDrawClaim only records DrawAvailable, while
                    // HasDrawOption asks the player at once.
                    if ((res & MoveResult.HasDrawClaim) == MoveResult.HasDrawClaim
                        )
                    {
                        this.DrawAvailable = true;
                    }
                    if ((res & MoveResult.HasDrawOption) == MoveResult.HasDrawOption)
                    {
                        // Claiming with A marks the game drawn in the library. Networked, the peer
                        // is told through ForceDraw and the handler returns, skipping local stats
                        // and the game-over screen. Offline, drawn counters rise for both players
                        // (one record when a single controller plays both) and the game-over
                        // screen opens with no winner. B keeps playing.
                        this.messagebox.Activate((PlayerIndex)ActivePlayerIndex,
                                                 "Draw can be claimed.  Press [A] to claim a draw or press [B] to keep playing.",
                                                 delegate(object o, EventArgs x)
                                                     {
                                                         // A
                                                         GameLibrary.ChessGame.GameBoard.State.GameState =
                                                             GameStatus.Drawn;
                                                         PlayerIndex playerIndex = (PlayerIndex)ActivePlayerIndex;
                                                         if (networkSession.Network != null)
                                                         {
                                                             networkSession.ForceDraw();
                                                             return;
                                                         }
                                                         else
                                                         {
                                                             PlayerIndex inactiveIndex;
                                                             if (BlackPlayerIndex == (int)playerIndex)
                                                                 inactiveIndex = (PlayerIndex)WhitePlayerIndex;
                                                             else
                                                                 inactiveIndex = (PlayerIndex)BlackPlayerIndex;
                                                             if (BlackPlayerIndex == WhitePlayerIndex)
                                                             {
                                                                 if (IsSignedIn(playerIndex))
                                                                 {
                                                                     Stats se = storage.LoadStats(playerIndex);
                                                                     se.localDrawn++;
                                                                     se.localFinished++;
                                                                     storage.SaveStats(playerIndex, se);
                                                                 }
                                                             }
                                                             else
                                                             {
                                                                 if (IsSignedIn(playerIndex))
                                                                 {
                                                                     Stats se = storage.LoadStats(playerIndex);
                                                                     se.localDrawn++;
                                                                     se.localFinished++;
                                                                     storage.SaveStats(playerIndex, se);
                                                                 }
                                                                 if (IsSignedIn(inactiveIndex))
                                                                 {
                                                                     Stats se = storage.LoadStats(inactiveIndex);
                                                                     se.localDrawn++;
                                                                     se.localFinished++;
                                                                     storage.SaveStats(inactiveIndex, se);
                                                                 }
                                                             }
                                                         }
                                                         gameover.Activate(PlayerColor.All,
                                                                           this.lastGameTime.TotalGameTime.
                                                                               TotalSeconds);
                                                     },
                                                 delegate(object o, EventArgs x)
                                                     {
                                                         // B
                                                     }, false);
                    }
                    this.check.CheckForCheck();
                    pwnedSound.SoundBank.PlayCue("slide");
                    // When the move animation finishes, a promotion starts if the result has
                    // PromotePawn; then the controller shakes, the camera turns for the next
                    // player and a cue plays.
                    this.pieceManager.Move(this.InactivePlayerIndex,
                        sourceSquareId, destSquareId,
                        delegate(object o, EventArgs a)
                        {
                            if ((res & MoveResult.PromotePawn) == MoveResult.PromotePawn)
                            {
                                this.promoteResult = res;
                                m.Result=promoteResult;
                                DoPromote(m, destSquareId);
                            }
                            QuickShake();
                            ChooseCamera();
                        pwnedSound.SoundBank.PlayCue("non_capture");
                        }
                        );

                }
            }
            // These steps run as soon as the animations have started, not when they finish.
            this.check.CheckForCheck();
            this.sourceSquareId = -1;
            // The cursor square is hidden while highlights are recomputed and then restored, so
            // Highlighter.Update runs as if no square were under the cursor.
            int cursorSquareId = this.mouseOverSquareId;
            this.mouseOverSquareId=-1;
            Highlighter.Update();
            this.mouseOverSquareId=cursorSquareId;
            if (this.networkSession.Network != null)
            {
                // After a move, the host sets the session's Custom property to 1.
                if (this.networkSession.Network.IsHost)
                {
                    this.networkSession.Network.SessionProperties[(int)SessionProperty.Custom] = 1;
                }
            }
            // The computer is started here only when no promotion is pending and the game goes on;
            // after a promotion, CompletePromotion starts it instead.
            if (this.singlePlayer)
            {
                if ((res & MoveResult.PromotePawn)!=MoveResult.PromotePawn &&
                    (res & MoveResult.EndGame)!=MoveResult.EndGame)
                {
                    if (GameLibrary.ChessGame.GameBoard.State.WhosTurn != this.PlayerColor)
                        single.Activate();
                 }
            }
            
        }
        /// <summary>
        /// Briefly shakes the active player's controller after a move.
        /// </summary>
        public void QuickShake()
        {
            // Offline, the ActivePlayerIndex controller shakes for moveDelayMS if its Vibration
            // setting is Always. Networked, it shakes only on the local player's turn, for 150.
            if (this.networkSession.Network == null)
            {
                if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).Vibration == Settings.VibrateEnum.Always)
                    pwnedInput.Shake(ActivePlayerIndex, 0.2f, 0.2f, moveDelayMS);

            }
            else
            {
                if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == this.PlayerColor)
                {
                    if (Pwned.SettingsFor((PlayerIndex)this.ActivePlayerIndex).Vibration == Settings.VibrateEnum.Always)
                        pwnedInput.Shake(ActivePlayerIndex, 0.2f, 0.2f, 150);
                }
            }


        }

        /// <summary>
        /// Captures the shake.
        /// </summary>
        public void CaptureShake()
        {

            // Shakes each assigned controller at a strength set by whose turn it is. With black to
            // move, black gets 0.25 if its setting is Always or Captured, and white gets 0.1 if
            // Always or Capturing; with white to move the roles swap. Controllers with -1 are
            // skipped.
            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn==global::Pwned.Chess.PlayerColor.Black)
            {
                if(this.blackPlayerIndex>-1)
                {
                    if((Pwned.SettingsFor((PlayerIndex)this.blackPlayerIndex).Vibration==Settings.VibrateEnum.Always) ||
                        (Pwned.SettingsFor((PlayerIndex)this.blackPlayerIndex).Vibration==Settings.VibrateEnum.Captured))
                    {
                        pwnedInput.Shake(this.blackPlayerIndex, 0.25f, 0.25f);
                    }
                }
                
                if(this.whitePlayerIndex>-1)
                {
                    if ((Pwned.SettingsFor((PlayerIndex)this.whitePlayerIndex).Vibration == Settings.VibrateEnum.Always) ||
                        (Pwned.SettingsFor((PlayerIndex)this.whitePlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                    {
                        pwnedInput.Shake(this.whitePlayerIndex, 0.1f, 0.1f);
                    }
                }
            }
            else
            {
                if (this.blackPlayerIndex > -1)
                {
                    if ((Pwned.SettingsFor((PlayerIndex)this.blackPlayerIndex).Vibration == Settings.VibrateEnum.Always) ||
                        (Pwned.SettingsFor((PlayerIndex)this.blackPlayerIndex).Vibration == Settings.VibrateEnum.Capturing))
                    {
                        pwnedInput.Shake(this.blackPlayerIndex, 0.1f, 0.1f);
                    }
                }

                if (this.whitePlayerIndex > -1)
                {
                    if ((Pwned.SettingsFor((PlayerIndex)this.whitePlayerIndex).Vibration == Settings.VibrateEnum.Always) ||
                        (Pwned.SettingsFor((PlayerIndex)this.whitePlayerIndex).Vibration == Settings.VibrateEnum.Captured))
                    {
                        pwnedInput.Shake(this.whitePlayerIndex, 0.25f, 0.25f);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the highlight rules.
        /// </summary>
        /// <value>The highlight rules.</value>
        public HighlightRulesEnum HighlightRules { get; set; }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {

            // The time is stored before any early return, so HandleEndGame has a recent value.
            // Input is ignored while the window is inactive, an overlay is visible or a piece is
            // still animating, so a click cannot land mid-animation.
            this.lastGameTime = gameTime;
            if (!this.Game.IsActive)
                return;
            if (this.messagebox.Visible)
                return;
            if (this.stats.Visible)
                return;
            if (this.error.Visible)
                return;
            if (this.mainmenu.Visible)
                return;
            if (this.gameover.Visible)
                return;
            if (this.help.Visible)
                return;
            if (this.history.Visible)
                return;
            if (pieceManager.AnythingMoving)
                return;
            // Networked, the status line refreshes once when everyone becomes ready; isready keeps
            // the last value, so the refresh fires on the change.
            if (this.networkSession.Network != null)
            {
                if (this.networkSession.Network.IsEveryoneReady != isready)
                {
                    isready = this.networkSession.Network.IsEveryoneReady;
                    if (isready)
                        SetStatus();
                }
            }
            ProcessKeyboard();

            // All four controllers are polled, so any pad can drive the board, subject to the
            // per-player checks in ProcessKeyFor.
            for (int i = 0; i < 4; i++)
            {
                ProcessKeyFor((PlayerIndex)i, gameTime);
            }
        }

        public PlayerIndex ThisPlayerIndex
        {
            // Offline this is the side to move's controller, through ActivePlayerIndex. Networked
            // it is the local colour's controller, with -1 turned into Pwned.MainController. The
            // pad handlers compare each pad against it.
            get
            {
                if (networkSession.Network == null)
                    return (PlayerIndex)this.ActivePlayerIndex;
                if (PlayerColor == global::Pwned.Chess.PlayerColor.Black)
                {
                    if (BlackPlayerIndex == -1)
                        return (PlayerIndex)Pwned.MainController;
                    return (PlayerIndex)BlackPlayerIndex;
                }
                if (WhitePlayerIndex == -1)
                    return (PlayerIndex)Pwned.MainController;

                return (PlayerIndex)WhitePlayerIndex;
            }
        }

        /// <summary>
        /// Arrow keys move the cursor only in setup or an active game. Escape opens the menu for
        /// the main controller, Space or Enter clicks, and Y clears a square; SquareCleared acts
        /// only in setup.
        /// </summary>
        private void ProcessKeyboard()
        {
            // Read the current state of the keyboard and gamepad and store it
            KeyboardState keyboardState = Keyboard.GetState();

            // if we are able to play, allow normal movement, otherwise, allow setup movement.

            if (
                (
                (this.boardState == BoardStates.Playing && GameActive) ||
                this.boardState == BoardStates.Setup))
            {
                if (IsNewKeyPress(Keys.Up))
                {
                    SquareUp();
                }
                if (IsNewKeyPress(Keys.Down))
                {
                    SquareDown();
                }
                if (IsNewKeyPress(Keys.Left))
                {
                    SquareLeft();
                }
                if (IsNewKeyPress(Keys.Right))
                {
                    SquareRight();
                }
            }
            // The current keyboard state goes to the input service before the main menu opens.
            if (IsNewKeyPress(Keys.Escape))
            {
                pwnedInput.SetKeyboardState(keyboardState);
                this.MainMenuSelected((PlayerIndex)Pwned.MainController);
            }
            if (IsNewKeyPress(Keys.Space) || IsNewKeyPress(Keys.Enter))
            {
                SquareClicked();
            }
            if (IsNewKeyPress(Keys.Y))
            {
                SquareCleared();
            }
        }

        /// <summary>
        /// Gets or sets the color of the start.
        /// </summary>
        /// <value>The color of the start.</value>
        public PlayerColor StartColor
        {
            get
            {
                return startColor;
            }
            set
            {
                startColor = value;
            }
        }


        // Three coordinates a, b, and c are said to make a left turn if
        // Cross Product (a, b, c) > 0. 
        // returns > 0 for left turn of 1
        // returns < 0 for right turn
        private int ccw(Vector2 p0, Vector2 p1, Vector2 p2)
        {

            // -1 for right, 1 for left, 0 for straight
            float dx1 = p1.X - p0.X;
            // Returns the turn direction p0 → p1 → p2 from the sign of the cross product dx1·dy2 -
            // dy1·dx2. Example: (0,0), (1,0), (0,1) gives 1·1 > 0·0, so 1, a left turn. For
            // collinear points it returns -1 when p2 lies behind p0, 1 when p2 lies past p1, and 0
            // when p2 lies between them or on p0.
            float dy1 = p1.Y - p0.Y;

            float dx2 = p2.X - p0.X;
            float dy2 = p2.Y - p0.Y;


            if (dx1 * dy2 > dy1 * dx2)
                return 1;
            if (dx1 * dy2 < dy1 * dx2)
                return -1;
            if ((dx1 * dx2 < 0) || (dy1 * dy2 < 0))
                return -1;
            if ((dx1 * dx1 + dy1 * dy1) < (dx2 * dx2 + dy2 * dy2))
                return 1;
            return 0;

        }

        private bool CanMove(PlayerIndex playerIndex)
        {
            // Offline, or with fewer than two networked gamers, any pad may move; otherwise only
            // on the local turn.
            if (this.networkSession.Network == null)
                return true;
            if (this.networkSession.Network.AllGamers.Count < 2)
                return true;
            if (PlayerColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                return true;
            return false;
        }

        private void ProcessKeyFor(PlayerIndex playerIndex, GameTime gameTime)
        {
            // With Y held, cursor, menu and click input is skipped, leaving Y for the history view
            // below.
            if ((int)playerIndex == -1)
                return;
            GamePadState gamepadState = GamePad.GetState(playerIndex);

            if (!IsButtonPressed(Buttons.Y, playerIndex))
            {
                if (
                    (this.boardState == BoardStates.Playing && GameActive) ||
                    this.boardState == BoardStates.Setup)
                {
                    // Every pad may move the cursor in setup. While playing, only ThisPlayerIndex
                    // may, and networked with two gamers only on the local turn.
                    if (
                            (this.boardState == BoardStates.Playing &&
                            playerIndex == this.ThisPlayerIndex) &&
                            this.CanMove(playerIndex)
                            || this.boardState == BoardStates.Setup)
                    {
                        // then just allow one player to change, if networked, first check which is network
                        if (Pwned.SettingsFor(playerIndex).SimpleSelector != Settings.SimpleSelectorEnum.On)
                        {
                            //Read Left Thumbstick
                            float threshold = 0.1f;
                            // With the simple selector off, the stick picks a square directly.
                            // Outside a 0.1 dead zone the direction is normalized, rotated into
                            // board axes and used to search every square.
                            if ((Math.Abs(gamepadState.ThumbSticks.Left.X) > threshold) ||
                                (Math.Abs(gamepadState.ThumbSticks.Left.Y) > threshold))
                            {
                                //angle of udlr: -1.57,1.57,0,3.14
                                // Assuming up is forward (its not necessarily), rotate the screen by cameraManager.Rot

                                Vector2 thumb = new Vector2(gamepadState.ThumbSticks.Left.X, gamepadState.ThumbSticks.Left.Y);
                                thumb.Normalize();

                                // rotUV turns the stick into board axes by the camera rotation,
                                // and rotLR is a quarter turn more, giving the line used for the
                                // search. Example: Rot = -π/2 gives rotUV = 0 and rotLR = π/2, so
                                // the stick is used unrotated and a push right (1,0) gives lr =
                                // (0,1).
                                float rotUV = ((cameraManager.Rot + (1.5708f)) * -1);
                                float rotLR = ((cameraManager.Rot + (1.5708f)) * -1) + (1.5708f);

                                // simple 2D rotate on xy
                                float uvx = (float)(Math.Cos(rotUV) * thumb.X - Math.Sin(rotUV) * thumb.Y);
                                float uvy = (float)(Math.Sin(rotUV) * thumb.X + Math.Cos(rotUV) * thumb.Y);

                                float lrx = (float)(Math.Cos(rotLR) * thumb.X - Math.Sin(rotLR) * thumb.Y);
                                float lry = (float)(Math.Sin(rotLR) * thumb.X + Math.Cos(rotLR) * thumb.Y);

                                thumb.X = uvx;
                                thumb.Y = uvy;




                                Vector2 lr = new Vector2(lrx, lry);

                                // calculate where our current position is, and also calculate
                                // 'where thumb thinks we are'
                                int xo;
                                int yo;
                                xo = mouseOverSquareId % 8;
                                // The row is flipped as 7 - row, so that a positive stick y maps
                                // to a larger y here.
                                yo = 7 - (mouseOverSquareId / 8);

                                // the 'real' position is relative to where our actual position is ...
                                Vector2 roundPos = new Vector2(xo, yo) + new Vector2((float)Math.Round(uvx), (float)Math.Round(uvy));

                                // the 'thumb' position is a smooth floating value and is used to 
                                // determine where our ray is pointing.
                                Vector2 thumbPos = roundPos + (thumb * 0.15f);
                                // thumbPos keeps the first roundPos, the current square plus the
                                // rounded stick step, nudged 0.15 along the stick. roundPos is
                                // then reused as the line's start, 0.25 along the stick from the
                                // current square.
                                roundPos = new Vector2(xo, yo) + (thumb * 0.25f);

                                // set up the ray for where we are pointing
                                Vector2 start = roundPos;
                                Vector2 end = start + lr;

                                // find the square which is closest to the ray
                                // also, constrain it on squue and is good.
                                float shortest = 100;
                                int shortSquare = -1;
                                // Candidates are all squares except the current one for which ccw
                                // is 0 or less, so they lie right of the line from start along lr,
                                // or on it short of its end. That is the side the stick points to.
                                // While playing a candidate must also be good. The closest one to
                                // thumbPos wins. Example: stick pushed toward +x with lr = (0,1),
                                // so squares with larger x qualify.
                                for (int i = 0; i < 64; i++)
                                {
                                    int xo2 = i % 8;
                                    int yo2 = 7 - (i / 8);
                                    if (!(xo2 == xo && yo2 == yo))
                                    {
                                        Vector2 c = new Vector2((float)xo2, (float)yo2);

                                        int d = 0;
                                        d = ccw(start, end, c);

                                        if (d <= 0)
                                        {
                                            if (this.boardState == BoardStates.Playing && IsThisSquareGood(i))
                                            {
                                                float l = Vector2.Distance(thumbPos, c);
                                                if (l < shortest)
                                                {
                                                    shortest = l;
                                                    shortSquare = i;
                                                }
                                            }
                                            else if (this.boardState == BoardStates.Setup)
                                            {
                                                float l = Vector2.Distance(thumbPos, c);
                                                if (l < shortest)
                                                {
                                                    shortest = l;
                                                    shortSquare = i;
                                                }
                                            }
                                        }
                                    }

                                }
                                // The step rate follows the stick's tilt: a step happens once more
                                // than 1 - 0.75 × tilt seconds have passed since the last one.
                                // Full tilt steps every 0.25 s; a tilt of 0.2 steps every 0.85 s.
                                // The pointer and highlights refresh every update while the stick
                                // is held.
                                if (shortest != 100)
                                {
                                    Vector2 analogStickPosition = new Vector2(
                                        gamepadState.ThumbSticks.Left.X,
                                        gamepadState.ThumbSticks.Left.Y);

                                    if (gameTime.TotalGameTime.TotalSeconds >
                                        moveTime[(int)playerIndex] + (1.0f - (analogStickPosition.Length() * 0.75f)))
                                    {
                                        mouseOverSquareId = shortSquare;
                                        moveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                                    }
                                    MoveMouse(false);
                                    Highlighter.UpdateFast();

                                }
                            }
                            else
                            {
                                // Releasing the stick clears the timer, so the next push can step
                                // at once.
                                this.moveTime[(int)playerIndex] = 0;
                            }
                        }
                        else
                        {
                            // With the simple selector on, stick directions call the arrow-key
                            // helpers, with the same tilt-based repeat and the input state stored
                            // before each step.
                            Vector2 analogStickPosition = new Vector2(
                                gamepadState.ThumbSticks.Left.X,
                                gamepadState.ThumbSticks.Left.Y);
                            // then just allow one player to change
                            if (IsButtonPressed(Buttons.LeftThumbstickUp, playerIndex))
                            {
                                //Read left thumbstick direction
                                if (gameTime.TotalGameTime.TotalSeconds >
                                    moveTime[(int)playerIndex] + (1.0f - (analogStickPosition.Length() * 0.75f)))
                                {
                                    //Move the mouse up one square
                                    pwnedInput.SetState(playerIndex, gamepadState);
                                    SquareUp();
                                    moveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                                }

                            }
                            if (IsButtonPressed(Buttons.LeftThumbstickDown, playerIndex))
                            {
                                //Read left thumbstick direction
                                if (gameTime.TotalGameTime.TotalSeconds >
                                    moveTime[(int)playerIndex] + (1.0f - (analogStickPosition.Length() * 0.75f)))
                                {
                                    //Move the mouse down one square
                                    pwnedInput.SetState(playerIndex, gamepadState);
                                    SquareDown();
                                    moveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                                }
                            }
                            if (IsButtonPressed(Buttons.LeftThumbstickLeft, playerIndex))
                            {
                                //Read left thumbstick direction
                                if (gameTime.TotalGameTime.TotalSeconds >
                                    moveTime[(int)playerIndex] + (1.0f - (analogStickPosition.Length() * 0.75f)))
                                {
                                    //Move the mouse left one square
                                    pwnedInput.SetState(playerIndex, gamepadState);
                                    SquareLeft();
                                    moveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                                }


                            }
                            if (IsButtonPressed(Buttons.LeftThumbstickRight, playerIndex))
                            {
                                //Read left thumbstick direction
                                if (gameTime.TotalGameTime.TotalSeconds >
                                    moveTime[(int)playerIndex] + (1.0f - (analogStickPosition.Length() * 0.75f)))
                                {
                                    //Move the mouse right one square
                                    pwnedInput.SetState(playerIndex, gamepadState);
                                    SquareRight();
                                    moveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                                }


                            }
                        }
                        // D-pad: a fresh press steps at once, and holding repeats every 0.325 s.
                        // dmoveTime is kept apart from the stick's moveTime, so each has its own
                        // timing.
                        float delay = 0.325f;
                        if (IsButtonPressed(Buttons.DPadUp, playerIndex))
                        {
                            if ((IsNewButtonPress(Buttons.DPadUp, playerIndex)) || (gameTime.TotalGameTime.TotalSeconds > dmoveTime[(int)playerIndex] + delay))
                            {
                                //Move the mouse up one square
                                pwnedInput.SetState(playerIndex, gamepadState);
                                SquareUp();
                                dmoveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                            }

                        }
                        if (IsButtonPressed(Buttons.DPadDown, playerIndex))
                        {
                            if ((IsNewButtonPress(Buttons.DPadDown, playerIndex)) || (gameTime.TotalGameTime.TotalSeconds > dmoveTime[(int)playerIndex] + delay))
                            {
                                //Move the mouse down one square
                                pwnedInput.SetState(playerIndex, gamepadState);
                                SquareDown();
                                dmoveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                            }
                        }
                        if (IsButtonPressed(Buttons.DPadLeft, playerIndex))
                        {
                            if ((IsNewButtonPress(Buttons.DPadLeft, playerIndex)) || (gameTime.TotalGameTime.TotalSeconds > dmoveTime[(int)playerIndex] + delay))
                            {
                                //Move the mouse left one square
                                pwnedInput.SetState(playerIndex, gamepadState);
                                SquareLeft();
                                dmoveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                            }

                        }
                        if (IsButtonPressed(Buttons.DPadRight, playerIndex))
                        {
                            if ((IsNewButtonPress(Buttons.DPadRight, playerIndex)) || (gameTime.TotalGameTime.TotalSeconds > dmoveTime[(int)playerIndex] + delay))
                            {
                                //Move the mouse right one square
                                pwnedInput.SetState(playerIndex, gamepadState);
                                SquareRight();
                                dmoveTime[(int)playerIndex] = gameTime.TotalGameTime.TotalSeconds;
                            }

                        }
                    }
                }
                // Start, B or Back open the edit menu in EditMode; otherwise they open the main
                // menu or game-over screen for that pad.
                if (IsNewButtonPress(Buttons.Start, playerIndex) || IsNewButtonPress(Buttons.B, playerIndex) || IsNewButtonPress(Buttons.Back, playerIndex))
                {
                    if (this.EditMode)
                    {
                        pwnedInput.SetState(playerIndex, gamepadState);
                        Deactivate();
                        edit.Activate();
                    }
                    else
                    {
                        pwnedInput.SetState(playerIndex, gamepadState);
                        this.MainMenuSelected(playerIndex);
                    }
                }
                if ((
                this.boardState == BoardStates.Playing &&
                playerIndex == this.ThisPlayerIndex) ||
                this.boardState == BoardStates.Setup)
                {
                    // While playing, pressing A on a legal target of the selected piece arms
                    // moveButtonTimer instead of moving. Other A presses click at once while the
                    // timer is 0.
                    if ((IsNewButtonPress(Buttons.A, playerIndex)))
                    {
                        if (this.boardState == BoardStates.Playing && this.sourceSquareId > -1 && ValidMoveSquare(mouseOverSquareId))
                        {
                            this.moveButtonTimer = gameTime.TotalGameTime.TotalSeconds;
                        }
                        if (this.moveButtonTimer == 0)
                        {
                            pwnedInput.SetState(playerIndex, gamepadState);
                            SquareClicked();
                        }

                    }
                }
                // The armed move goes through once A has been held for more than 0.1 s after the
                // press; the timer then returns to 0.
                if (IsButtonPressed(Buttons.A, playerIndex))
                {

                    if (this.moveButtonTimer > 0)
                    {
                        if (this.moveButtonTimer + 0.1 < gameTime.TotalGameTime.TotalSeconds)
                        {
                            pwnedInput.SetState(playerIndex, gamepadState);
                            SquareClicked();
                            this.moveButtonTimer = 0;
                        }
                    }
                }
            }
            // Rank and file show while X is held, tracked per controller; drawing reads the flag
            // of ActivePlayerIndex.
            if (IsButtonPressed(Buttons.X, playerIndex))
            {
                if (!showRankAndFile[(int)playerIndex])
                    showRankAndFile[(int)playerIndex] = true;
            }
            else if (showRankAndFile[(int)playerIndex])
            {
                showRankAndFile[(int)playerIndex] = false;
                // The shadows were replaced while rank and file showed, so they are drawn again.
                this.render.Unresolve();
            }
            // In setup, Y clears the cursor square. In play, holding Y on ThisPlayerIndex enters
            // the history view.
            if (this.boardState == BoardStates.Setup)
            {
                if (IsNewButtonPress(Buttons.Y, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamepadState);
                    SquareCleared();
                }
            }
            else if (IsButtonPressed(Buttons.Y, playerIndex) && playerIndex == this.ThisPlayerIndex)
            {
                // The first update with Y held undoes the last move on screen and returns.
                if (!showingLastMove[(int)playerIndex])
                {
                    showingLastMove[(int)playerIndex] = true;
                    whichLastMove = 0;
                    goingForward = false;
                    ShowLastMove(false);
                    return;
                }
                // Stepping back raises whichLastMove, unless the previous step was a replay, in
                // which case the same move is undone again. It stops at the oldest move. Example:
                // with 5 moves and whichLastMove 4, 4 < 5 - 1 fails, so no step happens.
                if (IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamepadState);
                    int back = 1;
                    if (goingForward)
                        back = 0;
                    if (whichLastMove < GameLibrary.ChessGame.MoveHistory.Count - back)
                    {
                        if (goingForward)
                            goingForward = false;
                        else
                            whichLastMove++;
                        ShowLastMove(false);
                    }
                }
                if (IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex))
                {
                    pwnedInput.SetState(playerIndex, gamepadState);
                    // Stepping forward first replays the move at the current index, then moves
                    // toward the end of the history. With whichLastMove 1 and goingForward already
                    // set, the test fails and no step happens.
                    if (whichLastMove > 1 || (!goingForward && whichLastMove > 0))
                    {
                        if (!goingForward)
                            goingForward = true;
                        else
                            whichLastMove--;
                        ShowLastMove(true);
                    }
                }
            }
            else if (showingLastMove[(int)playerIndex])
            {
                // Releasing Y brings back the real position.
                showingLastMove[(int)playerIndex] = false;
                ShowThisMove();
            }
        }
        /// <summary>
        /// Game time at which a move by A was armed, or 0 when no move is pending.
        /// </summary>
        private double moveButtonTimer = 0.0f;
        private int blackPlayerIndex = -1;
        private int whitePlayerIndex = -1;
        private Effect solid2deffect;
        private BoardStates boardState;
        /// <summary>
        /// Per-controller time of the last stick step and last D-pad step, indexed 0–3.
        /// </summary>
        private double[] moveTime = new Double[4];
        private double[] dmoveTime = new Double[4];
        /// <summary>
        /// Per-controller history-view and rank-and-file flags; ShowingLastMove is true if any
        /// controller is in history view.
        /// </summary>
        private bool[] showingLastMove = new bool[4];
        private bool[] showRankAndFile = new bool[4];
        /// <summary>
        /// 
        /// </summary>
        /// <value>The showing last move.</value>
        public bool ShowingLastMove
        {
            get
            {
                for (int i = 0; i < 4; i++)
                {
                    if (showingLastMove[i])
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Determines whether [is game active].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is game active]; otherwise, <c>false</c>.
        /// </returns>
        public bool GameActive
        {
            get
            {
                // Active means Playing offline, or Playing networked with exactly two gamers;
                // Setup is never active.
                bool ret = false;
                if (boardState == BoardStates.Playing)
                {
                    if (this.networkSession.Network != null)
                    {
                        if (this.networkSession.Network.AllGamers.Count == 2)
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
                return ret;

            }
        }
        private bool ValidMoveSquare(int i)
        {
            // Tests bit i of the selected piece's valid-move mask. 2^i is exact in a double for
            // 0–63, so the cast gives a single bit. Example: i = 10 gives 1024.
            global::Pwned.Chess.Square ss = new global::Pwned.Chess.Square(sourceSquareId);
            ulong validMoves = GameLibrary.ChessGame.GameBoard.GetValidMovesBB(ss);
            ulong squareBit = (ulong)Math.Pow(2, i);
            if ((validMoves & squareBit) == squareBit)
            {
                return true;
            }
            return false;
        }
        private Texture2D[] whiteTextures = new Texture2D[4];
        private Texture2D[] blackTextures = new Texture2D[4];

        private bool IsNewButtonPress(Buttons button, PlayerIndex player)
        {
            // Reads the pad's current state and compares it with the input service's stored
            // previous state for that controller.
            return GamePad.GetState(player).IsButtonDown(button) &&
                   pwnedInput.PreviousGamePadState[(int)player].IsButtonUp(button);
        }

        private bool IsButtonPressed(Buttons button, PlayerIndex player)
        {
            return GamePad.GetState(player).IsButtonDown(button);
        }
        /// <summary>
        /// Gets a value indicating whether [showing rank and file].
        /// </summary>
        /// <value><c>true</c> if [showing rank and file]; otherwise, <c>false</c>.</value>
        public bool ShowingRankAndFile
        {
            get
            {
                // Reads the rank-and-file flag of ActivePlayerIndex, so the display follows
                // whoever is active rather than whoever pressed X.
                return this.showRankAndFile[ActivePlayerIndex];
            }
        }


        private void DrawBorderSquare(int squareId, Color hColor)
        {
            // Draws a square of the given colour, 4 pixels larger than a board square and centred
            // on the square's position, but only when the square is tinted. The tile drawn over it
            // later leaves a coloured rim. Cameras 1 and 2 mirror the position as 63 - id.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            int idx = squareId;
            int tidx = idx;

            if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
            {
                tidx = 63 - idx;
            }

            int x = tidx % 8;
            int y = tidx / 8;
            Rectangle rec = new Rectangle(boardRec.Left + x * sSize, boardRec.Top + y * sSize, sSize, sSize);
            Color c = Color.White;
            if (Highlighter.meshTintEnabled[idx])
            {
                c = hColor;
                spriteBatch.Draw(solidTexture,
                    new Rectangle(rec.Left,
                        rec.Top, sSize + 4, sSize + 4), null, c, 0.0f,
                    new Vector2((float)solidTexture.Width, (float)solidTexture.Height) / 2.0f,
                    SpriteEffects.None, 0.0f);
            }
            
            spriteBatch.End();
        }
        public void Draw2DModel()
        {
            // Lays out the board in the title-safe area, minus the status bar and the check
            // banner. sSize is the smaller of width / 8 and height / 8, and the board is centred.
            // Example: an area 1000×640 gives sx = 125, sy = 80, sSize = 80, a 640×640 board and
            // boardRec.Left = Left + 180 + 40.
            Rectangle tSafe = GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle rec = new Rectangle(tSafe.Left, tSafe.Top, tSafe.Width, tSafe.Height);

            if (status.Visible)
                rec.Height -= this.status.Box.Height;
            if (check.Visible)
            {
                rec.Y += this.check.Box.Height;
                rec.Height -= this.check.Box.Height;
            }
            int sx = rec.Width / 8;
            int sy = rec.Height / 8;
            if (sx > sy)
                sSize = sy;
            else
                sSize = sx;

            int w = sSize * 8;
            int h = sSize * 8;

            int x = rec.Left + (rec.Width - w) / 2 + sSize / 2;
            int y = rec.Top + (rec.Height - h) / 2 + sSize / 2;

            boardRec = new Rectangle(x, y, w, h);


            Vector2[] colorOffset = new Vector2[2];
            colorOffset[0] = Vector2.Zero;
            colorOffset[1] = Vector2.Zero;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // Black backing 4 pixels larger than the board. It is shifted back by half a square
            // plus 3 because boardRec starts at the first square's centre.
            spriteBatch.Draw(solidTexture,
                       new Rectangle(boardRec.Left - sSize / 2 - 3,
                       boardRec.Top - sSize / 2 - 3, boardRec.Width + 4, boardRec.Height + 4), null, Color.Black, 0.0f,
                       Vector2.Zero,
                       SpriteEffects.None, 0.0f);
            spriteBatch.End();

            // Cursor and selection rims are drawn before the tiles, so the tiles cover all but
            // their edges.
            DrawBorderSquare(mouseOverSquareId, Color.Yellow);
            if (sourceSquareId > -1)
            {
                DrawBorderSquare(sourceSquareId, Color.Yellow);
            }


            for (int i = 0; i < 64; i++)
            {
                int idx = i;
                int tidx = idx;

                if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
                {
                    tidx = 63 - idx;
                }

                int x2 = tidx % 8;
                int y2 = tidx / 8;
                Rectangle r = new Rectangle(boardRec.Left + x2 * sSize, boardRec.Top + y2 * sSize, sSize, sSize);
                int textureIndex = 0;
                // Chooses the light or dark texture from the parity of the drawn position. The
                // effect parameters are set both before and after Begin, so the pass sees the
                // values for this square. The batch is immediate, so the square is drawn inside
                // the pass.
                if (tidx % 2 == 0)
                    textureIndex = y2 % 2 == 0 ? 0 : 1;
                else
                    textureIndex = y2 % 2 == 0 ? 1 : 0;



                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                if (Highlighter.meshTintEnabled[i])
                {
                    this.board2deffect.Parameters["TintEnabled"].SetValue(true);
                    this.board2deffect.Parameters["TintColor"].SetValue(
                        Highlighter.meshTintColor[i]);
                    this.board2deffect.Parameters["width"].SetValue(boardTextures[textureIndex].Width);
                    this.board2deffect.Parameters["height"].SetValue(boardTextures[textureIndex].Height);
                    this.board2deffect.Parameters["xOffset"].SetValue(colorOffset[textureIndex].X);
                    this.board2deffect.Parameters["yOffset"].SetValue(colorOffset[textureIndex].Y);
                    this.board2deffect.Parameters["sSize"].SetValue(sSize);
                }
                else
                {
                    this.board2deffect.Parameters["TintEnabled"].SetValue(false);
                }

                this.board2deffect.Begin();
                this.board2deffect.CurrentTechnique.Passes[0].Begin();


                if (Highlighter.meshTintEnabled[i])
                {
                    this.board2deffect.Parameters["TintEnabled"].SetValue(true);
                    this.board2deffect.Parameters["TintColor"].SetValue(
                        Highlighter.meshTintColor[i]);
                    this.board2deffect.Parameters["width"].SetValue(boardTextures[textureIndex].Width);
                    this.board2deffect.Parameters["height"].SetValue(boardTextures[textureIndex].Height);
                    this.board2deffect.Parameters["xOffset"].SetValue(colorOffset[textureIndex].X);
                    this.board2deffect.Parameters["yOffset"].SetValue(colorOffset[textureIndex].Y);
                    this.board2deffect.Parameters["sSize"].SetValue(sSize);
                }
                else
                {
                    this.board2deffect.Parameters["TintEnabled"].SetValue(false);
                }

                // Each tile is inset 2 pixels on every side, taking its source area from the
                // texture at colorOffset.
                spriteBatch.Draw(boardTextures[textureIndex],
                    new Rectangle(r.Left + 2,
                    r.Top + 2, sSize - 4, sSize - 4), new Rectangle((int)colorOffset[textureIndex].X, (int)colorOffset[textureIndex].Y, sSize - 4, sSize - 4), Color.White, 0.0f,
                    new Vector2((float)sSize, (float)sSize) / 2.0f,
                    SpriteEffects.None, 0.0f);
                this.board2deffect.CurrentTechnique.Passes[0].End();
                this.board2deffect.End();

                spriteBatch.End();
                // colorOffset walks each texture in sSize steps, left to right and then down,
                // wrapping at the edges, so successive squares of one texture show different parts
                // of it. Example: a 256-wide texture with sSize 80 gives offsets 0, 80 and 160,
                // then 240 + 80 > 256, so the next row starts.
                colorOffset[textureIndex].X += sSize;
                if (colorOffset[textureIndex].X + sSize > boardTextures[textureIndex].Width)
                {
                    colorOffset[textureIndex].X = 0;
                    colorOffset[textureIndex].Y += sSize;
                    if (colorOffset[textureIndex].Y + sSize > boardTextures[textureIndex].Height)
                    {
                        colorOffset[textureIndex].Y = 0;
                    }
                }

                // Rank-and-file labels come from 128-pixel cells indexed by column and flipped
                // row, with both mirrored for cameras 1 and 2.
                if (ShowingRankAndFile)
                {
                    int rf_y = 7 - y2;
                    int rf_x = x2;
                    if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
                    {

                        rf_x = 7 - rf_x;
                        rf_y = 7 - rf_y;

                    }
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                    spriteBatch.Draw(rankAndFileTexture,
                       new Rectangle(r.Left,
                        r.Top, sSize, sSize), new Rectangle(rf_x * 128, rf_y * 128, 128, 128), Color.White, 0.0f,
                        new Vector2(64f, 64f),
                        SpriteEffects.None, 0.0f);
                    spriteBatch.End();
                }
            }
        }

        public Color OurColor(Vector4 color)
        {
            // Drops alpha; a Color built from a Vector3 is fully opaque.
            Vector3 v3 = new Vector3(color.X, color.Y, color.Z);
            return new Color(v3);
        }
        /// <summary>
        /// Draws the depth map.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public void DrawDepthMap(Effect effect)
        {
            // Sets world and inverse-transpose world for the given effect and assigns that effect
            // to every mesh part before drawing. This replaces the parts' effect, so DrawModel
            // assigns its own again on each call.
            effect.Parameters["g_matWorld"].SetValue(board.World);
            effect.Parameters["g_matWorldIT"].SetValue(Matrix.Invert(Matrix.Transpose(board.World)));
            foreach (ModelMesh mesh in board.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
        }
        public void DrawModel(string technique)
        {
            // Sets the named technique, camera matrices, shadow map, back-buffer size and light
            // position once; the per-square values follow in the mesh loop.
            effect.CurrentTechnique = effect.Techniques[technique];
            effect.Parameters["xWorld"].SetValue(board.World);
            effect.Parameters["xView"].SetValue(cameraManager.ActiveCamera.View);
            effect.Parameters["xProjection"].SetValue(cameraManager.ActiveCamera.Projection);

            effect.Parameters["ShadowMap"].SetValue(render.ShadowMap);

            int w = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int h = GraphicsDevice.PresentationParameters.BackBufferHeight;

            effect.Parameters["g_vRTDimensions"].SetValue(new Vector2((float)w, (float)h));

            effect.Parameters["xLightPosition"].SetValue(lightManager.Position);
            // targetOn is true when the target light's direction has a negative Y.
            if (lightManager.Direction[(int)LightComponent.LightName.target].Y < 0)
                effect.Parameters["targetOn"].SetValue(true);
            else
                effect.Parameters["targetOn"].SetValue(false);

            effect.Parameters["showRankAndFile"].SetValue(
                this.ShowingRankAndFile);
            // Sheet B is used for cameras 1 and 2 and sheet A otherwise, the same split that flips
            // the 2D board.
            if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
            {
                effect.Parameters["xRankAndFile"].SetValue(
                    rankAndFileTextureB);
            }
            else
            {
                effect.Parameters["xRankAndFile"].SetValue(
                    rankAndFileTextureA);
            }
            effect.Parameters["xCameraPos"].SetValue(
                cameraManager.ActiveCamera.Position);
            // For each mesh, the square number from its name picks the texture by parity and the
            // tint from Highlighter. The parts get this effect again before drawing.
            foreach (ModelMesh mesh in board.model.Meshes)
            {
                int squareId = Convert.ToInt16(mesh.Name.Substring(3));
                // Light or dark texture from square parity: a square is light when column parity
                // equals row parity. Integer division already floors squareId / 8.
                if (squareId % 2 == Math.Floor((double)(squareId / 8)) % 2)
                {
                    effect.Parameters["xColorMap"].SetValue(boardTextures[0]);
                }
                else
                {
                    effect.Parameters["xColorMap"].SetValue(boardTextures[1]);
                }
                effect.Parameters["xMeshPos"].SetValue(mesh.BoundingSphere.Center);
                effect.Parameters["xTintEnable"].SetValue(
                    Highlighter.meshTintEnabled[squareId]);
                effect.Parameters["xTint"].SetValue(
                    Highlighter.meshTintColor[squareId]);
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
        }
        /// <summary>
        /// Effect used for each square in Draw2DModel; LoadContent loads it.
        /// </summary>
        private Effect board2deffect;

        /// <summary>
        /// Last IsEveryoneReady value Update saw, used to detect when it changes.
        /// </summary>
        private bool isready;
        /// <summary>
        /// Edit menu opened by Start, B or Back in EditMode.
        /// </summary>
        private IPwnedEditMenu edit;



    }
}
