/*
 * Shows the battle's gathered gold total. Init and StartGetAnimation both rewrite the Label from
 * battle.gatheredGold. The animation punches the scale for 0.2 s, then holds the coroutine for 0.5
 * s, so a caller that yields on it waits for the effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class GatheredGold : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* constructed by unity engine */
		public GatheredGold ()
		{
		}

		public void Init(){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			UpdateView();
		}

		public void UpdateView(){
			int sum = battle.gatheredGold;

			GameObject go_label = (gameObject.transform.FindChild("Label")).gameObject;
			this.UpdateText(go_label, sum.ToString());
		}

		/********************
		 * Animation
		 */
		public IEnumerator StartGetAnimation(){
			this.UpdateView();
			iTween.PunchScale(this.gameObject, iTween.Hash(
				"x", 0.1f, 
				"y", 0.1f,
				"islocal", true, 
				"time", 0.2f
			));

			yield return new WaitForSeconds(0.5f);
		}
	}
}
