/*
 * Plays a short tutorial story with two voiced lines from one speaker, then clears the dialogue UI
 * and returns control to the player. After the lines it stops auto play and slides the message
 * window away with an iTween hash. It waits for that motion, disables the window and tap shield,
 * sets a six-entry NextDamageList and calls ChangeUserAttackState with false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.TutorialV2.StoryScript
{
	public class QuestBattle04 : TutorialV2StoryBase
	{
		/// <summary>
		/// Sets only the skip-button flag, unlike QuestBattle03, which also sets the other two.
		/// </summary>
		public override void StoryInit()
		{
			base.NoSkipBtn = true;
		}

		public override IEnumerator StartAnimation()
		{
			this.VoiceIds = new List<string>
			{
				"391",
				"5324"
			};
			// Only the first slot names an atlas, and every Image call below reads from
			// this.Atlas.
			this.AtlasList = new List<string>
			{
				"StoryBase",
				string.Empty,
				string.Empty,
				string.Empty,
				string.Empty
			};
			yield return base.StartCoroutine(this.InitAtlas());
			StoryCharacter hero1 = this.Character("アスモデウス", "ffffff");
			Vector2 bg_size = new Vector2(320f, 265f);
			Vector2 card_size = new Vector2(250f, 230f);
			Vector2 card_size2 = new Vector2(320f, 230f);
			Vector2 card_size3 = new Vector2(240f, 240f);
			Vector2 card_size4 = new Vector2(350f, 250f);
			Vector2 card_size5 = new Vector2(240f, 240f);
			Vector2 face_size = new Vector2(70f, 63f);
			Vector2 face_size2 = new Vector2(60f, 50f);
			Vector2 face_size3 = new Vector2(30f, 30f);
			StoryImage asmo = this.Image("asmo_base", card_size, this.Atlas);
			StoryImage asmo_redeye = this.Image("asmo_redeye", card_size, this.Atlas);
			StoryImage asmo_Normal = this.Image("asmo_normal", face_size2, this.Atlas);
			StoryImage asmo_angry = this.Image("asmo_angry", face_size2, this.Atlas);
			StoryImage asmo_lonely = this.Image("asmo_lonely", face_size2, this.Atlas);
			StoryImage asmo_sad = this.Image("asmo_sad", face_size2, this.Atlas);
			StoryImage asmo_shy = this.Image("asmo_shy", face_size2, this.Atlas);
			StoryImage asmo_shyero = this.Image("asmo_shyero", face_size2, this.Atlas);
			StoryImage asmo_smile = this.Image("asmo_smile", face_size2, this.Atlas);
			StoryImage asmo_surprise = this.Image("asmo_surprise", face_size2, this.Atlas);
			StoryImage asmo_zitome = this.Image("asmo_zitome", face_size2, this.Atlas);
			StoryImage asmo_kiss = this.Image("asmo_kiss", face_size2, this.Atlas);
			this.DefaultOffset = new Vector2(0f, -94f);
			yield return base.ChangeTutorialSceneState();
			base.Show("Right", asmo, asmo_smile, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5324");
			yield return base.M(hero1, "魔王さま。\nそろそろ自由に指示を出したいのでは？", 15, 0.025f);
			// Stays on the same Right slot: Show swaps the face to asmo_Normal without another
			// fade, so the second line follows directly.
			base.Show("Right", asmo, asmo_Normal, false);
			SoundManager.Instance.PlayStoryVoice("391");
			yield return base.M(hero1, "大丈夫、私もいますから。\nそう簡単に負けたりはしませんよ。\n(タップで操作開始！)", 15, 0.025f);
			yield return base.Animate("Right", "fadeout", 0.6f);
			base.Hide("Right");
			this.StopAutoPlay();
			// The hash moves the window to local y -260 over 0.5 s and calls EndMoveWindow on this
			// gameObject when done; the call is not yielded, so the wait below sets the timing.
			this.HideMessageWindow(iTween.Hash(new object[]
			{
				"y",
				-260,
				"time",
				0.5f,
				"islocal",
				true,
				"oncomplete",
				"EndMoveWindow",
				"oncompletetarget",
				base.gameObject
			}));
			// 0.7 s outlasts the 0.5 s tween by 0.2 s, so the window finishes moving before it is
			// deactivated.
			yield return new WaitForSeconds(0.7f);
			this.MessageWindow.SetActive(false);
			base.StoryController.NoTapShield.SetActive(false);
			// Six entries, each 0.8, are set before control passes to the player.
			this.NextDamageList = new List<double>
			{
				0.8,
				0.8,
				0.8,
				0.8,
				0.8,
				0.8
			};
			yield return base.ChangeUserAttackState(false, null);
			yield break;
		}
	}
}
