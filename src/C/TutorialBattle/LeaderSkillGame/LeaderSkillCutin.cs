/*
 * Shows a static row of cut-in cards for every unit the player owns. Appear fetches the battle and
 * resource singletons, takes OwnUnitStatuses, fills the cards through UpdateView and only then
 * activates this object. Each card at the unit's index gets its wide image texture. It also gets
 * an element effect picked by GetEffectTypeName, but only when background effects are enabled in
 * the environment options.
 */
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace C.TutorialBattle.LeaderSkillGame
{
  public class LeaderSkillCutin : drataLorBehaviour
  {
    public List<GameObject> Cards;
    public QuestBattle battle;
    public QuestBattleResourceManager resourceManager;
    public List<UnitStatus> Structures;

    public void Appear()
    {
      this.battle = QuestBattle.GetInstance();
      this.resourceManager = QuestBattleResourceManager.GetInstance();

      this.Structures = battle.OwnUnitStatuses;
      UpdateView();
      gameObject.SetActive( true );
    }

    

    /// <summary>
    /// 表示更新
    /// </summary>
    public void UpdateView()
    {
      // Cards must hold an entry for every own unit; the first unit lacking image info stops the
      // loop, so its card and all later ones stay as they were.
      for( int i = 0; i < Structures.Count; i++ )
      {
        UnitStatus unit = Structures[i];
        AssetBundleInfoStructure abInfo = unit.ucard.Card.Image640x158AbInfo;
        if ( abInfo == null )
        {
          return;
        }
        GameObject go = Cards[i].transform.FindChild("Inner/Image").gameObject;
        SetUITexture( go, resourceManager.GetTexture( abInfo.Id ) );

        // Each call instantiates new effect objects, so running UpdateView again adds another
        // effect under each card.
        if ( EnviromentOption.GetInstance().BackEffectActive )
        {
          CardTypeStructure cardType = unit.ucard.Card.Type;
          showTypeEffect( Cards[i], GetEffectTypeName( cardType ) );
        }
        Cards[i].SetActive( true );
      }
    }

    /// <summary>
    /// エレメントエフェクト
    /// </summary>
    private GameObject showTypeEffect( GameObject card, string typeName )
    {
      GameObject cutinTypeEffect = (GameObject)Instantiate( TutorialBattleController.Instance.resourceManager.GetPrefab("QuestMbCutinEffect/" + typeName ) );
      cutinTypeEffect.transform.parent = card.transform.FindChild("Inner");
      cutinTypeEffect.transform.localPosition = new Vector3( 0f, 0f, 0f );
      cutinTypeEffect.transform.localScale = new Vector3( 2.4f, 2.4f, 2.4f );
      return cutinTypeEffect;
    }

    public string GetEffectTypeName( CardTypeStructure cardType )
    {
      string effectName = string.Empty;
      // Same mapping as in GaugeMaxCutin: unmatched or null key names give the fire effect.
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
