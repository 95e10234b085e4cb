/*
 * Shows the send-gift screen: a looping pager picks one gift at a time, and below it is a list of
 * friends who can receive that gift, each with a send button. The screen also has a send-to-all
 * button and a want-filter checkbox. AfterInit builds the pager with one gift per page and hooks
 * setSelectedGift as its page handler. Each page change fills the single gift card, stores the
 * gift in updateGift.SelectedSendGift and refreshes the friend list. updateSendTargetFriends
 * rebuilds that list one run at a time, reusing rows kept in reserveObjects by friend Id. Sends go
 * through updateGift.ProcessOnApp("sendGift") followed by a refresh.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using C.Friend.Object;
using C.Object;
using Models;
using Utility;
using Utility.Server;
using UIScripts.CommonParts;


namespace C.Friend
{
    public class FriendGiftGiveController : FriendGiftBase
    {
        public GameObject UIInner;
        public GameObject UIRoot;
        public GameObject GoReceiveBtn;
        public GameObject UIGrid;
        public GameObject FlickMenuGo;
        public GameObject go_BoxColider;
        public GameObject go_Pager;
        
        public GameObject goHeadline;
        public GameObject goContents;
        public GameObject goBackButton;
        
        /// <summary>
        /// The friend row whose send button was tapped last; confirmationSend sets it just before
        /// sendGift reads it.
        /// </summary>
        private GameObject sendFriendObj;
        
        public GameObject SubTutorialObj;
        
        public GameObject Overlay;

        public GameObject SendGiftFriendPrefab;
        public GameObject ScrollableGiftPrefab;

        private User user;
        public TableListViewController listViewController;
        public TableListViewController giftListViewController;
        
        public ListPager listPager;
        public FlickListManager flickListManager;

        /// <summary>
        /// The scene shown before this one, read at start; it decides whether the slide-in plays
        /// and where goReceiveGift returns.
        /// </summary>
        private string beforeSceneName;
        
        /// <summary>
        /// Blocks a second send-to-all while one is being processed.
        /// </summary>
        private bool isTapSendAll = false;
        
        /// <summary>
        /// Friend row objects keyed by friend Id and kept across refreshes. Rows for excluded
        /// friends are deactivated rather than removed, so they can be shown again later.
        /// </summary>
        private Dictionary<string, GameObject> reserveObjects;
        /// <summary>
        /// Acts as a lock: it is set while updateSendTargetFriends builds rows and is checked by
        /// the send handlers and by any waiting rebuild.
        /// </summary>
        private bool onLoadSendTargetFriends = false;

        public void Awake()
        {
            reserveObjects = new Dictionary<string, GameObject>();
            initUpdateTargetRef();
        }

        public override void AfterInit()
        {
            sceneStartAnimation();
            
            listViewController = UIInner.GetComponent<TableListViewController>();

            user = G.Instance.User;

            
            if (updateGift == null)
            {
                updateGift = new UpdateGift();
                updateGift.Init();
            }
            
            // The want filter starts off each time this screen opens, so the checkbox starts
            // unchecked.
            updateGift.FilterWantGift = false;
            
            // Index of the gift already held in updateGift, or 0 when none is held or it is not in
            // GiftStructure.All(); with none held, the first gift is selected.
            int selectedIndex = GetSelectedGiftIndex(updateGift.SelectedSendGift);
            if(updateGift.SelectedSendGift == null)
            {
            	updateGift.SelectedSendGift = GiftStructure.All()[selectedIndex];
            }
            
            giftListViewController = UIGrid.GetComponent<TableListViewController>();
            // The gift grid shows one card sized 330 by 85.
            giftListViewController.ObjectHeight = 85f;
            giftListViewController.ObjectWidth = 330f;
            giftListViewController.BreakCount = 100;
            
            List<GiftStructure> gifts = GiftStructure.All();
            
            int giftListCount = gifts.Count;
            // One gift per page, so page n shows gift n - 1 of GiftStructure.All(); pages count
            // from 1, hence selectedIndex + 1.
            int perPage = 1;
            
            listPager = go_Pager.GetComponent<ListPager>();
            listPager.Init(giftListCount, perPage);
            
            listPager.page = selectedIndex+1;
            
            // Looping paging; the arrow handlers also wrap between the first and last page
            // themselves.
            listPager.isLoop = true;
            listPager.UpdateView();
            
            // The pager calls setSelectedGift on page changes, passing the page number.
            listPager.updateListViewHandler += setSelectedGift;
            
            flickListManager = this.gameObject.AddComponent<FlickListManager>();
            flickListManager.Init(listPager);
            flickListManager.SetFlickEventTrigger(go_BoxColider);
            
            StartCoroutine(InitSelectedGiftView());
            
            go_Pager.SetActive(true);
            
            // A first visit with friends shows the sub-tutorial instead of the new-gift popup;
            // otherwise the popup check runs.
            bool newItemPopUpOpenFlag = true;
            
        	if(SubTutorialObj != null 
            	&& ! user.St.CompletedSubtutorialKeys.Contains("friend_gift_give")
            	&& user.St.FriendCount > 0)
            {
            	SubTutorialObj.SetActive(true);
            	
            	newItemPopUpOpenFlag = false;
            }
            
            if(newItemPopUpOpenFlag)
            {
            	newItemPopUp();
            }
        }

        #region シーン開始・遷移終了時
        void sceneStartAnimation()
        {
            beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            
            // The slide-in plays only when arriving from one of these three scenes; from any other
            // scene the panels are not animated here.
            if (beforeSceneName == "FriendGiftSelect" || beforeSceneName == "FriendGift" || beforeSceneName == "FriendShow") 
            {
                MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
                MoveFromRight(goContents, "viewPanel", string.Empty, 0, 0, 0f, 0.4f);
            }
        }
        #endregion

        #region 更新ターゲットの初期化
        void initUpdateTargetRef()
        {
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
            SetButtonEvent(GoReceiveBtn, "OnClick", gameObject, "goReceiveGift", true);
        }
        #endregion

        #region 表示の更新
        public void UpdateView()
        {
            StartCoroutine(updateSendTargetFriends());
        }

        /// <summary>
        /// Linear search by Id. Returns the position in GiftStructure.All(), or 0 for a null or
        /// unmatched gift, so an unknown gift falls back to the first page.
        /// </summary>
        public int GetSelectedGiftIndex(GiftStructure targetGift)
        {
            if(targetGift != null)
            {
            	List<GiftStructure> giftList = GiftStructure.All();
	            
	            int index = 0;
	            foreach(GiftStructure gift in giftList)
	            {
	                if(gift.Id == targetGift.Id)
	                {
	                    return index;
	                }
	                
	                index++;
	            }
            }
            
            return 0;
        }


        /// <summary>
        /// Creates the only card in the gift grid, wires its send-all button and want-filter
        /// checkbox, and keeps it hidden until setSelectedGift fills it. After one frame the pager
        /// is asked to load its current page, which triggers that fill. The arrow buttons are wired
        /// and drawn afterwards.
        /// </summary>
        public IEnumerator InitSelectedGiftView()
        {
            GameObject go = GetInstantiate(ScrollableGiftPrefab);
            
            ScrollableGiftObject giftObject = go.GetComponent<ScrollableGiftObject>();
            
            giftListViewController.AddListGameObject(go);
            
            SetButtonEvent(giftObject.SendManyBtn,
                              "OnClick",
                              this.gameObject,
                              "confirmationSendAll", true);
            
            UICheckbox checkbox = giftObject.CheckBox.GetComponent<UICheckbox>();
            // The checkbox calls toggleFilterWantGift on this object with its new state.
            checkbox.eventReceiver = gameObject;
            checkbox.functionName = "toggleFilterWantGift";
            checkbox.isChecked = updateGift.FilterWantGift;
            
            go.SetActive(false);
            
            yield return null;
            
            StartCoroutine(listPager.UpdatePage(listPager.page));
            
            
            this.SetupArrowButtonEvent();
            this.drawArrow();
            
            yield break;
        }


        /// <summary>
        /// 左右ボタン用のイベントセット
        /// </summary>
        public void SetupArrowButtonEvent()
        {
            GameObject leftButtonObj = go_Pager.transform.FindChild("BtnLeft").gameObject;
            GameObject rightButtonObj = go_Pager.transform.FindChild("BtnRight").gameObject;
            
            this.SetButtonEvent(leftButtonObj, "OnClick", this.gameObject, "leftArrowButton", false);
            this.SetButtonEvent(rightButtonObj, "OnClick", this.gameObject, "rightArrowButton", false);

        }

        public void leftArrowButton()
        {
            // Going back from page 1 wraps to maxPage; otherwise it moves one page back. With 5
            // gifts, left from page 1 goes to page 5.
            if(!listPager.HaveBackPage) { return; }
            if(listPager.page <= 1)
            {
                StartCoroutine(listPager.UpdatePage(listPager.maxPage));
            }else{
                StartCoroutine(listPager.UpdatePage(listPager.page-1));
            }
        }

        public void rightArrowButton()
        {
            // Going forward from maxPage wraps to page 1; with 5 gifts, right from page 5 goes to
            // page 1.
            if(!listPager.HaveNextPage) { return; }
            if(listPager.page == listPager.maxPage)
            {
                StartCoroutine(listPager.UpdatePage(1));
            }else{
                StartCoroutine(listPager.UpdatePage(listPager.page+1));
            }
        }
        
        /// <summary>
        /// Shows each arrow's mesh only while the pager reports a page in that direction.
        /// </summary>
        private void drawArrow()
        {
            if(listPager.HaveBackPage)
            {
                go_Pager.transform.FindChild("BtnLeft").transform.GetComponent<MeshRenderer>().enabled = true;
            }
            else
            {
                go_Pager.transform.FindChild("BtnLeft").transform.GetComponent<MeshRenderer>().enabled = false;
            }
            if(listPager.HaveNextPage)
            {
                go_Pager.transform.FindChild("BtnRight").transform.GetComponent<MeshRenderer>().enabled = true;
            }
            else
            {
                go_Pager.transform.FindChild("BtnRight").transform.GetComponent<MeshRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Called by the pager on a page change, and the gift comes from page - 1 because pages
        /// start at 1. A nonzero update animates the card out and back in and is passed through to
        /// the flick tweens. With update 0 the card is swapped without a tween. The gift is stored
        /// before the in-tween, and UpdateView runs last because the friend list's want filter
        /// depends on the selected gift.
        /// </summary>
        public IEnumerator setSelectedGift(int update, int page, int perPage)
        {
            List<GiftStructure> gifts = GiftStructure.All();
            GiftStructure gift = gifts[page-1];
            
            if(update != 0)
            {
                yield return StartCoroutine(flickListManager.FlickOutTween(UIGrid, update));
            }
            
            GameObject go = giftListViewController.GetGameObjectByIndex(0);
            
            ScrollableGiftObject giftObject = go.GetComponent<ScrollableGiftObject>();
            
            giftObject.Init(gift);
            giftObject.UpdateView();
            
            go.SetActive(true);
            
            giftObject.UpdateImage();
            
            updateGift.SelectedSendGift = gift;
            
            if(update != 0)
            {
                yield return StartCoroutine(flickListManager.FlickInTween(UIGrid, update));
            }

            this.drawArrow();
            
            UpdateView();

            yield break;
        }
        private IEnumerator updateSendTargetFriends()
        {
        	// Waits for any running rebuild and for pending asset-bundle requests. Nothing yields
        	// between this check and setting the flag, so only one rebuild passes at a time.
        	while(onLoadSendTargetFriends || G.Instance.AbRequestCount > 0)
        	{
        		yield return null;
        	}
        	onLoadSendTargetFriends = true;
        	
            Overlay.SetActive(true);
			// Resets the list panel's position and its clip range y before rows are placed.
			UIInner.transform.localPosition = new Vector3(0,10,10);
			UIPanel panel = UIInner.GetComponent<UIPanel>();
			if(panel)
			{
				Vector4 clipRange = panel.clipRange;
				clipRange.y = -63.5f;
				panel.clipRange = clipRange;
			}
            
            List<UserFriendStructure> excludableFriends = null;
            // friends receives the current send targets and excludableFriends receives everyone
            // filtered out.
            List<UserFriendStructure> friends = GetSendTargetFriends(out excludableFriends);
            
			// Reuses rows for targets that already have one and hides rows of excluded friends;
			// afterwards friends holds only targets that still need a new row.
			ReplaceFriendObject(friends,excludableFriends);
			
			for(int i = 0; i < friends.Count; i++)
			{
				UserFriendStructure friend = friends[i];
				
				GameObject go = GetInstantiate(SendGiftFriendPrefab);
				// ReplaceFriendObject removed the friends whose rows it reused, so these Ids are
				// new here; Dictionary.Add would throw on a repeated key.
				reserveObjects.Add(friend.Id, go);
				go.transform.parent = UIInner.transform;
				listViewController.AddListGameObject(go);
				
				FriendSummaryObject fo = go.GetComponent<FriendSummaryObject>();
				fo.Init(FriendSummaryObject.MakeType.SendGift);
				fo.setUserFriendStructure(friend);
				fo.UpdateView();
				
				fo.SetBtnEvent("confirmationSend", gameObject);
				
				// Each new row finishes loading before the next is created, so rows appear one at
				// a time behind the overlay.
				while(!fo.IsEndLoad)
				{
					yield return null;
				}
			}

            Overlay.SetActive(false);
            onLoadSendTargetFriends = false;
        }
        
        /// <summary>
        /// The list returned by GetGameObjects is emptied first, then rows of current targets are
        /// added back in friends order. Rows of excluded friends are deactivated, not destroyed.
        /// </summary>
        private void ReplaceFriendObject(List<UserFriendStructure> friends, List<UserFriendStructure> excludableFriends)
        {
            List<GameObject> gameObjects = listViewController.GetGameObjects();
            gameObjects.Clear();
			List<int> reserveIndexList = new List<int>();
			
			for(int i = 0; i < friends.Count; i++)
			{
				UserFriendStructure candidateFriend = friends[i];
				
				if(candidateFriend == null) { continue; }
				if(! reserveObjects.ContainsKey(candidateFriend.Id)) { continue; }
				
				GameObject go = reserveObjects[candidateFriend.Id];
				FriendSummaryObject fo = go.GetComponent<FriendSummaryObject>();
				if(fo == null) { return; }
				
                UserFriendStructure tempManeUser = fo.GetFriendStructure();
                if (tempManeUser == null) { return; }
                    
				if(!go.activeSelf)
				{
					go.SetActive(true);
				}
				listViewController.AddListGameObject(go);
				reserveIndexList.Add(i);
			}
			
			foreach(UserFriendStructure reserveEndUser in excludableFriends)
			{
                if (! reserveObjects.ContainsKey(reserveEndUser.Id)) { continue; }
                
                GameObject reserveEndObject = reserveObjects[reserveEndUser.Id];
                
                if(reserveEndObject.activeSelf)
                {
                    reserveEndObject.SetActive(false);
                }
			}
            
			// Reused friends are removed from the end backwards so earlier removals do not shift
			// later indexes: with reserveIndexList [1, 3], index 3 goes first, then index 1.
			for(int i = reserveIndexList.Count - 1; i >= 0 ; i--)
			{
				friends.RemoveAt(reserveIndexList[i]);
			}
        }
        
        /// <summary>
        /// Applies the same filters as GetSendTargetFriends without collecting the excluded
        /// friends; the send-to-all path uses it.
        /// </summary>
        private List<UserFriendStructure> getSendTargetFriends()
        {
            List<UserFriendStructure> targetFriends = new List<UserFriendStructure>();
            
            foreach (UserFriendStructure mainUser in user.St.GetAllFriends())
            {

                // Friends for whom IsSendGiftTarget is true are skipped, as are friends who cannot
                // receive gifts.
                if (updateGift.IsSendGiftTarget(mainUser.Id))
                {
                    continue;
                }
                
                if (! mainUser.CanReceiveGift) 
                { 
                    continue; 
                }
                
                // With the filter on and a gift selected, only friends whose want keys contain
                // that gift's Id remain.
                if (updateGift.FilterWantGift
                    && updateGift.SelectedSendGift != null
                   && ! mainUser.WantGiftKeys.Contains(updateGift.SelectedSendGift.Id))
                {
                    continue;
                }
                
                targetFriends.Add(mainUser);
            }
            
            return targetFriends;
        }
        
        /// <summary>
        /// Applies the same three filters in the same order, but each dropped friend goes into
        /// excludableFriend so its row can be hidden; every friend lands in exactly one of the two
        /// lists.
        /// </summary>
        private List<UserFriendStructure> GetSendTargetFriends(out List<UserFriendStructure> excludableFriend)
        {
            excludableFriend = new List<UserFriendStructure>();
            
            List<UserFriendStructure> targetFriends = new List<UserFriendStructure>();
            
            foreach (UserFriendStructure mainUser in user.St.GetAllFriends())
            {

                if (updateGift.IsSendGiftTarget(mainUser.Id))
                {
                    excludableFriend.Add(mainUser);
                    continue;
                }
                
                if (! mainUser.CanReceiveGift) 
                { 
                    excludableFriend.Add(mainUser);
                    continue; 
                }
                
                if (updateGift.FilterWantGift
                    && updateGift.SelectedSendGift != null
                   && ! mainUser.WantGiftKeys.Contains(updateGift.SelectedSendGift.Id))
                {
                    excludableFriend.Add(mainUser);
                    continue;
                }
                
                targetFriends.Add(mainUser);
            }
            
            return targetFriends;
        }
        #endregion

        #region UIイベント
        // 受け取りページ表示
        void goReceiveGift(GameObject go)
        {
        	// Returns to the friend's profile when the user came from there, and to the gift inbox
        	// otherwise.
        	if(beforeSceneName != null && beforeSceneName == "FriendShow")
        	{
        		playSlideAction(beforeSceneName);
        	}
        	else
        	{
            	playSlideAction("FriendGift");
            }
        }
        
        /// <summary>
        /// Checkbox callback: stores the filter state and rebuilds the friend list.
        /// </summary>
        void toggleFilterWantGift(bool flg)
        {
        	updateGift.FilterWantGift = flg;
        	UpdateView();
        }
        
        void confirmationSend(GameObject go)
        {
            // Ignored while the list is rebuilding or assets are loading.
            if(onLoadSendTargetFriends || G.Instance.AbRequestCount > 0)
        	{
        		return;
        	}
        	
            // The tapped object is the send button, and its grandparent is the friend row carrying
            // the FriendSummaryObject.
            sendFriendObj = go.transform.parent.parent.gameObject;
            
            FriendSummaryObject mo = sendFriendObj.GetComponent<FriendSummaryObject>();
            
            sendGift();
        }
        
        /// <summary>
        /// Stores the row's friend as the send target, sends, and rebuilds the list.
        /// </summary>
        private void sendGift() 
        {
            FriendSummaryObject mo = sendFriendObj.GetComponent<FriendSummaryObject>();
            UserFriendStructure sendFriend = mo.GetFriendStructure();
            
            updateGift.SelectedSendFriend = sendFriend;
            updateGift.ProcessOnApp("sendGift");
            UpdateView();
        }
        
        void confirmationSendAll(GameObject go)
        {
            // The flag and the load check stop a second send-to-all. The whole send runs inside
            // this call, so the flag is cleared before it returns.
            if(isTapSendAll)
            {
                return;
            }
            
        	if(onLoadSendTargetFriends || G.Instance.AbRequestCount > 0)
        	{
        		return;
        	}
        	
            isTapSendAll = true;
            List<UserFriendStructure> sendTargetFriends = getSendTargetFriends();
            
            if (sendTargetFriends.Count > 0)
            {
                sendGiftToAll();
            }
            
            isTapSendAll = false;
        }
        
        /// <summary>
        /// Recomputes the targets, sends to each, then refreshes once; nothing happens when there
        /// are no targets.
        /// </summary>
        private void sendGiftToAll()
        {
            List<UserFriendStructure> sendTargetFriends = getSendTargetFriends();
            
            if (sendTargetFriends.Count > 0)
            {
                foreach (UserFriendStructure friend in sendTargetFriends)
                {
                    updateGift.SelectedSendFriend = friend;
                    updateGift.ProcessOnApp("sendGift");
                }
                
                UpdateView();
            }
        }
       
        #endregion

        #region シーン遷移関連
        void onClickgoBackBtn()
        {
            // Back goes to the gift picker.
            playSlideAction("FriendGiftSelect");
        }
        void playSlideAction(string nextSceneName)
        {
            MoveToLeft(goHeadline, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
            MoveToRight(goContents, "changeSceneCall", nextSceneName, 330, 0, 0f, 0.4f);
        }

        void changeSceneCall(string sceneName)
        {
            StartCoroutine(ChangeScene(sceneName, string.Empty));
        }
        #endregion

        
        /// <summary>
        /// The popup shows when any qualifying gift's posted start is after the stored
        /// last-shown time, and then records now in ticks. With nothing stored, a fixed default
        /// time is used.
        /// </summary>
        private void newItemPopUp()
        {
            
            // The stored value is read as ticks; an empty string means the popup has not been
            // recorded, which leaves the fixed default in place.
            string dateString = PlayerPrefs.GetString("NewGiftItemPopupShowTime");
            
            DateTime showDateTime = new DateTime(2013, 4, 1);
            
            if(dateString != string.Empty)
            {
                showDateTime = new DateTime(Int64.Parse(dateString));
            }

            var flag = false;
        
            var gifts = GiftStructure.All();
            
            for(var i = 0; i < gifts.Count; i++)
            {
                var g = gifts[i];
                // Only gifts whose posted start year is 2000 or later are checked.
                if(g.PostedStartDt != null && g.PostedStartDt.year >= 2000)
                {
                    // A negative difference means the gift's posted start is later than the stored
                    // time, so the gift counts as new; the first such gift ends the search.
                    if( (showDateTime - g.PostedStartDt.GetDateTime()).TotalMilliseconds < 0)
                    {
                        flag = true;
                        break;
                    }
                }
            }
            
            if(flag)
            {
                // Storing now means gifts already checked no longer trigger the popup; only gifts
                // with a later posted start can.
                PlayerPrefs.SetString("NewGiftItemPopupShowTime",DateTime.Now.Ticks.ToString());
                PopupArea.Instance.Show(FormatText.FRIEND_NEW_GIFT_ITEM_MESSAGE, null);
            }
            
        }
        
        
    }
}
