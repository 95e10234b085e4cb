/*
 * Keeps one player's account state in memory and answers game-rule questions about it: decks and
 * the cards placed in them, owned cards and items, friends and helpers, quests and worlds, raid
 * battles, facility bonuses, level and experience, point regeneration and coin spending. The data
 * sits in list and dictionary properties that other code fills. Lookups scan those lists by Id and
 * return null or false on a miss, and Update methods replace an existing entry with the same Id.
 * Quest and arena points are a stored base value plus a timestamp in UpdateDatetime; the Current
 * getters add one point per elapsed interval, so writes must go through UpdateQuestPt or
 * UpdateArenaPt. Several getters return the live lists, and some sort or flag them in place, so
 * callers share those changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Models.Util;

namespace Models
{
	public class UserStructure : LogBase
	{
		private bool MiniBonusInitFlg = false;

		/// <summary>
		/// Facility bonus multipliers for cards of one attribute, keyed by effect type; the getters
		/// below unbox each value as double, so entries must hold boxed doubles or the cast throws
		/// InvalidCastException.
		/// </summary>
		public Dictionary<string, object> FacilityEffectiveFire;
		public Dictionary<string, object> FacilityEffectiveWater;
		public Dictionary<string, object> FacilityEffectiveEarth;
		public Dictionary<string, object> FacilityEffectiveThunder;
		public Dictionary<string, object> FacilityEffectiveHa;
		public Dictionary<string, object> FacilityEffectiveJa;
		/// <summary>
		/// Facility bonus multipliers that apply whatever the card attribute; GetEffectiveBonus
		/// reads it, and the point-regeneration timers scale their intervals by its "quest_pt"
		/// entry.
		/// </summary>
		public Dictionary<string, object> FacilityEffectiveIndependentOfAttribute;

		//素材一致判定
		public bool DoesHaveEnoughIngredient (FormulaElement ingredient)
		{
			// Checks one recipe ingredient against what the player holds, comparing the held count
			// with the element's required number; an unknown card or item, or an unhandled element
			// type, yields false.
			switch (ingredient.GetElementType ()) {
			case FormulaElement.ElementType.CARD:
				//所持カード枚数
				CardStructure card = CardStructure.Get (ingredient.GetElementId ());
				if (card == null) {
					return false;
				}
				// Counts every owned copy of the card, including copies that sit in decks, so a
				// card used in a deck still counts toward the requirement.
				return GetUcardsByCard (card).Count >= ingredient.GetElementNum ();

			case FormulaElement.ElementType.ITEM:
				//アイテム所持分数
				UserItemStructure uitem = GetUitem (ingredient.GetElementId ());
				if (uitem == null) {
					return false;
				}
				return uitem.Num >= ingredient.GetElementNum ();
			case FormulaElement.ElementType.EQUIP:
				// Equipment is looked up through the static UserEquipmentStructure.Get rather than
				// through this player's UserEquipments list.
				UserEquipmentStructure equip = UserEquipmentStructure.Get (ingredient.GetElementId ());
				if (equip == null) {
					return false;
				}
				return equip.Num >= ingredient.GetElementNum ();
			default:
				return false;
			}
		}

		//カードコンプリート(ZEROカード限定)
		public bool IsCompoleteCard (string Id)
		{
			CardStructure card = CardStructure.Get (Id);
			if (card == null) {
				return false;
			}
			// A card id unknown to master data gives false instead of reaching the overload, which
			// reads card.Id without a null check.
			return IsCompoleteCard (card);
		}

		//カードコンプリート(ZEROカード限定)
		public bool IsCompoleteCard (CardStructure card)
		{
			// Completion is membership of the card id in CompleteCardIds.
			return this.CompleteCardIds.Contains (card.Id);
		}

		//ユーザデッキ
		public UserBattleDeckStructure GetDeck (string key)
		{
			// A deck is returned only when the key is one of the deck type's allowed keys and a
			// deck with that Id also exists in Decks; a null or empty key, a key outside DeckKeys
			// or an absent deck all give null.
			var deckType = UserBattleDeckStructure.GetDeckType ();
			if (key == null || key == string.Empty) {
				return null;
			}
			if (!deckType.DeckKeys.Contains (key)) {
				return null;
			}
			int index = Decks.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return Decks [index];
		}

		public UserBattleDeckStructure GetDeckByIndex (int index)
		{
			var deckType = UserBattleDeckStructure.GetDeckType ();
			// Looks a deck up by list position rather than by Id; the index must fall below both
			// the deck type's key count and Decks.Count, so with 10 keys but 8 decks, index 8
			// gives null.
			if (index < 0 || index >= deckType.DeckKeys.Count || index >= Decks.Count) {
				return null;
			}
			return Decks [index];
		}

		public bool UpdateDeck (UserBattleDeckStructure st)
		{
			// Replaces the deck whose Id matches st.Id; it never appends, so an unknown Id returns
			// false and leaves Decks unchanged.
			int index = Decks.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			Decks [index] = st;
			return true;
		}

		//ユーザデッキ
		public List<UserBattleDeckStructure> GetAllDecks ()
		{
			// Returns the live Decks list, so adding or removing through the result changes this
			// player's decks.
			return Decks;
		}

		public List<UserBattleDeckStructure> GetAllDecksWithRaidFlg(bool isRaid)
		{
			// Splits decks by their own IsRaidDeck flag; passing false returns every non-raid
			// deck.
			return Decks.FindAll (x => x.IsRaidDeck() == isRaid);
		}

		public string GetCurrentDeckKey ()
		{
			// An unset CurrentDeckKey, null or empty, falls back to the deck type's
			// DefaultDeckKey, so callers always get a key to pass to GetDeck.
			DeckTypeStructure deckType = UserBattleDeckStructure.GetDeckType ();
			string k = this.CurrentDeckKey;
			if (k == null || k == string.Empty) {
				return deckType.DefaultDeckKey;	
			}
			return k;
		}

		public UserBattleDeckStructure GetCurrentDeck (bool isNotRaidDeck = false)
		{
			// When the caller must not receive a raid deck and the current key points at one, the
			// default deck is returned instead; with isNotRaidDeck false the current deck is
			// returned whatever its kind.
			if (isNotRaidDeck) {
				UserBattleDeckStructure st = GetDeck (GetCurrentDeckKey ());
				if (st.IsRaidDeck ()) {
					DeckTypeStructure deckType = UserBattleDeckStructure.GetDeckType ();
					return GetDeck (deckType.DefaultDeckKey);
				} else {
					return st;
				}
			}

			return GetDeck (GetCurrentDeckKey ());
		}

		public UserBattleDeckStructure GetCurrentRaidDeck ()
		{
			// The current raid deck key is read from local PlayerPrefs rather than from this
			// object, and falls back to the key "9" when nothing is stored; GetDeck still returns
			// null if that key is not a valid, existing deck.
			string strKey = PlayerPrefs.GetString ("UcardRaidDeckCurrentKey");
			if(string.IsNullOrEmpty(strKey))
			{
				strKey = "9";
			}
			var deck = this.GetDeck (strKey);
			return deck;
		}

		public List<UserBattleDeckStructure> GetDeckPtOverFromAllDecks()
		{
			List<UserBattleDeckStructure> decks=new List<UserBattleDeckStructure>();
			for(int i=0; i<this.Decks.Count; i++)
			{
				// Compares each deck's summed battle points with that deck's own DeckPt property,
				// not with the player's DeckPt; a deck totalling 120 against a limit of 100 is
				// included.
				if(this.Decks[i].TotalBattlePt()>this.Decks[i].DeckPt)
				{
					decks.Add(this.Decks[i]);
				}
			}
			return decks;
		}


		// 現在のデッキキーを設定する（成功時はtrueを返す）
		public bool UpdateCurrentDeckKey (string key)
		{
			// Validates the key against the Ids in Decks (not against the deck type's DeckKeys),
			// and on success only updates the in-memory CurrentDeckKey.
			List<string> keys = new List<string> ();
			foreach (UserBattleDeckStructure deck in GetAllDecks ()) {
				keys.Add (deck.Id);	
			}
			if (!keys.Contains (key)) {
				return false;
			}
			CurrentDeckKey = key;
			return true;	
		}

		public UserCardStructure GetMostPowerfulUcard ()
		{
			List<UserCardStructure> newUcards = new List<UserCardStructure> ();
			// Sorts all owned cards by BattleRank, highest first, and returns the first; Ucards
			// must hold at least one card because index 0 is read directly.
			newUcards.AddRange (from Us in this.Ucards orderby Us.BattleRank descending select Us);
			return newUcards [0];
		}

		public List<String> GetDeckUcardKeys (bool filterLeader = false)
		{
			List<string> ucardKeys = new List<string> ();	
			// Walks every position of every deck; empty positions (null keys) are skipped and a
			// card placed in several decks appears once per placement, so the result can contain
			// duplicates.
			foreach (UserBattleDeckStructure deck in this.Decks) {
				foreach (string posKey in deck.DeckData.Keys) {
					string ucardKey = deck.DeckData [posKey];
					if (ucardKey == null) {
						continue;
					}
					// With filterLeader set, only the card at each deck's LeaderPosKey is kept,
					// giving at most one key per deck.
					if (filterLeader) {
						if (deck.LeaderPosKey == posKey) {
							ucardKeys.Add (ucardKey);
						}
					} else {
						ucardKeys.Add (ucardKey);
					}
				}
			}
			return ucardKeys;
		}

		public List<String> GetDeckLeaderUcardKeys ()
		{
			return this.GetDeckUcardKeys (true);
		}

		public bool IsDeckUcard (string ucardKey)
		{
			// True when the card key appears in any deck position of any deck, not only in the
			// current deck.
			if (this.GetDeckUcardKeys (false).Contains (ucardKey)) {
				return true;
			}
			return false;
		}

		public bool IsDeckUcard (UserCardStructure ucard)
		{
			if (this.GetDeckUcardKeys (false).Contains (ucard.Id)) {
				return true;
			}
			return false;
		}

		public List<UserCardStructure> GetDeckLeaderUcards ()
		{
			List<UserCardStructure> ucards = new List<UserCardStructure> ();
			// GetUcard returns null for a key no longer in Ucards, and that null is added as is,
			// so the result can hold null entries.
			foreach (string key in GetDeckLeaderUcardKeys ()) {
				ucards.Add (GetUcard (key));
			}
			return ucards;
		}

		public bool IsDeckLeaderUcard (UserCardStructure ucard)
		{
			// Checks leadership across all decks, so a card leading a deck other than the current
			// one still counts.
			if (this.GetDeckLeaderUcardKeys ().Contains (ucard.Id)) {
				return true;
			}
			return false;	
		}

		public string LeaderUcardKey {
			get {
				// Reads the leader of the current deck, using GetCurrentDeck(false), which can
				// return a raid deck.
				return this.GetCurrentDeck (false).LeaderUcardKey;				
			}
		}
	
		public UserCardStructure LeaderUcard {
			get {
				// Resolves the current deck's leader key to the owned card, or null when that key
				// is not in Ucards.
				return GetUcard (this.LeaderUcardKey);
			}
		}

		public bool IsLeaderUcard (string ucardKey)
		{
			// Same check as IsDeckLeaderUcard: the key leads at least one deck.
			if (this.GetDeckLeaderUcardKeys ().Contains (ucardKey)) {
				return true;
			}
			return false;	
		}

		public bool IsLeaderUcard (UserCardStructure ucard)
		{
			if (this.GetDeckLeaderUcardKeys ().Contains (ucard.Id)) {
				return true;	
			}
			return false;
		}

		public int GetDeckPt ()
		{
			// Returns the level-table DeckPt for the player's level, through the DeckPt property
			// below.
			return this.DeckPt;
		}

		public bool IsMultipleParty (UserCardStructure ucard)
		{
			// 二重編成チェック
			int ucardCounter = 0;
			// Counts placements of the card across every position of every deck; two or more
			// placements, in one deck or in different decks, mean double assignment.
			foreach (UserBattleDeckStructure deck in this.Decks) {
				foreach (string ucardKey in deck.DeckData.Values) {
					if (ucard.Id == ucardKey) {
						ucardCounter++;
					}
				}
			}
			if (ucardCounter > 1) {
				return true;
			}
			return false;
		}

		private double MiniGardenBonusQuestPt { get; set; }
		private double MiniGardenBonusLeaderSkill { get; set; }
		private double MiniGardenBonusSkill { get; set; }
		private double MiniGardenBonusDeckCost { get; set; }
		private double MiniGardenBonusGold { get; set; }

		public List<string> GetFacilityOwnerCardIds()
		{
			// Collects the card key assigned to each facility in Expand.Ufacilities, skipping null
			// facilities and facilities without a card; a card on two facilities appears twice.
			List<string> facilityOwnderCardIds = new List<string>();
			foreach (UserFacilityStructure uFac in Expand.Ufacilities) {
				if (uFac == null) {
					continue;
				}
				string cardKey = uFac.UcardKey;
				if (string.IsNullOrEmpty (cardKey)) {
					continue;
				}
				facilityOwnderCardIds.Add (cardKey);
			}
			return facilityOwnderCardIds;
		}
		public double GetEffectiveBonus(string type)
		{
			// Attribute-independent multiplier for an effect type; 1.0 when the map is absent or
			// has no entry, so callers can always multiply by the result.
			if (FacilityEffectiveIndependentOfAttribute != null && FacilityEffectiveIndependentOfAttribute.ContainsKey (type)) {
				return (double)FacilityEffectiveIndependentOfAttribute [type];
			}
			return 1.0f;
		}
		public double GetEffectiveBonusFire(string type)
		{
			// Fire-attribute multiplier for an effect type, defaulting to 1.0 as the other
			// attribute getters do.
			if (FacilityEffectiveFire != null && FacilityEffectiveFire.ContainsKey (type)) {
				return (double)FacilityEffectiveFire [type];
			}
			return 1.0f;
		}

		public double GetEffectiveBonusWater(string type)
		{
			if (FacilityEffectiveWater != null && FacilityEffectiveWater.ContainsKey (type)) {
				return (double)FacilityEffectiveWater [type];
			}
			return 1.0f;
		}

		public double GetEffectiveBonusEarth(string type)
		{
			if (FacilityEffectiveEarth != null && FacilityEffectiveEarth.ContainsKey (type)) {
				return (double)FacilityEffectiveEarth [type];
			}
			return 1.0f;
		}

		public double GetEffectiveBonusThunder(string type)
		{
			if (FacilityEffectiveThunder != null && FacilityEffectiveThunder.ContainsKey (type)) {
				return (double)FacilityEffectiveThunder [type];
			}
			return 1.0f;
		}

		public double GetEffectiveBonusHa(string type)
		{
			if (FacilityEffectiveHa != null && FacilityEffectiveHa.ContainsKey (type)) {
				return (double)FacilityEffectiveHa [type];
			}
			return 1.0f;
		}

		public double GetEffectiveBonusJa(string type)
		{
			if (FacilityEffectiveJa != null && FacilityEffectiveJa.ContainsKey (type)) {
				return (double)FacilityEffectiveJa [type];
			}
			return 1.0f;
		}

		public double GetEffectiveAttrTypeBonus (string effectiveType, string cardAttrType)
		{
			// Dispatches on the exact lower-case attribute string; an attribute outside the six
			// handled ones, or one with different casing, gets the neutral multiplier 1.0.
			if(cardAttrType == "fire")
			{
				return this.GetEffectiveBonusFire(effectiveType);
			}
			else if(cardAttrType == "water")
			{
				return this.GetEffectiveBonusWater(effectiveType);
			}
			else if(cardAttrType == "earth")
			{
				return this.GetEffectiveBonusEarth(effectiveType);
			}
			else if(cardAttrType == "thunder")
			{
				return this.GetEffectiveBonusThunder(effectiveType);
			}
			else if(cardAttrType == "ha")
			{
				return this.GetEffectiveBonusHa(effectiveType);
			}
			else if(cardAttrType == "ja")
			{
				return this.GetEffectiveBonusJa(effectiveType);
			}
			return (double)1.0f;
		}

		public bool IsReceivedExpandMissionReward(ExpandMissionStructure mission)
		{
			// A mission counts as rewarded once its id is in Expand.RewardedMissionIds.
			return this.Expand.RewardedMissionIds.Contains (mission.Id);
		}

		public bool IsReceivedExpandMissionReward(string missionId)
		{
			return this.Expand.RewardedMissionIds.Contains (missionId);
		}

		public List<ExpandMissionStructure> GetAvailableMissionList()
		{
			List<ExpandMissionStructure> missionList = new List<ExpandMissionStructure> ();
			List<ExpandMissionStructure> missions = ExpandMissionStructure.All ();
			for(int i=0; i < missions.Count; i++){
				// A mission is listed only when its view restrictions and its clearing
				// restrictions are both met for this player and its reward has not been claimed
				// yet.
				if (missions [i].AllViewRestrictionIsCleared (this) && missions [i].AllRestrictionIsCleared (this) && !this.IsReceivedExpandMissionReward (missions [i].Id)) {
					missionList.Add (missions [i]);
				}
			}
			return missionList;
		}

		/// <summary>
		/// 指定したデッキ番号に、他のデッキにセットされていないカードが所属しているかどうかを返す
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool IsIndependentDeck(string key)
		{
			// Returns false as soon as any card of the given deck also sits in another deck; a
			// deck that shares no cards, or an empty or unknown deck, gives true.
			List<string> deckCardIds = this.GetCardIdsOf (key);
			List<string> notCardIds = this.GetCardIdsExcept (key);
			foreach (string cardId in deckCardIds) {
				if (notCardIds.Contains (cardId)) {
					return false;
				}
			}

			return true;
		}

		public List<string> GetCardIdsOf(string key)
		{
			List<string> cards = new List<string> ();
			// Returns an empty list for an unknown key or a deck whose Ucards() is null, and skips
			// null cards, so callers never see nulls.
			UserBattleDeckStructure deck = this.GetDeck (key);
			if (deck == null) {
				return cards;
			}
			List<UserCardStructure> ucards =  deck.Ucards ();
			if (ucards == null) {
				return cards;
			}
			foreach (UserCardStructure ucard in ucards) {
				if (ucard == null) {
					continue;
				}
				cards.Add (ucard.Id);
			}

			return cards;
		}

		public List<string> GetCardIdsExcept(string key)
		{
			List<string> cards = new List<string> ();
			List<UserBattleDeckStructure> decks = this.GetAllDecks ();
			if (decks == null) {
				return cards;
			}
			// Gathers card ids from every deck except the one with the given Id; a card placed in
			// two other decks appears twice.
			foreach (UserBattleDeckStructure deck in decks) {
				if (deck == null) {
					continue;
				}
				if (deck.Id == key) {
					continue;
				}

				List<UserCardStructure> ucards =  deck.Ucards ();
				foreach (UserCardStructure ucard in ucards) {
					if (ucard == null) {
						continue;
					}
					cards.Add (ucard.Id);
				}
			}

			return cards;
		}

		public bool HasDeckGoneToExpedition (string key)
		{
			// Matches any expedition record with this deck key, without checking IsRunning as the
			// card-level checks below do.
			return ExpeditionUQuests.Exists (quest => quest.SelectDeckKey == key);
		}

		public bool HasCardGoneToExpedition (string id)
		{
			// Only running expeditions count; each one's deck is resolved by key and asked whether
			// the card id occupies one of its positions.
			foreach (UserExpeditionQuestStructure quest in ExpeditionUQuests) {
				if (quest == null) {
					continue;
				}
				if (!quest.IsRunning ()) {
					continue;
				}

				string deckKey = quest.SelectDeckKey;
				UserBattleDeckStructure deck = this.GetDeck (deckKey);
				if (deck == null) {
					continue;
				}
				if (deck.IsPositionedUcard (id)) {
					return true;
				}
			}

			return false;
		}

		public List<string> GetCardIdsOnExpedition ()
		{
			List<string> ids = new List<string> ();

			// Lists card ids from the decks of running expeditions; a card in two running
			// expedition decks appears twice.
			foreach (UserExpeditionQuestStructure quest in ExpeditionUQuests) {
				if (quest == null) {
					continue;
				}
				if (!quest.IsRunning ()) {
					continue;
				}

				string deckKey = quest.SelectDeckKey;
				UserBattleDeckStructure deck = this.GetDeck (deckKey);
				if (deck == null) {
					continue;
				}

				List<UserCardStructure> ucards =  deck.Ucards ();
				foreach (UserCardStructure ucard in ucards) {
					if (ucard == null) {
						continue;
					}
					ids.Add (ucard.Id);
				}
			}

			return ids;
		}

		// ユーザフレンド系
		public bool IsFriend (CachedUserStructure friend)
		{
			// Friendship is decided solely by membership in the Friends list, matched by Id.
			return this.IsFriend (friend.Id);	
		}
		public bool IsFriend (string key)
		{
			if (this.GetFriend (key) == null) {
				return false;
			}
			return true;
		}
		public UserFriendStructure GetFriend (string key)
		{
			int index = Friends.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return Friends [index];
		}
		public bool UpdateFriend (UserFriendStructure st)
		{
			// Replaces a friend entry by Id; a friend not already in the list is not added and
			// false is returned.
			int index = Friends.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			Friends [index] = st;
			return true;
		}
		public UserHelperStructure GetHelper (string key)
		{
			int index = Helpers.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return Helpers [index];
		}

		public bool UpdateHelper (UserHelperStructure st)
		{
			// Replaces a helper entry by Id without adding new ones.
			int index = Helpers.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			Helpers [index] = st;
			return true;
		}

		public List<UserFriendStructure> GetAllFriends ()
		{
			// Returns the live Friends list; GetHelperCandidateList sorts and reverses this list
			// in place.
			return this.Friends;
		}

		public List<UserHelperStructure> GetAllHelpers ()
		{
			return this.Helpers;
		}

		// フレンド申請中
		public List<UserFriendStructure> GetAllFriendRequestsFromUser ()
		{
			// Marks every entry of the live outgoing-request list as sent by this player, so the
			// flags stay set on the shared objects after the call.
			List<UserFriendStructure> friends = this.FriendRequestsFromUser;
			foreach (UserFriendStructure friend in friends) {
				friend.IsFriendRequestFromUser = true;	
				friend.IsFriendRequestToUser = false;	
			}
			return friends;
		}

		// フレンド申請中取得
		public UserFriendStructure GetFriendRequestFromUser (string key)
		{
			// Finds an outgoing request by the other player's Id, or null.
			int index = this.FriendRequestsFromUser.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return this.FriendRequestsFromUser [index];
		}

		//フレンド申請中か確認
		public bool IsFriendRequestFromUser (CachedUserStructure friend)
		{
			return this.IsFriendRequestFromUser (friend.Id);
		}

		public bool IsFriendRequestFromUser (string key)
		{
			if (this.GetFriendRequestFromUser (key) == null) {
				return false;
			}
			return true;
		}

		public List<UserFriendStructure> GetAllFriendRequestsToUser ()
		{
			// Marks every entry of the live incoming-request list as received by this player, the
			// mirror of GetAllFriendRequestsFromUser.
			List<UserFriendStructure> friends = this.FriendRequestsToUser;
			foreach (UserFriendStructure friend in friends) {
				friend.IsFriendRequestFromUser = false;	
				friend.IsFriendRequestToUser = true;	
			}
			return friends;
		}

		public UserFriendStructure GetFriendRequestToUser (string key)
		{
			int index = this.FriendRequestsToUser.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return this.FriendRequestsToUser [index];
		}

		public bool IsFriendRequestToUser (CachedUserStructure friend)
		{
			return this.IsFriendRequestToUser (friend.Id);
		}

		public bool IsFriendRequestToUser (string key)
		{
			if (this.GetFriendRequestToUser (key) == null) {
				return false;
			}
			return true;
		}

		public List<UserFriendStructure> GetAllFriendRequests ()
		{
			List<UserFriendStructure> friends = new List<UserFriendStructure> ();	
			// The flag-setting getters run first so each merged entry knows its direction, then
			// both lists go into a new list and are sorted newest first by CreatedDt.
			List<UserFriendStructure> friendRequestsFromUser = this.GetAllFriendRequestsFromUser ();
			if (friendRequestsFromUser.Count > 0) {
				friends.AddRange (friendRequestsFromUser);
			}
			List<UserFriendStructure> friendRequestsToUser = this.GetAllFriendRequestsToUser ();
			if (friendRequestsToUser.Count > 0) {
				friends.AddRange (friendRequestsToUser);
			}
			friends.Sort ((x, y) => {
				return DateTime.Compare (y.CreatedDt.GetDateTime (), x.CreatedDt.GetDateTime ());
			}
			);
			return friends;
		}

		public List<UserFriendStructure> GetFriendRequests (int page, int count)
		{
			// Pages are 1-based and anything below 1 becomes page 1. With 25 requests and count
			// 10, page 3 gives offset 20 and count 25-20=5; page 4 gives offset 30, clamped to 25,
			// and count -5, clamped to 0, so GetRange returns an empty page instead of throwing.
			if (page < 1) {
				page = 1;
			}
			int offset = (page - 1) * count;
			List<UserFriendStructure> friendRequests = this.GetAllFriendRequests ();
			if (count * page > friendRequests.Count) {
				count = friendRequests.Count - offset;
			}
			if (offset > friendRequests.Count) {
				offset = friendRequests.Count;
			}
			if (count < 0) {
				count = 0;
			}
			List<UserFriendStructure> range = friendRequests.GetRange (offset, count);
			return range;
		}

		public List<CachedUserStructure> GetHelperCandidateList (int limit = 20)
		{
			List<CachedUserStructure> candidates = new List<CachedUserStructure> ();
			// Non-friend helpers that can help are collected up to the limit, checked before each
			// addition, so at most limit of them are kept.
			foreach (CachedUserStructure helper in this.GetAllHelpers ()) {
				if (candidates.Count >= limit) {
					break;
				}
				if (!helper.CanHelp) {
					continue;	
				}
				if (this.GetFriend (helper.Id) != null) {
					continue;
				}
				candidates.Add (helper);
			}
			// Helpers are ranked strongest first; then friends are sorted, reversed and each
			// inserted at the front, which leaves them ahead of all other helpers in the same
			// strongest-first order. Friends with F2 rank 5 and F1 rank 3 before helpers B and A
			// give F2, F1, B, A.
			candidates.Sort (CompareHelper);
			List<UserFriendStructure> friends = this.GetAllFriends();
			friends.Sort (CompareHelper);
			friends.Reverse ();
			// Friends are not counted against the limit, so the result can exceed it when friends
			// can help.
			foreach (CachedUserStructure helper in friends) {
				if (!helper.CanHelp) {
					continue;	
				}
				candidates.Insert (0, helper);
			}
			return candidates;
		}

		// 助っ人ソート
		private static int CompareHelper (CachedUserStructure x, CachedUserStructure y)
		{ 
			// Orders by leader card rank and then by leader level, both descending: returning 1
			// when y is higher places y first. Both players must have a leader card with a rank.
			CardStructure xCard = x.LeaderUcard.Card;
			CardStructure yCard = y.LeaderUcard.Card;
			CardRankStructure xRank = xCard.Rank;
			CardRankStructure yRank = yCard.Rank;

			if (yRank.IntVal > xRank.IntVal) {
				return 1;
			} else if (yRank.IntVal < xRank.IntVal) {
				return -1;
			}
			if (y.LeaderUcard.Level > x.LeaderUcard.Level) {
				return 1;
			} else if (y.LeaderUcard.Level < x.LeaderUcard.Level) {
				return -1;
			}
			return 0;
		}

		public CachedUserStructure ToCachedUserStructure ()
		{
			// Builds a snapshot for showing this player as another user would see them; CreatedDt
			// is set to the current time and no helper use is recorded. WantGiftKeys is assigned
			// by reference, so the snapshot shares that list with this object.
			return new CachedUserStructure {
				Id = this.Id,
				Nickname = this.Nickname,
				Level = this.Level,
				Comment = this.Comment,
				CreatedDt = UtilTime.CreateFromDt (DateTime.Now), 
				UseHelpDt = null,
				LastLoginDt = this.LastLoginDt,
				WantGiftKeys = this.WantGiftKeys,
				LeaderUcard = this.LeaderUcard,
				RankKey = RankKey,
			};
		}
		//ユーザガチャ
		public UserGachaStructure GetUgacha (string key)
		{
			// Finds the player's gacha record by Id, or null.
			int index = Ugachas.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return Ugachas [index];
		}
		public bool UpdateUgacha (UserGachaStructure st)
		{
			// Replaces a gacha record by Id without appending new ones.
			int index = Ugachas.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			Ugachas [index] = st;
			return true;
		}

		//ユーザーアイテム
		public UserItemStructure GetUitem (ItemStructure item)
		{
			return GetUitem (item.Id);
		}

		public UserItemStructure GetUitem (string key)
		{
			// On a miss, an item known to master data is added to Uitems with Num 0 and returned,
			// so callers get a record to update; only an id unknown to master data gives null.
			int index = Uitems.FindIndex (x => x.Id == key);
			if (index == -1) {
				ItemStructure item = ItemStructure.Get (key);
				if(item==null)
				{
					return null;
				}

				UserItemStructure newUitem = new UserItemStructure ();	
				newUitem.Item = item;
				newUitem.Num = 0;
				Uitems.Add (newUitem);
				return newUitem;
			}
			return Uitems [index];
		}

		public bool HasUitem (ItemStructure item)
		{
			// Looks only at Uitems and does not create entries; an entry with Num 0 left by
			// GetUitem still counts as held here.
			int index = Uitems.FindIndex (x => x.Id == item.Id);
			if (index == -1) {
				return false;
			}
			return true;
		}

		public bool UpdateUitem (UserItemStructure st)
		{
			int index = Uitems.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			Uitems [index] = st;
			return true;
		}
		
		//付与
		public bool AddUitem(ItemStructure item)
		{
			// Depends on GetUitem creating the entry on a miss, so UpdateUitem then finds it by Id
			// and the count goes from 0 to 1.
			UserItemStructure uitem = GetUitem(item.Id);
			uitem.Num += 1;
			return UpdateUitem (uitem);
		}

		public bool removeUitem (UserItemStructure st)
		{
			Uitems.Remove (st);
			return true;
		}

		public void DoSellUitem (UserItemStructure st, int sellnum)
		{
			// Subtracts the sold number from the record in place, with no lower bound, and does
			// not remove the record when it reaches zero.
			st.Num -= sellnum;
		}

		public List<UserItemStructure> GetAllUitems ()
		{
			// Every item with a positive count; GetEquipableUitems narrows this to deck items.
			return this.__GetAllUitems (false);
		}

		public List<UserItemStructure> GetEquipableUitems ()
		{
			return this.__GetAllUitems (true);
		}

		public List<UserItemStructure> GetMaterialUitems ()
		{
			List<UserItemStructure> ret = new List<UserItemStructure> ();

			foreach (UserItemStructure uitem in this.Uitems) {
				// Material items are held items that are not deck items; Item is read here without
				// a null check.
				if (uitem.Num > 0 && !uitem.Item.IsDeckItem) {
					ret.Add (uitem);
				}
			}

			return ret;
		}

		public List<UserItemStructure> __GetAllUitems (bool filterEquipable)
		{
			List<UserItemStructure> ret = new List<UserItemStructure> ();
			foreach (UserItemStructure uitem in this.Uitems) {
				// Zero-count entries, such as those created by GetUitem, are always left out.
				if (uitem.Num > 0) {
					if (filterEquipable) {
						ItemStructure item = uitem.Item;
						if (item != null && item.IsDeckItem) {
							ret.Add (uitem);
						}
					} else {
						ret.Add (uitem);
					}
				}
			}
			return ret;
		}

		//ユーザ
		public int CurrentUitemCount {
			// Counts item kinds with a positive count, not total quantity: three potions and one
			// key give 2.
			get {
				int num = 0;
				for (int i=0; i<this.Uitems.Count; i++) {
					if (this.Uitems [i].Num > 0) {
						num++;
					}
				}
				return num;
			}
		}
		//アイテムコンプリート
		public bool IsCompleteItemId (string itemId)
		{
			return this.CompleteItemIds.Contains (itemId);
		}
		//アイテムコンプリート
		public bool IsCompleteItem (ItemStructure item)
		{
			return this.IsCompleteItemId (item.Id);
		}
		public bool AddCompleteItemId (string itemId)
		{
			// Adds the id only once; true means it was newly added, false that it was already
			// complete.
			if (!CompleteItemIds.Contains (itemId)) {
				CompleteItemIds.Add (itemId);
				return true;
			}
			return false;
		}
		//以下チュートリアル用
		public List<ItemStructure> GetHaveItemList (ItemStructure item)
		{
			List<ItemStructure> ret = new List<ItemStructure> ();
			// Returns the master item once for each Uitems entry with the same id as the given
			// item.
			foreach (UserItemStructure uitem in Uitems) {
				ItemStructure iStr = uitem.Item;
				if (item.Id == iStr.Id) {
					ret.Add (iStr);
				}
			}
			return ret;
		}

		public UserItemDeckStructure GetItemDeck ()
		{
			// The player uses a single item deck stored at index 0, which must exist before these
			// calls.
			return this.ItemDecks [0];
		}
		public bool UpdateItemDeck (UserItemDeckStructure st)
		{
			this.ItemDecks [0] = st;
			return true;
		}


		//PvP
		public PvPStatusStructure PvP { get; set; }

		//クエスト
		public List<WorldStructure> GetAvailWorlds ()
		{
			// Worlds up to and including the current main quest's world, by SortKey, count as
			// available; the player must have at least one main quest because the result of
			// GetCurrentMainQuest is used without a null check.
			QuestStructure currentQuest = GetCurrentMainQuest ();
			WorldStructure currentWorld = currentQuest.Area.World;
			List<WorldStructure> ret = new List<WorldStructure> ();
			foreach (var world in WorldStructure.All()) {
				if (world.SortKey <= currentWorld.SortKey) {
					ret.Add (world);
				}
			}
			return ret;
		}

		public QuestStructure GetCurrentMainQuest ()
		{
			// 直近のメインクエストを取得
			QuestStructure latestQuest = null;
			// Keeps the main quest with the highest QuestSortType; on a tie the earlier entry
			// stays because the comparison is strict. Returns null when the player has no main
			// quests.
			foreach (UserQuestStructure uquest in this.UQuests) {
				QuestStructure quest = uquest.Quest;
				if (quest == null) {
					continue;
				}
				if (quest.QuestType == "main") {
					if (latestQuest == null) {
						latestQuest = quest; 
					} else if (latestQuest.QuestSortType < quest.QuestSortType) {
						latestQuest = quest; 
					}
				}
			}
			return latestQuest;
		}
          
		public QuestStructure GetCurrentCleardMainQuest ()
		{
			// 直近でクリアしたメインクエストを取得
			QuestStructure latestQuest = null;
			foreach (UserQuestStructure uquest in this.UQuests) {
				QuestStructure quest = uquest.Quest;
				if (quest == null) {
					continue;
				}
				AreaStructure area = quest.Area;
				if (quest.QuestType == "main") {
					// Same selection as GetCurrentMainQuest, limited to quests whose area is open
					// in that world's status; a world without a status record is skipped.
					WorldStatusStructure worldStatus = this.GetWorldStatus (area.WorldId);
					if (worldStatus != null && worldStatus.IsOpenedArea (area)) {
						if (latestQuest == null) {
							latestQuest = quest; 
						} else if (latestQuest.QuestSortType < quest.QuestSortType) {
							latestQuest = quest; 
						}
					}
				}
			}
			return latestQuest;
		}

		public UserQuestStructure GetUQuest (string key)
		{
			int index = this.UQuests.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return this.UQuests [index];
		}

		public bool IsCleardStage (string questId, int num)
		{
			if (this.GetUQuest (questId) == null) {
				return false;
			}
			// Looks the quest up twice; an unknown quest gives false, otherwise the stage number
			// must be in ClearedStageIndex.
			return this.GetUQuest (questId).ClearedStageIndex.Contains (num);
		}

		public WorldStatusStructure GetWorldStatus (string key)
		{
			int index = this.WorldStatuses.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return this.WorldStatuses [index];
		}

		public List<UserQuestStructure> GetUQuests (AreaStructure area)
		{
			List<UserQuestStructure> uquests = new List<UserQuestStructure> ();
			foreach (UserQuestStructure uquest in this.UQuests) {
				QuestStructure quest = uquest.Quest;
				if (quest == null) {
					continue;
				}
				AreaStructure queueArea = quest.Area;
				// Quests are filtered in order: restrictions cleared, debug quests only when debug
				// opening is enabled, then same area and CanGo.
				if (!quest.AllRestrictionIsCleared(this)) {
					continue;
				}

				if (!CanDebugQuestOpen (quest)) {
					continue;
				}
				if (queueArea != null && queueArea.Id == area.Id && uquest.CanGo) {
					uquests.Add (uquest);
				}
			}
			return uquests;
		}


		public bool CanDebugQuestOpen (QuestStructure quest)
		{
			// Debug quests follow the global IS_DEBUG_QUEST_OPEN constant; every other quest
			// passes.
			if (quest.IsDebug) {
				return ConstantsStructure.Get ().IS_DEBUG_QUEST_OPEN;
			}
			return true;
		}

		public Dictionary<string, List<UserQuestStructure>> GetUQuestsByWorld (string worldId, List<string> filterTypes)
		{
			Dictionary<string, List<UserQuestStructure>> questGroupByArea = new Dictionary<string, List<UserQuestStructure>> ();
			foreach (UserQuestStructure uquest in this.UQuests) {
				QuestStructure quest = uquest.Quest;
				if (quest == null) {
					continue;
				}
				AreaStructure queueArea = quest.Area;
				if (!quest.AllRestrictionIsCleared(this)) {
					continue;
				}
				if (queueArea != null && queueArea.WorldId == worldId && uquest.CanGo) {
					// A null or empty filterTypes means no type filter; otherwise the quest type
					// must be listed.
					if (filterTypes != null && filterTypes.Count > 0 && !filterTypes.Contains (quest.QuestType)) {
						continue;
					}
					if (!this.CanDebugQuestOpen (quest)) {
						continue;
					}
					// Groups the matching quests by area Id in the order met; areas with no
					// matching quest have no key.
					if (!questGroupByArea.ContainsKey (queueArea.Id)) {
						questGroupByArea.Add (queueArea.Id, new List<UserQuestStructure> ());
					}
					questGroupByArea [queueArea.Id].Add (uquest);
				}
			}
			return questGroupByArea;
		}

		//開放前のUserQuestStructureを作って返す
		public List<UserQuestStructure> GetClosedUQuests (AreaStructure area, string filterType = "")
		{
			// Builds a fresh user-quest record for each quest of the area that the player has no
			// record for yet, optionally limited to one quest type; an empty filterType keeps
			// every type.
			List<QuestStructure> queues = area.GetQuests ();
			List<UserQuestStructure> closedUQuests = new List<UserQuestStructure> ();
			for (int i=0; i<queues.Count; i++) {
				if (GetUQuest (queues [i].Id) != null) continue;
				if (!string.IsNullOrEmpty (filterType) && queues [i].QuestType != filterType) continue;
				UserQuestStructure uquest = UserQuestStructure.CreateFromQuest (queues [i]);
				closedUQuests.Add (uquest);
			}

			return closedUQuests;
		}

		public List<UserQuestStructure> ClearedUQuests ()
		{
			List<UserQuestStructure> ret = new List<UserQuestStructure> ();
			for (int i=0; i< this.UQuests.Count; i++) {
				// Every user quest flagged IsCleared, in list order.
				if (this.UQuests [i].IsCleared) {
					ret.Add (this.UQuests [i]);
				}
			}
			return ret;
		}

		public List<UserQuestStructure> ClearedCardQuests (CardStructure c)
		{
			List<UserQuestStructure> ret = new List<UserQuestStructure> ();
			for (int i=0; i< this.UQuests.Count; i++) {
				UserQuestStructure uQuest = this.UQuests [i];
				// Cleared quests whose target card is the given card; each user quest must have a
				// Quest, as it is read without a null check.
				if (uQuest.IsCleared && uQuest.Quest.TargetCardId == c.Id) {
					ret.Add (uQuest);
				}
			}
			return ret;
		}

		public int ClearedCardQuestsCount(CardStructure c)
		{
			return this.ClearedCardQuests (c).Count;
		}

		// レイドboss
		public RaidBossStatusStructure RaidBoss { get; set; }

		/// <summary>
		/// 参加リストとイベントの通知
		/// </summary>
		/// <value>The get active raid boss list.</value>
		public List<RaidBossBattleStructure> GetActiveRaidBossList {
			get {
				List<RaidBossBattleStructure> ret = new List<RaidBossBattleStructure>();

				// 自身の編成は常に0番目に定位置とする
				if (this.RaidBoss.FindBb != null) {
					ret.Add(this.RaidBoss.FindBb);
				}


				ret.AddRange(this.RaidBoss.RewardableBbList);

				ret.AddRange(this.RaidBoss.RescueRequestBbList);

				int listCnt = ret.Count;
				List<RaidBossBattleStructure> retNew = new List<RaidBossBattleStructure>();

				// 討伐済、終了は取り除く
				for (int i = 0; i < listCnt; i++) {
					RaidBossBattleStructure bb = ret[i];

					// Battles whose escape time has run out or whose boss toughness is at or below
					// zero are dropped; if the player's own battle is dropped, the next entry
					// takes index 0.
					if (bb.EscapeDelta <= TimeSpan.Zero) {
						continue;
					}

					if (bb.BossToughness <= 0) {
						continue;
					}

					retNew.Add(bb);
				}

				return retNew;
			}
		}

		// クエストpt回復
		public bool CanRecoverQuestPt ()
		{
			// Recovery is possible only while the regenerated current value is below the level
			// maximum.
			if (this.CurrentQuestPt < this.MaxQuestPt) {
				return true;
			}
			return false;
		}

		public bool RecoverQuestPt ()
		{
			// The && short-circuits, so a stone is only spent when points are below maximum;
			// UpdateQuestPt with MaxQuestPt as delta then clamps the sum to the maximum, refilling
			// completely.
			if (this.CanRecoverQuestPt () && this.ConsumeMagicStone (1)) {
				this.UpdateQuestPt (this.MaxQuestPt);
				return true;
			}
			return false;
		}

		// アリーナpt回復
		public bool CanRecoverArenaPt ()
		{
			if (this.CurrentArenaPt < this.MaxArenaPt) {
				return true;
			}
			return false;
		}

		public bool RecoverArenaPt ()
		{
			// Same pattern as RecoverQuestPt for arena points: check first, spend one stone, then
			// refill to MaxArenaPt.
			if (this.CanRecoverArenaPt () && this.ConsumeMagicStone (1)) {
				this.UpdateArenaPt (this.MaxArenaPt);
				return true;
			}
			return false;
		}

		// 所持枠拡張
		public bool ExtendMaxUitemCount ()
		{
			// Each successful call spends one stone and raises the item limit by 5.
			if (this.ConsumeMagicStone (1)) {
				this.MaxUitemCount += 5;
				return true;
			}
			return false;
		}

		public bool ExtendMaxUcardCount ()
		{
			// Each successful call spends one stone and raises the card limit by 5.
			if (this.ConsumeMagicStone (1)) {
				this.MaxUcardCount += 5;
				return true;
			}
			return false;
		}

		// 魔法石
		public bool IsConsumeMagicStone (int num = 1)
		{
			// Affordability checks only Coin; PaidCoin and FreeCoin are separate properties not
			// used here.
			return this.Coin >= num;
		}

		private bool ConsumeMagicStone (int num = 1)
		{
			// Deducts only when affordable, so Coin never goes below zero through this path.
			if (this.IsConsumeMagicStone (num)) {
				this.Coin -= num;
				return true;
			}
			return false;
		}

		public bool GachaDo (int num = 1)
		{
			// Spends num stones and reports whether the player could afford them; nothing is spent
			// when they cannot.
			return this.ConsumeMagicStone (num);
		}

		public void BuyMagicStone (int num = 1)
		{
			this.Coin += num;
		}

		// キューブ交換
		public int GetCubeTradeNum (string key)
		{
			// Trade counts are bucketed by a year-month key built from local time, so counts start
			// from zero again when a new month begins.
			DateTime now = DateTime.Now;
			string month = now.ToString ("yyyyMM");
			if (!this.CubeTradingList.ContainsKey (month)) {
				return 0;
			}
			Dictionary<string, int> trades = this.CubeTradingList [month];
			if (!trades.ContainsKey (key)) {
				return 0;
			}
			return trades [key];
		}

		public int GetCubeTradeNum (CubeTradeStructure cube)
		{
			return this.GetCubeTradeNum (cube.Id);
		}

		public bool IsAllowCubeTrade (CubeTradeStructure cube)
		{
			// A limit of -1 means unlimited; otherwise trading is allowed while this month's count
			// is below the limit.
			if (cube.TradeLimitCount == -1) {
				return true;
			}
			int tradeNum = this.GetCubeTradeNum (cube);
			if (tradeNum >= cube.TradeLimitCount) {
				return false;
			}
			return true;
		}

		//ユーザ
		public string Nickname { get; set; }

		public int Keiken { get; set; }

		public int Level { get; set; }

		public int Gold { get; set; }

		public int GachaPt { get; set; }

		public int MaxUcardCount { get; set; }

		public string MovePassword { get; set; }

		public string Comment { get; set; }

		public string InviteCode { get; set; }

		public string CurrentDeckKey { get; set; }

		public int MaxUitemCount { get; set; }

		public int MaxArenaPt { get; set; }

		public int QuestPt { get; set; }

		public int ArenaPt { get; set; }

		public UtilTime LastLoginDt { get; set; }

		public UtilTime BeforeLastLoginDt { get; set; }

		public UtilTime LastActionDt { get; set; }
		
		public int Coin { get; set; }

		public int Age { get; set; }

		public Dictionary<string, int> PurchasePricePerMonth { get; set; }

		public int SummonCube { get; set; }

		public Dictionary<string, Dictionary<string, int>> CubeTradingList { get; set; }

		public int Gem { get; set; }

		public List<UserGachaStructure> Ugachas { get; set; }

		public List<string> CompleteCardIds { get; set; }

		public Dictionary<string, int> CompleteCardIdLevel { get; set; }

		public List<UserCardStructure> Ucards { get; set; }

		public List<UserBattleDeckStructure> Decks { get; set; }

		public List<string> ClearedSpotIds { get; set; }

		public List<UserQuestStructure> UQuests { get; set; }

		public List<WorldStatusStructure> WorldStatuses { get; set; }

		public QuestStageLogStructure CurrentStageStatus { get; set; }

		public List<UserFriendStructure> Friends { get; set; }

		public List<UserHelperStructure> Helpers { get; set; }

		public List<UserFriendStructure> FriendRequestsFromUser { get; set; }

		public List<UserFriendStructure> FriendRequestsToUser { get; set; }

		public List<string> CompleteItemIds { get; set; }

		public List<UserItemStructure> Uitems { get; set; }

		public List<UserItemDeckStructure> ItemDecks { get; set; }

		public List<UserGiftStructure> Ugifts { get; set; }

		public List<string> WantGiftKeys { get; set; }

		public UserArenaStructure Uarena { get; set; }

		public string TutorialStep { get; set; }

		public List<string> CompletedSubtutorialKeys { get; set; }

		public Dictionary<string, UtilTime> UpdateDatetime { get; set; }

		public Dictionary<string, int> ShopBuyCount { get; set; }

		public List<UserStoneBonusStructure> UstoneBonus { get; set; }

		public int NewPresentCount { get; set; }

		public int ReceivedPresentCount { get; set; }

        public int CurrentContinuousLogin { get; set; }

		public bool CheckNotifyFlg { get; set; }

		public bool NewsIsUpdated { get; set; }

		public String LastLoginDateStr { get; set; }

		public List<RewardData> LastLoginRewardDataList { get; set; }

		public List<RewardData> NextLoginRewardDataList { get; set; }

		public List<string> NextLoginBonusMessages { get; set; }

		public int QuestHelpGachaPt { get; set; }

		public int QuestHelpCount { get; set; }

		public List<string> NewQuestKeys { get; set; }

		public List<string> CompletedRedirectPopupKeys { get; set; }

		public GreetingStructure GreetingData { get; set; }

		public List<UserExpeditionQuestStructure> ExpeditionUQuests { get; set; }

		// Log
		public double TimeFactorTypeStrong { get; set; }

		public double TimeFactorTypeWeak { get; set; }

		public double TimeFactorLevelOver { get; set; }

		public double TimeFactorLevelUnder { get; set; }

		public int RouletteRemainCount { get; set; }

		public UserExpandStructure Expand { get; set; }

		public List<NewsStructure> TopNewsList { get; set; }

		// ガチャ
		public List<GachaStructure> Gachas { get; set; }

		public List<TimerSettingStructure> TimerSettings { get; set; }

		public List<MypageBannerStructure> MypageBanners { get; set; }

		public List<BannerStructure> BannerList { get; set; }

		public List<RedirectPopupStructure> RedirectPopups { get; set; }



		public List<UserEquipmentStructure> UserEquipments { get; set; }

		//利用規約
		public bool AgreedToTermsOfUse { get; set; }

		public string TermsOfUse { get; set; }

		public int RetrievedCoinNumberFromLoginReward { get; set; }

		//プレイヤー称号
		public List<string> HoldingPlayerTitleIds { get; set; }

		public bool IsRestricted { get; set; }

		public List<int> PurchaseFinishDate { get; set; }

		public int CloseProgressState { get; set; }

		public int PaidCoin { get; set; }

		public int FreeCoin { get; set; }

		public enum CloseProgress
		{
			PlayablePeriod = 0,
			RefundPeriod = 1,
			Closed = 2,
		}

		public CloseProgress GetCloseProgressState ()
		{
			// Maps the stored integer onto the enum; any value outside the three defined ones is
			// treated as Closed.
			switch (CloseProgressState) {
				case (int)CloseProgress.PlayablePeriod:
					return CloseProgress.PlayablePeriod;
				case (int)CloseProgress.RefundPeriod:
					return CloseProgress.RefundPeriod;
				case (int)CloseProgress.Closed:
					return CloseProgress.Closed;
				default:
					return CloseProgress.Closed;
			}
		}

		public bool CanPurchaseCoin ()
		{
			// A restricted account can never buy. PurchaseFinishDate is read as year, month, day,
			// hour, minute and second; with fewer than six values there is no deadline, and the
			// values must form a valid date or the DateTime constructor throws.
			if (IsRestricted) {
				return false;
			}

			if (PurchaseFinishDate != null && PurchaseFinishDate.Count >= 6) {
				DateTime finishDate = new DateTime (
					PurchaseFinishDate [0],
					PurchaseFinishDate [1],
					PurchaseFinishDate [2],
					PurchaseFinishDate [3],
					PurchaseFinishDate [4],
					PurchaseFinishDate [5]
				);

				// Compared against local time; purchases stay allowed up to and including the
				// deadline itself.
				if (DateTime.Now > finishDate) {
					return false;
				}
			}

			return true;
		}

		public bool EndTutorial {
			get {
				// The tutorial counts as finished only when TutorialStep is exactly "end".
				if (TutorialStep == "end") {
					return true;
				}
				return false;
			}
		}

		//所持ゴールド
		public bool AddGold (int num = 1)
		{
			// Adds without any upper bound or negative check; a negative num subtracts.
			Gold += num;
			return true;
		}


		public int CurrentUcardCount {
			get {
				return this.Ucards.Count;
			}
		}

		public int DeckPt {
			get {
				// Deck point limit, quest point maximum and friend limit all come from the level
				// table row for the current Level.
				return UserLevelTableStructure.GetByLevel (Level).DeckPt;
			}
		}

		//クエストpt
		public int MaxQuestPt {
			get {
				return UserLevelTableStructure.GetByLevel (Level).MaxQuestPt;
			}
		}
		
		//フレンド数
		public int FriendCount {
			get {
				return this.Friends.Count;
			}
		}

		//フレンド数 上限
		public int MaxFriendCount {
			get {
				return UserLevelTableStructure.GetByLevel (Level).MaxFriendCount;
			}
		}

		/// <summary>
		/// レベルに必要な経験値を返す
		/// </summary>
		/// <returns>The level keiken.</returns>
		/// <param name="level">Level.</param>
		public int GetLevelKeiken (int level)
		{
			// Experience needed to go from the given level to the next one, taken from that
			// level's table row.
			return UserLevelTableStructure.GetByLevel (level).Keiken;
		}

		public int MaxLevel {
			get {
				return UserLevelTableStructure.MaxLevel;	
			}
		}

		//レベルアップ処理（何レベルupしたかを返す）
		public int UpdateKeiken (int keiken)
		{
			// A negative stored Keiken is reset to zero before the gain is added. Example: at
			// level 5 needing 100 with 30 stored, a gain of 250 gives 280; one level-up leaves 180
			// at level 6, and if level 6 needs 150, another leaves 30 at level 7, returning 2.
			if (this.Keiken < 0) {
				this.Keiken = 0;
			}
			this.Keiken += keiken;
			int num = 0;
			// Each pass through DoLevelup subtracts one level's requirement and refills quest and
			// arena points; the loop ends when the remainder is below the next requirement or
			// MaxLevel is reached.
			while (this.CanLevelup) {
				num++;
				this.DoLevelup ();
			}
			return num;
		}

		/// <summary>
		/// 与えられた経験値を加算した時の状態を取得する
		/// </summary>
		/// <returns>The update keiken levelup.</returns>
		/// <param name="update">Update.</param>
		/// <param name="levelup">Levelup.</param>
		/// <param name="currentKeiken">Current keiken.</param>
		/// <param name="nextKeiken">Next keiken.</param>
		public void GetUpdateKeikenLevelup (int update, ref int levelup
		                                    , ref int currentKeiken, ref int nextKeiken)
		{
			// This simulates a gain by applying it and then restoring Keiken, Level, quest pt,
			// arena pt and the update timestamps.
			int level = this.Level;
			int keiken = this.Keiken;
			int questPt = this.QuestPt;
			int arenaPt = this.ArenaPt;
			// UpdateDatetime is copied before the trial because the level-ups inside UpdateKeiken
			// write new regeneration timestamps; the copy is written back into the same dictionary
			// instance so other holders of the reference see the restored values.
			Dictionary<string, UtilTime> updateDatetime = new Dictionary<string, UtilTime> (this.UpdateDatetime);
			levelup = this.UpdateKeiken (update);
			currentKeiken = this.CurrentKeiken;
			nextKeiken = this.NextKeiken;
			this.Keiken = keiken;
			this.Level = level;
			this.QuestPt = questPt;
			this.ArenaPt = arenaPt;
			this.UpdateDatetime.Clear ();
			foreach (KeyValuePair<string, UtilTime> pair in updateDatetime) {
				this.UpdateDatetime [pair.Key] = pair.Value;
			}
		}

		/// <summary>
		/// 現在の経験値
		/// </summary>
		/// <value>The current keiken.</value>
		public int CurrentKeiken {
			get {
				// At MaxLevel, progress shows as zero because no further level exists.
				if (Level >= MaxLevel) {
					return 0;
				}
				if (this.Keiken < 0) {
					return 0;
				}
				return Keiken;	
			}
		}

		/// <summary>
		/// 次のレベルアップまでの必要経験値
		/// </summary>
		/// <value>The next keiken.</value>
		public int NextKeiken {
			get {
				if (Level >= MaxLevel) {
					return 0;
				}
				// Experience needed from the current level to the next, or zero at MaxLevel.
				return this.GetLevelKeiken (this.Level);
			}
		}

		/// <summary>
		/// レベルアップ可能
		/// </summary>
		/// <value><c>true</c> if this instance can levelup; otherwise, <c>false</c>.</value>
		public bool CanLevelup {
			get {
				if (Level >= MaxLevel) {
					return false;
				}
				// Keiken holds experience carried within the current level, so level-up is due
				// when it reaches that level's requirement.
				if (this.Keiken >= this.GetLevelKeiken (this.Level)) {
					return true;	
				}
				return false;
			}
		}

		/// <summary>
		/// レベルアップ
		/// </summary>
		public void DoLevelup ()
		{
			// Carries the surplus into the new level, with a floor of zero and Level capped at
			// MaxLevel.
			Keiken -= this.GetLevelKeiken (this.Level);
			if (Keiken < 0) {
				Keiken = 0;
			}
			this.Level += 1;
			if (this.Level > MaxLevel) {
				this.Level = MaxLevel;
			}
			// Passing the maximum as the delta makes UpdateQuestPt and UpdateArenaPt clamp to the
			// new level's maximum, a full refill that also resets both regeneration timestamps.
			UpdateQuestPt (MaxQuestPt);
			UpdateArenaPt (MaxArenaPt);
		}

		/// <summary>
		/// プレゼントを要求するセットする
		/// </summary>
		public bool SetWantGift (int position, GiftStructure gift)
		{
			// Slots are fixed by the length of WantGiftKeys; positions at or beyond it are
			// rejected rather than appended.
			if (position >= this.WantGiftKeys.Count) {
				return false;
			}

			this.WantGiftKeys [position] = gift.Id;
			return true;
		}

		/// <summary>
		/// プレゼントを要求するアンセットする
		/// </summary>
		public bool UnsetWantGift (int position)
		{
			if (position >= this.WantGiftKeys.Count) {
				return false;
			}
			// Clearing stores null, which GetWantGifts keeps as an empty slot.
			this.WantGiftKeys [position] = null;
			return true;
		}

		public GiftStructure GetWantGift (int position)
		{
			if (position >= this.WantGiftKeys.Count) {
				return null;
			}
			return GiftStructure.Get (this.WantGiftKeys [position]);
		}

		public List<GiftStructure> GetWantGifts ()
		{
			List<GiftStructure> gifts = new List<GiftStructure> ();
			// Keeps one entry per slot, with null for empty slots, so list index and slot position
			// match.
			foreach (string key in this.WantGiftKeys) {
				if (key == null) {
					gifts.Add (null);	
				} else {
					gifts.Add (GiftStructure.Get (key));	
				}
			}
			return gifts;
		}

		public List<UserGiftStructure> GetAllUgifts ()
		{
			// Sorts the live Ugifts list in place, newest CreatedDt first, and returns that same
			// list.
			List<UserGiftStructure> ret = this.Ugifts;
			// 取得した日付がより新しい順にソート
			ret.Sort ((x, y) => {
				return DateTime.Compare (y.CreatedDt.GetDateTime (), x.CreatedDt.GetDateTime ());
			}
			);
			return ret;
		}

		public List<UserCardStructure> GetUcardsByCard (CardStructure card)
		{
			List<UserCardStructure> ret = new List<UserCardStructure> ();
			for (int i=0; i<this.Ucards.Count; i++) {
				// Every owned copy of a card, matched by master CardId, in Ucards order.
				if (this.Ucards [i].CardId == card.Id) {
					ret.Add (this.Ucards [i]);
				}
			}
			return ret;
		}

		/// <summary>
		/// 更新時間を取得
		/// </summary>
		/// <param name="key">Key.</param>
		public DateTime GetUpdateDatetime (string key)
		{
			// A missing timestamp is treated as now, so no regeneration has elapsed for that key
			// yet.
			if (!this.UpdateDatetime.ContainsKey (key)) {
				return DateTime.Now;
			}
			return this.UpdateDatetime [key].GetDateTime ();
		}

		/// <summary>
		/// クエストpt
		/// </summary>
		public int CurrentQuestPt {
			get {
				// 前回読み込み時からのQuestPt計算
				int interval = ConstantsStructure.Get ().QUEST_PT_UPDATE_INTERVAL;
				DateTime baseDt = this.GetUpdateDatetime ("before_update_quest_pt");
				int curr = this.QuestPt;

				// ゲーム上の時間 減る時間がきたら減る
				DateTime now = DateTime.Now;
				TimeSpan nextDelta = new TimeSpan (0, 0, interval);
				// Nothing is added until strictly more than one interval has passed.
				if (baseDt + nextDelta < now) {
					TimeSpan delta = now - baseDt;
					int deltaTotalSeconds = (int)delta.TotalSeconds;
					int diffNum = deltaTotalSeconds / interval;
					curr += diffNum;
					if (curr > MaxQuestPt) {
						curr = MaxQuestPt; // 上限補正
					}
				}
				return curr;
			}
		}

		public void UpdateQuestPt (int delta)
		{
			// The delta is applied to the regenerated value, the result is clamped to
			// 0..MaxQuestPt, and the timestamp is reset to now; in the 1000-second example the 100
			// seconds beyond the third interval are not carried over.
			QuestPt = CurrentQuestPt + delta;
			if (QuestPt < 0) {
				QuestPt = 0; // 下限補正
			} else if (QuestPt > MaxQuestPt) {
				QuestPt = MaxQuestPt; // 上限補正
			}
			this.UpdateDatetime ["before_update_quest_pt"] = UtilTime.CreateFromDt (DateTime.Now);
		}

		/// <summary>
		/// Pvppt
		/// </summary>
		public int CurrentArenaPt {
			get {
				// 前回読み込み時からのArenaPt計算
				int interval = ConstantsStructure.Get ().ARENA_PT_UPDATE_INTERVAL;
				DateTime baseDt = this.GetUpdateDatetime ("before_update_arena_pt");
				int curr = this.ArenaPt;

				// ゲーム上の時間 減る時間がきたら減る
				DateTime now = DateTime.Now;
				TimeSpan nextDelta = new TimeSpan (0, 0, interval);
				if (baseDt + nextDelta < now) {
					TimeSpan delta = now - baseDt;
					int deltaTotalSeconds = (int)delta.TotalSeconds;
					int diffNum = deltaTotalSeconds / interval;
					curr += diffNum;
					if (curr > MaxArenaPt) {
						curr = MaxArenaPt; // 上限補正
					}
				}
				return curr;
			}
		}

		public void UpdateArenaPt (int delta)
		{
			// Mirrors UpdateQuestPt: apply the delta to the regenerated value, clamp to
			// 0..MaxArenaPt, then restamp with the current time.
			ArenaPt = CurrentArenaPt + delta;
			if (ArenaPt < 0) {
				ArenaPt = 0; // 下限補正
			} else if (ArenaPt > MaxArenaPt) {
				ArenaPt = MaxArenaPt; // 上限補正
			}
			this.UpdateDatetime ["before_update_arena_pt"] = UtilTime.CreateFromDt (DateTime.Now);
		}

		public TimeSpan QuestPtCureMaxDelta {
			get {
				// Seconds until quest points are full, based on the regenerated current value and
				// the same timestamp the regeneration uses.
				int max = MaxQuestPt;
				int cur = CurrentQuestPt;
				int interval = ConstantsStructure.Get ().QUEST_PT_UPDATE_INTERVAL;
				DateTime baseDt = this.GetUpdateDatetime ("before_update_quest_pt");
				return GetCureMaxDelta (max, cur, interval, baseDt);
			}
		}

		public TimeSpan ArenaPtCureMaxDelta {
			get {
				int max = MaxArenaPt;
				int cur = CurrentArenaPt;
				int interval = ConstantsStructure.Get ().ARENA_PT_UPDATE_INTERVAL;
				DateTime baseDt = this.GetUpdateDatetime ("before_update_arena_pt");
				return this.GetCureMaxDelta (max, cur, interval, baseDt);
			}
		}

		/// <summary>
		/// Returns zero when already full. Otherwise the interval is scaled by the "quest_pt"
		/// facility bonus, the missing points are multiplied by it, and the seconds already elapsed
		/// in the current interval are subtracted.
		/// </summary>
		public TimeSpan GetCureMaxDelta (int max, int cur, int interval, DateTime baseDt)
		{
			if (cur >= max) {
				return TimeSpan.FromSeconds (0); // 回復終了まで0秒
			}
			interval = (int)(interval * this.GetEffectiveBonus ("quest_pt"));

			// ゲーム上の時間 減る時間がきたら減る
			int seconds = (max - cur) * interval;

			DateTime now = DateTime.Now;
			TimeSpan delta = now - baseDt;
			int deltaTotalSeconds = (int)delta.TotalSeconds;
			// With max 20, current 17, interval 300 and bonus 1.0, 3 × 300 = 900 seconds are
			// needed; if 1000 seconds have elapsed, 1000 % 300 = 100 are already used, leaving
			// 800. A bonus of 0.5 halves the interval to 150.
			int remain = deltaTotalSeconds % interval;
			seconds -= remain;

			return TimeSpan.FromSeconds (seconds);
		}

		public TimeSpan QuestPtCureNextDelta {
			get {
				int interval = ConstantsStructure.Get ().QUEST_PT_UPDATE_INTERVAL;
				TimeSpan maxDelta = this.QuestPtCureMaxDelta;
				return GetCureNextDelta (interval, maxDelta);
			}
		}

		public TimeSpan ArenaPtCureNextDelta {
			get {
				int interval = ConstantsStructure.Get ().ARENA_PT_UPDATE_INTERVAL;
				TimeSpan maxDelta = this.ArenaPtCureMaxDelta;
				return GetCureNextDelta (interval, maxDelta);
			}
		}

		/// <summary>
		/// Time to the next single point, derived from the time to full: with 800 seconds to full
		/// and a 300-second interval, 800 % 300 = 200. When the interval is at least the remaining
		/// time, as with 250 left, the remaining time is returned as is.
		/// </summary>
		public TimeSpan GetCureNextDelta (int interval, TimeSpan maxDelta)
		{
			int deltaSeconds = (int)maxDelta.TotalSeconds;
			interval = (int)(interval * this.GetEffectiveBonus ("quest_pt"));
			if (interval >= deltaSeconds) {
				return maxDelta;
			}
			return TimeSpan.FromSeconds (deltaSeconds % interval);
		}

		// 交換所
		public int GetShopBuyCount (string shopKey)
		{
			// A shop never bought from has no entry and counts as zero purchases.
			if (!this.ShopBuyCount.ContainsKey (shopKey)) {
				return 0;
			}
			return this.ShopBuyCount [shopKey];
		}

		public List<QuestStructure> GetNewQuests ()
		{
			List<QuestStructure> ret = new List<QuestStructure> ();
			// Resolves the new-quest keys to master quests, skipping keys no longer known.
			for (int i=0; i<this.NewQuestKeys.Count; i++) {
				QuestStructure quest = QuestStructure.Get (this.NewQuestKeys [i]);
				if (quest == null) {
					continue;
				}
				ret.Add (quest);
			}
			return ret;
		}
			
		public QuestStructure GetNewCardQuest (CardStructure card)
		{
			for (int i=0; i<this.NewQuestKeys.Count; i++) {
				// Returns the first new quest that targets the card, or null when none does.
				QuestStructure quest = QuestStructure.Get (this.NewQuestKeys [i]);
				if (quest.TargetCardId == card.Id) {
					return quest;
				}
			}
			return null;
		}
		// カード一覧
		public List<UserCardStructure> GetSortedUcards (List<UserCardStructure> Ust, string SortType, bool isAsc = false)
		{
	
			List<UserCardStructure> newUcards = new List<UserCardStructure> ();
			IOrderedEnumerable<UserCardStructure> sortedUcards = null;
			// Sort type names are matched case-insensitively. In each chain of orderby clauses the
			// last clause is the main key and earlier ones only break ties, in reverse order,
			// because each later OrderBy re-sorts stably; for "hp" that means HP, then rank
			// descending, level descending, type, card id.
			switch (SortType.ToLower ()) {
			case "hp":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId 
					orderby Us.Card.TypeKey 
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Hp ascending
					select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId 
					orderby Us.Card.TypeKey 
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Hp descending
					select Us);
#pragma warning restore
				}
				break;
			// Main key is level; ties fall back to rank descending, then type, then card id.
			case "lv":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId 
					orderby Us.Card.TypeKey 
					orderby Us.Card.RankKey descending
					orderby Us.Level ascending
					select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId 
					orderby Us.Card.TypeKey 
					orderby Us.Card.RankKey descending
					orderby Us.Level descending
					select Us);
#pragma warning restore
				}
				break;
			case "power":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
				                orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.Power ascending
					            select Us);
				#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId
					orderby Us.Card.TypeKey
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Power descending
					select Us);
#pragma warning restore
				}
				break;
			case "defence":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
				                orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.Defence ascending
					            select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId
					orderby Us.Card.TypeKey
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Defence descending
					select Us);
#pragma warning restore
				}
				break;
			case "heal":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
					orderby Us.CardId
					orderby Us.Card.TypeKey
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Heal ascending
					select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					orderby Us.CardId
					orderby Us.Card.TypeKey
					orderby Us.Level descending
					orderby Us.Card.RankKey descending
					orderby Us.Heal descending
					select Us);
#pragma warning restore
				}
				break;
			// Main key is BattlePt; "cost" below uses the same key and tie-breakers.
			case "battle_pt":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
				                orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.BattlePt ascending
					            select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
						        orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.BattlePt descending
					            select Us);
#pragma warning restore
				}
				break;
			// Main key is the card type key; ties fall back to rank descending, level descending,
			// then card id.
			case "type":
				if (isAsc) {
#pragma warning disable  0168
					sortedUcards = (from Us in Ust
								orderby Us.CardId
							    orderby Us.Level descending
							    orderby Us.Card.RankKey descending
							    orderby Us.Card.TypeKey ascending
							    select Us);
#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
						        orderby Us.CardId
							    orderby Us.Level descending
							    orderby Us.Card.RankKey descending
							    orderby Us.Card.TypeKey descending
							    select Us);
#pragma warning restore
				}
				break;
			// Main key is rank in the chosen direction; ties fall back to level descending, type,
			// then card id.
			case "rank":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
					           orderby Us.CardId
							   orderby Us.Card.TypeKey
							   orderby Us.Level descending
							   orderby Us.Card.RankKey ascending
							   select Us);
					#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					        orderby Us.CardId
							orderby Us.Card.TypeKey
							orderby Us.Level descending
							orderby Us.Card.RankKey descending
							select Us);
#pragma warning restore
				}
				break;
			case "cost":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust
				                orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.BattlePt ascending
					            select Us);
				#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					        orderby Us.CardId
								orderby Us.Card.TypeKey
								orderby Us.Level descending
								orderby Us.Card.RankKey descending
					            orderby Us.BattlePt descending
					            select Us);
#pragma warning restore
				}
				break;
			// Main key is the card Id parsed as an integer, so every Id must be numeric or
			// int.Parse throws; rank, type and level only break ties among equal Ids.
			case "get":
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					            orderby Us.Card.RankKey descending    
					            orderby Us.Card.TypeKey
						        orderby Us.Level descending
					            orderby int.Parse(Us.Id) ascending
					            select Us);
				#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					            orderby Us.Card.RankKey descending    
					            orderby Us.Card.TypeKey
						        orderby Us.Level descending
					            orderby int.Parse(Us.Id) descending
					            select Us);
					#pragma warning restore
				}
				break;
			// Cards are ordered only by AutoOrganize, highest first, ignoring isAsc.
			case "autoorganize":
				sortedUcards = (from Us in Ust orderby Us.AutoOrganize descending select Us);
				break;
			// Any unrecognised sort type sorts the same way as "get".
			default:
				if (isAsc) {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					            orderby Us.Card.RankKey descending    
					            orderby Us.Card.TypeKey
				                orderby Us.Level descending
					            orderby int.Parse(Us.Id) ascending
				                select Us);
				#pragma warning restore
				} else {
#pragma warning disable
					sortedUcards = (from Us in Ust    
					            orderby Us.Card.RankKey descending    
					            orderby Us.Card.TypeKey
				                orderby Us.Level descending
					            orderby int.Parse(Us.Id) descending
				                select Us);
					#pragma warning restore
				}
				break;
			}
			newUcards.AddRange (sortedUcards);
				
			if (newUcards == null) {
				Logger.Log ("Models.UserCard.GetSortedUcards is Null");
				newUcards = Ust;
			}
			return newUcards;
		}

		public List<UserCardStructure> GetSortedUcards (string SortType, bool isAsc = false)
		{
			// Sorts a new list built from all owned cards; Ucards itself keeps its order.
			return GetSortedUcards (this.Ucards, SortType, isAsc);
		}

		public List<UserCardStructure> Sorted (string SortType, bool isAsc = false)
		{
			return this.GetSortedUcards (SortType, isAsc);
		}

		// ユーザカード系
		public bool UpdateUCard (UserCardStructure st)
		{
			// Replaces the owned card whose Id matches; a card not yet owned is not added and
			// false is returned.
			int index = this.Ucards.FindIndex (x => x.Id == st.Id);
			if (index == -1) {
				return false;
			}
			this.Ucards [index] = st;
			return true;
		}


		public bool AddUcard (CardStructure card)
		{
			// New cards start at level 1 of the given card.
			UserCardStructure newUcard = UserCardStructure.Create (card, 1);
			// The new Id is the highest numeric Id plus one. For example, with Ids 1, 2, 3 and 5
			// the new card gets "6". The "get" sort parses these Ids as integers.
			newUcard.Id = (this.Ucards.Select (x => {
				int n;
				// Ids that do not parse count as 0, and an empty card list gives the new card Id
				// "1".
				return int.TryParse (x.Id, out n) ? n : 0;
			}).DefaultIfEmpty (0).Max () + 1).ToString ();
			this.Ucards.Add (newUcard);
			return true;
		}
    
		public bool removeUcard (UserCardStructure st)
		{
			// Removes that exact instance from Ucards by reference equality unless the type
			// overrides Equals; the result is true even when nothing was removed.
			this.Ucards.Remove (st);
			return true;
		}

		public UserCardStructure GetUcard (string key)
		{
			int index = Ucards.FindIndex (x => x.Id == key);
			if (index == -1) {
				return null;
			}
			return this.Ucards [index];
		}

		public UserCardStructure GetUcardByCardId (string key)
		{
			// Passes an empty removeId to the two-argument overload.
			return this.GetUcardByCardId (key, string.Empty);
		}

		public UserCardStructure GetUcardByCardId (string key, string removeId)
		{
			// Finds the first owned copy of the card whose own Id differs from removeId, so one
			// specific copy can be excluded, for example to find another copy of the same card.
			int index = this.Ucards.FindIndex (x => {
				return (x.CardId == key) && (x.Id != removeId);
			});
			if (index == -1) {
				return null;
			}
			return this.Ucards [index];
		}

		public int GetUcardIndexByCardId (string key)
		{
			return this.GetUcardIndexByCardId (key, string.Empty);
		}

		public int GetUcardIndexByCardId (string key, string removeId)
		{
			// Same match as GetUcardByCardId, but returns the position in Ucards, or -1.
			return this.Ucards.FindIndex (x => {
				return (x.CardId == key) && (x.Id != removeId);
			});
		}

		public bool hasNoticeRankCard (List<UserCardStructure> ucards)
		{
			// True when any card in the list has a rank value of 3 or more.
			int index = ucards.FindIndex (x => x.Card.Rank.IntVal >= 3);
			if (index != -1) {
				return true;	
			}
			return false;
		}

		//直近取得
		public UserCardStructure GetLastUcard ()
		{
			// The "get" sort, descending by default, puts the highest numeric Id first, and
			// AddUcard gives each new card the highest Id so far; an empty card list gives null.
			List<UserCardStructure> bySortedUcards = this.GetSortedUcards ("get");
			if (bySortedUcards.Count == 0) {
				return null;
			}
			return bySortedUcards [0];
		}

		public List<UserCardStructure> GetHaveUcardList (UserCardStructure ucard)
		{
			List<UserCardStructure> ret = new List<UserCardStructure> ();
			foreach (UserCardStructure uCard in Ucards) {
				// Collects every owned copy sharing the given card's master card, including the
				// given card itself when it is owned.
				if (ucard.Card.Id == uCard.Card.Id) {
					ret.Add (uCard);
				}
			}
			return ret;
		}

		public String RankKey { get; set; }

		public String RankName ()
		{
			// The title name comes from the master title for RankKey; when there is none, a fixed
			// default title string is shown.
			if (this.PlayerTitle != null) {
				return this.PlayerTitle.Name;
			}
			return "辺境の魔王";
		}

		public PlayerTitleStructure PlayerTitle {
			get {
				// Looked up from master data on every read, keyed by RankKey.
				return PlayerTitleStructure.Get (this.RankKey);
			}
		}

	}

}
