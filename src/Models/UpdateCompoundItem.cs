/*
 * Crafts an item from its compound materials on the client and queues the result for the server.
 * Init creates St.ItemKeys, and CanProcessOnApp checks that the user holds enough of each material
 * for SelectedItem. ProcessOnApp then adds one of the item, deducts the materials and appends the
 * item id to St.ItemKeys. ShouldProcess returns true once at least one id is queued, so repeated
 * crafts accumulate in one list.
 */
using System.Collections.Generic;
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateCompoundItemLogStructure
    public class UpdateCompoundItemLogStructure : ApiLogBase
    {
        /// <summary>
        /// Each craft appends one id, so crafting the same item twice lists its id twice.
        /// </summary>
        public List<string> ItemKeys { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateCompoundItem : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_COMPOUND_ITEM;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateCompoundItem : ApiBase<UpdateCompoundItemLogStructure, ServerForUpdateCompoundItem>, IDeferredServerApi
    {
        /**宣言*/

        // 錬成の対象アイテム
        public ItemStructure SelectedItem { get; set; }

        /*初期化*/

        public UpdateCompoundItem()
        {
            noGiveup = true;
        }

        /// <summary>
        /// 処理がPOSTデータに適している場合はTrue
        /// </summary> 
        public override bool ShouldProcess()
        {
            // A null ItemKeys, as left before Init runs, counts as nothing to send.
            if (this.St == null || null == this.St.ItemKeys)
            {
                return false;
            }

            if (null != this.St.ItemKeys && this.St.ItemKeys.Count > 0)
            {
                return true;
            }

            return false;
        }

        public override void Init()
        {

            // アイテム一覧
            St.ItemKeys = new System.Collections.Generic.List<string>();


        }

        /*処理*/

        /// <summary>
        /// 錬成に必要な素材が揃っている場合はTrue
        /// </summary>
        public bool CanProcessOnApp()
        {

            // Every required material must be held in at least the required amount. GetUitem
            // returns a zero-count entry for a known item the player has never held, never null.
            foreach (UserItemStructure element in SelectedItem.CompoundElements)
            {
                // element.Num is the required amount. For example, needing 3 while holding 2 gives
                // 2 < 3, and the check fails.
                UserItemStructure userItem = Utility.Singleton<G>.Instance.User.St.GetUitem(element.Item.Id);
                if (userItem.Num < element.Num)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// 錬成成功して. アプリ上の変更処理
        /// </summary>
        public void ProcessOnApp()
        {
            // This method does not recheck material counts, so call CanProcessOnApp first;
            // SelectedItem must be set, and the deductions below are not clamped.
            UserItemStructure userUitem = Utility.Singleton<G>.Instance.User.St.GetUitem(SelectedItem.Id);
            userUitem.Num += 1;
            Utility.Singleton<G>.Instance.User.St.UpdateUitem(userUitem);
            Utility.Singleton<G>.Instance.User.St.AddCompleteItemId(userUitem.Id);

            foreach (UserItemStructure element in SelectedItem.CompoundElements)
            {
                UserItemStructure elementUitem = Utility.Singleton<G>.Instance.User.St.GetUitem(element.Item.Id);
                // For example, holding 5 of a material that needs 3 leaves 2, which UpdateUitem
                // writes back.
                elementUitem.Num -= element.Num;
                Utility.Singleton<G>.Instance.User.St.UpdateUitem(elementUitem);
            }

            // POST用のデータを追加
            updateRequestData();
        }

        /// <summary>
        /// POST用のデータを追加
        /// </summary>
        public void updateRequestData()
        {
            St.ItemKeys.Add(SelectedItem.Id);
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
