/*
 * Holds the settings for one battle effect: a prefab key, a position, a size factor, a sound
 * effect and a wait. Records are fetched by key from the DataThird battle effect list, and
 * SameValue compares two records field by field.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	//戦闘演出に使用するエフェクトの謎設定を記載します
	public class BattleEffectStructure : BaseStructure {
		public BattleEffectStructure() { }
		public string Memo { get; set; }
		public string EffectType { get; set; }
		public string PrefabKey { get; set; }
		public float PositionX { get; set; }
		public float PositionY { get; set; }
		public double PositionZ { get; set; }
		public float SizeFactor { get; set; }
		public string SoundEffect { get; set; }
		public double AfterWait { get; set; }

		/// <summary>
		/// Returns true for two nulls and false when only one side is null. Otherwise it compares
		/// each property in turn with != and stops at the first difference. Strings compare by
		/// content, while floats and doubles must match exactly, so 0.1f and 0.1000001f count as
		/// different. A NaN value never equals itself, so a record holding NaN is never the same as
		/// its own copy.
		/// </summary>
		public static bool SameValue(BattleEffectStructure x, BattleEffectStructure y) {
			if (x == null && y == null) { return true; }
			if (x == null || y == null) { return false; }

			if (x.Memo != y.Memo) { return false; }
			if (x.EffectType != y.EffectType) { return false; }
			if (x.PrefabKey != y.PrefabKey) { return false; }
			if (x.PositionX != y.PositionX) { return false; }
			if (x.PositionY != y.PositionY) { return false; }
			if (x.PositionZ != y.PositionZ) { return false; }
			if (x.SizeFactor != y.SizeFactor) { return false; }
			if (x.SoundEffect != y.SoundEffect) { return false; }
			if (x.AfterWait != y.AfterWait) { return false; }

			return true;
		}

		/// <summary>
		/// Uses the same key lookup over All() as the other model classes.
		/// </summary>
		public static BattleEffectStructure Get(string key) {
			var structures = BattleEffectStructure.All();
			var structure = BinarySearchFromList<BattleEffectStructure>(structures, key);
			return structure;
		}

		public static List<BattleEffectStructure> All() {
			return (Singleton<G>.Instance.DataThird.St.BattleEffects);
		}
	}
}
