/*
 * Tutorial story steps, each a subclass of TutorialV2StoryBase. StoryInit sets the NoNoTapShield,
 * NoMessageWin and NoSkipBtn flags, and StartAnimation, where overridden, plays the step as a
 * coroutine. EndTutorial01 sends a tutorial update with step "end" and moves on only if it
 * succeeds. GachaDo01 and Newcomer01 only set flags. GachaIndex01 plays a dialogue with portraits,
 * a mini character window and item icons. It then guides the player with arrows to switch the
 * gacha slot and press summon, and both actions run through TutorialGachaIndexController; Skip
 * jumps straight to the summon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;

namespace C.TutorialV2.StoryScript {
/////////////////////////////////////////////////////
// E
/////////////////////////////////////////////////////
//EndTutorial01 チュートリアル終了
public class EndTutorial01 : TutorialV2StoryBase {
	/// <summary>
	/// Sets all three flags true, the same as GachaDo01 and Newcomer01, whereas GachaIndex01 sets
	/// them false.
	/// </summary>
	public override void StoryInit(){
		NoNoTapShield = true;
		NoMessageWin = true;
		NoSkipBtn = true;
	}
	public override IEnumerator StartAnimation(){
		yield return endTutorial();
	}
	/// <summary>
	/// Builds an UpdateTutorial request with TutorialStep set to "end" and runs its Process as a
	/// coroutine. It returns that Coroutine, so StartAnimation waits for the request to finish.
	/// GoNextScene runs only on a true result; on false the step stays where it is.
	/// </summary>
	public Coroutine endTutorial(){
		UpdateTutorial tutorialDo = new UpdateTutorial();
		tutorialDo.Init();
		tutorialDo.St.TutorialStep = "end";
		return StartCoroutine(tutorialDo.Process( (bool result) => {
			if (result) {
				GoNextScene();
			}
		}));
	}
}
/////////////////////////////////////////////////////
// G
/////////////////////////////////////////////////////
//GachaDo01 魔王城召喚実行中
public class GachaDo01 : TutorialV2StoryBase {
	public override void StoryInit(){
		NoNoTapShield = true;
		NoMessageWin = true;
		NoSkipBtn = true;
		// Hides the dummy footer for this step; GachaIndex01 turns it back on before its dialogue.
		StoryController.DummyFooter.SetActive(false);
	}
}
//GachaIndex01 魔王城召喚画面初
public class GachaIndex01 : TutorialV2StoryBase {
	/// <summary>
	/// Holds the icon currently floating on screen, so Skip can destroy it if the script is cut
	/// short.
	/// </summary>
	private GameObject rainbowStone;
	/// <summary>
	/// Tells Skip whether the mini character window has already been destroyed, so it isn't
	/// destroyed twice.
	/// </summary>
	private bool isDestroyMiniRine;
	/// <summary>
	/// Sets all three flags false, unlike the other steps in this file.
	/// </summary>
	public override void StoryInit(){
		NoNoTapShield = false;
		NoMessageWin = false;
		NoSkipBtn = false;
	}
	public override  IEnumerator StartAnimation(){
		//この前にMiniRine01があるので、リィネには何も話させない(安全のため一応他の場面で使うと不便なので別名にする)
		VoiceIds = new List<string>{"53", "84", "128", "148", "241", "242", "243", "244", "403", "406", "429", "436", "5297", "5298", "5299"};
		// Only the first atlas slot is named. InitAtlas is awaited before any Image call reads
		// Atlas.
		AtlasList = new List<string>{"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty};
		yield return StartCoroutine(InitAtlas());
		StoryCharacter CharacterA = Character("リィネ", "ffffff");
		StoryCharacter CharacterB = Character("マギ", "ffffff");
		Vector2 bg_size = new Vector2(320f,265f);
		Vector2 card_size = new Vector2(250f, 230f); //,最初(0,-250)
		Vector2 card_size2 = new Vector2(320f, 230f); //マギ,最初(0,-250)
		Vector2 card_size3 = new Vector2(240f, 240f); //AM,最初(0,-250)
		Vector2 card_size4 = new Vector2(350f, 250f); //ASMO,最初(0,-250)
		Vector2 card_size5 = new Vector2(240f, 240f); //魔王,最初(0,-250)
		Vector2 face_size = new Vector2(70f, 63f);//AM
		Vector2 face_size2 = new Vector2(60f, 50f);//ASMO
		Vector2 face_size3 = new Vector2(30f, 30f);//マギ
		StoryImage asmo = Image("asmo_base", card_size, Atlas);
		StoryImage asmo_redeye = Image("asmo_redeye", card_size, Atlas);
		StoryImage asmo_Normal = Image("asmo_normal", face_size2, Atlas);
		StoryImage asmo_angry = Image("asmo_angry", face_size2, Atlas);
		StoryImage asmo_lonely = Image("asmo_lonely", face_size2, Atlas);
		StoryImage asmo_sad = Image("asmo_sad", face_size2, Atlas);
		StoryImage asmo_shy = Image("asmo_shy", face_size2, Atlas);
		StoryImage asmo_shyero = Image("asmo_shyero", face_size2, Atlas);
		StoryImage asmo_smile = Image("asmo_smile", face_size2, Atlas);
		StoryImage asmo_surprise = Image("asmo_surprise", face_size2, Atlas);
		StoryImage asmo_zitome = Image("asmo_zitome", face_size2, Atlas);
		StoryImage asmo_kiss = Image("asmo_kiss", face_size2, Atlas);
		StoryImage magi = Image("magi_base", card_size, Atlas);
		StoryImage magi_normal = Image("magi_normal", face_size3, Atlas);
		StoryImage magi_angry = Image("magi_angry", face_size3, Atlas);
		StoryImage magi_kirari = Image("magi_kirari", face_size3, Atlas);
		StoryImage magi_komaru = Image("magi_komaru", face_size3, Atlas);
		StoryImage magi_niyari = Image("magi_niyari", face_size3, Atlas);
		StoryImage magi_sad = Image("magi_sad", face_size3, Atlas);
		StoryImage magi_shy = Image("magi_shy", face_size3, Atlas);
		StoryImage magi_smile = Image("magi_smile", face_size3, Atlas);
		StoryImage magi_surprise = Image("magi_surprise", face_size3, Atlas);
		StoryImage magi_zitome = Image("magi_zitome", face_size3, Atlas);
		StoryImage magi_ase = Image("magi_ase", face_size3, Atlas);
		StoryImage rin = Image("rine_base", card_size, Atlas);
		StoryImage rin_nomal = Image("nomal", face_size, Atlas);
		StoryImage rin_angry01 = Image("angry01", face_size, Atlas);
		StoryImage rin_angry02 = Image("angry02", face_size, Atlas);
		StoryImage rin_ase = Image("ase", face_size, Atlas);
		StoryImage rin_kira01 = Image("kira01", face_size, Atlas);
		StoryImage rin_kira02 = Image("kira02", face_size, Atlas);
		StoryImage rin_komaru01 = Image("komaru01", face_size, Atlas);
		StoryImage rin_komaru02 = Image("komaru02", face_size, Atlas);
		StoryImage rin_komaru03 = Image("komaru03", face_size, Atlas);
		StoryImage rin_other01 = Image("other01", face_size, Atlas);
		StoryImage rin_other02 = Image("other02", face_size, Atlas);
		StoryImage rin_sad01 = Image("sad01", face_size, Atlas);
		StoryImage rin_sad02 = Image("sad02", face_size, Atlas);
		StoryImage rin_sad03 = Image("sad03", face_size, Atlas);
		StoryImage rin_sad04 = Image("sad04", face_size, Atlas);
		StoryImage rin_shock = Image("shock", face_size, Atlas);
		StoryImage rin_smile01 = Image("smile01", face_size, Atlas);
		StoryImage rin_smile02 = Image("smile02", face_size, Atlas);
		StoryImage rin_strong = Image("strong", face_size, Atlas);
		StoryImage rin_surprise01 = Image("surprise01", face_size, Atlas);
		StoryImage rin_surprise02 = Image("surprise02", face_size, Atlas);
		StoryImage rin_tere01 = Image("tere01", face_size, Atlas);
		StoryImage rin_tere02 = Image("tere02", face_size, Atlas);
		StoryImage rin_tere03 = Image("tere03", face_size, Atlas);
		StoryController.DummyFooter.SetActive(true);
		// Reset before the mini character window appears, so a skip from here on destroys that
		// window.
		isDestroyMiniRine = false;
		DefaultOffset = new Vector2(0, -94);
		//初期設定（拠点解放＋ガチャページに移動できるように初期設定そのまま）
		initSetting();
		Show("Center", rin, rin_strong);
		yield return Animate("Center", "fadein", 0.6f);
		SoundManager.Instance.PlayStoryVoice("241");
		yield return M(CharacterA, "ふふん、召喚魔法ね。\nならば魔王さまの力を借りるまでもない。\n二人とも、下がって見ておるがよいぞ。", 15, 0.025f);
		yield return Animate("Center", "fadeout", 0.6f);
		Hide("Center");
		//ここからミニリィネちゃんが降りて来て取説を聞かれる＋ガチャチケが足りないことに気付く
		yield return AppearMiniRineMessageWindow();
		yield return MiniRineScript.OpenFukidashi();
		SoundManager.Instance.PlayStoryVoice("242");
		yield return MMiniRine("闇に迷いし我がしもべよ……\n血の盟約により、今ここにっ！！", 15, 0.025f);
		// Two jumps with 0.3 seconds between them, before the question mark appears.
		MiniRineScript.Jump();
		yield return new WaitForSeconds(0.3f);
		MiniRineScript.Jump();
		yield return Emoticon("Question", new Vector3(100f, 100f, -111f) , 20f);
		SoundManager.Instance.PlayStoryVoice("5297");
		yield return MMiniRine("……。", 15, 0.025f);
		SoundManager.Instance.PlayStoryVoice("243");
		yield return MMiniRine("……あれ？", 15, 0.025f);
		yield return Emoticon("Exclamation", new Vector3(100f, 100f, -111f) , 20f);
		SoundManager.Instance.PlaySE("SE075");
		yield return SpriteAnimation("SmokePuf", 12, false);
		MiniRineScript.ChangeRineSprite ("Guide02");
		yield return MiniRineScript.CloseFukidashi();
		yield return CloseEmoticon();
		yield return MiniRineScript.MoveOutLeft(2.5f, false);
		DestroyMiniRineMessageWindow();
		// The window was destroyed just above, so Skip must not destroy it again.
		isDestroyMiniRine = true;
		//魔王城召喚実行中
		StopAutoPlay();
		HideMessageWindow(iTween.Hash("y", -260, "time", 1f, "islocal", true));
		yield return new WaitForSeconds(0.8f);
		yield return ShowMessageWindow();
		Show("Left", magi, magi_ase);
		yield return Animate("Left", "fadein", 0.6f);
		SoundManager.Instance.PlayStoryVoice("436");
		yield return M(CharacterB, "召喚に必要な魔石が足りないよう\nなのですよ、リィネさん。", 15, 0.025f);
		// The icon starts at (0, 140) with zero scale and grows to 105 over 1.5 seconds, parented
		// under the story UI.
		rainbowStone = GetInstantiate(StoryController.RainbowStone);
		rainbowStone.transform.parent = StoryController.UIParts.transform;
		rainbowStone.transform.localPosition = new Vector3(0, 140, 0);
		rainbowStone.transform.localScale = new Vector3(0, 0, 1);
		iTween.ScaleTo(rainbowStone, iTween.Hash("x", 105, "y", 105, "time", 1.5f, "islocal", true));
		Scene("Left", magi, magi_ase);
		Show("Right", rin, rin_komaru03);
		yield return Animate("Right", "fadein", 0.6f);
		SoundManager.Instance.PlayStoryVoice("244");
		yield return M(CharacterA, "ぐぬぬ……。\n5個も持ってないのだ。", 15, 0.025f);
		iTween.ScaleTo(rainbowStone, iTween.Hash("x", 0, "y", 0, "time", 1.0f, "islocal", true));
		Destroy(rainbowStone);
		Scene("Right", rin, rin_komaru03);
		//宝箱から取得した魔石について話す
		Show("Left", magi, magi_surprise);
		SoundManager.Instance.PlayStoryVoice("429");
		yield return M(CharacterB, "そういえば……、\nさっき道端の宝箱に入ってた\nアレは何なのです？", 15, 0.025f);
		// A second icon from the same prefab, with its sprite swapped to "nakamapt". It is only
		// shrunk below and never destroyed in this script, so the field still holds it for Skip.
		rainbowStone = GetInstantiate(StoryController.RainbowStone);
		rainbowStone.GetComponent<UISprite> ().spriteName = "nakamapt";
		rainbowStone.transform.parent = StoryController.UIParts.transform;
		rainbowStone.transform.localPosition = new Vector3(0, 140, 0);
		rainbowStone.transform.localScale = new Vector3(0, 0, 1);
		iTween.ScaleTo(rainbowStone, iTween.Hash("x", 105, "y", 105, "time", 1.5f, "islocal", true));
		Scene("Left", magi, magi_surprise);
		Show("Right", rin, rin_angry02);
		SoundManager.Instance.PlayStoryVoice("148");
		yield return M(CharacterA, "アレというとこの仲魔ptだな。\nなになに……。", 15, 0.025f);
		iTween.ScaleTo(rainbowStone, iTween.Hash("x", 0, "y", 0, "time", 1.0f, "islocal", true));
		Show("Right", rin, rin_surprise02);
		SoundManager.Instance.PlayStoryVoice("5298");
		yield return M(CharacterA, "[魔王城ガチャ デ 使用デキマス]\n……と書いてあるな。", 15, 0.025f);
		Show("Right", rin, rin_strong);
		SoundManager.Instance.PlayStoryVoice("84");
		yield return M(CharacterA, "これならすぐに\n召喚できそうだぞ、マギ！", 15, 0.025f);
		Scene("Right", rin, rin_strong);
		Show("Left", magi, magi_smile);
		SoundManager.Instance.PlayStoryVoice("403");
		yield return M(CharacterB, "はい！\nさっそく魔王城に行くです！", 15, 0.025f);
		Scene("Left", magi, magi_surprise);
		Show("Right", rin, rin_strong);
		SoundManager.Instance.PlayStoryVoice("5299");
		yield return M(CharacterA, "上のアイコンから、魔王城ガチャに\n行くのだ。", 15, 0.025f);
		Hide("Left");
		Hide("Right");
		yield return HideMessageWindow();
		//魔王城ガチャへ移動
		ShowInfoText ("魔王城ガチャでは仲魔ptで召喚できる。移動しよう！", 70f, 150f);
		// The arrow's click is wired by name to ChangeGachaSlot. The loop below holds the story
		// until that handler deactivates the arrow, or until the arrow is gone.
		GameObject arrow = ShowArrow (new Vector3 (-50f, 160f, 0f), new Vector3 (0f, 0f, 0f), 1, new Vector3 (-0.05f, 0.9f, -10f), new Vector3 (1f, 1f, 0f), "ChangeGachaSlot", "OnClick");
		while( arrow != null && arrow.activeSelf){
			yield return null;
		}
		OffInfoText();
		//魔王城ガチャに移動した
		yield return ShowMessageWindow();
		Show("Right", rin, rin_surprise01);
		SoundManager.Instance.PlayStoryVoice("128");
		yield return M(CharacterA, "ひとっ飛びで魔王城に着いたぞ。", 15, 0.025f);
		Scene("Right", rin, rin_strong);
		Show("Left", magi, magi_smile);
		SoundManager.Instance.PlayStoryVoice("406");
		yield return M(CharacterB, "開放した拠点の召喚所へは、\n一発で飛んでいけるみたいなのです。\n便利なのです。", 15, 0.025f);
		Scene("Left", magi, magi_surprise);
		Show("Right", rin, rin_smile02);
		SoundManager.Instance.PlayStoryVoice("53");
		yield return M(CharacterA, "魔王さま、召喚をお願いするのだ！", 15, 0.025f);
		yield return Animate("Left", "fadeout", 0.6f);
		yield return Animate("Right", "fadeout", 0.6f);
		Hide("Left");
		Hide("Right");
		StopAutoPlay();
		//ウィンドウ消去かつ表示でイベント積む
		HideMessageWindow(iTween.Hash("y", -260, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
		yield return new WaitForSeconds(0.7f);
		//召喚
		arrow = ShowArrow (new Vector3 (-65f, -140f, 0f), new Vector3 (0f, 0f, 0f), 1, new Vector3 (-0.05f, 0.9f, -10f), new Vector3 (2f, 1.15f, 0f), "clickGachaBtn", "OnClick");
		ShowInfoText ("この地に封印された\n悪魔を召還しよう！", 55f, -150f);
		while( arrow != null && arrow.activeSelf){
			yield return null;
		}
	}
	/// <summary>
	/// Removes the mini character window only if the script hasn't already removed it, along with
	/// any remaining icon. It then resets without a scene change and runs the summon directly,
	/// passing a null arrow.
	/// </summary>
	public override void Skip(GameObject go)
	{
		if (!isDestroyMiniRine) { DestroyMiniRineMessageWindow(); }
		if(rainbowStone != null){Destroy(rainbowStone);}
		SkipNoChangeSceneReset();
		StartCoroutine(clickGachaBtn(null));
	}
	/// <summary>
	/// Puts the gacha screen into its tutorial mode before any dialogue plays.
	/// </summary>
	public void initSetting(){
		TutorialGachaIndexController TutorialIndex = StoryController.SceneController.GetComponent<TutorialGachaIndexController>();
		TutorialIndex.TutorialMode();
	}
	/// <summary>
	/// After a 0.2-second delay, the clicked arrow is hidden, which ends the wait loop in
	/// StartAnimation. The slot change then runs on the scene's TutorialGachaIndexController.
	/// </summary>
	public IEnumerator ChangeGachaSlot(GameObject clickedArrow) {
		yield return new WaitForSeconds(0.2f);
		if(clickedArrow != null){
			clickedArrow.SetActive (false);
		}
		Logger.Log ("ChangeGachaSlot!");
		TutorialGachaIndexController gachaIndex = StoryController.SceneController.GetComponent<TutorialGachaIndexController>();
		yield return StartCoroutine(gachaIndex.TutorialChangeGachaSlot());
		yield return null;
	}
	/// <summary>
	/// Uses the same delay and arrow handling as ChangeGachaSlot. With the null arrow passed from
	/// Skip, nothing is hidden and the summon runs at once after the delay.
	/// </summary>
	private IEnumerator clickGachaBtn(GameObject clickedArrow) {
		yield return new WaitForSeconds(0.2f);
		if(clickedArrow != null){
			clickedArrow.SetActive (false);
		}
		Logger.Log ("clickGachaBtn!");
		//魔王城ガチャの召喚のスクリプトを借りる
		TutorialGachaIndexController gachaIndex = StoryController.SceneController.GetComponent<TutorialGachaIndexController>();
		yield return StartCoroutine(gachaIndex.doGacha());
	}
}
/////////////////////////////////////////////////////
// N
/////////////////////////////////////////////////////
//Newcomer01 新たな影登場
public class Newcomer01 : TutorialV2StoryBase {
	/// <summary>
	/// Same flags as EndTutorial01; this class overrides nothing else.
	/// </summary>
	public override void StoryInit(){
		NoNoTapShield = true;
		NoMessageWin = true;
		NoSkipBtn = true;
	}
}
}
