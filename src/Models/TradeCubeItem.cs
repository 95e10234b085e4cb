/*
 * Trades cubes for the reward named by RewardKey through Urls.CUBE_TRADE. TradeCube's
 * ShouldProcess returns true only when St exists, RewardKey is set and CubeTradeStructure.Get
 * finds an entry for it. Its explicit IDeferredServerApi members forward to the inherited methods.
 * The log structure also carries reward data, reward flags and a card-get log.
 */
using System.Collections.Generic;
using Utility;
using Utility.Server;

namespace Models
{
    #region TradeCubeItemLogStructure
    public class TradeCubeItemLogStructure : ApiLogBase
    {
        /// <summary>
        /// RewardDatas starts as an empty list, while RewardLogs and CardGetLog stay null unless
        /// assigned.
        /// </summary>
        public TradeCubeItemLogStructure()
        {
            RewardDatas = new System.Collections.Generic.List<RewardData>();
        }

        public string RewardKey { get; set; }
        public System.Collections.Generic.List<RewardData> RewardDatas { get; set; }
        public System.Collections.Generic.List<bool> RewardLogs { get; set; }
        public GachaLogStructure CardGetLog { get; set; }
    }
    #endregion

    // data送信用の構造体
    // 基本は親と同じになるが都度オーバーライドして使え
    public class ServerForTradeCubeItem : DratalorServerBase
    {
        protected override void Init()
        {
            // 通信用URL設定
            Url = Urls.CUBE_TRADE;
        }
    }

    // logの構造体とserverを関連づける。
    public class TradeCube : ApiBase<TradeCubeItemLogStructure, ServerForTradeCubeItem>, IDeferredServerApi
    {

        public override bool ShouldProcess()
        {
            if (St == null || St.RewardKey == null)
            {
                return false;
            }

            if (CubeTradeStructure.Get(St.RewardKey) == null)
            {
                return false;
            }

            return true;
        }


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
