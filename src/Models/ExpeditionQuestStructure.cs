/*
 * Describes an expedition quest and provides value comparison, restriction checks, lookup and
 * ordering for it. Quests come from the list on Singleton<G>.Instance.DataThird. Get finds a quest
 * by key through BaseStructure.BinarySearchFromList, so that list must be kept in the order the
 * search expects. UserExpeditionQuestStructure reuses CompareLevelBaseTimeId to sort user quests.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Models.Util;
using Utility;

namespace Models
{
	public class ExpeditionQuestStructure : BaseStructure
	{
		public ExpeditionQuestStructure() : base() {}

		public string Name { get; set; }
		public string EnemyType { get; set; }
		public int Level { get; set; }
		public int BaseTimeRequired { get; set; }
		public int MinTimeRequired { get; set; }
		public int MaxTimeRequired { get; set; }
		public List<RestrictionData> Restrictions { get; set; } // type, value, restriction_id の配列
		public int UcardKeiken { get; set; } // 経験値
		public List<RewardData> RewardDatas { get; set; } // type, percent, rewards_id の配列
		/// <summary>
		/// Field-by-field equality that treats two nulls as equal and one null as unequal. The
		/// restriction and reward lists must match in length and in element order, and a null list
		/// equals only another null list.
		/// </summary>
		public static bool SameValue(ExpeditionQuestStructure x, ExpeditionQuestStructure y)
		{
			if (x == null && y == null) return true;
			if (x == null || y == null) return false;
			
			if (x.Name != y.Name) return false;
			if (x.EnemyType != y.EnemyType) return false;
			if (x.Level != y.Level) return false;
			if (x.BaseTimeRequired != y.BaseTimeRequired) return false;
			if (x.MinTimeRequired != y.MinTimeRequired) return false;
			if (x.MaxTimeRequired != y.MaxTimeRequired) return false;
			if (x.UcardKeiken != y.UcardKeiken) return false;
			
			if (x.Restrictions != null && y.Restrictions != null) {
				if (x.Restrictions.Count != y.Restrictions.Count) return false;
				for (int i = 0; i < x.Restrictions.Count; i++) {
					if (!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i])) return false;
				}
			} else {
				if (x.Restrictions != null || y.Restrictions != null) return false;
			}
			
			if (x.RewardDatas != null && y.RewardDatas != null) {
				if (x.RewardDatas.Count != y.RewardDatas.Count) return false;
				for (int i = 0; i < x.RewardDatas.Count; i++) {
					if (!RewardData.SameValue(x.RewardDatas[i], y.RewardDatas[i])) return false;
				}
			} else {
				if (x.RewardDatas != null || y.RewardDatas != null) return false;
			}

			return true;
		}

		[NoExport]
		public CardTypeStructure GetEnemyType { get { return CardTypeStructure.GetByKeyName(EnemyType); } }

		public bool AllRestrictionIsCleared(UserStructure user)
		{
			// A new RestrictionHandler is built on each call from the current Restrictions list.
			RestrictionHandler restrictionHandlerRestrictionHandler = new RestrictionHandler (this.Restrictions);
			return restrictionHandlerRestrictionHandler.AllRestrictionIsCleared (user);
		}

		public static List<ExpeditionQuestStructure> All()
		{
			return Singleton<G>.Instance.DataThird.St.ExpeditionQuests;
		}

		public static ExpeditionQuestStructure Get(string key)
		{
			List<ExpeditionQuestStructure> all = ExpeditionQuestStructure.All();
			return BaseStructure.BinarySearchFromList<ExpeditionQuestStructure>(all, key);
		}
		
		public static int CompareLevelBaseTimeId(ExpeditionQuestStructure x, ExpeditionQuestStructure y)
		{
			// Orders by Level, then BaseTimeRequired, then Id, all ascending. E.g. levels 3 and 5
			// give -2, so the level-3 quest sorts first. Neither argument may be null.
			int level = x.Level - y.Level;
			if (level != 0)
			{
				return level;
			}
			int baseTimeRequired = x.BaseTimeRequired - y.BaseTimeRequired;
			if (baseTimeRequired != 0)
			{
				return baseTimeRequired;
			}
			return string.Compare(x.Id, y.Id);
		}
	}
}
