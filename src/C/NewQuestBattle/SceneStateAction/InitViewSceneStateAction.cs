/*
 * Builds the battle view in one pass. Start calls Quest.InitView, IsEnd is true at once, and OnEnd
 * ends the loading screen when endLoadingAfterInitView is set, then moves to AppearUserDeck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Models;

namespace C.NewQuestBattle.SceneStateAction {
    public class InitViewSceneStateAction : QuestBattleSceneStateActionBase {

        public InitViewSceneStateAction (NewQuestBattleMain context) : base(context) {

        }

        public override IEnumerator Start () {
            Logger.Log ("start : InitViewSceneStateAction");     
            Quest.InitView ();
            yield return null;
        }

        public override bool IsEnd () {
           return true;
        }

        public override void OnEnd () {
            if (Quest.endLoadingAfterInitView) {
                BlackOut.Instance.EndNowLoading();
            }

            nextState = QuestBattleSceneState.AppearUserDeck;
        }

    }

}
