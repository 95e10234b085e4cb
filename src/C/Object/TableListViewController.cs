/*
 * Lays out list objects as a grid filled row by row, BreakCount items to a row, and tests
 * visibility by row against the UIPanel clip range.
 */
using System;
using UnityEngine;

namespace C.Object
{
    /// <summary>
    /// テーブル状に配置するリストビュー
    /// </summary>
    public class TableListViewController : ListViewControllerBase
    {
        /*******************
         * メンバー変数
         ******************/
        public float OffsetTop;
        public float OffsetLeft;
        public float ObjectHeight;
        public float ObjectWidth;
        public int BreakCount = 1; // one item a row unless the scene or the code sets another
        public int Zindex;
        public float InitialY;
        public float InitialX;


        /******************
         * メソッド
         * ***************/
        /// <summary>
        /// ポジション取得
        /// </summary>
        public override Vector3 GetRealPosition(int position)
        {
            // The column is position % BreakCount and the row is position / BreakCount, so
            // BreakCount must not be zero. With BreakCount 3, width 100, height 50 and both
            // offsets 0, position 4 lands at (100, -50).
            float nextX = this.OffsetLeft + position % BreakCount * ObjectWidth;
            float nextY = this.OffsetTop - (position / BreakCount) * ObjectHeight;
            return new Vector3(nextX, nextY, Zindex);
        }

        /// <summary>
        /// 表示が必要化のどうかを返す
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override bool IsViewable(int position)
        {
            // Distance from the list top to the bottom edge of the item's row: with BreakCount 3
            // and height 50, position 4 is in row 1, giving 100.
            float objectBottomPos = (1+position / BreakCount) * ObjectHeight;
        
            Vector4 clipRange = this.UIPanel.clipRange;
            // The visible span starts at InitialY minus the clip centre y, clamped at 0, and
            // extends by the clip height w plus one row; the test includes both ends.
            float viewBottomPos = this.InitialY - clipRange.y;
            if (viewBottomPos < 0)
            {
                viewBottomPos = 0;
            }
            float viewTopPos = viewBottomPos + clipRange.w;

            viewTopPos += ObjectHeight;

            if (viewBottomPos <= objectBottomPos && objectBottomPos <= viewTopPos)
            {
                return true;
            }

            return false;
        }

    }
}
