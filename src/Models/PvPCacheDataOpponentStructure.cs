/*
 * Holds a snapshot of an opponent's profile for PvP matching: identity, level, comment, activity
 * times, and leader and deck enemy cards. RankData looks up RankKey through UserRankStructure.Get
 * on every read.
 */
using System.Collections.Generic;
using Models.Util;

namespace Models
{
	/// <summary>
	/// PvPマッチング時の対戦相手の状態を保持する
	/// </summary>
	public class PvPCacheDataOpponentStructure : BaseStructure
	{
		public PvPCacheDataOpponentStructure()
		{
		}
		public string UserId{get;set;}

		public string Nickname{ get; set;}

		public int Level{ get; set;}

		public string Comment{ get; set;}

		public UtilTime LastActionDt{ get; set;}

		public UtilTime LastLoginDt{ get; set;}

		public EnemyCardStructure LeaderUcard{ get; set;}

		public List<EnemyCardStructure> DeckUcards{ get; set;}

		public string RankKey{ get; set;}

		public UserRankStructure RankData{ get{ return UserRankStructure.Get(RankKey);} }
		
	}
}
