/*
 * Models one raid battle: the boss's remaining and maximum toughness, its finder, its members and
 * a shared combo timer, with derived state computed on each read. EscapeDelta, IsTimeout,
 * IsCrushed and IsInvalid turn Created, the boss's EscapeSeconds and BossToughness into an end
 * state. The combo properties turn LimitComboDt into a live count and a damage factor. GetMembers
 * sorts Members in place, so reading CrushMember also reorders Members for every other reader.
 */
using System;
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
	// RaidBossBattleStructureの構造
	//     
	//     id:
	//         RaidBossId
	//             BossId / ボスのID
	//             BossLevel / ボスのレベル
	//             BossToughness / ボスの残りのHP。
	//             MaxBossToughness / ボスの最大HP
	//             FinderId / レイドを出現させたユーザーのId
	//             FinderNickname / レイドを出現させたユーザーのニックネーム
	//             Created / レイドの作成日時
	//             Quest / レイドで利用されるクエスト
	//             Members / レイドに参加したメンバーの配列
	//                 UserId
	//                 TotalDamage
	//                 BattleCount
	//                 Modified
	//                 IsCrusher / トドメを刺したユーザーか
	//                 Rewarded / 報酬を受け取ったか
	//                 IsRewardNotified / 通知されたか
	//             CrushedDt
	//         
	//             LimitComboDt / コンボの制限時間
	//             ComboCount / 現在のコンボ数
	//             LastComboUserId / 最後のコンボしたユーザーのId
	//             MaxComboCount
	// 
	public class RaidBossBattleStructure : BaseStructure
	{
		public RaidBossBattleStructure()
		{
		}
		
		#region --- properties ---
		
		public string BossId { get; set; }
		public int BossLevel { get; set; }
		public int BossToughness { get; set; }
		public int MaxBossToughness { get; set; }
		public string FinderId { get; set; }
		public string FinderNickname { get; set; }
		public UtilTime Created { get; set; }
		public UtilTime Modified { get; set; }
		
		public QuestStructure Quest { get; set; }
		public List<RaidBossBattleMemberStructure> Members { get; set; }
		
		public UtilTime CrushedDt { get; set; }
		
		public UtilTime LimitComboDt { get; set; }
		public int ComboCount { get; set; }
		public string LastComboUserId { get; set; }
		
		public int MaxComboCount { get; set; }
		public double ComboPowerupFactor { get ; set; }
		
		public Boolean IsFinder(UserStructure user)
		{
			if (user.Id == FinderId)
			{
				return true;
			}
			return false;
		}
		
		public Boolean IsMember(UserStructure user)
		{
			// Linear scan by UserId; Members must be non-null, and an empty list gives false.
			for (int i = 0; i < Members.Count; i++)
			{
				if (Members[i].UserId == user.Id)
				{
					return true;
				}
			}
			return false;
		}
		
		public RaidBossStructure Boss
		{
			// Resolved by a linear search of the raid boss list on each read, and EscapeDelta
			// reads it every time.
			get { return RaidBossStructure.Get(BossId); }
		}
		
		/// <summary>
		/// レイドの消去までの残り時間TimeSpanを返す
		/// </summary>
		public TimeSpan EscapeDelta
		{
			get {
				//---------------------------------------------------------------
				// [ 開始地点 + (猶予時間) ] - [ 現在時刻 ] = 残りの時間
				//---------------------------------------------------------------
				
				DateTime now = DateTime.Now;
				// Example: Created 10:00, EscapeSeconds 3600, now 10:45 gives 15 minutes; at 11:05
				// the delta is negative and is clamped to zero below.
				TimeSpan delta = Created.GetDateTime() + TimeSpan.FromSeconds(Boss.EscapeSeconds) - now;
				
				if (delta <= TimeSpan.Zero) {
					return TimeSpan.Zero;
				}
				
				return delta;
			}
		}
		
		public Boolean IsTimeout
		{
			// Because EscapeDelta is clamped, this is true exactly when the deadline has been
			// reached or passed.
			get { return EscapeDelta <= TimeSpan.Zero; }
		}
		
		public Boolean IsCrushed
		{
			get { return BossToughness <= 0; }
		}
		
		public Boolean IsInvalid
		{
			get { return (IsCrushed || IsTimeout); }
		}
		
		public RaidBossBattleMemberStructure CrushMember
		{
			get
			{
				// Searching the damage-sorted list means that, if several members are flagged, the
				// one with the highest damage is returned; null if none is flagged.
				List<RaidBossBattleMemberStructure> members = GetMembers();
				
				int numMembers = members.Count;
				RaidBossBattleMemberStructure ret = null;
				
				for (int i = 0; i < numMembers; i++)
				{
					RaidBossBattleMemberStructure member = members[i];
					if (!member.IsCrusher)
					{
						continue;
					}
					
					ret = member;
					break;
				}
				return ret;
			}
		}
		#endregion
		
		#region --- methods ---
		
		public int MemberCount
		{
			get
			{
				return Members.Count;
			}
		}
		
		public RaidBossBattleMemberStructure GetMember(string key)
		{
			for (int i = 0; i < Members.Count; i++)
			{
				// Matches CachedUser.Id rather than UserId, so each member scanned needs
				// CachedUser set.
				if (Members[i].CachedUser.Id == key)
				{
					return Members[i];
				}
			}
			return null;
		}
		
		public RaidBossBattleMemberStructure GetFinderMember()
		{
			return GetMember(FinderId);
		}
		
		/**ダメージ量の高い順に取得する*/
		public List<RaidBossBattleMemberStructure> GetMembers()
		{
			// List.Sort is not stable, so members with equal TotalDamage may change places between
			// calls.
			Members.Sort(CompareMember);
			return Members;
		}
		
		public static Int32 CompareMember(RaidBossBattleMemberStructure x, RaidBossBattleMemberStructure y)
		{
			// Descending order: x at 100 and y at 200 returns 1, placing y before x.
			if (y.TotalDamage > x.TotalDamage)
			{
				return 1;
			}
			
			if (y.TotalDamage < x.TotalDamage)
			{
				return -1;
			}
			return 0;
		}
		
		public int CurrentComboCount
		{
			get
			{
				// Without a limit, the stored count is taken as live.
				if (LimitComboDt == null)
				{
					return ComboCount;
				}
				
				DateTime nowDt = DateTime.Now;
				// Once the limit has passed, the combo has lapsed even though the stored
				// ComboCount was never reset.
				if (LimitComboDt.GetDateTime() < nowDt)
				{
					return 0;
				}
				
				return ComboCount;
			}
		}
		
		public TimeSpan ComboEndDelta
		{
			get
			{
				DateTime now = DateTime.Now;
				// Zero both when there is no limit and when the limit has already passed.
				if (LimitComboDt == null || LimitComboDt.GetDateTime() < now)
				{
					return TimeSpan.Zero;
				}
				
				return LimitComboDt.GetDateTime() - now;
			}
		}
		
		/// <summary>
		/// Returns the neutral multiplier 1.0 when there is no live combo and the stored
		/// ComboPowerupFactor otherwise; since the count comes from CurrentComboCount, an expired
		/// LimitComboDt also yields 1.0.
		/// </summary>
		public double GetComboPowerupFactor()
		{
			if (CurrentComboCount == 0) {
				//コンボが途切れるとこちらに流れてきます
				return 1.0;
			}
			
			return ComboPowerupFactor;
		}
		
		#endregion
	}
}
