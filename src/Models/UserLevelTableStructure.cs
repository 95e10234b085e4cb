/*
 * Level table row holding, for one level key, the experience value, friend limit, deck points and
 * maximum quest points, stored in the DataThird list of the G singleton. GetByLevel turns a level
 * number into its string key and calls the binary-search Get. MaxLevel comes from the constants,
 * not from the table.
 */
using System.Collections.Generic;

namespace Models
{
    public class UserLevelTableStructure : BaseStructure
    {
        public UserLevelTableStructure() { }

        public int Keiken { get; set; }
        public int MaxFriendCount { get; set; }
        
        public int DeckPt { get; set; }
        public int MaxQuestPt { get; set; }

        /// <summary>
        /// Compares the four values but not Id.
        /// </summary>
        public static bool SameValue( UserLevelTableStructure x, UserLevelTableStructure y )
        {
            if ( x == null && y == null ) { return true; }
            if ( x == null || y == null ) { return false; }

            if ( x.Keiken != y.Keiken ) { return false; }
            if ( x.MaxFriendCount != y.MaxFriendCount ) { return false; }
            if ( x.DeckPt != y.DeckPt ) { return false; }
            if ( x.MaxQuestPt != y.MaxQuestPt ) { return false; }

            return true;
        }

        [LitJson.NoExport]
        public static int MaxLevel
        {
            get
            {
                return ConstantsStructure.Get().USER_MAX_LEVEL;
            }
        }

        public static UserLevelTableStructure GetByLevel( int level )
        {
            // For example, level 30 looks up key "30".
            return UserLevelTableStructure.Get( level.ToString() );
        }

        public static UserLevelTableStructure Get( string key )
        {
            var all = All();
            // Finds the row with BaseStructure's binary search over the list from All.
            var st = BaseStructure.BinarySearchFromList<UserLevelTableStructure>( all, key );
            return st;
        }

        public static List<UserLevelTableStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.UserLevelTables;
            return li;
        }
    }
}
