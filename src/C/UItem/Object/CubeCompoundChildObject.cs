/*
 * Renders one reward slot of a cube trade. The three-argument Initialize supplies the reward, a
 * resource manager holding the textures and the trade definition. UpdateView then draws the
 * thumbnail, the summary and description pair, and the remaining-trade count. RenderImage and
 * RenderStockNum read the manager and trade definition, which only that overload sets. The
 * RewardTexuture getter renders on demand and keeps looping until a texture is set or RenderImage
 * has flagged that the reward has no image.
 */
using UnityEngine;
using Utility;
using Utility.Server;
using Models;

namespace C.UItem.Object
{
	public class CubeCompoundChildObject : drataLorBehaviour
	{
		public RewardObject RewardObject {
			get {
				return rewardObj;
			}
		}

		public Texture2D RewardTexuture {
			get {
				if(this.texture == null) {
					RenderImage();
					while(this.texture == null && noImage == false) continue;
				}

				return this.texture;
			}
			set {
				this.texture = value;
			}
		}

		public GameObject Stock;
		public GameObject Thumbnail;
		public GameObject Description;
		protected ResourceManager manager;
		protected RewardObject rewardObj;
		protected Texture2D texture;
		CubeTradeStructure cubeTradeStructure;
		private bool noImage;

		public void Initialize(RewardObject rewardObj) {
			this.rewardObj = rewardObj;
		}

		public void Initialize(RewardObject rewardObj, ResourceManager manager, CubeTradeStructure tradeStruct) {
			this.rewardObj = rewardObj;
			this.manager = manager;
			this.cubeTradeStructure = tradeStruct;
		}

		/// <summary>
		/// UIビューの更新
		/// </summary>
		public void UpdateView()
		{
			RenderImage();
			RenderDescription();
			RenderStockNum();
		}

		public void RenderImage()
		{
			var abInfo = rewardObj.GetImageAssetBundleInfo();
			if(abInfo == null) {
				// Marks the slot as imageless so the RewardTexuture getter stops waiting for a
				// texture.
				noImage = true;
				return;
			}

			var texture = manager.GetTexture(abInfo.Id);
			// The thumbnail scale is half the texture size less 5 on each axis, so a 140x140
			// texture gives a scale of 65 by 65.
			var x = texture.width / 2f - 5f;
			var y = texture.height  / 2f - 5f;

			GameObject thumbGo = Thumbnail.transform.FindChild("Image").gameObject;
			thumbGo.transform.localScale = new Vector3(x, y, -100);
			SetUITexture(thumbGo, texture);
			RewardTexuture = texture;
		}

		public void RenderDescription()
		{
			GameObject titleGo = Description.transform.FindChild("Title").gameObject;
			GameObject descGo = Description.transform.FindChild("Description").gameObject;
			UpdateText(titleGo, rewardObj.GetSummary());
			UpdateText(descGo, getDescriptionWithRewardType());
		}

		public void RenderStockNum()
		{
			GameObject numGo = Stock.transform.FindChild("Num").gameObject;
			GameObject textGo = Stock.transform.FindChild("Text").gameObject;

			var rewardType = rewardObj.GetRewardType();

			// For these non-card reward types the caption label is hidden, while the number label
			// below is still written.
			if(rewardType == "gold" || rewardType == "gacha_pt" || rewardType == "item" || rewardType == "coin") {
				textGo.SetActive(false);
			}

			var userNum = 0;
			if(rewardType.Equals("card")) {
				// Only cards have a limit. Remaining trades equal TradeLimitCount minus trades
				// already made, floored at 0. Four or more digits display as "999+", so 1000
				// remaining shows "999+".
				userNum = this.cubeTradeStructure.TradeLimitCount - G.Instance.User.St.GetCubeTradeNum(this.cubeTradeStructure);
				if(userNum <= 0) {
					userNum = 0;
				}
				if(userNum.ToString().Length >= 4) {
					string largeNum = "999+";
					UpdateText(numGo, largeNum);
				} else {
					UpdateText(numGo, userNum);
				}
			} else {
				UpdateText(numGo, "制限なし");
			}
		}

		/// <summary>
		/// Cards get a colour-tagged line of minimum HP, attack, defence and heal stats. Items use
		/// their definition's description. Gold, gacha points, coins and any other type give an
		/// empty string.
		/// </summary>
		private string getDescriptionWithRewardType() {
			string desc = string.Empty;

			switch (rewardObj.GetRewardType()) {
			case "card":
				var con1 = this.rewardObj as CardRewardObject;
				var card = con1.GetContent().Card;
				desc = string.Format("[ffff99]HP [ffffff]{0} [ffff99]攻 [ffffff]{1} [ffff99]防 [ffffff]{2} [ffff99]回 [ffffff]{3} ", card.HpMin, card.PowerMin, card.DefenceMin, card.HealMin);
				break;
			case "item":
				var con2 = this.rewardObj as ItemRewardObject;
				desc = con2.GetContent().Desc;
				break;
			case "gold":
				break;
			case "gacha_pt":
				break;
			case "coin":
				break;
			}
			return desc;
		}
	}
}
