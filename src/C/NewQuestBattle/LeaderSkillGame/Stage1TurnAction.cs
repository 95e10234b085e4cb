/*
 * Turn action for the first stage: it starts GameMain.Stage1, waits for IsOnEnd, then clears the
 * flag and hands over to Stage2.
 */
namespace C.NewQuestBattle.LeaderSkillGame {
// ステージ1アクション
public class Stage1TurnAction : GameTurnActionBase
{
    public Stage1TurnAction(GameMain context)
        : base(context) { }
    public override void Start()
    {
        // 対象のスクリプトUpdate処理呼んで動かす
        Logger.Log("start : Stage1TurnAction");
        GameMain.Stage1.StageStart();
    }

    public override bool IsEnd()
    {
        return IsOnEnd;
    }

    public override void OnEnd()
    {
        Logger.Log("end : Stage1TurnAction");
        IsOnEnd = false;
        // 次のゲームステートを設定
        GameMain.nextState = GameSceneState.Stage2;
    }
}
}
