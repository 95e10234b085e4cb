/*
 * Shows the user's completed construction-material items as a paged grid, plus a slide-in detail
 * popup for a tapped item. AfterInit builds the item list and sets up the list view, pager and
 * flick handling, then InitListView creates one reusable object per page slot before asking the
 * pager to update. setPageItems, registered on the pager, refills those same slots for the chosen
 * page. The popup is opened by showPopup and closed through closePopup, hidePop and endPopup in
 * that order.
 */
namespace C
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Models;
    using C.Info.Object;
    using C.UItem.Object;
	using UIScripts.CommonParts;
	using C.Expand.Object;
	using C.Mypage.Object;
	using Utility.Server;
	using Utility;
    using C.Object;

    public class ExpandMaterialListController : drataLorSceneBehaviour
    {
        public GameObject UIInner;
        public GameObject go_BoxColider;
		public GameObject go_Pager;

        public GameObject go_PopupArea;
        public GameObject PopupView;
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

        List<UserItemStructure> MaterialItemList;

        public void Awake()
		{
			initUpdateTargetRef();
		}

		/// <summary>
		/// 初期化時のタグ引き当てを行う。
		/// </summary>
		private void initUpdateTargetRef(){

			GameObject popupEnterArea = go_PopupArea.transform.FindChild("BtnEnter").gameObject;
			// The popup's BtnEnter click is bound by method name to closePopup on this object.
			this.SetButtonEvent(popupEnterArea,"OnClick",base.gameObject,"closePopup",true);

		}

		public override void AfterInit ()
		{
			user = Utility.Singleton<G>.Instance.User;
			UserStructure us = user.St;
			
			List<ItemStructure> list = ItemStructure.GetConstructionMaterialItems ();
			this.MaterialItemList = new List<UserItemStructure> ();
			foreach(var item in list){
				// Only items the user has completed are listed; all others are skipped.
				if (!us.IsCompleteItem (item)) {
					continue;
				}
				var uitem = us.GetUitem (item);
				Debug.Log (uitem);
				this.MaterialItemList.Add (uitem);
			}

			int total = this.MaterialItemList.Count;
			// The same count sizes the pager and the number of slot objects created in
			// InitListView, so setPageItems can address every slot of a page by index.
			int perPage = 25;

			listViewController = this.UIInner.GetComponent<C.Object.TableListViewController> ();
			listViewController.OffsetTop = 120f;
			listViewController.ObjectHeight = 60;
			listViewController.ObjectWidth = 60;
			listViewController.BreakCount = 5;


			this.listPager = this.go_Pager.GetComponent<ListPager> ();
			this.listPager.Init (total, perPage);
			// Restores the page last saved under this scene's name, matching the SavePage call at
			// the end of setPageItems.
			this.listPager.AssignSavedPage (SceneChangeManager.Instance.GetCurrentSceneName ());
			this.listPager.UpdateView ();
			this.listPager.updateListViewHandler += this.setPageItems;

			this.flickListManager = this.gameObject.AddComponent<FlickListManager> ();
			this.flickListManager.Init (this.listPager);
			this.flickListManager.SetFlickEventTrigger(this.go_BoxColider);

			StartCoroutine(this.InitListView(perPage));

		}

		/// <summary>
		/// Creates one slot object per frame, each hidden until a page is drawn and given a flick
		/// trigger whose click calls showPopup.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for (int i = 0; i < perPage; i++)
			{
				GameObject go = this.GetInstantiate (this.ItemPrefab);
				this.listViewController.AddListGameObject(go);

				var flickMessage = this.flickListManager.SetFlickEventTrigger (go);
				flickMessage.SetClickEvent (this.gameObject, "showPopup");
				go.SetActive (false);

				yield return null;
			}
			// The pager is updated only after the loop, so every slot exists when setPageItems
			// looks it up.
			StartCoroutine(this.listPager.UpdatePage());
		}

		/**
		 * 選択したページの内容で表示する。
		 * **/
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			// 全Gameobject非表示 Tween の移動OKポジションにGameobject非表示
			if (update != 0) {
				// A non-zero update means an animated page change: the child parts of every slot
				// are hidden before the flick-out tween. With update 0 the page is redrawn in
				// place without tweens.
				for (int i = 0; i < perPage; i++){
					var go   = this.listViewController.GetGameObjectByIndex (i);
					this.initItemObj(go);
				}
				yield return StartCoroutine(this.flickListManager.FlickOutTween (this.UIInner, update));
			}

			// Each drawItem coroutine runs its body up to its single yield at once, so every slot
			// is filled before the flick-in starts.
			for (int i = 0; i < perPage; i++)
				StartCoroutine (this.drawItem(i, page, perPage));


			if (update != 0) {
				yield return StartCoroutine(this.flickListManager.FlickInTween (this.UIInner, update));
			}
			listPager.SavePage (SceneChangeManager.Instance.GetCurrentSceneName (), page);

		}
		/**
		 * Pagerから呼ばれない非同期処理
		 * */
		private IEnumerator drawItem(int idx, int page, int perPage)
		{
			var go   = this.listViewController.GetGameObjectByIndex (idx);
			// Slot idx maps to list index perPage*(page-1)+idx, so on page 2 with 25 per page,
			// slot 3 shows item 28. Slots past the end of the list get null and are hidden.
			var uitem = this.getUserItemByIndex (perPage * (page - 1) + idx);

			if (uitem == null) {
				go.SetActive (false);
			} else {
				go.SetActive (true);

				var io = go.GetComponent<ItemObject>();
				// The E, LoadBG, Name, Loading and Num children are hidden before Init and
				// UpdateImage set the slot up for its new item.
				this.initItemObj(go);

				io.Init (uitem);
				io.SetPosition(idx, this.listViewController);
				io.SetAsGrayReset ();
				io.UpdateImage ();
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

        public UserItemStructure getUserItemByIndex(int index)
        {
            // Any index at or past the end yields null, which drawItem treats as an empty slot.
            if (this.MaterialItemList.Count > index)
            {
                return this.MaterialItemList[index];
            }
            return null;
        }

        private void showPopup(GameObject go)
        {
			SoundManager.Instance.PlaySE ("SE010");

			var io = go.GetComponent<ItemObject> ();
			var item = io.GetStructure ().Item;

			PopupItemName.GetComponent<UILabel> ().text = item.Name;
			PopupItemDesc.GetComponent<UILabel> ().text = item.Desc;


			var sText = item.GetFindableInfoText ();
			var desc = item.LibraryDesc;

			// Area text is appended only when the item allows it and the text is non-empty. The
			// result is the library description, a heading line with the item name, the area text,
			// and a closing "など" line.
			if ((item.ShowLivingField && sText != string.Empty))
			{
				var info   = string.Format ("\n\n■{0}の代表的な発見可能地域\n", item.Name);

				desc = string.Format ("{0}{1}{2}\nなど",item.LibraryDesc, info, sText);

			}

			PopupItemInfo.GetComponent<UILabel>().text = desc;
            PopupView.SetActive(true);
			this.go_PopupArea.SetActive (true);

			showImage(item, io.GetItemTexture ());
			showOrverlay (true);

			// The popup starts 330 units to the right and slides to local x 0 over 0.4 seconds;
			// the drag panel is reset so the description opens at its start position.
			var st = this.go_PopupArea.transform.localPosition;
			st.x = 330f;
			this.go_PopupArea.transform.localPosition = st;

			iTween.MoveTo(this.go_PopupArea, iTween.Hash("x", 0,"time",0.4f,"islocal",true));

			var drag = this.go_PopupArea.transform.FindChild ("DetailView").FindChild ("DragArea");
			drag.GetComponent<UIDraggablePanel>().ResetPosition();

		}

		private void showImage(ItemStructure item, Texture2D texture)
		{
			this.SetUITexture (this.PopupItemImage, texture);

		}

		private void closePopup()
		{
			// Slides the popup back to the right and names hidePop to run afterwards, which fades
			// the overlay out.
			MoveToRight (this.go_PopupArea, "hidePop", string.Empty, 330, 0, 0f, 0.4f);
		}

		private void hidePop()
		{
			showOrverlay (false);
		}

		private void showOrverlay(bool onoff)
		{
			// Fades the overlay from 0 to 1 or from 1 to 0 over 0.12 seconds. Only the fade-out
			// registers endPopup, so PopupView is turned off after the overlay has gone.
			var goPopupOrverlay = TweenAlpha.Begin(this.goPopupOrverlay, 0.12f, onoff ? 1f : 0f);
			goPopupOrverlay.from = onoff ? 0f : 1f;

			if(!onoff)
			{
				goPopupOrverlay.callWhenFinished = "endPopup";
				goPopupOrverlay.eventReceiver = base.gameObject;
			}
		}

		private void endPopup()
		{
			PopupView.SetActive(false);

		}
    }
}
