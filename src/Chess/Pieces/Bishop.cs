namespace Pwned.Chess.Pieces
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Singleton piece, shaped like King; the default moves of Piece serve it.
    /// </summary>
    public sealed class Bishop : Piece
    {
        // dB of possible Bishop moves, indexed by the Bishop's current position
        private static List<ArrayList> movedb = new List<ArrayList>(64);

        private static readonly Bishop instance = new Bishop();

        private Bishop()
        {
            PieceType = PieceType.Bishop;
            Piece.Generator = new DiagonalMove(new Generator(true));
            this.Init();
        }

        public override List<ArrayList> MoveDB
        {
            get { return movedb; }
        }

        public override PieceType PieceType { get; protected set; }

        public static Bishop Instance
        {
            get { return instance; }
        }
    }
}
