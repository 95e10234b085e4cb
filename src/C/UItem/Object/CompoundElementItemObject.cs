/*
 * Fills one list row for an ingredient of a compound formula, which may be an item, a card or an
 * equipment. The row shows the ingredient's name, the amount needed, the amount owned and an
 * image. Init must set the ingredient before UpdateView or GetStructure is called, since each
 * branches on the ingredient's element type. UpdateView fills the labels and the shortage marker
 * from the user's data, then starts loading the image from an asset bundle. Element types other
 * than those three leave the row unchanged and make GetStructure return null.
 */
using Models;
using Utility;
using Utility.Server;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
namespace C.UItem.Object {

	public class CompoundElementItemObject : C.Object.ListObjectBase {

		
		//----------------------------------------------------------------
		//アイテム表示用オブジェクト
		public GameObject ItemName;
		public GameObject ItemImage;
		public GameObject ItemNum;
		public GameObject NeedNum;
		public GameObject LackItemNum;
		/// <summary>
		/// The formula element this row shows; null until Init is called.
		/// </summary>
		private FormulaElement Ingredient;

		public void Init(FormulaElement st) {
			this.Ingredient = st;
		}

		public FormulaElement GetIngredient() {
			return this.Ingredient;
		}

		/// <summary>
		/// Looks up the master record for the ingredient's id in the table that matches its type.
		/// </summary>
		public BaseStructure GetStructure() {
			FormulaElement.ElementType elementType = Ingredient.GetElementType ();
			switch (elementType) {
			case FormulaElement.ElementType.ITEM:
				return ItemStructure.Get (Ingredient.GetElementId ());
			case FormulaElement.ElementType.CARD:
				return CardStructure.Get (Ingredient.GetElementId ());
			case FormulaElement.ElementType.EQUIP:
				return EquipmentStructure.Get (Ingredient.GetElementId ());
			default:
				break;
			}
			return null;
		}


		void UpdateParam() {
			FormulaElement.ElementType elementType = Ingredient.GetElementType ();
			switch (elementType) {
			case FormulaElement.ElementType.ITEM:
				UpdateParamItem ();
				break;
			case FormulaElement.ElementType.CARD:
				UpdateParamCard ();
				break;
			case FormulaElement.ElementType.EQUIP:
				UpdateParamEqupment ();
				break;
			default:
				break;
			}
		}


		/// <summary>
		/// The label is capped at 999, but the shortage check uses the real count; owning 1200 of
		/// an item that needs 5 shows 999 and no shortage.
		/// </summary>
		void UpdateParamItem() {
			User user = Singleton<G>.Instance.User;
			UserItemStructure userItem = user.St.GetUitem(Ingredient.GetElementId());
			ItemStructure st = ItemStructure.Get(Ingredient.GetElementId());
			ItemName.GetComponent<UILabel>().text = st.Name;
			NeedNum.GetComponent<UILabel>().text = Ingredient.GetElementNum().ToString();
			int num = userItem.Num;
			if(num > 999) {
				num = 999;
			}
			ItemNum.GetComponent<UILabel>().text = num.ToString();
			if(userItem.Num < Ingredient.GetElementNum()) {
				LackItemNum.SetActive(true);
			}
			else
			{
				//アイテムの数足りてるけど、装着中で使えない場合もLackItemNumを表示する
				var itemDeck = Singleton<G>.Instance.User.St.GetItemDeck();
				if(itemDeck.IsEquipedItem(userItem.Id))
				{
					LackItemNum.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Owned count here is the number of the user's card instances of that card, capped at 999
		/// for display.
		/// </summary>
		void UpdateParamCard() {
			User user = Singleton<G>.Instance.User;
			CardStructure cardItem = CardStructure.Get(Ingredient.GetElementId());
			List<UserCardStructure> userItems = user.St.GetUcardsByCard(cardItem);
			ItemName.GetComponent<UILabel>().text = cardItem.Name;
			NeedNum.GetComponent<UILabel>().text = Ingredient.GetElementNum().ToString();
			int num = userItems.Count;
			if(num > 999) {
				num = 999;
			}
			ItemNum.GetComponent<UILabel>().text = num.ToString();
			if(userItems.Count < Ingredient.GetElementNum()) {
				LackItemNum.SetActive(true);
			}
		}

		/// <summary>
		/// A missing user equipment record counts as 0 owned, and the name then comes from the
		/// master equipment table.
		/// </summary>
		void UpdateParamEqupment() {
			User user = Singleton<G>.Instance.User;
			UserEquipmentStructure userItem = UserEquipmentStructure.Get(Ingredient.GetElementId());
			EquipmentStructure equipmentItem = userItem != null ?
				userItem.GetEquipment() :
					EquipmentStructure.Get(Ingredient.GetElementId());
			
			ItemName.GetComponent<UILabel>().text = equipmentItem.Name;
			NeedNum.GetComponent<UILabel>().text = Ingredient.GetElementNum().ToString();
			int num = userItem != null ? userItem.Num : 0;
			ItemNum.GetComponent<UILabel>().text = UnityEngine.Mathf.Min(num, 999).ToString();
			if(num < Ingredient.GetElementNum()) {
				LackItemNum.SetActive(true);
			}
		}

		/// <summary>
		/// Labels are filled at once; the image arrives later through the asset bundle callback.
		/// </summary>
		public void UpdateView() {
			UpdateParam();
			loadImage();
		}
		
		private void loadImage() {
			FormulaElement.ElementType elementType = Ingredient.GetElementType ();
			switch (elementType) {
			case FormulaElement.ElementType.ITEM:
				LoadImageItem ();
				break;
			case FormulaElement.ElementType.CARD:
				LoadImageCard ();
				break;
			case FormulaElement.ElementType.EQUIP:
				LoadImageEquipment ();
				break;
			default:
				break;
			}
		}
		
		/// <summary>
		/// Returns without changing the image when the item has no image bundle info, and the
		/// callback ignores a null texture, so a failed load leaves the previous image in place.
		/// </summary>
		void LoadImageItem() {
			ItemStructure item = ItemStructure.Get(Ingredient.GetElementId());
			AssetBundleInfoStructure abInfoItemImage = item.ImageAssetBundleInfo;
			if(abInfoItemImage == null) {
				return;
			}
			var abm = new AssetBundleRequestManager<UnityEngine.Texture2D>(abInfoItemImage);
			abm.SetCallback(delegate(UnityEngine.Texture2D texture) {
				if(texture == null) {
					return;
				}
				SetUITexture(ItemImage, texture);
			});
			StartCoroutine(abm.Load(null, false, true));
		}
		
		/// <summary>
		/// Cards use their 140x140 image bundle.
		/// </summary>
		void LoadImageCard() {
			CardStructure item = CardStructure.Get(Ingredient.GetElementId());
			AssetBundleInfoStructure abInfoItemImage = item.Image140x140AbInfo;
			if(abInfoItemImage == null) {
				return;
			}
			var abm = new AssetBundleRequestManager<UnityEngine.Texture2D>(abInfoItemImage);
			abm.SetCallback(delegate(UnityEngine.Texture2D texture) {
				if(texture == null) {
					return;
				}
				SetUITexture(ItemImage, texture);
			});
			StartCoroutine(abm.Load(null, false, true));
		}

		void LoadImageEquipment() {
			EquipmentStructure item = EquipmentStructure.Get(Ingredient.GetElementId());
			AssetBundleInfoStructure abInfoItemImage = item.GetImageAssetBundleInfo();
			if(abInfoItemImage == null) {
				return;
			}
			var abm = new AssetBundleRequestManager<UnityEngine.Texture2D>(abInfoItemImage);
			abm.SetCallback(delegate(UnityEngine.Texture2D texture) {
				if(texture == null) {
					return;
				}
				SetUITexture(ItemImage, texture);
			});
			StartCoroutine(abm.Load(null, false, true));
		}

		/// <summary>
		/// Reads back whatever texture is on the child named "Item", returning null if the child,
		/// its UITexture or the texture is missing.
		/// </summary>
		public UnityEngine.Texture2D GetItemTexture() {
			Transform child = transform.FindChild("Item");
			if(child == null) {
				return null;
			}
			GameObject obj = child.gameObject;
			if(obj == null) {
				return null;
			}
			UITexture uiTexture = obj.GetComponent<UITexture>();
			if(uiTexture == null || uiTexture.mainTexture == null) {
				return null;
			}
			return (UnityEngine.Texture2D) uiTexture.mainTexture;
		}
	}
}
