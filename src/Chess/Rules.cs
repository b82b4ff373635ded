/*
 * Holds a game's time-control settings: a time limit, its type, extra time and a move count.
 */
using System;
#region Using Statements
using Microsoft.Xna.Framework;
#endregion

namespace Pwned.Chess
{
    public class Rules
    {
        public TimeSpan TimeLimit { get; set; }
        public TimeLimitType TimeLimitType { get; set; }
        public TimeSpan ExtraTime { get; set; }
        public int Moves { get; set; }
    }
}
