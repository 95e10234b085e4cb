// Stand-in for the Unity engine: the asset kinds the game handles (textures, shaders, materials,
// audio and animation clips). Nothing is drawn or heard; textures keep their pixels in memory.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		readonly int m_Width;
		readonly int m_Height;
		Color[] m_Pixels;

		// Blank placeholder texture.
		internal Texture2D() : this(1, 1) { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		public override int width { get { return m_Width; } set { throw new Exception("Texture2D width cannot be changed"); } }
		public override int height { get { return m_Height; } set { throw new Exception("Texture2D height cannot be changed"); } }
		public TextureFormat format { get; private set; }

		Color[] Pixels
		{
			get { return m_Pixels ?? (m_Pixels = new Color[m_Width * m_Height]); }
		}

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0) return Color.clear;
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			Pixels[y * m_Width + x] = Store(color);
		}

		// Reads from the screen, which this stand-in never draws: the area reads as opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>
		/// Empty in this stub, and pixels set here are read back directly. Unity's Apply uploads
		/// the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		// Formats without alpha keep alpha at 1, as the engine does.
		Color Store(Color c)
		{
			if (format == TextureFormat.RGB24) c.a = 1f;
			else if (format == TextureFormat.Alpha8) c = new Color(1f, 1f, 1f, c.a);
			return c;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		internal Shader() { }

		// Render queue from the shader's kind: transparent shaders draw after opaque ones.
		public int renderQueue
		{
			// Unity takes the queue from the shader's own Queue tag. This stub reads only the
			// name, so "Unlit/Transparent" gives 3000 and any name without "Transparent" gives
			// 2000.
			get { return name.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0 ? 3000 : 2000; }
		}

		/// <summary>
		/// Unity's Shader.Find gives null for an unknown name. This stub makes and caches a shader
		/// for any non-empty name instead.
		/// </summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader { name = name };
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		int m_RenderQueue = -1;

		// Blank placeholder material.
		internal Material() { }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_RenderQueue = source.m_RenderQueue;
			foreach (KeyValuePair<string, Texture> p in source.m_Textures) m_Textures[p.Key] = p.Value;
			foreach (KeyValuePair<string, Color> p in source.m_Colors) m_Colors[p.Key] = p.Value;
			foreach (KeyValuePair<string, float> p in source.m_Floats) m_Floats[p.Key] = p.Value;
		}

		public Shader shader { get; set; }

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		// -1 means "the shader's queue", as in the engine.
		public int renderQueue
		{
			get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); }
			set { m_RenderQueue = value; }
		}

		public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_Textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; }

		public Color GetColor(string propertyName)
		{
			Color c;
			return m_Colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float f;
			return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
		}
	}

	// A silent clip: no samples, so it lasts no time at all.
	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		public float length { get { return 0f; } }
	}

	public sealed class AnimationClip : Object
	{
		public AnimationClip() { }

		/// <summary>
		/// Always 0 in this stub, unlike Unity, which gives the clip's length in seconds.
		/// </summary>
		public float length { get { return 0f; } }
	}
}
