/*
 * Describes one raid event mission; missions live in the raid boss status and are found by key
 * with a linear scan.
 */
using System.Collections.Generic;
using Utility;

namespace Models
{
	// MissionStructureの構造
	//     
	//     MissionId
	//             Title
	// 
	public class MissionStructure : BaseStructure
	{
		public MissionStructure()
		{
		}
		
		#region --- properties ---
		
		public string Title { get; set; }
		public RewardData Reward { get; set; }
		public int Order { get; set; }
		public int CheckEventPt { get; set; }
		
		
		public RewardObject RewardObject
		{
			// Builds a new conversion of Reward on each read rather than storing one.
			get { return Reward.ToRewardObject(); }
		}
		
		#endregion
		
		#region --- statics ---
		
		public static MissionStructure Get(string key)
		{
			foreach (MissionStructure s in All())
			{
				if (s.IsKey(key))
				{
					return s;
				}
			}
			
			return null;
		}
		
		public static List<MissionStructure> All()
		{
			// Null while there is no raid boss status, so callers of All must check for null.
			if (G.Instance.User.St.RaidBoss == null)
			{
				return null;
			}
			
			return G.Instance.User.St.RaidBoss.MissionList;
		}
		#endregion
	}
}
