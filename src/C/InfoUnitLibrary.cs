/*
 * Shows the unit library as pages of card rows. After setup it builds a fixed pool of 16 row
 * objects, one per frame, and then asks the pager to open the saved page. The pager calls
 * setPageItems on each page change, which can slide the panel out and back in, and fills each
 * pooled row from CardStructure.AllNoEnemies by page offset. Clicking a row stores its global list
 * index for the detail scene, and the back button returns to whichever index scene came before
 * this one. Both of these navigations are ignored while OnLoadAb reports a page change or asset
 * bundle requests in flight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using UIScripts.CommonParts;

namespace C
{
	public class InfoUnitLibrary : drataLorSceneBehaviour
	{
		public GameObject HeadlineBack;
		public GameObject Contents;
		public GameObject BtnBack;
		public GameObject PanelRoot;
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject CardRowPrefab;
		public Models.User user;
		/// <summary>
		/// Set when arriving from UcardIndex, so the back button returns there rather than to
		/// InfoIndex.
		/// </summary>
		bool ucardIndexFlg = false;
		
		public C.Object.TableListViewController listViewController;
		public global::UIScripts.CommonParts.ListPager   listPager;
		public global::UIScripts.CommonParts.FlickListManager	flickListManager;
		
		
		override public void AfterInit()
		{
			SetButtonEvent(BtnBack, "OnClick", gameObject, "onClickBtnBack");
			sceneStartAnimation();
			
			user = Utility.Singleton<Utility.G>.Instance.User;
			listViewController = PanelRoot.GetComponent<C.Object.TableListViewController>();
			
			// The pager is sized from the same non-enemy list that drawItem and getCardByIndex
			// index into, so page counts match the rows drawn.
			int len				= CardStructure.AllNoEnemies().Count;
			int perPage			= 16;
			
			this.listPager 		                       = this.go_Pager.GetComponent<ListPager>();
			this.listPager.Init(len, perPage);
			this.listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			this.listPager.UpdateView();
			
			// Subscribed before InitListView runs, so the page requested at the end of that
			// coroutine is drawn through setPageItems.
			listPager.updateListViewHandler += this.setPageItems;
			
			this.flickListManager = gameObject.AddComponent<FlickListManager>();
			flickListManager.Init(listPager);
			flickListManager.SetFlickEventTrigger(this.go_BoxColider);

			StartCoroutine(InitListView(perPage));
		}

		private void sceneStartAnimation()
		{
			string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

			if (beforeSceneName.Equals("UcardIndex"))
			{
				ucardIndexFlg = true;
			}

			// The slide-in is skipped when returning from the detail view or from BaseScene.
			if (beforeSceneName != "InfoUnitLibraryShow" && beforeSceneName != "BaseScene")
			{
				MoveFromLeft(HeadlineBack);
				MoveFromRight(Contents);
			}
		}

		/// <summary>
		/// Rows are created one per frame and start hidden. The stored page (default 1) is opened
		/// only after all perPage rows exist, because setPageItems and drawItem look rows up by
		/// index 0 to perPage-1.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for(int i = 0; i<perPage; i++) {
				GameObject go 		= GetInstantiate(CardRowPrefab);
				this.listViewController.AddListGameObject(go);

				global::UIScripts.CommonParts.UIFlickMessage flickMessage = this.flickListManager.SetFlickEventTrigger(go);
				flickMessage.SetClickEvent(gameObject, "showDetail");
				go.SetActive(false);
				yield return null;
			}
			
			int currentPageNum = Utility.Singleton<Utility.G>.Instance.Storage.Get<int>("CurrentPageNum", 1);
			StartCoroutine(listPager.UpdatePage(currentPageNum));
		}
		
		public CardStructure getCardByIndex(int index)
		{
			List<CardStructure> cards = CardStructure.AllNoEnemies();
			// Returns null at or past the end. For example, with 40 cards, page 3 row 8 asks for
			// index 40 and gets null, so drawItem hides that row.
			if(cards.Count > index) return cards[index];
			return null;
		}
		
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			// A nonzero update hides every row and plays the flick-out tween in that direction
			// before redrawing. Zero redraws the rows in place without tweens.
			if(update != 0)  {
				for(int i = 0; i<perPage; i++) {
					GameObject go 										              = this.listViewController.GetGameObjectByIndex(i);
					Ucard.Object.GeneralCardObject co 			          = go.GetComponent<Ucard.Object.GeneralCardObject>();

					StartCoroutine(co.UpdateHide());

				}
				yield return StartCoroutine(this.flickListManager.FlickOutTween(this.PanelRoot, update));
			}
			
			// Each row draws in its own coroutine, and the flick-in below does not wait for them.
			for(int i = 0; i<perPage; i++) {
				StartCoroutine(drawItem(i, page, perPage));
			}
			
			if (update != 0) {
				yield return StartCoroutine(flickListManager.FlickInTween(this.PanelRoot, update));
			}
			
			this.listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
		}
		
		IEnumerator initCardObj(GameObject go)
		{
			yield return null;
		}
		
		IEnumerator drawItem(int idx, int page, int perPage)
		{
			GameObject go                   = this.listViewController.GetGameObjectByIndex(idx);
			// Global index = perPage*(page-1)+idx. For example, page 2, row 3 with 16 per page
			// gives index 19.
			CardStructure card 				= getCardByIndex((perPage * (page-1) + idx));
			
			if(card == null) {
				go.SetActive(false);
			}else{
				go.SetActive(true);

				Ucard.Object.GeneralCardObject co 			      = go.GetComponent<Ucard.Object.GeneralCardObject>();

				go.GetComponent<BoxCollider>().enabled = true;
				co.Init(card);
				
				StartCoroutine(co.UpdateHide());
				co.SetPosition(idx, this.listViewController);
				
				// Cards the user has not completed show the question marker, and showDetail
				// refuses to open those rows.
				if (user.St.IsCompoleteCard(card)) {
					co.ShowQuestion(false);
				}
				else {
					co.ShowQuestion(true);
				}
				co.UpdateView();
			}
					
			this.listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
			yield break;
		}
		
		public bool OnLoadAb()
		{
			if (this.listPager.onChange || Utility.Singleton<Utility.G>.Instance.AbRequestCount > 0)
			{
				return true;
			}

			return false;
		}
		
		void showDetail(GameObject go)
		{
			//AssetBundleが回収されている途中に詳細へ飛ぶと処理が止まってしまうので、AssetBundle回収中（ローディング画面表示中）は遷移しない。
			if (OnLoadAb())
			{
				return;
			}

			Ucard.Object.GeneralCardObject co = go.GetComponent<Ucard.Object.GeneralCardObject>();
			
			// Rows still showing the question marker do not open a detail view.
			if (co.visQuestion())
			{
				return;
			}
			
			SoundManager.Instance.PlaySE("SE010");
			
			// Uses the same index formula as drawItem, with the row's Position.
			// InfoUnitLibraryShow reads the value back under DetailViewSortIndex.
			int sortIndex = (this.listPager.perPage * (this.listPager.page - 1) + co.Position);
			Utility.Singleton<Utility.G>.Instance.Storage.Set("DetailViewSortIndex", sortIndex);
			
			StartCoroutine(ChangeScene("InfoUnitLibraryShow", "default"));
		}
		
		void onClickBtnBack()
		{
			//AssetBundleが回収されている途中に戻ると処理が止まってしまうので、AssetBundle回収中（ローディング画面表示中）は戻らない。
			if (OnLoadAb())
			{
				return;
			}

			// Both panels slide out. Only the Contents tween names changeSceneCall with the target
			// scene: UcardIndex when the user came from there, InfoIndex otherwise.
			MoveToLeft(HeadlineBack, string.Empty, string.Empty , -330, 0);
			if (ucardIndexFlg) {
				MoveToRight(Contents, "changeSceneCall", "UcardIndex", 330);
			}
			else {
				MoveToRight(Contents, "changeSceneCall", "InfoIndex",  330);
			}
		}
	
		void changeSceneCall(string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName));
		}
	}
}
