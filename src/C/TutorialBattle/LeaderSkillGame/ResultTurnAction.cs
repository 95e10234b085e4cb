/*
 * Drives the result step. Start launches Result.StageStart, and IsEnd reports the IsOnEnd flag
 * that Result.GameEnd raises. OnEnd clears the flag, sets the next state to None and ends the
 * turn.
 */
namespace C.TutorialBattle.LeaderSkillGame
{
  public class ResultTurnAction : GameTurnActionBase
  {
    public ResultTurnAction ( GameMain context ): base( context ){}
    
    /// <summary>
    /// ゲームメインでこのタスクが呼ばれたら
    /// 最初に呼ばれるよ
    /// </summary>
    public override void Start()
    {
      Logger.Log( "start : ResultTurnAction" );
      GameMain.Result.StageStart();
    }

    /// <summary>
    /// isEnd　が呼ばれまくるので　trueだったら
    /// OnEnd()が呼び出されます。
    /// </summary>
    /// <returns></returns>
    public override bool IsEnd()
    {
      return IsOnEnd;
    }

   
    /// <summary>
    /// タスクが完了したときに呼ばれるメソッド
    /// アニメーションなどの処理はここに
    /// </summary>
    public override void OnEnd()
    {
      Logger.Log( "end : ResultTurnAction" );
      IsOnEnd = false;
      GameMain.nextState = GameSceneState.None;
      GameMain.EndTurn();
    }
  }
}
