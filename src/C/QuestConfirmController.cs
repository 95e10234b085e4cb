/*
 * Runs the confirm screen shown before a quest, PvP match or raid boss battle starts. AfterInit
 * reads the selected quest, helper and raid battle from Singleton<G>.Instance.Storage, picks the
 * current party deck and builds a row of party pages under UiGrid, each with unit dots, a pager
 * dot and a leader skill panel. deckMove slides those pages on a swipe and keeps deck, the stored
 * current-deck key and the pending UpdateDeck request in step. Submit checks expedition and depart
 * restrictions, then StartQuest, StartPvP or StartRaidBoss sends a request and changes scene.
 * IsTransiting and TouchGuard keep a second start or transition from running at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Models;
using Utility.Server;
using C.Object;
using C.UItem.Object;
using System.Linq;
using C.Quest.PageObject;

namespace C
{
    /// <summary>
    /// AfterInit and OnUpdate override drataLorSceneBehaviour hooks. prefabNames lists what
    /// loadPrefabs makes available to getPrefab.
    /// </summary>
    public class QuestConfirmController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Length of LeaderUcards and the modulus that folds raid deck ids onto page indexes 0..7.
		/// For example, a deck Id of "9" gives (9 - 1) % 8 = 0.
		/// </summary>
		const int MAX_NORMALLY_PARTY_NUM = 8;

		/// <summary>
		/// Each child is one pager dot, matched to pages by child index. Raid mode hides children 6
		/// and 7 because it shows only six pages.
		/// </summary>
		public GameObject UIPager;
		/// <summary>
		/// Each child is one party page. setDecks and deckMove look pages up by child index, and
		/// showWaitPop looks them up by a name equal to that index.
		/// </summary>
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

		public GameObject RaidDeckBG;

		//タッチガード
		public GameObject TouchGuard;

		/// <summary>
		/// Created only in raid mode by AfterInit. Its BtnBack child is wired to BackRaidScene.
		/// </summary>
		private GameObject raidHeader;

		public User user;
		private List<UserBattleDeckStructure> allDecks;
		private CachedUserStructure friend;
		private QuestStructure quest;
		private RaidBossBattleStructure raidBb;
		public UserBattleDeckStructure deck;
		public GameObject DeckItemPrefab;
		public GameObject QuestDeckPrefab;
		public GameObject UnitObject;

		/// <summary>
		/// Set by setHelperType from friend.IsFriend and used there to pick the "Friend" or
		/// "Helper" frame sprite.
		/// </summary>
		private bool FhelperFlag = false;

		public TableListViewController deckListViewController;
		public TableListViewController listViewController;

		public GameObject subTutorialObj;

        public GameObject PvPAttackPointIndicator;


        /// <summary>
        /// The raid header prefab must be listed here so that getPrefab in AfterInit can find it
        /// after loadPrefabs runs.
        /// </summary>
        public override List<string> prefabNames {
            get {
                return new List<string>() { 
					"Prefab/RaidBoss/CommonParts/RaidBossHeaderView"
                };
            }
        }

		/// <summary>
		/// Holds the leader card of each page, indexed by page. setDecks fills it, and a page whose
		/// deck has no leader keeps null. deckMove reads it to refresh the leader skill panel
		/// without rebuilding pages.
		/// </summary>
		UserCardStructure[] LeaderUcards = new UserCardStructure[MAX_NORMALLY_PARTY_NUM];

		/// <summary>
		/// Number of pages that swiping cycles through: 8 normally, 6 in raid mode (set in
		/// AfterInit). It is the modulus in setDecks, couterUp and the deckMove loop.
		/// </summary>
		private int MAX_LIST_ITEMS = 8;

		/// <summary>
		/// updateDeckItem and updateDeck share one Storage key, so assigning either replaces the
		/// other. Because of the "as" cast, each getter returns null while the other type is
		/// stored.
		/// </summary>
		private UpdateDeckItem updateDeckItem {
			get {
				return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeckItem;
			}
			set {
				Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
			}
		}

		private UpdateDeck updateDeck {
			get {
				return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck;
			}
			set {
				Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
			}
		}

		/// <summary>
		/// Returns false when the "IsSceneOfRaid" key is absent. Otherwise it unboxes the stored
		/// value as bool.
		/// </summary>
		public bool IsSceneOfRaid {
			get { 
				if (Singleton<G>.Instance.Storage.Get("IsSceneOfRaid") == null) {
					return false;
				}
				return (bool)Singleton<G>.Instance.Storage.Get("IsSceneOfRaid");
			}
		}

		/// <summary>
		/// In raid mode this holds the normal deck key read from PlayerPrefs in AfterInit, so
		/// OnDestroy can put it back into user.St.CurrentDeckKey.
		/// </summary>
		string currentDeckKey = string.Empty;

		/// <summary>
		/// In raid mode the saved normal key is restored. Otherwise the current deck key is written
		/// to PlayerPrefs "UcardDeckCurrentKey", where a later raid visit reads it in AfterInit.
		/// </summary>
		void OnDestroy()
		{
			if (Singleton<G> .Instance.Storage.Get<bool>("IsSceneOfRaid", false)) {
				user.St.CurrentDeckKey = currentDeckKey;
			} else {
				PlayerPrefs.SetString ("UcardDeckCurrentKey", user.St.CurrentDeckKey);
			}
		}

		void Awake()
		{
		}

		private void initUpdateTargetRef()
		{
			// btn
			SetButtonEvent(this.BtnBack, "OnClick", this.gameObject, "goBackPage");
			// Back goes to goBackPage. The right button, party edit and submit each route to their
			// onClick handler on this object.
			SetButtonEvent(this.BtnRight, "OnClick", this.gameObject, "onClickBtnRight", true);
			SetButtonEvent(this.PartyEditBtn, "OnClick", this.gameObject, "onClickBtnPTEdit", true);
			SetButtonEvent(this.BtnSubmit, "OnClick", this.gameObject, "onClickBtnSubmit", true);
		}

		/// <summary>
		/// レイドボスから戻るボタン.
		/// </summary>
		private void initUpdateRaidTargetRef()
		{
			// The raid header has its own back button, which leaves through BackRaidScene instead
			// of goBackPage.
			SetButtonEvent(this.raidHeader.transform.FindChild("BtnBack").gameObject, "OnClick", this.gameObject, "BackRaidScene", true);
		}

		/**
		 * ダミーコールバック.
		 */
		public void onClickBtnRight(GameObject go)
		{
			this.goBack();
		}

        /// <summary>
        /// Order matters here: the selections are read first, then the deck is chosen, then
        /// setDecks builds the pages, and only then are buttons wired and UpdateView run.
        /// </summary>
        public override void AfterInit ()
		{
            loadPrefabs();

			user = Singleton<G>.Instance.User;
			listViewController = UIInner.GetComponent<TableListViewController>();
			deckListViewController = UiGrid.GetComponent<TableListViewController>();
			// The key "QuestSelectedHeler" is read as stored. StartQuest and StartRaidBoss rely on
			// friend being null when no helper was chosen.
			friend = Singleton<G>.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			quest = Singleton<G>.Instance.Storage.Get("QuestSelectedQuest") as QuestStructure;
			raidBb = Singleton<G>.Instance.Storage.Get("SelectedRaidBossBattle") as RaidBossBattleStructure;

			// With raid data present, raidBb is replaced by the user's copy with the same Id and
			// written back, so StartRaidBoss reads that copy. If neither a quest nor a raid battle
			// is selected, init stops and the scene moves to RaidBossShow.
			if (user.St.RaidBoss != null) {

				if (raidBb != null) {
					raidBb = user.St.RaidBoss.GetRaidBb(raidBb.Id);
					Singleton<G>.Instance.Storage.Set("SelectedRaidBossBattle", raidBb);
				}

				if(quest == null && raidBb == null) {
					Singleton<G>.Instance.StartCoroutine(ChangeScene("RaidBossShow"));
					return;
				}
			} else {
				// クエスト選択してきてね
				if (quest == null) {
					// Without raid data a quest is required, so the screen returns to QuestIndex.
					this.goBack();
					return;
				}
			}


			// Raid mode cycles six pages, so the last two pager dots are hidden to match.
			if (IsSceneOfRaid) {
				currentDeckKey = PlayerPrefs.GetString ("UcardDeckCurrentKey");
				MAX_LIST_ITEMS = 6;
				UIPager.transform.GetChild(7).gameObject.SetActive(false);
				UIPager.transform.GetChild(6).gameObject.SetActive(false);
			} else {
				MAX_LIST_ITEMS = 8;
			}


			// The position of a deck in this list is the page index used everywhere below, and
			// deckMove indexes it directly by page.
			allDecks = user.St.GetAllDecksWithRaidFlg(IsSceneOfRaid);

			// A non-null updateDeck means a deck request is still pending from an editing scene.
			// Its SelectedDeckIndex decides the page shown.
			if (updateDeck != null) {
				if (IsSceneOfRaid) {
					deck = user.St.GetCurrentRaidDeck();
				} else {
					// A stored index at or beyond the first raid deck key minus one is replaced by
					// the current deck's page index, folded modulo 8.
					if (updateDeck.SelectedDeckIndex >= int.Parse (UserBattleDeckStructure.GetDeckType ().RaidDeckKey [0]) - 1) {
						updateDeck.SelectedDeckIndex = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
					}
					// An index of -1 means no selection, so the current deck is used.
					if (updateDeck.SelectedDeckIndex > -1) {
						deck = allDecks [updateDeck.SelectedDeckIndex];
					} else {
						deck = user.St.GetCurrentDeck (true);
					}
				}
			} else {

				if (IsSceneOfRaid) {
					deck = user.St.GetCurrentRaidDeck();
				} else {
					deck = user.St.GetCurrentDeck(true);
				}

				// First visit: a fresh UpdateDeck is stored. In raid mode its index comes from
				// PlayerPrefs "UcardRaidDeckCurrentKey", which must be a numeric string or
				// int.Parse throws. For example, "10" gives (10 - 1) % 8 = 1.
				updateDeck = new UpdateDeck();

				if (IsSceneOfRaid) {
					updateDeck.RaidInit();
					int deckId = int.Parse (PlayerPrefs.GetString ("UcardRaidDeckCurrentKey"));
					updateDeck.SelectedDeckIndex = (deckId - 1) % MAX_NORMALLY_PARTY_NUM;
				} else {
					updateDeck.Init();
					updateDeck.SelectedDeckIndex = int.Parse(deck.Id) - 1;
				}
			}

			// setDecks needs both deck and allDecks assigned, so it must stay after the selection
			// logic above.
			setDecks();

			if (IsSceneOfRaid) {

				// The normal header content is hidden, and the raid header is parented under
				// goConfirmHeader at unit scale.
				goConfirmHeader.transform.FindChild("HeaderInner").gameObject.SetActive(false);
				var raidHeaderPrefab = this.getPrefab("Prefab/RaidBoss/CommonParts/RaidBossHeaderView");
				this.raidHeader = this.GetInstantiate(raidHeaderPrefab);
				this.raidHeader.transform.parent = this.goConfirmHeader.transform;
				this.raidHeader.transform.localPosition = new Vector3(0, 0, -400);
				this.raidHeader.transform.localScale = new Vector3(1, 1, 1);
				this.initUpdateRaidTargetRef();

				// Swaps the submit button artwork from the normal image to the raid image.
				BtnSubmit.transform.FindChild("QuestStartBtn/NormalImage").gameObject.SetActive(false);
				BtnSubmit.transform.FindChild("QuestStartBtn/RaidImage").gameObject.SetActive(true);
			}

			this.initUpdateTargetRef();

			//フリックメニューの初期化
			this.FlickMenuGo.transform.FindChild("FlickBtns").gameObject.SetActive(true);

			// run update
			UpdateView();

			// Arriving from QuestHelper or PvPOpponent plays the slide-in. RaidDeckBG is then
			// activated later, in endStartMove. Any other entry shows RaidDeckBG at once.
			string backSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

			if (backSceneName == "QuestHelper" ||
					backSceneName == "PvPOpponent" ) { 
				this.inSlideFrame ();
			} else{
				RaidDeckBG.SetActive(IsSceneOfRaid);
			}
			// Cleared here. onClickBtnPTEdit sets it to "QuestConfirm" before leaving for party
			// editing.
			updateDeck.RedirectScene = string.Empty;
			if (quest != null) {
				var uQuest = user.St.GetUQuest (quest.Id);
				if (subTutorialObj != null) {
					// A quest whose Id starts with "main1" or "main4" shows subTutorialObj until
					// the matching sub-tutorial key is recorded as completed.
					if (quest.Id.IndexOf("main1") == 0) {
						if (! user.St.CompletedSubtutorialKeys.Contains ("ucard_organize1")) {
							subTutorialObj.SetActive (true);
						}
					} else if (quest.Id.IndexOf ("main4") == 0) {
						if (! user.St.CompletedSubtutorialKeys.Contains ("uitem_organize1")) {
							subTutorialObj.SetActive (true);
						}
					}
				}
			}
		}

		private void inSlideFrame ()
        {
			// Other pages are scaled to zero first, so only the current party is visible while the
			// panels slide in.
			this.viewNonMainParty (false);

			MoveFromTop (this.goConfirmHeader, string.Empty, string.Empty);
			MoveFromLeft (this.UseStamina, string.Empty, string.Empty, 0, -6);
			MoveFromTop (this.StatusWindow, string.Empty, string.Empty, 20, 0);
			MoveFromLeft (this.FlickMenuGo, string.Empty, string.Empty);
			MoveFromLeft (this.myMagiaBreakPanel, string.Empty, string.Empty);
			MoveFromRight (this.friendMagiaBreakPanel, string.Empty, string.Empty);
			MoveFromRight (this.PartyEditBtn, string.Empty, string.Empty, 82, -116);
			// Only the bottom button's move names a completion callback. endStartMove therefore
			// runs once, after that slide finishes.
			MoveFromBottom (this.goConfirmButton, "endStartMove", string.Empty);
		}

		public override void OnUpdate()
		{
			// Skipped until a deck has been chosen.
			if (deck != null) {
				this.detectCurrentDeck();
			}
		}

		// ビュー更新
		public void UpdateView()
		{
			// スタミナがクエストではない
			if (IsSceneOfRaid) {
				// Raid battles show no stamina cost.
				UseStamina.SetActive (false);
			}

			// PvP shows the attack point indicator instead of the stamina and status panels.
			if (quest != null && quest.QuestType == "pvp") {
				UseStamina.SetActive (false);
				StatusWindow.SetActive (false);
                PvPAttackPointIndicator.SetActive(true);
            }
			// The item list is rebuilt by destroying every row and then instantiating one row per
			// item again.
			this.destroyDeckItems();
			this.updateHeaderView();
			this.setDeckItems();
		}

		private void initFlickMenu()
		{

		}

		private void detectCurrentDeck()
		{
		}

		/**
		 * ヘッダー、スタミナAreaを更新
		 */
		private void updateHeaderView()
		{
			// header
			GameObject areaObj = QuestName.transform.FindChild("local").gameObject;
			GameObject headerObj = QuestName.transform.FindChild("Name").gameObject;

			if (quest != null) {
				UpdateText(headerObj, quest.Name);

				AreaStructure area = quest.Area;
				// If the quest has no area, the world name of the user's current main quest is
				// shown instead. If that is also missing, the label is left unchanged.
				if (area != null) {
					UpdateText(areaObj, area.Name);
				} else {
					QuestStructure mainQuest = this.user.St.GetCurrentMainQuest();
					if (mainQuest != null) {
						AreaStructure mainArea = mainQuest.Area;
						if (mainArea != null) {
							UpdateText (areaObj, mainArea.World.Name);
						}
					}
				}

				// stamina
				GameObject uSObj = this.UseStamina.transform.FindChild("value").gameObject;
				// For example, QuestPt 10 is shown as "-10".
				UpdateText(uSObj, string.Format("-{0}", quest.QuestPt));
			} else {
			}

			// The status window is refreshed only while active. In PvP, UpdateView has already
			// deactivated it before calling this.
			if (this.StatusWindow.activeSelf) {
				MinStatusWindowObject sObj = StatusWindow.GetComponent<MinStatusWindowObject>();
				sObj.Init(user.St);
				sObj.UpdateView();	
			}
		}

		/*
		 * ユニットオブジェクトデッキの設定
		 */
		public void setDecks()
		{
			Transform deckTfm = UiGrid.transform;

			GameObject tObj = this.myMagiaBreakPanel.transform.FindChild("Magiabreak/party_no").gameObject;
			if (IsSceneOfRaid) {
				// Raid decks show their Id modulo 8, so deck Id 9 is labelled "パーティ1". Normal
				// decks show the Id unchanged.
				tObj.GetComponent<UILabel>().text = "パーティ" + (int.Parse (deck.Id) % 8);
			} else {
				tObj.GetComponent<UILabel>().text = "パーティ" + deck.Id;
			}

			int pos = 0;
			// 自身のデッキポジを取得

			if (IsSceneOfRaid) {
				// pos is the page index of the selected deck. Raid ids are folded with (Id - 1) %
				// 8, and normal ids just subtract one.
				pos = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
			} else {
				pos = int.Parse(deck.Id) - 1;
			}

			Vector3 zeropos = new Vector3(0, 0, 0);
			Vector3 sizeOne = new Vector3(1, 1, 1);
			int ObjectCount = deckTfm.childCount;

			// Decks beyond the number of UiGrid children get no page and no leader entry.
			for (int i = 0; i < allDecks.Count; i++) {
				UserBattleDeckStructure udeck = allDecks[i];

				if (i < ObjectCount) {
					Transform deckChild = deckTfm.GetChild(i);
					float DeckObjectPosX = 0;

					// The selected page keeps x = 0 and the next five pages in wrap order sit 320
					// apart to the right. With six raid pages every other page is covered, so none
					// sits on the left.
					if (IsSceneOfRaid) {
						// いいわけねー。。パーティが6になったモン
						if ((pos + 1) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 320;
						} else if ((pos + 2) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 640;
						} else if ((pos + 3) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 960;
						} else if ((pos + 4) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 1280;
						} else if ((pos + 5) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 1600;
						}

					} else {
						// With eight pages, the seventh page after pos wraps to x = -320, just
						// left of centre. For example, with pos = 2, page 3 is at 320, page 1 at
						// -320 and page 2 at 0.
						if ((pos + 1) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 320;
						} else if ((pos + 2) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 640;
						} else if ((pos + 3) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 960;
						} else if ((pos + 4) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 1280;
						} else if ((pos + 5) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 1600;
						} else if ((pos + 6) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = 1920;
						} else if ((pos + 7) % MAX_LIST_ITEMS == i) {
							DeckObjectPosX = -320;
						}
					}

					Vector3 flickPos = new Vector3(DeckObjectPosX, 0, 0);
					deckChild.localPosition = flickPos;

					// unitObject
					int index = 0;
					this.LeaderUcards [i] = null;
					// Each deck page gets five slot objects. Filled slots show the card, and empty
					// slots keep only a grey frame.
					for (int j = 0; j < 5; j ++) {
						GameObject unit = GetInstantiate(UnitObject);

						if (udeck.IsPositioned (j)) {
							unit.SetActive(true);
							unit.transform.parent = deckChild;
							unit.transform.localPosition = zeropos;
							unit.transform.localScale = sizeOne;

							UserCardStructure card = udeck.GetUcardByPosKey (j);
							bool isLeader = udeck.IsLeaderUcard (card);
							// index counts only non-leader slots, empty ones included. Leaders are
							// placed separately and do not advance it.
							index = this.UnitSetting (index, unit, card, isLeader);
							if (isLeader) {
								this.LeaderUcards [i] = card;
							}
						} else {
							unit.SetActive(true);
							unit.transform.parent = deckChild;
							unit.transform.localPosition = zeropos;
							unit.transform.localScale = sizeOne;
							index = this.UnitSetting (index, unit, null, false);

							for (int k = 0; k < unit.transform.childCount; k++) {
								GameObject childObj = unit.transform.GetChild(k).gameObject;
								// In an empty slot, every child whose name does not start with
								// "frame" is hidden, and the frame is tinted grey.
								if(childObj.name.IndexOf("frame") != 0){
									childObj.SetActive(false);
								} else {
									UISprite sprite2 = childObj.GetComponent<UISprite>(); // frame only
									sprite2.color = new Color(0.5f,0.5f,0.5f);
								}
							}
						}
					}

					// フリックメニューの更新
					Transform pager = UIPager.transform.GetChild(i);
					UISprite pagerSprite = pager.GetComponent<UISprite>();
					// The dot at the selected page gets the point sprite and every other dot gets
					// the frame sprite.
					if (pos == i) {
						pagerSprite.spriteName = "IconPager_Point";
					} else {
						pagerSprite.spriteName = "IconPager_Frame";
					}
				}
			}

			// The left panel always shows the leader skill of the selected page's deck.
			setMagiaBreakParams(myMagiaBreakPanel, LeaderUcards [pos], null);

			// フレンドステータスの記載
			if (friend != null ) {
				// With a helper, the right panel shows the helper leader and its skill. Without
				// one, the panel is greyed out.
				this.setHelperType ();
				friendMagiaBreakPanel.SetActive (true);
				this.setUnitParam(UnitObject, friend.LeaderUcard);
				this.LoadDotImage(UnitObject, friend.LeaderUcard);
				setMagiaBreakParams(friendMagiaBreakPanel, friend.LeaderUcard, friend);
			} else {
				this.GrayOutFriendSpace ();
			}
		}

		/**
		 * ユニットオブジェクトの設定
		 **/
		private int UnitSetting(int ind, GameObject go, UserCardStructure card, bool IsLeader)
		{
			if (card != null) {
				this.setUnitParam(go, card); 
			}
			this.setUnitPosition(ind, go, IsLeader);
			if (card != null) {
				this.LoadDotImage(go, card);
			}
			if (!IsLeader) { // リーダーは特殊処理
				ind++;
			}
			return ind;
		}

		private void setUnitParam(GameObject go, UserCardStructure card)
		{
			// レベル値設定
			GameObject lvlObj = go.transform.FindChild("value").gameObject;
			UpdateText(lvlObj, card.Level.ToString());
			// 属性設定
			GameObject cTypeObj = go.transform.FindChild("Elements").gameObject;
			UISprite cTypeSpr = cTypeObj.GetComponent<UISprite>();
			cTypeSpr.spriteName = card.Card.Type.IconSpriteName;
		}

		private void setUnitPosition(int ind, GameObject go, bool IsLeader)
		{
			Vector3 pos = new Vector3(0, 0, 0);

			if (IsLeader) {
				// The leader takes the top-left spot and is renamed "Leader"; showWaitPop later
				// finds the leader's dot by that name.
				pos.x = -82;
				pos.y = 74;
				go.name = "Leader";
			} else {

				// ッち付けツクリで(´・ω・｀)
				switch (ind) {
				case 0: pos.x = 5; pos.y = 74; break;
				case 1: pos.x = 92; pos.y = 74; break;
				case 2: pos.x = -82; pos.y = -2; break;
				case 3: pos.x = 5; pos.y = -2; break;
				default: break;
				}
			}
			go.transform.localPosition = pos;
		}

		/**
		 * フレンド空白欄にする
		 */
		private void GrayOutFriendSpace()
		{
			GameObject areaObj = this.friendMagiaBreakPanel.transform.FindChild("Magiabreak").gameObject;
			for (int i = 0; i < areaObj.transform.childCount; i++) {
				GameObject childObj = areaObj.transform.GetChild(i).gameObject;
				if (childObj.name.IndexOf("unit") != 0) {
					UISprite sObj = childObj.GetComponent<UISprite>();
					if (sObj != null) {
						sObj.color = new Color(0.5f,0.5f,0.5f);
					}

					UILabel lObj = childObj.GetComponent<UILabel>();
					if (lObj != null) {
						lObj.color = new Color(0.5f,0.5f,0.5f);
					}
				} else {

					for (int j = 0; j < childObj.transform.childCount; j++) {
						GameObject child2Obj = childObj.transform.GetChild(j).gameObject;
						if(child2Obj.name.IndexOf("frame") != 0){
							child2Obj.SetActive(false);
						} else {
							UISprite sprite2 = child2Obj.GetComponent<UISprite>(); // frame only
							sprite2.color = new Color(0.5f,0.5f,0.5f);
						}
					}				
				}
			}
			friendMagiaBreakPanel.SetActive(true);
		}

		private void setHelperType()
		{
			UISprite sObj = this.friendMagiaBreakPanel.transform.FindChild("Magiabreak/friendframe").GetComponent<UISprite>();
			// A friend gets the "Friend" frame sprite and any other helper gets "Helper".
			FhelperFlag = (friend.IsFriend) ? true : false;
			sObj.spriteName = (FhelperFlag) ? "Friend" : "Helper";
		}

		// dotLoad
		private void LoadDotImage(GameObject go, UserCardStructure card) {
			CardStructure ucardCard = card.Card;
			AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
			if (abInfo == null) {
				return;
			}
			AssetBundleRequestManager<Material> manager = new AssetBundleRequestManager<Material>(abInfo);
			manager.SetCallback(
				delegate(Material material) {
				if (material == null) {
					return;
				}
               
                    GameObject uiObj = go.transform.FindChild("dot/Parent/Sprite").gameObject;
                    SetUISpriteAnimation(uiObj, material, abInfo, 5, "wait");
					// The centre offsets are added to the parent's existing local position, not
					// assigned to it. Each completed load therefore shifts the parent again.
					Vector3 parentLPos = uiObj.transform.parent.localPosition;
					parentLPos.x += ucardCard.MoveSetting.CenterPositionX;
					parentLPos.y += ucardCard.MoveSetting.CenterPositionY;
					uiObj.transform.parent.localPosition = parentLPos;
                    uiObj.SetActive(true);
					uiObj.transform.parent.localScale = new Vector3(ucardCard.MoveSetting.UnitMagnification, ucardCard.MoveSetting.UnitMagnification, 1.0f);
               
			});
			Singleton<G>.Instance.StartCoroutine(manager.Load(null, false, true));


		}

		/**
		 * マギアブレイクパラメータの設定
		 */
		private void setMagiaBreakParams(GameObject go, UserCardStructure card, CachedUserStructure f)
		{
			GameObject nameObj = go.transform.FindChild("Magiabreak/name").gameObject;
			GameObject conmmentObj = go.transform.FindChild("Magiabreak/comment").gameObject;
			LeaderCardSkillStructure leaderSkill = card.Card.LeaderSkill;
			if (leaderSkill != null) {
				if (f == null || f != null && f.IsFriend == true) {
					UpdateText(nameObj, leaderSkill.Name);
					UpdateText(conmmentObj, leaderSkill.Desc);
				} else {
					UpdateText(conmmentObj, "[ff0000]フレンドではないため\nマギアブレイクを発動できません");
				}
			} else {
				UpdateText(nameObj, string.Empty);
				UpdateText(conmmentObj, "[ff0000]マギアブレイクを所持していません");
			}
		}

		/**
		 * 選択したデッキの削除
		 */
		private void destroyDeckItems()
		{

			// The child count is read once before the loop starts. Destroy takes effect at the end
			// of the frame in Unity, so indexes stay valid while the loop runs.
			for (int i = (UIInner.transform.childCount), j = 0; j < i; j++) {
					Destroy (this.UIInner.transform.GetChild (j).gameObject);
			}
		}

		/*
		 * 現在選択しているデッキのアイテム設定 2014/12/20
		 */
		private void setDeckItems()
		{
			// This local deck is the user's item deck and hides the party-deck field of the same
			// name.
			UserItemDeckStructure deck = user.St.GetItemDeck();
			int count = 0;
			foreach (DeckItemStructure di in deck.Items()) {
				GameObject dio = this.GetInstantiate(this.DeckItemPrefab);
				// The index returned by the list view becomes the row's Position. goSelectItem
				// later reads it as the selected slot.
				int ii = this.listViewController.AddListGameObject(dio);
				DeckItemObject dObj = dio.GetComponent<DeckItemObject>();
				dObj.SetPosition(ii, this.listViewController);
				dObj.Init(di);
				dObj.UpdateView();
				this.SetButtonEvent(dObj.gameObject, "OnClick", this.gameObject, "goSelectItem", true);
				count++;
			}
		}

		/**
		 * Ucardデッキ編成遷移呼び出し
		 */
		private void onClickBtnPTEdit()
		{
			// A fresh UpdateDeck replaces whatever is stored under the shared key. It records the
			// current page, and RedirectScene brings the editing scene back here.
			updateDeck = new UpdateDeck();
			updateDeck.Init();
			if (IsSceneOfRaid) {
					updateDeck.SelectedDeckIndex = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
					// The raid editing scene gets the deck through PlayerPrefs, and AfterInit
					// reads the same key on the way back.
					PlayerPrefs.SetString ("UcardRaidDeckCurrentKey", deck.Id);
			} else {
				updateDeck.SelectedDeckIndex = int.Parse (deck.Id) - 1;
			}
			updateDeck.RedirectScene = "QuestConfirm";

			// The current deck key is updated only when it differs from the shown deck.
			if (user.St.CurrentDeckKey != deck.Id) {
				user.St.UpdateCurrentDeckKey (deck.Id);
			}

			if (IsSceneOfRaid) {
				Singleton<G> .Instance.StartCoroutine (ChangeScene ("UcardRaidOrganize", "default"));
			} else {
				Singleton<G>.Instance.StartCoroutine(ChangeScene("UcardOrganize", "default"));
			}
		}

		/**
		 * Uitemデッキ編成遷移呼び出し
		 */
		private void goSelectItem( GameObject go )
		{
			Singleton<G>.Instance.StartCoroutine(this.goSelectItemExecute(go));
		}

		/// <summary>
		/// One flag guards item editing, raid, PvP and quest starts. It is reset to false after PvP
		/// or quest request failures and when the quest-point check fails.
		/// </summary>
		private bool IsTransiting = false; // 2重起動防止のため外部化

		IEnumerator goSelectItemExecute(GameObject go)
		{
			if (IsTransiting == true) {
				yield break;
			}
			IsTransiting = true;
			// TouchGuard is shown before any waiting starts, so taps cannot reach other buttons
			// during the transition.
			this.TouchGuard.SetActive(true);

			// The pending deck request must be flushed before updateDeckItem is assigned. Both use
			// the same Storage key, so assigning first would discard the deck change.
			yield return Singleton<G>.Instance.StartCoroutine(this.ProcessUpdateDeckBeforeSceneChange());

			updateDeckItem = new UpdateDeckItem();
			updateDeckItem.Init();
			// The slot index comes from the tapped row's DeckItemObject.
			updateDeckItem.SelectedPosition = go.GetComponent<DeckItemObject>().Position;
			updateDeckItem.RedirectScene = "QuestConfirm";
			yield return Singleton<G>.Instance.StartCoroutine(ChangeScene("UItemOrganize", "default"));
		}


		IEnumerator ProcessUpdateDeckBeforeSceneChange()
		{
			// OnBeforeSceneChange stays true while a deck request is being sent. It is cleared in
			// the request callback, or at once when there is nothing to send.
			SceneChangeManager.Instance.OnBeforeSceneChange = true;

			if (updateDeck != null) {
				if (updateDeck.ShouldProcess())	{
					yield return StartCoroutine(updateDeck.Process((result) => {
						// After processing, the request is reset and removed from Storage, so the
						// next screen sees no pending deck update.
						updateDeck.Init();
						updateDeck = null;
						SceneChangeManager.Instance.OnBeforeSceneChange = false;
					}));
				}	else {
					SceneChangeManager.Instance.OnBeforeSceneChange = false;
				}
			} else {
				SceneChangeManager.Instance.OnBeforeSceneChange = false;
			}
			yield return null;
		}

		bool DeckIsHere ()
		{
			// Blocks departure when the whole deck is away on expedition.
			if (user.St.HasDeckGoneToExpedition (deck.Id)) {
				PopupArea.Instance.Show (FormatText.DECK_HAS_GONE_TO_EXPEDITION, null);
				return false;
			}

			List<string> cardIdsOnExpedition = user.St.GetCardIdsOnExpedition();
			List<UserCardStructure> cards = deck.Ucards ();
			// Empty card slots are skipped. Any remaining card whose Id is in the expedition list
			// blocks departure.
			if (cards.Exists (card => {
				if (card == null) {
					return false;
				}
				return cardIdsOnExpedition.Contains(card.Id);
			})) {
				PopupArea.Instance.Show (FormatText.DECK_CONTAINS_GONE_UCARD, null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// 出撃ボタン決定時
		/// </summary>
		/// <param name="go">Go.</param>
		public void onClickBtnSubmit(GameObject go)
		{
			// An expedition popup has already been shown when this returns false.
			if ( ! DeckIsHere ()) {
				return;
			}

			Singleton<G>.Instance.Storage.Set("QuestSelectedDeck", deck);

			// For a quest with unmet depart restrictions, the summary is shown one restriction per
			// line and nothing starts.
			if (quest != null && ! this.quest.AllDepartRestrictionIsCleared (user.St)) {
				string departRestrictions = this.quest.GetDepartRestrictionSummaryText ("\n");

				PopupArea.Instance.Show (departRestrictions, null);
				return;
			}

			// A selected raid battle takes priority over any quest type.
			if (raidBb != null) {
				//
				// レイド戦処理
				//
				if (IsTransiting == true) {
					return;
				}
				IsTransiting = true;
				this.TouchGuard.SetActive(true);

				Singleton<G>.Instance.Storage.Set("QuestSelectedDeck", deck);
				Singleton<G>.Instance.StartCoroutine(this.StartRaidBoss());
			} else if (quest.QuestType == "pvp") {
				// With no attack points left, the recovery prompt is shown instead of starting the
				// match.
				if (user.St.PvP.EventUser.GetCurrentAttackPt () <= 0) {
					ConfirmRecoverArenaPoint ();
					return;
				}
				if (IsTransiting == true) {
					return;
				}
				IsTransiting = true;
				Singleton<G>.Instance.StartCoroutine(this.StartPvP());

			} else {
				//
				// クエスト処理
				//
				if (user.St.MaxQuestPt < quest.QuestPt) { 
					this.IsTransiting = false;
					PopupArea.Instance.Show(FormatText.NOT_ENOUGH_QUEST_PT, hideTouchGuard);
				} else {
					if (quest.QuestType == "pvp") {
						if (IsTransiting == true) {
							return;
						}
						IsTransiting = true;
						Singleton<G>.Instance.StartCoroutine(this.StartPvP());
					} else {
						if (IsTransiting == true) {
							return;
						}
						IsTransiting = true;
						this.TouchGuard.SetActive(true);

						Singleton<G>.Instance.Storage.Set("QuestSelectedDeck", deck);
						Singleton<G>.Instance.StartCoroutine(this.StartQuest());
					}
				}
			}
		}

		private string questSubmitVoice()
		{
			List<string> sVoice = new List<string>() {"31", "41", "44", "89", "639" };
			// UnityEngine.Random.Range with int arguments excludes the upper bound, so any of the
			// five entries can be picked.
			int ra = UnityEngine.Random.Range(0, sVoice.Count);
			return sVoice[ra];
		}

		/**
		 * closure
		 */
		private void hideTouchGuard()
		{
			this.TouchGuard.SetActive(false);
		}

		/**
		 * 回復後実行
		 */
		private void recRecoveryQuestPt()
		{
			this.updateHeaderView();
		}

		/// <summary>
		/// Starts a PvP match using the deck saved under "QuestSelectedDeck" and the opponent under
		/// "PvPSelectedOpponent", spending one attack point.
		/// </summary>
		public IEnumerator StartPvP()
		{
			this.TouchGuard.SetActive(true);

			// request
            PvPStart pvpStart = new PvPStart();
			var deck = Singleton<G>.Instance.Storage.Get("QuestSelectedDeck") as UserBattleDeckStructure;
				
            var opponentStructure = Singleton<G>.Instance.Storage.Get("PvPSelectedOpponent") as Models.PvPCacheDataOpponentStructure;
            pvpStart.Init();
            pvpStart.St.QuestKey = quest.Id;
            pvpStart.St.SelectDeckKey = deck.Id;
            pvpStart.St.OpponentId = opponentStructure.UserId;
            pvpStart.St.UseAttackPt = 1;

            bool requestEnd = false;
			yield return Singleton<G>.Instance.StartCoroutine(pvpStart.Process((result) => {
					requestEnd = true;
					if (result == false) {
						hideTouchGuard();
						this.IsTransiting = false;

						switch (pvpStart.St.Error.ErrorCode) {
						// Error 1001 returns to QuestIndex after the popup. Other errors just
						// close the popup and stay on this screen.
						case 1001: PopupArea.Instance.Show (pvpStart.St.Error.Message, goBack); break;
						default: PopupArea.Instance.Show (pvpStart.St.Error.Message, null);	break;
						}

					} else {
					}
				}));

			// Waits until the request callback has run before checking the error.
			while (true) {
				if (requestEnd == true) {
					break;
				}
				yield return null;
			}

			// A non-null Error means the failure was already handled in the callback, so nothing
			// else runs.
			if (pvpStart.St.Error != null) {
				yield break;
			}

		    Singleton<G>.Instance.StartCoroutine(SoundManager.Instance.FadeOutBGM ());
			SoundManager.Instance.PlayStoryVoice (this.questSubmitVoice ());
			SoundManager.Instance.PlaySE("Jingle001");

			this.showSkillRestrictionPop();
			this.showWaitPop();
			// The four seconds cover the wait popup, including the 1 s delay and 1.5 s count-down
			// that showWaitPop starts.
			yield return new WaitForSeconds(4f);

			Singleton<G>.Instance.Storage.Set("QuestStageLog", pvpStart.St);
			yield return Singleton<G>.Instance.StartCoroutine(ChangeScene("NewQuestBattle", "showTips"));
		}

		public void ConfirmRecoverArenaPoint()
		{
			// An owned recovery item is offered first. Without one, coin is offered when the user
			// has any. Otherwise only a shortage message is shown.
			ItemStructure arenaRecoverItem = user.St.PvP.BpCureItem;
			var item = user.St.GetUitem (arenaRecoverItem);
			if (item.Num > 0) {
				PopupArea.Instance.Show2 (
					string.Format (FormatText.PVP_POINT_RECOVER_CONFIRM, user.St.PvP.AttackPtName, arenaRecoverItem.Name),
					"回復する", RecoverArenaPointWithItem,
					"しない", null);
			} else if (user.St.Coin > 0) {
				PopupArea.Instance.Show2 (
					string.Format (FormatText.PVP_POINT_RECOVER_CONFIRM, user.St.PvP.AttackPtName, "魔石"),
					"回復する", RecoverArenaPointWithCoin,
					"しない", null);
			} else {
				PopupArea.Instance.Show (string.Format (FormatText.PVP_POINT_IN_SHORT, user.St.PvP.AttackPtName), null);
			}
		}

		public void RecoverArenaPointWithCoin()
		{
			RecoverArenaPoint (0);
		}

		public void RecoverArenaPointWithItem()
		{
			RecoverArenaPoint (1);
		}

		/// <summary>
		/// consumeType is 0 for coin and 1 for the item. The callback ignores the result, so
		/// nothing on screen is refreshed here.
		/// </summary>
		public void RecoverArenaPoint(int consumeType)
		{
			var request = new PvPCureBp();
			request.St.ConsumeType = consumeType;
			StartCoroutine (request.Process (result => {
			}));
		}

		/**
		 * レイドボス戦
		 */
		public IEnumerator StartRaidBoss()
		{
			this.TouchGuard.SetActive(true);

			// request
			RaidBossBattleStructure raidBb = 
				Singleton<G>.Instance.Storage.Get("SelectedRaidBossBattle") as RaidBossBattleStructure;
			var friend = Singleton<G>.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			var deck = Singleton<G>.Instance.Storage.Get("QuestSelectedDeck") as UserBattleDeckStructure;

			RaidBossBattleStart raidBbStart = new RaidBossBattleStart();
			raidBbStart.Init();
			raidBbStart.St.RaidBbKey = this.raidBb.Id;
			raidBbStart.St.SelectDeckKey = deck.Id;
			if (friend != null) {
				raidBbStart.St.HelpUserKey = friend.Id;
			}
			int attackPt = (int)Utility.Singleton<G>.Instance.Storage.Get("RaidBossBattleUseAttackPt");
			// The error popup is shown by this screen instead, and its close sends the user to
			// RaidBossList.
			raidBbStart.showErrorPopup = false;
			raidBbStart.St.UseAttackPt = attackPt;

			yield return Singleton<G>.Instance.StartCoroutine(raidBbStart.Process((result) => {
					if (result == true) {

						Singleton<G>.Instance.Storage.Set ("QuestStageLog", raidBbStart.St);

						// On the first battle, when the raid has a start story, the story plays
						// first and "StoryNextScene" leads on to the battle afterwards.
						if ( ! string.IsNullOrEmpty(user.St.RaidBoss.StartStoryId) && raidBbStart.St.IsFirstTime)
						{
							Singleton<G>.Instance.Storage.Set("StoryNextScene", "NewQuestBattle");
							Singleton<G>.Instance.Storage.Set("StoryCurrentSelectId", user.St.RaidBoss.StartStoryId);
							Singleton<G>.Instance.StartCoroutine(ChangeScene("Story", "default"));
						}
						else
						{
							Singleton<G> .Instance.StartCoroutine (ChangeScene ("NewQuestBattle", "showTips"));
						}
					} else {
						PopupArea.Instance.Show(raidBbStart.St.Error.Message, () => {
							Singleton<G> .Instance.StartCoroutine(ChangeScene("RaidBossList"));
						});
					}
				}));
		}

		/**
		 * クエスト
		 */
		public IEnumerator StartQuest()
		{
			QuestStartUserCurtailed questStart = new QuestStartUserCurtailed();
			questStart.Init();
			questStart.St.QuestKey = quest.Id;
			questStart.St.SelectDeckKey = deck.Id;
			if (friend != null) {
				questStart.St.HelpUserKey = friend.Id;
			}

			bool requestEnd = false;
			bool isFirst = false; // イベントクエなど
			if (quest.StageChoiceType == "random") {
				UserQuestStructure uQuest = user.St.GetUQuest (quest.Id);
				if (uQuest != null) {
					isFirst = uQuest.IsNew;
				}
			}

			yield return Singleton<G>.Instance.StartCoroutine(questStart.Process((result) => {
					requestEnd = true;
					if (result == false) {
						hideTouchGuard();
						this.IsTransiting = false;
						switch (questStart.St.Error.ErrorCode) {
						case 1001: 
							PopupArea.Instance.Show(questStart.St.Error.Message, goBack);
							break;
						case 1002:
							// Error 1002 opens the quest point recovery dialog. recRecoveryQuestPt
							// refreshes the header afterwards, and hideTouchGuard is passed as its
							// other callback.
							PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin, recRecoveryQuestPt, hideTouchGuard);
							break;
						default:
							PopupArea.Instance.Show(questStart.St.Error.Message, null);
							break;
						}
					}
				}));

			while (true) {
				if (requestEnd == true) {
					break;
				}
				yield return null;
			}

			if (questStart.St.Error != null) {
				yield break;
			}

			var stage = questStart.GetQuest().GetStageByIndex(questStart.St.StageIndex);
			// If the returned stage index has no stage, the coroutine ends without a scene change.
			if (stage == null) {
				yield break;
			}

			Singleton<G>.Instance.StartCoroutine(SoundManager.Instance.FadeOutBGM ());
			SoundManager.Instance.PlayStoryVoice (this.questSubmitVoice ());
			SoundManager.Instance.PlaySE("Jingle001");

			this.showSkillRestrictionPop();
			this.showWaitPop();
			yield return new WaitForSeconds(4f);
			Singleton<G>.Instance.Storage.Set("QuestStageLog", questStart.St);

			if (quest.StageChoiceType != "random") {
				isFirst = questStart.St.IsFirstTime;
			}

			var stageStartStory = stage.StartStory;
			// A stage with a start story on a first run goes through Story, and "StoryNextScene"
			// continues to NewQuestBattle after it.
			if (stageStartStory != null && isFirst) {
				Singleton<G> .Instance.Storage.Set ("StoryNextScene", "NewQuestBattle");
				Singleton<G> .Instance.Storage.Set ("StoryCurrentSelectId", stageStartStory.Id);

				yield return Singleton<G>.Instance.StartCoroutine (ChangeScene ("Story", "default"));
			} else {
				yield return Singleton<G>.Instance.StartCoroutine (ChangeScene ("NewQuestBattle", "showTips"));
			}
		}

		/**
		 * スキル限定クエの表示 2014/01/28
		 */
		private void showSkillRestrictionPop()
		{
			// Only skill-restricted quests show this banner. The rule string becomes a number plus
			// 以下 or 以上; for example, "mp_under30" becomes "30以下".
			BattleConditionStructure battleCond = quest.BattleCondition;
			if (!battleCond.IsSkillRestrictionQuest()) {
				return;
			}

			GameObject attObj = goConfirmMain.transform.FindChild("SkillRestriction").gameObject;
			GameObject txtObj = attObj.transform.FindChild("Text").gameObject;

			string cardSkillRestriction = battleCond.CardSkillRestriction;
			string val = string.Empty;
			if (cardSkillRestriction.StartsWith("mp_under")) {
				val = cardSkillRestriction.Replace("mp_under", string.Empty);
				val += "以下";
			} else if(cardSkillRestriction.StartsWith("mp_over")) {
				val = cardSkillRestriction.Replace("mp_over", string.Empty);
				val += "以上";
			}
			UpdateText(txtObj, string.Format("[ffff99]リミット：[ff2424]消費MP{0}スキル限定", val ));
			attObj.SetActive(true);
		}

		/*
		 * 待機PLZ! 2014/12/10
		 */
		private void showWaitPop()
		{
			this.WaitGaugePop.SetActive(true);

			// The leader dot is copied from the page named after the deck index. This is skipped
			// when the index falls outside the page range.
			int no = int.Parse(deck.Id) - 1;
			if (no >= 0 && no < MAX_LIST_ITEMS) {
                // 中間のフラタの親にユニットを配置
				Transform dotTf = this.UiGrid.transform.FindChild(no.ToString()).FindChild("Leader");

                GameObject DOT = this.GetInstantiate(dotTf.FindChild("dot/Parent").gameObject);
 				Vector3 DOTTpos = DOT.transform.localPosition;
				Vector3 DOTTsize = DOT.transform.localScale;
				DOT.transform.parent = WaitGaugePop.transform.FindChild("dot");
				DOT.transform.localPosition = DOTTpos;
				DOT.transform.localScale = DOTTsize;
			}


			Vector3 next = this.WaitGaugePop.transform.FindChild("Gauge/bar").localScale;
			TweenScale tScale = this.WaitGaugePop.transform.FindChild("Gauge/bar").GetComponent<TweenScale>();

			// The bar goes from the points before the cost to the points after it. For example,
			// with current 40, max 50 and cost 10: total is 50, so the bar starts at 145.5 wide
			// and shrinks to 40 / 50 × 145.5 = 116.4, while the label counts from 50 down to 40.
			float totalPt = this.user.St.CurrentQuestPt + this.quest.QuestPt;
			float maxPt = this.user.St.MaxQuestPt;
			float currentPt = this.user.St.CurrentQuestPt;
			// If current equals max, the cost is subtracted for display only. For 50/50 with cost
			// 10, the label still counts 50 to 40.
			if (maxPt == currentPt) {
				// 満杯時は回復しないので。。demo処理
				currentPt -= this.quest.QuestPt;
			}

			const float W_MAX = 145.5f;

			float next0 = 1f;

			UILabel lObj = this.WaitGaugePop.transform.FindChild("text/val").GetComponent<UILabel>();
			lObj.text = string.Format("{0}/{1}([ff2424]-{2}[ffffff])", (int)(currentPt + this.quest.QuestPt), (int)maxPt, this.quest.QuestPt);
			// 減り分のハッシュ
			iTween.ValueTo(this.WaitGaugePop.transform.FindChild("text/val").gameObject,
				iTween.Hash("from", ((int)(currentPt + this.quest.QuestPt)), "to", currentPt, "delay", 1.0f, "time", 1.5f, "onupdate", "updateQuestPt", "onupdatetarget", this.gameObject)
			);

			// A total above max, or zero and below, leaves next0 at 1, so the bar starts full.
			if(totalPt > 0 && totalPt <= maxPt){
				next0 = totalPt / maxPt;
			}

			next.x = next0 * W_MAX;
			tScale.from = next;

			this.WaitGaugePop.transform.FindChild("Gauge/bar").localScale = next;

			// When the points left are zero or below, the target width is 1 instead of a
			// zero-width bar.
			next.x= (currentPt > 0)? currentPt / maxPt * W_MAX : 1;
			tScale.to = next;
			this.WaitGaugePop.GetComponent<TweenAlpha>().enabled = true;
			this.WaitGaugePop.GetComponent<TweenScale>().enabled = true;
			tScale.enabled = true;
		}

		/**
		 * Questの値を更新
		 */
		private void updateQuestPt(float val)
		{
			// Called by the iTween ValueTo in showWaitPop on each update. The float is rounded to
			// the nearest whole point.
			UILabel lObj = this.WaitGaugePop.transform.FindChild("text/val").GetComponent<UILabel>();
			int dVal = (int)System.Math.Round(val);
			lObj.text = string.Format("{0}/{1}([ff2424]-{2}[ffffff])", dVal, this.user.St.MaxQuestPt, this.quest.QuestPt);
		}

		/**
		 * もどるボタン
		 */
		public void goBack()
		{
			Singleton<G>.Instance.StartCoroutine(ChangeScene("QuestIndex", "default"));
		}

		/**
		 * ページ戻る
		 */
		public void goBackPage()
		{
			// Every panel slides out. When the bottom button finishes, ChangeSceneQuest runs with
			// PvPOpponent for PvP quests and QuestHelper otherwise.
			SoundManager.Instance.PlaySE ("SE011");

			this.viewNonMainParty (false);

			this.MoveToTop(goConfirmHeader, "", "", 0, 120);
			this.MoveToLeft(UseStamina, "", "", -330, 0);
			this.MoveToTop(StatusWindow, "", "", 0, 140);
			this.MoveToLeft(FlickMenuGo, "", "", -330, 0);
			this.MoveToLeft(myMagiaBreakPanel, "", "", -330, 0);
			this.MoveToRight(friendMagiaBreakPanel, "", "", 330, 0);
			this.MoveToRight(PartyEditBtn, "", "", 330, 0);

			if(quest != null && quest.QuestType == "pvp") {
				this.MoveToBottom(goConfirmButton, "ChangeSceneQuest", "PvPOpponent", 0, -120);
			} else {
				this.MoveToBottom(goConfirmButton, "ChangeSceneQuest", "QuestHelper", 0, -120);
			}
			TweenAlpha.Begin (this.RaidDeckBG, 0.4f, 0f);
		}

		//　レイド専用処理
		public void BackRaidScene()
		{

			// Same slide-out as goBackPage, but it always returns to QuestHelper.
			this.viewNonMainParty(false);

			MoveToTop(goConfirmHeader, "", "", 0, 120);
			MoveToLeft(UseStamina, "", "", -330, 0);   
			MoveToTop(StatusWindow, "", "", 0, 140);
			MoveToLeft(FlickMenuGo, "", "", -330, 0);
			MoveToLeft(myMagiaBreakPanel, "", "", -330, 0);
			MoveToRight(friendMagiaBreakPanel, "", "", 330, 0);
			MoveToRight(PartyEditBtn, "", "", 330, 0);
			MoveToBottom(goConfirmButton, "ChangeSceneQuest", "QuestHelper", 0, -120);
			TweenAlpha.Begin (this.RaidDeckBG, 0.4f, 0f);
		}
		/**
		 * 下スライドメニュー用 2015/02/13
		 */
		private void ChangeSceneQuest(string sceneName)
		{
			// Receives the scene name passed as the callback parameter of MoveToBottom.
			Singleton<G>.Instance.StartCoroutine(ChangeScene(sceneName));
		}

		// 移動バージョン WorldConfirm.cs を参照
		public void endStartMove()
		{
			// Runs after the slide-in. It shows the other pages again and, in raid mode, fades
			// RaidDeckBG from 0 to full over 0.4 s.
			this.viewNonMainParty (true);
			RaidDeckBG.SetActive(IsSceneOfRaid);
			TweenAlpha.Begin (this.RaidDeckBG, 0f, 0f);
			TweenAlpha.Begin (this.RaidDeckBG, 0.4f, 1f);
			//フリックメニューの再表示
			this.FlickMenuGo.transform.FindChild("FlickBtns").gameObject.SetActive(true);
		}

		private void viewNonMainParty (bool view)
		{
			// Every page except the one at deck Id minus one is hidden by zero scale or shown at
			// unit scale.
			var childCount = this.UiGrid.transform.childCount;
			var Currentchild = int.Parse(this.deck.Id) - 1;

			for (var i = 0; i < childCount; i++){
				if(Currentchild != i){
					Transform otherParty = this.UiGrid.transform.GetChild(i);
					if(view){
						otherParty.localScale = new Vector3(1, 1, 1);
					} else {
						otherParty.localScale = new Vector3(0, 0, 0);
					}
				}
			}
		}

		/// <summary>
		/// タップスタート.
		/// </summary>
		public void TouchStart()
		{
			Vector3 TouchScreenPosition = Input.mousePosition;//タッチ位置取得
			// Stores the press point in world space for TouchRemove to compare against.
			touchPosition =  Camera.main.ScreenToWorldPoint(TouchScreenPosition);//スクリーンをワールド座標に変換
		}

		/// <summary>
		/// タップストップ
		/// </summary>
		public void TouchRemove()
		{
			// Ignored while a slide is still animating.
			if (!clickDeck_ok) {
				return;
			}
			Vector3 touchScreenPosition = Input.mousePosition;//タッチ位置取得
			touchRemovePosition = Camera.main.ScreenToWorldPoint(touchScreenPosition);//スクリーンをワールド座標に変換

			// A move of more than 0.2 world units to the left calls moveViewDeckLeft, which
			// advances one page. A move of more than 0.2 to the right goes back one page.
			if (touchPosition.x - 0.2f > touchRemovePosition.x) {
				moveViewDeckLeft ();
			}
			if (touchPosition.x + 0.2f < touchRemovePosition.x) {
				moveViewDeckRight ();
			}
		}

		/// <summary>
		/// Cleared when deckMove starts a slide and set again in changeOK when an iTween move
		/// completes.
		/// </summary>
		bool clickDeck_ok = true;
		Vector3 touchPosition;
		Vector3 touchRemovePosition;

		public void moveViewDeckRight()
		{
			deckMove (-1);
		}

		public void moveViewDeckLeft()
		{
			deckMove (+1);
		}

		/// <summary>
		/// param is +1 for the next page and -1 for the previous one. All couterUp calls in the
		/// loop still use the old deck, because deck changes only after the loop. Example without
		/// raid, on page 2 with param +1: page 3 starts at 320 and slides to 0, page 2 slides from
		/// 0 to -320 and is then deactivated, and every other page is placed but deactivated.
		/// </summary>
		private void deckMove(int param)
		{
			if (!clickDeck_ok) {
				return;
			}
			clickDeck_ok = false;
			int pos = couterUp (param);
			// Assumes UiGrid and UIPager each have at least MAX_LIST_ITEMS children.
			for(int i = 0; i < MAX_LIST_ITEMS; i++) {
				// まず非表示にしとく
				GameObject deckObj = this.UiGrid.transform.GetChild(i).gameObject;
				int ind = i;
				bool isHide = false;
				bool Temp = true;

				float DeckObjectPosX = 320 * param;


				if (IsSceneOfRaid) {
					if (couterUp (1 * param) == i) {
						DeckObjectPosX = 0;
						Temp = true;
						isHide = true;
					} else if (couterUp(2 * param) == i) {
						DeckObjectPosX = -320 * param;
						Temp = false;
					} else if (couterUp(3 * param) == i) {
						DeckObjectPosX = 640 * param;
						Temp = false;
					} else if (couterUp(4 * param) == i) {
						DeckObjectPosX = 960 * param;
						Temp = false;
					} else if (couterUp(5 * param) == i) {
						DeckObjectPosX = 1280 * param;
						Temp = false;
					} else if (couterUp(0) == i) {
						DeckObjectPosX = -320 * param;
					}
				} else {
					// The page leaving the centre keeps Temp = true with x = -320 * param, so it
					// slides from 0 out to -320 * param and is deactivated in changeOK.
					if (couterUp (1 * param) == i) {
						DeckObjectPosX = 0;
						Temp = true;
						isHide = true;
					} else if (couterUp(2 * param) == i) {
						DeckObjectPosX = -320 * param;
						Temp = false;
					} else if (couterUp(3 * param) == i) {
						DeckObjectPosX = 640 * param;
						Temp = false;
					} else if (couterUp(4 * param) == i) {
						DeckObjectPosX = 960 * param;
						Temp = false;
					} else if (couterUp(5 * param) == i) {
						DeckObjectPosX = 1280 * param;
						Temp = false;
					} else if (couterUp(6 * param) == i) {
						DeckObjectPosX = 1600 * param;
						Temp = false;
					} else if (couterUp(7 * param) == i) {
						DeckObjectPosX = 1920 * param;
						Temp = false;
					} else if (couterUp(0) == i) {
						DeckObjectPosX = -320 * param;
					}
				}
				Vector3 Pos = deckObj.transform.localPosition;
				if (Temp) {
					float moveSpeed = 0.25f;
					// position
					Pos.x = DeckObjectPosX + 320 * param;
					deckObj.transform.localPosition = Pos;
					Hashtable args = new Hashtable();
					args.Add("x", DeckObjectPosX);
					args.Add("islocal", true);
					args.Add("time", moveSpeed);
					args.Add("delay", 0.05f);
					args.Add("oncomplete", "changeOK");
					args.Add("oncompletetarget", this.gameObject);

					// -1 tells changeOK to keep the new centre page active. Any other page index
					// gets deactivated when its move completes.
					if (isHide)
						args.Add ("oncompleteparams", -1);
					else
						args.Add ("oncompleteparams", i);

					iTween.MoveTo( deckObj, args);
					deckObj.SetActive(true);
				} else {
					Pos.x = DeckObjectPosX;
					deckObj.transform.localPosition = Pos;
					deckObj.SetActive(false);
				}

				Transform pager = UIPager.transform.GetChild(i);
				UISprite pagerSprite = pager.GetComponent<UISprite>();
				if (pos == i) {
					pagerSprite.spriteName = "IconPager_Point";
				} else {
					pagerSprite.spriteName = "IconPager_Frame";
				}
			}

			SoundManager.Instance.PlaySE("SE012");

			// Page index and allDecks index must match, because the deck for the new page is taken
			// directly by index.
			UserBattleDeckStructure belongDeck = allDecks [pos];
			if (deck.Id != belongDeck.Id) {
				deck = belongDeck;
				// Raid mode records the new deck in PlayerPrefs, and normal mode updates the
				// user's current deck key.
				if (IsSceneOfRaid) {
					PlayerPrefs.SetString ("UcardRaidDeckCurrentKey", deck.Id);
				} else {
					user.St.UpdateCurrentDeckKey (deck.Id);
				}

				int posi = int.Parse (deck.Id) - 1;
				if (IsSceneOfRaid) {
					posi = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
				}
				setMagiaBreakParams (myMagiaBreakPanel, LeaderUcards [posi], null);

				// The pending UpdateDeck is refreshed, and its SelectedDeckIndex is moved to the
				// new page so it stays in step with deck.
				this.updateDeck.updateRequestData (null);

				if (IsSceneOfRaid) {
					updateDeck.SelectedDeckIndex = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
				} else {
					updateDeck.SelectedDeckIndex = int.Parse (deck.Id) - 1;
				}
			}
			GameObject tObj = this.myMagiaBreakPanel.transform.FindChild("Magiabreak/party_no").gameObject;
			if (IsSceneOfRaid) {
				tObj.GetComponent<UILabel>().text = "パーティ" + (int.Parse (deck.Id) % 8);
			} else {
				tObj.GetComponent<UILabel>().text = "パーティ" + deck.Id;
			}
		}

		// オブジェクト表示可能
		void changeOK(int index)
		{
			// Re-enables swiping. An index other than -1 is the page that just slid off centre,
			// and it is deactivated.
			clickDeck_ok = true;
			if (index != -1) {
				GameObject deckObj = this.UiGrid.transform.GetChild(index).gameObject;
				deckObj.SetActive (false);
			}
		}

		/// <summary>
		/// Returns the page index val steps from the current deck, wrapped to 0..MAX_LIST_ITEMS-1.
		/// For example, from page 0, -1 becomes 8 - 1 = 7. deckMove uses offsets from -7 to 7 on a
		/// non-negative position, so one addition of MAX_LIST_ITEMS is enough for negatives.
		/// </summary>
		private int couterUp(int val){
			int nowposition = int.Parse (deck.Id) - 1;
			if (IsSceneOfRaid) {
				nowposition = (int.Parse (deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
			}
			val = nowposition + val;
			if (val < 0) {
				val = MAX_LIST_ITEMS + val;
			} else {
				val = val % MAX_LIST_ITEMS;
			}
			return val;
		}

		private void addBtnMsgTouch(GameObject go)
		{
			// Adds two UIButtonMessage components to go: press calls TouchStart and release calls
			// TouchRemove, which together turn a drag into a page swipe.
			UIButtonMessage btnMsg = go.AddComponent<UIButtonMessage>();
			btnMsg.target = this.gameObject;
			btnMsg.functionName = "TouchStart";
			btnMsg.trigger = UIButtonMessage.Trigger.OnPress;
			UIButtonMessage btnMsg2 = go.AddComponent<UIButtonMessage>();
			btnMsg2.target = this.gameObject;
			btnMsg2.functionName = "TouchRemove";
			btnMsg2.trigger = UIButtonMessage.Trigger.OnRelease;
		}
    }
}
