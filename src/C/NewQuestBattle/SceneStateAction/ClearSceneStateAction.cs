/*
 * Marks the battle as cleared and starts the quest-clear processing, then sets the next state to
 * None so no further state follows. Start ends the state immediately.
 */
using System.Collections;
using UnityEngine;

namespace C.NewQuestBattle.SceneStateAction
{
	public class ClearSceneStateAction : QuestBattleSceneStateActionBase
	{
		private bool isEnd = false;

		public ClearSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		// virtual
		public override IEnumerator Start ()
		{
			Logger.Log ("start : ClearSceneStateAction");

			this.isEnd = true;
			yield return null;
		}

		// virtual
		public override bool IsEnd ()
		{
			return this.isEnd;
		}

		//
		public override void OnEnd ()
		{
			// SetAsCleared runs before the clear coroutine starts.
			this.Quest.battle.SetAsCleared ();
			this.Quest.StartCoroutine (this.Quest.processQuestClear ());

			Logger.Log ("end : ClearSceneStateAction");

			nextState = QuestBattleSceneState.None;
		}
	}
}
