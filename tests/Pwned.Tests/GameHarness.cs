using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pwned.Tests
{
    /// <summary>
    /// Boots the whole game on the XNA stand-in, with its own storage folder, and plays input
    /// lines into it through Tick().
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly string SaveDir;
        public readonly global::Pwned.Pwned Game;
        readonly bool ownsSaveDir;

        /// <summary>A game on a new storage folder, or on the given one (kept afterwards).</summary>
        public GameHarness(string saveDir = null)
        {
            ownsSaveDir = saveDir == null;
            SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "pwned-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_SAVEDGAMES", SaveDir);
            Environment.SetEnvironmentVariable("XNA_SESSIONS", Path.Combine(SaveDir, "sessions"));
            StandIn.Reset();
            StandIn.Print = false;
            // The game's statics start fresh in a new process.
            global::Pwned.Pwned.Animating = global::Pwned.Pwned.IsBoss = global::Pwned.Pwned.Unbeatable = global::Pwned.Pwned.StartedBySignin = false;
            global::Pwned.Pwned.MainController = -1;
            Game = new global::Pwned.Pwned();
        }

        /// <summary>Plays the lines, then lets the game run some frames more.</summary>
        public void Play(params string[] lines)
        {
            StandIn.Feed(lines);
            do
            {
                Tick();
            } while (!StandIn.Idle);
            for (int i = 0; i < 10; i++)
            {
                Tick();
            }
        }

        /// <summary>Feeds the lines and runs only the given frames, e.g. to read the screen while
        /// a button is held.</summary>
        public void PlayFor(int frames, params string[] lines)
        {
            StandIn.Feed(lines);
            for (int i = 0; i < frames; i++)
            {
                Tick();
            }
        }

        /// <summary>Runs after every frame, e.g. a network peer's Update.</summary>
        public Action EachFrame;

        void Tick()
        {
            Game.Tick();
            EachFrame?.Invoke();
            // The game loads its components on a worker thread; give it time as real frames would.
            Thread.Sleep(1);
        }

        /// <summary>Boots to the main menu: the splash, then Start on pad 1.</summary>
        public void ToMainMenu()
        {
            Play("wait 700", "Start", "wait 100");
        }

        public IPwnedBoard Board { get { return (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard)); } }

        public global::Pwned.Chess.Game Chess { get { return GameLibrary.ChessGame; } }

        /// <summary>Plays a move such as "e2e4" with pad N's cursor: D-pad to the piece, A, D-pad
        /// to the target, A held.</summary>
        public void Move(int pad, string move)
        {
            CursorTo(pad, move.Substring(0, 2));
            Play(pad + " A", "wait 10");
            CursorTo(pad, move.Substring(2, 2));
            Play(pad + " A 10", "wait 150");
        }

        /// <summary>Steps the cursor with the D-pad; which way each direction goes depends on the
        /// camera, so it is learnt from the steps taken.</summary>
        public void CursorTo(int pad, string square)
        {
            int target = (int)Enum.Parse<global::Pwned.Chess.RowColType>(square, true);
            Dictionary<string, int[]> step = new Dictionary<string, int[]>();
            HashSet<string> stuck = new HashSet<string>();
            Func<int, int, int, int> distance = (r, c, t) => Math.Abs(t / 8 - r) + Math.Abs(t % 8 - c);
            for (int n = 0; n < 40 && Board.MouseOverSquare != target; n++)
            {
                int cur = Board.MouseOverSquare;
                string button = step.Keys.FirstOrDefault(b => distance(cur / 8 + step[b][0], cur % 8 + step[b][1], target) < distance(cur / 8, cur % 8, target))
                    ?? new[] { "DPadUp", "DPadDown", "DPadLeft", "DPadRight" }.FirstOrDefault(b => !step.ContainsKey(b) && !stuck.Contains(b));
                if (button == null)
                {
                    break;
                }
                Play(pad + " " + button, "wait 5");
                int now = Board.MouseOverSquare;
                if (now == cur)
                {
                    // At the edge of the board: try this way again after the cursor has moved.
                    step.Remove(button);
                    stuck.Add(button);
                    continue;
                }
                stuck.Clear();
                step[button] = new[] { now / 8 - cur / 8, now % 8 - cur % 8 };
            }
            Assert.Equal(target, Board.MouseOverSquare);
        }

        /// <summary>Play → Local 2 Player Game; pad 2 takes Black, pad 1 starts.</summary>
        public void StartLocalGame()
        {
            Play("connect 2");
            ToMainMenu();
            Play("A", "wait 60", "DPadDown", "wait 10", "A", "wait 60", "2 DPadRight", "wait 10", "A", "wait 200");
        }

        /// <summary>Plays moves, pad 1 and pad 2 in turn from the side to move.</summary>
        public void Moves(string moves)
        {
            foreach (string m in moves.Split(' '))
            {
                Move(Chess.GameBoard.State.WhosTurn == global::Pwned.Chess.PlayerColor.White ? 1 : 2, m);
            }
        }

        /// <summary>Main menu, Save Board, New Saved Game, then the name typed at the keyboard.</summary>
        public void SaveBoard(string name)
        {
            Play("B", "wait 60", "A", "wait 60", "A");
            Play(name, "wait 60");
        }

        public bool Shows(string text)
        {
            return StandIn.LastFrame.Any(s => s.Contains(text));
        }

        public string Screen { get { return string.Join("\n", StandIn.LastFrame); } }

        public IPwnedNetwork Network { get { return (IPwnedNetwork)Game.Services.GetService(typeof(IPwnedNetwork)); } }

        public string PlayerFile(string name)
        {
            return Path.Combine(SaveDir, "Pwned", "Player1", name);
        }

        public void Dispose()
        {
            // The process goes on after the game, so its network session is ended here.
            Network.Network?.Dispose();
            Game.Dispose();
            if (ownsSaveDir && Directory.Exists(SaveDir))
            {
                Directory.Delete(SaveDir, true);
            }
        }
    }
}
