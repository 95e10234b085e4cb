/*
 * Places material cards in one horizontal row centred on x = 0 and pushes each later card further
 * back in z; every position counts as viewable.
 */
using System;
using UnityEngine;

namespace C.Object
{
    public class UnionEvoMaterialListViewController : ListViewControllerBase
    {
        /*******************
         * メンバー変数
         ******************/
        public int Zindex;
        public int CardNum;

        //card将の幅
        public const float CARD_WIDTH = 53;

        //カードの位置に合わせるためのOFFSET位置X
        public const float OFFSET_POSITION_X = -26.5f;

        /******************
         * メソッド
         * ***************/
        /// <summary>
        /// X座標取得
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private float GetPositionX(int position)
        {
            float ObjectWidth = CARD_WIDTH * position;
            // Shifts the row left by half a card width for each card after the first: with CardNum
            // 3, positions 0, 1 and 2 land at -53, 0 and 53.
            float positionX = ObjectWidth + OFFSET_POSITION_X * (CardNum - 1);

            return positionX;
        }

        /// <summary>
        /// ポジション取得
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override Vector3 GetRealPosition(int position)
        {
            float nextX = GetPositionX(position);
            float nextY = 0;
            //ZはOffset分ずらして表示する
            float nextZ = Zindex + (-10) * position;
            // Each position sits 10 units lower in z than the one before it, so position 2 gets
            // Zindex - 20.
            return new Vector3(nextX, nextY, nextZ);
        }

        /// <summary>
        /// 表示が必要化のどうかを返す
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override bool IsViewable(int position)
        {
            return true;
        }

    }
}
