/*
 * Story voice records of the master data, read from the StoryVoices list of DataSecond; SameValue
 * compares their content and Get finds one by key.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
    /// <summary>
    /// A voice of the stories; StoryVoiceInfoKey names the asset bundle of its clip.
    /// </summary>
    public class StoryVoiceStructure : BaseStructure
    {
        public string StoryVoiceInfoKey { get; set; }

        /// <summary>
        /// Only StoryVoiceInfoKey is compared, not Id, so two voices with different Ids but the
        /// same clip key count as the same.
        /// </summary>
        public static bool SameValue(StoryVoiceStructure x, StoryVoiceStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.StoryVoiceInfoKey == y.StoryVoiceInfoKey;
        }

        public static StoryVoiceStructure Get(string key)
        {
            return BinarySearchFromList(All(), key);
        }

        public static List<StoryVoiceStructure> All()
        {
            return G.Instance.DataSecond.St.StoryVoices;
        }
    }
}
