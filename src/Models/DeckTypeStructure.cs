/*
 * Describes a deck type: its default deck, display name, the key lists for decks and slot
 * positions, the default leader slot, and the deck Ids that count as raid decks.
 * UserBattleDeckStructure fetches the "attack" type to seed its slots, order its positions and
 * detect raid decks.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	public class DeckTypeStructure : BaseStructure {
		public DeckTypeStructure() { }
		public string DefaultDeckKey { get; set; }
		public string Name { get; set; }
		public List<string> DeckKeys { get; set; }
		public List<string> DeckPosKeys { get; set; }
		public string DefaultLeaderPosKey { get; set; }
		public List<string> RaidDeckKey { get; set; }

		/// <summary>
		/// Compares the three strings first, then RaidDeckKey, DeckKeys and DeckPosKeys. For each
		/// list, two nulls are equal and one null against a list is unequal. Otherwise the lengths
		/// must match and the lists are compared element by element in order, so ["1","2"] and
		/// ["2","1"] differ.
		/// </summary>
		public static bool SameValue(DeckTypeStructure x, DeckTypeStructure y) {
			if (x == null && y == null) { return true; }
			if (x == null || y == null) { return false; }

			if (x.DefaultDeckKey != y.DefaultDeckKey) { return false; }
			if (x.Name != y.Name) { return false; }
			if (x.DefaultLeaderPosKey != y.DefaultLeaderPosKey) { return false; }

			if (x.RaidDeckKey != null && y.RaidDeckKey != null) {
				if (x.RaidDeckKey.Count != y.RaidDeckKey.Count) { return false; }
				for (var i = 0; i < x.RaidDeckKey.Count; i++)
				{
					if(x.RaidDeckKey[i] != y.RaidDeckKey[i]) { return false; }
				}
			}
			else if (x.RaidDeckKey != null || y.RaidDeckKey != null) {
				return false;
			}

			if (x.DeckKeys != null && y.DeckKeys != null) {
				if (x.DeckKeys.Count != y.DeckKeys.Count) { return false; }
				for (var i = 0; i < x.DeckKeys.Count; i++)
				{
					if(x.DeckKeys[i] != y.DeckKeys[i]) { return false; }
				}
			}
			else if (x.DeckKeys != null || y.DeckKeys != null) {
				return false;
			}

			if (x.DeckPosKeys != null && y.DeckPosKeys != null) {
				if (x.DeckPosKeys.Count != y.DeckPosKeys.Count) { return false; }
				for (var i = 0; i < x.DeckPosKeys.Count; i++)
				{
					if(x.DeckPosKeys[i] != y.DeckPosKeys[i]) { return false; }
				}
			}
			else if (x.DeckPosKeys != null || y.DeckPosKeys != null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fetches the type by key from the DataThird list through the inherited search.
		/// </summary>
		public static DeckTypeStructure Get(string key) {
			var structures = DeckTypeStructure.All();
			var structure = BinarySearchFromList<DeckTypeStructure>(structures, key);
			return structure;
		}

		public static List<DeckTypeStructure> All() {
			return (Singleton<G>.Instance.DataThird.St.DeckTypes);
		}
	}
}
