/*
 * Drives the tutorial variant of the quest battle scene as a single scene object: after
 * initialization it builds the battle data, then OnUpdate runs one scene-state action at a time as
 * a coroutine and moves to the state each finished action reports. The state actions call back
 * into the public methods here to build the view, spawn drops, effects, cut-ins and animations,
 * and to run the leader-skill minigame, whose end is routed back to the current state action. The
 * GameObject lists shared by these methods act as registries: units are indexed by their status
 * index, main buttons by deck position, and drop lists are cleared together. The battle and user
 * models are process-wide singletons, and processQuestClear clears the battle and resource-manager
 * instances once the quest ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;

using System.Collections.Generic;
using Model = Models;
using C.NewQuestBattle.Model;
using C.TutorialBattle.SceneStateAction;
using C.TutorialBattle.Util;
using C.TutorialBattle.ViewModel;
using C.TutorialBattle.LeaderSkillGame;

public class TutorialBattleController : C.drataLorSceneBehaviour
{
	/// <summary>
	/// Cached scene instance behind Instance; it is filled lazily on first access rather than in
	/// Awake.
	/// </summary>
	protected static TutorialBattleController instance;
	/// <summary>
	/// Finds the controller in the loaded scene the first time it is read and reuses it afterwards;
	/// if none exists it logs an error and returns null, so callers made before the scene loads get
	/// null.
	/// </summary>
	public static TutorialBattleController Instance {
		get { 
			if (instance == null) {
				instance = (TutorialBattleController)FindObjectOfType (typeof(TutorialBattleController));
				if (instance == null) {
					Logger.LogError ("TutorialBattleController Instance Error");
				}
			}
			return instance;
		}	
	}
	
	/// <summary>
	/// Filled in AfterInit from the user and battle singletons; SetupQuestBattleData later replaces
	/// battle with the object returned by the tutorial data setup.
	/// </summary>
	public Models.User user;
	public QuestBattle battle;
	
	/// <summary>
	/// Supplies every texture, prefab and audio clip loaded here; it must be assigned before
	/// InitView or any drop or effect method runs.
	/// </summary>
	public QuestBattleResourceManager resourceManager;
	/// <summary>
	/// The action that is running now. OnUpdate starts it and polls IsEnd on it, and
	/// endLeaderSkillGame casts it to the concrete action type for the current state.
	/// </summary>
	public  QuestBattleSceneStateActionBase sceneStateAction;
	public QuestBattleSceneState currentState;
	/// <summary>
	/// OnUpdate does nothing until StartSceneStateAction sets this; endInitSceneStateAction is true
	/// while an action for currentState is running and false when the next one still has to start.
	/// </summary>
	public bool startSceneStateAction;
	public bool endInitSceneStateAction;
	
	// GameObject
	public GameObject go_BattleArea;
	public GameObject go_HeaderArea;
	public GameObject go_ButtonArea;
	public GameObject go_NextBattleArea;
	public GameObject go_EnemySkillArea;
	public GameObject go_BattleOverlay;
	public GameObject go_BlockingCombo;
	public GameObject go_LeaderSkillGame;
	public GameObject go_LeaderSkillPopup;
	public List<GameObject> go_LeaderSkillInfos;
	
	public List<GameObject> go_MainButtons;
	public List<GameObject> go_OwnUnits;
	public List<GameObject> go_EnemyUnits;
	public List<GameObject> go_DroppedObjects;
	public List<GameObject> go_DroppedCards;
	public List<GameObject> go_DroppedBoxes;
	public List<GameObject> go_DroppedBoxEnemies;
	public List<GameObject> go_DroppedSecretBoxes;
	public List<GameObject> go_DroppedAllSecretBoxes;
	
	public GameObject go_TurnTitle;
	public GameObject go_SkillCutin;
	public List<UnitStatus> SkillCutinUnitStatuses;
	
	/// <summary>
	/// Counts every gold drop created since the last ClearDroppedObjects, including gold whose
	/// image was left hidden; it is compared with the stage's gold limit in CreateDropObject.
	/// </summary>
	public int DroppedGoldCount;

	/// <summary>
	/// Not read by this class; it is public scene state for other code.
	/// </summary>
	public bool endLoadingAfterInitView = true;
	
	/// <summary>
	/// Creates the unit, drop and cut-in registries empty on each scene load. The lists not created
	/// here (main buttons, leader-skill infos, both secret-box lists) keep what the serialized
	/// scene assigns. The overlay is turned on so the battle starts covered until ShowBattleStart
	/// fades it out.
	/// </summary>
	public void Awake ()
	{
		go_OwnUnits = new List<GameObject>();
		go_EnemyUnits = new List<GameObject>();
		go_DroppedObjects = new List<GameObject>();
		go_DroppedCards = new List<GameObject>();
		go_DroppedBoxes = new List<GameObject>();
		go_DroppedBoxEnemies = new List<GameObject>();
		SkillCutinUnitStatuses = new List<UnitStatus>();
		go_BattleOverlay.SetActive(true);
	}
	
	/// <summary>
	/// One-shot override for the next scene state. OnUpdate uses it instead of the state the
	/// finished action returns and then sets it back to None.
	/// </summary>
	private QuestBattleSceneState _TutorialNextChangeSceneState = QuestBattleSceneState.None;
	public QuestBattleSceneState TutorialNextChangeSceneState {
		get {
			return this._TutorialNextChangeSceneState;
		}
		set {
			this._TutorialNextChangeSceneState = value;
		}
	}

	
	// AfterInit
	public override void AfterInit ()
	{
		// AfterInit fetches the singletons first because SetupQuestBattleData reads user.St and
		// writes into battle; only then does it set the Loading state and let OnUpdate start the
		// state machine.
		user = Models.User.GetInstance();
		battle = QuestBattle.GetInstance();

		SetupQuestBattleData();

		currentState = QuestBattleSceneState.Loading;
		StartSceneStateAction();
	}
	
	/// <summary>
	/// Finds the stage log by first looking in shared storage and then in the user's current stage
	/// status. If neither exists, quest, deck, helper and stage index are not set from a log. The
	/// helper comes from three sources in turn: the log, the stored selected helper, then a lookup
	/// by the log's helper key. Without a deck from the log, the current deck is used. The tutorial
	/// controller finally gets the prepared battle and may return a different object, which
	/// replaces the battle field.
	/// </summary>
	public void SetupQuestBattleData ()
	{
		Models.QuestStageLogStructure log = Utility.Singleton<Utility.G>.Instance.Storage.Get ("QuestStageLog") as Models.QuestStageLogStructure;
		if (log == null) {
			log = user.St.CurrentStageStatus;
		}
		if (log != null) {
		
			battle.quest = Models.QuestStructure.Get(log.QuestKey);
			battle.udeck = user.St.GetDeck(log.SelectDeckKey);
			battle.helper  = log.HelperUser;
			if (battle.helper == null) {
				battle.helper = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedHeler") as Models.CachedUserStructure;
			}
			if (battle.helper == null) {
				battle.helper  = user.St.GetHelper(log.HelpUserKey);
			}
			battle.stageIndex = log.StageIndex;
		}
		
		battle.user = user.St;
		
		battle.uideck = user.St.GetItemDeck ();
		
		if (battle.udeck == null) {
			battle.udeck = user.St.GetCurrentDeck (false);
		}
		
		battle = C.TutorialV2.TutorialV2Controller.Instance.InitTutorialData(battle);
	}
	
	/// <summary>
	/// Sends the quest-start analytics event only when both quest and current stage are known, so a
	/// battle with no stage still starts but is not tracked.
	/// </summary>
	public void StartSceneStateAction ()
	{	
		startSceneStateAction = true;
		if (battle.quest != null && battle.currentStage!=null) {
			FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "スタートLOG","Quest:" + battle.quest.Key () + " - Stage:"+ battle.currentStage.Key (),null,0);
		}
	}
	
	public QuestBattleSceneStateActionBase GetCurrentSceneStateAction ()
	{
		return GetSceneStateAction (currentState);
	}
	
	/// <summary>
	/// Resolves the action object for any state, with this controller passed so the action can call
	/// back into it.
	/// </summary>
	public QuestBattleSceneStateActionBase GetSceneStateAction (QuestBattleSceneState state)
	{
		return QuestBattleSceneStateActionBase.GetCurrentSceneStateAction (state, this);
	}

	/// <summary>
	/// One step of the state machine each frame. When no action is running, the action for
	/// currentState is resolved and started as a coroutine. If resolving returns null, nothing runs
	/// and nothing is re-polled until the flags change. When the running action reports IsEnd,
	/// OnEnd runs and the next state is taken. UserAttack is always changed to TutorialDefault, and
	/// a pending TutorialNextChangeSceneState overrides both and is used only once. The new action
	/// starts on the following frame.
	/// </summary>
	public override void OnUpdate ()
	{
		if (!startSceneStateAction)
			return;
		
		if (!endInitSceneStateAction) 
		{
			endInitSceneStateAction = true;
			
			sceneStateAction = GetCurrentSceneStateAction ();
			if (sceneStateAction != null) {
				StartCoroutine (sceneStateAction.Start ());
			}
		}
		else if (sceneStateAction != null && sceneStateAction.IsEnd ()) 
		{
			sceneStateAction.OnEnd ();
			
			endInitSceneStateAction = false;
			
			currentState = sceneStateAction.GetNextState ();
			
			// Whatever the finished action returns, the tutorial never enters the normal
			// UserAttack state through this path. It only reaches UserAttack when
			// TutorialNextChangeSceneState asks for it.
			if (currentState == QuestBattleSceneState.UserAttack) {
				currentState = QuestBattleSceneState.TutorialDefault;
			}

			if(TutorialNextChangeSceneState != QuestBattleSceneState.None)
			{
				currentState = TutorialNextChangeSceneState;
				TutorialNextChangeSceneState = QuestBattleSceneState.None;
			}
		}
	}
	
	// Instantiate Prefub
	
	public GameObject GetUnitGo (UnitStatus unitStatus)
	{
		// Looks up the unit object by the status's index in the own or enemy list, so the list for
		// that side must already hold an entry at that index. After ClearOwnUnits or
		// ClearEnemyUnits the lookup fails until the list is filled again.
		if (unitStatus.IsPlayerUnit) {
			return go_OwnUnits[unitStatus.index];
		} else {
			return go_EnemyUnits[unitStatus.index];
		}
	}

	public UnitObject GetUnitObject (UnitStatus unitStatus)
	{
		var unit = GetUnitGo(unitStatus);
		return ((UnitObject)unit.GetComponent<UnitObject>());
	}

	/// <summary>
	/// Keeps the order of the given statuses, so the result at position i is the object for
	/// unitStatuses[i]; an empty input gives a new empty list.
	/// </summary>
	public List<UnitObject> GetUnitObjects (List<UnitStatus> unitStatuses)
	{
		List<UnitObject> units = new List<UnitObject>();
		if (unitStatuses.Count == 0) {
			return units;
		}
		
		for (int i = 0; i < unitStatuses.Count; i++) {
			units.Add(GetUnitObject(unitStatuses[i]));
		}

		return units;
	}
	
	/// <summary>
	/// Buttons are indexed by deck position, not by unit index, so deck position 2 always maps to
	/// go_MainButtons[2] whatever order the units are in.
	/// </summary>
	public GameObject GetMainButtonGo (UnitStatus unitStatus)
	{
		return go_MainButtons[unitStatus.deckPosition];
	}

	/// <summary>
	/// Enemy statuses have no main button, so null is returned instead of indexing the button list
	/// with an enemy's deck position.
	/// </summary>
	public MainButtonObject GetMainButtonObject (UnitStatus unitStatus)
	{
		if (!unitStatus.IsPlayerUnit) {
			return null;
		}
		GameObject target = GetMainButtonGo (unitStatus);
		return target.GetComponent<MainButtonObject> ();
	}
	// Clear
	public void ClearEnemyUnits ()
	{
		// Destroy only takes effect at the end of the frame, but the list is emptied at once, so
		// GetUnitGo must not be used for this side until the list is filled again.
		for(int i = 0; i < go_EnemyUnits.Count; i++) {
			Destroy(go_EnemyUnits[i]);
		}
		go_EnemyUnits.Clear();
	}
	
	public void ClearOwnUnits ()
	{
		for(int i = 0; i < go_OwnUnits.Count; i++) {
			Destroy(go_OwnUnits[i]);
		}
		go_OwnUnits.Clear();
	}
	
	public void ClearDropsParents ()
	{
		// Removes every scene object with the Drops tag. go_DroppedObjects and the other drop
		// lists are not touched here.
		GameObject[] drops = GameObject.FindGameObjectsWithTag("Drops");
		for(int i = 0; i < drops.Length; i++) {
			Destroy(drops[i]);
		}
	}
	
	// InitView
	public void InitView ()
	{
		// The order matters: the background and buttons use battle.currentStage and
		// OwnUnitStatuses, so setup must be finished. The overlay fade starts last, after the
		// hidden view is fully built.
		ShowBackground();
		ShowMainButtons();
		SetupHeaderArea();
		
		InitBlockingCombo ();
		
		InitNextBattle ();
		InitTargetEnemyGauge();
		InitHelpGaugeButton();
		InitMagiaBreakGauge();
		InitEnemySkillWindow();
		
		InitLeaderSkillPopup();
		InitUserQuestHistory();
		
		StartCoroutine(ShowBattleStart());
	}
	
	public void ShowBackground ()
	{
		// The background image is a child of the battle area found by path. Its texture comes from
		// the stage's asset-bundle key and it is placed far behind the rest of the battle (z
		// 1000).
		GameObject BackgroundBox = go_BattleArea.transform.FindChild ("BackgroundBox/Image").gameObject;
		SetUITexture (BackgroundBox, resourceManager.GetTexture (battle.currentStage.BgImageAbInfoKey));
		Transform tBg = BackgroundBox.transform;
		tBg.localScale = new Vector3 (320, 320, 1);
		tBg.localPosition = new Vector3 (0, 80, 1000);
		
		// A stage without a background-effect key only gets the static image.
		if (battle.currentStage.BackgroundEffectPrefabKey == null) return;
		GameObject BackgroundEffect = (GameObject)Instantiate (resourceManager.GetPrefab (battle.currentStage.BackgroundEffectPrefabKey));
		BackgroundEffect.transform.parent = go_BattleArea.transform;
		BackgroundEffect.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);
		BackgroundEffect.transform.localPosition = new Vector3 (0, 0, 500);
		// The effect is named BgEffect so that later lookups by that name (special actions,
		// BackGroundEffetcView) can find it; it is shown only if the background-effect option is
		// on.
		BackgroundEffect.transform.name = "BgEffect";
		Transform backEffect = go_BattleArea.transform.FindChild ("BgEffect");
		if (backEffect!=null)
			backEffect.gameObject.SetActive(Models.EnviromentOption.GetInstance().BackEffectActive);
	}
	
	/// <summary>
	/// First every button is hidden with its blank image on, then only the slots at each own unit's
	/// deck position are shown, initialized and disabled. For example, a deck with units at
	/// positions 0 and 3 leaves buttons 1, 2 and 4 hidden.
	/// </summary>
	public void ShowMainButtons ()
	{
		for (int i = 0; i < go_MainButtons.Count; i++) {
			var mainButtonGo = go_MainButtons [i];
			MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject> ();
			mainButtonObject.go_BlankImage.SetActive (true);;
			mainButtonGo.SetActive(false);
		}
		
		for (int i = 0; i < battle.OwnUnitStatuses.Count; i++) {
			var unitStatus = battle.OwnUnitStatuses [i];
			
			var mainButtonGo = go_MainButtons [unitStatus.deckPosition];
			mainButtonGo.SetActive(true);
			MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject> ();
			mainButtonObject.go_BlankImage.SetActive (false);
			
			// MainButtonInit
			mainButtonObject.Init (unitStatus);
			mainButtonObject.UpdateView ();
			mainButtonObject.DisableButton();
		}
	}

	/// <summary>
	/// Shows on the gauge whichever enemy the battle reports as its target at start;
	/// InvokeChangeTargetEnemy repeats this when the target changes.
	/// </summary>
	public void InitTargetEnemyGauge ()
	{
		GameObject go = go_ButtonArea.transform.FindChild ("EnemyGauge").gameObject;
		TargetEnemyGauge obj = go.GetComponent<TargetEnemyGauge> ();
		
		UnitStatus es = battle.GetTargetEnemy();
		obj.Init (es);
		
		return;
	}
	
	/// <summary>
	/// Connects the gauge button's click to ToggleHelpImage by method name on this object.
	/// </summary>
	public void InitHelpGaugeButton ()
	{
		GameObject magiButton = go_ButtonArea.transform.FindChild ("EnemyGauge/ButtonGauge").gameObject;
		SetButtonEvent (magiButton, "OnClick", this.gameObject, "ToggleHelpImage");
		return;
	}
	
	public void InitMagiaBreakGauge ()
	{
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		MagiaBreakGauge obj = go.GetComponent<MagiaBreakGauge> ();
		
		obj.Init ();

		return;
	}
	
	public void InitEnemySkillWindow ()
	{
		EnemySkillWindow obj = go_EnemySkillArea.GetComponent<EnemySkillWindow> ();
		obj.Init();
	}
	
	public void ShowEnemySkillWindow (Models.UserCardSkillStructure uskill)
	{
		EnemySkillWindow obj = go_EnemySkillArea.GetComponent<EnemySkillWindow> ();
		StartCoroutine(obj.Appear(uskill));
	}
	
	public void CloseEnemySkillWindow ()
	{
		EnemySkillWindow obj = go_EnemySkillArea.GetComponent<EnemySkillWindow> ();
		StartCoroutine(obj.Close());
	}
	
	/// <summary>
	/// Connects handlers by built names. Info panel i-1 calls OnClickLeaderSkill1,
	/// OnClickLeaderSkill2 and so on, so panel order matches the handlers below, which pass index 0
	/// and 1.
	/// </summary>
	public void InitLeaderSkillPopup ()
	{
		GameObject closeButton = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		SetButtonEvent (closeButton, "OnClick", this.gameObject, "CloseLeaderSkillPopup");
		
		for (int i = 1; i <= go_LeaderSkillInfos.Count; i++) {
			GameObject button = go_LeaderSkillInfos [i - 1].transform.FindChild ("Button").gameObject;
			SetButtonEvent (button, "OnClick", this.gameObject, "OnClickLeaderSkill" + i);
		}

	}
	
	/// <summary>
	/// Fades the overlay from 1 to 0 over 0.4 s and waits 0.5 s so the fade finishes before the
	/// overlay is switched off. The start animation is then placed above the battle area and is not
	/// destroyed here.
	/// </summary>
	public IEnumerator ShowBattleStart ()
	{
		
		TweenAlpha.Begin (go_BattleOverlay, 0.4f, 0).from = 1f;
		yield return new WaitForSeconds(0.5f);
		go_BattleOverlay.SetActive (false);
		
		GameObject battleStart = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/BattleStart"));
		battleStart.transform.parent = go_BattleArea.transform;
		battleStart.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
		battleStart.transform.localPosition = new Vector3 (0, 110, -500);
	}
	
	/// <summary>
	/// Treasure-box drops always get a new drops parent and a duplicate count of 10, with no unit
	/// to send back to Appear.
	/// </summary>
	public void AppearDroppedObject (Models.DroppedObjectStructure droppedObjectSt, DroppedTreasureBox treasureBox)
	{
		GameObject dropsParent = CreateDropsParent ();
		treasureBox.go_DropsParent = dropsParent;
		StartCoroutine (_AppearDroppedObject (droppedObjectSt, treasureBox.transform, treasureBox.go_DropsParent.transform, 10, null));
	}
	
	/// <summary>
	/// A unit's drops parent is created once and then reused for its later drops. Random.Range with
	/// ints excludes the upper bound, so skill and leader-skill hits give a duplicate count of 1 or
	/// 0, and other hits give 1, 2 or 3.
	/// </summary>
	public void AppearDroppedObject (Models.DroppedObjectStructure droppedObjectSt, UnitObject targetUnitObject, ActionLog actionLog)
	{
		if (targetUnitObject.go_DropsParent == null) {
			GameObject dropsParent = CreateDropsParent ();
			targetUnitObject.go_DropsParent = dropsParent;
		}
		
		int duplicate = 0;
		if (actionLog.IsSkill || actionLog.IsLeaderSkill) {
			duplicate = 1 - UnityEngine.Random.Range (0, 2);
		} else {
			duplicate = 1 + UnityEngine.Random.Range (0, 3);
		}
		
		StartCoroutine (_AppearDroppedObject (droppedObjectSt, targetUnitObject.transform, targetUnitObject.go_DropsParent.transform, duplicate, targetUnitObject));
	}

	/// <summary>
	/// Expands the drop into several entries by the duplicate count and spawns one object for each,
	/// waiting 0.01 s between them so they appear staggered. Entries that CreateDropObject refuses
	/// (null) are skipped. Each spawned object is added to go_DroppedObjects right away, so later
	/// entries in the same loop see the larger count when limits are checked.
	/// </summary>
	public IEnumerator _AppearDroppedObject (Models.DroppedObjectStructure droppedObjectSt, 
	                                         Transform targetTransform, 
	                                         Transform parentTransform, 
	                                         int duplicate, 
	                                         UnitObject targetUnitObject)
	{
		var drops = droppedObjectSt.Duplicate (duplicate);

		// A target destroyed before this runs stops the coroutine before any drop objects are
		// created.
		if (targetTransform == null) {
			yield break;
		}

		for (int i = 0; i < drops.Count; i++) {
		
			GameObject go = CreateDropObject (drops [i]);
			if (go == null) {
				continue;
			}
			var droppedObject = go.GetComponent<DroppedObject> ();

			string dropType = droppedObjectSt.GetRewardType();
			droppedObject.Init (drops [i], parentTransform, dropType);
			
			StartCoroutine (droppedObject.Appear (targetTransform, targetUnitObject));
			go_DroppedObjects.Add (go);
			yield return new WaitForSeconds(0.01f);
		}
	}
	
	public GameObject CreateDropsParent ()
	{
		// Each parent is put under the battle area at unit scale; treasure boxes and units keep a
		// reference to it in go_DropsParent.
		GameObject dropsParent = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDrops"));
		dropsParent.transform.parent = go_BattleArea.transform;
		dropsParent.transform.localScale = new Vector3 (1f, 1f, 1);
		return dropsParent;
	}
	
	/// <summary>
	/// Applies the stage's limits by reward type. Gold is always created, but its image is shown
	/// only while the object count is at most maxObject and fewer than maxGold gold drops exist.
	/// With maxGold 5, the sixth gold is created with its image hidden, and the counter still goes
	/// up. Hearts and MP return null once the object count is over maxObject. Items have no limit.
	/// Any other reward type returns null.
	/// </summary>
	public GameObject CreateDropObject (Models.DroppedObjectStructure droppedObjectSt)
	{
		GameObject go = null;
		
		int maxObject = battle.battleCond.MaxDropObjectCount;
		int maxGold = battle.battleCond.MaxDropGoldCount;

		if (droppedObjectSt.GetRewardType () == "gold") {
			go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropGold"));
			if (go_DroppedObjects.Count <= maxObject && DroppedGoldCount < maxGold) {
				go.transform.FindChild ("image").gameObject.SetActive(true);
			}
			DroppedGoldCount++;
		} else if (droppedObjectSt.GetRewardType () == "heart") {
			if (go_DroppedObjects.Count > maxObject) {
				return go;
			}
			go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropHeart"));
		} else if (droppedObjectSt.GetRewardType () == "mp") {
			if (go_DroppedObjects.Count > maxObject) {
				return go;
			}
			go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropMp"));
		} else if (droppedObjectSt.GetRewardType () == "item") {
			go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropItem"));
		}
		return go;
	}
	 
	public void AppearDroppedCard (Models.UserCardStructure ucard, Transform targetTransform)
	{
		// Cards are kept in their own list, separate from go_DroppedObjects, so they do not count
		// toward the drop-object limit in CreateDropObject.
		GameObject droppedCardObject = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropCard"));
		DroppedCard droppedCard = droppedCardObject.GetComponent<DroppedCard> ();
		droppedCard.Init (ucard, go_BattleArea.transform);
		
		StartCoroutine (droppedCard.Appear (targetTransform));
		
		go_DroppedCards.Add (droppedCardObject);
	}
	
	public void AppearDroppedTreasureBox (Models.QuestBattleRewardStructure treasureBox, Transform targetTransform, int deckPosition)
	{
		GameObject droppedObjectBox = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropTreasureBox"));
		DroppedTreasureBox droppedBox = droppedObjectBox.GetComponent<DroppedTreasureBox> ();
		droppedBox.Init (treasureBox, go_BattleArea.transform, deckPosition);

		StartCoroutine (droppedBox.Appear (targetTransform));
		
		go_DroppedBoxes.Add (droppedObjectBox);
	}
	
	
	/// <summary>
	/// The box is added to the all-boxes list before Init, so the count passed in is this box's
	/// 1-based position. The first secret box gets 1, the second 2. go_DroppedSecretBoxes also gets
	/// the box but is emptied by ClearDroppedObjects, while the all-boxes list is not.
	/// </summary>
	public void AppearDroppedSecretTreasureBox (int secretBoxIndex, Transform targetTransform)
	{
		GameObject droppedObjectBox = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/TutorialDropSecretTreasureBox"));
		DroppedSecretTreasureBox droppedBox = droppedObjectBox.GetComponent<DroppedSecretTreasureBox> ();
		
		go_DroppedAllSecretBoxes.Add(droppedObjectBox);
		
		droppedBox.Init (secretBoxIndex, go_DroppedAllSecretBoxes.Count, go_BattleArea.transform);
		
		StartCoroutine (droppedBox.Appear (targetTransform));
		
		go_DroppedSecretBoxes.Add (droppedObjectBox);
	}
	
	/// <summary>
	/// Counts drop objects, cards and secret boxes together. Normal treasure boxes are counted
	/// separately in DroppedTreasureBoxCount.
	/// </summary>
	public int DroppedObjectCount {
		get {
			int cnt = 0;
			cnt += go_DroppedObjects.Count;
			cnt += go_DroppedCards.Count;
			cnt += go_DroppedSecretBoxes.Count;
			return cnt;
		}
	}
	
	public int DroppedTreasureBoxCount {
		get {
			int cnt = 0;
			cnt += go_DroppedBoxes.Count;
			cnt += go_DroppedBoxEnemies.Count;
			return cnt;
		}
	}
	
	/// <summary>
	/// Destroys drop objects and cards and resets the gold counter. Secret boxes are only removed
	/// from their count list: their objects stay in the scene and in go_DroppedAllSecretBoxes,
	/// which keeps the secret-box numbering going.
	/// </summary>
	public void ClearDroppedObjects ()
	{
		for (int i = 0; i < go_DroppedObjects.Count; i++) {
			Destroy (go_DroppedObjects [i]);
			
		}
		
		for (int i = 0; i < go_DroppedCards.Count; i++) {
			Destroy (go_DroppedCards [i]);
		}
		
		go_DroppedObjects.Clear ();
		go_DroppedCards.Clear ();
		go_DroppedSecretBoxes.Clear();
		
		DroppedGoldCount = 0;
	}
	
	public void ClearDroppedTreasureBoxes ()
	{
		for (int i = 0; i < go_DroppedBoxes.Count; i++) {
			Destroy (go_DroppedBoxes [i]);
		}
		
		for (int i = 0; i < go_DroppedBoxEnemies.Count; i++) {
			Destroy (go_DroppedBoxEnemies [i]);
		}
		
		go_DroppedBoxes.Clear ();
		go_DroppedBoxEnemies.Clear ();
	}
	
	/// <summary>
	/// The button collider is off while the help panel animates, so a second click cannot start a
	/// toggle in the middle of one. Any TweenAlpha left on the panel is destroyed before the new
	/// fade starts.
	/// </summary>
	public IEnumerator ToggleHelpImage ()
	{
		GameObject button = go_ButtonArea.transform.FindChild ("EnemyGauge/ButtonGauge").gameObject;
		GameObject help = button.transform.FindChild ("Help").gameObject;
		GameObject arrow = button.transform.FindChild ("Arrow").gameObject;
		
		button.GetComponent<BoxCollider> ().enabled = false;
		TweenAlpha alpha = help.GetComponent<TweenAlpha>();

		if (alpha != null) {
			Destroy (alpha);
		}
		while (alpha != null) {
			yield return null;
		}
		
		// Visible help fades out and slides to local y 0, and is switched off only after the 0.3 s
		// move. Hidden help is switched on first, then fades in from 0 while sliding to y 47. The
		// arrow rotation changes with each direction.
		if (help.activeSelf)
		{
			TweenAlpha.Begin (help, 0.3f, 0);
			iTween.MoveTo (help, iTween.Hash ("y", 0, "islocal", true, "time", 0.3f));
			arrow.transform.localRotation = new Quaternion (0,0, 0, 0);
			yield return new WaitForSeconds (0.3f);
			help.SetActive (false);
		} else {
			TweenAlpha.Begin (help, 0.3f, 1).from = 0f;
			arrow.transform.localRotation = new Quaternion (0,0, 180, 0);
			help.SetActive (true);
			iTween.MoveTo (help, iTween.Hash ("y", 47, "islocal", true, "time", 0.3f));
			yield return new WaitForSeconds (0.3f);
		}
		
		button.GetComponent<BoxCollider> ().enabled = true;
		yield return null;
	}
	
	public void SetupHeaderArea ()
	{
		GameObject gold = go_HeaderArea.transform.FindChild ("GetGold").gameObject;
		gold.GetComponent<GatheredGold>().Init ();
		GameObject item = go_HeaderArea.transform.FindChild ("GetItem").gameObject;
		item.GetComponent<GatheredItem>().Init ();
		GameObject unit = go_HeaderArea.transform.FindChild ("GetUnit").gameObject;
		unit.GetComponent<GatheredCard>().Init ();
	}
	
	public void InitNextBattle ()
	{
		NextBattle objNextBattle = go_NextBattleArea.GetComponent<NextBattle> ();
		objNextBattle.Init ();
	}
	
	public void InitBlockingCombo ()
	{
		BlockingCombo objBlockingCombo = go_BlockingCombo.GetComponent<BlockingCombo> ();
		objBlockingCombo.Init ();
	}
	
	/// <summary>
	/// The defeated-enemy count is set to the stage's full enemy count at start, and the other
	/// counters start at 0. StartLeaderSkill(int) and ShowLeaderSkillGameScoreText raise the two
	/// magia-break counters later.
	/// </summary>
	public void InitUserQuestHistory ()
	{
		//----------------------------------------
		// 討伐敵数
		//----------------------------------------
		battle.userQuestHistory ["total_quest_win_count"] = battle.currentStage.Enemies.Count;
		battle.userQuestHistory ["max_battle_damage"] = 0;
		battle.userQuestHistory ["total_combo_count"] = 0;
		battle.userQuestHistory ["total_blocking_count"] = 0;
		battle.userQuestHistory ["total_magia_break_count"] = 0;
		battle.userQuestHistory ["total_magia_break_success_count"] = 0;
		battle.userQuestHistory ["total_mp_get_count"] = 0;
		battle.userQuestHistory ["total_heart_get_count"] = 0;
		battle.userQuestHistory ["total_mimic_kill_count"] = 0;
	}

	/// <summary>
	/// Refreshes the gauge with the battle's current target, then shows the target icon only on the
	/// enemy whose status is that target, and only while showTargetEnemyIcon is true. Main buttons
	/// without a bound unit are skipped. The rest show the target's speciality or clear it when
	/// there is no target or the icon flag is off.
	/// </summary>
	public void InvokeChangeTargetEnemy (bool userSelect)
	{
		UnitStatus unitStatus = battle.GetTargetEnemy ();
		bool target = battle.showTargetEnemyIcon;

		GameObject go = go_ButtonArea.transform.FindChild ("EnemyGauge").gameObject;
		TargetEnemyGauge gauge = go.GetComponent<TargetEnemyGauge> ();
		gauge.Init (unitStatus);
		gauge.UpdateView (userSelect);

		for (int i = 0; i < go_EnemyUnits.Count; i++) {
			UnitObject unitObject = go_EnemyUnits [i].GetComponent<UnitObject> ();
			if (unitObject.Structure == unitStatus && target) {
				unitObject.showTargetEnemyIcon (target);
			} else {
				unitObject.showTargetEnemyIcon (false);
			}
		}

		for (int i = 0; i < go_MainButtons.Count; i++) {
			MainButtonObject unitObject = go_MainButtons [i].GetComponent<MainButtonObject> ();
			if (unitObject.Structure == null) {
				continue;
			}
			if (unitStatus == null || !target) {
				unitObject.clearShowTargetSpeciality();
			} else {
				unitObject.showTargetSpeciality (unitStatus);
			}
		}
	}

	public void InvokeHideTargetEnemyIcon ()
	{
		for (int i = 0; i < go_EnemyUnits.Count; i++) {
			UnitObject unitObject = go_EnemyUnits [i].GetComponent<UnitObject> ();
			unitObject.showTargetEnemyIcon (false);
		}
	}
	
	#region magia break
	
	/// <summary>
	/// Does nothing when no unit has a leader skill; otherwise it opens the choice popup, and the
	/// skill itself starts only from OnClickLeaderSkill1/2.
	/// </summary>
	public void StartLeaderSkill ()
	{
		var availableUnits = battle.GetHaveLeaderSkillUnits();
		if (availableUnits.Count <= 0) {
			return;
		}

		SoundManager.Instance.PlaySE("SE010");
		ChoiceLeaderSkill();
	}
	
	/// <summary>
	/// Reverses the open animation over 0.25 s. Both info buttons and the close button lose their
	/// colliders so clicks made during the close are ignored. The friend panel moves from y -118
	/// down to -418 and the leader panel from 136.2 up to 436.2. The overlay fades 0.8 to 0 and
	/// calls toCloseLeaderSkillPopup when finished, so the popup is switched off only after the
	/// fade. Indexing [0] and [1] requires at least two info panels.
	/// </summary>
	public void CloseLeaderSkillPopup ()
	{
		GameObject overlay = go_LeaderSkillPopup.transform.FindChild ("Overlay").gameObject;
		GameObject closeButton = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		GameObject friend = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoFriend").gameObject;
		GameObject leader = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoLeader").gameObject;
		GameObject MBEffect = go_LeaderSkillPopup.transform.FindChild ("Contents/UItemCompoudEffect2").gameObject;

		go_LeaderSkillInfos [0].transform.FindChild ("Button").GetComponent<BoxCollider> ().enabled = false;
		go_LeaderSkillInfos [1].transform.FindChild ("Button").GetComponent<BoxCollider> ().enabled = false;
		closeButton.GetComponent<BoxCollider> ().enabled = false;

		Vector3 pos = new Vector3(0f, -118f, 0f);
		pos.y -= 300f;
		friend.transform.localPosition = pos;
		setTweenPosition(friend, new Vector3(0f, -118f, 0f), pos, 0.25f);
		pos = new Vector3(0f, 136.2f, 0f);
		pos.y += 300f;
		leader.transform.localPosition = pos;
		setTweenPosition(leader, new Vector3(0f, 136.2f, 0f), pos, 0.25f);
		
		pos = new Vector3(2.4f, 2.4f, 2.4f);
		setTweenScale(MBEffect, pos, new Vector3(0, 0, 0), 0.2f);
		
		//overlay
		TweenAlpha tween = overlay.GetComponent<TweenAlpha>();
		if (tween) {
			tween.enabled = false;
			tween.from = 0.8f;
			tween.to = 0f;
			tween.callWhenFinished = "toCloseLeaderSkillPopup";
			tween.eventReceiver = this.gameObject;
			tween.Reset();
			tween.enabled = true;
		} else {
			tween = TweenAlpha.Begin (overlay, 0.5f, 0);
			tween.from = 0.8f;
			tween.callWhenFinished = "toCloseLeaderSkillPopup";
			tween.eventReceiver = this.gameObject;
		}
	}

	/// <summary>
	/// Closes the leader skill popup.
	/// </summary>
	private void toCloseLeaderSkillPopup()
	{
		// Runs as the overlay tween's finish callback and switches off both info panels and the
		// popup itself.
		go_LeaderSkillInfos [0].SetActive (false);
		go_LeaderSkillInfos [1].SetActive (false);
		go_LeaderSkillPopup.SetActive (false);
	}
	
	/// <summary>
	/// The popup is closed before the minigame starts, and the main buttons are disabled after, so
	/// no unit action can start while the minigame runs.
	/// </summary>
	public void OnClickLeaderSkill1 ()
	{
		CloseLeaderSkillPopup ();
		StartLeaderSkill (0);
		DisableMainButtons ();

	}
	
	public void OnClickLeaderSkill2 ()
	{
		CloseLeaderSkillPopup ();
		StartLeaderSkill (1);
		DisableMainButtons ();
	}
	
	/// <summary>
	/// Disables only buttons bound to own units, found by deck position; empty slots are left as
	/// they are.
	/// </summary>
	public void DisableMainButtons ()
	{
		for (int i = 0; i < battle.OwnUnitStatuses.Count; i++) {
			var unitStatus = battle.OwnUnitStatuses [i];

			var mainButtonGo = go_MainButtons [unitStatus.deckPosition];
			MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject> ();
			
			mainButtonObject.DisableButton();
		}
	}

	/// <summary>
	/// マギア発動
	/// </summary>
	public void StartLeaderSkill (int index)
	{
		// Turning off the gauge collider stops the minigame from being started again while it
		// runs. The index picks from the same GetHaveLeaderSkillUnits list that ChoiceLeaderSkill
		// used to fill the panels, so panel i starts unit i. endLeaderSkillGame is passed as the
		// callback for when the game ends.
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge/Magi").gameObject;
		go.GetComponent<BoxCollider> ().enabled = false;
		
		List<UnitStatus> availableUnits = battle.GetHaveLeaderSkillUnits ();

		GameMain objGame = go_LeaderSkillGame.GetComponent<GameMain> ();
		
		objGame.SetLeaderSkillActor (availableUnits [index]);
		objGame.GameStart (endLeaderSkillGame);
		
		battle.userQuestHistory ["total_magia_break_count"]++;
	}
	
	/// <summary>
	/// Fills one info panel per unit with a leader skill, with name, description and icon, in list
	/// order. A battle with more such units than panels would index past go_LeaderSkillInfos. Both
	/// panel buttons and the close button get their colliders back in case an earlier close turned
	/// them off.
	/// </summary>
	public void ChoiceLeaderSkill ()
	{
		var availableUnits = battle.GetHaveLeaderSkillUnits();
		for (int i = 0; i < availableUnits.Count; i++) {
			
			Models.LeaderCardSkillStructure lskill = availableUnits[i].ucard.LeaderSkill;
			GameObject onePanel = go_LeaderSkillInfos [i];
			GameObject nameObj = onePanel.transform.FindChild ("Name").gameObject;
			GameObject descObj = onePanel.transform.FindChild ("Desc").gameObject;
			GameObject iconObj = onePanel.transform.FindChild ("Icon").gameObject;
			UpdateText (nameObj, lskill.Name);
			UpdateText (descObj, lskill.Desc);
			iconObj.GetComponent<UISprite>().spriteName = lskill.IconSpriteName;
			
			onePanel.SetActive (true);
		}
		
		GameObject overlay = go_LeaderSkillPopup.transform.FindChild ("Overlay").gameObject;
		GameObject closeButton = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		GameObject friend = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoFriend").gameObject;
		GameObject leader = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoLeader").gameObject;
		GameObject MB1 = go_LeaderSkillPopup.transform.FindChild ("Contents/MBText1").gameObject;
		GameObject MB2 = go_LeaderSkillPopup.transform.FindChild ("Contents/MBText2").gameObject;
		GameObject MBEffect = go_LeaderSkillPopup.transform.FindChild ("Contents/UItemCompoudEffect2").gameObject;

		go_LeaderSkillInfos [0].transform.FindChild ("Button").GetComponent<BoxCollider> ().enabled = true;
		go_LeaderSkillInfos [1].transform.FindChild ("Button").GetComponent<BoxCollider> ().enabled = true;
		closeButton.GetComponent<BoxCollider> ().enabled = true;

		MBEffect.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);

		setTweenAlpha (overlay, 0f, 0.8f, 0.5f);
		//Animating settings.
		setTweenAlpha (closeButton, 0f, 1f, 0.75f);
		// The two texts fade in and shrink from double size to normal over 0.75 s, for example MB1
		// from 448x74 to 224x37.
		setTweenAlpha (MB1, 0f, 1f, 0.75f);
		setTweenAlpha (MB2, 0f, 1f, 0.75f);

		Vector3 srcScale = new Vector3(224f, 37f, 1f);
		setTweenScale (MB1, srcScale * 2f, srcScale, 0.75f);
		srcScale = new Vector3(157f, 37f, 1f);
		setTweenScale (MB2, srcScale * 2f, srcScale, 0.75f);

		// Panels start 300 units away from their resting y and slide back in, the opposite of
		// CloseLeaderSkillPopup: friend from -418 to -118, leader from 436.2 to 136.2.
		Vector3 srcPos = new Vector3(0f, -118f, 0f);
		friend.transform.localPosition = srcPos;
		srcPos.y -= 300f;
		setTweenPosition (friend, srcPos, new Vector3(0f, -118f, 0f), 0.75f);

		srcPos = new Vector3(0f, 136.2f, 0f);
		leader.transform.localPosition = srcPos;
		srcPos.y += 300f;
		setTweenPosition (leader, srcPos, new Vector3(0f, 136.2f, 0f), 0.75f);
		go_LeaderSkillPopup.SetActive (true);
	}

	/// <summary>
	/// トゥイーンアルファの設定.
	/// </summary>
	/// <param name="go">ゲームオブジェクト</param>
	/// <param name="_from">開始時アルファ値</param>
	/// <param name="_to">終了時アルファ値</param>
	/// <param name="_duration">実行時間(秒)</param>
	private void setTweenAlpha (GameObject go, float _from, float _to, float _duration)
	{
		// An existing tween is reused by disabling, resetting and re-enabling it with the new
		// range, and its finish callback and receiver are cleared. Without this, the
		// toCloseLeaderSkillPopup callback set on the overlay by CloseLeaderSkillPopup would fire
		// again when the popup reopens. _duration is only used when a new tween is created.
		var alpha = go.GetComponent<TweenAlpha> ();
		if (alpha) {
			alpha.enabled = false;
			alpha.Reset ();
			alpha.from = _from;
			alpha.to = _to;
			alpha.callWhenFinished = string.Empty;
			alpha.eventReceiver = null;
			alpha.enabled = true;
		} else {
			alpha = TweenAlpha.Begin (go, _duration, _to);
			alpha.from = _from;
		}
	}

	/// <summary>
	/// トゥイーンスケール.設定.
	/// </summary>
	/// <param name="go">ゲームオブジェクト</param>
	/// <param name="_from">開始時のスケール</param>
	/// <param name="_to">終了時のスケール</param>
	/// <param name="_duration">実行時間(秒)</param>
	private void setTweenScale (GameObject go, Vector3 _from, Vector3 _to, float _duration)
	{
		// Same reuse pattern as setTweenAlpha: an existing TweenScale keeps its own duration, and
		// _duration only applies to a newly created one.
		TweenScale scale = go.GetComponent<TweenScale> ();
		if (scale) {
			scale.enabled = false;
			scale.Reset ();
			scale.from = _from;
			scale.to = _to;
			scale.enabled = true;
		} else {
			scale = TweenScale.Begin (go, _duration, _to);
			scale.from = _from;
		}
	}

	/// <summary>
	/// トゥイーンポジション.設定.
	/// </summary>
	/// <param name="go">ゲームオブジェクト</param>
	/// <param name="_from">開始時のローカル座標</param>
	/// <param name="_to">終了時のローカル座標</param>
	/// <param name="_duration">実行時間(秒)</param>
	private void setTweenPosition (GameObject go, Vector3 _from, Vector3 _to, float _duration)
	{
		// Same reuse pattern for position; a reused TweenPosition keeps its earlier duration.
		TweenPosition position = go.GetComponent<TweenPosition> ();
		if (position) {
			position.enabled = false;
			position.Reset ();
			position.from = _from;
			position.to = _to;
			position.enabled = true;
		} else {
			position = TweenPosition.Begin (go, _duration, _to);
			position.from = _from;
		}
	}
	
	/// <summary>
	/// マギアゲーム終了
	/// </summary>
	public void endLeaderSkillGame ()
	{
		// Callback from the minigame. It starts disabling the gauge button, then passes the game's
		// chosen unit and score to the running state action, and then clears the game data. The
		// cast matches the state: TutorialDefault uses the tutorial default action, UserAttack
		// uses the user-attack action. In any other state the result is not passed on and the game
		// data is not cleared.
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		var magiaBreakGauge = go.GetComponent<MagiaBreakGauge> ();
		StartCoroutine (magiaBreakGauge.disableButton ());
				
		GameMain gameMain = go_LeaderSkillGame.GetComponent<GameMain> ();
		
		if (currentState == QuestBattleSceneState.TutorialDefault) {
			TutorialDefaultSceneStateAction state = (TutorialDefaultSceneStateAction)sceneStateAction;
			state.StartLeaderSkill (gameMain.GetUnitStatus (), gameMain.GetGameScore ());
			gameMain.ClearGameData ();
		} else if (currentState == QuestBattleSceneState.UserAttack) {
			UserAttackSceneStateAction state = (UserAttackSceneStateAction)sceneStateAction;
			state.StartLeaderSkill (gameMain.GetUnitStatus (), gameMain.GetGameScore ());
			gameMain.ClearGameData ();
		}
	}
	#endregion
	
	#region Finish
	/// <summary>
	/// A log that is not marked as cleared shows the no-clear popup and ends without sending
	/// anything. Otherwise QuestEnd processes the log, and its callback covers the screen, stores
	/// the result for the result scene, starts the scene change and sends the clear events. The
	/// callback then clears the resource manager and battle singletons, so no battle data can be
	/// used after it runs. The callback does the same work whatever bool it receives.
	/// </summary>
	public IEnumerator processQuestClear ()
	{
		Models.QuestStageLogStructure stageLog = battle.GetLog ();
		stageLog.GenerateRequestKey ();

		if (stageLog.StageClear == false) {
			PopupArea.Instance.Show (C.FormatText.NO_CLEAR_QUEST_RESULT, null);
			yield break;
		}

		Models.QuestEnd questEnd = new Models.QuestEnd ();
		questEnd.Init ();
		questEnd.St.StageLog = stageLog;
		yield return StartCoroutine (questEnd.Process ((bool result) => {
			go_BattleOverlay.SetActive (true);
			TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1);
			Utility.Singleton<Utility.G>.Instance.Storage.Set ("QuestResultStructure", questEnd.St);
			StartCoroutine (ChangeScene ("QuestResult", ""));
		                                       
			Models.QuestStageLogStructure log = questEnd.St.StageLog;
			
			if (log.StageClear) {
				if (log.IsFirstTime) {
					FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "初回クリアLOG","Quest:" + log.QuestKey + " - Stage:"+ log.StageIndex,null,0);
				}
				
				FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "クリアLOG","Quest:" + log.QuestKey + " - Stage:" + log.StageIndex,null,0);
				
			}

			QuestBattleResourceManager.Instance.ClearCache ();
			QuestBattleResourceManager.ClearInstance ();
			QuestBattle.ClearInstance ();

		}));
	}
	#endregion
	
	#region viewChange

	/// <summary>
	/// Marks the unit as in a special action so HideUnitSpecialAction can tell when the last one
	/// ends. The grey background fades in from alpha 0 only if it is not already showing, so
	/// overlapping special actions do not restart the fade. A type effect is created only when no
	/// object named Effect exists, so overlapping actions share the first one.
	/// </summary>
	public IEnumerator ShowUnitSpecialAction (UnitStatus unitStatus)
	{
		unitStatus.IsSpecialAction = true;
		
		if (Models.EnviromentOption.GetInstance().BattleEffectActive)
		{
			// 背景エフェクト非表示
			Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
			// The background effect is hidden only when the battle-effect option is on.
			if (BgEffect != null)
				BgEffect.gameObject.SetActive(false);
		}

		// グレー背景表示
		GameObject bgBlack = go_BattleArea.transform.FindChild ("BackgroundBox/BgBlack").gameObject;
		if (!bgBlack.activeSelf) {
			bgBlack.GetComponent<UIPanel>().alpha = 0;
			bgBlack.SetActive(true);
			TweenAlpha.Begin(bgBlack, 0.2f, 1);
		}

		if (Models.EnviromentOption.GetInstance().BackEffectActive)
		{
			Transform effect = go_BattleArea.transform.FindChild ("Effect");
			if (effect == null)
			{
				showTypeEffect (unitStatus);
			}
		}
		// エフェクトが生成されて出るまでウエイト
		yield return new WaitForSeconds(0.1f);
	
		// The sound effect plays unless a cut-in object exists and reports IsSkillCutinDestroy as
		// true.
		if (go_SkillCutin != null) {
			SkillCutin skillCutin = go_SkillCutin.GetComponent<SkillCutin> ();
			if (!skillCutin.IsSkillCutinDestroy) {
				SoundManager.Instance.PlaySE ("SE025");
			}
		}else{
			SoundManager.Instance.PlaySE ("SE025");
		}

		// 演出実行
		UnitObject unit = GetUnitObject(unitStatus);
		unit.StartSpecialAction ();

		yield return null;
	}

	/// <summary>
	/// Clears this unit's flag, then stops early if any unit on the same side, chosen by player, is
	/// still in a special action. Only the last one to end restores the scene. It then fades the
	/// type effect and the grey background and shows the background effect again if its option is
	/// on. The shared Effect object is destroyed last, after a short wait.
	/// </summary>
	public IEnumerator HideUnitSpecialAction (UnitStatus unitStatus, Boolean player = true)
	{
		unitStatus.IsSpecialAction = false;
		
		if (player) {
			for (int i = 0; i < battle.OwnUnitStatuses.Count; i++ ) {
				if (battle.OwnUnitStatuses[i].IsSpecialAction) {
					yield break;
				}
			}
		}
		else {
			for (int i = 0; i < battle.EnemyUnitStatuses.Count; i++ ) {
				if (battle.EnemyUnitStatuses[i].IsSpecialAction) {
					yield break;
				}
			}
		}
		
		// SkillCutinUnitStatuses Clear
		SkillCutinUnitStatuses.Clear ();

		// グレー背景チェック
		GameObject bgBlack = go_BattleArea.transform.FindChild ("BackgroundBox/BgBlack").gameObject;
		// If the grey background is already off, another call has done the restore, so the rest is
		// skipped.
		if (!bgBlack.activeSelf)
			yield break;

		// エフェクト消去
		Transform effect = go_BattleArea.transform.FindChild ("Effect");
		// The effect's alpha component is turned on to start its fade, with 0.1 s allowed before
		// the background fades.
		if (effect != null) {
			effect.GetComponent<NcChangeAlpha> ().enabled = true;
			yield return new WaitForSeconds(0.1f);
		}
		
		// グレー背景消去
		TweenAlpha.Begin(bgBlack, 0.2f, 0);
		// The background is switched off only after its 0.2 s fade has played.
		yield return new WaitForSeconds(0.2f);
		bgBlack.SetActive(false);
		
		if (Models.EnviromentOption.GetInstance().BackEffectActive)
		{
			// 背景エフェクト表示
			Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
			if (BgEffect != null)
				BgEffect.gameObject.SetActive(true);
		}
		
		// アニメ消え残りチェック
		yield return new WaitForSeconds(0.1f);
		// The effect object from before the fades is destroyed only now, 0.1 s after the
		// background comes back.
		if (effect != null)
			Destroy (effect.gameObject);

		yield return null;
	}

	/// <summary>
	/// The object is named Effect because the special-action methods find it by that name. Its
	/// prefab path is the type effect name; for example, a water card loads
	/// QuestMbCutinEffect/MBWaterEffect. Enemy-side effects get a different rotation.
	/// </summary>
	private GameObject showTypeEffect (UnitStatus unitStatus)
	{
		Models.CardTypeStructure cardType = unitStatus.ucard.Card.Type;
		string typeBlendName = GetEffectTypeName (cardType);

		GameObject effect = (GameObject)Instantiate (resourceManager.GetPrefab ("QuestMbCutinEffect/" + typeBlendName));
		effect.transform.parent = go_BattleArea.transform;
		effect.name = "Effect";
		effect.transform.localPosition = new Vector3 (0, 110, 30);
		effect.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);
		if (!unitStatus.IsPlayerUnit) {
			effect.transform.localRotation = new Quaternion (0,180,0, 0);
		}
		
		return effect;
	}
	
	/// <summary>
	/// Maps the card type key to an effect prefab name; any key not listed, including unknown ones,
	/// uses the fire effect.
	/// </summary>
	public string GetEffectTypeName (Models.CardTypeStructure cardType)
	{
		string effectName = string.Empty;
		switch (cardType.KeyName) {
			case "fire":
				effectName = "MBFireEffect"; 
				break;
			case "water":
				effectName = "MBWaterEffect";
				break;
			case "earth":
				effectName = "MBEathEffect";
				break;
			case "thunder":
				effectName = "MBThunderEffect";
				break;
			case "ha":
				effectName = "MBHaEffect";
				break;
			case "ja":
				effectName = "MBJaEffect";
				break;
			default:
				effectName = "MBFireEffect";
				break;
		}
		return effectName;
	}
	
	/// <summary>
	/// The cut-in is stored in go_SkillCutin, so ShowUnitSpecialAction can check it for the sound
	/// decision; each call replaces the stored object with the new one.
	/// </summary>
	public IEnumerator ShowSkillCutin (UnitStatus unitStatus, Models.UserCardSkillStructure uskill)
	{
		go_SkillCutin = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Skill/TutorialSkillCutin"));
		go_SkillCutin.transform.parent = go_BattleArea.transform;
		go_SkillCutin.transform.localScale = new Vector3 (1, 1, 1);
		go_SkillCutin.transform.localPosition = new Vector3 (0, 110, -700);
		SkillCutin skillCutin = go_SkillCutin.GetComponent<SkillCutin> ();
		skillCutin.Init (unitStatus, uskill);
		skillCutin.Appear ();

		yield return null;
	}

	/// <summary>
	/// Cards without a voice asset-bundle entry play no voice.
	/// </summary>
	public void StartUnitSkillVoice (UnitStatus unitStatus)
	{
		Models.AssetBundleInfoStructure abInfo = unitStatus.ucard.Card.Voice3AbInfo;
		if (abInfo == null) {
			return;
		}
		AudioClip audioClip = resourceManager.GetAudio(abInfo.Id);
		SoundManager.Instance.PlayVoice(audioClip);
	}
	
	#endregion
	

	/// <summary>
	/// The score is checked against rising thresholds, and the first one it does not exceed picks
	/// the text. With example thresholds 30/60/90/100, a score of 75 shows Big and 95 shows Great.
	/// Only Great raises the success counter. A score above the Great threshold shows no text. The
	/// text is removed after 1.6 s.
	/// </summary>
	public IEnumerator ShowLeaderSkillGameScoreText (int percentage)
	{
		GameMain leaderSkillGame = go_LeaderSkillGame.GetComponent<GameMain> ();
		SoundManager.Instance.PlaySE ("SE016");
		
		GameObject animationText = null;
		if (percentage <= battle.battleCond.LeaderSkillGameScoreNormal) {
			animationText = showAnimationScoreText ("Normal", leaderSkillGame);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreMiddle) {
			animationText = showAnimationScoreText ("Middle", leaderSkillGame);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreBig) {
			animationText = showAnimationScoreText ("Big", leaderSkillGame);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreGreat) {
			animationText = showAnimationScoreText ("Great", leaderSkillGame);
			battle.userQuestHistory ["total_magia_break_success_count"]++;
		}
		
		yield return new WaitForSeconds(1.6f);
		Destroy (animationText);
		yield return null;
	}
	
	/// <summary>
	/// The result prefab is chosen by the type suffix and placed in the minigame's view area, in
	/// front of it at z -150.
	/// </summary>
	private GameObject showAnimationScoreText (string type, GameMain leaderSkillGame)
	{
		GameObject animationText = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Result" + type));
		animationText.transform.parent = leaderSkillGame.go_ViewArea.transform;
		animationText.transform.localPosition = new Vector3 (0f, 0f, -150f);
		animationText.transform.localScale = new Vector3 (1f, 1f, 1f);
		
		return animationText;
	}
	
	/// <summary>
	/// Uses the same score thresholds as ShowLeaderSkillGameScoreText to pick a story voice, played
	/// 1 s after the cut-in appears. After 1.8 s more the minigame's white-out is set to full alpha
	/// and shown. The cut-in is destroyed 1 s later, about 3.8 s after the start.
	/// </summary>
	public IEnumerator ShowLeaderSkillCutin (int percentage)
	{
		GameMain leaderSkillGame = go_LeaderSkillGame.GetComponent<GameMain> ();

		GameObject go_cutin = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TutorialLeaderSkillCutin"));
		go_cutin.transform.parent = leaderSkillGame.go_ViewArea.transform;
		go_cutin.transform.localPosition = new Vector3 (0, 0, -200);
		go_cutin.transform.localScale = new Vector3 (1, 1, 1);
		LeaderSkillCutin leaderSkillCutin = go_cutin.GetComponent<LeaderSkillCutin> ();
		leaderSkillCutin.Appear ();
		yield return new WaitForSeconds(1f);
		
		if (percentage <= battle.battleCond.LeaderSkillGameScoreNormal) {
			SoundManager.Instance.PlayStoryVoice ("514");
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreMiddle) {
			SoundManager.Instance.PlayStoryVoice ("515");
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreBig) {
			SoundManager.Instance.PlayStoryVoice ("516");
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreGreat) {
			SoundManager.Instance.PlayStoryVoice ("517");
		}
		
		yield return new WaitForSeconds(1.8f);
		leaderSkillGame.go_WhiteOut.GetComponent<UIPanel>().alpha = 1;
		leaderSkillGame.go_WhiteOut.SetActive (true);
		yield return new WaitForSeconds(1f);
		
		Destroy (go_cutin);
	}
	
	/// <summary>
	/// Uses the go_TurnTitle field, which ShowStartTurnAnimation also uses, so starting one while
	/// the other is running replaces the stored reference. Each coroutine still destroys its own
	/// object through the field after its wait.
	/// </summary>
	public IEnumerator ShowGaugeMaxCutin ()
	{
		go_TurnTitle = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TutorialGaugeMaxCutin"));
		go_TurnTitle.transform.parent = go_BattleArea.transform;
		go_TurnTitle.transform.localPosition = new Vector3 (0f, 0f, -700f);
		go_TurnTitle.transform.localScale = new Vector3 (1f, 1f, 1f);
		GaugeMaxCutin gaugeMaxCutin = go_TurnTitle.GetComponent<GaugeMaxCutin> ();
		gaugeMaxCutin.Appear ();
		
		yield return new WaitForSeconds(1.5f);
		Destroy (go_TurnTitle);
	}
	
	/// <summary>
	/// The title prefab is chosen by side and removed after 1.4 s.
	/// </summary>
	public IEnumerator ShowStartTurnAnimation (bool player)
	{
		if (player) {
			go_TurnTitle = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/TitlePlayerTurn"));
		} else {
			go_TurnTitle = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/TitleEnemyTurn"));
		}

		go_TurnTitle.transform.parent = go_BattleArea.transform;
		go_TurnTitle.transform.localScale = new Vector3 (1, 1, 1);

		yield return new WaitForSeconds(1.4f);
		Destroy (go_TurnTitle);
	}
	
	public IEnumerator ShowWinAnimation (float time)
	{
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/Win"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
		go.transform.localPosition = new Vector3 (0, 120, -600);
		
		yield return new WaitForSeconds(time);
		Destroy (go);
		Logger.Log ("EndWinAnimation");

		yield return null;
	}
	
	/// <summary>
	/// The BGM fades first, and the clear banner and jingle follow 1 s later; the banner is
	/// destroyed after the given time.
	/// </summary>
	public IEnumerator ShowClearAnimation (float time)
	{
		SoundManager.Instance.TweenBGMVolume (0);
		
		yield return new WaitForSeconds(1f);
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/Clear"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (0.5f, 0.5f, 1);
		go.transform.localPosition = new Vector3 (0, 120, -600);
		
		SoundManager.Instance.PlaySE ("Jingle004");
		yield return new WaitForSeconds(time);
		Destroy (go);
		Logger.Log ("EndClearAnimation");

		yield return null;
	}

	/// <summary>
	/// Unlike the win and clear animations, the game-over object is left in the scene after the
	/// wait.
	/// </summary>
	public IEnumerator ShowLoseAnimation (float time)
	{
		SoundManager.Instance.TweenBGMVolume (0);
		
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/GameOver"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (1, 1, 1);
		go.transform.localPosition = new Vector3 (0, 0, -700);
		
		SoundManager.Instance.PlaySE ("Jingle003");
		yield return new WaitForSeconds(time);
		
		Logger.Log ("EndLoseAnimation");
		yield return null;
	}
	
	/// <summary>
	/// Skipped entirely when the battle-effect option is off. The effect is placed under the unit's
	/// parent, offset from the unit: x adds PositionX, y moves down half the unit height and adds
	/// PositionY, and z is PositionZ itself. With the unit at y 50, height 100 and PositionY 10, y
	/// is 50 - 50 + 10 = 10. The x and y scale are multiplied by SizeFactor and z is kept.
	/// </summary>
	public IEnumerator GenerateEffectNearUnit (Models.BattleEffectStructure battleEffect, UnitObject targetUnitObject)
	{
		if (!Models.EnviromentOption.GetInstance().BattleEffectActive)
			yield break;
			
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = targetUnitObject.transform.parent;

		Vector3 basePosition = targetUnitObject.transform.localPosition;
		Vector3 baseScale = go.transform.localScale;
		float height = (float)targetUnitObject.MoveSetting.UnitHeight;
		
		go.transform.localPosition = new Vector3 (basePosition.x + (float)battleEffect.PositionX, basePosition.y - height / 2 + (float)battleEffect.PositionY, (float)battleEffect.PositionZ);
		go.transform.localScale = new Vector3 (baseScale.x * (float)battleEffect.SizeFactor, baseScale.y * (float)battleEffect.SizeFactor, baseScale.z);
		
		yield return new WaitForSeconds(3f);
		
		Destroy (go);
	}
	
	/// <summary>
	/// Places the effect on one half of the battle area. target true gives x = 100 + PositionX,
	/// otherwise -100 - PositionX, so PositionX 20 gives 120 or -120. y is raised by 120 and the
	/// effect is removed after 3 s.
	/// </summary>
	public IEnumerator GeneratePartialEffect (Models.BattleEffectStructure battleEffect, Boolean target)
	{
		if (!Models.EnviromentOption.GetInstance().BattleEffectActive)
			yield break;
			
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = go_BattleArea.transform;

		if (target) {
			go.transform.localPosition = new Vector3 (100f + (float)battleEffect.PositionX, (float)battleEffect.PositionY + 120, (float)battleEffect.PositionZ);
		} else {
			go.transform.localPosition = new Vector3 (-100f - (float)battleEffect.PositionX, (float)battleEffect.PositionY + 120, (float)battleEffect.PositionZ);
		}
		go.transform.localScale = new Vector3 (1.6f, 1.6f, 1.6f);
		
		yield return new WaitForSeconds(3f);
		
		Destroy (go);
	}
	
	/// <summary>
	/// Like GeneratePartialEffect but centred: target true keeps PositionX and false negates it,
	/// with the same y offset of 120 and the same 3 s lifetime.
	/// </summary>
	public IEnumerator GenerateGlobalEffect (Models.BattleEffectStructure battleEffect, Boolean target)
	{
		if (!Models.EnviromentOption.GetInstance().BattleEffectActive)
			yield break;
			
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = go_BattleArea.transform;

		if (target) {
			go.transform.localPosition = new Vector3 ((float)battleEffect.PositionX, (float)battleEffect.PositionY + 120, (float)battleEffect.PositionZ);
		} else {
			go.transform.localPosition = new Vector3 (-((float)battleEffect.PositionX), (float)battleEffect.PositionY + 120, (float)battleEffect.PositionZ);
		}
		go.transform.localScale = new Vector3 (1.6f, 1.6f, 1.6f);

		yield return new WaitForSeconds(3f);

		Destroy (go);
	}
	
	/// <summary>
	/// A request to show is reduced to the user's background-effect option, while a request to hide
	/// always hides. It then updates the background-effect state of own units, the skill images on
	/// own main buttons and the magia gauge. GetMainButtonObject is only given own statuses here,
	/// so it does not return null.
	/// </summary>
	public void BackGroundEffetcView (bool vis)
	{
		if(vis)vis = Models.EnviromentOption.GetInstance().BackEffectActive;
		
		Transform backEffect = go_BattleArea.transform.FindChild ("BgEffect");
		if (backEffect!=null)
			backEffect.gameObject.SetActive(vis);
		
		for (int i = 0; i < go_OwnUnits.Count; i++)
		{
			UnitObject unit = go_OwnUnits[i].GetComponent<UnitObject>();
			unit.UpdateBackEffectActive();
		}
		
		//バースト時のレイヤーリセット
		for (int i = 0; i < battle.OwnUnitStatuses.Count; i++)
		{
			MainButtonObject button = GetMainButtonObject(battle.OwnUnitStatuses[i]);
			button.ToggleUseSkillImages();
		}
		
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		MagiaBreakGauge gauge = go.GetComponent<MagiaBreakGauge> ();
		gauge.UpdateView ();
		gauge.switchMagiEffect ();
	}
}
