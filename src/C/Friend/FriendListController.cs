/*
 * Shows the user's friends as a paged list of 15 rows per page. AfterInit loads the friends, sets
 * up the ListPager, restores the saved page, and registers setPageItems to run whenever the page
 * changes. The current page is kept both in the pager and under the storage key "FriendListIndex",
 * so the list reopens on the same page. Tapping a row stores that friend under "ShowFriendKey" and
 * opens FriendShow, while the back button slides out to FriendIndex. With no friends, a popup
 * appears after a delay and sends the user back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using C.Object;
using UIScripts.CommonParts;

namespace C.Friend
{
	public class FriendListController : drataLorSceneBehaviour {
	
		public GameObject UIInner;
		public GameObject UIRoot;
		public GameObject goHeadline;
		public GameObject goContents;
		public GameObject goBackButton;
		public GameObject go_BoxColider;
		public GameObject go_Pager;

		UILabel friendCount;
		
		public GameObject FriendPrefab;	// フレンドの概略表示プレハブ
		private Models.User user;
		private List<Models.UserFriendStructure> friends;

	    /// <summary>
	    /// Set whenever the user leaves the screen; checkFriendCount reads it so the empty-list
	    /// popup does not appear after navigation has started.
	    /// </summary>
	    private bool movePageFlag;

	    public VirticalListViewController listViewController;
		public ListPager listPager;

		/// <summary>
		/// Page p starts at friend index 15 * (p - 1), so page 2 begins at index 15.
		/// </summary>
		private int MaxView = 15;	// 一覧に表示する上限
		public float PopupWaitTime = 0.75f; // ポップアップ出るまでの時間
		
		public void Awake()
		{
			// Caches the friend count label so UpdateView can write to it later.
			initUpdateTargetRef();
		}
		
		// Use this for initialization
		public override void AfterInit ()
		{
			listViewController = UIInner.GetComponent<VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);

			user = Utility.Singleton<Utility.G>.Instance.User;
			friends = user.St.GetAllFriends();

			// ページ遷移
			int targetPage = 1;
			listPager = go_Pager.GetComponent<ListPager>();
			// With no friends the pager is never initialised or given the handler, and targetPage
			// stays 1.
			if(friends.Count > 0)
			{
            	// ページャーに全表示数をセット			
            	listPager.Init(friends.Count, MaxView);
				// 保存されていたページを割り当てる
	            listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
				// 最新の画面情報に更新
		        listPager.UpdateView();
	        	listPager.updateListViewHandler += setPageItems;
				// A stored page is restored only when there is more than one page, for example 16
				// friends giving 2 pages; otherwise the stored page is reset to 1.
				if(friends.Count > MaxView && Utility.Singleton<Utility.G>.Instance.Storage.Get("FriendListIndex") != null)
				{
					targetPage = (int)Utility.Singleton<Utility.G>.Instance.Storage.Get("FriendListIndex");
					listViewController.ForceMovePosition(targetPage);
				}
				else
				{
					Utility.Singleton<Utility.G>.Instance.Storage.Set("FriendListIndex" , 1);
				}				
			}
			movePageFlag = false;

			// Draws the restored page, or page 1 when none was restored.
			UpdateView(targetPage);
			SetButtonEvents();
			sceneStartAnimation();
			StartCoroutine(checkFriendCount());
		}
		
		private IEnumerator checkFriendCount()
		{
			// For an empty list, waits PopupWaitTime seconds, then shows FRIEND_ZERO, whose OK
			// button returns to the menu.
			if(friends.Count <= 0)
			{
				yield return new WaitForSeconds(PopupWaitTime);
			
				if(!movePageFlag)
				{
					PopupArea.Instance.Show(FormatText.FRIEND_ZERO, "OK", () => {
						onClickgoBackBtn();
					});
				}
			}
			yield return null;
		}
		
		private void sceneStartAnimation()
		{
			string beforeScenePath = SceneChangeManager.Instance.GetBeforeSceneName();
			// The slide-in is skipped when arriving from BaseScene, from FriendList itself, or
			// back from FriendShow.
			if(beforeScenePath != "BaseScene"
				&& beforeScenePath != "FriendList"
				&& beforeScenePath != "FriendShow")
			{
				MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0,0.4f);
	        	MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0,0.4f);
			}
		}
		
		void SetButtonEvents()
		{
			SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", true);
		}
		
		public override void OnUpdate()
		{
		}
		
		void initUpdateTargetRef()
		{
			friendCount = UIRoot.transform.FindChild("Contents/FriendNumBox/Value").GetComponent<UILabel>();
		}
		
		public void UpdateView(int page)
		{
			SetFriends(page);
			friendCount.text = string.Format("{0}/{1}", user.St.FriendCount, user.St.MaxFriendCount);
		}
	
		void MakeFriendListBox()
		{
			// すべての子要素を削除
			for (int i = 0; i < UIInner.transform.childCount; i++)
			{
				Destroy(UIInner.transform.GetChild(i).gameObject);
			}
	
			// メニューを追加
			for (int i = 0 ;i < MaxView; i ++)
			{
				// Builds MaxView rows without assigning any friend data to them.
				GameObject friend = GetInstantiate(FriendPrefab);
				Object.FriendSummaryObject fso = friend.GetComponent<Object.FriendSummaryObject>();
				int idx = listViewController.AddListGameObject(friend);
				fso.SetPosition(idx, listViewController);
				fso.Init(Object.FriendSummaryObject.MakeType.Friend);
				fso.SetBtnEvent("showDetail", this.gameObject);
			}
		}
	
		public void SetFriends(int page)
		{
			// Clears both the controller's list and the child objects so that rows from the
			// previous page do not remain.
			listViewController.ClearGameObjects();
			// すべての子要素を削除
			for (int i = 0; i < UIInner.transform.childCount; i++)
			{
				Destroy(UIInner.transform.GetChild(i).gameObject);
			}

			// Resets the panel offset, clip area and drag position so that each page starts from
			// the same scroll state.
			UIInner.transform.localPosition = new Vector3(0f,16f,0f);
			UIInner.GetComponent<UIPanel>().clipRange =  new Vector4(0f, 0f, 330, 310);
			UIInner.GetComponent<UIDraggablePanel>().ResetPosition();
			// 表示対象のページのリスト作成
			int friendIdx = MaxView * (page-1);
			
			for (int i = 0 ;i < MaxView; i ++)
			{
				// With 20 friends on page 2, friendIdx is 15, so i = 0 to 4 fill indices 15 to 19,
				// and i = 5 reaches 20 and stops the loop.
				if(friendIdx+i < friends.Count)
				{
					Models.UserFriendStructure ufr = friends[friendIdx+i];
					
					GameObject friend = GetInstantiate(FriendPrefab);
					
					Object.FriendSummaryObject fso = friend.GetComponent<Object.FriendSummaryObject>();
					int idx = listViewController.AddListGameObject(friend);
					fso.SetPosition(idx,  listViewController);
					
					fso.Init(Object.FriendSummaryObject.MakeType.Friend);
					fso.setUserFriendStructure(ufr);
					fso.UpdateView();
					fso.SetBtnEvent("showDetail", this.gameObject);
				}
				else
				{
					break;
				}
			}
		}
	
		// フレンドの詳細画面へ
		void showDetail(GameObject go)
		{
	        movePageFlag = true;
			Object.FriendSummaryObject targetFso = go.GetComponent<Object.FriendSummaryObject>();
			// FriendShow receives the chosen friend through this storage key.
			Utility.Singleton<Utility.G>.Instance.Storage.Set("ShowFriendKey", targetFso.GetFriendStructure());
			StartCoroutine(ChangeScene("FriendShow", "default"));
		}
		
	    // フレンドメニュー画面 へ戻る                   
		void onClickgoBackBtn()
		{
	        movePageFlag = true;
			MoveToLeft(goHeadline, string.Empty, string.Empty, -330, 0, 0,0.4f);
			// The lower-case name "changeSceneCall" must match this class's own method.
			MoveToRight(goContents, "changeSceneCall", "FriendIndex", 330, 0, 0,0.4f);
		}
		
		void changeSceneCall(string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName, string.Empty));
		}
		
		public IEnumerator setPageItems (int update, int page, int perPage)
		{
			// An update value of zero only saves the page, without rebuilding the rows.
			if(update != 0)
			{
				UpdateView(page);
			}
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName() , page);
			// This stored page is what AfterInit reads back on the next visit.
			Utility.Singleton<Utility.G>.Instance.Storage.Set("FriendListIndex" , page);
			yield break;
		}
	}
}
