// Stand-in for the Unity engine: UnityEngine.SceneManagement.SceneManager (scene loads through EngineHost.SceneBuilder).
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { EngineHost.RequestLoad(sceneName, false, null); }
	}
}
