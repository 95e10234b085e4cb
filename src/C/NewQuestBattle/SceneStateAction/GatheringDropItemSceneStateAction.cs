/*
 * Collects the dropped objects, cards and secret boxes after a battle phase. Start begins a
 * gathering coroutine for each one, flying gold, items, cards and boxes to header icons, and
 * hearts and MP to a randomly chosen unit. Every gathering started raises gatheringCount, and its
 * callback applies the reward and lowers the count. IsEnd reports done once Start has run and the
 * count is back to zero. OnEnd clears the drops and picks the next state from whether all enemies
 * are dead, a treasure-box flag and whether the previous state was the enemy attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;
using Models;
using UnityEngine;
using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
	public class GatheringDropItemSceneStateAction : QuestBattleSceneStateActionBase
	{
		private GameObject go_gatheredGold;
		private GameObject go_gatheredItem;

		private GameObject go_gatheredCard;

		private GameObject go_gatheredSecret;

		/// <summary>
		/// Number of gatherings started but not yet finished; each gather callback decrements it.
		/// </summary>
		private int gatheringCount;
		
		/// <summary>
		/// Keeps IsEnd from reporting done before Start has counted the drops, since gatheringCount
		/// starts at 0.
		/// </summary>
		private bool isStarted;

		public GatheringDropItemSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		public override IEnumerator Start ()
		{
			Logger.Log ("start : GatheringDropItemSceneStateAction");

			int mpCount = 0;
			int heartCount = 0;

			go_gatheredGold = Quest.go_HeaderArea.transform.FindChild ("GetGold").gameObject;
			go_gatheredItem = Quest.go_HeaderArea.transform.FindChild ("GetItem").gameObject;
			go_gatheredCard = Quest.go_HeaderArea.transform.FindChild ("GetUnit").gameObject;
			go_gatheredSecret = Quest.go_HeaderArea.transform.FindChild ("GetSecret").gameObject;


			for (int i = 0; i < Quest.go_DroppedObjects.Count; i++)
			{
				DroppedObject droppedObject = Quest.go_DroppedObjects [i].GetComponent <DroppedObject> ();

				if (droppedObject.Structure.GetRewardType () == "gold")
				{
					Quest.StartCoroutine (droppedObject.StartGatheringBy (go_gatheredGold, gatherGold));
				}
				else if (droppedObject.Structure.GetRewardType () == "item")
				{
					Quest.StartCoroutine (droppedObject.StartGatheringBy (go_gatheredItem, gatherItem));
				}
				else if (droppedObject.Structure.GetRewardType () == "heart")
				{
					heartCount++;

					List <UnitStatus> units = Quest.battle.GetTargetUnitsOf ("heart");
					// Each heart or MP drop goes to a unit picked at random from GetTargetUnitsOf
					// for its type.
					UnitStatus unit = units [Singleton <G>.Instance.RND.Next (units.Count)];
					GameObject go = Quest.GetUnitGo (unit);

					Quest.StartCoroutine (droppedObject.StartGatheringBy (go, gatherHeart));
				}
				else if (droppedObject.Structure.GetRewardType () == "mp")
				{
					mpCount++;

					List <UnitStatus> units = Quest.battle.GetTargetUnitsOf ("mp");
					UnitStatus unit = units [Singleton <G>.Instance.RND.Next (units.Count)];
					GameObject go = Quest.GetUnitGo (unit);

					Quest.StartCoroutine (droppedObject.StartGatheringBy (go, gatherMp));
				}

				gatheringCount++;
			}

			for (int i = 0; i < Quest.go_DroppedCards.Count; i++)
			{
				DroppedCard droppedCard = Quest.go_DroppedCards [i].GetComponent <DroppedCard> ();
				Quest.StartCoroutine (droppedCard.StartGatheringBy (go_gatheredCard, gatherCard));
				gatheringCount++;
			}
			
			for (int i = 0; i < Quest.go_DroppedSecretBoxes.Count; i++)
			{
				DroppedSecretTreasureBox secretBox = Quest.go_DroppedSecretBoxes [i].GetComponent <DroppedSecretTreasureBox> ();
				Quest.StartCoroutine (secretBox.StartGatheringBy (go_gatheredSecret, gatherSecret));
				gatheringCount++;
			}

			isStarted = true;
			// The MP and heart history counts are raised by the number of drops when gathering
			// starts, not when each one arrives.
			Quest.battle.userQuestHistory ["total_mp_get_count"] += mpCount;
			Quest.battle.userQuestHistory ["total_heart_get_count"] += heartCount;
			yield return null;
		}

		private void gatherGold (GameObject go, DroppedObjectStructure droppedObject)
		{
			Quest.battle.UpdateGatheredGold (droppedObject.Gold);
			Quest.StartCoroutine (go_gatheredGold.GetComponent <GatheredGold> ().StartGetAnimation ());
			SoundManager.Instance.PlaySE ("SE027");
			gatheringCount--;
		}

		private void gatherItem (GameObject go, DroppedObjectStructure droppedObject)
		{
			Quest.battle.UpdateGatheredItem (droppedObject.GetItem (), droppedObject.ItemNum);
            Quest.StartCoroutine (go_gatheredItem.GetComponent <GatheredItem> ().StartGetAnimation ());
            SoundManager.Instance.PlaySE ("SE028");
            gatheringCount--;
        }

		private void gatherCard (GameObject go, UserCardStructure ucard)
		{
			Quest.battle.UpdateGatheredCard (ucard);
			Quest.StartCoroutine (go_gatheredCard.GetComponent <GatheredCard> ().StartGetAnimation (ucard));
			SoundManager.Instance.PlaySE ("SE029");
			gatheringCount--;
		}

		private void gatherHeart (GameObject go, DroppedObjectStructure droppedObject)
		{
			UnitObject unitObject = go.GetComponent <UnitObject> ();
			// Healing is the drop's Heart plus the unit's Heal scaled by HealUpdateToughnessFactor
			// and truncated; for example, Heart 100, Heal 40 and factor 0.5 give 120.
			int heart = droppedObject.Heart + (int)(unitObject.Structure.Heal * Quest.battle.battleCond.HealUpdateToughnessFactor);
			unitObject.Structure.UpdateToughness (heart, null);
			gatheringCount--;
		}

		private void gatherMp (GameObject go, DroppedObjectStructure droppedObject)
		{
			UnitObject unitObject = go.GetComponent <UnitObject> ();
			// MP gained is the drop's Mp times MpHealFactor, truncated; for example, 30 × 1.5
			// gives 45.
			int mp = (int)(droppedObject.Mp * unitObject.Structure.MpHealFactor);
			unitObject.Structure.UpdateMp(mp);
			SoundManager.Instance.PlaySE ("SE028");
			gatheringCount--;
		}

		private void gatherSecret (GameObject go, int secretBoxIndex)
		{
			//宝箱のインデックスを記憶
			Quest.battle.secretBoxIndexes.Add (secretBoxIndex);
			gatheringCount--;
		}

		public override bool IsEnd ()
		{
			if (isStarted && gatheringCount <= 0)
			{
				return true;
			}
			return false;
		}

		public override void OnEnd ()
		{
			Logger.Log ("end : GatheringDropItemSceneStateAction");

			//パネルの整理
			Quest.ClearDroppedObjects ();

			go_gatheredGold = null;
			go_gatheredItem = null;
			go_gatheredCard = null;
			go_gatheredSecret = null;
			
			// After a cleared wave, a pending treasure-box gathering leads to NextBattle and
			// clears the flag. Otherwise the turn updates after an enemy attack, or the enemy
			// attacks next. The enemy-attack flag is reset on every path.
			if (Quest.battle.AllEnemyDead ())
			{
				if (Quest.battle.isGatheringTreasureBoxObject)
				{
					Quest.battle.isGatheringTreasureBoxObject = false;
					nextState = QuestBattleSceneState.NextBattle;
				}
				else
				{
					nextState = QuestBattleSceneState.UpdateTurn;
				}
			}
			else
			{
				if (Quest.isBeforeStateEnemyAttack)
				{
					nextState = QuestBattleSceneState.UpdateTurn;
				}
				else
				{
					nextState = QuestBattleSceneState.EnemyAttack;
				}
			}
			Quest.isBeforeStateEnemyAttack = false;
		}
	}
}
