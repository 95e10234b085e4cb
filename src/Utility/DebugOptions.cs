/*
 * In the editor or a debug build, this class draws an on-screen panel of debug toggles, saves most
 * of them to PlayerPrefs as 0/1 ints, and copies the current field values into static settings on
 * Urls and Constants on every OnGUI pass. Start reloads the saved toggles, and OnGUI then pushes
 * the fields to the statics each frame, so inspector edits also take effect. While the panel is
 * open, the TapToStart collider under the scene controller is disabled, and it is re-enabled when
 * the panel closes. A small helper class builds a lowercase hex SHA-256 digest from a pipe-joined
 * id, timestamp and key, and compares a given digest with it.
 */
using System;
using UnityEngine;
using C;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
  [ExecuteInEditMode]
  public class DebugOptions : MonoBehaviour
  {
    public bool skipTutorial = false;
    public bool useLocalAB = false;
    public bool viewLoadedAB = false;
    /// <summary>
    /// This flag is not saved, so the panel starts closed on every run.
    /// </summary>
    bool showWindow = false;

    // Force Flag
    public bool forceLocal = false;
    public bool forceSb = false;
    public bool forceStaging = false;
    /// <summary>
    /// This is a one-shot request: OnGUI resets it to false after clearing, and it is never saved.
    /// </summary>
    public bool clearPlayerPrefs = false;

    // Debug Info
    public string debugUserId = "100";
    public float TimeOutCount = 10f;
    BoxCollider CollBox;
    /// <summary>
    /// This cache is filled lazily by the sceneController property.
    /// </summary>
    GameObject _sceneController = null;

    public void Start()
    {
			// Only keys that exist are read, so an unset key keeps the inspector default, and any
			// stored int other than 1 reads as false.
			if(IsDebug())
			{
				if(PlayerPrefs.HasKey("useLocalAB"))
				{
					useLocalAB = PlayerPrefs.GetInt("useLocalAB") == 1;
				}

				if(PlayerPrefs.HasKey("skipTutorial"))
				{
					skipTutorial = PlayerPrefs.GetInt("skipTutorial") == 1;
				}

				if(PlayerPrefs.HasKey("viewLoadedAB"))
				{
					viewLoadedAB = PlayerPrefs.GetInt("viewLoadedAB") == 1;
				}

				if(PlayerPrefs.HasKey("forceLocal"))
				{
					forceLocal = PlayerPrefs.GetInt("forceLocal") == 1;
				}

				if(PlayerPrefs.HasKey("forceSb"))
				{
					forceSb = PlayerPrefs.GetInt("forceSb") == 1;
				}

				if(PlayerPrefs.HasKey("forceStaging"))
				{
					forceStaging = PlayerPrefs.GetInt("forceStaging") == 1;
				}
			}
    }

		/// <summary>
		/// Stores 1 or 0, the format that Start reads back.
		/// </summary>
		private void SaveDebugStatus(string settingName, bool flag)
		{
			PlayerPrefs.SetInt(settingName, flag ? 1 : 0);
		}

    /// <summary>
    /// True in the macOS or Windows editor or in a development build, and it gates both Start and
    /// OnGUI.
    /// </summary>
    public bool IsDebug()
    {
      if(Application.platform == RuntimePlatform.OSXEditor
		     || Application.platform == RuntimePlatform.WindowsEditor
         || Debug.isDebugBuild)
        return true;
      else
        return false;
    }

    public GameObject sceneController
    {
      get
      {
        // Unity's null check also treats a destroyed object as null, so the tag search runs again
        // after the controller is destroyed.
        if(_sceneController == null)
        {
          _sceneController = GameObject.FindWithTag("SceneController");
        }
        return _sceneController;
      }
    }

    //
    // Construct Setting UI
    //
    public void OnGUI()
    {
      // ExecuteInEditMode also runs OnGUI outside play mode, and this return keeps the panel and
      // the static writes to play mode only.
      if(!Application.isPlaying)
        return;
      if(IsDebug())
      {
        if(GUI.Button(new Rect(Screen.width/2-50, 0, 100, 20), "toggle debug"))
        {
          if(showWindow)
          {
            showWindow = false;
          }
          else
          {
            showWindow = true;
          }
        }
        
        if(CollBox != null && CollBox.enabled != showWindow)
          CollBox.enabled = showWindow;

        if(showWindow)
        {
          GUIStyle boxWindow = new GUIStyle(GUI.skin.box);
          // Sizes scale with the screen, so a 1080 px tall screen gives rows of 70.2 px and a font
          // size of 35 (35.1 truncated).
          float baseHeight = Screen.height*0.65f/10;
          float baseWidth = Screen.width*0.75f;
          float fontSize = Screen.height*0.65f/20;

          // The area starts 12.5% in from the left and is 75% wide, which centres it horizontally.
          GUILayout.BeginArea(new Rect(Screen.width*0.125f, Screen.height*0.05f, Screen.width*0.75f, Screen.height*0.75f), boxWindow);

          // Set Debug User Id
          GUILayout.Label("DebugUserId", boxWindow, GUILayout.Width(baseWidth));
          boxWindow = new GUIStyle(GUI.skin.textField);
          boxWindow.fontSize = (int)fontSize;
          // Input is capped at 25 characters.
          debugUserId = GUILayout.TextField(debugUserId, 25, boxWindow, GUILayout.Width(baseWidth));

          // Bool
          boxWindow = new GUIStyle(GUI.skin.toggle);
          boxWindow.fontSize = (int)fontSize;
          // Toggle returns the new state, so a mismatch means the user clicked it this frame; the
          // field is flipped and saved only on that change.
          if(useLocalAB != GUILayout.Toggle(useLocalAB, "UseLocalAb", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            useLocalAB = !useLocalAB;
            SaveDebugStatus("useLocalAB", useLocalAB); // Save to playerPrefs
          }

          if(skipTutorial != GUILayout.Toggle(skipTutorial, "SkipTutorial", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            skipTutorial = !skipTutorial;
            SaveDebugStatus("skipTutorial", skipTutorial);
          }

          if(viewLoadedAB != GUILayout.Toggle(viewLoadedAB, "ViewLoadedAB", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            viewLoadedAB = !viewLoadedAB;
            SaveDebugStatus("viewLoadedAB", viewLoadedAB);
          }

          if(forceLocal != GUILayout.Toggle(forceLocal, "Force Local", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            forceLocal = !forceLocal;
            SaveDebugStatus("forceLocal", forceLocal);
          }

          if(forceSb != GUILayout.Toggle(forceSb, "Force Sandbox", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            forceSb = !forceSb;
            SaveDebugStatus("forceSb", forceSb);
          }

          if(forceStaging != GUILayout.Toggle(forceStaging, "Force Staging", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth)))
          {
            forceStaging = !forceStaging;
            SaveDebugStatus("forceStaging", forceStaging);
          }

          // This is not saved; it is acted on later in the same pass.
          clearPlayerPrefs = GUILayout.Toggle(clearPlayerPrefs, "Clear Data", boxWindow, GUILayout.Height(baseHeight), GUILayout.Width(baseWidth));
          GUILayout.EndArea();
          if(sceneController)
          {
			      C.SceneLoadController ctrl = sceneController.GetComponent<C.SceneLoadController>();
            if(ctrl != null)
            {
              // This assumes go_Top has a child named TapToStart that carries a BoxCollider.
              GameObject tapToStart = ctrl.go_Top.transform.FindChild("TapToStart").gameObject;
              tapToStart.GetComponent<BoxCollider>().enabled = false;
            }
          }
        }
        else if(sceneController)
        {
          C.SceneLoadController ctrl = sceneController.GetComponent<C.SceneLoadController>();
          if(ctrl != null)
          {
            GameObject tapToStart = ctrl.go_Top.transform.FindChild("TapToStart").gameObject;
            tapToStart.GetComponent<BoxCollider>().enabled = true;
          }
        }

        
        // Toggle to force all server to use localhost
        if(forceLocal)
        {
          // This is written on every pass, so the statics always mirror the fields; more than one
          // force flag can be true at once.
          Urls.FORCE_LOCAL = true;
        }
        else
        {
          Urls.FORCE_LOCAL = false;
        }
        

        // Toggle to force all server to use debugging
        if(forceSb)
        {
          Urls.FORCE_SB = true;
        }
        else
        {
          Urls.FORCE_SB = false;
        }

        // Toggle to force all server to use staging
        if(forceStaging)
        {
          Urls.FORCE_STAGING = true;
        }
        else
        {
          Urls.FORCE_STAGING = false;
        }

        Constants.USE_LOCAL_AB = false;

        // Option to skip firstCutIn
        if(skipTutorial)
        {
          Constants.SKIP_TUTORIAL = true;
        }
        else
        {
          Constants.SKIP_TUTORIAL = false;
        }

        // View Loaded AB
        if(viewLoadedAB)
        {
          Constants.VIEW_LOADED_AB = true;
        }
        else
        {
          Constants.VIEW_LOADED_AB = false;
        }

        // Set Debug User Id
        Constants.DEBUG_USER_ID = debugUserId;
        // TimeOutCount has no panel control, so only the inspector value reaches here.
        Constants.TIME_OUT_COUNT = TimeOutCount;

        // Clear cache options behavior
        Constants.END_INIT_OPTIONS = true;
        // The flag is reset first so the clear runs once. DeleteAll also erases the saved debug
        // toggles, but the fields keep their current values until the next Start.
        if(clearPlayerPrefs)
        {
          clearPlayerPrefs = false;

          Logger.Log("Clear PlayerPrefs");
          Caching.CleanCache();
          PlayerPrefs.DeleteAll();

          // Force Game manager to reload AssetBundles
          G.Instance.ShouldInit = true;
          
        }
        
      }
    }

  }

	/// <summary>
	/// Holds an id, a timestamp and a key, and hashes them together on demand.
	/// </summary>
	class Encryption
	{
		string uiid;
		string timestamp;
		string secretKey;

		public Encryption(string uiid,string timestamp,string secretKey)
		{
			this.uiid = uiid;
			this.timestamp = timestamp;
			this.secretKey = secretKey;
		}

		/// <summary>
		/// BitConverter gives text like "AB-12-..."; removing the dashes and lowercasing gives 64
		/// lowercase hex characters.
		/// </summary>
		public string compute()
		{
			byte[] bytes = Encoding.UTF8.GetBytes(this.BaseString());
			var hashType = new SHA256Managed();
			var hash = hashType.ComputeHash(bytes);
			return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
		}

		public bool compareDigest(string hashValue)
		{
			// This is an exact, case-sensitive comparison, so an uppercase hex digest never
			// matches.
			return this.compute() == hashValue;
		}

		string BaseString()
		{
			// A null id drops both the field and its separator, giving "ts|key" instead of
			// "id|ts|key"; an empty id still yields "|ts|key".
			if (this.uiid == null) return string.Format("{0}|{1}", this.timestamp, this.secretKey);
			
			return string.Format("{0}|{1}|{2}", this.uiid, this.timestamp, this.secretKey);
		}
	}
}
