/*
 * Plain record of one user's part in a raid battle, with no logic of its own.
 */
using System;
using Utility;

namespace Models
{
	// RaidBossBattleMemberStructureの構造
	//     
	//     RaidBossBattleMemberId
	//             UserId / ユーザID
	//             TotalDamage
	//             BattleCount
	//             Modified / 次回Extendsまでの時間。これによって、RaidBossBattle（レイド）の残り時間が変わる。
	//             IsCrusher / トドメを刺したユーザか
	//             Rewarded / 報酬を受け取ったか
	//             IsRewardNotified / 報酬通知をしたか
	//             CachedUser
	// 
	public class RaidBossBattleMemberStructure : BaseStructure
	{
		public RaidBossBattleMemberStructure()
		{
		}
		
		#region --- properties ---
		
		/// <summary>
		/// IsMember matches on this field, while GetMember matches CachedUser.Id instead.
		/// </summary>
		public string UserId { get; set; }
		/// <summary>
		/// Sort key for RaidBossBattleStructure.CompareMember, which puts the highest damage first.
		/// </summary>
		public int TotalDamage { get; set; }
		public int BattleCount { get; set; }
		public Models.Util.UtilTime Modified { get; set; }
		/// <summary>
		/// CrushMember returns the first member in damage order that has this flag set.
		/// </summary>
		public Boolean IsCrusher { get; set; }
		public Boolean Rewarded { get; set; }
		public Boolean IsRewardNotified { get; set; }
		public CachedUserStructure CachedUser { get; set; }
		
		#endregion
	}
}
