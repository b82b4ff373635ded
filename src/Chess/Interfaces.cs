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
    /// These are flag values, so one move can combine several, for example Capture | Check |
    /// PromotePawn = 26; Invalid is 0 and so cannot be tested as a flag.
    /// </summary>
    [Flags]
    public enum MoveResult
    {
        /// <summary>
        /// Saved data holds the numeric text, so renaming a member leaves old saves readable, while
        /// changing its number does not.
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
        /// <summary>
        /// The numbers stored in saves are fixed by XmlEnum; All is not a piece kind and serves as
        /// a catch-all value.
        /// </summary>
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
        /// <summary>
        /// Settable, so one generator can produce sliding moves or single steps.
        /// </summary>
        bool MovesFar { get; set; }
        ArrayList Moves { get; }

        void Generate(Chess.Square sq);
    }
}
