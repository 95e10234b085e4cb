using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A message shown when the player gives up a battle.
    /// </summary>
    public class BattleGiveupTipsStructure : BaseStructure
    {
        public string Body { get; set; }

        public static bool SameValue(BattleGiveupTipsStructure x, BattleGiveupTipsStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.Body == y.Body;
        }

        /// <summary>
        /// One message at random, or null when there is none.
        /// </summary>
        public static BattleGiveupTipsStructure GetRandomOne()
        {
            List<BattleGiveupTipsStructure> all = All();
            if (all == null || all.Count == 0)
            {
                return null;
            }
            return all[UnityEngine.Random.Range(0, all.Count)];
        }

        public static BattleGiveupTipsStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<BattleGiveupTipsStructure> All()
        {
            return G.Instance.DataThird.St.BattleGiveupTips;
        }
    }
}
