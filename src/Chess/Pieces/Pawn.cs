using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pwned.Chess.Pieces
{
    /// <summary>
    /// A Singleton class that allows for the generation of all valid pawn moves,
    /// as well as expressing some other attributes of its piece type.
    /// </summary>
    public sealed class Pawn : Piece
    {
        /// <summary>
        /// Cached moves per square, 64 entries in square order, for white and for black separately.
        /// </summary>
        private static List<ArrayList> movedb = new List<ArrayList>(48);

        private static List<ArrayList> black_movedb = new List<ArrayList>(48);

        private static readonly Pawn instance = new Pawn();

        private Pawn()
            : base()
        {
            PieceType = PieceType.Pawn;
            // The generator is set before Init runs, since Init reads it.
            Generator = new PawnMove(new Generator());
            Init();
        }
        
        /// <summary>
        /// Gets or sets the movement direction.
        /// </summary>
        public PlayerColor Color { get; set; }

        /// <summary>
        /// Generates moves for each PlayerColor, then caches them for quick lookup
        /// by the AI and the board.
        /// </summary>
        public static void Init()
        {
            foreach (Square s in Util.Squares)
            {
                ((PawnMove)Generator).Generate(s, PlayerColor.White);
                // A new ArrayList copies the generator's moves, because Generator.Moves is rebuilt
                // on the next Generate call.
                movedb.Add(new ArrayList(Generator.Moves));
                ((PawnMove)Generator).Generate(s, PlayerColor.Black);
                black_movedb.Add(new ArrayList(Generator.Moves));
            }
        }

        /// <summary>
        /// Finds all valid moves for this type of piece in relation to some game board.
        /// </summary>
        /// <param name="b">The board to find valid moves with regards to.</param>
        /// <param name="s">The square the piece is at.</param>
        /// <param name="who">The color of the piece.</param>
        /// <returns>A BitBoardlist of some size (and may be empty).</returns>
        public override BitBoardList FindValidMoves(Board b, Square s, PlayerColor who)
        {
            // Rank index 0..7; black moves toward higher numbers, so dirMul is +1 for black and -1
            // for white.
            int r = s / 8;

            int dirMul = who == PlayerColor.Black ? 1 : -1;

            BitBoardList valid = new BitBoardList();

            #region Pawn Promotion Ranks
            // If the pawn is on either of the back ranks
            // then it has no moves
            if (r == 0 || r == 7)
            {
                return valid;
            }
            #endregion

            #region Use attack list to validly apply attack moves.
            PlayerColor enemy = Util.Enemy(who);
            ulong ebb = b.GetBB(enemy, PieceType.All);
            ulong fbb = b.GetBB(who, PieceType.All);
            // Attack squares count only when an enemy piece is there; an empty diagonal is never a
            // move.
            foreach (ulong item in b.Attacks[s])
            {
                if ((item & ebb) > 0x00)
                {
                    valid.Add(item);
                }
            }
            #endregion

            #region En Passant
            // Determine pawn en passant attack spaces
            if (r == 3 || r == 4)
            {
                // An enemy pawn beside this one that has just made a double step
                // may be captured en passant
                for (int d = 1; d != 0; d = (d < 0 ? 0 : -1))
                {
                    // The neighbour on the other rank means the pawn was on the edge file, so it
                    // is skipped; e.g. square 31 plus 1 is 32, on the next rank.
                    Square epsq = Util.Squares[(int)(s + d)];
                    int enr = epsq / 8;
                    if (enr != r)
                        continue;
                    if ((b.GetBB(enemy, PieceType.Pawn) & epsq.BB) > 0x00)
                    {
                        Move last = b.State.LastMove;
                        // The last move must be a double step from two ranks further along this
                        // pawn's direction that ended on the neighbour.
                        if ((int)last.To == (int)epsq && (int)last.From == (int)(epsq + (16 * dirMul)))
                        {
                            // The pawn lands behind the captured pawn, one rank forward.
                            valid.Add(epsq + (8 * dirMul));
                        }
                    }
                }
            }
            #endregion

            #region Normal Pawn Logic
            ulong sqAbove = s + (8 * dirMul);
            // Forward moves need an empty square; the double step is tried only when the single
            // step was free.
            if ((sqAbove & ebb) == 0 && (sqAbove & fbb) == 0)
            {
                valid.Add(sqAbove);
                if ((r == 1 && who == PlayerColor.Black) || (r == 6 && who == PlayerColor.White))
                {
                    sqAbove = s + (16 * dirMul);
                    if ((sqAbove & ebb) == 0 && (sqAbove & fbb) == 0)
                    {
                        valid.Add(sqAbove);
                    }
                }
            }
            #endregion

            #region Check Prevention
            // Keeps only moves that TestMove accepts, dropping ones that would leave the king in
            // check.
            BitBoardList vretBB = new BitBoardList();
            foreach (ulong item in valid)
            {
                if (TestMove(new Move(s, Util.Square(item)), b))
                {
                    vretBB.Add(item);
                }
            }
            #endregion

            return vretBB;
        }

        /// <summary>
        /// Gets or sets the type of the piece.
        /// </summary>
        public override PieceType PieceType { get; protected set; }

        /// <summary>
        /// Gets the cached move list for this piece.
        /// </summary>
        public override List<ArrayList> MoveDB 
        { 
            get { return movedb; } 
        }

        /// <summary>
        /// Gets the cached move list for this piece in the case of black pawns.
        /// </summary>
        public List<ArrayList> BlackMoveDB
        {
            get { return black_movedb; }
        }

        /// <summary>
        /// Gets the pawn piece instance.
        /// </summary>
        public static Pawn Instance
        {
            get { return instance; }
        }
    }
}
