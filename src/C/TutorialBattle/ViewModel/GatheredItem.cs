/*
 * Shows the count of gathered item ids, read from the battle's list each time UpdateView runs.
 * StartGetAnimation refreshes the count and punches the scale for 0.2 s, returning after one frame
 * without waiting for the punch to end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class GatheredItem : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* constructed by unity engine */
		public GatheredItem ()
		{
		}

		public void Init(){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			UpdateView();
		}

		public void UpdateView(){
			int cnt = battle.gatheredItemIds.Count;

			GameObject go_label = (gameObject.transform.FindChild("Label")).gameObject;
			this.UpdateText(go_label, cnt.ToString());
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

			yield return null;
		}
	}
}
