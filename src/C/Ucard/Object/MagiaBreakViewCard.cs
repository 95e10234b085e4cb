/*
 * Shows one card in a three-column grid, with its 140x140 image loaded from an asset bundle.
 * Initialize stores the card, grid index and parent. Render reparents and places the object, and
 * LoadImage fetches the texture asynchronously, applying it only if the load returns one.
 */
using System;
using Models;
using UnityEngine;
using Utility.Server;

namespace C.Ucard.Object
{
	public class MagiaBreakViewCard : drataLorSceneBehaviour
	{
		private CardStructure cardStructure { get; set; }
		private Transform parent { get; set; }
		private int magiaBreakViewUnitCount { get; set; }
		private int positionKey { set; get; }

		/// <summary>
		/// The column is the index modulo 3: index 4 gives column 1, so X = -60 + 60 = 0.
		/// </summary>
		private float positionX
		{
			get {
				float originX = -60f;
				float gapX = 60f;
				int positionX = this.positionKey % 3;
				return originX + gapX * positionX;
			}
		}
		
		/// <summary>
		/// The row is the index divided by 3, and each row sits 45 lower: index 4 gives row 1, so Y
		/// = -5 - 45 = -50.
		/// </summary>
		private float positionY
		{
			get {
				float originY = -5f;
				float gapY = -45f;
				int positionY = this.positionKey / 3;
				return originY + (positionY * gapY);
			}
		}

		public void Initialize(CardStructure cardStructure, Transform parent, int index)
		{
			this.cardStructure = cardStructure;
			this.positionKey = index;
			this.parent = parent;
		}

		public void LoadImage()
		{
			AssetBundleInfoStructure imageAbInfo = this.cardStructure.Image140x140AbInfo;
			
			if (imageAbInfo == null) {
				return;		
			}
			
			AssetBundleRequestManager<Texture2D> assetManager = new AssetBundleRequestManager<Texture2D>(imageAbInfo);
			assetManager.SetCallback(delegate(Texture2D texture)
			                         {
				
				if (texture == null) {
					return;	
				}
				GameObject cardImage = base.transform.FindChild("CardImage/Sprite").gameObject;
				
				this.SetUITexture(cardImage, texture);
			});
			
			StartCoroutine(assetManager.Load());
		}

		public void Render(int index)
		{
			// The argument is only stored; the position comes from the index given to Initialize.
			this.magiaBreakViewUnitCount = index;
			Vector3 scale = base.gameObject.transform.localScale;
			base.gameObject.transform.parent = this.parent;
			base.gameObject.transform.localScale = scale;
			// Z of -1 places the card in front of the parent plane. Local scale is restored
			// because reparenting keeps the world transform.
			base.gameObject.transform.localPosition = new Vector3(this.positionX, this.positionY, -1f);
		}
	}
}
