/*
 * Drives the castle scenes and the expedition scene by tapping named objects. It then checks
 * request bodies read with run.Body, the request paths, the screen text and the user's data. The
 * facility and expedition states in the class summary decide which branch each tap takes: a
 * finished building, one still building that costs gems, or a spring that is due. Castle finds a
 * facility's component so a test can read its signage or call UpdateSignage directly, and CardSlot
 * turns a user card id into the place used in a tap name. The theories check the gem count, the
 * signboard text and when an expedition ends, without any taps.
 */
using System;
using System.Linq;
using C;
using Models;
using Models.Util;
using UnityEngine;
using Utility;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The castle (ExpandIndex and its scenes) and the expeditions, on the stand-in user: facility 1
    /// built with an owner, 2 building until 2099, 4 built past its end date, 6 a spring ready to
    /// harvest; expedition 1 finished, 2 running until far ahead, 3 idle.
    /// </summary>
    public class CastleTests
    {
        static ExpandCastleComponent Castle(string name)
        {
            // The path starts at UIRoot, so only a facility under the scene's layer is found.
            return GameObject.Find("UIRoot/SceneController/Layer/" + name).GetComponent<ExpandCastleComponent>();
        }

        /// <summary>The place (from 1) of the shown card of the given user card id in the card list.</summary>
        static int CardSlot(string ucardId)
        {
            Transform zone = GameObject.Find("UIRoot/SceneController/UcardZone").transform;
            // Only active children count, taken in child order.
            var shown = Enumerable.Range(0, zone.childCount).Select(i => zone.GetChild(i).gameObject).Where(go => go.activeSelf).ToList();
            // FindIndex is 0-based and returns -1 when no shown card has the id. Adding 1 makes
            // the result 1-based, and 0 means the card was not found.
            return shown.FindIndex(go => go.GetComponent<C.Ucard.Object.GeneralCardObject>().UCardStructure.Id == ucardId) + 1;
        }

        [Fact]
        public void RingMenuLevelsUpFinishesCancelsAndHarvestsFacilities()
        {
            // Start taps facility 1, then its ring menu's btn3, which opens the level-up popup.
            using (var run = new GameRun().Start("ExpandIndex", "Facility1/buildingTexture", "Facility1/goRingMenu/btn3")) {
                Assert.Contains("Layer/Facility4/nameText: 宝物庫", run.Screen);
                Assert.Contains("InformationMessage/MsgBalloon/Text: 工事が終わった施設があるよ。", run.Screen);
                Assert.Contains("FacilityLevelPopup/afterLevel: 施設Lv： 2/3", run.Screen);
                Assert.Contains("FacilityLevelPopup/moneyLabel: 必要資金： 500ゴールド", run.Screen);
                Assert.True(run.Tap("FacilityLevelPopup/buttonYes"));
                Assert.Contains("\"UfacilityKey\":\"1\",\"LevelupConstructionKey\":\"1\"", run.Body("expand/unity_expand_index/level_up"));
                // Gold falls from 5000 to 4500 after the 500-gold level-up.
                Assert.Contains("ExpandHeader/Gold: 4500", run.Screen);

                // Past its end date, a tap on the building finishes it without gems.
                Assert.True(run.Tap("Facility4/buildingTexture"));
                Assert.Contains("\"FacilityId\":\"4\",\"ConstructionId\":\"3\",\"UseGem\":false", run.Body("expand/unity_expand_index/finish"));
                // Only the finished facility's signage is hidden; facility 2, still building,
                // keeps its signage.
                Assert.False(Castle("Facility4").Signage.activeSelf);
                Assert.True(Castle("Facility2").Signage.activeSelf);

                // Still building: finishing now costs gems, asked first; cancelling returns the materials.
                Assert.True(run.Tap("Facility2/buildingTexture"));
                Assert.True(run.Tap("Facility2/goRingMenu/btn0"));
                // The gem count depends on the minutes left when the test runs, so it is matched
                // as any number.
                Assert.Matches("Popup/Message: ジェム[0-9]+個を消費して", run.Screen);
                Assert.True(run.Tap("BtnYes"));
                Assert.Contains("\"FacilityId\":\"2\",\"ConstructionId\":\"2\",\"UseGem\":true", run.Body("expand/unity_expand_index/finish"));
                Assert.True(run.Tap("Facility2/buildingTexture"));
                // The ring menu is opened again, and its btn2 cancels the build after the question
                // is confirmed.
                Assert.True(run.Tap("Facility2/goRingMenu/btn2"));
                Assert.True(run.Tap("BtnYes"));
                Assert.Contains("Popup/Message: 建造を中止し、資材を回収しました。\\n魔力の欠片x2", run.Screen);
                Assert.True(run.Tap("BtnEnter"));

                // The spring is due: the harvest costs no gems and plays the harvest with its drops.
                Assert.True(run.Tap("Facility6/buildingTexture"));
                Assert.True(run.Tap("Facility6/goRingMenu/btn0"));
                Assert.True(run.Tap("HarvestPopup/buttonYes"));
                // The harvest request names facility 6 with no gems, and drops are shown on the
                // facility.
                Assert.Contains("\"UfacilityKey\":\"6\",\"UseGem\":false", run.Body("expand/unity_expand_upwell/upwell_finish"));
                Assert.Contains("Facility6/HarvestPrefab(Clone)/DupItem0", run.Screen);
            }
        }

        [Fact]
        public void FacilitiesAreBuiltAndChangedButNotTheDeployedOneAndOwnersAreSetAndRemoved()
        {
            // btn1 on facility 1 opens the list of facilities that can be built there.
            using (var run = new GameRun().Start("ExpandIndex", "Facility1/buildingTexture", "Facility1/goRingMenu/btn1")) {
                Assert.Contains("FacilityTypeNameLabel: 訓練場スペース", run.Screen);
                // The first entry is the facility already placed, so it is refused with a popup
                // and no request is sent.
                Assert.True(run.Tap("UIInner/ListObjectPrefab(Clone)"));
                Assert.Contains("Popup/Message: 現在配置中の施設です。", run.Screen);
                Assert.True(run.Tap("BtnEnter"));
                // The third entry builds at a cost of 900 gold, and the second entry changes the
                // facility. Both request bodies carry facility 1.
                Assert.True(run.Tap("UIInner/ListObjectPrefab(Clone)#3"));
                Assert.Contains("facilityBuildPopup/moneyLabel: 必要資金： 900ゴールド", run.Screen);
                Assert.True(run.Tap("facilityBuildPopup/buttonYes"));
                Assert.Contains("\"FacilityId\":\"1\",\"ConstructionId\":\"6\"", run.Body("expand/unity_expand_index/start"));
                Assert.True(run.Tap("UIInner/ListObjectPrefab(Clone)#2"));
                Assert.True(run.Tap("facilityChangePopup/buttonYes"));
                Assert.Contains("\"FacilityId\":\"1\",\"ChangeConstructionKey\":\"5\"", run.Body("expand/unity_expand_facility/change_facility"));
                Assert.Contains("Popup/Message: 闘技場へ変更しました。", run.Screen);
                Assert.True(run.Tap("BtnEnter"));
                // After the change popup is closed, the scene stays on ExpandIndex.
                Assert.Equal("ExpandIndex", SceneChangeManager.Instance.CurrentSceneName);
            }
            // A new run is started for the owner part, opening facility 1's info with btn0.
            using (var run = new GameRun().Start("ExpandIndex", "Facility1/buildingTexture", "Facility1/goRingMenu/btn0")) {
                Assert.Contains("go_FacilityInfo/CurrentFacilityName: 現在の施設：訓練所 Lv1", run.Screen);
                // A card in a party cannot be the owner.
                Assert.True(run.Tap("UcardZone/prefab_GeneralCard(Clone)#" + CardSlot("4")));
                Assert.Contains("Popup/Message: 編成中の悪魔は選択できません。", run.Screen);
                Assert.True(run.Tap("BtnEnter"));
                // Card 8 is set as the owner after confirmation, then removed again with its own
                // confirmation.
                Assert.True(run.Tap("UcardZone/prefab_GeneralCard(Clone)#" + CardSlot("8")));
                Assert.True(run.Tap("go_SetUcardConfirmButton/SetUcard"));
                Assert.True(run.Tap("BtnYes"));
                Assert.Contains("\"UcardKey\":\"8\",\"FacilityId\":\"1\"", run.Body("expand/unity_expand_index/change_owner"));
                Assert.True(run.Tap("BtnEnter"));
                Assert.True(run.Tap("go_RemoveUcardConfirmButton/RemoveUcard"));
                Assert.True(run.Tap("BtnYes"));
                Assert.Contains("expand/unity_expand_index/remove_owner", run.Paths);
                Assert.Contains("Popup/Message: 担当悪魔を解任しました。", run.Screen);
            }
        }

        [Fact]
        public void ListsShowMaterialsPowerUpsAndMissionsAndGemsAreTradedForCoins()
        {
            // The gem purchase is opened and accepted on entry, and its body names product 1.
            using (var run = new GameRun().Start("ExpandIndex", "CallGemPurchasePopup", "GemPurchasePopup/buttonOk")) {
                Assert.Contains("\"ProductKey\":\"1\"", run.Body("gem/trade"));
                Assert.Contains("Popup/Message: 魔石1個を消費して\\nジェム10個を取得しました。", run.Screen);
            }
            using (var run = new GameRun().Start("ExpandMaterialList")) {
                Assert.Contains("ItemPrefab(Clone)/ItemName: 魔力の欠片", run.Screen);
            }
            using (var run = new GameRun().Start("ExpandPowerupList")) {
                Assert.Contains("goItems/item3/FacilityName: 施設名：魔力の泉", run.Screen);
            }
            // The first mission is tapped on entry, and the receive request names mission 1.
            using (var run = new GameRun().Start("ExpandMissionList", "MissionListPrefab(Clone)")) {
                Assert.Contains("\"MissionId\":\"1\"", run.Body("expand/unity_expand_mission/mission_receive"));
                Assert.Contains("ミッション報酬を受け取りました！[ffff00]\\nジェム10個", run.Screen);
            }
        }

        [Fact]
        public void ExpeditionsEndWithRewardsAreCancelledAndRefuseASharedParty()
        {
            using (var run = new GameRun().Start("ExpeditionIndex")) {
                // Expedition 1 shows as finished and expedition 2 counts down. The first list
                // entry is expedition 1.
                Assert.Contains("LeftTime/Prefix: 遠征が完了しました", run.Screen);
                Assert.Contains("LeftTime/Prefix: 遠征完了まで", run.Screen);
                Assert.True(run.Tap("ListObjectRoot/QuestShowPrefab(Clone)"));
                // Ending it sends quest 1 with deck 2, and the rewards are shown in the popup.
                Assert.Contains("\"QuestKey\":\"1\",\"SelectDeckKey\":\"2\"", run.Body("expedition/end"));
                Assert.Contains("特別報酬をプレゼントに送信しました。\\n200ゴールド\\n悪魔経験値50を取得しました！", run.Screen);
                Assert.True(run.Tap("BtnEnter"));
                // The ended expedition leaves the list; the running one asks before it is called back.
                Assert.DoesNotContain("QuestName: 近くの森の探索", run.Screen);
                // With the ended expedition gone, the first entry is the running expedition 2,
                // which asks before it is cancelled with deck 3.
                Assert.True(run.Tap("ListObjectRoot/QuestShowPrefab(Clone)"));
                Assert.Contains("Popup/Message: 現在パーティ3が遠征中です。", run.Screen);
                Assert.True(run.Tap("BtnYes"));
                Assert.Contains("\"QuestKey\":\"2\",\"SelectDeckKey\":\"3\"", run.Body("expedition/cancel"));

                // BtnGoShow switches to the list of expeditions to start. Its first entry shows a
                // 30-minute duration.
                Assert.True(run.Tap("BtnGoShow"));
                Assert.Contains("QuestShowPrefab(Clone)/QuestName: 湖の調査", run.Screen);
                Assert.True(run.Tap("ListObjectRoot/QuestShowPrefab(Clone)"));
                Assert.Contains("Magiabreak/comment: 0時間30分", run.Screen);
                // Party 1 shares a card with party 3: the code refuses it before any request.
                Assert.True(run.Tap("BtnSubmit"));
                Assert.Contains("Popup/Message: 他のパーティに参加している悪魔が含まれています。", run.Screen);
                Assert.DoesNotContain("expedition/start", run.Paths);
            }
        }

        [Fact]
        public void ExpeditionStartsWithAFreePartyAndIsListedAsRunning()
        {
            // Ending the finished expedition frees party 2; the flick button moves the confirm screen to it.
            using (var run = new GameRun().Start("ExpeditionIndex", "ListObjectRoot/QuestShowPrefab(Clone)", "BtnEnter", "BtnGoShow")) {
                Assert.True(run.Tap("ListObjectRoot/QuestShowPrefab(Clone)"));
                // moveViewDeckLeft() is the flick button's tap name; one move shows party 2.
                Assert.True(run.Tap("moveViewDeckLeft()"));
                Assert.Contains("Magiabreak/party_no: パーティ2", run.Screen);
                Assert.True(run.Tap("BtnSubmit"));
                // Quest 1 starts with deck 2, and the scene returns to the list.
                Assert.Contains("\"QuestKey\":\"1\",\"SelectDeckKey\":\"2\"", run.Body("expedition/start"));
                Assert.Equal("ExpeditionIndex", SceneChangeManager.Instance.CurrentSceneName);
                Assert.Contains("QuestShowPrefab(Clone)/QuestName: 近くの森の探索", run.Screen);
                Assert.DoesNotContain("LeftTime/Prefix: 遠征が完了しました", run.Screen);
                // The started quest is running in the user's data and no longer shows as finished.
                Assert.True(Singleton<G>.Instance.User.St.ExpeditionUQuests.Single(q => q.Id == "1").IsRunning());
            }
        }

        // Finishing now costs one gem per whole EXPAND_FINISH_USE_JEM_MINUTES (10) left; a part block is free.
        [Theory]
        [InlineData(-5.0, 0)]
        [InlineData(9.5, 0)]
        [InlineData(25.5, 2)]
        [InlineData(60.5, 6)]
        public void GemsToFinishNowCountWholeBlocksLeft(double minutesLeft, int gems)
        {
            using (var run = new GameRun().Start("ExpandIndex")) {
                // ExpandDt is the end time. With 25.5 minutes left there are 2 whole blocks, so 2
                // gems; 60.5 gives 6; 9.5 is under one block, so 0. At -5 the end has passed, so 0
                // gems and IsDoneExpand is true.
                var facility = new UserFacilityStructure { ExpandDt = UtilTime.CreateFromDt(DateTime.Now.AddMinutes(minutesLeft)) };
                Assert.Equal(gems, facility.GetRequiredGemAmountToBuildImmediately());
                // IsDoneExpand is true only when the end time has passed.
                Assert.Equal(minutesLeft < 0, facility.IsDoneExpand());
            }
        }

        // The signboard rounds minutes up and carries 60 minutes into an hour; 75% of 10 h has passed.
        [Theory]
        [InlineData(80.5, "あと1時間21分")]
        [InlineData(59.99, "あと1時間0分")]
        [InlineData(-1.0, "あと0時間0分")]
        public void SignboardCountsDownInHoursAndMinutes(double minutesLeft, string text)
        {
            using (var run = new GameRun().Start("ExpandIndex")) {
                // 80.5 minutes rounds up to 81 and shows as 1 hour 21. 59.99 rounds up to 60 and
                // shows as 1 hour 0. A negative span shows zero.
                Castle("Facility2").UpdateSignage(TimeSpan.FromMinutes(minutesLeft));
                // Carriage returns are removed and a newline is required after the text, so the
                // line must end right after it rather than merely begin with it.
                Assert.Contains("Facility2/SignageRemainTimeText: " + text + "\n", run.Screen.Replace("\r", ""));
            }
        }

        // An expedition ends TimeRequired minutes after its start.
        [Theory]
        [InlineData(-61, 60, true)]
        [InlineData(-59, 60, false)]
        public void ExpeditionFinishesAfterItsTimeRequired(int startedMinutesAgo, int timeRequired, bool finished)
        {
            var quest = new UserExpeditionQuestStructure {
                StartTime = UtilTime.CreateFromDt(DateTime.Now.AddMinutes(startedMinutesAgo)), TimeRequired = timeRequired,
            };
            // Started 61 minutes ago with 60 required, the expedition has finished; started 59
            // minutes ago, it has not.
            Assert.Equal(finished, quest.HasFinished());
        }
    }
}
