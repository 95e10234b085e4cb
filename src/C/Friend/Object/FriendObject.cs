/*
 * Fills one friend-list row from a UserFriendStructure. Init stores the structure and rebinds four
 * labels by child name. UpdateView then writes the last-login, level, nickname, leader-card level
 * and rank sprite fields from that structure. It also starts two image loads: the leader card
 * texture arrives through a callback, and the wanted-gift icons are filled in by a coroutine
 * hosted on G.Instance. Init has to run before UpdateView, because UpdateView reads both Structure
 * and the rebound labels.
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
	public class FriendObject : C.Object.ListObjectBase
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
		/// アリーナ称号 UI要素.
		/// </summary>
		public UILabel arenaTitle;

		/// <summary>
		/// 最終ログイン時間 UI要素.
		/// </summary>
		public UILabel lastLogin;

		/// <summary>
		/// レベル UI要素.
		/// </summary>
		public UILabel level;

		/// <summary>
		/// ニックネーム UI要素.
		/// </summary>
		public UILabel nickname;

		/// <summary>
		/// ダレカさんのリーダーユニットカード
		/// </summary>
		public GameObject LeaderUcardImage;
		public GameObject LeaderUcardLevel;
		public GameObject LeaderUcardElements;
		public GameObject DotViewArea;
		#endregion

		#region Public method.

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init(UserFriendStructure st)
		{
			this.Structure = st;
			this.initUpdateTargetRef();
		}

		/// <summary>
		/// 持っているデータを返します.
		/// </summary>
		public UserFriendStructure GetStructure()
		{
			return this.Structure;
		}

		/// <summary>
		/// 表示物の参照付け直し.
		/// </summary>
		private void initUpdateTargetRef()
		{
			// Child names are fixed, so these lookups replace any labels assigned in the inspector
			// with the row's own children.
			this.arenaTitle = this.transform.FindChild("ArenaTitle").GetComponent<UILabel>();
			this.lastLogin = this.transform.FindChild("LastLogin").GetComponent<UILabel>();
			this.level = this.transform.FindChild("Lv").GetComponent<UILabel>();
			this.nickname = this.transform.FindChild("UserName").GetComponent<UILabel>();
		} 

		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateView()
		{
			// The delta string from ToDeltaString gets the "前" suffix, so the label reads as
			// elapsed time since the last login.
			this.lastLogin.text = string.Format("{0}前", this.Structure.LastLoginDt.ToDeltaString());
			this.level.text		= this.Structure.Level.ToString();
			this.nickname.text	= this.Structure.Nickname;
			this.LeaderUcardLevel.GetComponent<UILabel>().text	= string.Format("LV：{0}", this.Structure.LeaderUcard.Level);
			this.LeaderUcardElements.GetComponent<UISprite>().spriteName = Structure.LeaderUcard.Card.Rank.RateUcardSpriteName;
			this.loadCardImage();
			// The coroutine is hosted on G.Instance rather than on this row, so its lifetime
			// follows that host's component, not this one.
			G.Instance.StartCoroutine(this.loadWantGiftsImage());
		}

		/// <summary>
		/// カードユニットの画像を取得
		/// </summary>
		void loadCardImage()
		{
			AssetBundleInfoStructure ab_info = null;
			ab_info = this.Structure.LeaderUcard.Card.Image128x128AbInfo;
			// With no 128x128 asset-bundle info the leader image is left exactly as the prefab had
			// it.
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
			// index counts only gifts actually shown, so slots fill from 01 with no gaps; for
			// WantGifts [null, A, B], A lands in Wants01 and B in Wants02.
			int index = 0;
			foreach (GiftStructure gift in this.Structure.WantGifts) {			
				if(gift == null)
				{
					continue;
				}
				AssetBundleInfoStructure ab_info = gift.RewardObject.GetImageAssetBundleInfo();
				if(ab_info == null)
				{
					continue;
				}
				AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D> (ab_info);
				this.StartCoroutine( procObj.Load() );
				// The load is polled once per frame, so the gifts are fetched one at a time, in
				// list order.
				while( !procObj.EndLoading ) 
				{
					yield return null;
				}
				// The slot name is built from index + 1, so index 0 targets "Wants/Empty01" and
				// "Wants/Wants01". The placeholder is hidden and the icon is shown.
				GameObject empty	= this.transform.FindChild (string.Format ("Wants/Empty0{0}", (index+1))).gameObject;
				GameObject target	= this.transform.FindChild (string.Format ("Wants/Wants0{0}", (index+1))).gameObject;
				empty.SetActive (false);
				target.SetActive (true);
				this.SetUITexture(target, procObj.GetFromCache());
				index++;
			}
		}
		#endregion
	}
}
