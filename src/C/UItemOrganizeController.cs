/*
 * Drives the item deck editing screen: a row of deck slots plus an embedded item list and a
 * quantity popup. AfterInit makes sure a shared UpdateDeckItem exists, draws the slots, and starts
 * UItemOrganizeListController. A tapped list item comes back through ListItemOnClick, which opens
 * UItemOrganizeShowController. Slot edits (fill, reset, unset one, set) go through
 * updateDeckItem.ProcessOnApp, after which the slots are redrawn and the list page refreshed.
 * updateDeckItem.SelectedPosition decides which slot the selection marker sits on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Models;
using Utility;
using C.Object;
using C.UItem.Object;

namespace C
{
    public class UItemOrganizeController : UItemOrganizeBase
    {
        public GameObject UIRoot;
        public GameObject UIInner;
        public GameObject SetMaxBtn;
        public GameObject ResetBtn;
        public GameObject UitemNum;
        public GameObject goHeader;
        public GameObject goContents;
        public GameObject HelpButton;
        public GameObject SelectImage;
        public GameObject ItemList;
        public GameObject OrganizeShow;
        public GameObject SubTutorialObj;
        public GameObject DeckItemPrefab;

        private User user;

        public TableListViewController listViewController;
        public UItemOrganizeListController ItemListController;
        public UItemOrganizeShowController OrganizeShowController;

        void initUpdateTargetRef()
        {
            // Buttons are wired in Awake, so they target this object before AfterInit runs.
            SetButtonEvent(SetMaxBtn, "OnClick", this.gameObject, "processSetFull", true);
            SetButtonEvent(ResetBtn, "OnClick", this.gameObject, "processReset", true);
            SetButtonEvent(HelpButton, "OnClick", this.gameObject, "showHelpWebView", true);
        }

        public void Awake()
        {
            this.initUpdateTargetRef();
        }

        public override void AfterInit()
        {
            this.listViewController = UIInner.GetComponent<TableListViewController>();
            this.user = G.Instance.User;

            // An existing stored edit is reused, so the selection and pending changes survive
            // moves between the organize scenes.
            if (this.updateDeckItem == null)
            {
                this.updateDeckItem = new UpdateDeckItem();
                this.updateDeckItem.Init();
            }

            // Slots are drawn before the empty check, so the deck still shows behind the no-item
            // popup.
            this.UpdateView();

            List<UserItemStructure> itemList = this.getItemList();
            if (itemList.Count <= 0)
            {
                PopupArea.Instance.Show(FormatText.NOT_HAVE_ITEM, "OK", delegate() {
                    this.OnClickgoBackBtn();
                });

                return;
            }

            // The sub-tutorial object is shown until its key appears in the user's completed list.
            if (this.SubTutorialObj != null && !this.user.St.CompletedSubtutorialKeys.Contains("uitem_organize_list"))
            {
                SubTutorialObj.SetActive(true);
            }

            // The list starts only when equippable items exist. OrganizeShowController is only
            // looked up here; it is initialised on each ListItemOnClick.
            this.ItemListController = ItemList.GetComponent<UItemOrganizeListController>();
            this.ItemListController.InitStart();
            this.OrganizeShowController = OrganizeShow.GetComponent<UItemOrganizeShowController>();
        }

        private List<UserItemStructure> getItemList()
        {
            return this.user.St.GetEquipableUitems();
        }

        public override void OnUpdate()
        {
        }

        /// <summary>
        /// Rebuilds the slots from scratch: existing cells are cleared, new ones are created from
        /// the deck, and then the marker is repositioned.
        /// </summary>
        public void UpdateView()
        {
            this.listViewController.ClearGameObjects();
            this.setDeckItems();
            this.setSelectItemView();
        }

        private void setDeckItems()
        {
            UserItemDeckStructure ust = this.user.St.GetItemDeck();

            foreach (DeckItemStructure item in ust.Items())
            {
                GameObject go = this.GetInstantiate(DeckItemPrefab);
                int index = this.listViewController.AddListGameObject(go);
                DeckItemObject ditemObj = go.GetComponent<DeckItemObject>();
                ditemObj.Init(item);
                ditemObj.SetPosition(index, this.listViewController);
                ditemObj.UpdateView();
                // Tapping a slot selects it; its CloseBtn child goes to oneItemUnset, which
                // receives the button and reads the slot from its parent.
                SetButtonEvent(ditemObj.gameObject, "OnClick", this.gameObject, "goSelectItem", true);
                SetButtonEvent(go.transform.FindChild("CloseBtn").gameObject, "OnClick", this.gameObject, "oneItemUnset", true);
            }
        }

        private void processSetFull()
        {
            // Updates the existing cells in place instead of rebuilding them, pairing the deck's
            // n-th entry with the n-th cell.
            this.updateDeckItem.ProcessOnApp("setFull");

            UserItemDeckStructure ust = this.user.St.GetItemDeck();
            int index = 0;
            foreach (DeckItemStructure item in ust.Items())
            {
                GameObject go = this.listViewController.GetGameObjectByIndex(index);
                DeckItemObject ditemObj = go.GetComponent<DeckItemObject>();
                ditemObj.Init(item);
                ditemObj.UpdateView();

                index++;
            }
        }

        private void oneItemUnset(GameObject go)
        {
            SoundManager.Instance.PlaySE("SE011");
            // SelectedPosition is set before ProcessOnApp so that the unset applies to this slot.
            this.updateDeckItem.SelectedPosition = go.transform.parent.GetComponent<DeckItemObject>().Position;
            this.updateDeckItem.ProcessOnApp("unSet");

            DeckItemObject ditemObj = go.transform.parent.GetComponent<DeckItemObject>();
            ditemObj.Init(null);
            ditemObj.UpdateView();
            // The full rebuild also repositions the selection marker, and the list page is redrawn
            // after the deck change.
            this.UpdateView();

            this.StartCoroutine(this.ItemListController.listPager.UpdatePage());
        }

        private void processReset()
        {
            this.updateDeckItem.ProcessOnApp("reset");

            foreach (GameObject go in this.listViewController.GetGameObjects())
            {
                DeckItemObject ditemObj = go.GetComponent<DeckItemObject>();
                ditemObj.Init(null);
                ditemObj.UpdateView();
            }

            this.UpdateView();

            this.StartCoroutine(this.ItemListController.listPager.UpdatePage());
        }

        private void goSelectItem(GameObject go)
        {
            this.updateDeckItem.SelectedPosition = go.GetComponent<DeckItemObject>().Position;
            this.setSelectItemView();
        }

        /// <summary>
        /// Scans UIInner's children for the slot whose Position equals SelectedPosition. The marker
        /// goes 2 units above that slot, at depth -8 for an empty slot or -5 for a filled one. If
        /// no slot matches, the marker stays where it was.
        /// </summary>
        private void setSelectItemView()
        {
            for (var i = 0; i < this.UIInner.transform.childCount; i++)
            {
                GameObject go = this.UIInner.transform.GetChild(i).gameObject;

                if (go != null)
                {
                    // 選択アイテム情報の取得
                    DeckItemObject selectedItemObj = go.GetComponent<DeckItemObject>();

                    if (selectedItemObj != null && this.updateDeckItem.SelectedPosition == selectedItemObj.Position)
                    {
                        Vector3 pos = go.transform.localPosition;
                        float depth = -8;

                        if (selectedItemObj.GetStructure() != null)
                        {
                            depth = -5;
                        }

                        if (!SelectImage.activeSelf)
                        {
                            SelectImage.SetActive(true);
                        }

                        SelectImage.transform.localPosition = new Vector3(pos.x, pos.y + 2.0f, depth);
                    }
                }
            }
        }

        public void ListItemOnClick()
        {
            OrganizeShow.SetActive(true);
            OrganizeShowController.InitStart();
            // Group 1 tweens fade the popup background in; CloseMoveOrganizeShowPopup uses group
            // 2.
            this.ShowPopUpBgTween(OrganizeShow, 1);
            this.MoveFromRight(OrganizeShow.transform.FindChild("Popup").gameObject, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
        }

        /// <summary>
        /// Restarts each TweenAlpha on the Bg child whose tweenGroup equals groupId; tweens in
        /// other groups are left untouched.
        /// </summary>
        public void ShowPopUpBgTween(GameObject go, int groupId)
        {
            GameObject BgObj = go.transform.FindChild("Bg").gameObject;

            TweenAlpha[] tas = BgObj.GetComponents<TweenAlpha>();
            for (int i = 0; i < tas.Length; i++)
            {
                if (tas[i].tweenGroup == groupId)
                {
                    tas[i].Reset();
                    tas[i].enabled = true;
                }
            }
        }

        /// <summary>
        /// Called after a deck set: redraws the slots and the list page, then closes the popup.
        /// </summary>
        public void OrganizeShowOnClick()
        {
            SoundManager.Instance.PlaySE("SE010");
            UpdateView();
            this.StartCoroutine(ItemListController.listPager.UpdatePage());
            this.CloseMoveOrganizeShowPopup();
        }

        public void CloseMoveOrganizeShowPopup()
        {
            ShowPopUpBgTween(OrganizeShow, 2);
            // Slides the popup out to x 330 over 0.4 seconds; hideOrganizeShowPopup then
            // deactivates the whole popup.
            this.MoveToRight(OrganizeShow.transform.FindChild("Popup").gameObject, "hideOrganizeShowPopup", string.Empty, 330, 0, 0f, 0.4f);
        }

        private void hideOrganizeShowPopup()
        {
            OrganizeShow.SetActive(false);
        }

        public void ChangeSceneCall(string sceneName)
        {
            this.StartCoroutine(this.ChangeScene(sceneName, string.Empty));
        }

        private void showHelpWebView()
        {
            // Opens the HelpDetail web view with a fixed key parameter.
            var dic = new Dictionary<string, string>() { { "key", "27" } };
            Overlayer.Instance.ShowWebView("HelpDetail", dic);
        }

        public void OnClickgoBackBtn()
        {
            // Goes to the redirect scene stored on the edit when one is set, otherwise to the
            // default page. Leaving the group this way triggers BeforeSceneChange, which commits
            // the edit.
            if (!string.IsNullOrEmpty(this.updateDeckItem.RedirectScene))
            {
                this.StartCoroutine(this.ChangeScene(this.updateDeckItem.RedirectScene, "default"));
            }
            else
            {
                this.StartCoroutine(this.ChangeScene("Mypage", "default"));
            }
        }
    }
}
