/*
 * Shows the user's cards in a paged, flickable strip of eight and lets the user place them into
 * the five positions of a raid battle deck. initStart wires the list, flicker and master
 * controller, caches facility-assigned card ids, and calls UpdateView, which instantiates the
 * first page of card objects. Later page changes reuse those objects through reviewCard and
 * flickDrawItem, with the shared reinit flag choosing a full rebind or a light refresh. When
 * UseDragFunc is false a short tap places a card. When it is true a vertical drag carries a clone
 * onto one of five drop boxes. Both paths end in swapPTCard, which checks the battle-point cap and
 * asks the master controller to reload the deck view.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using C.Ucard.Object;
using C.Object;
using UIScripts;
using UIScripts.CommonParts;

namespace C
{
    public class UcardRaidOrganizehaveListController : UcardListBase
    {
        /// <summary>
        /// Filled once in initStart and not refreshed by UpdateView. Cards whose id is listed are
        /// drawn grayed and refused by both placement handlers.
        /// </summary>
        private List<string> facilityOwnerCardIds;

        #region 使用科目を記述

        #region inspectorからセットするオブジェクトなど
        public GameObject goMaster;
        public GameObject UcardZone;
        public GameObject EjectButton;
        private GameObject Ucard;

        public GameObject go_BoxColider;
        public GameObject DragUnit;
        public GameObject Unit;
        public UserBattleDeckStructure deck; //< 更新対象の部隊編成（nullのときは新規部隊編成） > 
        public GameObject PageSelecter;

        /// <summary>
        /// Zero-based current page, used only by the page-button handlers; maxPage is read by them
        /// but not assigned in this class.
        /// </summary>
        private int maxPage;
        private int page;

        public FlickList flicker;
        /// <summary>
        /// World positions of press and release; the tap and swipe tests compare only their x
        /// values against a 0.2 margin.
        /// </summary>
        private Vector3 touchPosition;
        private Vector3 touchRemovePosition;

        /// <summary>
        /// Chooses the input mode: true enables long-tap drag handling in OnUpdate, false makes a
        /// quick tap place the card via TouchRemove2.
        /// </summary>
        private bool UseDragFunc;
        private bool dragAndDropFlag;

        private bool tapState;
        private GameObject tapTarget;
        private GameObject tapObject;

        /// <summary>
        /// Card last pressed in tap mode, set by ViewLiteWindow and cleared on every tap-mode
        /// release in TouchRemove2.
        /// </summary>
        private GameObject TapCardObject;
        float startTime = 0f;
        float checkTime = 0f;
        private void countStart()
        {
            startTime = checkTime = Time.realtimeSinceStartup;
        }
        private void countCheck()
        {
            checkTime = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// Returns true when the time since countStart is at most the given threshold; the
        /// parameter hides the field of the same name. Example: countStart at 10.00 s, called at
        /// 10.15 s with 0.2 gives 0.15 &lt;= 0.2, so true and the touch counts as a quick tap.
        /// </summary>
        private bool countEnd(float checkTime) 
        {
            if (checkTime >= (Time.realtimeSinceStartup - startTime)) return true;
            return false;
        }
        
        #endregion

        #endregion

        TableListViewController listViewController;
        UcardRaidOrganizeController masterController;
        private Vector3 TouchPos;
        /// <summary>
        /// Backed by the global storage under a fixed key, so the value outlives this component;
        /// the getter's as-cast yields null if the stored object is not an UpdateDeck.
        /// </summary>
        private UpdateDeck updateDeck
        {
            set { Utility.G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
            get { return Utility.G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck; }
        }

		/// <summary>
		/// This getter and the two below delegate to masterController, so they only work after
		/// initStart has assigned it.
		/// </summary>
		private User getUser
		{
			get { return this.masterController.User; }
		}

        private UpdateDeck getUpdateDeck
        {
            get { return this.masterController.getUpdateDeck; }
        }

        private UserBattleDeckStructure getUserDeck
        {
            get { return this.masterController.getUserDeck; }
        }

        /// <summary>
        /// 読み込み処理が完了したか
        /// </summary>
        public bool ItemIsLoading()
        {
            // Returns true as soon as any listed card is still loading, false for an empty list.
            // Every listed object is expected to carry a GeneralCardObject.
            foreach (GameObject go in this.listViewController.GetGameObjects())
            {
                var ucard = go.GetComponent<GeneralCardObject>();

                if (ucard.CardRaw.IsLoading())
                {
                    return true;
                }
            }
            return false;
        }

        public override void AfterInit()
        {
            
        }

        public void initStart()
        {
            // listViewController and masterController must be set before UpdateView runs, because
            // the drawing code and the user getters read them.
            listViewController = UcardZone.GetComponent<TableListViewController>();
            this.DragStartFlickEvent(go_BoxColider);
            masterController = goMaster.GetComponent<UcardRaidOrganizeController>();

            flicker = this.transform.FindChild("FlickList/FlickList").GetComponent<FlickList>();
            // Each flick of the list runs reviewCard(object), which rebinds the recycled card
            // objects to the new page.
            flicker.Flicker += this.reviewCard;

            this.facilityOwnerCardIds = this.getUser.St.GetFacilityOwnerCardIds();

            UpdateView();
        }

        public override void UpdateView()
        {
            // Old card objects are cleared first so setUcards can instantiate a fresh first page.
            this.listViewController.ClearGameObjects();

            setupSortButtonObjects();
            StartCoroutine(setUcards());

            this.updateSortSelectImage(this.SortKey);

            this.SetUcardCountLabel(
                this.getUser.St.MaxUcardCount,
                this.getUser.St.CurrentUcardCount
            );
        }
        
        private IEnumerator setUcards()
        {
            // The same sort key and direction are used by reviewCard, so page indices computed
            // there match this list.
            List<Models.UserCardStructure> ucards = this.getUser.St.GetSortedUcards(this.SortKey, this.IsAsc);

            UIPanel palen = UcardZone.GetComponent<UIPanel>();
            Vector4 size = palen.clipRange;
            // 一時セット
            size.w = 170f;  //高さ       
            size.y = -65f;  //ｙ座標位置
            palen.clipRange = size;

            TableListViewController table = UcardZone.GetComponent<TableListViewController>();
            table.OffsetTop = -20f;
            table.OffsetLeft = -116f;
            table.ObjectHeight = 85f;
            table.ObjectWidth = 77.5f;

            GameObject flicBaseBox = this.flicker.BaseBox;
            flicker.BaseBox.transform.localScale = new Vector3(flicBaseBox.transform.localScale.x,size.w,flicBaseBox.transform.localScale.z);

            // Deck total and the outgoing card's points are taken once and shared by every
            // drawItem call, so all cards on the page are judged against one snapshot.
            int  totalDeckPt = this.getUserDeck.TotalBattlePt();
            int  outPt = this.swapBattlePT;

            this.IsShowEjectButton();
            flicker.ViewColumn = 8;

            // Page count is the ceiling of cards / 8. Example: 17 cards gives 17 / 8 = 2, and 2 *
            // 8 = 16 < 17, so maxIndex becomes 3. With no cards it stays 0.
            int maxIndex = ucards.Count / flicker.ViewColumn;
            if (maxIndex * flicker.ViewColumn < ucards.Count)
            {
                maxIndex++;
            }

            flicker.maxIndex = maxIndex;

            // Only the first page is instantiated; reviewCard later fills these same objects with
            // other pages' cards.
            for (int i = 0; i < ucards.Count && i < flicker.ViewColumn; i++)
            {
                Models.UserCardStructure ucard = ucards[i];
                if (ucard == null)
                {
                    continue;
                }

                // StartCoroutine runs drawItem up to its single final yield at once, so every card
                // is fully set up before reinit is set below.
                StartCoroutine(drawItem(ucard, totalDeckPt, outPt));
            }

            flicker.Pager.UpdateNowPageValue();
            // Tells later flickDrawItem calls that the objects are already bound, unless a flick
            // or sort resets it to false.
            reinit = true;

            yield return null;
        }

        private IEnumerator drawItem(Models.UserCardStructure ucard, int totalDeckPt, int outPt)
        {
          
            bool useCard = false;
            if (this.getUserDeck.IsPositionedUcard(ucard))
            {
                useCard = true;
            }

        // Each card is a new copy of the Unit prefab; unitLongTapEvent relies on this by matching
        // hit objects whose name contains Unit's name.
        GameObject go = this.GetInstantiate(this.Unit);
        int index = flicker.ListViewController.AddListGameObject(go);

        GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
        uo.Init(ucard.Card);
        StartCoroutine(uo.UpdateHide());

        uo.UCardStructure = ucard;
        uo.SortKey = this.ViewKey;

        uo.SetPosition(index, listViewController);
        uo.UpdateImage();
        uo.UpdateView();

        // A true result marks the card as grayed and skips the expedition and facility checks
        // below.
        bool ptin = uo.UpdatePartyImage(true);

            // In drag mode, a click places the card and a long tap calls unitLongTapEvent. In tap
            // mode, a press opens the lite window and TouchRemove2 decides whether it was a tap.
            if (this.UseDragFunc)
            {
                this.SetButtonEvent(go, "OnClick", this.gameObject, "onClickDeckUnit", true);
                this.SetLongTapButtonEvent(go, this.TapRunDragSecond, this.gameObject, "unitLongTapEvent", null);
            }
            else
            {
                SetButtonEvent(go, "OnPress", this.gameObject, "ViewLiteWindow", true);     
            }

            // Press and release on each card also reach TouchStart2 and TouchRemove2, which drive
            // drag start and tap detection.
            this.DragStartFlickEvent(go);

            UIButtonInteraction ubi = go.GetComponent<UIButtonInteraction>();
            if (ubi != null)
            {
                ubi.SE = string.Empty;
            }

            //ピックアップコストオーバー
            GameObject costOver = uo.AddSpParts.transform.FindChild("CostOver").gameObject;
            // Press and release on the cost-over overlay are routed to TouchStart and TouchRemove,
            // so a swipe across a grayed card still pages the list.
            this.addBtnMsgTouch(costOver);

            // True when swapping the selected deck card for this one would exceed the cap.
            // Example: total 100, outgoing 20, this card 30, DeckPt 105 gives 110 > 105, so over.
            bool over = this.checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt);

            bool paintGray = false;
            // The expedition and facility checks run only when the card is not already grayed for
            // party or cost, since any one reason is enough.
            if (!ptin && !over)
            {
                paintGray = getUser.St.HasCardGoneToExpedition(ucard.Id);

                if (!paintGray)
                {
                    paintGray = this.facilityOwnerCardIds.Contains(ucard.Id);
                }
            }

            if (ptin || over || paintGray)
            {
                uo.renderCostOverCard();
            }
            else
            {
                uo.hideCostOverCard();
            }
        
            // The base box is pinned to the zone's parent x and z with y = -113 after each card is
            // drawn.
            this.flicker.BaseBox.transform.localPosition = new Vector3(UcardZone.transform.parent.localPosition.x, -113f, UcardZone.transform.parent.localPosition.z);
            uo.visNoSelectText(over);
            yield return null;
        }

        private void initItemObj(GameObject go)
        {
        }

        bool reinit = false;
        /// <summary>
        /// Flick handler. Clearing reinit forces flickDrawItem to fully rebind each slot, because
        /// the slots now show a different page.
        /// </summary>
        public IEnumerator reviewCard(object flickList)
        {
            reinit = false;
            StartCoroutine(reviewCard());
            yield return null;
        }

        /// <summary>
        /// Fills the existing DrawZone children with the cards of flicker.index. Example: index 2
        /// with 8 columns shows sorted cards 16 to 23. Slots past the end of the list are hidden,
        /// and null entries leave the slot unchanged.
        /// </summary>
        public IEnumerator reviewCard()
        {
            FlickList flicker = this.flicker;
            int totalDeckPt = this.getUserDeck.TotalBattlePt();
            int outPt = this.swapBattlePT;

            this.IsShowEjectButton();
            int viewIndex = flicker.index * flicker.ViewColumn;

            System.Collections.Generic.List<Models.UserCardStructure> ucards = this.getUser.St.GetSortedUcards(this.SortKey, this.IsAsc);

            for (int i = 0; i < flicker.ViewColumn && i < flicker.DrawZone.transform.childCount; i++)
            {
                GameObject unit = flicker.DrawZone.transform.GetChild(i).gameObject;
                if (unit == null)
                {
                    continue;
                }

                int index = viewIndex + i;

                if (index >= ucards.Count)
                {
                    unit.SetActive(false);
                    continue;
                }

                Models.UserCardStructure ucard = ucards[index];
                if (ucard == null)
                {
                    continue;
                }

                // Each coroutine finishes before its yield, so reinit below is only set after all
                // slots are drawn.
                StartCoroutine(flickDrawItem(ucard, unit, totalDeckPt, outPt, i));
            }

            reinit = true;
            yield return null;
        }

        /// <summary>
        /// Same gray and cost logic as drawItem, but on a recycled slot. With reinit false the slot
        /// is rebound to the new card; with it true only the view and party image are refreshed.
        /// </summary>
        private IEnumerator flickDrawItem(Models.UserCardStructure ucard, GameObject unit, int totalDeckPt, int outPt, int idx)
        {
            bool useCard = false;
            if (this.getUserDeck.IsPositionedUcard(ucard))
            {
                useCard = true;
            }

            GeneralCardObject uo = unit.GetComponent<GeneralCardObject>();
            bool ptin = false;
            
            if (!reinit)
            {
                unit.SetActive(true);

                uo.Init(ucard.Card);
                StartCoroutine(uo.UpdateHide());

                uo.UCardStructure = ucard;
                uo.SetPosition(idx, listViewController);
                uo.SortKey = this.ViewKey;
                uo.UpdateImage();
                uo.UpdateView();

                ptin = uo.UpdatePartyImage(true);
            }
            else
            {
                
                uo.UpdateView();
                ptin = uo.UpdatePartyImage(true);
            }

            // The slot's collider is enabled again on every redraw, so it takes input once more.
            unit.GetComponent<BoxCollider>().enabled = true;

            bool over = this.checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt);

            bool paintGray = false;
            if (!ptin && !over)
            {
                paintGray = getUser.St.HasCardGoneToExpedition(ucard.Id);

                if (!paintGray)
                {
                    paintGray = this.facilityOwnerCardIds.Contains(ucard.Id);
                }
            }

            if (ptin || over || paintGray)
            {
                uo.renderCostOverCard();
            }
            else
            {
                uo.hideCostOverCard();
            }
            
            this.flicker.BaseBox.transform.localPosition = new Vector3(UcardZone.transform.parent.localPosition.x, -113f, UcardZone.transform.parent.localPosition.z);
            uo.visNoSelectText(over);
            yield break;
        }

        /// <summary>
        /// Adds two message components per call, sending TouchStart2 on press and TouchRemove2 on
        /// release; calling it twice on one object would send each message twice.
        /// </summary>
        private void DragStartFlickEvent(GameObject go)
        {
            UIButtonMessage pressMessage = go.AddComponent<UIButtonMessage>();
            pressMessage.target = this.gameObject;
            pressMessage.functionName = "TouchStart2";
            pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

            UIButtonMessage releaseMessage = go.AddComponent<UIButtonMessage>();
            releaseMessage.target = this.gameObject;
            releaseMessage.functionName = "TouchRemove2";
            releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        /// <summary>
        /// True from a press on a card until release, or until OnUpdate turns the press into a
        /// drag; TouchObject holds the pressed card during that time.
        /// </summary>
        bool dragTouch = false;
        GameObject TouchObject;
        public void TouchStart2(GameObject go)
        {
            // A second press while one is being tracked is ignored, and presses on the background
            // collider never start tracking.
            if(dragTouch == false)
            {
                if(go == go_BoxColider)
                {
                    return;
                }

                Vector3 v3 = Input.mousePosition;
                this.touchPosition = Camera.main.ScreenToWorldPoint(v3);
                dragTouch = true;
                TouchObject = go;

                // In tap mode the background collider is moved to y 40, z -700 and made 540 high
                // for the length of the press; TouchRemove2 puts it back to 0, 0 and 330.
                if(this.UseDragFunc == false)
                {
                    BoxCollider bc = go_BoxColider.GetComponent<BoxCollider>();

                    Vector3 pos = bc.center;
                    pos.y = 40f;
                    pos.z = -700f;
                    bc.center = pos;

                    Vector3 size = bc.size;
                    size.y = 540f;
                    bc.size = size;
                }
            }
        }

        /// <summary>
        /// Ends a press. In tap mode it restores the background collider, hides the lite window and
        /// treats the release as a tap on TapCardObject when it was short and nearly still. Drag
        /// mode only clears the press state here.
        /// </summary>
        public void TouchRemove2(GameObject go)
        {
            if(this.UseDragFunc == false)
            {
                if(go != go_BoxColider)
                {
                    #region 複数タッチ抑制
                    // With exactly one touch that has not ended, the method returns early and
                    // leaves dragTouch and the enlarged collider as they are.
                    if (Input.touchCount == 1)
                    {
                        for (int i = 0; i < Input.touchCount; i++)
                        {
                            if (Input.GetTouch(i).phase != TouchPhase.Ended)
                            {
                                return;
                            }
                        }
                    }
                    #endregion
                }

                BoxCollider bc = go_BoxColider.GetComponent<BoxCollider>();

                Vector3 pos = bc.center;
                pos.y = 0f;
                pos.z = 0f;
                bc.center = pos;

                Vector3 size = bc.size;
                size.y = 330f;
                bc.size = size;

                goMaster.SendMessage("offLiteWindow");

                Vector3 v3 = Input.mousePosition;
                touchRemovePosition = Camera.main.ScreenToWorldPoint(v3);

                // The tap test needs the release x within 0.2 of the press x and at most 0.2 s
                // since ViewLiteWindow. Example: press at x 1.00 and release at 1.15 passes, while
                // 1.25 fails.
                if (!(this.touchPosition.x - 0.2f > this.touchRemovePosition.x) && !(this.touchPosition.x + 0.2f < this.touchRemovePosition.x))
                {
                    if (countEnd(0.2f))
                    {
                        if (TapCardObject != null)
                        {
                            this.onClickDeckUnit(TapCardObject);
                        }
                    }
                }

                TapCardObject = null;
            }      

            dragTouch = false;
            TouchObject = null;
        }
        /// <summary>
        /// Shows the lite window for the pressed card and starts the timer that TouchRemove2 checks
        /// when it decides between a tap and a slide.
        /// </summary>
        public void ViewLiteWindow(GameObject go)    //ライトウィンドウ表示
        {
            UserCardStructure ucs = go.GetComponent<GeneralCardObject>().UCardStructure;
            if (ucs != null)
            {
                this.goMaster.SendMessage("ShowLiteWindow", ucs);
            }

            this.countStart();
            this.TapCardObject = go;
        }
        public void HideLiteWindow(GameObject go)
        {
            UserCardStructure ucs = go.GetComponent<GeneralCardObject>().UCardStructure;

            if (ucs != null)
            {
                this.goMaster.SendMessage("HideLiteWindow", ucs);
            }
        }

        /// <summary>
        /// Starts a drag. It ignores multi-touch and casts a 3D physics ray under the pointer. If
        /// the hit is a card copy, it clones it as "moveItem" under DragAndDrop, disables the
        /// clone's message components, shows the lite window and turns off the flick scroll
        /// collider. Any other hit only hides the window.
        /// </summary>
        public void unitLongTapEvent()
        {
            RaycastHit hit;
            GameObject hitObj = null;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if(Input.touchCount >= 2)
            {
                return;
            }
            
            if (Physics.Raycast(ray.origin, ray.direction * 30, out hit) && hit.collider != null)
            {
                hitObj = hit.collider.gameObject;
                            
                // Any clone from an earlier drag is destroyed first, so at most one dragged copy
                // is tracked in tapTarget.
                this.tapObject = null;                      
                if (this.tapTarget != null)
                {
                    DestroyImmediate(this.tapTarget);
                }
                
                this.tapTarget = null;
                if (hitObj && hitObj.name.Contains(Unit.name))
                {
                    this.tapObject = hitObj;

                    if (this.gameObject.transform.parent.transform.Find("DragAndDrop").childCount > 0)
                    {
                        Transform itmchg = this.gameObject.transform.parent.transform.Find("DragAndDrop").FindChild("moveItem");
                        if (itmchg != null)
                        {
                            Destroy(itmchg.gameObject);
                        }
                    }

                    GameObject temHitobj = Instantiate(hitObj) as GameObject;
                    temHitobj.name = "moveItem";

                    temHitobj.transform.parent = this.gameObject.transform.parent.transform.Find("DragAndDrop");
                    temHitobj.transform.localScale = new Vector3(1f, 1f, 1f);
                    // The depth passed is -camera z, which maps the pointer onto the world z = 0
                    // plane for a camera on the negative z side. The clone is then placed at z -3.
                    Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    temHitobj.transform.position = new Vector3(pos.x, pos.y, -3);

                    // The clone is a copy of a card, so its click and long-tap messages are
                    // disabled to keep it from firing this controller's handlers again.
                    UIButtonMessage[] uibms = temHitobj.GetComponents<UIButtonMessage>();
                    foreach (UIButtonMessage item in uibms)
                    {
                        item.enabled = false;
                    }

                    UILongTapButtonMessage[] uilongbms = temHitobj.GetComponents<UILongTapButtonMessage>();
                    foreach (UILongTapButtonMessage item in uilongbms)
                    {
                        item.enabled = false;
                    }
                    this.tapTarget = temHitobj;

                    this.dragAndDropFlag = true;

                    // ライトテキストウィンド表示
                    UserCardStructure ucs = hitObj.GetComponent<GeneralCardObject>().UCardStructure;
                                        
                    // Pressing the lite-window button path again is avoided: ShowLiteWindow is
                    // sent directly with the card's data while HitGuardOn is sent to the master
                    // controller.
                    TouchPos = Input.mousePosition;
                    this.goMaster.SendMessage("ShowLiteWindow", ucs);

                    ((Transform)this.flicker.transform.FindChild("ScrollBox/BoxCollider")).gameObject.SetActive(false); ;

                    this.masterController.SendMessage("HitGuardOn");
                }
                else
                {
                    this.goMaster.SendMessage("HideLiteWindow");
                }
            }
        }


        /// <summary>
        /// Update 処理。
        /// </summary>
        public override void OnUpdate()
        {
            // Runs the drag only in drag mode and ignores frames with two or more touches. Step
            // one turns a vertical move into a drag, step two resolves the drop on mouse-up, and
            // step three makes the clone follow the pointer.
            if (this.UseDragFunc == false)
            {
                return;
            }

            if (Input.touchCount >= 2)
            {
                return;
            }

            if (dragTouch == true && TouchObject != null)
            {
                Vector3 v3 = Input.mousePosition;
                this.touchRemovePosition = Camera.main.ScreenToWorldPoint(v3);
                // x and z are copied from the press point so only vertical movement counts,
                // leaving horizontal motion to the flicker. Example: press y 0.00, now y 0.06
                // gives distance 0.06 > 0.05, so the drag starts.
                touchRemovePosition.x = touchPosition.x;
                touchRemovePosition.z = touchPosition.z;

                float norm = Vector3.Distance(this.touchPosition, this.touchRemovePosition);
                if (norm > 0.05f)
                {
                    unitLongTapEvent();
                    dragTouch = false;
                }
            }

            if (this.dragAndDropFlag == false)
            {
                return;
            }

            if (this.tapTarget != null)
            {
                this.tapState = true;
            }

            if (Input.GetMouseButtonUp(0))
            {              
                if (this.tapTarget == null)
                {
                    return;
                }

                if (this.dragAndDropFlag == false)
                {
                    return;
                }

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // Drop targets are found with a 2D ray, so the drop boxes need 2D colliders, while
                // the card pick in unitLongTapEvent uses 3D physics.
                RaycastHit2D hit2D = Physics2D.GetRayIntersection(ray, Mathf.Infinity);

                GameObject dropBox1 = this.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox1").gameObject;
                GameObject dropBox2 = this.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox2").gameObject;
                GameObject dropBox3 = this.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox3").gameObject;
                GameObject dropBox4 = this.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox4").gameObject;
                GameObject dropBox5 = this.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox5").gameObject;
                // Drop boxes 1 to 5 map to deck positions 0 to 4. A release anywhere else,
                // including back over the card pool, changes nothing.
                if (hit2D.collider != null && hit2D.collider.transform == dropBox1.transform) //レイのヒットしたオブジェクトが、指定したオブジェクトと同じだった場合
                {
                    this.onClickDeckUnit(this.tapObject,0);
                }

                else if (hit2D.collider != null && hit2D.collider.transform == dropBox2.transform) //レイのヒットしたオブジェクトが、指定したオブジェクトと同じだった場合
                {
                    this.onClickDeckUnit(this.tapObject,1);
                }

                else if (hit2D.collider != null && hit2D.collider.transform == dropBox3.transform) //レイのヒットしたオブジェクトが、指定したオブジェクトと同じだった場合
                {
                    this.onClickDeckUnit(this.tapObject,2);

                }

                else if (hit2D.collider != null && hit2D.collider.transform == dropBox4.transform) //レイのヒットしたオブジェクトが、指定したオブジェクトと同じだった場合
                {
                    this.onClickDeckUnit(this.tapObject,3);

                }
                else if (hit2D.collider != null && hit2D.collider.transform == dropBox5.transform) //レイのヒットしたオブジェクトが、指定したオブジェクトと同じだった場合
                {
                    this.onClickDeckUnit(this.tapObject,4);

                }else {
                    // プール内
                }

                // Cleanup runs for every mouse-up during a drag, whether or not a box was hit: the
                // clone goes, scrolling is enabled again and HitGuardOff is sent.
                this.tapState = false;
                Destroy(this.tapTarget);
                this.dragAndDropFlag = false;

                ((Transform)this.flicker.transform.FindChild("ScrollBox/BoxCollider")).gameObject.SetActive(true); ;
                this.goMaster.SendMessage("HideLiteWindow");

                this.masterController.SendMessage("HitGuardOff");
            }

            if (this.tapState)
            {
                if (this.tapTarget != null)
                {

                    Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    // The clone keeps the z it was given at creation and follows only the
                    // pointer's x and y.
                    this.tapTarget.transform.position = new Vector3(pos.x, pos.y, this.tapTarget.transform.position.z);


                }
                else
                {
                    this.tapState = false;
                }
            }
        }

        /// <summary>
        /// Rebinds the current page's existing objects for the new sort without instantiating them
        /// again.
        /// </summary>
        public override void UpdateViewForSort()
        {
            reinit = false;
            StartCoroutine(reviewCard());
        }

        /// <summary>
        /// 解除ボタン無効化
        /// </summary>
        public void resetEjectButton()
        {
            this.EjectBtnAct(false);
        }

        /// <summary>
        /// 解除ボタンの表示
        /// </summary>
        public void IsShowEjectButton()
        {
            // The eject button is enabled as follows. With no selected position, at least two of
            // positions 0 to 4 must be filled, e.g. positions 0 and 3 filled gives 2, so enabled.
            // A selected leader position or a selected empty position disables it. Any other
            // selected position enables it.
            bool ejectFlag = true;

            if (this.getUpdateDeck.SelectedDeckUcardPosition < 0)
            {
                // 編成位置が設定されていない場合は、解除可能なUカードが 2種類以上セットされて
                // いるとき、ピックアップカードの外し方を問わず解除できる

                int sum = 0;
                for (int i = 0; i < 5; i++)
                {
                    if (this.getUserDeck.IsPositioned(i))
                    {
                        sum++;
                    }
                }

                if (sum < 2)
                {
                    ejectFlag = false;
                }
            }
            else if (this.getUserDeck.IsLeaderPosKey(this.getUpdateDeck.SelectedDeckUcardPosition))
            {
                // ピックアップカードは常に表示しておく
                ejectFlag = false;
            }
            else if (!this.getUserDeck.IsPositioned(this.getUpdateDeck.SelectedDeckUcardPosition))
            {
                ejectFlag = false;
            }
            else
            {
                ejectFlag = true;
            }

            this.EjectBtnAct(ejectFlag);
        }

        private void EjectBtnAct(bool vis)
        {
            // A disabled button loses its collider, shows the gray tab sprite and has its label at
            // half alpha.
            this.EjectButton.GetComponent<BoxCollider>().enabled = vis;
            this.EjectButton.transform.FindChild("Tab").gameObject.GetComponent<UISprite>().spriteName = vis ? "UcardTab_On" : "UcardTab_Gray";
            this.EjectButton.transform.FindChild("name").gameObject.GetComponent<UILabel>().color = new Color(1f, 1f, 1f, vis ? 1f : 0.5f);
        }

        /// <summary>
        /// Battle points of the deck card currently selected for replacement, or 0 when none is
        /// selected. This is the amount that leaves the deck when another card takes its place.
        /// </summary>
        private int swapBattlePT
        {
            get
            {
                int swapPT = 0;
                UserCardStructure swapCard = this.getUpdateDeck.GetSelectedRaidUcard();
                if (swapCard != null)
                {
                    swapPT = swapCard.BattlePt;
                }
                return swapPT;
            }
        }

        /// <summary>
        /// The test is strict, so reaching the cap exactly is allowed. Example: 100 - 20 + 25 = 105
        /// against DeckPt 105 is not over.
        /// </summary>
        private bool checkReplaceBattlePTOver(int totalPT, int outPT, int inPT)
        {
            bool over = false;
            if (totalPT - outPT + inPT > this.getUserDeck.DeckPt)
            {
                over = true;
            }
            return over;
        }

        // *******************************************************************
        // イベント
        // *******************************************************************

        // 解除
        private void onClickEject()
        {
            // Nothing is ejected while the deck is on an expedition; a popup explains instead.
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION, null);
                return;
            }

            SoundManager.Instance.PlaySE("SE012");

            // The target is the selected position when it is not the leader's. Otherwise positions
            // 4 down to 0 are scanned for the last filled non-leader slot. If none is found, the
            // selected position is used when it is not the leader's. A result of -1 changes
            // nothing.
            int pos = -1;
            if (this.getUpdateDeck.SelectedDeckUcardPosition != -1)
            {
                // 編成箇所が指定されていて、かつピックアップカードでない場合は、
                // その編成箇所を優先して解除対象にする
                if (!this.getUserDeck.IsLeaderPosKey(this.getUpdateDeck.SelectedDeckUcardPosition))
                {
                    pos = this.getUpdateDeck.SelectedDeckUcardPosition;
                }
            }

            if (pos == -1)
            {
                // 5番目から逆に探索する。ピックアップカード以外で最後にセットされているカードを
                // 優先して解除するようにしたいが、念の為、ピックアップカード以外がセットされていない
                // 場合は、どのような方式でＵカードがセットされているかチェックしないようにした。
                bool find = false;
                for (int i = 4; i > -1 && !find; i--)
                {
                    if (this.getUserDeck.IsPositioned(i)
                        && !this.getUserDeck.IsLeaderPosKey(i))
                    {
                        find = true;
                        pos = i;
                        break;
                    }
                }
                if (!find && !this.getUserDeck.IsLeaderPosKey(this.getUpdateDeck.SelectedDeckUcardPosition))
                {
                    pos = this.getUpdateDeck.SelectedDeckUcardPosition;
                }
            }

            if (pos != -1)
            {
                // The user's stored deck is updated and the request data cleared before the view
                // reloads the freed position.
                this.getUserDeck.UnsetUcard(pos);
                this.getUser.St.UpdateDeck(this.getUserDeck);

                this.getUpdateDeck.updateRequestData(null);

                this.updateDeckView(pos);
            }
        }

        // unit表示場所クリック
        private void onClickDeckUnit(GameObject go)
        {
            // Taps are ignored while a drag clone exists. The two-argument overload has no such
            // guard, because it is called in the middle of a drag.
            if (this.tapTarget != null)
                return;

            GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
            UserCardStructure currentCard = uo.UCardStructure;

            //所属している編成が他の用途で使用中の場合はイベント作動しない
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION, null);
                return;
            }

            //所属しているカードが他の用途で使用中の場合はイベント作動しない
            if (this.getUser.St.HasCardGoneToExpedition(currentCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_GONE_TO_EXPEDITION, null);
                return;
            }

            //設備設定されているカードはイベント作動しない
            if (this.facilityOwnerCardIds.Contains(currentCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY, null);
                return;
            }

            UserCardStructure beforeCard = null;

            // デフォルトは、上位からの整合性チェック時に指定されたＵカード編成位置
            int pos = this.getUpdateDeck.SelectedDeckUcardPosition;

            if (this.getUpdateDeck.SelectedDeckUcardPosition < 0)
            {
                // 編成位置が設定されていない場合は先着順に空きを探す
                bool find = false;
                for (int i = 0; i < 5 && !find; i++)
                {
                    if (!this.getUserDeck.IsPositioned(i))
                    {
                        find = true;
                        pos = i;
                        break;
                    }
                }
                if (!find)
                {
                    return;
                }
            }
            else
            {
                // 対象位置に配置中／配置候補Ｕカード
                beforeCard = this.getUserDeck.GetUcardByPosKey(pos);
            }
            SoundManager.Instance.PlaySE("SE010");

            swapPTCard(pos, currentCard, beforeCard);
        }

        // ピックアップカードの装着・脱着 
        private void onClickDeckUnit(GameObject go, int idx)
        {
            // Drop handler: idx is the deck position of the drop box. It applies the same
            // expedition and facility refusals as the tap path, then swaps out whatever card holds
            // that position.
            GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
            UserCardStructure currentCard = uo.UCardStructure;
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }
            if (this.getUser.St.HasCardGoneToExpedition(currentCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_GONE_TO_EXPEDITION);
                return;
            }
            if (facilityOwnerCardIds.Contains(currentCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY);
                return;
            }
            UserCardStructure beforeCard = this.getUserDeck.GetUcardByPosKey(idx);

            swapPTCard(idx, currentCard, beforeCard);
        }

        /// <summary>
        /// Puts inCard at index when the cap allows it. The method only continues when
        /// GetUcardPosIndex returns 999 for inCard; any other value returns without a change or a
        /// view reload. OutCard's points are subtracted in the cap test, so a heavier card can
        /// replace a lighter one up to DeckPt.
        /// </summary>
        private void swapPTCard(int index, UserCardStructure inCard, UserCardStructure OutCard)
        {
            int OutBattlePt = 0;
            bool eject = false;
            int inIndex = this.getUserDeck.GetUcardPosIndex(inCard);
            if (OutCard != null)
            {
                if (inIndex != 999)
                {
                    return;
                }
                OutBattlePt = OutCard.BattlePt;
            }
            else
            {
                if (inIndex != 999)
                {
                    return;
                }
                // With nothing in the target slot, nothing goes out, so the cap test adds the
                // incoming card's Pt to the current total.
                OutBattlePt = 0;
            }

            int totalDeckPt = this.getUserDeck.TotalBattlePt();

            bool over = this.checkReplaceBattlePTOver(totalDeckPt, OutBattlePt, inCard.BattlePt);

            // In both branches the deck view at index is reloaded; when the cap is exceeded the
            // deck is left as it was.
            if (!over)
            {
                if (eject)
                {
                    this.getUpdateDeck.SelectedDeckUcardPosition = inIndex;
                    this.onClickEject();
                }

                // The deck is changed and the request data cleared, but unlike onClickEject the
                // user's stored deck is not updated here.
                this.getUserDeck.SetUcard(index, inCard);
                this.getUpdateDeck.updateRequestData(null);
                this.updateDeckView(index);
            }
            else
            {
                this.updateDeckView(index);
            }
        }

        // 部隊編成ビュー更新処理
        private void updateDeckView(int ind)
        {
            // The master controller performs the actual redraw of the given deck position.
            this.masterController.reloadFunc(ind);
        }






        private void nowPageValue()         //現在のページ値
        {
            // Shows a one-based page number, e.g. page 0 of 3 displays "1/3".
            this.PageSelecter.transform.FindChild("value").GetComponent<UILabel>().text = (page + 1) + "/" + maxPage;
        }

        /// <summary>
        /// Moving onto the last page disables Next and End. Otherwise, leaving page 0 enables Back
        /// and Top. It then slides the list left and redraws it.
        /// </summary>
        private void nextPage()             //ネクストボタン押下
        {
            int buf = page + 1;
            if (buf < maxPage)
            {
                if (buf == maxPage - 1)
                {
                    offArrowButton(this.PageSelecter.transform.FindChild("BtnNext").gameObject);
                    offArrowButton(this.PageSelecter.transform.FindChild("BtnEnd").gameObject);
                }
                else if (page == 0)
                {
                    onArrowButton(this.PageSelecter.transform.FindChild("BtnBack").gameObject);
                    onArrowButton(this.PageSelecter.transform.FindChild("BtnTop").gameObject);
                }

                page = buf;

                this.nowPageValue();//今のページ値更新
                StartCoroutine(listTweenMove(1));
            }
        }

        private void backPage()             //バックボタン押下
        {
            // Mirror of nextPage: reaching page 0 disables Back and Top, otherwise leaving the
            // last page enables Next and End. The list then slides right.
            int buf = page - 1;
            if (buf > -1)
            {
                if (buf == 0)
                {
                    offArrowButton(this.PageSelecter.transform.FindChild("BtnBack").gameObject);
                    offArrowButton(this.PageSelecter.transform.FindChild("BtnTop").gameObject);
                }
                else if (page == maxPage - 1)
                {
                    onArrowButton(this.PageSelecter.transform.FindChild("BtnNext").gameObject);
                    onArrowButton(this.PageSelecter.transform.FindChild("BtnEnd").gameObject);
                }

                page = buf;

                this.nowPageValue();//今のページ値更新
                StartCoroutine(listTweenMove(-1));
            }
        }

        private void endPage()              //エンドボタン押下
        {
            // Jumps straight to the last page and sets all four arrows at once, instead of
            // switching only the pair at the edge.
            if (page < maxPage - 1)
            {
                offArrowButton(this.PageSelecter.transform.FindChild("BtnNext").gameObject);//次へ矢印ボタン無効
                offArrowButton(this.PageSelecter.transform.FindChild("BtnEnd").gameObject);//最後へ矢印ボタン無効
                onArrowButton(this.PageSelecter.transform.FindChild("BtnBack").gameObject);//戻る矢印ボタン有効
                onArrowButton(this.PageSelecter.transform.FindChild("BtnTop").gameObject);//最初へ矢印ボタン有効

                page = maxPage - 1;

                this.nowPageValue();//今のページ値更新
                StartCoroutine(listTweenMoveEx(1));
            }
        }

        private void topPage()              //トップボタン押下
        {
            // Jumps straight to page 0, disabling Back and Top and enabling Next and End.
            if (page > 0)
            {
                offArrowButton(this.PageSelecter.transform.FindChild("BtnBack").gameObject);//戻る矢印ボタン無効
                offArrowButton(this.PageSelecter.transform.FindChild("BtnTop").gameObject);//最初へ矢印ボタン無効
                onArrowButton(this.PageSelecter.transform.FindChild("BtnNext").gameObject);//次へ矢印ボタン有効
                onArrowButton(this.PageSelecter.transform.FindChild("BtnEnd").gameObject);//最後へ矢印ボタン有効

                page = 0;

                this.nowPageValue();//今のページ値更新
                StartCoroutine(listTweenMoveEx(-1));
            }
        }

        /// <summary>
        /// Slides the zone out by 330 * mov over 0.25 s, redraws through reviewCard, then snaps it
        /// to the opposite side and slides it back to 0. Example: mov 1 goes to -330, jumps to +330
        /// and returns, so the new page enters from the right. The cards shown come from
        /// flicker.index, not from page.
        /// </summary>
        private IEnumerator listTweenMove(int mov)
        {
            Vector3 pos = this.UcardZone.transform.localPosition;
            pos.x = 0f;
            this.UcardZone.transform.localPosition = pos;
            iTween.MoveTo(this.UcardZone, iTween.Hash("x",-330f * mov, "time", 0.25f, "islocal", true));

            SoundManager.Instance.PlaySE("SE012");
            yield return StartCoroutine(this.reviewCard());
            // reviewCard finishes within about one frame, so this jump happens soon after the
            // outgoing tween starts rather than after its 0.25 s.
            pos.x = 330f * mov;
            this.UcardZone.transform.localPosition = pos;
            iTween.MoveTo(this.UcardZone, iTween.Hash("x", 0f, "time", 0.25f, "islocal", true));
        }
        /// <summary>
        /// Runs the same slide, redraw and return sequence as listTweenMove; it is used for the
        /// jumps to the first and last page.
        /// </summary>
        private IEnumerator listTweenMoveEx(int mov)
        {
            Vector3 pos = this.UcardZone.transform.localPosition;
            pos.x = 0f;
            this.UcardZone.transform.localPosition = pos;
            iTween.MoveTo(this.UcardZone, iTween.Hash("x", -330f * mov, "time", 0.25f, "islocal", true));

            SoundManager.Instance.PlaySE("SE012");
            yield return StartCoroutine(this.reviewCard());
            pos.x = 330f * mov;
            this.UcardZone.transform.localPosition = pos;
            iTween.MoveTo(this.UcardZone, iTween.Hash("x", 0f, "time", 0.25f, "islocal", true));
        }

        private void offArrowButton(GameObject go)              //矢印ボタン無効
        {
            // A disabled arrow loses its collider so it cannot be pressed, and its image drops to
            // half alpha.
            go.GetComponent<BoxCollider>().enabled = false;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 0.50f);
        }

        private void onArrowButton(GameObject go)               //矢印ボタン有効
        {
            go.GetComponent<BoxCollider>().enabled = true;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 1f);
        }
        
        // 指を押したときOK
        public void TouchStart()
        {
            // Records the press point for the swipe test in TouchRemove. It is reached through the
            // cost-over overlays wired by addBtnMsgTouch.
            Vector3 v3 = Input.mousePosition;
            this.touchPosition = Camera.main.ScreenToWorldPoint(v3);
        }

        // 指を話したときOK
        public void TouchRemove()
        {
            Vector3 v3 = Input.mousePosition;
            this.touchRemovePosition = Camera.main.ScreenToWorldPoint(v3);

            // A move of more than 0.2 world units to the left turns to the next page, and to the
            // right the previous page. Example: press x 1.0, release 0.7 calls nextPage.
            if (this.touchPosition.x - 0.2f > this.touchRemovePosition.x)
            {
                this.nextPage();
            }

            if (this.touchPosition.x + 0.2f < this.touchRemovePosition.x)
            {
                this.backPage();
            }
        }
        
        /// <summary>
        /// Adds press and release messages to this controller, one component each, so the overlay
        /// forwards swipes to TouchStart and TouchRemove.
        /// </summary>
        private void addBtnMsgTouch( GameObject go)
        {
            UIButtonMessage pressMessage = go.AddComponent<UIButtonMessage>();
            pressMessage.target = this.gameObject;
            pressMessage.functionName = "TouchStart";
            pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

            UIButtonMessage releaseMessage = go.AddComponent<UIButtonMessage>();
            releaseMessage.target = this.gameObject;
            releaseMessage.functionName = "TouchRemove";
            releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
        }
    }
}
