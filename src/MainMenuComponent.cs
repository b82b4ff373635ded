/*
 * Builds and runs the main menu. BuildMenu clears the entry list and refills it based on whether a
 * network session exists, how many gamers are in it, whether this machine hosts, and the board's
 * state, wiring each entry's Selected event to a handler below. PostInit must run after every
 * service is registered, because it fetches every collaborator from Game.Services and BuildMenu
 * dereferences them. Handlers usually deactivate this menu and pass control to the board, a
 * message box or a submenu, or rebuild the menu after changing state it depends on. Resign and
 * draw handlers set the shared chess game's state, update each player's saved stats through
 * storage, and open the game-over screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using System.Linq;
using static Pwned.GameLibrary;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    /// <summary>
    /// Registers itself as the IPwnedMainMenu service in its constructor, so other components can
    /// look it up and call BuildMenu, Activate or DoLeaveSession.
    /// </summary>
    class MainMenuComponent : MenuComponent, IPwnedMainMenu
    {
        #region Objects

        /// <summary>
        /// Session wrapper whose Network property is null when there is no session; nearly every
        /// branch here tests that before touching the session.
        /// </summary>
        IPwnedNetwork networkSession;
        /// <summary>
        /// Board component: its BoardState, PlayerColor, player indices, HasMoved and DrawAvailable
        /// decide which entries BuildMenu adds.
        /// </summary>
        IPwnedBoard board;
        IPwnedMessageBox messagebox;
        IPwnedSlotsMenu slots;
        IPwnedGameOver gameover;
        IPwnedNetworkMenu network;
        IPwnedOptionsMenu options;
        IMessageDisplay message;
        IPwnedInput input;
        IPwnedError error;
        IPwnedTrial trial;
        IPwnedStorage storage;
        IPwnedStatusBar status;
        IPwnedLobby lobby;
        /// <summary>
        /// Controller that opens the marketplace; YesBuyIt reads this field, so callers must set it
        /// before calling.
        /// </summary>
        PlayerIndex buyer;
        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;
        IPwnedHelp help;
        IPwnedHistory history;

        IPwnedPleaseWait pleasewait;

        IPwnedSingleDifficultyMenu difficultysingle;
        IPwnedStateMenu state;
        IPwnedEditMenu edit;
        #endregion

        #region Strings/Labels

        /// <summary>
        /// Side labels, indexed by (int)board.PlayerColor in BuildMenu, so that cast must be 0 or 1
        /// when the label is built.
        /// </summary>
        string[] sideLevel = new string[2];
        string[] privLevel = new string[2];
        #endregion

        #region Lifecycle

        /// <summary>
        /// Registers the service at construction time, so it already exists when other components
        /// run their PostInit lookups. Labels come from the localized Strings table.
        /// </summary>
        public MainMenuComponent(Game game) : base(game)
        {
            game.Services.AddService(typeof(IPwnedMainMenu), this);
            menuTitle = Strings.MainMenuTitle;
            sideLevel[0] = Strings.White;
            sideLevel[1] = Strings.Black;
            privLevel[0] = Strings.Public;
            privLevel[1] = Strings.Private;
        }

        /// <summary>
        /// Each lookup is a cast of GetService's result, so a service that was never registered
        /// leaves its field null, and the first menu action that uses it throws. Every component
        /// must be constructed before this runs. base.PostInit runs last, after all fields are set.
        /// </summary>
        public override void PostInit()
        {
            networkSession = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            gameover = (IPwnedGameOver)Game.Services.GetService(typeof(IPwnedGameOver));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            network = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            message = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            error = (IPwnedError)Game.Services.GetService(typeof(IPwnedError));
            trial = (IPwnedTrial)Game.Services.GetService(typeof(IPwnedTrial));
            stats = (IPwnedStats)Game.Services.GetService(typeof(IPwnedStats));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            lobby = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
            help = (IPwnedHelp)Game.Services.GetService(typeof(IPwnedHelp));
            history = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            pleasewait = (IPwnedPleaseWait)Game.Services.GetService(typeof(IPwnedPleaseWait));
            difficultysingle = (IPwnedSingleDifficultyMenu)Game.Services.GetService(typeof(IPwnedSingleDifficultyMenu));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            edit = (IPwnedEditMenu)Game.Services.GetService(typeof(IPwnedEditMenu));
            base.PostInit();
        }
        #endregion

        #region Menu Builder

        /// <summary>
        /// Clearing first lets this be called after any state change without duplicating entries.
        /// Entries show in the order they are added, so the state-dependent block comes first and
        /// the shared tail (options, stats, help, buy, quit) always ends the list.
        /// </summary>
        public void BuildMenu()
        {
            MenuEntry menuEntry;
            this.MenuEntries.Clear();

            if (networkSession.Network != null)//Whenever we are connected in any way, we have these options:
            {
                //LOOK, IF WE ARE CONNECTED TO ANYBODY ELSE, WE NEED SOME STUFF...
                if (networkSession.Network.AllGamers.Count == 2)
                {
                    // Offered only when the gamertag of the signed-in gamer at
                    // board.ThisPlayerIndex equals one of the two listed tags.
                    if (Gamer.SignedInGamers[board.ThisPlayerIndex].Gamertag == "SampleGamerOne" || Gamer.SignedInGamers[board.ThisPlayerIndex].Gamertag == "SampleGamerTwo")
                    {
                        MenuEntry unbeatable = new MenuEntry("Create Unbeatable");
                        unbeatable.Selected += CreateUnbeatable;
                        this.MenuEntries.Add(unbeatable);
                    }

                    // Only the first local gamer's ready flag is checked; Sit Down stays until
                    // that gamer is ready.
                    if (!networkSession.Network.LocalGamers[0].IsReady)
                    {
                        menuEntry = new MenuEntry("Sit Down");
                        menuEntry.Selected += SitDown;
                        this.MenuEntries.Add(menuEntry);
                    }

                    //Assuming we are playing...
                    if (GameLibrary.ChessGame.GameBoard.State.GameState == GameStatus.InProgress && board.BoardState == BoardStates.Playing && networkSession.Network.IsEveryoneReady)
                    {
                        // These in-game entries need three things at once: the chess game is in
                        // progress, the board is in Playing state, and both gamers are ready.
                        menuEntry = new MenuEntry(Strings.ResumeGame);
                        menuEntry.Selected += Resume;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry(Strings.Resign);
                        menuEntry.Selected += Resign;
                        this.MenuEntries.Add(menuEntry);

                        // Exactly one draw entry appears: Claim Draw when the board reports a draw
                        // is available, otherwise Offer Draw.
                        if (board.DrawAvailable)
                        {
                            menuEntry = new MenuEntry("Claim Draw");
                            menuEntry.Selected += ClaimDraw;
                            this.MenuEntries.Add(menuEntry);
                        }
                        else
                        {
                            menuEntry = new MenuEntry(Strings.OfferDraw);
                            menuEntry.Selected += OfferDraw;
                            this.MenuEntries.Add(menuEntry);
                        }
                    }

                    menuEntry = new MenuEntry(Strings.LeaveSession);
                    menuEntry.Selected += LeaveSession;
                    this.MenuEntries.Add(menuEntry);

                    // Both sides see the current highlight rule, but only the host's entry gets a
                    // handler, so on the guest the entry just shows the setting.
                    menuEntry = new MenuEntry("Highlight: Allow " + board.HighlightRules.ToString());
                    if (networkSession.Network.IsHost)
                    {
                        menuEntry.Selected += ChangeAllowedHighlight;
                    }
                    this.MenuEntries.Add(menuEntry);

                    // The host can kick, reset and save. A guest can only save, and only once the
                    // session has left the lobby.
                    if (networkSession.Network.IsHost)
                    {
                        menuEntry = new MenuEntry(Strings.KickOpponent);
                        menuEntry.Selected += Kick;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry(Strings.ResetBoard);
                        menuEntry.Selected += ResetBoard;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry(Strings.SaveBoard);
                        menuEntry.Selected += SaveBoard;
                        this.MenuEntries.Add(menuEntry);
                    }
                    else if (networkSession.Network.SessionState != NetworkSessionState.Lobby)
                    {
                        menuEntry = new MenuEntry(Strings.SaveBoard);
                        menuEntry.Selected += SaveBoard;
                        this.MenuEntries.Add(menuEntry);
                    }
                }
                else if (networkSession.Network.AllGamers.Count == 1)//No one else is connected...
                {
                    // Alone in a session, only the host gets the seat, side, highlight, invite and
                    // board entries; a non-host gamer alone sees only Leave Session here.
                    if (networkSession.Network.IsHost)
                    {
                        if (networkSession.Network.LocalGamers[0].IsReady)
                        {
                            menuEntry = new MenuEntry("Stand Up");
                            menuEntry.Selected += StandUp;
                            this.MenuEntries.Add(menuEntry);
                        }
                        else
                        {
                            menuEntry = new MenuEntry("Sit Down");
                            menuEntry.Selected += SitDown;
                            this.MenuEntries.Add(menuEntry);
                        }

                        // The label shows White or Black from sideLevel. Selecting it flips the
                        // side through ChangePlayerColor, which rebuilds this menu.
                        menuEntry = new MenuEntry(string.Format(Strings.MySide, sideLevel[(int)board.PlayerColor]));
                        menuEntry.Selected += ChangePlayerColor;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry("Highlight: Allow " + board.HighlightRules.ToString());
                        menuEntry.Selected += ChangeAllowedHighlight;
                        this.MenuEntries.Add(menuEntry);

                        // Invitations are offered only in PlayerMatch sessions.
                        if (networkSession.Network.SessionType == NetworkSessionType.PlayerMatch)
                        {
                            menuEntry = new MenuEntry(Strings.Invite);
                            menuEntry.Selected += Invite;
                            this.MenuEntries.Add(menuEntry);
                        }

                        // Loading is offered only before any move; after a move, Save takes its
                        // place.
                        if (!board.HasMoved)
                        {
                            menuEntry = new MenuEntry(Strings.LoadBoard);
                            menuEntry.Selected += LoadBoard;
                            this.MenuEntries.Add(menuEntry);
                        }
                        else
                        {
                            menuEntry = new MenuEntry(Strings.SaveBoard);
                            menuEntry.Selected += SaveBoard;
                            this.MenuEntries.Add(menuEntry);
                        }

                        menuEntry = new MenuEntry(Strings.ResetBoard);
                        menuEntry.Selected += ResetBoard;
                        this.MenuEntries.Add(menuEntry);
                    }

                    menuEntry = new MenuEntry(Strings.LeaveSession);
                    menuEntry.Selected += LeaveSession;
                    this.MenuEntries.Add(menuEntry);
                }
                else
                {
                    // Any other gamer count (for example zero) gets only Play.
                    menuEntry = new MenuEntry(Strings.Play);
                    menuEntry.Selected += Play;
                    this.MenuEntries.Add(menuEntry);
                }
            }
            else//Not connected to any network...
            {
                // Offline, a board in Setup shows Play and Edit Board; an in-progress game shows
                // the game entries; any other state (such as a finished game not yet reset) gets
                // only the shared tail entries.
                if (board.BoardState == BoardStates.Setup)//No game is going on...
                {
                    menuEntry = new MenuEntry(Strings.Play);
                    menuEntry.Selected += Play;
                    this.MenuEntries.Add(menuEntry);

                    menuEntry = new MenuEntry("Edit Board");
                    menuEntry.Selected += EditBoard;
                    this.MenuEntries.Add(menuEntry);
                }
                else if (GameLibrary.ChessGame.GameBoard.State.GameState == GameStatus.InProgress)
                {
                    if (board.IsSinglePlayer)
                    {
                        menuEntry = new MenuEntry(Strings.ChangeDifficulty);
                        menuEntry.Selected += ChangeDifficulty;
                        this.MenuEntries.Add(menuEntry);
                    }

                    // Offline, an unmoved board offers only Load. Save, Reset, Resign and the draw
                    // entries appear only after the first move.
                    if (!board.HasMoved)
                    {
                        menuEntry = new MenuEntry(Strings.LoadBoard);
                        menuEntry.Selected += LoadBoard;
                        this.MenuEntries.Add(menuEntry);
                    }
                    else
                    {
                        menuEntry = new MenuEntry(Strings.SaveBoard);
                        menuEntry.Selected += SaveBoard;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry(Strings.ResetBoard);
                        menuEntry.Selected += ResetBoard;
                        this.MenuEntries.Add(menuEntry);

                        menuEntry = new MenuEntry(Strings.Resign);
                        menuEntry.Selected += Resign;
                        this.MenuEntries.Add(menuEntry);

                        if (board.DrawAvailable)
                        {
                            menuEntry = new MenuEntry("Claim Draw");
                            menuEntry.Selected += ClaimDraw;
                            this.MenuEntries.Add(menuEntry);
                        }
                        else
                        {
                            menuEntry = new MenuEntry(Strings.OfferDraw);
                            menuEntry.Selected += OfferDraw;
                            this.MenuEntries.Add(menuEntry);
                        }
                    }

                    // Leave Session is offered offline too; DoLeaveSession then resets the board
                    // to Setup, which brings back the Play and Edit Board entries.
                    menuEntry = new MenuEntry(Strings.LeaveSession);
                    menuEntry.Selected += LeaveSession;
                    this.MenuEntries.Add(menuEntry);

                    menuEntry = new MenuEntry(Strings.ChangeControllers);
                    menuEntry.Selected += ChangeControllers;
                    this.MenuEntries.Add(menuEntry);
                }
            }

            // Board States appears only while two gamers are connected and not everyone is ready,
            // that is, before the game starts.
            if (networkSession.Network != null && networkSession.Network.AllGamers.Count == 2 && !networkSession.Network.IsEveryoneReady)
            {
                menuEntry = new MenuEntry("Board States");
                menuEntry.Selected += ShowBoardStates;
                this.MenuEntries.Add(menuEntry);
            }

            menuEntry = new MenuEntry(Strings.Options);
            menuEntry.Selected += OptionsEntrySelected;
            this.MenuEntries.Add(menuEntry);

            menuEntry = new MenuEntry(Strings.MyStats);
            menuEntry.Selected += StatsSelected;
            this.MenuEntries.Add(menuEntry);

            // Remote stats need the second gamer to be present.
            if (networkSession.Network != null && networkSession.Network.AllGamers.Count == 2)
            {
                menuEntry = new MenuEntry(Strings.RemotePlayerStats);
                menuEntry.Selected += RemoteStatsSelected;
                this.MenuEntries.Add(menuEntry);
            }

            menuEntry = new MenuEntry(Strings.Help);
            menuEntry.Selected += ShowHelp;
            this.MenuEntries.Add(menuEntry);

            // The buy entry exists only while Guide reports trial mode.
            if (Guide.IsTrialMode)
            {
                menuEntry = new MenuEntry(Strings.BuyFullVersion);
                menuEntry.Selected += TrialSelected;
                this.MenuEntries.Add(menuEntry);
            }

            // Quit is always the last entry.
            menuEntry = new MenuEntry(Strings.Quit);
            menuEntry.Selected += ConfirmExitMessageBoxAccepted;
            this.MenuEntries.Add(menuEntry);
        }

        /// <summary>
        /// Acts only for a host alone in a session. Outside the lobby it ends the running game
        /// before clearing the ready flag, and it always rebuilds so the seat entry swaps to Sit
        /// Down.
        /// </summary>
        public void StandUp(object sender, EventArgs e)
        {
            if (networkSession.Network != null && networkSession.Network.AllGamers.Count == 1 && networkSession.Network.IsHost)
            {
                if (networkSession.Network.SessionState != NetworkSessionState.Lobby)
                {
                    networkSession.Network.EndGame();
                }
                networkSession.Network.LocalGamers[0].IsReady = false;
            }
            BuildMenu();
        }

        /// <summary>
        /// Does nothing without a session. The host stays in the menu and refreshes the status bar
        /// and entries, while a guest is sent straight to the board.
        /// </summary>
        public void SitDown(object sender, EventArgs e)
        {
            if (networkSession.Network != null)
            {
                networkSession.SitDown();
                if (networkSession.Network.IsHost)
                {
                    board.SetStatus();
                    BuildMenu();
                }
                else
                {
                    Deactivate();
                    board.Activate();
                }
            }
        }

        /// <summary>
        /// Opens the board-state menu and passes in whether the board is in edit mode.
        /// </summary>
        public void ShowBoardStates(object sender, EventArgs e)
        {
            Deactivate();
            if (board.EditMode)
            {
                state.Activate(true);
            }
            else
            {
                state.Activate(false);
            }
        }

        /// <summary>
        /// Runs networkSession.CreateUnbeatable only if the player confirms; the decline callback
        /// is empty.
        /// </summary>
        public void CreateUnbeatable(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            messagebox.Activate(playerIndex, "Really?  Are you sure?", (a, b) =>
            {
                networkSession.CreateUnbeatable();
            }, (a, b) =>
            {

            });
        }

        /// <summary>
        /// EditMode is set before the edit menu activates, so that menu starts with the board
        /// already in edit mode.
        /// </summary>
        public void EditBoard(object sender, EventArgs e)
        {
            Deactivate();
            board.EditMode = true;
            edit.Activate();
        }

        /// <summary>
        /// Cycles the rule: from All it wraps to None, otherwise it steps to the next enum value,
        /// so All must be the last value reached by stepping. In a session the new value is also
        /// written to the Highlight session property, pushed with SetHighlightRules, and saved as
        /// this player's default in settings and storage. Offline only the board changes.
        /// </summary>
        public void ChangeAllowedHighlight(object sender, EventArgs e)
        {
            if (board.HighlightRules == HighlightRulesEnum.All)
            {
                board.HighlightRules = HighlightRulesEnum.None;
            }
            else
            {
                board.HighlightRules = board.HighlightRules + 1;
            }
            if (networkSession.Network != null)
            {
                networkSession.Network.SessionProperties[(int)SessionProperty.Highlight] = (int)board.HighlightRules;
                networkSession.SetHighlightRules();
                Settings settings = Pwned.SettingsFor(board.ThisPlayerIndex);
                settings.DefaultHighlightRule = board.HighlightRules;
                Pwned.SetSettingsFor(board.ThisPlayerIndex, settings);
                storage.SaveSettings(board.ThisPlayerIndex, settings);
            }
            BuildMenu();
        }

        /// <summary>
        /// The board is disabled but kept visible behind the difficulty menu.
        /// </summary>
        public void ChangeDifficulty(object sender, EventArgs e)
        {
            Deactivate();
            board.Deactivate();
            board.Visible = true;
            difficultysingle.Activate(true);
        }

        /// <summary>
        /// The lobby gets the mode string "changesingle" for single-player boards and "change"
        /// otherwise.
        /// </summary>
        public void ChangeControllers(object sender, EventArgs e)
        {
            Deactivate();
            board.Deactivate();
            board.Visible = true;
            if (board.IsSinglePlayer)
            {
                lobby.Activate("changesingle");
            }
            else
            {
                lobby.Activate("change");
            }
        }

        /// <summary>
        /// Swaps sides only while alone in a session, then resets the camera for the new side. The
        /// menu is always rebuilt so the side label matches.
        /// </summary>
        public void ChangePlayerColor(object sender, EventArgs e)
        {
            if (networkSession.Network != null && networkSession.Network.AllGamers.Count == 1)
            {
                if (board.PlayerColor == PlayerColor.White)
                {
                    board.PlayerColor = PlayerColor.Black;
                }
                else if (board.PlayerColor == PlayerColor.Black)
                {
                    board.PlayerColor = PlayerColor.White;
                }
                board.ChooseCameraStart();
            }

            BuildMenu();
        }

        /// <summary>
        /// Like the other handlers, this expects e to be SelectArgs; any other EventArgs makes the
        /// cast throw.
        /// </summary>
        public void ShowHelp(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            help.Activate(playerIndex);
        }

        public void Resume(object sender, EventArgs e)
        {
            Deactivate();
            board.Activate();
        }

        public void ShowHistory(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            history.Activate(playerIndex);
        }
        #endregion

        #region In-Game Menus
        /// <summary>
        /// Just moves the cursor through SetCursorPosition.
        /// </summary>
        public void SelectFirstItem()
        {
            SetCursorPosition();
        }

        /// <summary>
        /// Hides the base Activate: it records which controller drives the menu, then shares the
        /// parameterless path.
        /// </summary>
        public new void Activate(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
            this.fadeStart = 0;
            this.board.Enabled = false;
            this.board.Visible = false;
            Activate();
        }

        /// <summary>
        /// Hides the board and rebuilds the entries before base activation, so the menu always
        /// reflects current state when shown. In Setup the status bar is hidden as well.
        /// </summary>
        public new void Activate()
        {
            this.fadeStart = 0;
            this.board.Enabled = false;
            this.board.Visible = false;
            BuildMenu();
            base.Activate();
            if (board.BoardState == BoardStates.Setup)
            {
                status.Deactivate();
            }
        }
        #endregion

        #region Process Choices
        /// <summary>
        /// Works only while alone in the session: private reserves one private gamer slot, public
        /// reserves none, and the menu is rebuilt.
        /// </summary>
        private void ChangeGameType(object sender, EventArgs e)
        {
            if (networkSession.Network.AllGamers.Count == 1)
            {
                if (networkSession.GameType == GameType.Public)
                {
                    networkSession.Network.PrivateGamerSlots = 1;
                    networkSession.GameType = GameType.Private;
                }
                else
                {
                    networkSession.Network.PrivateGamerSlots = 0;
                    networkSession.GameType = GameType.Public;
                }
                BuildMenu();
            }
        }

        /// <summary>
        /// Needs a signed-in gamer with online-session privileges. Exceptions from the invite guide
        /// are caught and ignored, so a failed invite leaves the menu as it was.
        /// </summary>
        private void Invite(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(playerIndex))
            {
                if (Gamer.SignedInGamers[playerIndex].Privileges.AllowOnlineSessions)
                {
                    try
                    {
                        Guide.ShowGameInvite(playerIndex, null);
                    }
                    catch { }
                }
                else
                {
                    messagebox.Activate(playerIndex, Strings.TheAccountCantPlayOnline);
                }
            }
            else
            {
                messagebox.Activate(playerIndex, Strings.SigninToInvitePlayer);
            }
        }

        /// <summary>
        /// Resets while Playing need a confirmation except in a session with only one gamer. Not
        /// Playing, the reset is immediate, and networkSession.ResetBoard is called even offline.
        /// Every reset path returns to the board, picks a camera, clears the selected square with
        /// -1 and refreshes highlights, and declining reopens this menu.
        /// </summary>
        private void ResetBoard(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            board.Deactivate();
            board.Visible = true;
            if (board.BoardState == BoardStates.Playing)
            {
                if (networkSession.Network != null)
                {
                    if (networkSession.Network.AllGamers.Count == 2)
                    {
                        Deactivate();
                        // With an opponent present, both the local board and the remote side are
                        // reset only after confirmation.
                        messagebox.Activate(playerIndex, Strings.ConfirmReset, (a, b) =>
                        {
                            board.ResetBoard();
                            networkSession.ResetBoard();
                            message.ShowMessage(Strings.BoardHasBeenReset);
                            board.Activate();
                            board.ChooseCamera();
                            board.SourceSquare = -1;
                            Highlighter.Update();
                        }, (a, b) =>
                        {
                            Activate();
                        });
                    }
                    else
                    {
                        Deactivate();
                        message.ShowMessage(Strings.BoardHasBeenReset);
                        board.ResetBoard();
                        networkSession.ResetBoard();
                        board.Activate();
                        board.ChooseCamera();
                        board.SourceSquare = -1;
                        Highlighter.Update();
                    }
                }
                else
                {
                    Deactivate();
                    // Offline confirmation resets only the local board; the session wrapper is not
                    // called on this path.
                    messagebox.Activate(playerIndex, Strings.ConfirmReset, (a, b) =>
                    {
                        board.ResetBoard();
                        message.ShowMessage(Strings.BoardHasBeenReset);
                        board.Activate();
                        board.ChooseCamera();
                        board.SourceSquare = -1;
                        Highlighter.Update();
                    }, (a, b) =>
                    {
                        Activate();
                    });
                }
            }
            else
            {
                Deactivate();
                message.ShowMessage(Strings.BoardHasBeenReset);
                board.ResetBoard();
                networkSession.ResetBoard();
                board.Activate();
                board.ChooseCamera();
                board.SourceSquare = -1;
                Highlighter.Update();
            }
        }

        /// <summary>
        /// The controller index is captured in a local so the confirmation callback can pass it to
        /// DoResign.
        /// </summary>
        private void Resign(object sender, EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            Deactivate();
            board.Deactivate();
            board.Visible = true;
            messagebox.Activate(player, Strings.ConfirmResignation, (a, b) =>
            {
                DoResign(player);
            }, (a, b) =>
            {
                Activate();
            });
        }

        /// <summary>
        /// Marks the game Resigned, picks the winner and updates saved stats by mode, then tells
        /// the session and opens the game-over screen with the winner and elapsed seconds.
        /// Networked: the winner is the side opposite the local color, and only the resigning
        /// player's stats change. Same index for both sides: the outcome depends on whose turn it
        /// is against StartColor. Otherwise: the winner depends on which side's index matches the
        /// resigner, and each signed-in side's stats are updated.
        /// </summary>
        private void DoResign(PlayerIndex player)
        {
            board.Deactivate();

            #region Determine Winner
            GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Resigned;
            if (networkSession.Network != null)
            {
                if (board.PlayerColor == PlayerColor.White)
                {
                    GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.Black;
                }
                else
                {
                    GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.White;
                }
                Stats stats = storage.LoadStats(player);
                // In a boss battle, unless this player's settings mark Unbeatable, resigning sets
                // the boss win count to zero and clears Pwned.IsBoss.
                if (board.BossBattle && !Pwned.SettingsFor(board.ThisPlayerIndex).Unbeatable)
                {
                    stats.bossWins = 0;
                    Pwned.IsBoss = false;
                }
                // System link and other session types keep separate finished and resigned
                // counters.
                if (networkSession.Network.SessionType == NetworkSessionType.SystemLink)
                {
                    stats.systemlinkResigned++;
                    stats.systemlinkFinished++;
                }
                else
                {
                    stats.liveFinished++;
                    stats.liveResigned++;
                }
                storage.SaveStats(player, stats);
            }
            else if (board.BlackPlayerIndex == board.WhitePlayerIndex)
            {
                if (IsSignedIn((PlayerIndex)board.BlackPlayerIndex))
                {
                    Stats stats = storage.LoadStats((PlayerIndex)board.BlackPlayerIndex);
                    // Example: StartColor White and White to move counts a resignation with Black
                    // winning. StartColor White with Black to move makes White the winner and
                    // counts a local win.
                    if (board.StartColor == GameLibrary.ChessGame.GameBoard.State.WhosTurn)
                    {
                        stats.localResigned++;
                        if (board.StartColor == PlayerColor.White)
                        {
                            GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.Black;
                        }
                        else
                        {
                            GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.White;
                        }
                    }
                    else
                    {
                        if (board.StartColor == PlayerColor.White)
                        {
                            GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.White;
                        }
                        else
                        {
                            GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.Black;
                        }
                        stats.localWon++;
                    }
                    stats.localFinished++;
                    storage.SaveStats((PlayerIndex)board.BlackPlayerIndex, stats);
                }
            }
            else
            {
                // If the resigning controller matches neither side's index, Winner is left
                // unchanged.
                if ((int)player == board.BlackPlayerIndex)
                {
                    GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.White;
                }
                else if ((int)player == board.WhitePlayerIndex)
                {
                    GameLibrary.ChessGame.GameBoard.State.Winner = PlayerColor.Black;
                }

                // An index of -1 means no controller holds that side; such a side, or one not
                // signed in, gets no stats update.
                if (board.BlackPlayerIndex > -1 && IsSignedIn((PlayerIndex)board.BlackPlayerIndex))
                {
                    Stats stats = storage.LoadStats((PlayerIndex)board.BlackPlayerIndex);
                    if ((int)player == board.BlackPlayerIndex)
                    {
                        stats.localResigned++;
                    }
                    else
                    {
                        stats.localWon++;
                    }
                    stats.localFinished++;
                    storage.SaveStats((PlayerIndex)board.BlackPlayerIndex, stats);
                }
                if (board.WhitePlayerIndex > -1 && IsSignedIn((PlayerIndex)board.WhitePlayerIndex))
                {
                    Stats stats = storage.LoadStats((PlayerIndex)board.WhitePlayerIndex);
                    if ((int)player == board.WhitePlayerIndex)
                    {
                        stats.localResigned++;
                    }
                    else
                    {
                        stats.localWon++;
                    }
                    stats.localFinished++;
                    storage.SaveStats((PlayerIndex)board.WhitePlayerIndex, stats);
                }
            }
            // Called on every path, offline included, with the local board color.
            networkSession.Resign(board.PlayerColor);
            #endregion
            gameover.Activate(GameLibrary.ChessGame.GameBoard.State.Winner, lastGameTime.TotalGameTime.TotalSeconds);
        }

        /// <summary>
        /// Sets Drawn before anything else. In a session it forces the draw through the network
        /// wrapper and returns without opening the game-over screen here. Offline, the opponent is
        /// the controller on the other side. When both sides share one index, stats are counted
        /// once; otherwise each signed-in player gets a drawn and finished game.
        /// </summary>
        private void ClaimDraw(object sender, EventArgs e)
        {
            GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Drawn;
            PlayerIndex claimant = ((SelectArgs)e).playerIndex;
            Deactivate();
            if (networkSession.Network != null)
            {
                board.Visible = true;
                networkSession.ForceDraw();
                return;
            }
            else
            {
                PlayerIndex opponent;
                if (board.BlackPlayerIndex == (int)claimant)
                {
                    opponent = (PlayerIndex)board.WhitePlayerIndex;
                }
                else
                {
                    opponent = (PlayerIndex)board.BlackPlayerIndex;
                }
                if (board.BlackPlayerIndex == board.WhitePlayerIndex)
                {
                    if (IsSignedIn(claimant))
                    {
                        Stats stats = storage.LoadStats(claimant);
                        stats.localDrawn++;
                        stats.localFinished++;
                        storage.SaveStats(claimant, stats);
                    }
                }
                else
                {
                    if (IsSignedIn(claimant))
                    {
                        Stats stats = storage.LoadStats(claimant);
                        stats.localDrawn++;
                        stats.localFinished++;
                        storage.SaveStats(claimant, stats);
                    }
                    if (IsSignedIn(opponent))
                    {
                        Stats stats = storage.LoadStats(opponent);
                        stats.localDrawn++;
                        stats.localFinished++;
                        storage.SaveStats(opponent, stats);
                    }
                }
            }
            gameover.Activate(PlayerColor.All, lastGameTime.TotalGameTime.TotalSeconds);
        }

        /// <summary>
        /// The offer goes to the session wrapper whether or not a session exists. Networked, a
        /// waiting box opens with the value 30 and CancelDraw as its callback. Offline, the
        /// opponent's controller gets the confirmation, so the other player must answer it.
        /// </summary>
        private void OfferDraw(object sender, EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            Deactivate();
            board.Deactivate();
            board.Visible = true;
            networkSession.OfferDraw(board.PlayerColor);
            if (networkSession.Network != null)
            {
                messagebox.Activate(player, Strings.WaitingForOpponentToAcceptDraw, 30, CancelDraw);
            }
            else
            {
                PlayerIndex opponent;
                if (board.BlackPlayerIndex == (int)player)
                {
                    opponent = (PlayerIndex)board.WhitePlayerIndex;
                }
                else
                {
                    opponent = (PlayerIndex)board.BlackPlayerIndex;
                }
                messagebox.Activate(opponent, Strings.ConfirmDraw, (a, b) =>
                {
                    GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.Drawn;
                    // Same counting as ClaimDraw: once when both sides share a controller,
                    // otherwise once for each signed-in player.
                    if (board.BlackPlayerIndex == board.WhitePlayerIndex)
                    {
                        if (IsSignedIn(player))
                        {
                            Stats stats = storage.LoadStats(player);
                            stats.localDrawn++;
                            stats.localFinished++;
                            storage.SaveStats(player, stats);
                        }
                    }
                    else
                    {
                        if (IsSignedIn(player))
                        {
                            Stats stats = storage.LoadStats(player);
                            stats.localDrawn++;
                            stats.localFinished++;
                            storage.SaveStats(player, stats);
                        }
                        if (IsSignedIn(opponent))
                        {
                            Stats stats = storage.LoadStats(opponent);
                            stats.localDrawn++;
                            stats.localFinished++;
                            storage.SaveStats(opponent, stats);
                        }
                    }
                    gameover.Activate(PlayerColor.All, lastGameTime.TotalGameTime.TotalSeconds);
                }, (a, b) =>
                {
                    // A declined offline offer puts both players back on the board.
                    board.Activate();
                });
            }
        }

        /// <summary>
        /// Shows the cancel message, withdraws the offer for the local color, and returns to the
        /// board.
        /// </summary>
        private void CancelDraw(object sender, EventArgs e)
        {
            message.ShowMessage(Strings.DrawOfferWasCanceled);
            networkSession.CancelDraw(board.PlayerColor);
            board.Activate();
        }

        /// <summary>
        /// Shows the board behind the confirmation; declining brings the menu back and hides the
        /// board again.
        /// </summary>
        private void Kick(object sender, EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            Deactivate();
            board.Visible = true;
            messagebox.Activate(player, Strings.ConfirmKick, DoKick, (a, b) =>
            {
                Activate();
                board.Visible = false;
            });
        }

        /// <summary>
        /// The remote gamertag is read before Kick runs, falling back to "???" when no remote gamer
        /// is listed, then the board resumes.
        /// </summary>
        private void DoKick(object sender, EventArgs e)
        {
            string gamertag;
            if (networkSession.Network.RemoteGamers.Count > 0)
            {
                gamertag = networkSession.Network.RemoteGamers[0].Gamertag;
            }
            else
            {
                gamertag = "???";
            }
            message.ShowMessage(string.Format(Strings.SomeguyWasKicked, gamertag));
            networkSession.Kick();
            board.Activate();
        }

        /// <summary>
        /// Both save and load open the slots menu in the matching mode, passing the selecting
        /// controller through ValidPlayerIndex.
        /// </summary>
        private void SaveBoard(object sender, EventArgs e)
        {
            Deactivate();
            slots.Activate(SlotState.Saving, ValidPlayerIndex(((SelectArgs)e).playerIndex));
        }

        private void LoadBoard(object sender, EventArgs e)
        {
            Deactivate();
            slots.Activate(SlotState.Loading, ValidPlayerIndex(((SelectArgs)e).playerIndex));
        }

        /// <summary>
        /// Scans the signed-in gamers for one whose PlayerIndex matches the selecting controller;
        /// gamerIndex stays -1 when none matches, and a sign-in message is shown instead of the
        /// stats screen. That message's callback is empty.
        /// </summary>
        private void StatsSelected(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            int gamerIndex = -1;
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    gamerIndex = i;
                }
            }
            if (gamerIndex > -1)
            {
                stats.Activate(ValidPlayerIndex(playerIndex));
            }
            else
            {
                messagebox.Activate(playerIndex, Strings.SigninToCheckStats, (a, b) =>
                {

                });
            }
        }

        private void RemoteStatsSelected(object sender, EventArgs e)
        {
            networkSession.RequestStats();
        }

        /// <summary>
        /// Sets the player's presence to at-menu before handing over to the network menu.
        /// </summary>
        private void Play(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            XNAUtil.SetPresenceFor(playerIndex, GamerPresenceMode.AtMenu);
            Deactivate();
            network.Activate();
        }

        /// <summary>
        /// Public so other components can end a session. Order matters: after leaving, the game
        /// state is forced back to InProgress and the board is reset into Setup, so the rebuild
        /// takes the offline setup branch (Play, Edit Board). The selection goes back to the first
        /// entry before the rebuild.
        /// </summary>
        public void DoLeaveSession()
        {
            networkSession.LeaveSession();
            GameLibrary.ChessGame.GameBoard.State.GameState = GameStatus.InProgress;
            board.ResetBoard();
            board.BoardState = BoardStates.Setup;
            SetNewSelection(0);
            BuildMenu();
            status.Deactivate();
        }

        private void LeaveSession(object sender, EventArgs e)
        {
            DoLeaveSession();
        }

        /// <summary>
        /// The please-wait screen is shown before the options menu activates.
        /// </summary>
        private void OptionsEntrySelected(object sender, EventArgs e)
        {
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            Deactivate();
            board.Deactivate();
            pleasewait.Activate();
            options.Activate(playerIndex);
        }

        /// <summary>
        /// Dismissing an error only re-enables this component.
        /// </summary>
        protected void OnCancelError(object sender, EventArgs e)
        {
            this.Enabled = true;
        }


        /// <summary>
        /// Back returns to the board and refreshes its status only while Playing; in any other
        /// state it leaves the menu open.
        /// </summary>
        protected override void OnCancel()
        {
            if (board.BoardState == BoardStates.Playing)
            {
                Deactivate();
                board.Activate();
                board.SetStatus();
            }
        }
        #endregion

        #region Buy Functions

        /// <summary>
        /// A gamer signed in to Live with purchase rights goes straight to the marketplace. One
        /// without purchase rights gets a message naming them, after which the menu reopens. A
        /// gamer not on Live, or not signed in, is asked to confirm, and acceptance goes through
        /// YesBuyIt. Network and privilege exceptions open the error screen, whose dismissal
        /// reopens this menu.
        /// </summary>
        private void TrialSelected(object sender, EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            Deactivate();
            if (IsSignedIn(player))
            {
                SignedInGamer tester = Gamer.SignedInGamers[player];
                if (tester != null && tester.IsSignedInToLive)
                {
                    if (tester.Privileges.AllowPurchaseContent)
                    {
                        buyer = player;
                        //The user has chosen to buy the game from the main menu...
                        try
                        {
                            // MarketplaceOpen is set before the guide call, so it is already true
                            // if the call throws.
                            trial.MarketplaceOpen = true;
                            Guide.ShowMarketplace(buyer);
                            Activate();
                        }
                        catch (NetworkException ex)
                        {
                            error.Activate(buyer, ex, (a, b) =>
                            {
                                Activate();
                            });
                        }
                        catch (GamerPrivilegeException ex2)
                        {
                            error.Activate(buyer, ex2, (a, b) =>
                            {
                                Activate();
                            });
                        }
                    }
                    else
                    {
                        messagebox.Activate(player, string.Format(Strings.SomeguyCantPurchase, tester.Gamertag), (a, b) =>
                        {
                            Activate();
                        });
                        return;
                    }
                }
                else
                {
                    messagebox.Activate(player, Strings.ConfirmSigninToPurchase, (a, b) =>
                    {
                        buyer = player;
                        YesBuyIt();
                    }, (a, b) =>
                    {
                        Activate();
                    });
                }
            }
            else
            {
                messagebox.Activate(player, Strings.ConfirmSigninToPurchase, (a, b) =>
                {
                    buyer = player;
                    YesBuyIt();
                }, (a, b) =>
                {
                    Activate();
                });
            }
        }

        /// <summary>
        /// Same marketplace attempt as the direct path in TrialSelected, using the buyer field set
        /// by the caller.
        /// </summary>
        private void YesBuyIt()
        {
            try
            {
                trial.MarketplaceOpen = true;
                Guide.ShowMarketplace(buyer);
                Activate();
            }
            catch (NetworkException ex)
            {
                error.Activate(buyer, ex, (a, b) =>
                {
                    Activate();
                });
            }
            catch (GamerPrivilegeException ex2)
            {
                error.Activate(buyer, ex2, (a, b) =>
                {
                    Activate();
                });
            }
        }

        /// <summary>
        /// In trial mode, quitting first offers the marketplace, and declining exits. With a
        /// session, or offline mid-game, the player must confirm, and declining reopens the menu.
        /// Offline outside Playing, the game exits at once. The board is shown but disabled behind
        /// any prompt.
        /// </summary>
        private void ConfirmExitMessageBoxAccepted(object sender, EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            board.Deactivate();
            board.Visible = true;
            Deactivate();
            if (Guide.IsTrialMode)
            {
                messagebox.Activate(player, Strings.ConfirmVisitMarketplace, (a, b) =>
                {
                    buyer = player;
                    YesBuyIt();
                }, (a, b) =>
                {
                    Game.Exit();
                });
            }
            else if (networkSession.Network != null)
            {
                messagebox.Activate(player, Strings.ConfirmExit, (a, b) =>
                {
                    Game.Exit();
                }, (a, b) =>
                {
                    Activate();
                });
            }
            else if (networkSession.Network == null)
            {
                if (board.BoardState == BoardStates.Playing)
                {
                    messagebox.Activate(player, Strings.ConfirmExit, (a, b) =>
                    {
                        Game.Exit();
                    }, (a, b) =>
                    {
                        Activate();
                    });
                }
                else
                {
                    Game.Exit();
                }
            }
            else
            {
                Game.Exit();
            }
        }
        #endregion
    }
}
