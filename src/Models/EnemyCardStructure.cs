/*
 * Models one enemy card from the first data set: base stats, action range, tolerances, reward and
 * treasure-box settings, and ids that point at skills, abilities and other records. Lookup
 * properties turn those ids into records through the matching static Get, either on every read or,
 * for abilities and enemy skills, once into a cached list. Name, type key and type come from the
 * referenced card. The Keiken, CurrentKeiken and NextKeiken properties report zero. SameValue
 * compares two entries field by field, and Get locates an entry by key in All().
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;
using Utility.Interfaces;
using System;
using LitJson;

namespace Models
{
    public class EnemyCardStructure : BaseStructure, Utility.Interfaces.ModelsUnitInterface  {
        public EnemyCardStructure() { }

        public int Level { get; set; }
        public string CardId { get; set; }
        public int Hp { get; set; }
        public int Power { get; set; }
        public int Defence { get; set; }
        public int ActionCountMin { get; set; }
        public int ActionCountMax { get; set; }
        public List<string> EnemySkillIds { get; set; }
        public List<string> CardAbilityIds { get; set; }
        public double AttributeTolerance { get; set; }
        public double LeaderSkillTolerance { get; set; }
        public int LeaderSkillGaugeup { get; set; }
        public List<UserCardSkillStructure> Uskills { get; set; }
        public C.NewQuestBattle.Model.BattleOperationStructure BattleOperationSetting { get; set; }
        /// <summary>
        /// Stored experience value. Unlike the Keiken property, it keeps what is assigned, and
        /// SameValue compares this field.
        /// </summary>
        [NoExport] public int keiken { get; set; }
        [NoExport] public int LimitBreakCount { get; set; }
        public double SkillTriggerRate { get; set; }
        /// <summary>
        /// These rates and ids go with RewardCard, TreasureBoxReward and TreasureBoxEnemyCard
        /// below, which resolve only the ids.
        /// </summary>
        public double RewardCardGetRate { get; set; }
        public string RewardCardId { get; set; }
        public int RewardCardLevel { get; set; }
        public double TreasureBoxGetRate { get; set; }
        public string TreasureBoxRewardId { get; set; }
        public double TreasureBoxEnemyRate { get; set; }
        public string TreasureBoxEnemyCardId { get; set; }
        public string AttackRewardId { get; set; }
        public int Heal { get; set; }

        /// <summary>
        /// Name and FullName both resolve Card through CardId on each read, so a CardId that yields
        /// a null card makes them throw.
        /// </summary>
        [NoExport] public string Name {
            get {
                return Card.Name;
            }
        }
        [NoExport] public string FullName {
            get {
                return Card.Name;
            }
        }
        /// <summary>
        /// Also read through Card. Type depends on this value, so both need a CardId that resolves
        /// to a card.
        /// </summary>
        [NoExport] public string TypeKey {
            get {
                return Card.TypeKey;
            }
        }

        /// <summary>
        /// The setter discards its value and the getter returns 0. The lowercase keiken field is
        /// separate and is not touched here.
        /// </summary>
        [NoExport] public int Keiken {
            set {}
            get {
                return 0;
            }
        }
        [NoExport] public int CurrentKeiken {
            get {
                return 0;
            }
        }
        [NoExport] public int NextKeiken {
            get {
                return 0;
            }
        }
        // 撃破ポイント
        [NoExport] public int BattlePt {
            get {
                return 10;
            }
        }
        // 売り値
        [NoExport] public int SellGold {
            get {
                return 100;
            }
        }
        [NoExport] public LeaderCardSkillStructure LeaderSkill { get; set; }
        [NoExport] public int LeaderSkillIntervalMin { get; set; }
        [NoExport] public int LeaderSkillIntervalMax { get; set; }

        /// <summary>
        /// Returns true when both are null and false when only one is. Scalars are compared first
        /// with exact equality, doubles included. EnemySkillIds and CardAbilityIds are then
        /// compared element by element, and a null list only matches another null list. Uskills are
        /// compared pairwise with UserCardSkillStructure.SameValue when both lists exist.
        /// LeaderSkill is passed to LeaderCardSkillStructure.SameValue.
        /// </summary>
        public static bool SameValue(EnemyCardStructure x, EnemyCardStructure y) {
            if(x == null && y == null) {
                return true;
            }
            if(x == null || y == null) {
                return false;
            }

            if(x.Level != y.Level) {
                return false;
            }

            if(x.CardId != y.CardId) {
                return false;
            }
            if(x.Hp != y.Hp) {
                return false;
            }
            if(x.Power != y.Power) {
                return false;
            }
            if(x.Defence != y.Defence) {
                return false;
            }
            if(x.ActionCountMin != y.ActionCountMin) {
                return false;
            }
            if(x.ActionCountMax != y.ActionCountMax) {
                return false;
            }
            if(x.AttributeTolerance != y.AttributeTolerance) {
                return false;
            }
            if(x.LeaderSkillTolerance != y.LeaderSkillTolerance) {
                return false;
            }
            if(x.LeaderSkillGaugeup != y.LeaderSkillGaugeup) {
                return false;
            }
            if(x.keiken != y.keiken) {
                return false;
            }
            if(x.LimitBreakCount != y.LimitBreakCount) {
                return false;
            }
            if(x.SkillTriggerRate != y.SkillTriggerRate) {
                return false;
            }
            if(x.RewardCardGetRate != y.RewardCardGetRate) {
                return false;
            }
            if(x.RewardCardId != y.RewardCardId) {
                return false;
            }
            if(x.RewardCardLevel != y.RewardCardLevel) {
                return false;
            }
            if(x.TreasureBoxGetRate != y.TreasureBoxGetRate) {
                return false;
            }
            if(x.TreasureBoxRewardId != y.TreasureBoxRewardId) {
                return false;
            }
            if(x.TreasureBoxEnemyRate != y.TreasureBoxEnemyRate) {
                return false;
            }
            if(x.TreasureBoxEnemyCardId != y.TreasureBoxEnemyCardId) {
                return false;
            }
            if(x.AttackRewardId != y.AttackRewardId) {
                return false;
            }
            if(x.Heal != y.Heal) {
                return false;
            }
            if(x.LeaderSkillIntervalMin != y.LeaderSkillIntervalMin) {
                return false;
            }
            if(x.LeaderSkillIntervalMax != y.LeaderSkillIntervalMax) {
                return false;
            }
            // Order matters: lists that hold the same ids in a different order are unequal.
            if(x.EnemySkillIds != null && y.EnemySkillIds != null) {
                if(x.EnemySkillIds.Count != y.EnemySkillIds.Count) {
                    return false;
                }
                for(var i=0; i<x.EnemySkillIds.Count; i++) {
                    if(x.EnemySkillIds[i] != y.EnemySkillIds[i]) {
                        return false;
                    }
                }
            } else {
                if(x.EnemySkillIds != null || y.EnemySkillIds != null) {
                    return false;
                }
            }
            if(x.CardAbilityIds != null && y.CardAbilityIds != null) {
                if(x.CardAbilityIds.Count != y.CardAbilityIds.Count) {
                    return false;
                }
                for(var i=0; i<x.CardAbilityIds.Count; i++) {
                    if(x.CardAbilityIds[i] != y.CardAbilityIds[i]) {
                        return false;
                    }
                }
            } else {
                if(x.CardAbilityIds != null || y.CardAbilityIds != null) {
                    return false;
                }
            }
            if(x.Uskills != null && y.Uskills != null) {
                if(x.Uskills.Count != y.Uskills.Count) {
                    return false;
                }
                for(var i=0; i<x.Uskills.Count; i++) {
                    if( UserCardSkillStructure.SameValue(x.Uskills[i], y.Uskills[i]) == false ) {
                        return false;
                    }
                }
            }
            if(!LeaderCardSkillStructure.SameValue(x.LeaderSkill, y.LeaderSkill)) {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Backing cache for CardAbilities. Null means the list has not been built yet.
        /// </summary>
        [NoExport] List<CardAbilityStructure> _cardAbilities { get; set; }

        /// <summary>
        /// Built on the first read by resolving each CardAbilityIds entry in order, and the same
        /// list is returned afterwards. Later changes to CardAbilityIds are not picked up until the
        /// setter assigns null, which makes the next read rebuild the list. With null ids an empty
        /// list is cached.
        /// </summary>
        [NoExport] public List<CardAbilityStructure> CardAbilities {
            get {
                if(_cardAbilities != null) {
                    return _cardAbilities;
                }
                _cardAbilities = new List<CardAbilityStructure>();
                if(CardAbilityIds != null) {
                    for (var i = 0; i < CardAbilityIds.Count; i++) {
                        _cardAbilities.Add( CardAbilityStructure.Get(CardAbilityIds[i]) );
                    }
                }
                return _cardAbilities;
            }
            set {
                _cardAbilities = value;
            }
        }

        [NoExport] List<EnemyCardSkillStructure> _enemyCardSkills {
            get;
            set;
        }

        /// <summary>
        /// Uses the same lazy pattern as CardAbilities but resolves EnemySkillIds through
        /// EnemyCardSkillStructure.Get. A null id list caches an empty list.
        /// </summary>
        [NoExport] public List<EnemyCardSkillStructure> EnemyCardSkills {
            get {
                if(_enemyCardSkills != null) {
                    return _enemyCardSkills;
                }
                _enemyCardSkills = new List<EnemyCardSkillStructure>();
                if(EnemySkillIds == null) {
                    return _enemyCardSkills;
                }
                var amount = EnemySkillIds.Count;
                for(var i=0; i<amount; i++) {
                    _enemyCardSkills.Add( EnemyCardSkillStructure.Get(EnemySkillIds[i]) );
                }
                return _enemyCardSkills;
            }
            set {
                _enemyCardSkills = value;
            }
        }
        [NoExport] public CardStructure RewardCard {
            get {
                return CardStructure.Get(RewardCardId);
            }
        }
        /// <summary>
        /// Builds a new user card at RewardCardLevel on each read, or returns null when
        /// RewardCardId resolves to no card.
        /// </summary>
        [NoExport] public UserCardStructure RewardUserCard {
            get {
                var card = RewardCard;
                if(card == null) {
                    return null;
                }
                return UserCardStructure.Create(card, RewardCardLevel);
            }
        }
        [NoExport] public CardStructure Card {
            get {
                return CardStructure.Get(CardId);
            }
        }
        /// <summary>
        /// Goes through TypeKey and therefore Card, so it needs a CardId that resolves to a card.
        /// </summary>
        [NoExport] public CardTypeStructure Type {
            get {
                return CardTypeStructure.Get(TypeKey);
            }
        }
        [NoExport] public QuestBattleRewardStructure TreasureBoxReward {
            get {
                return QuestBattleRewardStructure.Get(TreasureBoxRewardId);
            }
        }
        [NoExport] public QuestBattleRewardStructure AttackReward {
            get {
                return QuestBattleRewardStructure.Get(AttackRewardId);
            }
        }
        /// <summary>
        /// Looks up another enemy entry by TreasureBoxEnemyCardId on each read.
        /// </summary>
        [NoExport] public EnemyCardStructure TreasureBoxEnemyCard {
            get {
                return EnemyCardStructure.Get(TreasureBoxEnemyCardId);
            }
        }
        /// <summary>
        /// Sum of the three stats: Hp 1200, Power 300 and Defence 150 give 1650.
        /// </summary>
        public int BattleRank {
            get {
                return Hp + Power + Defence;
            }
        }
        /// <summary>
        /// Appends a user skill to Uskills, which must not be null, and returns its id. The id is
        /// the list size after adding, so with two skills already present the new one gets 3.
        /// </summary>
        public string AddSkill(CardSkillStructure skill)
        {
            var id = (Uskills.Count + 1).ToString();
            var enemySkilll = UserCardSkillStructure.Create(id, skill);
            Uskills.Add(enemySkilll);
            return id;
        }

        /// <summary>
        /// Looks up the entry by key in All() through BaseStructure.BinarySearchFromList.
        /// </summary>
        public static EnemyCardStructure Get(string key) {
            var m = EnemyCardStructure.All();
            var result = BaseStructure.BinarySearchFromList<EnemyCardStructure>(m, key);
            return result;
        }

        public static List<EnemyCardStructure> All() {
            return G.Instance.DataFirst.St.EnemyCards;
        }

        /// <summary>
        /// These explicit interface members forward to the Key() and Id that this class already
        /// has.
        /// </summary>
        string Utility.Interfaces.ModelsUnitInterface.Key() {
            return this.Key();
        }
        string Utility.Interfaces.ModelsUnitInterface.Id {
            get {
                return this.Id;
            }
        }
    }
}
