/*
 * Describes a battle reward table from the first data set: amounts of gold, heart, mp and one
 * item, plus the list of reward kinds it may hand out. GetRandomDroppedObject turns the table into
 * a single DroppedObjectStructure of one randomly chosen kind, scaled by a factor, and
 * DroppedObjectStructure can then value or split it. SameValue compares two tables, and Get finds
 * one by key.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;
using Utility.Interfaces;
using LitJson;

namespace Models
{
    public class QuestBattleRewardStructure : BaseStructure {
        public QuestBattleRewardStructure() { }

        public int Gold { get; set; }
        public int Heart { get; set; }
        public int Mp { get; set; }
        public int ItemNum { get; set; }
        public string ItemId { get; set; }
        public List<string> AvailRewardKeys { get; set; }

        public static bool SameValue(QuestBattleRewardStructure x, QuestBattleRewardStructure y) {
            if(x == null && y == null) {
                return true;
            }
            if(x == null || y == null) {
                return false;
            }

            if(x.Gold != y.Gold) {
                return false;
            }
            if(x.Heart != y.Heart) {
                return false;
            }
            if(x.Mp != y.Mp) {
                return false;
            }
            if(x.ItemNum != y.ItemNum) {
                return false;
            }
            if(x.ItemId != y.ItemId) {
                return false;
            }

            // Keys are compared in order, so the same kinds listed in a different order are
            // unequal.
            if(x.AvailRewardKeys != null && y.AvailRewardKeys != null) {
                if(x.AvailRewardKeys.Count != y.AvailRewardKeys.Count) {
                    return false;
                }
                for(var i=0; i<x.AvailRewardKeys.Count; i++) {
                    if(x.AvailRewardKeys[i] == y.AvailRewardKeys[i]) {
                        continue;
                    }
                    return false;
                }
            } else {
                if(x.AvailRewardKeys != null || y.AvailRewardKeys != null) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Picks one key from AvailRewardKeys with G.Instance.RND and fills only that field, scaled
        /// by factor, truncated, and floored at 1. Gold 30 at factor 0.5 gives 15. Gold 3 at factor
        /// 0.2 gives 0.6, which truncates to 0 and is raised to 1, and a zero base amount also
        /// yields 1. A key other than the four kinds returns an empty drop whose GetRewardType is
        /// null. A null AvailRewardKeys throws.
        /// </summary>
        public DroppedObjectStructure GetRandomDroppedObject(float factor) {
            var key = this.AvailRewardKeys[ G.Instance.RND.Next(0, this.AvailRewardKeys.Count) ];
            var obj = new DroppedObjectStructure();
            if(key == "gold") {
                obj.Gold = (int)(this.Gold * factor);
                if(obj.Gold <= 1) {
                    obj.Gold = 1;
                }
            }
            else if(key == "heart") {
                obj.Heart = (int)(this.Heart * factor);
                if(obj.Heart <= 1) {
                    obj.Heart = 1;
                }
            }
            else if(key == "mp") {
                obj.Mp = (int)(this.Mp * factor);
                if(obj.Mp <= 1) {
                    obj.Mp = 1;
                }
            }
            else if(key == "item") {
                obj.ItemId = this.ItemId;
                obj.ItemNum = (int)(this.ItemNum * factor);
                if(obj.ItemNum <= 1) {
                    obj.ItemNum = 1;
                }
            }
            return obj;
        }

        [NoExport] public ItemStructure Item {
            get {
                return ItemStructure.Get(ItemId);
            }
        }

        public static QuestBattleRewardStructure Get(string key) {
            var m = QuestBattleRewardStructure.All();
            var result = BaseStructure.BinarySearchFromList<QuestBattleRewardStructure>(m, key);
            return result;
        }

        public static List<QuestBattleRewardStructure> All() {
            return G.Instance.DataFirst.St.QuestBattleRewards;
        }

    }

}
