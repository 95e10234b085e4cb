/*
 * Drives a horizontally looping carousel made of a draggable panel (panelRoot) and a grid of
 * equal-width items (uiGrid). Each Update, flickMenuCustom caches the scroll offset, moves items
 * that drift too far to the opposite end, and lights the pager dot of the centred item. Update
 * then works out the centred index, fires changeIndexCallback when it changes, and tracks whether
 * the carousel is moving so it can raise drag-status and stop callbacks and show or hide the flick
 * buttons. Button presses move the grid one cell with an iTween and block dragging until that
 * tween calls back.
 */
using System;
using UnityEngine;

public class FlickMenu : MonoBehaviour
{

    public GameObject panelRoot;
    public GameObject uiGrid;
    public GameObject uiPager;
    public GameObject flickBtns;
    public GameObject[] friendCircles;     // フレンドサークルのGameObject
    /// <summary>
    /// Cell pitch in local units; every index, wrap and pager test divides or multiplies by it, so
    /// it must match the grid spacing.
    /// </summary>
    public int cWidth;                     // UIGridの要素の横幅
    /// <summary>
    /// Read from uiGrid in Start or replaced by UpdateChildCount; the item loop, the wrap distance
    /// and the index modulo all use it.
    /// </summary>
    private int childCount;                // UIGridの子要素

    /// <summary>
    /// Both positions are stored negated, so their sum is the scroll offset, which grows as the
    /// grid or panel moves left.
    /// </summary>
    private float panelPosition;           // 現在位置
    private float uiGridPosition;          // 現在位置
    private float itemMove;                // 移動位置
    public int currentIndex;               // 現在表示している要素のインデックス
    public System.Action<int> changeIndexCallback;
    public System.Action<bool, bool> changeDragStatusCallback;
    public System.Action EndMoveCallback;  // 停止時のコールバック

    /// <summary>
    /// Update reads its value from the previous frame to spot the first moving frame and the change
    /// from moving to stopped.
    /// </summary>
    public bool isSlide;                   // スライド中のフラグ
    /// <summary>
    /// Set once the SpringPanel takes over a moving carousel, so each switch of the drag status is
    /// reported once.
    /// </summary>
    public bool isAutoMode;                // 自動スクロールのフラグ
    /// <summary>
    /// Button slides run only while this is true; it is cleared during a button tween and restored
    /// by slideBtnTrue.
    /// </summary>
    public bool isSlideBtn;                // スライドボタンが押されているフラグ
    private const int WAITING_TIME = 4;    // 次のFlickMenuまでの待ち時間

    public bool visFlickButtons = true;

    void Start()
    {

        childCount = uiGrid.transform.childCount;   // UIGridの子要素のカウント

        if (flickBtns != null)
        {
            flickBtns.SetActive(true);  // ボタン群を表示
        }
        // Before the first Update the cached offsets are still zero, so this starts at index 0.
        currentIndex = GetActiveIndex();            // 現在表示している要素のインデックスを取得

    }

    /// <summary>
    /// 中止しているElementのindexを返す
    /// </summary>
    public int GetActiveIndex()
    {
        // Uses the offsets cached by the last flickMenuCustom run, not the live transforms.
        int current = (int)(panelPosition + uiGridPosition);
        int index = current / cWidth;
        // Integer division and the C# remainder keep the sign, so negative offsets are brought
        // back into 0..childCount-1 here: with cWidth 100 and childCount 5, offset -130 gives -1
        // and then 4.
        if (index != 0) index %= childCount;

        if (index < 0) index += childCount;

        // Rounds to the nearer cell: with cWidth 100 and childCount 5, offset 260 gives 2, then 3
        // since 60 > 50; offset 480 gives 4, then 5, which the check below turns into 0.
        if (current % cWidth != 0 && current % cWidth > cWidth / 2)
        {
            index++;
        }

        if (index < 0)
        {
            index = childCount - 1;
        }
        else if (index >= childCount)
        {
            index = 0;
        }

        return index;
    }

    public void ForceSlide(int slideCount = 0)
    {
        Logger.Log("ForceSlide");
        Vector3 pos = uiGrid.transform.localPosition;
        // A positive slideCount moves the grid left by whole cells, which raises the scroll offset
        // and so the index.
        float x = uiGrid.transform.localPosition.x - (slideCount * cWidth);
        uiGrid.transform.localPosition = new Vector3(x, pos.y, pos.z);
        // GetActiveIndex still sees the offsets cached before this move; the next Update computes
        // them again.
        currentIndex = GetActiveIndex();
    }

    public void Update()
    {
        flickMenuCustom();

        //コールバックセット
        if (changeIndexCallback != null)
        {
            // Within this class the index is only tracked here while a listener is set; otherwise
            // it changes only in Start and ForceSlide.
            int st = GetActiveIndex();
            if (currentIndex != st)
            {
                currentIndex = st;
                changeIndexCallback(currentIndex);
            }
        }

        // Takes the absolute offset's distance past the last cell boundary: with cWidth 100,
        // offsets 300 and -301 give 0 and 1 and count as stopped, while 299 gives 99 and counts as
        // moving.
        int cVal = (int)(panelPosition + uiGridPosition);
        cVal = (cVal < 0) ? cVal * -1 : cVal;
        float current = (cVal != 0) ? cVal % cWidth : 0;

        // 停止しているか
        if (current < 2 && current > -2)
        {
            if (isSlide && EndMoveCallback != null)
            {
                // スライド動作から停止に移行した時のみ呼ばれます
                EndMoveCallback();
            }
            isSlide = false;
            isAutoMode = false;
            // Buttons come back only on stop, and only if visibleFlickButtons has not turned them
            // off.
            if (flickBtns) flickBtns.SetActive(visFlickButtons);
        }
        else
        {
            // 作動しているか
            if (!isSlide)
            {
                // First moving frame: report that dragging started.
                ChangeDragCallback(true);
            }
            else
            {
                // While still moving, the SpringPanel's enabled state shows whether the panel is
                // easing by itself; isAutoMode toggles so the callback fires once per switch,
                // false when easing begins and true when it ends mid-motion.
                SpringPanel sp = panelRoot.GetComponent<SpringPanel>();
                if (sp != null)
                {
                    if (sp.enabled && !isAutoMode)
                    {
                        ChangeDragCallback(false);

                        isAutoMode = true;
                    }
                    else if (!sp.enabled && isAutoMode)
                    {
                        ChangeDragCallback(true);

                        isAutoMode = false;
                    }
                }
            }
            isSlide = true;
            if (flickBtns) flickBtns.SetActive(false);
        }
    }

    /**
     * MonsterListにドラッグ値の変更をコールバック
     */
    private void ChangeDragCallback(bool flag)
    {
        if (changeDragStatusCallback != null)
        {
            // The second argument is true when no button slide is in progress.
            changeDragStatusCallback(flag, !isSlideBtn);
        }
    }

    /**
     *  FlickMenuをユーザー向けにカスタマイズ
     */
    private void flickMenuCustom()
    {

        // Panelの移動量と加速度を取得
        panelPosition = -panelRoot.transform.localPosition.x;
        // Refreshed every frame before the item loop, because itemRoop and pagerControll compare
        // each item's x with this offset.
        uiGridPosition = -uiGrid.transform.localPosition.x;

        for (int i = 0; i < childCount; i++)
        {
            Transform item = uiGrid.transform.GetChild(i);
            Vector3 itemPos = item.transform.localPosition;

            itemRoop(item, itemPos);

            pagerControll(i, itemPos);
        }
    }

    /**
         *  viewItemが見えなくなったら、反対側の端の位置まで
         *  渡した物を移動させる。
         */
    private void itemRoop(Transform item, Vector3 itemPos)
    {
        // An item more than childCount-0.97 cells behind the offset jumps a full loop length
        // ahead: with cWidth 100, childCount 5 and offset 0 the limit is -403, so an item at -410
        // moves to 90; y and z are reset to 0.
        if (uiGridPosition + panelPosition + (cWidth * -(childCount - 0.97f)) >=
                                                            itemPos.x)
        {
            item.transform.localPosition = new Vector3(
                                                itemPos.x + (cWidth * childCount),
                                                0f, 0f);
        }
        // 右側
        else if (uiGridPosition + panelPosition + (cWidth * (childCount - 0.97f)) <=
                                                                itemPos.x)
        {
            item.transform.localPosition = new Vector3(
                                                itemPos.x - (cWidth * childCount),
                                                0f, 0f);
        }
    }

    private void pagerControll(int i, Vector3 itemPos)
    {
        if (uiPager != null)
        {
            // Expects uiPager to have a child for every grid index i.
            Transform pagerItem = uiPager.transform.GetChild(i);
            UISprite pagerSprite = pagerItem.GetComponent<UISprite>();

            // Pager
            if (uiGridPosition + panelPosition >= itemPos.x - (cWidth / 2) &&
                uiGridPosition + panelPosition < itemPos.x + (cWidth / 2))
            {
                // The item whose x is within half a cell of the offset (lower bound inclusive,
                // cWidth/2 integer-divided) gets the point sprite; every other dot gets the frame
                // sprite.
                pagerSprite.spriteName = "IconPager_Point";
            }
            else
            {
                pagerSprite.spriteName = "IconPager_Frame";
            }
        }
    }

    public void LastItemShow()
    {

    }

    public void SlideItemRemove()
    {
        for (int i = 0; i < childCount; i++)
        {
            Transform item = uiGrid.transform.GetChild(i);
            float itemPosX = item.transform.localPosition.x;
            // Items at least one cell from the panel's absolute x are hidden; the grid's own
            // offset is not part of this distance.
            float panelPosX = Math.Abs(panelRoot.transform.localPosition.x);
            if (Math.Abs(itemPosX - panelPosX) >= cWidth)
            {
                item.transform.gameObject.SetActive(false);
            }
        }
    }

    #region ボタン操作でのスライド動作

    /// <summary>
    /// ボタン操作で左に移動（左ボタンを押す）
    /// </summary>
    public void UIGridMoveLeft()
    {
        // A press during a running button slide is ignored, since the flag stays cleared until the
        // tween calls back.
        if (isSlideBtn)
        {
            isSlideBtn = false;
            // When the one-second tween ends, iTween calls slideBtnTrue by name on this object;
            // dragging is blocked until then.
            iTween.MoveTo(uiGrid,
                iTween.Hash(
                    "x", uiGrid.transform.localPosition.x - cWidth,
                    "islocal", true,
                    "time", 1.0f,
                    "oncomplete", "slideBtnTrue",
                    "oncompletetarget", gameObject)
            );
            switchUIDragPanel(false);
        }
    }

    /// <summary>
    ///  ボタン操作で右に移動（右ボタンを押す）
    /// </summary>
    public void UIGridMoveRight()
    {
        if (isSlideBtn)
        {
            isSlideBtn = false;
            // Same steps as UIGridMoveLeft, one cell to the right.
            iTween.MoveTo(uiGrid,
                iTween.Hash(
                    "x", uiGrid.transform.localPosition.x + cWidth,
                    "islocal", true,
                    "time", 1.0f,
                    "oncomplete", "slideBtnTrue",
                    "oncompletetarget", gameObject));
            switchUIDragPanel(false);
        }
    }

    /// <summary>
    /// スライド移動がtrueになる
    /// </summary>
    private bool slideBtnTrue()
    {
        // Re-enables dragging and allows the next button slide.
        switchUIDragPanel(true);
        return isSlideBtn = true;
    }

    #endregion

    public void visibleFlickButtons(bool vis)
    {
        visFlickButtons = vis;
    }

    /// <summary>
    /// ボタン操作だけの状態かどうか
    /// </summary>
    public bool IsDragFree()
    {
        // True only when a button slide may start and the carousel is at rest.
        return isSlideBtn && !isSlide;
    }

    /// <summary>
    /// フレンドサークルを表示する処理
    /// </summary>
    private void setFriendCircle()
    {
        Logger.Log("setFriendCircle");
        foreach (GameObject i in friendCircles)
        {
            // Activates each entry of friendCircles.
            i.SetActive(true);
        }
    }

    public void UpdateChildCount(int childCount)
    {
        // Replaces the count read in Start; index math, wrapping and the pager loop use it from
        // the next Update.
        this.childCount = childCount;
    }

    /// <summary>
    /// FlickBtnとFlickMenuの操作性の変更
    /// </summary>
    public void ToggleFlickMenu()
    {
        Logger.Log("ToggleFlickMenu");
        // Button visibility and dragging are each inverted from their own current state.
        if (flickBtns) flickBtns.SetActive(!flickBtns.activeSelf);

        UIDraggablePanel draggablePanel = panelRoot.GetComponent<UIDraggablePanel>();
        draggablePanel.enabled = !draggablePanel.enabled;
    }

    /// <summary>
    /// ドラックの可／不可を切り替え
    /// </summary>
    private void switchUIDragPanel(bool flag)
    {
        // Expects panelRoot to carry a UIDraggablePanel.
        UIDraggablePanel draggablePanel = panelRoot.GetComponent<UIDraggablePanel>();
        draggablePanel.enabled = flag;
    }

}
