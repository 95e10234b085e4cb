/*
 * Plays the transition shown between battles: the player's living units move out, the panel is
 * reset and filled from the current battle, an overlay fades in while the title and bottom parts
 * slide into place, then a white flash hides the panel and the units return. Init must run before
 * Appear, because it resolves the controller, the battle and the optional NextBattleBox whose
 * speed scales most delays. Appear starts StartAnimation, which in turn starts EndNextBattle. When
 * the battle's IsLastEnemy is set, a longer wait, a boss alert and a boss BGM are added.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;

namespace C.NewQuestBattle.ViewModel {
	/*
	 * 次の戦闘を表示するクラス. 
	 * 
	 * NextBattle > Image のアニメーションを持つ.
	 */
	public class NextBattle : drataLorBehaviour {
		public NewQuestBattleMain Quest;
		public QuestBattle battle;
		public QuestBattleResourceManager resourceManager;

		/* Objects */
		public GameObject go_Controller;
		public GameObject go_UnitZone;
		public GameObject go_PanelRoot;
		public GameObject go_Overlay;
		public GameObject go_QuestTitle;
		public GameObject go_BottomParts;
		public GameObject go_StageGauge;
		public GameObject go_WhiteFlash;
		public GameObject go_WarningBoss;
		public GameObject go_RedAlert;

		public GameObject go_Label_MaxEnemyCount;
		public GameObject go_Label_CurrentEnemyCount;
		public GameObject go_Label_AreaTitle;
		public GameObject go_Label_QuestTitle;

		/* バトル */
		private NextBattleBox BattleSpace;

		// バトルが終了するとtrueになる
		public bool IsEndNextBattle = false;

		// Speed
		private float PlaySpeed = 1f;

		public IEnumerator Appear() {
			Logger.Log("Show NextBattle");

			/* 一旦オートボタンを移動させる */
			Transform autoButtonTransform = Quest.go_HeaderArea.transform.FindChild("ButtonAuto");
			// Pushes the auto button back to z -700 while the transition plays. EndNextBattle sets
			// z back to 0 and keeps x and y.
			autoButtonTransform.localPosition = new Vector3(autoButtonTransform.localPosition.x, 
															autoButtonTransform.localPosition.y,
															-700);

			MoveOutUnits();

			// Unlike the later waits, this 0.3 second wait is not divided by PlaySpeed.
			yield return new WaitForSeconds(0.3f);

			UpdateView();

			// BattleSpace is null when PanelRoot has no NextBattleBox child. The box setup is then
			// skipped, but the animation still runs.
			if (this.BattleSpace != null) {
				this.BattleSpace.init(this.battle, false);
				this.BattleSpace.viewUpdate();
			}

			yield return StartCoroutine(StartAnimation());
		}

		public void Init() {
			this.Quest = go_Controller.GetComponent<NewQuestBattleMain>();
			this.battle = Quest.battle;
			resourceManager = QuestBattleResourceManager.GetInstance();

			Transform boxTransform = go_PanelRoot.transform.FindChild("NextBattleBox");
			BattleSpace = boxTransform != null ? boxTransform.GetComponent<NextBattleBox>() : null;
			if (BattleSpace != null) {
				// Example: a box speed of 2 gives 1.7, so a 0.2 second fade takes about 0.118
				// seconds. Without a box, PlaySpeed stays 1.
				PlaySpeed = BattleSpace.PlaySpeed * 0.85f;
			}
		}

		public void MoveOutUnits() {
			// Dead and jumping units are skipped here and in MoveInUnits alike, so the same set of
			// units leaves and returns.
			for (var i=0; i < battle.OwnUnitStatuses.Count; i++) {
				UnitStatus Status = battle.OwnUnitStatuses[i];

				if (Status.IsDead) continue;

				if (Status.IsJumping()) continue;

				Quest.GetUnitObject(Status).NextBattle();
			}
		}

		public void MoveInUnits() {
			for (var i=0; i < battle.OwnUnitStatuses.Count; i++) {
				UnitStatus Status = battle.OwnUnitStatuses[i];

				if (Status.IsDead) continue;

				if (Status.IsJumping()) continue;

				UnitObject Unit = Quest.GetUnitObject(Status);
				// Each unit's position is reset under UnitZone before Appear plays.
				Unit.InitPosition(go_UnitZone.transform);

				Unit.Appear();
			}
		}

		public void UpdateView() {
			go_Overlay.SetActive(false);
			go_WhiteFlash.SetActive(false);

			// Both alphas start at 0 so that StartAnimation's TweenAlpha fades them in from
			// transparent.
			go_Overlay.GetComponent<UIPanel>().alpha = 0;
			go_WhiteFlash.GetComponent<UIPanel>().alpha = 0;

			// These are the start points that VerticalPartsAnimation tweens from: the title moves
			// from y 341 to 221, and the bottom parts move from -120 to 0.
			go_QuestTitle.transform.localPosition = new Vector3(0, 341, 0);
			go_BottomParts.transform.localPosition = new Vector3(0, -120, 0);

			go_PanelRoot.SetActive(true);
			this.gameObject.SetActive(true);
		}

		public IEnumerator StartAnimation() {
			/* このスクリプト上からこのメソッドを呼ぶようにして下さいませ; */
			go_Overlay.SetActive(true);
			TweenAlpha.Begin(go_Overlay, 0.2f / PlaySpeed, 1);

			// ImageAnimation runs alongside this coroutine and is not awaited.
			StartCoroutine(ImageAnimation());

			VerticalPartsAnimation();
			
			yield return new WaitForSeconds(0.4f / PlaySpeed);

			// At PlaySpeed 1, a normal battle reaches EndNextBattle after 0.4 + 2.0 + 0.25 + 0.1 =
			// 2.75 seconds, and a boss battle after 5.25 seconds.
			float waitTime = 2.0f;
			if (battle.IsLastEnemy) {
				waitTime = 4.5f; // bossの時
			}

			yield return new WaitForSeconds(waitTime / PlaySpeed);

			go_WhiteFlash.SetActive(true);
			TweenAlpha.Begin(go_WhiteFlash, 0.2f / PlaySpeed, 1);

			yield return new WaitForSeconds(0.25f / PlaySpeed);

			// The panel is hidden while the flash is opaque, and then the flash fades out.
			go_PanelRoot.SetActive(false);
			go_Overlay.SetActive(false);
			go_WarningBoss.SetActive(false);
			go_RedAlert.SetActive(false);

			TweenAlpha.Begin(go_WhiteFlash, 0.1f / PlaySpeed, 0);

			yield return new WaitForSeconds(0.1f / PlaySpeed);

			/* BGMの音量を戻す */
            SoundManager.Instance.TweenBGMVolume(Models.EnviromentOption.GetInstance().BGMVolume);

			// Not awaited. EndNextBattle runs up to its yield within this call and deactivates
			// this object.
			StartCoroutine(EndNextBattle());
		}

		public IEnumerator EndNextBattle() {
			MoveInUnits();

			if (battle.IsLastEnemy) {
				/* 最終戦ではBGMが変わる */
				if (string.IsNullOrEmpty(battle.currentStage.SpecialBGMName)) {
					// Started on Quest because this object is deactivated at the end of this
					// method, which would stop coroutines running on it.
					Quest.StartCoroutine(SoundManager.Instance.FadeInBGM("BossBattle"));
				} else {
					Quest.StartCoroutine(SoundManager.Instance.FadeInBGM(battle.currentStage.SpecialBGMName));
				}

				/* Boss文字を表示する */
                this.Quest.go_ButtonArea.transform.FindChild("EnemyGauge/ButtonGauge/BossLabel").gameObject.SetActive(true);
			}

			/* オートボタンを元に戻す */
			Transform autoButtonTransform = Quest.go_HeaderArea.transform.FindChild("ButtonAuto");
			autoButtonTransform.localPosition = new Vector3(autoButtonTransform.localPosition.x, 
															autoButtonTransform.localPosition.y, 
															0);

			this.gameObject.SetActive(false);
			yield return null;
		}

		public IEnumerator ImageAnimation() {
			if (battle.IsLastEnemy) {
				/* 最終戦のときは画像アニメーションがある */
				yield return new WaitForSeconds(2.0f / PlaySpeed);
				ShowBossAlert();
			}

			yield return null;
		}

		public void ShowBossAlert() {
			Logger.Log("ShowBossAlert!!");
			// The BGM volume is restored in StartAnimation after the flash.
			StartCoroutine(SoundManager.Instance.FadeOutBGM());
			SoundManager.Instance.PlaySE("Jingle002");
			go_WarningBoss.SetActive(true);
			go_RedAlert.SetActive(true);
		}

		public void VerticalPartsAnimation() {
			/* クエスト名とパーティーオブジェクトと敵パネルランプがドンっとくる */
			iTween.MoveTo(go_QuestTitle, iTween.Hash("y", 221, "islocal", true, "time", 0.6f / PlaySpeed, "easetype", iTween.EaseType.easeOutQuad));
			iTween.MoveTo(go_BottomParts, iTween.Hash("y", 0, "islocal", true, "time", 0.6f / PlaySpeed, "easetype", iTween.EaseType.easeOutQuad));
		}

		public void GaugeAnimation() {
			go_StageGauge.GetComponent<UIFillProgressBar>().valueMax = battle.currentStage.EnemyCount - 1;
			// The 1.0f keeps the division in floating point. Example: with EnemyCount 5 and index
			// 2, the gauge gets 2/4 = 0.5 against a maximum of 4.
			go_StageGauge.SendMessage("SetValueF", battle.currentEnemyIndex / (battle.currentStage.EnemyCount - 1.0f));
		}
	}
}
