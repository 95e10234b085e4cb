/*
 * Declares the callback types that battle model code invokes on unit events: states added or
 * removed, attacks, misses, deaths, regeneration, and gauge, MP and toughness changes. Most
 * callbacks take the affected UnitStatus first.
 */
using System.Collections.Generic;

namespace C.NewQuestBattle.Model
{
    public delegate void AddBattleStateHandler(UnitStatus unitStatus, BattleStateBase battleState);
    public delegate void AttackedUnitHandler(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus AttackerUnitStatus);
    public delegate void CounterAttackHandler();
    public delegate void DeadUnitHandler(UnitStatus unitStatus);
    public delegate void DebilityContinueHandler();
    public delegate void DelBattleStateHandler(UnitStatus unitStatus, BattleStateBase battleState);
    public delegate void DieCountdownHandler(int count);
    public delegate void MissAttackHandler(UnitStatus unitStatus);
    public delegate void RegenerateHandler(UnitStatus unitStatus);
    public delegate void ToggleAutoBattleHandler(bool current);
    public delegate void UpdateEndActionHandler(UnitStatus unitStatus, bool flg);
    public delegate void UpdateLeaderSkillGaugeHandler(int updated);
    public delegate void UpdateMaxToughnessHandler(UnitStatus unitStatus);
    /// <summary>
    /// The MP and toughness update callbacks pass two ints in the order updated, realUpdate.
    /// Swapping them at an invoke site still compiles, because both are int.
    /// </summary>
    public delegate void UpdateMpHandler(UnitStatus unitStatus, int updated, int realUpdate);
    public delegate void UpdateToughnessHandler(UnitStatus unitStatus, int updated, int realUpdate, ActionLog actionLog);
}
