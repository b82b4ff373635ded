using System.Collections.Generic;
using Pwned.Chess.Pieces;

namespace Pwned.Chess
{
    /// <summary>
    /// Shared lookup tables: Square values are read from here rather than rebuilt.
    /// </summary>
    public static class Util
    {
        private static readonly Square[] sqrs;

        internal static readonly Dictionary<ulong, int> map;

        private static readonly Piece[] pieces;

        /// <summary>
        /// Initializes the square and piece lookup tables of the Util class.
        /// </summary>
        static Util()
        {
            // Squares are built before pieces, because piece singletons, Pawn in particular, read
            // Util.Squares while they set themselves up.
            sqrs = new Square[64];
            map = new Dictionary<ulong, int>(64);
            pieces = new Piece[7];
            for (int i = 0; i < 64; i++)
            {
                sqrs[i] = new Square(i);
                // Reverse map from mask to square number, used by the ulong to Square conversion.
                map[sqrs[i].BB] = i;
            }

            pieces[(int)PieceType.King] = King.Instance;
            pieces[(int)PieceType.Queen] = Queen.Instance;
            pieces[(int)PieceType.Rook] = Rook.Instance;
            pieces[(int)PieceType.Bishop] = Bishop.Instance;
            pieces[(int)PieceType.Knight] = Knight.Instance;
            pieces[(int)PieceType.Pawn] = Pawn.Instance;
            // PieceType.All maps to null, so Piece(b, s) on an empty square returns null.
            pieces[(int)PieceType.All] = null;
        }

        public static Piece Piece(int i)
        {
            return pieces[i];
        }

        public static Piece Piece(PieceType p)
        {
            return pieces[(int)p];
        }

        public static Piece Piece(Board b, Square s)
        {
            return pieces[(int)b.GetPieceAt(s)];
        }

        /// <summary>
        /// Gets the set of all squares on a standard chessboard.
        /// </summary>
        public static Square[] Squares
        {
            get { return sqrs; }
        }

        /// <summary>
        /// Gets the <see cref="Square"/> with the specified i.
        /// </summary>
        public static Square Square(int i)
        {
            return sqrs[i];
        }

        public static Square Square(ulong u)
        {
            return sqrs[map[u]];
        }

        /// <summary>
        /// Merges the bitboards in the list.
        /// </summary>
        /// <param name="list">The list of ulongs (bitboards).</param>
        /// <returns>A ulong bitboard of all squares flagged in the list</returns>
        public static ulong MergeBBs(List<ulong> list)
        {
            ulong ret = 0x00;
            foreach (ulong item in list)
            {
                ret |= item;
            }
            return ret;
        }

        /// <summary>
        /// Splits a bitboard into its individual square components.
        /// </summary>
        /// <param name="bb">The flagged bitboard.</param>
        /// <returns>A list of squares that were flagged containing the ordinals.</returns>
        public static List<ulong> SplitBB(ulong bb)
        {
            List<ulong> ret = new List<ulong>();
            // An empty mask returns an empty list without scanning.
            if (bb == 0x00)
                return ret;
            for (int i = 0; i < 64; i++)
            {
                // Results come out in square-number order, from 0 up to 63.
                if ((bb & sqrs[i].BB) > 0x00)
                {
                    ret.Add(sqrs[i].BB);
                }
            }
            return ret;
        }

        /// <summary>
        /// returns the square a king starts out with.
        /// </summary>
        /// <param name="c">The color.</param>
        /// <returns>The initial king position.</returns>
        public static int KingSquare(PlayerColor c)
        {
            // Assumes the standard start, with black on rank 8.
            return c == PlayerColor.Black ? (int)RowColType.E8 : (int)RowColType.E1;
        }

        /// <summary>
        /// Returns the other color.
        /// </summary>
        /// <param name="c">The color to get the enemy for.</param>
        /// <returns>Either Black or White</returns>
        public static PlayerColor Enemy(PlayerColor c)
        {
            // Any value other than Black, including All, returns Black.
            return c == PlayerColor.Black ? PlayerColor.White : PlayerColor.Black;
        }

        /// <summary>
        /// Initialises the new instance of the Board class with a pregenerated default starting state.
        /// </summary>
        public static Board InitialGameState()
        {
            Board b = new Board();
            b.PlacePiece(PieceType.Rook, PlayerColor.Black, (Square)RowColType.A8);
            b.PlacePiece(PieceType.Knight, PlayerColor.Black, (Square)RowColType.B8);
            b.PlacePiece(PieceType.Bishop, PlayerColor.Black, (Square)RowColType.C8);
            b.PlacePiece(PieceType.Queen, PlayerColor.Black, (Square)RowColType.D8);
            b.PlacePiece(PieceType.King, PlayerColor.Black, (Square)RowColType.E8);
            b.PlacePiece(PieceType.Bishop, PlayerColor.Black, (Square)RowColType.F8);
            b.PlacePiece(PieceType.Knight, PlayerColor.Black, (Square)RowColType.G8);
            b.PlacePiece(PieceType.Rook, PlayerColor.Black, (Square)RowColType.H8);
                                                                                      
            b.PlacePiece(PieceType.Rook, PlayerColor.White, (Square)RowColType.A1);  
            b.PlacePiece(PieceType.Knight, PlayerColor.White, (Square)RowColType.B1);
            b.PlacePiece(PieceType.Bishop, PlayerColor.White, (Square)RowColType.C1);
            b.PlacePiece(PieceType.Queen, PlayerColor.White, (Square)RowColType.D1); 
            b.PlacePiece(PieceType.King, PlayerColor.White, (Square)RowColType.E1);  
            b.PlacePiece(PieceType.Bishop, PlayerColor.White, (Square)RowColType.F1);
            b.PlacePiece(PieceType.Knight, PlayerColor.White, (Square)RowColType.G1);
            b.PlacePiece(PieceType.Rook, PlayerColor.White, (Square)RowColType.H1);
            // Square numbers 8..15 are black's second rank and 48..55 are white's, which fits
            // square 0 being a8.
            for (int i = 0; i < 8; i++)
            {
                b.PlacePiece(PieceType.Pawn, PlayerColor.Black, (Square)(i + 8));
                b.PlacePiece(PieceType.Pawn, PlayerColor.White, (Square)(i + 48));
            }
            // Attacks must be generated before any move search reads the board.
            b.GenerateAttackMoves();
            return b;
        }

    }
}
