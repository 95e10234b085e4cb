/*
 * Runs a world map screen. It chooses the world and area to show, builds base, road-icon and road
 * objects from prefabs, and moves the player unit and the map when an icon is tapped. AfterInit
 * runs once: it resolves the selection from storage or from the last cleared main quest, loads the
 * world status, and reads the last quest result, which can start a clear animation; it then draws
 * the view and places the unit. A tap moves the unit through MoveUnit, whose iTween oncomplete
 * callback (unitMoveEnd or unitMoveEndBase) then starts a scene change, a reward request or an
 * opening effect. The selection fields are written by updateSelectedPos and compared against their
 * Old copies by the animation coroutines. showStageClearPopupFlg passes work from the coroutines
 * to OnUpdate, which runs the popup chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UnityEngine;
using C.Quest.PageObject;

namespace C
{

    /// <summary>
    /// ワールド機構マネージャ.
    /// </summary>
    public class TutorialQuestIndexController : drataLorSceneBehaviour
    {
        #region General Variable（一般変数）

        public GameObject StatusWindow;

        public GameObject UIPanel;

        public GameObject MapRoot;

        public GameObject BaseIconRoot;

        public GameObject RoadIconRoot;

        public GameObject RoadRoot;

        public GameObject PlayerUnit;

        public GameObject WorldBackGround;

        public GameObject WorldTitle;

        /// <summary>
        /// Marker shown above the base of the area that holds the user's current main quest.
        /// updateNextIconView places it, and updateNextIconPos nudges it up or down.
        /// </summary>
        public GameObject goNextIcon;

        /// <summary>
        /// Base icon the marker was last placed over. Only updateNextIconView writes it.
        /// </summary>
        GameObject goNextTarget;

        /// <summary>
        /// Effect templates. showRootOpen, showAreaClear and showStageClear each clone one, play
        /// the clone and destroy it, so the template stays in the scene for the next run.
        /// </summary>
        public GameObject goRootOpenEffect;

        public GameObject goAreaClearEffect;

        public GameObject goStageClearEffect;

        public GameObject goAreaTitle;

        public GameObject PlayerUnitPrefab;

        public GameObject RoadPrefab;

        public GameObject BasePrefab;

        public GameObject RoadIconPrefab;

        // ユーザー
        User user;

        // ワールドステータス
        WorldStatusStructure worldStatus;

        // 選択ワールド
        public WorldStructure selectedWorld;

        // 選択エリア
        public AreaStructure selectedArea;

        // 選択スポット
        public SpotStructure selectedSpot;

        // 直前に実施したクエストの結果ログ
        public QuestResultLogStructure questResultLog;

        /// <summary>
        /// Currently selected base icon, and the one handled on the last run of updateNextIconPos.
        /// That coroutine compares the pair so it can skip when the selection has not changed.
        /// </summary>
        GameObject selectedBaseIcon;

        GameObject selectedBaseIconOld;

        /// <summary>
        /// Currently selected road icon and its previous value. activeSpot compares them so its pop
        /// animation plays only for a newly chosen spot.
        /// </summary>
        GameObject selectedRoadIcon;

        GameObject selectedRoadIconOld;

        /// <summary>
        /// Set when the marker was raised because the selected base sat directly under it. The last
        /// branch of updateNextIconPos reads it so that a later road selection can lower the marker
        /// once, and then clears it.
        /// </summary>
        bool nextPlayerContactFlg = false;

        /// <summary>
        /// Built on the first view update, one object per area, spot and road of selectedWorld.
        /// Each list is matched by index to the world's own list.
        /// </summary>
        List<GameObject> go_BaseIcons;

        List<GameObject> go_RoadIcons;

        List<GameObject> go_Roads;

        GameObject playerUnit;

        /// <summary>
        /// Raised by showStageClear, showAreaClear and ClearStageAnimation. OnUpdate clears it and
        /// starts showStageClearPopup, so the popup chain starts once per raise.
        /// </summary>
        public bool showStageClearPopupFlg = false;

        /// <summary>
        /// Both are only ever set to true: start when showStageClearPopup begins, end on each of
        /// its exit paths.
        /// </summary>
        public bool endShowPopupProcess;

        public bool startShowPopupProcess;

        #endregion

        #region Methods　（メソッド）

#region Contoller methods

        /// <summary>
        /// 初期化時呼ばれます.
        /// </summary>
        public override void AfterInit()
        {

            // ユーザー取得
            user = Utility.Singleton<Utility.G>.Instance.User;


            // The stored area wins when present. Because updateSelectedPos writes this key on
            // every selection, returning to this scene reopens the area or road start area chosen
            // last time.
            selectedArea = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedArea") as AreaStructure;

            // 表示ワールドを決定
            if (selectedArea != null)
            {
                selectedWorld = selectedArea.World;
            }
            else
            {
                // Fallback order when no area is stored: the stored world, then the world of the
                // last cleared main quest, then world "1".
                selectedWorld = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedWorld") as WorldStructure;
                QuestStructure lastCleardQuest = null;

                if (selectedWorld == null)
                {
                    // 直前にクリアしたメインクエストを取得
                    lastCleardQuest = user.St.GetCurrentCleardMainQuest();
                    if (lastCleardQuest != null)
                    {
                        selectedWorld = lastCleardQuest.Area.World;
                    }
                    else
                    {
                        selectedWorld = WorldStructure.Get("1");
                    }
                }

                // World "1" always opens at its first area, even if the last cleared quest lies
                // elsewhere in it. Every branch that reads Areas[0] requires the world to have at
                // least one area.
                if (selectedWorld.Id == "1")
                {
                    selectedArea = selectedWorld.Areas[0]; // 初期表示エリアは0とする
                }
                else if (lastCleardQuest != null)
                {
                    // Reached only when the world came from the last cleared quest. A world read
                    // from storage leaves lastCleardQuest null and falls through to the first
                    // area.
                    selectedArea = lastCleardQuest.Area; // 初期表示エリアは直前にクリアしたクエストの対戦場所
                }
                else
                {
                    selectedArea = selectedWorld.Areas[0]; // 初期表示エリアは0とする
                }
            }

            // ワールドステータス取得
            initWorldStatus();

            #region チュートリアル時にmapを表示させない

            // While the tutorial is unfinished, the draggable panel's scale is zeroed on all three
            // axes, so the map cannot be dragged.
            if (!user.St.EndTutorial)
            {
                UIDraggablePanel uiDraggablePanel = UIPanel.GetComponent<UIDraggablePanel>();
                uiDraggablePanel.scale = new Vector3(0, 0, 0);
            }
            
            #endregion

            // The result of the quest that was just played decides whether a clear effect or a
            // return position is needed.
            questResultLog = Utility.Singleton<Utility.G>.Instance.Storage.Pop("QuestResultStructure") as QuestResultLogStructure;

            if (questResultLog != null && questResultLog.StageLog != null)
            {
                UserQuestStructure userQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);

                if (userQuest != null)
                {
                    QuestStructure quest = userQuest.Quest;

                    // A null spot means the quest is not tied to a road spot on the map; this is
                    // the plaza case below.
                    SpotStructure crntSpot = SpotStructure.GetByQuest(quest);

                    if (crntSpot != null)
                    {
                        // スポットのクエストをプレイしていた
                        if (questResultLog.StageClear)
                        {
                            // ステージクリア(すでに演出済み)
                            selectedSpot = crntSpot;
                            // Clearing selectedArea stops updateBaseIconView from selecting a
                            // base, which would also reset selectedSpot. The spot stays selected
                            // and the unit starts on its road icon.
                            selectedArea = null;
                            // The map first draws the state before the clear. ClearStageAnimation
                            // later compares against this old status to decide where the unit
                            // walks, and then reloads the current status.
                            initWorldStatus(questResultLog.OldWorldStatus);
                            StartCoroutine(ClearStageAnimation(crntSpot));
                        }
                        else
                        {
                            // 道の途中
                            AreaStructure startArea = crntSpot.StartArea;
                            AreaStructure endArea = crntSpot.EndArea;

                            // Returning from a spot quest that was not cleared: the unit goes back
                            // to the end area if it is open, else the start area. If neither is
                            // open, the selection from above stays.
                            if (worldStatus.IsOpenedArea(endArea))
                            {
                                selectedArea = endArea;
                            }
                            else if (worldStatus.IsOpenedArea(startArea))
                            {
                                selectedArea = startArea;
                            }
                        }
                    }
                    else
                    {
                        // 現在広場にいる場合
                        if (questResultLog.ClearQuest)
                        {
                            // ボスクエストクリアなど、最終クエストをクリアした場合

                            // メインストーリーの最終クエストの次のクエストがクリアできるようになる場合
                            QuestStructure newMainQuest = user.St.GetCurrentMainQuest();
                            // Only a main quest clear that leaves a next main quest plays an
                            // effect. For example, if the next main quest's area is in world "2"
                            // while world "1" is shown, the area clear effect plays; if it is in
                            // the same world, the stage clear effect plays instead.
                            if (newMainQuest != null && quest.QuestType == "main")
                            {
                                if (newMainQuest.Area.WorldId != selectedWorld.Id) // 1章.7が開放されても1.6から行けるので演出出さない
                                {
                                    StartCoroutine(showAreaClear());
                                }
                                else
                                {
                                    StartCoroutine(showStageClear());
                                }
                            }
                        }

                    }

                }
            }


            #region ユーザー情報の表示に使用する世界マップボタンを通った場合のみユーザー情報の更新

            // The flag is read as a bool only when present. Once it is seen as true it is stored
            // back as false, so it applies to a single visit.
            if (Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestTapWorldButton") != null)
            {
                var tapButton = (bool)Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestTapWorldButton");

                if (tapButton)
                {
                    Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestTapWorldButton", false);
                }
            }

            #endregion

            // View更新
            updateView();

            // プレイヤーユニットの位置初期化
            initPlayerUnitPosition();
        }


        /// <summary>
        /// ワールドステータスを初期化する.
        /// </summary>
        public void InitWorldStatus()
        {
            // Public entry to reload the world status from the user's current state.
            initWorldStatus();
        }


        /// <summary>
        /// ワールドステータスを初期化する.
        /// </summary>
        void initWorldStatus()
        {
            // Status is looked up again by world id each time, so calling this after a reward or
            // clear picks up the newly opened areas and roads.
            worldStatus = user.St.GetWorldStatus(selectedWorld.Id);
        }


        /// <summary>
        /// ワールドステータスを指定して、初期化する.
        /// </summary>
        void initWorldStatus(WorldStatusStructure worldStatus)
        {
            // Used to show a saved status, such as the one from before a quest, instead of the
            // live one.
            this.worldStatus = worldStatus;
        }


        /// <summary>
        /// View再描画に使われるデータ更新メソッド.
        /// </summary>
        public void UpdateView()
        {
            // Public entry so other components can redraw the whole map.
            updateView();
        }


        /// <summary>
        /// View再描画に使われるデータ更新メソッド.
        /// </summary>
        void updateView()
        {
            // Order matters. Bases come before road icons because a base match calls
            // updateSelectedPos, which nulls selectedSpot. The next marker comes last because it
            // reads the base icons already parented under BaseIconRoot.
            updateWorldTitle();
            updateWorldBackground();
            updateStatusWindowView();
            updateBaseIconView();
            updateRoadIconView();
            updateRoadView();
            updateNextIconView();
        }


        /// <summary>
        /// プレイヤーユニットと世界マップの初期場所を決定する
        /// </summary>
        public void initPlayerUnitPosition()
        {
            // The unit is placed before the map is centred; both read the same selected icon.
            updatePlayerUnitView();
            initWorldMapPosition();
        }


        /// <summary>
        /// ワールドタイトルUI更新.
        /// </summary>
        void updateWorldTitle()
        {
            UILabel uILabel = WorldTitle.GetComponent<UILabel>();
            // Title text comes from the selected world's Name.
            uILabel.text = selectedWorld.Name;
        }


        /// <summary>
        /// ワールド背景画像UI更新.
        /// </summary>
        void updateWorldBackground()
        {
            UISprite uISprite = WorldBackGround.GetComponent<UISprite>();
            // Background sprite is chosen by name from the selected world.
            uISprite.spriteName = selectedWorld.WorldMapBgSpriteName;
        }

        /// <summary>
        /// ステータスウィンドウ更新.
        /// </summary>
        void updateStatusWindowView()
        {

            // ステータスウィンドウ取得
            var statusWindowObject = StatusWindow.GetComponent<StatusWindowObject>();

            // Viewに反映
            statusWindowObject.Init(user.St);
            // Init hands the window the user's status before UpdateView draws it, so both calls
            // are needed on each refresh.
            statusWindowObject.UpdateView();
        }


        /// <summary>
        /// ベースアイコンView更新.
        /// </summary>
        void updateBaseIconView()
        {
            // The list is built only once, sized to the area count at that moment. Later calls
            // reuse the same objects and assume the world still has as many areas.
            if (go_BaseIcons == null)
            {
                go_BaseIcons = new List<GameObject>();
                for (int i = 0; i < selectedWorld.Areas.Count; i++)
                {
                    var go = GetInstantiate(BasePrefab);
                    go_BaseIcons.Add(go);
                }
            }

            var baseIconRoot = BaseIconRoot.transform;
            int areaIndex = 0;
            foreach (var area in selectedWorld.Areas)
            {
                var go = go_BaseIcons[areaIndex];
                // Parenting is redone on every call; it has no effect once the icon is already
                // under the root.
                go.transform.parent = baseIconRoot;

                // PageObject 取得
                var mapBaseObject = go.GetComponent<MapBaseObject>();

                // クエスト情報を登録
                mapBaseObject.Init(area, worldStatus);

                // Viewに反映
                mapBaseObject.UpdateView();

                // クリック禁止
                if (mapBaseObject.IsOpened && user.St.EndTutorial)
                {
                    mapBaseObject.GetComponent<BoxCollider>().enabled = true;
                }
                else
                {
                    mapBaseObject.GetComponent<BoxCollider>().enabled = false;
                    mapBaseObject.QuestNum.SetActive(false);
                }

                // スクロールのための位置
                if (selectedArea != null)
                {

                    // The base of the selected area becomes the selected base icon.
                    // updateSelectedPos also stores the area and clears any selected spot.
                    if (area.Id == selectedArea.Id)
                    {
                        updateSelectedPos(go);
                    }
                }

                areaIndex++;
            }

        }


        /// <summary>
        /// ロードアイコンView更新.
        /// </summary>
        void updateRoadIconView()
        {
            // Same lazy one-time build as the bases, one icon per spot of the world.
            if (go_RoadIcons == null)
            {
                go_RoadIcons = new List<GameObject>();
                for (int i = 0; i < selectedWorld.Spots.Count; i++)
                {
                    var go = GetInstantiate(RoadIconPrefab);
                    go_RoadIcons.Add(go);
                }
            }

            var roadIconRoot = RoadIconRoot.transform;
            int spotIndex = 0;
            foreach (var spot in selectedWorld.Spots)
            {
                var go = go_RoadIcons[spotIndex];
                go.transform.parent = roadIconRoot;
                var mapRoadIconObject = go.GetComponent<MapRoadIconObject>();

                // クエスト情報を登録
                mapRoadIconObject.Init(spot, worldStatus);

                // Viewに反映
                mapRoadIconObject.UpdateView();

                // クリック有効化
                if (mapRoadIconObject.IsOpened)
                {
                    // Road icons follow only their opened state; unlike bases, they are not
                    // blocked during the tutorial.
                    go.GetComponent<BoxCollider>().enabled = true;
                }
                else
                {
                    go.GetComponent<BoxCollider>().enabled = false;
                }

                // Matches the spot kept from AfterInit. This only succeeds when selectedArea was
                // null, because a base match earlier in updateView clears selectedSpot.
                if (selectedSpot != null && spot.Id == selectedSpot.Id)
                {
                    updateSelectedPos(go);
                }

                // After the tutorial, icons whose object name starts with "Road2_3_1" show their
                // arrow.
                if (Utility.Singleton<Utility.G>.Instance.User.St.EndTutorial)
                {
                    if (go.name.IndexOf("Road2_3_1") == 0)
                    {
                        mapRoadIconObject.VisArrow();
                    }
                }

                spotIndex++;
            }
        }

        /// <summary>
        /// ネクストアイコンView更新.
        /// </summary>
        void updateNextIconView()
        {
            // The base for the current main quest's area gets the marker. With no current main
            // quest, the marker simply stays hidden.
            QuestStructure newMainQuest = user.St.GetCurrentMainQuest();

            // Hidden first, so it stays hidden when no base matches.
            goNextIcon.SetActive(false);
            var baseIconRoot = BaseIconRoot.transform;

            int areaCount = selectedWorld.Areas.Count;
            for (int i = 0; i < areaCount; i++)
            {
                // Children are read by position, so the first areaCount children of BaseIconRoot
                // must be the base icons in area order.
                var go = baseIconRoot.GetChild(i).gameObject;

                // PageObject 取得
                var mapBaseObject = go.GetComponent<MapBaseObject>();
                if (newMainQuest != null && mapBaseObject.Structure.Id == newMainQuest.Area.Id)
                {
                    goNextTarget = go;

                    var pos = goNextTarget.transform.localPosition;
                    // Example: a base at local (100, 50) puts the marker at (100, 140, -40), that
                    // is 90 units higher and in front of the map.
                    goNextIcon.transform.localPosition = new Vector3(pos.x, pos.y + 90f, -40f);
                    StartCoroutine(updateNextIconPos());
                    goNextIcon.SetActive(true);

                    // Only the first matching base is used.
                    return;
                }

            }
        }

        IEnumerator updateNextIconPos()
        {
            var moveUpFlg = false;
            var moveExeFlg = false;
            // Exits at once when the selection has not changed since the last run; this also holds
            // when both are null.
            if (selectedBaseIcon == selectedBaseIconOld) 
            {
                yield break;
            }

            if (selectedBaseIcon != null)
            {
                // The selected base counts as under the marker when its x is within 10 units
                // either side. For example, with the marker at x 100, a base at x 95 raises the
                // marker and sets the contact flag.
                if (goNextIcon.transform.localPosition.x - 10 <= selectedBaseIcon.transform.localPosition.x && selectedBaseIcon.transform.localPosition.x <= goNextIcon.transform.localPosition.x + 10)
                {
                    nextPlayerContactFlg = true;
                    moveUpFlg = true;
                    moveExeFlg = true;
                }
                else if (selectedRoadIcon != null)
                {
                    moveUpFlg = false;
                    moveExeFlg = true;
                }
            }
            else if (selectedRoadIcon != null && !selectedRoadIcon.name.Contains("Road"))
            {
                moveUpFlg = false;
                moveExeFlg = true;
            }
            else if (selectedBaseIcon != selectedBaseIconOld && selectedRoadIcon != null && selectedBaseIcon != null)
            {
                moveUpFlg = false;
                moveExeFlg = true;
            }
            else if (selectedBaseIconOld != null && selectedRoadIcon.name.Contains("Road") && nextPlayerContactFlg)
            {
                moveUpFlg = false;
                moveExeFlg = true;
                nextPlayerContactFlg = false;
            }
            // Any case not matched above leaves the marker where it is.
            if (!moveExeFlg)
            {
                yield break;
            }

            if (moveUpFlg)
            {
                // Raise and lower use the same small distance and duration, so an up move followed
                // by a down move returns the marker to its start.
                iTween.MoveAdd(goNextIcon, iTween.Hash("islocal", true, "y", 0.15f, "time", 0.1f, "easetype", iTween.EaseType.easeOutElastic));
            }
            else
            {
                iTween.MoveAdd(goNextIcon, iTween.Hash("islocal", true, "y", -0.15f, "time", 0.1f, "easetype", iTween.EaseType.easeOutElastic));
            }

            // Records the handled selection so the next call with the same base exits early. The
            // 0.7 s wait keeps callers that yield on this coroutine paused until the motion
            // settles.
            selectedBaseIconOld = selectedBaseIcon;
            yield return new WaitForSeconds(0.7f);
        }


        /// <summary>
        /// ユニットを移動させる.
        /// </summary>
        /// <param name="tgtPos"></param>
        public void MoveUnit(Vector3 tgtPos, string compFuncName, GameObject go)
        {
            // The oncomplete callback is sent to this controller by default.
            MoveUnit(tgtPos, compFuncName, go, this.gameObject);
        }

        /// <summary>
        /// ユニットを移動させる.
        /// </summary>
        /// <param name="tgtPos"></param>
        public void MoveUnit(Vector3 tgtPos, string compFuncName, GameObject go, GameObject completeTarget)
        {
            // A new move is ignored while an enabled iTween sits on the unit, so taps during a
            // walk are dropped rather than queued.
            var crntITween = PlayerUnit.GetComponent<iTween>();
            if (crntITween == null || !crntITween.enabled)
            {
                // The hash drives a 0.45 s local move in x and y only; z stays as it is.
                var iTweenHash = new Hashtable();
                iTweenHash.Add("islocal", true);
                iTweenHash.Add("x", tgtPos.x);
                iTweenHash.Add("y", tgtPos.y);
                iTweenHash.Add("time", 0.45f);
                iTweenHash.Add("oncomplete", compFuncName);
                // iTween calls the method named by compFuncName on completeTarget when the move
                // ends.
                iTweenHash.Add("oncompletetarget", completeTarget);

                // The ease type is picked at random from this list on each move.
                List<iTween.EaseType> easeTypes = new List<iTween.EaseType>();
                easeTypes.Add(iTween.EaseType.easeInOutSine);
                easeTypes.Add(iTween.EaseType.easeInOutCirc);
                easeTypes.Add(iTween.EaseType.spring);
                easeTypes.Add(iTween.EaseType.easeInBack);
                var easeType = UnityEngine.Random.Range(0, easeTypes.Count - 1);

                iTweenHash.Add("easetype", easeTypes[easeType]);

                if (go != null)
                {
                    // The tapped object becomes the argument of the completion method, so
                    // unitMoveEnd or unitMoveEndBase learns which icon was reached. With null, the
                    // method is called without it.
                    iTweenHash.Add("oncompleteparams", go);
                }

                SoundManager.Instance.PlaySE("SE011");
                iTween.MoveTo(PlayerUnit, iTweenHash);

                // The map starts scrolling toward the same object at the same time as the walk,
                // over 1 s versus the walk's 0.45 s.
                moveMapRoot(go);
            }
        }


        /// <summary>
        /// クリックされたイベントオブジェクト(道)へキャラクターを移動させる.
        /// </summary>
        /// <param name="go"></param>
        public void clickRoadIconObject(GameObject go)
        {
            // The unit walks to the icon's own local position. unitMoveEnd runs on arrival and
            // decides what the spot does.
            Vector3 tgtPos = go.transform.localPosition;
            MoveUnit(tgtPos, "unitMoveEnd", go);
        }

        void unitMoveEnd(GameObject go)
        {
            // PageObject 取得
            var mapRoadIconObject = go.GetComponent<MapRoadIconObject>();
            var spot = mapRoadIconObject.GetStructure();
            // The spot is marked selected and stored before its event runs, so a scene change
            // below already carries the selection.
            updateSelectedPos(go);

            if (spot.EventTypeKey == "quest")
            {

                // もしQuestになる
                // アイコンを点灯させる
                // クエスト選択シーンへ遷移

                // Questエントリから
                // クエスト選択画面へ


                // クエスト決定
                var quest = spot.Quest;

                // A quest that costs more than the maximum points can never be paid for. Example:
                // maximum 10 and cost 12 shows this message; maximum 10, cost 5 and current 3
                // falls to the recovery offer below.
                if (user.St.MaxQuestPt < quest.QuestPt)
                {
                    PopupArea.Instance.Show(FormatText.NOT_ENOUGH_QUEST_PT);
                }
                else if (quest.QuestPt <= user.St.CurrentQuestPt)
                {
                    // Enough current points lead straight on to the quest.
                    StartCoroutine(onCheckpointQuest(go));
                }
                else
                {
                    // The offer receives the user's coin, and its callback resumes the same flow.
                    // The coroutine is started on the Utility.G singleton instance rather than on
                    // this component.
                    PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin
                                                , delegate ()
                                                {
                                                    Utility.Singleton<Utility.G>.Instance.StartCoroutine(onCheckpointQuest(go));
                                                }
                                            );
                }
            }
            else if (spot.EventTypeKey == "reward")
            {
                // Reward spots skip the point checks entirely.
                StartCoroutine(onCheckpointReward(go));
            }
        }

        IEnumerator onCheckpointQuest(GameObject go)
        {
            // The window is refreshed first, since points may have just been recovered.
            updateStatusWindowView();
            // Nothing happens if a scene change is already under way, so a second callback cannot
            // start another transition.
            if (!SceneChangeManager.Instance.OnSceneChange)
            {
                // Started without waiting, so the marker moves alongside the icon animation.
                StartCoroutine(updateNextIconPos());
                // アイコンが青く光る
                yield return StartCoroutine(activeSpot(go));

                var mapRoadIcon = go.GetComponent<MapRoadIconObject>();
                var spot = mapRoadIcon.GetStructure();

                // The quest is stored for the next scene, and that scene is loaded, only when
                // validateUcardCount(user) passes.
                if (validateUcardCount(user))
                {
                    // クエスト対戦シーンへ進む
                    Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedQuest", spot.Quest);
                    StartCoroutine(ChangeScene("QuestHelper"));
                }
            }

            yield return null;
        }

        IEnumerator onCheckpointReward(GameObject go)
        {
            // Same scene change guard as onCheckpointQuest.
            if (!SceneChangeManager.Instance.OnSceneChange)
            {
                // お消える
                yield return StartCoroutine(eraseIcon(go));

                var mapRoadIcon = go.GetComponent<MapRoadIconObject>();
                var spot = mapRoadIcon.GetStructure();

                yield return StartCoroutine(getQuestSpotReward(spot));
            }
            else
            {
                yield return null;
            }
        }

        public IEnumerator getQuestSpotReward(SpotStructure spot)
        {
            var getQuestSpotReward = new GetQuestSpotReward();
            // The request is keyed by the spot's id.
            getQuestSpotReward.St.SpotKey = spot.Id;

            var requestSuccess = false;
            yield return StartCoroutine(getQuestSpotReward.Process(
                                                                    delegate (bool result)
                                                                    {
                                                                        if (result)
                                                                        {
                                                                            requestSuccess = true;
                                                                        }
                                                                    }
                                                                ));

            // The request callback sets the flag only on success, so a failed request ends the
            // coroutine here instead of leaving the loop below waiting on every frame.
            if (!requestSuccess)
            {
                yield break;
            }
            while (!requestSuccess)
            {
                yield return null;
            }

            // From here on the request succeeded and its result carries the reward data.
            var rewardObject = getQuestSpotReward.St.RewardData.ToRewardObject();
            SoundManager.Instance.PlaySE("SE029");
            var abInfo = rewardObject.GetImageAssetBundleInfo();
            // The popup callback runs when it is closed. At that point worldStatus still holds the
            // status from before this reward, so the checks inside compare against the old map.
            PopupArea.Instance.ShowPicG(abInfo, string.Format(FormatText.GET_QUEST_SPOT_REWARD, rewardObject.GetSummary()),
                delegate ()
                {
                    // Clear ワールドステータスが最後の道アクティベイトになる場合は、
                    // 道クリア演出があるので、

                    // スムーズに移動する
                    if (worldStatus.IsLastRoadSpot(spot))
                    {
                        // 次の広場を決定
                        // 次の広場が開放されていない場合は 道の近くの広場へ移動する
                        // 次の広場が開放されている場合は ワールドステータスを初期化して、初期化処理を実行

                        GameObject tgtBase = null;
                        AreaStructure startArea = spot.StartArea;
                        AreaStructure endArea = spot.EndArea;

                        if (!worldStatus.IsOpenedArea(endArea))
                        {
                            tgtBase = getMapBaseGo(endArea);
                        }
                        else if (!worldStatus.IsOpenedArea(startArea))
                        {
                            tgtBase = getMapBaseGo(startArea);
                        }

                        if (tgtBase != null)
                        {
                            var tgtBasePos = tgtBase.transform.localPosition;
                            // The same 40 unit lift used in clickBaseObject puts the unit just
                            // above the base.
                            tgtBasePos.y += 40f;
                            MoveUnit(tgtBasePos, "unitMoveEndBase", tgtBase);
                        }
                        else
                        {
                            // Both ends already open: no walk is needed, only a redraw with the
                            // new status.
                            initWorldStatus();
                            updateView();
                        }
                    }
                    else
                    {
                        // ワールドステータスを初期化して、初期化処理を実行
                        initWorldStatus();
                        updateView();
                    }

                }
            );

            yield return null;
        }

        IEnumerator activeSpot(GameObject go)
        {

            // Tapping the same road icon again skips the pop animation and its 0.7 s wait.
            if (selectedRoadIcon == selectedRoadIconOld)
            {
                yield break;
            }

            var pos = go.transform.localPosition;
            // Moving to z -50 and raising the sprite depth to 54 draws the chosen icon in front of
            // the others during the animation.
            pos.z = -50f;
            go.transform.localPosition = pos;

            var IconActive = go.transform.FindChild("IconActive").gameObject;
            var icon = IconActive.transform.FindChild("Icon").gameObject;
            icon.GetComponent<UISprite>().depth = 54;
            yield return new WaitForSeconds(0.1f);
            SoundManager.Instance.PlaySE("SE014");
            // The new icon hops up by 0.2 while the previously chosen icon, if any and different,
            // drops by the same amount.
            iTween.MoveAdd(icon, iTween.Hash("islocal", true, "y", 0.2f, "time", 0.75f, "easetype", iTween.EaseType.easeOutElastic));

            if (selectedRoadIcon != null && selectedRoadIcon != selectedRoadIconOld && selectedRoadIconOld != null)
            {
                iTween.MoveAdd(selectedRoadIconOld.transform.FindChild("IconActive/Icon").gameObject, iTween.Hash("islocal", true, "y", -0.2f, "time", 0.75f, "easetype", iTween.EaseType.easeOutElastic));
            }

            // After a 1 s delay the whole icon fades to alpha 0 over 0.25 s.
            TweenAlpha.Begin(go, 0.25f, 0f).delay = 1;

            // Recorded so a repeat tap on this icon is skipped. The 0.7 s wait delays the caller's
            // scene change until the hop is visible.
            selectedRoadIconOld = selectedRoadIcon;
            yield return new WaitForSeconds(0.7f);
        }

        IEnumerator eraseIcon(GameObject go)
        {

            // Same forward z and depth change as activeSpot, so the erased icon draws on top.
            var pos = go.transform.localPosition;
            pos.z = -50f;
            go.transform.localPosition = pos;

            var IconActive = go.transform.FindChild("IconActive").gameObject;
            var IconGray = go.transform.FindChild("IconGray").gameObject;
            var icon = IconActive.transform.FindChild("Icon").gameObject;
            icon.GetComponent<UISprite>().depth = 54;
            // The active layer fades out over 1 s after 0.65 s, while its icon hops after 0.15 s.
            // The gray layer is turned on with its own icon hidden, so only the gray base remains.
            TweenAlpha.Begin(IconActive, 1f, 0f).delay = 0.65f;
            iTween.MoveAdd(icon, iTween.Hash("delay", 0.15f, "islocal", true, "y", 0.2f, "time", 0.75f, "easetype", iTween.EaseType.easeOutElastic));

            IconGray.SetActive(true);
            IconGray.transform.FindChild("Icon").gameObject.SetActive(false);

            // Waits only for the hop delay; the fade keeps running after this coroutine ends.
            yield return new WaitForSeconds(0.15f);
        }



        /// <summary>
        /// ロードView更新.
        /// </summary>
        void updateRoadView()
        {
            // Roads get the same one-time build as bases and road icons, but they have no
            // colliders or selection.
            if (go_Roads == null)
            {
                go_Roads = new List<GameObject>();
                for (int i = 0; i < selectedWorld.Roads.Count; i++)
                {
                    var go = GetInstantiate(RoadPrefab);
                    go_Roads.Add(go);
                }
            }

            var roadRoot = RoadRoot.transform;
            int roadIndex = 0;
            foreach (var road in selectedWorld.Roads)
            {
                var go = go_Roads[roadIndex];
                go.transform.parent = roadRoot;

                // PageObject 取得
                var mapRoadObject = go.GetComponent<MapRoadObject>();

                // クエスト情報を登録
                mapRoadObject.Init(road, worldStatus);

                // Viewに反映
                mapRoadObject.UpdateView();

                roadIndex++;
            }
        }


        /// <summary>
        /// プレイヤーユニットView更新.
        /// 選択位置でキャラクターポジションが決定する
        /// </summary>
        void updatePlayerUnitView()
        {
            Vector3 newPos;
            // A selected road icon takes priority over a selected base. On a base, the unit stands
            // 28 units above it. z -10 keeps it in front of the map.
            if (selectedRoadIcon != null)
            {
                newPos = new Vector3(selectedRoadIcon.transform.localPosition.x, selectedRoadIcon.transform.localPosition.y, -10);
            }
            else if (selectedBaseIcon != null)
            {
                newPos = new Vector3(selectedBaseIcon.transform.localPosition.x, selectedBaseIcon.transform.localPosition.y + 28, -10);
            }
            else
            {
                // With nothing selected, the unit stays where it is.
                return;
            }

            // Parenting to MapRoot makes the unit scroll together with the map.
            PlayerUnit.transform.parent = MapRoot.transform;
            PlayerUnit.transform.localPosition = newPos;
        }


        /// <summary>
        /// 世界マップの位置を初期化する
        /// </summary>
        void initWorldMapPosition()
        {
            // Sets the map position at once, with no tween. moveMapRoot is the animated version.
            Vector2 newPos;
            if (selectedRoadIcon != null)
            {
                newPos = new Vector2(selectedRoadIcon.transform.localPosition.x, selectedRoadIcon.transform.localPosition.y);
            }
            else if (selectedBaseIcon != null)
            {
                newPos = new Vector2(selectedBaseIcon.transform.localPosition.x, selectedBaseIcon.transform.localPosition.y);
            }
            else
            {
                return;
            }

            // The clamp turns the icon position into a map offset that keeps the icon in view.
            newPos = checkScreenOver(newPos);
            MapRoot.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
        }

        IEnumerator showRootOpen(GameObject go)
        {
            GameObject copyEffect = null;
            // The clone copies the template's parent, scale and position so it appears exactly
            // where the template is laid out.
            copyEffect = GetInstantiate(goRootOpenEffect);
            copyEffect.transform.parent = goRootOpenEffect.transform.parent;
            copyEffect.transform.localScale = goRootOpenEffect.transform.localScale;
            copyEffect.transform.localPosition = goRootOpenEffect.transform.localPosition;


            var Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            var Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;
            copyEffect.SetActive(true);

            var overlay = copyEffect.transform.FindChild("OverLayer").gameObject;
            // Overlay fades from 0 to 0.8 over 0.25 s while the background music fades out.
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;
            StartCoroutine(SoundManager.Instance.FadeOutBGM());

            yield return new WaitForSeconds(0.4f);

            Left.SetActive(true);
            Right.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            SoundManager.Instance.PlaySE("Jingle006");
            yield return new WaitForSeconds(0.5f);
            // Swapping from and to, then restarting, plays each mark's slide in reverse, so the
            // marks leave along the path they came in.
            var tp = Left.GetComponent<TweenPosition>();
            Vector3 backTo;
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }

            // The whole effect lasts about 4 s (0.4 + 0.1 + 0.5 + 1 + 2) before the map music
            // returns.
            yield return new WaitForSeconds(1f);

            TweenAlpha.Begin(overlay, 0.25f, 0f).from = 0.8f;

            yield return new WaitForSeconds(2f);

            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));

            // The component is read before the refresh. Selecting the base and reloading status
            // must happen before updateView, so the redraw centres on this base with the roads now
            // open.
            var mapBaseObject = go.GetComponent<MapBaseObject>();
            updateSelectedPos(go);
            initWorldStatus();
            updateView();

            copyEffect.SetActive(false);
            Destroy(copyEffect);

            // Only a base goes on to its quest screen.
            if (mapBaseObject != null)
            {
                StartCoroutine(goBaseQuestShow(go));
            }
        }

        IEnumerator showStageClear()
        {
            GameObject copyEffect = null;
            // Same clone, overlay and reversed slide sequence as showRootOpen, about 4 s in total.
            copyEffect = GetInstantiate(goStageClearEffect);
            copyEffect.transform.parent = goStageClearEffect.transform.parent;
            copyEffect.transform.localScale = goStageClearEffect.transform.localScale;
            copyEffect.transform.localPosition = goStageClearEffect.transform.localPosition;


            var Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            var Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;
            copyEffect.SetActive(true);

            var overlay = copyEffect.transform.FindChild("OverLayer").gameObject;
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;
            StartCoroutine(SoundManager.Instance.FadeOutBGM());

            yield return new WaitForSeconds(0.4f);

            Left.SetActive(true);
            Right.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            SoundManager.Instance.PlaySE("Jingle006");
            yield return new WaitForSeconds(0.5f);
            var tp = Left.GetComponent<TweenPosition>();
            Vector3 backTo;
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }

            yield return new WaitForSeconds(1f);

            TweenAlpha.Begin(overlay, 0.25f, 0f).from = 0.8f;

            yield return new WaitForSeconds(2f);

            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));

            // After the effect, the map pans to the next marker for 2 s and then back to the unit
            // for 1 s, before the view is redrawn with the new status.
            moveMapRoot(goNextIcon.transform.gameObject, "SE012");
            yield return new WaitForSeconds(2f);
            moveMapRoot(PlayerUnit, "SE012");
            yield return new WaitForSeconds(1f);
            initWorldStatus();
            updateView();

            copyEffect.SetActive(false);
            Destroy(copyEffect);
            // Raising the flag makes OnUpdate start the reward and unlock popups once the effect
            // is gone.
            showStageClearPopupFlg = true;

        }

        IEnumerator showAreaClear()
        {
            GameObject copyEffect = null;
            // Same effect sequence as showStageClear, but the map is redrawn at once without the
            // camera pans.
            copyEffect = GetInstantiate(goAreaClearEffect);
            copyEffect.transform.parent = goAreaClearEffect.transform.parent;
            copyEffect.transform.localScale = goAreaClearEffect.transform.localScale;
            copyEffect.transform.localPosition = goAreaClearEffect.transform.localPosition;


            var Left = copyEffect.transform.FindChild("TextMarkLeft").gameObject;
            var Right = copyEffect.transform.FindChild("TextMarkRight").gameObject;
            copyEffect.SetActive(true);

            var overlay = copyEffect.transform.FindChild("OverLayer").gameObject;
            TweenAlpha.Begin(overlay, 0.25f, 0.8f).from = 0;
            StartCoroutine(SoundManager.Instance.FadeOutBGM());

            yield return new WaitForSeconds(0.4f);

            Left.SetActive(true);
            Right.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            SoundManager.Instance.PlaySE("Jingle006");
            yield return new WaitForSeconds(0.5f);
            var tp = Left.GetComponent<TweenPosition>();
            Vector3 backTo;
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }
            tp = Right.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.enabled = false;
                backTo = tp.to;
                tp.to = tp.from;
                tp.from = backTo;
                tp.Reset();
                tp.enabled = true;
            }

            yield return new WaitForSeconds(1f);

            TweenAlpha.Begin(overlay, 0.25f, 0f).from = 0.8f;

            yield return new WaitForSeconds(2f);

            StartCoroutine(SoundManager.Instance.ChangeBGM("AreaMap"));

            initWorldStatus();



            updateView();

            copyEffect.SetActive(false);
            Destroy(copyEffect);
            showStageClearPopupFlg = true;

        }


        void unitMoveEndBase(GameObject go)
        {

            // selectedSpot still holds the road that led here, set in AfterInit or by unitMoveEnd.
            // If that road was the last one, the opening effect plays first and then continues to
            // the quest screen itself.
            if (selectedSpot != null && worldStatus.IsLastRoadSpot(selectedSpot))
            {
                // クリアしたのが最後の道の場合
                // 道オープン演出を挟む
                StartCoroutine(showRootOpen(go));
            }
            else
            {
                // Any other arrival goes straight to the base's quest screen.
                StartCoroutine(goBaseQuestShow(go));
            }
        }

        IEnumerator goBaseQuestShow(GameObject go)
        {

            // Selecting the base stores its area, so the next scene and a later return to this map
            // use it.
            updateSelectedPos(go);
            updatePlayerUnitView();
            initWorldMapPosition();
            if (selectedBaseIcon != selectedBaseIconOld)
            {
                // The marker move is awaited only when the base differs from the last one handled,
                // which also holds the scene change back by the 0.7 s wait.
                yield return StartCoroutine(updateNextIconPos());
            }

            StartCoroutine(ChangeScene("QuestShow"));

            yield return null;
        }

        public Vector2 checkScreenOver(Vector2 toPos)
        {

            // The map offset is the negated target position, clamped so that offset plus panel
            // position stays within ±330 in x and ±255 in y. Example: panel x 20 and target x 500
            // give -520, and -520 + 20 = -500 is below -330, so x becomes -330 - 20 = -350. Panel
            // x 0 and target x 100 give -100, which is kept.
            int screenLimitX = 330;
            int screenLimitY = 255;
            float nowPosX = this.UIPanel.transform.localPosition.x;
            float nowPosY = this.UIPanel.transform.localPosition.y;
            float newPosX = -nowPosX + -toPos.x;
            float newPosY = -nowPosY + -toPos.y;

            if (newPosX + nowPosX < -screenLimitX)
            {
                newPosX = -screenLimitX - nowPosX;
            }
            else if (newPosX + nowPosX > screenLimitX)
            {
                newPosX = screenLimitX - nowPosX;
            }

            if (newPosY + nowPosY < -screenLimitY)
            {
                newPosY = -screenLimitY - nowPosY;
            }
            else if (newPosY + nowPosY > screenLimitY)
            {
                newPosY = screenLimitY - nowPosY;
            }

            toPos = new Vector2(newPosX, newPosY);
            return toPos;
        }

        /// <summary>
        /// クリックされたイベントオブジェクト(広場)へキャラクターを移動させる.
        /// </summary>
        /// <param name="go"></param>
        void clickBaseObject(GameObject go)
        {
            UIButtonMessage uib = go.transform.GetComponent<UIButtonMessage>();
            // The button message is turned off so further taps on this base send nothing while the
            // unit walks.
            uib.enabled = false;
            SoundManager.Instance.PlaySE("SE010");
            var pos = go.transform.localPosition;
            // The unit walks to 40 units above the base. unitMoveEndBase runs on arrival.
            pos.y += 40f;
            MoveUnit(pos, "unitMoveEndBase", go);
        }

        void moveMapRoot(GameObject tgtObj)
        {
            // An empty sound name means the scroll plays silently.
            moveMapRoot(tgtObj, string.Empty);
        }

        void moveMapRoot(GameObject tgtObj, string seName)
        {
            Vector2 newPos = checkScreenOver(new Vector2(tgtObj.transform.localPosition.x, tgtObj.transform.localPosition.y));
            // Scrolls over 1 s to the clamped offset for the target.
            iTween.MoveTo(MapRoot, iTween.Hash("x", newPos.x, "y", newPos.y, "time", 1.0f, "islocal", true));

            if (seName != string.Empty)
            {
                SoundManager.Instance.PlaySE(seName);
            }
        }

        void updateSelectedPos(GameObject go)
        {

            // A base selection clears the spot and road icon, and a road selection clears the area
            // and base icon. An object with neither component changes nothing.
            var mapBaseObject = go.GetComponent<MapBaseObject>();
            var mapRoadIconObject = go.GetComponent<MapRoadIconObject>();
            if (mapBaseObject != null)
            {
                selectedArea = mapBaseObject.Structure;
                selectedBaseIcon = go;

                // スポットはnull
                selectedSpot = null;
                selectedRoadIcon = null;

                // ストレージに格納
                Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedArea", selectedArea);
                Utility.Singleton<Utility.G>.Instance.Storage.Remove("QuestSelectedSpot");

            }
            else if (mapRoadIconObject != null)
            {
                // エリアはnull
                selectedArea = null;
                selectedBaseIcon = null;

                selectedSpot = mapRoadIconObject.Structure;
                selectedRoadIcon = go;

                // ストレージに格納
                Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedArea", selectedSpot.StartArea);
                Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedSpot", selectedSpot);

            }
        }

        public GameObject GetMapBaseGo(AreaStructure area)
        {
            return getMapBaseGo(area);
        }

        GameObject getMapBaseGo(AreaStructure area)
        {
            // Before the first view update the list does not exist, so this returns null.
            // Otherwise the first icon whose area id matches is returned, or null if none matches.
            if (go_BaseIcons == null)
            {
                return null;
            }

            for (int i = 0; i < go_BaseIcons.Count; i++)
            {
                if (go_BaseIcons[i].GetComponent<MapBaseObject>().Structure.Id == area.Id)
                {
                    return go_BaseIcons[i];
                }
            }
            return null;
        }

        public GameObject getdRoadIconGo(SpotStructure spot)
        {
            // Searches the road icons by spot id in the same way. It reads the list directly, so
            // it must be called after the first view update.
            for (int i = 0; i < go_RoadIcons.Count; i++)
            {
                if (go_RoadIcons[i].GetComponent<MapRoadIconObject>().Structure.Id == spot.Id)
                {
                    return go_RoadIcons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// マイページに遷移する.
        /// </summary>
        void GoMyPage()
        {
            // Reached from the popup shown when a main quest opens in another world.
            StartCoroutine(ChangeScene("MyPage"));
        }

        /// <summary>
        /// 情報ポップアップ表示
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="okCallback">OKボタン押した時に呼ばれるコールバック</param>
        void infoPopUp(string msg, Action okCallback)
        {
            // Thin wrapper over the popup area's ShowG with an OK callback.
            PopupArea.Instance.ShowG(msg, okCallback);
        }

        public IEnumerator ClearStageAnimation(SpotStructure spot)
        {
            // The 1 s pause lets the map drawn with the old status be seen before anything
            // changes.
            yield return new WaitForSeconds(1.0f);

            // ワールドステータスが最後の道アクティベイトになる場合は、
            // 道クリア演出があるので、
            // スムーズに移動する
            if (worldStatus.IsLastRoadSpot(spot))
            {
                // 次の広場を決定
                // 次の広場が開放されていない場合は 道の近くの広場へ移動する
                // 次の広場が開放されている場合は ワールドステータスを初期化して、初期化処理を実行

                GameObject go = null;
                AreaStructure startArea = spot.StartArea;
                AreaStructure endArea = spot.EndArea;

                if (!worldStatus.IsOpenedArea(endArea))
                {
                    go = getMapBaseGo(endArea);
                }
                else if (!worldStatus.IsOpenedArea(startArea))
                {
                    go = getMapBaseGo(startArea);
                }

                if (go != null)
                {
                    var tgtPos = go.transform.localPosition;
                    tgtPos.y += 40f;
                    MoveUnit(tgtPos, "unitMoveEndBase", go);
                }
                else
                {
                    // Both ends were already open, so the map only reloads and redraws.
                    initWorldStatus();
                    updateView();
                }
            }
            else
            {
                // ワールドステータスを初期化して、初期化処理を実行
                initWorldStatus();
                updateView();
            }

            // Raised on every branch. The popups may start while the unit is still walking.
            showStageClearPopupFlg = true;
        }

        public QuestResultLogStructure getDebugLog()
        {
            // Fixed sample log. Run through AfterInit, it would take the stage clear branch with
            // an empty old world status for quest key "normal1".
            var questResultLog = new QuestResultLogStructure();
            questResultLog.StageClear = true;
            questResultLog.ClearQuest = false;
            questResultLog.OpenedSecretBoxIndexes = new List<int>();
            questResultLog.StageLog = new QuestStageLogStructure();
            questResultLog.StageLog.QuestKey = "normal1";
            questResultLog.StageLog.StageIndex = 0;
            questResultLog.OldWorldStatus = new WorldStatusStructure();

            return questResultLog;
        }

        #endregion

        #region Event methods 

        public override void OnUpdate()
        {
            if (showStageClearPopupFlg)
            {
                // Cleared before starting the coroutine, so one raise starts exactly one popup
                // chain.
                showStageClearPopupFlg = false;

                StartCoroutine(showStageClearPopup());
            }
        }

        IEnumerator showStageClearPopup()
        {
            startShowPopupProcess = true;

            // Only a cleared stage with a known quest gets popups. Every early exit still sets the
            // end flag.
            if (questResultLog == null || questResultLog.StageLog == null || !questResultLog.StageClear)
            {
                endShowPopupProcess = true;
                yield break;
            }

            UserQuestStructure userQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);

            if (userQuest == null)
            {
                endShowPopupProcess = true;
                yield break;
            }

            // A stage clear that did not finish the whole quest shows nothing more.
            if (questResultLog.ClearQuest)
            {
                QuestStructure baseQuest = userQuest.Quest;
                // クエストクリア演出を行う

                // クエストクリア報酬
                bool checkGetReward = false;
                // Each popup below is followed by a loop that waits one frame at a time until its
                // callback sets a local flag. The popups therefore appear one after another, never
                // together.
                var abInfo = baseQuest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
                PopupArea.Instance.ShowPicG(abInfo, string.Format(FormatText.GET_QUEST_CLEAR_REWARD, baseQuest.ClearRewardData.ToRewardObject().GetSummary()),
                    delegate ()
                    {
                        checkGetReward = true;
                    }
                );

                while (!checkGetReward)
                {
                    yield return null;
                }

                // クエストクリアのおまけ能力
                CardAbilityStructure baseQuestCardAbility = baseQuest.CardAbility;
                // The ability popup appears only when the quest grants one, naming the target card
                // and the ability.
                if (baseQuestCardAbility != null)
                {
                    bool checkOpenCardAbility = false;
                    PopupArea.Instance.ShowG(string.Format(FormatText.GET_ABILITY, baseQuest.TargetCard.Name, baseQuestCardAbility.Name), 
                        delegate ()
                        {
                            checkOpenCardAbility = true;
                        }
                    );

                    while (!checkOpenCardAbility)
                    {
                        yield return null;
                    }
                }

                // クリアすることで新たに開放されたエリアのメッセージ
                List<QuestStructure> quests = user.St.GetNewQuests();

                for (int i = 0; i < quests.Count; i++)
                {
                    var checkNextAreaOpen = false;
                    var quest = quests[i];
                    var questArea = quest.Area;

                    if (quest.QuestType == "main")
                    {
                        // A main quest in another world: closing the popup stores the current
                        // world and leaves for the MyPage scene.
                        if (questArea.WorldId != selectedWorld.Id)
                        {
                            PopupArea.Instance.ShowG(FormatText.OPEN_NEW_AREA,
                                delegate ()
                                {
                                    checkNextAreaOpen = true;
                                    Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedWorld", selectedWorld);

                                    GoMyPage();
                                }
                            );
                        }
                        else
                        {
                            PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_MAIN_QUEST, questArea.Name, quest.Name), 
                                delegate ()
                                {
                                    checkNextAreaOpen = true;
                                }
                            );
                        }

                    }
                    else if (quest.QuestType == "card")
                    {

                        // チュートリアル時に4.4をクリアしても、_TARO_!!が解放されています。と表示しない

                        if (Utility.Singleton<Utility.G>.Instance.User.St.EndTutorial)
                        {
                            PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_CARD_QUEST, quest.Name, questArea.Name),
                                delegate ()
                                {
                                    checkNextAreaOpen = true;
                                }
                            );
                        }
                        else
                        {
                            checkNextAreaOpen = true;
                        }
                    }
                    else if (quest.QuestType == "free")
                    {
                        PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_FREE_QUEST, questArea.Name, quest.Name),
                            delegate ()
                            {
                                checkNextAreaOpen = true;
                            }
                        );
                    }
                    else
                    {
                        PopupArea.Instance.ShowG(string.Format(FormatText.OPEN_UNKNOWN_QUEST, questArea.Name, quest.Name),
                            delegate ()
                            {
                                checkNextAreaOpen = true;
                            }
                        );
                    }

                    while (!checkNextAreaOpen)
                    {
                        yield return null;
                    }
                }


                // クリアすることで新たに開放された機能のメッセージ
                GeneralRestrictionStructure generalRestriction = GeneralRestrictionStructure.Get("item_function");
                bool result = generalRestriction.AllRestrictionIsClearedBy<RestrictionClearQuest>(user.St, questResultLog.StageLog.QuestKey);
                string OpenMsg = string.Empty;
                if (result)
                {
                    OpenMsg = FormatText.OPEN_RENSEI;
                }

                AreaStructure baseQuestArea = baseQuest.Area;

                if (baseQuestArea != null)
                {
                    GachaStructure gacha = baseQuestArea.GetAreaGacha(user.St);
                    if (gacha != null)
                    {
                        result = gacha.AllRestrictionIsClearedBy<RestrictionClearQuest>(user.St, questResultLog.StageLog.QuestKey);
                        if (result)
                        {
                            // The line break is added only when a message is already present.
                            if (OpenMsg.Length > 0)
                            {
                                OpenMsg += "\n";
                            }
                            OpenMsg += FormatText.OPEN_NEW_GACHA;
                        }
                    }
                }

                // The unlock popup appears only if at least one of the two was cleared.
                if (!string.IsNullOrEmpty(OpenMsg))
                {
                    bool checkNewFuncOpen = false;
                    PopupArea.Instance.ShowG(OpenMsg,
                        delegate ()
                        {
                            checkNewFuncOpen = true;
                        }
                    );

                    while (!checkNewFuncOpen)
                    {
                        yield return null;
                    }
                }

                endShowPopupProcess = true;
            }
            else
            {
                endShowPopupProcess = true;
            }
            yield return null;
        }

        public void ViewSpotArrow()
        {
            // Only the first icon whose name starts with "Road2_3_1" is affected. Its click is
            // wired to clickRoadIconObject and its arrow shown. The road icon list must already
            // exist.
            for (int i = 0; i < go_RoadIcons.Count; i++)
            {
                var go = go_RoadIcons[i];
                if (go.name.IndexOf("Road2_3_1") == 0)
                {
                    SetButtonEvent(go, "OnClick", gameObject, "clickRoadIconObject", true);
                    var mapRoadIconObject = go.GetComponent<MapRoadIconObject>();
                    mapRoadIconObject.VisArrow();
                    return;
                }
            }
        }

        #endregion

        #endregion
    }

}
