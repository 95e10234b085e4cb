/*
 * Holds a battle rank by name and looks ranks up in the shared rank list.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{

    using M = Models;

    public class UserRankStructure : M.BaseStructure
    {
        public string Name { get; set; }

        #region instance methods
        /// <summary>
        /// Two nulls count as equal and exactly one null does not; otherwise only Name is compared.
        /// </summary>
        public static bool SameValue(M.UserRankStructure x,
                                     M.UserRankStructure y)
        {
            if (System.Object.ReferenceEquals(x, null) == true &&
                System.Object.ReferenceEquals(y, null) == true)
            {
                return true;
            }
            else if (System.Object.ReferenceEquals(x, null) == true ||
                     System.Object.ReferenceEquals(y, null) == true)
            {
                return false;
            }
            if (x.Name != y.Name)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the key in All() through BaseStructure.BinarySearchFromList.
        /// </summary>
        public static M.UserRankStructure Get(string key)
        {
            List<M.UserRankStructure> lst = All();
            M.UserRankStructure ret = M.BaseStructure.BinarySearchFromList<M.UserRankStructure>(lst, key);
            return ret;
        }

        /// <summary>
        /// Reads BattleRanks from DataThird.St on the Singleton&lt;G&gt; instance.
        /// </summary>
        public static List<UserRankStructure> All()
        {
            return Singleton<G>.Instance.DataThird.St.BattleRanks;
        }

        #endregion instance methods
    }
}
