/*
 * Runs the unit-card index scene. AfterInit wires the buttons, slides the panels in when the
 * previous scene was one of three card scenes, and then loads the user. Leaving the scene is
 * either an immediate fade or a slide-out that hands the target scene name to the contents tween.
 * A popup for raising the card limit opens and closes with tweens. Its confirm button checks the
 * user's stones and then sends a shop purchase, whose success callback refreshes the labels and
 * shows a result popup.
 */
using UnityEngine;

namespace C {
    public class UcardIndexController : drataLorSceneBehaviour
    {
        public GameObject goHeadlineBack;
        public GameObject goContents;
        public GameObject goButtons;
        public GameObject goBackButton;
        // extension 拡張
        public GameObject goExtensionPopup;
        public GameObject goBtnExtensionEnter;
        public GameObject goBtnExtensionCancel;
        public GameObject CurrentMaxUcardCount;
        public GameObject UcardMagicStoneNum;
        /// <summary>
        /// Set in AfterInit. UpdateMagicStoneNum and DoExtendMaxUcardCount dereference it, so
        /// calling them before AfterInit throws a null reference.
        /// </summary>
        private Models.User user;

        public UcardIndexController()
        {
            
        }
        
        /// <summary>
        /// Buttons are wired first, then the entry slide runs, then the user is fetched and the
        /// labels are filled.
        /// </summary>
        public override void AfterInit()
        {
            setButtonEvents();

            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // Only a return from the list, union-evolution-select or sell scene slides the
            // headline in from the left and the contents in from the right over 0.4 seconds. Any
            // other previous scene name gets no entry slide.
            switch (beforeSceneName)
            {
                case "UcardList":
                case "UcardUnionEvoSelect":
                case "UcardSell":
                    MoveFromLeft(goHeadlineBack, string.Empty, string.Empty, 0, 0, 0, 0.4f);
                    MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0, 0.4f);
                    break;
                default:
                    break;
            }

            user = Models.User.GetInstance();
            UpdateView();
            UpdateMagicStoneNum();
        }

        void setButtonEvents()
        {
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickBtn_Fade", true);

            // extension 拡張
            SetButtonEvent(goButtons.transform.FindChild("Btn05_Extension").gameObject, "OnClick", gameObject, "ShowExtensionPopup", true);
            SetButtonEvent(goBtnExtensionEnter, "OnClick", gameObject, "DoExtendMaxUcardCount", true);
            SetButtonEvent(goBtnExtensionCancel, "OnClick", gameObject, "CloseExtensionPopup", true);

            foreach (Transform node in goButtons.transform)
            {
                var button = node.gameObject;
                SetButtonEvent(button, "OnClick", gameObject, "onClickBtn_Slide", true);
            }
        }

        void onClickBtn_Fade()
        {
            StartCoroutine(ChangeScene("Mypage", "default"));
        }

        void onClickBtn_Slide(GameObject button)
        {   
            var sc = button.GetComponent<SceneChange>();
            // A button with no SceneChange component or with an empty StepSceneName does nothing.
            if (sc != null && sc.StepSceneName != string.Empty)
            {
                switch (sc.StepSceneName)
                {
                    // The organize, raid-organize and union scenes fade in at once. Any other
                    // target slides the headline to -330 and the contents to 330, and the contents
                    // tween is given ChangeSceneCall with the scene name.
                    case "UcardOrganize":
                    case "UcardRaidOrganize":
                    case "UcardUnion":
                        ChangeSceneCall_Fade(sc.StepSceneName);
                        break;
                    default:
                        MoveToLeft(goHeadlineBack, string.Empty, string.Empty, -330, 0, 0, 0.4f);
                        MoveToRight(goContents, "ChangeSceneCall", sc.StepSceneName, 330, 0, 0, 0.4f);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes an empty transition type, where ChangeSceneCall_Fade and onClickBtn_Fade pass
        /// default.
        /// </summary>
        void ChangeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName, string.Empty));
        }

        void ChangeSceneCall_Fade(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName, "default"));
        }

        // extension 拡張
        public System.Collections.IEnumerator ShowExtensionPopup()
        {
            var popup = goExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = goExtensionPopup.transform.FindChild("Bg").gameObject;
            goExtensionPopup.SetActive(true);

            // The background fades from 0 to 0.8 alpha in 0.2 seconds while the panel slides in
            // from the right.
            TweenAlpha.Begin(bg, 0.2f, 0.8f).from = 0f;
            MoveFromRight(popup, string.Empty, string.Empty, 0, 0, 0, 0.4f);
            yield return null;
        }

        public System.Collections.IEnumerator CloseExtensionPopup()
        {
            var popup = goExtensionPopup.transform.FindChild("Popup").gameObject;
            var bg = goExtensionPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bg, 0.2f, 0f);
            MoveToRight(popup, string.Empty, string.Empty, 330, 0, 0, 0.4f);

            // The root stays active for the 0.4 second slide. Deactivating it earlier would hide
            // the panel partway through the tween.
            yield return new WaitForSeconds(0.4f);
            goExtensionPopup.SetActive(false);
            yield return null;
        }

        public void UpdateView()
        {
            // Reads no user data, so it does not depend on the user being loaded.
            var txtGo = goExtensionPopup.transform.FindChild("Popup/Label/Headline").gameObject;
            UpdateText(txtGo, FormatText.SHOP_UCARD_EXTENSION_POPUP_INFO);
        }

        public void UpdateMagicStoneNum()
        {
            // 魔石個数の更新
            UpdateText(UcardMagicStoneNum, "現在の魔石 所持数：" + user.St.Coin);
            // 現在の上限数反映
            UpdateText(CurrentMaxUcardCount, "現在の悪魔枠上限：" + user.St.MaxUcardCount);
        }

        public void DoExtendMaxUcardCount()
        {
            // If this check fails, the shortage popup is shown and no request is sent. Otherwise
            // the popup closes and the purchase starts, and every later update comes from the
            // BuyShop callback.
            if (!user.St.IsConsumeMagicStone(1)) {
                showPop(FormatText.SHOP_NOT_ENOUGH_STONE, true);
                return;
            } else {
                StartCoroutine(CloseExtensionPopup());
                BuyShop("expand_max_ucard_count");
            }
        }

        void resFuncExtendMaxUcard()
        {
            UpdateMagicStoneNum();

            // ここで一時的に成功ポップこっちで
            showPop(string.Format(FormatText.SHOP_UP_MAX_CARD_NUM, Utility.Singleton<Utility.G>.Instance.User.St.MaxUcardCount - 5, Utility.Singleton<Utility.G>.Instance.User.St.MaxUcardCount), false);

            // コンバージョン計測用に、購入イベント送信を実装  
            FiveRocksUnity.FiveRocks.TrackEvent("基本機能", "石使用", "拡張", "悪魔枠拡張", 1);
        }

        public void BuyShop(string shopId)
        {
            Models.BuyShop api = new Models.BuyShop();
            api.St.ShopId = shopId;
            base.StartCoroutine(api.Process(result =>
            {
                // A false result leaves the labels unchanged and shows no popup.
                if (result)
                {
                    // ここで一時的に成功ポップこっちで
                    resFuncExtendMaxUcard();
                    SoundManager.Instance.PlaySE("SE027");

                    // 魔石個数の更新
                    UpdateMagicStoneNum();
                }
            }));
        }

        public void showPop(string msg, bool normal)
        {
            // true routes to Show and false to ShowG. Both calls pass null as the second argument.
            if (normal)
            {
                PopupArea.Instance.Show(msg, null);
            }
            else
            {
                PopupArea.Instance.ShowG(msg, null);
            }
        }
    }
}
