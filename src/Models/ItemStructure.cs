/*
 * Master record for an item: name, descriptions, drop rate, sell price, deck limit, compound
 * recipe, image keys, battle actions and the quests where it can be found. Static helpers read the
 * DataThird item list from the G singleton to look up one item, to filter equippable, compoundable
 * or sellable items, and to map construction material ids to items. Instance members derive flags
 * from the raw fields, turn action data into battle actions, check a user's stock against the
 * recipe and build the findable-location text.
 */
using System.Collections.Generic;
using System.Linq;
using C.NewQuestBattle.Model;
using LitJson;

namespace Models
{
    public class ItemStructure : BaseStructure
    {
        public ItemStructure() { }

        public string Name { get; set; }
        public string Desc { get; set; }
        public double DropRate { get; set; }
        public int SellGold { get; set; }
        public string LibraryDesc { get; set; }
        /// <summary>
        /// Raw integer flag, and ShowLivingField treats only the value 1 as true.
        /// </summary>
        public int ShowLivingFieldVal { get; set; }
        /// <summary>
        /// 装備可能数
        /// </summary>
        public int MaxDeckNum { get; set; }
        /// <summary>
        /// 生成に使用するアイテムのリスト
        /// </summary>
        public List<UserItemStructure> CompoundElements { get; set; }
        // AssetBundleInfoStructure
        public string ImageAssetBundleInfoKey { get; set; }
        public string ImageNoFrameAssetBundleInfoKey { get; set; }
        public string Image30x30AssetBundleInfoKey { get; set; }
        /// <summary>
        /// 対象のセレクト方法
        /// </summary>
        public string TargetSelectKey { get; set; }
        /// <summary>
        /// アクション
        /// </summary>
        public List<BattleActionDataStructure> ActionDatas { get; set; }
        /// <summary>
        /// このアイテムによって発見可能なクエスト
        /// </summary>
        public List<string> FindableQuestKeys { get; set; }

        /// <summary>
        /// Compares every data field except Id. CompoundElements and ActionDatas are compared
        /// element by element through their own SameValue, and FindableQuestKeys string by string.
        /// </summary>
        public static bool SameValue( ItemStructure x, ItemStructure y )
        {
            if ( x.Name != y.Name )
            {
                return false;
            }

            if ( x.Desc != y.Desc )
            {
                return false;
            }

            // DropRate is a double and is compared for exact equality.
            if ( x.DropRate != y.DropRate )
            {
                return false;
            }

            if ( x.SellGold != y.SellGold )
            {
                return false;
            }

            if ( x.LibraryDesc != y.LibraryDesc )
            {
                return false;
            }

            if ( x.ShowLivingFieldVal != y.ShowLivingFieldVal )
            {
                return false;
            }

            if ( x.MaxDeckNum != y.MaxDeckNum )
            {
                return false;
            }

            if ( x.ImageAssetBundleInfoKey != y.ImageAssetBundleInfoKey )
            {
                return false;
            }

            if ( x.ImageNoFrameAssetBundleInfoKey != y.ImageNoFrameAssetBundleInfoKey )
            {
                return false;
            }

            if ( x.Image30x30AssetBundleInfoKey != y.Image30x30AssetBundleInfoKey )
            {
                return false;
            }

            if ( x.TargetSelectKey != y.TargetSelectKey )
            {
                return false;
            }

            // A list pair matches only when both are null, or when both have equal length and
            // pairwise equal elements. A null list against an empty one is a mismatch, and the
            // same rule applies to the two lists below.
            if ( x.CompoundElements != null && y.CompoundElements != null )
            {
                if ( x.CompoundElements.Count != y.CompoundElements.Count )
                {
                    return false;
                }

                for ( int i = 0; i < x.CompoundElements.Count; ++i )
                {
                    if ( !UserItemStructure.SameValue( x.CompoundElements[i], y.CompoundElements[i] ) )
                    {
                        return false;
                    }
                }
            }
            else
            if ( x.CompoundElements != null || y.CompoundElements != null )
            {
                return false;
            }

            if ( x.ActionDatas != null && y.ActionDatas != null )
            {
                if ( x.ActionDatas.Count != y.ActionDatas.Count )
                {
                    return false;
                }

                for ( int i = 0; i < x.ActionDatas.Count; ++i )
                {
                    if ( !BattleActionDataStructure.SameValue( x.ActionDatas[i], y.ActionDatas[i] ) )
                    {
                        return false;
                    }
                }
            }
            else
            if ( x.ActionDatas != null || y.ActionDatas != null )
            {
                return false;
            }

            if ( x.FindableQuestKeys != null && y.FindableQuestKeys != null )
            {
                if ( x.FindableQuestKeys.Count != y.FindableQuestKeys.Count )
                {
                    return false;
                }

                for ( int i = 0; i < x.FindableQuestKeys.Count; ++i )
                {
                    if ( x.FindableQuestKeys[i] != y.FindableQuestKeys[i] )
                    {
                        return false;
                    }
                }
            }
            else
            if ( x.FindableQuestKeys != null || y.FindableQuestKeys != null )
            {
                return false;
            }

            return true;
        }

        [LitJson.NoExport]
        public bool IsDeckItem
        {
            // Any positive deck limit makes the item equippable, and FindEquipables uses the same
            // test.
            get { return this.MaxDeckNum > 0; }
        }

        [LitJson.NoExport]
        public bool ShowLivingField
        {
            get
            {
                // Only 1 gives true, and 0, 2 or any other value gives false.
                return this.ShowLivingFieldVal == 1;
            }
        }

        [LitJson.NoExport]
        public bool CanGenerateByCompound
        {
            get
            {
                // A null recipe and an empty recipe both mean the item cannot be compounded.
                if ( this.CompoundElements == null || this.CompoundElements.Count == 0 )
                {
                    return false;
                }
                return true;
            }
        }

        [LitJson.NoExport]
        public AssetBundleInfoStructure ImageAssetBundleInfo
        {
            get
            {
                // This and the two image properties below resolve their keys again on every read.
                return AssetBundleInfoStructure.Get( this.ImageAssetBundleInfoKey );
            }
        }

        [LitJson.NoExport]
        public AssetBundleInfoStructure ImageNoFrameAssetBundleInfo
        {
            get
            {
                return AssetBundleInfoStructure.Get( this.ImageNoFrameAssetBundleInfoKey );
            }
        }

        [LitJson.NoExport]
        public AssetBundleInfoStructure Image30x30AssetBundleInfo
        {
            get
            {
                return AssetBundleInfoStructure.Get( this.Image30x30AssetBundleInfoKey );
            }
        }

        public List<BattleActionBase> GetActions()
        {
            // Converts each ActionData to a battle action in list order and sets the action's Item
            // to this item, so every returned action carries a reference to the item that produced
            // it.
            List<BattleActionBase> li = new List<BattleActionBase>();

            for ( int i = 0; i < this.ActionDatas.Count; ++i )
            {
                var d = this.ActionDatas[i];
                var act = d.ToObject();
                act.Item = this;
                li.Add( act );
            }

            return li;
        }

        public bool CanGenerate( User user )
        {
            // Without a recipe this returns false at once. Otherwise every ingredient needs a
            // stock of at least its Num. For example, an element needing 3 with 2 held makes the
            // result false.
            if ( !this.CanGenerateByCompound )
            {
                return false;
            }

            foreach ( var element in this.CompoundElements )
            {
                // The user's stock is read through GetUitem with the ingredient's item Id, and the
                // first ingredient that falls short ends the check.
                var haveCount = user.St.GetUitem( element.Item.Id ).Num;
                if ( haveCount < element.Num )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 発見可能情報を取得する
        /// </summary>
        /// <returns>発見可能情報</returns>
        public string GetFindableInfoText()
        {
            // Builds one entry per quest key, each being a bullet followed by the quest's area
            // name, with at most MAX_FINDABLE_INFO_COUNT entries.
            string str = string.Empty;
            int max = ConstantsStructure.Get().MAX_FINDABLE_INFO_COUNT;

            // 基本発見できる場所はそこまで多くない
            if ( FindableQuestKeys.Count < max ) {
                // Lowers the loop bound to the number of keys. For example, 2 keys with a maximum
                // of 5 loops twice.
                max = FindableQuestKeys.Count;
            }

            for ( int i = 0; i < max; ++i ) {
                QuestStructure quest = QuestStructure.Get( FindableQuestKeys[i] );
                // A key that Get cannot resolve adds no text but still receives the newline below,
                // which leaves an empty line in that place.
                if ( quest != null ) {
                    str = str + "・" + quest.Area.Name;
                }
                // 改行とりあえずが消せないので、1つ先の文字列が入らないのであれば制御文字を送らない
                if( i + 1 < max ) {
                    str += "\n";
                }
            }

            // メッセージに送られたアイテムの場合は、ギフト扱いとする
            if ( FindableQuestKeys.Count == 0 && GiftStructure.GetByItemId( this.Id ) != null ) {
                str = "ギフト";
            }

            return str;
        }
        /// <summary>
        /// Finds the item by Id through BaseStructure's binary search over the DataThird item list.
        /// </summary>
        public static ItemStructure Get( string key )
        {
            var all = All();
            var st = BaseStructure.BinarySearchFromList<ItemStructure>( all, key );
            return st;
        }

        public static List<ItemStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.Items;
            return li;
        }

        /// <summary>
        /// Returns a new list, in master list order, of items with a positive MaxDeckNum.
        /// </summary>
        public static List<ItemStructure> FindEquipables()
        {
            var fi = new List<ItemStructure>();

            var items = ItemStructure.All();
            foreach ( var item in items )
            {
                if ( item.MaxDeckNum > 0 )
                {
                    fi.Add( item );
                }
            }
            return fi;
        }

        /// <summary>
        /// Same filter pattern, keeping only items whose recipe is non-empty.
        /// </summary>
        public static List<ItemStructure> FindCompoundables()
        {
            var fi = new List<ItemStructure>();

            var items = ItemStructure.All();
            foreach ( var item in items )
            {
                if ( item.CanGenerateByCompound )
                {
                    fi.Add( item );
                }
            }
            return fi;
        }

        /// <summary>
        /// Skips items the user has no record of or holds zero or fewer of, then keeps those with a
        /// positive SellGold. For example, an item held 4 times with SellGold 0 is left out.
        /// </summary>
        public static List<ItemStructure> GetSellableItems()
        {
            User user = Utility.Singleton<Utility.G>.Instance.User;
            var itemList = new List<ItemStructure>();
            var items = ItemStructure.All();
            foreach ( var item in items )
            {
                // The null test comes first, so Num is read only when a record exists.
                if ( user.St.GetUitem( item.Id ) == null || user.St.GetUitem( item.Id ).Num <= 0 ) {
                    continue;
                }
                if ( item.SellGold > 0 ) {           
                    itemList.Add( item );
                }
            }
            return itemList;
        }

        public static List<ItemStructure> GetConstructionMaterialItems()
        {
            var itemList = new List<ItemStructure>();
            // Ids from the construction material table that match no item are skipped, so the
            // result can be shorter than the id list. Order follows the id list.
            var itemIdList = ConstructionMaterialTableStructure.GetAllMaterialItemIds();

            foreach ( string id in itemIdList )
            {
                ItemStructure m = ItemStructure.Get( id );
                if ( m == null )
                {
                    continue;
                }

                itemList.Add( m );
            }
            return itemList;
        }

    }
}
