using System.Collections.Generic;
using System.Linq;
using Utility;

namespace Models
{
    /// <summary>
    /// A story. KlassName names its script (and tells tutorial and event stories apart); a story
    /// whose Id is a quest's Id belongs to that quest.
    /// </summary>
    public class StoryStructure : BaseStructure
    {
        public int SortKey { get; set; }
        public string KlassName { get; set; }
        public string StoryName { get; set; }

        [LitJson.NoExport]
        public QuestStructure Quest
        {
            get { return QuestStructure.Get(Id); }
        }

        public string GetStoryName()
        {
            return StoryName;
        }

        public static bool SameValue(StoryStructure x, StoryStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.SortKey == y.SortKey && x.KlassName == y.KlassName && x.StoryName == y.StoryName;
        }

        public static StoryStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<StoryStructure> All()
        {
            return G.Instance.DataSecond.St.Stories;
        }

        /// <summary>
        /// All stories by SortKey; stories with the same SortKey keep their Id order.
        /// </summary>
        public static List<StoryStructure> AllOrdered()
        {
            return All().OrderBy(x => x.SortKey).ToList();
        }
    }
}
