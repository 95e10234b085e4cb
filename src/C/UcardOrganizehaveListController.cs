/*
 * Shows the user's owned cards in a paged, flickable grid next to a five-slot battle deck, and
 * lets the player put a card into the deck by tapping it or by long-pressing and dragging it onto
 * one of five drop boxes. initStart wires the list, the flick callback and the owner controller,
 * then UpdateView builds the first page of eight card objects; later flicks call reviewCard, which
 * rebinds those same objects to the cards of the new page. A card gets the cost-over overlay when
 * it is in the party, when it would push the deck's battle points past DeckPt, when it is on
 * expedition, or when it is assigned to a facility. Deck edits go through swapPTCard or
 * onClickEject, which write the deck and ask the owner controller to reload the changed slot,
 * while OnUpdate moves the dragged copy each frame and tests the drop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using UIScripts.CommonParts;
using C.Object;
using C.Ucard.Object;

namespace C
{
    public class UcardOrganizehaveListController : UcardListBase
    {
        /// <summary>
        /// Ids of cards assigned to a facility, read once in initStart; used both to overlay cards
        /// and to refuse them in onClickDeckUnit.
        /// </summary>
        private List<string> facilityOwnerCardIds;
        public GameObject goMaster;
        public GameObject UcardZone;
        public GameObject EjectButton;
        private GameObject Ucard;
        public GameObject go_BoxColider;
        public GameObject DragUnit;
        public GameObject Unit;
        public UserBattleDeckStructure deck;
        public GameObject PageSelecter;
        /// <summary>
        /// page is zero-based and maxPage is a page count, so nowPageValue shows page + 1 over
        /// maxPage.
        /// </summary>
        private int maxPage;
        private int page;
        public FlickList flicker;
        /// <summary>
        /// World-space press and release points, shared by both touch handler pairs and by
        /// OnUpdate's drag detection.
        /// </summary>
        private Vector3 touchPosition;
        private Vector3 touchRemovePosition;
        /// <summary>
        /// Picks the interaction mode: when true, cards take click and long-tap events and OnUpdate
        /// runs drag and drop; when false, pressing a card opens the lite window and a quick
        /// release counts as a tap.
        /// </summary>
        private bool UseDragFunc;
        /// <summary>
        /// Set when a long tap spawns the floating copy; OnUpdate skips the drop logic until it is
        /// set and clears it on release.
        /// </summary>
        private bool dragAndDropFlag;
        private bool tapState;
        /// <summary>
        /// The floating copy being dragged; while it exists the tap path in onClickDeckUnit ignores
        /// taps.
        /// </summary>
        private GameObject tapTarget;
        /// <summary>
        /// The original list card under the long tap; its card data is what a drop places into the
        /// deck.
        /// </summary>
        private GameObject tapObject;
        /// <summary>
        /// Card pressed in non-drag mode, kept so that a short, still release in TouchRemove2 can
        /// place it.
        /// </summary>
        private GameObject TapCardObject;
        private float startTime;
        private float checkTime;
        private TableListViewController listViewController;
        private UcardOrganizeController masterController;
        private Vector3 TouchPos;
        /// <summary>
        /// flickDrawItem reads this: false means a reused object must be fully rebound to a new
        /// card, true means it only refreshes. The flick callback and UpdateViewForSort clear it
        /// first; the paging tweens call reviewCard as it stands.
        /// </summary>
        private bool reinit;
        /// <summary>
        /// True from a press on a card until its release, or until OnUpdate turns the press into a
        /// drag; while set, another press cannot overwrite touchPosition.
        /// </summary>
        private bool dragTouch;
        private GameObject TouchObject;

        /// <summary>
        /// Both fields get the same timestamp; countEnd measures from startTime.
        /// </summary>
        private void countStart()
        {
            startTime = checkTime = UnityEngine.Time.realtimeSinceStartup;
        }

        private void countCheck()
        {
            checkTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// True when the time since startTime is at most the given limit; the parameter, not the
        /// field of the same name, is the limit. Example: pressed at 10.00 s, checked at 10.15 s
        /// with 0.2 gives 0.15 &lt;= 0.2, true; checked at 10.30 s gives false.
        /// </summary>
        private bool countEnd(float checkTime)
        {
            if (checkTime >= UnityEngine.Time.realtimeSinceStartup - startTime) return true;
            return false;
        }

        /// <summary>
        /// Reads and writes the deck update object kept in the global storage under a fixed key,
        /// apart from getUpdateDeck, which comes from the owner controller.
        /// </summary>
        private Models.UpdateDeck updateDeck
        {
            get
            {
                return Utility.Singleton<Utility.G>.Instance.Storage.Get("SceneChangeDefferedApi") as Models.UpdateDeck;
            }
            set
            {
                Utility.Singleton<Utility.G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
            }
        }

        private Models.User getUser
        {
            get
            {
                return masterController.User;
            }
        }

        private Models.UpdateDeck getUpdateDeck
        {
            get
            {
                return masterController.getUpdateDeck;
            }
        }

        private Models.UserBattleDeckStructure getUserDeck
        {
            get
            {
                return masterController.getUserDeck;
            }
        }

        /// <summary>
        /// True while any list object's card is still loading. Every list object must carry a
        /// GeneralCardObject, or the component lookup yields null and the call throws.
        /// </summary>
        public bool ItemIsLoading()
        {
            foreach (var item in listViewController.GetGameObjects())
            {
                var cardObject = item.GetComponent<C.Ucard.Object.GeneralCardObject>();
                if (cardObject.CardRaw.IsLoading()) return true;
            }
            return false;
        }

        public override void AfterInit()
        {
        }

        /// <summary>
        /// masterController and listViewController must be set before UpdateView, because getUser
        /// and setUcards read them. Giving go_BoxColider the press and release forwarding means
        /// background releases also reach TouchRemove2, while TouchStart2 ignores background
        /// presses.
        /// </summary>
        public void initStart()
        {
            listViewController = UcardZone.GetComponent<TableListViewController>();
            DragStartFlickEvent(go_BoxColider);

            masterController = this.goMaster.GetComponent<UcardOrganizeController>();
            flicker = transform.FindChild("FlickList/FlickList").GetComponent<global::UIScripts.CommonParts.FlickList>();
            // Each flick runs reviewCard(object), which redraws the shown objects for the new page
            // index.
            flicker.Flicker += reviewCard;
            facilityOwnerCardIds = getUser.St.GetFacilityOwnerCardIds();

            this.UpdateView();
        }

        /// <summary>
        /// setUcards has no yield before its final line, so StartCoroutine builds the whole first
        /// page before the sort image and count label update.
        /// </summary>
        public override void UpdateView()
        {
            this.listViewController.ClearGameObjects();
            this.setupSortButtonObjects();
            StartCoroutine(setUcards());

            updateSortSelectImage(SortKey);
            SetUcardCountLabel(getUser.St.MaxUcardCount, getUser.St.CurrentUcardCount);
        }

        private IEnumerator setUcards()
        {
            // Cards come sorted by the base class's SortKey and IsAsc; reviewCard re-reads the
            // same sorted list so page indexes line up.
            var ucards = getUser.St.GetSortedUcards(SortKey, IsAsc);
            var palen = UcardZone.GetComponent<UIPanel>();
            // Fixes the clip window and the cell layout; the flick base box is then scaled to the
            // clip height of 170 so the two match.
            var size = palen.clipRange;
            size.w = 170f;
            size.y = -65f;
            palen.clipRange = size;
            var table = UcardZone.GetComponent<TableListViewController>();
            table.OffsetTop = -20f;
            table.OffsetLeft = -116f;
            table.ObjectHeight = 85f;
            table.ObjectWidth = 77.5f;
            var flicBaseBox = flicker.BaseBox;
            flicker.BaseBox.transform.localScale = new UnityEngine.Vector3(flicBaseBox.transform.localScale.x, size.w, flicBaseBox.transform.localScale.z);

            int totalDeckPt = getUserDeck.TotalBattlePt();
            int outPt = this.swapBattlePT;
            IsShowEjectButton();
            // Eight cards per page. Page count is a ceiling: 20 cards gives 20 / 8 = 2, and 2 * 8
            // = 16 < 20 raises it to 3; 0 cards gives 0.
            flicker.ViewColumn = 8;
            int maxIndex = ucards.Count / flicker.ViewColumn;
            if (maxIndex * flicker.ViewColumn < ucards.Count) maxIndex++;
            flicker.maxIndex = maxIndex;
            // Only the first page's objects are created; other pages reuse them through
            // reviewCard, so at most eight objects exist.
            for (int i = 0; i < ucards.Count && i < flicker.ViewColumn; i++)
            {
                var ucard = ucards[i];
                if (null == ucard) continue;
                StartCoroutine(drawItem(ucard, totalDeckPt, outPt));
            }

            flicker.Pager.UpdateNowPageValue();
            // Lets later redraws refresh objects in place until a flick or sort clears the flag.
            reinit = true;
            yield return null;
        }

        /// <summary>
        /// Creates and binds one list object for a card, wires its input for the current mode, and
        /// sets its overlay and no-select text from the battle point and expedition checks.
        /// </summary>
        private IEnumerator drawItem(UserCardStructure ucard, int totalDeckPt, int outPt)
        {
            var useCard = false;
            if (getUserDeck.IsPositionedUcard(ucard)) useCard = true;

            var go = GetInstantiate(this.Unit);
            // The list returns the new object's index, which also sets its grid position.
            var index = this.flicker.ListViewController.AddListGameObject(go);
            var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
            uo.Init(ucard.Card);
            StartCoroutine(uo.UpdateHide());
            uo.UCardStructure = ucard;
            uo.SortKey = this.ViewKey;
            uo.SetPosition(index, listViewController);
            uo.UpdateImage();
            uo.UpdateView();
            // This result is one of the three conditions that turn on the overlay below.
            bool ptin = uo.UpdatePartyImage(true);
            // Drag mode takes click and long-tap events; otherwise a press opens the lite window
            // and the tap is decided on release.
            if (UseDragFunc)
            {
                SetButtonEvent(go, "OnClick", gameObject, "onClickDeckUnit", true);
                SetLongTapButtonEvent(go, this.TapRunDragSecond, gameObject, "unitLongTapEvent", null);
            }
            else
            {
                SetButtonEvent(go, "OnPress", gameObject, "ViewLiteWindow", true);
            }

            // Every card also forwards press and release to TouchStart2 and TouchRemove2, which
            // track taps and start drags.
            DragStartFlickEvent(go);

            var ubi = go.GetComponent<global::UIScripts.UIButtonInteraction>();
            // Clears the button's sound, so the card itself is silent and onClickDeckUnit plays
            // the tap sound.
            if (ubi != null) ubi.SE = string.Empty;

            var costOver = uo.AddSpParts.transform.FindChild("CostOver").gameObject;
            // The overlay forwards press and release to TouchStart and TouchRemove, so a
            // horizontal swipe that starts on a covered card still turns the page.
            this.addBtnMsgTouch(costOver);

            // Example: deck total 30, selected slot holding 8, this card 12, DeckPt 33 gives 30 -
            // 8 + 12 = 34 > 33, so over. With no selected slot outPt is 0.
            var over = checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt);
            var paintGray = false;
            // Expedition and facility lookups run only when the overlay is not already decided by
            // party or points.
            if (!ptin && !over)
            {
                paintGray = getUser.St.HasCardGoneToExpedition(ucard.Id);
                if (!paintGray) paintGray = facilityOwnerCardIds.Contains(ucard.Id);
            }
            if (ptin || over || paintGray)
            {
                uo.renderCostOverCard();
            }
            else
            {
                uo.hideCostOverCard();
            }
            flicker.BaseBox.transform.localPosition = new Vector3(UcardZone.transform.parent.localPosition.x, -113f, UcardZone.transform.parent.localPosition.z);
            // The no-select text follows the battle point check alone, not expedition or facility
            // state.
            uo.visNoSelectText(over);
            yield return null;
        }

        private void initItemObj(GameObject go)
        {
        }

        /// <summary>
        /// Flick callback: clears reinit so each reused object is rebound to a card of the new
        /// page.
        /// </summary>
        public IEnumerator reviewCard(object flickList)
        {
            reinit = false;
            StartCoroutine(reviewCard());
            yield return null;
        }

        /// <summary>
        /// Maps the flick page to a slice of the sorted list. Example: page index 2 shows cards 16
        /// to 23; with 20 cards, children 4 to 7 are deactivated.
        /// </summary>
        public IEnumerator reviewCard()
        {
            var flicker = this.flicker;

            int totalDeckPt = getUserDeck.TotalBattlePt();
            int outPt = this.swapBattlePT;
            this.IsShowEjectButton();

            int viewIndex = flicker.index * flicker.ViewColumn;
            var ucards = getUser.St.GetSortedUcards(this.SortKey, IsAsc);
            // Bounded by the child count too, so when setup created fewer than eight objects only
            // those are drawn.
            for (int i = 0; i < flicker.ViewColumn && i < flicker.DrawZone.transform.childCount; i++)
            {
                var unit = flicker.DrawZone.transform.GetChild(i).gameObject;
                if (null == unit) continue;
                int index = viewIndex + i;
                if (index >= ucards.Count)
                {
                    unit.SetActive(false);
                    continue;
                }

                var ucard = ucards[index];
                if (null == ucard) continue;
                // flickDrawItem runs up to its first yield inside StartCoroutine, so it sees
                // reinit as it was before this loop ends and sets it to true.
                StartCoroutine(flickDrawItem(ucard, unit, totalDeckPt, outPt, i));
            }
            reinit = true;
            yield return null;
        }

        /// <summary>
        /// Same binding, overlay and text rules as drawItem, applied to an existing object at slot
        /// idx instead of a new one.
        /// </summary>
        private IEnumerator flickDrawItem(UserCardStructure ucard, GameObject unit, int totalDeckPt, int outPt, int idx)
        {
            var useCard = false;
            if (getUserDeck.IsPositionedUcard(ucard)) useCard = true;

            var uo = unit.GetComponent<C.Ucard.Object.GeneralCardObject>();
            var ptin = false;
            // Only a full rebind reactivates the object, so a child hidden at the end of the list
            // stays hidden on a refresh.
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
            // The collider is turned back on for every drawn card.
            unit.GetComponent<BoxCollider>().enabled = true;

            var over = checkReplaceBattlePTOver(totalDeckPt, outPt, ucard.BattlePt);
            var paintGray = false;
            if (!ptin && !over)
            {
                paintGray = getUser.St.HasCardGoneToExpedition(ucard.Id);
                if (!paintGray) paintGray = facilityOwnerCardIds.Contains(ucard.Id);
            }
            if (ptin || over || paintGray)
            {
                uo.renderCostOverCard();
            } else
            {
                uo.hideCostOverCard();
            }
            this.flicker.BaseBox.transform.localPosition = new Vector3(UcardZone.transform.parent.localPosition.x, -113f, UcardZone.transform.parent.localPosition.z);
            uo.visNoSelectText(over);
            yield break;
        }

        /// <summary>
        /// Adds new UIButtonMessage components on each call, so calling it twice on one object
        /// sends each message twice.
        /// </summary>
        private void DragStartFlickEvent(GameObject go)
        {
            var pressMessage = go.AddComponent<UIButtonMessage>();
            pressMessage.target = base.gameObject;
            pressMessage.functionName = "TouchStart2";
            pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

            var releaseMessage = go.AddComponent<UIButtonMessage>();
            releaseMessage.target = base.gameObject;
            releaseMessage.functionName = "TouchRemove2";
            releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        /// <summary>
        /// Ignores presses on the background and any press while one is already tracked.
        /// </summary>
        public void TouchStart2(GameObject go)
        {
            if( this.dragTouch)
            {
                return;
            }
            if( go == go_BoxColider)
            {
                return;
            }
            var mousePosition = Input.mousePosition;
            this.touchPosition = Camera.main.ScreenToWorldPoint(mousePosition);
            this.dragTouch = true;
            this.TouchObject = go;

            // In non-drag mode the background collider is moved and grown to height 540 while a
            // card is held; TouchRemove2 puts it back to center 0,0 and height 330.
            if( !this.UseDragFunc)
            {
                var bc = go_BoxColider.GetComponent<BoxCollider>();
                var v3 = bc.center;
                v3.y = 40f;
                v3.z = -700f;
                bc.center = v3;
                v3 = bc.size;
                v3.y = 540f;
                bc.size = v3;
            }
        }

        /// <summary>
        /// In non-drag mode, a release on a card with exactly one touch that has not ended returns
        /// early, leaving the collider enlarged and dragTouch set. A release on the background
        /// always restores the collider and hides the lite window.
        /// </summary>
        public void TouchRemove2(GameObject go)
        {
            if( !this.UseDragFunc)
            {
                if (go_BoxColider != go)
                {
                    if( UnityEngine.Input.touchCount == 1)
                    {
                        for( int i = 0; i < Input.touchCount; i++)
                        {
                            var touch = UnityEngine.Input.GetTouch(i);
                            if( touch.phase != TouchPhase.Ended)
                            {
                                return;
                            }
                        }
                    }
                }
                var bc = go_BoxColider.GetComponent<BoxCollider>();
                var v3 = bc.center;
                v3.y = 0f;
                v3.z = 0;
                bc.center = v3;
                v3 = bc.size;
                v3.y = 330f;
                bc.size = v3;
                goMaster.SendMessage("offLiteWindow");

                var mousePosition = Input.mousePosition;
                this.touchRemovePosition = Camera.main.ScreenToWorldPoint(mousePosition);
                // Counts as a tap when the pointer moved at most 0.2 world units sideways and at
                // most 0.2 s passed since ViewLiteWindow started the timer. Example: pressed at x
                // 1.00, released at x 1.15 after 0.1 s, the card is placed; released at x 1.30, it
                // is not.
                if (this.touchPosition.x - 0.2f <= this.touchRemovePosition.x && this.touchPosition.x + 0.2f >= this.touchRemovePosition.x && this.countEnd(0.2f))
                {
                    if ((TapCardObject != null))
                    {
                        this.onClickDeckUnit(this.TapCardObject);
                    }
                }
                this.TapCardObject = null;
            }
            // Cleared in both modes so the next press is tracked again.
            this.dragTouch = false;
            this.TouchObject = null;
        }

        /// <summary>
        /// Non-drag press handler: opens the owner's lite window, starts the tap timer and
        /// remembers the card, even when it has no card data.
        /// </summary>
        public void ViewLiteWindow(GameObject go)
        {
            var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
            var ucard = uo.UCardStructure;
            if (ucard != null)
            {
                goMaster.SendMessage("ShowLiteWindow", ucard);
            }
            countStart();
            TapCardObject = go;
        }

        public void HideLiteWindow(GameObject go)
        {
            var uo = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
            var ucard = uo.UCardStructure;
            if (ucard != null)
            {
                goMaster.SendMessage("HideLiteWindow", ucard);
            }
        }

        /// <summary>
        /// Runs from the long-tap component and from OnUpdate once a press moves vertically.
        /// Ignores multi-touch, drops any earlier copy, and clones the card under the pointer as
        /// the drag copy.
        /// </summary>
        public void unitLongTapEvent()
        {
            RaycastHit hit;
            GameObject gameObject = null;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if( Input.touchCount >= 2)
            {
                return;
            }
            if (Physics.Raycast(ray.origin, ray.direction * 30f, out hit) && (hit.collider != null))
            {
                gameObject = hit.collider.gameObject;
                this.tapObject = null;
                if (this.tapTarget != null)
                {
                    UnityEngine.Object.DestroyImmediate(this.tapTarget);
                }
                this.tapTarget = null;
                // Only hits whose name contains the Unit prefab's name count as cards; any other
                // hit closes the lite window.
                if (gameObject && gameObject.name.Contains(this.Unit.name))
                {
                    this.tapObject = gameObject;
                    // Removes a moveItem left under DragAndDrop before adding the new one.
                    if( base.gameObject.transform.parent.transform.Find("DragAndDrop").childCount > 0)
                    {
                        var target = base.gameObject.transform.parent.transform.Find("DragAndDrop").FindChild("moveItem");
                        if( target != null)
                        {
                            Destroy(target.gameObject);
                        }
                    }
                    var moveItem = UnityEngine.Object.Instantiate(gameObject) as GameObject;
                    moveItem.name = "moveItem";
                    moveItem.transform.parent = base.gameObject.transform.parent.transform.Find("DragAndDrop");
                    moveItem.transform.localScale = new Vector3(1f, 1f, 1f);
                    // A depth of minus the camera's z puts the point on the z = 0 plane when the
                    // camera looks along the z axis; the copy is then placed at z -3.
                    Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    moveItem.transform.position = new Vector3(worldPos.x, worldPos.y, -3f);
                    
                    // The copy keeps the original's message components; turning them off stops it
                    // from firing taps or long taps itself.
                    var msgs = moveItem.GetComponents<UIButtonMessage>();
                    foreach( var msg in msgs)
                    {
                        msg.enabled = false;
                    }
                    var longs = moveItem.GetComponents<UILongTapButtonMessage>();
                    foreach( var lng in longs)
                    {
                        lng.enabled = false;
                    }            

                    this.tapTarget = moveItem;
                    this.dragAndDropFlag = true;
                    var ucard = gameObject.GetComponent<C.Ucard.Object.GeneralCardObject>().UCardStructure;
                    this.TouchPos = Input.mousePosition;
                    goMaster.SendMessage("ShowLiteWindow", ucard);

                    // Turned off for the drag and turned back on when the drop is handled in
                    // OnUpdate.
                    flicker.transform.FindChild("ScrollBox/BoxCollider").gameObject.SetActive(false);

                    // Paired with HitGuardOff on drop.
                    this.masterController.SendMessage("HitGuardOn");
                }
                else
                {
                    goMaster.SendMessage("HideLiteWindow");
                }
            }
        }

        /// <summary>
        /// Runs only in drag mode with fewer than two touches. First it turns a held press into a
        /// drag, then, once dragAndDropFlag is set, it moves the copy each frame and handles the
        /// drop on release.
        /// </summary>
        public override void OnUpdate()
        {
            if( !this.UseDragFunc)
            {
                return;
            }
            if (Input.touchCount >= 2)
            {
                return;
            }
            if( this.dragTouch && this.TouchObject != null)
            {
                var mousePosition = Input.mousePosition;
                this.touchRemovePosition = Camera.main.ScreenToWorldPoint(mousePosition);
                // Copying x and z from the press point leaves only vertical movement in the
                // distance. Example: press y 0.30, now 0.37 gives 0.07 > 0.05 and starts a drag; a
                // purely sideways move gives 0.
                this.touchRemovePosition.x = this.touchPosition.x;
                this.touchRemovePosition.z = this.touchPosition.z;
                var dis = Vector3.Distance(this.touchPosition, this.touchRemovePosition);
                if ( dis > 0.05f )
                {
                    unitLongTapEvent();
                    // Cleared so the drag starts only once per press.
                    this.dragTouch = false;
                }
            }
            if (!this.dragAndDropFlag)
            {
                return;
            }
            if (this.tapTarget != null)
            {
                this.tapState = true;
            }
            // On release a 2D ray test picks the drop box, and boxes 1 to 5 map to deck slots 0 to
            // 4. All five boxes must exist under DragAndDrop, or the lookup of a missing one
            // throws, and they need 2D colliders to be hit.
            if (Input.GetMouseButtonUp(0))
            {
                if (this.tapTarget == null)
                {
                    return;
                }
                if (!this.dragAndDropFlag)
                {
                    return;
                }
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit2D intersection = Physics2D.GetRayIntersection(ray, float.PositiveInfinity);
                var dropCollisionBox1 = base.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox1").gameObject;
                var dropCollisionBox2 = base.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox2").gameObject;
                var dropCollisionBox3 = base.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox3").gameObject;
                var dropCollisionBox4 = base.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox4").gameObject;
                var dropCollisionBox5 = base.gameObject.transform.parent.transform.FindChild("DragAndDrop/DropCollisionBox5").gameObject;
                if (intersection.collider != null && intersection.collider.transform == dropCollisionBox1.transform)
                {
                    this.onClickDeckUnit(this.tapObject, 0);
                }
                else if (intersection.collider != null && intersection.collider.transform == dropCollisionBox2.transform)
                {
                    this.onClickDeckUnit(this.tapObject, 1);
                }
                else if (intersection.collider != null && intersection.collider.transform == dropCollisionBox3.transform)
                {
                    this.onClickDeckUnit(this.tapObject, 2);
                }
                else if (intersection.collider != null && intersection.collider.transform == dropCollisionBox4.transform)
                {
                    this.onClickDeckUnit(this.tapObject, 3);
                }
                else if (intersection.collider != null && intersection.collider.transform == dropCollisionBox5.transform)
                {
                    this.onClickDeckUnit(this.tapObject, 4);
                }
                // Cleanup runs whether or not a box was hit, so releasing elsewhere cancels the
                // drag without a deck change.
                this.tapState = false;
                UnityEngine.Object.Destroy(this.tapTarget);
                this.dragAndDropFlag = false;

                flicker.transform.FindChild("ScrollBox/BoxCollider").gameObject.SetActive(true);
                goMaster.SendMessage("HideLiteWindow");
                this.masterController.SendMessage("HitGuardOff");

                return;
            }
            // While dragging, the copy follows the pointer and keeps its own z.
            if (this.tapState)
            {
                if (this.tapTarget != null)
                {
                    Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    this.tapTarget.transform.position = new Vector3(worldPos.x, worldPos.y, this.tapTarget.transform.position.z);
                }
                else
                {
                    this.tapState = false;
                }
                return;
            }
        }

        /// <summary>
        /// The sort order changed, so every shown object is rebound rather than refreshed.
        /// </summary>
        public override void UpdateViewForSort()
        {
            reinit = false;
            StartCoroutine(reviewCard());
        }

        public void resetEjectButton()
        {
            this.EjectBtnAct(false);
        }

        /// <summary>
        /// With no slot selected the button is enabled only when at least two of the five slots are
        /// filled, so with one filled slot it is disabled. With a slot selected it is disabled for
        /// a leader slot or an empty slot.
        /// </summary>
        public void IsShowEjectButton()
        {
            var deckCount = 0;
            bool vis = true;
            if (getUpdateDeck.SelectedDeckUcardPosition < 0)
            {
                deckCount = 0;
                for (int i = 0; i < 5; i++)
                {
                    if (getUserDeck.IsPositioned(i)) deckCount++;
                }
                if (deckCount < 2) vis = false;
            }
            else
            {
                if (getUserDeck.IsLeaderPosKey(getUpdateDeck.SelectedDeckUcardPosition))
                {
                    vis = false;
                }
                else if (!getUserDeck.IsPositioned(getUpdateDeck.SelectedDeckUcardPosition))
                {
                    vis = false;
                }
                else
                {
                    vis = true;
                }
            }
            this.EjectBtnAct(vis);
        }

        /// <summary>
        /// Sets the collider, the tab sprite and the label alpha, which is 1 when enabled and 0.5
        /// when disabled.
        /// </summary>
        private void EjectBtnAct(bool vis)
        {
            EjectButton.GetComponent<BoxCollider>().enabled = vis;
            EjectButton.transform.FindChild("Tab").gameObject.GetComponent<UISprite>().spriteName = vis ? "UcardTab_On" : "UcardTab_Gray";
            EjectButton.transform.FindChild("name").gameObject.GetComponent<UILabel>().color = new Color(1f, 1f, 1f, vis ? 1f : .5f);
        }

        /// <summary>
        /// Battle points of the card in the selected slot, or 0 when none is selected; used as the
        /// outgoing points when cards are overlaid.
        /// </summary>
        private int swapBattlePT
        {
            get
            {
                var pt = 0;
                var ucard = getUpdateDeck.GetSelectedUcard();
                if (null != ucard)
                {
                    pt = ucard.BattlePt;
                }
                return pt;
            }
        }

        /// <summary>
        /// Over only when strictly greater than DeckPt. Example: 30 - 0 + 3 = 33 with DeckPt 33 is
        /// allowed; 34 is over.
        /// </summary>
        private bool checkReplaceBattlePTOver(int totalPT, int outPT, int inPT)
        {
            var over = false;
            if (totalPT - outPT + inPT > getUserDeck.DeckPt) over = true;
            return over;
        }

        /// <summary>
        /// Refuses while the deck is on expedition. Ejects the selected slot if it is not the
        /// leader; otherwise scans slots 4 down to 0 for the last filled non-leader slot. Example:
        /// slots 0 (leader), 1 and 2 filled with no selection ejects slot 2.
        /// </summary>
        private void onClickEject()
        {
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }
            SoundManager.Instance.PlaySE("SE012");
            int posIndex = -1;
            if (this.getUpdateDeck.SelectedDeckUcardPosition != -1 && !this.getUserDeck.IsLeaderPosKey(this.getUpdateDeck.SelectedDeckUcardPosition))
            {
                posIndex = this.getUpdateDeck.SelectedDeckUcardPosition;
            }
            if (posIndex == -1)
            {
                var vis = false;
                for (int i = 4; i > -1 && !vis; i--)
                {
                    if (getUserDeck.IsPositioned(i) && !getUserDeck.IsLeaderPosKey(i))
                    {
                        vis = true;
                        posIndex = i;
                        break;
                    }
                }
                // When the scan finds nothing, the selected position is taken only if it is not a
                // leader key; with no selection that is -1, so nothing is ejected.
                if (!vis && !getUserDeck.IsLeaderPosKey(getUpdateDeck.SelectedDeckUcardPosition))
                {
                    posIndex = getUpdateDeck.SelectedDeckUcardPosition;
                }
            }

            if (posIndex != -1)
            {
                // Removes the card, stores the deck in the user state, refreshes the request data,
                // then has the owner reload that slot.
                getUserDeck.UnsetUcard(posIndex);
                getUser.St.UpdateDeck(getUserDeck);
                getUpdateDeck.updateRequestData(null);

                this.updateDeckView(posIndex);
            }
        }

        /// <summary>
        /// Tap path, ignored while a drag copy exists. The target is the selected slot, swapping
        /// out its card, or with no selection the first empty slot from 0 to 4; with all five
        /// filled it returns without sound.
        /// </summary>
        private void onClickDeckUnit(GameObject go)
        {
            if (this.tapTarget != null) return;
            var uo = go.GetComponent<GeneralCardObject>();

            var inCard = uo.UCardStructure;
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }
            if (this.getUser.St.HasCardGoneToExpedition(inCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_GONE_TO_EXPEDITION);
                return;
            }
            if (facilityOwnerCardIds.Contains(inCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY);
                return;
            }
            UserCardStructure OutCard = null;
            var index = this.getUpdateDeck.SelectedDeckUcardPosition;
            if (getUpdateDeck.SelectedDeckUcardPosition < 0)
            {
                var isOut = false;
                for (var i = 0; i < 5 && !isOut; i++)
                {
                    if (!getUserDeck.IsPositioned(i))
                    {
                        isOut = true;
                        index = i;
                        break;
                    }
                }
                if (!isOut)
                {
                    return;
                }
            }
            else
            {
                // May be null when the selected slot is empty, and swapPTCard then treats it as
                // filling.
                OutCard = getUserDeck.GetUcardByPosKey(index);
            }

            SoundManager.Instance.PlaySE("SE010");

            swapPTCard(index, inCard, OutCard);
        }

        /// <summary>
        /// The drag-and-drop path applies the same expedition and facility checks as the tap path
        /// before calling swapPTCard.
        /// </summary>
        private void onClickDeckUnit(GameObject go, int idx)
        {
            var uo = go.GetComponent<GeneralCardObject>();
            var inCard = uo.UCardStructure;
            if (this.getUser.St.HasDeckGoneToExpedition(this.getUserDeck.Id))
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }
            if (this.getUser.St.HasCardGoneToExpedition(inCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_GONE_TO_EXPEDITION);
                return;
            }
            if (facilityOwnerCardIds.Contains(inCard.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY);
                return;
            }
            var OutCard = getUserDeck.GetUcardByPosKey(idx);

            this.swapPTCard(idx, inCard, OutCard);
        }

        /// <summary>
        /// Both branches go on only when GetUcardPosIndex returns 999 for the incoming card; any
        /// other value returns with no change and no reload.
        /// </summary>
        private void swapPTCard(int index, UserCardStructure inCard, UserCardStructure OutCard)
        {
            int OutPt = 0;
            bool isAllOut = false;
            int posIndex = getUserDeck.GetUcardPosIndex(inCard);
            if (null != OutCard)
            {
                if (posIndex != 999) return;
                OutPt = OutCard.BattlePt;
            }
            else
            {
                if (posIndex != 999) return;
                // When filling an empty slot nothing goes out, so the incoming points are added
                // to the current total and compared with DeckPt.
                OutPt = 0;
            }
            // Example: total 30, outgoing 8, incoming 12, DeckPt 33 gives 34, over, so the deck is
            // left as is.
            int totalPT = getUserDeck.TotalBattlePt();
            var over = this.checkReplaceBattlePTOver(totalPT, OutPt, inCard.BattlePt);
            if (!over)
            {
                if (isAllOut)
                {
                    this.getUpdateDeck.SelectedDeckUcardPosition = posIndex;
                    this.onClickEject();
                }
                // Writes the slot and refreshes the request data before the owner reloads the slot
                // view.
                getUserDeck.SetUcard(index, inCard);
                getUpdateDeck.updateRequestData(null);

                this.updateDeckView(index);
            }
            else
            {
                // When over, the slot view is still reloaded, with no change written.
                this.updateDeckView(index);
            }
        }

        /// <summary>
        /// The owner controller redraws the given deck slot.
        /// </summary>
        private void updateDeckView(int ind)
        {
            this.masterController.reloadFunc(ind);
        }

        private void nowPageValue()
        {
            // Example: page 0 with maxPage 3 shows "1/3".
            PageSelecter.transform.FindChild("value").GetComponent<UILabel>().text = string.Concat(page + 1, "/", maxPage);
        }

        /// <summary>
        /// Moves one page forward while one remains. Landing on the last page disables Next and
        /// End; otherwise leaving page 0 enables Back and Top.
        /// </summary>
        private void nextPage()
        {
            int upPage = page + 1;

            if (upPage < maxPage)
            {


                if (upPage == (maxPage - 1))
                {
                    this.offArrowButton(PageSelecter.transform.FindChild("BtnNext").gameObject);
                    this.offArrowButton(PageSelecter.transform.FindChild("BtnEnd").gameObject);
                }
                else if (page == 0)
                {
                    this.onArrowButton(PageSelecter.transform.FindChild("BtnBack").gameObject);
                    this.onArrowButton(PageSelecter.transform.FindChild("BtnTop").gameObject);
                }

                page = upPage;
                this.nowPageValue();
                StartCoroutine(listTweenMove(1));

            }
        }

        /// <summary>
        /// Mirror of nextPage: landing on page 0 disables Back and Top; otherwise leaving the last
        /// page enables Next and End.
        /// </summary>
        private void backPage()
        {
            int downPage = page - 1;

            if (downPage > (-1))
            {

                if (downPage == 0)
                {
                    this.offArrowButton(PageSelecter.transform.FindChild("BtnBack").gameObject);
                    this.offArrowButton(PageSelecter.transform.FindChild("BtnTop").gameObject);
                }
                else if (page == maxPage - 1)
                {
                    this.onArrowButton(PageSelecter.transform.FindChild("BtnNext").gameObject);
                    this.onArrowButton(PageSelecter.transform.FindChild("BtnEnd").gameObject);
                }

                page = downPage;
                this.nowPageValue();
                StartCoroutine(listTweenMove(-1));

            }
        }

        /// <summary>
        /// Jumps to the last page and sets all four arrow buttons at once.
        /// </summary>
        private void endPage()
        {
            if (page < maxPage - 1)
            {
                this.offArrowButton(PageSelecter.transform.FindChild("BtnNext").gameObject);
                this.offArrowButton(PageSelecter.transform.FindChild("BtnEnd").gameObject);
                this.onArrowButton(PageSelecter.transform.FindChild("BtnBack").gameObject);
                this.onArrowButton(PageSelecter.transform.FindChild("BtnTop").gameObject);

                page = maxPage - 1;
                this.nowPageValue();
                StartCoroutine(listTweenMoveEx(1));
            }
        }

        /// <summary>
        /// Jumps to page 0 and sets all four arrow buttons at once.
        /// </summary>
        private void topPage()
        {
            if (page > 0)
            {
                this.offArrowButton(PageSelecter.transform.FindChild("BtnBack").gameObject);
                this.offArrowButton(PageSelecter.transform.FindChild("BtnTop").gameObject);
                this.onArrowButton(PageSelecter.transform.FindChild("BtnNext").gameObject);
                this.onArrowButton(PageSelecter.transform.FindChild("BtnEnd").gameObject);

                page = 0;
                this.nowPageValue();
                StartCoroutine(listTweenMoveEx(-1));
            }
        }

        /// <summary>
        /// Slides the grid out to -330 * mov, redraws, then snaps to +330 * mov and slides back to
        /// 0. Example: mov 1 goes from 0 to -330, then from +330 to 0. The wait covers only
        /// reviewCard, which ends after one frame, not the 0.25 s tween.
        /// </summary>
        private IEnumerator listTweenMove(int mov)
        {
            Vector3 pos = UcardZone.transform.localPosition;

            //出現位置
            pos.x = 0;
            UcardZone.transform.localPosition = pos;
            iTween.MoveTo(UcardZone, iTween.Hash("x", -330f * mov, "time", .25f, "islocal", true));
            SoundManager.Instance.PlaySE("SE012");
            yield return StartCoroutine(reviewCard());
            pos.x = 330f * mov;
            UcardZone.transform.localPosition = pos;
            iTween.MoveTo(UcardZone, iTween.Hash("x", 0f, "time", .25f, "islocal", true));

        }

        /// <summary>
        /// Runs the same steps as listTweenMove, for endPage and topPage.
        /// </summary>
        private IEnumerator listTweenMoveEx(int mov)
        {
            Vector3 pos = UcardZone.transform.localPosition;

            //出現位置
            pos.x = 0;
            UcardZone.transform.localPosition = pos;
            iTween.MoveTo(UcardZone, iTween.Hash("x", -330f * mov, "time", .25f, "islocal", true));
            SoundManager.Instance.PlaySE("SE012");
            yield return StartCoroutine(reviewCard());
            pos.x = 330f * mov;
            UcardZone.transform.localPosition = pos;
            iTween.MoveTo(UcardZone, iTween.Hash("x", 0f, "time", .25f, "islocal", true));

        }

        /// <summary>
        /// Disables the arrow's collider and dims its image to alpha 0.5.
        /// </summary>
        private void offArrowButton(GameObject go)
        {
            go.GetComponent<BoxCollider>().enabled = false;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, .5f);
        }

        /// <summary>
        /// Enables the arrow's collider and restores full alpha.
        /// </summary>
        private void onArrowButton(GameObject go)
        {
            go.GetComponent<BoxCollider>().enabled = true;
            go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
        }

        /// <summary>
        /// Press half of swipe paging, wired to card overlays by addBtnMsgTouch.
        /// </summary>
        public void TouchStart()
        {
            var mousePosition = Input.mousePosition;
            touchPosition = Camera.main.ScreenToWorldPoint(mousePosition);

        }

        /// <summary>
        /// Swipe paging: a release more than 0.2 world units left of the press goes forward, more
        /// than 0.2 right goes back. Example: press x 1.0, release x 0.7 turns to the next page;
        /// both cases cannot hold at once.
        /// </summary>
        public void TouchRemove()
        {
            var mousePosition = Input.mousePosition;
            touchRemovePosition = Camera.main.ScreenToWorldPoint(mousePosition);

            if (touchPosition.x - 0.2f > touchRemovePosition.x)
            {
                nextPage();
            }
            if (touchPosition.x + 0.2f < touchRemovePosition.x)
            {
                backPage();
            }
        }

        /// <summary>
        /// Adds separate press and release messages, like DragStartFlickEvent, but routed to the
        /// paging swipe handlers.
        /// </summary>
        private void addBtnMsgTouch(GameObject go)
        {
            var pressMessage = go.AddComponent<UIButtonMessage>();
            pressMessage.target = base.gameObject;
            pressMessage.functionName = "TouchStart";
            pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

            var releaseMessage = go.AddComponent<UIButtonMessage>();
            releaseMessage.target = base.gameObject;
            releaseMessage.functionName = "TouchRemove";
            releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
        }
    }
}
