// Stand-in for the Unity engine: the engine-facing side that the start program drives (not a Unity API):
// the player loop on a stand-in clock, scene loading through a registered builder, paths and reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		sealed class PendingLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation op;
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, double>> delayedDestroys = new List<KeyValuePair<Object, double>>();
		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static bool inFrame;
		static string persistentDataPath;

		internal static int frameIndex;
		internal static double clock;
		internal static string loadedLevelName = "";
		internal static int wwwInFlight;

		/// <summary>True while a WWW request is on its way.</summary>
		public static bool WwwInFlight { get { return Volatile.Read(ref wwwInFlight) > 0; } }

		/// <summary>Seconds the stand-in clock advances each frame.</summary>
		public static float FrameStep = 1f / 30f;

		/// <summary>Called with the scene name whenever a scene is loaded.</summary>
		public static Action<string> SceneBuilder;
		internal static bool buildingScene;

		/// <summary>Scene names by build index, for loads by number.</summary>
		public static List<string> SceneList = new List<string>();

		/// <summary>Folder that Resources.Load reads text assets from.</summary>
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Debug.isDebugBuild.</summary>
		public static bool IsDebugBuild = true;

		/// <summary>Where the start program's finger is on the screen (Input.mousePosition), in pixels.</summary>
		public static Vector3 Pointer;

		/// <summary>Application.persistentDataPath; PlayerPrefs are kept in a file there.</summary>
		public static string PersistentDataPath
		{
			get
			{
				if (persistentDataPath == null)
				{
					string env = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH");
					persistentDataPath = !string.IsNullOrEmpty(env) ? env
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
				}
				return persistentDataPath;
			}
			set
			{
				persistentDataPath = value;
				PlayerPrefs.ClearCache();
			}
		}

		/// <summary>Live root objects in creation order.</summary>
		public static IEnumerable<GameObject> Roots
		{
			get { return objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null).ToArray(); }
		}

		/// <summary>One frame: Start, Update, coroutines, Invoke timers, LateUpdate, OnGUI, end-of-frame
		/// coroutines, queued destroys, scene loads; then the clock advances.</summary>
		public static void RunFrame()
		{
			inFrame = true;
			try
			{
				frameIndex++;
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (!mb.started && Runs(mb)) { mb.started = true; Lifecycle.Call(mb, "Start"); }
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.started && Runs(mb)) Lifecycle.Call(mb, "Update");
				Scheduler.Resume(false);
				Scheduler.RunInvokes();
				foreach (var pair in delayedDestroys.ToArray())
					if (clock >= pair.Value) { delayedDestroys.Remove(pair); Object.Destroy(pair.Key); }
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.started && Runs(mb)) Lifecycle.Call(mb, "LateUpdate");
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.started && Runs(mb)) Lifecycle.Call(mb, "OnGUI");
				Scheduler.Resume(true);
				FlushDestroys();
				ProcessLoads();
				behaviours.RemoveAll(mb => mb.destroyed);
				clock += FrameStep;
			}
			finally { inFrame = false; }
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.IsLiveActive;
		}

		/// <summary>Runs frames until done() or maxFrames; sleeps ~1 ms a frame while
		/// a WWW is in flight. Returns the number of frames run.</summary>
		public static int RunUntil(Func<bool> done, int maxFrames)
		{
			int n = 0;
			while (n < maxFrames && (done == null || !done()))
			{
				RunFrame();
				n++;
				if (Volatile.Read(ref wwwInFlight) > 0) Thread.Sleep(1);
			}
			return n;
		}

		/// <summary>Destroys everything, clears timers, caches and the clock (for starting the game again in one process).</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				foreach (Component c in go.components) c.destroyed = true;
				go.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			delayedDestroys.Clear();
			pendingLoads.Clear();
			Scheduler.Clear();
			PlayerPrefs.ClearCache();
			Resources.ClearCache();
			frameIndex = 0;
			clock = 0;
			loadedLevelName = "";
		}

		// ---- internal: registry ----
		internal static void Register(GameObject go) { objects.Add(go); }
		internal static void Unregister(GameObject go) { objects.Remove(go); }

		// Active, live objects in hierarchy order.
		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject root in Roots)
				foreach (Transform t in root.transform.SelfAndDescendants())
					if (!t.owner.destroyed && t.owner.activeInHierarchy) yield return t.owner;
		}

		internal static IEnumerable<Object> FindObjectsOfType(Type type)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		// ---- internal: destruction ----
		internal static void QueueDestroy(Object obj) { destroyQueue.Add(obj); }

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			delayedDestroys.Add(new KeyValuePair<Object, double>(obj, clock + delay));
		}


		static void FlushDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in batch) Lifecycle.DestroyNow(o);
			}
		}

		// ---- internal: scenes ----
		internal static void RequestLoad(string name, bool additive, AsyncOperation op)
		{
			pendingLoads.Add(new PendingLoad { name = name, additive = additive, op = op });
			if (op == null && !inFrame) ProcessLoads();
		}

		static void ProcessLoads()
		{
			foreach (PendingLoad load in pendingLoads.ToArray())
			{
				if (load.op != null)
				{
					if (load.op.progress < 0.9f) load.op.progress = Math.Min(0.9f, load.op.progress + 0.3f);
					if (load.op.progress < 0.9f || !load.op.allowSceneActivation) continue;
				}
				pendingLoads.Remove(load);
				FlushDestroys();
				if (!load.additive)
				{
					foreach (GameObject root in Roots)
						if (!root.dontDestroyOnLoad) Lifecycle.DestroyNow(root);
					loadedLevelName = load.name;
				}
				buildingScene = true;
				try { if (SceneBuilder != null) SceneBuilder(load.name); }
				finally { buildingScene = false; }
				if (load.op != null) { load.op.progress = 1f; load.op.isDone = true; }
			}
		}
	}
}
