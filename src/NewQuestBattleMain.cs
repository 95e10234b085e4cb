/*
 * Runs one quest battle scene in Unity. AfterInit copies the setup from stored stage logs into the
 * QuestBattle singleton, sets the Loading state and opens the gate for OnUpdate. OnUpdate asks
 * QuestBattleSceneStateActionBase for an action per state, starts it, and polls it on each call
 * until it ends and names the next state. The shared state is that battle object plus GameObject
 * lists that map unit statuses, deck slots and drops to scene objects. The other methods build and
 * animate the view, run the leader skill popup and game, and end battles by reporting a result,
 * changing scene and clearing singletons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C;
using C.NewQuestBattle;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.SceneStateAction;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.ViewModel;
using Models;
using UnityEngine;
using System.Linq;
using C.NewQuestBattle.LeaderSkillGame;

/// <summary>
/// Reached as a scene singleton through Instance. The GameObject lists below are the lookup tables
/// the helpers rely on, so their indexes must match UnitStatus.index and deckPosition.
/// </summary>
public class NewQuestBattleMain : drataLorSceneBehaviour
{
	// SerializeField
	public GameObject go_BattleArea;
	public GameObject go_HeaderArea;
	public GameObject go_ButtonArea;
	public GameObject go_MenuArea;
	public GameObject go_ItemMenuArea;
	public GameObject go_ContinuMenuArea;
	public GameObject go_NextBattleArea;
	public GameObject go_EnemySkillArea;
	public GameObject go_SkipButton;
	public GameObject go_BattleOverlay;
	public GameObject go_BlockingCombo;
	public GameObject go_BlockingStartLabel;
	public GameObject go_NextTurnButton;
	public GameObject go_LeaderSkillGame;
	public GameObject go_LeaderSkillPopup;
	/// <summary>
	/// Slot n shows the nth unit returned by GetHaveLeaderSkillUnits. The popup open and close code
	/// addresses slots 0 and 1 directly, so at least two entries are expected.
	/// </summary>
	public List<GameObject> go_LeaderSkillInfos;
	public GameObject go_RaidTurnLimit;
	public GameObject go_RaidTimeOver;
	/// <summary>
	/// Indexed by UnitStatus.deckPosition, not by unit index, so every deck slot needs an entry
	/// even when no unit sits in it. ShowMainButtons hides the empty ones.
	/// </summary>
	public List<GameObject> go_MainButtons;
	/// <summary>
	/// Indexed by UnitStatus.index for player units in GetUnitGo; go_EnemyUnits plays the same role
	/// for enemy units.
	/// </summary>
	public List<GameObject> go_OwnUnits;
	public List<GameObject> go_EnemyUnits;
	/// <summary>
	/// Pooled gold, heart, mp and item drops currently on screen. Its Count is the figure
	/// CreateDropObject compares with MaxDropObjectCount.
	/// </summary>
	public List<GameObject> go_DroppedObjects;
	public List<GameObject> go_DroppedCards;
	public List<GameObject> go_DroppedBoxes;
	public List<GameObject> go_DroppedBoxEnemies;
	public List<GameObject> go_DroppedSecretBoxes;
	/// <summary>
	/// Every secret box created so far. ClearDroppedObjects leaves this list alone, so its Count
	/// keeps rising and gives each new box a running number.
	/// </summary>
	public List<GameObject> go_DroppedAllSecretBoxes;
	public GameObject go_TurnTitle;
	/// <summary>
	/// Set by ShowSkillCutin to the newest cut-in. ShowUnitSpecialAction reads it to decide whether
	/// to play the special-action sound.
	/// </summary>
	public GameObject go_SkillCutin;
	public List<UnitStatus> SkillCutinUnitStatuses;
	public bool isBeforeStateEnemyAttack = false;
	public List<UnitObject> ShowDeadEndUnit;
	/// <summary>
	/// Gold drops spawned since the last ClearDroppedObjects, counted whether or not their image
	/// was switched on. Compared against MaxDropGoldCount.
	/// </summary>
	public int DroppedGoldCount = 0;

	//ルーレット
	public GameObject go_roulette;
	public GameObject go_roulette_hand;
	/// <summary>
	/// Coin-toss result written by SpinTheRouletteWheel before the wheel moves; the spin animation
	/// only displays it.
	/// </summary>
	private bool enemiesAttackFirst;
	/// <summary>
	/// Becomes true once EndRoulette has faded the wheel out. Code waiting on the roulette can poll
	/// RouletteHasStopped.
	/// </summary>
	private bool rouletteHasStopped = false;

	// instance
	protected static NewQuestBattleMain instance;
	public bool endLoadingAfterInitView = true;
	public Models.User user;
	public QuestBattle battle;

	public QuestBattleResourceManager resourceManager;

	/// <summary>
	/// Action object for currentState. OnUpdate replaces it each time a state ends and the next one
	/// begins.
	/// </summary>
	public QuestBattleSceneStateActionBase sceneStateAction;
	public QuestBattleSceneState currentState;

	/// <summary>
	/// Gate opened by StartSceneStateAction; until it is true, OnUpdate does nothing.
	/// </summary>
	public bool startSceneStateAction;
	/// <summary>
	/// False means the action for currentState has not been created yet. OnUpdate sets it to true
	/// when it starts that action and back to false when the action ends.
	/// </summary>
	public bool endInitSceneStateAction;


	/// <summary>
	/// Found lazily with FindObjectOfType on first use and cached. If no such object is in the
	/// scene, it logs an error and returns null, and the search repeats on the next access.
	/// </summary>
	public static NewQuestBattleMain Instance {
		get {
			if (instance == null) {
				instance = (NewQuestBattleMain)FindObjectOfType (typeof(NewQuestBattleMain));
				if (instance == null) {
					Logger.LogError("NewQuestBattleMain Instance Error");
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// バトル起動直後の処理
	/// </summary>
	public void Awake ()
	{
		// Fresh lists replace whatever the inspector held for these fields. go_MainButtons,
		// go_LeaderSkillInfos and both secret box lists are not reset here and keep their
		// inspector contents.
		go_OwnUnits = new List<GameObject> ();
		go_EnemyUnits = new List<GameObject> ();
		go_DroppedObjects = new List<GameObject> ();
		go_DroppedCards = new List<GameObject> ();
		go_DroppedBoxes = new List<GameObject> ();
		go_DroppedBoxEnemies = new List<GameObject> ();
		SkillCutinUnitStatuses = new List<UnitStatus> ();
		ShowDeadEndUnit = new List<UnitObject> ();

		// The overlay starts visible to cover the screen while loading; ShowBattleStart fades it
		// out.
		go_BattleOverlay.SetActive (true);
	}

	/// <summary>
	/// Meaningful only after SpinTheRouletteWheel has run; before that it is false.
	/// </summary>
	public bool EnemiesAttackFirst
	{
		get { return enemiesAttackFirst; }
	}

	public bool RouletteHasStopped
	{
		get { return rouletteHasStopped; }
	}

	/*
	 * 旧環境のビルドでは、Random.Range()を使用すると、必ず最初がtrueになるため、
	 * ビットカウントでコイントスを行う。
	 */
	private bool FlipACoin()
	{
		int tossResult = Utility.G.Instance.RND.Next();
		// Parallel bit count: each step adds neighbouring groups of bits (first pairs, then
		// nibbles, bytes, 16-bit halves and finally the whole word), leaving the number of set
		// bits in tossResult.
		tossResult = (tossResult & 0x55555555) + ((tossResult >> 1) & 0x55555555);
		tossResult = (tossResult & 0x33333333) + ((tossResult >> 2) & 0x33333333);
		tossResult = (tossResult & 0x0f0f0f0f) + ((tossResult >> 4) & 0x0f0f0f0f);
		tossResult = (tossResult & 0x00ff00ff) + ((tossResult >> 8) & 0x00ff00ff);
		tossResult = (tossResult & 0x0000ffff) + ((tossResult >> 16) & 0x0000ffff);
		// An even bit count gives true. Example: a random value of 6 (binary 110) becomes 5 after
		// the first step and 2 after the second, and stays 2 through the rest; 2 is even, so the
		// result is true.
		return (tossResult & 0x01) == 0;
	}

	//ルーレットを回す
	public void SpinTheRouletteWheel()
	{
		// The wheel is shown and the attack order is decided up front. The animation that follows
		// only rotates the hand to match enemiesAttackFirst.
		go_roulette.SetActive(true);

		enemiesAttackFirst = FlipACoin();

		TweenAlpha tweenAlpha = go_roulette.GetComponent<TweenAlpha>();
		if(tweenAlpha == null)
		{
			tweenAlpha = go_roulette.AddComponent<TweenAlpha>();
		}
		// Fades the wheel in from 0 to 1 over half a second. When the tween finishes, it calls
		// DoSpinTheRouletteWheel by name on this object through callWhenFinished and
		// eventReceiver.
		TweenAlpha.Begin(go_roulette, 0.5f, 1f);
		tweenAlpha.alpha = 0;
		tweenAlpha.from = 0;
		tweenAlpha.to = 1;
		tweenAlpha.callWhenFinished = "DoSpinTheRouletteWheel";
		tweenAlpha.eventReceiver = gameObject;
	}

	public void DoSpinTheRouletteWheel()
	{
		// The hand spins three full turns (1080 degrees) and stops on the side picked by the coin.
		// That is 1170 degrees, resting at 90, when enemies go first, otherwise 1350, resting at
		// 270.
		float finalRotateValue = 1080f;
		if(enemiesAttackFirst)
		{
			finalRotateValue += 90f;
		}
		else
		{
			finalRotateValue += 270f;
		}
		// iTween animates a plain number from 0 to the final angle over one second with an
		// ease-out. It feeds each value to UpdateRouletteHandler and calls StopRoulette at the
		// end.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", 0.0f,
			"to", finalRotateValue,
			"time", 1f,
			"easetype", iTween.EaseType.easeOutQuad,
			"onupdatetarget", this.gameObject,
			"onupdate", "UpdateRouletteHandler",
			"oncompletetarget", this.gameObject,
			"oncomplete", "StopRoulette"
		));
	}

	public void UpdateRouletteHandler(float value)
	{
		// The value is applied as an absolute Z rotation, so values past 360 wrap: 1170 shows the
		// same angle as 90.
		Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, value);
		go_roulette_hand.transform.localRotation = rotation;
	}

	//ルーレットを止める
	public void StopRoulette()
	{
		// iTween calls this by name, so the timed fade-out is handed to a coroutine here.
		StartCoroutine(EndRoulette());
	}

	public IEnumerator EndRoulette()
	{
		// A short pause on the result, then the wheel grows to 1.5x while fading out over 0.75 s.
		// The wait matches the tween length, so the wheel is deactivated only after it has faded.
		yield return new WaitForSeconds(0.25f);

		TweenScale.Begin(go_roulette, 0.75f, new Vector3(1.5f, 1.5f, 1.0f));
		TweenAlpha.Begin(go_roulette, 0.75f, 0f);
		yield return new WaitForSeconds(0.75f);
		go_roulette.SetActive(false);

		// Set after the wheel is deactivated, so anything polling RouletteHasStopped sees the
		// wheel already gone.
		rouletteHasStopped = true;

		yield return null;
	}
	
	public override void AfterInit ()
	{
		// Order matters. SetupQuestBattleData reads user and battle, the state must be Loading
		// before the first OnUpdate builds an action, and StartSceneStateAction opens the OnUpdate
		// gate last.
		this.user = Models.User.GetInstance ();
		this.battle = QuestBattle.GetInstance ();

		this.SetupQuestBattleData ();

		this.currentState = QuestBattleSceneState.Loading;

		StartSceneStateAction ();
	}

	public void ValidateBattle ()
	{
		// Collects every missing piece before throwing, so one exception lists both a missing
		// quest and a missing deck.
		string errorMessage = string.Empty;

		if (this.battle.quest == null) {
			errorMessage += "this.battle.quest == null!\n";
		}

		if (this.battle.udeck == null) {
			errorMessage += "this.battle.udeck == null!\n";
		}

		if (errorMessage != string.Empty) {
			Logger.Log (errorMessage);
			throw new ArgumentException (errorMessage);
		}
		
	}

	public void SetupQuestBattleData ()
	{
		// The stage log stored under QuestStageLog takes priority, with the user's current stage
		// status as the fallback. With neither, only the deck, item deck and user fields below get
		// filled.
		QuestStageLogStructure log = Utility.G.Instance.Storage.Get ("QuestStageLog") as Models.QuestStageLogStructure;
		if (log == null){
			log = user.St.CurrentStageStatus;
		}

		if (log != null) {
			battle.quest = QuestStructure.Get (log.QuestKey);

			// A quest key unknown to QuestStructure is retried as a raid battle when the user has
			// raid data and the log names a raid key. The raid battle supplies the quest, the
			// attack points come from the log, and raid damage starts at zero.
			if(battle.quest == null && user.St.RaidBoss != null)
			{
				if(!string.IsNullOrEmpty(log.RaidBbKey))
				{
					RaidBossBattleStructure raidBb = user.St.RaidBoss.GetRaidBb(log.RaidBbKey);
					if(raidBb != null)
					{
						battle.RaidBb = raidBb;
						battle.quest = raidBb.Quest;
						battle.UseAttackPt = log.UseAttackPt;
						battle.RaidBbDamage = 0;
					}
				}
			}

			battle.udeck = user.St.GetDeck (log.SelectDeckKey);
			// Helper lookup falls through three sources: friends, then the helper list, then the
			// helper user saved in the log. That last one also takes its friend flag from the log.
			battle.helper = user.St.GetFriend (log.HelpUserKey);
			if (battle.helper == null){
				battle.helper = user.St.GetHelper (log.HelpUserKey);
			}
			if (battle.helper == null){
				battle.helper = log.HelperUser;
				if (battle.helper != null){
					battle.helper.IsFriend = log.HelperIsFriend;
				}
			}
			battle.stageIndex = log.StageIndex;
		}

		// PvPの場合は自分のパーティ情報を表示しない
		if (battle.quest != null && battle.quest.QuestType == "pvp") {
			// For PvP, the selected opponent's deck, when one is stored, becomes the current
			// enemy's cards.
			Models.PvPCacheDataOpponentStructure opponent = Utility.G.Instance.Storage.Get ("PvPSelectedOpponent") as Models.PvPCacheDataOpponentStructure;
			if (opponent != null) {
				battle.CurrentEnemy.EnemyCards = opponent.DeckUcards;
			}
		}

		// These are set whether or not a log was found.
		battle.user = user.St;
		battle.uideck = user.St.GetItemDeck ();

		// 直接habitatのような URL スキーマを使って Battle 画面に来た場合は
		// 選択中のデッキをセットする
		if (battle.udeck == null) {
			// Without a deck from the log, the user's current deck is used.
			battle.udeck = user.St.GetCurrentDeck (false);
		}

		if (log != null && log.IsFirstTime) {
			battle.SetAsFirstTime ();
		}

		// InitData runs after all fields above are set, including the first-time flag.
		battle.InitData ();

		// With no quest, the scene switches to QuestIndex; AfterInit still continues after this
		// returns.
		if (battle.quest == null) {
			StartCoroutine (ChangeScene ("QuestIndex"));
			return;
		}
	}

	/// <summary>
	/// クエストシーンのアクションを開始する
	/// </summary>
	public void StartSceneStateAction ()
	{
		startSceneStateAction = true;
		// Tracking events are sent only when both quest and current stage exist; the flag is set
		// either way.
		if (battle.quest != null && battle.currentStage != null) {
			FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "スタートLOG", "Quest:" + battle.quest.Key () + " - Stage:" + battle.currentStage.Key (), null, 0);
			FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "スタートLOG2", "Quest:" + battle.quest.Key (), "Stage:" + battle.currentStage.Key (), 0);
		}
	}

	/// <summary>
	/// 現在表示しているシーンのステートを取得する
	/// </summary>
	public QuestBattleSceneStateActionBase GetCurrentSceneStateAction ()
	{
		return GetSceneStateAction (currentState);
	}

	/// <summary>
	/// 指定したステイトに対応する処理を取得
	/// </summary>
	public QuestBattleSceneStateActionBase GetSceneStateAction (QuestBattleSceneState state)
	{
		// Lookup goes through the static factory on QuestBattleSceneStateActionBase with this
		// scene passed in; OnUpdate guards against a null result.
		return QuestBattleSceneStateActionBase.GetCurrentSceneStateAction (state, this);
	}

	/// <summary>
	/// バトル中の状態遷移を実行
	/// </summary>
	public override void OnUpdate ()
	{
		// 最初のアクションまでは OnUpdate でスルー
		if (startSceneStateAction == false)
			return;

		// ステートに対応した初期処理を最初の1回だけ実行
		if (endInitSceneStateAction == false) {
			// First call for a state: create its action once and run its Start as a coroutine.
			endInitSceneStateAction = true;

			sceneStateAction = GetCurrentSceneStateAction ();
			if (sceneStateAction != null) {
				StartCoroutine (sceneStateAction.Start ());
			}
		} else {
			// Later calls poll IsEnd. When the action is done, OnEnd runs, the flag is cleared and
			// the next state is taken, so the following call builds that state's action. A null
			// action is never polled, so its state does not advance.
			if (sceneStateAction != null && sceneStateAction.IsEnd ()) {
				sceneStateAction.OnEnd ();
				endInitSceneStateAction = false;
				currentState = sceneStateAction.GetNextState ();
			}
		}
	}

	/// <summary>
	/// ユニットに対応するオブジェクトを返す
	/// </summary>
	public GameObject GetUnitGo (UnitStatus unitStatus)
	{
		// The index is used directly on the player or enemy list, so it must be within range of
		// the matching list.
		if (unitStatus.IsPlayerUnit) {
			return go_OwnUnits [unitStatus.index];
		}

		return go_EnemyUnits [unitStatus.index];
	}

	/// <summary>
	/// ユニットStatusに対応するUnitObjectを返す
	/// </summary>
	public UnitObject GetUnitObject (UnitStatus unitStatus)
	{
		GameObject go = GetUnitGo (unitStatus);
		return go.GetComponent <UnitObject> ();
	}

	/// <summary>
	/// ユニットStatusリストに対応するUnitObjectリストを返す
	/// </summary>
	public List<UnitObject> GetUnitObjects (List<UnitStatus> unitStatuses)
	{
		// Keeps the input order; an empty input gives an empty list.
		List<UnitObject> unitObjects = new List<UnitObject> ();
		if (unitStatuses.Count == 0) {
			return unitObjects;
		}

		for (int count = 0; count < unitStatuses.Count; count++) {
			unitObjects.Add (GetUnitObject (unitStatuses [count]));
		}
		return unitObjects;
	}

	/// <summary>
	/// メインボタンオブジェクトを返す
	/// </summary>
	public GameObject GetMainButtonGo (UnitStatus unitStatus)
	{
		// Looked up by deckPosition, matching the slot layout of go_MainButtons.
		return go_MainButtons [unitStatus.deckPosition];
	}

	/// <summary>
	/// メインボタンのMainButtonObjectを返す
	/// </summary>
	public MainButtonObject GetMainButtonObject (UnitStatus unitStatus)
	{
		// Enemy units have no main button, so null is returned for them.
		if (!unitStatus.IsPlayerUnit) {
			return null;
		}

		GameObject go = GetMainButtonGo (unitStatus);
		return go.GetComponent <MainButtonObject> ();
	}

	/// <summary>
	/// エネミーオブジェクトをすべて消す
	/// </summary>
	public void ClearEnemyUnits ()
	{
		// Destroy takes effect after the current update loop. The list is cleared at once, so
		// nothing later in this frame indexes into it.
		for (int count = 0; count < go_EnemyUnits.Count; count++) {
			Destroy (go_EnemyUnits [count]);
		}
		go_EnemyUnits.Clear ();
	}

	/// <summary>
	/// 所持ユニットオブジェクトをすべて消す
	/// </summary>
	public void ClearOwnUnits ()
	{
		for (int count = 0; count < go_OwnUnits.Count; count++) {
			Destroy (go_OwnUnits [count]);
		}
		go_OwnUnits.Clear ();
	}

	/// <summary>
	/// ドロップオブジェクト保持オブジェクトをすべて消す
	/// </summary>
	public void ClearDropsParents ()
	{
		// Drop parents are found by tag, so this reaches every active object tagged Drops, not
		// only those still referenced by units or boxes.
		GameObject[] drops = GameObject.FindGameObjectsWithTag ("Drops");
		for (int count = 0; count < drops.Length; count++) {
			Destroy (drops [count]);
		}
	}

	/// <summary>
	/// シーンの初期化
	/// </summary>
	public void InitView ()
	{
		// Builds the screen in this order. ShowBattleStart starts last, so the overlay fades only
		// after every part is set up.
		CheckBattleBGM ();
		ShowBackground ();
		ShowMainButtons ();
		SetupHeaderArea ();
		InitItemMenu ();
		InitGlobalMenu ();
		InitContinueMenue ();
		InitBlockingCombo ();
		InitNextBattle ();
		InitTargetEnemyGauge ();
		InitHelpGaugeButton ();
		InitMagiaBreakGauge ();
		InitSkipButton ();
		InitNextTurnButton ();
		InitEnemySkillWindow ();
		InitLeaderSkillPopup ();
		InitUserQuestHistory ();

		StartCoroutine (ShowBattleStart ());

	}

	/// <summary>
	/// バトルのBGMをチェーンジする
	/// </summary>
	public void CheckBattleBGM ()
	{
		// Music changes only for the last enemy of a stage that names a special BGM.
		if (!battle.IsLastEnemy)
			return;

		if (string.IsNullOrEmpty (battle.currentStage.SpecialBGMName))
			return;

		StartCoroutine (SoundManager.Instance.FadeInBGM (battle.currentStage.SpecialBGMName));
	}

	/// <summary>
	/// バトルマップを表示する
	/// </summary>
	public void ShowBackground ()
	{
		// The background texture is stretched to 320 by 320 units and pushed to z 1000, behind the
		// rest of the battle area.
		GameObject go_ImageContainer = go_BattleArea.transform.FindChild ("BackgroundBox/Image").gameObject;
		SetUITexture (go_ImageContainer, resourceManager.GetTexture (battle.currentStage.BgImageAbInfoKey));
		Transform t = go_ImageContainer.transform;
		t.localScale = new Vector3 (320, 320, 1.0f);
		t.localPosition = new Vector3 (0.0f, 80.0f, 1000);

		// Raid battles with more than 2 attack points get the raid assault effect; otherwise the
		// stage's own effect prefab is used, and with no prefab key nothing is added. Example:
		// UseAttackPt 3 picks the raid effect even when the stage has its own key.
		if (this.battle.UseAttackPt <= 2 && battle.currentStage.BackgroundEffectPrefabKey == null)
			return;
		GameObject go_FieldEffect = null;
		if (this.battle.UseAttackPt > 2) {
			go_FieldEffect = (GameObject)Instantiate (resourceManager.GetPrefab ("FieldEffect/RaidAssaultEffect"));
		} else {
			go_FieldEffect = (GameObject)Instantiate (resourceManager.GetPrefab (battle.currentStage.BackgroundEffectPrefabKey));
		}
		go_FieldEffect.transform.parent = go_BattleArea.transform;
		go_FieldEffect.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);
		go_FieldEffect.transform.localPosition = new Vector3 (0.0f, 0.0f, 500.0f);
		// Named BgEffect so special actions and BackGroundEffetcView find it by name. Its
		// visibility follows the background effect option.
		go_FieldEffect.transform.name = "BgEffect";

		Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
		if (BgEffect != null) {
			BgEffect.gameObject.SetActive (EnviromentOption.GetInstance ().BackEffectActive);
		}
	}

	/// <summary>
	/// メインボタンにカードを設定する
	/// </summary>
	public void ShowMainButtons ()
	{
		// とりあえず全て非表示、ブランク表示にしておく
		for (int count = 0; count < go_MainButtons.Count; count++) {
			// First pass resets every slot to hidden with the blank image on.
			GameObject go = go_MainButtons [count];
			MainButtonObject mainButton = go.GetComponent <MainButtonObject> ();
			mainButton.go_BlankImage.SetActive (true);
			go.SetActive (false);
		}

		// 所持ユニットが存在するポジションのみカードを表示する
		for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
			// Second pass shows only slots that hold a unit. Example: five slots with units at
			// deck positions 0 and 2 leave slots 1, 3 and 4 hidden. Buttons start disabled.
			UnitStatus unitStatus = battle.OwnUnitStatuses [count];
			GameObject go = go_MainButtons [unitStatus.deckPosition];
			go.SetActive (true);
			MainButtonObject mainButton = go.GetComponent <MainButtonObject> ();
			mainButton.go_BlankImage.SetActive (false);
			mainButton.Init (unitStatus);
			mainButton.UpdateView ();
			mainButton.DisableButton ();
		}
	}

	/// <summary>
	/// 対象エネミーのHPゲージを初期化
	/// </summary>
	public void InitTargetEnemyGauge ()
	{
		GameObject go = go_ButtonArea.transform.FindChild ("EnemyGauge").gameObject;
		TargetEnemyGauge enemyGauge = go.GetComponent <TargetEnemyGauge> ();
		UnitStatus unitStatus = battle.GetTargetEnemy ();
		enemyGauge.Init (unitStatus);
	}

	/// <summary>
	/// ヘルプボタンを初期化
	/// </summary>
	public void InitHelpGaugeButton ()
	{
		GameObject buttonGauge = go_ButtonArea.transform.FindChild ("EnemyGauge/ButtonGauge").gameObject;
		// Binds the gauge's click to ToggleHelpImage by method name.
		this.SetButtonEvent (buttonGauge, "OnClick", this.gameObject, "ToggleHelpImage");
	}

	/// <summary>
	/// リーダースキルゲージを初期化
	/// </summary>
	public void InitMagiaBreakGauge ()
	{
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		MagiaBreakGauge magiaBreakGauge = go.GetComponent <MagiaBreakGauge> ();
		magiaBreakGauge.Init ();
	}

	/// <summary>
	/// スキップ表示モードボタンを初期化
	/// </summary>
	public void InitSkipButton ()
	{
		SkipButton skipButton = go_SkipButton.GetComponent <SkipButton> ();
		skipButton.Init ();
	}

	/// <summary>
	/// ターンスキップボタンを初期化
	/// </summary>
	public void InitNextTurnButton ()
	{
		SetButtonEvent (go_NextTurnButton, "OnClick", this.gameObject, "OnClickNextTurn");
	}

	/// <summary>
	/// モンスターのスキル表示を初期化
	/// </summary>
	public void InitEnemySkillWindow ()
	{
		EnemySkillWindow enemySkillWindow = go_EnemySkillArea.GetComponent <EnemySkillWindow> ();
		enemySkillWindow.Init ();
	}

	/// <summary>
	/// モンスター（敵）の発動するスキルを表示する
	/// </summary>
	public void ShowEnemySkillWindow (Models.UserCardSkillStructure uskill)
	{
		// Runs the window's appear animation as a coroutine; CloseEnemySkillWindow closes the same
		// component.
		EnemySkillWindow enemySkillWindow = go_EnemySkillArea.GetComponent <EnemySkillWindow> ();
		StartCoroutine (enemySkillWindow.Appear (uskill));
	}

	/// <summary>
	/// モンスター（敵）の発動するスキルを表示を閉じる
	/// </summary>
	public void CloseEnemySkillWindow ()
	{
		EnemySkillWindow enemySkillWindow = go_EnemySkillArea.GetComponent <EnemySkillWindow> ();
		StartCoroutine (enemySkillWindow.Close ());
	}

	public void InitLeaderSkillPopup ()
	{
		GameObject go_parent;

		// The close button and each info button are wired by method name.
		go_parent = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		this.SetButtonEvent (go_parent, "OnClick", this.gameObject, "CloseLeaderSkillPopup");

		// Counts from 1 so the names become OnClickLeaderSkill1 and OnClickLeaderSkill2, which
		// call StartLeaderSkill with 0 and 1.
		for (int nLp = 1; nLp <= go_LeaderSkillInfos.Count; nLp++) {
			go_parent = go_LeaderSkillInfos [nLp - 1].transform.FindChild ("Button").gameObject;
			this.SetButtonEvent (go_parent, "OnClick", this.gameObject, "OnClickLeaderSkill" + nLp);
		}
	}

	/// <summary>
	/// バトル開始演出
	/// </summary>
	public IEnumerator ShowBattleStart ()
	{
		// ブラックアウトのフェードアウト
		TweenAlpha tween = TweenAlpha.Begin (go_BattleOverlay, 0.4f, 0.0f);
		// The overlay fades from 1 to 0 in 0.4 s. Waiting 0.5 s lets the tween finish before the
		// overlay is turned off.
		tween.from = 1.0f;
		yield return new WaitForSeconds (0.5f);
		go_BattleOverlay.SetActive (false);

		GameObject battleStart = null;
		// Raid battles get their own start animation; the instance is not destroyed here.
		if (this.battle.IsRaidBb) {
			battleStart = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/BattleStartRaid"));
		} else {
			battleStart = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/BattleStart"));
		}
		battleStart.transform.parent = go_BattleArea.transform;
		battleStart.transform.localScale = new Vector3 (0.5f, 0.5f, 1.0f);
		battleStart.transform.localPosition = new Vector3 (0.0f, 110.0f, -500.0f);
	}

	/// <summary>
	/// 報酬オブジェクトを出現させる
	/// </summary>
	public void AppearDroppedObject (DroppedObjectStructure droppedObjectSt, DroppedTreasureBox treasureBox)
	{
		// 親オブジェクトを生成
		if (treasureBox.go_DropsParent == null) {
			// The drops parent is created once per box and reused for later drops from it.
			GameObject go = CreateDropsParent ();
			treasureBox.go_DropsParent = go;
		}

		// Box drops always ask for 10 copies and pass no unit object.
		StartCoroutine (_AppearDroppedObject (droppedObjectSt, treasureBox.transform, treasureBox.go_DropsParent.transform, 10, null));
	}

	/// <summary>
	/// 報酬オブジェクトを出現させる
	/// </summary>
	public void AppearDroppedObject (DroppedObjectStructure droppedObjectSt, UnitObject targetUnitObject, ActionLog actionLog)
	{
		// 親オブジェクトを生成
		if (targetUnitObject.go_DropsParent == null) {
			GameObject go = CreateDropsParent ();
			targetUnitObject.go_DropsParent = go;
		}

		// Copy count depends on the attack. Skills and leader skills pass 1 - Range(0, 2), which
		// is 1 or 0; other attacks pass 1 + Range(0, 3), which is 1 to 3, since the integer Range
		// excludes its upper bound.
		int duplicate = 0;
		if (actionLog.IsSkill || actionLog.IsLeaderSkill) {
			duplicate =  1 - UnityEngine.Random.Range (0, 2);
		}	else {
			 duplicate = 1 + UnityEngine.Random.Range (0, 3);
		}

		// Missed attacks spawn nothing, though the drops parent above has already been created.
		if(!actionLog.IsMissAttack)
			StartCoroutine (_AppearDroppedObject (droppedObjectSt, targetUnitObject.transform, targetUnitObject.go_DropsParent.transform, duplicate, targetUnitObject));
	}

	/// <summary>
	/// 報酬アイテムを出現させる
	/// </summary>
	public IEnumerator _AppearDroppedObject (DroppedObjectStructure droppedObjectSt, Transform targetTransform, Transform parentTransform, int duplicate, UnitObject targetUnitObject)
	{
		List<DroppedObjectStructure> drops = droppedObjectSt.Duplicate (duplicate);

		// A missing target ends the coroutine before anything is spawned.
		if (targetTransform == null) {
			yield break;
		}
		
		for (int count = 0; count < drops.Count; count++) {
			GameObject go = CreateDropObject (drops [count]);
			// CreateDropObject returns null for unknown reward types and for hearts and mp over
			// the cap; those copies are skipped.
			if (go == null) {
				continue;
			}

			DroppedObject droppedObject = go.GetComponent <DroppedObject> ();
			// The reward type comes from the original structure, not from each copy.
			string dropType = droppedObjectSt.GetRewardType ();
			droppedObject.Init (drops [count], parentTransform, dropType);
			StartCoroutine (droppedObject.Appear (targetTransform, targetUnitObject));
			// Each added object raises go_DroppedObjects.Count, which the caps in CreateDropObject
			// read for the next copy.
			this.go_DroppedObjects.Add (go);
			// ちょっと間隔をずらす
			yield return new WaitForSeconds (0.01f);
		}
	}

	/// <summary>
	/// 報酬オブジェクト親オブジェクトを出力する
	/// </summary>
	public GameObject CreateDropsParent ()
	{
		GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/Drops"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (1f, 1f, 1f);
		return go;
	}

	/// <summary>
	/// 報酬オブジェクトを出力する
	/// </summary>
	public GameObject CreateDropObject (DroppedObjectStructure droppedObjectSt)
	{
		GameObject go = null;
		// Caps come from battleCond and are compared with the drops currently on screen.
		int MaxDropObjectCount = this.battle.battleCond.MaxDropObjectCount;
		int MaxDropGoldCount = this.battle.battleCond.MaxDropGoldCount;

		// Gold is always spawned from its pool. Its image child is switched on only while
		// go_DroppedObjects.Count is at most MaxDropObjectCount and DroppedGoldCount is below
		// MaxDropGoldCount; the gold counter rises either way.
		if (droppedObjectSt.GetRewardType () == "gold") {
			GameObject prefab = resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropGold");
			prefab.GetComponent<DroppedGold> ().CreatePool ();
			DroppedGold drop = prefab.GetComponent<DroppedGold> ().Spawn ();
			go = drop.gameObject;

			if (go_DroppedObjects.Count <= MaxDropObjectCount && DroppedGoldCount < MaxDropGoldCount) {
				go.transform.FindChild ("image").gameObject.SetActive (true);
			}

			this.DroppedGoldCount++;
		} else if (droppedObjectSt.GetRewardType () == "heart") {
			// Hearts and mp are refused once the on-screen count exceeds the cap. Example: with a
			// cap of 20, a count of 20 still spawns one, while a count of 21 returns null.
			if (go_DroppedObjects.Count > MaxDropObjectCount) {
				return go;
			}

			GameObject prefab = resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropHeart");
			prefab.GetComponent<DroppedHeart> ().CreatePool ();
			DroppedHeart drop = prefab.GetComponent<DroppedHeart> ().Spawn ();
			go = drop.gameObject;
		} else if (droppedObjectSt.GetRewardType () == "mp") {
			if (go_DroppedObjects.Count > MaxDropObjectCount) {
				return go;
			}

			GameObject prefab = resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropMp");
			prefab.GetComponent<DroppedMp> ().CreatePool ();
			DroppedMp drop = prefab.GetComponent<DroppedMp> ().Spawn ();
			go = drop.gameObject;
		} else if (droppedObjectSt.GetRewardType () == "item") {
			GameObject prefab = resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropItem");
			prefab.GetComponent<DroppedItem> ().CreatePool ();
			DroppedItem drop = prefab.GetComponent<DroppedItem> ().Spawn ();
			go = drop.gameObject;
		}

		// Any other reward type leaves go null.
		return go;
	}

	/// <summary>
	/// ドロップカードを出力する
	/// </summary>
	public void AppearDroppedCard (Models.UserCardStructure ucard, Transform targetTransform)
	{
		// Cards, treasure boxes and enemy boxes are instantiated fresh rather than taken from a
		// pool, and the clear methods destroy them.
		GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropCard"));
		DroppedCard dropCards = go.GetComponent <DroppedCard> ();
		dropCards.Init (ucard, go_BattleArea.transform);
		StartCoroutine (dropCards.Appear (targetTransform));
		this.go_DroppedCards.Add (go);
	}

	/// <summary>
	/// 報酬ガチャBOXを出力する
	/// </summary>
	public void AppearDroppedTreasureBox (Models.QuestBattleRewardStructure treasureBox, Transform targetTransform, int deckPosition)
	{
		GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropTreasureBox"));
		DroppedTreasureBox dropBox = go.GetComponent <DroppedTreasureBox> ();
		dropBox.Init (treasureBox, go_BattleArea.transform, deckPosition);
		StartCoroutine (dropBox.Appear (targetTransform));
		this.go_DroppedBoxes.Add (go);
	}

	/// <summary>
	/// エネミー側報酬ガチャBOXを出力する
	/// </summary>
	public void AppearDroppedTreasureBoxEnemy (Models.EnemyCardStructure enemyCard, Transform targetTransform, int deckPosition)
	{
		GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropTreasureBoxEnemy"));
		DroppedTreasureBoxEnemy dropBox = go.GetComponent <DroppedTreasureBoxEnemy> ();
		dropBox.Init (enemyCard, go_BattleArea.transform, deckPosition);
		StartCoroutine (dropBox.Appear (targetTransform));
		this.go_DroppedBoxEnemies.Add (go);
	}

	/// <summary>
	/// シークレット（ゲットチャンス）ボックスを出力する
	/// </summary>
	public void AppearDroppedSecretTreasureBox (int secretBoxIndex, Transform targetTransform)
	{
		GameObject go = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/DropItem/DropSecretTreasureBox"));
		DroppedSecretTreasureBox dropSecretBox = go.GetComponent <DroppedSecretTreasureBox> ();
		// Added to the all-boxes list before Init, so the number passed is this box's 1-based
		// position: the first box gets 1.
		go_DroppedAllSecretBoxes.Add (go);
		dropSecretBox.Init (secretBoxIndex, go_DroppedAllSecretBoxes.Count, go_BattleArea.transform);
		StartCoroutine (dropSecretBox.Appear (targetTransform));
		// go_DroppedSecretBoxes holds only the current boxes and is emptied by
		// ClearDroppedObjects.
		this.go_DroppedSecretBoxes.Add (go);
	}

	/// <summary>
	/// ドロップアイテム数を取得
	/// </summary>
	public int DroppedObjectCount {
		get {
			// Counts pooled drops, cards and current secret boxes; treasure boxes are counted
			// separately in DroppedTreasureBoxCount.
			int count = 0;
			count += this.go_DroppedObjects.Count;
			count += this.go_DroppedCards.Count;
			count += this.go_DroppedSecretBoxes.Count;
			return count;
		}
	}

	/// <summary>
	/// ドロップアイテム数を取得
	/// </summary>
	public int DroppedTreasureBoxCount {
		get {
			int count = 0;
			count += this.go_DroppedBoxes.Count;
			count += this.go_DroppedBoxEnemies.Count;
			return count;
		}
	}

	/// <summary>
	/// ドロップオブジェクトをすべて消す
	/// </summary>
	public void ClearDroppedObjects ()
	{
		// Pooled drops are recycled and reset rather than destroyed; cards are destroyed.
		for (int count = 0; count < go_DroppedObjects.Count; count++) {
			DroppedObject droppedObject = go_DroppedObjects [count].GetComponent <DroppedObject> ();
			droppedObject.ProcessRecycle ();
			droppedObject.Reset ();
		}
		for (int count = 0; count < go_DroppedCards.Count; count++) {
			Destroy (go_DroppedCards [count]);
		}
		go_DroppedObjects.Clear ();
		go_DroppedCards.Clear ();
		// Secret box references are dropped from the list without destroying the objects.
		go_DroppedSecretBoxes.Clear ();

		// Resetting the gold counter restarts the MaxDropGoldCount cap for the next batch.
		this.DroppedGoldCount = 0;
	}

	/// <summary>
	/// ドロップオブジェクトをすべて消す
	/// </summary>
	public void ClearDroppedTreasureBoxes ()
	{
		// Treasure boxes of both sides are destroyed and their lists emptied.
		for (int count = 0; count < go_DroppedBoxes.Count; count++) {
			Destroy (go_DroppedBoxes [count]);
		}
		for (int count = 0; count < go_DroppedBoxEnemies.Count; count++) {
			Destroy (go_DroppedBoxEnemies [count]);
		}
		go_DroppedBoxes.Clear ();
		go_DroppedBoxEnemies.Clear ();
	}
	
	
	/// <summary>
	/// helpボタン開閉
	/// </summary>
	public IEnumerator ToggleHelpImage ()
	{
		GameObject go_button = go_ButtonArea.transform.FindChild ("EnemyGauge/ButtonGauge").gameObject;
		GameObject go_help = go_button.transform.FindChild ("Help").gameObject;
		GameObject go_arrow = go_button.transform.FindChild ("Arrow").gameObject;
		
		// The collider stays off for the length of the animation, so repeated taps cannot start
		// overlapping toggles.
		go_button.GetComponent <BoxCollider> ().enabled = false;
		TweenAlpha tween = go_help.GetComponent <TweenAlpha> ();
		// A leftover alpha tween is removed first. Unity's null check on a destroyed component
		// turns true once destruction completes, so the loop waits for that before new tweens
		// start.
		if (tween != null) {
			Destroy (tween);
		}
		while (tween != null) {
			yield return null;
		}
	
		// Visible help slides to y 0 while fading out and is deactivated after the 0.3 s tween.
		// Hidden help is activated, faded in from 0 and slid to y 47.
		if (go_help.activeSelf == true) {
			TweenAlpha.Begin (go_help, 0.3f, 0.0f);
			iTween.MoveTo (go_help, iTween.Hash ("y", 0, "islocal", true, "time", 0.3f));
			go_arrow.transform.localRotation = new Quaternion (0.0f, 0.0f, 0.0f, 0.0f);
			yield return new WaitForSeconds (0.3f);
			
			go_help.SetActive (false);
		} else {
			tween = TweenAlpha.Begin (go_help, 0.3f, 1.0f);
			tween.from = 0.0f;
			go_arrow.transform.localRotation = new Quaternion (0.0f, 0.0f, 180.0f, 0.0f);
			go_help.SetActive (true);
			iTween.MoveTo (go_help, iTween.Hash ("y", 47, "islocal", true, "time", 0.3f));
			yield return new WaitForSeconds (0.3f);
		}
		go_button.GetComponent <BoxCollider> ().enabled = true;

		// Reads activeSelf after the animation, so the stored flag and the enemy mini gauges match
		// what is on screen.
		this.battle.isShowHelpImage = go_help.activeSelf;
		this.ToggleEnemyUnitsMiniHpGauge (this.battle.isShowHelpImage);
		yield return null;
	}

	/// <summary>
	/// エネミー側のミニHPゲージをすべて表示／非表示
	/// </summary>
	public void ToggleEnemyUnitsMiniHpGauge (bool flg)
	{
		for (int count = 0; count < go_EnemyUnits.Count; count++) {
			UnitObject unitObject = go_EnemyUnits [count].GetComponent <UnitObject> ();
			// Dead enemies are skipped, so their gauges stay as they were.
			if (!unitObject.Structure.IsAlive)
				continue;
			unitObject.ToggleMiniHpGauge (flg);
			unitObject.UpdateMiniHpGauge ();
		}
	}

	/// <summary>
	/// ヘッダーエリアをセットアップ
	/// </summary>
	public void SetupHeaderArea ()
	{
		// オートボタン
		GameObject go = go_HeaderArea.transform.FindChild ("ButtonAuto").gameObject;
		GameObject go_image = go.transform.FindChild ("Image").gameObject;
		UISprite sprite = go_image.GetComponent <UISprite> ();
		
		this.SetButtonEvent (go, "OnClick", gameObject, "toggleBattleAuto");
		
		// The auto button sprite reflects the current auto flag at setup.
		if (battle.isAutoBattle == false) {
			sprite.spriteName = "QuestBattle_BtnAuto";
		} else {
			sprite.spriteName = "QuestBattle_BtnAuto_ON";
		}
		
		// スキップボタン
		go = go_HeaderArea.transform.FindChild ("ButtonSkip").gameObject;
		this.SetButtonEvent (go, "OnClick", this.gameObject, "OnClickTurnSkip");

		// アイテムボタン（注意：ボタンは左端に位置しているが実際は右から始まっているように見える）
		go = go_HeaderArea.transform.FindChild ("ButtonItem").gameObject;
		this.SetButtonEvent (go, "OnClick", this.gameObject, "showItemMenu");
		// Item and menu buttons are pushed up out of view immediately at setup; enableItemMenuBtn
		// and enableGlobalMenuBtn bring them back.
		StartCoroutine (disableItemMenuBtn (true));
		
		// メニューボタン（注意：ボタンは左端に位置しているが実際は右から始まっているように見える）
		go = go_HeaderArea.transform.FindChild ("ButtonMenu").gameObject;
		this.SetButtonEvent (go, "OnClick", this.gameObject, "showGlobalMenu");
		StartCoroutine (disableGlobalMenuBtn (true));
		
		// ゴールドボタン
		go = go_HeaderArea.transform.FindChild ("GetGold").gameObject;
		// Gold, item and card counters in the header are initialised here.
		GatheredGold gatheredGold = go.GetComponent <GatheredGold> ();
		gatheredGold.Init ();
		
		// レアアイテムボタン
		go = go_HeaderArea.transform.FindChild ("GetItem").gameObject;
		GatheredItem gatheredItem = go.GetComponent <GatheredItem> ();
		gatheredItem.Init ();
		
		// レアカードボタン
		go = go_HeaderArea.transform.FindChild ("GetUnit").gameObject;
		GatheredCard gatheredCard = go.GetComponent <GatheredCard> ();
		gatheredCard.Init ();
	}
	
	/// <summary>
	///  アイテムメニューを初期化
	/// </summary>
	public void InitItemMenu ()
	{
		ItemMenu itemMenu = go_ItemMenuArea.GetComponent <ItemMenu> ();
		itemMenu.Init ();
	}

	/// <summary>
	/// アイテムメニューを表示
	/// </summary>
	public void showItemMenu ()
	{
		ItemMenu itemMenu = go_ItemMenuArea.GetComponent <ItemMenu> ();
		StartCoroutine (itemMenu.Appear ());
	}
	
	/// <summary>
	/// グローバルメニューを初期化
	/// </summary>
	public void InitGlobalMenu ()
	{
		GlobalMenu menu = go_MenuArea.GetComponent <GlobalMenu> ();
		menu.Init ();
	}

	/// <summary>
	/// 次の戦闘へ進むメニューを初期化
	/// </summary>
	public void InitNextBattle ()
	{
		NextBattle nextBattle = go_NextBattleArea.GetComponent <NextBattle> ();
		nextBattle.Init ();
	}

	/// <summary>
	/// グローバルメニューを表示
	/// </summary>
	public void showGlobalMenu ()
	{
		GlobalMenu menu = go_MenuArea.GetComponent <GlobalMenu> ();
		StartCoroutine (menu.Appear ());
	}
	
	/// <summary>
	/// 復活・魔石消費メニューを初期化
	/// </summary>
	public void InitContinueMenue ()
	{
		ContinueMenu menu = go_ContinuMenuArea.GetComponent <ContinueMenu> ();
		menu.Init ();
	}

	/// <summary>
	/// ブロックゲーム開始説明の初期化
	/// </summary>
	public void InitBlockingCombo ()
	{
		BlockingCombo blockingCombo = go_BlockingCombo.GetComponent <BlockingCombo> ();
		blockingCombo.Init ();
	}

	/// <summary>
	/// 復活・魔石消費メニューを表示
	/// </summary>
	public void ShowContinueMenue ()
	{
		ContinueMenu menu = go_ContinuMenuArea.GetComponent <ContinueMenu> ();
		StartCoroutine (menu.Appear ());
	}

	/// <summary>
	/// クエスト履歴初期化
	/// </summary>
	public void InitUserQuestHistory ()
	{
		// The win counter is seeded with the stage's enemy count, and the other counters start at
		// zero. Magia break counts are bumped in StartLeaderSkill and
		// ShowLeaderSkillGameScoreText.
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
	/// ターゲットエネミー変更時のイベント通知
	/// </summary>
	public void InvokeChangeTargetEnemy (bool userSelect)
	{
		// The HP gauge under the enemy is refreshed on every target change, whatever the state.
		UnitStatus targetEnemy = battle.GetTargetEnemy ();
		bool showTargetEnemyIcon = battle.showTargetEnemyIcon;
		
		// 敵HP下のバー表示調整
		GameObject go_parent = go_ButtonArea.transform.FindChild ("EnemyGauge").gameObject;
		TargetEnemyGauge enemyGauge = go_parent.GetComponent <TargetEnemyGauge> ();
		enemyGauge.Init (targetEnemy);
		enemyGauge.UpdateView (userSelect);
		
		// アクションタイムではない場合はなにも処理を行わない
		if (currentState == QuestBattleSceneState.UserAttack) {
			// 敵キャラ上のターゲット枠表示
			for (int count = 0; count < go_EnemyUnits.Count; count++) {
				// Only during UserAttack does the target frame show, and only on the targeted
				// enemy when icons are enabled; every other enemy's frame is hidden.
				UnitObject unitObject = go_EnemyUnits [count].GetComponent <UnitObject> ();
				if (unitObject.Structure == targetEnemy && showTargetEnemyIcon) {
					unitObject.showTargetEnemyIcon (showTargetEnemyIcon);
				} else {
					unitObject.showTargetEnemyIcon (false);
				}
			}
		}
		
		// メインボタン上のアイコン非表示非表示
		for (int count = 0; count < go_MainButtons.Count; count++) {
			MainButtonObject mainButtonObject = go_MainButtons [count].GetComponent <MainButtonObject> ();
			// Slots without a unit are skipped.
			if (mainButtonObject.Structure == null) {
				continue;
			}
			// With no target, or with icons turned off, weakness icons are cleared instead of
			// shown.
			if (targetEnemy == null || !showTargetEnemyIcon) {
				mainButtonObject.clearShowTargetSpeciality ();
				continue;
			}
			// 対象エネミーの弱点属性のアイコン表示
			mainButtonObject.showTargetSpeciality (targetEnemy);
		}
	}
	
	/// <summary>
	/// ターゲットエネミーアイコン非表示を変更時のイベント通知
	/// </summary>
	public void InvokeHideTargetEnemyIcon ()
	{
		// Hides every enemy's target frame regardless of state.
		for (int count = 0; count < go_EnemyUnits.Count; count++) {
			UnitObject unitObject = go_EnemyUnits [count].GetComponent <UnitObject> ();
			unitObject.showTargetEnemyIcon (false);
		}
	}
	
	/// <summary>
	/// リーダースキル選択
	/// </summary>
	public void StartLeaderSkill ()
	{
		// Nothing happens when no unit can use a leader skill.
		List<UnitStatus> haveLeaderSkillUnits = battle.GetHaveLeaderSkillUnits ();
		if (haveLeaderSkillUnits.Count <= 0)
			return;
		
		SoundManager.Instance.PlaySE ("SE010");
		
		ChoiceLeaderSkill ();
	}

	public void CloseLeaderSkillPopup ()
	{
		GameObject Overlay = go_LeaderSkillPopup.transform.FindChild ("Overlay").gameObject;
		GameObject BtnClose = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		GameObject Friend = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoFriend").gameObject;
		GameObject Leader = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoLeader").gameObject;
		GameObject MagiaEffect = go_LeaderSkillPopup.transform.FindChild ("Contents/UItemCompoudEffect2").gameObject;
		
		// All popup buttons are disabled first, so no second choice or close can start while the
		// popup slides away.
		BoxCollider box = go_LeaderSkillInfos [0].transform.FindChild ("Button").GetComponent <BoxCollider> ();
		box.enabled = false;
		box = go_LeaderSkillInfos [1].transform.FindChild ("Button").GetComponent <BoxCollider> ();
		box.enabled = false;
		
		box = BtnClose.GetComponent <BoxCollider> ();
		box.enabled = false;
		
		Vector3 pos;
		// Panels move outward by 300: the friend info from y -118 to -418 and the leader info from
		// 136.2 to 436.2.
		pos = new Vector3 (0f, -118f, 0f);
		pos.y -= 300;
		Friend.transform.localPosition = pos;
		setTweenPosition (Friend, new Vector3 (0f, -118f, 0f), pos, 0.25f);
		pos = new Vector3 (0f, 136.2f, 0f);
		pos.y += 300;
		Leader.transform.localPosition = pos;
		setTweenPosition (Leader, new Vector3 (0f, 136.2f, 0f), pos, 0.25f);
		
		pos = new Vector3 (2.4f, 2.4f, 2.4f);
		// The effect shrinks from 2.4 to zero.
		setTweenScale (MagiaEffect, pos, new Vector3 (0f, 0f, 0f), 0.2f);
		
		TweenAlpha tweenAlpha = Overlay.GetComponent<TweenAlpha> ();
		// An existing overlay tween is restarted from 0.8 to 0; otherwise a new one is made.
		// Either way, toCloseLeaderSkillPopup runs by name when the fade ends.
		if (tweenAlpha) {
			tweenAlpha.enabled = false;
			tweenAlpha.from = 0.8f;
			tweenAlpha.to = 0.0f;
			tweenAlpha.callWhenFinished = "toCloseLeaderSkillPopup";
			tweenAlpha.eventReceiver = gameObject;
			
			tweenAlpha.Reset ();
			tweenAlpha.enabled = true;
		} else {
			tweenAlpha = TweenAlpha.Begin (Overlay, 0.5f, 0.0f);
			tweenAlpha.from = 0.8f;
			tweenAlpha.callWhenFinished = "toCloseLeaderSkillPopup";
			tweenAlpha.eventReceiver = gameObject;
		}
		
	}

	void toCloseLeaderSkillPopup ()
	{
		// Runs after the overlay fade and hides both info panels, so ChoiceLeaderSkill shows only
		// those it fills next time.
		go_LeaderSkillInfos [0].SetActive (false);
		go_LeaderSkillInfos [1].SetActive (false);
		
		go_LeaderSkillPopup.SetActive (false);
	}
	
	public void OnClickLeaderSkill1 ()
	{
		// Slot 1 maps to index 0 of GetHaveLeaderSkillUnits. Main buttons and header buttons are
		// put away while the leader skill game runs.
		CloseLeaderSkillPopup ();
		StartLeaderSkill (0);
		DisableMainButtons ();
		StartCoroutine (disableGlobalMenuBtn (false));
		StartCoroutine (disableItemMenuBtn (false));
		
	}
	
	public void OnClickLeaderSkill2 ()
	{
		CloseLeaderSkillPopup ();
		StartLeaderSkill (1);
		DisableMainButtons ();
		StartCoroutine (disableGlobalMenuBtn (false));
		StartCoroutine (disableItemMenuBtn (false));
	}
	
	public void DisableMainButtons ()
	{
		// Walks own units rather than all slots, so only occupied buttons are touched.
		for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
			UnitStatus unitStatus = battle.OwnUnitStatuses [count];
			GameObject go = go_MainButtons [unitStatus.deckPosition];
			MainButtonObject mainButton = go.GetComponent <MainButtonObject> ();
			mainButton.DisableButton ();
		}
	}

	/// <summary>
	/// リーダースキル開始
	/// </summary>
	public void StartLeaderSkill (int index)
	{
		// The gauge collider is disabled so the game cannot be started twice.
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge/Magi").gameObject;
		go.GetComponent <BoxCollider> ().enabled = false;
		List<UnitStatus> haveLeaderSkillUnits = battle.GetHaveLeaderSkillUnits ();
		GameMain gameMain = go_LeaderSkillGame.GetComponent <GameMain> ();
		// Uses the same list order as ChoiceLeaderSkill, so the chosen panel and the unit match.
		gameMain.SetLeaderSkillActor (haveLeaderSkillUnits [index]);
		// endLeaderSkillGame is passed as the callback for when the game finishes.
		gameMain.GameStart (new System.Action (endLeaderSkillGame));

		this.battle.userQuestHistory ["total_magia_break_count"]++;
	}
	
	/// <summary>
	/// リーダースキルの選択
	/// </summary>
	public void ChoiceLeaderSkill ()
	{
		// Fills one info panel per unit that has a leader skill. Panels beyond that count keep the
		// state toCloseLeaderSkillPopup left them in.
		List<UnitStatus> haveLeaderSkillUnits = battle.GetHaveLeaderSkillUnits ();
		
		for (int count = 0; count < haveLeaderSkillUnits.Count; count++) {
			LeaderCardSkillStructure leaderSkill = haveLeaderSkillUnits [count].ucard.LeaderSkill;
			
			GameObject LeaderSkillInfo = go_LeaderSkillInfos [count];
			GameObject Name = LeaderSkillInfo.transform.FindChild ("Name").gameObject;
			GameObject Desc = LeaderSkillInfo.transform.FindChild ("Desc").gameObject;
			GameObject Icon = LeaderSkillInfo.transform.FindChild ("Icon").gameObject;
			
			UpdateText (Name, leaderSkill.Name);
			UpdateText (Desc, leaderSkill.Desc);
			Icon.GetComponent <UISprite> ().spriteName = leaderSkill.IconSpriteName;
			
			// Each filled panel gets name, description and icon from that unit's leader skill
			// before it is activated.
			LeaderSkillInfo.SetActive (true);
		}
		
		GameObject Overlay = go_LeaderSkillPopup.transform.FindChild ("Overlay").gameObject;
		GameObject BtnClose = go_LeaderSkillPopup.transform.FindChild ("Contents/BtnClose").gameObject;
		GameObject Friend = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoFriend").gameObject;
		GameObject Leader = go_LeaderSkillPopup.transform.FindChild ("Contents/InfoLeader").gameObject;
		GameObject Text1 = go_LeaderSkillPopup.transform.FindChild ("Contents/MBText1").gameObject;
		GameObject Text2 = go_LeaderSkillPopup.transform.FindChild ("Contents/MBText2").gameObject;
		GameObject MagiaEffect = go_LeaderSkillPopup.transform.FindChild ("Contents/UItemCompoudEffect2").gameObject;
		
		// Re-enables the buttons that CloseLeaderSkillPopup disabled.
		BoxCollider box = go_LeaderSkillInfos [0].transform.FindChild ("Button").GetComponent <BoxCollider> ();
		box.enabled = true;
		box = go_LeaderSkillInfos [1].transform.FindChild ("Button").GetComponent <BoxCollider> ();
		box.enabled = true;
		
		box = BtnClose.GetComponent <BoxCollider> ();
		box.enabled = true;
		
		MagiaEffect.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);
		
		setTweenAlpha (Overlay, 0f, 0.8f, 0.5f);
		setTweenAlpha (BtnClose, 0f, 1.0f, 0.75f);
		setTweenAlpha (Text1, 0f, 1.0f, 0.75f);
		setTweenAlpha (Text2, 0f, 1.0f, 0.75f);
		
		Vector3 to;
		// Texts shrink from double size to their final size in x and y, e.g. Text1 from 448 by 74
		// to 224 by 37.
		to = new Vector3 (224, 37, 1f);
		setTweenScale (Text1, to * 2f, to, 0.75f);
		to = new Vector3 (157, 37, 1f);
		setTweenScale (Text2, to * 2f, to, 0.75f);
		
		Vector3 pos;
		// Panels are set to their resting positions and then tweened in from 300 units outside
		// them, the reverse of the close animation.
		pos = new Vector3 (0f, -118f, 0f);
		Friend.transform.localPosition = pos;
		pos.y -= 300;
		setTweenPosition (Friend, pos, new Vector3 (0f, -118f, 0f), 0.75f);
		pos = new Vector3 (0f, 136.2f, 0f);
		Leader.transform.localPosition = pos;
		pos.y += 300;
		setTweenPosition (Leader, pos, new Vector3 (0f, 136.2f, 0f), 0.75f);
		
		// Activated last, after all tweens are primed.
		go_LeaderSkillPopup.SetActive (true);
	}
	
	private void setTweenAlpha (GameObject go, float _from, float _to, float _duration)
	{
		// An existing tween is disabled, reset, reconfigured and re-enabled to restart it.
		// _duration applies only when a new tween is created, so a reused one keeps its old
		// duration.
		TweenAlpha tween = go.GetComponent<TweenAlpha> ();
		if (tween) {
			tween.enabled = false;
			tween.Reset ();
			tween.from = _from;
			tween.to = _to;
			// Clears any finish callback left from an earlier use, such as toCloseLeaderSkillPopup
			// on the overlay.
			tween.callWhenFinished = "";
			tween.eventReceiver = null;
			
			tween.enabled = true;
		} else {
			tween = TweenAlpha.Begin (go, _duration, _to);
			tween.from = _from;
		}
	}
	
	private void setTweenScale (GameObject go, Vector3 _from, Vector3 _to, float _duration)
	{
		// Same restart-or-create pattern as setTweenAlpha, without touching callbacks.
		TweenScale tween = go.GetComponent<TweenScale> ();
		if (tween) {
			tween.enabled = false;
			tween.Reset ();
			tween.from = _from;
			tween.to = _to;
			tween.enabled = true;
		} else {
			tween = TweenScale.Begin (go, _duration, _to);
			tween.from = _from;
		}
	}
	
	private void setTweenPosition (GameObject go, Vector3 _from, Vector3 _to, float _duration)
	{
		// Position variant of the same restart-or-create pattern.
		TweenPosition tween = go.GetComponent<TweenPosition> ();
		if (tween) {
			tween.enabled = false;
			tween.Reset ();
			tween.from = _from;
			tween.to = _to;
			tween.enabled = true;
		} else {
			tween = TweenPosition.Begin (go, _duration, _to);
			tween.from = _from;
		}
	}
	
	
	/// <summary>
	/// リーダースキルゲーム終了
	/// </summary>
	public void endLeaderSkillGame ()
	{
		// The gauge button is switched off whatever the state.
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		MagiaBreakGauge gauge = go.GetComponent <MagiaBreakGauge> ();
		StartCoroutine (gauge.disableButton ());
		
		GameMain gameMain = go_LeaderSkillGame.GetComponent <GameMain> ();
		
		// Outside UserAttack, the result is not applied and the game data is left as it is.
		if (currentState != QuestBattleSceneState.UserAttack)
			return;
		
		// The cast expects the UserAttack action to be a UserAttackSceneStateAction. The unit and
		// score are handed to it before the game data is cleared.
		UserAttackSceneStateAction userAttackSco = (UserAttackSceneStateAction)sceneStateAction;
		userAttackSco.StartLeaderSkill (gameMain.GetUnitStatus (), gameMain.GetGameScore ());
		gameMain.ClearGameData ();
	}
	
	/// <summary>
	/// クエストをクリアする処理
	/// </summary>
	public IEnumerator processQuestClear ()
	{
		QuestStageLogStructure log = battle.GetLog ();
		log.GenerateRequestKey ();

		// An uncleared stage shows a message and stops before any end request is made.
		if (!log.StageClear) {
			PopupArea.Instance.Show (FormatText.NO_CLEAR_QUEST_RESULT, null);
			yield break;
		}

		// Raid and PvP endings run on Utility.G.Instance, so their coroutines are not tied to this
		// behaviour.
		if (battle.IsRaidBb){
			Utility.G.Instance.StartCoroutine (processQuestClearForRaid ());
			yield break;
		}

		if (battle.quest.QuestType == "pvp") {
			Utility.G.Instance.StartCoroutine (processQuestClearForPvP ());
			yield break;
		}

		QuestEnd mdl = new QuestEnd ();
		mdl.Init ();
		log.GenerateRequestKey ();
		mdl.St.StageLog = log;
		yield return StartCoroutine(mdl.Process (delegate(bool result){
			if (result) {
				// On success, the overlay fades back to black and the result is stored under
				// QuestResultStructure before QuestResult is loaded; tracking runs after the scene
				// change has been started.
				go_BattleOverlay.SetActive(true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);

				Utility.G.Instance.Storage.Set ("QuestResultStructure", mdl.St);
				Utility.G.Instance.StartCoroutine (ChangeScene ("QuestResult"));

				Models.QuestStageLogStructure stageLogSt = mdl.St.StageLog;
				if (stageLogSt.StageClear) {
					if (stageLogSt.IsFirstTime) {
						FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "初回クリアLOG", "Quest:" + stageLogSt.QuestKey + " - Stage:" + stageLogSt.StageIndex, null, 0);
					}
					FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "クリアLOG", "Quest:" + stageLogSt.QuestKey + " - Stage:" + stageLogSt.StageIndex, null, 0);
					FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "クリアLOG2", "Quest:" + stageLogSt.QuestKey, "Stage:" + stageLogSt.StageIndex, 0);
				}
				// Battle and resource singletons are cleared only on success. On failure, the
				// scene returns to QuestIndex when the quest has no area, otherwise to QuestShow.
				QuestBattleResourceManager.Instance.ClearCache ();
				QuestBattleResourceManager.ClearInstance ();
				QuestBattle.ClearInstance ();
			} else {
				// クリアに失敗したら元いた画面に戻る
				if (battle.quest.Area == null) {
					// エントランスからの場合
					StartCoroutine (ChangeScene ("QuestIndex"));
				} else {
					// 別ページからきた場合
					StartCoroutine (ChangeScene ("QuestShow"));
				}
			}
		}));
	}
	
	/// <summary>
	/// PVPでクエストをクリアした時の処理
	/// </summary>
	public IEnumerator processQuestClearForPvP ()
	{
		// Uses the PvP log and PvPEnd; success leads to PvPResult.
		Models.PvPStageLogStructure log = battle.GetPvPLog ();

		PvPEnd mdl = new PvPEnd ();
		mdl.Init ();
		log.GenerateRequestKey ();
		mdl.St.StageLog = log;
		yield return StartCoroutine (mdl.Process (delegate(bool result){
			if (result) {
				go_BattleOverlay.SetActive(true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);
				
				Utility.G.Instance.Storage.Set ("QuestResultStructure", mdl.St);
				Utility.G.Instance.StartCoroutine (ChangeScene ("PvPResult"));
				// The reward event points from the response are copied onto the user's PvP event
				// data.
				Utility.G.Instance.User.St.PvP.EventUser.RewardEventPt = mdl.St.RewardEventPt;
				QuestBattleResourceManager.Instance.ClearCache ();
				QuestBattleResourceManager.ClearInstance ();
				QuestBattle.ClearInstance ();
			} else {
				// クリアに失敗したら元いた画面に戻る
				if (battle.quest.Area == null) {
					// エントランスからの場合
					StartCoroutine (ChangeScene ("QuestIndex"));
				} else {
					// 別ページからきた場合
					StartCoroutine (ChangeScene ("QuestShow"));
				}
			}
			
		}));
	}
	
	/// <summary>
	/// レイドでクエストクリアをした時の処理
	/// </summary>
	public IEnumerator processQuestClearForRaid ()
	{
		// Raid clears report through RaidBossBattleEnd; success leads to RaidBossResult and
		// failure to RaidBossList.
		QuestStageLogStructure log = battle.GetLog ();
		log.GenerateRequestKey ();

		Models.RaidBossBattleEnd mdl = new Models.RaidBossBattleEnd ();
		mdl.Init ();
		// noGiveup is set for a clear; the raid give-up path leaves it unset.
		mdl.noGiveup = true;
		mdl.St.StageLog = log;
		yield return StartCoroutine(mdl.Process (delegate(bool result){
			if (result) {
				go_BattleOverlay.SetActive(true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);				
				Utility.G.Instance.Storage.Set ("QuestResultStructure", mdl.St);

				StartCoroutine (ChangeScene ("RaidBossResult"));
			} else {
				// クリアに失敗したら、レイド一覧へ戻る
				StartCoroutine (ChangeScene ("RaidBossList"));
			}
			
			// Unlike the normal quest path, raid cleanup runs whether or not the request
			// succeeded.
			QuestBattleResourceManager.Instance.ClearCache ();
			QuestBattleResourceManager.ClearInstance ();
			QuestBattle.ClearInstance ();
		}));
	}
	
	/// <summary>
	/// 魔石消費による復活
	/// </summary>
	public void processCure (System.Action callback = null, System.Action errorCallback = null)
	{
		// QuestCure's Process must report success before anything changes locally; errorCallback
		// runs on failure.
		QuestCure mdl = new QuestCure ();

		StartCoroutine (mdl.Process (delegate(bool result) {
			if (result) {
				// 復活回数をインクリメント
				battle.cureCount++;
				
				// 所持モンスターの表示（戦闘不能を表示しないようにする）
				for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
					// Unit objects are reactivated first, so defeated ones are visible for the
					// regenerate effect.
					GameObject go = GetUnitGo (battle.OwnUnitStatuses [count]);
					go.SetActive (true);
				}
				
				List<ActionLog> logs = battle.RegenerateUnits (battle.OwnUnitStatuses);
				for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
					UnitObject unitObject = GetUnitObject (battle.OwnUnitStatuses [count]);
					StartCoroutine (unitObject.showRegenerateEffect ());
					unitObject.Regenerate ();
					// Each own unit comes back with MP set to 100, no states, and its action not
					// yet taken.
					battle.OwnUnitStatuses [count].UpdateMp (100);
					battle.OwnUnitStatuses [count].RemoveAllState ();
					battle.OwnUnitStatuses [count].SetEndAction (false);
				}
				
				// The caller's callback runs after units are restored, before tracking and the BGM
				// change.
				if (callback != null) {
					callback();
				}
				
				// 記録
				FiveRocksUnity.FiveRocks.TrackEvent ("クエスト", "魔石で復活LOG", "Quest:" + battle.quest.Id, "Stage:" + battle.stageIndex, 0);
				
				// Restores the BGM to the player's volume setting, undoing the fade to zero in
				// ShowLoseAnimation.
				SoundManager.Instance.TweenBGMVolume (EnviromentOption.GetInstance ().BGMVolume);
			} else {
				if(errorCallback != null) {
					errorCallback();
				}
			}			
		}));
	}
	
	/// <summary>
	/// あきらめる時の処理
	/// </summary>
	public void processGiveup ()
	{
		// Raid and PvP have their own give-up paths.
		if (battle.IsRaidBb){
			processGiveupForRaid ();
			return;
		}

		if (battle.quest.QuestType == "pvp") {
			processGiveupForPvP ();
			return;
		}

		QuestStageLogStructure log = battle.GetLog ();

		QuestEnd questEnd = new QuestEnd ();
		questEnd.Init ();
		log.GenerateRequestKey ();
		questEnd.St.StageLog = log;
		// The log is marked as not cleared before it is sent.
		questEnd.St.StageLog.StageClear = false;
		log.GenerateRequestKey ();
		// On failure nothing happens here, and the battle scene stays loaded.
		StartCoroutine (questEnd.Process (delegate (bool result) {
			if (result) {
				go_BattleOverlay.SetActive (true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);

				Utility.G.Instance.Storage.Set ("QuestResultStructure", questEnd.St);
				
				if (battle.quest.Area == null) {
					// エントランスからの場合
					StartCoroutine (ChangeScene ("QuestIndex"));
				} else {
					// 別ページからきた場合
					StartCoroutine (ChangeScene ("QuestShow"));
				}

				QuestBattleResourceManager.Instance.ClearCache ();
				QuestBattleResourceManager.ClearInstance ();
				QuestBattle.ClearInstance ();
			}
		}));
	}
	
	/// <summary>
	/// エネミーに負けた時の処理
	/// </summary>
	public void processGiveupForPvP ()
	{
		// PvP give-up clears the singletons whichever way the request ends; failure goes to
		// QuestIndex.
		PvPStageLogStructure log = battle.GetPvPLog ();
		
		Models.PvPEnd mdl = new Models.PvPEnd ();
		mdl.Init ();
		mdl.St.StageLog = log;
		mdl.St.StageLog.StageClear = false;
		log.GenerateRequestKey ();
		StartCoroutine (mdl.Process (delegate(bool result){
			if (result){
				go_BattleOverlay.SetActive(true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);
				
				Utility.G.Instance.Storage.Set ("QuestResultStructure", mdl.St);
				StartCoroutine (ChangeScene ("PvPResult"));
				
			} else {
				StartCoroutine (ChangeScene ("QuestIndex"));
			}
			
			QuestBattleResourceManager.Instance.ClearCache ();
			QuestBattleResourceManager.ClearInstance ();
			QuestBattle.ClearInstance ();
		}));
		
	}
	
	/// <summary>
	/// あきらめる時の処理
	/// </summary>
	public void processGiveupForRaid ()
	{
		// Raid give-up reports a non-cleared stage. Failure returns to RaidBossList, and the
		// singletons are cleared either way.
		QuestStageLogStructure log = battle.GetLog ();
		
		Models.RaidBossBattleEnd mdl = new Models.RaidBossBattleEnd ();
		mdl.Init ();
		mdl.St.StageLog = log;
		mdl.St.StageLog.StageClear = false;
		log.GenerateRequestKey ();
		StartCoroutine(mdl.Process (delegate(bool result){
			if (result) {
				go_BattleOverlay.SetActive(true);
				TweenAlpha.Begin (go_BattleOverlay, 0.3f, 1.0f);
				
				Utility.G.Instance.Storage.Set ("QuestResultStructure", mdl.St);
				StartCoroutine (ChangeScene ("RaidBossResult"));
			} else {
				StartCoroutine (ChangeScene ("RaidBossList"));
			}
			
			QuestBattleResourceManager.Instance.ClearCache ();
			QuestBattleResourceManager.ClearInstance ();
			QuestBattle.ClearInstance ();
		}));
	}
	
	/// <summary>
	/// アイテムボタン表示トグル
	/// </summary>
	public IEnumerator ToggleUseItemMenuAnimation ()
	{
		List<DeckItemStructure> deckItems = battle.uideck.Items ();
		// Counts items still usable this battle, to decide whether the item button should pulse.
		int checkCnt = 0;	// 使用可能なアイテム数
		
		for (int count = 0; count < deckItems.Count; count++) {
			DeckItemStructure deckItem = deckItems [count];
			if (deckItem == null) {
				continue;
			}
			
			// アイテムの残り所持数
			int itemNum = deckItem.ItemNum - battle.GetUsedItemNum (deckItem.Item);
			// Remaining is the owned count minus the count used this battle, and CanUseItemToUnits
			// must also accept the item for the own units. Example: ItemNum 3 with 3 used gives 0,
			// so the item is not counted.
			if (itemNum != 0 && battle.CanUseItemToUnits (deckItem.Item, battle.OwnUnitStatuses)) {
				checkCnt++;
			}
		}
		
		GameObject go_image = go_HeaderArea.transform.FindChild ("ButtonItem/Image").gameObject;
		TweenScale tween = go_image.GetComponent <TweenScale> ();
		// Any usable item makes the button pulse; with none, the tween stops and the image goes
		// back to 33 by 32.
		if (checkCnt > 0) {
			// 点滅する
			tween.enabled = true;
			tween.Reset ();
		} else {
			tween.enabled = false;
			go_image.transform.localScale = new Vector3 (33, 32, 1.0f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// アイテムボタン表示
	/// </summary>
	public IEnumerator enableItemMenuBtn ()
	{
		GameObject go = go_HeaderArea.transform.FindChild ("ButtonItem").gameObject;
		go.GetComponent <BoxCollider> ().enabled = true;
		tweenMoveToY (go, -35f, 0.5f);
		
		// Waits for the 0.5 s slide to finish before deciding whether the button should pulse.
		yield return new WaitForSeconds (0.8f);
		StartCoroutine (ToggleUseItemMenuAnimation ());
		
		yield return null;
	}
	
	/// <summary>
	/// アイテムボタン非表示
	/// </summary>
	public IEnumerator disableItemMenuBtn (bool immediate = false)
	{
		GameObject go = go_HeaderArea.transform.FindChild ("ButtonItem").gameObject;
		// The collider is disabled at once in both modes, so the button stops responding before it
		// moves.
		go.GetComponent <BoxCollider> ().enabled = false;
		
		// The immediate hide shifts the button up 35 from its current y. The tweened hide moves it
		// to the absolute y 288 (253 + 35).
		if (immediate) {
			Vector3 pos = go.transform.localPosition;
			go.transform.localPosition = new Vector3 (pos.x, pos.y + 35f, pos.z);
		} else {
			tweenMoveToY (go, 35f, 0.5f);
		}
		
		yield return null;
	}
	
	public void SetActiveItemMenuBton (bool active)
	{
		GameObject button = go_HeaderArea.transform.FindChild ("ButtonItem").gameObject;
		button.SetActive (active);
	}
	
	/// <summary>
	/// グローバルメニューボタン表示
	/// </summary>
	public IEnumerator enableGlobalMenuBtn ()
	{
		GameObject go = go_HeaderArea.transform.FindChild ("ButtonMenu").gameObject;
		go.GetComponent <BoxCollider> ().enabled = true;
		tweenMoveToY (go, -35f, 0.5f);
		yield return null;
	}
	
	/// <summary>
	/// グローバルメニューボタン非表示
	/// </summary>
	public IEnumerator disableGlobalMenuBtn (bool immediate = false)
	{
		GameObject go = go_HeaderArea.transform.FindChild ("ButtonMenu").gameObject;
		go.GetComponent <BoxCollider> ().enabled = false;
		
		if (immediate) {
			Vector3 pos = go.transform.localPosition;
			go.transform.localPosition = new Vector3 (pos.x, pos.y + 35f, pos.z);
		} else {
			tweenMoveToY (go, 35f, 0.5f);
		}
		
		yield return null;
	}
	
	public void SetActiveGlobalMenuBton (bool active)
	{
		GameObject button = go_HeaderArea.transform.FindChild ("ButtonMenu").gameObject;
		button.SetActive (active);
	}
	
	/// <summary>
	/// ボタン上下移動アニメーション
	/// </summary>
	public void tweenMoveToY (GameObject go, float v, float time)
	{
		// Targets an absolute local y of 253 + v, so enable passes -35 to reach 218 and disable
		// passes 35 to reach 288, with a linear ease.
		iTween.MoveTo (go, iTween.Hash ("y", 253 + v, "islocal", true, "time", time, "easetype", iTween.EaseType.linear));
	}
	
	/// <summary>
	/// 必殺技演出開始（スキルカットイン演出前の背景設定）
	/// </summary>
	public IEnumerator ShowUnitSpecialAction (UnitStatus unitStatus)
	{
		// The flag lets HideUnitSpecialAction tell whether any unit on the same side is still in
		// its special action.
		unitStatus.IsSpecialAction = true;

		// The background effect is turned off for the special action. When the option is off,
		// ShowBackground has already left it inactive.
		if (EnviromentOption.GetInstance ().BackEffectActive) {
			Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
			if (BgEffect != null) {
				BgEffect.gameObject.SetActive (false);
			}
		}

		GameObject bgBlack = go_BattleArea.transform.FindChild ("BackgroundBox/BgBlack").gameObject;
		// アクティブになっていない場合のみ処理を行う
		if (bgBlack.activeSelf == false) {
			// The black backdrop fades in only when it is not already shown, so overlapping
			// special actions do not restart the fade.
			bgBlack.GetComponent<UIPanel> ().alpha = 0f;
			bgBlack.SetActive (true);
			TweenAlpha.Begin (bgBlack, 0.2f, 1.0f);
		}

		if (EnviromentOption.GetInstance ().BackEffectActive) {
			// A type effect is added only when no child named Effect exists, so a second special
			// action reuses the one already shown.
			Transform effect = go_BattleArea.transform.FindChild ("Effect");
			if (effect == null) {
				showTypeEffect (unitStatus);
			}
		}
		
		yield return new WaitForSeconds (0.1f);

		// SkillCutin演出
		if (go_SkillCutin != null) {
			// The sound plays unless a cut-in exists whose IsSkillCutinDestroy flag is set.
			SkillCutin skillCutin = go_SkillCutin.GetComponent <SkillCutin> ();
			if (skillCutin.IsSkillCutinDestroy == false) {
				SoundManager.Instance.PlaySE ("SE025");  //音：必殺技２
			}
		} else {
			SoundManager.Instance.PlaySE ("SE025");      //音：必殺技２
		}

		// モンスターの必殺技演出
		UnitObject unit = GetUnitObject (unitStatus);
		unit.StartSpecialAction ();
		yield return null;
	}

	/// <summary>
	/// 必殺技演出の後始末
	/// </summary>
	public IEnumerator HideUnitSpecialAction (UnitStatus unitStatus, bool player = true)
	{
		// Clears this unit's flag first, so the scan below finds only other units still in a
		// special action.
		unitStatus.IsSpecialAction = false;

		if (player) {
			// Only the last unit on that side to finish tears the backdrop down. Example: with two
			// player units in special actions, the first to finish returns here and the second
			// proceeds.
			for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
				if (battle.OwnUnitStatuses [count].IsSpecialAction)
					yield break;
			}
		} else {
			for (int count = 0; count < battle.EnemyUnitStatuses.Count; count++) {
				if (battle.EnemyUnitStatuses [count].IsSpecialAction)
					yield break;
			}
		}

		SkillCutinUnitStatuses.Clear ();
	
		GameObject bgBlack = go_BattleArea.transform.FindChild ("BackgroundBox/BgBlack").gameObject;

		// アクティブになっていない場合は処理を行わない
		if (bgBlack.activeSelf == false)
			yield break;

		// The type effect's NcChangeAlpha is enabled to fade it, given 0.1 s, and destroyed only
		// after the backdrop has faded and the background effect is restored.
		Transform effect = go_BattleArea.transform.FindChild ("Effect");
		if (effect != null) {
			((NcChangeAlpha)effect.GetComponent<NcChangeAlpha> ()).enabled = true;
			yield return new WaitForSeconds (0.1f);
		}

		// The backdrop fades out over 0.2 s and is deactivated after the wait; the background
		// effect returns if the option allows.
		TweenAlpha.Begin (bgBlack, 0.2f, 0f);
		yield return new WaitForSeconds (0.2f);
		bgBlack.SetActive (false);

		if (EnviromentOption.GetInstance ().BackEffectActive) {
			Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
			if (BgEffect != null) {
				BgEffect.gameObject.SetActive (true);
			}
		}

		yield return new WaitForSeconds (0.1f);
	
		if (effect != null) {
			Destroy (effect.gameObject);
		}
		
		yield return null;
	}

	/// <summary>
	/// タイプに合ったCutInEffect読み込み
	/// </summary>
	private GameObject showTypeEffect (UnitStatus unitStatus)
	{
		CardTypeStructure card_type = unitStatus.ucard.Card.Type;
		string effect_type = GetEffectTypeName (card_type);
		GameObject go_parent = (GameObject)Instantiate (resourceManager.GetPrefab ("QuestMbCutinEffect/" + effect_type));
		go_parent.transform.parent = go_BattleArea.transform;
		// Named Effect so ShowUnitSpecialAction and HideUnitSpecialAction find it by name.
		go_parent.transform.name = "Effect";
		go_parent.transform.localPosition = new Vector3 (0.0f, 110.0f, 30.0f);
		go_parent.transform.localScale = new Vector3 (2.4f, 2.4f, 2.4f);

		// Enemy effects get a different rotation from player effects.
		if (!unitStatus.IsPlayerUnit) {
			go_parent.transform.localRotation = new Quaternion (0.0f, 180.0f, 0.0f, 0.0f);
		}
		return go_parent;
	}
	
	/// <summary>
	/// タイプに対するEffect名を返す
	/// </summary>
	public string GetEffectTypeName (CardTypeStructure cardType)
	{
		string effect_type = string.Empty;
		// Unknown type keys fall through to default and get the fire effect.
		switch (cardType.KeyName) {
		case "fire":
		default:
			effect_type = "MBFireEffect";
			break;
		case "water":
			effect_type = "MBWaterEffect";
			break;
		case "earth":
			effect_type = "MBEathEffect";
			break;
		case "thunder":
			effect_type = "MBThunderEffect";
			break;
		case "ha":
			effect_type = "MBHaEffect";
			break;
		case "ja":
			effect_type = "MBJaEffect";
			break;
		}
		return effect_type;
	}
	
	/// <summary>
	/// 必殺技カットインを表示
	/// </summary>
	public IEnumerator ShowSkillCutin (UnitStatus unitStatus, Models.UserCardSkillStructure uskill)
	{
		Logger.Log ("ShowSkillCutin");

		// Stored in go_SkillCutin so ShowUnitSpecialAction can check it; any earlier cut-in
		// reference is overwritten.
		go_SkillCutin = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Skill/SkillCutin"));
		go_SkillCutin.transform.parent = go_BattleArea.transform;
		go_SkillCutin.transform.localScale = new Vector3 (1f, 1f, 1f);
		go_SkillCutin.transform.localPosition = new Vector3 (0, 110.0f, -700.0f);

		SkillCutin skillCutin = go_SkillCutin.GetComponent <SkillCutin> ();
		skillCutin.Init (unitStatus, uskill);
		skillCutin.Appear ();
		
		yield return null;
	}
	
	/// <summary>
	/// 必殺技ボイスの再生
	/// </summary>
	public void StartUnitSkillVoice (UnitStatus unitStatus)
	{		
		// Cards without this voice entry play nothing.
		AssetBundleInfoStructure voice = unitStatus.ucard.Card.Voice3AbInfo;
		if (voice == null)
			return;
		
		AudioClip voiceClip = resourceManager.GetAudio (voice.Id);
		SoundManager.Instance.PlayVoice (voiceClip);
	}
	
	/// <summary>
	/// リーダースキルゲーム 終了演出 //カットイン
	/// </summary>
	public IEnumerator ShowLeaderSkillGameScoreText (int percentage)
	{
		GameMain gameMain = go_LeaderSkillGame.GetComponent <GameMain> ();

		SoundManager.Instance.PlaySE ("SE016");    //音：結果判定
		
		GameObject animationText = null;
		
		// Bands are checked in ascending order, and the first threshold at or above the score
		// wins. Example: with thresholds of 30, 60, 90 and 100, a score of 75 shows Big. Scores
		// above the Great threshold show no text.
		if (percentage <= battle.battleCond.LeaderSkillGameScoreNormal) {
			animationText = showAnimationScoreText ("Normal", gameMain);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreMiddle) {
			animationText = showAnimationScoreText ("Middle", gameMain);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreBig) {
			animationText = showAnimationScoreText ("Big", gameMain);
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreGreat) {
			animationText = showAnimationScoreText ("Great", gameMain);
			// Only the Great band counts as a magia break success.
			battle.userQuestHistory ["total_magia_break_success_count"]++;
		}
		
		// The text shows for 1.6 s before it is destroyed.
		yield return new WaitForSeconds (1.6f);
		Destroy (animationText);
		
		yield return null;
	}
	
	/// <summary>
	/// 演出再生 Normal Middle Big Great
	/// </summary>
	private GameObject showAnimationScoreText (string type, GameMain gameMain)
	{
		GameObject go_parent = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/Result" + type));
		go_parent.transform.parent = gameMain.go_ViewArea.transform;
		go_parent.transform.localPosition = new Vector3 (0f, 0f, -150f);
		go_parent.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		return go_parent;
	}
	
	/// <summary>
	/// リーダースキルゲームのカットイン
	/// </summary>
	public IEnumerator ShowLeaderSkillCutin (int percentage)
	{
		GameMain gameMain = go_LeaderSkillGame.GetComponent <GameMain> ();
		// Timeline: the cut-in appears, and 1 s later a voice for the score band plays. After 1.8
		// s more the white-out is shown at full alpha, and 1 s later the cut-in is destroyed,
		// about 3.8 s in total.
		GameObject go_cutin = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/LeaderSkillCutin"));
		go_cutin.transform.parent = gameMain.go_ViewArea.transform;
		go_cutin.transform.localPosition = new Vector3 (0f, 0f, -200f);
		go_cutin.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		
		LeaderSkillCutin scoreCount = go_cutin.GetComponent <LeaderSkillCutin> ();
		scoreCount.Appear ();
		
		// ボイス再生
		yield return new WaitForSeconds (1.0f);
		
		if (percentage <= battle.battleCond.LeaderSkillGameScoreNormal) {
			SoundManager.Instance.PlayStoryVoice ("514");      //Norma Achievement
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreMiddle) {
			SoundManager.Instance.PlayStoryVoice ("515");
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreBig) {
			SoundManager.Instance.PlayStoryVoice ("516");
		} else if (percentage <= battle.battleCond.LeaderSkillGameScoreGreat) {
			SoundManager.Instance.PlayStoryVoice ("517");
		}
		
		yield return new WaitForSeconds (1.8f);

		gameMain.go_WhiteOut.GetComponent<UIPanel> ().alpha = 1f;
		gameMain.go_WhiteOut.SetActive (true);
		
		yield return new WaitForSeconds (1.0f);

		Destroy (go_cutin);
	}
	
	/// <summary>
	/// リーダースキルゲームの最大ゲージ
	/// </summary>
	public IEnumerator ShowGaugeMaxCutin ()
	{
		// Stores the cut-in in the go_TurnTitle field used by the turn start animation and
		// destroys it after 1 s.
		go_TurnTitle = (GameObject)Instantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/LeaderSkillGame/Objects/GaugeMaxCutin"));
		go_TurnTitle.transform.parent = go_BattleArea.transform;
		go_TurnTitle.transform.localPosition = new Vector3 (0f, 0f, -700f);
		go_TurnTitle.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		
		GaugeMaxCutin maxCut = go_TurnTitle.GetComponent <GaugeMaxCutin> ();
		maxCut.Appear ();
		
		yield return new WaitForSeconds (1.0f);
		Destroy (go_TurnTitle);
	}

	/// <summary>
	/// ターン開始演出（プレイヤー／エネミー）
	/// </summary>
	public IEnumerator ShowStartTurnAnimation (bool player)
	{
		// Player and enemy turns use different title prefabs; either is removed after 0.7 s.
		if (player) {
			// プレイヤーターン演出
			go_TurnTitle = (GameObject)Instantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Animation/TitlePlayerTurn"));
		} else {
			// エネミーターン演出
			go_TurnTitle = (GameObject)Instantiate(resourceManager.GetPrefab("Prefab/NewQuestBattle/Animation/TitleEnemyTurn"));
			// The blocking label shows only for the 0.7 s of the enemy turn title.
			go_BlockingStartLabel.SetActive (true);
		}
		
		go_TurnTitle.transform.parent = go_BattleArea.transform;
		go_TurnTitle.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		yield return new WaitForSeconds (0.7f);
		
		if (!player) {
			go_BlockingStartLabel.SetActive (false);
		}
		
		Destroy (go_TurnTitle);
	}
	
	/// <summary>
	/// レイドターン限界表示演出
	/// </summary>
	public int CheckTurnLimit
	{
		get {
			// Clamps to 99 so the value fits the two-digit display in ShowRaidTurnLimit.
			int MAX_TURN = 99;
			int raidTurnLimit = this.battle.GetRaidTurnLimit ();
			if (raidTurnLimit > MAX_TURN) {
				raidTurnLimit = MAX_TURN;
			}
			return raidTurnLimit;
		}
	}
	
	/// <summary>
	/// レイドのターン限界表示
	/// </summary>
	public IEnumerator ShowRaidTurnLimit (float positionY = 120.0f)
	{
		GameObject numbers = go_RaidTurnLimit.transform.FindChild ("Numbers").gameObject;
		GameObject num = numbers.transform.FindChild ("Num").gameObject;
		GameObject num10 = numbers.transform.FindChild ("Num10").gameObject;
		int turn = CheckTurnLimit;
		string numSpriteName = "QuestBattle_Text";
		// Formatted with two digits. Example: 7 gives 07, so Num uses sprite QuestBattle_Text7 and
		// Num10 uses QuestBattle_Text0.
		string strCount = turn.ToString ("d2");
		string strNum = strCount.Substring (1, 1);
		string strNum10 = strCount.Substring (0, 1);
		
		num.GetComponent<UISprite> ().spriteName = numSpriteName + strNum;
		num10.GetComponent<UISprite> ().spriteName = numSpriteName + strNum10;
		
		Vector3 basePosition = go_RaidTurnLimit.transform.localPosition;
		// Only y is taken from the argument (default 120); x and z stay as placed.
		go_RaidTurnLimit.transform.localPosition = new Vector3 (basePosition.x, positionY, basePosition.z);
		
		go_RaidTurnLimit.SetActive (true);
		
		TweenAlpha alpha = go_RaidTurnLimit.GetComponent <TweenAlpha> ();
		// Same wait-for-destruction pattern as ToggleHelpImage before a new fade is started.
		if (alpha != null) {
			Destroy (alpha);
		}
		while (alpha != null) {
			yield return null;
		}
		// Fades in over 0.1 s, stays about 0.6 s, then fades out over 0.1 s and hides.
		TweenAlpha.Begin (go_RaidTurnLimit, 0.1f, 1.0f).from = 0.0f;
		yield return new WaitForSeconds (0.7f);

		TweenAlpha.Begin (go_RaidTurnLimit, 0.1f, 0.0f);
		yield return new WaitForSeconds (0.1f);
		go_RaidTurnLimit.SetActive (false);
		yield return null;
	}
	
	/// <summary>
	/// 決着演出
	/// </summary>
	public IEnumerator ShowWinAnimation (float time)
	{
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/Win"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (0.5f, 0.5f, 1.0f);
		go.transform.localPosition = new Vector3 (0.0f, 120.0f, -600.0f);
		yield return new WaitForSeconds (time);
		
		Destroy (go);
		Logger.Log ("EndWinAnimation");
		yield return null;
	}
	
	/// <summary>
	/// クリア演出
	/// </summary>
	public IEnumerator ShowClearAnimation (float time)
	{
		// Music fades to zero, and the clear animation appears 1 s later with its jingle; it is
		// removed after time seconds.
		SoundManager.Instance.TweenBGMVolume (0.0f);
		
		yield return new WaitForSeconds (1.0f);
		
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/Clear"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (0.5f, 0.5f, 1.0f);
		go.transform.localPosition = new Vector3 (0.0f, 120.0f, -600.0f);
		
		SoundManager.Instance.PlaySE ("Jingle004");  //音：クエストクリア
		
		yield return new WaitForSeconds (time);

		Destroy (go);
		Logger.Log ("EndClearAnimation");

		yield return null;
	}
	
	/// <summary>
	/// 敗北演出
	/// </summary>
	public IEnumerator ShowLoseAnimation (float time)
	{
		// The lose path also silences the BGM; processCure turns it back up.
		SoundManager.Instance.TweenBGMVolume (0.0f);
		
		GameObject go = GetInstantiate (resourceManager.GetPrefab ("Prefab/NewQuestBattle/Animation/GameOver"));
		go.transform.parent = go_BattleArea.transform;
		go.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		go.transform.localPosition = new Vector3 (0.0f, 0.0f, -700.0f);
		SoundManager.Instance.PlaySE ("Jingle003");  //音：クエスト失敗
		
		yield return new WaitForSeconds (time);
		
		ContinueMenu continueMenu = go_ContinuMenuArea.GetComponent <ContinueMenu> ();
		// The lose animation is not destroyed here; it is handed to the continue menu.
		continueMenu.go_LoseAnimation = go;
		
		Logger.Log ("EndLoseAnimation");

		yield return null;
	}
	
	/// <summary>
	/// バトル自動切り替え ボタンのイベントハンドラ
	/// </summary>
	public void toggleBattleAuto (GameObject go)
	{
		// Turning auto on also hides the menu and item buttons and, when a leader skill is usable,
		// disables the gauge button. Turning it off only swaps the sprite here.
		battle.ToggleAutoBattle ();
		
		GameObject go_image = go_HeaderArea.transform.FindChild ("ButtonAuto/Image").gameObject;
		UISprite sprite = go_image.GetComponent <UISprite> ();
		
		if (battle.isAutoBattle == false) {		//NOT Auto
			sprite.spriteName = "QuestBattle_BtnAuto";
		} else {		//Auto Play
			sprite.spriteName = "QuestBattle_BtnAuto_ON";
			//Header Conditions
			StartCoroutine (disableGlobalMenuBtn (false));
			StartCoroutine (disableItemMenuBtn (false));
		
			if (battle.CanUseLeaderSkill) {		//LeaderSkill?
				MagiaBreakGauge gauge = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject.GetComponent <MagiaBreakGauge> ();
				StartCoroutine (gauge.disableButton ());
			}
		}
	}

	/// <summary>
	/// オートモードのときにAutoボタンを非表示にする
	/// </summary>
	public void disableBattleAutoButton ()
	{
		GameObject auto = go_HeaderArea.transform.FindChild ("ButtonAuto").gameObject;
		auto.SetActive (false);
	}
	
	/// <summary>
	/// ターンスキップボタンのイベントハンドラ
	/// </summary>
	public void OnClickNextTurn (GameObject go)
	{
		// The tapped button's collider goes off and the header buttons slide away. The isTurnSkip
		// flag set below is reset by disableNextTurnBtn and disableTurnSkipButton.
		go.GetComponent <BoxCollider> ().enabled = false;
		//Header Conditions
		StartCoroutine (disableGlobalMenuBtn (false));
		StartCoroutine (disableItemMenuBtn (false));
		
		battle.isTurnSkip = true;
	}
	
	/// <summary>
	/// ターンスキップボタン表示
	/// </summary>
	public IEnumerator enableNextTurnBtn ()
	{
		GameObject child = go_NextTurnButton.transform.FindChild ("Inner").gameObject;
		go_NextTurnButton.SetActive (true);
		// The inner image grows from 0.01 to full scale with a 0.5 s overshoot ease. The collider
		// turns on only after 0.6 s, so it cannot be tapped mid-animation.
		child.transform.localScale = new Vector3 (0.01f, 0.01f, 1.0f);
		iTween.ScaleTo (child, iTween.Hash ("x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutBack, "time", 0.5f));
		yield return new WaitForSeconds (0.6f);
		
		go_NextTurnButton.GetComponent<BoxCollider> ().enabled = true;
		yield return null;
	}
	
	/// <summary>
	/// ターンスキップボタン非表示
	/// </summary>
	public IEnumerator disableNextTurnBtn ()
	{
		GameObject child = go_NextTurnButton.transform.FindChild ("Inner").gameObject;
		go_NextTurnButton.GetComponent <BoxCollider> ().enabled = false;
		iTween.ScaleTo (child, iTween.Hash ("x", 0.01f, "y", 0.01f, "islocal", true, "time", 0.5f));
		// Resetting isTurnSkip here clears any pending skip request when the button is put away.
		battle.isTurnSkip = false;
		
		yield return new WaitForSeconds (0.6f);
		go_NextTurnButton.SetActive (false);
		yield return null;
	}
	
	/// <summary>
	/// CALLED WHEN TURN_SKIP Button Pressed
	/// </summary>
	public void OnClickTurnSkip (GameObject go)
	{
		go.GetComponent <BoxCollider> ().enabled = false;
		//Header Conditions
		StartCoroutine (disableGlobalMenuBtn (false));
		StartCoroutine (disableItemMenuBtn (false));
		// Same as OnClickNextTurn, plus the gauge button is disabled when a leader skill could be
		// used.
		if (battle.CanUseLeaderSkill) {		//LeaderSkill?
			MagiaBreakGauge gauge = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject.GetComponent <MagiaBreakGauge> ();
			StartCoroutine (gauge.disableButton ());
		}
		battle.isTurnSkip = true;
	}

	/// <summary>
	/// スキップボタンを押した時の処理
	/// </summary>
	public IEnumerator enableTurnSkipButton ()
	{
		GameObject btn = go_HeaderArea.transform.FindChild ("ButtonSkip").gameObject;
		GameObject img = btn.transform.FindChild ("Image").gameObject;
		
		// The image scales from 0.33 by 0.32 up to 33 by 32, a hundredfold, while fading in. The
		// collider is enabled after the 0.7 s animation.
		img.transform.localScale = new Vector3 (0.33f, 0.32f, 1.0f);
		btn.SetActive (true);
		
		TweenAlpha.Begin (img, 0.5f, 1.0f).from = 0.0f;
		iTween.ScaleTo (img, iTween.Hash ("x", 33f, "y", 32f, "islocal", true, "easetype", iTween.EaseType.easeOutBack, "time", 0.7f));
		yield return new WaitForSeconds (0.7f);
		btn.GetComponent<BoxCollider> ().enabled = true;
		yield return null;
	}
	
	/// <summary>
	/// ターンスキップボタン解除
	/// </summary>
	public IEnumerator disableTurnSkipButton ()
	{
		// Clears the skip flag first, then shrinks and fades the image back to 0.33 by 0.32 before
		// hiding the button.
		battle.isTurnSkip = false;
		GameObject btn = go_HeaderArea.transform.FindChild ("ButtonSkip").gameObject;
		GameObject img = btn.transform.FindChild ("Image").gameObject;
		
		btn.GetComponent <BoxCollider> ().enabled = false;
		TweenAlpha.Begin (img, 0.5f, 0.0f);
		iTween.ScaleTo (img, iTween.Hash ("x", 0.33f, "y", 0.32f, "islocal", true, "time", 0.7f));
		yield return new WaitForSeconds (0.7f);
		
		btn.SetActive (false);
		yield return null;
	}
	
	/// <summary>
	/// エフェクトを出現させる（特定のUnit付近）
	/// </summary>
	public IEnumerator GenerateEffectNearUnit (BattleEffectStructure battleEffect, UnitObject targetUnitObject)
	{
		// Effects are skipped entirely when the battle effect option is off.
		if (!EnviromentOption.GetInstance ().BattleEffectActive) {
			yield break;
		}
		
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = targetUnitObject.transform.parent;
		
		Vector3 basePosition = targetUnitObject.transform.localPosition;
		Vector3 baseScale = go.transform.localScale;
		float height = targetUnitObject.MoveSetting.UnitHeight;
		
		float Zpos = -400.0f;
		// Placed at the unit's position, lowered by half the unit height, with the effect's
		// offsets added. Example: a unit at (50, 200) with height 80 and offsets (10, 5) gives
		// (60, 165) at z -400.
		go.transform.localPosition = new Vector3 (basePosition.x + battleEffect.PositionX, basePosition.y - height / 2 + battleEffect.PositionY, Zpos);
		// x and y scale are multiplied by SizeFactor; z keeps the prefab's scale.
		go.transform.localScale = new Vector3 (baseScale.x * battleEffect.SizeFactor, baseScale.y * battleEffect.SizeFactor, baseScale.z);
		// The effect is destroyed after a fixed 3 s regardless of its own length.
		yield return new WaitForSeconds (3.0f);
		Destroy (go);
	}
	
	/// <summary>
	/// エフェクトを出現させる（片側2/3）
	/// </summary>
	public IEnumerator GeneratePartialEffect (BattleEffectStructure battleEffect, bool target)
	{
		if (!EnviromentOption.GetInstance ().BattleEffectActive) {
			yield break;
		}
		
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = go_BattleArea.transform;
		
		float Zpos = -400.0f;
		// The target side sits right of centre and the other side mirrors it. Example: PositionX
		// 20 gives x 120 for the target and -120 otherwise; y is PositionY plus 120.
		if (target) {
			go.transform.localPosition = new Vector3 (100.0f + battleEffect.PositionX, battleEffect.PositionY + 120.0f, Zpos);
		} else {
			go.transform.localPosition = new Vector3 (-100.0f - battleEffect.PositionX, battleEffect.PositionY + 120.0f, Zpos);
		}
		go.transform.localScale = new Vector3 (1.6f, 1.6f, 1.6f);
		yield return new WaitForSeconds (3.0f);
		Destroy (go);
	}
	
	/// <summary>
	/// エフェクトを出現させる（画面いっぱい）
	/// </summary>
	public IEnumerator GenerateGlobalEffect (BattleEffectStructure battleEffect, bool target)
	{
		if (!EnviromentOption.GetInstance ().BattleEffectActive) {
			yield break;
		}
		
		GameObject effectPrefab = resourceManager.GetPrefab (battleEffect.PrefabKey);
		GameObject go = GetInstantiate (effectPrefab);
		go.transform.parent = go_BattleArea.transform;
		
		float Zpos = -400.0f;
		if (target) {
			// Like the partial effect but centred: x is PositionX for the target side and its
			// negative otherwise.
			go.transform.localPosition = new Vector3 (battleEffect.PositionX, battleEffect.PositionY + 120.0f, Zpos);
		} else {
			go.transform.localPosition = new Vector3 (-battleEffect.PositionX, battleEffect.PositionY + 120.0f, Zpos);
		}
		go.transform.localScale = new Vector3 (1.6f, 1.6f, 1.6f);
		yield return new WaitForSeconds (3.0f);
		Destroy (go);
	}
	
	/// <summary>
	/// 共通エフェクトの表示・非表示を切り替える
	/// </summary>
	public void BackGroundEffetcView (bool vis)
	{
		// A request to show is overridden by the background effect option; a request to hide
		// always hides.
		if (vis) {
			vis = EnviromentOption.GetInstance ().BackEffectActive;
		}
		
		Transform BgEffect = go_BattleArea.transform.FindChild ("BgEffect");
		if (BgEffect != null) {
			BgEffect.gameObject.SetActive (vis);
		}
		
		// Units, main buttons and the magia break gauge then refresh their own effect visibility.
		for (int count = 0; count < go_OwnUnits.Count; count++) {
			UnitObject unitObject = go_OwnUnits [count].GetComponent <UnitObject> ();
			unitObject.UpdateBackEffectActive ();
		}
		
		for (int count = 0; count < battle.OwnUnitStatuses.Count; count++) {
			MainButtonObject mainButeb = GetMainButtonObject (battle.OwnUnitStatuses [count]);
			mainButeb.ToggleUseSkillImages ();
		}
		
		GameObject go = go_ButtonArea.transform.FindChild ("MagiaBreakGauge").gameObject;
		MagiaBreakGauge gauge = go.GetComponent <MagiaBreakGauge> ();
		gauge.UpdateView ();
		gauge.switchMagiEffect ();
	}
}
