/*
 * Waits for the player to open every dropped treasure box after a fight. Start resets the enemy
 * side, enables each box, hooks its click to openTreasureBox and counts the boxes in
 * gatheringCount. Each opening rolls a reward, shows it and decrements the count. The state ends
 * one second after the last box is opened.
 */
using System.Collections;
using Models;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.ViewModel;

namespace C.TutorialBattle.SceneStateAction
{
	public class OpenDroppedBoxSceneStateAction: QuestBattleSceneStateActionBase
	{
		public OpenDroppedBoxSceneStateAction(TutorialBattleController context):base(context)
		{
		}

		private bool isStarted = false;

		private bool IsAllGathering = false;
		private int gatheringCount = 0;
		
		public override IEnumerator Start ()
		{
			Quest.ClearEnemyUnits ();
			Quest.battle.InitEnemyUnits ();
			Quest.battle.ClearTargetEnemy ();

			for (var i = 0; i < Quest.go_DroppedBoxes.Count; i++)
			{
				var droppedBox = Quest.go_DroppedBoxes[i].GetComponent<DroppedTreasureBox>();
				droppedBox.EnableButtonEvent();
				
				droppedBox.clickHandler += openTreasureBox;
				droppedBox.ShowTouchSuggest();
				
				++gatheringCount;
			}

			isStarted = true;
			
			yield return null;
		}

		void OnClickSkipButton()
		{
			gatheringCount = 0;
			IsAllGathering = true;
		}

		void openTreasureBox(DroppedTreasureBox treasureBox)
		{
			DroppedObjectStructure getitem = treasureBox.Structure.GetRandomDroppedObject(1f);
			
			Quest.StartCoroutine(treasureBox.Open());
			
			Quest.AppearDroppedObject(getitem, treasureBox);

			float d = 1f;
			Quest.StartCoroutine(decrementGatheringCount(d));
		}

		/// <summary>
		/// Decrements at once but checks the value captured before the wait, so only the call that
		/// brought the count to zero sets IsAllGathering. With two boxes, the first click leaves 1,
		/// and the second leaves 0 and sets the flag after waitTime.
		/// </summary>
		IEnumerator decrementGatheringCount(float waitTime)
		{
			--gatheringCount;
			var cnt = gatheringCount;
			
			yield return new UnityEngine.WaitForSeconds(waitTime);
			
			if (cnt <= 0)
			{
				IsAllGathering = true;
			}
			
			yield return null;
		}
		
		public override bool IsEnd ()
		{
			if (isStarted && IsAllGathering && gatheringCount <= 0) {
				return true;
			}
			return false;
		}
		
		public override void OnEnd ()
		{
			Quest.ClearDroppedTreasureBoxes();
			
			// A pending tutorial state wins and is reset to None so it applies only once.
			// Otherwise, living enemies lead to UpdateTurn; with all enemies dead, drops lead to
			// GatheringDropItem and no drops to NextBattle.
			if (Quest.TutorialNextChangeSceneState != QuestBattleSceneState.None)
			{
				nextState = Quest.TutorialNextChangeSceneState;
				Quest.TutorialNextChangeSceneState = QuestBattleSceneState.None;
			}
			else if (!Quest.battle.AllEnemyDead ()) {
				nextState = QuestBattleSceneState.UpdateTurn;
			} else if (Quest.DroppedObjectCount > 0) {
				nextState = QuestBattleSceneState.GatheringDropItem;
			} else {
				nextState = QuestBattleSceneState.NextBattle;
			}
		}
	}
}
