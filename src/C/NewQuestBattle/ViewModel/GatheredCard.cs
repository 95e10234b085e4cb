/*
 * Keeps the collected-card counter in step with the battle's gatheredCardIds. When a card is
 * gained, it pulses the counter, plays a sound and shows a rank-specific effect. The count is read
 * at call time, so the new card must already be in the list before StartGetAnimation runs.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class GatheredCard : drataLorSceneBehaviour
    {
        public QuestBattle battle;                 // battleモデル
        public QuestBattleResourceManager resourceManager;  // リソースマネージャ

        public void Init()
        {
            battle = QuestBattle.GetInstance();
            resourceManager =     QuestBattleResourceManager.GetInstance();
           
            UpdateView();
        }

        public void UpdateView()
        {
            int gatheredCardTotal = battle.gatheredCardIds.Count;
            UpdateText(transform.FindChild("Label").gameObject, gatheredCardTotal.ToString());
        }

        public IEnumerator StartGetAnimation(Models.UserCardStructure ucard)
        {
            UpdateView();
            iTween.PunchScale(gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "islocal", true, "time", 0.4f));
            SoundManager.Instance.PlaySE("SE029");
            
            Models.CardStructure card = ucard.Card;
            Models.CardRankStructure cardRank = card.Rank;

            string prefabKey = string.Empty;
            // Ranks map to prefabs as follows: N and N+ share one, R and SR each have their own,
            // and UR and LGR share the same one. Any other abbreviation leaves the key empty.
            if (cardRank.Abbr == "N" || cardRank.Abbr == "N+")
            {
                prefabKey = "Prefab/NewQuestBattle/Animation/GetNormal";
            }
            else if (cardRank.Abbr == "R")
            {
                prefabKey = "Prefab/NewQuestBattle/Animation/GetRare";
            }
            else if (cardRank.Abbr == "SR")
            {
                prefabKey = "Prefab/NewQuestBattle/Animation/GetSRare";
            }
            else if (cardRank.Abbr == "UR")
            {
                prefabKey = "Prefab/NewQuestBattle/Animation/GetURare";
            }
            else if (cardRank.Abbr == "LGR")
            {
                prefabKey = "Prefab/NewQuestBattle/Animation/GetURare";
            }

            // With an empty key no effect is spawned and the three-second wait is skipped, so the
            // coroutine ends after one frame.
            if (!string.IsNullOrEmpty(prefabKey))
            {
                GameObject go = (GameObject)Instantiate(resourceManager.GetPrefab(prefabKey));

                go.transform.parent = this.transform;
                // The effect is a child of the counter, offset slightly and shown at 40% width and
                // height. It is destroyed after three seconds.
                go.transform.localPosition = new Vector3(2f, -15f, -150f);
                go.transform.localScale = new Vector3(0.4f, 0.4f, 1f);

                yield return new WaitForSeconds(3.0f);
                Object.Destroy(go);
            }

            yield return null;
        }
    }
}
