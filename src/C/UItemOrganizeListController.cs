/*
 * Shows the user's equippable items as a paged, flickable grid of ten per page and reports a
 * tapped item to the deck editing screen. InitStart is called by UItemOrganizeController, not by
 * scene startup. It reuses or creates the shared UpdateDeckItem, sets up the grid, pager and flick
 * handling, and builds the cell pool over several frames. The pager calls setPageItems to draw a
 * page, and selectItem records the tapped item on updateDeckItem before asking the master
 * controller to open the quantity popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using UIScripts.CommonParts;
using C.Object;
using C.UItem.Object;

namespace C
{

    public class UItemOrganizeListController : UItemOrganizeBase
    {
        public GameObject goMaster;
        public GameObject UIRoot;
        public GameObject UIInner;
        public GameObject go_BoxColider;
        public GameObject go_Pager;
        public GameObject SubTutorialObj;

        public GameObject ItemPrefab;

        private User user;

        public TableListViewController listViewController;
        public ListPager listPager;
        public FlickListManager flickListManager;

        private UItemOrganizeController masterController;
        private string currentSceneName;

        void initUpdateTargetRef()
        {
        }

        public void Awake()
        {
            this.initUpdateTargetRef();
        }

        public void InitStart()
        {
            this.user = G.Instance.User;
            this.currentSceneName = SceneChangeManager.Instance.CurrentSceneName;

            if (this.updateDeckItem == null)
            {
                this.updateDeckItem = new UpdateDeckItem();
                this.updateDeckItem.Init();
            }

            // If goMaster carries no UItemOrganizeController, selectItem still records the item
            // but opens no popup.
            this.masterController = goMaster.GetComponent<UItemOrganizeController>();

            if (this.SubTutorialObj != null && !this.user.St.CompletedSubtutorialKeys.Contains("uitem_organize_list"))
            {
                SubTutorialObj.SetActive(true);
            }

            int listCount = this.getItemList().Count;
            int perPage = 10;

            this.listViewController = UIInner.GetComponent<TableListViewController>();
            this.listViewController.OffsetTop = 120.0f;
            this.listViewController.ObjectHeight = 60.0f;
            this.listViewController.ObjectWidth = 60.0f;
            this.listViewController.BreakCount = 5;

            this.listPager = go_Pager.GetComponent<ListPager>();
            this.listPager.Init(listCount, perPage);
            this.listPager.UpdateView();
            this.listPager.updateListViewHandler += setPageItems;

            this.flickListManager = this.gameObject.AddComponent<FlickListManager>();
            this.flickListManager.Init(this.listPager);
            this.flickListManager.SetFlickEventTrigger(this.go_BoxColider);
            this.StartCoroutine(this.InitListView(perPage));
        }

        /// <summary>
        /// Builds one cell per frame; each cell's click calls selectItem with that cell. Drawing
        /// then always starts on page 1, with no saved page restored.
        /// </summary>
        public IEnumerator InitListView(int perPage)
        {
            for (int i = 0; i < perPage; i++)
            {
                GameObject go = this.GetInstantiate(ItemPrefab);
                this.listViewController.AddListGameObject(go);
                flickListManager.SetFlickEventTrigger(go);
                UIFlickMessage flickMessage = this.flickListManager.SetFlickEventTrigger(go);
                flickMessage.SetClickEvent(this.gameObject, "selectItem");
                go.SetActive(false);

                yield return null;
            }

            this.StartCoroutine(listPager.UpdatePage(1));
            yield break;
        }

        /// <summary>
        /// A non-zero update hides the cells' parts, tweens the grid out, redraws and tweens it
        /// back in; zero redraws in place. The page is not saved here.
        /// </summary>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            if (update != 0)
            {
                for (int i = 0; i < perPage; i++)
                {
                    GameObject go = listViewController.GetGameObjectByIndex(i);
                    this.initItemObj(go);
                }

                yield return this.StartCoroutine(this.flickListManager.FlickOutTween(UIInner, update));
            }

            for (int i = 0; i < perPage; i++)
            {
                this.StartCoroutine(this.drawItem(i, page, perPage));
            }

            if (update != 0)
            {
                yield return this.StartCoroutine(this.flickListManager.FlickInTween(UIInner, update));
            }

            yield break;
        }

        private IEnumerator drawItem(int idx, int page, int perPage)
        {
            GameObject go = listViewController.GetGameObjectByIndex(idx);
            // With 10 per page, page 2 cell 3 reads index 10*1+3 = 13. A null result past the end
            // hides the cell.
            UserItemStructure uitem = this.getItemByIndex(perPage * (page - 1) + idx);

            if (uitem == null)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
                ItemObject io = go.GetComponent<ItemObject>();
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

        private List<UserItemStructure> getItemList()
        {
            return user.St.GetEquipableUitems();
        }

        /// <summary>
        /// Re-reads the equippable list on every call, so each drawn page reflects the user's
        /// current items; any index beyond the end gives null.
        /// </summary>
        private UserItemStructure getItemByIndex(int index)
        {
            List<UserItemStructure> itemList = this.getItemList();
            if (itemList.Count > index)
            {
                return itemList[index];
            }
            return null;
        }

        private void selectItem(GameObject go)
        {
            SoundManager.Instance.PlaySE("SE010");
            ItemObject io = go.GetComponent<ItemObject>();
            ItemStructure item =io.GetStructure().Item;

            // Choosing a different item resets SelectedNum to 0, so the popup picks a default
            // count; reselecting the same item keeps the earlier choice. The is test is also false
            // when nothing is selected yet.
            if(updateDeckItem.SelectedItem is ItemStructure && updateDeckItem.SelectedItem.Id != item.Id)
            {
                updateDeckItem.SelectedNum = 0;
            }
            updateDeckItem.SelectedItem = item;

            if (masterController != null)
            {
                masterController.ListItemOnClick();
            }
        }

        private void ChangeSceneCall(string sceneName)
        {
            this.StartCoroutine(this.ChangeScene(sceneName, string.Empty));
        }

    }
}
