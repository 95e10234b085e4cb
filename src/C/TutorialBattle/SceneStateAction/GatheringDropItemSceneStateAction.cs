/*
 * Collects every dropped reward after a fight by sending each one flying to a target and counting
 * it through per-type callbacks. Start launches one gathering coroutine per dropped object, card
 * and secret box, and adds each to gatheringCount. Gold, items, cards and secret boxes fly to
 * header icons, while hearts and MP fly to a randomly picked unit. Each callback applies its
 * reward and decrements the counter, so IsEnd turns true once every started gathering has called
 * back. OnEnd then clears the drops and picks the next state by whether all enemies are dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;
using C.NewQuestBattle.Model;
using C.TutorialBattle.ViewModel;

namespace C.TutorialBattle.SceneStateAction
{
	public class GatheringDropItemSceneStateAction: QuestBattleSceneStateActionBase
	{
		public GatheringDropItemSceneStateAction(TutorialBattleController context):base(context)
		{
		}

		/// <summary>
		/// Header targets are looked up in Start and nulled in OnEnd; the gather callbacks read
		/// them to play the get animation on the matching icon.
		/// </summary>
		private GameObject go_gatheredGold;
		private GameObject go_gatheredItem;
		private GameObject go_gatheredCard;
		private GameObject go_gatheredSecret;
		/// <summary>
		/// Gatherings started but not yet called back. Each loop in Start adds one per drop and
		/// each callback removes one.
		/// </summary>
		private int gatheringCount = 0;
		/// <summary>
		/// Keeps IsEnd false until Start has counted every drop, since gatheringCount is still zero
		/// before then.
		/// </summary>
		private bool isStarted = false;
		
		public override IEnumerator Start ()
		{
			int mpCount = 0;
			int heartCount = 0;
			go_gatheredGold = Quest.go_HeaderArea.transform.FindChild("GetGold").gameObject;
			go_gatheredItem = Quest.go_HeaderArea.transform.FindChild("GetItem").gameObject;
			go_gatheredCard = Quest.go_HeaderArea.transform.FindChild("GetUnit").gameObject;
			go_gatheredSecret = Quest.go_HeaderArea.transform.FindChild("GetSecret").gameObject;
			
			for (int i = 0; i < Quest.go_DroppedObjects.Count; ++i)
			{
				DroppedObject droppedObject = Quest.go_DroppedObjects[i].GetComponent<DroppedObject>();
				
				if (droppedObject.Structure.GetRewardType () == "gold")
				{
					Quest.StartCoroutine(
						droppedObject.StartGatheringBy(go_gatheredGold, gatherGold)
					);
				}
				else if (droppedObject.Structure.GetRewardType () == "item")
				{
					Quest.StartCoroutine(
						droppedObject.StartGatheringBy(go_gatheredItem, gatherItem)
					);
				}
				else if (droppedObject.Structure.GetRewardType () == "heart")
				{
					heartCount += 1;
					// A heart drop goes to a unit picked at random from the battle's heart
					// targets; the heart tally is added to the quest history after the loop.
					List<UnitStatus> units = Quest.battle.GetTargetUnitsOf ("heart");
					UnitStatus unit = units[Singleton<G>.Instance.RND.Next (units.Count)];
					GameObject go = Quest.GetUnitGo (unit);
					Quest.StartCoroutine(
						droppedObject.StartGatheringBy(go, gatherHeart)
					);
				}
				else if (droppedObject.Structure.GetRewardType () == "mp")
				{
					mpCount += 1;
					List<UnitStatus> units = Quest.battle.GetTargetUnitsOf ("mp");
					UnitStatus unit = units[Singleton<G>.Instance.RND.Next (units.Count)];
					GameObject go = Quest.GetUnitGo (unit);
					Quest.StartCoroutine(
						droppedObject.StartGatheringBy(go, gatherMp)
					);
				}
				
				// Counted for every dropped object, whatever its reward type.
				++gatheringCount;
			}
			
			for (int i = 0; i < Quest.go_DroppedCards.Count; ++i)
			{
				DroppedCard droppedCard = Quest.go_DroppedCards[i].GetComponent<DroppedCard>();
				
				Quest.StartCoroutine (
					droppedCard.StartGatheringBy(go_gatheredCard, gatherCard)
				);
				
				++gatheringCount;
			}
			
			for (int i = 0; i < Quest.go_DroppedSecretBoxes.Count; ++i)
			{
				var secretBox = Quest.go_DroppedSecretBoxes[i].GetComponent<DroppedSecretTreasureBox>();
				
				Quest.StartCoroutine(
					secretBox.StartGatheringBy(go_gatheredSecret, gatherSecret)
				);
				
				++gatheringCount;
			}
			
			isStarted = true;
			
			// Heart and MP pickups are written to the quest history once here, not in the
			// callbacks.
			Quest.battle.userQuestHistory["total_mp_get_count"] += mpCount;
			Quest.battle.userQuestHistory["total_heart_get_count"] += heartCount;
			
			yield return null;
		}

		void gatherGold(GameObject go, DroppedObjectStructure droppedObject)
		{
			Quest.battle.UpdateGatheredGold (droppedObject.Gold);
			Quest.StartCoroutine(go_gatheredGold.GetComponent<GatheredGold> ().StartGetAnimation ());
			SoundManager.Instance.PlaySE ("SE027");
			--gatheringCount;
		}

		void gatherItem(GameObject go, DroppedObjectStructure droppedObject)
		{
			Quest.battle.UpdateGatheredItem (droppedObject.GetItem (), droppedObject.ItemNum);
			Quest.StartCoroutine(go_gatheredItem.GetComponent<GatheredItem> ().StartGetAnimation ());
			SoundManager.Instance.PlaySE ("SE028");
			--gatheringCount;
		}

		void gatherCard(GameObject go, UserCardStructure ucard)
		{
			Quest.battle.UpdateGatheredCard (ucard);
			Quest.StartCoroutine(go_gatheredCard.GetComponent<GatheredCard> ().StartGetAnimation (ucard));
			SoundManager.Instance.PlaySE ("SE029");
			--gatheringCount;
		}

		void gatherHeart(GameObject go, DroppedObjectStructure droppedObject)
		{
			UnitObject unitObject = go.GetComponent<UnitObject>();

			// Heals the drop's fixed amount plus the unit's Heal stat scaled by the battle factor,
			// truncated to int. For example, Heart 50, Heal 120 and factor 0.5 give 50 + 60 = 110.
			int healUp = droppedObject.Heart + (int)(unitObject.Structure.Heal * Quest.battle.battleCond.HealUpdateToughnessFactor);
			unitObject.Structure.UpdateToughness(healUp, null);
			
			--gatheringCount;
		}

		void gatherMp(GameObject go, DroppedObjectStructure droppedObject)
		{
			UnitObject unitObject = go.GetComponent<UnitObject>();
			
			unitObject.Structure.UpdateMp(droppedObject.Mp);
			SoundManager.Instance.PlaySE ("SE028");

			--gatheringCount;
		}

		void gatherSecret(GameObject go, int secretBoxIndex)
		{
			Quest.battle.secretBoxIndexes.Add(secretBoxIndex);
			--gatheringCount;
		}
		
		public override bool IsEnd ()
		{
			if (isStarted && gatheringCount <= 0) {
				return true;
			}
			return false;
		}
		
		public override void OnEnd ()
		{
			Quest.ClearDroppedObjects();
			go_gatheredGold = null;
			go_gatheredItem = null;
			go_gatheredCard = null;
			go_gatheredSecret = null;
			
			// After gathering, the state moves to UpdateTurn if no enemy is left; otherwise the
			// remaining enemies attack.
			if (Quest.battle.AllEnemyDead ()) {
				nextState = QuestBattleSceneState.UpdateTurn;
			} else {
				nextState = QuestBattleSceneState.EnemyAttack;
			}
		}
	}
}
