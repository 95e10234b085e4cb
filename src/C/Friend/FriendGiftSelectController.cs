/*
 * Lists every gift as a tappable row and hands the chosen one back according to
 * updateGift.SelectType. For "SelectWant" it sets the want gift and returns to the inbox; for
 * "SelectSend" it stores the send gift and opens the give screen. AfterInit goes straight back to
 * the inbox when no SelectType is set, so a picker needs a SelectType already set, as the inbox
 * screen does before coming here. With no friends, a popup appears after PopupWaitTime and its OK
 * leads back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using hashe = System.Collections.Generic.Dictionary<string, object>;
using C.Friend.Object;
using C.Object;
using Models;
using Utility;
using System;


namespace C.Friend
{
    public class FriendGiftSelectController : FriendGiftBase
    {
        public GameObject UIInner;
        public GameObject UIRoot;
        
        public GameObject goHeadline;
        public GameObject goContents;
        public GameObject goBackButton;

        public GameObject GiftPrefab;

        private User user;
        public TableListViewController listViewController;

        /// <summary>
        /// Checked before the no-friends popup is shown; when it is set, the popup is skipped.
        /// </summary>
        private bool movePageFlag;
        
        /// <summary>
        /// Seconds before the no-friends popup appears.
        /// </summary>
        public float PopupWaitTime = 0.75f;
        
        public void Awake()
        {
            initUpdateTargetRef();
        }


        public override void AfterInit()
        {
            listViewController = UIInner.GetComponent<TableListViewController>();

            user = G.Instance.User;

            if(updateGift == null)
            {
                updateGift = new UpdateGift();
                updateGift.Init();
            }
            
            // Without a SelectType the screen leaves for the inbox before building anything.
            if(updateGift == null || string.IsNullOrEmpty(updateGift.SelectType))
            {
                playSlideAction("FriendGift");
                return;
            }
            
            UpdateView();
            sceneStartAnimation();
            
            SetButtonEvents();
            
            StartCoroutine(checkFriendCount());
        }

        private IEnumerator checkFriendCount()
        {
            // Runs only when the user has no friends: it waits PopupWaitTime, then shows the popup
            // whose OK runs the back action.
            if (user.St.GetAllFriends().Count <= 0)
            {

                yield return new WaitForSeconds(PopupWaitTime);
                
                if(!movePageFlag){
                    PopupArea.Instance.Show(FormatText.FRIEND_ZERO,
                                "OK",
                                () => {
                                    
                                    onClickgoBackBtn();
                                        
                                        });
                }
                
            }

            yield return null;        
        }

        #region シーン開始・遷移終了時
        void sceneStartAnimation()
        {
            MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
            MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
        }

        void SetButtonEvents()
        {
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
        }
        #endregion

        public override void OnUpdate()
        {
        	
        }

        #region 更新ターゲットの初期化
        void initUpdateTargetRef()
        {

        }
        #endregion

        #region 表示の更新
        public void UpdateView()
        {
            setSendableGifts();
        }

        /// <summary>
        /// One row per gift, in GiftStructure.All() order. Each row is placed at the index
        /// AddListGameObject returns, and tapping it calls selectGift with the row.
        /// </summary>
        private void setSendableGifts()
        {
            List<GiftStructure> gifts = GiftStructure.All();
            
            foreach (GiftStructure gift in gifts)
            {
            
                var go = GetInstantiate(GiftPrefab);
                int index = listViewController.AddListGameObject(go);
                
                GiftObject fgo = go.GetComponent<GiftObject>();
                fgo.Init(gift);
                fgo.SetPosition(index, listViewController);
                fgo.UpdateView();

                SetButtonEvent(fgo.gameObject, "OnClick", gameObject, "selectGift", true);
                index++;
            }
        }
        #endregion

        #region UIイベント
        public void selectGift(GameObject go)
        {
            GiftObject fgo = go.GetComponent<GiftObject>();
            GiftStructure gift = fgo.GetStructure();

            // Any other SelectType leaves the tap without effect.
            if (updateGift.SelectType == "SelectWant")
            {
                updateGift.SelectedWantGift = gift;
                updateGift.ProcessOnApp("setWantGift");
                playSlideAction("FriendGift");
            }
            else if(updateGift.SelectType == "SelectSend")
            {
                // FriendGiftGiveController opens on this gift, which it finds by Id in
                // GetSelectedGiftIndex.
                updateGift.SelectedSendGift = gift;
                playSlideAction("FriendGiftGive");
            }
        }
        #endregion

        #region シーン遷移関連

        // 元居た画面に戻るよ
        void onClickgoBackBtn()
        {
            // Returns to the scene shown before, or to the inbox when none is recorded.
            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

            if (beforeSceneName != null)
            {
                playSlideAction(beforeSceneName);
            }
            else
            {
                playSlideAction("FriendGift");
            }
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
    }
}
