/*
 * Represents one owned card on top of a master card looked up by CardId, and turns level, limit
 * breaks and multipliers into battle stats. Create builds a fresh instance with neutral factors
 * and puts the card's own skill in the first slot. Most getters then look up the master card,
 * attribute and constants tables again on each access. Experience goes in through UpdateKeiken,
 * which alternates CanLevelup and DoLevelup, and MaxLevel sets the level cap. Skills sit in slots
 * keyed "1" up to the card's SkillCount, and abilities come either from stored AbilityIds or from
 * cleared quests tied to the card.
 */
using System;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using Utility.Interfaces;

namespace Models
{
    using M = Models;
    
    public class UserCardStructure : BaseStructure, ModelsUnitInterface
    {
        /// <summary>
        /// When set, this overrides the master card's leader skill returned by LeaderSkill; null
        /// falls back to the card's own.
        /// </summary>
        public LeaderCardSkillStructure _leaderSkill;

        /// <summary>
        /// Only CardAbilities is initialized here; Uskills and AbilityIds stay null until Create or
        /// another assignment fills them, so the skill helpers depend on Uskills having been set.
        /// </summary>
        public UserCardStructure()
            : base()
        {
            this.CardAbilities = new List<M.CardAbilityStructure>();
        }
        public string CardId { get; set; }
        public string AttrId { get; set; }
        /// <summary>
        /// Experience carried toward the next level; DoLevelup subtracts each level's threshold
        /// from it, and UpdateKeiken raises a negative value to 0 before adding.
        /// </summary>
        public int Keiken { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Each limit break raises MaxLevel by the master card's LimitBreakMaxlvup.
        /// </summary>
        public int LimitBreakCount { get; set; }
        public List<M.UserCardSkillStructure> Uskills { get; set; }
        public M.Util.UtilTime CreatedDt { get; set; }
        public int BattleRank { get; set; }
        public int BattlePt { get; set; }
        public List<string> AbilityIds { get; set; }
        public bool LockFlag { get; set; }
        public bool isHelperCard { get; set; }
        /// <summary>
        /// Hp, Power, Defence and Heal multiply the level-derived stat by these four factors and
        /// then add the four Plus values; Create sets the factors to 1.0 and the pluses to 0, so
        /// stats start unmodified.
        /// </summary>
        public double HpFactor { get; set; }
        public double PowerFactor { get; set; }
        public double DefenceFactor { get; set; }
        public double HealFactor { get; set; }
        public double HpPlus { get; set; }
        public double PowerPlus { get; set; }
        public double DefencePlus { get; set; }
        public double HealPlus { get; set; }

        public List<string> EquippedItemIds { get; set; }
        /// <summary>
        /// The GetEquipEffectValue methods look this up by "hp", "defence", "power" and "heal";
        /// neither the constructor nor Create assigns it, so it must be set before those methods
        /// are called.
        /// </summary>
        public Dictionary<string, object> EquippedItemEffect { get; set; }
        public int HardpointNum { get; set; }

        #region create

        public static M.UserCardStructure Create(string cardId, int level = 1)
        {
            M.CardStructure card = M.CardStructure.Get(cardId);

            return Create(card, level);
        }

        public static M.UserCardStructure Create(
            M.CardStructure card,
            int level = 1)
        {
            M.UserCardStructure ret = new M.UserCardStructure();
            ret.Id = null;
            ret.Level = level;
            ret.Keiken = 0;
            ret.LimitBreakCount = 0;
            // CardId must be set before the AddSkill call below, because the slot count it checks
            // is read through the Card property, which looks up this id.
            ret.CardId = card.Id;
            // New cards start with the "balance" attribute, and Attribute and the per-stat maximum
            // factors are read through it.
            ret.AttrId = "balance";
            ret.BattleRank = 0;
            ret.BattlePt = card.BattlePt;
            ret.Uskills = new List<M.UserCardSkillStructure>();
            ret.AbilityIds = new List<string>();
            ret.LockFlag = false;
            ret.HpFactor = 1.0;
            ret.PowerFactor = 1.0;
            ret.DefenceFactor = 1.0;
            ret.HealFactor = 1.0;
            ret.HpPlus = 0;
            ret.PowerPlus = 0;
            ret.DefencePlus = 0;
            ret.HealPlus = 0;

            // The card's own skill, if any, takes the first free slot, key "1"; when the card's
            // SkillCount is 0, AddSkill returns an empty key and the skill is not stored.
            M.CardSkillStructure passiveskill = card.Skill;
            if (passiveskill != null)
            {
                ret.AddSkill(passiveskill);
            }
            return ret;
        }
        #endregion

        public int GetHardPointCount()
        {
          return HardpointNum;
        }

        /// <summary>
        /// The unboxing cast needs the stored value to be a boxed int, or it throws
        /// InvalidCastException; a missing key gives 0. The three methods below work the same way
        /// with their own keys.
        /// </summary>
        public int GetEquipEffectValueHp()
        {
          if(EquippedItemEffect.ContainsKey("hp"))
            {
                return (int)EquippedItemEffect["hp"];
            }
            else
            {
                return 0;
            }
        }
        public int GetEquipEffectValueDefense()
        {
            if (EquippedItemEffect.ContainsKey("defence"))
            {
                return (int)EquippedItemEffect["defence"];
            }
            else
            {
                return 0;
            }
        }
        public int GetEquipEffectValuePower()
        {
            if (EquippedItemEffect.ContainsKey("power"))
            {
                return (int)EquippedItemEffect["power"];
            }
            else
            {
                return 0;
            }
        }
        public int GetEquipEffectValueHeal()
        {
            if (EquippedItemEffect.ContainsKey("heal"))
            {
                return (int)EquippedItemEffect["heal"];
            }
            else
            {
                return 0;
            }
        }
        #region accessor
        public M.LeaderCardSkillStructure LeaderSkill
        {
            get
            {
                if (_leaderSkill != null)
                {
                    return _leaderSkill;
                }

                return this.Card.LeaderSkill;
            }
            set
            {
                _leaderSkill = value;
            }
        }


        public M.CardAttributeStructure Attribute
        {
            get
            {
                return M.CardAttributeStructure.Get(this.AttrId);
            }
        }

        /// <summary>
        /// The master card is looked up again on every access, so each derived property below costs
        /// a table lookup and always follows the current CardId.
        /// </summary>
        public M.CardStructure Card
        {
            get
            {
                return M.CardStructure.Get(this.CardId);
            }
        }

        /// <summary>
        /// Example: DefaultMaxLevel 50, LimitBreakMaxlvup 5 and two limit breaks give 50 + 2 × 5 =
        /// 60. The setter has no effect, so MaxLevel is always derived.
        /// </summary>
        public int MaxLevel
        {
            get
            {
                M.CardStructure card = this.Card;
                return card.DefaultMaxLevel + this.LimitBreakCount * card.LimitBreakMaxlvup;
            }
            set
            {
                
            }
        }

        public int MaxLimitBreakCount
        {
            get
            {
                return this.Card.MaxLimitBreakCount;
            }
        }

        /// <summary>
        /// Read from the master card; as with FullName, Rank and SellGold, the setter is empty, so
        /// assignments have no effect.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Card.Name;
            }
            set
            {
                
            }
        }

        public string FullName
        {
            get
            {
                return this.Name;
            }
            set
            {

            }
        }

        public M.CardRankStructure Rank
        {
            get
            {
                return this.Card.Rank;
            }
            set
            {

            }
        }

        /// <summary>
        /// Adds RateUCardSellGold percent of the base price for each level above 1, using 5 when
        /// the constant is 0 or negative. Example: base 100, rate 5 and level 11 give 100 +
        /// (int)(0.05 × 100 × 10) = 150; a level 1 card sells for the base price.
        /// </summary>
        public int SellGold
        {
            get
            {
                int RateUCardSellGold = M.ConstantsStructure.Get().UCARD_SELL_GOLD_RATE;
                if (RateUCardSellGold <= 0)
                    RateUCardSellGold = 5;

                M.CardStructure card = this.Card;
                return card.SellGold + (int)((RateUCardSellGold * 0.01) * (card.SellGold * ( this.Level - 1)));
            }
            set
            {

            }
        }

        public bool IsMaxLevel
        {
            get
            {
                return this.Level >= this.MaxLevel;
            }
        }

        public bool IsMaxLimitBreak
        {
            get
            {
                return this.LimitBreakCount >= this.Card.MaxLimitBreakCount;
            }
        }
        #endregion

        /// <summary>
        /// Maps level progress v to a growth fraction. Type 2 is linear and not clamped; every
        /// other type clamps v to 1 and averages v^n with 1 - (1 - v)^(1/n), using n = 0.9 for type
        /// 1 and 1.1 otherwise, which gives 0 at v = 0 and 1 at v = 1. Example at v = 0.5: type 1
        /// gives about 0.536 and the default curve about 0.467, a little above and below linear.
        /// </summary>
        public double GetCurrentValueByType(int type, double v)
        {
            if (type != 2 && v > 1.0)
            {
                v = 1.0;
            }
            if (type == 1)
            {
                double n = 0.9;
                return (Math.Pow(v, n) + (1 - Math.Pow(1.0 - v, 1.0 / n))) / 2;
            }
            else if(type == 2)
            {
                return v;
            }

            double n2 = 1.1;
            return (Math.Pow(v, n2) + (1 - Math.Pow(1.0 - v, 1.0 / n2))) / 2;
        }

        /// <summary>
        /// Per-attribute multiplier for one stat's maximum; it is 1.0 when the attribute id matches
        /// nothing or its ParamFactors lacks the key.
        /// </summary>
        public double GetMaxStatusAttributeFactor(string key)
        {
            M.CardAttributeStructure attribute = this.Attribute;
            if (attribute == null)
            {
                return 1.0;
            }

            if (attribute.ParamFactors.ContainsKey(key) == false)
            {
                return 1.0;
            }

            return attribute.ParamFactors[key];
        }

        /// <summary>
        /// Interpolates one stat between the card's minimum and its factor-scaled maximum for the
        /// given level. Any key other than "hp", "power" or "defence" reads the heal columns.
        /// </summary>
        public int GetStatusByCond(
            string key,
            int level = 1)
        {
            int max, min, type;
            double factor = this.GetMaxStatusAttributeFactor(key);
            M.CardStructure card = this.Card;

            #region set param
            if (key == "hp")
            {
                max = card.HpMax;
                min = card.HpMin;
                type = card.HpGrowth;
            }
            else if (key == "power")
            {
                max = card.PowerMax;
                min = card.PowerMin;
                type = card.PowerGrowth;
            }
            else if (key == "defence")
            {
                max = card.DefenceMax;
                min = card.DefenceMin;
                type = card.DefenceGrowth;
            }
            else
            {
                max = card.HealMax;
                min = card.HealMin;
                type = card.HealGrowth;
            }
            #endregion

            // This uses the card's MaxLevel, not this card's limit-break MaxLevel, so levels past
            // it give v above 1; linear growth then gives stats beyond max, other types stay at
            // max. It also avoids dividing by zero when MaxLevel is 1.
            int maxLevel = card.MaxLevel;
            if (maxLevel == 1)
            {
                return min;
            }

            // The attribute factor scales only max, so the level 1 value stays at min. Example:
            // min 100, max 1000 and factor 1.2 give diff 1100.
            int diff = (int)(max * factor) - min; // 差分

            // Progress runs from 0 at level 1 to 1 at the card's MaxLevel. Continuing the example
            // with maxLevel 99, level 50 and linear type 2: v = 49 / 98 = 0.5, so the result is
            // (int)(100 + 550) = 650.
            double v = this.GetCurrentValueByType(type, ((double)(level - 1)) / (maxLevel - 1));
            // The int cast truncates toward zero, so fractional stat points are dropped.
            return (int)(min + diff * v);
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer with ties going to even, unlike the
        /// truncation in GetStatusByCond. The Raw variants below leave out the Plus bonus, and the
        /// Unadjusted ones leave out both factor and bonus.
        /// </summary>
        public int Hp
        {
            get
            {
                double hp = this.GetStatusByCond("hp", this.Level);
                return System.Convert.ToInt32((hp * this.HpFactor) + this.HpPlus);
            }
        }
        public int Power
        {
            get
            {
                double power = this.GetStatusByCond("power", this.Level);
                return System.Convert.ToInt32((power * this.PowerFactor) + this.PowerPlus);
            }
        }
        public int Defence
        {
            get
            {
                double defence = this.GetStatusByCond("defence", this.Level);
                return System.Convert.ToInt32((defence * this.DefenceFactor) + this.DefencePlus);
            }
        }
        public int Heal
        {
            get
            {
                double heal = this.GetStatusByCond("heal", this.Level);
                return System.Convert.ToInt32((heal * this.HealFactor) + this.HealPlus);
            }
        }
        public int RawHp
        {
            get
            {
                double hp = this.GetStatusByCond("hp", this.Level);
                return System.Convert.ToInt32(hp * this.HpFactor);
            }
        }
        public int RawPower
        {
            get
            {
                double power = this.GetStatusByCond("power", this.Level);
                return System.Convert.ToInt32(power * this.PowerFactor);
            }
        }
        public int RawDefence
        {
            get
            {
                double defence = this.GetStatusByCond("defence", this.Level);
                return System.Convert.ToInt32(defence * this.DefenceFactor);
            }
        }
        public int RawHeal
        {
            get
            {
                double heal = this.GetStatusByCond("heal", this.Level);
                return System.Convert.ToInt32(heal * this.HealFactor);
            }
        }

        public int UnadjustedHp
        {
            get
            {
                return this.GetStatusByCond("hp", this.Level);
            }
        }
        public int UnadjustedPower
        {
            get
            {
                return this.GetStatusByCond("power", this.Level);
            }
        }
        public int UnadjustedDefence
        {
            get
            {
                return this.GetStatusByCond("defence", this.Level);
            }
        }
        public int UnadjustedHeal
        {
            get
            {
                return this.GetStatusByCond("heal", this.Level);
            }
        }

        /// <summary>
        /// Sums unadjusted power, defence and heal at the current level; hp, factors and bonuses
        /// are left out.
        /// </summary>
        public int AutoOrganize
        {
            get
            {
                double param = this.GetStatusByCond("power", this.Level) +
                                    this.GetStatusByCond("defence", this.Level) +
                                    this.GetStatusByCond("heal", this.Level);
                return (int)param;
            }
        }


        #region card level
        /// <summary>
        /// A level of 0 means the current Level; the threshold comes from the level table chosen by
        /// the master card's LevelTableType.
        /// </summary>
        public int GetLevelKeiken(int level = 0)
        {
            if (level == 0)
            {
                level = this.Level;
            }
            return M.UserCardLevelTableStructure.GetKeikenByLevel(
                this.Card.LevelTableType, 
                level);
        }

        /// <summary>
        /// Defaults the level the same way as GetLevelKeiken, but reads the union experience table
        /// chosen by the card's UnionKeikenTableType.
        /// </summary>
        public int GetSubUnionKeiken(int level = 0)
        {
            if (level == 0)
            {
                level = this.Level;
            }
            return M.UserCardUnionKeikenTableStructure.GetKeikenByLevel(
                this.Card.UnionKeikenTableType,
                level);
        }

        /// <summary>
        /// Adds experience, applies as many level-ups as it covers and returns how many. Example:
        /// at Level 1 with Keiken 0 and thresholds of 100 for level 1 and 150 for level 2, adding
        /// 300 leaves 200 after the first step and 50 after the second. That ends at level 3 with a
        /// return of 2, provided level 3 needs more than 50. Experience left over at the cap stays
        /// in Keiken.
        /// </summary>
        public int UpdateKeiken(int keiken)
        {
            if (this.Keiken < 0)
            {
                this.Keiken = 0;
            }

            this.Keiken += keiken;

            int levelup = 0;

            // CanLevelup fails at MaxLevel, so the loop stops at the cap.
            while (this.CanLevelup)
            {
                levelup++;
                this.DoLevelup();
            }

            return levelup;
        }

        /// <summary>
        /// Previews an experience gain by running UpdateKeiken, reading the results and then
        /// restoring Level and Keiken. The reads must come before the restore, because
        /// CurrentKeiken and NextKeiken depend on the changed Level.
        /// </summary>
        public void GetUpdateKeikenLevelup(
            int update,
            ref int levelup,
            ref int currentKeiken,
            ref int nextKeiken)
        {
            int tempLevel = this.Level;
            int tempKeiken = this.Keiken;

            levelup = this.UpdateKeiken(update);

            currentKeiken = this.CurrentKeiken;
            nextKeiken = this.NextKeiken;

            this.Keiken = tempKeiken;
            this.Level = tempLevel;
        }

        /// <summary>
        /// Returns 0 at the level cap and for negative stored experience, otherwise the stored
        /// Keiken.
        /// </summary>
        public int CurrentKeiken
        {
            get
            {
                if (this.Level >= this.MaxLevel)
                {
                    return 0;
                }
                if (this.Keiken < 0)
                {
                    return 0;
                }
                return this.Keiken;
            }
        }
        /// <summary>
        /// The threshold for the current level, or 0 at the cap.
        /// </summary>
        public int NextKeiken
        {
            get
            {
                if (this.Level >= this.MaxLevel)
                {
                    return 0;
                }
                return this.GetLevelKeiken(this.Level);
            }
        }

        public bool CanLevelup
        {
            get
            {
                // A card at or above MaxLevel cannot level up.
                if (this.Level >= this.MaxLevel)
                {
                    return false;
                }

                if (this.Keiken >= this.GetLevelKeiken(this.Level))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Subtracts the current level's threshold before incrementing, so the subtraction uses the
        /// old level. Keiken is floored at 0 and Level is clamped to MaxLevel, which covers calls
        /// made without checking CanLevelup.
        /// </summary>
        public void DoLevelup()
        {
            this.Keiken -= this.GetLevelKeiken(this.Level);
            if (this.Keiken < 0)
            {
                this.Keiken = 0;
            }
            this.Level++;
            if (this.Level > this.MaxLevel)
            {
                this.Level = this.MaxLevel;
            }
        }

        #endregion

        #region ucard skill
        /// <summary>
        /// Slot keys are the strings "1" through the card's SkillCount; a SkillCount of 0 gives an
        /// empty list, so MaxUskillCount is 0 and AddSkill stores nothing.
        /// </summary>
        public List<string> UskillKeys
        {
            get
            {
                List<string> ret = new List<string>();
                M.CardStructure card = this.Card;
                for (int i = 0; i < card.SkillCount; ++i)
                {
                    string key = (i + 1).ToString();
                    ret.Add(key);
                }
                return ret;
            }
        }
        public int MaxUskillCount
        {
            get
            {
                return this.UskillKeys.Count;
            }
        }
        public int UskillCount
        {
            get
            {
                return this.Uskills.Count;
            }
        }

        /// <summary>
        /// Counts the master card's own skill as one original slot, so AddedUskillCount is the
        /// number of skills beyond it.
        /// </summary>
        public int OrigUskillCount
        {
            get
            {
                if (this.Card.Skill != null)
                {
                    return 1;
                }
                return 0;
            }
        }
        public int AddedUskillCount
        {
            get
            {
                return this.UskillCount - this.OrigUskillCount;
            }
        }

        /// <summary>
        /// Replaces, in place, the entry whose Id equals uskill.Id, keeping its position; when
        /// nothing matches it returns false and adds nothing.
        /// </summary>
        public bool UpdateUskill(M.UserCardSkillStructure uskill)
        {
            int idx = this.Uskills.FindIndex(
                x => x.Id == uskill.Id);
            if (idx == -1)
            {
                return false;
            }
            this.Uskills[idx] = uskill;

            return true;
        }

        public bool RemoveUskill(M.UserCardSkillStructure uskill)
        {
            return this.RemoveUskill(uskill.Id);
        }
        /// <summary>
        /// Removing an entry frees its key, so GetNextUskillKey hands that key out again on the
        /// next AddSkill.
        /// </summary>
        public bool RemoveUskill(string key)
        {
            int idx = this.Uskills.FindIndex(
                x => x.Id == key);
            if (idx == -1)
            {
                return false;
            }

            this.Uskills.RemoveAt(idx);

            return true;
        }

        /// <summary>
        /// Index 0 maps to key "1": the index is zero-based while the keys are one-based.
        /// </summary>
        public M.UserCardSkillStructure GetUskill(int index)
        {
            string key = (index + 1).ToString();
            return GetUskill(key);
        }

        public M.UserCardSkillStructure GetUskill(string key)
        {
            int idx = this.Uskills.FindIndex(
                x => x.Id == key);
            if (idx == -1)
            {
                return null;
            }

            return this.Uskills[idx];
        }

        /// <summary>
        /// Returns the lowest unused slot key, scanning "1", "2" and so on in order, or null when
        /// every slot is taken.
        /// </summary>
        public string GetNextUskillKey()
        {
            foreach (string key in this.UskillKeys)
            {
                if (this.GetUskill(key) != null)
                {
                    continue;
                }

                return key;
            }

            return null;
        }

        /// <summary>
        /// Matches on the master skill Id, skips null entries and returns the first match in list
        /// order.
        /// </summary>
        public M.UserCardSkillStructure GetUskillBySkill(M.CardSkillStructure skill)
        {
            foreach (M.UserCardSkillStructure uskill in this.Uskills)
            {
                if (uskill == null)
                {
                    continue;
                }

                if (uskill.Skill.Id == skill.Id)
                {
                    return uskill;
                }
            }

            return null;
        }

        public bool HaveSkill(M.CardSkillStructure skill)
        {
            if (this.GetUskillBySkill(skill) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the skill is not held, and true while the held skill is below its
        /// MaxLevel or still has a NextKeiken of 1 or more.
        /// </summary>
        public bool CanUpdateSkill(M.CardSkillStructure skill)
        {
            M.UserCardSkillStructure uskill =
                this.GetUskillBySkill(skill);
            if (uskill == null)
            {
                return false;
            }

            if (uskill.Level < uskill.MaxLevel)
            {
                return true;
            }

            if (uskill.NextKeiken >= 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the key of the new slot, or string.Empty when the slots are full or no free key
        /// is left. The level is written after Create, so the new entry starts at that level.
        /// </summary>
        public string AddSkill(M.CardSkillStructure skill, int level = 1)
        {
            if (this.UskillCount >= this.MaxUskillCount)
            {
                return string.Empty;
            }

            string key = this.GetNextUskillKey();
            if (key == null)
            {
                return string.Empty;
            }

            M.UserCardSkillStructure uskill =
                M.UserCardSkillStructure.Create(key, skill);
            uskill.Level = level;
            this.Uskills.Add(uskill);
            return key;
        }
        #endregion

        #region ability
        public List<M.CardAbilityStructure> CardAbilities { get; set; }

        /// <summary>
        /// Collects the ability of each quest tied to the master card and skips quests that have
        /// none. With filterCleared, the user's quest record must exist and be cleared; user is
        /// only read in that case.
        /// </summary>
        public List<M.CardAbilityStructure> GetCardAbilities(
            M.UserStructure user,
            bool filterCleared = false)
        {
            List<M.CardAbilityStructure> ret = new List<CardAbilityStructure>();
            List<M.QuestStructure> quests = this.Card.GetCardQuests();
            foreach (M.QuestStructure quest in quests)
            {
                M.CardAbilityStructure ability = quest.CardAbility;
                if (ability == null)
                {
                    continue;
                }
                
                if (filterCleared)
                {
                    M.UserQuestStructure uquest =
                        user.GetUQuest(quest.Id);
                    if (uquest != null && uquest.IsCleared)
                    {
                        ret.Add(ability);
                    }
                }
                else
                {
                    ret.Add(ability);
                }
            }
            return ret;
        }

        /// <summary>
        /// True when an ability with the same Id is among the abilities from quests this user has
        /// cleared.
        /// </summary>
        public bool IsClearedQuestCardAbility(
            M.UserStructure user, 
            M.CardAbilityStructure cardAbilityStructure)
        {
            List<M.CardAbilityStructure> abilities =
                this.GetCardAbilities(user, true);

            foreach (M.CardAbilityStructure ability in abilities)
            {
                if (ability.Id == cardAbilityStructure.Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Stored AbilityIds take priority; only when that list is null or empty are abilities
        /// taken from quests the user has cleared. Ids that resolve to no ability are skipped.
        /// </summary>
        public List<M.CardAbilityStructure> GetAvailCardAbilities(M.UserStructure user, bool isBattle = false)
        {
            List<M.CardAbilityStructure> ret = new List<CardAbilityStructure>();
            if (this.AbilityIds != null && this.AbilityIds.Count > 0)
            {
                for (int i = 0; i < this.AbilityIds.Count; i++)
                {
                    M.CardAbilityStructure ability = M.CardAbilityStructure.Get(this.AbilityIds[i]);
                    if (ability == null)
                    {
                        continue;
                    }

                    // In battle, an ability with a "LeaderOnly" action state is kept only when
                    // this card's Id is the leader key of the user's current deck; outside battle
                    // it is always kept.
                    if (isBattle)
                    {
                        if (ability.ActionDatas.FindIndex(
                            x => x.StateKey == "LeaderOnly") != -1)
                        {
                            if (user.GetCurrentDeck(false).LeaderUcardKey != this.Id)
                            {
                                continue;
                            }
                        }
                    }

                    ret.Add(ability);
                }
            }
            else
            {
                List<M.QuestStructure> quests = this.Card.GetCardQuests();
                foreach (M.QuestStructure quest in quests)
                {
                    M.CardAbilityStructure ability = quest.CardAbility;
                    if (ability == null)
                    {
                        continue;
                    }

                    M.UserQuestStructure uquest =
                        user.GetUQuest(quest.Id);
                    if (uquest != null && uquest.IsCleared)
                    {
                        if (isBattle)
                        {
                            if (ability.ActionDatas.FindIndex(
                                x => x.StateKey == "LeaderOnly") != -1)
                            {
                                if (user.GetCurrentDeck(false).LeaderUcardKey != this.Id)
                                {
                                    continue;
                                }
                            }
                        }

                        ret.Add(ability);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Selects abilities the same way as the overload above, but the "LeaderOnly" check always
        /// applies and compares against the given deck's leader instead of the user's current deck.
        /// </summary>
        public List<M.CardAbilityStructure> GetAvailCardAbilities(M.UserStructure user, M.UserBattleDeckStructure deck)
        {
            List<M.CardAbilityStructure> ret = new List<CardAbilityStructure>();
            if (this.AbilityIds != null && this.AbilityIds.Count > 0)
            {
                for (int i = 0; i < this.AbilityIds.Count; i++)
                {
                    M.CardAbilityStructure ability = M.CardAbilityStructure.Get(this.AbilityIds[i]);
                    if (ability == null)
                    {
                        continue;
                    }

                    
                    if (ability.ActionDatas.FindIndex(
                        x => x.StateKey == "LeaderOnly") != -1)
                    {
                        if (deck.LeaderUcardKey != this.Id)
                        {
                            continue;
                        }
                    }
                    

                    ret.Add(ability);
                }
            }
            else
            {
                List<M.QuestStructure> quests = this.Card.GetCardQuests();
                foreach (M.QuestStructure quest in quests)
                {
                    M.CardAbilityStructure ability = quest.CardAbility;
                    if (ability == null)
                    {
                        continue;
                    }

                    M.UserQuestStructure uquest =
                        user.GetUQuest(quest.Id);
                    if (uquest != null && uquest.IsCleared)
                    {
                        if (ability.ActionDatas.FindIndex(
                                    x => x.StateKey == "LeaderOnly") != -1)
                        {
                            if (deck.LeaderUcardKey != this.Id)
                            {
                                continue;
                            }
                        }
                        
                        ret.Add(ability);
                    }
                }
            }
            return ret;
        }
        #endregion

        #region unit interface
        /// <summary>
        /// Fixed values for the unit interface: a 0.1 skill trigger rate, a leader skill tolerance
        /// of 1.0, exactly one action as both minimum and maximum, and no battle operation setting.
        /// </summary>
        public double SkillTriggerRate
        {
            get
            {
                return 0.1;
            }
        }

        public double LeaderSkillTolerance
        {
            get
            {
                return 1.0;
            }
        }

        public int ActionCountMin
        {
            get
            {
                return 1;
            }
        }
        
        public int ActionCountMax
        {
            get
            {
                return 1;
            }
        }

        public BattleOperationStructure BattleOperationSetting
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// The explicit interface members forward to this instance's own Key() and Id.
        /// </summary>
        string ModelsUnitInterface.Key()
        {
            return this.Key();
        }
        string ModelsUnitInterface.Id
        {
            get
            {
                return this.Id;
            }
        }
        #endregion
    }
}
