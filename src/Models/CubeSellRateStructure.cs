/*
 * Holds one card's sell-rate record. It can compare two records by value and look a record up by
 * key in the list that All returns.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	public class CubeSellRateStructure : BaseStructure
	{
		public CubeSellRateStructure()
		{
		}

		public String CardId { get; set; }
		public int TradeRate { get; set; }

		/// <summary>
		/// Two nulls count as equal and a single null as unequal. Otherwise CardId and TradeRate
		/// must both match.
		/// </summary>
		public static bool SameValue(CubeSellRateStructure x, CubeSellRateStructure y)
		{
			if (x == null && y == null)
			{
				return true;
			}
			if(x == null || y == null)
			{
				return false;
			}

			if(x.CardId != y.CardId)
			{
				return false;
			}
			
			if(x.TradeRate != y.TradeRate)
			{
				return false;
			}
			
			return true;
		}

		public static CubeSellRateStructure Get(string key)
		{
			var cubeSellRateData = All();
			var cubeSellRate = BinarySearchFromList(cubeSellRateData, key);
			return cubeSellRate;
		}

		public static List<CubeSellRateStructure> All()
		{
			return G.Instance.DataThird.St.CubeSellRateData;
		}
	}
}
