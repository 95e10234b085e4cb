using UnityEngine;

using Sydaza.Utility;

namespace Utility
{
	public class ClipboardHelper
	{
		/// <summary>
		/// クリップボードのテキストを取得.
		/// </summary>
		public static string GetText()
		{
	#if UNITY_ANDROID
			string text = AndroidUtility.GetClipboardText();
			return text;
	#elif UNITY_IPHONE
			return "";
	#else
			return "";
	#endif
		}
		
		/// <summary>
		/// クリップボードにテキストを設定.
		/// </summary>
		public static bool SetText(string text)
		{
	#if UNITY_ANDROID
			AndroidUtility.SetClipboardText(text);
			return true;
	#elif UNITY_IPHONE
			return false;
	#else
			return false;
	#endif
		}
	}
}
