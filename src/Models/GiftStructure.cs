/*
 * Gift master record holding a reward, description text and a posting start and end time, with
 * lookups into the gift list in the G singleton's DataThird data. Get finds a gift by Id through
 * BaseStructure's binary search. GetByItemId scans the list for the gift whose reward item_id
 * matches. Name and RewardObject are worked out from RewardData on each read.
 */
using System.Collections.Generic;
using LitJson;

namespace Models
{
    public class GiftStructure : BaseStructure
    {
        public GiftStructure() { }
        /// <summary>
        /// 報酬の内容
        /// </summary>
        public RewardData RewardData { get; set; }
        /// <summary>
        /// ギフトの説明文
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// ギフトの配布開始時間
        /// </summary>
        public Models.Util.UtilTime PostedStartDt { get; set; }
        /// <summary>
        /// ギフトの配布終了時間
        /// </summary>
        public Models.Util.UtilTime PostedExitDt { get; set; }

        /// <summary>
        /// Only Description and RewardData are compared, so the posting times and Id play no part.
        /// Two nulls count as equal.
        /// </summary>
        public static bool SameValue( GiftStructure x, GiftStructure y )
        {
            if( x == null && y == null ) { return true; }
            if( x == null || y == null ) { return false; }
            if( x.Description != y.Description ) { return false; }
            if( !Models.RewardData.SameValue( x.RewardData, y.RewardData ) ) { return false; }
            return true;
        }

        /// <summary>
        /// ギフトの報酬の中身(RewardDataのラッパー)
        /// </summary>
        [LitJson.NoExport]
        public RewardObject RewardObject
        {
            // Converts RewardData on every read, and Name, which summarizes this object, repeats
            // that conversion each time.
            get { return this.RewardData.ToRewardObject();}
        }
        
        /// <summary>
        /// ギフトの名前
        /// </summary>
        [LitJson.NoExport]
        public string Name
        {
            get { return this.RewardObject.GetSummary(); }
        }

        public static GiftStructure Get( string key )
        {
            var all = All();
            var st = BaseStructure.BinarySearchFromList<GiftStructure>( all, key );
            return st;
        }

        /// <summary>
        /// item_idでギフトを１つ特定する
        /// ギフトは複数所持できないので重複しない前提
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static GiftStructure GetByItemId( string key )
        {
            // Returns the first gift in list order whose reward item_id equals key, or null when
            // none does.
            foreach( GiftStructure gift in All() )
            {
                if( gift.RewardData.item_id == key )
                {
                    return gift;
                }
            }
            return null;
        }
        
        /// <summary>
        /// 全ギフトをリストで取得
        /// </summary>
        /// <returns>ギフトリスト</returns>
        public static List<GiftStructure> All()
        {
            var li = Utility.Singleton<Utility.G>.Instance.DataThird.St.Gifts;
            return li;
        }
    }
}
