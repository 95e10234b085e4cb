/*
 * Shows a dropped card on the battle field and later flies it to a collector. Init caches the
 * battle and resource-manager singletons, stores the card model, parents the object and places it.
 * Appear repositions it under a unit's transform. StartGatheringBy runs as a coroutine: it moves
 * the card's cube image toward the collector, shrinks its circle, passes the collector and card
 * model to the callback, then hides the object. Init must come before the gather, because the
 * callback receives Structure, which only Init sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class DroppedCard : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* public Models */
		public UserCardStructure Structure;

		/* constructed by unity engine */
		public DroppedCard ()
		{
		}

		public void Init(UserCardStructure ucard, Transform parentTransform){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();

			this.Structure = ucard;

			this.transform.parent = parentTransform;
			this.transform.localScale = new Vector3(1, 1, 0);
			// Starts 100 units above the parent's origin with z one lower; Appear, when run,
			// replaces this position.
			this.transform.localPosition = new Vector3(0, 100, -1);
			UpdateView();
		}

		public void UpdateView(){
		}

		/********************
		 * Animation
		 */
		public IEnumerator Appear(Transform transform){
			Vector3 basePos = transform.localPosition;
			UnitObject unit = transform.GetComponent<UnitObject>();
			
			// The card goes half the unit height below the unit's position, then 20 back up: a
			// height of 60 gives -30 + 20 = -10.
			float y = -(unit.MoveSetting.UnitHeight / 2f) + 20;
			this.transform.localPosition = new Vector3(basePos.x, basePos.y + y, basePos.z - 1);
			yield return null;
		}

		public IEnumerator StartGatheringBy(GameObject go, Action<GameObject, UserCardStructure> callback){
			yield return new WaitForSeconds(0.5f);
			
			// Flight lasts 0.8 to 1.1 seconds, and the coroutine waits that same time below, so
			// the callback fires as the move ends.
			float time = (0.5f + UnityEngine.Random.Range(0.3f, 0.6f));
			Vector3 targetPos = go.transform.position;
			GameObject cubes = (gameObject.transform.FindChild("image/cubes")).gameObject;
			iTween.MoveTo(cubes, iTween.Hash(
				"x", targetPos.x,
				"y", targetPos.y,
				"time", time,
				"oncomplete", "DoDestroy",
				"easetype", iTween.EaseType.easeInBack
			));
			TweenScale circleScale = (gameObject.transform.FindChild("image/Circle")).GetComponent<TweenScale>();
			if( circleScale != null ){
				// The circle shrinks from a flattened 1 x 0.4 to zero in 0.15 s; Reset restarts it
				// from 'from' before it is enabled.
				circleScale.from = new Vector3(1f, 0.4f, 1f);
				circleScale.to = Vector3.zero;
				circleScale.delay = 0f;
				circleScale.duration = 0.15f;
				circleScale.Reset();
				circleScale.enabled = true;
			}

			yield return new WaitForSeconds(time);
			
			if( callback != null ){
				callback(go, this.Structure);
			}

			this.gameObject.SetActive(false);
			yield return null;
		}
	}
}
