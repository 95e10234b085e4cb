/*
 * Drives one battle unit's on-screen motion as Unity coroutines: entering, dying, escaping,
 * reviving, being hit, attacking, countering and casting effects. It uses iTween and
 * TweenAlpha/TweenColor, and it swaps the unit's UISpriteAnimation through the SetXxxMotion
 * methods. Every timing, frame rate and distance comes from the shared moveSetting. The unit's
 * home spot comes from its deck slot, its side and the deck size, combined through PositionX/Y/Z
 * into TruePosition; the movement code uses that spot both as the place to enter and as the place
 * to return to. AttackAnimation reports its progress by writing "start", "attack", empty and "end"
 * into unitObject.AttackingState. It also hands control to BlockingBeforeAction through the
 * IsBlockingCallback flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;
using Models;

namespace C.NewQuestBattle.Util {

	public class UnitMoveManager {
		/// <summary>
		/// Three-state cache for the Evoked check. Undefined means the unit structure has not been
		/// queried yet.
		/// </summary>
		private enum EvokedStatus {
			Undefined,
			Evoked,
			NotEvoked,
		}

		//計算定数
		public float InitialPositionX = 65f;
		public float DefaultUnitHeight = 50f;//1体積でのユニット高さ
		public float RightPositionInitX = 240f;
		public float LeftPositionInitX = -240f;
		//変数
		public Models.CardMoveSettingStructure moveSetting;
		UnitObject unitObject = null;
		/// <summary>
		/// Chooses which child image hierarchy UseHierarchyName targets: "ChangeUnitImage" when
		/// true, "UnitImage" otherwise.
		/// </summary>
		public bool changeMode = false;		// クエストバトル - 生贄として変!!
		/// <summary>
		/// "single" plays one attack animation across the whole hit sequence; other values restart
		/// the motion on each outer loop. AttackAnimation loads it from moveSetting when a skill is
		/// used and sets it back to "normal" after a single run.
		/// </summary>
		public string SkillAttackMotion;	// 攻撃モーション
		/// <summary>
		/// Handshake flag. AttackAnimation raises it while the unit is held by
		/// IsBlockingBeforeStop, and BlockingBeforeAction consumes it and lowers it again.
		/// </summary>
		public bool IsBlockingCallback = false;
		/// <summary>
		/// Fixed x and y that PositionX and PositionY return for a treasure box enemy in place of
		/// the slot layout. The z value still comes from the slot.
		/// </summary>
		public Vector3 treasureBoxEnemyPosition;

		/// <summary>
		/// Starts as Undefined (0), so Evoked does its lookup on first read. The result is never
		/// refreshed afterwards, so a state gained or lost later does not change the computed
		/// position.
		/// </summary>
		EvokedStatus _evokedStatus = 0;

		// 生贄と変のHierarchyの名前を判別する
		string UseHierarchyName(string addName) {
			string baseName = "UnitImage";
			if (changeMode == true) {
				// 生贄として変
				baseName = "ChangeUnitImage";
			}

			// Example: with changeMode true and "/dot" this yields "ChangeUnitImage/dot", which is
			// used as a child path for FindChild.
			return baseName + addName;
		}

		/// <summary>
		/// Queries HaveState&lt;Evoked&gt; only on the first read and caches the answer in
		/// _evokedStatus.
		/// </summary>
		EvokedStatus Evoked {
			get {
				if (_evokedStatus == EvokedStatus.Undefined) {
					_evokedStatus = unitObject.Structure.HaveState<Model.Evoked>()
						? EvokedStatus.Evoked : EvokedStatus.NotEvoked;
				}

				return _evokedStatus;
			}
		}

		bool IsEvoked {
			get {
				return Evoked == EvokedStatus.Evoked;
			}
		}

		//-----------------------
		//Constructor
		//-----------------------

		public UnitMoveManager(UnitObject uo, Models.CardMoveSettingStructure moveSetting) {
			this.unitObject = uo;
			this.moveSetting = moveSetting;
		}

		/// <summary>
		/// 行動前の動きの終了を待つ
		/// </summary>
		public IEnumerator BlockingBeforeAction(Action callback = null) {
			// Polls once per frame until AttackAnimation raises the flag. Then it runs the
			// callback and clears the flag so the next attack can signal again. If no attack ever
			// raises the flag, this coroutine keeps waiting.
			while(IsBlockingCallback == false) {
				yield return null;
			}

			if (callback != null) {
				callback();
			}

			IsBlockingCallback = false;

			yield return null;
		}

		/// <summary>
		/// 登場アニメーション
		/// </summary>
		public IEnumerator AppearAnimation(Action callback = null) {
			// A "move" unit walks from wherever its object currently is to TruePosition over 1.2
			// s, using the move motion and then the wait motion. Any other type snaps to
			// TruePosition and fades in from transparent, unless the unit is dead or holds
			// Evocation. In both branches the callback fires after 1.2 s.
			if(moveSetting.AttackMoveType == "move") {
				SetMoveMotion();
				Vector3 pos = TruePosition;
				iTween.MoveTo(this.unitObject.gameObject, iTween.Hash(
					"x", pos.x,
					"y", pos.y,
					"islocal", true,
					"time", 1.2f, "easetype", iTween.EaseType.easeOutQuad
				));
				yield return new WaitForSeconds(1.2f);
				SetWaitMotion();
			} else{
				unitObject.gameObject.transform.localPosition = TruePosition;
				if(!unitObject.Structure.IsDead && !unitObject.Structure.HaveState<C.NewQuestBattle.Model.Evocation>()) {
					TweenAlpha.Begin(this.unitObject.gameObject, 1.2f, 1.0f).from = 0.0f;
				}
				yield return new WaitForSeconds(1.2f);
			}

			// コールバックを呼ぶ
			if (callback != null) {
				callback();
			}

			yield return null;
		}

		/// <summary>
		/// 死んだ時のアニメーション
		/// </summary>
		public IEnumerator DeadAnimation(Action callback = null) {
            // Fades to alpha 0 over 0.6 s only while the unit is not flagged dead, and shakes its
            // scale inward. The 0.65 s wait is slightly longer than both 0.6 s tweens, so they
            // finish before the callback runs.
            SoundManager.Instance.PlaySE("SE032");
            if (!unitObject.Structure.IsDead) {

				TweenAlpha.Begin(this.unitObject.gameObject, 0.6f, 0.0f);
			}
			iTween.ShakeScale(this.unitObject.gameObject, iTween.Hash(
				"y", 0,
				"z", 0,
				"islocal", true,
				"amount", Vector3.one * -0.3f, "time", 0.6f
			));
			yield return new WaitForSeconds(0.65f);
			// コールバックを呼ぶ
			if (callback != null) {
				callback();
			}
		}

		/// <summary>
		/// death escape animation
		/// </summary>
		public IEnumerator DeadEscapeAnimation(Action callback = null) {
			// Enemy units slide their UnitImage child 24 to the left, flip horizontally by
			// negating scale.x, then run 256 further left. Player units hand off to DeadAnimation
			// on the quest's coroutine runner. That call returns at once, so a caller yielding on
			// this coroutine does not wait for DeadAnimation to finish.
			if (!unitObject.Structure.IsPlayerUnit) {
				var unit = unitObject.transform.FindChild("UnitImage");
				// Example: with a local x of 100, the first slide ends at 76 and the run ends at
				// 76 − 256 = −180.
				var xPos = unit.localPosition.x - 24;

				iTween.MoveTo(unit.gameObject, iTween.Hash(
						"x", xPos,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutCubic,
						"time", 0.5f
				));
				yield return new WaitForSeconds(1f);

				var scale = unit.localScale;
				scale.x *= -1;
				unit.localScale = scale;

				yield return new WaitForSeconds(0.5f);

                SoundManager.Instance.PlaySE("SE032");

                xPos -= 256;

				iTween.MoveTo(unit.gameObject, iTween.Hash(
					"x", xPos,
					"islocal", true,
					"time", 0.75f
				));
				yield return new WaitForSeconds(0.75f);

				// コールバックを呼ぶ
				if (callback != null) {
					callback();
				}
			} else {
				unitObject.Quest.StartCoroutine(this.DeadAnimation(callback));
			}
		}

		/// <summary>
		/// 復活時のアニメーション
		/// </summary>
		public IEnumerator RegenerateAnimation(Action callback = null) {
			// Fades from 0 to 1 over 1 s unless the unit is flagged dead, and shakes the scale for
			// 0.5 s. The callback fires after 1 s.
			if (!unitObject.Structure.IsDead) {
				TweenAlpha.Begin(this.unitObject.gameObject, 1.0f, 1.0f).from = 0;
			}
			iTween.ShakeScale(this.unitObject.gameObject, iTween.Hash(
				"y", 0,
				"z", 0,
				"islocal", true,
				"amount", Vector3.one * -0.3f, "time", 0.5f
			));
			yield return new WaitForSeconds(1.0f);
			// コールバックを呼ぶ
			if (callback != null) {
				callback();
			}
		}

		/// <summary>
		/// 被攻撃時のアニメーション
		/// </summary>
		public IEnumerator AttackedAnimation() {
			// The coroutine ends after one frame, so callers do not wait for the 0.2 s punch to
			// finish.
			iTween.PunchPosition(this.unitObject.gameObject, iTween.Hash(
				"islocal", true, "amount", new Vector3(0.0f, 0.1f, 0.0f), "time", 0.2f
			));
			yield return null;
		}

		/// <summary>
		/// 次の対戦相手の行動開始時の移動
		/// </summary>
		public IEnumerator NextBattleAnimation() {
			// A "move" unit walks to 380 left of its home over 0.5 s. Any other type snaps home,
			// fades out over 0.5 s, then jumps to the same spot 380 left. TruePosition is
			// recomputed on each use.
			if (moveSetting.AttackMoveType == "move") {
				SetMoveMotion();
				Vector3 pos = TruePosition;
				iTween.MoveTo(this.unitObject.gameObject, iTween.Hash(
					"x", pos.x - 380f,
					"islocal", true,
					"time", 0.5f, "easetype", iTween.EaseType.linear
				));
				yield return new WaitForSeconds(0.5f);
				SetWaitMotion();
			} else {
				unitObject.gameObject.transform.localPosition = TruePosition;
				if (!unitObject.Structure.IsDead && !unitObject.Structure.HaveState<C.NewQuestBattle.Model.Evocation>()) {
					TweenAlpha.Begin(this.unitObject.gameObject, 0.5f, 0f).from = 1.0f;
				}
				yield return new WaitForSeconds(0.5f);
				unitObject.gameObject.transform.localPosition = new Vector3(TruePosition.x - 380f, TruePosition.y, TruePosition.z);
			}

			yield return null;
		}

		public IEnumerator TreasureBoxEnemyAnimation() {
			// Starts 30 above home and eases down over 0.8 s. The coroutine yields only one frame,
			// so callers do not wait for the drop to finish.
			unitObject.gameObject.transform.localPosition = new Vector3(TruePosition.x, TruePosition.y + 30f, TruePosition.z);
			iTween.MoveTo(unitObject.gameObject, iTween.Hash(
				"y", TruePosition.y,
				"islocal", true,
				"time", 0.8f, "easetype", iTween.EaseType.easeOutQuad
			));

			yield return null;
		}

		/// <summary>
		/// スペシャル行動開始アニメーション
		/// </summary>
		public IEnumerator StartSpecialActionAnimation(GameObject go_unitEffectImage, GameObject go_dotEffect) {
			// Scales the dot effect by magni and pushes the effect image outward by the same
			// factor, plus 15 up. Example: an image at (10, 20) moves to (24, 63).
			Vector3 basePosition = go_unitEffectImage.transform.localPosition;
			Vector3 baseScale = go_dotEffect.transform.localScale;
			float magni = 2.4f;

			if (!unitObject.Structure.IsDead) {
				TweenAlpha.Begin(go_dotEffect, 0.6f, 0f);
			}
			iTween.ScaleTo(go_dotEffect, iTween.Hash(
				"x", baseScale.x * magni,
				"y", baseScale.y * magni,
				"islocal", true, "time", 0.4f, "easetype", iTween.EaseType.easeOutQuad
			));
			iTween.MoveTo(go_unitEffectImage, iTween.Hash(
				"x", basePosition.x * magni,
				"y", basePosition.y * magni + 15f,
				"islocal", true, "time", 0.4f, "easetype", iTween.EaseType.easeOutQuad
			));
			yield return new WaitForSeconds(0.5f);
		}

		/// <summary>
		/// Not a coroutine, so the tweens run on their own. The dot child is tinted red over 0.4 s
		/// (half of 0.8), the position shakes, and the whole unit scales to 2×. Nothing here
		/// restores the scale.
		/// </summary>
		public void BulkUpAnimation() {
			float UnitUpBlinkTime = 0.8f;
			iTween.ShakePosition(this.unitObject.gameObject, iTween.Hash(
				"x", 0.05f, "y", 0.05f, "time", UnitUpBlinkTime
			));
			TweenColor.Begin(this.unitObject.gameObject.transform.FindChild(UseHierarchyName("/dot")).gameObject, UnitUpBlinkTime / 2f, Color.red);
			iTween.ScaleTo(this.unitObject.gameObject, iTween.Hash(
				"x", 2,
				"y", 2,
				"islocal", true, "time", UnitUpBlinkTime, "easetype", iTween.EaseType.easeOutQuad
			));
		}

		/// <summary>
		/// 攻撃アニメーション
		/// </summary>
		/// <param name="targetUnitObjects">ターゲットにしているユニットのリスト</param>
		/// <param name="uskill">このアクションがスキルだった場合そのスキルの情報</param>
		/// <param name="leaderSkill">このアクションがリーダースキルだった場合そのスキルの情報</param>
		public IEnumerator AttackAnimation(List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, int animationLoopCount) {
			// Only "move" and "teleport" travel. Any other value attacks in place and skips the
			// travel back. Either travel type with an empty target list fails at index 0.
			string moveType = moveSetting.AttackMoveType;

			if (moveType == "move") {
				SetMoveMotion();
				// A single target with no leader skill gets a personal approach. A leader skill
				// always sends the unit to the middle, even with one target.
				if (targetUnitObjects.Count == 1 && leaderSkill == null) { // 通常攻撃かつスキルが単体とき個別の移動を設定（リーダースキルによる強制範囲スキルは中央に移動する）
					moveToTarget(targetUnitObjects[0]);
				}
				else { // スキルの範囲が複数に絡むとき中央の移動する
					moveToMiddlePosition();
				}
				// AttackMoveTime is in milliseconds: 500 gives a 0.5 s wait, the same duration
				// moveToTarget gives its tween.
				yield return new WaitForSeconds((float)moveSetting.AttackMoveTime / 1000);
			} else if (moveType == "teleport") {
				SetMoveMotion(true);

				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				int frameNum = 7;
				// The fade lasts seven move frames at AttackMoveFrame fps. Example: 14 fps gives
				// 0.5 s. The same formula is used for every teleport fade below.
				float disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 0.0f).from = 1.0f;
				}

				yield return new WaitForSeconds(disappearTime);
				if (targetUnitObjects.Count == 1 && leaderSkill == null) { // 通常攻撃かつスキルが単体とき個別の移動を設定（リーダースキルによる強制範囲スキルは中央に移動する）
					teleportToTarget(targetUnitObjects[0]);
				}
				else { // スキルの範囲が複数に絡むとき中央の移動する
					teleportToMiddlePosition();
				}
			}

			// After teleporting, the unit fades back in at its new spot over the same seven-frame
			// duration.
			if (moveType == "teleport") {
				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				int frameNum = 7;
				float disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 1.0f).from = 0.0f;
				}
				yield return new WaitForSeconds(disappearTime);
				SetWaitMotion();
			}

			// 攻撃前に行動がある場合
			if (unitObject.IsBlockingBeforeStop) {
				// The signal is sent only once per wait, so BlockingBeforeAction fires a single
				// time. The unit then holds each frame until IsBlockingBeforeStop clears.
				bool isCallback = false;

				while(unitObject.IsBlockingBeforeStop) {
					if (!isCallback) {
						isCallback = true;
						IsBlockingCallback = isCallback;
					}

					yield return null;
				}
			}

			// 特殊演出
			if (uskill != null && unitObject.uskill1.Skill.SpecialAttack == "SuicideBombing") {
				// The passed uskill only gates this check. The name compared is the unit's own
				// uskill1 special attack.
				BulkUpAnimation();
			}

			//詠唱前ウェイト
			yield return new WaitForSeconds((float)moveSetting.AttackingBeforeWait);


			// speedupFactor divides every per-hit wait and multiplies the attack frame rate.
			// Without a skill, the unit's AttackAnimationLoopCount is used when
			// IncrementAttackAnimationLoopCount exceeds 1; otherwise the factor stays 1.
			int speedupFactor = 1;
			if (leaderSkill != null) {
				// Example: AttackCount 5 with SkillSpeedUpFactor 2 gives ceil(2.5) = 3, so waits
				// are divided by 3 and the animation plays at 3× fps.
				speedupFactor = Mathf.CeilToInt(((float)leaderSkill.AttackCount / (float)moveSetting.SkillSpeedUpFactor));
				SkillAttackMotion = moveSetting.SkillAttackMotion;
			} else if (uskill != null) {
				speedupFactor = Mathf.CeilToInt(((float)uskill.Skill.AttackCount / (float)moveSetting.SkillSpeedUpFactor));
				SkillAttackMotion = moveSetting.SkillAttackMotion;
			} else if (unitObject.Structure.IncrementAttackAnimationLoopCount > 1) {
				speedupFactor = unitObject.AttackAnimationLoopCount;
			}

			// In single mode the attack motion starts once, at normal speed, before any hit.
			if (SkillAttackMotion == "single") {
				SetAttackMotion();
			}

			int attackCount = unitObject.AttackCount;	// 一連の攻撃の回数
			// The outer loop repeats the whole hit sequence animationLoopCount times; the inner
			// loop produces attackCount hits. Waits exist only for the first five hits, so any
			// later hits follow each other one frame apart.
			for (int animationLoopCountIndex = 0; animationLoopCountIndex < animationLoopCount; animationLoopCountIndex++) {
				if (SkillAttackMotion != "single") {
					//固有・通常・連続固有なら1モーション = 1ループ
					SetAttackMotion(speedupFactor);
				}

				for (int i = 0; i < attackCount; i++) {
					// Only the very first hit waits EffectWait, then raises "start".
					if (animationLoopCountIndex == 0 && i == 0) { // 一連の評価で最初の1回目だけ
						yield return new WaitForSeconds((float)moveSetting.EffectWait / speedupFactor);

						// 攻撃開始時の状態
						unitObject.AttackingState = "start";
					}

					if (i == 0) {
						// EffectWait has already elapsed on the very first hit, so it is
						// subtracted here and the result clamped at 0. Example: 0.3 − 0.5 becomes
						// 0.
						float firstWait = (float)moveSetting.AttackingWait0_1;
						if (animationLoopCountIndex == 0) {
							firstWait -= (float)moveSetting.EffectWait;
							if (firstWait < 0) {
								firstWait = 0;
							}
						}
						yield return new WaitForSeconds(firstWait / speedupFactor);
					} else if (i == 1) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait1_2 / speedupFactor);
					} else if (i == 2) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait2_3 / speedupFactor);
					} else if (i == 3) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait3_4 / speedupFactor);
					} else if (i == 4) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait4_5 / speedupFactor);
					}

					//----------
					// Management Of Attack
					//----------
					unitObject.AttackingState = "attack";
					// "attack" lasts exactly one frame before being cleared, so code watching
					// AttackingState must check it every frame to see each hit.
					yield return null;
					unitObject.AttackingState = string.Empty;
				}

				if (SkillAttackMotion != "single") {
					// Waits until the sprite animation stops or a time cap runs out. The cap is
					// 1/animationLoopCount seconds without a skill, and
					// SkillSpeedUpFactor/animationLoopCount with one. Example: factor 2 with 4
					// loops caps the wait at 0.5 s.
					if (unitObject.go_UnitImage != null) {
						var spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();

						// プレイヤーユニットがスキルを発動する時と、敵ユニットがスキルを発動するときに、スキルを発動していない敵ユニットと比べて、ゆっくり再生されてしまっているため、目で追いにくくなっている問題の対応
						if (uskill == null && leaderSkill == null) { // スキルを発動していない敵ユニットの場合
							var time = 1f / animationLoopCount;
							var count = 0f;

							while (spriteAnimation.mActive && time > count) {
								count += Time.deltaTime;
								yield return null;
							}
						} else { // スキルを発動しているプレイヤー・敵ユニットの場合
							var time = (float)moveSetting.SkillSpeedUpFactor / animationLoopCount;
							var count = 0f;

							while (spriteAnimation.mActive && time > count) {
								count += Time.deltaTime;
								yield return null;
							}
						}
					}
				}
			}

			// Waits for the one long animation to end, then resets the mode to "normal" so the
			// next plain attack restarts its motion on each loop.
			if(SkillAttackMotion == "single") {
				if (unitObject.go_UnitImage != null) {
					var spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
					while(spriteAnimation.mActive) {
						yield return null;
					}
				}
				SkillAttackMotion = "normal";
			}

			//----------
			//Management of Attacking Finish
			//----------

			yield return new WaitForSeconds((float)moveSetting.WaitBeforeBack);
			// The return uses targetUnitObjects[0] even when the unit went to the middle. That
			// target only decides which z path the image takes.
			if (moveType == "move") {
				SetMoveMotion();
				moveBack(targetUnitObjects[0]);
				yield return new WaitForSeconds((float)moveSetting.AttackBackTime);
			} else if (moveType == "teleport") {
				SetMoveMotion();

				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				int frameNum = 7;
				float disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 0.0f).from = 1.0f;
				}

				yield return new WaitForSeconds(disappearTime);
				teleportBack();
			}

			if (moveType == "teleport") {
				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				int frameNum = 7;
				float disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 1.0f).from = 0.0f;
				}
				yield return new WaitForSeconds(disappearTime);
			}
			SetWaitMotion();

			//攻撃終了時の状態
			unitObject.AttackingState = "end";
			// "end" remains in AttackingState until the next animation writes a new value.
			yield return null;
		}

		//追加効果アニメーション
		public IEnumerator EffectAnimation(List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill) {
			// No travel, but it still waits AttackMoveTime in milliseconds. The states go start →
			// effect → end, separated by AttackingWait0_1 and WaitBeforeBack.
			yield return new WaitForSeconds((float)moveSetting.AttackMoveTime / 1000);

			SetAttackMotion();

			yield return new WaitForSeconds((float)moveSetting.EffectWait);
			unitObject.AttackingState = "start";
			//タメ
			yield return new WaitForSeconds((float)moveSetting.AttackingWait0_1);
			unitObject.AttackingState = "effect";
			yield return new WaitForSeconds((float)moveSetting.WaitBeforeBack);

			// The trailing wait is the AfterWait of the skill's or leader skill's effect; with
			// neither, it is 1 s.
			QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance();
			if (uskill != null) {
				BattleEffectStructure battleEffect =
					effectManager.GetSkillEffect(uskill);
				yield return new WaitForSeconds((float)battleEffect.AfterWait);
			} else if (leaderSkill != null) {
				BattleEffectStructure battleEffect =
					effectManager.GetLeaderCardSkillEffect(leaderSkill);
				yield return new WaitForSeconds((float)battleEffect.AfterWait);
			} else {
				yield return new WaitForSeconds(1.0f);
			}

			SetWaitMotion();
			unitObject.AttackingState = "end";

			yield return null;
		}

		public IEnumerator CounterAnimation() {
			// "start" and "attack" are written in the same frame, so code checking AttackingState
			// once per frame sees only "attack".
			unitObject.AttackingState = "start";
			SetAttackMotion();
			unitObject.playAttackVoice();
			unitObject.AttackingState = "attack";
			// Holds for the sum of all five per-hit waits, then switches to the counter posture.
			yield return new WaitForSeconds((float)(moveSetting.AttackingWait0_1 + moveSetting.AttackingWait1_2 + moveSetting.AttackingWait2_3 + moveSetting.AttackingWait3_4 + moveSetting.AttackingWait4_5));
			CounterPosture();
			unitObject.AttackingState = "end";
			yield return null;
		}

		/// <summary>
		/// 攻撃モーション時に相手に向かって移動
		/// </summary>
		/// <param name="targetUnitObject">移動する目的に定めている対象のインスタンス</param>
		private void moveToTarget(UnitObject targetUnitObject) {

			//かばってる場合は解除
			checkChivalryTarget(targetUnitObject);

			// Stands beside the target and aligns the units' bottoms: target y − target height/2 +
			// own height/2. Example: target y 100 with heights 60 and 40 gives 100 − 30 + 20 = 90.
			iTween.MoveTo(unitObject.gameObject, iTween.Hash(
				"x", getTargetPositionX(targetUnitObject),
				"y", getTargetPositionY(targetUnitObject) - (float)targetUnitObject.MoveSetting.UnitHeight / 2 + (float)moveSetting.UnitHeight / 2,
				"islocal", true,
			   "movetopath", false,
				"time", moveSetting.AttackMoveTime / 1000d, "easetype", iTween.EaseType.linear
			));

			// てこステなどでのながーい移動モーション用
			var unitImage = unitObject.transform.FindChild(UseHierarchyName("")).gameObject;
			// 先に１個だけ進行方向より始めに移動しておかないと疑似ベジエを作れないことが発覚しました・・・
			// ちくしょおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおお！！！
			var basePosition = unitImage.transform.localPosition;
			// The image child follows its own five-point path that changes only z, while the root
			// moves in x and y over the same time.
			Vector3[] movepath = new Vector3[5];

			// Example: home z −5 and target z −11 give |−5 + 11 + 1| = 7, negated to −7 because −5
			// ≥ −11. Swapping them, |−11 + 5 + 1| = 5 stays positive and the path passes through z
			// 2.
			float firstMoveZPosition = Math.Abs(TruePosition.z - getTargetPositionZ(targetUnitObject) + 1f);
			if (TruePosition.z >= getTargetPositionZ(targetUnitObject)) {
				firstMoveZPosition = -firstMoveZPosition;
				movepath[0].Set(basePosition.x, basePosition.y, 0.0f);
				movepath[1].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[2].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[3].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[4].Set(basePosition.x, basePosition.y, firstMoveZPosition);
			} else {
				movepath[0].Set(basePosition.x, basePosition.y, 0.0f);
				movepath[1].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[2].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[3].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[4].Set(basePosition.x, basePosition.y, firstMoveZPosition);
			}

			iTween.MoveTo(unitImage, iTween.Hash(
				"path", movepath,
				"movetopath", false,
				"islocal", true,
				"time", moveSetting.AttackMoveTime / 1000d, "easetype", iTween.EaseType.linear
			));
		}

		/// <summary>
		/// Same x and y as moveToTarget, applied instantly, with z one less than the target's so
		/// the order of depth is fixed without a path.
		/// </summary>
		private void teleportToTarget(UnitObject targetUnitObject) {
			unitObject.transform.localPosition =
				new Vector3(
					getTargetPositionX(targetUnitObject),
					getTargetPositionY(targetUnitObject) - (float)targetUnitObject.MoveSetting.UnitHeight / 2 + (float)moveSetting.UnitHeight / 2,
					getTargetPositionZ(targetUnitObject) - 1f
				);
		}

		/// <summary>
		/// 攻撃モーション時に中央に向かって移動
		/// </summary>
		private void moveToMiddlePosition() {
			// Uses a fixed y of 100 and an x of ±AttackDistance. z is left unchanged.
			iTween.MoveTo(unitObject.gameObject, iTween.Hash(
				"x", getMiddlePositionX(),
				"y", 100f,
				"islocal", true,
				"movetopath", false,
				"time", moveSetting.AttackMoveTime / 1000d, "easetype", iTween.EaseType.linear
			));
		}

		/// <summary>
		/// Unlike moveToMiddlePosition, x is 0 here regardless of side, and z is kept.
		/// </summary>
		private void teleportToMiddlePosition() {
			Vector3 localPos = unitObject.transform.localPosition;

			unitObject.transform.localPosition =
				new Vector3(
					0,
					100,
					localPos.z
				);
		}

		/// <summary>
		/// ユニットの戻り地点が指定地点と違うのを直す。
		/// </summary>
		public IEnumerator JumpingSuperAttack(List<UnitObject> targetUnitObjects, int animationLoopCount) {
			//かばってる場合は解除
			checkChivalryTarget(targetUnitObjects[0]);
			// The jump always goes to the first target in 0.15 s, ignoring AttackMoveTime and any
			// leader skill. The list must not be empty.
			iTween.MoveTo(unitObject.gameObject, iTween.Hash(
				"x", getTargetPositionX(targetUnitObjects[0]),
				"y", getTargetPositionY(targetUnitObjects[0]) - (float)targetUnitObjects[0].MoveSetting.UnitHeight / 2 + (float)moveSetting.UnitHeight / 2,
				"islocal", true,
				"movetopath", false,
				"time", 0.15f, "easetype", iTween.EaseType.linear
			));

			// 先に１個だけ進行方向より始めに移動しておかないと疑似ベジエを作れないことが発覚しました・・・
			// ちくしょおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおお！！！
			var unitImage = unitObject.transform.FindChild(UseHierarchyName("")).gameObject;
			var basePosition = unitImage.transform.localPosition;
			Vector3[] movepath = new Vector3[5];

			float firstMoveZPosition = Math.Abs(TruePosition.z - getTargetPositionZ(targetUnitObjects[0]) + 1f);
			if (TruePosition.z >= getTargetPositionZ(targetUnitObjects[0])) {
				firstMoveZPosition = -firstMoveZPosition;
				movepath[0].Set(basePosition.x, basePosition.y, 0.0f);
				movepath[1].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[2].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[3].Set(basePosition.x, basePosition.y, -1.0f);
				movepath[4].Set(basePosition.x, basePosition.y, firstMoveZPosition);
			} else {
				movepath[0].Set(basePosition.x, basePosition.y, 0.0f);
				movepath[1].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[2].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[3].Set(basePosition.x, basePosition.y, 2.0f);
				movepath[4].Set(basePosition.x, basePosition.y, firstMoveZPosition);
			}

			iTween.MoveTo(unitImage, iTween.Hash(
				"path", movepath,
				"movetopath", false,
				"islocal", true,
				"time", 0.15f, "easetype", iTween.EaseType.linear
			));

			// Fixed at 1, so the divisions below leave each wait unchanged. The attack motion is
			// started once for the whole sequence.
			int speedupFactor = 1;

			SetAttackMotion();

			int attackCount = unitObject.AttackCount;	// 一連の攻撃の回数
			for (int animationLoopCountIndex = 0; animationLoopCountIndex < animationLoopCount; animationLoopCountIndex++) {
				for (int i = 0; i < attackCount; i++) {
					if (animationLoopCountIndex == 0 && i == 0) { // 一連の評価で最初の1回目だけ
						// The pre-wait here is 0.15 s, matching the jump, instead of EffectWait.
						// The first hit below still subtracts EffectWait.
						yield return new WaitForSeconds(0.15f);
						// 攻撃開始
						unitObject.AttackingState = "start";
					}
					if (i == 0) {
						float firstWait = (float)moveSetting.AttackingWait0_1;
						if (animationLoopCountIndex == 0) {
							firstWait -= (float)moveSetting.EffectWait;
							if (firstWait < 0) {
								firstWait = 0;
							}
						}
						yield return new WaitForSeconds(firstWait / speedupFactor);
					} else if (i == 1) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait1_2 / speedupFactor);
					} else if (i == 2) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait2_3 / speedupFactor);
					} else if (i == 3) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait3_4 / speedupFactor);
					} else if (i == 4) {
						yield return new WaitForSeconds((float)moveSetting.AttackingWait4_5 / speedupFactor);
					}

					//----------
					// 詠唱中
					//----------
					unitObject.AttackingState = "attack";
					yield return null;
					unitObject.AttackingState = string.Empty;
				}
			}

			// Waits for the single attack animation to finish before returning.
			if (unitObject.go_UnitImage != null) {
				var spriteAnimation = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				while (spriteAnimation.mActive) {
					yield return null;
				}
			}

			SkillAttackMotion = "normal";


			//----------
			//Management of Attacking Finish
			//----------
			yield return new WaitForSeconds((float)moveSetting.WaitBeforeBack);
			// Any type other than "move" takes the teleport-style fade out and in, unlike
			// AttackAnimation, where unknown types stay in place.
			string moveType = moveSetting.AttackMoveType;
			if (moveType == "move") {
				SetMoveMotion();
				moveBack(targetUnitObjects[0]);
				yield return new WaitForSeconds((float)moveSetting.AttackBackTime);
			} else {
				SetMoveMotion();

				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				int frameNum = 7;
				float disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 0.0f).from = 1.0f;
				}

				yield return new WaitForSeconds(disappearTime);
				teleportBack();

				// アニメーションフレームを実際のtimeから逆算してwaitに同期させる
				frameNum = 7;
				disappearTime = (float)frameNum / moveSetting.AttackMoveFrame;

				if (!unitObject.Structure.IsDead) {
					TweenAlpha.Begin(this.unitObject.gameObject, disappearTime, 1.0f).from = 0.0f;
				}
				yield return new WaitForSeconds(disappearTime);
			}
			SetWaitMotion();

			//攻撃終了
			unitObject.AttackingState = "end";
			yield return null;
		}

		/// <summary>
		/// かばってる状態なら解除する
		/// </summary>
		/// <param name="targetUnitObjects">かばってる対象</param>
		private void checkChivalryTarget(UnitObject targetUnitObjects) {
			// Only acts when the target is covering a unit: it clears the link and refreshes the
			// target's cover display.
			if (targetUnitObjects.Structure.defendedUnit != null) {
				// 攻撃アニメーションさせる時にかばってるのを解除する
				targetUnitObjects.Structure.defendedUnit = null;
				targetUnitObjects.showChivalryAbility();
			}
		}

		//3つ分ずらす
		private float getTargetPositionX(UnitObject targetUnitObject) {
			//編成形式によって違ったりしてもかもしれない。
			float initPosition = targetUnitObject.transform.localPosition.x;

			// Example on the right side: target x −65, AttackDistance 40 and UnitDistance 20 give
			// −65 + 40 + 20 + 65 = 60. The left side mirrors the sign of every offset.
			float initialPositionX = 65f;

			if (unitObject.IsRightPosition) {
				return initPosition + (float)moveSetting.AttackDistance + (float)targetUnitObject.MoveSetting.UnitDistance + initialPositionX;
			} else {
				return initPosition - (float)moveSetting.AttackDistance - (float)targetUnitObject.MoveSetting.UnitDistance - initialPositionX;
			}
		}

		/// <summary>
		/// Left-side units use the negated AttackDistance.
		/// </summary>
		private float getMiddlePositionX() {
			if (unitObject.IsRightPosition) {
				return (float)moveSetting.AttackDistance;
			} else {
				return -(float)moveSetting.AttackDistance;
			}
		}

		private float getTargetPositionY(UnitObject targetUnitObject) {
			return targetUnitObject.transform.localPosition.y;
		}

		private float getTargetPositionZ(UnitObject targetUnitObject) {
			return targetUnitObject.transform.localPosition.z;
		}

		private float getTargetCenterPositionX(UnitObject targetUnitObject) {
			return (float)moveSetting.CenterPositionX;
		}

		private float getTargetCenterPositionY(UnitObject targetUnitObject) {
			return (float)moveSetting.CenterPositionY;
		}

		private void moveBack(UnitObject targetUnitObject) {
			//Iタワーでの滑空ジャンプ終了前に殺されたらそのまま終了する。
			if (unitObject.Structure.IsJumping() && !unitObject.Structure.IsJumpEnd()) {
				// A unit still mid-jump lets unitObject.moveBackJump handle the return instead of
				// the walk below.
				unitObject.moveBackJump();
			} else {
				// The tween takes AttackBackTime − 0.2 s, so it arrives 0.2 s before the caller's
				// AttackBackTime wait ends. Example: 0.8 s gives a 0.6 s walk.
				Vector3 pos = TruePosition;
				iTween.MoveTo(unitObject.gameObject, iTween.Hash(
					"x", pos.x,
					"y", pos.y,
					"islocal", true,
					"time", (float)moveSetting.AttackBackTime - 0.2f, "easetype", iTween.EaseType.linear
				));

				var unitImage = unitObject.transform.FindChild(UseHierarchyName("")).gameObject;
				// 先に１個だけ進行方向より始めに移動しておかないと疑似ベジエを作れないことが発覚しました・・・
				// ちくしょおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおおお！！！
				var basePosition = unitImage.transform.localPosition;
				Vector3[] movepath = new Vector3[5];
				// The path starts from the image's current z and ends at 0, undoing the z offset
				// left by the approach path.
				if (TruePosition.z >= getTargetPositionZ(targetUnitObject)) {
					movepath[0].Set(basePosition.x, basePosition.y, basePosition.z);
					movepath[1].Set(basePosition.x, basePosition.y, -1.0f);
					movepath[2].Set(basePosition.x, basePosition.y, -1.0f);
					movepath[3].Set(basePosition.x, basePosition.y, -1.0f);
					movepath[4].Set(basePosition.x, basePosition.y, 0.0f);
				} else {
					movepath[0].Set(basePosition.x, basePosition.y, basePosition.z);
					movepath[1].Set(basePosition.x, basePosition.y, 2.0f);
					movepath[2].Set(basePosition.x, basePosition.y, 2.0f);
					movepath[3].Set(basePosition.x, basePosition.y, 2.0f);
					movepath[4].Set(basePosition.x, basePosition.y, 0.0f);
				}

				iTween.MoveTo(unitImage, iTween.Hash(
					"path", movepath,
					"movetopath", false,
					"islocal", true,
					"time", (float)moveSetting.AttackBackTime - 0.2f, "easetype", iTween.EaseType.linear
				));
			}
		}

		private void teleportBack() {
			unitObject.transform.localPosition = TruePosition;
		}

		//-----------------------
		//SetMotion
		//-----------------------

		/// <summary>
		/// 攻撃モーション
		/// </summary>
		public void SetAttackMotion() {
			// A factor of 1 plays the attack at AttackFrame fps.
			SetAttackMotion(1);
		}

		/// <summary>
		/// 攻撃モーション
		/// </summary>
		public void SetAttackMotion(int speedupFactor) {
			if (unitObject.go_UnitImage != null) {
				var anime = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				anime.isAnimationWait = true;
				anime.namePrefix = "attack";
				// Example: AttackFrame 12 with a factor of 3 gives 36 fps. The animation plays
				// once and is restarted by Reset.
				anime.framesPerSecond = moveSetting.AttackFrame * speedupFactor;		// 1動作の速度を指定
				anime.loopCount = 1;
				anime.loop = false;
				anime.Reset();
			}
		}

		/// <summary>
		/// 移動・テレポートモーション
		/// teleport - アニメーションを１回再生
		/// unteleport、または指定しない - アニメーションをループ再生
		/// </summary>
		public void SetMoveMotion(Boolean isTeleport = false) {
			if (unitObject.go_UnitImage != null) {
				var anime = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				anime.isAnimationWait = false;
				anime.namePrefix = "move";
				anime.framesPerSecond = moveSetting.AttackMoveFrame;
				// Teleport plays the move frames once, which the seven-frame fade timing relies
				// on. Otherwise they loop until another motion replaces them.
				if (isTeleport) {
					anime.loopCount = 1;
					anime.loop = false;
				} else {
					anime.loop = true;
				}
				anime.Reset();
			}
		}

		/// <summary>
		/// 待機モーション
		/// </summary>
		public void SetWaitMotion(bool isClear = false) {
			// Unless isClear is set, AutoCounter shows the counter posture and Palsy shows the
			// stop motion, and these checks are made in that order. isClear forces the plain
			// looping wait motion.
			if (!isClear) {
				if (unitObject.Structure.HaveState<AutoCounter>()) {
					CounterPosture();
					return;
				}

				if (unitObject.Structure.HaveState<Palsy>()) {
					SetStopMotion();
					return;
				}
			}

			if (unitObject.go_UnitImage != null) {
				var anime = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				anime.isAnimationWait = false;
				anime.namePrefix = "wait";
				anime.framesPerSecond = moveSetting.AttackWaitFrame;
				anime.loop = true;
				anime.Reset();
			}
		}

		/// <summary>
		/// 停止モーション
		/// </summary>
		public void SetStopMotion() {
			// Plays the frames matching "wait00" once at the wait frame rate.
			if (unitObject.go_UnitImage != null) {
				var anime = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				anime.isAnimationWait = false;
				anime.namePrefix = "wait00";
				anime.framesPerSecond = moveSetting.AttackWaitFrame;
				anime.loop = false;
				anime.Reset();
			}
		}

		/// <summary>
		/// カウンターの待機モーション
		/// </summary>
		public void CounterPosture() {
			// Plays the frames matching "attack00" once at the wait frame rate.
			if (unitObject.go_UnitImage != null) {
				var anime = unitObject.go_UnitImage.GetComponent<UISpriteAnimation>();
				anime.isAnimationWait = false;
				anime.namePrefix = "attack00";
				anime.framesPerSecond = moveSetting.AttackWaitFrame;
				anime.loop = false;
				anime.Reset();
			}
		}

		//-----------------------
		//Get Value of Position
		//-----------------------

		public int DeckCount {
			// Right-side units count OwnUnitStatuses; left-side units count EnemyUnitStatuses.
			get {
				bool rightPos = unitObject.IsRightPosition;
				return rightPos
					? unitObject.battle.OwnUnitStatuses.Count
					: unitObject.battle.EnemyUnitStatuses.Count;
			}
		}

		public float InitialPositionY {
			get {
				// A two-unit left side starts lower, at 130; every other case uses 155.
				if (DeckCount == 2 && !unitObject.IsRightPosition) {
					return 130;
				}
				return 155;
			}
		}

		public float PositionX {
			get {
				bool rightPos = unitObject.IsRightPosition;
				// pos is 1-based. Slots outside 1–6 keep InitialPositionX unchanged.
				int pos = unitObject.Structure.deckPosition + 1;
				float value = InitialPositionX;

				// クエストバトル宝箱の敵の位置を固定にする
				if (unitObject.Structure.IsTreasureBoxEnemy) {
					// A treasure box enemy returns before the slot layout is applied.
					return treasureBoxEnemyPosition.x;
				}

				if (IsEvoked) {
					// 生贄として変の場合の位置
					value = value;
				} else if (rightPos) {
					// Example: right slot 4 gives 65 + 60 = 125. On the left, slot 1 gives −65 and
					// slot 4 gives −125.
					if (pos == 1) { value = value + 0f; }
					if (pos == 2) { value = value + 0f; }
					if (pos == 3) { value = value + 0f; }
					if (pos == 4) { value = value + 60f; }
					if (pos == 5) { value = value + 60f; }
					if (pos == 6) { value = value + 60f; }
				} else {
					if (pos == 1) { value = value - 130f; }
					if (pos == 2) { value = value - 130f; }
					if (pos == 3) { value = value - 130f; }
					if (pos == 4) { value = value - 190f; }
					if (pos == 5) { value = value - 190f; }
					if (pos == 6) { value = value - 190f; }
				}

				return value;
			}
		}

		public float PositionY {
			get {
				// deckPosition here is 0-based, unlike PositionX and PositionZ.
				int pos = unitObject.Structure.deckPosition;
				float diff = 45f;
				float value = 0;

				// クエストバトル宝箱の敵の位置を固定にする
				if (unitObject.Structure.IsTreasureBoxEnemy) {
					return treasureBoxEnemyPosition.y;
				}

				// An evoked unit, or a left side with a single unit, is placed at a fixed y of
				// 110.
				if (IsEvoked) {
					// 生贄として変の場合の位置
					value = 110f;
				} else if (DeckCount == 1 && !unitObject.IsRightPosition) {
					value = 110f;
				} else if (pos < 3) {
					// Example with the default start of 155: slots 0, 1 and 2 give 155, 110 and
					// 65.
					value = InitialPositionY - (diff * pos);
				} else {
					// Slots 3, 4 and 5 sit 5 lower than slots 0, 1 and 2: 150, 105 and 60.
					value = InitialPositionY - 5 - (diff * (pos - 3));
				}

				return value;
			}
		}

		public float PositionZ {
			get {
				int pos = unitObject.Structure.deckPosition + 1;
				// Treasure box enemies skip the small-deck overrides and always use the slot
				// formula.
				if (!unitObject.Structure.IsTreasureBoxEnemy) {
					if (DeckCount == 1 && !unitObject.IsRightPosition) {
						return -8f;
					}

					if (DeckCount == 2 && !unitObject.IsRightPosition) {
						if (pos == 1) { return -7f; }
						if (pos == 2) { return -9f; }
					}
				}

				// Example: slots 1, 2 and 3 give −5, −8 and −11.
				if (pos < 4) {
					return -pos * 3 - 2;
				}

				// Example: slots 4, 5 and 6 give −6, −9 and −12.
				return 6 - (pos * 3);
			}
		}

		public Vector3 TruePosition {
			get {
				// Recomputed on every read, so deck, state and slot changes take effect at once.
				return new Vector3(PositionX, PositionY, PositionZ);
			}
		}

		public Vector3 InitialPosition {
			get {
				// Only x differs from home: RightPositionInitX or LeftPositionInitX, with y and z
				// taken from TruePosition.
				bool rightPos = unitObject.IsRightPosition;
				Vector3 truePos = TruePosition;

				return rightPos
					? new Vector3(RightPositionInitX, truePos.y, truePos.z)
					: new Vector3(LeftPositionInitX, truePos.y, truePos.z);
			}
		}
	}
}
