/*
 * Four exception types for chess rule breaks: moving out of turn, an illegal move, a move that
 * leaves the mover in check, and not answering a check. Each one has a fixed message.
 */
using System;

namespace Pwned.Chess
{
	public class NotUrTurnDummy : Exception
	{
		public NotUrTurnDummy()
			: base("Its not your turn dick face") {
		}

	}

	public class InvalidMoveDummy : Exception
	{
		public InvalidMoveDummy()
			: base("Are u retarded?") {
		}
	}

    public class PutsUInCheckDummy : Exception
	{
		public PutsUInCheckDummy()
			: base("Duuurp. That move puts u in check.") {
		}
	}

    public class UrInCheckDummy : Exception
    {
        public UrInCheckDummy()
            : base("What are u fkng deaf? UR IN CHECK!!")
        {
        }
    }
}
