/*
 * Shows a static cut-in of every unit in QuestBattle.OwnUnitStatuses. Appear caches the battle and
 * resource singletons, fills one card per unit through UpdateView, then activates the object. Each
 * card gets its 640x158 image. It also gets an element effect prefab, but only when the
 * background-effect option is on. There is no timing or fade here.
 */
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;
using System.Collections.Generic;
using UnityEngine;
namespace C.NewQuestBattle.LeaderSkillGame {
public class LeaderSkillCutin : drataLorBehaviour
    {
        /// <summary>
        /// Matched to units by index, so it needs at least as many entries as OwnUnitStatuses.
        /// </summary>
        public List<GameObject> Cards;
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;
        public List<UnitStatus> Structures;
        public void Appear()
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();
            // All own units, unlike GaugeMaxCutin, which takes GetHaveLeaderSkillUnits.
            Structures = battle.OwnUnitStatuses;
            UpdateView();
            gameObject.SetActive(true);
        }

        public void UpdateView()
        {
            for (var i = 0; i < Structures.Count; i++)
            {
                var unit = Structures[i];
                var abInfo = unit.ucard.Card.Image640x158AbInfo;
                // The first unit without image info stops the loop, leaving that card and all
                // later ones unchanged.
                if (abInfo == null)
                {
                    return;
                }
                var go = Cards[i].transform.FindChild("Inner/Image").gameObject;
                SetUITexture(go, resourceManager.GetTexture(abInfo.Id));
                //　属性エフェクトがオフの時は再生しない
                if (EnviromentOption.GetInstance().BackEffectActive)
                {
                    var cardType = unit.ucard.Card.Type;
                    showTypeEffect(Cards[i], GetEffectTypeName(cardType));
                }
                Cards[i].SetActive(true);

            }
        }

        /// <summary>
        /// Adds a new effect instance under Inner each time UpdateView runs for this card, at the
        /// origin with scale 2.4.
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
        /// Keys other than the five listed map to the fire effect, as fire does.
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
