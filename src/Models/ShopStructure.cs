/*
 * Shop records of the master data, compared by Id and looked up by key with BinarySearchFromList
 * over the Shops list of DataThird.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A shop of the master data.
    /// </summary>
    public class ShopStructure : BaseStructure
    {
        /// <summary>
        /// Both null counts as equal and exactly one null as unequal; past those checks only the
        /// Ids decide.
        /// </summary>
        public static bool SameValue(ShopStructure x, ShopStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.Id == y.Id;
        }

        public static ShopStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<ShopStructure> All()
        {
            return G.Instance.DataThird.St.Shops;
        }
    }
}
