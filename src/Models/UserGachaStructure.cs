/*
 * The user's progress on one gacha, keyed by the gacha Id: pull counts, rank state read by
 * GachaStructure's rank helpers, and a Gacha lookup back to the definition. IsFirstTimeToday
 * always returns false.
 */
using System;
using Models.Util;
using Utility;

namespace Models
{
	public class UserGachaStructure : BaseStructure
	{
		public UserGachaStructure() : base() {}

		public int TotalCount { get; set; }
		public int TodayCount { get; set; }
		public int Version { get; set; }
		public int Rank { get; set; }
		public int NextRankupCount { get; set; }
		public string VisualId { get; set; }
		public UtilTime LastGachaDt { get; set; }

		public GachaStructure Gacha { get { return GachaStructure.Get(this.Id); } }

		public bool IsFirstTimeToday { get {
				return false; } }
	}
}
