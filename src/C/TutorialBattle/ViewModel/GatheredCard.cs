/*
 * Shows the count of cards gathered in the battle and plays an effect when one is gained.
 * UpdateView writes the size of the battle's gathered card id list to the Label child.
 * StartGetAnimation refreshes that count, punches the scale and plays a sound. It then picks a get
 * effect by the card's rank abbreviation and keeps it for three seconds before destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class GatheredCard : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* constructed by unity engine */
		public GatheredCard ()
		{
		}

		public void Init(){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			UpdateView();
		}

		public void UpdateView(){
			int cnt = battle.gatheredCardIds.Count;

			GameObject go_label = (gameObject.transform.FindChild("Label")).gameObject;
			this.UpdateText(go_label, cnt.ToString());
		}

		/********************
		 * Animation
		 */
		public IEnumerator StartGetAnimation(UserCardStructure ucard){
			//カードをドロップした際の獲得アニメーション
			this.UpdateView();
			iTween.PunchScale(this.gameObject, iTween.Hash(
				"x", 0.1f, 
				"y", 0.1f,
				"islocal", true, 
				"time", 0.4f
			));

			SoundManager.Instance.PlaySE("SE029");

			string prefabKey = string.Empty;
			CardStructure card = ucard.Card;
			CardRankStructure cardRank = card.Rank;
			// UR and LGR share one effect. Any other abbreviation leaves the key empty, so no
			// effect is spawned and the coroutine ends without the 3 s wait.
			if(cardRank.Abbr == "N" || cardRank.Abbr == "N+"){
				prefabKey = "Prefab/NewQuestBattle/Animation/GetNormal";
			}else if(cardRank.Abbr == "R"){
				prefabKey = "Prefab/NewQuestBattle/Animation/GetRare";
			}else if(cardRank.Abbr == "SR"){
				prefabKey = "Prefab/NewQuestBattle/Animation/GetSRare";
			}else if(cardRank.Abbr == "UR"){
				prefabKey = "Prefab/NewQuestBattle/Animation/GetURare";
			}else if(cardRank.Abbr == "LGR") {
				prefabKey = "Prefab/NewQuestBattle/Animation/GetURare";
			}
			
			if (!string.IsNullOrEmpty(prefabKey)){
				GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab (prefabKey));
				go.transform.parent = this.gameObject.transform;
				go.transform.localPosition = new Vector3(2, -15, -150);
				go.transform.localScale = new Vector3(0.4f, 0.4f, 1f);
				yield return new WaitForSeconds(3f);
				Destroy(go);
			}

			yield return null;
		}
	}
}
