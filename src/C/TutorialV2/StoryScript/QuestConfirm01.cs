/*
 * Plays a short pre-quest tutorial story. It loads the base atlas, shows one character speaking
 * three voiced lines, then hides the dialogue UI and points an arrow at a button below. The
 * coroutine ends once the arrow is inactive or gone. Tapping the arrow runs clickArrowBtn, which
 * hides the arrow and forwards onClickBtnSubmit to the scene's TutorialQuestConfirmController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
	public class QuestConfirm01 : TutorialV2StoryBase
	{
		/// <summary>
		/// Keeps the tap shield and message window active and hides the skip button for this story.
		/// </summary>
		public override void StoryInit()
		{
			base.NoNoTapShield = false;
			base.NoMessageWin = false;
			base.NoSkipBtn = true;
		}

		public override IEnumerator StartAnimation()
		{
			// Every id passed to PlayStoryVoice below appears in this list.
			base.VoiceIds = new List<string> { "629", "639", "5329" };
			// Only the first slot is named. The images below read tut.Atlas.
			base.AtlasList = new List<string>
			{
				"StoryBase",
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty
			};
			// InitAtlas must complete before the Image calls below read tut.Atlas.
			yield return StartCoroutine(InitAtlas());
			QuestConfirm01 tut = this;
			StoryCharacter asmoName = Character("アスモデウス", "ffffff");
			StoryCharacter rineName = Character("リィネ", "ffffff");
			Vector2 bgSize = new Vector2(320f, 265f);
			Vector2 size = new Vector2(250f, 230f);
			Vector2 size2 = new Vector2(320f, 230f);
			Vector2 size3 = new Vector2(240f, 240f);
			Vector2 size4 = new Vector2(350f, 250f);
			Vector2 size5 = new Vector2(240f, 240f);
			Vector2 FaceSize = new Vector2(70f, 63f);
			Vector2 FaceSize2 = new Vector2(60f, 50f);
			Vector2 miniFace70x60 = new Vector2(30f, 30f);
			StoryImage asmo = tut.@Image("asmo_base", size, tut.Atlas);
			StoryImage asmo_redeye = tut.@Image("asmo_redeye", size, tut.Atlas);
			StoryImage asmo_Normal = tut.@Image("asmo_normal", FaceSize2, tut.Atlas);
			StoryImage asmo_angry = tut.@Image("asmo_angry", FaceSize2, tut.Atlas);
			StoryImage asmo_lonely = tut.@Image("asmo_lonely", FaceSize2, tut.Atlas);
			StoryImage asmo_sad = tut.@Image("asmo_sad", FaceSize2, tut.Atlas);
			StoryImage asmo_shy = tut.@Image("asmo_shy", FaceSize2, tut.Atlas);
			StoryImage asmo_shyero = tut.@Image("asmo_shyero", FaceSize2, tut.Atlas);
			StoryImage asmo_smile = tut.@Image("asmo_smile", FaceSize2, tut.Atlas);
			StoryImage asmo_surprise = tut.@Image("asmo_surprise", FaceSize2, tut.Atlas);
			StoryImage asmo_zitome = tut.@Image("asmo_zitome", FaceSize2, tut.Atlas);
			StoryImage asmo_kiss = tut.@Image("asmo_kiss", FaceSize2, tut.Atlas);
			StoryImage magi = tut.@Image("magi_base", size, tut.Atlas);
			StoryImage magi_normal = tut.@Image("magi_normal", miniFace70x60, tut.Atlas);
			StoryImage magi_angry = tut.@Image("magi_angry", miniFace70x60, tut.Atlas);
			StoryImage magi_kirari = tut.@Image("magi_kirari", miniFace70x60, tut.Atlas);
			StoryImage magi_komaru = tut.@Image("magi_komaru", miniFace70x60, tut.Atlas);
			StoryImage magi_niyari = tut.@Image("magi_niyari", miniFace70x60, tut.Atlas);
			StoryImage magi_sad = tut.@Image("magi_sad", miniFace70x60, tut.Atlas);
			StoryImage magi_shy = tut.@Image("magi_shy", miniFace70x60, tut.Atlas);
			StoryImage magi_smile = tut.@Image("magi_smile", miniFace70x60, tut.Atlas);
			StoryImage magi_surprise = tut.@Image("magi_surprise", miniFace70x60, tut.Atlas);
			StoryImage magi_zitome = tut.@Image("magi_zitome", miniFace70x60, tut.Atlas);
			StoryImage magi_ase = tut.@Image("magi_ase", miniFace70x60, tut.Atlas);
			StoryImage Rin = tut.@Image("rine_base", size, tut.Atlas);
			StoryImage Rin_nomal = tut.@Image("nomal", FaceSize, tut.Atlas);
			StoryImage Rin_angry01 = tut.@Image("angry01", FaceSize, tut.Atlas);
			StoryImage Rin_angry02 = tut.@Image("angry02", FaceSize, tut.Atlas);
			StoryImage Rin_ase = tut.@Image("ase", FaceSize, tut.Atlas);
			StoryImage Rin_kira01 = tut.@Image("kira01", FaceSize, tut.Atlas);
			StoryImage Rin_kira02 = tut.@Image("kira02", FaceSize, tut.Atlas);
			StoryImage Rin_komaru01 = tut.@Image("komaru01", FaceSize, tut.Atlas);
			StoryImage Rin_komaru02 = tut.@Image("komaru02", FaceSize, tut.Atlas);
			StoryImage Rin_komaru03 = tut.@Image("komaru03", FaceSize, tut.Atlas);
			StoryImage Rin_other01 = tut.@Image("other01", FaceSize, tut.Atlas);
			StoryImage Rin_other02 = tut.@Image("other02", FaceSize, tut.Atlas);
			StoryImage Rin_sad01 = tut.@Image("sad01", FaceSize, tut.Atlas);
			StoryImage Rin_sad02 = tut.@Image("sad02", FaceSize, tut.Atlas);
			StoryImage Rin_sad03 = tut.@Image("sad03", FaceSize, tut.Atlas);
			StoryImage Rin_sad04 = tut.@Image("sad04", FaceSize, tut.Atlas);
			StoryImage Rin_shock = tut.@Image("shock", FaceSize, tut.Atlas);
			StoryImage Rin_smile01 = tut.@Image("smile01", FaceSize, tut.Atlas);
			StoryImage Rin_smile02 = tut.@Image("smile02", FaceSize, tut.Atlas);
			StoryImage Rin_strong = tut.@Image("strong", FaceSize, tut.Atlas);
			StoryImage Rin_surprise01 = tut.@Image("surprise01", FaceSize, tut.Atlas);
			StoryImage Rin_surprise02 = tut.@Image("surprise02", FaceSize, tut.Atlas);
			StoryImage Rin_tere01 = tut.@Image("tere01", FaceSize, tut.Atlas);
			StoryImage Rin_tere02 = tut.@Image("tere02", FaceSize, tut.Atlas);
			StoryImage Rin_tere03 = tut.@Image("tere03", FaceSize, tut.Atlas);
			// Set before the first Show so the portrait uses this offset.
			base.DefaultOffset = new Vector2(0f, -94f);
			Show("Right", Rin, Rin_angry02);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("629");
			yield return M(rineName, "出撃前にパーティを決めねばな……。", 15, 0.025f);
			// No Animate call between these face changes, so the expression swaps without a fade.
			Show("Right", Rin, Rin_strong);
			SoundManager.Instance.PlayStoryVoice("5329");
			yield return M(rineName, "よし、今回はこのパーティで戦うのだ！", 15, 0.025f);
			Show("Right", Rin, Rin_angry01);
			SoundManager.Instance.PlayStoryVoice("639");
			yield return M(rineName, "魔王軍、全軍突撃〜！", 15, 0.025f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Right");
			yield return HideMessageWindow();
			// Tapping this arrow runs clickArrowBtn, which deactivates it and ends the wait loop
			// below.
			GameObject arrow = ShowArrow(new Vector3(0f, -170f, 0f), new Vector3(0f, 0f, 180f), 1f, new Vector3(0f, 0.715f, 0f), new Vector3(3.75f, 0.63f, 0f), "clickArrowBtn");
			ShowInfoText("リィネやアスモと一緒に\nクエストに行こう!", 0f, -110f);
			// Message window, tap shield and overlay are hidden so the arrowed button can be
			// tapped.
			MessageWindow.SetActive(false);
			StoryController.NoTapShield.SetActive(false);
			StoryController.Overlay.SetActive(false);
			// The story also ends if the arrow object has been destroyed.
			while (arrow != null && arrow.activeSelf)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Hides the arrow first so StartAnimation's loop can exit. It then sends onClickBtnSubmit
		/// through the controller component, which Unity delivers to the MonoBehaviours on that
		/// component's GameObject.
		/// </summary>
		private IEnumerator clickArrowBtn(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
			StoryController.SceneController.GetComponent<TutorialQuestConfirmController>().SendMessage("onClickBtnSubmit");
			yield return null;
		}
	}
}
