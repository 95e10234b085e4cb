/*
 * Runs the first minigame stage, in which the player stops a scaling target. It may fade in a
 * background effect, grows the target and slides the header in. It then starts the
 * AnimationManager scale animation and a gauge coroutine, both tied to ActiveAnimation. A press on
 * the shared box collider runs onPressTarget, which clears ActiveAnimation and stores the final
 * ScaleCalculating percentage as the model's maxScore. After a 0.8 s overlay, StageEnd hides the
 * spot and headline, destroys the effect and unsubscribes the handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.LeaderSkillGame
{
	public class Stage1 : Stages
	{
		/// <summary>
		/// Created only when BackEffectActive is on and null otherwise, which StageEnd checks.
		/// </summary>
		GameObject go_effects;

		public Stage1 ()
		{
		}
		
		public event AnimationHandler handler;

		public override void StageStart ()
		{
			Logger.Log ("show Stage1!!");
			StageInit ();
			StartCoroutine (StartAnimation ());					
		}

		public IEnumerator StartAnimation() {

			if(Models.EnviromentOption.GetInstance().BackEffectActive) {

				go_effects = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/EffectsStage1"));
				go_effects.transform.parent = GameMain.go_ViewArea.transform;
				go_effects.transform.localPosition = new Vector3(0, 0, 0);
				go_effects.transform.localScale = new Vector3(1, 1, 1);

				// Alpha is zeroed while the panel is inactive, so after reactivation the 0.5 s
				// TweenAlpha starts from fully transparent.
				go_effects.SetActive (false);
				go_effects.GetComponent<UIPanel>().alpha = 0;
				go_effects.SetActive (true);

				TweenAlpha.Begin(go_effects, 0.5f, 1);

			}
			
			showTarget ();
			
			yield return new WaitForSeconds(1f);
			
			showHeader ();
			
			animationManager.ActiveAnimation = true;
			
			// Subscribed here and removed again in StageEnd. StartCoroutine runs the enumerator
			// the handler returns for this stage.
			this.handler += animationManager.Stage1ScaleAnimation;
			StartCoroutine(handler(this));
			
			StartCoroutine (UpdatePercentage());
			
			SetButtonEvents ();

			yield return null;
			
		}

		void showTarget() {

			GameMain.go_Target.SetActive (true);
			iTween.ScaleTo(GameMain.go_Target, iTween.Hash("x", stageObjects.TargetScale.x, "y", stageObjects.TargetScale.y, "islocal", true, "time", 1.4f));

		}

		void showHeader() {

			GameMain.go_Header.transform.FindChild ("Headline").gameObject.SetActive (true);
			// StartGame.UpdateView leaves the header at local y 90; this slides it to y 0 over 0.5
			// s.
			iTween.MoveTo (GameMain.go_Header, iTween.Hash ("y", 0, "islocal", true, "time", 0.5f));

		}

		public void SetButtonEvents() {
			GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = true;
			UIButtonMessage btn = GameMain.go_BoxCollider.GetComponent<UIButtonMessage>();
			if(btn != null) {
				// Any UIButtonMessage already on the collider is removed before SetButtonEvent
				// routes OnPress to this object's onPressTarget.
				GameObject.Destroy(btn);
			}
			SetButtonEvent(GameMain.go_BoxCollider, "OnPress", gameObject, "onPressTarget");
		}

		public IEnumerator UpdatePercentage() {

			UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar> ();
			GameObject num = GameMain.go_Header.transform.FindChild ("Gauge/Num").gameObject;
			UILabel numLabel = num.GetComponent <UILabel>();
			
			int count = 0;
			
			while (animationManager.ActiveAnimation) {
				
				// Refreshes on frames 0, 3, 6 and so on, so the gauge updates every third frame
				// until onPressTarget clears ActiveAnimation.
				if(count % 3 == 0) {
					int percentage = leaderSkillGameModel.ScaleCalculating(GameMain.go_Target); 
					gaugeObject.valueCurrent = percentage;
					numLabel.text = percentage.ToString(); 
				}
				
				count++;
				
				yield return null;
			}
			
			yield return null;
			
		}

		IEnumerator onPressTarget() {
			
			// The collider is disabled first, so further presses cannot rerun this method during
			// the 0.8 s overlay.
			GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = false;
			
			animationManager.ActiveAnimation = false;

			int percentage = leaderSkillGameModel.ScaleCalculating(GameMain.go_Target); 
			leaderSkillGameModel.maxScore = percentage;

			GameObject num = GameMain.go_Header.transform.FindChild ("Gauge/Num").gameObject;
			UILabel numLabel = num.GetComponent <UILabel>();
			numLabel.text = percentage.ToString();
			
			UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar>();
			gaugeObject.valueCurrent = percentage;
			
			SoundManager.Instance.PlaySE("SE013");
			
			GameObject targetOverlay = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TargetOverlay"));
			targetOverlay.transform.parent = GameMain.go_GameField.transform;
			targetOverlay.transform.localPosition = new Vector3(0, 0, 0);
			targetOverlay.transform.localScale = new Vector3(1, 1, 1);
			targetOverlay.SetActive(true);
			
			yield return new WaitForSeconds(0.8f);
			
			GameObject.Destroy(targetOverlay);
		
			StageEnd();

		}

		public override void StageEnd ()
		{

			GameMain.go_TargetSpot.SetActive (false);
			GameMain.go_Header.transform.FindChild ("Headline").gameObject.SetActive (false);

			if(go_effects != null) {
				GameObject.Destroy(go_effects);
			}

			this.handler -= animationManager.Stage1ScaleAnimation;
			GameMain.turnAction.IsOnEnd = true;
			
		}
	}
}
