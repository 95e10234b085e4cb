/*
 * Implements a grid cell that shows one card with its image, number label and rarity icon, or a
 * "?" placeholder when the card is not completed. Init stores the card and hides everything, but
 * it leaves IsCompleted true, so a placeholder needs SetAsQuestion after Init. UpdateImage then
 * either loads the 128x128 image asynchronously and calls UpdateView when it arrives, or shows the
 * placeholder at once. A loading indicator under CardImage/Loading is visible while the image
 * request is pending.
 */
#region Using directives
using C.Ucard.Object;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility.Server;
#endregion Using directives

namespace C.Ucard.Object
{
    public class CardObject : C.Object.ListObjectBase
    {
        /// <summary>
        /// カード画像
        /// </summary>
        public GameObject   CardImage;
        /// <summary>
        /// カードの名前
        /// </summary>
        public GameObject   CardName;
        public GameObject   CardDeckImage;
        /// <summary>
        /// カードタイプ
        /// </summary>
        public GameObject   CardTypeImage;
        /// <summary>
        /// ?(完成前)
        /// </summary>
        public GameObject   Question;
        // 図鑑
        /// <summary>
        /// カード完成判定フラグ
        /// </summary>
        protected bool      IsCompleted = true;
        /// <summary>
        /// データ構造
        /// </summary>
        protected Models.CardStructure   Structure;

        /// <summary>
        /// カード画像読込リクエスト
        /// </summary>
        public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }

        /// <summary>
        /// 完成状態にします。
        /// </summary>
        public void SetAsCompleted()
        {
            IsCompleted = true;
        }

        /// <summary>
        /// 未完成状態にします
        /// </summary>
        public void SetAsQuestion()
        {
            IsCompleted = false;
        }
        /// <summary>
        /// Read-only view of the completion flag set by Init, SetAsCompleted and SetAsQuestion.
        /// </summary>
        public bool GetIsCompleted {
            get { return IsCompleted; }
        }

        // ListObjectのoverride
        #region Callbacks

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="st"></param>
        public void Init(Models.CardStructure st)
        {
            // Structure must be set before resetQuestion, because setRealityIcon reads its Rank.
            Structure = st;
            CardImage.SetActive(false);

            // 通常表示に
            resetQuestion();
            // resetQuestion leaves the flag false, so this line makes completed the default after
            // Init.
            IsCompleted = true;
        }
        public Models.CardStructure GetStructure()
        {
            return Structure;
        }

        /// <summary>
        /// 図鑑表示の更新
        /// </summary>
        public void UpdateView()
        {
            // In the completed state the image, label and rarity icon are turned on. Otherwise
            // only "?" is shown, and the other parts keep the hidden state that Init gave them.
            if (IsCompleted) {

                // lsitのラベルを更新
                CardImage.SetActive(true);
                updateListLabel();
                setRealityIcon(true);
                toggleListLabelRender(true);

                Question.SetActive(false);
            }
            else {
                Question.SetActive(true);
            }
        }

        public void UpdateImage()
        {
            if (IsCompleted) {
                // In this branch the image and labels appear only once the asynchronous load
                // delivers a texture.
                StartCoroutine(requestAssetBundle());
            } else {
                // The placeholder path needs no download, so the loading indicator is hidden and
                // the view updated at once.
                StartCoroutine(visNowLoading(false));
                UpdateView();
            }
        }

        /// <summary>
        /// 画像を非同期で取得してセットします。
        /// </summary>
        /// <returns>The asset bundle.</returns>
        private IEnumerator requestAssetBundle()
        {
            StartCoroutine(visNowLoading(true));

            if (Structure == null) {
                yield break;
            }

            AssetBundleInfoStructure abInfo = Structure.Image128x128AbInfo;
            if (abInfo == null) {
                yield break;
            }

            // AssetbundleManager を利用してロード
            abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
            // A null texture leaves both the indicator and the view as they were.
            abRequest.SetCallback(delegate (Texture2D texture) {
                if (texture == null) {
                    return;
                }
                SetUITexture(CardImage, texture);
                StartCoroutine(visNowLoading(false));
                // The view is updated only after the texture is set, so the card never shows
                // without its image.
                UpdateView();
            });
            // The load runs on the global G instance rather than on this cell, so its lifetime is
            // not tied to this cell being active.
            Utility.Singleton<Utility.G>.Instance.StartCoroutine(abRequest.Load(null, 
                true, true));
        }

		/// <summary>
		/// ListObjectBaseのupdateを継承
		/// </summary>
		override public void OnUpdate()
		{
		}
		public bool IsViewableInListView 
		{
			// True when the list controller considers this cell's Position to be within its
			// visible area.
			get { return ListViewController.IsViewable(Position); }
		}

        /// <summary>
        /// 画像の下のラベルを更新する
        /// </summary>
        private void updateListLabel()
        {
            // ユニットIDをセットする
            var label = transform.FindChild("Label").gameObject.GetComponent<UILabel>();
            // The label shows the card's ViewId, not its internal id.
            label.text = string.Format("No.{0}", Structure.ViewId);
        }

        private void updateTypeLine()
        {
            var line = transform.FindChild("TypeLine").gameObject.GetComponent<UISprite>();
            line.spriteName = Structure.Type.TypelineSpriteName;
        }

        private IEnumerator visNowLoading(bool visFlag)
        {
            // 画像の上にNowLoadingを出す
            Transform t = transform.FindChild("CardImage/Loading");
            // The indicator is optional; a missing child is skipped.
            if (t) {
                GameObject loadImg = t.gameObject;
                loadImg.SetActive(visFlag);
            }
            yield return null;
        }

        private void toggleListLabelRender(bool flag)
        {
            var listLabel = gameObject.transform.FindChild("Label");
            if (listLabel != null)  {
                listLabel.gameObject.SetActive(flag);
            }
        }

        private void setRealityIcon(bool flag)
        {
            // Unlike the label lookup, this path is not checked, so the cell prefab must contain
            // CardImage/Rarerty.
            var rare = transform.FindChild("CardImage/Rarerty").gameObject;
            var sp = rare.GetComponent<UISprite>();
            sp.spriteName = Structure.Rank.RateIconSpriteName;
            rare.SetActive(flag);
        }

        protected GameObject cachedAtlasGo;
        public GameObject GetCachedAtlasGo()
        {
            return cachedAtlasGo;
        }

        /// <summary>
        /// Returns the cell to a fully hidden state: placeholder off, label off, image off and
        /// rarity icon off.
        /// </summary>
        private void resetQuestion()
        {
            if(Question != null) {
                Question.SetActive(false);
            }
            toggleListLabelRender(false);
            CardImage.SetActive(false);
            setRealityIcon(false);

            // 未完成に
            IsCompleted = false;
        }
        #endregion Callbacks
    }
}
