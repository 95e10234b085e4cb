/*
 * Drives the leader-skill gauge and the button that triggers the leader skill. Awake finds the
 * Magi button, routes its click to startLeaderSkill and disables the button's collider. Init then
 * subscribes to the battle's gauge updates, sets the button icon and refreshes the fill and
 * effects; OnDestroy unsubscribes. enableButton and disableButton slide the button in and out over
 * 1.5 s. Awake must run before Init, because switchMagiEffect and both button coroutines use
 * go_magi.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;
using C.TutorialBattle.Util;

namespace C.TutorialBattle.ViewModel
{
	public class MagiaBreakGauge : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public C.NewQuestBattle.Model.QuestBattle battle;
		public C.TutorialBattle.Util.QuestBattleResourceManager resourceManager;

		//MagiaBreak Icon
		private GameObject go_magi;

		/* constructed by unity engine */
		public MagiaBreakGauge ()
		{

		}

		public void Awake(){
			go_magi = (gameObject.transform.FindChild("Magi")).gameObject;
			SetButtonEvent(go_magi, "OnClick", gameObject, "startLeaderSkill", false);
			go_magi.GetComponent<BoxCollider>().enabled = false;

		}

		public void Init(){
			battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
			resourceManager = C.TutorialBattle.Util.QuestBattleResourceManager.GetInstance();
			battle.updateLeaderSkillGaugeHandler += OnUpdateLeaderSkillGauge;

			UpdateLeaderSkillIcon();
			UpdateView();
			switchMagiEffect();
		}

		public IEnumerator startLeaderSkill(){
			// Clicks while CanUseLeaderSkill is false do nothing; otherwise the tutorial
			// controller starts the skill.
			if(!battle.CanUseLeaderSkill) {
				yield break;
			}
			TutorialBattleController.Instance.StartLeaderSkill();
			yield return null;
		}
		public void OnUpdateLeaderSkillGauge(int updated){
			this.UpdateView();
		}

		public void UpdateView(){
			// Returns without changes until Init has set battle.
			if(battle == null){
				return;
			}
			GameObject go_magi_num = (gameObject.transform.FindChild("MagiaBreakGaugeEffect")).gameObject;
			// The full-gauge effect needs a gauge at or above max, at least one unit with a leader
			// skill, and background effects turned on.
			if(battle.leaderSkillGauge >= battle.maxLeaderSkillGauge && battle.GetHaveLeaderSkillUnits().Count > 0 && EnviromentOption.GetInstance().BackEffectActive){
				go_magi_num.SetActive(true);
			}else{
				go_magi_num.SetActive(false);
			}
			// The fill ratio is sent as a float, so 30 of 100 gives 0.3; without the cast, integer
			// division would give 0.
			this.SendMessage("SetValueF", (float)battle.leaderSkillGauge / battle.maxLeaderSkillGauge);
		}

		public void OnDestroy(){
			if(battle != null){
				battle.updateLeaderSkillGaugeHandler -= OnUpdateLeaderSkillGauge;
			}
		}

		/* Leader Skill */
		public void UpdateLeaderSkillIcon(){
			//アタッカーのリーダースキルは不可なので、先頭を利用する
			List<UnitStatus> statusList = battle.GetHaveLeaderSkillUnits();
			// With no leader-skill units, the icon keeps its current sprite.
			if(statusList.Count == 0) {
				return;
			}
			var targetUcard = statusList[0].ucard;
			LeaderCardSkillStructure targetSkill = targetUcard.LeaderSkill;
			GameObject go_magi = (gameObject.transform.FindChild("Magi/Inner/Icon")).gameObject;
			UISprite icon = go_magi.GetComponent<UISprite>();
			icon.spriteName = targetSkill.IconSpriteName;
		}

		public IEnumerator enableButton(){
			go_magi.SetActive(true);
			go_magi.GetComponent<BoxCollider>().enabled = true;
			// Slides the button to local x 0; disableButton moves it back to x 80.
			iTween.MoveTo(go_magi, iTween.Hash(
				"x", 0,
				"islocal", true,
				"time", 1.5f
			));
			yield return null;
		}

		public IEnumerator disableButton(){
			go_magi.GetComponent<BoxCollider>().enabled = false;
			iTween.MoveTo(go_magi, iTween.Hash(
				"x", 80,
				"islocal", true,
				"time", 1.5f
			));
			// Waits out the tween, then hides the button unless enableButton re-enabled its collider.
			yield return new WaitForSeconds(1.5f);
			if(!go_magi.GetComponent<BoxCollider>().enabled){
				go_magi.SetActive(false);
			}
			yield return null;
		}

		public void switchMagiEffect(){
			EnviromentOption environmentOption = EnviromentOption.GetInstance();
			GameObject effect = (go_magi.transform.FindChild ("Inner/MpMaxMoveEffect")).gameObject;
			effect.SetActive (environmentOption.BackEffectActive);
		}


	}
}
