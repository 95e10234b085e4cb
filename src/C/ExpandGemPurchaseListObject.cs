/*
 * Holds one gem product for a list entry and moves the entry between the list origin and a stored
 * display position. Init stores the product, SetDisplayPosition sets the target that Extend moves
 * to, and Open writes the product title before showing the object.
 */
using UnityEngine;
using Models;

namespace C
{
    public class ExpandGemPurchaseListObject : drataLorBehaviour
    {
        // Modelから表示情報として取得したもの
        private GemProductStructure data;

        // Unity上で指定
        public GameObject textObject;
        public GameObject frameObject;

        // 表示位置
        private Vector3 displayPosition;

        // フレーム画像の端と文字列との間に確保するマージン幅
        private int FRAME_MARGIN = 15;

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public void Init( GemProductStructure gemPurchaseData )
        {
            this.data = gemPurchaseData;

            // Resetting to zero means Extend before SetDisplayPosition moves to the origin, just
            // like Shrink.
            this.displayPosition  = Vector3.zero;
        }

        /// <summary>
        /// 表示用の座標を登録する
        /// </summary>
        public void SetDisplayPosition(Vector3 position)
        {
            this.displayPosition = position;
        }

        public void Extend()
        {
            Vector3 destination = this.transform.localPosition;
            // Only x and y take the display position; z stays as it is, and the tween takes 0.2
            // seconds.
            destination.x = this.displayPosition.x;
            destination.y = this.displayPosition.y;

            //座標を表示位置へ移動させ、0.2秒で停止する
            TweenPosition t1 = TweenPosition.Begin( this.gameObject, 0.2f, destination );
        }

        public void Shrink()
        {
            Vector3 destination = this.transform.localPosition;
            // Both x and y go back to 0 over 0.2 seconds while z is kept.
            destination.x = 0;
            destination.y = 0;

            //座標を元の位置へ戻し、0.2秒で停止する
            TweenPosition t1 = TweenPosition.Begin( this.gameObject, 0.2f, destination );
        }

        /// <summary>
        /// 商品データを取得する
        /// </summary>
        public GemProductStructure GetData()
        {
            return this.data;
        }

        public void Open()
        {
            // Title is written before activation, so the entry never shows stale text.
            this.UpdateText(this.textObject, data.Title);
            this.gameObject.SetActive( true );
        }

        public void Close()
        {
            this.gameObject.SetActive( false );
        }

        /// <summary>
        /// 背景フレームの拡大率を取得する
        /// </summary>
        public Vector3 GetFrameScale()
        {
            return this.frameObject.transform.localScale;
        }

        /// <summary>
        /// ジェム商品名ラベルと背景フレームの端との間隔を取得する
        /// </summary>
        public int GetFrameMargin()
        {
            return this.FRAME_MARGIN;
        }
    }
} // C
