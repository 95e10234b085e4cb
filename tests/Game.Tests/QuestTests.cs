using C.NewQuestBattle.Model;
using Models;
using Xunit;

namespace Game.Tests
{
    public class QuestTests
    {
        // The quest map opens the user's areas and spots from the master data, an area lists
        // its quests, and a quest lists the user's friends and helpers to take along.
        [Fact]
        public void QuestMapLeadsThroughAnAreaAndItsQuestToTheHelpers()
        {
            using (var run = new GameRun().Start("QuestIndex", "Base3", "QuestShowPrefab(Clone)")) {
                string screen = run.Screen;
                Assert.Contains("HeaderInner/QuestName/local: 古い砦", screen);
                Assert.Contains("HeaderInner/QuestName/Name: 森の奥", screen);
                Assert.Contains("HelperPrefab(Clone)/UserName: フレンドA", screen);
                Assert.Contains("HelperPrefab(Clone)/UserName: 助っ人B", screen);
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

        // Each side's units act in turn: the deck and the helper, then the stage's enemies.
        [Fact]
        public void TheDeckAndTheStageEnemiesTakeTheirPlaces()
        {
            using (new GameRun().Start(null, "TapToStart")) {
                QuestBattle battle = Battle();
                Assert.Equal(4, battle.OwnUnitStatuses.Count);
                Assert.Equal(new[] { 0, 1, 2, 3 }, battle.OwnUnitStatuses.ConvertAll(u => u.index).ToArray());
                Assert.Equal(new[] { "ec1", "ec2" }, battle.EnemyUnitStatuses.ConvertAll(u => u.ucard.Id).ToArray());
                Assert.False(battle.AllEnemyDead());
                foreach (UnitStatus enemy in battle.EnemyUnitStatuses) enemy.UpdateToughness(-enemy.MaxToughness);
                Assert.Empty(battle.GetAliveUnits(false, false));
            }
        }
    }
}
