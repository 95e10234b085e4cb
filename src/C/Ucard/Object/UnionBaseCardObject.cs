/*
 * Loads the animated dot image of a card for the union screen. UpdateCardImage builds an asset
 * bundle request for a Material. Once the material arrives, it animates the sprite, moves and
 * scales the sprite's parent node from the card's move settings, and only then shows the sprite.
 */
using UnityEngine;
using System;
using Utility;
using Models;
using Utility.Server;

namespace C.Ucard.Object
{
	/// <summary>
	/// カードの合成場で表示するカードオブジェクト(右)
	/// </summary>
	public class UnionBaseCardObject : UCardObjectBase
	{

		//命令
		//==========================================

		/// <summary>
		/// ステータス表示ラベルの更新を行う
		/// </summary>
		public void UpdateStatusLabel()
		{
		}

		/// <summary>
		/// ステータス表示ラベルの更新を行う
		/// </summary>
		public void UpdateUnionDoneStatusLabel( UserCardStructure Before )
		{
		}

		/// <summary>
		/// カードの画像を読み込み更新を行う
		/// </summary>
		public void UpdateCardImage()
		{
			CardStructure cardStructure = Structure.Card;
			//読込画像情報を作成
			AssetBundleInfoStructure abInfo = cardStructure.DotImagesAssetBundleInfo;

			// With no bundle info nothing is requested and the sprite keeps its current state.
			if( null == abInfo )
			{
				return ;
			}
			// 画像読み込みリクエストを生成
			AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
			abRequest.SetCallback(delegate(Material material) {

				if (material == null) {
					return ;
				}

				GameObject GO = this.transform.FindChild("CardImage/dot/Sprite").gameObject ;

				//マテリアル情報を設定
				this.SetUISpriteAnimation( GO,material,abInfo,5,"wait");

				// Only x and y come from the move settings and z keeps its value; the scale below
				// sets x and y to the same factor with z fixed at 1.
				Vector3 outV = GO.transform.parent.localPosition;
				outV.x = cardStructure.MoveSetting.CenterPositionX;
				outV.y = cardStructure.MoveSetting.CenterPositionY;
				GO.transform.parent.localPosition = outV;
				GO.transform.parent.localScale = new Vector3(cardStructure.MoveSetting.UnitMagnification ,cardStructure.MoveSetting.UnitMagnification ,1);

				//テクスチャを入れたタイミングで、表示に切り替える
				GO.SetActive(true);
			});
			// 画像読み込み開始
			StartCoroutine(abRequest.Load());
		}

	}
}
