/*
 * Drives a Unity screen for one selected compound formula: it shows the product (item, card or
 * equipment) with its name, description, owned count and image, lays out the ingredient tiles, and
 * runs the compound. AfterInit takes the formula from the shared updateCompoundItem object,
 * creating and initializing that object if it is null. If no formula is selected, it leaves for
 * the list scene. It also stops early when a capacity check fails, and otherwise calls UpdateView,
 * which dispatches by product type to the label, tile, counter and image setters. Formulas that
 * consume a card replace the enter button with a card-select button. Picking a card goes through a
 * list panel and a mini info window whose event handlers are added and removed in pairs.
 * Processing plays tweened button, particle and ring effects, asks updateCompoundItem to process,
 * and redraws.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Utility.Server;
using Models;
using Utility;
using C.Object;
using C.Ucard.Object;
using C.UItem.Object;

namespace C
{
	public class UItemCompoundController : UItemCompoundBase
	{
		public GameObject UIRoot;
		public GameObject UIInner;
		public GameObject EnterBtn;
		public GameObject ItemName;
		public GameObject ItemDesc;
		public GameObject ItemNum;
		public GameObject ItemImage;
		public GameObject UitemNum;
		public GameObject HelpButton;
		public GameObject PopupView;
		public GameObject go_PopupArea;
		public GameObject PopupItemName;
		public GameObject PopupItemDesc;
		public GameObject PopupItemInfo;
		public GameObject PopupItemImage;
		public GameObject goPopupOrverlay;

		public GameObject goItemEffects;
		public GameObject CompoundElementItemPrefab;
		public GameObject goUseEffectPrefab;
		public GameObject goMakeEffectPrefab;

		public GameObject UcardSelectPanel;
		public GameObject CardSelectButton;

		public GameObject UcardInfoMiniWindow;

		/// <summary>
		/// Duration in seconds of the elastic tween that scales EnterBtn back to full size in
		/// playItemEffects.
		/// </summary>
		public float MakeWait = 0.1f;

		/// <summary>
		/// The child of the ring effect that carries an NcRotation. It is found by the first
		/// playItemEffects call and reused there and in subRotate.
		/// </summary>
		private Transform rotRing = null;

		/// <summary>
		/// Set in AfterInit from the global singleton. Every view method reads counts from its St,
		/// so none of them may run before AfterInit.
		/// </summary>
		private User user = null;

		/// <summary>
		/// The TableListViewController on UIInner. Newly created ingredient tiles are registered
		/// here and get back the index used to position them.
		/// </summary>
		private TableListViewController listViewController = null;

		/// <summary>
		/// Handlers are bound by method name as strings, so renaming _processCompound,
		/// processCompound, showHelpWebView or closePopup also requires changing these strings.
		/// </summary>
		private void initUpdateTargetRef()
		{
			SetButtonEvent(CardSelectButton, "OnClick", base.gameObject, "_processCompound", true);
			SetButtonEvent(EnterBtn, "OnClick", base.gameObject, "processCompound", true);
			SetButtonEvent(HelpButton, "OnClick", base.gameObject, "showHelpWebView", true);

			// The close button is found by child name. Transform.FindChild returns null if
			// "BtnEnter" is missing, and reading .gameObject on that null would throw here.
			GameObject closeBtn = this.go_PopupArea.transform.FindChild("BtnEnter").gameObject;
			SetButtonEvent(closeBtn, "OnClick", base.gameObject, "closePopup", true);

			// The mini window is initialized once, here, before any card can be shown in it.
			UcardInfoMiniWindowController mcontroller = UcardInfoMiniWindow.GetComponent<UcardInfoMiniWindowController>();
			if (mcontroller != null)
			{
				mcontroller.Initialize();
			}
		}

		public void Awake()
		{
			//	クリックイベント等を紐づけ
			this.initUpdateTargetRef();
		}

		/// <summary>
		/// Field setup must come first, because UpdateView and the capacity checks below read
		/// listViewController and user.
		/// </summary>
		public override void AfterInit()
		{
			this.listViewController = this.UIInner.GetComponent<TableListViewController>();
			this.user = Singleton<G>.Instance.User;

			// An existing updateCompoundItem is kept. Only when it is null is a new
			// ExcecuteProduction created, and Init must be called on it before SelectedFormula is
			// read.
			if (this.updateCompoundItem == null)
			{
				this.updateCompoundItem = new ExcecuteProduction();
				this.updateCompoundItem.Init();
			}

			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			// With no selected formula, a coroutine switches to the list scene and the method
			// returns, so UpdateView never runs against a null formula.
			if (formula == null)
			{
				StartCoroutine(this.ChangeScene("UItemCompoundList", string.Empty));
				return;
			}

			FormulaElement.ElementType productType = formula.GetProduction().GetElementType();

			// Card products must pass validateUcardCount. Item products are checked with
			// validateUitemCount only when the user owns none of that item: owning 3 skips the
			// check, owning 0 runs it. Other types skip checks. Any failure returns before
			// UpdateView.
			switch (productType)
			{
            case FormulaElement.ElementType.CARD:
                if (!this.validateUcardCount(this.user))
                {
                    return;
                }
                break;
            case FormulaElement.ElementType.ITEM:
                string prodId = formula.GetProduction().GetElementId();
                int ownedNum = this.user.St.GetUitem(prodId).Num;
                if (ownedNum <= 0 && !this.validateUitemCount(this.user))
                {
                    return;
                }
                break;
            default:
                break;
            }

			this.UpdateView();

			// A card-consuming formula starts with the card-select button showing and Enter
			// hidden. DecideConfirm shows Enter again once a card is chosen.
			FormulaStructure formula2 = this.updateCompoundItem.SelectedFormula;
			if (formula2.DoesConsumeCard())
			{
				this.CardSelectButton.SetActive(true);
				this.EnterBtn.SetActive(false);
			}
		}

		public override void OnUpdate()
		{
		}

		/// <summary>
		/// Product labels are chosen by element type; a type other than ITEM, CARD or EQUIP leaves
		/// them unchanged. Ingredient tiles, the item counter and the product image are then
		/// refreshed for every type.
		/// </summary>
		public void UpdateView()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();
			switch (production.GetElementType())
			{
			case FormulaElement.ElementType.ITEM:
				this.UpdateViewItem();
				break;
			case FormulaElement.ElementType.CARD:
				this.UpdateViewCard();
				break;
			case FormulaElement.ElementType.EQUIP:
				this.UpdateViewEquipment();
				break;
			}

			this.setCompoundElements();
			this.setUitemNum();
			this.LoadImage();

			// This runs on every redraw. As long as a card-consuming formula has no SelectedCard,
			// Enter stays hidden, including after CancelConfirm clears the card.
			if (formula.DoesConsumeCard() && this.updateCompoundItem.SelectedCard == null)
			{
				EnterBtn.SetActive(false);
				CardSelectButton.SetActive(true);
			}
		}

		private void UpdateViewItem()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();

			ItemStructure istruct = ItemStructure.Get(production.GetElementId());
			UserItemStructure prodUitem = this.user.St.GetUitem(istruct.Id);

			ItemName.GetComponent<UILabel>().text = istruct.Name;
			ItemDesc.GetComponent<UILabel>().text = istruct.Desc;

			// Counts above 9999 are displayed as 9999; for example, 12000 shows as "9999". The
			// card and equipment views apply the same cap.
			int num = prodUitem.Num;
			if (num > 9999)
			{
				num = 9999;
			}

			ItemNum.GetComponent<UILabel>().text = num.ToString();
		}

		/// <summary>
		/// The owned count is the number of the user's cards made from this card definition; a null
		/// list counts as 0. Only the first sentence of Comment is shown.
		/// </summary>
		private void UpdateViewCard()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();

			CardStructure cstruct = CardStructure.Get(production.GetElementId());
			List<UserCardStructure> prodUcards = this.user.St.GetUcardsByCard(cstruct);

			ItemName.GetComponent<UILabel>().text = cstruct.Name;
			ItemDesc.GetComponent<UILabel>().text = UItemCompoundController.GetFirstSentence(cstruct.Comment);

			int num = (prodUcards != null) ? prodUcards.Count : 0;
			if (num > 9999)
			{
				num = 9999;
			}

			ItemNum.GetComponent<UILabel>().text = num.ToString();
		}

		private void UpdateViewEquipment()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();

			// The user's equipment is looked up by the definition's Id. A null result shows 0
			// instead of throwing.
			EquipmentStructure estruct = EquipmentStructure.Get(production.GetElementId());
			UserEquipmentStructure prodUequip = UserEquipmentStructure.Get(estruct.Id);

			ItemName.GetComponent<UILabel>().text = estruct.Name;
			ItemDesc.GetComponent<UILabel>().text = estruct.Desc;

			int num = (prodUequip != null) ? prodUequip.Num : 0;
			if (num > 9999)
			{
				num = 9999;
			}

			ItemNum.GetComponent<UILabel>().text = num.ToString();
		}

		private void LoadImage()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();

			switch (production.GetElementType())
			{
			case FormulaElement.ElementType.ITEM:
				this.LoadImageItem();
				break;
			case FormulaElement.ElementType.CARD:
				this.LoadImageCard();
				break;
			case FormulaElement.ElementType.EQUIP:
				this.LoadImageEquipment();
				break;
			}
		}

		/// <summary>
		/// The texture loads asynchronously. The callback writes ItemImage only when a texture
		/// arrives, so a failed load leaves the previous image in place.
		/// </summary>
		private void LoadImageItem()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();
			ItemStructure istruct = ItemStructure.Get(production.GetElementId());

			AssetBundleInfoStructure ii = istruct.ImageAssetBundleInfo;
			// Without bundle info no request is made and the image is left as it was.
			if (ii == null)
			{
				return;
			}

			AssetBundleRequestManager<Texture2D> manager = new AssetBundleRequestManager<Texture2D>(ii);
			manager.SetCallback((Texture2D texture) => {
				if (texture == null)
				{
					return;
				}

				this.SetUITexture(this.ItemImage, texture);
			});

			StartCoroutine(manager.Load(null, false, true));
		}

		/// <summary>
		/// Same flow as LoadImageItem, but it reads the card's Image140x140AbInfo bundle.
		/// </summary>
		private void LoadImageCard()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();
			CardStructure cstruct = CardStructure.Get(production.GetElementId());

			AssetBundleInfoStructure ii = cstruct.Image140x140AbInfo;
			if (ii == null)
			{
				return;
			}

			AssetBundleRequestManager<Texture2D> manager = new AssetBundleRequestManager<Texture2D>(ii);
			manager.SetCallback((Texture2D texture) => {
				if (texture == null)
				{
					return;
				}

				this.SetUITexture(this.ItemImage, texture);
			});

			StartCoroutine(manager.Load(null, false, true));
		}

		/// <summary>
		/// Same flow again, except that equipment supplies its bundle info through a method call.
		/// </summary>
		private void LoadImageEquipment()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();
			EquipmentStructure estruct = EquipmentStructure.Get(production.GetElementId());

			AssetBundleInfoStructure ii = estruct.GetImageAssetBundleInfo();
			if (ii == null)
			{
				return;
			}

			AssetBundleRequestManager<Texture2D> manager = new AssetBundleRequestManager<Texture2D>(ii);
			manager.SetCallback((Texture2D texture) => {
				if (texture == null)
				{
					return;
				}

				this.SetUITexture(this.ItemImage, texture);
			});

			StartCoroutine(manager.Load(null, false, true));
		}

		/// <summary>
		/// Shows the total number of the user's items over MaxUitemCount, whatever the product
		/// type. For example, 120 items with a limit of 200 shows "120/200".
		/// </summary>
		private void setUitemNum()
		{
			int maxcount = this.user.St.MaxUitemCount;
			int allcount = this.user.St.GetAllUitems().Count;
			UitemNum.GetComponent<UILabel>().text = string.Format("{0}/{1}", allcount, maxcount);
		}

		/// <summary>
		/// Tiles are built once and reused afterwards. needCreate is true only when UIInner has
		/// fewer children than there are ingredients. In that case a tile is instantiated for every
		/// ingredient; otherwise the first leng children are re-initialized in place.
		/// </summary>
		private void setCompoundElements()
		{
			FormulaStructure formula = this.updateCompoundItem.SelectedFormula;
			FormulaElement production = formula.GetProduction();
			List<FormulaElement> ingredients = formula.GetIngredients();

			int leng = ingredients.Count;
			bool needCreate = (UIInner.transform.childCount < leng);

			for (int i = 0; i < leng; i++)
			{
				if (needCreate)
				{
					GameObject obj = GetInstantiate(CompoundElementItemPrefab);
					// A click on any tile calls showPopup with the tile's GameObject.
					this.SetButtonEvent (obj, "OnClick", this.gameObject, "showPopup", true);

					int index = this.listViewController.AddListGameObject(obj);

					CompoundElementItemObject item = obj.GetComponent<CompoundElementItemObject>();
					item.Init(ingredients[i]);
					item.SetPosition(index, this.listViewController);
					item.UpdateView();

					GameObject child1 = item.transform.FindChild("Item").gameObject;
					GameObject child2 = item.transform.FindChild("CanNotGenerate").gameObject;

					Vector3 pos = item.transform.localPosition;

					Vector3 pos1 = child1.transform.localPosition;
					Vector3 pos2 = child2.transform.localPosition;

					// Fixed layouts. With 2 tiles they go to (-80,90) and (80,90). With 3, tile 0
					// goes to (0,95) and tiles 1 and 2 to (-105,0) and (105,0). With 4, the x sign
					// alternates: (80,95), (-80,95), (105,0), (-105,0). Any other count keeps the
					// prefab x and y.
					switch (leng)
					{
					case 2: // 最大2つまで
						pos.x = (i==0) ? -80f : 80f;
						pos.y = 90f;
						break;
					case 3: // 最大3つまで
						if (i == 0)
						{
							pos.x = 0;
							pos.y = 95f;
						}
						else
						{
							pos.y = 0f;
							pos.x = (i==1) ? -105f : 105f;
						}
						break;
					case 4: // 最大4つまで
						float horMargin = 80f;
						if (i < 2)
						{
							pos.y = 95f;
						}
						else
						{
							pos.y = 0f;
							horMargin = 105f;
						}
						pos.x = ((i+1) % 2 == 1) ? horMargin : -horMargin;
						break;
					default:
						break;
					}
					pos.z = -40f;

					item.transform.localPosition = pos;
					child1.transform.localPosition = pos1;
					child2.transform.localPosition = pos2;

					// Each index needs a marker named useEffect0, useEffect1, … under
					// goItemEffects. The marker sits at the tile's x, at the tile's y plus the
					// Item child's local y, and at the tile's z. For example, a tile at (80,95)
					// with Item at y 20 puts the marker at (80,115,-40).
					GameObject effect = goItemEffects.transform.FindChild("useEffect"+i).gameObject;
					effect.transform.localPosition = new Vector3(pos.x, pos.y+pos1.y, pos.z);
					effect.SetActive(true);
				}
				else
				{
					GameObject obj = UIInner.transform.GetChild(i).gameObject;
					CompoundElementItemObject item = obj.GetComponent<CompoundElementItemObject>();

					if (item)
					{
						item.Init(ingredients[i]);
						item.UpdateView();
					}
				}
			}

			Vector3 enterBtnpos = EnterBtn.transform.localPosition;
			EnterBtn.transform.localPosition = enterBtnpos;
		}

		/// <summary>
		/// Everything before the final yield runs in the frame where StartCoroutine is called. The
		/// collider is therefore disabled only while the effects are being set up.
		/// </summary>
		public IEnumerator playItemEffects()
		{
			BoxCollider hit = EnterBtn.GetComponent<BoxCollider>();
			hit.enabled = false;

			//	ボタン演出
			Vector3 scale = EnterBtn.transform.localScale;
			// The button is shrunk to 80% and tweened back to its stored x and y scale over
			// MakeWait seconds. For example, a scale of 1 jumps to 0.8 and springs back to 1 in
			// 0.1 s.
			EnterBtn.transform.localScale = new Vector3(scale.x*0.8f, scale.y*0.8f, scale.z*0.8f);
			iTween.ScaleTo(EnterBtn, iTween.Hash(new object[] {
				"Islocal", true,
				"x", scale.x,
				"y", scale.y,
				"time", this.MakeWait,
				"easetype", iTween.EaseType.easeOutElastic
			}));

			//	素材演出
			int len = 4;
			// Four material effects are spawned every time, one under each of the markers
			// useEffect0 to useEffect3, so all four markers must exist. Each effect is destroyed
			// after one second.
			for (int i = 0; i < len; i++)
			{
				GameObject uef = goItemEffects.transform.FindChild("useEffect"+i).gameObject;
				GameObject useEffect = GetInstantiate(goUseEffectPrefab);
				useEffect.transform.parent = uef.transform;
				useEffect.transform.localPosition = new Vector3(0f, 0f, 0f);
				useEffect.transform.localScale = new Vector3(1f, 1f, 1f);
				Destroy(useEffect, 1f);
			}
			SoundManager.Instance.PlaySE("SE031");

			//	完成演出
			GameObject mef = goItemEffects.transform.FindChild("makeEffect").gameObject;
			// The completion effect is parented under the makeEffect marker and destroyed after
			// 1.5 seconds.
			GameObject makeEffect = GetInstantiate(goMakeEffectPrefab);
			makeEffect.transform.parent = mef.transform;
			makeEffect.transform.localPosition = new Vector3(0f, 0f, 0f);
			makeEffect.transform.localScale = new Vector3(1f, 1f, 1f);
			Destroy(makeEffect, 1.5f);
			SoundManager.Instance.PlaySE("SE026");

			//	リング回転演出
			Transform rings = goItemEffects.transform.FindChild("UItemCompoudEffect2");
			NcRotation nr = null;
			// On the first call, the first child of UItemCompoudEffect2 that has an NcRotation is
			// cached in rotRing. Later calls read the component from the cached transform.
			if (this.rotRing == null)
			{
				for (int i = 0; i < rings.childCount; i++)
				{
					nr = rings.GetChild(i).GetComponent<NcRotation>();
					if (nr != null)
					{
						this.rotRing = rings.GetChild(i);
						break;
					}
				}
			}
			else
			{
				nr = this.rotRing.GetComponent<NcRotation>();
			}
			if (nr != null)
			{
                // Each compound raises the Y rotation speed by 10%, capped at 1080. For example,
                // 1000 becomes 1100 and is clamped to 1080.
                float rotY = nr.m_vRotationValue.y;
				rotY *= 1.1f; // 10%高速化
				if (rotY > 1080f) rotY = 1080f;
				nr.m_vRotationValue.y = rotY;

				// A running "subRotate" tween is stopped before a new one starts, so two ValueTo
				// tweens do not write the speed at the same time.
				iTween it = goItemEffects.GetComponent<iTween> ();
				if (it != null) {
					it.isRunning = false;
					iTween.StopByName(goItemEffects, "subRotate");
				}

				// After a 0.5 s delay, the speed is tweened from the boosted value down to 10 over
				// 5 s. Each intermediate value is passed to subRotate on this GameObject.
				iTween.ValueTo(goItemEffects, iTween.Hash(new object[]{
					"name", "subRotate",
					"from", rotY,
					"to", 10f,
					"delay", 0.5f,
					"time", 5f,
					"onupdate", "subRotate",
					"onupdatetarget", base.gameObject,
				}));
			}

			hit.enabled = true;
			yield return null;
		}

		/// <summary>
		/// The onupdate target of the ring tween. It writes each tweened value into the cached
		/// ring's Y rotation speed.
		/// </summary>
		private void subRotate(float val)
		{
			NcRotation nc = null;
			nc = this.rotRing.GetComponent<NcRotation>();
			if (nc != null)
			{
				nc.m_vRotationValue.y = val;
			}
		}

		/// <summary>
		/// A card is refused if it is locked, is in the deck, has its Id among the facility-owner
		/// card ids, or fails the same St.IsAvailable check that SelectUcard installs on the list
		/// panel. The first rule that matches returns false.
		/// </summary>
		private bool CanUcardConsume(UserCardStructure ucard)
		{
            if (ucard.LockFlag)
            {
                return false;
            }

            if (user.St.IsDeckUcard(ucard))
            {
                return false;
            }

            List<string> arr = user.St.GetFacilityOwnerCardIds();
            if (arr.Contains(ucard.Id))
            {
                return false;
            }

            if (!this.updateCompoundItem.St.IsAvailable(ucard))
            {
                return false;
            }

			return true;
		}

		/// <summary>
		/// Only a card that passes CanUcardConsume opens the confirmation window. Clicks on other
		/// objects, on objects without a card, or on refused cards do nothing.
		/// </summary>
		public void OnClickCard(GameObject go)
		{
			GeneralCardObject cardObject = go.GetComponent<GeneralCardObject>();
			if (cardObject == null)
			{
				return;
			}

			UserCardStructure ucard = cardObject.UCardStructure;
			if (ucard == null)
			{
				return;
			}

			if (!this.CanUcardConsume(ucard))
			{
				return;
			}

			UcardListPanelController listPanel = this.UcardSelectPanel.GetComponent<UcardListPanelController>();
			if (listPanel != null)
			{
				listPanel.DisableItemCollider();
				listPanel.DisablePager();
				// These removals pair with the += in SelectUcard. Without them, the next
				// SelectUcard would add a second subscription and OnClickCard would run twice per
				// tap.
				listPanel.ClickEventHandler -= this.OnClickCard;
				listPanel.LongTapEventHandler -= this.OnLongTapCard;
			}

			// The window becomes active before it fades in. Its buttons stay disabled until the
			// fade in AppearUcardInfoWindow finishes and calls EnableUcardInfoMiniWindowCollider.
			this.UcardInfoMiniWindow.SetActive(true);

			UcardInfoMiniWindowController miniWindow = this.UcardInfoMiniWindow.GetComponent<UcardInfoMiniWindowController>();
			if (miniWindow != null)
			{
				miniWindow.DisableClickButton();
				miniWindow.OkClickHandler += this.DecideConfirm;
				miniWindow.CancelClickHandler += this.CancelConfirm;
				miniWindow.SetUcard(ucard);
				miniWindow.UpdateWindow();
			}

			this.AppearUcardInfoWindow();
		}

		/// <summary>
		/// The controller is found from the pressed button through GetComponentInParent. Its card
		/// becomes SelectedCard, the OK and Cancel handlers are removed, and both windows fade out.
		/// Because SelectedCard is now set, the following UpdateView leaves Enter visible.
		/// </summary>
		public void DecideConfirm(GameObject go)
		{
			UcardInfoMiniWindowController mController = go.GetComponentInParent<UcardInfoMiniWindowController>();
			if (mController != null)
			{
				this.updateCompoundItem.SelectedCard = mController.GetUcard();
				mController.OkClickHandler -= this.DecideConfirm;
				mController.CancelClickHandler -= this.CancelConfirm;
				this.DisappearUcardSelectWindow();
				this.DisappearUcardInfoWindow();
			}

			this.EnterBtn.SetActive(true);
			this.UpdateView();
		}

		/// <summary>
		/// Both windows close and the handlers are removed as in DecideConfirm. The method finishes
		/// with SelectedCard set to null, so UpdateView hides Enter and shows CardSelectButton
		/// again.
		/// </summary>
		public void CancelConfirm(GameObject go)
		{
			UcardInfoMiniWindowController mController = this.UcardInfoMiniWindow.GetComponent<UcardInfoMiniWindowController>();
			if (mController != null)
			{
				this.updateCompoundItem.SelectedCard = mController.GetUcard();
				mController.OkClickHandler -= this.DecideConfirm;
				mController.CancelClickHandler -= this.CancelConfirm;
				this.DisappearUcardSelectWindow();
				this.DisappearUcardInfoWindow();
			}

			this.updateCompoundItem.SelectedCard = null;
			this.UpdateView();
		}

		public void OnLongTapCard(GameObject go)
		{
		}

		/// <summary>
		/// Every UIPanel under the list panel fades from 1 to 0 over 0.2 s. Only the root panel's
		/// tween calls DisableGameObject at the end. The availability criterion set in SelectUcard
		/// is reset here.
		/// </summary>
		private void DisappearUcardSelectWindow()
		{
			UcardListPanelController listPanel = this.UcardSelectPanel.GetComponent<UcardListPanelController>();
			if (listPanel != null)
			{
				listPanel.DisableItemCollider();
				listPanel.ResetCriterionFunctionOfAvailability();
			}

			UIPanel[] panels = this.UcardSelectPanel.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels)
			{
				GameObject go = panel.gameObject;
				TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.2f, 0.0f);
				tweenAlpha.from = 1.0f;
				if (panel.gameObject == this.UcardSelectPanel)
				{
					tweenAlpha.eventReceiver = base.gameObject;
					tweenAlpha.callWhenFinished = "DisableGameObject";
				}
			}
		}

		private void DisappearUcardInfoWindow()
		{
			UcardInfoMiniWindowController mController = this.UcardInfoMiniWindow.GetComponent<UcardInfoMiniWindowController>();
			if (mController != null)
			{
				mController.DisableClickButton();
			}

			UIPanel[] panels = this.UcardInfoMiniWindow.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels)
			{
				GameObject go = panel.gameObject;
				TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.2f, 0.0f);
				tweenAlpha.from = 1.0f;
				if (panel.gameObject == this.UcardInfoMiniWindow)
				{
					tweenAlpha.eventReceiver = base.gameObject;
					tweenAlpha.callWhenFinished = "DisableGameObject";
				}
			}
		}

		/// <summary>
		/// Tween finish callback. The sender is the tween component, so its GameObject is the panel
		/// root that faded out.
		/// </summary>
		public void DisableGameObject(MonoBehaviour sender)
		{
			GameObject obj = sender.gameObject;
			obj.SetActive(false);
		}

		/// <summary>
		/// Fade-in callback. Taps on list items work again only once the panel is fully visible.
		/// </summary>
		public void EnableUcardListPanelCollider(MonoBehaviour sender)
		{
			GameObject obj = sender.gameObject;
			UcardListPanelController iController = obj.GetComponent<UcardListPanelController>();
			if (iController == null)
			{
				return;
			}

			iController.EnableItemCollider();
		}

		public void EnableUcardInfoMiniWindowCollider(MonoBehaviour sender)
		{
			GameObject obj = sender.gameObject;
			UcardInfoMiniWindowController iController = obj.GetComponent<UcardInfoMiniWindowController>();
			if (iController == null)
			{
				return;
			}

			iController.EnableClickButton();
		}

		/// <summary>
		/// The mirror of DisappearUcardInfoWindow: it fades from 0 to 1, and the root's finish
		/// callback re-enables the window's buttons.
		/// </summary>
		private void AppearUcardInfoWindow()
		{
			UIPanel[] panels = this.UcardInfoMiniWindow.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels)
			{
				GameObject go = panel.gameObject;
				TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.2f, 1.0f);
				tweenAlpha.from = 0.0f;
				if (panel.gameObject == this.UcardInfoMiniWindow)
				{
					tweenAlpha.eventReceiver = base.gameObject;
					tweenAlpha.callWhenFinished = "EnableUcardInfoMiniWindowCollider";
				}
			}
		}

		private void AppearUcardSelectWindow()
		{
			UIPanel[] panels = this.UcardSelectPanel.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels)
			{
				GameObject go = panel.gameObject;
				TweenAlpha tweenAlpha = TweenAlpha.Begin(go, 0.2f, 1.0f);
				tweenAlpha.from = 0.0f;
				if (panel.gameObject == this.UcardSelectPanel)
				{
					tweenAlpha.eventReceiver = base.gameObject;
					tweenAlpha.callWhenFinished = "EnableUcardListPanelCollider";
				}
			}
		}

		/// <summary>
		/// Works only for card-consuming formulas. It activates the panel, installs St.IsAvailable
		/// as the availability filter, subscribes the click handlers, lists the user's cards of the
		/// ingredient card sorted by CompareLevel, and then fades the panel in.
		/// </summary>
		public void SelectUcard (GameObject go)
		{
			if (!this.updateCompoundItem.SelectedFormula.DoesConsumeCard())
			{
				return;
			}

			this.UcardSelectPanel.SetActive(true);
			UcardListPanelController listPanel = this.UcardSelectPanel.GetComponent<UcardListPanelController>();
			if (listPanel == null)
			{
				return;
			}
			listPanel.SetCriterionFunctionOfAvailability(this.updateCompoundItem.St.IsAvailable);
			listPanel.EnablePager();
			listPanel.ClickEventHandler += this.OnClickCard;
			listPanel.LongTapEventHandler += this.OnLongTapCard;

			List<FormulaElement> ingredients = this.updateCompoundItem.SelectedFormula.GetIngredients();
			string cardId = string.Empty;
			// If several ingredients are cards, the id of the last one is used.
			foreach (FormulaElement ingredient in ingredients)
			{
				if (ingredient.GetElementType() == FormulaElement.ElementType.CARD)
				{
					cardId = ingredient.GetElementId();
				}
			}

			// With no card ingredient, the method returns after activating the panel and
			// subscribing the handlers, without filling the list or fading it in.
			if (string.IsNullOrEmpty(cardId))
			{
				return;
			}

			CardStructure cardStruct = CardStructure.Get(cardId);
			List<UserCardStructure> list = user.St.GetUcardsByCard(cardStruct);
			list.Sort(UcardListPanelController.CompareLevel);
			listPanel.SetUcardList(list);

			this.AppearUcardSelectWindow();
		}

		/// <summary>
		/// Bound to CardSelectButton. When CanProcessOnApp passes, the pressed button is hidden and
		/// card selection opens; nothing is processed here.
		/// </summary>
		public void _processCompound (GameObject go)
		{
			if (!this.updateCompoundItem.CanProcessOnApp())
			{
				PopupArea.Instance.Show(FormatText.NO_ELEMENTAL_ITEM);
				return;
			}

			go.SetActive(false);
			if (this.updateCompoundItem.SelectedFormula.DoesConsumeCard())
			{
				this.SelectUcard(go);
			}
		}

		/// <summary>
		/// Bound to EnterBtn. The effects coroutine is started by name, the compound is processed,
		/// and the view is redrawn so that counts and tiles show the new state.
		/// </summary>
		public void processCompound(GameObject go)
		{
			if (!this.updateCompoundItem.CanProcessOnApp())
			{
				PopupArea.Instance.Show(FormatText.NO_ELEMENTAL_ITEM);
				return;
			}

			StartCoroutine("playItemEffects");
			this.updateCompoundItem.ProcessOnApp();
			this.UpdateView();
		}

		/// <summary>
		/// Opens the "HelpDetail" web view and passes the single key parameter as written.
		/// </summary>
		private void showHelpWebView()
		{
			Dictionary<string, string> html;
			html = new Dictionary<string, string>{{"key", "29"}};

			Overlayer.Instance.ShowWebView("HelpDetail", html);
		}

		/// <summary>
		/// Opens the popup that matches the clicked tile's ingredient type. Other types open
		/// nothing.
		/// </summary>
		private void showPopup(GameObject go)
		{
			CompoundElementItemObject item = go.GetComponent<CompoundElementItemObject>();
			FormulaElement fe = item.GetIngredient();

			switch (fe.GetElementType())
			{
			case FormulaElement.ElementType.ITEM:
				this.ShowPopupItem(go);
				break;
			case FormulaElement.ElementType.CARD:
				this.ShowPopupCard(go);
				break;
			case FormulaElement.ElementType.EQUIP:
				this.ShowPopupEquipment(go);
				break;
			}
		}

		private void ShowPopupItem(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE010");
			CompoundElementItemObject item = go.GetComponent<CompoundElementItemObject>();
			ItemStructure istruct = item.GetStructure() as ItemStructure;

			this.PopupItemName.GetComponent<UILabel>().text = istruct.Name;
			this.PopupItemDesc.GetComponent<UILabel>().text = istruct.Desc;

			// Findable-area text is appended only when ShowLivingField is set and the field text
			// is not empty. In that case LibraryDesc is followed by a blank line, a heading with
			// the item name, the field text and a closing line.
			string field = istruct.GetFindableInfoText();

			string desc = istruct.LibraryDesc;
			if (istruct.ShowLivingField && (field != string.Empty))
			{
				string addition = string.Format("\n\n■{0}の代表的な発見可能地域\n", istruct.Name);
				desc = string.Format("{0}{1}{2}\nなど", istruct.LibraryDesc, addition, field);
			}
			this.PopupItemInfo.GetComponent<UILabel>().text = desc;

			this.PopupView.SetActive(true);
			this.go_PopupArea.SetActive(true);
			this.ShowImage(item.GetItemTexture());
			this.showOrverlay(true);

			// The popup starts at local x 330 and slides to 0 over 0.4 s. closePopup later moves
			// it back out.
			Vector3 vec = this.go_PopupArea.transform.localPosition;
			vec.x = 330f;
			this.go_PopupArea.transform.localPosition = vec;
			iTween.MoveTo(this.go_PopupArea, iTween.Hash("x", 0, "time", 0.4f, "islocal", true));
		}

		/// <summary>
		/// Unlike the product view, the popup shows the card's full Comment and an empty
		/// description line.
		/// </summary>
		private void ShowPopupCard(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE010");
			CompoundElementItemObject item = go.GetComponent<CompoundElementItemObject>();
			CardStructure cstruct = item.GetStructure() as CardStructure;

			this.PopupItemName.GetComponent<UILabel>().text = cstruct.Name;
			this.PopupItemDesc.GetComponent<UILabel>().text = string.Empty;
			this.PopupItemInfo.GetComponent<UILabel>().text = cstruct.Comment;

			this.PopupView.SetActive(true);
			this.go_PopupArea.SetActive(true);
			this.ShowImage(item.GetItemTexture());
			this.showOrverlay(true);

			Vector3 vec = this.go_PopupArea.transform.localPosition;
			vec.x = 330f;
			this.go_PopupArea.transform.localPosition = vec;
			iTween.MoveTo(this.go_PopupArea, iTween.Hash("x", 0, "time", 0.4f, "islocal", true));
		}

		private void ShowPopupEquipment(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE010");
			CompoundElementItemObject item = go.GetComponent<CompoundElementItemObject>();
			EquipmentStructure estruct = item.GetStructure() as EquipmentStructure;

			this.PopupItemName.GetComponent<UILabel>().text = estruct.Name;
			this.PopupItemDesc.GetComponent<UILabel>().text = string.Empty;
			this.PopupItemInfo.GetComponent<UILabel>().text = estruct.Desc;

			this.PopupView.SetActive(true);
			this.go_PopupArea.SetActive(true);
			this.ShowImage(item.GetItemTexture());
			this.showOrverlay(true);

			Vector3 vec = this.go_PopupArea.transform.localPosition;
			vec.x = 330f;
			this.go_PopupArea.transform.localPosition = vec;
			iTween.MoveTo(this.go_PopupArea, iTween.Hash("x", 0, "time", 0.4f, "islocal", true));
		}

		private void showImage(ItemStructure item, Texture2D texture)
		{
			SetUITexture(PopupItemImage, texture);
		}

		private void ShowImage(Texture2D texture)
		{
			SetUITexture(PopupItemImage, texture);
		}

		/// <summary>
		/// Closing happens in a chain: MoveToRight calls hidePop, which fades the overlay out, and
		/// the end of that fade calls endPopup to deactivate PopupView.
		/// </summary>
		private void closePopup()
		{
			MoveToRight(this.go_PopupArea, "hidePop", string.Empty);
		}

		private void hidePop()
		{
			this.showOrverlay(false);
		}

		/// <summary>
		/// The overlay fades over 0.12 s. Only the fade-out registers endPopup, so PopupView stays
		/// active after a fade-in.
		/// </summary>
		private void showOrverlay(bool onoff)
		{
			TweenAlpha component = TweenAlpha.Begin(goPopupOrverlay, 0.12f, onoff ? 1f : 0f);
			component.from = onoff ? 0f : 1f;
			if ( !onoff )
			{
				component.callWhenFinished = "endPopup";
				component.eventReceiver = base.gameObject;
			}
		}

		private void endPopup()
		{
			this.PopupView.SetActive(false);
		}

		/// <summary>
		/// Returns the text up to and including the first "。". For example, "AB。CD。" gives "AB。".
		/// If there is no "。", or it is the first character, the whole text is returned; null or
		/// empty gives an empty string.
		/// </summary>
		private static string GetFirstSentence(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			int pos = text.IndexOf("。");
			if (pos > 0)
			{
				return text.Substring(0, pos + 1);
			}
			else
			{
				return text;
			}
		}
	}
}
