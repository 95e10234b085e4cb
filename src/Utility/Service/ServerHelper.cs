/*
 * Factory that builds a new DratalorServerBase for each given URL.
 */
using Utility.Server;
using UnityEngine;

namespace Utility.Service {
	public class ServerHelper
	{
		public ServerHelper()
		{
		}

		static public DratalorServerBase GetServer(string url)
		{
			return new DratalorServerBase(url);
		}
	}
}
