using System;

namespace Utility.Server
{
	/// <summary>
	/// Request time sent as X-App-Timestamp and hashed with the user id: seconds since
	/// 1970-01-01 UTC.
	/// </summary>
	public class Timestamp
	{
		public string GenerateNewTimeStamp()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
		}
	}
}
