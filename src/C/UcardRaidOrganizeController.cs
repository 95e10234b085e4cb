/*
 * Drives the raid party organize screen: raid decks are laid out as a swipeable ring of party
 * rows, and the player can select, eject, drag or make leader a unit in the centred deck, or run a
 * greedy auto-organize that fits cards under the deck's point cap. AfterInit builds everything
 * once. It settles the selected deck from PlayerPrefs and re-organizes any deck over its cap.
 * After that, touch handlers, iTween callbacks and OnUpdate change the shared deck, updateDeck and
 * clickDeck_ok state. Deck changes are pushed to User.St, the UcardRaidDeckCurrentKey preference
 * and updateDeck.updateRequestData, and the pending UpdateDeck is processed in BeforeSceneChange
 * when leaving the scene group.
 */
using Utility;
using Models;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UIScripts;
using System.Linq;
using Utility.Server;

namespace C
{
    public class UcardRaidOrganizeController : drataLorSceneBehaviour
    {
        // Config
        private const int MAX_LIST_ITEMS = 6;
        /// <summary>
        /// Modulus that turns a deck Id into a ring index: Id 10 gives (10 - 1) % 8 = 1. The same
        /// formula is repeated wherever SelectedDeckIndex or a row index is derived from a deck.
        /// </summary>
        private const int MAX_NORMALLY_PARTY_NUM = 8;

        /// <summary>
        /// Scene references assigned in the inspector; many are searched further by child path (for
        /// example PartyNo's PartyImage/cost or LeaderChangeBtn's text1 to text3), so those child
        /// names must match the FindChild calls below.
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
        public GameObject SelectFrame;
        public GameObject UnitListSpace;
        public GameObject OverLay;
        public GameObject OverLay_bottom;
        public GameObject AutoSelectPop;
        public GameObject MainParts;
        public GameObject BottomParts;
        public GameObject LeaderSkillView;
        public GameObject HitGuard;
        public GameObject LiteStatusWin;
        public GameObject HelpButton;
        public GameObject RaidDeckBG;
        /// <summary>
        /// Prefabs cloned at runtime: PartyPrefab once per deck row, StatusPrefab once for the lite
        /// status window, unitCardPrefab once per drag copy.
        /// </summary>
        public GameObject PartyPrefab;
        public GameObject StatusPrefab;
        public GameObject unitCardPrefab;
        /// <summary>
        /// Shown by OnUpdate while any party row or the owned-card list is still loading.
        /// </summary>
        public GameObject fullScreenOverlay;

        public User User;
        /// <summary>
        /// Raid decks in the order returned by GetAllDecksWithRaidFlg(true); indexed by
        /// SelectedDeckIndex and by couterUp results, so it must hold an entry for every ring
        /// position reached.
        /// </summary>
        private List<UserBattleDeckStructure> allDecks;
        /// <summary>
        /// The deck currently centred and edited; most handlers read and write it directly, and it
        /// is replaced on swipe, auto-organize and reviewDeck.
        /// </summary>
        private UserBattleDeckStructure deck;
        /// <summary>
        /// Gate for swipes and, when UseDragFunc is set, for taps: deckMove clears it and the
        /// changeOK tween callback sets it again; a long tap also clears it and a drag release sets
        /// it.
        /// </summary>
        private bool clickDeck_ok = true;
        public C.Object.TableListViewController listViewController;
        /// <summary>
        /// Decks over their point cap, filled by checkDeckPtOver and re-organized one by one in
        /// AfterInit.
        /// </summary>
        private List<UserBattleDeckStructure> deckPtOverDeck = new List<UserBattleDeckStructure>();

        private UcardRaidOrganizehaveListController UnitSpaceController;
        /// <summary>
        /// Stays true until OnUpdate has hidden the loading overlay once.
        /// </summary>
        private bool CheckLoading = true;

        /// <summary>
        /// Flipped only at the end of toggleLeaderChangeObjects; while set, taps on units change
        /// the leader instead of selecting.
        /// </summary>
        private bool IsLeaderChangeMode;

        /// <summary>
        /// World-space press point from TouchStart, compared with the release point in TouchRemove
        /// to tell a swipe from a tap.
        /// </summary>
        private Vector3 touchPosition;
        private Vector3 touchRemovePosition;

        /// <summary>
        /// Chooses between two input schemes. When set, units use OnClick plus a long tap that
        /// starts a drag copy. Otherwise a press opens the lite window and a short release counts
        /// as a tap.
        /// </summary>
        private bool UseDragFunc;
        /// <summary>
        /// Floating copy of the pressed unit while dragging; OnUpdate moves it with the pointer and
        /// destroys it on release.
        /// </summary>
        private GameObject dragCard;
        private Vector3 liteWindowOrgPos;
        private bool dragAndDropFlag;
        private bool tapState;
        private bool topPosFlg;
        /// <summary>
        /// Unit pressed in non-drag mode, replayed as a click by TouchRemove when the release is
        /// quick and the pointer has not moved.
        /// </summary>
        private GameObject TapCardObject = null;
        /// <summary>
        /// Timestamps come from Time.realtimeSinceStartup, so the tap timer ignores timeScale.
        /// </summary>
        private float startTime;
        private float checkTime;

        private void countStart()
        {
            startTime = checkTime = Time.realtimeSinceStartup;
        }
        private void countCheck()
        {
            checkTime = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// True when no more than the given number of seconds have passed since countStart; the
        /// parameter hides the field of the same name. Example: started at 10.0 and called at 10.15
        /// with 0.2 gives 0.2 &gt;= 0.15, so true.
        /// </summary>
        private bool countEnd(float checkTime)
        {
            if (checkTime >= Time.realtimeSinceStartup - startTime)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets CurrentDeckKey from the UcardDeckCurrentKey preference, a different key from the
        /// UcardRaidDeckCurrentKey this screen writes, so on destruction User.St is pointed back at
        /// that stored value.
        /// </summary>
        void OnDestroy()
        {
            User.St.CurrentDeckKey = PlayerPrefs.GetString("UcardDeckCurrentKey");
        }

        /// <summary>
        /// アップデートデッキ取得
        /// </summary>
        /// <value>The update deck.</value>
        private UpdateDeck updateDeck
        {
            // Kept in G.Instance.Storage under SceneChangeDefferedApi rather than in a field;
            // AfterInit treats a non-null value as an existing instance, and assigning null clears
            // the slot.
            get { return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck; }
            set { G.Instance.Storage.Set("SceneChangeDefferedApi", value); }
        }

        /// <summary>
        /// Runs before a scene change. Moving to a scene in groupScenes leaves the pending update
        /// untouched. Any other target raises OnBeforeSceneChange and, when the stored UpdateDeck
        /// reports ShouldProcess, waits on its Process coroutine. That coroutine's callback
        /// re-initialises the update, clears the storage slot and lowers the flag, whatever the
        /// result.
        /// </summary>
        public IEnumerator BeforeSceneChange(string stepSceneName)
        {
            var groupScenes = new List<string>{
                "UcardRaidOrganize"
            };
            if (groupScenes.Contains(stepSceneName)) yield break;

            // Left true until one of the branches below lowers it; in the processing branch that
            // happens only inside the Process callback.
            SceneChangeManager.Instance.OnBeforeSceneChange = true;
            if (this.updateDeck != null)
            {
                if (this.updateDeck.ShouldProcess() == true)
                {
                    // Update Process.
                    yield return StartCoroutine(updateDeck.Process((bool result) =>
                    {
                        updateDeck.RaidInit();
                        updateDeck = null;
                        SceneChangeManager.Instance.OnBeforeSceneChange = false;
                    }));
                }
                else
                {
                    SceneChangeManager.Instance.OnBeforeSceneChange = false;
                }
            }
            else
            {
                SceneChangeManager.Instance.OnBeforeSceneChange = false;
            }

            yield return null;
        }

        public UpdateDeck getUpdateDeck
        {
            get { return updateDeck; }
        }

        public UserBattleDeckStructure getUserDeck
        {
            get { return deck; }
        }

        // UIロード中かどうかを返す
        public bool IsLoading()
        {
            // Reports loading while any PartyObject under UiGrid, or the owned-card list
            // controller, is still loading; UnitSpaceController must already be set, which
            // AfterInit does near its end.
            C.Ucard.Object.PartyObject[] unitlist = UiGrid.transform.GetComponentsInChildren<C.Ucard.Object.PartyObject>();
            foreach(C.Ucard.Object.PartyObject obj in unitlist) {
                if( obj.IsLoading() == true ) {
                    return true;
                }
            }
            if( UnitSpaceController.ItemIsLoading() == true ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// シーン初期化終了
        /// </summary>
        public override void AfterInit()
        {
            // Order matters here. The selected deck index must be settled before setPartyDecks
            // positions the rows. The rows must exist before autoSelect, because AutoSelectRun
            // finds the deck's row under UiGrid.
            User = G.Instance.User;
            listViewController = UiGrid.GetComponent<C.Object.TableListViewController>();

            // Seeds the raid deck preference on the first visit so the int.Parse of that
            // preference in UpdateView has a value.
            if (SceneChangeManager.Instance.GetCurrentSceneName().Equals("UcardRaidOrganize") && PlayerPrefs.GetString("UcardRaidDeckCurrentKey") == string.Empty)
            {
                PlayerPrefs.SetString("UcardRaidDeckCurrentKey", 9.ToString());
            }

            G.Instance.Storage.Set("IsSceneOfRaid", true);

            User.St.CurrentDeckKey = PlayerPrefs.GetString("UcardRaidDeckCurrentKey");
            // No UpdateDeck in storage, so one is built and pointed at the current raid deck.
            // Example: deck Id 3 gives SelectedDeckIndex (3 - 1) % 8 = 2.
            if (updateDeck == null)
            {
                allDecks = User.St.GetAllDecksWithRaidFlg(true);
                deck = User.St.GetCurrentRaidDeck();
                
                updateDeck = new UpdateDeck();
                updateDeck.RaidInit();
                updateDeck.SelectedDeckIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
            }
            else
            {
                // An UpdateDeck already exists. When it has a selection, the index is recomputed
                // from the current raid deck and deck is then taken from allDecks at that
                // position.
                allDecks = User.St.GetAllDecksWithRaidFlg(true);
                if (updateDeck.SelectedDeckIndex > -1)
                {
                    deck = User.St.GetCurrentRaidDeck();
                    updateDeck.SelectedDeckIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
                    deck = allDecks[updateDeck.SelectedDeckIndex];
                }
                else
                {
                    deck = User.St.GetCurrentRaidDeck();
                }
            }
            

            // May replace the selection with the first over-cap deck before the rows are
            // positioned.
            checkDeckPtOver();

            // No unit slot is selected at start.
            updateDeck.SelectedDeckUcardPosition = -1;
            setPartyDecks();
            string msg = string.Empty;
            // Each over-cap deck is auto-organized in turn and its notice appended on a new line.
            // deck is switched per pass because AutoSelectRun works on the field. Afterwards the
            // first over-cap deck becomes current again.
            if (deckPtOverDeck.Count > 0) {
                for (int i = 0; i < deckPtOverDeck.Count; i++) {
                    deck = deckPtOverDeck[i];
                    if( msg.Length > 0 ) msg += "\n";
                    msg += autoSelect();
                }
                PopupArea.Instance.Show(msg);
                deck = deckPtOverDeck[0];
                changeDeckIndex();
                PlayerPrefs.SetString("UcardRaidDeckCurrentKey", deck.Id);
            }

            // Remaining set-up depends on the decks chosen above: the lite window is created once,
            // buttons wired, the header refreshed and the owned-card list started.
            makeLiteWindow();
            setButtonEvents();
            UpdateView();
            UnitSpaceController = UnitListSpace.GetComponent<UcardRaidOrganizehaveListController>();
            UnitSpaceController.initStart();
            UnitListSpace.SetActive(true);
        }

        /// <summary>
        /// Checks the deck pt over.
        /// </summary>
        private void checkDeckPtOver()
        {
            // Takes the decks User.St reports as over their point cap. When there are any, the
            // first becomes current, its ring index is set and the raid preference saved; with
            // none, nothing changes.
            deckPtOverDeck = G.Instance.User.St.GetDeckPtOverFromAllDecks();
            if (deckPtOverDeck.Count == 0) return;
            deck = deckPtOverDeck[0];
            changeDeckIndex();
            PlayerPrefs.SetString("UcardRaidDeckCurrentKey", deck.Id);
        }

        /// <summary>
        /// SE010_自動編成(悪魔変更＋編成されていた悪魔を他のデッキに移動していたら戻す)
        /// </summary>
        /// <returns>The select.</returns>
        private string autoSelect()
        {
            // Passing null makes AutoSelectRun use the type_all button and skip its result popup,
            // so this runs without UI and returns a one-line notice containing deck.Id for
            // AfterInit to collect.
            AutoSelectRun(null);

            string msg = "パーティ";
            msg += deck.Id;
            msg += "を再編成しました";
            return msg;
        }

        private void setButtonEvents()
        {
            // Handlers are wired by method name, so these strings must match the method names
            // below.
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickgoBackBtn", true);
            SetButtonEvent(LeaderChangeBtn, "OnClick", gameObject, "onClickLeaderChangeBtn", true);
        }

        private void onClickgoBackBtn(GameObject go)
        {
            goChangeScene();
        }

        /// <summary>
        /// Goes the change scene.
        /// </summary>
        private void goChangeScene()
        {
            // Returns to updateDeck.RedirectScene when one is set, otherwise to UcardIndex.
            if (string.IsNullOrEmpty(updateDeck.RedirectScene))
            {
                StartCoroutine(ChangeScene("UcardIndex", "default"));
            }
            else
            {
                StartCoroutine(ChangeScene(updateDeck.RedirectScene, "default"));
            }
        }

        private void onClickLeaderChangeBtn(GameObject go)
        {
            // Leader changes are refused for a deck User.St reports as on expedition.
            if (User.St.HasDeckGoneToExpedition(getUserDeck.Id) == true)
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }

            // IsLeaderChangeMode still holds the old mode here. Entering swaps the button labels
            // and shows the leader skill; leaving restores them. toggleLeaderChangeObjects then
            // flips the flag.
            if (!IsLeaderChangeMode)
            {
                LeaderChangeBtn.transform.FindChild("text1").gameObject.SetActive(false);
                LeaderChangeBtn.transform.FindChild("text2").gameObject.SetActive(false);
                LeaderChangeBtn.transform.FindChild("text3").gameObject.SetActive(true);
                SetLeaderSkill();
            }
            else
            {
                LeaderChangeBtn.transform.FindChild("text1").gameObject.SetActive(true);
                LeaderChangeBtn.transform.FindChild("text2").gameObject.SetActive(true);
                LeaderChangeBtn.transform.FindChild("text3").gameObject.SetActive(false);
                LeaderSkillView.SetActive(false);
            }
            toggleLeaderChangeObjects();
        }

        void SetLeaderSkill()
        {
            GameObject goLeaderSkillText =
                LeaderSkillView.transform.FindChild("text/name").gameObject;
            GameObject goLeaderSkillDetail =
                LeaderSkillView.transform.FindChild("text/comment").gameObject;

            // With no leader card the texts keep their previous values but the view is still
            // shown; a leader without a leader skill gets an empty name and a fixed notice.
            UserCardStructure ucardStructure = deck.LeaderUcard;
            if (ucardStructure != null)
            {
                LeaderCardSkillStructure leaderSkillStructure = ucardStructure.Card.LeaderSkill;
                if (leaderSkillStructure != null)
                {
                    UpdateText(goLeaderSkillText, leaderSkillStructure.Name);
                    UpdateText(goLeaderSkillDetail, leaderSkillStructure.Desc);
                }
                else
                {
                    UpdateText(goLeaderSkillText, string.Empty);
                    UpdateText(goLeaderSkillDetail,
                               "マギアブレイクを所持していません。");
                }
            }
            LeaderSkillView.SetActive(true);
        }

        public void setPartyDecks()
        {
            int index = 0;
            // Positions one cloned row per deck relative to the selected index: the selected row
            // sits at x 0 and the k-th following row (modulo 6) at 320 * k. Example: selected 4
            // puts index 5 at 320, 0 at 640, 1 at 960, 2 at 1280 and 3 at 1600. Indexes of 6 or
            // more never match and stay at 0.
            int selectedIndex = (int)updateDeck.SelectedDeckIndex;
            foreach (UserBattleDeckStructure userDeckStructure in allDecks)
            {
                GameObject go = GetInstantiate(PartyPrefab);
                C.Ucard.Object.PartyObject partyObject = go.GetComponent<C.Ucard.Object.PartyObject>();
                partyObject.Init(userDeckStructure);
                partyObject.SetPosition(index, listViewController);
                partyObject.UpdateView();
                // Parented after SetPosition; local position and scale are then set below in the
                // grid's space.
                go.transform.parent = UiGrid.transform;

                // ずらし現象
                float posNumX = 0;
                if (((selectedIndex + 1) % MAX_LIST_ITEMS) == index)
                {
                    posNumX = 320;
                }
                else if (((selectedIndex + 2) % MAX_LIST_ITEMS) == index)
                {
                    posNumX = 640;
                }
                else if (((selectedIndex + 3) % MAX_LIST_ITEMS) == index)
                {
                    posNumX = 960;
                }
                else if (((selectedIndex + 4) % MAX_LIST_ITEMS) == index)
                {
                    posNumX = 1280;
                }
                else if (((selectedIndex + 5) % MAX_LIST_ITEMS) == index)
                {
                    posNumX = 1600;
                }
                go.transform.localPosition = new Vector3(posNumX, 0, 0);
                go.transform.localScale = new Vector3(1f, 1f, 1f);

                // Unit slots get either the click plus long-tap pair or a single press handler,
                // depending on UseDragFunc, and always the press/release pair from addBtnMsgTouch
                // used for swipe detection.
                foreach (GameObject unit in partyObject.Units)
                {
                    if (UseDragFunc)
                    {
                        SetButtonEvent(unit, "OnClick", gameObject, "OnClickDeckUnit", true);
                        SetLongTapButtonEvent(unit, TapRunPressSecond, gameObject, "partyMemberLongTapEvent");
                    }
                    else
                    {
                        SetButtonEvent(unit, "OnPress", gameObject, "partyMemberLongTapEvent", true);
                    }
                    addBtnMsgTouch(unit); // 悪魔をドラッグ時にフリックＯＦＦ
                    
                    // Clears the button's own sound so only the sounds played by the handlers here
                    // are heard.
                    UIButtonInteraction uiIna = unit.GetComponent<UIButtonInteraction>();
                    if (uiIna != null)
                    {
                        uiIna.SE = string.Empty;
                    }
                }
                index++;
            }
            // ページャーの更新
            for (int i = 0; i < MAX_LIST_ITEMS; i++)
            {
                // Marks the pager dot that matches SelectedDeckIndex; UiPager needs at least six
                // children or GetChild throws.
                Transform child = UiPager.transform.GetChild(i);

                var uisprite = child.GetComponent<UISprite>();
                if (i == updateDeck.SelectedDeckIndex)
                {
                    uisprite.spriteName = "IconPager_Point";
                }
                else
                {
                    uisprite.spriteName = "IconPager_Frame";
                }
            }
        }


        /// <summary>
        /// Reviews the deck.
        /// </summary>
        /// <param name="changeIndex"></param>
        public IEnumerator reviewDeck(int changeIndex)
        {
            // Rebuilds the selected deck's row from the model: deck is reloaded from allDecks at
            // SelectedDeckIndex and saved as current, and the matching UiGrid child is found by
            // (Id - 1) % 8.
            deck = allDecks[(int)updateDeck.SelectedDeckIndex];
            User.St.CurrentDeckKey = deck.Id;
            PlayerPrefs.SetString("UcardRaidDeckCurrentKey", User.St.CurrentDeckKey);
            int selectedIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
            GameObject Parent = UiGrid.transform.GetChild(selectedIndex).gameObject;
            C.Ucard.Object.PartyObject po = Parent.GetComponent<C.Ucard.Object.PartyObject>();
            // A negative changeIndex refreshes all five slots, otherwise only that slot; each slot
            // shows its card when positioned and is emptied otherwise.
            if (changeIndex < 0)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (deck.IsPositioned(i) == true)
                    {
                        UserCardStructure ucardStructure = deck.GetUcardByPosKey(i);
                        po.switchUnit(i, ucardStructure);
                    }
                    else
                    {
                        po.switchUnit(i);
                    }
                }
            }
            else
            {
                if (deck.IsPositioned(changeIndex) == true)
                {
                    UserCardStructure ucardStructure = deck.GetUcardByPosKey(changeIndex);
                    po.switchUnit(changeIndex, ucardStructure);
                }
                else
                {
                    po.switchUnit(changeIndex);
                }
            }
            
            // The single yield only makes this a coroutine. StartCoroutine runs everything above
            // before returning to the caller.
            User.St.UpdateCurrentDeckKey(deck.Id);
            updateDeck.updateRequestData();
            UpdateView();
            yield return null;

        }

        /// <summary>
        /// Updates the view.
        /// 
        /// </summary>
        public void UpdateView()
        {
            // パーティNoを、PlayerPrefsのパーティNoにしてください。
            GameObject DeckNo = PartyNo.transform.FindChild("PartyImage/text").gameObject;
            // Header number is the stored key modulo 8: key 10 shows 2, key 8 shows 0.
            int selectedIndex = int.Parse(PlayerPrefs.GetString("UcardRaidDeckCurrentKey")) % 8;
            DeckNo.GetComponent<UILabel>().text = 
                "レイドパーティ" + selectedIndex;

            RaidDeckBG.SetActive(true);
            GameObject GoCost = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
            Color nColor = new Color(0.94f, 0.9f, 0.55f, 1f);
            // Cost turns red and shakes once battle points reach the cap, equality included: 20/20
            // is red, 19/20 stays yellow.
            if (deck.TotalBattlePt() >= deck.DeckPt)
            {
                nColor = new Color(1f, 0.14f, 0.14f, 1f);
                Cost_purupuru();
            }
            GoCost.GetComponent<UILabel>().text = "コスト：" + deck.TotalBattlePt().ToString() + "/" + deck.DeckPt.ToString();
            GoCost.GetComponent<UILabel>().color = nColor;
        }

        public void Cost_purupuru()
        {
            // Plays a sound and shakes the cost label for 0.75 s; purupuruEnd then puts the label
            // back at the fixed local position (84, -4, 10).
            SoundManager.Instance.PlaySE("SE014");
            GameObject GoCost = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
            iTween.ShakePosition(GoCost,iTween.Hash("x",0.01f,"y",0.01f,"time",0.75f,
                                                    "oncomplete","purupuruEnd",
                                                    "oncompletetarget",gameObject));
        }
        public void purupuruEnd()
        {
            GameObject GoCost = PartyNo.transform.FindChild("PartyImage/cost").gameObject;
            GoCost.transform.localPosition = new Vector3(84f,-4f,10f);
        }

        /// <summary>
        /// Uidates the list parameter.
        /// </summary>
        public IEnumerator UidateListParam()
        {
       
            // Clears any unit selection, then waits for the owned-card list to redraw before
            // hiding OverLay_bottom; without a list controller only the selection is cleared.
            updateSelectUnit(null, 0);
            if( UnitSpaceController ) 
            {
                yield return StartCoroutine(UnitSpaceController.reviewCard());
                OverLay_bottom.SetActive(false);
            }
            yield return null;
        }
        public override void OnUpdate()
        {
            // The overlay stays up while anything is loading and is hidden once loading ends.
            // Checking stops only after that hide, so if the overlay was never shown the check
            // keeps running each frame.
            if( CheckLoading ) {
                if( IsLoading() == true ) {
                    fullScreenOverlay.SetActive(true);
                }
                else if(fullScreenOverlay.activeSelf == true){
                    fullScreenOverlay.SetActive(false);
                    CheckLoading=false;
                }
            }

            // Everything below runs only while a drag copy exists and a drag has started.
            if (dragCard != null) tapState = true;
            else return;

            if (!dragAndDropFlag) return;
            // On release, a 2D raycast under the pointer checks for BottomDropCollisionBox, and a
            // hit ejects the selected unit. The lite window is hidden, the copy destroyed and taps
            // re-enabled either way.
            if (Input.GetMouseButtonUp(0))
            {
                if (!dragAndDropFlag) return;// なんかUPの挙動がおかしいんで、一応ＵＰ用ルート入れました。

                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity);
                GameObject guard = gameObject.transform.parent.transform.FindChild("Contents/DragAndDrop/BottomDropCollisionBox").gameObject;
                if (hit.collider != null && hit.collider.transform == guard.transform)
                {
                    selectedCardEject();
                }
                HideLiteWindow();
                // Dragしたmoveitemを削除
                tapState = false;
                Destroy(dragCard);
                dragAndDropFlag = false;
                clickDeck_ok = true;
            }

            // While dragging, the copy follows the pointer; the z passed to ScreenToWorldPoint is
            // the camera's distance to the z = 0 plane, and the copy keeps its own z.
            if (tapState)
            {
                // Drag中のmoveitemを移動させる
                if (dragCard != null)
                {
                    Vector3 mos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    dragCard.transform.position = new Vector3(mos.x, mos.y, dragCard.transform.position.z);
                }
                else tapState = false;
            }
        }

        private void selectedCardEject()
        {
            // Drag時に保持しておいたIndex
            int index = -1;
            // Only a selected, non-leader slot can be ejected; no selection or the leader slot
            // leaves index at -1 and nothing happens.
            if(updateDeck.SelectedDeckUcardPosition != -1 && !(getUserDeck.IsLeaderPosKey(getUpdateDeck.SelectedDeckUcardPosition)))index = getUpdateDeck.SelectedDeckUcardPosition;

            if (index != -1)
            { 
                // Removes the card from the slot, saves the deck, refreshes the request data and
                // redraws that slot and the list.
                getUserDeck.UnsetUcard(index);
                User.St.UpdateDeck(getUserDeck);
                getUpdateDeck.updateRequestData();
                reloadFunc(index);
            }
        }

        private void createMoveItem(GameObject go, UserCardStructure ucard)
        {
            // Builds the visual copy shown during a drag from the pressed card, placed under
            // Contents/DragAndDrop at the pointer with z -3.
            GameObject moveitem = GetInstantiate(unitCardPrefab);

            C.Ucard.Object.GeneralCardObject item = moveitem.GetComponent<C.Ucard.Object.GeneralCardObject>();
            item.Init(ucard.Card);
            
            StartCoroutine(item.UpdateHide());
            item.UCardStructure = ucard;
            item.UpdateImage();
            item.UpdateView();

            moveitem.name = "moveItem";
            moveitem.transform.parent = gameObject.transform.parent.transform.Find("Contents/DragAndDrop");
            moveitem.transform.localScale = new Vector3(1f, 1f, 1f);

            Vector3 mos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
            moveitem.transform.position = new Vector3(mos.x, mos.y, -3f);

            // 移動させたGameObjectのボタン系機能を切る
            UIButtonMessage[] UBM = moveitem.GetComponents<UIButtonMessage>();
            // Button messages on the copy are disabled so it does not fire taps or long taps of
            // its own.
            foreach (UIButtonMessage ubm in UBM)
            {
                ubm.enabled = false;
            }

            UILongTapButtonMessage[] ULTBM = moveitem.GetComponents<UILongTapButtonMessage>();
            foreach (UILongTapButtonMessage ultbm in ULTBM)
            {
                ultbm.enabled = false;
            }

            dragCard = moveitem;
        }


        private void partyMemberLongTapEvent(GameObject go)
        {
            // In non-drag mode a press starts the tap timer and remembers the unit, so TouchRemove
            // can treat a quick release as a click; topPosFlg records the mode at press time.
            if (!UseDragFunc)
            {
                if (IsLeaderChangeMode)
                {
                    topPosFlg = true;
                }
                else
                {
                    topPosFlg = false;
                }
                countStart();
                TapCardObject = go;
            }

            // Stops here when the slot's Unit/dot/Sprite child is inactive, before any selection
            // or window change.
            if (!go.transform.FindChild("Unit/dot/Sprite").gameObject.activeSelf) return;
            // Slot objects are named Unit1 upward, so Unit3 gives position 2.
            int index = int.Parse(go.name.Replace("Unit", string.Empty)) - 1;
            updateDeck.SelectedDeckUcardPosition = index;

            // Clearing clickDeck_ok blocks OnClickDeckUnit and swipes in drag mode until the drag
            // release sets it again.
            clickDeck_ok = false;
            UserCardStructure ucard = updateDeck.GetSelectedRaidUcard();
            ShowLiteWindow(ucard);
            
            if (UseDragFunc)
            {
                createMoveItem(go, ucard);
                topPosFlg = true;
                dragAndDropFlag = true;
            }

            
        }

        public void OnClickDeckUnit(GameObject go)
        {
            // In drag mode a click arriving while clickDeck_ok is false, as after a long tap, is
            // ignored.
            if (UseDragFunc && !clickDeck_ok)
            {
                
            }
            else
            {
                int index = int.Parse(go.name.Replace("Unit", string.Empty)) - 1;
                // In leader mode the tap changes the leader; otherwise it toggles the selection
                // frame on this slot.
                if (IsLeaderChangeMode)
                {
                    DoLeaderChange(index);
                }
                else
                {
                    updateSelectUnit(go, index);
                    SoundManager.Instance.PlaySE("SE010");
                }
            }
            
        }

        private void updateSelectUnit(GameObject go, int index)
        {
            // A null slot clears the selection and returns before the list controller is called.
            if (go == null)
            {
                resetSelectUnit();
                return;
            }
            // Tapping a new slot moves the frame onto it and records its position; tapping the
            // framed slot again clears it. Both cases refresh the eject button and the list.
            if (SelectFrame.transform.parent != go.transform)
            {
                SelectFrame.SetActive(true);
                SelectFrame.transform.parent = go.transform;
                SelectFrame.transform.localPosition = new Vector3(0, 0, -10);
                SelectFrame.transform.localScale = new Vector3(1, 1, 1);
                
                int ind = int.Parse(go.name.Replace("Unit", string.Empty)) - 1;
                updateDeck.SelectedDeckUcardPosition = ind;
            }
            else
            {
                resetSelectUnit();
            }
            UnitSpaceController.IsShowEjectButton();
            StartCoroutine(UnitSpaceController.reviewCard());
        }

        private void resetSelectUnit()
        {
            SelectFrame.SetActive(false);
            // The frame is parked under MainParts and the selected position goes back to -1.
            SelectFrame.transform.parent = MainParts.transform;
            // 悪魔耐久値回復装置用インデックスの初期化
            updateDeck.SelectedDeckUcardPosition = -1;
        }


        private void btnOnSlideParty()
        {
            // Only when the flick menu reports drag-free and the arrows are visible are the arrows
            // disabled for a moment.
            if (IsSlide() == true && FlickButtons.activeSelf == true)
            {
                StartCoroutine(FlickButtonOnOffSwitch());
            }
        }
        private bool IsSlide()
        {
            FlickMenu fm = FlickMenuGo.GetComponent<FlickMenu>();
            return fm.IsDragFree();
        }

        private IEnumerator FlickButtonOnOffSwitch()
        {
            // Arrows lose their colliders and drop to half alpha, then come back after 1.1 s of
            // scaled time.
            FlickButtonOnOff(false);
            yield return new WaitForSeconds(1.1f);
            FlickButtonOnOff(true);
        }
        private void FlickButtonOnOff(bool onoff)
        {
            GameObject goBtnLeft = FlickButtons.transform.FindChild("BtnLeft").gameObject;
            GameObject goBtnRight = FlickButtons.transform.FindChild("BtnRight").gameObject;
            goBtnLeft.GetComponent<BoxCollider>().enabled = onoff;
            goBtnRight.GetComponent<BoxCollider>().enabled = onoff;
            if (onoff == true)
            {
                goBtnLeft.transform.Find("img").GetComponent<UISprite>().color = new Color(1, 1, 1, 1);
                goBtnRight.transform.Find("img").GetComponent<UISprite>().color = new Color(1, 1, 1, 1);
            }
            else
            {
                goBtnLeft.transform.Find("img").GetComponent<UISprite>().color = new Color(1, 1, 1, 0.5f);
                goBtnRight.transform.Find("img").GetComponent<UISprite>().color = new Color(1, 1, 1, 0.5f);
            }
        }

        /// <summary>
        /// デッキインデックスを変更する
        /// </summary>
        private void changeDeckIndex()
        {
            // Derives the ring index from deck.Id and drops any slot selection; callers must set
            // deck first.
            updateDeck.SelectedDeckIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
            updateDeck.SelectedDeckUcardPosition = -1;
        }

        /// <summary>
        /// goを受け取りそれに合致した悪魔インデックスを取得
        /// </summary>
        public GameObject GetDeckCardObject(GameObject DeckObject , int index)
        {
            // Returns the child at index; Unity throws when index is out of range.
            return DeckObject.transform.GetChild(index).gameObject;
        }

        #region LEADER_SKILL
        public void DoLeaderChange(int index)
        {
            // Only occupied slots can become leader. The row is found from the deck's ring index
            // and the LeaderMark is shown only on the chosen slot. The change is then saved and
            // the skill text refreshed.
            int selectedIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
            if (deck.IsPositioned(index))
            {
                SoundManager.Instance.PlaySE("SE028");
                GameObject partyRow = UiGrid.transform.GetChild(selectedIndex).gameObject;
                {
                    GameObject unitSlot = null, leaderMark = null;
                    int count = partyRow.transform.childCount;
                    // Requires every child of the row to be a slot named Unit1 upward, since
                    // FindChild is called once per child.
                    for (int i=0;i < count ;i++)
                    {
                        unitSlot = partyRow.transform.FindChild("Unit" + (i + 1)).gameObject;
                        leaderMark = unitSlot.transform.FindChild("LeaderMark").gameObject;
                        leaderMark.SetActive(i == index ? true : false);
                    }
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

        private void toggleLeaderChangeObjects()
        {
            updateSelectUnit(null, 0);
            // Mode is read from the cancel button: hidden means leader mode is being entered.
            bool isLeaderChange = !LeaderChangeCancelButton.activeSelf;
            if (isLeaderChange)
            {
                UnitSpaceController.resetEjectButton();
            }
            else
            {
                UnitSpaceController.IsShowEjectButton();
            }
            // Entering leader mode fades the overlay in, hides the flick arrows, shows the cancel
            // button and fades the pager out; leaving reverses each step.
            TweenAlpha.Begin(OverLay, 0.1f, isLeaderChange ? 0.785f : 0f).from = isLeaderChange ? 0f : 0.785f;
            FlickButtons.SetActive(!isLeaderChange);
            LeaderChangeCancelButton.SetActive(isLeaderChange);
            // The outer loop runs once per row and restarts the same pager fades each pass; the
            // final alpha is 0 when entering leader mode and 1 when leaving.
            int i = UiGrid.transform.childCount;
            while (--i >= 0)
            {
                float from = isLeaderChange ? 1f : 0f;
                foreach (Transform child in UiPager.transform)
                {
                    GameObject target = child.gameObject;
                    TweenAlpha.Begin(target, 0.1f, isLeaderChange ? 0f : 1f).from = from;
                }
            }
            // A second, 0.2 s fade on OverLay follows, and its overlay child's collider is enabled
            // only in leader mode.
            OverLay.SetActive(true);
            TweenAlpha.Begin(OverLay, 0.2f, !isLeaderChange ? 0f : 0.8f).from = isLeaderChange ? 0f : 0.8f;

            IsLeaderChangeMode = !IsLeaderChangeMode;

            BoxCollider overlay = 
                OverLay.transform.FindChild("overlay").GetComponent<BoxCollider>();
            overlay.enabled = isLeaderChange;
        }

        public void endStartMove()
        {
            viewNonMainParty(true);
        }

        /// <summary>
        /// Scales every row except the current one to zero or back to one; the current row is child
        /// Id - 1, so Id 3 skips child 2.
        /// </summary>
        private void viewNonMainParty(bool view)
        {
            int max_count = UiGrid.transform.childCount;
            int deckNo = int.Parse(deck.Id) - 1;
            for (int i = 0; i < max_count; i++)
            {
                if (deckNo == i) continue;
                Transform tr = UiGrid.transform.GetChild(i);
                if (view)
                {
                    tr.localScale = new Vector3(1f, 1f, 1f);
                }
                else
                {
                    tr.localScale = new Vector3(0f, 0f, 0f);
                }
            }
        }
        #endregion LEADER_SKILL

        public void TouchStart()
        {
            // Records the press point and, in non-drag mode, enlarges the grid collider to centre
            // y 0, z -700 and height 540; TouchRemove sets centre y 92, z 0 and height 155.
            Vector3 vec = Input.mousePosition;
            touchPosition = Camera.main.ScreenToWorldPoint(vec);
            if (!UseDragFunc)
            {
                BoxCollider bc = UiGrid.GetComponent<BoxCollider>();
                Vector3 cpos = bc.center;
                cpos.y = 0;
                cpos.z = -700;
                bc.center = cpos;
                cpos = bc.size;
                cpos.y = 540;
                bc.size = cpos;
            }
        }
#region STR_CHANGE
        
        /// <param name="go"></param>
        public void TouchRemove(GameObject go)
        {
            // In non-drag mode, a release on an object other than UiGrid is ignored while any
            // touch has not ended; otherwise the grid collider is set back and the lite window
            // hidden.
            if (!UseDragFunc)
            {
                if (go != UiGrid && Input.touchCount > 0)
                {
                    for (int i = 0; i < Input.touchCount; ++i)
                    {
                        if (Input.GetTouch(i).phase != TouchPhase.Ended)
                        {
                            return;
                        }
                    }
                }
                BoxCollider bc = UiGrid.GetComponent<BoxCollider>();
                Vector3 cpos = bc.center;
                cpos.y = 92f;
                cpos.z = 0;
                bc.center = cpos;
                cpos = bc.size;
                cpos.y = 155;
                bc.size = cpos;
                offLiteWindow();
            }

            // サーチボックスでの移動
            if (!UnitListSpace.transform.FindChild("FlickList/FlickList/ScrollBox/BoxCollider").gameObject.activeSelf) return;
            // Swipes are ignored while the list's scroll box collider is inactive, and, when
            // UseDragFunc is set, during leader mode or while a drag holds clickDeck_ok false.
            bool isLeaderChange = LeaderChangeCancelButton.activeSelf;
            if (UseDragFunc && (!clickDeck_ok || isLeaderChange)) return;
            Vector3 vec = Input.mousePosition;
            // A horizontal move of more than 0.2 world units is a swipe. A leftward move advances
            // the ring through moveViewDeckLeft, a rightward move steps it back, and in leader
            // mode neither happens. Example: press at x 1.0 and release at 0.7 advances.
            touchRemovePosition = Camera.main.ScreenToWorldPoint(vec);
            //偏移値を0.2fに変更
            if (touchPosition.x - 0.2f > touchRemovePosition.x)
            {
                if (!isLeaderChange)
                    moveViewDeckLeft();
            }
            else if (touchPosition.x + 0.2f < touchRemovePosition.x)
            {
                if (!isLeaderChange)
                    moveViewDeckRight();
            }
            else
            {
                //0.2秒以下のタップ場合は、カードをタップしたのと同じ処理を通す
                if (countEnd(0.2f) && !UseDragFunc && TapCardObject != null)
                {
                    // Otherwise a release within 0.2 s of the press in non-drag mode replays
                    // OnClickDeckUnit on the remembered unit.
                    OnClickDeckUnit(TapCardObject);
                }
            }
            // Any release ends the pending tap.
            TapCardObject = null;
        }
#endregion
        /// <summary>
        /// Moves the deck right.
        /// </summary>
        public void moveViewDeckRight()
        {
            // Steps the ring back by one; moveViewDeckLeft steps it forward.
            deckMove(-1);
        }

        /// <summary>
        /// Moves the deck left.
        /// </summary>
        public void moveViewDeckLeft()
        {
            deckMove(1);
        }

        private void deckMove(int param)
        {
            bool isLeaderChange = LeaderChangeCancelButton.activeSelf;
            // Refused in leader mode or during a drag; clickDeck_ok then stays false until the
            // first changeOK callback from the move tweens.
            if ((UseDragFunc && !clickDeck_ok) || isLeaderChange) return;
            clickDeck_ok = false;
            // selectIndex is the new centre ring position. Each row's ring index sets its target
            // x: new centre 0, old centre -320 * param, two ahead -320 * param and three ahead 640
            // * param (those two hidden at once), others 320 * param. Moving rows start 320 *
            // param further out and tween in.
            int selectIndex = couterUp(param);
            for (int i = 0; i < MAX_LIST_ITEMS; i++)
            {
                GameObject go = UiGrid.transform.GetChild(i).gameObject;
                C.Ucard.Object.PartyObject partyObject = go.GetComponent<C.Ucard.Object.PartyObject>();
                int index = (int.Parse(partyObject.Structure.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
                const float MAX_DISPLAY_DISTANCE = 320;
                // 一つ前のデッキ用
                bool beforeFlag = false;
                // 移動するかどうか
                bool moveFlag = true;
                // Example with param 1 and old index 0: row 1 slides from 320 to 0, and row 0 from
                // 0 to -320 and is hidden when done. Rows 4 and 5 slide from 640 to 320 and are
                // hidden. Rows 2 and 3 are hidden at once at -320 and 640.
                float setX = MAX_DISPLAY_DISTANCE * param;
                // 中央で止まるデッキ
                if (couterUp(1 * param) == index)
                {
                    setX = 0;
                    moveFlag = true;
                    beforeFlag = true;
                }
                // 右端のデッキ
                else if (couterUp(2 * param) == index)
                {
                    setX = -MAX_DISPLAY_DISTANCE * param;
                    moveFlag = false;
                }
                // 左端のデッキ
                else if (couterUp(3 * param) == index)
                {
                    setX = (2 * MAX_DISPLAY_DISTANCE) * param;
                    moveFlag = false;
                }
                else if (couterUp(0) == index)
                {
                    setX = -MAX_DISPLAY_DISTANCE * param;
                }
                Vector3 localPos = go.transform.localPosition;
                if (moveFlag)
                {
                    float times = 0.25f;
                    localPos.x = setX + (MAX_DISPLAY_DISTANCE * param);
                    go.transform.localPosition = localPos;
                    Hashtable moveArgs = new Hashtable();
                    moveArgs.Add("x", setX);
                    moveArgs.Add("islocal", true);
                    moveArgs.Add("time", times);
                    moveArgs.Add("delay", 0.05f);
                    moveArgs.Add("oncomplete", "changeOK");
                    moveArgs.Add("oncompletetarget", gameObject);
                    // The new centre passes -1 so changeOK leaves it visible; every other moving
                    // row passes its child position and is hidden on completion.
                    if(beforeFlag)
                    {
                        moveArgs.Add("oncompleteparams", -1);

                    }
                    else
                    {
                        moveArgs.Add("oncompleteparams", i);
                    }
                    iTween.MoveTo(go, moveArgs);

                    go.SetActive(true);
                }
                else
                {
                    localPos.x = setX;
                    go.transform.localPosition = localPos;
                    go.SetActive(false);
                }

                // ページャーの更新
                Transform child = UiPager.transform.GetChild(i);


                var uisprite = child.GetComponent<UISprite>();
                // The pager dot is chosen by child position i, so child order must match ring
                // index.
                if (selectIndex == i)
                {
                    uisprite.spriteName = "IconPager_Point";
                }
                else
                {
                    uisprite.spriteName = "IconPager_Frame";
                }
            }
            // When the centre deck really changed, it becomes current in User.St, the request data
            // and the raid preference, then the header is refreshed and the owned-card list
            // redrawn.
            SoundManager.Instance.PlaySE("SE012");
            UserBattleDeckStructure newDeck = allDecks[selectIndex];
            if (deck.Id != newDeck.Id)
            {
                deck = newDeck;
                User.St.UpdateCurrentDeckKey(deck.Id);
                updateDeck.updateRequestData();
                updateDeck.SelectedDeckIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
                User.St.CurrentDeckKey = deck.Id;
                PlayerPrefs.SetString("UcardRaidDeckCurrentKey", deck.Id);
                changeDeckIndex();
                UpdateView();
                StartCoroutine(UidateListParam());
            }
        }

        private void changeOK(int index)
        {
            // Tween callback for each moving row: re-enables input, then hides the row unless it
            // is the new centre (-1).
            clickDeck_ok = true;
            if (index != -1)
            {
                GameObject go = UiGrid.transform.GetChild(index).gameObject;
                go.SetActive(false);
            }
        }

        private int couterUp(int val)
        {
            // SelectedDeckIndex + val wrapped into 0 to 5. A negative sum is wrapped by adding 6
            // once, so sums below -6 stay negative. Examples: index 0 with val -1 gives 5, index 5
            // with val 1 gives 0, index 1 with val -3 gives 4.
            int selectIndex = (int)updateDeck.SelectedDeckIndex;
            val = selectIndex + val;
            if (val < 0)
            {
                val = MAX_LIST_ITEMS + val;
            }
            else
            {
                val = val % MAX_LIST_ITEMS;
            }
            return val;
        }

        private void addBtnMsgTouch(GameObject go)
        {
            // Adds press and release messages so TouchStart and TouchRemove run for this unit;
            // each call adds a new pair of components.
            UIButtonMessage pressMessage = go.AddComponent<UIButtonMessage>();
            pressMessage.target = gameObject;
            pressMessage.functionName = "TouchStart";
            pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

            UIButtonMessage releaseMessage = go.AddComponent<UIButtonMessage>();
            releaseMessage.target = gameObject;
            releaseMessage.functionName = "TouchRemove";
            releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;

        }

        private void redirectToOragnizeSkill()
        {
            // Opens the auto-organize popup with a fade and a scale-in from 0.01, hiding any
            // earlier result window; refused for decks on expedition.
            if (User.St.HasDeckGoneToExpedition(getUserDeck.Id) == true )
            {
                PopupArea.Instance.Show(FormatText.DECK_HAS_GONE_TO_EXPEDITION);
                return;
            }

            SoundManager.Instance.PlaySE("SE010");
            GameObject AutoPop_window = AutoSelectPop.transform.FindChild("wins").gameObject;
            GameObject AutoPop_overlay = AutoSelectPop.transform.FindChild("overlay").gameObject;
            GameObject AutoPop_winRes = AutoSelectPop.transform.FindChild("wins_res").gameObject;
            AutoPop_winRes.SetActive(false);
            AutoPop_window.transform.localScale = new Vector3(1f, 1f, 1f);
            TweenAlpha.Begin(AutoPop_overlay, 0.15f, 0.8f).from = 0f;
            TweenAlpha.Begin(AutoPop_window, 0.15f, 1f).from = 0f;

            iTween.ScaleFrom(AutoPop_window, iTween.Hash("x",0.01f,"y",0.01f, "time", 0.2f));

            AutoSelectPop.SetActive(true);
        }
        private void hideAutoPop()
        {
            // Close path: shrinks the window, and closeAutoPop deactivates the popup when the
            // shrink finishes.
            SoundManager.Instance.PlaySE("SE010");
            AutoPosminimum(true);
        }

        private void hideAutoResPop()
        {
            // Closes the popup at once, without the shrink animation.
            SoundManager.Instance.PlaySE("SE010");
            closeAutoPop();
        }

        private void switchAutoPop(string msg,bool changeFlag)
        {
            // Shrinks the choice window without closing the popup, optionally redraws every slot,
            // then shows the result window titled msg, scaling in from 0.01.
            AutoPosminimum(false);
            if (changeFlag)
            {
                reloadFunc(-1);
            }
            GameObject AutoPop_winRes = AutoSelectPop.transform.FindChild("wins_res").gameObject;
            GameObject titleGo = AutoSelectPop.transform.FindChild("wins_res/parts/title").gameObject;
            titleGo.GetComponent<UILabel>().text = msg;

            TweenAlpha.Begin(AutoPop_winRes, 0.15f, 1f).from = 0f;
            // An existing TweenScale is reset and replayed; otherwise one is created.
            TweenScale sc = AutoPop_winRes.GetComponent<TweenScale>();
            if (sc)
            {
                sc.enabled = false;
                sc.Reset();
                sc.from = new Vector3(0.01f, 0.01f, 0.01f);
                sc.to = new Vector3(1f, 1f, 1f);
                sc.enabled = true;
            }
            else
            {
                sc = TweenScale.Begin(AutoPop_winRes, 0.2f, new Vector3(1f, 1f, 1f));
                sc.from = new Vector3(0.01f, 0.01f, 0.01f);
            }
            AutoPop_winRes.SetActive(true);
        }

        /// <summary>
        /// Fades the overlay over 0.4 s and the window over 0.1 s while scaling it to 0.01; with
        /// end set, closeAutoPop runs when the scale finishes.
        /// </summary>
        private void AutoPosminimum(bool end)
        {
            GameObject AutoPop_window = AutoSelectPop.transform.FindChild("wins").gameObject;
            GameObject AutoPop_overlay = AutoSelectPop.transform.FindChild("overlay").gameObject;
            TweenAlpha.Begin(AutoPop_overlay, 0.4f, 0f).from = 0.8f;
            TweenAlpha.Begin(AutoPop_window, 0.1f, 0f).from = 1f;
            if (end)
            {
                iTween.ScaleTo(AutoPop_window, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.2f, "oncomplete", "closeAutoPop", "oncompletetarget", gameObject));
            }
            else
            {
                iTween.ScaleTo(AutoPop_window, iTween.Hash("x", 0.01f, "y", 0.01f, "time", 0.2f));
            }
        }

        private void closeAutoPop()
        {
            AutoSelectPop.SetActive(false);
        }

        private void AutoSelectRun(GameObject go)
        {
            // A null button means the silent pass from autoSelect: the type_all button supplies
            // the label and no result popup is shown.
            bool isInitial = false;
            if (go == null) {
                go = AutoSelectPop.transform.FindChild("wins/buttons/type_all").gameObject;
                isInitial = true;
            }
            SoundManager.Instance.PlaySE("SE010");
            string namestr = go.transform.name;
            string useTypeStrKey = string.Empty;
            // Result text is the pressed button's label plus a fixed suffix.
            string text = go.transform.FindChild("Label")
                                .GetComponent<UILabel>().text
                  + "に設定しました。";
            /****************************************************/
            //リーダーからセットする
            int i = 0;

            // Hides every leader mark in the current deck's row before re-organizing.
            int selectedIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
            GameObject UiGridChild = UiGrid.transform.GetChild(selectedIndex).gameObject;
            int max_count = UiGridChild.transform.childCount;
            for (i = 0; i < max_count; i++)
            {
                GameObject unitSlot = UiGridChild.transform.FindChild("Unit" + (i + 1))
                                        .gameObject;
                GameObject leaderMark = unitSlot.transform.FindChild("LeaderMark")
                                        .gameObject;
                leaderMark.SetActive(false);
            }
            /****************************************************/
            switch (namestr)
            {
                // Button names map to a card TypeKey filter; any other name, type_all included,
                // leaves the key empty and allows every type.
                case "type_d":
                    useTypeStrKey = "6";
                    break;
                case "type_e":
                    useTypeStrKey = "3";
                    break;
                case "type_f":
                    useTypeStrKey = "1";
                    break;
                case "type_h":
                    useTypeStrKey = "5";
                    break;
                case "type_t":
                    useTypeStrKey = "4";
                    break;
                case "type_w":
                    useTypeStrKey = "2";
                    break;
            }

            // Candidates come from User.St's autoorganize ordering; null entries, cards on
            // expedition and facility owners are removed.
            List<UserCardStructure> sortedUcards =
                User.St.GetSortedUcards("autoorganize", false);

            // 探索中の悪魔
            List<string> cardIdsOnExpedition = User.St.GetCardIdsOnExpedition();
            sortedUcards.RemoveAll(ucard =>
            {
                if (ucard == null) return true;
                return cardIdsOnExpedition.Contains(ucard.Id);
            });
            // 施設持ちの悪魔
            List<string> facilityOwnerCardIds = User.St.GetFacilityOwnerCardIds();
            sortedUcards.RemoveAll(ucard =>
            {
                if (ucard == null) return true;
                return facilityOwnerCardIds.Contains(ucard.Id);
            });

            // Greedy fill: walking the sorted list, each card of the chosen type (or any type) is
            // taken while its BattlePt fits the remaining DeckPt. The loop ends once more than six
            // are taken or the points reach exactly zero. Example, DeckPt 20 and points 8, 15, 7,
            // 5: 8 leaves 12, 15 is skipped, 7 leaves 5, 5 leaves 0 and stops with three cards.
            var ResultUcard = new List<UserCardStructure>();
            int DeckPt = deck.DeckPt;
            int max_countii = sortedUcards.Count;
            for (i = 0; i < max_countii; i++)
            {
                UserCardStructure CarderSubi = sortedUcards[i];
                if (useTypeStrKey.Length == 0)
                {
                    if (DeckPt - CarderSubi.BattlePt >= 0)
                    {
                        ResultUcard.Add(CarderSubi);
                        DeckPt -= CarderSubi.BattlePt;
                        if (ResultUcard.Count > MAX_LIST_ITEMS || DeckPt == 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    if (useTypeStrKey == CarderSubi.Card.TypeKey)
                    {
                        if (DeckPt - CarderSubi.BattlePt >= 0)
                        {
                            ResultUcard.Add(CarderSubi);
                            DeckPt -= CarderSubi.BattlePt;
                            if (ResultUcard.Count > MAX_LIST_ITEMS || DeckPt == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            max_countii = ResultUcard.Count;
            if (max_countii > 0)
            {
                // Short results are padded with nulls up to five entries before the deck is
                // rebuilt; an empty result leaves the deck untouched.
                if (ResultUcard.Count < 5)
                {
                    for (i = ResultUcard.Count; i < 5; i++)
                    {
                        ResultUcard.Add(null);
                    }
                }
                //先頭にリーダーを配置する。
                deck.SetLeaderPosKey(0);
                deck.SetUcardAuto(ResultUcard);
                User.St.CurrentDeckKey = deck.Id;
                PlayerPrefs.SetString("UcardRaidDeckCurrentKey", deck.Id);
                updateDeck.updateRequestData();
                updateDeck.SelectedDeckIndex = (int.Parse(deck.Id) - 1) % MAX_NORMALLY_PARTY_NUM;
                User.St.UpdateDeck(deck);
                deck = User.St.GetCurrentRaidDeck();
                if (!isInitial) switchAutoPop(text, true);
            }
            else
            {
                // Nothing matched; only an interactive run reports it.
                if ( !isInitial ) switchAutoPop("該当する悪魔が存在しませんでした。", false);
            }
        }



        public void reloadFunc(int ind)
        {
            // reviewDeck runs up to its single yield inside StartCoroutine, so the deck and row
            // are updated before UidateListParam starts.
            StartCoroutine(reviewDeck(ind));
            StartCoroutine(UidateListParam());
        }

        public void HitGuardOn()
        {
            // Raised while the lite window is shown and dropped by HideLiteWindow.
            HitGuard.SetActive(true);
        }

        public void HitGuardOff()
        {
            HitGuard.SetActive(false);
        }


        private void makeLiteWindow()
        {
            // Creates the single status window that ShowLiteWindow reuses and finds by the name
            // status; the experience bar is left-pivoted so scaling its width grows it from the
            // left edge.
            GameObject win = GetInstantiate(StatusPrefab);
            win.transform.parent = LiteStatusWin.transform;
            win.name = "status";
            win.transform.localPosition = Vector3.zero;
            win.transform.localScale = new Vector3(1f, 1f, 1f);
            Transform expBarTr = win.transform.FindChild("dynamic_parts/Sprite (LineA)");
            expBarTr.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;

            liteWindowOrgPos = LiteStatusWin.transform.localPosition;
        }

        private void ShowLiteWindow(UserCardStructure ucard)
        {
            // A null card hides the window; otherwise the guard is raised and each field filled
            // from ucard before the window slides in.
            if (ucard != null)
            {
                HitGuardOn();
                GameObject status =
                    LiteStatusWin.transform.FindChild("status").gameObject;
                GameObject nameGO = status.transform.FindChild("dynamic_parts/UnitName")
                                            .gameObject;
                GameObject hpGO = status.transform.FindChild("dynamic_parts/NumHp")
                                        .gameObject;
                GameObject attackGO =
                    status.transform.FindChild("dynamic_parts/NumAttack")
                          .gameObject;
                GameObject defenceGO =
                    status.transform.FindChild("dynamic_parts/NumDefense")
                          .gameObject;
                GameObject healGO = status.transform.FindChild("dynamic_parts/NumHeal")
                                          .gameObject;
                GameObject levelGO =
                    status.transform.FindChild("dynamic_parts/TypeLines/Label")
                          .gameObject;
                GameObject nextGO =
                    status.transform.FindChild("dynamic_parts/NumNextLv")
                          .gameObject;

                UpdateText(nameGO, ucard.Name);
                UpdateText(hpGO, ucard.Hp.ToString());
                UpdateText(attackGO, ucard.Power.ToString());
                UpdateText(defenceGO, ucard.Defence.ToString());
                UpdateText(healGO, ucard.Heal.ToString());
                UpdateText(levelGO, string.Format("LV {0}", ucard.Level));

                // Experience still needed for the next level.
                var nextKeiken = ucard.NextKeiken - ucard.CurrentKeiken;
                UpdateText(nextGO, nextKeiken.ToString());

                UISprite ranks =
                    status.transform.FindChild("dynamic_parts/IconRank").GetComponent<UISprite>();
                ranks.spriteName = ucard.Rank.RateIconSpriteName;

                UISprite typeLine =
                    status.transform.FindChild("dynamic_parts/TypeLines/TypeLine")
                          .GetComponent<UISprite>();
                var card = ucard.Card;
                typeLine.spriteName = card.Type.TypelineSpriteName;

                LiteStatusWin.SetActive(true);
                Transform expBarTr = status.transform.FindChild("dynamic_parts/Sprite (LineA)");
                expBarTr.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
                Vector3 expBarScale = expBarTr.localScale;

                // Bar width is 110 times the level progress, and 0 when there is no experience or
                // it exceeds the next threshold. Example: 30 of 120 gives 27.5.
                expBarScale.x = 0;
                if (ucard.CurrentKeiken > 0 && ucard.CurrentKeiken <= ucard.NextKeiken)
                {
                    expBarScale.x = 110.0f * (ucard.CurrentKeiken / (float)ucard.NextKeiken);
                }
                expBarTr.localScale = expBarScale;

                var imageAbInfo = card.Image166x156AbInfo;
                // Without image info this returns here, before the skill slots are filled and
                // before viewLiteWindow slides the window in.
                if (imageAbInfo == null) return;

                // The thumbnail loads asynchronously; the callback ignores a null texture and
                // scales the image to 48 when one arrives.
                var aRManager = new AssetBundleRequestManager<Texture2D>(imageAbInfo);
                aRManager.SetCallback(texture =>
                {
                    if (texture == null) return;
                    GameObject go =
                        status.transform.FindChild("dynamic_parts/CardImage/Thumb")
                              .gameObject;
                    SetUITexture(go, texture);
                    go.transform.localScale = new Vector3(48.0f, 48.0f, 1.0f);
                });
                StartCoroutine(aRManager.Load());

                GameObject skillslot1 =
                    status.transform.FindChild("dynamic_parts/skillslot/skillslot1")
                          .gameObject;
                GameObject skillslot2 =
                    status.transform.FindChild("dynamic_parts/skillslot/skillslot2")
                          .gameObject;
                GameObject noUse =
                    status.transform.FindChild("dynamic_parts/skillslot/noUse")
                          .gameObject;
                // Only the first two skills are shown and missing ones stay Blank; the second slot
                // is greyed and noUse shown when the card allows fewer than two.
                var uskillnum = ucard.Uskills;
                string skillIconString1 = "Blank", skillIconString2 = "Blank";
                for (int i = 0; i < uskillnum.Count; i++)
                {
                    if (i == 0)
                        skillIconString1 = uskillnum[i].Skill.SkillIcon;
                    else if (i == 1)
                        skillIconString2 = uskillnum[i].Skill.SkillIcon;
                }
                if (ucard.MaxUskillCount < 2)
                {
                    skillslot2.GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                    noUse.SetActive(true);
                }
                else
                {
                    skillslot2.GetComponent<UISprite>().color = new Color(1f, 1f, 1f);
                    noUse.SetActive(false);
                }
                skillslot1.GetComponent<UISprite>().spriteName = skillIconString1;
                skillslot2.GetComponent<UISprite>().spriteName = skillIconString2;
                viewLiteWindow();
            }
            else
            {
                LiteStatusWin.SetActive(false);
            }
        }

        private void viewLiteWindow()
        {
            // The window slides from x 320 to x 0 at z -400 after a 0.2 s delay, lower in leader
            // mode (y -150) than otherwise (y 20). callWhenFinished is cleared so the hide
            // callback left on the tween does not fire after showing.
            float posY;
            if (IsLeaderChangeMode)
            {
                posY = -150f;
            }
            else
            {
                posY = 20f;
            }
            Vector3 localPos = LiteStatusWin.transform.localPosition;
            localPos.x = 320;
            localPos.y = posY;

            LiteStatusWin.transform.localPosition = localPos;
            TweenPosition tp = LiteStatusWin.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                tp.Reset();
                tp.delay = 0.2f;
                tp.duration = 0.15f;
                tp.from = localPos;
                tp.to = new Vector3(0, posY, -400);
                tp.callWhenFinished = string.Empty;
                tp.enabled = true;
            }
            else
            {
                // Without a TweenPosition component, one is created towards the current position,
                // so the window appears in place after the delay.
                tp = TweenPosition.Begin(LiteStatusWin, 0.15f, localPos);
                tp.delay = 0.2f;
            }
        }
        

        /// <summary>
        /// Entry point used by TouchRemove to hide the window.
        /// </summary>
        public void offLiteWindow()
        {
            HideLiteWindow();
        }

        private void HideLiteWindow()
        {
            // Drops the guard, then slides an active window back to x 320; visibleLiteStatus
            // deactivates it when the tween ends.
            HitGuardOff();
            if (LiteStatusWin.activeSelf)
            {
                float posY;
                if (IsLeaderChangeMode)
                {
                    posY = -150f;
                }
                else
                {
                    posY = 20f;
                }
                Vector3 localPos = LiteStatusWin.transform.localPosition;
                localPos.y = posY;
                TweenPosition tp = LiteStatusWin.GetComponent<TweenPosition>();
                if (tp != null)
                {
                    tp.enabled = false;
                    tp.Reset();
                    tp.delay = 0f;
                    tp.duration = 0.15f;
                    tp.from = LiteStatusWin.transform.localPosition;
                    tp.to = new Vector3(320, posY, -400);
                    tp.callWhenFinished = "visibleLiteStatus";
                    tp.eventReceiver = gameObject;
                    tp.enabled = true;
                }
                else
                {
                    tp = TweenPosition.Begin(LiteStatusWin, 0.15f, LiteStatusWin.transform.localPosition);
                    tp.delay = 0f;
                    tp.callWhenFinished = "visibleLiteStatus";
                    tp.eventReceiver = gameObject;
                }
            }
        }

        private void visibleLiteStatus()
        {
            // Tween end callback: clears topPosFlg and deactivates the window.
            topPosFlg = false;
            LiteStatusWin.SetActive(false);
        }
    }
}
