/*
 * Runs the card detail screen. AfterInit chooses the card to show: either a single card passed in
 * Storage, or one entry of a sorted list that is paged with wraparound by reloading this same
 * scene. It also records where the back button returns to. UpdateView fills in stats, images and
 * button wiring, then after a short wait builds the active skill, ability and magia book panels.
 * Swipes over the skill area step through three sliding tabs, with movedWait locking input until a
 * slide ends. Taps and pinches on the card image toggle and zoom an enlarged view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using UIScripts;
using C.Ucard.Object;

namespace C
{
    /// <summary>
    /// カード詳細画面
    /// </summary>
    public class UcardShowController : drataLorSceneBehaviour
    {
        /// <summary>
        /// 並び順キー
        /// </summary>
        public const string DETAIL_SORT_INDEX = "DetailViewSortIndex";

        /// <summary>
        /// 並び順Listのキー
        /// </summary>
        public const string DETAIL_SORT_LIST = "DetailViewSortList";

        /// <summary>
        /// 対象ストラクチャのキー
        /// </summary>
        public const string DETAIL_STRCTURE_KEY = "DetailViewStructure";

        /// <summary>
        /// 戻り先シーンのキー
        /// </summary>
        public const string DETAIL_BACK_SCENE_KEY = "UcardShowController_detail_back_scene_key";

        /// <summary>
        /// cardImage is the container that the enlarged-view toggle moves, and whose "Thumb" child
        /// receives the loaded card texture. cardImageThumb is what pinch zoom and the toggle
        /// rescale, between MinScale and MaxScale.
        /// </summary>
        public GameObject cardImage;
        public GameObject cardImageThumb;
        public GameObject cardInfo;
        public GameObject cardStatus;
        public GameObject charactorName;
        public GameObject cost;
        public GameObject skillPopupArea;
        public GameObject popupExpBar;

        // NOTE : 魔法書
        public GameObject magiaBreakPopupArea;          // ポップアップ
        public GameObject MagiaBreakRunCardZone;        // 魔法書カードを並べるTransform
        public GameObject MagiaBreakRunCardPrefab;      // カード画像を表示するPrefab
        public GameObject MagiaBreakView;               // 魔法書のView

        public GameObject skillPrefab;
        public GameObject cardSkills;
        public GameObject activeSkills;
        public GameObject passiveSkills;
        public GameObject gotoSkillQuest1;
        public GameObject gotoSkillQuest2;
        public GameObject goUnionBtn;
        public GameObject goTabActive;
        public GameObject goTabPassive;
        public GameObject goTabBreak;
        public GameObject subTutorialObj;
        public GameObject VoiceBtn;
        public GameObject LockBtn;

        /// <summary>
        /// Each list is rebuilt with exactly two newly instantiated SkillButton objects whenever
        /// its Appear method runs. The render methods address them by slot, so 0 and 1 are the only
        /// valid positions.
        /// </summary>
        private List<SkillButton> activeSkillList;
        private List<SkillButton> passiveSkillList;

        /// <summary>
        /// Holds only the card's non-null voice bundles, from zero to four entries. Its count
        /// decides whether the voice button is shown and whether FadeOutVoiceBtn does anything.
        /// startVoice picks one entry at random.
        /// </summary>
        private List<AssetBundleInfoStructure> abInfoList;

        private User user;
        /// <summary>
        /// Set once in AfterInit. It is replaced by the copy held in user.St after a successful
        /// lock toggle, so later handlers read the last assignment.
        /// </summary>
        private UserCardStructure showCardStructure;

        // NOTE : UCardShowFlickControllerが管理するオブジェクト
        public GameObject goContents;

        public GameObject goBackButton;

        public GameObject goHeadline;

        /// <summary>
        /// Press and release positions in world space. Both the tab swipe pair
        /// (TouchStart/TouchRemove) and the paging pair (TouchStart2/TouchRemove2) write them. A
        /// horizontal difference of more than 0.2 counts as a swipe.
        /// </summary>
        private Vector3 touchPosition = new Vector3(0, 0, 0);

        private Vector3 touchRemovePosition = new Vector3(0, 0, 0);

        public GameObject ViewHitArea;

        public GameObject BgParts;

        public GameObject MainParts;


        /// <summary>スキルがない場合のメッセージ</summary>
        public GameObject NoAbilityText;


        /// <summary>
        /// Set only on the list path of AfterInit. MoveMainparts uses it to hide the paging arrows
        /// in the enlarged view and show them again on return, and only when paging is possible.
        /// </summary>
        private bool visNextArrow = false; // 矢印表示（条件から戻ってきた時はオフ）

        private string voiceAudioName;
        /// <summary>
        /// movedWait is set when a tab slide starts and cleared by hideSkillPanel when that slide
        /// completes. While it is set, tab changes, tab swipes and the pinch ending in TouchRemove2
        /// are ignored. SceneChangeBackOnly marks the single-card path, where skill quest buttons
        /// are greyed instead of wired. voicePlayingFlg blocks a second voice until the first
        /// clip's length has elapsed.
        /// </summary>
        private bool movedWait = false;
        private bool SceneChangeBackOnly = false;
        private bool voicePlayingFlg = false;

        /// <summary>
        /// 並び順Index
        /// </summary>
        private int viewIndex;

        /// <summary>
        /// 並び順リストMAX
        /// </summary>
        private int sortListMax;

        //UCardShowPageControllerからのつないだオブジェクト
        public GameObject NextPageBtn;

        private List<QuestStructure> cardQuests;

        /// <summary>
        /// oldDist holds the finger distance from the previous pinch frame. runUpdate is true from
        /// the moment two fingers press the image until TouchRemove2 ends the pinch, and OnUpdate
        /// zooms only while it is set.
        /// </summary>
        private float oldDist = 0.0f;
        private bool runUpdate = false;

        private Vector2 pinchPosition1;
        private Vector2 pinchPosition2;

        /// <summary>トグル切り替えのフラグ</summary>
        private bool InOutFlag = false;

        /// <summary>
        /// The order matters because nowTabNum indexes this array: 0 is the magia book, 1 the
        /// active skills (the starting tab) and 2 the abilities. Swipes step through it without
        /// wrapping.
        /// </summary>
        public string[] TabType = new string[] { "Magia", "Active", "Ability" };

        private int nowTabNum = 1;

        // 通常Cardの画像サイズ制限
        private readonly float MaxScale = 720f;
        /// <summary>
        /// MinScale is the normal image size and ViewScale is the enlarged-view target of the
        /// toggle. Pinch zoom clamps x and y to the range 240 to 720.
        /// </summary>
        private readonly float ViewScale = 360f;
        private readonly float MinScale = 240f;

        /// <summary>
        /// ユニオン設定保存先
        /// </summary>
        private DoUnion doUnion
        {
            // Returns null when nothing is stored under the key or the stored object is not a
            // DoUnion. moveUnionPage therefore creates one on demand.
            get
            {
                object result = Singleton<G>.Instance.Storage.Get("UcardDoUnion");
                return result as DoUnion;
            }
            set
            {
                Singleton<G>.Instance.Storage.Set("UcardDoUnion", value);
            }
        }

        /// <summary>
        /// デッキ更新設定保存先
        /// </summary>
        private UpdateDeck updateDeck
        {
            // Returns null when the stored value is not an UpdateDeck. Every access goes through
            // Storage, so the assignment in AfterInit takes effect before its Init call.
            get
            {
                var result = Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi");
                return result as UpdateDeck;
            }
            set
            {
                Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);
            }
        }

        /// <summary>
        /// <see cref="Scene.AfterInit"/>
        /// </summary>
        public override void AfterInit()
        {
            user = Singleton<G>.Instance.User;

            //戻り場所をしっかり管理する
            string backSceneName = Singleton<G>.Instance.Storage.Pop(DETAIL_BACK_SCENE_KEY) as string;

            string name = SceneChangeManager.Instance.GetBeforeSceneName();
            bool isCardListBack = true;
            // The branch depends only on backSceneName. When it is null or does not contain
            // "UcardList", the screen shows a single card popped from DETAIL_STRCTURE_KEY, back
            // navigation only, with the union button off. A value containing "UcardList", as
            // NextCard stores, selects the list path. Pop removes the key, so the next entry takes
            // the single-card path unless the key is set again.
            if (isCardListBack == true && (backSceneName == null || backSceneName.IndexOf("UcardList") == -1))
            {
                if (backSceneName == null)
                {
                    backSceneName = "UcardList";
                }

                //カード戻りの時の処理
                showCardStructure = Singleton<G>.Instance.Storage.Pop(DETAIL_STRCTURE_KEY) as UserCardStructure;

                //SceneBackを禁止するタグを立てる
                this.SceneChangeBackOnly = true;

                //ユニオンボタンを無効化する
                goUnionBtn.SetActive(false);
            }
            else
            {
                // On the list path the back target becomes "UcardList" whatever was stored.
                backSceneName = "UcardList";

                //カードリストからの処理
                //この時は、前から戻ってきたときの処理にしておく


                string sortIndexText = Singleton<G>.Instance.Storage.Get(DETAIL_SORT_INDEX) as string;
                // Unlike the back-scene key, the index and list are read with Get and stay in
                // Storage. This lets NextCard reload the scene and find them again. The list path
                // needs the list to have been stored.
                List<UserCardStructure> viewList = Singleton<G>.Instance.Storage.Get(DETAIL_SORT_LIST) as List<UserCardStructure>;

                if (sortIndexText == null)
                {
                    sortIndexText = "0";
                }

                // int.Parse needs a numeric string, and a missing index counts as "0".
                // Out-of-range values wrap: with five cards, "5" becomes 0 and "-1" becomes 4.
                viewIndex = int.Parse(sortIndexText);
                sortListMax = viewList.Count;

                if (sortListMax <= viewIndex)
                {
                    viewIndex = 0;
                }
                else if (viewIndex < 0)
                {
                    viewIndex = sortListMax - 1; //ループで帰ってくる場合
                }


                showCardStructure = viewList[viewIndex];

                //矢印表示
                this.visNextArrow = true;

                //ボタン表示
                NextPageBtn.SetActive(true);
            }

            if (showCardStructure == null)
            {
                //存在しないIdが指定された場合は0をセット。万が一所持カードがなかった場合例外が発生するが、やむをえない。
                showCardStructure = user.St.Ucards[0];
            }


            // cardQuests is read by setButtonEvents, checkVisGotoSkillQuest, renderPassiveSkill
            // and goSelectSkillQuest, so it has to be filled before UpdateView starts.
            cardQuests = showCardStructure.Card.GetCardQuests();

            // ユニオン画面から戻ってきた場合の処理
            if (backSceneName == "QuestConfirm")
            {
                // ユニオン画面用の変数クリア
                updateDeck = new UpdateDeck();
                // The Init call and the two assignments act on the instance stored just above,
                // because each updateDeck access reads Storage again. The back button then leads
                // to "UcardOrganize" instead of QuestConfirm.
                updateDeck.Init();
                updateDeck.SelectedDeckIndex = -1;
                updateDeck.RedirectScene = "QuestConfirm";
                backSceneName = "UcardOrganize";
            }

            // onClickgoBackBtn reads this value back when pressed; no field keeps it.
            SceneChangeManager.Instance.SetBeforeSceneName(backSceneName);


            // FlickTouch adds new UIButtonMessage components on every call, so it runs once per
            // scene load here.
            FlickTouch();


            //ボイスの処理
            initVoiceList();

            // initVoiceList may have activated VoiceBtn, so this check has to come after it. A
            // card whose Id converts to 5000 or more hides the button regardless. Convert.ToInt32
            // needs Id to be numeric.
            if (System.Convert.ToInt32(this.showCardStructure.Id) >= 5000) {
              VoiceBtn.SetActive(false);
            }

            // Started last because UpdateView reads showCardStructure, cardQuests and abInfoList,
            // all set above.
            StartCoroutine(this.UpdateView());
        }

        /// <summary>
        /// カード詳細情報更新
        /// </summary>
        /// <returns></returns>
        public IEnumerator UpdateView()
        {
            // The stats and button wiring appear at once. The skill panels are built only after
            // 0.25 seconds, so activeSkillList and passiveSkillList are unset until then.
            renderCardData();
            setButtonEvents();
            yield return new WaitForSeconds(0.25f);
            AppearActiveSkills();
            AppearPassiveSkills();
            appearMagiaBreak();
        }

        private void setButtonEvents()
        {
            this.SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", false);

            this.SetButtonEvent(goUnionBtn, "OnClick", this.gameObject, "moveUnionPage"
              , true);

            // The value is the number of this card's quests the user has not cleared, zero when
            // the card has none. It picks one of three layouts for the two quest buttons.
            int VisGotoSkillQuest = this.checkVisGotoSkillQuest();
            //表示されていない場合
            if (VisGotoSkillQuest == 0)
            {
                // With nothing left to clear, both buttons are hidden. The no-ability message
                // appears only when the card has no quests at all; when every quest is cleared,
                // the passives render instead.
                gotoSkillQuest1.SetActive(false);
                gotoSkillQuest2.SetActive(false);

                if (cardQuests.Count == 0)
                {
                    NoAbilityText.SetActive(true);
                }
            }
            else
            {
                // With a single quest, the text label of both buttons is hidden.
                if (cardQuests.Count == 1) {
                    // スキル習得クエスト失敗時の修正
                    gotoSkillQuest1.transform.FindChild("Label").gameObject.SetActive(false);
                    gotoSkillQuest2.transform.FindChild("Label").gameObject.SetActive(false);
                } 
                // This layout is for exactly one uncleared quest among several; for example, two
                // quests with one cleared gives 1 == 2 - 1. A quest whose ability has a
                // "LeaderOnly" action uses button 2, any other uses button 1. A cleared quest
                // hides its button, and an uncleared one wires it.
                if (cardQuests.Count > 1 && VisGotoSkillQuest == (cardQuests.Count - 1))
                { //表示されているのが最後のクエスト

                    if (!SceneChangeBackOnly)
                    {
                        //クエストの順序がスキルアクションと逆だった場合の逆ケアはねぇ・・
                        for (int idx = 0; idx < cardQuests.Count; idx++)
                        {
                            if (cardQuests[idx].CardAbility.ActionDatas.FindIndex(x => x.StateKey == "LeaderOnly") != -1)
                            {
                                UserQuestStructure userQuest = user.St.GetUQuest(cardQuests[idx].Id);
                                if (userQuest != null && userQuest.IsCleared)
                                {
                                    NoAbilityText.SetActive(false);
                                    //クリアしていた場合
                                    gotoSkillQuest2.SetActive(false);
                                    continue;
                                }
                                //クエストを表示する
                                SetButtonEvent(gotoSkillQuest2, "OnClieck", this.gameObject, "goSelectSkillQuest"
                                          , true);
                            }
                            else
                            {
                                UserQuestStructure userQuest = user.St.GetUQuest(cardQuests[idx].Id);
                                if (userQuest != null && userQuest.IsCleared)
                                {
                                    NoAbilityText.SetActive(false);
                                    //クリアしていた場合
                                    gotoSkillQuest1.SetActive(false);
                                    continue;
                                }
                                //クエストを表示する
                                SetButtonEvent(gotoSkillQuest1, "OnClieck", this.gameObject, "goSelectSkillQuest"
                                          , true);
                            }
                        }
                    }
                    else {
                        // On the single-card path, button 1 is hidden and button 2 stays visible
                        // but greyed and unwired.
                        NoAbilityText.SetActive(false);
                        gotoSkillQuest1.SetActive(false);
                        gotoSkillQuest2.transform.FindChild("img").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                    }
                }
                else
                {
                    // Covers a single uncleared quest, or several quests with none cleared. Button
                    // 1 is wired, or greyed on the single-card path. Button 2 follows the same
                    // rule only when two or more quests remain; otherwise it is hidden.
                    if (!SceneChangeBackOnly)
                    {
                        SetButtonEvent(gotoSkillQuest1, "OnClieck", this.gameObject, "goSelectSkillQuest"
                            , true);
                        NoAbilityText.SetActive(false);
                    }
                    else {
                        gotoSkillQuest1.transform.FindChild("img").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                    }


                    if (VisGotoSkillQuest > 1)
                    {
                        if (!SceneChangeBackOnly)
                        {
                            SetButtonEvent(gotoSkillQuest2, "OnClieck", this.gameObject, "goSelectSkillQuest"
                                            , true);
                        }
                        else {
                            gotoSkillQuest2.transform.FindChild("img").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
                        }
                    }
                    else
                    {
                        gotoSkillQuest2.SetActive(false);
                    }
                }
            }

            //タブ
            this.SetButtonEvent(goTabActive, "OnClick", this.gameObject, "onActTabView"
              , true);
            this.SetButtonEvent(goTabPassive, "OnClick", this.gameObject, "onPsvTabView"
              , true);
            this.SetButtonEvent(goTabBreak, "OnClick", this.gameObject, "onMbrTabView"
              , true);

            //ボイス
            this.SetButtonEvent(VoiceBtn, "OnClick", this.gameObject, "startVoice"
              , true);
            // The voice button's interaction component is turned off and its sound effect name
            // emptied, so pressing it plays no click sound over the voice.
            VoiceBtn.GetComponent<UIButtonInteraction>().enabled = false;
            UIButtonInteraction btnInter = VoiceBtn.GetComponent<UIButtonInteraction>();
            if (btnInter != null) {
                btnInter.SE = String.Empty;
            }

            // スキルメッセージタッチ追加
            this.addBtnMsgTouch(this.cardSkills);

            //保護ボタン
            this.SetButtonEvent(this.LockBtn, "OnClick", this.gameObject, "changeLockStatusBtn"
              , true);


            // Draws the lock button from the stored flag before making it visible.
            updateLockStatus(showCardStructure.LockFlag);
            this.LockBtn.SetActive(true);
        }

        private void changeLockStatusBtn()
        {
            // The local flag flips before the server call. The button image is redrawn only in the
            // success callback of changeLockStatus.
            showCardStructure.LockFlag = !showCardStructure.LockFlag;
            changeLockStatus(showCardStructure.LockFlag);
        }

        private void changeLockStatus(bool lockflag)
        {
            // The request carries only the card Id. On success, showCardStructure is replaced with
            // the card now held in user.St, and the button is drawn from that copy's LockFlag.
            var api = new ToggleUcardLock();
            api.St.UcardKey = showCardStructure.Id;

            Action<bool> callback = result =>
            {
                if (result == true)
                {
                    //処理成功時には味方情報だけを最新化する
                    showCardStructure = this.user.St.GetUcard(showCardStructure.Id);
                    updateLockStatus(showCardStructure.LockFlag);
                }
            };

            StartCoroutine(api.Process(callback));
        }

        public void updateLockStatus(bool lockflag)
        {
            // Requires children "imgs/back", "imgs/icon" and "text" under LockBtn; the sprite
            // names choose between the locked and unlocked look.
            Transform backimg = LockBtn.transform.FindChild("imgs/back");
            Transform iconimg = LockBtn.transform.FindChild("imgs/icon");
            GameObject textobj = LockBtn.transform.FindChild("text").gameObject;

            if (lockflag)
            {
                //フラグがTrueの場合には赤ベタで、アイコンを黄色ロックに変更する
                UpdateText(textobj, "[ffff90]保護中[ffffff]");
                backimg.GetComponent<UISprite>().spriteName = "BtnSS_Red";
                iconimg.GetComponent<UISprite>().spriteName = "UcardShowKeyIcon";
            }
            else
            {
                //フラグがFalseの場合には青ベタで、アイコンをグレーのロックに変更する
                UpdateText(textobj, "保護する");
                backimg.GetComponent<UISprite>().spriteName = "BtnSS_Blue";
                iconimg.GetComponent<UISprite>().spriteName = "UcardShowKeyIconGray";
            }
        }

        // NOTE : アクティブタブ押下
        private void onActTabView()
        {
            // nowTabNum is updated before changeTabView, so later swipes continue from the tapped
            // tab.
            this.nowTabNum = 1;
            changeTabView("Active");
        }

        // NOTE : パッシブタブ押下
        private void onPsvTabView()
        {
            this.nowTabNum = 2;
            // The sub tutorial opens only on the ability tab, and only when all of these hold: the
            // main tutorial is done, "ucard_show" is not among the completed keys, the no-ability
            // text is hidden, and the card has more than one quest.
            if (user.St.EndTutorial && !user.St.CompletedSubtutorialKeys.Contains("ucard_show") && !NoAbilityText.activeSelf && cardQuests.Count > 1)
            {
                subTutorialObj.SetActive(true);
            }
            changeTabView("Ability");
        }

        // NOTE : 必殺技タブ押下
        private void onMbrTabView()
        {
            this.nowTabNum = 0;

            changeTabView("Magia");
        }

        private void changeTabView(string type)
        {
            // A slide that is still running blocks the change. hideSkillPanel releases the lock
            // when that slide finishes.
            if (movedWait) { return; }

            // All three panels are activated and slid to x offsets 320 apart. The chosen one goes
            // to its home position: -82 for a skill panel, 0 for the magia book. Only the chosen
            // panel's tween has an oncomplete, which hides the others. Example for "Ability":
            // active at -402, passive at -82, magia at -640.
            switch (type)
            {
                case "Active":
                    this.changeTabState(goTabActive, false, "UcardTab_On");
                    this.changeTabState(goTabPassive, true, "UcardTab_Off");
                    this.passiveSkills.SetActive(true);
                    this.activeSkills.SetActive(true);
                    iTween.MoveTo(this.passiveSkills, iTween.Hash("islocal", true, "x", 238f, "time", 0.25f));
                    iTween.MoveTo(this.activeSkills, iTween.Hash("islocal", true, "x", -82f, "time", 0.25f, "oncomplete", "hideSkillPanel", "oncompletetarget", this.gameObject, "oncompleteparams", type));

                    this.changeTabState(goTabBreak, true, "UcardTab_Off");
                    this.MagiaBreakView.SetActive(true);
                    iTween.MoveTo(this.MagiaBreakView, iTween.Hash("islocal", true, "x", -320f, "time", 0.25f));
                    break;

                case "Ability":
                    this.changeTabState(goTabPassive, false, "UcardTab_On");
                    this.changeTabState(goTabActive, true, "UcardTab_Off");
                    this.activeSkills.SetActive(true);
                    this.passiveSkills.SetActive(true);
                    iTween.MoveTo(this.activeSkills, iTween.Hash("islocal", true, "x", -402f, "time", 0.25f));
                    iTween.MoveTo(this.passiveSkills, iTween.Hash("islocal", true, "x", -82f, "time", 0.25f, "oncomplete", "hideSkillPanel", "oncompletetarget", this.gameObject, "oncompleteparams", type));

                    this.changeTabState(goTabBreak, true, "UcardTab_Off");
                    this.MagiaBreakView.SetActive(true);
                    iTween.MoveTo(this.MagiaBreakView, iTween.Hash("islocal", true, "x", -640f, "time", 0.25f));
                    break;

                case "Magia":
                    this.changeTabState(goTabBreak, false, "UcardTab_On");
                    this.changeTabState(goTabActive, true, "UcardTab_Off");
                    this.changeTabState(goTabPassive, true, "UcardTab_Off");
                    this.activeSkills.SetActive(true);
                    this.passiveSkills.SetActive(true);
                    this.MagiaBreakView.SetActive(true);

                    iTween.MoveTo(this.activeSkills, iTween.Hash("islocal", true, "x", 238f, "time", 0.25f));
                    iTween.MoveTo(this.passiveSkills, iTween.Hash("islocal", true, "x", 558f, "time", 0.25f));
                    iTween.MoveTo(this.MagiaBreakView, iTween.Hash("islocal", true, "x", 0f, "time", 0.25f, "oncomplete", "hideSkillPanel", "oncompletetarget", this.gameObject, "oncompleteparams", type));
                    break;
            }

            // Set after the tweens start. The oncomplete call to hideSkillPanel clears it.
            movedWait = true;
        }

        private void changeTabState(GameObject go, bool enabled, string spriteName)
        {
            // enabled true marks a selectable tab: collider on and a half-transparent white label.
            // false marks the current tab: collider off so it cannot be pressed again, and an
            // opaque pale yellow label. Requires children "Tab" and "Activ".
            go.GetComponent<BoxCollider>().enabled = enabled;
            go.transform.FindChild("Tab").gameObject.GetComponent<UISprite>().spriteName = spriteName;
            Color color = new Color(1f, 1f, 0.6f, 1f);
            if (enabled)
            {
                color = new Color(1f, 1f, 1f, 0.5f);
            }
            go.transform.FindChild("Activ").gameObject.GetComponent<UILabel>().color = color;
        }

        /// <summary>
        /// iTween calls this as the oncomplete with the tab type. It deactivates the two panels
        /// that slid off screen and releases movedWait.
        /// </summary>
        private void hideSkillPanel(string type)
        {
            switch (type)
            {
                case "Active":
                    this.passiveSkills.SetActive(false);
                    this.MagiaBreakView.SetActive(false);
                    break;

                case "Ability":
                    this.activeSkills.SetActive(false);
                    this.MagiaBreakView.SetActive(false);
                    break;

                case "Magia":
                    this.activeSkills.SetActive(false);
                    this.passiveSkills.SetActive(false);
                    break;
            }
            movedWait = false;
        }

        // NOTE : ユニオンページに飛ぶ
        private void moveUnionPage()
        {
            // A DoUnion already in Storage is reused. Its material cards are always cleared and
            // the main card replaced, so only the object itself carries over.
            SoundManager.Instance.PlaySE("SE010");
            if (this.doUnion == null)
            {
                this.doUnion = new DoUnion();
                this.doUnion.Init();
            }
            this.doUnion.ClearMaterialUcards();
            this.doUnion.SetMainUcard(this.showCardStructure);

            //ShowUnionPageからシーン遷移してきたのかを格納する
            Singleton<G>.Instance.Storage.Set("UcardUnionFromShow", true);

            // The "UcardUnionFromShow" flag stored above travels with the scene change to
            // UcardUnion2.
            StartCoroutine(ChangeScene("UcardUnion2", "default"));
        }

        //戻るボタン
        private void onClickgoBackBtn(GameObject go)
        {
            SoundManager.Instance.PlaySE("SE011");
            string sceneName;

            // AfterInit stored this target; for example, it is "UcardOrganize" when the screen was
            // entered from QuestConfirm.
            sceneName = SceneChangeManager.Instance.GetBeforeSceneName();

            StartCoroutine(ChangeScene(sceneName, "default"));
        }

        /// <summary>
        /// 次のカードに進みます
        /// </summary>
        public void nextCard_Right()
        {


            // "Right" advances the index. TouchRemove2 calls this when the finger moves left.
            NextCard(this.viewIndex + 1);
        }

        public void nextCard_Left()
        {

            NextCard(this.viewIndex - 1);
        }

        /// <summary>
        /// Wraps and reloads this scene. With three cards, asking for 3 from index 2 gives 0, and
        /// asking for -1 from index 0 gives 2. Storing "UcardList" as the back key makes the reload
        /// take the list path, which reads the stored index.
        /// </summary>
        private void NextCard(int index)
        {
            if (index < 0)
            {
                index = this.sortListMax - 1; //ループで帰ってくる場合
            }
            else if (this.sortListMax <= index)
            {
                index = 0;
            }

            Singleton<G>.Instance.Storage.Set(DETAIL_SORT_INDEX, index.ToString());
            Singleton<G>.Instance.Storage.Set(DETAIL_BACK_SCENE_KEY, "UcardList");

            StartCoroutine(ChangeScene("UcardShow", "default"));
        }

        /// <summary>
        /// カード情報GameObject取得
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>カード情報GameObject</returns>
        private GameObject getCardInfoObject(string key)
        {
            // Transform.FindChild returns null for a missing path, so a wrong key throws at
            // .gameObject.
            return this.cardInfo.transform.FindChild(key).gameObject;
        }

        /// <summary>
        /// カードステータスGameObject取得
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>カードステータスGameObject</returns>
        private GameObject getCardStatusObject(string key)
        {
            return this.cardStatus.transform.FindChild(key).gameObject;
        }

        private void renderCardData()
        {
            GameObject levelObject = getCardStatusObject("Level");
            // Shown as current and maximum level, e.g. "35/80".
            string levelText = this.showCardStructure.Level.ToString() + "/" + this.showCardStructure.MaxLevel;
            UpdateText(levelObject, levelText);

            GameObject nextLevelObject = getCardStatusObject("NextLevel");
            // Experience still needed is NextKeiken minus CurrentKeiken; for example, 1200 - 950
            // displays 250.
            int nextLevel = this.showCardStructure.NextKeiken - this.showCardStructure.CurrentKeiken;
            UpdateText(nextLevelObject, nextLevel.ToString());

            GameObject limitCountObject = getCardStatusObject("LimitBreakCount");
            string limitCountText = this.showCardStructure.LimitBreakCount + "/" + this.showCardStructure.MaxLimitBreakCount;
            UpdateText(limitCountObject, limitCountText);

            string costText = this.showCardStructure.BattlePt.ToString();
            UpdateText(cost, costText);

            GameObject typeObject = getCardStatusObject("Type");
            UpdateText(typeObject, getTypeLabelName(this.showCardStructure));

            CardStructure showCardStructureCard = this.showCardStructure.Card;

            //そのうちカード属性アイコンを出したいかもしれないので、出し分け可能にしておいた

            UISprite typeIconSprite =
                this.cardInfo.transform.FindChild("TypeIcon/TypeIcon").gameObject.GetComponent<UISprite>();

            typeIconSprite.spriteName = showCardStructureCard.Type.IconSpriteName;

            UISprite iconSprite = getCardInfoObject("RankRare/Rank").GetComponent<UISprite>();
            iconSprite.spriteName = showCardStructureCard.Rank.RateImageSpriteName;
            Vector3 iconSize = iconSprite.transform.localScale;
            // The rank icon's x scale is its atlas sprite's outer width divided by 1.5.
            iconSize.x = (iconSprite.GetComponent<UISprite>().GetAtlasSprite().outer.width / 1.5f);
            iconSprite.transform.localScale = iconSize;

            float margin = 8f;
            // The name starts 8 units right of the rank icon, and its line width shrinks by the
            // icon width. For example, an outer width of 90 gives an x scale of 60 and a lineWidth
            // of 122, with shrinkToFit on.
            float namePositionX = iconSprite.transform.parent.localPosition.x + iconSprite.transform.localPosition.x + iconSize.x + margin;
            this.charactorName.transform.localPosition = new Vector3(namePositionX, this.charactorName.transform.localPosition.y, this.charactorName.transform.localPosition.z);
            UILabel lbl = this.charactorName.transform.GetComponent<UILabel>();
            lbl.lineWidth = 182 - (int)iconSize.x;
            lbl.lineHeight = 20;
            lbl.shrinkToFit = true;
            UpdateText(charactorName, this.showCardStructure.Name);

            appearCardImage();
            UpdateCardDotImage();

            GameObject powerObject = getCardStatusObject("Power");
            UpdateText(powerObject, this.showCardStructure.Power.ToString());

            GameObject defenceObject = getCardStatusObject("Defence");
            UpdateText(defenceObject, this.showCardStructure.Defence.ToString());

            GameObject healObject = getCardStatusObject("Heal");
            UpdateText(healObject, this.showCardStructure.Heal.ToString());

            GameObject hpObject = getCardStatusObject("Hp");
            UpdateText(hpObject, this.showCardStructure.Hp.ToString());

            // Hides the popup's slot icon. Only setSekillIcon shows it again, for active skills.
            this.skillPopupArea.transform.FindChild("Popup/skillslot/skillslot1").gameObject.SetActive(false);
        }

        /// <summary>
        /// 魔法書情報更新
        /// </summary>
        private void appearMagiaBreak()
        {
            GameObject MBreakName = MagiaBreakView.transform.FindChild("text/name").gameObject;
            GameObject MBreakText = MagiaBreakView.transform.FindChild("text/comment").gameObject;

            // 魔法書情報
            LeaderCardSkillStructure MBreak = showCardStructure.Card.LeaderSkill;

            // With a leader skill, the magia tab is drawn unselected and its name and text are
            // filled in. Without one, the comment label is centered and moved, the image hidden,
            // and the "none" text shown.
            if (MBreak != null)
            {
                UpdateText(MBreakName, MBreak.Name);
                UpdateText(MBreakText, MBreak.Desc);
                changeTabState(goTabBreak, true, "UcardTab_Off");
            }
            else
            {
                MBreakText.GetComponent<UILabel>().pivot = UIWidget.Pivot.Center;
                MBreakText.transform.localPosition = new Vector3(MBreakText.transform.localRotation.x, MBreakText.transform.localRotation.y + 15.0f, MBreakText.transform.localRotation.z);

                MagiaBreakView.transform.FindChild("img").gameObject.SetActive(false);
                UpdateText(MBreakText, FormatText.UCARD_SHOW_NONE_MAGIABREAK);
            }
        }

        public void LoadIconImages()
        {
            // Children without a MagiaBreakViewCard component are skipped.
            Transform zone = this.MagiaBreakRunCardZone.transform;
            int childCount = zone.childCount;
            for (int i = 0; i < childCount; i++)
            {
                MagiaBreakViewCard mbvc = zone.GetChild(i).GetComponent<MagiaBreakViewCard>();
                if (mbvc != null)
                {
                    mbvc.LoadImage();
                }
            }
        }

        /// <summary>
        /// 魔法書ポップアップ閉じる
        /// </summary>
        public void CloseMBreakPop()
        {
            // Group 2 picks the closing tweens on the popup; see ShowPopUpTween.
            ShowPopUpTween(magiaBreakPopupArea, 2);
        }

        // アニメ処理コンポーネントが消滅するため
        public void HideMagiaBreakPopupArea()
        {
            magiaBreakPopupArea.SetActive(false);
        }

        /// <summary>
        ///カード画像をロード
        /// </summary>
        private void appearCardImage()
        {
            // The texture loads asynchronously through the request manager. A missing bundle info
            // or a null texture leaves the Thumb child as it was.
            AssetBundleInfoStructure abInfo = showCardStructure.Card.Image480x480AbInfo;

            if (abInfo == null)
            {
                return;
            }

            var request = new AssetBundleRequestManager<Texture2D>(abInfo);

            // ロード完了時処理
            Action<Texture2D> callback = (Texture2D texture) =>
            {
                if (texture == null)
                {
                    return;
                }

                GameObject go = cardImage.transform.FindChild("Thumb").gameObject;
                SetUITexture(go, texture);
                go.SetActive(true);
            };

            request.SetCallback(callback);
            StartCoroutine(request.Load());
        }

        /// <summary>
        ///ドットカード情報を追加
        /// </summary>
        public void UpdateCardDotImage()
        {
            var showCardStructureCard = this.showCardStructure.Card;

            // Same loading pattern for the dot sprite material. On load, the sprite's parent is
            // placed at MoveSetting's center position and scaled by UnitMagnification in x and y,
            // with z kept at 1.
            AssetBundleInfoStructure abInfo = showCardStructureCard.DotImagesAssetBundleInfo;


            if (abInfo == null)
            {
                return;
            }

            AssetBundleRequestManager<Material> request = new AssetBundleRequestManager<Material>(abInfo);

            Action<Material> callback = (Material material) =>
            {
                if (material == null)
                {
                    return;
                }

                GameObject targetSprite = this.cardInfo.transform.FindChild("dot/p/Sprite").gameObject;
                SetUISpriteAnimation(targetSprite, material, abInfo, 5, "wait");

                Vector3 parentPosition = targetSprite.transform.parent.localPosition;
                parentPosition.x = showCardStructureCard.MoveSetting.CenterPositionX;
                parentPosition.y = showCardStructureCard.MoveSetting.CenterPositionY;
                targetSprite.transform.parent.localPosition = parentPosition;
                targetSprite.transform.parent.localScale = new Vector3(showCardStructureCard.MoveSetting.UnitMagnification, showCardStructureCard.MoveSetting.UnitMagnification, 1f);

                targetSprite.SetActive(true);
            };

            request.SetCallback(callback);
            StartCoroutine(request.Load());
        }

        /// <summary>
        /// カード属性の文字列取得
        /// </summary>
        /// <param name="structure">カードストラクチャ</param>
        /// <returns>カード属性</returns>
        private string getTypeLabelName(UserCardStructure structure)
        {
            // Supplies the Type label text from the card's Attribute name.
            string label = structure.Attribute.Name;
            return label;
        }

        /// <summary>
        ///boxコライダーいれてstapが呼ばれるようにする
        /// </summary>
        /// <param name="go">対象GameObject</param>
        private void addBtnMsgTouch(GameObject go)
        {
            // タッチ
            UIButtonMessage message = go.AddComponent<UIButtonMessage>();
            // Two UIButtonMessage components are added, so both press and release reach this
            // controller. Each call adds another pair, so calling it twice on one object sends
            // duplicate messages.
            message.target = this.gameObject;
            message.functionName = "TouchStart";
            message.trigger = UIButtonMessage.Trigger.OnPress;

            //リリース
            UIButtonMessage message2 = go.AddComponent<UIButtonMessage>();
            message2.target = this.gameObject;
            message2.functionName = "TouchRemove";
            message2.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        /// <summary>
        /// ボタンにメッセージ設定
        /// </summary>
        public void FlickTouch()
        {
            // カード詳細情報のフリック用
            // フリック開始
            UIButtonMessage message2 = cardImageThumb.AddComponent<UIButtonMessage>();
            // cardImageThumb and ViewHitArea each get three messages: click toggles the enlarged
            // view, and press and release go to TouchStart2/TouchRemove2, which decide between
            // pinch and card paging.
            message2.target = this.gameObject;
            message2.functionName = "switchView";
            message2.trigger = UIButtonMessage.Trigger.OnClick;

            message2 = ViewHitArea.AddComponent<UIButtonMessage>();
            message2.target = this.gameObject;
            message2.functionName = "switchView";
            message2.trigger = UIButtonMessage.Trigger.OnClick;

            // カード詳細情報のピンチ用
            // タッチ
            UIButtonMessage message1 = cardImageThumb.AddComponent<UIButtonMessage>();
            message1.target = this.gameObject;
            message1.functionName = "TouchStart2";
            message1.trigger = UIButtonMessage.Trigger.OnPress;

            // リリース
            UIButtonMessage message3 = cardImageThumb.AddComponent<UIButtonMessage>();
            message3.target = this.gameObject;
            message3.functionName = "TouchRemove2";
            message3.trigger = UIButtonMessage.Trigger.OnRelease;

            // ユニオンウィンドウ下部分のフリック用
            // タッチ
            UIButtonMessage message4 = ViewHitArea.AddComponent<UIButtonMessage>();
            message4.target = this.gameObject;
            message4.functionName = "TouchStart2";
            message4.trigger = UIButtonMessage.Trigger.OnPress;

            // リリース
            UIButtonMessage message5 = ViewHitArea.AddComponent<UIButtonMessage>();
            message5.target = this.gameObject;
            message5.functionName = "TouchRemove2";
            message5.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        /// <summary>
        /// カードのパッシブスキルを生成して表示する
        /// </summary>
        public void AppearPassiveSkills()
        {
            Transform passiveSkillZone = this.passiveSkills.transform;
            this.passiveSkillList = new List<SkillButton>();

            //最大試行回数を定義する
            int skillCardMax = 2;

            for (int idx = 0; idx < skillCardMax; idx++)
            {
                GameObject skillObj = GetInstantiate(skillPrefab);
                SkillButton skillBtn = skillObj.GetComponent<SkillButton>();
                // Each button is parented to the passive zone, set up for its slot, and given the
                // swipe messages, so swipes over buttons also change tabs.
                skillBtn.ParentTransform = passiveSkillZone;

                skillBtn.SkillViewSetup(passiveSkillZone, "passive", idx);
                addBtnMsgTouch(skillBtn.gameObject);
                this.passiveSkillList.Add(skillBtn);
            }

            renderPassiveSkill(passiveSkillZone);
        }

        /// <summary>
        /// スキルの描画
        /// </summary>
        /// <param name="passiveSkillZone">スキルゾーンTransform</param>
        private void renderPassiveSkill(Transform passiveSkillZone)
        {

            //見えているクエスト以外のパッシブは表示しない
            if (checkVisGotoSkillQuest() > (cardQuests.Count - 1))
            {
                // Passives are drawn only when at least one card quest is cleared. The uncleared
                // count exceeds Count - 1 only when nothing is cleared, which includes a card with
                // no quests (0 > -1).
                return;
            }

            // At most two abilities are read. One with a "LeaderOnly" action goes to slot 1 with
            // the leader-only text, any other to slot 0. When two abilities map to the same slot,
            // the later one is drawn.
            List<CardAbilityStructure> cardAbilities = showCardStructure.GetCardAbilities(user.St, true);
            for (int i = 0; i < cardAbilities.Count; i++)
            {
                //空きボタンが無い場合はスキップ
                if (i >= passiveSkillList.Count)
                {
                    break;
                }

                //キー判定
                int skillPosition = 0;
                if (cardAbilities[i].ActionDatas.FindIndex(x => x.StateKey == "LeaderOnly") != -1)
                {
                    skillPosition = 1;
                }

                var skillButton = passiveSkillList[skillPosition];
                skillButton.Initialize2(cardAbilities[i], passiveSkillZone, skillPosition);
                skillButton.UpdateSkillView();
                // Clicks on an ability button open the popup through popupSkillWindow2; the
                // handler is added each time the slot is initialized.
                skillButton.clickHandler2 += popupSkillWindow2;
                if (skillPosition == 1)
                {
                    skillButton.ShowLeaderOnlyText();
                }

                this.setTweenTarget(skillButton);
            }
        }

        /// <summary>
        /// カードのアクティブスキルを生成して表示する
        /// </summary>
        public void AppearActiveSkills()
        {
            Transform activeSkillZone = this.activeSkills.transform;
            activeSkillList = new List<SkillButton>();
            int skillCardMax = 2;

            for (int idx = 0; idx < skillCardMax; idx++)
            {
                GameObject skillObj = GetInstantiate(skillPrefab);

                SkillButton skillBtn = skillObj.GetComponent<SkillButton>();
                skillBtn.ParentTransform = activeSkillZone;

                skillBtn.SkillViewSetup(activeSkillZone, "active", idx);
                addBtnMsgTouch(skillBtn.gameObject);
                this.activeSkillList.Add(skillBtn);
            }

            renderActiveSkill(activeSkillZone);
        }

        /// <summary>
        /// アクティブスキルの描画
        /// </summary>
        /// <param name="activeSkillZone">スキルゾーンTransform</param>
        private void renderActiveSkill(Transform activeSkillZone)
        {
            var masterCard = showCardStructure.Card;

            int skillButtonIndex = 0;
            // One button per user skill, in order, stopping after the two available buttons.
            foreach (UserCardSkillStructure skillStructure in showCardStructure.Uskills)
            {
                if (skillButtonIndex >= activeSkillList.Count)
                {
                    break;
                }

                var skillButton = activeSkillList[skillButtonIndex];
                skillButton.Initialize(skillStructure, activeSkillZone, skillButtonIndex);
                skillButton.UpdateSkillView();

                // The free label appears on every slot when the master card has no Skill, and on
                // the second slot when SkillCount is 2.
                if (masterCard.Skill == null)
                {
                    skillButton.updateFreeLabel();
                }
                else if (masterCard.SkillCount == 2 && skillButtonIndex >= 1)
                {
                    skillButton.updateFreeLabel();
                }

                skillButton.clickHandler += popupSkillWindow;
                this.setTweenTarget(skillButton);

                skillButtonIndex++;
            }

            //無い分はフリースキルを表示する
            if (masterCard.SkillCount > showCardStructure.Uskills.Count)
            {
                // Slots beyond the user's skills show a blank view; for example, SkillCount 2 with
                // one user skill blanks button 1.
                for (int i = skillButtonIndex; i < masterCard.SkillCount; i++)
                {
                    SkillButton skillButton = activeSkillList[i];
                    skillButton.UpdateBlankSkillView();
                }
            }
        }

        /// <summary>
        /// ポップアップウィンドウに表示するスキルアイコンの設定
        /// </summary>
        /// <param name="skillButton">カードスキルアクション</param>
        private void setSekillIcon(SkillButton skillButton)
        {
            GameObject popupSkillIconImg = this.skillPopupArea.transform.FindChild("Popup/skillslot/skillslot1").gameObject;
            popupSkillIconImg.SetActive(true);

            List<UserCardSkillStructure> skillList = this.showCardStructure.Uskills;
            string iconName = "Blank";
            // The icon comes from the user skill at the button's PositionKey; it is "Blank" when
            // the card has no user skills.
            if (skillList.Count > 0)
            {
                iconName = skillList[skillButton.PositionKey].Skill.SkillIcon;
            }

            popupSkillIconImg.GetComponent<UISprite>().spriteName = iconName;
        }

        /// <summary>
        /// ActiveSkillButtonクラスに0,1,2(アクティブ、パッシブ、ヘッド毎)で呼ばれる処理を記載する
        /// </summary>
        /// <param name="skillButton">Skill button.</param>
        private void setTweenTarget(SkillButton skillButton)
        {
            // The targets are, in order, the popup area, its Bg and its Popup. The button's
            // UIButtonTween components take them in the order GetComponents returns them. A button
            // with more than three tweens would index past this list. resetOnPlay makes each press
            // restart the animation.
            var tweenTargets = new List<GameObject>() { this.skillPopupArea,
                this.skillPopupArea.transform.FindChild("Bg").gameObject ,
                this.skillPopupArea.transform.FindChild("Popup").gameObject};
            int cnt = 0;

            UIButtonTween[] btnTweens = skillButton.GetComponents<UIButtonTween>();

            foreach (var tween in btnTweens)
            {
                tween.tweenTarget = tweenTargets[cnt];
                tween.resetOnPlay = true;
                cnt++;
            }
        }

        /// <summary>
        /// ポップアップウィンドウにスキルの情報を描画
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="skillStructure">カードスキルストラクチャ</param>
        private void popupSkillWindow(object sender, UserCardSkillStructure skillStructure)
        {
            // Active skills show the icon, name, description, MP cost and level bar.
            // popupSkillWindow2 shows abilities without MP or level parts.
            SkillButton button = sender as SkillButton;
            changeSkillIcon(button);
            renderSkillData(button, skillStructure);
            renderSkillLevParts(skillStructure);
        }

        private void popupSkillWindow2(object sender, CardAbilityStructure cardAbilityStructure)
        {
            SkillButton button = sender as SkillButton;
            changeSkillIcon(button);
            renderAbilityData(cardAbilityStructure);
        }

        // NOTE : ポップアップを閉じる
        public void CloseSkillPop()
        {
            ShowPopUpTween(this.skillPopupArea, 2);
        }

        // アニメ処理が終わった後非アクティブ状態にする
        public void HidePopup()
        {
            this.skillPopupArea.SetActive(false);

            GameObject popupSkillIconImg = this.skillPopupArea.transform.FindChild("Popup/skillslot/skillslot1").gameObject;
            popupSkillIconImg.SetActive(false);

        }

        private void changeSkillIcon(SkillButton button)
        {
            var spriteNames = button.GetSkillIconName();
            // The icon name is picked from the button's list by its skillType.
            string sprite = spriteNames[button.skillType];

            GameObject popupSkillIconImg = this.skillPopupArea.transform.FindChild("Popup/NormalParts/Icon").gameObject;
            popupSkillIconImg.GetComponent<UISprite>().spriteName = sprite;

        }

        private void renderSkillData(SkillButton skillButton, UserCardSkillStructure structure)
        {
            GameObject dataObj = this.skillPopupArea.transform.FindChild("Popup/NormalParts/Data").gameObject;
            GameObject nameObj = this.skillPopupArea.transform.FindChild("Popup/Name").gameObject;
            GameObject descObj = dataObj.transform.FindChild("Desc").gameObject;

            CardSkillStructure cardSkillStructure = structure.Skill;

            UpdateText(nameObj, cardSkillStructure.Name);
            UpdateText(descObj, structure.Desc);

            // Layout for active skills: NormalParts at the origin, level parts and MP visible.
            // renderAbilityData moves NormalParts up 43 and hides both. Each popup sets its own
            // layout, so switching between kinds keeps it right.
            this.skillPopupArea.transform.FindChild("Popup/NormalParts").transform.localPosition = Vector3.zero;
            this.skillPopupArea.transform.FindChild("Popup/SkillLvParts/").gameObject.SetActive(true);
            this.skillPopupArea.transform.FindChild("Popup/NormalParts/Mp").gameObject.SetActive(true);

            GameObject useMpObj = dataObj.transform.FindChild("Mp").gameObject;
            useMpObj.SetActive(true);
            UpdateText(useMpObj, cardSkillStructure.UseMp.ToString());

            setSekillIcon(skillButton);
        }

        private void renderAbilityData(CardAbilityStructure structure)
        {
            GameObject dataObj = this.skillPopupArea.transform.FindChild("Popup/NormalParts/Data").gameObject;
            GameObject nameObj = this.skillPopupArea.transform.FindChild("Popup/Name").gameObject;
            GameObject descObj = dataObj.transform.FindChild("Desc").gameObject;

            UpdateText(nameObj, structure.Name);
            UpdateText(descObj, structure.Desc);

            this.skillPopupArea.transform.FindChild("Popup/NormalParts").transform.localPosition = new Vector3(0f, 43f, 0f);
            this.skillPopupArea.transform.FindChild("Popup/SkillLvParts/").gameObject.SetActive(false);
            this.skillPopupArea.transform.FindChild("Popup/NormalParts/Mp").gameObject.SetActive(false);

            GameObject useMpObj = dataObj.transform.FindChild("Mp").gameObject;
            useMpObj.SetActive(false);
        }

        private void renderSkillLevParts(UserCardSkillStructure structure)
        {
            GameObject nextLvLblObject = this.skillPopupArea.transform.FindChild("Popup/SkillLvParts/D_NextLvLbl").gameObject;
            GameObject lvLblObject = this.skillPopupArea.transform.FindChild("Popup/SkillLvParts/LvLbl").gameObject;
            GameObject expBarFrontObject = this.skillPopupArea.transform.FindChild("Popup/SkillLvParts/ExpBar/Front").gameObject;

            lvLblObject.GetComponent<UILabel>().text = "LV " + structure.Level;
            Vector3 expBarScale = expBarFrontObject.transform.localScale;
            expBarScale.x = 0f;
            // The bar width is 171 times the experience ratio; 30 of 120 gives 42.75. It stays 0
            // when there is no experience or when the experience exceeds NextKeiken.
            if (structure.CurrentKeiken > 0 && structure.CurrentKeiken <= structure.NextKeiken)
            {
                expBarScale.x = 171f * ((float)structure.CurrentKeiken / (float)structure.NextKeiken);
            }
            expBarFrontObject.transform.localScale = expBarScale;
            // Shows the remaining experience, e.g. 120 - 30 = 90.
            nextLvLblObject.GetComponent<UILabel>().text = (structure.NextKeiken - structure.CurrentKeiken).ToString();
        }

        /// <summary>
        /// クエスト遷移表示可否
        /// </summary>
        /// <returns>クエスト数</returns>
        private int checkVisGotoSkillQuest()
        {
            // A quest without a user record counts as uncleared, like one not yet cleared.
            int cnt = 0;

            if (cardQuests.Count == 0)
            {
                return 0;
            }

            for (int i = 0; i < cardQuests.Count; i++)
            {
                UserQuestStructure userQuest = user.St.GetUQuest(cardQuests[i].Id);

                if (userQuest != null && userQuest.IsCleared)
                {
                    continue;
                }
                cnt++;
            }

            return cnt;
        }

        // NOTE : スキル習得クエストに移動
        private void goSelectSkillQuest(GameObject go)
        {
            // A button name starting with "GoQuestButton1" picks position 0 in cardQuests; any
            // other name picks position 1.
            int index = (go.name.IndexOf("GoQuestButton1") == 0) ? 0 : 1;

            List<WorldStructure> availWorlds = this.user.St.GetAvailWorlds();

            for (var i = 0; i < cardQuests.Count; i++)
            {
                if (index == i)
                {
                    UserQuestStructure userQuest = this.user.St.GetUQuest(cardQuests[i].Id);
                    QuestStructure quest = (userQuest != null) ? userQuest.Quest : null;

                    // 対象カードのクエストと表示すべきクエストが一致しない場合
                    if (userQuest == null || quest == null)
                    {
                        // With no user record, the quest's restriction summary is shown, lines
                        // joined by newlines.
                        string msg = cardQuests[i].GetRestrictionSummaryText("\n");
                        PopupArea.Instance.Show(msg);
                        return;
                    }

                    AreaStructure area = quest.Area;
                    WorldStructure world = area.World;

                    bool isAvail = true;
                    if (availWorlds.IndexOf(world) < 0)
                    {
                        // 訪れていないイベントの場合NG
                        isAvail = false;
                    }

                    WorldStatusStructure ws = this.user.St.GetWorldStatus(world.Id);
                    // Refused when the world is not in the available list, or when its world
                    // status exists and the area is not opened. A null world status passes the
                    // area check.
                    if (!isAvail || (ws != null && !ws.IsOpenedArea(area)))
                    {
                        // 訪れていない拠点のクエストの場合NG
                        string noticText = "訪れていない拠点のクエストです。\nメインストーリーを進めましょう。\n";
                        noticText += string.Format("拠点名：{0}", area.Name);
                        PopupArea.Instance.Show(noticText);
                        return;
                    }

                    // Only an uncleared quest navigates. The world, area and quest are stored for
                    // QuestShow, and a true "ShowEventQuestButton" flag is reset to false. A
                    // cleared quest does nothing.
                    if (!userQuest.IsCleared)
                    {
                        Singleton<G>.Instance.Storage.Set("QuestSelectedWorld", world);
                        Singleton<G>.Instance.Storage.Set("QuestSelectedArea", area);
                        Singleton<G>.Instance.Storage.Set("QuestSelectedCardQuest", userQuest);

                        if (Singleton<G>.Instance.Storage.Get("ShowEventQuestButton") != null)
                        {
                            var showEventQuestButton = (bool)Singleton<G>.Instance.Storage.Get("ShowEventQuestButton");
                            if (showEventQuestButton)
                            {
                                Singleton<G>.Instance.Storage.Set("ShowEventQuestButton", false);
                            }
                        }

                        StartCoroutine(ChangeScene("QuestShow", "default"));
                        break;
                    }
                }
            }
        }

        public void PopupMagiaBreakWindow()
        {
            renderMagiaBreakData();
        }

        private void renderMagiaBreakData()
        {

        }

        // NOTE : カードの画像を押せるようにする
        private void pushCardImage()
        {
            var fromScale = new Vector3(0.97f, 0.97f, 1f);

            // Scales the card image from 97% back to full over 0.2 seconds with easeInOutBack.
            iTween.ScaleFrom(this.cardImage, iTween.Hash("scale", fromScale, "time", 0.2f, "easetype", iTween.EaseType.easeInOutBack));
        }

        private void initVoiceList()
        {
            abInfoList = new List<AssetBundleInfoStructure>();
            AssetBundleInfoStructure tmpAbInfo = null;

            // Each of the four voice slots is read in turn. Every non-null one is added and
            // activates VoiceBtn. With none, the button's state is left untouched.
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        {
                            tmpAbInfo = showCardStructure.Card.Voice1AbInfo;
                            break;
                        }
                    case 1:
                        {
                            tmpAbInfo = showCardStructure.Card.Voice2AbInfo;
                            break;
                        }
                    case 2:
                        {
                            tmpAbInfo = showCardStructure.Card.Voice3AbInfo;
                            break;
                        }
                    case 3:
                        {
                            tmpAbInfo = showCardStructure.Card.Voice4AbInfo;
                            break;
                        }
                }
                if (tmpAbInfo != null)
                {
                    abInfoList.Add(tmpAbInfo);
                    VoiceBtn.SetActive(true);
                }
            }
        }

        private void startVoice()
        {
            // A voice already playing ignores the press. Otherwise, any earlier clip is stopped by
            // name first.
            if (voicePlayingFlg) { return; }
            stopVoice();

            if (abInfoList.Count < 1)
            {
                return;
            }
            // Card paging is disabled while a voice plays. Random.Range with int bounds excludes
            // the maximum, so the index runs from 0 to Count - 1.
            flickBtnOnOff(false);
            voicePlayingFlg = true;
            int idx = UnityEngine.Random.Range(0, abInfoList.Count);
            AssetBundleInfoStructure abInfo = this.abInfoList[idx];

            AssetBundleRequestManager<AudioClip> request = new AssetBundleRequestManager<AudioClip>(abInfo);

            // ロード完了時処理
            Action<AudioClip> callback = (AudioClip audio) =>
            {
                if (audio == null)
                {
                    noVoice();
                    return;
                }

                voiceAudioName = audio.name;

                SoundManager.Instance.StopSE();
                SoundManager.Instance.PlayVoice(audio);

                // Invoke re-enables paging and clears the playing flag once the clip's length in
                // seconds has passed.
                Invoke("playVoiceCallback", audio.length);

            };

            request.SetCallback(callback);
            StartCoroutine(request.Load());
        }

        private void playVoiceCallback()
        {
            VoiceBtn.GetComponent<BoxCollider>().enabled = true;
            voicePlayingFlg = false;
            flickBtnOnOff(true);
        }

        private void stopVoice()
        {
            // Stops only when some clip has played before, using its recorded name.
            if (!string.IsNullOrEmpty(voiceAudioName))
            {
                SoundManager.Instance.StopVoice(voiceAudioName);
                voicePlayingFlg = false;
                flickBtnOnOff(true);
            }
        }

        private void flickBtnOnOff(bool flg)
        {
            // Requires children "BtnLeft" and "BtnRight", each carrying a UIButtonMessage.
            NextPageBtn.transform.FindChild("BtnLeft").GetComponent<UIButtonMessage>().enabled = flg;
            NextPageBtn.transform.FindChild("BtnRight").GetComponent<UIButtonMessage>().enabled = flg;
        }

        private void noVoice()
        {
        }

        /// <summary>
        /// ポップアップ表示アニメーション
        /// </summary>
        /// <param name="go">ポップアップGameObject</param>
        /// <param name="groupId">グループID</param>
        public void ShowPopUpTween(GameObject go, int groupId)
        {
            // Restarts only the TweenPosition components on "Popup" and TweenAlpha components on
            // "Bg" whose tweenGroup equals groupId. Reset followed by enabling plays each one from
            // its start.
            int i;

            GameObject panel = go.transform.FindChild("Popup").gameObject;
            TweenPosition[] tpArray = panel.GetComponents<TweenPosition>();
            for (i = 0; i < tpArray.Length; i++)
            {
                if (tpArray[i].tweenGroup != groupId)
                {
                    continue;
                }
                tpArray[i].Reset();
                tpArray[i].enabled = true;
            }

            GameObject bg = go.transform.FindChild("Bg").gameObject;
            TweenAlpha[] taArray = bg.GetComponents<TweenAlpha>();
            for (i = 0; i < taArray.Length; i++)
            {
                if (taArray[i].tweenGroup != groupId)
                {
                    continue;
                }
                taArray[i].Reset();
                taArray[i].enabled = true;
            }
        }

        public void TouchStart()
        {
            var touchInput = Input.mousePosition;
            // The press is converted to world space through the main camera, so the 0.2 threshold
            // in TouchRemove is in world units.
            this.touchPosition = Camera.main.ScreenToWorldPoint(touchInput);
        }

        public void TouchRemove()
        {
            if (movedWait) { return; }
            var touchInput = Input.mousePosition;
            this.touchRemovePosition = Camera.main.ScreenToWorldPoint(touchInput);
            // Moving the finger left selects the next tab, moving it right the previous one. For
            // example, press x 1.0 and release 0.7 calls MoveSkillListRight. The sound plays only
            // if the tab actually changed.
            if (this.touchPosition.x - 0.2f > this.touchRemovePosition.x)
            {
                if (MoveSkillListRight())
                {
                    SoundManager.Instance.PlaySE("SE012");
                }
            }
            if (this.touchPosition.x + 0.2f < this.touchRemovePosition.x)
            {
                if (MoveSkillListLeft())

                {
                    SoundManager.Instance.PlaySE("SE012");
                }
            }
        }

        public bool MoveSkillListRight()
        {
            // There is no wrap: at index 2 this returns false and nothing moves.
            if (this.nowTabNum < this.TabType.Length - 1)
            {
                this.nowTabNum++;
                changeTabView(TabType[nowTabNum]);

                return true;
            }
            else
            {
                return false;
            }
        }

        public bool MoveSkillListLeft()
        {
            if (this.nowTabNum - 1 >= 0)
            {
                this.nowTabNum--;
                changeTabView(TabType[nowTabNum]);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void TouchStart2()
        {
            // With two touches, the pinch baseline is recorded once per gesture. Otherwise, if
            // paging is shown, the press position is kept for a card swipe.
            if (Input.touchCount >= 2)
            {
                if (!this.runUpdate)
                {
                    this.runUpdate = true;

                    this.pinchPosition1 = Input.GetTouch(0).position;
                    this.pinchPosition2 = Input.GetTouch(1).position;

                    this.oldDist = Vector2.Distance(
                      this.pinchPosition1,
                      this.pinchPosition2
                      );
                }
            }
            else if (this.NextPageBtn.activeSelf)
            {
                var touchInput = Input.mousePosition;
                this.touchPosition = Camera.main.ScreenToWorldPoint(touchInput);
            }
        }

        /// <summary>
        ///NEXTボタンのタッチリリース
        /// </summary>
        public void TouchRemove2()
        {
            // The paging swipe is checked first. For example, press 1.0 and release 0.7 shows the
            // next card, and returns before any pinch cleanup.
            if (this.NextPageBtn.activeSelf)
            {
                var touchInput = Input.mousePosition;
                this.touchRemovePosition = Camera.main.ScreenToWorldPoint(touchInput);
                if (this.touchPosition.x - 0.2f > this.touchRemovePosition.x)
                {
                    nextCard_Right();
                    return;
                }
                else if (this.touchPosition.x + 0.2f < this.touchRemovePosition.x)
                {
                    nextCard_Left();
                    return;
                }
            }
            if (this.movedWait) { return; }
            // Ends the pinch and restarts the voice button fade.
            if (this.runUpdate || Input.touchCount >= 2)
            {
                this.runUpdate = false;

                this.FadeOutVoiceBtn();
                return;
            }
        }

        public override void OnUpdate()
        {
            // Zoom works only in the enlarged view during a pinch.
            if (this.runUpdate && this.InOutFlag)
            {
                int count = 2;
                if (Input.touchCount >= count)
                {
                    var touch1 = Input.GetTouch(0).position;
                    var touch2 = Input.GetTouch(1).position;
                    // 今のタッチの距離を求める
                    var xsh = Vector2.Distance(
                      touch1,
                      touch2
                      );
                    // 画像を取得し、大きさを求める
                    Vector3 img_scale = this.cardImageThumb.transform.localScale;
                    // sise is the old distance minus the new one and is subtracted from the scale.
                    // Spreading the fingers from 200 to 230 gives -30, so 360 becomes 390. An x
                    // beyond 720 or below 240 pins both x and y to that bound; otherwise y changes
                    // by the same amount.
                    float sise = this.oldDist - xsh;

                    img_scale.x -= sise;
                    if(img_scale.x > MaxScale)
                    {
                        img_scale.x = MaxScale;
                        img_scale.y = MaxScale;
                    }
                    else if(img_scale.x < MinScale){
                        img_scale.x = MinScale;
                        img_scale.y = MinScale;
                    }
                    else{
                        img_scale.y -= sise;
                    }

                    // 画像の大きさを変更する
                    this.oldDist = xsh;
                    this.cardImageThumb.transform.localScale = img_scale;
                }
                // Runs every pinch frame, restarting the fade delay each time.
                this.FadeOutVoiceBtn();
            }
        }

        private void switchView()
        {
            // ピンチイン、アウト中はフリック停止
            if (Input.touchCount >= 2)
            {
                return;
            }

            // A tap toggles the enlarged view, except while a pinch is running.
            if (!this.runUpdate)
            {
                this.MoveMainparts(!this.InOutFlag);
            }
        }

        //旧トグル
        private void MoveMainparts(bool InOut)
        {
            // The header object is found by its "Header" tag; the rest are children of goHeadline.
            GameObject konyaku = GameObject.FindWithTag("Header");
            GameObject closeBtn = this.goHeadline.transform.FindChild("BtnBack").gameObject;
            GameObject title = this.goHeadline.transform.FindChild("Label").gameObject;
            GameObject union = this.goHeadline.transform.FindChild("BtnUnion").gameObject;
            GameObject voiceBtn = this.goHeadline.transform.FindChild("voice").gameObject;

            if (this.visNextArrow)
            {
                NextPageBtn.SetActive(!InOut);
            }

            // Entering the enlarged view slides the header items up to y 120 (the title to 116).
            // Leaving it returns them to 0 (the title to 4).
            if (InOut)
            {
                this.MoveToTop(konyaku, string.Empty, string.Empty, 0, 120, 0f, 0.15f);
                this.MoveToTop(closeBtn, string.Empty, string.Empty, -119, 120, 0f, 0.15f);
                this.MoveToTop(title, string.Empty, string.Empty, 0, 116, 0f, 0.15f);
                this.MoveToTop(union, string.Empty, string.Empty, 124, 120, 0f, 0.15f);
            }
            else
            {
                this.MoveFromTop(konyaku, string.Empty, string.Empty, 0, 0, 0f, 0.15f);
                this.MoveFromTop(closeBtn, string.Empty, string.Empty, -119, 0, 0f, 0.15f);
                this.MoveFromTop(title, string.Empty, string.Empty, 0, 4, 0f, 0.15f);
                this.MoveFromTop(union, string.Empty, string.Empty, 124, 0, 0f, 0.15f);
            }

            // An existing tween is disabled, restarted from the current position, Reset and
            // enabled again. A toggle during an animation therefore continues from where the
            // object is. Otherwise TweenPosition.Begin creates one.
            TweenPosition tPos = this.MainParts.GetComponent<TweenPosition>();
            if (tPos != null)
            {
                tPos.enabled = false;
                tPos.from = this.MainParts.transform.localPosition;
                tPos.to = InOut ? new Vector3(0f, -290f, 0f) : Vector3.zero;
                tPos.Reset();
                tPos.enabled = true;
            }
            else
            {
                tPos = TweenPosition.Begin(
                                           this.MainParts,
                                           0.15f,
                                           InOut ? new Vector3(0f, -290f, 0f) : Vector3.zero
                                           );
                tPos.from = this.MainParts.transform.localPosition;
            }

            tPos = this.BgParts.GetComponent<TweenPosition>();
            if (tPos != null)
            {
                tPos.enabled = false;
                tPos.from = this.BgParts.transform.localPosition;
                tPos.to = InOut ? new Vector3(0f, -146f, 0f) : Vector3.zero;
                tPos.Reset();
                tPos.enabled = true;
            }
            else
            {
                tPos = TweenPosition.Begin(
                                           this.BgParts,
                                           0.15f,
                                           InOut ? new Vector3(0f, -146f, 0f) : Vector3.zero
                                           );
                tPos.from = this.BgParts.transform.localPosition;
            }

            // The SpringPanel is turned off so it does not pull the image back while the tween
            // moves it.
            SpringPanel sp = this.cardImage.GetComponent<SpringPanel>();
            if (sp != null)
            {
                sp.enabled = false;
            }

            tPos = this.cardImage.GetComponent<TweenPosition>();
            if (tPos != null)
            {
                tPos.enabled = false;
                tPos.from = this.cardImage.transform.localPosition;
                tPos.to = InOut ? new Vector3(0f, 28f, 5f) : new Vector3(0f, 85f, 5f);
                tPos.Reset();
                tPos.enabled = true;
            }
            else
            {
                tPos = TweenPosition.Begin(
                                           this.cardImage,
                                           0.15f,
                                           InOut ? new Vector3(0f, 28f, 5f) : new Vector3(0f, 85f, 5f)
                                           );
                tPos.from = this.cardImage.transform.localPosition;
            }


            TweenScale tScale = this.cardImageThumb.GetComponent<TweenScale>();
            if (tScale != null)
            {
                tScale.enabled = false;
                tScale.from = this.cardImageThumb.transform.localScale;
                // The enlarged view scales to 360 and the normal view to 240, so any pinch zoom is
                // replaced on toggle.
                tScale.to = InOut ? new Vector3(ViewScale, ViewScale, 0f) : new Vector3(MinScale, MinScale, 0f);
                tScale.Reset();
                tScale.enabled = true;
            }
            else
            {
                tScale = TweenScale.Begin(
                                          this.cardImageThumb,
                                          0.15f,
                                          InOut ? new Vector3(ViewScale, ViewScale, 0f) : new Vector3(MinScale, MinScale, 0f)
                                          );
                tScale.from = this.cardImageThumb.transform.localScale;
            }

            // Moves only an active voice button: to y 20 when enlarged, -43 in the normal view,
            // keeping its x and z.
            if (voiceBtn.activeSelf)
            {
                Vector3 localPos = voiceBtn.transform.localPosition;

                tPos = voiceBtn.GetComponent<TweenPosition>();
                if (tPos != null)
                {
                    tPos.enabled = false;
                    tPos.from = voiceBtn.transform.localPosition;
                    tPos.to = InOut ? new Vector3(localPos.x, 20f, localPos.z) : new Vector3(localPos.x, -43f, localPos.z);
                    tPos.Reset();
                    tPos.enabled = true;
                }
                else
                {
                    tPos = TweenPosition.Begin(
                                               voiceBtn,
                                               0.15f,
                                               InOut ? new Vector3(localPos.x, 20f, localPos.z) : new Vector3(localPos.x, -43f, localPos.z)
                                               );
                    tPos.from = voiceBtn.transform.localPosition;
                }
            }

            // InOutFlag is set before FadeOutVoiceBtn because that method reads it.
            this.InOutFlag = InOut;

            this.FadeOutVoiceBtn();
        }

        private void FadeOutVoiceBtn()
        {
            // Does nothing when the card has no voices.
            if (this.abInfoList.Count > 0)
            {
                GameObject voiceBtn = this.goHeadline.transform.FindChild("voice").gameObject;

                TweenAlpha tAlpha = voiceBtn.GetComponent<TweenAlpha>();

                float from = 1f;
                float to = 1f;
                float delay = 0f;

                // In the enlarged view, the button fades from 1 to 0 after a one-second delay. In
                // the normal view the tween runs from 1 to 1, which cancels a pending fade and
                // leaves the button opaque. Each call restarts the delay.
                if (this.InOutFlag)
                {
                    from = 1f;
                    to = 0f;
                    delay = 1f;
                }

                if (tAlpha != null)
                {
                    tAlpha.enabled = false;
                    tAlpha.from = from;
                    tAlpha.to = to;
                    tAlpha.delay = delay;
                    tAlpha.Reset();
                    tAlpha.enabled = true;
                }
                else
                {
                    // When none exists, a new TweenAlpha lasting 0.2 seconds is created, and its
                    // start and delay are then set to match.
                    tAlpha = TweenAlpha.Begin(
                                              voiceBtn,
                                              0.2f,
                                              to);

                    tAlpha.from = from;
                    tAlpha.delay = delay;
                }
            }
        }
    }
}
