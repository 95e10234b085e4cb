/*
 * Shows the friend-gift inbox screen: the user's three wanted-gift slots and a list of friends'
 * gifts that can still be received, with buttons to receive one, receive all, send, or go back.
 * AfterInit starts the slide-in, fetches the user, makes sure updateGift exists and calls
 * UpdateView. UpdateView runs the want-slot and receivable-list coroutines under an overlay until
 * pending asset-bundle requests reach zero. Buttons are bound by method-name strings in Awake, so
 * handler names must keep matching those strings. Each action goes through updateGift.ProcessOnApp
 * followed by a fresh UpdateView, and leaving the screen sets updateGift fields that the select
 * and give screens read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using C.Friend.Object;
using C.Object;
using Models;
using Utility;
using System.Linq;
using Utility.Server;

namespace C.Friend
{
    public class FriendGiftController : FriendGiftBase
    {
        public GameObject UIInner;
        public GameObject UIRoot;
        public GameObject GoSendBtn;
        public GameObject ReceiveManyBtn;

        public GameObject goHeadline;
        public GameObject goContents;
        public GameObject goBackButton;
        public GameObject SubTutorialObj;
        
        public GameObject Overlay;
        
        /// <summary>
        /// True while DoUpdateView runs; receiveManyGifts and receiveGift return early while it is
        /// set, so no receive is processed against a half-built list.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Generation counter for setReceivableGifts: each run takes a new value, and a run whose
        /// value is no longer current stops adding rows.
        /// </summary>
        private int receivableGiftsVersion;
        /// <summary>
        /// The three want-slot arrays are indexed together by slot position 0 to 2; slot 0's button
        /// calls wantClicked1.
        /// </summary>
        public GameObject[] wantGiftImgGo = new GameObject[3];
        public GameObject[] wantGiftEmptyImgGo = new GameObject[3];
        public GameObject[] wantGiftBtnGo = new GameObject[3];

        public GameObject FriendGiftPrefab;

        private User user;
        public ListViewControllerBase listViewController;

        public void Awake()
        {
            initUpdateTargetRef();
        }

        public override void AfterInit()
        {
            sceneStartAnimation();
            
            // Replaces whatever was assigned in the inspector with the vertical list controller on
            // UIInner.
            listViewController = UIInner.GetComponent<VirticalListViewController>();

            user = G.Instance.User;

            // updateGift is inherited and only created here when none exists, so selections
            // already held in it are kept.
            if (updateGift == null)
            {
                updateGift = new UpdateGift();
                updateGift.Init();
            }
            
            UpdateView();
            
            // The sub-tutorial shows only if the object is wired, the "friend_gift" key is not yet
            // completed, and the user has at least one friend.
            if(SubTutorialObj != null 
            	&& ! user.St.CompletedSubtutorialKeys.Contains("friend_gift")
            	&& user.St.FriendCount > 0)
            {
            	SubTutorialObj.SetActive(true);
            }
        }
        
        public override void OnUpdate()
        {
        	
        }

        #region シーン開始・遷移終了時
        
        void sceneStartAnimation()
        {
            MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
        }
        
        #endregion

        #region 更新ターゲットの初期化
        void initUpdateTargetRef()
        {

            // The fourth argument names the handler method on this object, so these handlers must
            // keep these exact names.
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
            SetButtonEvent(GoSendBtn, "OnClick", gameObject, "goSendGift", true);
            SetButtonEvent(ReceiveManyBtn, "OnClick", gameObject, "receiveManyGifts", true);
            
            for (int i = 0, max = wantGiftBtnGo.Length; i < max; i++)
            {
                // Builds the handler name from the slot: i = 0 gives "wantClicked1" and i = 2
                // gives "wantClicked3", matching the three methods below.
                SetButtonEvent(wantGiftBtnGo[i], "OnClick", gameObject, "wantClicked" + (i + 1), true);
            }
        }

        #endregion

        #region 表示の更新
        public void UpdateView()
        {
            StartCoroutine(DoUpdateView());

        }

        /// <summary>
        /// Both loaders are started without being awaited; completion is judged only by
        /// G.Instance.AbRequestCount falling to zero. After that the overlay is hidden, the send
        /// button's collider is re-enabled and loading clears. If no bundle requests are pending,
        /// the wait ends on the first check.
        /// </summary>
        IEnumerator DoUpdateView()
        {
            loading = true;
            Overlay.SetActive(true);

            // The send button's collider is switched off during the refresh so it cannot be
            // tapped; a missing button or collider is simply skipped.
            BoxCollider goSendBtnCollider = null;

            if (GoSendBtn != null)
            {
                goSendBtnCollider = GoSendBtn.GetComponent<BoxCollider>();
            }

            if (goSendBtnCollider != null)
            {
                goSendBtnCollider.enabled = false;
            }

            StartCoroutine(setWantGiftsImage());
            StartCoroutine(setReceivableGifts());

            while (G.Instance.AbRequestCount > 0)
            {
                yield return null;
            }

            Overlay.SetActive(false);

            if (goSendBtnCollider != null)
            {
                goSendBtnCollider.enabled = true;
            }

            loading = false;
        }

        IEnumerator setWantGiftsImage()
        {
            int index = 0;

            // A null entry in the want list means an empty slot. Entries fill slots 0, 1, 2 in
            // order, so the list must not have more entries than the three slot arrays.
            List<GiftStructure> List = user.St.GetWantGifts();

            for (var i = 0; i < List.Count; i++)
            {
                GiftStructure gift = List[i];
                // Empty slot: show the placeholder image and the "Label" child, and hide the gift
                // image and the "Button" child.
                if (gift == null)
                {
                    wantGiftEmptyImgGo[index].SetActive(true);
                    wantGiftImgGo[index].SetActive(false);
                    
                    wantGiftBtnGo[index].transform.FindChild("Button").gameObject.SetActive(false);
                    wantGiftBtnGo[index].transform.FindChild("Label").gameObject.SetActive(true);
                }
                else
                {
                    wantGiftEmptyImgGo[index].SetActive(false);
                    wantGiftImgGo[index].SetActive(true);
                    
                    wantGiftBtnGo[index].transform.FindChild("Button").gameObject.SetActive(true);
                    wantGiftBtnGo[index].transform.FindChild("Label").gameObject.SetActive(false);

                    // Filled slot: the gift's image is loaded from its asset bundle and awaited
                    // before the next slot, so slots load one after another.
                    AssetBundleInfoStructure abInfo = gift.RewardObject.GetImageAssetBundleInfo();
                    if(abInfo == null) { continue; }
                    AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
                    yield return StartCoroutine(GetTexture(wantGiftImgGo[index], abRequest));
                }
                
                index++;
            }

            yield return null;
        }

        /// <summary>
        /// Starts the bundle load, polls EndLoading once per frame, then applies the cached texture
        /// to the target object.
        /// </summary>
        IEnumerator GetTexture(GameObject go, AssetBundleRequestManager<Texture2D > abRequest)
        {
            StartCoroutine(abRequest.Load(null, false, true));

            while (!abRequest.EndLoading)
            {
                yield return null;
            }

            SetUITexture(go, abRequest.GetFromCache());

            yield return null;
        }

        #endregion
        
        /// <summary>
        /// A gift is receivable when updateGift.IsReceiveUgift reports false for it; the result
        /// keeps the order of GetAllUgifts and is empty when there are none.
        /// </summary>
        private List<UserGiftStructure> getReceivableGifts()
        {
            List<UserGiftStructure> receivableGifts = new List<UserGiftStructure>();
            
            foreach (UserGiftStructure ugift in user.St.GetAllUgifts())
            {
                if (! updateGift.IsReceiveUgift(ugift))
                {
                    receivableGifts.Add(ugift);
                }
            }
            
            return receivableGifts;
        }

        IEnumerator setReceivableGifts()
        {
            // Example: a first run takes version 1 and is adding rows frame by frame. A second
            // UpdateView bumps the counter to 2 and clears the list. On its next iteration the
            // first run sees 1 != 2 and stops, so the cleared list gets only the second run's
            // rows.
            int version = ++receivableGiftsVersion;
            listViewController.ClearGameObjects();
            List<UserGiftStructure> friendGifts = getReceivableGifts();
            
            foreach (UserGiftStructure friendGift in friendGifts)
            {
                if (version != receivableGiftsVersion) { yield break; }
                // One row per gift, added one per frame; each row's button calls receiveGift on
                // this object with the row.
                var go = GetInstantiate(FriendGiftPrefab);
                listViewController.AddListGameObject(go);
                FriendSummaryObject fgo = go.GetComponent<FriendSummaryObject>();
                fgo.Init(FriendSummaryObject.MakeType.Gift);
                fgo.setUserGiftStructure(friendGift);
                fgo.UpdateView();
                fgo.SetBtnEvent("receiveGift", gameObject);
                
                yield return null;
            }
        }
        
        #region UIイベント
        // First Button Click Event
        void wantClicked1(GameObject go)
        {
            int targetIndex = 0;
            if (! haveFriend()) { return; }
            
            // A null key means the slot is empty: an empty slot opens the gift picker for it,
            // while a filled slot is cleared.
            if (G.Instance.User.St.WantGiftKeys[targetIndex] == null)
            {
                goWantGiftSelect(targetIndex);
            }
            else
            {
                resetWantGift(targetIndex);
            }
        }

        void wantClicked2(GameObject go)
        {
            int targetIndex = 1;
            if (! haveFriend()) { return; }
            
            if (G.Instance.User.St.WantGiftKeys[targetIndex] == null)
            {
                goWantGiftSelect(targetIndex);
            }
            else
            {
                resetWantGift(targetIndex);
            }
        }

        void wantClicked3(GameObject go)
        {
            int targetIndex = 2;
            if (! haveFriend()) { return; }
            
            if (G.Instance.User.St.WantGiftKeys[targetIndex] == null)
            {
                goWantGiftSelect(targetIndex);
            }
            else
            {
                resetWantGift(targetIndex);
            }
        }

        /// <summary>
        /// Clears the want gift at this slot, then reloads only the want-slot images rather than
        /// the whole view.
        /// </summary>
        void resetWantGift(int index)
        {
            updateGift.SelectedWantGiftPosition = index;
            updateGift.ProcessOnApp("resetWantGift");
            StartCoroutine(setWantGiftsImage());
        }

        /// <summary>
        /// Records which slot is being filled and sets SelectType to "SelectWant", the value
        /// FriendGiftSelectController.selectGift branches on.
        /// </summary>
        void goWantGiftSelect(int position)
        {
            updateGift.SelectType = "SelectWant";
            updateGift.SelectedWantGiftPosition = position;

            playSlideAction("FriendGiftSelect");
        }
        
        /// <summary>
        /// Needs at least one friend; sets SelectType to "SelectSend" before opening the give
        /// screen.
        /// </summary>
        void goSendGift(GameObject go)
        {
            if (! haveFriend()) { return; }
            
            updateGift.SelectType = "SelectSend";
            playSlideAction("FriendGiftGive");
        }
        
        /// <summary>
        /// Shows the zero-friends popup and returns false when the friend list is empty.
        /// </summary>
        bool haveFriend()
        {
            if (user.St.GetAllFriends().Count <= 0)
            {
                PopupArea.Instance.Show(FormatText.FRIEND_ZERO, null);
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Ignored while a refresh is running. Each gift in a snapshot taken before the loop is
        /// received, then the view refreshes once; with no receivable gifts nothing happens.
        /// </summary>
        void receiveManyGifts(GameObject go)
        {
            if (loading) { return; }
            
            var receivableGifts = getReceivableGifts();
            
            if (receivableGifts.Count > 0)
            {
                foreach (UserGiftStructure ugift in receivableGifts)
                {
                    updateGift.ReceiveUgift = ugift;
                    updateGift.ProcessOnApp("receiveUgift");
                }
                
                UpdateView();
            }
        }
        
        /// <summary>
        /// Runs as a coroutine from the row's button. The row's collider is disabled at once, so
        /// repeated taps during the 0.2-second pause cannot start a second receive. The gift is
        /// then read from the row's FriendSummaryObject and received, and UpdateView rebuilds the
        /// list.
        /// </summary>
        IEnumerator receiveGift(GameObject go)
        {
            if (loading) { yield break; }
            
            BoxCollider checkbox = go.GetComponent<BoxCollider>();
            checkbox.enabled = false;
            yield return new WaitForSeconds(0.2f);
            
            FriendSummaryObject fgo = go.GetComponent<FriendSummaryObject>();
            updateGift.ReceiveUgift = fgo.GetGiftStructure();
            updateGift.ProcessOnApp("receiveUgift");
            UpdateView();
            
            yield return null;
        }
        #endregion
        
        #region シーン遷移関連
        void onClickgoBackBtn(GameObject go)
        {
            // Disables the button messages on the send and want buttons so they cannot fire while
            // the screen slides out.
            UIButtonMessage[] m = GoSendBtn.GetComponents<UIButtonMessage>();
            for (int i=0;i<m.Length;i++){
                m[i].enabled = false;
            }
            for (int i=0;i<wantGiftBtnGo.Length;i++ )
            {
                m = wantGiftBtnGo[i].GetComponents<UIButtonMessage>();
                for (int j=0;j<m.Length;j++){
                    m[j].enabled = false;
                }
            }

            playSlideAction("FriendIndex");
        }
        
        /// <summary>
        /// The headline slides left and the contents slide right over 0.4 seconds. The contents
        /// tween is handed "changeSceneCall" and the target name, which is how changeSceneCall gets
        /// the scene to load.
        /// </summary>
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
    }
}
