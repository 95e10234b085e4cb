/*
 * Teaches targeting, normal attacks and skill flicks through one coroutine that mixes dialogue
 * with steps the player performs. The setup matches QuestBattle01: fill VoiceIds and AtlasList,
 * wait for QuestBattleMain to load, then build the speakers and portraits. Each guided step shows
 * an arrow or finger whose handler name is passed as a string, so setTarget and normalAttack are
 * found by name and must keep those names. Each handler hides the arrow it receives, and that ends
 * the wait loop after ShowArrow. Play phases hide the message window, shields and overlay, then
 * wait until DefaultSceneStateAction becomes null; the final phase ends when every enemy is dead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.TutorialV2;

namespace C.TutorialV2.StoryScript
{
	public class QuestBattle02 : TutorialV2StoryBase
	{
		public QuestBattle02 ()
		{
		}
		
		/// <summary>
		/// Uses the same flag values as QuestBattle01.
		/// </summary>
		override public void StoryInit ()
		{
			NoNoTapShield = false;
			NoMessageWin = false;
			NoSkipBtn = true;
		}

		override public IEnumerator StartAnimation ()
		{
			// Holds the 12 ids passed to PlayStoryVoice below, each played once; keep this list in
			// step with the dialogue.
			VoiceIds = new List<string> () {
				"192", "383", "611", "612", "613", "614", "616", "617", "618", "619", "631", "5305",
			};

			AtlasList = new List<string> () {
				"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty
			};


			// The first loop waits only until QuestBattleMain exists, so the view flag can be
			// written before loading ends; the second loop waits for resourceManager.endLoad.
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
			
			// Only card_size, face_size and face_size2 size the portraits below; card_size4 is
			// smaller than in QuestBattle01.
			var bg_size = new UnityEngine.Vector2 (320f, 265f);
			var card_size = new UnityEngine.Vector2 (250f, 230f);
			var card_size2 = new UnityEngine.Vector2 (320f, 230f);
			var card_size3 = new UnityEngine.Vector2 (240f, 240f);
			var card_size4 = new UnityEngine.Vector2 (350f, 250f);
			var card_size5 = new UnityEngine.Vector2 (240f, 240f);
			var face_size = new UnityEngine.Vector2 (70f, 63f);
			var face_size2 = new UnityEngine.Vector2 (60f, 50f);
			var face_size3 = new UnityEngine.Vector2 (30f, 30f);
			
			var asmo_base = Image ("asmo_base", card_size, Atlas);
			var asmo_redeye = Image ("asmo_redeye", card_size, Atlas);
			var asmo_Normal = Image ("asmo_normal", face_size2, Atlas);
			var asmo_angry = Image ("asmo_angry", face_size2, Atlas);
			var asmo_lonely = Image ("asmo_lonely", face_size2, Atlas);
			var asmo_sad = Image ("asmo_sad", face_size2, Atlas);
			var asmo_shy = Image ("asmo_shy", face_size2, Atlas);
			var asmo_shyero = Image ("asmo_shyero", face_size2, Atlas);
			var asmo_smile = Image ("asmo_smile", face_size2, Atlas);
			var asmo_surprise = Image ("asmo_surprise", face_size2, Atlas);
			var asmo_zitome = Image ("asmo_zitome", face_size2, Atlas);
			var asmo_kiss = Image ("asmo_kiss", face_size2, Atlas);
			
			
			var rin_base = Image ("rine_base", card_size, Atlas);
			var rin_nomal = Image ("nomal", face_size, Atlas);
			var rin_angry01 = Image ("angry01", face_size, Atlas);
			var rin_angry02 = Image ("angry02", face_size, Atlas);
			var rin_ase = Image ("ase", face_size, Atlas);
			var rin_kira01 = Image ("kira01", face_size, Atlas);
			var rin_kira02 = Image ("kira02", face_size, Atlas);
			var rin_komaru01 = Image ("komaru01", face_size, Atlas);
			var rin_komaru02 = Image ("komaru02", face_size, Atlas);
			var rin_komaru03 = Image ("komaru03", face_size, Atlas);
			var rin_other01 = Image ("other01", face_size, Atlas);
			var rin_other02 = Image ("other02", face_size, Atlas);
			var rin_sad01 = Image ("sad01", face_size, Atlas);
			var rin_sad02 = Image ("sad02", face_size, Atlas);
			var rin_sad03 = Image ("sad03", face_size, Atlas);
			var rin_sad04 = Image ("sad04", face_size, Atlas);
			var rin_shock = Image ("shock", face_size, Atlas);
			var rin_smile01 = Image ("smile01", face_size, Atlas);
			var rin_smile02 = Image ("smile02", face_size, Atlas);
			var rin_strong = Image ("strong", face_size, Atlas);
			var rin_surprise01 = Image ("surprise01", face_size, Atlas);
			var rin_surprise02 = Image ("surprise02", face_size, Atlas);
			var rin_tere01 = Image ("tere01", face_size, Atlas);
			var rin_tere02 = Image ("tere02", face_size, Atlas);
			var rin_tere03 = Image ("tere03", face_size, Atlas);
			
			// DefaultOffset is set before ChangeTutorialSceneState, in the same order as
			// QuestBattle01.
			DefaultOffset = new Vector2 (0f, -94f);
			yield return ChangeTutorialSceneState ();
			
			while (BlackOut.Instance.gameObject.activeSelf) {
				yield return null;
			}

			//ステージ
			Show ("Right", asmo_base, asmo_angry);
			yield return Animate ("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice ("611");
			yield return M (asmo, "魔王さま。久しぶりの前線指揮ですね。\n私達への命令の方法は覚えていますか？");
			SoundManager.Instance.PlayStoryVoice ("612");
			yield return M (asmo, "狙いたい敵を選んでから……");
			yield return Animate ("Right", "fadeout");
			Hide ("Right");
			yield return HideMessageWindow ();


			// The string "setTarget" names the method on this class that the OnClick message
			// calls; renaming that method without changing this string breaks the step.
			arrow = ShowArrow (
				new Vector3 (-65f, 60, 0f), 
				new Vector3 (0, 0, 0),
				1f,
				new Vector3 (0, 1.57f, -10),
				new Vector3 (2.47f, 2.11f, 0),
				"setTarget", "OnClick");
			ShowInfoText ("狙いたい敵をタップして\n攻撃対象を固定しよう！", -60f, 0f);
			
			// The loop ends when the arrow is destroyed or set inactive; setTarget deactivates the
			// object it receives.
			while (arrow != null && arrow.activeSelf) {
				yield return null;
			}
			
			OffInfoText ();

			yield return ShowMessageWindow ();



			Show ("Right", asmo_base, asmo_angry);
			yield return Animate ("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice ("613");
			yield return M (asmo, "攻撃させたい悪魔をタップすると\n攻撃命令が悪魔に伝わります。");
			SoundManager.Instance.PlayStoryVoice ("614");
			yield return M (asmo, "では、私にタップして、\n攻撃命令を出して下さい！");
			yield return Animate ("Right", "fadeout");
			Hide ("Right");

			StopAutoPlay();
			HideMessageWindow (iTween.Hash (
			     "y", -260,
			     "time", 0.5f,
			     "islocal", true,
			     "oncomplete", "EndMoveWindow",
			     "oncompletetarget", this.gameObject));
			yield return new WaitForSeconds(0.7f);
			
			// normalAttack only hides the arrow; the attack itself is started after this loop by
			// AttackToEnemy.
			arrow = ShowArrow (
				new Vector3 (1f, -140, 0f), 
				new Vector3 (0, 0, 210),
				1f,
				new Vector3 (-0.63f, 1.52f, -10),
				new Vector3 (3.1f, 2.15f, 0),
				"normalAttack", "OnClick");
			ShowInfoText ("アスモデウスをタップして\n敵を攻撃してみよう！", 0f, -80f);
			
			while (arrow != null && arrow.activeSelf) {
				yield return null;
			}
			
			OffInfoText ();
			
			// 攻撃 
			
			SoundManager.Instance.PlaySE ("SE010");
			
			// All six entries are 3 for this first scripted attack.
			NextDamageList = new List<double> () {
				3, 3, 3, 3, 3, 3
			};
			// The unit in position 5 is taken as asmo; AttackToEnemy does not yield, so the loop
			// below waits for DefaultSceneStateAction to become null.
			var asmoUnitStatus = GetUnitStatusByPosition (5);
			AttackToEnemy (asmoUnitStatus);
			while (DefaultSceneStateAction != null) {
				yield return null;
			}
			yield return ChangeTutorialSceneState();

			yield return ShowMessageWindow();
			Show("Right", asmo_base, asmo_angry);
			yield return Animate ("Right", "fadein");
			
			SoundManager.Instance.PlayStoryVoice ("192");
			yield return M (asmo, "このレベルの敵。\nいくら来ようと魔王さまの\n敵じゃない……。");
			Show ("Right", asmo_base, asmo_smile);
			SoundManager.Instance.PlayStoryVoice ("5305");
			yield return M (asmo, "敵を攻撃すると\nMPを奪うことが出来ます。");
			SoundManager.Instance.PlayStoryVoice ("383");
			yield return M (asmo, "MPを貯めると魔力が覚醒します。");
			Show ("Right", asmo_base, asmo_angry);
			SoundManager.Instance.PlayStoryVoice ("616");
			yield return M (asmo, "さぁ魔王様、\n敵を全て倒しましょう！");
			yield return Animate ("Right", "fadeout");
			Hide ("Right");
			
			StopAutoPlay();
			HideMessageWindow (iTween.Hash (
			     "y", -260,
			     "time", 0.5f,
			     "islocal", true,
			     "oncomplete", "EndMoveWindow",
			     "oncompletetarget", this.gameObject));
			yield return new WaitForSeconds(0.7f);
			
			
			// The NextDamageList is set before the message window, tap shield and overlay are
			// turned off, so it is in place when the player starts attacking.
			NextDamageList = new List<double> () {
				2, 2, 2, 2, 2, 2
			};
			MessageWindow.SetActive (false);
			StoryController.NoTapShield.SetActive (false);
			StoryController.Overlay.SetActive (false);

			while (DefaultSceneStateAction != null) {
				yield return null;
			}
			yield return ChangeTutorialSceneState();
			
			// Only the message window and tap shield come back here; the overlay stays off.
			MessageWindow.SetActive (true);
			StoryController.NoTapShield.SetActive (true);

			// MP回復
			var i = 0;
			while (i < QuestBattleMain.battle.OwnUnitStatuses.Count) {
				QuestBattleMain.battle.OwnUnitStatuses [i].UpdateMp(100);
				i++;
			}
			yield return ShowMessageWindow ();
			Show ("Right", rin_base, rin_strong);
			yield return Animate ("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice ("631");
			yield return M (rin, "あのドラゴンが敵の親玉か！？\n肩慣らしには丁度良いな！");

			// The fadeout has no Hide, because the next Show reuses the Right slot at once.
			yield return Animate("Right", "fadeout");
			Show ("Right", asmo_base, asmo_angry);
			yield return Animate ("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice ("617");
			yield return M (asmo, "先ほどの戦いでMAXになった\nMPを使いましょう。");

			SoundManager.Instance.PlayStoryVoice ("618");
			yield return M (asmo, "悪魔を長押ししてから……\n横にフリックさせることで、\nスキルを唱えることが出来ます。");
			SoundManager.Instance.PlayStoryVoice ("619");
			yield return M (asmo, "では、スキル詠唱のご命令を！");
			yield return Animate("Right", "fadeout");
			Hide ("Right");
			
			StopAutoPlay();
			HideMessageWindow (iTween.Hash (
			     "y", -260,
			     "time", 0.5f,
			     "islocal", true,
			     "oncomplete", "EndMoveWindow",
			     "oncompletetarget", this.gameObject));
			yield return new WaitForSeconds(0.7f);
			// Control passes back to the player for the skill step, in the same way as the earlier
			// play phase.
			MessageWindow.SetActive (false);
			StoryController.NoTapShield.SetActive (false);
			StoryController.Overlay.SetActive (false);
			
			ShowInfoText ("悪魔を長押ししてから\nフリックしてみよう!", 0f, -134f);
			
			NextDamageList = new List<double> () {
				2, 2, 2, 2, 2, 2
			};
			// Two finger hints use FINGER_MENU_SKILL and an empty method name; the coroutine keeps
			// both references so it can destroy them at the end.
			var rineArrow = ShowFinger(
				new Vector3(-20,-90,0f), 
				new Vector3(0, 0, 0),
				1f,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				string.Empty, "OnClick", FINGER_MENU_SKILL);
			var asmoArrow = ShowFinger(
				new Vector3(140,-230,0f), 
				new Vector3(0, 0, 0),
				1f,
				new Vector3(0, 0, 0),
				new Vector3(0, 0, 0),
				string.Empty, "OnClick", FINGER_MENU_SKILL);
			
			// DefaultSceneStateAction must be non-null here, because both calls use it directly;
			// flicks are enabled and clicks disabled, so only skills can be used.
			DefaultSceneStateAction.EnableFlickMainButtons ();
			DefaultSceneStateAction.DisableClickMainButtons ();
			// The skill step ends only when battle.AllEnemyDead() is true; after that the info
			// text and both fingers are removed.
			while (! battle.AllEnemyDead ()) {
				yield return null;
			}
			OffInfoText ();
			Destroy (rineArrow);
			Destroy (asmoArrow);
				
		
		}
		/// <summary>
		/// Fixes the attack target to enemy index 0, then deactivates the clicked arrow to end the
		/// wait loop.
		/// </summary>
		void setTarget(GameObject clickedArrow){
			ChangeTargetEnemy (0);
			clickedArrow.SetActive (false);
		}

		/// <summary>
		/// Only deactivates the arrow, which lets the coroutine go on to the scripted attack.
		/// </summary>
		void normalAttack(GameObject clickedArrow){
			clickedArrow.SetActive (false);
		}

	}

}
