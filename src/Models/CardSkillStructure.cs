/*
 * Holds a card skill from master data: UseMp and SkillCost, card type key and factor, level
 * scaling factors, a hit-count range, action data and special effects. GetActions,
 * GetAttackActions and GetOtherActions turn ActionDatas into battle action objects tagged with
 * this skill, its CardType and CardTypeFactor. The last two split those actions by whether the
 * runtime type is exactly AttackAction. GetAvailSpEffects filters special effects by type and
 * timer, and Get looks a skill up by key in the list All returns.
 */
using System;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using LitJson;
using UnityEngine;

namespace Models
{
    public class CardSkillStructure : BaseStructure
    {
        public CardSkillStructure() {}

        public String Name { get; set; }
        public String Desc { get; set; }
        public String FormatDesc { get; set; }

        public int UseMp { get; set; }
        public String LevelTableType { get; set; }
        public String CardTypeKey { get; set; }
        public double CardTypeFactor { get; set; }
        public String TargetSelectKey { get; set; }
        public List<BattleActionDataStructure> ActionDatas { get; set; }

        public String EffectKey { get; set; }
        public int AttackCount { get; set; }
        public int AttackCountMax { get; set; }

        public double LevelFactor { get; set; }

        public String SkillIcon { get; set; }

        public String SpecialAttack { get; set; }
        public List<BattleSpEffectSkillStructure> SpEffects { get; set; }

        public int SkillCost { get; set; }
        public bool EffectLoopFlag { get; set; }
        public double LevelFactorEffectFactor { get; set; }
        public int LevelFactorTurn { get; set; }
        public double LevelFactorProbability { get; set; }

        /// <summary>
        /// Compares Id and every scalar field, with doubles compared by exact equality. ActionDatas
        /// and SpEffects are then compared in order, and a null list equals only another null list.
        /// </summary>
        public static bool SameValue(CardSkillStructure x, CardSkillStructure y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (x.Id != y.Id) return false;
            if (x.Name != y.Name) return false;
            if (x.Desc != y.Desc) return false;
            if (x.FormatDesc != y.FormatDesc) return false;
            if (x.UseMp != y.UseMp) return false;
            if (x.LevelTableType != y.LevelTableType) return false;
            if (x.CardTypeKey != y.CardTypeKey) return false;
            if (x.CardTypeFactor != y.CardTypeFactor) return false;
            if (x.TargetSelectKey != y.TargetSelectKey) return false;
            if (x.AttackCount != y.AttackCount) return false;
            if (x.AttackCountMax != y.AttackCountMax) return false;
            if (x.LevelFactor != y.LevelFactor) return false;
            if (x.SkillIcon != y.SkillIcon) return false;
            if (x.EffectKey != y.EffectKey) return false;
            if (x.SpecialAttack != y.SpecialAttack) return false;
            if (x.SkillCost != y.SkillCost) return false;
            if (x.LevelFactorEffectFactor != y.LevelFactorEffectFactor) return false;
            if (x.LevelFactorTurn != y.LevelFactorTurn) return false;
            if (x.LevelFactorProbability != y.LevelFactorProbability) return false;
            if (x.ActionDatas != null && y.ActionDatas != null)
            {
                if (x.ActionDatas.Count != y.ActionDatas.Count) return false;
                for (int i = 0; i < x.ActionDatas.Count; ++i)
                {
                    if (!BattleActionDataStructure.SameValue(x.ActionDatas[i], y.ActionDatas[i])) return false;
                }
            }
            else
            {
                if (x.ActionDatas != null || y.ActionDatas != null) return false;
            }
            if (x.SpEffects != null && y.SpEffects != null)
            {
                if (x.SpEffects.Count != y.SpEffects.Count) return false;
                for (int i = 0; i < x.SpEffects.Count; ++i)
                {
                    if (!BattleSpEffectSkillStructure.SameValue(x.SpEffects[i], y.SpEffects[i])) return false;
                }
            }
            else
            {
                if (x.SpEffects != null || y.SpEffects != null) return false;
            }
            return true;
        }

        // Qeury Methods
        [LitJson.NoExport]
        public CardTypeStructure CardType { get { return CardTypeStructure.Get(CardTypeKey); } }

        /// <summary>
        /// Both CardType and this property repeat their master lookup on every access; neither
        /// caches the result.
        /// </summary>
        [LitJson.NoExport]
        public BattleEffectStructure BattleEffect { get { return BattleEffectStructure.Get(EffectKey); } }

        public int GetAttackCountAtRandom()
        {
            // When the bounds are equal, no random number is drawn.
            if (AttackCount == AttackCountMax) return AttackCount;
            // Unity's integer Random.Range excludes its upper bound, hence the +1: AttackCount 2
            // and AttackCountMax 4 give 2, 3 or 4.
            return UnityEngine.Random.Range(AttackCount, AttackCountMax + 1);
        }

        /// <summary>
        /// Calls ToObject for each entry on every call and sets the skill, CardType and
        /// CardTypeFactor on each result. ActionDatas must not be null.
        /// </summary>
        public List<BattleActionBase> GetActions()
        {
            List<BattleActionBase> results = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                action.Skill = this;
                // Reads the CardType property here, so CardTypeStructure.Get runs again on
                // CardTypeKey for each action.
                action.SetApitudeCardType(CardType);
                action.SetApitudeCardTypeFactor(CardTypeFactor);
                results.Add(action);
            }
            return results;
        }

        public List<BattleActionBase> GetAttackActions()
        {
            List<BattleActionBase> results = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                // Uses an exact type comparison, so a subclass of AttackAction is not treated as
                // an attack here. ToObject still runs for entries that are skipped.
                if (typeof(AttackAction) != action.GetType()) continue;
                action.Skill = this;
                action.SetApitudeCardType(CardType);
                action.SetApitudeCardTypeFactor(CardTypeFactor);
                results.Add(action);
            }
            return results;
        }

        public List<BattleActionBase> GetOtherActions()
        {
            List<BattleActionBase> results = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                // Inverse of the test in GetAttackActions, so the two lists together cover every
                // ActionDatas entry exactly once.
                if (typeof(AttackAction) == action.GetType()) continue;
                action.Skill = this;
                action.SetApitudeCardType(CardType);
                action.SetApitudeCardTypeFactor(CardTypeFactor);
                results.Add(action);
            }
            return results;
        }

        /// <summary>
        /// Keeps effects whose EffectType equals type and whose timer is null or in time at now; a
        /// null timer always passes. SpEffects must not be null here.
        /// </summary>
        public List<BattleSpEffectSkillStructure> GetAvailSpEffects(string type, DateTime now)
        {
            List<BattleSpEffectSkillStructure> results = new List<BattleSpEffectSkillStructure>();
            for (int i = 0; i < SpEffects.Count; ++i)
            {
                // String != compares ordinally, so case matters in the type match.
                if (SpEffects[i].EffectType != type) continue;
                TimerSettingStructure timer = SpEffects[i].Timer;
                if (timer != null && !timer.CheckInTime(now)) continue;
                results.Add(SpEffects[i]);
            }
            return results;
        }

        /// <summary>
        /// Builds every action through GetActions and returns the first whose runtime type is
        /// exactly T, or null when none matches. Subclasses of T are never returned.
        /// </summary>
        public T GetActionOf<T>() where T : BattleActionBase
        {
            List<BattleActionBase> actions = GetActions();
            for(int i = 0; i < actions.Count; ++i)
            {
                if(typeof(T) == actions[i].GetType())
                {
                    return (T)actions[i];
                }
            }
            return null;
        }

        // Master
        public static CardSkillStructure Get(string key)
        {
            List<CardSkillStructure> list = All();
            CardSkillStructure structure = (CardSkillStructure)BaseStructure.BinarySearchFromList<CardSkillStructure>(list, key);
            return structure;
        }

        public static List<CardSkillStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataSecond.St.CardSkills;
        }
    }    
}
