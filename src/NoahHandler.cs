/*
 * Bridges the game to the Noah SDK. It connects on start, reacts to the SDK's JSON result
 * callbacks, and places a bottom banner with a BoxCollider sized to match. Start and each resume
 * call Connect. An OK connect registers the saved user ID as GUID and may open the reward view. An
 * OK GUID result in BaseScene shows the banner once and sizes the collider to it. OnBannerView
 * then turns the collider on or off by result. The object survives scene loads, so these callbacks
 * keep reaching it.
 */
using UnityEngine;
using System.Collections;
using NoahUnity;

public class NoahHandler : MonoBehaviour, NoahHandlerInterface {

	/// <summary>
	/// Passed to SetDebugMode only in Start, so it must be set before this component starts.
	/// </summary>
	public static bool noahDebug = false;

	/// <summary>
	/// Taken from this object in Start and resized in OnGUID to cover the banner; it stays null
	/// until Start runs, which OnBannerView checks for.
	/// </summary>
	private BoxCollider box;
	/// <summary>
	/// Starts false for each instance; only OnGUID sets it and only a pause clears it.
	/// </summary>
	private bool alreadyShowBanner = false;

	public static string app_name = "マギアブレイク";
	/// <summary>
	/// Sent together with secret_key and action_id on every Connect, both in Start and on resume.
	/// </summary>
	public static string consumer_key = "YOUR_CONSUMER_KEY";
	public static string secret_key = "YOUR_SECRET_KEY";
	public static string action_id ="YOUR_ACTION_ID";

	public void Awake() {
		// Keeps the handler alive across scene loads, so SDK callbacks still find it and OnGUID
		// can show the banner once BaseScene is loaded later.
		GameObject.DontDestroyOnLoad (transform.gameObject);
	}

    /// <summary>
    /// Saved user ID from the PlayerPrefs key UserIdKey, or an empty string when none is stored;
    /// OnConnect and OpenOffer make no SDK calls with it while it is empty.
    /// </summary>
    string USER_ID {
        get {
            if (PlayerPrefs.HasKey("UserIdKey")) {
                return PlayerPrefs.GetString("UserIdKey");
            }
            else {
                return string.Empty;
            }
        }
    }

	// Use this for initialization
	public void Start () {
		// Must run before any OnGUID or OnBannerView that touches box; GetComponent gives null if
		// the object has no BoxCollider.
		box = (BoxCollider)GetComponent<BoxCollider> ();
		// Debug mode is set before Connect, so it applies to the connection this Start opens.
		Noah.Instance.GetCheckToken ();
		Noah.Instance.SetDebugMode (noahDebug); // For set debug
		Noah.Instance.Connect (consumer_key, secret_key, action_id);
	}

	/// <summary>
	/// Pausing closes the banner and suspends the session. Resuming reconnects, so OnConnect and
	/// then OnGUID run again. Because alreadyShowBanner is cleared on pause, the banner is shown again.
	/// </summary>
	public void OnApplicationPause(bool flag) {
		if(flag) {
			Noah.Instance.CloseBanner();
			alreadyShowBanner = false;
			Noah.Instance.Suspend();
		} else {
			Noah.Instance.Resume();
			Noah.Instance.Connect(consumer_key, secret_key, action_id);
		}
	}

	/// <summary>
	/// Suspend is called before Close, as on pause; because of DontDestroyOnLoad this runs on an
	/// explicit Destroy or when the app quits.
	/// </summary>
	public void OnDestroy() {
		Noah.Instance.Suspend ();
		Noah.Instance.Close ();
	}

	#region NoahHandlerInterface implementation

	/// <summary>
	/// Required by NoahHandlerInterface; does nothing here.
	/// </summary>
	public void On15minutes(){
	}

	/// <summary>
	/// Every callback below follows one pattern: decode the JSON text, return quietly when it is
	/// not a JSON object, then parse result as an int and map it with ConvertResultState. A missing
	/// result key makes ToString throw on null, and a non-numeric one makes int.Parse throw
	/// FormatException.
	/// </summary>
	public void OnCommit(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) {
            return;
        }
		string resultString = hashtable ["result"].ToString();
		string action_id = hashtable ["action_id"].ToString();
		// Each listed state only breaks, and unlisted states fall through the switch the same way,
		// so a commit result changes nothing here.
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		case Noah.ResultState.NOAH_OK: break;
		case Noah.ResultState.NOAH_RETRY: break;
		}
	}

	public void OnConnect(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) {
            return;
        }		
        string resultString = hashtable["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		// Only an OK result does work. With a stored user ID it registers that ID as GUID, turns
		// on reward restrictions, and opens the reward view when GetRewardNum is above zero; an
		// empty ID skips all three.
		case Noah.ResultState.NOAH_OK:

            // Connect成功時(OK)にはGUID登録する
            if (USER_ID != string.Empty)
            {
                // The GUID is set first; the reward effect and reward count are used only after
                // it.
                Noah.Instance.SetGUID(USER_ID);
                // 成果制限をON
                Noah.Instance.SetRewardEffect(Noah.RewardEffect.NOAH_EFFECT_RESTRICTIONS);
                // 成果がある場合
                if (Noah.Instance.GetRewardNum() > 0)
                {
                    // 成果獲得画面を表示
                    Noah.Instance.ShowRewardView(0, 30f);
                }
            }
			break;
		}
	}
	
	/// <summary>
	/// Like OnCommit, every result state is ignored after decoding.
	/// </summary>
	public void OnDelete(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		case Noah.ResultState.NOAH_OK: break;
		}
	}

	public void OnGetPoint(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		string point = hashtable ["point"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR:break;
		case Noah.ResultState.NOAH_OK:break;
		}
	}

	/// <summary>
	/// Acts only on OK, and only when no banner is up and the current scene is BaseScene; a GUID
	/// result in any other scene shows nothing until the next connect.
	/// </summary>
	public void OnGUID(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
        
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		case Noah.ResultState.NOAH_OK:
            // 成功時はバナーを表示する
            if (!alreadyShowBanner && SceneChangeManager.Instance.GetCurrentSceneName() == "BaseScene")
            {
                // デザイン3
                Noah.Instance.SetBannerEffect(Noah.BannerEffect.NOAH_BANNER_DESIGN3);
                // The banner is 320 by 50 density-independent units. Multiplying by DPI/160 turns
                // them into pixels, since 160 dpi is Android's baseline density. At 320 dpi on
                // both axes this gives 640 by 100 pixels.
                float bWidth = 320;
                float bHeight = 50;
                bWidth = bWidth * DisplayMetricsAndroid.XDPI / 160;
                bHeight = bHeight * DisplayMetricsAndroid.YDPI / 160;
                float sWidth = Screen.width;
                float sHeight = Screen.height;
                
                // Centres the banner horizontally and puts its top edge bHeight above the screen
                // bottom. On a 1920 by 1080 screen with the 640 by 100 banner, x = 640 and y =
                // 980.
                Noah.Instance.ShowBannerView(Noah.BannerSize.NOAH_SIZE_FlexSize, (sWidth-bWidth)/2, sHeight-bHeight);

                // Ad's Size are 320px * 50px = 6.40cm * 1.0cm (Density = 1 case)
                // ignore bottom display area. (ex. Nexus5, Nexus7(2013), Xoom)
                float posY = (sHeight-bHeight) / sHeight * -1;
                float sizeX = bWidth / sWidth * (sWidth / sHeight * 2);
                float sizeY = 1 - (sHeight - bHeight * 2) / sHeight;

                // posY, sizeX and sizeY reduce to -(1 - bHeight/sHeight), 2*bWidth/sHeight and
                // 2*bHeight/sHeight. These are lengths on a scale where the screen height spans 2,
                // so a strip of banner height rising from -1 is centred at posY. In the same
                // example, posY = -0.907, sizeX = 1.185 and sizeY = 0.185.
                box.center = new Vector3(0, posY, 0);
                box.size = new Vector3(sizeX, sizeY, 1);
                // This is set only after a display, so later OnGUID calls in BaseScene show no
                // second banner until a pause closes this one.
                alreadyShowBanner = true;
            }
			break;
		}
  
  	}

	public void OnPurchased(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		string goods_count = hashtable ["goods_count"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY:break;
		case Noah.ResultState.NOAH_INTERNALERR:break;
		case Noah.ResultState.NOAH_OK:break;
		}
	}

	public void OnUsedPoint(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null)
        {
            return;
        }
		string resultString = hashtable ["result"].ToString();
		string point = hashtable ["point"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString)))
        {
			case Noah.ResultState.NOAH_DIRTY: break;
			case Noah.ResultState.NOAH_INTERNALERR: break;
			case Noah.ResultState.NOAH_OK: break;
			case Noah.ResultState.NOAH_UNKNOWNERR: break;
			case Noah.ResultState.NOAH_BAD_PARAM: break;
		}
	}

	public void OnBannerView(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		// Starts false, so every state other than OK and ALREADY_ENDED_OPE, including unlisted
		// ones, disables the collider.
		bool enableDisplay = false;
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		case Noah.ResultState.NOAH_OK: enableDisplay = true; break;
		case Noah.ResultState.NOAH_REQUEST_ERROR: break;
		case Noah.ResultState.NOAH_SERVER_ERROR: break;
		case Noah.ResultState.NOAH_ALREADY_ENDED_OPE: enableDisplay = true; break;
		}

		// box is null before Start runs or when the object has no BoxCollider; the collider is
		// then left alone.
		if (box != null) {
			box.enabled = enableDisplay;
		}
	}

	public void OnReview(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
		case Noah.ResultState.NOAH_DIRTY: break;
		case Noah.ResultState.NOAH_INTERNALERR: break;
		case Noah.ResultState.NOAH_OK: break;
		case Noah.ResultState.NOAH_REQUEST_ERROR: break;
		case Noah.ResultState.NOAH_SERVER_ERROR: break;
		}
	}

	public void OnRewardView(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) {
            return;
        }
		string resultString = hashtable ["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString))) {
            case Noah.ResultState.NOAH_DIRTY: break;
            case Noah.ResultState.NOAH_INTERNALERR: break;
            case Noah.ResultState.NOAH_OK: break; //成果獲得画面が閉じた時に呼ばれる
        }
	}

	public void OnOffer(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString)))
        {
            case Noah.ResultState.NOAH_OK: break;
            case Noah.ResultState.NOAH_SERVER_ERROR: break;
        }
	}

	public void OnShop(string arg) {
		Hashtable hashtable = NewJSON.JsonDecode (arg) as Hashtable;
		if (hashtable == null) { 
            return;
        }
		string resultString = hashtable ["result"].ToString();
		switch (Noah.ConvertResultState (int.Parse (resultString)))
        {
            case Noah.ResultState.NOAH_OK: break;
            case Noah.ResultState.NOAH_SERVER_ERROR: break;
        }
	}
	#endregion

	/// <summary>
	/// Two more callbacks with empty bodies; arg is ignored.
	/// </summary>
	public void NoahBannerWallViewControllerDidFnish (string arg) {}
	public void NoahOfferViewControllerDidDisappear (string arg) {}

	/// <summary>
	/// Opens the offer wall in landscape only when the SDK reports the offer flag set and a user ID
	/// is stored; otherwise nothing happens.
	/// </summary>
	public void OpenOffer() {
        // ※OpenOfferの実装はゲーム内のメニューボタンなどを押した際に呼び出して下さい
        // 必ずログイン履歴をしている採用ゲームであること
        if (Noah.Instance.GetOfferFlag()) {
            if (USER_ID != string.Empty) {
                Noah.Instance.Offer(USER_ID, Noah.Orientation.NOAH_ORIENTATION_LANDSCAPE);
            }
        }
	}
    /// <summary>
    /// Calls Review with no check on connection state or user ID.
    /// </summary>
    public void OpenReview()
    {
        // ゲーム内のメニューボタンなどを押した際に呼び出して下さい
        Noah.Instance.Review();
    }
}
