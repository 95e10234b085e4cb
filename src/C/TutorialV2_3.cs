/*
 * Plays a scripted story scene as a Unity coroutine. It fills the voice and atlas lists, awaits
 * InitAtlas, builds speakers and images, then runs a series of background sections of dialogue
 * before calling GoNextScene. Every visual step goes through StoryBase helpers keyed by the slot
 * names "Center", "Right" and "Bg", so a slot filled with Show is later faded with Animate and
 * cleared with Hide under the same name. Each spoken line starts a PlayStoryVoice call right
 * before an awaited M call, while BGM changes run as separate coroutines the script doesn't wait
 * on. One Choice is offered near the end, and its outcome doesn't change the lines that follow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C
{
    /// <summary>
    /// Declares no fields of its own; VoiceIds, AtlasList, the Atlas references and the slot
    /// helpers all come from StoryBase and are set or used inside StartAnimation.
    /// </summary>
    public class TutorialV2_3 : StoryBase
    {
        /// <summary>
        /// Runs strictly top to bottom: each yield return suspends the scene until the yielded wait
        /// or animation finishes, while calls wrapped in StartCoroutine without a yield run
        /// alongside the script.
        /// </summary>
        public override IEnumerator StartAnimation()
        {
            // Every ID passed to PlayStoryVoice in this method appears here, and each of the 34
            // listed IDs is played at least once, so a new or removed voice line should be matched
            // in this list.
            VoiceIds = new List<string>(){
                "67", //リィネ_その、魔王さまのためにだな。魔力を取り戻したくてだな…
                "72", //リィネ_べ、別に嬉しくはないからな！
                "84", //リィネ_魔王軍、再始動なのだな。ふふん、この王女リィネも手伝うのだ。
                "147", //リィネ_むむむ……では残っているのは私とアスモだけか。
                "236", //リィネ_あっ　待て！　逃がさないぞ！　よくもみんなを！
                "238", //リィネ_アイツらのせいで城がめちゃくちゃに……　追いかけてボッコボコにしてやる！
                "239", //リィネ_全軍、私に続け〜！！
                "240", //リィネ_って、あれれ？　魔王軍のみんなはどこに？
                "245", //リィネ_んな！！！！！
                "250", //リィネ_ま、魔王さま。ちょっとこっちに　来て欲しいのだけど
                "251", //リィネ_ひゃわっ！？
                "253", //リィネ_あ、新しい魔王軍に…　魔王様の名前をつけたらどうかなって！
                "270", //リィネ_ま、魔力が戻ったのだ！！
                "277", //リィネ_そういえば…　ときに、アスモはどうして　さっきの戦いで魔法が使えたのだ？
                "374", //アスモデウス_深追いしてはダメです、リィネ様！
                "376", //アスモデウス_マギアブレイク……
                "377", //アスモデウス_違う、そうじゃない魔王さまには魔力が残っていた
                "378", //アスモデウス_魔王さまをお守りしなくては…
                "379", //アスモデウス_早急に軍備を固める必要があります。
                "383", //アスモデウス_簡単なことです。魔王さまと直接……
                "594", //アスモデウス_魔王さまをお守りする……
                "595", //アスモデウス_ひとまず敵は去ったようですね
                "601", //アスモデウス_多くの悪魔たちが封印されてしまったようです。逃げのびた者もいるかもしれませんが……
                "625", //アスモデウス_魔王さまの魔力のおかげで、私にも魔力が、不完全ではありますが、戻ってきました
                "627", //リィネ_う…
                "628", //リィネ_アスモ！？　止めるな～！　離すのだ～
                "5229",//　何！？　なぜ魔法を扱える！？　魔力は完全に失われたはず
                "5230",//　いったん退くぞ 撤退だ！
                "5231",//　あの白い光が、魔法を消し去った……？
                "5232",//　わからないことだらけだけど…一つだけ、はっきりしていることがあるわ。
                "5233",//この辺りを探索してみませんか？
                "5234",//では、リィネ様も早く魔法を取り戻して下さい。
                "5235",//アスモ「ごにょごにょ」
                "7843",//　（もうひとつ、大事なお話が……）
            };

            // Five entries, assigned together with VoiceIds before InitAtlas is awaited, so both
            // lists are already in place when it runs.
            AtlasList = new List<string>(){
                "StoryBase",
                "",
                "",
                "StoryBase",
                "TutorialV2"
            };

            // Awaited before any Image call, so the Atlas, Atlas4 and Atlas5 references used below
            // are read only after InitAtlas has completed.
            yield return StartCoroutine(InitAtlas());
            // Each StoryCharacter is passed as the first argument of M to pick the speaker; A
            // speaks the two enemy lines with voices 5229 and 5230.
            StoryCharacter A = Character("？？？？", "ffffff");
            StoryCharacter B = Character("アスモデウス", "ffffff");
            StoryCharacter C = Character("リィネ", "ffffff");
            StoryCharacter D = Character("側近悪魔3", "ffffff");
            StoryCharacter Z = Character("敵兵", "ffffff");

            var bg_size = new Vector2(320, 265);

            var card_size = new Vector2(250, 230);    // アスモデウス、リィネ用
            var card_size2 = new Vector2(320, 230);
            var card_size3 = new Vector2(240,240);
            var card_size4 = new Vector2(430, 305);
            var face_size = new Vector2(70, 63);      // リィネ用
            var face_size2 = new Vector2(60,50);      // アスモデウス用
            var face_size3 = new Vector2(30,30);      // 側近悪魔用

            // All three backgrounds share bg_size and come from Atlas5; BG opens the scene, BG_2
            // and BG_3 are swapped in for the later sections.
            StoryImage BG = Image("Tutorial02", bg_size, Atlas5);
            StoryImage BG_2 = Image("Tutorial03", bg_size, Atlas5);
            StoryImage BG_3 = Image("Tutorial04", bg_size, Atlas5);

            // Shown on its own, with no face layer, at the larger card_size4, and taken from
            // Atlas4 rather than Atlas.
            StoryImage a_img = Image("white_boss", card_size4, Atlas4);

            // The base images asmo and asmo_redeye use card_size, while the expressions use
            // face_size2; Show receives a base and then an expression for the same slot, as in
            // Show("Right", asmo, asmo_surprise).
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

            // Rine's base image has a prefix, but her expression sprites are looked up by bare
            // names such as "angry01", so the name passed to Image must match that spelling
            // exactly.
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

            // Not awaited, so the BGM change runs alongside the background setup and the fade-in
            // that follows.
            StartCoroutine(SoundManager.Instance.ChangeBGM("EventBattle"));

            Bg(BG);
            // FadeIn is started without a yield, so a_img is shown and begins its own fade-in
            // while the screen fade is still running.
            StartCoroutine(FadeIn());

            // The pattern used throughout: Show places images in a slot, then an awaited "fadein"
            // on that slot brings them in before any dialogue starts.
            Show("Center", a_img);
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);

            SoundManager.Instance.PlayStoryVoice("5229");
            // The voice is started just before M is awaited, so the audio and the text begin
            // together and the script resumes only once M finishes.
            yield return M(A, "何！？　なぜ魔法を扱える！？\n魔力は完全に失われたはず。", 15,0.025f);
            // After the first line the speaker moves left, and Scene re-applies the same image to
            // "Center" before the "Right" slot is filled for the reply.
            yield return Animate("Center", "moveleft", 0.6f);
            Scene("Center", a_img);

            Show("Right",asmo_redeye);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("594");
            yield return M(B, "魔王さまをお守りする……。",15,0.025f);
            Scene("Right",asmo_redeye);
            // Center is shown again without an animation so the enemy's retreat line is tied to
            // that slot after Asmo's red-eyed reply.
            Show("Center",a_img);
            SoundManager.Instance.PlayStoryVoice("5230");
            yield return M(A, "いったん退くぞ。撤退だ！",15,0.025f);

            // The two fade-outs are awaited one after the other, and Hide runs only after both, so
            // neither slot is cleared while still visible.
            yield return Animate("Center", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Center");
            Hide("Right");

            // Rine enters alone in Center with her angry face; the same angry pair is reused in
            // Scene and Show below for her follow-up line.
            Show("Center",rin,rin_angry01);
            yield return Animate("Center", "fadein", 0.6f);

            SoundManager.Instance.PlayStoryVoice("236");
            yield return M(C, "あ、待て！　逃がさないぞ！！\nよくもみんなを！！", 15,0.025f);
            yield return Animate("Center", "moveleft", 0.6f);
            Scene("Center", rin,rin_angry01);
            // Asmo arrives in two steps: the red-eyed card fades in first, then is replaced by the
            // base image with the surprised face, which gets its own fade-in.
            Show("Right", asmo_redeye);
            yield return Animate("Right", "fadein", 0.6f);
            Show("Right", asmo,asmo_surprise);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("374");
            yield return M(B, "深追いしてはダメです、リィネ様！", 15,0.025f);
            Scene("Right", asmo,asmo_surprise);
            Show("Center", rin,rin_angry01);
            SoundManager.Instance.PlayStoryVoice("628");
            yield return M(C, "アスモ！？\n止めるなー！　離すのだー！", 15,0.025f);

            // Closes the first section: characters fade out, then the background, then the BGM
            // fade-out starts without being awaited and runs during the 2-second pause before the
            // next section.
            yield return Animate("Center", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            yield return Animate("Bg", "fadeout", 1f);
            Hide("Center");
            Hide("Right");
            StartCoroutine(SoundManager.Instance.FadeOutBGM());
            yield return new WaitForSeconds(2f);

            //---
            //　リィネ、アスモデウス 以降
            //---
            Scene("Bg", BG_2, null, false);
            // The "Bg" slot receives BG_2 through the Scene call just above, before this fade-in;
            // Bg(BG_2) is called only after the fade-in completes.
            yield return Animate("Bg", "fadein", 0.6f);
            Bg(BG_2);
            // Switches to the "Kanashii" track for this section, again without waiting for the
            // change.
            StartCoroutine(SoundManager.Instance.ChangeBGM("Kanashii"));

            Show("Center", asmo,asmo_lonely);
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);

            SoundManager.Instance.PlayStoryVoice("595");
            yield return M(B, "ひとまず敵は去ったようですね。", 15,0.025f);
            yield return Animate("Center", "moveleft", 0.6f);
            Scene("Center", asmo,asmo_lonely);

            Show("Right", rin,rin_angry01);
            yield return Animate("Right", "fadein", 0.6f);

            SoundManager.Instance.PlayStoryVoice("238");
            yield return M(C, "アイツらのせいで城がめちゃくちゃに……\n追いかけてボッコボコにしてやる！",15,0.025f);
            // Shake is called without yield return, so the script goes straight on to the next
            // voice and message.
            Shake(5, 5, 0.6f);

            SoundManager.Instance.PlayStoryVoice("239");
            // Unlike every other M call, this one passes 26 as the third argument instead of 15.
            yield return M(C, "全軍、私に続け〜！！",26,0.025f);
            yield return new WaitForSeconds(1f);

            // Rine's face changes by calling Show on the occupied slot with no animation, and
            // after the line Scene sets a different surprised face, surprise02, than the one just
            // shown.
            Show("Right", rin,rin_surprise01);
            SoundManager.Instance.PlayStoryVoice("240");
            yield return M(C, "って、あれれ？\n\n魔王軍のみんなはどこに？",15,0.025f);
            Scene("Right", rin,rin_surprise02);

            Show("Center", asmo,asmo_angry);
            SoundManager.Instance.PlayStoryVoice("601");
            yield return M(B, "どうやら、多くの悪魔たちが\n封印されてしまったようです。\n\n逃げのびた者もいるかもしれませんが…。",15,0.025f);
            Scene("Center", asmo,asmo_angry);

            Show("Right", rin,rin_sad04);
            SoundManager.Instance.PlayStoryVoice("147");
            yield return M(C, "むむむ……。\nでは残っているのは私とアスモだけか。\n\nいったい、どうすればいいのだ……。",15,0.025f);

            // Both characters fade out and are hidden, then a 1-second pause precedes Asmo's solo
            // monologue in Center.
            yield return Animate("Center", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Center");
            Hide("Right");

            yield return new WaitForSeconds(1f);
            Show("Center",asmo,asmo_lonely);
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);
            // Voice 376 is played here and again for the later line about the enemy's identity,
            // each time with different on-screen text.
            SoundManager.Instance.PlayStoryVoice("376");
            yield return M(B, "マギアブレイク……。",15,0.025f);
            Show("Center",asmo,asmo_surprise);
            SoundManager.Instance.PlayStoryVoice("5231");
            yield return M(B, "あの白い光が、魔法を消し去った……？", 15,0.025f);
            yield return new WaitForSeconds(1f);
            Show("Center",asmo,asmo_angry);
            SoundManager.Instance.PlayStoryVoice("377");
            yield return M(B, "違う、そうじゃない。\n魔王さまには魔力が残っていたわ。",15,0.025f);
            SoundManager.Instance.PlayStoryVoice("625");
            yield return M(B, "魔王さまの魔力のおかげで、私にも魔力が\n不完全ではあるけど、戻ってきた。",15,0.025f);
            Show("Center",asmo,asmo_lonely);
            SoundManager.Instance.PlayStoryVoice("376");
            yield return M(B, "敵の正体と目的…、\n魔法が使えない理由…、\n\nそしてマギアブレイクとは何なのか…。", 15,0.025f);
            SoundManager.Instance.PlayStoryVoice("5232");
            yield return M(B, "わからないことだらけだけど…一つだけ、\nはっきりしていることがあるわ。", 15,0.025f);
            yield return new WaitForSeconds(1f);
            // Here the voice starts before Show switches Asmo to the angry face, unlike the nearby
            // lines that change the face first.
            SoundManager.Instance.PlayStoryVoice("378");
            Show("Center",asmo,asmo_angry);
            yield return M(B, "魔王さまを、お守りしなくては。", 15,0.025f);

            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");

            // The BGM fade-out runs while the awaited background fade-out plays, followed by a
            // 1-second pause before BG_3 is brought in.
            StartCoroutine(SoundManager.Instance.FadeOutBGM());
            yield return Animate("Bg", "fadeout", 0.6f);
            yield return new WaitForSeconds(1f);

            Scene("Bg", BG_3, null, false);
            yield return Animate("Bg", "fadein", 0.6f);
            // The "AreaMap" track starts only after the BG_3 fade-in has been awaited.
            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));

            Show("Center",asmo,asmo_angry);
            yield return Animate("Center", "fadein", 0.6f);

            SoundManager.Instance.PlayStoryVoice("379");
            yield return M(B, "魔王さま、軍団長として進言します。\n早急に軍備を固める必要があります。",15,0.025f);
            Show("Center",asmo,asmo_Normal);

            SoundManager.Instance.PlayStoryVoice("5233");
            yield return M(B, "まずはこの辺りを探索してみませんか？\n逃げのびた悪魔がいるかもしれません。", 15,0.025f);
            yield return Animate("Center", "moveleft", 0.6f);
            Scene("Center", asmo, asmo_Normal);

            Show("Right", rin,rin_strong);
            yield return Animate("Right", "fadein", 0.6f);

            SoundManager.Instance.PlayStoryVoice("84");
            yield return M(C, "魔王軍、再始動なのだな。\nふふん、この王女リィネも手伝うのだ。", 15,0.025f);
            Scene("Right", rin,rin_strong);

            Show("Center",asmo,asmo_Normal);
            SoundManager.Instance.PlayStoryVoice("5234");
            yield return M(B, "では、リィネ様も早く\n魔法を取り戻して下さい。", 15,0.025f);

            Scene("Center", asmo,asmo_Normal);
            Show("Right",rin,rin_surprise02);
            SoundManager.Instance.PlayStoryVoice("277");
            yield return M(C, "そういえば……。\nときに、アスモはどうして\nさっきの戦いで魔法が使えたのだ？", 15,0.025f);
            Scene("Right",rin,rin_surprise02);

            Show("Center",asmo,asmo_shy);

            SoundManager.Instance.PlayStoryVoice("383");
            yield return M(B, "簡単なことです。\n魔王さまと直接……", 15,0.025f);
            // Asmo moves to the centre for the whispered line and back to the left afterwards, so
            // she is in the left position again when Rine reacts in "Right".
            yield return Animate("Center", "movecenter", 0.6f);
            SoundManager.Instance.PlayStoryVoice("5235");
            yield return M(B, "ごにょごにょ。", 15,0.025f);
            yield return Animate("Center", "moveleft", 0.6f);

            Scene("Center", asmo,asmo_shy);
            Show("Right", rin,rin_komaru02);
            // Jump is not awaited, so Rine's shocked line starts together with it.
            Jump("Right");
            SoundManager.Instance.PlayStoryVoice("245");
            yield return M(C, "んな！！！！！", 15,0.025f);

            Show("Right", rin,rin_tere03);
            SoundManager.Instance.PlayStoryVoice("627");
            yield return M(C, "うっ……。", 15,0.025f);

            Show("Right", rin,rin_komaru02);
            SoundManager.Instance.PlayStoryVoice("250");
            yield return M(C, "ま、魔王さま。\nちょっとこっちに、来て欲しいのだけど。\n大事なお話が……。", 15,0.025f);

            Show("Right", rin,rin_tere03);
            SoundManager.Instance.PlayStoryVoice("67");
            yield return M(C, "その、魔王さまのためにだな。\n魔力を取り戻したくてだな……。\nもにょもにょ……。", 15,0.025f);

            // The choice is awaited but its result is not read here, so either option continues
            // into the same following lines.
            yield return Choice("リィネに触れる","なでなで");
            Show("Right", rin, rin_surprise01);
            SoundManager.Instance.PlayStoryVoice("251");
            yield return M(C, "ひゃわっ！？", 15,0.025f);
            // The shake and sound effect "SE069" are started without waiting, and the 1-second
            // pause lets them play before Rine's surprised image is shown again.
            Shake(5, 5, 0.6f);
            SoundManager.Instance.PlaySE("SE069");
            yield return new WaitForSeconds(1f);
            Show("Right", rin, rin_surprise01);

            SoundManager.Instance.PlayStoryVoice("270");
            yield return M(C, "ま、魔力が戻ったのだ！！", 15,0.025f);
            Show("Right", rin, rin_tere03);
            SoundManager.Instance.PlayStoryVoice("72");
            yield return M(C, "……べ、別に嬉しくはないからな！", 15,0.025f);

            // Each slot's fade-out is awaited and that slot is hidden before the next one fades,
            // with the background faded last and a 1-second pause after it.
            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Right");
            yield return Animate("Bg", "fadeout", 0.6f);
            yield return new WaitForSeconds(1f);

            //---
            //　モノローグ
            //---
            Show("Center",rin,rin_tere03);
            // The background was faded out just above and is not faded back in, so this closing
            // monologue shows only Rine in Center.
            yield return Animate("Center", "fadein", 0.6f);
            yield return new WaitForSeconds(1f);

            SoundManager.Instance.PlayStoryVoice("7843");
            yield return M(C, "もうひとつ、大事な話が……。", 15,0.025f);
            Show("Center",rin,rin_smile02);
            SoundManager.Instance.PlayStoryVoice("253");
            yield return M(C, "あ、新しい魔王軍に……\n魔王さまの名前をつけたらどうかなって！", 15,0.025f);

            // Called only after the final message has been awaited; nothing else in this method
            // runs after it.
            GoNextScene();
        }
    }
}
