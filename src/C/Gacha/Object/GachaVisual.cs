/*
 * Drives one gacha entry in a list, with its background image, description and pull buttons. Init
 * stores the user and the gacha data, clears the background texture and shows the "Loading" child.
 * When the gacha has asset-bundle info, Init also prepares a request whose callback puts the
 * loaded texture on the background, and it keeps the background and item content hidden.
 * UpdateView then shows that content, writes the description and sets up the buttons, while the
 * coroutine UpdateImage runs the bundle load and hides the loading indicator afterwards. Init must
 * run first, since the other entry points read the fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Utility;
using Server = Utility.Server;
using Models;

namespace C.Gacha.Object
{
	public class GachaVisual : C.Object.ListObjectBase
	{
		public GameObject GachaData;
		public List<GameObject> BtnGachaList;
		public List<GameObject> BtnRenGachaList;
		public GameObject SubmitType1;
        public GameObject SubmitType2;
		public GameObject SubmitType2sp;

		public GameObject backGroundImage;
		public GameObject itemInner;
		
		private Models.UserStructure user{get;set;}
		private Models.GachaStructure Structure{get;set;}
		private Utility.Server.AssetBundleRequestManager<Texture2D> abRequest{get;set;}

		public void Init (GachaStructure gacha)
		{
			user = Singleton<G>.Instance.User.St;
			Structure = gacha;
			visNowLoading(true);
			
			// The texture is cleared only when a UITexture is present, so no earlier image stays
			// visible until the new one arrives.
			if (backGroundImage.GetComponent<UITexture>() != null)
			{
				backGroundImage.GetComponent<UITexture>().mainTexture = null;
			}
			
			var abinfo = Structure.GachaVisualAssetBundleInfo;
			// With no bundle info, abRequest stays unset, and UpdateImage skips the load.
			if (abinfo != null)
			{
				abRequest = new Utility.Server.AssetBundleRequestManager<Texture2D>(abinfo);
				abRequest.SetCallback((Texture2D texture)=>{
					// A null texture leaves the background empty instead of being passed to
					// SetUITexture.
					if(texture==null)return;
					SetUITexture(backGroundImage, texture);

				});
			}
			
			// Both objects stay hidden until UpdateView turns them on.
			backGroundImage.SetActive(false);
			itemInner.SetActive(false);
		}

		public GachaStructure GetStructure()
		{
			return Structure;
		}
		
		public void UpdateView ()
		{
			backGroundImage.SetActive(true);
			itemInner.SetActive(true);
			updateGachaDesc();
			setGachaBtn();
		}
		
		/// <summary>
		/// Waits for the bundle load and then hides the Loading child, even when there was no
		/// request or the callback received null.
		/// </summary>
		public IEnumerator UpdateImage ()
		{
			
			// The load runs as a coroutine on the G singleton, and this coroutine waits for it to
			// finish.
			yield return Singleton<G>.Instance.StartCoroutine(requestAssetBundle()); 
			
			visNowLoading(false);
			yield return null;
		}
		
		private IEnumerator requestAssetBundle()
		{
			if (abRequest == null) yield break;
			yield return Singleton<G>.Instance.StartCoroutine(abRequest.Load(null,false,true));
		}
		
		private void updateGachaDesc()
		{
			// Requires a child named "Desc" under GachaData; if it is absent, FindChild returns
			// null and the .gameObject access throws.
			GameObject GachaDesc = GachaData.transform.FindChild("Desc").gameObject;
			UpdateText(GachaDesc,Structure.GetCurrentDescStr());
		}
		
		private void setGachaBtn()
		{
			// The single-pull type supplies the display name, the user's remaining pull count and
			// the cost; type10 supplies the same values for the ten-pull variant.
			GachaType type = Structure.GetGachaType();
			string gachaName = type.GetText();
			int doNum = type.GetRestDoCount(user);
			int needCost = type.GetPullValue();
			
			GachaType type10 = Structure.Get10RenGachaType();
			int doNum10Ren = type10.GetRestDoCount(user);
			int needCost10Ren = type10.GetPullValue();

			// A type string of "use_coin" shows the one-button SubmitType1 panel; any other value
			// shows SubmitType2 with a single-pull and a ten-pull button.
			if(Structure.GachaType == "use_coin")
			{
				transform.FindChild("ItemInner/SubmitType2").gameObject.SetActive(false);
				transform.FindChild("ItemInner/SubmitType1").gameObject.SetActive(true);
				
				GameObject gachaBtn = SubmitType1.transform.FindChild("BtnGacha").gameObject;
				GameObject gachaBtnGray = SubmitType1.transform.FindChild("BtnGachaGray").gameObject;
				GameObject gachaBtnNum = SubmitType1.transform.FindChild("DoNumText").gameObject;
				GameObject gachaBtnNumBase = SubmitType1.transform.FindChild("DoNumBase").gameObject;
				
				gachaBtn.GetComponent<UISprite>().spriteName = "BtnGacha_Gold";
				gachaBtnGray.GetComponent<UISprite>().spriteName = "BtnGacha_Gold";
				
				// With doNum 3 the coloured button and a count label reading 3 appear and the
				// collider is on; with 0 the grey button shows, the count is hidden and the
				// collider is off.
				if (doNum>0)
				{
					gachaBtnGray.SetActive(false);
					gachaBtn.SetActive(true);
					gachaBtnNumBase.SetActive(true);
					gachaBtnNum.SetActive(true);
					UpdateText(gachaBtnNum,doNum);
					SubmitType1.GetComponent<BoxCollider>().enabled = true;
					
				}
				else
				{
					gachaBtnGray.SetActive(true);
					gachaBtn.SetActive(false);
					gachaBtnNumBase.SetActive(false);
					gachaBtnNum.SetActive(false);
					SubmitType1.GetComponent<BoxCollider>().enabled = false;
				}
				
				// Before the tutorial ends the coloured button is shown even with no pulls left,
				// but the collider and count labels keep the state set just above.
				if(!user.EndTutorial)
				{
					gachaBtnGray.SetActive(false);
					gachaBtn.SetActive(true);
				}
			}
			else
			{
				transform.FindChild("ItemInner/SubmitType2").gameObject.SetActive(true);
				transform.FindChild("ItemInner/SubmitType1").gameObject.SetActive(false);

				GameObject gachaBtn = SubmitType2.transform.FindChild("BtnGacha").gameObject;
				GameObject gachaBtnGray = SubmitType2.transform.FindChild("BtnGachaGray").gameObject;
				GameObject gachaRenBtn = SubmitType2sp.transform.FindChild("BtnRenGacha").gameObject;
				GameObject gachaRenBtnGray = SubmitType2sp.transform.FindChild("BtnRenGachaGray").gameObject;
				GameObject gachaBtnNum = SubmitType2.transform.FindChild("DoNumText").gameObject;
				GameObject gachaBtnNumBase = SubmitType2.transform.FindChild("DoNumBase").gameObject;
				GameObject gachaRenBtnNum = SubmitType2sp.transform.FindChild("DoNumRenText").gameObject;
				GameObject gachaRenBtnNumBase = SubmitType2sp.transform.FindChild("DoNumRenBase").gameObject;
				GameObject gachaBtnText = SubmitType2.transform.FindChild("OneTimeRenGachaPtText").gameObject;
				GameObject gachaRenBtnText = SubmitType2sp.transform.FindChild("ManyRenGachaPtText").gameObject;
				GameObject gachaRenCountText = SubmitType2sp.transform.FindChild("RenGachaCountText").gameObject;

				// The price label is the cost followed by the type's text, so a cost of 300 is
				// shown as "300" plus that text.
				UpdateText(gachaBtnText, (needCost.ToString() + gachaName.ToString()));
				UpdateText(gachaRenBtnText, (needCost10Ren.ToString() + gachaName.ToString()));
				// The ten-pull count label always reads 10, whatever type10 holds.
				UpdateText(gachaRenCountText, 10);

				if (doNum>0)
				{
					gachaBtnGray.SetActive(false);
					gachaBtn.SetActive(true);
					gachaBtnNumBase.SetActive(true);
					gachaBtnNum.SetActive(true);
					UpdateText(gachaBtnNum,doNum);
					SubmitType2.GetComponent<BoxCollider>().enabled = true;
				}
				else
				{
					gachaBtnGray.SetActive(true);
					gachaBtn.SetActive(false);
					gachaBtnNumBase.SetActive(false);
					gachaBtnNum.SetActive(false);
					SubmitType2.GetComponent<BoxCollider>().enabled = false;
					// Besides greying the button, the single-pull labels are dimmed to half alpha.
					renOneGachaBtnTextGray();
				}

				if (doNum10Ren>0)
				{
					gachaRenBtnGray.SetActive(false);
					gachaRenBtn.SetActive(true);
					gachaRenBtnNumBase.SetActive(true);
					gachaRenBtnNum.SetActive(true);
					UpdateText(gachaRenBtnNum,doNum10Ren);
					SubmitType2sp.GetComponent<BoxCollider>().enabled = true;
				}
				else
				{
					gachaRenBtnGray.SetActive(true);
					gachaRenBtn.SetActive(false);
					gachaRenBtnNumBase.SetActive(false);
					gachaRenBtnNum.SetActive(false);
					SubmitType2sp.GetComponent<BoxCollider>().enabled = false;
					renManyGachaBtnTextGray();
				}
			}

		}

		/// <summary>
		/// Sets three single-pull labels under SubmitType2 to alpha 0.5; each must exist as a child
		/// with a UILabel.
		/// </summary>
		private void renOneGachaBtnTextGray()
		{
			SubmitType2.transform.FindChild("OneTimeRenGachaCountText").GetComponent<UILabel>().alpha = 0.5f;
			SubmitType2.transform.FindChild("OneTimeRenGachaPtText").GetComponent<UILabel>().alpha = 0.5f;
			SubmitType2.transform.FindChild("OneTimeRenGachaText").GetComponent<UILabel>().alpha = 0.5f;
		}

		private void renManyGachaBtnTextGray()
		{
			SubmitType2sp.transform.FindChild("RenGachaCountText").GetComponent<UILabel>().alpha = 0.5f;
			SubmitType2sp.transform.FindChild("ManyRenGachaText").GetComponent<UILabel>().alpha = 0.5f;
			SubmitType2sp.transform.FindChild("ManyRenGachaPtText").GetComponent<UILabel>().alpha = 0.5f;
		}

		/// <summary>
		/// Does nothing when there is no "Loading" child.
		/// </summary>
		private void visNowLoading(bool visFlag){
			var trans = transform.FindChild ("Loading");
			if (trans) {
				var go = trans.gameObject;
				go.SetActive(visFlag);
			}
		}
		

	}
}
