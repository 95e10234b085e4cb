using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A hint shown while a screen loads.
    /// </summary>
    public class TipsStructure : BaseStructure
    {
        public string Body { get; set; }

        public static bool SameValue(TipsStructure x, TipsStructure y)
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
        /// One tip at random among the given keys, or among all tips when no key is given. Keys
        /// that name no tip are passed over; null when none is left.
        /// </summary>
        public static TipsStructure GetRandomOne(List<string> keys)
        {
            var candidates = new List<TipsStructure>();
            if (keys != null && keys.Count > 0)
            {
                foreach (string key in keys)
                {
                    TipsStructure tips = Get(key);
                    if (tips != null)
                    {
                        candidates.Add(tips);
                    }
                }
            }
            else if (All() != null)
            {
                candidates.AddRange(All());
            }
            if (candidates.Count == 0)
            {
                return null;
            }
            return candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }

        public static TipsStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<TipsStructure> All()
        {
            return G.Instance.DataThird.St.Tips;
        }
    }
}
