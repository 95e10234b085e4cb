/*
 * Turn action for the second stage: it starts GameMain.Stage2, waits for IsOnEnd, then clears the
 * flag and hands over to Result.
 */
namespace C.NewQuestBattle.LeaderSkillGame {
// ステージ2アクション
public class Stage2TurnAction : GameTurnActionBase
{
    public Stage2TurnAction(GameMain context)
        : base(context) { }
    public override void Start()
    {
        // 対象のスクリプトUpdate処理呼んで動かす
        Logger.Log("start : Stage2TurnAction");
        GameMain.Stage2.StageStart();
    }

    public override bool IsEnd()
    {
        return IsOnEnd;
    }

    public override void OnEnd()
    {
        Logger.Log("end : Stage2TurnAction");
        IsOnEnd = false;
        // 次のゲームステートを設定
        GameMain.nextState = GameSceneState.Result;
    }
}
}
