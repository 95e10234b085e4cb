/*
 * Creates a battle-unit view for each non-null own unit, waits until none of them is still moving,
 * then always moves on to AppearEnemyDeck. Start builds and shows the views in one pass and yields
 * once. IsEnd is polled afterwards.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Models;

using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;

namespace C.NewQuestBattle.SceneStateAction
{
	public class AppearUserDeckSceneStateAction : QuestBattleSceneStateActionBase
	{
		public AppearUserDeckSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		// virtual
		public override IEnumerator Start ()
		{
			Logger.Log ("start : AppearUserDeckSceneStateAction");

			ShowUnits();

			yield return null;
		}
		// virtual
		public override bool IsEnd ()
		{
			// IsEnd returns false while any own unit view is moving, which holds the state until
			// every appear motion is done. Null slots have no view and are skipped.
			foreach (UnitStatus unitStatus in this.Quest.battle.OwnUnitStatuses) {
				if (unitStatus == null) {
					continue;
				}

				// モーション中なら終了せず
				bool isMoving = this.Quest.GetUnitObject (unitStatus).IsMoving;
				if (isMoving) {
					return false;
				}
			}
			return true;
		}
		// virtual
		public override void OnEnd ()
		{
			nextState = QuestBattleSceneState.AppearEnemyDeck;
		}

		//
		public void ShowUnits ()
		{
			for (int cnt = 0; cnt < this.Quest.battle.OwnUnitStatuses.Count; cnt++) {
				UnitStatus unitStatus = this.Quest.battle.OwnUnitStatuses [cnt];
				if (unitStatus == null) {
					continue;
				}

				this.showUnit (unitStatus);
			}
		}

		//
		public void showUnit (UnitStatus unitStatus)
		{
			// Each unit gets its own instance of the BattleUnit prefab, placed under the battle
			// area's UnitZone, and is tracked in go_OwnUnits.
			GameObject go = this.Quest.GetInstantiate (this.Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BattleUnit"));
			UnitObject unitView = go.GetComponent<UnitObject>();
			unitView.Init (unitStatus, this.Quest.go_BattleArea.transform.Find("UnitZone").transform);
			unitView.Appear();

			this.Quest.go_OwnUnits.Add (go);
		}
	}
}
