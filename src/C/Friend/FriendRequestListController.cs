/*
 * Drives the friend-request list screen. It loads one page of pending requests, both sent and
 * received, from the user's state and builds a summary row for each in a scrolling list. The
 * player can tick rows to cancel or accept them in bulk. Checkbox handlers keep running counts of
 * ticked sent and received rows, and the bulk actions use those counts to pick their messages. A
 * bulk action collects the ticked rows into a removal or accept request, sends it, and then
 * rebuilds the list through ReloadFriendListData. NowListAllSelect stays true while a bulk action
 * is pending and blocks opening a detail screen.
 */
namespace C.Friend
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Models;
	using UnityEngine;
    using C.Friend.Object;
	using C.Footer;
	using C.Object;
	using UIScripts.CommonParts;
	using Utility;

    public class FriendRequestListController : drataLorSceneBehaviour
    {
		// 承認ボタンの座標
		public const float DEFAULT_REMOVE_BTN_POS_X = 100;

		// UI周り
        public GameObject UIInner;
        public GameObject UIRoot;
        public GameObject goHeadline;
        public GameObject goContents;
		public GameObject goBackButton;
		public GameObject go_BoxColider;
		public GameObject goAllListRemoveButton;
		public GameObject goAllListAcceptButton;
		public GameObject goAllCheckButton;
		public GameObject go_Pager;
		private UILabel friendCount;

		//ページング
		public VirticalListViewController listViewController;
		public ListPager listPager;

		public GameObject FriendRequestPrefab;

		Models.User user;
		List<UserFriendStructure> friendRequests;
		/// <summary>
		/// Set to true when a bulk remove or accept begins. The zero-selection, "no" and completion
		/// paths set it back to false.
		/// </summary>
		private bool NowListAllSelect = false;		// 全ボタン操作中(処理の最中にボタンを押させない)

		// ボタンの状態（見えるか見えないか）
		private int nonSelectedState = 0;

		public float PopupWaitTime = 0.75f;

		// 表示リストの最大数
		public int MaxView = 15;

		// 全てのチェックボタンチェック状態
		private bool allReqCheckStatus = false;

		// チェックボタンの合計
		private int allReqCount = 0;
		/// <summary>
		/// allCheckCount is the number of ticked rows on the current page. The two select counts
		/// split that total by whether the request was sent by the user or received, and they
		/// decide whether a bulk action has anything to do.
		/// </summary>
		private int allCheckCount = 0;
		private int selectReqToUserCount = 0;
		private int selectReqFromUserCount = 0;

		// 送った申請キャンセルリクスト
		private RemoveFriendRequestList removeFriendRequestList;

		// 届いた申請許可リスト
		private AddFriendList addFriendRequestList;

		// 申請数
		private int beforeFriendCount;

		/// <summary>
		/// Caches the friend-count label and creates the empty removal and accept request objects
		/// that UpdateView and the bulk actions depend on.
		/// </summary>
		public void Awake()
		{
			// UI周り初期化
			initUpdateTargetRef();

            // リスト初期化
			initFriendRequestList();
		}

		public override void AfterInit()
        {
			// ユーザ情報
			user = Utility.Singleton<G>.Instance.User;  

			// The list controller is taken from UIInner here, replacing any value assigned in the
			// inspector.
			listViewController = UIInner.GetComponent<VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);

			//ページング
			MaxView = ConstantsStructure.Get().MAX_FRIEND_REQ_VIEW_COUNT;
			// A configured count of 0 or less falls back to 15 rows per page.
			if(MaxView < 1) {
				MaxView = 15;
			}

			// 個数制限サーバから
			var maxNum = FriendSetting();

			// The pager is hidden here; checkRequestCount shows it again only when the page has
			// requests.
			listPager = go_Pager.GetComponent<ListPager>();
			go_Pager.SetActive(false);

			// Paging and the saved scroll position are set up only when page 1 has requests. With
			// none, checkRequestCount later shows the empty-list popup instead.
			if(friendRequests.Count > 0) {
				listPager.Init(maxNum, friendRequests.Count);
				listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
				listPager.UpdateView();
				listPager.updateListViewHandler +=setPageItems;

				// showDetail saves the row position before leaving. It is restored only when the
				// page holds more than three rows.
				if( friendRequests.Count > 3 && Utility.Singleton<G>.Instance.Storage.Get( "FriendRequestListIndex") != null)
				{
					int position = (int)Utility.Singleton<G>.Instance.Storage.Get( "FriendRequestListIndex");

					// リストを強制表示
					listViewController.ForceMovePosition(position);
				}
				// The saved position is reset to 0 after use, so a later visit starts at the top
				// unless showDetail stores a new one.
				Utility.Singleton<G>.Instance.Storage.Set( "FriendRequestListIndex", 0);
			}

            // 個数制限
			if(maxNum > MaxView) {
				// リストを取得
				friendRequests = user.St.GetFriendRequests(listPager.page, MaxView);
			}

            // 表示更新
            UpdateView();

            // ボタンのEvent設定
            SetButtonEvents();

            // 遷移アニメーション開始
            this.sceneStartAnimation();

			// 申請件数０であったら
			StartCoroutine(checkRequestCount());
        }

		// 個数制限サーバから
		int FriendSetting() {
			// Loads page 1 into friendRequests and returns the total number of requests, which the
			// pager uses as its item count. nonSelectedState is a bit set: 1 means sent requests
			// exist and 16 means received ones exist, so 17 means both; allListRemoveButton
			// branches on this value.
			friendRequests = user.St.GetFriendRequests(1, MaxView);

			var unsetToGet = user.St.GetAllFriendRequests();

			// The remove button depends on whether any request exists at all, not only on this
			// page.
			if (unsetToGet.Count > 0) {
				goAllListRemoveButton.SetActive(true);
			} else {
				goAllListRemoveButton.SetActive(false);
			}

			nonSelectedState = 0;

			if( user.St.GetAllFriendRequestsFromUser().Count > 0)
			{
				nonSelectedState |= 1;	// 送った申請
			}
			if( user.St.GetAllFriendRequestsToUser().Count > 0)
			{
				nonSelectedState |= 16;	// 届いた申請
			}

			return unsetToGet.Count;
		}

		// リスト表示を再起動する
		void ReloadFriendListData() {

			// ボタンを消す
			goAllListRemoveButton.SetActive(false);
			// Runs after a bulk request finishes. It hides the bulk buttons, rebuilds page 1 and
			// refreshes the pager total. It then recreates the request objects so the ids from the
			// finished batch are not carried into the next one.
			goAllListAcceptButton.SetActive(false);
			goAllCheckButton.SetActive(false);

			// リストの初期化
			resetListViewStatus(1);

			// 個数制限サーバから
			var maxNum = FriendSetting();

			// 表示更新
			UpdateView();

			// 最大数を更新
			listPager.UpdateMaxNum(maxNum);

			// リスト表示を再起動する
			initFriendRequestList();

			// ページング 
			Utility.Singleton<G>.Instance.StartCoroutine(listPager.UpdatePage(1));
		}


		// 件数が0であったらポップアップ表示
		IEnumerator checkRequestCount() {

			// With no requests it waits PopupWaitTime seconds (0.75 by default) and then shows the
			// empty-list popup, whose OK button slides back to FriendIndex. Otherwise it makes the
			// pager visible again.
			if( friendRequests.Count <= 0)
			{
				yield return new WaitForSeconds(PopupWaitTime);
				NormalPopup.Instance.Show(FormatText.FRIEND_NO_REQUEST, "OK", ()=>
                        {
							playSlideAction("FriendIndex");
                        }, 150 );
			}
			else {
				go_Pager.SetActive(true);
			}
			yield return null;
		}

		// 友達トップへ戻る
		private void goBack()
		{
			StartCoroutine(ChangeScene("FriendIndex"));
		}

        /// <summary>
        /// 遷移アニメーションの制御
        /// </summary>
        private void sceneStartAnimation()
        {
            string prevSceneName    = SceneChangeManager.Instance.GetBeforeSceneName();	// 遷移前のシーンから

			// The slide-in animation plays only when the previous scene was FriendIndex; arriving
			// from any other scene shows the screen without it.
			if( prevSceneName == "FriendIndex") {
	            MoveFromLeft(this.goHeadline);   // 左から
	            MoveFromRight(this.goContents);  // 右から
			}
        }

        /// <summary>
		/// ボタンイベント登録
        /// </summary>
        private void SetButtonEvents()
        {
            // 戻るボタン
			SetButtonEvent(goBackButton,	"OnClick", this.gameObject, "onClickgoBackBtn", true);
        }

        /// <summary>
        /// フレーム毎の更新処理
        /// </summary>
        public override void OnUpdate()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void initUpdateTargetRef()
        {
            // 友達数
            this.friendCount	= this.UIRoot.transform.FindChild("Contents/FriendNumBox/value").GetComponent<UILabel>();
        }

        /// <summary>
        /// 友達関連リスト初期化
        /// </summary>
		private void initFriendRequestList()
		{
			// Each call replaces both request objects with empty collections.
			// setDeleteFriendRequestList uses Dictionary.Add, which would throw on an id already
			// in the dictionary, so clearing between batches matters.
			removeFriendRequestList				= new RemoveFriendRequestList();
			removeFriendRequestList.St.RequestList = new System.Collections.Generic.Dictionary<string,string>();

			addFriendRequestList			= new AddFriendList();
			addFriendRequestList.St.RequestUserIdList	= new List<string>();
		}

        /// <summary>
        /// 表示を更新する
        /// </summary>
        public void UpdateView()
        {
			// リクエスト設定
			SetFriendRequests();

            // Shows the friend total as current/max, for example 12/50.
            this.friendCount.text       = string.Format("{0}/{1}", user.St.FriendCount, user.St.MaxFriendCount);
        }

        /// <summary>
        /// ページング用
        /// </summary>
        public System.Collections.IEnumerator setPageItems(int update, int page, int perPage)
        {
            // Pager callback. A nonzero update rebuilds the rows for the requested page. The page
            // number is saved under the scene name either way, so AssignSavedPage in AfterInit can
            // return to it.
            if (update != 0)
            {
				// 表示更新
				this.resetListViewStatus(page);
				this.UpdateView();
            }

			// ページ番号を保存
			listPager.SavePage( SceneChangeManager.Instance.GetCurrentSceneName(), page );

			yield break;
        }

		// リストをリセットする
		private void resetListViewStatus(int page) {
			// GameObject.Destroy takes effect at the end of the frame, so the old rows remain
			// children of UIInner until then.
			allListObjRemove();
			listViewController.ClearGameObjects();

			// リストクリア
			friendRequests.Clear();

            // Puts the scroll panel back at its starting offset and clip size, so the new page
            // shows from the top.
            this.UIInner.transform.localPosition = new Vector3(0, 35, 0);
			this.UIInner.GetComponent<UIPanel>().clipRange = new Vector4(0,0,330,250);
            this.UIInner.GetComponent<UIDraggablePanel>().ResetPosition();

			//　リスト情報更新
			friendRequests = user.St.GetFriendRequests(page, MaxView);

			// The counts are zeroed because the rows are rebuilt. setAllCheckBtnTextByCheckCount
			// then switches the label back to check-all if it was showing uncheck-all.
			selectReqFromUserCount	= 0;
			selectReqToUserCount	= 0;
			allReqCount				= 0;
			allCheckCount			= 0;

			setAllCheckBtnTextByCheckCount();
		}




		/// <summary>
        /// 友達申請情報を取得して表示設定する
        /// </summary>
		public void SetFriendRequests()
		{
			// Received requests are added before sent ones, so received rows sit at the top. Each
			// addFriendRequest call raises allReqCount by one.
			if(friendRequests.Count > 0)
            {
				// 全てチェックボタンの有効化
                bool AllBtnActive = false;
				// Accept-all is enabled when any received request exists at all, even if none is
				// on this page.
				if( user.St.GetAllFriendRequestsToUser().Count > 0)
				{
					AllBtnActive = true;
				}
				
				// リストに入れ始める
                foreach(UserFriendStructure friendRequest in friendRequests)
                {
					if(friendRequest.IsFriendRequestToUser)
					{
						addFriendRequest(friendRequest);
					}
				}
                foreach(UserFriendStructure friendRequest in friendRequests)
                {
					if( !friendRequest.IsFriendRequestToUser)
					{
						addFriendRequest(friendRequest);
					}
				}
				
				// 全チェックボタンをパネルOFFを切れないから有効のみ
				goAllListAcceptButton.SetActive(AllBtnActive);

				// When the accept button is visible, the remove button moves to x = 100 to sit
				// beside it; otherwise it sits at x = 0.
				float btnPosX = 0;
				if( AllBtnActive)
				{
					btnPosX = DEFAULT_REMOVE_BTN_POS_X;
				}
				var loc = goAllListRemoveButton.transform.localPosition;
				goAllListRemoveButton.transform.localPosition = new Vector3( btnPosX, loc.y, loc.z);
				goAllCheckButton.SetActive(true);

			}
		}

        /// <summary>
        /// 友達申請情報の追加
        /// </summary>
		private void addFriendRequest(UserFriendStructure friendRequest)
		{
			// オブジェクトを作る
			GameObject obj  = base.GetInstantiate(FriendRequestPrefab);
			FriendSummaryObject summary = obj.GetComponent<FriendSummaryObject>();

			// AddListGameObject returns the row's index in the list. The row keeps it as Position,
			// which showDetail saves so the scroll can be restored later.
			int position = listViewController.AddListGameObject(obj);

			summary.SetPosition(position, listViewController);
			summary.Init(FriendSummaryObject.MakeType.Request);
			summary.setUserFriendStructure(friendRequest);
			summary.UpdateView();
			summary.SetBtnEvent("showDetail", this.gameObject);	// 詳細画面へ

			// チェックボタンにイベントを追加する
			GameObject CheckBoxObj  = summary.gameObject.transform.FindChild("Request/CheckBox").gameObject;
			var checkBoxComponent = CheckBoxObj.GetComponent<UICheckbox>();
			checkBoxComponent.eventReceiver = this.gameObject;
			SetButtonEvent(	CheckBoxObj,	"OnClick", this.gameObject, "onClickCheckbox", true);

			allReqCount++;
		}


		/// <summary>
		/// 全て選択
		/// </summary>
		public void SetRequestAllChecked() {

			// Counts restart from zero on every toggle. When checking, each row adds to
			// allCheckCount, so it ends equal to the number of rows; when unchecking, all three
			// counts stay at 0.
			allCheckCount			= 0;
			selectReqFromUserCount	= 0;
			selectReqToUserCount	= 0;

			// 現在の状態でボタンの文言と状態反転
			if( allReqCheckStatus)
			{
				allReqCheckStatus = false;
                this.goAllCheckButton.transform.FindChild("Label").GetComponent< UILabel>().text = "すべて\nチェックする";
			}
			else {
				allReqCheckStatus = true;
                this.goAllCheckButton.transform.FindChild("Label").GetComponent< UILabel>().text = "すべての\nチェックを外す";
			}

			for( int index = 0; index < this.UIInner.transform.childCount; index++)
			{
                GameObject go = this.UIInner.transform.GetChild(index).gameObject;

				// UserFriendstructure取得
				UserFriendStructure userFriendStructure = go.GetComponent<FriendSummaryObject>().GetFriendStructure();

				// チェック操作
				UICheckbox checkBox = go.transform.FindChild("Request/CheckBox").gameObject.GetComponent<UICheckbox>();
				checkBox.isChecked = allReqCheckStatus;

				// チェックがtrueならカウントしておく
				if( allReqCheckStatus)
				{
					allCheckCount++;
					// Any row not sent by the user is counted as a received request.
					if( userFriendStructure.IsFriendRequestFromUser) {
						selectReqFromUserCount++;
					}
					else {
						selectReqToUserCount++;
					}
				}
			}
		}

		/// <summary>
		/// チェックボックス
		/// </summary>
		public void onClickCheckbox(GameObject go)
		{
            // go is the clicked checkbox; its grandparent is the row that carries the request
            // data.
            var userFriendStructure     = go.transform.parent.parent.GetComponent<FriendSummaryObject>().GetFriendStructure();

			// チェック状態変更後
			bool isChangedChecked = go.GetComponent<UICheckbox>().isChecked;

			if( isChangedChecked)
			{
				// TRUEならカウントアップ
				allCheckCount++;
				if( userFriendStructure.IsFriendRequestFromUser) {
					selectReqFromUserCount++;
				}
				else {
					selectReqToUserCount++;
				}
			}
			else {
				// FALSEならカウントダウンして少なくとも0以下は行かないように
				if(allCheckCount>0)
				{
					// The sent or received count is lowered together with allCheckCount, so the
					// two split counts always add up to the total.
					allCheckCount--;
					if( userFriendStructure.IsFriendRequestFromUser) {
						selectReqFromUserCount--;
					}
					else {
						selectReqToUserCount--;
					}
				}
			}

			setAllCheckBtnTextByCheckCount();
		}

		/// <summary>
		/// 全てボタンの状態
		/// </summary>
		private void setAllCheckBtnTextByCheckCount() {
			// Switches to uncheck-all once every row is ticked, for example 5 of 5, and back to
			// check-all when one is unticked. The allReqCount != 0 test keeps an empty page from
			// counting as fully ticked.
			if( allCheckCount == allReqCount && allReqCount != 0)
			{
				allReqCheckStatus = true;
                this.goAllCheckButton.transform.FindChild("Label").GetComponent< UILabel>().text = "すべての\nチェックを外す";
			}
			else if( allReqCheckStatus) {
				allReqCheckStatus = false;
                this.goAllCheckButton.transform.FindChild("Label").GetComponent< UILabel>().text = "すべて\nチェックする";
			}
		}


		/// <summary>
        /// 友達詳細画面表示
        /// </summary>
        private void showDetail(GameObject go)
        {
			if(NowListAllSelect)
			{
				// 全ボタン操作中
				return;
			}

			GameObject summaryObj               = go.transform.parent.parent.gameObject;

			// SummaryObjectからstructure取得
            FriendSummaryObject summary         = summaryObj.GetComponent<FriendSummaryObject>();

			if(summary != null)
            {
                // FriendShow receives the request through ShowFriendKey. FriendRequestListIndex
                // holds the row position that AfterInit scrolls back to on return.
                Utility.Singleton<G>.Instance.Storage.Set( "ShowFriendKey", summary.GetFriendStructure() );
				Utility.Singleton<G>.Instance.Storage.Set( "FriendRequestListIndex", summary.Position);
                StartCoroutine( ChangeScene("FriendShow", "default"));
            }

        }

		/// <summary>
		/// 戻るボタン
		/// </summary>
		private void onClickgoBackBtn(GameObject go)
		{
			playSlideAction("FriendIndex");
		}

		// スライドアニメーション
		private void playSlideAction(string nextSceneName) {
			MoveToLeft(   this.goHeadline);
			// changeSceneCall is passed to MoveToRight by name, with the next scene name as its
			// argument.
			MoveToRight(  this.goContents, "changeSceneCall", nextSceneName);
		}

		// シーン変更の呼出
		private void changeSceneCall( string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName));
		}

		// 完了ボタンリクエスト=======================================
		private void allListRemoveButton()
		{
			// A value of 17 means both sent (1) and received (16) requests exist, so the player
			// chooses which group to cancel. Otherwise the one bit that is set picks the group,
			// and with neither bit set the flag is cleared again.
			NowListAllSelect = true;

			// 状態で表示チェック
			if( nonSelectedState == 17)
			{
				// どっちも表示
				NormalPopup.Instance.Confirm(FormatText.FRIEND_ALL_REMOVE_INFORMATION, "送った申請", 
					()=>
					{
						Utility.Singleton<G>.Instance.StartCoroutine(PopUpDelay(true));
					},
					"届いた申請",
					()=>
					{
						Utility.Singleton<G>.Instance.StartCoroutine(PopUpDelay(false));
					}, 150);

				return;
			}

			// 仕分け
			if( (nonSelectedState & 1) != 0)
			{
				// 送った申請
				allListRemoveSender();
			}
			else if( (nonSelectedState & 16) != 0)
			{
				// 届いた申請
				allListRemoveReceiver();
			}
			else {
				NowListAllSelect = false;
			}
		}

		private IEnumerator PopUpDelay(bool flag)
		{
			// The 0.15 s wait puts a gap between the choice popup closing and the next popup for
			// the chosen group opening.
			yield return new WaitForSeconds( 0.15f );

			if(flag) {
				allListRemoveSender();
			}
			else {
				allListRemoveReceiver();
			}
			yield return null;
		}

		// 送った全部キャンセル
		private void allListRemoveSender()
		{
			// 選択数に応じてメッセージ分岐
			if( selectReqFromUserCount == 0) {
				// 0件
				NowListAllSelect = false;
				NormalPopup.Instance.Show(FormatText.FRIEND_SEND_REQUEST_NOT_SELECT, "OK", null, 150);
			}
			else {
				// 送った申請を一括削除
				NormalPopup.Instance.Confirm(string.Format( FormatText.FRIEND_ALL_REMOVE_SEND_REQUEST, selectReqFromUserCount), "はい", ()=>
					{
						// The coroutine runs on the G singleton rather than on this scene object.
						Utility.Singleton<G>.Instance.StartCoroutine(RemoveFriendRequest(true));
					},
					"いいえ",()=>
					{
						NowListAllSelect = false;
					},
					 150);
			}
		}
		
		// 届いた申請全部キャンセル
		private void allListRemoveReceiver()
		{
			// 選択数に応じてメッセージ分岐
			if( selectReqToUserCount == 0) {

				// 0件
				NowListAllSelect = false;
				NormalPopup.Instance.Show(FormatText.FRIEND_REQ_REQUEST_NOT_SELECT, "OK", null, 150);
			}
			else {
				NormalPopup.Instance.Confirm(string.Format( FormatText.FRIEND_ALL_REMOVE_REQ_REQUEST, selectReqToUserCount), "はい", ()=>
					{
						Utility.Singleton<G>.Instance.StartCoroutine(RemoveFriendRequest(false));
					},
					"いいえ",()=>
					{	
						NowListAllSelect = false;
					},
					 150);
			}
		}

		// ===============================================
		private IEnumerator RemoveFriendRequest(bool sendType)
		{
			// Only rows that are both ticked and of the chosen direction are collected. Sent
			// requests are tagged from_user and received ones to_user.
			if(sendType)
			{
				// 送った申請だけ
				for( int index = 0; index < this.UIInner.transform.childCount; index++)
				{
					GameObject go_req = this.UIInner.transform.GetChild(index).gameObject;

					// UserFriendstructure取得
					UserFriendStructure userFriendStructure = go_req.GetComponent<FriendSummaryObject>().GetFriendStructure();
					
					// UIチェックボタン
					UICheckbox checkBox = go_req.transform.FindChild("Request/CheckBox").gameObject.GetComponent<UICheckbox>();
						
					// チェック判定
					if( !checkBox.isChecked || !userFriendStructure.IsFriendRequestFromUser)
					{
						continue;
					}

					// チェックしている申請はリストに追加
					setDeleteFriendRequestList( userFriendStructure.Id, "from_user");
				}
			}
			else {
				// 届いた申請だけ
				for( int index = 0; index < this.UIInner.transform.childCount; index++)
				{
					GameObject go_req = this.UIInner.transform.GetChild(index).gameObject;

					// UserFriendstructure取得
					var userFriendStructure = go_req.GetComponent<FriendSummaryObject>().GetFriendStructure();
					
					// UIチェックボタン
					UICheckbox checkBox = go_req.transform.FindChild("Request/CheckBox").gameObject.GetComponent<UICheckbox>();
						
					// チェック判定
					if( !checkBox.isChecked || !userFriendStructure.IsFriendRequestToUser)
					{
						continue;
					}

					// チェックしている申請はリストに追加
					setDeleteFriendRequestList( userFriendStructure.Id, "to_user");
				}

			}

			// 実行処理
			processDeleteFriendRequestList();
			yield return null;
		}


		// 届いた申請許可＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
		private void allListAcceptButton()
		{
			// 選択数に応じてメッセージ分岐
			if( selectReqToUserCount == 0) {

				// 0件
				NormalPopup.Instance.Show(FormatText.FRIEND_REQUEST_NOT_SELECT, "OK", null, 150);
				return;
			}

			// Unlike the remove flow, the zero-selection case returns before the flag is set, so
			// tapping a row for details stays allowed.
			NowListAllSelect = true;

			// 届いた友達申請をすべて承認
			NormalPopup.Instance.Confirm(string.Format( FormatText.FRIEND_ALL_ACCEPT_REQUEST, selectReqToUserCount), "はい", ()=>
				{
					Utility.Singleton<G>.Instance.StartCoroutine(AllListAccept());
				},
				"いいえ",()=>
				{
					NowListAllSelect = false;
				},
				 150);
		}

		// 受領査定リストを精査する
		private IEnumerator AllListAccept()
		{
			// MAXいっぱいに絞っているので「全て」といいつつ相手から来た分だけ
			for( int index = 0; index < this.UIInner.transform.childCount; index++)
			{
				GameObject go_req = this.UIInner.transform.GetChild(index).gameObject;

				// UserFriendstructure取得
				UserFriendStructure userFriendStructure = go_req.GetComponent<FriendSummaryObject>().GetFriendStructure();
					
				// UIチェックボタン
				UICheckbox checkBox = go_req.transform.FindChild("Request/CheckBox").gameObject.GetComponent<UICheckbox>();
					
				// チェック判定
				if( !checkBox.isChecked)
				{
					continue;
				}

				// Ticked rows for requests the user sent are skipped; only received requests are
				// accepted.
				if( userFriendStructure.IsFriendRequestToUser)
				{
					// チェックしている申請の場合は処理
					setAddFriendRequestList( userFriendStructure.Id );
				}
			}

			// 処理
			processAddFriendRequestList();
			yield return null;
		}



		private void allListObjRemove() {
			// 最初から割り当てたラベルも削除する
			for( int index = 0; index < this.UIInner.transform.childCount; index++)
			{
				GameObject.Destroy(this.UIInner.transform.GetChild(index).gameObject);
			}
		}


		// リクエスト
		// 削除用
		private void setDeleteFriendRequestList( string id, string type)
		{
			removeFriendRequestList.St.RequestList.Add( id, type );
		}

		// 削除
		private void processDeleteFriendRequestList()
		{
			// Does nothing when no ids were collected. When the reply arrives, a successful result
			// refreshes the footer's request badge. Whatever the result, the list is reloaded, the
			// empty check runs again, and the bulk flag is cleared.
			if( removeFriendRequestList.St.RequestList.Count <= 0)
			{
				return;
			}

			// 処理実行
			Utility.Singleton<G>.Instance.StartCoroutine( removeFriendRequestList.Process( (result)=>
            {
				// フッターの申請件数を再計算
				if( result)
				{
					GameObject target = GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").gameObject;
				   	target.GetComponent<FooterController>().drawFriendReqCount();
				}

				// リスト表示をリロードする
				ReloadFriendListData();

				// 申請件数０であったら
				Utility.Singleton<G>.Instance.StartCoroutine(checkRequestCount());

				// 全ボタン操作終了
				NowListAllSelect = false;
            }));		
		}


		// リクエスト
		// 承諾用
		private void setAddFriendRequestList( string id)
		{
			addFriendRequestList.St.RequestUserIdList.Add(id);
		}

		// 承諾
		private void processAddFriendRequestList()
		{
			if( addFriendRequestList.St.RequestUserIdList.Count <= 0)
			{
				return;
			}

			// The friend count before accepting is kept so the result popup can say how many were
			// added. For example, 10 before and 13 after reports 3.
			beforeFriendCount = user.St.FriendCount;

			// 処理実行
			Utility.Singleton<G>.Instance.StartCoroutine( addFriendRequestList.Process( (result)=>
            {
				// フッターの申請件数を再計算
				if( result)
				{
					GameObject target = GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").gameObject;
				   	target.GetComponent<FooterController>().drawFriendReqCount();
				}

				// メッセージ表示
				friendAddResultView(addFriendRequestList.St.CanAddFriendStatusList);

				// リスト表示をリロードする
				ReloadFriendListData();

				// 申請件数０であったら
				Utility.Singleton<G>.Instance.StartCoroutine(checkRequestCount());

				// 全ボタン操作終了
				NowListAllSelect = false;
            }));		
		}

		// 承認の結果
		private void friendAddResultView( List<string> canAddFriendStatusList )
		{
			// A single status maps to its own message; an unrecognised code leaves the text empty
			// and no popup appears. Two or more statuses use one general message. No statuses
			// means no popup.
			string text = string.Empty;

			// 承認操作結果が上限以下の場合はメッセージ出さない
			if( canAddFriendStatusList != null && canAddFriendStatusList.Count > 0)
			{
				// 上限以上の場合
				if( canAddFriendStatusList.Count == 1)
				{
					// １件の上限エラー
					switch(canAddFriendStatusList[0]) {

					case "not_request" :
						text = FormatText.FRIEND_ADD_REQUEST_STATUS_NOT_REQ;
						break;

					case "user_max" :
						text = FormatText.FRIEND_ADD_REQUEST_STATUS_USER_MAX;
						break;

					case "friend_max" :
						text = FormatText.FRIEND_ADD_REQUEST_STATUS_FRIEND_MAX;
						break;
					}

				}else if(canAddFriendStatusList.Count > 1)
				{
					// ２件以上の上限エラー
					text = FormatText.FRIEND_ADD_REQUEST_STATUS;
				}
			}

			if(!string.IsNullOrEmpty(text))
			{
				// 先頭に処理できたメッセージ
				if(beforeFriendCount < Utility.Singleton<G>.Instance.User.St.FriendCount)
				{
					// A count line is put in front only when the friend total actually grew, for
					// example "3 added" followed by the limit message.
					text = string.Format( FormatText.FRIEND_ADD_REQUEST_RESULT,  Utility.Singleton<G>.Instance.User.St.FriendCount - beforeFriendCount) +  "\n" + text;
				}

				NormalPopup.Instance.Show(text, "OK", null, 150);
			}
		}		
    }

}
