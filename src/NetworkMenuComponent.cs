/*
 * Presents the play menu that sends a player into single-player, local two-player, Live or
 * system-link play by handing control to other game components found through the game's service
 * container. The constructor registers the component and leaves it disabled and hidden. PostInit
 * must run before any menu action, because it fills every service field the handlers use. Activate
 * rebuilds the entry list each time. Each handler deactivates this menu before starting the next
 * screen, and when sign-in or online privileges block a choice, the message box it opens calls
 * Activate on close to return here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
    class NetworkMenuComponent : MenuComponent, IPwnedNetworkMenu
    {
        IPwnedBoard board;
        IPwnedNetwork network;
        IPwnedMainMenu mainmenu;
        IPwnedInput input;
        IPwnedStorage storage;
        IPwnedDifficultyMenu difficulty;
        IPwnedStatusBar status;
        IPwnedLobby lobby;
        IPwnedMessageBox messagebox;
        IPwnedSingleDifficultyMenu single;
        protected int selectedEntry;
        protected int scrolledEntry;

        public NetworkMenuComponent(Game game)
            : base(game)
        {
            // Registered in the constructor so that other components can resolve this menu during
            // their own PostInit, before any of them is used.
            game.Services.AddService(typeof(IPwnedNetworkMenu), this);
            // Starts disabled and hidden; only Activate makes the menu live.
            Enabled = false;
            Visible = false;
            menuTitle = Strings.PlayMenu;
        }

        #region PostInit
        /// <summary>
        /// Services are resolved here rather than in the constructor because each one is registered
        /// by its own component's constructor; calling this before all components exist leaves
        /// fields null.
        /// </summary>
        public override void PostInit()
        {
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            lobby = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            difficulty = (IPwnedDifficultyMenu)Game.Services.GetService(typeof(IPwnedDifficultyMenu));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            single = (IPwnedSingleDifficultyMenu)Game.Services.GetService(typeof(IPwnedSingleDifficultyMenu));
            base.PostInit();
        }
        #endregion

        #region MenuEntry builder

        /// <summary>
        /// Clears and rebuilds the entries so that repeated activations don't add duplicates and
        /// the trial-mode check is made fresh. Entry order fixes their positions: in trial mode the
        /// two Live entries are left out, so hosting a system-link game is the fifth entry with
        /// them and the third without them.
        /// </summary>
        private void BuildMenu()
        {
            MenuEntries.Clear();

            // Single player against the computer
            MenuEntry singleplayer = new MenuEntry("Single Player Game");
            singleplayer.Selected += SingleMenuEntrySelected;
            MenuEntries.Add(singleplayer);

            // Local create
            MenuEntry local = new MenuEntry(Strings.Local2PlayerGame);
            local.Selected += CreateLocalMenuEntrySelected;
            MenuEntries.Add(local);

            // Live create
            if (!Guide.IsTrialMode)
            {
                MenuEntry live = new MenuEntry(Strings.HostLiveGame);
                live.Selected += CreateLiveMenuEntrySelected;
                MenuEntries.Add(live);

                // Live find
                MenuEntry findlive = new MenuEntry(Strings.FindLiveGame);
                findlive.Selected += FindLiveMenuEntrySelected;
                MenuEntries.Add(findlive);
            }
            // Create
            MenuEntry systemlink = new MenuEntry(Strings.HostSystemLinkGame);
            systemlink.Selected += SystemLinkMenuEntrySelected;
            MenuEntries.Add(systemlink);

            MenuEntry find = new MenuEntry(Strings.FindSystemLinkGame);
            find.Selected += FindSystemLinkMenuEntrySelected;
            MenuEntries.Add(find);

            #region Back
            MenuEntry back = new MenuEntry(Strings.GoBack);
            back.Selected += MainMenu;
            MenuEntries.Add(back);
            #endregion
        }

        #endregion

        #region Activate Deactivate
        /// <summary>
        /// Clears the boss-battle flag on the shared board before the menu is shown, so any game
        /// started from here begins as a normal game.
        /// </summary>
        public void Activate()
        {
            board.BossBattle = false;
            BuildMenu();
            base.Activate();
        }
        #endregion

        #region Handle UI events
        /// <summary>
        /// The cast to SelectArgs takes the pressing controller's index, and the lobby is started
        /// for that controller.
        /// </summary>
        void CreateLocalMenuEntrySelected(object sender, System.EventArgs e)
        {
            Deactivate();
            lobby.Activate(((SelectArgs)e).playerIndex);
        }

        private void SingleMenuEntrySelected(object sender, System.EventArgs e)
        {
            Deactivate();
            single.Activate();
        }

        /// <summary>
        /// Hosting on Live has two gates: the pressing controller must be signed in, and that
        /// profile must allow online sessions. If either fails, a message box opens, and its close
        /// callback calls Activate to rebuild and reshow this menu. On success the difficulty menu
        /// opens for a player-match session, and no session is created here.
        /// </summary>
        void CreateLiveMenuEntrySelected(object sender, System.EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(player))
            {
                if (Gamer.SignedInGamers[player].Privileges.AllowOnlineSessions)
                {
                    Deactivate();
                    difficulty.Activate(NetworkSessionType.PlayerMatch);
                }
                else
                {
                    Deactivate();
                    messagebox.Activate(player, Strings.YouCantPlayOnline, ((object s, System.EventArgs args) => { Activate(); }));
                }
            }
            else
            {
                Deactivate();
                messagebox.Activate(player, Strings.YouMustSigninBeforeStarting, ((object s, System.EventArgs args) => { Activate(); }));
            }
        }

        /// <summary>
        /// Applies the same sign-in and privilege checks as hosting, but a player who passes goes
        /// straight to the session search, with the board deactivated first.
        /// </summary>
        void FindLiveMenuEntrySelected(object sender, System.EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(player))
            {
                if (Gamer.SignedInGamers[player].Privileges.AllowOnlineSessions)
                {
                    Deactivate();
                    board.Deactivate();
                    network.FindSession(NetworkSessionType.PlayerMatch, player);
                }
                else
                {
                    Deactivate();
                    messagebox.Activate(player, Strings.YouCantPlayOnline, ((object s, System.EventArgs args) => { Activate(); }));
                }
            }
            else
            {
                Deactivate();
                messagebox.Activate(player, Strings.YouMustSigninBeforeStarting, ((object s, System.EventArgs args) => { Activate(); }));
            }
        }

        /// <summary>
        /// System link needs only a signed-in profile, not the online privilege; the board is
        /// deactivated on both branches.
        /// </summary>
        void FindSystemLinkMenuEntrySelected(object sender, System.EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(player))
            {
                Deactivate();
                board.Deactivate();
                network.FindSession(NetworkSessionType.SystemLink, player);
            }
            else
            {
                Deactivate();
                board.Deactivate();
                messagebox.Activate(player, Strings.YouMustSigninBeforeStarting, ((object s, System.EventArgs args) => { Activate(); }));
            }
        }

        /// <summary>
        /// Creates a system-link session directly at Expert difficulty and skips the difficulty
        /// menu that Live hosting goes through.
        /// </summary>
        void SystemLinkMenuEntrySelected(object sender, System.EventArgs e)
        {
            PlayerIndex player = ((SelectArgs)e).playerIndex;
            if (IsSignedIn(player))
            {
                Deactivate();
                board.Deactivate();
                network.CreateSession(NetworkSessionType.SystemLink, DifficultyLevel.Expert, player);
            }
            else
            {
                Deactivate();
                board.Deactivate();
                messagebox.Activate(player, Strings.YouMustSigninBeforeStarting, ((object s, System.EventArgs args) => { Activate(); }));
            }
        }

        protected void OnCancelError(object sender, System.EventArgs e)
        {
            Enabled = true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Cancel behaves like the Back entry: the main menu is activated, then this menu
        /// deactivates.
        /// </summary>
        protected override void OnCancel()
        {
            mainmenu.Activate();
            Deactivate();
        }
        #endregion

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            // The trial message is reassigned every frame, so it follows Guide.IsTrialMode without
            // the menu being rebuilt.
            if (Guide.IsTrialMode)
            {
                menuMessage = Strings.XboxLiveAvailableAfterPurchase;
            }
            else
            {
                menuMessage = "";
            }

            base.Draw(gameTime);
        }
        #endregion

        protected void MainMenu(object sender, System.EventArgs e)
        {
            mainmenu.Activate();
            Deactivate();
        }
    }
}
