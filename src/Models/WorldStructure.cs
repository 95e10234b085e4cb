/*
 * Holds one world's master record and map data, and gathers the areas and spots that belong to it.
 * Areas and Spots scan the full area and spot lists and match each item's resolved world against
 * this Id, so each call does one WorldStructure.Get per item. Worlds come from the G singleton's
 * DataThird, and Get searches them by id.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.WorldStructure]</summary>
public class WorldStructure : BaseStructure
{
    #region Variable
	/// <summary>名称</summary>
	public string Name { get; set; }
	/// <summary>表示画像ID</summary>
	public string ImageId { get; set; }
	/// <summary>マップデータ</summary>
	public WorldMapStructure MapData { get; set; }
	/// <summary>ワールドマップUI・アイコン用スプライトアトラス名</summary>
	public string WorldMapIconSpriteName { get; set; }
	/// <summary>ワールドマップUI・アイコン用スプライトアトラス名 (グレー用)</summary>
	public string WorldMapIconGraySpriteName { get; set; }
	/// <summary>フィールドマップUI・背景用スプライトアトラス名</summary>
	public string WorldMapBgSpriteName { get; set; }
	/// <summary>フィールドマップUI・背景用スプライトアトラス名</summary>
	public string WorldMapBgAtlasName { get; set; }
	/// <summary>ワールド名ID</summary>
	public string WorldsNameId { get; set; }
	/// <summary>ワールド情報</summary>
	public string Info { get; set; }

	/// <summary>
	/// MapData is compared last through WorldMapStructure.SameValue, which walks all three map
	/// lists.
	/// </summary>
	public static bool SameValue(WorldStructure x, WorldStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.Name != y.Name) return false;
		if (x.ImageId != y.ImageId) return false;
		if (x.WorldMapIconSpriteName != y.WorldMapIconSpriteName) return false;
		if (x.WorldMapIconGraySpriteName != y.WorldMapIconGraySpriteName) return false;
		if (x.WorldMapBgSpriteName != y.WorldMapBgSpriteName) return false;
		if (x.WorldMapBgAtlasName != y.WorldMapBgAtlasName) return false;
		if (x.WorldsNameId != y.WorldsNameId) return false;
		if (x.Info != y.Info) return false;
		if(!Models.WorldMapStructure.SameValue(x.MapData, y.MapData)) return false;
		return true;
	}
	#endregion
	#region NotSerialized
	/// <summary>
	/// These three forward to MapData's lists, so MapData must be set before they are read.
	/// </summary>
	[LitJson.NoExport]
	public List<MapRoadStructure> Roads { get { return MapData.Roads; } }
	[LitJson.NoExport]
	public List<MapRoadIconStructure> RoadIcons { get { return MapData.RoadIcons; } }
	[LitJson.NoExport]
	public List<MapBaseStructure> Bases { get { return MapData.Bases; } }
	
	/// <summary>
	/// Parses Id as an integer; a non-numeric Id throws FormatException.
	/// </summary>
	[LitJson.NoExport]
	public int SortKey { get { return int.Parse(Id); } }
	#endregion

	#region Relation
	[LitJson.NoExport]
	public List<AreaStructure> Areas
	{
		get
		{
			List<AreaStructure> result = new List<AreaStructure>();
			// Sorted ascending by numeric area Id: areas "10" and "2" come back as 2 then 10.
			foreach(AreaStructure o in AreaStructure.All()) if (o.World.Id == Id) result.Add(o);
			result.Sort((x, y) => x.SortKey - y.SortKey);
			return result;
		}
	}
	
		[LitJson.NoExport]
	public List<SpotStructure> Spots
	{
		get
		{
			List<SpotStructure> result = new List<SpotStructure>();
			// Not sorted; keeps the order of SpotStructure.All().
			foreach(SpotStructure o in SpotStructure.All()) if (o.World.Id == Id) result.Add(o);
			return result;
		}
	}
	#endregion

	/// <summary>
	/// Returns string.Empty when WorldsNameId matches no name.
	/// </summary>
	public string GetWorldsName() {
		return WorldsNameStructure.GetName(WorldsNameId);
	}

	#region Cache
	public static WorldStructure Get(string key)
	{
		List<WorldStructure> all = All();
		WorldStructure st=BaseStructure.BinarySearchFromList<WorldStructure>(all,key);
		return st;
	}

	public static List<WorldStructure> All()
	{
		return Utility.Singleton<Utility.G>.Instance.DataThird.St.Worlds;
	}
	#endregion
}
}
