namespace Models
{
	/// <summary>
	/// PvPバトルログの最小単位
	/// </summary>
	public class PvPEventBattleLogStructure : BaseStructure
	{
		/// <summary>
		/// RankData is looked up from BattleRank on every read.
		/// </summary>
		public PvPEventBattleLogStructure()
		{
		}

		/// <summary>
		/// ユーザーID
		/// </summary>
		/// <value>The user identifier.</value>
		public string UserId{get;set;}

		/// <summary>
		/// 対戦相手のID
		/// </summary>
		/// <value>The opponent identifier.</value>
		public string OpponentId{get;set;}

		/// <summary>
		/// ユーザーの勝敗発表時点での情報
		/// </summary>
		/// <value>The user.</value>
		public PvPCacheDataUserStructure UserByCacheData{get;set;}

		/// <summary>
		/// 対戦相手の勝敗発表時点での情報
		/// </summary>
		/// <value>The opponent.</value>
		public PvPCacheDataOpponentStructure OpponentByCacheData{get;set;}

		/// <summary>
		/// ログ結果発表時の勝敗
		/// </summary>
		/// <value>The battle rank.</value>
		public string BattleRank{get;set;}

		/// <summary>
		/// 結果発表時の結果ログ
		/// </summary>
		/// <value>The result log.</value>
		public PvPQuestResultLogStructure ReusltLog{ get; set;}

		/// <summary>
		/// バトル結果
		/// </summary>
		/// <value>The rank data.</value>
		public UserRankStructure RankData{ get{ return UserRankStructure.Get(BattleRank);}}

	}
}
