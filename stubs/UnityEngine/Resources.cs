// Stand-in for the Unity engine: Resources and TextAsset. Text assets are files under EngineHost.ResourcesPath
// (any extension); other asset kinds come back as blank placeholders, prefabs as placeholder objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Loads are cached per path and requested type. Unity returns null when a path holds no asset,
	/// which here happens for text only when no file matches.
	/// </summary>
	public class TextAsset : Object
	{
		readonly byte[] content;

		internal TextAsset(byte[] content) { this.content = content; }

		public string text { get { return Encoding.UTF8.GetString(content); } }
		public byte[] bytes { get { return content; } }

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached) return cached;
			Object asset = Make(path, systemTypeInstance);
			if (asset != null) loaded[(path, systemTypeInstance)] = asset;
			return asset;
		}

		static Object Make(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(Object) || type == typeof(TextAsset))
			{
				string file = FindFile(path);
				if (file == null) return null;
				return new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var prefab = new GameObject(name, null, true, true, 0);
				return type == typeof(GameObject) ? prefab : (Object)prefab.GetComponent(type);
			}
			return type.IsAbstract ? null : Lifecycle.CreateAsset(type, name);
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(EngineHost.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full), stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			return Directory.EnumerateFiles(dir)
				.Where(f => Path.GetFileName(f) == stem || Path.GetFileNameWithoutExtension(f) == stem)
				.OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			foreach (var key in loaded.Where(p => !p.Value).Select(p => p.Key).ToList()) loaded.Remove(key);
			// Unity finishes this over later frames; here it is done on return.
			return new AsyncOperation { isDone = true, progress = 1f };
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) loaded.Remove(key);
		}

		internal static void ClearCache() { loaded.Clear(); }
	}
}
