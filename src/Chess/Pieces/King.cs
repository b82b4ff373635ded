/*
 * Defines the King as one shared instance that adds check, checkmate and castling tests to the
 * base move logic. FindValidMoves takes the base moves and, unless the King is attacked, appends
 * castling targets approved by CanCastle. IsInCheck and IsInCheckMate read the board's bitboards;
 * IsInCheckMate asks the King, then each own piece, for moves.
 */
namespace Pwned.Chess.Pieces
{
    using System.Collections;
    using System.Collections.Generic;

    public sealed class King : Piece
    {
        // dB of possible King moves, indexed by the King's current position
        private static List<ArrayList> movedb = new List<ArrayList>(64);

        private static readonly King instance = new King();

        private King()
        {
            PieceType = PieceType.King;
            // Piece.Generator is static, so this assignment replaces the generator seen by all
            // Piece code; diagonal steps wrap rank-and-file steps around a base generator.
            Piece.Generator = new DiagonalMove(new RankAndFileMove(new Generator()));
            this.Init();
        }

        public static bool IsInCheck(PlayerColor c, Board b)
        {
            // Nonzero when the King's bit overlaps any square the enemy attacks.
            if ((b.GetBB(c, PieceType.King) & b.GetAttacks(Util.Enemy(c))) > 0L)
            {
                return true;
            }

            return false;
        }

        public static bool IsInCheckMate(PlayerColor c, Board b)
        {
            if (King.Instance.FindValidMoves(b, Util.Square(b.GetBB(c, PieceType.King)), c).Flatten() > 0L)
            {
                return false;
            }

            // No check test is made here: the answer is true whenever no piece of color c has a
            // valid move.
            foreach (Square s in Util.Squares)
            {
                if (b.GetColorAt(s) == c)
                {
                    if (Util.Piece(b, s).FindValidMoves(b, s, c).Count > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override BitBoardList FindValidMoves(Board b, Square s, PlayerColor c)
        {
            BitBoardList valid = base.FindValidMoves(b, s, c);

            // Castling is never offered while the King is in check.
            if (IsInCheck(c, b))
            {
                return valid;
            }

            if (this.CanCastle(b, c, true))
            {
                // The target is the square two indexes above s, e.g. s = 4 gives 6.
                valid.Add((ulong)Util.Squares[(int)s + 2]); // 2 squares to king side
            }

            if (this.CanCastle(b, c, false))
            {
                valid.Add((ulong)Util.Squares[(int)s - 2]); // 2 squares to off  side
            }

            return valid;
        }

        internal bool CanCastle(Board b, PlayerColor c, bool kingSide)
        {
            int kingSquareIndex = Util.KingSquare(c);
            int limit;
            int termBase;

            // King side scans offsets +1 and +2 from the King's square; queen side scans -1, -2
            // and -3, since the loop runs i from 1 to limit - 1.
            if (kingSide)
            {
                limit = 3;
                termBase = 1;
            }
            else
            {
                limit = 4;
                termBase = -1;
            }

            if (kingSide)
            {
                if (!b.State.CanCastleKS[(int)c])
                {
                    return false;
                }
            }
            else if (!b.State.CanCastleQS[(int)c])
            {
                return false;
            }

            for (int i = 1; i < limit; i++)
            {
                Square sq = Util.Squares[kingSquareIndex + (i * termBase)];

                // check every square between the King and its destination for emptiness
                if ((((ulong)sq & b.GetBB(c, PieceType.All)) > 0L) || (((ulong)sq & b.GetBB(Util.Enemy(c), PieceType.All)) > 0L))
                {
                    return false;
                }

                // check the square next to the King for attacks
                if (i < 2)
                {
                    // Only the square beside the King (i = 1) is tested for enemy attack; farther
                    // squares only need to be empty.
                    if (((ulong)sq & b.GetAttacks(Util.Enemy(c))) > 0L)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override List<ArrayList> MoveDB
        {
            get { return movedb; }
        }

        public override PieceType PieceType { get; protected set; }

        public static King Instance
        {
            get { return instance; }
        }
    }
}
