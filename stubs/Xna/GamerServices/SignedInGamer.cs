// Stand-in for XNA 3.1's signed-in profiles. No profile is signed in at start; the input lines
// "signin N"/"signout N" and Guide.ShowSignIn sign local profiles Player1..Player4 in and out
// (raising SignedIn/SignedOut). They are not guests, not signed in to Live, and have neither
// online nor purchase privileges; "signin N live" signs in one that is on Live, with both
// privileges. Presence is inert; GamerServicesComponent does nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Only these ten modes exist in this stub; XNA's enum has many more.
    /// </summary>
    public enum GamerPresenceMode
    {
        AtMenu, BattlingBoss, ConfiguringSettings, GameOver, LookingForGames, OnlineVersus,
        ScoreIsTied, WaitingForPlayers, WatchingCredits, WonTheGame
    }

    public sealed class GamerPresence
    {
        internal GamerPresence() { }
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public sealed class GamerPrivileges
    {
        readonly bool live;
        internal GamerPrivileges(bool live) { this.live = live; }
        public bool AllowOnlineSessions { get { return live; } }
        public bool AllowPurchaseContent { get { return live; } }
    }

    public class GamerPrivilegeException : Exception { }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public sealed class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal readonly List<SignedInGamer> list;
        internal SignedInGamerCollection(List<SignedInGamer> list) : base(list) { this.list = list; }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return list.Find(g => g.PlayerIndex == index); }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal static readonly SignedInGamerCollection all = new SignedInGamerCollection(new List<SignedInGamer>());

        SignedInGamer(PlayerIndex index, bool live)
        {
            PlayerIndex = index;
            Gamertag = "Player" + ((int)index + 1);
            IsSignedInToLive = live;
            Privileges = new GamerPrivileges(live);
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get { return false; } }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }
        public GamerPresence Presence { get; private set; }
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal static void SignIn(PlayerIndex index, bool live = false)
        {
            if (all[index] != null) return;
            SignedInGamer g = new SignedInGamer(index, live);
            all.list.Add(g);
            all.list.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(g));
        }

        internal static void SignOut(PlayerIndex index)
        {
            SignedInGamer g = all[index];
            if (g == null) return;
            all.list.Remove(g);
            if (SignedOut != null) SignedOut(null, new SignedOutEventArgs(g));
        }

        internal static void Reset()
        {
            all.list.Clear();
            SignedIn = null;
            SignedOut = null;
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
