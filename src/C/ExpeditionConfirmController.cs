/*
 * Runs the expedition confirmation screen. AfterInit reads the chosen quest and helper from shared
 * storage, picks which deck to show, and builds every non-raid deck as a page in a wrapping
 * horizontal carousel. It then slides the panels in. Swipes go through TouchStart and TouchRemove
 * to deckMove, which tweens the pages, updates the pager and switches the current deck, and the
 * estimated expedition time is recalculated. Submitting checks the deck, sends
 * ExpeditionQuestStart, plays one cut-in per card and changes scene. updateDeck and updateDeckItem
 * share one storage slot with other scenes, so writing either one replaces the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using C.Expedition.Object;
using Utility;
using Utility.Server;

namespace C
{
	public class ExpeditionConfirmController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Number of carousel pages and the modulus for wrap-around in setDecks, couterUp and
		/// deckMove; deckMove expects UiGrid and UIPager to have at least this many children.
		/// </summary>
		private const int MAX_LIST_ITEMS = 8;

		public GameObject UIPager;
		public GameObject UiGrid;
		public GameObject PanelRoot;
		public GameObject BtnBack;
		public GameObject BtnRight;
		public GameObject BtnSubmit;
		public GameObject FlickMenuGo;
		public GameObject UIInner;
		public GameObject myMagiaBreakPanel;
		public GameObject friendMagiaBreakPanel;
		public GameObject goConfirmHeader;
		public GameObject goConfirmMain;
		public GameObject goConfirmButton;
		public GameObject WaitGaugePop;
		public GameObject UseStamina;
		public GameObject StatusWindow;
		public GameObject QuestName;
		public GameObject PartyEditBtn;
		public GameObject TouchGuard;
		public GameObject RewardPrefab;
		public User user;
		private List<UserBattleDeckStructure> allDecks;
		private CachedUserStructure friend;
		private Models.ExpeditionQuestStructure quest;
		public UserBattleDeckStructure deck;
		/// <summary>
		/// Leader card per carousel slot, filled by setDecks; a slot stays null when that deck has
		/// no leader positioned.
		/// </summary>
		private UserCardStructure[] LeaderUcards = new UserCardStructure[MAX_LIST_ITEMS];
		/// <summary>
		/// Both properties use the "SceneChangeDefferedApi" key, and the `as` cast returns null
		/// when the slot holds the other type, so setting one makes the other read back as null.
		/// </summary>
		private UpdateDeckItem updateDeckItem {
			get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeckItem; }
			set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
		}
		private UpdateDeck updateDeck {
			get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck; }
			set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
		}
		public GameObject DeckItemPrefab;
		public GameObject QuestDeckPrefab;
		public GameObject UnitObject;
		private bool FhelperFlag;
		public C.Object.TableListViewController deckListViewController;
		public C.Object.TableListViewController listViewController;
		public GameObject subTutorialObj;
		/// <summary>
		/// Blocks new swipes while a deckMove tween runs; changeOK sets it back to true when a
		/// tween completes.
		/// </summary>
		bool clickDeck_ok = true;
		Vector3 touchPosition;
		Vector3 touchRemovePosition;

		/// <summary>
		/// Always false here, so the raid-only branches in this class are not taken.
		/// </summary>
		public bool IsSceneOfRaid {
			get { return false; }
		}

		/// <summary>
		/// Saves the current deck key to PlayerPrefs only when it is non-empty; a null or empty key
		/// leaves the previously saved value alone.
		/// </summary>
		void OnDestroy()
		{
			if (!string.IsNullOrEmpty(user.St.CurrentDeckKey)) {
				PlayerPrefs.SetString("UcardDeckCurrentKey", user.St.CurrentDeckKey);
			}
		}
        void Awake()
        {
        }

		/// <summary>
		/// BtnRight is hidden rather than wired; the other three buttons send their clicks to this
		/// object's handlers.
		/// </summary>
		void initUpdateTargetRef ()
		{
			SetButtonEvent (BtnBack, "OnClick", base.gameObject, "goBackPage");
			BtnRight.SetActive (false);
			SetButtonEvent(PartyEditBtn, "OnClick", base.gameObject, "onClickBtnPTEdit", true);
			SetButtonEvent (BtnSubmit, "OnClick", base.gameObject, "onClickBtnSubmit", true);
		}

		void initUpdateRaidTargetRef ()
		{
		}

		public void onClickBtnRight (GameObject go)
		{
			goBack ();
		}
				
		/// <summary>
		/// Order matters: quest must exist before anything else, allDecks and deck must be set
		/// before setDecks, and inSlideFrame reads deck through viewNonMainParty.
		/// </summary>
		public override void AfterInit() {
			user = G.Instance.User;
			listViewController = UIInner.GetComponent<C.Object.TableListViewController>();
			deckListViewController = UiGrid.GetComponent<C.Object.TableListViewController>();
			friend = G.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure; // ヘルパー
			quest = G.Instance.Storage.Get("ExpeditionSelectedQuest") as Models.ExpeditionQuestStructure; // クエスト
			// With no quest the screen returns to ExpeditionShow and deck stays null, which is why
			// OnUpdate checks deck before doing anything.
			if (quest == null) {
				// なんらかのエラーで遷移してきた
				goBack();
				return;
			}

			allDecks = user.St.GetAllDecksWithRaidFlg(false);

			// An UpdateDeck already in storage means this screen is being re-entered. The index
			// comes from the current deck key, so key "3" gives index 2.
			if (updateDeck != null) {
				// ボス戦出撃する直前でデッキが変更されていた場合、そのデッキをデフォルトとして使わないといけない
				updateDeck.SelectedDeckIndex = int.Parse(user.St.CurrentDeckKey) - 1;
				// If the first raid deck key parses to R, any index of R-1 or higher falls back to
				// 0, so a raid deck is never shown here.
				if (updateDeck.SelectedDeckIndex >= int.Parse(UserBattleDeckStructure.GetDeckType().RaidDeckKey[0]) - 1) {
					// ボス戦デッキが現在デッキに指定されている場合
					updateDeck.SelectedDeckIndex = 0;
				}
				// A key of "0" gives -1, which fails this check and falls back to the user's
				// current deck.
				if (updateDeck.SelectedDeckIndex > -1) {
					deck = allDecks[updateDeck.SelectedDeckIndex];
				} else {
					deck = user.St.GetCurrentDeck(true);
				}
			} else {
				deck = user.St.GetCurrentDeck(true);
				// Creates and stores a fresh UpdateDeck so that later swipes and the submit flow
				// have a pending deck update to change.
				updateDeck = new UpdateDeck();
				updateDeck.Init();
				updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
			}
			setDecks();
			initUpdateTargetRef();
			UIPager.SetActive(!IsSceneOfRaid);
			UiGrid.GetComponent<BoxCollider>().enabled = !IsSceneOfRaid;
			FlickMenuGo.transform.FindChild("FlickBtns").gameObject.SetActive(!IsSceneOfRaid);
			UpdateView();
			inSlideFrame();
			// Cleared after the screen is built, because onClickBtnPTEdit may have set it before
			// leaving.
			updateDeck.RedirectScene = string.Empty;
			DrawRewards();
		}

		/// <summary>
		/// Places the non-null rewards 60 units apart, centred on x=0. For 3 rewards, width is 60
		/// and the x positions are -60, 0 and 60; a single reward sits at 0.
		/// </summary>
		void DrawRewards()
		{
			var rewardContentObjects = goConfirmMain.transform.FindChild("Contents/RewardObjects");
			if(rewardContentObjects == null)
				return;

			var rewards = quest.RewardDatas.FindAll(data => data != null);
			var rewardCount = rewards.Count;
			if (rewardCount < 1)
				return;

			float width = 30f * (float)(rewardCount - 1);
			var index = 0;
			foreach (var reward in rewards) {
				if(reward == null)
					continue;
				var go = GetInstantiate(RewardPrefab);
				go.transform.parent = rewardContentObjects;
				go.transform.localPosition = new Vector3(-width + (60f * (float)index), 0, 0);
				go.transform.localScale = Vector3.one;
				var behaviour = go.GetComponent<C.Expedition.Object.ExpeditionRewardObject>();
				behaviour.Init(reward);
				behaviour.UpdateImage();
				index++;
			}

			// The experience label is shown only for a positive value, and a UILabel is added if
			// the child lacks one.
			if(quest.UcardKeiken > 0) {
				var  label = rewardContentObjects.FindChild("ExpLabel");
				if(label != null) {
					var wobj = label.gameObject;
					var uilabel = wobj.GetComponent<UILabel>();
					if(uilabel == null) {
						uilabel = wobj.AddComponent<UILabel>();
					}
					uilabel.text = string.Format("悪魔経験値  {0}", quest.UcardKeiken);
					wobj.SetActive(true);
				}
			}
		}
		/// <summary>
		/// Other deck pages are shrunk first. Only the bottom button's tween names a callback,
		/// endStartMove, which shows those pages again once the entrance finishes.
		/// </summary>
		void inSlideFrame() {
			viewNonMainParty(false);
			MoveFromTop(goConfirmHeader, "", "", 0, 0, 0, 0.4f);
			MoveFromLeft(UseStamina, "", "", 0, -6, 0, 0.4f);
			MoveFromTop(StatusWindow, "", "", 20, 0, 0, 0.4f);
			MoveFromLeft(FlickMenuGo, "", "", 0, 0, 0, 0.4f);
			MoveFromLeft(myMagiaBreakPanel, "", "", 0, 0, 0, 0.4f);
			MoveFromRight(friendMagiaBreakPanel, "", "", 0, 0, 0, 0.4f);
			MoveFromRight(PartyEditBtn, "", "", (int)PartyEditBtn.transform.localPosition.x, (int)PartyEditBtn.transform.localPosition.y, 0, 0.4f);
			MoveFromBottom(goConfirmButton, "endStartMove", "", 0, 0, 0, 0.4f);
		}
		
		public override void OnUpdate()
		{
			if (deck != null) {
				detectCurrentDeck();
			}
		}
		
		// UIの表示を更新（全体）
		public void UpdateView ()
		{
			// レイド時のみ必要なものを非表示にする
			if (IsSceneOfRaid) {
				// Reached only when IsSceneOfRaid is true.
				UseStamina.SetActive(false);
			}
			
			// Clears the item list under UIInner; nothing in this class rebuilds it.
			destroyDeckItems();
			updateHeaderView();
		}
		
		void initFlickMenu ()
		{
		}
		void detectCurrentDeck ()
		{
		}
		
		void updateHeaderView ()
		{
			// Both children are looked up unconditionally, so QuestName must contain "local" and
			// "Name" even when quest is null.
			GameObject local = QuestName.transform.FindChild("local").gameObject;
			GameObject oNameValue = QuestName.transform.FindChild("Name").gameObject;
			if (quest != null) {
				UpdateText (oNameValue, quest.Name);
				UpdateText (local, "魔王軍遠征");
			}
		}
		
		/// <summary>
		/// Fills the carousel pages, one per deck that has an existing UiGrid child; decks past the
		/// child count get no page. The current page stays at x=0 and the others are offset in
		/// steps of 320.
		/// </summary>
		public void setDecks ()
		{
			Transform t = UiGrid.transform;
			GameObject partyNum = myMagiaBreakPanel.transform.FindChild("Magiabreak/party_no").gameObject;
			if (IsSceneOfRaid) {
				partyNum.GetComponent<UILabel>().text = "レイド専用パーティ";
			} else {
				partyNum.GetComponent<UILabel>().text = "パーティ" + deck.Id;
			}
			int cidx = int.Parse(deck.Id) - 1;
			// A raid deck is placed on slot 0.
			if (deck.IsRaidDeck()) {
				cidx = 0; // ボス戦画面はボス戦デッキのみがあるので
			}
			Vector3 pos = new Vector3(0f, 0f, 0f);
			Vector3 scale = new Vector3(1f, 1f, 1f);
			int cnt = t.childCount;
			for (int i = 0; i < allDecks.Count; i++) {
				UserBattleDeckStructure d = allDecks[i];

				if (i < cnt) {
					// 待機デッキは既存のものを使いまわす
					Transform go = t.GetChild(i);
					
					float newX = 0;
					// Slot (cidx+k) mod 8 goes to 320*k for k=1..6, and the slot just before the
					// current one goes to -320. With cidx=2, slot 3 is at 320, slot 1 at -320 and
					// slot 2 stays at 0.
					if ((cidx + 1) % MAX_LIST_ITEMS == i) {
						newX = 320 * 1;
					} else if ((cidx + 2) % MAX_LIST_ITEMS == i) {
						newX = 320 * 2;
					} else if ((cidx + 3) % MAX_LIST_ITEMS == i) {
						newX = 320 * 3;
					} else if ((cidx + 4) % MAX_LIST_ITEMS == i) {
						newX = 320 * 4;
					} else if ((cidx + 5) % MAX_LIST_ITEMS == i) {
						newX = 320 * 5;
					} else if ((cidx + 6) % MAX_LIST_ITEMS == i) {
						newX = 320 * 6;
					} else if ((cidx + 7) % MAX_LIST_ITEMS == i) {
						newX = 320 * -1;
					}
					Vector3 v = new Vector3(newX, 0, 0);
					
					go.localPosition = v;
					int k = 0;
					LeaderUcards[i] = null;
					// Five positions per deck. The leader does not advance k, so non-leaders take
					// slots 0 to 3 of setUnitPosition in order.
					for (int j = 0; j < 5; j++) {
						GameObject o = GetInstantiate(UnitObject);
						if (d.IsPositioned(j)) {
							o.SetActive(true);
							o.transform.parent = go;
							o.transform.localPosition = pos;
							o.transform.localScale = scale;
							
							UserCardStructure ucs = d.GetUcardByPosKey(j);
							bool IsLeader = d.IsLeaderUcard(ucs);
							k = UnitSetting(k, o, ucs, IsLeader);
							if (IsLeader) {
								LeaderUcards[i] = ucs;
							}
						} else {
							// 空のデータ
							o.SetActive(true);
							o.transform.parent = go;
							o.transform.localPosition = pos;
							o.transform.localScale = scale;
							k = UnitSetting(k, o, null, false);
							for (int n = 0; n < o.transform.childCount; n++) {
								GameObject z = o.transform.GetChild(n).gameObject;
								if (z.name.IndexOf ("frame") != 0) {
									z.SetActive (false);
								}
								else {
									UISprite uisp = z.GetComponent<UISprite> ();
									uisp.color = new Color (0.5f, 0.5f, 0.5f);
								}
							}
						}
					}
					
					// ページャ
					Transform page = UIPager.transform.GetChild(i);
					// Marks the current page's pager dot as the point sprite and all others as
					// frames.
					UISprite up = page.GetComponent<UISprite>();
					if (cidx == i) {
						up.spriteName = "IconPager_Point";
					} else {
						up.spriteName = "IconPager_Frame";
					}
				}
			}
			// Fills the left panel; setMagiaBreakParams writes the estimated expedition time.
			setMagiaBreakParams(myMagiaBreakPanel, LeaderUcards[cidx], null);
		}
		
		/// <summary>
		/// Returns the next non-leader slot. A leader keeps ind unchanged, while every other unit,
		/// empty positions included, increments it. With no leader, the fifth unit gets ind 4,
		/// which matches no case in setUnitPosition and stays at the origin.
		/// </summary>
		int UnitSetting(int ind, GameObject go, UserCardStructure card, bool IsLeader) {
			if (card != null) {
				setUnitParam(go, card);
			}
			setUnitPosition(ind, go, IsLeader);
			if (card != null) {
				LoadDotImage(go, card);
			}
			if (!IsLeader) {
				ind++;
			}
			return ind;
		}
		
		/// <summary>
		/// Shows the card's level and its element icon.
		/// </summary>
		void setUnitParam(GameObject go, UserCardStructure card) {
			UpdateText (go.transform.FindChild ("value").gameObject, card.Level.ToString());
			go.transform.FindChild("Elements").GetComponent<UISprite>().spriteName = card.Card.Type.IconSpriteName;
		}
		
		/// <summary>
		/// The leader goes top-left at (-82,74) and is renamed "Leader", which showWaitPop looks up
		/// later. Slots 0 and 1 fill the rest of the top row, and slots 2 and 3 the bottom row.
		/// </summary>
		void setUnitPosition(int ind, GameObject go, bool IsLeader) {
			Vector3 posi = new Vector3(0f, 0f, 0f);
			if (IsLeader) {
				posi.x = -82;
				posi.y = 74;
				go.name = "Leader";
			}
			else {
				switch (ind) {
				case 0:
					posi.x = 5;
					posi.y = 74;
					break;
				case 1:
					posi.x = 92;
					posi.y = 74;
					break;
				case 2:
					posi.x = -82;
					posi.y = -2;
					break;
				case 3:
					posi.x = 5;
					posi.y = -2;
					break;
				}
			}
			go.transform.localPosition = posi;
		}
		
		/// <summary>
		/// Children of the friend panel whose names don't start with "unit" are dimmed. Unit
		/// children are treated like empty positions: everything except the frames is hidden and
		/// the frames are greyed.
		/// </summary>
		void GrayOutFriendSpace() {
			GameObject o = friendMagiaBreakPanel.transform.FindChild ("Magiabreak").gameObject;
			for (int i = 0; i < o.transform.childCount; i++) {
				GameObject target = o.transform.GetChild(i).gameObject;
				if (target.name.IndexOf ("unit") != 0) {
					UISprite sp = target.GetComponent<UISprite> ();
					if (sp != null) {
						sp.color = new Color (0.5f, 0.5f, 0.5f);
					}
					UILabel ul = target.GetComponent<UILabel> ();
					if (ul != null) {
						ul.color = new Color (0.5f, 0.5f, 0.5f);
					}
				}
				else {
					for (int j = 0; j < target.transform.childCount; j++) {
						GameObject z = target.transform.GetChild(j).gameObject;
						if (z.name.IndexOf ("frame") != 0) {
							z.SetActive (false);
						}
						else {
							UISprite uisp = z.GetComponent<UISprite> ();
							uisp.color = new Color (0.5f, 0.5f, 0.5f);
						}
					}
				}
			}
		}
		
		void setHelperType() {
			UISprite uisp = friendMagiaBreakPanel.transform.FindChild("Magiabreak/friendframe").GetComponent<UISprite>();
			// The frame sprite is "Friend" when the helper is a friend and "Helper" otherwise.
			FhelperFlag = friend.IsFriend ? true : false;
			uisp.spriteName = FhelperFlag ? "Friend" : "Helper";
		}
		
		/// <summary>
		/// Loads the card's animated sprite material asynchronously; with no asset bundle info the
		/// unit keeps no sprite.
		/// </summary>
		void LoadDotImage (GameObject go, UserCardStructure card)
		{		
			Models.CardStructure ucardCard = card.Card;
			AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;

			if (abInfo == null) return;

			AssetBundleRequestManager<Material> assetrequest = new AssetBundleRequestManager<Material>(abInfo);
			// When loading finishes, the callback starts the wait animation, shifts the sprite's
			// parent by the card's centre offsets and scales it by the unit magnification. A null
			// material does nothing.
			assetrequest.SetCallback(((material) => {
				if (material == null) return;
				GameObject partsObj = go.transform.FindChild("dot/Parent/Sprite").gameObject;
				SetUISpriteAnimation(partsObj, material, abInfo, 5, "wait");
				Vector3 pos = partsObj.transform.parent.localPosition;
				pos.x += (float)(ucardCard.MoveSetting.CenterPositionX);
				pos.y += (float)(ucardCard.MoveSetting.CenterPositionY);
				partsObj.transform.parent.localPosition = pos;
				partsObj.SetActive(true);
				partsObj.transform.parent.localScale = new Vector3((float)(ucardCard.MoveSetting.UnitMagnification),
				                                                (float)(ucardCard.MoveSetting.UnitMagnification), 1);
			}));
			// The load runs as a coroutine on G.Instance rather than on this component.
			G.Instance.StartCoroutine(assetrequest.Load());
		}
		
		/// <summary>
		/// Fills only the name and comment labels with the time estimate; the card and helper
		/// arguments are not read. Hours are floored and minutes padded to two digits, so 96
		/// minutes shows as "1時間36分".
		/// </summary>
		void setMagiaBreakParams(GameObject go, UserCardStructure card, CachedUserStructure f) {
			GameObject nameObj = go.transform.FindChild("Magiabreak/name").gameObject;
			GameObject commentObj = go.transform.FindChild("Magiabreak/comment").gameObject;
			UpdateText(nameObj, "推定遠征時間");

			var required = EstimateTimeRequired();
			var hours = (int)Math.Floor(required.TotalHours);
			string text = string.Format("{0}時間{1:D2}分", hours, required.Minutes);
			UpdateText(commentObj, text);
		}
		
		/// <summary>
		/// Unity's Destroy takes effect at the end of the frame, so the children stay in place and
		/// index i remains valid during this loop.
		/// </summary>
		void destroyDeckItems() {
			int cnt = UIInner.transform.childCount;
			for (int i = 0; i < cnt; i++) {
				Destroy (UIInner.transform.GetChild (i).gameObject);
			}
		}
		
		/// <summary>
		/// Adds one list entry per deck item, each wired to goSelectItem.
		/// </summary>
		void setDeckItems() {
			UserItemDeckStructure deckItems = user.St.GetItemDeck();
			int cnt = 0;
			foreach (DeckItemStructure item in deckItems.Items()) {
				//クエストスライド
				GameObject instance = GetInstantiate(DeckItemPrefab);
				int index = listViewController.AddListGameObject(instance);
				C.UItem.Object.DeckItemObject itemObj = instance.GetComponent<C.UItem.Object.DeckItemObject>();
				itemObj.SetPosition(index, listViewController);
				itemObj.Init(item);
				itemObj.UpdateView();
				SetButtonEvent(itemObj.gameObject, "OnClick", base.gameObject, "goSelectItem", true);
				cnt++;
			}
		}
		
		/// <summary>
		/// Stores a new UpdateDeck that points back to this scene and makes the shown deck current.
		/// When the player returns, AfterInit finds the stored UpdateDeck and reads the index back
		/// from CurrentDeckKey.
		/// </summary>
		private void onClickBtnPTEdit() {
			updateDeck = new UpdateDeck();
			updateDeck.Init();
			updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
			updateDeck.RedirectScene = "ExpeditionConfirm";
			if(user.St.CurrentDeckKey != deck.Id) {
				user.St.UpdateCurrentDeckKey(deck.Id);
			}
			
			G.Instance.StartCoroutine(ChangeScene("UcardOrganize", "default"));
		}
		
		void goSelectItem (GameObject go) {
			G.Instance.StartCoroutine(goSelectItemExecute(go));
		}
		
		/// <summary>
		/// Any pending deck update has to be sent first, because writing updateDeckItem replaces
		/// updateDeck in the shared slot.
		/// </summary>
		IEnumerator goSelectItemExecute (GameObject go) {
			yield return G.Instance.StartCoroutine(ProcessUpdateDeckBeforeSceneChange());
			updateDeckItem = new UpdateDeckItem();
			updateDeckItem.Init();
			updateDeckItem.SelectedPosition = go.GetComponent<C.UItem.Object.DeckItemObject>().Position;
			updateDeckItem.RedirectScene = "QuestConfirm";
			yield return G.Instance.StartCoroutine(ChangeScene("UItemOrganize", "default"));
		}

		/// <summary>
		/// Raises OnBeforeSceneChange and lowers it on every path. When a request is processed, it
		/// is lowered inside the result callback, after updateDeck has been cleared.
		/// </summary>
		IEnumerator ProcessUpdateDeckBeforeSceneChange()
		{
			SceneChangeManager.Instance.OnBeforeSceneChange = true;
			
			if (updateDeck != null) {
				if ( updateDeck.ShouldProcess() ) {
					yield return StartCoroutine(updateDeck.Process(result => {
						updateDeck.Init();
						updateDeck = null; // シーン遷移する前にnullにしないとあかん、依存してるところがあるので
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

		/// <summary>
		/// Three checks run in order, and each one shows a popup and stops: the deck must not share
		/// cards with another deck, it must not already be on an expedition, and none of its cards
		/// may already be on one. Empty positions are skipped.
		/// </summary>
		public void onClickBtnSubmit (GameObject go)
		{
			if (!user.St.IsIndependentDeck(deck.Id)) {
				PopupArea.Instance.Show(FormatText.DECK_CONTAINS_OTHER_DECK_CARD);
				return;
			}
			if (user.St.HasDeckGoneToExpedition(deck.Id)) {
				PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
				return;
			}
			var ids = user.St.GetCardIdsOnExpedition();
			List<UserCardStructure> ucards = deck.Ucards();
			if (ucards.Exists(card => {
				if(card == null) return false;
				return ids.Contains(card.Id);
			})) {
				PopupArea.Instance.Show(FormatText.DECK_CONTAINS_GONE_UCARD);
				return;
			}
			
			// TouchGuard blocks input until StartQuest changes scene, or until hideTouchGuard runs
			// on failure.
			G.Instance.Storage.Set("QuestSelectedDeck", deck); // 出撃デッキを保存
			TouchGuard.SetActive(true);
			G.Instance.StartCoroutine(StartQuest());
		}

		private string questSubmitVoice()
		{
			// Random.Range with int arguments excludes its upper bound, so each of the five voice
			// ids can be picked.
			List<string> voices = new List<string>{ "31","41","44","89","639"};
			int nRandIndex = UnityEngine.Random.Range(0, voices.Count);
			return voices[nRandIndex];
		}

		private void hideTouchGuard()
		{
			TouchGuard.SetActive(false);
		}
		
		private void recRecoveryQuestPt ()
		{
			updateHeaderView ();	
		}
		
		/// <summary>
		/// Starts the expedition on the server, plays a cut-in for each deck card, waits a total of
		/// about 4 seconds, then moves to ExpeditionIndex.
		/// </summary>
		public IEnumerator StartQuest ()
		{
			
			ExpeditionQuestStart questStart = new ExpeditionQuestStart();
			questStart.Init();
			questStart.St.QuestKey = quest.Id;
			questStart.St.SelectDeckKey = deck.Id;

			// 遠征開始
			bool requestEnd = false;
			yield return G.Instance.StartCoroutine(questStart.Process(result => {
				requestEnd = true;
				// On failure, error code 1001 shows the message and returns to ExpeditionShow when
				// the popup closes; any other code only shows the message.
				if(!result) {
					hideTouchGuard();
					var statusCode = questStart.St.Error.ErrorCode;
					if(statusCode == 1001) {
						PopupArea.Instance.Show(questStart.St.Error.Message, () => goBack());
					} else {
						PopupArea.Instance.Show(questStart.St.Error.Message);
					}
				}
			}));
			// Waits until the callback has actually run, even if Process finished first.
			while(!requestEnd) {
				yield return null;
			}

			// Success is judged by Error being null, so any error stops here before the cut-ins.
			if(questStart.St.Error != null) {
				yield break;
			}

			// カットイン表示
			var cutins = new List<ExpeditionCutin>();
			GameObject cutin = transform.parent.FindChild("ExpeditionCutin").gameObject;
			Vector3 moveAmount = new Vector3(-320,0,0);
			int numUcard = deck.UcardCount;
			// Centres the cut-ins vertically 80 units apart. With 4 cards, topY is 120 and the
			// rows sit at 120, 40, -40 and -120. numUcard comes from UcardCount, while index
			// counts only non-null cards with card data.
			float topY = 40 * (numUcard - 1);
			int index = 0;
			foreach(UserCardStructure ucard in deck.Ucards()) {
				if(ucard == null)
					continue;
				var card = ucard.Card;
				if(card == null)
					continue;
				GameObject go = GetInstantiate(cutin);
				var behaviour = go.GetComponent<ExpeditionCutin>();
				behaviour.Init(card, transform.parent, new Vector3(320, topY - 80 * index, -300));
				// Each cut-in enters 0.2 s after the previous one.
				behaviour.DelayTime0 = 0.2f * index;
				behaviour.MoveAmount0 = moveAmount;
				behaviour.MoveTime0 = 0.1f;
				behaviour.DelayTime1 = 1f;
				behaviour.MoveAmount1 = moveAmount;
				behaviour.MoveTime1 = 0.1f;
				behaviour.LoadImage();
				cutins.Add(behaviour);
				index++;
			}
			// カットイン画像がすべてロードできるのを待つ
			while(cutins.Exists(c => !c.DoesLoadComplete())) {
				yield return null;
			}
			cutins.ForEach(c => c.StartCutin());
			G.Instance.StartCoroutine(SoundManager.Instance.FadeOutBGM());
			// 遠征開始ボイス再生
			var sound = SoundManager.Instance;
			sound.PlayStoryVoice(questSubmitVoice());
			sound.PlaySE("Jingle001");
			// With 4 cards the first wait is 1.8 s and the second 2.2 s, 4 s in total. From 10
			// cards upward the first wait is 3 s or more, and the second is held at 1 s.
			float waitTimeFirst = 0.2f * (numUcard - 1) + 1.2f;
			yield return new WaitForSeconds(waitTimeFirst);
			// カットイン終わったので遠征画面へ移動 (ワープ中みたいな画面が出る)
			float waitTimeSecond = 4.0f - waitTimeFirst;
			if(waitTimeSecond < 1f)
				waitTimeSecond = 1f;
			showWaitPop();
			yield return new WaitForSeconds(waitTimeSecond);
			yield return G.Instance.StartCoroutine(ChangeScene("ExpeditionIndex", "showTips"));
		}
		
		void showSkillRestrictionPop() {

		}
		
		/// <summary>
		/// Copies the current deck's leader sprite into the departure popup. This depends on
		/// carousel pages named by index and on the "Leader" name set in setUnitPosition. Indexes
		/// outside 0..7 skip the sprite.
		/// </summary>
		void showWaitPop() {
			WaitGaugePop.SetActive(true);
			int idx = int.Parse(deck.Id) - 1;
			if (idx >= 0 && idx < MAX_LIST_ITEMS) {
				Transform t = UiGrid.transform.FindChild(idx.ToString()).FindChild("Leader");
				GameObject go = GetInstantiate(t.FindChild("dot/Parent").gameObject);
				// Position and scale are read before reparenting and set again afterwards, so the
				// copy keeps its original local layout.
				Vector3 pos = go.transform.localPosition;
				Vector3 scale = go.transform.localScale;
				go.transform.parent = WaitGaugePop.transform.FindChild("dot");
				go.transform.localPosition = pos;
				go.transform.localScale = scale;
			}
			UILabel label = WaitGaugePop.transform.FindChild("text/stmn").GetComponent<UILabel>();
			if(label != null) {
				label.text = string.Format(FormatText.EXPEDITION_DEPARTURE, deck.Id);
			}
			WaitGaugePop.GetComponent<TweenAlpha>().enabled = true;
			WaitGaugePop.GetComponent<TweenScale>().enabled = true;
		}
		
		void updateQuestPt (float val) {
			UILabel questPt = WaitGaugePop.transform.FindChild("text/val").GetComponent<UILabel>();
			int curPt = (int)Math.Round(val);
			// The square-bracket codes are NGUI colour tags; the deducted amount is always shown
			// as 0.
			questPt.text = string.Format("{0}/{1}([ff2424]-{2}[ffffff])", curPt, user.St.MaxQuestPt, 0);
		}

		public void goBack()
		{
			G.Instance.StartCoroutine(ChangeScene("ExpeditionShow", "default"));
		}

		/// <summary>
		/// Slides every panel out. Only the bottom button's tween calls ChangeSceneQuest with
		/// "ExpeditionShow", so the scene changes after the animation.
		/// </summary>
		public void goBackPage() // 画面表示部分をバックさせるときに使う
		{
			SoundManager.Instance.PlaySE("SE011");
			viewNonMainParty (false);
			MoveToTop(goConfirmHeader, "", "", 0, 120, 0, 0.4f);
			MoveToLeft(UseStamina, "", "", -330, 0, 0, 0.4f);
			MoveToTop(StatusWindow, "", "", 0, 140, 0, 0.4f);
			MoveToLeft(FlickMenuGo, "", "", -330, 0, 0, 0.4f);
			MoveToLeft(myMagiaBreakPanel, "", "", -330, 0, 0, 0.4f);
			MoveToRight(friendMagiaBreakPanel, "", "", 330, 0, 0, 0.4f);
			MoveToRight(PartyEditBtn, "", "", 330, (int)PartyEditBtn.transform.localPosition.y, 0, 0.4f);
			var cobj = goConfirmMain.transform.FindChild("Contents/RewardObjects");
			if(cobj != null) {
				MoveToRight(cobj.gameObject, "", "", 330, (int)cobj.localPosition.y, 0, 0.4f);
			}
			MoveToBottom(goConfirmButton, "ChangeSceneQuest", "ExpeditionShow", 0, -120, 0, 0.4f);
		}

		/// <summary>
		/// Same exit animation as goBackPage without the reward objects, and it ends in
		/// QuestHelper.
		/// </summary>
		public void BackRaidScene () // レイドに遷移するとき
		{
			viewNonMainParty (false);
			MoveToTop(goConfirmHeader, "", "", 0, 120, 0, 0.4f);
			MoveToLeft(UseStamina, "", "", -330, 0, 0, 0.4f);
			MoveToTop(StatusWindow, "", "", 0, 140, 0, 0.4f);
			MoveToLeft(FlickMenuGo, "", "", -330, 0, 0, 0.4f);
			MoveToLeft(myMagiaBreakPanel, "", "", -330, 0, 0, 0.4f);
			MoveToRight(friendMagiaBreakPanel, "", "", 330, 0, 0, 0.4f);
			MoveToRight(PartyEditBtn, "", "", 330, 0, 0, 0.4f);
			MoveToBottom(goConfirmButton, "ChangeSceneQuest", "QuestHelper", 0, -120, 0, 0.4f);
		}
		
		void ChangeSceneQuest(string sceneName) {
			G.Instance.StartCoroutine(ChangeScene(sceneName, ""));
		}

		public void endStartMove ()
		{
			viewNonMainParty (true);
		}
		
		/// <summary>
		/// Hides or shows every carousel page except the current deck's by setting its scale to
		/// zero or one; the objects stay active.
		/// </summary>
		void viewNonMainParty (bool view)
		{
			int cnt = UiGrid.transform.childCount;
			int ind = int.Parse (deck.Id) - 1;
			for (int i = 0; i < cnt; i++) {
				if (ind != i) {
					Transform go = UiGrid.transform.GetChild (i);
					if (view) {
						go.localScale = new Vector3 (1f, 1f, 1f);
					} else {
						go.localScale = new Vector3 (0f, 0f, 0f);
					}
				}
			}
		}
		
		/// <summary>
		/// Records the press position in world space, to be compared on release.
		/// </summary>
		public void TouchStart () {
			Vector3 vec = Input.mousePosition;
			touchPosition = Camera.main.ScreenToWorldPoint(vec);
		}
		
		/// <summary>
		/// A horizontal move of more than 0.2 world units counts as a swipe. Dragging left calls
		/// moveViewDeckLeft, which moves to the next deck (param +1). Releases during an active
		/// tween are ignored.
		/// </summary>
		public void TouchRemove () {
			if (clickDeck_ok) {
				Vector3 vec = Input.mousePosition;
				
				touchRemovePosition = Camera.main.ScreenToWorldPoint(vec);
				
				if(touchPosition.x - 0.2f> touchRemovePosition.x){
					moveViewDeckLeft();
				}
				if(touchPosition.x + 0.2f < touchRemovePosition.x){
					moveViewDeckRight();
				}
			}
		}
		
		public void moveViewDeckRight(){
			deckMove (-1);
		}
		
		public void moveViewDeckLeft(){
			deckMove (1);
		}
		
		/// <summary>
		/// ind is the target slot. couterUp still uses the old deck here, so couterUp(param) equals
		/// ind. Only the new page and the old page are tweened; every other page is placed at its
		/// resting offset and hidden at once.
		/// </summary>
		private void deckMove (int param)
		{
			if (clickDeck_ok) {
				clickDeck_ok = false;
				int ind = couterUp (param);
				// Needs at least MAX_LIST_ITEMS children in both UiGrid and UIPager.
				for (int i = 0; i < MAX_LIST_ITEMS; i++) {
					GameObject go = UiGrid.transform.GetChild (i).gameObject;
					int ii = i;

					bool flg2 = false;
					bool flg = true;
					float vec = 320*param;
					if(couterUp(1*param) == ii){
						vec = 0;
						flg = true;
						flg2 = true;
					}else if(couterUp(2*param) == ii){
						vec = -320*param;
						flg = false;
					}else if(couterUp(3*param) == ii){
						vec = 320*2*param;
						flg = false;
					}else if(couterUp(4*param) == ii){
						vec = 320*3*param;
						flg = false;
					}else if(couterUp(5*param) == ii){
						vec = 320*4*param;
						flg = false;
					}else if(couterUp(6*param) == ii){
						vec = 320*5*param;
						flg = false;
					}else if(couterUp(7*param) == ii){
						vec = 320*6*param;
						flg = false;
					}else if(couterUp(0) == ii){
						vec = -320*param;
					}

					Vector3 nowMove = go.transform.localPosition;
					if (flg) {
						var speed = 0.25f;

						// Tweened pages start 320*param further along, so each slides one page
						// width into place.
						nowMove.x = vec + 320*param;
						go.transform.localPosition=nowMove;
						Hashtable ht = new Hashtable();
						ht.Add ("x", vec);
						ht.Add ("islocal", true);
						ht.Add ("time", speed);
						ht.Add ("delay",0.05f);
						ht.Add ("oncomplete", "changeOK");
						ht.Add ("oncompletetarget", gameObject);
						
						// The incoming page passes -1 so it stays visible; the outgoing page
						// passes its index so changeOK hides it.
						if(flg2){
							ht.Add ("oncompleteparams", -1);
						}else{
							ht.Add ("oncompleteparams", ii);
						}
						iTween.MoveTo (go, ht);
						go.SetActive (true);
					} else {
						nowMove.x = vec;
						go.transform.localPosition=nowMove;
						go.SetActive (false);
					}
					
					//ページャ
					Transform page = UIPager.transform.GetChild(ii);
					UISprite up = page.GetComponent<UISprite>();
					if (ind == ii) {
						up.spriteName = "IconPager_Point";
					} else {
						up.spriteName = "IconPager_Frame";
					}
				}
				SoundManager.Instance.PlaySE("SE012");
				// Requires allDecks to have an entry at ind.
				UserBattleDeckStructure nDeck = allDecks[ind];
				// Only a real change updates the current deck key, the time estimate and the
				// pending UpdateDeck.
				if (deck.Id != nDeck.Id) {
					deck = nDeck;
					user.St.UpdateCurrentDeckKey(deck.Id);
					int ind2 = int.Parse(deck.Id) - 1;
					if (deck.IsRaidDeck()) {
						ind2 = 0; // ボス戦デッキのリーダーが表示されるように
					}
					setMagiaBreakParams(myMagiaBreakPanel, LeaderUcards[ind2], null);
					updateDeck.updateRequestData();
					updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
				}
				// The party number label is refreshed even when the deck did not change.
				GameObject partyNum = myMagiaBreakPanel.transform.FindChild("Magiabreak/party_no").gameObject;
				partyNum.GetComponent<UILabel>().text = "パーティ" + deck.Id;
			}
		}

		// 所要時間の計算
		private static double EstimateLevelFactor(int questLevel, int cardLevel)
		{
			// Linear in the level gap quest minus card. For quest 30 and card 40, the gap is -10;
			// with a factor of 0.02 the result is 0.8. No clamp is applied here; only the final
			// time is clamped, in EstimateTimeRequired.
			double levelOverStrong = G.Instance.DataThird.St.TimeFactorLevelOver;
			double levelOverWeak = G.Instance.DataThird.St.TimeFactorLevelUnder;
			double factor = 1.0;
			double diff = (double)questLevel - (double)cardLevel;
			if (diff < 0.0) { // カードのレベルがクエストのレベルより高い場合
				factor = 1.0 + (diff * levelOverStrong);
			} else {
				factor = 1.0 + (diff * levelOverWeak);
			}
			return factor;
		}
		/// <summary>
		/// Fire beats earth, earth beats thunder, thunder beats water and water beats fire. A card
		/// gets the strong factor against the type it beats and the weak factor against the type
		/// that beats it. Ja and ha get only the strong factor, against each other. Every other
		/// pair gives 1.0.
		/// </summary>
		private static double EstimateTypeFactor(string questType, string cardType)
		{
			double typeStrong = G.Instance.DataThird.St.TimeFactorTypeStrong;
			double typeWeak = G.Instance.DataThird.St.TimeFactorTypeWeak;
			double factor = 1.0;
			if (cardType == "fire") {
				if (questType == "earth") {
					factor = typeStrong;
				} else if (questType == "water") {
					factor = typeWeak;
				}
			} else if (cardType == "water") {
				if (questType == "fire") {
					factor = typeStrong;
				} else if (questType == "thunder") {
					factor = typeWeak;
				}
			} else if (cardType == "thunder") {
				if (questType == "water") {
					factor = typeStrong;
				} else if (questType == "earth") {
					factor = typeWeak;
				}
			} else if (cardType == "earth") {
				if (questType == "thunder") {
					factor = typeStrong;
				} else if (questType == "fire") {
					factor = typeWeak;
				}
			} else if (cardType == "ja") {
				if (questType == "ha") {
					factor = typeStrong;
				}
			} else if (cardType == "ha") {
				if (questType == "ja") {
					factor = typeStrong;
				}
			}
			return factor;
		}

		/// <summary>
		/// Multiplies the level and type factors of every deck position. An empty position counts
		/// as level 1 with the weak type factor.
		/// </summary>
		TimeSpan EstimateTimeRequired()
		{
			double totalFactor = 1.0;

			var ucards = deck.Ucards();
			foreach(var ucard in ucards) {
				double levelFactor = 1.0;
				double typeFactor = 1.0;
				if(ucard == null) {
					levelFactor = EstimateLevelFactor(quest.Level, 1);
					typeFactor = G.Instance.DataThird.St.TimeFactorTypeWeak;
				} else {
					levelFactor = EstimateLevelFactor(quest.Level, ucard.Level);
					typeFactor = EstimateTypeFactor(quest.EnemyType, ucard.Card.Type.KeyName);
				}
				totalFactor *= levelFactor * typeFactor;
			}
			// Rounded up and clamped to the quest's minimum and maximum. With base 100 and factors
			// 0.8 and 1.2, the result is 96, which the TimeSpan takes as its minutes argument.
			int seconds = (int)Math.Ceiling(quest.BaseTimeRequired * totalFactor);
			if(seconds > quest.MaxTimeRequired) {
				seconds = quest.MaxTimeRequired;
			} else if(seconds < quest.MinTimeRequired) {
				seconds = quest.MinTimeRequired;
			}
			return new TimeSpan(0, seconds, 0);
		}

		/// <summary>
		/// Called by iTween when a tween completes. Re-enables swiping and hides the outgoing page;
		/// -1 marks the incoming page, which stays visible.
		/// </summary>
		private void changeOK(int index) {
			clickDeck_ok = true;
			if (index != -1) {
				GameObject go = UiGrid.transform.GetChild (index).gameObject;
				go.SetActive (false);
			}
		}
		
		/// <summary>
		/// Wraps the current index plus val into 0..7. From index 0, val -1 gives 7; from index 7,
		/// val 1 gives 0.
		/// </summary>
		private int couterUp (int val) {
			int ind = int.Parse (deck.Id) - 1;
			var ind2 = ind + val;
			if (ind2 < 0) {
				ind2 = MAX_LIST_ITEMS + ind2;
			} else {
				ind2 = ind2 % MAX_LIST_ITEMS;
			}
			return ind2;
		}
		
		/// <summary>
		/// Adds press and release handlers that route to TouchStart and TouchRemove, which makes
		/// the object swipeable.
		/// </summary>
		private void addBtnMsgTouch(GameObject go)
		{
			UIButtonMessage tBtn1 = go.AddComponent<UIButtonMessage>();
			tBtn1.target = base.gameObject;
			tBtn1.functionName = "TouchStart";
			tBtn1.trigger = UIButtonMessage.Trigger.OnPress;
			
			UIButtonMessage tBtn2 = go.AddComponent<UIButtonMessage>();
			tBtn2.target = base.gameObject;
			tBtn2.functionName = "TouchRemove";
			tBtn2.trigger = UIButtonMessage.Trigger.OnRelease;
		}
	}
}
