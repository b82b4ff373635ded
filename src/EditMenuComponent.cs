/*
 * Runs the board-editing menu. On activation it switches the board into edit mode and rebuilds six
 * entries. Reset works on the board in place; every other entry hides this menu and hands control
 * to another component from Game.Services (board view, save/load slots, board states or the main
 * menu). The services are fetched in PostInit, so Activate and every handler depend on PostInit
 * having run first. Only the two routes back to the main menu switch edit mode off again.
 */
using System;
using static Pwned.GameLibrary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Pwned
{
    class EditMenuComponent : MenuComponent, IPwnedEditMenu
    {
        #region Initialization

        protected int selectedEntry;
        protected int scrolledEntry;
        IPwnedBoard board;
        IPwnedPiece pieceManager;
        IPwnedMainMenu mainmenu;
        IPwnedNetwork network;
        IMessageDisplay message;
        IPwnedStateMenu state;
        IPwnedSlotsMenu slots;

        /// <summary>
        /// Constructor, registers the service.
        /// </summary>
        public EditMenuComponent(Game game)
            : base(game)
        {
            // Registering under IPwnedEditMenu lets other components fetch this instance from
            // Game.Services; the menu stays disabled and hidden until Activate is called.
            game.Services.AddService(typeof(IPwnedEditMenu), this);
            this.Enabled = false;
            this.Visible = false;
            menuTitle = "Edit Board";
        }

        public void Activate()
        {
            // Edit mode is set before the base activation and the menu build. Moving on to board
            // view, slots or board states leaves it on, so the board stays editable in those
            // screens.
            board.EditMode = true;
            base.Activate();
            // The entries are rebuilt on every activation rather than once at construction.
            BuildMenu();
        }


        void ShowBoardStates(object sender, EventArgs e)
        {
            Deactivate();
            state.ActivateForSetup();
        }

        void SaveBoard(object sender, EventArgs e)
        {
            Deactivate();
            // The event args must be SelectArgs. The selecting player's index goes through
            // ValidPlayerIndex and is handed to the slots menu along with the Saving mode.
            slots.Activate(SlotState.Saving, ValidPlayerIndex(((SelectArgs)e).playerIndex));
        }

        void LoadBoard(object sender, EventArgs e)
        {
            Deactivate();
            slots.Activate(SlotState.Loading, ValidPlayerIndex(((SelectArgs)e).playerIndex));
        }

        /// <summary>
        /// Deactivates the menu.
        /// </summary>
        public void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Looks up the services this menu uses.
        /// </summary>
        public override void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            message = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            state = (IPwnedStateMenu)Game.Services.GetService(typeof(IPwnedStateMenu));
            slots = (IPwnedSlotsMenu)Game.Services.GetService(typeof(IPwnedSlotsMenu));
            base.PostInit();
        }

        #endregion

        #region Handle Input

        public void BuildMenu()
        {
            // Clearing first keeps repeated activations from stacking duplicate entries. The order
            // of the Add calls fixes each entry's index, so index 0 is View Board.
            MenuEntries.Clear();
            MenuEntry viewboardMenuEntry = new MenuEntry("View Board");
            viewboardMenuEntry.Selected += ViewBoard;
            MenuEntries.Add(viewboardMenuEntry);
            MenuEntry resetMenuEntry = new MenuEntry(Strings.ResetBoard);
            resetMenuEntry.Selected += ResetBoard;
            MenuEntries.Add(resetMenuEntry);
            MenuEntry saveMenuEntry = new MenuEntry(Strings.SaveBoard);
            saveMenuEntry.Selected += SaveBoard;
            MenuEntries.Add(saveMenuEntry);
            MenuEntry loadMenuEntry = new MenuEntry(Strings.LoadBoard);
            loadMenuEntry.Selected += LoadBoard;
            MenuEntries.Add(loadMenuEntry);
            MenuEntry stateMenuEntry = new MenuEntry("Board States");
            stateMenuEntry.Selected += ShowBoardStates;
            MenuEntries.Add(stateMenuEntry);
            MenuEntry mainmenuEntry = new MenuEntry("Main Menu");
            mainmenuEntry.Selected += DoCancel;
            MenuEntries.Add(mainmenuEntry);
        }

        void ViewBoard(object sender, EventArgs e)
        {
            Deactivate();
            board.Activate();
        }

        void ResetBoard(object sender, EventArgs e)
        {
            // Reset stays inside this menu: the board is reset, left visible but not accepting
            // input, its source square set to -1 and the highlights refreshed.
            message.ShowMessage(Strings.BoardHasBeenReset);
            board.ResetBoard();
            board.Visible = true;
            board.Enabled = false;
            board.SourceSquare = -1;
            Highlighter.Update();

            // fadeStart is taken from the last game time this menu recorded, so the menu's fade
            // timing restarts after a reset.
            this.fadeStart = this.lastGameTime.TotalGameTime.TotalSeconds;
        }

        protected override void OnCancel()
        {
            // Selection returns to the first entry for the next visit. DoCancel repeats these
            // exact steps for the Main Menu entry, so a change to one belongs in both.
            SetNewSelection(0);
            board.EditMode = false;
            Deactivate();
            mainmenu.Activate();
        }

        void DoCancel(object sender, EventArgs e)
        {
            SetNewSelection(0);
            board.EditMode = false;
            Deactivate();
            mainmenu.Activate();
        }

        #endregion
    }
}
