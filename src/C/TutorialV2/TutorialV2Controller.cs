/*
 * Drives a fixed 28-step onboarding sequence that moves between story scenes and scripted versions
 * of the quest, battle, nickname and gacha screens. The current step index is kept in PlayerPrefs
 * and checked against the user's saved progress, so a restart resumes at a step that matches what
 * the player has already done. Each frame, OnUpdate waits until the scene named by the current
 * step is loaded and then runs that step's setup once. Story steps attach a story script component
 * found by name at runtime. StepUp advances the index and resets the UI, and
 * ProcessBeforeChangeScene writes into the shared storage the selections the next screen expects.
 */
using C.Story;
using C.NewQuestBattle.Model;
using FiveRocksUnity;
using Models;
using Utility;
using Utility.Interfaces;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models.Util;
namespace C.TutorialV2 {
	/// <summary>
	/// Scene behaviour that owns the tutorial overlay UI and the current step; other code reaches
	/// it through the static Instance property.
	/// </summary>
	public class TutorialV2Controller : drataLorSceneBehaviour {
		/// <summary>
		/// Cached by the Instance getter on first use.
		/// </summary>
		protected static TutorialV2Controller instance;
		#region TutorialControlVar
		/// <summary>
		/// These flags are inverted: true hides the tap shield, message window or skip button in
		/// initControls, and false shows it.
		/// </summary>
		public bool NoNoTapShield;
		public bool NoMessageWin;
		public bool NoSkipBtn;
		public bool ShowOverlayStory;
		#endregion
		#region TutorialObject
		public GameObject UIRoot;
		public GameObject UIParts;
		public GameObject MessageWindow;
		public GameObject MessageWindowMoveParts;
		public GameObject SkipBtn;
		public GameObject StoryPopupArea;
		public GameObject NoTapShield;
		public GameObject MiniRineMessageWindow;
		public GameObject EmoticonPrefab;
		public GameObject SpriteAnimationPrefab;
		public GameObject Overlay;
		public GameObject FlashObj;
		public GameObject InfoText;
		public GameObject DummyFooter;
		public GameObject Arrow;
		public GameObject Finger;
		public GameObject RainbowStone;
		#endregion
		/// <summary>
		/// Story component attached to this game object for the current overlay step; it is
		/// destroyed and replaced each time startTutorial runs.
		/// </summary>
		private TutorialV2StoryBase storyScript;
		private GameObject _SceneController;

		/// <summary>
		/// Searches the scene for the controller on first access; if none exists it logs an error
		/// and returns null, and it searches again on the next access.
		/// </summary>
		public static TutorialV2Controller Instance {
			get {
				if (instance == null) {
					instance = (TutorialV2Controller)FindObjectOfType (typeof(TutorialV2Controller));
					if (instance == null) {
						Logger.LogError ("TutorialV2Controller Instance Error");
					}
				}
				return instance;
			}
		}

		public User user { 
			get { 
				return Singleton<G>.Instance.User;
			} 
		}


		#region Step
		/// <summary>
		/// Set the first time goNextScene runs and never cleared in this class, so that coroutine
		/// does its work at most once per controller.
		/// </summary>
		private bool startChangeScene = false;

		private TutorialBattleController _QuestBattleMain;
		private QuestBattle _battle;

		/// <summary>
		/// Looks up the object tagged SceneController on demand and caches it; assigning any value
		/// only clears the cache so the next read searches again.
		/// </summary>
		public GameObject SceneController {
			get {
				if (_SceneController == null) {
					_SceneController = GameObject.FindWithTag ("SceneController");
				}
				return _SceneController;
			}
			set {
				_SceneController = null;
			}
		}

		/// <summary>
		/// The SKIP_TUTORIAL constant forces this to true, which makes CurrentStep and NextStep
		/// return null and makes OnUpdate deactivate this object.
		/// </summary>
		public bool EndTutorial {
			get { 
				if (Constants.SKIP_TUTORIAL) {
					return true;
				}
				return user.St.EndTutorial;
			} 
		}

		/// <summary>
		/// Each step's Index equals its position in this list, so CurrentStepIndex can index the
		/// list directly and NextStep.Index is always CurrentStepIndex + 1.
		/// </summary>
		private List<Step> _steps = new List<Step> {
		new Step(0, "Story"               , "tutorialv2_1"),
		new Step(1, "TutorialStart"       , "TutorialStart01"),
		new Step(2, "Story"               , "tutorialv2_2"),
		new Step(3, "TutorialBattle"      , "QuestBattle01"),
		new Step(4, "Story"               , "tutorialv2_3"),
		new Step(5, "TutorialSetNickname" , "TutorialSetNickname"),
		new Step(6, "TutorialQuestIndex"  , "QuestIndex01"),
		new Step(7, "TutorialQuestHelper" , "QuestHelper01"),
		new Step(8, "TutorialQuestConfirm", "QuestConfirm01"),
		new Step(9, "Story"               , "tutorialv2_5"),
		new Step(10,"TutorialBattle"      , "QuestBattle02"),
		new Step(11,"TutorialQuestResult" , "QuestResult01"),
		new Step(12,"Story"               , "tutorialv2_6"),
		new Step(13,"TutorialQuestIndex"  , "QuestIndex02"),
		new Step(14,"TutorialQuestShow"   , "QuestShow01"),
		new Step(15,"TutorialQuestHelper" , "QuestHelper02"),
		new Step(16,"TutorialQuestConfirm", "QuestConfirm02"),
		new Step(17,"Story"               , "tutorialv2_6_2"),
		new Step(18,"TutorialBattle"      , "QuestBattle05"),
		new Step(19,"TutorialQuestResult" , "QuestResult02"),
		new Step(20,"Story"               , "tutorialv2_9"),
		new Step(21,"TutorialQuestIndex"  , "QuestIndex03"),
		new Step(22,"TutorialQuestShow"   , "QuestShow02"),
		new Step(23,"TutorialGachaIndex"  , "GachaIndex01"),
		new Step(24,"TutorialGachaDo"     , "GachaDo01"),
		new Step(25,"TutorialGachaNewcomer","Newcomer01"),
		new Step(26,"Story"               , "tutorialv2_10"),
		new Step(27,"TutorialQuestIndex"  , "QuestIndex04")
		};

		/// <summary>
		/// -1 means not loaded yet; the first read of CurrentStepIndex fills it from the debug
		/// override or from PlayerPrefs.
		/// </summary>
		private int _tutorialStepIndex = -1;

		/// <summary>
		/// When set to anything other than -1, the first read of CurrentStepIndex uses this value
		/// in place of the saved one and writes it to PlayerPrefs.
		/// </summary>
		public int DebugTutorialStepIndex = -1;

		#region ControlFlowMethod
		/// <summary>
		/// Reads the saved index, treating a missing key as 0, then checks it against the steps
		/// allowed by the user's progress. The allowed list is built highest first, so its last
		/// element is the earliest step of that band. For example, a user inside nickname setup
		/// gets [8, 7, 6]; a saved 3 is not in that list, so the index becomes 6 and is saved
		/// again.
		/// </summary>
		public int GetCurrentTutorialStepIndex() {
			int currentIndex;
			if (PlayerPrefs.HasKey("CurrentTutorial2Index")) {
				currentIndex = PlayerPrefs.GetInt("CurrentTutorial2Index");
			}
			else {
				currentIndex = 0;
			}
			List<int> availStepIndexes = GetAvailStepIndexesByUserData(Singleton<G>.Instance.User.St);
			if(!availStepIndexes.Contains(currentIndex)) {
				currentIndex = availStepIndexes[availStepIndexes.Count - 1];
				SetCurrentTutorialStepIndex(currentIndex);
			}
			return currentIndex;
		}		

		public void SetCurrentTutorialStepIndex(int stepIndex) {
			PlayerPrefs.SetInt("CurrentTutorial2Index", stepIndex);
		}

		public void ClearTutorialStepIndex() {
			PlayerPrefs.DeleteKey("CurrentTutorial2Index");
		}

		/// <summary>
		/// The getter loads the index lazily and once; the setter updates both the cached field and
		/// PlayerPrefs so a restart resumes at the same step.
		/// </summary>
		public int CurrentStepIndex {
			get { 
				if (_tutorialStepIndex == -1) {
					if (DebugTutorialStepIndex != -1) {
						_tutorialStepIndex = DebugTutorialStepIndex;
						SetCurrentTutorialStepIndex(_tutorialStepIndex);
					}
					else {
						_tutorialStepIndex = GetCurrentTutorialStepIndex();
					}
				}
				return _tutorialStepIndex;
			} 
			set { 
				_tutorialStepIndex = value;
				SetCurrentTutorialStepIndex(value);
			} 
		}

		public int NextStepIndex {
			get { 
				return  this.CurrentStepIndex + 1;
			} 
		}

		/// <summary>
		/// CurrentStepIndex is not range checked here; it depends on the stored value being a valid
		/// list position.
		/// </summary>
		public Step CurrentStep {
			get { 
				if (EndTutorial) {
					return null;
				}
				return _steps [CurrentStepIndex];
			} 
		}

		/// <summary>
		/// Returns null both after the tutorial has ended and when the current step is the last one
		/// (27).
		/// </summary>
		public Step NextStep {
			get { 
				if (EndTutorial) {
					return null;
				}
				var i = NextStepIndex;
				if (i >= _steps.Count) {
					return null;
				}
				return _steps [i];
			} 
		}

		/// <summary>
		/// CurrentStep is read before the index changes, so the analytics event and the log
		/// describe the step being left, with a label such as "3_TutorialBattle".
		/// </summary>
		public void StepUp() {
			string sceneName = CurrentStep.SceneName;
			FiveRocks.TrackEvent ("チュートリアル", "シーン移動", CurrentStep.Index.ToString() + "_" + sceneName, null, 0);
			Logger.Log("tutorial number:" + CurrentStep.Index.ToString() + "");

			// The arrow and info text belong to the story script of the step being left, so they
			// are removed before the index moves on.
			if (storyScript != null && storyScript.arrow != null) {
				Destroy (storyScript.arrow);	
			}
			if (storyScript != null && storyScript.InfoText != null) {
				storyScript.InfoText.SetActive(false);
			}
			// When there is no next step the index is left unchanged, and none of the reset below
			// runs.
			if (NextStep != null) {
				this.CurrentStepIndex = NextStep.Index;
				// Drops the shared battle instance and hides all overlay controls so the next step
				// starts from a blank state.
				QuestBattle.ClearInstance ();
				CleanOptionUCards ();
				NoNoTapShield = true;
				NoMessageWin = true;
				NoSkipBtn = true;
				ShowOverlayStory = false;
				initControls ();
				if (MessageWindow && MessageWindow.GetComponent<MessageWindowObject> ()) {
					MessageWindow.GetComponent<MessageWindowObject> ().ForseStopAutoPlay ();	
				}
				// Clearing the marker lets OnUpdate run setup again once the next step's scene
				// becomes current.
				initEndSceneName = string.Empty;
			}
		}
		#endregion
		#endregion

		// Use this for initialization
		new public void Awake() {
			// Registers the skip button's OnClick through SetButtonEvent, targeting this game
			// object and the name Skip.
			this.SetButtonEvent (this.SkipBtn, "OnClick", base.gameObject, "Skip", false);
		}

		/// <summary>
		/// Scene name of the step whose setup has already run; OnUpdate compares against it so
		/// setup happens once per step and not on every frame.
		/// </summary>
		string initEndSceneName = string.Empty;

		/// <summary>
		/// Returns early until game data is ready, no scene change is pending or running, the
		/// current scene is not BaseScene, and it matches the current step's scene. Only then does
		/// it apply that step's control flags and record the scene in initEndSceneName.
		/// </summary>
		public override void OnUpdate () {
			if (EndTutorial) {
				if (base.gameObject.activeSelf) {
					base.gameObject.SetActive (false);
				}
				return;
			} 

			if (Singleton<G>.Instance.ShouldInit) {
				return;
			}
			if (user == null) {
				return;
			}
			if (SceneChangeManager.Instance.OnBeforeSceneChange) {
				return;
			}
			if (SceneChangeManager.Instance.OnSceneChange) {
				return;
			}
			if (Singleton<G>.Instance.GetCurrentSceneName() == "BaseScene") {
				return;
			}
			// Waits here until the scene for the current step has finished loading.
			if (CurrentStep.SceneName != Singleton<G>.Instance.GetCurrentSceneName()) {
				return;
			}
			if (CurrentStep.SceneName == initEndSceneName) {
				return;
			}

			if (!validate()) {
				ClearTutorialStepIndex();
				StartCoroutine(ChangeScene("BaseScene", string.Empty));
				return;
			}
			// Plain story steps hide every overlay control. Overlay story steps start their
			// script, whose flags then decide what initControls shows.
			if (CurrentStep.IsStoryScene) {
				NoNoTapShield = true;
				NoMessageWin = true;
				NoSkipBtn = true;
				ShowOverlayStory = false;
			} else if (CurrentStep.IsOverlayStoryScene) {
				startTutorial ();
				ShowOverlayStory = true;
			} 

			initControls ();
			initEndSceneName = CurrentStep.SceneName;
		}






		private bool validate() {
			return true;
		}



		/// <summary>
		/// Does nothing when the step has no script name. Otherwise it replaces any earlier story
		/// script with a new component of the named type, passes it the shared UI objects, runs
		/// Init, copies its three visibility flags back into this controller and starts playback.
		/// </summary>
		public void startTutorial() {
			string scriptName = CurrentStep.StoryScriptName;
			if (string.IsNullOrEmpty (scriptName)) {
				return;
			}
			Logger.Log("StartTutorial scriptName: " + scriptName);
			if (storyScript != null) {
				Destroy (storyScript);
				storyScript = null;
			}

			// Tries the namespace-qualified name first and then the same name qualified with the
			// Assembly-CSharp assembly, because Type.GetType with a bare name only searches the
			// calling assembly and mscorlib.
			System.Type t = System.Type.GetType ("C.TutorialV2.StoryScript." + scriptName);
			if (t == null) {
				t = System.Type.GetType (string.Format("C.TutorialV2.StoryScript.{0},Assembly-CSharp", scriptName));
			}
			storyScript = (TutorialV2StoryBase)gameObject.AddComponent (t);
			storyScript.UIRoot = UIRoot;
			storyScript.UIParts = UIParts;
			storyScript.MessageWindow = MessageWindow;
			storyScript.MessageWindowMoveParts = MessageWindowMoveParts;
			storyScript.SkipBtn = SkipBtn;
			storyScript.StoryPopupArea = StoryPopupArea;
			storyScript.MiniRineMessageWindow = MiniRineMessageWindow;
			storyScript.EmoticonPrefab = EmoticonPrefab;
			storyScript.SpriteAnimationPrefab = SpriteAnimationPrefab;
			storyScript.Overlay = Overlay;
			storyScript.FlashObj = FlashObj;
			storyScript.InfoText = InfoText;

			// Gives the script a back reference so it can call into this controller, for example
			// StepUp or goNextScene.
			storyScript.StoryController = this;

			if (MessageWindow && MessageWindow.GetComponent<MessageWindowObject> ()) {
				MessageWindow.GetComponent<MessageWindowObject> ().StoryPopupArea = StoryPopupArea.transform.FindChild ("Popup").gameObject;
			}
			storyScript.Init ();
			// The flags are read after Init, so they reflect whatever state Init leaves on the
			// script.
			NoNoTapShield = storyScript.NoNoTapShield;
			NoMessageWin = storyScript.NoMessageWin;
			NoSkipBtn = storyScript.NoSkipBtn;
			storyScript.Play ();

		}

		/// <summary>
		/// Applies the three inverted flags to the tap shield, to the message window together with
		/// the overlay, and to the skip button.
		/// </summary>
		protected virtual void initControls() {
			if (EndTutorial) {
				return;
			}
			MessageWindow.transform.localPosition = new Vector3 (0, 0, 0);
			// Puts the tutorial layer at a local z of -1000 and recentres the message window.
			transform.localPosition = new Vector3 (0, 0, -1000);

			if (!NoNoTapShield) {
				NoTapShield.SetActive(true);
			}
			else {
				NoTapShield.SetActive(false);
			}
			if (!NoMessageWin) {
				MessageWindow.SetActive (true);
				Overlay.SetActive (true);
			}
			else {
				MessageWindow.SetActive(false);
				Overlay.SetActive(false);
			}

			if (!NoSkipBtn) {
				SkipBtn.SetActive(true);
			}
			else {
				SkipBtn.SetActive(false);
			}
		}

		/// <summary>
		/// Stops and resets the active story script, then starts scene-change coroutines. The
		/// startChangeScene guard turns repeat calls into no-ops.
		/// </summary>
		public IEnumerator goNextScene() {
			if (this.startChangeScene) {
				yield break;
			}
			startChangeScene = true;
			if (storyScript != null) {
				storyScript.Stop ();
				storyScript.ResetAnimation ();
			}

			if (CurrentStep != null) {
				string sceneName = CurrentStep.SceneName;
				StartCoroutine(ChangeScene(sceneName, "default"));
			}
			StartCoroutine(ChangeScene("Mypage", "default"));
			yield return null;
		}

		/// <summary>
		/// Returns the started coroutine so a caller can yield on it.
		/// </summary>
		public Coroutine goNextSceneCoroutine() {
			return StartCoroutine(goNextScene());
		}

		/// <summary>
		/// Resolved from the object tagged SceneController when first needed; it stays null while
		/// no such object exists.
		/// </summary>
		public TutorialBattleController QuestBattleMain {
			get {
				if (_QuestBattleMain == null && SceneController != null) {
					_QuestBattleMain = SceneController.GetComponent<TutorialBattleController>();
				}
				return _QuestBattleMain;
			}
			set { 
				_QuestBattleMain = value;
			} 
		}

		/// <summary>
		/// Caches QuestBattle.GetInstance() on first read; assigning a value replaces the cache.
		/// </summary>
		public QuestBattle battle {
			get {
				if (this._battle == null) {
					this._battle = QuestBattle.GetInstance();
				}
				return this._battle;
			}
			set {
				this._battle = value;
			}
		}

		#region AvailStepIndex
		/// <summary>
		/// Works out which steps match saved progress by checking milestones from the latest to the
		/// earliest and returning the first band that matches. Each band is listed from its highest
		/// step to its lowest. It returns an empty list once the tutorial has ended.
		/// </summary>
		public List<int> GetAvailStepIndexesByUserData(UserStructure user)
		{
			List<int> availIndexes = new List<int>();

			if (user.EndTutorial) {
				return availIndexes;
			}
			// Read before the newcomer-gacha check; steps 24 and 25 are allowed only while this
			// log entry is present in storage.
			GachaLogStructure gachaLog = Singleton<G>.Instance.Storage.Get("NewCommerGachaLog") as GachaLogStructure;
			UserGachaStructure newcomerGacha = user.GetUgacha("9999");
			// At least one pull on gacha "9999" allows steps 26 and 27, plus 24 and 25 when the
			// gacha log is stored, giving [27, 26, 25, 24].
			if (newcomerGacha != null && newcomerGacha.TotalCount >= 1) {
				availIndexes.Add(27);
				availIndexes.Add(26);

				if(gachaLog != null) {
					availIndexes.Add(25);
					availIndexes.Add(24);
				}         
				return availIndexes;
			}

			// Steps before a quest result screen are allowed only while a quest result log is held
			// in storage.
			QuestResultLogStructure questResultLog = Singleton<G>.Instance.Storage.Get("QuestResultStructure") as QuestResultLogStructure;
			UserQuestStructure QuestMain0 = user.GetUQuest("main0");
			if(QuestMain0 != null && QuestMain0.IsCleared) {
				availIndexes.Add(23);
				availIndexes.Add(22);
				if (questResultLog != null) {
					availIndexes.Add(21);
					availIndexes.Add(20);
					availIndexes.Add(19);
				}
				return availIndexes;
			}

			// A stage in progress on main0 without a clear lands on steps 17 to 18.
			if(user.CurrentStageStatus != null && user.CurrentStageStatus.QuestKey == "main0") {
				availIndexes.Add(18);
				availIndexes.Add(17);
				return availIndexes;
			}

			// Once normal1 is cleared, whether spot "3" is cleared decides between the main0
			// preparation band (14 to 16) and the return to the quest list (11 to 13).
			UserQuestStructure QuestNormal1 = user.GetUQuest("normal1");
			if(QuestNormal1 != null && QuestNormal1.IsCleared) {
				SpotStructure spot = SpotStructure.Get("3");
				if(spot.IsCleared(user)) {
					availIndexes.Add(16);
					availIndexes.Add(15);
					availIndexes.Add(14);
					return availIndexes;
				}
				else {
					availIndexes.Add(13);
					if(questResultLog != null) {
						availIndexes.Add(12);
						availIndexes.Add(11);
					}
					return availIndexes;
				}
			}

			// A stage in progress on normal1 lands on steps 9 to 10.
			if(user.CurrentStageStatus != null && user.CurrentStageStatus.QuestKey == "normal1") {
				availIndexes.Add(10);
				availIndexes.Add(9);
				return availIndexes;
			}

			//ニックネーム設定開始後
			if (user.TutorialStep == "TutorialSetNickname") {
				// Steps 6 to 8 follow nickname setup.
				availIndexes.Add(8);
				availIndexes.Add(7);
				availIndexes.Add(6);
				// Checking progress also stops the message window's auto play when the user is in
				// this band.
				if (MessageWindow && MessageWindow.GetComponent<MessageWindowObject> ()) {
					MessageWindow.GetComponent<MessageWindowObject> ().ForseStopAutoPlay ();	
				}
				return availIndexes;
			}

			// When no milestone matches, steps 0 to 5 are allowed, the opening of the tutorial.
			availIndexes.Add(5);
			availIndexes.Add(4);
			availIndexes.Add(3);
			availIndexes.Add(2);
			availIndexes.Add(1);
			availIndexes.Add(0);
			return availIndexes;
		}
		#endregion

		/// <summary>
		/// Writes into the shared storage the next scene's name and the selections that the
		/// upcoming quest screens read, chosen by the current step's name.
		/// </summary>
		public void ProcessBeforeChangeScene() {
			if (NextStep != null) {
				// Falls back to "Mypage" when there is no next step, for example after step 27.
				Singleton<G>.Instance.Storage.Set("StoryNextScene", NextStep.SceneName);
			} else {
				Singleton<G>.Instance.Storage.Set("StoryNextScene", "Mypage");				
			}
			// Only stores a story id when the step defines one, so a value left by an earlier step
			// stays in place otherwise.
			if (!string.IsNullOrEmpty(CurrentStep.StoryStId)) {
				Singleton<G>.Instance.Storage.Set("StoryCurrentSelectId", CurrentStep.StoryStId);
			}

			// Area "1" with quest normal1 is used for the first quest run; area "2" with quest
			// main0 is used for the second.
			if (CurrentStep.StepName == "QuestIndex01") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("1"));
			}

			if (CurrentStep.StepName == "QuestHelper01") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("1"));
				Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", QuestStructure.Get("normal1"));
			}

			if (CurrentStep.StepName == "QuestConfirm01") {
				CachedUserStructure helper = Instance.createTutorialHelper();
				Singleton<G>.Instance.Storage.Set("QuestSelectedHeler", helper);
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("1"));
				Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", QuestStructure.Get("normal1"));
			}

			if (CurrentStep.StepName == "QuestIndex02") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("1"));
			}

			if (CurrentStep.StepName == "QuestShow01") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));
			}

			if (CurrentStep.StepName == "QuestShow02") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));
			}

			if (CurrentStep.StepName == "QuestHelper02") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));
				Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", QuestStructure.Get("main0"));
			}

			if (CurrentStep.StepName == "QuestConfirm02") {
				CachedUserStructure helper = Instance.createTutorialHelper();
				Singleton<G>.Instance.Storage.Set("QuestSelectedHeler", helper);
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));
				Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", QuestStructure.Get("main0"));
			}

			if (CurrentStep.StepName == "QuestIndex03") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));

			}
			if (CurrentStep.StepName == "QuestIndex04") {
				Singleton<G>.Instance.Storage.Set("QuestSelectedArea", AreaStructure.Get("2"));

			}


		}
		#region Help Method

		public void CleanOptionUCards() {
		}

		/// <summary>
		/// only in tutorial
		/// </summary>
		public QuestBattle InitTutorialData(QuestBattle battle)
		{
			// Every tutorial battle gets the same built-in helper.
			battle.helper = createTutorialHelper();

			// The first battle uses a fixed party of six level-1 cards, two of them with skills.
			// Every other tutorial battle builds its party from the player's own units.
			if (CurrentStep.StepName == "QuestBattle01") {
				battle.quest = QuestStructure.Get ("tutorial_quest");
				battle.stageIndex = 0;
				List<ModelsUnitInterface> myUnits = new List<ModelsUnitInterface> ();
				myUnits.Add (createTutorialUCard ("0099", 1, "87"));
				myUnits.Add (createTutorialUCard ("0040", 1, string.Empty));
				myUnits.Add (createTutorialUCard ("0073", 1, string.Empty));
				myUnits.Add (createTutorialUCard ("0053", 1, string.Empty));
				myUnits.Add (createTutorialUCard ("5047", 1, string.Empty));
				myUnits.Add (createTutorialUCard ("0116", 1, "67"));
				battle.InitBattleStatus ();
				battle.InitOwnUnits ();
				battle.AddOwnUnits (myUnits);
				battle.SetInitialEnemy ();
			} 
			else {
				battle.InitBattleStatus ();
				battle.SetInitialOwn ();
				battle.SetInitialEnemy ();
			}
			return battle;
		}

		/// <summary>
		/// Builds an in-memory friend helper with fixed text and level 75. All of its dates are
		/// today's midnight from DateTime.Today, which makes it look recently active.
		/// </summary>
		public CachedUserStructure createTutorialHelper() {
			UtilTime nowTime = UtilTime.CreateFromDt (System.DateTime.Today);
			CachedUserStructure helper = new CachedUserStructure ();
			helper.Nickname = "アスモデウス";
			helper.Level = 75;
			helper.Comment = "この力は何っ!?";
			helper.CreatedDt = nowTime;
			helper.UseHelpDt = nowTime;  
			helper.LastLoginDt = nowTime;
			helper.WantGiftKeys = new List<string> ();
			// Same card and skill as the sixth member of the first battle's party, but at level
			// 75.
			helper.LeaderUcard = createTutorialUCard ("0116", 75, "67");
			helper.ReceiveGiftDt = nowTime;
			helper.Favorite = true;
			helper.IsFriend = true;
			return helper;
		}

		/// <summary>
		/// Builds an in-memory card with neutral stats: all factors 1.0, all bonuses 0, no
		/// experience and no limit breaks.
		/// </summary>
		public UserCardStructure createTutorialUCard(string cardId, int level, string skillId) {
			UtilTime nowTime = UtilTime.CreateFromDt (System.DateTime.Today);

			UserCardStructure ucard = new UserCardStructure ();
			ucard.CardId = cardId;
			ucard.AttrId = "balance";
			ucard.Keiken = 0;
			ucard.Level = level;
			ucard.LimitBreakCount = 0;
			ucard.CreatedDt = nowTime;
			ucard.Uskills = new List<UserCardSkillStructure>();

			ucard.HpFactor = 1.0;
			ucard.PowerFactor = 1.0;
			ucard.DefenceFactor = 1.0;
			ucard.HealFactor = 1.0;
			ucard.HpPlus = 0;
			ucard.PowerPlus = 0;
			ucard.DefencePlus = 0;
			ucard.HealPlus = 0;

			// An empty skillId gives a card with no skills; otherwise it gets exactly one skill
			// looked up by that id.
			if(skillId != string.Empty) {
				ucard.Uskills.Add (UserCardSkillStructure.Create ("1", CardSkillStructure.Get (skillId)));
			}
			return ucard;
		}


		#endregion
	}
}
