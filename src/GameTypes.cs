/*
 * Plain data holders intended for XML serialization: per-mode counters for games started,
 * finished, won, drawn, resigned and lost, plus a boss win count and a list of saved game names
 * keyed by integer.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace Pwned
{
    // Stats class for .xml
    public class Stats
    {
        public int liveStarted;
        public int localStarted;
        public int systemlinkStarted;

        public int liveFinished;
        public int localFinished;
        public int systemlinkFinished;

        public int liveWon;
        public int liveDrawn;
        public int liveResigned;
        public int liveLost;

        public int localWon;
        public int localDrawn;
        public int localResigned;
        public int localLost;

        public int systemlinkWon;
        public int systemlinkDrawn;
        public int systemlinkResigned;
        public int systemlinkLost;

        /// <summary>
        /// A single boss win total, not split by mode.
        /// </summary>
        public int bossWins;
    }

    public class SavedGameList
    {
        /// <summary>
        /// Initialized inline so every new list starts with an empty dictionary instead of null.
        /// </summary>
        public SerializableDictionary<int, string> SavedGameNames = new SerializableDictionary<int, string>();
    }
}
