/*
 * Plays the last tutorial scene on the quest map. After the usual atlas load, portrait setup and
 * popup wait, rin speaks and the player picks one of two destinations through Choice, and
 * ChoiceFlg selects which voiced reply follows. The real footer's inner part is then switched on
 * in place of DummyFooter, the message window slides off, and the controller shows its spot arrow.
 * endTutorial is started to send the tutorial step "end" through Models.UpdateTutorial.
 * StartAnimation polls User.St.EndTutorial each frame and returns only once it is true, while
 * endTutorial records its own result separately in clearTutorial.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Models;

namespace C.TutorialV2.StoryScript
{
    public class QuestIndex04 : TutorialV2StoryBase
    {
        /// <summary>
        /// This is set to true only when UpdateTutorial.Process reports success through its
        /// callback. It stays false on failure and is not reset anywhere in this class.
        /// </summary>
        public bool clearTutorial = false;
        public QuestIndex04()
        {
        }

        public override void StoryInit()
        {
            NoNoTapShield = false;
            NoMessageWin = false;
            NoSkipBtn = true;
            ToggleMarquee(false);
        }

        public override IEnumerator StartAnimation()
        {

            // This list holds every id played below, including both branch replies (5338 and 233).
            VoiceIds = new List<string> {
                "84","233","240","639","5338"
            };

            AtlasList = new List<string> { "StoryBase",string.Empty,
                string.Empty,string.Empty,string.Empty};

            yield return StartCoroutine(InitAtlas());

            // Only rin is created as a speaker in this scene.
            StoryCharacter rin = Character("リィネ", "ffffff");

            var bg_size = new Vector2(320, 265);
            var card_size = new Vector2(250, 230);
            var card_size2 = new Vector2(320, 230);
            var card_size3 = new Vector2(240, 240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240, 240);
            var face_size = new Vector2(70, 63);
            var face_size2 = new Vector2(60, 50);
            var face_size3 = new Vector2(30, 30);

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

            // The tap shield is switched off during the popup wait and back on afterwards, the
            // same handling as in QuestIndex03.
            TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
            if (QuestIndex.questResultLog != null)
            {
                MessageWindow.SetActive(false);
                StoryController.NoTapShield.SetActive(false);
                StoryController.Overlay.SetActive(false);

                // The loop exits only when both popup flags are true, yielding one frame per pass.
                while (QuestIndex.startShowPopupProcess == false
                    || QuestIndex.endShowPopupProcess == false)
                {
                    yield return null;
                }

                MessageWindow.SetActive(true);
                StoryController.NoTapShield.SetActive(true);
                StoryController.Overlay.SetActive(true);

                Logger.Log("QuestIndex.endShowPopupProcess");
                Logger.Log(QuestIndex.endShowPopupProcess);
            }

            DefaultOffset = new Vector2(0, -94);

            Show("Right", rin_0, rin_angry02_0);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("84");
            yield return M(rin, "よし！\n早速、出発なのだ！");

            // There is a one-second pause between the two lines, after which the same Right slot
            // only changes its expression.
            yield return new WaitForSeconds(1.0f);
            Show("Right", rin_0, rin_komaru01_0);
            SoundManager.Instance.PlayStoryVoice("240");
            yield return M(rin, "とはいったものの\n……これからどうするのだ？魔王さま");

            // Choice is awaited before ChoiceFlg is read below, so the branch sees the player's
            // pick.
            yield return Choice("噂の賢人を尋ねる",
                                "北の村を尋ねる");

            // The footer switch happens after the choice. DummyFooter is turned off, and the
            // object tagged "Footer" has its FooterInner child enabled.
            StoryController.DummyFooter.SetActive(false);
            GameObject Footer = GameObject.FindWithTag("Footer");
            Footer.transform.FindChild("FooterInner").gameObject.SetActive(true);

            // A true ChoiceFlg plays voice 5338 and a false one plays 233, and both branches use
            // the same angry02 expression.
            if (ChoiceFlg)
            {
                Show("Right", rin_0, rin_angry02_0);
                SoundManager.Instance.PlayStoryVoice("5338");
                yield return M(rin, "北の村の賢人？\n" +
                                    "そこに行けばわかるのだな！？");
            }
            else
            {
                Show("Right", rin_0, rin_angry02_0);
                SoundManager.Instance.PlayStoryVoice("233");
                yield return M(rin, "北の砂の村……。\n" +
                                    "そこに何かがあるのだな！？");
            }

            // This closing line plays after either branch.
            Show("Right", rin_0, rin_angry01_0);
            SoundManager.Instance.PlayStoryVoice("639");
            yield return M(rin, "よーし。行き先、決定！\n" +
                                "全軍、突撃〜！");

            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Right");

            StopAutoPlay();
            // The window tweens to local y -260 in 0.5 s, and the 0.7 s wait lets it finish before
            // the spot arrow is shown.
            HideMessageWindow(iTween.Hash("y", -260, "time", 0.5f,
                "islocal", true, "oncomplete", "EndMoveWindow",
                "oncompletetarget", this.gameObject));
            yield return new WaitForSeconds(0.7f);
            ViewSpotArrow();

            // endTutorial is started without being awaited. The loop below polls
            // User.St.EndTutorial once per frame instead, so StartAnimation finishes only when
            // that flag becomes true.
            StartCoroutine(endTutorial());

            while (User.St.EndTutorial == false)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Init is called first, and then St.TutorialStep is set to "end", so the step value is in
        /// place before Process runs. Process's boolean callback is the only place that sets
        /// clearTutorial.
        /// </summary>
        public IEnumerator endTutorial()
        {
            var tutorial = new Models.UpdateTutorial();
            tutorial.Init();

            tutorial.St.TutorialStep = "end";

            yield return StartCoroutine(tutorial.Process((result) =>
            {
                if (result)
                {
                    clearTutorial = true;
                }
            }));
        }

        private void sendFox()
        {
            // ユーザー属性登録
            FoxPlugin.addParameter("EndTutorial", Utility.Singleton<Utility.G>.Instance.User.St.Id);

            // コンバージョンの送信
            FoxPlugin.sendLtv(2536, Utility.Singleton<Utility.G>.Instance.User.St.Id);
        }

        private void clickArrowBtn(GameObject clickedArrow)
        {
            clickedArrow.SetActive(false);

            TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
            StartCoroutine(QuestIndex.ChangeScene("QuestIndex"));
        }

        /// <summary>
        /// This method looks up the map controller again and forwards to its ViewSpotArrow.
        /// StartAnimation calls it once the message window has been moved away.
        /// </summary>
        private void ViewSpotArrow()
        {
            TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
            QuestIndex.ViewSpotArrow();
        }

    }
}
