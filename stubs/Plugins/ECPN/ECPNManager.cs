// Stand-in for the ECPN push-notification plugin's ECPNManager. There is no push service here, so
// asking for a device token gets none; the game goes on without push registration.
using UnityEngine;

public class ECPNManager : MonoBehaviour
{
	public void RequestDeviceToken()
	{
		Debug.LogWarning("ECPN: no push service, no device token");
	}
}
