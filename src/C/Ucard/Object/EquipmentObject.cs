/*
 * Runs one equipment slot: it stores an item, its index and a parent to notify, shows the item
 * name or a vacancy label, loads a thumbnail and pulses a cursor. Init wires the OnClick handler
 * to TouchCallback, which sends the configured method name to the parent with this GameObject, so
 * the parent can call GetIndex and GetEquipment. UpdateView toggles the labels. UpdateImage either
 * hides Thumb for an empty slot or loads the texture; its callback shows Thumb, hides the loading
 * parts and calls UpdateView. SetCursor starts a looping iTween alpha tween that drives
 * UpdateCursor, and ResetCursor stops it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utility;
using Models;
using Utility.Server;

namespace C.Ucard.Object
{
	public class EquipmentObject : drataLorBehaviour
	{
		public GameObject ItemName;
		public GameObject ItemNum;
		public GameObject VacantLabel;

        public GameObject Cursor;

        /// <summary>
        /// Holds only the latest request; callbacks are not checked against it.
        /// </summary>
        private AssetBundleRequestManager<Texture2D> abRequest = null;

		private EquipmentStructure equipment = null;
		private int index;
		private GameObject parent =	null;
		/// <summary>
		/// The method name that TouchCallback sends to the parent.
		/// </summary>
		private string touchFunctionName;

		/// <summary>
		/// インデックス取得
		/// </summary>
		public int GetIndex()
		{
			return this.index;
		}

		/// <summary>
		/// 装備アイテムデータ取得
		/// </summary>
		public EquipmentStructure GetEquipment()
		{
			return this.equipment;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init(EquipmentStructure eq, int idx, GameObject parent, string touchFunctionName)
		{
			this.equipment = eq;
			this.index = idx;
			this.parent = parent;
			this.touchFunctionName = touchFunctionName;
			// Connects this object's OnClick to TouchCallback on the same object.
			this.SetButtonEvent( this.gameObject, "OnClick", this.gameObject, "TouchCallback", true );
		}

		/// <summary>
		/// タッチCallback
		/// </summary>
		public void TouchCallback()
		{
			// With DontRequireReceiver, a parent without this method is not an error; the parent
			// itself must be non-null, so Init must have run first.
			this.parent.SendMessage( this.touchFunctionName, this.gameObject, SendMessageOptions.DontRequireReceiver );
		}

		/// <summary>
		/// 情報入れ替え
		/// </summary>
		public void SetEquipment(EquipmentStructure eq)
		{
			// Does not refresh the display; call UpdateView and UpdateImage afterwards.
			this.equipment = eq;
		}

        /// <summary>
        /// カーソルON
        /// </summary>
        public void SetCursor()
        {
            this.Cursor.SetActive(true);

            // Runs a value from 1 to 0 over one second with sine easing, passing each step to
            // UpdateCursor. The loop type jumps back to 1 on every cycle instead of reversing.
            System.Collections.Hashtable tweenParams = iTween.Hash(
                "from", 1f,
                "to", 0f,
                "time", 1f,
                "easetype", iTween.EaseType.easeInOutSine,
                "onupdate", "UpdateCursor",
                "onupdatetarget", this.gameObject,
                "looptype", iTween.LoopType.loop
            );
            iTween.ValueTo(this.gameObject, tweenParams);
        }

        /// <summary>
        /// カーソルアップデート
        /// </summary>
        public void UpdateCursor(float value)
        {
            // Only direct children with a UISprite are faded; deeper descendants are not affected.
            Transform children = this.Cursor.transform;

            for ( int i = 0; i < children.childCount; i++ )
            {
                Transform trans = children.GetChild(i);
                if ( trans == null ) { continue; }
                GameObject obj = trans.gameObject;
                if ( obj == null ) { continue; }

                UISprite sprite = obj.GetComponent<UISprite>();
                if ( sprite == null ) { continue; }

                sprite.alpha = value;
            }
        }

        /// <summary>
        /// カーソルOFF
        /// </summary>
        public void ResetCursor()
        {
            // iTween.Stop with a GameObject stops every iTween on this object, not only the cursor
            // tween.
            iTween.Stop(this.gameObject);
            this.Cursor.SetActive(false);
        }

        /// <summary>
        /// 表示更新
        /// </summary>
        public void UpdateView()
        {
            // Empty slot: the vacancy label and LoadBG show and Loading hides. ItemNum is hidden
            // in both branches.
            if (this.equipment == null)
            {
                this.ItemName.SetActive(false);
                this.ItemNum.SetActive(false);
                this.VacantLabel.SetActive(true);
                // Calls the two-argument overload, which applies at once rather than as a
                // coroutine.
                this.visNowLoading(false, true);
            }
            else
            {
                this.ItemName.GetComponent<UILabel>().text = this.equipment.Name;
                this.ItemName.SetActive(true);
                this.ItemNum.SetActive(false);
                this.VacantLabel.SetActive(false);
            }
        }

        /// <summary>
        /// 装備アイテム画像更新
        /// </summary>
        public void UpdateImage()
        {
            if (this.equipment == null)
            {
                // Thumb is hidden only for an empty slot; otherwise the load callback activates
                // it.
                Transform hasThumb = this.gameObject.transform.FindChild("Thumb");
                if ( hasThumb != null )
                {
                    hasThumb.gameObject.SetActive(false);
                }
                return;
            }
            StartCoroutine( this.requestAssetBundle() );
        }

        /// <summary>
        /// AssetBundleをリクエストする
        /// </summary>
        private IEnumerator requestAssetBundle()
        {
            // The coroutine overload runs to its first yield immediately, so Loading and LoadBG
            // appear in this same call.
            StartCoroutine(this.visNowLoading(true));

            AssetBundleInfoStructure abInfo = this.equipment.GetImageAssetBundleInfo();
            // Without bundle info, the loading parts stay visible.
            if (abInfo == null) { yield break; }

            this.abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
            this.abRequest.SetCallback((Texture2D texture) =>
            {
                if (texture == null) { return; }

                // The callback requires a Thumb child; the load succeeds only for slots that have
                // one.
                GameObject obj = this.gameObject.transform.FindChild("Thumb").gameObject;

                obj.SetActive(true);
                this.SetUITexture(obj, texture);

                UITexture ui = obj.GetComponent<UITexture>();
                ui.color = new Color(255f, 255f, 255f, 1f);

                // Loading is hidden only after the texture is set; UpdateView then refreshes the
                // name and labels.
                StartCoroutine(this.visNowLoading(false));

                this.UpdateView();

            });

            StartCoroutine(this.abRequest.Load(null, false, true));
            yield return null;
        }

        /// <summary>
        /// Returns null when Thumb has no UITexture or no texture has been assigned yet.
        /// </summary>
        public Texture2D GetItemTexture()
        {
            GameObject obj = this.gameObject.transform.FindChild("Thumb").gameObject;
            if( obj == null){ return null;}
            UITexture tex = obj.GetComponent<UITexture>();
            if (tex == null || tex.mainTexture == null)
            {
                return null;
            }
            return (Texture2D)tex.mainTexture;
        }

		/// <summary>
		/// Unlike the coroutine overload, this keeps LoadBG visible for an empty slot: for example,
		/// (false, true) turns Loading off and LoadBG on.
		/// </summary>
		private void visNowLoading(bool isLoading, bool isVacant)
		{
			Transform loading = this.gameObject.transform.FindChild("Loading");
			Transform loadBG = this.gameObject.transform.FindChild("LoadBG");
			if (loading != null)
				loading.gameObject.SetActive(isLoading);
			if (loadBG != null)
				loadBG.gameObject.SetActive(isLoading || isVacant);
		}

        /// <summary>
        /// ローディング画像の表示切り替え
        /// </summary>
        private IEnumerator visNowLoading(bool visFlag)
        {
			// Both children are looked up by name, and a missing one is skipped; both are set to
			// the same flag.
			Transform loadingTrans = this.gameObject.transform.FindChild("Loading");
			Transform loadingBgTrans = this.gameObject.transform.FindChild("LoadBG");
            
            if(loadingTrans != null)
            {
                loadingTrans.gameObject.SetActive( visFlag );
            }
            if (loadingBgTrans != null)
            {
                loadingBgTrans.gameObject.SetActive( visFlag );
            }
            yield return null;
        }
	}	
}
