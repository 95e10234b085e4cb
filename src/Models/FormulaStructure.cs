/*
 * Holds a crafting formula as strings in "type_id_count" form and parses them on first use into
 * FormulaElement objects kept in private fields. The prefixes item, card and equip map to element
 * types; any other prefix gives UNDEF. All formulas come from CompositionFormulas in
 * G.Instance.DataThird, and Get finds one by key with BinarySearchFromList. The parsed values are
 * kept for later calls, so changing Production or Ingredients after the first parse changes
 * nothing they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;

namespace Models
{
    public class FormulaStructure : BaseStructure
    {
        // Production - Cached
        private FormulaElement _Production;

        // Ingredients - Cached
        private List<FormulaElement> _Ingredients;

        static private Dictionary<string,int> bpb;
        static private Dictionary<string,int> bpc;

        // Getter / Setter for Model Properties
        public string Production{ get; set; }
        public List<string> Ingredients{ get; set; }

        // Debug
        public void Dump ()
        {
            Debug.Log (string.Format ("Id = {0}", Id));
            Debug.Log (string.Format ("Production = {0}", Production));
            GetProduction ().Dump ();

            foreach ( string raw_ingredient in Ingredients ) {
                Debug.Log (string.Format ("Ingredients = {0}", raw_ingredient));
            }
            
            List<FormulaElement> ingredients = GetIngredients ();
            
            foreach ( FormulaElement ingredient in ingredients ) {
                ingredient.Dump ();
            }

            Debug.Log ("----------");
        }

        /// <summary>
        /// Example: "item_i5_3" parses to ITEM, id "i5", count 3. The count is always read from the
        /// third segment, so ids must not contain '_'. Fewer than three segments, or a count that
        /// is not a number, makes the parse throw.
        /// </summary>
        public FormulaElement GetProduction ()
        {
            if ( _Production != null ) {
                return _Production;
            }

            string[] string_production_element = Production.Split ('_');

            FormulaElement.ElementType element_type = FormulaElement.ElementType.UNDEF;

            switch ( string_production_element[0] ) {
                case "item" :
                    element_type = FormulaElement.ElementType.ITEM;
                    break;

                case "card" :
                    element_type = FormulaElement.ElementType.CARD;
                    break;

                case "equip" :
                    element_type = FormulaElement.ElementType.EQUIP;
                    break;

            }

            string element_id = string_production_element[1];

            int element_num = int.Parse (string_production_element[2]);

            _Production = new FormulaElement (element_type,element_id,element_num);

            return _Production;
        }

        /// <summary>
        /// Parses each entry the same way GetProduction does. The list returned is the cached
        /// instance, so a caller that edits it also edits this formula's ingredients.
        /// </summary>
        public List<FormulaElement> GetIngredients ()
        {
            if ( _Ingredients != null ) {
                return _Ingredients;
            }

            _Ingredients = new List<FormulaElement> ();

            foreach ( string raw_ingredient in Ingredients ) {
                string[] string_ingredient = raw_ingredient.Split ('_');

                FormulaElement.ElementType element_type = FormulaElement.ElementType.UNDEF;

                switch ( string_ingredient[0] ) {
                    case "item" :
                        element_type = FormulaElement.ElementType.ITEM;
                        break;

                    case "card" :
                        element_type = FormulaElement.ElementType.CARD;
                        break;

                    case "equip" :
                        element_type = FormulaElement.ElementType.EQUIP;
                        break;

                }

                string element_id = string_ingredient[1];

                int element_num = int.Parse (string_ingredient[2]);

                _Ingredients.Add (new FormulaElement (element_type,element_id,element_num));
            }

            return _Ingredients;
        }

        /// <summary>
        /// True as soon as any ingredient is a card. An empty ingredient list gives false.
        /// </summary>
        public Boolean DoesConsumeCard ()
        {
            List<FormulaElement> ingredients = GetIngredients ();

            foreach ( FormulaElement ingredient in ingredients ) {
                if ( ingredient.GetElementType () == FormulaElement.ElementType.CARD ) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hands each ingredient to user.DoesHaveEnoughIngredient and fails on the first shortfall.
        /// An empty ingredient list gives true.
        /// </summary>
        public Boolean CanProduce (UserStructure user)
        {
            List<FormulaElement> ingredients = GetIngredients ();

            foreach ( FormulaElement i in ingredients ) {
                if ( !user.DoesHaveEnoughIngredient (i) ) {
                    return false;
                }
            }

            return true;
        }

        static public List<FormulaStructure> All ()
        {
            return G.Instance.DataThird.St.CompositionFormulas;
        }

        /// <summary>
        /// Searches the full formula list from All for the given key.
        /// </summary>
        static public FormulaStructure Get (string key)
        {
            List<FormulaStructure> structures = FormulaStructure.All ();

            FormulaStructure structure = BinarySearchFromList<FormulaStructure>(structures,key);

            return structure;
        }
    }
}
