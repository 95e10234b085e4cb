/*
 * Stacks list objects in one column at a fixed x, each ObjectHeight lower than the one before, and
 * tests visibility against the UIPanel clip range padded by one object height above and below.
 * movePosition springs the draggable panel so that the chosen index scrolls into view.
 * ForceMovePosition sets a one-shot flag that changes which offset movePosition subtracts.
 */
using System;
using UnityEngine;

namespace C.Object
{
    //縦方向にキャラクターが順番に並んだリスト、GachaLoopリストの行のクラス
    
    public class VirticalListViewController : ListViewControllerBase
    {
        /*******************
         * メンバー変数
         ******************/
        public float OffsetTop;
        public float OffsetLeft;
        public float ObjectHeight;
        public int Zindex;
        public float InitialY;

        //移動位置補正を強制的に行うかどうか
        private bool isForceMove;

        /******************
         * メソッド
         * ***************/
        /// <summary>
        /// ポジション取得
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override Vector3 GetRealPosition(int position)
        {
            // With OffsetTop 0 and height 100, position 3 sits at y = -300.
            float nextY = this.OffsetTop - this.ObjectHeight * position;

            return new Vector3(this.OffsetLeft, nextY, Zindex);
        }

        /// <summary>
        /// 表示が必要化のどうかを返す
        /// </summary>
        /// <returns></returns>
        public override bool IsViewable(int position)
        {
            // Bottom edge of the item, measured down from the list top: position 2 with height 100
            // gives 300.
            float objectBottomPos = (1 + position) * ObjectHeight;

            Vector4 clipRange = this.UIPanel.clipRange;
            float viewBottomPos = this.InitialY - clipRange.y;
            if (viewBottomPos < 0)
            {
                viewBottomPos = 0;
            }
            float viewTopPos = viewBottomPos + clipRange.w;

            // Widens the window by one object on each side, and the comparisons below exclude both
            // ends.
            viewBottomPos -= ObjectHeight;
            viewTopPos += ObjectHeight;

            if (viewBottomPos < objectBottomPos && objectBottomPos < viewTopPos)
            {
                return true;
            }

            return false;
        }


        public void movePosition(int idx)
        {
            UIDraggablePanel uidraggablepanel = gameObject.GetComponent<UIDraggablePanel>();

            // Without a UIDraggablePanel on this object nothing moves, and an isForceMove flag set
            // beforehand stays set for the next call; the same holds when idx is 0 or less.
            if (uidraggablepanel == null)
            {
                return;
            }

            float nextY = 0;

            if (idx <= 0)
            {
                return;
            }


            if (isForceMove)
            {
                // With height 100 and idx 3 the forced target is 300 - 27 = 273, while the normal
                // branch gives 300 - 9 = 291. The flag is cleared here, so only one call uses the
                // forced offset.
                nextY = this.ObjectHeight * idx - (9 * idx);
                isForceMove = false;
            }
            else
            {
                nextY = this.ObjectHeight * idx - 9;
            }

            // Springs the panel toward the target y while keeping its current x and z, with
            // strength 30.
            SpringPanel.Begin(
                uidraggablepanel.gameObject,
                new Vector3(
                    this.gameObject.transform.localPosition.x,
                    nextY,
                    this.gameObject.transform.localPosition.z),
                30f
            );

        }

        /// <summary>
        /// 強制的に移動処理を実行します
        /// </summary>
        public void ForceMovePosition(int idx)
        {
            this.isForceMove = true;
            this.movePosition(idx);
        }
    }
}
