/*
 * An admin screen that steps through card definitions one at a time and loads each card's art from
 * asset bundles so it can be checked visually. AfterInit wires four buttons to handler methods by
 * name, takes the first card from CardStructure.All() and renders it. The prev and next handlers
 * step through that same list by Id, and search swaps in a card found by image id. The shared
 * field modelCard drives every render. Each render starts independent asynchronous loads whose
 * callbacks place the loaded assets at fixed positions.
 */
using UnityEngine;
using C.Admin;
using System.Collections.Generic;
using Models;
using System.Linq;
using System;

namespace C.Admin
{
	public class AdminCardController : drataLorSceneBehaviour
	{
		public GameObject UIRoot;
		public GameObject btnBack;
		public GameObject searchCardGo;
		public GameObject searchSubmitBtn;
		public GameObject resultBox;

		public GameObject go_BtnPrev;
		public GameObject go_BtnNext;

		// カードテスト用
		public GameObject go_Dot;
		public GameObject go_Image640x158;
		public GameObject go_Image480x480;
		public GameObject go_Image306x108;
		public GameObject go_Image268x500;
		public GameObject go_Image166x156;
		public GameObject go_Image140x140;
		public GameObject go_Label;

		/// <summary>
		/// The card currently shown. It is set to null after a failed search, which makes the prev
		/// and next handlers do nothing until a search succeeds.
		/// </summary>
		private Models.CardStructure modelCard;

		public override void AfterInit()
		{
			// Handlers are bound by method name as a string, so renaming goBack, searchCard,
			// goPrev or goNext breaks the binding without a compile error.
			this.SetButtonEvent(this.btnBack, "OnClick", this.gameObject, "goBack");
			this.SetButtonEvent(this.searchSubmitBtn, "OnClick", this.gameObject, "searchCard");
			this.SetButtonEvent(this.go_BtnPrev, "OnClick", this.gameObject, "goPrev");
			this.SetButtonEvent(this.go_BtnNext, "OnClick", this.gameObject, "goNext");
			// Requires at least one card to exist, since index 0 is read unconditionally.
			modelCard = Models.CardStructure.All()[0];
			renderCardImage();
		}

		public void goPrev(GameObject go)
		{
			if (modelCard == null) { return; }
			Logger.Log("goPrev");
			List<CardStructure> cards = Models.CardStructure.All();
			for(var i = 0; i < cards.Count; i++)
			{
				// Linear scan by Id. With Ids [10,20,30] and the current card 20, i=1 selects 10.
				// When the current card is 10, i != 0 fails, so it stays put and is rendered
				// again.
				if(cards[i].Id == modelCard.Id && i != 0)
				{
					modelCard = cards[i - 1];
					break;
				}
			}
			renderCardImage();
		}

		public void goNext(GameObject go)
		{
			if (modelCard == null) { return; }
			Logger.Log("goNext");
			List<CardStructure> cards = Models.CardStructure.All();
			for (var i = 0; i < cards.Count; i++)
			{
				// With Ids [10,20,30] and the current card 30, i=2 gives 3 < 3, which is false, so
				// the last card stays selected.
				if (cards[i].Id == modelCard.Id && i+1 < cards.Count)
				{
					modelCard = cards[i+1];
					break;
				}
			}
			renderCardImage();
		}


		public void goBack(GameObject go)
		{
			StartCoroutine (ChangeScene ("AdminIndex"));
		}

		private bool validateSearchId(string searchId)
		{
			// The label shows this placeholder text while the search box is empty.
			string NotFoundText = "ここにIDを入力";
			if (searchId == NotFoundText)
			{
				// 検索ボックス空欄の場合None
				return false;
			}
			return true;
		}

		public void searchCard(GameObject go)
		{
			Logger.Log("searchCard");
			var searchTargetString = searchCardGo.GetComponent<UILabel>().text;
			if (!validateSearchId(searchTargetString)) { 
				Logger.Log("error");
				return ;
			}

			// Assigned before the null check, so a miss clears the current card.
			modelCard = Models.CardStructure.GetByImageId(searchTargetString);
			if (modelCard == null)
			{
				Logger.Log("card not found! cardId : " + searchTargetString);
				return;
			}
			renderCardImage();
		}

		private void renderCardImage()
		{
			// Each step returns early when its asset-bundle info is null, so that slot keeps
			// whatever the previous card loaded into it.
			_renderCardImage();
			_renderCardImage2();
			_renderCardImage3();
			_renderCardImage4();
			_renderCardImage5();
			_renderCardImage6();
			_renderUnitImage();
			_renderCardLabel();
		}

		private void _renderCardLabel()
		{
			go_Label.GetComponent<UILabel>().text = string.Format("Id:{0}, Img:{1} Name:{2}", modelCard.Id, modelCard.ImageId, modelCard.Name);
		}

		private void _renderCardImage()
		{
			Models.AssetBundleInfoStructure abInfo = modelCard.Image140x140AbInfo;
			if (abInfo == null) { return; }

			var controller = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
			// Runs when the load finishes. A null texture leaves the slot unchanged.
			controller.SetCallback((texture) => {
				if (texture == null) { return; }
				this.SetUITexture(this.go_Image140x140, texture);
				// Each texture's scale is its pixel size divided by four, truncated: 140/4=35
				// here, and 166x156 gives 41x39.
				this.go_Image140x140.transform.localScale = new Vector3(35, 35, 0);
				this.go_Image140x140.transform.localPosition = new Vector3(46, -78, 0);
			});

			// The load runs as a coroutine owned by this behaviour. The callback above fires when
			// it completes.
			StartCoroutine(controller.Load(null, false));
		}

		private void _renderCardImage2()
		{
			Models.AssetBundleInfoStructure abInfo = modelCard.Image166x156AbInfo;
			if (abInfo == null) { return; }

			var controller = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
			controller.SetCallback((texture) => {
				if (texture == null) { return; }
				this.SetUITexture(this.go_Image166x156, texture);
				this.go_Image166x156.transform.localScale = new Vector3(41, 39, 0);
				this.go_Image166x156.transform.localPosition = new Vector3(39, -11, 0);
			});

			StartCoroutine(controller.Load(null, false));
		}

		private void _renderCardImage3()
		{
		}

		private void _renderCardImage4()
		{
		}

		private void _renderCardImage5()
		{
			Models.AssetBundleInfoStructure abInfo = modelCard.Image640x158AbInfo;
			if (abInfo == null) { return; }

			var controller = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
			controller.SetCallback((texture) => {
				if (texture == null) { return; }
				this.SetUITexture(this.go_Image640x158, texture);
				this.go_Image640x158.transform.localScale = new Vector3(160, 39, 0);
				this.go_Image640x158.transform.localPosition = new Vector3(105, 46, 0);
			});

			StartCoroutine(controller.Load(null, false));
		}

		private void _renderCardImage6()
		{
			Models.AssetBundleInfoStructure abInfo = modelCard.Image480x480AbInfo;
			if (abInfo == null) { return; }

			var controller = new Utility.Server.AssetBundleRequestManager<Texture2D>(abInfo);
			controller.SetCallback((texture) => {
				if (texture == null) { return; }
				this.SetUITexture(this.go_Image480x480, texture);
				this.go_Image480x480.transform.localScale = new Vector3(120, 120, 0);
				this.go_Image480x480.transform.localPosition = new Vector3(-84, -80, 0);
			});

			StartCoroutine(controller.Load(null, false));
		}

		private void _renderUnitImage()
		{
			Models.AssetBundleInfoStructure abInfo = modelCard.DotImagesAssetBundleInfo;
			if (abInfo == null) { return; }

			// Loads a Material rather than a Texture2D. Unlike the texture slots, it sets only a
			// position and no scale.
			var controller = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);
			controller.SetCallback((material) => {
				if (material == null) { return; }
				this.SetUISpriteAnimation(this.go_Dot, material, abInfo, 5, "wait");
				this.go_Dot.transform.localPosition = new Vector3(-91, 35, 0);
			});

			StartCoroutine(controller.Load(null, false));

		}
	}


}
