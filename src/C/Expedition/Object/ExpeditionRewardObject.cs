/*
 * Shows one reward item. Init turns the RewardData into a RewardObject once, and UpdateView writes
 * that object's name and amount. UpdateImage shows the Loading and LoadBG nodes, loads the picture
 * from an asset bundle into the Thumb child, and on arrival hides the loading nodes and runs
 * UpdateView again. GetItemTexture returns whatever texture Thumb currently holds.
 */
using Models;
using UnityEngine;
using C.Object;
using Utility.Server;
using System.Collections;
using Utility;
using System;

namespace C.Expedition.Object {
	public class ExpeditionRewardObject : drataLorBehaviour {
		
		// prefabに仕込んだテキストフィールド
		public GameObject ItemName;
		public GameObject ItemNum;
		AssetBundleRequestManager<Texture2D> abRequest;

		//アイテムのデータ
		RewardData rewardData;		
		RewardObject rewardObject;

		// Use this for initialization
		public void Init (RewardData reward) {
			// データを保持
			rewardData = reward;
			rewardObject = rewardData.ToRewardObject();
		}
		
		/// <summary>
		/// 表示を更新する
		/// </summary>
		public void UpdateView() {

			 // アイテム名、値を表示
			ItemName.GetComponent<UILabel>().text = rewardObject.GetName();
			// The amount is prefixed with ×, so an amount of 5 shows "×5".
			ItemNum.GetComponent<UILabel>().text = string.Format("×{0}",rewardObject.GetAmount());
			ItemName.SetActive(true);
			ItemNum.SetActive(true);
		}
		/// <summary>
		/// アイテムの画像を更新する
		/// </summary>
		public void UpdateImage() {
			StartCoroutine(requestAssetBundle());
		}
		
		private IEnumerator requestAssetBundle()
		{
			StartCoroutine(visNowLoading(true));

			var abInfo = rewardObject.GetImageAssetBundleInfo();
			// With no asset info the coroutine ends here, and the loading nodes it just showed
			// stay visible.
			if (abInfo == null)
			{
				yield break;
			}
			abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);

			// A null texture returns early, so the loading nodes stay up and the text is not
			// refreshed from here.
			abRequest.SetCallback(texture =>
			                      {
									if(texture==null){
										return;
									}
									
									GameObject tex = this.transform.FindChild("Thumb").gameObject;
									
									SetUITexture(tex,texture);

									UITexture utex = tex.GetComponent<UITexture>();
									utex.color = new Color(255,255,255,1.0f);	// 画像を有効化
									
									StartCoroutine(visNowLoading(false));
									UpdateView();
			                      });

			StartCoroutine(abRequest.Load(null,false,true));
			yield return null;
		}

		/// <summary>
		///  コレクションで使用するためのアイテム画像取得
		/// </summary>
		/// <returns>The item texture.</returns>
		public Texture2D GetItemTexture() {
			GameObject tex = this.transform.FindChild("Thumb").gameObject;
			if (tex == null){
				return null;
			}
			UITexture utex = tex.GetComponent<UITexture>();
			// Returns null when Thumb has no UITexture or no texture has been set on it yet.
			if (utex == null || (Texture2D)utex.mainTexture == null)
			{
				return null;
			}
			return (Texture2D)utex.mainTexture;
		}
		
		/// <summary>
		/// Shows or hides both loading nodes, skipping either one that is absent.
		/// </summary>
		private IEnumerator visNowLoading( bool visFlag )
		{
			var loadingTrans = this.transform.FindChild("Loading");
			var loadingBgTrans = this.transform.FindChild("LoadBG");
			if( loadingTrans )
			{
				loadingTrans.gameObject.SetActive(visFlag);
			}
			if( loadingBgTrans )
			{
				loadingBgTrans.gameObject.SetActive(visFlag);
			}
			yield return null;
		}
	}
}
