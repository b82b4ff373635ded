namespace Pwned.Chess.Pieces
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Singleton piece, shaped like King; the default moves of Piece serve it.
    /// </summary>
    public sealed class Queen : Piece
    {
        // dB of possible Queen moves, indexed by the Queen's current position
        private static List<ArrayList> movedb = new List<ArrayList>(64);

        private static readonly Queen instance = new Queen();

        private Queen()
        {
            PieceType = PieceType.Queen;
            Piece.Generator = new DiagonalMove(new RankAndFileMove(new Generator(true)));
            this.Init();
        }

        public override List<ArrayList> MoveDB
        {
            get { return movedb; }
        }

        public override PieceType PieceType { get; protected set; }

        public static Queen Instance
        {
            get { return instance; }
        }
    }
}
