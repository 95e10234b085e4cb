/*
 * Plays a tutorial scene on the quest map in which two characters talk in turns about summoning.
 * It follows the same setup as QuestIndex02: load the atlas, build the portraits, and wait out any
 * result popup on the map controller. After the dialogue the message window slides off, and an
 * info bubble and an arrow appear. The arrow is given clickArrowBtn by name. That method hides the
 * arrow after 0.3 s and calls GoNextScene. StartAnimation returns as soon as the arrow is shown,
 * so the step after the dialogue depends on clickArrowBtn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
    public class QuestIndex03 : TutorialV2StoryBase
    {
        public QuestIndex03()
        {
        }

        /// <summary>
        /// This method only sets base-class switches and the marquee, with the same values as
        /// QuestIndex02.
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

            // Every id played below appears in this list, including the two four-digit ids, so
            // update both together.
            VoiceIds = new List<string> {
                "94","137","522","649","5336",
                "5337"
            };

            AtlasList = new List<string> { "StoryBase",string.Empty,
                string.Empty,string.Empty,string.Empty};

            // The Image calls below read Atlas, so atlas loading is awaited first.
            yield return StartCoroutine(InitAtlas());

            StoryCharacter asmo = Character("アスモデウス", "ffffff");
            StoryCharacter rin = Character("リィネ", "ffffff");
            StoryCharacter magi = Character("マギ", "ffffff");

            var bg_size = new Vector2(320, 265);
            var card_size = new Vector2(250, 230);
            var card_size2 = new Vector2(320, 230);
            var card_size3 = new Vector2(240, 240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240, 240);
            var face_size = new Vector2(70, 63);
            var face_size2 = new Vector2(60, 50);
            var face_size3 = new Vector2(30, 30);

            // The portrait set is the same as in the other QuestIndex scripts, but only rin and
            // magi are put on screen in this scene.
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

            // Unlike QuestIndex02, the tap shield is switched off while the controller's popup
            // runs and switched on again once both popup flags are true.
            TutorialQuestIndexController QuestIndex = StoryController.SceneController.GetComponent<TutorialQuestIndexController>();
            if (QuestIndex.questResultLog != null) {
                MessageWindow.SetActive(false);
                StoryController.NoTapShield.SetActive(false);
                StoryController.Overlay.SetActive(false);

                // The loop yields one frame per pass and exits only when both
                // startShowPopupProcess and endShowPopupProcess are true.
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

            // The offset is assigned before the first Show below.
            DefaultOffset = new Vector2(0, -94);

            // rin opens in Center and is moved with the "moveright" animation after the first
            // line. magi then fades into Left, and later lines change only the expressions, with
            // no further fades.
            Show("Center", rin_0, rin_sad04_0);
            yield return Animate("Center", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("137");
            yield return M(rin, "急いでアスモを\n探しに行きたいところだが……。");
            yield return Animate("Center", "moveright", 0.6f);

            // Scene is called for the slot that just spoke before Show updates the other slot, so
            // both speakers stay in their slots for the whole exchange.
            Scene("Center", rin_0, rin_sad04_0);
            Show("Left", magi_0, magi_sad_0);
            yield return Animate("Left", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("522");
            yield return M(magi, "リィネさん？");

            Scene("Left", magi_0, magi_sad_0);
            Show("Center", rin_0, rin_angry02_0);
            SoundManager.Instance.PlayStoryVoice("649");
            yield return M(rin, "まずは召喚で軍備を整えるのだ！！");

            Scene("Center", rin_0, rin_angry02_0);
            Show("Left", magi_0, magi_surprise_0);
            SoundManager.Instance.PlayStoryVoice("5336");
            yield return M(magi, "召喚ですか！？");

            Scene("Left", magi_0, magi_surprise_0);
            Show("Center", rin_0, rin_kira02_0);
            SoundManager.Instance.PlayStoryVoice("94");
            yield return M(rin, "ふふふ……。\nこの拠点では、封印された悪魔を\n召喚することが出来ると\nアスモがさっき言っていたのだ。");

            // The same Center slot only has its expression swapped between two consecutive rin
            // lines.
            Show("Center", rin_0, rin_strong_0);
            SoundManager.Instance.PlayStoryVoice("5337");
            yield return M(rin, "魔王さま。\nさっきの無限コロシアムの中に\n召喚ボタンがあったのだ。\nそこから召喚できるみたいだぞ！");

            // The two slots fade out one after the other, and only then are both hidden.
            yield return Animate("Center", "fadeout", 0.6f);
            yield return Animate("Left", "fadeout", 0.6f);
            Hide("Center");
            Hide("Left");

            StopAutoPlay();
            // The tween takes 1.0 s here, and the 1.2 s wait lets it complete before the info
            // bubble appears.
            HideMessageWindow(iTween.Hash("y", -260, "time", 1.0f,
                "islocal", true, "oncomplete", "EndMoveWindow",
                "oncompletetarget", this.gameObject));
            yield return new WaitForSeconds(1.2f);
            ShowInfoText("無限コロシアムをタップして\n"
                + "悪魔を召喚しよう!", 0f, 50);
            // The last argument is the name of clickArrowBtn below, the method that receives the
            // tapped arrow.
            ShowArrow(new Vector3(-30, -10, 0),
                      new Vector3(0, 0, 222),
                      1,
                      new Vector3(0, 1.1f, -10),
                      new Vector3(1.5f, 1.5f, 0),
                      "clickArrowBtn");
        }

        /// <summary>
        /// The method waits 0.3 s, then hides the arrow only when one was passed. GoNextScene runs
        /// either way, so a null argument still advances the tutorial.
        /// </summary>
        private IEnumerator clickArrowBtn(GameObject clickedArrow)
        {
            yield return new WaitForSeconds(0.3f);
            if (clickedArrow != null)
            {
                clickedArrow.SetActive(false);
            }
            GoNextScene();
            yield return null;
        }
    }

}
