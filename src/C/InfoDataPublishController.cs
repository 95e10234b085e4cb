/*
 * Runs the screen that issues a takeover code for moving this account's data. The publish button
 * starts a coroutine that sends the typed password in an IDTakeOverRequest. On success, the
 * returned code, password and expiry are written to labels, and a result popup is faded and scaled
 * in. Buttons are wired in Awake, while AfterInit plays the entry slide and sets the password
 * field's keyboard type. The back button slides back to InfoData, whereas the result popup's OK
 * button jumps straight to InfoIndex.
 */
using UnityEngine;
using System.Collections;

namespace C
{
    /// <summary>
    ///  データ・データ引き継ぎ
    /// </summary>
    public class InfoDataPublishController : drataLorSceneBehaviour
    {
        public GameObject HeadlineBack;
        public GameObject Contents;
        public GameObject BtnBack;

        public GameObject Password;
        public GameObject PublishBtn;

        public GameObject PublishResultArea;
        public GameObject TakeOverCode;
        public GameObject TakeOverPassword;
        public GameObject TakeOverLimitDt;
        public GameObject TakeOverConfirmOkBtn;

        public void Awake()
        {

            initUpdateTargetRef();
        }

        public override void AfterInit()
        {
            sceneStartAnimation();
            setInputStatus();

        }

        private void setInputStatus()
        {
            // The UIInput sits on the Password label's parent, so the label must stay a direct
            // child of the input object.
            UIInput inputField = Password.transform.parent.gameObject.GetComponent<UIInput>();
            inputField.type = UIInput.KeyboardType.Default;
        }

        private void sceneStartAnimation()
        {
            string before_sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // BaseScene と InfoTakeover 以外から遷移してきた場合にフェードする。
            if (before_sceneName != "BaseScene" && before_sceneName != "InfoTakeover")
            {
                MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight(Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            }
        }

        private void initUpdateTargetRef()
        {
            SetButtonEvent(BtnBack, "OnClick", this.gameObject, "btnBack");
            SetButtonEvent(PublishBtn, "OnClick", this.gameObject, "publish");
            SetButtonEvent(TakeOverConfirmOkBtn, "OnClick", this.gameObject, "goBack");
        }

        private void btnBack(GameObject button)
        {
            MoveToLeft(HeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
            MoveToRight(Contents, "ChangeSceneCall", "InfoData", 330, 0, 0f, 0.4f);
        }

        private void ChangeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName));
        }

        /// <summary>
        /// ユーザー情報Indexを表示
        /// </summary>
        public void goBack(GameObject go)
        {
            StartCoroutine(ChangeScene("InfoIndex", "default"));
        }

        //*****************************************
        // 処理結果表示
        //*****************************************
        public void showPublishResult(Models.IDTakeOverRequestLogStructure log)
        {
            TakeOverCode.GetComponent<UILabel>().text = log.TakeOverCode;
            TakeOverPassword.GetComponent<UILabel>().text = log.TakeOverPassword;
            TakeOverLimitDt.GetComponent<UILabel>().text = log.TakeOverLimitDt.ToDtString();

            PublishResultArea.SetActive(true);
            fadeInAnimation();
        }

        private void fadeInAnimation()
        {
            // Both children must be named exactly PopupBg and PopupMain under the result area, or
            // FindChild returns null and .gameObject throws.
            GameObject popup_bg = PublishResultArea.transform.FindChild("PopupBg").gameObject;
            GameObject popup_main = PublishResultArea.transform.FindChild("PopupMain").gameObject;

            //指定された時間をかけて表示
            TweenAlpha popup_bg_alpha = TweenAlpha.Begin(popup_bg, 0.15f, 1f);
            TweenAlpha popup_alpha = TweenAlpha.Begin(popup_main, 0.15f, 1f);
            // Setting from after Begin makes both fades run from fully transparent to opaque over
            // 0.15 seconds, whatever alpha the objects had before.
            popup_bg_alpha.from = 0f;
            popup_alpha.from = 0f;

            // ScaleFrom starts the main panel at 0.01 of its scale and grows it back to its
            // current scale over 0.4 seconds.
            iTween.ScaleFrom(popup_main, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.4f));
        }

        public void publish( GameObject go  )
        {
            StartCoroutine(connect());
        }
        IEnumerator connect()
        {
            // The password is taken from the label's text, not from the UIInput component.
            var password = Password.GetComponent<UILabel>().text;
            var request = new Models.IDTakeOverRequest();
            request.St.Password = password;
            yield return StartCoroutine(request.Process(
                result => {
                    // showPublishResult reads the code, password and limit from the same St object
                    // the password was set on, so the result is expected there after Process. A
                    // false result shows nothing from this screen.
                    if (result)
                    {
                        // 画面更新
                        showPublishResult(request.St);
                    }
                }));
        }
    }
}
