/*
 * Advances the battle turn once, stays active while any own or enemy unit is flagged IsWillDead,
 * then routes to OpenDroppedBox or NextBattle when all enemies are dead, otherwise back to
 * UserAttack.
 */
using C.NewQuestBattle.Model;



namespace C.TutorialBattle.SceneStateAction
{
    public class UpdateTurnSceneStateAction : QuestBattleSceneStateActionBase
    {
        public UpdateTurnSceneStateAction(TutorialBattleController context) : base(context) { }
        
        public override System.Collections.IEnumerator Start()
        {
            // The turn update runs once, then the coroutine ends after one yield.
            Quest.battle.UpdateTurn();

            yield return null;
        }

        public override bool IsEnd()
        {
            // IsEnd returns true only when neither list holds an IsWillDead unit.
            for(int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];

                // HPが0の場合は即座に戻る
                if (unitStatus.IsWillDead) return false;
            }

            for(int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];

                // HPが0の場合は即座に戻る
                if (unitStatus.IsWillDead) return false;
            }
            
            return true;
        }

        public override void OnEnd()
        {
            if (Quest.battle.AllEnemyDead())
            {
                // For example, a count of 2 leads to OpenDroppedBox and 0 leads to NextBattle.
                if (Quest.DroppedTreasureBoxCount > 0)
                {
                    nextState = QuestBattleSceneState.OpenDroppedBox;
                }
                else
                {
                    nextState = QuestBattleSceneState.NextBattle;
                }
            }
            else
            {
                // Any living enemy returns control to the player's attack.
                nextState = QuestBattleSceneState.UserAttack;
            }
        }
    }
}
