/*
 * Converts each restriction data entry once, in the constructor, into a RestrictionBase object and
 * answers queries from those objects. Null conversion results stay in RestrictionObjects, and
 * every query skips them. The same data is also passed to the RestrictionHandler base.
 */
using System.Collections.Generic;
using Models;
using Models.Util;
using UnityEngine;
using Utility;

namespace Models
{
	public class RestrictionHandler2 : RestrictionHandler
	{
		private List<RestrictionBase> RestrictionObjects
		{
			get;set;
		}
		
		public RestrictionHandler2(List<RestrictionData> restrictions) : base(restrictions)
		{
			RestrictionObjects = new List<RestrictionBase>();
			
			// restrictions must be non-null; each converted object keeps the index of its data
			// entry.
			for (int index = 0; index < restrictions.Count; index++)
			{
				RestrictionData resData = restrictions[index];
				
				RestrictionBase resBase = resData.ToRestrictionObject();
				
				RestrictionObjects.Add(resBase);
			}
		}
		
		public List<RestrictionUserGachaCount> GetRestrictionUserGachaCount()
		{
			List<RestrictionUserGachaCount> ret = new List<RestrictionUserGachaCount>();
			
			foreach (RestrictionBase resBase in RestrictionObjects)
			{
				if (resBase == null)
				{
					continue;
				}
				
				// An entry counts only if its type string names the gacha count restriction and it
				// also really is a RestrictionUserGachaCount.
				if (resBase.RestrictionType != RestrictionUserGachaCount.RestrictionTypeName)
				{
					continue;
				}
				
				RestrictionUserGachaCount resUserGacha = resBase as RestrictionUserGachaCount;
				
				if (resUserGacha == null)
				{
					continue;
				}
				
				ret.Add(resUserGacha);
			}
			
			return ret;
		}
		
		public List<RestrictionBase> GetAllRestrictions()
		{
			List<RestrictionBase> ret = new List<RestrictionBase>();
			
			foreach (RestrictionBase resData in RestrictionObjects)
			{
				if (resData == null)
				{
					continue;
				}
				
				ret.Add(resData);
			}
			
			return ret;
		}

		public bool AllRestrictionIsCleared(UserStructure user)
		{
			foreach (RestrictionBase resData in RestrictionObjects)
			{
				if (resData == null)
				{
					continue;
				}
				
				// An empty or all-null list counts as cleared.
				if (!resData.IsCleared(user))
				{
					return false;
				}
			}
			
			return true;
		}

		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
		{
			RestrictionBase findRestrictionObject = null;
			foreach (RestrictionBase resData in RestrictionObjects)
			{
				if (resData == null)
				{
					continue;
				}
				
				// Exact type match, so subclasses of T are not matched. The matched entry is set
				// aside (the last one wins if several match), every other entry must be cleared,
				// and the result is the matched entry's own IsCleared; with no match the result is
				// false. Example: [A of type T with value "x", B] and "x" gives false if B is not
				// cleared, otherwise A.IsCleared(user).
				if (typeof(T) == resData.GetType() && resData.RestrictionValue == restrictionValue)
				{
					findRestrictionObject = resData;
					continue;
				}
				
				if (!resData.IsCleared(user))
				{
					return false;
				}
			}
			
			if (findRestrictionObject == null)
			{
				return false;
			}
			
			return findRestrictionObject.IsCleared(user);
		}

		/**必ずnullチェックをしてください*/
		public T GetRestrictionOf<T>() where T : RestrictionBase
		{
			foreach (RestrictionBase resData in RestrictionObjects)
			{
				if (resData == null)
				{
					continue;
				}
				
				// Returns the first entry of exactly type T, not of a subclass.
				if (typeof(T) == resData.GetType())
				{
					return (T)resData;
				}
			}
			
			return null;
		}

		public string GetSummaryText(string joinner = "\n")
		{
			string sumText = string.Empty;
			for (int i = 0; i < RestrictionObjects.Count; i++)
			{
				RestrictionBase resBase = RestrictionObjects[i];
				if (resBase == null)
				{
					continue;
				}
				
				// The separator is cleared at the last index, so entries "a", "b", "c" give the
				// three texts joined by newlines with nothing after "c".
				if (RestrictionObjects.Count - 1 <= i)
				{
					joinner = string.Empty;
				}
				
				sumText = sumText + resBase.GetSummaryText() + joinner;
			}
			
			return sumText;
		}
	}
}
