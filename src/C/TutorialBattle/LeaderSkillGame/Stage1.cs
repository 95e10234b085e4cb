/*
 * Runs stage 1 of the mini game, where the player presses while the target's scale is animated.
 * StageStart loads stage data, and StartAnimation shows optional background effects, scales the
 * target in and slides the header down. It then starts the scale animation through the handler
 * event, a per-frame gauge update and the press handler. A press records the current percentage as
 * GameMain.stage1Score, shows an overlay for 0.8 s and ends the stage by raising IsOnEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class Stage1 : Stages
  {
    public event AnimationHandler handler;
    private GameObject go_effects;
    
    public Stage1()
    {
    }

    public void StageStart()
    {
      Logger.Log( "show Stage1!!" );
      LoadStageData();
      StartCoroutine( StartAnimation() );
    }

    public IEnumerator StartAnimation()
    {
      if ( Models.EnviromentOption.GetInstance().BackEffectActive )
      {
        // Effects are made only when background effects are enabled; the panel alpha is set to 0
        // while inactive so the 0.5 s fade starts from fully transparent.
        go_effects = (GameObject)Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/EffectsStage1") );
        go_effects.transform.parent = GameMain.go_ViewArea.transform;
        go_effects.transform.localPosition = new Vector3( 0f, 0f, 0f );
        go_effects.transform.localScale = new Vector3( 1f, 1f, 1f );
        go_effects.SetActive( false );
        
        UIPanel obj = go_effects.GetComponent<UIPanel>();
        obj.alpha = 0;
        go_effects.SetActive( true );
        TweenAlpha.Begin( go_effects, 0.5f, 1f );
      }

      /// ターゲット表示
      showTarget();
      yield return new WaitForSeconds( 1 );

      showHeader();
      
      /// アニメーションを稼働しだす
      animationManager.ActiveAnimation = true;
      // The ActiveAnimation flag set just above keeps both the scale animation and
      // UpdatePercentage running until a press clears it.
      handler += animationManager.Stage1ScaleAnimation;
      // The event is invoked as a delegate that returns the coroutine, with this stage as
      // argument.
      StartCoroutine( handler( this ) );
      StartCoroutine( UpdatePercentage() );
      SetButtonEvents();

      yield return null;
    }

    private void showTarget()
    {
      GameMain.go_Target.SetActive( true );
      // Scales the target to TargetScale over 1.4 s while the coroutine waits only 1 s, so the
      // header starts sliding before the scale-in finishes.
      iTween.ScaleTo( GameMain.go_Target, iTween.Hash( "x", stageObjects.TargetScale.x, "y", stageObjects.TargetScale.y, "islocal", true, "time", 1.4f ) );
    }

    /// <summary>
    /// ヘッダー下スライド
    /// </summary>
    private void showHeader()
    {
      GameMain.go_Header.transform.FindChild( "Headline" ).gameObject.SetActive( true );
      iTween.MoveTo ( GameMain.go_Header , iTween.Hash( "y", 0, "islocal", true, "time", 0.5f ) );
    }

    public void SetButtonEvents()
    {
      // Stage1 and Stage2 both register on go_BoxCollider, so any UIButtonMessage already on it is
      // removed before onPressTarget is hooked up.
      GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = true;
      UIButtonMessage obj = GameMain.go_BoxCollider.GetComponent<UIButtonMessage>();
      if ( obj != null )
      {
        Destroy( obj );
      }

      SetButtonEvent(GameMain.go_BoxCollider , "OnPress", gameObject, "onPressTarget", false );
    }

    /// <summary>
    /// パーセンテージを毎フレーム行いゲージに反映する
    /// </summary>
    public IEnumerator UpdatePercentage()
    {
      UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild( "Gauge" ).gameObject.GetComponent<UIFillProgressBar>();
      GameObject num = GameMain.go_Header.transform.FindChild( "Gauge/Num" ).gameObject;
      UILabel numLabel = num.GetComponent<UILabel>();

      // Loops once per frame until onPressTarget clears ActiveAnimation.
      while ( animationManager.ActiveAnimation )
      {
        int percentage = leaderSkillGameModels.ScaleCalculating( GameMain.go_Target );
        gaugeObject.valueCurrent = percentage;
        numLabel.text = percentage.ToString();
        yield return null;
      }
      yield return null;
    }

    /// <summary>
    /// プレス時の処理
    /// </summary>
    private IEnumerator onPressTarget()
    {
      /// いたちごっこを防ぐ
      GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = false;
      
      // Clearing the flag ends the UpdatePercentage loop, so the value written below is not
      // overwritten by it.
      animationManager.ActiveAnimation = false;

      int percentage = leaderSkillGameModels.ScaleCalculating( GameMain.go_Target );
      GameMain.stage1Score = percentage;
      GameObject num = GameMain.go_Header.transform.FindChild( "Gauge/Num" ).gameObject;
      UILabel numLabel = num.GetComponent<UILabel>();
      numLabel.text = percentage.ToString();

      UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild( "Gauge" ).gameObject.GetComponent<UIFillProgressBar>();
      gaugeObject.valueCurrent = percentage;

      /// ターゲットのオーバーレイ
      SoundManager.Instance.PlaySE( "SE013" );
      GameObject targetOverlay = ( GameObject )Instantiate( 
      TutorialBattleController.Instance.resourceManager.GetPrefab("Prefab/NewQuestBattle/LeaderSkillGame/Objects/TargetOverlay" ) );
      targetOverlay.transform.parent = GameMain.go_GameField.transform;
      targetOverlay.transform.localPosition = new Vector3( 0f, 0f, 0f );
      targetOverlay.transform.localScale = new Vector3( 1f, 1f, 1f );
      targetOverlay.SetActive( true );
      yield return new WaitForSeconds( 0.8f );

      Destroy( targetOverlay );
      StageEnd();
    }

    public void StageEnd()
    {
      GameMain.go_TargetSpot.SetActive( false );
      GameMain.go_Header.transform.FindChild( "Headline" ).gameObject.SetActive( false );

      /// エフェクト消す
      if ( go_effects != null )
      {
        Destroy( go_effects );
      }

      /// アニメーションのハンドラ初期化
      handler -= animationManager.Stage1ScaleAnimation;

      // The handler was unsubscribed just above so a later start does not add a second
      // Stage1ScaleAnimation; IsOnEnd then lets the owning turn action finish.
      GameMain.turnAction.IsOnEnd = true;
    }
  }
}
