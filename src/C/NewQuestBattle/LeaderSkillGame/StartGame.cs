/*
 * Opens the leader-skill minigame from battle. UpdateView creates the target and enemy under the
 * game field, hides them, resets the header gauge and saves the current battle music before it
 * changes. StartAnimation then plays a transition, hides the battle objects and switches to the
 * ArenaBattle music. It also shows the background and view area, shows the stage-one title, grows
 * the target spot and sets turnAction.IsOnEnd. The later stages animate and measure the target and
 * enemy created here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.LeaderSkillGame
{
	public class StartGame : Stages
	{
		public StartGame ()
		{
		}

		public override void StageStart ()
		{
			Logger.Log ("show LeaderSkillGame!!");
			StageInit ();
			UpdateView ();
			StartCoroutine (StartAnimation ());			
		}

		public void UpdateView() {

			GameMain.go_Target = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Target"));
			GameMain.go_Target.transform.parent = GameMain.go_GameField.transform;
			GameMain.go_Target.transform.localPosition = stageObjects.TargetPosition;
			// The target starts at local scale 420; Stage1 scales it to StageObjects.TargetScale.
			GameMain.go_Target.transform.localScale = new Vector3(420, 420, 1);
			GameMain.go_Target.SetActive(false);

			Models.CardTypeStructure cardType = GameMain.unitStatus.ucard.Card.Type;
			// The sprite is picked from the card type of GameMain.unitStatus's card.
			GameMain.go_Target.GetComponent<UISprite>().spriteName = leaderSkillGameModel.GetTargetSpriteName(cardType);

			GameMain.go_Enemy = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Enemy"));
			GameMain.go_Enemy.transform.parent = GameMain.go_GameField.transform;
			GameMain.go_Enemy.transform.localPosition = stageObjects.EnemyPosition;
			GameMain.go_Enemy.transform.localScale = stageObjects.EnemyScale;
			GameMain.go_Enemy.SetActive(false);

			GameObject header = GameMain.go_Header;

			// The header starts at y 90; Stage1.showHeader slides it down to y 0.
			header.transform.localPosition = new Vector3(0, 90, -120);
			
			header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar> ().valueCurrent = 0;
			
			UIFillProgressBar gaugeObject = header.transform.FindChild ("Gauge").gameObject.GetComponent<UIFillProgressBar> ();
			UILabel numLabel = header.transform.FindChild ("Gauge/Num").gameObject.GetComponent <UILabel>();
			
			gaugeObject.valueCurrent = 0;
			// The label stays blank until a stage writes a percentage; Stage2.InitGauge sets it to
			// "0".
			numLabel.text = string.Empty;
			
			GameMain.go_Overlay.SetActive (false);

			// Read before StartAnimation switches to ArenaBattle, because Result restarts this
			// track when the game ends.
			GameMain.battleBGM = SoundManager.Instance.GetCurrentBGM();

		}

		public IEnumerator StartAnimation() {

			GameObject transition = createTransition ();
			
			SoundManager.Instance.PlaySE("SE017");
			
			// Timeline: 0.4 s in, the battle objects are hidden, and 0.2 s later the transition is
			// destroyed. Then 0.7 + 0.2 + 0.3 s pass before the title is removed, about 1.8 s in
			// total.
			yield return new WaitForSeconds(0.4f);
			
			GameMain.ToggleBattleGo(false);
			
			StartCoroutine(SoundManager.Instance.ChangeBGM("ArenaBattle"));
			
			GameMain.go_GameBackground.SetActive(true);
			
			yield return new WaitForSeconds(0.2f);
			
			GameObject.Destroy(transition);
			
			GameMain.go_ViewArea.SetActive(true);
			// The view background starts transparent and fades to 1 over 0.3 s once the title has
			// been shown for 0.7 s.
			GameMain.go_ViewBackground.GetComponent<UIPanel>().alpha = 0f;
			
			GameObject text = createTextStage1();
			
			yield return new WaitForSeconds(0.7f);
			
			TweenAlpha.Begin(GameMain.go_ViewBackground, 0.3f, 1f);
			yield return new WaitForSeconds(0.2f);
			
			showTargetSpot();
			
			yield return new WaitForSeconds(0.3f);
			
			GameObject.Destroy(text);
			
			StageEnd ();

		}

		GameObject createTransition () {
			
			GameObject newTransition = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Transition"));
			newTransition.transform.parent = GameMain.go_LeaderSkillGame.transform;
			newTransition.transform.localPosition = new Vector3(0, 0, 0);
			newTransition.transform.localScale = new Vector3(240, 240, 1);
			return newTransition;
			
		}

		GameObject createTextStage1 () {
			
			GameObject newTextStage1 = (GameObject)GameObject.Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TextStage1"));
			newTextStage1.transform.parent = GameMain.go_ViewArea.transform;
			newTextStage1.transform.localPosition = new Vector3(0, 0, -100);
			newTextStage1.transform.localScale = new Vector3(2, 2, 1);
			
			return newTextStage1;
			
		}

		void showTargetSpot() {
			
			GameMain.go_TargetSpot.transform.localScale = new Vector3(1, 1, 1);
			GameMain.go_TargetSpot.SetActive (true);
			
			// The spot grows from local scale 1 to 150 on x and y over 0.6 s; Stage1.StageEnd
			// hides it again.
			iTween.ScaleTo(GameMain.go_TargetSpot, iTween.Hash("x", 150, "y", 150, "islocal", true, "time", 0.6f));
			
		}
			
		public override void StageEnd () {
			GameMain.turnAction.IsOnEnd = true;
		}

	}
}
