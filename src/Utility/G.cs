/*
 * Holds the app's global state in one singleton component: the master-data and user singletons,
 * asset caches, lazily found scene objects and the startup loader. Init is a coroutine that
 * fetches server URLs and flags, checks the app version, then loads the constants, first, second
 * and third master data, the user data and, optionally, a local save archive, in that order. Each
 * stage waits until its Have... property turns true. Update starts Init while ShouldInit is set.
 * OnApplicationFocus sets ShouldInit again once NextCheckDt has passed, so master data is checked
 * again from time to time. Error logs are gathered by a log callback and sent every ten seconds by
 * a self-rescheduling Invoke loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using FiveRocksUnity;
using NoahUnity;
using Models;

namespace Utility
{
	/// <summary>
	/// Other code reaches this component through G.Instance and Singleton&lt;G&gt;.Instance. The
	/// startup flags StartInit, ShouldInit and ReInit coordinate Update with the Init coroutine.
	/// </summary>
	public class G : Singleton<G>
	{
		public User User;
		public MelleTorata Data;
		public MelleTorataConstants DataConstants;
		public MelleTorataFirst DataFirst;
		public MelleTorataSecond DataSecond;
		public MelleTorataThird DataThird;
		public LocalData LocalData;
		public SceneStorageManager Storage;
		public Shader defaultShader;
		public Shader transparentShader;
		public Shader transparentAddColorShader;
		public Dictionary<string, Texture2D> BundledTextureCache { get; set; }
		public Dictionary<string, Material> BundledMaterialCache { get; set; }
		public Dictionary<string, AudioClip> AudioClipCache { get; set; }
		/// <summary>
		/// Set to 5 in Awake and not read in this class. The live count of in-flight keys is
		/// AbRequestCount.
		/// </summary>
		public int MaxAbRequestCount { get; set; }
		public List<string> AbRequestKeys { get; set; }
		public Dictionary<string, Texture2D> TextureCache { get; set; }
		public AudioClip BGMAudioClipCache { get; set; }
		public Dictionary<string, AudioClip> SEAudioClipCache { get; set; }
		/// <summary>
		/// Running sum of sizes added by AddLoadedObjectsForView, in units of 1000 bytes.
		/// ClearBundleCache resets it only when VIEW_LOADED_AB is set.
		/// </summary>
		public int TotalLoadedObjectSizeKB = 0;
		public List<UnityEngine.Object> LoadedObjectsForView;
		public event System.Action OnApplicationQuitHandler;
		public int InitialTotalLoadedObjectSizeKB = 0;
		/// <summary>
		/// Passed to every GetVersionedJson call. Init resets it to 0 before each master-data
		/// stage, and each retry from an error popup increments it, so retries of one stage never
		/// count against the next.
		/// </summary>
		public int JsonDataRetryCount = 0;
		public System.Random RND;
		/// <summary>
		/// Makes sendFox run at most once per instance, even when Init runs again after a focus
		/// check or ReInit.
		/// </summary>
		private bool isSendFox = false;
		void OnApplicationQuit() {
			if (OnApplicationQuitHandler != null) {
				OnApplicationQuitHandler();
			}
		}
		/// <summary>
		/// Setting ShouldInit true and StartInit false here lets the first Update that finds
		/// BaseObject start Init.
		/// </summary>
		void Awake() {
			User = User.GetInstance ();
			Data = MelleTorata.GetInstance ();
			DataConstants = MelleTorataConstants.GetInstance();
			DataFirst = MelleTorataFirst.GetInstance ();
			DataSecond = MelleTorataSecond.GetInstance ();
			DataThird = MelleTorataThird.GetInstance ();
			LocalData = LocalData.GetInstance ();
			Storage = SceneStorageManager.GetInstance();
			BundledTextureCache = new Dictionary<string, Texture2D>();
			BundledMaterialCache = new Dictionary<string, Material>();
			AudioClipCache = new Dictionary<string, AudioClip>();
			MaxAbRequestCount = 5;
			AbRequestKeys = new List<string>();
			TextureCache = new Dictionary<string, Texture2D>();
			SEAudioClipCache = new Dictionary<string, AudioClip>();
			// Shader.Find returns null when the named shader is not included in the build, so
			// these fields can be null.
			defaultShader = Shader.Find("Unlit/Premultiplied Colored");
			transparentShader = Shader.Find("Unlit/Transparent Colored");
			transparentAddColorShader = Shader.Find("Custom/TextureAddColor");
			StartInit = false;
			ShouldInit = true;
			ReInit = false;
			LoadedObjectsForView = new List<UnityEngine.Object>();
			// HandleLog receives every Unity log message from now on. It filters them itself.
			Application.RegisterLogCallback(HandleLog);
			RND = new System.Random();
			// Starts the ten-second send loop. sendLog schedules itself again each time it runs.
			Invoke ("sendLog", 10);
			// 100*1024*1024 = 104,857,600 bytes, the disk cap for Unity's download cache.
			UnityEngine.Caching.maximumAvailableDiskSpace = 100*1024*1024;
		}
		public string debugStringCache = string.Empty;
		/// <summary>
		/// Takes the accumulated error text, starts the upload and empties the cache at once.
		/// Entries logged while the upload runs go into the next batch. An empty cache sends
		/// nothing, but the next call is still scheduled.
		/// </summary>
		public void sendLog(){
			if(!string.IsNullOrEmpty(debugStringCache)){
				StartCoroutine (SendDebugToServer(debugStringCache));
				debugStringCache = string.Empty;
			}
			Invoke ("sendLog", 10);
		}
		/// <summary>
		/// The result callback is empty, so a failed upload is neither reported nor resent, and its
		/// text has already been removed from the cache.
		/// </summary>
		IEnumerator SendDebugToServer(string debugText) {
			Utility.Server.DratalorServerBase dratalorServer = new Utility.Server.DratalorServerBase(Urls.CRUSH_REPORT);
			byte[] data = System.Text.Encoding.ASCII.GetBytes (debugText);
			yield return StartCoroutine(dratalorServer.PutData((result) => {}, data));
		}
		private void HandleLog(string logString, string stackTrace, LogType type)
		{
			// Only exceptions, errors and asserts are collected. Warnings and plain logs are
			// dropped.
			if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
			{
				//Do your error logging here
				string debugText = "version :" + Constants.LATEST_VERSION.ToString() + "\r\n";
				debugText += "DeviceID : " + IdentifyUser.GetDeviceUniqueId() + "\r\n";
				string debugStr = debugText +
					type.ToString() + " " + Time.realtimeSinceStartup.ToString() + "\r\n" +
						logString + "\r\n" + stackTrace;

				// The entry is appended unless both the message and the stack trace already occur
				// in the pending text. For example, the same exception thrown twice within one
				// ten-second window is stored once. After sendLog empties the cache it can be
				// added again.
				if (debugStringCache.IndexOf(logString) == -1 || debugStringCache.IndexOf(stackTrace) == -1) {
					debugStringCache += debugStr + "\r\n";
				}
			}
		}
		/// <summary>
		/// Number of asset-bundle request keys currently registered.
		/// </summary>
		public int AbRequestCount {
			get {
				return AbRequestKeys.Count;
			}
		}
		public bool HaveAbRequest(string key) {
			return AbRequestKeys.Contains(key);
		}
		/// <summary>
		/// Duplicate keys are ignored, so AbRequestKeys never holds the same key twice and
		/// RemoveAbRequest removes it fully.
		/// </summary>
		public void AddAbRequest(string key) {
			if (AbRequestKeys.Contains(key)) {
				return;
			}
			AbRequestKeys.Add(key);
		}
		/// <summary>
		/// Removing a key that was never added does nothing.
		/// </summary>
		public void RemoveAbRequest(string key) {
			if (!HaveAbRequest(key)) {
				return;
			}
			AbRequestKeys.Remove(key);
		}
		public void ClearAbRequests() {
			AbRequestKeys.Clear();
		}
		public void AddLoadedObjectsForView(UnityEngine.Object data) {
			this.LoadedObjectsForView.Add(data);
			// GetRuntimeMemorySize returns bytes, and the integer division truncates. For example,
			// 2,500,000 bytes adds 2500, and any object under 1000 bytes adds 0.
			int size = Profiler.GetRuntimeMemorySize(data) / 1000;
			this.TotalLoadedObjectSizeKB += size;
			Logger.Log("Added AB Memory");
			Logger.Log(size);
			Logger.Log("Total AB Memory");
			Logger.Log(this.TotalLoadedObjectSizeKB);
		}
		/// <summary>
		/// Drops every cached material, texture and audio clip whose key is not in the no-expire
		/// list for the current user. The SE clips are dropped only when local download files are
		/// in use. Pruning is skipped entirely when USE_LOCAL_AB is set. The view list and size
		/// counter are reset separately.
		/// </summary>
		public void ClearBundleCache() {
			List<string> noExpirekeys = AssetBundleInfoStructure.GetNoExpireAbKeys(User.St);
			if (!Constants.USE_LOCAL_AB) {//UNITY_EDITORの場合だとバーチャルケッシュを使ってしまう...
				// The keys are copied with ToList because removing entries from a Dictionary while
				// enumerating its Keys throws InvalidOperationException.
				List<string> removeList = BundledMaterialCache.Keys.ToList();
				foreach (string key in removeList) {
					if (!noExpirekeys.Contains(key)) {
						BundledMaterialCache.Remove(key);
					}
				}
				removeList = BundledTextureCache.Keys.ToList();
				foreach (string key in removeList) {
					if (!noExpirekeys.Contains(key)) {
						BundledTextureCache.Remove(key);
					}
				}
				removeList = AudioClipCache.Keys.ToList();
				foreach (string key in removeList) {
					if (!noExpirekeys.Contains(key)) {
						AudioClipCache.Remove(key);
					}
				}
				if (Constants.USE_LOCAL_DOWNLOAD_FILE) {
					removeList = SEAudioClipCache.Keys.ToList ();
					foreach (string key in removeList) {
						if (!noExpirekeys.Contains(key)) {
							SEAudioClipCache.Remove(key);
						}
					}
				}
			}
			if (Constants.VIEW_LOADED_AB) {
				G.Instance.LoadedObjectsForView.Clear();
				G.Instance.TotalLoadedObjectSizeKB = 0;
			}
			// Releasing the dictionary references first is what lets UnloadUnusedAssets free these
			// assets. GC.Collect then reclaims the managed side.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		/// <summary>
		/// Each tagged object and its named child must exist in the loaded scene. If either is
		/// missing, FindWithTag or FindChild returns null and this throws NullReferenceException.
		/// </summary>
		public void InitSceneGo() {
			GameObject.FindWithTag("Header").transform.FindChild("HeaderInner").gameObject.SetActive(false);
			GameObject.FindWithTag("Footer").transform.FindChild("FooterInner").gameObject.SetActive(false);
			GameObject.FindWithTag("BgDefault").transform.FindChild("Image").gameObject.SetActive(false);
			GameObject.FindWithTag("MarqueeBg").transform.FindChild("Image").gameObject.SetActive(false);
		}
		private GameObject _baseObject;
		public GameObject baseObject {
			get {
				// UnityEngine.Object's bool conversion treats a destroyed object as false. The
				// lookup therefore runs again after a scene change destroys the cached object, not
				// only on first use.
				if(!_baseObject){
					_baseObject = GameObject.FindWithTag("BaseObject");
				}
				return _baseObject;
			}
		}
		private GameObject _mainCamera;
		public GameObject mainCamera {
			get {
				if (!_mainCamera) {
					_mainCamera = GameObject.FindWithTag ("MainCamera");
				}
				return _mainCamera;
			}
		}
		private GameObject _UIRoot;
		public GameObject UIRoot {
			get {
				if (!_UIRoot) {
					_UIRoot = GameObject.FindWithTag ("UIRoot");
				}
				return _UIRoot;
			}
		}
		/// <summary>
		/// DateTime.MinValue means no check has been scheduled yet, and NextCheckDelta treats that
		/// as already due.
		/// </summary>
		public DateTime NextCheckDt = DateTime.MinValue;
		/// <summary>
		/// Names the first unfinished stage in the same order Init loads them. For example, with
		/// constants and first data loaded but second not, this returns "STEP 3/6". It returns an
		/// empty string once every stage is done.
		/// </summary>
		public string InitConditionTitle {
			get {
				if (!HaveConstDataConstants) {
					return "STEP 1/6";
				}
				if (!HaveConstDataFirst) {
					return "STEP 2/6";
				}
				if (!HaveConstDataSecond) {
					return "STEP 3/6";
				}
				if (!HaveConstDataThird) {
					return "STEP 4/6";
				}
				if (!HaveUserData) {
					return "STEP 5/6";
				}
				if(!HaveValidLocalSaveData){
					return "STEP 6/6";
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Reports the download progress of the first unfinished stage. It returns 1 when that
		/// stage's request is done or has no request object, and clamps values above 1. After all
		/// stages it reports zip extraction. For example, 30 of 120 entries gives 0.25. The float
		/// casts keep this from becoming integer division, which would give 0.
		/// </summary>
		public float InitProgress {
			get {
				if (!HaveConstDataConstants) {
					if (DataConstants.Server != null && DataConstants.Server.www != null) {
						if (DataConstants.Server.www.isDone) {
							return 1.0f;
						}
						float progress = DataConstants.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				if (!HaveConstDataFirst) {
					if (DataFirst.Server != null && DataFirst.Server.www != null) {
						if (DataFirst.Server.www.isDone) {
							return 1.0f;
						}
						float progress = DataFirst.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				if (!HaveConstDataSecond) {
					if (DataSecond.Server != null && DataSecond.Server.www != null) {
						if (DataSecond.Server.www.isDone) {
							return 1.0f;
						}
						float progress = DataSecond.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				if (!HaveConstDataThird) {
					if (DataThird.Server != null && DataThird.Server.www != null) {
						if (DataThird.Server.www.isDone) {
							return 1.0f;
						}
						float progress = DataThird.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				if (!HaveUserData) {
					if (User.Server != null && User.Server.www != null) {
						if (User.Server.www.isDone) {
							return 1.0f;
						}
						float progress = User.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				if (!HaveValidLocalSaveData) {
					if (LocalData.Server != null && LocalData.Server.www != null) {
						if (LocalData.Server.www.isDone) {
							return 1.0f;
						}
						float progress = LocalData.Server.www.progress;
						if (progress > 1.0f) {
							return 1.0f;
						}
						return progress;
					}
					return 1.0f;
				}
				float convertProgress = (float)LocalData.ExtractZipEntryCount / (float)LocalData.GetTotalEntryCount();
				if(convertProgress > 1.0f){
					return 1.0f;
				}
				return convertProgress;
			}
		}
		/// <summary>
		/// Does nothing until an object tagged BaseObject exists. Nothing here runs while
		/// SceneChangeManager reports BaseScene as the current scene.
		/// </summary>
		public override void Update() {
			if (baseObject == null) {
				return;
			}
			if (ShouldInit) {
				string currentSceneName = SceneChangeManager.Instance.GetCurrentSceneName();
				if (currentSceneName != "BaseScene") {
					// When Unity's loaded level is also not BaseScene, Init starts here directly
					// with the tutorial skipped. Otherwise the inner UI is hidden, "Mypage" is
					// stored as the redirect and BaseScene is loaded.
					if (Application.loadedLevelName != "BaseScene") {
						//テスト時
						DebugOptions setting = baseObject.GetComponent<DebugOptions>();
						setting.skipTutorial = true;// チュートリアル飛ばしSKIPしてしまう
						Constants.SKIP_TUTORIAL = true;
						// StartInit keeps Update from starting another Init coroutine every frame
						// while one is running. Init clears it on normal completion.
						if (!Singleton<G>.Instance.StartInit) {
							Singleton<G>.Instance.StartInit = true;
							StartCoroutine(Singleton<G>.Instance.Init());
						}
					} else {
						// Waiting for any scene change in progress to finish keeps this from
						// queuing a second BaseScene load.
						if (!SceneChangeManager.Instance.OnSceneChange) {
							InitSceneGo();
							Storage.Set("BaseSceneAfterLoadRedirect", "Mypage");
							StartCoroutine(SceneChangeManager.Instance.ChangeScene("BaseScene", string.Empty));
						}
					}
				}
			}
		}
		public bool StartInit { get; set;}
		public bool ShouldInit { get; set;}
		public bool ReInit { get; set;}
		/// <summary>
		/// True only inside the macOS or Windows editor.
		/// </summary>
		public bool IsDebug() {
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
				return true;
			}
			return false;
		}
		public IEnumerator Init() {
			Logger.Log("StartLoad");
			// Every data singleton is initialised before any request is made.
			Singleton<G>.Instance.Data.InitData();
			Singleton<G>.Instance.DataConstants.InitData();
			Singleton<G>.Instance.DataFirst.InitData();
			Singleton<G>.Instance.DataSecond.InitData();
			Singleton<G>.Instance.DataThird.InitData();
			Singleton<G>.Instance.User.InitData();
			// On a non-genuine build this stops before any network call. StartInit stays true, so
			// Update never restarts Init.
			if (!Application.genuine) {
				PopupArea.Instance.Show("アプリの内容が改変されています。再度インストールし直してください。", () => {
					URLOpener.OpenURL(Constants.APP_DOWNLOAD_URL);
				});
				yield break;
			}
			bool shouldDownloadData = true;
			bool shouldDownloadFirstData = true;
			bool shouldDownloadSecondData = true;
			bool shouldDownloadThirdData = true;
			bool shouldResetVersoinData = true;
			// endRequest is set only in the success branch of the callback, so the loop below
			// keeps waiting until getUrl reports success.
			bool endRequest = false;
			GetUrl getUrl = new GetUrl ();
			getUrl.Init ();
			getUrl.St.version = Constants.LATEST_VERSION;
			int jsonSizeConstants = 0;
			int jsonSizeFirst = 0;
			int jsonSizeSecond = 0;
			int jsonSizeThird = 0;
			// The callback copies the server-supplied URLs, per-stage download flags, timeout,
			// retry cap and expected JSON sizes into Urls, Constants and the locals above.
			yield return StartCoroutine(getUrl.Process((result) => {
				if (result){
					Urls.URL_BASE = getUrl.St.url;
					Urls.DATA_DOWNLOAD_URL = getUrl.St.DataDownloadUrl;
					Urls.CONSTANTS_DATA_DOWNLOAD_URL = getUrl.St.ConstantsDataDownloadUrl;
					Urls.FIRST_DATA_DOWNLOAD_URL = getUrl.St.FirstDataDownloadUrl;
					Urls.SECOND_DATA_DOWNLOAD_URL = getUrl.St.SecondDataDownloadUrl;
					Urls.THIRD_DATA_DOWNLOAD_URL = getUrl.St.ThirdDataDownloadUrl;
					Urls.STATIC_DATA_DOWNLOAD_URL = getUrl.St.StaticDownloadUrl;
                    Urls.STATIC_CONSTANTS_DATA_DOWNLOAD_URL = getUrl.St.StaticConstantsDataDownloadUrl;
                    Urls.STATIC_FIRST_DATA_DOWNLOAD_URL = getUrl.St.StaticFirstDataDownloadUrl;
					Urls.STATIC_SECOND_DATA_DOWNLOAD_URL = getUrl.St.StaticSecondDataDownloadUrl;
					Urls.STATIC_THIRD_DATA_DOWNLOAD_URL = getUrl.St.StaticThirdDataDownloadUrl;
					Urls.IS_STATIC_JSON_DOWNLOAD = getUrl.St.IsStaticJsonDownload;
					shouldDownloadData = getUrl.St.ShouldDownloadData;
					shouldDownloadFirstData = getUrl.St.ShouldDownloadFirstData;
					shouldDownloadSecondData = getUrl.St.ShouldDownloadSecondData;
					shouldDownloadThirdData = getUrl.St.ShouldDownloadThirdData;
					shouldResetVersoinData = getUrl.St.ShouldResetVersoinData;
					endRequest = true;
					JsonDataRetryCount = 0;
					Constants.TIME_OUT_COUNT = getUrl.St.TIME_OUT_COUNT;
					Constants.MAX_JSON_DATA_RETRY_COUNT = getUrl.St.MAX_JSON_DATA_RETRY_COUNT;
					jsonSizeConstants = getUrl.St.ConstJsonSize;
					jsonSizeFirst = getUrl.St.FirstJsonSize;
					jsonSizeSecond = getUrl.St.SecondJsonSize;
					jsonSizeThird = getUrl.St.ThirdJsonSize;
				}
			}));
			while (!endRequest) {
				yield return null;
			}
			// System.Version compares components numerically. For example, app "1.2.0" against
			// server "1.3.0" gives CompareTo < 0, so the update popup is shown and Init stops
			// here, leaving StartInit set.
			Version appVersion = new Version(Constants.LATEST_VERSION);
			Version serverVersion = new Version(getUrl.St.LATEST_VERSION);
			if (appVersion.CompareTo(serverVersion) < 0) {
				PopupArea.Instance.Show(C.FormatText.VERSION_UP_APPLI, () => {
					URLOpener.OpenURL(Constants.APP_DOWNLOAD_URL);
					// After opening the download URL, the same popup is passed to SetTimeout with
					// 0.5f.
					G.Instance.StartCoroutine(SetTimeout(() => {
						PopupArea.Instance.Show(C.FormatText.VERSION_UP_APPLI, null);
					}, 0.5f));
				});
				yield break;
			}
			// The URLs are set only after getUrl has filled Urls, so every later request uses the
			// server-supplied addresses. The expected sizes go to the four master-data servers.
			G.Instance.Data.Server.SetUrl(Urls.DATA_DOWNLOAD_URL);
			G.Instance.User.Server.SetUrl(Urls.GET_USER);
			G.Instance.DataConstants.Server.SetUrl(Urls.CONSTANTS_DATA_DOWNLOAD_URL);
			G.Instance.DataFirst.Server.SetUrl(Urls.FIRST_DATA_DOWNLOAD_URL);
			G.Instance.DataSecond.Server.SetUrl(Urls.SECOND_DATA_DOWNLOAD_URL);
			G.Instance.DataThird.Server.SetUrl(Urls.THIRD_DATA_DOWNLOAD_URL);
			G.Instance.DataConstants.Server.SetJsonSize(jsonSizeConstants);
			G.Instance.DataFirst.Server.SetJsonSize(jsonSizeFirst);
			G.Instance.DataSecond.Server.SetJsonSize(jsonSizeSecond);
			G.Instance.DataThird.Server.SetJsonSize(jsonSizeThird);
			// When the server asks for it, the stored versions of all four master-data sets are
			// reset and the current app version is saved.
			if (shouldResetVersoinData) {
				ResetPlayerPrefsVersionData();
				SetBeforeAppVersoin();
			}
			// Each master-data stage uses the same pattern: download or local load, then poll
			// until its Have... property is true. Poll because error callbacks retry in separate
			// coroutines started from popups, so the yielded coroutine can end before the data
			// exists.
			if (shouldDownloadData) {
				if (!HaveConstDataConstants) {
					yield return StartCoroutine(GetConstDataConstants());
				}
				while (!HaveConstDataConstants) {
					yield return null;
				}
			} else {
				if (!HaveConstDataConstants) {
					yield return StartCoroutine(GetLocalConstDataByDataType("constants"));
				}
				while (!HaveConstDataConstants) {
					yield return null;
				}
			}
			Singleton<G>.Instance.JsonDataRetryCount = 0;
			if (shouldDownloadFirstData) {
				if (!HaveConstDataFirst) {
					yield return StartCoroutine(GetConstDataFirst());
				}
				while (!HaveConstDataFirst) {
					yield return null;
				}
			} else {
				if (!HaveConstDataFirst) {
					yield return StartCoroutine(GetLocalConstDataByDataType("first"));
				}
				while (!HaveConstDataFirst) {
					yield return null;
				}
			}
			Singleton<G>.Instance.JsonDataRetryCount = 0;
			if (shouldDownloadSecondData) {
				if (!HaveConstDataSecond) {
					yield return StartCoroutine(GetConstDataSecond());
				}
				while (!HaveConstDataSecond) {
					yield return null;
				}
			} else {
				if (!HaveConstDataSecond) {
					yield return StartCoroutine(GetLocalConstDataByDataType("second"));
				}
				while (!HaveConstDataSecond) {
					yield return null;
				}
			}
			Singleton<G>.Instance.JsonDataRetryCount = 0;
			if (shouldDownloadThirdData) {
				if (!HaveConstDataThird) {
					yield return StartCoroutine(GetConstDataThird());
				}
				while (!HaveConstDataThird) {
					yield return null;
				}
			} else {
				if (!HaveConstDataThird) {
					yield return StartCoroutine(GetLocalConstDataByDataType("third"));
				}
				while (!HaveConstDataThird) {
					yield return null;
				}
			}
			Logger.Log("EndConstDataLoad");
			// User data loads only after all four master-data sets.
			if (!HaveUserData) {
				yield return StartCoroutine(GetUserData());
			}
			while (!HaveUserData) {
				yield return null;
			}
			// Reports the loaded user's id, level, friend count and stored data version to
			// analytics. It also saves the id under "UserIdKey".
			FiveRocks.SetUserId(User.St.Id);
			FiveRocks.SetUserLevel(User.St.Level);
			FiveRocks.SetUserFriendCount(User.St.FriendCount);
			FiveRocks.SetAppDataVersion(PlayerPrefs.GetInt("server_data_version", 0).ToString());
			PlayerPrefs.SetString("UserIdKey", User.St.Id);
			PlayerPrefs.Save();
			Noah.Instance.SetGUID(User.St.Id);
			if(!isSendFox){
				sendFox ();
				isSendFox = true;
			}

			Logger.Log("EndUserDataLoad");
			Logger.Log(Application.temporaryCachePath);
			// The local save archive is downloaded, validated and extracted only when
			// USE_LOCAL_DOWNLOAD_FILE is set.
			if (Constants.USE_LOCAL_DOWNLOAD_FILE) {
				Logger.Log("Start Download Local Save Data....");
				yield return StartCoroutine(GetLocalSaveData());
				while (!HaveValidLocalSaveData) {
					yield return null;
				}
				Logger.Log("EndLocalSaveDataLoad");
				yield return StartCoroutine(ExtractZipData());
				Logger.Log("EndExtractZipData");
			}
			// If ReInit was set while this run was going, a new Init starts from the top, with
			// StartInit and ShouldInit still true. Otherwise the next check time is scheduled and
			// both flags are cleared, so Update stops starting Init.
			if (ReInit) {
				ReInit = false;
				StartCoroutine(Init());
			} else{
				UpdateNextCheckDt();
				StartInit = false;
				ShouldInit = false;
			}
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			yield return null;
		}
		/// <summary>
		/// Sends the loading-start parameter and an LTV event keyed by the user id through
		/// FoxPlugin.
		/// </summary>
		void sendFox(){
			FoxPlugin.addParameter ("StartLoading", User.St.Id);
			FoxPlugin.sendLtv (2538, User.St.Id);
		}
		/// <summary>
		/// A data set counts as loaded only when its St.Id is non-null and St.Error is null. The
		/// three properties below use the same rule.
		/// </summary>
		public bool HaveConstDataConstants {
			get {
				if (DataConstants != null && DataConstants.St.Id != null && DataConstants.St.Error == null) {
					return true;
				}
				return false;
			}
		}
		public bool HaveConstDataFirst {
			get {
				if (DataFirst != null && DataFirst.St.Id != null && DataFirst.St.Error == null) {
					return true;
				}
				return false;
			}
		}
		public bool HaveConstDataSecond {
			get {
				if (DataSecond != null && DataSecond.St.Id != null && DataSecond.St.Error == null) {
					return true;
				}
				return false;
			}
		}
		public bool HaveConstDataThird {
			get {
				if (DataThird != null && DataThird.St.Id != null && DataThird.St.Error == null) {
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Returns GetVersionedJson's enumerator without starting it, so the caller must run it.
		/// Init sets Data's URL but does not call this.
		/// </summary>
		public IEnumerator GetConstData() {
			return Data.GetVersionedJson(() => {
				if (Data.St.Error != null) {
					// Error code -2 switches to the locally stored JSON. Any other error resets
					// the stored version and shows the message. Dismissing the popup clears the
					// error, increments the retry count and starts a fresh download.
					if (Data.St.Error.ErrorCode == -2)
					{
						StartCoroutine(GetLocalConstData());
					}
					else
					{
						Logger.Log(Data.St.Error.ToString());
						Data.ResetVersion();
						PopupArea.Instance.Show(Data.St.Error.Message, () => {
							Data.ResetServerError();
							Singleton<G>.Instance.JsonDataRetryCount++;
							StartCoroutine(GetConstData());
						});
					}
				}
			}, Singleton<G>.Instance.JsonDataRetryCount, Urls.STATIC_DATA_DOWNLOAD_URL);
		}
		/// <summary>
		/// Same flow as GetConstData for the constants set, falling back to
		/// GetLocalConstDataByDataType("constants") on error code -2.
		/// </summary>
		public IEnumerator GetConstDataConstants() {
			return DataConstants.GetVersionedJson(() => {
				if (DataConstants.St.Error != null) {
					if (DataConstants.St.Error.ErrorCode == -2)
					{
						StartCoroutine(GetLocalConstDataByDataType("constants"));
					}
					else
					{
						Logger.Log(DataConstants.St.Error.ToString());
						DataConstants.ResetVersion();
						PopupArea.Instance.Show(DataConstants.St.Error.Message, () => {
							DataConstants.ResetServerError();
							Singleton<G>.Instance.JsonDataRetryCount++;
							StartCoroutine(GetConstDataConstants());
						});
					}
				}
			}, Singleton<G>.Instance.JsonDataRetryCount, Urls.STATIC_CONSTANTS_DATA_DOWNLOAD_URL);
		}
		/// <summary>
		/// Same flow for the first set. It uses ResetVersionFirst and the first static URL.
		/// </summary>
		public IEnumerator GetConstDataFirst() {
			return DataFirst.GetVersionedJson(() => {
				if (DataFirst.St.Error != null) {
					if (DataFirst.St.Error.ErrorCode == -2)
					{
						StartCoroutine(GetLocalConstDataByDataType("first"));
					}
					else
					{
						Logger.Log(DataFirst.St.Error.ToString());
						DataFirst.ResetVersionFirst();
						PopupArea.Instance.Show(DataFirst.St.Error.Message, () => {
							DataFirst.ResetServerError();
							Singleton<G>.Instance.JsonDataRetryCount++;
							StartCoroutine(GetConstDataFirst());
						});
					}
				}
			}, Singleton<G>.Instance.JsonDataRetryCount, Urls.STATIC_FIRST_DATA_DOWNLOAD_URL);
		}
		/// <summary>
		/// Same flow for the second set. It uses ResetVersionSecond and the second static URL.
		/// </summary>
		public IEnumerator GetConstDataSecond() {
			return DataSecond.GetVersionedJson(() => {
				if (DataSecond.St.Error != null) {
					if (DataSecond.St.Error.ErrorCode == -2)
					{
						StartCoroutine(GetLocalConstDataByDataType("second"));
					}
					else
					{
						Logger.Log(DataSecond.St.Error.ToString());
						DataSecond.ResetVersionSecond();
						PopupArea.Instance.Show(DataSecond.St.Error.Message, () => {
							DataSecond.ResetServerError();
							Singleton<G>.Instance.JsonDataRetryCount++;
							StartCoroutine(GetConstDataSecond());
						});
					}
				}
			}, Singleton<G>.Instance.JsonDataRetryCount, Urls.STATIC_SECOND_DATA_DOWNLOAD_URL);
		}
		/// <summary>
		/// Same flow for the third set. It uses ResetVersionThird and the third static URL.
		/// </summary>
		public IEnumerator GetConstDataThird() {
			return DataThird.GetVersionedJson(() => {
				if (DataThird.St.Error != null) {
					if (DataThird.St.Error.ErrorCode == -2)
					{
						StartCoroutine(GetLocalConstDataByDataType("third"));
					}
					else
					{
						Logger.Log(DataThird.St.Error.ToString());
						DataThird.ResetVersionThird();
						PopupArea.Instance.Show(DataThird.St.Error.Message, () => {
							DataThird.ResetServerError();
							Singleton<G>.Instance.JsonDataRetryCount++;
							StartCoroutine(GetConstDataThird());
						});
					}
				}
			}, Singleton<G>.Instance.JsonDataRetryCount, Urls.STATIC_THIRD_DATA_DOWNLOAD_URL);
		}
		/// <summary>
		/// If the local load fails, the popup sends Data back to a server download. This path does
		/// not increment JsonDataRetryCount.
		/// </summary>
		public IEnumerator GetLocalConstData() {
			Logger.Log("Get Data from local");
			yield return StartCoroutine(Data.GetLocalJson(() => {
				if (Data.St.Error != null) {
					Logger.Log(Data.St.Error.ToString());
					Data.ResetVersion();
					PopupArea.Instance.Show(Data.St.Error.Message, () => {
						Data.ResetServerError();
						Singleton<G>.Instance.StartCoroutine(GetConstData());
					});
				}
			}));
		}
		/// <summary>
		/// Loads one set from local storage by name: "first", "second", "third" or "constants". Any
		/// other string loads nothing. On failure the version is reset and the popup restarts that
		/// set's server download.
		/// </summary>
		public IEnumerator GetLocalConstDataByDataType(string dataType){
			Logger.Log("Get Data from local");
			if (dataType == "first") {
				yield return StartCoroutine (DataFirst.GetLocalJson (() => {
					if (DataFirst.St.Error != null) {
						Logger.Log (DataFirst.St.Error.ToString ());
						DataFirst.ResetVersionFirst ();
						PopupArea.Instance.Show (DataFirst.St.Error.Message, () => {
							DataFirst.ResetServerError ();
							Singleton<G>.Instance.StartCoroutine (GetConstDataFirst ());
						});
					}
				}));
			} else if (dataType == "second") {
				yield return StartCoroutine (DataSecond.GetLocalJson (() => {
					if (DataSecond.St.Error != null) {
						Logger.Log (DataSecond.St.Error.ToString ());
						DataSecond.ResetVersionSecond ();
						PopupArea.Instance.Show (DataSecond.St.Error.Message, () => {
							DataSecond.ResetServerError ();
							Singleton<G>.Instance.StartCoroutine (GetConstDataSecond ());
						});
					}
				}));
			} else if (dataType == "third") {
				yield return StartCoroutine (DataThird.GetLocalJson (() => {
					if (DataThird.St.Error != null) {
						Logger.Log (DataThird.St.Error.ToString ());
						DataThird.ResetVersionThird ();
						PopupArea.Instance.Show (DataThird.St.Error.Message, () => {
							DataThird.ResetServerError ();
							Singleton<G>.Instance.StartCoroutine (GetConstDataThird ());
						});
					}
				}));
			} else if (dataType == "constants") {
				yield return StartCoroutine (DataConstants.GetLocalJson (() => {
					if (DataConstants.St.Error != null) {
						Logger.Log (DataConstants.St.Error.ToString ());
						DataConstants.ResetVersion ();
						PopupArea.Instance.Show (DataConstants.St.Error.Message, () => {
							DataConstants.ResetServerError ();
							Singleton<G>.Instance.StartCoroutine (GetConstDataConstants ());
						});
					}
				}));
			}
		}
		public bool HaveUserData {
			get {
				if (User != null && User.St.Id != null && User.St.Error == null) {
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Errors show a popup whose dismissal starts the same request again. No retry count limits
		/// the attempts.
		/// </summary>
		public IEnumerator GetUserData() {
			yield return StartCoroutine(User.GetJson(() => {
				if (User.St.Error != null) {
					Logger.Log(User.St.Error.ToString());
					PopupArea.Instance.Show(User.St.Error.Message, () => {
						User.ResetServerError();
						Singleton<G>.Instance.StartCoroutine(GetUserData());
					});
				}
			}));
		}
		/// <summary>
		/// Init polls this every frame until the downloaded archive passes validation.
		/// </summary>
		public bool HaveValidLocalSaveData {
			get {
				return LocalData.ValidateDownloadData();
			}
		}
		public IEnumerator GetLocalSaveData() {
			return LocalData.DownloadData();
		}
		public IEnumerator ExtractZipData() {
			return LocalData.ExtractZipData();
		}
		/// <summary>
		/// Regaining focus once the check interval has passed, outside BaseScene, sets ShouldInit
		/// so the next Update repeats the startup checks.
		/// </summary>
		public void OnApplicationFocus(bool focusStatus) {
			if (focusStatus && this.NextCheckDelta <= TimeSpan.Zero) {
				string currentSceneName = SceneChangeManager.Instance.GetCurrentSceneName();
				if (currentSceneName != "BaseScene") {
					ShouldInit = true;
				}
			}
		}
		/// <summary>
		/// For example, with NextCheckDt at 10:05 and the clock at 10:00 this is +5 minutes, so it
		/// is not yet due. An unset MinValue returns zero, which counts as due.
		/// </summary>
		public TimeSpan NextCheckDelta {
			get {
				if (NextCheckDt == DateTime.MinValue) {
					return TimeSpan.Zero;
				}
				return NextCheckDt - DateTime.Now;
			}
		}
		/// <summary>
		/// Called when Init finishes. For example, a MASTER_DATA_CHECK_INTERVAL_SECS of 3600 makes
		/// the next focus check due one hour later.
		/// </summary>
		public void UpdateNextCheckDt() {
			var interval = TimeSpan.FromSeconds(ConstantsStructure.Get().MASTER_DATA_CHECK_INTERVAL_SECS);
			this.NextCheckDt = DateTime.Now + interval;
		}

		/// <summary>
		/// Sets the delta to zero or below right away, so the next qualifying focus event sets
		/// ShouldInit.
		/// </summary>
		public void ResetNextCheckDt() {
			this.NextCheckDt = DateTime.Now;
		}
		/// <summary>
		/// Unity calls this on both pause and resume. The web view is closed either way, whatever
		/// the flag.
		/// </summary>
		private void OnApplicationPause(bool isPhause) {
			CloseWebViewIfShow();
		}
		public void CloseWebViewIfShow() {
			Overlayer.Instance.CloseWebView();
		}
		/// <summary>
		/// Called from Init when the server sets ShouldResetVersoinData. Data itself is not reset
		/// here.
		/// </summary>
		public void ResetPlayerPrefsVersionData(){
			Singleton<G>.Instance.DataFirst.ResetVersionFirst();
			Singleton<G>.Instance.DataSecond.ResetVersionSecond();
			Singleton<G>.Instance.DataThird.ResetVersionThird();
			Singleton<G>.Instance.DataConstants.ResetVersion();
		}
		/// <summary>
		/// Stores the running app version under "before_app_version" and writes PlayerPrefs to disk
		/// at once.
		/// </summary>
		public void SetBeforeAppVersoin(){
			PlayerPrefs.SetString("before_app_version", Constants.LATEST_VERSION);
			PlayerPrefs.Save();
		}
	}
}
