/*
 * Plays a scripted tutorial scene over the quest map. StartAnimation loads the story atlas, builds
 * the character portraits, waits out any result popup on the map controller, and then runs a short
 * voiced dialogue. After the dialogue it slides the message window away and shows an info bubble
 * and an arrow. It keeps running until the controller's selectedSpot becomes spot "2". getReward
 * acts on the map itself: it clicks spot "3"'s road icon, then clears the arrow, bubble, skip
 * button and overlay. Both methods read and drive the TutorialQuestIndexController found on
 * StoryController.SceneController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
    public class QuestIndex02 : TutorialV2StoryBase
    {
        public QuestIndex02()
        {
        }

        /// <summary>
        /// This method only sets base-class switches and the marquee and touches no scene objects,
        /// so anything that needs the atlas or the map controller goes in StartAnimation.
        /// </summary>
        public override void StoryInit()
        {
            NoNoTapShield = false;
            NoMessageWin = false;
            NoSkipBtn = true;
            ToggleMarquee(false);
        }


        public override IEnumerator StartAnimation()
        {

            // Every id passed to PlayStoryVoice below appears in this list, so keep the two in
            // step when the dialogue changes.
            VoiceIds = new List<string> {
                "77","117","137","163","191","196","214","382","384",
                "390","403","407","529","643","644"
            };

            // Only the first slot names an atlas, and the other four entries are empty strings.
            AtlasList = new List<string> { "StoryBase",string.Empty,
                string.Empty,string.Empty,string.Empty};

            // The Image calls below read Atlas, so this coroutine is awaited to completion before
            // any portrait is built.
            yield return StartCoroutine(InitAtlas());

            StoryCharacter asmo = Character("アスモデウス", "ffffff");
            StoryCharacter rin = Character("リィネ", "ffffff");
            StoryCharacter magi = Character("マギ", "ffffff");

            // Of these sizes, card_size is used for each character's base body, face_size for
            // rin's expressions, face_size2 for asmo's and face_size3 for magi's.
            var bg_size = new Vector2(320, 265);
            var card_size = new Vector2(250, 230);
            var card_size2 = new Vector2(320, 230);
            var card_size3 = new Vector2(240, 240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240, 240);
            var face_size = new Vector2(70, 63);
            var face_size2 = new Vector2(60, 50);
            var face_size3 = new Vector2(30, 30);

            // Each character is built as one base image plus a set of expression images, and Show
            // takes a slot name together with one base/expression pair.
            StoryImage asmo_0 = Image("asmo_base", card_size, Atlas);
            StoryImage asmo_redeye_0 = Image("asmo_redeye", card_size, Atlas);
            StoryImage asmo_Normal_0 = Image("asmo_normal", face_size2, Atlas);
            StoryImage asmo_angry_0 = Image("asmo_angry", face_size2, Atlas);
            StoryImage asmo_lonely_0 = Image("asmo_lonely", face_size2, Atlas);
            StoryImage asmo_sad_0 = Image("asmo_sad", face_size2, Atlas);
            StoryImage asmo_shy_0 = Image("asmo_shy", face_size2, Atlas);
            StoryImage asmo_shyero_0 = Image("asmo_shyero", face_size2, Atlas);
            StoryImage asmo_smile_0 = Image("asmo_smile", face_size2, Atlas);
            StoryImage asmo_surprise_0 = Image("asmo_surprise", face_size2, Atlas);
            StoryImage asmo_zitome_0 = Image("asmo_zitome", face_size2, Atlas);
            StoryImage asmo_kiss_0 = Image("asmo_kiss", face_size2, Atlas);

            StoryImage magi_0 = Image("magi_base", card_size, Atlas);
            StoryImage magi_normal_0 = Image("magi_normal", face_size3, Atlas);
            StoryImage magi_angry_0 = Image("magi_angry", face_size3, Atlas);
            StoryImage magi_kirari_0 = Image("magi_kirari", face_size3, Atlas);
            StoryImage magi_komaru_0 = Image("magi_komaru", face_size3, Atlas);
            StoryImage magi_niyari_0 = Image("magi_niyari", face_size3, Atlas);
            StoryImage magi_sad_0 = Image("magi_sad", face_size3, Atlas);
            StoryImage magi_shy_0 = Image("magi_shy", face_size3, Atlas);
            StoryImage magi_smile_0 = Image("magi_smile", face_size3, Atlas);
            StoryImage magi_surprise_0 = Image("magi_surprise", face_size3, Atlas);
            StoryImage magi_zitome_0 = Image("magi_zitome", face_size3, Atlas);
            StoryImage magi_ase_0 = Image("magi_ase", face_size3, Atlas);

            StoryImage rin_0 = Image("rine_base", card_size, Atlas);
            StoryImage rin_nomal_0 = Image("nomal", face_size, Atlas);
            StoryImage rin_angry01_0 = Image("angry01", face_size, Atlas);
            StoryImage rin_angry02_0 = Image("angry02", face_size, Atlas);
            StoryImage rin_ase_0 = Image("ase", face_size, Atlas);
            StoryImage rin_kira01_0 = Image("kira01", face_size, Atlas);
            StoryImage rin_kira02_0 = Image("kira02", face_size, Atlas);
            StoryImage rin_komaru01_0 = Image("komaru01", face_size, Atlas);
            StoryImage rin_komaru02_0 = Image("komaru02", face_size, Atlas);
            StoryImage rin_komaru03_0 = Image("komaru03", face_size, Atlas);
            StoryImage rin_other01_0 = Image("other01", face_size, Atlas);
            StoryImage rin_other02_0 = Image("other02", face_size, Atlas);
            StoryImage rin_sad01_0 = Image("sad01", face_size, Atlas);
            StoryImage rin_sad02_0 = Image("sad02", face_size, Atlas);
            StoryImage rin_sad03_0 = Image("sad03", face_size, Atlas);
            StoryImage rin_sad04_0 = Image("sad04", face_size, Atlas);
            StoryImage rin_shock_0 = Image("shock", face_size, Atlas);
            StoryImage rin_smile01_0 = Image("smile01", face_size, Atlas);
            StoryImage rin_smile02_0 = Image("smile02", face_size, Atlas);
            StoryImage rin_strong_0 = Image("strong", face_size, Atlas);
            StoryImage rin_surprise01_0 = Image("surprise01", face_size, Atlas);
            StoryImage rin_surprise02_0 = Image("surprise02", face_size, Atlas);
            StoryImage rin_tere01_0 = Image("tere01", face_size, Atlas);
            StoryImage rin_tere02_0 = Image("tere02", face_size, Atlas);
            StoryImage rin_tere03_0 = Image("tere03", face_size, Atlas);

            StoryController.DummyFooter.SetActive(true);

            // When questResultLog is set, the dialogue waits for the controller's popup first. The
            // message window and overlay are hidden, the tap shield is switched on, and the loop
            // below yields one frame at a time.
            TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
            if (QuestIndex.questResultLog != null) 
            {
                MessageWindow.SetActive(false);
                StoryController.NoTapShield.SetActive(true);
                StoryController.Overlay.SetActive(false);

                // The loop exits only when both flags are true, so it keeps waiting if
                // endShowPopupProcess is already true while startShowPopupProcess is still false.
                while (QuestIndex.startShowPopupProcess == false
                    || QuestIndex.endShowPopupProcess == false)
                {
                    yield return null;
                }
                // The message window and overlay come back after the popup, while the tap shield
                // stays active.
                MessageWindow.SetActive(true);
                StoryController.Overlay.SetActive(true);

                Logger.Log("QuestIndex.endShowPopupProcess");
                Logger.Log(QuestIndex.endShowPopupProcess);
            }

            // The offset is assigned before any portrait is shown in this scene.
            DefaultOffset = new Vector2(0, -94);

            // If the unit is not already on spot "1", MoveUnit sends it to the localPosition of
            // spot 1's road icon, with string.Empty in place of a callback name.
            Models.SpotStructure spot1 = Models.SpotStructure.Get("1");

            if (QuestIndex.selectedSpot != spot1)
            {
                GameObject target1 = QuestIndex.getdRoadIconGo(spot1);
                Vector3 tgtPos1 = target1.transform.localPosition;
                QuestIndex.MoveUnit(tgtPos1, string.Empty, target1, gameObject);
            }

            // Each line follows the same order: Show a base/expression pair in a slot, fade it in
            // over 0.6 s, start the voice, then wait on M before the next step.
            Show("Center", magi_0, magi_normal_0);
            yield return Animate("Center", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("529");
            yield return M(magi, "無限コロシアムは\nこの道の先にあるです。");
            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");

            Show("Center", asmo_0, asmo_angry_0);
            yield return Animate("Center", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("382");
            yield return M(asmo, "魔王さま、慎重に進みましょう。");
            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");

            Show("Right", rin_0, rin_strong_0);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("643");
            yield return M(rin, "おおっ！！\n道の先に何か見えるのだ！");

            // Scene is called for the slot that just spoke before Show puts up the other speaker,
            // so Left and Right stay in use together until both fade out below.
            Scene("Right", rin_0, rin_strong_0);
            Show("Left", magi_0, magi_smile_0);
            yield return Animate("Left", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("407");
            yield return M(magi, "あ、あれは宝箱ですよ！\nリィネさん！！");

            Scene("Left", magi_0, magi_smile_0);
            Show("Right", rin_0, rin_smile02_0);
            SoundManager.Instance.PlayStoryVoice("644");
            yield return M(rin, "早速、行ってみるのだ！ ！");

            Scene("Right", rin_0, rin_smile02_0);
            Show("Left", magi_0, magi_smile_0);
            SoundManager.Instance.PlayStoryVoice("403");
            yield return M(magi, "行くです！\n落ちてる宝箱はしっかりいただくのが\n魔界のルールなのです。");

            yield return Animate("Left", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Left");
            Hide("Right");

            Show("Center", asmo_0, asmo_angry_0);
            yield return Animate("Center", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("390");
            yield return M(asmo, "慎重に……。");
            // The same Center slot only has its expression swapped here, with no fade between the
            // two lines.
            Show("Center", asmo_0, asmo_surprise_0);
            SoundManager.Instance.PlayStoryVoice("196");
            yield return M(asmo, "って、2人とも待ちなさ〜い！");

            yield return Animate("Center", "fadeout", 0.6f);
            Hide("Center");

            StopAutoPlay();

            // The window tweens to local y -260 over 0.5 s and calls EndMoveWindow on this object
            // when done, and the 0.7 s wait below gives 0.2 s past the tween.
            HideMessageWindow(iTween.Hash("y", -260, "time", 0.5f,
                "islocal", true, "oncomplete", "EndMoveWindow",
                "oncompletetarget", this.gameObject));
            yield return new WaitForSeconds(0.7f);

            // This polls each frame until arrow is null or inactive, so the new bubble and arrow
            // are not added while an existing arrow is still active.
            while (arrow != null && arrow.activeSelf)
            {
                yield return null;
            }

            // The window and overlay are switched off before the bubble and the arrow appear. The
            // arrow's last argument is the string "getReward", which matches the coroutine below.
            MessageWindow.SetActive(false);
            StoryController.Overlay.SetActive(false);

            // 吹き出し
            ShowInfoText("タップして宝箱をGET！\n先へ進もう", -45, 10);
            // 矢印表示
            ShowArrow(new Vector3(78, -3.5f, 0),
                      new Vector3(0, 0, 222),
                      1,
                      new Vector3(0, 1.1f, -10),
                      new Vector3(1.5f, 1.5f, 0),
                      "getReward");

            // StartAnimation keeps running, checking once per frame, until the controller's
            // selectedSpot is spot "2".
            Models.SpotStructure spot2 = Models.SpotStructure.Get("2");

            while (QuestIndex.selectedSpot != spot2)
            {
                yield return null;
            }
        }

        private void unitMoveEnd(GameObject go)
        {
        }

        // 宝箱をタップさせる
        private IEnumerator getReward(GameObject clickedArrow)
        {
            // Its name is the string passed to ShowArrow, and it receives the tapped arrow. It
            // looks up spot "3"'s road icon, waits 0.3 s, then calls clickRoadIconObject on that
            // icon as if the player had tapped it.
            TutorialQuestIndexController QuestIndex =
                StoryController.SceneController.GetComponent<TutorialQuestIndexController>();

            Models.SpotStructure spot3 = Models.SpotStructure.Get("3");
            GameObject target = QuestIndex.getdRoadIconGo(spot3);

            yield return new WaitForSeconds(0.3f);   // 演出
            QuestIndex.clickRoadIconObject(target);

            // Clean-up happens only after the click is issued: the tapped arrow and the info
            // bubble are hidden, and SkipBtn and Overlay are switched off.
            clickedArrow.SetActive(false);
            OffInfoText();

            SkipBtn.SetActive(false);
            Overlay.SetActive(false);

            yield return null;
        }
    }
}
