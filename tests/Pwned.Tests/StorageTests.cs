/*
 * Checks what the game keeps in the player's save folder. That covers sound options that survive a
 * restart, a damaged settings file replaced by defaults, named board slots that are saved, skipped
 * and deleted, board loading outside trial only, and local stats written after a game and cleared.
 * It also covers the board editor's placing, clearing and side-to-move setting. Files are read
 * through h.PlayerFile and the screen through h.Shows. The restart test gives two harnesses one
 * folder, so the second reads what the first wrote.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Pwned.Chess;
using Xunit;
using static Pwned.Chess.RowColType;

namespace Pwned.Tests
{
    /// <summary>
    /// Options, saved boards, stats and the board editor, kept in the stand-in storage folder.
    /// </summary>
    public class StorageTests
    {
        [Fact]
        public void OptionsAreSavedAndComeBackAfterARestart()
        {
            // A folder made by the test, so both harnesses below can share it.
            string dir = Path.Combine(Path.GetTempPath(), "pwned-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (GameHarness h = new GameHarness(dir))
                {
                    h.ToMainMenu();
                    // Options, then Sound: A steps forward, X back.
                    h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60");
                    // Sound starts at Medium.
                    Assert.True(h.Shows(string.Format(Strings.SoundMenu, Strings.Medium)), h.Screen);
                    h.Play("A", "wait 30");
                    Assert.True(h.Shows(string.Format(Strings.SoundMenu, Strings.High)), h.Screen);
                    // Two presses of X from High step back through Medium to Low.
                    h.Play("X", "wait 30", "X", "wait 30");
                    Assert.True(h.Shows(string.Format(Strings.SoundMenu, Strings.Low)), h.Screen);
                    // The change is already in settings.xml before the harness closes.
                    Assert.Contains("<SoundVolume>Low</SoundVolume>", File.ReadAllText(h.PlayerFile("settings.xml")));
                }
                // A second harness on the same folder reads Low back.
                using (GameHarness h = new GameHarness(dir))
                {
                    h.ToMainMenu();
                    h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60");
                    Assert.True(h.Shows(string.Format(Strings.SoundMenu, Strings.Low)), h.Screen);
                }
            }
            finally
            {
                // finally removes the shared folder whether the asserts pass or fail.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DamagedSettingsFallBackToTheDefaults()
        {
            using (GameHarness h = new GameHarness())
            {
                // The broken file is written before ToMainMenu so the game meets it when it loads
                // storage; its folder is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(h.PlayerFile("settings.xml")));
                File.WriteAllText(h.PlayerFile("settings.xml"), "<Settings><SoundVolume>Loud");
                h.ToMainMenu();
                Assert.True(h.Shows(Strings.Play), h.Screen);
                // The default, Medium, is written back in place of the broken file.
                Assert.Contains("<SoundVolume>Medium</SoundVolume>", File.ReadAllText(h.PlayerFile("settings.xml")));
            }
        }

        [Fact]
        public void SaveBoardNamesASlotAndDeletesIt()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                h.Moves("e2e4 e7e5");
                // The first save goes to slot0.xml.
                h.SaveBoard("my game");
                Assert.True(h.Shows(Strings.BoardSaved), h.Screen);
                Assert.True(File.Exists(h.PlayerFile("slot0.xml")));
                // Back in the save menu and one row down, the slot shows its name and its players;
                // the second name is empty.
                h.Play("B", "wait 60", "A", "wait 60", "DPadDown", "wait 20");
                Assert.True(h.Shows("my game"), h.Screen);
                Assert.True(h.Shows(string.Format(Strings.SomeguyVsSomeguy, "Player1", "")), h.Screen);
                // A cancelled or emptied name saves nothing.
                h.Play("DPadUp", "wait 20", "A");
                h.Play("cancel", "wait 60");
                h.Play("A");
                h.Play("***", "wait 60");
                Assert.False(File.Exists(h.PlayerFile("slot1.xml")));
                // Y on the slot asks, and A deletes it.
                h.Play("DPadDown", "wait 20", "Y", "wait 30");
                Assert.True(h.Shows(Strings.ConfirmDelete), h.Screen);
                h.Play("A", "wait 60");
                // Deleting removes the slot's file and its name from the menu.
                Assert.False(File.Exists(h.PlayerFile("slot0.xml")));
                Assert.False(h.Shows("my game"), h.Screen);
                // With the only profile signed out, the menu comes back for a guest.
                h.Play("signout 1", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.SomeguysBoards, Strings.Guest)), h.Screen);
            }
        }

        [Fact]
        public void LoadBoardIsRefusedInTrialAndRestoresTheGameWhenBought()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // Seven plies ending in White castling king-side, so the saved board holds
                // castling rights.
                h.Moves("e2e4 e7e5 g1f3 b8c6 f1c4 g8f6 e1g1");
                h.SaveBoard("castled");
                // Reset Board; then Load Board, as nothing has moved.
                h.Play("B", "wait 60", "DPadDown", "wait 20", "A", "wait 60", "A", "wait 200");
                Assert.Empty(h.Chess.MoveHistory);
                // Load Board in trial is refused with TrialCantLoad and leaves the board
                // untouched.
                h.Play("B", "wait 60", "DPadUp", "wait 20", "A", "wait 60", "A", "wait 60");
                Assert.True(h.Shows(Strings.TrialCantLoad), h.Screen);
                Assert.Empty(h.Chess.MoveHistory);

                Guide.SimulateTrialMode = false;
                // With trial off the same path loads the slot. The history, side to move, pieces
                // and castling rights all come back: White has castled, and Black still may.
                h.Play("A", "wait 60", "A", "wait 100");
                Board b = h.Chess.GameBoard;
                Assert.Equal(7, h.Chess.MoveHistory.Count);
                Assert.Equal(PlayerColor.Black, b.State.WhosTurn);
                Assert.Equal(PieceType.King, b.GetPieceAt(G1));
                Assert.Equal(PieceType.Rook, b.GetPieceAt(F1));
                Assert.False(b.State.CanCastleKS[(int)PlayerColor.White]);
                Assert.True(b.State.CanCastleKS[(int)PlayerColor.Black]);
            }
        }

        [Fact]
        public void StatsCountAFinishedLocalGameAndClear()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                // The fool's mate mates White after four plies, so the local stats count one
                // started, one finished and one lost.
                h.Moves("f2f3 e7e5 g2g4 d8h4");
                string stats = File.ReadAllText(h.PlayerFile("stats.xml"));
                Assert.Contains("<localStarted>1</localStarted>", stats);
                Assert.Contains("<localFinished>1</localFinished>", stats);
                Assert.Contains("<localLost>1</localLost>", stats);
                // Game Over: My Stats.
                h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.NumLosses, 1)), h.Screen);
                // Y asks first, and A clears, which writes zero losses back to stats.xml.
                h.Play("Y", "wait 30");
                Assert.True(h.Shows(Strings.ConfirmClearStats), h.Screen);
                h.Play("A", "wait 60");
                Assert.Contains("<localLost>0</localLost>", File.ReadAllText(h.PlayerFile("stats.xml")));
            }
        }

        [Fact]
        public void EditBoardPlacesClearsAndSetsTheBoardState()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Edit Board, View Board.
                h.Play("DPadDown", "wait 20", "A", "wait 60", "A", "wait 60");
                Board b = h.Chess.GameBoard;
                // A on an empty square: White, then the second piece (Bishop).
                h.CursorTo(1, "e4");
                h.Play("A", "wait 30", "A", "wait 30", "DPadDown", "wait 20", "A", "wait 60");
                // The placed piece is a white bishop.
                Assert.Equal(PieceType.Bishop, b.GetPieceAt(E4));
                Assert.Equal(PlayerColor.White, b.GetColorAt(E4));
                h.CursorTo(1, "e2");
                // Y clears the square under the cursor; an empty square reads back as
                // PieceType.All.
                h.Play("Y", "wait 30");
                Assert.Equal(PieceType.All, b.GetPieceAt(E2));
                // The piece menu's Cancel places nothing; the menu keeps its last row (Black).
                h.CursorTo(1, "e5");
                h.Play("A", "wait 30", "DPadDown", "wait 20", "A", "wait 30");
                // Cancel is gone from the frame once the piece menu closes.
                Assert.False(h.Shows(Strings.Cancel), h.Screen);
                Assert.Equal(PieceType.All, b.GetPieceAt(E5));
                // Edit menu, Board States: side to move.
                h.Play("B", "wait 60");
                Assert.True(h.Shows("Board States"), h.Screen);
                // Four rows down is Board States; the first A opens it and the second switches the
                // side to move from White to Black.
                h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60", "A", "wait 30");
                Assert.Equal(PlayerColor.Black, b.State.WhosTurn);
                Assert.True(h.Shows(string.Format(Strings.WhosTurn, "Black")), h.Screen);
            }
        }
    }
}
