/*
 * Plays a short tutorial dialogue before the quest is confirmed, then hands control to the confirm
 * screen through one arrow tap. StoryInit sets the inherited flags. StartAnimation loads the
 * atlas, builds the characters and sprites, and runs three voiced lines across the Right and Left
 * slots. It then slides the message window away, shows the info text and arrow, and polls until
 * the arrow is gone. clickArrowBtn, named by string in the ShowArrow call, deactivates the clicked
 * object and sends onClickBtnSubmit to TutorialQuestConfirmController on the scene controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
	public class QuestConfirm02 : TutorialV2StoryBase
	{
		/// <summary>
		/// These are inherited flags; only NoSkipBtn is set true, while the tap-shield and
		/// message-window flags stay false.
		/// </summary>
		public override void StoryInit()
		{
			NoNoTapShield = false;
			NoMessageWin = false;
			NoSkipBtn = true;
		}


		/// <summary>
		/// Runs as a coroutine, so each yield return hands control back to Unity until that wait or
		/// nested step finishes, and the steps run strictly in the order written.
		/// </summary>
		public override IEnumerator StartAnimation()
		{
			// ボイス
			VoiceIds = new List<string> { "60", "89", "423"};
			// アトラス
			AtlasList = new List<string>{
				"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty
			};
			// Every Image call below passes Atlas, so this load is awaited first; AtlasList has
			// five slots, of which only the first is named.
			yield return StartCoroutine(InitAtlas());

			// キャラクター
			var asmo = Character("アスモデウス", "ffffff");
			var rin = Character("リィネ", "ffffff");
			var magi = Character("マギ", "ffffff");
			
			// 顔・立ち絵
			Vector2 bg_size = new Vector2(320f, 265f);
			// card_size is used for the three full-body base sprites, face_size for Rin's faces,
			// face_size2 for Asmodeus's faces and face_size3 for Magi's faces.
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
			// Assigned after all sprites exist and before the first Show call.
			DefaultOffset = new Vector2(0f, -94f);

			// ストーリー進行

			Show("Right", rin_base, rin_strong, false);
			// Each Animate is awaited, so the voice and the dialogue line only start once the fade
			// has finished.
			yield return Animate("Right", "fadein");
			// The voice is started just before M, so audio and text begin together; every M call
			// in this class passes the same 15 and 0.025f.
			SoundManager.Instance.PlayStoryVoice("60");
			yield return M(rin, "マギもパーティに\n編成しておいたぞ。", 15, 0.025f);

			// Scene re-issues Rin's current base and face on the Right before Magi is shown on the
			// Left.
			Scene("Right", rin_base, rin_strong);
			Show("Left", magi_base, magi_sad, false);
			yield return Animate("Left", "fadein");
			SoundManager.Instance.PlayStoryVoice("423");
			yield return M(magi, "あうう…。\nお役にたてるかわかりませんが、\n頑張るです。", 15, 0.025f);

			Scene("Left", magi_base, magi_sad);
			// No Animate follows this Show, so unlike the earlier two Shows no fade is awaited
			// before the voice and line.
			Show("Right", rin_base, rin_angry02, false);
			SoundManager.Instance.PlayStoryVoice("89");
			yield return M(rin, "次回のバトルから、\nパーティ編成は魔王さまに任せるのだ。", 15, 0.025f);
			// Right fades out before Left, each awaited in turn, and only after both fades are the
			// two slots hidden.
			yield return Animate("Right", "fadeout");
			yield return Animate("Left", "fadeout");
			Hide("Right");
			Hide("Left");

			// Auto-play is stopped before the window leaves and the tap-driven step begins.
			StopAutoPlay();
			// iTween moves the window to local y -260 over 0.5 s, then calls EndMoveWindow on this
			// GameObject; the move is not awaited, so the 0.7 s wait below covers the 0.5 s slide
			// with 0.2 s to spare.
			HideMessageWindow(iTween.Hash("y", -260, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", gameObject));
			yield return new WaitForSeconds(0.7f);
			
			// テキスト
			ShowInfoText("ブレイドドラゴンに会いに行こう！", 0f, -110f);

			// 矢印
			// arrowPos やじるしの位置
			// arrowRos やじるしの回転角
			// arrowScc やじるしの大きさ
			Vector3 arrowPos = new Vector3(0f, -170f, 0f);
			Vector3 arrowRos = new Vector3(0f, 0f, 180f);
			float arrowScc = 1f;
			Vector3 fingerOffset = new Vector3(0f, 0.715f, 0f);
			Vector3 fingerSource = new Vector3(3.75f, 0.63f, 0f);
			// The arrow sits at (0, -170), turned 180° about z, at scale 1; the string
			// clickArrowBtn matches the coroutine below, and the returned object is kept for the
			// wait loop.
			GameObject arrow = ShowArrow(arrowPos, arrowRos, arrowScc, fingerOffset, fingerSource, "clickArrowBtn", "OnClick", string.Empty);
			
			// These three objects are switched off for the wait below and are not switched back on
			// in this class.
			MessageWindow.SetActive(false);
			StoryController.NoTapShield.SetActive(false);
			StoryController.Overlay.SetActive(false);
			
			// Checks once per frame; the loop ends when the arrow is destroyed or deactivated, and
			// StartAnimation then returns.
			while (arrow != null && arrow.activeSelf)
			{
				yield return null;
			}


		}


		/// <summary>
		/// Deactivates the clicked object first, so if it is the arrow from StartAnimation, the
		/// waiting loop there exits on its next check.
		/// </summary>
		IEnumerator clickArrowBtn(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
			
			// GetComponent gives null if the scene controller lacks this component, and
			// SendMessage would then throw; otherwise SendMessage calls onClickBtnSubmit by name
			// on that component's GameObject.
			TutorialQuestConfirmController QuestConfirm = StoryController.SceneController.GetComponent<TutorialQuestConfirmController>();
			QuestConfirm.SendMessage("onClickBtnSubmit");
			// All work is done before this single yield, which only makes the method an iterator.
			yield return null;
		}
	}
}
