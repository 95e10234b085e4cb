// Stand-in for the Unity engine: Time, read from the stand-in clock that EngineHost advances a fixed step a frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)EngineHost.clock; } }

		public static float deltaTime { get { return EngineHost.FrameStep; } }

		// The stand-in clock too, so that waits measured with it are as exact as the frames.
		public static float realtimeSinceStartup { get { return (float)EngineHost.clock; } }
	}
}
