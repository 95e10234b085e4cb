/*
 * Runs the treasure-box step after a fight. Every dropped box and box-enemy becomes tappable and
 * is counted in gatheringCount. Opening an item box releases a random drop, and opening an enemy
 * box spawns a new enemy unit. Each opening decrements the count and, after a delay, the opening
 * that brought it to zero sets IsAllGathering. The skip button instead forces both at once. OnEnd
 * tears down the skip button and the boxes, then goes back to an attack state if enemies are
 * alive, or else to drop gathering or the next battle.
 */
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using C.NewQuestBattle.ViewModel;
using C.NewQuestBattle.Model;

namespace C.NewQuestBattle.SceneStateAction
{
	public class OpenDroppedBoxSceneStateAction : QuestBattleSceneStateActionBase
	{
		/// <summary>
		/// ステートが始まっていたらtrue
		/// </summary>
		private bool isStarted = false;

		/// <summary>
		/// 開けられるボックスの中身を全部取り出したらtrue
		/// </summary>
		private bool IsAllGathering = false;

		/// <summary>
		/// Counts boxes not yet opened. For example, two item boxes and one enemy box start it at
		/// 3.
		/// </summary>
		private int gatheringCount = 0;

		public OpenDroppedBoxSceneStateAction(NewQuestBattleMain context) : base(context) { }

		/// <summary>
		/// ステートを実行する前にやりたいこと書く
		/// </summary>
		public override IEnumerator Start()
		{
			#region ロギング
			Logger.Log("start : OpenDroppedBoxSceneStateAction");
			#endregion

			// 敵のユニット消す
			Quest.ClearEnemyUnits();
			// The enemy model list is reset after the enemy objects are removed, so enemies
			// spawned from boxes are appended to an empty list.
			Quest.battle.InitEnemyUnits();
			Quest.battle.ClearTargetEnemy();


			for (int i = 0; i < Quest.go_DroppedBoxes.Count; i++)
			{
				var droppedBox = Quest.go_DroppedBoxes[i].GetComponent<DroppedTreasureBox>();
				droppedBox.EnableButtonEvent();
				droppedBox.clickHandler += openTreasureBox;
				droppedBox.ShowTouchSuggest();
				gatheringCount++;
			}

			for (var i = 0; i < Quest.go_DroppedBoxEnemies.Count; i++)
			{
				var droppedBoxEnemy = Quest.go_DroppedBoxEnemies[i].GetComponent<DroppedTreasureBoxEnemy>();
				droppedBoxEnemy.EnableButtonEvent();
				droppedBoxEnemy.clickHandler += openTreasureBoxEnemy;
				droppedBoxEnemy.ShowTouchSuggest();
				gatheringCount++;
			}

			// The skip button appears only after the tutorial, and OnEnd tests the same condition
			// before closing it and removing the handler.
			if (Quest.user.St.EndTutorial)
			{
				//スキップボタンスライドイン
				var skipButton = Quest.go_SkipButton.GetComponent<SkipButton>();
				Quest.StartCoroutine(skipButton.Appear());
				skipButton.clickHandler += OnClickSkipButton;
			}

			isStarted = true;

			yield return null;
		}

		// スキップボタンが押された時に呼ばれる処理
		private void OnClickSkipButton()
		{
			// Skipping zeroes the count and raises the flag directly, so IsEnd passes at the next
			// poll even with unopened boxes.
			gatheringCount = 0;
			IsAllGathering = true;
		}

		private void openTreasureBox(DroppedTreasureBox treasureBox)
		{
			var drop = treasureBox.Structure.GetRandomDroppedObject(1f);
			Quest.StartCoroutine(treasureBox.Open());
			Quest.AppearDroppedObject(drop, treasureBox);

			float waitTime = 1f;
			// Item boxes wait 1 second before their decrement can finish the state.
			Quest.StartCoroutine(decrementGatheringCount(waitTime));
		}

		private void openTreasureBoxEnemy(DroppedTreasureBoxEnemy treasureBoxEnemy)
		{
			Quest.StartCoroutine(treasureBoxEnemy.Open());
			// The last entry of EnemyUnitStatuses is taken as the unit just added by AddEnemyUnit.
			Quest.battle.AddEnemyUnit(treasureBoxEnemy.Structure, treasureBoxEnemy.deckPosition);

			var enemy = Quest.battle.EnemyUnitStatuses[Quest.battle.EnemyUnitStatuses.Count-1];
			enemy.IsTreasureBoxEnemy = true;

			//最後に追加されたユニットリストを出現させる
			showTreasureBoxEnemyUnit( enemy, treasureBoxEnemy.enemyPosition);

			//次の画面に行くようにする 
			float waitTime = 5f;
			// Enemy boxes wait 5 seconds instead of 1 before the step can end.
			Quest.StartCoroutine(decrementGatheringCount(waitTime));
		}

		private IEnumerator decrementGatheringCount(float waitTime)
		{
			// The decrement happens at once, and the resulting value is captured, so only the
			// opening that reaches zero acts. For example, with 3 boxes the third opening gives 0:
			// the skip button is hidden immediately and IsAllGathering is set after its wait. The
			// first two openings, at 2 and 1, set nothing.
			gatheringCount--;
			int count = gatheringCount;
			if(count <= 0){
				HideSkipButton(true);
			}
			yield return new WaitForSeconds(waitTime);
			if (count <= 0)
			{
				IsAllGathering = true;
			}
			yield return null;
		}

		public void showTreasureBoxEnemyUnit(UnitStatus unitStatus, Vector3 enemyPosition)
		{
			// Builds an enemy battle unit from the prefab under UnitZone, moves it to the box's
			// enemy position and plays its appearance. It is then added to go_EnemyUnits alongside
			// the other enemy objects.
			var go_EnemyUnit = Quest.GetInstantiate((GameObject)Quest.resourceManager.GetPrefab("Prefab/NewQuestBattle/Object/BattleUnit"));
			var script = go_EnemyUnit.GetComponent<UnitObject>();
			script.IsRightPosition = false;
			script.Init(unitStatus, Quest.go_BattleArea.transform.FindChild("UnitZone").transform);
			script.moveManager.treasureBoxEnemyPosition = enemyPosition;
			script.AppearTreasureBoxEnemy();
			// The collider is enabled on the new unit.
			go_EnemyUnit.GetComponent<BoxCollider>().enabled = true;

			Quest.go_EnemyUnits.Add(go_EnemyUnit);
		}

		/// <summary>
		/// 自動遷移ステートだけど次のステートへの遷移条件を書いている
		/// </summary>
		/// <returns><c>true</c>, if end was ised, <c>false</c> otherwise.</returns>
		public override bool IsEnd()
		{
			// All three conditions are needed. IsAllGathering alone is not enough if the skip
			// button was never pressed and boxes remain.
			if (isStarted && IsAllGathering && gatheringCount <= 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// ステートの遷移が行われた時にステートが行うアクション
		/// </summary>
		public override void OnEnd()
		{
			#region ロギング
			Logger.Log("end : OpenDroppedBoxSceneStateAction");
			#endregion

			if (Quest.user.St.EndTutorial)
			{
				//スキップボタンスライドアウト
				var skipButton = Quest.go_SkipButton.GetComponent<SkipButton>();
				Quest.StartCoroutine(skipButton.Close());
				skipButton.clickHandler -= OnClickSkipButton;
			}

			// The boxes are cleared before choosing the next state.
			Quest.ClearDroppedTreasureBoxes();

			//バトルが続く
			if (!(Quest.battle.AllEnemyDead()))
			{
				// Enemies spawned from boxes keep the battle going. The priority is berserker
				// attack, then jump attack, then auto or manual user attack.
				if (Quest.battle.NeedToUseBerserkerUserAttack())
				{
					nextState = QuestBattleSceneState.BerserkerUserAttack;
				}
				else if (Quest.battle.NeedToUseJumpUnitAttack())
				{
					nextState = QuestBattleSceneState.JumpUnitAttack;
				}
				else
				{
					if (Quest.battle.isAutoBattle)
					{
						nextState = QuestBattleSceneState.AutoUserAttack;
					}
					else
					{
						nextState = QuestBattleSceneState.UserAttack;
					}
				}
			}
			else
			{
				if (Quest.DroppedObjectCount > 0)
				{
					// The flag is set so the gathering state knows these drops come from treasure
					// boxes.
					Quest.battle.isGatheringTreasureBoxObject = true;
					nextState = QuestBattleSceneState.GatheringDropItem;
				}
				else
				{
					nextState = QuestBattleSceneState.NextBattle;
				}
			}
		}

		/// <summary>
		/// Passing true deactivates the skip button object.
		/// </summary>
		private void HideSkipButton(bool hide) {
			Quest.go_SkipButton.SetActive(!hide);
      	}
  	}
}
