using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using C.NewQuestBattle.Model;
using GameServer;
using Models;
using Models.Util;
using Utility;
using Xunit;

namespace Game.Tests
{
    public class PvPRaidTests
    {
        /// <summary>
        /// Reads the live user structure of the booted game, so the assignments the tests make here
        /// change the state the game itself checks; it is only usable after Start has booted.
        /// </summary>
        static UserStructure St { get { return Singleton<G>.Instance.User.St; } }

        /// <summary>
        /// Null when no web view exists in the scene, which is how a test sees that a page was
        /// closed.
        /// </summary>
        static UniWebView Page { get { return UnityEngine.Object.FindObjectOfType<UniWebView>(); } }

        [Fact]
        public void PvPIndexShowsTheWeeklyPointsAndPagesAndFindsAnOpponent()
        {
            // Start asserts that each tap found an object, so a missing PvP info entry fails the
            // test here.
            using (var run = new GameRun().Start("QuestIndex", "PvPInfoViewObject(Clone)")) {
                Assert.Contains("Headline/Label: 闘技場", run.Screen);
                Assert.Contains("TextWeeklyPoint: 120", run.Screen);
                // The record and mission pages open in the web view and close by the page's link.
                foreach (string button in new[] { "ButtonResults", "ButtonRankTable" }) {
                    Assert.True(run.Tap(button));
                    Assert.NotNull(Page);
                    // Feeds the page link to the web view as a loaded page would, and Settle lets
                    // the game act on it before the view is checked to be gone.
                    Page.Load("uniwebview://close");
                    Host.Program.Settle();
                    Assert.Null(Page);
                }

                Assert.True(run.Tap("ButtonBattle"));
                // Contains on the path list looks for an equal element, so the test only requires
                // that the call was made at some point during the tap.
                Assert.Contains("pvp/find_opponent", run.Paths);
                Assert.Contains("StatusWindow/TitleParts/Name: 闘技場", run.Screen);
                Assert.Contains("HelperPrefab(Clone)/UserName: 対戦相手C", run.Screen);
            }
        }

        [Fact]
        public void RaidListNotifiesTheJoinRewardShowsTheBossAndSendsARescueRequest()
        {
            using (var run = new GameRun().Start("QuestIndex", "RaidBossInfo(Clone)")) {
                Assert.Contains("raid_boss/reward_notification", run.Paths);
                Assert.Contains("フレンドAさんが討伐", run.Screen);
                Assert.Contains("go_BossHp: 3800/5000", run.Screen);

                Assert.True(run.Tap("NormalPopup/go_okButton"));
                Assert.DoesNotContain("フレンドAさんが討伐", run.Screen);
                Assert.True(run.Tap("prefab_bbListView(Clone)"));
                Assert.Contains("go_AttackInfo: 総ダメージ：[ffff99]1200", run.Screen);
                Assert.True(run.Tap("go_BtnSendRescueRequest"));
                // IndexOf gives the first call of each path, so the life check must come before
                // the rescue request is sent.
                Assert.True(run.Paths.IndexOf("raid_boss/life_check") < run.Paths.IndexOf("raid_boss/send_rescue_request"));
                Assert.Contains("1人[ffffff]に救援依頼を送りました", run.Screen);

                // The event page's link to the attack logs, as a page delivers it to the game.
                Assert.True(run.Tap("Popup/Buttons/BtnEnter"));
                Assert.True(run.Tap("go_BtnAreaMap"));
                // The scene name travels as the query parameter of a change_scene link, the same
                // route a real event page uses.
                Page.Load("uniwebview://change_scene?scene_name=RaidBossLogList");
                Host.Program.Settle();
                Assert.Contains("Headline/Label: 攻撃履歴", run.Screen);
                Assert.Contains("prefab_attackLogListView(Clone)/go_AttackInfo: 総ダメージ：[ffff99]1200", run.Screen);
            }
        }

        /// <summary>
        /// Fights the battle as a player does: taps each main button that takes a touch (an attack in
        /// the player's turn, a block in the opponent's), the turn skip once every unit has acted,
        /// and otherwise lets the battle play on, until the battle scene is left.
        /// </summary>
        static void Fight(GameRun run)
        {
            // At most 60 rounds, ending early once no NewQuestBattleMain is left. Each round taps
            // all six main buttons, because a compound |= always evaluates its right side.
            for (int i = 0; i < 60 && UnityEngine.Object.FindObjectOfType<NewQuestBattleMain>() != null; i++) {
                bool tapped = false;
                for (int b = 0; b < 6; b++) tapped |= run.Tap("go_MainButtons" + b);
                // A treasure box that the opponent dropped waits for the player's touch.
                if (UnityEngine.GameObject.Find("DropTreasureBox(Clone)") != null) tapped |= run.Tap("DropTreasureBox(Clone)");
                // && means ButtonSkip is tried only when nothing else took a tap, and if it also
                // fails, Settle lets the battle run on by itself.
                if (!tapped && !run.Tap("ButtonSkip")) Host.Program.Settle();
            }
        }

        [Fact]
        public void PvPBattleAgainstTheOpponentsDeckEndsOnTheResult()
        {
            // Finds an opponent, picks the helper card shown for it, and confirms, which sends
            // pvp/start.
            using (var run = new GameRun().Start("PvPIndex", "ButtonBattle", "HelperPrefab(Clone)", "BtnSubmit")) {
                Assert.Contains("\"OpponentId\":\"3001\"", run.Body("pvp/start"));
                // Single also asserts that the PvP battle holds exactly one enemy unit.
                Assert.Equal(450, NewQuestBattleMain.Instance.battle.EnemyUnitStatuses.Single().MaxToughness);
                Fight(run);
                Assert.Contains("\"QuestKey\":\"pvp1\"", run.Body("pvp/end"));
                Assert.Contains("\"StageClear\":true", run.Body("pvp/end"));
                Assert.Contains("QuestTitle/QuestLabel: 闘技場", run.Screen);
                Assert.Contains("GoldParts/GoldNum: 124(+0%)", run.Screen);
                // The windows' wired taps lead on through the missions to the event points.
                Assert.True(run.Tap("ResultIndex/BoxCollider:NextWindow()"));
                Assert.True(run.Tap("ResultMission/BoxCollider:NextWindow()"));
                // The expected text holds a backslash and an n rather than a newline, so it
                // matches the label as the screen text prints it.
                Assert.Contains("RewardTexts: 10 pt\\n120 pt", run.Screen);
            }
        }

        [Fact]
        public void RaidBattleAgainstTheBossAtItsRemainingToughnessEndsOnTheResult()
        {
            using (var run = new GameRun().Start("RaidBossList", "NormalPopup/go_okButton", "prefab_bbListView(Clone)")) {
                // The raid deck key as the raid deck screen leaves it (QuestConfirm parses it in a raid).
                UnityEngine.PlayerPrefs.SetString("UcardRaidDeckCurrentKey", "9");
                Assert.True(run.Tap("go_BtnStartBattle"));
                Assert.True(run.Tap("HelperPrefab(Clone)"));
                Assert.True(run.Tap("BtnSubmit"));
                Assert.Contains("\"RaidBbKey\":\"rb1\"", run.Body("raid_boss/start"));
                // The same UnitStatus is read again after the fight, so its Toughness then is the
                // boss's final value.
                UnitStatus boss = NewQuestBattleMain.Instance.battle.EnemyUnitStatuses.Single();
                Assert.Equal(3800, boss.Toughness);
                Fight(run);
                JsonNode log = JsonNode.Parse(run.Body("raid_boss/end"))["StageLog"];
                Assert.Equal("rb1", (string)log["RaidBbKey"]);
                // Damage must be at least 1 and can never exceed the 3800 the boss had left.
                Assert.InRange((int)log["RaidBbDamage"], 1, 3800);
                // Example: if the boss ends at 2600, the logged damage must be 3800 - 2600 = 1200.
                Assert.Equal(3800 - boss.Toughness, (int)log["RaidBbDamage"]);
                // The reward is fetched only after the end call, comparing the first index of each
                // path.
                Assert.True(run.Paths.IndexOf("raid_boss/end") < run.Paths.IndexOf("raid_boss/get_reward"));
                Assert.Contains("BossName: 大スライム", run.Screen);
                Assert.Contains("ResultIndex/Contents/ExperienceGauge/ExperienceNum: 20", run.Screen);
            }
        }

        /// <summary>
        /// A run whose server answers user/get with the raid's battle points used up just now,
        /// the given cure items and coins (a data folder in front of the shipped one); the cure
        /// answers with the shipped user.
        /// </summary>
        static GameRun RunWithoutBattlePoints(int cureItems = 2, int coin = 20, bool restricted = false)
        {
            // The server stays down until the front folder is written, while the constructor has
            // already set Host.Program.Server to the free prefix that the Start call below reuses.
            var run = new GameRun(serverUp: false);
            // The front folder lies inside DataPath, so Dispose deletes it with the run.
            string front = Path.Combine(run.DataPath, "server"); // deleted with the run
            Directory.CreateDirectory(Path.Combine(front, "user"));
            Directory.CreateDirectory(Path.Combine(front, "raid_boss"));
            string shipped = File.ReadAllText(Path.Combine(StubServer.DefaultDataDir, "user", "get.json"));
            JsonNode user = JsonNode.Parse(shipped);
            JsonNode eventUser = user["RaidBoss"]["EventUser"];
            eventUser["AttackPt"] = 0;
            // Only Uitems entries whose Id is "3" get the cureItems count; if none exist, the
            // items keep their shipped counts.
            foreach (JsonNode item in user["Uitems"].AsArray())
                if ((string)item["Id"] == "3") item["Num"] = cureItems;
            user["Coin"] = coin;
            user["IsRestricted"] = restricted;
            DateTime now = DateTime.Now;
            // An update time of now means no recovery interval has passed, so with AttackPt 0 the
            // current points are 0, as the cure test checks first.
            eventUser["UpdateDatetime"]["before_update_attack_pt"] = new JsonObject {
                ["year"] = now.Year, ["month"] = now.Month, ["day"] = now.Day,
                ["hour"] = now.Hour, ["minute"] = now.Minute, ["second"] = now.Second };
            File.WriteAllText(Path.Combine(front, "user", "get.json"), user.ToJsonString());
            // The cure answer wraps the unchanged shipped user under "User", so after a cure the
            // game takes the shipped user's points back.
            File.WriteAllText(Path.Combine(front, "raid_boss", "cure_bp.json"), "{\"User\":" + shipped + "}");
            // The front folder comes first, so its two documents are served, and every other path
            // falls back to the shipped data.
            run.Server.Start(Host.Program.Server, front, StubServer.DefaultDataDir);
            return run;
        }

        [Fact]
        public void RaidAttackWithoutBattlePointsOffersTheCureItemAndCures()
        {
            using (var run = RunWithoutBattlePoints().Start("RaidBossList", "NormalPopup/go_okButton", "prefab_bbListView(Clone)")) {
                Assert.Equal(0, St.RaidBoss.EventUser.CurrentAttackPt);
                Assert.True(run.Tap("go_BtnStartBattle"));
                Assert.Contains("BPが足りません", run.Screen);
                // Nothing is sent to the server until the player confirms the popup.
                Assert.DoesNotContain("raid_boss/cure_bp", run.Paths);
                Assert.True(run.Tap("ImagePopup/go_yesButton"));
                Assert.Contains("raid_boss/cure_bp", run.Paths);
                Assert.Contains("BPが回復しました", run.Screen);
                Assert.Equal(3, St.RaidBoss.EventUser.CurrentAttackPt);
            }
        }

        [Theory]
        [InlineData(0, 20, false, "魔石を1つ消費", "go_yesLabel: はい")]
        [InlineData(0, 0, false, "ショップで魔石を購入", "go_yesLabel: 魔石購入")]
        [InlineData(0, 0, true, "BPが足りません", "BtnEnter/Label: OK")]
        public void BattlePointCureOffersTheItemThenCoinsThenTheShop(int cureItems, int coin, bool restricted, string message, string button)
        {
            // go_BtnStartBattle is among the start taps, so the screen checked is the popup that
            // the start attempt opens.
            using (var run = RunWithoutBattlePoints(cureItems, coin, restricted)
                .Start("RaidBossList", "NormalPopup/go_okButton", "prefab_bbListView(Clone)", "go_BtnStartBattle")) {
                Assert.Contains(message, run.Screen);
                Assert.Contains(button, run.Screen);
            }
        }

        /// <summary>
        /// Converts a DateTime into the game's own time type, which the timer and point fields
        /// hold.
        /// </summary>
        static UtilTime At(DateTime t) { return UtilTime.CreateFromDt(t); }

        /// <summary>The user is level 3; "always" is open from 2000 to 2099, "closed" ended an hour ago, "later" opens in an hour.</summary>
        [Theory]
        [InlineData("", true)]
        [InlineData("userlevel:3", true)]
        [InlineData("userlevel:4", false)]
        [InlineData("userlevelless:3", false)]
        [InlineData("userlevelless:4 timer:always", true)]
        [InlineData("timer:closed", false)]
        [InlineData("timer:later", false)]
        [InlineData("userlevel:1 timer:closed", false)]
        [InlineData("nosuchtype:1", true)]
        public void PvPAndRaidOpenOnlyWhenEveryRestrictionIsCleared(string restrictions, bool open)
        {
            // Boots only so that St and the master data are loaded, and no tap is needed.
            using (var run = new GameRun().Start("PvPIndex")) {
                DateTime now = DateTime.Now;
                // Both timers are set relative to now: "closed" ended an hour ago and "later"
                // opens in an hour, whatever the clock reads.
                St.TimerSettings.Add(new TimerSettingStructure { Id = "closed", StartDt = At(now.AddDays(-1)), EndDt = At(now.AddHours(-1)) });
                St.TimerSettings.Add(new TimerSettingStructure { Id = "later", StartDt = At(now.AddHours(1)), EndDt = At(now.AddDays(1)) });
                var list = new List<RestrictionData>();
                // Each space-separated word is split at ':' into type and value, so an empty
                // string gives an empty list, and that row expects the feature to be open.
                foreach (string r in restrictions.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    list.Add(new RestrictionData { RestrictionType = r.Split(':')[0], Value = r.Split(':')[1] });
                PvPRestrictionStructure pvp = PvPRestrictionStructure.Get("pvp_open");
                RaidRestrictionStructure raid = RaidRestrictionStructure.Get("raid_open");
                // The same list goes to both structures, so PvP and raid must agree on every row.
                pvp.Restrictions = list;
                raid.Restrictions = list;
                Assert.Equal(open, pvp.AllRestrictionIsCleared(St));
                Assert.Equal(open, raid.AllRestrictionIsCleared(St));
            }
        }

        /// <summary>
        /// BP come back one a full 1800 s interval since the last update; raid BP stop at the
        /// maximum of 3 (PvP keeps its time as "y,M,d,H,m,s,ms").
        /// </summary>
        [Theory]
        [InlineData(true, 0, 0, 0)]
        [InlineData(true, 0, 1790, 0)]
        [InlineData(true, 0, 1810, 1)]
        [InlineData(true, 1, 3610, 3)]
        [InlineData(true, 0, 100000, 3)]
        [InlineData(false, 0, 1790, 0)]
        [InlineData(false, 0, 1810, 1)]
        [InlineData(false, 2, 5410, 5)]
        public void BattlePointsRecoverOneAnInterval(bool raid, int attackPt, int secondsAgo, int expected)
        {
            using (var run = new GameRun().Start("PvPIndex")) {
                // The last update time lies secondsAgo in the past; e.g. 3610 s is two full 1800 s
                // intervals.
                DateTime t = DateTime.Now.AddSeconds(-secondsAgo);
                if (raid) {
                    St.RaidBoss.EventUser.AttackPt = attackPt;
                    St.RaidBoss.EventUser.UpdateDatetime["before_update_attack_pt"] = At(t);
                    // Example: 1 point and 3610 s gives 1 + 2 = 3, while 0 points and 100000 s
                    // would give 55 but stops at 3.
                    Assert.Equal(expected, St.RaidBoss.EventUser.CurrentAttackPt);
                } else {
                    St.PvP.EventUser.AttackPt = attackPt;
                    // The seventh field is the millisecond count multiplied by 1000, and the
                    // fields are joined with commas.
                    St.PvP.EventUser.LastAttackPtUpdateTime = string.Join(",", t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, t.Millisecond * 1000);
                    // Example: 2 points and 5410 s gives 2 + 3 = 5, which is above the raid's
                    // maximum of 3.
                    Assert.Equal(expected, St.PvP.EventUser.GetCurrentAttackPt());
                }
            }
        }
    }
}
