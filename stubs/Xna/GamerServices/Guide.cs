// Stand-in for XNA 3.1's Guide. The marketplace answers unpaid: IsTrialMode is SimulateTrialMode,
// true unless a test sets it false, and ShowMarketplace buys nothing. ShowGameInvite leaves an
// invite to the session that the pad's gamer is in (see NetworkSession).
// ShowSignIn signs in a profile on the pad that pressed a button last. The storage selector
// answers with that pad's device. Both finish at the start of the next game step, on the game
// thread (so a caller busy-waiting with Game.Tick sees them complete). The keyboard waits for
// the next input line: it is the typed text, an empty line keeps the default, "cancel"
// cancels; IsVisible is true only while it waits.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static readonly object sync = new object();
        static List<Action> pending = new List<Action>();
        static GuideResult keyboard;
        static string keyboardDefault;

        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return keyboard != null; } }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Net.NetworkSession.LeaveInvite(player);
        }
        public static void ShowMarketplace(PlayerIndex player) { }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            PlayerIndex pad = (PlayerIndex)InputLines.lastPad;
            Post(() => SignedInGamer.SignIn(pad));
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            lock (sync)
            {
                if (keyboard != null) throw new InvalidOperationException("The Guide is already visible.");
                keyboardDefault = defaultText;
                return keyboard = new GuideResult(callback, state);
            }
        }

        public static string EndShowKeyboardInput(IAsyncResult result) { return (string)((GuideResult)result).Value; }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, int sizeInBytes, int directoryCount,
            AsyncCallback callback, object state)
        {
            GuideResult r = new GuideResult(callback, state);
            Post(() => r.Complete(new StorageDevice(player)));
            return r;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) { return (StorageDevice)((GuideResult)result).Value; }

        static void Post(Action a)
        {
            lock (sync) pending.Add(a);
        }

        internal static void RunPending()
        {
            List<Action> now;
            lock (sync)
            {
                if (pending.Count == 0) return;
                now = pending;
                pending = new List<Action>();
            }
            foreach (Action a in now) a();
        }

        internal static bool KeyboardWaiting { get { return keyboard != null; } }

        internal static void FinishKeyboard(string line)
        {
            GuideResult r;
            lock (sync)
            {
                r = keyboard;
                keyboard = null;
            }
            r.Complete(line.Trim() == "cancel" ? null : line.Length == 0 ? keyboardDefault : line);
        }

        internal static void Reset()
        {
            lock (sync)
            {
                pending.Clear();
                keyboard = null;
            }
            SimulateTrialMode = true;
        }
    }

    internal sealed class GuideResult : IAsyncResult
    {
        readonly AsyncCallback callback;
        readonly ManualResetEvent done = new ManualResetEvent(false);
        volatile bool completed;

        internal GuideResult(AsyncCallback callback, object state) { this.callback = callback; AsyncState = state; }
        internal object Value { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return completed; } }

        internal void Complete(object value)
        {
            Value = value;
            completed = true;
            done.Set();
            if (callback != null) callback(this);
        }
    }
}
