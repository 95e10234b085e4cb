/*
 * Drives the admin screens, the game's own unit and integration test runners, and the platform
 * service calls through a GameRun, then checks the screen text, the printed log and the request
 * paths. Each test disposes its run at the end of its using block. GameRun.Printed gives the text
 * printed while its lambda runs. The failure counts the runners return are checked against their
 * summary lines.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Utility;
using Xunit;

namespace Game.Tests
{
    /// <summary>Admin screens, the game's own tests, and the platform services through their stand-ins.</summary>
    public class AdminTests
    {
        /// <summary>
        /// Picks the one screen line that holds the card viewer's caption. Single throws if no line
        /// matches or more than one does, so the test fails here rather than reading the wrong
        /// line.
        /// </summary>
        static string CardCaption(GameRun run)
        {
            return run.Screen.Split('\n').Single(line => line.Contains("SceneController/go_Label: Id:"));
        }

        [Fact]
        public void AdminIndexOpensTheStoryListTheCardViewerAndTheDotList()
        {
            // A debug build opens the admin scene directly: the game initialises in place.
            using (var run = new GameRun().Start("AdminIndex", "Btn00")) {
                Assert.Contains("AdminStoryPrefab(Clone)/StoryName: 森の物語", run.Screen);
                Assert.True(run.Tap("btnBack"));
                Assert.True(run.Tap("Btn01"));
                // Btn01 opens the viewer on the first card of CardStructure.All(), and go_BtnNext
                // moves it to the second, so the captions are checked against entries 0 and 1.
                Assert.Contains("Name:" + Models.CardStructure.All()[0].Name, CardCaption(run));
                Assert.True(run.Tap("go_BtnNext"));
                Assert.Contains("Name:" + Models.CardStructure.All()[1].Name, CardCaption(run));
                Assert.True(run.Tap("btnBack"));
                Assert.True(run.Tap("Btn02"));
                // Btn02 opens the dot list. Tapping its first row overlays that row's card id, and
                // the pager shows page 1 of 1.
                Assert.True(run.Tap("CardRowPrefab(Clone)"));
                Assert.Contains("Contents/Overlay/CardId: cardId:" + Models.CardStructure.All()[0].Id, run.Screen);
                Assert.Contains("go_Pager/value: 1/1", run.Screen);
            }
        }

        [Fact]
        public void UnitTestsRunThroughSharpUnitAndReportEachResult()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                int failed = 0;
                // RunUnitTests returns its failure count, captured inside the lambda so it can be
                // compared with the summary line's 3 failed out of 9.
                string log = GameRun.Printed(() => failed = Host.Program.RunUnitTests());
                Assert.Contains("StorageTest.TestPutAndGet: passed", log);
                Assert.Contains("StructureDiffUpdateTest.UpdateFieldTest: passed", log);
                Assert.Contains("DeckTest.TestDeckUpdate: passed", log);
                // These cases fill G.Data, which the game no longer reads its master tables from.
                Assert.Contains("StoryTest.TestStoryPropertyQuest: FAILED NullReferenceException", log);
                Assert.Contains("SharpUnit: 6 passed, 3 failed", log);
                Assert.Equal(3, failed);
            }
        }

        [Fact]
        public void IntegrationTestsRunAgainstTheServerAndReportThroughUnityTestTools()
        {
            using (var run = new GameRun()) {
                // The result list may already hold entries from earlier tests in the same process,
                // so the count is read first. Only the nine added here (2 passed plus 7 failed)
                // are checked.
                int before = IntegrationTest.Results.Count, failed = 0;
                string log = GameRun.Printed(() => failed = Host.Program.RunIntegrationTests());
                Assert.Contains("TestValidate: passed", log);
                Assert.Contains("TestRestriction: passed", log);
                // The server stand-in keeps its data: the materials are still there after the union.
                Assert.Contains("TestUnion: FAILED Exception: 合成素材カードがある", log);
                Assert.Contains("TestBpCure: FAILED no result in", log);
                Assert.Contains("IntegrationTest: 2 passed, 7 failed", log);
                Assert.Equal(7, failed);
                Assert.Equal(9, IntegrationTest.Results.Count - before);
                // These paths show that the integration cases reached the server through this run.
                Assert.Contains("app_test/get", run.Paths);
                Assert.Contains("union/do", run.Paths);
            }
        }

        [Fact]
        public void PlatformServicesAreCalledWhereTheGameCallsThem()
        {
            using (var run = new GameRun()) {
                string log = GameRun.Printed(() => {
                    run.Start(null, "TapToStart");
                    // An error goes into the game's crash report, sent on its next ten-second round.
                    Debug.LogError("admin test error");
                    // RunUntil stops after 400 if the report request never appears; the First call
                    // below then throws and the test fails.
                    EngineHost.RunUntil(() => run.Paths.Contains("crush_report/put"), 400);
                    run.Start("InfoIndex", "BtnNotice");
                });
                // Each service leaves a line in the printed log where the game calls it. Both
                // starts and the error ran inside one Printed lambda, so the log covers all of
                // them.
                Assert.Contains("ECPN: no push service, no device token", log);
                Assert.Contains("Noah: connect", log);
                Assert.Contains("FiveRocks event: 基本機能, シーンアクセス, Mypage, -, 0 (user 1001", log);
                Assert.Contains("FoxPlugin: LTV 2538 for 1001 [StartLoading=1001]", log);
                Assert.Contains("UniWebView: show ", log);
                Assert.Contains("admin test error", run.Server.Requests.First(r => r.Key == "crush_report/put").Value);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADebugBuildsSavedSkipTutorialSettingTakesATutorialUserPastTheTutorial(bool skip)
        {
            using (var run = new GameRun(tutorialUser: true)) {
                EngineHost.PersistentDataPath = run.DataPath;
                // The setting is written and saved before Start, so it is in place when the game
                // launches. With 1 the tutorial user lands on Mypage; with 0 it does not.
                PlayerPrefs.SetInt("skipTutorial", skip ? 1 : 0);
                PlayerPrefs.Save();
                run.Start(null, "TapToStart", "BtnYes");
                Assert.Equal(skip, Constants.SKIP_TUTORIAL);
                Assert.Equal(skip, run.Screen.Contains("Headline/Label: マイページ"));
                // The debug user id is "100" with either setting.
                Assert.Equal("100", Constants.DEBUG_USER_ID);
            }
        }
    }
}
