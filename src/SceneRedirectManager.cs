/// <summary>
/// イベント、ガチャ画面からゲーム中画面にリダイレクトするクラス
/// </summary>
public class SceneRedirectManager
{
    public void SetToEventScene()
    {
        // Only stores a flag; changing the scene is a separate call to RedirectToScene.
        SetStorageData("ShowEventQuestButton", true);
    }

    public void SetToGachaScene(string key)
    {
        SetStorageData("SelectedGachaKey", key);
    }

    public void SetStorageData(string key, object val)
    {
        // Puts the value under the key in the Storage of the Utility.G singleton. Both setters
        // above go through here.
        Utility.Singleton<Utility.G>.Instance.Storage.Set(key, val);
    }

    public void RedirectToScene(string sceneName)
    {
        // ChangeScene is run as a coroutine on the singleton, since this class is not a
        // MonoBehaviour and cannot start one itself.
        Utility.Singleton<Utility.G>.Instance.StartCoroutine(Utility.Singleton<Utility.G>.Instance.ChangeScene(sceneName, string.Empty));
    }
}
