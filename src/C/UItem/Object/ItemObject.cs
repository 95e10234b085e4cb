/*
 * Shows one owned item in a list with its name, count, equipped marker and thumbnail. UpdateView
 * shows the equipped marker when the user's item deck contains the item, and in the UItemOrganize
 * scene it also sets the gray flag. UpdateImage loads the thumbnail; once a texture arrives, it
 * tints the thumbnail by the flag, hides the loading indicators and calls UpdateView again.
 * SetAsGrayReset clears both the flag and the marker, and nothing else here turns them off.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using System.Collections;

namespace C.UItem.Object
{
	public class ItemObject : C.Object.ListObjectBase
	{
		public GameObject ItemName;
		public GameObject ItemImage;
		public GameObject ItemNum;
		public GameObject ItemEquiped;
		public AssetBundleRequestManager<Texture2D> abRequest { get; protected set; }

		protected UserItemStructure Structure;
		protected bool IsGray = false;

		public void Init(UserItemStructure st)
		{
			Structure = st;
		}

		public UserItemStructure GetStructure()
		{
			return Structure;
		}

		private void SetAsEquiped()
		{
			var userItemDeckStructure = G.Instance.User.St.GetItemDeck();
			// The marker is only switched on here. An item later removed from the deck keeps it
			// until SetAsGrayReset.
			if(userItemDeckStructure.IsEquipedItem(Structure.Id)) {
				ItemEquiped.SetActive(true);
				if(SceneChangeManager.Instance.GetCurrentSceneName().Equals("UItemOrganize")) {
					SetAsGray();
				}
			}
		}

		private void SetAsGray()
		{
			IsGray = true;
		}

		public void SetAsGrayReset()
		{
			IsGray = false;
			ItemEquiped.SetActive(false);
		}

		public void UpdateView()
		{
			SetAsEquiped();
			ItemName.GetComponent<UILabel>().text = Structure.Item.Name;
			// The count is shown with a multiplication sign, so 5 becomes ×5.
			ItemNum.GetComponent<UILabel>().text = string.Format("×{0}", Structure.Num);
			ItemName.SetActive(true);
			ItemNum.SetActive(true);
		}

		public void UpdateImage()
		{
			StartCoroutine(requestAssetBundle());
		}

		IEnumerator requestAssetBundle(){
			StartCoroutine(visNowLoading(true));
			AssetBundleInfoStructure abInfo = Structure.Item.ImageAssetBundleInfo;
			if(abInfo == null){
				yield break;
			}
			this.abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			this.abRequest.SetCallback((Texture2D texture) =>
			{
				if( texture == null ){
					return;
				}
				GameObject thumb = transform.FindChild("Thumb").gameObject;
				SetUITexture(thumb, texture);
				// IsGray is read before the UpdateView call below, so the tint follows the flag
				// left by any earlier UpdateView.
				if (IsGray) {
					UITexture thumbUITexture = thumb.GetComponent<UITexture>();
					thumbUITexture.color = new Color(0.3f,0.3f,0.3f,1f);
				} else {
					UITexture thumbUITexture = thumb.GetComponent<UITexture>();
					thumbUITexture.color = new Color(255f,255f,255f,1f);
				}
				StartCoroutine(visNowLoading(false));
				UpdateView();
			});
			StartCoroutine(this.abRequest.Load(null, false, true));
			yield return null;
		}

		/// <summary>
		/// Returns whatever texture the Thumb child's UITexture currently holds, or null when it
		/// has none.
		/// </summary>
		public UnityEngine.Texture2D GetItemTexture() {
			var thumb = transform.FindChild("Thumb").gameObject;
			if (thumb == null) {
				return null;
			}

			var uiTexture = thumb.GetComponent<UITexture>();
			if(uiTexture == null || uiTexture.mainTexture == null) {
				return null;
			}
			return (Texture2D)uiTexture.mainTexture;
		}

        private IEnumerator visNowLoading(bool visFlag) {
            Transform loadingTrans = transform.FindChild("Loading");
            Transform loadingBgTrans = transform.FindChild("LoadBG");
            if (loadingTrans) {
                loadingTrans.gameObject.SetActive(visFlag);
            }
            if (loadingBgTrans) {
                loadingBgTrans.gameObject.SetActive(visFlag);
            }
            yield return null;
        }
	}
}
