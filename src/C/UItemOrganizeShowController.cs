/*
 * Runs the quantity popup for the item chosen in the list: it shows the item's details and a
 * slider for how many to place in the selected deck slot. InitStart runs on each opening; it
 * checks the item, sets the slider's steps and start value, and draws the labels. Slider moves
 * arrive at onSliderChange, which stores the count in updateDeckItem.SelectedNum. The enter button
 * commits the count with ProcessOnApp("set") and hands control back to UItemOrganizeController,
 * while cancel only closes the popup.
 */
using UnityEngine;
using System;
using Models;
using Utility;
using Utility.Server;
using UIScripts.CommonParts;
using C.Object;

namespace C
{
    public class UItemOrganizeShowController : UItemOrganizeBase
    {
        public GameObject goMaster;

        public GameObject UIRoot;
        public GameObject ItemName;
        public GameObject ItemDesc;
        public GameObject ItemImage;
        public GameObject ItemNum;
        public GameObject SelectedNum;
        public GameObject EnterBtn;
        public GameObject CancelBtn;
        public GameObject Slider;
        public GameObject MaxNumText;

        private User user;
        private UItemOrganizeController masterController;
        private string currentSceneName;

        void initUpdateTargetRef()
        {
            SetButtonEvent(EnterBtn, "OnClick", this.gameObject, "processSetDeckItem", true);
            SetButtonEvent(CancelBtn, "OnClick", this.gameObject, "organizeOnClick", true);

            // 最大数字に変更するボタン
            GameObject maxButton = Slider.transform.FindChild("MaxButton").gameObject;
            // 0に変更するボタン
            GameObject minButton = Slider.transform.FindChild("MinButton").gameObject;

            SetButtonEvent(maxButton, "OnClick", this.gameObject, "SetMaxNum", true);
            SetButtonEvent(minButton, "OnClick", this.gameObject, "SetMinNum", true);
        }

        /// <summary>
        /// 所持数最大の所持数に変更処理
        /// </summary>
        public void SetMaxNum()
        {
            // Example: owning 3 with a cap of 5 sets the slider to 3; owning 8 sets it to 5.
            ItemStructure item = updateDeckItem.SelectedItem;
            UserItemStructure uitem = user.St.GetUitem(item.Id);

            // 所持数が編成最大数以上の場合は編成最大数にする
            int maxNum = uitem.Num < uitem.MaxDeckNum ? uitem.Num : uitem.MaxDeckNum;

            // スライダー
            UISlider us = Slider.GetComponent<UISlider>();
            // スライダーの値を書き換える
            us.sliderValue = this.numToSliderValue(maxNum);
            // 強制的にスライダーの値を適用
            us.ForceUpdate();
        }

        /// <summary>
        /// 所持数0に変更処理
        /// </summary>
        public void SetMinNum()
        {
            UISlider us = Slider.GetComponent<UISlider>();
            us.sliderValue = this.numToSliderValue(0);
            us.ForceUpdate();
        }

        public void Awake()
        {
            this.initUpdateTargetRef();
        }

        public void InitStart()
        {
            this.user = G.Instance.User;
            this.currentSceneName = SceneChangeManager.Instance.CurrentSceneName;
            this.masterController = goMaster.GetComponent<UItemOrganizeController>();

            ItemStructure item = this.updateDeckItem.SelectedItem;
            UserItemStructure uitem = this.user.St.GetUitem(item.Id);

            // The popup closes at once when the user no longer owns the item or the item cannot go
            // in a deck.
            if (uitem == null || uitem.Num <= 0 || !uitem.Item.IsDeckItem)
            {
                this.organizeOnClick();
                return;
            }

            MaxNumText.GetComponent<UILabel>().text = "編成上限数 [fe9948]" + uitem.MaxDeckNum;

            this.initSliderViewAndControl();
            this.UpdateView();
            
            // Re-enables the enter button that processSetDeckItem disabled on the previous
            // confirm.
            if(EnterBtn.GetComponent<UIButtonMessage>() != null)
            {
                EnterBtn.GetComponent<UIButtonMessage>().enabled = true;
            }
        }


        private void initSliderViewAndControl()
        {
            ItemStructure item = this.updateDeckItem.SelectedItem;
            UserItemStructure uitem = this.user.St.GetUitem(item.Id);

            int selectedNum = this.updateDeckItem.SelectedNum;
            // A stored count of 0 means no choice yet. The default is the owned count capped at
            // MaxDeckNum, so owning 12 with a cap of 10 gives 10, and onSliderChange stores it
            // before the slider is set.
            if (selectedNum == 0)
            {
                selectedNum = uitem.Num;
                
                if (selectedNum > item.MaxDeckNum)
                {
                    selectedNum = item.MaxDeckNum;
                }
                onSliderChange(this.numToSliderValue(selectedNum));
            }

            UISlider slider = this.Slider.GetComponent<UISlider>();
            slider.sliderValue = this.numToSliderValue(selectedNum);
            slider.ForceUpdate();

            // The receiver is attached after the initial ForceUpdate. MaxDeckNum + 1 steps give
            // one step per count from 0 to the cap; a cap of 4 gives steps 0, 0.25, 0.5, 0.75 and
            // 1.
            slider.eventReceiver = this.gameObject;
            slider.functionName = "onSliderChange";
            slider.numberOfSteps = uitem.MaxDeckNum + 1;
        }

        private void onSliderChange(float stepValue)
        {
            int selectedNum = this.sliderValueToNum(stepValue);

            // Only a changed count is stored and redrawn, so repeated events for the same step do
            // nothing.
            if (this.updateDeckItem.SelectedNum != selectedNum)
            {
                this.updateDeckItem.SelectedNum = selectedNum;
                this.UpdateView();
            }
        }

        /// <summary>
        /// Scales the 0–1 slider value by the cap and truncates toward zero: 0.75 with a cap of 4
        /// gives 3.
        /// </summary>
        private int sliderValueToNum(float sliderValue)
        {
            ItemStructure item = this.updateDeckItem.SelectedItem;
            UserItemStructure uitem = this.user.St.GetUitem(item.Id);
            float fnum = uitem.MaxDeckNum * sliderValue;
            int num = (int)fnum;
            return num;
        }

        /// <summary>
        /// Inverse of sliderValueToNum: 3 with a cap of 4 gives 0.75. The float casts keep the
        /// division from truncating to 0.
        /// </summary>
        private float numToSliderValue(int num)
        {
            ItemStructure item = this.updateDeckItem.SelectedItem;
            UserItemStructure uitem = this.user.St.GetUitem(item.Id);
            return (float)num / (float)uitem.MaxDeckNum;
        }

        public void UpdateView()
        {
            ItemStructure item = this.updateDeckItem.SelectedItem;
            UserItemStructure uitem = this.user.St.GetUitem(item.Id);
            this.ItemName.GetComponent<UILabel>().text = item.Name;
            
            string desc = item.Desc;
            // Splits on the newline character and joins the pieces, so the description shows as
            // one run of text: "ab\ncd" becomes "abcd".
            string[] descLines = desc.Split("\n"[0]);
            desc = string.Empty;
            for(int i = 0; i < descLines.Length; i++){
                desc += descLines[i];
            }
            this.ItemDesc.GetComponent<UILabel>().text = desc;
            this.ItemNum.GetComponent<UILabel>().text = uitem.Num.ToString();
            // NGUI colour tags highlight the chosen count before "/" and the cap, as in "3/5".
            this.SelectedNum.GetComponent<UILabel>().text = "[fffbac]" + this.updateDeckItem.SelectedNum.ToString() + "[ffffff]/" + item.MaxDeckNum;

            // Item画像
            loadImage();
        }

        /// <summary>
        /// Loads the item image from its asset bundle asynchronously. When there is no bundle info
        /// or the response is null, the current texture is left unchanged.
        /// </summary>
        private void loadImage()
        {
            ItemStructure item = this.updateDeckItem.SelectedItem;
            AssetBundleInfoStructure aBinfo = item.ImageAssetBundleInfo;
            if (aBinfo == null)
            {
                return;
            }

            AssetBundleRequestManager<Texture2D> abManager = new AssetBundleRequestManager<Texture2D>(aBinfo);
            abManager.SetCallback((response) =>
            {
                if (response == null)
                {
                    return;
                }
                this.SetUITexture(this.ItemImage, response);
            });

            this.StartCoroutine(abManager.Load(null, false, true));
        }

        private void processSetDeckItem(GameObject go)
        {
            // Disables the enter button so further taps do nothing until InitStart re-enables it.
            go.GetComponent<UIButtonMessage>().enabled = false;
            this.updateDeckItem.ProcessOnApp("set");
            // Clearing the selection means the next list tap starts again from a default count.
            this.updateDeckItem.SelectedNum = 0;
            this.updateDeckItem.SelectedItem = null;

            if (masterController != null)
            {
                masterController.OrganizeShowOnClick();
            }
        }

        private void organizeOnClick()
        {
            // Cancel keeps whatever SelectedNum was chosen and only slides the popup out through
            // the master controller.
            masterController.CloseMoveOrganizeShowPopup();
        }

        private void ChangeSceneCall(string sceneName)
        {
            this.StartCoroutine(this.ChangeScene(sceneName, string.Empty));
        }
    }
}
