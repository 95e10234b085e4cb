/*
 * Runs the card union screen in three steps, held in progress: pick a base card, pick material
 * cards, then a confirmation view that can execute the union. The current selection lives in a
 * DoUnion object kept in the global Storage under "UcardDoUnion", so it outlives a long-tap trip
 * to the UcardShow scene and back; AfterInit restores the step, page and filters on that return.
 * ListPager drives paging: it calls setPageItems, which calls drawItem, which reads the sorted,
 * filtered candidates for the current step through getUcardByIndex. Confirming runs startUnitAnime
 * and DisplayResult, and checkAddSPCard sets SPUnionFlag. runUnionDo then walks a chain of checks
 * and popups before processUnionDo calls doUnion.Process, plays showUnitAnime and moves on to
 * UcardUnionDo.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Models;
using UIScripts.CommonParts;

namespace C
{
    /// <summary>
    /// Scene controller for the union screen. The public GameObject and controller fields are set
    /// from the Unity scene through serialization, and the code below looks up many of their
    /// children by fixed names, so those names must match the scene hierarchy.
    /// </summary>
    public class UcardUnionBaseController2 : UcardListBase
    {
        /// <summary>
        /// Stored as the UcardShow back-scene key in OnLongTapObject, so the detail screen returns
        /// to this scene.
        /// </summary>
        private const string UnionSceneName = "UcardUnion2";
        
        public GameObject goHeadlineBack;
        public GameObject goContents;
        public GameObject goBackButton;
        public GameObject UcardZone;
		public GameObject go_BoxColider;
        public GameObject go_Pager;
		public GameObject NextButton; 
		public GameObject ExecuteUnionButton;
        /// <summary>
        /// Input guard shown while runUnionDo checks and confirms; PushOK hides it again. Its
        /// "overlay" child carries the tap-to-skip button message that showUnitAnime and startSE
        /// switch on and off.
        /// </summary>
        public GameObject goPushGuard;
        public GameObject CardSpace;
        public GameObject chooseMainCardTitle;
        public GameObject Footer;
        public GameObject SkillAddTextParts;
        public GameObject SkillLostTextParts;
		public GameObject AddSkillExp;
        public GameObject LimitBreak;
		public GameObject SkillLost;
		public GameObject SkillInherit;
        public GameObject TextSkillCaution;
        public GameObject goUnionExpGauge;
        public GameObject UnionExpGaugeBar;
        public GameObject goUnionResult;
        public GameObject BaseCardZone;
		public GameObject MaterialCardZone;
		/// <summary>
		/// Shown by RedirectToUnionDo just before the scene change to the union result.
		/// </summary>
		public GameObject Whiteout;
        /// <summary>
        /// Instantiated once by InitializeBaseCard; later code finds the instance as child 0 of
        /// BaseCardZone and by the path "BaseCard(Clone)".
        /// </summary>
        public GameObject BaseCardPrefab;
        public GameObject FilterButtons;
        /// <summary>
        /// Template for every list cell in InitListView and every material slot in
        /// InitializeMaterialCards.
        /// </summary>
        public GameObject Unit;
        /// <summary>
        /// Replaced in AfterInit by the component on UcardZone, then set up as a grid of 4 columns
        /// with 80 by 75 cells.
        /// </summary>
        public Object.TableListViewController listViewController;
        public global::UIScripts.CommonParts.ListPager listPager;
        public global::UIScripts.CommonParts.FlickListManager flickListManager;
        /// <summary>
        /// Replaced in AfterInit by the component on MaterialCardZone; InitializeMaterialCards adds
        /// one slot object to it per selected material.
        /// </summary>
        public Object.UnionMaterialListViewController materialListViewController;
        
        /// <summary>
        /// Sort key for the material step, read lazily from PlayerPrefs "MaterialSortType" and
        /// defaulting to "Lv" when nothing is stored. The setter writes through to PlayerPrefs. An
        /// empty cached value counts as unloaded, so storing "" makes the next get reload and fall
        /// back to "Lv".
        /// </summary>
        public string MaterialSortKey
        {
            get {
                if (!string.IsNullOrEmpty(_materialSortKey)) {
                    return _materialSortKey;
                }
                _materialSortKey = PlayerPrefs.GetString("MaterialSortType");
                if (string.IsNullOrEmpty(_materialSortKey)) {
                    _materialSortKey = "Lv";
                }
                return _materialSortKey;
            }
            set {
                PlayerPrefs.SetString("MaterialSortType", value);
                _materialSortKey = value;
            }
        }
        private string _materialSortKey = null;
        
        /// <summary>
        /// View key for the material step, the stat shown on each cell. It caches and persists
        /// through "MaterialViewType" and defaults to "Lv", in the same way as MaterialSortKey.
        /// </summary>
        public string MaterialViewKey
        {
            get {
                if (!string.IsNullOrEmpty(_materialViewKey)) {
                    return _materialViewKey;
                }
                _materialViewKey = PlayerPrefs.GetString("MaterialViewType");
                if (string.IsNullOrEmpty(_materialViewKey)) {
                    _materialViewKey = "Lv";
                }
                return _materialViewKey;
            }
            set {
                PlayerPrefs.SetString("MaterialViewType", value);
                _materialViewKey = value;
            }
        }
        private string _materialViewKey = null;
        
        /// <summary>
        /// Sort direction for the material step. The getter rereads PlayerPrefs on every call and
        /// ignores the cached field for its answer: an empty or "false" value means descending, and
        /// any other stored string means ascending.
        /// </summary>
        public bool IsMaterialAsc
        {
            get {
                var val = PlayerPrefs.GetString("IsMaterialAsc");
                if (string.IsNullOrEmpty(val)) {
                    _isMaterialAsc = false;
                } else if (val == "false") {
                    _isMaterialAsc = false;
                } else {
                    _isMaterialAsc = true;
                }
                return _isMaterialAsc;
            }
            // The bool is stored as the string "true" or "false", which the getter parses back.
            set {
                var val = value;
                var str = "false";
                if (val == false) {
                    str = "false";
                } else {
                    str = "true";
                }
                PlayerPrefs.SetString("IsMaterialAsc", str);
                _isMaterialAsc = value;
            }
        }
        private bool _isMaterialAsc = false;

        /// <summary>
        /// Set by OnLongTapObject so that toggleUnitSelect ignores taps while the scene change to
        /// UcardShow runs.
        /// </summary>
        private bool IsChangingToUcardShow = false;
        /// <summary>
        /// Cached base-candidate list for the LimitBreak base filter, because building it compares
        /// every card with every other card. The cache is reused while
        /// LimitBreakBaseCandidatesChange is false. Only processUnionDo sets that flag back to
        /// true, so other changes to the owned cards within this scene do not rebuild the list.
        /// </summary>
        private List<Models.UserCardStructure> LimitBreakBaseCandidates = null;
        private bool LimitBreakBaseCandidatesChange = true;

        /// <summary>
        /// Union rules object loaded in AfterInit and used for gold, exp, skill and notice checks.
        /// drawItem fetches its own copy per cell.
        /// </summary>
        Models.UnionConditionStructure union = null;
        private Progress progress = Progress.ChooseBaseCard;
        /// <summary>
        /// Gold cost computed by UpdateCenterPanel for the current selection; runUnionDo compares
        /// it with the player's gold.
        /// </summary>
        private int useGold = 0;
        /// <summary>
        /// Set by checkAddSPCard when the selection triggers a limit break, skill exp, skill add or
        /// skill loss. It lets runUnionDo go ahead even when the base card's NextKeiken is below 1.
        /// </summary>
        private bool SPUnionFlag = false;
        /// <summary>
        /// Guards processUnionDo so doUnion.Process starts only once; it is reset only after a
        /// failed union so the player can retry.
        /// </summary>
        private bool startUnionDo = false;
        /// <summary>
        /// Card id lists taken once in AfterInit; drawItem uses them to black out cells of cards on
        /// expedition or owning a facility.
        /// </summary>
        private List<string> expeditionCardIds;
        private List<string> facilityOwnerCardIds;
        private bool unionDoFlg = false;
        private bool skipOK = false;
        /// <summary>
        /// When true, showUnitAnime skips the automatic redirect and startSE plays no sound.
        /// </summary>
        private bool AnimeSkip = false;
        /// <summary>
        /// Material predicate built by UpdateFilter. null means no filter; a non-null filter also
        /// makes GetMaterialCandidates drop locked, deck, no-sell and facility-owner cards.
        /// </summary>
        private MaterialCardFilter filter;
        /// <summary>
        /// Screen steps in flow order. DisprayResult is the confirmation view with the rotating
        /// cards.
        /// </summary>
        private enum Progress
        {
            ChooseBaseCard,
            ChooseMaterialCard,
            DisprayResult
        }
        
        /// <summary>
        /// Filter choices. They are saved to PlayerPrefs as ints, so reordering these members would
        /// change the meaning of saved values.
        /// </summary>
        private enum FilterState {
            AllMaterial,
            AddSkillExperience,
            AddSkill,
            LimitBreak
        }
        private delegate bool MaterialCardFilter(Models.UserCardStructure materialCard);
        /// <summary>
        /// Separate filter states for the base step and the material step, each saved under its own
        /// PlayerPrefs key. Only the base step uses its state directly, in GetBaseCandidates.
        /// </summary>
        private FilterState baseFilterState = FilterState.AllMaterial;
        private FilterState filterState = FilterState.AllMaterial;

        /// <summary>
        /// Every read fetches the DoUnion from the global Storage, and the "as" cast gives null
        /// when nothing or another type is stored there. AfterInit creates and stores one in that
        /// case, so the other methods can use it afterwards.
        /// </summary>
        private Models.DoUnion doUnion 	//主にマテリアル選択に使用する
        {
            get {
                return Utility.G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
            }
            set {
                Utility.G.Instance.Storage.Set("UcardDoUnion", value);
            }
        }
        
        /// <summary>
        /// Restores both filter states from PlayerPrefs, defaulting to AllMaterial. The stored int
        /// is cast without a range check.
        /// </summary>
        private void LoadFilterSetting() {
            baseFilterState = (FilterState)PlayerPrefs.GetInt("BaseFilterState", (int)FilterState.AllMaterial);
            filterState = (FilterState)PlayerPrefs.GetInt("MaterialFilterState", (int)FilterState.AllMaterial);
        }
        
        /// <summary>
        /// Sets both filter states back to AllMaterial and saves them, so the filters last only
        /// across a return from UcardShow.
        /// </summary>
        private void ResetFilterSetting() {
            baseFilterState = FilterState.AllMaterial;
            filterState = FilterState.AllMaterial;
            PlayerPrefs.SetInt("BaseFilterState", (int)baseFilterState);
            PlayerPrefs.SetInt("MaterialFilterState", (int)filterState);
        }
        
        /// <summary>
        /// Routes filter reads and writes to the state of the current step: baseFilterState in
        /// ChooseBaseCard, filterState in the other two steps. The setter saves to PlayerPrefs but
        /// does not rebuild the filter delegate; callers follow up with UpdateFilter or UpdateMask.
        /// </summary>
        private FilterState FilterStateProperty {
            get {
                return (progress == Progress.ChooseBaseCard)? baseFilterState: filterState;
            }
            set {
                if (progress == Progress.ChooseBaseCard) {
                    baseFilterState = value;
                    PlayerPrefs.SetInt("BaseFilterState", (int)value);
                } else {
                    filterState = value;
                    PlayerPrefs.SetInt("MaterialFilterState", (int)value);
                }
            }
        }
        
        /// <summary>
        /// Click handler for the sort sprites, swapped in for changeSortSelectImage in AfterInit.
        /// In the material step "Asc" and "Desc" only flip IsMaterialAsc, and any other sort type
        /// becomes both the material sort key and view key before the list goes back to page 1. In
        /// the other steps the base handler runs. The filter panel is toggled afterwards, except
        /// when checkStopShowAnime returns false and the handler returns early.
        /// </summary>
        protected void ChangeSortSelectImageForUnion(object sender, string sortType) {
            if (progress == Progress.ChooseMaterialCard) {
                if (!checkStopShowAnime()) {
                    return;
                }
                if (sortType != "Asc" && sortType != "Desc") {
                    updateSortSelectImage(sortType);
                    MaterialSortKey = sortType;
                    MaterialViewKey = sortType;
                }
                else if (sortType == "Asc") {
                    IsMaterialAsc = true;
                } else {
                    IsMaterialAsc = false;
                }
                ToggleViewSortButtonList();
                UpdateViewForSort();
            } else {
                changeSortSelectImage(sender, sortType);
            }
            ToggleFilterSelectButton();
        }

        /// <summary>
        /// Reached through the UIButtonMessage entries that AfterInit renames from
        /// ChangeViewValueType. It highlights the pressed button among the first six children of
        /// "Btns", which must exist, and stores the button's GameObject name as the view key of the
        /// current step. The material step has its own key.
        /// </summary>
        private void ChangeViewValueTypeForUnion(GameObject go) {
            SoundManager.Instance.PlaySE("SE010");

            var buttons = ViewValueTypes.transform.FindChild("Btns");
            for (var i = 0; i < 6; i++) {
                var child = buttons.GetChild(i);
                var sprite = child.FindChild("img").GetComponent<UISprite>();
                string spriteName = "UcardShowAbility";
                if (child.gameObject == go) {
                    spriteName = "UcardShowActive";
                }

                sprite.spriteName = spriteName;
            }

            if (progress == Progress.ChooseMaterialCard) {
                MaterialViewKey = go.name;
            } else {
                ViewKey = go.name;
            }
        }

        //ステータスを設定
        override public void AfterInit() {
        	//===データ取得===
            materialListViewController = MaterialCardZone.GetComponent<Object.UnionMaterialListViewController>();
        	// User must be set before the candidate queries below, which all go through User.St.
        	User = Utility.G.Instance.User;
            expeditionCardIds = User.St.GetCardIdsOnExpedition();
            facilityOwnerCardIds = User.St.GetFacilityOwnerCardIds();
            union = UnionConditionStructure.GetCurrent();
            // A DoUnion is created only when none is in Storage, so a selection made before a long
            // tap to UcardShow is still there on return.
            if (doUnion == null) {
                doUnion = new DoUnion();
                doUnion.Init();
            }
            // The base card defaults to the player's leader card.
            if (doUnion.GetMainUcard() == null) {
                doUnion.SetMainUcard(User.St.LeaderUcard);
            }
            // The base card can never also be a material; if it is, the whole material selection
            // is dropped.
            if (doUnion.IsMaterialUcard(doUnion.GetMainUcard())) {
                doUnion.ClearMaterialUcards();
            }
            // Drops stored materials that have since become invalid, such as locked or deck cards.
            ValidateMaterialCards();
            
            // Filters are kept only when returning from UcardShow without the "UcardUnionFromShow"
            // flag; any other entry starts from AllMaterial.
            var fromShow = SceneChangeManager.Instance.GetBeforeSceneName() == "UcardShow";
            var unionFromShow = Utility.G.Instance.Storage.Get<bool>("UcardUnionFromShow", false);
            // The flag is read once and removed, so it affects only this entry.
            Utility.G.Instance.Storage.Remove("UcardUnionFromShow");
            if (!fromShow || unionFromShow) {
                ResetFilterSetting();
            }
            
            setButtonEvents();
            updateSortSelectImage(SortKey);
            setupSortButtonObjects();
            
            // Sort clicks are rerouted so the material step can keep its own sort key and
            // direction.
            foreach (var sortSelectImage in sortSprites)
            {
                sortSelectImage.clickHandler -= changeSortSelectImage;
                sortSelectImage.clickHandler += ChangeSortSelectImageForUnion;
            }
            
            // Rewires the existing view-type buttons to ChangeViewValueTypeForUnion by renaming
            // the method their UIButtonMessage calls.
            var buttons = ViewValueTypes.transform.FindChild("Btns");
            var n = buttons.childCount;
            for (var i = 0; i < n; i++) {
                var go = buttons.GetChild(i).gameObject;
                var sendMessages = go.GetComponents<UIButtonMessage>();
                foreach (var sendMessage in sendMessages) {
                    if (sendMessage.functionName == "ChangeViewValueType") {
                        sendMessage.functionName = "ChangeViewValueTypeForUnion";
                    }
                }
            }
            
            // InitializeFilterButtons loads the saved filter states, so it must run before
            // GetBaseCandidates below, whose result depends on baseFilterState.
            InitializeSortButtons();
            InitializeFilterButtons();
            HideFilterButtons();

            // Grid layout: 4 cells per row and 16 per page, which gives four rows.
            listViewController = UcardZone.GetComponent<Object.TableListViewController>();
            listViewController.OffsetTop = 80;
            listViewController.ObjectHeight = 75;
            listViewController.ObjectWidth = 80;
            listViewController.BreakCount = 4;
            
            // The pager count starts as the base-candidate count and is switched to the material
            // count when the restored step is the material step.
            int num = GetBaseCandidates().Count;
            int perPage = 16;
            
            if (fromShow) {
                // Restores the step that OnLongTapObject saved before leaving, then removes it so
                // a later entry does not reuse it.
                progress = Utility.G.Instance.Storage.Get<Progress>("UcardUnionProgress", Progress.ChooseBaseCard);
                Utility.G.Instance.Storage.Remove("UcardUnionProgress");
                // Entering from UcardShow with the union flag always resumes at material
                // selection.
                if (unionFromShow) {
                    // 轟ボタンから遷移して、転送しなかった場合
                    progress = Progress.ChooseMaterialCard;
                }
                if (progress == Progress.ChooseMaterialCard) {
                    num = GetMaterialCandidates().Count;
                }
            }
            
            // The saved page is restored only on return from UcardShow. The list handler is
            // subscribed after the first UpdateView, and setPageItems saves each page it draws.
            listPager = this.go_Pager.GetComponent<ListPager>();
            listPager.Init(num, perPage);
            
            if (fromShow) {
                listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
            }
            listPager.UpdateView();
            listPager.updateListViewHandler += setPageItems;
            
            // A new FlickListManager component is added on each initialization and tied to the
            // pager, with the box collider area as the flick surface.
            flickListManager = this.gameObject.AddComponent<FlickListManager>();
            flickListManager.Init(listPager);
            flickListManager.SetFlickEventTrigger(this.go_BoxColider);

            // Cells are built over several frames; InitListView starts the first page draw once
            // all of them exist.
            StartCoroutine(InitListView(perPage));
            
            //これクリアせんと以前の情報が残ってしまうんで。
            if (!fromShow || unionFromShow) {
                // clearSelect also empties the material selection in doUnion, so only a return
                // from UcardShow without the union flag keeps earlier picks.
                clearSelect();
            }
            
            // SetButtonEvent wires these buttons to methods on this object by name, so renaming
            // TouchUnionDo or OnClickNextButton breaks them.
            SetButtonEvent(ExecuteUnionButton, "OnClick", this.gameObject, "TouchUnionDo");
            SetButtonEvent(NextButton, "OnClick", this.gameObject, "OnClickNextButton");

            // Builds the hidden base and material card objects used by the confirmation view, then
            // fills the footer panel, header and Next button for the current step.
            InitializeBaseCard();
            InitializeMaterialCards();
            UpdateCenterPanel();
            UpdateHeader();
            SetNextButtonLabel();
        }
        
        /// <summary>
        /// Adds a click message to the selected-sort image so tapping it opens or closes the filter
        /// panel.
        /// </summary>
        private void InitializeSortButtons() {
            var target = SelectedSortImage.gameObject;
            var comp = target.AddComponent<UIButtonMessage>();
            comp.target = gameObject;
            comp.functionName = "ToggleFilterSelectButton";
            comp.trigger = UIButtonMessage.Trigger.OnClick;
            comp.includeChildren = false;
        }
        
        /// <summary>
        /// Binds each filter button to its handler by GameObject name; a button with any other name
        /// gets a message with no function name. FilterAll is highlighted at first, and
        /// ShowFilterButtons later highlights the saved state. Loading the saved states and
        /// building the material filter delegate happen here.
        /// </summary>
        private void InitializeFilterButtons() {
            var buttons = FilterButtons.transform.FindChild("Btns");
            var n = buttons.childCount;
            for (var i = 0; i < n; i++) {
                var go = buttons.GetChild(i).gameObject;
                var comp = go.AddComponent<UIButtonMessage>();
                comp.target = gameObject;
                comp.trigger = UIButtonMessage.Trigger.OnClick;
                comp.includeChildren = false;
                if (go.name == "FilterAll") {
                    comp.functionName = "ChangeFilterToAll";
                    go.transform.FindChild("img").GetComponent<UISprite>().spriteName = "UcardShowActive";
                } else if (go.name == "FilterLimitBreak") {
                    comp.functionName = "ChangeFilterToLimitBreak";
                } else if (go.name == "FilterSkillAdd") {
                    comp.functionName = "ChangeFilterToAddSkill";
                } else if (go.name == "FilterSkillExp") {
                    comp.functionName = "ChangeFilterToAddSkillExperience";
                }
            }
            
            LoadFilterSetting();
            UpdateFilter();
        }
        
        /// <summary>
        /// This handler and the three after it do nothing when their filter is already active.
        /// Otherwise they highlight the pressed button, save the state for the current step and let
        /// UpdateMask rebuild the list from page 1.
        /// </summary>
        public void ChangeFilterToAll(GameObject go) {
            if (FilterStateProperty != FilterState.AllMaterial) {
                ChangeFilterLabel(go);
                FilterStateProperty = FilterState.AllMaterial;
                UpdateMask();
            }
        }
        
        public void ChangeFilterToAddSkill(GameObject go) {
            if (FilterStateProperty != FilterState.AddSkill) {
                ChangeFilterLabel(go);
                FilterStateProperty = FilterState.AddSkill;
                UpdateMask();
            }
        }
        
        public void ChangeFilterToAddSkillExperience(GameObject go) {
            if (FilterStateProperty != FilterState.AddSkillExperience) {
                ChangeFilterLabel(go);
                FilterStateProperty = FilterState.AddSkillExperience;
                UpdateMask();
            }
        }
        
        public void ChangeFilterToLimitBreak(GameObject go) {
            if (FilterStateProperty != FilterState.LimitBreak) {
                ChangeFilterLabel(go);
                FilterStateProperty = FilterState.LimitBreak;
                UpdateMask();
            }
        }
        
        /// <summary>
        /// Opens or closes the filter panel; only ShowFilterButtons prepares its buttons.
        /// </summary>
        private void ToggleFilterSelectButton() {
            if (FilterButtons.activeSelf) {
                FilterButtons.SetActive(false);
            } else {
                ShowFilterButtons();
            }
        }
        
        /// <summary>
        /// Greys the Filter mode button to 0.5 and hides the panel. This only changes colours and
        /// visibility; clicks are not blocked here.
        /// </summary>
        private void HideFilterButtons() {
            var btnFilter = ModeSelectButtons.transform.FindChild("Filter");
            var c = new Color(0.5f, 0.5f, 0.5f); 
            btnFilter.FindChild("Image").GetComponent<UISprite>().color = c;
            btnFilter.FindChild("txt_title").GetComponent<UILabel>().color = c;
            FilterButtons.SetActive(false);
        }
        
        /// <summary>
        /// Maps the active filter state to the name of its button so that button is highlighted
        /// when the panel opens.
        /// </summary>
        private void ShowFilterButtons() {
            string spriteName = null;
            switch (FilterStateProperty) {
                case FilterState.AllMaterial: spriteName = "FilterAll"; break;
                case FilterState.AddSkill: spriteName = "FilterSkillAdd"; break;
                case FilterState.AddSkillExperience: spriteName = "FilterSkillExp"; break;
                case FilterState.LimitBreak: spriteName = "FilterLimitBreak"; break;
            }

            // Only acts while the panel is hidden. In the base step only FilterAll and
            // FilterLimitBreak are shown, because the base list honours only those two.
            if (FilterButtons != null && !FilterButtons.activeSelf) {
                var child = FilterButtons.transform.FindChild("Btns");
                var n = child.childCount;
                for (var i = 0; i < n; i++) {
                    var btn = child.GetChild(i);
                    var go = btn.gameObject;
                    bool isActive = true;
                    if (progress == Progress.ChooseBaseCard) {
                        if (go.name != "FilterAll" && go.name != "FilterLimitBreak") {
                            isActive = false;
                        }
                    }
                    go.SetActive(isActive);
                    var sprite = btn.FindChild("img").GetComponent<UISprite>();
                    if (go.name == spriteName) {
                        sprite.spriteName = "UcardShowActive";
                    } else {
                        sprite.spriteName = "UcardShowAbility";
                    }
                    var tw = btn.GetComponent<TweenPosition>();
                    var ta = btn.GetComponent<TweenAlpha>();
                    // Disabling, resetting and enabling each tween replays the slide and fade
                    // every time the panel opens.
                    if (tw) {
                        tw.enabled = false;
                        tw.Reset();
                        tw.enabled = true;
                    }
                    if (ta) {
                        ta.enabled = false;
                        ta.Reset();
                        ta.enabled = true;
                    }
                }
                FilterButtons.SetActive(true);
            }
        }
        
        /// <summary>
        /// Plays the click sound and highlights only the pressed filter button.
        /// </summary>
        private void ChangeFilterLabel(GameObject go) {
            SoundManager.Instance.PlaySE("SE010");

            var btns = FilterButtons.transform.FindChild("Btns");
            
            var n = btns.childCount;
            for (var i = 0; i < n; i++) {
                var btn = btns.GetChild(i);
                var sprite = btn.FindChild("img").GetComponent<UISprite>();
                string spriteName = "UcardShowAbility";
                if (btn.gameObject == go) {
                    spriteName = "UcardShowActive";
                }

                sprite.spriteName = spriteName;
            }
        }
        
        /// <summary>
        /// Builds the delegate only from the material filter state. The base list is filtered
        /// inside GetBaseCandidates instead, so calling this in the base step has no effect on that
        /// list.
        /// </summary>
        private void UpdateFilter() {
            switch (filterState) {
                case FilterState.AllMaterial: filter = null; break;
                case FilterState.AddSkillExperience: filter = new MaterialCardFilter(DoesAddSkillExp); break;
                case FilterState.AddSkill: filter = new MaterialCardFilter(DoesAddSkill); break;
                case FilterState.LimitBreak: filter = new MaterialCardFilter(DoesBreakLimit); break;
            }
        }
        
        /// <summary>
        /// Rebuilds the filter, resets the pager maximum for the current step and goes back to page
        /// 1. In DisprayResult the count is left as it is and only the page is refreshed.
        /// </summary>
        private void UpdateMask() {
            UpdateFilter();
            switch (progress) {
                case Progress.ChooseBaseCard: listPager.UpdateMaxNum(GetBaseCandidates().Count); break;
                case Progress.ChooseMaterialCard: listPager.UpdateMaxNum(GetMaterialCandidates().Count); break;
            }
            StartCoroutine(listPager.UpdatePage(1));
        }
        
        /// <summary>
        /// Sets the header title for the step and shows the sort image with that step's key. The
        /// confirmation view hides the sort image.
        /// </summary>
        private void UpdateHeader() {
            switch (progress) {
                case Progress.ChooseBaseCard:
                    chooseMainCardTitle.SetActive(true);
                    chooseMainCardTitle.transform.FindChild("title").GetComponent<UILabel>().text = "ベース悪魔選択";
                    SelectedSortImage.SetActive(true);
                    updateSortSelectImage(SortKey);
                    break;
                case Progress.ChooseMaterialCard:
                    chooseMainCardTitle.SetActive(true);
                    chooseMainCardTitle.transform.FindChild("title").GetComponent<UILabel>().text = "素材悪魔選択";
                    SelectedSortImage.SetActive(true);
                    updateSortSelectImage(MaterialSortKey);
                    break;
                case Progress.DisprayResult:
                    chooseMainCardTitle.SetActive(true);
                    chooseMainCardTitle.transform.FindChild("title").GetComponent<UILabel>().text = "合成確認";
                    SelectedSortImage.SetActive(false);
                    updateSortSelectImage(SortKey);
                    break;
            }
        }

        /// <summary>
        /// Removes materials that are the base card, are locked, are in a deck, or have a card id
        /// in NO_SELL_OR_NO_MATERIAL_CARD_IDS. Null slots are left as they are.
        /// </summary>
        private void ValidateMaterialCards() {
            List<string> noSellCardIds = Models.ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
            Models.UserCardStructure mainCard = doUnion.GetMainUcard();
            List<Models.UserCardStructure> materialCards = doUnion.GetMaterialUcards(false);
            foreach (var ucard in materialCards) {
                if (ucard == null) {
                    continue;
                } else if (mainCard != null && mainCard.Id.Equals(ucard.Id)) {
                    doUnion.RemoveMaterialUcard(ucard);
                } else if (ucard.LockFlag) {
                    doUnion.RemoveMaterialUcard(ucard);
                } else if (User.St.IsDeckUcard(ucard)) {
                    doUnion.RemoveMaterialUcard(ucard);
                } else if (noSellCardIds.Contains(ucard.Card.Id)) {
                    doUnion.RemoveMaterialUcard(ucard);
                }
            }
        }
        
        /// <summary>
        /// Moves one step forward. Going to the material step carries a LimitBreak base filter over
        /// to the materials, which then lists same-card limit-break materials; otherwise a leftover
        /// LimitBreak material filter is cleared. The pager is rebuilt from page 1. From the
        /// material step it opens the confirmation view through startUnitAnime. SetBaseCard also
        /// calls this, so picking a base card moves straight to material selection.
        /// </summary>
        private void OnClickNextButton() {
            switch (progress) {
                case Progress.ChooseBaseCard:
                    progress = Progress.ChooseMaterialCard;
                    if (baseFilterState == FilterState.LimitBreak) {
                        FilterStateProperty = baseFilterState;
                        UpdateFilter();
                    } else {
                        if (FilterStateProperty == FilterState.LimitBreak) {
                            FilterStateProperty = FilterState.AllMaterial;
                            UpdateFilter();
                        }
                    }
                    
                    listPager.UpdateMaxNum(GetMaterialCandidates().Count);
                    StartCoroutine(listPager.UpdatePage(1));
                    break;
                
                case Progress.ChooseMaterialCard:
                    SoundManager.Instance.PlaySE("SE010", true);
                    progress = Progress.DisprayResult;
                    startUnitAnime();
                    break;
            }

            UpdateHeader();
            SetNextButtonLabel();
        }



        /* 
         * 一旦必要な数を作成しておく 表示/非表示はここじゃしない。
         */
        public IEnumerator InitListView(int perPage)
        {
            // Creates one pooled cell per page slot, one per frame, each hidden, with flick, tap
            // (toggleUnitSelect) and long-tap (OnLongTapObject) handlers. setPageItems and
            // drawItem address cells by slot index, so the first page draw waits until every cell
            // exists.
            for (int i = 0; i < perPage; ++i) {
                var go = this.GetInstantiate(Unit);
                listViewController.AddListGameObject(go);

                var flickMessage = flickListManager.SetFlickEventTrigger(go);
                flickMessage.SetClickEvent(this.gameObject, "toggleUnitSelect");
                SetLongTapButtonEvent(go, TapRunPressSecond, this.gameObject, "OnLongTapObject");
                go.SetActive(false);

                yield return null;
            }
            StartCoroutine(listPager.UpdatePage());
        }

        /// <summary>
        /// Long tap opens the UcardShow detail screen for the card in the cell. It stores the card,
        /// this scene as the back target and the current step, which AfterInit reads on return;
        /// cells with no card are ignored.
        /// </summary>
        public void OnLongTapObject(GameObject sender)
        {
            var generalCardObject = sender.GetComponent<Ucard.Object.GeneralCardObject>();
            var ucard = generalCardObject.UCardStructure;
            if (ucard == null) {
                return;
            }

            this.IsChangingToUcardShow = true;
            EnableBaseObject();
            Utility.G.Instance.Storage.Set("DetailViewStructure", ucard);
            Utility.G.Instance.Storage.Set("UcardShowController_detail_back_scene_key", UnionSceneName);
            Utility.G.Instance.Storage.Set("UcardUnionProgress", (object)progress);
            StartCoroutine(ChangeScene("UcardShow", "default"));
        }

        /// <summary>
        /// Shows the shared footer on the object tagged "BaseObject", with all of its children; it
        /// is called before each scene change here and in the base step.
        /// </summary>
        private void EnableBaseObject() {
            var footerTransform = GameObject.FindWithTag("BaseObject").transform.FindChild("Footer");
            footerTransform.gameObject.SetActive(true);
            var childCount = footerTransform.childCount;
            for (int i = 0; i < childCount; i++) {
                footerTransform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the shared footer while this screen shows its own footer in the material and
        /// confirmation steps.
        /// </summary>
        private void DisableBaseObject() {
            var footerTransform = GameObject.FindWithTag("BaseObject").transform.FindChild("Footer");
            footerTransform.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Any sort change redraws from page 1.
        /// </summary>
        public override void UpdateViewForSort() {
            StartCoroutine(listPager.UpdatePage(1));
        }

        /// <summary>
        /// In the base step every owned card is a candidate, except under the LimitBreak filter,
        /// which keeps only cards that pass DoesExistsSameCard. For example, a card at
        /// LimitBreakCount 4 of MaxLimitBreakCount 4 is dropped even when copies exist. The
        /// LimitBreak result is cached (see LimitBreakBaseCandidates).
        /// </summary>
        private List<Models.UserCardStructure> GetBaseCandidates() {
            var ucards = User.St.Ucards;
            
            bool isLimitBreakFilter = (baseFilterState == FilterState.LimitBreak);
            bool useCache = !LimitBreakBaseCandidatesChange && LimitBreakBaseCandidates != null;
            if (isLimitBreakFilter && useCache) {
                return LimitBreakBaseCandidates;
            }
            
            var candidates = new List<Models.UserCardStructure>();
            foreach (var ucard in ucards) {
                if (baseFilterState == FilterState.LimitBreak && !DoesExistsSameCard(ucard)) {
                    continue;
                }
                candidates.Add(ucard);
            }
            
            if (isLimitBreakFilter) {
                LimitBreakBaseCandidates = candidates;
                LimitBreakBaseCandidatesChange = false;
            }
            return candidates;
        }
        
        /// <summary>
        /// Sorts the base candidates by the shared SortKey and IsAsc, which the base step keeps
        /// apart from the material settings.
        /// </summary>
        private List<Models.UserCardStructure> GetSortedBaseCandidates() {
            return User.St.GetSortedUcards(GetBaseCandidates(), SortKey, IsAsc);
        }
        
        /// <summary>
        /// The base card is always excluded, which needs a base card to be set. The lock, deck,
        /// no-sell, filter and facility checks apply only when a filter is active, so the "All"
        /// view lists locked and deck cards too; SetMaterialCard then turns them down with a popup
        /// when tapped.
        /// </summary>
        private List<Models.UserCardStructure> GetMaterialCandidates() {
            var noSellCardIds = Models.ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
            var facilityOwnerCardIds = User.St.GetFacilityOwnerCardIds();
            var ucards = User.St.Ucards;
            var mainCard = doUnion.GetMainUcard();
            var candidates = new List<Models.UserCardStructure>();
            foreach (var ucard in ucards) {
                if (mainCard.Id.Equals(ucard.Id)) {
                    continue;
                }
                if (filter != null) {
                    if (ucard.LockFlag) {
                        continue;
                    } else if (User.St.IsDeckUcard(ucard)) {
                        continue;
                    } else if (noSellCardIds.Contains(ucard.Card.Id)) {
                        continue;
                    } else if (!filter(ucard)) {
                        continue;
                    } else if (facilityOwnerCardIds.Contains(ucard.Id)) {
                        continue;
                    }
                }
                candidates.Add(ucard);
            }
            
            return candidates;
        }

        private List<Models.UserCardStructure> GetSortedMaterialCandidates() {
            return User.St.GetSortedUcards(GetMaterialCandidates(), MaterialSortKey, IsMaterialAsc);
        }
        
        /// <summary>
        /// Rebuilds and sorts the full candidate list for the step on every call, then returns the
        /// card at the flat index, or null past the end. DisprayResult has no list, so it always
        /// gives null there.
        /// </summary>
        public Models.UserCardStructure getUcardByIndex(int index)
        {
            List<Models.UserCardStructure> ucards = null;
            switch (progress) {
                case Progress.ChooseBaseCard: ucards = GetSortedBaseCandidates(); break;
                case Progress.ChooseMaterialCard: ucards = GetSortedMaterialCandidates(); break;
            }
            if (ucards == null) {
                return null;
            }

            if (ucards.Count > index) {
                return ucards[index];
            } else {
                return null;
            }
        }
        
        /// <summary>
        /// A nonzero update means a flick page change: the cells hide, slide out, are redrawn and
        /// slide back in. Zero redraws them in place. The page number is saved under the scene name
        /// so AfterInit can restore it after a UcardShow visit.
        /// </summary>
        public IEnumerator setPageItems(int update, int page, int perPage)
        {
            if (update != 0) {
                for (int index = 0; index < perPage; ++index) {
                    var go = listViewController.GetGameObjectByIndex(index);
                    var uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
                    StartCoroutine(uo.UpdateHide());
                }
                yield return StartCoroutine(flickListManager.FlickOutTween(UcardZone, update));
            }

            for (int index = 0; index < perPage; ++index) {
                StartCoroutine(this.drawItem(index, page, perPage));
            }

            if (update != 0) {
                yield return StartCoroutine(flickListManager.FlickInTween(UcardZone, update));
            }
            
            listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);

            yield break;
        }

        /// <summary>
        /// Fills one pooled cell. The flat index is perPage*(page-1)+idx; for example, page 3, slot
        /// 0 and 16 per page gives index 32. MainUseSkill becomes true when any non-null skill of
        /// the base card is below its MaxLevel and still has NextKeiken of at least 1; only then
        /// can a material show the skill-exp badge.
        /// </summary>
        private IEnumerator drawItem(int idx, int page, int perPage) 
        {
			var d = true;
            var go = listViewController.GetGameObjectByIndex(idx);

            var ucard = getUcardByIndex(perPage * (page - 1) + idx);
            var union = UnionConditionStructure.GetCurrent();

            var doUnion = this.doUnion;
            var main = doUnion.GetMainUcard(); //ベース悪魔
			var nonSkillUnit = main.Uskills.Count > 0 ? false : true;
			var MainUseSkill = false;
			int i;
			for (i = 0; i < main.Uskills.Count; i++) {
				if (main.Uskills[i] == null) {
					continue;
				}
				if (main.Uskills[i].Level >= main.Uskills[i].MaxLevel || main.Uskills[i].NextKeiken < 1) {
					continue;
				}
				MainUseSkill |= d;
			}		

            // Slots past the end of the candidate list are hidden.
            if (ucard == null) {
                // UIを初期化しておしまい
                go.SetActive(false);
            } else {
                go.SetActive(true);

                var uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
                uo.Init(ucard.Card);
                StartCoroutine(uo.UpdateHide());
                uo.UCardStructure = ucard;
                uo.SetPosition(idx, listViewController);
                // Cells show the stat picked by the view key of their step.
                uo.SortKey = (progress != Progress.ChooseMaterialCard)? ViewKey: MaterialViewKey;
                uo.UpdateImage();
                uo.UpdateView();
                uo.UpdatePartyImage(false);

                UpdateCardLabel(uo);

                // Cards on expedition or owning a facility are still drawn, under a black screen;
                // the id lists are the ones cached in AfterInit.
                bool blackScreen = false;
                if (expeditionCardIds.Contains(ucard.Id)) {
                    blackScreen = true;
                } else if (facilityOwnerCardIds.Contains(ucard.Id)) {
                    blackScreen = true;
                }
                uo.SetActiveBlackScreen(blackScreen);

                switch (progress) {
                    case Progress.ChooseBaseCard:
                        uo.visAddSkillUnit(false);
                        uo.visAddSelectExpUnit(false);
                        break;

                    case Progress.ChooseMaterialCard:
                        var addVis = false; 
                        var addExpVis = false;
                        // Reference comparison with the base card; only other cards get the
                        // add-skill badge from getUnionCardAddSkill or the skill-exp badge.
                        if (doUnion.GetMainUcard() != ucard) {
                            CardSkillStructure addSkill = union.getUnionCardAddSkill(doUnion.GetMainUcard(), ucard);
                            if (addSkill != null) {
                                addVis = true;
                            }
									
							//ベースがスキルを持っていない、または強化できない場合は何もしない
							if (!nonSkillUnit && MainUseSkill) {
								// Skill exp can come from the material's SP exp value or from
								// CheckUnionCardUpdateSkill2.
								if (union.GetSpUpdateUskillKeiken(ucard) > 0) {
									addExpVis = true;
								} else if (union.CheckUnionCardUpdateSkill2(doUnion.GetMainUcard(), ucard)) {
									addExpVis = true;
								}
							}
                        }
                        uo.visAddSkillUnit(addVis);
                        uo.visAddSelectExpUnit(addExpVis);
                        break;
                    
                    case Progress.DisprayResult:
                        uo.visAddSkillUnit(false);
                        uo.visAddSelectExpUnit(false);
                        break;
                }
            }

            // Re-enables the cell collider after every draw so the cell takes taps again.
            go.GetComponent<BoxCollider>().enabled = true;
            yield return null;
        }

        /// <summary>
        /// Shows the 1-based position of the card in the material selection, or hides the number
        /// when the card is not a material.
        /// </summary>
        private void UpdateCardLabel(Ucard.Object.GeneralCardObject cardObject) {
            if (doUnion.IsMaterialUcard(cardObject.UCardStructure)) {
                cardObject.UpdateCountLabel(doUnion.GetMaterialUcardIndex(cardObject.UCardStructure) + 1);
            } else {
                cardObject.HideCountLabel();
            }
        }

        /// <summary>
        /// Greys the Next button and turns off its collider so it cannot be pressed.
        /// </summary>
        private void InactivateGoConfirm() {
            var gray = new Color(0.5f, 0.5f, 0.5f);
            NextButton.transform.FindChild("Image").GetComponent<UISprite>().color = gray;
            NextButton.transform.FindChild("label").GetComponent<UILabel>().color = gray;
            NextButton.GetComponent<BoxCollider>().enabled = false;
        }

        /// <summary>
        /// Restores the Next button to white and makes it clickable.
        /// </summary>
        private void ActivateGoConfirm() {
            var white = new Color(1f, 1f, 1f);
            NextButton.transform.FindChild("Image").GetComponent<UISprite>().color = white;
            NextButton.transform.FindChild("label").GetComponent<UILabel>().color = white;
            NextButton.GetComponent<BoxCollider>().enabled = true;
        }

        /// <summary>
        /// Moving on needs at least one entry in the material list returned with the argument true.
        /// </summary>
        private bool CanGoConfirm() {
            return doUnion.GetMaterialUcards(true).Count > 0;
        }

        private void SetGoConfirmButton() {
            if (CanGoConfirm()) {
                ActivateGoConfirm();
            } else {
                InactivateGoConfirm();
            }
        }

        /// <summary>
        /// Updates whether Next can be pressed, then sets the footer layout per step. In the base
        /// step Next is hidden, since picking a base card moves on by itself. In the material step
        /// it reads "確認画面へ". In the confirmation view it is hidden again.
        /// </summary>
        private void SetNextButtonLabel() {
            SetGoConfirmButton();
            var label = NextButton.transform.FindChild("label").GetComponent<UILabel>();
            if (label == null) {
                return;
            }

            switch (progress) {
                case Progress.ChooseBaseCard:
                    NextButton.SetActive(false);
                    Footer.SetActive(false);
                    EnableBaseObject();
                    break;
                
                case Progress.ChooseMaterialCard:
                    NextButton.SetActive(true);
                    Footer.SetActive(true);
                    DisableBaseObject();
                    label.text = "確認画面へ";
                    break;
                
                case Progress.DisprayResult:
                    NextButton.SetActive(false);
                    Footer.SetActive(true);
                    DisableBaseObject();
                    break;
            }
        }

        //ユニットが選択された
        private void toggleUnitSelect(GameObject go) {
            // Taps are ignored once a long tap has started the move to UcardShow.
            if (IsChangingToUcardShow) {
                return;
            }

            SoundManager.Instance.PlaySE("SE010", true);

            var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>();
            switch (progress) {
                case Progress.ChooseBaseCard: SetBaseCard(cardObject); break;
                case Progress.ChooseMaterialCard: SetMaterialCard(cardObject); break;
                case Progress.DisprayResult: break;
            }
        }

        /// <summary>
        /// Rejects cards with IsSozai set, cards on expedition and facility-owner cards, each with
        /// its own popup. A material picked as the new base is removed from the materials first, so
        /// no card is both. The new base then updates the center panel, and the screen moves on to
        /// materials.
        /// </summary>
        private void SetBaseCard(Ucard.Object.GeneralCardObject cardObject) {
            var ucard = cardObject.UCardStructure;
            if (ucard.Card.IsSozai) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION_BASE);
                return;
            }

            if (User.St.HasCardGoneToExpedition(ucard.Id)) {
                PopupArea.Instance.Show(FormatText.UCARD_GONE_TO_EXPEDITION);
                return;
            }

            var facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();
            if (facilityOwnerUcardIds.Contains(ucard.Id)) {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY);
                return;
            }

            if (doUnion.IsMaterialUcard(ucard)) {
                doUnion.RemoveMaterialUcard(ucard);
            }

            doUnion.SetMainUcard(ucard);
            updateBaseSelect();
            UpdateCenterPanel();
            OnClickNextButton();
        }

        /// <summary>
        /// Checks run in order: no-sell list, deck, lock, the base card itself (ignored with no
        /// popup), then facility owner. Cards listed in CONFIRM_MATERIAL_CARD_IDS first show their
        /// message and are added only from the popup callback.
        /// </summary>
        private void SetMaterialCard(Ucard.Object.GeneralCardObject cardObject) {
            var ucard = cardObject.UCardStructure;
            var card = ucard.Card;
            var noSellCardIds = Models.ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
            if (noSellCardIds.Contains(card.Id)) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION_MATERIAL);
                return;
            }

            if (User.St.IsDeckUcard(ucard)) {
                PopupArea.Instance.Show(FormatText.UCARD_DECK_IN_UNIT);
                return;
            }

            if (ucard.LockFlag == true) {
                PopupArea.Instance.Show(FormatText.UCARD_LOCKING_UNIT);
                return;
            }

            if (doUnion.GetMainUcard().Id == ucard.Id) {
                return;
            }
            
            var facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();
            if (facilityOwnerUcardIds.Contains(ucard.Id)) {
                PopupArea.Instance.Show(FormatText.UCARD_ASSIGNED_TO_FACILITY);
                return;
            }

            var confirmMessages = Models.ConstantsStructure.Get().CONFIRM_MATERIAL_CARD_IDS;
            if (confirmMessages.ContainsKey(card.Id)) {
                var message = confirmMessages[card.Id];
                PopupArea.Instance.Show(message, () => {
                    ExecuteSetMaterialCard(cardObject);
                });
            } else {
                ExecuteSetMaterialCard(cardObject);
            }
        }

        /// <summary>
        /// Toggles the card in or out of the material selection. On removal the old number is read
        /// before the label is hidden, so later materials can shift down by one. On adding, the
        /// label shows the new 1-based index only when AddMaterialUcard returns true; otherwise the
        /// cell is left unchanged. The Next button and center panel are refreshed either way.
        /// </summary>
        private void ExecuteSetMaterialCard(Ucard.Object.GeneralCardObject cardObject) {
            var ucard = cardObject.UCardStructure;
            if (doUnion.IsMaterialUcard(ucard)) {
                doUnion.RemoveMaterialUcard(ucard);
                var countNumber = cardObject.getCountNumber();
                cardObject.HideCountLabel();
                UpdateMaterialCardSelect(countNumber);
            } else if (doUnion.AddMaterialUcard(ucard)) {
                var index = doUnion.GetMaterialUcardIndex(ucard);
                cardObject.UpdateCountLabel(index + 1);
            }
            SetGoConfirmButton();
            UpdateCenterPanel();
        }

        //素材ユニットが選択された時 以降の選択インデックスを減らす
        public void UpdateMaterialCardSelect(int index)
        {
            // Only active cells of the current page are renumbered. For example, removing material
            // #2 of 4 turns the labels 3 and 4 on this page into 2 and 3.
            var list = new List<Ucard.Object.GeneralCardObject>();
            foreach (var go in listViewController.GetGameObjects()) {
                if (!go.activeSelf) {
                    continue;
                }
                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>();
                if (cardObject.GetStructure() == null) {
					continue;
				}
				
                var ucard = cardObject.UCardStructure;
                if (doUnion.IsMaterialUcard(ucard) && cardObject.getCountNumber() > index) {
                    list.Add(cardObject);
                }
            }
            for (var i=0; i < list.Count; i++) {
                var count = list[i].getCountNumber();
                list[i].UpdateCountLabel(count-1);
            }
        }
        
        //ベースユニットを変更
        public void updateBaseSelect() {
            Models.UserCardStructure mainUcard = doUnion.GetMainUcard();
            
            foreach (var go in listViewController.GetGameObjects()) {
                if (!go.activeSelf) {
                    continue;
                }
                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>();
                if (cardObject.GetStructure() == null) {
					continue;
				}
                    
                Models.UserCardStructure ucard = cardObject.UCardStructure;
            }
        }
        

        //選択解除
        public void clearSelect()
        {
            // Hides the count label on every pooled cell, active or not, then clears the material
            // list in doUnion.
            foreach (var go in listViewController.GetGameObjects()) {
                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>();
				cardObject.HideCountLabel();
            }
            
            doUnion.ClearMaterialUcards();
        }

        //ボタンイベント取得
        private void setButtonEvents()
        {
            // Slides the headline in from the left and the contents in from the right over 0.4
            // seconds when the screen opens.
            MoveFromLeft(goHeadlineBack, string.Empty, string.Empty, 0, 0, 0, 0.4f);
            MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0, 0.4f);
            
            SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickBtnBack");
        }
        
        /// <summary>
        /// Steps back once. From the base step the panels slide out and the MoveToRight callback
        /// leaves for UcardIndex. From the material step, progress changes first, so the
        /// AllMaterial assignment resets the base filter rather than the material one, and the
        /// selection is cleared. From the confirmation view the result parts are hidden and the
        /// card list returns with the selection kept.
        /// </summary>
        private void onClickBtnBack(GameObject button) {
            //ボタン非表示
            switch (progress) {
                case Progress.ChooseBaseCard:
                    Footer.SetActive(false);

                    //戻るアニメーション
                    MoveToLeft(goHeadlineBack, string.Empty, string.Empty, -330, 0, 0, 0.4f);
                    // "changeSceneCall" runs with "UcardIndex" when this slide-out finishes.
                    MoveToRight(goContents, "changeSceneCall", "UcardIndex", 330, 0, 0, 0.4f);
                    break;

                case Progress.ChooseMaterialCard :
                    this.progress = Progress.ChooseBaseCard;
                    FilterStateProperty = FilterState.AllMaterial;
                    UpdateHeader();
                    
                    doUnion.ClearMaterialUcards();
                    clearSelect();
                    UpdateCenterPanel();
                    SetNextButtonLabel();
                    
                    listPager.UpdateMaxNum(GetBaseCandidates().Count);
                    StartCoroutine(listPager.UpdatePage(1));
                    break;
                    
                case Progress.DisprayResult :
                    progress = Progress.ChooseMaterialCard;
                    this.TextSkillCaution.SetActive(false);
                    // Hides the Execute button and turns off its collider.
                    this.SetExecuteUnionButtonState(false);
                    this.SkillInherit.SetActive(false);
                    this.SkillLost.SetActive(false);
                    this.LimitBreak.SetActive(false);
                    this.AddSkillExp.SetActive(false);
                    this.SkillAddTextParts.SetActive(false);
                    this.SkillLostTextParts.SetActive(false);
                    DeactivateSkillModifyTextParts();
                    DeactivateBaseCard();
                    DeactivateMaterialCards();

                    UpdateHeader();
                    SetNextButtonLabel();
                    ActivateCardList();
                    break;
            }
        }
        
        /// <summary>
        /// Shows the shared footer again before loading the target scene.
        /// </summary>
        private void changeSceneCall(string sceneName) {
            EnableBaseObject();
            StartCoroutine(ChangeScene(sceneName, string.Empty));
        }

        //ベース悪魔の初期化
        public void InitializeBaseCard() {
            // Creates the single base card object under BaseCardZone for the confirmation view and
            // leaves it hidden. ActivateBaseCard finds it as child 0, and DisplayResult finds it
            // by the path "BaseCard(Clone)". Its button sound is blanked.
            var parent = BaseCardZone.transform;

            //カードオブジェクトを作る
            var go = this.GetInstantiate(BaseCardPrefab);
            var cardObject = go.GetComponent<Ucard.Object.UnionBaseCardObject>();
            cardObject.Initialize(doUnion.GetMainUcard(), parent);
            global::UIScripts.UIButtonInteraction buttonInteraction = go.GetComponent<global::UIScripts.UIButtonInteraction>();
            if (buttonInteraction != null) {
                buttonInteraction.SE = string.Empty;
            }

            UpdateCenterPanel();
            cardObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// Counts the selected materials that share the base card's Card.Id, each of which uses up
        /// one limit break.
        /// </summary>
        private int CountLimitBreakMaterial() {
            var count = 0;
            var mainCard = doUnion.GetMainUcard();
            var materialCards = doUnion.GetMaterialUcards(true);
            foreach (Models.UserCardStructure materialCard in materialCards) {
                if (mainCard.Card.Id == materialCard.Card.Id) {
                    count++;
                }
            }
            return count;
        }
        
        //中央詳細を更新
        public void UpdateCenterPanel()
        {
            // Refreshes the footer for the current base card and materials: name, rank sprites,
            // remaining limit breaks, exp gained, gold cost, and the exp bar with levels. A base
            // card at MaxLevel or with NextKeiken below 1 gains no exp and shows a full bar.
            Models.UserCardStructure mainCard = doUnion.GetMainUcard();

            //ベース悪魔名
            Footer.transform.FindChild("BaseCardName").GetComponent<UILabel>().text = mainCard.Name;
            
            //レアをいれる
            //ランクグラフィック等
            var rank = goUnionExpGauge.transform.FindChild("Rank").gameObject;
            var rank1 = rank.transform.FindChild("rank").gameObject;
            var rank_icon = rank.transform.FindChild("rank_icon").gameObject;
            var card = mainCard.Card;
            rank1.GetComponent<UISprite>().spriteName = card.Rank.RateImageSpriteName;
            rank_icon.GetComponent<UISprite>().spriteName = card.Type.IconSpriteName;
            var scale = rank1.transform.localScale;
            // The rank sprite's x scale is set to half the width of its atlas sprite.
            scale.x = rank1.GetComponent<UISprite>().GetAtlasSprite().outer.width / 2;
			rank1.transform.localScale = scale;

            //成長量
            bool isMaxLevel = false;
            if (mainCard.Level >= mainCard.MaxLevel) {
                isMaxLevel = true;
            }
            if (mainCard.NextKeiken < 1) {
                isMaxLevel = true;
            }

            var nowExp = mainCard.CurrentKeiken;
            var nextExp = mainCard.NextKeiken;
            float barVal = 1.0f;	//強化後のバー量
            int levelUp = 0;		//強化後のレベル上昇値

            // Remaining limit breaks before this union; same-card materials are subtracted below.
            var regLimit = mainCard.MaxLimitBreakCount - mainCard.LimitBreakCount;	//凸回数
            var addGold = union.GetUnionUseGold(mainCard, doUnion.GetMaterialUcards(false));
            
            var addExp = 0;
            if (!isMaxLevel) {
                //強化経験値
                addExp = union.GetUnionUpdateKeiken(mainCard, doUnion.GetMaterialUcards(false));
            }
            
            useGold = addGold;
            
            // For example, MaxLimitBreakCount 4, LimitBreakCount 1 and two same-card materials
            // leave 4-1-2 = 1. The value is floored at 0 when more copies are picked than remain.
            regLimit -= CountLimitBreakMaterial();
            if (regLimit < 0) {
                regLimit = 0;
            }

            //結果
            var goResult = goUnionResult.transform.FindChild("text").gameObject;
            //合成結果
            UpdateText(goResult.transform.FindChild("limit").gameObject, regLimit.ToString());
            UpdateText(goResult.transform.FindChild("Exp").gameObject, addExp.ToString());
            UpdateText(goResult.transform.FindChild("Gold").gameObject, addGold.ToString());
            
            //所持金チェック
            var white = new Color(1f, 1f, 1f, 1f);
            // The cost label turns red when the player's gold is below the cost.
            if (User.St.Gold < useGold) {
                white = new Color(1f, 0.14f, 0.14f, 1f);
            }
            goResult.transform.FindChild("Gold").gameObject.GetComponent<UILabel>().color = white;

            if (!isMaxLevel) {
                // Applies the gained exp to the base card's current progress and returns by ref
                // the levels gained and the exp within the resulting level. For example, nowExp 30
                // of nextExp 120 fills a quarter of the bar.
                mainCard.GetUpdateKeikenLevelup(addExp, ref levelUp, ref nowExp, ref nextExp);
                barVal = (float)nowExp / (float)nextExp;
            }

            var preLevel = mainCard.Level;
            var nextLevel = preLevel + levelUp;
            // The level is capped at MaxLevel and a capped level shows a full bar, since the
            // preview reports 0 of 0 exp at the cap.
            if (nextLevel >= mainCard.MaxLevel) {
                nextLevel = mainCard.MaxLevel;
                barVal = 1.0f;
            }

            //経験値ゲージ
            var expGaugeBar = UnionExpGaugeBar.transform.FindChild("Bar").gameObject;
            expGaugeBar.GetComponent<UIFilledSprite>().fillAmount = barVal;

            // Exp still needed to the next level, never shown as negative.
            var nextLevelUpExp = nextExp - nowExp;
            if (nextLevelUpExp < 0) {
                nextLevelUpExp = 0;
            }
            var goLevelUp = UnionExpGaugeBar.transform.Find("Value").gameObject;
            UpdateText(goLevelUp.transform.FindChild("exp").gameObject, nextLevelUpExp.ToString());
            UpdateText(goLevelUp.transform.FindChild("Level_value").gameObject, mainCard.Level.ToString());
            UpdateText(goLevelUp.transform.FindChild("nextLevel_value").gameObject, nextLevel.ToString());
        }

        /**
         * CreateMaterialCards function for initialize.
         */
        public void InitializeMaterialCards() {
            // Creates one hidden slot object, with a UIPanel, for each material selected at
            // initialization. ActivateMaterialCards, DeactivateMaterialCards and SetSkillExpLabel
            // later reach MaterialCardZone's children by the same index as the material list.
            List<Models.UserCardStructure> materialCards
                = doUnion.GetMaterialUcards(false);
            int Total = doUnion.GetMaterialUcards(false).Count;

            for (var index = 0; index < Total; index++) {
                Models.UserCardStructure materialCard = materialCards[index];

                var go = this.GetInstantiate(Unit);

                if(go.GetComponent<UIPanel>() == null) {
                    go.AddComponent<UIPanel>();
                }

                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>(); 

                materialListViewController.AddListGameObject(go);
                go.SetActive(false);
            }
        }

        //スキル変更の箇所を表示する
        //対象スキル、消費スキルポイント(true増加:false減少)
        private void SetSkillChange(bool addSkill, Models.UserCardStructure mainUcard, Models.CardSkillStructure addskill) {
            // Fills the skill-add or skill-lost text block with the given skill's name,
            // description, MP and old and new costs; text children that are missing are skipped.
            // The new cost is BattlePt plus the skill cost when adding and minus it when losing.
            // It shows orange when it rises and blue when it falls: with BattlePt 10 and cost 3,
            // adding gives 13 in orange and losing gives 7 in blue.
            var text = (addSkill == true) ? SkillAddTextParts : SkillLostTextParts;
            
            var skillName = text.transform.FindChild("name");
            var skillDesc = text.transform.FindChild("info");
            var skillMP   = text.transform.FindChild("mpParts/mp");
            var skillCost_old = text.transform.FindChild("costParts/cost_old");
            var skillCost_new = text.transform.FindChild("costParts/cost_new");
			
			if (skillName) {
				UpdateText(skillName.gameObject, addskill.Name);
			}
			
			if (skillDesc) {
				UpdateText(skillDesc.gameObject, addskill.Desc);
			}
			
			if (skillMP) {
				UpdateText(skillMP.gameObject, addskill.UseMp);
			}
			
			if (skillCost_old) {
				UpdateText(skillCost_old.gameObject, mainUcard.BattlePt.ToString());
			}
			
			if (skillCost_new) {
				var obj = skillCost_new.gameObject;
				var label = obj.GetComponent<UILabel>();
				var color = new Color(1f, 1f, 1f);
				if (addskill.SkillCost > 0) {
					color = addSkill ? new Color(0.99f, 0.6f, 0.28f) :  new Color(0.2f, 0.8f, 1f);
				} else if (addskill.SkillCost < 0) {
					color = !addSkill ? new Color(0.99f, 0.6f, 0.28f) :  new Color(0.2f, 0.8f, 1f);
				}
				label.color = color;
				
                if (addSkill) {
                    label.text = (mainUcard.BattlePt + addskill.SkillCost).ToString();
                } else {
                    label.text = (mainUcard.BattlePt - addskill.SkillCost).ToString();
                }
			}
			
			// Keeps the slide tween's z at the block's current z so only x and y move, then
			// restarts the tween.
			var tp = text.GetComponent<TweenPosition>();
			if (tp != null) {
				var from = tp.from;
				var to = tp.to;
				var localPos = text.transform.localPosition;
				from.z = localPos.z;
				to.z = localPos.z;
				tp.from = from;
				tp.to = to;
				tp.enabled = false;
				tp.Reset();
				tp.enabled = true;
			}
        }

        /// <summary>
        /// Shows the max level after the union when some material shares the base card id and limit
        /// breaks remain. Matches count up but are capped at the remaining limit breaks. For
        /// example, MaxLevel 50, LimitBreakMaxlvup 5, one remaining limit break and two matching
        /// materials give 50 to 55. Returns whether any material matched.
        /// </summary>
        private bool updatelimitBreak() {
            bool updateFlag = false;
            var regLimit = doUnion.GetMainUcard().MaxLimitBreakCount - doUnion.GetMainUcard().LimitBreakCount;	//凸回数
            if (regLimit > 0) {
                var mainCard = doUnion.GetMainUcard().Card;
                var baseId = mainCard.Id;
                var lv = doUnion.GetMainUcard().MaxLevel;
                var lvUp = mainCard.LimitBreakMaxlvup;
                var upCount = 0;

                var materialCards = doUnion.GetMaterialUcards(true);
                for (int i = 0; i < materialCards.Count; i++) {
                    if (materialCards[i].Card.Id == baseId) {
                        updateFlag = true;
                        upCount++;

                        // 凸の上限
                        if (regLimit < upCount) {
                            upCount = regLimit;
                        }
                    }
                }
                if (updateFlag) {
                    var maxLevel = lv + (lvUp * upCount);
                    var go = LimitBreak.transform.FindChild("MaxLvText").gameObject;
                    go.transform.FindChild("LvLeft").gameObject.GetComponent<UILabel>().text = lv.ToString();
                    go.transform.FindChild("LvRight").gameObject.GetComponent<UILabel>().text = maxLevel.ToString();
                }
            }
            return updateFlag;
        }
        
        /// <summary>
        /// A base card fits the LimitBreak base filter only when it still has limit breaks left and
        /// the player owns another card, with a different Id, of the same Card.Id.
        /// </summary>
        private bool DoesExistsSameCard(Models.UserCardStructure baseCard) {
            var regLimit = baseCard.MaxLimitBreakCount - baseCard.LimitBreakCount;
            if (regLimit <= 0) {
                return false;
            }
            
            var ucards = User.St.Ucards;
            foreach (var ucard in ucards) {
                if (baseCard.Id.Equals(ucard.Id)) {
                    continue;
                }
                if (baseCard.Card.Id == ucard.Card.Id) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Material filter: keeps materials for which getUnionCardAddSkill finds a skill to add to
        /// the base card.
        /// </summary>
        private bool DoesAddSkill(Models.UserCardStructure materialCard) {
            var mainCard = doUnion.GetMainUcard();
            var addSkill = union.getUnionCardAddSkill(mainCard, materialCard);
            return addSkill != null;
        }
        
        private bool DoesDeleteSkill(Models.UserCardStructure materialCard) {
            var mainCard = doUnion.GetMainUcard();
            return union.CheckUnionCardDeleteSkill(mainCard, materialCard);
        }
        
        /// <summary>
        /// Material filter for skill exp. Here nonSkillUnit is true when the base card has at least
        /// one skill. A material passes when a base skill can still grow and the material gives SP
        /// exp or passes CheckUnionCardUpdateSkill2.
        /// </summary>
        private bool DoesAddSkillExp(Models.UserCardStructure materialCard) {
        	var d = true;
            var mainCard = doUnion.GetMainUcard();
            bool addSkillExp = false; 
            
            var nonSkillUnit = mainCard.Uskills.Count > 0 ? true : false;
            var MainUseSkill = false;
            int i;
            for (i = 0; i < mainCard.Uskills.Count; i++) {
                if (mainCard.Uskills[i] == null) {
                    continue;
                }
                if (mainCard.Uskills[i].Level >= mainCard.Uskills[i].MaxLevel || mainCard.Uskills[i].NextKeiken < 1) {
                    continue;
                }
                MainUseSkill |= d;
            }
			
            if (MainUseSkill) {
                if (nonSkillUnit && union.GetSpUpdateUskillKeiken(materialCard) > 0) {
                    addSkillExp = true;
                } else if (nonSkillUnit && union.CheckUnionCardUpdateSkill2(mainCard, materialCard)) {
                    addSkillExp = true;
                }
            }
            return addSkillExp;
        }
        
        /// <summary>
        /// Material filter for limit break: same Card.Id as the base card, only while the base card
        /// still has limit breaks left.
        /// </summary>
        private bool DoesBreakLimit(Models.UserCardStructure materialCard) {
            var breakLimit = false;
            var mainCard = doUnion.GetMainUcard();
            var regLimit = mainCard.MaxLimitBreakCount - mainCard.LimitBreakCount;
            if (regLimit > 0) {
                breakLimit = mainCard.Card.Id == materialCard.Card.Id;
            }
            return breakLimit;
        }

        /// <summary>
        /// True when the base card has skills, none of which can still grow, yet some selected
        /// material would give skill exp (SP exp or CheckUnionCardUpdateSkill). runUnionDo uses
        /// this to ask before that exp is wasted.
        /// </summary>
        private bool GetSkillExpButSkillLevelIsMax() {
            var d = true;
            var mainUcard = doUnion.GetMainUcard();
            var nonSkillUnit = mainUcard.Uskills.Count > 0 ? true : false;
            
            var MainUseSkill = false;
            int i;
            for (i = 0; i < mainUcard.Uskills.Count; i++) {
                if (mainUcard.Uskills[i] == null) {
                    continue;
                }
                if (mainUcard.Uskills[i].Level >= mainUcard.Uskills[i].MaxLevel || mainUcard.Uskills[i].NextKeiken < 1) {
                    continue;
                }
                MainUseSkill |= d;
            }
            
            
            
            var mainSkillMax = !MainUseSkill;
            var materialUcards = doUnion.GetMaterialUcards(true);
            var withoutMax = false;
            for (i = 0; i < materialUcards.Count; i++) {
                var matCard = materialUcards[i];
                if (mainSkillMax) {
                    if (nonSkillUnit && union.GetSpUpdateUskillKeiken(matCard) > 0) {
                        withoutMax = true;
                    } else if (nonSkillUnit && union.CheckUnionCardUpdateSkill(mainUcard, matCard)) {
                        withoutMax = true;
                    }
                }
            }
            return withoutMax;
        }
        /// <summary>
        /// Works out which special-effect panel the confirmation view shows and sets SPUnionFlag.
        /// Each material is checked for skill add, skill loss, skill exp and limit break. count
        /// adds up the effects found so far, so the add or lost text is filled only while no
        /// earlier material produced an effect. updatelimitBreak scans every material itself, so
        /// once one match exists every later pass also counts it.
        /// </summary>
        private void checkAddSPCard(){
            var d = true;
            var materialUcards = doUnion.GetMaterialUcards(true);
            var mainUcard      = doUnion.GetMainUcard(); //ベース悪魔はスキルをGETしているはず
            bool addFlag = false;
            bool showAddText = false;
            bool lostFlag = false;
            bool showLostText = false;
            bool updateLimitBreakFlag = false;
            bool updateSkillExpFlag = false;
            SPUnionFlag = false;
            
            bool nonSkillUnit = mainUcard.Uskills.Count > 0 ? true : false;
            bool MainUseSkill = false;
            //ベースがスキルを持って居ても強化できない場合は特殊合成しない。
            int i;
            for (i = 0; i < mainUcard.Uskills.Count; i++) {
                if (mainUcard.Uskills[i] == null) {
                    continue;
                }
                if (mainUcard.Uskills[i].Level >= mainUcard.Uskills[i].MaxLevel || mainUcard.Uskills[i].NextKeiken < 1) {
                    continue;
                }
                MainUseSkill |= d;
            }
            
            var count = 0;
            var onlyOne = materialUcards.Count > 1 ? false : true;
            for (i = 0; i < materialUcards.Count; i++) {
                int showCount = 0;
                
                CardSkillStructure addSkill = union.getUnionCardAddSkill(mainUcard, materialUcards[i]);
                if (addSkill != null) {
                    addFlag = true;
                    showAddText = true;
                    //最初だけに
                    if (count == 0) {
                        SetSkillChange(true, mainUcard, addSkill);
                    }
                    showCount++;
                }
                if (union.CheckUnionCardDeleteSkill(mainUcard, materialUcards[i])){
                    lostFlag = true;
                    showLostText = true;
                    //最初だけに
                    if (count == 0) {
                        //減少の場合、それまでセットされていたスキルをセット
                        int skillCount = mainUcard.UskillCount;
                        if (skillCount > 0) {
                            // For a skill loss the text shows the base card's last skill.
                            SetSkillChange(false, mainUcard, mainUcard.Uskills[skillCount - 1].Skill);
                        }
                    }
                    showCount++;
                }
                if (MainUseSkill) {
                    if (nonSkillUnit && union.GetSpUpdateUskillKeiken(materialUcards[i]) > 0) {
                        updateSkillExpFlag = true;
                        showCount++;
                    } else if (nonSkillUnit && union.CheckUnionCardUpdateSkill2(mainUcard, materialUcards[i])) {
                        updateSkillExpFlag = true;
                        showCount++;
                    }
                }
                
                updateLimitBreakFlag |= updatelimitBreak();
                if (updateLimitBreakFlag) {
                    showCount++;
                }
                
                count += showCount;
            }
            
            
            // With two or more materials, skill add and skill loss are dropped and a caution text
            // is shown in their place.
            if (materialUcards.Count > 1) {
                if (!onlyOne && (addFlag || lostFlag)) { 
                    addFlag = lostFlag = false; 
                    showAddText = showLostText = false;
                    this.TextSkillCaution.SetActive(true);
                } else {
                    this.TextSkillCaution.SetActive(false);
                }
            } else {
                this.TextSkillCaution.SetActive(false);
            }
            
            //各優先度を整えておく
            //優先度・・・限界突破＞スキル経験値＞スキル追加＞スキル消失
            //限界突破
            if (updateLimitBreakFlag) {
                addFlag = false;
                lostFlag = false;
                updateSkillExpFlag = false;
            }
            //スキル経験値
            else if (updateSkillExpFlag) {
                addFlag = false;
                lostFlag = false;
                updateLimitBreakFlag = false;
            }
            //スキル追加
            else if (addFlag) {
                lostFlag = false;
                updateLimitBreakFlag = false;
                updateSkillExpFlag = false;
            }
            //スキル消失
            else if (lostFlag) {
                addFlag = false;
                updateLimitBreakFlag = false;
                updateSkillExpFlag = false;
            }
            
			LimitBreak.SetActive(updateLimitBreakFlag);
            AddSkillExp.SetActive(updateSkillExpFlag);
            SkillAddTextParts.SetActive(showAddText);
            SkillLostTextParts.SetActive(showLostText);
            
            SPUnionFlag = addFlag | lostFlag | updateLimitBreakFlag | updateSkillExpFlag;
        }

        private void DeactivateSkillModifyTextParts() {
            SkillAddTextParts.SetActive(false);
            SkillLostTextParts.SetActive(false);
        }

        /// <summary>
        /// Wired in AfterInit as the Execute button's click handler.
        /// </summary>
        public void TouchUnionDo()
        {
            StartCoroutine(runUnionDo());
        }

        /// <summary>
        /// Popup callback that drops the input guard raised by runUnionDo.
        /// </summary>
        public void PushOK()
        {
            goPushGuard.SetActive(false);
        }

        /// <summary>
        /// Offered when gold is short: disables the Execute button's messages, clears the materials
        /// and opens the UcardSell scene.
        /// </summary>
        private void toUnitSell() {
            var buttons = ExecuteUnionButton.GetComponents<UIButtonMessage>();
            foreach (var button in buttons) {
                button.enabled = false;
            }
            doUnion.ClearMaterialUcards();
            EnableBaseObject();
            StartCoroutine(ChangeScene("UcardSell", "default"));					//売却画面へ
        }
        
        /// <summary>
        /// True when any non-null material has been limit broken at least once, which runUnionDo
        /// turns into a confirmation.
        /// </summary>
        private bool checkLimitBreakCard(List<Models.UserCardStructure> UnionCards) {
            if (UnionCards != null) {
                for (int i = 0; i < UnionCards.Count; ++i) {
                    if (UnionCards[i] == null) {
                        continue;
                    }
                    if (UnionCards[i].LimitBreakCount > 0) {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Raises the input guard, then runs its checks in order. Facility-owner base or materials,
        /// an empty selection, a base that cannot grow with no special effect, and too little gold
        /// (which offers selling cards) each stop here with a popup whose OK drops the guard. Max
        /// level, skill exp that would be wasted and limit-broken materials each ask yes or no;
        /// "no" stops. Notice-rank and Lv10-above-normal materials get a last warning, then
        /// processUnionDo runs.
        /// </summary>
        public IEnumerator runUnionDo() {
			var breakFlag = false;
            var nextStep = false;
            goPushGuard.SetActive(true);
			
			var card = doUnion.GetMainUcard();
			var materialUcards = doUnion.GetMaterialUcards(true);
            List<string> facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();
            if (facilityOwnerUcardIds.Contains(card.Id)) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_ASSIGNED_TO_FACILITY, PushOK);
                yield break;
            }
            if (materialUcards.Exists(ucard => ucard != null && facilityOwnerUcardIds.Contains(ucard.Id))) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_ASSIGNED_TO_FACILITY, PushOK);
                yield break;
            }
			if (materialUcards.Count <= 0) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_NO_ELEMENT, PushOK);
                yield break;
			}
            if (card.NextKeiken < 1 && !SPUnionFlag) {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION, PushOK);
                yield break;
            }
			
			//所持金チェック
			
            if (User.St.Gold < useGold) {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_NO_GOLD, "悪魔売却する", () => {
                    toUnitSell();
                },"戻る", () => {
                    PushOK();
                });
                yield break;
            }
            
            if (card.Level >= card.MaxLevel) {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_MAX_LEVEL, "はい", () => {
                    nextStep = true;
                },"いいえ", () => {
                    PushOK();
                    nextStep = true;
                    breakFlag = true;
                });
                // Polls every frame until one of the popup callbacks sets nextStep; breakFlag
                // records a "no".
                while (!nextStep) {
                    yield return null;
                }
                if (breakFlag) {
                    yield break;
                }
            }
            
            nextStep = false;
            if (GetSkillExpButSkillLevelIsMax()) {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_CANT_UNION_SKILLMAX, "はい", () => {
                    nextStep = true;
                },"いいえ", () => {
                    PushOK();
                    nextStep = true;
                    breakFlag = true;
                });
                while (!nextStep) {
                    yield return null;
                }
                if (breakFlag) {
                    yield break;
                }
            }
            
            nextStep = false;
            if (checkLimitBreakCard(doUnion.GetMaterialUcards(false))) {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_ALEART_LIMITBREAK, "はい", () => {
                    nextStep = true;
                },"いいえ", () => {
                    PushOK();
                    nextStep = true;
                    breakFlag = true;
                });
                while (!nextStep) {
                    yield return null;
                }
                if (breakFlag) {
                    yield break;
                }
            }
            
            // Without notice-rank materials, only Lv10-above-normal materials need a warning;
            // otherwise the union starts at once.
            if (!union.HasUnionNoticeRankCard(doUnion.GetMaterialUcards(false))) {
                if (union.HasUnionNoticeLv10AboveNormalCard(doUnion.GetMaterialUcards(false))) {
                    PopupArea.Instance.Show2(FormatText.UCARD_UNION_ALEART_NORMAL, "はい", () => {
                        PushOK();
                        processUnionDo();
                    },"いいえ", () => {
                        PushOK();
                    });
                } else {
                    processUnionDo();
                    yield break;
                }
                yield break;
            }
            
            // The warning names the rank found from NoticeMaterialUcardRank converted to a string.
            string noticeRankVal = union.NoticeMaterialUcardRank.ToString();
            Models.CardRankStructure rank = Models.CardRankStructure.Get(noticeRankVal);
            string message = string.Format(FormatText.UCARD_UNION_ALEART_RARE, rank.Name);
            PopupArea.Instance.Show2(message, "はい", () => {
                processUnionDo();
            },"いいえ", () => {
                PushOK();
            });
            
            yield return null;
        }
        
        /// <summary>
        /// Turns off the material slot colliders, marks the limit-break base cache stale, since
        /// owned cards change, and starts doUnion.Process at most once. On success the union
        /// animation plays; on failure the error is shown and the union can be retried.
        /// </summary>
        private void processUnionDo() {
            for (var i = 0; i < MaterialCardZone.transform.childCount; i++) {
                var buttonObject = MaterialCardZone.transform.GetChild(i).gameObject;
                var boxCollider = buttonObject.GetComponent<BoxCollider>();
                boxCollider.enabled = false; //素材ユニットを押せないように封印する
            }
			
            LimitBreakBaseCandidatesChange = true;
            unionDoFlg = true;
            if (!startUnionDo) {
                startUnionDo = true;
                //合成実行
                StartCoroutine(doUnion.Process((result) => {
                    this.TextSkillCaution.SetActive(false);
                    if (result) {
                        StartCoroutine(showUnitAnime());
                    } else {
                        PopupArea.Instance.Show(doUnion.St.Error.Message, PushOK);
                        startUnionDo = false;
                    }
                }));
            }
        }
        
        /// <summary>
        /// Shows the card list again and redraws it from page 1.
        /// </summary>
        private void ActivateCardList() {
            CardSpace.SetActive(true);
            StartCoroutine(listPager.UpdatePage(1));
        }

        private void DeactivateCardList() {
            CardSpace.SetActive(false);
        }

        /// <summary>
        /// Shows the base card object (child 0 of BaseCardZone) and reloads it from the current
        /// base card.
        /// </summary>
        private void ActivateBaseCard() {
            var mainCardObj = BaseCardZone.transform.GetChild(0).gameObject;
            mainCardObj.SetActive(true);
            
            var mainCardTemp = mainCardObj.GetComponent<Ucard.Object.UnionBaseCardObject>();
            mainCardTemp.SetCardStructure(doUnion.GetMainUcard());
            mainCardTemp.UpdateStatusLabel();
            mainCardTemp.UpdateCardImage();
        }

        private void DeactivateBaseCard() {
            var mainCardObject = BaseCardZone.transform.GetChild(0).gameObject;
            mainCardObject.SetActive(false);
        }

        // Refresh material cards from new sort option.
        private void ActivateMaterialCards() {
            // Slot i of MaterialCardZone shows material i, and null entries leave their slot as it
            // is. Labels count slots from 1, so a gap keeps its number. Each slot's click calls
            // onClickBtnBack, so tapping a material in the confirmation view returns to material
            // selection.
            List<Models.UserCardStructure> materialCards 
                = doUnion.GetMaterialUcards(false);
            
            for (int i = 0; i < materialCards.Count; i++)
            {
                // 空の場合は処理を飛ばす
                if (materialCards[i] == null)
                {
                    continue;
                }

                Models.UserCardStructure materialCard = materialCards[i];

                //これ消すと上限突破材料選んだ時に異常が出るかもしれないので注意な。
                var go = MaterialCardZone.transform.GetChild(i).gameObject;
                go.SetActive(true);
                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>();
                cardObject.Init(materialCard.Card);
                cardObject.UCardStructure = materialCard;
                cardObject.SortKey = SortKey;
                cardObject.UpdateView();
                cardObject.UpdateImage();
                cardObject.UpdateCountLabel(i + 1);

                // Add click event.
                var m = go.GetComponent<UIButtonMessage>();
                if (m == null) {
                    m = go.AddComponent<UIButtonMessage>();
                }
                m.trigger = UIButtonMessage.Trigger.OnClick;
                m.target = this.gameObject;
                m.functionName = "onClickBtnBack";
            }
        }

        /// <summary>
        /// Hides the slot of each non-null material, reached by the same index as in
        /// ActivateMaterialCards.
        /// </summary>
        private void DeactivateMaterialCards() {
            List<Models.UserCardStructure> materialCards
                = doUnion.GetMaterialUcards(false);

            for (int i = 0; i < materialCards.Count; i++)
            {
                if (materialCards[i] == null)
                {
                    continue;
                }

                var go = MaterialCardZone.transform.GetChild(i).gameObject;
                go.SetActive(false);
            }
        }
        
        /// <summary>
        /// Sets the skill-exp badge of each material slot in the confirmation view, using the same
        /// rules as drawItem. Here nonSkillUnit is true when the base card has no skills. Slots
        /// with a null material get the add-skill badge hidden instead.
        /// </summary>
        private void SetSkillExpLabel(bool isActive) {
            var d = true;
            var mainCard = doUnion.GetMainUcard();
            var nonSkillUnit = mainCard.Uskills.Count <= 0;

            var MainUseSkill = false;
            for (var mainCardUskillIndex = 0; mainCardUskillIndex < mainCard.Uskills.Count; mainCardUskillIndex++) {
                if (mainCard.Uskills[mainCardUskillIndex] == null) {
                    continue;
                }
                if (mainCard.Uskills[mainCardUskillIndex].Level >= mainCard.Uskills[mainCardUskillIndex].MaxLevel || mainCard.Uskills[mainCardUskillIndex].NextKeiken < 1) {
                    continue;
                }
                MainUseSkill |= d;
            }
            
            var materialUcards = doUnion.GetMaterialUcards(false);
            for (var materialUcardIndex = 0; materialUcardIndex < materialUcards.Count; materialUcardIndex++) {
                var matCard = materialUcards[materialUcardIndex];

                var unitSet = MaterialCardZone.transform.GetChild(materialUcardIndex).gameObject;
                var cardObject = unitSet.GetComponent<Ucard.Object.GeneralCardObject>();
                if (matCard == null) {
                    cardObject.visAddSkillUnit(false);
                } else if (isActive) {
                    var addFlag = false;
                    if (mainCard != matCard) {
                        if (MainUseSkill) {
                            if (!nonSkillUnit && union.GetSpUpdateUskillKeiken(matCard) > 0) {
                                addFlag = true;
                            } else if (!nonSkillUnit && union.CheckUnionCardUpdateSkill2(mainCard, matCard)) {
                                addFlag = true;
                            }
                        }
                    }
                    cardObject.visAddSelectExpUnit(addFlag);
                } else {
                    cardObject.visAddSelectExpUnit(false);
                }
            }
        }

        /// <summary>
        /// The Execute button's collider comes on only half a second after the button is shown, so
        /// it cannot take a tap in that first half second; hiding the button disables the collider
        /// at once.
        /// </summary>
        private void SetExecuteUnionButtonState(bool enable) {
            ExecuteUnionButton.SetActive(enable);
            if (enable) {
                this.StartCoroutine(ExecuteUnionButtonActivator());
            } else {
                ExecuteUnionButton.GetComponent<BoxCollider>().enabled = false;
            }
        }
        
        private IEnumerator ExecuteUnionButtonActivator() {
            yield return new WaitForSeconds(0.5f);
            ExecuteUnionButton.GetComponent<BoxCollider>().enabled = true;
        }
        
        /// <summary>
        /// Switches to the confirmation view, updates the footer, shows the Execute button and
        /// starts the result layout.
        /// </summary>
        private void startUnitAnime()
        {
            progress = Progress.DisprayResult;
            SetNextButtonLabel();
            SetExecuteUnionButtonState(true);
            StartCoroutine(DisplayResult());
        }
        
        /// <summary>
        /// iTween completion callback for the fly-in: stops any tween on the card and hides it.
        /// </summary>
        public void hideMaterialCard(GameObject go) {
            iTween.Stop(go);
            go.SetActive(false);
        }
        
        private IEnumerator DisplayResult()
        {
			// Lays out the confirmation view: the list hides, the base card's button is turned
			// off, its effect tweens start and its "Conver" child is hidden.
			DeactivateCardList();
			
			//エフェクト
			BaseCardZone.transform.FindChild("BaseCard(Clone)/Btn").gameObject.SetActive(false);
			var UnitLibraryEffect1 = BaseCardZone.transform.FindChild("BaseCard(Clone)/UnitLibraryEffect1");
            var ts = UnitLibraryEffect1.GetComponent<TweenScale>();
            if (ts) {
                ts.enabled = true;
            }
            var tp = UnitLibraryEffect1.GetComponent<TweenPosition>();
            if (tp) {
                tp.enabled = true;
            }
			UnitLibraryEffect1.FindChild("Conver").gameObject.SetActive(false);

            this.BaseCardZone.transform.localPosition = new Vector3(0, -64.0f, -100);
			this.MaterialCardZone.transform.localPosition = new Vector3(0, -138.0f, -100);
			
			//回転開始
            iTween.RotateAdd(MaterialCardZone, iTween.Hash(
                "amount", new Vector3(0, 0, -360), 
                "time", 60f, 
                "islocal", true,
                "looptype", iTween.LoopType.loop,
                "easetype", iTween.EaseType.linear,
                "onstart", "updateAngle2", "onstarttarget", this.gameObject,
                "onupdate", "updateAngle2", "onupdatetarget", this.gameObject
            ));

            //素材カード位置調整
            yield return null;
            var count = doUnion.GetMaterialUcards(true).Count;
			// Materials are spread evenly over a circle of radius 124; with 4 materials the angles
			// are 0, 90, 180 and 270 degrees, at (124,0), (0,124), (-124,0) and (0,-124).
			var angleSkip = count > 0 ? (360f / count) : 0;
            for(var i = 0; i < count; i++)
            {
                var go = MaterialCardZone.transform.GetChild(i).gameObject;
                //iTween.stopを使うとiTween.MoveToのオプションが無視されるので仕方なく
                var angle = (angleSkip * i) * Mathf.Deg2Rad;
                var posX = 124 * Mathf.Cos(angle);
                var posY = 124 * Mathf.Sin(angle);
                go.transform.localPosition = new Vector3(posX, posY, -300);
                yield return null;
            }
			
			// Effect panels and SPUnionFlag are decided before the cards are shown, so runUnionDo
			// sees the flag for this selection.
			checkAddSPCard();
            
            yield return null;
            ActivateBaseCard();
            ActivateMaterialCards();
	        SetSkillExpLabel(true);
            yield return null;
        }
        
        //合成決定アニメーション
        private IEnumerator showUnitAnime() {
            // Union animation after a successful Process. It stops the slow ring, rebuilds the
            // cards, removes their badges and numbers, shows "Conver", hides every panel and
            // button and moves both zones back into place.
            iTween.Stop(MaterialCardZone);
            
            yield return new WaitForSeconds(0.1f);
			
            DeactivateCardList();
            ActivateBaseCard();
            ActivateMaterialCards();
			BaseCardZone.transform.FindChild("BaseCard(Clone)/Btn").gameObject.SetActive(false);
			
			for (var i = 0; i < MaterialCardZone.transform.childCount; i++) {
                var go = MaterialCardZone.transform.GetChild(i).gameObject;
                var cardObject = go.GetComponent<Ucard.Object.GeneralCardObject>(); 
                cardObject.visAddSelectExpUnit(false);
                cardObject.HideCountLabel();
            }
            
			var UnitLibraryEffect1 = BaseCardZone.transform.FindChild("BaseCard(Clone)/UnitLibraryEffect1");
            var ts = UnitLibraryEffect1.GetComponent<TweenScale>();
            if (ts) {
                ts.enabled = true;
            }
            var tp = UnitLibraryEffect1.GetComponent<TweenPosition>();
            if (tp) {
                tp.enabled = true;
            }
			UnitLibraryEffect1.FindChild("Conver").gameObject.SetActive(true);
			
			//テキスト等を非表示
			SkillAddTextParts.SetActive(false);
			SkillLostTextParts.SetActive(false);
			AddSkillExp.SetActive(false);
			LimitBreak.SetActive(false);
			SkillLost.SetActive(false);
			SkillInherit.SetActive(false);
            TextSkillCaution.SetActive(false);
			
			//ゲージ非表示
			goUnionExpGauge.SetActive(false);
			UnionExpGaugeBar.SetActive(false);
			
			//素材選択画面表示を非表示
			goUnionResult.SetActive(false);
			
			//ベース悪魔情報エリア非表示
			Footer.SetActive(false);
			
			//合成ボタン非表示
            ExecuteUnionButton.SetActive(false);
            
            iTween.MoveTo(BaseCardZone, iTween.Hash(
                "x", 0.0f, 
                "y", -64.0f, 
                "islocal", true,
                "time", 0.5f
            ));
            
            iTween.MoveTo(MaterialCardZone, iTween.Hash(
                "x", 0.0f, 
                "y", -138.0f, 
                "z", -300f, 
                "islocal", true,
                "time", 0.5f
            ));
            
            //回転開始
            iTween.ValueTo(MaterialCardZone, iTween.Hash(
                "from", 0f, "to", 600f, "time", 10f,
				"onstart", "updateAngle", "onstarttarget", this.gameObject, "onstartparams", 0f,
                "onupdate", "updateAngle", "onupdatetarget", this.gameObject
            ));
            
            SoundManager.Instance.PlaySE("SE032");
            yield return new WaitForSeconds(0.2f);
            // Tap-to-skip is enabled for the 1.8 seconds before the cards start to fly.
            skipOK = true;
            goPushGuard.transform.FindChild("overlay").GetComponent<UIButtonMessage>().enabled = true;
			yield return new WaitForSeconds(1.8f);
			
			var skipD = 0.1f;
			var posCor = 0.004166667f;
			var delay = 0f;
			
			// Cards fly to the effect's world position raised by 24*posCor, which is 0.1 world
			// units.
			var tgt = UnitLibraryEffect1.position;
			tgt.x += 0f;
			tgt.y += (24f * posCor);
			
			var n = MaterialCardZone.transform.childCount;
			for (var i = 0; i < n; i++) {
				var go = MaterialCardZone.transform.GetChild(i).gameObject;
				if (!go.activeSelf) {
					continue;
				}
				// Card i starts 0.1*i seconds later, so the fourth card (i = 3) waits 0.3 seconds;
				// each plays SE032 as it starts and hides itself on arrival.
				delay = skipD * i;
				iTween.MoveTo(go, iTween.Hash(
					"x", tgt.x,
					"y", tgt.y,
					"islocal", false,
					"time", 0.5f,
					"delay", delay,
					"onstart", "startSE", "onstarttarget", this.gameObject, "onstartparams", "SE032",
					"oncomplete", "hideMaterialCard", "oncompletetarget", this.gameObject, "oncompleteparams", go
				));
				// TweenAlpha.Begin starts at once, so the tween is disabled, given the same delay
				// and a start alpha of 1, reset and enabled again to fade over 0.35 seconds in
				// step with its card.
				var ta = TweenAlpha.Begin(go, 0.35f, 0f);
                ta.enabled = false;
				ta.delay = delay;
				ta.from = 1f;
				ta.Reset();
                ta.enabled = true;
			}
			
			if (!AnimeSkip) {
                // Waits out the delay of the last active card before the whiteout and scene
                // change.
                yield return new WaitForSeconds(delay);
				StartCoroutine(RedirectToUnionDo()); 
			}
			
            yield return null;
        }
        
        /// <summary>
        /// iTween start callback for each flying card: turns off tap-to-skip and plays the given
        /// sound, unless AnimeSkip is set.
        /// </summary>
        public void startSE(string se) {
            if (!AnimeSkip) {
                skipOK = false;
                goPushGuard.transform.FindChild("overlay").GetComponent<UIButtonMessage>().enabled = false;
                SoundManager.Instance.PlaySE(se);
            }
        }
        
        //動く
        public void updateAngle(float val)
        {
			// Turns the ring -0.5 degrees around its own forward axis per call and sets the first
			// ten slots to the opposite z angle so they stay upright; MaterialCardZone must have
			// at least ten children.
			var pos = MaterialCardZone.transform.position;
			MaterialCardZone.transform.RotateAround(pos, MaterialCardZone.transform.forward, -0.5f);
            for (int i = 0; i < 10; ++i)
            {
	            var go = MaterialCardZone.transform.GetChild(i).gameObject;
				var tf = go.transform;
				var quat = tf.localRotation;
				var euler = quat.eulerAngles;
                euler.z = MaterialCardZone.transform.localRotation.eulerAngles.z  * -1;
				quat.eulerAngles = euler;
				tf.localRotation = quat;
			}
        }
        
        private void updateAngle2()
        {
            // Sets the first ten slots to the negative of the ring's z angle, so they stay upright
            // while the ring rotates.
            var balance = MaterialCardZone.transform.localRotation.eulerAngles.z * -1;
            for (int i = 0; i < 10; ++i)
            {
				var go = MaterialCardZone.transform.GetChild(i).gameObject;
				var tf = go.transform;
				var quat = tf.localRotation;
				var euler = quat.eulerAngles;
				euler.z = balance;
				quat.eulerAngles = euler;
				tf.localRotation = quat;
			}
        }
        
        //合成結果画面へリダイレクト
        public IEnumerator RedirectToUnionDo() {
            // Plays the whiteout for 1.5 seconds, then loads UcardUnionDo with the shared footer
            // shown.
            SoundManager.Instance.PlaySE("SE017");
            this.Whiteout.SetActive(true);
            yield return new WaitForSeconds(1.5f);

            object noChangeScene = Utility.G.Instance.Storage.Pop("TutorialV2NoChangeScene");
            // A stored "TutorialV2NoChangeScene" value of false keeps the screen here. Pop removes
            // the value, so it applies only once.
            if (noChangeScene != null && !(bool)noChangeScene) {
                yield break;
            }

            //合成演出を出した後に、合成結果表示シーンに移動する
            unionDoFlg = false;
			EnableBaseObject();
            StartCoroutine(ChangeScene("UcardUnionDo", "default"));
        }
    }
}
