/*
 * Holds a named set of PvP restrictions and evaluates them for a user. Records come from the
 * user's PvP data, and Get finds one by a linear IsKey scan. Each restriction method wraps
 * Restrictions in a new RestrictionHandler for the call and returns its answer.
 */
using System.Collections.Generic;

namespace Models
{
// MasterDataTable.PvPRestrictionStructure
public class PvPRestrictionStructure : BaseStructure
{
    // Name
	public string Name { get; set; }
	// Restrictions
	public List<RestrictionData> Restrictions { get; set; }
	
	#region Cache
	public static PvPRestrictionStructure Get(string key)
	{
		foreach (PvPRestrictionStructure o in All()) {
			if (o.IsKey(key)) {
				return o;
			}	
		}
		return null;
	}
	
	public static List<PvPRestrictionStructure> All()
	{
		// Like PvPMissionStructure.All, this checks PvP for null, so Get returns null when PvP
		// data is absent.
		var pvp = Utility.Singleton<Utility.G>.Instance.User.St.PvP;
		// Returning an empty list instead of null lets Get's foreach run with no items rather than
		// over a null list.
		if (pvp == null) {
			return new List<PvPRestrictionStructure>();
		}
		return pvp.PvPRestriction;
    }
	#endregion
	
	#region 条件
	/// <summary>全ての区間開放条件を取得</summary>
	public List<RestrictionBase> GetAllRestrictions()
	{
		return new RestrictionHandler(Restrictions).GetAllRestrictions();
	}
	/// <summary>全ての開放条件を満たしているか</summary>
	public bool AllRestrictionIsCleared(UserStructure user)
	{
		return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
	}
	/// <summary>指定の開放条件を全て満たしているか</summary>
	public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
	{
		return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
	}
	/// <summary>指定の開放条件を取得</summary>
	public T GetRestrictionOf<T>() where T : RestrictionBase
	{
		return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
	}
	#endregion
}
}
