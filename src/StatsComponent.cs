/*
 * Shows one player's game statistics as scrolling text, either their own counts loaded from
 * storage or an opponent's counts passed in as session properties. The component registers itself
 * as the IPwnedStats service when built and looks up the message box, storage and network services
 * in PostInit, so either Activate overload needs PostInit to have run first. Each Activate sets
 * the title, calls the base ScrollComponent activation and builds the text into mText. In the
 * local view a Y press asks for confirmation, and a confirmed reset replaces the stored stats and
 * rebuilds the text.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
    class StatsComponent : ScrollComponent, IPwnedStats
    {
        IPwnedMessageBox messagebox;
        IPwnedStorage storage;
        NetworkSessionProperties liveProperties = null;
        NetworkSessionProperties systemLinkProperties = null;
        NetworkSessionProperties localProperties = null;
        IPwnedNetwork network;

        public StatsComponent(Game game)
            : base(game)
        {
            // Other components can look this up under IPwnedStats once this constructor has run.
            Game.Services.AddService(typeof(IPwnedStats), this);
        }

        public override void PostInit()
        {
            base.PostInit();
            // These fields stay null until PostInit runs, so Activate, ResetStats and Update
            // depend on it having been called.
            messagebox = (IPwnedMessageBox)Game.Services.GetService(typeof(IPwnedMessageBox));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            network = (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork));
        }

        public void Activate(PlayerIndex playerIndex)
        {
            // Reads the saved counts for the given controller's player; BuildStats below relies on
            // theStats being set.
            theStats = storage.LoadStats(playerIndex);
            // Clearing liveProperties marks this as a local view; only the remote overload sets
            // the three property sets.
            liveProperties = null;
            // The title is the gamertag of the gamer signed in on that controller.
            title = SignedInGamer.SignedInGamers[playerIndex].Gamertag;
            base.Activate(playerIndex);
            buttonHelp = new TextElement(tinyfont, buttonfont, Strings.StatsWindowButtonHelp, Color.White);
            BuildStats();
        }

        /// <summary>
        /// Opponent view: live, systemLink and local hold the online, system-link and local counts
        /// at keys 0 to 5, in the order started, finished, won, lost, drawn, resigned.
        /// </summary>
        public void Activate(PlayerIndex playerIndex, NetworkSessionProperties live, NetworkSessionProperties systemLink, NetworkSessionProperties local)
        {
            title = "";
            buttonHelp = new TextElement(tinyfont, buttonfont, Strings.StatsWindowButtonHelp, Color.White);
            // Without a session or a remote gamer the title stays empty; otherwise it is the first
            // remote gamer's tag.
            if (network.Network != null && network.Network.RemoteGamers.Count > 0)
            {
                title = network.Network.RemoteGamers[0].Gamertag;
            }
            base.Activate(playerIndex);
            // Storing a non-null live set switches Update into the opponent view, where Y no
            // longer offers a reset; a null live argument would leave Update in local mode.
            liveProperties = live;
            systemLinkProperties = systemLink;
            localProperties = local;
            BuildRemoteStats();
        }

        private void BuildRemoteStats()
        {
            // Sections run Live, System Link, Local, then Total, and within each the draws row
            // comes before the resignations row, the reverse of BuildStats. Each property is a
            // nullable int, so an unset key prints an empty number and also blanks that row's
            // total, since a nullable sum with a null part is null.
            string rs = "Live\n";
            {
                rs += String.Format(Strings.NumGamesStarted, liveProperties[0]) + "\n";
                rs += String.Format(Strings.NumGamesFinished, liveProperties[1]) + "\n";
                rs += String.Format(Strings.NumWins, liveProperties[2]) + "\n";
                rs += String.Format(Strings.NumLosses, liveProperties[3]) + "\n";
                rs += String.Format(Strings.NumDraws, liveProperties[4]) + "\n";
                rs += String.Format(Strings.NumResignations, liveProperties[5]) + "\n";
                rs += "\n\n" + "System Link" + "\n";
                rs += String.Format(Strings.NumGamesStarted, systemLinkProperties[0]) + "\n";
                rs += String.Format(Strings.NumGamesFinished, systemLinkProperties[1]) + "\n";
                rs += String.Format(Strings.NumWins, systemLinkProperties[2]) + "\n";
                rs += String.Format(Strings.NumLosses, systemLinkProperties[3]) + "\n";
                rs += String.Format(Strings.NumDraws, systemLinkProperties[4]) + "\n";
                rs += String.Format(Strings.NumResignations, systemLinkProperties[5]) + "\n";
                rs += "\n\n" + "Local" + "\n";
                rs += String.Format(Strings.NumGamesStarted, localProperties[0]) + "\n";
                rs += String.Format(Strings.NumGamesFinished, localProperties[1]) + "\n";
                rs += String.Format(Strings.NumWins, localProperties[2]) + "\n";
                rs += String.Format(Strings.NumLosses, localProperties[3]) + "\n";
                rs += String.Format(Strings.NumDraws, localProperties[4]) + "\n";
                rs += String.Format(Strings.NumResignations, localProperties[5]) + "\n";
                rs += "\n\nTotal\n";
                // Totals add the same key across the three sets; for example started counts of 4,
                // 1 and 0 give 5.
                rs += String.Format(Strings.NumGamesStarted, liveProperties[0] + systemLinkProperties[0] + localProperties[0]) + "\n";
                rs += String.Format(Strings.NumGamesFinished, liveProperties[1] + systemLinkProperties[1] + localProperties[1]) + "\n";
                rs += String.Format(Strings.NumWins, liveProperties[2] + systemLinkProperties[2] + localProperties[2]) + "\n";
                rs += String.Format(Strings.NumLosses, liveProperties[3] + systemLinkProperties[3] + localProperties[3]) + "\n";
                rs += String.Format(Strings.NumDraws, liveProperties[4] + systemLinkProperties[4] + localProperties[4]) + "\n";
                rs += String.Format(Strings.NumResignations, liveProperties[5] + systemLinkProperties[5] + localProperties[5]) + "\n";
            }

            // A new TextBlock lays the text out from its starting position, so earlier scrolling
            // is not kept.
            mText = new TextBlock(this.textbox, font, buttonfont, rs);
        }

        private Stats theStats;

        private void BuildStats()
        {
            string str = "";

            str += Strings.Total + "\n";

            // Totals come first here, each summing the live, local and system link counts; for
            // example 3 live, 1 local and 2 system link starts show 6 games started.
            int gameStarted = theStats.liveStarted + theStats.localStarted + theStats.systemlinkStarted;
            int gameFinished = theStats.liveFinished + theStats.localFinished + theStats.systemlinkFinished;
            int gameWon = theStats.liveWon + theStats.localWon + theStats.systemlinkWon;
            int gameLost = theStats.liveLost + theStats.localLost + theStats.systemlinkLost;
            int gameResigned = theStats.liveResigned + theStats.localResigned + theStats.systemlinkResigned;
            int gameDrawned = theStats.liveDrawn + theStats.localDrawn + theStats.systemlinkDrawn;

            str += String.Format(Strings.NumGamesStarted, gameStarted) + "\n";
            str += String.Format(Strings.NumGamesFinished, gameFinished) + "\n";
            str += String.Format(Strings.NumWins, gameWon) + "\n";
            str += String.Format(Strings.NumLosses, gameLost) + "\n";
            str += String.Format(Strings.NumResignations, gameResigned) + "\n";
            str += String.Format(Strings.NumDraws, gameDrawned) + "\n\n";

            str += Strings.Live + "\n";
            str += String.Format(Strings.NumGamesStarted, theStats.liveStarted) + "\n";
            str += String.Format(Strings.NumGamesFinished, theStats.liveFinished) + "\n";
            str += String.Format(Strings.NumWins, theStats.liveWon) + "\n";
            str += String.Format(Strings.NumLosses, theStats.liveLost) + "\n";
            str += String.Format(Strings.NumResignations, theStats.liveResigned) + "\n";
            str += String.Format(Strings.NumDraws, theStats.liveDrawn) + "\n\n";

            str += Strings.SystemLink + "\n";
            str += String.Format(Strings.NumGamesStarted, theStats.systemlinkStarted) + "\n";
            str += String.Format(Strings.NumGamesFinished, theStats.systemlinkFinished) + "\n";
            str += String.Format(Strings.NumWins, theStats.systemlinkWon) + "\n";
            str += String.Format(Strings.NumLosses, theStats.systemlinkLost) + "\n";
            str += String.Format(Strings.NumResignations, theStats.systemlinkResigned) + "\n";
            str += String.Format(Strings.NumDraws, theStats.systemlinkDrawn) + "\n\n";

            str += Strings.Local + "\n";
            str += String.Format(Strings.NumGamesStarted, theStats.localStarted) + "\n";
            str += String.Format(Strings.NumGamesFinished, theStats.localFinished) + "\n";
            str += String.Format(Strings.NumWins, theStats.localWon) + "\n";
            str += String.Format(Strings.NumLosses, theStats.localLost) + "\n";
            str += String.Format(Strings.NumResignations, theStats.localResigned) + "\n";
            str += String.Format(Strings.NumDraws, theStats.localDrawn) + "\n\n";

            mText = new TextBlock(this.textbox, font, buttonfont, str);
        }

        protected void DoResetStats(object sender, EventArgs e)
        {
            // Replaces the loaded counts with a newly constructed Stats, which is then saved for
            // the player and shown.
            theStats = new Stats();
            // Clearing stats also clears the boss flag unless the player's settings mark them
            // Unbeatable.
            if (!Pwned.SettingsFor(player).Unbeatable)
            {
                Pwned.IsBoss = false;
            }
            storage.SaveStats(player, theStats);
            BuildStats();
        }

        protected void ResetStats()
        {
            // Only the confirm handler runs DoResetStats; the second handler is empty, so
            // cancelling leaves the stats untouched.
            messagebox.Activate(player, Strings.ConfirmClearStats,
                            new EventHandler<EventArgs>(DoResetStats),
                            new EventHandler<EventArgs>(delegate(object a, EventArgs b) { }));
        }

        public override void Update(GameTime gameTime)
        {
            // While the confirmation box is up this returns early, so the Y check and base.Update
            // are both skipped.
            if (messagebox.Visible)
            {
                return;
            }

            // Only the local view clears; an opponent's stats are not this player's to clear.
            if (liveProperties == null && (IsNewButtonPress(Buttons.Y, player) || IsNewKeyPress(Keys.Y)))
            {
                ResetStats();
            }

            base.Update(gameTime);
        }
    }
}
