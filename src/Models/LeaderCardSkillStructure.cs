/*
 * Holds a leader card skill from master data: required card count, effect key, level factor,
 * target selection, hit-count range, icon, game speed and action data. Its three action builders
 * turn ActionDatas into battle action objects that carry this skill and a leader skill game score
 * supplied by the caller. They return the actions either all at once or split by whether the
 * runtime type is exactly AttackAction. Get finds a leader skill by key in the list All returns.
 */
using System;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using LitJson;
using UnityEngine;

namespace Models
{
    public class LeaderCardSkillStructure : BaseStructure
    {
        public LeaderCardSkillStructure() {}
        
        public String Name { get; set; }
        public String Desc { get; set; }

        public int RequiredCardNum { get; set; }
        public String EffectKey { get; set; }
        public double LevelFactor { get; set; }
        public String TargetSelectKey { get; set; }
        public int AttackCount { get; set; }
        public int AttackCountMax { get; set; }
        public String IconSpriteName { get; set; }
        public double GameSpeed { get; set; }
        public List<BattleActionDataStructure> ActionDatas { get; set; }


        /// <summary>
        /// Id is not compared. Scalars are compared directly, with doubles by exact equality, and
        /// ActionDatas must match element by element, with null equal only to null.
        /// </summary>
        public static bool SameValue(LeaderCardSkillStructure x, LeaderCardSkillStructure y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (x.Name != y.Name) return false;
            if (x.Desc != y.Desc) return false;
            if (x.RequiredCardNum != y.RequiredCardNum) return false;
            if (x.EffectKey != y.EffectKey) return false;
            if (x.LevelFactor != y.LevelFactor) return false;
            if (x.TargetSelectKey != y.TargetSelectKey) return false;
            if (x.AttackCount != y.AttackCount) return false;
            if (x.AttackCountMax != y.AttackCountMax) return false;
            if (x.IconSpriteName != y.IconSpriteName) return false;
            if (x.GameSpeed != y.GameSpeed) return false;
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
            return true;
        }

        public int GetAttackCountAtRandom()
        {
            if (AttackCount == AttackCountMax) return AttackCount;
            // Random.Range on ints excludes its upper bound, so the +1 makes AttackCountMax
            // reachable: bounds 1 and 3 give 1, 2 or 3.
            return UnityEngine.Random.Range(AttackCount, AttackCountMax + 1);
        }

        /// <summary>
        /// Unlike the card skill builders, no SetApitude calls are made here. Each action gets only
        /// the score and a reference to this leader skill. ActionDatas must not be null.
        /// </summary>
        public List<BattleActionBase> GetActions(int leaderSkillGameScore)
        {
            List<BattleActionBase> actions = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                action.LeaderSkillGameScore = leaderSkillGameScore;
                action.LeaderSkill = this;
                actions.Add(action);
            }
            return actions;
        }

        /// <summary>
        /// The score defaults to 0, so callers that omit it get actions whose LeaderSkillGameScore
        /// is 0.
        /// </summary>
        public List<BattleActionBase> GetAttackActions(int leaderSkillGameScore = 0)
        {
            List<BattleActionBase> actions = new List<BattleActionBase>();

            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                // Uses an exact type test, so subclasses of AttackAction fall to GetOtherActions
                // instead.
                if (typeof(AttackAction) != action.GetType()) continue;
                action.LeaderSkillGameScore = leaderSkillGameScore;
                action.LeaderSkill = this;
                actions.Add(action);
            }
            return actions;
        }

        public List<BattleActionBase> GetOtherActions(int leaderSkillGameScore)
        {
            List<BattleActionBase> actions = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                // Inverse of the test in GetAttackActions; with the same score, the two methods
                // together cover every ActionDatas entry once.
                if (typeof(AttackAction) == action.GetType()) continue;
                action.LeaderSkillGameScore = leaderSkillGameScore;
                action.LeaderSkill = this;
                actions.Add(action);
            }
            return actions;
        }

        // Qeury Methods
        [LitJson.NoExport]
        public BattleEffectStructure BattleEffect { get { return BattleEffectStructure.Get(EffectKey); } }

        // Master
        public static List<LeaderCardSkillStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataSecond.St.LeaderCardSkills;
        }

        /// <summary>
        /// Looks up by key through BaseStructure.BinarySearchFromList on the list All returns and
        /// casts the result to this type.
        /// </summary>
        public static LeaderCardSkillStructure Get(String key)
        {
            List<LeaderCardSkillStructure> list = All();
            LeaderCardSkillStructure structure = (LeaderCardSkillStructure)BaseStructure.BinarySearchFromList<LeaderCardSkillStructure>(list, key);
            return structure;
        }
    }
}
