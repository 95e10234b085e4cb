/*
 * Shows a gift row with name, description and image. Init stores the GiftStructure; UpdateView
 * sets only the two text labels. The texture is loaded separately by UpdateImage, so the caller
 * decides when the image request is made; both methods need Init first.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C.Friend.Object
{
	/// <summary>
	/// ギフト情報.
	/// </summary>
	public class ScrollableGiftObject : C.Object.ListObjectBase
	{
		#region Field.
		
		/// <summary>
		/// データ格納用.
		/// </summary>
		/// <remarks>
		/// 	本来必要ない物だが、細かな仕様変化をセーブデータで引継ぐため
		/// </remarks>
		protected GiftStructure Structure;
		
		/// <summary>
		/// ギフト名フィールド
		/// </summary>
		public GameObject GiftName;
		public GameObject GiftDesc;
		public GameObject GiftImage;
		public GameObject SendManyBtn;
		public GameObject CheckBox;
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
			this.GiftDesc.GetComponent<UILabel>().text = Structure.Description;
		}
		public void UpdateImage()
		{
			// With no image info the method returns early and GiftImage keeps its current texture.
			AssetBundleInfoStructure ab_info = this.Structure.RewardObject.GetImageAssetBundleInfo();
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
				this.SetUITexture(this.GiftImage, texture);
			});
			this.StartCoroutine( procObj.Load() );
		}
		#endregion
	}
}
