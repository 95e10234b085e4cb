/*
 * Runs the screen that restores account data from a takeover code and password. Buttons are wired
 * in Awake, and AfterInit plays the entry slide unless coming from BaseScene or InfoDataPublish.
 * AfterInit also sets the keyboard type of both input fields. The takeover button checks that both
 * fields differ from their prompt text, then sends an IDTakeOver request whose callback shows a
 * success popup. The back button slides to InfoData, and the result OK button changes straight to
 * InfoIndex.
 */
using UnityEngine;

namespace C
{
    /// <summary>
    ///  データ・データ引き継ぎ
    /// </summary>
    public class InfoDataTakeoverController : drataLorSceneBehaviour
    {
        public GameObject HeadlineBack;
        public GameObject Contents;
        public GameObject BtnBack;

        public GameObject TakeoverCode;
        public GameObject TakeoverPassword;
        public GameObject TakeoverBtn;

        public GameObject TakeoverResultArea;
        public GameObject TakeoverOkBtn;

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
            UIInput code_inputField = TakeoverCode.transform.parent.gameObject.GetComponent<UIInput>();
            code_inputField.type = UIInput.KeyboardType.Default;

            UIInput pass_inputField = TakeoverPassword.transform.parent.gameObject.GetComponent<UIInput>();
            pass_inputField.type = UIInput.KeyboardType.Default;
        }

        private void sceneStartAnimation()
        {
            string before_sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // BaseScene と InfoDataPublish 以外から遷移してきた場合にフェードする。
            if (before_sceneName != "BaseScene" && before_sceneName != "InfoDataPublish" )
            {
                MoveFromLeft(HeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight(Contents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            }
        }

        private void initUpdateTargetRef()
        {
            SetButtonEvent(BtnBack, "OnClick", this.gameObject, "btnBack");
            SetButtonEvent(TakeoverBtn, "OnClick", this.gameObject, "takeover");
            SetButtonEvent(TakeoverOkBtn, "OnClick", this.gameObject, "goBack");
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

        public void takeover(GameObject go)
        {
            string code = TakeoverCode.GetComponent<UILabel>().text;
            string pass = TakeoverPassword.GetComponent<UILabel>().text;

            // The labels hold the prompt text until the user types, so these two exact strings
            // mean a field was left untouched. Any other text is sent as is.
            if( code == "引き継ぎコードを入力" || pass == "パスワードを入力" )
            {
                PopupArea.Instance.Show( "入力に誤りがあるため、\n引継ぎできません。" );
                return;
            }

            var takeOver = new Models.IDTakeOver();
            takeOver.St.TakeoverCode = code;
            takeOver.St.TakeoverPassword = pass;

            // success is static, so it reads no fields of this controller and works only through
            // singletons.
            StartCoroutine(takeOver.Process(success));
        }

        static void success(bool result)
        {
            if (result)
            {
                // Only a true result shows a popup here. Pressing OK only sets ShouldInit on the G
                // singleton; this screen changes no scene itself.
                PopupArea.Instance.Show(FormatText.SUCCESS_HIKITSUGI, "OK", () =>
                {
                    Utility.Singleton<Utility.G>.Instance.ShouldInit = true;
                });
            }
        }
    }
}
