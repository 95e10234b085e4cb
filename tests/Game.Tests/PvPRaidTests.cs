using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using GameServer;
using Models;
using Models.Util;
using Utility;
using Xunit;

namespace Game.Tests
{
    public class PvPRaidTests
    {
        static UserStructure St { get { return Singleton<G>.Instance.User.St; } }

        [Fact]
        public void PvPIndexShowsTheWeeklyPointsAndFindsAnOpponent()
        {
            using (var run = new GameRun().Start("PvPIndex", "ButtonBattle")) {
                Assert.Contains("pvp/find_opponent", run.Paths);
                Assert.Contains("StatusWindow/TitleParts/Name: 闘技場", run.Screen);
                Assert.Contains("HelperPrefab(Clone)/UserName: 対戦相手C", run.Screen);
            }
        }

        [Fact]
        public void RaidListNotifiesTheJoinRewardShowsTheBossAndSendsARescueRequest()
        {
            using (var run = new GameRun().Start("RaidBossList")) {
                Assert.Contains("raid_boss/reward_notification", run.Paths);
                Assert.Contains("フレンドAさんが討伐", run.Screen);
                Assert.Contains("go_BossHp: 3800/5000", run.Screen);

                Assert.True(run.Tap("NormalPopup/go_okButton"));
                Assert.DoesNotContain("フレンドAさんが討伐", run.Screen);
                Assert.True(run.Tap("prefab_bbListView(Clone)"));
                Assert.Contains("go_AttackInfo: 総ダメージ：[ffff99]1200", run.Screen);
                Assert.True(run.Tap("go_BtnSendRescueRequest"));
                Assert.True(run.Paths.IndexOf("raid_boss/life_check") < run.Paths.IndexOf("raid_boss/send_rescue_request"));
                Assert.Contains("1人[ffffff]に救援依頼を送りました", run.Screen);
            }
        }

        /// <summary>
        /// A run whose server answers user/get with the raid's battle points used up just now,
        /// the given cure items and coins (a data folder in front of the shipped one); the cure
        /// answers with the shipped user.
        /// </summary>
        static GameRun RunWithoutBattlePoints(int cureItems = 2, int coin = 20, bool restricted = false)
        {
            var run = new GameRun(serverUp: false);
            string front = Path.Combine(run.DataPath, "server"); // deleted with the run
            Directory.CreateDirectory(Path.Combine(front, "user"));
            Directory.CreateDirectory(Path.Combine(front, "raid_boss"));
            string shipped = File.ReadAllText(Path.Combine(StubServer.DefaultDataDir, "user", "get.json"));
            JsonNode user = JsonNode.Parse(shipped);
            JsonNode eventUser = user["RaidBoss"]["EventUser"];
            eventUser["AttackPt"] = 0;
            foreach (JsonNode item in user["Uitems"].AsArray())
                if ((string)item["Id"] == "3") item["Num"] = cureItems;
            user["Coin"] = coin;
            user["IsRestricted"] = restricted;
            DateTime now = DateTime.Now;
            eventUser["UpdateDatetime"]["before_update_attack_pt"] = new JsonObject {
                ["year"] = now.Year, ["month"] = now.Month, ["day"] = now.Day,
                ["hour"] = now.Hour, ["minute"] = now.Minute, ["second"] = now.Second };
            File.WriteAllText(Path.Combine(front, "user", "get.json"), user.ToJsonString());
            File.WriteAllText(Path.Combine(front, "raid_boss", "cure_bp.json"), "{\"User\":" + shipped + "}");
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
                Assert.DoesNotContain("raid_boss/cure_bp", run.Paths);
                Assert.True(run.Tap("ImagePopup/go_yesButton"));
                Assert.Contains("raid_boss/cure_bp", run.Paths);
                Assert.Contains("BPが回復しました", run.Screen);
                Assert.Equal(3, St.RaidBoss.EventUser.CurrentAttackPt);
            }
        }

        [Theory]
        [InlineData(2, 20, false, "闘志の薬を1つ消費", "go_yesLabel: 使用")]
        [InlineData(0, 20, false, "魔石を1つ消費", "go_yesLabel: はい")]
        [InlineData(0, 0, false, "ショップで魔石を購入", "go_yesLabel: 魔石購入")]
        [InlineData(0, 0, true, "BPが足りません", "BtnEnter/Label: OK")]
        public void BattlePointCureOffersTheItemThenCoinsThenTheShop(int cureItems, int coin, bool restricted, string message, string button)
        {
            using (var run = RunWithoutBattlePoints(cureItems, coin, restricted)
                .Start("RaidBossList", "NormalPopup/go_okButton", "prefab_bbListView(Clone)", "go_BtnStartBattle")) {
                Assert.Contains(message, run.Screen);
                Assert.Contains(button, run.Screen);
            }
        }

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
            using (var run = new GameRun().Start("PvPIndex")) {
                DateTime now = DateTime.Now;
                St.TimerSettings.Add(new TimerSettingStructure { Id = "closed", StartDt = At(now.AddDays(-1)), EndDt = At(now.AddHours(-1)) });
                St.TimerSettings.Add(new TimerSettingStructure { Id = "later", StartDt = At(now.AddHours(1)), EndDt = At(now.AddDays(1)) });
                var list = new List<RestrictionData>();
                foreach (string r in restrictions.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    list.Add(new RestrictionData { RestrictionType = r.Split(':')[0], Value = r.Split(':')[1] });
                PvPRestrictionStructure pvp = PvPRestrictionStructure.Get("pvp_open");
                RaidRestrictionStructure raid = RaidRestrictionStructure.Get("raid_open");
                pvp.Restrictions = list;
                raid.Restrictions = list;
                Assert.Equal(open, pvp.AllRestrictionIsCleared(St));
                Assert.Equal(open, raid.AllRestrictionIsCleared(St));
            }
        }

        /// <summary>Raid BP: one point a full 1800 s interval since the last update, never above the maximum of 3.</summary>
        [Theory]
        [InlineData(0, 0, 0)]
        [InlineData(0, 1790, 0)]
        [InlineData(0, 1810, 1)]
        [InlineData(1, 3610, 3)]
        [InlineData(0, 100000, 3)]
        [InlineData(2, 0, 2)]
        public void RaidBattlePointsRecoverOneAnIntervalUpToTheMaximum(int attackPt, int secondsAgo, int expected)
        {
            using (var run = new GameRun().Start("RaidBossList")) {
                RaidBossEventUserStructure eventUser = St.RaidBoss.EventUser;
                eventUser.AttackPt = attackPt;
                eventUser.UpdateDatetime["before_update_attack_pt"] = At(DateTime.Now.AddSeconds(-secondsAgo));
                Assert.Equal(expected, eventUser.CurrentAttackPt);
            }
        }
    }
}
