/*
 * Runs the game through GameHarness against a NetPeer in the same process, which hosts or joins
 * the game's session and sends or reads its packet tags. The tests cover hosting, finding, moves
 * in both directions, draw and resign messages, kicking, stats, highlighting, restarts and the
 * Live entries. PlayMenu opens a Play-menu entry by index: entry 2 hosts and entry 3 finds. When
 * the peer joins, the game's session must come up first; when the peer hosts, it must be up before
 * the find entry runs. Peers that are not held in a using block get an explicit Dispose, so the
 * harness stops calling their Update each frame.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Pwned.Chess;
using Xunit;
using static Pwned.Chess.RowColType;

namespace Pwned.Tests
{
    /// <summary>
    /// System Link and Live: the booted game against a peer the test drives over the stand-in's
    /// sessions on this machine.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>Main menu, Play, then the given entry of the Play menu.</summary>
        internal static void PlayMenu(GameHarness h, int entry)
        {
            // Each press waits so the menu settles before the next one; the final A waits longer,
            // 120, because hosting or finding a session follows it.
            h.ToMainMenu();
            h.Play("A", "wait 60");
            for (int i = 0; i < entry; i++)
            {
                h.Play("DPadDown", "wait 20");
            }
            h.Play("A", "wait 120");
        }

        /// <summary>
        /// In a hosted game the peer joins as White, moves travel both ways, and Black mates with
        /// the fool's mate f2f3 e7e5 g2g4 d8h4.
        /// </summary>
        [Fact]
        public void HostedSystemLinkGameSendsMovesBothWaysToTheEnd()
        {
            using (GameHarness h = new GameHarness())
            {
                PlayMenu(h, 2);
                using (NetPeer peer = NetPeer.Join(h))
                {
                    // The host's menu stays up until B resumes the game.
                    h.Play("wait 120", "B", "wait 60");
                    // On the join, the host sends its bossWins packet.
                    Assert.Contains("bossWins", peer.Received);
                    // The host plays Black, so the peer moves first.
                    Assert.Equal(PlayerColor.Black, h.Board.PlayerColor);
                    peer.Move(F2, F3);
                    Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(F3));
                    Assert.True(h.Shows(Strings.ItsYourTurn), h.Screen);
                    h.Move(1, "e7e5");
                    // destclick is the last packet of a move, so its arrival shows the whole move
                    // went out.
                    Assert.Contains("destclick", peer.Received);
                    peer.Move(G2, G4);
                    h.Move(1, "d8h4");
                    Assert.Equal(GameStatus.Checkmate, h.Chess.GameBoard.State.GameState);
                    Assert.True(h.Shows(Strings.CheckmateYouWin), h.Screen);
                    // Received keeps only packets from the game, because the peer skips its own
                    // senders, so the two destclick tags are this side's two moves.
                    Assert.Equal(2, peer.Received.FindAll(t => t == "destclick").Count);

                    // Spying on the other side's camera still sends this side's own camera.
                    IPwnedCamera camera = (IPwnedCamera)h.Game.Services.GetService(typeof(IPwnedCamera));
                    // RemoteIndex 0 with a remote position puts the camera into spying on the
                    // other side.
                    camera.RemoteIndex = 0;
                    camera.RemotePosition = new Vector3(0, 7.6f, -8.5f);
                    // Received is cleared so that only the packets caused by the stick move below
                    // are counted.
                    peer.Received.Clear();
                    h.Play("LeftStick 5", "wait 30");
                    Assert.NotEmpty(peer.Received.FindAll(t => t.StartsWith("updatecamera")));
                    // No updatecamera carries 0, the RemoteIndex set above, so what is sent is
                    // this side's own camera.
                    Assert.DoesNotContain("updatecamera 0", peer.Received);
                }
            }
        }

        /// <summary>
        /// With no session, the find screen says so. Once the peer hosts, finding again joins its
        /// session at once, and the game, White here, trades a move each way.
        /// </summary>
        [Fact]
        public void FindSystemLinkGameSaysNoneOrJoinsTheOnlyOne()
        {
            using (GameHarness h = new GameHarness())
            {
                PlayMenu(h, 3);
                Assert.True(h.Shows(Strings.NoSessionsFound), h.Screen);
                // A closes the no-sessions message; the A further down runs the find again.
                h.Play("A", "wait 60");
                using (NetPeer peer = NetPeer.Host(h))
                {
                    // Find again: the only session is joined at once.
                    h.Play("A", "wait 120");
                    // The joined game waits in its lobby for A to sit down.
                    Assert.True(h.Shows("to sit down"), h.Screen);
                    h.Play("A", "wait 60");
                    // The peer starts the game only after this side has sat down.
                    peer.Session.StartGame();
                    h.Play("wait 60");
                    // h.Network.Network is the game's own session, and both gamers are now in it.
                    Assert.Equal(2, h.Network.Network.AllGamers.Count);
                    Assert.True(h.Shows(Strings.ItsYourTurn), h.Screen);
                    h.Move(1, "e2e4");
                    Assert.Contains("destclick", peer.Received);
                    peer.Move(E7, E5);
                    Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(E5));
                }
            }
        }

        /// <summary>
        /// The other side offers a draw, which is rejected, and then resigns while this side's pad
        /// is out.
        /// </summary>
        [Fact]
        public void OtherSideOffersADrawAndResigns()
        {
            using (GameHarness h = new GameHarness())
            {
                PlayMenu(h, 2);
                // The peer is not held in a using block, so Dispose is called at the end of the
                // test.
                NetPeer peer = NetPeer.Join(h);
                h.Play("wait 120");
                // A draw offer from the other side, rejected with B.
                peer.Send("offerdraw", 0);
                Assert.True(h.Shows(Strings.ConfirmDraw), h.Screen);
                h.Play("B", "wait 60");
                // Rejecting with B makes the game send rejectdraw back.
                Assert.Contains("rejectdraw", peer.Received);
                // The other side resigns while this side's pad is out; the game is over, so its
                // disconnect overlay goes.
                h.Play("disconnect 1", "wait 30");
                Assert.True(h.Shows("There is a problem with controller one"), h.Screen);
                peer.Send("resign", 0);
                Assert.True(h.Shows(string.Format(Strings.SomeguyResigned, "Player2")), h.Screen);
                Assert.Equal(GameStatus.Resigned, h.Chess.GameBoard.State.GameState);
                // Pad 1 is still disconnected, yet the overlay is gone once the game is over.
                Assert.False(h.Shows("There is a problem with controller"), h.Screen);
                peer.Dispose();
            }
        }

        /// <summary>
        /// The host kicks the joined peer through a confirm prompt. A second peer then joins and
        /// leaves by itself, and the game reports it.
        /// </summary>
        [Fact]
        public void HostKicksTheOtherSideAndSeesTheNextOneLeave()
        {
            using (GameHarness h = new GameHarness())
            {
                PlayMenu(h, 2);
                NetPeer peer = NetPeer.Join(h);
                h.Play("wait 120");
                Assert.True(h.Shows(Strings.KickOpponent), h.Screen);
                // Steps down at most 8 times, until Kick Opponent is the selected entry.
                for (int i = 0; i < 8 && !StandInFrameSelects(h, Strings.KickOpponent); i++)
                {
                    h.Play("DPadDown", "wait 20");
                }
                h.Play("A", "wait 60");
                Assert.True(h.Shows(Strings.ConfirmKick), h.Screen);
                h.Play("A", "wait 120");
                // peer.Ended, set by the peer's SessionEnded handler, records that it was removed
                // by the host.
                Assert.Equal(Microsoft.Xna.Framework.Net.NetworkSessionEndReason.RemovedByHost, peer.Ended);
                // Only the host's own gamer is left in the session.
                Assert.Single(h.Network.Network.AllGamers);
                peer.Dispose();

                // The next one leaves by itself.
                peer = NetPeer.Join(h);
                h.Play("wait 120");
                Assert.Equal(2, h.Network.Network.AllGamers.Count);
                // Disposing the peer's session makes it leave; the game then names Player2 as gone
                // and is back to one gamer.
                peer.Dispose();
                h.Play("wait 60");
                Assert.True(h.Shows(string.Format(Strings.MessageGamerLeft, "Player2")), h.Screen);
                Assert.Single(h.Network.Network.AllGamers);
            }
        }

        /// <summary>
        /// The peer hosts and the game joins. Stats are asked for and answered in both directions,
        /// and the host's highlight and restart packets change this side's board.
        /// </summary>
        [Fact]
        public void StatsGoBothWaysAndTheHostSetsHighlightingAndRestarts()
        {
            using (GameHarness h = new GameHarness())
            {
                // The peer hosts before the find entry runs.
                NetPeer peer = NetPeer.Host(h);
                PlayMenu(h, 3);
                // A sits down before the peer starts the game.
                h.Play("A", "wait 60");
                peer.Session.StartGame();
                h.Moves("e2e4");
                // requeststats makes the game show that it is sending and answer with a
                // statsresponse packet.
                peer.Send("requeststats");
                Assert.True(h.Shows(Strings.SendingYourStatsToTheOtherPlayer), h.Screen);
                Assert.Contains("statsresponse", peer.Received);
                // The other side's counts: Live, System Link, then local, six each.
                peer.Send("statsresponse", 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18);
                Assert.True(h.Shows(string.Format(Strings.NumWins, 3)) && h.Shows(string.Format(Strings.NumGamesFinished, 8)), h.Screen);
                // Y on the opponent's stats does not offer to clear this player's own.
                h.Play("Y", "wait 30");
                Assert.False(h.Shows(Strings.ConfirmClearStats), h.Screen);
                // B leaves the stats screen before the host's next packets arrive.
                h.Play("B", "wait 60");
                // The enum's int value travels after the tag and becomes the board's highlight
                // rules.
                peer.Send("sethighlightrules", (int)HighlightRulesEnum.None);
                Assert.Equal(HighlightRulesEnum.None, h.Board.HighlightRules);
                // restart empties the move history and puts the e2 pawn back.
                peer.Send("restart");
                Assert.True(h.Shows(Strings.HostRestartedTheGame), h.Screen);
                Assert.Empty(h.Chess.MoveHistory);
                Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(E2));
                peer.Dispose();
            }
        }

        /// <summary>A menu draws its selected entry twice.</summary>
        static bool StandInFrameSelects(GameHarness h, string entry)
        {
            // A count of one only means the entry is listed on screen, not that it is the selected
            // one.
            return Microsoft.Xna.Framework.StandIn.LastFrame.Count(s => s == entry) > 1;
        }

        /// <summary>
        /// In trial the Play menu has no Live entries. With trial off both show, but hosting Live
        /// without a Live sign-in is refused.
        /// </summary>
        [Fact]
        public void LiveEntriesAreHiddenInTrialAndRefusedWithoutOnlinePrivileges()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                h.Play("A", "wait 60");
                Assert.False(h.Shows(Strings.HostLiveGame), h.Screen);
                // B leaves the Play menu; reopening it after trial is switched off shows the Live
                // entries.
                h.Play("B", "wait 60");
                Guide.SimulateTrialMode = false;
                h.Play("A", "wait 60");
                Assert.True(h.Shows(Strings.HostLiveGame) && h.Shows(Strings.FindLiveGame), h.Screen);
                // Two rows down is the Live hosting entry.
                h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60");
                Assert.True(h.Shows(Strings.YouCantPlayOnline), h.Screen);
            }
        }

        /// <summary>A bought game with a Live profile on pad 1, at the main menu.</summary>
        static GameHarness LiveGame()
        {
            // Each call makes a fresh harness, which the caller owns and disposes.
            GameHarness h = new GameHarness();
            Guide.SimulateTrialMode = false;
            // Pad 1 signs in with a Live profile before the main menu is reached.
            h.Play("signin 1 live");
            h.ToMainMenu();
            return h;
        }

        /// <summary>Play, Host Live Game, then Novice in the difficulty menu.</summary>
        static void HostLive(GameHarness h)
        {
            // A Live profile turns entry 2 into a difficulty menu, and A on its first row hosts.
            // The session type shows a Live player match, not System Link.
            PlayMenu(h, 2);
            Assert.True(h.Shows(Strings.SelectDifficulty), h.Screen);
            h.Play("A", "wait 120");
            Assert.Equal(NetworkSessionType.PlayerMatch, h.Network.Network.SessionType);
        }

        [Fact]
        public void HostedLiveGameIsFoundAsAPlayerMatchAndCounted()
        {
            using (GameHarness h = LiveGame())
            {
                HostLive(h);
                // The peer searches for PlayerMatch sessions, the type the game hosted.
                using (NetPeer peer = NetPeer.Join(h, NetworkSessionType.PlayerMatch))
                {
                    h.Play("wait 120", "B", "wait 60");
                    peer.Move(F2, F3);
                    Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(F3));
                    h.Move(1, "e7e5");
                    Assert.Contains("destclick", peer.Received);
                    // Hosting counted one Live game started in stats.xml.
                    Assert.Contains("<liveStarted>1</liveStarted>", File.ReadAllText(h.PlayerFile("stats.xml")));
                }
            }
        }

        [Fact]
        public void FindLiveGameListsTheHostAndJoins()
        {
            // The peer hosts a player match before the game opens its find entry.
            using (GameHarness h = LiveGame())
            using (NetPeer peer = NetPeer.Host(h, NetworkSessionType.PlayerMatch))
            {
                PlayMenu(h, 3);
                // The find list shows the host's gamer, Player2.
                Assert.True(h.Shows("Player2"), h.Screen);
                h.Play("A", "wait 120");
                Assert.True(h.Shows("to sit down"), h.Screen);
                h.Play("A", "wait 60");
                peer.Session.StartGame();
                h.Play("wait 60");
                Assert.Equal(NetworkSessionType.PlayerMatch, h.Network.Network.SessionType);
                Assert.True(h.Shows(Strings.ItsYourTurn), h.Screen);
            }
        }

        [Fact]
        public void AcceptedInviteBringsTheGameIntoTheInvitersSession()
        {
            using (GameHarness h = LiveGame())
            {
                HostLive(h);
                // Steps down at most 8 times until Invite is the selected entry.
                for (int i = 0; i < 8 && !StandInFrameSelects(h, Strings.Invite); i++)
                {
                    h.Play("DPadDown", "wait 20");
                }
                // A sends an invite, which shows up as exactly one .invite file in the sessions
                // folder under the save folder.
                h.Play("A", "wait 20");
                Assert.Single(Directory.GetFiles(Path.Combine(h.SaveDir, "sessions"), "*.invite"));
                using (NetPeer peer = NetPeer.Host(h, NetworkSessionType.PlayerMatch))
                {
                    // The game's own invite is not one to accept; the peer's is.
                    Guide.ShowGameInvite(PlayerIndex.Two, null);
                    // Pad 1 accepts the peer's invite. The game joins the peer's session, so it is
                    // no longer host and the peer counts two gamers.
                    peer.AnswerJoinDuring("accept 1");
                    Assert.True(h.Shows("to sit down"), h.Screen);
                    Assert.False(h.Network.Network.IsHost);
                    Assert.Equal(2, peer.Session.AllGamers.Count);
                }
            }
        }
    }
}
