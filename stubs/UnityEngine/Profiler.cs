// Stand-in for the Unity engine: Profiler, here only the memory size of loaded objects.
namespace UnityEngine
{
	public static class Profiler
	{
		// Textures count their pixel bytes; other objects hold no native memory here.
		public static int GetRuntimeMemorySize(Object o)
		{
			Texture2D tex = o as Texture2D;
			if (tex == null) return 0;
			int bytesPerPixel;
			switch (tex.format)
			{
				case TextureFormat.Alpha8: bytesPerPixel = 1; break;
				case TextureFormat.ARGB4444: bytesPerPixel = 2; break;
				case TextureFormat.RGB24: bytesPerPixel = 3; break;
				default: bytesPerPixel = 4; break;
			}
			return tex.width * tex.height * bytesPerPixel;
		}
	}
}
