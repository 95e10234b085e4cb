/*
 * Shows an enemy skill's name and level in a window that Init hides, Appear reveals and fills, and
 * Close hides again. Init must run first so the window starts hidden.
 */
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.ViewModel
{
    using UnityEngine;

    using C.NewQuestBattle.Model;
    using C.NewQuestBattle.Util;

    public class EnemySkillWindow : drataLorBehaviour
    {
        public QuestBattle battle;                 // battleモデル
        public QuestBattleResourceManager resourceManager;  // リソースマネージャ

        public void Init()
        {
            battle = QuestBattle.GetInstance();
            resourceManager = QuestBattleResourceManager.GetInstance();
            gameObject.SetActive(false);
        }

        public IEnumerator Appear(Models.UserCardSkillStructure uskill)
        {
            Logger.Log("Appear EnemySkillWindow");
            gameObject.SetActive(true);

            // Example: a skill named Fire at level 3 yields "Fire Lv3".
            UpdateText(transform.FindChild("SkillName").gameObject, string.Format("{0} Lv{1}", 
                uskill.Skill.Name, 
                uskill.Level));

            // Both coroutines finish after one frame, so a caller yielding on them waits no longer
            // than that.
            yield return null;
        }

        public IEnumerator Close()
        {
            Logger.Log("Close EnemySkillWindow");
            gameObject.SetActive(false);
            yield return null;
        }
    }
}
