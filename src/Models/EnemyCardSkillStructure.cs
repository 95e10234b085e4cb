/*
 * Holds an enemy skill entry from the first data set that pairs a card skill id with a trigger
 * rate. Get finds an entry by key in All(), and Skill resolves the referenced card skill again on
 * every read.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;
using Utility.Interfaces;
using C.NewQuestBattle.Model;
using LitJson;

namespace Models
{
    public class EnemyCardSkillStructure : BaseStructure {
        public EnemyCardSkillStructure() { }

        public string SkillId { get; set; }
        public double SkillTriggerRate { get; set; }

        /// <summary>
        /// Two nulls are equal and one null is not. SkillId is compared as a string, and the rate
        /// uses exact double equality.
        /// </summary>
        public static bool SameValue(EnemyCardSkillStructure x, EnemyCardSkillStructure y) {
            if(x == null && y == null) {
                return true;
            }
            if(x == null || y == null) {
                return false;
            }
            if(x.SkillId != y.SkillId) {
                return false;
            }
            if(x.SkillTriggerRate != y.SkillTriggerRate) {
                return false;
            }
            return true;
        }

        [NoExport] public CardSkillStructure Skill {
            get {
                return CardSkillStructure.Get(SkillId);
            }
        }

        public static EnemyCardSkillStructure Get(string key) {
            var m = EnemyCardSkillStructure.All();
            var result = BaseStructure.BinarySearchFromList<EnemyCardSkillStructure>(m, key);
            return result;
        }

        /// <summary>
        /// Returns the shared list itself, so a change to it affects every later Get.
        /// </summary>
        public static List<EnemyCardSkillStructure> All() {
            return G.Instance.DataFirst.St.EnemySkills;
        }
    }

}
