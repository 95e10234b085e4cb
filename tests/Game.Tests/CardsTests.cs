/*
 * Opens the gacha, card, deck, item and roulette scenes by name through a GameRun, taps named
 * objects, and checks the screen text, the request paths and the user's data afterwards. The
 * user's data is read through the singleton's User.St, the same data the scenes change. CellOf
 * turns a user card key into a tap name for the card list. Leave changes scene the way a back
 * button does. Button wires a new button to a method on a scene object. Several screens send their
 * request only when left, so Leave comes before those path checks. The file ends with direct
 * checks of the union, level and diff-update rules.
 */
using System.Collections.Generic;
using Models;
using Models.Util;
using UnityEngine;
using Utility;
using Xunit;

namespace Game.Tests
{
    /// <summary>Gacha, cards and items: each screen opened by name, as the start program does.</summary>
    public class CardsTests
    {
        /// <summary>
        /// Tap name of the card list cells. CellOf, and one test directly, add a "#n" suffix for
        /// the nth shown cell.
        /// </summary>
        const string Cell = "UcardZone/Unit(Clone)";

        static UserStructure User { get { return Singleton<G>.Instance.User.St; } }

        /// <summary>The tap name of the list cell that shows the user's card of that key.</summary>
        static string CellOf(string ucardKey)
        {
            // n counts only active children named Unit(Clone), in child order from 1, so the
            // suffix numbers a cell among the shown ones. Hidden cells and other children get no
            // number.
            int n = 0;
            foreach (Transform cell in GameObject.Find("UcardZone").transform) {
                if (!cell.gameObject.activeSelf || cell.name != "Unit(Clone)") continue;
                n++;
                var card = cell.GetComponent<C.Ucard.Object.GeneralCardObject>().UCardStructure;
                // A cell with no card structure is still counted but never matches.
                if (card != null && card.Id == ucardKey) return Cell + "#" + n;
            }
            // Null when no shown cell holds that key.
            return null;
        }

        /// <summary>A back button of the scene: the game's SceneChange to the given scene.</summary>
        static void Leave(string scene)
        {
            // The object is named BtnBack and given a SceneChange aimed at the target scene, so
            // the change runs through the game's own scene change code, along with whatever the
            // current scene sends when it is left.
            var back = new GameObject("BtnBack").AddComponent<SceneChange>();
            back.StepSceneName = scene;
            back.SceneChangeLoad();
            // Settle runs before the test goes on, so the checks of run.Paths that follow see the
            // requests sent on leaving.
            Host.Program.Settle();
        }

        [Fact]
        public void GachaDrawPaysAndShowsTheCardsGotInTheResult()
        {
            using (var run = new GameRun().Start("GachaIndex")) {
                Assert.Contains("PicUpArea/banner/text: 魔石召喚で仲間を呼ぼう", run.Screen);
                Assert.Contains("CoinGachaBtn/BtnRenGacha/GachaCountText: 20", run.Screen);
                Assert.True(run.Tap("CoinGachaBtn/BtnRenGacha"));
                // 20 coins at 5 a draw leave four single draws: the multi draw offers those four.
                Assert.Contains("Popup/Data/Desc: [deb887]20", run.Screen);
                Assert.Contains("で4回連続", run.Screen);
                // These taps confirm the draw, then move through the draw's screens to the result.
                // Each tap name is passed as the assertion message, so a failed step is named.
                foreach (string tap in new[] { "Popup/Buttons/Request", "go_BoxColider", "go_Result" })
                    Assert.True(run.Tap(tap), tap);
                Assert.Contains("gacha/put", run.Paths);
                Assert.Contains("Headline/Label: 召喚結果", run.Screen);
                Assert.Contains("CardLabel: No.0116", run.Screen);
                Assert.Contains("CardLabel: No.0073", run.Screen);
                // The drawn card is added under key 12, and the 20 coins are all spent, leaving 0.
                Assert.NotNull(User.GetUcard("12"));
                Assert.Equal(0, User.Coin);
            }
        }

        [Fact]
        public void DrawTheUserCannotPayForIsRefusedWithoutARequest()
        {
            using (var run = new GameRun().Start("GachaIndex", "CoinGachaBtn/BtnGacha")) {
                // Coin is set to 0 after the confirm popup is open. The check happens when the
                // draw is confirmed, and no gacha/put is sent.
                User.Coin = 0;
                Assert.True(run.Tap("Popup/Buttons/Request"));
                Assert.Contains("Popup/Message: 魔石が足りません。", run.Screen);
                Assert.DoesNotContain("gacha/put", run.Paths);
            }
        }

        [Fact]
        public void CardListShowsACardAndItsLockIsToggled()
        {
            using (var run = new GameRun().Start("UcardList")) {
                // CellOf finds card 1 by its key among the shown cells, not by its place in the
                // list.
                Assert.True(run.Tap(CellOf("1")));
                Assert.Contains("charactorName: 炎の剣士", run.Screen);
                Assert.Contains("cardStatus/Level: 5/20", run.Screen);
                Assert.Contains("SkillName: 斬撃", run.Screen);
                // The lock toggle sends its request. Both the shown label and the card's LockFlag
                // then change.
                Assert.True(run.Tap("LockBtn"));
                Assert.Contains("card/toggle_ucard_lock", run.Paths);
                Assert.Contains("LockBtn/text: [ffff90]保護中[ffffff]", run.Screen);
                Assert.True(User.GetUcard("1").LockFlag);
            }
        }

        [Fact]
        public void UnionRefusesADeckCardThenFusesTwoMaterials()
        {
            using (var run = new GameRun().Start("UcardUnion2")) {
                Assert.True(run.Tap(CellOf("2")));
                // The tap on card 3 brings up the party popup, which must be closed before the
                // next pick. Cards 13 and 14 are then taken as the materials.
                Assert.True(run.Tap(CellOf("3")));
                Assert.Contains("Popup/Message: パーティに所属しているため、", run.Screen);
                Assert.True(run.Tap("Popup/Buttons/BtnEnter"));
                Assert.True(run.Tap(CellOf("13")));
                Assert.True(run.Tap(CellOf("14")));
                Assert.True(run.Tap("NextButton"));
                // Two materials at 100 exp each give 200 exp. Gold is 2 × (100 × 10 − 100) = 1800,
                // the same numbers the rule test further down gets with card 1 as the base.
                Assert.Contains("goUnionResult/text/Exp: 200", run.Screen);
                Assert.Contains("goUnionResult/text/Gold: 1800", run.Screen);
                Assert.True(run.Tap("ExecuteUnionButton"));
                Assert.Contains("union/do", run.Paths);
                Assert.Contains("goCardName: 水の術士", run.Screen);
                Assert.Contains("goLevel: [33ccff]6[ffffff]/20[ffff99] (+3)", run.Screen);
                // Material 13 is removed from the user's cards after the union.
                Assert.Null(User.GetUcard("13"));
            }
        }

        [Fact]
        public void EvolutionAsksThenTurnsTheBaseIntoTheNextCard()
        {
            // Card 15: the level-20 card that the recipe of master data evolves, with card 16.
            using (var run = new GameRun().Start("UcardUnionEvoSelect")) {
                Assert.True(run.Tap(CellOf("15")));
                // The evolution screen shows one material used and a cost of 1000 gold before
                // anything is asked.
                Assert.Contains("MaterialPrefab(Clone)/AddSpParts/RestNum: [ccccff]1体使用", run.Screen);
                Assert.Contains("TextGoldNum: 1000", run.Screen);
                Assert.True(run.Tap("EvoBtn"));
                Assert.Contains("Popup/Message: 進化を実行するとレベルが1に戻りますが", run.Screen);
                Assert.True(run.Tap("Popup/Buttons/BtnYes"));
                Assert.Contains("evolution/do", run.Paths);
                Assert.Contains("go_Name: 覇の魔王", run.Screen);
                // The base keeps its key 15 but now holds card 0116, and material 16 is removed.
                Assert.Equal("0116", User.GetUcard("15").CardId);
                Assert.Null(User.GetUcard("16"));
            }
        }

        [Fact]
        public void DeckSlotTakesTheChosenCardAndIsSentOnLeaving()
        {
            // The third shown cell is tapped on entry. Nothing is sent until the scene is left;
            // then the changed deck goes out as card/update_deck.
            using (var run = new GameRun().Start("UcardOrganizeList", Cell + "#3")) {
                Assert.Contains("PartyNo/PartyImage/text: パーティ1", run.Screen);
                Assert.DoesNotContain("card/update_deck", run.Paths);
                Leave("Mypage");
                Assert.Contains("card/update_deck", run.Paths);
            }
        }

        [Fact]
        public void DeckScreenShowsEachPartysCardsInItsSlotsAndSendsNothingUnchanged()
        {
            using (var run = new GameRun().Start("UcardOrganize")) {
                Assert.Contains("UiGrid/PartyPrefab(Clone)/Unit1/LevLabel: LV  10", run.Screen);
                Assert.Contains("UiGrid/PartyPrefab(Clone)/Unit4/Atk: 48", run.Screen);
                Assert.Contains("PartyNo/PartyImage/cost: コスト：18/36", run.Screen);
                Leave("Mypage");   // nothing changed: nothing sent
                Assert.DoesNotContain("card/update_deck", run.Paths);
            }
        }

        [Fact]
        public void ItemDeckTakesTheChosenCountAndSendsItOnLeaving()
        {
            using (var run = new GameRun().Start("UItemOrganize", "ItemList/UIInner/ItemPrefab(Clone)")) {
                Assert.Contains("OrganizeShow/ItemDesc: 味方1体のHPを回復", run.Screen);
                Assert.Contains("OrganizeShow/MaxNumText: 編成上限数 [fe9948]3", run.Screen);
                // EnterBtn sets the chosen count, but item/update_deck is only sent when the scene
                // is left.
                Assert.True(run.Tap("OrganizeShow/EnterBtn"));
                Leave("Mypage");
                Assert.Contains("item/update_deck", run.Paths);
            }
        }

        /// <summary>A button of the scene wired to a method of the given object, as the scene wires it.</summary>
        static string Button(string name, GameObject target, string function)
        {
            // UIButtonMessage calls functionName on target when the button is tapped. The button
            // is a new scene object, and its name is returned so it can be passed straight to
            // run.Tap.
            var button = new GameObject(name).AddComponent<UIButtonMessage>();
            button.target = target;
            button.functionName = function;
            return name;
        }

        [Fact]
        public void RouletteOnMypageSpinsToTheServersNumberAndTellsThePrize()
        {
            using (var run = new GameRun().Start("Mypage")) {
                // The roulette's methods are reached through buttons built here, wired to
                // tapRouletteButton and tapStartRouletteButton.
                GameObject roulette = GameObject.Find("Roulette");
                Assert.True(run.Tap(Button("RouletteBtn", roulette, "tapRouletteButton")));
                Assert.Contains("Roulette/RouletteItem4/Icon/Sprite/Label: [ff0000]回復薬[ffffff] 1個", run.Screen);
                Assert.True(run.Tap(Button("SpinBtn", roulette, "tapStartRouletteButton")));
                Assert.Contains("roulette_bonus/put", run.Paths);
                // The predicate is never true, so RunUntil runs the full 90 before returning.
                EngineHost.RunUntil(() => false, 90);   // the highlight's steps, then the prize
                Assert.Contains("Popup/Message: 魔石1個を獲得しました。", run.Screen);
            }
        }

        [Fact]
        public void EquipmentGoesOnAHardPointOfTheChosenCard()
        {
            using (var run = new GameRun().Start("UcardEquipCharaSelect")) {
                Assert.True(run.Tap(CellOf("1")));
                Assert.Contains("ItemPrefab(Clone)/ItemName: 守護の精", run.Screen);
                // Picks the first hard point and the first item, then confirms. equipment/modify
                // is sent, and item 1 ends up in the card's first equipped slot.
                foreach (string tap in new[] { "HardPointPrefab(Clone)", "ItemPrefab(Clone)", "ButtonDecide" })
                    Assert.True(run.Tap(tap), tap);
                Assert.Contains("equipment/modify", run.Paths);
                Assert.Equal("1", User.GetUcard("1").EquippedItemIds[0]);
            }
        }

        [Fact]
        public void UnitLibraryListsTheCardsAndShowsOne()
        {
            // Entered from the unit menu, whose buttons change scene by SceneChange.
            using (var run = new GameRun().Start("UcardIndex")) {
                // Leave stands in for the unit menu button that enters the library scene.
                Leave("InfoUnitLibrary");
                Assert.Contains("PanelRoot/CardRowPrefab(Clone)/CardRawParts/CardLabel: No.0116", run.Screen);
                // The "#2" suffix taps the second row, which shows card No. 0053.
                Assert.True(run.Tap("PanelRoot/CardRowPrefab(Clone)#2"));
                Assert.Contains("Headline/Label: 図鑑", run.Screen);
                Assert.Contains("cardName: 水の術士", run.Screen);
                Assert.Contains("UnitNumber: No. 0053", run.Screen);
            }
        }

        [Fact]
        public void SellWithNothingSelectedIsRefusedThenTwoCardsAreSold()
        {
            // SellConfirmBtn is tapped on entry with nothing selected, which brings up the refusal
            // text instead of a confirm.
            using (var run = new GameRun().Start("UcardSell", "SellConfirmBtn")) {
                Assert.Contains("売却する悪魔が選択されていません。", run.Screen);
                Assert.True(run.Tap("BackButton/BtnEnter"));
                Assert.True(run.Tap(CellOf("13")));
                Assert.True(run.Tap(CellOf("14")));
                Assert.True(run.Tap("SellConfirmBtn"));
                Assert.True(run.Tap("SellConfirm/OkButton"));
                Assert.Contains("card/sell", run.Paths);
                Assert.Contains("Popup/Message: 悪魔を[fe9948]200ゴールド[ffffff]で\\n売却しました。", run.Screen);
                // Selling two cards for 200 gold raises the user's 5000 to 5200.
                Assert.Equal(5200, User.Gold);
            }
        }

        [Fact]
        public void ItemSellAsksForACountThenSellsOnLeaving()
        {
            // The second item's row is picked, and EnterBtn asks for a count before anything is
            // sold.
            using (var run = new GameRun().Start("UItemSellList", "ItemPrefab(Clone)#2", "EnterBtn")) {
                Assert.Contains("Popup/Message: 売却するアイテムの個数を設定してください。", run.Screen);
                Assert.True(run.Tap("Popup/Buttons/BtnEnter"));
                // Dragging the slider to its end: all ten.
                GameObject.Find("Slider").GetComponent<UISlider>().sliderValue = 1f;
                // A slider value of 1 is the slider's end, giving the whole stock of ten. The sale
                // message then shows 300 gold.
                Assert.Contains("SellNum: 10個", run.Screen);
                Assert.True(run.Tap("EnterBtn"));
                Assert.True(run.Tap("Popup/Buttons/BtnYes"));
                Assert.Contains("ItemName: [fe9948]300ゴールド[ffffff]で売却しました。", run.Screen);
                Leave("Mypage");
                Assert.Contains("item/sell", run.Paths);
            }
        }

        [Fact]
        public void ItemCompoundUsesTheFormulaAndSendsItOnLeaving()
        {
            using (var run = new GameRun().Start("UItemCompoundList", "CompoundItemPrefab(Clone)", "EnterBtn")) {
                Assert.Contains("ItemName: 回復薬", run.Screen);
                Assert.Contains("CompoundElementItemPrefab(Clone)/ItemNum: 8", run.Screen);
                // The scene's count of 6 matches what the user holds of item 1 once
                // production/produce has been sent on leaving.
                Assert.Contains("SceneController/ItemNum: 6", run.Screen);
                Leave("Mypage");
                Assert.Contains("production/produce", run.Paths);
                Assert.Equal(6, User.GetUitem("1").Num);
            }
        }

        [Fact]
        public void CubeTradeAsksCanBeCancelledAndTradesTheRewardForCubes()
        {
            using (var run = new GameRun().Start("UItemCubeCompoundList", "CubeCompoundListPrefab(Clone)")) {
                Assert.Contains("Content/Name: 回復薬×1\\nキューブ10個と\\n交換しますか？\\n\\n現在のサモンキューブ 所持数：10", run.Screen);
                // Cancel closes the confirm without a request, so its text leaves the screen. The
                // list cell is tapped again to reopen it.
                Assert.True(run.Tap("Content/Btn/Cancel"));
                Assert.DoesNotContain("Content/Name:", run.Screen);
                Assert.True(run.Tap("CubeCompoundListPrefab(Clone)"));
                Assert.True(run.Tap("Content/Btn/Trade"));
                // Body gives the trade request's JSON, which carries the chosen reward's key. The
                // shown cube count then falls from 10 to 0.
                Assert.Contains("\"RewardKey\":\"1\"", run.Body("trade/put"));
                Assert.Contains("Popup/Message: 回復薬×1を手に入れました!", run.Screen);
                Assert.Contains("SceneController/UIItemNum: 0", run.Screen);
                Assert.Equal(6, User.GetUitem("1").Num);
            }
        }

        // Rules: union experience and gold from the master tables (card 1: R, level 5, 40 exp;
        // cards 13 and 14: material cards of table sozai2, 100 exp each, another type).
        [Fact]
        public void UnionExperienceAndGoldComeFromTheTables()
        {
            using (new GameRun().Start("UcardIndex")) {
                var union = UnionConditionStructure.GetCurrent();
                // The null middle slot is an empty material place, so the totals come from cards
                // 13 and 14 only: 2 × 100 = 200 exp, and 2 × (100 × 10 − 100) = 1800 gold.
                var materials = new List<UserCardStructure> { User.GetUcard("13"), null, User.GetUcard("14") };
                Assert.Equal(200, union.GetUnionUpdateKeiken(User.GetUcard("1"), materials));
                Assert.Equal(2 * (100 * 10 - 100), union.GetUnionUseGold(User.GetUcard("1"), materials));
            }
        }

        [Theory]
        [InlineData(200, 0, 5, 240)]   // under the 300 that level 5 needs
        [InlineData(300, 1, 6, 40)]    // 340: level 6, the rest carried over
        [InlineData(700, 2, 7, 80)]    // 740 - 300 - 360
        [InlineData(100000, -1, 20, -1)] // stops at the card's max level, 20
        public void ExperienceRaisesTheLevelByTheLevelTable(int gain, int levelsUp, int level, int keiken)
        {
            using (new GameRun().Start("UcardIndex")) {
                UserCardStructure card = User.GetUcard("1");
                // UpdateKeiken returns the number of levels gained; card 1 starts at level 5 with
                // 40 exp. A gain of 300 gives 340 − 300 = 40 left at level 6. A gain of 700 gives
                // 740 − 300 = 440, then 440 − 360 = 80 at level 7, so level 6 needs 360.
                int gained = card.UpdateKeiken(gain);
                // A negative levelsUp or keiken in the data skips that check, so the max-level
                // case only fixes the level at 20.
                if (levelsUp >= 0) Assert.Equal(levelsUp, gained);
                Assert.Equal(level, card.Level);
                if (keiken >= 0) Assert.Equal(keiken, card.Keiken);
            }
        }

        [Fact]
        public void StructureDiffUpdateSetsNamedMembersAndIgnoresOthers()
        {
            // Runs without a GameRun. StructureDiffUpdate sets the members the dictionary names,
            // leaves Keiken at 40, and ignores NoSuchMember without throwing.
            var card = new UserCardStructure { Level = 5, Keiken = 40 };
            new StructureDiffUpdate(card).Update(new Dictionary<string, object> {
                { "Level", 6 }, { "LockFlag", true }, { "NoSuchMember", 1 } });
            Assert.Equal(6, card.Level);
            Assert.True(card.LockFlag);
            Assert.Equal(40, card.Keiken);
        }
    }
}
