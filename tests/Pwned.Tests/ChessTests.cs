/*
 * Tests the chess engine directly through Pwned.Chess.Game, without booting the game. Play turns
 * coordinate strings into moves for MakeMove. Setup builds a custom position piece by piece,
 * derives castling rights from where kings and rooks stand, sets the side to move and regenerates
 * attack moves before wrapping the board in a Game. The tests read MoveResult flags with a bitwise
 * AND and check the board, where PieceType.All marks an empty square, as well as the turn,
 * GameState, Winner and the notation in MoveHistory. Refused moves come out as exceptions of the
 * Dummy types.
 */
using System;
using Pwned.Chess;
using Pwned.Chess.Pieces;
using Xunit;
using static Pwned.Chess.RowColType;

namespace Pwned.Tests
{
    /// <summary>
    /// Chess engine tests, played through Pwned.Chess.Game as the board component calls it.
    /// </summary>
    public class ChessTests
    {
        static Move M(RowColType f, RowColType t) { return new Move(f, t); }

        /// <summary>Plays moves given as "e2e4 e7e5 ..." and returns the last result.</summary>
        static MoveResult Play(Game g, string moves)
        {
            // Only the last move's result is returned, and a refused move throws out of the loop,
            // so the moves after it are not played.
            MoveResult res = MoveResult.Invalid;
            foreach (string s in moves.Split(' '))
            {
                // The first two characters give the from-square and the next two the to-square,
                // parsed ignoring case: "e2e4" becomes E2 to E4.
                res = g.MakeMove(M(Enum.Parse<RowColType>(s.Substring(0, 2), true), Enum.Parse<RowColType>(s.Substring(2, 2), true)));
            }
            return res;
        }

        /// <summary>A game from pieces given as "wKe1 bRa8 ...", with the given side to move.</summary>
        static Game Setup(string pieces, PlayerColor toMove)
        {
            Board b = new Board();
            foreach (string p in pieces.Split(' '))
            {
                // The piece is matched by its initial, B to Bishop and R to Rook for example; N is
                // mapped explicitly because Knight shares its initial with King.
                PieceType t = p[1] == 'N' ? PieceType.Knight : Array.Find(Enum.GetValues<PieceType>(), x => x.ToString()[0] == p[1]);
                // The first character gives the color and the rest gives the square, so "bRa8"
                // puts a black rook on a8.
                b.PlacePiece(t, p[0] == 'w' ? PlayerColor.White : PlayerColor.Black, Enum.Parse<RowColType>(p.Substring(2), true));
            }
            // Castling rights only where king and rook stand at home.
            for (int c = 0; c < 2; c++)
            {
                // Castling rights are indexed by the color's number, the same index the tests use
                // with (int)PlayerColor.White.
                bool home = b.GetPieceAt(Util.KingSquare((PlayerColor)c)) == PieceType.King;
                // The rooks are found by offsets from the king's square: from e1, +3 gives h1 and
                // -4 gives a1.
                b.State.CanCastleKS[c] = home && b.GetPieceAt(Util.KingSquare((PlayerColor)c) + 3) == PieceType.Rook;
                b.State.CanCastleQS[c] = home && b.GetPieceAt(Util.KingSquare((PlayerColor)c) - 4) == PieceType.Rook;
            }
            b.State.WhosTurn = toMove;
            b.State.LastMove = M(A8, A8);
            // Attack moves are generated once every piece is placed, so that valid-move queries
            // and MakeMove see the finished position.
            b.GenerateAttackMoves();
            return new Game(b);
        }

        [Fact]
        public void LegalMoveIsAppliedPassesTheTurnAndIsRecorded()
        {
            Game g = new Game();
            Assert.Equal(MoveResult.Valid, Play(g, "e2e4"));
            Assert.Equal(PieceType.Pawn, g.GameBoard.GetPieceAt(E4));
            Assert.Equal(PieceType.All, g.GameBoard.GetPieceAt(E2));
            Assert.Equal(PlayerColor.Black, g.GameBoard.State.WhosTurn);
            Assert.Equal("e4", Assert.Single(g.MoveHistory).Notation);
        }

        [Fact]
        public void IllegalMovesAreRefusedAndLeaveTheBoard()
        {
            Game g = new Game();
            // A three-square pawn step throws InvalidMoveDummy, and a black move on White's turn
            // throws NotUrTurnDummy; the asserts that follow show that neither attempt changes the
            // board, the turn or the history.
            Assert.Throws<InvalidMoveDummy>(() => g.MakeMove(M(E2, E5)));
            Assert.Throws<NotUrTurnDummy>(() => g.MakeMove(M(E7, E5)));
            Assert.Equal(PieceType.Pawn, g.GameBoard.GetPieceAt(E2));
            Assert.Equal(PlayerColor.White, g.GameBoard.State.WhosTurn);
            Assert.Empty(g.MoveHistory);
        }

        [Fact]
        public void MovesThatLeaveTheKingInCheckAreRefused()
        {
            // The e-file bishop is pinned; the king may not step onto the rook's file either.
            Game g = Setup("wKe1 wBe2 bRe8 bKa8", PlayerColor.White);
            // A move of a pinned piece throws PutsUInCheckDummy, and the pinned piece's valid-move
            // bitboard is already empty.
            Assert.Throws<PutsUInCheckDummy>(() => g.MakeMove(M(E2, D3)));
            Assert.Equal(0UL, g.GameBoard.GetValidMovesBB(E2));
            g = Setup("wKe1 bRe8 bKa8", PlayerColor.White);
            Assert.True(King.IsInCheck(PlayerColor.White, g.GameBoard));
            // When the king is already in check, a move that leaves it in check throws
            // UrInCheckDummy instead; stepping off the file to d1 is valid.
            Assert.Throws<UrInCheckDummy>(() => g.MakeMove(M(E1, E2)));
            Assert.Equal(MoveResult.Valid, g.MakeMove(M(E1, D1)));
        }

        [Fact]
        public void CheckIsReported()
        {
            Game g = new Game();
            MoveResult res = Play(g, "e2e4 f7f6 d1h5");
            // MoveResult is a set of flags, so Check is tested with a bitwise AND rather than with
            // equality.
            Assert.True((res & MoveResult.Check) > 0);
            Assert.True(King.IsInCheck(PlayerColor.Black, g.GameBoard));
            Assert.Equal("Qh5+", g.MoveHistory[2].Notation);
            Assert.Equal(GameStatus.InProgress, g.GameBoard.State.GameState);
        }

        [Fact]
        public void CheckmateEndsTheGameWithTheWinner()
        {
            Game g = new Game();
            MoveResult res = Play(g, "f2f3 e7e5 g2g4 d8h4");
            Assert.True((res & MoveResult.EndGame) > 0);
            Assert.Equal(GameStatus.Checkmate, g.GameBoard.State.GameState);
            Assert.Equal(PlayerColor.Black, g.GameBoard.State.Winner);
        }

        [Fact]
        public void StalemateEndsTheGameWithoutAWinner()
        {
            // After Qg6 the queen and the king on f7 cover g7, g8 and h7, while h8 itself is not
            // attacked: Black has no move and is not in check, so the Check flag is clear and
            // there is no winner.
            Game g = Setup("wKf7 wQg5 bKh8", PlayerColor.White);
            MoveResult res = g.MakeMove(M(G5, G6));
            Assert.True((res & MoveResult.EndGame) > 0);
            Assert.Equal(0, (int)(res & MoveResult.Check));
            Assert.Equal(GameStatus.StaleMate, g.GameBoard.State.GameState);
            Assert.Equal(PlayerColor.All, g.GameBoard.State.Winner);
        }

        [Fact]
        public void CastlingOnBothSidesMovesKingAndRook()
        {
            Game g = Setup("wKe1 wRh1 wRa1 bKe8 bRa8 bRh8", PlayerColor.White);
            // Casting the square to Square and then to ulong gives its bit in the valid-move
            // bitboard.
            Assert.True((g.GameBoard.GetValidMovesBB(E1) & (ulong)(Square)G1) > 0);
            Assert.True((g.MakeMove(M(E1, G1)) & MoveResult.Castle) > 0);
            Assert.Equal(PieceType.Rook, g.GameBoard.GetPieceAt(F1));
            Assert.Equal(PieceType.All, g.GameBoard.GetPieceAt(H1));
            Assert.True((g.MakeMove(M(E8, C8)) & MoveResult.Castle) > 0);
            Assert.Equal(PieceType.King, g.GameBoard.GetPieceAt(C8));
            Assert.Equal(PieceType.Rook, g.GameBoard.GetPieceAt(D8));
            Assert.Equal("O-O", g.MoveHistory[0].Notation);
            Assert.Equal("O-O-O", g.MoveHistory[1].Notation);
            // After castling, both of White's rights are cleared, and Black loses its rights too.
            Assert.False(g.GameBoard.State.CanCastleKS[(int)PlayerColor.White] || g.GameBoard.State.CanCastleQS[(int)PlayerColor.Black]);
        }

        [Fact]
        public void CastlingIsRefusedIntoCheckAndAfterTheRookIsTakenOnItsCorner()
        {
            // The king would land on g1, which the bishop on c5 attacks.
            Game g = Setup("wKe1 wRh1 bKe8 bBc5", PlayerColor.White);
            Assert.Throws<PutsUInCheckDummy>(() => g.MakeMove(M(E1, G1)));
            // The black bishop takes the rook on h1; a new rook on h1 must not castle.
            g = Setup("wKe1 wRh1 wPa2 bKe8 bBc6", PlayerColor.Black);
            // White's a2a3 only passes the move back; the kingside right must already be gone
            // after the rook was taken on its corner.
            Play(g, "c6h1 a2a3");
            Assert.False(g.GameBoard.State.CanCastleKS[(int)PlayerColor.White]);
        }

        [Fact]
        public void EnPassantCapturesThePawnThatPassed()
        {
            Game g = new Game();
            // Black's d-pawn takes two steps past the white pawn on e5, so e5d6 captures it en
            // passant: d5 is emptied and a pawn is recorded as captured on the fifth half-move.
            MoveResult res = Play(g, "e2e4 a7a6 e4e5 d7d5 e5d6");
            Assert.True((res & MoveResult.EnPassentCapture) > 0);
            Assert.Equal(PieceType.All, g.GameBoard.GetPieceAt(D5));
            Assert.Equal(PieceType.Pawn, g.GameBoard.GetPieceAt(D6));
            Assert.Equal(PieceType.Pawn, g.MoveHistory[4].CapturedPieceType);
            // Only right after the double step.
            g = new Game();
            // Play lets the exception from the last move, e5d6, escape.
            Assert.Throws<InvalidMoveDummy>(() => Play(g, "e2e4 a7a6 e4e5 d7d5 h2h3 h7h6 e5d6"));
            // A plain capture in front of a pawn that just took one step leaves that pawn.
            g = new Game();
            // Black's pawn reached d4 with a one-step capture, so e4xd5 must leave it standing.
            res = Play(g, "e2e4 d7d5 d2d4 c7c5 g1f3 c5d4 e4d5");
            Assert.Equal(0, (int)(res & MoveResult.EnPassentCapture));
            Assert.Equal(PieceType.Pawn, g.GameBoard.GetPieceAt(D4));
        }

        [Fact]
        public void PromotionWaitsForTheChosenPiece()
        {
            Game g = Setup("wPa7 wKe1 bKh8", PlayerColor.White);
            Move m = M(A7, A8);
            // Before the piece is chosen MakeMove only flags PromotePawn: the pawn stays on a7,
            // White keeps the move and nothing is recorded.
            MoveResult res = g.MakeMove(m);
            Assert.True((res & MoveResult.PromotePawn) > 0);
            Assert.Equal(PlayerColor.White, g.GameBoard.State.WhosTurn);
            Assert.Equal(PieceType.Pawn, g.GameBoard.GetPieceAt(A7));
            Assert.Empty(g.MoveHistory);
            // CompletePromotion finishes the same move object, puts the knight on a8, passes the
            // turn and records "a8=N".
            g.CompletePromotion(m, PieceType.Knight);
            Assert.Equal(PieceType.Knight, g.GameBoard.GetPieceAt(A8));
            Assert.Equal(PieceType.All, g.GameBoard.GetPieceAt(A7));
            Assert.Equal(PlayerColor.Black, g.GameBoard.State.WhosTurn);
            Assert.Equal("a8=N", Assert.Single(g.MoveHistory).Notation);
        }

        [Fact]
        public void DrawRules()
        {
            // Bare kings after the last piece is taken: drawn at once.
            Game g = Setup("wKe1 wRd2 bKe8 bQd8", PlayerColor.Black);
            // Qxd2 still leaves Black's queen on the board, so the game goes on; Kxd2 leaves the
            // two kings alone, which ends the game as a draw.
            Assert.True((g.MakeMove(M(D8, D2)) & MoveResult.EndGame) == 0);
            Assert.True((g.MakeMove(M(E1, D2)) & MoveResult.EndGame) > 0);
            Assert.Equal(GameStatus.Drawn, g.GameBoard.State.GameState);

            // The third repetition offers a draw; the hundredth quiet half-move gives a claim.
            const string shuffle = "b1b2 g8g7 b2b1 g7g8";
            g = Setup("wKd1 wRb1 bKd8 bRg8", PlayerColor.White);
            // Each shuffle brings both rooks back home, so after eight half-moves the starting
            // position occurs a third time and HasDrawOption is set.
            MoveResult res = Play(g, shuffle + " " + shuffle);
            Assert.True((res & MoveResult.HasDrawOption) > 0);
            // Twenty-two more shuffles add 88 half-moves, for a total of 96, none of which gives a
            // claim.
            for (int i = 8; i < 96; i += 4)
            {
                Assert.Equal(0, (int)(Play(g, shuffle) & MoveResult.HasDrawClaim));
            }
            Assert.Equal(0, (int)(Play(g, "b1b2 g8g7 b2b1") & MoveResult.HasDrawClaim));
            // Three half-moves make 99 without a claim, and g7g8 is the hundredth quiet half-move,
            // which sets HasDrawClaim.
            Assert.True((Play(g, "g7g8") & MoveResult.HasDrawClaim) > 0);

            // A promotion after the claim is reached restarts the count.
            g = Setup("wKd1 wRb1 bKd8 bRg8 bPh2", PlayerColor.White);
            // Twenty-five shuffles make 100 half-moves and end with White to move, so b1b2 is the
            // 101st and carries the claim.
            for (int i = 0; i < 100; i += 4)
            {
                Play(g, shuffle);
            }
            Assert.True((Play(g, "b1b2") & MoveResult.HasDrawClaim) > 0);
            Move m = M(H2, H1);
            g.MakeMove(m);
            // The black pawn's promotion on h1 is completed with a queen, and its result no longer
            // carries the claim.
            Assert.Equal(0, (int)(g.CompletePromotion(m, PieceType.Queen) & MoveResult.HasDrawClaim));
        }
    }
}
