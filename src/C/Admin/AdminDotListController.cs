/*
 * Shows every card structure as a paged grid of nine dot rows per page, and lets the user pick one
 * row up to see its ids and name. AfterInit sets up the pager with the total card count, restores
 * the page saved for this scene, and subscribes setPageItems before InitListView builds the rows.
 * That way the first UpdatePage call finds all the rows ready to fill. Clicking a row, which is
 * routed through the flick manager, toggles an overlay with shared state in showPickUp,
 * pickUpCardId and moveBeforePosition. The back button slides the panels out and then changes to
 * AdminIndex.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UIScripts.CommonParts;
using Utility;
using C;
using C.Object;
using C.Admin.Object;

namespace C.Admin
{
	public class AdminDotListController : drataLorSceneBehaviour
	{
		public GameObject HeadlineBack;
		public GameObject Contents;
		public GameObject BtnBack;
		public GameObject PanelRoot; 
		public GameObject go_BoxColider;
		public GameObject go_Pager;

		public GameObject CardRowPrefab;

		public Models.User user;
		public TableListViewController listViewController;
		public ListPager listPager;
		public global::UIScripts.CommonParts.FlickListManager flickListManager;

		/// <summary>
		/// The pick-up state is used in showDetail: pickUpCardId holds the card shown in the
		/// overlay, and moveBeforePosition holds the row position to restore when it is put back.
		/// </summary>
		private bool showPickUp = false;
		private Vector3 moveBeforePosition;
		private string pickUpCardId = string.Empty;

		public override void AfterInit()
		{
			SetButtonEvent (BtnBack, "OnClick", gameObject, "onClickBtnBack", true);

			sceneStartAnimation ();

			user = Singleton<G>.Instance.User;

			// ListView 初期化処理
			listViewController = PanelRoot.GetComponent<TableListViewController>();


			int totalCount = Models.CardStructure.All ().Count;
			// The row pool built in InitListView and each page drawn by drawItem both use this
			// size, so they must stay equal.
			int perPage = 9;
			listPager = go_Pager.GetComponent<ListPager>();
			listPager.Init(totalCount, perPage);
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView();
			// Subscribed before InitListView calls UpdatePage, so the first page is drawn through
			// setPageItems once every row exists.
			listPager.updateListViewHandler += setPageItems;

			// FlickManager
			flickListManager = gameObject.AddComponent<FlickListManager>();
			// flickManagerにList情報を持たせる
			flickListManager.Init(listPager);
			flickListManager.SetFlickEventTrigger (go_BoxColider);

			// Update First List
			StartCoroutine(InitListView(perPage));

			showPickUp = false;
		}

		void sceneStartAnimation() {
			string beforeScene = SceneChangeManager.Instance.GetBeforeSceneName ();
			// Coming back from InfoUnitLibraryShow or BaseScene skips the slide-in, so the panels
			// just appear in place.
			if (beforeScene != "InfoUnitLibraryShow" && beforeScene != "BaseScene") {
				MoveFromLeft (HeadlineBack, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
				MoveFromRight (Contents, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
			} 
		}

		/// <summary>
		/// Builds one hidden row per slot, one per frame. Each row's click goes to showDetail
		/// through the flick manager. Only after all rows are built does it ask the pager to draw
		/// the current page.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for (int i = 0; i < perPage; i++) {
				GameObject go = GetInstantiate(CardRowPrefab);
				listViewController.AddListGameObject(go);
				UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger (go);
				flickMessage.SetClickEvent (gameObject, "showDetail");
				go.SetActive(false);

				yield return null;
			}

			StartCoroutine(listPager.UpdatePage());
			yield break;
		}


		public Models.CardStructure getCardByIndex(int index)
		{
			List<Models.CardStructure> cards = Models.CardStructure.All ();
			// An index at or past the end returns null, which drawItem treats as an empty slot.
			if (cards.Count > index) {
				return cards [index];
			}
			return null;
		}

		/// <summary>
		/// A nonzero update first clears each row's Loading and Dot images and waits for the
		/// flick-out tween. It then redraws every slot and waits for the flick-in tween. With zero,
		/// the rows are redrawn in place with no animation.
		/// </summary>
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			// update: リスト再読み込みフラグ
			if (update != 0) {
				// 表示していたPrefabのローディング表示
				for (int i = 0 ; i < perPage; i++) {
					GameObject go = listViewController.GetGameObjectByIndex(i);
					StartCoroutine(initCardObj(go));
				}

				yield return StartCoroutine (flickListManager.FlickOutTween (PanelRoot, update));
			}

			for (int i = 0; i < perPage; i++) {	
				StartCoroutine(drawItem(i, page, perPage));
			}

			if (update != 0 ) {
				yield return StartCoroutine (flickListManager.FlickInTween (PanelRoot, update));
			}
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
		}

		IEnumerator initCardObj(GameObject go) {
			go.transform.FindChild ("CardImage/Loading").gameObject.SetActive (false);
			go.transform.FindChild ("CardImage/Dot").gameObject.SetActive (false);
			yield return null;
		}

		IEnumerator drawItem(int idx, int page, int perPage)
		{
			GameObject go = listViewController.GetGameObjectByIndex(idx);

			// The slot maps to a global index as perPage*(page-1)+idx. For example, page 2, slot 3
			// with 9 per page gives 9*1+3 = 12. Slots past the last card are hidden.
			Models.CardStructure card = getCardByIndex(perPage*(page-1)+idx);
			if (card == null) {
				// 検索結果が表示限界を超えている場合非表示
				go.SetActive(false);
			} else {
				go.SetActive(true);
				DotUnit du = go.GetComponent<DotUnit>();
				du.Init(card);
				du.SetPosition(idx, listViewController);
				du.UpdateImage();
			}

			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
			yield break;
		}

		void showDetail(GameObject go) {
			// Clicks are ignored while the pager is still changing pages.
			if (listPager.onChange == true) {
				return;
			}
			GameObject Overlay = Contents.transform.FindChild ("Overlay").gameObject;

			// The first click lifts the row to a fixed spot in front and shows the overlay. While
			// a card is picked, only a click on that same card puts it back; clicks on other rows
			// do nothing.
			if (showPickUp == false && pickUpCardId == string.Empty) {
				DotUnit card = go.GetComponent<DotUnit>();
				Models.CardStructure cardData = card.GetStructure ();
				Overlay.SetActive (true);
				Overlay.transform.FindChild ("CardId").GetComponent<UILabel>().text = "cardId:" + cardData.Id;
				Overlay.transform.FindChild ("ImageId").GetComponent<UILabel>().text = "imageId:" + cardData.ImageId;
				Overlay.transform.FindChild ("CardName").GetComponent<UILabel>().text = cardData.Name;
				moveBeforePosition = go.transform.localPosition;
				go.transform.localPosition = new Vector3 (0.0f, -10.0f, -500.0f);
				showPickUp = true;
				pickUpCardId = cardData.Id;
			} else {
				if (pickUpCardId == go.GetComponent<DotUnit> ().GetStructure ().Id) {
					Overlay.SetActive (false);
					go.transform.localPosition = moveBeforePosition;
					showPickUp = false;
					pickUpCardId = string.Empty;
				}
			}
		}

		void onClickBtnBack() {
			// 前のシーンへ戻る
			MoveToLeft (HeadlineBack, string.Empty, string.Empty, -330, 0, 0.0f, 0.4f);
			// The Contents slide-out is given changeSceneCall and AdminIndex, and changeSceneCall
			// starts the scene change.
			MoveToRight (Contents, "changeSceneCall", "AdminIndex", 330, 0, 0.0f, 0.4f);
		}

		void changeSceneCall(string sceneName) {
			StartCoroutine (ChangeScene(sceneName, string.Empty));
		}
	}
}
