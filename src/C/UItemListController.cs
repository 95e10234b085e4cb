/*
 * Shows every item the user owns in a paged, flickable grid, with a detail popup. AfterInit puts
 * equippable items and then material items, each sorted by numeric Id, into allItemList. It then
 * sets up the grid and pager and starts InitListView, which builds a fixed pool of 25 cells one
 * per frame and then asks the pager for a page. The pager calls setPageItems, which fills the pool
 * from allItemList through drawItem and saves the page for this scene. Tapping a cell opens the
 * popup through showPopup, and closing runs closePopup, hidePop and endPopup in that order as
 * tween callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Models;
using Utility;
using Utility.Server;
using UIScripts.CommonParts;
using C.Object;
using C.UItem;
using C.UItem.Object;

namespace C
{

    public class UItemListController : drataLorSceneBehaviour
    {
        public GameObject UIRoot;
        public GameObject UIInner;
        public GameObject UitemNum;

        public GameObject go_BoxColider;
        public GameObject go_Pager;
        public GameObject PopupView;
        public GameObject go_PopupArea;
        public GameObject PopupItemName;
        public GameObject PopupItemDesc;
        public GameObject PopupItemInfo;
        public GameObject PopupItemImage;
        public GameObject goPopupOrverlay;

        public GameObject ItemPrefab;

        private User user;

        public TableListViewController listViewController;

        public ListPager listPager;

        public FlickListManager flickListManager;

        /// <summary>
        /// Merged, ordered source for every page; it stays null when the user owns nothing, because
        /// AfterInit returns before creating it.
        /// </summary>
        private List<UserItemStructure> allItemList;

        void initUpdateTargetRef()
        {
            // Wires the popup's enter button to closePopup; this runs in Awake, so the button is
            // bound before AfterInit.
            GameObject enterBtn = go_PopupArea.transform.FindChild("BtnEnter").gameObject;
            SetButtonEvent(enterBtn, "OnClick", this.gameObject, "closePopup", true);
        }

        public void Awake()
        {
            this.initUpdateTargetRef();
        }
        public override void AfterInit()
        {
            this.user = G.Instance.User;
            this.setUitemNum();

            List<UserItemStructure> userItemStList = user.St.GetAllUitems();
            // With no items, the popup only offers a return to MyPage, and no list, pager or cells
            // are built.
            if (userItemStList.Count <= 0)
            {
                PopupArea.Instance.Show(FormatText.ITEM_LIST_NO_ITEM, "OK", delegate() {
                    this.goBack();
                });
                return;
            }

            this.allItemList = new List<UserItemStructure>();

            var equipableItemList = this.getEquipableUitems();
            var materialItemList = this.getMaterialUitems();

            // Union keeps equippable items ahead of materials and drops any item equal to one
            // already added, using the type's default equality.
            this.allItemList.AddRange(equipableItemList.Union(materialItemList));

            int listCount = this.allItemList.Count;
            int perPage = 25;

            this.listViewController = this.UIInner.GetComponent<TableListViewController>();
            this.listViewController.OffsetTop = 120.0f;
            this.listViewController.ObjectHeight = 60.0f;
            this.listViewController.ObjectWidth = 60.0f;
            this.listViewController.BreakCount = 5;

            this.listPager = this.go_Pager.GetComponent<ListPager>();
            this.listPager.Init(listCount, perPage);
            // Restores the page last saved under this scene name, so coming back lands on the page
            // that setPageItems stored.
            this.listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
            this.listPager.UpdateView();
            // The handler is attached after UpdateView, so the first drawing happens through the
            // UpdatePage call at the end of InitListView.
            this.listPager.updateListViewHandler += setPageItems;

            this.flickListManager = this.gameObject.AddComponent<FlickListManager>();
            this.flickListManager.Init(this.listPager);
            this.flickListManager.SetFlickEventTrigger(this.go_BoxColider);
            this.StartCoroutine(this.InitListView(perPage));
        }

        /// <summary>
        /// Yields once per cell to spread instantiation over perPage frames. Each cell gets flick
        /// handling plus a click that calls showPopup with the cell, and stays hidden until a page
        /// is drawn.
        /// </summary>
        public IEnumerator InitListView(int perPage)
        {
            for (int i = 0; i < perPage; i++)
            {
                GameObject go = this.GetInstantiate(this.ItemPrefab);
                this.listViewController.AddListGameObject(go);
                UIFlickMessage flickMessage = this.flickListManager.SetFlickEventTrigger(go);
                flickMessage.SetClickEvent(this.gameObject, "showPopup");
                go.SetActive(false);

                yield return null;
            }

            this.StartCoroutine(this.listPager.UpdatePage());
            yield break;
        }

        /// <summary>
        /// update is zero for a plain redraw and non-zero for a flick. On a flick, the cells' child
        /// parts are hidden and the grid tweens out in that direction before redrawing, then tweens
        /// back in.
        /// </summary>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            if (update != 0)
            {
                for (int i = 0; i < perPage; i++)
                {
                    GameObject go = this.listViewController.GetGameObjectByIndex(i);
                    this.initItemObj(go);
                }

                yield return this.StartCoroutine(this.flickListManager.FlickOutTween(this.UIInner, update));
            }

            for (int i = 0; i < perPage; i++)
            {
                // drawItem coroutines are started without waiting, so all cells refresh in the
                // same pass before the tween-in begins.
                this.StartCoroutine(this.drawItem(i, page, perPage));
            }

            if (update != 0)
            {
                yield return this.StartCoroutine(this.flickListManager.FlickInTween(this.UIInner, update));
            }

            this.listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
            yield break;
        }

        private IEnumerator drawItem(int idx, int page, int perPage)
        {
            GameObject go = this.listViewController.GetGameObjectByIndex(idx);
            // Pages are 1-based: on page 3 with 25 per page, cell 4 reads index 25*2+4 = 54.
            // Indexes past the end return null and hide the cell, which covers a short last page.
            UserItemStructure uitem = this.getUserItemByIndex(perPage * (page - 1) + idx);
            if (uitem == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
                ItemObject io = go.GetComponent<ItemObject>();
                // Hides the child parts before Init so nothing from the item previously shown in
                // this pooled cell remains visible.
                initItemObj(go);
                io.Init(uitem);
                io.SetPosition(idx, this.listViewController);
                io.SetAsGrayReset();

                // 画像更新
                io.UpdateImage();
            }
            yield return null;
        }

        private void initItemObj(GameObject go)
        {
            go.transform.FindChild("E").gameObject.SetActive(false);
            go.transform.FindChild("LoadBG").gameObject.SetActive(false);
            go.transform.FindChild("Name").gameObject.SetActive(false);
            go.transform.FindChild("Loading").gameObject.SetActive(false);
            go.transform.FindChild("Num").gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null for any index at or beyond the list's end, which drawItem treats as an
        /// empty cell.
        /// </summary>
        public UserItemStructure getUserItemByIndex(int index)
        {
            if (this.allItemList.Count > index)
            {
                return this.allItemList[index];
            }

            return null;
        }

        public void goBack()
        {
            this.StartCoroutine(this.ChangeScene("MyPage", string.Empty));
        }

        private void setUitemNum()
        {
            // Shows owned count over capacity; for example, 37 owned with room for 100 gives
            // "37/100".
            int maxNum = this.user.St.MaxUitemCount;
            int haveNum = this.user.St.GetAllUitems().Count;

            UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", haveNum, maxNum);
        }

        private void showPopup(GameObject go)
        {
            SoundManager.Instance.PlaySE("SE010");

            ItemObject iobj = go.GetComponent<ItemObject>();
            ItemStructure item = iobj.GetStructure().Item;
            PopupItemName.GetComponent<UILabel>().text = item.Name;
            PopupItemDesc.GetComponent<UILabel>().text = item.Desc;

            string areaDesc = item.GetFindableInfoText();
            string libraryDesc = item.LibraryDesc;
            // Area text is appended only when the item allows it and the text is non-empty. The
            // description then gets a heading containing the item name, the area text, and a
            // closing word meaning "etc.".
            if (item.ShowLivingField && areaDesc != string.Empty)
            {
                string addText = string.Format("\n\n■{0}の代表的な発見可能地域\n", item.Name);
                libraryDesc = libraryDesc + addText + areaDesc + "\nなど";
            }

            PopupItemInfo.GetComponent<UILabel>().text = libraryDesc;

            this.PopupView.SetActive(true);
            go_PopupArea.SetActive(true);
            this.showImage(item, iobj.GetItemTexture());
            this.showOrverlay(true);

            // Puts the panel 330 units to the right and tweens its local x to 0 over 0.4 seconds,
            // so it slides in from the right; closePopup reverses this.
            Vector3 position = go_PopupArea.transform.localPosition;
            position.x = 330f;
            go_PopupArea.transform.localPosition = position;
            iTween.MoveTo(go_PopupArea, iTween.Hash("x", 0, "time", 0.4f, "islocal", true));
            // Scrolls the detail text back to its start, so a previous item's scroll offset does
            // not carry over.
            go_PopupArea.transform.FindChild("DetailView").FindChild("DragArea").GetComponent<UIDraggablePanel>().ResetPosition();
        }

        private void showImage(ItemStructure item, Texture2D texture)
        {
            this.SetUITexture(this.PopupItemImage, texture);
        }

        private void closePopup()
        {
            // Slides the panel back to x 330 over 0.4 seconds and calls hidePop when done, which
            // starts the overlay fade-out.
            this.MoveToRight(go_PopupArea, "hidePop", string.Empty, 330, 0, 0f, 0.4f);
        }

        private void hidePop()
        {
            this.showOrverlay(false);
        }

        private void showOrverlay(bool onoff)
        {
            // Fades over 0.12 seconds, from 0 to 1 when showing and from 1 to 0 when hiding. from
            // is set explicitly so each fade always starts at the opposite end.
            TweenAlpha ta = TweenAlpha.Begin(goPopupOrverlay, 0.12f, onoff ? 1.0f : 0.0f);
            ta.from = onoff ? 0.0f : 1.0f;
            if (!onoff)
            {
                // Only the hide fade gets a callback, so PopupView is switched off by endPopup
                // once the overlay is fully transparent.
                ta.callWhenFinished = "endPopup";
                ta.eventReceiver = this.gameObject;
            }
        }

        private void endPopup()
        {
            PopupView.SetActive(false);
        }

        private List<UserItemStructure> getEquipableUitems()
        {
            return this.getAscendingList(this.user.St.GetEquipableUitems());
        }

        private List<UserItemStructure> getMaterialUitems()
        {
            return this.getAscendingList(this.user.St.GetMaterialUitems());
        }

        /// <summary>
        /// List.Sort reorders the passed list itself, not a copy, and the same list object is
        /// returned. Ids are compared as parsed integers, so "9" sorts before "10".
        /// </summary>
        private List<UserItemStructure> getAscendingList(List<UserItemStructure> list)
        {
            var castedList = list;
            castedList.Sort((UserItemStructure a, UserItemStructure b) => { return int.Parse(a.Id) - int.Parse(b.Id); });

            return castedList;
        }
    }
}
