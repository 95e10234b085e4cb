/*
 * Runs one scripted cutscene as a coroutine that ends in a battle. It registers the voice ids and
 * atlases it uses, awaits InitAtlas and the last card's texture, and builds the sprites. Then each
 * dialogue line starts a voice clip and waits on M before the next step. Slot portraits change
 * through Show, Animate, Scene and Hide. The script finishes with BattleTransition, a 0.5 s pause
 * and GoNextScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

namespace C {
	public class TutorialV2_7: StoryBase {
		public override IEnumerator StartAnimation()
		{
			// Holds exactly the ids passed to PlayStoryVoice below: 137, 276, 278, 390 and the run
			// 5270 to 5276. The list and the calls must stay matched when lines change.
			VoiceIds =
			new List<string> {
"137",
"276",
"278",
"390",
"5270",
"5271",
"5272",
"5273",
"5274",
"5275",
"5276",
};

			// Only the first and fifth positions are named; the three empty strings keep
			// "TutorialV2" in fifth place.
			AtlasList = new List<string>{
				"StoryBase",
				"",
				"",
				"",
				"TutorialV2",
				};
			yield return StartCoroutine(InitAtlas());

			// Read once and reused: its Name labels c_5, and its ImageId picks the sprite for
			// card6.
			var lastUcardCard = User.St.GetLastUcard().Card;
			var c_1 = Character("？？？？", "ffffff");
			var c_2 = Character("アスモデウス", "ffffff");
			var c_3 = Character("リィネ", "ffffff");
			var c_4 = Character("マギ", "ffffff");
			var c_5 = Character(lastUcardCard.Name, "ffffff");

			var bg_size = new Vector2(320, 265);
			var card_size = new Vector2(250, 230);
			var card_size2 = new Vector2(320, 230);
			var card_size3 = new Vector2(240, 240);
			var card_size4 = new Vector2(350, 250);
			var card_size5 = new Vector2(240, 240);

			var face_size = new Vector2(70, 63);
			var face_size2 = new Vector2(60, 50);
			var face_size3 = new Vector2(30, 30);

			// Awaited before card6 is built from the card's ImageId.
			yield return InitCardTexture(1, User.St.GetLastUcard());

			var img_bg_vs = Image("Tutorial06", bg_size, Atlas5);

			var card6 = Image(lastUcardCard.ImageId, card_size, Atlas5);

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

			// The music change runs beside the opening fade.
			StartCoroutine(SoundManager.Instance.ChangeBGM("ArenaBattle"));
			// 01
			Bg(img_bg_vs);
			StartCoroutine(FadeIn(0.1f));
			yield return new WaitForSeconds(1f);

			Show("Center", asmoDokuhebi, asmo_Angry);
			yield return Animate("Center", "fadein", 0.6f);
			// Jump is not awaited, so the hop plays while the voice and message start.
			Jump("Center", 10f, 0.1f);

			SoundManager.Instance.PlayStoryVoice("5270");
			yield return M(c_2, "無限コロシアムへとたどり着きましたね。");

			yield return Animate("Center", "fadeout", 0.6f);
			Hide("Center");
			// Neither the sound nor the shake is awaited. The next portrait begins its fadein
			// while the screen is still shaking.
			SoundManager.Instance.PlaySE("SE019"); Shake(3.0f, 3.0f, 2.0f);

			Show("Center", magiAkuma, magiAkuma_Surprise);
			yield return Animate("Center", "fadein", 0.6f);
			Jump("Center", 10f, 0.1f);

			SoundManager.Instance.PlayStoryVoice("5271");
			yield return M(c_4, "ひっ！？");

			yield return Animate("Center", "fadeout", 0.6f);
			Hide("Center");

			Show("Center", rinNormal, rin_Angry01);
			yield return Animate("Center", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("276");
			yield return M(c_3, "だんだん近づいているようね。");

			// A 1 s pause between two lines from the same speaker. The portrait stays as it is.
			yield return new WaitForSeconds(1.0f);
			SoundManager.Instance.PlayStoryVoice("5272");
			yield return M(c_3, "アスモ、不思議に思ったのだが。");

			// The speaker slides left and Scene is called with the same images. The Right slot
			// then takes the reply.
			yield return Animate("Center", "moveleft", 0.6f);

			Scene("Center", rinNormal, rin_Angry01);

			Show("Right", asmoDokuhebi, asmo_Normal);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5273");
			yield return M(c_2, "何がですか？");

			Scene("Right", asmoDokuhebi, asmo_Normal);

			// Show with no Animate call brings this speaker back at once. The dialogue then
			// alternates this way between Center and Right.
			Show("Center", rinNormal, rin_Angry01);
			SoundManager.Instance.PlayStoryVoice("5274");
			yield return M(c_3, "何故こいつらは封印されていないのだ？");

			Scene("Center", rinNormal, rin_Angry01);

			Show("Right", asmoDokuhebi, asmo_Angry);
			SoundManager.Instance.PlayStoryVoice("390");
			yield return M(c_2, "うーん……。悪魔を襲わせるため、とか？");

			Scene("Right", asmoDokuhebi, asmo_Angry);

			Show("Center", rinNormal, rin_Other01);
			SoundManager.Instance.PlayStoryVoice("278");
			yield return M(c_3, "都合のいい操り人形か。");
			// Color uses the same six-digit hex form as Character. It is set just for this
			// unlabelled line and set back to "ffffff" right after, so later lines keep the
			// default color.
			Color("e5006c");
			SoundManager.Instance.PlayStoryVoice("5275");
			yield return M("グルルル……！！");
			Color("ffffff");

			Scene("Center", rinNormal, rin_Other01);

			Show("Right", asmoDokuhebi, asmo_Angry);
			SoundManager.Instance.PlayStoryVoice("5276");
			yield return M(c_2, "先程の懐いた魔獣のように、倒せば悪魔を\n襲わなくなるようです。\n少しでも多く倒していきましょう。");

			Scene("Right", asmoDokuhebi, asmo_Angry);

			Show("Center", rinNormal, rin_Angry01);
			SoundManager.Instance.PlayStoryVoice("137");
			yield return M(c_3, "王女がゴミ掃除とはな。涙が出てくるぞ。");

			// 戦闘
			BattleTransition();
			yield return new WaitForSeconds(0.5f);
			GoNextScene();
		}
	}
}
