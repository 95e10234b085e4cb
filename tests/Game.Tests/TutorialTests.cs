using System.Collections.Generic;
using System.IO;
using System.Linq;
using C.TutorialV2;
using GameServer;
using Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// Prefix of the story popup's choice buttons; BtnYes or BtnNo is appended.
        /// </summary>
        const string Choice = "StoryPopupArea/Popup/Buttons/";

        // A new user taps through the tutorial as it leads: the stories, the first battle, the
        // nickname, the quest screens, the second battle (its free turn and its flick lesson), the
        // quest's result and the map's treasure, the forest quest, the third battle (its block
        // lesson and the magia break that ends it), the summon and its newcomer, and the last map
        // lesson, which tells the server the tutorial has ended.
        [Fact]
        public void NewUserPlaysTheTutorialToItsEnd()
        {
            // The tutorial user's data is served first, with the default data behind it.
            using (var run = new GameRun(tutorialUser: true).Start(null, "TapToStart", "BtnYes")) {
                Assert.Contains("MessageWindow/MessageParts: あれ、魔王さまだ……。", run.Screen);
                // The run is split at step 18, the third battle's first lesson, so that the
                // requests made up to there can be checked before playing on.
                var scenes = PlayUntil(run, () => Step() == 18 && run.Screen.Contains("InfoText/Label: 悪魔が白く光ったら"));
                Assert.Equal("TutorialStart Story TutorialBattle Story TutorialSetNickname TutorialQuestIndex TutorialQuestHelper TutorialQuestConfirm Story TutorialBattle TutorialQuestResult Story TutorialQuestIndex TutorialQuestShow TutorialQuestHelper TutorialQuestConfirm Story TutorialBattle", scenes);
                Assert.Contains("\"TutorialStep\":\"TutorialSetNickname\"", run.Body("tutorial/put"));
                // Body reads the last request to a path: the last quest/end here is the second
                // battle's (normal1), and the last quest/start is the third battle's (main0).
                Assert.Contains("\"QuestKey\":\"normal1\"", run.Body("quest/end"));
                Assert.Contains("\"QuestKey\":\"main0\"", run.Body("quest/start"));
                // PlayUntil lists only the scenes after the one it starts in, so this list begins
                // with the third battle's result.
                scenes = PlayUntil(run, () => G.Instance.User.St.EndTutorial);
                Assert.Equal("TutorialQuestResult Story TutorialQuestIndex TutorialQuestShow TutorialGachaIndex TutorialGachaDo TutorialGachaNewcomer Story TutorialQuestIndex", scenes);
                Assert.Contains("\"QuestKey\":\"main0\"", run.Body("quest/end"));
                Assert.Contains("gacha/put", run.Paths);
                Assert.Contains("\"TutorialStep\":\"end\"", run.Body("tutorial/put"));
                // Step 27 is the step the finished tutorial is left on.
                Assert.Equal(27, Step());
            }
        }

        [Fact]
        public void TheChosenNicknameIsSentAndTheTutorialGoesOnToTheQuestMap()
        {
            using (var run = new GameRun(tutorialUser: true)) {
                // Step 5 is saved before the boot, so the game resumes straight in the nickname
                // scene.
                SaveStep(run, 5);
                run.Start(null, "TapToStart", "BtnYes");
                Assert.Equal("TutorialSetNickname", SceneChangeManager.Instance.CurrentSceneName);
                Assert.Contains("SceneController/NicknameInput: ゲスト", run.Screen);
                // The input's text is set directly instead of typed.
                Nickname().text = "マオウ";
                run.Tap("BtnEnter");
                Assert.Contains("Popup/Message: 「マオウ」でよろしいでしょうか？", run.Screen);
                run.Tap("Popup/Buttons/BtnYes");
                Assert.Contains(run.Server.Requests, r => r.Key == "tutorial/put" && r.Value.Contains("\"TutorialStep\":\"TutorialSetNickname\""));
                Assert.Equal("マオウ", G.Instance.User.St.Nickname);
                Assert.Equal("TutorialSetNickname", G.Instance.User.St.TutorialStep);
                Assert.Equal("TutorialQuestIndex", SceneChangeManager.Instance.CurrentSceneName);
                // After the nickname is accepted, the saved step has moved on from 5 to 6.
                Assert.Equal(6, PlayerPrefs.GetInt("CurrentTutorial2Index"));
                Assert.Contains("StatusWindow/UserName: マオウ", run.Screen);
            }
        }

        [Theory]
        [InlineData("", "魔王名を入力してください。")]
        [InlineData("あいうえおかきくけこさ", "10文字以内で入力してください。")]
        public void ANicknameThatIsEmptyOrTooLongIsRefused(string nickname, string message)
        {
            // A refused nickname only shows a popup; nothing is sent to tutorial/put.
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
                // The No choice leads to the homeward branch, so the other branch's line must
                // never appear.
                run.Tap(Choice + "BtnNo");
                Assert.Contains("MessageWindow/MessageParts: 今日は帰ろう。", run.Screen);
                Assert.DoesNotContain("勇気を出して進もう。", run.Screen);
                run.Tap("MessageWindow");
                Assert.Equal("InfoStoryList", SceneChangeManager.Instance.CurrentSceneName);
            }
        }

        // Colour tags in a story's lines: a line ending in a reset tag still shows the icon that
        // asks for a tap, and the next line types each tag whole.
        [Fact]
        public void StoryLinesWithColourTagsShowTheIconAndTypeTagsWhole()
        {
            // The server stays down until the story file exists; the constructor has already set
            // Host.Program.Server, so the test can start the server later on that same prefix.
            using (var run = new GameRun(serverUp: false)) {
                string data = Path.Combine(run.DataPath, "server", "story");
                Directory.CreateDirectory(data);
                // One story line as a format template: doubled braces are literal, {0} is the text
                // and {1} the command.
                string line = "{{\"Character\":\"\",\"Size\":\"\",\"Atlas\":\"\",\"Chara\":\"\",\"Face\":\"\",\"Position\":\"\",\"Text\":\"{0}\",\"Command\":\"{1}\",\"ViewChara\":1,\"Act\":\"\",\"SelectAtlas\":\"0\",\"SelectSize\":1,\"ChoiceFlag\":\"\"}}";
                // Three entries: the window's set-up, a line whose colour span is followed by a
                // closing reset tag, and a line that starts with a colour tag.
                File.WriteAllText(Path.Combine(data, "get.json"), "{\"Id\":\"story1\",\"StoryScrips\":[" + string.Join(",",
                    "{\"Character\":\"案内人\",\"Size\":\"250,230\",\"Atlas\":\"StoryAtlas\",\"Command\":\"ShowMessageWindow\"}", string.Format(line, "森の[ff9999]奥[-]から声がする。[-]", "M"), string.Format(line, "[ff9999]今日は帰ろう。", "M")) + "]}");
                run.Server.Start(Host.Program.Server, Path.Combine(run.DataPath, "server"), StubServer.DefaultDataDir);
                run.Start("InfoStoryList", "WorldListPrefab(Clone)", "StoryListPrefab(Clone)");
                var window = (C.Story.MessageWindowObject)Object.FindObjectOfType(typeof(C.Story.MessageWindowObject));
                // The first line ends in a reset tag and is fully shown, yet the icon that asks
                // for a tap must still be visible.
                Assert.True(window.StoryIcon.activeSelf);
                // OnClick is sent straight to the window to advance to the next line.
                window.gameObject.SendMessage("OnClick");
                var typed = new List<string>();
                // One label text is recorded per frame, so every stage of the typing is caught in
                // the list.
                for (int i = 0; i < 60; i++) { EngineHost.RunFrame(); typed.Add(window.MessageLabel.text); }
                Assert.Contains("[ff9999]今日は帰ろう。", typed);
                // The list's entries are compared whole: no frame may show only the opening of a
                // tag.
                Assert.DoesNotContain("[ff", typed);
            }
        }

        [Fact]
        public void MypageLessonPlaysItsLinesAndReportsItsEnd()
        {
            using (var run = new GameRun().Start(null, "TapToStart")) {
                // A user who has not yet had the Mypage lesson comes back to Mypage.
                G.Instance.User.St.CompletedSubtutorialKeys.Remove("first_mypage");
                // ChangeScene is a coroutine, so it is started on G and Settle then runs the
                // frames.
                G.Instance.StartCoroutine(SceneChangeManager.Instance.ChangeScene("Mypage", "default"));
                Host.Program.Settle();
                Assert.Contains("MiniRineMessageWindow(Clone)/Message: よし！　ここを", run.Screen);
                // Seven taps page through the lesson's lines; the eighth, after the check, ends
                // the lesson.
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
            // Cases: at "start", a saved 4 is kept but a saved 7 drops back to 0; at
            // "TutorialSetNickname", a saved 2 is raised to 6 and a saved 8 is kept.
            using (var run = new GameRun(tutorialUser: true).Start(null, "TapToStart")) {
                G.Instance.User.St.TutorialStep = tutorialStep;
                PlayerPrefs.SetInt("CurrentTutorial2Index", saved);
                Assert.Equal(resumed, TutorialV2Controller.Instance.GetCurrentTutorialStepIndex());
                // Reading the index also writes the resumed step back to PlayerPrefs.
                Assert.Equal(resumed, PlayerPrefs.GetInt("CurrentTutorial2Index"));
            }
        }

        /// <summary>
        /// In the first case, max_cols 0 keeps every column, and the blank middle line is row 1
        /// with one empty column; the second case keeps only two columns, so c and d are dropped.
        /// </summary>
        [Theory]
        [InlineData("M,案内人,こんにちは\n\nChoice,進む,戻る", 0, "0:M|0:案内人|0:こんにちは|1:|2:Choice|2:進む|2:戻る", 3)]
        [InlineData("a,b,c,d\ne,f", 2, "0:a|0:b|1:e|1:f", 2)]
        public void CsvParserReportsEachLineAndItsColumns(string csv, int maxCols, string columns, int lines)
        {
            // The parser needs no GameRun: a bare GameObject carries it.
            var parser = new GameObject("csv").AddComponent<CSVParser>();
            var seen = new List<string>();
            int lineCount = 0;
            parser.max_cols = maxCols;
            parser.onLine = (row, line) => lineCount++;
            parser.onColumn = (row, col, text) => seen.Add(row + ":" + text);
            parser.Parse(csv);
            // The flag is set once Parse has gone through the whole text.
            Assert.True(parser.process_end_flg);
            Assert.Equal(lines, lineCount);
            Assert.Equal(columns, string.Join("|", seen));
        }

        static int Step() { return TutorialV2Controller.Instance.CurrentStepIndex; }

        // Taps what the tutorial shows (a popup's OK, a choice, the start scene's skip, the
        // nickname's buttons, the result's windows in turn, the newcomer screen, the mini guide's
        // window, the message window, the arrow; in a battle that nothing shields, the magia break
        // game's target, a dropped treasure box, the first main button that takes a touch, flicked
        // when the lesson asks for it, or the arrow, or else the battle plays on) until done;
        // returns the scenes passed through.
        static string PlayUntil(GameRun run, System.Func<bool> done)
        {
            // The starting scene is seeded only so that changes can be detected; it is skipped in
            // the returned list.
            var scenes = new List<string> { SceneChangeManager.Instance.CurrentSceneName };
            string[] windows = { "ResultIndex", "ResultMission", "ResultItem", "ResultCard" };
            int window = 0;
            // At most 400 passes, with roughly one tap each; the caller's condition ends the loop
            // sooner.
            for (int i = 0; i < 400 && !done(); i++) {
                string scene = SceneChangeManager.Instance.CurrentSceneName;
                if (scene != scenes[scenes.Count - 1]) scenes.Add(scene);
                // A popup covers whatever scene is under it, so it is checked first.
                if (run.Screen.Contains("Popup_gorgeous_pic/")) run.Tap("Popup_gorgeous_pic/Buttons/BtnEnter");
                else if (scene == "TutorialStart") run.Tap("SkipBtn");
                else if (scene == "TutorialSetNickname") { if (!run.Tap("Popup/Buttons/BtnYes")) run.Tap("BtnEnter"); }
                else if (scene == "TutorialBattle" && !TutorialV2Controller.Instance.NoTapShield.activeSelf) {
                    // The ">>" suffix makes the button tap a flick, but only while the flick
                    // lesson's text is showing.
                    string flick = run.Screen.Contains("InfoText/Label: 悪魔を長押ししてから") ? ">>" : "";
                    // (n + 5) % 6 tries go_MainButtons5 first, then 0 to 4, and takes the first
                    // one whose colliders are all enabled.
                    string button = Enumerable.Range(0, 6).Select(n => "go_MainButtons" + (n + 5) % 6).FirstOrDefault(Touchable);
                    // Order of choice: the magia break target, a dropped treasure box, a main
                    // button, or else the arrow.
                    run.Tap(Pressable("go_BoxCollider") ? "go_BoxCollider" : Touchable("TutorialDropTreasureBox(Clone)") ? "TutorialDropTreasureBox(Clone)" : button != null ? button + flick : "Arrow(Clone)");
                }
                else if (scene == "TutorialQuestResult" && !TutorialV2Controller.Instance.MessageWindow.activeSelf)
                    run.Tap(windows[window++ % windows.Length] + "/BoxCollider:NextWindow()");
                else if (scene == "TutorialGachaNewcomer") run.Tap("SceneController");
                else if (Touchable("MiniRineMessageWindow(Clone)")) run.Tap("MiniRineMessageWindow(Clone)");
                else if (!run.Tap(Choice + "BtnYes")) {
                    // The message window lives under the Story scene's controller in stories and
                    // under the tutorial overlay elsewhere.
                    run.Tap(scene == "Story" ? "SceneController/MessageWindow" : "TutorialV2/MessageWindow");
                    if (Touchable("Arrow(Clone)")) run.Tap("Arrow(Clone)");
                }
            }
            // The scene reached on the last pass or after the loop is not yet in the list, so it
            // is added here.
            if (SceneChangeManager.Instance.CurrentSceneName != scenes[scenes.Count - 1]) scenes.Add(SceneChangeManager.Instance.CurrentSceneName);
            return string.Join(" ", scenes.Skip(1));
        }

        /// <summary>
        /// True for a found object with every collider enabled; an object with no colliders also
        /// counts as touchable.
        /// </summary>
        static bool Touchable(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null && go.GetComponents<Collider>().All(c => c.enabled);
        }

        /// <summary>
        /// Searches the colliders themselves for an enabled one of this name on an active object.
        /// </summary>
        static bool Pressable(string name)
        {
            return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Any(c => c.enabled && c.name == name && c.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Only valid in the nickname scene: without its controller, the cast yields null and
        /// reading NicknameInput throws.
        /// </summary>
        static UIInput Nickname()
        {
            return ((C.TutorialSetNicknameController)Object.FindObjectOfType(typeof(C.TutorialSetNicknameController))).NicknameInput;
        }

        static void SaveStep(GameRun run, int step)
        {
            // The step is written under this run's data folder before it is saved, so the boot
            // that follows reads it back.
            EngineHost.PersistentDataPath = run.DataPath;
            PlayerPrefs.SetInt("CurrentTutorial2Index", step);
            PlayerPrefs.Save();
        }
    }
}
