/*
 * Defines the unit data that callers read: identity and names, level and Keiken experience values,
 * limit breaks, combat stats, an action count range, skill rates, rank, and the card, skills,
 * abilities and battle settings attached to it. Level, Keiken, CardId, LimitBreakCount,
 * LeaderSkill, Uskills and CardAbilities can be set; every other member is get-only.
 */
using System.Collections.Generic;
using Models;
using C.NewQuestBattle.Model;

namespace Utility.Interfaces
{
    public interface ModelsUnitInterface
    {
        string Key();
        string Id { get; }
        string Name { get; }
        string FullName { get; }
        string CardId { get; set; }
        int Level { get; set; }
        int Keiken { get; set; }
        int CurrentKeiken { get; }
        int NextKeiken { get; }
        int LimitBreakCount { get; set; }
        int Hp { get; }
        int Power { get; }
        int Defence { get; }
        int Heal { get; }
        int BattlePt { get; }
        int SellGold { get; }
        int ActionCountMin { get; }
        int ActionCountMax { get; }
        double SkillTriggerRate { get; }
        double LeaderSkillTolerance { get; }
        int BattleRank { get; }
        CardStructure Card { get; }
        LeaderCardSkillStructure LeaderSkill { get; set; }
        List<UserCardSkillStructure> Uskills { get; set; }
        List<CardAbilityStructure> CardAbilities { get; set; }
        BattleOperationStructure BattleOperationSetting { get; }
    }
}
