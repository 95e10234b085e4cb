/*
 * Runs a scripted tutorial story as a coroutine during a quest battle. It registers voice ids and
 * atlases, builds speaker and image handles, then alternates shown dialogue with turns the player
 * controls. After an opening line on the Center slot it enables the user attack state and polls
 * every frame until the player's units have all acted. It then returns to the tutorial scene state
 * for a voiced exchange on the Right slot, and runs an enemy attack on a chosen unit partway
 * through. Small handlers at the end deactivate a given arrow object, and one of them also
 * forwards a click to the first dropped box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.TutorialV2.StoryScript
{
	/// <summary>
	/// Story script subclass; Show, Animate, M, EnemyAttackToUnit and the battle access all come
	/// through base.
	/// </summary>
	public class QuestBattle03 : TutorialV2StoryBase
	{
		/// <summary>
		/// Sets three flags on the base story to true, while QuestBattle04 sets only NoSkipBtn, so
		/// the two scripts differ in the other two flags.
		/// </summary>
		public override void StoryInit()
		{
			base.NoNoTapShield = true;
			base.NoMessageWin = true;
			base.NoSkipBtn = true;
		}

		public override IEnumerator StartAnimation()
		{
			// Covers every clip played below, 5306 through 5323 in sequence, plus further ids; the
			// list is assigned before InitAtlas runs.
			this.VoiceIds = new List<string>
			{
				"8",
				"32",
				"36",
				"48",
				"85",
				"127",
				"148",
				"186",
				"191",
				"268",
				"423",
				"5306",
				"5307",
				"5308",
				"5309",
				"5310",
				"5311",
				"5312",
				"5313",
				"5314",
				"5315",
				"5316",
				"5317",
				"5318",
				"5319",
				"5320",
				"5321",
				"5322",
				"5323"
			};
			// Keeps five slots with empty strings in the middle three; the card image "247" below
			// reads from Atlas5, while every other Image call uses Atlas.
			this.AtlasList = new List<string>
			{
				"StoryBase",
				string.Empty,
				string.Empty,
				string.Empty,
				"TutorialV2"
			};
			// Yielding the Coroutine returned by StartCoroutine pauses here until InitAtlas
			// completes, so the Character and Image calls after it run only once that coroutine
			// has finished.
			yield return base.StartCoroutine(this.InitAtlas());
			StoryCharacter hero1 = this.Character("アスモデウス", "ffffff");
			StoryCharacter hero2 = this.Character("リィネ", "ffffff");
			StoryCharacter hero3 = this.Character("マギ", "ffffff");
			StoryCharacter monster1 = this.Character("ブレイドドラゴン", "ffffff");
			// Base portraits use card_size, while faces use face_size2 for the asmo set,
			// face_size3 for the magi set and face_size for the rin set.
			Vector2 bg_size = new Vector2(320f, 265f);
			Vector2 card_size = new Vector2(250f, 230f);
			Vector2 card_size2 = new Vector2(320f, 230f);
			Vector2 card_size3 = new Vector2(240f, 240f);
			Vector2 card_size4 = new Vector2(350f, 250f);
			Vector2 card_size5 = new Vector2(240f, 240f);
			Vector2 face_size = new Vector2(70f, 63f);
			Vector2 face_size2 = new Vector2(60f, 50f);
			Vector2 face_size3 = new Vector2(30f, 30f);
			StoryImage setlist1_img_C = this.Image("247", card_size, this.Atlas5);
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
			StoryImage magi = this.Image("magi_base", card_size, this.Atlas);
			StoryImage magi_normal = this.Image("magi_normal", face_size3, this.Atlas);
			StoryImage magi_angry = this.Image("magi_angry", face_size3, this.Atlas);
			StoryImage magi_kirari = this.Image("magi_kirari", face_size3, this.Atlas);
			StoryImage magi_komaru = this.Image("magi_komaru", face_size3, this.Atlas);
			StoryImage magi_niyari = this.Image("magi_niyari", face_size3, this.Atlas);
			StoryImage magi_sad = this.Image("magi_sad", face_size3, this.Atlas);
			StoryImage magi_shy = this.Image("magi_shy", face_size3, this.Atlas);
			StoryImage magi_smile = this.Image("magi_smile", face_size3, this.Atlas);
			StoryImage magi_surprise = this.Image("magi_surprise", face_size3, this.Atlas);
			StoryImage magi_zitome = this.Image("magi_zitome", face_size3, this.Atlas);
			StoryImage magi_ase = this.Image("magi_ase", face_size3, this.Atlas);
			StoryImage rin = this.Image("rine_base", card_size, this.Atlas);
			StoryImage rin_nomal = this.Image("nomal", face_size, this.Atlas);
			StoryImage rin_angry01 = this.Image("angry01", face_size, this.Atlas);
			StoryImage rin_angry02 = this.Image("angry02", face_size, this.Atlas);
			StoryImage rin_ase = this.Image("ase", face_size, this.Atlas);
			StoryImage rin_kira01 = this.Image("kira01", face_size, this.Atlas);
			StoryImage rin_kira02 = this.Image("kira02", face_size, this.Atlas);
			StoryImage rin_komaru01 = this.Image("komaru01", face_size, this.Atlas);
			StoryImage rin_komaru02 = this.Image("komaru02", face_size, this.Atlas);
			StoryImage rin_komaru03 = this.Image("komaru03", face_size, this.Atlas);
			StoryImage rin_other01 = this.Image("other01", face_size, this.Atlas);
			StoryImage rin_other02 = this.Image("other02", face_size, this.Atlas);
			StoryImage rin_sad01 = this.Image("sad01", face_size, this.Atlas);
			StoryImage rin_sad02 = this.Image("sad02", face_size, this.Atlas);
			StoryImage rin_sad03 = this.Image("sad03", face_size, this.Atlas);
			StoryImage rin_sad04 = this.Image("sad04", face_size, this.Atlas);
			StoryImage rin_shock = this.Image("shock", face_size, this.Atlas);
			StoryImage rin_smile01 = this.Image("smile01", face_size, this.Atlas);
			StoryImage rin_smile02 = this.Image("smile02", face_size, this.Atlas);
			StoryImage rin_strong = this.Image("strong", face_size, this.Atlas);
			StoryImage rin_surprise01 = this.Image("surprise01", face_size, this.Atlas);
			StoryImage rin_surprise02 = this.Image("surprise02", face_size, this.Atlas);
			StoryImage rin_tere01 = this.Image("tere01", face_size, this.Atlas);
			StoryImage rin_tere02 = this.Image("tere02", face_size, this.Atlas);
			StoryImage rin_tere03 = this.Image("tere03", face_size, this.Atlas);
			this.DefaultOffset = new Vector2(0f, -94f);
			// Switches to the tutorial scene state before units are looked up and the first
			// message shows; the same call follows the player's turn further down.
			yield return base.ChangeTutorialSceneState();
			// Units are looked up by card id; rineUnitStatus is the target later handed to
			// EnemyAttackToUnit.
			NewQuestBattle.Model.UnitStatus rineUnitStatus = base.GetUnitStatusByCardId("0099");
			NewQuestBattle.Model.UnitStatus asumoUnitStatus = base.GetUnitStatusByCardId("0116");
			NewQuestBattle.Model.UnitStatus enemy_a = null;
			// Takes the first non-null entry of the actable units: with [null, A, B] the break
			// stops at A, and if the list is empty or holds only nulls, enemy_a stays null.
			List<NewQuestBattle.Model.UnitStatus> enemies = base.battle.GetActableUnits(false);
			for (int i = 0; i < enemies.Count; i++)
			{
				if (enemies[i] != null)
				{
					enemy_a = enemies[i];
					break;
				}
			}
			// Shows card image 247 with no face overlay (null) on the Center slot, fades it in
			// over 0.6 s, then starts the voice and waits on the line.
			base.Show("Center", setlist1_img_C, null, false);
			yield return base.Animate("Center", "fadein", 0.6f);
			// Each PlayStoryVoice id is started just before the M call for the matching line, so
			// the voice begins as the text starts.
			SoundManager.Instance.PlayStoryVoice("5306");
			yield return base.M(monster1, "グルルルル。さぁ、かかってこい！\n(タップで操作開始！)", 15, 0.025f);
			// The fade-out is awaited before Hide, so the image is removed only after the
			// animation ends.
			yield return base.Animate("Center", "fadeout", 0.6f);
			base.Hide("Center");
			yield return base.HideMessageWindow();
			// Hands control to the player with the attack state set to true; QuestBattle04 passes
			// false here.
			yield return base.ChangeUserAttackState(true, null);
			// yield return null resumes on the next frame, so this polls once per frame until
			// AllOwnEndAction on the static QuestBattleMain.battle reports true; the unit list
			// above came from base.battle instead.
			while (!QuestBattleMain.battle.AllOwnEndAction())
			{
				yield return null;
			}
			yield return base.ChangeTutorialSceneState();
			// Every exchange from here repeats one pattern on the Right slot: Show swaps in the
			// speaker's base and face images, fadein runs for 0.6 s, the voice starts, and M
			// blocks until the message is done.
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5307");
			yield return base.M(hero1, "ブレイドドラゴンの攻撃は強力です。\n敵の攻撃から身を守るために、\nブロッキングを使いましょう", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5308");
			yield return base.M(hero2, "ブロッキング？", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5309");
			yield return base.M(hero1, "敵の攻撃タイミングで、\n味方をタップするとダメージを軽減できます。", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5310");
			yield return base.M(hero2, "おおっ！でも難しそうだな……", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5311");
			yield return base.M(hero1, "攻撃を受ける悪魔が\n一瞬、光るのが目印です。\n(タップで操作開始！)", 15, 0.025f);
			// Runs an enemy attack on the unit found by card id "0099" and waits for it before the
			// next line is shown.
			yield return base.EnemyAttackToUnit(rineUnitStatus);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5312");
			yield return base.M(hero2, "おぉっ！", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5313");
			yield return base.M(hero1, "魔王さま！\nブロッキングを駆使して、\nこの暴竜に打ち勝ちましょう\n(タップで操作開始！)", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5314");
			yield return base.M(hero1, "くっ、押されています……！", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5315");
			yield return base.M(hero2, "敵がMPを落とさないから、\nスキルも使えないのだ。", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5316");
			yield return base.M(hero1, "なんだか湧き上がる力を感じる……。", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5317");
			yield return base.M(hero2, "アスモもか、私も感じるぞ。", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5318");
			yield return base.M(hero1, "魔王さまの魔力を通して、\n私たち互いの魔力が\n戦いの中で、増幅されているんだわ。", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5319");
			yield return base.M(hero2, "よくわからんが、\nもうすぐ力が溜まりそうなのだ。\n(タップで操作開始！)", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5320");
			yield return base.M(hero2, "共鳴する魔力が全開に…！\nなんかスゴイ技が出せそうなのだ！", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5321");
			yield return base.M(hero2, "うずうずする！\nは早く発動したいのだけど、\n技の名前が欲しいのだ！\nな、なんでもいいから早く！", 15, 0.025f);
			base.Show("Right", asmo, asmo_angry, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5322");
			yield return base.M(hero1, "……マギアブレイク。", 15, 0.025f);
			base.Show("Right", rin, rin_surprise01, false);
			yield return base.Animate("Right", "fadein", 0.6f);
			SoundManager.Instance.PlayStoryVoice("5323");
			yield return base.M(hero2, "マギアブレイクだな！\nよし、いっくぞー！\n(タップで操作開始！)", 15, 0.025f);
			// Waits one last frame before the coroutine ends.
			yield return null;
		}

		/// <summary>
		/// Each tap handler takes the tapped arrow object and only deactivates it.
		/// </summary>
		private void tapItem(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
		}

		private void tapUnit(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
		}

		private void tapYes(GameObject clickedArrow)
		{
			clickedArrow.SetActive(false);
		}

		/// <summary>
		/// Uses Unity's SendMessage to call OnClicked on the first dropped box before hiding the
		/// arrow; index 0 needs go_DroppedBoxes to hold at least one box, or the indexer throws.
		/// </summary>
		private void tapTreasureBox(GameObject clickedArrow)
		{
			QuestBattleMain.go_DroppedBoxes[0].SendMessage("OnClicked");
			clickedArrow.SetActive(false);
		}
	}
}
