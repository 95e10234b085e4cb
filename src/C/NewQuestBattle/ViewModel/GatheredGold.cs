/*
 * Shows the battle's gatheredGold on the Label child. StartGetAnimation refreshes that value and
 * pulses the counter, so the gold total must be updated before it is called.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class GatheredGold : drataLorSceneBehaviour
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
            int gold = battle.gatheredGold;

            UpdateText(transform.FindChild("Label").gameObject, gold.ToString());
        }

        public IEnumerator StartGetAnimation()
        {
            UpdateView();
            iTween.PunchScale(gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "islocal", true, "time", 0.2f));

            // The wait outlasts the 0.2 s pulse, so a caller yielding on this resumes after the
            // pulse has ended.
            yield return new WaitForSeconds(0.5f);
        }
    }
}
