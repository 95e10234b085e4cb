/*
 * Runs stage 2, where the player presses while target and enemy move by a randomly chosen motion.
 * StageStart loads stage data and sets the score cap from stage 1. StartAnimation fades in an
 * overlay and stage text, optional effects and the header with the cap, then starts the motion and
 * shows the enemy. While the motion runs, UpdatePercentage shows the coverage score. A press stops
 * it, and ShowResult computes the final score, waits for the score text, stores it as
 * GameMain.gameScore and raises IsOnEnd for Stage2TurnAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class Stage2 : Stages
  {
    public event AnimationHandler handler;
    private GameObject go_effects;

    public Stage2()
    {
    }

    public void StageStart()
    {
      Logger.Log( "show Stage2!!" );
      LoadStageData();
      // Set before GetMaxScore is read in StartAnimation, which lifts anything at or below 12 to
      // 12.
      leaderSkillGameModels.maxScore = GameMain.stage1Score;
      StartCoroutine( StartAnimation() );
    }

    public IEnumerator StartAnimation()
    {
      GameMain.go_Overlay.SetActive( true );

      InitGauge();
      // The target fades out while the stage text is shown and fades back in with the enemy once
      // the motion is chosen.
      TweenAlpha.Begin( GameMain.go_Target, 0.7f, 0 );
      TweenAlpha.Begin( GameMain.go_Overlay, 0.3f, 0.8f ).from = 0.0f;
      
      GameObject text = createTextStage2();
      yield return new WaitForSeconds( 1f );
      
      TweenAlpha.Begin( GameMain.go_Overlay, 0.3f, 0 );

      if ( Models.EnviromentOption.GetInstance().BackEffectActive )
      {
        go_effects = ( GameObject )Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab( "Prefab/NewQuestBattle/LeaderSkillGame/Objects/EffectsStage2" ) );
        go_effects.transform.parent = GameMain.go_ViewArea.transform;
        go_effects.transform.localPosition = new Vector3( 0f, 0f, 0 );
        go_effects.transform.localScale = new Vector3( 1f, 1f, 1f );
      }

      yield return new WaitForSeconds( 0.4f );
      GameObject headline   = GameMain.go_Header.transform.FindChild( "Headline" ).gameObject;
      GameObject maxScore  = GameMain.go_Header.transform.FindChild( "MaxScoreText" ).gameObject;
      string score = leaderSkillGameModels.GetMaxScore().ToString();

      headline.GetComponent<UISprite>().spriteName = "Magiabreak_text2";
      // [ffff99] is an NGUI colour code tinting the cap value.
      maxScore.GetComponent<UILabel>().text = "今回の最大魔力 [ffff99]" + score;
      headline.SetActive( true );
      maxScore.SetActive( true );

      SetAnimationType();

      GameMain.go_Enemy.SetActive( true );
      TweenAlpha.Begin( GameMain.go_Target, 0.7f, 1f );
      TweenAlpha.Begin( GameMain.go_Enemy, 0.7f, 1f ).from = 0.0f;
      
      yield return new WaitForSeconds( 1.0f );
      UnityEngine.Object.Destroy( text );

      /// 開始
      StartCoroutine( UpdatePercentage() );
      SetButtonEvents();

      yield return null;
    }

    public void InitGauge()
    {
      UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild( "Gauge" ).gameObject.GetComponent<UIFillProgressBar>();
      UILabel numLabel                 = GameMain.go_Header.transform.FindChild( "Gauge/Num" ).gameObject.GetComponent<UILabel>();

      gaugeObject.valueCurrent = 0;
      numLabel.text = "0";
    }

    private GameObject createTextStage2()
    {
      GameObject textStage2 = (GameObject) Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab( "Prefab/NewQuestBattle/LeaderSkillGame/Objects/TextStage2" ) );
      textStage2.transform.parent = GameMain.go_ViewArea.transform;
      textStage2.transform.localPosition = new Vector3( 0f, 0f, -100f );
      textStage2.transform.localScale = new Vector3( 2f, 2f, 1f );
      return textStage2;
    }

    public void SetAnimationType()
    {
      animationManager.ActiveAnimation = true;

      // The float overload of Random.Range returns a value from 1 to 100 inclusive, split into
      // four bands; e.g. 60.3 selects CircleAnimation, and the first band, 1 to 25, is a little
      // narrower than the rest.
      float rnd = UnityEngine.Random.Range( 1f, 100f );

      if ( rnd <= 25 )
      {
        handler += animationManager.EightAnimation;
      }
      else if ( rnd <= 50 )
      {
        handler += animationManager.SphereAnimation;
      }
      else if ( rnd <= 75 )
      {
        handler += animationManager.CircleAnimation;
      }
      else if ( rnd <= 100 )
      {
        handler += animationManager.LineAnimation;
      }
      // The event fires with this stage and returns the coroutine of the motion added.
      StartCoroutine( handler( this ) );
    }

    public void SetButtonEvents()
    {
      GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = true;
      UIButtonMessage obj = GameMain.go_BoxCollider.GetComponent<UIButtonMessage>();
      if ( obj != null )
      {
        Destroy( obj );
      }

      // Same collider as Stage1, so its old UIButtonMessage is removed before onPressTarget is
      // hooked up.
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
      int count = 0;
      while ( animationManager.ActiveAnimation )
      {
        // Area scoring runs on one frame in three (counts 0, 3, 6 …); the gauge keeps its last
        // value in between.
        if ( count % 3 == 0 )
        {
          int percentage = leaderSkillGameModels.AreaCalculating( GameMain.go_Target, GameMain.go_Enemy );
          gaugeObject.valueCurrent = percentage;
          numLabel.text = percentage.ToString();
        }
        count++;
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
      
      // Ends the UpdatePercentage loop; the score is taken afresh in ShowResult after the 0.2 s
      // pause.
      animationManager.ActiveAnimation = false;
      SoundManager.Instance.PlaySE( "SE015" );
      yield return new WaitForSeconds( 0.2f );

      StartCoroutine( ShowResult() );
    }

    /// <summary>
    /// リザルト表示
    /// </summary>
    public IEnumerator ShowResult()
    {
      GameMain.go_Overlay.SetActive( true );

      TweenAlpha.Begin( GameMain.go_Overlay, 0.3f, 0.8f ).from = 0.0f;

      // Recomputed here rather than read from the gauge, so the final value matches the positions
      // at this moment even between the every-third-frame updates.
      int percentage = leaderSkillGameModels.AreaCalculating( GameMain.go_Target, GameMain.go_Enemy );

      GameObject num = GameMain.go_Header.transform.FindChild( "Gauge/Num" ).gameObject;
      UILabel numLabel = num.GetComponent<UILabel>();

      numLabel.text = percentage.ToString();

      UIFillProgressBar gaugeObject = GameMain.go_Header.transform.FindChild( "Gauge" ).gameObject.GetComponent<UIFillProgressBar>();
      gaugeObject.valueCurrent = percentage;
      
      /// ゲームエフェクト消す
      if ( go_effects != null )
      {
        Destroy( go_effects );
      }

      GameMain.go_Header.transform.FindChild( "Headline" ).gameObject.SetActive( false );
      GameMain.go_Header.transform.FindChild( "MaxScoreText" ).gameObject.SetActive( false );

      // gameScore is stored only after the score text coroutine finishes; Result later passes it
      // to the leader skill cut-in.
      yield return StartCoroutine( TutorialBattleController.Instance.ShowLeaderSkillGameScoreText( percentage ) );

      GameMain.gameScore = percentage;

      GameMain.turnAction.IsOnEnd = true;
      yield return null;
    }

    private GameObject showAnimationText( string type )
    {
      // The prefab path is the Result object path with type appended.
      GameObject textStage2 = (GameObject) Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab( "Prefab/NewQuestBattle/LeaderSkillGame/Objects/Result" + type ) );
      textStage2.transform.parent = GameMain.go_ViewArea.transform;
      textStage2.transform.localPosition = new Vector3( 0f, 0f, -150f );
      textStage2.transform.localScale = new Vector3( 1f, 1f, 1f );
      return textStage2;
    }
  }
}
