/*
 * Runs the second minigame stage, in which the target is animated against the enemy. It resets the
 * gauge and shows the stage title behind a dimmed overlay. It then shows the headline with the
 * model's max score, subscribes one of four randomly chosen AnimationManager animations and fades
 * the target and enemy in. UpdatePercentage mirrors AreaCalculating on the gauge while
 * ActiveAnimation is true. A press stops the animation, and ShowResult shows the final percentage,
 * writes it to GameMain.gameScore for Result, and sets turnAction.IsOnEnd.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.LeaderSkillGame
{
	public class Stage2 : Stages
	{
		/// <summary>
		/// Set only when BackEffectActive is on; ShowResult destroys it if present.
		/// </summary>
		GameObject go_effects;

		public Stage2 ()
		{
		}
		
		public event AnimationHandler handler;

		public override void StageStart ()
		{
			Logger.Log ("show Stage2!!");
			StageInit ();
			StartCoroutine (StartAnimation ());					
		}

		public IEnumerator StartAnimation() {

			GameMain.go_Overlay.SetActive (true);
			InitGauge ();

			// The target fades out over 0.7 s while the overlay fades from 0 to 0.8 and the title
			// is shown. The target fades back in after SetAnimationType has chosen a path.
			TweenAlpha.Begin (GameMain.go_Target, 0.7f, 0);
			
			TweenAlpha.Begin (GameMain.go_Overlay, 0.3f, 0.8f).from = 0;
			GameObject text = createTextStage2 ();
						
			yield return new WaitForSeconds(1f);
			
			TweenAlpha.Begin(GameMain.go_Overlay, 0.3f, 0);
			
			if(Models.EnviromentOption.GetInstance().BackEffectActive) {
				
				go_effects = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/EffectsStage2"));

				go_effects.transform.parent = GameMain.go_ViewArea.transform;
				go_effects.transform.localPosition = new Vector3(0, 0, 0);
				go_effects.transform.localScale = new Vector3(1, 1, 1);
			
			}
	
			yield return new WaitForSeconds(0.4f);
	
			GameObject headline = GameMain.go_Header.transform.FindChild ("Headline").gameObject;
			
			GameObject maxScore = GameMain.go_Header.transform.FindChild ("MaxScoreText").gameObject;
			string maxScoreStr = leaderSkillGameModel.GetMaxScore().ToString();
			
			headline.GetComponent<UISprite>().spriteName = "Magiabreak_text2";
			// The label shows the literal prefix followed by the score inside an NGUI [ffff99]
			// colour tag.
			maxScore.GetComponent<UILabel>().text = "今回の最大魔力 [ffff99]" + maxScoreStr;
			
			headline.SetActive(true);
			maxScore.SetActive (true);
			
			SetAnimationType ();

			GameMain.go_Enemy.SetActive (true);
			

			TweenAlpha.Begin(GameMain.go_Target, 0.7f, 1);
			TweenAlpha.Begin(GameMain.go_Enemy, 0.7f, 1).from = 0;

			yield return new WaitForSeconds(1f);

			GameObject.Destroy(text);

			StartCoroutine (UpdatePercentage());
			
			SetButtonEvents ();
	
			yield return null;
			
		}

		public void InitGauge() {

			UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar> ();
			UILabel numLabel = GameMain.go_Header.transform.FindChild ("Gauge/Num").gameObject.GetComponent <UILabel>();

			gaugeObject.valueCurrent = 0; 
			numLabel.text = "0"; 

		}

		GameObject createTextStage2 () {
			
			GameObject newTextStage2 = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TextStage2"));
			newTextStage2.transform.parent = GameMain.go_ViewArea.transform;
			newTextStage2.transform.localPosition = new Vector3(0, 0, -100);
			newTextStage2.transform.localScale = new Vector3(2, 2, 1);
			
			return newTextStage2;
			
		}
		
		public void SetAnimationType() {

			animationManager.ActiveAnimation = true;

			// The float overload of Random.Range returns 1 to 100 inclusive, split into four
			// quarters. For example, 60 fails the first two tests and subscribes CircleAnimation;
			// any value above 75 takes the last branch.
			float rnd = UnityEngine.Random.Range (1f, 100f);

			if(rnd <= 25) {

				this.handler += animationManager.EightAnimation;
				
			} else if(rnd <= 50) {
				
				this.handler += animationManager.SphereAnimation;

			} else if(rnd <= 75) {
				
				this.handler += animationManager.CircleAnimation;

			} else if(rnd <= 100) {

				this.handler += animationManager.LineAnimation;

			}

			// Invokes the handler with this stage and runs the enumerator it returns as a
			// coroutine.
			StartCoroutine(handler(this));

		}

		public void SetButtonEvents() {

			GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = true;
			UIButtonMessage btn = GameMain.go_BoxCollider.GetComponent<UIButtonMessage>();
			if(btn != null) {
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

				// Recomputes AreaCalculating on every third frame rather than on every frame.
				if(count % 3 == 0) {
					int percentage = leaderSkillGameModel.AreaCalculating(GameMain.go_Target, GameMain.go_Enemy); 
					gaugeObject.valueCurrent = percentage;
					numLabel.text = percentage.ToString(); 
				}

				count++;

				yield return null;
			}

			yield return null;

		}

		IEnumerator onPressTarget() {
			
			// The collider is disabled and ActiveAnimation cleared before anything else. This
			// blocks a second press and ends the UpdatePercentage loop before ShowResult writes
			// the final value.
			GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = false;
			
			animationManager.ActiveAnimation = false;

			SoundManager.Instance.PlaySE("SE015");
		
			yield return new WaitForSeconds(0.2f);
			
			StartCoroutine (ShowResult ());
			
		}

		public IEnumerator ShowResult() {
			
			GameMain.go_Overlay.SetActive (true);			
			TweenAlpha.Begin(GameMain.go_Overlay, 0.3f, 0.8f).from = 0;

			// Recomputed from the current target and enemy, so the gauge, the label and gameScore
			// all show the same value.
			int percentage = leaderSkillGameModel.AreaCalculating(GameMain.go_Target, GameMain.go_Enemy); 

			GameObject num = GameMain.go_Header.transform.FindChild ("Gauge/Num").gameObject;
			UILabel numLabel = num.GetComponent <UILabel>();
			numLabel.text = percentage.ToString();

			UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar>();
			gaugeObject.valueCurrent = percentage;

			if(go_effects != null) {
				GameObject.Destroy(go_effects);
			}
			
			GameMain.go_Header.transform.FindChild ("Headline").gameObject.SetActive (false);
			GameMain.go_Header.transform.FindChild ("MaxScoreText").gameObject.SetActive (false);		
			
			yield return StartCoroutine (NewQuestBattleMain.Instance.ShowLeaderSkillGameScoreText(percentage));
			
			// Written only after the score-text coroutine finishes; Result passes it to
			// ShowLeaderSkillCutin.
			GameMain.gameScore = percentage;
			
			StageEnd();
			
			yield return null;

		}

		public override void StageEnd ()
		{

			GameMain.turnAction.IsOnEnd = true;
		
		}
	 }
}
