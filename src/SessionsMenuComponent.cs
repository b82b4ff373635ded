/*
 * Lists the network sessions that were found, one entry per session labelled with the host's
 * gamertag, followed by a back entry. Activate(collection, type, player) saves the list, rebuilds
 * the entries and then shows the menu to that one player. Highlighting a session fills a stats
 * panel that Draw places at the top right of the title-safe area. Choosing a session starts a
 * join, a held Y starts a new search, and cancelling returns to the network menu. PostInit has to
 * run first so the services used by Update and the handlers are set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
    internal class SessionsMenuComponent : MenuComponent, IPwnedSessionsMenu
    {
        
        protected int selectedEntry = 0;
        protected int scrolledEntry = 0;
        private AvailableNetworkSessionCollection availableSessions;
        private IPwnedMainMenu mainmenu;
        private IPwnedNetwork network;
        private IPwnedInput input;
        private SpriteFont statsfont;
        /// <summary>
        /// An empty string hides the stats panel.
        /// </summary>
        private string statsmessage = "";
        private NetworkSessionType sessionType;
        private IPwnedNetworkMenu networkMenu;

        public SessionsMenuComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof (IPwnedSessionsMenu), this);
            Enabled = false;
            Visible = false;
            menuTitle = Strings.SelectASession;
        }

        public override void PostInit()
        {
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
            networkMenu = (IPwnedNetworkMenu)Game.Services.GetService(typeof (IPwnedNetworkMenu));
            input =
                (IPwnedInput)
                Game.Services.GetService(typeof (IPwnedInput));
            base.PostInit();
        }

        protected override void LoadContent()
        {
            statsfont =
                Theme.FontTinyMessage;
            base.LoadContent();
        }

        public void Activate(AvailableNetworkSessionCollection availableSessions, NetworkSessionType sessionType, PlayerIndex playerIndex)
        {
            // The collection must be stored before BuildMenu runs, because BuildMenu reads it and
            // the selection handler later indexes into it.
            this.availableSessions = availableSessions;
            this.sessionType = sessionType;
            this.playerIndex = playerIndex;
            IgnoreOtherPlayers = true;
            BuildMenu();
            Activate();
        }

        protected override void NewItemSelected() {
            // This is an exact type test, so the plain back entry clears the panel.
            if (MenuEntries[SelectedId].GetType() == typeof (SlotMenuEntry)) {
                SlotMenuEntry entry = (SlotMenuEntry) MenuEntries[SelectedId];
                NetworkSessionProperties Properties = entry.SessionProperties;
                string message;
                // Private sessions show the word Private instead of a difficulty level name.
                if (Properties[(int)SessionProperty.Difficulty] == (int)DifficultyLevel.Private)
                    message = "Private";
                else
                    message = ((DifficultyLevel)Properties[(int)SessionProperty.Difficulty] ).ToString();
                // System link sessions drop the difficulty line, so their panel starts with the
                // board type.
                if (sessionType == NetworkSessionType.SystemLink) {
                    message = "";
                } else {
                   
                    message += "\n";
                   
                }
                if (Properties[(int)SessionProperty.Custom] == 0)
                {
                    message += "Standard Board\n";
                }
                else
                {
                    message += "Custom Board\n";
                }

                // Adds the highlight rule, wins, losses, draws, games started and games finished,
                // one per line, using the templates in Strings. The highlight value is read
                // through .Value, so that property must be present.
                statsmessage = message + string.Format(Strings.HighlightRule, ((HighlightRulesEnum)Properties[(int) SessionProperty.Highlight].Value).ToString()) + "\n" +
					string.Format(Strings.NumWins, (Properties[(int)SessionProperty.Wins])) + "\n" +
					string.Format(Strings.NumLosses, (Properties[(int)SessionProperty.Losses])) + "\n" +
					string.Format(Strings.NumDraws, (Properties[(int)SessionProperty.Draws])) + "\n" +
					string.Format(Strings.NumGamesStarted, (Properties[(int)SessionProperty.Started])) + "\n" +
					string.Format(Strings.NumGamesFinished, (Properties[(int)SessionProperty.Finished]));
            }
            else {
                statsmessage = "";
            }
            base.NewItemSelected();
        }

        public override void Update(GameTime gameTime)
        {

            base.Update(gameTime);

            // The button must be down in both this frame and the previous one, so the trigger is a
            // held Y and not the first frame of a press. The menu closes and a new search of the
            // same session type begins.
            if (GamePad.GetState(playerIndex).IsButtonDown(Buttons.Y)
                && input.PreviousGamePadState[(int) playerIndex].IsButtonDown(Buttons.Y))
            {
                Deactivate();
                network.FindSession(sessionType, playerIndex);
            }
        }


        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (statsmessage != "")
            {
                // The padding grows with resolution: 32×16 by default, 52×30 at Med and 64×32 at
                // High.
                int xborder = 32;
                int yborder = 16;
                if (XNAUtil.Resolution == ResolutionEnum.Med){
                    xborder = 52;
                    yborder = 30;
                }
                else if (XNAUtil.Resolution == ResolutionEnum.High)
                {
                    xborder = 64;
                    yborder = 32;
                }


                Vector2 size = statsfont.MeasureString(statsmessage);
                Rectangle clientRect = GraphicsDevice.Viewport.TitleSafeArea;
                // The panel lines up with the right edge of the title-safe area and the top of the
                // menu. At the default padding, text measuring 200×100 gives a 264×132 panel.
                Rectangle textRect = new Rectangle(clientRect.Right-(int)size.X-(xborder*2),
                    menuRect.Top, (int)size.X + (xborder*2), (int)(size.Y + (yborder*2)));
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                spriteBatch.Draw(gradientTexture, textRect, Theme.GradientLine);
                spriteBatch.DrawString(statsfont, statsmessage, new Vector2(textRect.X + xborder, textRect.Y + yborder), Color.White);
                spriteBatch.End();
            }
        }


        private void BuildMenu()
        {
            MenuEntries.Clear();

            // The counter starts at -1 and increases before use, so the first session gets SlotId
            // 0, which matches its index in availableSessions.
            int id = -1;


            foreach (AvailableNetworkSession session in availableSessions)
            {
                id++;
                SlotMenuEntry entry = new SlotMenuEntry(XNAUtil.MakeFontSafe(session.HostGamertag.ToString()));
                entry.SessionProperties = session.SessionProperties;
                entry.SlotId = id;
                entry.Selected += SessionSelected;
                MenuEntries.Add(entry); } 


            // The back entry always comes after every session.
            MenuEntry backEntry = new MenuEntry(Strings.GoBack);
            backEntry.Selected += DoCancel;
            MenuEntries.Add(backEntry);
            
        }

        protected void DoCancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        protected void SessionSelected(object sender, EventArgs e)
        {
            Deactivate();


            SlotMenuEntry entry = (SlotMenuEntry)sender;
            // SlotId indexes the stored collection, so that collection must be the same one
            // BuildMenu listed.
            network.StartJoinSession(availableSessions[entry.SlotId]);
        }


        protected override void OnCancel()
        {
            // The network menu is activated before this one is deactivated.
            networkMenu.Activate();
            Deactivate();

        }
    }
}
