/*
 * Declares the PvP reward endpoint and its API class. Init puts empty lists in BattleLogKeys and
 * AchievedMissionKeys. IsAchieveRankup and UserRank both read AchieveRankupKey and treat null or
 * empty as no rank-up.
 */
using System.Collections.Generic;

namespace Models
{
    public class ServerForPvPGetReward : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PVP_GET_REWARD;
        }
    }

    public class PvPGetReward : ApiBase<PvPGetRewardLogStructure, ServerForPvPGetReward>
    {
        /// <summary>
        /// Only these two lists are created; BattleLogs is not touched here.
        /// </summary>
        public override void Init()
        {
            //null防止
            St.BattleLogKeys = new List<string>();
            St.AchievedMissionKeys = new List<string>();
        }

        /// <summary>
        /// 昇格が起こったかどうか返す
        /// </summary>
        /// <returns>達成の有無</returns>
        public bool IsAchieveRankup
        {
            get
            {
                return !string.IsNullOrEmpty(St.AchieveRankupKey);
            }
        }

        /// <summary>
        /// 報酬で達成した昇格情報を返す
        /// </summary>
        /// <returns>達成した昇格情報</returns>
        public UserRankStructure UserRank
        {
            get
            {
                // A null or empty key returns null without a lookup, so a non-null UserRank
                // implies IsAchieveRankup is true.
                if (string.IsNullOrEmpty(St.AchieveRankupKey))
                {
                    return null;
                }
                else
                {
                    return UserRankStructure.Get(St.AchieveRankupKey);
                }
            }
        }
    }
}
