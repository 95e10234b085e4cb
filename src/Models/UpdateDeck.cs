/*
 * Edits battle decks and sends them to Urls.UPDATE_DECK only when something changed. Init, or
 * RaidInit for raid decks, deep-copies the user's decks, and Init also copies the current deck
 * key, as a baseline. updateRequestData builds St from the current user state, and ShouldProcess
 * compares the two. UpdateUser then replaces the local current deck key and decks with the
 * server's. SelectedDeckIndex and SelectedDeckUcardPosition pick a card through GetSelectedUcard
 * and GetSelectedRaidUcard.
 */
using System.Collections.Generic;
using Utility;
using Utility.Server;

namespace Models
{
    #region UserBattleDeckRequestStructure
    public class UserBattleDeckRequestStructure : BaseStructure
    {
        public string LeaderPosKey { get; set; }

        /// <summary>
        /// Maps position keys to string values. updateRequestData assigns the user deck's own
        /// dictionary here, not a copy.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> DeckData { get; set; }

    }
    #endregion

    #region UpdateDeckStructure
    public class UpdateDeckStructure : ApiLogBase
    {
        public string CurrentDeckKey { get; set; }

        public List<UserBattleDeckRequestStructure> Decks { get; set; }
    }
    #endregion

    #region UpdateDeckApi
    public class ServerForUpdateDeck : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.UPDATE_DECK;
        }
    }

    public class UpdateDeck : ApiBase<UpdateDeckStructure, ServerForUpdateDeck>, IDeferredServerApi
    {

        /**宣言*/

        public string RedirectScene { get; set; }

        // 選択デッキのIndex
        public int SelectedDeckIndex { get; set; }

        // 選択デッキ内のカード位置
        public int SelectedDeckUcardPosition { get; set; }

        /// <summary>
        /// Baseline current deck key captured in Init; RaidInit does not set it.
        /// </summary>
        public string CurrentDeckKey { get; set; }

        /// <summary>
        /// Deep copies taken in Init or RaidInit, so later edits to the user's decks leave this
        /// baseline unchanged.
        /// </summary>
        public List<UserBattleDeckStructure> Decks { get; set; }

        /*初期化*/

        public UpdateDeck()
        {
            noGiveup = true;
        }

        public UserCardStructure GetSelectedUcard()
        {
            // A negative position means nothing is selected, and null is returned.
            if (SelectedDeckUcardPosition < 0)
            {
                return null;
            }

            var user = User.GetInstance();
            var selectedDeck = user.St.GetAllDecks()[SelectedDeckIndex];
            return selectedDeck.GetUcardByPosKey(SelectedDeckUcardPosition);
        }

        public UserCardStructure GetSelectedRaidUcard()
        {
            if (SelectedDeckUcardPosition < 0)
            {
                return null;
            }

            var user = User.GetInstance();
            var selectedDeck = user.St.GetAllDecksWithRaidFlg(true)[SelectedDeckIndex];
            return selectedDeck.GetUcardByPosKey(SelectedDeckUcardPosition);
        }

        /// <summary>
        /// 処理がPOSTデータに適している場合はTrue
        /// </summary> 
        public override bool ShouldProcess()
        {
            // There is nothing to send when St is missing or holds neither decks nor a current
            // deck key.
            if (this.St == null || (this.St.Decks == null && string.IsNullOrEmpty(this.St.CurrentDeckKey)))
            {
                return false;
            }

            // A changed current deck is enough on its own. Otherwise each baseline deck is
            // compared with the request deck at the same index, first by leader position and then
            // over the baseline's position keys. For example, baseline slot "1" = "a" against
            // request slot "1" = "b" returns true.
            if (CurrentDeckKey != St.CurrentDeckKey)
            {
                return true;
            }

            for (int i = 0; i < Decks.Count; i++)
            {
                if (Decks[i].LeaderPosKey != St.Decks[i].LeaderPosKey)
                {
                    return true;
                }

                foreach (var positionValue in Decks[i].DeckData.Keys)
                {
                    if (Decks[i].DeckData[positionValue] != St.Decks[i].DeckData[positionValue])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Init()
        {
            var user = User.GetInstance();
            Decks = new System.Collections.Generic.List<UserBattleDeckStructure>();
            CurrentDeckKey = Utility.Singleton<G>.Instance.User.St.CurrentDeckKey;
            foreach (UserBattleDeckStructure deckData in user.St.GetAllDecks())
            {
                Decks.Add(deckData.DeepCopy());
            }
        }
        // 特殊ボス用の初期化
        public void RaidInit()
        {
            var user = User.GetInstance();
            Decks = new System.Collections.Generic.List<UserBattleDeckStructure>();
            foreach (UserBattleDeckStructure deckData in user.St.GetAllDecksWithRaidFlg(true))
            {
                Decks.Add(deckData.DeepCopy());
            }
        }

        /*処理*/

        /// <summary>
        /// POST用のデータを追加
        /// </summary>
        public void updateRequestData(UserStructure user = null)
        {
            if (user == null)
            {
                user = Utility.Singleton<G>.Instance.User.St;
            }

            St.CurrentDeckKey = user.CurrentDeckKey;
            St.Decks = new List<UserBattleDeckRequestStructure>();

            // Builds a fresh list on each call, so earlier request decks are discarded. Each entry
            // copies the deck id and leader position and shares the deck's DeckData dictionary.
            foreach (UserBattleDeckStructure deck in user.Decks)
            {
                UserBattleDeckRequestStructure requestData = new UserBattleDeckRequestStructure();
                requestData.Id = deck.Id;
                requestData.LeaderPosKey = deck.LeaderPosKey;
                requestData.DeckData = deck.DeckData;
                St.Decks.Add(requestData);
            }
        }

        /// <summary>
        /// Server values replace the whole local deck list rather than merging deck by deck.
        /// </summary>
        protected override void UpdateUser()
        {
            Singleton<G>.Instance.User.St.CurrentDeckKey = St.User.CurrentDeckKey;
            Singleton<G>.Instance.User.St.Decks = St.User.Decks;
        }

        // IDeferredServerApi Implementation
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
    #endregion
}
