namespace Models
{
    /// <summary>
    /// Quest stage log extended with opponent and attack point data for PvP.
    /// </summary>
    public class PvPStageLogStructure : QuestStageLogStructure
    {
        /// <summary>
        /// 対戦相手.
        /// </summary>
        public string OpponentId { get; set; }

        /// <summary>
        /// 消費したAPT.
        /// </summary>
        public int UseAttackPt { get; set; }

        /// <summary>
        /// 相手情報.
        /// </summary>
        public PvPCacheDataOpponentStructure Opponent { get; set; }

        /// <summary>
        /// 相手に勝ったか.
        /// </summary>
        public bool IsWinnder { get; set; }
    }
}
