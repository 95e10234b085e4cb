using System.Collections;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using C.Object;

namespace C.Root.Object
{
	/// <summary>
	/// プレゼント
	/// DefaultView.Vertical
	/// HorizonalListView
	/// </summary>
	public class PresentObject : ListObjectBase
	{
		#region UIコントロール
		/// <summary>
		/// プレゼント画像
		/// </summary>
		public GameObject RewardObjectImage;
		/// <summary>
		/// プレゼント名
		/// </summary>
		public GameObject PresentName;
		/// <summary>
		/// プレゼント理由
		/// </summary>
		public GameObject PresentReason;
		/// <summary>
		/// プレゼント登録日時
		/// </summary>
		public GameObject PresentDate;
		/// <summary>
		/// 受け取りボタン
		/// </summary>
		public GameObject ReceiveBtn;
		/// <summary>
		/// 受け取り期限
		/// </summary>
		public GameObject LimitDate;
		/// <summary>
		/// カードレアリティ
		/// </summary>
		public GameObject CardRank;

		/// <summary>
		/// プレゼントのデータ
		/// </summary>
		protected PresentStructure Structure;
		/// <summary>
		/// ローディング完了
		/// </summary>
		public bool EndLoadImage;

		#endregion

		#region 初期化

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="st">St.</param>
		public void Init(PresentStructure st)
		{
			Structure = st;
		}

		#endregion


		public PresentStructure GetStructure()
		{
			return Structure;
		}

		#region UIの更新

		/// <summary>
		/// 表示文字列のセット
		/// </summary>
		public void UpdateView(bool isReceived)
		{
			// Cleared first so the list waits on this row; only the image load, or the
			// claimed-gift branch, sets it back to true.
			EndLoadImage = false;
			if (!isReceived) {
				var rewardObject = Structure.RewardObject;
				// 名前
				PresentName.GetComponent<UILabel>().text = rewardObject.GetSummary();
				// 理由
				PresentReason.GetComponent<UILabel>().text = Structure.Reason;
				// 日付
				PresentDate.GetComponent<UILabel>().text = string.Format("{0}前", Structure.CreatedDt.ToDeltaString());
				// 受け取り期限
				LimitDate.GetComponent<UILabel>().text = "受け取り期限 " + Structure.CreatedDt.GetLimitDate(ConstantsStructure.Get().PRESENT_RECEIVE_DAY_LIMIT);
				// 受け取りボタンの有効化
				ReceiveBtn.SetActive(true);
				// A row hidden by scroll culling is switched back on here, since StartCoroutine on
				// an inactive object would not run the image load.
				if (!this.gameObject.activeSelf) {
					this.gameObject.SetActive (true);
				}
				// カードの場合はレア度画像も表示
				if (rewardObject.GetRewardType() == "card") {
					// Card rows shift the name to x = -58 to leave room for the rarity icon beside
					// it.
					var namePos = PresentName.transform.localPosition;
					namePos.x = -58f;
					PresentName.transform.localPosition = namePos;
					// データ取得
					var card = CardStructure.Get(Structure.RewardData.card_id);
					// An unknown card id leaves the rarity icon in whatever state the prefab or an
					// earlier use left it.
					if (card != null) {
						UISprite rankSprite = CardRank.GetComponent<UISprite>();
						rankSprite.spriteName = card.Rank.RateIconSpriteName;
						CardRank.SetActive(true);
					}
				}
				// ロード開始
				StartCoroutine(loadImage());
			} else {
				// 名前
				PresentName.GetComponent<UILabel>().text = Structure.RewardObject.GetSummary();
				// 理由
				PresentReason.GetComponent<UILabel>().text = Structure.Reason;
				// 日付
				PresentDate.GetComponent<UILabel>().text = string.Empty;
				// 受け取り期限
				LimitDate.GetComponent<UILabel>().text = string.Empty;
				// 受け取りボタンの有効化
				ReceiveBtn.SetActive(false);

				// Claimed rows load no image, so they report done at once; otherwise the list
				// waiting on EndLoadImage would stall.
				EndLoadImage = true;
			}
		}

		private IEnumerator loadImage()
		{
			var abInfo = Structure.RewardObject.GetImageAssetBundleInfo();
			// With no asset bundle info there is nothing to load, so the row reports done at once
			// and the list loop waiting on it moves on.
			if (abInfo == null) {
				EndLoadImage = true;
				yield break;
			}

			var abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			abRequest.SetCallback((Texture2D texture) => {
				// Set before the null check so a failed load still releases the waiting list.
				EndLoadImage = true;
				if (texture == null) {
					return;
				}
				SetUITexture(RewardObjectImage, texture);
			});
			// Run on G.Instance rather than this row, so the load keeps going if the row is
			// deactivated or destroyed.
			G.Instance.StartCoroutine (abRequest.Load(null, false, true));
		}
		#endregion
	}
}
