/*
 * Shows the menu that appears when a chess game ends and hands each choice on to another screen or
 * resets the board. The constructor registers the component as the IPwnedGameOver service and
 * starts it hidden. PostInit must run next, because it fetches the other screens from the game's
 * services before Activate or any handler uses them. Activate(winner, seconds) closes the other
 * menus, sets local gamers' presence from the shared ChessGame.GameBoard state, rebuilds the
 * entries and picks a title for the outcome. Most entry handlers read the selecting controller
 * from their SelectArgs and open another screen, and restart and leave also reset the shared game
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using static Pwned.GameLibrary;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    /// <summary>
    /// game over menu component
    /// </summary>
    class GameOverComponent : MenuComponent, IPwnedGameOver
    {
        /// <summary>
        /// References to the other screens, filled in by PostInit; each stays null until PostInit
        /// has run.
        /// </summary>
        private IPwnedMainMenu mainmenu;
        private IPwnedNetwork network;
        private IPwnedBoard board;
        private IPwnedStatusBar status;
        private IPwnedCredits credits;
        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;
        private IPwnedSlotsMenu slots;
        private IPwnedOptionsMenu options;
        private IPwnedHistory history;
        private IPwnedMessageBox messagebox;
        private IPwnedStateMenu state;
        private IPwnedPromoteMenu promote;

        /// <summary>
        /// constructor for GameOverComponent component type
        /// </summary>
        /// <param name="game"></param>
        public GameOverComponent(Game game) : base(game)
        {
            // add self as a service
            game.Services.AddService(typeof(IPwnedGameOver), this);

            // Hide ourselves initially
            Visible = false;
            // The component starts both hidden and disabled, so the menu only appears through one
            // of the Activate overloads.
            Enabled = false;

            // set title
            menuTitle = Strings.GameOver;
        }

        /// <summary>
        /// Initialization once object created
        /// </summary>
        public override void PostInit()
        {
            // The lookups happen here rather than in the constructor, so services registered by
            // components built after this one are found too. GetService returns null for an
            // unregistered type, and that only surfaces when the field is first used.
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            credits = (IPwnedCredits)Game.Services.GetService(typeof(IPwnedCredits));
            options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            history = (IPwnedHistory)Game.Services.GetService(typeof(IPwnedHistory));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            promote = (IPwnedPromoteMenu)Game.Services.GetService(typeof(IPwnedPromoteMenu));

            base.PostInit();
        }

        /// <summary>
        /// event handler for history
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ShowHistory(object sender, EventArgs e)
        {
            // The cast assumes menu entries raise Selected with a SelectArgs; any other EventArgs
            // type would throw InvalidCastException.
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            history.Activate(playerIndex);
        }

        /// <summary>
        /// Build the game over menu
        /// </summary>
        public void BuildMenu()
        {
            // clear game over menu
            MenuEntries.Clear();

            // add credits
            MenuEntry entry = new MenuEntry(Strings.Credits);
            // The list is cleared and rebuilt on each game-over Activate, so the remote stats and
            // restart entries follow the current session; without the Clear, entries and handlers
            // would pile up. The order shown is Credits, History, Save Board, My Stats, then
            // optional remote stats, optional restart, and Leave Session last.
            entry.Selected += new EventHandler<EventArgs>(Credits);
            MenuEntries.Add(entry);

            // add history
            entry = new MenuEntry(Strings.History);
            entry.Selected += new EventHandler<EventArgs>(ShowHistory);
            MenuEntries.Add(entry);

            // add board saving
            entry = new MenuEntry(Strings.SaveBoard);
            entry.Selected += new EventHandler<EventArgs>(SaveBoard);
            MenuEntries.Add(entry);

            // add stats
            entry = new MenuEntry(Strings.MyStats);
            entry.Selected += new EventHandler<EventArgs>(StatsSelected);
            MenuEntries.Add(entry);

            // add remote player stats
            if (network.Network != null)
            {
                // Remote stats appear only when the session holds exactly two gamers; with a count
                // of 1 or more than 2, the entry is left out.
                if (network.Network.AllGamers.Count == 2)
                {
                    entry = new MenuEntry(Strings.RemotePlayerStats);
                    entry.Selected += new EventHandler<EventArgs>(RemoteStatsSelected);
                    MenuEntries.Add(entry);
                }
            }
            // add restart, local game or if network host
            if (network.Network == null || (network.Network != null && network.Network.IsHost))
            {
                // Restart is offered in local games and to the network host; a network client gets
                // no restart entry.
                entry = new MenuEntry(Strings.RestartGame);
                entry.Selected += new EventHandler<EventArgs>(RestartGame);
                MenuEntries.Add(entry);
            }

            // add main menu
            entry = new MenuEntry(Strings.LeaveSession);
            entry.Selected += new EventHandler<EventArgs>(MainMenu);
            MenuEntries.Add(entry);
        }

        /// <summary>
        /// Event handler to view my stats
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StatsSelected(object sender, EventArgs e)
        {
            // Scans the signed-in gamers for one on the selecting controller. The index stays -1
            // when nobody is signed in on that controller, which leads to the sign-in prompt
            // instead of the stats screen.
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            int index = -1;

            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (Gamer.SignedInGamers[i].PlayerIndex == playerIndex)
                {
                    index = i;
                }
            }
            if(index > - 1)
            {
                stats.Activate(ValidPlayerIndex(playerIndex));
            }
            else
            {
                // show no stats message box
                messagebox.Activate(playerIndex, Strings.SigninToCheckStats, delegate(object sender2, EventArgs e2)
                {
                    //empty
                });
            }
        }

        /// <summary>
        /// Event handler to view remote player's stats
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RemoteStatsSelected(object sender, EventArgs e)
        {
            // Only asks the network service for the opponent's stats; this menu is neither hidden
            // nor changed here.
            network.RequestStats();
        }
        /// <summary>
        /// Set my gamer presence
        /// </summary>
        private void SetPresence()
        {
            // In a local game, every seat with a local controller gets a presence. In a network
            // game, only ThisPlayerIndex is updated.
            if (network.Network == null)
            {
                // Equal indices mean one controller played both colours, so the result is judged
                // against StartColor. A Winner equal to StartColor gives WonTheGame, a Winner of
                // All gives ScoreIsTied, and anything else gives GameOver.
                if (board.BlackPlayerIndex == board.WhitePlayerIndex)
                {
                    if (board.StartColor == ChessGame.GameBoard.State.Winner)
                    {
                        XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.WonTheGame);
                    }
                    else if (ChessGame.GameBoard.State.Winner == PlayerColor.All)
                    {
                        XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.ScoreIsTied);
                    }
                    else
                    {
                        XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.GameOver);
                    }
                }
                else
                {
                    // An index of -1 marks a colour with no local controller, so it is skipped
                    // rather than cast to PlayerIndex.
                    if (board.BlackPlayerIndex > -1)
                    {
                        if (ChessGame.GameBoard.State.Winner == PlayerColor.Black)
                        {
                            XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.WonTheGame);
                        }
                        else if (ChessGame.GameBoard.State.Winner == PlayerColor.White)
                        {
                            XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.GameOver);
                        }
                        else
                        {
                            // Reached for any Winner other than Black or White, such as All for a
                            // draw.
                            XNAUtil.SetPresenceFor((PlayerIndex)board.BlackPlayerIndex, GamerPresenceMode.ScoreIsTied);
                        }
                    }
                    // Mirrors the black seat with the colours swapped; when both seats are local,
                    // each gets its own presence.
                    if (board.WhitePlayerIndex > -1)
                    {

                        if (ChessGame.GameBoard.State.Winner == PlayerColor.White)
                        {
                            XNAUtil.SetPresenceFor((PlayerIndex)board.WhitePlayerIndex, GamerPresenceMode.WonTheGame);
                        }
                        else if (ChessGame.GameBoard.State.Winner == PlayerColor.Black)
                        {
                            XNAUtil.SetPresenceFor((PlayerIndex)board.WhitePlayerIndex, GamerPresenceMode.GameOver);
                        }
                        else
                        {
                            XNAUtil.SetPresenceFor((PlayerIndex)board.WhitePlayerIndex, GamerPresenceMode.ScoreIsTied);
                        }
                    }
                }
            }
            else
            {
                if (ChessGame.GameBoard.State.Winner == PlayerColor.Black)
                {
                    // Compares this machine's player with the winning colour's seat. For example,
                    // Winner Black with ThisPlayerIndex equal to BlackPlayerIndex gives
                    // WonTheGame, and otherwise GameOver.
                    if (board.ThisPlayerIndex == (PlayerIndex)board.BlackPlayerIndex)
                    {
                        XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.WonTheGame);
                    }
                    else
                    {
                        XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.GameOver);
                    }
                }
                else if (ChessGame.GameBoard.State.Winner == PlayerColor.White)
                {
                    if (board.ThisPlayerIndex == (PlayerIndex)board.WhitePlayerIndex)
                    {
                        XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.WonTheGame);
                    }
                    else
                    {
                        XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.GameOver);
                    }
                }
                else
                {
                    XNAUtil.SetPresenceFor(board.ThisPlayerIndex, GamerPresenceMode.ScoreIsTied);
                }
            }
        }

        /// <summary>
        /// Event handler for saving board
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SaveBoard(object sender, EventArgs e)
        {
            // Hides this menu before opening the save slots, so only the slots screen is active
            // while saving.
            Deactivate();
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;
            slots.Activate(SlotState.Saving, playerIndex);
        }



        /// <summary>
        /// Activate the game over screen
        /// </summary>
        public void Activate(PlayerColor winner, double seconds)
        {
            // Records the time passed in as fadeStart; the parameterless Activate sets it to 0
            // instead.
            fadeStart = seconds;
            // show main board
            board.Visible = true;

            // hide main menu and the other menus
            mainmenu.Deactivate();
            // Closes every overlay that could still be open when the game ends, including a
            // pending promotion choice.
            slots.Deactivate();
            options.Deactivate();
            state.Deactivate();
            promote.Deactivate();

            // set presence
            SetPresence();

            // build the menu
            BuildMenu();

            // get the win/draw reason
            string reason = null;
            // Local games name the winning colour in the text. For example, winner White with
            // Checkmate formats CheckmateColorWins with "White", the enum name. Network games
            // phrase the result from this player's side as a win or a loss.
            if (network.Network == null)
            {
                // PlayerColor.All stands for no single winner. Stalemate gets its own text, and
                // any other such ending is a plain draw.
                if (winner == PlayerColor.All)
                {
                    if (ChessGame.GameBoard.State.GameState == GameStatus.StaleMate)
                    {
                        reason = Strings.Stalemate;
                    }
                    else
                    {
                        reason = Strings.ItsADraw;
                    }
                }
                else if (ChessGame.GameBoard.State.GameState == GameStatus.Checkmate)
                {
                    reason = string.Format(Strings.CheckmateColorWins, winner.ToString());
                }
                else if (ChessGame.GameBoard.State.GameState == GameStatus.Resigned)
                {
                    // When a colour wins but the state is neither Checkmate nor Resigned, no
                    // branch matches and reason stays null.
                    reason = string.Format(Strings.ResignationColorWins, winner.ToString());
                }
            }
            else
            {
                // For example, winner Black by checkmate while board.PlayerColor is White yields
                // CheckmateYouLose. The same pair with board.PlayerColor Black yields
                // CheckmateYouWin.
                if (winner == PlayerColor.Black)
                {
                    // this player is black
                    if (board.PlayerColor == PlayerColor.Black)
                    {
                        if (ChessGame.GameBoard.State.GameState == GameStatus.Checkmate)
                        {
                            reason = Strings.CheckmateYouWin;
                        }
                        else if (ChessGame.GameBoard.State.GameState == GameStatus.Resigned)
                        {
                            reason = Strings.ResignationYouWin;
                        }
                    }
                    else
                    {
                        if (ChessGame.GameBoard.State.GameState == GameStatus.Checkmate)
                        {
                            reason = Strings.CheckmateYouLose;
                        }
                        else if (ChessGame.GameBoard.State.GameState == GameStatus.Resigned)
                        {
                            reason = Strings.ResignationYouLose;
                        }
                    }
                }
                else if (winner == PlayerColor.White)
                {
                    // this player is black
                    if (board.PlayerColor == PlayerColor.Black)
                    {
                        // With White as the winner, a black local player has lost, so the loss
                        // texts are chosen here.
                        if (ChessGame.GameBoard.State.GameState == GameStatus.Checkmate)
                        {
                            reason = Strings.CheckmateYouLose;
                        }
                        else if (ChessGame.GameBoard.State.GameState == GameStatus.Resigned)
                        {
                            reason = Strings.ResignationYouLose;
                        }
                    }
                    else
                    {
                        if (ChessGame.GameBoard.State.GameState == GameStatus.Checkmate)
                        {
                            reason = Strings.CheckmateYouWin;
                        }
                        else if (ChessGame.GameBoard.State.GameState == GameStatus.Resigned)
                        {
                            reason = Strings.ResignationYouWin;
                        }
                    }
                }
                else
                {
                    // A network game with no colour winner uses the same stalemate and draw texts
                    // as a local game.
                    if (ChessGame.GameBoard.State.GameState == GameStatus.StaleMate)
                    {
                        reason = Strings.Stalemate;
                    }
                    else
                    {
                        reason = Strings.ItsADraw;
                    }
                }
            }

            // setup activation   
            menuTitle = reason;

            // The one outcome text serves as both the menu title and the status bar message.
            status.Activate(menuTitle);

            // draw screen
            base.Activate();

            // stop cursor spin
            cursor.RevolveStop();
            cursor.Rotate();
        }

        /// <summary>
        /// activate without changing text
        /// </summary>
        public void Activate()
        {
            // Reopens the menu with the title and entries from the last Activate(winner, seconds)
            // call. Presence, menus and status are not refreshed.
            fadeStart = 0;

            // draw screen
            base.Activate();
        }

        /// <summary>
        /// restart game
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RestartGame(object sender, EventArgs e)
        {
            // if we are alone in a network game end it
            if(network.Network != null)
            {
                // Shut down the client
                if (network.Network.AllGamers.Count == 1)
                {
                    // A network game with only one gamer left is ended before the board is reset;
                    // with two gamers the session game is left running.
                    network.Network.EndGame();
                }
            }
            
            // The shared state goes back to InProgress before both the local and the network board
            // are reset. BoardStates.Playing is set, rather than Setup as in MainMenu.
            ChessGame.GameBoard.State.GameState = GameStatus.InProgress;
            board.ResetBoard();
            network.ResetBoard();
            board.BoardState = BoardStates.Playing;

            // hide the game over menu
            Deactivate();

            // start the game
            board.Activate();
            // The camera is chosen only after the board is activated again.
            board.ChooseCamera();
        }

        /// <summary>
        /// Go to credits
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Credits(object sender, EventArgs e)
        {
            // reset presence
            for (int i = 0; i < 4; i++)
            {
                // Presence is set for all four controller slots, 0 to 3, not only for the ones
                // that played.
                XNAUtil.SetPresenceFor((PlayerIndex)i, GamerPresenceMode.WatchingCredits);
            }
            
            // hide the game over menu
            Deactivate();

            // The selecting controller is read after Deactivate; it only decides which player the
            // credits screen is opened for.
            PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;

            credits.Activate(playerIndex);
        }

        /// <summary>
        /// Activate Main Menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainMenu(object sender, EventArgs e)
        {
            // reset presence
            for (int i = 0; i < 4; i++)
            {
                // As with credits, all four controller slots get the menu presence, whoever
                // played.
                XNAUtil.SetPresenceFor((PlayerIndex)i, GamerPresenceMode.AtMenu);
            }
            
            // reset board and board state
            ChessGame.GameBoard.State.GameState = GameStatus.InProgress;
            // The reset leaves the board in Setup rather than Playing, as RestartGame does, before
            // returning to the main menu.
            board.ResetBoard();
            board.BoardState = BoardStates.Setup;

            // hide the game over menu and leave session
            Deactivate();
            // The session is left after this menu is hidden, and the status bar is closed because
            // its game-over text no longer applies.
            network.LeaveSession();
            status.Deactivate();

            // go back to main menu screen
            mainmenu.Activate();
        }

        /// <summary>
        /// Return to the board on cancel button
        /// </summary>
        protected override void OnCancel()
        {
            // Cancel hides the menu and shows the board again without resetting it, so the
            // finished position stays on screen.
            Deactivate();
            board.Activate();
        }
    }
}
