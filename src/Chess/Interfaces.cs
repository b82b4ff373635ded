/*
 * Declares the shared chess enums for side colors, combinable move outcomes, piece kinds, game
 * states, the 64 square names and time-limit kinds, plus a move-generator contract that works from
 * a square and exposes a list of moves.
 */
using System.Collections;
using System.Xml.Serialization;
using System;
namespace Pwned.Chess
{
    public enum PlayerColor
    {
        White,
        Black,
        All
    }
    /// <summary>
    /// Values are distinct powers of two, so outcomes combine with bitwise OR; a valid capture that
    /// gives check is 1 + 2 + 16 = 19. Invalid is 0, so test it with equality, since
    /// HasFlag(Invalid) is true for any value.
    /// </summary>
    [Flags]
    public enum MoveResult
    {
        /// <summary>
        /// Each XmlEnum name is the member's number as text, so XmlSerializer writes numbers rather
        /// than member names.
        /// </summary>
        [XmlEnum("0")]
        Invalid = 0,
        [XmlEnum("1")]
        Valid = 1,
        [XmlEnum("2")]
        Capture = 2,
        [XmlEnum("4")]
        Castle = 4,
        [XmlEnum("8")]
        PromotePawn = 8,
        [XmlEnum("16")]
        Check = 16,
        [XmlEnum("32")]
        EndGame = 32,
        [XmlEnum("64")]
        EnPassentCapture = 64,
        [XmlEnum("128")]
        HasDrawClaim = 128,
        [XmlEnum("256")]
        HasDrawOption = 256
    }
    public enum PieceType
    {
        [XmlEnum("0")]
        King,
        [XmlEnum("1")]
        Queen,
        [XmlEnum("2")]
        Rook,
        [XmlEnum("3")]
        Bishop,
        [XmlEnum("4")]
        Knight,
        [XmlEnum("5")]
        Pawn,
        /// <summary>
        /// All sits at 6, after the six piece kinds numbered 0 to 5.
        /// </summary>
        [XmlEnum("6")]
        All
    }

    public enum GameStatus
    {
        InProgress,
        Checkmate,
        Resigned,
        Drawn,
        StaleMate
    }
    /// <summary>
    /// Square names, file letter then rank digit; the value is the square number, a8 = 0 to h1 = 63.
    /// </summary>
    public enum RowColType
    {
        A8, B8, C8, D8, E8, F8, G8, H8,
        A7, B7, C7, D7, E7, F7, G7, H7,
        A6, B6, C6, D6, E6, F6, G6, H6,
        A5, B5, C5, D5, E5, F5, G5, H5,
        A4, B4, C4, D4, E4, F4, G4, H4,
        A3, B3, C3, D3, E3, F3, G3, H3,
        A2, B2, C2, D2, E2, F2, G2, H2,
        A1, B1, C1, D1, E1, F1, G1, H1
    }
    public enum TimeLimitType
    {
        Total, 
        TimePerMove, 
        MovesInTime
    }
}
namespace Pwned.Chess.Pieces
{
    public interface IMoveGenerator
    {
        bool MovesFar { get; set; }
        /// <summary>
        /// Moves is a non-generic ArrayList, so callers must cast each entry.
        /// </summary>
        ArrayList Moves { get; }

        void Generate(Chess.Square sq);
    }
}
