/*
 * Describes a cube trade entry: its cube cost, a trade limit, rewards and restrictions. SameValue
 * compares both lists element by element. The no-export properties turn rewards and the cube cost
 * into other structures. Each restriction query wraps Restrictions in a fresh RestrictionHandler.
 * Entries are fetched by key from the list that All returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Utility;

namespace Models {
	
	public class CubeTradeStructure : BaseStructure
	{
		public CubeTradeStructure()
		{
		}

		public int TradeLimitCount { get; set; }
		public List<RewardData> RewardDatas { get; set; }
		public List<RestrictionData> Restrictions { get; set; }
		public int UseCubeNum { get; set; }

		public static bool SameValue(CubeTradeStructure x, CubeTradeStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if(x == null || y == null)
			{
				return false;
			}

			if(x.TradeLimitCount != y.TradeLimitCount)
			{
				return false;
			}
			
			if(x.UseCubeNum != y.UseCubeNum)
			{
				return false;
			}
			
			// Lists are compared in order, so the same restrictions in a different order count as
			// different. Both null is equal, and only one null is unequal.
			if(x.Restrictions != null && y.Restrictions != null)
			{
				if(x.Restrictions.Count != y.Restrictions.Count)
				{
					return false;
				}
				for(int i = 0; i < x.Restrictions.Count; i++)
				{
					if(!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i]))
					{
						return false;
					}
				}
			}
			else if(x.Restrictions != null || y.Restrictions != null)
			{
				return false;
			}
			
			if(x.RewardDatas != null && y.RewardDatas != null)
			{
				if(x.RewardDatas.Count != y.RewardDatas.Count)
				{
					return false;
				}
				for(int i = 0; i < x.RewardDatas.Count; i++)
				{
					if(!RewardData.SameValue(x.RewardDatas[i], y.RewardDatas[i]))
					{
						return false;
					}
				}
			}
			else if(x.RewardDatas != null || y.RewardDatas != null)
			{
				return false;
			}
			
			return true;
		}

		[NoExport]
		public List<RewardObject> RewardObjects
		{
			get {
				// Throws if RewardDatas is null. Each read builds a new list, converting the
				// rewards in their stored order.
				int len = RewardDatas.Count;
				var rewobjs = new List<RewardObject>();
			
				for (int i = 0; i < len; i++) {
					RewardObject obj = RewardDatas [i].ToRewardObject ();
					rewobjs.Add (obj);
				}
			
				return rewobjs;
			}
		}

		[NoExport]
		public TimerSettingStructure Timer
		{
			get {
				// When no RestrictionTimer comes back, the trade has no timer and null is
				// returned.
				var restriction = GetRestrictionOf<RestrictionTimer>();
				return restriction == null ? null : restriction.GetTimerSetting();
			}
		}

		[NoExport]
		public CubeStructure Cube
		{
			get {
				// Builds a new CubeStructure on every read, with UseCubeNum as its Value.
				return new CubeStructure(){ Value = UseCubeNum };
			}
		}

		/// <summary>
		/// No handler is cached: each query here constructs one from the current Restrictions list,
		/// so changes to that list show up on the next call.
		/// </summary>
		public List<RestrictionBase> GetAllRestrictions()
		{
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}

		public bool AllRestrictionIsCleared(UserStructure user)
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}

		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T: RestrictionBase
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}
		
		public T GetRestrictionOf<T>() where T: RestrictionBase
		{
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}

		public static CubeTradeStructure Get(string key)
		{
			var cubeTradeData = All();
			var cubeTrade = BinarySearchFromList(cubeTradeData, key);
			return cubeTrade;
		}

		public static List<CubeTradeStructure> All()
		{
			return G.Instance.DataThird.St.CubeTradeData;
		}
	}
}
