/*
 * Tracks a user's copy of a card skill through its SkillId, Level and Keiken. Keiken added through
 * UpdateKeiken is spent level by level, and each level costs the amount
 * UserCardSkillLevelTableStructure gives for the skill's LevelTableType, up to the table's
 * MaxLevel. The level scales the skill's factors linearly, from zero at level 1 to the full value
 * at MaxLevel. Desc builds display text from the skill's format string and from its special
 * effects whose timers are in time.
 */
using System;
using C.NewQuestBattle.Model;
using LitJson;
using UnityEngine;

namespace Models
{
    public class UserCardSkillStructure : BaseStructure
    {
        public UserCardSkillStructure(){}
        
        public String SkillId { get; set; }
        public int Level { get; set; }
        public int Keiken { get; set; }
        
         public static bool SameValue(UserCardSkillStructure x, UserCardSkillStructure y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (x.SkillId != y.SkillId) return false;
            if (x.Level != y.Level) return false;
            if (x.Keiken != y.Keiken) return false;
            return true;
        }

        // Methods
        public static UserCardSkillStructure Create(String key, CardSkillStructure skill)
        {
            UserCardSkillStructure instance = new UserCardSkillStructure();
            instance.Id = key;
            instance.SkillId = skill.Id;
            instance.Level = 1;
            instance.Keiken = 0;
            return instance;
        }
        
        public int GetLevelKeiken(int level)
        {
            return UserCardSkillLevelTableStructure.GetKeikenByLevel(Skill.LevelTableType, level);
        }

        public double GetCurrentLevelEffectFactor()
        {
            // Gives a linear ratio from 0 at level 1 to 1 at MaxLevel: with MaxLevel 10 and Level
            // 4 it is 3/9, about 0.33.
            double levelFactor = (double) (Level - 1) / (MaxLevel - 1);
            double result = Skill.LevelFactorEffectFactor * levelFactor;
            return result;
        }

        public int GetCurrentLevelTurn()
        {
            double levelFactor = (double) (Level - 1) / (MaxLevel - 1);
            var result = Skill.LevelFactorTurn * levelFactor;
            // The cast truncates: LevelFactorTurn 2 at ratio 3/9 gives about 0.67, which becomes
            // 0.
            return (int) result;
        }

        public double GetCurrentLevelProbability()
        {
            double levelFactor = (double) (Level - 1) / (MaxLevel - 1);
            double result = Skill.LevelFactorProbability * levelFactor;
            return result;
        }

        public int UpdateKeiken(int keiken)
        {
            // A negative stored Keiken is reset to 0 first. Suppose levels 1 and 2 cost 100 and
            // 120: adding 250 at level 1 reaches level 3 with 30 left and returns 2.
            if(Keiken < 0) Keiken = 0;
            Keiken += keiken;
            int levelups = 0;
            // CanLevelup stops at MaxLevel, where DoLevelup clamps, so the loop ends there at the
            // latest.
            while (CanLevelup)
            {
                ++levelups;
                DoLevelup();
            }
            return levelups;
        }

        public void DoLevelup()
        {
            // The cost is read for the current level before Level is incremented; swapping the two
            // lines would charge the next level's cost. Called directly, this method levels up
            // even without enough Keiken and leaves Keiken at 0.
            Keiken -= GetLevelKeiken(Level);
            if (Keiken < 0) Keiken = 0;
            ++Level;
            if (Level > MaxLevel) Level = MaxLevel;
        }
        
        // クエリメソッド
        [LitJson.NoExport]
        public CardSkillStructure Skill { get { return CardSkillStructure.Get(SkillId); } }

        [LitJson.NoExport]
        public int UseMp { get { return Skill.UseMp; } }

        /// <summary>
        /// Uses the same level ratio as the methods above, applied to Skill.LevelFactor. Desc adds
        /// this value to the attack's EffectFactorMin.
        /// </summary>
        [LitJson.NoExport]
        public double CurrentLevelFactor { get { return (double) (Level - 1) / (MaxLevel - 1) * Skill.LevelFactor; } }

        [LitJson.NoExport]
        public int MaxLevel { get { return UserCardSkillLevelTableStructure.MaxLevel; } }

        [LitJson.NoExport]
        public int CurrentKeiken { get { if (Level >= MaxLevel) return 0; if (Keiken < 0) return 0; return Keiken; } }

        [LitJson.NoExport]
        public int NextKeiken { get { if (Level >= MaxLevel) return 0; return GetLevelKeiken(Level); } }

        [LitJson.NoExport]
        public bool CanLevelup { get { if (Level >= MaxLevel) return false; return Keiken >= GetLevelKeiken(Level); } }

        /// <summary>
        /// Percent toward the next level; at MaxLevel NextKeiken is 0, so the gauge reads zero.
        /// </summary>
        [LitJson.NoExport]
        public int KeikenGauge { get  { int next = NextKeiken; if (next == 0) return 0; return (int)(100.0 * CurrentKeiken / next); } }

        [LitJson.NoExport]
        public String Desc { get
        {
            String desc = String.Empty;
            CardSkillStructure skill = Skill;
            AttackAction attack = skill.GetActionOf<AttackAction>();
            
            if (attack == null || String.IsNullOrEmpty(skill.FormatDesc))
            {
                desc = skill.Desc;
            }
            else
            {
                double value= attack.EffectFactorMin + CurrentLevelFactor;
                // Rounds to one decimal, away from zero: EffectFactorMin 1.0 plus a level factor
                // of 0.25 shows as 1.3.
                desc = String.Format(skill.FormatDesc, System.Math.Round(value, 1, MidpointRounding.AwayFromZero));
            }
            
            if (null != skill.SpEffects)
            {
                for (int i = 0; i < skill.SpEffects.Count; ++i)
                {
                    TimerSettingStructure timer = skill.SpEffects[i].Timer;
                    // Checks against the current local time. An effect with no timer is always
                    // appended, each effect after one space.
                    if (timer != null && !timer.CheckInTime(DateTime.Now)) continue;
                    desc += " " + skill.SpEffects[i].Desc;
                }
            }
            return desc;
        }}
    }    
}
