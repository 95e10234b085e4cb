/*
 * Runs the tutorial mini-game as a per-frame state machine. GameStart arms it, and each state maps
 * to a turn action object. OnUpdate creates the action for currentState on the first armed frame
 * and calls Start. It then polls IsEnd and, once that returns true, calls OnEnd, which picks
 * nextState; the next frame builds the following action. The turn actions reach the stage objects
 * and set nextState through their shared GameMain reference. EndTurn disarms the machine and
 * invokes the callback given to GameStart.
 */
using UnityEngine;
using C.NewQuestBattle.Model;
using Utility;
using System;

namespace C.TutorialBattle.LeaderSkillGame
{
    ///\[en] The main script of the leader skill motion introduction (discussion) game [/en]
    ///\[ja] リーターのソシャゲ要素の実装案の説明の本ゲームの中心スクリプト [/ja]
    public class GameMain : drataLorSceneBehaviour
    {
        #region Instance Variables
        //ステートマシンはステージを管理する
        public GameTurnActionBase turnAction = null;	//現在進行中のターン(ステージ)
		public GameSceneState currentState;   //ゲームシーンにとって現在のターン(ステージ)(Inspectorからは変更できません)
		public GameSceneState nextState;      //次にどのターン(ステージ)を実行するかの変数 (Inspectorからは変更できません)
		public StartGame StartGame;
		public Stage1 Stage1;
		public Stage2 Stage2;
		public Result Result;
        public GameObject go_LeaderSkillGame; //本ゲームのUIのEndTurnにつながる親オブジェクト
        public GameObject go_GameBackground;  //本ゲームのUIの起点
        public GameObject go_ViewArea;        //本ゲームのUIの起点
        public GameObject go_ViewBackground;  //暗転用のグレーレイヤー
        public GameObject go_GameField;       //ターゲットが動く範囲のレイヤー
        public GameObject go_Overlay;         //本ゲーム説明用のオーバーレイ
        public GameObject go_Header;          //本ゲームのUIヘッダー
        public GameObject go_Target;          //標的画像を表示するオブジェクト
        public GameObject go_Enemy;           //敵画像を表示するオブジェクト
        public GameObject go_TargetSpot;      //標的の跡を表示するオブジェクト
		public GameObject go_BoxCollider;     //ピッタリ合ったかの判定をするオブジェクト
        public GameObject go_WhiteOut;        //ホワイトアウト用のレイヤー
		/// <summary>
		/// startTurn arms OnUpdate; endInitTurn marks that the current state's action has been
		/// created and started.
		/// </summary>
		private bool startTurn = false;          //ターンを初期化するタイミングを管理する変数
		private bool endInitTurn = false;        //ターンを初期化するタイミングを管理する変数（２つ目）

        //本データの変数
        public string beforeBGM;
        public int stage1Score;
		public int gameScore;
		public UnitStatus unitStatus;

        private System.Action gameEndCallback;

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the state machine to its starting state with no next state chosen.
        /// </summary>
        public override void AfterInit()
		{
			currentState = GameSceneState.StartGame;
			nextState = GameSceneState.None;
		}

		public void SetLeaderSkillActor(UnitStatus unitStatus)
		{
			this.unitStatus = unitStatus;
		}

		public void GameStart(System.Action gameEndCallback)
		{
			// Does nothing without a unit from SetLeaderSkillActor, and the callback is then not
			// stored either.
			if (unitStatus == null) return;

			currentState = GameSceneState.StartGame;
            startTurn = true;

            this.gameEndCallback = gameEndCallback;
		}

		/// <summary>
		/// Invokes and clears the callback from GameStart, so it must follow a GameStart; a second
		/// call without one throws on the null delegate.
		/// </summary>
		public void EndTurn()
		{
			currentState = GameSceneState.StartGame;
			startTurn = false;
            gameEndCallback();
            gameEndCallback = null;
		}

		public UnitStatus GetUnitStatus()
		{
			return unitStatus;
		}

        public int GetGameScore()
        {
            return gameScore;
        }

        /// <summary>
        /// After this, GameStart returns early until SetLeaderSkillActor supplies a unit again.
        /// </summary>
        public void ClearGameData()
		{
			unitStatus = null;
            gameScore = 0;
		}

		/// <summary>
		/// Builds a new action object each time, so every state starts with IsOnEnd false.
		/// </summary>
		public GameTurnActionBase GetCurrentTurnAction()
		{
			return GameTurnActionBase.GetCurrentTurnAction(currentState, this);
		}

		#endregion

		#region ステートパターンの親

		/// <summary>
		/// Nothing happens until GameStart sets startTurn.
		/// </summary>
		public override void OnUpdate()
		{
			if (startTurn == false) return;

			//次へ進むかどうか
			if (endInitTurn == false) {
				endInitTurn = true;	//ここだけ最初に通る処理
				// For a state with no action, such as None, this is null and the machine does not
				// advance further.
				turnAction = GetCurrentTurnAction();
				if (turnAction != null) turnAction.Start();
			} else if (turnAction != null && turnAction.IsEnd () == true) {
				turnAction.OnEnd();
				currentState = nextState;
				endInitTurn = false;
			}
		}

        /// <summary>
        ///まとめ・戦闘開始選択UI ON:OFF (resultの時に表示される)
        /// </summary>
        /// <param name="flg">画像の表示・非表示</param>
        public void ToggleBattleGo(bool flg)
        {
            // Shows or hides four areas of the battle controller's singleton together.
            TutorialBattleController tbc = TutorialBattleController.Instance;
            tbc.go_BattleArea.SetActive(flg);
            tbc.go_ButtonArea.SetActive(flg);
            tbc.go_HeaderArea.SetActive(flg);
            tbc.go_BlockingCombo.SetActive(flg);
        }

		#endregion
	}

	#region TurnActionBase

	//ステートパターン実装のいろんなターンの設計図
	public abstract class GameTurnActionBase
	{

		public GameMain GameMain;
		/// <summary>
		/// IsEnd in the concrete actions returns this, so a turn ends only when this field on the
		/// current instance is set to true.
		/// </summary>
		public bool IsOnEnd;

		public GameTurnActionBase(GameMain context)
		{
			this.GameMain = context;
		}

		public string name { get { return GetType ().Name; } }

		//ターンが始まる時に実行する処理（アニメーション）
		public virtual void Start()
		{
			Logger.Log ("Please override void Start");
		}

		//ターンを終了するかどうか判定する処理　return trueなら終了してif文の処理に行き、falseならそのまま回り続ける。
		public virtual bool IsEnd()
		{
			Logger.Log ("Please override void IsEnd");
			return false;
		}

		//ターンが終わった時に実行する処理（状態の変化）
		public virtual void OnEnd()
		{
			Logger.Log ("Please override void OnEnd");
		}

		/// <summary>
		/// Maps StartGame, Stage1, Stage2 and Result to their actions and returns null for any
		/// other state.
		/// </summary>
		public static GameTurnActionBase GetCurrentTurnAction(GameSceneState state,GameMain context)
		{
			if (state == GameSceneState.StartGame) {
				return new StartGameTurnAction (context);
			} else if (state == GameSceneState.Stage1) {
				return new Stage1TurnAction(context);
			} else if (state == GameSceneState.Stage2) {
				return new Stage2TurnAction(context);
			} else if (state == GameSceneState.Result) {
				return new ResultTurnAction (context);
			}
			return null;
		}
	}

    #endregion

    #region StartGame

	//TurnActionBaseの状態（スタートゲーム：ゲームスタート前の処理）
	public class StartGameTurnAction : GameTurnActionBase
	{

		public StartGameTurnAction(GameMain context) : base(context){}

		public override void Start()
		{
			Logger.Log ("start : StartGameTurnAction");
			GameMain.StartGame.StageStart ();
		}

		public override bool IsEnd()
		{
			return IsOnEnd;
		}

		/// <summary>
		/// Chooses Stage1 as the next state; OnUpdate switches to it right after this returns.
		/// </summary>
		public override void OnEnd()
		{
			Logger.Log ("end : StartGameTurnAction");
			IsOnEnd = false;
			GameMain.nextState = GameSceneState.Stage1;
		}
	}

	#endregion

	#region Stage1

    //TurnActionBaseの状態１（ステージ１）
	public class Stage1TurnAction : GameTurnActionBase
	{
		public Stage1TurnAction(GameMain context) : base(context){}

		public override void Start()
		{
			Logger.Log ("start : Stage1TurnAction");
			GameMain.Stage1.StageStart ();
		}

		public override bool IsEnd()
		{
			return IsOnEnd;
		}

		/// <summary>
		/// Chooses Stage2 as the next state and resets the end flag on this instance.
		/// </summary>
		public override void OnEnd()
		{
			Logger.Log ("end : Stage1TurnAction");
			IsOnEnd = false;
			GameMain.nextState = GameSceneState.Stage2;
		}
	}

	#endregion
}
