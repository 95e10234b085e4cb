/*
 * Draws the base card on the evolution screen. UpdateStatusLabel sets the rank and type icons.
 * UpdateCardImage loads the card's dot material asynchronously and places the sprite at the stored
 * centre position before showing it. viewCardImageOnly hides the other direct children.
 */
using UnityEngine;
using System;
using Utility;
using Models;
using Utility.Server;

namespace C.Ucard.Object
{
	/// <summary>
	/// カードの進化画面で表示するカードオブジェクト(左)
	/// </summary>
	public class UnionEvoBaseCardObject : UCardEvoObjectBase
	{

		//命令
		//==========================================

		/// <summary>
		/// ステータス表示ラベルの更新を行う
		/// </summary>
		public void UpdateStatusLabel()
		{
			UpdateRankSprite();
		}

		/// <summary>
		/// カードの画像を読み込み更新を行う
		/// </summary>
		public void UpdateCardImage()
		{

			//読込画像情報を作成
			AssetBundleInfoStructure abInfo = Structure.DotImagesAssetBundleInfo;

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

				GameObject GO = this.transform.FindChild("CardImage/Sprite").gameObject ;

				//マテリアル情報を設定
				this.SetUISpriteAnimation( GO,material,abInfo,5,"wait");

				// Unlike the union card, this moves the sprite itself rather than its parent and
				// leaves its scale alone.
				Vector3 outV = GO.transform.localPosition;
				outV.x = Structure.MoveSetting.CenterPositionX;
				outV.y = Structure.MoveSetting.CenterPositionY;
				GO.transform.localPosition = outV;


				//テクスチャを入れたタイミングで、表示に切り替える
				GO.SetActive(true);
			});
			// 画像読み込み開始
			StartCoroutine(abRequest.Load());
		}

		/// <summary>
		/// 進化ランクのスプライトを適応
		/// </summary>
		private void UpdateRankSprite()
		{
			GameObject rankObj = transform.FindChild("rank").gameObject;
			GameObject typeObj = transform.FindChild("rank_icon").gameObject;
			rankObj.GetComponent<UISprite>().spriteName	= Structure.Rank.RateImageSpriteName;
			typeObj.GetComponent<UISprite>().spriteName	= Structure.Type.IconSpriteName;

			//座標の調整
			//横幅を取得
			Vector3 outV = rankObj.transform.localScale;
			// The sprite's atlas width sets the scale: an atlas sprite 100 units wide gives
			// localScale.x 70, while y and z keep their values.
			outV.x = rankObj.GetComponent<UISprite>().GetAtlasSprite().outer.width * 0.7f;
			rankObj.transform.localScale = outV;
		}

		public void viewCardImageOnly()
		{
			int childCount = this.transform.childCount;
			for(int i=0;i< childCount; i++)
			{
				GameObject childObj = this.transform.GetChild(i).gameObject;
				// A name without "CardImage" anywhere hides that child; for example "CardImage"
				// stays while "rank" and "rank_icon" go. Nothing is reactivated here, and
				// grandchildren are left alone.
				if(childObj.name.IndexOf("CardImage") < 0)
				{
					childObj.SetActive(false);
				}
			}
		}
	}
}
