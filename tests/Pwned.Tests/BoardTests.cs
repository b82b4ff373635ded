/*
 * Boots the whole game for each test through GameHarness, plays pad input lines into it and checks
 * both the chess engine's state and the strings drawn in the last frame. Most tests go through
 * StartLocalGame, which seats pad 1 as White and pad 2 as Black. Moves are then played with Moves
 * or Move, which steer each pad's cursor square by square and press A. Some tests edit
 * Chess.GameBoard directly and call GenerateAttackMoves after the edits, before the cursor plays
 * the next move. Disposing the harness at the end of each test ends its network session and
 * deletes its temporary save folder.
 */
using System;
using Microsoft.Xna.Framework;
using Pwned.Chess;
using Pwned.Chess.Pieces;
using Xunit;
using static Pwned.Chess.RowColType;

namespace Pwned.Tests
{
    /// <summary>
    /// Playing chess on the booted game: single player, a local two-player game, its end and the
    /// board's menus, all through pad input lines.
    /// </summary>
    public class BoardTests
    {
        [Fact]
        public void SinglePlayerComputerAnswersInCheckAndAfterAPromotion()
        {
            using (GameHarness h = new GameHarness())
            {
                // Pad 2 is connected before the menus are reached, so that it can take a seat in
                // the lobby.
                h.Play("connect 2");
                h.ToMainMenu();
                // Play, Single Player Game, Newbie; in the lobby pad 2 takes Black, then pad 1
                // White, which unseats pad 2, and pad 1 starts.
                h.Play("A", "wait 60", "A", "wait 60", "A", "wait 60", "2 DPadRight", "wait 10", "DPadLeft", "wait 10", "A", "wait 200");
                // In single player the board reports Black's index as 0, the same as pad 1, while
                // the player's own color is White.
                Assert.True(h.Board.IsSinglePlayer);
                Assert.Equal(0, h.Board.BlackPlayerIndex);
                Assert.Equal(PlayerColor.White, h.Board.PlayerColor);
                // Lay the e-file bishop's path open and the black king bare, so Bb5 gives check.
                h.Chess.GameBoard.ClearSquare(E2);
                h.Chess.GameBoard.ClearSquare(D7);
                // This is called after the direct edits, so that the engine's attack moves match
                // the edited position before the cursor tries Bb5.
                h.Chess.GameBoard.GenerateAttackMoves();
                h.Move(1, "f1b5");
                // Move already runs 150 frames after pressing A, so the computer may have answered
                // by now; the check is therefore accepted either still standing or already
                // answered, with two moves in the history.
                Assert.True(King.IsInCheck(PlayerColor.Black, h.Chess.GameBoard) || h.Chess.MoveHistory.Count == 2);
                // After 200 more frames the computer has replied, Black is out of check and the
                // status bar waits for pad 1's profile again.
                h.Play("wait 200");
                Assert.Equal(2, h.Chess.MoveHistory.Count);
                Assert.False(King.IsInCheck(PlayerColor.Black, h.Chess.GameBoard));
                Assert.Equal(PlayerColor.White, h.Chess.GameBoard.State.WhosTurn);
                Assert.True(h.Shows(string.Format(Strings.WaitingForSomeguyToMove, "Player1")), h.Screen);

                // After a promotion the computer answers once the piece is chosen.
                Board b = h.Chess.GameBoard;
                // H8 is emptied so that the new pawn on h7 can step straight forward onto it; h7h8
                // is a plain advance, not a capture.
                b.ClearSquare(H8);
                b.PlacePiece(PieceType.Pawn, PlayerColor.White, H7);
                b.GenerateAttackMoves();
                h.Move(1, "h7h8");
                // A takes the menu's first entry, which the next assertion shows to be Queen; the
                // wait lets the computer answer, which makes four moves in the history.
                h.Play("A", "wait 200");
                Assert.Equal(PieceType.Queen, b.GetPieceAt(H8));
                Assert.Equal(4, h.Chess.MoveHistory.Count);
                Assert.Equal(PlayerColor.White, b.State.WhosTurn);

                // With the player's profile gone, White's name (for the check banner and saved
                // slots) is the only one signed in, on pad 2.
                h.Play("signin 2", "signout 1", "wait 60");
                Assert.Equal("Player2", h.Board.WhitePlayerName);
            }
        }

        [Fact]
        public void LocalTwoPlayerGameAlternatesWithCaptureAndCheckBanner()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                Assert.Equal(0, h.Board.WhitePlayerIndex);
                Assert.Equal(1, h.Board.BlackPlayerIndex);
                // The two pads alternate because Moves picks pad 1 or pad 2 from the side to move;
                // Qh5 checks along the diagonal that f6 opened.
                h.Moves("e2e4 f7f6 d1h5");
                Assert.True(h.Shows(string.Format(Strings.SomeguyIsInCheck, "guest")), h.Screen);
                h.Moves("g7g6 h5g6");
                // The notation marks a check with + and a capture with x, as in Qxg6+.
                Assert.Equal("e4 f6 Qh5+ g6 Qxg6+", string.Join(" ", h.Chess.MoveHistory.ConvertAll(m => m.Notation)));
                Assert.True(h.Shows(string.Format(Strings.WaitingForSomeguyToMove, "Player1's Guest")), h.Screen);
            }
        }

        [Fact]
        public void ThreatenedPieceIsTintedRedOverItsCapture()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // Black's d5 pawn is attacked and can take on e4, a higher square index.
                h.Moves("e2e4 d7d5 b1c3");
                // The tint array is indexed by the square's RowColType value, and its X component
                // is the red part of the tint.
                Assert.True(Highlighter.meshTintColor[(int)D5].X > 0.5f);
            }
        }

        [Fact]
        public void IllegalMoveIsRefusedAndThePieceStays()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // From e2 a pawn can reach e5 only in three steps, so the move is refused: nothing
                // is recorded, the pawn stays on e2 and White keeps the move.
                h.Move(1, "e2e5");
                Assert.Empty(h.Chess.MoveHistory);
                Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(E2));
                Assert.Equal(PlayerColor.White, h.Chess.GameBoard.State.WhosTurn);
            }
        }

        [Fact]
        public void PromotionMenuPlacesTheChosenPiece()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // White's a-pawn captures on b5, a6 and b7 and then takes the rook on a8, which
                // reaches the last rank and opens the promotion menu; the turn stays with White
                // until a piece is chosen.
                h.Moves("a2a4 b7b5 a4b5 a7a6 b5a6 c8b7 a6b7 b8c6 b7a8");
                Assert.True(h.Shows(Strings.Knight) && h.Shows(Strings.Queen), h.Screen);
                Assert.Equal(PlayerColor.White, h.Chess.GameBoard.State.WhosTurn);
                // Two steps down from the first entry select the third, which the assertions show
                // to be Knight; the move is then recorded as the ninth half-move.
                h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 150");
                Assert.Equal(PieceType.Knight, h.Chess.GameBoard.GetPieceAt(A8));
                Assert.Equal(PlayerColor.Black, h.Chess.GameBoard.State.WhosTurn);
                Assert.Equal("bxa8=N", h.Chess.MoveHistory[8].Notation);
            }
        }

        [Fact]
        public void CheckmateShowsGameOverAndBReturnsToTheBoard()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // After four half-moves Black's queen mates on h4, and the game-over menu offers
                // History, Restart Game and Leave Session.
                h.Moves("f2f3 e7e5 g2g4 d8h4");
                string title = string.Format(Strings.CheckmateColorWins, "Black");
                Assert.True(h.Shows(title) && h.Shows(Strings.History) && h.Shows(Strings.RestartGame) && h.Shows(Strings.LeaveSession), h.Screen);
                // B closes that menu without restarting, so the board is visible again.
                h.Play("B", "wait 60");
                Assert.False(h.Shows(Strings.RestartGame), h.Screen);
                Assert.True(h.Board.Visible);
            }
        }

        [Fact]
        public void StalemateEndsTheGame()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // These nineteen half-moves end with Black to move, not in check and with no legal
                // move.
                h.Moves("e2e3 a7a5 d1h5 a8a6 h5a5 h7h5 h2h4 a6h6 a5c7 f7f6 c7d7 e8f7 d7b7 d8d3 b7b8 d3h7 b8c8 f7g6 c8e6");
                Assert.Equal(GameStatus.StaleMate, h.Chess.GameBoard.State.GameState);
                Assert.True(h.Shows(Strings.Stalemate), h.Screen);
            }
        }

        [Fact]
        public void ResignFromTheMainMenuEndsTheGame()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                h.Moves("e2e4 e7e5");
                // Main menu: Save Board, Reset Board, Resign; then confirm.
                h.Play("B", "wait 60", "DPadDown", "wait 10", "DPadDown", "wait 10", "A", "wait 60");
                Assert.True(h.Shows(Strings.ConfirmResignation), h.Screen);
                // A confirms. It is White's move and pad 1 resigns, so Black is named the winner.
                h.Play("A", "wait 120");
                Assert.Equal(GameStatus.Resigned, h.Chess.GameBoard.State.GameState);
                Assert.True(h.Shows(string.Format(Strings.ResignationColorWins, "Black")), h.Screen);
            }
        }

        [Fact]
        public void DrawOfferIsAskedOfTheOtherPadWhoRejectsOrAccepts()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                h.Moves("e2e4 e7e5");
                // Input lines without a pad number go to pad 1, as "1" does here; three steps down
                // from Save Board reach Offer Draw.
                h.Play("1 B", "wait 60", "1 DPadDown", "wait 20", "1 DPadDown", "wait 20", "1 DPadDown", "wait 20", "1 A", "wait 60");
                Assert.True(h.Shows(Strings.ConfirmDraw), h.Screen);
                // Pad 1 can't answer its own offer.
                h.Play("A", "wait 30");
                Assert.True(h.Shows(Strings.ConfirmDraw), h.Screen);
                // Pad 2 turns the offer down with B, so the game goes on and pad 1 can still move.
                h.Play("2 B", "wait 60");
                Assert.Equal(GameStatus.InProgress, h.Chess.GameBoard.State.GameState);
                h.Move(1, "g1f3");
                Assert.Equal(3, h.Chess.MoveHistory.Count);
                // The menu keeps its selection on Offer Draw.
                h.Play("2 B", "wait 60", "2 A", "wait 60", "1 A", "wait 120");
                Assert.Equal(GameStatus.Drawn, h.Chess.GameBoard.State.GameState);
                Assert.True(h.Shows(Strings.ItsADraw), h.Screen);
            }
        }

        [Fact]
        public void ThirdRepetitionOffersADrawClaim()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // Both knights go out and back twice, so the starting position occurs a third time
                // after the eighth half-move.
                h.Moves("g1f3 g8f6 f3g1 f6g8 g1f3 g8f6 f3g1 f6g8");
                Assert.True(h.Shows("Draw can be claimed"), h.Screen);
                // A accepts the claim that is offered.
                h.Play("A", "wait 120");
                Assert.Equal(GameStatus.Drawn, h.Chess.GameBoard.State.GameState);
                Assert.True(h.Shows(Strings.ItsADraw), h.Screen);
            }
        }

        [Fact]
        public void DuringPlayMenuHistoryResetAndCheatCode()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                h.Moves("e2e4 e7e5");
                // PlayFor runs only 30 of the 60 frames for which RightShoulder is held, so the
                // history overlay is read while the button is still down.
                h.PlayFor(30, "RightShoulder 60");
                Assert.True(h.Shows("1. e4 - e5"), h.Screen);
                // Once the button is released, B opens the main menu over the board, and the
                // second B closes it, which leaves the board enabled again.
                h.Play("wait 60", "B", "wait 60");
                Assert.True(h.Shows(Strings.MainMenuTitle) && h.Shows(Strings.ResetBoard), h.Screen);
                h.Play("B", "wait 60");
                Assert.False(h.Shows(Strings.MainMenuTitle), h.Screen);
                Assert.True(h.Board.Enabled);
                // Reset Board, confirmed.
                h.Play("B", "wait 60", "DPadDown", "wait 10", "A", "wait 60", "A", "wait 200");
                Assert.Empty(h.Chess.MoveHistory);
                Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(E2));
                // The cheat code runs the camera animation, which hides the status bar.
                foreach (string b in "DPadUp DPadUp DPadDown DPadDown DPadLeft DPadRight DPadLeft DPadRight B A Back Start".Split(' '))
                {
                    // Each button is its own Play call, so every press is held and released, and
                    // is followed by at least ten idle frames before the next one.
                    h.Play("2 " + b);
                }
                // The harness sets Animating to false when it is built, so true here comes only
                // from the cheat code.
                Assert.True(Pwned.Animating);
                Assert.False(h.Shows(string.Format(Strings.WaitingForSomeguyToMove, "Player1")), h.Screen);
            }
        }

        [Fact]
        public void TimedMessageBoxCallsItsCallbackWhenTimeRunsOut()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                bool called = false;
                // The message box is taken from the game's services, just as the harness fetches
                // the board and the network.
                IPwnedMessageBox box = (IPwnedMessageBox)h.Game.Services.GetService(typeof(IPwnedMessageBox));
                box.Activate(PlayerIndex.One, "Waiting", 1, (o, e) => called = true);
                // Ninety frames run past the time given to Activate, so the callback fires and the
                // box is no longer drawn.
                h.Play("wait 90");
                Assert.True(called);
                Assert.False(h.Shows("Waiting"), h.Screen);
            }
        }
    }
}
