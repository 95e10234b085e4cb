/*
 * Holds a snapshot of the player's own state for PvP matching: identity, level, comment, activity
 * times, and leader and deck user cards. RankData looks up RankKey through UserRankStructure.Get
 * on every read.
 */
using System.Collections.Generic;
using Models.Util;

namespace Models
{
	/// <summary>
	/// PvPマッチング時のユーザーの状態を保持する
	/// </summary>
	public class PvPCacheDataUserStructure : BaseStructure
	{
		public PvPCacheDataUserStructure()
		{
		}

		public string UserId{get;set;}

		public string Nickname{ get; set;}

		public int Level{ get; set;}

		public string Comment{ get; set;}

		public UtilTime LastActionDt{ get; set;}

		public UtilTime LastLoginDt{ get; set;}

		public UserCardStructure LeaderUcard{ get; set;}

		public List<UserCardStructure> DeckUcards{ get; set;}

		public string RankKey{ get; set;}

		public UserRankStructure RankData{ get{ return UserRankStructure.Get(RankKey);} }


	}
}
