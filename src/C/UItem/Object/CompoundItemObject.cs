/*
 * Shows one craftable result in a list. Init stores a formula, and GetStructure lazily turns the
 * formula's production element into an item, card or equipment definition and caches it.
 * UpdateView picks a path by that resolved type to fill the name, description and owned-count
 * labels, then starts an asynchronous thumbnail load. SetGeneratable only toggles the overlay that
 * marks the recipe as not craftable. Init does not reset the cached structure, so a later Init on
 * the same object keeps resolving to the first formula's product.
 */
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C.UItem.Object
{
	public class CompoundItemObject : C.Object.ListObjectBase
	{
		public GameObject ItemName;
		public GameObject ItemDesc;
		public GameObject ItemNum;
		public GameObject ItemImage;
		public GameObject CanNotGenerate;

		private BaseStructure Structure;
		private FormulaStructure Formula;

		public void Init(FormulaStructure st)
		{
			Formula = st;
		}

		public BaseStructure GetStructure()
		{
			// Resolution runs once per object. With no formula it returns null. An element type
			// other than the three handled also leaves Structure null, and UpdateView then changes
			// nothing.
			if(Structure == null && Formula != null)
			{
				var element = Formula.GetProduction();
				switch(element.GetElementType()) {
					case FormulaElement.ElementType.ITEM:
						Structure = ItemStructure.Get(element.GetElementId());
						break;
					case FormulaElement.ElementType.CARD:
						Structure = CardStructure.Get(element.GetElementId());
						break;
					case FormulaElement.ElementType.EQUIP:
						Structure = EquipmentStructure.Get(element.GetElementId());
						break;
				}
			}

			return Structure;
		}

		public FormulaStructure GetFormula()
		{
			return Formula;
		}

		public void SetGeneratable(bool flg)
		{
			CanNotGenerate.SetActive(!flg);
		}

		public void UpdateView()
		{
			var st = GetStructure();
			if(st is ItemStructure) {
				UpdateViewItem();
			}
			else if(st is CardStructure) {
				UpdateViewCard();
			}
			else if(st is EquipmentStructure) {
				UpdateViewEquipment();
			}
		}

		private void UpdateViewItem()
		{
			var st = GetStructure() as ItemStructure;
			var user = G.Instance.User;
			ItemName.GetComponent<UILabel>().text = st.Name;
			ItemDesc.GetComponent<UILabel>().text = st.Desc;
			// Items read the owned count from the user's own item store by definition Id.
			int num = user.St.GetUitem(st.Id).Num;
			// Counts above 9999 are clamped for display, so 12000 shows as 9999.
			if(num > 9999) num = 9999;
			ItemNum.GetComponent<UILabel>().text = num.ToString();

			LoadImageItem();
		}

		private void UpdateViewCard()
		{
			var st = GetStructure() as CardStructure;
			var user = G.Instance.User;
			ItemName.GetComponent<UILabel>().text = st.Name;
			ItemDesc.GetComponent<UILabel>().text = GetFirstSentence(st.Comment);
			int num;
			// Cards and equipment both look up the owned count through UserEquipmentStructure by
			// the definition's Id. A missing record counts as zero.
			var equipment = UserEquipmentStructure.Get(st.Id);
			num = equipment != null ? equipment.Num : 0;
			if(num > 9999) num = 9999;
			ItemNum.GetComponent<UILabel>().text = num.ToString();

			LoadImageCard();
		}

		private void UpdateViewEquipment()
		{
			var st = GetStructure() as EquipmentStructure;
			var user = G.Instance.User;
			ItemName.GetComponent<UILabel>().text = st.Name;
			ItemDesc.GetComponent<UILabel>().text = st.Desc;
			int num;
			var equipment = UserEquipmentStructure.Get(st.Id);
			num = equipment != null ? equipment.Num : 0;
			if(num > 9999) num = 9999;
			ItemNum.GetComponent<UILabel>().text = num.ToString();

			LoadImageEquipment();
		}

		private void LoadImageItem()
		{
			var st = GetStructure() as ItemStructure;
			var abInfo = st.ImageAssetBundleInfo;
			if(abInfo == null) {
				return;
			}
			var request = new AssetBundleRequestManager<Texture2D>(abInfo);
			request.SetCallback((Texture2D texture) =>
			{
				if(texture == null) {
					return;
				}
				// The texture goes onto the child named Thumb, not ItemImage. A null texture
				// returns early and leaves the previous thumbnail in place.
				GameObject Thumb = transform.FindChild("Thumb").gameObject;
				SetUITexture(Thumb, texture);
			});
			StartCoroutine(request.Load(null, false, true));
		}

		private void LoadImageCard()
		{
			var st = GetStructure() as CardStructure;
			// Cards use their 140x140 image bundle, unlike items and equipment.
			var abInfo = st.Image140x140AbInfo;
			if(abInfo == null) {
				return;
			}
			var request = new AssetBundleRequestManager<Texture2D>(abInfo);
			request.SetCallback((Texture2D texture) =>
			{
				if(texture == null) {
					return;
				}
				GameObject Thumb = transform.FindChild("Thumb").gameObject;
				SetUITexture(Thumb, texture);
			});
			StartCoroutine(request.Load(null, false, true));
		}

		private void LoadImageEquipment()
		{
			var st = GetStructure() as EquipmentStructure;
			var abInfo = st.GetImageAssetBundleInfo();
			if(abInfo == null) {
				return;
			}
			var request = new AssetBundleRequestManager<Texture2D>(abInfo);
			request.SetCallback((Texture2D texture) =>
			{
				if(texture == null) {
					return;
				}
				GameObject Thumb = transform.FindChild("Thumb").gameObject;
				SetUITexture(Thumb, texture);
			});
			StartCoroutine(request.Load(null, false, true));
		}

		/// <summary>
		/// Cuts the text after the first ideographic full stop. For "AB。CD。" the index is 2 and the
		/// result is "AB。". A stop at index 0, or no stop at all, returns the whole text, and null
		/// or empty gives an empty string.
		/// </summary>
		private static string GetFirstSentence(string text)
		{
			if(string.IsNullOrEmpty(text)) {
				return string.Empty;
			} else {
				int periodIdx = text.IndexOf("。");
				if(periodIdx > 0) {
					return text.Substring(0, periodIdx + 1);
				} else {
					return text;
				}
			}
		}
	}
}
