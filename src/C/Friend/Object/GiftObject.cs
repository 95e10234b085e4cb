/*
 * Shows a single gift as a name and an image. Init stores the GiftStructure, and UpdateView sets
 * the name label and starts loading the reward image asset. When the texture arrives, it is
 * applied and endLoading hides the loading indicator and background and shows the name.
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
	/// ギフト情報.
	/// </summary>
	public class GiftObject : C.Object.ListObjectBase
	{
		#region Field.
		
		/// <summary>
		/// ギフト名フィールド
		/// </summary>
		public GameObject GiftName;
		public GameObject GiftImage;
		public GameObject GoLoading;
		public GameObject GoLoadBG;
		/// <summary>
		/// データ格納用.
		/// </summary>
		/// <remarks>
		/// 	本来必要ない物だが、細かな仕様変化をセーブデータで引継ぐため
		/// </remarks>
		protected GiftStructure Structure;
		#endregion
		
		#region Public method.
		
		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init(GiftStructure st)
		{
			this.Structure = st;
		}
		
		/// <summary>
		/// 持っているデータを返します.
		/// </summary>
		public GiftStructure GetStructure()
		{
			return this.Structure;
		}
		
		/// <summary>
		/// 表示更新.
		/// </summary>
		public void UpdateView()
		{
			this.GiftName.GetComponent<UILabel>().text = Structure.Name;
			loadImage();
		}
		
		/// <summary>
		/// ギフト画像を取得
		/// </summary>
		void loadImage()
		{
			AssetBundleInfoStructure ab_info = this.Structure.RewardObject.GetImageAssetBundleInfo();
			if(ab_info == null)
			{
				return;
			}
			AssetBundleRequestManager<Texture2D> procObj = new AssetBundleRequestManager<Texture2D>(ab_info);
			// If there is no image info or no texture, the loading indicator and background stay
			// visible and GiftName is never activated here.
			procObj.SetCallback((texture) => { 
				if(texture == null)
				{
					return;
				}
				this.SetUITexture(this.GiftImage, texture);
				StartCoroutine(this.endLoading());
			});
			this.StartCoroutine( procObj.Load() );
		}
		
		/// <summary>
		/// All three SetActive calls run on the coroutine's first step; the trailing yield only
		/// ends it one frame later.
		/// </summary>
		IEnumerator endLoading()
		{
			this.GoLoading.SetActive(false);
			this.GoLoadBG.SetActive(false);
			this.GiftName.SetActive(true);
			yield return null;
		}
		
		#endregion
	}
}
