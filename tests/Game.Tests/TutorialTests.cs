using System.Collections.Generic;
using C.TutorialV2;
using Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        const string Choice = "StoryPopupArea/Popup/Buttons/";

        [Fact]
        public void NewUserIsLedIntoTheFirstStoryWithItsLinesAndChoice()
        {
            using (var run = new GameRun(tutorialUser: true).Start(null, "TapToStart", "BtnYes")) {
                Assert.Equal("tutorialv2_1", TutorialV2Controller.Instance.CurrentStep.StepName);
                Assert.Contains("MessageWindow/MessageParts: あれ、魔王さまだ……。", run.Screen);
                Assert.Contains("MessageWindow/NameParts: [ffffff]？？？？", run.Screen);
                run.Tap("MessageWindow");
                run.Tap("MessageWindow");
                Assert.Contains("BtnYes/Label: ……魔王？", run.Screen);
                Assert.Contains("BtnNo/Label: ……誰？", run.Screen);
                run.Tap(Choice + "BtnNo");
                Assert.Contains("MessageWindow/MessageParts: ………？", run.Screen);
            }
        }

        [Fact]
        public void SkippingTheStartSceneStepsUpToTheNextStory()
        {
            using (var run = new GameRun(tutorialUser: true)) {
                SaveStep(run, 1);
                run.Start(null, "TapToStart", "BtnYes");
                Assert.Equal("TutorialStart", SceneChangeManager.Instance.CurrentSceneName);
                Assert.True(run.Tap("SkipBtn"));
                Assert.Equal("Story", SceneChangeManager.Instance.CurrentSceneName);
                Assert.Equal(2, PlayerPrefs.GetInt("CurrentTutorial2Index"));
                Assert.Contains("MessageWindow/MessageParts: 何、今の光は……？", run.Screen);
                Assert.Contains("MessageWindow/NameParts: [ffffff]アスモデウス", run.Screen);
            }
        }

        [Fact]
        public void TheChosenNicknameIsSentAndTheTutorialGoesOnToTheQuestMap()
        {
            using (var run = new GameRun(tutorialUser: true)) {
                SaveStep(run, 5);
                run.Start(null, "TapToStart", "BtnYes");
                Assert.Equal("TutorialSetNickname", SceneChangeManager.Instance.CurrentSceneName);
                Assert.Contains("SceneController/NicknameInput: ゲスト", run.Screen);
                Nickname().text = "マオウ";
                run.Tap("BtnEnter");
                Assert.Contains("Popup/Message: 「マオウ」でよろしいでしょうか？", run.Screen);
                run.Tap("Popup/Buttons/BtnYes");
                Assert.Contains(run.Server.Requests, r => r.Key == "tutorial/put" && r.Value.Contains("\"TutorialStep\":\"TutorialSetNickname\""));
                Assert.Equal("マオウ", G.Instance.User.St.Nickname);
                Assert.Equal("TutorialSetNickname", G.Instance.User.St.TutorialStep);
                Assert.Equal("TutorialQuestIndex", SceneChangeManager.Instance.CurrentSceneName);
                Assert.Equal(6, PlayerPrefs.GetInt("CurrentTutorial2Index"));
                Assert.Contains("StatusWindow/UserName: マオウ", run.Screen);
            }
        }

        [Theory]
        [InlineData("", "魔王名を入力してください。")]
        [InlineData("あいうえおかきくけこさ", "10文字以内で入力してください。")]
        public void ANicknameThatIsEmptyOrTooLongIsRefused(string nickname, string message)
        {
            using (var run = new GameRun(tutorialUser: true)) {
                SaveStep(run, 5);
                run.Start(null, "TapToStart", "BtnYes");
                Nickname().text = nickname;
                run.Tap("BtnEnter");
                Assert.Contains("Popup/Message: " + message, run.Screen);
                Assert.DoesNotContain(run.Server.Requests, r => r.Key == "tutorial/put");
            }
        }

        [Fact]
        public void AfterTheNicknameTheQuestScreensOpenInTurnAndStartTheQuest()
        {
            using (var run = new GameRun(tutorialUser: true).Start(null, "TapToStart")) {
                // The user as the nickname step leaves it (its scene has no controller in src/).
                G.Instance.User.St.TutorialStep = "TutorialSetNickname";
                PlayerPrefs.SetInt("CurrentTutorial2Index", 6);
                run.Tap("BtnYes");
                Assert.Contains("TutorialV2/MessageWindow/MessageParts: この魔王軍の名前を", run.Screen);
                var scenes = new List<string> { SceneChangeManager.Instance.CurrentSceneName };
                for (int i = 0; i < 20 && scenes[scenes.Count - 1] != "Story"; i++) {
                    run.Tap("BaseObject/TutorialV2/MessageWindow");
                    run.Tap("Arrow(Clone)");
                    string scene = SceneChangeManager.Instance.CurrentSceneName;
                    if (scene != scenes[scenes.Count - 1]) scenes.Add(scene);
                }
                Assert.Equal("TutorialQuestIndex TutorialQuestHelper TutorialQuestConfirm Story", string.Join(" ", scenes));
                Assert.Contains("quest/start", run.Paths);
                Assert.Equal("tutorialv2_5", TutorialV2Controller.Instance.CurrentStep.StepName);
            }
        }

        [Fact]
        public void StoryListOpensAServerStoryThatPlaysToTheChosenBranch()
        {
            using (var run = new GameRun().Start("InfoStoryList", "WorldListPrefab(Clone)")) {
                Assert.Contains("StoryListPrefab(Clone)/StoryName: 森の物語", run.Screen);
                run.Tap("StoryListPrefab(Clone)");
                Assert.Contains("story/get", run.Paths);
                Assert.Contains("MessageWindow/MessageParts: 森の奥から声がする。", run.Screen);
                Assert.Contains("MessageWindow/NameParts: [ffffff]案内人", run.Screen);
                run.Tap("MessageWindow");
                Assert.Contains("BtnYes/Label: 進む", run.Screen);
                run.Tap(Choice + "BtnNo");
                Assert.Contains("MessageWindow/MessageParts: 今日は帰ろう。", run.Screen);
                Assert.DoesNotContain("勇気を出して進もう。", run.Screen);
                run.Tap("MessageWindow");
                Assert.Equal("InfoStoryList", SceneChangeManager.Instance.CurrentSceneName);
            }
        }

        [Fact]
        public void MypageLessonPlaysItsLinesAndReportsItsEnd()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                // A user who has not yet had the Mypage lesson comes back to Mypage.
                G.Instance.User.St.CompletedSubtutorialKeys.Remove("first_mypage");
                G.Instance.StartCoroutine(SceneChangeManager.Instance.ChangeScene("Mypage", "default"));
                Host.Program.Settle();
                Assert.Contains("MiniRineMessageWindow(Clone)/Message: よし！　ここを", run.Screen);
                for (int i = 0; i < 7; i++) run.Tap("MiniRineMessageWindow(Clone)");
                Assert.Contains("私もいるから", run.Screen);
                run.Tap("MiniRineMessageWindow(Clone)");
                // The server's answer (the user, lesson done) is applied when it comes.
                EngineHost.RunUntil(() => G.Instance.User.St.CompletedSubtutorialKeys.Contains("first_mypage"), 1000);
                Assert.Contains(run.Server.Requests, r => r.Key == "subtutorial/put" && r.Value.Contains("first_mypage"));
                Assert.Contains("first_mypage", G.Instance.User.St.CompletedSubtutorialKeys);
                Assert.DoesNotContain("MiniRineMessageWindow(Clone)", run.Screen);
            }
        }

        // The saved step is kept only when the user's progress allows it; otherwise the earliest
        // allowed step is resumed.
        [Theory]
        [InlineData("start", 4, 4)]
        [InlineData("start", 7, 0)]
        [InlineData("TutorialSetNickname", 2, 6)]
        [InlineData("TutorialSetNickname", 8, 8)]
        public void SavedStepIsCheckedAgainstTheUsersProgress(string tutorialStep, int saved, int resumed)
        {
            using (var run = new GameRun(tutorialUser: true).Start(null, "TapToStart")) {
                G.Instance.User.St.TutorialStep = tutorialStep;
                PlayerPrefs.SetInt("CurrentTutorial2Index", saved);
                Assert.Equal(resumed, TutorialV2Controller.Instance.GetCurrentTutorialStepIndex());
                Assert.Equal(resumed, PlayerPrefs.GetInt("CurrentTutorial2Index"));
            }
        }

        [Theory]
        [InlineData("M,案内人,こんにちは\n\nChoice,進む,戻る", 0, "0:M|0:案内人|0:こんにちは|1:|2:Choice|2:進む|2:戻る", 3)]
        [InlineData("a,b,c,d\ne,f", 2, "0:a|0:b|1:e|1:f", 2)]
        public void CsvParserReportsEachLineAndItsColumns(string csv, int maxCols, string columns, int lines)
        {
            var parser = new GameObject("csv").AddComponent<CSVParser>();
            var seen = new List<string>();
            int lineCount = 0;
            parser.max_cols = maxCols;
            parser.onLine = (row, line) => lineCount++;
            parser.onColumn = (row, col, text) => seen.Add(row + ":" + text);
            parser.Parse(csv);
            Assert.True(parser.process_end_flg);
            Assert.Equal(lines, lineCount);
            Assert.Equal(columns, string.Join("|", seen));
        }

        static UIInput Nickname()
        {
            return ((C.TutorialSetNicknameController)Object.FindObjectOfType(typeof(C.TutorialSetNicknameController))).NicknameInput;
        }

        static void SaveStep(GameRun run, int step)
        {
            EngineHost.PersistentDataPath = run.DataPath;
            PlayerPrefs.SetInt("CurrentTutorial2Index", step);
            PlayerPrefs.Save();
        }
    }
}
