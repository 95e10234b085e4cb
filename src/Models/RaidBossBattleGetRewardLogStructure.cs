/*
 * Reward log type for RaidBossBattleGetReward. It holds the raid boss key and battle data, and
 * totals for event points, gacha points and unit-card experience. It also holds the per-source
 * breakdowns of those totals, updated card data, achieved mission keys, random rewards and
 * retrieved gacha coin.
 */
using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// The Default, Finder and Crusher groups each hold the same three values: event points, gacha
    /// points and unit-card experience. Nothing in this class computes the totals from these parts.
    /// </summary>
    public class RaidBossBattleGetRewardLogStructure : ApiLogBase
    {
        //倒した死亡村民
        public string RaidBbKey { get; set; }
        //討伐クエスト
        public RaidBossBattleStructure RaidBb { get; set; }
        //合計討伐ポイント
        public int TotalEventPt { get; set; }
        //合計ガチャポイント
        public int TotalGachaPt { get; set; }
        /// <summary>
        /// This value sits among the totals but pairs with SpeedClearGachaPt in the breakdown block
        /// below.
        /// </summary>
        public int SpeedClearEventPt { get; set; }
        //合計ユニットカード経験値
        public int TotalUcardKeiken { get; set; }

        //初回討伐ポイント
        public int DefaultEventPt { get; set; }
        //初回ガチャポイント
        public int DefaultGachaPt { get; set; }
        //最速クリアガチャポイント
        public int SpeedClearGachaPt { get; set; }
        //討伐ユニットカード経験値
        public int DefaultUcardKeiken { get; set; }

        //帽子討伐系数の討伐ポイント
        public int FinderEventPt { get; set; }
        //帽子討伐系数のガチャポイント
        public int FinderGachaPt { get; set; }
        //帽子討伐系数の経験値
        public int FinderUcardKeiken { get; set; }

        //クラッシュ肩書きの討伐ポイント
        public int CrusherEventPt { get; set; }
        //クラッシュ肩書きのガチャポイント
        public int CrusherGachaPt { get; set; }
        //クラッシュ肩書きの経験値
        public int CrusherUcardKeiken { get; set; }

		//更新資金かカード強化パラメータ
		public Dictionary<string, Dictionary<string, int>> UpdateUcardData { get; set; }

        //達成済みミッションキー
        public List<string> AchivedMissionKeys { get; set; }
        //ランダム報酬
        public List<RewardData> RandomRewards { get; set; }
        /// <summary>
        /// 奪還したガチャコイン
        /// </summary>
        public int RetrievedCoin { get; set; }
    }
}
