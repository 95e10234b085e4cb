/*
 * Holds spark text prefab records, each a file name tagged with a group key.
 * GetFileNamesByGroupKey filters the DataThird list by group.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	public class BattleSparkTextPrefabStructure : BaseStructure {
		public BattleSparkTextPrefabStructure() { }
		public string Filename { get; set; }
		public string GroupKey { get; set; }

		/// <summary>
		/// Compares only Filename and GroupKey, by string content.
		/// </summary>
		public static bool SameValue(BattleSparkTextPrefabStructure x, BattleSparkTextPrefabStructure y) {
			if (x == null && y == null) { return true; }
			if (x == null || y == null) { return false; }

			if (x.Filename != y.Filename) { return false; }
			if (x.GroupKey != y.GroupKey) { return false; }

			return true;
		}

		public static BattleSparkTextPrefabStructure Get(string key) {
			var structures = BattleSparkTextPrefabStructure.All();
			var structure = BinarySearchFromList<BattleSparkTextPrefabStructure>(structures, key);
			return structure;
		}

		//戦闘結果で端末にいるプレファブを使用するため、グループキーで分けておく
		public static List<BattleSparkTextPrefabStructure> GetFileNamesByGroupKey(string groupKey) {
			// Keeps the records whose GroupKey equals the requested key, in list order. A null
			// groupKey matches records whose GroupKey is null.
			var targetFiles = new List<BattleSparkTextPrefabStructure>();
			var structures = All();
			foreach(BattleSparkTextPrefabStructure model in structures) {
				if (model.GroupKey == groupKey) {
					targetFiles.Add(model);
				}
			}
			// When nothing matches, the full list is returned instead. With groups "a", "a", "b",
			// asking for "c" yields all three records, so the result is empty only when All() is
			// empty.
			if (targetFiles.Count <= 0) { return All(); }
			return (targetFiles);
		}

		public static List<BattleSparkTextPrefabStructure> All() {
			return (Singleton<G>.Instance.DataThird.St.BattleSparkTextPrefabs);
		}
	}
}
