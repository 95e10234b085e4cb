using UnityEngine;
using Plugins.ECPN;

namespace Plugins.ECPN {
	/// <summary>
	/// プッシュ用.
	/// </summary>
	public class PushNotificationController : MonoBehaviour {

	    /// <summary>
	    /// ECPNManager.
	    /// </summary>
	    private ECPNManager ecpnManager;

		private bool Isbool = true;

		/// <summary>
		/// Awake this instance.
		/// </summary>
		void Awake(){
			// This requires an ECPNManager in the loaded scene. FindObjectOfType returns null
			// otherwise, and the next call then throws.
			DontDestroyOnLoad(this);
			// ECPN Manager の取得
			this.ecpnManager = FindObjectOfType(typeof(ECPNManager)) as ECPNManager;

			// デバイス・トークンの取得
			this.ecpnManager.RequestDeviceToken();

		}

	}
}
