/*
 * Shows one list row for a gift from another user: sender nickname, leader card level and rank
 * sprite, gift name, and two images loaded from asset bundles. Init must store the
 * UserGiftStructure before UpdateView reads it. The images arrive through callbacks after
 * UpdateView returns.
 */
using UnityEngine;
using System;
using Models;
using Utility.Server;
using C.Object;


namespace C.Friend.Object
{
	public class FriendGiftObject : ListObjectBase
	{
		/// <summary>
		/// Set only by Init; GetStructure hands it back to code that works with the row.
		/// </summary>
		protected UserGiftStructure Structure;
		
		public GameObject UserName;
		public GameObject LeaderUcardImage;
		public GameObject LeaderUcardLevel;
		public GameObject GiftObjectImage;
		public GameObject GiftObjectName;
		public GameObject LeaderUcardElements;
		public GameObject DotViewArea;
		
		/**
		 * 初期化
		 * */
		public void Init(UserGiftStructure st)
		{
			Structure = st;
		}
		
		/**
		 * 構造体取得
		 * */
		public UserGiftStructure GetStructure()
		{
			return  Structure;
		}

		/**
		 * 見た目更新
		 * */
		public void UpdateView()
		{
			UserName.GetComponent<UILabel>().text = string.Format("{0}からのギフト", Structure.Nickname);
			// Example: a leader card at level 25 shows "LV：25".
			LeaderUcardLevel.GetComponent<UILabel>().text = string.Format("LV：{0}",Structure.LeaderUcard.Level);
			GiftObjectName.GetComponent<UILabel>().text = Structure.Gift.Name;
			LeaderUcardElements.GetComponent<UISprite>().spriteName = Structure.LeaderUcard.Card.Rank.RateUcardSpriteName;
			loadCardImage();
			loadGiftImage();
		}

		/**
		 * カード画像
		 * */
		private void loadCardImage()
		{
			AssetBundleInfoStructure assetbundleData = null;
			// Without asset bundle info the card image is left unchanged; a null texture in the
			// callback is also ignored.
			assetbundleData  = Structure.LeaderUcard.Card.Image128x128AbInfo;
			if(assetbundleData == null) {
				return;
			}
			AssetBundleRequestManager<UnityEngine.Texture2D> manager = new AssetBundleRequestManager<UnityEngine.Texture2D>(assetbundleData);
			manager.SetCallback((texture) =>
			                    {
				if(texture == null) {
					return;
				}
				SetUITexture(LeaderUcardImage, texture);
			});
			StartCoroutine(manager.Load());
		}

		/**
		 * ギフトオブジェクト画像
		 * */
		private  void loadGiftImage()
		{
			// The gift image info comes from the gift's reward object and is skipped when null, in
			// the same way as the card image.
			AssetBundleInfoStructure assetbundleData = Structure.Gift.RewardObject.GetImageAssetBundleInfo();
			if(assetbundleData == null) {
				return;
			}
			AssetBundleRequestManager<UnityEngine.Texture2D> manager = new AssetBundleRequestManager<UnityEngine.Texture2D>(assetbundleData);
			manager.SetCallback((texture) =>
			                    {
				if(texture == null) {
					return;
				}
				SetUITexture(GiftObjectImage, texture);
			});
			StartCoroutine(manager.Load());
		}
	}
}
