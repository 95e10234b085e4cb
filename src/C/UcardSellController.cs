using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Models;
using Utility;

using C.Object;
using C.Ucard.Object;
using C.Header;

using UIScripts.CommonParts;

namespace C
{
	/// <summary>
	/// Sell screen for user cards. The cards picked for sale live in a SellUcard kept in shared
	/// storage. The sellable cards are shown 12 per page in reused cells, and a popup with three
	/// button groups takes the user through checks, an optional warning and the final sale.
	/// </summary>
	public class UcardSellController : UcardListBase {
		
		public GameObject goHeadlineBack;
		public GameObject goContents;
		public GameObject goBackButton;
		
		public GameObject UcardZone;
		public GameObject TotalCube;
		public GameObject TotalGold;
		public GameObject SelectedCount;
		public GameObject SellConfirmBtn;
		public GameObject ClearSelectBtn;
		
		public GameObject sellConfirmPopup;
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject Unit;
		
		public TableListViewController listViewController;
		public ListPager listPager;
		public FlickListManager flickListManager;
		
		public HeaderController baseHeaderController;
		
		/// <summary>
		/// Re-entry guard for SellSubmit: it is set before the sale request starts and cleared in
		/// the request callback, whether or not the sale succeeded.
		/// </summary>
		private bool isSubmit = false;
		/// <summary>
		/// Extra delay added to the popup fade and scale tweens in tweenPop; popupViewToggleObjects
		/// sets it back to 0 after every use.
		/// </summary>
		private float viewPopDelay = 0;
		
		/// <summary>
		/// Backed by shared storage rather than a field, so the selection outlives this scene.
		/// AfterInit reuses whatever is stored and only creates a new SellUcard when nothing is
		/// there.
		/// </summary>
		private SellUcard sellUcard
		{
			get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as SellUcard; }
			set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
		}
		
		
		/// <summary>
		/// sellUcard must exist before anything reads it, so it is created first. The pager is then
		/// sized from the filtered card count, restored to its saved page and given setPageItems as
		/// its page handler. The cells are built over several frames, and the popup buttons are
		/// wired last.
		/// </summary>
		public override void AfterInit () {
			
			User = G.Instance.User;
			
			if (sellUcard == null) {
				sellUcard = new SellUcard();
				sellUcard.Init();
			}
			
			setButtonEvents();
			updateSortSelectImage(SortKey);
			setupSortButtonObjects();
			
			
			// ListPager
			listViewController = UcardZone.GetComponent<TableListViewController>();
			// BreakCount 4 with 12 items per page lays a page out as 4 columns by 3 rows.
			listViewController.OffsetTop = 80;
			listViewController.ObjectHeight = 75;
			listViewController.ObjectWidth = 80;
			listViewController.BreakCount = 4;
			
			// Only the count is used here, so the sort direction passed does not matter.
			int dataCount = User.St.GetSortedUcards(getSellCards(), SortKey, false).Count;
			
			int numPerPage = 12;
			listPager = go_Pager.GetComponent<ListPager>();
			listPager.Init(dataCount,numPerPage);
			// Restores the page that setPageItems last saved under this scene's name.
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView();
			listPager.updateListViewHandler += setPageItems;
			
			flickListManager = gameObject.AddComponent<FlickListManager>();
			flickListManager.Init(listPager);
			flickListManager.SetFlickEventTrigger(go_BoxColider);
			
			// The first page is drawn only when InitListView has created all the cells.
			StartCoroutine(InitListView(numPerPage));
			
			SetButtonEvent(ClearSelectBtn,"OnClick",base.gameObject,"clearSelect",true);
			SetButtonEvent(SellConfirmBtn,"OnClick",base.gameObject,"SellConfirm",true);
			
			GameObject button;
			
			// Popup wiring: the BackButton group's BtnEnter and the SellPrepare group's
			// CancelButton close the popup through SellCancel. SellConfirm's OkButton goes to
			// SellPrepare, and SellPrepare's OkButton goes to SellSubmit.
			Transform t_popup = sellConfirmPopup.transform.FindChild("Popup/Buttons/BackButton/BtnEnter");
			button = t_popup.gameObject;
			SetButtonEvent(button,"OnClick",base.gameObject,"SellCancel",true);
			
			Transform t_sellConfirm = sellConfirmPopup.transform.FindChild("Popup/Buttons/SellConfirm/CancelButton");
			button = t_sellConfirm.gameObject;
			SetButtonEvent(button,"OnClick",base.gameObject,"SellCancel",false);
			Transform t_sellConfirm_ok = sellConfirmPopup.transform.FindChild("Popup/Buttons/SellConfirm/OkButton");
			button = t_sellConfirm_ok.gameObject;
			SetButtonEvent(button,"OnClick",base.gameObject,"SellPrepare",false);
			
			Transform t_sellPrepare = sellConfirmPopup.transform.FindChild("Popup/Buttons/SellPrepare/CancelButton");
			button = t_sellPrepare.gameObject;
			SetButtonEvent(button,"OnClick",base.gameObject,"SellCancel",true);
			Transform t_sellPrepare_ok = sellConfirmPopup.transform.FindChild("Popup/Buttons/SellPrepare/OkButton");
			button = t_sellPrepare_ok.gameObject;
			SetButtonEvent(button,"OnClick",base.gameObject,"SellSubmit",false);


			// Coming back from the detail scene keeps the earlier selection but drops cards that
			// are now locked; arriving from any other scene starts with an empty selection.
			if ( SceneChangeManager.Instance.GetBeforeSceneName() != "UcardShow" ) {
				clearSelect();
			} else {
				ClearProtectedCardFromSelection();
			}
			
		}
		
		/// <summary>
		/// Creates one hidden cell per page slot, one per frame, and gives each a tap handler
		/// (toggleUnitSelect) and a long-tap handler (OnLongTapObject). Only after the last cell
		/// exists does it ask the pager to draw the current page.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for (int i = 0; i < perPage; i++) {
				GameObject go = GetInstantiate(Unit);
				this.listViewController.AddListGameObject(go);
				UIButtonTouchMessage buttonTouchMessage = UIButtonTouchMessage.SetFlickEventTrigger(go, base.gameObject);
				buttonTouchMessage.SetClickEvent(base.gameObject,"toggleUnitSelect");
				UIButtonTouchMessage.SetLongTapButtonEvent(go, TapRunPressSecond, base.gameObject, "OnLongTapObject", null);
				go.SetActive(false);
				yield return null;
			}
			StartCoroutine(listPager.UpdatePage());
			yield break;
		}
		/// <summary>
		/// Opens the detail scene for the long-tapped card. The back-scene key tells that scene to
		/// return here. A cell that has no card assigned is ignored.
		/// </summary>
		public void OnLongTapObject (GameObject sender) {
			GeneralCardObject o = sender.GetComponent<GeneralCardObject>();
			UserCardStructure structure = o.UCardStructure;
			if (structure == null) {
				return;
			}
			G.Instance.Storage.Set("DetailViewStructure", structure);
			G.Instance.Storage.Set("UcardShowController_detail_back_scene_key", "UcardSell");
			StartCoroutine(ChangeScene("UcardShow", "default"));
		}
		
		/// <summary>
		/// A new sort order always restarts the list at page 1.
		/// </summary>
		public override void UpdateViewForSort() {
			StartCoroutine(listPager.UpdatePage(1));
		}
		
		/// <summary>
		/// Builds the sale candidates from all owned cards. It skips cards whose master card id is
		/// in the no-sell list, cards in a deck, locked cards and cards whose own id is a facility
		/// owner. The same filter sets the pager size and feeds every item lookup.
		/// </summary>
		private List<UserCardStructure> getSellCards() {

			List<string> NO_SELL_OR_NO_MATERIAL_CARD_IDS = ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
			List<string> facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();

			List<UserCardStructure> sellCards = new List<UserCardStructure>();
			foreach (UserCardStructure card in G.Instance.User.St.Ucards) {
				if (NO_SELL_OR_NO_MATERIAL_CARD_IDS.Contains(card.Card.Id)) continue;
				if (User.St.IsDeckUcard(card)) continue;
				if( card.LockFlag ) continue;
				if( facilityOwnerUcardIds.Contains(card.Id) ) continue;
				sellCards.Add(card);
			}
			
			return sellCards;
		}
		/// <summary>
		/// Filters and sorts the whole card list again on every call, so drawing one page does this
		/// once per cell. An index past the end returns null, and drawItem then hides the cell.
		/// </summary>
		public UserCardStructure getUcardByIndex(int index) {
			
			List<UserCardStructure> sellCards = User.St.GetSortedUcards(getSellCards(), SortKey, IsAsc);
			if (sellCards.Count > index) {
				return sellCards[index];
			}
			return null;
		}
		
		/// <summary>
		/// A nonzero update means an animated page change: the cells are hidden and flicked out,
		/// redrawn, and flicked back in, with update passed on to the tweens. A zero update just
		/// redraws. The page number is saved either way so it can be restored on return.
		/// </summary>
		public IEnumerator setPageItems(int update,int page,int perPage) {
			if( update != 0 ) {
				for (int i = 0; i < perPage; i++) {
					GameObject go = listViewController.GetGameObjectByIndex(i);
					GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
					StartCoroutine(uo.UpdateHide());
				}
				yield return StartCoroutine(flickListManager.FlickOutTween(UcardZone, update));
			}
			
			// The cell draws are started but not awaited, so the totals refresh and the flick-in
			// can begin before every cell has finished.
			for (int i = 0; i < perPage; i++) {
				StartCoroutine(drawItem(i, page, perPage));
			}
			
			updateSelectedUcardsInfo();
			if( update != 0 ) {
				yield return StartCoroutine(flickListManager.FlickInTween(UcardZone, update));
			}
			
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(),page);
			yield break;
		}
		
		IEnumerator drawItem (int idx, int page, int perPage)
		{
			
			GameObject go = this.listViewController.GetGameObjectByIndex(idx);
			// The slot maps to a global list position, for example page 2, 12 per page, slot 3
			// gives position 15.
			UserCardStructure ucard = getUcardByIndex(perPage * (page - 1) + idx);
			if (ucard == null) {
				go.SetActive(false);
			} else {
				// unit setting
				go.SetActive(true);
				
				GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
				uo.Init(ucard.Card);
				StartCoroutine(uo.UpdateHide());
				
				uo.UCardStructure = ucard;
				uo.SetPosition(idx,listViewController);
				uo.SortKey = ViewKey;
				uo.UpdateImage();
				uo.UpdateView();
				// Lets the cell show its selection state from the current sellUcard, which keeps
				// selection labels correct across page changes.
				uo.UpdateSellParam(sellUcard);
			}
			// The collider is turned on even for hidden, empty slots.
			go.GetComponent<BoxCollider>().enabled = true;
			
			yield return null;
		}
		
		private void initItemObj(GameObject go) {
		}
		
		/// <summary>
		/// Selected cards carry 1-based labels showing the order they were picked. Deselecting a
		/// card hides its label and renumbers the later ones: with labels 1, 2, 3, removing 2 turns
		/// 3 into 2. If AddSellUcard returns false, nothing changes.
		/// </summary>
		private void toggleUnitSelect(GameObject go) {
			
			SoundManager.Instance.PlaySE("SE010", true);
			
			GeneralCardObject o = go.GetComponent<GeneralCardObject>();
			UserCardStructure ur = o.UCardStructure;
			
			if (sellUcard.IsSellUcard(ur)) {
				
				sellUcard.RemoveSellUcard(ur);
				
				int g = o.getCountNumber();
				o.HideCountLabel();
				updateSellSelect(g);
				updateSelectedUcardsInfo();
				
			} else if (sellUcard.AddSellUcard(ur)) {
				int idx = sellUcard.GetSellUcardIndex(ur);
				o.UpdateCountLabel(idx + 1);
				updateSelectedUcardsInfo();
			}
		}
		
		/// <summary>
		/// Runs from the confirm popup's OK button. If the selection has a notice-rank card, it
		/// shows a warning whose OK button calls SellSubmit; otherwise it submits at once.
		/// </summary>
		public void SellPrepare() {
			
			SoundManager.Instance.PlaySE("SE010", true);
			if (User.St.hasNoticeRankCard(sellUcard.GetSellUcards(true))) {
				viewNoticeRankUcard();
				return;
			}
			SellSubmit();
		}
		
		/// <summary>
		/// Fades in the backdrop, then checks in this order: cards on expedition, facility-owner
		/// cards, an empty selection. The first match shows a message with only a back button; if
		/// none match, the sale confirmation is shown.
		/// </summary>
		public void SellConfirm () {
			GameObject bg = sellConfirmPopup.transform.FindChild("Bg").gameObject;
			viewPopUp(bg);
			
			sellConfirmPopup.SetActive(true);
			
			List<string> cardIdsOnExpedition = User.St.GetCardIdsOnExpedition();
			List<UserCardStructure> sellCards = sellUcard.GetSellUcards(true);
			if (sellCards.Exists(card => card != null && cardIdsOnExpedition.Contains(card.Id))) {
				viewUcardOnExpeditionPopup();
				return;
			}
			
			List<string> facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();
			if (sellCards.Exists(card => card != null && facilityOwnerUcardIds.Contains(card.Id))) {
				viewUcardFacilityOwnerPopup();
				return;
			}
			
			if (sellUcard.GetSellUcards(true).Count <= 0) {
				viewNotSellUcardPopup();
				return;
			}
			viewSellConfirmPopup();
		}
		
		/// <summary>
		/// Runs the app-side step first, then the sale request. The request coroutine runs on
		/// G.Instance rather than on this component, so its lifetime follows that object.
		/// </summary>
		public void SellSubmit() {
			if (isSubmit) return;
			isSubmit = true;
			SoundManager.Instance.PlaySE("SE010", true);
			int totalGold = sellUcard.GetTotalGold();
			sellUcard.ProcessOnApp();
			G.Instance.StartCoroutine(sellUcard.Process((bool result)=>{
				if (result) {
					
					HeaderController header = HeaderController.Instance;
					
					if( header ) {
						header.updateStatus();
					}
					
					string msg = string.Format(FormatText.UCARD_BUY_RESULT, sellUcard.St.Gold);
					
					this.sellConfirmPopup.SetActive(false);
					int cube = 0;
					// Adds up CubeRate for each sold card whose CubeSell is set, skipping null
					// keys. The cube lines are added to the message only when the total is
					// nonzero.
					foreach (string key in sellUcard.St.CardKeys) {
						if (key == null) {
							continue;
						}
						CardStructure card = CardStructure.Get(key);
						if (card.CubeSell != null ) {
							cube += card.CubeRate;
						}
					}
					if ( cube != 0 ) {
						string cubeName = ConstantsStructure.Get().CUBE_NAME;
						msg += "\n" + cubeName + "を" + cube.ToString() + "個手に入れました!";
						msg += ("\n" + "現在の" + cubeName + "所持数：" + User.St.SummonCube + "個");
					}
					
					PopupArea.Instance.Show( msg, null );
					
					updateSelectedUcardsInfo();
					
					// Starts a fresh selection, which the property setter also writes back to
					// shared storage.
					sellUcard.ClearSellUcards();
					sellUcard = null;
					sellUcard = new SellUcard();
					sellUcard.Init();
					
					// Sold cards no longer pass getSellCards, so the pager's total is recounted
					// before the page is redrawn.
					listPager.UpdateMaxNum( User.St.GetSortedUcards(getSellCards(),SortKey,false).Count );
					listPager.UpdateView();
					StartCoroutine( listPager.UpdatePage() );
					
				}
				isSubmit = false;
				return;
			}));
		}
		
		public void SellCancel() {
			SoundManager.Instance.PlaySE("SE010", true);
			this.sellConfirmPopup.SetActive(false);
		}
		
		/// <summary>
		/// Lowers by one the label of every selected, active cell whose number is above index. Only
		/// cells on the current page are relabelled.
		/// </summary>
		public void updateSellSelect (int index) {
			
			List<GeneralCardObject> list = new List<GeneralCardObject>();
			foreach (GameObject go in listViewController.GetGameObjects()) {
				if (!go.activeSelf) continue;
                
                GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
                
				if (uo.GetStructure() != null) {
					UserCardStructure ur = uo.UCardStructure;
					int g = uo.getCountNumber();
					if (sellUcard.IsSellUcard(ur) && uo.getCountNumber() > index) {
						list.Add(uo);
					}
				}
			}
			
			for (int i = 0; i < list.Count; i++) {
				int g = list[i].getCountNumber();
				list[i].UpdateCountLabel(g - 1);
			}
		}
		
		/// <summary>
		/// Hides the labels on every cell, visible or not, then empties the selection and refreshes
		/// the totals.
		/// </summary>
		public void clearSelect() {
			foreach (GameObject go in listViewController.GetGameObjects()) {
				GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
				
				uo.HideCountLabel();
			}
			
			sellUcard.ClearSellUcards();
			updateSelectedUcardsInfo();
		}
		
		/// <summary>
		/// Removes locked cards from the selection and renumbers the visible labels the same way
		/// toggleUnitSelect does when a card is deselected.
		/// </summary>
		private void ClearProtectedCardFromSelection () {
			foreach( UserCardStructure card in sellUcard.GetSellUcards(true) ) {
				if( card.LockFlag ) {
					sellUcard.RemoveSellUcard(card);
					foreach (GameObject go in listViewController.GetGameObjects()) {
						
						GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
						if (uo == null) continue;
						if (uo.CardRaw == null) continue;
						if (uo.UCardStructure == null) continue;
						
						if (uo.UCardStructure.Id == card.Id ) {
							int g = uo.getCountNumber();
							uo.HideCountLabel();
							updateSellSelect(g);
						}
					}
				}
			}
			updateSelectedUcardsInfo();
		}
		
		/// <summary>
		/// Refreshes the three summary labels: selected count, total gold and total cubes.
		/// </summary>
		private void updateSelectedUcardsInfo () {
			int selectedCount = sellUcard.GetSellUcards(true).Count;
			UILabel selectedCountLabel = SelectedCount.GetComponent<UILabel>();
			selectedCountLabel.text = selectedCount.ToString();
			
			int totalGold = sellUcard.GetTotalGold();
			UILabel totalGoldLabel = TotalGold.GetComponent<UILabel>();
			totalGoldLabel.text = totalGold.ToString();
			
			UILabel totalCubeLabel = TotalCube.GetComponent<UILabel>();
			totalCubeLabel.text = sellUcard.GetTotalSellCube().ToString();
		}
		
		
		// popup
		private void popupViewToggleObjects (string activeObjectName) {
			Transform t_buttons = sellConfirmPopup.transform.FindChild("Popup/Buttons");
			GameObject buttons = t_buttons.gameObject;
			
			Transform t_backButton = buttons.transform.FindChild("BackButton");
			GameObject backButton = t_backButton.gameObject;
			backButton.SetActive(false);
			Transform t_sellConfirm = buttons.transform.FindChild("SellConfirm");
			GameObject sellConfirm = t_sellConfirm.gameObject;
			sellConfirm.SetActive(false);
			Transform t_sellPrepare = buttons.transform.FindChild("SellPrepare");
			GameObject sellPrepare = t_sellPrepare.gameObject;
			sellPrepare.SetActive(false);
			
			Transform t_activeButton = buttons.transform.FindChild(activeObjectName);
			GameObject activeButton = t_activeButton.gameObject;
			activeButton.SetActive(true);
			
			Transform t_popup = sellConfirmPopup.transform.FindChild("Popup");
			GameObject popup = t_popup.gameObject;
			tweenPop(popup, viewPopDelay);
			viewPopDelay = 0;
		}
		
		private void viewSellResultPopup (int totalGold) {
			var text = string.Format(FormatText.UCARD_BUY_RESULT, totalGold);
			updateSellNoticePopup(text);
			popupViewToggleObjects("BackButton");
			
			SoundManager.Instance.PlaySE("SE027", true);
		}
		
		private void viewSellConfirmPopup () {
			// The format arguments are, in order, the selected count, the total cubes and the
			// total gold.
			var text = string.Format(FormatText.UCARD_BUY_CONFIRM, sellUcard.GetSellUcards(true).Count(), sellUcard.GetTotalSellCube(),sellUcard.GetTotalGold());
			updateSellNoticePopup(text);
			popupViewToggleObjects("SellConfirm");
		}
		
		private void viewNotSellUcardPopup() {
			var text = "売却する悪魔が選択されていません。";
			updateSellNoticePopup(text);
			popupViewToggleObjects("BackButton");
		}
		private void viewUcardOnExpeditionPopup() {
			var text = "売却対象に遠征中の悪魔が含まれています。";
			updateSellNoticePopup(text);
			popupViewToggleObjects("BackButton");
		}
		private void viewUcardFacilityOwnerPopup() {
			var text = "売却対象に\n施設担当中の悪魔が含まれています。";
			updateSellNoticePopup(text);
			popupViewToggleObjects("BackButton");
		}
		private void viewNoticeRankUcard() {
			var text = "[ff2424]ランクがレア以上[ffffff]の悪魔が\n対象に選ばれています。\n売却しますか？";
			updateSellNoticePopup(text);
			popupViewToggleObjects("SellPrepare");
		}
		/// <summary>
		/// Sets the message text, then resizes the popup to fit the number of lines in it.
		/// </summary>
		private void updateSellNoticePopup(string text) {
			GameObject descObject = sellConfirmPopup.transform.FindChild("Popup/Data/Desc").gameObject;
			UpdateText(descObject, text);
			
			GameObject go = sellConfirmPopup.transform.FindChild("Popup").gameObject;
			openPopUp(go, text);
		}
		
		private void setButtonEvents () {
			MoveFromLeft(goHeadlineBack, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
			MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
			
			SetButtonEvent(goBackButton,"OnClick",base.gameObject,"onClickBtnBack",true);
			
		}
		
		/// <summary>
		/// The contents slide-out passes changeSceneCall with "UcardIndex", so the scene change is
		/// tied to that tween.
		/// </summary>
		private void onClickBtnBack (GameObject button) {
			MoveToLeft(goHeadlineBack, string.Empty, string.Empty, -330, 0, 0f, 0.4f);
			MoveToRight(goContents, "changeSceneCall", "UcardIndex", 330, 0, 0f, 0.4f);
		}
		
		private void changeSceneCall (string sceneName) {
			StartCoroutine(ChangeScene(sceneName, string.Empty));
		}
		
		private void viewPopUp (GameObject bg) {
			TweenAlpha.Begin(bg,0.15f ,1.0f).from=0.0f;
		}
		
		/// <summary>
		/// The fade lasts 0.15 seconds plus the delay, while the scale grows from 0.85 to full size
		/// over 0.15 seconds after the delay.
		/// </summary>
		private void tweenPop (GameObject popup, float delay) {
			
			TweenAlpha.Begin(popup,0.15f+delay ,1.0f ).from=0.0f;
			
			iTween.ScaleFrom(popup,iTween.Hash(
				"delay",delay,
                "x",0.85f,
                "y",0.85f,
                "time",0.15f,
                "easetype",iTween.EaseType.easeInOutBack
            ));
		}
		
		/// <summary>
		/// Rows are the number of newlines plus 2, limited to 3 through 12. Text with no newline
		/// gives 2, which is raised to 3; text with two newlines gives 4.
		/// </summary>
		private void openPopUp (GameObject pop, string text) {
			int row = text.Length - text.Replace("\n", string.Empty).Length + 2;
			if (row < 3) {
				row = 3;
			} else if (row >12) {
				row = 12;
			}
			riSizePopUp(pop, row);
		}
		
		/// <summary>
		/// With rate = row / 12, the body's y scale becomes 200 * rate + 77.5, and diff = (200 -
		/// 200 * rate) / 2 moves both frames and the buttons inward. For 3 rows: rate 0.25, diff
		/// 75, body 127.5, top frame 42, bottom frame -42, buttons 32.5. For 12 rows: rate 1, diff
		/// 0, body 277.5, frames at ±117, buttons -42.5.
		/// </summary>
		private void riSizePopUp(GameObject pop, int row) {
			float defaultTop = 117f;
			float defaultBottom = -117f;
			float defaultButton = 0;
			
			GameObject body = pop.transform.FindChild("BodyParts/Body").gameObject;
			GameObject topFrame = pop.transform.FindChild("BodyParts/TopFrame").gameObject;
			GameObject bottomFrame = pop.transform.FindChild("BodyParts/BottomFrame").gameObject;
			GameObject button = pop.transform.FindChild("Buttons").gameObject;
			Vector3 vector;
			
			float rate = (((float)row / 12f));
			rate = rate > 1 ? 1 : rate;
			
			vector = body.transform.localScale;
			vector.y = 200.0f * rate;
			float diff = (200.0f - vector.y)/2f;
			vector.y += 77.5f;
			body.transform.localScale = vector;
			
			vector = topFrame.transform.localPosition;
			vector.y = defaultTop - diff;
			topFrame.transform.localPosition = vector;
			
			vector = bottomFrame.transform.localPosition;
			vector.y = defaultBottom + diff;
			bottomFrame.transform.localPosition = vector;
			
			vector = button.transform.localPosition;
			vector.y = defaultButton + diff - (0+42.5f);
			button.transform.localPosition = vector;
		}
		
	}
}
