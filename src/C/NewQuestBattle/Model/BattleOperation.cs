/*
 * Pairs a unit's operation settings with an optional skill and decides whether that skill is worth
 * using now. ShoudUseSkill reads the trigger type from the settings. Unless that type always
 * fires, it checks the skill's actions in a fixed order against the battle's living units. It
 * returns true at the first action that would have an effect.
 */
using System;
using System.Collections.Generic;
using LitJson;
using C.NewQuestBattle.Model;
using Models;

namespace C.NewQuestBattle.Model
{
	public class BattleOperation
	{
		/// <summary>
		/// Null means the unit has no skill to use, and ShoudUseSkill then always returns false.
		/// </summary>
		public UserCardSkillStructure uskill = null;
		public BattleOperationStructure St = null;
		public BattleOperation(BattleOperationStructure st, UserCardSkillStructure uskill = null)
		{
			this.St = st;
			this.uskill = uskill;
		}

		/// <summary>
		/// Checks run in order and the first match wins, so an AttackAction makes the skill
		/// worthwhile before cure, state removal or state setting are looked at. A TargetSelectKey
		/// other than "self" or "all" can only pass through an AttackAction or a down-type
		/// SetStateAction.
		/// </summary>
		public bool ShoudUseSkill(QuestBattle battle, UnitStatus unitStatus)
		{
			if (uskill == null)
			{
				return false;
			}
			if (unitStatus.HaveState<Berserk>())
			{
				return false;
			}
			if (unitStatus.HaveState<Jumping>())
			{
				return false;
			}
			// Both "default" and "pvp" skip the usefulness checks. With
			// BattleOperationStructure.GetDefault, a skill is used whenever the unit is neither
			// berserk nor jumping.
			if (St.SkillTriggerType == "default")
			{
				return true;
			}
			if (St.SkillTriggerType == "pvp")
			{
				return true;
			}
			var skillSt = this.uskill.Skill;
			AttackAction attackAction = skillSt.GetActionOf<AttackAction>();
			if (attackAction != null)
			{
				return true;
			}
			CureAction cureAction = skillSt.GetActionOf<CureAction>();
			if (cureAction != null)
			{
				if (skillSt.TargetSelectKey == "self")
				{
					if (!unitStatus.IsMaxToughness)
					{
						return true;
					}
				}
				else if (skillSt.TargetSelectKey == "all")
				{
					// Looks at the unit's own side; one living ally below max toughness is enough.
					List<UnitStatus> targets = battle.GetAliveUnits(unitStatus.IsPlayerUnit, true);
					for (int idx = 0; idx < targets.Count; idx++)
					{
						if (!targets[idx].IsMaxToughness)
						{
							return true;
						}
					}
				}
			}
			DelStateAction delStateAction = skillSt.GetActionOf<DelStateAction>();
			if (delStateAction != null)
			{
				Type delStateType = delStateAction.GetStateType();
				if (skillSt.TargetSelectKey == "self")
				{
					if (unitStatus.HaveState(delStateType, false))
					{
						return true;
					}
				}
				else if (skillSt.TargetSelectKey == "all")
				{
					List<UnitStatus> targets = battle.GetAliveUnits(unitStatus.IsPlayerUnit, true);
					for (int idx = 0; idx < targets.Count; idx++)
					{
						if (targets[idx].HaveState(delStateType, false))
						{
							return true;
						}
					}
				}
			}
			SetStateAction setStateAction = skillSt.GetActionOf<SetStateAction>();
			if (setStateAction != null)
			{
				Type setStateType = setStateAction.GetStateType();
				// This instance is built only to read EfficacyType, so every state type reached
				// here needs a public parameterless constructor.
				BattleStateBase state = (BattleStateBase)Activator.CreateInstance(setStateType);
				if (state.EfficacyType == BattleStateBase.BattleStateEfficacyType.UpType)
				{
					if (skillSt.TargetSelectKey == "self")
					{
						if (!unitStatus.HaveState(setStateType, false))
						{
							return true;
						}
					}
					else if (skillSt.TargetSelectKey == "all")
					{
						List<UnitStatus> targets = battle.GetAliveUnits(unitStatus.IsPlayerUnit, true);
						for (int idx = 0; idx < targets.Count; idx++)
						{
							if (!targets[idx].HaveState(setStateType, false))
							{
								return true;
							}
						}
					}
				}
				else if (state.EfficacyType == BattleStateBase.BattleStateEfficacyType.DownType)
				{
					// Down-type states are checked on the opposing side whatever TargetSelectKey
					// says; one living opponent without the state is enough.
					List<UnitStatus> targets = battle.GetAliveUnits(!unitStatus.IsPlayerUnit, true);
					for (int idx = 0; idx < targets.Count; idx++)
					{
						if (!targets[idx].HaveState(setStateType, false))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
