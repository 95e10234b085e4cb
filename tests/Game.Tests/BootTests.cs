using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootDownloadsTheDataAndReachesMypageWithTheUser()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                Assert.Contains("get_url", run.Paths);
                Assert.Contains("user/get", run.Paths);
                Assert.Contains("Headline/Label: マイページ", run.Screen);
                Assert.Contains("LabelLv: 3", run.Screen);
                Assert.Contains("LabelGold: 5000", run.Screen);
            }
        }
    }
}
