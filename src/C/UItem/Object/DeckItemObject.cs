/*
 * Shows one item deck slot. Init stores the slot's structure and allows the thumbnail to load
 * again. UpdateView then either fills the name and count and starts one image request, or, for an
 * empty slot, clears the labels, hides the reset button and shows the placeholder image. The reset
 * button is switched on only in the UItemOrganize scene.
 */
using UnityEngine;
using Models;
using Utility.Server;

namespace C.UItem.Object
{
	public class DeckItemObject : C.Object.ListObjectBase
	{
		public GameObject ItemName;
		public GameObject ItemNum;
		public GameObject ItemImage;
		public GameObject NoItemImage;
		public GameObject NotSet;
		public GameObject ResetBtn;
		protected DeckItemStructure Structure;
		private bool startLoadImage = false;

		public void Init(DeckItemStructure st)
		{
			Structure = st;
			startLoadImage = false;
		}

		public DeckItemStructure GetStructure()
		{
			return Structure;
		}

		public void UpdateView()
		{
			if(Structure != null) {
				ItemName.GetComponent<UILabel>().text = Structure.Item.Name;
				// The count is shown with a multiplication sign, so 3 becomes ×3.
				ItemNum.GetComponent<UILabel>().text = string.Format("×{0}", Structure.ItemNum);
				// The image is requested once per Init, so a later Init with another item
				// loads that item's thumbnail.
				if(!startLoadImage) {
					loadImage();
				}

				if(SceneChangeManager.Instance.CurrentSceneName == "UItemOrganize") {
					ResetBtn.SetActive(true);
				}
				NotSet.SetActive(false);
			} else {
				ResetBtn.SetActive(false);
				ItemName.GetComponent<UILabel>().text = string.Empty;
				ItemNum.GetComponent<UILabel>().text = string.Empty;
				NoItemImage.SetActive(true);
				ItemImage.SetActive(false);
			}
		}

		private void loadImage()
		{
			// The flag is set before the null check, so an item without image info is not retried
			// on later UpdateView calls.
			startLoadImage = true;
			var abInfo = Structure.Item.ImageAssetBundleInfo;
			if(abInfo == null) {
				return;
			}
			var request = new AssetBundleRequestManager<Texture2D>(abInfo);
			request.SetCallback((Texture2D texture) =>
			{
				if(texture == null) {
					return;
				}
				// The real image replaces the placeholder only once a non-null texture arrives.
				SetUITexture(ItemImage, texture);
				ItemImage.SetActive(true);
				NoItemImage.SetActive(false);
			});
			StartCoroutine(request.Load(null, false, true));
		}
	}
}
