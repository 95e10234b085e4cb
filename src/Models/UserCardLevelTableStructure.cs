/*
 * Level table row that gives, for one level key, the experience value for each of the five rank
 * types and the three sozai types. GetKeikenByLevel turns the level into its string key, fetches
 * the row with the binary-search Get, and returns the field that matches the type string.
 * SameValue compares all eight values but not Id.
 */
using System.Collections.Generic;
namespace Models
{
    /// <summary>
    /// マーカスター
    /// ユーザー側カードがレベルアップするときに加算される経験値
    /// </summary>
    public class UserCardLevelTableStructure : BaseStructure
    {
        public UserCardLevelTableStructure() { }
        public int Rank1Keiken { get; set; }
        public int Rank2Keiken { get; set; }
        public int Rank3Keiken { get; set; }
        public int Rank4Keiken { get; set; }
        public int Rank5Keiken { get; set; }
        public int Sozai2Keiken { get; set; }
        public int Sozai3Keiken { get; set; }
        public int Sozai4Keiken { get; set; }

        public static bool SameValue( UserCardLevelTableStructure x, UserCardLevelTableStructure y )
        {
            if ( x == null && y == null ) { return true; }
            if ( x == null || y == null ) { return false; }

            if ( x.Rank1Keiken != y.Rank1Keiken ) { return false; }
            if ( x.Rank2Keiken != y.Rank2Keiken ) { return false; }
            if ( x.Rank3Keiken != y.Rank3Keiken ) { return false; }
            if ( x.Rank4Keiken != y.Rank4Keiken ) { return false; }
            if ( x.Rank5Keiken != y.Rank5Keiken ) { return false; }
            if ( x.Sozai2Keiken != y.Sozai2Keiken ) { return false; }
            if ( x.Sozai3Keiken != y.Sozai3Keiken ) { return false; }
            if ( x.Sozai4Keiken != y.Sozai4Keiken ) { return false; }

            return true;
        }

        /// <summary>
        /// 指定Typeのレベルに必要な経験値を返します
        /// </summary>
        /// <param name="type">タイプ</param>
        /// <param name="level">レベル</param>
        /// <returns>経験値</returns>
        public static int GetKeikenByLevel(string type, int level)
        {
            // Rows are keyed by strings, so the level number is converted to text. For example,
            // level 12 looks up key "12".
            UserCardLevelTableStructure UserCardLevelTableStructure = UserCardLevelTableStructure.Get( level.ToString() );

            // Type names are matched exactly and case-sensitively. Only "rank1" to "rank5" and
            // "sozai2" to "sozai4" are recognized.
            if(type == "rank1")
            {
                return UserCardLevelTableStructure.Rank1Keiken;
            }
            
            if(type == "rank2")
            {
                return UserCardLevelTableStructure.Rank2Keiken;
            }
            
            if(type == "rank3")
            {
                return UserCardLevelTableStructure.Rank3Keiken;
            }
            
            if(type == "rank4")
            {
                return UserCardLevelTableStructure.Rank4Keiken;
            }
            
            if(type == "rank5")
            {
                return UserCardLevelTableStructure.Rank5Keiken;
            }
            
            if(type == "sozai2")
            {
                return UserCardLevelTableStructure.Sozai2Keiken;
            }
            
            if(type == "sozai3")
            {
                return UserCardLevelTableStructure.Sozai3Keiken;
            }
            
            if(type == "sozai4")
            {
                return UserCardLevelTableStructure.Sozai4Keiken;
            }

            // Any other type string, such as "sozai1" or "Rank1", gives 0 rather than an error.
            return 0;
        }

        /// <summary>
        /// Finds the row with BaseStructure's binary search over the list from All.
        /// </summary>
        public static UserCardLevelTableStructure Get( string key )
        {
            var all = All();
            var st = BaseStructure.BinarySearchFromList<UserCardLevelTableStructure>( all, key );
            return st;
        }

        /// <summary>
        /// The rows come from the DataThird data of the G singleton.
        /// </summary>
        public static List<UserCardLevelTableStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.UserCardLevelTables;
            return li;
        }
    }
}
