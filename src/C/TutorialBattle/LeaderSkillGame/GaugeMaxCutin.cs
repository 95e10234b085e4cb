/*
 * Plays the cut-in shown when the gauge fills. Appear takes the battle's units that have a leader
 * skill, activates this object and starts StartAnimation. The coroutine fades in a dimmed
 * background and a label, then fills either the one SingleCutinCard slot or one DoubleCutinCard
 * slot per unit. Each card gets its unit's wide image texture and an element effect picked by
 * GetEffectTypeName and built by showTypeEffect, and then label and background fade out.
 */
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.TutorialBattle.Util;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class GaugeMaxCutin : drataLorBehaviour
  {
    public GameObject SingleCutinCard;
    public List<GameObject> DoubleCutinCard;
    public GameObject go_Background;
    public GameObject go_Label;
    public QuestBattle battle;
    public C.TutorialBattle.Util.QuestBattleResourceManager resourceManager;
    /// <summary>
    /// Filled by Appear; its count decides both the label height and whether SingleCutinCard or
    /// DoubleCutinCard is used.
    /// </summary>
    public List<UnitStatus> Structures;

    public void Appear()
    {
      this.battle = QuestBattle.GetInstance();
      this.resourceManager = C.TutorialBattle.Util.QuestBattleResourceManager.GetInstance();

      this.Structures = battle.GetHaveLeaderSkillUnits();
      gameObject.SetActive( true );
      StartCoroutine( StartAnimation() );
    }

    /**
     * カットインのアニメーション
     */
    public IEnumerator StartAnimation()
    {
      SoundManager.Instance.PlaySE( "SE017" );
      // Background goes from 0 to 0.8 alpha in 0.1 s, so it dims what is behind rather than hiding
      // it.
      TweenAlpha.Begin( go_Background, 0.1f, 0.8f ).from = 0.0f;
      yield return new WaitForSeconds( 0.1f );
      // One unit puts the label higher (y 60) than two or more (y 10); an empty list also takes
      // the lower spot and shows no card.
      if ( Structures.Count == 1 )
      {
        go_Label.transform.localPosition = new Vector3( 0f, 60f, 0f );
      }
      else
      {
        go_Label.transform.localPosition = new Vector3( 0f, 10f, 0f );
      }
      go_Label.SetActive( true );
      TweenAlpha.Begin( go_Label, 0.1f, 1.0f ).from = 0.0f;

      for ( int i = 0; i < Structures.Count; i++ )
      {
        UnitStatus unit = Structures[i];
	    CardStructure unitUcardCard = unit.ucard.Card;
	    AssetBundleInfoStructure abInfo = unitUcardCard.Image640x158AbInfo;
	    // A unit without wide-image info ends the whole coroutine here, so later cards and the
	    // closing fades are skipped.
	    if( abInfo == null )
	    {
	      yield break;
	    }

        if ( Structures.Count == 1 )
        {
          GameObject go = SingleCutinCard.transform.FindChild( "Inner/Image" ).gameObject;
          SetUITexture( go, resourceManager.GetTexture( abInfo.Id ) );
          CardTypeStructure cardType = unitUcardCard.Type;
          showTypeEffect( SingleCutinCard, GetEffectTypeName( cardType ) );
          SingleCutinCard.SetActive( true );
        }
        else
        {
          // DoubleCutinCard must hold an entry for every index in Structures.
          GameObject go = DoubleCutinCard[i].transform.FindChild( "Inner/Image" ).gameObject;
          SetUITexture( go, resourceManager.GetTexture( abInfo.Id ) );
          CardTypeStructure cardType = unitUcardCard.Type;
          showTypeEffect( DoubleCutinCard[i], GetEffectTypeName( cardType ) );
          DoubleCutinCard[i].SetActive( true );
        }
      }
      // Cards stay up 1.1 s; the label fades before the background, and the object itself is left
      // active.
      yield return new WaitForSeconds( 1.1f );
      TweenAlpha.Begin( go_Label, 0.1f, 0.0f );
      yield return new WaitForSeconds( 0.1f );
      TweenAlpha.Begin( go_Background, 0.1f, 0.0f );
    }

    /// <summary>
    /// エレメントエフェクト
    /// </summary>
    private GameObject showTypeEffect( GameObject card, string typeName )
    {
      // The effect prefab comes from the controller's resource manager, not from the
      // resourceManager field used for the card texture; it is centred under the card's Inner
      // child and scaled by 2.4.
      GameObject cutinTypeEffect = (GameObject)Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab( "QuestMbCutinEffect/" + typeName ) );
      cutinTypeEffect.transform.parent = card.transform.FindChild( "Inner" );
      cutinTypeEffect.transform.localPosition = new Vector3( 0f, 0f, 0f );
      cutinTypeEffect.transform.localScale = new Vector3( 2.4f, 2.4f, 2.4f );
      return cutinTypeEffect;
    }

    public string GetEffectTypeName( CardTypeStructure cardType )
    {
      string effectName = string.Empty;
	  // Unknown key names fall back to the fire effect, as does a null KeyName, which matches no
	  // case.
	  switch( cardType.KeyName )
	  {
	    case "fire":
	      effectName = "MBFireEffect";
	  	break;
	    case "water":
	      effectName = "MBWaterEffect";
	  	break;
	    case "earth":
	      effectName = "MBEathEffect";
	  	break;
	    case "thunder":
	      effectName = "MBThunderEffect";
	  	break;
	    case "ha":
	      effectName = "MBHaEffect";
	  	break;
	    case "ja":
	      effectName = "MBJaEffect";
	  	break;
	    default:
	      effectName = "MBFireEffect";
	  	break;
	  }
	  return effectName;
    }
  }
}
