/*
 * A user's stock of one item, where Id is the item's Id and Num is the count held. Item resolves
 * that Id through the item master, and MaxDeckNum caps Num by the item's deck limit.
 */
using C.NewQuestBattle.Model;
using LitJson;

namespace Models
{
    public class UserItemStructure : BaseStructure
    {
        public UserItemStructure() { }

        public int Num { get; set; }

        /// <summary>
        /// Compares Num only, so records for different items with the same count are equal.
        /// </summary>
        public static bool SameValue( UserItemStructure x, UserItemStructure y )
        {
            if ( x == null && y == null )
            {
                return true;
            }
            else if ( x == null || y == null )
            {
                return false;
            }

            if ( x.Num != y.Num )
            {
                return false;
            }

            return true;
        }

        [LitJson.NoExport]
        public ItemStructure Item { get { return ItemStructure.Get( this.Id ); } set { this.Id = value.Id; } }

        /// <summary>
        /// 装備に使用できる最大数
        /// </summary>
        [LitJson.NoExport]
        public int MaxDeckNum
        {
            get
            {
                // For example, 7 held with a limit of 5 gives 5, and 3 held gives 3.
                var num = this.Num;
                var item = this.Item;
                if ( num > item.MaxDeckNum )
                {
                    num = item.MaxDeckNum;
                }
                return num;
            }
        }

        public static UserItemStructure Create( ItemStructure item )
        {
            // A new record starts at a count of 1 for the given item.
            return new UserItemStructure()
            {
                Id = item.Id,
                Num = 1,
                Item = item
            };
        }
    }
}
