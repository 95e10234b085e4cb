/*
 * Boots the game against the server and checks four things: the download order, a second start
 * that reads master data stored locally, recovery from a broken local file, and the popup shown
 * when the server is down. Each test reads the request paths, the printed log and the screen text
 * of its GameRun.
 */
using System;
using System.IO;
using System.Linq;
using Utility;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootDownloadsTheDataAndReachesMypageWithTheUser()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                // Boot sends these six requests first and in this order; Take(6) ignores anything
                // sent after user/get.
                Assert.Equal(new[] { "get_url", "master/constants", "master/first", "master/second", "master/third", "user/get" },
                    run.Paths.Take(6));
                Assert.Contains("Headline/Label: マイページ", run.Screen);
                Assert.Contains("LabelLv: 3", run.Screen);
                Assert.Contains("LabelGold: 5000", run.Screen);
            }
        }

        [Fact]
        public void SecondStartShowsTheStoredIdAndReadsTheMasterDataFromLocal()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                string log = GameRun.Printed(() => {
                    // Start with no scene and no taps shows the title with the stored user id. The
                    // tap is made inside the lambda so that the local read is printed into the
                    // captured log.
                    run.Start();
                    Assert.Contains("AppData/UserId: id 1001", run.Screen);
                    Assert.Contains("AppData/Version: ver ", run.Screen);
                    Assert.True(run.Tap("TapToStart"));
                });
                Assert.Contains("Get Data from local", log);
                Assert.True(G.Instance.HaveConstDataThird);
                Assert.Contains("Headline/Label: マイページ", run.Screen);
            }
        }

        [Fact]
        public void BrokenLocalMasterDataIsRefusedAndDownloadedAgain()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                // Overwriting the stored third table with text that is not valid JSON makes the
                // next start refuse it and ask to download again.
                File.WriteAllText(Path.Combine(run.DataPath, "MelleTorataThird.json"), "{broken");
                run.Start(null, "TapToStart");
                Assert.Contains("Popup/Message: 最新のデータをダウンロードします。", run.Screen);
                // Counting the downloads before the popup's button is tapped shows that the tap
                // sends exactly one more master/third request.
                int downloads = run.Paths.Count(p => p == "master/third");
                Assert.True(run.Tap("Popup/Buttons/BtnEnter"));
                Assert.Equal(downloads + 1, run.Paths.Count(p => p == "master/third"));
                Assert.True(G.Instance.HaveConstDataThird);
                Assert.Contains("Headline/Label: マイページ", run.Screen);
            }
        }

        [Fact]
        public void ServerDownEndsInTheRetryPopup()
        {
            using (var run = new GameRun(serverUp: false).Start(null, "TapToStart")) {
                Assert.Contains("Popup/Message: 実行できませんでした。", run.Screen);
                Assert.Contains("BtnEnter/Label: リトライ", run.Screen);
            }
        }
    }
}
