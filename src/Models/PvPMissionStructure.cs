/*
 * Looks up missions from the user's PvP data rather than from master data. All returns null when
 * that PvP data is absent, and Get then returns null too.
 */
using System.Collections.Generic;
using LitJson;

namespace Models
{
// MasterDataTable.PvPMissionStructure
public class PvPMissionStructure : MissionStructure
{
    #region Cache
	/// <summary>
	/// Linear scan with IsKey, returning the first match.
	/// </summary>
	public static MissionStructure Get(string key)
	{
        List<MissionStructure> list = All();
        if (list == null)
        {
            return null;
        }
        foreach (MissionStructure o in list)
        {
            if (o.IsKey(key))
              return o;
        }
        return null;
	}
	
	public static List<MissionStructure> All()
	{
		if (Utility.Singleton<Utility.G>.Instance.User.St.PvP == null)
		{
			return null;
		}
		return Utility.Singleton<Utility.G>.Instance.User.St.PvP.MissionList;
	}
	#endregion
}
}
