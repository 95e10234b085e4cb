/*
 * Describes one stage: experience values, story ids, enemy and item id lists, music and background
 * keys. SameValue compares two stages field by field. The NoExport-tagged properties resolve ids
 * through StoryStructure, AssetBundleInfoStructure, EnemyStructure and ItemStructure on each read,
 * and Get finds a stage with BinarySearchFromList over G.Instance.DataFirst.St.Stages.
 */
using System;
using System.Collections.Generic;
using Utility;

namespace Models
{
	// StageStructureの構造
	//     
	//     id:
	//         StartStoryId	
	//         EnemyId	
	//         EndStoryId	
	//         ItemId	
	//         UserKeiken	
	//         UcardKeiken	
	//         BgImageAbInfoKey	
	// 
	public class StageStructure : BaseStructure{
		public StageStructure()
		{
		}
		
		public List<string> ItemIds { get; set; }
		public List<string> EnemyIds { get; set; }
		
		public int UserKeiken { get; set; }
		public int UcardKeiken { get; set; }
		public string StartStoryId { get; set; }
		public string EndStoryId { get; set; }
		
		public string SpecialBGMName { get; set; }
		
		public string BackgroundEffectPrefabKey { get; set; }
		
		public string BgImageAbInfoKey { get; set; }
		
		/// <summary>
		/// Two nulls are equal and one null is not; then each scalar field, then ItemIds and
		/// EnemyIds element by element in order. Id is not compared, and a null list never equals
		/// an empty one.
		/// </summary>
		public static bool SameValue(StageStructure x, StageStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null || y == null) {
				return false;
			}
			if (x.UserKeiken != y.UserKeiken) {
				return false;
			}
			if (x.UcardKeiken != y.UcardKeiken) {
				return false;
			}
			if (x.StartStoryId != y.StartStoryId) {
				return false;
			}
			if (x.EndStoryId != y.EndStoryId) {
				return false;
			}
			if (x.SpecialBGMName != y.SpecialBGMName) {
				return false;
			}
			if (x.BackgroundEffectPrefabKey != y.BackgroundEffectPrefabKey) {
				return false;
			}
			if (x.BgImageAbInfoKey != y.BgImageAbInfoKey) {
				return false;
			}
			// Order matters: ["a","b"] against ["b","a"] is unequal.
			if ((x.ItemIds != null && y.ItemIds != null)) {
				if (x.ItemIds.Count != y.ItemIds.Count) {
					return false;
				}
				for (int i = 0; i < x.ItemIds.Count; i++) {
					if (x.ItemIds[i] != y.ItemIds[i]) {
						return false;
					}
				}
			} else if ((x.ItemIds != null || y.ItemIds != null)) {
				return false;
			}
			if ((x.EnemyIds != null && y.EnemyIds != null)) {
				if (x.EnemyIds.Count != y.EnemyIds.Count) {
					return false;
				}
				for (int i = 0; i < x.EnemyIds.Count; i++) {
					if (x.EnemyIds[i] != y.EnemyIds[i]) {
						return false;
					}
				}
			} else if ((x.EnemyIds != null || y.EnemyIds != null)) {
				return false;
			}
			return true;
		}
		
		
		[LitJson.NoExport]
		public StoryStructure StartStory
		{
			get { return StoryStructure.Get(StartStoryId); }
		}
		
		[LitJson.NoExport]
		public StoryStructure EndStory
		{
			get { return StoryStructure.Get(EndStoryId); }
		}
		
		[LitJson.NoExport]
		public AssetBundleInfoStructure BgImageAbInfo
		{
			get { return AssetBundleInfoStructure.Get(BgImageAbInfoKey); }
		}
		
		[LitJson.NoExport]
		public int EnemyCount
		{
			// Counts ids, not resolved enemies, so duplicate ids are counted too.
			get { return EnemyIds.Count; }
		}
		
		[LitJson.NoExport]
		public List<EnemyStructure> Enemies
		{
			get {
				List<EnemyStructure> ret = new List<EnemyStructure>();
				// One entry per id in list order, duplicates kept; whatever Get returns for an
				// unknown id is added as it is.
				foreach (string enemyId in EnemyIds) {
					ret.Add(EnemyStructure.Get(enemyId));
				}
				return ret;
			}
		}
		
		[LitJson.NoExport]
		public List<ItemStructure> Items
		{
			get {
				List<ItemStructure> ret = new List<ItemStructure>();
				foreach (string itemId in ItemIds) {
					ret.Add(ItemStructure.Get(itemId));
				}
				return ret;
			}
		}
		
		
		#region --- statics ---
		
		public static StageStructure Get(string key)
		{
			List<StageStructure> st_list = All();
			// Binary search over the stage list, unlike the linear Get of the raid structures.
			StageStructure ret = BinarySearchFromList(st_list, key);
			return ret;
		}
		
		public static List<StageStructure> All()
		{
			return G.Instance.DataFirst.St.Stages;
		}
		
		#endregion
	}
}
