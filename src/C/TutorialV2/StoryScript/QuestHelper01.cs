/*
 * Walks the player through choosing a helper before battle. Asmodeus speaks three voiced lines
 * from the Right slot, the message window is hidden, and an arrow with info text asks the player
 * to tap her. StoryInit sets the inherited flags. StartAnimation turns the dummy footer off, loads
 * the atlas and sprites, runs the dialogue, and then polls until arrow is null or inactive.
 * clickArrowBtn, named by string in ShowArrow, deactivates the clicked object and sends
 * SelectHelper to TutorialQuestHelperController on the scene controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
	public class QuestHelper01 : TutorialV2StoryBase
	{
		/// <summary>
		/// These are inherited flags; only NoSkipBtn is set true.
		/// </summary>
		public override void StoryInit()
		{
			NoNoTapShield = false;
			NoMessageWin = false;
			NoSkipBtn = true;
		}

		public override IEnumerator StartAnimation()
		{
			// ボイス
			VoiceIds = new List<string> { "599", "602", "5330"};
			// The footer is switched off before the atlas wait, so it is already gone when the
			// dialogue starts.
			StoryController.DummyFooter.SetActive(false);
			// アトラス
			AtlasList = new List<string>{
				"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty
			};
			// Every Image call below passes Atlas, so this load is awaited first; only the first
			// of the five AtlasList slots is named.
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
			// Assigned after the sprites are built and before the first Show.
			DefaultOffset = new Vector2(0f, -94f);

			// ストーリー進行
			yield return ShowMessageWindow();
			// The window is shown and awaited just before Asmodeus fades in, so the first line
			// starts only after both have finished.
			Show("Right", asmo_base, asmo_angry, false);
			yield return Animate("Right", "fadein");
			SoundManager.Instance.PlayStoryVoice("599");
			yield return M(asmo, "この道の先から何者かの気配がします。\n戦闘に備えましょう。", 15, 0.025f);

			// No Animate follows this Show or the next one, so the face changes between lines
			// without any awaited fade.
			Show("Right", asmo_base, asmo_normal, false);
			// Voices play by id in the order 599, 5330, 602, which is not the order VoiceIds lists
			// them.
			SoundManager.Instance.PlayStoryVoice("5330");
			yield return M(asmo, "戦闘時には魔王さまの仲間を\n1人呼ぶことが出来ます。", 15, 0.025f);
			Show("Right", asmo_base, asmo_smile, false);
			SoundManager.Instance.PlayStoryVoice("602");
			yield return M(asmo, "今回は私を選んで下さい。", 15, 0.025f);
			// The fade-out is awaited before Hide clears the Right slot.
			yield return Animate("Right", "fadeout");
			Hide("Right");
			
			// The parameterless hide is awaited, so the arrow appears only after it finishes.
			yield return HideMessageWindow();

			// 矢印
			// arrowPos やじるしの位置
			// arrowRos やじるしの回転角
			// arrowScc やじるしの大きさ
			Vector3 arrowPos = new Vector3(-100, 45f, 0f);
			// The arrow at (-100, 45) has no rotation and scale 1.
			Vector3 arrowRos = new Vector3(0f, 0f, 0f);
			float arrowScc = 1f;
			Vector3 fingerOffset = new Vector3(1.62f, 0.54f, 0f);
			Vector3 fingerSource = new Vector3(5.05f, 1.28f, 0f);
			// The string clickArrowBtn matches the coroutine below.
			ShowArrow(arrowPos, arrowRos, arrowScc, fingerOffset, fingerSource, "clickArrowBtn", "OnClick", string.Empty);
			
			// テキスト
			ShowInfoText("アスモデウスをタップして\n一緒に戦いに行こう!", 20f, 30f);
			
			// These three objects are switched off for the wait below and are not switched back on
			// in this class.
			MessageWindow.SetActive(false);
			StoryController.NoTapShield.SetActive(false);
			StoryController.Overlay.SetActive(false);
			
			// Checks once per frame and lets StartAnimation return once arrow is null or inactive.
			while (arrow != null && arrow.activeSelf)
			{
				yield return null;
			}


		}


		/// <summary>
		/// Deactivates the clicked object before calling the controller, so the waiting loop can
		/// end on its next frame when this is the watched arrow.
		/// </summary>
		IEnumerator clickArrowBtn(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
			
			// GetComponent gives null if the component is missing, and SendMessage would then
			// throw; otherwise SelectHelper is called by name on the controller's GameObject.
			TutorialQuestHelperController QuestHelper = StoryController.SceneController.GetComponent<TutorialQuestHelperController>();
			QuestHelper.SendMessage("SelectHelper");
			// All work is done before this single yield.
			yield return null;
		}
	}
}
