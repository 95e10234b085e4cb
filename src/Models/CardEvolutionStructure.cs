/*
 * Holds one card evolution entry from master data. Id is the base card and CardId is the card it
 * evolves into. MaterialCardIds and MaterialCardNums give, index by index, each material card and
 * how many are needed. Instance checks take a UserStructure and test whether the user owns enough
 * materials, and whether any owned copy is placed in a deck or assigned to a facility. Static
 * helpers find entries by base or target card and pick out the user's cards that can serve as a
 * base, all reading the list All returns.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Models
{
    public class CardEvolutionStructure : BaseStructure
    {
        public CardEvolutionStructure() {}
        public String CardId { get; set; }
        public int UseGold { get; set; }
        public List<String> MaterialCardIds { get; set; }
        public List<int> MaterialCardNums { get; set; }
        /// <summary>
        /// Id is not compared. MaterialCardIds and MaterialCardNums are compared in order, and each
        /// pair of lists must be both null or both non-null with equal items.
        /// </summary>
        public static bool SameValue(CardEvolutionStructure x, CardEvolutionStructure y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (x.CardId != y.CardId) return false;
            if (x.UseGold != y.UseGold) return false;
            if (x.MaterialCardIds != null && y.MaterialCardIds != null)
            {
                if (x.MaterialCardIds.Count != y.MaterialCardIds.Count) return false;
                for (int i = 0; i < x.MaterialCardIds.Count; ++i)
                {
                    if (x.MaterialCardIds[i] != y.MaterialCardIds[i]) return false;
                }
            }
            else
            {
                if (x.MaterialCardIds != null || y.MaterialCardIds != null) return false;
            }
            if (x.MaterialCardNums != null && y.MaterialCardNums != null)
            {
                if (x.MaterialCardNums.Count != y.MaterialCardNums.Count) return false;
                for (int i = 0; i < x.MaterialCardNums.Count; ++i)
                {
                    if (x.MaterialCardNums[i] != y.MaterialCardNums[i]) return false;
                }
            }
            else
            {
                if (x.MaterialCardNums != null || y.MaterialCardNums != null) return false;
            }
            return true;
        }
        
        // クエリメソッド
        [LitJson.NoExport]
        public CardStructure BaseCard { get { return CardStructure.Get(Id); } }
        
        /// <summary>
        /// Resolves the evolved card from CardId on each access, while BaseCard resolves Id.
        /// NoExport keeps both out of LitJson output.
        /// </summary>
        [LitJson.NoExport]
        public CardStructure Card { get { return CardStructure.Get(CardId); } }
        
        /// <summary>
        /// Resolves every id in MaterialCardIds in order, so the result lines up with
        /// MaterialCardNums by index. MaterialCardIds must not be null.
        /// </summary>
        [LitJson.NoExport]
        public List<CardStructure> MaterialCards
        {
            get
            {
                List<CardStructure> outputList = new List<CardStructure>();
                foreach (String cardId in MaterialCardIds) outputList.Add(CardStructure.Get(cardId));
                return outputList;
            }
        }
        
        // 必要な素材か
        public bool HaveAllMaterialCards(UserStructure user)
        {
            int needCount;
            List<CardStructure> cards = MaterialCards;
            for (int i=0; i<cards.Count; ++i)
            {
                CardStructure card = cards[i];
                needCount = 0;
                if (BaseCard.Id == card.Id) ++needCount;
                // A material that is the base card itself needs one more copy: base card A with
                // MaterialCardNums[i] = 2 needs three of the user's A cards. MaterialCardNums must
                // be at least as long as MaterialCardIds.
                int quantity = MaterialCardNums[i] + needCount;
                List<UserCardStructure> ucards = user.GetUcardsByCard(card);
                if (ucards.Count < quantity) return false;
            }
            return true;
        }

        // デッキセットした要素が含まれているか        
        public bool CheckSetDeckAllMaterialCards(UserStructure user)
        {
            UserBattleDeckStructure deck = user.GetCurrentDeck(false);
            foreach (CardStructure card in MaterialCards)
            {
                List<UserCardStructure> ucards = user.GetUcardsByCard(card);
                foreach (UserCardStructure ucard in ucards)
                {
                    // Every owned copy of every material is checked, not only the number needed.
                    // One copy that is placed in the current deck or reported by user.IsDeckUcard
                    // makes the result false.
                    if(deck.IsPositionedUcard(ucard)) return false;
                    if(user.IsDeckUcard(ucard)) return false;
                }
            }
            return true;            
        }
        
        // 配置施設にセットした要素が含まれているか        
        public bool CheckAssignedToFacilityAllMaterialCards(UserStructure user)
        {
            var facilityList = user.GetFacilityOwnerCardIds();
            foreach (CardStructure card in MaterialCards)
            {
                List<UserCardStructure> ucards = user.GetUcardsByCard(card);
                foreach (UserCardStructure ucard in ucards)
                {
                    // Matches by user card Id against the ids GetFacilityOwnerCardIds returns. As
                    // with the deck check, any single owned copy found there makes the result
                    // false.
                    if (facilityList.Contains(ucard.Id)) return false;
                }
            }
            
            return true;
        }

        // Master
        public static CardEvolutionStructure GetByBaseCard(CardStructure card)
        {
            return Get(card.Id);
        }

        /// <summary>
        /// Scans the list for the entry whose CardId equals the card's Id. Returns the first match,
        /// or null when no entry evolves into that card.
        /// </summary>
        public static CardEvolutionStructure GetByTargetCard(CardStructure card)
        {
            foreach (CardEvolutionStructure evolution in All())
            {
                if (evolution.CardId == card.Id) return evolution;
            }
            return null;
        }

        public static List<String> GetCompBaseCards(UserStructure user)
        {
            // FindAll takes a Predicate<string>, so the string overload of IsHaveCard is chosen.
            // Only the completed card ids that are the base of some evolution are kept.
            return user.CompleteCardIds.FindAll(IsHaveCard);
        }
        
        public static List<UserCardStructure> GetHaveBaseCards2(UserStructure user, string sortType)
        {
            // Resolves the base cards once here, so the per-card test below searches this list
            // instead of calling CardStructure.Get for every entry each time.
            List<CardStructure> EvoBaseCardList = new List<CardStructure>();
            foreach (CardEvolutionStructure evosutrucut in All())
            {
                EvoBaseCardList.Add(evosutrucut.BaseCard);
            }

            List<UserCardStructure> haveBaseCards = new List<UserCardStructure>();
            foreach (UserCardStructure x in user.Ucards)
            {
                if(IsHaveCard(EvoBaseCardList, x))
                    haveBaseCards.Add(x);
            }
            return user.GetSortedUcards(haveBaseCards, sortType, false);
        }

        private static bool IsHaveCard(string key)
        {
            // Each comparison resolves BaseCard through CardStructure.Get, which costs one lookup
            // per evolution entry for every key tested.
            int index = (int) All().FindIndex(delegate (CardEvolutionStructure x) {
                return x.BaseCard.Id == key;
            });
            if (index > -1)
                return true;
            else
                return false;
        }

        private static bool IsHaveCard(UserCardStructure ucard)
        {
            CardStructure usersCard = ucard.Card;
            int index = (int)All().FindIndex(delegate (CardEvolutionStructure x) {
                return x.BaseCard.Id == usersCard.Id;
            });
            if (index > -1)
                return true;
            else
                return false;
        }

        private static bool IsHaveCard(List<CardStructure> EvoBaseCardList, UserCardStructure ucard)
        {
            CardStructure usersCard = ucard.Card;
            int index = (int)EvoBaseCardList.FindIndex(delegate (CardStructure x) {
                return x.Id == usersCard.Id;
            });
            return (index > -1 ? true : false);
        }
        
        public static bool IsMaterialCard(CardStructure card)
        {
            foreach (CardEvolutionStructure At in All())
            {
                // Every entry must have a non-null MaterialCardIds. The first entry that lists the
                // card's Id returns true.
                if (At.MaterialCardIds.Contains(card.Id)) return true;
            }
            return false;
        }

        public static CardEvolutionStructure Get(string key)
        {
            List<CardEvolutionStructure> list = All();
            CardEvolutionStructure structure = (CardEvolutionStructure)BaseStructure.BinarySearchFromList<CardEvolutionStructure>(list, key);
            return structure;
        }

        public static List<CardEvolutionStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.CardEvolutions;
        }
    }    
}
