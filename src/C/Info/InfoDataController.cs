/*
 * Drives the data menu scene, which leads back to the info index or on to the data publish and
 * data takeover scenes. AfterInit wires each button to a handler given by name, then slides the
 * headline and contents in unless the previous scene was BaseScene. The three navigation buttons
 * share one handler that maps the pressed button to a scene name, slides both panels out and
 * changes scene from ChangeSceneCall once the contents slide ends. The help button opens a web
 * view instead.
 */
using System.Collections.Generic;
using UnityEngine;
using Models;

namespace C.Info
{
    public class InfoDataController : drataLorSceneBehaviour
    {
        public GameObject HeadlineBack;
        public GameObject Contents;
        public GameObject BtnBack;

        public GameObject HelpButton;

        public GameObject BtnDataPublish;
        public GameObject BtnDataTakeover;

        public override void AfterInit()
        {
            setButtonEvents();
            sceneStartAnimation();
        }

        private void sceneStartAnimation()
        {
            string before_sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // BaseScene 以外から遷移してきた場合にフェードする。
            if (before_sceneName != "BaseScene")
            {
                MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight(Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            }
        }

        /// <summary>
        /// ボタンイベントセット
        /// </summary>
        private void setButtonEvents()
        {
            // 〜ボタン
            SetButtonEvent(BtnBack, "OnClick", this.gameObject, "onClickBtn");
            SetButtonEvent(BtnDataPublish, "OnClick", this.gameObject, "onClickBtn");
            SetButtonEvent(BtnDataTakeover, "OnClick", this.gameObject, "onClickBtn");
            SetButtonEvent(HelpButton, "OnClick", this.gameObject, "showHelpWebView");
        }

        /// <summary>
        /// タッチイベント
        /// </summary>
        private void onClickBtn(GameObject button)
        {
            string next_scene_name = string.Empty;

            // The three checks are separate ifs rather than a chain, which works because each
            // button object is distinct; a click from any other object leaves the name empty and
            // nothing moves.
            if (button == BtnBack) { next_scene_name = "InfoIndex"; }
            if (button == BtnDataPublish) { next_scene_name = "InfoDataPublish"; }
            if (button == BtnDataTakeover) { next_scene_name = "InfoDataTakeover"; }

            if (next_scene_name != string.Empty)
            {
                MoveToLeft(HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
                // Only the contents tween names a callback, ChangeSceneCall, with the scene name
                // as its argument, so the switch waits for this 0.4 second slide.
                MoveToRight(Contents, "ChangeSceneCall", next_scene_name, 330, 0, 0f, 0.4f);
            }
        }

        /// <summary>
        /// シーン遷移 （フェードアウトのタイミングで次のシーンへ遷移）
        /// </summary>
        /// <param name="sceneName"></param>
        private void ChangeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName));
        }

        private void showHelpWebView()
        {
            // The help web view opens on the HelpDetail page with this fixed key, and no scene
            // change or slide-out happens.
            Dictionary<string, string> pram = new Dictionary<string, string>()
            {
                { "key", "60" },
            };
            Overlayer.Instance.ShowWebView("HelpDetail", pram);
        }

    }
}
