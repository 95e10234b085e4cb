/*
 * Runs the screen for putting a user card on an expansion facility or taking it off. AfterInit
 * sets up sorting, a paged grid of card objects and flick paging, then reads the target facility
 * id from storage and stops early, leaving for the ExpandIndex scene, when no facility resolves.
 * Tapping a card validates it and stores it as the selection; the two confirm buttons open dialogs
 * that send ExpandChangeOwner or ExpandRemoveOwner. On success the facility is reloaded by id, the
 * selection cleared and every panel redrawn. Both actions stay locked until the facility's
 * UcardRemainedDt has passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;
using Utility;
using Models;
using Models.Util;
using Utility.Server;

namespace C
{
    public class ExpandFacilityUcardChangeController : UcardListBase
    {
        // Unity上で指定
        public GameObject UcardZone;
        public GameObject go_BoxColider;
        public GameObject go_Pager;
        public GameObject go_SetUcardConfirmButton;
        public GameObject go_RemoveUcardConfirmButton;
        public GameObject go_FacilityInfo;
        public GameObject go_CurrentUcard;
        public GameObject go_SelectedUcard;
        public GameObject go_EffectText;

        // カードオブジェクト
        public GameObject prefab_GeneralCard;

        // 制御変数
        public C.Object.TableListViewController listViewController;	//横 ○行　縦　で可変するスクロールリスト
        // ページャーユーティリティ
        public UIScripts.CommonParts.ListPager listPager;
        public UIScripts.CommonParts.FlickListManager flickListManager;

        // Modelから表示情報として取得したもの
        private UserFacilityStructure data;
        private FacilityStructure FacilitySt;
        /// <summary>
        /// The card chosen in the grid; null until a tap passes ValidateSelectedUcard, and cleared
        /// again after each successful change or removal.
        /// </summary>
        private UserCardStructure SelectedUcardSt;

        public override void AfterInit()
        {
            User = Singleton<G>.Instance.User;
            this.setupSortButtonObjects();
            this.updateSortSelectImage(SortKey);
            // Sort buttons, the sort image and the card count label depend only on User, so they
            // are set before the facility is known.
            this.SetUcardCountLabel( User.St.MaxUcardCount, User.St.CurrentUcardCount );

            // スクロットリストビュー
            this.listViewController = this.UcardZone.GetComponent<C.Object.TableListViewController>();
            // With four cards per row and twelve per page, each page is three rows of four, spaced
            // 80 across and 75 down below a 100 offset.
            this.listViewController.OffsetTop = 100.0f;
            this.listViewController.ObjectHeight = 75.0f;	    // 移動先Y
            this.listViewController.ObjectWidth = 80.0f;	    // 改行毎の移動先X
            this.listViewController.BreakCount = 4;		        // 改行する個数

            // ページング
            int totalItem = User.St.GetSortedUcards(SortKey, false).Count;
            int perPage = 12;
            listPager = this.go_Pager.GetComponent<UIScripts.CommonParts.ListPager>();
            listPager.Init(totalItem, perPage);
            // The last page saved under this scene's name is restored, so returning to the screen
            // reopens the same page.
            listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
            listPager.UpdateView();
            listPager.updateListViewHandler += this.setPageItems;

            flickListManager = this.gameObject.AddComponent<UIScripts.CommonParts.FlickListManager>();
            flickListManager.Init(listPager);
            flickListManager.SetFlickEventTrigger(this.go_BoxColider);

            // The card objects are created over several frames, and the first page is drawn only
            // after all of them exist.
            StartCoroutine(InitListView(perPage));

            // The as cast gives null for a missing or non-string value, which InitFacility treats
            // as no facility given.
            string changeOwnerFacilityId = Singleton<G>.Instance.Storage.Pop("selectChangeOwnerFacilityId") as string;
            // On failure a scene change is already under way, so buttons and panels are never
            // wired or drawn for a null facility.
            if (!InitFacility(changeOwnerFacilityId)) {
                return;
            }

            SetButtonEvents();
            UpdateView ();
        }


        /// <summary>
        /// 施設情報を初期化する
        /// <summary>
        private bool InitFacility(string changeOwnerFacilityId)
        {
            // A given id is looked up only when the user has facilities; without one, debug mode
            // falls back to a fixed id. If neither branch sets data, it stays null.
            if (changeOwnerFacilityId != null && User.St.Expand.Ufacilities.Count > 0) {
                //変更する施設指定があった場合はその施設を取得
                this.data = User.St.Expand.GetUfacilityById(changeOwnerFacilityId);

            } else if (Singleton<G>.Instance.IsDebug()) {
                //デバッグの場合固定で設定
                this.data = User.St.Expand.GetUfacilityById("2");
            }
            // A null here also covers an id that matches no facility, and the screen then returns
            // to ExpandIndex.
            if (this.data == null) {
                //取れなかった場合は開拓施設画面へ戻る
                Singleton<G>.Instance.StartCoroutine(this.ChangeScene("ExpandIndex", "default"));
                return false;
            }
            // The facility definition is cached for the group name shown in UpdateFacilityInfo.
            this.FacilitySt = this.data.GetFacility();
            return true;
        }

        /// <summary>
        /// ボタンイベント設定
        /// <summary>
        private void SetButtonEvents()
        {
            // ボタンイベント設定
            GameObject setUcardConfirmButton = this.go_SetUcardConfirmButton.transform.FindChild("SetUcard").gameObject;
            // Only the enabled buttons get handlers; the disabled variants toggled later stay
            // inert.
            GameObject removeUcardConfirmButton = this.go_RemoveUcardConfirmButton.transform.FindChild("RemoveUcard").gameObject;
            SetButtonEvent(setUcardConfirmButton, "OnClick", this.gameObject, "OnClickSetUcardConfirm", true);
            SetButtonEvent(removeUcardConfirmButton, "OnClick", this.gameObject, "OnClickRemoveUcardConfirm", false);
        }

        public override void UpdateViewForSort()
        {
            // Any sort change sends the pager back to page 1.
            StartCoroutine(this.listPager.UpdatePage(1));
        }

        public IEnumerator InitListView(int perPage)
        {
            // カードオブジェクトをインスタンス化して追加
            for (int i = 0; i < perPage; i++) {
                var go = GetInstantiate(this.prefab_GeneralCard);
                this.listViewController.AddListGameObject(go);

                var flickMessage = this.flickListManager.SetFlickEventTrigger(go);
                flickMessage.SetClickEvent(this.gameObject, "OnClickUcardObject");
                go.SetActive(false);
                yield return null;
            }
            // Drawing the first page waits until the pool is complete, because drawItem reads
            // objects by index.
            StartCoroutine(this.listPager.UpdatePage());
        }

        public UserCardStructure getUcardByIndex(int index)
        {
            // ソートして返す
            List<UserCardStructure> sortedList = User.St.GetSortedUcards(SortKey, IsAsc);
            // Indexes past the end return null, which drawItem turns into a hidden slot.
            if (sortedList.Count > index)
            {
                return sortedList[index];
            }
            return null;
        }

        /// <summary>
        /// ページャ用のコールバック
        /// </summary>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            // ui更新
            if (update != 0) {
                for (int i = 0; i < perPage; i++) {
                    GameObject go = listViewController.GetGameObjectByIndex(i);
                    var uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
                    StartCoroutine(uo.UpdateHide());
                }
                yield return StartCoroutine(flickListManager.FlickOutTween(this.UcardZone, update));
            }
            // Slots are redrawn without waiting, so they can finish in any order.
            for (int i = 0; i < perPage; i++) {
                StartCoroutine(drawItem(i, page, perPage));
            }
            if (update != 0) {
                yield return StartCoroutine(flickListManager.FlickInTween(this.UcardZone, update));
            }
            // The page is saved only after the flick-in completes, for the restore done in
            // AfterInit.
            listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
        }

        /// <summary>
        /// カードのオブジェクトを描画する
        /// </summary>
        private IEnumerator drawItem(int idx, int page, int perPage)
        {
            GameObject go = this.listViewController.GetGameObjectByIndex(idx);

            // Slot maps to a sorted index as perPage times (page minus 1) plus slot; with 12 per
            // page, slot 5 on page 3 shows card 29.
            UserCardStructure ucard = this.getUcardByIndex(perPage * (page - 1) + idx);
            if (ucard == null) {
                go.SetActive(false);
            } else {
                go.SetActive(true);

                var uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
                uo.Init(ucard.Card);

                StartCoroutine(uo.UpdateHide());

                uo.UCardStructure = ucard;
                uo.SetPosition(idx, this.listViewController);
                uo.SortKey = ViewKey;

                // ステータス更新
                uo.UpdateImage();

                uo.UpdateView();
                uo.UpdatePartyImage(false);
            }

            // The collider is enabled for empty slots too, even though they are inactive.
            go.GetComponent<BoxCollider>().enabled = true;
            yield return null;
        }


        /// <summary>
        /// Each panel below reads the current data and SelectedUcardSt, so this runs after any
        /// change to either.
        /// </summary>
        private void UpdateView()
        {
            UpdateFacilityInfo();
            UpdateFacilityEffectText();
            UpdateCurrentUcard();
            UpdateSelectedUcard();
            UpdateSetUcardConfirmButton();
            UpdateRemoveUcardConfirmButton();

        }

        private void UpdateFacilityInfo()
        {
            GameObject groupName = this.go_FacilityInfo.transform.FindChild("GroupName").gameObject;
            GameObject currentFacilityName = this.go_FacilityInfo.transform.FindChild("CurrentFacilityName").gameObject;
            UserConstructionStructure currentConstruction = this.data.GetCurrentUserConstruction();
            var currentConstructionSt = this.data.GetCurrentConstruction();
            UpdateText( groupName, string.Format("施設グループ：{0}", FacilitySt.Name) );
            UpdateText( currentFacilityName, string.Format("現在の施設：{0} Lv{1}", currentConstructionSt.Name, currentConstruction.Level.ToString()) );
        }

        private void UpdateFacilityEffectText()
        {
            string factor = data.GetEffectDescription();
            // A null description is shown as empty text.
            if( factor == null ) factor = string.Empty;
            UpdateText( this.go_EffectText, factor );
        }

        private void UpdateCurrentUcard()
        {
            // The dot image is hidden first; only a successful load in RenderDotImage turns it
            // back on, so a failed load leaves it hidden.
            GameObject cardImage = this.go_CurrentUcard.transform.FindChild("CurrentUnit/Picture/dot").gameObject;
            cardImage.SetActive(false);

            // An empty UcardKey means nobody is assigned, and the Empty placeholder is shown.
            if (string.IsNullOrEmpty(data.UcardKey)) {
                go_CurrentUcard.transform.FindChild("Empty").gameObject.SetActive(true);
            } else {
                go_CurrentUcard.transform.FindChild("Empty").gameObject.SetActive(false);

                UserCardStructure ucard = this.data.GetAssignedUserCard();
                RenderDotImage(cardImage, ucard);
            }
        }

        private void UpdateSelectedUcard()
        {
            GameObject cardImage = this.go_SelectedUcard.transform.FindChild("SelectedUnit/Picture/dot").gameObject;
            cardImage.SetActive(false);

            if (this.SelectedUcardSt == null) {
                go_SelectedUcard.transform.FindChild("Empty").gameObject.SetActive(true);
            } else {
                go_SelectedUcard.transform.FindChild("Empty").gameObject.SetActive(false);

                RenderDotImage(cardImage, this.SelectedUcardSt);
            }
        }

        private void UpdateSetUcardConfirmButton()
        {
            GameObject confirmButton = this.go_SetUcardConfirmButton.transform.FindChild("SetUcard").gameObject;
            GameObject cancelButton = this.go_SetUcardConfirmButton.transform.FindChild("SetUcard_disabled").gameObject;
            UtilTime ucardRemainDt = this.data.UcardRemainedDt;
            // The order matters: an unfinished wait shows the disabled button with the remaining
            // time, then no selection also disables it, and only a selection with the wait over
            // enables it.
            if (ucardRemainDt.GetDateTime() >= System.DateTime.Now) {
                //変更可能になるまで、変更不可能状態とする
                //残り時間の計算および表示を行う
                GameObject caption = cancelButton.transform.FindChild("Caption").gameObject;
                UpdateText(caption, string.Format("[ff2424]あと約{0}で再変更可能", ucardRemainDt.ToEndDeltaString()));
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard").gameObject.SetActive(false);
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard_disabled").gameObject.SetActive(true);
            } else if (SelectedUcardSt == null) {
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard").gameObject.SetActive(false);
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard_disabled").gameObject.SetActive(true);
            } else {
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard").gameObject.SetActive(true);
                this.go_SetUcardConfirmButton.transform.FindChild("SetUcard_disabled").gameObject.SetActive(false);
            }
        }

        private void UpdateRemoveUcardConfirmButton()
        {
            GameObject removeButton = this.go_RemoveUcardConfirmButton.transform.FindChild("RemoveUcard").gameObject;
            GameObject removeButton_old = this.go_RemoveUcardConfirmButton.transform.FindChild("RemoveUcard_disabled").gameObject;
            UtilTime ucardRemainDt = this.data.UcardRemainedDt;

            //施設が未配属だった場合と、残り時間が終わっていない場合は解任できない
            if( String.IsNullOrEmpty( data.UcardKey ) || ucardRemainDt.GetDateTime() >= System.DateTime.Now ) {
                removeButton.SetActive( false );
                removeButton_old.SetActive( true );
            } else {
                removeButton.SetActive( true );
                removeButton_old.SetActive( false );
            }
        }


        /// <summary>
        /// 選択した持ちカードを更新する
        /// </summary>
        private void OnClickUcardObject(GameObject go)
        {
            // Taps are ignored while the pager is changing pages, since the slots are being
            // redrawn.
            if (listPager.onChange) {
                return;
            }
            SoundManager.Instance.PlaySE("SE010"); //Sound
            var uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
            UserCardStructure selectedUcardSt = uo.UCardStructure;

            //選択中の持ちカード更新
            if (!ValidateSelectedUcard(selectedUcardSt)) {
                return;
            }
            this.SelectedUcardSt = selectedUcardSt;
            this.UpdateSelectedUcard();
            this.UpdateSetUcardConfirmButton();
            this.UpdateFacilityEffectText();
        }

        /// <summary>
        /// 選択中の持ちカードの妥当性を検証する
        /// </summary>
        private bool ValidateSelectedUcard(UserCardStructure selectedUcardSt)
        {
            //残り時間がある場合
            UtilTime ucardRemainDt = data.UcardRemainedDt;
            if (ucardRemainDt.GetDateTime() >= System.DateTime.Now) {
                //配属変更まで残り時間要警告文を表示
                PopupArea.Instance.Show(string.Format(FormatText.EXPAND_CHANGE_OWNER_NO_TIME, ucardRemainDt.ToEndDeltaString()));
                return false;
            }

            //同じカードを選んだ場合
            if (this.SelectedUcardSt != null && this.SelectedUcardSt.Id == selectedUcardSt.Id) {
                //「変更できません」警告文を表示
                PopupArea.Instance.Show(FormatText.EXPAND_CHANGE_OWNER_SELLECTED_CARD);
                return false;
            }

            //エクスパンションデッキに組み込まれていた場合
            if (Singleton<G>.Instance.User.St.IsDeckUcard(selectedUcardSt)) {
                //「現在エクスパンションに配属しているため配属できません」は表示する警告文
                PopupArea.Instance.Show(FormatText.EXPAND_CHANGE_OWNER_DECK_CARD);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 配属決定
        /// </summary>
        private void OnClickSetUcardConfirm()
        {
            //警告文に「変更する」「やめておく」のボタンがある状態で表示する
            PopupArea.Instance.Show2(FormatText.EXPAND_CHANGE_OWNER_CONFIRM, "変更", delegate () {
                // The request runs on the G singleton only after the user confirms in the dialog.
                Singleton<G>.Instance.StartCoroutine(this.processChangeOwner());
            }, "キャンセル");
        }

        /// <summary>
        /// 解任決定
        /// </summary>
        private void OnClickRemoveUcardConfirm()
        {
            //警告文に「解任する」「やめておく」のボタンがある状態で表示する
            PopupArea.Instance.Show2(FormatText.EXPAND_REMOVE_OWNER_CONFIRM, "解任", delegate () {
                Singleton<G>.Instance.StartCoroutine(this.processRemoveOwner());
            }, "キャンセル");
        }

        /// <summary>
        /// 配属処理
        /// </summary>
        public IEnumerator processChangeOwner()
        {
            //配属したい施設のIDと配属したいカードのUCIDをサーバへ送る
            var expandChangeOwner = new ExpandChangeOwner();
            var facilityId = this.data.FacilityId;
            expandChangeOwner.St.FacilityId = facilityId;
            // The request sends the facility id and the selected card's Id.
            expandChangeOwner.St.UcardKey = this.SelectedUcardSt.Id;

            //処理を実行
            yield return Singleton<G>.Instance.StartCoroutine(expandChangeOwner.Process(delegate (bool result) {
                // On a failed result nothing changes on screen, and the selection is kept.
                if (!result) {
                    return;
                }
                // The facility is reloaded by id from User.St; if it is gone, InitFacility returns
                // to ExpandIndex and nothing more is drawn.
                if (!InitFacility(facilityId)) {
                    return;
                }
                this.SelectedUcardSt = null;
                this.UpdateView();
                // The message names the card from NewUcardKey in the response, with its name and
                // level.
                var ownerUcard = User.St.GetUcard(expandChangeOwner.St.NewUcardKey);
                PopupArea.Instance.Show(string.Format(FormatText.EXPAND_FINISH_CHANGE_OWNER, ownerUcard.Name, ownerUcard.Level));
            }));
        }

        /// <summary>
        /// 解任処理
        /// </summary>
        public IEnumerator processRemoveOwner()
        {
            //解任したい施設のIDをサーバへ送る
            var expandRemoveOwner = new ExpandRemoveOwner();
            var facilityId = this.data.FacilityId;
            // Only the facility id is sent; no card is needed to remove the current one.
            expandRemoveOwner.St.FacilityId = facilityId;

            //処理を実行
            yield return Singleton<G>.Instance.StartCoroutine(expandRemoveOwner.Process(delegate (bool result) {
                if (!result) {
                    return;
                }
                if (!InitFacility(facilityId)) {
                    return;
                }
                this.SelectedUcardSt = null;
                this.UpdateView();
                PopupArea.Instance.Show(FormatText.EXPAND_FINISH_REMOVE_OWNER);
            }));
            yield return null;
        }

        private void RenderDotImage(GameObject cardImage, UserCardStructure ucard)
        {
            if (ucard == null) {
                return;
            }
            var abInfo = ucard.Card.DotImagesAssetBundleInfo;
            if (abInfo == null) {
                return;
            }
            var request = new AssetBundleRequestManager<Material>(abInfo);
            request.SetCallback((Material material) => {
                _SetUISpriteAnimation(cardImage, material, ucard);
                // The image is shown only after the material arrives, so it stays hidden when the
                // bundle info or material is missing.
                cardImage.SetActive(true);
            });

            Singleton<G>.Instance.StartCoroutine(request.Load(null, false, true));
        }

        private void _SetUISpriteAnimation(GameObject cardImage, Material material, UserCardStructure ucard)
        {
            // This runs later, from the load callback, so both the material and the card's bundle
            // info are checked again.
            if (material == null) {
                return;
            }

            CardStructure card = ucard.Card;
            var abInfo = card.DotImagesAssetBundleInfo;
            if (abInfo == null) {
                return;
            }

            SetUISpriteAnimation(cardImage, material, abInfo, card.MoveSetting.AttackWaitFrame, "wait");
            // The parent of the dot image, not the image, takes the card's MoveSetting center
            // position and magnification; z is unchanged.
            var p = cardImage.transform.parent.localPosition;
            p.x = card.MoveSetting.CenterPositionX;
            p.y = card.MoveSetting.CenterPositionY;
            cardImage.transform.parent.localPosition = p;
            cardImage.transform.parent.localScale = new Vector3(card.MoveSetting.UnitMagnification, card.MoveSetting.UnitMagnification, 1);
        }
    }
} // C
