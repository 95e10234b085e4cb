/*
 * Describes battle effect prefab records, which are looked up by key from the list that All()
 * reads from the DataThird store on the shared G singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	public class BattleEffectPrefabStructure : BaseStructure {
		public BattleEffectPrefabStructure() { }

		/// <summary>
		/// Compares no fields, so any two non-null instances count as equal, and only a null paired
		/// with a non-null returns false.
		/// </summary>
		public static bool SameValue(BattleEffectPrefabStructure x, BattleEffectPrefabStructure y) {
			if (x == null && y == null) { return true; }
			if (x == null || y == null) { return false; }

			return true;
		}

		/// <summary>
		/// Passes the whole All() list and the key to the inherited BinarySearchFromList and
		/// returns whatever record it finds.
		/// </summary>
		public static BattleEffectPrefabStructure Get(string key) {
			var structures = BattleEffectPrefabStructure.All();
			var structure = BinarySearchFromList<BattleEffectPrefabStructure>(structures, key);
			return structure;
		}

		public static List<BattleEffectPrefabStructure> All() {
			return (Singleton<G>.Instance.DataThird.St.BattleEffectPrefabs);
		}
	}
}
