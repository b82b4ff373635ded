/*
 * Watches all four gamepads for a fixed button sequence and, when a pad completes it, calls that
 * pad's handler, which by default toggles the camera animation. Each pad index owns its sequence,
 * its progress, an enabled flag and last frame's state, so players progress independently. A
 * button counts only on the frame it goes from up to down against prevState, so Update must run
 * every frame. The constructor and Update take the same lock on codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pwned
{
    class CheatCodeSequence
    {
        public EventHandler<EventArgs> handler;
        public List<Buttons> sequence = new List<Buttons>();
    }

    class CheatCodeComponent : GameComponent
    {
        /// <summary>
        /// All four arrays are indexed by PlayerIndex cast to int, 0 to 3.
        /// </summary>
        CheatCodeSequence[] codes = new CheatCodeSequence[4];
        bool[] enabled = new bool[4];
        int[] pos = new int[4];
        GamePadState[] prevState = new GamePadState[4];

        public CheatCodeComponent(Game game)
            : base(game)
        {
            this.Enabled = true;
            lock (codes)
            {
                // These placeholder sequences are replaced at once by SetupCheatCodesForAll, which
                // also enables every pad.
                for (int i = 0; i < 4; i++)
                {
                    enabled[i] = false;
                    pos[i] = 0;
                    codes[i] = new CheatCodeSequence();
                }
                SetupCheatCodesForAll();
            }
        }

        private CheatCodeSequence DefaultCheatCode()
        {
            var r = new CheatCodeSequence();
            r.sequence.Add(Buttons.DPadUp);
            r.sequence.Add(Buttons.DPadUp);
            r.sequence.Add(Buttons.DPadDown);
            r.sequence.Add(Buttons.DPadDown);
            r.sequence.Add(Buttons.DPadLeft);
            r.sequence.Add(Buttons.DPadRight);
            r.sequence.Add(Buttons.DPadLeft);
            r.sequence.Add(Buttons.DPadRight);
            r.sequence.Add(Buttons.B);
            r.sequence.Add(Buttons.A);
            r.sequence.Add(Buttons.Back);
            r.sequence.Add(Buttons.Start);
            r.handler = DefaultEvent;
            return r;
        }

        private void DefaultEvent(object sender, EventArgs e)
        {
            // The camera service is looked up when the sequence completes, so it must be
            // registered by then.
            IPwnedCamera cam = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            cam.ToggleAnimation();
        }

        public override void Update(GameTime gameTime)
        {
            lock (codes)
            {
                for (int i = 0; i < 4; i++)
                {
                    GamePadState s = GamePad.GetState((PlayerIndex)i);
                    if (enabled[i])
                    {
                        // pos[i] is the index of the next expected button; it stays below Count
                        // because it resets to 0 as soon as it reaches Count.
                        Buttons b = codes[i].sequence[pos[i]];
                        if (s.IsButtonDown(b) && prevState[i].IsButtonUp(b))
                        {
                            pos[i]++;
                            if (pos[i] == codes[i].sequence.Count)
                            {
                                codes[i].handler(new object(), new EventArgs());
                                pos[i] = 0;
                            }
                        }
                        else
                        {
                            //check for mistake
                            for (int j = 0; j < codes[i].sequence.Count; j++)
                            {
                                // A fresh press of any other button from the sequence sends
                                // progress back to 0, and that press does not count as a new first
                                // step; buttons outside the sequence are ignored. Example: after
                                // Up, Up (pos 2) the code expects Down, so pressing Left resets to
                                // 0 while pressing X leaves pos at 2.
                                if (codes[i].sequence[j] != b)
                                {
                                    if (s.IsButtonDown(codes[i].sequence[j]) && prevState[i].IsButtonUp(codes[i].sequence[j]))
                                    {
                                        pos[i] = 0;
                                    }
                                }
                            }
                        }
                    }
                    // Stored even for disabled pads, so the edge test has the right previous state
                    // once a pad is enabled.
                    prevState[i] = s;
                }
            }
        }

        private void SetupCheatCodesForAll()
        {
            for (int i = 0; i < 4; i++)
            {
                SetupCheatCodesFor((PlayerIndex)i);
            }
        }

        private void SetupCheatCodesFor(PlayerIndex player)
        {
            int index = (int)player;
            codes[index] = DefaultCheatCode();
            enabled[index] = true;
        }
    }
}
