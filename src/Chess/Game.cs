/*
 * Runs a game on top of a Board: each move is notated, played through Board.MakeMove, stored in
 * the history and checked against draw rules. A promotion comes in two calls: MakeMove returns
 * with PromotePawn set and records nothing, then CompletePromotion plays the chosen piece and
 * finishes the bookkeeping. After each completed move the half-move counter is updated and the
 * position is added to a PositionList of snapshots with repeat counts. CheckDrawConditions then
 * adds a draw claim, ends the game for insufficient material, or offers a repetition draw.
 */
using System;
using System.Collections.Generic;

namespace Pwned.Chess
{
	public class Game
	{
		PositionList positions = new PositionList();
		List<Move> history = new List<Move>();
		/// <summary>
		/// drawCount counts half-moves with no pawn move, capture or promotion; 50 moves per side
		/// is 100.
		/// </summary>
		static readonly int MOVE_MAX = 50;
		int drawCount = 0;

		DateTime start_time;

		public Game() : this(Util.InitialGameState()) { }
		
		public Game(Board board)
		{
			GameBoard = board;
			positions.AddBoard(board);
		}
		
		public Rules Rules
		{ get; set; }
		
		public Board GameBoard
		{ get; protected set; }
		
		public List<Move> MoveHistory
		{
			get { return this.history; }
			set { this.history = value; }
		}
		
		public void Begin()
		{
			start_time = DateTime.Now;
		}

		public MoveResult MakeMove(Move m)
		{
			m.Notate(this.GameBoard);
			MoveResult res = GameBoard.MakeMove(m);

			if (res == MoveResult.EndGame)
			{
				EndGame();
			}

			//store capture information
			if ((res & MoveResult.EnPassentCapture) == MoveResult.EnPassentCapture ||
			    (res & MoveResult.Capture) == MoveResult.Capture)
			{
				// Board keeps the details of its last capture between moves, so they are copied
				// only when this move flagged a capture; otherwise All marks that nothing was
				// taken.
				m.CapturedSquare = GameBoard.CapturedSquare;
				m.CapturedPieceType = GameBoard.CapturedPieceType;
				m.CapturedPlayerColor = GameBoard.CapturedPlayerColor; 
			}
			else
			{
				m.CapturedPieceType = PieceType.All;
				m.CapturedPlayerColor = PlayerColor.All;
			}
			
			if (res != MoveResult.Invalid)
			{
				// On a pending promotion the result is stored on m, but history, draw count and
				// positions wait for CompletePromotion, which ORs its result onto this one.
				m.Result = res;
				m.CompleteNotate();

				//if not a pawn promotion, complete the turn
				if ((res & MoveResult.PromotePawn) == 0)
				{
					MoveHistory.Add(m);
					UpdateDrawCount(m);
					positions.AddBoard(GameBoard);
					m.Result = CheckDrawConditions(res);
					return m.Result;
				}
			}
			return res;
		}
		
		public MoveResult CompletePromotion(Move m, PieceType p)
		{
			// Must follow a MakeMove on the same Move that returned PromotePawn; m.Result already
			// holds that first result, including any capture.
			m.PromotePiece = p;
			m.Notate(GameBoard);
			m.Result = m.Result | GameBoard.MakePromoteMove(m, p);
			m.CompleteNotate();
			MoveHistory.Add(m);
			UpdateDrawCount(m);
			positions.AddBoard(GameBoard);
			m.Result = CheckDrawConditions(m.Result);
			return m.Result;
		}

		internal void UpdateDrawCount(Move m)
		{
			// This checks the board after the move, so the piece on m.To is the moved piece; a
			// promoted pawn is told by its PromotePiece.
			if (GameBoard.GetPieceAt(m.To) == PieceType.Pawn || m.PromotePiece != PieceType.King ||
			    (m.Result & MoveResult.Capture) > 0 )
			{
				drawCount = 0;
				return;
			}

			// Once the count reaches 100 it stays there, so the draw claim remains available
			// until a pawn move or a capture resets it.
			if (drawCount == MOVE_MAX * 2)
			{
				return;
			}

			drawCount++;
		}

		/// <summary>
		/// Answers whether mate is still possible by material. Example: two White bishops on dark
		/// squares and one Black bishop on a light square give true through the White branch, while
		/// a lone bishop against a bare king gives false.
		/// </summary>
		internal bool SufficientMaterial()
		{
			if (GameBoard.GetBB(PlayerColor.All,PieceType.Pawn) > 0 ||
			    GameBoard.GetBB(PlayerColor.All,PieceType.Queen) > 0 ||
			    GameBoard.GetBB(PlayerColor.All,PieceType.Rook) > 0)
			{
				return true;
			}

			if (GameBoard.GetBB(PlayerColor.All,PieceType.Knight) == 0 &&
			    GameBoard.GetBB(PlayerColor.All,PieceType.Bishop) == 0)
			{
				return false;
			}

			//only knights and bishops left
			List<ulong> wk = Util.SplitBB(GameBoard.GetBB(PlayerColor.White,PieceType.Knight));
			List<ulong> bk = Util.SplitBB(GameBoard.GetBB(PlayerColor.Black,PieceType.Knight));
			List<ulong> wb = Util.SplitBB(GameBoard.GetBB(PlayerColor.White,PieceType.Bishop));
			List<ulong> bb = Util.SplitBB(GameBoard.GetBB(PlayerColor.Black,PieceType.Bishop)); 

			//only a few knights no bishops
			if (wb.Count == 0 && bb.Count == 0)
			{
				//if one knight there is not enough material
				if ((wk.Count == 1 && bk.Count == 0) ||
				    (wk.Count == 0 && bk.Count == 1))
				{
					return false;
				}
			}
			// no knights
			if (wk.Count == 0 && bk.Count == 0)
			{
				//3 bishops is always enough
				if (wb.Count == 3 || bb.Count == 3)
				{
					return true;
				}
				
				//white has more than 1
				if (wb.Count == 2)
				{
					bool first = Util.Square(wb[0]).IsDarkSq;
					if (first != Util.Square(wb[1]).IsDarkSq)
					{
						return true;
					}
					
					if (bb.Count == 0)
					{
						return false;
					}
					
					for (int i = 0; i < bb.Count; i++)
					{
						if (Util.Square(bb[i]).IsDarkSq != first)
						{
							return true;
						}
					}
					return false;
				}
				
				//black has more than 1
				if (bb.Count == 2)
				{
					bool first = Util.Square(bb[0]).IsDarkSq;
					if (first != Util.Square(bb[1]).IsDarkSq)
					{
						return true;
					}
					
					if (wb.Count == 0)
					{
						return false;
					}
					
					for (int i = 0; i < wb.Count; i++)
					{
						if (Util.Square(wb[i]).IsDarkSq != first)
						{
							return true;
						}
					}
					
					return false;
				}
				
				// 1 white 1 black
				if (bb.Count == 1 && wb.Count == 1)
				{
					if (Util.Square(wb[0]).IsDarkSq != Util.Square(bb[0]).IsDarkSq)
					{
						return true;
					}
					
					return false;
				}
				
				//all other cases not enough material
				return false;
			}
			
			//at least one knight, always enough material
			return true;
		}

		internal MoveResult CheckDrawConditions(MoveResult res)
		{
			// Checks in order and returns at the first hit: the 100 half-move claim, then
			// insufficient material, which ends the game drawn, then repetition.
			if (drawCount == MOVE_MAX * 2)
			{
				return res | MoveResult.HasDrawClaim;
			}

			if (!SufficientMaterial())
			{
				GameBoard.State.GameState = GameStatus.Drawn;
				return res | MoveResult.EndGame;
			}

			// AddBoard has already counted the current board, so a count above 2 is its third
			// appearance; resetting to 2 offers the option again on each later repeat.
			if (positions.ContainsBoard(GameBoard) && positions[GameBoard] > 2)
			{
				positions[GameBoard] = 2;
				return res | MoveResult.HasDrawOption;
			}

			return res;
		}

		public void EndGame()
		{

		}
	}

	internal class PositionList
	{
		/// <summary>
		/// Parallel lists where count[i] is how many times pos[i] has appeared, matched by
		/// Board.Equals in a linear search.
		/// </summary>
		List<Board> pos;
		List<int> count;
		public PositionList()
		{
			pos = new List<Board>();
			count = new List<int>();
		}

		public List<int> Counts
		{
			get { return count; }

		}

		/// <summary>
		/// FindPos gives -1 for an unknown board, so the board must already be present;
		/// CheckDrawConditions tests ContainsBoard first.
		/// </summary>
		public int this[Board b]
		{
			get
			{
				return count[FindPos(b)];
			}
			set
			{
				count[FindPos(b)] = value;
			}
		}

		public int FindPos(Board b)
		{
			for (int i = 0; i < pos.Count; i++)
			{
				if (pos[i].Equals(b))
				{
					return i;
				}
			}

			return -1;
		}

		public bool ContainsBoard(Board b)
		{
			if (FindPos(b) >= 0)
			{
				return true;
			}

			return false;
		}

		public void AddBoard(Board b)
		{
			for (int i = 0; i < pos.Count; i++)
			{
				if (pos[i].Equals(b))
				{
					count[i]++;
					return;
				}
			}

			// A new position is stored as a copy so later moves on the live board do not change
			// it.
			pos.Add(new Board(b));
			count.Add(1);
		}
	}
}
