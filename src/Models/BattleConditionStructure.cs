/*
 * Holds one set of battle tuning values and helpers that read them. SameValue compares two sets
 * field by field. IsWeakType and IsStrongType look up type pairs in the key maps. The skill
 * restriction methods parse CardSkillRestriction into an MP limit. Get finds a set by key in the
 * list from All, which reads the shared data singleton at call time.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Models;

namespace Models
{
	//BattleConditionMst.csv
	public class BattleConditionStructure : BaseStructure
	{
		public BattleConditionStructure()
		{
		}

		public double CriticalRateBase
		{
			get;
			set;
		}

		public double CriticalDamageFactor
		{
			get;
			set;
		}

		public double WeakTypeDamageFactor
		{
			get;
			set;
		}

		public double StrongTypeDamageFactor
		{
			get;
			set;
		}

		public double SparkDamageFactor
		{
			get;
			set;
		}

		/// <summary>
		/// Maps a card type Id to a single target type Id for IsWeakType. Because dictionary keys
		/// are unique, each type pairs with at most one target.
		/// </summary>
		public Dictionary<string, string> WeakTypeKeyMap
		{
			get;
			set;
		}

		/// <summary>
		/// Same shape as WeakTypeKeyMap, read by IsStrongType.
		/// </summary>
		public Dictionary<string, string> StrongTypeKeyMap
		{
			get;
			set;
		}

		public double CriticalDroppedObjectFactor
		{
			get;
			set;
		}

		public double SparkDroppedObjectFactor
		{
			get;
			set;
		}

		public double SparkLimitMillSeconds
		{
			get;
			set;
		}

		public double CounterDefenseFactor
		{
			get;
			set;
		}

		public double BlockAvailMillSeconds
		{
			get;
			set;
		}

		public double BlockPerfectAvailMillSeconds
		{
			get;
			set;
		}

		public double BlockDamageFactor
		{
			get;
			set;
		}

		public double BlockPerfectDamageFactor
		{
			get;
			set;
		}

		public int LeaderSkillGaugeUpdatePerBlockBase
		{
			get;
			set;
		}

		public int LeaderSkillGaugeUpdatePerBlockPerfectBase
		{
			get;
			set;
		}

		public double LeaderSkillGaugeUpdateFactor
		{
			get;
			set;
		}

		public double HealUpdateToughnessFactor
		{
			get;
			set;
		}

		public double HealUpdateToughnessFactor2
		{
			get;
			set;
		}

		public double MissionBlockedRateValue
		{
			get;
			set;
		}

		public double MissionClearBonusFactor
		{
			get;
			set;
		}

		public int MaxDropObjectCount
		{
			get;
			set;
		}

		public int MaxDropGoldCount
		{
			get;
			set;
		}

		public int LeaderSkillGameScoreNormal
		{
			get;
			set;
		}

		public int LeaderSkillGameScoreMiddle
		{
			get;
			set;
		}

		public int LeaderSkillGameScoreBig
		{
			get;
			set;
		}

		public int LeaderSkillGameScoreGreat
		{
			get;
			set;
		}

		public double AttackRewardDropRateLimit
		{
			get;
			set;
		}


		public double AttackRewardDropRateFactorForOverKill
		{
			get;
			set;
		}

		public double MinimumStateAttackEvasionRate
		{
			get;
			set;
		}

		public double InstantDeathRate
		{
			get;
			set;
		}

		public int RaidBbFullPowerFactor
		{
			get;
			set;
		}

		/// <summary>
		/// Read as the prefix "mp_under" or "mp_over" followed by an integer, e.g. "mp_under30".
		/// Null, empty or other text imposes no restriction.
		/// </summary>
		public string CardSkillRestriction
		{
			get;
			set;
		}
		//□メソッド------------------------------------------------------------
		public static bool SameValue(BattleConditionStructure x, BattleConditionStructure y)
		{
			// Doubles are compared with exact equality, so there is no tolerance for rounding. Two
			// nulls are equal and one null is not.
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}

			if (x.CriticalRateBase != y.CriticalRateBase)
			{
				return false;
			}
			if (x.CriticalDamageFactor != y.CriticalDamageFactor)
			{
				return false;
			}
			if (x.WeakTypeDamageFactor != y.WeakTypeDamageFactor)
			{
				return false;
			}
			if (x.StrongTypeDamageFactor != y.StrongTypeDamageFactor)
			{
				return false;
			}
			if (x.SparkDamageFactor != y.SparkDamageFactor)
			{
				return false;
			}
			if (x.CriticalDroppedObjectFactor != y.CriticalDroppedObjectFactor)
			{
				return false;
			}
			if (x.SparkDroppedObjectFactor != y.SparkDroppedObjectFactor)
			{
				return false;
			}
			if (x.SparkLimitMillSeconds != y.SparkLimitMillSeconds)
			{
				return false;
			}
			if (x.CounterDefenseFactor != y.CounterDefenseFactor)
			{
				return false;
			}
			if (x.BlockAvailMillSeconds != y.BlockAvailMillSeconds)
			{
				return false;
			}
			if (x.BlockPerfectAvailMillSeconds != y.BlockPerfectAvailMillSeconds)
			{
				return false;
			}
			if (x.BlockDamageFactor != y.BlockDamageFactor)
			{
				return false;
			}
			if (x.BlockPerfectDamageFactor != y.BlockPerfectDamageFactor)
			{
				return false;
			}
			if (x.LeaderSkillGaugeUpdatePerBlockBase != y.LeaderSkillGaugeUpdatePerBlockBase)
			{
				return false;
			}
			if (x.LeaderSkillGaugeUpdatePerBlockPerfectBase != y.LeaderSkillGaugeUpdatePerBlockPerfectBase)
			{
				return false;
			}
			if (x.LeaderSkillGaugeUpdateFactor != y.LeaderSkillGaugeUpdateFactor)
			{
				return false;
			}
			if (x.HealUpdateToughnessFactor != y.HealUpdateToughnessFactor)
			{
				return false;
			}
			if (x.HealUpdateToughnessFactor2 != y.HealUpdateToughnessFactor2)
			{
				return false;
			}
			if (x.MissionBlockedRateValue != y.MissionBlockedRateValue)
			{
				return false;
			}
			if (x.MissionClearBonusFactor != y.MissionClearBonusFactor)
			{
				return false;
			}
			if (x.MaxDropObjectCount != y.MaxDropObjectCount)
			{
				return false;
			}
			if (x.MaxDropGoldCount != y.MaxDropGoldCount)
			{
				return false;
			}
			if (x.LeaderSkillGameScoreNormal != y.LeaderSkillGameScoreNormal)
			{
				return false;
			}
			if (x.LeaderSkillGameScoreMiddle != y.LeaderSkillGameScoreMiddle)
			{
				return false;
			}
			if (x.LeaderSkillGameScoreBig != y.LeaderSkillGameScoreBig)
			{
				return false;
			}
			if (x.LeaderSkillGameScoreGreat != y.LeaderSkillGameScoreGreat)
			{
				return false;
			}
			if (x.AttackRewardDropRateLimit != y.AttackRewardDropRateLimit)
			{
				return false;
			}
			if (x.AttackRewardDropRateFactorForOverKill != y.AttackRewardDropRateFactorForOverKill)
			{
				return false;
			}
			if (x.MinimumStateAttackEvasionRate != y.MinimumStateAttackEvasionRate)
			{
				return false;
			}
			if (x.InstantDeathRate != y.InstantDeathRate)
			{
				return false;
			}
			if (x.RaidBbFullPowerFactor != y.RaidBbFullPowerFactor)
			{
				return false;
			}
			if (x.CardSkillRestriction != y.CardSkillRestriction)
			{
				return false;
			}

			// Maps are equal only if both are null, or if both have the same count and every key
			// in x maps to the same value in y. Equal counts plus that check also cover y's keys.
			if (x.WeakTypeKeyMap != null && y.WeakTypeKeyMap != null)
			{
				if (x.WeakTypeKeyMap.Count != y.WeakTypeKeyMap.Count)
				{
					return false;
				}
				foreach (KeyValuePair<string, string> kvp in x.WeakTypeKeyMap)
				{
					if (!y.WeakTypeKeyMap.ContainsKey(kvp.Key))
					{
						return false;
					}
					if (y.WeakTypeKeyMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if (x.WeakTypeKeyMap != null || y.WeakTypeKeyMap != null)
			{
				return false;
			}
			if (x.StrongTypeKeyMap != null && y.StrongTypeKeyMap != null)
			{
				if (x.StrongTypeKeyMap.Count != y.StrongTypeKeyMap.Count)
				{
					return false;
				}
				foreach (KeyValuePair<string, string> kvp in x.StrongTypeKeyMap)
				{
					if (!y.StrongTypeKeyMap.ContainsKey(kvp.Key))
					{
						return false;
					}
					if (y.StrongTypeKeyMap[kvp.Key] != kvp.Value)
					{
						return false;
					}
				}
			}
			else if (x.StrongTypeKeyMap != null || y.StrongTypeKeyMap != null)
			{
				return false;
			}

			return true;
		}

		public bool IsWeakType(CardTypeStructure cardType, CardTypeStructure targetCardType)
		{
			// Returns false when the first type has no entry. WeakTypeKeyMap must be non-null here
			// because it is read directly.
			if (!this.WeakTypeKeyMap.ContainsKey(cardType.Id))
			{
				return false;
			}
			return this.WeakTypeKeyMap[cardType.Id] == targetCardType.Id;
		}

		public bool IsStrongType(CardTypeStructure cardType, CardTypeStructure targetCardType)
		{
			// Mirrors IsWeakType, using StrongTypeKeyMap.
			if (!this.StrongTypeKeyMap.ContainsKey(cardType.Id))
			{
				return false;
			}
			return this.StrongTypeKeyMap[cardType.Id] == targetCardType.Id;
		}

		/// <summary>
		/// Checks only the prefix; the number after it is not parsed here.
		/// </summary>
		public bool IsSkillRestrictionQuest()
		{
			string skillRestriction = CardSkillRestriction;
			if (!string.IsNullOrEmpty(skillRestriction))
			{
				if (skillRestriction.StartsWith("mp_under") || skillRestriction.StartsWith("mp_over"))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsSkillRestriction(UserCardSkillStructure uskill)
		{
			// With no skill there is nothing to restrict.
			if (uskill == null)
			{
				return false;
			}
			string skillRestriction = CardSkillRestriction;
			if (!string.IsNullOrEmpty(skillRestriction))
			{
				if (skillRestriction.StartsWith("mp_under"))
				{
					// Replace strips the prefix and leaves the number. With "mp_under30", a skill
					// costing 40 MP is restricted and one costing 30 is not. Text after the prefix
					// that isn't an integer makes int.Parse throw a FormatException.
					int underValue = int.Parse(skillRestriction.Replace("mp_under", string.Empty));
					if (uskill.Skill.UseMp > underValue)
					{
						return true;
					}
				}
				else if (skillRestriction.StartsWith("mp_over"))
				{
					// With "mp_over10", a skill costing 5 MP is restricted and one costing exactly
					// 10 is allowed.
					int overValue = int.Parse(skillRestriction.Replace("mp_over", string.Empty));
					if (uskill.Skill.UseMp < overValue)
					{
						return true;
					}
				}
			}
			return false;
		}

		public static BattleConditionStructure Get(string key)
		{
			List<BattleConditionStructure> tst = All();
			// Searches All() for the set matching key with BinarySearchFromList and returns its
			// result unchanged.
			BattleConditionStructure retObj = BaseStructure.BinarySearchFromList<BattleConditionStructure>(tst, key);
			return retObj;
		}

		#region ( 汎用 関数群 )
		public static List<BattleConditionStructure> All()
		{
			// Reads the battle conditions list from the singleton's DataThird.St, so the result
			// reflects whatever data is loaded when this is called.
			return Utility.Singleton<Utility.G>.Instance.DataThird.St.BattleConditions;
		}

		#endregion
	}
}
