namespace Pwned.Chess.Pieces
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Singleton piece, shaped like King; the default moves of Piece serve it.
    /// </summary>
    public sealed class Rook : Piece
    {
        // dB of possible Rook moves, indexed by the Rook's current position
        private static List<ArrayList> movedb = new List<ArrayList>(64);

        private static readonly Rook instance = new Rook();

        private Rook()
        {
            PieceType = PieceType.Rook;
            Piece.Generator = new RankAndFileMove(new Generator(true));
            this.Init();
        }

        public override List<ArrayList> MoveDB
        {
            get { return movedb; }
        }

        public override PieceType PieceType { get; protected set; }

        public static Rook Instance
        {
            get { return instance; }
        }
    }
}
