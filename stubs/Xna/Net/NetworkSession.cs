// Stand-in for XNA 3.1's NetworkSession: a small working replacement for Xbox Live / System Link
// between game processes on this machine. The host listens on 127.0.0.1 (port 0) and advertises
// itself with a session file in $XNA_SESSIONS (else <temp>/xna-sessions); Find reads those files,
// Join connects over TCP. The host owns the session: state, properties, ready flags, joins and
// leaves travel from it, and packets are relayed through it. Network I/O runs on background
// threads; everything it brings is applied, and every event raised, inside Update().
// Invites: Guide.ShowGameInvite leaves <port>.invite beside the session files for the session
// that the pad's gamer is in; the input line "accept N" raises InviteAccepted when an invite to
// a live session that pad N's gamer is not in waits, and JoinInvited joins it and deletes it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        readonly List<NetworkGamer> all = new List<NetworkGamer>();
        readonly List<NetworkGamer> remote = new List<NetworkGamer>();
        readonly List<LocalNetworkGamer> local = new List<LocalNetworkGamer>();
        readonly ConcurrentQueue<Incoming> incoming = new ConcurrentQueue<Incoming>();
        readonly Queue<Action> events = new Queue<Action>();
        static readonly List<NetworkSession> open = new List<NetworkSession>();
        static AvailableNetworkSession invited;
        int port;
        SignedInGamer owner;

        // Host side.
        readonly TcpListener listener;
        readonly List<Connection> links = new List<Connection>();
        readonly int maxGamers;
        int privateGamerSlots, nextId = 1;
        string file;
        EventHandler onExit;

        // Client side.
        readonly Connection hostLink;

        bool disposed;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        /// <summary>
        /// This stub never raises HostChanged, since it never moves the host role to another gamer;
        /// XNA raises it when host migration happens.
        /// </summary>
        public event EventHandler<HostChangedEventArgs> HostChanged;

        NetworkSession(NetworkSessionType type)
        {
            SessionType = type;
            SessionState = NetworkSessionState.Lobby;
            SessionProperties = new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>(all);
            RemoteGamers = new GamerCollection<NetworkGamer>(remote);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(local);
        }

        // Host: listen, advertise, accept.
        NetworkSession(NetworkSessionType type, SignedInGamer gamer, int maxGamers, int privateGamerSlots, NetworkSessionProperties properties)
            : this(type)
        {
            this.maxGamers = maxGamers;
            this.privateGamerSlots = privateGamerSlots;
            SessionProperties.CopyFrom(properties);
            SessionProperties.Changed = PropertiesChanged;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            owner = gamer;
            lock (open)
                open.Add(this);
            AddGamer(new LocalNetworkGamer(this, 0, gamer.Gamertag, true));
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            onExit = delegate { DeleteFile(); };
            AppDomain.CurrentDomain.ProcessExit += onExit;
            WriteFile();
        }

        // Client: built from the host's Welcome message.
        NetworkSession(NetworkSessionType type, Connection hostLink, BinaryReader welcome, SignedInGamer gamer)
            : this(type)
        {
            this.hostLink = hostLink;
            int myId = welcome.ReadInt32();
            SessionState = (NetworkSessionState)welcome.ReadInt32();
            SessionProperties.Read(welcome);
            int count = welcome.ReadInt32();
            for (int i = 0; i < count; i++)
                ReadGamer(welcome, myId, gamer.Gamertag);
        }

        public GamerCollection<NetworkGamer> AllGamers { get; }
        public GamerCollection<NetworkGamer> RemoteGamers { get; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; }
        public NetworkSessionType SessionType { get; }
        public NetworkSessionState SessionState { get; private set; }
        public NetworkSessionProperties SessionProperties { get; }
        /// <summary>
        /// This stub stores AllowHostMigration but never reads it, so the session ends for clients
        /// when the host leaves even when it is true; XNA migrates the host to another machine when
        /// it is set.
        /// </summary>
        public bool AllowHostMigration { get; set; }
        public bool IsHost { get { return listener != null; } }
        public bool IsEveryoneReady { get { return all.TrueForAll(g => g.Ready); } }

        public int PrivateGamerSlots
        {
            get { return privateGamerSlots; }
            set { privateGamerSlots = value; WriteFile(); }
        }

        #region Create, find, join

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // This stub takes only the first signed-in gamer and ignores the rest, so the session
            // always starts with one local gamer; XNA adds every gamer in localGamers to the
            // session.
            SignedInGamer gamer = localGamers.First();
            return Run(() => Net(() => new NetworkSession(sessionType, gamer, maxGamers, privateGamerSlots, sessionProperties)), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            SignedInGamer gamer = localGamers.First();
            return Run(() => Find(sessionType, gamer, searchProperties), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return End<AvailableNetworkSessionCollection>(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return Run(() => Net(() => Join(availableSession)), callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return End<NetworkSession>(result);
        }

        /// <summary>
        /// This stub ignores maxLocalGamers and always joins with the single invited gamer; XNA
        /// uses it to decide how many signed-in local gamers join.
        /// </summary>
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            AvailableNetworkSession available = invited;
            if (available == null)
                throw new NetworkException("No game invite has been accepted.");
            invited = null;
            File.Delete(InviteFile(available.Port));
            return Net(() => Join(available));
        }

        internal static void LeaveInvite(PlayerIndex player)
        {
            NetworkSession session;
            lock (open)
                session = open.Find(s => s.owner.PlayerIndex == player);
            if (session == null)
                return;
            Directory.CreateDirectory(SessionDirectory);
            File.WriteAllText(InviteFile(session.port), string.Empty);
        }

        internal static void AcceptInvite(PlayerIndex player)
        {
            SignedInGamer gamer = SignedInGamer.SignedInGamers[player];
            string dir = SessionDirectory;
            if (gamer == null || !Directory.Exists(dir))
                return;
            foreach (string path in Directory.GetFiles(dir, "*.invite"))
            {
                int port = int.Parse(Path.GetFileNameWithoutExtension(path));
                lock (open)
                    if (open.Exists(s => s.port == port && s.owner == gamer))
                        continue;
                AvailableNetworkSession session = Directory.GetFiles(dir, "*-" + port + ".session")
                    .Select(f => ReadSession(f, gamer)).FirstOrDefault(a => a != null);
                if (session == null)
                    continue;
                invited = session;
                InviteAccepted?.Invoke(null, new InviteAcceptedEventArgs());
                return;
            }
        }

        static string InviteFile(int port)
        {
            return Path.Combine(SessionDirectory, port + ".invite");
        }

        internal static void Reset()
        {
            InviteAccepted = null;
            invited = null;
        }

        static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object asyncState)
        {
            Task<T> task = Task.Factory.StartNew(state => work(), asyncState, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(t => callback(t), TaskScheduler.Default);
            return task;
        }

        static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }

        static T Net<T>(Func<T> work)
        {
            try { return work(); }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                throw new NetworkException(e.Message, e);
            }
        }

        static string SessionDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("XNA_SESSIONS");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "xna-sessions") : dir;
            }
        }

        static AvailableNetworkSessionCollection Find(NetworkSessionType type, SignedInGamer gamer, NetworkSessionProperties search)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            string dir = SessionDirectory;
            if (Directory.Exists(dir))
                foreach (string path in Directory.GetFiles(dir, "*.session"))
                {
                    AvailableNetworkSession s = ReadSession(path, gamer);
                    if (s == null || s.Type != type || s.OpenPublicGamerSlots <= 0)
                        continue;
                    if (search != null && Enumerable.Range(0, 8).Any(i => search[i] != null && search[i] != s.SessionProperties[i]))
                        continue;
                    found.Add(s);
                }
            return new AvailableNetworkSessionCollection(found);
        }

        // A session file of a host that is still running, or null.
        static AvailableNetworkSession ReadSession(string path, SignedInGamer gamer)
        {
            Dictionary<string, string> f;
            try
            {
                f = File.ReadAllLines(path).Where(l => l.Contains('='))
                    .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            }
            catch (IOException) { return null; } // removed meanwhile
            if (!Alive(int.Parse(f["pid"])))
                return null;
            return new AvailableNetworkSession(f["hostGamertag"], NetworkSessionProperties.Parse(f["properties"]),
                Enum.Parse<NetworkSessionType>(f["type"]), int.Parse(f["port"]), gamer, int.Parse(f["openPublicGamerSlots"]));
        }

        static bool Alive(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid))
                    return !p.HasExited;
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                return false;
            }
        }

        static NetworkSession Join(AvailableNetworkSession available)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            try { client.Connect(IPAddress.Loopback, available.Port); }
            catch (SocketException e) { throw new NetworkException("The session is no longer available.", e); }
            Connection link = new Connection(client);
            link.Send(Msg.Hello, Connection.Pack(w => w.Write(available.Gamer.Gamertag)));
            Msg type;
            byte[] payload;
            if (!link.Read(out type, out payload, 10000) || type != Msg.Welcome)
            {
                link.Close();
                throw new NetworkException(type == Msg.Reject ? new BinaryReader(new MemoryStream(payload)).ReadString() : "The session is no longer available.");
            }
            NetworkSession session = new NetworkSession(available.Type, link, new BinaryReader(new MemoryStream(payload)), available.Gamer);
            session.port = available.Port;
            session.owner = available.Gamer;
            lock (open)
                open.Add(session);
            link.StartReading(session.incoming);
            return session;
        }

        #endregion

        #region Game thread

        public void Update()
        {
            Incoming m;
            while (incoming.TryDequeue(out m))
            {
                if (IsHost)
                    HostHandle(m);
                else
                    ClientHandle(m);
            }
            for (int n = events.Count; n > 0; n--)
                events.Dequeue()();
        }

        public void StartGame()
        {
            if (IsHost && SessionState == NetworkSessionState.Lobby)
                SetState(NetworkSessionState.Playing);
        }

        public void EndGame()
        {
            if (IsHost && SessionState == NetworkSessionState.Playing)
                SetState(NetworkSessionState.Lobby);
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            SessionState = NetworkSessionState.Ended;
            lock (open)
                open.Remove(this);
            if (IsHost)
            {
                listener.Stop();
                lock (links)
                    foreach (Connection link in links)
                    {
                        link.Send(Msg.End);
                        link.Shutdown();
                        link.Close();
                    }
                DeleteFile();
                AppDomain.CurrentDomain.ProcessExit -= onExit;
            }
            else
                hostLink.Close();
        }

        internal void SendData(LocalNetworkGamer sender, byte[] data)
        {
            Deliver(sender, data); // loopback, as XNA does
            if (IsHost)
                Broadcast(Msg.Data, Connection.Pack(w => { w.Write(sender.Id); w.Write(data); }), null);
            else
                hostLink.Send(Msg.Data, data);
        }

        internal void SendReady(LocalNetworkGamer gamer)
        {
            if (IsHost)
                Broadcast(Msg.Ready, Connection.Pack(w => { w.Write(gamer.Id); w.Write(gamer.Ready); }), null);
            else
                hostLink.Send(Msg.Ready, Connection.Pack(w => { w.Write(gamer.Id); w.Write(gamer.Ready); }));
        }

        // The host drops a client machine: it is told RemovedByHost, and leaves here at the next Update.
        internal void Remove(NetworkMachine machine)
        {
            if (!IsHost || machine.Link == null)
                return;
            machine.Link.Send(Msg.Removed);
            machine.Link.Shutdown();
            incoming.Enqueue(new Incoming { From = machine.Link, Type = Msg.Closed });
        }

        void PropertiesChanged()
        {
            Broadcast(Msg.Props, Connection.Pack(SessionProperties.Write), null);
            WriteFile();
        }

        void SetState(NetworkSessionState state)
        {
            NetworkSessionState old = SessionState;
            SessionState = state;
            if (IsHost)
                Broadcast(Msg.State, Connection.Pack(w => w.Write((int)state)), null);
            if (old == NetworkSessionState.Playing && state == NetworkSessionState.Lobby)
            {
                foreach (NetworkGamer g in all)
                    g.Ready = false;
                Raise(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
            }
        }

        void Raise(Action e)
        {
            events.Enqueue(e);
        }

        void AddGamer(NetworkGamer gamer)
        {
            all.Add(gamer);
            if (gamer is LocalNetworkGamer)
                local.Add((LocalNetworkGamer)gamer);
            else
                remote.Add(gamer);
            Raise(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }

        void RemoveGamer(NetworkGamer gamer)
        {
            all.Remove(gamer);
            remote.Remove(gamer);
            Raise(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer)));
        }

        void Deliver(NetworkGamer sender, byte[] data)
        {
            foreach (LocalNetworkGamer g in local)
                g.Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, data));
        }

        void End(NetworkSessionEndReason reason)
        {
            if (SessionState == NetworkSessionState.Ended)
                return;
            SessionState = NetworkSessionState.Ended;
            Raise(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(reason)));
        }

        NetworkGamer Gamer(int id)
        {
            return all.Find(g => g.Id == id);
        }

        static void WriteGamer(BinaryWriter w, NetworkGamer g)
        {
            w.Write(g.Id);
            w.Write(g.Gamertag);
            w.Write(g.IsHost);
            w.Write(g.Ready);
        }

        void ReadGamer(BinaryReader r, int myId, string myGamertag)
        {
            int id = r.ReadInt32();
            string tag = r.ReadString();
            bool isHost = r.ReadBoolean();
            NetworkGamer g = id == myId ? new LocalNetworkGamer(this, id, myGamertag, isHost) : new NetworkGamer(this, id, tag, isHost, null);
            g.Ready = r.ReadBoolean();
            AddGamer(g);
        }

        #endregion

        #region Host

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                Connection link = new Connection(client);
                lock (links)
                {
                    if (disposed) { link.Close(); return; }
                    links.Add(link);
                }
                link.StartReading(incoming);
            }
        }

        void Broadcast(Msg type, byte[] payload, Connection except)
        {
            if (!IsHost)
                return;
            foreach (NetworkGamer g in remote)
                if (g.Machine.Link != except)
                    g.Machine.Link.Send(type, payload);
        }

        void HostHandle(Incoming m)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m.Payload ?? Array.Empty<byte>()));
            NetworkGamer from = m.From.Gamer;
            switch (m.Type)
            {
                case Msg.Hello:
                    string tag = r.ReadString();
                    if (SessionState == NetworkSessionState.Ended || all.Count >= maxGamers)
                    {
                        m.From.Send(Msg.Reject, Connection.Pack(w => w.Write("The session is full.")));
                        m.From.Shutdown();
                        break;
                    }
                    NetworkGamer joiner = new NetworkGamer(this, nextId++, tag, false, m.From);
                    m.From.Gamer = joiner;
                    m.From.Send(Msg.Welcome, Connection.Pack(w =>
                    {
                        w.Write(joiner.Id);
                        w.Write((int)SessionState);
                        SessionProperties.Write(w);
                        w.Write(all.Count + 1);
                        foreach (NetworkGamer g in all)
                            WriteGamer(w, g);
                        WriteGamer(w, joiner);
                    }));
                    Broadcast(Msg.Joined, Connection.Pack(w => WriteGamer(w, joiner)), m.From);
                    AddGamer(joiner);
                    WriteFile();
                    break;
                case Msg.Ready:
                    if (from == null)
                        break;
                    r.ReadInt32();
                    from.Ready = r.ReadBoolean();
                    Broadcast(Msg.Ready, Connection.Pack(w => { w.Write(from.Id); w.Write(from.Ready); }), m.From);
                    break;
                case Msg.Data:
                    if (from == null)
                        break;
                    Deliver(from, m.Payload);
                    Broadcast(Msg.Data, Connection.Pack(w => { w.Write(from.Id); w.Write(m.Payload); }), m.From);
                    break;
                case Msg.Closed:
                    m.From.Gamer = null;
                    if (from == null || !all.Contains(from))
                        break;
                    RemoveGamer(from);
                    Broadcast(Msg.Left, Connection.Pack(w => w.Write(from.Id)), null);
                    WriteFile();
                    break;
            }
        }

        void WriteFile()
        {
            if (!IsHost || disposed)
                return;
            string dir = SessionDirectory;
            if (file == null)
                file = Path.Combine(dir, Environment.ProcessId + "-" + port + ".session");
            Directory.CreateDirectory(dir);
            string tmp = file + ".tmp";
            File.WriteAllLines(tmp, new[]
            {
                "pid=" + Environment.ProcessId,
                "port=" + port,
                "hostGamertag=" + local[0].Gamertag,
                "type=" + SessionType,
                "openPublicGamerSlots=" + Math.Max(0, maxGamers - privateGamerSlots - all.Count),
                "properties=" + SessionProperties.Text,
            });
            File.Move(tmp, file, true);
        }

        void DeleteFile()
        {
            if (file != null)
                File.Delete(file);
            File.Delete(InviteFile(port));
        }

        #endregion

        #region Client

        void ClientHandle(Incoming m)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m.Payload ?? Array.Empty<byte>()));
            NetworkGamer g;
            switch (m.Type)
            {
                case Msg.Joined:
                    ReadGamer(r, -1, null);
                    break;
                case Msg.Left:
                    g = Gamer(r.ReadInt32());
                    if (g != null)
                        RemoveGamer(g);
                    break;
                case Msg.Ready:
                    g = Gamer(r.ReadInt32());
                    if (g != null)
                        g.Ready = r.ReadBoolean();
                    break;
                case Msg.Props:
                    SessionProperties.Read(r);
                    break;
                case Msg.State:
                    SetState((NetworkSessionState)r.ReadInt32());
                    break;
                case Msg.Data:
                    g = Gamer(r.ReadInt32());
                    if (g != null)
                        Deliver(g, m.Payload[4..]);
                    break;
                case Msg.Removed:
                    End(NetworkSessionEndReason.RemovedByHost);
                    break;
                case Msg.End:
                case Msg.Closed:
                    End(NetworkSessionEndReason.HostEndedSession);
                    break;
            }
        }

        #endregion
    }
}
