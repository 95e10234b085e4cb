/*
 * Plays a scripted tutorial battle scene as one coroutine, after StoryInit has set the base-class
 * flags. StartAnimation first fills VoiceIds and AtlasList, waits for QuestBattleMain and its
 * resources to load, and runs InitAtlas. It then builds the speakers and portrait images and
 * caches the unit objects it will move. Next it alternates dialogue with scripted battle actions,
 * setting a fresh NextDamageList before each skill call. The enemy-attacked handler is registered
 * before the first line and removed after the last skill, and the scene then hands over through
 * ProcessBeforeGoNextFromTutorialDefault and GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.TutorialV2;

namespace C.TutorialV2.StoryScript
{
	public class QuestBattle01 : TutorialV2StoryBase
	{
		public QuestBattle01 ()
		{
		}


		/// <summary>
		/// Sets the three base-class flags: both No flags false and NoSkipBtn true, the same as
		/// QuestBattle02.
		/// </summary>
		override public void StoryInit ()
		{
			NoNoTapShield = false;
			NoMessageWin = false;
			NoSkipBtn = true;
		}

		override public IEnumerator StartAnimation ()
		{
			// Holds exactly the 17 ids passed to PlayStoryVoice below, each played once, so keep
			// this list and the dialogue in step when editing either.
			VoiceIds = new List<string> () {
				"210", "215", "231", "232", "233", "234", "235", "370", "371", "372", "373", "376", "5300", "5301", "5302", "5303", "5304"
			};


			// Must be assigned before InitAtlas runs; only the first of the five slots is named
			// and the rest are empty strings.
			AtlasList = new List<string> () {
				"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty
			};


			// The first loop waits only until QuestBattleMain exists, so endLoadingAfterInitView
			// can be written before loading finishes; the second loop then waits for
			// resourceManager.endLoad.
			while (QuestBattleMain == null) {
				yield return null;
			}
			QuestBattleMain.endLoadingAfterInitView = false;

			// Viewの初期化待ち
			while (QuestBattleMain == null || QuestBattleMain.resourceManager == null || !(QuestBattleMain.resourceManager.endLoad)) {
				yield return null;
			}
			yield return StartCoroutine (InitAtlas ());

			///////////////////////////////////////
			// キャラクター・画像リソース
			///////////////////////////////////////
		
			// キャラクター
		
		
			StoryCharacter asmo = Character ("アスモデウス", "ffffff");
			StoryCharacter rin = Character ("リィネ", "ffffff");
			StoryCharacter enemy = Character ("？？？？", "ffffff");
		
			// Only card_size, card_size4, face_size and face_size2 size the images below:
			// card_size for both base portraits, face_size2 for the asmo faces, face_size for the
			// rin faces and card_size4 for a_img.
			var bg_size 				= new UnityEngine.Vector2 (320f, 265f);
			var card_size 				= new UnityEngine.Vector2 (250f, 230f);
			var card_size2 				= new UnityEngine.Vector2 (320f, 230f);
			var card_size3 				= new UnityEngine.Vector2 (240f, 240f);
			var card_size4 				= new UnityEngine.Vector2 (430f, 305f);
			var card_size5 				= new UnityEngine.Vector2 (240f, 240f);
			var face_size 				= new UnityEngine.Vector2 (70f, 63f);
			var face_size2 				= new UnityEngine.Vector2 (60f, 50f);
			var face_size3 				= new UnityEngine.Vector2 (30f, 30f);
		
			// a_img is the enemy portrait and is always shown with a null face layer.
			var a_img 					= Image ("white_boss", card_size4, Atlas);
			var asmo_base 				= Image ("asmo_base", card_size, Atlas);
			var asmo_redeye 			= Image ("asmo_redeye", card_size, Atlas);
			var asmo_Normal 			= Image ("asmo_normal", face_size2, Atlas);
			var asmo_angry 				= Image ("asmo_angry", face_size2, Atlas);
			var asmo_lonely 			= Image ("asmo_lonely", face_size2, Atlas);
			var asmo_sad 				= Image ("asmo_sad", face_size2, Atlas);
			var asmo_shy 				= Image ("asmo_shy", face_size2, Atlas);
			var asmo_shyero 			= Image ("asmo_shyero", face_size2, Atlas);
			var asmo_smile 				= Image ("asmo_smile", face_size2, Atlas);
			var asmo_surprise 			= Image ("asmo_surprise", face_size2, Atlas);
			var asmo_zitome 			= Image ("asmo_zitome", face_size2, Atlas);
			var asmo_kiss 				= Image ("asmo_kiss", face_size2, Atlas);


			var rin_base 				= Image ("rine_base", card_size, Atlas);
			var rin_nomal 				= Image ("nomal", face_size, Atlas);
			var rin_angry01 			= Image ("angry01", face_size, Atlas);
			var rin_angry02 			= Image ("angry02", face_size, Atlas);
			var rin_ase 				= Image ("ase", face_size, Atlas);
			var rin_kira01 				= Image ("kira01", face_size, Atlas);
			var rin_kira02 				= Image ("kira02", face_size, Atlas);
			var rin_komaru01 			= Image ("komaru01", face_size, Atlas);
			var rin_komaru02 			= Image ("komaru02", face_size, Atlas);
			var rin_komaru03 			= Image ("komaru03", face_size, Atlas);
			var rin_other01 			= Image ("other01", face_size, Atlas);
			var rin_other02 			= Image ("other02", face_size, Atlas);
			var rin_sad01 				= Image ("sad01", face_size, Atlas);
			var rin_sad02 				= Image ("sad02", face_size, Atlas);
			var rin_sad03 				= Image ("sad03", face_size, Atlas);
			var rin_sad04 				= Image ("sad04", face_size, Atlas);
			var rin_shock 				= Image ("shock", face_size, Atlas);
			var rin_smile01 			= Image ("smile01", face_size, Atlas);
			var rin_smile02 			= Image ("smile02", face_size, Atlas);
			var rin_strong 				= Image ("strong", face_size, Atlas);
			var rin_surprise01 			= Image ("surprise01", face_size, Atlas);
			var rin_surprise02 			= Image ("surprise02", face_size, Atlas);
			var rin_tere01 				= Image ("tere01", face_size, Atlas);
			var rin_tere02 				= Image ("tere02", face_size, Atlas);
			var rin_tere03 				= Image ("tere03", face_size, Atlas);
		
			DefaultOffset = new Vector2 (0f, -94f);
			yield return ChangeTutorialSceneState ();
			// GetActableUnits(false) must return at least one unit, because index 0 is read
			// without a check; the FindChild path must also exist, or reading .gameObject fails.
			var rineUnitStatus = GetUnitStatusByCardId ("0099");
			var rineUnitObject = QuestBattleMain.GetUnitObject (rineUnitStatus);
			var rineUnit = QuestBattleMain.GetUnitGo (rineUnitStatus);
			var enemies = QuestBattleMain.battle.GetActableUnits (false);
			var enemyUnitStatus = enemies [0];
			var enemyUnit = QuestBattleMain.GetUnitGo (enemyUnitStatus);

			var asmoUnitStatus = GetUnitStatusByCardId ("0116");
			var bgBlack = QuestBattleMain.go_BattleArea.transform.FindChild ("BackgroundBox/BgBlack").gameObject;

			// These base positions are captured so the close-up below can change only z and then
			// restore all three objects exactly.
			var rineUnitBasePosition = rineUnit.transform.localPosition;
			var enemyUnitBasePosition = enemyUnit.transform.localPosition;
			var bgBlackBasePosition = bgBlack.transform.localPosition;

			// Paired with RemoveEnemyAttackedUnitHandler after the last skill, so the handler
			// covers every scripted attack in between.
			SetEnemyAttackedUnitHandler ();
			// No portrait is shown until the BlackOut object has gone inactive.
			while (BlackOut.Instance.gameObject.activeSelf) {
				yield return null;
			}
		
			// Every dialogue beat follows the same order: Show a base and face on a side, Animate
			// it in, start the voice, yield on M, then fade out and Hide.
			Show ("Right", rin_base, rin_angry01);
			yield return Animate ("Right", "moveinright");
			SoundManager.Instance.PlayStoryVoice ("231");
			yield return M (rin, "むおー！\n王女の底力を見せてやるー！");
			yield return Animate ("Right", "fadeout");
			Hide ("Right");
		
		
		
			Show ("Left", a_img, null);
			yield return Animate ("Left", "moveinleft", 2f);
			SoundManager.Instance.PlayStoryVoice ("5300");
			yield return M (enemy, "……。\nなんだ、威勢のいいのがいるな。");
			yield return Animate ("Left", "fadeout");
			Hide ("Left");
		
			Show ("Right", rin_base, rin_angry01);
			yield return Animate ("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice ("232");
			yield return M (rin, "うおおおおおお！", 24);

			yield return Animate ("Right", "fadeout");
			Hide ("Right");


			yield return HideMessageWindow ();

			yield return new WaitForSeconds (1f);

			// Keeps x and y but sets z to -100 for both units and -50 for bgBlack; bgBlack starts
			// at alpha 0 and TweenAlpha raises it to 1 over 0.2 seconds.
			rineUnit.transform.localPosition = new Vector3 (rineUnitBasePosition.x, rineUnitBasePosition.y, -100f);
			enemyUnit.transform.localPosition = new Vector3 (enemyUnitBasePosition.x, enemyUnitBasePosition.y, -100f);
			bgBlack.transform.localPosition = new Vector3 (bgBlackBasePosition.x, bgBlackBasePosition.y, -50f);
			bgBlack.GetComponent<UIPanel> ().alpha = 0;
			bgBlack.SetActive (true);
			TweenAlpha.Begin (bgBlack, 0.2f, 1f);

			// Close-up timing: 0.6 s, SE025 with the special action, then 1 s, an optional 1.5 s,
			// the attack motion, 1.1 s, SE083, 1.5 s and a 0.2 s fade; that is 5.9 s with
			// BackEffectActive and 4.4 s without it.
			yield return new WaitForSeconds (0.6f);
			SoundManager.Instance.PlaySE ("SE025");
			rineUnitObject.StartSpecialAction ();
			yield return new WaitForSeconds (1f);
			// The skill effect coroutine is started without waiting on it; the extra 1.5 s wait,
			// which runs only with this option on, delays the attack motion until after the
			// effect.
			if (Models.EnviromentOption.GetInstance ().BackEffectActive) {
				StartCoroutine (rineUnitObject.showUseSkillEffect ());
				yield return new WaitForSeconds (1.5f);
			}
			rineUnitObject.moveManager.SetAttackMotion ();

			yield return new WaitForSeconds (1.1f);

			SoundManager.Instance.PlaySE ("SE083");
			yield return new WaitForSeconds (1.5f);
			TweenAlpha.Begin (bgBlack, 0.2f, 0f);
			yield return new WaitForSeconds (0.2f);

			// bgBlack is deactivated only after the 0.2 s wait, so the fade to alpha 0 is seen
			// before the positions are restored.
			bgBlack.SetActive (false);
			rineUnit.transform.localPosition = rineUnitBasePosition;
			enemyUnit.transform.localPosition = enemyUnitBasePosition;
			bgBlack.transform.localPosition = bgBlackBasePosition;
			rineUnitObject.moveManager.SetWaitMotion ();

			yield return new WaitForSeconds (1.3f);

			// The BGM fade-out runs in parallel with the dialogue; FadeInBGM("EventBattle") later
			// restarts music in the same way.
			StartCoroutine (SoundManager.Instance.FadeOutBGM ());

			yield return ShowMessageWindow ();

			Show ("Right", rin_base, rin_surprise01);
			yield return Animate ("Right", "fadein");
			ChangeSpriteAnimationType(rineUnitStatus, "wait");
			SoundManager.Instance.PlayStoryVoice ("5301");
			yield return M (rin, "お？");

			SoundManager.Instance.PlaySE ("SE075");
			yield return SpriteAnimation ("SmokePuf", 12, false);


			Show ("Right", rin_base, rin_shock);
			yield return new WaitForSeconds (1f);
			yield return Animate ("Right", "fadeout");
			Hide ("Right");

			Show ("Left", a_img, null);
			yield return Animate ("Left", "fadein");
			SoundManager.Instance.PlayStoryVoice ("5302");
			yield return M (enemy, "何をしても無駄だ。\nもはやマギアブレイクは成った。\n貴様ら悪魔の魔法は全て封じた。");
			yield return Animate ("Left", "fadeout");
			Hide ("Left");

			StartCoroutine (SoundManager.Instance.FadeInBGM ("EventBattle"));


			// Stops auto play, then slides the message window to local y -260 over 0.5 s with an
			// EndMoveWindow callback; the 0.7 s wait lets that tween finish before the enemy
			// skill.
			StopAutoPlay();
			HideMessageWindow (iTween.Hash (
			     "y", -260,
			     "time", 0.5f,
			     "islocal", true,
			     "oncomplete", "EndMoveWindow",
			     "oncompletetarget", this.gameObject));
			yield return new WaitForSeconds(0.7f);
			
			// 攻撃 
			NextDamageList = new List<double> () {
				0.3, 1.1, 1.1, 1.1, 1.1, 0.3
			};
			yield return EnemySkillToUnit (enemyUnitStatus);
			
			yield return new WaitForSeconds(0.3f);
			
			// Auto play is stopped again and the script waits 0.7 s after the skill before the
			// window returns.
			StopAutoPlay();
			yield return new WaitForSeconds(0.7f);
			yield return ShowMessageWindow();

			Show ("Right", asmo_base, asmo_angry);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("376");
			yield return M(asmo, "マギアブレイク……？\n魔法そのものの、破壊……！？");
			
			Show ("Right", rin_base, rin_komaru01);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("233");
			yield return M(rin, "ぐぬぬぬぬ……。\n私も魔法が使えない……。");
			
			Show ("Right", rin_base, rin_angry01);
			// Jump is not awaited, so the hop plays while the line below is shown.
			Jump ("Right", 10, 0.1f);
			SoundManager.Instance.PlayStoryVoice("5303");
			yield return M(rin, "どうして敵は使えるのだ！\nそんなのずるいのだー！");
			
			Show ("Right", asmo_base, asmo_lonely);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("370");
			yield return M(asmo, "ダメ……私も使えない。\nでも、このままじゃ、みんなが……！");
			
			Show ("Right", rin_base, rin_komaru01);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("234");
			yield return M(rin, "ふっ！\u3000んぐっ！\u3000にゃあああ！\nううう……。\n魔力が、全然みなぎってこない……。");
			
			yield return Animate ("Right", "fadeout");
			Hide ("Right");
			
			Show ("Left", a_img, null);
			yield return Animate ("Left", "fadein");
			SoundManager.Instance.PlayStoryVoice("5304");
			yield return M (enemy, "残念だが……これで終局だ！");
			yield return Animate ("Left", "fadeout");
			Hide ("Left");

			// リィネさん単体ボコボコ
			yield return HideMessageWindow();
			// Only the first two entries are non-zero (0.45 and 0.5), and the remaining four are
			// 0.
			NextDamageList = new List<double> () {
				0.45, 0.5, 0, 0, 0, 0
			};
			yield return EnemySkillToUnit (enemyUnitStatus);

			
			yield return ShowMessageWindow();

			Show ("Right", asmo_base, asmo_lonely);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("215");
			yield return M(asmo, "もう…ダメ…！！");
			
			// 魔法の暴発
			yield return Animate ("Right", "fadeout");
			Hide ("Right");


			SoundManager.Instance.PlaySE ("SE037");

			yield return HideMessageWindow();

			yield return Flash(0.3f, 0.3f);

			// MP is changed in two steps: 10 after the first flash and 90 after the later double
			// flash.
			asmoUnitStatus.UpdateMp (10);
			
			yield return new WaitForSeconds (1.2f);
			
			yield return ShowMessageWindow();

			Show ("Right", asmo_base, asmo_surprise);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("371");
			yield return M(asmo, "魔王さま！？\nいまの力は何ですか……？");
			SoundManager.Instance.PlayStoryVoice("210");
			yield return M(asmo, "魔王さまっ…！？");
			
			
			Show ("Right", asmo_base, asmo_angry);
			SoundManager.Instance.PlayStoryVoice("372");
			yield return M(asmo, "魔王さまに触れると魔力が戻った…？\nすみません！\u3000魔王さま、失礼します！");
			
			yield return Animate("Right", "fadeout");
			Hide ("Right");
			yield return HideMessageWindow ();
			yield return Flash(0.3f, 0.3f);

			yield return new WaitForSeconds (0.1f);
			yield return Flash(0.3f, 0.3f);

			asmoUnitStatus.UpdateMp (90);

			yield return new WaitForSeconds (2.5f);
			// アスモ覚醒

			yield return ShowMessageWindow();
			
			Show ("Right", rin_base, rin_surprise01);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("235");
			yield return M(rin, "アスモ！\nお前、魔力が戻ったのか！？");
			
			Show ("Right", asmo_base, asmo_angry);
			// The second Show on the same side replaces the base with asmo_redeye and passes a
			// null face, then fades in over 3 s.
			Show ("Right", asmo_redeye, null);
			yield return Animate("Right", "fadein", 3f);
			SoundManager.Instance.PlayStoryVoice("373");
			yield return M(asmo, "覚悟しなさい！");

			yield return Animate("Right", "fadeout");
			Hide ("Right");
			yield return HideMessageWindow();




			yield return new WaitForSeconds (1f);
			// All six entries are 0.8 for the final UnitSkillToEnemy call.
			NextDamageList = new List<double> () {
				0.8, 0.8, 0.8, 0.8, 0.8, 0.8
			};
			yield return UnitSkillToEnemy (asmoUnitStatus);
			// The handler is removed before the 0.5 s pause and the scene hand-off, so no later
			// enemy attack reaches it.
			RemoveEnemyAttackedUnitHandler ();
			yield return new WaitForSeconds(0.5f);
			
			// The default pre-transition coroutine is waited on in full before GoNextScene is
			// called.
			yield return StartCoroutine (ProcessBeforeGoNextFromTutorialDefault ());
			
			GoNextScene ();
			
		}

	}
}
