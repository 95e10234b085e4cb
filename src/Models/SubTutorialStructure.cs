/*
 * Help page records from the SubTutorials list of DataThird, found by key through Get; SameValue
 * compares their two string lists entry by entry, in order, through SameList.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// The help pages of a screen, keyed by the scene name: sprites of the asset bundle
    /// AbinfoKeys[0], shown in SpriteNames order.
    /// </summary>
    public class SubTutorialStructure : BaseStructure
    {
        public List<string> AbinfoKeys { get; set; }
        public List<string> SpriteNames { get; set; }

        /// <summary>
        /// Id is not compared: two records match when both of their lists match, and two null
        /// records match.
        /// </summary>
        public static bool SameValue(SubTutorialStructure x, SubTutorialStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return SameList(x.AbinfoKeys, y.AbinfoKeys) && SameList(x.SpriteNames, y.SpriteNames);
        }

        /// <summary>
        /// A null list matches only another null list; otherwise the lists match when they have the
        /// same count and equal strings at each index, so the same names in another order do not
        /// match.
        /// </summary>
        static bool SameList(List<string> x, List<string> y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            if (x.Count != y.Count)
            {
                return false;
            }
            for (int i = 0; i < x.Count; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static SubTutorialStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<SubTutorialStructure> All()
        {
            return G.Instance.DataThird.St.SubTutorials;
        }
    }
}
