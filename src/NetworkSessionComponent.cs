/*
 * Runs a two-player networked chess session. It creates, finds and joins sessions through
 * asynchronous calls that the busy screen waits on, then relays each board action to the other
 * machine as tagged packets. Each outgoing packet is built in the shared writer as a string tag
 * plus a fixed payload and sent reliably in order. Update pumps the session, starts the game on
 * the host once both gamers are ready, and reads incoming packets by tag, reading each payload in
 * the order its sender wrote it. Session events (gamer joined or left, host changed, session
 * ended, invite accepted) update board, menus, stats and camera. PostInit must run first, because
 * it resolves every collaborating screen from the game's services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Pwned.Chess;
using System.ComponentModel;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    /// <summary>
    /// Component which uses the NetworkSession class to send and receive
    /// game packets and manage the state of a networked multiplayer session.
    /// </summary>
    class NetworkSessionComponent : DrawableGameComponent, IPwnedNetwork
    {
        /// <summary>
        /// Limits exposed as constants; CreateSession passes its own maximum of two gamers to
        /// BeginCreate.
        /// </summary>
        public const int MaxGamers = 16;
        public const int MaxLocalGamers = 4;

        IPwnedMessageBox messagebox;
        NetworkSession networkSession;
        IMessageDisplay messageDisplay;
        SpriteBatch spriteBatch;
        SpriteFont font;
        IPwnedBoard board;
        IPwnedPiece pieceManager;
        IPwnedGameOver gameover;
        IPwnedMainMenu mainmenu;
        GameType gameType;
        /// <summary>
        /// Handles of the pending asynchronous operations. findAsyncResult also carries the join
        /// started by StartJoinSession, so JoinSessionOperationCompleted must read it before
        /// another find or join replaces it.
        /// </summary>
        IAsyncResult findAsyncResult, createAsyncResult;
        IPwnedNetworkBusy busyScreen;
        IPwnedError error;
        IPwnedNetworkMenu networkMenu;
        IPwnedSessionsMenu sessions;
        /// <summary>
        /// Session type of the last find, checked when the find completes to decide whether to join
        /// without showing a list.
        /// </summary>
        NetworkSessionType sessionType;
        IPwnedStorage storage;
        IPwnedCheck check;
        IPwnedStats stats;
        IPwnedCamera camera;
        IPwnedNotifyOnJoin notify;
        IPwnedInput input;
        /// <summary>
        /// One writer and one reader serve every packet. Each sender fills the writer with a string
        /// tag and its payload and passes it straight to SendData, so two messages must never be
        /// built in it at the same time.
        /// </summary>
        PacketWriter writer = new PacketWriter();
        PacketReader reader = new PacketReader();
        /// <summary>
        /// Difficulty chosen in CreateSession; the create completion turns Private into one private
        /// gamer slot.
        /// </summary>
        DifficultyLevel difficulty;
        IPwnedStatusBar status;
        /// <summary>
        /// Local controller that started the current find, create or join; used for prompts,
        /// presence and stats.
        /// </summary>
        PlayerIndex playerIndex;
        /// <summary>
        /// Latest frame time, kept so callbacks without a GameTime (AcceptDraw, ForceDraw) can pass
        /// elapsed seconds to the game-over screen.
        /// </summary>
        GameTime lastGameTime;
        IPwnedSlotsMenu slots;
        IPwnedStateMenu state;
        IPwnedOptionsMenu options;
        /// <summary>
        /// Guards the one-time SetStatus call made outside the lobby once two gamers are ready;
        /// FindSession and CreateSession set it back to false.
        /// </summary>
        bool didsetstatus = false;
        /// <summary>
        /// Result of the last find, kept alive while the sessions menu shows it and disposed before
        /// the next find.
        /// </summary>
        AvailableNetworkSessionCollection availableSessions;

        public NetworkSessionComponent(Game game)
            : base(game)
        {
            // Stays hidden and idle until Activate hands it a session.
            Visible = false;
            Enabled = false;
            // Invites arrive through a static event, so this handler stays registered for the
            // component's lifetime and can fire while no session is open.
            NetworkSession.InviteAccepted += new EventHandler<InviteAcceptedEventArgs>(InviteAcceptedEventHandler);
            // Registering as IPwnedNetwork lets other components reach this one from the game's
            // services.
            game.Services.AddService(typeof(IPwnedNetwork),this);
        }

        #region IPwnedNetwork Members

        /// <summary>
        /// Public or private; CreateSessionOperationCompleted sets it from the chosen difficulty.
        /// </summary>
        public GameType GameType
        {
            get
            {
                return gameType;
            }
            set
            {
                gameType = value;
            }
        }
        /// <summary>
        /// Tell everyone that the player wants to draw
        /// </summary>
        /// <param name="loser"></param>
        public void OfferDraw(PlayerColor loser)
        {
            // Does nothing without a session. Sends the offerdraw tag and the color as an int; the
            // receiver reads only the tag, deactivates its board and asks its player to answer
            // through AcceptDraw or RejectDraw.
            if (networkSession != null)
            {
                writer.Write("offerdraw");
                writer.Write((int)loser);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Tell everyone that the player canceled the draw offer
        /// </summary>
        /// <param name="loser"></param>
        public void CancelDraw(PlayerColor loser)
        {
            // The receiver closes its draw confirmation box, reactivates its board and says the
            // offer was withdrawn.
            if (networkSession != null)
            {
                writer.Write("canceldraw");
                writer.Write((int)loser);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Tell everyone that the source square of a move was locked in
        /// </summary>
        /// <param name="sourceSquareId"></param>
        public void SourceClick(int sourceSquareId)
        {
            // Payload is the square id; the receiver stores it as its own source square and
            // refreshes highlights.
            if (networkSession != null)
            {
                writer.Write("sourceclick");
                writer.Write(sourceSquareId);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Tell everyone that the highlight rules changed
        /// </summary>
        public void SetHighlightRules()
        {
            // Sends the current HighlightRules as an int; the receiver applies it, refreshes
            // highlights and rebuilds its main menu if it is shown.
            if (networkSession != null)
            {
                writer.Write("sethighlightrules");
                writer.Write((int)board.HighlightRules);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            } 
        }
        /// <summary>
        /// Tell everyone that they should restart the game
        /// </summary>
        public void ResetBoard()
        {
            if (networkSession != null)
            {
                // Only the host writes session properties, so the Custom flag changes here only on
                // the host: 0 for a standard board, 1 otherwise, the same values CreateSession
                // publishes.
                if (board.IsStandardBoard())
                {
                    if (Network.IsHost)
                        Network.SessionProperties[(int)SessionProperty.Custom] = 0;
                }
                else
                {
                    if (Network.IsHost)
                        Network.SessionProperties[(int)SessionProperty.Custom] = 1;
                }
                // The restart tag has no payload; the receiver resets its board, puts it back into
                // Playing and clears the source square.
                writer.Write("restart");
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Tell everyone that the destination square was locked in
        /// </summary>
        /// <param name="mouseOverSquareId"></param>
        public void DestClick(int mouseOverSquareId)
        {
            if (networkSession != null)
            {
                // Order matters: the destination goes first and the current source square second,
                // which is how the destclick branch of Update reads them before making the move.
                writer.Write("destclick");
                writer.Write(mouseOverSquareId);
                writer.Write(board.SourceSquare);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Tell everyone about the moused over square
        /// </summary>
        /// <param name="mouseOverSquareId"></param>
        public void UpdateMouseTarget(int mouseOverSquareId)
        {
            if (networkSession != null)
            {
                // The receiver moves its target light only for a square of 0 or above, but calls
                // MoveMouse for any value.
                writer.Write("update");
                writer.Write(mouseOverSquareId);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Request the stats of the other guy
        /// </summary>
        public void RequestStats()
        {
            if (networkSession != null)
            {
                // The other machine answers with a statsresponse packet of eighteen counters,
                // handled at the end of Update.
                writer.Write("requeststats");
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }


        #endregion

        void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            try
            {
                // Any current session is disposed first, because JoinInvited creates a new one.
                LeaveSession();
                
                // Joins with one local gamer; this local variable shadows the field, and Activate
                // then stores it in the field.
                NetworkSession networkSession = NetworkSession.JoinInvited(1);
                
                Activate(networkSession);

                board.EditMode = false;

                // Subscribed so that a later host migration to this machine calls BecameHost.
                Network.HostChanged += this.BecameHost;

                board.BoardState = BoardStates.Playing;
                
                // we push sitdown to the user because if they were the host when they invited
                // someone, and the receiver of the invitation became the host (because they got
                // the invitation first), it's possible that the original host will then be made
                // to zombie watch all of the games if they don't press a key
                messagebox.Activate(playerIndex, "Press [A] to sit down, press [B] see menu", SitDown, Leave, false);

                // Highlight rules come from the session property the host set in CreateSession.
                board.HighlightRules = (HighlightRulesEnum)networkSession.SessionProperties[(int)SessionProperty.Highlight].Value;
                
                board.ChooseCameraStart();

                // Sends this machine's camera so the other side stores it as the remote view.
                UpdateCamera(camera.ActiveCameraIndex, camera.ActiveCamera.Position);
                
                if (mainmenu.Visible)
                    mainmenu.BuildMenu();
                
                Highlighter.Update();
            }
            catch (Exception exc)
            {
                // Any exception from the steps above is shown in a message box whose close does
                // nothing.
                messagebox.Activate(board.ThisPlayerIndex, 
                    exc.Message,delegate(object a,EventArgs b){return;});
            }
        }

        /// <summary>
        /// Detaches the three handlers that Activate attached; networkSession must still be set
        /// when this runs.
        /// </summary>
        public void Deactivate()
        {
            Visible = false;
            Enabled = false;
            networkSession.GamerJoined -= GamerJoined;
            networkSession.GamerLeft -= GamerLeft;
            networkSession.SessionEnded -= NetworkSessionEnded;
        }

        public void PostInit()
        {
            // All services are looked up here rather than in the constructor, because other
            // components may register theirs later. Every field below stays null until this has
            // run.
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            messageDisplay = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            gameover = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            busyScreen = (IPwnedNetworkBusy)Game.Services.GetService(typeof(IPwnedNetworkBusy));
            error = (IPwnedError)Game.Services.GetService(typeof(IPwnedError));
            networkMenu = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            sessions = (IPwnedSessionsMenu)Game.Services.GetService(typeof(IPwnedSessionsMenu));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            stats = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            camera = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            notify = (IPwnedNotifyOnJoin)Game.Services.GetService(typeof(IPwnedNotifyOnJoin));

        }

        /// <summary>
        /// Tell everyone that an EnemyDraw has be accepted, on this machine
        /// </summary>
        public void ForceDraw()
        {
            // Used when this machine accepts the other side's draw offer. The tag has no payload;
            // the receiver handles forcedraw like acceptdraw, so both machines record the draw.
            writer.Write("forcedraw");
            messageDisplay.ShowMessage(Strings.DrawOfferAccepted);
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            // Marks the game drawn locally, then counts a drawn and finished game under system
            // link or, for any other session type, live.
            GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Drawn;
            Stats s = storage.LoadStats(board.ThisPlayerIndex);
            if (networkSession.SessionType == NetworkSessionType.SystemLink)
            {
                s.systemlinkDrawn++;
                s.systemlinkFinished++;
            }
            else
            {
                s.liveDrawn++;
                s.liveFinished++;
            }
            storage.SaveStats(board.ThisPlayerIndex, s);
            // PlayerColor.All tells the game-over screen nobody won; lastGameTime is used because
            // no GameTime is passed in.
            gameover.Activate(PlayerColor.All, lastGameTime.TotalGameTime.TotalSeconds);
        }
        protected override void LoadContent()
        {
            // The font path contains the resolution's name as a folder, so each resolution loads
            // its own Message font.
            ContentManager content = Game.Content;
            font = content.Load<SpriteFont>(
                @"Fonts\" + XNAUtil.Resolution.ToString() + "\\" + "Message");
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Stores the session and attaches the gamer-joined, gamer-left and session-ended handlers.
        /// The create, join and invite paths call this before anything else uses Network.
        /// </summary>
        public void Activate(NetworkSession networkSession)
        {
            this.networkSession = networkSession;
            Visible = true;
            Enabled = true;
            networkSession.GamerJoined += GamerJoined;
            networkSession.GamerLeft += GamerLeft;
            networkSession.SessionEnded += NetworkSessionEnded;
        }

        /// <summary>
        /// Null whenever no session is open; LeaveSession sets it back to null.
        /// </summary>
        public NetworkSession Network
        {
            get { return networkSession; }
        }

        public override  void Update(GameTime gameTime)
        {
            // Stored before the null check, so callbacks get a recent time even between sessions.
            lastGameTime = gameTime;
            if (networkSession == null)
                return;
            try
            {
                // Pumps the session, which sends and receives queued data and raises its events
                // (joined, left, ended, host changed) from inside this call.
                networkSession.Update();
                // An ended session is disposed and the frame stops here, before any packets are
                // read.
                if (networkSession.SessionState == NetworkSessionState.Ended)
                {
                    LeaveSession();
                    return;
                }

            }
            catch (NetworkException exc)
            {
                // Network errors are shown, and the session is left only when the player closes
                // the box.
                messagebox.Activate(board.ThisPlayerIndex, exc.Message, delegate(object a, EventArgs b) { LeaveSession(); });
            }
            // In the lobby only the host starts play, and only when exactly two gamers are present
            // and all have set IsReady.
            if (networkSession.SessionState == NetworkSessionState.Lobby)
            {
                // If we are the host, and everyone is ready, we should proceed to gmae play
                if (networkSession.AllGamers.Count == 2 &&  networkSession.IsEveryoneReady && Network.IsHost)
                {
                    board.BoardState = BoardStates.Playing;
                    state.SetAllowUpdate(false);

                    // playing against a boss gamer starts a boss battle
                    if (networkSession.RemoteGamers[0].Gamertag == "bossplayer1" || networkSession.RemoteGamers[0].Gamertag == "bossplayer2")
                    {
                        messageDisplay.ShowMessage(Strings.BossBattle);

                            XNAUtil.SetPresenceFor(playerIndex,GamerPresenceMode.BattlingBoss);
                            board.BossBattle = true;
                    }
                    else
                    {
                        XNAUtil.SetPresenceFor(playerIndex, GamerPresenceMode.OnlineVersus);
                    }

                    // Tells the guest about boss status: the value is 1 against a reserved
                    // gamertag, otherwise the host's own boss-win count. The guest turns on
                    // BossBattle for any value above zero, so a host with 3 boss wins makes it a
                    // boss battle there too.
                    Stats s = storage.LoadStats(board.ThisPlayerIndex);
                    writer.Write("bossWins");
                    if (networkSession.RemoteGamers[0].Gamertag == "bossplayer1" || networkSession.RemoteGamers[0].Gamertag == "bossplayer2")
                        writer.Write(1);
                    else
                        writer.Write(s.bossWins);

                    networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);

                    // Counts a started game under system link or live. The stats are loaded for
                    // ThisPlayerIndex and saved for playerIndex.
                    if (networkSession.SessionType == NetworkSessionType.SystemLink)
                        s.systemlinkStarted++;
                    else
                        s.liveStarted++;
                    storage.SaveStats(playerIndex, s);
                    board.SetStatus();

                    notify.SetIdleTime(5.0f);

                    // StartGame moves the session out of the lobby, so this block runs once per
                    // game.
                    Network.StartGame();
                    if (mainmenu.Visible)
                        mainmenu.BuildMenu();
                }
            }
            else
            {
                // Outside the lobby, each machine refreshes its status once after both gamers are
                // ready.
                if (!didsetstatus &&  networkSession.AllGamers.Count == 2 &&  networkSession.IsEveryoneReady)
                {
                    board.SetStatus();
                    didsetstatus = true;
                }
            }

            // Drains every queued packet this frame. Each packet starts with a string tag that
            // selects a branch below, and that branch must read exactly what its sender wrote, in
            // the same order.
            while (networkSession.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                networkSession.LocalGamers[0].ReceiveData(reader, out sender);

                // Discard packets sent by local gamers: we already know their state!
                if (sender.IsLocal)
                    continue;

                string type = reader.ReadString();

                // A remote gamer is telling us his mouse has moved.
                if (type == "update")
                {
                    // Square ids run row by row, eight per row: m is the row and n the column,
                    // mirrored by 7 - n. For id 10, m = 1 and n = 2, so the target is (1, 0, -1)
                    // plus the offset, which gives (1.5, 1.075, 2.5). Id 0 gives (3.5, 1.075,
                    // 3.5).
                    board.MouseOverSquare = reader.ReadInt32();
                    if (board.MouseOverSquare > -1)
                    {
                        int m = board.MouseOverSquare / 8;
                        int n = board.MouseOverSquare % 8;
                        Vector3 mtarget = new Vector3(7 - n - 4, 0, -m);
                        mtarget = mtarget + new Vector3(0.5f, 1.075f, 3.5f);
                        board.TargetMouse = mtarget;
                        board.UpdateTargetLightPosition();
                        Highlighter.UpdateFast();
                    }
                    // Called even for a negative square, when no new target was set.
                    board.MoveMouse(false);
                }
                // a guest is reporting the fast sync stuff
                else if (type == "smallsync")
                {
                    // Same order SmallSync writes: the turn as an int, then the two kingside and
                    // the two queenside castle flags.
                    GameLibrary.ChessGame.GameBoard.State.WhosTurn = (PlayerColor)reader.ReadInt32();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1] = reader.ReadBoolean();
                    if (state.Visible)
                        state.BuildMenu();
                }
                // a guest is reporting the slow sync stuff
                else if (type == "statusupdate")
                {
                    // Sent by StartSit when the other player sits down; this side refreshes its
                    // status line.
                    board.SetStatus();
                }
                // a remote gamer is reporting his camera
                else if (type == "updatecamera")
                {
                        // Stored on the camera component as the other player's view.
                        camera.RemoteIndex = reader.ReadInt32();
                        camera.RemotePosition = reader.ReadVector3();
                }
                // the host is reporting whether this is the boss battle or not
                else if (type == "bossWins")
                {
                    int wins = reader.ReadInt32();
                    if (wins > 0)
                        board.BossBattle = true;
                }
                // a remote gamer is telling us someone clicked on a source square
                else if (type == "sourceclick")
                {
                    // Adopts the other side's selected source square so both boards highlight the
                    // same piece.
                    board.SourceSquare = reader.ReadInt32();
                    Highlighter.Update();
                }
                // a remote gamer is telling us someone clicked on a dest square: make the move
                else if (type == "destclick")
                {
                    // first, make sure we're looking at the current move
                    if (board.ShowingLastMove)
                    {
                        // If this player is looking at the previous move, the board switches back
                        // to the current one before the new move is applied.
                        board.ShowThisMove();
                    }
                    // Reads the destination and then the source, the order DestClick writes them;
                    // the source is set on the board before MakeMoveTo uses it.
                    int destSquare = reader.ReadInt32();
                    board.SourceSquare = reader.ReadInt32();
                    board.MakeMoveTo(destSquare);
                    Highlighter.Update();
                }
                else if (type == "sethighlightrules")
                {
                    board.HighlightRules = (HighlightRulesEnum)reader.ReadInt32();
                    Highlighter.Update();
                    if (mainmenu.Visible)
                        mainmenu.BuildMenu();
                }
                else if (type == "createunbeatable")
                {
                    // Makes the local player an unbeatable boss: the setting is saved to storage
                    // and also set in memory so it applies at once.
                    Settings s = Pwned.SettingsFor(board.ThisPlayerIndex);
                    s.Unbeatable = true;
                    storage.SaveSettings(board.ThisPlayerIndex, s);
                    Pwned.SetSettingsFor(board.ThisPlayerIndex, s);
                    messageDisplay.ShowMessage("You have been turned into an unbeatable boss!");
                }
                else if (type == "finishpromotion")
                {
                    // Completes the pending promotion with the piece type the other side chose.
                    board.CompletePromotion((PieceType)reader.ReadInt32());
                }
                else if (type == "boardstatesync")
                {
                    // Reads two sets of seven 64-bit boards, one set for each color index 0 and 1,
                    // in the nested order SendSync writes them (color outer, piece type inner): 14
                    // values in all.
                    for (int k = 0; k < 2; k++)
                    {
                        UInt64[] bb = new ulong[7];
                        for (int i = 0; i < 7; i++)
                        {
                            bb[i] = reader.ReadUInt64();
                        }
                        GameLibrary.ChessGame.GameBoard.SetBB((PlayerColor)k, bb);
                    }
                    // The bitboards are followed by the turn, the sender's color and the sender's
                    // source square, then the four castle flags.
                    uint iWhosTurn = reader.ReadUInt32();
                    uint iPlayerColor = reader.ReadUInt32();
                    int iSourceSquare = reader.ReadInt32();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0] = reader.ReadBoolean();
                    GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1] = reader.ReadBoolean();
                    // Move count, then eight fields per move in the order SendSync writes them;
                    // square numbers are turned back into squares with Util.Square.
                    int moveCount = reader.ReadInt32();

                    List<Move> theHistory = new List<Move>();
                    for (int m = 0; m < moveCount; m++)
                    {
                        Move mymove = new Move();
                        mymove.CapturedSquare = Util.Square(reader.ReadInt32());
                        mymove.CapturedPieceType = (PieceType)reader.ReadInt32();
                        mymove.CapturedPlayerColor = (PlayerColor)reader.ReadInt32();
                        mymove.From = Util.Square(reader.ReadInt32());
                        mymove.Notation = reader.ReadString();
                        mymove.PromotePiece = (PieceType)reader.ReadInt32();
                        mymove.Result = (MoveResult)reader.ReadInt32();
                        mymove.To = Util.Square(reader.ReadInt32());
                        theHistory.Add(mymove);
                    }
 
                    // The received list replaces the local move history.
                    GameLibrary.ChessGame.MoveHistory = theHistory;

                    board.SourceSquare = iSourceSquare;
                    GameLibrary.ChessGame.GameBoard.State.WhosTurn = (PlayerColor)iWhosTurn;
                    PlayerColor color;
                    // The sender's color decides this machine's side: a value of 1 makes it white,
                    // any other value black. The local controller takes that side, and the other
                    // side's index is set to -1.
                    if (iPlayerColor == 1)
                    {
                        color = PlayerColor.White;
                        board.WhitePlayerIndex = (int)playerIndex;
                        board.BlackPlayerIndex = -1;
                    }
                    else
                    {
                        color = PlayerColor.Black;
                        board.BlackPlayerIndex = (int)playerIndex;
                        board.WhitePlayerIndex = -1;
                    }
                    // Once the state is replaced, attack moves and valid moves are regenerated,
                    // then pieces, camera, check state and highlights are rebuilt from them.
                    GameLibrary.ChessGame.GameBoard.GenerateAttackMoves();
                    GameLibrary.ChessGame.GameBoard.HasValidMoves();
                    board.PlayerColor = color;
                    pieceManager.SetupPieces();
                    board.ChooseCameraStart();
                    check.CheckForCheck();
                    Highlighter.Update();
                }
                // a remote gamer is telling us have resigned
                else if (type == "resign")
                {
                        // Ends the game locally, stops board input and closes any open menu before
                        // the game-over screen appears.
                        GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Resigned;
                        board.Deactivate();
                        board.BoardState = BoardStates.Setup;
                        int iResigned = reader.ReadInt32();
                        if (mainmenu.Visible)
                            mainmenu.Deactivate();
                        if (slots.Visible)
                            slots.Deactivate();
                        if (options.Visible)
                            options.Deactivate();
                        if (state.Visible)
                            state.Deactivate();
                    // The gamertag is used only in the message; ??? is shown if the other gamer
                    // has already gone.
                    string gamertag;
                    if (networkSession.RemoteGamers.Count > 0)
                        gamertag = networkSession.RemoteGamers[0].Gamertag;
                    else
                        gamertag = "???";
                    // The resigned value picks the winner passed to the game-over screen: 0 gives
                    // Black, any other value White.
                    if (iResigned == 0)
                    {
                        messageDisplay.ShowMessage(string.Format(Strings.SomeguyResigned, gamertag));
                        gameover.Activate(PlayerColor.Black, gameTime.TotalGameTime.TotalSeconds);
                    }
                    else
                    {
                        messageDisplay.ShowMessage(string.Format(Strings.SomeguyResigned, gamertag));
                        gameover.Activate(PlayerColor.White, gameTime.TotalGameTime.TotalSeconds);
                    }
                    // The player who resigned is the other one, so this machine records a finished
                    // game and a win. Winning a boss battle also adds a boss win and makes this
                    // player a boss.
                    if (Network.SessionType == NetworkSessionType.SystemLink)
                    {
                        Stats s = storage.LoadStats(board.ThisPlayerIndex);
                        s.systemlinkFinished++;
                        s.systemlinkWon++;
                        if (board.BossBattle)
                        {
                            s.bossWins++;                        
                            Pwned.IsBoss=true;
                        }

                        storage.SaveStats(board.ThisPlayerIndex,s);
                    }
                    else
                    {
                        Stats s = storage.LoadStats(board.ThisPlayerIndex);
                        s.liveFinished++;
                        s.liveWon++;
                        if (board.BossBattle)
                        {
                            s.bossWins++;
                            Pwned.IsBoss = true;
                        }
                        storage.SaveStats(board.ThisPlayerIndex,s);
                    }
                }
                // A remote gamer is giving us a draw offer
                else if (type == "offerdraw")
                {
                    // Board input stops while the draw question is open; the answer goes back
                    // through AcceptDraw or RejectDraw.
                    board.Deactivate();
                    messagebox.Activate(board.ThisPlayerIndex, Strings.ConfirmDraw, AcceptDraw, RejectDraw);
                }
                // a remote gamer is rejecting our draw offer
                else if (type == "rejectdraw")
                {
                    // Closes the box this player saw while the offer was pending and gives board
                    // control back.
                    messagebox.Deactivate();
                    board.Activate();
                    messageDisplay.ShowMessage(Strings.DrawOfferWasRejected);
                }
                // a remote gamer is canceling their draw offer
                else if (type == "canceldraw")
                {
                    messagebox.Deactivate();
                    board.Activate();
                    messageDisplay.ShowMessage(Strings.DrawOfferWasCanceled);
                }
                // a remote gamer accepted our draw offer, or another machine forced the draw
                else if (type == "acceptdraw" || type == "forcedraw")
                {
                    // Both acceptdraw and forcedraw end the game as a draw here, count it under
                    // the session type and show the game-over screen with no winner.
                    GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Drawn;
                    if (networkSession.SessionType == NetworkSessionType.SystemLink)
                    {
                        Stats s = storage.LoadStats(board.ThisPlayerIndex);
                        s.systemlinkDrawn++;
                        s.systemlinkFinished++;
                        storage.SaveStats(board.ThisPlayerIndex, s);
                    }
                    else
                    {
                        Stats s = storage.LoadStats(board.ThisPlayerIndex);
                        s.liveFinished++;
                        s.liveDrawn++;
                        storage.SaveStats(board.ThisPlayerIndex, s);
                    }
                    messageDisplay.ShowMessage(Strings.DrawOfferWasAccepted);
                    messagebox.Deactivate();
                    gameover.Activate(PlayerColor.All, gameTime.TotalGameTime.TotalSeconds);
                }
                // intipate the restart.  this only comes from the server
                else if (type == "restart")
                {
                    // Resets and reactivates the board; the source square is cleared so no old
                    // selection stays highlighted.
                    messageDisplay.ShowMessage(Strings.HostRestartedTheGame);
                    board.BoardState = BoardStates.Playing;
                    board.ResetBoard();
                    board.Activate();
                    board.SetStatus();
                    board.SourceSquare = -1;
                    Highlighter.Update();
                }
                // somebody wants our stats
                else if (type == "requeststats")
                {
                    messageDisplay.ShowMessage(Strings.SendingYourStatsToTheOtherPlayer);
                    // Reply layout: six live counters, six system-link counters, then six local
                    // counters, each group in the order started, finished, won, lost, drawn,
                    // resigned.
                    writer.Write("statsresponse");
                    Stats s = storage.LoadStats(board.ThisPlayerIndex);
                    writer.Write(s.liveStarted);
                    writer.Write(s.liveFinished);
                    writer.Write(s.liveWon);
                    writer.Write(s.liveLost);
                    writer.Write(s.liveDrawn);
                    writer.Write(s.liveResigned);
                    writer.Write(s.systemlinkStarted);
                    writer.Write(s.systemlinkFinished);
                    writer.Write(s.systemlinkWon);
                    writer.Write(s.systemlinkLost);
                    writer.Write(s.systemlinkDrawn);
                    writer.Write(s.systemlinkResigned);
                    writer.Write(s.localStarted);
                    writer.Write(s.localFinished);
                    writer.Write(s.localWon);
                    writer.Write(s.localLost);
                    writer.Write(s.localDrawn);
                    writer.Write(s.localResigned);
                    networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                }
                // somebody is getting our stats
                else if (type == "statsresponse")
                {
                    // Each group of six goes into its own property set: A gets the live counters,
                    // B system link, C local; slot 5 takes the resigned count.
                    NetworkSessionProperties resultA = new NetworkSessionProperties();
                    NetworkSessionProperties resultB = new NetworkSessionProperties();
                    NetworkSessionProperties resultC = new NetworkSessionProperties();
                    resultA[(int)SessionProperty.Started] = reader.ReadInt32();
                    resultA[(int)SessionProperty.Finished] = reader.ReadInt32();
                    resultA[(int)SessionProperty.Wins] = reader.ReadInt32();
                    resultA[(int)SessionProperty.Losses] = reader.ReadInt32();
                    resultA[(int)SessionProperty.Draws] = reader.ReadInt32();
                    resultA[5] = reader.ReadInt32();

                    resultB[(int)SessionProperty.Started] = reader.ReadInt32();
                    resultB[(int)SessionProperty.Finished] = reader.ReadInt32();
                    resultB[(int)SessionProperty.Wins] = reader.ReadInt32();
                    resultB[(int)SessionProperty.Losses] = reader.ReadInt32();
                    resultB[(int)SessionProperty.Draws] = reader.ReadInt32();
                    resultB[5] = reader.ReadInt32();
                    
                    resultC[(int)SessionProperty.Started] = reader.ReadInt32();
                    resultC[(int)SessionProperty.Finished] = reader.ReadInt32();
                    resultC[(int)SessionProperty.Wins] = reader.ReadInt32();
                    resultC[(int)SessionProperty.Losses] = reader.ReadInt32();
                    resultC[(int)SessionProperty.Draws] = reader.ReadInt32();
                    resultC[5] = reader.ReadInt32();
                    // The stats screen shows the three sets to the local player.
                    stats.Activate(board.ThisPlayerIndex, resultA, resultB, resultC);
                }
            }
        }
        /// <summary>
        /// Sends the camera index and position; the receiver stores them as RemoteIndex and
        /// RemotePosition. A session must be open when this is called.
        /// </summary>
        public void UpdateCamera(int cameraIndex, Vector3 position)
        {
            writer.Write("updatecamera");
            writer.Write(cameraIndex);
            writer.Write(position);
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
       /// <summary>
       /// Removes the machine of the first remote gamer from the session; on that machine the
       /// session ends with RemovedByHost.
       /// </summary>
       public void Kick()
        {
            networkSession.RemoteGamers[0].Machine.RemoveFromSession();
        }
        /// <summary>
        /// Board control returns only if no main, options or slots menu covers it. The offerer
        /// receives rejectdraw, closes its box and reactivates its board.
        /// </summary>
        private void RejectDraw(object sender, EventArgs e)
        {
            if (!mainmenu.Visible && !options.Visible && !slots.Visible)
                board.Activate();
            messageDisplay.ShowMessage(Strings.RejectedTheDrawOffer);
            writer.Write("rejectdraw");
            writer.Write((int)board.PlayerColor);
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
        /// <summary>
        /// Handler for the confirmation box opened by an offerdraw packet. It sends acceptdraw so
        /// the offerer records the draw too, then records the draw and a finished game here.
        /// </summary>
        private void AcceptDraw(object sender, EventArgs e)
        {
            board.Visible=true;
            writer.Write("acceptdraw");
            writer.Write((int)board.PlayerColor);
            messageDisplay.ShowMessage(Strings.DrawOfferAccepted);
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Drawn;
            Stats s = storage.LoadStats(board.ThisPlayerIndex);
            if (networkSession.SessionType == NetworkSessionType.SystemLink)
            {
                s.systemlinkDrawn++;
                s.systemlinkFinished++;
            }
            else
            {
                s.liveDrawn++;
                s.liveFinished++;
            }
            storage.SaveStats(board.ThisPlayerIndex, s);
            gameover.Activate(PlayerColor.All, lastGameTime.TotalGameTime.TotalSeconds);
        }
        /// <summary>
        /// Tell everyone that the promotion is complete
        /// </summary>
        /// <param name="p"></param>
        public void CompletePromotion(PieceType p)
        {
            // Tag plus the chosen piece type as an int; the receiver completes its own pending
            // promotion with it.
            if (networkSession != null)
            {
                writer.Write("finishpromotion");
                writer.Write((int)p);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder );
            }
        }
        /// <summary>
        /// Makes the other player an unbeatable boss on their machine; a session must be open.
        /// </summary>
        public void CreateUnbeatable()
        {
            writer.Write("createunbeatable");
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }
        public override void Draw(GameTime gameTime)
        {
            // The waiting text is drawn only while the session holds a single gamer.
            if (networkSession!=null && networkSession.AllGamers.Count == 1)
            {
                string message = Strings.WaitingForOtherPlayer;
                Viewport viewport = Game.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                Vector2 size = font.MeasureString(message);
                // Adds 16 pixels of height before centering, which moves the text up 8 pixels. For
                // a 1280x720 viewport and 400x40 text, size becomes (400, 56) and position (440,
                // 332).
                size.Y += 16f;
                Vector2 position = (viewportSize - size) / 2f;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
                spriteBatch.DrawString(font, message, position, Color.White);
                spriteBatch.End();
            }     
        }

        void GamerJoined(object sender, GamerJoinedEventArgs e)
        {

            Highlighter.Update();
            // this bit is for what the host should do when the girl joins
            if (!e.Gamer.IsHost)
            {
                // Runs when the joining gamer is not the host. An open game-over screen is closed
                // and the board reactivated so play can go on.
                if (gameover.Visible)
                {
                    gameover.Deactivate();
                    board.Activate();
                }
                if (mainmenu.Visible)
                    mainmenu.BuildMenu();
                board.SetStatus();

                // The camera start is chosen again, and the local camera is sent so the other side
                // has it.
                board.ChooseCameraStart();

                UpdateCamera(camera.ActiveCameraIndex, camera.ActiveCamera.Position);

                // Only the host announces the newcomer and sends the full board sync, so the guest
                // takes over the host's position, turn, castle flags and history.
                if (networkSession.IsHost)
                {
                    messageDisplay.ShowMessage(e.Gamer.Gamertag + " joined the game");
                    SendSync();
                }
            }
        }

        /// <summary>
        /// Tells the remote player the small sync stuff to make the game
        /// sane
        /// </summary>
        public void SmallSync()
        {
            // Sends the turn and castle flags without the bitboards; the smallsync branch of
            // Update reads them in this order.
            if (networkSession != null)
            {
                writer.Write("smallsync");
                writer.Write((int)GameLibrary.ChessGame.GameBoard.State.WhosTurn);
                writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0]);
                writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1]);
                writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0]);
                writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1]);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// Tells the remote player everything about the current board and
        /// game state + move history
        /// </summary>
        public void SendSync()
        {
            // Packet layout: tag, 14 bitboards, turn, sender's color, source square, four castle
            // flags, move count, then eight fields per move. The boardstatesync branch of Update
            // reads in exactly this order, so any change must be made on both sides.
            writer.Write("boardstatesync");
            // Send the bitboards
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < 7; i++)
                {
                    // Color outer and piece type inner, with indices 0 to 6 cast to PieceType.
                    writer.Write(GameLibrary.ChessGame.GameBoard.GetBB((PlayerColor)j, (PieceType)i));
                }
            }
            // send whos turn it is 
            writer.Write((int)GameLibrary.ChessGame.GameBoard.State.WhosTurn);
            // send what color we are
            writer.Write((int)board.PlayerColor);
            // send whats the last move
            writer.Write(board.SourceSquare);
            // send castle flags
            writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0]);
            writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1]);
            writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0]);
            writer.Write(GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1]);
            // send move history
            writer.Write(GameLibrary.ChessGame.MoveHistory.Count);
            foreach (Move u in GameLibrary.ChessGame.MoveHistory)
            {
                // Squares are sent as their SqNum and rebuilt with Util.Square on the receiver.
                writer.Write(u.CapturedSquare.SqNum);
                writer.Write((int)u.CapturedPieceType);
                writer.Write((int)u.CapturedPlayerColor);
                writer.Write(u.From.SqNum);
                writer.Write(u.Notation);
                writer.Write((int)u.PromotePiece);
                writer.Write((int)u.Result);
                writer.Write(u.To.SqNum);
            }
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// Marks the local gamer ready again after the host ends a game, so the lobby check in
        /// Update can start the next game once another gamer is ready.
        /// </summary>
        void GameEnded(object sender, GameEndedEventArgs e)
        {
            Network.LocalGamers[0].IsReady = true;
        }

        void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // The boss-battle flag is cleared when the opponent leaves, unless this player is a
            // boss.
            if (board.BossBattle && !Pwned.IsBoss)
                board.BossBattle = false; 
            
            // The host ends the session's game while GameState is zero and the session has left
            // the lobby, which takes the session back to the lobby; GameEnded then marks the host
            // ready.
            if (GameLibrary.ChessGame.GameBoard.State.GameState == 0 && Network.IsHost && Network.SessionState != NetworkSessionState.Lobby)
            {
                Network.GameEnded += GameEnded;
                Network.EndGame();
            }
            // A message and the status bar both name the gamer who left, and any open main or
            // game-over menu is rebuilt.
            messageDisplay.ShowMessage(Strings.MessageGamerLeft, e.Gamer.Gamertag);
            status.Activate(string.Format(Strings.SomeguyLeftTheGame,e.Gamer.Gamertag));
            if (mainmenu.Visible)
                mainmenu.BuildMenu();
            if (gameover.Visible)
                gameover.BuildMenu();

        }


        void NetworkSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            // When the host ends the session or the network fails, the player is only told. A
            // kicked player also leaves the session, resets and ends the local game and goes back
            // to the network menu when the box closes. A sign-out shows nothing.
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.HostEndedSession:
                    messagebox.Activate(
                        (PlayerIndex)board.ActivePlayerIndex, 
                        Strings.LostContactWithHost,
                        delegate(object a, EventArgs b){return;});
                    break;

                case NetworkSessionEndReason.RemovedByHost:
                    messagebox.Activate(
                        (PlayerIndex)board.ActivePlayerIndex, 
                        Strings.YouWereKicked, 
                        delegate(object a, EventArgs b)
                                {
                                    LeaveSession();
                                    board.ResetBoard();
                                    board.BoardState = BoardStates.Setup;
                                    board.Deactivate();
                                    status.Activate(Strings.YouWereKickedByTheHost);
                                    GameLibrary.ChessGame.EndGame();
                                    networkMenu.Activate();
                                });
                    break;

                case NetworkSessionEndReason.ClientSignedOut:
                    break;

                case NetworkSessionEndReason.Disconnected:
                default:
                    messagebox.Activate(
                        (PlayerIndex)board.ActivePlayerIndex, 
                        Strings.DisconnectedDueToNetworkError, 
                        delegate(object a, EventArgs b){return;});
                    break;
            }

        }

        /// <summary>
        /// The receiver passes the color value to its game-over screen and counts a win for itself.
        /// </summary>
        public void Resign(PlayerColor loser)
        {
            if (networkSession != null)
            {
                writer.Write("resign");
                writer.Write((int)loser);
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// Sends the same restart packet as ResetBoard but leaves the Custom property as it is.
        /// </summary>
        public void RestartGame()
        {
            if (networkSession != null)
            {
                writer.Write("restart");
                networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// dispose of all networkies
        /// </summary>
        public void LeaveSession()
        {
            // The boss-battle flag is cleared even when no session is open.
            board.BossBattle = false;
            if (networkSession != null)
            {
                // The field is nulled after disposal, so every null check in this class treats the
                // component as offline.
                networkSession.Dispose();
                networkSession = null;
            }
        }

        /// <summary>
        /// begin a find operation
        /// </summary>
        /// <param name="sessionType"></param>
        public void FindSession(NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            // Stores the controller and session type for the completion handler and clears
            // didsetstatus for the next game.
            this.playerIndex = playerIndex;
            this.sessionType = sessionType;
            didsetstatus = false;
            // The previous find's collection is disposed before a new search replaces it.
            if (availableSessions != null)
            {
                availableSessions.Dispose();
                availableSessions = null;
            }
            try
            {
                // Searches for the one signed-in gamer at playerIndex with no search properties;
                // the busy screen waits on the result and then calls
                // FindSessionsOperationCompleted.
                List<SignedInGamer> theplayers = new List<SignedInGamer>();
                theplayers.Add(SignedInGamer.SignedInGamers[playerIndex]);
                findAsyncResult = NetworkSession.BeginFind(sessionType, theplayers, null, null, null);
                busyScreen.Activate(findAsyncResult, FindSessionsOperationCompleted);
            }
            catch (NetworkException exc)
            {
                // Network and privilege errors both open the error screen, which returns to the
                // network menu when closed; join and create handle errors the same way.
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
        }
        /// <summary>
        /// finish a find operation
        /// </summary>
        void FindSessionsOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            // end the async operation to get the streams
            try
            {
                // EndFind must receive the same handle BeginFind returned.
                availableSessions = NetworkSession.EndFind(findAsyncResult);
                // With no sessions found, the collection is disposed at once and the player is
                // sent back to the network menu.
                if (availableSessions.Count == 0)
                {
                    XNAUtil.SetPresenceFor(playerIndex, GamerPresenceMode.LookingForGames);
                    availableSessions.Dispose();
                    
                    messagebox.Activate(
                        playerIndex, 
                        Strings.NoSessionsFound, 
                        delegate (object a,EventArgs b){networkMenu.Activate();});
                }
                else
                {
                    // A single system-link session is joined directly; otherwise the list goes to
                    // the sessions menu, which keeps using availableSessions.
                    if (sessionType == NetworkSessionType.SystemLink && availableSessions.Count == 1)
                        StartJoinSession(availableSessions[0]);
                    else
                    {
                        networkMenu.Deactivate();
                        sessions.Activate(availableSessions, sessionType, playerIndex);
                    }
                }
            }
            catch (NetworkException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }

        }

        public void StartJoinSession(AvailableNetworkSession availableSession)
        {
            try
            {
                // The join handle is stored in findAsyncResult, which
                // JoinSessionOperationCompleted reads.
                findAsyncResult = NetworkSession.BeginJoin(availableSession, null, null);
                busyScreen.Activate(findAsyncResult, JoinSessionOperationCompleted);
            }
            catch (NetworkException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }

        }

        /// <summary>
        /// Each machine marks itself ready. On a guest with the host present, play starts at once
        /// through StartSit; the host instead waits for the lobby check in Update.
        /// </summary>
        public void SitDown()
        {
            Network.LocalGamers[0].IsReady = true;
            if (Network.AllGamers.Count > 1 && !Network.IsHost)
            {
                StartSit();
            }
        }

        void StartSit()
        {
            board.BoardState = BoardStates.Playing;

            // Sends statusupdate so the other machine refreshes its status line too.
            writer.Write("statusupdate");
            networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            // A board with non-standard castle flags gets a warning, but play still starts.
            if (board.Strange)
                messagebox.Activate(playerIndex, "The castle flags are not standard.  Ask the host to reset the board if this is not expected.");
            board.SetStatus();
            board.ChooseCameraStart();
            Highlighter.Update();
            
            // Counts a started game on the guest; the host counts its own in the lobby block of
            // Update.
            Stats s = storage.LoadStats(board.ThisPlayerIndex); 
            if (networkSession.SessionType == NetworkSessionType.SystemLink)
                s.systemlinkStarted++;
            else
                s.liveStarted++;
            storage.SaveStats(playerIndex, s);
            mainmenu.BuildMenu();
        }
        /// <summary>
        /// Adapter so the sit-down prompt's A button can call SitDown.
        /// </summary>
        void SitDown(object sender, EventArgs e)
        {
            SitDown();
        }
        /// <summary>
        /// The B answer: stops board input and shows the main menu without sitting down.
        /// </summary>
        void Leave(object sender, EventArgs e)
        {
            board.Deactivate();
            mainmenu.Activate();
        }

        /// <summary>
        /// finish a join operation
        /// </summary>
        void JoinSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            NetworkSession session;
            // end the async operation to get the stream
            try
            {
                // EndJoin reads findAsyncResult, which StartJoinSession set.
                session = NetworkSession.EndJoin(findAsyncResult);
                Activate(session);

                // Subscribed as on the invite path, so a host migration to this machine calls
                // BecameHost.
                Network.HostChanged += this.BecameHost;

                board.BoardState = BoardStates.Playing;

                // we push sitdown to the user because if they were the host when they invited
                // someone, and the receiver of the invitation became the host (because they got
                // the invitation first), it's possible that the original host will then be made
                // to zombie watch all of the games if they don't press a key
                messagebox.Activate(playerIndex, "Press [A] to sit down, press [B] see menu", SitDown, Leave, false);

                // The guest adopts the highlight rule the host published.
                board.HighlightRules = (HighlightRulesEnum)session.SessionProperties[(int)SessionProperty.Highlight];
                board.Activate();
                board.ChooseCameraStart();
                UpdateCamera(camera.ActiveCameraIndex, camera.ActiveCamera.Position);

                Highlighter.Update();

            }
            catch (NetworkException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }

        }
        /// <summary>
        /// begin a create operations
        /// </summary>
        /// <param name="sessionType"></param>
        public void CreateSession(NetworkSessionType sessionType, DifficultyLevel difficulty, PlayerIndex playerIndex)
        {
            // Stores the controller and difficulty for the completion handler and clears
            // didsetstatus.
            this.playerIndex = playerIndex;
            this.difficulty = difficulty;
            didsetstatus = false;
            try
            {
                NetworkSessionProperties properties = new NetworkSessionProperties();

                // The host's stats are published as session properties: live counters for
                // PlayerMatch, system-link counters for any other type.
                Stats s = storage.LoadStats(playerIndex);

                // Any recorded boss win makes this player a boss for the session.
                Pwned.IsBoss = s.bossWins > 0;
                if (sessionType == NetworkSessionType.PlayerMatch)
                {
                    properties[(int)SessionProperty.Started] = s.liveStarted;
                    properties[(int)SessionProperty.Finished] = s.liveFinished;
                    properties[(int)SessionProperty.Draws] = s.liveDrawn;
                    properties[(int)SessionProperty.Wins] = s.liveWon;
                    properties[(int)SessionProperty.Losses] = s.liveLost;
                }
                else
                {
                    properties[(int)SessionProperty.Started] = s.systemlinkStarted;
                    properties[(int)SessionProperty.Finished] = s.systemlinkFinished;
                    properties[(int)SessionProperty.Draws] = s.systemlinkDrawn;
                    properties[(int)SessionProperty.Wins] = s.systemlinkWon;
                    properties[(int)SessionProperty.Losses] = s.systemlinkLost;
                }
                // The host's default highlight rule becomes the board's rule and is published, so
                // joining machines read it when their join completes.
                board.HighlightRules = Pwned.SettingsFor(playerIndex).DefaultHighlightRule;
                properties[(int)SessionProperty.Highlight] = (int)board.HighlightRules;
                properties[(int)SessionProperty.Difficulty] = (int)difficulty;
                // Custom is 0 for a standard board and 1 otherwise; ResetBoard keeps it current.
                if (board.IsStandardBoard())
                    properties[(int)SessionProperty.Custom] = 0;
                else
                    properties[(int)SessionProperty.Custom] = 1;
                List<SignedInGamer> theplayers = new List<SignedInGamer>();
                theplayers.Add(SignedInGamer.SignedInGamers[playerIndex]);

                // At most two gamers and no private slots yet; the completion handler sets private
                // slots from the difficulty.
                createAsyncResult = NetworkSession.BeginCreate(sessionType, theplayers, 2,
                                                               0, properties, null, null);
                busyScreen.Activate(createAsyncResult, CreateSessionOperationCompleted);
            }
            catch (NetworkException exc)
            {
                error.Activate(playerIndex,exc,delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }

        }

        /// <summary>
        /// Runs after host migration makes this machine the host. Presence changes to waiting for
        /// players, an open state menu is swapped for the main menu, the menu is rebuilt and the
        /// player is told.
        /// </summary>
        void BecameHost(object sender, EventArgs e)
        {
            XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.WaitingForPlayers);
            if (state.Visible)
            {
                state.Deactivate();
                mainmenu.Activate();
            }
            mainmenu.BuildMenu();
            messagebox.Activate(board.ThisPlayerIndex, Strings.YouAreNowTheHost);
        }
        /// <summary>
        /// finish a create operation
        /// </summary>
        void CreateSessionOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            NetworkSession session;
            // end the async operation to get the streams
            try
            {
                // EndCreate must receive createAsyncResult from CreateSession.
                session = NetworkSession.EndCreate(createAsyncResult);

                // Private difficulty makes the one guest slot private and marks the game Private;
                // any other difficulty makes it public with no private slots.
                if (difficulty == DifficultyLevel.Private)
                {
                    session.PrivateGamerSlots=1;
                    GameType = GameType.Private;
                }
                else
                {
                    GameType = GameType.Public;
                    session.PrivateGamerSlots = 0;
                }
                // The host always plays black, and the white index is set to -1.
                board.PlayerColor = PlayerColor.Black;
                board.BlackPlayerIndex = (int)playerIndex;
                board.WhitePlayerIndex = -1;

                Activate(session);

                // The host is ready at once, so the lobby check in Update starts play as soon as a
                // second gamer joins and is ready; host migration lets the session survive the
                // host leaving.
                board.BoardState = BoardStates.Playing;
                // we are ready to play
                session.LocalGamers[0].IsReady = true;
                // we want host migration
                Network.AllowHostMigration = true;

                // The host moves from the network menu to the main menu, and the status bar shows
                // that it is waiting for the other player.
                networkMenu.Deactivate();
                mainmenu.Activate();

                board.ChooseCameraStart();

                status.Activate(Strings.WaitingForOtherPlayer);

            }
            catch (NetworkException exc)
            {
                error.Activate(playerIndex, exc, delegate(object a,EventArgs b){networkMenu.Activate();});
            }
            catch (GamerPrivilegeException exc)
            {
                error.Activate(playerIndex,exc,delegate(object a,EventArgs b){networkMenu.Activate();});
            }
        }



    }
}
