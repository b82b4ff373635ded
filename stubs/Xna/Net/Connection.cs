// Stand-in plumbing for XNA 3.1's Net (no XNA counterpart): one loopback TCP link between a client
// machine and the host. Messages are framed as [int32 length][byte type][payload], little-endian;
// a background thread reads them into the session's queue, which NetworkSession.Update drains.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Each side wraps its socket in a Connection. Send builds each frame whole and writes it under
    /// a lock, so concurrent senders never interleave frames, and StartReading's thread queues one
    /// Closed message before it closes the socket.
    /// </summary>
    enum Msg : byte { Closed, Hello, Welcome, Reject, Joined, Left, Ready, Props, State, Data, Removed, End }

    struct Incoming
    {
        public Connection From;
        public Msg Type;
        public byte[] Payload;
    }

    sealed class Connection
    {
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object writeLock = new object();
        internal NetworkGamer Gamer;

        internal Connection(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        internal static byte[] Pack(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
                write(w);
            return ms.ToArray();
        }

        internal void Send(Msg type, byte[] payload = null)
        {
            payload = payload ?? Array.Empty<byte>();
            byte[] frame = new byte[5 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 1 + payload.Length);
            frame[4] = (byte)type;
            payload.CopyTo(frame, 5);
            lock (writeLock)
            {
                try { stream.Write(frame, 0, frame.Length); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            }
        }

        /// <summary>
        /// A timeout of 0 waits without limit; a timeout, a closed link or a socket error gives
        /// false, with type Closed and a null payload.
        /// </summary>
        internal bool Read(out Msg type, out byte[] payload, int timeoutMs = 0)
        {
            type = Msg.Closed;
            payload = null;
            try
            {
                client.ReceiveTimeout = timeoutMs;
                byte[] head = new byte[4];
                stream.ReadExactly(head);
                byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
                stream.ReadExactly(body);
                type = (Msg)body[0];
                payload = body[1..];
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                return false;
            }
        }

        internal void StartReading(ConcurrentQueue<Incoming> queue)
        {
            Thread thread = new Thread(() =>
            {
                Msg type;
                byte[] payload;
                while (Read(out type, out payload))
                    queue.Enqueue(new Incoming { From = this, Type = type, Payload = payload });
                queue.Enqueue(new Incoming { From = this, Type = Msg.Closed });
                Close();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        // Sends what is queued, then FIN: the peer reads everything before it sees the link close.
        internal void Shutdown()
        {
            try { client.Client?.Shutdown(SocketShutdown.Send); }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        }

        internal void Close()
        {
            client.Close();
        }
    }
}
