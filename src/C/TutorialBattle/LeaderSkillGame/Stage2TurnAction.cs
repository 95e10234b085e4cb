/*
 * Drives stage 2 as a turn step. Start launches Stage2.StageStart, and IsEnd reports the IsOnEnd
 * flag that Stage2.ShowResult raises. OnEnd clears the flag and names Result as the next state;
 * unlike ResultTurnAction, it does not call EndTurn.
 */
namespace C.TutorialBattle.LeaderSkillGame{
  public class Stage2TurnAction :  GameTurnActionBase
  {
    public Stage2TurnAction ( GameMain context ) : base ( context ){}
    
    /// <summary>
    /// ゲームメインでこのタスクが呼ばれたら
    /// 最初に呼ばれるよ
    /// </summary>
    public override void Start()
    {
      Logger.Log( "start : Stage2TurnAction" );
      GameMain.Stage2.StageStart();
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
      Logger.Log( "end : Stage2TurnAction" );
      IsOnEnd = false;
      GameMain.nextState = GameSceneState.Result;
    }
  }
}
