/*
 * Holds one map area's master record and links it to the rest of the map data: its world, its base
 * entry, neighbor areas, the quests placed in it, an optional gacha and compound shop, and the
 * spots on the road between two areas. Areas come from All(), the list held by the Utility.G
 * singleton's DataThird, and Get resolves an id through BaseStructure.BinarySearchFromList.
 * Derived members are recomputed on each access, so they follow whatever All() returns at that
 * moment.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.AreaStructure]</summary>
public class AreaStructure : BaseStructure
{
    #region Variable
	/// <summary>ワールドマップ.ID</summary>
	public string WorldId { get; set; }
	/// <summary>デフォルトのワールド</summary>
	public bool IsDefault { get; set; }
	/// <summary>フィールド名</summary>
	public string Name { get; set; }
	/// <summary>エリア画像</summary>
	public string AreaImage { get; set; }
	/// <summary>隣接フィールドリスト</summary>
	public List<string> NeighborAreaIds { get; set; }
	/// <summary>ガチャの種類</summary>
	public string GachaTypeId { get; set; }
	/// <summary>合成店ショップ</summary>
	public string CompoundShopTypeId { get; set; }

	/// <summary>
	/// Field-by-field comparison where two nulls are equal and one null is not. NeighborAreaIds
	/// must match in the same order, so ["1","2"] differs from ["2","1"], and a null list never
	/// equals an empty one. Id is not among the compared values.
	/// </summary>
	public static bool SameValue(AreaStructure x, AreaStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.WorldId != y.WorldId) return false;
		if (x.Name != y.Name) return false;
		if (x.AreaImage != y.AreaImage) return false;
		if (x.GachaTypeId != y.GachaTypeId) return false;
		if (x.CompoundShopTypeId != y.CompoundShopTypeId) return false;
		if (x.IsDefault != y.IsDefault) return false;
		if(x.NeighborAreaIds != null && y.NeighborAreaIds != null)
		{
			if (x.NeighborAreaIds.Count != y.NeighborAreaIds.Count) return false;
			for (int i = 0; i < x.NeighborAreaIds.Count; i++) if (x.NeighborAreaIds[i] != y.NeighborAreaIds[i]) return false;
		}
		else if (x.NeighborAreaIds != null || y.NeighborAreaIds != null) return false;
		return true;
	}
	#endregion

	#region NotSerialized
	/// <summary>
	/// Parses Id as an integer, so a non-numeric Id throws FormatException; WorldStructure.Areas
	/// sorts by this value.
	/// </summary>
	[LitJson.NoExport]
	public int SortKey { get { return int.Parse(Id); } }
	/// <summary>
	/// Id of this area's entry in the world's Bases, e.g. area Id "7" gives "Base7".
	/// </summary>
	[LitJson.NoExport]
	public string MapBaseKey { get { return "Base" + Id; } }
	/// <summary>探索してID一致のもの</summary>
	[LitJson.NoExport]
	public MapBaseStructure MapBase
	{
		// Linear scan of World.Bases for MapBaseKey; returns null when no base has that id.
		get
		{
			foreach (MapBaseStructure mapBase in this.World.Bases)
				if (mapBase.Id == MapBaseKey) return mapBase;
			return null;
		}
	}

	[LitJson.NoExport]
	public WorldStructure World { get { return WorldStructure.Get(WorldId); } }
	
	/// <summary>
	/// True when GachaTypeId is neither null nor empty; GetAreaGacha uses it as its first check.
	/// </summary>
	[LitJson.NoExport]
	public bool IsGachaArea {
		get {
			if(string.IsNullOrEmpty(GachaTypeId)) {
				return false;
			}
			return true;
		}
	}
	
	/// <summary>
	/// Same rule as IsGachaArea, applied to CompoundShopTypeId.
	/// </summary>
	[LitJson.NoExport]
	public bool IsCompoundItemArea {
		get {
			if(string.IsNullOrEmpty(CompoundShopTypeId)) {
				return false;
			}
			return true;
		}
	}
	#endregion

	/// <summary>
	/// Resolves each neighbor id through Get in list order, adding one entry per id.
	/// </summary>
	public List<AreaStructure> GetNeighborAreas()
	{
		List<AreaStructure> result = new List<AreaStructure>();
		foreach(string id in NeighborAreaIds) {
			var area=Get(id);
			result.Add(area);
		}
		return result;
	}
	
	#region Relation
	/// <summary>
	/// Scans every quest and keeps those whose AreaId resolves to an area with this Id; quests with
	/// no resolvable area are skipped.
	/// </summary>
	public List<QuestStructure> GetQuests()
	{
		List<QuestStructure> result = new List<QuestStructure>();
		foreach(QuestStructure o in QuestStructure.All()) {
			AreaStructure area=o.Area;
			if(area!=null && area.Id == Id) {
				result.Add(o);
			}
		}
		return result;
	}

	/// <summary>エリアに設定されているガチャ.ガチャタイプマスタIDからガチャマスタの「ガチャ開放条件」がクリア状態かを確認</summary>
	public GachaStructure GetAreaGacha(UserStructure user)
	{
		// Returns null when no gacha type is set, when GachaStructure.Get finds nothing, or when
		// the user has not cleared all of that gacha's restrictions.
		if(!IsGachaArea) {
			return null;
		}
		GachaStructure gachaSt=GachaStructure.Get(GachaTypeId);
		//ガチャ開放条件の未解放判定
		if(gachaSt==null || !gachaSt.AllRestrictionIsCleared(user)) {
			return null;
		}
		return gachaSt;
	}
	#endregion
	
	#region Static
	/// <summary>２エリアに設定されているスポットを取得</summary>
	public static List<SpotStructure> GetBetweenAreaSpots(AreaStructure startArea, AreaStructure endArea)
	{
		List<SpotStructure> result=new List<SpotStructure>();
		foreach(SpotStructure o in SpotStructure.All()) {
			// Only spots in the start area's world count, and a spot matches in either direction,
			// so (A,B) and (B,A) give the same spots.
			if(o.WorldId!=startArea.WorldId) {
				continue;
			}
			if(o.StartAreaKey == startArea.Id && o.EndAreaKey == endArea.Id) {
				result.Add(o);
			}
			if(o.StartAreaKey == endArea.Id && o.EndAreaKey == startArea.Id) {
				result.Add(o);
			}
		}
		return result;
	}
	
	/// <summary>エリア１→エリア２とエリア２→エリア１が同じキーになるように調整</summary>
	public static string GetRoadKey(AreaStructure startArea, AreaStructure endArea)
	{
		// Sorting the ids as integers makes both directions give one key: "12" and "3" become
		// [3,12] and "Road3_12" either way, where a text sort would put "12" first. Non-numeric
		// ids make int.Parse throw.
		List<int> key = new List<int>();
		key.Add(int.Parse(startArea.Id));
		key.Add(int.Parse(endArea.Id));
		key.Sort();
		string ret = string.Format("Road{0}_{1}", key[0], key[1]);
		return ret;
	}
	#endregion
	#region Cache
	public static AreaStructure Get(string key)
	{
		// QuestStructure.Area, SpotStructure.StartArea/EndArea and GetNeighborAreas all resolve
		// areas through this lookup.
		List<AreaStructure> all = All();
		AreaStructure st=BaseStructure.BinarySearchFromList<AreaStructure>(all,key);
		return st;
	}

	public static List<AreaStructure> All()
	{
		return Utility.Singleton<Utility.G>.Instance.DataThird.St.Areas;
	}
	#endregion
}
}
