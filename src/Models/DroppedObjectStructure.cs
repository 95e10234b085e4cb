/*
 * Describes one dropped reward that carries an amount of gold, heart, mp or an item. GetRewardType
 * picks the kind from the first positive field, GetValue reads that field's amount, and Duplicate
 * splits the drop into smaller drops of the same kind, so all three depend on the same field
 * order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Models
{
	public class DroppedObjectStructure
	{
        public DroppedObjectStructure() { }

        public int Gold { get; set; }
        public int Heart { get; set; }
        public int Mp { get; set; }
        public int ItemNum { get; set; }
        public string ItemId { get; set; }

        public ItemStructure GetItem() {
            return ItemStructure.Get(ItemId);
        }

        /// <summary>
        /// Returns the amount in the field that GetRewardType selects, or 0 when no field is
        /// positive.
        /// </summary>
        public int GetValue() {
            if(GetRewardType() == "gold") {
                return Gold;
            }
            if(GetRewardType() == "heart") {
                return Heart;
            }
            if(GetRewardType() == "mp") {
                return Mp;
            }
            if(GetRewardType() == "item") {
                return ItemNum;
            }
            return 0;
        }

        /// <summary>
        /// Splits the drop into divide pieces, each holding the integer share, and any remainder is
        /// lost: Gold 10 with divide 3 gives three drops of 3 gold. The piece count is capped at
        /// the value, so Gold 2 with divide 5 gives two drops of 1. A drop with no positive field,
        /// or a divide of 0, returns an empty list, and the loop never runs with divide 0, so no
        /// division by zero happens. Only item pieces copy ItemId.
        /// </summary>
        public List<DroppedObjectStructure> Duplicate(int divide) {
            var res = new List<DroppedObjectStructure>();
            if(this.GetValue() < divide) {
                divide = this.GetValue();
            }
            for( int i=0; i<divide; i++) {
                var obj = new DroppedObjectStructure();
                if(GetRewardType() == "gold") {
                    obj.Gold = this.Gold / divide;
                    res.Add(obj);
                }
                else if(GetRewardType() == "heart") {
                    obj.Heart = this.Heart / divide;
                    res.Add(obj);
                }
                else if(GetRewardType() == "mp") {
                    obj.Mp = this.Mp / divide;
                    res.Add(obj);
                }
                else if(GetRewardType() == "item") {
                    obj.ItemId = this.ItemId;
                    obj.ItemNum = this.ItemNum / divide;
                    res.Add(obj);
                }
            }
            return res;
        }

        /// <summary>
        /// Checks gold, heart, mp, then item, so a drop with both Gold and Heart set counts as gold
        /// only. Null means every field is zero or negative.
        /// </summary>
        public string GetRewardType() {
            if(Gold > 0) {
                return "gold";
            }
            if(Heart > 0) {
                return "heart";
            }
            if(Mp > 0) {
                return "mp";
            }
            if(ItemNum > 0) {
                return "item";
            }
            return null;
        }
    }
}
