/*
 * Fills a row in the send-gift friend list from a UserFriendStructure. UpdateView writes a
 * combined level and nickname label, the leader-card level and rank sprite, then starts the leader
 * image load on G.Instance. It also runs a coroutine on this row that fills wanted-gift slots from
 * the inspector arrays WantGifts and WantGiftEmptys. Init must run before UpdateView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;

namespace C.Friend.Object
{
	/// <summary>
	/// フレンド情報.
	/// </summary>
	public class SendGiftFriendObject : C.Object.ListObjectBase
	{
		#region Field.
		
		/// <summary>
		/// データ格納用.
		/// </summary>
		/// <remarks>
		/// 	本来必要ない物だが、細かな仕様変化をセーブデータで引継ぐため
		/// </remarks>
		protected UserFriendStructure Structure = null;
		/// <summary>
		/// レベル UI要素.
		/// </summary>
		public GameObject NicknameAndLevel;

		/// <summary>
		/// ダレカさんのリーダーユニットカード
		/// </summary>
		public GameObject LeaderUcardImage;
		public GameObject LeaderUcardLevel;
		public GameObject LeaderUcardElements;
		
		/// <summary>
		/// 欲しがっているギフト
		/// </summary>
		public GameObject[] WantGifts = new GameObject[3];
		public GameObject[] WantGiftEmptys = new GameObject[3];
		
		/// <summary>
		/// ギフト受け取りボタン
		/// </summary>
		public GameObject ReceiveBtn;
		public GameObject DotViewArea;
		#endregion
		
		#region Public method.
		
		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init(UserFriendStructure st)
		{
			this.Structure = st;
		}
		
		/// <summary>
		/// 持っているデータを返します.
		/// </summary>
		public UserFriendStructure GetStructure()
		{
			return this.Structure;
		}
		
		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateView()
		{
			// Level and nickname share one label, separated by four spaces; level 12 with nickname
			// "A" gives "12    A".
			this.NicknameAndLevel.GetComponent<UILabel>().text = string.Format("{0}    {1}", this.Structure.Level, this.Structure.Nickname);
			this.LeaderUcardLevel.GetComponent<UILabel>().text	= string.Format("LV：{0}", this.Structure.LeaderUcard.Level);
			this.LeaderUcardElements.GetComponent<UISprite>().spriteName = Structure.LeaderUcard.Card.Rank.RateUcardSpriteName;
			this.loadCardImage();
			StartCoroutine(this.loadWantGiftsImage());
		}

		/// <summary>
		/// Overrides the base OnUpdate with an empty body.
		/// </summary>
		public override void OnUpdate() {
			// 何もしない
		}

		/// <summary>
		/// カードユニットの画像を取得
		/// </summary>
		void loadCardImage()
		{
			AssetBundleInfoStructure ab_info = null;
			ab_info = this.Structure.LeaderUcard.Card.Image128x128AbInfo;
			if(ab_info == null)
			{
				return;
			}
			AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
			procObj.SetCallback((texture) => {
				if(texture == null)
				{
					return;
				}
				this.SetUITexture(this.LeaderUcardImage, texture);
			});
			G.Instance.StartCoroutine( procObj.Load() );
		}
		
		/// <summary>
		/// 欲しがっている物の画像取得
		/// </summary>
		IEnumerator loadWantGiftsImage()
		{
			int index = 0;
			foreach (GiftStructure gift in this.Structure.WantGifts) {			
				// A null gift shows the empty placeholder in its own slot and still advances
				// index.
				if(gift == null)
				{
					this.WantGiftEmptys[index].SetActive(true);
					this.WantGifts[index].SetActive(false);
				}
				else
				{
					AssetBundleInfoStructure ab_info = gift.RewardObject.GetImageAssetBundleInfo();
					if(ab_info == null)
					{
						// continue skips the index++ below, so the next gift reuses this slot; for
						// [A without image info, B], B is shown in slot 0.
						continue;
					}
					AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
					G.Instance.StartCoroutine( procObj.Load() );
					// The load runs on G.Instance while this coroutine waits frame by frame for
					// EndLoading.
					while( !procObj.EndLoading ) 
					{
						yield return null;
					}
					this.WantGiftEmptys[index].SetActive(false);
					this.WantGifts[index].SetActive(true);
					this.SetUITexture(this.WantGifts[index], procObj.GetFromCache());
					UITexture icon = this.WantGifts[index].GetComponent<UITexture>();
					// Depth is forced to 2 after the texture is applied.
					icon.depth = 2;	// Depth Fix
				}
				index++;
			}
		}
		#endregion
	}
}
