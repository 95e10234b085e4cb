/*
 * Runs the union screen, where one base unit takes in up to five material units. AfterInit loads
 * the shared DoUnion selection from global storage, or creates it. It then builds the base card,
 * the material slots and the lite status window, and starts the unit list below. Taps from that
 * list reach onClickCard, which either replaces the base (while base-change mode is on) or toggles
 * a material. Each change ends in UpdateSelectCards, which recomputes the gold, experience and
 * level preview and the special-up banners. TouchUnionDo walks through confirmation popups before
 * processUnionDo submits through DoUnion.Process; on success it plays the gather animation and
 * moves to the result scene. Touch handlers resize the grid collider and show or hide the status
 * window, and in drag mode OnUpdate carries a copy of a material card to a drop box.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Models;
using UIScripts;
using C.Object;
using U = Utility;
using C.Ucard.Object;

namespace C
{
    // ベースユニットを表示するシーンを操作するコントローラ
    public class UcardUnionBaseController : drataLorSceneBehaviour
    {
        /// <summary>
        /// Copied into every material card object before it redraws, so the slots show the list's
        /// current sort; changeSortType replaces it and redraws the active slots.
        /// </summary>
        private string SortKey = string.Empty;

        // UI上の表示物の参照
        public GameObject Materials;                            // Materails の参照
        public GameObject BaseCardZone;                         // ベースカードゾーン
        public GameObject MaterialCardZone;                     // マテリアルカードゾーン
        /// <summary>
        /// AfterInit overwrites this with the component found on MaterialCardZone, so
        /// SetMaterialCards always adds cards to that component.
        /// </summary>
        public UnionMaterialListViewController materialListViewController;   // 素材用リストスクロール制御用のコントローラ
        public GameObject UnionExpGaugeBar;                     // ユニオン時の経験値ゲージ
        public GameObject UnitListSpace;                        // ユニット一覧の画面配置場所
        public GameObject Whiteout;                             // 画面暗転用オブジェクトの参照
        public GameObject goUnionExpGauge;                      // ユニオン時の経験値など
        public GameObject goUnionResult;                        // ユニオン結果
        public GameObject goBackButton;                         // 戻るボタン
        public GameObject goOverLay;                            // オーバーレイ参照
        public GameObject goPushGuard;                          // プッシュガード参照
        public GameObject unionDoBtn;                           // ユニオン実行ボタン
        public GameObject UnionFooter;                          // ユニオン画面フッター
        public GameObject selectFrame;                          // ベースユニット選択用のためのフレーム
        /// <summary>
        /// While true, taps from the unit list set the base instead of adding materials, and
        /// touchMaterialUnit reacts; changeBaseUnit toggles it and offchangeBaseFlag turns it off.
        /// </summary>
        private bool changeBaseFlag = false;                    // ベースカードを変更可能な状態かどうか
        /// <summary>
        /// Taken from UnitListSpace in AfterInit; it is later used for the list mask, the sort and
        /// eject button state, and the list collider that is switched off during a drag.
        /// </summary>
        private UcardUnionBuiltInListController UnitSpaceController;    // ソートUI用のキャラ選択リストのコントローラ
        public GameObject SPEffects;
        public GameObject TextAdd;
        public GameObject TextBase;

        public GameObject LimitBreak;
        public GameObject BottomParts;
        public GameObject SkillAddTextParts;
        public GameObject SkillLostTextParts;
        public GameObject AddSkillExp;
        public GameObject SkillLost;
        public GameObject SkillInherit;
        public GameObject TextSkillCaution;

        public GameObject HitGuard;
        public GameObject LiteStatusWin;
        public GameObject DropAreaAppeal;
        public GameObject HelpButton;

        public GameObject BaseCardPrefab;
        public GameObject MaterialPrefab;
        public GameObject StatusPrefab;
        public Models.User User;
        /// <summary>
        /// Condition data read once in AfterInit; it supplies the gold cost, the gained experience,
        /// the skill checks and the notice-rank checks for the current base and materials.
        /// </summary>
        private UnionConditionStructure union;
        /// <summary>
        /// Cached by UpdateCenterPanel each time the selection changes, and compared with the
        /// user's gold in runUnionDo before the union is submitted.
        /// </summary>
        private int useGold;
        private float nextExp;
        /// <summary>
        /// Stops processUnionDo from starting a second DoUnion.Process while one is running; it is
        /// reset only when the server result is a failure, so the user can try again.
        /// </summary>
        private bool startUnionDo;
        /// <summary>
        /// Set by checkAddSPCard when any special-up banner remains visible; runUnionDo lets a base
        /// with NextKeiken below 1 still be united when this is true.
        /// </summary>
        private bool SPUnionFlag;
        /// <summary>
        /// Set when the base card press opens the status window; OnUpdate hides the window on the
        /// first frame with no touch and then clears this.
        /// </summary>
        private bool viewMainCardStatusWin;
        /// <summary>
        /// Set by processUnionDo and cleared just before the scene change; while set,
        /// changeBaseUnit shows the select frame opposite to the mode it records.
        /// </summary>
        private bool unionDoFlg;
        /// <summary>
        /// Opens a short window during the gather animation in which a tap on the overlay may skip;
        /// startSE closes it when the first card starts to fly.
        /// </summary>
        private bool skipOK;
        /// <summary>
        /// Once a skip has happened, this stops showUnitAnime and startSE from redirecting or
        /// playing sounds a second time.
        /// </summary>
        private bool AnimeSkip;
        /// <summary>
        /// OnUpdate starts the long-tap copy only when this is set, TouchObject is set, and the
        /// pointer has moved; TouchRemove2 clears both on release.
        /// </summary>
        private bool dragTouch;
        private GameObject TouchObject;
        private Vector3 touchPosition;
        private Vector3 touchRemovePosition;
        /// <summary>
        /// Chooses between drag-and-drop mode (long tap and drag the material copies) and tap mode
        /// (tap to remove, enlarged grid collider); most touch handlers branch on it.
        /// </summary>
        private bool UseDragFunc;
        /// <summary>
        /// While true, OnUpdate moves the dragged copy to follow the pointer each frame; it is set
        /// when a copy exists and cleared on release.
        /// </summary>
        private bool tapState;
        /// <summary>
        /// Set by materialLongTapEvent when a copy is made; OnUpdate does the drop handling only
        /// while it is set, and clears it once the pointer is released.
        /// </summary>
        private bool dragAndDropFlag;
        /// <summary>
        /// The floating copy created for a drag; it is destroyed on release. tapObject holds the
        /// slot it was copied from, whose structure decides what the drop does.
        /// </summary>
        private GameObject tapTarget;
        private GameObject tapObject;
        public GameObject UiGrid;
        /// <summary>
        /// The base card pressed in tap mode; a release within 0.2 seconds of that press toggles
        /// base-change mode in TouchRemove2.
        /// </summary>
        private GameObject TapCardObject;
        /// <summary>
        /// Start time used by countEnd; it is set by countStart, which viewMainCardStatus calls on
        /// a base card press in tap mode.
        /// </summary>
        private float startTime;
        private float checkTime;
        #region common

        /// <summary>カウント開始用</summary>
        /// <returns>void</returns>
        private void countStart()
        {
            // Both fields start at the same real time, so the elapsed time measured by countEnd
            // begins here.
            startTime = checkTime = Time.realtimeSinceStartup;
        }
        /// <summary>カウントを進める用</summary>
        /// <returns>void</returns>
        private void countCheck()
        {
            checkTime = Time.realtimeSinceStartup;
        }
        /// <summary>カウント開始からの経過時間が引数以内かチェックする用</summary>
        /// <param name="checkTime">比較対象の時間</param>
        /// <returns>bool</returns>
        private bool countEnd(float checkTime)
        {
            // The parameter hides the field of the same name, so the limit passed in is compared
            // with the real time since startTime. For example, countStart at 10.00 s, a check at
            // 10.15 s with 0.2 gives 0.2 >= 0.15, which is true.
            if (checkTime >= (Time.realtimeSinceStartup - startTime))
                return true;

            return false;
        }
        #endregion

        #region Models && Memorys
        /// <summary>ユニオン情報の保存用格納領域</summary>
        Models.DoUnion doUnion{
            get {
                // The selection lives in the global storage singleton under a fixed key, so it
                // outlives this controller; the as cast gives null when nothing, or another type,
                // is stored there, and AfterInit handles that by creating one.
                return Utility.Singleton<U.G>.Instance.Storage.Get("UcardDoUnion") as DoUnion;
            }
            set {
                // AfterInit assigns a new DoUnion through this setter before calling Init, so
                // every later read returns that same stored instance.
                Utility.Singleton<U.G>.Instance.Storage.Set("UcardDoUnion", value);
            }
        }
        /// <summary>デッキ更新情報</summary>
        public UpdateDeck getUpdateDeck {
            get {
                return null;
            }
        }
        /// <summary>ユーザーデッキ情報</summary>
        public UserBattleDeckStructure getUserDeck {
            get {
                return null;
            }
        }
        #endregion

        #region Event Handlers
        // UI原のタッチイベントを初期化する
        private void initUpdateTargetRef()
        {
            // Only the help button is wired here; the back and union buttons and the grid flick
            // handlers are wired in setButtonEvents, which AfterInit calls.
            SetButtonEvent( HelpButton, "OnClick", gameObject, "ShowHelpWebView", true );
        }

        /// <summary>
        /// 見た目の機能イニシャライズ
        /// </summary>
        public void Awake()
        {
            initUpdateTargetRef();
        }
        
        /// <summary>
        /// Modelの準備かできたら処理
        /// </summary>
        public override void AfterInit()
        {
            // Replaces whatever the inspector held with the component on MaterialCardZone, so the
            // material slots and their child indices belong to that zone.
            materialListViewController = MaterialCardZone.GetComponent<UnionMaterialListViewController>();

            User = Utility.Singleton<U.G>.Instance.User;

            union = UnionConditionStructure.GetCurrent();

            // On the first visit there is no stored selection, so a new one is created, stored
            // through the setter and then initialised.
            if (doUnion == null)
            {
                doUnion = new DoUnion();
                doUnion.Init();
            }

            // With no base chosen yet, the user's leader unit becomes the base by default.
            if (doUnion.GetMainUcard() == null)
            {
                doUnion.SetMainUcard(User.St.LeaderUcard);
            }

            // ハードリセット対応
            if (doUnion.IsMaterialUcard(doUnion.GetMainUcard())) {
                doUnion.ClearMaterialUcards();
            }

            // In tap mode the drop box's 2D collider is disabled, while the object itself stays
            // active; the drag-mode drop boxes are found by path under the parent.
            if (UseDragFunc == false)
            {
                // 画面外クリックで選択ユニットの変更を出来るようにする
                GameObject DropCollision = gameObject.transform.parent.FindChild("Contents/DrogAndDrop/" + "DropCollisionBox").GetComponent<BoxCollider2D>().gameObject;
                DropCollision.GetComponent<BoxCollider2D>().enabled = false;
            }

            // 簡易ステータスウィンドウの生成
            makeLiteWindow();

            // ボタンのイベント生成
            setButtonEvents();

            // プッシュガード非アクティブ
            goPushGuard.SetActive(false);

            //見た目の初期化
            UpdateView();

            // 下のキャラ一覧のセットアップ
            this.UnitSpaceController = UnitListSpace.GetComponent<UcardUnionBuiltInListController>();
            // The list controller is started only after the lite window, the buttons and the base
            // and material cards exist, and its object is activated last.
            this.UnitSpaceController.initStart();
            this.UnitListSpace.SetActive(true);
        }

        /// <summary>
        /// 見た目の反映
        /// </summary>
        public void UpdateView()
        {
            // ベースカードの反映
            SetBaseCard();
            // マテリアルカードの反映
            SetMaterialCards();

            // 中央先頭部分の値を更新
            UpdateCenterPanel();
        }

        /// <summary>
        /// Instantiates a new base card from the prefab and binds it to the current main unit under
        /// BaseCardZone. It wires a press (status window) and the flick handlers, and sets the rank
        /// sprites in the experience gauge. changeBaseCard later updates BaseCardZone's first child
        /// in place instead of creating another card.
        /// </summary>
        public void SetBaseCard()
        {
            Transform baseCard = BaseCardZone.transform;
            GameObject Card = GetInstantiate( BaseCardPrefab );

            UnionBaseCardObject BaseCardObject = Card.GetComponent<UnionBaseCardObject>();
            BaseCardObject.Initialize( doUnion.GetMainUcard() , baseCard );
            BaseCardObject.UpdateStatusLabel();
            BaseCardObject.UpdateCardImage();
			
            // カード押すと能力値の数字が出るイベントを登録
            SetButtonEvent( Card, "OnPress", gameObject, "viewMainCardStatus", true );

            // Adds the press and release handlers (TouchStart2 and TouchRemove2) that resize the
            // grid collider and detect a quick tap on the base card.
            DragStartFlickEvent( Card );

            global::UIScripts.UIButtonInteraction UBI = Card.GetComponent<global::UIScripts.UIButtonInteraction>();
            if ( null != UBI )
            {
                UBI.SE = string.Empty;
            }

            GameObject goRank = goUnionExpGauge.transform.FindChild("Rank").gameObject;
            GameObject goRankRate = goRank.transform.FindChild("rank").gameObject;
            GameObject goRankType = goRank.transform.FindChild("rank_icon").gameObject;

            CardStructure cardSt = doUnion.GetMainUcard().Card;
            goRankRate.GetComponent<UISprite>().spriteName = cardSt.Rank.RateImageSpriteName;
            goRankType.GetComponent<UISprite>().spriteName = cardSt.Type.IconSpriteName;
            Vector3 scl = goRankRate.transform.localScale;
            // The rank sprite's x scale is set to half the atlas sprite's outer width, so a sprite
            // 80 wide gets an x scale of 40.
            scl.x = goRankRate.GetComponent<UISprite>().GetAtlasSprite().outer.width / 2;
            goRankRate.transform.localScale = scl;

            UpdateCenterPanel();
        }

        /// <summary>
        /// Builds the preview from the base and the material list. It computes the gold cost and
        /// the experience gained, feeds the experience through the unit's own level-up calculation,
        /// and shows the gauge fill, the experience still needed and the predicted level. It also
        /// colours the gold red when the user cannot pay.
        /// </summary>
        public void UpdateCenterPanel()
        {
            // ユーザーが保持しているユニット（素材となるメインのユニット）
            UserCardStructure ucardSt = doUnion.GetMainUcard();
            // 経験値が不足してたらtrue
            bool isStop = false;

            // isStop covers a base already at its max level, or one whose NextKeiken is below 1;
            // the gained experience then stays 0 and the bar stays full.
            if (ucardSt.Level >= ucardSt.MaxLevel)
                isStop = true;

            if (ucardSt.NextKeiken < 1)
                isStop = true;

            // 編成中ユニット経験値の算出
            // -----
            int currentExp = ucardSt.CurrentKeiken; // 所持経験値
            int maxExp = ucardSt.NextKeiken;        // 必要経験値
            float barLevel = 1f;                    // バー表示の進行度
            int levelUp = 0;                        // レベルアップ回数
            // Remaining limit breaks; for example, MaxLimitBreakCount 4 with LimitBreakCount 1
            // shows 3.
            int MaxLimitBreakCount = ucardSt.MaxLimitBreakCount - ucardSt.LimitBreakCount;
            // The gold cost is computed even when isStop is true, so the price is shown for every
            // selection.
            int gold = union.GetUnionUseGold(ucardSt, doUnion.GetMaterialUcards(false));
            int exp = 0;
            if (!isStop)
            {
                exp = union.GetUnionUpdateKeiken(ucardSt, doUnion.GetMaterialUcards(false));
            }
            // Cached here so runUnionDo can compare it with the user's gold without recomputing
            // it.
            useGold = gold;
            UpdateText(goUnionResult.transform.Find("text/limit").gameObject, MaxLimitBreakCount.ToString());
            UpdateText(goUnionResult.transform.Find("text/Exp").gameObject, exp.ToString());
            UpdateText(goUnionResult.transform.Find("text/Gold").gameObject, gold.ToString());

            Color goldColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            // The cost turns red when the user's gold is below it, and stays white otherwise.
            if (User.St.Gold < useGold)
                goldColor = new Color(1.0f, 0.14f, 0.14f, 1.0f);
            goUnionResult.transform.Find("text/Gold").gameObject.GetComponent<UILabel>().color = goldColor;

            if (!isStop)
            {
                // currentExp, maxExp and levelUp are passed by ref and come back as the state
                // after the gain. For example, currentExp 30 and maxExp 120 after the call gives a
                // bar of 0.25.
                ucardSt.GetUpdateKeikenLevelup(exp, ref levelUp, ref currentExp, ref maxExp);
                barLevel = (float)currentExp / (float)maxExp;
            }

            // The predicted level is clamped to the maximum, and the bar is then drawn full. For
            // example, level 48 with 5 level-ups and a max of 50 shows 50.
            int nextLv = ucardSt.Level + levelUp;
            if (nextLv >= ucardSt.MaxLevel)
            {
                nextLv = ucardSt.MaxLevel;
                barLevel = 1.0f;
            }

            // ゲージ設置
            GameObject goBar = UnionExpGaugeBar.transform.FindChild("Bar").gameObject;
            goBar.GetComponent<UIFilledSprite>().fillAmount = barLevel;

            // -----
            int AftExp = (maxExp - currentExp);
            if (AftExp < 0) AftExp = 0;
            GameObject ValueLbl = UnionExpGaugeBar.transform.Find("Value").gameObject;
            UpdateText(ValueLbl.transform.Find("exp").gameObject, AftExp.ToString());
            UpdateText(ValueLbl.transform.Find("Level_value").gameObject, ucardSt.Level.ToString());
            UpdateText(ValueLbl.transform.Find("nextLevel_value").gameObject, nextLv.ToString());
            // -----
        }

        /// <summary>
        /// マテリアルカードをセットする
        /// </summary>
        /// <returns>void</returns>
        public void SetMaterialCards()
        {
            // The count is read once. One material prefab is instantiated per entry of
            // GetMaterialUcards(false), and entries are checked for null further down.
            int count = doUnion.GetMaterialUcards(false).Count;
            for (int i = 0; i < count; i++)
            {
                UserCardStructure cardStructure = doUnion.GetMaterialUcards(false)[i];

                GameObject card = GetInstantiate(MaterialPrefab);
                // A UIPanel is added only when the prefab lacks one, so the card has its own
                // panel.
                if (card.GetComponent<UIPanel>() == null)
                {
                    card.AddComponent<UIPanel>();
                }

                GeneralCardObject materialObject = card.GetComponent<GeneralCardObject>();
                // The card goes into the list view; AddMaterialUcard, movePos and updateAngle
                // later reach slots by child index of MaterialCardZone.
                materialListViewController.AddListGameObject(card);
                
                // カードの削除イベントを追加
                SetButtonEvent(card, "OnClick", gameObject, "touchMaterialUnit", true);

                DragStartFlickEvent( card );

                // A null entry still gets a slot, initialised with no card.
                if (null != cardStructure)
                {
                    materialObject.Init(cardStructure.Card);
                } else
					{
						materialObject.Init(null);
				}
				materialObject.UCardStructure = cardStructure;
                materialObject.SortKey = this.SortKey;

                materialObject.UpdateView();
                materialObject.UpdateImage();

                // Slot labels count from 1, so the first material is shown as 1.
                materialObject.UpdateCountLabel(i + 1);
                // Slots start hidden; AddMaterialUcard activates one and plays its slide-in when a
                // material is chosen.
                card.SetActive(false);
            }
        }

        /// <summary>
        /// Rebinds the existing base card (BaseCardZone's first child) to the new main unit instead
        /// of creating one, and repeats SetBaseCard's rank sprite steps and the preview update.
        /// </summary>
        private void changeBaseCard()
        {
            GameObject goBase = BaseCardZone.transform.GetChild(0).gameObject;
            UnionBaseCardObject script = goBase.GetComponent<UnionBaseCardObject>();
            script.SetCardStructure(doUnion.GetMainUcard());
            script.UpdateStatusLabel();
            script.UpdateCardImage();

            GameObject goRank = goUnionExpGauge.transform.FindChild("Rank").gameObject;
            GameObject goRankRate = goRank.transform.FindChild("rank").gameObject;
            GameObject goRankType = goRank.transform.FindChild("rank_icon").gameObject;

            CardStructure cardSt = doUnion.GetMainUcard().Card;
            goRankRate.GetComponent<UISprite>().spriteName = cardSt.Rank.RateImageSpriteName;
            goRankType.GetComponent<UISprite>().spriteName = cardSt.Type.IconSpriteName;
            Vector3 scl = goRankRate.transform.localScale;
            scl.x = goRankRate.GetComponent<UISprite>().GetAtlasSprite().outer.width / 2;
            goRankRate.transform.localScale = scl;

            UpdateCenterPanel();
        }

        /// <summary>
        /// Scans the materials from GetMaterialUcards(true) for skill inheritance, skill loss,
        /// skill experience and limit breaks. It then shows at most one special-up banner, chosen
        /// by a fixed priority, plus the inherit and lost text parts. It also sets SPUnionFlag,
        /// which runUnionDo reads.
        /// </summary>
        private void checkAddSPCard()
        {
            bool jyouki = true;
            List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(true);
            UserCardStructure MainUcard = doUnion.GetMainUcard();
            bool haveAddSkill = false;
            bool showAddSkill = false;
            bool haveLostSkill = false;
            bool showLostSkill = false;
            bool isUpdateLimitBreak = false;
            bool isUpdateUSkill = false;
            SPUnionFlag = false;
            bool hasUskill = MainUcard.Uskills.Count > 0 ? true : false;
            bool canUpdateUSkill = false;

            // canUpdateUSkill becomes true when at least one non-null skill of the base is below
            // its max level and has NextKeiken of 1 or more; jyouki is true, so the OR sets it.
            for (int i = 0; i < MainUcard.Uskills.Count; i++)
            {
                if (MainUcard.Uskills[i] == null) continue;
                if (MainUcard.Uskills[i].Level >= MainUcard.Uskills[i].MaxLevel) continue;
                if (MainUcard.Uskills[i].NextKeiken < 1) continue;

                canUpdateUSkill |= jyouki;
            }

            int showUpdateCnt = 0;
            // True only when there are zero or one materials.
            bool tmpUpdateCntSetFlag = UnionCards.Count > 1 ? false : true;
                
            // 素材分繰り返す
            for (int i = 0; i < UnionCards.Count; i++)
            {
                int showNum = 0;
                // 追加スキルを持ってるか確認する
                CardSkillStructure addskill = union.getUnionCardAddSkill(MainUcard, UnionCards[i]);
                if (addskill != null)
                {
                    haveAddSkill = true;
                    showAddSkill = true;
                    // Only the first material that triggers a banner, while showUpdateCnt is still
                    // 0, fills the add-skill text, so later materials do not overwrite it.
                    if (showUpdateCnt == 0) SetSkillChange(true, MainUcard, addskill);
                    showNum++;
                }

                // 消失スキルを持ってるか確認する
                if (union.CheckUnionCardDeleteSkill(MainUcard, UnionCards[i]))
                {
                    haveLostSkill = true;
                    showLostSkill = true;
                    if (showUpdateCnt == 0)
                    {
                        // The lost-skill text describes the base's last skill, at index
                        // UskillCount - 1; it is skipped when UskillCount is 0.
                        int skillCnt = MainUcard.UskillCount;
                        if (skillCnt > 0)
                        {
                            SetSkillChange(false, MainUcard, MainUcard.Uskills[skillCnt - 1].Skill);
                        }
                    }
                    showNum++;
                }

                // スーパーアップスキル経験値アップトグル
                if (canUpdateUSkill)
                {
                    // Skill experience counts once per material, either from special-up skill
                    // experience above 0 or from the update-skill check, and only when the base
                    // has skills that can still grow.
                    if (hasUskill && union.GetSpUpdateUskillKeiken(UnionCards[i]) > 0)
                    {
                        isUpdateUSkill = true;
                        showNum++;
                    }
                    else if (hasUskill && union.CheckUnionCardUpdateSkill(MainUcard, UnionCards[i]))
                    {
                        isUpdateUSkill = true;
                        showNum++;
                    }
                }

                // リミットブレイク情報取得
                isUpdateLimitBreak |= updatelimitBreak();
                if (isUpdateLimitBreak) showNum++;

                // Running total of banners found; the add and lost texts are filled only while
                // this is still 0.
                showUpdateCnt += showNum;
            }
            
            // テキストのviewチェック
            if (UnionCards.Count > 1)
            {
                // With more than one material and any add or lost skill found, both are cleared
                // and the caution text is shown instead; in all other cases the caution text is
                // hidden.
                if (!tmpUpdateCntSetFlag)
                {
                    if ((showAddSkill == true || showLostSkill == true))
                    {
                        showAddSkill = showLostSkill = false;
                        haveAddSkill = haveLostSkill = false;
                        TextSkillCaution.SetActive(true);
                    } else
                    {
                        TextSkillCaution.SetActive(false);
                    }
                } else
                {
                    TextSkillCaution.SetActive(false);
                }
                    
            } else
            {
                TextSkillCaution.SetActive(false);
            }

            // 見た目上呼ばれる順番書き換え
            if (isUpdateLimitBreak) {
                // Priority is limit break, then skill experience, then skill inherit, then skill
                // loss; the first true flag clears the others, so at most one banner is shown.
                haveAddSkill = false;
                haveLostSkill = false;
                isUpdateUSkill = false;
            } else if (isUpdateUSkill) {
                haveAddSkill = false;
                haveLostSkill = false;
                isUpdateLimitBreak = false;
            } else if (haveAddSkill) {
                haveLostSkill = false;
                isUpdateLimitBreak = false;
                isUpdateUSkill = false;
            } else if (haveLostSkill) {
                haveAddSkill = false;
                isUpdateLimitBreak = false;
                isUpdateUSkill = false;
            }

            // Each banner object is switched to match its flag after the priority pass.
            SkillInherit.SetActive(haveAddSkill);
            SkillLost.SetActive(haveLostSkill);
            LimitBreak.SetActive(isUpdateLimitBreak);
            AddSkillExp.SetActive(isUpdateUSkill);

            // The text parts follow the show flags, which only the caution step above clears; the
            // banner priority does not change them.
            SkillAddTextParts.SetActive(showAddSkill);
            SkillLostTextParts.SetActive(showLostSkill);
            
            // True when any banner survived the priority pass.
            SPUnionFlag = haveAddSkill | haveLostSkill | isUpdateLimitBreak | isUpdateUSkill;
        }
        /// <summary>
        /// Fills the add or lost text part for one skill and restarts its slide tween. Children
        /// that are missing are skipped.
        /// </summary>
        private void SetSkillChange(bool addSkill, UserCardStructure mainUcard, CardSkillStructure addskill)
        {
            // The add text part is used when addSkill is true, and the lost text part otherwise.
            GameObject text = addSkill ? SkillAddTextParts : SkillLostTextParts;
            Transform skillNameObj = text.transform.FindChild("name");
            Transform skillexplanation = text.transform.FindChild("info");
            Transform skillMp = text.transform.FindChild("mpParts/mp");
            Transform skillCostOld = text.transform.FindChild("costParts/cost_old");
            Transform skillcostNew = text.transform.FindChild("costParts/cost_new");

            if (skillNameObj) UpdateText(skillNameObj.gameObject, addskill.Name);
            if (skillexplanation) UpdateText(skillexplanation.gameObject, addskill.Desc);
            if (skillMp) UpdateText(skillMp.gameObject, addskill.UseMp);
            if (skillCostOld) UpdateText(skillCostOld.gameObject, mainUcard.BattlePt.ToString());
            if (skillcostNew)
            {
                UILabel skillCostNew = skillcostNew.gameObject.GetComponent<UILabel>();
                Color skillCostColor = new Color(1.0f, 1.0f, 1.0f);
                // Orange marks a rising battle cost and blue a falling one. With BattlePt 20 and
                // SkillCost 3, adding shows 23 in orange and losing shows 17 in blue; with
                // SkillCost -2, adding shows 18 in blue. A cost of 0 stays white.
                if (addskill.SkillCost > 0)
                {
                    // プラス
                    skillCostColor = addSkill ? new Color(0.990f, 0.600f, 0.280f) : new Color(0.200f, 0.800f, 1.000f);
                } else if(addskill.SkillCost < 0)
                {
                    // マイナス
                    skillCostColor = !addSkill ? new Color(0.990f, 0.600f, 0.280f) : new Color(0.200f, 0.800f, 1.000f);
                }
                skillCostNew.color = skillCostColor;


                // The new cost is BattlePt plus the skill cost when a skill is inherited, and
                // minus it when a skill is lost.
                if (addSkill) {
                    skillCostNew.text = (mainUcard.BattlePt + addskill.SkillCost).ToString();
                } else {
                    skillCostNew.text = (mainUcard.BattlePt - addskill.SkillCost).ToString();
                }
            }
                
            // Disabling, resetting and enabling the tween replays the slide-in from its start each
            // time the text changes.
            TweenPosition tw = text.GetComponent<TweenPosition>();

            if (tw != null)
            {
                tw.enabled = false;
                tw.Reset();
                tw.enabled = true;
            }
        }
        /// <summary>
        /// Counts the materials that share the base's card Id, capped at the base's remaining limit
        /// breaks, and writes the current and projected max level into the limit break banner. It
        /// returns true when at least one such material exists and a limit break remains.
        /// </summary>
        private bool updatelimitBreak()
        {
            bool isupdate = false;
            // Remaining limit breaks; at 0 or less nothing is written and false is returned.
            int max = doUnion.GetMainUcard().MaxLimitBreakCount - doUnion.GetMainUcard().LimitBreakCount;

            if (max > 0)
            {
                string cardId = doUnion.GetMainUcard().Card.Id;
                int level = doUnion.GetMainUcard().MaxLevel;
                int upMax = doUnion.GetMainUcard().Card.LimitBreakMaxlvup;
                int upLevel = 0;

                List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(true);
                // Each same-Id material adds one, capped at the remaining count. For example, 2
                // remaining with 3 matches gives 1, 2, then 2; with MaxLevel 50 and
                // LimitBreakMaxlvup 5 the banner shows 50 and 60.
                for (int i = 0; i < UnionCards.Count; i++)
	            {
                    if (UnionCards[i].Card.Id == cardId)
                    {
                        isupdate = true;
                        upLevel++;
                        if (max < upLevel) upLevel = max;
                    }
	            }
                if (isupdate)
                {
                    // The projected max level grows by LimitBreakMaxlvup for each counted
                    // material.
                    int lv = level + (upMax * upLevel);

                    GameObject txt = this.LimitBreak.transform.FindChild("MaxLvText").gameObject;
                    txt.transform.FindChild("LvLeft").gameObject.GetComponent<UILabel>().text = level.ToString();
                    txt.transform.FindChild("LvRight").gameObject.GetComponent<UILabel>().text = lv.ToString();
                }
            }

            return isupdate;
        }
        /// <summary>
        /// 素材となるユニットを追加する
        /// ※個別の独自演出用に用意しています。
        /// </summary>
        private void AddMaterialUcard(int ind)
        {
            // ind is the material count read before the unit was added, which is the new unit's
            // index; the slot at that child index of MaterialCardZone is filled and animated.
            List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(false);

            // A null entry leaves the slot untouched, but the drop-area hint below is still
            // hidden.
            if (null != UnionCards[ind])
            {
                GameObject card = MaterialCardZone.transform.GetChild(ind).gameObject;
                card.SetActive(true);
                GeneralCardObject materialObject = card.GetComponent<GeneralCardObject>();
                materialObject.Init(UnionCards[ind].Card);
                materialObject.UCardStructure = UnionCards[ind];
                materialObject.SortKey = this.SortKey;
                materialObject.UpdateView();
                materialObject.UpdateImage();

                materialObject.UpdateCountLabel(ind + 1);
                // Clears the darkening that materialLongTapEvent sets while a slot's copy is being
                // dragged.
                materialObject.AddSpParts.transform.FindChild("BlackScreen").gameObject.SetActive(false);   // SPカードEnable解除処理

                // 演出用
                Vector3 pos = card.transform.localPosition;
                // Slots sit on one row 30.5 apart; for example, index 2 lands at x 61.
                pos.y = 0f;
                pos.x = ind * 30.5f;
                card.transform.localPosition = pos;

                pos.x = (pos.x + 10f);
                // MoveFrom starts the slot 10 further right and slides it back to its place over
                // 0.25 s (71 to 61 for index 2) while the alpha tween below fades it in from 0.
                iTween.MoveFrom(card, iTween.Hash(new object[]{ "x", pos.x, "time", .25f , "islocal" , true }));
                // The tween is disabled, given a start of 0, reset and enabled again, so it always
                // fades from fully transparent.
                TweenAlpha tw = TweenAlpha.Begin(card, .25f, 1);
                tw.enabled = false;
                tw.from = 0;
                tw.Reset();
                tw.enabled = true;
                // 削除ID設定
                if (UseDragFunc == true)
                {
                    // In drag mode a long tap on the slot calls materialLongTapEvent to start a
                    // drag copy.
                    SetLongTapButtonEvent(card, TapRunDragSecond, gameObject, "materialLongTapEvent" , null );
                } else {
                    // In tap mode every UIButtonMessage on the slot at this point is disabled, and
                    // then a click that removes the material is registered.
                    UIButtonMessage[] uim = card.transform.GetComponents<UIButtonMessage>();
                    for (int i = 0; i < uim.Length; i++) {
                        uim[i].enabled = false;
                    }
                    SetButtonEvent(card, "OnClick", gameObject, "materialTapEvent" , true);
                }
            }
            // The hint is hidden after any add, including a null entry.
            DropAreaAppeal.SetActive(false);
        }

        /// <summary>
        /// 素材からなるユニットを削除する
        /// </summary>
        private void removeMaterialUcard(int ind)
        {
            // 本来はコンテンツ一時的に外に出して、消す必要があるので、一時的に消す方法を取る。
            GameObject go = MaterialCardZone.transform.GetChild(ind).gameObject;
            
            // When the slot is not already under an iTween, a copy is placed over it and floats up
            // 30 while fading out; the real slot is then refilled by movePos.
            iTween tw = go.GetComponent<iTween>();
            if (tw == null)
            {
                // 演出用
                GameObject deleteTmp = GetInstantiate(go);
                deleteTmp.transform.parent = go.transform.parent;
                deleteTmp.transform.localScale = go.transform.localScale;
                deleteTmp.transform.localPosition = go.transform.localPosition;

                Vector3 pos = deleteTmp.transform.localPosition;
                pos.y = (pos.y + 30f);

                // The move is named cardAnime, the name that materialLongTapEvent stops, and when
                // it completes deleteObj destroys the copy.
                iTween.MoveTo(deleteTmp, iTween.Hash(new object[] { "name", "cardAnime", "y", pos.y, "time", .5f, "islocal", true, "oncomplete", "deleteObj", "oncompletetarget", gameObject, "oncompleteparams", deleteTmp }));

                TweenAlpha tw2 = TweenAlpha.Begin(deleteTmp, .4f, 0);
                tw2.enabled = false;
                tw2.from = 1;
                tw2.Reset();
                tw2.enabled = true;
            }

            // The model has already removed the unit, so movePos shifts the later slots down
            // starting at the freed index.
            StartCoroutine(movePos(ind));
        }

        //UCard強化素材リストのアニメーション回避
        public void UpdateMaterialCardParam()
        {
            // Redraws only the active slots with the current SortKey, without the slide or fade
            // that AddMaterialUcard plays. It expects MaterialCardZone to have at least as many
            // children as there are entries.
            int count = doUnion.GetMaterialUcards(false).Count;
            for (int i = 0; i < count; i++)
            {
                GameObject card = MaterialCardZone.transform.GetChild(i).gameObject;
                if (card.activeSelf == true)
                {
                    GeneralCardObject materialObject = card.GetComponent<GeneralCardObject>();
                    materialObject.SortKey = this.SortKey;
                    materialObject.UpdateView();
                    materialObject.UpdateImage();

                    materialObject.AddSpParts.transform.FindChild("BlackScreen").gameObject.SetActive(false);   // SPカードEnable解除処理
                }
            }
        }

        /// <summary>
        /// Completion callback of the removal float. Besides destroying the copy it re-enables the
        /// BoxCollider on every slot, including the one materialTapEvent disabled.
        /// </summary>
        public void deleteObj(GameObject go)
        {
            Destroy(go);

            foreach( Transform t in this.MaterialCardZone.transform )
            {
                // Every child of MaterialCardZone is expected to carry a BoxCollider.
                t.GetComponent<BoxCollider>().enabled = true;
            }
        }

        /// <summary>
        /// ベース変更処理
        /// </summary>
        public void touchMaterialUnit(GameObject go)
        {
            // The tapped object is not used; a material slot tap only toggles base-change mode,
            // and only while that mode is on.
            if (changeBaseFlag)
            {
                changeBaseUnit();
            }
        }
        /// <summary>
        /// Runs after the model has removed a unit, so entry i is what the model now holds at i.
        /// Each slot from ind up to index 4 is moved to its right-hand neighbour's place and
        /// rebound to that entry, one after another.
        /// </summary>
        private IEnumerator movePos(int ind)
        {
            List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(false);

            // At most five slots are handled, and none beyond the list's length.
            for (int i = ind; i < 5 && i < UnionCards.Count; i++)
            {
                GameObject card = MaterialCardZone.transform.GetChild(i).gameObject;
                GeneralCardObject materialObject = card.GetComponent<GeneralCardObject>();

                // A slot with no right-hand neighbour (index 4) or a null entry is hidden instead
                // of moved.
                if ((i + 1) < 5 && UnionCards[i] != null)
                {
                    GameObject oldCard = MaterialCardZone.transform.GetChild(i+1).gameObject;
                    yield return StartCoroutine(setPos(i, card, oldCard));
                    materialObject.Init(UnionCards[i].Card);
                    materialObject.UCardStructure = UnionCards[i];
                    materialObject.SortKey = this.SortKey;
                    materialObject.UpdateView();
                    materialObject.UpdateImage();
                }else
                {
                    card.SetActive(false);
                }
			}
					
        }

        /// <summary>
        /// Puts the card at its neighbour's position, pushed 30 in z, then slides its x to ind *
        /// 30.5 over 0.25 s; for example, ind 1 goes to 30.5.
        /// </summary>
        private IEnumerator setPos(int ind, GameObject card, GameObject old)
        {   
            Vector3 pos = old.transform.localPosition;
            // The 30 z offset is applied before the slide.
            pos.z += 30f;
            card.transform.localPosition = pos;

            pos.x = ind * 30.5f;
            iTween.MoveTo(card, iTween.Hash(new object[] { "x", pos.x, "time", .25f, "islocal", true }));
            // Yields a single frame, so movePos starts the next slot's move without waiting for
            // this slide to end.
            yield return null;
		}

        /// <summary>
        /// OK callback of the popups, which lifts the push guard that runUnionDo raised.
        /// </summary>
        public void PushOK()
        {
            goPushGuard.SetActive(false);
        }
        #endregion

        #region Union Do

        //ユニオン処理共通部分--------------------------------------------------------------------

        /// <summary>
        /// ユニオン処理実行
        /// </summary>
        public void TouchUnionDo()
        {
            StartCoroutine(runUnionDo());
        }
        /// <summary>
        /// Raises the push guard, then checks in order: no materials, nothing to gain, too little
        /// gold, base at max level, materials with limit breaks, and rare or levelled materials.
        /// Each stop shows a popup whose cancel or OK lowers the guard. The yes/no steps wait frame
        /// by frame on flags set in the popup callbacks.
        /// </summary>
        public IEnumerator runUnionDo()
        {
            bool breakFlag = false;
            bool nextStep = false;

            // Every stop path ends with a popup that leads to PushOK or to a scene change, so
            // input stays blocked until the user answers.
            goPushGuard.SetActive(true);

            UserCardStructure card = doUnion.GetMainUcard();
            if (doUnion.GetMaterialUcards(true).Count <= 0)
            {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_NO_ELEMENT, PushOK);
                yield break;
            }

            // A base that cannot gain experience may still be united only when a special-up banner
            // is showing.
            if (card.NextKeiken < 1 && !SPUnionFlag)
            {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION, PushOK);
                yield break;
            }

            // The sell choice goes straight to the sell scene without lowering the guard; the back
            // choice lowers it.
            if (User.St.Gold < this.useGold)
            {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_NO_GOLD, "悪魔売却する" , ()=>{ this.toUnitSell(); }, "戻る", ()=>{ this.PushOK(); });
                yield break;
            }
            
            // At max level the user must confirm; no makes the coroutine end after lowering the
            // guard.
            if (card.Level >= card.MaxLevel)
            {
                PopupArea.Instance.Show2(FormatText.UCARD_UNION_MAX_LEVEL, "はい", 
                    ()=>{nextStep = true;}, 
                    "いいえ", 
                    ()=>{this.PushOK(); nextStep = true; breakFlag = true;}
                    );
                // Polls each frame until either popup button sets nextStep.
                while (nextStep == false) {
                    yield return null;
                }
                if (breakFlag) {
                    yield break;
                }
            }

			// nextStep is reused, so it is reset before the next confirmation.
			nextStep = false;
			// リミットブレイク素材時の処理
			if (checkLimitBreakCard(doUnion.GetMaterialUcards(false)))
			{
				// Shown when any material already has a limit break, using the same yes/no wait as
				// above.
				PopupArea.Instance.Show2(FormatText.UCARD_UNION_ALEART_LIMITBREAK, "はい",
						() => { nextStep = true; },
						"いいえ",
						() => { this.PushOK(); nextStep = true; breakFlag = true; }
					);
				while (nextStep == false)
				{
					yield return null;
				}
				if (breakFlag)
				{
					yield break;
				}
			}

            // レアリティが10以上レア以下ないかチェック
            if (union.HasUnionNoticeRankCard(doUnion.GetMaterialUcards(false)) == false)
            {
                // ノーマルレアリティLv10以上があればalert
                if (union.HasUnionNoticeLv10AboveNormalCard(doUnion.GetMaterialUcards(false))) {
                    // When no material reaches the notice rank, a second warning appears only if a
                    // normal-rarity material is level 10 or above; yes lowers the guard and
                    // submits, no only lowers it.
                    PopupArea.Instance.Show2(FormatText.UCARD_UNION_ALEART_NORMAL, "はい", 
                        ()=>{ this.PushOK(); this.processUnionDo(); }, 
                        "いいえ", 
                        ()=>{this.PushOK();}
                        );
                } else
                {
                    // With neither warning the union is submitted at once.
                    this.processUnionDo();
                    yield break;
                }
                yield break;
            }

            // The notice rank from the condition data is looked up as a string key, and its
            // display name goes into the warning text.
            string noticeRankVal = union.NoticeMaterialUcardRank.ToString();
            CardRankStructure rank = CardRankStructure.Get(noticeRankVal);

            // 表示用のカードランク名称を取得しておく
            string message = string.Format(FormatText.UCARD_UNION_ALEART_RARE, rank.Name);
            PopupArea.Instance.Show2(message, "はい", 
                ()=>{ this.processUnionDo(); }, 
                "いいえ", 
                ()=>{this.PushOK();}
                );
            // The coroutine ends here; the submission, if any, happens in the popup's yes
            // callback.
            yield return null;
        }

		/// <summary>
		/// Returns true when any non-null material has a limit break count above 0. The is test is
		/// false for a null list, so null gives false.
		/// </summary>
		private bool checkLimitBreakCard(List<UserCardStructure> UnionCards) {
			// リミットブレイクを取得しているユニットの確認
			// すべてのカードのリミットブレイク回数を見ている為、材料にリミットメーカー以外が混ざっていると 
			// ベースユニット含めてリミットブレイクしてる使用になってしまう。					
			if (UnionCards is List<UserCardStructure>) {
				// 素材分繰り返す
				for (int i = 0; i < UnionCards.Count; i++) {
					// Empty entries are skipped rather than counted.
					if (UnionCards[i] == null) continue; // 空データのスキップ
					// リミットブレイクのチェック
					if (UnionCards[i].LimitBreakCount > 0) {
						// Stops at the first material with a limit break.
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Marks that a union was started and submits the selection once. On failure it shows the
        /// server's error message and allows a retry; on success it starts the gather animation.
        /// </summary>
        private void processUnionDo() {
            unionDoFlg = true;

            // startUnionDo blocks a second submission while the first is still in flight.
            if (false == this.startUnionDo)
            {
                this.startUnionDo = true;
                StartCoroutine(doUnion.Process(result =>{
                    this.TextSkillCaution.SetActive(false);
                    // Failure resets startUnionDo so the user can try again, and the popup's OK
                    // lowers the push guard.
                    if (false == result)
                    {
                        PopupArea.Instance.Show(this.doUnion.St.Error.Message, PushOK);
                        this.startUnionDo = false;
                        return;
                    }

                    // On success the animation takes over; startUnionDo stays set, so no
                    // resubmission is possible.
                    StartCoroutine( showUnitAnime() );
                }) );
            }
        }
        
        #endregion

        #region Tutorial Do

        /// <summary>
        /// チュートリアルモード
        /// インデックス指定でベースユニット配下のカタログよりユニオン済みの悪魔表示へ移動する。
        /// </summary>
        public void TutorialGetListObject( int ind )
        {
            //レイアウト構造よりリストオブジェクト取得
            UcardUnionBuiltInListController UCB = this.UnitListSpace.GetComponent<UcardUnionBuiltInListController>();
            // Acts as if the list item at the given index were tapped; an index at or beyond the
            // child count, or an item without a unit, does nothing.
            if ( null != UCB )
            {
                // Items are read directly as children of the list controller's UcardZone.
                int max = UCB.UcardZone.transform.childCount;
                if ( ind < max )
                {
                    //指定indexのGameObject取得
                    UnitObject UO = UCB.UcardZone.transform.GetChild( ind ).GetComponent<UnitObject>();

                    if ( UO != null )
                    {
                        //悪魔を取得しているかどうか確認
                        UserCardStructure UCS = UO.GetStructure();
                        if ( UCS != null )
                        {
                            onClickCard( UCS );
                        }
                    }
                }
            }
        }
        //カードID指定で配下のカタログよりユニオン済みの悪魔表示へ移動する。
        public void TutorialGetListObject( string CardId )
        {
            //レイアウト構造よりリストオブジェクト取得
            UcardUnionBuiltInListController UCB = this.UnitListSpace.GetComponent<UcardUnionBuiltInListController>();
            // Finds the first list item whose unit has the given card Id and taps it through
            // onClickCard, then stops searching; with no match nothing happens.
            if ( null != UCB )
            {
                int max = UCB.UcardZone.transform.childCount;
                for ( int i = 0 ; i < max ; i++ )
                {
                    //指定indexのGameObject取得
                    UnitObject UO = UCB.UcardZone.transform.GetChild( i ).GetComponent<UnitObject>();

                    if ( UO != null )
                    {
                        //悪魔を取得しているかどうか確認
                        UserCardStructure UCS = UO.GetStructure();
                        if ( UCS != null )
                        {
                            // Only the first match is used, even if several owned units share the
                            // card Id.
                            if ( UCS.CardId == CardId )
                            {
                                onClickCard( UCS );
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
		/// チュートリアちゅつようユニオン実行処理
		/// </summary>
		/// <returns>The union do.</returns>
		public IEnumerator TutorialUnionDo()
		{
            // Submits without the confirmation chain or the startUnionDo guard. On failure it
            // shows the error with no callback and resets startUnionDo; on success it starts the
            // same animation as a normal union.
            StartCoroutine(doUnion.Process(result => {
                if (false == result)
                {
                    PopupArea.Instance.Show(this.doUnion.St.Error.Message, null);
                    this.startUnionDo = false;
                    return;
                }

                StartCoroutine(showUnitAnime());

            }));
			// Yields one frame and ends; the union result arrives later in the callback.
			yield return null;
		}

        /// <summary>
		/// 悪魔登録用のページに遷移させる
		/// </summary>
		/// <returns>The to union do.</returns>
		public IEnumerator RedirectToUnionDo()
		{
			SoundManager.Instance.PlaySE("SE017");
			// Plays the transition sound and shows the whiteout, then waits 1.5 s before deciding
			// whether to change scene.
			Whiteout.SetActive(true);
			yield return new WaitForSeconds(1.5f);
			// The value is taken from storage under the tutorial key.
			object noChangeScene = Utility.Singleton<Utility.G>.Instance.Storage.Pop("TutorialV2NoChangeScene");
			// When it is boolean true the scene is kept; any other value, including none, clears
			// unionDoFlg and changes to the UcardUnionDo scene.
			if (noChangeScene is bool && true == (bool)noChangeScene) {

            } else {
				unionDoFlg = false;
				StartCoroutine(ChangeScene("UcardUnionDo", "default"));
            }
		}
		//UIオブジェクト取得系processUnionDo

		/// <summary>
		/// インデックスからマテリアルカードオブジェクト抽出
		/// </summary>
		/// <returns>The material card object.</returns>
		/// <param name="Index">Index.</param>
		public GameObject GetMaterialCardObject( int Index )
		{
			// Reads from Materials rather than MaterialCardZone; an index at or beyond its child
			// count makes GetChild throw.
			GameObject result = Materials.transform.GetChild( Index ).gameObject;
			return result;
		}

		//マテリアルカードのレベル表示切り替え
		public void UpdateMaterialCardLabel( UserCardStructure UCardStructure, int Index )
		{
			GameObject oneTarget = GetMaterialCardObject(Index);

			// Only activates the CardImage child of the chosen object.
			GameObject oneLevel = oneTarget.transform.FindChild("CardImage").gameObject;
			oneLevel.SetActive(true);
		}

        #endregion

        #region Union Animation

        //アニメーションの処理
        private IEnumerator showUnitAnime()
        {
            // Hides the footer, the list, the select frame and the base button, starts the base
            // effect tweens and hides the banners before the cards gather.
            UnionFooter.SetActive(false);
            UnitListSpace.SetActive(false);

            changeSelectFrame(false);
            // The path relies on the base card being named BaseCard(Clone) under BaseCardZone.
            BaseCardZone.transform.FindChild("BaseCard(Clone)/Btn").gameObject.SetActive(false);

            Transform UnitLibraryEffect1 = BaseCardZone.transform.FindChild("BaseCard(Clone)/UnitLibraryEffect1");
            TweenScale ts = (UnitLibraryEffect1).gameObject.GetComponent<TweenScale>();
            if (ts) {
                ts.enabled = true;
            }
            TweenPosition tp = (UnitLibraryEffect1).gameObject.GetComponent<TweenPosition>();
            if (tp) {
                tp.enabled = true;
            }
            UnitLibraryEffect1.FindChild("Conver").gameObject.SetActive(true);
            BottomParts.SetActive(false);
            SkillAddTextParts.SetActive(false);
            SkillLostTextParts.SetActive(false);
            TextAdd.SetActive(false);
            TextBase.SetActive(false);
            SPEffects.SetActive(false);

            // The base card zone slides to local (0, -64) over 0.5 s.
            iTween.MoveTo(BaseCardZone, iTween.Hash(new object[] { "x", 0f, "y", (-64.0f), "islocal", true, "time", .5f }));

            //Materialを中心に（0,0,100）に集める。
            int count = MaterialCardZone.transform.childCount;
            // The material zone moves to local (0, -138, -300) over 0.5 s. The ValueTo that
            // follows runs for 10 s and calls updateAngle on each update; its values are not used,
            // because every call turns the zone by a fixed step.
            iTween.MoveTo(MaterialCardZone, iTween.Hash(new object[] { "x", 0f, "y", (-138.0f), "z", (-300.0f), "islocal", true, "time", .5f }));
            //加える回転量をた足す。
            iTween.ValueTo(MaterialCardZone, iTween.Hash(new object[] { "from", 0f, "to", 600f, "time", 10f, "onstart", "updateAngle", "onstarttarget", gameObject, "onstartparams", 0f, "onupdate", "updateAngle", "onupdatetarget", gameObject }));

            // Cards are spread on a circle of radius 124, 72 degrees apart; for example, index 1
            // lands at about (38.3, 117.9).
            for (int i = 0; i < count; i++)
            {
                GameObject card = MaterialCardZone.transform.GetChild(i).gameObject;
                // Converts degrees to radians for Cos and Sin.
                float angle = (Mathf.PI / 180f) * (72f * i);
                float x = 124.0f * Mathf.Cos(angle);
                float y = 124.0f * Mathf.Sin(angle);
                iTween.MoveTo(card, iTween.Hash(new object[] { "x", x, "y", y, "islocal", true, "time", .5f, "easetype", iTween.EaseType.easeOutCubic }));
            }

            SoundManager.Instance.PlaySE("SE032");

            // Skipping is allowed 0.2 s into the animation by enabling the overlay's button
            // message.
            yield return new WaitForSeconds(.2f);
            // skipAnime checks this before redirecting.
            skipOK = true;
            goPushGuard.transform.FindChild("overlay").GetComponent<UIButtonMessage>().enabled = true;
            yield return new WaitForSeconds(1.8f);

            // posCor is 1/240, so the 24 * posCor lift adds 0.1 world units to each card's target
            // height.
            float posCor = 100f / 24000f;
            float delay = 0;

            // MEMO ベース悪魔の画像アセットのスプライト上の底辺位置と素材悪魔の画像アセットのスプライト上の底辺位置が違うので、底辺を基準にするために補正をしている。
            Vector3 tgt = UnitLibraryEffect1.position;
            // Each card flies in world space to the base effect's position, 0.1 s after the
            // previous card. Its start plays the sound and closes the skip window, and its
            // completion hides it. With five cards the last one starts 0.4 s in.
            for (int i = 0; i < count; i++)
            {
                delay = .1f * i;
                GameObject card = MaterialCardZone.transform.GetChild(i).gameObject;
                // onstart calls startSE and oncomplete calls hideMaterialCard with the card.
                iTween.MoveTo(card, iTween.Hash(new object[] { "x", tgt.x, "y", (tgt.y + 24f * posCor), "islocal", false, "time", .5f, "delay", delay, "onstart", "startSE" , "onstarttarget" , gameObject , "onstartparams", "SE032", "oncomplete", "hideMaterialCard", "oncompletetarget", gameObject, "oncompleteparams", card }));
                // The fade is restarted with the same delay as the move, so each card fades out
                // over 0.35 s while it flies.
                TweenAlpha tw = TweenAlpha.Begin(card, .35f, 0);
                tw.enabled = false;
                tw.delay = delay;
                tw.from = 1;
                tw.Reset();
                tw.enabled = true;

            }
            // Without a skip, the coroutine waits the last card's delay and then redirects; after
            // a skip, skipAnime has already redirected.
            if (!AnimeSkip)
            {
                yield return new WaitForSeconds(delay);
                StartCoroutine(RedirectToUnionDo());
            }
            yield return null;
        }
        /// <summary>
        /// アニメーション用：マテリアルカード回転させる
        /// </summary>
        /// <param name="val">Value.</param>
        public void updateAngle(float val)
        {
            //オブジェクト中心で回
            Vector3 c = MaterialCardZone.transform.position;
            // Each call turns the zone 0.5 degrees clockwise about its own forward axis, whatever
            // value iTween passes.
            MaterialCardZone.transform.RotateAround(c, MaterialCardZone.transform.forward, -0.5f);
            // Each of the first five children is counter-rotated by the zone's z angle so the
            // cards stay upright; this needs at least five children.
            for (int i = 0; i < 5; i++)
            {
                GameObject go = MaterialCardZone.transform.GetChild(i).gameObject;
                Transform myTransform = go.transform;
                Quaternion myRotation = myTransform.localRotation;
                Vector3 myEuler = myRotation.eulerAngles;

                // The card's z angle is set to minus the zone's z angle.
                myEuler.z = MaterialCardZone.transform.localRotation.eulerAngles.z * -1;
                myRotation.eulerAngles = myEuler;
                myTransform.localRotation = myRotation;
            }
        }
        public void startSE(string se)
        {
            // After a skip this does nothing; otherwise the skip window closes and the flight
            // sound plays.
            if (!AnimeSkip)
            {
                skipOK = false;
                goPushGuard.transform.FindChild("overlay").GetComponent<UIButtonMessage>().enabled = false;
                SoundManager.Instance.PlaySE(se);
            }
        }
        public void hideMaterialCard(GameObject go)
        {
            // Cards that have finished flying are deactivated.
            go.SetActive(false);
        }
        /// <summary>
        /// アニメーションのスキップ
        /// </summary>
        /// <param name="go">Go.</param>
        private void skipAnime(GameObject go)
        {
            // The overlay's button message is disabled on every tap, so a further tap does not
            // reach this handler.
            go.GetComponent<UIButtonMessage>().enabled = false;
            // The redirect runs at most once, and only inside the skip window.
            if (skipOK && !AnimeSkip)
            {
                AnimeSkip = true;
                skipOK = false;
                StartCoroutine(RedirectToUnionDo());
            }
        }
        #endregion

        #region Common Event Handlers

        private void setButtonEvents()
        {
            // The back button fades out through onClickBtn_Fade, and the union button starts
            // TouchUnionDo.
            SetButtonEvent(goBackButton, "OnClick", gameObject, "onClickBtn_Fade", true);
            SetButtonEvent(unionDoBtn, "OnClick", gameObject, "TouchUnionDo", true);
            // The grid also gets the press and release handlers, so TouchRemove2 can shrink its
            // collider after a press on it.
            DragStartFlickEvent(UiGrid);
        }

		//戻るボタン
        private void onClickBtn_Fade(GameObject button)
        {
            // Disables the union button's messages so a union cannot start while leaving.
            UIButtonMessage[] uim = unionDoBtn.GetComponents<UIButtonMessage>();
            foreach (UIButtonMessage uibtnMessage in uim) {
                uibtnMessage.enabled = false;
            }

            // Clears the materials in the stored selection, so the next visit starts with only the
            // base.
            doUnion.ClearMaterialUcards();

            // 変更前の前の画面名を取得する
            string beforeBeforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // Returns to UcardShow when that was the previous scene; every other origin returns to
            // UcardIndex.
            if (beforeBeforeSceneName == "UcardShow")
            {
                StartCoroutine(ChangeScene("UcardShow", "default"));
            }
            else
            {
                StartCoroutine(ChangeScene("UcardIndex", "default"));
            }
        }

        private void toUnitSell()
        {
            // Same shutdown as the back button, then opens the sell scene.
            UIButtonMessage[] uim = unionDoBtn.GetComponents<UIButtonMessage>();
            foreach (UIButtonMessage uibtnMessage in uim) {
                uibtnMessage.enabled = false;
            }
            // Materials are cleared before leaving.
            doUnion.ClearMaterialUcards();

            StartCoroutine(ChangeScene("UcardSell", "default"));
        }

        #endregion

        #region Base to Union Event Handlers

        // USユニットを長押しした場合は、USユニットの変更選択状態に変更
        private void changeBaseUnit()
        {
            // Toggles base-change mode from the select frame's current visibility, and updates the
            // list's sort and eject buttons and the mask to match.
            SoundManager.Instance.PlaySE("SE010");
            // ベース変更フラグの取得
            bool change = !selectFrame.activeSelf;
            // 戻りフラグの場合は
            if (unionDoFlg == false)
            {
                // Normally the frame follows the new mode.
                changeSelectFrame(change);
            }
            else
            {
                // After a union was started the frame is set to the opposite, while changeBaseFlag
                // still takes the new mode.
                changeSelectFrame(!change);
            }
            // The mode comes from the frame state read above, so frame and flag stay paired only
            // while unionDoFlg is false.
            changeBaseFlag = change;
            // ソートプルダウンメニューの有効化・非有効化
            UnitSpaceController.EjectBtnAct(!change);
            
            // 背景半透明マスクの表示・消去
            UnitSpaceController.changeMask(this.changeBaseFlag, false);
        }
        private void offchangeBaseFlag()
        {
            // Does nothing unless base-change mode is on; then it closes the mode, the frame, the
            // button lock and the mask, passing true to changeMask.
            if (changeBaseFlag == true)
            {
                // ベース変更フラグの取得
                bool change = !selectFrame.activeSelf;
                // The frame is visible while the mode is on, so change evaluates to false and
                // closes it.
                changeSelectFrame(change);
                changeBaseFlag = change;
                // ソートプルダウンメニューの有効化・非有効化
                UnitSpaceController.EjectBtnAct(!change);

                // 背景半透明マスクの表示・消去
                UnitSpaceController.changeMask(this.changeBaseFlag , true);
            }
        }

        /// <summary>
        /// Shows or hides the selection frame and sets the base button label to match.
        /// </summary>
        private void changeSelectFrame(bool vis)
        {
            //set active
            GameObject text = BaseCardZone.transform.FindChild("BaseCard(Clone)/Btn/text").gameObject;
            // The label path expects the instantiated base card BaseCard(Clone) under
            // BaseCardZone.
            selectFrame.SetActive(vis);

            if (vis) {
                UpdateText(text, "ベース選択中");
            } else {
                UpdateText(text, "ベース悪魔変更");
            }

        }
        #endregion

        #region Union Event Handlers

        public void changeSortType(string sortkey)
        {
            // The key is stored first, so the redraw below and any later slot uses it.
            this.SortKey = sortkey;

            // 強化素材リストの表示条件を変える
            this.UpdateMaterialCardParam();
        }

        public void onClickEject()
        {
            // Removes the last chosen material by replaying a tap on it. The tap toggles an
            // existing material out, but while base-change mode is on it makes that unit the base
            // instead.
            List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(true);
            int maxIndex = UnionCards.Count;
            if (maxIndex > 0)
            {
                // With no materials this does nothing.
                onClickCard(UnionCards[maxIndex - 1]);
            }
        }

        public void onClickCard(UserCardStructure ucard)
        {

            // In base-change mode units marked IsSozai cannot become the base and a popup explains
            // why; otherwise the tap toggles the unit as a material.
            if (changeBaseFlag)
            {
                // Only non-material-type units pass to onDragLeaderCard.
                if (ucard.Card.IsSozai == false)
                {
                    this.onDragLeaderCard( ucard );
                }
                else
                {
                    PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION_BASE, null);
                }
            }
            else
            {
                onDragMaterialCard(ucard);
            }
        }
        public void onDragMaterialCard(UserCardStructure ucard)
        {
            // 素材カード不可チェック
            List<string> noMaterialCardIds = ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
            CardStructure card = ucard.Card;
            // Units whose card Id is on the constants' blocked list cannot be materials and are
            // rejected with a popup.
            if (true == noMaterialCardIds.Contains(card.Id))
            {
                PopupArea.Instance.Show(FormatText.UCARD_UNION_CANT_UNION_MATERIAL, null);
                return;
            } else if (ConstantsStructure.Get().CONFIRM_MATERIAL_CARD_IDS.ContainsKey(card.Id))
            {
                // 確認メッセージ
                string confirmMessage = ConstantsStructure.Get().CONFIRM_MATERIAL_CARD_IDS[card.Id];
                // Units with a confirm message show it first; the material toggle runs only from
                // the popup's callback.
                PopupArea.Instance.Show(confirmMessage, () => _onDragMaterialCard(ucard));
            }
            else 
            {
                _onDragMaterialCard(ucard);
            }
        }
        public void _onDragMaterialCard(UserCardStructure ucard)
        {
            // Checks run in order: a deck unit is refused with a popup, the current base is
            // ignored silently, a locked unit is refused with a popup, and anything else is
            // toggled.
            if (User.St.IsDeckUcard(ucard))
            {
                PopupArea.Instance.Show(FormatText.UCARD_DECK_IN_UNIT, null);
                return;
            }

            // Tapping the base itself never adds it as a material.
            if (doUnion.GetMainUcard().Id == ucard.Id)
            {
                return;
            }

            if (ucard.LockFlag)
            {
                PopupArea.Instance.Show(FormatText.UCARD_LOCKING_UNIT, null);
                return;
            }

            // A unit that is already a material is removed, and its slot plays the float and shift
            // animation.
            if (doUnion.IsMaterialUcard(ucard))
            {
                // The index is read before removal, so the animation starts at the slot the unit
                // occupied.
                int index = doUnion.GetMaterialUcardIndex(ucard);
                doUnion.RemoveMaterialUcard(ucard);
                removeMaterialUcard(index);
                
                // 表示の更新
                UpdateSelectCards(false);
            }
            else
            {
                List<UserCardStructure> UnionCards = doUnion.GetMaterialUcards(true);
                int count = UnionCards.Count;
                // A sixth material is ignored with no message.
                if (UnionCards.Count < 5)
                {
                    doUnion.AddMaterialUcard(ucard);
                    // The count read before adding is the new unit's index.
                    AddMaterialUcard(count);
                    
                    // 表示の更新
                    UpdateSelectCards(false);
                }
            }
        }

        public void onDragLeaderCard(UserCardStructure ucard)
        {
            // A unit that is not a material simply becomes the base, and the existing base card is
            // rebound.
            if (doUnion.IsMaterialUcard(ucard) == false)
            {
                doUnion.SetMainUcard(ucard);
                changeBaseCard();
                
                // 表示の更新
                UpdateSelectCards(true);
            }
            else
            {
                // A material chosen as the base is first removed from the materials, with its slot
                // animation, so it cannot be both; then it becomes the base.
                int index = doUnion.GetMaterialUcardIndex(ucard);
                doUnion.RemoveMaterialUcard(ucard);
                removeMaterialUcard(index);
                doUnion.SetMainUcard(ucard);
                changeBaseCard();
                
                // 表示の更新
                UpdateSelectCards(true);
            }
        }

        private void UpdateSelectCards(bool changeLeader) {
            // Every selection change recomputes the preview first.
            this.UpdateCenterPanel();

            // Only a base change made while base-change mode is on closes that mode; every other
            // change just redraws the list.
            if (changeLeader && this.changeBaseFlag) { // ベースを変えたのであれば、offかつ、ソートのプルダウンの同期をさせなければならないので、内部で呼ぶ。
                this.offchangeBaseFlag();
            } else {            // ベースを変更していない場合はUIのセットだけでいい。
                this.UnitSpaceController.UpdateView();
            }

            // スペシャルアップの有無をチェックする
            this.checkAddSPCard();
        }

        public void HitGuardOn() {
            HitGuard.SetActive(true);
        }

        public void HitGuardOff() {
            HitGuard.SetActive(false);
        }

        private void selectedCardEject(UserCardStructure card)
        {
            // SendMessage calls onClickCard by name on this object, which toggles the unit out of
            // the materials unless base-change mode is on.
            gameObject.SendMessage("onClickCard", card);
        }
        #endregion

        #region Drag and Drop Event Handlers

        //タッチ開始フリック対策
        private void DragStartFlickEvent( GameObject go )
        {
            // Adds two UIButtonMessage components to the object: a press calls TouchStart2, a
            // release calls TouchRemove2.
            UIButtonMessage btnMessage1 = go.AddComponent<UIButtonMessage>();
            btnMessage1.target = gameObject;
            btnMessage1.functionName = "TouchStart2";
            btnMessage1.trigger = UIButtonMessage.Trigger.OnPress;

            // The release half pairs with the press half above; TouchRemove2 undoes the collider
            // change that TouchStart2 makes.
            UIButtonMessage btnMessage2 = go.AddComponent<UIButtonMessage>();
            btnMessage2.target = gameObject;
            btnMessage2.functionName = "TouchRemove2";
            btnMessage2.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        // タッチ開始FLICK対策
        public void TouchStart2( GameObject go )
        {
            // Records the press position in world space; OnUpdate compares it with the current
            // position to detect a drag.
            Vector3 v = Input.mousePosition;
            touchPosition = Camera.main.ScreenToWorldPoint(v);
            //long tap detecter on for other object
            if (!UseDragFunc) {
                // In tap mode the grid's collider grows to centre (105, -115.5, -700) and size 330
                // by 540, keeping its z size, while a finger is down.
                BoxCollider UICol = UiGrid.GetComponent<BoxCollider>();
                Vector3 tmpvec = new Vector3();
                tmpvec = UICol.center;

                //オブジェクトの座標を左右逆転
                tmpvec.x = 105;
                // The y and z of the centre are fixed values; the z is -(350 * 2), which is -700.
                tmpvec.y = -115.5f;
                tmpvec.z = -(350 * 2);
                UICol.center = tmpvec;
                tmpvec = UICol.size;
                tmpvec.x = (165 * 2);
                tmpvec.y = (270 * 2);
                UICol.size = tmpvec;
            }
        }

        //タッチ開始FLICK対策
        public void TouchRemove2( GameObject go )
        {
            //long tap detecter off for other object
            if (!UseDragFunc) {
                // In tap mode a release from anything but the grid returns early while any touch
                // is not yet Ended, which keeps the collider large and skips the tap check.
                if (go != UiGrid && Input.touchCount > 0) {
                    for (int i = 0; i < Input.touchCount; i++) {
                        if (Input.GetTouch(i).phase != TouchPhase.Ended) {
                            return;
                        }
                    }
                }
                // The collider shrinks back to centre (0, 0, 500) and size 90 by 100, keeping its
                // z size.
                BoxCollider UICol = UiGrid.GetComponent<BoxCollider>();
                Vector3 tmpvec = new Vector3();
                tmpvec = Vector3.zero;
                tmpvec.z = 500.0f;
                UICol.center = tmpvec;
                tmpvec = UICol.size;
                tmpvec.x = (45 * 2);
                tmpvec.y = (50 * 2);
                UICol.size = tmpvec;

                // The status window slides away on release in tap mode.
                HideLiteWindow();             
            }
            
            // The drag state is cleared on every release, in both modes.
            dragTouch = false;
            TouchObject = null;
            // A release within 0.2 s of the base card press in tap mode toggles base-change mode;
            // a longer press only shows and hides the status window.
            if (this.countEnd(0.2F) && !UseDragFunc) {
                if (TapCardObject != null) {
                    changeBaseUnit();
                }
            }
            TapCardObject = null;
        }


        #endregion

        #region 素材ユニットタップ、押し付け時反応
        private void materialTapEvent(GameObject go){
            
            // The tapped slot's collider is disabled so repeated taps during the removal are
            // ignored; deleteObj re-enables it when the float ends.
            go.transform.GetComponent<BoxCollider>().enabled = false;
            UserCardStructure material = go.GetComponent<GeneralCardObject>().UCardStructure;
            // The index is read before removal, so movePos shifts from the right slot.
            int index = doUnion.GetMaterialUcardIndex(material);

            doUnion.RemoveMaterialUcard(material);
            removeMaterialUcard(index);
            
            // 表示の更新
            UpdateSelectCards(false);
        }
        private void materialLongTapEvent(){
            RaycastHit hit;
            GameObject tap = null;

            // Raycasts from the pointer, and acts only when the hit object's name contains the
            // material prefab's name.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            // The direction is scaled by 30; no distance argument is given.
            if (Physics.Raycast(ray.origin, ray.direction * 30, out hit)) {
                if (hit.collider != null) {
                    tap = hit.collider.gameObject;

                    // Any other hit hides the status window instead.
                    if (tap && tap.name.Contains(MaterialPrefab.name)) {

                        //触れたカードを複製表示用のインスタンスに格納
                        tapObject = tap;

                        // 読み込み中に既にあれば削除
                        if ( gameObject.transform.parent.transform.Find("Contents/DrogAndDrop").childCount > 0 )
                        {
                            // An existing drag copy is stopped and destroyed first, so only one
                            // copy floats at a time.
                            Transform t = gameObject.transform.parent.transform.Find("Contents/DrogAndDrop").FindChild("moveItem");
                            if ( t != null)
                            {
                                iTween it = t.GetComponent<iTween>();
                                if (it != null)
                                {
                                    it.isRunning = false;
                                    iTween.StopByName(t.gameObject, "cardAnime");
                                }
                                Destroy(t.gameObject);
                            }
                        }

                        //タップ成功
                        GameObject tapOne = Instantiate(tap) as GameObject;

                        //成功したオブジェクトを複製

                        tapOne.name = "moveItem";
                        // The copy goes under the drag-and-drop container at unit scale, at the
                        // pointer's world position with z -3.
                        tapOne.transform.parent = gameObject.transform.parent.transform.Find("Contents/DrogAndDrop");
                        tapOne.transform.localScale = new Vector3(1, 1, 1);
                        // The depth passed is minus the camera's z, which places the point on the
                        // z = 0 plane when the camera looks down the z axis.
                        Vector3 movePosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                        tapOne.transform.position = new Vector3(movePosition.x, movePosition.y, -3);
                        //複製するインスタンスにトッチイベントは必要ないので
                        //動かなくする
                        UIButtonMessage[] uim = tapOne.GetComponents<UIButtonMessage>();
                        // The copy's button and long-tap messages are disabled so it cannot react
                        // to taps itself.
                        foreach (UIButtonMessage uibtnMessage in uim) {
                            uibtnMessage.enabled = false;
                        }
                        UILongTapButtonMessage[] uilongTap = tapOne.GetComponents<UILongTapButtonMessage>();
                        foreach (UILongTapButtonMessage uilongTapButtonMessage in uilongTap) {
                            uilongTapButtonMessage.enabled = false;
                        }

                        //ドロップエリアにドロップ出来るように取っておく
                        tapTarget = tapOne;

                        // The original slot is darkened while its copy is being dragged.
                        GeneralCardObject willDeleteCardObject = tapObject.GetComponent<GeneralCardObject>();
                        if (willDeleteCardObject) {
                            //SPカードEnable
                            willDeleteCardObject.AddSpParts.transform.FindChild("BlackScreen").gameObject.SetActive(true);
                        }
                        // The list's collider is turned off and the hit guard shown until OnUpdate
                        // handles the release.
                        UnitSpaceController.go_BoxColider.SetActive(false);

                        // From the next frame OnUpdate moves the copy and waits for the release.
                        dragAndDropFlag = true;
                        HitGuardOn();
                    } else {
                        HideLiteWindow();
                    }
                }
            }
        }

        #endregion

        #region Update Function
        public override void OnUpdate()
        {
            // All of this runs only in drag mode.
            if (UseDragFunc == false) return;

            // The window is hidden only on a frame with no touches; when any touch exists, sleep
            // starts true and the OR keeps it true.
            if ( viewMainCardStatusWin )
            {
                // sleep starts true so that only a frame with no touches turns it false.
                bool sleep = true;
                if ( Input.touchCount<1 ) {
                    sleep = false;
                } else
                {
                    for ( int i=0 ; i<Input.touchCount ; i++ ) {
                        sleep |= ( Input.GetTouch( i ).phase == TouchPhase.Ended ) ? true : false;
                    }
                }
                if ( !sleep )
                {
                    HideLiteWindow();
                    viewMainCardStatusWin = false;
                }
            }

            // A pointer move of more than 0.05 world units from the press point starts the drag
            // copy, once.
            if (dragTouch && TouchObject != null)
            {
                Vector3 v = Input.mousePosition;
                touchRemovePosition = Camera.main.ScreenToWorldPoint(v);
                float distance = Vector3.Distance(touchPosition, touchRemovePosition);
                // Movement at or below 0.05 world units is not treated as a drag.
                if (distance > 0.05F)
                {
                    materialLongTapEvent();                    
                    dragTouch = false;
                }
            }

            // Nothing more runs until a drag copy exists.
            if (!dragAndDropFlag)
            {
                return;
            }

            // A present copy turns on pointer following below.
            if (tapTarget != null)
            {
                tapState = true;
            } else {
                return;
            }

            // マウスのレリースポイントを検知し、ドロップエリアかを判定する。
            if (Input.GetMouseButtonUp(0))
            {
                // Re-checks the copy and the drag flag before handling the release.
                if (tapTarget == null) return;

                // 押された後に、ドラッグアンドドロップス地表でなければ、目的のドロップ処理を行い、そうでなければ何も処理はない。
                if (!dragAndDropFlag) return;

                // On release a 2D ray through the pointer decides the drop target.
                Ray objRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit2D hit2d = Physics2D.GetRayIntersection(objRay, float.PositiveInfinity);
                
                // Both drop boxes are found by path under the parent's drag-and-drop container.
                GameObject DropCollision = gameObject.transform.parent.FindChild("Contents/DrogAndDrop/" + "BottomDropCollisionBox").gameObject;
                GameObject DropCollisionBox_Leader = gameObject.transform.parent.FindChild("Contents/DrogAndDrop/" + "DropCollisionBox_Leader").gameObject;

                // Dropping on the bottom box removes the material, and dropping on the leader box
                // makes it the base; in each case the first slot whose CardId matches the dragged
                // card's is used. Any other hit only undoes the darkening.
                if (null != hit2d.collider)
                {
                    // Slots are matched by card Id, not by unit, so with two copies of one card
                    // the earlier slot is chosen.
                    if (hit2d.collider.transform == DropCollision.transform)
                    {
                        // ここでドロップ先と距離を算出して、近かったらそこに配置するようにする。
                        // ゲームオブジェクトのnameではなく、ユニットカードのストラクチャを基準にif文を作らなければならない。
                        // つまり、ストラクチャからナンバーなどを取得しつつ、当該ユニットカードを消去する。
                        var tapStructure = tapObject.GetComponent<GeneralCardObject>().UCardStructure;
                        // The search stops at the first slot whose CardId matches.
                        foreach (Transform t in MaterialCardZone.transform)
                        {
                            var materialStructure = t.GetComponent<GeneralCardObject>().UCardStructure;
                            if (tapStructure.CardId == materialStructure.CardId)
                            {
                                // 素材から削除する
                                selectedCardEject(materialStructure);
                                break;
                            }
                        }
                    }
                    else if (hit2d.collider.transform == DropCollisionBox_Leader.transform)
                    {
                        // Same card Id match as above, but the matched unit becomes the base.
                        var tapStructure = tapObject.GetComponent<GeneralCardObject>().UCardStructure;
                        foreach (Transform t in MaterialCardZone.transform)
                        {
                            var materialStructure = t.GetComponent<GeneralCardObject>().UCardStructure;
                            if (tapStructure.CardId == materialStructure.CardId)
                            {
                                // ベースにする
                                onDragLeaderCard(materialStructure);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Any other collider only lightens the original slot again.
                        GeneralCardObject willDeleteCardObject = tapObject.GetComponent<GeneralCardObject>();
                        if (willDeleteCardObject) {
                            //SPカードDisable
                            willDeleteCardObject.AddSpParts.transform.FindChild("BlackScreen").gameObject.SetActive(false);
                        }
                    }
                }

                // After a release the copy is destroyed, the drag ends, the list collider returns
                // and the hit guard hides, whatever was hit.
                tapState = false;
                Destroy(tapTarget);
                dragAndDropFlag = false;
                UnitSpaceController.go_BoxColider.SetActive(true);
                HitGuardOff();
            }

            // While dragging, the copy follows the pointer and keeps its own z.
            if (tapState)
            {
                // カーソルにタップしたオブジェクトを移動させる
                if (tapTarget != null)
                {
                    // The same depth rule as in materialLongTapEvent turns the pointer into a
                    // world position.
                    Vector3 movePosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));
                    tapTarget.transform.position = new Vector3(movePosition.x, movePosition.y, tapTarget.transform.position.z);
                }
                else
                {
                    tapState = false;
                }
            }
        }
        #endregion

    #region 簡易ステータス表示処理
        /// <summary>
        /// 簡易ステータスの表示用インスタンスを生成する
        /// </summary>
        /// <returns>void</returns>
        private void makeLiteWindow()
        {
            // Creates the status window content once, under LiteStatusWin; it must exist before
            // ShowLiteWindow runs.
            GameObject lite = GetInstantiate(StatusPrefab);
            lite.transform.parent = LiteStatusWin.transform;
            // ShowLiteWindow finds this content by the name status.
            lite.name = "status";
            lite.transform.localPosition = Vector3.zero;
            lite.transform.localScale = new Vector3( 1, 1, 1 );

            // The experience bar's pivot is set to the left, so scaling x grows it from the left
            // edge.
            Transform line = lite.transform.FindChild("dynamic_parts/Sprite (LineA)");
            line.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
        }

        /// <summary>
        /// ステータスウィンドウを表示する
        /// </summary>
        /// <returns>void</returns>
        private void viewMainCardStatus(GameObject go)
        {
            // In tap mode the press time and the pressed card are recorded for the quick-tap check
            // in TouchRemove2.
            if (!UseDragFunc)
            {
                countStart();
                TapCardObject = go;
            }
            // The window always describes the base, whichever object was pressed.
            UserCardStructure ucard = doUnion.GetMainUcard();
            ShowLiteWindow(ucard);
            viewMainCardStatusWin = true;
        }
        
        /// <summary>
        /// 簡略化ウィンドウを表示させる
        /// </summary>
        /// <returns>void</returns>
        private void ShowLiteWindow( UserCardStructure ucard )
        {
            // A null unit hides the window; otherwise the labels, icons, experience bar, thumbnail
            // and skill slots are filled, and it slides in.
            if ( null != ucard )
            {
                GameObject status = this.LiteStatusWin.transform.FindChild( "status" ).gameObject;

                GameObject title    = status.transform.FindChild( "dynamic_parts/UnitName"          ).gameObject;
                GameObject numHp    = status.transform.FindChild( "dynamic_parts/NumHp"             ).gameObject;
                GameObject numAttk  = status.transform.FindChild( "dynamic_parts/NumAttack"         ).gameObject;
                GameObject numDef   = status.transform.FindChild( "dynamic_parts/NumDefense"        ).gameObject;
                GameObject numHeal  = status.transform.FindChild( "dynamic_parts/NumHeal"           ).gameObject;
                GameObject numLv    = status.transform.FindChild( "dynamic_parts/TypeLines/Label"   ).gameObject;
                GameObject numNxtLv = status.transform.FindChild( "dynamic_parts/NumNextLv"         ).gameObject;
                
                UpdateText( title , ucard.Name );
                UpdateText( numHp , ucard.Hp.ToString() );
                UpdateText( numAttk , ucard.Power.ToString() );
                UpdateText( numDef , ucard.Defence.ToString() );
                UpdateText( numHeal , ucard.Heal.ToString() );
                UpdateText( numLv , "LV " + ucard.Level );

                // Experience still needed; for example, NextKeiken 120 and CurrentKeiken 30 shows
                // 90.
                int nxtLv = ucard.NextKeiken - ucard.CurrentKeiken;
                UpdateText( numNxtLv , nxtLv.ToString() );
                
                // The rank icon and type line come from the unit's rank and its card's type.
                UISprite iconRank = status.transform.FindChild( "dynamic_parts/IconRank").GetComponent<UISprite>();
                iconRank.spriteName = ucard.Rank.RateIconSpriteName;

                UISprite LvColor = status.transform.FindChild( "dynamic_parts/TypeLines/TypeLine").GetComponent<UISprite>();
                CardStructure card = ucard.Card;
                LvColor.spriteName = card.Type.TypelineSpriteName;
                
                this.LiteStatusWin.SetActive( true );
                
                //バー初期化
                Transform line = status.transform.FindChild( "dynamic_parts/Sprite (LineA)");
                // The bar's pivot is reset to the left before its width is set.
                line.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
                Vector3 scl = line.localScale;
                scl.x = 0;
                // The bar is 110 wide when full; 30 of 120 gives 27.5. Values at or below 0, or
                // above NextKeiken, leave it at width 0.
                if ( 0 < ucard.CurrentKeiken && ucard.CurrentKeiken <= ucard.NextKeiken )
                {
                    scl.x = 110 * ( (float)ucard.CurrentKeiken / (float)ucard.NextKeiken ) ;
                }
                line.localScale = scl;

                // Without image info the method returns here, so the thumbnail, the skill slots
                // and the slide-in below are not updated for that unit.
                Models.AssetBundleInfoStructure image = card.Image166x156AbInfo;
                
                // インスペクター上で使用されているテクスチャがnullかをチェック
                // nullであれば取得の処理を生成しない
                if (image == null) {
                    return;
                }
                
                // アセットばんどるのロードを開始する
                U.Server.AssetBundleRequestManager<Texture2D> thumbA = new U.Server.AssetBundleRequestManager<Texture2D>(image);
                // 画像の取得が成功(それぞれのテクスチャの再設定をしている)
                thumbA.SetCallback((Texture2D texture) =>
                {
                    // The thumbnail arrives later through the callback; a null texture leaves the
                    // previous one.
                    if (texture == null) {
                        return;
                    }
                    // テクスチャの再設定
                    GameObject UIThumbA = status.transform.FindChild("dynamic_parts/CardImage/Thumb").gameObject;
                    // The loaded texture is shown at a scale of 48 by 48.
                    SetUITexture(UIThumbA, texture);
                    UIThumbA.transform.localScale = new Vector3(48, 48, 1);
                });
                // AssetBundleの再生を開始。
                StartCoroutine(thumbA.Load());

                //スキルスロット
                GameObject skill1 = status.transform.FindChild( "dynamic_parts/skillslot/skillslot1").gameObject;
                // The second slot and the noUse marker depend on how many skills the unit may
                // hold.
                GameObject skill2 = status.transform.FindChild( "dynamic_parts/skillslot/skillslot2").gameObject;
                GameObject noUse  = status.transform.FindChild( "dynamic_parts/skillslot/noUse").gameObject;

                //スキルスロットデフォルト
                List<UserCardSkillStructure> skills = ucard.Uskills;
                
                // Slots without a skill show the Blank sprite.
                string sprite1 = "Blank";
                string sprite2 = "Blank";
                // Only the first two skills fill slots; any further ones are ignored.
                for (int i = 0; i < skills.Count; i++) {
                    if (i == 0) { 
                        sprite1 = skills[i].Skill.SkillIcon;
                    } else if (i == 1) {
                        sprite2 = skills[i].Skill.SkillIcon;
                    }
                }
                
                // When the unit can hold fewer than two skills, the second slot is greyed and
                // marked unused.
                if ( ucard.MaxUskillCount < 2 ) {
                    skill2.GetComponent<UISprite>().color = new Color( 0.5f , 0.5f , 0.5f );
                    noUse.SetActive( true );
                } else {
                    skill2.GetComponent<UISprite>().color = new Color( 1f , 1f , 1f );
                    noUse.SetActive( false );
                }
                
                skill1.GetComponent<UISprite>().spriteName = sprite1;
                skill2.GetComponent<UISprite>().spriteName = sprite2;

                // The slide-in runs only on this path.
                this.viewLiteWindow();
            }
            else
            {
                // Without a unit the window is simply deactivated, with no slide.
                this.LiteStatusWin.SetActive( false );
            }
        }

        /// <summary>
        /// ステータスウィンドウを表示させるメソッド
        /// </summary>
        /// <returns>void</returns>
        private void viewLiteWindow()
        {
            // Slides the window from where it is to (0, 21.2, -300) after a 0.2 s delay, over 0.15
            // s.
            TweenPosition tween = LiteStatusWin.GetComponent<TweenPosition>();

            // An existing tween is disabled, reset, reconfigured and enabled, so it restarts from
            // the current position.
            if (tween != null)
            {
                tween.enabled = false;
                tween.Reset();
                tween.delay = 0.2f;
                tween.duration = 0.15f;
                tween.from = LiteStatusWin.transform.localPosition;
                tween.to = new Vector3(0, 21.2f, -300);
                // The finish callback is cleared so a slide-in does not run the hide callback left
                // by HideLiteWindow.
                tween.callWhenFinished = "";
                tween.enabled = true;
            } else {
                // Without a tween component one is created with the same target, and its delay and
                // start are set afterwards.
                tween = TweenPosition.Begin(LiteStatusWin, 0.15f, new Vector3(0, 21.2f, -300));
                tween.delay = 0.2f;
                tween.from = LiteStatusWin.transform.localPosition;
            }
        }

        /// <summary>
        /// ステータスウィンドウを非表示にさせる
        /// </summary>
        /// <returns>void</returns>
        private void HideLiteWindow()
        {
            // Only an active window slides out; it moves to x 320 over 0.15 s and is then
            // deactivated by visibleLiteStatus.
            if ( this.LiteStatusWin.activeSelf )
            {
                TweenPosition tween = LiteStatusWin.GetComponent<TweenPosition>();

                if (tween != null)
                {
                    tween.enabled = false;
                    tween.Reset();
                    tween.delay = 0f;
                    tween.duration = 0.15f;
                    tween.from = LiteStatusWin.transform.localPosition;
                    // Same y and z as the shown position, so only x changes.
                    tween.to = new Vector3(320, 21.2f, -300);
                    // The finish callback deactivates the window through visibleLiteStatus.
                    tween.callWhenFinished = "visibleLiteStatus";
                    tween.eventReceiver = gameObject;
                    tween.enabled = true;
                } else {
                    tween = TweenPosition.Begin(LiteStatusWin, 0.15f, new Vector3(320, 21.2f, -300));
                    tween.delay = 0f;
                    tween.from = LiteStatusWin.transform.localPosition;
                    tween.callWhenFinished = "visibleLiteStatus";
                    tween.eventReceiver = gameObject;
                }
            }
        }

        /// <summary>
        /// ステータスウィンドウの表示変更
        /// </summary>
        /// <returns>void</returns>
        private void visibleLiteStatus()
        {
            // Called when the slide-out tween finishes.
            this.LiteStatusWin.SetActive(false);
        }
    #endregion

        #region bulid In Browser Method

        private void ShowHelpWebView()
        {
            // The key parameter selects the page that the HelpDetail web view shows.
            Dictionary<string, string> _params = new Dictionary<string, string>();

            // The key is passed as a fixed string.
            _params.Add("key", "23");
            Overlayer.Instance.ShowWebView("HelpDetail", _params);
        }

        #endregion
    }
}
