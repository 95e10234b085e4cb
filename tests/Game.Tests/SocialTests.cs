using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using GameServer;
using Models;
using UnityEngine;
using Utility;
using Xunit;

namespace Game.Tests
{
    /// <summary>Friends, shop, presents, info and account screens, each opened by name as the start program does.</summary>
    public class SocialTests
    {
        /// <summary>
        /// The live user structure of the booted game, read after a tap to see what the game kept.
        /// </summary>
        static UserStructure User { get { return Singleton<G>.Instance.User.St; } }

        /// <summary>What the user types into the input whose label is at path.</summary>
        static void Type(string path, string text)
        {
            // Searches every engine root, inactive objects included, for a path ending in "/" +
            // path. First throws when nothing matches and takes the first one when several do.
            Transform found = EngineHost.Roots.SelectMany(r => r.GetComponentsInChildren<Transform>(true))
                .First(t => Path(t).EndsWith("/" + path));
            // The label's text is set directly, as if typed, and no input events are raised.
            found.GetComponent<UILabel>().text = text;
        }

        /// <summary>
        /// Builds the full path by joining the names from the root down with "/", e.g.
        /// "Root/Panel/InputLabel", which ends with "/InputLabel".
        /// </summary>
        static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        /// <summary>Serves the given documents in front of the shipped data (restarting the server stand-in).</summary>
        static void Serve(GameRun run, params (string path, string json)[] documents)
        {
            // The full System.IO name is needed because this class's own Path method hides the
            // Path type.
            string dir = System.IO.Path.Combine(run.DataPath, "server");
            foreach (var d in documents) {
                // A document path such as "friend/search_by_id" becomes
                // server/friend/search_by_id.json, and its folder is created first.
                string file = System.IO.Path.Combine(dir, d.path + ".json");
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                File.WriteAllText(file, d.json);
            }
            run.Server.Stop();
            // Restarts on the same prefix the game already uses, so the game needs no new address.
            // The front folder is searched first, then the shipped data.
            run.Server.Start(Host.Program.Server, dir, StubServer.DefaultDataDir);
        }

        static string UserWith(string field, JsonNode value)
        {
            // Reads the shipped file on every call, so each result differs from the shipped user
            // only in the one field.
            JsonNode user = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(StubServer.DefaultDataDir, "user", "get.json")));
            user[field] = value;
            return user.ToJsonString();
        }

        [Fact]
        public void FriendIsShownRemovedAndGreeted()
        {
            using (var run = new GameRun().Start("FriendIndex")) {
                Assert.Contains("goFriendNum/Value: 1/13", run.Screen);
                Assert.Contains("goFriendReqNum/Num: 1", run.Screen);
                Assert.Contains("goGiftCount/Num: 1", run.Screen);
                // Start can be called again within the same run to boot another screen.
                run.Start("FriendList", "FriendPrefab(Clone)");
                Assert.Contains("Player/Nickname: フレンドA", run.Screen);
                run.Tap("Btn02FriendRelease");
                Assert.Contains("Popup/Message: フレンドを解除します。\\nよろしいですか？", run.Screen);
                run.Tap("BtnYes");
                Assert.Contains("\"RequestUserId\":\"2001\"", run.Body("friend/remove_friend"));
                Assert.Contains("Popup/Message: フレンドを解除しました。", run.Screen);
                run.Start("FriendList", "FriendPrefab(Clone)", "Btn02GreetingCheck");
                // While the greeting page shows in the overlay's web view, the main UI root is
                // hidden.
                Assert.NotNull(Overlayer.Instance.WebView.GetComponent<UniWebView>());
                Assert.False(Singleton<G>.Instance.UIRoot.activeSelf);
            }
        }

        [Fact]
        public void FriendRequestIsAcceptedAndSearchedUserIsAsked()
        {
            using (var run = new GameRun().Start("FriendRequestList", "FriendRequestPrefab(Clone)/Request/Button", "Btn01Approval")) {
                Assert.Contains("\"RequestUserId\":\"2003\"", run.Body("friend/add_friend"));
                Assert.Contains("Popup/Message: フレンド申請を承認しました。", run.Screen);
                run.Start("FriendSearch", "BtnSearch");
                Assert.Contains("Popup/Message: 検索したいフレンドの\\nユーザーIDを入力してください", run.Screen);
                // With nothing typed, the search only prompts for an id and makes no call.
                Assert.DoesNotContain("friend/search_by_id", run.Paths);
                Type("InputLabel", "3001");
                run.Tap("BtnSearch");
                Assert.Contains("Player/Nickname: 魔王D", run.Screen);
                run.Tap("BtnApplicationCenter");
                run.Tap("BtnYes");
                Assert.Contains("\"RequestUserId\":\"3001\"", run.Body("friend/friend_request"));
                Assert.Contains("Popup/Message: この魔王にフレンド申請を送りました。", run.Screen);
            }
        }

        [Fact]
        public void UnknownIdIsAnsweredWithTheServersMessage()
        {
            using (var run = new GameRun()) {
                // Served before Start, so the first search is already answered with the error
                // document.
                Serve(run, ("friend/search_by_id", "{\"Error\":{\"ErrorCode\":404,\"Message\":\"ユーザーが見つかりません。\"}}"));
                run.Start("FriendSearch");
                Type("InputLabel", "9999");
                run.Tap("BtnSearch");
                Assert.Contains("Popup/Message: ユーザーが見つかりません。", run.Screen);
                // After the error no player is shown.
                Assert.DoesNotContain("Player/Nickname", run.Screen);
            }
        }

        [Fact]
        public void GiftsTakenAndSentGoInOneRequestOnLeaving()
        {
            using (var run = new GameRun().Start("FriendGift", "FriendGiftPrefab(Clone)", "GoSendBtn",
                "SendGiftFriendPrefab(Clone)/SendGift/Button", "GoReceiveBtn")) {
                // Taking and sending gifts makes no call; only leaving the screen does.
                Assert.DoesNotContain("gift/put", run.Paths);
                run.Tap("goBackButton");
                string body = run.Body("gift/put");
                Assert.Contains("\"ReceiveUgiftKeys\":[\"1\"]", body);
                Assert.Contains("\"SendGiftData\":{\"2001\":\"1\"}", body);
            }
        }

        [Fact]
        public void ShopSellsForStonesAndRefusesWhatIsNotNeeded()
        {
            using (var run = new GameRun().Start("ShopIndex", "go_UcardExtensionRow/BtnEnter", "go_BtnUcardExtensionEnter")) {
                Assert.Contains("\"ShopId\":\"expand_max_ucard_count\"", run.Body("shop/buy"));
                Assert.Contains("悪魔枠を[ff0000]5枠[ffffff]拡張しました。", run.Screen);
                run.Tap("BtnEnter");
                run.Tap("go_HpMaxRow/BtnEnter");
                run.Tap("go_BtnHpMaxEnter");
                Assert.Contains("Popup/Message: 体力が減っていません。", run.Screen);
                // Exactly one shop/buy was sent, so the unneeded recovery was refused without a
                // call.
                Assert.Single(run.Paths, "shop/buy");
            }
        }

        [Fact]
        public void GemPurchaseIsNotPaidAndOnlyTheServerGrantsOne()
        {
            using (var run = new GameRun().Start("ShopBuy", "MagicStoneRowPrefab(Clone)/go_Btn")) {
                Assert.Contains("MagicStoneRowPrefab(Clone)/Price: ￥120", run.Screen);
                // Without a store purchase the buy fails in the game, and no payment/put call is
                // made.
                Assert.Contains("Popup/Message: 購入処理を完了できませんでした。", run.Screen);
                Assert.DoesNotContain("payment/put", run.Paths);
                GoogleIAB.SetTestPurchase(new GooglePurchase { productId = "coin_5", originalJson = "{}", signature = "test" });
                run.Tap("BtnEnter");
                run.Tap("MagicStoneRowPrefab(Clone)/go_Btn");
                Assert.Contains("payment/put", run.Paths);
                Assert.Contains("Popup/Message: 購入を確認できませんでした。", run.Screen);
                // The server did not confirm the purchase, so the coins stay unchanged.
                Assert.Equal(20, User.Coin);
            }
        }

        [Fact]
        public void GemsAreTradedForStonesFromTheCastleHeader()
        {
            using (var run = new GameRun().Start("ExpandIndex", "ExpandHeader/CallGemPurchasePopup", "GemPurchasePopup/buttonOk")) {
                Assert.Contains("\"ProductKey\":\"1\"", run.Body("gem/trade"));
                Assert.Contains("Popup/Message: 魔石1個を消費して\\nジェム10個を取得しました。", run.Screen);
            }
        }

        [Fact]
        public void RefundPeriodOpensTheRefundInfoAfterTheTitle()
        {
            using (var run = new GameRun()) {
                // The user/get answer with CloseProgressState 1 is what leads past the title to
                // the refund info.
                Serve(run, ("user/get", UserWith("CloseProgressState", 1)));
                run.Start(null, "TapToStart");
                Assert.Contains("SceneController/UserIdValue: 1001", run.Screen);
                Assert.Contains("SceneController/FreeCoinValue: 20", run.Screen);
            }
        }

        [Fact]
        public void PresentIsTakenAndACardIsRefusedWhenTheBoxIsFull()
        {
            using (var run = new GameRun().Start("Present", "PresentPrefab(Clone)/ReceiveBtn")) {
                Assert.Contains("PresentPrefab(Clone)/PresentName: 魔石1個", run.Screen);
                Assert.Contains("\"ReceivePresentKeys\":[\"1\"]", run.Body("present/put"));
                // The request count is taken here so that the refused receive can be shown to send
                // nothing.
                int requests = run.Paths.Count;
                // Setting the maximum to the current count leaves the box full.
                User.MaxUcardCount = User.CurrentUcardCount;
                run.Tap("PresentPrefab(Clone)/ReceiveBtn#2");
                Assert.Contains("Popup/Message: 悪魔所持上限に達しています。", run.Screen);
                Assert.Equal(requests, run.Paths.Count);
            }
        }

        [Fact]
        public void OptionsAreKeptAndUserInfoAndHistoryShown()
        {
            using (var run = new GameRun().Start("InfoIndex", "Btn04_Option", "go_CheckBox_BGEffectOFF")) {
                Assert.Equal("false", PlayerPrefs.GetString("BackEffectKey"));
                // Each box sets its own state: ON tapped while on keeps the effect on.
                run.Tap("go_CheckBox_BGEffectON");
                // Tapping ON twice must leave the effect on, so the box does not toggle.
                run.Tap("go_CheckBox_BGEffectON");
                Assert.Equal("true", PlayerPrefs.GetString("BackEffectKey"));
                run.Start("InfoIndex", "Btn01_UserHistory");
                Assert.Contains("ScrollHistoryPrefab(Clone)/Detail: [ffff99]クエストクリア回数", run.Screen);
                run.Start("InfoIndex", "Btn00_User", "BtnRename", "ChangeNicknameEnterBtn");
                Assert.Contains("Popup/Message: 「[fe9948]テスター[ffffff]」に変更しました。", run.Screen);
                run.Tap("BtnEnter");
                run.Tap("ModifyPlayerTitleButton");
                run.Tap("TitlePrefab(Clone)");
                Assert.Contains("\"TitleId\":\"1\"", run.Body("player_title/modify"));
                Assert.Contains("SceneController/UserTitle: 新人", run.Screen);
            }
        }

        [Fact]
        public void DataIsPublishedAndTakenOverWithTheCodeTyped()
        {
            using (var run = new GameRun().Start("InfoIndex", "Btn06_Data", "BtnDataPublish", "PublishBtn")) {
                Assert.Contains("move_user/id_take_over_request", run.Paths);
                Assert.Contains("SceneController/TakeOverCode: AB12CD34", run.Screen);
                run.Start("InfoDataTakeover");
                // The two prompt texts, typed as values, get the input-error popup and no takeover
                // call.
                Type("TakeoverCode", "引き継ぎコードを入力");
                Type("TakeoverPassword", "パスワードを入力");
                run.Tap("TakeoverBtn");
                Assert.Contains("Popup/Message: 入力に誤りがあるため、\\n引継ぎできません。", run.Screen);
                // Contains on the path list matches whole elements, so id_take_over_request does
                // not count here.
                Assert.DoesNotContain("move_user/id_take_over", run.Paths);
                run.Tap("BtnEnter");
                Type("TakeoverCode", "AB12CD34");
                Type("TakeoverPassword", "pass");
                run.Tap("TakeoverBtn");
                Assert.Contains("\"TakeoverCode\":\"AB12CD34\"", run.Body("move_user/id_take_over"));
                Assert.Contains("Popup/Message: データの引き継ぎが完了しました。", run.Screen);
            }
        }

        [Fact]
        public void SerialNumberRewardGoesToThePresents()
        {
            using (var run = new GameRun().Start("InfoSerialNumber")) {
                Type("go_Label_Input", "SERIAL1");
                run.Tap("go_SubmitBtn");
                Assert.Contains("\"SerialNumber\":\"SERIAL1\"", run.Body("serial_number/receive_reward"));
                Assert.Contains("Popup/Message: 報酬をプレゼントに送信しました！", run.Screen);
                run.Tap("BtnEnter");
                Assert.Contains("Headline/Label: プレゼント", run.Screen);
            }
        }

        [Fact]
        public void TermsOfUseAreAgreedBeforeMypage()
        {
            using (var run = new GameRun()) {
                // user/get reports terms not agreed, and agreement/update answers with a user that
                // has agreed.
                Serve(run, ("user/get", UserWith("AgreedToTermsOfUse", false)),
                    ("agreement/update", "{\"User\":" + UserWith("AgreedToTermsOfUse", true) + "}"));
                run.Start(null, "TapToStart", "buttonAgree");
                Assert.Contains("\"DoesAgreed\":true", run.Body("agreement/update"));
                Assert.Contains("Headline/Label: マイページ", run.Screen);
            }
        }

        [Fact]
        public void NoticeOpensInTheWebViewAndRedirectPopupIsRecorded()
        {
            using (var run = new GameRun().Start("InfoIndex", "BtnNotice")) {
                // Opening the notice hides the main UI root behind the web view.
                Assert.False(Singleton<G>.Instance.UIRoot.activeSelf);
                // A popup closed once, the screen's redirect popup shows on the next visit.
                run.Start("InfoUser", "BtnRename", "ChangeNicknameEnterBtn", "BtnEnter", "BtnBack");
                // The renaming run closes a popup first, so returning shows the screen's redirect
                // popup.
                Assert.Contains("SubTutorialPopup/Sprite/0: [sprite] redirect1", run.Screen);
                run.Tap("SubTutorialPopup/Buttons/BtnEnter");
                Assert.Contains("\"RedirectPopupCompleteFlgKey\":\"always\"", run.Body("redirect_popup/put"));
            }
        }

        /// <summary>An answer is taken only with the server's signature; a failed call offers a retry.</summary>
        [Theory]
        [InlineData("signed", true)]
        [InlineData("wrong", false)]
        [InlineData("missing", false)]
        public void AnswerIsTakenOnlyWhenSigned(string signature, bool taken)
        {
            // A private listener on a fresh loopback prefix answers every request, whatever its
            // path, with the shipped user_log/get.json.
            var listener = new HttpListener();
            string prefix = StubServer.FreeLoopbackPrefix();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() => {
                byte[] answer = File.ReadAllBytes(System.IO.Path.Combine(StubServer.DefaultDataDir, "user_log", "get.json"));
                while (listener.IsListening) {
                    HttpListenerContext c;
                    // Once the listener is closed in the finally block, GetContext throws and the
                    // task ends.
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                    if (signature != "missing") {
                        c.Response.Headers["X-TIMESTAMP"] = timestamp;
                        // "signed" signs the timestamp as sent, while "wrong" signs the timestamp
                        // with a "1" appended, so its hash does not fit the header's timestamp.
                        c.Response.Headers["X-HASH_VALUE"] = StubServer.Sign(signature == "signed" ? timestamp : timestamp + "1");
                    }
                    c.Response.OutputStream.Write(answer, 0, answer.Length);
                    c.Response.Close();
                }
            });
            try {
                using (var run = new GameRun().Start("InfoIndex")) {
                    Urls.URL_BASE = prefix;
                    run.Tap("Btn01_UserHistory");
                    Assert.Equal(taken, run.Screen.Contains("Detail: [ffff99]クエストクリア回数"));
                    // An answer that is not taken leaves the retry popup in place of the history.
                    Assert.Equal(!taken, run.Screen.Contains("Popup/Message: 実行できませんでした。\\n電波状態の良い場所で\\nリトライしてください。[0001]"));
                }
            } finally {
                // Closed even when an assertion fails, which also stops the background loop.
                listener.Close();
            }
        }

        [Fact]
        public void CallToAServerThatIsDownIsRetried()
        {
            using (var run = new GameRun().Start("InfoIndex")) {
                // The server goes down after booting, so only the history call fails.
                run.Server.Stop();
                run.Tap("Btn01_UserHistory");
                Assert.Contains("Popup/Message: 実行できませんでした。", run.Screen);
                Assert.Contains("BtnYes/Label: リトライ", run.Screen);
                // Restarts on the same prefix, so the retry reaches the server again without any
                // change to the game.
                run.Server.Start(Host.Program.Server, StubServer.DefaultDataDir);
                run.Tap("BtnYes");
                Assert.Contains("Detail: [ffff99]クエストクリア回数", run.Screen);
            }
        }
    }
}
