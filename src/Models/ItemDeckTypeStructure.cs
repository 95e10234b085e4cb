/*
 * Master record for an item deck type: a name, a default deck key, and ordered lists of deck keys
 * and position keys. Records are looked up by Id in the DataThird list of the G singleton through
 * BaseStructure's binary search. SameValue compares every field except Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    /// <summary>
    /// マスターデータ
    /// </summary>
    public class ItemDeckTypeStructure : BaseStructure
    {
        public ItemDeckTypeStructure(){}

        public string DefaultDeckKey { get; set; }

        public string Name { get; set; }

        public List<string> DeckKeys {
            get; set;
        }

        public List<string> DeckPosKeys { get; set; }


        public static bool SameValue( ItemDeckTypeStructure x, ItemDeckTypeStructure y )
        {
            if ( x == null && y == null )
            {
                return true;
            }
            else if ( x == null || y == null )
            {
                return false;
            }

            if ( x.DefaultDeckKey != y.DefaultDeckKey ) { return false; }
            if ( x.Name != y.Name ) { return false; }

            // The lists match only when both are null, or when both hold the same strings in the
            // same order. A null list and an empty list count as different.
            if ( x.DeckKeys != null && y.DeckKeys != null )
            {
                if ( x.DeckKeys.Count != y.DeckKeys.Count ) { return false; }
                for ( int i = 0; i < x.DeckKeys.Count; ++i )
                {
                    if ( x.DeckKeys[i] != y.DeckKeys[i] ) { return false; }
                }
            }
            else
            if ( x.DeckKeys != null || y.DeckKeys != null )
            {
                return false;
            }

            // DeckPosKeys follows the same rule, so a slot order that differs but holds the same
            // keys is a mismatch.
            if ( x.DeckPosKeys != null && y.DeckPosKeys != null )
            {
                if ( x.DeckPosKeys.Count != y.DeckPosKeys.Count ) { return false; }
                for ( int i = 0; i < x.DeckPosKeys.Count; ++i )
                {
                    if ( x.DeckPosKeys[i] != y.DeckPosKeys[i] ) { return false; }
                }
            }
            else
            if ( x.DeckPosKeys != null || y.DeckPosKeys != null )
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Looks the key up with BaseStructure's binary search over the list returned by All.
        /// </summary>
        public static ItemDeckTypeStructure Get( string key )
        {
            var all = All();
            var st = BaseStructure.BinarySearchFromList<ItemDeckTypeStructure>( all, key );
            return st;
        }

        public static List<ItemDeckTypeStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.ItemDeckTypes;
            return li;
        }
    }
}
