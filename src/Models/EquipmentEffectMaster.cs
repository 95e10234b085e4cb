/*
 * Describes equipment stat effects and how several of them combine. Each EquipmentEffectStructure,
 * read from the third data set, holds flat Plus values and multiplicative Factor values. Its
 * Get*Effect methods return the amount to add to a base stat: Plus plus (Factor minus 1) times the
 * base. EquipmentEffectAccumulator starts neutral, takes in effects through Merge, and answers the
 * same Get*Effect questions for the combined result.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;

namespace Models
{
    public class EquipmentEffectStructure : BaseStructure
    {
        public EquipmentEffectStructure() { }

        public int LifePlus { get; set; }
        public int AttackPlus { get; set; }
        public int DefensePlus { get; set; }
        public int HealPlus { get; set; }
        public double SkillPlus { get; set; }
        public double AbilityPlus { get; set; }
        public double LifeFactor { get; set; }
        public double AttackFactor { get; set; }
        public double DefenseFactor { get; set; }
        public double HealFactor { get; set; }
        public double SkillFactor { get; set; }
        public double AbilityFactor { get; set; }

        public void Dump()
        {
            var str = string.Format("EquipmentEffect, {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}",
                                Id, LifePlus, AttackPlus, DefensePlus, HealPlus, SkillPlus, AbilityPlus,
                                LifeFactor, AttackFactor, DefenseFactor, HealFactor, SkillFactor, AbilityFactor);
            UnityEngine.Debug.LogWarning(str);
        }

        /// <summary>
        /// Decimal arithmetic keeps factors such as 1.15 exact: (1.15 minus 1) times 100 gives 15,
        /// while the same sum in double comes out just under 15 and truncates to 14. The int cast
        /// truncates toward zero. LifePlus 50, LifeFactor 1.2 and a base of 1000 give 50 + 200 =
        /// 250, and a factor of 0.9 on that base contributes minus 100.
        /// </summary>
        public int GetLifeEffect(int originalValue)
        {
            return LifePlus + (int)(((decimal)LifeFactor - 1) * (decimal)originalValue);
        }

        public int GetAttackEffect(int originalValue)
        {
            return AttackPlus + (int)(((decimal)AttackFactor - 1) * (decimal)originalValue);
        }

        public int GetDefenseEffect(int originalValue)
        {
            return DefensePlus + (int)(((decimal)DefenseFactor - 1) * (decimal)originalValue);
        }

        public int GetHealEffect(int originalValue)
        {
            return HealPlus + (int)(((decimal)HealFactor - 1) * (decimal)originalValue);
        }

        /// <summary>
        /// Skill and ability results stay double with no truncation. SkillPlus 0.5, SkillFactor 1.1
        /// and a base of 10 give about 1.5.
        /// </summary>
        public double GetSkillEffect(int originalValue)
        {
            return SkillPlus + (SkillFactor - 1) * originalValue;
        }

        public double GetAbilityEffect(int originalValue)
        {
            return AbilityPlus + (AbilityFactor - 1) * originalValue;
        }

        /// <summary>
        /// The static forms forward to the instance methods and need a non-null effect.
        /// </summary>
        public static int GetLifeEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetLifeEffect(originalValue);
        }

        public static int GetAttackEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetAttackEffect(originalValue);
        }

        public static int GetDefenseEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetDefenseEffect(originalValue);
        }

        public static int GetHealEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetHealEffect(originalValue);
        }

        public static double GetSkillEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetSkillEffect(originalValue);
        }

        public static double GetAbilityEffect(EquipmentEffectStructure effect, int originalValue)
        {
            return effect.GetAbilityEffect(originalValue);
        }

        public static List<EquipmentEffectStructure> All()
        {
            return G.Instance.DataThird.St.EquipmentEffects;
        }

        /// <summary>
        /// Looks up the effect by id in All() through BinarySearchFromList.
        /// </summary>
        public static EquipmentEffectStructure Get(string id) {
            var equipmentEffects = EquipmentEffectStructure.All();
            return BinarySearchFromList<EquipmentEffectStructure>(equipmentEffects, id);
        }
    }

    /// <summary>
    /// Running combination of effects. Every Get*Effect uses the same formula as
    /// EquipmentEffectStructure, but the int results are computed in double rather than decimal.
    /// </summary>
    public class EquipmentEffectAccumulator
    {
        public int LifePlus;
        public int AttackPlus;
        public int DefensePlus;
        public int HealPlus;
        public double SkillPlus;
        public double AbilityPlus;
        public double LifeFactor;
        public double AttackFactor;
        public double DefenseFactor;
        public double HealFactor;
        public double SkillFactor;
        public double AbilityFactor;

        /// <summary>
        /// Starts neutral, with the int Plus values at 0 and every Factor at 1, so an unmerged
        /// accumulator adds nothing to int stats. SkillPlus and AbilityPlus start at 1 because
        /// Merge multiplies them, so an unmerged GetSkillEffect returns 1, not 0.
        /// </summary>
        public EquipmentEffectAccumulator()
        {
            LifePlus = 0;
            AttackPlus = 0;
            DefensePlus = 0;
            HealPlus = 0;
            SkillPlus = 1;
            AbilityPlus = 1;
            LifeFactor = 1;
            AttackFactor = 1;
            DefenseFactor = 1;
            HealFactor = 1;
            SkillFactor = 1;
            AbilityFactor = 1;
        }

        public int GetLifeEffect(int originalValue)
        {
            return LifePlus + (int)(((double)LifeFactor - 1) * (double)originalValue);
        }

        public int GetAttackEffect(int originalValue)
        {
            return AttackPlus + (int)(((double)AttackFactor - 1) * (double)originalValue);
        }

        public int GetDefenseEffect(int originalValue)
        {
            return DefensePlus + (int)(((double)DefenseFactor - 1) * (double)originalValue);
        }

        public int GetHealEffect(int originalValue)
        {
            return HealPlus + (int)(((double)HealFactor - 1) * (double)originalValue);
        }

        public double GetSkillEffect(int originalValue)
        {
            return SkillPlus + (SkillFactor - 1) * (double)originalValue;
        }

        public double GetAbilityEffect(int originalValue)
        {
            return AbilityPlus + (AbilityFactor - 1) * (double)originalValue;
        }

        /// <summary>
        /// Int Plus values add, while SkillPlus, AbilityPlus and every Factor multiply. Merging
        /// life factors 1.1 and 1.2 gives about 1.32, which is a bonus of 320 on a base of 1000. An
        /// effect with SkillPlus 0 keeps the accumulated SkillPlus at 0 through all later merges.
        /// The effect must not be null.
        /// </summary>
        public void Merge(EquipmentEffectStructure effect)
        {
            LifePlus += effect.LifePlus;
            AttackPlus += effect.AttackPlus;
            DefensePlus += effect.DefensePlus;
            HealPlus += effect.HealPlus;
            SkillPlus *= effect.SkillPlus;
            AbilityPlus *= effect.AbilityPlus;
            LifeFactor *= effect.LifeFactor;
            AttackFactor *= effect.AttackFactor;
            DefenseFactor *= effect.DefenseFactor;
            HealFactor *= effect.HealFactor;
            SkillFactor *= effect.SkillFactor;
            AbilityFactor *= effect.AbilityFactor;
        }
    }
}
