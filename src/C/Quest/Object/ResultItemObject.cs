/*
 * Shows one item gained on the quest result screen, with name, count and thumbnail. UpdateView
 * writes the labels and starts the image load, and Open asks for the reveal. Through the loadOK
 * and openFlag pair, whichever of the two runs second calls view, so the reveal waits for both.
 */
using System;
using UnityEngine;
using Utility;
using Utility.Server;
using C.Object;
using Models;

namespace C.Quest.Object
{
		public class ResultItemObject : ListObjectBase
		{
				public GameObject ItemName;
				public GameObject ItemImage;
				/// <summary>
				/// Set once renderItemImage has started the load or found no image; Open reads it
				/// to decide whether to reveal at once.
				/// </summary>
				private bool loadOK = false;
				private bool openFlag = false;
				protected ItemStructure Structure;

				public ResultItemObject ()
				{
				}

				protected ResourceManager resourceManager {
						get;
						set;
				}

				public ItemStructure GetStructure ()
				{
						return Structure;
				}

				/// <summary>
				/// Count shown as "×n" by renderItem; it must be set before UpdateView.
				/// </summary>
				public int GetItemNum {
						get;
						set;
				}

				public void Init (ItemStructure st, ResourceManager resourceManager)
				{
						Structure = st;
						this.resourceManager = resourceManager;
				}

				public void UpdateView ()
				{
						renderItem ();
						renderItemImage ();
				}

				private void renderItem ()
				{
						GameObject name = this.transform.FindChild ("Name").gameObject;
						name.GetComponent<UILabel> ().text = Structure.Name;
						GameObject num = this.transform.FindChild ("Num").gameObject;
						num.GetComponent<UILabel> ().text = "×" + GetItemNum.ToString ();
				}

				private void renderItemImage ()
				{
						GameObject sprite = this.transform.FindChild ("Thumb").gameObject;
						sprite.SetActive (true);
						AssetBundleInfoStructure infoSt = Structure.ImageAssetBundleInfo;
						// A missing image skips the load but still marks rendering as finished,
						// so Open can show the item.
						if (infoSt == null) {
								if (openFlag) {
										view ();
								}
								loadOK = true;
								return;
						}
						AssetBundleRequestManager<Texture2D> abm = new AssetBundleRequestManager<Texture2D> (infoSt);
						abm.SetCallback (delegate(Texture2D texture) {
								if (texture == null) {
										return;
								}
								SetUITexture (sprite, texture);
						});
						G.Instance.StartCoroutine (abm.Load ());
						// If Open ran first, the reveal happens here without waiting for the
						// texture, which the callback sets when it arrives.
						if (openFlag) {
								view ();
						}
						loadOK = true;
				}

				public void Open ()
				{
						if (loadOK) {
								view ();
						}
						openFlag = true;
				}

				/// <summary>
				/// Plays the flash and Loading fade tweens and shows the name and count labels.
				/// </summary>
				public void view ()
				{
						this.transform.FindChild ("flash").GetComponent<TweenAlpha> ().enabled = true;
						this.transform.FindChild ("Loading").GetComponent<TweenAlpha> ().enabled = true;
						this.transform.FindChild ("Name").gameObject.SetActive (true);
						this.transform.FindChild ("Num").gameObject.SetActive (true);
				}

				/// <summary>
				/// Enlarges the thumbnail to 63×63 and hides the Loading object.
				/// </summary>
				private void hideQuestion ()
				{
						GameObject test = this.transform.FindChild ("Thumb").gameObject;
						Vector3 scale = new Vector3 (63.0f, 63.0f, 0f);
						test.transform.localScale = scale;
						GameObject loading = this.transform.FindChild ("Loading").gameObject;
						loading.SetActive (false);
				}
	
		}
}
