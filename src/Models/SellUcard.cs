/*
 * Manages a fixed-size selection of user cards to sell and applies the sale locally before the
 * server answers. Init creates one null slot per MAX_SELL_CARD_SELECT_COUNT. AddSellUcard,
 * RemoveSellUcard and ClearSellUcards edit those slots, and GetSellUcards resolves them to cards
 * for the gold and cube totals. ProcessOnApp moves the chosen keys into St.UcardKeys, which
 * ShouldProcess checks. UpdateUser then takes gold and summon cubes from the server and drops the
 * cards the server reports as removed.
 */
using Utility;

namespace Models
{
    public class SellUcard : ApiBase<SellUcardLogStructure, ServerForSellUcard>, IDeferredServerApi
    {
        /// <summary>
        /// Holds card ids by slot, and a null entry is an empty slot. The list length stays equal
        /// to the slot count from Init because every removal appends a null.
        /// </summary>
        public System.Collections.Generic.List<string> UcardKeys { get; set; }

        public override void Init()
        {
            UcardKeys = new System.Collections.Generic.List<string>();
            for (int i = 0; i < ConstantsStructure.Get().MAX_SELL_CARD_SELECT_COUNT; i++)
            {
                UcardKeys.Add(null);
            }
        }

        /// <summary>
        /// Looks only at St.UcardKeys, which holds the keys already moved there by ProcessOnApp,
        /// not at the current selection slots.
        /// </summary>
        public override bool ShouldProcess()
        {
            if (this.St == null || null == this.St.UcardKeys)
            {
                return false;
            }

            if (this.St.UcardKeys.Count <= 0)
            {
                return false;
            }

            return true;
        }

        public void ClearSellUcards()
        {
            for (int i = 0; i < UcardKeys.Count; i++)
            {
                UcardKeys[i] = null;
            }
        }

        public int GetSellUcardIndex(UserCardStructure ucard)
        {
            if (ucard != null)
            {
                for (int i = 0; i < UcardKeys.Count; i++)
                {
                    if (UcardKeys[i] == ucard.Id)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public bool IsSellUcard(UserCardStructure ucard)
        {
            if (GetSellUcardIndex(ucard) == -1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Fills the first empty slot and returns false when every slot is taken. A card that is
        /// already selected is added again in another slot.
        /// </summary>
        public bool AddSellUcard(UserCardStructure ucard)
        {
            for (int i = 0; i < UcardKeys.Count; i++)
            {
                if (UcardKeys[i] == null)
                {
                    UcardKeys[i] = ucard.Id;
                    return true;
                }
            }
            return false;
        }

        public void RemoveSellUcard(UserCardStructure ucard)
        {
            for (int i = 0; i < UcardKeys.Count; i++)
            {
                // Removing the entry and appending a null shifts later selections down one slot,
                // which keeps filled slots together at the front. For example, [a, b, c, null]
                // minus a becomes [b, c, null, null].
                if (UcardKeys[i] == ucard.Id)
                {
                    UcardKeys[i] = null;
                    UcardKeys.RemoveAt(i);
                    UcardKeys.Add(null);
                    return;
                }
            }
        }

        /// <summary>
        /// With filterEmpty false, the result lines up slot for slot with UcardKeys, nulls
        /// included. With true, only the slots that hold a key are resolved and returned.
        /// </summary>
        public System.Collections.Generic.List<UserCardStructure> GetSellUcards(bool filterEmpty = false)
        {
            var user = User.GetInstance();
            var ret = new System.Collections.Generic.List<UserCardStructure>();
            foreach (string ucardKey in UcardKeys)
            {
                if (string.IsNullOrEmpty(ucardKey))
                {
                    if (!filterEmpty)
                    {
                        ret.Add(null);
                    }
                }
                else
                {
                    ret.Add(user.St.GetUcard(ucardKey));
                }
            }
            return ret;
        }

        public int GetTotalGold()
        {
            int ret = 0;
            // Sums SellGold over filled slots; for example, two selected cards worth 100 and 250
            // give 350.
            foreach (UserCardStructure ucard in GetSellUcards())
            {
                if (null == ucard) continue;
                
                ret += ucard.SellGold;
            }
            return ret;
        }

        public int GetTotalSellCube()
        {
            var ret = 0;
            // Adds a selected card's CubeRate only when its Card has a CubeSell value; cards
            // without one add nothing.
            foreach (UserCardStructure ucard in GetSellUcards())
            {
                if (null == ucard) continue;
                
                var card = ucard.Card;
                if (card.CubeSell != null)
                {
                    ret += card.CubeRate;
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the sale locally before the server reply. Gold is totalled first because
        /// removing the cards afterwards would leave GetSellUcards unable to find them. Each filled
        /// slot is then copied into the request list (empty slots are skipped) and every slot cleared.
        /// </summary>
        public void ProcessOnApp()
        {
            var user = Singleton<G>.Instance.User;

            var totalGold = GetTotalGold();
            user.St.AddGold(totalGold);

            // Passing true skips empty slots, so removeUcard receives only resolved cards.
            foreach (var ucard in GetSellUcards(true))
            {
                user.St.removeUcard(ucard);
            }

            for (int i = 0; i < UcardKeys.Count; i++)
            {
                if (!string.IsNullOrEmpty(UcardKeys[i]))
                {
                    St.UcardKeys.Add(UcardKeys[i]);
                }
                UcardKeys[i] = null;
            }
        }

        /// <summary>
        /// Replaces gold and summon cube counts with the server's values, overriding the gold added
        /// locally in ProcessOnApp. It then removes each card id listed in RemovedUcardKeys, and
        /// ids not found locally are ignored.
        /// </summary>
        protected override void UpdateUser()
        {
            Singleton<G>.Instance.User.St.Gold = St.User.Gold;
            Singleton<G>.Instance.User.St.SummonCube = St.User.SummonCube;
            foreach (var key in St.RemovedUcardKeys)
            {
                int index = Singleton<G>.Instance.User.St.Ucards.FindIndex(x => x.Id == key);
                if (index > -1)
                {
                    Singleton<G>.Instance.User.St.Ucards.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// These explicit IDeferredServerApi members forward to the inherited GetServerError,
        /// GetUser and ShouldUpdateMelleTorata.
        /// </summary>
        ErrorLogStructure IDeferredServerApi.GetServerError()
        {
            return GetServerError();
        }

        UserStructure IDeferredServerApi.GetUser()
        {
            return GetUser();
        }

        bool IDeferredServerApi.ShouldUpdateMelleTorata()
        {
            return ShouldUpdateMelleTorata();
        }
    }
}
