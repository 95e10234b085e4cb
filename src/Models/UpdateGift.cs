/*
 * Collects wish-list, gift-sending and gift-receiving actions on the client and sends them
 * together to Urls.UPDATE_GIFT. Init turns FilterWantGift on and creates an empty SendGiftData and
 * ReceiveUgiftKeys. ProcessOnApp records one action per call, chosen by its type string. The
 * IsReceiveUgift and IsSendGiftTarget overloads report what is already queued. ShouldProcess
 * returns true once any of the three parts holds data.
 */
using System.Collections.Generic;
using Utility;
using Utility.Server;

namespace Models
{
    #region UpdateGiftLogStructure
    public class UpdateGiftLogStructure : ApiLogBase
    {
        public System.Collections.Generic.List<string> WantGiftKeys { get; set; }

        public System.Collections.Generic.Dictionary<string, string> SendGiftData { get; set; }

        public System.Collections.Generic.List<string> ReceiveUgiftKeys { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForUpdateGift : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.UPDATE_GIFT;
        }
    }

    // logの構造体とserverを関連づける。
    public class UpdateGift : ApiBase<UpdateGiftLogStructure, ServerForUpdateGift>, IDeferredServerApi
    {

        /**宣言*/

        // "wantGift" || "sendGift"
        public string SelectType { get; set; }

        // 選択ほしいものリストのindex
        public int SelectedWantGiftPosition { get; set; }

        /*
         * WantGiftの格納する
         */
        public GiftStructure SelectedWantGift { get; set; }

        /// <summary>
        /// The user gift whose id a "receiveUgift" action adds to St.ReceiveUgiftKeys.
        /// </summary>
        public UserGiftStructure ReceiveUgift { get; set; }

        // ほしいものでフィルタをかけている場合に使う
        public bool FilterWantGift { get; set; }

        /// <summary>
        /// The gift and friend used together by a "sendGift" action.
        /// </summary>
        public GiftStructure SelectedSendGift { get; set; }
        public UserFriendStructure SelectedSendFriend { get; set; }

        public UpdateGift()
        {
            noGiveup = true;
        }

        public override bool ShouldProcess()
        {
            if (this.St == null)
            {
                return false;
            }

            // WantGiftKeys stays null until a wish-list action assigns it. After that, any
            // wish-list edit counts as something to send, even one that leaves the list as it was.
            if (null != this.St.WantGiftKeys)
            {
                return true;
            }

            // SendGiftData and ReceiveUgiftKeys are created by Init, which must run before this
            // check.
            if (this.St.SendGiftData.Count > 0)
            {
                return true;
            }

            if (this.St.ReceiveUgiftKeys.Count > 0)
            {
                return true;
            }

            return false;
        }

        public override void Init()
        {
            FilterWantGift = true;
            St.SendGiftData = new Dictionary<string, string>();
            St.ReceiveUgiftKeys = new List<string>();
        }

        public bool IsReceiveUgift(UserGiftStructure ugift)
        {
            return IsReceiveUgift(ugift.Id);
        }

        public bool IsReceiveUgift(string key)
        {
            if (St.ReceiveUgiftKeys.Contains(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A friend counts as a target once any gift to them is queued, whichever gift it is.
        /// </summary>
        public bool IsSendGiftTarget(UserFriendStructure friend)
        {
            return IsSendGiftTarget(friend.Id);
        }

        public bool IsSendGiftTarget(string key)
        {
            if (St.SendGiftData.ContainsKey(key))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// アプリ上の変更処理
        /// </summary>
        public void ProcessOnApp(string type)
        {

            // 配列除外
            if (type == "resetWantGift")
            {
                Utility.Singleton<G>.Instance.User.St.UnsetWantGift(SelectedWantGiftPosition);
                // The wish list is edited in the user state first, and the resulting list is then
                // sent whole rather than as a single change.
                St.WantGiftKeys = Utility.Singleton<G>.Instance.User.St.WantGiftKeys;
            }

            // 配列挿入
            else if (type == "setWantGift")
            {
                Utility.Singleton<G>.Instance.User.St.SetWantGift(SelectedWantGiftPosition, this.SelectedWantGift);
                St.WantGiftKeys = Utility.Singleton<G>.Instance.User.St.WantGiftKeys;
            }

            // ギフトの受け取り
            else if (type == "receiveUgift")
            {
                // Receiving the same gift twice adds its id only once.
                if (!St.ReceiveUgiftKeys.Contains(ReceiveUgift.Id))
                {
                    St.ReceiveUgiftKeys.Add(ReceiveUgift.Id);
                }
            }

            // ギフトを送信
            else if (type == "sendGift")
            {
                // Only one gift per friend is queued. A second send to the same friend keeps the
                // first gift and ignores the new one.
                if (!St.SendGiftData.ContainsKey(SelectedSendFriend.Id))
                {
                    St.SendGiftData.Add(SelectedSendFriend.Id, SelectedSendGift.Id);
                }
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
