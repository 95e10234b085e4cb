/*
 * Runs the continue-or-give-up popup. Init caches the user, battle and resource-manager singletons
 * and wires three buttons by method name. Appear refreshes the gold, item, unit and coin labels
 * and slides the panel in. Continuing goes through NewQuestBattleMain.processCure, or opens a coin
 * purchase offer when the user has no coins; closing the purchase window runs Appear again.
 * Declining asks for confirmation and ends in processGiveup after a tip popup. Both button
 * colliders are disabled while a choice is pending, and the cancel and failure paths shown turn
 * them back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.ViewModel;
using C.NewQuestBattle.Model;
using Utility;
using Models;

namespace C.NewQuestBattle.ViewModel {
    public class ContinueMenu : drataLorBehaviour
    {

        public User user;
        public C.NewQuestBattle.Model.QuestBattle battle;
        public C.NewQuestBattle.Util.QuestBattleResourceManager resourceManager;

        public GameObject go_Overlay;
        public GameObject go_Label_GetGold;
        public GameObject go_Label_GetItem;
        public GameObject go_Label_GetUnit;
        public GameObject go_Label_Coin;
        public GameObject go_Btn_ContinueOk;
        public GameObject go_Btn_ContinueNo;
        public GameObject go_LoseAnimation;
        public GameObject go_PurchaseWindow;
        /// <summary>
        /// Becomes true only at the end of Close, after both waits.
        /// </summary>
        public bool IsEnd;

        public ContinueMenu()
        {
        }

        public void Init()
        {
            user = User.GetInstance();
            battle = C.NewQuestBattle.Model.QuestBattle.GetInstance();
            resourceManager = C.NewQuestBattle.Util.QuestBattleResourceManager.GetInstance();

            SetButtonEvents();
        }

        /// <summary>
        /// Handlers are named by string, so renaming continueOk, continueNo or purchaseWindowClose
        /// requires changing these strings too.
        /// </summary>
        public void SetButtonEvents()
        {
            GameObject go_Btn_Close = go_PurchaseWindow.transform.FindChild("HeadlineBack/BtnBack").gameObject;

            SetButtonEvent(go_Btn_ContinueOk, "OnClick", base.gameObject, "continueOk", true);
            SetButtonEvent(go_Btn_ContinueNo, "OnClick", base.gameObject, "continueNo", true);
            SetButtonEvent(go_Btn_Close, "OnClick", base.gameObject, "purchaseWindowClose", true);
        }

        public IEnumerator Appear()
        {
            UpdateView();
            go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = true;
            go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = true;

            yield return new WaitForSeconds(0.2f);

            // The lose animation is destroyed only after the 0.2 second wait, so it stays on
            // screen while the popup is prepared.
            if (this.go_LoseAnimation != null) {
                UnityEngine.Object.Destroy(this.go_LoseAnimation);
            }

            base.gameObject.SetActive(true);
            this.toggleContinuePopup(true);
            PopInAnimation();

            yield return null;
        }

        /// <summary>
        /// Waits 1.2 seconds for PopOutAnimation's 1 second overlay fade and 0.8 second slide. It
        /// then drops the fade tween and forces alpha to 0, and after another 0.5 seconds hides
        /// everything and sets IsEnd.
        /// </summary>
        public IEnumerator Close()
        {
            this.PopOutAnimation();

            yield return new WaitForSeconds(1.2f);
            var test = this.go_Overlay.GetComponent<TweenAlpha> ();
            if (test != null) {
                UnityEngine.Object.Destroy (test);
                this.go_Overlay.GetComponent<UIPanel> ().alpha = 0;
            }

            yield return new WaitForSeconds (0.5f);
            this.IsEnd = true;
            go_Overlay.SetActive(false);
            base.gameObject.SetActive(false);
        }

        public void UpdateView()
        {
            // Removes any TweenAlpha left by a previous PopOutAnimation first; otherwise that
            // tween could keep fading the overlay that is forced back to alpha 1 here.
            var test = this.go_Overlay.GetComponent<TweenAlpha> ();
            if(test != null)
            {
                UnityEngine.Object.Destroy(test);
            }
            go_Overlay.SetActive(true);
            go_Overlay.GetComponent<UIPanel>().alpha = 1;
            this.UpdateText(go_Label_GetGold, battle.gatheredGold.ToString());
            this.UpdateText(go_Label_GetItem, battle.gatheredItemIds.Count.ToString());
            this.UpdateText(go_Label_GetUnit, battle.gatheredCardIds.Count.ToString());
            // The coin count is wrapped in NGUI colour tags: red for the number and white for the
            // text after it.
            this.UpdateText(go_Label_Coin, "残り [ff0000]" + user.St.Coin + "[ffffff] 個");
        }

        public void PopInAnimation()
        {
            base.gameObject.transform.localPosition = new Vector3(0, -500, -780);
            iTween.MoveTo(base.gameObject, iTween.Hash(
                    "y", 0,
                    "time", 0.8f,
                    "islocal", true));
        }

        public void PopOutAnimation()
        {
            TweenAlpha.Begin(go_Overlay, 1, 0);
            iTween.MoveTo(base.gameObject, iTween.Hash(
                    "y", -500,
                    "time", 0.8f,
                    "islocal", true));
        }

        public void continueOk()
        {
            // With no coins, the purchase inquiry is shown instead, and the colliders stay enabled
            // on this path.
            if (user.St.Coin <= 0) {
                this.ShowContinuePurchaseInquirePopup ();
                return;
            }
            go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = false;
            go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = false;

            // On success the labels refresh and Close runs as a coroutine on G.Instance; on
            // failure both buttons become clickable again.
            NewQuestBattleMain.Instance.processCure(() => {
                UpdateView();
                G.Instance.StartCoroutine(this.Close());
            }, () => {
                go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = true;
                go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = true;
            });
        }

        public void continueNo()
        {
            go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = false;
            go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = false;
            this.ShowContinueReaffirmation();
        }

        /// <summary>
        /// Returning from the purchase window hides the header and the default background, fetches
        /// User again so the coin label shows the new balance, and runs Appear to bring the popup
        /// back.
        /// </summary>
        private void purchaseWindowClose () {
            C.Header.HeaderController.Instance.gameObject.SetActive (false);
            global::UIScripts.CommonParts.BaseObjectsManager.Instance.ToggleDefaultBackgroundImage (false);
            this.toggleContinuePopup (false);
            this.go_PurchaseWindow.SetActive (false);
            this.user = Models.User.GetInstance ();
            this.StartCoroutine (this.Appear ());
        }

        private void showPurchaseWindow () {
            this.toggleContinuePopup (false);
            this.go_PurchaseWindow.SetActive (true);
        }

        /// <summary>
        /// If CanPurchaseCoin is true, a buy/cancel choice is shown and buying opens the purchase
        /// window. Otherwise only a shortage notice with cancel appears. Cancel re-enables both
        /// buttons in either case.
        /// </summary>
        public void ShowContinuePurchaseInquirePopup () {
            if (user.St.CanPurchaseCoin ()) {
                PopupArea.Instance.Show2 (
                    FormatText.CONFIRM_BUY_STONE,
                    "購入する", new Action (() => {
                        this.showPurchaseWindow ();
                    }),
                    "キャンセル", new Action (() => {
                        go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = true;
                    	go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = true;
                    }));
            } else {
                PopupArea.Instance.Show (
                    FormatText.IN_SHORT_OF_STONE,
                    "キャンセル", new Action (() => {
                        go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = true;
                    	go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = true;
                    }));
            }
        }

        public void ShowContinueReaffirmation()
        {
            PopupArea.Instance.Show2(FormatText.CONFIRM_GIVEUP,
                "はい", new Action(() =>
                    {
                        this.BattleGiveUp();
                    }),
                "キャンセル", new Action(() =>
                    {
                        go_Btn_ContinueOk.GetComponent<BoxCollider>().enabled = true;
                    go_Btn_ContinueNo.GetComponent<BoxCollider>().enabled = true;
                    }));
        }

        public IEnumerator setTimeout(System.Action callback,float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            callback();
        }

        /// <summary>
        /// Picks a random give-up tip now and shows it one second later; processGiveup runs only
        /// after its OK button is pressed.
        /// </summary>
        public void BattleGiveUp()
        {
            Models.BattleGiveupTipsStructure giveUpStructure = Models.BattleGiveupTipsStructure.GetRandomOne();
            base.StartCoroutine(this.setTimeout(() => {
                PopupArea.Instance.Show(giveUpStructure.Body, "OK", new Action( () => {
                    NewQuestBattleMain.Instance.processGiveup();
                }));
            }, 1f));
        }

        /// <summary>
        /// Hides or shows only the "Contents" and "Frame" children and leaves this object and the
        /// overlay as they are.
        /// </summary>
        private void toggleContinuePopup (bool flag) {
            GameObject go_ContinueContents = base.gameObject.transform.FindChild ("Contents").gameObject;
            GameObject go_Frame = base.gameObject.transform.FindChild ("Frame").gameObject;
            go_ContinueContents.SetActive (flag);
            go_Frame.SetActive (flag);
        }
    }
}
