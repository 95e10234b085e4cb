/*
 * Shows a secret treasure box that drops from a unit and then flies into a row of collected boxes.
 * Init records the box's index and the running box count, then parents the object. Appear places
 * the box under the unit. StartGatheringBy waits a second, then moves and resizes the box into its
 * slot beside the collector. It then plays a sound effect, spawns a get-animation prefab at the
 * slot and reports the index through the callback. The object stays active after gathering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;
using Models;
using AnimationOrTween;

namespace C.TutorialBattle.ViewModel
{
	public class DroppedSecretTreasureBox : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* public Models */
		public int secretBoxIndex;
		public int secretBoxCount;

		/* constructed by unity engine */
		public DroppedSecretTreasureBox ()
		{
		}

		public void Init(int secretBoxIndex, int secretBoxCount, Transform parentTransform){
			battle = QuestBattle.GetInstance();
			resourceManager = QuestBattleResourceManager.GetInstance();
			this.secretBoxIndex = secretBoxIndex;
			
			this.transform.parent = parentTransform;
			this.transform.localScale = new Vector3(1, 1, 0);
			this.secretBoxCount = secretBoxCount;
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
			
			float y = -(unit.MoveSetting.UnitHeight / 2f) + 20;
			this.transform.localPosition = new Vector3(basePos.x, basePos.y + y, basePos.z - 1);
			yield return null;
		}
		
		public IEnumerator StartGatheringBy(GameObject go, Action<GameObject, int> callback){
			yield return new WaitForSeconds(1f);
			float time = (0.2f + UnityEngine.Random.Range(0.3f, 0.6f));
			Vector3 targetPos = go.transform.localPosition;
			// Slots are 30 units apart, starting at the collector: with a count of 3 the box lands
			// at targetPos.x + 60. Its z is fixed at -20.
			Vector3 truePos = new Vector3(targetPos.x+30*(secretBoxCount-1), targetPos.y, -20);
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", truePos.x,
				"y", truePos.y,
				"time", time,
				"islocal", true,
				"easetype", iTween.EaseType.easeInQuad
				));

			GameObject box = (gameObject.transform.FindChild("TreasureClose")).gameObject;
			// Scales the TreasureClose child to an absolute 33 x 27.6, not relative to its current
			// size.
			iTween.ScaleTo(box, iTween.Hash(
				"x", 33,
				"y", 27.6f,
				"time", time,
				"easetype", iTween.EaseType.easeInQuad
				));
			
			yield return new WaitForSeconds(time);

			this.gameObject.transform.localPosition = truePos;
			SoundManager.Instance.PlaySE("SE029");

			GameObject getAnimation = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/GetNormal"));
			getAnimation.transform.parent = this.gameObject.transform.parent;
			// The effect is parented beside the box, not under it. It sits 2 right and 18 up from
			// the slot, at z -150 and half scale.
			getAnimation.transform.localPosition = new Vector3(2+truePos.x, truePos.y + 18, -150);
			getAnimation.transform.localScale = new Vector3(0.5f, 0.5f, 1f);

			if( callback != null ){
				callback(go, secretBoxIndex);
			}
			yield return null;
		}
	}
}
