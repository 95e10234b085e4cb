/*
 * Log type for PvPGetReward, holding battle log keys and details, earned event points and achieved
 * mission keys. It also holds a rank-up key that PvPGetReward checks for being empty.
 */
using System.Collections.Generic;

namespace Models
{
    public class PvPGetRewardLogStructure : ApiLogBase
    {
        //戦歴キー
        public List<string> BattleLogKeys { get; set; }
        //戦歴詳細
        public List<PvPEventBattleLogStructure> BattleLogs { get; set; }
        //獲得ポイント
        public int EventPt { get; set; }
        //達成ミッションキー
        public List<string> AchievedMissionKeys { get; set; }
        //称号マスタID
        public string AchieveRankupKey { get; set; }
    }
}
