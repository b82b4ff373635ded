/*
 * Boots a new harness and checks that the title screen asks for Start after the opening wait. It
 * then reaches the main menu and finds settings.xml and stats.xml written for the player.
 */
using System.IO;
using Xunit;

namespace Pwned.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartSignsInLoadsStorageAndShowsTheMainMenu()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Play("wait 600");
                Assert.True(h.Shows(Strings.PressStartToBegin), h.Screen);
                h.ToMainMenu();
                Assert.True(h.Shows(Strings.MainMenuTitle), h.Screen);
                Assert.True(h.Shows(Strings.Play), h.Screen);
                Assert.True(File.Exists(h.PlayerFile("settings.xml")));
                Assert.True(File.Exists(h.PlayerFile("stats.xml")));
            }
        }
    }
}
