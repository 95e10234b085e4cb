/*
 * First turn action: it starts GameMain.StartGame, waits for IsOnEnd, then clears the flag and
 * sets nextState to Stage1.
 */
namespace C.NewQuestBattle.LeaderSkillGame {
// ゲームスタートアクション
public class StartGameTurnAction : GameTurnActionBase
{
    public StartGameTurnAction(GameMain context)
        : base(context) { }
    public override void Start()
    {
        // 対象のスクリプトUpdate処理呼んで動かす
        Logger.Log("start : StartGameTurnAction");
        GameMain.StartGame.StageStart();
    }

    public override bool IsEnd()
    {
        return IsOnEnd;
    }

    public override void OnEnd()
    {
        Logger.Log("end : StartGameTurnAction");
        IsOnEnd = false;
        // 次のゲームステートを設定
        GameMain.nextState = GameSceneState.Stage1;
    }
}
}
