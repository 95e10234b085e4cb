/*
 * List slot that loads one texture from an asset bundle and shows it. Init clears the slot and,
 * when given bundle info, prepares a request whose callback sets the texture, marks the slot
 * loaded and scales it. UpdateImage then runs that request. For keys without bundle info,
 * AdminGachaVisualController sets loadOK and NoneImage itself.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Utility;
using C.Object;
using Models;


namespace C.Admin.Object
{
	public class GachaVisual : ListObjectBase
	{
		public GameObject PicUpImage;

		public GameObject NoneImage;

		/// <summary>
		/// AdminGachaVisualController reads this before allowing the user to leave the list; it
		/// becomes true once a texture is set or the slot is marked empty.
		/// </summary>
		public bool loadOK = false;

		public string AbInfoKey;

		public int TextureWidth;

		public int TextureHeight;

		private Utility.Server.AssetBundleRequestManager<Texture2D> abRequest
		{
			get;
			set;
		}

		public void Init(AssetBundleInfoStructure abInfo)
		{
			visNowLoading(true);
			NoneImage.SetActive(false);

			if (PicUpImage.GetComponent<UITexture>() != null)
			{
				PicUpImage.GetComponent<UITexture>().mainTexture = null;
			}

			if (abInfo != null)
			{
				AbInfoKey = abInfo.Id;
				abRequest = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
				abRequest.SetCallback((Texture2D texture) =>
				{
					if (texture == null)
					{
						NoneImage.SetActive(true);
						visNowLoading(false);
						Logger.Log(AbInfoKey + " が取得できませんでした");
						return;
					}
					SetUITexture(PicUpImage, texture);
					loadOK = true;
					UpdateView();
					// Scale in pixels: half size, or a quarter when half would exceed 200. For
					// example, 512 wide gives 256 > 200, so the scale is 128.
					int divide = 2;
					if (texture.width / divide > 200)
					{
						divide = 4;
					}
					TextureWidth = texture.width;
					TextureHeight = texture.height;
					PicUpImage.transform.localScale = new Vector3(TextureWidth / divide, TextureHeight / divide, 1);
				});
			}
			// Runs after the callback is registered but before any load, so a reused slot starts
			// unloaded and hidden.
			loadOK = false;
			PicUpImage.SetActive(false);
		}

		public void UpdateView()
		{
			PicUpImage.SetActive(true);
		}

		/// <summary>
		/// Loads only if no texture is set yet, then hides the loading mark.
		/// </summary>
		public IEnumerator UpdateImage()
		{
			if (!loadOK)
			{
				yield return G.Instance.StartCoroutine(requestAssetBundle());
				visNowLoading(false);
			}

			yield return null;
		}

		private IEnumerator requestAssetBundle()
		{
			yield return G.Instance.StartCoroutine(abRequest.Load());
		}

		private void visNowLoading(bool visFlag)
		{
			Transform imgLoadTrans = transform.FindChild("Loading");
			if (imgLoadTrans)
			{
				GameObject loadImg = imgLoadTrans.gameObject;
				loadImg.SetActive(visFlag);
			}
		}
	}
}
