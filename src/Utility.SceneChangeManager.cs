/*
 * Runs each scene transition as one coroutine and finishes it from Update. ChangeScene blocks
 * re-entry with OnSceneChange, waits for pending asset-bundle requests and for any
 * BeforeSceneChange handler, and may redirect to the tutorial's scene. It then shows a loading
 * screen, records the scene being left in two capped back-logs, tears down the old UI roots and
 * starts an additive async load. Update later clears OnSceneChange, chooses the scene BGM through
 * SoundManager and hides the loading screen. The Android back key uses the same path, and its flag
 * keeps back navigations out of the Android log.
 */
using C;
using C.TutorialV2;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using Utility;
using Object = UnityEngine.Object;

public class SceneChangeManager : drataLorBehaviour
{
    protected static SceneChangeManager instance;

    /// <summary>
    /// Found lazily by searching the loaded objects and then cached; when none exists the error is
    /// logged and null is returned.
    /// </summary>
    public static SceneChangeManager Instance
    {
        get
        {
            if (instance == null) {
                instance = (SceneChangeManager) FindObjectOfType(typeof (SceneChangeManager));
                if (instance == null) {
                    Logger.LogError("SceneChangeManager Instance Error");
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// True while the shared storage holds any value under "IsSceneOfRaid"; Update removes that key
    /// when a scene outside the raid BGM list finishes loading.
    /// </summary>
    public bool IsSceneOfRaid {
        get { return Singleton<G>.Instance.Storage.Get("IsSceneOfRaid") != null; }
    }

    /// <summary>
    /// Set to the target name as soon as ChangeScene starts the load, so during a load it already
    /// names the incoming scene.
    /// </summary>
    public string CurrentSceneName;
    /// <summary>
    /// Newest-first list of scenes that were left, capped at 10 by SetBeforeSceneName and popped
    /// from the front by GetBeforeSceneName.
    /// </summary>
    public List<string> SceneChangeLog { get; set; }
    /// <summary>
    /// The same newest-first, 10-entry log kept for the Android back key; entries are skipped while
    /// a back press is running or while the current scene blocks the back key.
    /// </summary>
    public List<string> AndSceneChangeLog { get; set; }
    /// <summary>
    /// Transition guard: ChangeScene sets it and returns at once if it is already set; Update
    /// clears it when the load completes.
    /// </summary>
    public bool OnSceneChange;
    /// <summary>
    /// Cleared before BeforeSceneChange is sent; a receiver may set it to hold the transition until
    /// the receiver clears it again.
    /// </summary>
    public bool OnBeforeSceneChange;
    /// <summary>
    /// Pending additive load; Update polls it and sets it back to null once it is done.
    /// </summary>
    private AsyncOperation async;
    private string blackoutType;
    /// <summary>
    /// True from an Android back press until its coroutine ends; AndSetBeforeSceneName logs nothing
    /// while it is set.
    /// </summary>
    private bool AndBackBtnFlg;

    private static Dictionary<string, int> brx;
    private static Dictionary<string, int> bry;

    private void Awake()
    {
        SceneChangeLog = new List<string>();
        AndSceneChangeLog = new List<string>();
        OnSceneChange = false;
    }

    private void Start()
    {
        // Seeds the name from the scene loaded at startup; after that, only ChangeScene changes
        // it.
        CurrentSceneName = Application.loadedLevelName;
    }

    /// <summary>
    /// 戻るシーンに変更する
    /// ログがなければそのまま
    /// </summary>
    public override IEnumerator ChangeSceneBefore(string blackoutType = "default")
    {
        // GetBeforeSceneName pops the entry, so each call goes one step further back; with an
        // empty log this yields once and changes nothing.
        var sceneName = GetBeforeSceneName();
        if (sceneName == null) yield return null;
        else yield return ChangeScene(sceneName, blackoutType);
    }

    public override IEnumerator ChangeScene(string stepSceneName, string blackoutType = "")
    {
        // A second call while a change is running returns at once without queuing, so its target
        // is dropped.
        if (OnSceneChange) yield break;
        OnSceneChange = true;

        // Checked once per frame until every pending asset-bundle request has finished.
        while (Singleton<G>.Instance.AbRequestCount > 0) {
            yield return null;
        }

        OnBeforeSceneChange = false;
        // SendMessage runs BeforeSceneChange synchronously on the object tagged SceneController,
        // so a handler that sets OnBeforeSceneChange makes the loop below wait; with no receiver
        // there is no wait.
        var sceneController = GameObject.FindWithTag("SceneController");
        if (sceneController != null) {
            sceneController.SendMessage("BeforeSceneChange", stepSceneName, SendMessageOptions.DontRequireReceiver);
        }

        while (OnBeforeSceneChange) {
            yield return null;
        }


        // チュートリアル中
        if (GetCurrentSceneName() != "BaseScene" && stepSceneName != "BaseScene" && !Singleton<G>.Instance.User.St.EndTutorial && !Constants.SKIP_TUTORIAL) {
            // ステップアップ
            TutorialV2Controller.Instance.StepUp();
            TutorialV2Controller.Instance.ProcessBeforeChangeScene();

            Logger.Log("curent tutorial step : " + TutorialV2Controller.Instance.CurrentStep.Index);
            // While the tutorial is unfinished and neither the current nor the requested scene is
            // BaseScene, the requested target is ignored and replaced by the scene of the step
            // reached after StepUp.
            stepSceneName = TutorialV2Controller.Instance.CurrentStep.SceneName;
        }

        // Tip scenes always get the tips screen, overriding whatever blackoutType the caller
        // passed.
        if (IsShowTipsScene(stepSceneName)) {
            blackoutType = "showTips";
        }

        // ブラックアウト処理
        switch (blackoutType) {
            // Any type other than these three, including the empty default, shows no loading
            // screen.
            case "showIcon":
                BlackOut.Instance.StartNowLoadingWithIcon();
                break;

            // tips見れるタイプ
            case "showTips":
                var tipsArgs = new List<string>();
                // Present only when a quest stage is stored; it decides both the tip key and
                // whether the raid tips view is used.
                var stageLog = Singleton<G>.Instance.Storage.Get<QuestStageLogStructure>("QuestStageLog");

                switch (stepSceneName) {
                    case "NewQuestBattle":
                    case "TutorialBattle":
                        var tipsParams = string.Empty;
                        var viewSceneName = stepSceneName;

                        var storageManager = new LocalStorageManager();
                        // Tip parameter priority: the stage's quest key, else "Tutorial-N" from
                        // local storage, else empty; for example, a stored index of 3 gives
                        // "Tutorial-3".
                        if (stageLog != null) {
                            tipsParams = stageLog.QuestKey;
                        } else if (storageManager.HasValue("CurrentTutorial2Index")) {
                            tipsParams = string.Format("Tutorial-{0}", storageManager.Get<int>("CurrentTutorial2Index"));
                        }
                        if (stepSceneName == "TutorialBattle") {
                            viewSceneName = "NewQuestBattle";
                        }
                        // A raid stage overrides the view name, so raid stages show raid tips even
                        // though the scene being loaded is one of the two battle scenes.
                        if (stageLog != null && !string.IsNullOrEmpty(stageLog.RaidBbKey)) {
                            viewSceneName = "RaidQuestBattle";
                        }

                        // matomari追加の都合上、複雑な判定分けになっているので、このように
                        tipsArgs = new List<string> {
                            viewSceneName,
                            tipsParams
                        };
                        break;
                    case "Story":
                        // For Story the tip key is the selected story id read from storage; for
                        // any other scene the tips list stays empty.
                        var storyKey = (string) Singleton<G>.Instance.Storage.Get("StoryCurrentSelectId");
                        tipsArgs = new List<string> {stepSceneName, storyKey};
                        break;
                }

                BlackOut.Instance.StartNowLoadingWithTips(tipsArgs);
                // The tips path waits an extra half second, so 0.7 s pass in total with the wait
                // below before the old scene is torn down.
                yield return new WaitForSeconds(0.5f);
                break;

            case "default":
                BlackOut.Instance.StartNowLoading();
                break;
        }

        yield return new WaitForSeconds(0.2f);
        Singleton<G>.Instance.ClearBundleCache();

        /// 現シーンログ済ませてから、シーン切り替えたい
        var currentSceneName = GetCurrentSceneName();
        // The scene being left is pushed to both back-logs before CurrentSceneName changes; doing
        // it later would log the incoming scene instead.
        if (!string.IsNullOrEmpty(currentSceneName)) {
            SetBeforeSceneName(currentSceneName);
            AndSetBeforeSceneName(currentSceneName);
        }

        // ヘッダーフッターをもとに戻す
        var header = GameObject.FindWithTag("Header");
        // A running iTween on the header is removed first, so it cannot move the header away from
        // the position reset next.
        if (header.gameObject.GetComponent<iTween>() != null) Destroy(header.gameObject.GetComponent<iTween>());
        header.transform.localPosition = new Vector3(0f, 0f, -100f);
        GameObject.FindWithTag("Footer").transform.localPosition = new Vector3(0f, 0f, -300f);
        // The load below is additive, so the previous scene's UI only goes away because these
        // tagged roots are destroyed here.
        destroyUIRoot();
        destroyUIRootSave();

        CurrentSceneName = stepSceneName;

        // analytics
        FiveRocksUnity.FiveRocks.TrackEvent("基本機能", "シーンアクセス", stepSceneName, null, 0L);

        // The coroutine ends right after starting the load; Update detects completion by polling,
        // and OnSceneChange stays set until then.
        async = Application.LoadLevelAdditiveAsync(stepSceneName);
    }

    public override void Update()
    {
        // On Android each Escape press starts a back navigation; the coroutine itself decides
        // whether back is allowed.
        if (Application.platform == RuntimePlatform.Android) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                AndBackBtnFlg = true;
                StartCoroutine(AndroidTapBackBtn());
            }
        }

        // シーン切り替え中でない場合は何もしない
        if (!OnSceneChange) return;
        // 非同期ロードをやってないならば何もしない
        if (async == null) return;
        // 非同期オペレーションが終わってない場合は何もしない
        if (!async.isDone) return;

        Logger.Log("current scene : " + CurrentSceneName);

        // Clearing the guard here is what lets the next ChangeScene run.
        OnSceneChange = false;
        async = null;


        // SoundManagerに変更をかける
        if (isRaidBGMScene(CurrentSceneName)) {
            var bgmName = GetRaidSceneBGMName(CurrentSceneName);
            SoundManager.Instance.ChangeSceneBGM(bgmName);
        } else {
            Singleton<G>.Instance.Storage.Remove("IsSceneOfRaid");
            SoundManager.Instance.SetSceneBGM(CurrentSceneName);
        }

        // For tip scenes, Update leaves the loading screen showing.
        if (!IsShowTipsScene(CurrentSceneName)) {
            BlackOut.Instance.EndNowLoading();
        }
    }

    /// <summary>
    ///Android用戻るボタン   
    /// </summary>
    private IEnumerator AndroidTapBackBtn()
    {
        if (AndroidAvailableBackBtn()) {
            var beforeSceneName = AndGetBeforeSceneName();
            var currentSceneName = GetCurrentSceneName();
            // The popped Android log entry is overwritten: back goes to Mypage, or to BaseScene
            // when already on Mypage, while the pop still shortens the log.
            beforeSceneName = "Mypage";
            if (currentSceneName.Equals("Mypage")) {
                beforeSceneName = "BaseScene";
            }

            PopupArea.Instance.Close();
            yield return StartCoroutine(ChangeScene(beforeSceneName, "default"));
        } // if

        // The flag is cleared only after ChangeScene has finished, so the scene left by this back
        // navigation was not added to the Android log.
        yield return StartCoroutine(resetAndBackBtnFlg());
    }

    private IEnumerator resetAndBackBtnFlg()
    {
        AndBackBtnFlg = false;
        yield return null;
    }

    private bool AndroidAvailableBackBtn()
    {
        var currentSceneName = GetCurrentSceneName();
        var ret = true;

        // Back is refused while tips are shown or while either connection indicator under the
        // parent object is active.
        if (BlackOut.Instance.Tips.activeSelf == true) {
            return false;
        }
        if (gameObject.transform.parent.FindChild("ConnectingAssetBundle").gameObject.activeSelf) {
            return false;
        }
        if (gameObject.transform.parent.FindChild("OverLayer/MiniConnect").gameObject.activeSelf) {
            return false;
        }

        // Scenes in this list, and any whose name contains "Tutorial", block the back key; this
        // also keeps them out of the Android log.
        if (currentSceneName.Equals("NewQuestBattle") || currentSceneName.Equals("GachaDo") ||
            currentSceneName.Equals("Newcomer") || currentSceneName.Equals("Story") ||
            currentSceneName.Equals("QuestConfirm") || currentSceneName.Equals("QuestResult") ||
            currentSceneName.Equals("UcardUnion") || currentSceneName.Equals("UcardUnion2") ||
            currentSceneName.Equals("UcardUnionEvo") || currentSceneName.Equals("InfoUser") ||
            currentSceneName.Equals("InfoSerialNumber") || currentSceneName.Equals("InfoDataPublish") ||
            currentSceneName.Equals("InfoDataTakeover") || currentSceneName.Equals("FriendSearch") ||
            currentSceneName.Equals("RaidBossResult") || currentSceneName.Contains("Tutorial")) {
            ret = false;
        }

        return ret;
    }

    public string GetRaidSceneBGMName(string sceneName)
    {
        var sceneInfo = SceneInfoStructure.Get(sceneName);
        // Outside raid mode, or for a non-raid scene, this returns the scene's configured BGM, or
        // empty when the scene has no entry.
        if (!isRaidBGMScene(sceneName)) {
            return sceneInfo != null ? sceneInfo.BGM : string.Empty;
        }

        var bgm = string.Empty;

        // Raid menus share ArenaMenu and the battle uses ArenaBattle; RaidBossResult picks
        // QuestResult on a clear and ArenaBattle otherwise, and stays empty when no result is
        // stored.
        switch (sceneName) {
            case "QuestHelper":
            case "QuestConfirm":
            case "FriendShow":
            case "UcardOrganize":
            case "UcardRaidOrganize":
            case "UItemOrganize":
                bgm = "ArenaMenu";
                break;
            case "NewQuestBattle":
                bgm = "ArenaBattle";
                break;
            // クエスト終了したか
            case "RaidBossResult":
                var questResultStruct = Singleton<G>.Instance.Storage.Get("QuestResultStructure") as QuestResultLogStructure;
                if (questResultStruct != null) {
                    if (questResultStruct.StageClear) {
                        bgm = "QuestResult";
                    } else {
                        bgm = "ArenaBattle";
                    }
                }
                break;
        }

        // The raid name is used only if some scene lists it as BGM; otherwise the scene's own
        // entry applies; a scene with no entry keeps the current BGM, as SetSceneBGM does.
        var bgmInfoList = SceneInfoStructure.All();
        // For example, a cleared raid at RaidBossResult gives "QuestResult", which is returned
        // only if some SceneInfo entry lists that BGM.
        foreach (var bgmInfo in bgmInfoList) {
            if (bgm == bgmInfo.BGM) {
                return bgm;
            }
        }
        return sceneInfo != null ? sceneInfo.BGM : SoundManager.Instance.GetCurrentBGM();
    }

    private bool isRaidBGMScene(string sceneName)
    {
        // Requires the raid flag in storage; outside raid mode the same scene names are not raid
        // BGM scenes.
        if (IsSceneOfRaid) {
            var raidBgmSceneList = new List<string> { "QuestHelper", "QuestConfirm", "NewQuestBattle", "RaidBossResult", "FriendShow", "UcardOrganize", "UcardRaidOrganize", "UItemOrganize" };
            if (raidBgmSceneList.Contains(sceneName)) return true;
        }
        return false;
    }

    private bool IsShowTipsScene(string sceneName)
    {
        if (sceneName == "NewQuestBattle" || sceneName == "Story" || sceneName == "TutorialBattle") {
            return true;
        }
        return false;
    }

    private void destroyUIRoot()
    {
        var uiRoot = GameObject.FindWithTag("UIRoot");
        if (uiRoot != null) Destroy(uiRoot);
    }

    //Android用
    private void destroyUIRootSave()
    {
        var uiRootSave = GameObject.FindWithTag("UIRootSave");
        if (uiRootSave != null) Destroy(uiRootSave);
    }

    public string GetCurrentSceneName()
    {
        return CurrentSceneName;
    }

    public void SetBeforeSceneName(string sceneName)
    {
        // Newest first: pushing A and then B gives [B, A]; an 11th push drops the oldest entry.
        SceneChangeLog.Insert(0, sceneName);
        if (SceneChangeLog.Count > 10) {
            SceneChangeLog = SceneChangeLog.GetRange(0, 10);
        }
    }

    public void AndSetBeforeSceneName(string sceneName)
    {
        if (AndBackBtnFlg) return;
        if (!AndroidAvailableBackBtn()) return;

        AndSceneChangeLog.Insert(0, sceneName);
        if (AndSceneChangeLog.Count > 10) {
            AndSceneChangeLog = AndSceneChangeLog.GetRange(0, 10);
        }
    }

    public string GetBeforeSceneName()
    {
        if (SceneChangeLog.Count == 0) {
            return null;
        }
        var sceneName = SceneChangeLog[0];
        // Popping removes the entry, so each name is returned once; an empty log returns null,
        // which SceneChange treats as having no previous scene.
        SceneChangeLog = SceneChangeLog.GetRange(1, SceneChangeLog.Count - 1);
        return sceneName;
    }

    public string AndGetBeforeSceneName()
    {
        if (AndSceneChangeLog.Count == 0) {
            return null;
        }
        var sceneName = AndSceneChangeLog[0];
        AndSceneChangeLog = AndSceneChangeLog.GetRange(1, AndSceneChangeLog.Count - 1);
        return sceneName;
    }

    public bool CheckSubTutorialBeginEndProcess()
    {
        // Reads the stored value and casts it to bool; an absent key gives false.
        if (Singleton<G>.Instance.Storage.Get("SubTutorialBeginEndProcess") != null) {
            return (bool)Singleton<G>.Instance.Storage.Get("SubTutorialBeginEndProcess");
        }
        return false;
    }
}
