
/*
 * Holds world display names from the G singleton's DataThird. GetName returns just the name
 * string, with string.Empty as the fallback. Get returns the whole record through
 * BaseStructure.BinarySearchFromList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Models
{
/// <summary>マスターデータを取得 [TransmissionDataTable.WorldsNameStructure]</summary>
public class WorldsNameStructure : BaseStructure
{
    #region Variable
	/// <summary>名前</summary>
	public string Name { get; set; }

	public static bool SameValue(WorldsNameStructure x, WorldsNameStructure y)
	{
		if (x == null && y == null) return true;
		if (x == null || y == null) return false;
		if (x.Name != y.Name) return false;
		return true;
	}
	#endregion

	
	#region Cache
	/// <summary>
	/// Linear scan with an exact Id match, so it does not depend on list order.
	/// WorldStructure.GetWorldsName calls this.
	/// </summary>
	public static string GetName(string key)
	{
		List<WorldsNameStructure> sts=All();
		for(int i=0;i<sts.Count;i++) {
			if(sts[i].Id == key) {
				return sts[i].Name;
			}
		}
		return string.Empty;
	}

	public static List<WorldsNameStructure> All()
	{
		return Utility.Singleton<Utility.G>.Instance.DataThird.St.WorldsNames;
	}

	public static WorldsNameStructure Get(string key)
	{
		List<WorldsNameStructure> all=All();
		WorldsNameStructure st=BaseStructure.BinarySearchFromList<WorldsNameStructure>(all,key);
		return st;
	}
	#endregion
}
}
