/*
 * Lets the user pick a gem product from a list and buy it. AfterInit loads all products, makes the
 * first the current choice, builds one list row per product under SelectListItems and wires the
 * buttons. OnChangeMenu shows the list and extends each row; OnSelectList stores the picked row's
 * data, refreshes the label, fades the list and shrinks the rows. OK starts a GemTrade for the
 * chosen product id, then closes the popup and runs the callback registered through SetCallback.
 * Open and Close animate the overlay and panel, and the object is deactivated only when the
 * closing scale tween ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Utility;

namespace C
{
	public class ExpandGemPurchasePopup : drataLorBehaviour
	{
		// Panel
		public GameObject PopupMain;
		public GameObject Overlay;

		public GameObject buttonOk;
		public GameObject buttonCancel;

		public GameObject SelectedItem;
		public GameObject SelectList;
		public GameObject SelectListItems;
		public GameObject ItemPrefab;

		public Vector3 listSlideAmount;
		
		Vector3 listDisplayPosition;
		List<Models.GemProductStructure> gemProductDatas;
		Models.GemProductStructure selectedData;
		/// <summary>
		/// Runs after each trade attempt finishes; it stays null until SetCallback is called, and
		/// while null nothing is invoked.
		/// </summary>
		Action gemPurchaseCallback = null;

		// 各シーンで他のメソッドを呼ぶようのメソッド
		public void SetCallback(Action callback) {
			// Changes are refused while the popup is shown, so a call made while it is open leaves
			// the earlier callback in place.
			if (gameObject.activeSelf) {
				Logger.LogWarning("Don't SetCallback during GemPurchasePopup is active.");
				return;
			}
			gemPurchaseCallback = callback;
		}

		// Use this for initialization
		public override void AfterInit()
		{
			gemProductDatas = Models.GemProductStructure.All();
			// The first product is the default choice, so the product list must hold at least one
			// entry or this index throws.
			selectedData = gemProductDatas [0];
			listDisplayPosition = SelectListItems.transform.localPosition;
			
			// メニューのセレクタと中身を準備
			PreparePurchaseMenu();
			
			// The handler is named by a string here and in the calls below, so renaming a handler
			// method means updating its string too.
			SetButtonEvent(SelectedItem, "OnClick", gameObject, "OnChangeMenu");

			SetButtonEvent(buttonOk, "OnClick", gameObject, "OnClickOK", true);
			SetButtonEvent(buttonCancel, "OnClick", gameObject, "OnClickCancel", true);
			
			UpdateView ();
		}
		
		private void UpdateView()
		{
			this.UpdateText (SelectedItem.transform.FindChild ("Text").gameObject, selectedData.Title);
		}

		private void PreparePurchaseMenu() {
			for (int i = 0; i < gemProductDatas.Count; i++) {
				var apssData		= gemProductDatas[i];
				var gemPurchaseObject	= GetInstantiate(ItemPrefab);
				var gemPurchaseObjectScript	= gemPurchaseObject.GetComponent<ExpandGemPurchaseListObject>();

				gemPurchaseObjectScript.Init(apssData);
				
				var frameScale	= gemPurchaseObjectScript.GetFrameScale();
				var frameMargin	= gemPurchaseObjectScript.GetFrameMargin();
				
				gemPurchaseObject.transform.parent	= SelectListItems.transform;
				gemPurchaseObject.transform.localPosition	= Vector3.zero;
				// Row i is placed (i + 1) row heights below the list origin; with frameScale.y 60
				// and margin 10, row 0 targets y -70 and row 1 targets -140, while localPosition
				// itself stays zero.
				gemPurchaseObjectScript.SetDisplayPosition(new Vector3(0, -(i + 1) * (frameScale.y + frameMargin), 0));
				gemPurchaseObject.transform.localScale	= Vector3.one;

				SetButtonEvent(gemPurchaseObject, "OnClick", gameObject, "OnSelectList");
				
				gemPurchaseObjectScript.Open();
			}
		}


		public void Open() {
			// Panel表示
			TweenAlpha overlayFade = TweenAlpha.Begin(Overlay, 0.2f, 1f);
			overlayFade.from = 0f;
			overlayFade.to = 1f;
			overlayFade.method = UITweener.Method.EaseOut;
			overlayFade.style= UITweener.Style.Once;
			
			// from and to are set explicitly after Begin so the panel grows from zero whatever its
			// current scale is.
			TweenScale scalePopupMain = TweenScale.Begin(PopupMain, 0.2f, Vector3.one);
			scalePopupMain.from = Vector3.zero;
			scalePopupMain.to = Vector3.one;
			scalePopupMain.duration = 0.2f;
			scalePopupMain.method = UITweener.Method.EaseIn;
			scalePopupMain.style = UITweener.Style.Once;
			
			gameObject.SetActive (true);
		}
		
		private void Close() 
		{
			// Panel非表示
			TweenAlpha overlayFade = TweenAlpha.Begin(Overlay, 0.2f, 0f);
			overlayFade.from = 1f;
			overlayFade.to = 0f;
			overlayFade.method = UITweener.Method.EaseOut;
			overlayFade.style = UITweener.Style.Once;
			
			// The Begin target is overridden by to, so the panel shrinks to zero; Disable is
			// called only when this tween finishes, keeping the object active while it animates.
			TweenScale scalePopupMain = TweenScale.Begin(PopupMain, 0.2f, Vector3.one);
			scalePopupMain.from = Vector3.one;
			scalePopupMain.to = Vector3.zero;
			scalePopupMain.duration = 0.2f;
			scalePopupMain.method = UITweener.Method.EaseIn;
			scalePopupMain.style = UITweener.Style.Once;

			scalePopupMain.eventReceiver = gameObject;
			scalePopupMain.callWhenFinished = "Disable";
		}
		
		public void Disable()
		{
			gameObject.SetActive (false);
		}

		public void OnClickOK(GameObject source) {
			Models.GemTrade p = new Models.GemTrade();
			p.St.ProductKey = selectedData.Id;
			// Close and the callback run whether or not the trade succeeded; only the result
			// message depends on success, and it reads selectedData when the trade completes.
			G.Instance.StartCoroutine(p.Process(delegate(bool result) {
				Close();
				if (result) {
					string titleMessage	= string.Format(FormatText.EXPAND_GEM_PURCHASE_RESULT, selectedData.Coin, selectedData.Gem);
					PopupArea.Instance.Show(titleMessage, null);
				}
				
				ProcessCallback();
			}));
		}

		public void ProcessCallback() {
			if (gemPurchaseCallback != null) {
				gemPurchaseCallback();
			}
		}

		public void OnClickCancel(GameObject source) {
			Close();
		}
		
		public void OnSelectList(GameObject source) {
			var listObject	= source.GetComponent<ExpandGemPurchaseListObject>();
			// A source without a list row component leaves the selection unchanged but the list
			// still collapses.
			if (listObject != null) {
				this.selectedData = listObject.GetData();
				this.UpdateView();
			}

			// Fades the list out from full opacity; the list object itself stays active here.
			TweenAlpha bgFade	= TweenAlpha.Begin(SelectList, 0.2f, 1f);
			bgFade.from	= 1f;
			bgFade.to	= 0f;
			bgFade.method	= UITweener.Method.EaseOut;
			bgFade.style	= UITweener.Style.Once;

			var listObjectLength	= SelectListItems.transform.childCount;
			for (var i = 0; i < listObjectLength; i++) {
				var child	= SelectListItems.transform.GetChild(i);
				var obj	= child.gameObject;
				var script	= obj.GetComponent<ExpandGemPurchaseListObject>();

				script.Shrink();
			}
		}
		
		public void ListCloseComplete() {
			SelectList.SetActive(false);
		}
		
		public void OnChangeMenu(GameObject source) {
			TweenAlpha bgFade	= TweenAlpha.Begin(SelectList, 0.2f, 0f);
			bgFade.from	= 0f;
			bgFade.to	= 1f;
			bgFade.method	= UITweener.Method.EaseOut;
			bgFade.style	= UITweener.Style.Once;

			var listObjectLength	= SelectListItems.transform.childCount;
			for (var i = 0; i < listObjectLength; i++) {
				var child	= SelectListItems.transform.GetChild(i);
				var obj	= child.gameObject;
				var script	= obj.GetComponent<ExpandGemPurchaseListObject>();

				script.Extend();
			}
			
			SelectList.SetActive(true);
		}

	}
}
