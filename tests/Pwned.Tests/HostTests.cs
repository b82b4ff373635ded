/*
 * Drives the booted game through GameHarness scripts of pad presses, waits and sign-in lines, then
 * checks the text of its last frame, its services and its saved files. Most tests build their own
 * harness in a using block, so the game is disposed when the test ends. The quit test instead
 * starts the game's executable as a child process and feeds the same kind of script through
 * standard input. Guide.SimulateTrialMode and Guide.IsTrialMode carry the trial state between test
 * and game, and NetPeer plays the other machine in the idle-alert and boss tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Pwned.Chess;
using Xunit;
using static Pwned.Chess.RowColType;

namespace Pwned.Tests
{
    /// <summary>
    /// What reacts to the host: trial and buying, quitting, sign-in changes, pads, the idle
    /// alert, the boss and the effects.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// In trial the main menu shows both banners. Accepting the purchase prompt leaves
        /// Guide.IsTrialMode true, so both banners are still drawn afterwards.
        /// </summary>
        [Fact]
        public void TrialShowsItsBannerAndBuyingFromTheMarketplaceStandInBuysNothing()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // h.Screen is the assertion message, so a failing check prints what the frame
                // showed.
                Assert.True(h.Shows(Strings.TrialVersion) && h.Shows(Strings.BuyFullVersion), h.Screen);
                // Play, Edit Board, Options, My Stats, Help, Buy Full Version.
                for (int i = 0; i < 5; i++)
                {
                    // Five steps down from Play land on Buy Full Version, the sixth entry; each
                    // wait lets the menu move before the next press.
                    h.Play("DPadDown", "wait 20");
                }
                h.Play("A", "wait 60");
                // The check looks for the first 20 characters of the prompt's first line, not the
                // whole multi-line string.
                Assert.True(h.Shows(Strings.ConfirmSigninToPurchase.Split('\n')[0].Substring(0, 20)), h.Screen);
                h.Play("A", "wait 60");
                Assert.True(Guide.IsTrialMode);
                Assert.True(h.Shows(Strings.BuyFullVersion) && h.Shows(Strings.TrialVersion), h.Screen);
            }
        }

        /// <summary>
        /// Quitting ends the game's process, so this test runs the built executable as a child with
        /// its own save folder and reads its standard output for the marketplace offer.
        /// </summary>
        [Fact]
        public async System.Threading.Tasks.Task QuitInTrialOffersTheMarketplaceAndDecliningExits()
        {
            // A fresh GUID in the folder name gives each run an empty save folder.
            string dir = Path.Combine(Path.GetTempPath(), "pwned-test-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Pwned"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            // XNA_SAVEDGAMES points the child's saves at the temporary folder.
            start.Environment["XNA_SAVEDGAMES"] = dir;
            using (Process game = Process.Start(start))
            {
                // Output is read to its end asynchronously before any input is written, so the
                // child cannot block on a full output pipe while the test waits for it to exit.
                System.Threading.Tasks.Task<string> output = game.StandardOutput.ReadToEndAsync();
                // The script waits for the title, presses Start, goes six rows down past Buy Full
                // Version, presses A, then B to decline the offer; the last long wait keeps input
                // open, so any exit is the game's own.
                game.StandardInput.Write("wait 700\nStart\nwait 100\n" + string.Concat(Enumerable.Repeat("DPadDown\nwait 20\n", 6)) + "A\nwait 60\nB\nwait 6000\n");
                game.StandardInput.Flush();
                // The input still waits 100 s when the game ends.
                bool exited = game.WaitForExit(60000);
                // A child still running after 60 s is killed so it does not outlive the test, and
                // the assertion below then fails.
                if (!exited)
                {
                    game.Kill();
                }
                Assert.True(exited);
                // The awaited output is complete once the child has exited and closed its stream.
                Assert.Contains(Strings.ConfirmVisitMarketplace.Substring(0, 20), await output);
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// In a bought game, Quit during play asks for confirmation first, and B on that prompt
        /// lands on the main menu.
        /// </summary>
        [Fact]
        public void QuitDuringABoughtGameAsksFirst()
        {
            using (GameHarness h = new GameHarness())
            {
                // With trial off, Quit leads to ConfirmExit rather than to the marketplace offer
                // of the test above.
                Guide.SimulateTrialMode = false;
                h.StartLocalGame();
                // One move puts a game in progress before the menu is opened.
                h.Moves("e2e4");
                // B brings up the in-game menu.
                h.Play("B", "wait 60");
                // Steps down at most 12 times, stopping once Quit is drawn twice in the last
                // frame, which is how the selected entry is drawn.
                for (int i = 0; i < 12 && StandIn.LastFrame.Count(s => s == Strings.Quit) < 2; i++)
                {
                    h.Play("DPadDown", "wait 20");
                }
                h.Play("A", "wait 60");
                Assert.True(h.Shows(Strings.ConfirmExit), h.Screen);
                h.Play("B", "wait 60");
                Assert.True(h.Shows(Strings.MainMenuTitle), h.Screen);
            }
        }

        /// <summary>
        /// The Options title names the main controller's gamer, and it changes on screen as pads
        /// sign in and out.
        /// </summary>
        [Fact]
        public void SignInChangesRefreshOptionsAndMoveTheMainController()
        {
            using (GameHarness h = new GameHarness())
            {
                h.ToMainMenu();
                // Two rows down from Play is Options.
                h.Play("DPadDown", "wait 20", "DPadDown", "wait 20", "A", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.OptionsTitle, "Player1")), h.Screen);
                // Pad 2 is connected and Player2 signed in there, which moves the title to
                // Player2.
                h.Play("connect 2", "signin 2", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.OptionsTitle, "Player2")), h.Screen);
                h.Play("signout 2", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.OptionsTitle, "Player1")), h.Screen);
                // With pad 2 signed in and pad 1 signed out, MainController becomes 1, pad two, as
                // PlayerIndex counts from zero.
                h.Play("signin 2", "signout 1", "wait 60");
                Assert.Equal(1, global::Pwned.Pwned.MainController);
                // With no one signed in, the options are a guest's.
                h.Play("signout 2", "wait 60");
                Assert.True(h.Shows(string.Format(Strings.OptionsTitle, Strings.Guest)), h.Screen);
            }
        }

        /// <summary>
        /// Pad one dropping mid-game brings up the controller overlay, and reconnecting it takes
        /// the overlay down.
        /// </summary>
        [Fact]
        public void DisconnectingThePlayingPadShowsTheOverlayUntilReconnected()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                h.Play("disconnect 1", "wait 30");
                Assert.True(h.Shows("There is a problem with controller one"), h.Screen);
                h.Play("connect 1", "wait 30");
                // The shorter text matches the overlay for any pad.
                Assert.False(h.Shows("There is a problem with controller"), h.Screen);
            }
        }

        /// <summary>
        /// In a hosted System Link game, the remote move hands the turn to this side, the alert
        /// comes up after an idle stretch, and A dismisses it.
        /// </summary>
        [Fact]
        public void IdlePlayerIsAlertedInATwoGamerGame()
        {
            using (GameHarness h = new GameHarness())
            {
                // Play-menu entry 2 hosts a System Link game, and the peer joins it.
                NetworkTests.PlayMenu(h, 2);
                using (NetPeer peer = NetPeer.Join(h))
                {
                    // B resumes the game from the host's menu.
                    h.Play("wait 120", "B", "wait 60");
                    peer.Move(E2, E4);
                    IPwnedAlert alert = (IPwnedAlert)h.Game.Services.GetService(typeof(IPwnedAlert));
                    // Right after the peer's move the alert is still hidden; only after 400 more
                    // waits is it shown.
                    Assert.False(alert.Visible);
                    h.Play("wait 400");
                    Assert.True(alert.Visible);
                    // While the alert is up, the last frame draws ItsYourTurn twice.
                    Assert.Equal(2, StandIn.LastFrame.Count(s => s == Strings.ItsYourTurn));
                    h.Play("A", "wait 10");
                    Assert.False(alert.Visible);
                }
            }
        }

        /// <summary>
        /// Beating a host that reports a boss win marks the board as a boss battle, makes this
        /// profile a boss and writes the win to stats.xml. A second harness checks that the flag is
        /// read back from stats at start-up.
        /// </summary>
        [Fact]
        public void BossWinIsCountedAndMarksTheProfile()
        {
            using (GameHarness h = new GameHarness())
            {
                // The peer hosts before the Play menu opens, so that entry 3, Find, has a session
                // to join.
                using (NetPeer peer = NetPeer.Host(h))
                {
                    NetworkTests.PlayMenu(h, 3);
                    Assert.False(global::Pwned.Pwned.IsBoss);
                    // A sits down at the table the game has joined.
                    h.Play("A", "wait 60");
                    // The host is a boss: beating it is a boss battle won.
                    peer.Send("bossWins", 1);
                    // The peer starts the game and then resigns, so this side wins.
                    peer.Session.StartGame();
                    peer.Send("resign", 1);
                    // Send waits 30 before it returns, so the board, the profile flag and the
                    // saved count can be checked straight after the resign.
                    Assert.True(h.Board.BossBattle);
                    Assert.True(global::Pwned.Pwned.IsBoss);
                    Assert.Contains("<bossWins>1</bossWins>", File.ReadAllText(h.PlayerFile("stats.xml")));
                }
            }
            // A profile whose stats hold a boss win is a boss from the start.
            using (GameHarness h = new GameHarness())
            {
                // The stats file is written before start-up, and its folder is created first so
                // the write has somewhere to go.
                Directory.CreateDirectory(Path.GetDirectoryName(h.PlayerFile("stats.xml")));
                File.WriteAllText(h.PlayerFile("stats.xml"), "<Stats><bossWins>1</bossWins></Stats>");
                h.ToMainMenu();
                Assert.True(global::Pwned.Pwned.IsBoss);
            }
        }

        /// <summary>
        /// The three effect services are registered, and the game keeps drawing with bloom on, lens
        /// flare raised, a piece picked up, the spotlight moved and the shadows blanked.
        /// </summary>
        [Fact]
        public void LensFlareBloomAndAlertAreServedAndDrawWithTheirSettings()
        {
            using (GameHarness h = new GameHarness())
            {
                h.StartLocalGame();
                Assert.NotNull(h.Game.Services.GetService(typeof(IPwnedLensFlare)));
                Assert.NotNull(h.Game.Services.GetService(typeof(IPwnedBloom)));
                Assert.NotNull(h.Game.Services.GetService(typeof(IPwnedAlert)));
                Assert.Equal(Settings.BloomEnum.On, global::Pwned.Pwned.Settings().Bloom);
                // Lens flare is raised to High so the frames below are drawn at that setting.
                global::Pwned.Pwned.Settings().LensFlare = Settings.LensFlareEnum.High;
                // A piece picked up: the board glows under it, and the game keeps drawing.
                h.CursorTo(1, "e2");
                h.Play("A", "wait 60");
                Assert.Equal((int)E2, h.Board.SourceSquare);
                h.Move(1, "e2e4");
                Assert.Equal(PieceType.Pawn, h.Chess.GameBoard.GetPieceAt(E4));

                // The fast spotlight hangs straight above the square it is sent to.
                IPwnedLight light = (IPwnedLight)h.Game.Services.GetService(typeof(IPwnedLight));
                // After two PlayFor steps the target light's direction has Y below -0.999, so it
                // points almost straight down onto the target.
                light.AnimateTargetTo(new Vector3(3, 1.075f, -2));
                h.PlayFor(2);
                Assert.True(light.Direction[(int)LightComponent.LightName.target].Y < -0.999f);
                // Rank and file (X held on the side to move) blank the shadows; once released
                // they are drawn again.
                IPwnedRender render = (IPwnedRender)h.Game.Services.GetService(typeof(IPwnedRender));
                // X is held on pad 2, the side to move after e2e4. While it is held the shadow map
                // is 1 pixel wide.
                h.PlayFor(3, "2 X 5");
                Assert.Equal(1, render.ShadowMap.Width);
                h.Play("wait 5");
                // Five waits after release, the map is back to its full 1280 width.
                Assert.Equal(1280, render.ShadowMap.Width);
            }
        }
    }
}
