/*
 * Runs the quest map scene. On entry it chooses which world and area to show, from stored
 * selections or the user's progress. It then builds or refreshes base, road and road-icon objects
 * for that world and moves the player unit between them when the user taps. Each tap starts an
 * iTween move whose oncomplete callback (unitMoveEnd or unitMoveEndBase) starts a quest, claims a
 * spot reward, plays a route-open effect or changes scene. When a quest result log is present it
 * plays clear animations and then sets showStageClearPopupFlg; OnUpdate turns that flag into a
 * chain of popups, each of which must be closed before the next appears. The touchCancel flag
 * blocks taps from the moment one is accepted until resetTouchCancel runs, and two-finger pinch
 * zoom scales MapRoot between MinScale and MaxScale while keeping the panel clip aligned.
 */
using C.Quest.PageObject;
using LitJson;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIScripts;
using UnityEngine;
using Utility;

namespace C
{
    /// <summary>
    /// Scene controller derived from drataLorSceneBehaviour. AfterInit is its setup entry point and
    /// OnUpdate runs every frame; every other method is reached from these, from button messages or
    /// from iTween completion callbacks named by string.
    /// </summary>
    public class QuestIndexController : drataLorSceneBehaviour
    {
        public GameObject UIRoot;               // UIRoot
        public GameObject StatusWindow;         // ステータスウィンドウ
        public GameObject UIPanel;              // UIパネル(シーン本体）
        public GameObject MapRoot;              // マップルート
        public GameObject BaseIconRoot;         // 拠点アイコンルート
        public GameObject RoadIconRoot;         // 道アイコンルート
        public GameObject RoadRoot;             // 道ルート
        public GameObject PlayerUnit;           // プレイヤーユニット
        public GameObject WorldBackGround;      // ワールドの背景
        public GameObject WorldTitle;           // ワールドのタイトル
        public GameObject changeWorldMapButton; // ワールドマップ選択用ボタン
        public GameObject ShowEventQuestButton; // イベントクエストに飛ぶ
        public GameObject goNextIcon;           // NextIcon
        /// <summary>
        /// Base icon that the Next marker was last placed above. updateNextIconView assigns it and
        /// reads its local position to place goNextIcon.
        /// </summary>
        GameObject goNextTarget = null;
        public GameObject goRootOpenEffect;     // Root開放エフェクト
        public GameObject goAreaClearEffect;    // エリアクリアエフェクト
        public GameObject goStageClearEffect;   // ステージクリアエフェクト
        public GameObject goAppearanceBoss;     // ボス出現エフェクト
        public GameObject goAreaTitle;          // エリア名のタイトル
        /// <summary>
        /// Pinch hooks are attached to this object in pinchOutInit. Its BoxCollider centre is
        /// pushed back in z while a pinch runs and restored in TouchRemove2.
        /// </summary>
        public GameObject goFrameScroll;        // ピンチ用ステージ

        /// <summary>
        /// While this object is active, the code skips pinch setup and zoom reset, keeps dragging
        /// disabled, and leaves the raid animation out of the popup chain.
        /// </summary>
        public GameObject subTutorialObj;       // サブチュートリプレハブへの参照
        
        public GameObject PlayerUnitPrefab;     // プレイヤーユニットのプレハブの参照
        public GameObject RoadPrefab;           // ロードのプレハブの参照
        public GameObject BasePrefab;           // ベースのプレハブの参照
        public GameObject RoadIconPrefab;       // ロードアイコンのプレハブの参照

        /// <summary>
        /// Taken from Singleton&lt;G&gt;.Instance.User in AfterInit; every progress, quest point
        /// and event check goes through user.St.
        /// </summary>
        User user = null;                               // ユーザー
        /// <summary>
        /// Open and locked state used to initialise every base, road icon and road. It can hold a
        /// pre-quest snapshot until initWorldStatus() reloads it.
        /// </summary>
        WorldStatusStructure worldStatus = null;        // Worldステータス
        /// <summary>
        /// World whose Areas, Spots and Roads drive all icon pools. It is fixed in AfterInit and
        /// never changed afterwards in this class.
        /// </summary>
        public WorldStructure selectedWorld = null;     // 選択中のワールド
        /// <summary>
        /// selectedArea and selectedSpot exclude each other: updateSelectedPos sets one and nulls
        /// the other, so at most one of them describes where the unit stands.
        /// </summary>
        public AreaStructure selectedArea = null;       // 選択中のエリア
        public SpotStructure selectedSpot = null;       // 選択中のスポット
        /// <summary>
        /// Result of the quest the player just returned from, or null. AfterInit and
        /// showStageClearPopup both read it to decide which effects and popups to show.
        /// </summary>
        public QuestResultLogStructure questResultLog;  // クエストリザルトログ
        /// <summary>
        /// selectedBaseIcon and selectedRoadIcon point into the pooled icons and mirror
        /// selectedArea and selectedSpot. The matching Old fields hold the value from the previous
        /// animation run, so a repeated selection can skip the marker and icon animations.
        /// </summary>
        GameObject selectedBaseIcon;                    // 選択中の拠点アイコン
        GameObject selectedBaseIconOld;                 // 選択中の以前の拠点アイコン
		GameObject selectedRoadIcon;                    // 選択中の道アイコン
		GameObject selectedRoadIconOld;                 // 選択中の以前の道アイコン
        /// <summary>
        /// Set when the unit reaches the base that carries the Next marker. It lets a later move
        /// onto a road drop the marker back down once, after which it is cleared.
        /// </summary>
        bool nextPlayerContactFlg = false;              // 次のプレイヤコンタクトフラグ
        GameObject playerUnit;                          // プレイヤーユニット
        /// <summary>
        /// The three pools are created on the first refresh, sized from selectedWorld's Areas,
        /// Spots and Roads, and reused by index on every later refresh.
        /// </summary>
        List<GameObject> go_BaseIcons = null;           // ベース（エリアアイコンのリスト）
        List<GameObject> go_RoadIcons = null;           // 道（スポットアイコンのリスト）
        List<GameObject> go_Roads = null;               // 道
        /// <summary>
        /// One-shot request that OnUpdate consumes to start showStageClearPopup. It is set at the
        /// end of each clear animation.
        /// </summary>
        public bool showStageClearPopupFlg = false;     // ポップアップ表示フラグ
        /// <summary>
        /// endShowPopupProcess is false while the popup chain from ClearStageAnimation runs, and
        /// true otherwise. showRootOpen waits on it so that its effect does not overlap popups.
        /// </summary>
        public bool startShowPopupProcess = false;      // ポップアップ表示処理開始
        public bool endShowPopupProcess = true;         // ポップアップ表示処理終了
        /// <summary>
        /// True only when the world came from the "QuestSelectedWorld" Storage entry. AfterInit
        /// uses it to pick Areas[0] instead of Areas[1] in world "1".
        /// </summary>
        bool selectedWorldFlg = false;                  // 直前にゲームプレイしたワールドのフレグ
        /// <summary>
        /// Prefab paths handed to the base class. updateRaidBossInfo and updatePvPInfo fetch
        /// prefabs through getPrefab by exactly these strings, so the two places must stay
        /// identical.
        /// </summary>
        public override List<String> prefabNames
        {
            get { return new List<string> { "Prefab/RaidBoss/RaidBossInfo", "Prefab/PvP/PvPInfoViewObject" }; }
        }

        /// <summary>
        /// Raid info instance, or null when none was created. Its BoxCollider is switched off with
        /// each accepted tap and back on in resetTouchCancel.
        /// </summary>
        GameObject RaidBossInfo;     // RAIDBOSSSの出現情報
        /// <summary>
        /// True when a result log exists and a found raid battle is recorded. It switches the raid
        /// panel into rescue mode and queues the raid animation at the end of the popup chain.
        /// </summary>
        Boolean showRaidFlag = false;

        GameObject go_pvpInfo;

        // 画像リソース
        public List<GameObject> prefab_WorldMapBgAtlasList = new List<GameObject>();    // BGアトラスのリスト


        /// <summary>
        /// Filled by serializeMapData with a text dump of the current base, road and road-icon
        /// transforms.
        /// </summary>
        public string mapData = null;           // マップデータ（座標とか）※ここは触らないでください。
        public string debugWorldId = "1";       // デバッグワールドID

        /// <summary>
        /// Starts true, so taps are ignored until AfterInit or a later animation calls
        /// resetTouchCancel.
        /// </summary>
        private bool touchCancel = true;        // タッチキャンセル
        /// <summary>
        /// True while a two-finger pinch is active. pinchOutUpdate only rescales the map while it
        /// is set, and TouchRemove2 clears it.
        /// </summary>
        private bool runUpdate = false;         // アップデート用
        public GameObject ViewArea        = null;        // ピンチ時の画面表示エリア
        public GameObject ZoomParts       = null;        // ピンチアイコン等のルート
        public GameObject ZoomGuide       = null;        // ズームの位置表示
        public GameObject ZoomLine        = null;        // 画面端のズームとズーム点を結んでいるライン
        /// <summary>
        /// Zoom is clamped to this range by checkMinMax. At 1.0 the map is at its authored size and
        /// at 0.35 it is fully zoomed out.
        /// </summary>
        private float MaxScale            = 1.0f;        // 最大縮尺
        private float MinScale            = 0.35f;       // 最小縮尺
        /// <summary>
        /// Toggled between MaxScale and MinScale by DoubleTapZoom to choose the direction of the
        /// next double-tap.
        /// </summary>
        private float TapZoom             = 1.0f;        // ダブルタップでのズーム率判定用
        /// <summary>
        /// ZoomGuide's starting local y, captured in pinchOutInit. changeScaleFunc scales it by
        /// zoom level to place the guide and size the line.
        /// </summary>
        private float BaseHigh            = 0f;
        private float testFloat           = 0f;
        /// <summary>
        /// Finger distance from the previous pinch sample. changeScaleFunc compares the new
        /// distance against it to derive the scale step.
        /// </summary>
        private float oldDist             = 0.0f;

        /// <summary>
        /// showRootOpen clears this while its effect plays. showStageClearPopup waits for it to be
        /// true again before starting the raid animation.
        /// </summary>
        private bool showRaidEffect = true; // Raid状態発見時_初期化true
        private bool allClesePopUp = true;  // クエスト関連のポップアップ表示に付いて_初期化true


        #region 初期化処理

        /// <summary>
        /// 初期化後処理
        /// </summary>
        public override void AfterInit()
        {
            // Prefabs must be loaded before updateView, because the raid and PvP panels fetch them
            // through getPrefab.
            loadPrefabs();
            // Clears any raid battle chosen earlier; showFindRaidBossAhimation stores a fresh one
            // just before it switches to the raid scene.
            Singleton<G>.Instance.Storage.Remove("SelectedRaidBossBattle");
            user = Singleton<G>.Instance.User;

            selectedWorldFlg = false;
            // Area choice goes in this order: a stored "QuestSelectedArea" (whose World also
            // becomes selectedWorld), then a stored world, then the world of the current cleared
            // main quest, then world "1".
            selectedArea = Singleton<G>.Instance.Storage.Get("QuestSelectedArea") as AreaStructure;
            if (selectedArea != null)
            {
                // 直前に選択したエリアがあればここから入る
                selectedWorld = selectedArea.World;
            }
            else
            {
                // ストレージに入っているワールド情報を引き継ぐ
                selectedWorld = Singleton<G>.Instance.Storage.Get("QuestSelectedWorld") as WorldStructure;
                // Stays null when the world came from Storage, so in that case the area is picked
                // by Areas index below.
                QuestStructure clearedMainQuest = null;
  
                if (selectedWorld == null)
                {
                    // ワールド情報が無い場合、クリア済みメインクエストから現在のワールドを計算する
                    clearedMainQuest = user.St.GetCurrentCleardMainQuest();
                    // With no cleared main quest, world "1" is used.
                    if (clearedMainQuest != null)
                    {
                        // クリア済みのメインクエストがあったら、そこから割り出す
                        selectedWorld = clearedMainQuest.Area.World;
                    }
                    else
                    {
                        // ない場合は1章を。そもそも遊んでないとは考えにくいけど。
                        selectedWorld = WorldStructure.Get("1");
                    }
                } else {
                    // Records that the world came from Storage, which changes the world "1" area
                    // choice below.
                    selectedWorldFlg = true;
                }

                // 選択中のエリアの決定
                if (selectedWorld.Id.Equals("1"))
                {
                    // チュートリアル中か否か
                    if (user.St.EndTutorial)
                    {
                        // 遊んでいるエリアに飛ぶ
                        if (clearedMainQuest != null)
                        {
                            // The cleared main quest's own area, which may be any area of world
                            // "1".
                            selectedArea = clearedMainQuest.Area;
                        }
                        else if(selectedWorldFlg) { // 初めて遊んでいて、前回選択したワールドでゲームプレイをしていないケース
                            // Covers the case where the world came from Storage and no main quest
                            // has been cleared.
                            selectedArea = selectedWorld.Areas[0];
                        } else {
                            // 2章に飛ぶ
                            selectedArea = selectedWorld.Areas[1];
                        }
                    }
                    else
                    {
                        // チュートリアル中は強制1章
                        selectedArea = selectedWorld.Areas[0];
                    }
                }
                else
                {
                    // In any other world, the cleared main quest's area is used if there is one;
                    // otherwise the first area. When the world came from Storage this is always
                    // Areas[0].
                    if (clearedMainQuest != null)
                    {
                        // クリア済みのメインクエストがあったら、そこから割り出す
                        selectedArea = clearedMainQuest.Area;
                    }
                    else
                    {
                        // ない場合は1章を。そもそも遊んでないとは考えにくいけど。
                        selectedArea = selectedWorld.Areas[0];
                    }
                }
            }

            // worldStatus must exist before updateView, because each icon is initialised from it.
            // The stage-clear branch below may replace it with the pre-quest snapshot.
            initWorldStatus();

            // Dragを制御する
            if (user.St.EndTutorial == false || subTutorialObj.activeSelf == true)
            {
                // Zero drag scale freezes map dragging during the tutorial or sub-tutorial.
                // DragControlOK later restores it to (1,1,0).
                UIDraggablePanel DragScroll = UIPanel.GetComponent<UIDraggablePanel>();
                DragScroll.scale = new Vector3(0, 0, 0);
            }

            // The log is read with Pop under "QuestResultStructure". A null log, or one without
            // StageLog, skips all clear handling, leaving checkShowStageClear false and
            // showRaidFlag at its default.
            this.questResultLog = Singleton<G>.Instance.Storage.Pop("QuestResultStructure") as QuestResultLogStructure;

            // When this stays false, touch is enabled at the end of AfterInit. When true, a clear
            // animation is running, and the popup chain or a later callback re-enables touch.
            bool checkShowStageClear = false;
            if (questResultLog != null && questResultLog.StageLog != null)
            {
                //Boss出現状態_Start
                showRaidFlag = user.St.RaidBoss != null && user.St.RaidBoss.FindBb != null;

                // Looks up the user's record for the played quest. A null record skips every
                // effect below.
                UserQuestStructure uQuest = this.user.St.GetUQuest(questResultLog.StageLog.QuestKey);

                if (uQuest != null)
                {
                    QuestStructure quest = uQuest.Quest;
                    // A quest either belongs to a road spot, and is handled here, or not, and is
                    // handled in the else branch.
                    SpotStructure spot = SpotStructure.GetByQuest(quest);
                    if (spot != null)
                    {
                        // Stage cleared on a spot: the spot is selected and selectedArea is
                        // nulled. The pre-quest world status is shown, so that ClearStageAnimation
                        // can visibly open what the clear unlocked before it reloads the current
                        // status.
                        if (questResultLog.StageClear)
                        {
                            checkShowStageClear = true;
                            this.selectedSpot = spot;
                            this.selectedArea = null;
                            this.initWorldStatus(questResultLog.OldWorldStatus);

                            // Runs alongside the rest of AfterInit. It waits one second before
                            // acting, so the icons built by updateView below exist by the time it
                            // looks them up.
                            StartCoroutine(this.ClearStageAnimation(spot));
                        }
                        else {
                            // Stage not cleared: the end area is selected if it is opened,
                            // otherwise the start area. If neither is open, selectedArea keeps the
                            // value chosen above.
                            AreaStructure startArea = spot.StartArea;
                            AreaStructure endArea = spot.EndArea;


                            if (worldStatus.IsOpenedArea(endArea))
                            {
                                selectedArea = endArea;
                            }
                            else if(worldStatus.IsOpenedArea(startArea))
                            {
                                selectedArea = startArea;
                            }
                        }
                    }
                    else
                    {
                        // Quest not tied to a spot: only a cleared main quest triggers an effect.
                        if (questResultLog.ClearQuest)
                        {
                            QuestStructure mainQuest = user.St.GetCurrentMainQuest();
                            if (mainQuest != null && quest.QuestType == "main")
                            {
                                checkShowStageClear = true;
                                // If the current main quest now lies in another world, the
                                // area-clear effect plays; otherwise the stage-clear effect, which
                                // also pans to the Next marker.
                                if (mainQuest.Area.WorldId != selectedWorld.Id) {
                                    StartCoroutine(this.showAreaClear());
                                } else {
                                    StartCoroutine(this.showStageClear());
                                }
                            }
                        }
                    }
                }
            }

            // If the stored flag is true it is set back to false. The value is unboxed as Boolean,
            // so anything else stored under this key throws InvalidCastException.
            if (Singleton<G>.Instance.Storage.Get("QuestTapWorldButton") != null)
            {
                //クエスト選択のタイトルボタン押下時の挙動の禁止フラグ設定
                Boolean QuestTapWorldButtonFlg = (Boolean)Singleton<G>.Instance.Storage.Get("QuestTapWorldButton");
                if (QuestTapWorldButtonFlg == true)
                {
                    Singleton<G>.Instance.Storage.Set("QuestTapWorldButton", false);
                }
            }

            // Same reset for the flag that ShowEventQuest sets before it leaves for QuestShow.
            if (Singleton<G>.Instance.Storage.Get("ShowEventQuestButton") != null)
            {
                //クエスト選択のタイトルボタン押下時の挙動の禁止フラグ設定
                Boolean QuestEventflg = (Boolean)Singleton<G>.Instance.Storage.Get("ShowEventQuestButton");
                if (QuestEventflg == true)
                {
                    Singleton<G>.Instance.Storage.Set("ShowEventQuestButton", false);
                }
            }
            
            // updateView places the icons and, through updateSelectedPos, sets selectedBaseIcon or
            // selectedRoadIcon. initPlayerUnitPosition reads those, so it must come after.
            updateView();
            
            initPlayerUnitPosition();

            // Wires the world-map and event buttons after the scene state is set.
            initSubButtons();
          
            if (!checkShowStageClear)
            {
                // Without a clear animation there is nothing pending, so taps are allowed at once.
                resetTouchCancel();
            }
        }

        /// <summary>
        /// ワールドステータスを初期化
        /// </summary>
        public void InitWorldStatus()
        {
            // Public wrapper around initWorldStatus(), which reloads status for the selected
            // world.
            initWorldStatus();
        }

        /// <summary>
        /// ワールドステータスを初期化
        /// </summary>
        void initWorldStatus()
        {
            // Reloads the live status for selectedWorld and replaces any pre-quest snapshot.
            this.worldStatus = user.St.GetWorldStatus(this.selectedWorld.Id);
        }

        /// <summary>
        /// ワールドステータスを初期化
        /// </summary>
        void initWorldStatus(WorldStatusStructure worldStatus)
        {
            // Installs a supplied status, such as the snapshot taken before the quest, until
            // initWorldStatus() is called.
            this.worldStatus = worldStatus;
        }

        #endregion 初期化処理

        #region 表示更新系

        /// <summary>
        /// 表示更新処理
        /// </summary>
        public void UpdateView()
        {
            // Public wrapper that redraws the whole map from current fields.
            updateView();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        void updateView()
        {
            // Order matters: the base icons must be parented before updateNextIconView, which
            // reads BaseIconRoot children by index.
            updateWorldTitle();             // タイトル表示更新

            updateWorldBackground();        // ワールド背景表示更新

            updateStatusWindowView();       // ステータスウィンドウ表示更新

            updateBaseIconView();           // ベースアイコン表示更新

            updateRoadIconView();           // ロードアイコン表示更新

            updateRoadView();               // ロード表示更新

            updateNextIconView();           // ネクスト表示更新

            // Pinch-zoom hooks are installed only once both the main tutorial and the sub-tutorial
            // are out of the way.
            if (user.St.EndTutorial && subTutorialObj.activeSelf == false)
            {
                pinchOutInit();
            }

            // The raid and PvP panels are built last, on top of the finished map.
            AssignEventData();
        }

        public void AssignEventData()
        {
            // The raid and PvP panels are both placed under UIRoot at the same local position.
            updateRaidBossInfo();           // レイドボス・イベント表示更新
            updatePvPInfo();                // PvP用
        }

        /// <summary>
        /// BossDemoの情報を更新する
        /// </summary>
        void updateRaidBossInfo()
        {
            // No raid data means no raid panel.
            if (user.St.RaidBoss == null) return;

            bool ishaveRescueRequest = false;

            //特殊クエスト発見時
            if (showRaidFlag)
            {
                //救難信号がない場合は早期リターン
                if (user.St.RaidBoss.RescueRequestBbList.Count == 0)
                {
                    // A found boss with an empty rescue list leaves the panel out entirely.
                    return;
                }
                ishaveRescueRequest = true;
            }


            //RaidBossInfoのprefab生成

            //prefabの取得
            GameObject RaidBossInfoPrefab = getPrefab("Prefab/RaidBoss/RaidBossInfo");

            //prefabを生成
            RaidBossInfo = base.GetInstantiate(RaidBossInfoPrefab);

            // UIRoot上に設定
            RaidBossInfo.transform.parent = this.UIRoot.transform;

            // 位置の指定
            RaidBossInfo.transform.localPosition = new Vector3(107f, 141f, -100f);
            // サイズ修正
            RaidBossInfo.transform.localScale = new Vector3(1f, 1f, 1f);

            // RaidBossInfoの情報
            RaidBossInfoViewObject raidSetting = RaidBossInfo.GetComponent<RaidBossInfoViewObject>();

            //情報を更新する
            raidSetting.ForcingRescueMode = ishaveRescueRequest;
            // ForcingRescueMode is assigned before Init and UpdateView run. A new panel is
            // instantiated on each call, parented to UIRoot at local position (107, 141, -100)
            // with unit scale.
            raidSetting.Init(user.St.RaidBoss);
            raidSetting.UpdateView();

        }

        /// <summary>
        /// Builds the PvP panel the same way as the raid panel, and only when user.St.PvP is
        /// present.
        /// </summary>
        void updatePvPInfo()
        {
            // PvPイベント
            if (user.St.PvP == null) return;

            GameObject PvPInfoPrefab = getPrefab("Prefab/PvP/PvPInfoViewObject");

            // A new instance is made each time this runs, at the same local position as the raid
            // panel.
            go_pvpInfo = base.GetInstantiate(PvPInfoPrefab);

            // UIRoot上に設定
            go_pvpInfo.transform.parent = this.UIRoot.transform;

            // 位置の指定
            go_pvpInfo.transform.localPosition = new Vector3(107f, 141f, -100f);
            // サイズ修正
            go_pvpInfo.transform.localScale = new Vector3(1f, 1f, 1f);

            PvPInfoViewObject pvpInfo = go_pvpInfo.GetComponent<PvPInfoViewObject>();
            // Initialize receives the PvP data before UpdateView draws it.
            pvpInfo.Initialize(user.St.PvP);
            pvpInfo.UpdateView();
        }

        /// <summary>
        /// プレイヤーユニットの座標を初期化する
        /// </summary>
        public void initPlayerUnitPosition()
        {
            // The unit is placed first and the map centred on the selection second. Both steps do
            // nothing when no base or road icon is selected.
            updatePlayerUnitView();         // プレイヤーユニット座標更新
            initWorldMapPosition();         // マップ座標初期化
        }

        /// <summary>
        /// ワールドのタイトル表示を更新する
        /// </summary>
        void updateWorldTitle()
        {
            // The world's Name is shown in the title label.
            WorldTitle.GetComponent<UILabel>().text = selectedWorld.Name;
        }

        /// <summary>
        /// 名前から背景アトラスを取得する
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public UIAtlas GetBgAtlasByName(string name)
        {
            // Linear search by GameObject name. The first matching entry wins, and null is
            // returned when none matches.
            for (int i = 0; i < prefab_WorldMapBgAtlasList.Count; i++)
            {
                if (prefab_WorldMapBgAtlasList[i].name == name)
                {
                    return prefab_WorldMapBgAtlasList[i].GetComponent<UIAtlas>();
                }
            }
            return null;
        }

        /// <summary>
        /// ワールドの背景表示を更新する
        /// </summary>
        void updateWorldBackground()
        {
            // When no atlas matches, the sprite keeps its current atlas but still receives the
            // world's sprite name.
            UISprite bgSprite = WorldBackGround.GetComponent<UISprite>();
            UIAtlas bgAtlas = GetBgAtlasByName(selectedWorld.WorldMapBgAtlasName);
            if (bgAtlas != null)
            {
                bgSprite.atlas = bgAtlas;
            }
            bgSprite.spriteName = selectedWorld.WorldMapBgSpriteName;
        }

        /// <summary>
        /// ステータスウィンドウの表示を更新する
        /// </summary>
        void updateStatusWindowView()
        {
            // Status window data comes straight from user.St on every refresh, for example after
            // quest points change.
            StatusWindowObject statusWindowObject = StatusWindow.GetComponent<StatusWindowObject>();
            statusWindowObject.Init(user.St);
            statusWindowObject.UpdateView();
        }

        /// <summary>
        /// 拠点アイコンの表示を更新する
        /// </summary>
        void updateBaseIconView()
        {
            // The pool is created once with one icon per area of selectedWorld. Later calls fill
            // it by index in area order, so the area list must not grow.
            if (go_BaseIcons == null)
            {
                go_BaseIcons = new List<GameObject>();

                //拠点オブジェクトを作っておく
                for (int i = 0; i < selectedWorld.Areas.Count; i++)
                {
                    GameObject baseIcon = base.GetInstantiate(BasePrefab);
                    go_BaseIcons.Add(baseIcon);
                }
            }

            Transform baseIconRoot = BaseIconRoot.transform;

            int baseIndex = 0;
            // Only "card" and "event" user quests are gathered per area for the base icons.
            List<string> questTypes = new List<string> { "card", "event" };
            // The dictionary is keyed by area Id. Areas without an entry skip InitUQuest and keep
            // whatever the icon held before.
            Dictionary<string, List<UserQuestStructure>> uQuestsByArea = user.St.GetUQuestsByWorld(selectedWorld.Id, questTypes);
            foreach (AreaStructure area in selectedWorld.Areas)
            {
                GameObject baseIcon = go_BaseIcons[baseIndex];

                // 位置初期化
                baseIcon.transform.parent = baseIconRoot;

                // 情報更新
                MapBaseObject mapBaseObject = baseIcon.GetComponent<MapBaseObject>();
                // Init binds the area and open state before UpdateView redraws the icon.
                mapBaseObject.Init(area, this.worldStatus);
                if (uQuestsByArea.ContainsKey(area.Id))
                {
                    mapBaseObject.InitUQuest(uQuestsByArea[area.Id]);
                }
                mapBaseObject.UpdateView();

                // Each base icon's OnClick is routed to clickBaseObject on this component.
                SetButtonEvent(baseIcon, "OnClick", gameObject, "clickBaseObject", false);

                // A base is tappable only when it is opened and the tutorial has ended. Otherwise
                // its collider is off and its QuestNum child is hidden.
                if (mapBaseObject.IsOpened && user.St.EndTutorial)
                {
                    mapBaseObject.GetComponent<BoxCollider>().enabled = true;
                }
                else
                {
                    mapBaseObject.GetComponent<BoxCollider>().enabled = false;
                    mapBaseObject.QuestNum.SetActive(false);
                }

                if (selectedArea != null && area.Id == selectedArea.Id)
                {
                    // Re-records the selection so that selectedBaseIcon points at the pooled
                    // object for selectedArea.
                    updateSelectedPos(baseIcon);
                }

                baseIndex++;
            }
        }

        /// <summary>
        /// 道アイコンの表示を更新する
        /// </summary>
        void updateRoadIconView()
        {
            // One road icon per spot, created once and then reused by index in spot order.
            if (go_RoadIcons == null)
            {
                go_RoadIcons = new List<GameObject>();

                //道アイコンオブジェクトを作っておく
                for (int i = 0; i < selectedWorld.Spots.Count; i++)
                {
                    GameObject roadIcon = base.GetInstantiate(RoadIconPrefab);
                    go_RoadIcons.Add(roadIcon);
                }
            }

            Transform roadIconRoot = RoadIconRoot.transform;

            int roadIconIndex = 0;
            foreach (SpotStructure spot in selectedWorld.Spots)
            {
                GameObject roadIcon = go_RoadIcons[roadIconIndex];

                // 位置初期化
                roadIcon.transform.parent = roadIconRoot;

                // 情報更新
                MapRoadIconObject mapRoadIconObject = roadIcon.GetComponent<MapRoadIconObject>();
                // Icons are bound to the spot and current world status before they redraw.
                mapRoadIconObject.Init(spot, this.worldStatus);
                mapRoadIconObject.UpdateView();

                // Each road icon's OnClick is routed to clickRoadIconObject.
                SetButtonEvent(roadIcon, "OnClick", gameObject, "clickRoadIconObject", true);

                // Only opened spots accept taps.
                if (mapRoadIconObject.IsOpened)
                {
                    roadIcon.GetComponent<BoxCollider>().enabled = true;
                }
                else
                {
                    roadIcon.GetComponent<BoxCollider>().enabled = false;
                }

                if (selectedSpot != null && spot.Id == selectedSpot.Id)
                {
                    // Keeps selectedRoadIcon pointing at the pooled icon for selectedSpot.
                    updateSelectedPos(roadIcon);
                }

                // IndexOf == 0 is a prefix test on the icon name. After the tutorial, the icon
                // whose name starts with "Road2_3_1" gets its arrow shown.
                if (Singleton<G>.Instance.User.St.EndTutorial && roadIcon.name.IndexOf("Road2_3_1") == 0)
                {
                    mapRoadIconObject.VisArrow();
                }

                roadIconIndex++;
            }
        }

		// Next表示 更新
		void updateNextIconView()
		{
            // The marker is hidden first and shown again only if a base matching the next main
            // quest's area is found.
            QuestStructure nextMainQuest = user.St.GetCurrentMainQuest();
            goNextIcon.SetActive (false);

			Transform baseIconRoot = BaseIconRoot.transform;
			// Children are read by index from BaseIconRoot up to the area count, which relies on
			// the pooled base icons being its first children in area order.
			int MaxI = selectedWorld.Areas.Count;

			for (int i = 0; i < MaxI; i++)
			{
				GameObject baseIcon = baseIconRoot.GetChild(i).gameObject;
				MapBaseObject mapBaseObject = baseIcon.GetComponent<MapBaseObject>();
                // Matches on area Id. With no current main quest, the marker stays hidden.
                if (nextMainQuest != null && mapBaseObject.Structure.Id.Equals(nextMainQuest.Area.Id))
				{
				    goNextTarget = baseIcon;//単数選択
					Vector3 calpos = goNextTarget.transform.localPosition;
					// The marker sits 90 units above the base at z -40; for example, a base at
					// (120, -30) puts it at (120, 60, -40).
					goNextIcon.transform.localPosition = new Vector3(calpos.x , calpos.y + 90 , -40);

					// Starts the up or down bob according to the current selection.
					StartCoroutine(updateNextIconPos());
					goNextIcon.SetActive(true);
					// Only one base can carry the marker.
					break;
				}
			}
		}

        /// <summary>
        /// ネクストアイコン移動開始
        /// </summary>
        /// <returns></returns>
        IEnumerator updateNextIconPos() 
        {
            // Decides whether the Next marker should bob up, when the unit has reached its base,
            // or down, when the unit has left it. The move runs only when moveExeFlg ends up true.
            bool	moveUpFlg	=	false;                                                           //アイコンアップフラグ
            bool	moveExeFlg	=	false;                                                           //移動実行フラグ

            // Nothing to do when the base selection is unchanged since the last run.
            if (selectedBaseIcon == selectedBaseIconOld) { yield break; }                           // base同じだったら、リターン

			if (selectedBaseIcon != null)
			{
				// Contact means the selected base lies within ±10 on x of the marker. With the
				// marker at x 120, a base at x 115 counts, so the marker rises by 0.15 and the
				// contact flag is set.
				if (goNextIcon.transform.localPosition.x - 10 <= selectedBaseIcon.transform.localPosition.x && selectedBaseIcon.transform.localPosition.x <= goNextIcon.transform.localPosition.x + 10)
				{
                    nextPlayerContactFlg = true;
                    moveUpFlg	=	true;
                    moveExeFlg	=	true;
				}
                else if (selectedRoadIcon != null)
				{
                    moveUpFlg =  false;
                    moveExeFlg =  true;
                }
			}
			else if(selectedRoadIcon != null && !selectedRoadIcon.name.Contains("Road")){
                moveUpFlg	=	false;
                moveExeFlg	=	true;
			}
			else if (selectedBaseIcon != selectedBaseIconOld && selectedRoadIcon != null && selectedBaseIcon != null)
			{
                moveUpFlg	=	false;
                moveExeFlg	=	true;
			}
			else if (selectedBaseIconOld != null && selectedRoadIcon.name.Contains("Road") && nextPlayerContactFlg) {
                moveUpFlg	=	false;
                moveExeFlg	=	true;
                nextPlayerContactFlg = false;
			}

            // None of the cases applied, so the marker stays where it is.
            if (moveExeFlg == false) { yield break; }								                //移動フラグが不実行だったら、リターン

            // A short elastic local move of ±0.15 on y over 0.1 s.
            if (moveUpFlg) {
			    iTween.MoveAdd(goNextIcon, iTween.Hash("islocal", true, "y", 0.15f, "time", 0.1f,	"easetype", iTween.EaseType.easeOutElastic));	//移動開始
            } else {
 			    iTween.MoveAdd(goNextIcon, iTween.Hash("islocal", true, "y", -0.15f, "time", 0.1f,	"easetype", iTween.EaseType.easeOutElastic));	//移動開始
            }

            // Remembering the base makes the next call with the same selection exit at the first
            // check.
            selectedBaseIconOld = selectedBaseIcon;							                        // 選択状態を保持

            // Callers that yield on this coroutine wait 0.7 s for the bob to settle.
            yield return new WaitForSeconds (0.7f);							                        //移動待ち
        }

        /// <summary>
        /// ユニット移動処理
        /// </summary>
        /// <param name="tgtPos"></param>
        /// <param name="compFuncName"></param>
        public void MoveUnit(Vector3 tgtPos, string compFuncName, GameObject go)
        {
            // With pinch enabled, the map scale tweens back to 1 so the move and pan use unscaled
            // coordinates.
            if (user.St.EndTutorial && subTutorialObj.activeSelf == false) {
               StartCoroutine(resetZoom());
            }

            // Completion callbacks are sent to this component.
            MoveUnit(tgtPos, compFuncName, go, gameObject);
        }

        public void MoveUnit(Vector3 tgtPos, string compFuncName, GameObject go, GameObject completeTarget)
        {
            // While an enabled iTween is on PlayerUnit, a new move request is silently dropped, so
            // a second tap during a move does nothing.
            iTween currentITween = PlayerUnit.GetComponent<iTween>();
            if (currentITween == null ||  !currentITween.enabled)
            {
                // Moves only local x and y over 0.45 s; z is left as it is.
                Hashtable ht = new Hashtable();
                ht.Add("islocal", true);
                ht.Add("x", tgtPos.x);
                ht.Add("y", tgtPos.y);
                ht.Add("time", 0.45f);
                // When the tween finishes, iTween calls the method named compFuncName on
                // completeTarget, passing go as its argument when go is set.
                ht.Add("oncomplete", compFuncName);
                ht.Add("oncompletetarget", completeTarget);

                List<iTween.EaseType> easeType = new List<iTween.EaseType>();
                easeType.Add(iTween.EaseType.easeInOutSine);
                easeType.Add(iTween.EaseType.easeInOutCirc);
                easeType.Add(iTween.EaseType.spring);
                easeType.Add(iTween.EaseType.easeInBack);

                // Random.Range with int bounds excludes the upper bound, so index 0 to 3 picks one
                // of the four eases.
                int rnd = UnityEngine.Random.Range(0, easeType.Count);
                ht.Add("easetype", easeType[rnd]);

                if (go != null)
                {
                    ht.Add("oncompleteparams", go);
                }

                //ここに移動SE
                SoundManager.Instance.PlaySE("SE011");

                // The unit's tween starts, then the map pans toward the destination object at the
                // same time.
                iTween.MoveTo(PlayerUnit, ht);	// 移動処理

                //マップの追従
                moveMapRoot(go);
            }
        }

        #endregion 表示更新系

        #region 移動処理系

        /// <summary>
        /// Roadクリック時処理
        /// </summary>
        /// <param name="go"></param>
        public void clickRoadIconObject(GameObject go)
        {
            // Only the first tap while touch is enabled is accepted. Setting touchCancel blocks
            // further taps until resetTouchCancel.
            if(touchCancel == false)
            {
                touchCancel = true;

                // The unit moves onto the icon's exact position; base taps add 40 on y instead.
                Vector3 pos = go.transform.localPosition;
                MoveUnit(pos, "unitMoveEnd", go);
                // The raid panel also stops taking taps while the unit moves.
                if (RaidBossInfo != null)
                {
                    //タッチキャンセルをかける
                    RaidBossInfo.GetComponent<BoxCollider>().enabled = false;
                }

            }
        }

        /// <summary>
        /// 各タッチのリセット処理
        /// </summary>
        void resetTouchCancel()
        { 
            Logger.Log("リセット");
            // Re-enables map taps and, when present, the raid panel's collider.
            touchCancel = false;
            if (RaidBossInfo != null)
            {
                //タッチキャンセル
                RaidBossInfo.GetComponent<BoxCollider>().enabled = true;
            }
        }

        /// <summary>
        /// Unit移動完了処理
        /// </summary>
        /// <param name="go"></param>
        void unitMoveEnd(GameObject go)
        {
            // Called by iTween with the tapped road icon once the unit arrives.
            MapRoadIconObject mapRoadIcon = go.GetComponent<MapRoadIconObject>();
            SpotStructure spot = mapRoadIcon.GetStructure();
            // Selection and the Storage keys are updated before any scene change, so returning to
            // the map restores this spot.
            updateSelectedPos(go);
            //unitだけ動かす。
            if(spot.EventTypeKey == "quest") {
                QuestStructure quest = spot.Quest;
                if (user.St.MaxQuestPt < quest.QuestPt)
                {
                    PopupArea.Instance.Show(FormatText.NOT_ENOUGH_QUEST_PT, resetTouchCancel);
                }
                else if (quest.QuestPt <= user.St.CurrentQuestPt)
                {
                    StartCoroutine(onCheckpointQuest(go));
                }
                else
                {
                    // Accepting the recovery starts the quest through Singleton<G>.Instance's
                    // StartCoroutine; declining runs resetTouchCancel.
                    PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin 
                        , () => { Singleton<G>.Instance.StartCoroutine(onCheckpointQuest(go)); }
                        , resetTouchCancel);
                }

            } else if (spot.EventTypeKey == "reward") {
                // Reward spots play the erase animation and then claim the reward.
                StartCoroutine(onCheckpointReward(go));
            }
        }

        IEnumerator onCheckpointQuest(GameObject go)
        {
            // Refreshes the status window first, so it shows points changed by a recovery.
            this.updateStatusWindowView();

            // Nothing more happens if a scene change is already in progress.
            if (SceneChangeManager.Instance.OnSceneChange == false)
            {
                // The marker bob runs in parallel; the icon lift animation is awaited before
                // moving on.
                StartCoroutine(updateNextIconPos());
                yield return StartCoroutine(this.activeSpot(go));

                MapRoadIconObject mapRoadIcon = go.GetComponent<MapRoadIconObject>();
                SpotStructure spot = mapRoadIcon.GetStructure();

                // When validateUcardCount passes, the quest is stored under "QuestSelectedQuest"
                // and the scene changes to "QuestHelper". Otherwise touch is re-enabled and the
                // player stays on the map.
                if (this.validateUcardCount(this.user))
                {
                    Singleton<G>.Instance.Storage.Set("QuestSelectedQuest" , spot.Quest);
                    StartCoroutine(ChangeScene("QuestHelper" , "default"));
                }else{
                    resetTouchCancel();
                }
           
            }
            yield return null;
        }

        IEnumerator onCheckpointReward(GameObject go)
        {
            // If a scene change has already started, the reward step is skipped.
            if(SceneChangeManager.Instance.OnSceneChange == false)
            {
                //アイコンチェンジ後に遷移
                yield return StartCoroutine(eraseIcon(go));
                // The reward is requested only after the icon has turned gray.
                MapRoadIconObject mapRoadIcon = go.GetComponent<MapRoadIconObject>();
                SpotStructure spot = mapRoadIcon.GetStructure();
                yield return StartCoroutine(this.getQuestSpotReward(spot));
            }
            else
            {
                yield return null;
            }

        }

        public IEnumerator getQuestSpotReward(SpotStructure spot)
        {
            // The request is keyed by the spot's Id.
            GetQuestSpotReward getQuestSpotReward = new GetQuestSpotReward();
            getQuestSpotReward.St.SpotKey = spot.Id;
            Boolean requestSuccess = false;
            // Waits for the request coroutine; its callback flips requestSuccess only when it
            // reports a success result.
            yield return StartCoroutine(getQuestSpotReward.Process((result) =>
            {
                if (result)
                {
                    requestSuccess = true;
                }
            }));

            // A failed result re-enables touch and ends here; the loop waits until the request reports success.
            if (!requestSuccess) { resetTouchCancel(); yield break; }
            while (!requestSuccess) { yield return null; }

            // Reward data is converted once and reused for both the image and the summary text.
            RewardObject reward = getQuestSpotReward.St.RewardData.ToRewardObject();

            SoundManager.Instance.PlaySE("SE029");
            AssetBundleInfoStructure abInfo = reward.GetImageAssetBundleInfo();
            // The popup's close callback decides what the map does next.
            PopupArea.Instance.ShowPicG(abInfo, String.Format(FormatText.GET_QUEST_SPOT_REWARD, reward.GetSummary()), () =>
            {
                // 報酬を出して、最後の道だったら次に繋がるSpotを解放する。
                if (this.worldStatus.IsLastRoadSpot(spot))
                {
                    // After the last road spot of a route, the unit walks to the first unopened
                    // area: the end area if it is locked, otherwise the start area.
                    GameObject go = null;
                    // Marks the popup process as finished, so a showRootOpen started from
                    // unitMoveEndBase does not wait.
                    this.endShowPopupProcess = true;

                    AreaStructure startArea = spot.StartArea;
                    AreaStructure endArea = spot.EndArea;

                    if (!this.worldStatus.IsOpenedArea(endArea))
                    {
                        go = this.getMapBaseGo(endArea);
                    }else if(!this.worldStatus.IsOpenedArea(startArea)){
                        go = this.getMapBaseGo(startArea);
                    }
                   
                    // The unit stops 40 above the base, and unitMoveEndBase then plays the
                    // route-open effect for it.
                    if (go != null)
                    {
                        Vector3 tgtPos = go.transform.localPosition;
                        tgtPos.y += 40;
                        this.MoveUnit(tgtPos, "unitMoveEndBase", go);
                    }
                    else
                    {
                        // Both areas are already open, so the map only reloads status and redraws.
                        this.initWorldStatus();
                        this.updateView();
                    }
                }
                else
                {
                    // Not the last road spot: reload status and redraw.
                    this.initWorldStatus();
                    this.updateView();
                }
            });

            // Touch is re-enabled after ShowPicG returns.
            resetTouchCancel();
            yield return null;
        }

		/// <summary>
		/// クリック時のアイコンの状態を変更する
		/// </summary>
		/// <param name="go"></param>
		/// <returns></returns>
		IEnumerator activeSpot(GameObject go)
		{
            //アイコン状態の不変性チェック
            if (selectedRoadIcon == selectedRoadIconOld) { yield break; }					//前と一緒だったらリターン

			//アイコンの前面化
			Vector3 pos = go.transform.localPosition;
			// z -50 brings the tapped icon in front of the others.
			pos = new Vector3(pos.x, pos.y, -50);
			go.transform.localPosition = pos;

			// The icon prefab must contain "IconActive/Icon", or FindChild returns null and
			// .gameObject throws.
			GameObject IconActive = go.transform.FindChild("IconActive").gameObject;
			GameObject icon = IconActive.transform.FindChild ("Icon").gameObject;

			// Raising the sprite depth to 54 draws it above neighbouring sprites.
			icon.GetComponent<UISprite> ().depth = 54;

			//移動処理
			yield return new WaitForSeconds (0.1f);

			// The sound plays 0.1 s after the icon is brought forward.
			SoundManager.Instance.PlaySE("SE014");

			// The selected icon lifts by 0.2 with an elastic ease over 0.75 s.
			iTween.MoveAdd(icon, iTween.Hash("islocal", true, "y", 0.2f, "time", 0.75f,	"easetype", iTween.EaseType.easeOutElastic));	//移動開始

			// The previously selected icon, if it differs, drops back by the same 0.2.
			if (selectedRoadIcon != null && selectedRoadIcon != selectedRoadIconOld && selectedRoadIconOld != null) {	// 選択済みRoadIconがあった場合
				iTween.MoveAdd(selectedRoadIconOld.transform.FindChild("IconActive/Icon").gameObject, iTween.Hash("islocal", true, "y", -0.2f, "time", 0.75f,	"easetype", iTween.EaseType.easeOutElastic));	//移動開始
			}

            // The whole icon fades to alpha 0 over 0.25 s, starting after a 1 s delay.
            TweenAlpha.Begin(go, 0.25f, 0f).delay = 1.0f;

			// Stored so that the next call for the same icon exits immediately.
			selectedRoadIconOld = selectedRoadIcon;		// 選択状態を保持

			// Callers wait 0.7 s for the lift before the scene changes.
			yield return new WaitForSeconds (0.7f);		// ここで移動すると全部移動する
		}

		/// <summary>
		/// 完了したクエスト用
		/// </summary>
		/// <param name="go"></param>
		/// <returns></returns>
		IEnumerator eraseIcon(GameObject go)
		{
			//アイコンの前面化
			Vector3 pos = go.transform.localPosition;
			// The icon is brought forward as in activeSpot.
			pos = new Vector3(pos.x, pos.y, -50);
			go.transform.localPosition = pos;

			// The icon needs both "IconActive" and "IconGray" children.
			GameObject IconActive = go.transform.FindChild("IconActive").gameObject;
            GameObject IconGray = go.transform.FindChild("IconGray").gameObject;
			GameObject icon = IconActive.transform.FindChild ("Icon").gameObject;

			// Drawn above its neighbours while it fades.
			icon.GetComponent<UISprite> ().depth = 54;

			// 非表示処理
			TweenAlpha.Begin (IconActive, 1f, 0f).delay = 0.65f;
			// アイコンアニメ
			iTween.MoveAdd(icon, iTween.Hash("delay", 0.15f,"islocal", true, "y", 0.2f, "time", 0.75f,	"easetype", iTween.EaseType.easeOutElastic));	//移動開始
			// 完了アイコンをON
			IconGray.SetActive (true);
			// The gray version is shown without its own Icon child.
			IconGray.transform.FindChild ("Icon").gameObject.SetActive (false);
			// Returns after 0.15 s, while the fade and lift are still running.
			yield return new WaitForSeconds (0.15f);
		}

        /// <summary>
        /// 道の表示を更新する
        /// </summary>
        void updateRoadView()
        {
            // One road object per MapRoadStructure, created once and then reused in order.
            if(go_Roads == null)
            {
                go_Roads = new List<GameObject>();
                
                //道オブジェクトを作っておく
                for(int i = 0; i < selectedWorld.Roads.Count; i++)
                {
                    GameObject road = base.GetInstantiate(RoadPrefab);
                    go_Roads.Add(road);
                }
            }

            Transform roadRoot = RoadRoot.transform;

            int roadIndex = 0;
            foreach(MapRoadStructure mapRoad in selectedWorld.Roads)
            {
                GameObject road = go_Roads[roadIndex];

                // 位置初期化
                road.transform.parent = roadRoot;

                // 情報更新
                MapRoadObject mapRoadObject = road.GetComponent<MapRoadObject>();
                // Each road redraws from its data and the current world status.
                mapRoadObject.Init(mapRoad, this.worldStatus);
                mapRoadObject.UpdateView();

                roadIndex++;
            }
        }
        
        /// <summary>
        /// プレイヤーユニットの表示を更新する
        /// </summary>
        void updatePlayerUnitView()
        {
            // A road selection wins over a base selection. On a road the unit stands on the icon;
            // on a base it stands 28 above, so a base at (200, 50) puts it at (200, 78, -10).
            Vector3 pos;
            if (selectedRoadIcon != null)
            {
                pos = new Vector3(selectedRoadIcon.transform.localPosition.x, selectedRoadIcon.transform.localPosition.y, -10);
            }
            else if(selectedBaseIcon != null)
            {
                pos = new Vector3(selectedBaseIcon.transform.localPosition.x, selectedBaseIcon.transform.localPosition.y + 28, -10);
            }
            else
            { 
                // With nothing selected, the unit stays where it is.
                return;
            }

            // Reparenting under MapRoot makes the unit move and scale with the map.
            this.PlayerUnit.transform.parent = this.MapRoot.transform;
            this.PlayerUnit.transform.localPosition = pos;
        }

        /// <summary>
        /// マップ座標を初期化する
        /// </summary>
        void initWorldMapPosition()
        {
            // Centres the map on the selected road icon or base, clamped by checkScreenOver.
            Vector2 checkPos = new Vector2();

            if(selectedRoadIcon != null)
            {
                checkPos = new Vector2(selectedRoadIcon.transform.localPosition.x, selectedRoadIcon.transform.localPosition.y);
                checkPos = checkScreenOver(checkPos);
            }else if(selectedBaseIcon != null){
                checkPos = new Vector2(selectedBaseIcon.transform.localPosition.x, selectedBaseIcon.transform.localPosition.y);
                checkPos = checkScreenOver(checkPos);
            }else{
                // Nothing selected leaves the map where it is.
                return;
            }

            // Map z is forced to 0.
            MapRoot.transform.localPosition = new Vector3(checkPos.x, checkPos.y, 0);
        }

        #endregion 移動処理系

        #region 演出処理系

        /// <summary>
        /// ルート開放イベント
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        IEnumerator showRootOpen(GameObject go) {                                           //ここで待たないとポップアップが重なってしまう
            
            // Keeps the raid animation from starting while this effect plays.
            showRaidEffect = false;  // Raidのエフェクトは消しておく（まだ早い）
             
            // Waits until any running popup chain has finished, so the effect and the popups do
            // not overlap.
            while (!endShowPopupProcess) { yield return null; }
                                                                                            //エフェクトPrefab複製
            GameObject copyEffect = null;
            // The effect is a clone sharing the template's parent, scale and position; the
            // template object is left untouched.
            copyEffect = base.GetInstantiate(goRootOpenEffect);
            copyEffect.transform.parent = goRootOpenEffect.transform.parent;
            copyEffect.transform.localScale = goRootOpenEffect.transform.localScale;
            copyEffect.transform.localPosition = goRootOpenEffect.transform.localPosition;
            
            // The effect must have "TextMarkLeft", "TextMarkRight" and "OverLayer" children.
            GameObject Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            GameObject Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;

            copyEffect.SetActive(true);                                                     // 複製したエフェクトのオン
            
            GameObject overlay = copyEffect.transform.FindChild("OverLayer").gameObject;    // オーバーレイを黒にするやつ
            // The overlay fades from 0 to 0.8 alpha over 0.25 s.
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;                                // 表示

			// Timeline: BGM fades out, marks appear at 0.4 s, the jingle plays at 0.5 s, the marks
			// slide at 1.0 s, the overlay clears at 2.0 s, and the BGM switches at 4.0 s.
			StartCoroutine (SoundManager.Instance.FadeOutBGM ());

			yield return new WaitForSeconds (0.4f);


            Left.SetActive(true);                                                           //エフェクトのオン
            Right.SetActive(true);
            
            yield return new WaitForSeconds(0.1f);

            //ここにレベルアップジングルのSE
            SoundManager.Instance.PlaySE("Jingle006");

            yield return new WaitForSeconds(0.5f);


            //オンしただけだとアニメスクリプトが機能しないので、存在してたらアニメスクリプトを反転して再生
            TweenPosition tp = Left.GetComponent<TweenPosition>();
            // Swapping from and to, then calling Reset, replays the tween in the opposite
            // direction.
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }
            // The right mark gets the same reversal.
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }

            // The marks are held for 1 s before the overlay clears.
            yield return new WaitForSeconds(1.0f);
            
            // オーバーレイのフェードアウト
            TweenAlpha.Begin(overlay, 0.25f, 0).from = 0.8f;
                                            
            yield return new WaitForSeconds(2.0f);
            // BGMだけ変更しておく。
            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));

            //MapBaseObjectが影響しているかどうかの判断用
            MapBaseObject mapBaseObject = go.GetComponent<MapBaseObject>();
            
            // The tapped base becomes the selection and status is reloaded, so the newly opened
            // area appears on the redraw.
            updateSelectedPos(go);
            initWorldStatus();
            updateView();
            
            // The clone is destroyed once the effect ends.
            copyEffect.SetActive(false);
            UnityEngine.Object.Destroy(copyEffect);

            //Raid状態の処理
            if (showRaidFlag == false)
            {
                // Without a pending raid, the player goes on into the base's quest scene. With
                // one, showRaidEffect is set again so the popup chain can start the raid
                // animation.
                if (mapBaseObject != null)
                {
                    StartCoroutine(goBaseQuestShow(go));
                }
            }
            else
            {
                // 表示を許可する
                showRaidEffect = true;
            }
        }

        /// <summary>
        /// ステージクリア演出
        /// </summary>
        /// <returns></returns>
        IEnumerator showStageClear()
        {
            //エフェクトPrefab複製
            GameObject copyEffect = null;
            // Same clone-and-play sequence as showRootOpen, without waiting on the popup chain.
            copyEffect = base.GetInstantiate(goStageClearEffect);
            copyEffect.transform.parent = goStageClearEffect.transform.parent;
            copyEffect.transform.localScale = goStageClearEffect.transform.localScale;
            copyEffect.transform.localPosition = goStageClearEffect.transform.localPosition;
            
            GameObject Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            GameObject Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;

            copyEffect.SetActive(true);                                                     // 複製したエフェクトのオン

            GameObject overlay = copyEffect.transform.FindChild("OverLayer").gameObject;    // オーバーレイを黒にするやつ
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;                                // 表示

            StartCoroutine(SoundManager.Instance.FadeOutBGM());
            
            yield return new WaitForSeconds(0.4f);           

            Left.SetActive(true);                                                           //エフェクトのオン
            Right.SetActive(true);

            yield return new WaitForSeconds(0.1f);          
            
            //ここにレベルアップジングルのSE
            SoundManager.Instance.PlaySE("Jingle006");           

            yield return new WaitForSeconds(0.5f);

            //オンしただけだとアニメスクリプトが機能しないので、存在してたらアニメスクリプトを反転して再生
            TweenPosition tp = Left.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }

            yield return new WaitForSeconds(1.0f);

            // オーバーレイのフェードアウト
            TweenAlpha.Begin(overlay, 0.25f, 0).from = 0.8f;
            yield return new WaitForSeconds(2.0f);

            // BGMだけ変更しておく。
            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));
            
            // After the effect, the map pans to the Next marker, waits 2 s, then pans back to the
            // unit.
            moveMapRoot(goNextIcon.transform.gameObject, "SE012");                                                                  //ここでルートの移動（主人公の移動まで間を開ける）
            yield return new WaitForSeconds(2.0f);

            moveMapRoot(PlayerUnit , "SE012");
            yield return new WaitForSeconds(1.0f);
            
            // Reloads status so the map shows what the clear unlocked.
            initWorldStatus();
            updateView();
            
            copyEffect.SetActive(false);
            UnityEngine.Object.Destroy(copyEffect);

            // OnUpdate picks this up and starts the popup chain.
            showStageClearPopupFlg = true;
        }

        /// <summary>
        /// エリアクリア演出
        /// </summary>
        /// <returns></returns>
        IEnumerator showAreaClear()
        {
            //エフェクトPrefab複製
            GameObject copyEffect = null;
            // Same effect sequence as showStageClear but without the panning.
            copyEffect = base.GetInstantiate(goAreaClearEffect);
            copyEffect.transform.parent = goAreaClearEffect.transform.parent;
            copyEffect.transform.localScale = goAreaClearEffect.transform.localScale;
            copyEffect.transform.localPosition = goAreaClearEffect.transform.localPosition;
            
            GameObject Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            GameObject Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;

            copyEffect.SetActive(true);                                                     // 複製したエフェクトのオン

            GameObject overlay = copyEffect.transform.FindChild("OverLayer").gameObject;    // オーバーレイを黒にするやつ
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;                                // 表示

            StartCoroutine(SoundManager.Instance.FadeOutBGM());
            
            yield return new WaitForSeconds(0.4f);           

            Left.SetActive(true);                                                           //エフェクトのオン
            Right.SetActive(true);

            yield return new WaitForSeconds(0.1f);          
            
            //ここにレベルアップジングルのSE
            SoundManager.Instance.PlaySE("Jingle006");           

            yield return new WaitForSeconds(0.5f);

            //オンしただけだとアニメスクリプトが機能しないので、存在してたらアニメスクリプトを反転して再生
            TweenPosition tp = Left.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                Vector3 pos = tp.to;
                tp.to = tp.from;
                tp.from = pos;
                tp.Reset();
                tp.enabled = true;
            }

            yield return new WaitForSeconds(1.0f);

            // オーバーレイのフェードアウト
            TweenAlpha.Begin(overlay, 0.25f, 0).from = 0.8f;
            yield return new WaitForSeconds(2.0f);

            // BGMだけ変更しておく。
            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));
            
            initWorldStatus();
            updateView();
            
            copyEffect.SetActive(false);
            UnityEngine.Object.Destroy(copyEffect);

            // Starts the popup chain on the next OnUpdate.
            showStageClearPopupFlg = true;
        }

        /// <summary>
        /// 拠点むコンタクト後処理
        /// </summary>
        /// <param name="go"></param>
		void unitMoveEndBase(GameObject go)
        {
			// Called by iTween when the unit reaches a base.
			MapBaseObject mapBaseObject = go.GetComponent<MapBaseObject>();
            // The route-open effect plays only when the unit came from the last road spot of a
            // route and the base is not yet open. Any other arrival goes straight to the base's
            // quest scene.
            if (this.selectedSpot != null && worldStatus.IsLastRoadSpot(this.selectedSpot) && !mapBaseObject.IsOpened)
            {
				// ルート演出表示
				StartCoroutine(showRootOpen(go));
            }
            else
            {
                // クエストへ遷移
                StartCoroutine(goBaseQuestShow(go));
            }
        }

        /// <summary>
        /// ベースクエストへ遷移
        /// </summary>
        /// <param name="go"></param>
        /// <returns></returns>
        IEnumerator goBaseQuestShow(GameObject go)
        {
            // Selection, unit and map are snapped to the base before the marker check.
            updateSelectedPos(go);
            updatePlayerUnitView();
            initWorldMapPosition();

            // The marker moves only when the base changed, so repeat visits to the same base skip
            // it.
            if (selectedBaseIcon != selectedBaseIconOld)
            {															// 拠点への移動時のみ。休憩中にネクストを進めない
                yield return StartCoroutine(updateNextIconPos());     // ネクストアイコンX軸移動
            }

		    // Scene change to "QuestShow" with "default".
		    StartCoroutine(ChangeScene("QuestShow", "default"));
            yield return null;
        }       
       
        /// <summary>
        /// 画面外に行かないように調整
        /// </summary>
        /// <param name="toPos"></param>
        /// <returns></returns>
        public Vector2 checkScreenOver(Vector2 toPos)
        {
            // Clamp bounds are ±330 on x and ±255 on y.
            int scrW = 660 / 2;
            int scrH = 255;

            float Px = UIPanel.transform.localPosition.x;
            float Py = UIPanel.transform.localPosition.y;

            // The map must move opposite to the target, corrected for the panel offset. With Px 0
            // and a target at x 500, totouchX is -500; -500 + 0 < -330, so it clamps to -330.
            float totouchX = (-Px + -toPos.x);
            float totouchY = (-Py + -toPos.y);

            if (totouchX + Px < -scrW)  // Left
            {
                totouchX = -scrW - Px;
            }
            else if (totouchX + Px > scrW)  // Right
            {
                totouchX = scrW - Px;
            }
            // Same on y. With Py 20 and a target at y -300, totouchY is 280; 280 + 20 > 255, so it
            // becomes 255 - 20 = 235.
            if (totouchY + Py > scrH)  // Up
            {
                totouchY = scrH - Py;
            }
            else if(totouchY + Py < -scrH)  // Down
            {
                totouchY = -scrH - Py;
            }

            toPos = new Vector2(totouchX, totouchY);

            return toPos;
        }
       
        /// <summary>
        /// Baseクリック
        /// </summary>
        /// <param name="go"></param>
        void clickBaseObject(GameObject go)
        {
		    // Same single-tap gate as clickRoadIconObject.
		    if(touchCancel == false)
			{
				touchCancel = true;

				// The base's UIButtonMessage is switched off so this base cannot resend its click.
				go.transform.GetComponent<UIButtonMessage>().enabled = false;

				//ここに決定音（ベース）のSE
				SoundManager.Instance.PlaySE("SE010");

				Vector3 pos = go.transform.localPosition;
				// The unit stops 40 above the base's position.
				pos.y += 40.0f;

				// unitMoveEndBase runs when the unit arrives.
				MoveUnit(pos, "unitMoveEndBase", go);

                // The raid panel is blocked during the move.
                if (RaidBossInfo != null)
                {
                    //タッチキャンセルをかける
                    RaidBossInfo.GetComponent<BoxCollider>().enabled = false;
                }
			}
        }

        /// <summary>
        /// アニメーション後にマップの座標を移動する。
        /// </summary>
        void moveMapRoot(GameObject tgtObj)
        {
            // Pans without a sound.
            moveMapRoot(tgtObj, string.Empty);
        }

        /// <summary>
        /// アニメーション後にマップの座標を移動する。
        /// </summary>
        void moveMapRoot(GameObject tgtObj, string seName)
        {
            // The pan target is the object's local x and y, clamped to the screen bounds.
            Vector2 pos = new Vector2(tgtObj.transform.localPosition.x, tgtObj.transform.localPosition.y);
            pos = checkScreenOver(pos);

            // MapRoot moves there over 1 s in local space.
            iTween.MoveTo(MapRoot, iTween.Hash("x", pos.x, "y", pos.y, "time", 1.0f, "islocal", true));
            
            // Plays the sound only when a name is given.
            if(seName != string.Empty) {
                SoundManager.Instance.PlaySE(seName);
            }
        }

        /// <summary>
        /// 選択中の位置情報を更新
        /// </summary>
        /// <param name="go"></param>
        void updateSelectedPos(GameObject go)
        {
            // Works out whether go is a base or a road icon from its components. An object with
            // neither leaves every field unchanged.
            MapBaseObject mapBaseObject = go.GetComponent<MapBaseObject>();
            MapRoadIconObject mapRoadIconObject = go.GetComponent<MapRoadIconObject>();

            if (mapBaseObject != null)
            {
                // For a base, the area becomes the selection, the spot is cleared, and the area is
                // stored while "QuestSelectedSpot" is removed.
                this.selectedArea = mapBaseObject.Structure;
                this.selectedBaseIcon = go;
                this.selectedSpot = null;
                this.selectedRoadIcon = null;

                Singleton<G>.Instance.Storage.Set("QuestSelectedArea", this.selectedArea);
                Singleton<G>.Instance.Storage.Remove("QuestSelectedSpot");
            }
            else if (mapRoadIconObject != null)
            {
                // For a road icon, the spot becomes the selection; the spot's StartArea is stored
                // as "QuestSelectedArea", and AfterInit reads that key when the map is entered
                // again.
                this.selectedArea = null;
                this.selectedBaseIcon = null;
                this.selectedSpot = mapRoadIconObject.Structure;
                this.selectedRoadIcon = go;

                Singleton<G>.Instance.Storage.Set("QuestSelectedArea", this.selectedSpot.StartArea);
                Singleton<G>.Instance.Storage.Set("QuestSelectedSpot", this.selectedSpot);
            }
        }

        public GameObject GetMapBaseGo(AreaStructure area)
        {
            // Public wrapper for getMapBaseGo.
            return getMapBaseGo(area);
        }

        /// <summary>
        /// エリアに紐付いた基地ゲームオブジェクトを取得する
        /// </summary>
        /// <param name="area"></param>
        GameObject getMapBaseGo(AreaStructure area)
        {
            // Returns null before the base pool has been built.
            if (go_BaseIcons == null) { return null; }
            for (int i = 0; i < go_BaseIcons.Count; i++)
            {
                // Matches on area Id; the first matching icon is returned, or null if none
                // matches.
                if (go_BaseIcons[i].GetComponent<MapBaseObject>().Structure.Id == area.Id)
                {
                    return go_BaseIcons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// 指定SpotのGameObjectを返す
        /// </summary>
        /// <param name="spot"></param>
        /// <returns></returns>
        public GameObject getdRoadIconGo(SpotStructure spot)
        {
            // Linear search of the road-icon pool by spot Id; returns null when no icon matches.
            for (int i = 0; i < go_RoadIcons.Count; i++)
            {
                if (go_RoadIcons[i].GetComponent<MapRoadIconObject>().Structure.Id == spot.Id)
                {
                    return go_RoadIcons[i];
                }
            }
            return null;
        }

        #endregion 演出処理系

        #region イベント処理系

        /// <summary>
        /// マイページへ遷移する
        /// </summary>
        void GoMyPage()
        {
            // Scene change to "MyPage".
            StartCoroutine(ChangeScene("MyPage" , "default"));
        }

        /// <summary>
        /// インフォポップアップ
        /// </summary>
        void infoPopUp(String msg, Action okCallback )
        {
            // Plain popup with an OK callback.
            PopupArea.Instance.ShowG(msg, okCallback);
        }

        /// <summary>
        /// 　ステージクリア処理
        /// </summary>
        /// <returns></returns>
        public IEnumerator ClearStageAnimation(SpotStructure spot)
        {
            // Waits 1 s before deciding, which lets AfterInit finish building the icons.
            yield return new WaitForSeconds(1f);

            // 報酬を出して、最後の道だったら次に繋がるSpotを解放する。
            if (this.worldStatus.IsLastRoadSpot(spot))
            {
                GameObject go = null;
                AreaStructure startArea = spot.StartArea;
                AreaStructure endArea = spot.EndArea;

                // Same rule as the spot-reward popup: walk to the first unopened area of the
                // route, end area first.
                if (!this.worldStatus.IsOpenedArea(endArea))
                {
                    go = this.getMapBaseGo(endArea);
                }
                else if (!this.worldStatus.IsOpenedArea(startArea))
                {
                    go = this.getMapBaseGo(startArea);
                }

                if (go != null)
                {
                    Vector3 tgtPos = go.transform.localPosition;
                    tgtPos.y += 40;
                    // The unit walks 40 above the base, and unitMoveEndBase plays the route-open
                    // effect there.
                    this.MoveUnit(tgtPos, "unitMoveEndBase", go);
                }
                else
                {
                    // With both areas open there is nothing to reveal, so status is reloaded and
                    // the map redrawn.
                    this.initWorldStatus();
                    this.updateView();
                }
            }
            else
            {
                this.initWorldStatus();
                this.updateView();
            }
            // Requests the popup chain and marks it as running. Because the unit takes 0.45 s to
            // arrive, showRootOpen then waits for the popups to close.
            this.showStageClearPopupFlg = true;
            this.endShowPopupProcess = false;
        }

        #endregion イベント処理系

        #region デバッグ用処理系

        /// <summary>
        /// デバッグ用のログを生成する
        /// </summary>
        /// <returns></returns>
        public QuestResultLogStructure getDebugLog()
        {
            // Builds a sample result log: stage cleared for quest key "normal1" at stage index 0,
            // ClearQuest false, and an empty old world status.
            QuestResultLogStructure debugLog = new QuestResultLogStructure();
            debugLog.StageClear = true;
            debugLog.ClearQuest = false;
            debugLog.OpenedSecretBoxIndexes = new List<Int32>();
            debugLog.StageLog = new QuestStageLogStructure();
            debugLog.StageLog.QuestKey = "normal1";
            debugLog.StageLog.StageIndex = 0;
            debugLog.OldWorldStatus = new WorldStatusStructure();
            return debugLog;
        }
        
        /// <summary>
        /// マップデータを整形する
        /// </summary>
        /// <returns></returns>
        void serializeMapData()
        {
            // Writes single-quoted key/value text that lists every child of BaseIconRoot, RoadRoot
            // and RoadIconRoot with its transform values.
            mapData = string.Empty;
            mapData += "{\n";
            // base
            mapData += "    'Bases' : {\n";
            // Each base child needs a "BaseImage" child; its scale, offset and sprite name are
            // recorded with the base position.
            for (int i = 0; i < BaseIconRoot.transform.childCount; i++)
            {
                GameObject baseObj = BaseIconRoot.transform.GetChild(i).gameObject;
                GameObject child = baseObj.transform.FindChild("BaseImage").gameObject;

                UISprite bgSp = child.GetComponent<UISprite>();
                //                                  name                x                   y                       sx                          sy                           px                    py
                mapData += string.Format("        '{0}' : {{ 'x' : {1}, 'y' : {2}, 'sx' : {3}, 'sy' : {4}, 'px' : {5}, 'py' : {6},  'n' : '{7}' }},\n", baseObj.name, baseObj.transform.localPosition.x, baseObj.transform.localPosition.y, child.transform.localScale.x, child.transform.localScale.y, child.transform.localPosition.x, child.transform.localPosition.y, bgSp.spriteName);
            }
            mapData += "        },\n";

            // road
            mapData += "   'Roads' : {\n";
            for (int i = 0; i < RoadRoot.transform.childCount; i++)
            {
                GameObject road = RoadRoot.transform.GetChild(i).gameObject;
                // Each road needs a "Background" child with a UISprite.
                string roadSp = road.transform.FindChild("Background").gameObject.GetComponent<UISprite>().spriteName;
                string roadType;
                // The sprite name sets the size letter: "road_m_bg" gives m, "road_l_bg" gives l,
                // anything else gives s.
                if (roadSp == "road_m_bg")
                    roadType = "m";
                else if (roadSp == "road_l_bg")
                    roadType = "l";
                else
                    roadType = "s";
                //                                   name                x                          y                                  rot                                 long                         type
                mapData += string.Format("        '{0}' : {{ 'x' : {1}, 'y' : {2}, 'r' : {3}, 'l' : {4}, 's' : '{5}' }},\n", road.name, road.transform.localPosition.x, road.transform.localPosition.y, road.transform.localEulerAngles.z, road.transform.localScale.x, roadType);
            }
            mapData += "        },\n";

            // rotesIcon
            mapData += "    'RoadIcons' : {\n";
            // Road icons record only their name and local x and y.
            for (int i = 0; i < RoadIconRoot.transform.childCount; i++)
            {
                GameObject roadIcon = RoadIconRoot.transform.GetChild(i).gameObject;
                //                                             name                              x                                     y
                mapData += string.Format("        '{0}' : {{ 'x' : {1}, 'y' : {2} }},\n", roadIcon.name, roadIcon.transform.localPosition.x, roadIcon.transform.localPosition.y);
            }
            mapData += "        },\n";
            // The text is kept in mapData and not returned.
            mapData += "}\n";
        }

        #endregion デバッグ用処理系

        /// <summary>
        /// 常に呼ばれるUpdate処理（スマホ退避時にフォアグランドだと呼ばれない場合があるので
        /// OnUpdateを使ってパフォーマンス監視）
        /// </summary>
        public override void OnUpdate()
        {
            // The pinch is sampled every frame before the popup check.
            pinchOutUpdate();
            if (showStageClearPopupFlg)
            {
                // The flag is cleared before the coroutine starts, so one request starts exactly
                // one popup chain.
                showStageClearPopupFlg = false; //こうしないと2回表示されてしまう

                StartCoroutine(showStageClearPopup());
            }
        }
    
        /// <summary>
        /// ポップアップを入れてみる
        /// </summary>
        IEnumerator showStageClearPopup()
        {

            // A missing log, missing stage log or uncleared stage ends the chain at once and marks
            // it finished.
            if (questResultLog == null || questResultLog.StageLog == null || !questResultLog.StageClear)
            {
                endShowPopupProcess = true;
                yield break;
            }

            // The popups need the user's record of the played quest.
            UserQuestStructure uQuest = this.user.St.GetUQuest(questResultLog.StageLog.QuestKey);
            if (uQuest == null)
            {
                endShowPopupProcess = true;
                yield break;
            }

            // Reward, ability, unlock and notice popups appear only when the whole quest was
            // cleared. Each popup waits for its OK before the next is shown.
            if (questResultLog.ClearQuest)
            {
                bool checkGetReward = false;

                QuestStructure uQuestQuest = uQuest.Quest;
                // The clear reward is converted twice: once for the image and once for the summary
                // text.
                AssetBundleInfoStructure abInfo = uQuestQuest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
                // クリアした時の報酬UIを表示する
                String rewardMessage = String.Format(FormatText.GET_QUEST_CLEAR_REWARD, uQuestQuest.ClearRewardData.ToRewardObject().GetSummary());

                // Coins are appended only when some were retrieved.
                if (questResultLog.RetrievedCoin > 0)
                {
                    rewardMessage += String.Format(FormatText.RETRIEVE_COIN_FROM_PRESENT, questResultLog.RetrievedCoin);
                }

                PopupArea.Instance.ShowPicG(abInfo, rewardMessage, () =>
                {
                    checkGetReward = true;
                });

                // Polls once per frame until the OK callback runs.
                while (!checkGetReward) { yield return null; }
                    
                // A card ability unlocked by this quest gets its own popup.
                CardAbilityStructure cardAbility = uQuestQuest.CardAbility;
                
                if (cardAbility != null)
                {
                    bool checkOpenCardAbility = false;
                    PopupArea.Instance.ShowG(string.Format(FormatText.GET_ABILITY, uQuestQuest.TargetCard.Name, cardAbility.Name), () =>
                    {
                        checkOpenCardAbility = true;
                    });

                    while (!checkOpenCardAbility) { yield return null; }
                }

                // One popup per new quest, in list order. A main quest in another world stores the
                // current world and goes to MyPage when closed; a card quest shown during the
                // tutorial is skipped without a popup.
                List<QuestStructure> quests = user.St.GetNewQuests();
                for (int i = 0; i < quests.Count; i++)
                {
                    bool checkNextAreaOpen = false;
                    QuestStructure quest = quests[i];
                    AreaStructure questArea = quest.Area;

                    if (quest.QuestType == "main")
                    {
                        if (questArea.WorldId != this.selectedWorld.Id)
                        {
                            PopupArea.Instance.ShowG(FormatText.OPEN_NEW_AREA, () =>
                            {
                                checkNextAreaOpen = true;
                                Singleton<G>.Instance.Storage.Set("QuestSelectedWorld", selectedWorld);
                                GoMyPage();
                            });
                        }
                        else
                        {
                            PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_MAIN_QUEST, questArea.Name, quest.Name), () =>
                            {
                                checkNextAreaOpen = true;
                            });
                        }
                    }
                    else if (quest.QuestType == "card")
                    {
                        if(Singleton<G>.Instance.User.St.EndTutorial){
                            PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_CARD_QUEST, quest.Name, questArea.Name), () =>
                            {
                                checkNextAreaOpen = true;
                            });
                        }else{
                            checkNextAreaOpen = true;
                        }
                    }
                    else if (quest.QuestType == "free")
                    {
                        PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_FREE_QUEST, questArea.Name, quest.Name), () =>
                        {
                            checkNextAreaOpen = true;
                        });
                    }
                    else
                    {
                        PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_UNKNOWN_QUEST, questArea.Name, quest.Name), () =>
                        {
                            checkNextAreaOpen = true;
                        });
                    }

                    while (!checkNextAreaOpen) { yield return null; }
                }


                // 御礼を解放したかのチェック
                GeneralRestrictionStructure generalRestriction = GeneralRestrictionStructure.Get("item_function");
                // Checks whether clearing this quest key cleared every "item_function"
                // restriction.
                bool result = generalRestriction.AllRestrictionIsClearedBy<RestrictionClearQuest>(this.user.St, questResultLog.StageLog.QuestKey);

                // Unlock messages are joined with newlines; for example, both unlocks give the two
                // texts on separate lines.
                String OpenMsg = string.Empty;
                if (result)
                {
                    OpenMsg = FormatText.OPEN_RENSEI;
                }
                
                AreaStructure area = uQuestQuest.Area;

                if (area != null)
                {
                    // The area's gacha is checked against the same quest key.
                    GachaStructure gacha = area.GetAreaGacha(this.user.St);
                    if (gacha != null)
                    {
                        result = gacha.AllRestrictionIsClearedBy<RestrictionClearQuest>(this.user.St, questResultLog.StageLog.QuestKey);
                        if (result)
                        {
                            if (OpenMsg.Length > 0)
                            {
                                OpenMsg += "\n";
                            }
                            OpenMsg += FormatText.OPEN_NEW_GACHA;
                        }
                    }
                }
                
                
                // A single popup carries every unlock message.
                if (!String.IsNullOrEmpty(OpenMsg))
                {
                    bool checkNewFuncOpen = false;
                    PopupArea.Instance.ShowG(OpenMsg, () =>
                    {
                        checkNewFuncOpen = true;
                    });

                    while (!checkNewFuncOpen) { yield return null; }
                }

                // チュートリアル時の制御
                if(subTutorialObj != null && questResultLog.StageLog.QuestKey.IndexOf("main2") == 0 && !this.user.St.CompletedSubtutorialKeys.Contains("second_QuestShow")) {
                    subTutorialObj.SetActive(true);

                    // DRAGを制御する
                    UIDraggablePanel DragScroll = UIPanel.GetComponent<UIDraggablePanel>();
                    DragScroll.enabled = false;
                }
                // ダメージボーナス付与機能
                LocalStorageManager manager = new LocalStorageManager();
                // The damage bonus notice needs both the PvP chance and the local
                // "PvPDamageBonusChance" key. The key is deleted on OK, so the notice appears
                // once.
                if (this.user.St.PvP != null && this.user.St.PvP.EventUser.IsDamageBonusChance && manager.HasValue("PvPDamageBonusChance"))
                {
                    bool finishNoticeDamageBonus = false;
                    // DamageFactor is truncated to an int for the message.
                    string message = string.Format(FormatText.PVP_DAMAGE_BONUS_NOTICE, (int)this.user.St.PvP.EventUser.DamageFactor);
                    NormalPopup.Instance.Show(message, "OK", () => {
                        manager.Delete("PvPDamageBonusChance");
                        finishNoticeDamageBonus = true;
                    }, 150);
                    while (!finishNoticeDamageBonus) { yield return null; }
                }
            }

			// The chain is marked finished even when no popups were shown.
			endShowPopupProcess = true;

			//Raid関連
            if (!subTutorialObj.activeSelf && showRaidFlag)
            {
                // Waits for showRootOpen to finish its effect.
                while (!showRaidEffect) { yield return null; }
                //特別演出開始
                yield return Singleton<G>.Instance.StartCoroutine(showFindRaidBossAhimation(user.St.RaidBoss.FindBb));
            }
            else
            {
                // Re-enables taps when no raid animation follows.
                resetTouchCancel();
            }

            yield return null;
        }

		/// <summary>
		/// レイドボス出現演出
		/// </summary>
		IEnumerator showFindRaidBossAhimation(RaidBossBattleStructure findBb)
		{
			// The appearance effect sits on goAppearanceBoss.
			RaidBossAppearancePrefab effect = goAppearanceBoss.GetComponent<RaidBossAppearancePrefab>();
            // Boss name and level are filled in only when the found battle has a Boss.
            if (user.St.RaidBoss.FindBb != null && user.St.RaidBoss.FindBb.Boss != null)
            {
                effect.Init(user.St.RaidBoss.FindBb);
                yield return StartCoroutine(effect.setDatas(user.St.RaidBoss.FindBb.Boss.Name , user.St.RaidBoss.FindBb.BossLevel ));
            }
			Logger.Log("Boss出現 Id:" + findBb.Id);
			// The battle is stored for the raid scene and the selected quest removed, so the quest
			// scene is not entered by mistake.
			Singleton<G>.Instance.Storage.Set ("SelectedRaidBossBattle", findBb);
			Singleton<G>.Instance.Storage.Remove ("QuestSelectedQuest");

			// When the effect ends, it is handed this gameObject and "GoRaidBossShow" for the
			// scene change.
			yield return StartCoroutine (effect.ShowRaidBossEffect(gameObject, "GoRaidBossShow"));

			yield return null;
		}

		/// <summary>
		/// レイドボス戦へ遷移する
		/// </summary>
		public void GoRaidBossShow()
		{
			// The scene change runs through Singleton<G>.Instance's StartCoroutine.
			Singleton<G>.Instance.StartCoroutine(ChangeScene("RaidBossShow" , "default"));
		}

        /// <summary>
        /// チュートリアル用_スポット矢印アイコン点滅
        /// </summary>
        public void ViewSpotArrow()
        {
            // Lights the arrow only on the first road icon whose name starts with "Road2_3_1".
            for (int i = 0; i < go_RoadIcons.Count; i++)
            {
                GameObject road = go_RoadIcons[i];

                //道のidが2_3_1の時のみ矢印を光らせる
                if (road.name.IndexOf("Road2_3_1") == 0)
                {
                    MapRoadIconObject mapRoadObject = road.GetComponent<MapRoadIconObject>();
                    mapRoadObject.VisArrow();
                    //矢印を光らせ終わったらループから抜ける
                    break;
                }

            }
        }

        /// <summary>
        /// チュートリアル用_DRAG操作開放
        /// </summary>
        public void DragControlOK()
        {
            // Restores drag movement after the tutorial set the scale to zero.
            UIDraggablePanel DragScroll = UIPanel.GetComponent<UIDraggablePanel>();
            DragScroll.scale = new Vector3(1, 1, 0);
        }

        //-----------------------------------------------------------------------------------------
        // ピンチアウト処理

        
        /// <summary>
        /// ピンチアウト初期化
        /// </summary>
        public void pinchOutInit()
        {
            UIButtonMessage uiTouch;

            // Four touch hooks: on press, TouchStart2 and Touchchecker run; on release,
            // TouchRemove2 and Touchchecker run.
            uiTouch = goFrameScroll.AddComponent<UIButtonMessage>();
            uiTouch.target = gameObject;
            uiTouch.functionName = "TouchStart2";
            uiTouch.trigger = UIButtonMessage.Trigger.OnPress;

            uiTouch = goFrameScroll.AddComponent<UIButtonMessage>();
            uiTouch.target = gameObject;
            uiTouch.functionName = "TouchRemove2";
            uiTouch.trigger = UIButtonMessage.Trigger.OnRelease;

            uiTouch = goFrameScroll.AddComponent<UIButtonMessage>();
            uiTouch.target = gameObject;
            uiTouch.functionName = "Touchchecker";
            uiTouch.trigger = UIButtonMessage.Trigger.OnPress;

            uiTouch = goFrameScroll.AddComponent<UIButtonMessage>();
            uiTouch.target = gameObject;
            uiTouch.functionName = "Touchchecker";
            uiTouch.trigger = UIButtonMessage.Trigger.OnRelease;

            UIPanel UiPanelCom = UIPanel.GetComponent<UIPanel>();
            Vector4 CacPanelClip = UiPanelCom.clipRange;
            // The clip centre y follows the panel offset plus 25, with a height of 440.
            CacPanelClip.y = UIPanel.transform.localPosition.y * -1 +25;
            CacPanelClip.w = 440;
            UiPanelCom.clipRange = CacPanelClip;

            // BaseHigh is the guide's height at maximum zoom.
            BaseHigh = ZoomGuide.transform.localPosition.y;

            ZoomParts.SetActive(true);
        }

        /// <summary>
        /// Dragを調整する
        /// </summary>
        public void Touchchecker()
        {
            // While two or more touches are active and any has not ended, dragging is turned off
            // so the pinch does not also scroll. Otherwise drag scale returns to (1,1,0).
            UIDraggablePanel DragScroll = UIPanel.GetComponent<UIDraggablePanel>();
            int touch = Input.touchCount;
            if (Input.touchCount > 1)
            {
                for (int i = 0; i < touch; i++)
                {
                    if (Input.GetTouch(i).phase != TouchPhase.Ended)
                    {
                        DragScroll.scale = Vector3.zero ;
                        return;
                    }
                }
            }
            DragScroll.scale = new Vector3(1, 1, 0);
        }

        /// <summary>
        /// タッチ検知起点センサー
        /// </summary>
        public void TouchStart2()
        {
            // Acts only on exactly two touches.
            if (Input.touchCount == 2)
            {
                // 2本の指が未検知ならば、ドラッグを停止させて、ピンチイベント条件を揃えます。
                if (!runUpdate && ((Input.GetTouch(0).phase != TouchPhase.Ended) && (Input.GetTouch(1).phase != TouchPhase.Ended)))
                {
                    runUpdate = true;                                                       // 起動
                    Vector2 tPos0 = Input.GetTouch(0).position;
                    Vector2 tPos1 = Input.GetTouch(1).position;
                    oldDist = Vector2.Distance(tPos0, tPos1);                               // 最初の距離計測

                    BoxCollider collDragArea = goFrameScroll.GetComponent<BoxCollider>();   //ドラッグエリアの押し込み
                    Vector3 BoxColl = collDragArea.center;
                    BoxColl.z = -420;
                    collDragArea.center = BoxColl;

                    ViewArea.transform.localPosition = this.UIPanel.transform.localPosition * -1;   // ドラッグエリアから見える座標(ライン調整用)

                    ZoomParts.SetActive(true);                                              // 見せます
                    iTween tw = ZoomParts.GetComponent<iTween>();
                    if (tw != null)
                    {
                        tw.isRunning = false;
                        iTween.StopByName(ZoomParts, "ZoomIn");
                    }

                    iTween.MoveTo(ZoomParts, iTween.Hash("name", "ZoomIn", "x", -148, "islocal", true, "time", 0.25f));
                }

                // While a pinch is running, a new press re-measures the baseline so the scale does
                // not jump.
                if (runUpdate && ((Input.GetTouch(0).phase != TouchPhase.Ended) && (Input.GetTouch(1).phase != TouchPhase.Ended)))
                {
                    Vector2 tPos0 = Input.GetTouch(0).position;
                    Vector2 tPos1 = Input.GetTouch(1).position;
                    oldDist = Vector2.Distance(tPos0, tPos1);                               // 最初の距離計測
                    ViewArea.transform.localPosition = this.UIPanel.transform.localPosition * -1;   // ドラッグエリアから見える座標(ライン調整用)
                }
            }
        }

        /// <summary>
        /// アップデート中、一つ以上指が離れたらアップデートを中断
        /// </summary>
        public void TouchRemove2()
        {
            // The pinch ends when every remaining touch has ended: both touches with two fingers,
            // or the single one. Any other touch count leaves it running.
            bool run = false;
            if (runUpdate)
            {
                switch (Input.touchCount)
                {
                    case 2:
                        if ((Input.GetTouch(0).phase == TouchPhase.Ended) && (Input.GetTouch(1).phase == TouchPhase.Ended))
                        {
                            run = true;
                        }
                        break;
                    case 1:

                        if ((Input.GetTouch(0).phase == TouchPhase.Ended))
                        {
                            run = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            if (run)
            {
                // Restores the drag collider to z 0.
                BoxCollider collDragArea = goFrameScroll.GetComponent<BoxCollider>();       //ドラッグエリアの復元
                Vector3 BoxColl = collDragArea.center;
                BoxColl.z = 0;
                collDragArea.center = BoxColl;

                runUpdate = false;
            }
        }

        /// <summary>
        /// アップデート
        /// </summary>
        public void pinchOutUpdate()
        {
            // Rescales only during an active pinch, with exactly two touches and at least one
            // finger moving.
            if (runUpdate)
            {
                if (Input.touchCount == 2)
                {
                    Touch touch0 = Input.GetTouch(0);
                    Touch touch1 = Input.GetTouch(1);

                    if (touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved)
                    {
                        Vector2 tPos0 = Input.GetTouch(0).position;
                        Vector2 tPos1 = Input.GetTouch(1).position;
                        float dist = Vector2.Distance(tPos0, tPos1);

                        changeScaleFunc(dist);
                    }
                }
            }
        }
        /// <summary>
        /// スケール幅変更処理
        /// </summary>
        /// <param name="distance">スケール変更量</param>
        private void changeScaleFunc(float distance)
        {
            // ゲーム画面の表示位置を取得
            Vector2  tCenter;
            Vector2  vCenter;
            Vector2  zCenter;

            // マップ全体の中心点を保持
            tCenter     = new Vector2(MapRoot.transform.position.x, MapRoot.transform.position.y);

            // 表示範囲を保持
            vCenter     = new Vector2(ViewArea.transform.position.x, ViewArea.transform.position.y);

            // マップ中心と表示中心の距離を保持
            float cDist = Vector2.Distance(tCenter, vCenter);

            // マップの中心からみた表示エリアの中心の中心角(ラジアン)を計算
            float theta = (float)System.Math.Atan2((vCenter.y - tCenter.y),(vCenter.x - tCenter.x));
            
            // 現在のスケールを保持
            Vector3 scaleSave = MapRoot.transform.localScale;

	        // Step = (oldDist - distance) × 0.003, subtracted from the current scale and clamped.
	        // With oldDist 200, distance 300 and scale 0.6, the step is -0.3 and the scale becomes
	        // 0.9, so spreading the fingers zooms in.
	        float curnScale = MapRoot.transform.lossyScale.x;
            // 現在地
            float zoomTarget = scaleSave.x;

            // 前回比較
            float distance2 = (oldDist - distance) * 0.003f;

            // 前回の距離を計測
            oldDist = distance;

            // 次が完成予測表示位置
            float iScale = checkMinMax(scaleSave.x - distance2);

            // 0に近づかないように調整修正
            if (scaleSave.x == iScale)
            {
                // At a clamp limit the scale is unchanged and nothing else moves, although oldDist
                // is already updated.
                return;
            }
            // Only x and y are scaled; z is kept.
            scaleSave.x = iScale;
            scaleSave.y = iScale;
            MapRoot.transform.localScale = scaleSave;

            // subVal is the fraction across the zoom range: 0.35 gives 0, 1.0 gives 1, and 0.675
            // gives 0.5.
            float subVal = 1 - (MaxScale - iScale) / (MaxScale - MinScale);

            Vector3 tmp = new Vector3();

            tmp = ZoomGuide.transform.localPosition;

            // The guide rises to BaseHigh × subVal, and at minimum zoom it sits at 0.
            if (subVal > 0)
            {
                tmp.y = BaseHigh * subVal;
            }
            else
            {
                tmp.y = 0f;
            }

            //表示位置の微調整
            ZoomGuide.transform.localPosition = tmp;

            // ライン長さ調整
            Vector3 scaleLine = ZoomLine.transform.localScale;
            // The line's x scale matches the guide's height.
            scaleLine.x = tmp.y;
            ZoomLine.transform.localScale = scaleLine;

            // スケール変更後のスケールを保持
	        float newScale = MapRoot.transform.lossyScale.x;
            
            // スケール変更に基づく表示中心からみたマップ中心の距離を計算
            cDist /= curnScale;

            // 星からみた距離なので補正をかける
            cDist *= newScale; 

            // 表示中心からみたマップ中心の距離たま中心角を元に表示中心軸位置設定を微調整する。
	        zCenter = new Vector2(cDist * (float)System.Math.Cos(theta), cDist * (float)System.Math.Sin(theta))+tCenter;

            // 本当は最終的に出したものを代入できればいいんだけど。E3がらみで、動きのある物をx,yで代入できないくさい。
            Vector3 getLocal = ViewArea.transform.position;
            // The view centre keeps its angle from the map centre while its distance is scaled by
            // newScale / curnScale; a distance of 2 at scale 0.5 becomes 4 at scale 1.0. Only x
            // and y are written, so ViewArea keeps its z.
            getLocal.x = zCenter.x;
            getLocal.y = zCenter.y;
            ViewArea.transform.position = getLocal;
            
			//表示軸のシフト
			this.UIPanel.transform.localPosition = ViewArea.transform.localPosition * -1;	            // マップ位置を調整する
            // The panel is shifted opposite to ViewArea, and the clip centre follows it with the
            // same +25 y offset used in pinchOutInit.
            UIPanel UiPanelCom = UIPanel.GetComponent<UIPanel>();
            Vector4 CacPanelClip = UiPanelCom.clipRange;
            CacPanelClip.x = this.UIPanel.transform.localPosition.x * -1;
            CacPanelClip.y = this.UIPanel.transform.localPosition.y * -1 + 25;
            UiPanelCom.clipRange = CacPanelClip;
        }

        /// <summary>
        /// ダブルタップ
        /// </summary>
        private void DoubleTapZoom()
        {
            // Ignored while an iTween is on goFrameScroll.
            if (goFrameScroll.GetComponent<iTween>() == null)
            {
                float doubleTapVal;
                // Max状態の場合
                if (TapZoom < MaxScale)
                {
                // TapZoom toggles between MaxScale and MinScale. The ±100 is passed to
                // changeScaleFunc as a finger distance, so the step depends on oldDist: with
                // oldDist 300, a value of 100 gives (300 - 100) × 0.003 = 0.6 off the scale.
                TapZoom = MaxScale;
                doubleTapVal = 100f;
                } else {
                TapZoom = MinScale;
                doubleTapVal = -100f;
                }
                SoundManager.Instance.PlaySE("SE082");
                changeScaleFunc(doubleTapVal);
            }
        }

            /// <summary>
            /// ズームを更新する
            /// </summary>
            private void updateZoom(float val)
            {
                // Passes a finger distance straight to changeScaleFunc.
                changeScaleFunc(val);
            }

        /// <summary>
        /// リザルトからの復帰の際に表示をリセットする
        /// </summary>
        IEnumerator resetZoom()
        {
            // Tweens MapRoot back to scale 1 over 0.35 s; the panel offset and ZoomGuide are left
            // as they are.
            iTween.ScaleTo(MapRoot, iTween.Hash("x", 1f, "y", 1f, "time", 0.35f));
            yield return null;
        }

        /// <summary>
        /// マックスミニマム計算
        /// </summary>
        private float checkMinMax(float newScale)
        {
            // Clamps to the zoom range; for example, 1.2 becomes 1.0 and 0.2 becomes 0.35.
            if (newScale > MaxScale)
            {
                return MaxScale;
            } else if (newScale < MinScale) {
                return MinScale;
            }
            return newScale;
        }

        /// <summary>
        /// 消す
        /// </summary>
        private void ZoomOut_fin()
        {
            // Hides the zoom guide parts.
            ZoomParts.SetActive(false);
        }

        /// <summary>
        /// サブボタン
        /// </summary>
        private void initSubButtons()
        {
            // The button's own sound is cleared because changeWorldMap plays "SE010" itself.
            SetButtonEvent(changeWorldMapButton, "OnClick", gameObject, "changeWorldMap", true);
            UIButtonInteraction uiButtonInteraction = changeWorldMapButton.GetComponent<UIButtonInteraction>();
            if (uiButtonInteraction)
            {
                uiButtonInteraction.SE = String.Empty;
            }

            // The event button is wired only when checkEventQuest finds an open event; that same
            // check also grays the button or shows the new mark.
            if (this.checkEventQuest())
            {
                SetButtonEvent(ShowEventQuestButton, "OnClick", gameObject, "ShowEventQuest", true);
                uiButtonInteraction = ShowEventQuestButton.GetComponent<UIButtonInteraction>();
                if (uiButtonInteraction)
                {
                    uiButtonInteraction.SE = String.Empty;
                }
            }
        }

        private void changeWorldMap()
        {
            //ここに決定音SE
            SoundManager.Instance.PlaySE("SE010");

            // Scene change to "AreaSelect".
            StartCoroutine(ChangeScene("AreaSelect", "default"));
        }

        private void ShowEventQuest()
        {
            //ここに決定音SE
            SoundManager.Instance.PlaySE("SE010");

            // AfterInit resets this flag to false when the map is entered again.
            Singleton<G>.Instance.Storage.Set("ShowEventQuestButton" , true);
            StartCoroutine(ChangeScene("QuestShow", string.Empty));
        }

        /// <summary>
        /// EventQuestの有無でイベントボタンをグレーアウト
        /// </summary>
        private Boolean checkEventQuest()
        {
            // Only "event" and "pvp" quests that have a user record and whose restrictions are all
            // cleared count. checkpass never changes, so eventOpen becomes true on the first such
            // quest.
            Boolean eventOpen = false;
            Boolean cleared = false;
            Boolean checkpass = true;

            foreach (QuestStructure quest in QuestStructure.All())
            {
                if (quest.QuestType != "event" &&  quest.QuestType != "pvp")
                {
                    continue;
                }
                UserQuestStructure uQuest = user.St.GetUQuest(quest.Id);
                if (uQuest != null)
                {
                    if (uQuest.Quest.AllRestrictionIsCleared(user.St))
                    {
                        eventOpen = eventOpen || checkpass;
                        // The new mark appears if any counted quest is new.
                        cleared = cleared || uQuest.IsNew;
                    }
                }
            }
            if (!eventOpen)
            {
                // With no open event, the button sprite is tinted to half gray.
                ShowEventQuestButton.transform.FindChild("Sprite").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
            }

            if (cleared)
            {
                // The "NewMarc" child is switched on when any counted event quest is new.
                ShowEventQuestButton.transform.FindChild("NewMarc").gameObject.SetActive(true);
            }

            // The caller uses this to decide whether to wire the button.
            return eventOpen;
        }
    }
}
