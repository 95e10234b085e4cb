
/*
 * Holds one base's placement on a world map: position, size, an inner offset and an inner sprite
 * name, with Unity Vector3 views that cast the doubles to float. position sits at z -5 while
 * innerPosition uses z 0. WorldStructure.Bases lists these records and AreaStructure.MapBase picks
 * one by id.
 */
using LitJson;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.MapBaseStructure]</summary>
public class MapBaseStructure : BaseStructure
{
    #region Variable
	/// <summary>X座標</summary>
	public double x { get; set; }
	/// <summary>Y座標</summary>
	public double y { get; set; }
	/// <summary>横サイズ</summary>
	public double sx { get; set; }
	/// <summary>縦サイズ</summary>
	public double sy { get; set; }
	/// <summary>内部X座標</summary>
	public double px { get; set; }
	/// <summary>内部Y座標</summary>
	public double py { get; set; }
	/// <summary>内部スプライト名</summary>
	public string n { get; set; }

	/// <summary>
	/// Compares every stored value exactly, the doubles included, plus spriteName; two nulls are
	/// equal, one null is not.
	/// </summary>
	public static bool SameValue(MapBaseStructure x, MapBaseStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.x != y.x) return false;
		if (x.y != y.y) return false;
		if (x.sx != y.sx) return false;
		if (x.sy != y.sy) return false;
		if (x.px != y.px) return false;
		if (x.py != y.py) return false;
		if (x.n != y.n) return false;
		if (x.spriteName != y.spriteName) return false;
		return true;
	}
	#endregion
	#region NotSerialized
	/// <summary>X座標、Y座標</summary>
	[LitJson.NoExport]
	public Vector3 position { get { return new Vector3((float)this.x, (float)this.y, -5); } }
	/// <summary>内部X座標、内部Y座標</summary>
	[LitJson.NoExport]
	public Vector3 innerPosition { get { return new Vector3((float)this.px, (float)this.py, 0); } }
	/// <summary>サイズ</summary>
	[LitJson.NoExport]
	public Vector3 scale { get { return new Vector3((float)this.sx, (float)this.sy, 1); } }
	/// <summary>内部スプライト名</summary>
	public string spriteName { get { return this.n; } }
	#endregion
}
}
