/*
 * Displays a dropped item icon that spins in, scatters near a defeated enemy and is later pulled
 * to a collector. Init stores the drop model and drop type, parents the object and loads the
 * item's 30x30 texture through the resource manager. OnUpdate spins the icon until it passes 720
 * degrees. Appear starts the scatter animation as a separate coroutine and returns at once.
 * StartGatheringBy moves the object to the collector, hands the model to the callback and hides
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.Util;
using Models;

namespace C.TutorialBattle.ViewModel
{
	public class DroppedObject : drataLorSceneBehaviour
	{
		/* public ViewModels */
		public C.NewQuestBattle.Model.QuestBattle battle;
		public C.TutorialBattle.Util.QuestBattleResourceManager resourceManager;

		/* public Models */
		public DroppedObjectStructure Structure;

		/* private params */
		private string dropType;

		/* constructed by unity engine */
		public DroppedObject()
		{
		}

		/// <summary>
		/// Rotation grows by 1200 degrees per second, so two full turns take about 0.6 s; once past
		/// 720, the rotation is set back to zero on every frame.
		/// </summary>
		private float rotateCnt = 0;
		public override void OnUpdate(){
			if(rotateCnt <= 720){
				this.transform.localRotation = Quaternion.Euler(0, 0, rotateCnt);
				rotateCnt += 1200 * Time.deltaTime;
			}else{
				transform.localRotation = Quaternion.Euler(0, 0, 0);
			}
		}

		private bool BoxDrop = false;

		public void Init(DroppedObjectStructure droppedObjectSt, Transform parentTransform, string dropType){
			battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
			resourceManager = C.TutorialBattle.Util.QuestBattleResourceManager.GetInstance();

			this.Structure = droppedObjectSt;
			this.dropType = dropType;

			this.transform.parent = parentTransform;
			this.transform.localScale = new Vector3(1, 1, 1);

			UpdateView();
		}

		public void UpdateView(){
			// When GetItem returns null nothing is shown; a null asset info only logs a warning
			// and leaves the texture as it is.
			ItemStructure item = Structure.GetItem();
			if( item != null ){
				AssetBundleInfoStructure info = item.Image30x30AssetBundleInfo;
				if( info != null ){
					Texture2D texture = resourceManager.GetTexture(info.Id);
					GameObject go_animation = (gameObject.transform.FindChild("image/animation")).gameObject;
					this.SetUITexture(go_animation, texture);
				}else{
		
					Logger.LogWarning("null Image30x30AssetBundleInfo - " + item.Name);
				}
			}
		}

		/********************
		 * Animation
		 */
		public IEnumerator Appear(Transform targetTransform, UnitObject targetUnitObject){
			// Started with StartCoroutine, so Appear finishes in one frame while the path tween
			// goes on.
			StartCoroutine (defaultDropAnimation(targetTransform, targetUnitObject));
			yield return null;
		}

		public IEnumerator defaultDropAnimation(Transform targetTransform, UnitObject targetUnitObject){
			Vector3 basePos = targetTransform.localPosition;
			Vector3 beforeScale = this.transform.localScale;
			this.transform.localScale = beforeScale;

			//調整が必要な個所（何も設定がない場合は下に50px表示できるようにする）
			if(targetUnitObject != null){
				float height = targetUnitObject.MoveSetting.UnitHeight;
				// A height of 0 is treated as 50, which puts the drop 30 below the unit (25 + 5);
				// with no unit object it sits 15 below.
				if(height == 0){
					//高さ０の場合
					height = 50;
				}
				this.transform.localPosition = new Vector3(basePos.x, basePos.y - (height / 2) - 5, basePos.z - 1);
			}else{
				this.transform.localPosition = new Vector3(basePos.x, basePos.y - 15, basePos.z - 1);
			}

			float time = UnityEngine.Random.Range(0.7f, 0.9f);

			/* enemy の周りに飛び散る */
			Vector2 rp = UnityEngine.Random.insideUnitCircle * 25;
			Vector3 dp = this.transform.localPosition;

			// The path rises 15, arcs up 84 while drifting rp.x sideways, then lands near 2 * rp.x
			// with a small 2.6 bounce. Because rp lies within radius 25, the final x offset is at
			// most 55 (2.2 * 25).
			Vector3[] movepath = new Vector3[5];
			movepath[0].Set(dp.x, dp.y + 15, basePos.z - 1);
			movepath[1].Set(dp.x + rp.x, dp.y + 84, basePos.z - 1);
			movepath[2].Set(dp.x + rp.x * 2, dp.y + rp.y / 4, basePos.z - 1);
			movepath[3].Set(dp.x + rp.x * 2.1f, dp.y + rp.y / 4 + 2.6f, basePos.z - 1);
			movepath[4].Set(dp.x + rp.x * 2.2f, dp.y + rp.y / 4, basePos.z - 1);

			// islocal makes the path points relative to the parent; movetopath false skips
			// iTween's extra lead-in from the current position to the first point.
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"path", movepath,
				"movetopath", false,
				"islocal", true,
				"time", time,
				"easetype", iTween.EaseType.linear
			));
			
			yield return null;
		}
		/// <summary>
		/// This alternative idle animation bobs up 8 units and grows by 0.25 in x and y. Both
		/// tweens ping-pong every 0.7 s with no end.
		/// </summary>
		public IEnumerator itemDropAnimation(Transform targetTransform, UnitObject targetUnitObject){
			Vector3 basePos = targetTransform.localPosition;
			Vector3 beforeScale = this.transform.localScale;
			this.transform.localScale = beforeScale;

			this.transform.localPosition = new Vector3(basePos.x, basePos.y, basePos.z - 1);

			/* いい感じに絡んでくる */
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"y", basePos.y + 8f,
				"islocal", true,
				"time", 0.7f,
				"looptype", iTween.LoopType.pingPong,
				"easetype", iTween.EaseType.linear
			));
			
			iTween.ScaleTo(this.gameObject, iTween.Hash(
				"x", beforeScale.x + 0.25f,
				"y", beforeScale.y + 0.25f,
				"islocal", true,
				"looptype", iTween.LoopType.pingPong,
				"time", 0.7f,
				"easetype", iTween.EaseType.linear
			));
			
			yield return null;
		}

		public IEnumerator StartGatheringBy(GameObject go, Action<GameObject, DroppedObjectStructure> callback){
			float time = UnityEngine.Random.Range(0.2f, 0.4f);
			Vector3 targetPos = go.transform.position;
			iTween.MoveTo(this.gameObject, iTween.Hash(
				"x", targetPos.x,
				"y", targetPos.y,
				"time", time,
				"easetype", iTween.EaseType.easeInQuad
			));

			// The move targets the collector's world x and y. The wait adds 0.05 s to the 0.2 to
			// 0.4 s move, so the tween is done before the callback runs and the object is hidden.
			yield return new WaitForSeconds(time + 0.05f);

			if (callback != null) {
				callback (go, this.Structure);
			}
			this.gameObject.SetActive (false);
			yield return null;
		}
	}
}
