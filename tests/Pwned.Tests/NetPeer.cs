using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Pwned.Tests
{
    /// <summary>
    /// The other machine of a network game, driven by the test over the stand-in's sessions:
    /// it hosts or joins, and sends and reads the game's packets.
    /// </summary>
    public sealed class NetPeer : IDisposable
    {
        public NetworkSession Session;
        public readonly List<string> Received = new List<string>();
        public NetworkSessionEndReason? Ended;
        readonly PacketWriter writer = new PacketWriter();
        readonly PacketReader reader = new PacketReader();
        readonly GameHarness game;

        NetPeer(GameHarness game, NetworkSession session)
        {
            this.game = game;
            Session = session;
            Session.SessionEnded += (o, e) => Ended = e.EndReason;
            game.EachFrame = Update;
        }

        /// <summary>Signs Player2 in on pad 2 as the peer's gamer.</summary>
        static SignedInGamer Gamer(GameHarness game)
        {
            game.Play("signin 2");
            return SignedInGamer.SignedInGamers[PlayerIndex.Two];
        }

        static T Wait<T>(GameHarness game, IAsyncResult ar, Func<IAsyncResult, T> end)
        {
            for (int i = 0; i < 5000 && !ar.IsCompleted; i++)
            {
                game.PlayFor(1);
            }
            return end(ar);
        }

        public static NetPeer Host(GameHarness game, NetworkSessionType type = NetworkSessionType.SystemLink)
        {
            NetworkSessionProperties props = new NetworkSessionProperties();
            for (int i = 0; i < 8; i++)
            {
                props[i] = 0;
            }
            IAsyncResult ar = NetworkSession.BeginCreate(type, new[] { Gamer(game) }, 2, 0, props, null, null);
            NetPeer peer = new NetPeer(game, Wait(game, ar, NetworkSession.EndCreate));
            peer.Session.LocalGamers[0].IsReady = true;
            return peer;
        }

        public static NetPeer Join(GameHarness game, NetworkSessionType type = NetworkSessionType.SystemLink)
        {
            SignedInGamer g = Gamer(game);
            AvailableNetworkSessionCollection found;
            // The game's host comes up on another thread: look until it is there.
            for (int i = 0; (found = Wait(game, NetworkSession.BeginFind(type, new[] { g }, null, null, null), NetworkSession.EndFind)).Count == 0 && i < 100; i++)
            {
                game.PlayFor(10);
            }
            NetPeer peer = new NetPeer(game, Wait(game, NetworkSession.BeginJoin(found[0], null, null), NetworkSession.EndJoin));
            peer.Session.LocalGamers[0].IsReady = true;
            return peer;
        }

        /// <summary>Plays the line (e.g. "accept 1") while this host answers on another thread,
        /// since the game's JoinInvited waits for the answer inside its frame.</summary>
        public void AnswerJoinDuring(string line)
        {
            game.EachFrame = null;
            Task answer = Task.Run(() => SpinWait.SpinUntil(() =>
            {
                Session.Update();
                return Session.AllGamers.Count > 1;
            }, 20000));
            game.Play(line);
            answer.Wait();
            game.EachFrame = Update;
        }

        void Update()
        {
            Session.Update();
            while (Session.LocalGamers.Count > 0 && Session.LocalGamers[0].IsDataAvailable)
            {
                NetworkGamer sender;
                Session.LocalGamers[0].ReceiveData(reader, out sender);
                if (!sender.IsLocal)
                {
                    string tag = reader.ReadString();
                    Received.Add(tag == "updatecamera" ? tag + " " + reader.ReadInt32() : tag);
                }
            }
        }

        public void Send(string tag, params int[] values)
        {
            writer.Write(tag);
            foreach (int v in values)
            {
                writer.Write(v);
            }
            Session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            game.Play("wait 30");
        }

        /// <summary>Moves as the game sends a move: the cursor, the source click, the cursor, then
        /// the target.</summary>
        public void Move(global::Pwned.Chess.RowColType from, global::Pwned.Chess.RowColType to)
        {
            Send("update", (int)from);
            Send("sourceclick", (int)from);
            Send("update", (int)to);
            Send("destclick", (int)to, (int)from);
            game.Play("wait 150");
        }

        public void Dispose()
        {
            if (game.EachFrame == Update)
            {
                game.EachFrame = null;
                Session.Dispose();
            }
        }
    }
}
