/*
 * Scenario records of the master data: an Id comparison and a key lookup through
 * BinarySearchFromList over the list from DataThird.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A scenario of the story.
    /// </summary>
    public class ScenarioStructure : BaseStructure
    {
        /// <summary>
        /// Two nulls match and exactly one null does not; otherwise only the Ids are compared.
        /// </summary>
        public static bool SameValue(ScenarioStructure x, ScenarioStructure y)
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

        public static ScenarioStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<ScenarioStructure> All()
        {
            return G.Instance.DataThird.St.Scenarios;
        }
    }
}
