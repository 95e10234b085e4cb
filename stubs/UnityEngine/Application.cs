// Stand-in for the Unity engine: Application (paths, platform, scene loads, URLs, log callback) and AsyncOperation.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback logCallback;

		/// <summary>Raised for every log message, besides the one RegisterLogCallback handler.</summary>
		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers != null) handlers(condition, stackTrace, type);
		}

		public static string persistentDataPath
		{
			get
			{
				string path = EngineHost.PersistentDataPath;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(EngineHost.PersistentDataPath, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }

		/// <summary>
		/// This stub always returns Android, whatever the host is. Unity reports the platform the
		/// game is actually running on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static bool isPlaying { get { return true; } }

		// Whether the app was altered after it was built; this build runs as it was built.
		public static bool genuine { get { return true; } }

		public static string loadedLevelName { get { return EngineHost.loadedLevelName; } }

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		/// <summary>
		/// This stub only prints the address and opens nothing. Unity hands the address to the
		/// system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL: " + url); }

		public static void LoadLevel(string name) { EngineHost.RequestLoad(name, false, null); }
		public static void LoadLevel(int index) { LoadLevel(SceneName(index)); }
		public static void LoadLevelAdditive(string name) { EngineHost.RequestLoad(name, true, null); }

		public static AsyncOperation LoadLevelAsync(string name) { return LoadAsync(name, false); }
		public static AsyncOperation LoadLevelAsync(int index) { return LoadAsync(SceneName(index), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return LoadAsync(name, true); }

		static AsyncOperation LoadAsync(string name, bool additive)
		{
			var op = new AsyncOperation();
			EngineHost.RequestLoad(name, additive, op);
			return op;
		}

		internal static string SceneName(int index)
		{
			if (index < 0 || index >= EngineHost.SceneList.Count)
				throw new ArgumentException("Scene index " + index + " is not in the scene list (EngineHost.SceneList).");
			return EngineHost.SceneList[index];
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}
}
