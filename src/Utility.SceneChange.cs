/*
 * Starts a scene change through the shared SceneChangeManager. When GotoBeforeScene is set it goes
 * back to the most recent logged scene, and otherwise to StepSceneName. If neither gives a
 * non-empty name, nothing happens.
 */
using C;
using UnityEngine;
using Utility;
using Object = UnityEngine.Object;

public class SceneChange : drataLorBehaviour
{
    public string StepSceneName;
    public bool GotoBeforeScene; //戻るシーンかどうか
    public string BlackOutType;

    public void SceneChangeLoad()
    {
        string changeSceneName = null;
        if (GotoBeforeScene) {
            changeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
        }

        if (changeSceneName == null) {
            changeSceneName = StepSceneName;
        }

        if (changeSceneName != null && changeSceneName != string.Empty) {
            StartCoroutine(SceneChangeManager.Instance.ChangeScene(changeSceneName, BlackOutType));
        }
    }
}
