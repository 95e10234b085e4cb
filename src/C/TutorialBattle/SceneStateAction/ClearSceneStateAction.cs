/*
 * Finishes the battle: Start reports completion at once, and OnEnd marks the battle cleared, runs
 * the quest-clear coroutine on the controller and sets the next state to None.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.SceneStateAction
{
    public class ClearSceneStateAction: QuestBattleSceneStateActionBase
    {
        private bool isEnd;

        public ClearSceneStateAction(TutorialBattleController context): base(context){}

        public override IEnumerator Start()
        {
            isEnd = true;
            yield return null;
        }

        public override bool IsEnd()
        {
            return isEnd;
        }

        public override void OnEnd()
        {
            Quest.battle.SetAsCleared();
            // Started on Quest because this action class is not a MonoBehaviour.
            Quest.StartCoroutine(Quest.processQuestClear());
            nextState = QuestBattleSceneState.None;
        }
    }
}
