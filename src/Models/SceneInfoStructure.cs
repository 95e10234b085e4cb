/*
 * Describes one scene's settings: its name, group, BGM, and header and footer text. Get scans
 * All(), read from DataThird's St, in list order and returns the first record whose SceneName
 * equals the key, or null when none does. SameValue compares the five string fields in order and
 * does not look at Id.
 */
using System.Collections.Generic;

namespace Models
{
    public class SceneInfoStructure : BaseStructure
    {
        //SceneInfoシート
        /// <summary>
        /// シーン名
        /// </summary>
        public string SceneName { get; set; }

        /// <summary>
        /// シーン種別
        /// </summary>
        public string SceneGroupName { get; set; }

        /// <summary>
        /// BGM
        /// </summary>
        public string BGM { get; set; }

        /// <summary>
        /// ヘッダ文言
        /// </summary>
        public string HeaderText { get; set; }

        //<summary>
        // フッダ文言
        //</summary>
        public string FooterText { get; set; }

        public static bool SameValue(SceneInfoStructure x, SceneInfoStructure y)
        {
            // Two nulls compare equal and a null against a record compares unequal. String !=
            // compares contents, so separate string objects with the same text match.
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else if (x.SceneName != y.SceneName)
            {
                return false;
            }
            else if (x.SceneGroupName != y.SceneGroupName)
            {
                return false;
            }
            else if (x.BGM != y.BGM)
            {
                return false;
            }
            else if (x.HeaderText != y.HeaderText)
            {
                return false;
            }
            else if (x.FooterText != y.FooterText)
            {
                return false;
            }
            return true;
        }

        public static SceneInfoStructure Get(string key)
        {
            foreach (var data in All())
            {
                // Matching is by SceneName, not Id, and is exact and case-sensitive. With
                // duplicate names, only the first one in list order is returned.
                if (key == data.SceneName)
                {
                    return data;
                }
            }
            return null;
        }
        public static List<SceneInfoStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.SceneInfos;
        }

    }
}
