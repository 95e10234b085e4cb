using UnityEngine;

namespace Utility
{
	/// <summary>
	/// Opens a web page or a mailto link outside the game.
	/// </summary>
	public static class URLOpener
	{
		public static void OpenURL(string url)
		{
			Application.OpenURL(url);
		}
	}
}
