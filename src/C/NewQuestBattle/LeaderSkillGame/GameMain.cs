/*
 * Runs the leader-skill minigame as a state machine stepped from OnUpdate. GameStart fills the
 * StageObjects singleton from the actor's leader skill and enters StartGame. For each state, the
 * GameTurnActionBase factory builds an action that is started once and then polled every frame. A
 * finished action writes nextState in OnEnd and OnUpdate moves to it, giving StartGame, Stage1,
 * Stage2, Result. SetLeaderSkillActor must be called before GameStart, which otherwise does
 * nothing.
 */
using Models;
using C.NewQuestBattle.LeaderSkillGame;
using UnityEngine;
using C.NewQuestBattle.Model;
using System.Collections.Generic;
using System;

namespace C.NewQuestBattle.LeaderSkillGame {
public class GameMain : drataLorSceneBehaviour
{
    private static GameMain instance;
    public GameTurnActionBase turnAction;
    public GameSceneState currentState;
    public GameSceneState nextState;

    public StartGame StartGame;
    public Stage1 Stage1;
    public Stage2 Stage2;
    public Result Result;

    public GameObject go_LeaderSkillGame;
    public GameObject go_GameBackground;
    public GameObject go_ViewArea;
    public GameObject go_ViewBackground;
    public GameObject go_GameField;
    public GameObject go_Overlay;
    public GameObject go_Header;
    public GameObject go_Target;
    public GameObject go_Enemy;
    public GameObject go_TargetSpot;
    public GameObject go_BoxCollider;
    public GameObject go_WhiteOut;
    public int gameScore;
    public string battleBGM;
    private bool startTurn;
    private bool endInitTurn;
    public UnitStatus unitStatus;
    private LeaderCardSkillStructure structure;
    private System.Action gameEndCallback;
    public StageObjects stageObjects;

    /// <summary>
    /// Finds the scene object lazily and caches it; if none exists it logs an error, returns null
    /// and tries again on the next access.
    /// </summary>
    public static GameMain Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (GameMain)FindObjectOfType(typeof(GameMain));
                if (instance == null)
                {
                    Logger.LogError("GameMain Instance Error");
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Starts both states at None so no state is active before GameStart.
    /// </summary>
    public override void AfterInit()
    {
        currentState = GameSceneState.None;
        nextState = GameSceneState.None;
    }

    /// <summary>
    /// Also caches the card's leader-skill structure, whose GameSpeed sets every animation speed.
    /// </summary>
    public void SetLeaderSkillActor(UnitStatus unitStatus) {
        this.unitStatus = unitStatus;
        structure = this.unitStatus.ucard.LeaderSkill;
    }
    /// <summary>
    /// Combines the fixed layout with the skill's GameSpeed, used for all three speeds.
    /// StageObjects.Init unboxes these entries as double, which works only if GameSpeed boxes as a
    /// double.
    /// </summary>
    public Dictionary<string, System.Object> LoadStageData() {
        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
        data.Add("TargetPosition", Constants.TARGET_POSITION);
        data.Add("TargetScale", Constants.TARGET_SCALE);
        data.Add("EnemyPosition", Constants.ENEMY_POSITION);
        data.Add("EnemyScale", Constants.ENEMY_SCALE);
        data.Add("Stage1Speed", structure.GameSpeed);
        data.Add("TargetSpeed", structure.GameSpeed);
        data.Add("EnemySpeed", structure.GameSpeed);
        return data;
    }

    /// <summary>
    /// Returns silently when the actor or its skill is missing. endInitTurn is false here both at
    /// first use and after a finished run, so the next OnUpdate builds and starts the StartGame
    /// action.
    /// </summary>
    public void GameStart(System.Action gameEndCallback) {
        if (this.unitStatus == null || structure == null) {
            return;
        }

        this.stageObjects = StageObjects.GetInstance();
        this.stageObjects.Init(LoadStageData());

        startTurn = true;
        currentState = GameSceneState.StartGame;
        this.gameEndCallback = gameEndCallback;
    }

    // ターン終了処理
    public void EndTurn() {
        // Stops OnUpdate and fires the callback that GameStart stored, then clears it so it fires
        // once per game. When called from Result's OnEnd, OnUpdate then overwrites this StartGame
        // state with nextState (None).
        currentState = GameSceneState.StartGame;
        startTurn = false;
        gameEndCallback();
        gameEndCallback = null;
    }

    // ユニットステータス情報を返す
    public UnitStatus GetUnitStatus() {
        return unitStatus;
    }

    // ゲームスコアを返す
    public int GetGameScore() {
        return gameScore;
    }

    // ゲームデータをクリアにする
    public void ClearGameData() {
        // The skill structure is kept, but with unitStatus null GameStart returns early until
        // SetLeaderSkillActor runs again.
        this.unitStatus = null;
        this.gameScore = 0;
    }

    // 現在のGameSceneStateによってTurnActionを返します
    public GameTurnActionBase GetCurrentTurnAction()
    {
        return GameTurnActionBase.GetCurrentTurnAction(currentState, this);
    }

    public override void OnUpdate()
    {
        if (!startTurn) return;

        // On the first frame of a state, build its action and call Start once; a null action
        // leaves the else branch with nothing to poll.
        if (!endInitTurn)
        {
            endInitTurn = true;
            turnAction = GetCurrentTurnAction();
            if (turnAction != null) turnAction.Start();
        }
        else
        {
            if (turnAction != null)
            {
                // 各ステートが進行中ならreturnで抜ける
                if (turnAction.IsEnd())
                {
                    // OnEnd runs before the state switch because that is where each action writes
                    // nextState.
                    turnAction.OnEnd();
                    currentState = nextState;
                    endInitTurn = false;
                }
                else
                {
                    return;
                }
            }
        }
    }
    //base game dont Active 
    public void ToggleBattleGo(bool flg)
    {
        // Shows or hides four areas of the main battle scene together.
        var instance = NewQuestBattleMain.Instance;
        instance.go_BattleArea.SetActive(flg);
        instance.go_ButtonArea.SetActive(flg);
        instance.go_HeaderArea.SetActive(flg);
        instance.go_BlockingCombo.SetActive(flg);
    }
}
}
