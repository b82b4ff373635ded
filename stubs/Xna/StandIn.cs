// The stand-in's test hooks (not part of XNA 3.1). The stand-in for XNA 3.1 has no window and
// no pads: its screen is the list of strings that SpriteBatch.DrawString drew in a frame, and
// its input is a queue of text lines ("[N] Button [frames]", "wait N", "connect N",
// "disconnect N", "signin N [live]", "signout N", "accept N", or the text typed into the
// Guide's keyboard).
// Game.Run starts reading standard input into that queue on a background thread; nothing else
// reads standard input, so tests never touch it: they Feed lines and call Game.Tick(), whose
// first call initializes the game as Run would (device, Initialize, LoadContent).
// At the end of each frame whose strings differ from the last printed ones, they are written to
// standard output as one block headed by the frame number (unless Print is false).
// Idle tells that every fed line has been played.
// Reset() clears all stand-in state (input queue, pads, mouse, signed-in gamers and their event
// handlers, Guide, trial mode back to true, accepted invite, frame counter) so one process can
// boot fresh games.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public static class StandIn
    {
        static readonly object printLock = new object();
        static List<string> lastPrinted;
        static IList<string> lastFrame = new List<string>().AsReadOnly();
        static int frame;
        internal static List<string> drawing;

        public static bool Print { get; set; } = true;
        public static int Frame { get { return frame; } }
        public static IList<string> LastFrame { get { return lastFrame; } }
        public static bool Idle { get { return InputLines.Idle; } }

        public static void Feed(params string[] lines)
        {
            foreach (string l in lines) InputLines.Enqueue(l);
        }

        public static void Reset()
        {
            InputLines.Reset();
            Guide.Reset();
            SignedInGamer.Reset();
            Net.NetworkSession.Reset();
            frame = 0;
            lastPrinted = null;
            lastFrame = new List<string>().AsReadOnly();
        }

        internal static int BeginFrame() { return ++frame; }

        internal static void Record(string text)
        {
            if (drawing != null && text != null) drawing.Add(text);
        }

        internal static void EndFrame(int number, List<string> strings)
        {
            lastFrame = strings.AsReadOnly();
            if (!Print || (lastPrinted != null && lastPrinted.SequenceEqual(strings))) return;
            lastPrinted = strings;
            lock (printLock)
            {
                Console.Out.WriteLine("--- frame " + number + " ---");
                foreach (string s in strings) Console.Out.WriteLine(s);
                Console.Out.Flush();
            }
        }
    }
}
