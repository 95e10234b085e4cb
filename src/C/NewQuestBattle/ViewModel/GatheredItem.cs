/*
 * Shows the number of entries in the battle's gatheredItemIds on the Label child.
 * StartGetAnimation recounts them and pulses the counter, so a new item must be added to the list
 * first.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class GatheredItem : drataLorSceneBehaviour
    {
        public QuestBattle battle;                 // battleモデル
        public QuestBattleResourceManager resourceManager;  // リソースマネージャ

        public void Init()
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();

            UpdateView();
        }

        public void UpdateView()
        {
            int gatheredItemTotal = battle.gatheredItemIds.Count;

            UpdateText(transform.FindChild("Label").gameObject, gatheredItemTotal.ToString());
        }

        public IEnumerator StartGetAnimation()
        {
            UpdateView();
            iTween.PunchScale(gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "islocal", true, "time", 0.2f));

            // Returns after one frame while the 0.2 s pulse keeps running, so callers do not wait
            // for it.
            yield return null;
        }
    }
}
