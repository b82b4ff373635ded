namespace Pwned.Chess
{
    using System.Collections;
    using System.Collections.Generic;
    using global::Pwned.Chess.Pieces;

    /// <summary>
    /// Base of the piece singletons. Each piece fills MoveDB once, from the shared Generator that
    /// its constructor sets, with one list of rays per square in square order.
    /// </summary>
    public abstract class Piece
    {
        public static IMoveGenerator Generator { get; set; }

        public abstract List<ArrayList> MoveDB { get; }

        public abstract PieceType PieceType { get; protected set; }

        protected void Init()
        {
            foreach (Square s in Util.Squares)
            {
                Generator.Generate(s);
                MoveDB.Add(new ArrayList(Generator.Moves));
            }
        }

        /// <summary>
        /// The attacked squares that do not hold own pieces, less those that leave the king in
        /// check.
        /// </summary>
        public virtual BitBoardList FindValidMoves(Board b, Square s, PlayerColor c)
        {
            BitBoardList valid = new BitBoardList();
            ulong own = b.GetBB(c, PieceType.All);
            foreach (ulong item in b.Attacks[s])
            {
                if ((item & own) == 0 && TestMove(new Move(s, Util.Square(item)), b))
                {
                    valid.Add(item);
                }
            }

            return valid;
        }

        /// <summary>
        /// Walks each ray outward and stops after the first occupied square, which is included.
        /// </summary>
        public BitBoardList FindAttackMoves(Board b, Square s, PlayerColor c)
        {
            List<ArrayList> db = (this is Pawn && c == PlayerColor.Black) ? ((Pawn)this).BlackMoveDB : MoveDB;
            ulong occupied = b.GetBB(PlayerColor.All, PieceType.All);
            BitBoardList attacks = new BitBoardList();
            foreach (List<ulong> ray in db[s])
            {
                foreach (ulong sq in ray)
                {
                    attacks.Add(sq);
                    if ((sq & occupied) > 0)
                    {
                        break;
                    }
                }
            }

            return attacks;
        }

        /// <summary>
        /// Plays the move on a copy of the board and tells whether the mover's king is safe.
        /// </summary>
        public bool TestMove(Move m, Board b)
        {
            PlayerColor c = b.GetColorAt(m.From);
            Board copy = new Board(b);
            copy.State.WhosTurn = c;
            copy.DoMove(m);
            return !King.IsInCheck(c, copy);
        }

        /// <summary>
        /// Throws one of the Dummy exceptions for a move that is refused; castling is tested here
        /// too, since its target squares are added after the check filter.
        /// </summary>
        public MoveResult ValidateMove(Board b, Move m)
        {
            PlayerColor c = b.GetColorAt(m.From);
            if (c != b.State.WhosTurn)
            {
                throw new NotUrTurnDummy();
            }

            if ((b.GetValidMovesBB(m.From) & (ulong)m.To) == 0)
            {
                // A reachable square that was dropped by the check filter; pawns take only on
                // their attacked squares.
                ulong targets = PieceType == PieceType.Pawn ? b.GetBB(Util.Enemy(c), PieceType.All) : ~b.GetBB(c, PieceType.All);
                if ((b.Attacks[m.From].Flatten() & (ulong)m.To & targets) > 0)
                {
                    if (King.IsInCheck(c, b))
                    {
                        throw new UrInCheckDummy();
                    }

                    throw new PutsUInCheckDummy();
                }

                throw new InvalidMoveDummy();
            }

            if (!TestMove(m, b))
            {
                throw new PutsUInCheckDummy();
            }

            MoveResult res = MoveResult.Valid;
            if (b.GetColorAt(m.To) == Util.Enemy(c))
            {
                res |= MoveResult.Capture;
            }

            int row = m.To / 8;
            if (PieceType == PieceType.Pawn && (row == 0 || row == 7))
            {
                res |= MoveResult.PromotePawn;
            }

            return res;
        }
    }
}
