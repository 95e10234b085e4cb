/*
 * Holds a named set of restriction entries for the raid event. It answers questions about a user
 * by wrapping Restrictions in a new RestrictionHandler on each call. Sets are found by a linear
 * IsKey scan of the RaidRestriction list in the raid boss status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Models.Util;
using Utility;

namespace Models
{
	// RaidRestrictionStructureの構造
	//     
	//     RaidRestrictionId : id
	//             Name : 探索制限の設置場所とする
	//             Restrictions : 制限の一覧
	//                 ResourceAbInfoId : 制限解除の見た目アセットバンドル
	//                 IsExpansion : (基本的にfalse)問題制限が解除できる数を問題制否数分解除できるかどうか（デフォではfalse）
	//                 RestrictionType : 制限条件の"枠"
	//                 RestrictionValue : 制限条件の"問題値"
	//                 RestrictionCount : 制限条件の"解除値"
	//                 VanishedCondition : 制限条件をクリアした瞬間から消える強制条件
	//                 
	// 
	public class RaidRestrictionStructure : BaseStructure
	{
		public RaidRestrictionStructure()
		{
		}
		
		public String Name { get; set; }
		
		public List<RestrictionData> Restrictions { get; set; }
		
		public static RaidRestrictionStructure Get(string key)
		{
			foreach (RaidRestrictionStructure s in All())
			{
				if (s.IsKey(key))
				{
					return s;
				}
			}
			return null;
		}
		
		public static List<RaidRestrictionStructure> All()
		{
			// Unlike MissionStructure.All and RaidBossStructure.All, this reads RaidBoss directly,
			// so the raid boss status must be loaded.
			return G.Instance.User.St.RaidBoss.RaidRestriction;
		}
		
		//----------------------- ロード後の付帯情報（利用時に使うもの） ---------------------------
		/**必ずnullチェックをしてください*/
		public List<RestrictionBase> GetAllRestrictions() {
			// A new handler per call means each query reads Restrictions afresh, so edits to the
			// list are seen at once.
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
	}
}
