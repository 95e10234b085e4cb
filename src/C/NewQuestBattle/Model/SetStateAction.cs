/*
 * A battle action that puts a state on Target. GetState builds the state from a rolled effect
 * factor, adjusted by bonus fields and by a card-type match. CanProcess and CanItemProcess gate
 * the action. Process applies it through restriction, resistance, level-fit and shield checks in
 * that order, then returns a set_state ActionLog recording whether the state landed.
 */
using System;
using System.Collections.Generic;

namespace C.NewQuestBattle.Model
{
	public class SetStateAction : BattleActionBase
	{
		public SetStateAction()
		{
		}

		/// <summary>
		/// State keys treated as down types: when their factor is below 1, bonuses push the factor
		/// further down instead of up.
		/// </summary>
		private static readonly List<string> ParameterDownTypeState = new List<string>{
			"Minimum",
			"HealDown",
			"DefenceDown",
			"PowerDown",
			"Insusceptible",
		};

		public static bool IsParameterDownType(string stateKey)
		{
			if (string.IsNullOrEmpty(stateKey))
			{
				return false;
			}
			return ParameterDownTypeState.Contains(stateKey);
		}

		public Type GetStateType()
		{
			return BattleStateBase.GetStateType(StateKey);
		}

		private bool FitLevel(BattleStateBase state)
		{
			if (this.Probability > 1000d)
			{
				// A Probability above 1000 carries a level in its remainder. For example, 1006
				// gives 6, which fits a target of level 3 (6 % 3 == 0) but not one of level 4.
				int level = (int)Probability % 1000;
				if (level > 0 && level % Target.ucard.Level == 0)
				{
					return true;
				}
			}
			return false;
		}

		private bool HaveShield()
		{
			if (!Target.HaveState<BadConditionShield>())
			{
				return false;
			}
			BadConditionShield shieldState = Target.GetState<BadConditionShield>();
			return shieldState.GetTargetStatusKeys().Contains(this.StateKey);
		}

		public BattleStateBase GetState(int startTurn, UnitStatus unitStatus)
		{
			double effectFactor = this.GetNextDouble(EffectFactorMin, EffectFactorMax);
			// A down-type key rolled at 0.8 with effectFactorPlus 0.1 becomes 0.7; every other
			// case adds the bonus.
			if (IsParameterDownType(StateKey) && effectFactor < 1)
			{
				effectFactor -= effectFactorPlus;
			}
			else
			{
				effectFactor += effectFactorPlus;
			}
			if (unitStatus != null && ApitudeCardType != null)
			{
				Models.CardTypeStructure ucardCardType = unitStatus.ucard.Card.Type;
				if (ApitudeCardType.Id == ucardCardType.Id)
				{
					if (IsParameterDownType(StateKey) && effectFactor < 1 && this.ApitudeCardTypeFactor > 1.0)
					{
						// Scales the distance below 1 rather than the factor itself. For example,
						// 0.8 with factor 1.5 gives 1 - 0.2 * 1.5 = 0.7, and 0.5 with factor 3
						// would give -0.5, which is clamped to 0.
						double faf = 1.0 - (1.0 - effectFactor) * this.ApitudeCardTypeFactor;
						if (faf < 0)
						{
							faf = 0.0;
						}
						effectFactor = faf;
					}
					else
					{
						effectFactor *= ApitudeCardTypeFactor;
					}
				}
			}
			int effectTurn = EffectTurn + effectTurnPlus;
			if (this.Ability != null)
			{
				return BattleStateBase.GetState(this.StateKey, effectFactor,
				startTurn, effectTurn, this.EffectOption, true);
			}
			return BattleStateBase.GetState(this.StateKey, effectFactor,
			startTurn, effectTurn, this.EffectOption);
		}

		public override bool CanProcess(QuestBattle battle, UnitStatus unitStatus = null)
		{
			if (Target == null)
			{
				return false;
			}
			if (Target.IsWillDead)
			{
				return false;
			}
			if (Target.IsDead)
			{
				return false;
			}
			// GetState runs only to see whether the key yields a state; the rolled values are
			// thrown away.
			BattleStateBase state = this.GetState(battle.currentTurn, unitStatus);
			if (state == null)
			{
				return false;
			}
			return true;
		}

		public override bool CanItemProcess(QuestBattle battle, UnitStatus unitStatus = null)
		{
			if (Target == null)
			{
				return false;
			}
			BattleStateBase state = this.GetState(battle.currentTurn, unitStatus);
			if (state == null)
			{
				return false;
			}
			if (Target.HaveSetRestriction(state))
			{
				return false;
			}
			return true;
		}

		private bool IsUnaffected()
		{
			double probability = this.Probability + probabilityPlus;
			Insusceptible buffState = Target.GetState<Insusceptible>();
			if (buffState != null)
			{
				if (buffState.GetTargetStatusKeys().Contains(this.StateKey))
				{
					probability *= buffState.effectFactor;
				}
			}

			// For keys it lists, Insusceptible on the target scales the success chance by its
			// effectFactor. A draw above the final chance means the state is resisted.
			return this.GetNextDouble(0, 1.0) > probability;
		}

		public override ActionLog Process(QuestBattle battle, UnitStatus unitStatus = null)
		{
			BattleStateBase state = this.GetState(battle.currentTurn, unitStatus);
			bool success = false;
			if (!Target.HaveSetRestriction(state))
			{
				if (this.IsUnaffected())
				{
					success = false;
					Target.MissAttack();
				}
				else if (this.FitLevel(state))
				{
					success = true;
					Target.AddState(state);
				}
				else if (this.HaveShield())
				{
					success = false;
					Target.MissAttack();
					Target.RemoveState(typeof(BadConditionShield), false);
				}
				else
				{
					success = true;
					Target.AddState(state);
				}
			}
			else
			{
				Target.MissAttack();
			}

			// The log records the base EffectTurn, without effectTurnPlus.
			ActionLog log = new ActionLog()
			{
				Dt = DateTime.Now,
				LogType = "set_state",
				SetStateKey = this.StateKey,
				EffectTurn = this.EffectTurn,
				SetStateSuccess = success,
			};
			return log;
		}
	}
}
