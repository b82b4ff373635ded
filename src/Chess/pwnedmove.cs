using System;
using System.Collections.Generic;
using System.Linq;

namespace Pwned.Chess
{
    /// <summary>
    /// A Move is a struct containing where a player moved from (i.e. FromSquare)
    /// and where a player moved to (i.e. ToSquare), along with statistics on the move
    /// and more useful information.
    /// </summary>
    public struct Move 
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Move"/> struct
        /// with the specified FromSq and ToSq.
        /// </summary>
        /// <param name="f">The Square this move starts from.</param>
        /// <param name="t">The Square this move goes to.</param>
        public Move(Square f, Square t)
            : this()
        {
            // The other fields keep their defaults; PromotePiece starts at the enum default, and
            // Notate adds a promotion suffix whenever it is not King.
            From = f;
            To = t;
        }

        /// <summary>
        /// Gets or sets the TimeTaken to complete this move.
        /// </summary>
        public TimeSpan TimeTaken { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        public MoveResult Result { get; set; }

        /// <summary>
        /// Gets or sets the Square being moved to.
        /// </summary>
        public Square To { get; set; }

        /// <summary>
        /// Gets or sets the Square being moved From.
        /// </summary>
        public Square From { get; set; }

        /// <summary>
        /// Gets or sets the Piece to be promoted to from pawn (if any).
        /// </summary>
        public PieceType PromotePiece { get; set; }

        /// <summary>
        /// A notatial representation of this move.
        /// </summary>
        public string Notation { get; set; }

        /// <summary>
        /// Gets or sets the Square of the captured piece.
        /// </summary>
        public Square CapturedSquare { get; set;}

        /// <summary>
        /// Gets or sets the captured piece type.
        /// </summary>
        public PieceType CapturedPieceType { get; set; }

        /// <summary>
        /// Gets or sets the color of the captured piece.
        /// </summary>
        public PlayerColor CapturedPlayerColor { get; set;}

        /// <summary>
        /// Generates the notation of this move.
        /// </summary>
        /// <param name="b">The board to generate notation of
        /// with regards to this move.</param>
        public void  Notate(Board b)
        {
            // This must run before the move is applied to the board, because it reads the moving
            // piece from From.
            PieceType type = b.GetPieceAt(From);
            // Most pieces use their type name's first letter; Knight would clash with King and
            // becomes N, and pawns get no letter.
            Notation = type.ToString()[0].ToString(); 
            if (type == PieceType.Knight)
                Notation = "N";
            else if (type == PieceType.Pawn)
                Notation = "";
            switch (type)
            {
                case PieceType.King:
                case PieceType.Pawn:
                    break;
                default:
                    // PlayerColor.All on From appears to mean an empty square; then no
                    // disambiguation is tried.
                    if (b.GetColorAt(From) != PlayerColor.All)
                    {
                        // Looks for other pieces of the same colour and type that can also reach
                        // To, so the source can be told apart.
                        ulong l = b.GetBB(b.GetColorAt(From), type);
                        int m = 0;
                        for (int i = 0; i < 64; i++)
                        {
                            if ((int)From == i)
                                continue;
                            ulong sb = Util.Squares[i];
                            if ((sb & l) > 0 && (b.GetValidMovesBB((Square)i) & (ulong)To) > 0)
                            {
                                // m ranks how much of the source square is needed: 1 adds the file
                                // letter, 2 adds the rank digit, 3 adds the full square.
                                if (((int)From % 8) != (i % 8))
                                {
                                    // Differing files never lower m; file only is used when that
                                    // is enough.
                                    m = (m < 1) ? 1 : m;
                                }
                                else if (((int)From / 8) != (i / 8))
                                {
                                    m = 2;
                                }
                                else
                                {
                                    m = 3;
                                    // Once the full square is needed nothing more can be added, so
                                    // the scan stops.
                                    break;
                                }
                            }
                        }
                        // Example: rooks on a1 and a5 that can both reach a3 share a file, so m =
                        // 2 and a1 to a3 is written R1a3.
                        if (m == 1)
                            Notation += Util.Squares[(int)From].ToString()[0];
                        else if (m == 2)
                            Notation += Util.Squares[(int)From].ToString()[1];
                        else if (m == 3)
                            Notation += Util.Squares[(int)From].ToString();
                    }
                    break;
            }
            // A capture is written only when To holds a piece of the other colour; an en passant
            // target square is empty, so it gets no x here.
            if (b.GetColorAt(To) != PlayerColor.All && b.GetColorAt(To) != b.GetColorAt(From))
            {
                // A pawn capture takes its source file letter, e.g. exd5.
                if(type == PieceType.Pawn)
                    Notation += From.ToString()[0];
                Notation += "x";
            }
            Notation = Notation + To.ToString();
            // King is used as the marker for "no promotion", since a pawn can never promote to a
            // king.
            if (PromotePiece != PieceType.King)
            {
                Notation += '=';
                if (PromotePiece == PieceType.Knight)
                    Notation += 'N';
                else
                Notation += PromotePiece.ToString()[0];
            }
        }

        /// <summary>
        /// Completes the notation with species that could not be added from the scope of
        /// this class obviously.
        /// </summary>
        public void CompleteNotate()
        {
            // Castling replaces everything Notate built. The side comes from the king's direction:
            // From above To means it moved toward a lower square number.
            if ((Result & MoveResult.Castle) > 0)
            {
                if ((int)From - (int)To > 0)
                {
                    Notation = "O-O-O";
                }
                else
                {
                    Notation = "O-O";
                }
            }

            // Check is added after castling notation, so a castling move that gives check ends
            // with +.
            if ((Result & MoveResult.Check) > 0)
            {
                Notation += "+";
            }         
        }
    }

    /// <summary>
    /// A list of Bitboards, for preventing the duplication of large amounts of code.
    /// </summary>
    public class BitBoardList : List<ulong>
    {
        /// <summary>
        /// Collapses the list into a single bitboard, or mask.
        /// This is mostly just useful for end users.
        /// </summary>
        /// <returns>The list of this bitboardlist merged into one bitboard.</returns>
        public ulong Flatten()
        {
            // An empty list gives 0, the empty bitboard.
            ulong ret = 0x00;
            foreach (ulong b in this)
            {
                ret |= b;
            }
            return ret;
        }
    }

    /// <summary>
    /// A pair of moves made by black and white respectively.
    /// </summary>
    public class MovePair
    {
        /// <summary>
        /// Initializes a new instance of the MovePair class with the specified move.
        /// </summary>
        /// <param name="move">The move that white made.</param>
        public MovePair(Move move)
        {
            // BlacksMove stays at its default until black's reply is set.
            WhitesMove = move;
        }

        /// <summary>
        /// Gets or sets the moves black made.
        /// </summary>
        public Move BlacksMove { get; set; }

        /// <summary>
        /// Gets or sets the move white made.
        /// </summary>
        public Move WhitesMove { get; set; }

    }

    /// <summary>
    /// Encapsulates query based information about a square on a chess board,
    /// including ordinal position, as well as the mask in bitboard form.
    /// </summary>
    public struct Square
    {
        /// <summary>
        /// Holds the one-bit mask 1 &lt;&lt; integer; both fields describe the same square.
        /// </summary>
        private ulong bitboard;
        private int integer;

        /// <summary>
        /// Initializes a new instance of the Square struct with the specified
        /// square number, between 0 and 63 inclusive.
        /// </summary>
        /// <param name="i">The square number, between 0 and 63.</param>
        public Square(int i)
        {
            // Out-of-range numbers are quietly changed to square 0, not rejected.
            if (i > 63 || i < 0)
                i = 0;
            int c = i;
            ulong b = 1;
            // Repeated doubling builds 2^i, e.g. i = 3 gives mask 8.
            while (c > 0)
            {
                b *= 2;
                c--;
            }
            this.bitboard = b;
            this.integer = i;
        }

        /// <summary>
        /// Provides a string representation of this square.
        /// </summary>
        /// <returns>A string representation of this square.</returns>
        public override string ToString()
        {
            // The name comes from RowColType, in lower case, e.g. e4; Notate depends on character
            // 0 being the file and character 1 being the rank.
            return ((RowColType)integer).ToString().ToLower();
        }

        /// <summary>
        /// Gets or sets the mask that is this square.
        /// </summary>
        public ulong BB
        {
            get { return bitboard; }
            // The setter can leave BB and SqNum out of step; the conversion operators read only
            // one of them.
            set { bitboard = value; }
        }
        /// <summary>
        /// Gets or sets the ordinal square number that
        /// this square is.
        /// </summary>
        public int SqNum
        {
            get { return integer; }
            set { integer = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this square is a dark square.
        /// </summary>
        public bool IsDarkSq
        {
            get {
                // a is the rank index and f is the file index; the square is dark when exactly one
                // of them is odd.
                int a = integer / 8;
                int f = integer % 8;
                bool b = false;
                if (f % 2 > 0) b = true; 
                if (a % 2 > 0) b = !b; 
                return b; }
        }

        /// <summary>
        /// Shifts the square according to the ordinal number i.
        /// </summary>
        /// <param name="s">The square to shift.</param>
        /// <param name="i">The amount to shift it by.</param>
        /// <returns>A shifted instance of square shifted i squares away.</returns>
        public static Square operator +(Square s, int i)
        {
            // Indexes the shared table, so the result must stay within 0..63 or the index goes out
            // of range; there is no wrap across ranks.
            return Util.Squares[s.integer + i];
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Square"/> to <see cref="System.UInt64"/>.
        /// </summary>
        /// <param name="s">The square to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator ulong(Square s)
        {
            return s.bitboard;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Square"/> to <see cref="System.Int32"/>.
        /// </summary>
        /// <param name="s">The square to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator int(Square s)
        {
            return s.integer;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Square"/> to <see cref="RowColType"/>.
        /// </summary>
        /// <param name="s">The square to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator RowColType(Square s)
        {
            return (RowColType)s.integer;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.Int32"/> to <see cref="Square"/>.
        /// </summary>
        /// <param name="i">The integer to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Square(int i)
        {
            return Util.Squares[i];
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="RowColType"/> to <see cref="Square"/>.
        /// </summary>
        /// <param name="rc">The rowcoltype to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Square(RowColType rc)
        {
            return Util.Squares[(int)rc];
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.UInt64"/> to <see cref="Square"/>.
        /// </summary>
        /// <param name="u">The ulong to convert.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public static implicit operator Square(ulong u)
        {
            // Only single-bit masks found in the map convert; any other value throws
            // KeyNotFoundException.
            return Util.Squares[Util.map[u]];
        }
    }
}
