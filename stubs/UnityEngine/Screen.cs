// Stand-in for the Unity engine: Screen and SystemInfo for a portrait phone of 640 x 960 pixels.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 960; } }
		public static float dpi { get { return 326f; } }
	}

	public static class SystemInfo
	{
		static string s_DeviceId;

		// Stable per machine and user: a hash of the machine and user names.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceId == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_DeviceId = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_DeviceId;
			}
		}
	}
}
