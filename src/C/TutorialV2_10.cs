/*
 * Plays one tutorial cutscene as a coroutine. StartAnimation lists the scene's voice IDs and
 * atlases and waits for InitAtlas. It then registers speaker names, builds portrait images, and
 * starts the BGM, background and fade. The dialogue that follows is a fixed chain: show a portrait
 * in the Left or Center slot, play its voice, wait on M for the line, then pass the same images to
 * Scene with true before the next speaker. Every step waits on the one before, so reordering lines
 * changes what is on screen when each voice plays. The method ends by calling GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C
{
	public class TutorialV2_10 : StoryBase
	{

		/// <summary>
		/// StoryBase entry point for this scene; each yield return holds the following steps back
		/// until what it yields has finished.
		/// </summary>
		public override IEnumerator StartAnimation ()
		{

			// Every ID passed to PlayStoryVoice later in this method is in this list, nine in all;
			// a new voice line's ID goes here as well.
			VoiceIds = new List<string>() {
			"34","436","633","645","646","5218","5219","5220","5221",};
			
			// Five entries, two of them empty strings and StoryBase twice; the list is set before
			// InitAtlas is started on the next line.
			AtlasList = new List<string>() {"StoryBase", string.Empty, string.Empty, "StoryBase", "TutorialV2"};
			
			// Awaited before any Image call, so the atlas fields read below (Atlas, Atlas5) are
			// only used once InitAtlas has completed.
			yield return StartCoroutine (InitAtlas ());



			// Speaker handles do not share numbering with the image variables: the _02 speaker is
			// マギ, while the _02 images are the asmo set and Magi's portrait is the _04 set.
			var TutorialV2_10_01 = Character ("リィネ");

			var TutorialV2_10_02 = Character ("マギ");

			var TutorialV2_10_03 = Character ("ミニミニ");


			var TutorialV2_10_01_z = Character ("？？？？");


			//背景サイズ
			var bg_size = new Vector2 (320, 265);
			//画像サイズ
			var card_size = new Vector2 (250, 230);
			var card_size2 = new Vector2 (320, 230);
			var card_size3 = new Vector2 (240, 240);
			var card_size4 = new Vector2 (430, 305);
			var card_size5 = new Vector2 (240, 240);
			// Each face set has its own size: face_size for the rine faces, face_size2 for asmo,
			// face_size3 for magi; every base portrait uses card_size.
			var face_size = new Vector2 (70, 63);
			var face_size2 = new Vector2 (60, 50);
			var face_size3 = new Vector2 (30, 30);


			//背景
			var Tutorial05 = Image ("Tutorial05", bg_size, Atlas5);
			//カード変数
			var TutorialV2_10_03_img = Image ("286", card_size, Atlas5);
			//asmo_base
			var TutorialV2_10_02_base = Image ("asmo_base", card_size, Atlas);
			var TutorialV2_10_02_base_redeye = Image ("asmo_redeye", card_size, Atlas);

			//asmo_face
			var TutorialV2_10_02_face_Normal = Image ("asmo_normal", face_size2, Atlas);
			var TutorialV2_10_02_face_angry = Image ("asmo_angry", face_size2, Atlas);
			var TutorialV2_10_02_face_lonely = Image ("asmo_lonely", face_size2, Atlas);
			var TutorialV2_10_02_face_sad = Image ("asmo_sad", face_size2, Atlas);
			var TutorialV2_10_02_face_shy = Image ("asmo_shy", face_size2, Atlas);
			var TutorialV2_10_02_face_shyero = Image ("asmo_shyero", face_size2, Atlas);
			var TutorialV2_10_02_face_smile = Image ("asmo_smile", face_size2, Atlas);
			var TutorialV2_10_02_face_surprise = Image ("asmo_surprise", face_size2, Atlas);
			var TutorialV2_10_02_face_zitome = Image ("asmo_zitome", face_size2, Atlas);
			var TutorialV2_10_02_face_kiss = Image ("asmo_kiss", face_size2, Atlas);
			//magi_base
			var TutorialV2_10_04_base = Image ("magi_base", card_size, Atlas);
			//magi_face
			var TutorialV2_10_04_face_normal = Image ("magi_normal", face_size3, Atlas);
			var TutorialV2_10_04_face_angry = Image ("magi_angry", face_size3, Atlas);
			var TutorialV2_10_04_face_kirari = Image ("magi_kirari", face_size3, Atlas);
			var TutorialV2_10_04_face_komaru = Image ("magi_komaru", face_size3, Atlas);
			var TutorialV2_10_04_face_niyari = Image ("magi_niyari", face_size3, Atlas);
			var TutorialV2_10_04_face_sad = Image ("magi_sad", face_size3, Atlas);
			var TutorialV2_10_04_face_shy = Image ("magi_shy", face_size3, Atlas);
			var TutorialV2_10_04_face_smile = Image ("magi_smile", face_size3, Atlas);
			var TutorialV2_10_04_face_surprise = Image ("magi_surprise", face_size3, Atlas);
			var TutorialV2_10_04_face_zitome = Image ("magi_zitome", face_size3, Atlas);
			var TutorialV2_10_04_face_ase = Image ("magi_ase", face_size3, Atlas);


			//リィネ氏
			var TutorialV2_10_01_base = Image ("rine_base", card_size, Atlas);

			//リィネ氏face
			var TutorialV2_10_01_face_nomal = Image ("nomal", face_size, Atlas);
			var TutorialV2_10_01_face_angry01 = Image ("angry01", face_size, Atlas);
			var TutorialV2_10_01_face_angry02 = Image ("angry02", face_size, Atlas);
			var TutorialV2_10_01_face_ase = Image ("ase", face_size, Atlas);
			var TutorialV2_10_01_face_kira01 = Image ("kira01", face_size, Atlas);
			var TutorialV2_10_01_face_kira02 = Image ("kira02", face_size, Atlas);
			var TutorialV2_10_01_face_komaru01 = Image ("komaru01", face_size, Atlas);
			var TutorialV2_10_01_face_komaru02 = Image ("komaru02", face_size, Atlas);
			var TutorialV2_10_01_face_komaru03 = Image ("komaru03", face_size, Atlas);
			var TutorialV2_10_01_face_other01 = Image ("other01", face_size, Atlas);
			var TutorialV2_10_01_face_other02 = Image ("other02", face_size, Atlas);
			var TutorialV2_10_01_face_sad01 = Image ("sad01", face_size, Atlas);
			var TutorialV2_10_01_face_sad02 = Image ("sad02", face_size, Atlas);
			var TutorialV2_10_01_face_sad03 = Image ("sad03", face_size, Atlas);
			var TutorialV2_10_01_face_sad04 = Image ("sad04", face_size, Atlas);
			var TutorialV2_10_01_face_shock = Image ("shock", face_size, Atlas);
			var TutorialV2_10_01_face_smile01 = Image ("smile01", face_size, Atlas);
			var TutorialV2_10_01_face_smile02 = Image ("smile02", face_size, Atlas);
			var TutorialV2_10_01_face_strong = Image ("strong", face_size, Atlas);
			var TutorialV2_10_01_face_surprise01 = Image ("surprise01", face_size, Atlas);
			var TutorialV2_10_01_face_surprise02 = Image ("surprise02", face_size, Atlas);
			var TutorialV2_10_01_face_tere01 = Image ("tere01", face_size, Atlas);
			var TutorialV2_10_01_face_tere02 = Image ("tere02", face_size, Atlas);
			var TutorialV2_10_01_face_tere03 = Image ("tere03", face_size, Atlas);

			//BGM再生
			StartCoroutine (SoundManager.Instance.ChangeBGM ("Tujyou"));


			//背景表示
			Bg (Tutorial05);

			//フェード開始
			StartCoroutine (FadeIn (0.1f));

			// FadeIn was started without yield, so this fixed 1.0 s wait is what holds the first
			// portrait back while the fade runs.
			yield return new WaitForSeconds (1.0f);



			// The card image has no separate face layer, so null is passed where the character
			// portraits pass a face.
			Show ("Center", TutorialV2_10_03_img, null);
			yield return Animate ("Center", "fadein", 0.6f);
			yield return new WaitForSeconds (1.0f);

			//ミニ「はっ……。ここは！？」
			SoundManager.Instance.PlayStoryVoice("5218");
			yield return M (TutorialV2_10_03, "はっ……。ここは！？", 15, 0.025f);

			// After the opening line the card moves right, and Scene then fixes it there so Rine
			// can fade in on the Left.
			yield return Animate ("Center", "moveright", 0.6f);


			//カード一枚表示
			Scene ("Center", TutorialV2_10_03_img, null, true);

			// Rine enters with the strong face; the same base and face pair is passed to Scene
			// after her line.
			Show ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_strong);
			yield return Animate ("Left", "fadein", 0.6f);

			//リィネ「おぉ！お前はミニミニ！」
			SoundManager.Instance.PlayStoryVoice("645");
			yield return M (TutorialV2_10_01, "おぉ！\u3000お前はミニミニ！！", 15, 0.025f);
			// Each line closes with Scene on the speaker's slot using the same images as its Show,
			// before the next speaker's Show.
			Scene ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_strong, true);

			//カード一枚表示
			Show ("Center", TutorialV2_10_03_img, null);

			//ミニ「ま、魔王さまとリィネ様…！　よくぞ、ご無事で！」
			SoundManager.Instance.PlayStoryVoice("5219");
			// \n inside the text splits the message over two lines.
			yield return M (TutorialV2_10_03, "ま、魔王さまとリィネ様！\nよくぞ、ご無事で！", 15, 0.025f);

			Scene ("Center", TutorialV2_10_03_img, null, true);

			Show ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_komaru01);

			//リィネ「お前はあの白い光の力で封印されてしまっていたのだな」
			SoundManager.Instance.PlayStoryVoice("633");
			yield return M (TutorialV2_10_01, "お前はあの白い光の力で\n封印されてしまっていたのだな。", 15, 0.025f);
			Scene ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_komaru01, true);

			//カード一枚表示
			Show ("Center", TutorialV2_10_03_img, null);

			//ミニ「お役にたてず、申し訳ございません。再び私も軍に加えて下さい！」
			SoundManager.Instance.PlayStoryVoice("5220");
			yield return M (TutorialV2_10_03, "お役にたてず、申し訳ございません。\n再び私も軍に加えて下さい！", 15, 0.025f);

			Scene ("Center", TutorialV2_10_03_img, null, true);


			Show ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_smile01);

			//リィネ「もちろんだぞ」
			SoundManager.Instance.PlayStoryVoice("34");
			yield return M (TutorialV2_10_01, "もちろんだぞ。\n宜しく頼むのだ。", 15, 0.025f);
			Scene ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_smile01, true);


			// Jump is not yielded, so the hop runs while the voice and text of the next line play.
			Show ("Center", TutorialV2_10_03_img, null);
			//跳ねる
			Jump ("Center", 10, 0.1f);

			//ミニ「ありがとうございます！」
			SoundManager.Instance.PlayStoryVoice("5221");
			yield return M (TutorialV2_10_03, "ありがとうございます！", 15, 0.025f);
			Scene ("Center", TutorialV2_10_03_img, null, true);

			// Magi fades in on the Left slot that Rine had been shown in, replacing her there.
			Show ("Left", TutorialV2_10_04_base, TutorialV2_10_04_face_smile);
			yield return Animate ("Left", "fadein", 0.6f);

			//マギ「どうやらミニミニさんを仲間にしたことで〜」
			SoundManager.Instance.PlayStoryVoice("436");
			// This line is spoken by the _02 handle, which is マギ, matching the magi_base portrait
			// shown just before.
			yield return M (TutorialV2_10_02, "どうやらミニミニさんを仲間に\nしたことで、魔王城に新たな冒険が\n開かれたようなのですよ。", 15, 0.025f);


			// Rine returns to the Left slot with another fadein, with no Hide or Scene on Magi
			// beforehand.
			Show ("Left", TutorialV2_10_01_base, TutorialV2_10_01_face_angry02);
			yield return Animate ("Left", "fadein", 0.6f);


			//リィネ「仲間も増えたのだし、早速アスモを探しにいくのだ」
			SoundManager.Instance.PlayStoryVoice("646");
			// The last line has no Scene call after it; GoNextScene follows directly.
			yield return M (TutorialV2_10_01, "仲間も増えたのだし、\n早速アスモを探しにいくのだ。", 15, 0.025f);




			//次のシーンへ
			GoNextScene ();
		}
	}
}
