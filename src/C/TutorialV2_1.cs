/*
 * Plays a fixed tutorial story written as code instead of script rows. StartAnimation sets the
 * voice ids and atlas names, waits for InitAtlas, then creates the speakers and all images before
 * any are shown. It runs a dream prologue with an unnamed speaker, fades to a second background
 * for a report scene with Asmodeus and two other demons that includes a choice, and ends on an
 * alert and a shake before GoNextScene. Each line of dialogue is preceded by PlayStoryVoice with
 * its voice id and awaited through M, so the story moves on only as each message completes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C
{
  public class TutorialV2_1 : StoryBase
  {
    #region メソッド
    /// <summary>
    /// NoConfirmBtn is set before base.Init, so it is already in place when the base setup runs.
    /// </summary>
    public override void Init()
    {
      this.NoConfirmBtn = false;
      base.Init();
    }

    override public IEnumerator StartAnimation()
    {
      // Each of these 25 ids is played below through PlayStoryVoice, and every id played below
      // appears here.
      this.VoiceIds = new List<string>()  {
        "191",
        "361",
        "362",
        "363",
        "364",
        "365",
        "536",
        "537",
        "538",
        "539",
        "540",
        "541",
        "542",
        "543",
        "544",
        "545",
        "590",
        "591",
        "5211",
        "5212",
        "5213",
        "5214",
        "5215",
        "5216",
        "5217"
      };

      // Five atlas slots for InitAtlas; the first and fifth are named and the middle three are
      // left empty. The images below are taken from Atlas or Atlas5.
      this.AtlasList = new List<string>()
      {
        "StoryBase",
        string.Empty,
        string.Empty,
        string.Empty,
        "TutorialV2"
      };

      // Atlas and Atlas5 are used by the Image calls below, so loading must finish first.
      yield return StartCoroutine(this.InitAtlas());
      // Speaker labels shown by M; the first is a placeholder name for the unnamed speaker of the
      // prologue.
      StoryCharacter characterNone = Character("？？？？");
      StoryCharacter characterAsmo = Character("アスモデウス");
      StoryCharacter characterYouen = Character("妖艶な悪魔");
      StoryCharacter characterMaid = Character("メイドな悪魔");
      // Display sizes: bg_size for backgrounds, the card sizes for full figures, and one face size
      // per character for the expression overlays.
      Vector2 bg_size = new Vector2(320f, 265f);
      Vector2 card_size = new Vector2(250f, 230f);
      Vector2 card_size2 = new Vector2(320f, 230f);
      Vector2 card_size3 = new Vector2(240f, 240f);
      Vector2 card_size4 = new Vector2(430f, 305f);
      Vector2 face_size = new Vector2(70f, 63f);
      Vector2 face_size2 = new Vector2(60f, 50f);
      Vector2 face_size3 = new Vector2(30f, 30f);
      // Two backgrounds: bg for the prologue and bg_2 after the scene change.
      StoryImage bg = Image("Tutorial01",bg_size, Atlas5);
      StoryImage bg_2 = Image("Tutorial02", bg_size, Atlas5);

      StoryImage img_none = Image("269", card_size, Atlas5);
      StoryImage img_none_angry = Image("269_1", card_size, Atlas5);
      StoryImage img_youen = Image("120", card_size, Atlas5);
      StoryImage img_maid = Image("312", card_size, Atlas5);
      StoryImage img_enemy = Image("mob_tekihei", card_size, Atlas5);
      StoryImage img_final = Image("white_boss", card_size4, Atlas5);

      // A base figure and its expressions; Show takes the base and one expression, as in
      // Show("Center", asmo, asmo_angry).
      StoryImage asmo = Image("asmo_base", card_size, Atlas);
      StoryImage asmo_redeye = Image("asmo_redeye", card_size, Atlas);
      StoryImage asmo_normal = Image("asmo_normal", face_size2, Atlas);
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

      // The fade is started without waiting; the two-second wait covers it before music and
      // dialogue start.
      Bg(bg);
      StartCoroutine(FadeIn(0.1f));
      yield return new WaitForSeconds(2f);

      StartCoroutine(SoundManager.Instance.ChangeBGM("Tutorial"));

      SoundManager.Instance.PlayStoryVoice("536");
      // The first line appears before the figure, which then fades in at Center.
      yield return M(characterNone,"あれ、魔王さまだ……。");
      Show("Center", img_none);
      yield return Animate("Center", "fadein");

      yield return new WaitForSeconds(0.3f);
      SoundManager.Instance.PlayStoryVoice("537");
      yield return MNoRemoveText(characterNone,"こんにちは、魔王さま。" +
        "\n……どうしたんですか？");
      // Both answers lead to the same text, and only the voice id depends on ChoiceFlg.
      yield return Choice("……魔王？", "……誰？");
      if (ChoiceFlg)
      {
        SoundManager.Instance.PlayStoryVoice("5211");
        yield return M(characterNone, "………？");
      }
      else
      {
        SoundManager.Instance.PlayStoryVoice("5212");
        yield return M(characterNone, "………？");
      }
      // Clears the message area before the pause.
      RemoveText();

      yield return new WaitForSeconds(0.3f);
      // Swapping the Center image changes the expression between lines without a fade.
      Show("Center", img_none_angry);
      SoundManager.Instance.PlayStoryVoice("538");
      yield return M(characterNone,"………あ、そっか。" +
        "\nここは、魔王さまの夢の中なんですね。");

      SoundManager.Instance.PlayStoryVoice("539");
      yield return M(characterNone,"魔王さまは自分が魔王さまだってことも、" +
        "\n何もかも、覚えていませんよね。");

      Show("Center", img_none);
      SoundManager.Instance.PlayStoryVoice("540");
      yield return M(characterNone,"あなたは魔王さまです。" +
        "\nそして私は……" +
        "\n" +
        "\n…うん、きっと言っても忘れちゃう…。");

      yield return new WaitForSeconds(0.3f);
      SoundManager.Instance.PlayStoryVoice("541");
      yield return M(characterNone,"……ねぇ、魔王さま。");

      SoundManager.Instance.PlayStoryVoice("542");
      yield return M(characterNone,"魔界はずっと戦いばかりで、" +
        "\nとっても大変で、" +
        "\n嫌になってしまうかもしれないけれど。");

      Show("Center", img_none_angry);
      SoundManager.Instance.PlayStoryVoice("543");
      yield return M(characterNone,"私はいつだって" +
        "\n魔王さまの味方ですから。");

      yield return new WaitForSeconds(0.3f);
      Show("Center", img_none);
      SoundManager.Instance.PlayStoryVoice("544");
      yield return M(characterNone,"だから、夢から醒めても……");
      // The figure and then the background fade out, each awaited for 0.5 s, before the last
      // prologue line.
      yield return Animate("Center","fadeout", 0.5f);
      yield return Animate("Bg", "fadeout", 0.5f);

      SoundManager.Instance.PlayStoryVoice("545");
      yield return M(characterNone,"私のこと……覚えていてくれたら、" +
        "\n嬉しいな……。");

      // Removes the faded figure so Center is empty for the next scene.
      Hide("Center");

      yield return new WaitForSeconds(1f);
      
      // The BGM fade runs while the script waits 1 s and then 2 s before switching music.
      StartCoroutine(SoundManager.Instance.FadeOutBGM());

      yield return new WaitForSeconds(2f);
      StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));
      // Scene with a null face and the flag false swaps in bg_2, which then fades in.
      Scene("Bg", bg_2, null, false);
      yield return Animate("Bg", "fadein");

      // Asmodeus is shown as base figure plus expression; later Show calls with the same base only
      // change the face.
      Show("Center", asmo, asmo_angry);
      yield return Animate("Center", "fadein");

      SoundManager.Instance.PlayStoryVoice("361");
      yield return M(characterAsmo,"——我が軍はベルグブリッジを制圧。" +
        "\n旧都バイリッツは陥落を待つばかりです。" +
        "\n間もなく英雄都にも" +
        "\n手がかかるでしょう。");

      Show("Center", asmo, asmo_normal);
      SoundManager.Instance.PlayStoryVoice("362");
      yield return M(characterAsmo,"また、南方の魔王より使者がありました。" +
        "\n我が軍に恭順するとのこと。" +
        "\n…これも魔王さまのお力ですね。");

      SoundManager.Instance.PlayStoryVoice("5213");
      yield return M(characterAsmo,"報告は以上です。");

      Show("Center", asmo, asmo_smile);
      SoundManager.Instance.PlayStoryVoice("191");
      yield return M(characterAsmo,"情勢は極めて順調ですよ、魔王さま。" +
        "\n魔王さまが魔界全土を支配する" +
        "\n『絶対魔王』となる日も、そう遠くは——");

      // Fade and then Hide empty Center before the next figure.
      yield return Animate("Center", "fadeout");

      Hide("Center");

      StartCoroutine(SoundManager.Instance.ChangeBGM("Tanoshii"));
      Show("Center", img_youen);
      yield return Animate("Center","fadein");

      SoundManager.Instance.PlayStoryVoice("5214");
      yield return M(characterYouen,"ねぇ〜、魔王さまぁ〜。" +
        "\n軍団長との難しい話が終わったならぁ、" +
        "\n早く私と遊んでよぉ〜。");
      // moveleft, then Scene at Center with the flag true, then a new figure entering at Right:
      // the same two-character layout recurs after the second choice.
      yield return Animate("Center","moveleft");
      Scene("Center", img_youen, null, true);
      Show("Right", img_maid);
      yield return Animate("Right", "moveinright");

      SoundManager.Instance.PlayStoryVoice("5215");
      yield return M(characterMaid,"あ、ずるーい！");
      Jump("Right");
      SoundManager.Instance.PlayStoryVoice("5216");
      yield return M(characterMaid,"魔王さまは、私と遊ぶのー！");

      yield return Animate("Center", "fadeout");
      yield return Animate("Right", "fadeout");
      Hide("Center");
      Hide("Right");

      Show("Center", asmo, asmo_shy);
      yield return Animate("Center", "fadein");

      SoundManager.Instance.PlayStoryVoice("363");
      yield return M(characterAsmo,"……魔王さま。" +
        "\n今日のお相手が誰か…、" +
        "\nお忘れではありませんよね？");

      // The answer picks both the expression and the voice line.
      yield return Choice("わかっている", "誰だったかな");
      if (ChoiceFlg)
      {
        Show("Center", asmo, asmo_shyero);
        SoundManager.Instance.PlayStoryVoice("590");
        yield return M(characterAsmo,"ふふ、楽しみです♪");
      }
      else
      {
        Show("Center", asmo, asmo_lonely);
        SoundManager.Instance.PlayStoryVoice("364");
        yield return M(characterAsmo,"……後でいじめちゃいますから。");
      }

      // Music fades out as the surprise begins.
      StartCoroutine(SoundManager.Instance.FadeOutBGM());
      Show("Center", asmo, asmo_surprise);
      SoundManager.Instance.PlayStoryVoice("365");
      // An exclamation mark shows at a fixed position while the line plays and is closed right
      // after it.
      yield return Emoticon("Exclamation", new Vector3(43, 169, -111), 0f, "normal", 0, 0.7f);
      yield return M(characterAsmo,"！？");
      yield return CloseEmoticon();

      yield return Animate("Center", "moveleft");
      Scene("Center", asmo,asmo_surprise, true);
      Show("Right", img_maid);
      yield return Animate("Right", "fadein");

      SoundManager.Instance.PlayStoryVoice("5217");
      yield return M(characterMaid,"アスモデウス様？" +
        "\nどうしたんですか？");

      yield return new WaitForSeconds(1f);
      Scene("Right", img_maid, null, true);

      Show("Center", asmo, asmo_surprise);
      SoundManager.Instance.PlayStoryVoice("591");
      yield return M(characterAsmo,"何かが近づいているわ。" +
        "\nなんなの、この力は……！？");
      // Sound effect and shake start together; the final one-second wait lets them play before
      // GoNextScene.
      SoundManager.Instance.PlaySE("SE043");
      Shake(5,5,0.6f);

      yield return new WaitForSeconds(1f);

      GoNextScene();
    }
    #endregion
  }
}
