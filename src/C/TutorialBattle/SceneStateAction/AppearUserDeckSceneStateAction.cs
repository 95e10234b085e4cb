/*
 * Shows the player's deck. Start spawns a unit object for each non-null own status under the
 * battle area's UnitZone, starts its appear motion and adds it to go_OwnUnits. IsEnd stays false
 * while any of those units reports IsMoving, and OnEnd hands over to AppearEnemyDeck, so the
 * player's units appear before the enemy's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.ViewModel;

namespace C.TutorialBattle.SceneStateAction
{
    public class AppearUserDeckSceneStateAction: QuestBattleSceneStateActionBase
    {
        public AppearUserDeckSceneStateAction(TutorialBattleController context): base(context){}

        public override IEnumerator Start()
        {
            ShowUnits();
            yield return null;
        }

        public void ShowUnits()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                // Null entries are empty deck slots, skipped here and in IsEnd alike.
                if (unitStatus == null)
                {
                    continue;
                }
                showUnit(unitStatus);
            }
        }

        public void showUnit(UnitStatus unitStatus)
        {
            GameObject go_unit = Quest.GetInstantiate(Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/TutorialBattleUnit"));
            UnitObject unitObject = go_unit.GetComponent<UnitObject>();
            // IsRightPosition is not set here, unlike the enemy side, which sets it to false.
            unitObject.Init(unitStatus, Quest.go_BattleArea.transform.FindChild("UnitZone").transform);
            unitObject.Appear();
            Quest.go_OwnUnits.Add(go_unit);
        }

        public override bool IsEnd()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (unitStatus == null)
                {
                    continue;
                }
                if (Quest.GetUnitObject(unitStatus).IsMoving)
                {
                    return false;
                }
            }
            return true;
        }

        public override void OnEnd()
        {
            nextState = QuestBattleSceneState.AppearEnemyDeck;
        }
    }
}
