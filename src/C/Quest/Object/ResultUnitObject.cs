/*
 * Sets up and draws one unit card tile on the quest result screen. Init stores the card, resets
 * the display flags and uses "Lv" as the sort key. UpdateView then loads the 140x140 card image
 * asynchronously and fills in the type line and main label. newGetUnit marks the tile as newly
 * obtained by showing NewImg and starting its scale tween.
 */
using System;
using Models;
using UnityEngine;
using C.Ucard.Object;
using Utility;
using Utility.Server;

namespace C.Quest.Object
{
    public class ResultUnitObject : UnitObject
    {
		/// <summary>
		/// 初期化処理
		/// </summary>
		/// <param name="ucard">Ucard.</param>
		/// <param name="resourceManager"></param>
		public void Init(UserCardStructure ucard, ResourceManager resourceManager)
		{
			this.startAbRequest = false;
			this.IsUnionSelect = false;
			this.IsDeckCard = false;
			this.isDummyImageActive = true;
			this.SortKey = "Lv";
			this.Structure = ucard;
			this.resourceManager = resourceManager;
			transform.FindChild("CardImage/Sprite").gameObject.SetActive(true);
			transform.FindChild("NewImg").gameObject.SetActive(false);
		}

		/// <summary>
		/// The main label text comes from GetMainTxtBySortKey with the key stored in SortKey, which
		/// is "Lv" right after Init.
		/// </summary>
		public void UpdateView()
		{
			this.renderCardImage();
			this.UpdateTypeLine();
			this.SetMainLabel(GetMainTxtBySortKey(this.Structure, this.SortKey));
		}

		// newGetUnit クエスト後の新規取得ユニットを表示する
		public void newGetUnit(){
			transform.FindChild("NewImg").gameObject.SetActive(true);
			TweenScale ts = GetComponent<TweenScale>();
			if (ts){
				ts.enabled = true;
			}
		}

		#region private method
		/// <summary>
		/// When the card has no image bundle info, the method returns without touching the sprite,
		/// so it keeps whatever it already shows; a null texture from the load is ignored the same
		/// way.
		/// </summary>
		private void renderCardImage()
		{
			var sprite = transform.FindChild("CardImage/Sprite").gameObject;

			var loadAssetBundleInfo = this.Structure.Card.Image140x140AbInfo;
			if(loadAssetBundleInfo == null)
			{
				return;
			}

			// BaseCardImage結果を受け取って処理
			var manager = new AssetBundleRequestManager<Texture2D>(loadAssetBundleInfo);
			manager.SetCallback(delegate(Texture2D texture) {
				if(texture == null){
					return;
				}

				this.SetUITexture(sprite, texture);
			});
			// The coroutine runs on the G singleton, not on this component, so the load does not
			// depend on this object's own coroutines.
			Singleton<G>.Instance.StartCoroutine(manager.Load(null, false, true));
		}
		#endregion

		public void SetResourceManager(ResourceManager resourceManager)
		{
			this.resourceManager = resourceManager;
		}

		protected ResourceManager resourceManager { get; set; }
	}
}
