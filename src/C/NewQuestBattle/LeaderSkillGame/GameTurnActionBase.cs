/*
 * Base for the per-state turn actions that GameMain.OnUpdate drives. Start runs once when the
 * state begins, IsEnd is polled every frame, and OnEnd runs once after IsEnd returns true. The
 * static factory builds a fresh action for StartGame, Stage1, Stage2 or Result. Any other state,
 * including None, gets null and runs nothing.
 */
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame {
public abstract class GameTurnActionBase
{
    // GameMainスクリプト
    public GameMain GameMain;

    // ターンを終了させるか
    public bool IsOnEnd;

    // コンストラクタ
    public GameTurnActionBase(GameMain context)
    {
        GameMain = context;
    }

    // ターンがスタートした際呼ばれます
    public virtual void Start()
    {
        Logger.Log("Please override void Start");
    }

    // ターンが終了したか返します
    public virtual bool IsEnd()
    {
        Logger.Log("Please override void IsEnd");
        return false;
    }

    // ターンが終了した際一度だけ呼ばれます
    public virtual void OnEnd()
    {
        Logger.Log("Please override void OnEnd");
    }

    // 現在の状態ごとのターンを返します
    public static GameTurnActionBase GetCurrentTurnAction(GameSceneState state, GameMain context)
    {
        switch(state)
        {
            case GameSceneState.StartGame:
                return new StartGameTurnAction(context);
            case GameSceneState.Stage1:
                return new Stage1TurnAction(context);
            case GameSceneState.Stage2:
                return new Stage2TurnAction(context);
            case GameSceneState.Result:
                return new ResultTurnAction(context);
            default:
                return null;
        }
    }
}
}
