/*
 * Shows one owned equipment item as a list cell: its name, a thumbnail loaded from an asset
 * bundle, an "equipped/owned" count and a parameter change value. Init hooks taps on the cell so
 * that each tap is forwarded to the parent object, by the method name given, with this cell's
 * GameObject as the argument. SetStructure must run before the count, name or image are updated,
 * because all of them read Structure. UpdateImage shows the loading markers, starts an
 * asynchronous texture load and, once the texture arrives, puts it on the "Thumb" child, tints it,
 * hides the markers and fills in the name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UIScripts.CommonParts;
using Models;
using Utility.Server;
using Utility;
using C.Object;

namespace C.Ucard.Object
{
	public class UserEquipmentObject : ListObjectBase
	{
		public GameObject ItemName;
		public GameObject ItemImage;
		public GameObject ItemNum;
		public GameObject ItemEquiped;
		public GameObject ItemParam;

		// 表示されているアイテムの情報。
		protected UserEquipmentStructure Structure = null;

		/// <summary>
		/// Read only when the thumbnail arrives, so it has to be set before the load finishes to
		/// darken that image.
		/// </summary>
		protected bool IsGray = false;

		// 親オブジェクト
		private GameObject parent = null;

		// Flick後の処理
		private string touchFunctionName = null;

		// 装備した数
		private int equippedNum = 0;

		// 最終的なパラメータ変動値
		private int paramDelta = 0;

		private void UpdateParamDelta()
		{
			UpdateText(ItemParam, paramDelta.ToString());
		}

		private void UpdateItemNum()
		{
			// For example, equippedNum 2 and Structure.Num 5 give the text "2/5".
			UpdateText(ItemNum, string.Format("{0}/{1}", equippedNum, Structure.Num));
		}

		/// <summary>
		/// Nothing here checks the new value against the owned count Structure.Num.
		/// </summary>
		public void ModifyEquippedNumber(int num)
		{
			equippedNum = num;
			UpdateItemNum();
		}

		public void SetParamDelta(int param)
		{
			paramDelta = param;
			UpdateParamDelta();
		}

		public UserEquipmentStructure GetUserEquipment()
		{
			return Structure;
		}

		public AssetBundleRequestManager<Texture2D> abRequest
		{
			get;
			protected set;
		}

		public void Init(GameObject parent, string touchFunctionName)
		{
			this.parent = parent;
			this.touchFunctionName = touchFunctionName;
			// When no trigger comes back, no click event is set and taps never reach
			// TouchCallback.
			UIButtonTouchMessage atm = UIButtonTouchMessage.SetFlickEventTrigger (gameObject, parent);
			if (atm != null) {
				atm.SetClickEvent(gameObject, "TouchCallback");
			}
		}

		public void SetStructure(UserEquipmentStructure st)
		{
			this.Structure = st;
		}

		public void TouchCallback()
		{
			// Uses the parent and method name stored by Init; if the parent has no such method,
			// nothing happens and no error is raised.
			parent.SendMessage(touchFunctionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
		}

		public UserEquipmentStructure GetStructure()
		{
			return Structure;
		}

		private void SetAsGray()
		{
			IsGray = true;
		}

		/// <summary>
		/// Clears the flag and hides the equipped marker; a thumbnail that is already tinted keeps
		/// its colour until UpdateImage runs again.
		/// </summary>
		public void SetAsGrayReset() {
			IsGray = false;
			ItemEquiped.SetActive(false);
		}

		public void UpdateView()
		{
			ItemName.GetComponent<UILabel>().text = Structure.GetEquipment().Name;
			ItemName.SetActive(true);
		}

		public void UpdateImage()
		{
			StartCoroutine(this.requestAssetBundle());
		}

		private IEnumerator requestAssetBundle()
		{
			StartCoroutine(visNowLoading(true));

			AssetBundleInfoStructure abInfo = Structure.GetEquipment().GetImageAssetBundleInfo();
			// With no bundle info, no request is made and nothing below runs.
			if (abInfo == null) {
				yield break;
			}

			abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			// Runs when the load finishes; a null texture is ignored.
			abRequest.SetCallback((Texture2D texture) => {
				if (texture == null) return;

				var thumbTarget = this.transform.FindChild("Thumb").gameObject;
				SetUITexture(thumbTarget, texture);

				if (IsGray == true) {
					UITexture thumbTexture = thumbTarget.GetComponent<UITexture>();
					// Gray items get a dark tint at 30% brightness with full alpha.
					thumbTexture.color = new Color (0.3f, 0.3f, 0.3f, 1.0f);
				} else {
					UITexture thumbTexture = thumbTarget.GetComponent<UITexture>();
					thumbTexture.color = new Color (255.0f, 255.0f, 255.0f, 1.0f);
				}

				StartCoroutine(this.visNowLoading(false));
				UpdateView();
			});

			// The load runs as its own coroutine; this one waits one frame and ends without
			// waiting for it, so results arrive only through the callback.
			StartCoroutine(abRequest.Load(null, false, true));
			yield return null;
		}

		public Texture2D GetItemTexture()
		{
			var target = this.transform.FindChild("Thumb").gameObject;
			if (target == null) {
				return null;
			}

			UITexture itemTexture = target.GetComponent<UITexture>();
			// Returns null when the child has no UITexture or no texture has been assigned yet,
			// for example before the load callback has run.
			if (itemTexture == null || (Texture2D)itemTexture.mainTexture == null) {
				return null;
			}

			return (Texture2D)itemTexture.mainTexture;
		}

		/*
		 * ロード中の処理
		 * Load状態にする
		 * @param visFlag Load状態になっているか true: load now false: loaded
		 */
		private IEnumerator visNowLoading( bool visFlag)
		{
			// ロードマークを表示状態に
			Transform loadingTrans = this.transform.FindChild("Loading");
			Transform loadingBgTrans = this.transform.FindChild("LoadBG");
			// Each marker is toggled only if that child exists.
			if (loadingTrans) loadingTrans.gameObject.SetActive( visFlag);

			if (loadingBgTrans) loadingBgTrans.gameObject.SetActive( visFlag);

			yield return null;
		}	
	}
}
