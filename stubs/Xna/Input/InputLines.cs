// Stand-in for XNA 3.1's controllers: plays text lines, one command a line, at the start of
// each game step. "[N] Button [frames]" holds Button on pad N (1-4, default 1) for `frames`
// frames (default 1) and then releases it for one frame; "wait N" plays nothing for N frames;
// "connect N"/"disconnect N" plug pad N in or out; "signin N"/"signout N" sign a profile in or
// out on pad N ("signin N live": a profile on Live); "accept N" accepts, for pad N's profile,
// a game invite that another game left (see NetworkSession). While the Guide's keyboard waits,
// the next line is the typed text. Lines come from StandIn.Feed, or from standard input once
// Game.Run has started its reader thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Microsoft.Xna.Framework.Input
{
    internal static class InputLines
    {
        static readonly ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        static Thread reader;
        static volatile bool inputEnded;
        internal static bool[] connected = { true, false, false, false };
        internal static Buttons[] held = new Buttons[4];
        internal static int lastPad;
        static int holdPad, holdLeft, waitLeft;
        static Buttons holdButton;
        static bool releasePending;

        internal static void Enqueue(string line) { queue.Enqueue(line.TrimEnd('\r', '\n')); }

        internal static void StartStandardInput()
        {
            if (reader != null) return;
            reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) Enqueue(line);
                inputEnded = true;
            });
            reader.IsBackground = true;
            reader.Start();
        }

        // Every line queued so far has been played.
        internal static bool Idle
        {
            get { return queue.IsEmpty && holdLeft == 0 && !releasePending && waitLeft == 0; }
        }

        // Standard input has ended and every line from it has been played.
        internal static bool Finished
        {
            get { return inputEnded && Idle; }
        }

        internal static void Reset()
        {
            string s;
            while (queue.TryDequeue(out s)) { }
            connected = new[] { true, false, false, false };
            held = new Buttons[4];
            lastPad = holdPad = holdLeft = waitLeft = 0;
            releasePending = false;
            Mouse.Reset();
        }

        internal static void PlayFrame()
        {
            Guide.RunPending();
            while (true)
            {
                if (holdLeft > 0) { holdLeft--; held[holdPad] = holdButton; return; }
                if (releasePending) { releasePending = false; held[holdPad] = 0; return; }
                if (waitLeft > 0) { waitLeft--; return; }
                string line;
                if (!queue.TryDequeue(out line)) return;
                if (Guide.KeyboardWaiting) Guide.FinishKeyboard(line);
                else Execute(line);
            }
        }

        static void Execute(string line)
        {
            string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0) return;
            int n;
            string cmd = t[0].ToLowerInvariant();
            bool live = t.Length == 3 && cmd == "signin" && t[2] == "live";
            if ((t.Length == 2 || live) && int.TryParse(t[1], out n))
            {
                if (cmd == "wait") { waitLeft = Math.Max(0, n); return; }
                if (n >= 1 && n <= 4)
                {
                    switch (cmd)
                    {
                        case "connect": connected[n - 1] = true; return;
                        case "disconnect": connected[n - 1] = false; return;
                        case "signin": SignedInGamer.SignIn((PlayerIndex)(n - 1), live); return;
                        case "signout": SignedInGamer.SignOut((PlayerIndex)(n - 1)); return;
                        case "accept": NetworkSession.AcceptInvite((PlayerIndex)(n - 1)); return;
                    }
                }
            }
            int pad = 1, i = 0, frames = 1;
            if (int.TryParse(t[0], out n)) { pad = n; i = 1; }
            Buttons b;
            if (pad >= 1 && pad <= 4 && i < t.Length && char.IsLetter(t[i][0])
                && Enum.TryParse(t[i], true, out b)
                && (i + 1 == t.Length || (i + 2 == t.Length && int.TryParse(t[i + 1], out frames) && frames > 0)))
            {
                lastPad = holdPad = pad - 1;
                holdButton = b;
                holdLeft = frames;
                releasePending = true;
                return;
            }
            Console.Error.WriteLine("stand-in: input line not understood: " + line);
        }
    }
}
