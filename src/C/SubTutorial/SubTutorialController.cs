/*
 * Decides on scene start whether a sub-tutorial should play and, if so, attaches and launches the
 * matching story component. AfterInit checks the tutorial state and the Settings lookup. It then
 * adds the story class named by the current Setting, hands it the UI references and this
 * controller, and starts its coroutines. The story later calls ResetLimitedFlags through its
 * finish action to hide the tutorial UI and fire an optional callback. The Settings object is
 * cached here and is shared with the story, so both read the same current entry.
 */
using UnityEngine;
using Models;
using Utility;

namespace C.SubTutorial
{
    /// \[en] SubTutorialの管理をするコントローラ [/en]
    /// \[ja] SubTutorialの管理をするコントローラ [/ja]
    public class SubTutorialController : drataLorSceneBehaviour
    {
        #region Instance Variables
        // サブチュートリアル中
        private bool isSubTutorial = false;

        // リストのインデックス
        private int _currentSubTutorialIndex;
        /// <summary>
        /// Built on first read of SubTutorialSettings, or replaced by
        /// ForceSettingSubTutorialSettings; never rebuilt otherwise.
        /// </summary>
        private Settings _SubTutorialSettings;

        // デバッグ表示
        public bool DebugResetSubTutorial = false;  // サブチュートリアル終わっていても再開するかどうか

        // GameObjects
        public GameObject UIRoot;
        public GameObject UIParts;
        public GameObject MessageWindow;
        public GameObject SkipBtn;
        public GameObject NoSkipBtnObj;
        public GameObject StoryPopupArea;
        public GameObject NoTapShield;
        public GameObject MiniRineMessageWindow;
        public GameObject EmoticonPrefab;
        public GameObject SpriteAnimationPrefab;
        public GameObject Arrow;
        public GameObject RainbowStone;
        public bool NoNoTapShield = false;
        public bool NoMessageWin = false;
        public bool NoSkipBtn = false;

        // コールバック
        private string EndCallbackFunc = string.Empty;
        /// <summary>
        /// Paired with EndCallbackFunc; both are set by SetSubTutorialFinishFunction and read in
        /// ResetLimitedFlags.
        /// </summary>
        private GameObject CallbackGameObject = null;

        // update flg
        private bool isForceSetting = false;

        // スポットマスク
        public GameObject SpotMask;
        public GameObject MaskedSpot;
        #endregion

        #region Private Properties
        public User user
        {
            get { return Utility.Singleton<G>.Instance.User; }
        }

        private GameObject _SceneController = null;
        /// <summary>
        /// Looked up by tag on first access and cached. While no tagged object exists, the search
        /// repeats on every access.
        /// </summary>
        public GameObject SceneController
        {
            get
            {
                if (_SceneController == null)
                {
                    _SceneController = GameObject.FindWithTag("SceneController");
                }
                return _SceneController;
            }
        }
        #endregion

        #region Private Methods
        // デバックで飛ばしたいサブチュートリアルの番号を設定できる機能
        private int getDebugTutorialSettingListIndex()
        {
            if (isForceSetting)
            {
                return 999;
            }

            return 999;
        }

        /// <summary>
        /// Replaces any cached lookup with one that ignores completed keys, so the scene's first
        /// listed entry plays even if finished. It must run before AfterInit to change which story
        /// starts.
        /// </summary>
        public void ForceSettingSubTutorialSettings(string TmpSceneName)
        {
            _SubTutorialSettings = new Settings(TmpSceneName, true);
            isForceSetting = true;
        }

        #region Getter

        /// <summary>
        /// Returns the cached Settings, building it from the current scene name on first read.
        /// </summary>
        public Settings SubTutorialSettings
        {
            get
            {
                int debugIndex = getDebugTutorialSettingListIndex();
                if (_SubTutorialSettings != null)
                {
                    return _SubTutorialSettings;
                }
                _SubTutorialSettings = new Settings(GetCurrentSceneName());
                return _SubTutorialSettings;
            }
        }
        #endregion


        #region InitMethod
        /// <summary>
        /// 初期アクション
        /// </summary>
        protected virtual void initActions()
        {
            // The story may change NoNoTapShield in its StoryInit. startSubTutorial copies the
            // value here before this runs, so the story's choice decides whether the shield
            // appears.
            if (!NoNoTapShield) {
                NoTapShield.SetActive(true);
            }
        }

        /// <summary>
        /// 変数初期化
        /// </summary>
        protected void initialSettingVariables()
        {
            // Sub-tutorials run only after the user's EndTutorial flag is set.
            if (!user.St.EndTutorial)
            {
                isSubTutorial = false;
                return;
            }
            // IsNotSubTutorial is true when the scene has no entry, or when every entry for it is
            // already completed.
            if (
                SubTutorialSettings == null ||
                SubTutorialSettings.IsNotSubTutorial
            )
            {
                isSubTutorial = false;
                return;
            }
            isSubTutorial = true;
        }

        /// <summary>
        /// 初期化（先行）
        /// </summary>
        public override void AfterInit()
        {
            // Order matters: the flag check must pass first, and startSubTutorial must run before
            // initActions so that the story's flags are already copied.
            initialSettingVariables();
            if (!isSubTutorial) {
                return;
            }
            setLimitedFlags();
            startSubTutorial();
            initActions();
        }

        /// <summary>
        /// 対象シーンで使われる制限フラグ設定
        /// </summary>
        private void setLimitedFlags()
        {
        }

        /// <summary>
        /// FinishTutorialで向こうに移る前に使われる制限フラグ初期化
        /// </summary>
        public void ResetLimitedFlags()
        {
            // Reached from the story's finish action, which runs only after the completion update
            // succeeds. Each object is checked first, so unassigned ones are skipped.
            if (NoTapShield != null)
            {
                NoTapShield.SetActive(false);
            }
            if (NoSkipBtnObj)
            {
                NoSkipBtnObj.SetActive(false);
            }
            if (SkipBtn != null)
            {
                SkipBtn.SetActive(false);
            }
            if (MiniRineMessageWindow != null)
            {
                MiniRineMessageWindow.SetActive(false);
            }
            // Fires only when a callback was registered with a non-empty function name.
            if(
                CallbackGameObject != null &&
                EndCallbackFunc.Length > 0
            )
            {
                CallbackGameObject.SendMessage(EndCallbackFunc);
            }
        }
        #endregion


        /// <summary>
        /// サブチュートリアル開始
        /// </summary>
        private void startSubTutorial()
        {
            // StoryClassName must name a component class deriving from SubTutorialStoryBase,
            // because the result is cast to that type.
            string className = SubTutorialSettings.CurrentSetting.StoryClassName;
            gameObject.AddComponent(className);
            SubTutorialStoryBase subTutorialScript = (SubTutorialStoryBase)gameObject.GetComponent(className);
            // Only these references are handed over. The story reaches NoTapShield, Arrow and the
            // other controller fields through storyController.
            subTutorialScript.UIRoot = UIRoot;
            subTutorialScript.UIParts = UIParts;
            subTutorialScript.SkipBtn = SkipBtn;
            subTutorialScript.StoryPopupArea = StoryPopupArea;
            subTutorialScript.MiniRineMessageWindow = MiniRineMessageWindow;
            subTutorialScript.EmoticonPrefab = EmoticonPrefab;
            subTutorialScript.SpriteAnimationPrefab = SpriteAnimationPrefab;
            subTutorialScript.SpotMask = SpotMask;
            subTutorialScript.MaskedSpot = MaskedSpot;
            subTutorialScript.storyController = this;
            // Init runs the story's StoryInit, so the three flags copied next already hold the
            // story's own values.
            subTutorialScript.Init();
            NoNoTapShield = subTutorialScript.NoNoTapShield;
            NoMessageWin = subTutorialScript.NoMessageWin;
            NoSkipBtn = subTutorialScript.NoSkipBtn;
            // The main routine and the skip-button wait run side by side as coroutines on this
            // controller.
            StartCoroutine(subTutorialScript.StartAnimation());
            StartCoroutine(subTutorialScript.WaitSkipBtnDraw());
            // Records a start event tagged with the story class name.
            FiveRocksUnity.FiveRocks.TrackEvent(
                "サブチュートリアル", "開始", className
            );
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// サブチュートリアル終了後にコールバックさせたいとき
        /// </summary>
        public void SetSubTutorialFinishFunction(GameObject go, string funcName)
        {
            // The callback is not cleared after it fires, so every later ResetLimitedFlags call
            // sends it again.
            CallbackGameObject = go;
            EndCallbackFunc = funcName;
        }
        #endregion
    }
}
