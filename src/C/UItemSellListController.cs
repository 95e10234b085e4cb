/*
 * Shows the grid of held items that the user can pick one from to sell. AfterInit loads the user's
 * items; with none, it shows a notice whose OK goes to Mypage. Otherwise it ensures the shared
 * sale object exists and sets up a five-wide grid, a 25-per-page pager and flick paging. It then
 * creates 25 reusable cells one per frame and draws page 1. The pager calls setPageItems on page
 * changes, and tapping a cell stores that item as the selection and slides to the UItemSell scene.
 */
namespace C
{
    using UnityEngine;

	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Models;
    using Utility.Server;
    using C.Object;
    using UItem.Object;
    using UIScripts.CommonParts;

    public class UItemSellListController : UItemSellBase
    {
        // UI リソース定義部
        #region ui resources
        public GameObject UIRoot;
		public GameObject	UIInner;
		public GameObject  UitemNum;
		public GameObject	go_BoxColider;	// 入力イベント切り替え用　box
		public GameObject	go_Pager;		// ページャ
        // View Factor
        public GameObject goHeader;
        public GameObject goContents;
        public GameObject ItemPrefab;
		#endregion ui resources

        // User data object
        private User 					user;
        public 	TableListViewController    		listViewController;
		public 	ListPager						listPager;
		public 	FlickListManager				flickListManager;
        private UserItemDeckStructure itemDeck;

        #region LifeCycle Functions
        // Awake
        private void initUpdateTargetRef()
        {
        }
        // Awake
        public void Awake()
        {
            initUpdateTargetRef();
        }
        public override void AfterInit()
        {
            user = Utility.Singleton<Utility.G>.Instance.User;
            itemDeck = user.St.GetItemDeck();
            // 初期表示時アニメーション設定
            string sceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // The entry slide runs only when coming back from the detail scene, which slid these
            // views out on exit.
            if (sceneName == "UItemSell") {
                MoveFromTop(goHeader, "", "", 0, 0, 0.0f, 0.4f);
                MoveFromRight(goContents, "", "", 0, 0, 0.0f, 0.4f);
            }

			// ListView初期化
			listViewController = UIInner.GetComponent<TableListViewController>();
            // UitemMax設定
            setUitemNum();
            List<UserItemStructure> itemList = user.St.GetAllUitems();
            if (itemList.Count <= 0) {
                PopupArea.Instance.Show("売却可能なアイテムがありません。", "OK", delegate () {
                    goBack();
                });
            } else {
                // Creates the shared sale object only when none is held over from the detail
                // scene, so an earlier selection and count survive.
                if (updateSellItem == null) {
                    updateSellItem = new UpdateSellItem();
                    updateSellItem.Init();
                }
			    listViewController = UIInner.GetComponent<TableListViewController>();
			    listViewController.OffsetTop = 120.0f;
			    listViewController.ObjectHeight = 60.0f;
			    listViewController.ObjectWidth = 60.0f;
			    // With 60-unit cells and a break every 5 cells, a 25-item page lays out as 5 rows
			    // of 5.
			    listViewController.BreakCount = 5;

			    // Pager初期化
			    int totalCount = user.St.GetAllUitems().Count;
			    int perPage = 25;
			    listPager = go_Pager.GetComponent<ListPager>();
			    // The pager total is the item count at scene start; it is not recomputed here if
			    // the list changes later.
			    listPager.Init(totalCount, perPage);
			    listPager.UpdateView();

			    // pagerから呼ばれるListView更新処理を登録
			    listPager.updateListViewHandler += new UpdateListViewHandler(setPageItems);
			    // FlickMessage初期化
			    flickListManager = gameObject.AddComponent<FlickListManager>();
			    flickListManager.Init(listPager);
			    // フリック動作をトリガするObjectを設定
			    flickListManager.SetFlickEventTrigger(go_BoxColider);

			    // ListObject初期化
			    StartCoroutine(InitListView(perPage));
            }

		}
        public void goBack() {
            StartCoroutine(ChangeScene("Mypage"));
        }

        #endregion LifeCycle Functions
        #region View Functions
        private void setUitemNum() {
            int maxCnt = user.St.MaxUitemCount;
            int currentCnt = user.St.GetAllUitems().Count;
            UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", currentCnt, maxCnt);
        }
        public IEnumerator InitListView(int perPage)
		{
            // ListObjectの初期化
            for(int i=0; i < perPage; i++)
			{
                // The cells are created once and reused for every page. Yielding each frame
                // spreads the instantiation out, and page 1 is requested only after all of them
                // exist.
                GameObject go = GetInstantiate(ItemPrefab);
                listViewController.AddListGameObject(go);
                // FlickMessage設定
                UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger(go);
                // Taps on each cell are routed by name to showDetail on this object.
                flickMessage.SetClickEvent(gameObject, "showDetail");
                go.SetActive(false);
                yield return null;
			}
			StartCoroutine(listPager.UpdatePage(1));
		}
        
		public IEnumerator setPageItems(int update,int page, int perPage)
		{
			// flickによる表示の切り替え
			if (update != 0) {
				for(int i=0;i< perPage;i++)
				{
					GameObject go = listViewController.GetGameObjectByIndex(i);
					// Flick Tween用obj以外非表示
                    initItemObj(go);
                }
				yield return StartCoroutine(flickListManager.FlickOutTween(UIInner, update));
			}
                
            for(int i=0;i< perPage;i++)
			{
                // The draws are started without waiting, so they run alongside the flick-in tween.
                StartCoroutine(drawItem(i, page, perPage));
            }
            // flickによる表示の切り替え(前ページへ)
            if (update != 0) {
				yield return StartCoroutine(flickListManager.FlickInTween(UIInner, update));
			}
		}
        private IEnumerator drawItem(int idx, int page, int perPage) {
            GameObject go = listViewController.GetGameObjectByIndex(idx);
            // The global index is perPage × (page − 1) + idx; on page 2 with 25 per page, cell 3
            // shows item 28. Cells past the end of the list are hidden.
            UserItemStructure uitem = getUserItemByIndex(perPage * (page - 1) + idx);
            if (uitem == null) {
                go.SetActive(false);
            } else {
                go.SetActive(true);
                ItemObject io = go.GetComponent<ItemObject>();
                io.Init(uitem);
                io.SetAsGrayReset();
			    io.SetPosition(idx, listViewController);
                io.UpdateImage();
            }
            yield return null;
        }
        private void initItemObj(GameObject go) {
            go.transform.FindChild("E").gameObject.SetActive(false);
            go.transform.FindChild("LoadBG").gameObject.SetActive(false);
            go.transform.FindChild("Name").gameObject.SetActive(false);
            go.transform.FindChild("Loading").gameObject.SetActive(false);
            go.transform.FindChild("Num").gameObject.SetActive(false);
        }

        public UserItemStructure getUserItemByIndex(int index) {
            List<UserItemStructure> itemList = user.St.GetAllUitems();
            // An index at or beyond the list length yields null instead of throwing.
            if (itemList.Count > index) {
                return itemList[index];
            }
            return null;
        }
        private void showDetail(GameObject go) {
            SoundManager.Instance.PlaySE("SE010");
            ItemObject io = go.GetComponent<ItemObject>();
            ItemStructure s = io.GetStructure().Item;
            // 装備している場合は何もしない
            if(itemDeck.IsEquipedItem(s.Id))
            {
                return;
            }
            // Choosing a different item resets the sell count to 0 so the old count does not carry
            // over; choosing the same item keeps it.
            if (updateSellItem.SelectedItem != null) {
                if(updateSellItem.SelectedItem.Id != s.Id) {
                    updateSellItem.SetSellNum(0);
                }
            }
            updateSellItem.SelectedItem = s;
            MoveToTop(goHeader, "", "", 0, 120, 0.0f, 0.4f);
            // The slide-out calls ChangeSceneCall with "UItemSell" by name when the contents have
            // moved.
            MoveToRight(goContents, "ChangeSceneCall", "UItemSell", 330, 0, 0.0f, 0.4f);
        }
        private void ChangeSceneCall(string sceneName) {
            StartCoroutine(ChangeScene(sceneName));
        }

        #endregion View Functions
    }
}
