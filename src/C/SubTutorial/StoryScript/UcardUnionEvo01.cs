/*
 * Runs one scripted sub-tutorial as a coroutine. It registers the voice ids and loads the atlas,
 * then opens the spot mask. The mini character then speaks five timed lines, and each line is
 * preceded by its own voice clip. Finally the bubble, character, window and mask are torn down and
 * the sub-tutorial is marked finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
    public class UcardUnionEvo01 : SubTutorialStoryBase
    {
        #region Constructor
        public UcardUnionEvo01() { }
        #endregion

        public override void StoryInit()
        {
            // The controller copies this flag right after Init, before the story starts, so the
            // skip button stays available for this story.
            NoSkipBtn = false;
        }

        // メインルーチン
        public override IEnumerator StartAnimation()
        {
            VoiceIds = new List<string>()
            {
                "45",   // ミニルネ：最新情報でお知らせするのだ♪
                "137",
                "148",  // ミニルネ：魔王さま
                "163",  // ミニルネ：進化合成はその名の通り、悪魔を新たな姿へと進化させるのだ。
                "330",
            };

            yield return StartCoroutine(InitAtlas());

            // A target scale of (0,0,20) brings the dark mask in while leaving the spot at zero
            // size, so no area is cut out during the talk.
            yield return MoveSpot(
                new Vector3(0f, 0f, 20f),
                new Vector3(0f, 0f, 0f)
            );

            yield return AppearMiniRineMessageWindow(0.5f);
            yield return MiniRineScript.OpenFukidashi();
            SoundManager.Instance.PlayStoryVoice("148");
            yield return MMiniRine("魔王さま？\n[ff2424]進化合成[000000]に興味があるのか……。",
                15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("163");
            yield return MMiniRine("進化合成はその名の通り、\n悪魔を[ff2424]新たな姿へと\n進化させる[000000]のだ。",
                15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("137");
            yield return MMiniRine("今はまだ、\n進化できる悪魔は\nあまりいないようだが……。",
                15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("330");
            yield return MMiniRine("徐々に増えてきているとの\n報告もあるぞ！",
                15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("45");
            yield return MMiniRine("進化できる\n新しい悪魔が見つかったら、\n[ff2424]最新情報[000000]でお知らせするのだ♪",
                15, 0.025f);

            // Tear-down mirrors the opening: bubble, character, window, then spot mask.
            // endSubTutorial comes last, so completion is recorded only once everything is closed.
            yield return MiniRineScript.CloseFukidashi();

            yield return MiniRineScript.MoveOutLeft();
            DestroyMiniRineMessageWindow();

            yield return EndSpot();
            endSubTutorial();
        }
        /********************
         * End StartAnimation
         * ******************/
    }
}
