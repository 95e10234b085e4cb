/*
 * Plays the result screen after a card union: it reads the main card's before and after states
 * from the shared DoUnion kept in G.Instance.Storage, shows the old values, plays a success effect
 * chosen by the result type, then slides the panels in and fills the experience gauge once per
 * gained level while counting the stats up, and finally reports new or levelled skills. Progress
 * is held in RESULT_STEP, which coroutines, iTween completion callbacks and taps all read and
 * advance. Each stage's handler moves RESULT_STEP on before starting its next step, so a second
 * call lands in the next stage instead of replaying the current one. Several steps are reached
 * only through iTween callbacks named by string, so renaming those methods breaks the chain.
 * Leaving goes through changeScene, which first shows a deck cost alert when the union pushed a
 * deck over cost.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;
using Models;

namespace C
{
    /// <summary>
    /// Scene behaviour whose entry point is AfterInit; everything after it is driven by coroutines,
    /// tween callbacks and the OnClick tap handler.
    /// </summary>
    public class UcardUnionDoController : drataLorSceneBehaviour 
    {

        // ローカル
        private string textColorNormal = "[ffffff]";
        /// <summary>
        /// NGUI colour codes placed inline in label text; setViewText cuts the old value at
        /// textColorplus, so changing that colour changes where the cut falls.
        /// </summary>
        private string textColorMax    = "[fe9948]";
        private string textColorNew    = "[33ccff]";
        private string textColorplus   = "[ffff99]";
        /// <summary>
        /// Holds only the last skill name judged new in drawPram, because each new skill overwrites
        /// it; endLevelUpEffect shows a popup when it is non-empty.
        /// </summary>
        private string getNewSkills    = string.Empty;
        /// <summary>
        /// Lines for skills that gained a level or experience, joined with "\n" and shown as one
        /// popup after the new skill popup.
        /// </summary>
        private string getLvUpSkills   = string.Empty;

        /// <summary>
        /// Stage values stored in RESULT_STEP. They are compared only for equality, so their order
        /// carries no meaning; RESULT_STEP starts at 0, which matches none of them, so a tap before
        /// renderUnionResult runs does nothing.
        /// </summary>
        private const int imgLoadOk     = 1;     // 指定の画像のロードが終わった
        private const int effectStart   = 2;     // エフェクト再生が出来る状態になった
        private const int skipOk        = 3;     // スキップ出来る
        private const int skipped       = 5;     // スキップされた
        private const int levelupnow    = 6;     // レベルアップ演出中
        private const int exitOk        = 7;     // 終わり
        private const int limitEffect   = 8;     // 限界突破演出中
        private const int limitEffect_end = 9;   // 限界突破演出終了
        private const int drawStart     = 10;    // パラメータ描画演出中


        // 入れた強化トーストの情報を表示する Unity 上で設定するやつ
        public GameObject ExpProgressBar;
        public GameObject cardImage;
        public GameObject CardStatus;
        public GameObject goCardDot;
        public GameObject MessageWin;
        public GameObject NamePlate;
        public GameObject goCardName;
        public GameObject goTypeIcon;

        public GameObject goLevel;
        public GameObject goMaxBreak;
        public GameObject goMaxBreakBack;
        public GameObject goHp;
        public GameObject goPowe;
        public GameObject goDefence;
        public GameObject goHeal;
        public GameObject goHp_old;
        public GameObject goPowe_old;
        public GameObject goDefence_old;
        public GameObject goHeal_old;
        public GameObject goLevel_old;

        public GameObject goLvUpImg;
        public GameObject goComment;
        public GameObject goResultEffects;
        public GameObject goTouchEvent;

        // 限界突破演出
        public GameObject goFadeOutTexture;
        /// <summary>
        /// Set when the gauge finishes; startVoice uses it to choose between playing a late-loading
        /// voice at once and parking it in audioVoice.
        /// </summary>
        bool effectEnd;

        public User User;
        UserCardStructure beforeSt = null;
        UserCardStructure afterSt = null;
        /// <summary>
        /// Also the divisor in CountUp, so it must be set by playGauge before any non-zero count
        /// reaches updateStatusParams.
        /// </summary>
        int loopCount = 0;                      // ゲージ周回回数
        bool levelUpFlag = false;               // レベルアップ判定
        bool limitBreakFlag = false;            // 限界突破判定
        /// <summary>
        /// Remaining gauge fills plus the final fraction, e.g. 2.4 means two full fills and then
        /// 40% of the bar; actGaugeTween decrements it and a tap during NOW_LVUP can shrink it.
        /// </summary>
        float addExp = 0;

        public GameObject goDeckPtAlertPopup;
        /// <summary>
        /// Copied from the union result; while it is true changeScene shows the cost alert instead
        /// of leaving, and deckPtOverPopup clears it so the next attempt to leave goes through.
        /// </summary>
        bool isCostOver = false;
        List<UserBattleDeckStructure> deckPtOverDeck = new List<UserBattleDeckStructure>();

        /// <summary>
        /// Duration of each full gauge fill, the level-up badge and the old-value fade, so it sets
        /// the pace of the whole count-up.
        /// </summary>
        float LvUPTime = 0.25f;
        /// <summary>
        /// The result effect currently shown; it is replaced when the limit break effect starts and
        /// hidden by playEffect.
        /// </summary>
        GameObject playEffectObj = null;
        /// <summary>
        /// Voice that finished loading before the gauge ended; playSound plays it 0.1 s after
        /// endLevelUpEffect.
        /// </summary>
        AudioClip audioVoice = null;

//-------------------------------

        int ResultSteopCount = 0;

//-------------------------------


        int IMGLOAD_OK {
            get{ return imgLoadOk; }
        }
        int EFFECT_START {
            get{ return effectStart; }
        }
        int SKIP_OK {
            get{ return skipOk; }
        }
        int SKIPPED {
            get{ return skipped; }
        }
        int NOW_LVUP {
            get{ return levelupnow; }
        }
        int EXIT_OK {
            get{ return exitOk; }
        }
        int LIMIT_START {
            get{ return limitEffect; }
        }
        int LIMIT_OK {
            get{ return limitEffect_end; }
        }
        int DRAW_START {
            get{ return drawStart; }
        }

        /// <summary>
        /// Reads and writes the DoUnion shared through G.Instance.Storage under "UcardDoUnion", so
        /// assigning it replaces the stored object; the "as" cast yields null when nothing of that
        /// type is stored.
        /// </summary>
        DoUnion doUnion {
            get { return G.Instance.Storage.Get("UcardDoUnion") as DoUnion; }
            set { G.Instance.Storage.Set("UcardDoUnion", value); }
        }


        /// <summary>
        /// Current stage of the result sequence, compared against the constant-backed properties
        /// above.
        /// </summary>
        int RESULT_STEP {
            get{ return ResultSteopCount; }
            set{ ResultSteopCount = value; }
        }

        /// <summary>
        /// Hides the three panels until moveInWins slides them in, makes sure a DoUnion exists, and
        /// sends the player back to the union screen when there is no main card or no material
        /// card.
        /// </summary>
        public override void AfterInit() 
        {
            User = G.Instance.User;
            MessageWin.SetActive(false);
            NamePlate.SetActive(false);
            CardStatus.SetActive(false);
            isCostOver = false;
            
            // A fresh DoUnion is created only when none is stored; one that is stored and already
            // filled by the union screen is kept.
            if (doUnion == null) {
                doUnion = new DoUnion();
                doUnion.Init();
            }
            
            // isCostOver was reset just above, so this early changeScene cannot be held back by
            // the cost alert.
            if (doUnion.GetMainUcard() == null ||
                doUnion.GetMaterialUcards(false).Count <= 0) {
                changeScene("UcardUnion2");
                return;
            }

            // Voice loading starts before the result renders so the clip has the whole effect
            // sequence to arrive.
            startVoice();
            // Taken before renderUnionResult replaces the stored DoUnion.
            deckPtOverDeck = G.Instance.User.St.GetDeckPtOverFromAllDecks();

            renderUnionResult();

            //待受画面に遷移する時に、ポップアップが見えないように、
            //guiのprefabからではなく、AfterInit内で内部生成する
            G.Instance.StartCoroutine(showNewQuestPopup());
        }

        //合成リザルトの更新
        void viewUpdateCardStatus(UserCardStructure before, UserCardStructure after) {
            // Both states are kept in fields because the later coroutines, tween callbacks and
            // CountUp all read them.
            beforeSt = before;
            afterSt = after;

            // カード名
            goCardName.GetComponent<UILabel>().text = doUnion.GetMainUcard().Card.Name;
            // Run with false, the coroutine has no yield on its path, so the old values and skill
            // slots are filled before this method continues; skill slots 0 to 3 keep "-" in this
            // pass because they are written only when newParam is true.
            StartCoroutine(drawPram(false));

            GameObject cardObe = cardImage.transform.FindChild("Thumb").gameObject;
            Vector3 dot1 = cardObe.transform.localPosition;
            // Start position for the card; moveInWins later tweens it to x = 21.
            dot1.x = 87;          // まずはここにいて
            cardObe.transform.localPosition = dot1;

            // カードイラスト
            appearCardImage();
            // カードエフェクト画像
            appearDotImage();

            // カードの装飾的なものなど
            CardStructure cardSt = afterSt.Card;
            goTypeIcon.GetComponent<UISprite>().spriteName = cardSt.Type.IconSpriteName;
            goComment.GetComponent<UILabel>().text = cardSt.UnionResultComment;

            // Set after drawPram(false) has already run, so the first pass draws the level maximum
            // without the limit break colour.
            limitBreakFlag = beforeSt.LimitBreakCount < afterSt.LimitBreakCount ? true : false;
            // The success type is read from the current DoUnion before renderUnionResult swaps it
            // for a new one.
            StartCoroutine(renderUnionSuccess(doUnion.St.SuccessType));
        }

       
        //モヴィンイン
        void moveInWins() {
            // Restarts any running scale and alpha tweens from their current values toward full
            // size and opacity in 0.1 s, so the card settles even if its load tween from
            // appearCardImage is still playing.
            GameObject cardObe = cardImage.transform.FindChild("Thumb").gameObject;
            //出現演出
            TweenScale tcs = cardObe.GetComponent<TweenScale>();
            if (tcs) {
                Vector3 scale = tcs.scale;

                tcs.enabled = false;
                tcs.Reset();
                tcs.duration = 0.1f;
                tcs.from = scale;
                tcs.to = new Vector3(196, 196, 1);
                tcs.enabled = true;
            }

            TweenAlpha ta = cardObe.GetComponent<TweenAlpha>();
            if (ta) {
                float a = ta.alpha;

                ta.enabled = false;
                ta.Reset();
                ta.duration = 0.1f;
                ta.from = a;
                ta.to = 1;
                ta.enabled = true;
            }
            // 移動させる
            Vector3 dot2 = cardObe.transform.localPosition;
            // Together with x = 87 set in viewUpdateCardStatus, the card slides 66 units left over
            // 0.25 s.
            dot2.x = 21;          // 元あったどこかに移動してねー
            TweenPosition.Begin(cardObe, 0.25f, dot2);

            // メッセージウィンドウ
            Vector3 pos = MessageWin.transform.localPosition;
            pos.y = -322;
            // MoveFrom animates from the given offset back to the panel's current position, so the
            // panels slide in over 0.4 s and end where the scene placed them.
            iTween.MoveFrom(MessageWin, iTween.Hash(
                "position", pos,
                "time", 0.4f,
                "islocal", true
                ));

            // ネームプレート
            pos = NamePlate.transform.localPosition;
            pos.y = 40;
            iTween.MoveFrom(NamePlate, iTween.Hash(
                "position", pos,
                "time", 0.4f,
                "islocal", true
                ));

            // ステータス系
            pos = CardStatus.transform.localPosition;
            pos.y = 230;
            iTween.MoveFrom(CardStatus, iTween.Hash(
                "position", pos,
                "time", 0.4f,
                "islocal", true
                ));

            // Panels are switched on only after their MoveFrom tweens are set, so they first
            // appear at the offset positions.
            MessageWin.SetActive(true);
            NamePlate.SetActive(true);
            CardStatus.SetActive(true);

            // ドット
            GameObject goDots = cardImage.transform.FindChild("dots").gameObject;

            // The dot animation fades in after the panels' 0.4 s slide.
            var ta2 = TweenAlpha.Begin(goDots, 0.4f, 1);
            ta2.from = 0;
            ta2.delay = 0.4f;
            goDots.SetActive(true);
        }


        //合成リザルト：結果演出
        IEnumerator renderUnionSuccess(string successType) {

            // On the second call, made for a limit break, the effect from the first pass is hidden
            // before a new one is picked.
            if (successType == "limitbreak") {
                playEffectObj.SetActive(false);
            }
            playEffectObj = null;
            
            // Unknown result types leave playEffectObj null, so no effect or sound plays and
            // RESULT_STEP is not set to EFFECT_START, but the timed stage change below still
            // happens.
            if (successType == "normal") {
                playEffectObj = goResultEffects.transform.FindChild("UCardUnionResultNormal").gameObject;
            } else if (successType == "great") {
                playEffectObj = goResultEffects.transform.FindChild("UCardUnionResultSpecial").gameObject;
            } else if (successType == "ultra") {
                playEffectObj = goResultEffects.transform.FindChild("UCardUnionResultFever").gameObject;
            } else if (successType == "limitbreak") {
                playEffectObj = goResultEffects.transform.FindChild("UCardUnionResultLimitBreak").gameObject;
            }
            if (playEffectObj != null) {
                goResultEffects.SetActive(true);
                playEffectObj.SetActive(true);
                
                if (successType != "limitbreak") {
                    SoundManager.Instance.PlaySE("SE017");
                } else {
                    SoundManager.Instance.PlaySE("SE013");
                }
                // During EFFECT_START a tap falls through visibleEffets without doing anything, so
                // the first half second cannot be skipped.
                RESULT_STEP = EFFECT_START;
            }
            
            yield return new WaitForSeconds(0.5f);

            // After 0.5 s a normal result becomes skippable (SKIP_OK), while the limit break pass
            // moves to LIMIT_OK, which fadeOut and visibleEffets turn into playEffect.
            if (successType != "limitbreak") {
                RESULT_STEP = SKIP_OK;
            } else {
                RESULT_STEP = LIMIT_OK;
            }
            StartCoroutine(fadeOut());
        }

        IEnumerator fadeOut() {

            // The limit break pass holds the effect for 2 s and then calls visibleEffets directly;
            // any other pass fades the overlay and reaches visibleEffets through the iTween
            // completion callback.
            if (limitBreakFlag && RESULT_STEP == LIMIT_OK) {
                // 収束後、少し持たせてから暗転へ
                yield return new WaitForSeconds(2.0f);
                visibleEffets();
            } else {
                // The overlay goes from 0.8 to 0 alpha over 2 s, while the ColorTo starts after
                // 0.5 s and runs 1.5 s, so both end at the same moment when visibleEffets is
                // called.
                GameObject overLay = goResultEffects.transform.FindChild("Sprite (over)").gameObject;
                TweenAlpha ta = TweenAlpha.Begin(overLay, 2.0f, 0.0f);
                ta.from = 0.8f;
                iTween.ColorTo(overLay, iTween.Hash(
                    "delay", 0.5f,
                    "a", 0.0f,
                    "time", 1.5f,
                    "oncomplete", "visibleEffets",
                    "oncompletetarget", gameObject
                ));
            }
            yield return null;
        }


        // 演出再生&限界突破アニメーション
        void playEffect() {

            // DRAW_START matches no branch in visibleEffets, so taps are ignored until playGauge
            // moves the stage to NOW_LVUP.
            RESULT_STEP = DRAW_START;

            GameObject overLay = goResultEffects.transform.FindChild("Sprite (over)").gameObject;
            // The dark overlay is removed before the parameters are drawn a second time with the
            // after values.
            overLay.SetActive(false);

            GameObject effetbase = goResultEffects.transform.FindChild("UItemIndexEffect1").gameObject;
            effetbase.SetActive(true);

            if (playEffectObj) {
                playEffectObj.SetActive(false);
            }

            SoundManager.Instance.PlaySE("Jingle008");
            StartCoroutine(drawPram(true));
        }

        /// <summary>
        /// Called by name through iTween's onstart for each newly opened limit break icon, so every
        /// icon plays its own sound when its staggered tween begins.
        /// </summary>
        void limitUp() {
            SoundManager.Instance.PlaySE("SE014");
        }

        // 達成パラメータ演出
        IEnumerator drawPram(bool newParam) {
            
            // With newParam the after state is shown and levelUpFlag is set; without it the before
            // state is shown against itself, so every difference reads "(+0)".
            UserCardStructure after = afterSt;
            if (newParam) {
                levelUpFlag = beforeSt.Level < after.Level;
            } else {
                // The text fields are written only in this pass; with newParam they are driven by
                // updateStatusParams from playGauge instead.
                after = beforeSt;

                setViewText(goHp, goHp_old, beforeSt.RawHp, after.RawHp);
                setViewText(goPowe, goPowe_old, beforeSt.RawPower, after.RawPower);
                setViewText(goDefence, goDefence_old, beforeSt.RawDefence, after.RawDefence);
                setViewText(goHeal, goHeal_old, beforeSt.RawHeal, after.RawHeal);
                setViewText_to_Slash(goLevel, goLevel_old, beforeSt.Level, after.Level, after.MaxLevel);
            }

            // Labels 00 to 05 are cleared first: 00 to 03 take skills and 04 and 05 take
            // abilities, so unused slots show "-".
            for(int i=0; 6 > i; i++) {
                GameObject goSkill = CardStatus.transform.FindChild("title_text/bottom/txt_skillName0"+ i).gameObject;
                setViewText_to_Skill(goSkill.GetComponent<UILabel>(), "-");
            }

            // Skill and ability names from before the union are compared against the current list
            // by name only, so a skill that is present before and after is never marked new.
            var bflist = beforeSt.GetCardAbilities(G.Instance.User.St, true);
            var aflist = after.GetCardAbilities(G.Instance.User.St, true);
            List<string> beforeList = new List<string>();
            for(int i=0;i < bflist.Count; i++) {
                beforeList.Add(bflist[i].Name);
            }
            // At most two abilities are shown, in slots 04 and 05.
            for(int i=0; i < aflist.Count && i < 2; i++) {
                CardAbilityStructure ab = aflist[i];
                GameObject goSkill = CardStatus.transform.FindChild("title_text/bottom/txt_skillName0"+ (i+4) ).gameObject;
                if (goSkill != null) {
                    if (newParam && checkAddSkill(beforeList, ab.Name)) {
                        setViewText_to_Skill(goSkill.GetComponent<UILabel>(), "[ffff90]" + ab.Name);
                        // Overwrites any earlier value, so when several abilities or skills are
                        // new only the last one checked reaches the popup.
                        getNewSkills = ab.Name;
                    } else {
                        setViewText_to_Skill(goSkill.GetComponent<UILabel>(), ab.Name);
                    }
                }
            }

            var bfsklist = beforeSt.Uskills;
            var sklist   = after.Uskills;
            beforeList.Clear();
            beforeList = new List<string>();
            // Keyed by skill Id; Dictionary.Add throws if the before list holds the same Id twice.
            Dictionary<string, int> skillLv = new Dictionary<string, int>();
            Dictionary<string, int> skillExp = new Dictionary<string, int>();
            for (int i=0; i < bfsklist.Count; i++) {
                beforeList.Add(bfsklist[i].Skill.Name);
                skillLv.Add(bfsklist[i].Id, bfsklist[i].Level);
                skillExp.Add(bfsklist[i].Id, bfsklist[i].CurrentKeiken);
            }

            string Newline = String.Empty;
            // At most four skills are shown, in slots 00 to 03.
            for(int i=0; i < sklist.Count && i < 4; i++) {
                UserCardSkillStructure sn = sklist[i];
                GameObject goSkill = CardStatus.transform.FindChild("title_text/bottom/txt_skillName0"+ i).gameObject;
                if (goSkill != null) {
                    if (newParam) {
                        CardSkillStructure snSkill = sn.Skill;

                        if (checkAddSkill(beforeList, snSkill.Name)) {
                            setViewText_to_Skill(goSkill.GetComponent<UILabel>(), "[ffff90]" + snSkill.Name);
                            getNewSkills = snSkill.Name;
                        } else {
                            // A skill that gained levels gets a level-up or level-max line; one
                            // that only gained experience gets an experience line with the
                            // difference, e.g. 120 before and 150 after gives 30.
                            if (skillLv.ContainsKey(sn.Id)) {
                                if (skillLv[sn.Id] < sn.Level) {
                                    if (sn.Level == sn.MaxLevel) {
                                        getLvUpSkills += Newline
                                           + string.Format(FormatText.UNION_RESULT_SKILL_LVMAX,
                                           snSkill.Name, sn.Level);
                                    } else {
                                        getLvUpSkills += Newline
                                           + string.Format(FormatText.UNION_RESULT_SKILL_LVUP,
                                            snSkill.Name, skillLv[sn.Id], sn.Level);
                                    }
                                    // Newline starts empty and becomes "\n" after the first entry,
                                    // so the joined text never starts with a blank line.
                                    Newline = "\n";
                                } else if (skillExp[sn.Id] != sn.CurrentKeiken) {
                                    getLvUpSkills += Newline
                                        + string.Format(FormatText.UNION_RESULT_SKILL_EX_PLUS,
                                        snSkill.Name, (sn.CurrentKeiken - skillExp[sn.Id]));
                                    Newline = "\n";
                                }
                            }
                            setViewText_to_Skill(goSkill.GetComponent<UILabel>(), snSkill.Name);
                        }
                    }
                    
                    
                }
            }

            int limitMCount = after.MaxLimitBreakCount;

            // 限界突破アイコン
            if (newParam && limitBreakFlag) {
                int openCount = 0;
                float stopTime = 0f;

                // Icons up to the old limit break count show at once; each newly opened one is
                // scaled to 1.25 times its size and grows from zero, its start delayed by 0.2 s
                // for each earlier new icon.
                for(int i=0; i < limitMCount; i++) {
                    GameObject icon = goMaxBreak.transform.FindChild((i+1).ToString()).gameObject;
                    GameObject iconBack = goMaxBreakBack.transform.FindChild((i+1).ToString()).gameObject;

                    iconBack.SetActive(true);
                    if (icon && i < after.LimitBreakCount) {
                        if (i < beforeSt.LimitBreakCount) {
                            icon.SetActive(true);
                        } else {

                            Vector3 scale = icon.transform.localScale;
                            scale *= 1.25f;
                            icon.transform.localScale = scale;

                            // ScaleFrom tweens from zero up to the enlarged scale set just above.
                            iTween.ScaleFrom(icon, iTween.Hash(
                                "scale", new Vector3(0, 0, 0),
                                "time", 0.5f,
                                "delay", openCount * 0.2f,
                                "onstart", "limitUp",
                                "onstarttarget", gameObject,
                                "easetype", iTween.EaseType.easeOutElastic
                                ));
                            icon.SetActive(true);
                            openCount++;
                        }
                    }
                }
                // Waits until the last icon has finished before the gauge starts, e.g. two new
                // icons: the last begins at 0.2 s and ends at 0.7 s, and stopTime is 0.5 + 2 × 0.2
                // = 0.9 s.
                stopTime = (0.5f + (openCount * 0.2f));

                yield return new WaitForSeconds(stopTime);
            } else {
                for(int i=0; i < limitMCount; i++) {
                    GameObject icon = goMaxBreak.transform.FindChild((i+1).ToString()).gameObject;
                    GameObject iconBack = goMaxBreakBack.transform.FindChild((i+1).ToString()).gameObject;

                    iconBack.SetActive(true);
                    if (i < beforeSt.LimitBreakCount) {
                        icon.SetActive(true);
                    }
                }
            }

            // 「あと〇〇」の部分
            GameObject gonextExp = ExpProgressBar.transform.FindChild("txt_nextExp").gameObject;
            gonextExp.GetComponent<UILabel>().text = "ー";

            // ゲージ
            if (newParam) {
                // The fill fraction is used only when experience is above zero and not past the
                // next threshold; otherwise the bar starts or ends empty, e.g. 30 of 120 gives
                // 0.25.
                float beforePar = 0;
                if (beforeSt.CurrentKeiken > 0 &&
                    beforeSt.CurrentKeiken <= beforeSt.NextKeiken) {
                        beforePar = ((float)beforeSt.CurrentKeiken / beforeSt.NextKeiken);
                }
                float afterPar = 0;
                if (after.CurrentKeiken > 0 &&
                    after.CurrentKeiken <= after.NextKeiken) {
                        afterPar  = ((float)after.CurrentKeiken / after.NextKeiken);
                }
                
                playGauge(beforeSt.Level, beforePar, after.Level, afterPar);
            } else {
                // The first pass sets the bar straight to the before fraction of the 280-unit
                // width, e.g. 0.25 gives 70, without animation.
                float maxWidth = 280;
                GameObject goExpProgressBarGauge = ExpProgressBar.transform.FindChild("Bar").gameObject;
                Vector3 scale = goExpProgressBarGauge.transform.localScale;

                float width = 0;
                if (beforeSt.CurrentKeiken > 0 &&
                    beforeSt.CurrentKeiken <= beforeSt.NextKeiken) {
                    width = (maxWidth * ((float)beforeSt.CurrentKeiken / beforeSt.NextKeiken));
                }
                scale.x = width;
                // A zero NextKeiken with positive experience fails the range check, so NaN here
                // could only come from the stored values; the bar is then left unchanged.
                if (float.IsNaN(scale.x)) {
                    yield break;
                }
                goExpProgressBarGauge.transform.localScale = scale;
            }
        }

        // スキル判定
        bool checkAddSkill(List<string> baseList, string skillName) {
            // True when the name does not appear in the list, so the check is by name and not by
            // Id.
            bool isNew = false;
            isNew = (baseList.IndexOf(skillName) == -1) ? true : false;
            return isNew;
        }



        // ゲージアニメ初動
        void playGauge(int oldLv, float startExp, int newLv, float newExp) {
            // NOW_LVUP lets a tap in visibleEffets cut the remaining fills short.
            RESULT_STEP = NOW_LVUP;

            // The number of fills is the level gain plus the final fraction, truncated: from level
            // 3 to level 5 ending at 0.4 gives addExp 2.4 and loopCount 2; a final fraction of
            // exactly 1 adds one more fill.
            loopCount = (newLv - oldLv);
            addExp = loopCount + newExp;
            loopCount = (int)addExp;

            // A count equal to loopCount makes CountUp return the before values, so the stats
            // start from the old numbers.
            updateStatusParams(loopCount);
            float maxWidth = 280;

            GameObject goExpProgressBarGauge = ExpProgressBar.transform.FindChild("Bar").gameObject;
            Vector3 scale = goExpProgressBarGauge.transform.localScale;
            
            scale.x = maxWidth * startExp;
            
            // A NaN start width falls back to an empty bar rather than being written to the
            // transform.
            if (float.IsNaN(scale.x)) {
                scale = new Vector3(0, 0, 0);
            }

            // With NaN fills the animation is skipped and the result is finished at once.
            if (float.IsNaN(addExp)) {
                endLevelUpEffect();
                return;
            }
            goExpProgressBarGauge.transform.localScale = scale;

            // アニメーション
            Hashtable ht = new Hashtable();

            // With no level gained, the after stats are shown at once and the bar moves from the
            // old to the new fraction over 1.75 s.
            if (addExp < 1) {
                updateStatusParams(0);
                ht.Add("time", 1.75f);
                ht.Add("x", maxWidth * newExp);
                ht.Add("oncomplete", "endLevelUpEffect");
                ht.Add("oncompletetarget", gameObject);
            } else {
                // Each full fill takes LvUPTime and chains to actGaugeTween by name.
                ht.Add("time", LvUPTime);
                ht.Add("x", maxWidth);
                ht.Add("oncomplete", "actGaugeTween");
                ht.Add("oncompletetarget", gameObject);
            }
            iTween.ScaleTo(goExpProgressBarGauge, ht);
        }

        // ゲージアニメ
        void actGaugeTween() {
            // Each completed fill removes one, e.g. 2.4 becomes 1.4, then 0.4, at which point the
            // last partial fill runs and the sequence ends.
            this.addExp--;

            // gaudoonn sound
            SoundManager.Instance.PlaySE("SE025");
            

            // The level-up badge replays at every completed fill.
            if (levelUpFlag) {
                goLvUpImg.SetActive(true);
                LevelupAnime();
            }

            float maxWidth = 280;
            GameObject goExpProgressBarGauge = ExpProgressBar.transform.FindChild("Bar").gameObject;
            Vector3 scale = goExpProgressBarGauge.transform.localScale;
            
            // The bar empties before the next fill starts.
            scale.x = 0;
            goExpProgressBarGauge.transform.localScale = scale;

            // Truncating addExp gives the fills still left: with loopCount 2, a value of 1.4 shows
            // the stats halfway and 0.4 shows the final after values.
            updateStatusParams((int)this.addExp);

            Hashtable ht = new Hashtable();
            // The final partial fill draws 280 × the leftover fraction, e.g. 0.4 gives 112.
            if (addExp < 1) {
                ht.Add("time", 1.75f);
                ht.Add("x", maxWidth * addExp);
                ht.Add("oncomplete", "endLevelUpEffect");
                ht.Add("oncompletetarget", gameObject);
            } else {
                ht.Add("time", LvUPTime);
                ht.Add("x", maxWidth);
                ht.Add("oncomplete", "actGaugeTween");
                ht.Add("oncompletetarget", gameObject);
            }
            iTween.ScaleTo(goExpProgressBarGauge, ht);
        }
        /// <summary>
        /// Places the badge and scales it from zero up to 107 by 28 while it rises and fades in,
        /// all over LvUPTime, so each level-up replays the same pop.
        /// </summary>
        void LevelupAnime() {
            // 初期化
            goLvUpImg.transform.localPosition = new Vector3(-90, -78, -30);
            goLvUpImg.transform.localScale = new Vector3(0, 0, 1);

            iTween.MoveTo(goLvUpImg, iTween.Hash(
                "y", -67,
                "islocal", true,
                "time", LvUPTime,
                "easetype", iTween.EaseType.easeOutBack
            ));
            // 出現スケール変更
            iTween.ScaleTo(goLvUpImg, iTween.Hash(
                "x", 107f,
                "y", 28f,
                "time", LvUPTime,
                "easetype", iTween.EaseType.easeOutBack
            ));
            var ta = TweenAlpha.Begin(goLvUpImg, LvUPTime, 1);
            ta.from = 0;
        }

        // ゲージ！終わったよ
        void endLevelUpEffect() {
            // EXIT_OK makes the next tap leave the screen through changeScene.
            RESULT_STEP = EXIT_OK;
            effectEnd = true;
            
            // 経験値
            GameObject gonextExp = ExpProgressBar.transform.FindChild("txt_nextExp").gameObject;
            // Remaining experience to the next level, replacing the "ー" placeholder set in
            // drawPram.
            gonextExp.GetComponent<UILabel>().text = (afterSt.NextKeiken - afterSt.CurrentKeiken).ToString();
            
            // Annnd other
            StartCoroutine(playSound());

            // When both kinds of skill change exist, the skill level popup is chained as the new
            // skill popup's close callback so the two show one after the other.
            if (getNewSkills.Length > 0) {
                string message = string.Format("新スキル取得!!\n[ff0000]「{0}」[ffffff]を\n継承しました！", getNewSkills);
                if (getLvUpSkills.Length > 0) {
                    PopupArea.Instance.ShowG(message, SkillLvPopup);
                } else {
                    PopupArea.Instance.ShowG(message, null);
                }
            } else if (getLvUpSkills.Length > 0) {
                SkillLvPopup();
            }
        }

        /// <summary>
        /// Passed as a callback, so it runs after the new skill popup closes, or straight away when
        /// no new skill was found.
        /// </summary>
        void SkillLvPopup() {
            PopupArea.Instance.ShowG(getLvUpSkills, null);
        }

        /// <summary>
        /// Shows the cost alert once; clearing isCostOver means the next changeScene, including the
        /// one made from the alert, really changes scene.
        /// </summary>
        void deckPtOverPopup() {
            if (isCostOver) {
                GameObject goBg = goDeckPtAlertPopup.transform.FindChild("Bg").gameObject;
                viewPopUp(goBg);
                GameObject goPop = goDeckPtAlertPopup.transform.FindChild("Popup").gameObject;
                tweenPop(goPop, 0);

                GameObject descPath = goDeckPtAlertPopup.transform.FindChild("Popup/Data/Desc").gameObject;
                UpdateText(descPath, "継承によりコストがオーバーしました。\nデッキ編成を確認してください。");

                goDeckPtAlertPopup.SetActive(true);
                isCostOver = false;
                deckPtOverDeck.Clear();
            }
        }

        /// <summary>
        /// Button handler on the cost alert; isCostOver is already false here, so the player goes
        /// to the deck editing scene.
        /// </summary>
        public void ClickDeckptOverPopup() {
            changeScene("UcardOrganize");
        }


        /// <summary>
        /// The 0.1 s wait runs after effectEnd is set, so a voice arriving later is played by
        /// startVoice's callback instead and audioVoice stays null.
        /// </summary>
        IEnumerator playSound() {
            yield return new WaitForSeconds(0.1f);

            if (audioVoice != null) {
                SoundManager.Instance.PlayVoice(audioVoice);
            }
            StartCoroutine(SoundManager.Instance.FadeInBGM("Menu"));
        }

        /// <summary>
        /// count is the number of fills still to play; zero or less shows the after values, and
        /// larger values step the stats back toward the before values.
        /// </summary>
        void updateStatusParams(int count) {
            int bfHp        = beforeSt.RawHp;            // 合成前Hp
            int bfPowe      = beforeSt.RawPower;         // 合成前攻撃力
            int bfDefence   = beforeSt.RawDefence;       // 合成前防御力
            int bfHeal      = beforeSt.RawHeal;          // 合成前回復力
            int bfLevel     = beforeSt.Level;            // 合成前レベル

            int afHp        = afterSt.RawHp;             // 合成後Hp
            int afPowe      = afterSt.RawPower;          // 合成後攻撃力
            int afDefence   = afterSt.RawDefence;        // 合成後防御力
            int afHeal      = afterSt.RawHeal;           // 合成後回復力
            int afLevel     = afterSt.Level;             // 合成後レベル

            // CountUp divides by loopCount, so it is reached only with count above zero, which
            // also rules out loopCount being zero on the paths in playGauge and actGaugeTween.
            if (count > 0) {

                afHp        = CountUp(afHp, bfHp, count);
                afPowe      = CountUp(afPowe, bfPowe, count);
                afDefence   = CountUp(afDefence, bfDefence, count);
                afHeal      = CountUp(afHeal, bfHeal, count);
                afLevel     = CountUp(afLevel, bfLevel, count);
            }

            // Text
            setViewText(goHp, goHp_old, bfHp, afHp);
            setViewText(goPowe, goPowe_old, bfPowe, afPowe);
            setViewText(goDefence, goDefence_old, bfDefence, afDefence);
            setViewText(goHeal, goHeal_old, bfHeal, afHeal);
            setViewText_to_Slash(goLevel, goLevel_old, bfLevel, afLevel, afterSt.MaxLevel);
        }

        /// <summary>
        /// Moves a value back linearly from its after value: it returns before + diff / loopCount ×
        /// (loopCount − count), truncated, e.g. HP 100 to 160 with loopCount 2 and count 1 gives
        /// 130.
        /// </summary>
        int CountUp(int addparam, int baseparam, int count) {
            //changeしないときは何もしない
            if (addparam == baseparam) {
                return addparam;
            }

            // Unchanged values return early, so stats that did not grow skip the division.
            int diff = addparam - baseparam;
            float unitDiff = (float)diff / loopCount;
            int downDiff = (int)( unitDiff * ( loopCount - count));

            addparam = baseparam + downDiff;
            return addparam;
        }

        // カウントアップ
        void setViewText(GameObject go, GameObject go_old, int oldVal, int nowVal) {

            // The previous text is kept so tweenText can float it away as the old value.
            UILabel label = go.GetComponent<UILabel>();
            string text   = label.text;
            string str    = string.Empty;
            int    num    = nowVal - oldVal;
            // A drop is shown as "(+0)"; the level field in setViewText_to_Slash has no such
            // floor.
            if (num < 0) {
                num = 0;
            }
            string below  = this.textColorplus + "(+" + num.ToString() + ")";

            // During a level-up the value is coloured and the previous text floats off on the
            // old-value label; otherwise the value is simply replaced.
            if (levelUpFlag) {
                str += this.textColorNew+ nowVal.ToString() + below;
                label.text = str;

                tweenText(go_old, go, text, this.textColorplus);
            } else {
                str += nowVal.ToString() + below;
                label.text = str;
            }
        }

        /// <summary>
        /// Returns false without animating when the text did not change.
        /// </summary>
        bool tweenText(GameObject go, GameObject base_go, string text, string indexof) {
            if (text == base_go.GetComponent<UILabel>().text) {
                // だったら演出しない
                return false;
            }

            // Cuts the old text at the "(+" colour code, so "[33ccff]130[ffff99](+30)" leaves
            // "[33ccff]130"; text with no such code, or with it at the very start, is used whole.
            int index = text.IndexOf(indexof);
            go.GetComponent<UILabel>().text = (index > 0) ? text.Substring(0, index) : text;
            go.SetActive(true);

            // フェードアウト
            TweenAlpha ta = go.GetComponent<TweenAlpha>();
            if (ta) {
                ta.enabled = false;
                ta.Reset();
                ta.from = 1;
                ta.to = 0;
                ta.duration = LvUPTime;
                ta.enabled = true;
            } else {
                var ta2 = TweenAlpha.Begin(go, LvUPTime, 0);
                ta2.from = 1;
            }

            Vector3 pos = go.transform.localPosition;

            
            // フェードアウウで値をもとの元位置に
            TweenPosition tp = go.GetComponent<TweenPosition>();
            // In both branches the old label rises 18 units while fading out over LvUPTime: a
            // TweenPosition already on the label comes up from 18 below, and a new one goes up to
            // 18 above.
            if (tp) {
                tp.enabled = false;
                tp.Reset();
                tp.from = new Vector3(pos.x, (pos.y - 18), pos.z);
                tp.to = pos;
                tp.duration = LvUPTime;
                tp.enabled = true;
            } else {
                var tween = TweenPosition.Begin(go, LvUPTime, new Vector3(pos.x, (pos.y + 18), pos.z));
                tween.from = pos;
            }
            return true;
        }

        /// <summary>
        /// Writes "level/max (+gain)", e.g. level 10 to 15 with max 40 during a level-up gives
        /// "[33ccff]15[ffffff]/40[ffff99] (+5)".
        /// </summary>
        void setViewText_to_Slash(GameObject go, GameObject go_old, int oldVal, int nowVal, int maxVal) {
            UILabel label = go.GetComponent<UILabel>();
            string str = string.Empty;
            int num = nowVal - oldVal;
            // Any value at or above the maximum counts as max and is drawn in the max colour in
            // both branches.
            bool isMax = (nowVal < maxVal) ? false : true;
            string max = maxVal.ToString();
            // After a limit break the maximum is highlighted, with the normal colour restored
            // after it.
            if (limitBreakFlag) {
                max = textColorplus + max + textColorNormal;
            }
            string below = textColorplus + " (+" + num.ToString() + ")";
            
            if (levelUpFlag) {
                if (isMax) {
                    str = textColorMax + nowVal.ToString() + "/" + max + below;
                } else {
                    str = this.textColorNew
                        + nowVal.ToString()
                        + this.textColorNormal + "/"
                        + max + below;
                }
                label.text = str;
            } else {
                if (isMax) {
                    str = textColorMax + nowVal.ToString() + "/" + max + below;
                } else {
                    str = nowVal.ToString() + "/" + max + below;
                }
                label.text = str;
            }
        }

        void setViewText_to_Skill(UILabel label, string skillName) {
            label.text = skillName;
        }


        // -------------------------


        void renderUnionResult() {
            // A union already in progress leaves the screen at IMGLOAD_OK with nothing rendered.
            RESULT_STEP = IMGLOAD_OK;
            // Taps have no effect while the stage stays at IMGLOAD_OK.
            if (doUnion.ProcessIsStarted) {
                return;
            }
            UserCardStructure after   = this.doUnion.GetMainUcard();
            UserCardStructure before  = this.doUnion.GetBeforeMainUcard();
            isCostOver                = doUnion.St.IsCostOver;

            // Must run before the DoUnion is replaced below, because it reads the main card and
            // the success type from the current one.
            viewUpdateCardStatus(before, after);

            // The finished union is removed and a new DoUnion is stored in its place, started from
            // the before state of the main card.
            G.Instance.Storage.Remove("UcardDoUnion");
            this.doUnion = new DoUnion();
            this.doUnion.Init();
            this.doUnion.SetMainUcard(before);
        }

        //達成クエストの告知
        IEnumerator showNewQuestPopup() {
            // Shows each newly opened quest in turn, waiting for a popup to be closed before the
            // next one opens.
            Logger.Log("Union Result");

            var quests = User.St.GetNewQuests();
            for (int i = 0; i < quests.Count; i++) {
                bool checkNextAreaOpen = false;
                var quest = quests[i];
                var questArea = quest.Area;
                string str = string.Format(FormatText.OPEN_UNKNOWN_QUEST, questArea.Name, quest.Name);
                // The text falls back to the unknown quest format for other types; the card quest
                // format takes the quest name before the area name.
                if (quest.QuestType == "card") {
                    str = string.Format(FormatText.OPEN_CARD_QUEST, quest.Name, questArea.Name);
                } else if (quest.QuestType == "main") {
                    str = string.Format(FormatText.OPEN_MAIN_QUEST, questArea.Name, quest.Name);
                } else if (quest.QuestType == "free") {
                    str = string.Format(FormatText.OPEN_FREE_QUEST, questArea.Name, quest.Name);
                }
                // The close callback sets the local flag that releases the wait loop below.
                PopupArea.Instance.ShowG(str, () => { checkNextAreaOpen = true; } );
                
                while(!checkNextAreaOpen) yield return null;
            }
        }
// ---------------------------------------------------------


        // 強化トーストの画像読み込み
        void appearCardImage() {
            // Loads the large card image; a missing bundle leaves the card hidden, and a null
            // texture in the callback does the same.
            AssetBundleInfoStructure abInfo = doUnion.GetMainUcard().Card.Image480x480AbInfo;
            if(abInfo == null) return;
            
            AssetBundleRequestManager<Texture2D> assetBundle = new AssetBundleRequestManager<Texture2D>(abInfo);


            assetBundle.SetCallback((Texture2D texture) => {
                if(texture == null) return;

                GameObject thumb = cardImage.transform.FindChild("Thumb").gameObject;
                SetUITexture(thumb, texture);

                // The image shrinks from 240 to 196 and fades in over 0.5 s, unless moveInWins
                // restarts these tweens first.
                TweenScale.Begin(thumb, 0.5f, new Vector3(196, 196, 1)).from = new Vector3(240, 240, 1);
                TweenAlpha.Begin(thumb, 0.5f, 1).from = 0;
                thumb.SetActive(true);
            } );
            StartCoroutine(assetBundle.Load());
        }

        /// <summary>
        /// Loads the dot sprite animation material and shifts the dot object by the card's centre
        /// offsets once it arrives.
        /// </summary>
        void appearDotImage() {
            CardStructure mainUcardCard = doUnion.GetMainUcard().Card;
            AssetBundleInfoStructure abInfo = mainUcardCard.DotImagesAssetBundleInfo;
            if(abInfo == null) return;
            
            AssetBundleRequestManager<Material> assetBundle = new AssetBundleRequestManager<Material>(abInfo);
            
            
            assetBundle.SetCallback((Material material) => {
                if(material == null) return;

                SetUISpriteAnimation(goCardDot, material, abInfo, 5);
                Vector3 dot = goCardDot.transform.localPosition;
                // The offsets are added to the current position, so each call of this method moves
                // the dots again.
                dot.x += mainUcardCard.MoveSetting.CenterPositionX;
                dot.y += mainUcardCard.MoveSetting.CenterPositionY;
                goCardDot.transform.localPosition = dot;
                goCardDot.SetActive(true);
            } );
            StartCoroutine(assetBundle.Load());
        }

        /// <summary>
        /// Loads the card's voice; if the gauge has already finished it plays at once, otherwise it
        /// waits in audioVoice for playSound.
        /// </summary>
        void startVoice() {

            AssetBundleInfoStructure voice2Info = doUnion.GetMainUcard().Card.Voice2AbInfo;
            if(voice2Info == null) return;
            
            AssetBundleRequestManager<AudioClip> assetBundle = new AssetBundleRequestManager<AudioClip>(voice2Info);
            assetBundle.SetCallback((AudioClip audio) => {
                if(audio == null) return;
                if (effectEnd) {
                    SoundManager.Instance.PlayVoice(audio);
                } else {
                    audioVoice = audio;
                }
            } );
            StartCoroutine(assetBundle.Load());
        }
        
        /// <summary>
        /// Returns to the union screen, subject to the same cost alert check as every other exit.
        /// </summary>
        void onClickBtn_Fade() {
            changeScene("UcardUnion2");
        }

        /// <summary>
        /// Every exit from this screen goes through here.
        /// </summary>
        void changeScene(string name) {
            // While the cost alert is pending, the first exit only shows it.
            if (isCostOver) {
                deckPtOverPopup();
                return;
            }
            StartCoroutine(SoundManager.Instance.ChangeBGM("Menu"));
            // The BGM change has already started when a stored false value under this key cancels
            // the scene change.
            object tutorialV2NoChangeScene = G.Instance.Storage.Pop("TutorialV2NoChangeScene");
            if(tutorialV2NoChangeScene != null && !(bool)tutorialV2NoChangeScene){
                return;
            }
            StartCoroutine(ChangeScene(name));
        }

        /// <summary>
        /// Tap handler: leaves once the gauge has finished; before that it advances or speeds up
        /// the current stage.
        /// </summary>
        public void OnClick() {
            if (RESULT_STEP == EXIT_OK) {
                changeScene("UcardUnion2");
            } else {
                visibleEffets();
            }
        }

        /// <summary>
        /// Reached from taps and from the fadeOut timers; each branch moves RESULT_STEP on first,
        /// so a later call falls into a different branch.
        /// </summary>
        void visibleEffets () {
            // LIMIT_OK draws the after values once the limit break effect has played.
            if (RESULT_STEP == LIMIT_OK) {
                playEffect();
            } else if (RESULT_STEP == SKIP_OK) {
                RESULT_STEP = SKIPPED;
                moveInWins();

                if (limitBreakFlag) {
                    RESULT_STEP = LIMIT_START;
                    StartCoroutine(renderUnionSuccess("limitbreak"));
                } else {
                    playEffect();
                }
            } else if (RESULT_STEP == NOW_LVUP){
                // Cuts the remaining fills so fewer than two stay, e.g. 5.4 becomes 1.4, leaving
                // one full fill and the final partial fill; counts up to 2 are left as they are.
                int intAdd = (int)addExp;
                if (intAdd > 2) {
                    addExp -= (intAdd-1);
                }
            }
        }

        /// <summary>
        /// Fades the alert background in over 0.15 s.
        /// </summary>
        void viewPopUp(GameObject bg) {
            var ta = TweenAlpha.Begin(bg, 0.15f, 1);
            ta.from = 0;
        }

        /// <summary>
        /// Fades the popup in over 0.15 s plus the delay and grows it from 85% of its size after
        /// the delay.
        /// </summary>
        void tweenPop(GameObject popup, float delay) {
            var ta = TweenAlpha.Begin(popup, 0.15f + delay, 1);
            ta.from = 0;

            iTween.ScaleFrom(popup, iTween.Hash(
                "delay", delay,
                "x", 0.85f,
                "y", 0.85f,
                "time", 0.15f,
                "easetype", iTween.EaseType.easeInOutBack
            ));
        }
    }
}
