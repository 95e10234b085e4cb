/*
 * Plays one scripted story scene as a Unity coroutine. It registers the voice ids and atlas names,
 * waits for InitAtlas, creates the speakers and every image it later shows, and then steps through
 * the scene line by line. Each step either runs to completion through yield return (fades, moves,
 * timed waits and spoken lines from M) or is started with StartCoroutine or a plain call and keeps
 * running beside the next steps (music changes, shakes, jumps). Positions are addressed by the
 * slot names Center, Left, Right and Bg, and the run ends with GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C {
	public class TutorialV2_9 : StoryBase {

		public TutorialV2_9 () : base () {
		}

		/// <summary>
		/// The yields in this one method set the whole sequence. Reordering two yielded steps
		/// changes the order the player sees them in, and an unyielded call placed before a yield
		/// overlaps with it. GoNextScene is reached only after the last spoken line, so stopping
		/// this coroutine early never calls it.
		/// </summary>
		public override IEnumerator StartAnimation () {
			// Holds 29 ids, and each one is passed to PlayStoryVoice exactly once below, with no
			// other id played. A new voice line keeps that one-to-one match only if its id is
			// added here too.
			VoiceIds = new List<string> {
			"84",
			"112",
			"119",
			"129",
			"136",
			"138",
			"145",
			"235",
			"279",
			"393",
			"394",
			"406",
			"419",
			"438",
			"521",
			"523",
			"637",
			"5285",
			"5286",
			"5287",
			"5288",
			"5289",
			"5290",
			"5291",
			"5292",
			"5293",
			"5294",
			"5295",
			"5296",
			};
			// Five entries, two of them empty. This list and VoiceIds are both assigned before
			// InitAtlas is started.
			AtlasList = new List<string>{
			"StoryBase",
			string.Empty,
			string.Empty,
			"StoryBase",
			"TutorialV2",
			};
			// Yielding on the nested coroutine holds the scene until InitAtlas has finished, so
			// none of the Character or Image calls below run before it.
			yield return StartCoroutine (InitAtlas ());

			// c1 speaks every line of the figure shown as b_img. All five speakers are created
			// with the same "ffffff" argument.
			var c1 = Character ("？？？？",       "ffffff");
			var ch4 = Character ("アスモデウス", "ffffff");
			var nessa = Character ("リィネ", "ffffff");
			var mougus = Character ("マギ", "ffffff");
			var z = Character ("ブレイドドラゴン", "ffffff");

			// All faces of one character share one size: the rin_ faces use face_size (70 by 63),
			// the asmo_ faces face_size2 (60 by 50) and the magi_ faces face_size3 (30 by 30).
			// Each base image uses card_size, and b_img uses card_size4 (430 by 305).
			var bg_size = new Vector2 (320, 265);
			var card_size = new Vector2 (250, 230);
			var card_size2 = new Vector2 (320, 230);
			var card_size3 = new Vector2 (240, 240);
			var card_size4 = new Vector2 (430, 305);
			var card_size5 = new Vector2 (240, 240);
			var face_size = new Vector2 (70, 63);
			var face_size2 = new Vector2 (60, 50);
			var face_size3 = new Vector2 (30, 30);

			//img
			var bg = Image ("Tutorial06", bg_size, Atlas5);
			// bg and a_img come from Atlas5, b_img from Atlas4, and all character images from
			// Atlas.
			var a_img = Image ("247", card_size, Atlas5);
			var b_img = Image ("white_boss", card_size4, Atlas4);
			var asmo = Image ("asmo_base", card_size, Atlas);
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

			var magi = Image ("magi_base", card_size, Atlas);
			var magi_normal = Image ("magi_normal", face_size3, Atlas);
			var magi_angry = Image ("magi_angry", face_size3, Atlas);
			var magi_kirari = Image ("magi_kirari", face_size3, Atlas);
			var magi_komaru = Image ("magi_komaru", face_size3, Atlas);
			var magi_niyari = Image ("magi_niyari", face_size3, Atlas);
			var magi_sad = Image ("magi_sad", face_size3, Atlas);
			var magi_shy = Image ("magi_shy", face_size3, Atlas);
			var magi_smile = Image ("magi_smile", face_size3, Atlas);
			var magi_surprise = Image ("magi_surprise", face_size3, Atlas);
			var magi_zitome = Image ("magi_zitome", face_size3, Atlas);
			var magi_ase = Image ("magi_ase", face_size3, Atlas);

			var rin = Image ("rine_base", card_size, Atlas);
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

			// ChangeBGM and FadeIn are started but not awaited, so they run during the one-second
			// wait that follows.
			StartCoroutine (SoundManager.Instance.ChangeBGM ("ArenaMenu"));
			Bg (bg);
			StartCoroutine (FadeIn (0.1f));


			yield return new WaitForSeconds (1.0f);
			// a_img is shown, faded in, held through the first line and faded out, and only after
			// Hide is rin shown in Center.
			Show ("Center", a_img);
			yield return Animate ("Center", "fadein", 0.6f);
			yield return new WaitForSeconds (1.0f);
			// Shake is not yielded, so it plays alongside the voice and the first message.
			Shake (5, 5, 0.6f);//シェイク
			SoundManager.Instance.PlayStoryVoice ("5285");
			yield return M (z, "う……が……お前ら、何をした……？");//ブレイドドラゴン
			yield return Animate ("Center", "fadeout", 0.6f);
			//Atlas
			Hide ("Center");
			Show ("Center", rin, rin_surprise01);
			yield return Animate ("Center", "fadein", 0.6f); 
			//リィネ絵

			yield return new WaitForSeconds (1.0f);
			SoundManager.Instance.PlayStoryVoice ("129");
			yield return M (nessa, "ものすごい威力だったぞ！\nアスモ、今のは何なのだ！？");
			// After the move the slot is still addressed as Center, and asmo then fills Right.
			yield return Animate ("Center", "moveleft", 0.6f);
//アスモ登場
			Scene ("Center", rin, rin_surprise01, true);
			Show ("Right", asmo, asmo_angry);
			yield return Animate ("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice ("5286");
			yield return M (ch4, "あの白い光で、私達は一度魔法を失った。\nでも、そのおかげで魔王さまの魔力という\nつながりが生まれたの。");//アスモ//怒り顔
			Scene ("Right", asmo, asmo_angry, true);
			Show ("Center", magi, magi_smile);
			yield return Animate ("Center", "fadein", 0.6f); //マギ絵(少し表情で期待感)
			// Jump is started without a yield, so the voice and message begin while it runs.
			Jump ("Center", 10f, 0.1f);
			SoundManager.Instance.PlayStoryVoice ("406");
			yield return M (mougus, "すごい！　みんなの必殺技なのですね！");//小悪魔・マギ・・・無邪気に喜ぶ
			//絵削除
			yield return Animate ("Center", "fadeout", 0.6f);
			// The two fade-outs run one after the other, since each is yielded, and both slots are
			// hidden only after the second ends.
			yield return Animate ("Right", "fadeout", 0.6f);
			Hide ("Center");
			Hide ("Right");

//高笑いする
			StartCoroutine (SoundManager.Instance.FadeOutBGM ());

			// The music fade-out just started is not awaited, so this laugh is voiced while it
			// runs, and BossBattle starts only once this message returns.
			SoundManager.Instance.PlayStoryVoice ("5287");
			// This call and two later ones pass two extra arguments, each with 0.025f as the
			// second.
			yield return M (c1, "くっ、ははははは！", 24, 0.025f);
			StartCoroutine (SoundManager.Instance.ChangeBGM ("BossBattle"));

			Show ("Center", b_img);
			// This fade-in takes 2.0 seconds, longer than the 0.6 used for most slot animations.
			yield return Animate ("Center", "fadein", 2.0f);

			yield return new WaitForSeconds (1.0f);
			yield return Animate ("Center", "moveleft", 0.6f);
//リィネ登場
			Scene ("Center", b_img, null, true);
			Show ("Right", rin, rin_angry01);
			yield return Animate ("Right", "fadein", 0.6f);
			//リィネ絵(怒り＆恥ずかしさが混じった表情)
			SoundManager.Instance.PlayStoryVoice ("119");
			yield return M (nessa, "あ！　お前、性懲りもなく！");
			Scene ("Right", rin, rin_angry01, true);
			Show ("Center", b_img);
//悪魔男
			SoundManager.Instance.PlayStoryVoice ("5288");
			yield return M (c1, "面白い。\n我々の白きマギアブレイクに対抗して\n悪魔には悪魔のマギアブレイクがあると。");
			SoundManager.Instance.PlayStoryVoice ("5289");
			yield return M (c1, "その力で果たしてどこまで抗えるか、\n見せてもらおうではないか。");
			Scene ("Center", b_img, null, true);
			Show ("Right", asmo, asmo_angry);//Atlas
			SoundManager.Instance.PlayStoryVoice ("393");
			yield return M (ch4, "魔王さまには指一本触れさせません！");
			Scene ("Right", asmo, asmo_angry, true);
			Show ("Center", b_img);//白マント男

			SoundManager.Instance.PlayStoryVoice ("5290");
			yield return M (c1, "そうだな。");
			// The effects are spaced by yielded waits: the first SE018 plays 1.0 seconds after
			// SE032 and the second 0.3 seconds after that, right before the music fade-out starts.
			SoundManager.Instance.PlaySE ("SE032");//地響き
			yield return new WaitForSeconds (1.0f);
			SoundManager.Instance.PlaySE ("SE018");
			yield return new WaitForSeconds (0.3f);
			SoundManager.Instance.PlaySE ("SE018");

			// The next ChangeBGM call comes only after the background fades back in, so no new
			// track is started for the lines in between.
			StartCoroutine (SoundManager.Instance.FadeOutBGM ());
//アスモ倒れる
			Scene ("Center", b_img, null, true);
			Show ("Right", asmo, asmo_sad);//Atlas
			Shake (5, 5, 0.6f);//シェイク

//アスモ、苦しむ
			SoundManager.Instance.PlayStoryVoice ("394");
			yield return M (ch4, "かはっ……！");//アスモ絵
			// Right is reused without Hide: asmo fades out, and rin is shown and faded in within
			// the same slot, unlike the Center swap at the start.
			yield return Animate ("Right", "fadeout", 0.6f);
			Show ("Right", rin, rin_komaru01);
			yield return Animate ("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice ("235");
			yield return M (nessa, "アスモ！", 26, 0.025f);

			Scene ("Right", rin, rin_komaru01, true);
			Show ("Center", b_img);//白マント
			SoundManager.Instance.PlayStoryVoice ("5291");
			yield return M (c1, "魔王に用はない。");

			Scene ("Center", b_img, null, true);
			Show ("Right", rin, rin_sad01);//焦りが徐々に出てくる表情にし
			SoundManager.Instance.PlayStoryVoice ("5292");
			yield return M (nessa, "アスモ！！　目を覚ませ！");
			Scene ("Right", rin, rin_sad01, true);
			Show ("Center", b_img);
			SoundManager.Instance.PlayStoryVoice ("5293");
			yield return M (c1, "戦いで消耗しきったお前たちでは、\nたとえ魔法が使えても何もできまい。");//白マント

			Scene ("Center", b_img, null, true);
			Show ("Right", rin, rin_angry01);
			SoundManager.Instance.PlayStoryVoice ("279");
			yield return M (nessa, "アスモをどうする気だ！");
			Scene ("Right", rin, rin_komaru01, true);
			Show ("Center", b_img);//白マント（勝者の笑み）
			SoundManager.Instance.PlayStoryVoice ("5294");
			yield return M (c1, "貴様らが知る必要はない。");
			SoundManager.Instance.PlayStoryVoice ("5295");
			yield return M (c1, "ククク……さらばだ…。");
			// Center fades out first and Right then moves to the centre, but the Show that follows
			// still addresses the slot as Right.
			yield return Animate ("Center", "fadeout", 0.6f);
			yield return Animate ("Right", "movecenter", 0.6f);
			Show ("Right", rin, rin_sad02);//リィネ絵（暗めな表情）
			SoundManager.Instance.PlayStoryVoice ("136");
			yield return M (nessa, "魔王さま、どうしよう。\nアスモが、アスモが……！\n連れ去られてしまったのだ……！");
			// Right and then Bg fade out over 2.0 seconds each. Center is hidden only after both,
			// before a one-second pause and the background fade-in.
			yield return Animate ("Right", "fadeout", 2.0f);
			yield return Animate ("Bg", "fadeout", 2.0f);

			Hide ("Center");
			yield return new WaitForSeconds (1.0f);
			yield return Animate ("Bg", "fadein", 0.6f);
//リィネ悲しむ
			StartCoroutine (SoundManager.Instance.ChangeBGM ("Kanashii"));
			Show ("Center", rin, rin_sad02);//Atlas
			yield return Animate ("Center", "fadein", 0.6f);
			yield return new WaitForSeconds (1.0f);
			SoundManager.Instance.PlayStoryVoice ("138");
			yield return M (nessa, "うぅ……アスモ。");//リィネ・・・悲しい表情
			// Mirrors the earlier move: rin moves right but stays addressed as Center, and magi
			// fills Left.
			yield return Animate ("Center", "moveright", 0.6f);
//マギ登場
			Scene ("Center", rin, rin_sad02, true);
			Show ("Left", magi, magi_angry);
			yield return Animate ("Left", "fadein", 0.6f);
			//マギ絵（怒りの表情）
			SoundManager.Instance.PlayStoryVoice ("438");
			yield return M (mougus, "リィネさん！　リィネさん！\nしっかりしてください！");//小悪魔・マギ真剣な表情
			Scene ("Left", magi, magi_angry, true);
			Show ("Center", rin, rin_komaru01);
			SoundManager.Instance.PlayStoryVoice ("145");
			yield return M (nessa, "マギ……、お前は\n小さいのにしっかり者なのだな……。");
			Scene ("Center", rin, rin_komaru01, true);
			Show ("Left", magi, magi_sad);
			SoundManager.Instance.PlayStoryVoice ("521");
			yield return M (mougus, "リィネさんがしっかりしないと\n魔王軍はどうなっちゃうんです？");
			// This wait and the one after FadeOutBGM add two seconds of pause before the outburst
			// line.
			yield return new WaitForSeconds (1.0f);
			Scene ("Left", magi, magi_sad, true);
			Show ("Center", rin, rin_komaru01);
			StartCoroutine (SoundManager.Instance.FadeOutBGM ());

			yield return new WaitForSeconds (1.0f);
			Show ("Center", rin, rin_angry01);
//リィネ怒りの表情
			SoundManager.Instance.PlayStoryVoice ("637");
			yield return M (nessa, "む、むにににーーーー！\nむぐぅ！　うおーー！\nがーーーー！！");
			//リィネ悔しいそうな表情
			Scene ("Center", rin, rin_angry01, true);
			Show ("Left", magi, magi_surprise);
			SoundManager.Instance.PlayStoryVoice ("419");
			yield return M (mougus, "リィネさん？");
			// AreaMap starts as soon as the mougus line returns, and the earlier fade-out was
			// never awaited.
			StartCoroutine (SoundManager.Instance.ChangeBGM ("AreaMap"));
//新たな決意
			Scene ("Left", magi, magi_surprise, true);
			Show ("Center", rin, rin_angry01);
			SoundManager.Instance.PlayStoryVoice ("84");
			yield return M (nessa, "やってやるのだ！\n魔王さま、アスモがいない間は、\n私が軍団長代理を務めるから\n安心するのだ。");
			Scene ("Center", rin, rin_angry01, true);
			Show ("Left", magi, magi_normal);
			SoundManager.Instance.PlayStoryVoice ("523");
			yield return M (mougus, "リィネさん！");
			Scene ("Left", magi, magi_surprise, true);
			Show ("Center", rin, rin_angry01);
			SoundManager.Instance.PlayStoryVoice ("5296");
			yield return M (nessa, "敵の正体や力の謎も気になるが、\nまずはアスモを取り戻すのだ！");
			SoundManager.Instance.PlayStoryVoice ("112");
			// The closing line passes 20 and 0.025f, and GoNextScene follows once it returns.
			yield return M (nessa, "全軍、突撃〜〜！！", 20, 0.025f);
			GoNextScene ();
		}
	}
}
