/*
 * Drives a card list's sort and view-value picker: it builds one sort button per
 * sortButtonNameTexts entry, six view-value buttons and optional Sort/View mode tabs, then opens
 * and closes them with iTween and NGUI tweens. The chosen sort key, view key and ascending flag
 * are stored in PlayerPrefs through the SortKey, ViewKey and IsAsc properties. Clicks arrive
 * either as a SortButton click event or as UIButtonMessage calls by method name. Changes reach the
 * overridable UpdateViewForSort either right away or when the picker closes. tweenFlag and
 * tweenEndNum together block new sort selections and the tab-less open/close until every button's
 * animation has reported back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using C.Ucard.Object;

namespace C
{
	/// <summary>
	/// Subclasses do the actual reordering by overriding UpdateViewForSort; this base class only
	/// manages the picker UI and the stored choices.
	/// </summary>
	public class UcardListBase : drataLorSceneBehaviour
	{
		public GameObject CardCount;
		
		public GameObject SortImages;
		public GameObject SortImagePrefab;
		public GameObject SortAscImagePrefab;
		public GameObject SelectedSortImage;

		public GameObject SortButtonZone;
		
		public GameObject ViewValueTypes;
		public GameObject ViewValueTypePrefab;
		
		public GameObject Background;
		
		public GameObject ModeSelectButtons;

		
		public Models.User User;

		/// <summary>
		/// Set when an open or close starts and cleared when the last button tween reports back;
		/// checkStopShowAnime requires it to be false.
		/// </summary>
		protected bool tweenFlag = false;
		/// <summary>
		/// First index that sortCallbackHandler shifts; it is reset to 0 before every call, so all
		/// buttons move.
		/// </summary>
		protected int sortIndex = 0;
		/// <summary>
		/// Buttons in creation order; its Count is the number of completions that endButtonDownMove
		/// and endButtonUpMove wait for.
		/// </summary>
		protected List<SortButton> sortSprites = new List<SortButton> ();
		protected float delay = 0f;
		/// <summary>
		/// Counts finished button tweens in the current open or close; it must return to 0 before
		/// checkStopShowAnime allows new input.
		/// </summary>
		protected int tweenEndNum = 0;

		/// <summary>
		/// Chooses which tab opens next time the mode tabs appear; it starts on Sort, and only the
		/// Select helpers change it together with ViewSelect.
		/// </summary>
		private bool SortSelect = true;
		/// <summary>
		/// Snapshot taken when the picker opens; on close, a difference from the current IsAsc or
		/// ViewKey triggers UpdateViewForSort.
		/// </summary>
		private bool oldIsAsc = false;
		private string oldViewKey;
		
		private bool ViewSelect = false;
		
		public List<string> OrderedSortKeys = new List<string>{
			"Toughness", "Lv", "Power", "Defence", "Heal", "Cost", "Type", "Rank", "Get", "Asc", "Desc"};
		
		/// <summary>
		/// Index i names the i-th view button, so at least six entries are needed, each also a key
		/// of viewButtonNameTexts.
		/// </summary>
		public List<string> OrderedViewKeys = new List<string>{
			"Lv", "HP", "Power", "Defence", "Heal", "Cost"
		};

		/// <summary>
		/// Enumerated by setupSortButtonObjects to create the sort buttons, and read by
		/// updateSortSelectImage, so any sort type the user can pick must be a key here.
		/// </summary>
		public static Dictionary<string, string> sortButtonNameTexts = new Dictionary<string,string> {
			{"Rank", "レア"},
			{"Lv", "LV"},
			{"Get", "入手"},
			{"Power", "攻撃"},
			{"HP", "HP"},
			{"Defence", "防御"},
			{"Cost", "コスト"},
			{"Heal", "回復"},
			{"Type", "属性"},
			{"Desc", "降順"},
			{"Asc", "昇順"}
		};
		
		public static Dictionary<string, string> viewButtonNameTexts = new Dictionary<string,string> {
			{"Lv", "LV"},
			{"HP", "HP"},
			{"Power", "攻撃"},
			{"Defence", "防御"},
			{"Heal", "回復"},
			{"Cost", "コスト"}
		};
		
		/// <summary>
		/// Selects the alternate layout: fixed offsets, horizontal entrance motion, and a clickable
		/// SortButtonZone with its own collider.
		/// </summary>
		public bool dualType;
		
		protected void SelectSort()
		{
			SortSelect = true;
			ViewSelect = false;
		}
		
		protected void SelectView()
		{
			SortSelect = false;
			ViewSelect = true;
		}
		
		protected void SelectNeitherSortAndView()
		{
			SortSelect = false;
			ViewSelect = false;
		}
		
		private string _sortKey;
		private string _viewKey;
		private bool _isAsc;
		
		/// <summary>
		/// The setter writes through to PlayerPrefs, so the choice survives restarts.
		/// </summary>
		public string SortKey 
		{
			set
			{
				PlayerPrefs.SetString ("SortType", value);
				_sortKey = value;
			}
			
			get
			{
				// An empty cache means either nothing has been loaded or an empty value was set;
				// both reload from PlayerPrefs, and a missing pref falls back to "Lv".
				if (!string.IsNullOrEmpty(_sortKey))
				{
					return _sortKey;
				}
				
				_sortKey = PlayerPrefs.GetString ("SortType");
				
				if (string.IsNullOrEmpty (_sortKey))
				{
					_sortKey = "Lv";
				}
				return _sortKey;
			}
		}
		
		public string ViewKey 
		{
			set
			{
				PlayerPrefs.SetString ("ViewType", value);
				_viewKey = value;
			}
			
			get
			{
				if (!string.IsNullOrEmpty(_viewKey))
				{
					return _viewKey;
				}
				
				_viewKey = PlayerPrefs.GetString ("ViewType");
				
				if (string.IsNullOrEmpty (_viewKey))
				{
					_viewKey = "Lv";
				}
				
				return _viewKey;
			}
		}
		
		/// <summary>
		/// Stored as the text "true" or "false", because PlayerPrefs here holds strings.
		/// </summary>
		public bool IsAsc 
		{
			set
			{
				bool b = value;
				string boolString = "false";
				
				if (b == false) 
				{
					boolString = "false";
				} else {
					boolString = "true";
				}
				
				PlayerPrefs.SetString ("IsAsc", boolString);
				_isAsc = value;
			}
			
			get
			{
				// The getter rereads PlayerPrefs on every access, so _isAsc only mirrors the last
				// read; a missing pref means descending, and any stored text other than "false"
				// means ascending.
				string boolString = PlayerPrefs.GetString ("IsAsc");
				
				if (string.IsNullOrEmpty (boolString)) 
				{
					_isAsc = false;
				} else if (boolString == "false") 
				{
					_isAsc = false;
				} else {
					_isAsc = true;
				}
				
				return _isAsc;
			}
		}

		/// <summary>
		/// Does nothing without a CardCount object; it expects children named CurrentCardCount and
		/// MaxCardCount that carry UILabels.
		/// </summary>
		public void SetUcardCountLabel(int MaxUcardCount, int CurrentUcardCount)
		{
			if (null == CardCount) {
				return;
			}
			
			var CurrentLabel = CardCount.transform.FindChild("CurrentCardCount").gameObject.GetComponent<UILabel>();
			var MaxLabel = CardCount.transform.FindChild("MaxCardCount").gameObject.GetComponent<UILabel>();
				
			CurrentLabel.text = CurrentUcardCount.ToString();
			MaxLabel.text = MaxUcardCount.ToString();
			
			// 最初にロードされるのはnormalSortのため
			SortButtonHitEnabled(false);
		}
		
		/// <summary>
		/// Turns tapping on or off for every created sort button and, in the dual layout, for the
		/// zone collider that toggles the list.
		/// </summary>
		private void SortButtonHitEnabled(bool hit)
		{
			int Count = sortSprites.Count();
			for (int i = 0; i < Count; i++)
			{
				sortSprites[i].GetComponent<BoxCollider>().enabled = hit;
			}
			
			if (dualType)
			{
				BoxCollider sbz_collider = SortButtonZone.GetComponent<BoxCollider>();
				if (null != sbz_collider)
				{
					sbz_collider.enabled = hit;
				}
			}
		}
		
		// 継承先オーバーライド用
		public virtual void UpdateView()
		{
		}

		private static Dictionary<string, int> bgd;
		
		/// <summary>
		/// Highlights the active tab at full white and dims the other to half brightness, applying
		/// the same colour to its image and title.
		/// </summary>
		private void ChangeColorModeSelectButtons(bool sortOn)
		{
			var sortUI = ModeSelectButtons.transform.FindChild("Sort");
			var viewUI = ModeSelectButtons.transform.FindChild("View");
			
			Color sortColor;
			Color viewColor;
			
			if (sortOn)
			{
				sortColor = new Color(1f, 1f, 1f);
				viewColor = new Color(0.5f, 0.5f, 0.5f);
			} else {
				sortColor = new Color(0.5f, 0.5f, 0.5f);
				viewColor = new Color(1f, 1f, 1f);
			}
			sortUI.FindChild("Image").GetComponent<UISprite>().color = sortColor;
			sortUI.FindChild("txt_title").GetComponent<UILabel>().color = sortColor;
			viewUI.FindChild("Image").GetComponent<UISprite>().color = viewColor;
			viewUI.FindChild("txt_title").GetComponent<UILabel>().color = viewColor;	
		}
		
		/// <summary>
		/// Disabling, resetting and re-enabling each tab's tweens rewinds them, so they play from
		/// the start the next time the tabs appear.
		/// </summary>
		private void ResetModeSelectButton ()
		{
			if (null != ModeSelectButtons) {
				for (int i = 0; i < ModeSelectButtons.transform.childCount; i++) {
					var go = ModeSelectButtons.transform.GetChild (i).gameObject;
					var groupTP = go.GetComponent<TweenPosition> ();
					var groupTA = go.GetComponent<TweenAlpha> ();

					if (groupTP) {
						groupTP.enabled = false;
						groupTP.Reset ();
						groupTP.enabled = true;
					}
		
					if (groupTA) {
						groupTA.enabled = false;
						groupTA.Reset ();
						groupTA.enabled = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Called by name from the Sort tab's UIButtonMessage; it also records Sort as the tab to
		/// reopen.
		/// </summary>
		private void ShowSortButtons()
		{
			SelectSort();
			
			ChangeColorModeSelectButtons(true);
			
			if (null != ViewValueTypes && ViewValueTypes.activeSelf)
			{
				ViewValueTypes.SetActive(false);
			}
			
			// The entrance animation replays only when the list was hidden; each sortImageDown
			// disables tapping until the last completion turns it back on.
			if (false == SortImages.activeSelf) {
				SortImages.SetActive (true); 

				for (int i = 0; i < sortSprites.Count; i++) {
					sortImageDown (i);
				}
			}
		}
		
		/// <summary>
		/// Called by name from the View tab; the view buttons' tweens are rewound before activation
		/// so they animate in again.
		/// </summary>
		private void ShowViewButtons()
		{
			SelectView();
			
			ChangeColorModeSelectButtons(false);
			
			SortImages.SetActive(false);

			if (null != ViewValueTypes && false == ViewValueTypes.activeSelf) {

				var valuetypes = ViewValueTypes.transform.FindChild("Btns");
				
				for (int i = 0; i < valuetypes.childCount; i++) {
					var go = valuetypes.GetChild (i);
					var groupTP = go.GetComponent<TweenPosition> ();
					var groupTA = go.GetComponent<TweenAlpha> ();

					if (groupTP) {
						groupTP.enabled = false;
						groupTP.Reset ();
						groupTP.enabled = true;
					}
		
					if (groupTA) {
						groupTA.enabled = false;
						groupTA.Reset ();
						groupTA.enabled = true;
					}
				}
				
				ViewValueTypes.SetActive(true);
			}
		}

		/// <summary>
		/// Plays one sort button's entrance animation; when it finishes, iTween calls
		/// endButtonDownMove on this object with the button index.
		/// </summary>
		private void sortImageDown (int i)
		{

			// ボタンをタップできないようにする
			SortButtonHitEnabled (false);

			// 各ボタンの参照
			var selectButton = sortSprites [i].transform;
			var target = selectButton.transform.gameObject;
			var button = target.gameObject;
			var buttonText = button.transform.FindChild ("text").gameObject;

			buttonText.GetComponent<UILabel> ().color = new Color (1, 1, 1, 0);

			float text_start_alpha = 1f;
			
			// iTween options: local-space movement with a quint ease-out over 0.22 seconds.
			Hashtable hashtable = new Hashtable ();
			
			hashtable.Add ("islocal", true);
			hashtable.Add ("easetype", iTween.EaseType.easeOutQuint);
			
			hashtable.Add ("time", 0.22f);
			
			hashtable.Add ("oncomplete", "endButtonDownMove");
			hashtable.Add ("oncompletetarget", gameObject);
			hashtable.Add ("oncompleteparams", i);
			
			
			// Only the Asc and Desc buttons show the current direction: the active one is full
			// white with its colour tween running, and the other is dimmed to 0.8.
			var sortButton = sortSprites[i].GetComponent<SortButton>();
			if (sortButton.SortType == "Asc")
			{
				if(IsAsc)
				{
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
				} else {
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f, 1f);
				}
				sortSprites[i].gameObject.GetComponent<TweenColor>().enabled = IsAsc;
			} else if (sortButton.SortType == "Desc")
			{
				if(false == IsAsc)
				{
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
				} else {
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f, 1f);
				}
				sortSprites[i].gameObject.GetComponent<TweenColor>().enabled = !IsAsc;
			}
			
			// The button is first snapped to its layout position, so offsets added earlier by
			// sortCallbackHandler do not build up across opens.
			if (dualType)
			{
				var newPosition = target.transform.localPosition;
				newPosition.y = sortButton.PositionY;
				newPosition.x = sortButton.PositionX;
				target.transform.localPosition = newPosition;
				var newY = -24f;
				var newX = sortButton.BaseX;
				// movefromになる
				hashtable.Add ("y", newY);
				hashtable.Add ("x", newX);
			} else {
				var newPosition = target.transform.localPosition;
				newPosition.y = sortButton.PositionY;
				newPosition.x = sortButton.PositionX;
				target.transform.localPosition = newPosition;
				var newY = -24f;
				hashtable.Add ("y", newY);
			}

			// MoveFrom treats the given y (and x in the dual layout) as the start point and moves
			// the button back to the position set above.
			iTween.MoveFrom (target, hashtable);
			
			// Fades the whole button in from 0 to 1 alpha over the same 0.22 seconds as the
			// movement.
			TweenAlpha alpha = TweenAlpha.Begin (target.gameObject, 0.22f, 1f);
			alpha.from = 0f;

			// TextLabel点灯
			var tc = buttonText.GetComponent<TweenColor>();
			// An existing text tween is reused and rewound; otherwise a new one fades the label
			// from clear to opaque, starting 0.1 seconds later.
			if (tc != null)
			{
				tc.enabled = false;
				tc.Reset();
				tc.duration = 0.12f;
				tc.to = new Color(1f, 1f, 1f, text_start_alpha);
				tc.delay = 0.1f;
				tc.enabled = true;
			} else {
				tc = TweenColor.Begin (buttonText, 0.12f, new Color (1f, 1f, 1f, text_start_alpha));
				tc.from = new Color (1f, 1f, 1f, 0f);
				tc.delay = 0.1f;
			}
		}

		/// <summary>
		/// Close counterpart with no movement: it sets the direction colours and reports completion
		/// at once, so the last call hides the list within the same loop.
		/// </summary>
		protected void sortImageUp (int i)
		{
			
			// ボタンをタップできないようにする
			SortButtonHitEnabled (false);
			
			// 各ボタンの参照
			var selectButton = sortSprites [i].transform;
			var target = selectButton.transform.gameObject;
			var button = target.transform.gameObject;
			var buttonText = button.transform.FindChild ("text").gameObject;

			// TextLabel消灯
			buttonText.GetComponent<UILabel> ().color = new Color (1, 1, 1, 1);
			
			var sortButton = sortSprites[i].GetComponent<SortButton>();
			if (sortButton.SortType == "Asc")
			{
				if(IsAsc)
				{
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
				} else {
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f, 1f);
				}
				sortSprites[i].gameObject.GetComponent<TweenColor>().enabled = IsAsc;
			} else if (sortButton.SortType == "Desc")
			{
				if(false == IsAsc)
				{
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(1f, 1f, 1f, 1f);
				} else {
					target.transform.FindChild("img").gameObject.GetComponent<UISprite>().color = new Color(0.8f, 0.8f, 0.8f, 1f);
				}
				sortSprites[i].gameObject.GetComponent<TweenColor>().enabled = !IsAsc;
			}
			
			endButtonUpMove (i);
		}

		/// <summary>
		/// Example: with 11 buttons, the 11th completion clears tweenFlag, resets the counter and
		/// enables tapping again.
		/// </summary>
		public void endButtonDownMove(int i)
		{

			tweenEndNum++;

			if (tweenEndNum == sortSprites.Count) {
				tweenFlag = false;
				tweenEndNum = 0;
				SortButtonHitEnabled(true);
			}
		}


		/// <summary>
		/// On the last completion it hides the list, shifts every button by sortCallbackHandler,
		/// and clears the animation state, which unlocks input.
		/// </summary>
		public void endButtonUpMove (int i)
		{
			tweenEndNum ++;

			if (tweenEndNum == sortSprites.Count) {
				sortIndex = 0;
				SortImages.SetActive (false); 
				sortCallbackHandler ();
				tweenFlag = false;
				tweenEndNum = 0;
			}
		}

		/// <summary>
		/// Invoked directly and by name from the dual-layout SortButtonZone; it opens the picker if
		/// closed and closes it otherwise.
		/// </summary>
		public void ToggleViewSortButtonList ()
		{
			SoundManager.Instance.PlaySE ("SE010");
			
			//ModeSelectButtonsがあればそっちを優先して表示させる
			if (null != ModeSelectButtons) {
				tweenFlag = true;
				
				var valueTypesIsActive = false;
				if (null != ViewValueTypes)
				{
					valueTypesIsActive = ViewValueTypes.activeSelf;
				}
				
				// ViewValueTypeの場合にはもう一つ分岐が必要だが
				// それでは見づらくなるのでViewValueTypesの状態も含めて一つにしちゃう
				valueTypesIsActive |= SortImages.activeSelf;
				
				// 開いてもいないし閉じてたMode選択ボタンが閉じている場合に開くようにする
				if (valueTypesIsActive == false && ModeSelectButtons.activeSelf == false) {
					// Snapshot of the settings at open, compared on close to decide whether to
					// refresh.
					oldIsAsc = IsAsc;
					oldViewKey = ViewKey;
					
					Background.SetActive(true);
					ModeSelectButtons.SetActive(true);
					
					// Reopens whichever tab was last chosen; after SelectNeitherSortAndView, only
					// the tabs appear.
					if (true == SortSelect) {
						ShowSortButtons ();
					}else if(true == ViewSelect)
					{
						ShowViewButtons();
					}
				
				} else {
					// Close path: it runs whether the tabs or only a panel were open.
					ResetModeSelectButton ();

					ModeSelectButtons.SetActive (false);

					Background.SetActive(false);
					
					if (oldIsAsc != IsAsc || oldViewKey != ViewKey)
					{
						UpdateViewForSort();
					}
					
					if (null != ViewValueTypes && ViewValueTypes.activeSelf)
					{
						ViewValueTypes.SetActive(false);
					}
					
					// Mirrors endButtonUpMove's final step so the buttons end up in the same place
					// without an up animation.
					if (SortImages.activeSelf) {
						sortIndex = 0;
						SortImages.SetActive (false); 
						sortCallbackHandler ();
						tweenFlag = false;
						tweenEndNum = 0;
					}
					
					Background.SetActive(false);
					
				}
			}
			
			else {
				// 振り分けるまでの処理を実施しない件
				if (checkStopShowAnime ()) {

					tweenFlag = true;
	
					// Trueを表示、 Falseを非表示
					bool btnState = !SortImages.activeSelf;
	
					if (btnState) {
						
						// The tab-less path takes the same snapshot and, when closing, refreshes
						// only if the direction or view key differs.
						oldIsAsc = IsAsc;
						oldViewKey = ViewKey;
						
						if (null != ViewValueTypes)
						{
							ViewValueTypes.SetActive(btnState);
						}
						
						SortImages.SetActive (btnState); 
	
						for (int i = 0; i < sortSprites.Count; i++) {
							sortImageDown (i);
						}
	
					} else {
						
						if (oldIsAsc != IsAsc || oldViewKey != ViewKey) {
							UpdateViewForSort ();
						}
						
						if (null != ViewValueTypes)
						{
							ViewValueTypes.SetActive(btnState);
						}
	
						for (int i = 0; i < sortSprites.Count; i++) {
							sortImageUp (i);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// True only when no open or close is running and no tween completions are pending.
		/// </summary>
		protected bool checkStopShowAnime ()
		{
			bool b = ( (false == tweenFlag) && (0 == tweenEndNum));
			return b;
		}

		protected Dictionary<string, string> getSortButtonNameText()
		{
			return sortButtonNameTexts;
		}

		/// <summary>
		/// Builds the picker UI; each call appends new buttons to sortSprites and adds components,
		/// and it is skipped while an animation runs.
		/// </summary>
		protected void setupSortButtonObjects ()
		{
			if (false == checkStopShowAnime()) {
				return;
			}
			
			var parent = SortButtonZone.transform;
			
			System.Collections.Generic.Dictionary<string, string> sortDict = getSortButtonNameText();

			// One-based position passed to SortButton.Initialize for each button, following the
			// dictionary's enumeration order.
			int index = 1;
			foreach (KeyValuePair<string, string> PairOf in sortDict)
			{
				SortButton script = null;
				
				// Direction buttons use their own prefab when one is assigned and fall back to the
				// normal sort prefab otherwise.
				if (PairOf.Key == "Asc" || PairOf.Key == "Desc") {
					if (null != SortAscImagePrefab) {
						script = GetInstantiate(SortAscImagePrefab).GetComponent<SortButton>();
					} else {
						script = GetInstantiate(SortImagePrefab).GetComponent<SortButton>();
					}
				} else {
					script = GetInstantiate (SortImagePrefab).GetComponent<SortButton>();
				}
				
				// set sort type string & specify parent obj. 
				script.Initialize(PairOf.Key, index, parent, dualType);
				
				// start anime.
				script.Appear();
				
				// register callback method.
				script.clickHandler+=new ClickSortButtonHandler(this.changeSortSelectImage);
				
				sortSprites.Add(script);
				
				index++;
			}
			
			if (dualType)
			{
				BoxCollider collider = SortButtonZone.GetComponent<BoxCollider>();
				// The zone's collider and click message are added only when no collider exists
				// yet, so repeated setup does not stack them.
				if (null == collider)
				{
					collider = SortButtonZone.AddComponent<BoxCollider>();
					collider.center = new Vector3(64.0f, -122.5f, 10.0f);
					collider.size = new Vector3(320.0f, 220.0f, 1.0f);
					UIButtonMessage message = SortButtonZone.AddComponent<UIButtonMessage>();
					message.target = gameObject;
					message.functionName = "ToggleViewSortButtonList";
					message.trigger = UIButtonMessage.Trigger.OnClick;
					message.includeChildren = false;
				}
			}
			
			if (null != ViewValueTypes)
			{
				var valueTypes = ViewValueTypes.transform.FindChild("Btns");
				
				var parentPos = ViewValueTypes.transform.localPosition;
				if (false == dualType) {
					parentPos.y = -105f;
					ViewValueTypes.transform.localPosition = parentPos;
	
					parentPos = valueTypes.localPosition;
					parentPos.y = -22f;
					valueTypes.localPosition = parentPos;
				} else {
					parentPos.x = 142f;
					parentPos.y = 46f + 2f; // 見た目上の補正
					ViewValueTypes.transform.localPosition = parentPos;
					
					valueTypes.localScale = new Vector3(1f, 1f, 1f);
				}
				
				// Lays out a three-column grid: for i = 4, px = (4 % 3) * 74 = 74 and py = (4 / 3)
				// * -36 = -36, so the second row sits 36 units lower.
				for (int i = 0; i < 6; i++)
				{
					var go = GetInstantiate(ViewValueTypePrefab);
	
					float px = 0f;
					float py = 0f;
	
					if (i > 0) {
						px = (i % 3) * 74f;
						py = (i / 3) * -36f;
					}
					
					go.transform.parent = valueTypes;
					go.transform.localPosition = new Vector3(px, py, 0.0f);
					go.transform.localScale = new Vector3(1f, 1f, 1f);
					// The object's name doubles as the view key that ChangeViewValueType stores
					// when the button is clicked.
					go.name = OrderedViewKeys[i];
					UpdateText(go.transform.FindChild("text").gameObject, viewButtonNameTexts[go.name]);
					
					// 選択状態にするためにスプライトを変更
					UISprite script = go.transform.FindChild("img").GetComponent<UISprite>();
					
					var imgName = "UcardShowAbility";
					if (ViewKey == go.name) {
						imgName = "UcardShowActive";
					}
					
					script.spriteName = imgName;
					
					// アクションを設定
					var actButton = go.AddComponent<UIButtonMessage>();
					actButton.target = gameObject;
					actButton.functionName = "ChangeViewValueType";
					actButton.trigger = UIButtonMessage.Trigger.OnClick;
					actButton.includeChildren = false;
					
					// 開閉アニメーションをさせる
					var tweenPosition = go.GetComponent<TweenPosition>();
					if (tweenPosition) {
						tweenPosition.enabled = false;
						// Each button drops in from 10 units above its grid slot.
						tweenPosition.from = new Vector3(px, py + 10, 0f);
						tweenPosition.to = new Vector3(px, py, 0f);
						tweenPosition.Reset ();
						tweenPosition.enabled = true;
					}
				}
			}

			if (null != ModeSelectButtons) {
				var modePos = ModeSelectButtons.transform.localPosition;
				if (true == dualType) {
					//両面の場合は位置を調整（サイズ修正などしても見た目に影響ないので）
					modePos.x = 122;
					modePos.y = 85;
	
					ModeSelectButtons.transform.localPosition = modePos;
				}

				for (int i = 0; i < ModeSelectButtons.transform.childCount; i++) {
					var go = ModeSelectButtons.transform.GetChild (i).gameObject;
					// Every child except Background becomes clickable; children other than Sort
					// and View get a message with no function name.
					if (0 != String.Compare (go.name, "Background")) {
						//アクションを設定
						var actButton = go.AddComponent<UIButtonMessage> ();
						actButton.target = gameObject;
						
						switch(go.name) {
						case "Sort":
							actButton.functionName = "ShowSortButtons";
							if ( true == dualType )  {
								// 中央に寄せる
								var pos = go.GetComponent<TweenPosition> ();
								pos.from = new Vector3(-10f, -42f, 0f);
								pos.to = new Vector3(-10f, -52f, 0f);
							}
							break;
						case "View":
							actButton.functionName = "ShowViewButtons";
							if ( true == dualType )  {
								// 中央に寄せる
								var pos = go.GetComponent<TweenPosition> ();
								pos.from = new Vector3(-10f, -86f, 0f);
								pos.to = new Vector3(-10f, -96f, 0f);
							}
							break;
						}
						actButton.trigger = UIButtonMessage.Trigger.OnClick;
						actButton.includeChildren = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the picked sort type's label, prefixed with an NGUI colour tag, in
		/// SelectedSortImage's txt_type label.
		/// </summary>
		protected void updateSortSelectImage(string sortType)
		{
			var key = getSortButtonNameText()[sortType];

			// 色文字で塗る
			string str_col = "[f0e68c]";

			var go = SelectedSortImage.transform.FindChild ("txt_type").gameObject;
			go.GetComponent<UILabel> ().text = str_col + key;
		}
		
		/// <summary>
		/// Example: picking "Power" stores it as both SortKey and ViewKey, while "Asc" or "Desc"
		/// only changes IsAsc.
		/// </summary>
		protected void changeSortSelectImage(object sender, string sortType) {
			// 対象のAnimationが止まっている場合に処理
			if(false == checkStopShowAnime()) return;
			
			// その他以外
			if (sortType != "Asc" && sortType != "Desc") {
				updateSortSelectImage(sortType);
				SortKey = sortType;
				ViewKey = sortType;
			} else if (sortType == "Asc") {
				IsAsc = true;
			} else {
				IsAsc = false;
			}
			
			// The snapshot is refreshed before closing, so the close does not call
			// UpdateViewForSort again; the explicit call below refreshes exactly once.
			oldIsAsc = IsAsc;
			oldViewKey = ViewKey;
			
			ToggleViewSortButtonList();
			UpdateViewForSort();
		}
		
		/// <summary>
		/// Moves each button down relative to its current spot: index 0 by -34, index 2 by -102.
		/// </summary>
		protected void sortCallbackHandler() {
			for(int i = sortIndex; i < sortSprites.Count; i++) {
				var target = sortSprites[i].transform.gameObject;
				
				var sortedPosition = target.transform.localPosition.y +  (-34.0f * ( i + 1));
				target.transform.localPosition = new Vector3(target.transform.localPosition.x, sortedPosition , 0f);
	        }
		}
		
		/// <summary>
		/// Override point; the base only logs.
		/// </summary>
		public virtual void UpdateViewForSort()
		{
			Logger.Log("imprement sort update function");
		}
		
		/// <summary>
		/// Reached by name from a view button; the new ViewKey takes effect through
		/// UpdateViewForSort when the picker closes.
		/// </summary>
		private void ChangeViewValueType (GameObject go)
		{
			SoundManager.Instance.PlaySE ("SE010");
			
			var valueTypes = ViewValueTypes.transform.FindChild("Btns");
			
			// Assumes Btns holds at least the six view buttons; only the clicked one gets the
			// active sprite.
			for (int i = 0; i < 6; i++) {
				// 選択状態にするためにスプライトを変更
				
				UISprite script = valueTypes.GetChild(i).FindChild("img").GetComponent<UISprite>();
				
				var imgName = "UcardShowAbility";
				if (valueTypes.GetChild(i).gameObject == go) {
					imgName = "UcardShowActive";
				}
					
				script.spriteName = imgName;
			}
			
			ViewKey = go.name;
		}
	}
}
