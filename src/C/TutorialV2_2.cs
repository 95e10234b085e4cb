/*
 * Plays the tutorial cutscene that leads into a battle. After atlas loading and portrait setup it
 * runs an exchange on the Center and Right slots in which Rine, at first under the ？？？？ name,
 * warns Asmo that enemies are near. It then shows a weak demon's card collapsing, and a boss card
 * with an enemy soldier. Speaker labels follow the story rather than the portrait, so the same
 * rine image appears under two names and the boss always speaks as ？？？？. The BGM switches to
 * EventBattle partway through. The coroutine ends with BattleTransition, a 0.5 s wait, and
 * GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C
{
	public class TutorialV2_2 : StoryBase
	{

		public override IEnumerator StartAnimation ()
		{

			// Eighteen IDs; each is passed to PlayStoryVoice exactly once below, so adding or
			// removing a voice line means changing this list too.
			VoiceIds = new List<string>() {
			"225","226","227","228","229","230","366","367","368","369","592","5222","5223","5224","5225","5226","5227","5228",};

			// Same five-entry layout as the other tutorial scenes, set before InitAtlas reads it.
			AtlasList = new List<string>() {"StoryBase", string.Empty, string.Empty, "StoryBase", "TutorialV2"};


			// Awaited so that Atlas, Atlas4 and Atlas5 are only used by the Image calls after
			// InitAtlas completes.
			yield return StartCoroutine (InitAtlas ());

			//キャラ名登録
			var mob_unknown = Character ("？？？？");
			// Handles and images are numbered differently: _01 (アスモデウス) speaks over the _02 asmo
			// images, _02 (リィネ) over the _03 rine images, _03 (虚弱な悪魔) over card 073, and _01_z is
			// the soldier.
			var TutorialV2_2_01 = Character ("アスモデウス");
			var TutorialV2_2_02 = Character ("リィネ");
			var TutorialV2_2_03 = Character ("虚弱な悪魔");
			var TutorialV2_2_01_z = Character ("敵兵");


			//背景サイズ
			var bg_size = new Vector2 (320, 265);
			//画像サイズ
			var card_size = new Vector2 (250, 230);
			var card_size2 = new Vector2 (320, 230);
			var card_size3 = new Vector2 (240, 240);
			var card_size4 = new Vector2 (430, 305);
			var face_size = new Vector2 (70, 63);
			var face_size2 = new Vector2 (60, 50);
			var face_size3 = new Vector2 (30, 30);
			//背景
			var Tutorial02 = Image ("Tutorial02", bg_size, Atlas5);
			//カード変数
			var TutorialV2_2_01_img = Image ("073", card_size , Atlas5);
			// The soldier card uses card_size, while the boss card on the next line uses
			// card_size4, 430x305, the largest size here and the only image taken from Atlas4.
			var mob_tekihei_img = Image ("mob_tekihei", card_size , Atlas5);
			var mob_TutorialV2_2_boss_img = Image ("white_boss", card_size4, Atlas4);
			//asmo_base
			var TutorialV2_2_02_base = Image ("asmo_base", card_size, Atlas);
			var TutorialV2_2_02_base_redeye = Image ("asmo_redeye", card_size, Atlas);

			//asmo_face
			var TutorialV2_2_02_face_Normal = Image ("asmo_normal", face_size2, Atlas);
			var TutorialV2_2_02_face_angry = Image ("asmo_angry", face_size2, Atlas);
			var TutorialV2_2_02_face_lonely = Image ("asmo_lonely", face_size2, Atlas);
			var TutorialV2_2_02_face_sad = Image ("asmo_sad", face_size2, Atlas);
			var TutorialV2_2_02_face_shy = Image ("asmo_shy", face_size2, Atlas);
			var TutorialV2_2_02_face_shyero = Image ("asmo_shyero", face_size2, Atlas);
			var TutorialV2_2_02_face_smile = Image ("asmo_smile", face_size2, Atlas);
			var TutorialV2_2_02_face_surprise = Image ("asmo_surprise", face_size2, Atlas);
			var TutorialV2_2_02_face_zitome = Image ("asmo_zitome", face_size2, Atlas);
			var TutorialV2_2_02_face_kiss = Image ("asmo_kiss", face_size2, Atlas);
			//magi_base
			var TutorialV2_2_04_base = Image ("magi_base", card_size, Atlas);
			//magi_face
			var TutorialV2_2_04_face_normal = Image ("magi_normal", face_size3, Atlas);
			var TutorialV2_2_04_face_angry = Image ("magi_angry", face_size3, Atlas);
			var TutorialV2_2_04_face_kirari = Image ("magi_kirari", face_size3, Atlas);
			var TutorialV2_2_04_face_komaru = Image ("magi_komaru", face_size3, Atlas);
			var TutorialV2_2_04_face_niyari = Image ("magi_niyari", face_size3, Atlas);
			var TutorialV2_2_04_face_sad = Image ("magi_sad", face_size3, Atlas);
			var TutorialV2_2_04_face_shy = Image ("magi_shy", face_size3, Atlas);
			var TutorialV2_2_04_face_smile = Image ("magi_smile", face_size3, Atlas);
			var TutorialV2_2_04_face_surprise = Image ("magi_surprise", face_size3, Atlas);
			var TutorialV2_2_04_face_zitome = Image ("magi_zitome", face_size3, Atlas);
			var TutorialV2_2_04_face_ase = Image ("magi_ase", face_size3, Atlas);


			//リィネ
			var TutorialV2_2_03_base = Image ("rine_base", card_size, Atlas);

			//リィネface
			var TutorialV2_2_03_face_nomal = Image ("nomal", face_size, Atlas);
			var TutorialV2_2_03_face_angry01 = Image ("angry01", face_size, Atlas);
			var TutorialV2_2_03_face_angry02 = Image ("angry02", face_size, Atlas);
			var TutorialV2_2_03_face_ase = Image ("ase", face_size, Atlas);
			var TutorialV2_2_03_face_kira01 = Image ("kira01", face_size, Atlas);
			var TutorialV2_2_03_face_kira02 = Image ("kira02", face_size, Atlas);
			var TutorialV2_2_03_face_komaru01 = Image ("komaru01", face_size, Atlas);
			var TutorialV2_2_03_face_komaru02 = Image ("komaru02", face_size, Atlas);
			var TutorialV2_2_03_face_komaru03 = Image ("komaru03", face_size, Atlas);
			var TutorialV2_2_03_face_other01 = Image ("other01", face_size, Atlas);
			var TutorialV2_2_03_face_other02 = Image ("other02", face_size, Atlas);
			var TutorialV2_2_03_face_sad01 = Image ("sad01", face_size, Atlas);
			var TutorialV2_2_03_face_sad02 = Image ("sad02", face_size, Atlas);
			var TutorialV2_2_03_face_sad03 = Image ("sad03", face_size, Atlas);
			var TutorialV2_2_03_face_sad04 = Image ("sad04", face_size, Atlas);
			var TutorialV2_2_03_face_shock = Image ("shock", face_size, Atlas);
			var TutorialV2_2_03_face_smile01 = Image ("smile01", face_size, Atlas);
			var TutorialV2_2_03_face_smile02 = Image ("smile02", face_size, Atlas);
			var TutorialV2_2_03_face_strong = Image ("strong", face_size, Atlas);
			var TutorialV2_2_03_face_surprise01 = Image ("surprise01", face_size, Atlas);
			var TutorialV2_2_03_face_surprise02 = Image ("surprise02", face_size, Atlas);
			var TutorialV2_2_03_face_tere01 = Image ("tere01", face_size, Atlas);
			var TutorialV2_2_03_face_tere02 = Image ("tere02", face_size, Atlas);
			var TutorialV2_2_03_face_tere03 = Image ("tere03", face_size, Atlas);



			//背景表示
			Bg (Tutorial02);


			//フェード開始
			StartCoroutine (FadeIn (0.1f));

			// FadeIn runs unyielded; this 1.0 s wait keeps Asmo's portrait from appearing until it
			// has had time to play.
			yield return new WaitForSeconds (1.0f);


			// Asmo opens alone in the Center slot with the surprise face before fading in.
			Show ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise);

			//フェードイン
			yield return Animate ("Center", "fadein", 0.6f);



			yield return new WaitForSeconds (1.0f);

			//アスモ「何、今の光は……？」
			SoundManager.Instance.PlayStoryVoice("592");
			yield return M (TutorialV2_2_01, "何、今の光は……？", 15, 0.025f);


			//リィネ「ま、魔王さま〜！！」
			SoundManager.Instance.PlayStoryVoice("225");
			// Rine is still off screen here, so her first cry is labeled with the ？？？？ name rather
			// than リィネ.
			yield return M (mob_unknown, "ま、魔王さま〜！！", 15, 0.025f);

			// Started without yield, so the BGM change overlaps the moveleft animation that
			// follows.
			StartCoroutine (SoundManager.Instance.ChangeBGM ("EventBattle"));
			yield return Animate ("Center", "moveleft", 0.6f);

			//カード二枚表示
			Scene ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise, true);


			// Rine enters on the Right with moveinright while Asmo stays fixed in Center by the
			// Scene call above.
			Show ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_surprise01);

			//フェードイン
			yield return Animate ("Right", "moveinright", 0.6f);



			//リィネ「まおうさま！たいへん！たいへんや！」
			SoundManager.Instance.PlayStoryVoice("226");
			// Still under the ？？？？ label, although Rine's portrait is now visible.
			yield return M (mob_unknown, "魔王さま！\nた、大変！\u3000大変だ！！", 15, 0.025f);

			// The dialogue alternates Right and Center, and each speaker's Show is matched by a
			// Scene with the same images after their line.
			Scene ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_surprise01, true);

			//カード二枚表示
			Show ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_angry);

			//アスモ「落ち着いて下さい、リィネ様。」
			SoundManager.Instance.PlayStoryVoice("366");
			yield return M (TutorialV2_2_01, "落ち着いて下さい、リィネ様。\nいったい何が大変なんですか？", 15, 0.025f);

			Scene ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_angry, true);

			//カード二枚表示
			Show ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_surprise01);
			//跳ねる
			Jump ("Right", 10, 0.1f);

			//リィネ「もうすぐすぐそこまで敵が！」
			SoundManager.Instance.PlayStoryVoice("227");
			// From this line on, Rine speaks under the named リィネ handle instead of mob_unknown.
			yield return M (TutorialV2_2_02, "お、落ち着いてなんていられない！\n敵が、すぐそこに！", 15, 0.025f);

			//リィネ「もう東階段のあたりまで来てゆー」
			SoundManager.Instance.PlayStoryVoice("5222");
			// Two voice lines in a row with no Show or Scene between them, so the same surprised
			// portrait stays for both.
			yield return M (TutorialV2_2_02, "もう東階段の辺りまで来ているぞ！", 15, 0.025f);
			
			Scene ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_surprise01, true);

			//カード二枚表示
			Show ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_angry);
			//アスモ「そこまで敵がきているとは、師団長たちは何をしているのです」
			SoundManager.Instance.PlayStoryVoice("367");
			// \n\n leaves a blank line between the exclamation and the question.
			yield return M (TutorialV2_2_01, "！！\nそんなところまで！？\n\n…師団長たちは何をしているのです！", 15, 0.025f);

			Scene ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_angry, true);


			Show ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_sad03);

			//リィネ「みんなにげちゃてるんじゃー」
			SoundManager.Instance.PlayStoryVoice("228");
			// The face switches to sad03 for this line and to sad02 for her next one.
			yield return M (TutorialV2_2_02, "み、みんなやられてしまったのだ……。", 15, 0.025f);

			//カード二枚表示
			Scene ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_sad03, true);

			Show ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise);

			//アスモ「そんな馬鹿な、そこまでとは」
			SoundManager.Instance.PlayStoryVoice("368");
			yield return M (TutorialV2_2_01, "まさか。\nこんな短時間でそんなことが？", 15, 0.025f);

			Scene ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise, true);



			Show ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_sad02);

			//リィネ「信じられない、でもみんな魔法が使えないってー」
			SoundManager.Instance.PlayStoryVoice("229");
			yield return M (TutorialV2_2_02, "私だって信じられない！\nでも、みんな魔法が使えないのだ！", 15, 0.025f);

			Scene ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_sad02, true);

			Show ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise);

			//アスモ「魔法が使えないさまです、一体何が起きているというのですか」
			SoundManager.Instance.PlayStoryVoice("369");
			yield return M (TutorialV2_2_01, "魔法が使えない！？\n\n……一体、何が起きているというの……？", 15, 0.025f);

			Scene ("Center", TutorialV2_2_02_base, TutorialV2_2_02_face_surprise, true);

			Show ("Right", TutorialV2_2_03_base, TutorialV2_2_03_face_angry01);

			//リィネ「そんなんかんがえてる場合じゃないゆー」
			SoundManager.Instance.PlayStoryVoice("230");
			yield return M (TutorialV2_2_02, "考えるのは後だぞ、アスモ！\nもうすぐここにも敵が来る！", 15, 0.025f);

			//フェードアウト
			yield return Animate ("Center", "fadeout", 0.6f);
			// The fadeouts are yielded in turn, so Center finishes fading before Right starts;
			// both slots are then hidden.
			yield return Animate ("Right", "fadeout", 0.6f);
			Hide ("Center");
			Hide ("Right");



			// The weak demon appears as a card with no face layer and speaks through the _03
			// handle.
			Show ("Center", TutorialV2_2_01_img, null);
			//フェードイン
			yield return Animate ("Center", "fadein", 0.6f);

			//虚弱な悪魔「魔王さま・・・」
			SoundManager.Instance.PlayStoryVoice("5223");
			yield return M (TutorialV2_2_03, "ま、魔王様……\n早く、お逃げ下さい……。", 15, 0.025f);

			//揺れる
			Shake (5.0f, 5.0f, 0.6f);

			// SE018 and the voice start together, and the Shake just above runs unyielded
			// alongside them.
			SoundManager.Instance.PlaySE ("SE018");
			SoundManager.Instance.PlayStoryVoice("5224");
			// Only this M call passes 26 instead of the 15 used everywhere else.
			yield return M (TutorialV2_2_03, "あぅ！", 26, 0.025f);

			yield return new WaitForSeconds (1.0f);
			// SE042 plays 1.0 s after the last line, just before the card fades out and its slot
			// is hidden.
			SoundManager.Instance.PlaySE ("SE042");
			//フェードアウト
			yield return Animate ("Center", "fadeout", 0.6f);
			Hide ("Center");

			// SE015 leads the boss card, which fades in with 1.0f instead of the 0.6f the other
			// fadeins use.
			SoundManager.Instance.PlaySE ("SE015");
			Show ("Center", mob_TutorialV2_2_boss_img, null);
			//フェードイン
			yield return Animate ("Center", "fadein", 1.0f);

			//ミドル師団長「探したぞ・・・」
			SoundManager.Instance.PlayStoryVoice("5225");
			// The boss also speaks under the ？？？？ label throughout.
			yield return M (mob_unknown, "ここにいたか。\n\n探したぞ……。", 15, 0.025f);

			// The boss moves left and is fixed by Scene, leaving room for the soldier on the
			// Right.
			yield return Animate ("Center", "moveleft", 0.6f);


			Scene ("Center", mob_TutorialV2_2_boss_img, null, true);

			Show ("Right", mob_tekihei_img, null);
			//フェードイン
			yield return Animate ("Right", "fadein", 0.6f);

			// A 1.0 s pause with the soldier on screen and no dialogue, before Scene fixes that
			// slot.
			yield return new WaitForSeconds (1.0f);
			Scene ("Right", mob_tekihei_img, null, true);

			Show ("Center", mob_TutorialV2_2_boss_img, null);
			//ミドル師団長「念には念を・・・」
			SoundManager.Instance.PlayStoryVoice("5226");
			yield return M (mob_unknown, "念には念を、だ。\n\nお前たちは手を出さず、包囲しろ。", 15, 0.025f);
			Scene ("Center", mob_TutorialV2_2_boss_img, null, true);

			Show ("Right", mob_tekihei_img, null);
			//敵「はっ！」
			SoundManager.Instance.PlayStoryVoice("5227");
			// The soldier's single reply uses the 敵兵 handle.
			yield return M (TutorialV2_2_01_z, "はっ！", 15, 0.025f);
			//フェードアウト
			yield return Animate ("Right", "fadeout", 0.6f);

			// The soldier was faded out but not hidden; the boss is moved back to Center and shown
			// again for the closing line.
			yield return Animate ("Center", "movecenter", 0.6f);
			Show ("Center", mob_TutorialV2_2_boss_img, null);
			//ミドル師団長「苦しみぬいて・・・」
			SoundManager.Instance.PlayStoryVoice("5228");
			yield return M (mob_unknown, "ククク……。\nせいぜい足掻いてみるがいい。", 15, 0.025f);


			//バトルへ移行
			BattleTransition ();
			// BattleTransition is not yielded; GoNextScene is called after this fixed 0.5 s wait.
			yield return new WaitForSeconds (0.5f);



			//次のシーンへ
			GoNextScene ();
		}
	}
}
