/*
 * Shows one of the user's cards as a union material in a list. Init stores the card. UpdateView
 * hides the dark overlay, loads the image and rarity through UpdateSpriteImage, then sets the
 * label to the stat chosen by the sort key. The texture load uses the same deferred pattern as the
 * evolution material: a request made while the object is inactive waits in pendingLoad until
 * OnEnable starts it.
 */
using UnityEngine;
using System;
using Models;
using Utility;
using Utility.Server;

using C.Object;

namespace C.Ucard.Object
{
	public class UnionMaterialCardObject : ListObjectBase {

		private UserCardStructure structure ;

		private System.Collections.IEnumerator pendingLoad ;

		private void OnEnable()
		{
			if( pendingLoad != null )
			{
				System.Collections.IEnumerator load = pendingLoad ;
				pendingLoad = null ;
				StartCoroutine(load) ;
			}
		}

		public UnionMaterialCardObject() {
		}

		public void Init(UserCardStructure st)
		{
			structure = st ;
		}

		public UserCardStructure GetStructure()
		{
			return structure ;
		}

		public void UpdateView(string sortKey)
		{
			GameObject BlackLabel = this.transform.FindChild("BlackScreen").gameObject ;
			BlackLabel.SetActive(false);

			UpdateSpriteImage() ;

			GameObject data_label       = this.transform.FindChild("data/Label").gameObject ;

			UpdateText( data_label, GetMainTxtBySortKey(sortKey) );
		}

		public string GetMainTxtBySortKey(string sortKey)
		{
			// A null card or an unknown key gives an empty label; matching is exact and
			// case-sensitive, so "hp" or "Lv " with a trailing space also gives an empty string.
			if( structure != null )
			{
				if( sortKey == "HP" )
				{
					return structure.Hp.ToString()	;
				}
				else if( sortKey == "Power" )
				{
					return structure.Power.ToString()	;
				}
				else if( sortKey == "Defence" )
				{
					return structure.Defence.ToString()	;
				}
				else if( sortKey == "Heal" )
				{
					return structure.Heal.ToString()	;
				}
				else if( sortKey == "Rank" )
				{
					return structure.Rank.Name	;
				}
				else if( sortKey == "Cost" )
				{
					return structure.BattlePt.ToString() ;
				}
				else if( sortKey == "Type" )
				{
					return structure.Card.Type.Name	;
				}
				else if( sortKey == "Lv" )
				{
					// Max-level cards get an NGUI colour tag: level 50 at max gives "[cc6633]LV :
					// 50", otherwise "LV : 50".
					if( structure.IsMaxLevel )
					{
						return string.Format("[cc6633]LV : {0}",structure.Level ) ;
					}
					else
					{
						return string.Format("LV : {0}",structure.Level ) ;
					}
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return string.Empty;
			}
		}

		public void UpdateSpriteImage()
		{
			if( structure != null )
			{
				GameObject CardImage	=	this.gameObject.transform.FindChild("data/CardImage").gameObject ;
				CardImage.SetActive(true); 
				renderCardImage() ;

				GameObject Reality	=	this.gameObject.transform.FindChild("data/Reality").gameObject ;
	 
				// Here the rank comes through structure.Card, while the "Rank" label text above
				// uses structure.Rank.
				Reality.GetComponent<UISprite>().spriteName	=	structure.Card.Rank.RateUcardSpriteName	;

				Reality.SetActive(true) ;
			}
		}


		private void renderCardImage()
		{
			visNowLoading(true);
			//読込画像情報を作成
			AssetBundleInfoStructure abInfo = structure.Card.Image128x128AbInfo;

			// Missing bundle info leaves the loading indicator visible and no image set.
			if( null == abInfo )
			{
				return ;
			}
			// 画像読み込みリクエストを生成
			AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			abRequest.SetCallback(delegate(Texture2D texture) {
				
				// A failed load returns before hiding the loading indicator, so it stays on.
				if (texture == null) {
					return ;
				}
				
				GameObject GO = this.transform.FindChild("data/CardImage/Sprite").gameObject ;


				//テクスチャ情報を設定
				this.SetUITexture(GO,texture);
				GO.SetActive(true);

				this.visNowLoading(false);

			});

			//2016/02/01 多分直前に非アクティブにするオブジェクトが存在するのでアクティブにして
			//コルーチンを呼ぶ 時間がないので強引にオブジェクトのステートを退避して強引に処置する
			bool active = this.gameObject.activeSelf;
			// Only the newest request can wait; an older unstarted one is dropped here.
			pendingLoad = null ;
			// StartCoroutine needs the object active; if it is not active in the hierarchy the load
			// waits until it is enabled. Its saved state is put back afterwards.
			this.gameObject.SetActive(true);
			// 画像読み込み開始
			if( this.gameObject.activeInHierarchy && active )
			{
				StartCoroutine(abRequest.Load());
			}
			else
			{
				pendingLoad = abRequest.Load();
			}
			this.gameObject.SetActive(active);
		}
		
		private void visNowLoading(bool visFlag)
		{
			Transform loadObj = this.transform.FindChild("data/CardImage/Loading");
         

			// The loading child is optional; without it the call does nothing.
			if(loadObj)
			{
				GameObject loadImg = loadObj.gameObject;
            
				loadImg.SetActive(visFlag);
	         
			}

		}

		public void UpdateCountLabel(int index)
		{
			GameObject	Obj =	this.transform.FindChild("data/CountLabel").gameObject	;

			string	BackGround = "BtnNumberS"	;

			// The number of digits picks the badge: 7 gives "BtnNumberS", 42 gives "BtnNumberM"
			// and 128 gives "BtnNumberL"; a negative number also counts its minus sign.
			int LabelIndexLength = index.ToString().Length	;

			if( LabelIndexLength >= 3 )
			{
				BackGround = "BtnNumberL"   ;
			}
			else if( LabelIndexLength >= 2 )
			{
				BackGround = "BtnNumberM"	;
			}
			//オブジェクト取得
			GameObject	CountLabel	= Obj.transform.FindChild("Count").gameObject;

			CountLabel.GetComponent<UILabel>().text = index.ToString();

			GameObject	BgObj	= Obj.transform.FindChild("Background").gameObject;

			BgObj.GetComponent<UISprite>().spriteName =	BackGround 	;

			Obj.SetActive(true)	;
		}

	}
}
