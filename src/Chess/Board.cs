/*
 * Keeps a chess position as a 2×7 array of 64-bit masks, one per colour and piece type plus a
 * per-colour union column, beside a BoardState holding side to move, castling rights and last
 * move. MakeMove validates through the moving piece's ValidateMove and records any capture. DoMove
 * then moves the pieces, updates castling rights and en passant, passes the turn and rebuilds the
 * attack caches. CheckEndGame then judges check, mate or stalemate for the new side to move.
 * Promotions are split in two: MakeMove stops on PromotePawn and MakePromoteMove finishes the
 * move. Equals compares positions for repetition counting.
 */
using System;
using System.Collections.Generic;

namespace Pwned.Chess
{
	public class Board
	{
		/// <summary>
		/// Indexed [colour, piece type]; the PieceType.All column holds the union of that colour's
		/// pieces and must stay in step with the piece columns, as ClearSquare and PlacePiece keep
		/// it.
		/// </summary>
		private ulong[,] bitboards = new ulong[2, 7];
		private BoardState state = new BoardState();
		/// <summary>
		/// One BitBoardList per square, appended in square order by GenerateAttackMoves; empty
		/// squares get an empty list.
		/// </summary>
		private List<BitBoardList> attacks = new List<BitBoardList>(64);
		/// <summary>
		/// Lazily cached valid moves per square, where null means not yet computed;
		/// GenerateAttackMoves resets every slot, so cached moves last for one position only.
		/// </summary>
		private BitBoardList[] valid = new BitBoardList[64];
		/// <summary>
		/// Union of each colour's attacked squares, White at index 0 and Black at index 1.
		/// </summary>
		private ulong[] attackBBs = new ulong[2];
		public Board() { }

		/// <summary>
		/// Clone on the ulong array copies its values, so the copy's bitboards are independent; the
		/// attack and valid-move caches are not copied and start empty.
		/// </summary>
		public Board(Board b)
		{
			bitboards = (ulong[,])b.bitboards.Clone();
			state = new BoardState(b.state);
		}

		/// <summary>
		/// All fourteen bitboards and the BoardState (castling rights and side to move) must match,
		/// and a board whose last move was a pawn double step never equals another, so such a
		/// position never counts as a repeat.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{ return false; }

			for (int color = 0; color < 2; color++)
			{
				for (int pieceType = 0; pieceType < 7; pieceType++)
				{
					if (((Board)obj).bitboards[color, pieceType] != this.bitboards[color, pieceType])
					{
						return false;
					}
				}
			}

			if (!((Board)obj).State.Equals(this.state))
			{
				return false;
			}

			if (((Board)obj).Was2StepPawnMove() || this.Was2StepPawnMove())
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Two ranks are 16 indices apart, so a pawn now on To that came from 16 squares away made
		/// a double step, e.g. From 52 to To 36.
		/// </summary>
		internal bool Was2StepPawnMove()
		{
			if (this.GetPieceAt(this.State.LastMove.To) == PieceType.Pawn)
			{
				if (Math.Abs(this.State.LastMove.To.SqNum - this.State.LastMove.From.SqNum) == 16)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// PlayerColor.All yields 0 rather than the union of both colours.
		/// </summary>
		public ulong GetAttacks(PlayerColor c)
		{
			if (c == PlayerColor.All)
			{
				return 0;
			}
			
			if (c == PlayerColor.White)
			{
				return WhiteAttacks;
			}
			
			return BlackAttacks;
		}

		internal List<BitBoardList> Attacks
		{
			get { return attacks; }
		}

		internal BitBoardList[] Valid
		{
			get { return valid; }
		}

		public Square CapturedSquare
		{ get; set; }
		public PieceType CapturedPieceType
		{ get; set; }
		public PlayerColor CapturedPlayerColor
		{ get; set; }

		public ulong BlackAttacks
		{
			get { return attackBBs[1]; }
		}

		public ulong WhiteAttacks
		{
			get { return attackBBs[0]; }
		}

		/// <summary>
		/// Rebuilds the per-square attack lists and both colour unions from scratch and drops the
		/// valid-move cache. attacks[(int)s] reads back the entry just added, which holds only if
		/// Util.Squares yields squares in index order.
		/// </summary>
		public void GenerateAttackMoves()
		{
			attacks.Clear();
			Array.Clear(attackBBs, 0, 2);
			Array.Clear(valid, 0, 64);

			foreach (Square s in Util.Squares)
			{
				this.valid[(int)s] = null;
				PlayerColor c = this.GetColorAt(s);
				if (c == PlayerColor.All)
				{
					attacks.Add(new BitBoardList());
					continue;
				}

				attacks.Add(Util.Piece(this, s).FindAttackMoves(this, s, c));
				attackBBs[(int)c] |= attacks[(int)s].Flatten();
			}
		}

		/// <summary>
		/// Only the side to move is searched; each square's valid moves are computed once into the
		/// cache, and the search stops at the first square that has any.
		/// </summary>
		internal bool HasValidMoves()
		{
			foreach (Square s in Util.Squares)
			{
				if (this.GetColorAt(s) != state.WhosTurn)
				{
					continue;
				}

				if (this.valid[(int)s] == null)
				{
					this.valid[(int)s] = Util.Piece(this, s).FindValidMoves(
				                                this, s, state.WhosTurn);
				}

				if (this.valid[(int)s].Count > 0)
				{
					return true;
				}
			}

			return false;
		}

		public BoardState State
		{
			get { return state;}
			protected set { state = value; }
		}

		/// <summary>
		/// Applies a move without validating it; the colour comes from State, not from the piece on
		/// m.From. After the pieces move, the turn passes to the opponent, attacks are rebuilt, and
		/// Check is flagged if the opponent's king is now attacked.
		/// </summary>
		internal MoveResult DoMove(Move m)
		{
			MoveResult res = MoveResult.Valid;
			PlayerColor c = this.State.WhosTurn;
			PieceType pt = this.GetPieceAt(m.From);

			//Check if castling
			if (pt == PieceType.King && (int)m.From == Util.KingSquare(c))
			{
				// A king leaving its home square by exactly two indices is a castle, +2 kingside
				// and -2 queenside; any king move from home drops both rights for that colour.
				if ((int)m.To - (int)m.From == 2)
				{
					this.Castle(c, true);
					res |= MoveResult.Castle;
				}
				else if ((int)m.To - (int)m.From == -2)
				{
					this.Castle(c, false);
					res |= MoveResult.Castle;
				}

				this.state.CanCastleKS[(int)c] = false;
				this.state.CanCastleQS[(int)c] = false;
			}

			// Moving a rook off a corner, or capturing on a corner, drops that corner's castling
			// right, whichever colour the rook is.
			foreach (Square corner in pt == PieceType.Rook ? new Square[] { m.From, m.To } : new Square[] { m.To })
			{
				if ((RowColType)corner == RowColType.H1)
				{
					this.state.CanCastleKS[(int)PlayerColor.White] = false;
				}
				else if ((RowColType)corner == RowColType.A1)
				{
					this.state.CanCastleQS[(int)PlayerColor.White] = false;
				}
				else if ((RowColType)corner == RowColType.H8)
				{
					this.state.CanCastleKS[(int)PlayerColor.Black] = false;
				}
				else if ((RowColType)corner == RowColType.A8)
				{
					this.state.CanCastleQS[(int)PlayerColor.Black] = false;
				}
			}

			//Check if en passent capture
			if (pt == PieceType.Pawn) 
			{
				Square underPawn;
				
				//pawn is white
				if (this.GetColorAt(m.From) == PlayerColor.White) 
				{
					// White advances toward lower indices, so the pawn it passed sits 8 above To.
					// Example: Black played 11 to 27 and the white pawn moves to 19; underPawn is
					// 27, and 27 - 16 = 11 matches the last move's From.
					underPawn = Util.Square(m.To.SqNum + 8);
					
					if (this.GetPieceAt(underPawn) == PieceType.Pawn &&
					    this.GetColorAt(underPawn) == PlayerColor.Black)
					{
						Move m2 = this.state.LastMove;
						// Only a double step onto that square passed the target square.
						if ((int)m2.To == (int)underPawn && (int)m2.From == underPawn.SqNum - 16)
						{
							this.CapturedPieceType = PieceType.Pawn;
							this.CapturedPlayerColor = PlayerColor.Black;
							this.ClearSquare(underPawn);
							this.CapturedSquare = underPawn;
							// The captured pawn is not on m.To, so it is removed here; PlacePiece
							// at m.To would not reach it.
							res = MoveResult.EnPassentCapture;
						}
					}	
				}
				//pawn is black
				else if (this.GetColorAt(m.From) == PlayerColor.Black)
				{
					// Mirror of the white case. Example: White played 52 to 36 and the black pawn
					// moves to 44; underPawn is 36, and 36 + 16 = 52.
					underPawn = Util.Square(m.To.SqNum - 8);
					if (this.GetPieceAt(underPawn) == PieceType.Pawn &&
					    this.GetColorAt(underPawn) == PlayerColor.White)
					{
						if ((int)this.state.LastMove.To == (int)underPawn &&
						    (int)this.state.LastMove.From == underPawn.SqNum + 16)
						{
							this.CapturedPieceType = PieceType.Pawn;
							this.CapturedPlayerColor = PlayerColor.White;
							this.ClearSquare(underPawn);
							this.CapturedSquare = underPawn;
							res = MoveResult.EnPassentCapture;
						}
					}
				}
			}

			//move piece
			this.ClearSquare(m.From); //if a piece is there to move
			// PlacePiece clears m.To first, which removes a normally captured piece. When pt is
			// PieceType.All, as after MakePromoteMove has already moved the pawn, nothing is
			// placed.
			this.PlacePiece(pt, c, m.To);
			this.state.LastMove = m;
			this.state.WhosTurn = Util.Enemy(c);

			// Runs after the turn change and clears the valid-move cache, so cached moves never
			// outlive the position.
			this.GenerateAttackMoves();

			if (Pieces.King.IsInCheck(Util.Enemy(c), this))
			{
				res |= MoveResult.Check;
			}

			return res;
		}

		/// <summary>
		/// Judges the side now to move, so it has to follow DoMove's turn change. Checkmate is
		/// tested only when in check; no check and no valid move is stalemate. Winner is set only
		/// on checkmate.
		/// </summary>
		internal MoveResult CheckEndGame()
		{
			MoveResult res = MoveResult.Valid;

			PlayerColor c = state.WhosTurn;
			
			if (Pieces.King.IsInCheck(c, this))
			{
				res |= MoveResult.Check;
				
				if (Pieces.King.IsInCheckMate(c, this))
				{
					state.Winner = Util.Enemy(c);
					res |= MoveResult.EndGame;
					state.GameState = GameStatus.Checkmate;
				}
			}
			else if (!this.HasValidMoves())
			{
				res |= MoveResult.EndGame;
				state.GameState = GameStatus.StaleMate;
			}

			return res;
		}
		
		/// <summary>
		/// The pawn is removed and the chosen piece placed on m.To before DoMove runs. DoMove
		/// therefore finds m.From empty, its own PlacePiece does nothing, and it still updates
		/// castling rights, last move, turn and attacks. Capture is judged before PlacePiece
		/// overwrites the target square.
		/// </summary>
		public MoveResult MakePromoteMove(Move m, PieceType promoteTo)
		{
			PlayerColor c = State.WhosTurn;
			MoveResult res = MoveResult.Valid;
			
			ClearSquare(m.From); //if a piece is there to move
			if (GetColorAt(m.To) == Util.Enemy(c))
			{
				res |= MoveResult.Capture;	
			}
			
			PlacePiece(promoteTo, c, m.To);
			res |= DoMove(m);
			return res | CheckEndGame();
		}
		
		public MoveResult MakeMove(Move m)
		{
			// The moving piece's ValidateMove supplies the first flags, which are then OR-ed with
			// those from DoMove and CheckEndGame.
			MoveResult res = Util.Piece(GetPieceAt(m.From)).ValidateMove(this, m);
			
			if ((res & MoveResult.Capture) == MoveResult.Capture)
			{	
				// Read before DoMove while m.To still holds the captured piece; an en passant
				// capture is recorded later, inside DoMove.
				this.CapturedSquare = m.To;
				this.CapturedPieceType = GetPieceAt(m.To);
				this.CapturedPlayerColor = GetColorAt(m.To);
			}
			
			// A promotion waits for the piece choice; MakePromoteMove then plays it.
			if (res == MoveResult.Invalid || (res & MoveResult.PromotePawn) == MoveResult.PromotePawn)
			{
				return res;
			}

			res = res | this.DoMove(m);
			return res | this.CheckEndGame();
		}
		
		
		public ulong GetValidMovesBB(Square s)
		{
			// Filled on first use; an empty square gets an empty list, so the slot is never null
			// after this call.
			if (this.valid[(int)s] == null)
			{
				PlayerColor c = this.GetColorAt(s);
				if (c == PlayerColor.All)
				{
					this.valid[(int)s] = new BitBoardList();
				}
				else
				{
					this.valid[(int)s] = Util.Piece(this, s).FindValidMoves(this, s, c);
				}
			}

			return this.valid[(int)s].Flatten();
		}
		
		
		public void ClearSquare(Square s)
		{
			// Returns early on an empty square; otherwise XOR clears the bit from the piece board
			// found by GetPieceAt and from the colour's union board.
			PlayerColor c = this.GetColorAt(s);
			if (c == PlayerColor.All)
			{
				return;
			}
			
			PieceType t = this.GetPieceAt(s);
			this.bitboards[(int)c,(int)t] ^= (ulong)s;
			this.bitboards[(int)c, (int)PieceType.All] ^= (ulong)s;
		}
		
		public void PlacePiece(PieceType p, PlayerColor c, Square s)
		{
			// PieceType.All is ignored. Whatever occupies s, of either colour, is cleared first,
			// so placing onto an occupied square replaces that piece.
			if (p == PieceType.All)
			{
				return;
			}
			
			ClearSquare(s);
			this.bitboards[(int)c, (int)p] |= (ulong)s;
			this.bitboards[(int)c, (int)PieceType.All] |= (ulong)s;
		}
		
		public PieceType GetPieceAt(Square square)
		{
			// The colour is found from the union boards first, then each piece board of that
			// colour is tested from King to Pawn; PieceType.All means the square is empty.
			PlayerColor c = GetColorAt(square);
			if ( c == PlayerColor.All)
			{
				return PieceType.All;
			}
			
			for (int i = (int)PieceType.King; i <= (int)PieceType.Pawn; i++)
			{
				if ((GetBB(c, (PieceType)i) & (ulong)square) == (ulong)square)
				{
					return (PieceType)i;
				}
			}
			
			return PieceType.All;
		}
		
		public ulong GetBB(PlayerColor c, PieceType p)
		{
			// For PlayerColor.All the two colours' boards are OR-ed.
			if (c == PlayerColor.All)
			{
				return this.bitboards[(int)PlayerColor.White, (int)p] |
						this.bitboards[(int)PlayerColor.Black, (int)p];
			}
			
			return this.bitboards[(int)c, (int)p];
		}
		
		public void SetBB(PlayerColor c, ulong[] b)
		{
			// b needs at least seven entries in piece-type order; turn, castling rights and caches
			// are left untouched.
			for (int i = 0; i < 7; i++)
			{
				this.bitboards[(int)c,i] = b[i];
			}
		}
		
		public ulong[] BlackBitBoards
		{
			get
			{
				// Returns a fresh array, so changing it does not change the board; the setter
				// copies seven entries in.
				ulong[] b = new ulong[7];
				for (int i = 0; i < 7; i++)
				{
					b[i] = this.bitboards[(int)PlayerColor.Black,i];
				}
				return b;
			}
			
			set
			{
				for (int i = 0; i < 7; i++)
				{
					this.bitboards[(int)PlayerColor.Black,i] = value[i];
				}
			}
		}
		
		public ulong[] WhiteBitBoards
		{
			get
			{
				ulong[] b = new ulong[7];
				for (int i = 0; i < 7; i++)
				{
					b[i] = this.bitboards[(int)PlayerColor.White,i];
				}
				return b;
			}
			
			set
			{
				for (int i = 0; i < 7; i++)
				{
					this.bitboards[(int)PlayerColor.White,i] = value[i];
				}
			}
		}

		public PlayerColor GetColorAt(Square s)
		{			
			// Black is tested first; a square in neither union board is reported as
			// PlayerColor.All.
			if ((GetBB(PlayerColor.Black, PieceType.All) & (ulong)s) == (ulong)s)
			{
				return PlayerColor.Black;
			}
			
			if ((GetBB(PlayerColor.White, PieceType.All) & (ulong)s) == (ulong)s)
			{
				return PlayerColor.White;
			}
			
			return PlayerColor.All;
		}

		public void Castle(PlayerColor c, bool kingSide)
		{
			Square k;
			Square r;

			int shift, rookLoc;
			if (kingSide)
			{
				shift = 1;
				rookLoc = 7;
			}
			else
			{
				shift = -1;
				rookLoc = 0;
			}

			// Black's rooks come from Squares 0 and 7 and White's from 56 and 63, matching the en
			// passant offsets where White advances toward lower indices. The king lands two
			// squares toward the rook, and the rook on the square the king crossed.
			k = (Square)Util.KingSquare(c);
			if (c == PlayerColor.Black)
			{
				r = Util.Squares[rookLoc];
			}
			else
			{
				r = Util.Squares[rookLoc + 7*8];
			}

			this.ClearSquare(k);
			this.ClearSquare(r);

			this.PlacePiece(PieceType.King, c, k + (2 * shift));
			this.PlacePiece(PieceType.Rook, c, k + shift);
		}
	}

	public class BoardState
	{
		private PlayerColor who;
		private PlayerColor winner = PlayerColor.All;
		/// <summary>
		/// Castling rights per colour, indexed by (int)PlayerColor, both starting true.
		/// </summary>
		public bool[] CanCastleKS = new bool[2] { true, true };
		public bool[] CanCastleQS = new bool[2] { true, true };

		public BoardState() { }

		public BoardState(BoardState bs)
		{
			this.who = bs.who;
			// The arrays are cloned because DoMove changes them in place, and sharing them would
			// alter the snapshots PositionList keeps. Winner and GameState are not copied and keep
			// their defaults.
			this.CanCastleKS = (bool[])bs.CanCastleKS.Clone();
			this.CanCastleQS = (bool[])bs.CanCastleQS.Clone();
			this.LastMove = bs.LastMove;
		}
		public PlayerColor Winner
		{
			get { return winner; }
			set { winner = value; }
		}

		public GameStatus GameState
		{ get; set; }

		public Move LastMove
		{ get; set;  }
		
		public PlayerColor WhosTurn 
		{ 
			get { return who; }
			set { who = value; }
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) { return false; }

			// Only castling rights and side to move are compared; LastMove, Winner and GameState
			// are ignored.
			if (((BoardState)obj).CanCastleKS[(int)PlayerColor.White] != this.CanCastleKS[(int)PlayerColor.White])
			{ return false; }

			if (((BoardState)obj).CanCastleKS[(int)PlayerColor.Black] != this.CanCastleKS[(int)PlayerColor.Black])
			{ return false; }

			if (((BoardState)obj).CanCastleQS[(int)PlayerColor.White] != this.CanCastleQS[(int)PlayerColor.White])
			{ return false; }

			if (((BoardState)obj).CanCastleQS[(int)PlayerColor.Black] != this.CanCastleQS[(int)PlayerColor.Black])
			{ return false; }

			if (((BoardState)obj).who != this.who)
			{
				return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
