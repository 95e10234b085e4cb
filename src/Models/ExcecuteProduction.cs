/*
 * Applies a crafting formula to the locally held user data and queues a key for the server to
 * process later. Init empties the key list and counts, per equipment id, how many card slots
 * reference it. CanProduce and CanProcessOnApp then check each ingredient against the user's
 * cards, items and those counts. ProcessOnApp adds the product, removes the ingredients, appends a
 * key and clears SelectedCard. UpdateUser copies cards, items and equipments back from the server
 * response when they are present.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models {
    /// <summary>
    /// Reads and writes the shared user state through G.Instance.User.St. The explicit
    /// IDeferredServerApi members at the end pass straight to the base-class methods.
    /// </summary>
    public class ExcecuteProduction : ApiBase<ExcecuteProductionLogStructure, ServerForExcecuteProduction>, IDeferredServerApi {
        /// <summary>
        /// Maps an equipment id to the number of card slots that hold it. It is filled only by
        /// AggregateEquippedItems, so it reflects the equipment state at the last Init.
        /// </summary>
        private Dictionary<string, int> equippedItemsDictionary = new Dictionary<string, int>();

        public ExcecuteProduction() {
            noGiveup = true;
        }

        public FormulaStructure SelectedFormula { get; set; }

        public UserCardStructure SelectedCard { get; set; }

        /// <summary>
        /// Replaces only the collections the response carries; a null list in the response leaves
        /// the local list as it was instead of clearing it.
        /// </summary>
        protected override void UpdateUser() {
            UserStructure lastUser = GetUser();

            if(lastUser.Ucards != null) {
                G.Instance.User.St.Ucards = lastUser.Ucards;
            }

            if(lastUser.Uitems != null) {
                G.Instance.User.St.Uitems = lastUser.Uitems;
            }

            if(lastUser.UserEquipments != null) {
                G.Instance.User.St.UserEquipments = lastUser.UserEquipments;
            }
        }

        /// <summary>
        /// Returns true only when at least one key has been queued; a null log, a null key list and
        /// an empty key list all give false.
        /// </summary>
        override public bool ShouldProcess() {
            if(St == null || St.ItemKeys == null) {
                return false;
            }

            if(St.ItemKeys != null && St.ItemKeys.Count > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example: the user owns equipment "e1" and two cards each list "e1" in EquippedItemIds,
        /// so the map ends with e1 = 2. Owned but unequipped ids get an entry of 0.
        /// </summary>
        private void AggregateEquippedItems() {
            User user = G.Instance.User;

            // Clearing first keeps a repeated Init from adding the same equipped slots twice.
            equippedItemsDictionary.Clear();

            foreach(UserEquipmentStructure equip in user.St.UserEquipments) {
                if(!equippedItemsDictionary.ContainsKey(equip.Id)) {
                    equippedItemsDictionary.Add(equip.Id, 0);
                }
            }

            foreach(UserCardStructure ucard in user.St.Ucards) {
                foreach(string equippedId in ucard.EquippedItemIds) {
                    // Empty slots are stored as null or empty ids and must not be counted.
                    if(string.IsNullOrEmpty(equippedId)) {
                        continue;
                    }

                    // Ids that cards reference but the user's equipment list lacks are counted as
                    // well.
                    if(!equippedItemsDictionary.ContainsKey(equippedId)) {
                        equippedItemsDictionary.Add(equippedId, 0);
                    }

                    equippedItemsDictionary[equippedId]++;
                }
            }
        }

        /// <summary>
        /// Returns owned minus equipped, e.g. Num 3 with 2 equipped gives 1. The result is not
        /// clamped, so it can be zero or below.
        /// </summary>
        private int GetAvailableEquipmentNum(UserEquipmentStructure equip) {
            int equippedNum = 0;

            if(equippedItemsDictionary.ContainsKey(equip.Id)) {
                equippedNum = equippedItemsDictionary[equip.Id];
            }

            int ownNum = equip.Num;

            return ownNum - equippedNum;
        }

        /// <summary>
        /// Must run before the checks and before updateRequestData, which appends to the list
        /// created here.
        /// </summary>
        public override void Init() {
            St.ItemKeys = new List<string>();
            AggregateEquippedItems();
        }

        /// <summary>
        /// Checks the given formula's ingredients one by one and stops at the first one that fails.
        /// Ingredients of UNDEF type match no case and are skipped, and an empty ingredient list
        /// gives true.
        /// </summary>
        public bool CanProduce(FormulaStructure formula) {
            User user = G.Instance.User;

            List<FormulaElement> ingredients = formula.GetIngredients();

            foreach(FormulaElement ingredient in ingredients) {
                switch(ingredient.GetElementType()) {
                    case FormulaElement.ElementType.CARD:
                        if(!CheckCard(ingredient)) { return false; }
                        break;

                    case FormulaElement.ElementType.ITEM:
                        if(!CheckItem(ingredient)) { return false; }
                        break;

                    case FormulaElement.ElementType.EQUIP:
                        if(!CheckEquipment(ingredient)) { return false; }
                        break;
                }
            }

                return true;
        }

        /// <summary>
        /// Performs the same checks as CanProduce, but on SelectedFormula, which must be set before
        /// the call.
        /// </summary>
        public bool CanProcessOnApp() {
            List<FormulaElement> ingredients = SelectedFormula.GetIngredients();

            foreach(FormulaElement ingredient in ingredients) {
                switch(ingredient.GetElementType()) {
                    case FormulaElement.ElementType.CARD:
                        if(!CheckCard(ingredient)) { return false; }
                        break;

                    case FormulaElement.ElementType.ITEM:
                        if(!CheckItem(ingredient)) { return false; }
                        break;

                    case FormulaElement.ElementType.EQUIP:
                        if(!CheckEquipment(ingredient)) { return false; }
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Passes when the user holds at least as many cards of that card master as the ingredient
        /// asks for. For "card_c1_2" that means two. An unknown card master fails.
        /// </summary>
        private bool CheckCard(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.CARD) {
                return false;
            }

            UserStructure user = G.Instance.User.St;

            CardStructure card = CardStructure.Get(ingredient.GetElementId());

            if(card == null) {
                return false;
            }

            List<UserCardStructure> ucards = user.GetUcardsByCard(card);

            return ucards.Count >= ingredient.GetElementNum();
        }

        /// <summary>
        /// An item fails if it is missing, or if the item deck holds it, even when its quantity
        /// would be enough.
        /// </summary>
        private bool CheckItem(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.ITEM) {
                return false;
            }

            UserStructure user = G.Instance.User.St;

            UserItemStructure uitem = user.GetUitem(ingredient.GetElementId());

            if(uitem == null) {
                return false;
            }

            UserItemDeckStructure userItemDeck = G.Instance.User.St.GetItemDeck();
            if(userItemDeck.IsEquipedItem(uitem.Id)) { // 装備されていないか
                return false;
            }

            return uitem.Num >= ingredient.GetElementNum();
        }

        /// <summary>
        /// Looks up the user's own equipment record, then compares the unequipped count from
        /// GetAvailableEquipmentNum with the needed count.
        /// </summary>
        private bool CheckEquipment(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.EQUIP) {
                return false;
            }

            UserEquipmentStructure equip = UserEquipmentStructure.Get(ingredient.GetElementId());

            if(equip == null) {
                return false;
            }

            int availableEquipmentNum = GetAvailableEquipmentNum(equip);

            return availableEquipmentNum >= ingredient.GetElementNum();
        }

        /// <summary>
        /// Subtracts without checking again, so CanProcessOnApp must have passed first. It takes
        /// for granted that the item exists, as CheckItem confirmed.
        /// </summary>
        private void ConsumeItem(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.ITEM) {
                return;
            }

            string item_id = ingredient.GetElementId();
            int item_lack_num = ingredient.GetElementNum();

            UserStructure user = G.Instance.User.St;

            UserItemStructure uitem = user.GetUitem(item_id);

            uitem.Num -= item_lack_num;

            // Writes the changed quantity back through UpdateUitem.
            user.UpdateUitem(uitem);
        }

        /// <summary>
        /// Lowers Num on the record in place. A missing record is skipped without notice.
        /// </summary>
        private void ConsumeEquipment(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.EQUIP) {
                return;
            }

            string equip_id = ingredient.GetElementId();
            int equip_lack_num = ingredient.GetElementNum();

            UserStructure user = G.Instance.User.St;

            UserEquipmentStructure uequip = UserEquipmentStructure.Get(equip_id);

            if(uequip != null) {
                uequip.Num -= equip_lack_num;
            }
        }

        /// <summary>
        /// Removes exactly one card, SelectedCard, whatever count the ingredient asks for.
        /// SelectedCard must therefore be set when the formula consumes a card.
        /// </summary>
        private void ConsumeCard(FormulaElement ingredient) {
            if(ingredient.GetElementType() != FormulaElement.ElementType.CARD) {
                return;
            }

            string card_id = ingredient.GetElementId();
            int card_lack_num = ingredient.GetElementNum();

            UserStructure user = G.Instance.User.St;

            user.removeUcard(user.GetUcard(SelectedCard.Id));
        }

        /// <summary>
        /// Dispatches each ingredient to the matching Consume method. UNDEF ingredients are left
        /// alone.
        /// </summary>
        private void ConsumeIngredients() {
            List<FormulaElement> ingredients = SelectedFormula.GetIngredients();

            foreach(FormulaElement ingredient in ingredients) {
                switch(ingredient.GetElementType()) {
                    case FormulaElement.ElementType.CARD:
                        ConsumeCard(ingredient);
                        break;

                    case FormulaElement.ElementType.ITEM:
                        ConsumeItem(ingredient);
                        break;

                    case FormulaElement.ElementType.EQUIP:
                        ConsumeEquipment(ingredient);
                        break;
                }
            }
        }

        /// <summary>
        /// Does nothing unless the product is a card.
        /// </summary>
        private void ProduceCard() {
            FormulaElement production = SelectedFormula.GetProduction();

            if(production.GetElementType() != FormulaElement.ElementType.CARD) {
                return;
            }

            CardStructure card = CardStructure.Get(production.GetElementId());
            int produce_num = production.GetElementNum();

            UserStructure user = G.Instance.User.St;

            // エフェクトがあるからループで生成
            for(int i = 0; i < produce_num; i++) {
                // Builds one card per pass, so a count of 3 adds three separate cards.
                UserCardStructure uc = UserCardStructure.Create(card, 1);
                // Each card gets a temporary id such as "produced_1" from the log. The log
                // remembers that id, so IsAvailable rejects the card later.
                uc.Id = St.EmitTempUserCardId();
                user.Ucards.Add(uc);
            }
        }

        /// <summary>
        /// Does nothing if the product is not an item or if the item master is unknown.
        /// </summary>
        private void ProduceItem() {
            FormulaElement production = SelectedFormula.GetProduction();

            if(production.GetElementType() != FormulaElement.ElementType.ITEM) {
                return;
            }

            UserStructure user = G.Instance.User.St;

            ItemStructure item = ItemStructure.Get(production.GetElementId());

            if(item == null) {
                return;
            }

            UserItemStructure uitem = user.GetUitem(item);
            uitem.Num += production.GetElementNum();

            user.UpdateUitem(uitem);
            // Records the item as one the user has completed.
            user.AddCompleteItemId(uitem.Id);
        }

        private void ProduceEquipment() {
            FormulaElement production = SelectedFormula.GetProduction();

            if(production.GetElementType() != FormulaElement.ElementType.EQUIP) {
                return;
            }

            UserStructure user = G.Instance.User.St;

            EquipmentStructure equip = EquipmentStructure.Get(production.GetElementId());

            UserEquipmentStructure uequip = UserEquipmentStructure.Get(equip.Id);

            // The first time a piece of equipment is produced, a record is created with Num 0 and
            // added to the user's list. The increment below then applies to it.
            if(uequip == null) {
                uequip = new UserEquipmentStructure();
                uequip.Id = equip.Id;
                uequip.Num = 0;

                G.Instance.User.St.UserEquipments.Add(uequip);
            }

            uequip.Num += production.GetElementNum();
        }

        /// <summary>
        /// The product is added before the ingredients are removed. This method does not run the
        /// checks itself; CanProcessOnApp is expected to have passed.
        /// </summary>
        public void ProcessOnApp() {
            FormulaElement production = SelectedFormula.GetProduction();

            switch(production.GetElementType()) {
                case FormulaElement.ElementType.CARD:
                    ProduceCard();
                    break;

                case FormulaElement.ElementType.ITEM:
                    ProduceItem();
                    break;

                case FormulaElement.ElementType.EQUIP:
                    ProduceEquipment();
                    break;
            }

            ConsumeIngredients();

            // The key is built while SelectedCard is still set, because the key contains its id.
            // SelectedCard is cleared only afterwards.
            updateRequestData();
            SelectedCard = null;
        }

        /// <summary>
        /// Appends one key for each production: the formula id alone, or the formula id, '_' and
        /// the card id, e.g. "f10" and card "u55" give "f10_u55". ItemKeys stores its keys in
        /// FormulaKeys.
        /// </summary>
        public void updateRequestData() {
            if(SelectedCard != null) {
                St.ItemKeys.Add(SelectedFormula.Id + '_' + SelectedCard.Id);
            } else {
                St.ItemKeys.Add(SelectedFormula.Id);
            }
        }

        /// <summary>
        /// These explicit interface members give IDeferredServerApi callers access to the protected
        /// base-class results.
        /// </summary>
        ErrorLogStructure IDeferredServerApi.GetServerError() {
            return GetServerError();
        }

        UserStructure IDeferredServerApi.GetUser() {
            return GetUser();
        }

        bool IDeferredServerApi.ShouldUpdateMelleTorata() {
            return ShouldUpdateMelleTorata();
        }
    }
}
