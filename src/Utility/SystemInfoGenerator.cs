using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Utility
{
	/// <summary>
	/// Facts about the device, sent with every request as X-App-Device-Information-* headers and
	/// written into inquiry mails.
	/// </summary>
	public static class SystemInfoGenerator
	{
		public static Dictionary<string, string> GetSysInfo()
		{
			return new Dictionary<string, string> {
				{"os.version", RuntimeInformation.OSDescription},
				{"os.arch", RuntimeInformation.OSArchitecture.ToString()},
			};
		}
	}
}
