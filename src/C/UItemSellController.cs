/*
 * Runs the detail screen for selling some quantity of one held item. It reads the selected item
 * and count from the shared UpdateSellItem, and falls back to the list scene when nothing valid is
 * selected. The slider chooses a count from zero to the number held, and each change writes the
 * count back and redraws the labels. Enter opens a yes/no confirmation; yes applies the sale
 * locally with ProcessOnApp, clears the selection and shows a result popup. Its button closes the
 * popup and slides back to the list scene; server work happens later, when the base class sees a
 * scene outside the sell group.
 */
namespace C
{
	using UnityEngine;
	using System.Collections;
	using Models;
    using Utility.Server;

	public class UItemSellController :UItemSellBase 
	{
		public GameObject		UIRoot;
        public GameObject       ItemName;
        public GameObject       ItemDesc;
        public GameObject       ItemSellGold;
        public GameObject       ItemImage;
        public GameObject       ItemNum;
        public GameObject       SellNum;
        public GameObject       TotalSellGold;
        public GameObject       EnterBtn;
        public GameObject       Slider;
        public GameObject       UitemNum;
        public GameObject       CurrentPlayerGold;
        public GameObject       goHeader;
        public GameObject       goContents;
        public GameObject       sellConfirmPopup;

		private User 	user;
        private float           viewPopDelay = 0;

        #region LifeCycle Functions
        private void initUpdateTargetRef()
        {
            // Bound in Awake, before AfterInit, and by method name, so renaming showConfirmPopup
            // needs this string changed.
            SetButtonEvent(EnterBtn, "OnClick", gameObject, "showConfirmPopup", true);
        }
        public void Awake()
        {
            initUpdateTargetRef();
        }

        public override void AfterInit()
        {
            user = Utility.Singleton<Utility.G>.Instance.User;
            // Creates the shared sale object when the scene is entered without one already in
            // storage.
            if (updateSellItem == null) {
                updateSellItem = new UpdateSellItem();
                updateSellItem.Init();
            }
            ItemStructure s = updateSellItem.SelectedItem;
            if (s == null) {
                StartCoroutine(ChangeScene("UItemSellList", ""));
                return;
            }
            UserItemStructure ui = user.St.GetUitem(s.Id);
            // Leaving when the held count is zero also keeps numToSliderValue from dividing by
            // zero later.
            if (ui == null || ui.Num <= 0) {
                StartCoroutine(ChangeScene("UItemSellList", ""));
                return;
            }
            initSliderViewAndControl();
            UpdateView();
        }
        private void initSliderViewAndControl()
        {
            ItemStructure s = updateSellItem.SelectedItem;
            UserItemStructure ui = user.St.GetUitem(s.Id);
            // Restores the count kept in the shared object, so returning to this scene shows the
            // earlier choice.
            int currentNum = updateSellItem.GetSellNum();
            UISlider mySlider = Slider.GetComponent<UISlider>();
            mySlider.sliderValue = this.numToSliderValue(currentNum);
            mySlider.ForceUpdate();
            mySlider.eventReceiver = gameObject;
            mySlider.functionName = "onSliderChange";
            // Num + 1 steps cover every count from zero to Num; with 4 held, the steps are 0,
            // 0.25, 0.5, 0.75 and 1.
            mySlider.numberOfSteps = ui.Num + 1;
        }
        private void onSliderChange(float stepValue) {
            int sellNum = sliderValueToNum(stepValue);
            // Redraws only when the mapped count actually changes, because several slider values
            // can map to the same count.
            if (updateSellItem.GetSellNum() != sellNum) {
                updateSellItem.SetSellNum(sellNum);
                UpdateView();
            }
        }
        private int sliderValueToNum(float sliderValue)
        {
            ItemStructure s = updateSellItem.SelectedItem;
            UserItemStructure ui = user.St.GetUitem(s.Id);
            // The product is truncated, not rounded; with 4 held, a value of 0.75 gives 3.0 and so
            // a count of 3.
            float addFloatVal = (float)ui.Num * sliderValue;
            int addVal = (int)addFloatVal;
            return addVal;
        }
        private float numToSliderValue(int num)
        {
            ItemStructure s = updateSellItem.SelectedItem;
            UserItemStructure ui = user.St.GetUitem(s.Id);
            // Inverse of sliderValueToNum; 3 of 4 gives 0.75. It relies on AfterInit having
            // ensured Num is above zero.
            return (float)num / (float)ui.Num;
        }
        #endregion LifeCycle Functions

        #region View Functions
        public void UpdateView()
		{

            setUitemNum();
            ItemStructure s = updateSellItem.SelectedItem;
            UserItemStructure ui = user.St.GetUitem(s.Id);
            int currentNum = updateSellItem.GetSellNum();
            int toatalGold = updateSellItem.GetSellGold();
            ItemName.GetComponent<UILabel>().text = s.Name;
            // The description is shown with all newlines removed.
            ItemDesc.GetComponent<UILabel>().text = s.Desc.Replace("\n", "");
            ItemSellGold.GetComponent<UILabel>().text = string.Format("{0}G", s.SellGold);
            ItemNum.GetComponent<UILabel>().text = string.Format("{0}個", ui.Num);
            SellNum.GetComponent<UILabel>().text = string.Format("{0}個", currentNum);
            TotalSellGold.GetComponent<UILabel>().text = string.Format("{0}G", toatalGold);
            CurrentPlayerGold.GetComponent<UILabel>().text = string.Format("{0}", user.St.Gold);
            loadImage();
		}
        private void loadImage() {
            AssetBundleInfoStructure abInfo = updateSellItem.SelectedItem.ImageAssetBundleInfo;
            // Without image bundle info, ItemImage keeps whatever texture it already had.
            if (abInfo == null) {
                return;
            }
            AssetBundleRequestManager<Texture2D> abRequestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
            abRequestManager.SetCallback(delegate (Texture2D texture) {
                if (texture == null) {
                    return;
                }
                // A null texture leaves the current image in place.
                SetUITexture(ItemImage, texture);
            });
            StartCoroutine(abRequestManager.Load(null, false, true));

        }


        private void setUitemNum() {
            // The current count is the number of entries GetAllUitems returns, shown against the
            // user's cap as "current/max".
            int maxCnt = user.St.MaxUitemCount;
            int currentCnt = user.St.GetAllUitems().Count;
            UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", currentCnt, maxCnt);
        }
        private void showConfirmPopup(GameObject go) {
            // A count of zero or less shows a notice instead of the confirmation.
            if (updateSellItem.SellNum <= 0) {
                PopupArea.Instance.Show(FormatText.ITEM_NO_SET_SELL_ITEM);
                return;
            }
            ItemStructure s = updateSellItem.SelectedItem;
            // For example, a 50G item with 3 selected asks about 150G. The "いいえ" callback is
            // empty, so cancelling only closes the dialog.
            int totalGold = s.SellGold * updateSellItem.SellNum;
            PopupArea.Instance.Show2(string.Format(FormatText.ITEM_COFIRM_SELL, totalGold), "はい", delegate () {
                processSellItem();
            }, "いいえ", delegate () {
            });

        }
        private void processSellItem() {
            ItemStructure s = updateSellItem.SelectedItem;
            SoundManager.Instance.PlaySE("SE027");
            // The total is taken before ProcessOnApp and the reset below, since SellNum becomes 0
            // right after.
            int totalGold = s.SellGold * updateSellItem.SellNum;
            updateSellItem.ProcessOnApp();
            // With the selection cleared, re-entering this scene sends the user back to the list
            // through AfterInit.
            updateSellItem.SelectedItem = null;
            updateSellItem.SellNum = 0;
            GameObject bgObj = sellConfirmPopup.transform.FindChild("Bg").gameObject;
            // The background fades in, the result text is written into the popup, and then the
            // popup is shown with only BtnYes visible.
            viewPopUp(bgObj);
            viewSellResultPopup(totalGold);
            sellConfirmPopup.SetActive(true);
        }
        private void viewSellResultPopup(int totalGold) {
            string sellResultText = string.Format(FormatText.ITEM_SELL_RESULT, totalGold.ToString());
            updateSellNoticePopup(sellResultText);
            popupViewToggleObjects("BtnYes");
        }
        public void backPage() {
            MoveToTop(goHeader, "", "", 0, 120, 0.0f, 0.4f);
            // The header slides up and the contents slide right. MoveToRight is given
            // "ChangeSceneCall" and "UItemSellList" as strings for when its move ends.
            MoveToRight(goContents, "ChangeSceneCall", "UItemSellList", 330, 0, 0.0f, 0.4f);
        }
        private void ChangeSceneCall(string sceneName) {
            StartCoroutine(ChangeScene(sceneName));
        }
        #endregion View Functions

        #region Dialog Functions
        private void updateSellNoticePopup(string text) {
            // The result text is written into the label named ItemName inside the popup content.
            GameObject nameObj = sellConfirmPopup.transform.FindChild("Popup/Content/ItemName").gameObject;
            UpdateText(nameObj, text);
            GameObject popObj = sellConfirmPopup.transform.FindChild("Popup").gameObject;
            openPopUp(popObj, text);

        }
        void popupViewToggleObjects(string activeObjectName) {
            GameObject contentObj = sellConfirmPopup.transform.FindChild("Popup/Content").gameObject;
            // Both buttons are hidden first so that only the named one ends up visible.
            contentObj.transform.FindChild("BtnNo").gameObject.SetActive(false);
            contentObj.transform.FindChild("BtnYes").gameObject.SetActive(false);
            GameObject btnObject = sellConfirmPopup.transform.FindChild("Popup/Content/BtnYes").gameObject;
            contentObj.transform.FindChild(activeObjectName).gameObject.SetActive(true);
            GameObject popObj = sellConfirmPopup.transform.FindChild("Popup").gameObject;
            tweenPop(popObj, this.viewPopDelay);
            // The delay is used once and then reset, so later popups animate without it.
            this.viewPopDelay = 0.0f;
            // BtnYes is wired to go back here, so it returns to the list rather than repeating the
            // sale.
            SetButtonEvent(btnObject, "OnClick", gameObject, "onClickBtnBack", true);
        }
        private void onClickBtnBack(GameObject button) {
            StartCoroutine(this.smallPop());
        }
        private IEnumerator smallPop() {
            closePopUp();
            // The 0.15 second wait matches the closing tweens in closePopUp, so the slide-out
            // starts after the popup has vanished.
            yield return new WaitForSeconds(0.15f);
            backPage();
        }
        private void viewPopUp(GameObject bg)
        {
            // Fades the background from transparent to opaque over 0.15 seconds.
            TweenAlpha.Begin(bg, 0.15f, 1.0f).from = 0f;
        }
        private void tweenPop(GameObject popup, float delay)
        {
            TweenAlpha.Begin(popup, 0.15f + delay, 1.0f).from = 0f;
            // Fades the popup in while scaling it from 0.85 to its normal size with a slight
            // overshoot, both after the given delay.
            iTween.ScaleFrom(popup, iTween.Hash("delay", delay, "x", 0.85f, "y", 0.85f, "time", 0.15f, "easetype", iTween.EaseType.easeInOutBack));
        }
        private void closePopUp()
        {
            GameObject popup = sellConfirmPopup.transform.FindChild("Popup").gameObject;
            TweenAlpha.Begin(popup, 0.15f, 0f).from = 1f;
            // Fades the popup out while shrinking it to zero, and fades the background out over
            // the same 0.15 seconds.
            iTween.ScaleTo(popup, iTween.Hash("x", 0f, "y", 0f, "time", 0.15f, "easetype", iTween.EaseType.easeInOutBack));
            GameObject bgObj = sellConfirmPopup.transform.FindChild("Bg").gameObject;
            TweenAlpha.Begin(bgObj, 0.15f, 0f).from = 1f;
        }
        private void openPopUp(GameObject pop, string text)
        {
            int row = text.Length - text.Replace("\n", "").Length + 2;
            if (row < 3) {
                row = 3;
            } else if (row > 12) {
                row = 12;
            }
        }
        private void riSizePopUp(GameObject pop, int row)
        {
            float top = 117;
            float bottom = -117;
            float btn = 0;
            GameObject body = pop.transform.FindChild("Body").gameObject;
            GameObject t_frame = pop.transform.FindChild("TopFrame").gameObject;
            GameObject b_frame = pop.transform.FindChild("BottomFrame").gameObject;
            GameObject buttons = pop.transform.FindChild("Buttons").gameObject;
            Vector3 p; // position
            float resizeTime = (row / 12.0f);
            resizeTime = ((resizeTime > 1) ? 1 : resizeTime);
            Vector3 s = body.transform.localScale;
            s.y = 200.0f * resizeTime;
            body.transform.localScale = s;
            float heightDiff = (200.0f - s.y) / 2;
            p = t_frame.transform.localPosition;
            p.y = top - heightDiff;
            t_frame.transform.localPosition = p;
            p = b_frame.transform.localPosition;
            p.y = bottom + heightDiff;
            b_frame.transform.localPosition = p;
            p = buttons.transform.localPosition;
            p.y = btn + heightDiff;
            buttons.transform.localPosition = p;
        }
        #endregion Dialog Functions
	}
}
