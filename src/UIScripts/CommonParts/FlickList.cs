/*
 * Shows a paged list: swipes on a collider over the list, or the pager's next, back, top and end
 * buttons, change a zero-based page index, after which DrawZone slides out, the Flicker handler
 * renders the page, and DrawZone slides back in. The nested FlickListPager shows the page as
 * current/max and dims buttons that cannot act. Awake finds the scroll children, and AfterInit
 * builds the pager and then binds the touch and button events. ViewColumn must be set, through
 * Initialize or SetViewColumm, before SetPaginateMaxIndex, and a Flicker handler must be
 * subscribed before any page move because it is invoked without a null check. The page is stored
 * when an item is clicked and read back by RenderFirstSceneView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C.Object;
using Utility;
using UnityEngine;

namespace UIScripts.CommonParts
{
    public class FlickList : C.drataLorBehaviour
    {
        // タッチ判定の余白
        private const float FLICK_DIFF_PADDING = 0.05f;

        public GameObject PagerContents;
        public GameObject DrawZone;
        public GameObject BaseBox;

        /// <summary>
        /// Zero-based page index; the label and pager tests use the one-based currentIndex derived
        /// from it.
        /// </summary>
        [HideInInspector]
        public int index;

        /// <summary>
        /// Page count, set by SetPaginateMaxIndex.
        /// </summary>
        [HideInInspector]
        public int maxIndex;

        /// <summary>
        /// Items per page; the divisor in SetPaginateMaxIndex.
        /// </summary>
        [HideInInspector]
        public int ViewColumn;

        /// <summary>
        /// 戻ってきた時用のセーブindex
        /// </summary>
        public int BeforeFlickListSceneIndex {
            // Reads through the storage's Pop; when that yields null the current index is returned
            // instead.
            get {
                var val = Singleton<G>.Instance.Storage.Pop("SaveFlickListBeforeIndex");
                return val == null ? index : (int)val;
            }
            set
            {
                // Written by saveBeforeIndex when a list item is clicked.
                Singleton<G>.Instance.Storage.Set("SaveFlickListBeforeIndex", value);
            }
        }

        private GameObject box;
        private BoxCollider baseBoxColider;
        private GameObject panelRoot;
        private Vector3 touchPosition;
        private Vector3 touchStartPosition;
        private Vector3 touchRemovePosition;
        /// <summary>
        /// One-based page number used for the label and for every pager boundary test.
        /// </summary>
        private int currentIndex { get { return index + 1; } }

        public FlickListPager Pager;
        public C.Object.TableListViewController ListViewController;

        private float panelRange;
        private bool onPressFlag = false;

        public void Awake()
        {
            // The touch collider box and the clipped panel are found by path under ScrollBox;
            // later methods rely on both.
            box = this.gameObject.transform.FindChild("ScrollBox/BoxCollider").gameObject;
            panelRoot = this.gameObject.transform.FindChild("ScrollBox/PanelRoot").gameObject;
        }

        public override void AfterInit()
        {
            // Replaced if SetPanelTableLayout is called later.
            ListViewController = DrawZone.GetComponent<TableListViewController>();
            // The pager needs PagerContents assigned, and it must exist before registerEvent,
            // which binds its buttons.
            Pager = new FlickListPager(this);
            UpdateView();
            registerEvent();
        }

        // タッチガード処理（指を離した場所が画面外だった場合、強制でモーダルが消えてしまう為、常に指の位置を監視し押下状態を維持する）
        public override void OnUpdate()
        {
            // Active only between a press on the box or an item and its release.
            if (!onPressFlag)
            {
                return;
            }

            foreach (var touch in TouchWrapper.Positions())
            {
                // touchStartPosition and the touch positions are both screen pixels, so this 0.05
                // band trips on almost any horizontal movement; the box then moves to z -1500
                // until TouchEnd puts it back.
                if ((touchStartPosition.x - FLICK_DIFF_PADDING) >= touch.x ||
                    (touchStartPosition.x + FLICK_DIFF_PADDING) <= touch.x)
                {
                    box.transform.localPosition = new Vector3(0f, 0f, -1500f);
                }
            }
        }

        public void UpdateView()
        {
            Pager.UpdateNowPageValue();
        }

        public void Initialize(int viewColumn, float panelRange)
        {
            // The collider is moved onto the panel's parent and stretched to panelRange high;
            // panelRange is also kept for the clip height in SetPanelTableLayout.
            var scale = box.transform.localScale;
            box.transform.localPosition = panelRoot.transform.parent.localPosition;
            box.transform.localScale = new Vector3(scale.x, panelRange, scale.z);
            this.ViewColumn = viewColumn;
            this.panelRange = panelRange;
        }

        /// <summary>
        /// 親からフリック最大数を設定させる
        /// </summary>
        public int SetViewColumm { set { ViewColumn = value; } }

        public void SetPaginateMaxIndex(int renderObejctsCount)
        {
            // Ceiling division: 7 items with ViewColumn 3 give 2 and then 3 pages; ViewColumn must
            // already be non-zero.
            this.maxIndex = renderObejctsCount / ViewColumn;
            if (renderObejctsCount % ViewColumn > 0)
            {
                this.maxIndex++;
            }
        }

        /// <summary>
        /// シーン切替時に行うレンダー処理
        /// </summary>
        public void RenderFirstSceneView()
        {
            // Falls back to the current index when nothing is stored.
            int targetIndex = BeforeFlickListSceneIndex;

            // Renders the stored page without the slide tween.
            StartCoroutine(this.ForceListRenderByIndex(targetIndex));

            // A single page has nothing to navigate, so all four buttons are disabled.
            if (this.maxIndex == 1)
            {
                this.Pager.PaginateOff();
            }
            // Binds each list item so that a swipe on it still changes page and a click on it
            // stores the page.
            addRegisterSaveBeforeEvent();
        }

        /// <summary>
        /// Each handler returns a coroutine; Flicker is awaited during a page change, while
        /// BeforeFlicker and CompleteFlicker are started without waiting.
        /// </summary>
        public delegate System.Collections.IEnumerator FlickHandler(FlickList flickList);
        public event FlickHandler Flicker;

        public delegate System.Collections.IEnumerator BeforeFlickHandler(FlickList flickList);
        public event BeforeFlickHandler BeforeFlicker;

        public delegate System.Collections.IEnumerator CompleteFlickHandler(FlickList flickList);
        public event CompleteFlickHandler CompleteFlicker;


        public void SetPanelTableLayout(C.Object.TableListViewController listViewController)
        {
            this.ListViewController = listViewController;
            UIPanel panel = panelRoot.GetComponent<UIPanel>();
            // Only the clip height (w) changes, to panelRange.
            panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, this.panelRange);
        }

        #region フリックイベント処理

        private void registerEvent()
        {
            // Handlers are named by string, so renaming TouchStart, TouchEnd, nextList, backList,
            // startList or endList breaks these bindings.
            SetButtonEvent(this.box, "OnPress", this.gameObject, "TouchStart", false);
            SetButtonEvent(this.box, "OnRelease", this.gameObject, "TouchEnd", false);
            SetButtonEvent(this.Pager.Next, "OnClick", this.gameObject, "nextList", false);
            SetButtonEvent(this.Pager.Back, "OnClick", this.gameObject, "backList", false);
            SetButtonEvent(this.Pager.Start, "OnClick", this.gameObject, "startList", false);
            SetButtonEvent(this.Pager.End, "OnClick", this.gameObject, "endList", false);
        }

        public void TouchStart()
        {
            var touch = Input.mousePosition;
            touchStartPosition = touch;
            // The screen point is kept for OnUpdate, and the world point is kept for comparison on
            // release.
            touchPosition = Camera.main.ScreenToWorldPoint(touch);
            onPressFlag = true;
        }

        public void TouchEnd()
        {
            var touch = Input.mousePosition;
            touchRemovePosition = Camera.main.ScreenToWorldPoint(touch);

            // A release more than 0.05 world units left of the press goes forward, and more than
            // 0.05 right goes back; smaller moves do neither.
            if ((touchPosition.x - FLICK_DIFF_PADDING) > touchRemovePosition.x)
            {
                nextList();
            }

            if ((touchPosition.x + FLICK_DIFF_PADDING) < touchRemovePosition.x)
            {
                backList();
            }

            onPressFlag = false;
            // Undoes the z shift OnUpdate may have applied.
            box.transform.localPosition = new Vector3(0f, 0f, 0f);
        }

        public void GoStartPage()
        {
            // Moves to page 0, then sets the buttons for the first page.
            this.startListMove(0, true);
            this.Pager.StartPage();
        }

        public IEnumerator ForceListRenderByIndex(int index)
        {
            // Sets the page directly without a tween, then sets the pager buttons for where it
            // lands.
            this.index = index;
            Pager.UpdateNowPageValue();

            if (this.index == this.maxIndex - 1)
            {
                this.Pager.EndPage();
            }
            else if (this.index == 0)
            {
                this.Pager.StartPage();
            }
            else if (this.index >= 0)
            {
                // For a middle page NextPage always enables Back and Start, and BackPage then
                // enables Next and End, so all four end up enabled.
                this.Pager.NextPage();
                this.Pager.BackPage();
            }
            else
            {
                this.Pager.BackPage();
            }

            this.onBeforeFlick();
            // Waits for the Flicker handler to render the page before completion runs.
            yield return StartCoroutine(this.Flicker(this));
            this.onFlickComplete();
        }

        public void ForceSelectList(int index, bool isRightMove)
        {
            startListMove(index, isRightMove);
        }

        private void startList()
        {
            // A disabled Start button means the list is already on the first page.
            if (!this.Pager.Start.GetComponent<BoxCollider>().enabled)
            {
                return;
            }

            // currentIndex is one-based, so this holds whenever index is not negative.
            if (this.currentIndex >= 1)
            {
                this.Pager.StartPage();
            }
            this.startListMove(0, true);
        }

        private void endList()
        {
            // Stops only when index is past maxIndex; otherwise the list jumps to the last page,
            // index maxIndex-1, sliding the backward way.
            if (this.maxIndex < this.index)
            {
                return;
            }

            if (currentIndex - 1 < this.maxIndex - 1)
            {
                this.Pager.EndPage();
            }
            this.startListMove(this.maxIndex - 1, false);
        }

        private void nextList()
        {
            // Already on the last page once currentIndex reaches maxIndex.
            if (maxIndex <= this.currentIndex)
            {
                return;
            }

            if (this.currentIndex < (this.maxIndex + 1))
            {
                // Called before the index moves, so NextPage tests the old page: with maxIndex 3
                // and index 1, currentIndex 2 equals maxIndex-1, and Next and End are disabled as
                // the list moves to the last page.
                this.Pager.NextPage();
            }

                this.startListMove(this.index + 1, true);
        }

        private void backList()
        {
            if (currentIndex <= 1)
            {
                return;
            }

            if (this.currentIndex > 0)
            {
                this.startListMove(this.index - 1, false);
            }
            // Called after startListMove has lowered the index, so BackPage sees the new page:
            // from index 1 the list goes to 0, currentIndex becomes 1, and Back and Start are
            // disabled.
            this.Pager.BackPage();
        }

        private void startListMove(int index, bool isRightMove)
        {
            // Forward moves slide with +1 and backward moves with -1; the index and label change
            // at once, before the tween starts.
            var moveDirection = 0;
            if (isRightMove)
            {
                moveDirection = 1;
            }
            else
            {
                moveDirection = -1;
            }
            this.index = index;
            Pager.UpdateNowPageValue();
            StartCoroutine(this.listTweenMove(moveDirection));
        }
        #endregion

        #region Tween シーン遷移

        /// <summary>
        /// The parameter is the ±1 direction from startListMove. With direction 1, DrawZone snaps
        /// to x 0 and slides to -330 over 0.25 s; the page is rendered, then DrawZone jumps to +330
        /// and slides back to 0, so the new page enters from the opposite side.
        /// </summary>
        private IEnumerator listTweenMove(int index)
        {
            var waitSecond = 0.25f;
            var pos = this.DrawZone.transform.localPosition;
            pos.x = 0;
            this.DrawZone.transform.localPosition = pos;
            iTween.MoveTo(this.DrawZone, iTween.Hash("x", -330f * index, "time", waitSecond, "islocal", true));
            yield return new WaitForSeconds(waitSecond);

            this.onBeforeFlick();
            SoundManager.Instance.PlaySE("SE012");
            yield return StartCoroutine(this.Flicker(this));

            pos.x = 330f * index;
            this.DrawZone.transform.localPosition = pos;
            iTween.MoveTo(this.DrawZone, iTween.Hash("x", 0f, "time", waitSecond, "islocal", true));
            yield return new WaitForSeconds(waitSecond);
            this.onFlickComplete();

        }

        private IEnumerator fastListTweenMove(int index)
        {
            // Runs the same steps as listTweenMove.
            yield return this.listTweenMove(index);
        }

        private void onBeforeFlick()
        {
            if (this.BeforeFlicker == null)
            {
                return;
            }
            // Started and not awaited.
            StartCoroutine(this.BeforeFlicker(this));
        }

        private void onFlickComplete()
        {
            // Refreshes the label even when no CompleteFlicker handler is set.
            Pager.UpdateNowPageValue();
            if (CompleteFlicker == null)
            {
                return;
            }
            StartCoroutine(this.CompleteFlicker(this));
        }
        #endregion

        /// <summary>
        /// 子要素に設定されているイベントで遷移する際のためのイベント登録メソッド
        /// </summary>
        private void addRegisterSaveBeforeEvent()
        {
            // Only direct children of panelRoot are bound.
            var childCount = this.panelRoot.transform.childCount;
            for (var i = 0; i < childCount; i++)
            {
                var childChild = panelRoot.transform.GetChild(i).gameObject;
                SetButtonEvent(childChild, "OnPress", this.gameObject, "TouchStart", false);
                SetButtonEvent(childChild, "OnRelease", this.gameObject, "TouchEnd", false);
                SetButtonEvent(childChild, "OnClick", this.gameObject, "saveBeforeIndex", false);
            }

        }

        private void saveBeforeIndex()
        {
            BeforeFlickListSceneIndex = index;
        }

        /// <summary>
        /// ページネーション・ビュー
        /// </summary>
        public class FlickListPager
        {
            public GameObject Next;
            public GameObject Back;
            public GameObject Start;
            public GameObject End;
            private GameObject pager;
            private FlickList flicker;
            private bool initFlg;

            /// <summary>
            /// Buttons are found under PagerContents by the names BtnNext, BtnBack, BtnTop and
            /// BtnEnd, and start in the first-page state.
            /// </summary>
            public FlickListPager(FlickList flicker)
            {
                this.flicker = flicker;
                this.pager = this.flicker.PagerContents;
                this.Next = this.pager.transform.FindChild("BtnNext").gameObject;
                this.Back = this.pager.transform.FindChild("BtnBack").gameObject;
                this.Start = this.pager.transform.FindChild("BtnTop").gameObject;
                this.End = this.pager.transform.FindChild("BtnEnd").gameObject;

                var inActiveBtns = new List<GameObject>() { this.Back, this.Start };
                offPagerButtons(inActiveBtns);

                var activeBtns = new List<GameObject>() { this.Next, this.End };
                onPagerButtons(activeBtns);
            }

            public void PaginateOff()
            {
                // Disables every button, as used for a single-page list.
                var pBnt = new List<GameObject>() { this.Next, this.Back, this.Start, this.End };
                this.offPagerButtons(pBnt);
            }

            public void NextPage()
            {
                // Expects the page before the move: when the move lands on the last page, Next and
                // End are disabled; in either case Back and Start are enabled.
                if (this.flicker.currentIndex == this.flicker.maxIndex - 1)
                {
                    var offBtns = new List<GameObject>() { this.Next, this.End };
                    offPagerButtons(offBtns);

                    var onBtns = new List<GameObject>() { this.Back, this.Start };
                    onPagerButtons(onBtns);
                }
                else
                {
                    var onBtns = new List<GameObject>() { this.Back, this.Start };
                    onPagerButtons(onBtns);
                }
            }

            public void BackPage()
            {
                // Expects the page after the move: on page 1, Back and Start are disabled; in
                // either case Next and End are enabled.
                if (this.flicker.currentIndex == 1)
                {
                    var offBtns = new List<GameObject>() { this.Back, this.Start };
                    offPagerButtons(offBtns);

                    var onBtns = new List<GameObject>() { this.Next, this.End };
                    onPagerButtons(onBtns);
                }
                else
                {
                    var onBtns = new List<GameObject>() { this.Next, this.End };
                    onPagerButtons(onBtns);
                }
            }

            public void StartPage()
            {
                var offBtns = new List<GameObject>() { this.Back, this.Start };
                offPagerButtons(offBtns);

                var onBtns = new List<GameObject>() { this.Next, this.End };
                onPagerButtons(onBtns);
            }

            public void EndPage()
            {
                var offBtns = new List<GameObject>() { this.Next, this.End };
                offPagerButtons(offBtns);

                var onBtns = new List<GameObject>() { this.Back, this.Start };
                onPagerButtons(onBtns);
            }

            private void offPagerButtons(List<GameObject> gos)
            {
                foreach (var go in gos)
                {
                    offPagerButton(go);
                }
            }

            private void offPagerButton(GameObject go)
            {
                // A disabled button loses its collider, so it takes no clicks, and its child img
                // sprite is drawn at half alpha.
                go.GetComponent<BoxCollider>().enabled = false;
                go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1, 1f, 0.5f);
            }

            private void onPagerButtons(List<GameObject> gos)
            {
                foreach (var go in gos)
                {
                    onPagerButton(go);
                }
            }

            private void onPagerButton(GameObject go)
            {
                // Re-enables clicks and restores full opacity.
                go.GetComponent<BoxCollider>().enabled = true;
                go.transform.FindChild("img").GetComponent<UISprite>().color = new Color(1f, 1, 1f, 1f);
            }

            /// <summary>
            /// フリックした際のN/Nの表記するメソッド
            /// </summary>
            public void UpdateNowPageValue()
            {
                GameObject go = this.pager.transform.FindChild("value").gameObject;
                // Shows the one-based page over the page count, e.g. index 0 with maxIndex 3 shows
                // 1/3.
                go.GetComponent<UILabel>().text = string.Format("{0}/{1}", this.flicker.currentIndex, this.flicker.maxIndex);

                // Runs once, the first time maxIndex is positive; calls made before
                // SetPaginateMaxIndex only set the text, and later changes to maxIndex do not
                // repeat this setup.
                if (!initFlg && this.flicker.maxIndex > 0)
                {
                    if (this.flicker.maxIndex == 1)
                    {
                        var offBtns = new List<GameObject>() { this.Back, this.Start, this.Next, this.End };
                        offPagerButtons(offBtns);
                    }
                    else
                    {
                        var offBtns = new List<GameObject>() { this.Back, this.Start };
                        offPagerButtons(offBtns);

                        var onBtns = new List<GameObject>() { this.Next, this.End };
                        onPagerButtons(onBtns);
                    }

                    // The label turns gray only for a one-page list.
                    if (this.flicker.currentIndex == 1 && this.flicker.maxIndex == 1)
                    {
                        go.GetComponent<UILabel>().color = Color.gray;
                    }
                    else
                    {
                        go.GetComponent<UILabel>().color = Color.white;
                    }
                    initFlg = true;
                }
            }
        }
    }
}
