/*
 * Chooses the battle effect to show for a unit's normal attack, a skill or a leader skill, and
 * answers null for the spark prefab. The normal attack effect key is built from the card's element
 * and rank, then looked up through BattleEffectStructure.Get. Skill and leader skill effects are
 * read straight from the structures passed in. A lazily created static Instance gives shared
 * access to one object.
 */
using Models;
using C.NewQuestBattle.Model;
using System.Collections.Generic;
using Utility;

namespace C.NewQuestBattle.Util
{
    /// <summary>
    /// バトル中に使われるエフェクトをカードの情報などから、
    /// 算出・取得およびキャッシュを行うclass
    /// </summary>
    public class QuestBattleEffectManager
    {
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public static QuestBattleEffectManager Instance;

        public QuestBattleEffectManager()
        {
        }

        static public QuestBattleEffectManager GetInstance()
        {
            // The first call creates the object and later calls return that same one; because
            // Instance is public, any code that assigns it changes what later calls get.
            if (Instance == null)
            {
                Instance = new QuestBattleEffectManager();
            }
            return Instance;
        }

        private static Dictionary<string, int> bao;


        /// <summary>
        /// 指定したユニットのノーマルアタックのエフェクトを得る
        /// </summary>
        public BattleEffectStructure GetNormalAttackEffect(UnitStatus unitStatus)
        {
            // 属性ごとのノーマルアタックのエフェクトのキーを得る
            System.Int32 rank = unitStatus.ucard.Card.Rank.IntVal;
            // The element key name picks the family of the effect key, and rank picks the tier
            // within that family.
            string element = unitStatus.ucard.Card.Type.KeyName;

            string enumNum = string.Empty;
            // Any element string that matches no case falls to the default, shared with "fire", so
            // enumNum is always set. A null string also goes to default in C#, because it matches
            // no case label.
            switch (element)
            {
                case "fire":
                default:

                    // Rank tiers are shared by every element: rank 5 or more gives tier 03, rank 3
                    // or 4 gives tier 02, and anything lower gives tier 01. For example, a water
                    // card of rank 4 yields "water02".
                    if (rank >= 5)
                    {
                        enumNum = "fire03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "fire02";
                    }
                    else
                    {
                        enumNum = "fire01";
                    }
                    break;
                case "water":

                    if (rank >= 5)
                    {
                        enumNum = "water03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "water02";
                    }
                    else
                    {
                        enumNum = "water01";
                    }
                    break;
                case "earth":

                    if (rank >= 5)
                    {
                        // The earth keys use the "eath" spelling, which is the same spelling as
                        // the AttackEffect_Eath prefabs that the resource manager preloads.
                        enumNum = "eath03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "eath02";
                    }
                    else
                    {
                        enumNum = "eath01";
                    }
                    break;
                case "thunder":

                    if (rank >= 5)
                    {
                        enumNum = "thunder03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "thunder02";
                    }
                    else
                    {
                        enumNum = "thunder01";
                    }
                    break;
                case "ha":

                    if (rank >= 5)
                    {
                        enumNum = "ha03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "ha02";
                    }
                    else
                    {
                        enumNum = "ha01";
                    }
                    break;
                case "ja":

                    if (rank >= 5)
                    {
                        enumNum = "ja03";
                    }
                    else if (rank >= 3)
                    {
                        enumNum = "ja02";
                    }
                    else
                    {
                        enumNum = "ja01";
                    }
                    break;
            }

            // Only the key is built here; what Get returns for a key it does not know is decided
            // inside BattleEffectStructure.
            return BattleEffectStructure.Get(enumNum);
        }

        /// <summary>
        /// 指定したスキルのエフェクトを得る
        /// </summary>
        public BattleEffectStructure GetSkillEffect(UserCardSkillStructure uskill)
        {
            // Reads the effect that is attached to the skill definition. A null uskill or Skill
            // throws here, because nothing is checked first.
            return uskill.Skill.BattleEffect;
        }

        /// <summary>
        /// リーダースキルのエフェクトを得る
        /// </summary>
        public BattleEffectStructure GetLeaderCardSkillEffect(LeaderCardSkillStructure leaderSkill)
        {
            // Returns the leader skill's own effect unchanged, which may be null.
            return leaderSkill.BattleEffect;
        }


        /// <summary>
        /// きらきらエフェクトのPrefabを得る（リソースマネージャ管理のため常にnull）
        /// </summary>
        public UnityEngine.GameObject GetSparkEffectPrefab()
        {
            // Always null, so callers must handle a missing prefab.
            return null;
        }

        

    }
}
