/*
 * Holds a unit's battle operation settings: turn operation lists, a factor, a target choice type,
 * and the skill trigger type that BattleOperation.ShoudUseSkill reads. It also provides a default
 * and a value comparison.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Models;

namespace C.NewQuestBattle.Model
{
	public class BattleOperationStructure
	{
		public BattleOperationStructure()
		{
		}

		public List<string> TurnOperations
		{
			get;
			set;
		}

		public double CheckType2Factor
		{
			get;
			set;
		}

		public List<string> Type2TurnOperations
		{
			get;
			set;
		}

		public string TargetChoiceType
		{
			get;
			set;
		}

		public string SkillTriggerType
		{
			get;
			set;
		}

		/// <summary>
		/// Gives empty lists and "default" types. With "default" as SkillTriggerType,
		/// BattleOperation uses any skill it has without checking whether it would have an effect.
		/// </summary>
		public static BattleOperationStructure GetDefault()
		{
			return new BattleOperationStructure
			{
				TurnOperations = new List<string>(),
				Type2TurnOperations = new List<string>(),
				TargetChoiceType = "default",
				SkillTriggerType = "default",
			};
		}

		/// <summary>
		/// Two nulls are equal and one null is not. The string fields and CheckType2Factor must
		/// match exactly. Both lists must hold the same strings in the same order, so ["a","b"]
		/// differs from ["b","a"].
		/// </summary>
		public static bool SameValue(BattleOperationStructure x, BattleOperationStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if (x == null || y == null)
			{
				return false;
			}
			if (x.TargetChoiceType != y.TargetChoiceType)
			{
				return false;
			}
			if (x.SkillTriggerType != y.SkillTriggerType)
			{
				return false;
			}
			if (x.CheckType2Factor != y.CheckType2Factor)
			{
				return false;
			}
			if (x.TurnOperations.Count != y.TurnOperations.Count)
			{
				return false;
			}
			for (int i = 0; i < x.TurnOperations.Count; i++)
			{
				if (x.TurnOperations[i] != y.TurnOperations[i])
				{
					return false;
				}
			}
			if (x.Type2TurnOperations.Count != y.Type2TurnOperations.Count)
			{
				return false;
			}
			for (int i = 0; i < x.Type2TurnOperations.Count; i++)
			{
				if (x.Type2TurnOperations[i] != y.Type2TurnOperations[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
