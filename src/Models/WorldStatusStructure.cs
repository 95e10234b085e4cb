/*
 * Records which areas, roads and spots of the world map the user has opened, is waiting on or has
 * closed, and answers two membership checks.
 */
using System;
using System.Collections.Generic;

namespace Models
{
	// WorldStatusStructureの構造
	//     
	//     id:
	//         OpenedAreaIds	
	//         OpenedRoadIds	
	//         OpenedSpotIds
	//         WaitedSpotIds
	//         
	// 
	public class WorldStatusStructure : BaseStructure
	{
		public WorldStatusStructure()
		{
		}
		
		public List<string> OpenedAreaIds { get; set; }
		
		public List<string> OpenedRoadIds { get; set; }
		
		public List<string> ClosedRoadIds { get; set; }
		
		public List<string> OpenedSpotIds { get; set; }
		
		public List<string> WaitedSpotIds { get; set; }
		
		public List<string> ClosedSpotIds { get; set; }
		
		public int OpendCardQuestCount { get; set; }
		
		public bool IsOpenedArea(AreaStructure area)
		{
			if (OpenedAreaIds.Contains(area.MapBaseKey)) {
				return true;
			}
			return false;
		}
		
		public bool IsLastRoadSpot(SpotStructure targetSpot)
		{
			// Spots are matched to the target by Id but looked up in the lists by MapObjectKey.
			// With no spots between the two areas the result is true, and a target missing from
			// the list is never checked itself.
			List<SpotStructure> spots = AreaStructure.GetBetweenAreaSpots(targetSpot.StartArea, targetSpot.EndArea);
			foreach (SpotStructure spot in spots) {
				if (spot.Id == targetSpot.Id) {
					// 自分自身は通過済みであること
					if (!OpenedSpotIds.Contains(spot.MapObjectKey)) {
						return false;
					}
					continue;
				}
				// 自分以外は閉じたスポットであること
				if (!ClosedSpotIds.Contains(spot.MapObjectKey)) {
					return false;
				}
			}
			return true;
		}
	}
}
