// Stand-in for the FiveRocks analytics SDK (namespace FiveRocksUnity): user properties are kept and
// every tracked event or purchase is written to the log with them, instead of being sent.
using System;
using UnityEngine;

namespace FiveRocksUnity
{
	public static class FiveRocks
	{
		public delegate void PlacementContentReadyHandler(string placement);

		/// <summary>Raised when a requested placement has content to show; this stand-in has none.</summary>
		public static event PlacementContentReadyHandler OnPlacementContentReady;

		static string userId, appDataVersion;
		static int userLevel, userFriendCount;

		public static void SetUserId(string id) { userId = id; }
		public static void SetUserLevel(int level) { userLevel = level; }
		public static void SetUserFriendCount(int count) { userFriendCount = count; }
		public static void SetAppDataVersion(string version) { appDataVersion = version; }

		public static void TrackEvent(string category, string name, string parameter1)
		{
			Track("event", category, name, parameter1);
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
		{
			Track("event", category, name, parameter1, parameter2, value);
		}

		public static void TrackEvent(string category, string name, string parameter1, string parameter2,
			string value1Name, long value1, string value2Name, long value2, string value3Name, long value3)
		{
			Track("event", category, name, parameter1, parameter2, value1Name + "=" + value1,
				value2Name + "=" + value2, value3Name + "=" + value3);
		}

		public static void TrackPurchase(string productName, string currencyCode, double price, string campaignId)
		{
			Track("purchase", productName, currencyCode, price, campaignId);
		}

		public static void RequestPlacementContent(string placement)
		{
			Track("placement request", placement);
		}

		public static void ShowPlacementContent(string placement)
		{
			Track("placement show", placement);
		}

		static void Track(string kind, params object[] values)
		{
			Debug.Log(string.Format("FiveRocks {0}: {1} (user {2}, level {3}, friends {4}, data {5})", kind,
				string.Join(", ", Array.ConvertAll(values, v => v == null ? "-" : v.ToString())),
				userId, userLevel, userFriendCount, appDataVersion));
		}
	}
}
