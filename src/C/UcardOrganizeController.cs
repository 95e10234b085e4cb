/*
 * Runs the deck-organizing screen. One party object is built per non-raid battle deck and laid out
 * on a horizontally flicked strip. The user can switch decks, set a leader, eject a member,
 * auto-fill a deck from the sorted card list, and view a card's stats in a sliding window. The
 * selected deck and slot live in an UpdateDeck kept in global storage, and every edit is saved to
 * User.St and followed by updateRequestData. AfterInit must run its setup steps in a fixed order.
 * OnUpdate handles the loading overlay and any dragged card, and BeforeSceneChange processes the
 * pending UpdateDeck before leaving for a scene outside the group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using Object = UnityEngine.Object;
using UIScripts;

namespace C
{
	/// <summary>
	/// Selection state lives in the stored UpdateDeck. SelectedDeckIndex is zero-based (deck Id
	/// minus one), and SelectedDeckUcardPosition is -1 when no slot is selected. The deck field
	/// mirrors the deck those values point at.
	/// </summary>
	public class UcardOrganizeController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Number of deck pages. It is the modulus for carousel wrap-around, the number of pager
		/// icons read, and the upper bound a stored deck key may have; index 7 plus one wraps to 0.
		/// </summary>
		const int MAX_LIST_ITEMS = 8;
		
		/// <summary>
		/// Inspector-assigned scene objects; the methods below look up their children by fixed path
		/// names, so those children must exist under these objects.
		/// </summary>
		public GameObject goHeadlineBack;
		public GameObject goContents;
		public GameObject goBackButton;
		public GameObject UiPager;
		public GameObject UiGrid;
		public GameObject PanelRoot;
		public GameObject LeaderChangeBtn;
		public GameObject PartyNo;
		public GameObject FlickButtons;
		public GameObject BackButton;
		public GameObject LeaderChangeCancelButton;
		public GameObject FlickMenuGo;
		
		public UnityEngine.GameObject SelectFrame;
		public UnityEngine.GameObject UnitListSpace;
		public UnityEngine.GameObject OverLay;
		public UnityEngine.GameObject OverLay_bottom;
		public UnityEngine.GameObject AutoSelectPop;
		
		public UnityEngine.GameObject MainParts;
		public UnityEngine.GameObject BottomParts;
		public UnityEngine.GameObject LeaderSkillView;
		public UnityEngine.GameObject HitGuard;
		public UnityEngine.GameObject LiteStatusWin;
		public UnityEngine.GameObject HelpButton;
		public UnityEngine.GameObject RaidDeckBG;
		
		public UnityEngine.GameObject PartyPrefab;
		public UnityEngine.GameObject StatusPrefab;
		public UnityEngine.GameObject unitCardPrefab;
		public UnityEngine.GameObject fullScreenOverlay;

		public User User;

		/// <summary>
		/// Non-raid decks in the order the party objects are created, so allDecks[i] and UiGrid
		/// child i describe the same deck.
		/// </summary>
		List<UserBattleDeckStructure> allDecks;
		/// <summary>
		/// Deck shown and edited now; many methods turn int.Parse(deck.Id) - 1 into a grid child
		/// index, so Id must be a numeric string.
		/// </summary>
		UserBattleDeckStructure deck;

		/// <summary>
		/// Taken from UiGrid in AfterInit and passed to every PartyObject.SetPosition.
		/// </summary>
		public C.Object.TableListViewController listViewController;
		private UcardOrganizehaveListController UnitSpaceController;
		
		/// <summary>
		/// Flipped only in toggleLeaderChangeObjects; while true, a slot tap sets the leader
		/// instead of selecting, and the status window sits at y -150 instead of 20.
		/// </summary>
		private bool IsLeaderChangeMode;
		
		private UnityEngine.Vector3 touchPosition;
		private UnityEngine.Vector3 touchRemovePosition;
		/// <summary>
		/// Nothing in this class assigns it, so it stays false. False uses press/release timing
		/// through TouchStart and TouchRemove; true uses OnClick, long taps and a floating card
		/// copy.
		/// </summary>
		private bool UseDragFunc = false;
		/// <summary>
		/// Floating copy made by createMoveItem; OnUpdate moves it only while it exists and
		/// destroys it on release.
		/// </summary>
		private UnityEngine.GameObject dragCard;
		private UnityEngine.Vector3 liteWindowOrgPos;
		private bool dragAndDropFlag;
		private bool tapState = false;
		private bool topPosFlg = false;
		/// <summary>
		/// Gate for overlapping actions: cleared when a slide starts or a member is pressed, set
		/// again by changeOK after a slide tween or when a drag is released.
		/// </summary>
		private bool clickDeck_ok = true;
		private GameObject TapCardObject;
		private float startTime;
		private float checkTime;
		private static Dictionary<string, int> bge;
		
		/// <summary>
		/// Decks returned by GetDeckPtOverFromAllDecks; AfterInit auto-organizes each one.
		/// </summary>
		private List<UserBattleDeckStructure> deckPtOverDeck = new List<UserBattleDeckStructure>();
		/// <summary>
		/// Stays true until the loading overlay has been shown and then hidden once; after that
		/// OnUpdate stops calling IsLoading.
		/// </summary>
		private bool CheckLoading = true;
		
		/// <summary>
		/// Marks the press time that TouchRemove later checks with countEnd.
		/// </summary>
		void countStart()
		{
			this.startTime = checkTime = UnityEngine.Time.realtimeSinceStartup;
		}
		
		void countCheck()
		{
			this.checkTime = UnityEngine.Time.realtimeSinceStartup;
		}
		
		/// <summary>
		/// True when no more than checkTime seconds have passed since countStart; the parameter
		/// shadows the field. With startTime 10.0, countEnd(0.2f) is true at 10.15 and false at
		/// 10.3.
		/// </summary>
		bool countEnd(float checkTime)
		{
			if (checkTime >= UnityEngine.Time.realtimeSinceStartup - this.startTime) {
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// Stored in global storage under a fixed key instead of a field, so it outlives this
		/// component; AfterInit reuses an existing instance and BeforeSceneChange drops it after
		/// processing.
		/// </summary>
		private Models.UpdateDeck updateDeck
		{
			get
			{
				return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as Models.UpdateDeck;
			}
			
			set
			{
				Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
			}
		}
		
		/// <summary>
		/// Going to another scene in the group leaves the pending UpdateDeck untouched. Otherwise
		/// OnBeforeSceneChange is raised, and it ends false on every branch: inside the Process
		/// callback, or straight away when there is nothing to process.
		/// </summary>
		public IEnumerator BeforeSceneChange(string stepSceneName)
		{
			List<string> groupScenes = new List<string>() {
				"UcardOrganize"
			};
			
			if (groupScenes.Contains(stepSceneName)) {
				yield break;
			}

			SceneChangeManager.Instance.OnBeforeSceneChange = true;

			if (updateDeck != null) {
				
				if (updateDeck.ShouldProcess()) {
					// Waits for Process to complete; its callback resets the UpdateDeck and
					// removes it from storage, so the next visit builds a new one.
					yield return StartCoroutine(
						updateDeck.Process(
						(result) => {
							updateDeck.Init();
							updateDeck = null;
							SceneChangeManager.Instance.OnBeforeSceneChange = false;
						}));
				} else {
					SceneChangeManager.Instance.OnBeforeSceneChange = false;
				}
			} else {
				SceneChangeManager.Instance.OnBeforeSceneChange = false;
			}

			yield return null;
		}
		
		public Models.UpdateDeck getUpdateDeck
		{
			get
			{
				return updateDeck;
			}
		}

		
		/// <summary>
		/// Exposes the deck currently shown to callers outside this class.
		/// </summary>
		public Models.UserBattleDeckStructure getUserDeck
		{
			get
			{
				return deck;
			}
		}
		
		/// <summary>
		/// True while any party object in the grid or the owned-card list still reports loading;
		/// OnUpdate uses it to drive the full-screen overlay.
		/// </summary>
		public bool IsLoading()
		{
			var pos = UiGrid.transform.GetComponentsInChildren<C.Ucard.Object.PartyObject>();

			foreach(var poss in pos)
			{
				if (poss.IsLoading()) {
					return true;
				}
			}
			
			if (UnitSpaceController.ItemIsLoading())
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Saves the current deck key to PlayerPrefs so it outlives this scene.
		/// </summary>
		void OnDestroy ()
		{
			if (!string.IsNullOrEmpty(User.St.CurrentDeckKey)) {
				UnityEngine.PlayerPrefs.SetString("UcardDeckCurrentKey", User.St.CurrentDeckKey);
			}
		}

		/// <summary>
		/// Order matters. The key is clamped before decks are read. Party objects are built before
		/// the auto-fix loop, because AutoSelectRun looks up the deck's grid child. The owned-card
		/// list controller is fetched last.
		/// </summary>
		public override void AfterInit()
		{
			
			User = Singleton<G>.Instance.User;
			
			Singleton<G>.Instance.Storage.Set("IsSceneOfRaid", false);
			
			listViewController = UiGrid.GetComponent<C.Object.TableListViewController>();
			// A stored key above 8, or an empty key, falls back to "1"; "9" becomes "1", while "0"
			// passes through.
			if (!string.IsNullOrEmpty(User.St.CurrentDeckKey)) {
				if (int.Parse(User.St.CurrentDeckKey) > MAX_LIST_ITEMS)
				{
					User.St.CurrentDeckKey = "1";
				}
			} else if (string.IsNullOrEmpty(User.St.CurrentDeckKey)) {
					User.St.CurrentDeckKey = "1";
			}
			
			// First visit builds a new UpdateDeck from the current deck. A return visit picks the
			// deck out of allDecks by the stored key; key "0" gives index -1, which falls back to
			// the current deck.
			if (updateDeck == null)
			{
				allDecks = User.St.GetAllDecksWithRaidFlg(false);
				deck = User.St.GetCurrentDeck(false);
				updateDeck = new Models.UpdateDeck();
				updateDeck.Init();
				// Deck Id "3" gives index 2.
				updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
				if (updateDeck.SelectedDeckIndex > MAX_LIST_ITEMS)
				{
					updateDeck.SelectedDeckIndex = 0;
				}
			} else {
				updateDeck.SelectedDeckIndex = int.Parse(User.St.CurrentDeckKey) - 1;
				allDecks = User.St.GetAllDecksWithRaidFlg(false);
				if (updateDeck.SelectedDeckIndex > - 1)
				{
					deck = allDecks[updateDeck.SelectedDeckIndex];
				}
				else
				{
					deck = User.St.GetCurrentDeck(false);
				}
			}

			// check deck pt overflow
			checkDeckPtOver();

			// Recomputed because checkDeckPtOver may have replaced deck with the first overflowing
			// one.
			updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
			updateDeck.SelectedDeckUcardPosition = -1;
			
			setPartyDecks();
			
			var autoMassage = string.Empty;
			
			// pt over deck exist.
			if (deckPtOverDeck.Count > 0) {
				
				// autoOrganize deck pt over deck.
				for (var i = 0; i < deckPtOverDeck.Count; i++) {
					deck = deckPtOverDeck[i];
					
					User.St.UpdateCurrentDeckKey(deck.Id);
					
					if (autoMassage.Length > 0) {
						autoMassage += "\n";
					}
					
					autoMassage += autoSelect();
				}

				PopupArea.Instance.Show(autoMassage);
				
				// pt over deck 1st change.
				deck = deckPtOverDeck.First();
				// Points selection at the first overflowing deck again, since the loop left deck
				// at the last one, and clears the slot selection.
				changeDeckIndex();
				
				User.St.UpdateCurrentDeckKey(deck.Id);
			}
			
			makeLiteWindow();
			
			setButtonEvents();
			
			UpdateView();
			// The controller is only fetched here, so any handler that uses UnitSpaceController
			// depends on AfterInit having finished.
			UnitSpaceController = UnitListSpace.GetComponent<UcardOrganizehaveListController>();
			UnitSpaceController.initStart();
			UnitListSpace.SetActive(true);
		}
		
		/// <summary>
		/// Replaces the overflow list; when it is empty, deck is left alone, otherwise the first
		/// overflowing deck becomes current and its key is recorded.
		/// </summary>
		void checkDeckPtOver ()
		{
			
			deckPtOverDeck = Singleton<G>.Instance.User.St.GetDeckPtOverFromAllDecks();
			
			if (deckPtOverDeck.Count == 0) {
				return;
			}
			
			deck = deckPtOverDeck.First();
			
			User.St.UpdateCurrentDeckKey(deck.Id);
		}
		
		/// <summary>
		/// Calls AutoSelectRun with no button, which uses the all-type button and skips the result
		/// popup, then returns a one-line message containing the deck Id.
		/// </summary>
		string autoSelect ()
		{
			AutoSelectRun(null);
			
			var autoMassage = "パーティ";
			
			autoMassage += deck.Id;
			
			autoMassage += "を再編成しました";
			
			return autoMassage;
		}
		
		void setButtonEvents()
		{
			// Handlers are passed as method-name strings, so renaming them means updating these
			// strings.
			SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn");
			SetButtonEvent(LeaderChangeBtn, "OnClick", this.gameObject, "onClickLeaderChangeBtn");
		}
		
		void onClickgoBackBtn (GameObject go)
		{
			goChangeScene();
		}
		
		/// <summary>
		/// Goes to UcardIndex unless the UpdateDeck carries a RedirectScene.
		/// </summary>
		void goChangeScene()
		{
			if (string.IsNullOrEmpty(updateDeck.RedirectScene)) {
					StartCoroutine(ChangeScene("UcardIndex"));
			} else {
					StartCoroutine(ChangeScene(updateDeck.RedirectScene));
			}
		}
		
		/// <summary>
		/// Decks on expedition refuse leader changes. Otherwise the label children swap (text1 and
		/// text2 against text3) and the leader skill panel opens or closes. The mode is then
		/// flipped, so the branch reads the mode from before the flip.
		/// </summary>
		void onClickLeaderChangeBtn (GameObject go)
		{
			// 派遣中の場合
			if(User.St.HasDeckGoneToExpedition(this.getUserDeck.Id)){
				
				// 派遣中のためメッセージを表示しリーダーは変更しない
				PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
				return;
			}
			
			
			if (!IsLeaderChangeMode) {
				//Leader text
				LeaderChangeBtn.transform.FindChild("text1").gameObject.SetActive(false);
				LeaderChangeBtn.transform.FindChild("text2").gameObject.SetActive(false);
				LeaderChangeBtn.transform.FindChild("text3").gameObject.SetActive(true);
				SetLeaderSkill();
			} else {
				//organize text
				LeaderChangeBtn.transform.FindChild("text1").gameObject.SetActive(true);
				LeaderChangeBtn.transform.FindChild("text2").gameObject.SetActive(true);
				LeaderChangeBtn.transform.FindChild("text3").gameObject.SetActive(false);
				LeaderSkillView.SetActive(false);
			}
			
			toggleLeaderChangeObjects();
		}
		
		/// <summary>
		/// Fills the panel from the leader card's LeaderSkill, or an empty title and a fixed notice
		/// when the card has none; with no leader card the texts keep old values, but the panel
		/// still opens.
		/// </summary>
		void SetLeaderSkill()
		{
			var LeaderTitle = LeaderSkillView.transform.FindChild("text/name").gameObject;
			var LeaderExpl = LeaderSkillView.transform.FindChild("text/comment").gameObject;
			var cardLeader = deck.LeaderUcard;
			
			if(cardLeader != null)
			{
				
				var leaderSkill = cardLeader.Card.LeaderSkill;
				
				if(leaderSkill != null)
				{
					UpdateText(LeaderTitle, leaderSkill.Name);
					UpdateText(LeaderExpl, leaderSkill.Desc);
				}
				else
				{
					UpdateText(LeaderTitle, String.Empty);
					UpdateText(LeaderExpl, "マギアブレイクを所持していません。");
				}
			}
			
			LeaderSkillView.SetActive(true);
		}

		/// <summary>
		/// Instantiates one PartyObject per deck under UiGrid, positions it on the strip relative
		/// to the selected deck, wires its member slots, then marks the pager.
		/// </summary>
		public void setPartyDecks()
		{
			var cnt = 0;
			int dispIndex = updateDeck.SelectedDeckIndex;

			foreach (UserBattleDeckStructure deck in allDecks)
			{
				GameObject Parent = GetInstantiate(PartyPrefab);
				C.Ucard.Object.PartyObject po = Parent.GetComponent<C.Ucard.Object.PartyObject>();
				po.Init(deck);
				po.SetPosition(cnt, listViewController);
				po.UpdateView();
				Parent.transform.parent = UiGrid.transform;
				float posX = 0f;
				
				// The deck's offset ahead of the selected one sets x: one ahead is 320, six ahead
				// is 1920, seven ahead (the one just before) is -320, and the selected deck stays
				// at 0. With dispIndex 6, deck 7 is at 320, deck 0 at 640 and deck 5 at -320.
				if ((dispIndex + 1) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 320f;
				}
				else if ((dispIndex + 2) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 640f;
				}
				else if ((dispIndex + 3) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 960f;
				}
				else if ((dispIndex + 4) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 1280f;
				}
				else if ((dispIndex + 5) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 1600f;
				}
				else if ((dispIndex + 6) %  MAX_LIST_ITEMS == cnt)
				{
					posX = 1920f;
				}
				else if ((dispIndex + 7) %  MAX_LIST_ITEMS == cnt)
				{
					posX = -320f;
				}
				
				Parent.transform.localPosition = new Vector3(posX, 0f, 0f);
				Parent.transform.localScale = new Vector3(1f, 1f, 1f);
				
				// UseDragFunc picks OnClick plus a long-tap handler, or a single OnPress handler;
				// each slot also gets the press and release messages from addBtnMsgTouch.
				foreach (UnityEngine.GameObject go in po.Units)
				{
					if (UseDragFunc) {
						SetButtonEvent(go, "OnClick", this.gameObject, "OnClickDeckUnit");
						SetLongTapButtonEvent(go, TapRunPressSecond, this.gameObject, "partyMemberLongTapEvent");
					} else {
						SetButtonEvent(go, "OnPress", this.gameObject, "partyMemberLongTapEvent");
					}
					addBtnMsgTouch(go);
					
					// Empties the button's own sound effect name; OnClickDeckUnit plays the
					// selection sound itself.
					var iRespon = go.GetComponent<UIButtonInteraction>();
					if (iRespon != null) {
						iRespon.SE = string.Empty;
					}
				}
				
				cnt++;
			}
			
			#region pager
			// Expects UiPager to have at least eight children; only the icon at the selected index
			// gets the point sprite.
			for(int i = 0; i < MAX_LIST_ITEMS; i++)
			{
				Transform childTransform = UiPager.transform.GetChild(i);
				UISprite sprite = childTransform.GetComponent<UISprite>();
				if(i == updateDeck.SelectedDeckIndex)
				{
					sprite.spriteName = "IconPager_Point";
				}
				else
				{
					sprite.spriteName = "IconPager_Frame";
				}
			}
			
			#endregion
		}

		/// <summary>
		/// Brings the selected deck's party object in line with the model. A changeIndex below 0
		/// redraws all five slots, otherwise only that slot; an empty slot calls switchUnit without
		/// a card. It also saves the key and refreshes the header.
		/// </summary>
		public IEnumerator reviewDeck(int changeIndex)
		{
			// Reads the deck from the stored index, so SelectedDeckIndex must already point at the
			// wanted deck.
			deck = allDecks[updateDeck.SelectedDeckIndex];
			User.St.CurrentDeckKey = (updateDeck.SelectedDeckIndex + 1).ToString();
			UnityEngine.PlayerPrefs.SetString("UcardDeckCurrentKey", User.St.CurrentDeckKey);
			
			int selectedIndex = int.Parse(deck.Id) - 1;
			
			GameObject Parent = UiGrid.transform.GetChild(selectedIndex).gameObject;
			var po = Parent.GetComponent<C.Ucard.Object.PartyObject>();
			
			if (changeIndex < 0){
				for (var i = 0; i < 5; i++)
				{
					if (deck.IsPositioned(i))
					{
						Models.UserCardStructure card = deck.GetUcardByPosKey(i);
						po.switchUnit(i, card);
					}
					else
					{
						po.switchUnit(i);
					}
				}
			} else {
				if (deck.IsPositioned(changeIndex)) {
					Models.UserCardStructure card = deck.GetUcardByPosKey(changeIndex);
					po.switchUnit(changeIndex, card);
				} else {
					po.switchUnit(changeIndex);
				}
			}
			
			User.St.UpdateCurrentDeckKey(deck.Id);
			updateDeck.updateRequestData();
			UpdateView();
			yield return null;
		}
		
		/// <summary>
		/// Header shows the raid label and background for a raid deck, or the deck number. The cost
		/// turns red and shakes once total battle points reach DeckPt, so 40/40 is already red;
		/// otherwise it is pale yellow.
		/// </summary>
		public void UpdateView()
		{
			var text = PartyNo.transform.FindChild("PartyImage/text").gameObject;
			// レイド専用のデッキ名に変更
			if (this.deck.IsRaidDeck()) 
			{
				text.GetComponent<UILabel>().text = "レイド専用パーティ";
				RaidDeckBG.SetActive(true);
			} else {
				text.GetComponent<UILabel>().text = "パーティ" + deck.Id;
				RaidDeckBG.SetActive(false);
			}

			var costLabel = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
			var Colo = new UnityEngine.Color(0.94f, 0.9f, 0.55f, 1f);
			if(deck.TotalBattlePt() >= deck.DeckPt)
			{
				Colo = new UnityEngine.Color(1f , 0.14f, 0.14f, 1f);
				Cost_purupuru();
			}
			costLabel.GetComponent<UILabel>().text = "コスト：" + deck.TotalBattlePt().ToString() + "/" + deck.DeckPt.ToString();
			costLabel.GetComponent<UILabel>().color = Colo;
		}
		
		/// <summary>
		/// Plays a sound and shakes the cost label for 0.75 s; purupuruEnd then snaps it back to a
		/// fixed local position, so repeated shakes do not leave it shifted.
		/// </summary>
		public void Cost_purupuru()
		{
			SoundManager.Instance.PlaySE("SE014");
			var go = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
			iTween.ShakePosition(go, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.75f, "oncomplete", "purupuruEnd", "oncompletetarget", this.gameObject));
		}
		public void purupuruEnd()
		{
			var go = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
			go.transform.localPosition = new UnityEngine.Vector3(84 , -4 , 10);
		}
		
		/// <summary>
		/// Clears the slot selection, then waits for the owned-card list to refresh before hiding
		/// the bottom overlay; the wait is skipped while the list controller is unset.
		/// </summary>
		public IEnumerator UidateListParam()
		{
			updateSelectUnit(null, 0);
			
			if(UnitSpaceController)
			{
				yield return StartCoroutine(UnitSpaceController.reviewCard());
				OverLay_bottom.SetActive(false);
			}
			
			yield return null;
		}
		
		/// <summary>
		/// First part: while CheckLoading, the overlay tracks IsLoading and is hidden once, which
		/// ends the polling. The rest runs only while a drag copy exists and drag-and-drop is on.
		/// </summary>
		public override void OnUpdate()
		{
			if (CheckLoading) {
				if (IsLoading()) {
					fullScreenOverlay.SetActive(true);
				} else {
					if (fullScreenOverlay.activeSelf) {
						fullScreenOverlay.SetActive(false);
						CheckLoading = false;
					}
				}
			}
			
			if (dragCard != null)
			{
				tapState = true;
			}
			else
			{
				return;
			}
			
			if (!dragAndDropFlag)
			{
				return;
			}
			
			// On release, a 2D raycast under the pointer tests for the bottom drop box, and a hit
			// ejects the selected member; whatever the target, the window hides, the copy is
			// destroyed and taps are allowed again.
			if (Input.GetMouseButtonUp(0))
			{
				if (!dragAndDropFlag)
				{
					return;
				}
				
				UnityEngine.Ray touchRay = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
				UnityEngine.RaycastHit2D hit = Physics2D.GetRayIntersection(touchRay, Mathf.Infinity);
				UnityEngine.GameObject BottomTarget = this.gameObject.transform.parent.FindChild("Contents/DragAndDrop/BottomDropCollisionBox").gameObject;
				if(hit.collider != null && hit.collider.transform == BottomTarget.transform)
				{
					selectedCardEject();
				}
				
				HideLiteWindow();
				tapState = false;
				Destroy(dragCard);
				dragAndDropFlag = false;
				clickDeck_ok = true;
			}

			// Keeps the copy under the pointer at its own z, using the negated camera z as the
			// screen-to-world depth.
			if (tapState)
			{
				if (dragCard != null){
					UnityEngine.Vector3 orgPos = UnityEngine.Camera.main.ScreenToWorldPoint(new UnityEngine.Vector3(Input.mousePosition.x, Input.mousePosition.y, -UnityEngine.Camera.main.transform.position.z));
					dragCard.transform.position = new UnityEngine.Vector3(orgPos.x, orgPos.y, dragCard.transform.position.z);
				} else {
					tapState = false;
				}
			}
		}
		
		/// <summary>
		/// Only a selected slot that is not the leader can be ejected; no selection (-1) or the
		/// leader slot leaves the deck unchanged. After removal, the deck is saved, the request
		/// refreshed and that slot redrawn.
		/// </summary>
		void selectedCardEject()
		{
			var posKey = -1;
			
			if(updateDeck.SelectedDeckUcardPosition != -1
				&& !this.getUserDeck.IsLeaderPosKey(this.getUpdateDeck.SelectedDeckUcardPosition))
			{
				posKey = this.getUpdateDeck.SelectedDeckUcardPosition;
			}
			
			if (posKey != -1)
			{
				this.getUserDeck.UnsetUcard(posKey);
				User.St.UpdateDeck(this.getUserDeck);
				this.getUpdateDeck.updateRequestData();
				this.reloadFunc(posKey);
			}
		}

		/// <summary>
		/// Builds a display copy of the card under DragAndDrop at the pointer, at z -3, with its
		/// button and long-tap messages disabled so the copy itself fires no taps.
		/// </summary>
		void createMoveItem(UnityEngine.GameObject go, Models.UserCardStructure ucard)
		{
			
			GameObject Parent = GetInstantiate(unitCardPrefab);
			var gccStruct = Parent.GetComponent<C.Ucard.Object.GeneralCardObject>();
			gccStruct.Init(ucard.Card);
			StartCoroutine(gccStruct.UpdateHide());

			gccStruct.UCardStructure = ucard;
			gccStruct.UpdateImage();
			gccStruct.UpdateView();
			
			Parent.name = "moveItem";

			Parent.transform.parent = this.gameObject.transform.parent.Find("Contents/DragAndDrop");
			Parent.transform.localScale = new Vector3(1f, 1f, 1f);

			Vector3 orgPos = UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -UnityEngine.Camera.main.transform.position.z));
			Parent.transform.position = new Vector3(orgPos.x, orgPos.y, -3f);

			UIButtonMessage[] btnM = Parent.GetComponents<UIButtonMessage>();
			foreach(var btnMs in btnM)
			{
				btnMs.enabled = false;
			}
			
			UILongTapButtonMessage[] tapM = Parent.GetComponents<UILongTapButtonMessage>();
			foreach(var tapMs in tapM)
			{
				tapMs.enabled = false;
			}
			
			dragCard = Parent;
		}
		
		void initItemObj(UnityEngine.GameObject go)
		{
			
		}
		
		/// <summary>
		/// In tap mode this is the press handler: it records the press time and the pressed slot
		/// for TouchRemove. Empty slots, whose dot sprite is inactive, stop here. Otherwise the
		/// slot is selected and the status window opens, and in drag mode a floating copy starts
		/// the drag.
		/// </summary>
		void partyMemberLongTapEvent(GameObject go)
		{
			// at tap time
			if (!UseDragFunc) {
				
				if (IsLeaderChangeMode) {
					topPosFlg = true;
				} else {
					topPosFlg = false;
				}
				
				countStart();
				TapCardObject = go;
			}
			
			if (!go.transform.FindChild("Unit/dot/Sprite").gameObject.activeSelf)
			{
				return;
			}
			
			// The slot index comes from the object name: "Unit3" gives 2.
			var posKey = Int32.Parse(go.name.Replace("Unit", string.Empty)) - 1;
			updateDeck.SelectedDeckUcardPosition = posKey;
			clickDeck_ok = false;
			
			var clickCardFix = updateDeck.GetSelectedUcard();
			
			ShowLiteWindow(clickCardFix);
						
			if (UseDragFunc) {
				createMoveItem(go, clickCardFix);
				topPosFlg = true;
				dragAndDropFlag = true;
			}
		}
		
		/// <summary>
		/// In drag mode taps are ignored while clickDeck_ok is false; leader mode sets the leader
		/// at the slot, otherwise the selection toggles.
		/// </summary>
		public void OnClickDeckUnit(GameObject go)
		{
			
			if (UseDragFunc && !clickDeck_ok)
			{
				return;
			}
			
			var posKey = Int32.Parse(go.name.Replace("Unit", string.Empty)) - 1;
			if (IsLeaderChangeMode)
			{
				DoLeaderChange(posKey);
			}
			else
			{
				updateSelectUnit(go, posKey);
				SoundManager.Instance.PlaySE("SE010");
			}
		}
		
		/// <summary>
		/// Null clears the selection. Tapping the slot that already holds the frame deselects it;
		/// another slot takes the frame at z -10 and records its index. Both cases refresh the
		/// eject button and the owned list.
		/// </summary>
		void updateSelectUnit(GameObject go, int index)
		{
			
			if (go == null)
			{
				resetSelectUnit();
				return;
			}
			
			if (SelectFrame.transform.parent != go.transform)
			{
				
				SelectFrame.SetActive(true);
				SelectFrame.transform.parent = go.transform;
				
				SelectFrame.transform.localPosition = new Vector3(0f, 0f, -10f);
				SelectFrame.transform.localScale = new Vector3(1, 1, 1);
				
				var posKey = Int32.Parse(go.name.Replace("Unit", string.Empty)) - 1;
				updateDeck.SelectedDeckUcardPosition = posKey;
			}
			else
			{
				resetSelectUnit();
			}
			
			UnitSpaceController.IsShowEjectButton();
			StartCoroutine(UnitSpaceController.reviewCard());
		}
		
		/// <summary>
		/// Moves the frame back under MainParts and sets the -1 no-selection marker.
		/// </summary>
		void resetSelectUnit()
		{
			SelectFrame.SetActive(false);
			SelectFrame.transform.parent = MainParts.transform;
			updateDeck.SelectedDeckUcardPosition = -1;
		}
		
		/// <summary>
		/// While the flick menu reports free drag and the arrows are shown, disables both arrows
		/// for 1.1 s and then restores them.
		/// </summary>
		void btnOnSlideParty()
		{
			if (IsSlide() && FlickButtons.activeSelf)
			{
				StartCoroutine(FlickButtonOnOffSwitch());
			}
		}
		
		bool IsSlide()
		{
			var list = FlickMenuGo.GetComponent<FlickMenu>().IsDragFree();
			return list;
		}
		
		IEnumerator FlickButtonOnOffSwitch()
		{
			FlickButtonOnOff(false);
			yield return new WaitForSeconds(1.1f);
			FlickButtonOnOff(true);
		}
		
		/// <summary>
		/// Off disables both colliders and dims the arrow images to half alpha; on restores full
		/// alpha.
		/// </summary>
		void FlickButtonOnOff(bool onoff)
		{
			var btnLeft = FlickButtons.transform.FindChild("BtnLeft").gameObject;
			var btnRight = FlickButtons.transform.FindChild("BtnRight").gameObject;
			
			btnLeft.GetComponent<BoxCollider>().enabled = onoff;
			btnRight.GetComponent<BoxCollider>().enabled = onoff;
			
			if(onoff)
			{
				btnLeft.transform.Find("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
				btnRight.transform.Find("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
			}
			else
			{
				btnLeft.transform.Find("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0.5f);
				btnRight.transform.Find("img").GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 0.5f);
			}
		}
		
		void changeDeckIndex()
		{
			updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
			updateDeck.SelectedDeckUcardPosition = -1;
		}
		
		public UnityEngine.GameObject GetDeckCardObject(GameObject DeckObject, int index)
		{
			return DeckObject.transform.GetChild(index).gameObject;
		}

		/// <summary>
		/// Empty slots are ignored. Otherwise the leader mark shows only on the chosen slot, and
		/// the leader position is saved and the skill panel refreshed. Each child index i must have
		/// a matching Unit(i+1) child with a LeaderMark.
		/// </summary>
		public void DoLeaderChange(int index)
		{
			var deckIndex = Int32.Parse(deck.Id) - 1;

			if(deck.IsPositioned(index))
			{
				SoundManager.Instance.PlaySE("SE028");
				
				var DeckParent = UiGrid.transform.GetChild(deckIndex).gameObject;
				
				int cnt = DeckParent.transform.childCount;
				
				
				for(int i = 0; i < cnt; i++)
				{
					var CardObj = DeckParent.transform.FindChild("Unit"+(i+1)).gameObject;
					var Lider = CardObj.transform.FindChild("LeaderMark").gameObject;
					Lider.SetActive(i == index);
				}
				
				deck.SetLeaderPosKey(index);
				User.St.UpdateDeck(deck);
				updateDeck.updateRequestData();
				SetLeaderSkill();
			}
		}
		
		public void CancelLeaderChange()
		{
			
		}
		
		/// <summary>
		/// rev is true when entering leader mode, judged by the cancel button being hidden.
		/// Entering hides the flick arrows, shows cancel, fades the pager icons out, fades the
		/// overlay in and enables its collider; leaving reverses these. The selection is cleared
		/// first.
		/// </summary>
		void toggleLeaderChangeObjects()
		{
			updateSelectUnit(null, 0);
			
			bool rev = !LeaderChangeCancelButton.activeSelf;
			
			if(rev)
			{
				UnitSpaceController.resetEjectButton();
			}
			else
			{
				UnitSpaceController.IsShowEjectButton();
			}
			
			TweenAlpha.Begin(OverLay, 0.1f, rev ? 0.785f : 0).from = rev ? 0 : 0.785f;
			
			FlickButtons.SetActive(!rev);
			LeaderChangeCancelButton.SetActive(rev);
			
			int deckCnt = UiGrid.transform.childCount;
			
			for (int i = 0; i < deckCnt; i++) {
				float bgCancelClr = rev ? 1f : 0f;
				foreach (Transform childTrans in UiPager.transform) {
					GameObject pagerIcon = childTrans.gameObject;
					TweenAlpha.Begin(pagerIcon, 0.1f, rev ? 0f : 1f).from = bgCancelClr;
				}
			}
			
			OverLay.SetActive(true);
			TweenAlpha.Begin(OverLay, 0.2f, !rev ? 0f : 0.8f).from = rev ? 0f : 0.8f;
			
			// The mode flag flips only after the visuals have been set from rev.
			IsLeaderChangeMode = !IsLeaderChangeMode;
			
			var hitArea = OverLay.transform.FindChild("overlay").GetComponent<BoxCollider>();
			hitArea.enabled = rev;
		}
		
		/// <summary>
		/// Gives every non-current deck object full scale again; viewNonMainParty(false) would
		/// shrink them to zero.
		/// </summary>
		public void endStartMove()
		{
			viewNonMainParty(true);
		}
		
		void viewNonMainParty(bool view)
		{
			int deckCnt = UiGrid.transform.childCount;
			int mainIndex = int.Parse(deck.Id) - 1;
			
			for (int idx = 0; idx < deckCnt; idx ++)
			{
				if (mainIndex != idx)
				{
					Transform trans = UiGrid.transform.GetChild(idx);
					if (view) {
						trans.localScale = new Vector3(1, 1, 1);
					} else {
						trans.localScale = new Vector3(0, 0, 0);
					}
				}
			}
		}
		
		/// <summary>
		/// Records the press position for swipe detection. In tap mode it also enlarges the grid
		/// collider (height 540, z -700) for the length of the press; TouchRemove restores it.
		/// </summary>
		public void TouchStart()
		{
			
			Vector3 touchPos = UnityEngine.Input.mousePosition;
			touchPosition = UnityEngine.Camera.main.ScreenToWorldPoint(touchPos);
			if (!UseDragFunc) {
				var box = UiGrid.GetComponent<BoxCollider>();
				var center = box.center;
				center.y = 0;
				center.z = -700f;
				box.center = center;
				var size = box.size;
				size.y = 540;
				box.size = size;
			}
		}
		
		/// <summary>
		/// In tap mode, a release on another object returns early while any touch is still active;
		/// otherwise the grid collider shrinks back and the window closes. The swipe or tap then
		/// runs only if the owned list's scroll collider is active, and in drag mode only if taps
		/// are allowed and leader mode is off.
		/// </summary>
		public void TouchRemove(UnityEngine.GameObject go)
		{
			
			if (!UseDragFunc) {
				var box = UiGrid.GetComponent<BoxCollider>();
				
				if (go != UiGrid) {
					if (UnityEngine.Input.touchCount > 0) {
						int i = 0; while (i < UnityEngine.Input.touchCount) {
							if (UnityEngine.Input.GetTouch(i).phase != UnityEngine.TouchPhase.Ended) {
								return;
							}
							i++; 
						}
					}
				}
				var center = box.center;
				center.y = 92;
				center.z = 0;
				box.center = center;
				var size = box.size;
				size.y = 155;
				box.size = size;
				
				offLiteWindow();
			}
			
			if (!UnitListSpace.transform.FindChild("FlickList/FlickList/ScrollBox/BoxCollider").gameObject.activeSelf) {
				return;
			}
			
			bool mov = LeaderChangeCancelButton.activeSelf;
			if (UseDragFunc) {
				if (!clickDeck_ok || mov)
				{
					return;
				}
			}
			
			Vector3 touchPos = UnityEngine.Input.mousePosition;
			touchRemovePosition = UnityEngine.Camera.main.ScreenToWorldPoint(touchPos);
			
			// A move of more than 0.2 world units is a swipe: press at x 1.0 and release at 0.7
			// brings in the next deck. Release at 1.1 counts as a tap if the press took at most
			// 0.2 s.
			if(this.touchPosition.x - 0.2f > this.touchRemovePosition.x) {
				if (!mov) {
					moveViewDeckLeft();
				}
			} else	if(this.touchPosition.x + 0.2f < this.touchRemovePosition.x) {
				if (!mov) {
					moveViewDeckRight();
				}
			} else {
				if (countEnd(0.2f))
				{
					if (!UseDragFunc) {
						if (this.TapCardObject != null) {
							OnClickDeckUnit(TapCardObject);
						}
					}
				}
			}
			
			// The pressed slot is dropped after every release, so a later release cannot reuse it.
			TapCardObject = null;
		}
		
		public void moveViewDeckRight()
		{
			deckMove(-1);
		}
		
		public void moveViewDeckLeft()
		{
			deckMove(1);
		}
		
		/// <summary>
		/// param 1 steps forward and -1 back, measuring all positions from the old
		/// SelectedDeckIndex. With index 2 and param 1, deck 3 tweens from 320 to 0, and deck 2
		/// tweens from 0 to -320 and is then hidden. Deck 4 is placed at -320 and deck 5 at 640,
		/// both hidden without animation, and the rest tween from 640 to 320 and are hidden.
		/// </summary>
		void deckMove(int param)
		{
			bool mov = LeaderChangeCancelButton.activeSelf;
			
			// Blocked in leader mode, and in drag mode while a previous action is still pending.
			if (UseDragFunc && !clickDeck_ok || mov) {
				return;
			}
			// Cleared until a finished tween calls changeOK.
			clickDeck_ok = false;
			int centerIndex = couterUp(param);
			for (int idx = 0; idx < MAX_LIST_ITEMS; idx ++)
			{
				var DeckParent = UiGrid.transform.GetChild(idx).gameObject;
				var part = DeckParent.GetComponent<C.Ucard.Object.PartyObject>();
				var pNo = Int32.Parse(part.Structure.Id) - 1;
				var isMove = false;
				var isView = true;
				
				float posVal = 320f * param;
				if (couterUp(1 * param) == pNo) {
					posVal = 0;
					isView = true;
					isMove = true;
				} else if (couterUp(2 * param) == pNo) {
					posVal = 320f * param * (-1);
					isView = false;
				} else if (couterUp(3 * param) == pNo) {
					posVal = 640f * param;
					isView = false;
				} else if (couterUp(0) == pNo) {
					posVal = 320f * param * (-1);
				}
				
				Vector3 pos = DeckParent.transform.localPosition;
				if (isView) {
					float time = 0.25f;
					pos.x = posVal + (320 * param);
					DeckParent.transform.localPosition = pos;
					Hashtable h = new Hashtable();
					h.Add("x",posVal);
					h.Add("islocal",true);
					h.Add("time",time);
					h.Add("delay", 0.05f);
					h.Add("oncomplete","changeOK");
					h.Add("oncompletetarget",this.gameObject);
					if (isMove) {
						h.Add("oncompleteparams",-1);
					} else {
						h.Add("oncompleteparams",idx);
					}
					iTween.MoveTo(DeckParent, h);
					DeckParent.SetActive(true);
				} else {
					pos.x = posVal;
					DeckParent.transform.localPosition = pos;
					DeckParent.SetActive(false);
				}
				
				#region transform
				Transform childTransform = UiPager.transform.GetChild(idx);
				UISprite sprite = childTransform.GetComponent<UISprite>();
				if(centerIndex == idx)
				{
					sprite.spriteName = "IconPager_Point";
				}
				else
				{
					sprite.spriteName = "IconPager_Frame";
				}
				#endregion
			}
			SoundManager.Instance.PlaySE("SE012");
			
			// The model changes only if the centre deck differs. In that case the key is saved,
			// the slot selection reset, the header refreshed and the owned list reloaded.
			UserBattleDeckStructure getDeck = allDecks[centerIndex];
			
			if (deck.Id != getDeck.Id) {
				deck = getDeck;
				User.St.UpdateCurrentDeckKey(deck.Id);
				updateDeck.updateRequestData();
				updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
				User.St.CurrentDeckKey = (updateDeck.SelectedDeckIndex + 1).ToString();
				UnityEngine.PlayerPrefs.SetString("UcardDeckCurrentKey", User.St.CurrentDeckKey);
				changeDeckIndex();
				UpdateView();
				StartCoroutine(UidateListParam());
			}
		}
		
		/// <summary>
		/// Each finished slide tween calls this; -1 marks the incoming deck, which stays active,
		/// and any other index is deactivated.
		/// </summary>
		void changeOK(int index)
		{
			clickDeck_ok = true;
			if (index != -1) {
				GameObject gon = UiGrid.transform.GetChild(index).gameObject;
				gon.SetActive(false);
			}
		}
		
		/// <summary>
		/// Wraps SelectedDeckIndex + val into 0..7 by adding 8 once to negative sums, which holds
		/// while the sum is at least -8; index 0 with -1 gives 7, and index 7 with 2 gives 1.
		/// </summary>
		int couterUp(int val)
		{
			int i = updateDeck.SelectedDeckIndex;
			
			val = i + val;
			
			if (val < 0) {
				val = MAX_LIST_ITEMS + val;
			} else {
				val = val % MAX_LIST_ITEMS;
			}
			
			return val;
		}
		
		/// <summary>
		/// Adds two messages to each slot, press to TouchStart and release to TouchRemove, which
		/// feed tap-mode swipe and tap detection.
		/// </summary>
		void addBtnMsgTouch (UnityEngine.GameObject go)
		{
			UIButtonMessage btnLongTapM = go.AddComponent<UIButtonMessage>();
			btnLongTapM.target = this.gameObject;
			btnLongTapM.functionName = "TouchStart";
			btnLongTapM.trigger = UIButtonMessage.Trigger.OnPress;
			
			UIButtonMessage btnLongTapM2 = go.AddComponent<UIButtonMessage>();
			btnLongTapM2.target = this.gameObject;
			btnLongTapM2.functionName = "TouchRemove";
			btnLongTapM2.trigger = UIButtonMessage.Trigger.OnRelease;
		}

		/// <summary>
		/// Decks on expedition refuse. Otherwise the result window is hidden and the choice window
		/// is reset, faded in and scaled up before the popup opens.
		/// </summary>
		void redirectToOragnizeSkill()
		{
			// 派遣中の場合
			if(User.St.HasDeckGoneToExpedition(this.getUserDeck.Id)){
				
				// 派遣中のためメッセージを表示する
				PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
				return;
			}
			
			SoundManager.Instance.PlaySE("SE010");

			var tempAnime = AutoSelectPop.transform.FindChild("wins").gameObject;
			var overlayAnime = AutoSelectPop.transform.FindChild("overlay").gameObject;
			var winRes = AutoSelectPop.transform.FindChild("wins_res").gameObject;
			winRes.SetActive(false);

			tempAnime.transform.localScale = new Vector3(1f, 1f, 1f);
			
			TweenAlpha.Begin(overlayAnime, 0.15f, 0.8f).from = 0f;
			TweenAlpha.Begin(tempAnime, 0.15f, 1f).from = 0f;
			iTween.ScaleFrom(tempAnime, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.2f));

			AutoSelectPop.SetActive(true);
		}

		/// <summary>
		/// Closes without choosing: the scale-down tween calls closeAutoPop when it ends.
		/// </summary>
		void hideAutoPop()
		{
			SoundManager.Instance.PlaySE("SE010");
			AutoPosminimum(true);
		}

		void hideAutoResPop()
		{
			SoundManager.Instance.PlaySE("SE010");
			closeAutoPop();
		}

		/// <summary>
		/// Shrinks the choice window and shows the result window with msg; changeFlag true redraws
		/// every slot. An existing TweenScale on the result window is reset and reused, otherwise
		/// one is created.
		/// </summary>
		void switchAutoPop(string msg, bool changeFlag)
		{
			AutoPosminimum(false);
			
			if (changeFlag) {
				// 最新のdeckを反映
				reloadFunc(-1);
			}
			
			var tempAnime = AutoSelectPop.transform.FindChild("wins_res").gameObject;
			var atMessage = AutoSelectPop.transform.FindChild("wins_res/parts/title").gameObject;
			atMessage.GetComponent<UILabel>().text = msg;
			TweenAlpha.Begin(tempAnime, 0.15f, 1f).from = 0f;

			TweenScale scaleNow = tempAnime.GetComponent<TweenScale>();

			if (scaleNow) {
				scaleNow.enabled = false;
				scaleNow.Reset();
				scaleNow.from = new Vector3(0.01f, 0.01f, 0.01f);
				scaleNow.to = new Vector3(1f, 1f, 1f);
				scaleNow.enabled = true;
			} else {
				scaleNow = TweenScale.Begin(tempAnime, 0.2f, new Vector3(1f, 1f, 1f));
				scaleNow.from = new Vector3(0.01f, 0.01f, 0.01f);
			}
			
			tempAnime.SetActive(true);
		}

		/// <summary>
		/// end true chains closeAutoPop onto the scale tween to close the whole popup; false only
		/// shrinks the choice window so the result window can replace it.
		/// </summary>
		void AutoPosminimum(bool end)
		{
			var tempAnime = AutoSelectPop.transform.FindChild("wins").gameObject;
			var overlayAnime = AutoSelectPop.transform.FindChild("overlay").gameObject;
			
			TweenAlpha.Begin(overlayAnime, 0.4f, 0).from = 0.8f;
			TweenAlpha.Begin(tempAnime, 0.1f, 0f).from = 1f;
			
			if (end) {
				iTween.ScaleTo(tempAnime, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.2f, "oncomplete", "closeAutoPop", "oncompletetarget", this.gameObject));
			} else {
				iTween.ScaleTo(tempAnime, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.2f));
			}
		}

		void closeAutoPop()
		{
			AutoSelectPop.SetActive(false);
		}

		/// <summary>
		/// go is a type button from the popup; null means a startup auto-fix using the all-type
		/// button and showing no result popup. It clears every leader mark on the deck's grid
		/// object, builds the candidate list, fills the deck greedily, then saves it.
		/// </summary>
		void AutoSelectRun(UnityEngine.GameObject go)
		{
			var autoFix = false;
			if (go == null) {
				go = AutoSelectPop.transform.FindChild("wins/buttons/type_all").gameObject;
				autoFix = true;
			}
			SoundManager.Instance.PlaySE("SE010");
			var objName = go.transform.name;
			var organizeKind = string.Empty;
			var selectText = go.transform.FindChild("Label").GetComponent<UILabel>().text + "に設定しました。";

			var posKey = 0;

			var deckIndex = Int32.Parse(deck.Id) - 1;
			
			GameObject DeckParent = UiGrid.transform.GetChild(deckIndex).gameObject;
			
			int cnt = DeckParent.transform.childCount;

			for(posKey = 0; posKey < cnt; posKey++)
			{
				var CardObj = DeckParent.transform.FindChild("Unit"+(posKey+1)).gameObject;
				var Lider = CardObj.transform.FindChild("LeaderMark").gameObject;
				Lider.SetActive(false);
			}
			
			// Button names map to the TypeKey strings compared below; any unlisted name, including
			// the all-type button, leaves organizeKind empty, so every type qualifies.
			switch(objName)
			{
			case "type_d":
				{
					organizeKind = "6";
					break;
				}
			case "type_e":
				{
					organizeKind = "3";
					break;
				}
			case "type_f":
				{
					organizeKind = "1";
					break;
				}
			case "type_h":
				{
					organizeKind = "5";
					break;
				}
			case "type_t":
				{
					organizeKind = "4";
					break;
				}
			case "type_w":
				{
					organizeKind = "2";
					break;
				}
			}
			
			// Null cards, cards on expedition and facility owners are removed before picking.
			var ucards = User.St.GetSortedUcards("autoorganize");
			var expeditionCardIds = User.St.GetCardIdsOnExpedition();
			ucards.RemoveAll(
				(ucard) => {
					if (ucard == null) {
						return true;
					}
					
					return expeditionCardIds.Contains(ucard.Id);
				});
			
			// 自動編成では担当中の名の居る悪魔は除外して表示
			var facilityOwnerCardIds = User.St.GetFacilityOwnerCardIds();
			ucards.RemoveAll(
				(ucard) => {
					if (ucard == null) {
						return true;
					}
					
					return facilityOwnerCardIds.Contains(ucard.Id);
				});
			
			var fixCards = new List<UserCardStructure>();
			
			int deckPt = deck.DeckPt;
			
			cnt = ucards.Count;
			
			// Greedy fill in sorted order: a card is taken only if its BattlePt fits what is left.
			// With DeckPt 30 and costs 20, 15, 8, the 20 is taken (10 left), the 15 skipped and
			// the 8 taken (2 left). The loop stops once more than 8 cards are taken or the budget
			// reaches exactly 0.
			for (posKey = 0; posKey < cnt; posKey++)
			{
				Models.UserCardStructure ucard = ucards[posKey];
				
				if (organizeKind.Length == 0)
				{
					if (deckPt - ucard.BattlePt >= 0)
					{
						fixCards.Add(ucard);
						deckPt -= ucard.BattlePt;
						
						if (fixCards.Count > MAX_LIST_ITEMS || deckPt == 0)
						{
							break;
						}
					}
				}
				else
				{
					if (organizeKind == ucard.Card.TypeKey)
					{
						if (deckPt - ucard.BattlePt >= 0)
						{
							fixCards.Add(ucard);
							deckPt -= ucard.BattlePt;
							
							if (fixCards.Count > MAX_LIST_ITEMS || deckPt == 0)
							{
								break;
							}
						}
					}
				}
			}
			
			cnt = fixCards.Count;
			// Fewer than five picks are padded with nulls to five slots and the leader goes to
			// slot 0. If nothing fits, the deck is untouched and a not-found popup shows unless
			// autoFix.
			if (cnt > 0)
			{
				if (fixCards.Count < 5)
				{
					for (posKey = fixCards.Count; posKey < 5; posKey++)
					{
						fixCards.Add(null);
					}
				}
				
				deck.SetLeaderPosKey(0);
				deck.SetUcardAuto(fixCards);
				updateDeck.updateRequestData();
				updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
				User.St.UpdateDeck(deck);
				// Re-read through GetCurrentDeck, so this deck's key must already be current;
				// AfterInit calls UpdateCurrentDeckKey before each autoSelect.
				deck = User.St.GetCurrentDeck(false);
				if (autoFix == false) {
					switchAutoPop(selectText, true);
				}
			} else {
				if (autoFix == false) {
					switchAutoPop("該当する悪魔が存在しませんでした。", false);
				}
			}
		}

		/// <summary>
		/// Starts both coroutines side by side: the slot redraw for ind (-1 for all slots) and the
		/// list refresh that also clears the selection.
		/// </summary>
		public void reloadFunc(int ind)
		{
			StartCoroutine(reviewDeck(ind));
			StartCoroutine(UidateListParam());
		}

		/// <summary>
		/// The guard is on while the status window is shown and off once it starts hiding.
		/// </summary>
		public void HitGuardOn()
		{
			HitGuard.SetActive(true);
		}

		public void HitGuardOff()
		{
			HitGuard.SetActive(false);
		}

		/// <summary>
		/// Creates the status panel once, as a child named "status" that ShowLiteWindow finds by
		/// that name; a left pivot on the experience bar makes its x scale grow from the left edge.
		/// </summary>
		void makeLiteWindow()
		{
			GameObject Parent = GetInstantiate(StatusPrefab);
			Parent.transform.parent = LiteStatusWin.transform;
			Parent.name = "status";
			
			Parent.transform.localPosition = UnityEngine.Vector3.zero;
			Parent.transform.localScale = new Vector3(1f, 1f, 1f);
			UnityEngine.Transform litStatus = Parent.transform.FindChild("dynamic_parts/Sprite (LineA)");
			litStatus.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
			
			liteWindowOrgPos = LiteStatusWin.transform.localPosition;
		}
		
		/// <summary>
		/// A null card hides the window. Otherwise it fills stats, rank and type icons and the
		/// experience bar, starts an asynchronous thumbnail load, sets the skill icons and slides
		/// the window in.
		/// </summary>
		void ShowLiteWindow(Models.UserCardStructure ucard)
		{
			if(ucard != null)
			{
				HitGuardOn();
				
				var status = LiteStatusWin.transform.FindChild("status").gameObject;
				
				var UnityName = status.transform.FindChild("dynamic_parts/UnitName").gameObject;
				var hp = status.transform.FindChild("dynamic_parts/NumHp").gameObject;
				var at = status.transform.FindChild("dynamic_parts/NumAttack").gameObject;
				var def = status.transform.FindChild("dynamic_parts/NumDefense").gameObject;
				var heal = status.transform.FindChild("dynamic_parts/NumHeal").gameObject;
				var Level = status.transform.FindChild("dynamic_parts/TypeLines/Label").gameObject;
				var Next = status.transform.FindChild("dynamic_parts/NumNextLv").gameObject;
				
				UpdateText(UnityName, ucard.Name);
				UpdateText(hp, ucard.Hp.ToString());
				UpdateText(at, ucard.Power.ToString());
				UpdateText(def, ucard.Defence.ToString());
				UpdateText(heal, ucard.Heal.ToString());
				UpdateText(Level, "LV " + ucard.Level);
				// Experience still needed for the next level.
				var nextLv = ucard.NextKeiken - ucard.CurrentKeiken;
				
				UpdateText(Next, nextLv.ToString());
				
				var rankIcon = status.transform.FindChild("dynamic_parts/IconRank").GetComponent<UISprite>();
				rankIcon.spriteName = ucard.Rank.RateIconSpriteName;
				var typeIcon = status.transform.FindChild("dynamic_parts/TypeLines/TypeLine").GetComponent<UISprite>();
				
				var card = ucard.Card;
				typeIcon.spriteName = card.Type.TypelineSpriteName;
				
				LiteStatusWin.SetActive(true);
				
				var expImage = status.transform.FindChild("dynamic_parts/Sprite (LineA)");
				expImage.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
				var xScale = expImage.localScale;
				xScale.x = 0f;
				
				// Bar width is 110 times the progress fraction, and 0 when experience is 0 or
				// above the next threshold; 30 of 120 gives 27.5.
				if (ucard.CurrentKeiken > 0 && ucard.CurrentKeiken <= ucard.NextKeiken)
				{
					xScale.x = 110 * ((float)ucard.CurrentKeiken / (float)ucard.NextKeiken);
				}
				
				expImage.localScale = xScale;
				
				var structureAbData = card.Image166x156AbInfo;
				// Without thumbnail bundle info the method returns here, before the skill icons
				// and viewLiteWindow run.
				if (structureAbData == null) {
					return;
				}
				
				var mab = new AssetBundleRequestManager<UnityEngine.Texture2D>(structureAbData);
				mab.SetCallback(
					(texture) => {
						// Only a loaded texture is applied; a null result leaves the previous
						// thumbnail.
						if (texture == null) {
							return;
						}

						GameObject Thumb = status.transform.FindChild("dynamic_parts/CardImage/Thumb").gameObject;
						SetUITexture(Thumb, texture);
						Thumb.transform.localScale = new Vector3(48, 48, 1);
					});
				
				StartCoroutine(mab.Load());
				
				UnityEngine.GameObject skill1;
				UnityEngine.GameObject skill2;
				UnityEngine.GameObject skill3;
				
				skill1 = status.transform.FindChild("dynamic_parts/skillslot/skillslot1").gameObject;
				skill2 = status.transform.FindChild("dynamic_parts/skillslot/skillslot2").gameObject;
				skill3 = status.transform.FindChild("dynamic_parts/skillslot/noUse").gameObject;
				
				var nowSkills = ucard.Uskills;
				
				var trimeA = "Blank";
				var trimeB = "Blank";
				
				// Only the first two skills are shown and missing ones keep the Blank sprite; a
				// card allowing fewer than two skills gets slot two greyed and the noUse marker
				// shown.
				for (int i = 0; i < nowSkills.Count; i++)
				{
					if (i == 0) {
						trimeA = nowSkills[i].Skill.SkillIcon;
					} else if (i == 1)
					{
						trimeB = nowSkills[i].Skill.SkillIcon;
					}
				}
				
				if (ucard.MaxUskillCount < 2) {
					skill2.GetComponent<UISprite>().color = new UnityEngine.Color(0.5f, 0.5f, 0.5f);
					skill3.SetActive(true);
				} else {
					skill2.GetComponent<UISprite>().color = new UnityEngine.Color(1f, 1f, 1f);
					skill3.SetActive(false);
				}

				skill1.GetComponent<UISprite>().spriteName = trimeA;
				skill2.GetComponent<UISprite>().spriteName = trimeB;

				viewLiteWindow();
			} else {
				LiteStatusWin.SetActive(false);
			}
		}
		
		/// <summary>
		/// Places the window at x 320 and tweens it to x 0 after a 0.2 s delay; y is -150 in leader
		/// mode and 20 otherwise.
		/// </summary>
		void viewLiteWindow()
		{
			float posit;
			if (IsLeaderChangeMode) {
				posit = -150;
			} else {
				posit = 20;
			}
			Vector3 originpos = LiteStatusWin.transform.localPosition;
			originpos.x = 320f;
			originpos.y = posit;
			LiteStatusWin.transform.localPosition = originpos;
			TweenPosition twMoveSt = LiteStatusWin.GetComponent<TweenPosition>();
			if (twMoveSt != null) {
				twMoveSt.enabled = false;
				twMoveSt.Reset();
				twMoveSt.delay = 0.2f;
				twMoveSt.duration = 0.15f;
				twMoveSt.from = originpos;
				twMoveSt.to = new Vector3(0f ,posit , -400f);
				twMoveSt.callWhenFinished = string.Empty;
				twMoveSt.enabled = true;
			} else {
				twMoveSt = TweenPosition.Begin(LiteStatusWin, 0.15f, originpos);
				twMoveSt.delay = 0.2f;
			}
		}
		
		public void offLiteWindow()
		{
			HideLiteWindow();
		}
		
		/// <summary>
		/// Always drops the hit guard; a visible window tweens back to x 320, and visibleLiteStatus
		/// deactivates it when the tween finishes.
		/// </summary>
		void HideLiteWindow()
		{
			HitGuardOff();
			if (LiteStatusWin.activeSelf) {
				float posit;
				if (IsLeaderChangeMode) {
					posit = -150;
				} else {
					posit = 20;
				}
				Vector3 originpos = LiteStatusWin.transform.localPosition;
				originpos.y = posit;
				TweenPosition twMoveSt = LiteStatusWin.GetComponent<TweenPosition>();
				if (twMoveSt != null) {
					twMoveSt.enabled = false;
					twMoveSt.Reset();
					twMoveSt.delay = 0f;
					twMoveSt.duration = 0.15f;
					twMoveSt.from = LiteStatusWin.transform.localPosition;
					twMoveSt.to = new Vector3(320f ,posit , -400f);
					twMoveSt.callWhenFinished = "visibleLiteStatus";
					twMoveSt.eventReceiver = this.gameObject;
					twMoveSt.enabled = true;
				} else {
					twMoveSt = TweenPosition.Begin(LiteStatusWin, 0.15f, LiteStatusWin.transform.localPosition);
					twMoveSt.delay = 0f;
					twMoveSt.callWhenFinished = "visibleLiteStatus";
					twMoveSt.eventReceiver = this.gameObject;
				}
			}
		}
		
		/// <summary>
		/// Completion callback named in HideLiteWindow; it also resets topPosFlg.
		/// </summary>
		void visibleLiteStatus()
		{
			topPosFlg = false;
			LiteStatusWin.SetActive(false);
		}
	}
}
