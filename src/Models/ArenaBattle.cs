/*
 * Reports an arena battle result to the endpoint set in ServerForArenaBattle. Do writes the win
 * flag and opponent id into St, then hands PutJson a completion handler that reports success or
 * failure through the caller's callback.
 */
using System;
using System.Collections;
using Utility;
using Utility.Server;
using UnityEngine;

namespace Models
{
    #region ArenaBattleStructure
    public class ArenaBattleStructure : ApiLogBase
    {
        public string OpponentId { get; set; }
        public bool IsWin { get; set; }
        public ArenaBattleResultStructure Result { get; set; }
    }

    public class ArenaBattleResultStructure : BaseStructure
    {
        public int EffectEventPt { get; set; }
        public bool IsRankup { get; set; }
        public RewardData RankupReward { get; set; }
    }
    #endregion

    #region ArenaBattle
    public class ServerForArenaBattle : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.ARENA_BATTLE_RESULT;
        }
    }

    public class ArenaBattle : ApiBase<ArenaBattleStructure, ServerForArenaBattle>
    {
        public IEnumerator Do(bool isWin, string OpponentId, Action<bool> callback)
        {
            St.IsWin = isWin;
            St.OpponentId = OpponentId;
            return PutJson(() => 
            {
                // A server error is logged and turned into callback(false); the caller gets true
                // only when St.Error is null once the request completes.
                if (St.Error != null)
                {
                    Logger.Log(St.Error.ToString());
                    callback(false);
                    return;
                }
                callback(true);
            });
        }
    }
    #endregion
}
