/*
 * Master record for a displayable item object, holding a name and the key of its image asset
 * bundle info. Get finds one by Id through BaseStructure's binary search over the DataThird list.
 * The coin, cube, gem, gold and gacha point wrappers read their names from these records.
 */
using System.Collections.Generic;

namespace Models
{
    public class ItemObjectStructure : BaseStructure
    {
        public ItemObjectStructure() { }

        public string Name { get; set; }
        public string ImageAssetBundleInfoKey { get; set; }

        /// <summary>
        /// Compares Name and the image key only, not Id.
        /// </summary>
        public static bool SameValue( ItemObjectStructure x, ItemObjectStructure y )
        {
            if ( x == null && y == null ) { return true; }
            if ( x == null || y == null ) { return false; }

            if ( x.Name != y.Name ) { return false; }
            if ( x.ImageAssetBundleInfoKey != y.ImageAssetBundleInfoKey ) { return false; }

            return true;
        }


        [LitJson.NoExport]
        public AssetBundleInfoStructure ImageAssetBundleInfo
        {
            get
            {
                // Resolves the key on every read rather than storing the asset info.
                return AssetBundleInfoStructure.Get( this.ImageAssetBundleInfoKey );
            }
        }

        public static ItemObjectStructure Get( string key )
        {
            var all = All();
            var st = BaseStructure.BinarySearchFromList<ItemObjectStructure>( all, key );
            return st;
        }

        public static List<ItemObjectStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.ItemObjects;
            return li;
        }
    }
}
