using System.Linq;
using C.NewQuestBattle.Model;
using GameServer;
using Models;
using Xunit;

namespace Game.Tests
{
    public class QuestTests
    {
        static readonly string[] MainButtons = { "go_MainButtons0", "go_MainButtons1", "go_MainButtons2", "go_MainButtons3", "go_MainButtons5" };

        // Taps the deck's main buttons (and, once, the next-turn button) until the screen shows text.
        static void FightUntil(GameRun run, string text)
        {
            for (int i = 0; i < 80 && !run.Screen.Contains(text); i++) {
                run.Tap(MainButtons[i % MainButtons.Length]);
                if (i == MainButtons.Length - 1) run.Tap("go_NextTurnButton");
            }
            Assert.Contains(text, run.Screen);
        }

        // The deck beats the stage's enemies turn by turn; the battle's figures go to quest/end
        // and the result shows the experience and gold.
        [Fact]
        public void TheDeckWinsTheQuestBattleAndTheResultShowsWhatItEarned()
        {
            using (var run = new GameRun()) {
                run.Start("QuestIndex", "Base3", "QuestShowPrefab(Clone)");
                Assert.Contains("HelperPrefab(Clone)/UserName: 助っ人B", run.Screen);
                Assert.True(run.Tap("HelperPrefab(Clone)"));
                Assert.Contains("Magiabreak/party_no: パーティ1", run.Screen);
                Assert.True(run.Tap("BtnSubmit"));
                Assert.Contains("go_MainButtons5/Name: 雷の騎士", run.Screen);
                FightUntil(run, "Headline/Label: リザルト");
                Assert.Equal(new[] { "quest/start", "quest/end" }, run.Paths.Where(p => p.StartsWith("quest/")));
                Assert.Contains("\"QuestKey\":\"main1\"", run.Body("quest/end"));
                Assert.Contains("\"StageClear\":true", run.Body("quest/end"));
                Assert.Contains("ExperienceGauge/ExperienceNum: 20", run.Screen);
                Assert.Contains("BonusParts/GoldNum: [ffff99]150", run.Screen);
            }
        }

        // Enemies that beat the deck: the continue menu, then giving up sends a lost quest/end.
        [Fact]
        public void TheDeckLosesTheQuestBattleAndGivesUp()
        {
            using (var run = new GameRun(serverUp: false)) {
                run.Server.Start(Host.Program.Server, StubServer.LossDataDir, StubServer.DefaultDataDir);
                run.Start("QuestIndex", "Base3", "QuestShowPrefab(Clone)", "HelperPrefab(Clone)", "BtnSubmit");
                FightUntil(run, "go_ContinuMenuArea/go_Label_Coin");
                foreach (string tap in new[] { "go_Btn_ContinueNo", "Popup/Buttons/BtnYes", "Popup/Buttons/BtnEnter" }) Assert.True(run.Tap(tap));
                Assert.Contains("\"StageClear\":false", run.Body("quest/end"));
                Assert.Contains("QuestShowPrefab(Clone)/QuestName: 森の奥", run.Screen);
            }
        }

        // A battle of the master data's quest "main1", built the way the battle scene builds it.
        static QuestBattle Battle()
        {
            QuestBattle.ClearInstance();
            QuestBattle battle = QuestBattle.GetInstance();
            battle.user = Utility.G.Instance.User.St;
            battle.udeck = battle.user.GetCurrentDeck(true);
            battle.quest = QuestStructure.Get("main1");
            battle.stageIndex = 0;
            battle.InitData();
            return battle;
        }

        static UnitStatus Enemy(QuestBattle battle, string enemyCardId, int toughness = -1)
        {
            UnitStatus unit = UnitStatus.Init(battle, EnemyCardStructure.Get(enemyCardId), 0, 0, false);
            if (toughness >= 0) unit.InitToughness(toughness, unit.MaxToughness);
            return unit;
        }

        // Damage bands (no random spread): weak attacker, strong attacker, normal, nearly dead target.
        [Theory]
        [InlineData("ec1", "ec_boss", -1, 5000 * 0.03 / 270 * 40 * 6 / 10)]
        [InlineData("ec_boss", "ec1", -1, 300 * 0.06 + 300 * 0.02 / 20 * 70 * 6 / 10)]
        [InlineData("ec2", "ec2", -1, (55 / 2.0 - 30 / 4.0) * 6 / 10)]
        [InlineData("ec2", "ec2", 10, 450 * 0.03 * 8 / 10)]
        public void DamageFollowsThePowerBands(string attacker, string target, int toughness, double expected)
        {
            using (new GameRun().Start(null, "TapToStart")) {
                QuestBattle battle = Battle();
                var attack = new AttackAction { NoRandomNess = true };
                double damage = attack.CalcDamage(battle, Enemy(battle, attacker), Enemy(battle, target, toughness));
                Assert.Equal(expected, damage, 6);
            }
        }

        // States scale the figures; a second state of one kind replaces the first; toughness
        // stays between 0 and its maximum; a cure heals a share of the maximum.
        [Fact]
        public void StatesHealingAndToughnessKeepTheirBounds()
        {
            using (new GameRun().Start(null, "TapToStart")) {
                QuestBattle battle = Battle();
                UnitStatus unit = Enemy(battle, "ec1");
                unit.AddState(BattleStateBase.GetState("PowerUp", 1.5, 1, 3, ""));
                Assert.Equal(60, unit.Power);
                unit.AddState(BattleStateBase.GetState("PowerUp", 2.0, 1, 3, ""));
                Assert.Equal(80, unit.Power);
                unit.AddState(BattleStateBase.GetState("DefenceDown", 0.5, 1, 3, ""));
                Assert.Equal(10, unit.Defence);

                Assert.Equal(-300, unit.UpdateToughness(-350));
                Assert.False(unit.IsAlive);
                unit.InitToughness(100, 300);
                var cure = new CureAction { CureTypeKey = "hp", EffectFactorMin = 0.2, EffectFactorMax = 0.2, Target = unit };
                ActionLog log = cure.Process(battle, null);
                Assert.Equal(60, log.RealUpdateValue);
                Assert.Equal(160, unit.Toughness);
                unit.InitToughness(280, 300);
                Assert.Equal(20, cure.Process(battle, null).RealUpdateValue);
                Assert.Equal(300, unit.Toughness);
            }
        }
    }
}
