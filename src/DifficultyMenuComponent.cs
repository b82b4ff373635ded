/*
 * A menu that picks the difficulty for a networked game and then asks the network service to
 * create the session. A caller first passes in the session type through
 * Activate(NetworkSessionType). That call rebuilds the entries, sets the hint text and shows the
 * menu. Choosing a level checks that the selecting player is signed in and may play online. On
 * failure a message box is shown, and closing it reopens this menu. Go Back and cancel both return
 * to the network menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Pwned.Chess;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    /// <summary>
    /// Starts hidden and disabled and registers itself as the IPwnedDifficultyMenu service. The
    /// collaborating services are filled in later by PostInit.
    /// </summary>
    class DifficultyMenuComponent : MenuComponent, IPwnedDifficultyMenu
    {
        IPwnedBoard board;
        IPwnedNetwork network;
        IPwnedMainMenu mainmenu;
        IPwnedInput input;
        IPwnedStorage storage;
        /// <summary>
        /// Saved by Activate and passed to CreateSession when a level is chosen, so
        /// Activate(NetworkSessionType) must run before any entry can be picked.
        /// </summary>
        NetworkSessionType networkSessionType;
        IPwnedNetworkMenu networkMenu;
        IPwnedMessageBox messagebox;

        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;

        // constructor
        public DifficultyMenuComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IPwnedDifficultyMenu), this);
            Enabled = false;
            Visible = false;
            menuTitle = Strings.SelectDifficulty;
        }

        /// <summary>
        /// Each component registers itself as a service in its own constructor. A lookup made in a
        /// constructor could run before the provider exists, so the lookups happen here, after
        /// construction.
        /// </summary>
        public override void PostInit()
        {
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            networkMenu = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
            network = ((IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork)));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));

            base.PostInit();
        }

        /// <summary>
        /// The entries are cleared and rebuilt on every Activate, so the same handler is never
        /// attached twice. The first four entries share MenuEntrySelected, and SelectedId is cast
        /// straight to DifficultyLevel there. Their order therefore decides the level: Novice is 0,
        /// Intermediate 1, Expert 2 and Private Game 3.
        /// </summary>
        private void BuildMenu()
        {
            MenuEntries.Clear();

            MenuEntry menuEntry1 = new MenuEntry(Strings.Novice);
            menuEntry1.Selected += new EventHandler<EventArgs>(MenuEntrySelected);
            MenuEntries.Add(menuEntry1);

            MenuEntry menuEntry2 = new MenuEntry(Strings.Intermediate);
            menuEntry2.Selected += new EventHandler<EventArgs>(MenuEntrySelected);
            MenuEntries.Add(menuEntry2);

            MenuEntry menuEntry3 = new MenuEntry(Strings.Expert);
            menuEntry3.Selected += new EventHandler<EventArgs>(MenuEntrySelected);
            MenuEntries.Add(menuEntry3);

            // The private-game entry goes through the same path as the levels, with index 3 passed
            // on as its DifficultyLevel.
            MenuEntry menuEntry4 = new MenuEntry("Private Game");
            menuEntry4.Selected += new EventHandler<EventArgs>(MenuEntrySelected);
            MenuEntries.Add(menuEntry4);

            MenuEntry menuEntry5 = new MenuEntry(Strings.GoBack);
            menuEntry5.Selected += new EventHandler<EventArgs>(MainMenu);
            MenuEntries.Add(menuEntry5);
        }

        public void Activate(NetworkSessionType networkSessionType)
        {
            this.networkSessionType = networkSessionType;
            BuildMenu();
            // Runs after BuildMenu so that the hint text matches the entry that is selected once
            // the entries are rebuilt.
            NewItemSelected();
            Activate();
        }

        private void MenuEntrySelected(object sender, EventArgs e)
        {
            // The Selected event must carry SelectArgs, or this cast throws. The player taken from
            // it is the one whose sign-in and privileges are checked.
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(player))
            {
                // Check to see if we are allowed to play Online!
                if (Gamer.SignedInGamers[player].Privileges.AllowOnlineSessions)
                {
                    // The menu is hidden before CreateSession, so the network flow takes over the
                    // screen.
                    Deactivate();
                    network.CreateSession(networkSessionType, (DifficultyLevel)SelectedId, player);
                }
                else
                {
                    Deactivate();
                    // The message box callback calls Activate() with no arguments. The menu then
                    // reopens with the entries and session type it already had.
                    messagebox.Activate(player, Strings.TheAccountCantPlayOnline, delegate(object a, EventArgs b) { Activate(); });
                }
            }
            else
            {
                Deactivate();
                messagebox.Activate(player, Strings.SigninToStartGame,
                    delegate(object a, EventArgs b) { Activate(); });
            }
        }

        /// <summary>
        /// Backing out goes to the network menu, not the main menu, the same as the Go Back entry.
        /// </summary>
        protected override void OnCancel()
        {
            Deactivate();
            networkMenu.Activate();
        }

        /// <summary>
        /// Maps the selected index to a hint line. Index 4 (Go Back), and any index above it, gets
        /// an empty message.
        /// </summary>
        protected override void NewItemSelected()
        {
            base.NewItemSelected();
            if (SelectedId == 0)
            {
                menuMessage = Strings.AnEasyGameForBeginners;
            }
            else if (SelectedId == 1)
            {
                menuMessage = Strings.AGameForMediumSkill;
            }
            else if (SelectedId == 2)
            {
                menuMessage = Strings.HardGame;
            }
            else if (SelectedId == 3)
            {
                menuMessage = "A private game for inviting friends";
            }
            else
            {
                menuMessage = "";
            }
        }

        /// <summary>
        /// Wired only to the Go Back entry. Despite its name it returns to the network menu.
        /// </summary>
        protected void MainMenu(object sender, EventArgs e)
        {
            Deactivate();
            networkMenu.Activate();
        }
    }
}
