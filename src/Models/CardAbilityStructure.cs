/*
 * Describes a card ability from master data: a name, a description and a list of action data that
 * GetActions turns into battle action objects tagged with this ability. Get looks an ability up by
 * key in the list All returns, and SameValue compares two abilities field by field.
 */
using System;
using System.Collections.Generic;
using C.NewQuestBattle.Model;

namespace Models
{

    public class CardAbilityStructure : BaseStructure
    {
        public CardAbilityStructure() {}

        public String Name { get; set; }
        public String Desc { get; set; }
        public List<BattleActionDataStructure> ActionDatas { get; set; }
        
        /// <summary>
        /// Id is not compared. ActionDatas must match element by element in order, and a null list
        /// equals only another null list, never an empty one.
        /// </summary>
        public static bool SameValue(CardAbilityStructure x, CardAbilityStructure y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            if (x.Name != y.Name) return false;
            if (x.Desc != y.Desc) return false;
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

        /// <summary>
        /// Calls ToObject on every entry each time it runs and points each result back to this
        /// ability. ActionDatas must not be null.
        /// </summary>
        public List<BattleActionBase> GetActions()
        {
            List<BattleActionBase> results = new List<BattleActionBase>();
            for (int i = 0; i < ActionDatas.Count; ++i)
            {
                BattleActionBase action = ActionDatas[i].ToObject();
                action.Ability = this;
                results.Add(action);
            }
            return results;
        }

        // Master
        public static CardAbilityStructure Get(string key)
        {
            List<CardAbilityStructure> list = All();
            CardAbilityStructure structure = (CardAbilityStructure)BaseStructure.BinarySearchFromList(list, key);
            return structure;
        }

        public static List<CardAbilityStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataSecond.St.CardAbilities;
        }
    }
}
