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
                string player = Path.Combine(h.SaveDir, "Pwned", "Player1");
                Assert.True(File.Exists(Path.Combine(player, "settings.xml")));
                Assert.True(File.Exists(Path.Combine(player, "stats.xml")));
            }
        }
    }
}
