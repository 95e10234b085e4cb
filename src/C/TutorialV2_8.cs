/*
 * Plays a short cutscene before a battle with one opponent, as a single coroutine. It registers
 * its voice ids and atlases, awaits InitAtlas and builds the sprites from the atlases; it has no
 * card-texture step. The opponent stays in the Center slot while the other speakers take turns in
 * the Left slot. Each voiced line waits on M. The script ends with BattleTransition, a 0.5 s pause
 * and GoNextScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

namespace C {
	public class TutorialV2_8: StoryBase {
		public override IEnumerator StartAnimation()
		{
			// The eight ids 5277 to 5284, each passed to PlayStoryVoice once, in this order.
			VoiceIds =
			new List<string> {
"5277",
"5278",
"5279",
"5280",
"5281",
"5282",
"5283",
"5284",
};

			// As in the other cutscenes, the empty entries keep "TutorialV2" at the fifth
			// position.
			AtlasList = new List<string>{
				"StoryBase",
				"",
				"",
				"",
				"TutorialV2",
				};
			yield return StartCoroutine(InitAtlas());

			// c_5 carries this cutscene's speaking opponent: every line shown in the Center slot
			// is spoken through it.
			var c_1 = Character("？？？？", "ffffff");
			var c_2 = Character("アスモデウス", "ffffff");
			var c_3 = Character("リィネ", "ffffff");
			var c_4 = Character("マギ", "ffffff");
			var c_5 = Character("ブレイドドラゴン", "ffffff");


			var bg_size = new Vector2(320, 265);
			var card_size = new Vector2(250, 230);
			var card_size2 = new Vector2(320, 230);
			var card_size3 = new Vector2(240, 240);
			var card_size4 = new Vector2(350, 250);
			var card_size5 = new Vector2(240, 240);

			var face_size = new Vector2(70, 63);
			var face_size2 = new Vector2(60, 50);
			var face_size3 = new Vector2(30, 30);

			// No InitCardTexture call comes before these Image calls, and no sprite here depends
			// on the player's card.
			var img_bg_vs = Image("Tutorial06", bg_size, Atlas5);

			var card_247_01 = Image("247", card_size, Atlas5);

			var asmoDokuhebi = Image("asmo_base", card_size, Atlas);
			var asmoDokuhebiEye = Image("asmo_redeye", card_size, Atlas);
			var asmo_Normal = Image("asmo_normal", face_size2, Atlas);
			var asmo_Angry = Image("asmo_angry", face_size2, Atlas);
			var asmo_Lonely = Image("asmo_lonely", face_size2, Atlas);
			var asmo_Sad = Image("asmo_sad", face_size2, Atlas);
			var asmo_Shy = Image("asmo_shy", face_size2, Atlas);
			var asmo_Shyero = Image("asmo_shyero", face_size2, Atlas);
			var asmo_Smile = Image("asmo_smile", face_size2, Atlas);
			var asmo_Surprise = Image("asmo_surprise", face_size2, Atlas);
			var asmo_Zitome = Image("asmo_zitome", face_size2, Atlas);
			var asmo_Kiss = Image("asmo_kiss", face_size2, Atlas);

			var magiAkuma = Image("magi_base", card_size, Atlas);
			var magiAkuma_Normal = Image("magi_normal", face_size3, Atlas);
			var magiAkuma_Angry = Image("magi_angry", face_size3, Atlas);
			var magiAkuma_Kirari = Image("magi_kirari", face_size3, Atlas);
			var magiAkuma_Komaru = Image("magi_komaru", face_size3, Atlas);
			var magiAkuma_Niyari = Image("magi_niyari", face_size3, Atlas);
			var magiAkuma_Sad = Image("magi_sad", face_size3, Atlas);
			var magiAkuma_Shy = Image("magi_shy", face_size3, Atlas);
			var magiAkuma_Smile = Image("magi_smile", face_size3, Atlas);
			var magiAkuma_Surprise = Image("magi_surprise", face_size3, Atlas);
			var magiAkuma_Zitome = Image("magi_zitome", face_size3, Atlas);
			var magiAkuma_Ase = Image("magi_ase", face_size3, Atlas);

			var rinNormal = Image("rine_base", card_size, Atlas);
			var rin_Nomal = Image("nomal", face_size, Atlas);
			var rin_Angry01 = Image("angry01", face_size, Atlas);
			var rin_Angry02 = Image("angry02", face_size, Atlas);
			var rin_Ase = Image("ase", face_size, Atlas);
			var rin_Kira01 = Image("kira01", face_size, Atlas);
			var rin_Kira02 = Image("kira02", face_size, Atlas);
			var rin_Komaru01 = Image("komaru01", face_size, Atlas);
			var rin_Komaru02 = Image("komaru02", face_size, Atlas);
			var rin_Komaru03 = Image("komaru03", face_size, Atlas);
			var rin_Other01 = Image("other01", face_size, Atlas);
			var rin_Other02 = Image("other02", face_size, Atlas);
			var rin_Sad01 = Image("sad01", face_size, Atlas);
			var rin_Sad02 = Image("sad02", face_size, Atlas);
			var rin_Sad03 = Image("sad03", face_size, Atlas);
			var rin_Sad04 = Image("sad04", face_size, Atlas);
			var rin_Shock = Image("shock", face_size, Atlas);
			var rin_Smile01 = Image("smile01", face_size, Atlas);
			var rin_Smile02 = Image("smile02", face_size, Atlas);
			var rin_Strong = Image("strong", face_size, Atlas);
			var rin_Surprise01 = Image("surprise01", face_size, Atlas);
			var rin_Surprise02 = Image("surprise02", face_size, Atlas);
			var rin_Tere01 = Image("tere01", face_size, Atlas);
			var rin_Tere02 = Image("tere02", face_size, Atlas);
			var rin_Tere03 = Image("tere03", face_size, Atlas);

			StartCoroutine(SoundManager.Instance.ChangeBGM("BossBattle"));
			// 01
			Bg(img_bg_vs);
			StartCoroutine(FadeIn(0.1f));
			yield return new WaitForSeconds(1f);

			// The sound and shake start at once. The 1.0 s fadein, longer than the 0.6 s used
			// elsewhere, plus a further 1 s pause delay the first line by 2 s.
			SoundManager.Instance.PlaySE("SE019"); Shake(3.0f, 3.0f, 2.0f);
			Show("Center", card_247_01);
			yield return Animate("Center", "fadein", 1.0f);
			yield return new WaitForSeconds(1.0f);

			SoundManager.Instance.PlayStoryVoice("5277");
			yield return M(c_5, "待ってたぜ、お前ら。");

			// The opponent slides right and Scene is called with the same image. The Left slot
			// then takes the replies.
			yield return Animate("Center", "moveright", 0.6f);

			Scene("Center", card_247_01);

			Show("Left", asmoDokuhebi, asmo_Angry);
			yield return Animate("Left", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5278");
			yield return M(c_2, "この魔力、まさか、あなた！");

			Scene("Left", asmoDokuhebi, asmo_Angry);

			// Show with no Animate call swaps the opponent back in at once for each of its lines.
			Show("Center", card_247_01);

			SoundManager.Instance.PlayStoryVoice("5279");
			yield return M(c_5, "ん？　この力か？\nこれはあの白いヤツらにもらったのさ。");

			Scene("Center", card_247_01);

			// This Show comes with no fadein, unlike the first Left entrance. The portrait changes
			// at once.
			Show("Left", asmoDokuhebi, asmo_Angry);
			SoundManager.Instance.PlayStoryVoice("5280");
			yield return M(c_2, "まさか、支配を受け入れるなんて。\nあなたには、あなたなりの矜持があると\n思っていたのに。");

			Scene("Left", asmoDokuhebi, asmo_Angry);

			Show("Center", card_247_01);
			SoundManager.Instance.PlayStoryVoice("5281");
			yield return M(c_5, "知ったことか。\nオレはただ、強い力があればいい。");

			Scene("Center", card_247_01);

			// The speaker in the Left slot changes here, so it fades in again over 0.6 s.
			Show("Left", rinNormal, rin_Komaru01);
			yield return Animate("Left", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5282");
			yield return M(c_3, "前にも増してたちが悪くなってるのだ。");

			Scene("Left", rinNormal, rin_Komaru01);

			Show("Center", card_247_01);
			Voice("0007", 3);
			SoundManager.Instance.PlayStoryVoice("5283");
			yield return M(c_5, "せっかく来たんだ。楽しませてくれよ？");

			// Two lines in a row from the same speaker, with no Show between, so the Center image
			// stays in place.
			SoundManager.Instance.PlayStoryVoice("5284");
			yield return M(c_5, "魔王も、その取り巻きも、\n全部まとめて相手してやるからよ！！！！");

			// 戦闘
			BattleTransition();
			yield return new WaitForSeconds(0.5f);
			GoNextScene();
		}
	}
}
