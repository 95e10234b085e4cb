/*
 * Shows the enemy deck. Start spawns a unit object for each non-null enemy status under the battle
 * area's UnitZone, puts it on the left side, starts its appear motion and adds it to
 * go_EnemyUnits. IsEnd stays false while any of those units reports IsMoving, and OnEnd moves on
 * to UserAttack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.ViewModel;

namespace C.TutorialBattle.SceneStateAction
{
    public class AppearEnemyDeckSceneStateAction: QuestBattleSceneStateActionBase
    {
        public AppearEnemyDeckSceneStateAction(TutorialBattleController context): base(context){}

        public override IEnumerator Start()
        {
            ShowEnemyUnits();
            yield return null;
        }

        public void ShowEnemyUnits()
        {
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
                // Null entries are empty slots; they get no unit object, and IsEnd skips them the
                // same way.
                if (unitStatus == null)
                {
                    continue;
                }
                showEnemyUnit(unitStatus);
            }
        }

        public void showEnemyUnit(UnitStatus unitStatus)
        {
            GameObject go_unit = Quest.GetInstantiate(Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/TutorialBattleUnit"));
            UnitObject unitObject = go_unit.GetComponent<UnitObject>();
            // Enemy units are set off the right side here; the user deck leaves this flag
            // untouched.
            unitObject.IsRightPosition = false;
            unitObject.Init(unitStatus, Quest.go_BattleArea.transform.FindChild("UnitZone").transform);
            unitObject.Appear();
            Quest.go_EnemyUnits.Add(go_unit);
        }

        public override bool IsEnd()
        {
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
                if (unitStatus == null)
                {
                    continue;
                }
                // Depends on Start having created an object for every non-null status.
                if (Quest.GetUnitObject(unitStatus).IsMoving)
                {
                    return false;
                }
            }
            return true;
        }

        public override void OnEnd()
        {
            nextState = QuestBattleSceneState.UserAttack;
        }
    }
}
