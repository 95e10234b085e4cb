
/*
 * Holds one road segment of a world map: position, rotation, length and a sprite size string. The
 * NotSerialized properties turn these into Unity values. rotation turns only about z by r, and
 * scale stretches x by l while y and z stay 1.
 */
using LitJson;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.MapRoadStructure]</summary>
public class MapRoadStructure : BaseStructure
{
    #region Variable
	/// <summary>X座標</summary>
	public double x { get; set; }
	/// <summary>Y座標</summary>
	public double y { get; set; }
	/// <summary>回転</summary>
	public double r { get; set; }
	/// <summary>長さ</summary>
	public double l { get; set; }
	/// <summary>スプライトサイズ</summary>
	public string s { get; set; }

	/// <summary>
	/// Exact comparison of all five stored values, the sprite size string included; two nulls are
	/// equal, one null is not.
	/// </summary>
	public static bool SameValue(MapRoadStructure x, MapRoadStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.x != y.x) return false;
		if (x.y != y.y) return false;
		if (x.r != y.r) return false;
		if (x.l != y.l) return false;
		if (x.s != y.s) return false;
		return true;
	}
	#endregion
	#region NotSerialized
	/// <summary>X座標、Y座標</summary>
	[LitJson.NoExport]
	public Vector3 position { get { return new Vector3((float)this.x, (float)this.y, 0); } }
	/// <summary>回転</summary>
	[LitJson.NoExport]
	public Vector3 rotation { get { return new Vector3(0, 0, (float)this.r); } }
	/// <summary>サイズ</summary>
	[LitJson.NoExport]
	public Vector3 scale { get { return new Vector3((float)this.l, 1, 1); } }
	/// <summary>スプライトサイズ</summary>
	[LitJson.NoExport]
	public string spriteSize { get { return this.s; } }
	#endregion
}
}
