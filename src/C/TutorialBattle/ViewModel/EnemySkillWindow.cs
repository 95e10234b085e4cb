/*
 * Shows an enemy skill's name and level in a window that stays hidden until needed. Init hides it.
 * Appear shows it and writes the label, so a level 3 skill reads as its name followed by " Lv3".
 * Close hides it again.
 */
using UnityEngine;
using System.Collections;
using Models;
using System.Collections.Generic;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;

namespace C.TutorialBattle.ViewModel
{
	public class EnemySkillWindow : drataLorBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* constructed by unity engine */
		public EnemySkillWindow ()
		{

		}

		public void Init(){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			gameObject.SetActive(false);
		}

		public IEnumerator Appear(UserCardSkillStructure uskill){
			Logger.Log ("Appear EnemySkillWindow");
			gameObject.SetActive(true);

			GameObject skillNameLabel = (transform.FindChild ("SkillName")).gameObject;
			this.UpdateText (skillNameLabel, string.Format("{0} Lv{1}",uskill.Skill.Name, uskill.Level));
			yield return null;
		}

		public IEnumerator Close(){
			Logger.Log ("Close EnemySkillWindow");
			gameObject.SetActive(false);
			yield return null;
		}
	}
}
