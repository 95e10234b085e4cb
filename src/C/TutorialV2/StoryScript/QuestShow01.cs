/*
 * Plays a scripted exchange between three speakers, then hands control to the player through a
 * tapped arrow. StoryInit sets the base-class flags. StartAnimation loads the atlas, builds
 * speaker handles and portrait images, and plays each line in a fixed order, starting a voice just
 * before it. It then moves the message window away, shows info text and an arrow whose handler is
 * clickArrowBtn, and turns off the message window, tap shield and overlay. Its last loop polls
 * arrow each frame until that is null or inactive. clickArrowBtn hides the clicked arrow and asks
 * TutorialQuestShowController on the scene controller to run SelectMainQuest.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{

    public class QuestShow01 : TutorialV2StoryBase
    {

        public override void StoryInit ()
        {
            NoNoTapShield = false;
            NoMessageWin = false;
            // Only NoSkipBtn is true here; the other two flags are set false, so this story
            // differs from its siblings that set all three true.
            NoSkipBtn = true;
        }

        public override IEnumerator StartAnimation ()
        {
            // These six IDs are exactly the ones passed to PlayStoryVoice below, each used once,
            // in a different order; add or remove an ID together with its line.
            VoiceIds = new System.Collections.Generic.List<string>(){"360","435","604","647","5339","5340"};
            
            StoryController.DummyFooter.SetActive(false);

            // Five atlas slots, only the first named; the yield makes InitAtlas finish before any
            // Image call below reads Atlas.
            AtlasList = new System.Collections.Generic.List<string>{"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty};
            yield return StartCoroutine(InitAtlas());

            // Speaker handles passed as the first argument of each M call below.
            var asmo = Character("アスモデウス", "ffffff");
            var rin = Character("リィネ", "ffffff");
            var magi = Character("マギ", "ffffff");

            var bg_size = new Vector2(320, 265);

            // Body images use card_size (250x230); each speaker's faces have their own size:
            // face_size 70x63, face_size2 60x50 and face_size3 30x30.
            var card_size = new Vector2(250, 230);
            var card_size2 = new Vector2(320, 230);

            var card_size3 = new Vector2(240, 240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240, 240);
            var face_size = new Vector2(70, 63);
            var face_size2 = new Vector2(60, 50);
            var face_size3 = new Vector2(30, 30);


            // All bodies and faces are built before the first Show, so any body can be paired with
            // any face in a slot.
            var asmo_base = Image("asmo_base", card_size, Atlas);
            var asmo_redeye = Image("asmo_redeye", card_size, Atlas);

            var asmo_Normal = Image("asmo_normal", face_size2, Atlas);
            var asmo_angry = Image("asmo_angry", face_size2, Atlas);
            var asmo_lonely = Image("asmo_lonely", face_size2, Atlas);
            var asmo_sad = Image("asmo_sad", face_size2, Atlas);
            var asmo_shy = Image("asmo_shy", face_size2, Atlas);
            var asmo_shyero = Image("asmo_shyero", face_size2, Atlas);
            var asmo_smile = Image("asmo_smile", face_size2, Atlas);
            var asmo_surprise = Image("asmo_surprise", face_size2, Atlas);
            var asmo_zitome = Image("asmo_zitome", face_size2, Atlas);
            var asmo_kiss = Image("asmo_kiss", face_size2, Atlas);


            var magi_base = Image("magi_base", card_size, Atlas);

            var magi_normal = Image("magi_normal", face_size3, Atlas);
            var magi_angry = Image("magi_angry", face_size3, Atlas);
            var magi_kirari = Image("magi_kirari", face_size3, Atlas);
            var magi_komaru = Image("magi_komaru", face_size3, Atlas);
            var magi_niyari = Image("magi_niyari", face_size3, Atlas);
            var magi_sad = Image("magi_sad", face_size3, Atlas);
            var magi_shy = Image("magi_shy", face_size3, Atlas);
            var magi_smile = Image("magi_smile", face_size3, Atlas);
            var magi_surprise = Image("magi_surprise", face_size3, Atlas);
            var magi_zitome = Image("magi_zitome", face_size3, Atlas);
            var magi_ase = Image("magi_ase", face_size3, Atlas);


            var rine_base = Image("rine_base", card_size, Atlas);
            
            // This speaker's face sprites use bare names with no prefix, unlike the asmo_ and
            // magi_ sets.
            var rin_nomal = Image("nomal", face_size, Atlas);
            var rin_angry01 = Image("angry01", face_size, Atlas);
            var rin_angry02 = Image("angry02", face_size, Atlas);
            var rin_ase = Image("ase", face_size, Atlas);
            var rin_kira01 = Image("kira01", face_size, Atlas);
            var rin_kira02 = Image("kira02", face_size, Atlas);
            var rin_komaru01 = Image("komaru01", face_size, Atlas);
            var rin_komaru02 = Image("komaru02", face_size, Atlas);
            var rin_komaru03 = Image("komaru03", face_size, Atlas);
            var rin_other01 = Image("other01", face_size, Atlas);
            var rin_other02 = Image("other02", face_size, Atlas);
            var rin_sad01 = Image("sad01", face_size, Atlas);
            var rin_sad02 = Image("sad02", face_size, Atlas);
            var rin_sad03 = Image("sad03", face_size, Atlas);
            var rin_sad04 = Image("sad04", face_size, Atlas);
            var rin_shock = Image("shock", face_size, Atlas);
            var rin_smile01 = Image("smile01", face_size, Atlas);
            var rin_smile02 = Image("smile02", face_size, Atlas);
            var rin_strong = Image("strong", face_size, Atlas);
            var rin_surprise01 = Image("surprise01", face_size, Atlas);
            var rin_surprise02 = Image("surprise02", face_size, Atlas);
            var rin_tere01 = Image("tere01", face_size, Atlas);
            var rin_tere02 = Image("tere02", face_size, Atlas);
            var rin_tere03 = Image("tere03", face_size, Atlas);

            // Set before the first Show, so the value is in place for every slot used below.
            DefaultOffset = new Vector2(0, -94);
            
            
            // Each beat follows one pattern: Show a body and face in a slot, fade it in over 0.6
            // s, start the voice, then yield on M so the next step waits until that line's routine
            // ends.
            Show("Center", magi_base, magi_angry, false);
            yield return Animate("Center", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("435");
            yield return M (magi, "コロシアムの入り口に\n着いたのです。", 15, 0.025f);
            // Center is faded out and hidden before Left appears, so the opening speaker is gone
            // before the pair take the screen.
            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");
            
            Show("Left", rine_base, rin_angry02, false);
            yield return Animate("Left", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("647");
            
            yield return M (rin, "……ここがブレイドドラゴンの\n支配する拠点なのだな。", 15, 0.025f);
            // Same slot, body and face as the Show above, now with true, applied after the line
            // and before the other side speaks.
            Scene("Left", rine_base, rin_angry02, true);
            
            Show("Right", asmo_base, asmo_angry, false);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("5339");
            yield return M (asmo, "拠点にたどり着くと、\nメインとなる魔王軍の冒険を\n進めることが出来ます。", 15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("5340");
            yield return M (asmo, "この拠点限定の試練を\n受けることも出来ます。", 15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("604");
            yield return M (asmo, "拠点ごとに特徴がある様です。\n様々な拠点を巡って、\n魔王軍を強化しましょう。", 15, 0.025f);
            Scene("Right", asmo_base, asmo_angry, true);
            
            // No Animate here: Left was shown at the start of the exchange and not hidden, so only
            // its face changes to rin_angry01.
            Show("Left", rine_base, rin_angry01, false);
            SoundManager.Instance.PlayStoryVoice("360");
            yield return M (rin, "アスモ、話が長いのだ！\n先に進むぞ！", 15, 0.025f);
            // The fades run one after the other, 0.6 s each, so 1.2 s pass before both slots are
            // hidden.
            yield return Animate("Left", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Left");
            Hide("Right");
            
            
            // Auto play is stopped before the window is moved away and the arrow takes over.
            StopAutoPlay();
            // iTween.Hash builds the tween arguments: move to local y -260 over 0.5 s, then call
            // EndMoveWindow on this object when done.
            HideMessageWindow(iTween.Hash("y", -260.0f, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            // 0.7 s is longer than the 0.5 s tween, so the window has finished moving before the
            // info text and arrow appear.
            yield return new WaitForSeconds(0.7f);

            //矢印の追加
            ShowInfoText("メインクエストをタップして\n冒険を進めよう!", 20, 35);
            // The handler is named only by the string clickArrowBtn, so the compiler will not
            // catch a rename of that private method.
            ShowArrow(new Vector3(-100, 45, 0), new Vector3(0,0,0), 1.0f, new Vector3(1.77f,0.89f,0f), new Vector3(5.05f,1.325f,0f), "clickArrowBtn", "OnClick");

            // Message window, tap shield and overlay are switched off only after the arrow is up.
            MessageWindow.SetActive(false);
            StoryController.NoTapShield.SetActive(false);

            StoryController.Overlay.SetActive(false);

            while(arrow!=null && arrow.activeSelf) yield return null;
        }
        /// <summary>
        /// Arrow handler: hides the clicked arrow first, then reaches the scene controller's
        /// TutorialQuestShowController. GetComponent returns null when that component is absent, so
        /// the scene controller must carry it or the next line throws.
        /// </summary>
        private IEnumerator clickArrowBtn(GameObject clickedArrow){
            clickedArrow.SetActive(false);
            TutorialQuestShowController QuestShow = this.StoryController.SceneController.GetComponent<TutorialQuestShowController>();
            // SendMessage looks SelectMainQuest up by name on that component's GameObject at run
            // time, so a renamed or missing receiver is only reported when the tap happens.
            QuestShow.SendMessage("SelectMainQuest");
            yield return null;
            
        }
    }
}
