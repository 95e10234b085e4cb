/*
 * Drives the info index scene, a menu whose buttons lead to sub-screens, to overlay web views, or
 * back out. Buttons are split between two handlers. For the back, user and shop buttons,
 * onClickBtnFade changes scene at once with the "default" transition. For the rest, onClickBtn
 * either opens a web view or slides the panels out and changes scene when the contents slide
 * finishes. On entry, sceneStartAnimation slides the panels in only when arriving from one of the
 * sub-scenes that onClickBtn reaches by sliding, so slide-out and slide-in pair up.
 */
using UnityEngine;
using Models;

namespace C.Info
{
    /// <summary>
    /// お知らせ
    /// </summary>
    public class InfoIndexController : drataLorSceneBehaviour
    {
        public GameObject HeadlineBack;
        public GameObject Contents;
        public GameObject BtnBack;

        public GameObject BtnNotice;
        public GameObject Btn00_User;
        public GameObject Btn01_UserHistory;
        public GameObject Btn02_UnitLibrary;
        public GameObject Btn03_ItemLibrary;
        public GameObject Btn04_Option;
        public GameObject Btn05_SerialNumber;
        public GameObject Btn06_Data;
        public GameObject Btn07_Help;
        public GameObject Btn08_WebLink;
        public GameObject Btn09_StoryList;
        public GameObject Btn10_Shop;
        public GameObject Btn11_Bbs;

        public override void AfterInit()
        {
            // ボタンイベント登録
            setButtonEvents();
            sceneStartAnimation();
        }

        /// <summary>
        /// 前のシーンの状態に合わせて，うごく。
        /// </summary>
        private void sceneStartAnimation()
        {
            string before_sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // Each listed name is a scene that onClickBtn reaches by sliding out. Any other
            // previous scene, including Mypage, InfoUser or ShopIndex, leaves the panels unmoved.
            // A new slide target needs adding here too, or arriving from it shows no slide-in.
            switch (before_sceneName)
            {
                //         以下のシーン  以外は、アニメーション無し
                //               以下のシーンから遷移してきた場合にフェードする。

                case "InfoUnitLibrary":
                case "InfoItemLibrary":
                case "InfoUserHistory":
                case "InfoOption":
                case "InfoSerialNumber":
                case "InfoStoryList":
                case "InfoData":
                    MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                    MoveFromRight(Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                    break;
            }
        }

        /// <summary>
        /// ボタンイベントセット
        /// </summary>
        private void setButtonEvents()
        {
            // The handler name picks the transition: onClickBtnFade buttons leave through the
            // "default" ChangeScene, while onClickBtn buttons slide or open a web view. Handlers
            // are named by string, so renaming a method means changing these strings too.
            SetButtonEvent(BtnBack, "OnClick", this.gameObject, "onClickBtnFade"); // 戻る
            SetButtonEvent(BtnNotice, "OnClick", this.gameObject, "onClickBtn"); // お知らせ
            SetButtonEvent(Btn00_User, "OnClick", this.gameObject, "onClickBtnFade"); // ユーザー情報
            SetButtonEvent(Btn01_UserHistory, "OnClick", this.gameObject, "onClickBtn"); //～履歴
            SetButtonEvent(Btn02_UnitLibrary, "OnClick", this.gameObject, "onClickBtn"); //～図鑑
            SetButtonEvent(Btn03_ItemLibrary, "OnClick", this.gameObject, "onClickBtn"); //～図鑑
            SetButtonEvent(Btn04_Option, "OnClick", this.gameObject, "onClickBtn"); //  ～オプション
            SetButtonEvent(Btn05_SerialNumber, "OnClick", this.gameObject, "onClickBtn"); //～状態表示
            SetButtonEvent(Btn06_Data, "OnClick", this.gameObject, "onClickBtn"); // データ・データ引き継ぎ
            SetButtonEvent(Btn07_Help, "OnClick", this.gameObject, "onClickBtn");  // ヘルプ
            SetButtonEvent(Btn08_WebLink, "OnClick", this.gameObject, "onClickBtn"); // リンク
            SetButtonEvent(Btn09_StoryList, "OnClick", this.gameObject, "onClickBtn"); //ストーリー一覧 
            SetButtonEvent(Btn10_Shop, "OnClick", this.gameObject, "onClickBtnFade"); // ショップ
            SetButtonEvent(Btn11_Bbs, "OnClick", this.gameObject, "onClickBtn"); // 掲示板
        }



        /// <summary>
        /// タッチイベント
        /// </summary>
        private void onClickBtnFade(GameObject button)
        {
            string next_scene_name = string.Empty;
            if (button == BtnBack) { next_scene_name = "Mypage"; } // マイページ
            if (button == Btn00_User) { next_scene_name = "InfoUser"; } // ユーザー情報
            if (button == Btn10_Shop) { next_scene_name = "ShopIndex";  } // ショップ

            // Unlike onClickBtn, there is no empty-name check and no slide-out; the change starts
            // straight away.
            changeSceneFadeCall(next_scene_name);

            return;
        }

        private void changeSceneFadeCall(string sceneName)
        {
            // The second argument selects the "default" transition, unlike changeSceneCall, which
            // uses the one-argument ChangeScene.
            StartCoroutine(ChangeScene(sceneName, "default"));
        }

        private void onClickBtn(GameObject button)
        {
            string next_scene_name = string.Empty;

            if (button == BtnNotice) { next_scene_name = "InfoNotice"; } // お知らせ
            if (button == Btn01_UserHistory) { next_scene_name = "InfoUserHistory"; } //～歴
            if (button == Btn02_UnitLibrary) { next_scene_name = "InfoUnitLibrary"; } //～図鑑
            if (button == Btn03_ItemLibrary) { next_scene_name = "InfoItemLibrary"; } //～図鑑
            if (button == Btn04_Option) { next_scene_name = "InfoOption"; } //  ～オプション
            if (button == Btn05_SerialNumber) { next_scene_name = "InfoSerialNumber"; } //～状態表示
            if (button == Btn06_Data) { next_scene_name = "InfoData"; } // データ・データ引き継ぎ
            if (button == Btn07_Help) { next_scene_name = "InfoHelp"; } // ヘルプ・問い合わせ
            if (button == Btn08_WebLink) { next_scene_name = "InfoWebLink"; } //  リンク
            if (button == Btn09_StoryList) { next_scene_name = "InfoStoryList"; } //  ストーリー一覧
            if (button == Btn11_Bbs) { next_scene_name = "Bbs"; } //  掲示板

            // These four names are not scenes. Each opens the overlay web view of the same name
            // and returns, so the index scene stays loaded and nothing slides out.
            if (next_scene_name == "InfoNotice")
            {
                Overlayer.Instance.ShowWebView("InfoNotice");
                return;
            }

            if (next_scene_name == "InfoWebLink")
            {
                Overlayer.Instance.ShowWebView("InfoWebLink");
                return;
            }

            if (next_scene_name == "InfoHelp")
            {
                Overlayer.Instance.ShowWebView("InfoHelp");
                return;
            }

            if (next_scene_name == "Bbs")
            {
                Overlayer.Instance.ShowWebView("Bbs");
                return;
            }


            // Any other mapped name is a real scene; an unmapped button leaves the name empty and
            // the click does nothing.
            if (next_scene_name != string.Empty)
            {
                MoveToLeft(HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
                // changeSceneCall is named as the contents tween's callback with the scene name,
                // so the scene changes after the 0.4 second slide.
                MoveToRight(Contents, "changeSceneCall", next_scene_name, 330, 0, 0f, 0.4f);
            }
        }

        private void changeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName));
        }
    }
}
