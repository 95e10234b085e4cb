/*
 * Edits the user's item deck on the client and sends it to Urls.UPDATE_DECK_ITEM when it differs
 * from the starting state. Init keeps a deep copy of the item deck in Default and sets St.ItemDeck
 * from GetItemDeck. ProcessOnApp applies one of four edits, saves the deck with UpdateItemDeck and
 * refreshes St.ItemDeck. ShouldProcess compares Default with St.ItemDeck slot by slot.
 */
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateDeckItemLogStructure
    public class UpdateDeckItemLogStructure : ApiLogBase
    {
        public UserItemDeckStructure ItemDeck { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateDeckItem : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_DECK_ITEM;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateDeckItem : ApiBase<UpdateDeckItemLogStructure, ServerForUpdateDeckItem>, IDeferredServerApi
    {

        //比較用
        public UserItemDeckStructure Default;


        /// <summary>
        /// 遷移させたいシーンの名前
        /// 待機場して今何処にいるかの場所位置
        /// </summary>
        public string RedirectScene { get; set; }

        // 選択位置のIndex
        public int SelectedPosition { get; set; }

        // 選択アイテム
        public ItemStructure SelectedItem { get; set; }

        // 選択が行われた数
        public int SelectedNum { get; set; }

        /**宣言*/

        public UpdateDeckItem()
        {
            // Sets the inherited noGiveup flag.
            noGiveup = true;
        }


        /// <summary>
        /// 処理がPOSTデータに適している場合はTrue
        /// </summary> 
        public override bool ShouldProcess()
        {
            // There is nothing to send until Init has set St.ItemDeck.
            if (this.St == null || this.St.ItemDeck == null)
            {
                return false;
            }

            // 変更された情報の取得
            foreach (string key in Default.DeckData.Keys)
            { 

                // A slot counts as changed when exactly one side is empty, or when both hold items
                // with a different ItemKey or ItemNum. For example, the same item with count 2
                // before and 3 after returns true. Only keys present in Default are visited.
                if( Default.DeckData[key] == null && St.ItemDeck.DeckData[key] != null)
                {
                    return true;
                }

                if (Default.DeckData[key] != null && St.ItemDeck.DeckData[key] == null)
                {
                    return true;
                }

                if (Default.DeckData[key] == null && St.ItemDeck.DeckData[key] == null)
                {
                    continue;
                }

                if (Default.DeckData[key].ItemKey != St.ItemDeck.DeckData[key].ItemKey)
                {
                    return true;
                }

                if (Default.DeckData[key].ItemNum != St.ItemDeck.DeckData[key].ItemNum)
                {
                    return true;
                }


            }


            return false;
        }




        /// <summary>
        /// Default is a deep copy, so later edits to the user's deck leave the comparison baseline
        /// unchanged.
        /// </summary>
        public override void Init()
        {
            //比較用
            Default = Utility.Singleton<G>.Instance.User.St.GetItemDeck().DeepCopy();
            St.ItemDeck = Utility.Singleton<G>.Instance.User.St.GetItemDeck();
        }

        /*処理*/

        /// <summary>
        /// アプリ上の変更処理
        /// </summary>
        public void ProcessOnApp(string type)
        {
            UserItemDeckStructure itemDeck = Utility.Singleton<G>.Instance.User.St.GetItemDeck();

            // type selects the edit: "reset", "unSet", "setFull" or "set". Any other string edits
            // nothing, but the deck is still saved and St refreshed.
            if (type == "reset")
            {
                itemDeck.ResetItems();
            }
            else if (type == "unSet")
            {
                // Positions are passed one-based as strings, so SelectedPosition 0 becomes "1".
                itemDeck.UnsetItem((SelectedPosition + 1).ToString());
            }
            else if (type == "setFull")
            {
                itemDeck.SetFull();
            }
            else if (type == "set")
            {
                // "set" needs SelectedItem, SelectedPosition and SelectedNum to be set first. It
                // passes the user's own item entry to SetItem, not the catalogue item.
                UserItemStructure item = Utility.Singleton<G>.Instance.User.St.GetUitem(this.SelectedItem.Id);
                string position = (SelectedPosition + 1).ToString();
                int num  = SelectedNum;
                itemDeck.SetItem(position, item, num);
            }


            Utility.Singleton<G>.Instance.User.St.UpdateItemDeck(itemDeck);
            // POST用のデータを追加
            updateRequestData();
        }

        /// <summary>
        /// POST用のデータを追加
        /// </summary>
        public void updateRequestData()
        {
            // Reads the deck again after UpdateItemDeck, so the request reflects the saved state.
            St.ItemDeck = Utility.Singleton<G>.Instance.User.St.GetItemDeck();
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
