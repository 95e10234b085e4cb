/*
 * Shows one required material for an evolution. Init stores the needed card, whether the user has
 * it, how many are needed and the base card's id. UpdateView counts the user's copies, writes the
 * owned and remaining text, and then calls UpdateSpriteImage, which loads the card's 128x128
 * texture and rarity. Because UpdateView may clear HaveUcard before the image arrives, the load
 * callback sees the final flag and dims the image when the need is not met. A load asked for while
 * the object is inactive is kept in pendingLoad and started by OnEnable.
 */
using UnityEngine;
using System;
using Models;
using Utility;
using Utility.Server;
using C.Object;

namespace C.Ucard.Object
{
	public class UnionEvoMaterialCardObject : ListObjectBase {

		private Models.CardStructure structure ;
		public bool HaveUcard ;
		public int NeedNum ;
		private int haveNum ;
		public UnityEngine.GameObject RestNum;
		private string baseId ;

		/// <summary>
		/// Holds at most one waiting load; a newer renderCardImage call drops the older one.
		/// </summary>
		private System.Collections.IEnumerator pendingLoad ;

		private void OnEnable()
		{
			if( pendingLoad != null )
			{
				System.Collections.IEnumerator load = pendingLoad ;
				// Cleared before starting so a later enable does not run the same, already
				// consumed enumerator again.
				pendingLoad = null ;
				StartCoroutine(load) ;
			}
		}

		public UnionEvoMaterialCardObject() {
		}

		public void Init(Models.CardStructure st ,bool haveUcard ,int num ,string baseId)
		{
			structure = st ;
			HaveUcard = haveUcard ;
			NeedNum = num ;
			haveNum = 0;
			this.baseId = baseId ;
		}

		public Models.CardStructure GetStructure()
		{
			return structure ;
		}

		public void UpdateView(UserStructure user)
		{
			GameObject dataLabel = this.transform.FindChild("data/Label").gameObject;
			if (true == HaveUcard)
			{
				haveNum = user.GetUcardsByCard(structure).Count;

				if(baseId == structure.Id)
				{
					// The base card is itself one of the user's copies of this card and cannot be
					// its own material: owning 3 with a matching id counts 2.
					haveNum--;
				}

				this.UpdateText(dataLabel, haveNum + "体所持");
			}
			else
			{
				this.UpdateText(dataLabel, "0体所持");
			}


			// haveNum is reset only in Init, so when HaveUcard was false it keeps that earlier
			// value. Example: need 3 and have 2 gives "残り1体" and clears HaveUcard, which
			// UpdateView never sets back.
			if (haveNum < NeedNum)
			{
				HaveUcard = false;
				int restNum = NeedNum - haveNum;
				RestNum.SetActive(true);
				RestNum.GetComponent<UILabel>().text = "残り" + restNum.ToString() + "体";
			}
			else
			{
				RestNum.SetActive(true);
				// The bracketed hex is an NGUI colour tag for the label text.
				RestNum.GetComponent<UILabel>().text = string.Format("[ccccff]{0}体使用",NeedNum);
			}

			UpdateSpriteImage();
		}


		public void UpdateSpriteImage()
		{
			if( structure != null )
			{
				GameObject CardImage	=	this.gameObject.transform.FindChild("data/CardImage").gameObject ;
				CardImage.SetActive(true); 
				renderCardImage() ;

				GameObject Reality	=	this.gameObject.transform.FindChild("data/Reality").gameObject ;

				Reality.GetComponent<UISprite>().spriteName = structure.Rank.RateUcardSpriteName	;

				Reality.SetActive(true) ;
			}
		}

		private void renderCardImage()
		{
			visNowLoading(true);
			//読込画像情報を作成
			AssetBundleInfoStructure abInfo = structure.Image128x128AbInfo;

			// No bundle info returns with the loading indicator still shown.
			if( null == abInfo )
			{
				return ;
			}
			// 画像読み込みリクエストを生成
			AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			abRequest.SetCallback(delegate(Texture2D texture) {
				
				if (texture == null) {
					return ;
				}

				GameObject GO = this.transform.FindChild("data/CardImage/Sprite").gameObject ;


				//テクスチャ情報を設定
				this.SetUITexture(GO,texture);
				GO.SetActive(true);

				//Haveでなかったらレアリティを暗くする
				if (HaveUcard == false)
				{
					GO.GetComponent<UITexture>().color = new Color(0.3f, 0.3f, 0.3f, 1);

					//Reality
					GameObject Reality	=	this.gameObject.transform.FindChild("data/Reality").gameObject ;
					UISprite RealitySprite = Reality.GetComponent<UISprite>();
					RealitySprite.spriteName = structure.Rank.RateUcardSpriteName;
					RealitySprite.color = new Color(0.3f, 0.3f, 0.3f, 1);
					Reality.SetActive(true) ;
				}

				this.visNowLoading(false);

			});

			//2016/02/01 多分直前に非アクティブにするオブジェクトが存在するのでアクティブにして
			//コルーチンを呼ぶ 時間がないので強引にオブジェクトのステートを退避して強引に処置する
			bool active = this.gameObject.activeSelf;
			// Cleared before the temporary activation below, so the OnEnable it may trigger finds
			// nothing to start.
			pendingLoad = null ;
			// StartCoroutine needs an active object; if it is not active in the hierarchy the load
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
			if (loadObj)
			{
				GameObject loadImg = loadObj.gameObject;
				loadImg.SetActive(visFlag);
			}
		}

		public void UpdateCountLabel(int index)
		{
			GameObject	Obj =	this.transform.FindChild("data/CountLabel").gameObject	;

			string	BackGround = "BtnNumberS"	;

			int LabelIndexLength = index.ToString().Length	;

			if( LabelIndexLength >= 3 )
			{
				BackGround = "BtnNumberL"   ;
			}
			else if( LabelIndexLength >= 2 )
			{
				BackGround = "BtnNumberM";
			}
			//オブジェクト取得
			GameObject	CountLabel	= Obj.transform.FindChild("Count").gameObject;

			CountLabel.GetComponent<UILabel>().text = index.ToString();
			
			GameObject	BgObj	= Obj.transform.FindChild("Background").gameObject;
			BgObj.GetComponent<UISprite>().spriteName = BackGround;

			Obj.SetActive(true);
		}
	}
}
