/*
 * Shows one card thumbnail in a list: it holds a master card (Structure) and, optionally, a
 * user-owned card, builds a caption that depends on SortKey, and loads the card's 128x128 image
 * from an asset bundle. Init stores the card and hides the image. UpdateImage starts
 * requestAssetBundle, which hides the overlays and issues a request. When the texture arrives, the
 * callback shows the image, caption and CardReality icon, calls UpdateView to refresh the caption,
 * icon, ArousalHasBeen marker and lock icon, and tells the GeneralCardObject on EXParts to re-show
 * its extra parts. abRequest and isLoading are shared between the coroutine and its callback so
 * that only the latest request takes effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Models;
using Utility.Server;
using Utility;

namespace C.Ucard.Object
{
    public class CardRawObject : C.Object.ListObjectBase
    {
		// オブジェクト情報
		public GameObject CardImage;
		public GameObject CardLoading;
		public GameObject CardLabel;
		public GameObject CardReality;
		public GameObject ArousalHasBeen;
		public GameObject LockIcon;
        public GameObject EXParts;

        /// <summary>
        /// Set by Init and cleared by Reset. The image load and setRealityIcon always read this
        /// field, even when a user card is set.
        /// </summary>
        protected CardStructure Structure = null;
        private UserCardStructure ucStructure = null;
        /// <summary>
        /// Replaced on every load. The callback compares itself against this value, so a late
        /// texture from an earlier request is dropped.
        /// </summary>
        public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }
        /// <summary>
        /// True from just before Load starts until the current request's callback runs. It is not
        /// set when the coroutine exits early for missing data.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Any key that is not matched in GetSortTypeText, including null, falls through to the
        /// level caption.
        /// </summary>
        private string sortKey = "ViewId";

        public bool IsLoading()
        {
            return isLoading;
        }

        public UserCardStructure UCardStructure
        {
            set { ucStructure = value; }
            get { return ucStructure; }
        }

        public string SortKey
        {
            set { sortKey = value; }
            get { return sortKey; }
        }

        /// <summary>
        /// With a user card, the caption follows SortKey; for example, SortKey "HP" with Hp 350
        /// gives "HP 350". Unknown keys show the level, prefixed by an NGUI colour tag at max
        /// level. Without a user card but with Structure, it shows "No." plus ViewId. With neither,
        /// it returns an empty string.
        /// </summary>
        public string GetSortTypeText()
        {
            var uc  = ucStructure;
            // In practice this is only used when uc is null, so the fallback caption always comes
            // from Structure.
            var card = uc != null ? uc.Card : Structure;
            string sortText = "";

            if(uc != null)
            {
                switch( SortKey )
                {
                    case "HP":
                        sortText = string.Format("HP {0}", uc.Hp.ToString() );
                        break;
                    case "Power":
                        sortText = string.Format("攻撃 {0}", uc.Power.ToString() );
                        break;
                    case "Defence":
                        sortText = string.Format("防御 {0}", uc.Defence.ToString() );
                        break;
                    case "Heal":
                        sortText = string.Format("回復 {0}", uc.Heal.ToString() );
                        break;
                    case "Rank":
                        sortText = string.Format("{0}", uc.Rank.Name );
                        break;
                    case "Cost":
                        sortText = string.Format("コスト {0}", uc.BattlePt.ToString() );
                        break;
                    case "Type":
                        sortText = string.Format("{0} 属性", uc.Card.Type.Name );
                        break;
                    case "ViewId":
                        sortText = string.Format("No.{0}", uc.Card.ViewId );
                        break;
                    default:
                        // This default branch handles a "Level" key as well as any unrecognised
                        // key.
                        if ( uc.IsMaxLevel )
                        {
                            sortText = string.Format( "[cc6633]LV：{0}", uc.Level );
                        }
                        else
                        {
                            sortText = string.Format( "LV：{0}", uc.Level );
                        }
                        break;
                }
            }
            else if( card != null)
            {
                sortText = string.Format("No.{0}", card.ViewId );
            }

            return sortText;
		}
        
		/// <summary>
		/// Must run before UpdateImage. The image stays inactive here and becomes visible only once
		/// a texture has loaded.
		/// </summary>
		public void Init(CardStructure st)
		{
			Structure = st;
			CardImage.SetActive(false);
            CardLoading.SetActive(false);
		}

        /// <summary>
        /// Clears only the master card. The user card and sort key stay, and
        /// GeneralCardObject.Reset clears UCardStructure separately.
        /// </summary>
        public void Reset()
        {
            Structure = null;
        }

        public CardStructure GetStructure()
        {
            return Structure;
        }

        /// <summary>
        /// The ArousalHasBeen marker shows when GetCardAbilities returns at least one entry for the
        /// current user. The lock icon mirrors LockFlag. Without a user card, both keep their
        /// previous state.
        /// </summary>
        public void UpdateView()
        {
            updateListLabel();
            setRealityIcon();
            if (this.ucStructure != null)
            {
                if (this.ucStructure.GetCardAbilities(G.Instance.User.St,true).Count > 0)
                {
                    ArousalHasBeen.SetActive(true);
                }
                else
                {
                    ArousalHasBeen.SetActive(false);
                }

                if (this.ucStructure.LockFlag == true)
                {
                    LockIcon.SetActive(true);
                }
                else
                {
                    LockIcon.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Does nothing without a master card. Activating the image is safe because the coroutine
        /// immediately scales it to zero until the texture arrives.
        /// </summary>
        public void UpdateImage()
        {
            if(Structure != null)
            {
                CardImage.SetActive(true);
                StartCoroutine( requestAssetBundle() );
            }
        }

        private IEnumerator requestAssetBundle()
        {
            // Overlays stay hidden while loading, so only the loading indicator is visible. On a
            // null texture or missing bundle info they remain hidden.
            CardLoading.SetActive(true);
            CardLabel.SetActive(false);
            CardReality.SetActive(false);
            ArousalHasBeen.SetActive(false);
            LockIcon.SetActive(false);

			// Zero scale keeps the already active image invisible; the callback restores it to
			// 64x64.
			CardImage.transform.localScale = Vector3.zero;

            // On these early exits the loading indicator stays on and isLoading is left unchanged.
            if (Structure == null) { yield break; }
            AssetBundleInfoStructure abInfo = Structure.Image128x128AbInfo;
            if (abInfo == null) { yield break; }

            var request = new AssetBundleRequestManager<Texture2D>(abInfo);
            abRequest = request;
            abRequest.SetCallback((Texture2D texture)=>
            {
                // A callback from a request that is no longer current is ignored.
                if (abRequest != request) { return; }
                // Cleared even for a null texture. In that case the loading indicator stays
                // visible and the overlays stay hidden.
                this.isLoading = false;
                if (texture == null) { return; }
                CardImage.transform.localScale = new Vector3(64, 64, 1);
                SetUITexture(CardImage, texture);
                CardLoading.SetActive(false);
                CardLabel.SetActive(true);
                CardReality.SetActive(true);
				this.UpdateView();
                // EXParts is set by GeneralCardObject.Init and cleared by its Reset, so this
                // notification reaches only a frame that still owns this raw card.
                if(EXParts != null)
                {
                    GeneralCardObject sc = EXParts.GetComponent<GeneralCardObject>();
                    sc.AddPartsViewOK();
                }
            });

            // Set before Load starts, because a coroutine runs up to its first yield at once and
            // the callback could fire before the next line returns.
            this.isLoading = true;
			G.Instance.StartCoroutine(abRequest.Load(null, true, true));
        }

        // リストのラベル更新
		private void updateListLabel()
		{
			// Refreshes the caption with the current SortKey and user card.
			UpdateText(CardLabel, GetSortTypeText());
		}

        // リアリティアイコンの領域タイプ更新
        private void setRealityIcon()
        {
            // The sprite is changed only when a master card is present; otherwise it keeps its old
            // sprite name.
            UISprite sprite = CardReality.GetComponent<UISprite>();
            if (Structure != null)
            {
                sprite.spriteName = Structure.Rank.RateIconSpriteName;
            }
        }
	}	
}
