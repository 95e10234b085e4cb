/*
 * Final turn action: it starts the Result stage and finishes once IsOnEnd is set. It then sets
 * nextState to None and calls GameMain.EndTurn, which stops the loop and fires the game-end
 * callback.
 */
namespace C.NewQuestBattle.LeaderSkillGame {
// リザルトアクション
public class ResultTurnAction : GameTurnActionBase
{
    public ResultTurnAction(GameMain context)
        : base(context) { }
    public override void Start()
    {
        // 対象のスクリプトUpdate処理呼んで動かす
        Logger.Log("start : ResultTurnAction");
        GameMain.Result.StageStart();
    }

    public override bool IsEnd()
    {
        return IsOnEnd;
    }

    public override void OnEnd()
    {
        Logger.Log("end : ResultTurnAction");
        IsOnEnd = false;
        // 次のゲームステートを設定
        GameMain.nextState = GameSceneState.None;
        GameMain.EndTurn();
    }
}
}
