// Stand-in for the Unity engine: AssetBundle. Its assets are blank placeholders: a bundle whose bytes are
// audio (RIFF/WAVE, Ogg, ID3 or an MP3 frame) holds a silent AudioClip, any other a blank Texture2D.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly Type kind;
		readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		internal AssetBundle(byte[] content, string name)
		{
			this.name = name ?? "";
			kind = IsAudio(content) ? typeof(AudioClip) : typeof(Texture2D);
		}

		static bool IsAudio(byte[] b)
		{
			if (b.Length >= 12 && b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'A' && b[10] == 'V' && b[11] == 'E') return true;
			if (b.Length >= 4 && b[0] == 'O' && b[1] == 'g' && b[2] == 'g' && b[3] == 'S') return true;
			if (b.Length >= 3 && b[0] == 'I' && b[1] == 'D' && b[2] == '3') return true;
			return b.Length >= 2 && b[0] == 0xFF && (b[1] & 0xE0) == 0xE0;
		}

		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path)) return null;
			return new AssetBundle(File.ReadAllBytes(path), Path.GetFileName(path));
		}

		public Object mainAsset { get { return Load(name); } }

		public Object Load(string name)
		{
			if (destroyed) return null;
			if (!assets.TryGetValue(name, out Object asset)) assets[name] = asset = Lifecycle.CreateAsset(kind, name);
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in assets.Values)
					if (asset != null) Lifecycle.DestroyNow(asset);
			assets.Clear();
			destroyed = true;
		}
	}
}
