/*
 * Plays one scripted cutscene as a single coroutine. It fills VoiceIds and AtlasList, waits for
 * InitAtlas and the last card's texture, builds the sprites, then runs the dialogue. Each spoken
 * line starts a voice clip and waits on M before the script moves on. Portraits in the Center,
 * Left and Right slots are changed through Show, Animate, Scene and Hide, while music changes and
 * screen shakes run alongside the dialogue. The cutscene ends with GoNextScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

namespace C {
	public class TutorialV2_6_2: StoryBase {
		/// <summary>
		/// Unity runs this as a coroutine. Every yield return pauses it until that wait, animation
		/// or message is done. Calls handed to StartCoroutine without a yield keep running beside
		/// the script.
		/// </summary>
		public override IEnumerator StartAnimation()
		{
			// Holds every id this script later passes to PlayStoryVoice and no other, in ascending
			// numeric order: five single ids and the run 5257 to 5269. A new voiced line needs its
			// id added here as well.
			VoiceIds =
			new List<string> {
"138",
"208",
"368",
"390",
"634",
"5257",
"5258",
"5259",
"5260",
"5261",
"5262",
"5263",
"5264",
"5265",
"5266",
"5267",
"5268",
"5269",
};

			// Five entries, and their positions count: the empty strings keep "StoryBase" at the
			// first and fourth places and "TutorialV2" at the fifth.
			AtlasList = new List<string>{
				"StoryBase",
				"",
				"",
				"StoryBase",
				"TutorialV2",
				};
			// Awaited so that InitAtlas has finished before any Image call below reads Atlas or
			// Atlas5.
			yield return StartCoroutine(InitAtlas());

			// c_1 has a placeholder label and speaks while the figure is unnamed. Once it is
			// revealed, the same figure speaks through c_5.
			var c_1 = Character("？？？？", "ffffff");
			var c_2 = Character("アスモデウス", "ffffff");
			var c_3 = Character("リィネ", "ffffff");
			var c_4 = Character("マギ", "ffffff");
			var c_5 = Character("ブレイドドラゴン", "ffffff");
			var c_6 = Character(User.St.GetLastUcard().Card.Name, "ffffff");


			// Widths and heights in pairs. Base portraits use card_size (250 by 230). Each cast
			// member's face overlay has its own size: face_size for the rine_ faces, face_size2
			// for asmo_ and face_size3 for magi_.
			var bg_size = new Vector2(320, 265);
			var card_size = new Vector2(250, 230);
			var card_size2 = new Vector2(320, 230);
			var card_size3 = new Vector2(240, 240);
			var card_size4 = new Vector2(350, 250);
			var card_size5 = new Vector2(240, 240);
			var card_size6 = new Vector2(300, 230);

			var face_size = new Vector2(70, 63);
			var face_size2 = new Vector2(60, 50);
			var face_size3 = new Vector2(30, 30);

			// Awaited, so the card texture step finishes before the sprites are built.
			yield return InitCardTexture(1, User.St.GetLastUcard());

			var img_bg_vs = Image("Tutorial06", bg_size, Atlas5);

			var evilscoot_2 = Image("monster_01", card_size6, Atlas);

			// The shadow version is shown first, at the entrance; the full image replaces it after
			// the second shake.
			var card_247_black = Image("247_shadow", card_size, Atlas5);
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

			// The music change runs beside the fade instead of delaying it.
			StartCoroutine(SoundManager.Instance.ChangeBGM("Kinpaku"));
			// 01
			Bg(img_bg_vs);
			// The 0.1 s fade is not awaited. The 1 s wait after it is what holds the first
			// portrait back until the fade has long finished.
			StartCoroutine(FadeIn(0.1f));
			yield return new WaitForSeconds(1.0f);

			// Show takes a base image and a face overlay for a slot. The awaited fadein then
			// reveals it over 0.6 s.
			Show("Center", magiAkuma, magiAkuma_Normal);
			yield return Animate("Center", "fadein", 0.6f);

			yield return new WaitForSeconds(1.0f);
			SoundManager.Instance.PlayStoryVoice("5257");
			yield return M(c_4, "コロシアムの奥に着いたのです！\nが、誰もいないのです。");

			// Slides the current speaker aside, then Scene is called with the same images. A new
			// speaker then enters the Right slot.
			yield return Animate("Center", "moveleft", 0.6f);

			Scene("Center", magiAkuma, magiAkuma_Normal);

			Show("Right", rinNormal, rin_Angry01);
			yield return Animate("Right", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5258");
			yield return M(c_3, "無限コロシアム……\nここも白き光にやられてしまったのか？");
			// The Right slot is reused: each Show here swaps which character stands there, and
			// each gets its own 0.6 s fadein.
			Show("Right", asmoDokuhebi, asmo_Angry);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("390");
			yield return M(c_2, "この邪悪な気配。\n間違いなくあの方は健在です。");

			Show("Right", rinNormal, rin_Komaru01);
			yield return Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("138");
			yield return M(c_3, "うぅ…ここ怖いのだ。");

			// Both slots fade out one after another, 0.6 s each, before Hide clears them. This
			// leaves an empty stage for the entrance.
			yield return Animate("Center", "fadeout", 0.6f);
			yield return Animate("Right", "fadeout", 0.6f);
			Hide("Center");
			Hide("Right");

			// Timing of the entrance: the old music fades beside the script, and SE043 and the
			// shake start at 0 s. SE142 plays at 1 s, and the new music starts at 4 s, after the 1
			// s and 3 s waits.
			StartCoroutine(SoundManager.Instance.FadeOutBGM());
			SoundManager.Instance.PlaySE("SE043"); Shake(3.0f, 3.0f, 4.0f);
			yield return new WaitForSeconds(1.0f);
			SoundManager.Instance.PlaySE("SE142");
			yield return new WaitForSeconds(3.0f);
			StartCoroutine(SoundManager.Instance.ChangeBGM("BossBattle"));

			// A portrait with no face overlay: only one image is passed.
			Show("Center", card_247_black);
			yield return Animate("Center", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5259");
			yield return M(c_1, "匂う……！　匂うぞ！\nこの無限コロシアムに挑もうとする\n愚かな悪魔の匂いが……！");

			yield return Animate("Center", "fadeout", 0.6f);
			Hide("Center");

			Show("Center", asmoDokuhebi, asmo_Angry);
			yield return Animate("Center", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5260");
			yield return M(c_2, "リィネ様！　何かが近づいてきます！\n戦闘の準備を！");

			yield return Animate("Center", "fadeout", 0.6f);
			Hide("Center");

			// The shake is not awaited. The 2 s wait is what keeps the full image from appearing
			// during it.
			SoundManager.Instance.PlaySE("SE043"); Shake(3.0f, 3.0f, 2.0f);
			yield return new WaitForSeconds(2.0f);

			Show("Center", card_247_01);
			yield return Animate("Center", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5261");
			yield return M(c_1, "見つけた……。\n次の獲物はお前らだ。");

			// Same pattern as the earlier moveleft, mirrored: the figure slides right and Scene
			// keeps it, while the Left slot takes the dialogue.
			yield return Animate("Center", "moveright", 0.6f);

			Scene("Center", card_247_01);

			Show("Left", rinNormal, rin_Angry01);
			yield return Animate("Left", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5262");
			yield return M(c_3, "こいつが無限コロシアムの番人……。");

			Show("Left", asmoDokuhebi, asmo_Angry);
			yield return Animate("Left", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("5263");
			yield return M(c_2, "ブレイドドラゴン……。");
			SoundManager.Instance.PlayStoryVoice("5264");
			yield return M(c_2, "でも待って。なにか様子がおかしい。");

			// Before each exchange, Scene is called for the slot that just spoke, with the images
			// it showed. The other slot is then brought up with Show.
			Scene("Left", asmoDokuhebi, asmo_Angry);

			// Show with no Animate call swaps the speaker in at once, with no fade.
			Show("Center", card_247_01);

			SoundManager.Instance.PlayStoryVoice("5265");
			yield return M(c_5, "魔王とアスモデウス。\n待っていたよ、この力を試す相手を。");
			// Each shake by this speaker is followed by a 2 s wait before the reply.
			SoundManager.Instance.PlaySE("SE043"); Shake(3.0f, 3.0f, 2.0f);
			yield return new WaitForSeconds(2.0f);

			Scene("Center", card_247_01);

			Show("Left", asmoDokuhebi, asmo_Surprise);
			SoundManager.Instance.PlayStoryVoice("368");
			yield return M(c_2, "この力は……まさか。");

			Scene("Left", asmoDokuhebi, asmo_Surprise);

			Show("Center", card_247_01);

			SoundManager.Instance.PlayStoryVoice("5266");
			yield return M(c_5, "そうだ、この力。\nこれはあの白いヤツらにもらったのさ。");
			SoundManager.Instance.PlayStoryVoice("5267");
			yield return M(c_5, "魔界だの悪魔だのに\nオレは興味がない。求めるは力！\n圧倒的な力！　それだけだ！");

			Scene("Center", card_247_01);

			Show("Left", rinNormal, rin_Angry01);
			yield return Animate("Left", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("634");
			yield return M(c_3, "くっ、敵の力に\n支配されてしまっているのだ。\nここは戦うしかないぞ。");

			Show("Left", asmoDokuhebi, asmo_Angry);
			yield return Animate("Left", "fadein", 0.6f);

			SoundManager.Instance.PlayStoryVoice("208");
			yield return M(c_2, "ブレイドドラゴンをも支配するなんて…。");
			SoundManager.Instance.PlayStoryVoice("5268");
			yield return M(c_2, "でも私は…魔王さまをお守りするだけ！");

			Scene("Left", asmoDokuhebi, asmo_Angry);

			Show("Center", card_247_01);

			SoundManager.Instance.PlayStoryVoice("5269");
			yield return M(c_5, "魔王も、その取り巻きも、\n全部まとめて相手してやる！！！！");
			// No wait follows this shake, so GoNextScene is called right after it starts.
			SoundManager.Instance.PlaySE("SE043"); Shake(3.0f, 3.0f, 2.0f);

			GoNextScene();
		}
	}
}
