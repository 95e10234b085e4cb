/*
 * Drives the gift screen. It fetches a page of unclaimed or claimed gifts through a
 * GetAndUpdatePresent request, builds one list row per gift, and sends claim requests for a single
 * gift, every shown gift, or every shown non-card gift. AfterInit sets up the pager and issues the
 * first fetch, and request callbacks (afterProcess, changeStatus, okAction) lead to UpdateView,
 * which refreshes the pager total and rebuilds rows through drawItem. The isReceived flag picks
 * the list, prefab, row metrics and title, while onRendering and the pending asset-bundle request
 * count make the claim and toggle handlers return early. OnUpdate then shows or hides rows by
 * visibility.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using C.Object;
using Utility;
using Utility.Server;
using Models;
using UIScripts.CommonParts;

namespace C.Present
{
	/// <summary>
	/// PresenetScene
	/// </summary>
	/// 
	public class PresentController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Row height and top offset for the unclaimed list; changeViewBtnStatus swaps these with
		/// the RECEIVED_ values whenever the view is toggled.
		/// </summary>
		public const float DEFAULT_LIST_VIEW_HEIGHT = 72f;
		public const float RECEIVED_LIST_VIEW_HEIGHT = 50f;
		public const float DEFAULT_LIST_VIEW_OFFSET_TOP = 130f;
		public const float RECEIVED_LIST_VIEW_OFFSET_TOP = 142f;
		public GameObject UIInner;
		public GameObject UIRoot;
		// 受け取り機能
		public GameObject ReceiveManyBtn;
		public GameObject ChangeViewReceivedBtn;
		public GameObject ChangeViewNoReceivedBtn;
		public GameObject ExceptCardBtn;
		public GameObject OffExceptCardBtn;
		public GameObject GoBackButton;
		// タップ停止
		public GameObject go_BoxColider;
		public GameObject SceneNameLabel;
		public GameObject go_Pager;
		public GameObject Overlay;
		// プレゼント受け取りプレハブ
		public GameObject PresentPrefab;
		// 受け取りずみプレゼントプレハブ
		public GameObject ReceivedPresentPrefab;
		/// <summary>
		/// Replaced by a fresh instance before every claim request in getAndUpdatePresentView, so
		/// St holds the latest request's result that afterProcess, okAction and drawItem read.
		/// </summary>
		private GetAndUpdatePresent getAndUpdatePresent;
		public VirticalListViewController listViewController;
		private bool isGetNewCard;
		/// <summary>
		/// False shows unclaimed gifts and true shows claimed ones; only ChangeViewReceived flips
		/// it.
		/// </summary>
		private bool isReceived;

		public ListPager listPager;

		/// <summary>
		/// Base Y of UIInner; the scroll offset saved under PresentReceivedIndex is measured from
		/// it, so drawItem can restore the scroll after a redraw.
		/// </summary>
		private float listStartPos = 1f;

		#region 内部メソッド



		#region 初期化
		/// <summary>
		/// Awake
		/// </summary>
		public void Awake()
		{
			initUpdateTargetRef();
		}

		/// <summary>
		/// アップデート対象物参照の初期化
		/// </summary>
		private void initUpdateTargetRef()
		{
			// ボタンの初期化
			SetButtonEvent(ReceiveManyBtn, "OnClick", gameObject, "receiveManyPresents", true);
			SetButtonEvent(GoBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
			SetButtonEvent(ChangeViewReceivedBtn, "OnClick", gameObject, "ChangeViewReceived", true);
			SetButtonEvent(ChangeViewNoReceivedBtn, "OnClick", gameObject, "ChangeViewReceived", true);
			SetButtonEvent(ExceptCardBtn, "OnClick", gameObject, "receiveExceptCardPresent", true);
			// These stay hidden until drawItem or setReceiveExceptCardBtnView has a list to show
			// them for.
			ReceiveManyBtn.SetActive(false);
			ChangeViewReceivedBtn.SetActive(false);
			ExceptCardBtn.SetActive(false);
		}

		/// <summary>
		/// 戻る
		/// </summary>
		/// <param name="go">GameObject</param>
		private void onClickgoBackBtn(GameObject go)
		{
			StartCoroutine(ChangeScene ("Mypage", "default"));
		}

		/// <summary>
		/// 初期化後処理
		/// </summary>
		public override void AfterInit()
		{
			listViewController = UIInner.GetComponent<VirticalListViewController>();
			getAndUpdatePresent = new GetAndUpdatePresent();
			getAndUpdatePresent.Init();
			isReceived = false;
			int maxNum = G.Instance.User.St.NewPresentCount;
			// The pager starts with the unclaimed count, and a page size below 1 from the
			// constants falls back to 20 per page.
			int perPage = ConstantsStructure.Get().MAX_PRESENT_VIEW_COUNT;
			if (perPage < 1) {
				perPage = 20;
			}
			listPager = go_Pager.GetComponent<ListPager>();
			listPager.Init(maxNum, perPage);
			// Reopens the page that setPageItems last saved under this scene's name.
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView();
			// From here on, page changes in the pager are routed to setPageItems.
			listPager.updateListViewHandler += setPageItems;
			// The first request carries no gift keys, so it only loads the current page.
			getPresents();
		}

		#endregion

		public void ChangeViewReceived()
		{
			// 通信中は表示更新出来ない
			if (OnLoadAb()) {
				return;
			}
			// Flipping the view also resets to page 1 and the top scroll offset, since the other
			// list has its own page count.
			if (isReceived) {
				isReceived = false;
			}
			else {
				isReceived = true;
			}
			getAndUpdatePresent.St.IsReceived = isReceived;
			getAndUpdatePresent.St.Page = 1;
			listPager.page = 1;
			listStartPos = 1f;
			G.Instance.Storage.Set("PresentReceivedIndex", 0f);
			// ページ情報取得・表示の更新
			StartCoroutine(getAndUpdatePresent.Process(changeStatus));
		}

		/// <summary>
		/// Runs when the toggle request returns; buttons, title and row metrics switch first so
		/// drawItem lays rows out with the new height.
		/// </summary>
		private void changeStatus(bool result)
		{
			changeViewBtnStatus();
			UpdateView();
		}

		private void changeViewBtnStatus()
		{
			// The panel collider stays off until drawItem finishes, so drags and taps are blocked
			// during the rebuild.
			go_BoxColider.GetComponent<BoxCollider> ().enabled = false;
			ChangeViewReceivedBtn.SetActive(!isReceived);
			ChangeViewNoReceivedBtn.SetActive(isReceived);
			ReceiveManyBtn.SetActive(!isReceived);
			UIInner.GetComponent<UIDraggablePanel>().ResetPosition();
			string sceneName = FormatText.PRESENT_DEFAULT_SCENE_NAME;
			listViewController.ClearGameObjects();
			if (isReceived) {
				sceneName = FormatText.PRESENT_RECEIVED_SCENE_NAME;
				listViewController.ObjectHeight = RECEIVED_LIST_VIEW_HEIGHT;
				listViewController.OffsetTop = RECEIVED_LIST_VIEW_OFFSET_TOP;
			}
			else {
				sceneName = FormatText.PRESENT_DEFAULT_SCENE_NAME;
				listViewController.ObjectHeight = DEFAULT_LIST_VIEW_HEIGHT;
				listViewController.OffsetTop = DEFAULT_LIST_VIEW_OFFSET_TOP;
			}
			SceneNameLabel.GetComponent<UILabel>().text = sceneName;
		}

		/// <summary>
		/// Starts the row rebuild and sets the non-card claim button at once from the current
		/// St.Presents, without waiting for rows to finish.
		/// </summary>
		public void UpdateView()
		{
			var coroutine = startSetPresents();
			StartCoroutine(coroutine);
			setReceiveExceptCardBtnView();
		}

		private void setReceiveExceptCardBtnView()
		{
			if (isReceived) {
				ExceptCardBtn.SetActive(false);
				OffExceptCardBtn.SetActive(false);
				return;
			}
			// ExceptCardBtn shows when at least one unclaimed gift is not a card, otherwise
			// OffExceptCardBtn shows; for gifts card, card, item the index is 2, so ExceptCardBtn
			// is active.
			if (getAndUpdatePresent.St.Presents.FindIndex(x => x.RewardObject.GetRewardType() != "card") != -1) {
				ExceptCardBtn.SetActive(true);
				OffExceptCardBtn.SetActive(false);
			}
			else {
				ExceptCardBtn.SetActive(false);
				OffExceptCardBtn.SetActive(true);
			}
		}

		private IEnumerator startSetPresents()
		{
			yield return StartCoroutine(setPresents());
		}

		/// <summary>
		/// プレゼント一覧生成
		/// </summary>
		/// 
		private IEnumerator setPresents()
		{
			// The pager total follows the count that matches the current view.
			if (!isReceived) {
				listPager.UpdateMaxNum(G.Instance.User.St.NewPresentCount);
			}
			else {
				listPager.UpdateMaxNum(G.Instance.User.St.ReceivedPresentCount);
			}
			listPager.UpdateView();
			// drawItem runs as its own coroutine, so setPresents returns before any row is built.
			StartCoroutine(drawItem());
			yield return null;
		}



		/// <summary>
		/// True while rows are being built or any asset bundle request is pending; the claim and
		/// toggle handlers return early on true.
		/// </summary>
		public bool OnLoadAb()
		{
			if (onRendering || G.Instance.AbRequestCount > 0) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 現在ページの商品一覧をセット
		/// </summary>
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			// A zero update only saves the page; otherwise the new page is fetched from the top
			// with the saved scroll offset reset, and afterProcess redraws it.
			if (update != 0) {
				getAndUpdatePresent.St.IsReceived = isReceived;
				getAndUpdatePresent.St.Page = listPager.page;
				listStartPos = 1f;
				G.Instance.Storage.Set("PresentReceivedIndex", 0f);
				yield return StartCoroutine(getAndUpdatePresent.Process(afterProcess));
			}
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
		}

		/// <summary>
		/// プレゼント表示
		/// </summary>
		private IEnumerator drawItem()
		{
			// 通信中は表示更新出来ない
			while (OnLoadAb()) {
				// 待ち
				yield return null;
			}
			// Old rows are cleared only after pending loads finish, and onRendering then blocks
			// the handlers until the last row is built.
			listViewController.ClearGameObjects();
			onRendering = true;
			List<PresentStructure> presents = new List<PresentStructure>();
			if (!isReceived) {
				presents = getAndUpdatePresent.St.Presents;
				// Returning here clears onRendering and re-enables the panel collider, so later
				// taps still work.
				if (presents == null) {
					go_BoxColider.GetComponent<BoxCollider> ().enabled = true;
					onRendering = false;
					yield break;
				}
				ChangeViewReceivedBtn.SetActive(true);
				// Buttons are shown with their colliders off and the overlay up until every row is
				// ready; the label shows how many gifts this page holds.
				ReceiveManyBtn.GetComponent<BoxCollider>().enabled = false;
				ReceiveManyBtn.SetActive(true);
				ReceiveManyBtn.transform.FindChild("Label").GetComponent<UILabel>().text = string.Format("[ffff99]表示{0}件を\nすべて受け取る", presents.Count);
				ChangeViewReceivedBtn.GetComponent<BoxCollider>().enabled = false;
				Overlay.SetActive(true);
			}
			else {
				presents = getAndUpdatePresent.St.ReceivedPresents;
				if (presents == null) {
					go_BoxColider.GetComponent<BoxCollider> ().enabled = true;
					onRendering = false;
					yield break;
				}
			}
			UIInner.GetComponent<UIDraggablePanel>().ResetPosition();
			// A saved offset restores the scroll: UIInner Y becomes listStartPos plus the offset
			// and the clip range moves down by the same amount; an offset of 200 sets Y to 201 and
			// lowers clipRange.y by 200.
			if (G.Instance.Storage.Get("PresentReceivedIndex") != null) {
				var tapStoryIdx = (float)G.Instance.Storage.Get("PresentReceivedIndex");
				Vector3 pos = UIInner.transform.localPosition;

				pos.y = listStartPos + tapStoryIdx;
				UIInner.transform.localPosition = pos;
				Vector4 clipRange = UIInner.GetComponent<UIPanel>().clipRange;
				clipRange.y -= tapStoryIdx;
				UIInner.GetComponent<UIPanel>().clipRange = clipRange;
			}
			yield return null;
			// Each row waits a frame and then until its image load ends, so rows appear one at a
			// time in list order.
			foreach (var data in presents) {
				yield return null;
				GameObject go = null;
				if (!isReceived) {
					go = GetInstantiate(PresentPrefab);
				}
				else {
					go = GetInstantiate(ReceivedPresentPrefab);
				}
				var obj = go.GetComponent<Root.Object.PresentObject>();
				var position = listViewController.AddListGameObject(go);
				// Init must precede UpdateView, which reads the stored gift and starts the image
				// load that EndLoadImage reports on.
				obj.SetPosition(position, listViewController);
				obj.Init (data);
				obj.UpdateView(isReceived);
				while (!obj.EndLoadImage) {
					// ロード終了を待つ
					yield return null;
				}
				// ボタンの初期化
				SetButtonEvent(obj.ReceiveBtn, "OnClick", gameObject, "receivePresent", true);
			}
			// ドラッグした時に中に用意したプレゼントが掴まれず、外側BoxColliderを掴む仕様
			yield return null;
			// Input is re-enabled only after every row is built.
			go_BoxColider.GetComponent<BoxCollider> ().enabled = true;
			ReceiveManyBtn.GetComponent<BoxCollider>().enabled = true;
			ChangeViewReceivedBtn.GetComponent<BoxCollider>().enabled = true;
			Overlay.SetActive(false);
			onRendering = false;
		}

		/// <summary>
		/// プレゼント一覧を取ってくる
		/// </summary>
		void getPresents()
		{
			getAndUpdatePresentView();
		}

		/// <summary>
		/// プレゼント受け取り
		/// </summary>
		/// <param name="go">クリックオブジェクト</param>
		private void receivePresent(GameObject go)
		{
			// 通信中は表示更新出来ない
			if (OnLoadAb()) {
				return;
			}
			// The row component sits on the parent of the tapped receive button.
			var param = go.transform.parent.gameObject.GetComponent<Root.Object.PresentObject>();
			var data = param.GetStructure();
			// The scroll offset is saved before the request so the redraw after claiming returns
			// to the same spot.
			var scrollY = UIInner.transform.localPosition.y - listStartPos;
			G.Instance.Storage.Set("PresentReceivedIndex", scrollY);
			// Only gifts that pass the capacity checks are sent.
			if (AddItemCheck(data)) {
				getAndUpdatePresentView(data);
			}
		}

		/// <summary>
		/// Returns false for a missing gift or reward, or when claiming would pass the card, item
		/// or gacha point limit, showing the matching popup; other reward types pass. An item the
		/// user already owns counts as 0 extra and passes even at the limit; with 100 of 100 items
		/// owned and a new item, geted is 1 and 1 + 100 &gt; 100 rejects it.
		/// </summary>
		bool AddItemCheck(PresentStructure present)
		{
			if (present == null) {
				return false;
			}
			var reward = present.RewardObject;
			if (reward == null) {
				return false;
			}
			var rewardType = reward.GetRewardType();
			Logger.Log ("data.GetRewardType>>>" +rewardType);
			if (rewardType == "item" || rewardType == "card") {
				var isCard = rewardType == "card" ? true : false;
				int geted = isCard ? 1 : present.RewardData.item_num;
				// 追加できる数を超えていたら、受け取れないようにして終了
				int maxNum = isCard ? G.Instance.User.St.MaxUcardCount : G.Instance.User.St.MaxUitemCount;
				int currentNum = isCard ? G.Instance.User.St.CurrentUcardCount : G.Instance.User.St.GetAllUitems().Count;
				if (!isCard) { // アイテムは被ったらOK
					var items = G.Instance.User.St.GetAllUitems();
					for (int i = 0; i < currentNum; i++) {
						var item = items[i];
						if (item.Id == present.RewardData.item_id) {
							geted = 0;
							break;
						}
						else {
							geted = 1;
						}
					}
				}
				if (geted + currentNum > maxNum && geted != 0) {
					if (rewardType == "item") {
						PopupArea.Instance.Show(FormatText.LIMIT_ITEM_NUM, null);
					}
					else {
						PopupArea.Instance.Show(FormatText.LIMIT_UCARD_NUM, null);
					}
					return false;
				}
			}
			else if (rewardType == "gacha_pt") {
				// 現在いれられないよ表示
				if (ConstantsStructure.Get().MAX_GACHA_PT <= G.Instance.User.St.GachaPt) {
					PopupArea.Instance.Show(FormatText.LIMIT_GACHA_PT, null);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// カードを除く一括受け取り
		/// </summary>
		private void receiveExceptCardPresent()
		{
			// 通信中は表示更新出来ない
			if (OnLoadAb()) {
				return;
			}
			// Nothing is sent when the page has no unclaimed gifts.
			if (getAndUpdatePresent.St.Presents.Count <= 0) {
				return;
			}
			List<PresentStructure> presents = new List<PresentStructure>();
			List<string> receiveTypes = new List<string>();
			// Collects every non-card gift on the page plus each distinct reward type once; the
			// types go to the request as ReceiveTypes.
			for (int i = 0; i < getAndUpdatePresent.St.Presents.Count; i++) {
				var rewardType = getAndUpdatePresent.St.Presents[i].RewardObject.GetRewardType();
				if (rewardType != "card") {
					presents.Add(getAndUpdatePresent.St.Presents[i]);
					if (!receiveTypes.Contains(rewardType)) {
						receiveTypes.Add(rewardType);
					}
				}
			}
			getAndUpdatePresentView(presents, receiveTypes);
		}

		/// <summary>
		/// プレゼント一括受け取り
		/// </summary>
		/// <param name="go">クリックオブジェクト</param>
		private void receiveManyPresents(GameObject go)
		{
			// 通信中は表示更新出来ない
			if (OnLoadAb()) {
				return;
			}
			if (getAndUpdatePresent.St.Presents.Count <= 0) {
				return;
			}
			// Claims every gift on the current page without a type filter.
			getAndUpdatePresentView(getAndUpdatePresent.St.Presents, null);
		}

		/// <summary>
		/// プレゼント一覧情報通信
		/// </summary>
		private void getAndUpdatePresentView()
		{
			// With no keys added, this request carries no gifts to claim.
			var presents = new List<PresentStructure>();
			getAndUpdatePresentView(presents, null);
		}

		/// <summary>
		/// プレゼント一覧情報通信
		/// </summary>
		private void getAndUpdatePresentView(PresentStructure present)
		{
			var presents = new List<PresentStructure>();
			if (present != null) {
				presents.Add(present);
			}
			getAndUpdatePresentView(presents, null);
		}

		/// <summary>
		/// プレゼント受け取り情報通信
		/// </summary>
		private void getAndUpdatePresentView(List<PresentStructure> presents, List<string> receiveType)
		{
			// A new request object each time means keys and results from earlier calls are not
			// carried over.
			getAndUpdatePresent = new GetAndUpdatePresent();
			getAndUpdatePresent.Init();
			getAndUpdatePresent.St.IsReceived = isReceived;
			getAndUpdatePresent.St.Page = listPager.page;
			if (receiveType != null) {
				getAndUpdatePresent.St.ReceiveTypes = receiveType;
			}
			foreach (var present in presents) {
				getAndUpdatePresent.St.ReceivePresentKeys.Add(present.Id);
			}
			StartCoroutine(getAndUpdatePresent.Process(afterProcess));
		}

		/// <summary>
		/// On success builds a popup from the claimed count plus one leftover note: the general
		/// text when two or more kinds were held back, a kind-specific text for exactly one, or the
		/// general text when only HaveNotReceived is set. With a message, the redraw waits for
		/// okAction; with none it happens at once; on failure nothing is redrawn.
		/// </summary>
		private void afterProcess(bool result)
		{
			if (result) {
				string resultMsg = string.Empty;
				var receiveCount = getAndUpdatePresent.St.ReceivedCount;
				if (receiveCount > 0) {
					resultMsg += receiveCount.ToString() + "件のプレゼントを受け取りました！";
				}
				if (getAndUpdatePresent.St.HaveNotReceivedList.Count > 1) {
					resultMsg += FormatText.PRESENT_HAVE_NOT_RECEIVED;
				}
				else if (getAndUpdatePresent.St.HaveNotReceivedList.Count == 1) {
					switch (getAndUpdatePresent.St.HaveNotReceivedList[0]) {
					case "not_received_card":
						resultMsg += FormatText.PRESENT_HAVE_NOT_RECEIVED_CARD;
						break;
					case "not_received_item":
						resultMsg += FormatText.PRESENT_HAVE_NOT_RECEIVED_ITEM;
						break;
					case "not_received_gacha_pt":
						resultMsg += FormatText.PRESENT_HAVE_NOT_RECEIVED_GACHA_PT;
						break;
					}
				}
				else if (getAndUpdatePresent.St.HaveNotReceived) {
					resultMsg += FormatText.PRESENT_HAVE_NOT_RECEIVED;
				}

				if (!string.IsNullOrEmpty(resultMsg)) {
					PopupArea.Instance.Show(resultMsg, okAction);
				}
				else {
					UpdateView ();
				}
			}
		}

		/// <summary>
		/// When cards were obtained, non-new cards are dropped from the log first; if new ones
		/// remain the log is stored and the newcomer scene opens with Mypage as the next scene.
		/// Otherwise the screen returns to Mypage when nothing is left to claim, or redraws.
		/// </summary>
		public void okAction ()
		{
			if (getAndUpdatePresent.St.CardGetLog != null) {
				checkNewcomer();
				if (getAndUpdatePresent.St.CardGetLog.NewCardFlgs.Count > 0) {
					G.Instance.Storage.Set("NewCommerNextSceneName", "Mypage");
					G.Instance.Storage.Set("NewCommerGachaLog", getAndUpdatePresent.St.CardGetLog);
					StartCoroutine (ChangeScene ("Newcomer", "default"));
					return;
				}
				else {
					UpdateView ();
				}
			}
			// 受け取るプレゼントがなかったら戻る
			else if (getAndUpdatePresent.ReceivablePresentCount <= 0) {
				StartCoroutine(ChangeScene("Mypage", "default"));
			}
			else {
				UpdateView();
			}

		}

		/// <summary>
		/// Removes the entry from all three parallel lists whenever its flag is false, stepping i
		/// back so the shifted entry is checked; flags true, false, false leave only the first
		/// entry.
		/// </summary>
		private void checkNewcomer()
		{
			for (int i = 0; i < getAndUpdatePresent.St.CardGetLog.NewCardFlgs.Count; i++) {
				if (!getAndUpdatePresent.St.CardGetLog.NewCardFlgs[i]) {
					getAndUpdatePresent.St.CardGetLog.CardKeys.RemoveAt(i);
					getAndUpdatePresent.St.CardGetLog.UcardKeys.RemoveAt(i);
					getAndUpdatePresent.St.CardGetLog.NewCardFlgs.RemoveAt(i);
					i--;
				}
			}
		}
		#endregion
		/// <summary>
		/// OnUpdate does its work only once accumulated frame time passes 0.05 seconds.
		/// </summary>
		float updateInterval = 0.05f;
		float updateDelta = 0;
		public bool onRendering = false;
		public override void OnUpdate ()
		{
			if (updateDelta > updateInterval) {
				updateDelta = 0;
			}
			else {
				updateDelta += Time.deltaTime;
				return;
			}
			if (listViewController != null) {
				var list = listViewController.GetGameObjects();
				// Index 0 and the last position are never toggled; every other row is active only
				// while IsViewable reports it in view.
				for (int i = 0; i < list.Count; i++) {
					if (i != 0 && !listViewController.IsLastPosition(i)) {
						var isViewable = listViewController.IsViewable(i);
						if (isViewable && !list[i].activeSelf) {
							list[i].SetActive(true);
						}
						if (!isViewable && list[i].activeSelf) {
							list[i].SetActive(false);
						}
					}
				}
			}
		}
	}
}
