// Stand-in for XNA 3.1's NetworkGamer, LocalNetworkGamer and NetworkMachine: one gamer per machine
// (game process); packets and ready flags travel over the session's loopback TCP links.
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal readonly NetworkSession Session;
        internal readonly int Id;
        internal bool Ready;

        internal NetworkGamer(NetworkSession session, int id, string gamertag, bool isHost, Connection link)
        {
            Session = session;
            Id = id;
            Gamertag = gamertag;
            IsHost = isHost;
            Machine = new NetworkMachine(session, link);
        }

        public bool IsLocal { get { return this is LocalNetworkGamer; } }
        public bool IsHost { get; }
        public NetworkMachine Machine { get; }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        internal readonly Queue<KeyValuePair<NetworkGamer, byte[]>> Inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, int id, string gamertag, bool isHost)
            : base(session, id, gamertag, isHost, null) { }

        public bool IsReady
        {
            get { return Ready; }
            set { Ready = value; Session.SendReady(this); }
        }

        public bool IsDataAvailable { get { return Inbox.Count > 0; } }

        /// <summary>
        /// This stub ignores options and always sends over TCP, reliable and in order, whereas XNA
        /// honors the chosen option, for example sending unreliably when ReliableInOrder is not
        /// given.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.SendData(this, data.TakeData());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            sender = null;
            if (Inbox.Count == 0)
                return 0;
            KeyValuePair<NetworkGamer, byte[]> packet = Inbox.Dequeue();
            sender = packet.Key;
            data.SetData(packet.Value);
            return packet.Value.Length;
        }
    }

    public sealed class NetworkMachine
    {
        readonly NetworkSession session;
        internal readonly Connection Link;

        internal NetworkMachine(NetworkSession session, Connection link)
        {
            this.session = session;
            Link = link;
        }

        public void RemoveFromSession()
        {
            session.Remove(this);
        }
    }
}
