/*
 * Holds a saved game as public fields: side to move, both colours' seven bitboards, castling
 * flags, move history, save time and two tags.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Pwned.Chess;

namespace Pwned
{
	public class SavedGame
	{
		public PlayerColor whosTurn;
		public ulong[] whiteBitBoards = new ulong[7];
		public ulong[] blackBitBoards = new ulong[7];
		public bool[] KingSideCastle;
		public bool[] QueenSideCastle;
		public List<Move> history;
		public DateTime savedDate;
		public string blackTag;
		public string whiteTag;
	}
}
