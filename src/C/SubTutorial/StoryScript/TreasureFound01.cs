/*
 * Walks through picking up a reward and then moving on, pausing twice until the player taps a
 * shown arrow. Each wait loop polls once per frame until its arrow is destroyed or deactivated.
 * touchReward (also reachable through NextStep) does this for arrow1, and goNextSpot does it for
 * arrow2. During the waits, OnOffCollisionBoxs(false) turns off the message window, the no-action
 * overlay and the spot mask. After teardown, goSpotMove uses values read from shared storage to
 * move a unit on the parent controller's map or, failing that, to refresh its view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class TreasureFound01 : SubTutorialStoryBase
	{
		public QuestIndexController ParentController;
		public GameObject arrow1;
		public GameObject arrow2;
		
		public override void StoryInit ()
		{
			NoSkipBtn = true;
			// Requires a child named SceneController, carrying a QuestIndexController, under the
			// parent of UIRoot; goSpotMove depends on this reference.
			ParentController = UIRoot.transform.parent.transform.FindChild ("SceneController").GetComponent<QuestIndexController> ();
		}
		
		public override IEnumerator StartAnimation ()
		{
			VoiceIds = new List<string> () { "5358", "5359", "5360", "5361", "5362" };
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("5358");
			
			yield return MMiniRine (" \n\u3000\u3000\u3000\u3000\u3000\u3000\u3000！\n ");
			yield return MiniRineScript.CloseFukidashi ();
			yield return MiniRineScript.MoveRine (new Vector3 (0, -64, 0));
			
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-4, 126, 0));
			
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("5359");
			
			yield return MMiniRine ("宝箱なのだ！");
			
			// The string matches touchReward below; keep the two in step if either is renamed.
			arrow1 = ShowArrow (new Vector3 (64, 118, -100), new Vector3 (0, 0, 90), 1, new Vector3 (0, 0, 0), new Vector3 (0, 0, 0), "touchReward", "OnClick");
			
			
			SoundManager.Instance.PlayStoryVoice ("5360");
			
			yield return MMiniRine ("魔王さま\n早く[ff2424]タップ[000000]して拾いに行かないとダメなのだ！");
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return MiniRineScript.CloseFukidashi ();
			OnOffCollisionBoxs (false);
			// Polls each frame; the loop also ends if the arrow object has been destroyed.
			while (arrow1 != null && arrow1.activeSelf) {
				yield return null;
			}
			
			
			yield return MoveSpot (new Vector3 (100, 100, 20), new Vector3 (-15, 125, 0));
			OnOffCollisionBoxs (true);
			yield return MiniRineScript.OpenFukidashi ();
			SoundManager.Instance.PlayStoryVoice ("5361");
			
			yield return MMiniRine ("やったのだ！");
			SoundManager.Instance.PlayStoryVoice ("5362");
			yield return MMiniRine ("さあ、魔王さま、砂の村に進むのだ！");
			
			yield return MiniRineScript.CloseFukidashi ();
			OnOffCollisionBoxs (false);
			
			arrow2 = ShowArrow (new Vector3 (64, 118, -100), new Vector3 (0, 0, 90), 1, new Vector3 (2, 0, -10), new Vector3 (10, 8, 0), "goNextSpot", "OnClick");			
			while (arrow2 != null && arrow2.activeSelf) {
				yield return null;
			}
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
			goSpotMove ();
		}
		
		
		private void touchReward ()
		{
			arrow1.SetActive (false);
		}
		
		private void goNextSpot ()
		{
			SoundManager.Instance.PlaySE ("SE010");
			arrow2.SetActive (false);
		}
		
		private void goSpotMove ()
		{
		   
			// A missing value, or one of another type under the as cast, gives null here and sends
			// control to the refresh branch.
			var spot = Utility.G.Instance.Storage.Pop ("SubTutorialSpot") as Models.SpotStructure;
			var worldstatus = Utility.G.Instance.Storage.Pop ("SubTutorialWorld") as Models.WorldStatusStructure;
			
			if (spot == null || worldstatus == null) {
				ParentController.InitWorldStatus ();
				ParentController.UpdateView ();
				return;
			}
			
			GameObject unitTarget = null;
			var startArea = spot.StartArea;
			var endArea = spot.EndArea;
			
			// The end area is tried first, and the start area only when the end area is already
			// opened. Neither is tried when both are opened, which leads to the refresh branch.
			if (!worldstatus.IsOpenedArea (endArea)) {
				unitTarget = ParentController.GetMapBaseGo (endArea);
			} else if (!worldstatus.IsOpenedArea (startArea)) {
				unitTarget = ParentController.GetMapBaseGo (startArea);
			}
			
			if (unitTarget != null) {
				var unitMoveEnd = unitTarget.transform.localPosition;
				// The unit stops 40 units above the target; for example, a target at y 100 gives y
				// 140.
				unitMoveEnd.y += 40;
				ParentController.MoveUnit (unitMoveEnd, "unitMoveEndBase", unitTarget);
			} else {
				ParentController.InitWorldStatus ();
				ParentController.UpdateView ();
			}
		}
		
		public void OnOffCollisionBoxs (bool vis)
		{
			Transform MessageWindowTransform = UIParts.transform.FindChild ("MiniRineMessageWindow(Clone)");
			if (MessageWindowTransform != null) {
				MessageWindowTransform.gameObject.SetActive (vis);
			}
			ToggleNoActionOverray (vis);
			SpotMask.SetActive (vis);
		}
		
		public void NextStep ()
		{
			touchReward ();
		}
	}
}
