/*
 * Holds a world's map layout as three lists: bases, road icons and roads. These are public fields,
 * not properties, and WorldStructure exposes them through its Bases, RoadIcons and Roads
 * properties.
 */
using System;

using System.Collections.Generic;

namespace Models
{
	
/// <summary>マスターデータを取得 [TransmissionDataTable.WorldMapStructure]</summary>
public class WorldMapStructure : BaseStructure
{
	/// <summary>基地</summary>
	public List<MapBaseStructure> Bases;
	/// <summary>ルート名</summary>
	public List<MapRoadIconStructure> RoadIcons;
	/// <summary>ルート</summary>
	public List<MapRoadStructure> Roads;

	/// <summary>
	/// Each list is compared in order, element by element, with its element type's SameValue. A
	/// null list equals only another null list, so null and empty differ. WorldStructure.SameValue
	/// calls this for MapData.
	/// </summary>
	public static bool SameValue(WorldMapStructure x, WorldMapStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if(x.Bases != null && y.Bases != null)
		{
			if (x.Bases.Count != y.Bases.Count) return false;
			for (int i = 0; i < x.Bases.Count; i++) if (!MapBaseStructure.SameValue(x.Bases[i], y.Bases[i])) return false;
		}
		else if (x.Bases != null || y.Bases != null) return false;
		if(x.RoadIcons != null && y.RoadIcons != null)
		{
			if (x.RoadIcons.Count != y.RoadIcons.Count) return false;
			for (int i = 0; i < x.RoadIcons.Count; i++) if (!MapRoadIconStructure.SameValue(x.RoadIcons[i], y.RoadIcons[i])) return false;
		}
		else if (x.RoadIcons != null || y.RoadIcons != null) return false;
		if(x.Roads != null && y.Roads != null)
		{
			if (x.Roads.Count != y.Roads.Count) return false;
			for (int i = 0; i < x.Roads.Count; i++) if (!MapRoadStructure.SameValue(x.Roads[i], y.Roads[i])) return false;
		}
		else if (x.Roads != null || y.Roads != null) return false;
		return true;
	}
}
}
