/*
 * Sells a chosen quantity of an item on the client and queues the sale for Urls.UPDATE_SELL_ITEM.
 * Init clears the selection and creates St.ItemData. After SelectedItem and SellNum are set,
 * ProcessOnApp deducts the count, credits SellGold times SellNum and adds the quantity to
 * St.ItemData under the item id. ShouldProcess returns true while the queued quantities sum to
 * more than zero.
 */
using System.Collections.Generic;
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateSellItemLogStructure
    public class UpdateSellItemLogStructure : ApiLogBase
    {
        /// <summary>
        /// Maps an item id to the total quantity sold, so repeated sales of one item add up under a
        /// single key.
        /// </summary>
        public Dictionary<string, int> ItemData { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateSellItem : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_SELL_ITEM;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateSellItem : ApiBase<UpdateSellItemLogStructure, ServerForUpdateSellItem>, IDeferredServerApi
    {
        /**宣言*/

        // 選択アイテム
        public ItemStructure SelectedItem { get; set; }

        // 売却数
        public int SellNum { get; set; }

        public UpdateSellItem()
        {
            noGiveup = true;
        }


        /// <summary>
        /// 処理がPOSTデータに適している場合はTrue
        /// </summary> 
        public override bool ShouldProcess()
        {
            if (this.St == null || null == this.St.ItemData)
            {
                return false;
            }

            // さらに値の存在チェック
            int itemNum = 0;
            // For example, {a: 2, b: 0} sums to 2 and passes, while an empty map sums to 0 and
            // fails.
            foreach (int num in this.St.ItemData.Values)
            {
                itemNum += num;
            }

            if (itemNum > 0)
            {
                return true;
            }

            return false;
        }

        public int GetSellNum()
        {
            return SellNum;
        }
        public void SetSellNum(int itemNum)
        {
            SellNum = itemNum;
        }

        public int GetSellGold()
        {
            if (SelectedItem == null)
            {
                return 0;
            }

            // For example, SellGold 40 and SellNum 3 give 120; with no selection the result is 0.
            return SelectedItem.SellGold * SellNum;
        }


        public override void Init()
        {
            // このモデルで使われるべきデータを初期化する
            SelectedItem = null;
            SellNum = 0;
            // リクエスト用データ
            St.ItemData = new Dictionary<string, int>();
        }

        /// <summary>
        /// アプリ上の変更処理
        /// </summary>
        public void ProcessOnApp()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // Gold is computed from SellNum and the item's SellGold before the held count is
            // reduced.
            int gold = GetSellGold();
            UserItemStructure userUitem = Utility.Singleton<G>.Instance.User.St.GetUitem(SelectedItem.Id);
            userUitem.Num -= SellNum;
            Utility.Singleton<G>.Instance.User.St.UpdateUitem(userUitem);
            Utility.Singleton<G>.Instance.User.St.AddGold(gold);
            // POST用のデータを追加
            updateRequestData();
        }

        /// <summary>
        /// POST用のデータを追加
        /// </summary>
        public void updateRequestData()
        {
            string itemKey = SelectedItem.Id;
            // For example, selling 2 and then 3 of the same item leaves ItemData[id] at 5.
            if (St.ItemData.ContainsKey(itemKey))
            {
                St.ItemData[itemKey] += SellNum;
            }
            else
            {
                St.ItemData[itemKey] = SellNum;
            }
        }

        /// <summary>
        /// These explicit IDeferredServerApi members forward to the inherited methods of the same
        /// names.
        /// </summary>
        ErrorLogStructure IDeferredServerApi.GetServerError()
        {
            return GetServerError();
        }

        UserStructure IDeferredServerApi.GetUser()
        {
            return GetUser();
        }

        bool IDeferredServerApi.ShouldUpdateMelleTorata()
        {
            return ShouldUpdateMelleTorata();
        }
    }
}
