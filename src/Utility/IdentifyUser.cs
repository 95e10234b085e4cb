using UnityEngine;

namespace Utility
{
	/// <summary>
	/// ユーザー識別用クラス
	/// </summary>
	internal class IdentifyUser
	{
		private IdentifyUser ()
		{
		}
		
		/// <summary>
		/// 端末に保存されたユニークキーを取得する
		/// </summary>
		/// <returns>The unique identifier.</returns>
		public static string GetUserId ()
		{
			return GetDeviceUniqueId ();
		}
		
		/// <summary>
		/// deviceUniqueIdentifier をそのまま返す
		/// </summary>
		/// <returns>The unique device identifier.</returns>
		public static string GetNewerDeviceUniqueId ()
		{
			// Reads the live identifier on each call, unlike GetDeviceUniqueId, which returns the
			// first value persisted in PlayerPrefs.
			string deviceUDID = SystemInfo.deviceUniqueIdentifier;
			
			return deviceUDID;
		}
		
		/// <summary>
		/// PlayerPrefsにデバイス固有の値をキーに保存するメソッド
		/// iOS６で非推奨になった UDID の撤廃
		/// </summary>
		/// <returns>The device unique identifier.</returns>
		public static string GetDeviceUniqueId ()
		{
			// Once stored under "__unique_key", this value is returned on every later call, even
			// if SystemInfo.deviceUniqueIdentifier changes.
			if (PlayerPrefs.HasKey ("__unique_key")) {
				string cachedKey = PlayerPrefs.GetString ("__unique_key");
				return cachedKey;
			} else {
				string deviceId = SystemInfo.deviceUniqueIdentifier;
				PlayerPrefs.SetString ("__unique_key", deviceId); 
				PlayerPrefs.Save ();
				return deviceId;
			}
		}
	}
}
