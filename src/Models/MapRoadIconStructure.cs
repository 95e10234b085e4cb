
/*
 * Holds the x,y map position of a road icon. SpotStructure.MapRoadIcon finds one in its world's
 * RoadIcons by id, and position and scale give Vector3 forms, with the scale always (1,1,1).
 */
using LitJson;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.MapRoadIconStructure]</summary>
public class MapRoadIconStructure : BaseStructure
{
    #region Variable
	/// <summary>X座標</summary>
	public double x { get; set; }
	/// <summary>Y座標</summary>
	public double y { get; set; }

	/// <summary>
	/// Exact comparison of x and y; two nulls are equal.
	/// </summary>
	public static bool SameValue(MapRoadIconStructure x, MapRoadIconStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.x != y.x) return false;
		if (x.y != y.y) return false;
		return true;
	}
	#endregion
	#region NotSerialized
	/// <summary>X座標、Y座標</summary>
	[LitJson.NoExport]
	public Vector3 position { get { return new Vector3((float)this.x, (float)this.y, 0); } }
	/// <summary>サイズ</summary>
	[LitJson.NoExport]
	public Vector3 scale { get { return new Vector3(1, 1, 1); } }
	#endregion
}
}
