/*
 * Plays the interlude between enemy waves of a tutorial battle. Living own units leave, the panel
 * is reset and shown with a dark overlay and sliding title and bottom parts, and on the last enemy
 * a boss warning follows. A white flash then hides the panel, and the units return. Init must run
 * before Appear, because every other method reads the controller, battle and box that Init caches.
 * Appear drives the sequence through StartAnimation, which launches ImageAnimation and
 * EndNextBattle as separate coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.NewQuestBattle.Model;
using C.TutorialBattle.ViewModel;
using C.TutorialBattle.Util;


namespace C.TutorialBattle.ViewModel
{
    public class NextBattle : drataLorBehaviour
    {
        public TutorialBattleController Quest;
        public QuestBattle battle;
        public QuestBattleResourceManager resourceManager;

        public GameObject go_Controller;
        public GameObject go_UnitZone;
        public GameObject go_PanelRoot;
        public GameObject go_Overlay;
        
        public GameObject go_QuestTitle;
        public GameObject go_BottomParts;
        public GameObject go_StageGauge;
        
        public GameObject go_WhiteFlash;
        public GameObject go_WarningBoss;
        public GameObject go_RedAlert;

        public GameObject go_Label_MaxEnemyCount;
        public GameObject go_Label_CurrentEnemyCount;
        public GameObject go_Label_AreaTitle;
        public GameObject go_Label_QuestTitle;

        private NextBattleBox BattleSpace;

        public bool IsEndNextBattle=false;

        public IEnumerator Appear()
        {
            Logger.Log("Show NextBattle");
            
            MoveOutUnits();
            
            // The exit call starts first, and this short wait lets it get under way before the
            // panel is reset and shown.
            yield return new WaitForSeconds(0.3f);
            UpdateView();
            if(BattleSpace != null)
            {
                BattleSpace.init(battle,false);
                BattleSpace.viewUpdate();
            }
            yield return StartCoroutine(StartAnimation());            
                                   
        }

        public void Init ()
        {
            Quest = go_Controller.GetComponent<TutorialBattleController> ();
            battle = Quest.battle;
            resourceManager = QuestBattleResourceManager.GetInstance ();
            // A missing "NextBattleBox" child or component leaves BattleSpace null, which Appear skips.
            Transform boxTransform = go_PanelRoot.transform.FindChild("NextBattleBox");
            BattleSpace = boxTransform != null ? boxTransform.GetComponent<NextBattleBox>() : null;
        }

        /// <summary>
        /// 消える
        /// </summary>
        public void MoveOutUnits ()
        {
            // Dead units are skipped here and in MoveInUnits, so only units still alive leave and
            // come back.
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++) {
                UnitStatus u = battle.OwnUnitStatuses [i];
                if (u.IsDead)
                        continue;
                Quest.GetUnitObject (u).NextBattle ();
            }
        }

        /// <summary>
        /// 戻ってくる
        /// </summary>
        public void MoveInUnits ()
        {
            for (int i = 0; i < battle.OwnUnitStatuses.Count; i++) {
                UnitStatus u = battle.OwnUnitStatuses [i];
                if (u.IsDead)
                        continue;

                // Each unit is placed relative to the unit zone before Appear, so the entrance
                // starts from that zone.
                UnitObject o = Quest.GetUnitObject (u);
                o.InitPosition (go_UnitZone.transform);
                o.Appear ();
            }
        }

        public void UpdateView()
        {
            // Overlay and flash are reset to hidden at alpha 0, so the TweenAlpha calls in
            // StartAnimation always fade in from fully transparent.
            go_Overlay.SetActive (false);
            go_WhiteFlash.SetActive (false);
            go_Overlay.GetComponent <UIPanel>().alpha = 0;
            go_WhiteFlash.GetComponent <UIPanel>().alpha = 0;

            // These are the start positions for VerticalPartsAnimation, which moves the title from
            // y 341 to 221 (down 120) and the bottom parts from y -120 to 0 (up 120).
            go_QuestTitle.transform.localPosition = new Vector3(0f,341f,0f);
            go_BottomParts.transform.localPosition = new Vector3(0f,-120f,0f);
            go_PanelRoot.SetActive (true);
            this.gameObject.SetActive(true);
        }
        /// <summary>
        /// 演出再生
        /// </summary>
        /// <returns></returns>
        public IEnumerator StartAnimation ()
        {
            //暗幕
            go_Overlay.SetActive (true);
            TweenAlpha.Begin (go_Overlay, 0.2f, 1);
            // ImageAnimation is started without waiting, so its 2-second boss delay runs alongside
            // the waits below.
            StartCoroutine (ImageAnimation());
            VerticalPartsAnimation ();
            yield return new WaitForSeconds(0.4f);
           
            // A normal wave holds the panel for 0.4 + 2 = 2.4 seconds before the flash. The last
            // enemy holds it for 0.4 + 4.5 = 4.9 seconds, leaving 2.9 seconds after the boss alert
            // appears at 2 seconds.
            float waitTime = 2;

            if(battle.IsLastEnemy)
                waitTime = 4.5f;

            yield return new WaitForSeconds(waitTime);

            //白フラッシュ
            go_WhiteFlash.SetActive (true);
            TweenAlpha.Begin (go_WhiteFlash, 0.2f, 1);
            yield return new WaitForSeconds(0.25f);
           
            //完全に画面から消す
            go_PanelRoot.SetActive (false);
            go_Overlay.SetActive (false);
            go_WarningBoss.SetActive (false);
            go_RedAlert.SetActive (false);

            TweenAlpha.Begin (go_WhiteFlash, 0.1f, 0);
            yield return new WaitForSeconds(0.1f);
            // Sets BGM volume back to the player's option value.
            SoundManager.Instance.TweenBGMVolume(Models.EnviromentOption.GetInstance().BGMVolume);
            // EndNextBattle is not awaited. Its steps up to its first yield run immediately, so
            // units are back and this object is inactive when StartAnimation ends.
            StartCoroutine (EndNextBattle());
        }

        /// <summary>
        /// 次の戦闘処理開始
        /// </summary>
        /// <returns></returns>
        public IEnumerator EndNextBattle ()
        {
            MoveInUnits();

            //페이드 인
            if(battle.IsLastEnemy)
            {
                if(string.IsNullOrEmpty(battle.currentStage.SpecialBGMName))
                    Quest.StartCoroutine(SoundManager.Instance.FadeInBGM("BossBattle")); //마지막은 보스 전용BGM
                else
                    Quest.StartCoroutine(SoundManager.Instance.FadeInBGM(battle.currentStage.SpecialBGMName));
            }
            this.gameObject.SetActive (false);
            yield return null;
        }

        /// <summary>
        /// 画像アニメーション
        /// </summary>
        /// <returns></returns>
        public IEnumerator ImageAnimation ()
        {      
            if(battle.IsLastEnemy)
            {
                yield return new WaitForSeconds(2f);
                ShowBossAlert();
            }
                
            yield return null;
        }

        /// <summary>
        /// BOSS警告表示
        /// </summary>
        public void ShowBossAlert ()
        {
            Logger.Log("ShowBossAlert!!");
            StartCoroutine(SoundManager.Instance.FadeOutBGM());
            SoundManager.Instance.PlaySE ("Jingle002");//ボス登場時の警告音
            go_WarningBoss.SetActive (true);
            go_RedAlert.SetActive(true);
        }

        /// <summary>
        /// 上下のパーツが出るアニメーション
        /// </summary>
        public void VerticalPartsAnimation ()
        {
            //止まる位置は便宜上です
            iTween.MoveTo (go_QuestTitle, iTween.Hash (
                    "y", 221,
                    "islocal", true,
                    "time", 0.6f,
                    "easetype", iTween.EaseType.easeOutQuad));

            iTween.MoveTo (go_BottomParts, iTween.Hash (
                    "y", 0,
                    "islocal", true,
                    "time", 0.6f,
                    "easetype", iTween.EaseType.easeOutQuad));
        }

        public void GaugeAnimation ()
        {
            // The gauge maximum is EnemyCount - 1, and the value is the index ratio. The 1f forces
            // float division: with 5 enemies and index 2 the value is 2 / 4f = 0.5, while integer
            // division would give 0.
            go_StageGauge.GetComponent<UIFillProgressBar> ().valueMax = battle.currentStage.EnemyCount - 1;
            go_StageGauge.SendMessage ("SetValueF", battle.currentEnemyIndex / (battle.currentStage.EnemyCount - 1f));
        }
    }
}
