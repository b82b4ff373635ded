using System;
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
        public readonly string SaveDir = Path.Combine(Path.GetTempPath(), "pwned-test-" + Guid.NewGuid().ToString("N"));
        public readonly global::Pwned.Pwned Game;

        public GameHarness()
        {
            Environment.SetEnvironmentVariable("XNA_SAVEDGAMES", SaveDir);
            StandIn.Reset();
            StandIn.Print = false;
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
            for (int i = 0; i < 30; i++)
            {
                Tick();
            }
        }

        void Tick()
        {
            Game.Tick();
            // The game loads its components on a worker thread; give it time as real frames would.
            Thread.Sleep(1);
        }

        /// <summary>Boots to the main menu: the splash, then Start on pad 1.</summary>
        public void ToMainMenu()
        {
            Play("wait 700", "Start", "wait 100");
        }

        public bool Shows(string text)
        {
            return StandIn.LastFrame.Any(s => s.Contains(text));
        }

        public string Screen { get { return string.Join("\n", StandIn.LastFrame); } }

        public void Dispose()
        {
            Game.Dispose();
            if (Directory.Exists(SaveDir))
            {
                Directory.Delete(SaveDir, true);
            }
        }
    }
}
