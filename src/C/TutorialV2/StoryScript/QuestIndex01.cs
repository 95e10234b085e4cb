/*
 * Runs the tutorial dialogue on the quest index scene, then makes the player tap the way forward,
 * moves the unit there and advances the tutorial. StoryInit sets the inherited flags and turns the
 * marquee off. StartAnimation loads the atlas and sprites, shows the footer and message window,
 * and plays six voiced lines between Rin and Asmodeus on the Center and Right slots. It then
 * slides the window away, shows the arrow and info text, and polls until the arrow is gone.
 * clickArrowBtn fetches the GameObject for spot "1", clears the tutorial UI and asks
 * TutorialQuestIndexController to move the unit there. MoveUnit's callback unitMoveEnd then calls
 * GoNextScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


// おしえるシーン名と、クラス名を一致させること
namespace C.TutorialV2.StoryScript
{
	public class QuestIndex01 : TutorialV2StoryBase
	{

		/// <summary>
		/// Inherited flags; only NoSkipBtn is set true.
		/// </summary>
		public override void StoryInit()
		{
			NoNoTapShield = false;
			NoMessageWin = false;
			NoSkipBtn = true;
			// The marquee is toggled off here, during init, rather than inside StartAnimation.
			ToggleMarquee(false);
		}

		/// <summary>
		/// Coroutine: each yield return waits for that fade, line, window move or wait before the
		/// next step runs.
		/// </summary>
		public override IEnumerator StartAnimation()
		{
			// ボイス
			VoiceIds = new List<string> { "77", "104", "191", "214", "255", "384", "5331", "5332" };
			// アトラス
			AtlasList = new List<string>{
				"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty
			};
			// The Image calls below pass Atlas, so the load is awaited first.
			yield return StartCoroutine(InitAtlas());

			// キャラクター
			var asmo = Character("アスモデウス", "ffffff");
			var rin = Character("リィネ", "ffffff");

			// 顔・立ち絵
			Vector2 bg_size = new Vector2(320f, 265f);
			// card_size is used for the base sprites, face_size for Rin's faces, face_size2 for
			// Asmodeus's faces and face_size3 for Magi's faces.
			Vector2 card_size = new Vector2(250f, 230f);
			Vector2 card_size2 = new Vector2(320f, 230f);
			Vector2 card_size3 = new Vector2(240f, 240f);
			Vector2 card_size4 = new Vector2(350f, 250f);
			Vector2 card_size5 = new Vector2(240f, 240f);
			Vector2 face_size = new Vector2(70f, 63f);
			Vector2 face_size2 = new Vector2(60f, 50f);
			Vector2 face_size3 = new Vector2(30f, 30f);
			var asmo_base = Image("asmo_base", card_size, Atlas);
			var asmo_redeye = Image("asmo_redeye", card_size, Atlas);
			var asmo_normal = Image("asmo_normal", face_size2, Atlas);
			var asmo_angry = Image("asmo_angry", face_size2, Atlas);
			var asmo_lonely = Image("asmo_lonely", face_size2, Atlas);
			var asmo_sad = Image("asmo_sad", face_size2, Atlas);
			var asmo_shy = Image("asmo_shy", face_size2, Atlas);
			var asmo_shyero = Image("asmo_shyero", face_size2, Atlas);
			var asmo_smile = Image("asmo_smile", face_size2, Atlas);
			var asmo_surprise = Image("asmo_surprise", face_size2, Atlas);
			var asmo_zitome = Image("asmo_zitome", face_size2, Atlas);
			var asmo_kiss = Image("asmo_kiss", face_size2, Atlas);
			var magi_base = Image("magi_base", card_size, Atlas);
			var magi_normal = Image("magi_normal", face_size3, Atlas);
			var magi_angry = Image("magi_angry", face_size3, Atlas);
			var magi_kirari = Image("magi_kirari", face_size3, Atlas);
			var magi_komaru = Image("magi_komaru", face_size3, Atlas);
			var magi_niyari = Image("magi_niyari", face_size3, Atlas);
			var magi_sad = Image("magi_sad", face_size3, Atlas);
			var magi_shy = Image("magi_shy", face_size3, Atlas);
			var magi_smile = Image("magi_smile", face_size3, Atlas);
			var magi_surprise = Image("magi_surprise", face_size3, Atlas);
			var magi_zitome = Image("magi_zitome", face_size3, Atlas);
			var magi_ase = Image("magi_ase", face_size3, Atlas);
			var rin_base = Image("rine_base", card_size, Atlas);
			var rin_nomal = Image("nomal", face_size, Atlas);
			var rin_angry01 = Image("angry01", face_size, Atlas);
			var rin_angry02 = Image("angry02", face_size, Atlas);
			var rin_ase = Image("ase", face_size, Atlas);
			var rin_kira01 = Image("kira01", face_size, Atlas);
			var rin_kira02 = Image("kira02", face_size, Atlas);
			var rin_komaru01 = Image("komaru01", face_size, Atlas);
			var rin_komaru02 = Image("komaru02", face_size, Atlas);
			var rin_komaru03 = Image("komaru03", face_size, Atlas);
			var rin_other01 = Image("other01", face_size, Atlas);
			var rin_other02 = Image("other02", face_size, Atlas);
			var rin_sad01 = Image("sad01", face_size, Atlas);
			var rin_sad02 = Image("sad02", face_size, Atlas);
			var rin_sad03 = Image("sad03", face_size, Atlas);
			var rin_sad04 = Image("sad04", face_size, Atlas);
			var rin_shock = Image("shock", face_size, Atlas);
			var rin_smile01 = Image("smile01", face_size, Atlas);
			var rin_smile02 = Image("smile02", face_size, Atlas);
			var rin_strong = Image("strong", face_size, Atlas);
			var rin_surprise01 = Image("surprise01", face_size, Atlas);
			var rin_surprise02 = Image("surprise02", face_size, Atlas);
			var rin_tere01 = Image("tere01", face_size, Atlas);
			var rin_tere02 = Image("tere02", face_size, Atlas);
			var rin_tere03 = Image("tere03", face_size, Atlas);

			// The footer is switched on before the window appears, and nothing in this class
			// switches it off again.
			StoryController.DummyFooter.SetActive(true);
			DefaultOffset = new Vector2(0f, -94f);
			// Showing the window is awaited before Rin fades in.
			yield return ShowMessageWindow();

			Show("Center", rin_base, rin_strong, false);
			yield return Animate("Center", "fadein");
			SoundManager.Instance.PlayStoryVoice("104");
			yield return M(rin, "この魔王軍の名前を\nまた魔界中に知らしめるぞ！", 15, 0.025f);
			// Rin's move left is awaited, then Scene re-issues the Center slot with the tere03
			// face before Asmodeus enters on the Right.
			yield return Animate("Center", "moveleft");
			Scene("Center", rin_base, rin_tere03);

			Show("Right", asmo_base, asmo_smile, false);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("5331");
			yield return M(asmo, "ふふっ。\nリィネ様にも魔力が戻ったようですね。", 15, 0.025f);
			Scene("Right", asmo_base, asmo_smile);

			Show("Center", rin_base, rin_komaru02, false);
			SoundManager.Instance.PlayStoryVoice("77");
			yield return M(rin, "よ、良いか！\u3000あれは緊急事態！\n魔力を取り戻すために、しかたなくだぞ！\nいつも、あ、あんなこと許すと思ったら、\n大間違いだぞ！", 15, 0.025f);
			// Center is faded out and hidden, leaving only Asmodeus on the Right for her next two
			// lines.
			yield return Animate("Center", "fadeout");
			Hide("Center");

			// No Animate follows this Show, so the face changes without an awaited fade.
			Show("Right", asmo_base, asmo_zitome, false);
			SoundManager.Instance.PlayStoryVoice("5332");
			yield return M(asmo, "……。", 15, 0.025f);

			Show("Right", asmo_base, asmo_smile, false);
			SoundManager.Instance.PlayStoryVoice("384");
			yield return M(asmo, "コホン。\nともかく、仲間を探しに行きましょう。", 15, 0.025f);
			yield return Animate("Right", "fadeout");
			Hide("Right");

			// Rin re-enters Center with a fresh fadein after Right is hidden, so her closing line
			// is shown alone.
			Show("Center", rin_base, rin_strong, false);
			yield return Animate("Center", "fadein");
			SoundManager.Instance.PlayStoryVoice("255");
			yield return M(rin, "みんな、何をしている！\n早くしないと置いていくのだぞー！", 15, 0.025f);
			yield return Animate("Center", "fadeout");
			Hide("Center");

			// Auto-play is stopped before the window leaves and the tap step begins.
			StopAutoPlay();
			// Here the slide takes 1 s, which is the same as the wait below, so the arrow appears
			// just as the tween should end, with no margin.
			HideMessageWindow(iTween.Hash("y", -260, "time", 1f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", gameObject));
			yield return new WaitForSeconds(1f);
			
			Vector3 arrowPos = new Vector3(86f, -19f, 0f);
			// Turned 222° about z at (86, -19), at scale 1; the finger offset alone carries a z of
			// -10.
			Vector3 arrowRos = new Vector3(0f, 0f, 222f);
			float arrowScc = 1f;
			Vector3 fingerOffset = new Vector3(0f, 1.1f, -10f);
			Vector3 fingerSource = new Vector3(1.5f, 1.5f, 0f);
			// The returned object is kept for the wait loop, and the string clickArrowBtn matches
			// the coroutine below.
			GameObject arrow = ShowArrow(arrowPos, arrowRos, arrowScc, fingerOffset, fingerSource, "clickArrowBtn", "OnClick", string.Empty);

			ShowInfoText("行き先をタップして\n移動しよう!", -40f, -10f);

			// The arrow stays active through the 0.3 s delay in clickArrowBtn, so StartAnimation
			// keeps running until the arrow is switched off there.
			while (arrow != null && arrow.activeSelf)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Fetches the target before the delay, then clears the tutorial UI and starts the unit
		/// move; the scene change happens later, in unitMoveEnd.
		/// </summary>
		IEnumerator clickArrowBtn(GameObject clickedArrow)
		{
			// GetComponent gives null if the component is missing, and the getdRoadIconGo call
			// would then throw.
			TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
			// The spot is looked up by the key "1" in Models.SpotStructure, and its GameObject is
			// obtained from the controller.
			var spot = Models.SpotStructure.Get("1");
			GameObject target = QuestIndex.getdRoadIconGo(spot);
			// A 0.3 s pause with the arrow still showing, before any UI is cleared.
			yield return new WaitForSeconds(0.3f);
			
			// The arrow, info text, skip button and overlay are turned off together before the
			// move starts.
			clickedArrow.SetActive(false);
			OffInfoText();
			SkipBtn.SetActive(false);
			Overlay.SetActive(false);
			// The target's local position is read after the delay, and this line throws if
			// getdRoadIconGo returned null.
			Vector3 tgtPos = target.transform.localPosition;
			// MoveUnit receives the callback name unitMoveEnd, the target and this GameObject; the
			// name must match the method below.
			QuestIndex.MoveUnit(tgtPos, "unitMoveEnd", target, gameObject);
			yield return null;
		}


		/// <summary>
		/// Reached through the name passed to MoveUnit; its only step is GoNextScene.
		/// </summary>
		void unitMoveEnd(GameObject go)
		{
			//	次のシーンへ
			GoNextScene();
		}
	}
}
