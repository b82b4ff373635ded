// Stand-in for XNA 3.1's small Net types: the enums, event arguments, NetworkException, the 8 int?
// session properties and the sessions found by NetworkSession.BeginFind (read from session files
// on this machine instead of Xbox Live / System Link discovery).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// This stub has no Local or Ranked session type; XNA defines Local = 0 and Ranked = 3 beside
    /// these two.
    /// </summary>
    public enum NetworkSessionType { SystemLink = 1, PlayerMatch = 2 }

    public enum NetworkSessionState { Lobby = 1, Playing = 2, Ended = 3 }

    public enum NetworkSessionEndReason { ClientSignedOut = 0, HostEndedSession = 1, RemovedByHost = 2, Disconnected = 3 }

    /// <summary>
    /// This stub defines only ReliableInOrder; XNA also defines None, Reliable, InOrder and Chat.
    /// </summary>
    [Flags]
    public enum SendDataOptions { ReliableInOrder = 3 }

    public class NetworkException : Exception
    {
        internal NetworkException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason reason) { EndReason = reason; }
        public NetworkSessionEndReason EndReason { get; }
    }

    public class GameEndedEventArgs : EventArgs { internal GameEndedEventArgs() { } }

    public class HostChangedEventArgs : EventArgs { internal HostChangedEventArgs() { } }

    public class InviteAcceptedEventArgs : EventArgs { internal InviteAcceptedEventArgs() { } }

    public sealed class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];
        internal Action Changed;

        public NetworkSessionProperties() { }

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; Changed?.Invoke(); }
        }

        internal void Write(BinaryWriter w)
        {
            foreach (int? v in values) { w.Write(v.HasValue); w.Write(v ?? 0); }
        }

        internal void Read(BinaryReader r)
        {
            for (int i = 0; i < values.Length; i++) { bool has = r.ReadBoolean(); int v = r.ReadInt32(); values[i] = has ? v : null; }
        }

        internal void CopyFrom(NetworkSessionProperties other)
        {
            if (other != null) Array.Copy(other.values, values, values.Length);
        }

        internal string Text { get { return string.Join(",", values); } }

        internal static NetworkSessionProperties Parse(string text)
        {
            NetworkSessionProperties p = new NetworkSessionProperties();
            string[] parts = text.Split(',');
            for (int i = 0; i < p.values.Length && i < parts.Length; i++)
                p.values[i] = parts[i].Length == 0 ? null : int.Parse(parts[i]);
            return p;
        }
    }

    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(string hostGamertag, NetworkSessionProperties properties, NetworkSessionType type, int port, SignedInGamer gamer, int openPublicGamerSlots)
        {
            HostGamertag = hostGamertag;
            SessionProperties = properties;
            Type = type;
            Port = port;
            Gamer = gamer;
            OpenPublicGamerSlots = openPublicGamerSlots;
        }

        public string HostGamertag { get; }
        public NetworkSessionProperties SessionProperties { get; }
        internal NetworkSessionType Type { get; }
        internal int Port { get; }
        internal SignedInGamer Gamer { get; }
        internal int OpenPublicGamerSlots { get; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list) : base(list) { }

        public void Dispose() { }
    }
}
