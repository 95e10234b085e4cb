/*
 * Chapter rows of the third master data set: All returns that list, Get finds one by Id, and
 * SameValue compares two rows by Id alone.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A chapter of the story; quests name theirs by ChapterId.
    /// </summary>
    public class ChapterStructure : BaseStructure
    {
        public static bool SameValue(ChapterStructure x, ChapterStructure y)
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

        /// <summary>
        /// Binary search, so All must stay ordered as BaseStructure.Sort leaves it; null when no Id
        /// matches.
        /// </summary>
        public static ChapterStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<ChapterStructure> All()
        {
            return G.Instance.DataThird.St.Chapters;
        }
    }
}
