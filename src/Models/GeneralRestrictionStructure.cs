/*
 * Holds one named set of restriction entries, compares two sets field by field, and answers
 * restriction questions about a user. Each query method wraps Restrictions in a new
 * RestrictionHandler on every call and forwards to it, so nothing is cached and edits to
 * Restrictions show on the next call. Lookups read the list at
 * G.Instance.DataThird.St.GeneralRestrictions and search it with BinarySearchFromList.
 */
using System;
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
	// GeneralRestrictionStructureの構造
	//     
	//     GeneralRestrictionId : id
	//             Name
	//             Restrictions : 制限の一覧
	//                 ResourceAbInfoId : 制限解除の見た目アセットバンドル
	//                 IsExpansion : (基本的にfalse)問題制限が解除できる数を問題制否数分解除できるかどうか（デフォではfalse）
	//                 RestrictionType : 制限条件の"枠"
	//                 RestrictionValue : 制限条件の"問題値"
	//                 RestrictionCount : 制限条件の"解除値"
	//                 VanishedCondition : 制限条件をクリアした瞬間から消える強制条件
	//                 
	// 
	public class GeneralRestrictionStructure : BaseStructure
	{
		public GeneralRestrictionStructure()
		{
		}
		
		public string Name { get; set; }
		
		public List<RestrictionData> Restrictions { get; set; }
		
		/// <summary>
		/// Deep equality: two nulls are equal and one null is not, then Name, then each
		/// Restrictions entry by position through RestrictionData.SameValue. Id is not compared,
		/// and a null list never equals an empty one, so null against [] gives false.
		/// </summary>
		public static bool SameValue(GeneralRestrictionStructure x, GeneralRestrictionStructure y)
		{
			if (x == null && y == null) {
				return true;
			}
			if (x == null || y == null) {
				return false;
			}
			if (x.Name != y.Name) {
				return false;
			}
			if ((x.Restrictions != null && y.Restrictions != null)) {
				if (x.Restrictions.Count != y.Restrictions.Count) {
					return false;
				}
				for (int i = 0; i < x.Restrictions.Count; i++) {
					if (!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i])) {
						return false;
					}
				}
			} else if ((x.Restrictions != null || y.Restrictions != null)) {
				return false;
			}
			return true;
		}
		//----------------------- ロード後の付帯情報（利用時に使うもの） ---------------------------
		/**必ずnullチェックをしてください*/
		public List<RestrictionBase> GetAllRestrictions() {
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}
		
		/**必ずnullチェックをしてください*/
		public Boolean AllRestrictionIsCleared(UserStructure user) {
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}
		
		/**必ずnullチェックをしてください*/
		public Boolean AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user,restrictionValue);
		}
		
		/**必ずnullチェックをしてください*/
		public T GetRestrictionOf<T>() where T : RestrictionBase {
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}
		
		/// <summary>
		/// Unlike the linear Get of the raid structures, this finds the key with the base class's
		/// BinarySearchFromList.
		/// </summary>
		public static GeneralRestrictionStructure Get(string key)
		{
			List<GeneralRestrictionStructure> generalRestrictionStructureList = All();
			return BinarySearchFromList(generalRestrictionStructureList, key);
		}
		
		public static List<GeneralRestrictionStructure> All()
		{
			return G.Instance.DataThird.St.GeneralRestrictions;
		}
	}
}
