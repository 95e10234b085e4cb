/*
 * Plays the cut-in for the units returned by GetHaveLeaderSkillUnits. Appear gathers those units,
 * activates this object and starts StartAnimation. The coroutine fades in the background and
 * label, and fills one card per unit with its 640x158 image and an element effect prefab. It then
 * holds and fades the label and background out. A single unit uses SingleCutinCard with the label
 * placed higher; two or more use DoubleCutinCard by index.
 */
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C.NewQuestBattle.LeaderSkillGame {
public class GaugeMaxCutin : drataLorBehaviour
{
    public GameObject SingleCutinCard;
    /// <summary>
    /// Indexed by unit position when more than one unit is shown, so it needs an entry for each
    /// unit.
    /// </summary>
    public List<GameObject> DoubleCutinCard;
    public GameObject go_Background;
    public GameObject go_Label;
    public QuestBattle battle;
    public QuestBattleResourceManager resourceManager;
    public List<UnitStatus> Structures;

    public void Appear()
    {
        this.battle = QuestBattle.GetInstance();
        resourceManager = QuestBattleResourceManager.GetInstance();
        Structures = battle.GetHaveLeaderSkillUnits();
        gameObject.SetActive(true);
        StartCoroutine(StartAnimation());
    }
    public IEnumerator StartAnimation() {
        SoundManager.Instance.PlaySE("SE017");
        // The background fades from alpha 0 to 0.8 over 0.1 s, and the wait lets it finish before
        // the label appears.
        TweenAlpha.Begin(go_Background, 0.1f, 0.8f).from = 0;
        yield return new WaitForSeconds(0.1f);
        // The label sits at y=60 for a single card and at y=10 otherwise.
        if (Structures.Count == 1) {
            this.go_Label.transform.localPosition = new Vector3(0, 60, 0);
        }
        else {
            this.go_Label.transform.localPosition = new Vector3(0, 10, 0);
        }
        this.go_Label.SetActive(true);
        TweenAlpha.Begin(this.go_Label, 0.1f, 1f).from = 0;
        for (int i = 0; i < Structures.Count; i++) {
            var unit = Structures[i];
            var unitUcardCard = unit.ucard.Card;
            var abInfo = unitUcardCard.Image640x158AbInfo;
            // A unit without image info ends the whole coroutine here, skipping later units and
            // the fade-out.
            if (abInfo == null) {
                yield break;
            }
            if (Structures.Count == 1)
            {
                var go = this.SingleCutinCard.transform.FindChild("Inner/Image").gameObject;
                SetUITexture(go, resourceManager.GetTexture(abInfo.Id));
                var cardType = unitUcardCard.Type;
                showTypeEffect(this.SingleCutinCard, GetEffectTypeName(cardType));
                SingleCutinCard.SetActive(true);

            }
            else
            {
                var go = this.DoubleCutinCard[i].transform.FindChild("Inner/Image").gameObject;
                SetUITexture(go, resourceManager.GetTexture(abInfo.Id));
                var cardType = unitUcardCard.Type;
                showTypeEffect(this.DoubleCutinCard[i], GetEffectTypeName(cardType));
                DoubleCutinCard[i].SetActive(true);
            }
        }
        // After the cards appear: a 0.7 s hold, a 0.1 s label fade, then a 0.1 s background fade
        // that is not waited on.
        yield return new WaitForSeconds(0.7f);
        TweenAlpha.Begin(this.go_Label, 0.1f, 0);
        yield return new WaitForSeconds(0.1f);
        TweenAlpha.Begin(this.go_Background, 0.1f, 0f);
    }
    /// <summary>
    /// Spawns a new effect under the card's Inner child on each call, placed at its origin and
    /// scaled 2.4.
    /// </summary>
    GameObject showTypeEffect(GameObject card, string typeName)
    {
        var effect = (GameObject)Instantiate(NewQuestBattleMain.Instance.resourceManager.GetPrefab("QuestMbCutinEffect/" + typeName));
        effect.transform.parent = card.transform.FindChild("Inner");
        effect.transform.localPosition = new Vector3(0f, 0f, 0f);
        effect.transform.localScale = new Vector3(2.4f, 2.4f, 2.4f);
        return effect;
    }

    /// <summary>
    /// Keys other than the five named ones fall into the fire branch along with fire itself.
    /// </summary>
    public string GetEffectTypeName(Models.CardTypeStructure cardType)
    {
        string name = string.Empty;
        switch (cardType.KeyName)
        {
            case "fire":
            default:
                name = "MBFireEffect"; break;
            case "water":
                name = "MBWaterEffect"; break;
            case "earth":
                name = "MBEathEffect"; break;
            case "thunder":
                name = "MBThunderEffect"; break;
            case "ha":
                name = "MBHaEffect"; break;
            case "ja":
                name = "MBJaEffect"; break;
        }
        return name;
    }
}
}
