/*
 * Shows a menu of the shared board state's side to move and its four castling rights, and lets the
 * user toggle them when updates are allowed. Setup activation always allows edits and returns to
 * the edit menu on close. The other activation takes an allowUpdate flag and returns to the main
 * menu. BuildMenu recreates every entry from the current state. Each toggle handler checks the
 * network session, flips one value, rebuilds the menu to show it and calls SmallSync. The handlers
 * and OnCancel rely on the service references that PostInit fetches.
 */
using System;
using Microsoft.Xna.Framework;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class StateMenuComponent : MenuComponent, IPwnedStateMenu
    {
        public StateMenuComponent(Game game)
            : base(game)
        {
            // Registered as the IPwnedStateMenu service so other components can open it; it stays
            // disabled and hidden until activated.
            game.Services.AddService(typeof(IPwnedStateMenu), this);
            Enabled = false;
            Visible = false;
            // BuildMenu replaces this title on every activation with "Set Board State" or "View
            // Board State".
            menuTitle = Strings.SetBoardStates;
        }

        protected int selectedEntry;
        protected int scrolledEntry;

        public void ActivateForSetup()
        {
            allowUpdate = true;
            // The setup flag only changes where OnCancel returns: the edit menu instead of the
            // main menu.
            setup = true;
            base.Activate();
            BuildMenu();
        }

        public void Activate(bool allowUpdate)
        {
            this.allowUpdate = allowUpdate;
            setup = false;
            base.Activate();
            BuildMenu();
        }

        private IPwnedBoard board;
        private IPwnedPiece pieceManager;
        private IPwnedMainMenu mainmenu;
        private IPwnedNetwork network;

        private bool allowUpdate;
        private bool setup;

        private IPwnedEditMenu edit;

        public override void PostInit()
        {
            // GetService returns null for an unregistered service, and casting null succeeds, so a
            // missing service leaves its field null.
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            edit = (IPwnedEditMenu)Game.Services.GetService(typeof(IPwnedEditMenu));

            base.PostInit();
        }

        public void SetAllowUpdate(bool allowUpdate)
        {
            this.allowUpdate = allowUpdate;
            // This title is set again inside BuildMenu. Rebuilding is what adds or drops the
            // toggle handlers to match the new flag.
            if (allowUpdate)
                menuTitle = "Set Board State";
            else
                menuTitle = "View Board State";
            BuildMenu();

        }

        public void BuildMenu()
        {
            // Every call creates fresh MenuEntry objects, so clearing first keeps the menu from
            // growing, and the old handlers go with the old entries.
            MenuEntries.Clear();

            if (allowUpdate)
                menuTitle = "Set Board State";
            else
                menuTitle = "View Board State";

            MenuEntry whosTurn = new MenuEntry(string.Format(Strings.WhosTurn, GameLibrary.ChessGame.GameBoard.State.WhosTurn.ToString()));

            // Index 1 of the castling arrays is Black and index 0 is White. For example,
            // CanCastleKS[1] == true shows Black's king-side castling as available.
            MenuEntry blackKS = new MenuEntry(string.Format(Strings.BlackKingCastle, GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1]));
            MenuEntry blackQS = new MenuEntry(string.Format(Strings.BlackQueenCastle, GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1]));
            MenuEntry whiteKS = new MenuEntry(string.Format(Strings.WhiteKingCastle, GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0]));
            MenuEntry whiteQS = new MenuEntry(string.Format(Strings.WhiteQueenCastle, GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0]));


            // In view mode the entries still show the values, but selecting them does nothing.
            if (allowUpdate)
            {
                whosTurn.Selected += WhosTurn;
                blackKS.Selected += BlackKingCastle;
                blackQS.Selected += BlackQueenCastle;
                whiteKS.Selected += WhiteKingCastle;
                whiteQS.Selected += WhiteQueenCastle;
            }

            

            MenuEntries.Add(whosTurn);
            MenuEntries.Add(blackKS);
            MenuEntries.Add(blackQS);
            MenuEntries.Add(whiteKS);
            MenuEntries.Add(whiteQS);
            // Close always gets its handler, so the menu can be left in either mode.
            MenuEntry cancel = new MenuEntry(Strings.Close);
            cancel.Selected += DoCancel;
            MenuEntries.Add(cancel);

        }

        protected override void OnCancel()
        {
            // Deactivates before activating the next menu, so only one of the two menus is active.
            Deactivate();
            if (setup)
            {
                edit.Activate();
            }
            else
            {
                mainmenu.Activate();
            }
        }

        void DoCancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        void BlackKingCastle(object sender, EventArgs e)
        {
            // With no session, editing is allowed. Inside a session, a host that is still waiting
            // for everyone to be ready may edit. Any other player may edit only when the session
            // has exactly one gamer. For example, a client in a two-gamer session returns here
            // without changing anything.
            if (network.Network != null)
                if (!network.Network.IsHost || network.Network.IsEveryoneReady)
                {
                    if (network.Network.AllGamers.Count != 1)
                        return;
                }
            GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1] = !GameLibrary.ChessGame.GameBoard.State.CanCastleKS[1];

            // Rebuilds so the toggled value shows in the entry text, then calls SmallSync on the
            // network service.
            this.BuildMenu();
            network.SmallSync();
        }

        void BlackQueenCastle(object sender, EventArgs e)
        {
            if (network.Network != null)
                if (!network.Network.IsHost || network.Network.IsEveryoneReady)
                {
                    if (network.Network.AllGamers.Count != 1)
                        return;
                }
            GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1] = !GameLibrary.ChessGame.GameBoard.State.CanCastleQS[1];

            this.BuildMenu();
            network.SmallSync();
        }

        void WhiteKingCastle(object sender, EventArgs e)
        {
            if (network.Network != null)
                if (!network.Network.IsHost || network.Network.IsEveryoneReady)
                {
                    if (network.Network.AllGamers.Count != 1)
                        return;
                }
            GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0] = !GameLibrary.ChessGame.GameBoard.State.CanCastleKS[0];

            this.BuildMenu();
            network.SmallSync();
        }

        void WhiteQueenCastle(object sender, EventArgs e)
        {
            if (network.Network != null)
                if (!network.Network.IsHost || network.Network.IsEveryoneReady)
                {
                    if (network.Network.AllGamers.Count != 1)
                        return;
                }
            GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0] = !GameLibrary.ChessGame.GameBoard.State.CanCastleQS[0];

            this.BuildMenu();
            network.SmallSync();
        }

        void WhosTurn(object sender, EventArgs e)
        {
            if (network.Network != null)
                if (!network.Network.IsHost || network.Network.IsEveryoneReady)
                {
                    if (network.Network.AllGamers.Count != 1)
                        return;
                }
            // Any side other than Black becomes Black, so the turn alternates between the two
            // colours.
            if (GameLibrary.ChessGame.GameBoard.State.WhosTurn == PlayerColor.Black)
                GameLibrary.ChessGame.GameBoard.State.WhosTurn = PlayerColor.White;
            else
                GameLibrary.ChessGame.GameBoard.State.WhosTurn = PlayerColor.Black;

            this.BuildMenu();
            // Runs after the flip, so the board works from the new side to move before SmallSync
            // is called.
            board.ChooseCameraStart();
            network.SmallSync();
        }
    }
}
