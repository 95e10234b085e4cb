/*
 * Defines an enemy as an ordered list of enemy card Ids plus a sample level. EnemyCards resolves
 * those Ids into card records once and caches the result for later reads.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	public class EnemyStructure : BaseStructure {
		[NoExport]
		List<EnemyCardStructure> _enemyCards;

		public EnemyStructure() { }
		public List<string> EnemyCardIds { get; set; }
		public int SampleLevel { get; set; }

		/// <summary>
		/// Checks SampleLevel, then compares the Id lists in order. Two null lists are equal, and a
		/// null list against a non-null one is unequal.
		/// </summary>
		public static bool SameValue(EnemyStructure x, EnemyStructure y) {
			if (x == null && y == null) { return true; }
			if (x == null || y == null) { return false; }

			if (x.SampleLevel != y.SampleLevel) { return false; }

			if (x.EnemyCardIds != null && y.EnemyCardIds != null) {
				if (x.EnemyCardIds.Count != y.EnemyCardIds.Count) { return false; }
				for (var i = 0; i < x.EnemyCardIds.Count; i++)
				{
					if(x.EnemyCardIds[i] != y.EnemyCardIds[i]) { return false; }
				}
			}
			else if (x.EnemyCardIds != null || y.EnemyCardIds != null) {
				return false;
			}

			return true;
		}

		[NoExport]
		public List<EnemyCardStructure> EnemyCards {
			// On the first read, each Id is resolved with EnemyCardStructure.Get and the results
			// are kept in the same order. Later changes to EnemyCardIds are not reflected until
			// the setter resets the cache to null. EnemyCardIds must be non-null here, or the
			// foreach throws.
			get {
				if (_enemyCards == null) {
					_enemyCards = new List<EnemyCardStructure>();
					foreach (var id in EnemyCardIds) {
						_enemyCards.Add(EnemyCardStructure.Get(id));
					}
				}
				return _enemyCards;
			}
			// Assigning a list replaces the cache directly, and assigning null makes the next read
			// rebuild it.
			set { _enemyCards = value; }
		}

		public static EnemyStructure Get(string key) {
			var structures = EnemyStructure.All();
			var structure = BinarySearchFromList<EnemyStructure>(structures, key);
			return structure;
		}

		public static List<EnemyStructure> All() {
			return (Singleton<G>.Instance.DataFirst.St.Enemies);
		}
	}
}
