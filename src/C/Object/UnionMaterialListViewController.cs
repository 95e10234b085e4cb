/*
 * Places material cards in a single horizontal row at steps of 30.5, starting at x = 0 with y
 * fixed at 0, and pushes each later card 30 units further back in z; every position counts as
 * viewable.
 */
using System;
using UnityEngine;

namespace C.Object
{
    public class UnionMaterialListViewController : ListViewControllerBase
    {
        /*******************
         * メンバー変数
         ******************/
    
        public int Zindex;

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
            float positionX = 0;
            // Position 2 gives x = 61.
            positionX = position * 30.5f;

            return positionX;
        }

        /// <summary>
        /// Y座標取得
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        private float GetPositionY(int position)
        {
            float positionY = 0;

            float BasicCardDistance = 25;
            int CountCard = position + 1;

            float addNextRowCardDistance = BasicCardDistance * CountCard;
            if (CountCard % 2 == 0)
            {
                //だっとカードの場合は横に並べる
                addNextRowCardDistance = 25;
            }
            if (CountCard % 5 == 0
                || CountCard == 1)
            {
                // 5の倍数とゴールドカードの場合には折り返す
                addNextRowCardDistance = -80;
            }
            positionY = positionY + addNextRowCardDistance;

            return positionY;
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

            float nextZ = Zindex + (-30) * position;
            // Position 2 gets z = Zindex - 60, so cards next to each other are 30 units apart in
            // depth.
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
