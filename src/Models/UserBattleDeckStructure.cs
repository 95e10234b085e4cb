/*
 * Represents one of the user's battle decks. DeckData maps each position key to a user card Id, or
 * to null for an empty slot, and LeaderPosKey names the leader's slot. The set and order of
 * positions come from the deck type found by TypeKey, so index-based helpers first convert an
 * index through DeckPosKeys before touching DeckData. Card lookups, the current deck key and the
 * point limit come from the User instance. SetUcard checks the summed BattlePt against DeckPt
 * before writing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.Linq;
using Utility;

namespace Models {
	//プレイヤーが編成できる最大値を表す構造体
	public class UserBattleDeckStructure : BaseStructure {
		/// <summary>
		/// A static field, so every deck instance resolves its type through this one shared key.
		/// </summary>
		public static string TypeKey = "attack"; //ユーザーのデッキは現在attackのみです
		public UserBattleDeckStructure() { }

		public string LeaderPosKey { get; set; }
		/// <summary>
		/// Keys are slot position keys, and values are card Ids, with null or empty meaning an
		/// empty slot.
		/// </summary>
		public Dictionary<string, string> DeckData { get; set; }

		//ユーザーのデッキの種別を取得します
		public static DeckTypeStructure GetDeckType() {
			return DeckTypeStructure.Get(TypeKey);
		}

		/// <summary>
		/// Builds one null-valued entry per DeckKeys entry. Later indexer reads such as
		/// DeckData[posKey] need the key to exist, or they throw.
		/// </summary>
		public Dictionary<string, string> GetDefaultDeckData() {
			var deckData = new Dictionary<string, string>();
			var deckType = UserBattleDeckStructure.GetDeckType();
			foreach (string key in deckType.DeckKeys) {
				deckData.Add(key, null); //nullを入れることが大事！
			}
			return deckData;
		}

		//現在ユーザーが選択しているデッキか判定します
		public bool IsCurrent {
			get {
				string currentKey = User.GetInstance().St.GetCurrentDeckKey();
				// Matches this deck's Id against the user's current deck key.
				if (currentKey == this.Id) {
					return true;
				} else {
					return false;
				}
			}
		}

		/// <summary>
		/// Scales the user's deck points by the "deck_cost" bonus and truncates the result to an
		/// int before adding the raid bonus. For example, 100 × 1.5 = 150, and a raid deck with a
		/// bonus of 20 gets 170.
		/// </summary>
		public int DeckPt {
			get {
				int raidDeckSymbolCost = 0;
				if (IsRaidDeck()) {
					raidDeckSymbolCost = ConstantsStructure.Get().RAID_DECK_COST_BONUS;
				}
				return (int)(User.GetInstance().St.GetDeckPt() * Singleton<G>.Instance.User.St.GetEffectiveBonus("deck_cost")) + raidDeckSymbolCost;
			}
		}

        //この配列の順序も保証されるので、indexを扱う場合にやや使用が望ましいです
		public List<string> DeckPosKeys {
			get {
				// Looked up fresh on every access, so each call goes through
				// DeckTypeStructure.Get("attack").
				return (GetDeckType().DeckPosKeys);
			}
		}

		/// <summary>
		/// Returns null for an index at or past the end. The index must be non-negative, because
		/// list indexing throws on a negative value.
		/// </summary>
		public string IndexToPosKey(int index) {
			if (DeckPosKeys.Count <= index) {
				return null;
			} else {
				return DeckPosKeys[index];
			}
		}

		/// <summary>
		/// Returns -1 when the key is not among the positions.
		/// </summary>
		public int PosKeyToIndex(string posKey) {
			return DeckPosKeys.FindIndex((key) => key == posKey);
		}

		public string LeaderUcardKey {
			get {
				// LeaderPosKey must be a key present in DeckData, or the indexer throws.
				return DeckData[LeaderPosKey];
			}
		}

		public bool IsLeaderUcard(UserCardStructure ucard) {
			return LeaderUcardKey == ucard.Id;
		}

		/// <summary>
		/// An index out of range becomes a null key, which matches only when LeaderPosKey is also
		/// null.
		/// </summary>
		public bool IsLeaderPosKey(int posIndex) {
			return IsLeaderPosKey(IndexToPosKey(posIndex));
		}

		public bool IsLeaderPosKey(string posKey) {
			return LeaderPosKey == posKey;
		}

		public void SetLeaderPosKey(int posIndex) {
			SetLeaderPosKey(IndexToPosKey(posIndex));
		}

		public void SetLeaderPosKey(string posKey) {
			LeaderPosKey = posKey;
		}

		public UserCardStructure LeaderUcard {
			get {
				return User.GetInstance().St.GetUcard(LeaderUcardKey);
			}
		}

		/// <summary>
		/// Places the card like any other slot, so the point check in SetUcard applies. It does not
		/// change LeaderPosKey unless the caller passes a different posKey.
		/// </summary>
		public void SetLeaderUcard(UserCardStructure ucard, string posKey = null) {
			if (posKey == null) {
				posKey = LeaderPosKey;
			}
			SetUcard(posKey, ucard);
		}
		/// <summary>
		/// Joins the type name and the Id, so a type named "Deck" with Id "2" gives "Deck2".
		/// </summary>
		public string Name {
			get {
				return (GetDeckType().Name + this.Id);
			}
		}


		/// <summary>
		/// Null entries are skipped, so empty slots add nothing.
		/// </summary>
		public int TotalBattlePt(List<UserCardStructure> ucards) {
			var total = 0;
			foreach (var ucard in ucards) {
				if (ucard == null) { continue; }
				total += ucard.BattlePt;
			}
			return (total);
		}

		public int TotalBattlePt() {
			var total = 0;
			foreach (var ucard in Ucards()) {
				if (ucard == null) { continue; }
				total += ucard.BattlePt;
			}
			return (total);
		}

		/// <summary>
		/// Returns one entry per position in DeckPosKeys order, with null for empty slots. This
		/// keeps list indexes aligned with position indexes.
		/// </summary>
		public List<UserCardStructure> Ucards() {
			var results = new List<UserCardStructure>();
			foreach (var posKey in DeckPosKeys) {
				if (string.IsNullOrEmpty(DeckData[posKey])) {
					results.Add(null);
					continue;
				}
				results.Add(User.GetInstance().St.GetUcard(DeckData[posKey]));
			}
			return (results);
		}

		//デッキのindexで指定した値に対してカードを配置する。
		//成功時にtrue,失敗時にfalseを返却
		public bool SetUcard(int posIndex, UserCardStructure ucard) {
			return SetUcard(IndexToPosKey(posIndex), ucard);
		}

		//デッキのindexで指定した値に対してカードを配置する。
		//成功時にtrue,失敗時にfalseを返却
		public bool SetUcard(string posKey, UserCardStructure ucard) {
			var result = true;

			if (!DeckData.ContainsKey(posKey) || ucard == null) {
				return (false);
			}

			//編成可能ポイントに収まっていない場合は失敗
			var currentUcard = GetUcardByPosKey(posKey);
			// Starts from the current total minus the card now in the target slot. If the incoming
			// card sits in another slot, its points are also removed, since it is being moved. For
			// example, with 30 points at "1", 20 at "2" and DeckPt 100, moving the card from "1"
			// to "3" gives 50 − 0 − 30 = 20, then 20 + 30 = 50, which is within the limit.
			var currentPt = this.TotalBattlePt() - (currentUcard != null? currentUcard.BattlePt: 0);
			var placedPosKey = GetUcardPosKey(ucard);
			if (placedPosKey != null && placedPosKey != posKey) {
				currentPt -= ucard.BattlePt;
			}
			if (currentPt + ucard.BattlePt > this.DeckPt) {
				return (false);
			}

			// Clears the card's previous slot so the same Id never occupies two positions after
			// the move.
			foreach (var UCardPosKey in DeckPosKeys) {
				if (ucard.Id == DeckData[UCardPosKey]) {
					DeckData[UCardPosKey] = null;
					break;
				}
			}

			DeckData[posKey] = ucard.Id;
			return (result);
		}

		//指定のデータで一吐きに編成する
		//成功時にtrue,失敗時にfalseを返却
		public bool SetUcardAuto(List<UserCardStructure> ucards) {
			// Writes slot keys "1", "2" and so on straight from list order. It skips the point
			// check and the leader check, and an indexer write adds any key that DeckData did not
			// yet have.
			var result = true;
			for (var i = 0; i < ucards.Count; i++) {
				var ucard = ucards[i];
				var posKey = (i + 1).ToString();
				if (ucard != null) {
					DeckData[posKey] = ucard.Id;
				} else {
					DeckData[posKey] = null;
				}
			}
			return (result);
		}

		//デッキのindexで指定した値に対してカードを配置を解除する。
		//成功時にtrue,失敗時にfalseを返却
		public bool UnsetUcard(int posIndex) {
			return UnsetUcard(IndexToPosKey(posIndex));
		}

		public bool UnsetUcard(string posKey) {

			if (string.IsNullOrEmpty(posKey)) {
				return (false);
			}
			if (!DeckData.ContainsKey(posKey)) {
				return (false);
			}
			// The leader slot can never be emptied through this method.
			if (this.IsLeaderPosKey(posKey)) {
				return (false);
			}
			DeckData[posKey] = null;
			return (true);
		}

		/// <summary>
		/// Walks positions in order and returns the first slot holding the card's Id, logging the
		/// match. Returns null when the card is not placed.
		/// </summary>
		public string GetUcardPosKey(UserCardStructure ucard) {
			if (ucard == null || ucard.Id == null) {
				return (null);
			}

			foreach (var posKey in DeckPosKeys) {
				if (ucard.Id == DeckData[posKey]) {
					Logger.Log("ucard.Id: " + ucard.Id + " DeckData[posKey]:" + DeckData[posKey]);
					Logger.Log("posKey: " + posKey );
					return (posKey);
				}
			}
			return (null);
		}
		public string GetUcardPosKey(string id) {
			if (id == null) {
				return (null);
			}

			foreach (var posKey in DeckPosKeys) {
				if (id == DeckData[posKey]) {
					Logger.Log("ucard.Id: " + id + " DeckData[posKey]:" + DeckData[posKey]);
					Logger.Log("posKey: " + posKey );
					return (posKey);
				}
			}
			return (null);
		}

		public int GetUcardPosIndex(UserCardStructure ucard) {
			if (ucard == null) {
				return (999);
			}

			string posKey = GetUcardPosKey(ucard);

			// Maps keys "1" to "6" onto indexes 0 to 5. A null card, an unplaced card or any other
			// key gives 999.
			if (posKey == "1") {
				return 0;
			}
			if (posKey == "2") {
				return 1;
			}
			if (posKey == "3") {
				return 2;
			}
			if (posKey == "4") {
				return 3;
			}
			if (posKey == "5") {
				return 4;
			}
			if (posKey == "6") {
				return 5;
			}
				return 999;
		}

		public bool IsPositionedUcard(UserCardStructure ucard) {
			if (this.GetUcardPosKey(ucard) == null) {
				return (false);
			}
			return (true);
		}

		public bool IsPositionedUcard(string id) {
			if (this.GetUcardPosKey(id) == null) {
				return (false);
			}
			return (true);
		}

		public UserCardStructure GetUcardByPosKey(int posIndex) {
			return GetUcardByPosKey(IndexToPosKey(posIndex));
		}

		/// <summary>
		/// Returns null for an unknown key. For a known key, the stored Id, which may be null, is
		/// passed to GetUcard.
		/// </summary>
		public UserCardStructure GetUcardByPosKey(string posKey) {
			if (!DeckData.ContainsKey(posKey)) {
				return (null);
			}
			return (User.GetInstance().St.GetUcard(DeckData[posKey]));
		}

		public bool IsPositioned(int posIndex) {
			return IsPositioned(IndexToPosKey(posIndex));
		}

		public bool IsPositioned(string posKey) {
			if (this.GetUcardByPosKey(posKey) == null) {
				return (false);
			}
			return (true);
		}

		//この編成が所持しているユーカードの数を表示
		public int UcardCount {
			get {
				var count = 0;
				// Counts every DeckData value that GetUcard resolves to a card, including values
				// under keys absent from DeckPosKeys.
				foreach (var id in DeckData.Values) {
					if (User.GetInstance().St.GetUcard(id) != null) {
						count += 1;
					}
				}
				return (count);
			}
		}


		//この編成に持つことが出来る最大ユーカードの数を表示
		public int MaxUcardCount {
			get {
				// The same count as DeckPosKeys, taken from the deck type.
				return (GetDeckType().DeckPosKeys.Count);
			}
		}


		//全ての編成を解除する。リーダーを除く。
		public void ResetUcards() {
			// The keys are copied to an array first, because UnsetUcard writes into DeckData and
			// writing during enumeration of Keys would invalidate the enumerator. The leader check
			// here repeats the one inside UnsetUcard.
			var posKeys = DeckData.Keys.ToArray();
			for (int i = 0; i < posKeys.Count(); i +=1) {
				if( ! IsLeaderPosKey(posKeys[i]) ) {
					UnsetUcard(posKeys[i]);
				}
			}
		}

		/// <summary>
		/// Adds Power, Defence, Hp and half of Heal (integer division) for each card, then divides
		/// by 1000 and truncates. For example, 1200 + 800 + 3000 + 250 (from Heal 501) = 5250,
		/// which gives 5.
		/// </summary>
		public int CalcTotalBattleRank(List<UserCardStructure> ucards) {
			int totalRank = 0;
			foreach (var ucard in ucards) {
				if (ucard == null) { continue; }
				totalRank += ucard.Power;
				totalRank += ucard.Defence;
				totalRank += ucard.Hp;
				totalRank += ucard.Heal / 2;
			}
			return ((int)(totalRank / 1000f));
		}

		public int TotalBattleRank(List<UserCardStructure> ucards  = null) {
			if (ucards == null) {
				ucards = this.Ucards();
			}
			return (CalcTotalBattleRank(ucards));
		}

		/// <summary>
		/// Copies LeaderPosKey and builds a new DeckData dictionary with the same keys and Ids, so
		/// editing the copy's slots leaves this deck unchanged.
		/// </summary>
		public UserBattleDeckStructure DeepCopy() {
			var result = new UserBattleDeckStructure();
			result.LeaderPosKey = this.LeaderPosKey;
			result.DeckData = new Dictionary<string, string>();
			foreach (var key in DeckData.Keys) {
				if (DeckData[key] == null) {
					result.DeckData.Add(key, null);
				} else {
					result.DeckData.Add(key, DeckData[key]);
				}
			}
			return (result);
		}

		//編成がレイド編成かどうか取得する
		public bool IsRaidDeck() {
			// The deck is a raid deck when its Id appears in the type's RaidDeckKey list. This is
			// what adds the raid bonus in DeckPt.
			foreach (var raidDeckKey in GetDeckType().RaidDeckKey) {
				if (raidDeckKey == this.Id) {
					return true;
				}
			}
			return false;
		}
	}
}
