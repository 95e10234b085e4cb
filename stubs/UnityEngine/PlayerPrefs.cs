// Stand-in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under EngineHost.PersistentDataPath,
// read on first use and written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(FilePath)))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						JsonProperty entry = default;
						foreach (JsonProperty e in p.Value.EnumerateObject()) entry = e;
						if (entry.Name == "int") values[p.Name] = entry.Value.GetInt32();
						else if (entry.Name == "float") values[p.Name] = entry.Value.GetSingle();
						else if (entry.Name == "string") values[p.Name] = entry.Value.GetString();
					}
				}
				return values;
			}
		}

		static void Write()
		{
			Directory.CreateDirectory(EngineHost.PersistentDataPath);
			using (var stream = new MemoryStream())
			{
				using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					w.WriteStartObject();
					foreach (KeyValuePair<string, object> pair in Values)
					{
						w.WriteStartObject(pair.Key);
						if (pair.Value is int i) w.WriteNumber("int", i);
						else if (pair.Value is float f) w.WriteNumber("float", f);
						else w.WriteString("string", (string)pair.Value);
						w.WriteEndObject();
					}
					w.WriteEndObject();
				}
				File.WriteAllBytes(FilePath, stream.ToArray());
			}
		}

		static void Set(string key, object value)
		{
			lock (gate) { Values[key] = value; Write(); }
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate) { return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

		public static bool HasKey(string key)
		{
			lock (gate) { return Values.ContainsKey(key); }
		}

		public static void DeleteKey(string key)
		{
			lock (gate) { if (Values.Remove(key)) Write(); }
		}

		public static void DeleteAll()
		{
			lock (gate) { Values.Clear(); Write(); }
		}

		public static void Save()
		{
			lock (gate) { Write(); }
		}

		internal static void ClearCache()
		{
			lock (gate) { values = null; }
		}
	}
}
