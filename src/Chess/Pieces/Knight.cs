namespace Pwned.Chess.Pieces
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Singleton piece, shaped like King; the default moves of Piece serve it.
    /// </summary>
    public sealed class Knight : Piece
    {
        // dB of possible Knight moves, indexed by the Knight's current position
        private static List<ArrayList> movedb = new List<ArrayList>(64);

        private static readonly Knight instance = new Knight();

        private Knight()
        {
            PieceType = PieceType.Knight;
            Piece.Generator = new KnightMove(new Generator());
            this.Init();
        }

        public override List<ArrayList> MoveDB
        {
            get { return movedb; }
        }

        public override PieceType PieceType { get; protected set; }

        public static Knight Instance
        {
            get { return instance; }
        }
    }
}
