/*
 * Closes the mini game. StageStart loads the stage data and runs StartAnimation, which waits for
 * the leader skill cut-in to finish with the final gameScore and then tears down the game field.
 * It fades the white-out away over 0.3 s, restores the earlier BGM and raises IsOnEnd for
 * ResultTurnAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class Result : Stages
  {
    public Result()
    {
    }

    public override void AfterInit()
    {
    }

    public void StageStart()
    {
      Logger.Log( "show Result!!" );
      LoadStageData();
      StartCoroutine( StartAnimation() );
    }

    public IEnumerator StartAnimation()
    {
      yield return StartCoroutine( TutorialBattleController.Instance.ShowLeaderSkillCutin( GameMain.gameScore ) );
      InitEnd();
      TweenAlpha.Begin( GameMain.go_WhiteOut, 0.3f, 0f );
      yield return new WaitForSeconds( 0.3f );
      GameMain.go_WhiteOut.SetActive( false );

      GameEnd();
    }

    public void InitEnd()
    {
      GameMain.ToggleBattleGo( true );

      int objChildLength = GameMain.go_GameField.transform.childCount;
      // Destroy takes effect at the end of the frame, so childCount and the GetChild indices stay
      // valid through the loop.
      for ( int i = 0; i < objChildLength ; i++ )
      {
        GameObject child = GameMain.go_GameField.transform.GetChild(i).gameObject;
        Destroy( child );
      }

      GameMain.go_GameBackground.SetActive( false );
      GameMain.go_ViewArea.SetActive( false );

      GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = false;
    }

    public void GameEnd()
    {
      StartCoroutine( SoundManager.Instance.ChangeBGM( GameMain.beforeBGM ) );
      GameMain.turnAction.IsOnEnd = true;
    }
  }
}
