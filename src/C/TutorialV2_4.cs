/*
 * Plays the scene that follows a card summon. Besides the usual voice and atlas setup, it reads
 * the user's last card through User.St.GetLastUcard() and uses that card's Name as a speaker label
 * and its ImageId as the first image shown. InitAtlas and then InitCardTexture are awaited before
 * the images are built, after which the dialogue runs through the same StoryBase slot helpers,
 * with each voice started right before its awaited M call. Two Choice prompts branch on ChoiceFlg:
 * the first changes only the voice played, the second changes the lines, and both rejoin before
 * the closing line and GoNextScene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C {
    /// <summary>
    /// Keeps no state of its own; the lists, atlas references and ChoiceFlg it uses are all
    /// inherited from StoryBase.
    /// </summary>
    public class TutorialV2_4 : StoryBase
    {
        /// <summary>
        /// Runs in order, suspending on each yield return, so every animation, pause, choice and
        /// message finishes before the next step begins.
        /// </summary>
        public override IEnumerator StartAnimation()
        {
            // All 15 IDs played below are listed here, and each listed ID is reached on at least
            // one branch of the two choices.
            VoiceIds = new List<string>(){
                "244", //リィネ_うっ…
                "248", //リィネ_ふんっ　新入りがすぐに魔王さまに可愛がってもらえると思うなよ
                "249", //リィネ_って、ちょ、ちょっと！　新入りにベタベタしすぎー！！
                "250", //リィネ_ま、魔王さま。ちょっとこっちに来て欲しいのだけど
                "251", //リィネ_ひゃわっ！？
                "252", //リィネ_み、みんな見てるのだぞ！？
                "253", //リィネ_あ、新しい魔王軍に…魔王様の名前をつけたらどうかなって！
                "383", //アスモデウス_ふふっ　よく懐いていますね
                "5237",//　………………
                "5238",//魔王さまぁ〜♪
                "5239",//無事に召喚ができたようね。
                "5240",//よしよし~♡
                "5241",//我が魔力を与える」
                "5242",//今ので彼女の魔力が回復したようですね。
                "5243",//大事な話って？
            };

            // Assigned before InitAtlas is awaited, alongside VoiceIds.
            AtlasList = new List<string>(){
                "StoryBase",
                "",
                "",
                "",
                "TutorialV2"
            };
            // Awaited before the last card is read and before any image is built, so the atlas
            // references are set up first.
            yield return StartCoroutine(InitAtlas());

            // 初めて召喚したカード取得処理
              var lastUcardCard = User.St.GetLastUcard().Card;

            // Z is created from lastUcardCard.Name, so the speaker label for the card's two lines
            // follows whichever card GetLastUcard returns.
            StoryCharacter A = Character("？？？？", "ffffff");
            StoryCharacter B = Character("アスモデウス", "ffffff");
            StoryCharacter C = Character("リィネ", "ffffff");
            StoryCharacter Z = Character(lastUcardCard.Name, "ffffff");

            var bg_size = new Vector2(320, 265);

            var card_size = new Vector2(250, 230);    // アスモデウス、リィネ用
            var card_size2 = new Vector2(320, 230);
            var card_size3 = new Vector2(240,240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240,240);
            var face_size = new Vector2(70, 63);      // リィネ用
            var face_size2 = new Vector2(60,50);      // アスモデウス用
            var face_size3 = new Vector2(30,30);      // 側近悪魔用

            // GetLastUcard() is called again here; InitCardTexture is awaited before a_img is
            // built from Atlas5 with the card's ImageId, so that lookup happens only after the
            // texture setup finishes.
            yield return InitCardTexture(1, User.St.GetLastUcard());
            StoryImage BG = Image("Tutorial04", bg_size, Atlas5);
            // Unlike the previous scene's a_img, this one uses card_size, the same size as the
            // character base images.
            StoryImage a_img = Image(lastUcardCard.ImageId, card_size, Atlas5);
            // Writes the card's name and image ID to the Unity console each time the scene plays.
            Debug.Log(lastUcardCard.Name);
            Debug.Log(lastUcardCard.ImageId);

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

            StartCoroutine(SoundManager.Instance.ChangeBGM("Menu"));

            // FadeIn is not awaited, but the 1-second pause after it gives the screen fade time to
            // run before the card appears.
            Bg(BG);
            StartCoroutine(FadeIn());
            yield return new WaitForSeconds(1f);


            // The summoned card is shown alone for its two lines, then faded out and hidden before
            // Rine enters the same slot.
            Show("Center", a_img);
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);
            SoundManager.Instance.PlayStoryVoice("5237");
            yield return M(Z, "………………。", 15,0.025f);
            SoundManager.Instance.PlayStoryVoice("5238");
            yield return M(Z, "魔王さまぁ〜♪", 15,0.025f);
            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");



            //リィネ参入
            Show("Center",rin,rin_nomal);
            // Rine takes Center, speaks, then moves left so Asmo can appear in "Right" for her
            // reply.
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);
            SoundManager.Instance.PlayStoryVoice("5239");
            yield return M(C, "無事に召喚ができたようね。", 15,0.025f);
            yield return Animate("Center", "moveleft", 0.6f);
            Scene("Center", rin,rin_nomal);

            Show("Right", asmo,asmo_smile);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("383");
            yield return M(B, "ふふっ。よく懐いていますね。",15,0.025f);
            Scene("Right", asmo,asmo_smile);

            Show("Center",rin, rin_komaru03);
            SoundManager.Instance.PlayStoryVoice("248");
            yield return M(C, "ふんっ。\n新入りがすぐに魔王さまに\n可愛がってもらえると思うなよ。",15,0.025f);

            // ChoiceFlg is read after the choice has been awaited; both branches show the same
            // face and text and differ only in playing voice 5240 or 5241.
            yield return Choice("よしよし","我が魔力を…");
            if ( ChoiceFlg )
            {
                Show("Center",rin, rin_komaru02);
                SoundManager.Instance.PlayStoryVoice("5240");
                yield return M(C, "って、", 15,0.025f);
            }
            else
            {
                Show("Center",rin, rin_komaru02);
                SoundManager.Instance.PlayStoryVoice("5241");
                yield return M(C, "って、", 15,0.025f);
            }
            // Jump is not awaited, so the shocked line starts while Rine jumps.
            Show("Center",rin, rin_shock);
            SoundManager.Instance.PlayStoryVoice("249");
            Jump("Center");
            yield return M(C, "って、ちょ、ちょっと！\n新入りにベタベタしすぎー！！\n離れろっ！　こらっ！\n離れろってばー！", 15,0.025f);
            Scene("Center", rin,rin_shock);
            Show("Right", asmo,asmo_Normal);
            SoundManager.Instance.PlayStoryVoice("5242");
            yield return M(B, "今ので彼女の魔力が回復したようですね。\nほら、リィネ様も早く魔王さまに。", 15,0.025f);
            Scene("Right", asmo,asmo_Normal);
            Show("Center", rin,rin_komaru02);
            SoundManager.Instance.PlayStoryVoice("244");
            yield return M(C, "うっ……。", 15,0.025f);

            SoundManager.Instance.PlayStoryVoice("250");
            yield return M(C, "ま、魔王さま。\nちょっとこっちに、来て欲しいのだけど。\n\n大事なお話が……。", 15,0.025f);

            yield return Choice("大事な話って？","なでなで");
            // In the true branch only voice 5243 and one line play with no face change; the other
            // branch shakes, plays voices 251 and 252, and leaves Rine on the tere03 face.
            if ( ChoiceFlg )
            {
                SoundManager.Instance.PlayStoryVoice("5243");
                yield return M(C, "あ…あのね…、", 15,0.025f);
            }
            else
            {
                Show("Center", rin, rin_komaru02);
                Shake(5, 5, 0.6f);
                SoundManager.Instance.PlayStoryVoice("251");
                yield return M(C, "ひゃわっ！？", 15,0.025f);

                Show("Center", rin,rin_tere03);
                SoundManager.Instance.PlayStoryVoice("252");
                yield return M(C, "み、みんな見てるのだぞ！？", 15,0.025f);
            }
            // Both branches rejoin here: "Right", "Center" and "Bg" each fade out over 1 second,
            // awaited in that order, and the two character slots are hidden afterwards.
            yield return Animate("Right", "fadeout", 1f);
            yield return Animate("Center", "fadeout", 1f);
            yield return Animate("Bg", "fadeout", 1f);
            Hide("Right");
            Hide("Center");

            // Rine returns alone in Center over the faded background for the closing line, after
            // which GoNextScene ends the scene.
            Show("Center",rin,rin_tere03);
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);
            SoundManager.Instance.PlayStoryVoice("253");
            yield return M(C, "そう、大事な話……。いや、ちが……。\nあ、新しい魔王軍に……、\n魔王さまの名前をつけたらどうかなって！", 15,0.025f);
            // つづく処理
            GoNextScene();
        }
    }


}
