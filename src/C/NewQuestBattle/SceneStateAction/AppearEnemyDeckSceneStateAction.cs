/*
 * Puts every enemy unit on the field, waits for their entrance motions (and, in pvp, a roulette
 * spin) to finish, then picks the next battle state. Start creates a view for each non-null enemy
 * status and starts its appear motion, yields one frame, then spins the roulette in pvp quests.
 * IsEnd is polled and stays false while any enemy view is moving or a pvp roulette is still
 * turning. OnEnd then sets nextState from a fixed priority chain.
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
	public class AppearEnemyDeckSceneStateAction : QuestBattleSceneStateActionBase
	{
		public AppearEnemyDeckSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		// virtual
		public override IEnumerator Start ()
		{
			Logger.Log ("start : AppearEnemyDeckSceneStateAction");

			this.ShowEnemyUnits();

			yield return null;

			// The roulette starts only after one frame has passed since the enemies were created,
			// so it runs alongside their appear motions.
			if (this.Quest.battle.quest.QuestType == "pvp") {
				this.Quest.SpinTheRouletteWheel();
			}
		}
		// virtual
		public override bool IsEnd ()
		{
			// Null slots are skipped because ShowEnemyUnits created no view for them, so
			// GetUnitObject is only asked about units that were shown.
			foreach (UnitStatus unitStatus in this.Quest.battle.EnemyUnitStatuses) {
				if (unitStatus == null) {
					continue;
				}

				// モーション中なら終了せず
				bool isMoving = this.Quest.GetUnitObject (unitStatus).IsMoving;
				if (isMoving) {
					return false;
				}
			}

			// If it is pvp battle...
			if (this.Quest.battle.quest.QuestType == "pvp" && !this.Quest.RouletteHasStopped)
				return false;
				
			return true;
		}
		// virtual
		public override void OnEnd ()
		{
			// The first matching branch wins: with battle effects enabled, ShowAbilityEffect
			// always comes next, even in pvp or when berserker or jump attacks are pending.
			if (Models.EnviromentOption.GetInstance ().BattleEffectActive) {
				nextState = QuestBattleSceneState.ShowAbilityEffect;
			} else if (this.Quest.battle.quest.QuestType == "pvp" && this.Quest.EnemiesAttackFirst) {
				nextState = QuestBattleSceneState.EnemyAttack;
			} else if (this.Quest.battle.NeedToUseBerserkerUserAttack ()) {
					nextState = QuestBattleSceneState.BerserkerUserAttack;
			} else if (this.Quest.battle.NeedToUseJumpUnitAttack ()) {
					nextState = QuestBattleSceneState.JumpUnitAttack;
			} else if (this.Quest.battle.isAutoBattle) {
					nextState = QuestBattleSceneState.AutoUserAttack;
			} else {
					nextState = QuestBattleSceneState.UserAttack;
			}
		}

		//
		public void ShowEnemyUnits ()
		{
			for (int cnt = 0; cnt < this.Quest.battle.EnemyUnitStatuses.Count; cnt++) {
				UnitStatus unitStatus = this.Quest.battle.EnemyUnitStatuses [cnt];
				if (unitStatus == null) {
					continue;
				}

				this.showEnemyUnit (unitStatus);
			}
		}

		//
		public void showEnemyUnit (UnitStatus unitStatus)
		{
			GameObject go = this.Quest.GetInstantiate (this.Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BattleUnit"));
			UnitObject unitView = go.GetComponent<UnitObject>();
			// Enemy views set IsRightPosition to false; the own-unit version in
			// AppearUserDeckSceneStateAction never sets it.
			unitView.IsRightPosition = false;
			unitView.Init (unitStatus, this.Quest.go_BattleArea.transform.Find("UnitZone").transform);
			unitView.Appear();

			// Each created enemy object is kept in go_EnemyUnits on the shared battle main object.
			this.Quest.go_EnemyUnits.Add (go);
		}
	}
}
