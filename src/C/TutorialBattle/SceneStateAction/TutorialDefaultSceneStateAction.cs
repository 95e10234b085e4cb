/*
 * Runs the player's phase of a tutorial quest battle as one scene state, with public fields that
 * steer it. Start plays the opening animation, picks a target enemy and hooks handlers onto
 * enemies and onto the main buttons of actable player units. IsEnd is polled until every action
 * has finished, and OnEnd unhooks those handlers and chooses the next state. A tap or flick starts
 * a PlayerAction coroutine that runs ProcessAction, which picks targets, waits for skill cut-ins
 * and then calls beforeAction, startAction, doAction and endAction as the unit's AttackingState
 * advances. Public fields such as NextDamages, NextTarget, NextBlocked, CanEnd and
 * ForceStopChangeState are read by doAction, ProcessAction and IsEnd, while ActionWaitUnitCount
 * and IsNextCutinWait are shared by concurrent skill coroutines so that cut-ins play one after
 * another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Utility;
using Models;
using C.NewQuestBattle.Util;
using C.NewQuestBattle.Model;

using C.TutorialBattle.ViewModel;
using C.TutorialV2;

namespace C.TutorialBattle.SceneStateAction
{
    /// <summary>
    /// A scene state for the tutorial's player phase. Input handlers are attached in Start and
    /// removed in OnEnd, so the two must keep the same filters.
    /// </summary>
    public class TutorialDefaultSceneStateAction : QuestBattleSceneStateActionBase
    {
        /// <summary>
        /// 次の状態に進むなら、立っときます
        /// </summary>
        public bool changeToAuto = false;

        /// <summary>
        /// ダメージたてる用
        /// </summary>
        public List<double> NextDamages = new List<double>() { 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Counts player skill actions that have reached the cut-in stage. ProcessAction resets it
        /// to 0 and then increments it, and only the action that leaves it at 1 while no cut-in is
        /// on screen shows the cut-in. PlayerAction decrements it, clamping at 0.
        /// </summary>
        public int ActionWaitUnitCount = 0;
        /// <summary>
        /// While true, every ProcessAction waits before its cut-in stage. It is set when a cut-in
        /// is closing or when queued units wait for one, and cleared by the action that shows the
        /// next cut-in.
        /// </summary>
        public bool IsNextCutinWait = false;
        /// <summary>
        /// It replaces only the first entry of a non-empty target list and is cleared after use, so
        /// it steers exactly one action.
        /// </summary>
        public UnitObject NextTarget = null; //var:次のアクションのターゲット
        /// <summary>
        /// When true, OnEnemyAttacked skips reward drops for hits.
        /// </summary>
        public bool IsEnemyAttack = false;
        /// <summary>
        /// doAction clears it on the first target it processes, so one setting blocks one hit on
        /// one target.
        /// </summary>
        public bool NextBlocked = false; //var: 次のアクションをブロックさせたいならtrueにする
        /// <summary>
        /// Added to the leader skill gauge each time doAction handles a block.
        /// </summary>
        public int UpdateGaugeValue = 0; //var: リーダースキルゲージを更新する値
        /// <summary>
        /// Passed to leaderSkill.GetActions in doAction. StartLeaderSkill overwrites it with its
        /// gameScore argument.
        /// </summary>
        public int LeaderSkillGameScore = 100; //var:リーダースキルゲージの発動条件ゲームステータスを設定
        /// <summary>
        /// IsEnd checks this before anything else, so it holds the state even after all actions
        /// have finished.
        /// </summary>
        public bool ForceStopChangeState = false; //var:強制的に状態遷移させない場合はtrueにする
        /// <summary>
        /// Lets IsEnd return true without waiting for every unit to end its action, and makes OnEnd
        /// set the next state to None.
        /// </summary>
        public bool CanEnd = false;  //var:これ以上イベントフローを進めたくないときはtrueにする

        /// <summary>
        /// All setup happens in Start. The constructor only hands the controller to the base class.
        /// </summary>
        public TutorialDefaultSceneStateAction(TutorialBattleController context) : base(context)
        {
        }

		/// <summary>
		/// Runs once when the state is entered. Each yield keeps the later wiring from running
		/// until the step before it has finished.
		/// </summary>
		public override IEnumerator Start()
        {
            // 召喚演出再生判定

            if (EnviromentOption.GetInstance().BackEffectActive) {
                // The storage value is read as an object, so an absent key comes back as null.
                object playStartAnimation = G.Instance.Storage.Get("TutorialV2NoPlayBattleStartAnimation");
                // A missing key or true plays the start animation. Only a stored false skips it.
                if (playStartAnimation == null || (bool)playStartAnimation == true)
                {
                    bool player = true;
                    // Yielding on the nested coroutine holds Start until the animation ends, so
                    // targets and buttons are wired only afterwards.
                    yield return Quest.StartCoroutine(Quest.ShowStartTurnAnimation(player));
                }
            }

            // リーダースキルの見た目初期化
            if (Quest.battle.CanUseLeaderSkill)
            {
                // The gauge is found by child name under the button area, and its enable routine
                // runs on its own without being awaited.
                MagiaBreakGauge gauge = Quest.go_ButtonArea.transform.FindChild("MagiaBreakGauge").gameObject.GetComponent<MagiaBreakGauge>();
                Quest.StartCoroutine(gauge.enableButton());
            }

            // ターゲットとなる敵を選択
            Quest.battle.InitTargetEnemy();
            // The default target is chosen before the click handlers are attached, so the first
            // enemy tap compares against an existing target.
            Quest.InvokeChangeTargetEnemy(false);

            // 敵のイベントをセット            
            foreach (UnitStatus enemyUnitStatus in Quest.battle.EnemyUnitStatuses)
            {
                // Inactive or dead enemies get no handlers. OnEnd removes them from every enemy,
                // which is harmless because removing a delegate that was never added leaves the
                // event unchanged.
                if (!enemyUnitStatus.IsActable || enemyUnitStatus.IsDead)
                    continue;

                UnitObject unitObject = Quest.GetUnitObject(enemyUnitStatus);
                unitObject.clickHandler += ToggleShowTargetEnemyIcon;
                enemyUnitStatus.attackedHandler += OnEnemyAttacked;
                enemyUnitStatus.deadHandler += OnEnemyDead;
                // Clears any damage forecast carried over from an earlier phase.
                enemyUnitStatus.expectedDamage = 0;
            }

            // OnEnd uses the same IsActable test to unhook these buttons, so the handlers stay
            // balanced.
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                // プレイヤーが操作するユニットのボタンのイベントをセット
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!playerUnitStatus.IsActable)
                    continue;
                // Flick handlers are attached here but disabled again just below, so in the
                // tutorial only taps work until EnableFlickMainButtons is called.
                SetMainButtonEvents(playerUnitStatus);
            }

            // tutorialでは ユニットの左右フリックでの攻撃をさせないので
            // フリックボタン人を無効化する
            DisableFlickMainButtons();

            // Ends Start one frame after the wiring is done.
            yield return null;
        }



        /// <summary>
        /// Makes hits on living, actable player units run OnEnemyAttacked too, so attack sounds and
        /// texts also show on the player side. Start does not call it.
        /// </summary>
        public void SetEnemyAttackedUnitHandler()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!playerUnitStatus.IsActable || playerUnitStatus.IsDead)
                    continue;
                playerUnitStatus.attackedHandler += OnEnemyAttacked;
            }
        }

        /// <summary>
        /// The counterpart of SetEnemyAttackedUnitHandler. It applies the same IsActable and IsDead
        /// filter, so only units that still pass it are unhooked.
        /// </summary>
        public void RemoveEnemyAttackedUnitHandler()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!playerUnitStatus.IsActable || playerUnitStatus.IsDead)
                    continue;
                playerUnitStatus.attackedHandler -= OnEnemyAttacked;
            }
        }

        /// <summary>
        /// Maps a tap to a normal attack, a right flick to the first skill and a left flick to the
        /// second. In step "QuestBattle05" the handlers are still attached, but the button is not
        /// enabled here.
        /// </summary>
        public void SetMainButtonEvents(UnitStatus unitStatus)
        {
            MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);

            mainButtonObject.clickHandler += StartNormalAttack;
            mainButtonObject.flickRightHandler += StartSkill1;
            mainButtonObject.flickLeftHandler += StartSkill2;
            // tutorialの最後の攻撃ではボタンを押せなくする
            if (TutorialV2Controller.Instance.CurrentStep.StepName != "QuestBattle05") {
				mainButtonObject.EnableButton();    //ボタンOn
                mainButtonObject.FlickEnable();     //interactableはONよ！
			}
		}

        /// <summary>
        /// Tapping a new enemy selects it and shows the icon. Tapping the current target again
        /// keeps it selected and flips the icon, so three taps on one enemy give shown, hidden,
        /// shown.
        /// </summary>
        public void ToggleShowTargetEnemyIcon(UnitStatus target)
        {
            UnitStatus targetEnemy = Quest.battle.GetTargetEnemy();
            if (targetEnemy == null || targetEnemy.deckPosition != target.deckPosition)
            {
                Quest.battle.showTargetEnemyIcon = true;
                Quest.battle.SetTargetEnemy(target);
            }
            else
            {
                Quest.battle.showTargetEnemyIcon = !Quest.battle.showTargetEnemyIcon;
                Quest.battle.SetTargetEnemy(target);
            }

            Quest.InvokeChangeTargetEnemy(true);
            SoundManager.Instance.PlaySE("SE041");
        }

        /// <summary>
        /// Handles a tap on a main button. Marking the start and disabling the button before
        /// launching the coroutine stops a second tap from starting a second attack.
        /// </summary>
        public void StartNormalAttack(UnitStatus attacker)
        {
            attacker.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(attacker);
            MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject>();
            mainButtonObject.DisableButton();
            // PlayerAction runs as its own coroutine, so SetLastAction below runs right away
            // rather than after the attack.
            Quest.StartCoroutine(PlayerAction(attacker, null, null));

            Quest.battle.SetLastAction();
        }

        /// <summary>
        /// Fires the unit's first skill. It returns silently when the unit has no skill or
        /// CanUseSkill refuses, leaving the button enabled.
        /// </summary>
        public void StartSkill1(UnitStatus actor)
        {
            if (actor.USkills.Count == 0)
                return;

            UserCardSkillStructure uskill = actor.USkills[0]; //player skilltype1
            if (!actor.CanUseSkill(uskill))
                return;

            actor.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(actor);
            MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject>();
            mainButtonObject.DisableButton();

            // The cost is 25 MP per UseMp point, so a skill with UseMp 2 removes 50 MP before the
            // action starts.
            actor.UpdateMp(-25 * uskill.UseMp);

            Quest.StartCoroutine(PlayerAction(actor, uskill, null));
        }

        /// <summary>
        /// Fires the unit's second skill and needs at least two entries in USkills. Otherwise it
        /// works like StartSkill1, plus it records the skill as the last action.
        /// </summary>
        public void StartSkill2(UnitStatus actor)
        {
            if (actor.USkills.Count <= 1)
                return;
            UserCardSkillStructure uskill = actor.USkills[1]; //player skilltype2
            if (!actor.CanUseSkill(uskill))
                return;

            actor.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(actor);
            MainButtonObject mainButtonObject = mainButtonGo.GetComponent<MainButtonObject>();
            mainButtonObject.DisableButton();

            actor.UpdateMp(-25 * uskill.UseMp);

            Quest.StartCoroutine(PlayerAction(actor, uskill, null));

            Quest.battle.SetLastAction(uskill.Skill);   
        }

        /// <summary>
        /// Fires the unit's leader skill. When the card has none, nothing changes, including the
        /// gauge and LeaderSkillGameScore.
        /// </summary>
        public void StartLeaderSkill(UnitStatus actor, int gameScore)
        {
            LeaderCardSkillStructure leaderSkill = actor.ucard.LeaderSkill;
            if (leaderSkill == null)
                return;
           
            LeaderSkillGameScore = gameScore;

            //リーダースキル発動させる
            Quest.battle.UpdateLeaderSkillGauge(-100);
            // Using the leader skill resets the block combo that doAction builds up.
            Quest.battle.currentBlockComboCount = 0;

            Quest.StartCoroutine(StartLeaderSkillActions(actor, leaderSkill));

            Quest.battle.SetLastAction(null, leaderSkill);
        }

        /// <summary>
        /// Makes every unit on the actor's side take part in the leader skill, 0.1 s apart. Only
        /// the first alive unit acts for real, and all others, the dead ones included, are flagged
        /// IsDammyAction, so startAction plays no leader effect for them.
        /// </summary>
        public IEnumerator StartLeaderSkillActions(UnitStatus actor, LeaderCardSkillStructure leaderSkill)
        {
            // スキル発動
            List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(actor.IsPlayerUnit);
            for (int i = 0; i < unitStatuses.Count; i++)
            {
                if (i != 0)
                {
                    UnitObject unitObject = Quest.GetUnitObject(unitStatuses[i]);
                    unitObject.IsDammyAction = true;
                }

                Quest.StartCoroutine(PlayerAction(unitStatuses[i], null, leaderSkill));
                yield return new WaitForSeconds(0.1f);
            }

            // 瀕死メンバーも発動させる
            List<UnitStatus> deadUnitStatuses = Quest.battle.GetDeadUnits(actor.IsPlayerUnit);
            for (int i = 0; i < deadUnitStatuses.Count; i++)
            {
                UnitObject unitObject = Quest.GetUnitObject(deadUnitStatuses[i]);
                unitObject.IsDammyAction = true;
                Quest.StartCoroutine(PlayerAction(deadUnitStatuses[i], null, leaderSkill));
                yield return new WaitForSeconds(0.1f);
            }

            yield return null;
        }


        //IsEndActionフラグ立てられるのここ
        public IEnumerator PlayerAction(UnitStatus unitStatus, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            // The whole action must finish before the end flags and cut-in bookkeeping below run.
            yield return Quest.StartCoroutine(ProcessAction(unitStatus, uskill, leaderSkill));

            // A leader skill ends no action here. The loop at the bottom marks every actable unit
            // instead.
            if (leaderSkill == null)
            {
                unitStatus.SetEndAction(true);
            }

            // スキルを使用するとき、リスト削除
            if (uskill != null)
            {
                // Releases this unit's slot in the cut-in count. The clamp keeps it from going
                // negative when more coroutines finish than had incremented it.
                ActionWaitUnitCount--;
                if (ActionWaitUnitCount <= 0)
                    ActionWaitUnitCount = 0;

                // Removing the unit lets the queue wait in ProcessAction move on to the next
                // queued skill user.
                Quest.SkillCutinUnitStatuses.Remove(unitStatus);

                // スキルが終わるまで、待つ
                while (Quest.go_SkillCutin != null || ActionWaitUnitCount > 0)
                {
                    yield return null;
                }

                // The unit's skill display is hidden only once no cut-in remains and no other
                // skill action holds a slot.
                yield return Quest.StartCoroutine(Quest.HideUnitSpecialAction(unitStatus));
            }


            // リーダースキルの場合は非表示にしてから状態変更する
            if (leaderSkill != null)
            {
                // Every unit taking part in the leader skill runs this branch. The first one to
                // finish clears all dummy flags and marks every actable unit ended, which lets
                // AllOwnEndAction in IsEnd succeed once no unit is moving.
                yield return Quest.StartCoroutine(Quest.HideUnitSpecialAction(unitStatus));

                for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
                {
                    UnitStatus status = Quest.battle.OwnUnitStatuses[i];
                    UnitObject unitObject = Quest.GetUnitObject(status);
                    unitObject.IsDammyAction = false;
                    if (status.IsActable)
                    {
                        status.SetEndAction(true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a select key into target objects. "self", "all" and "all_type…" pick from the
        /// unit's own side. "op", "all_op" and "randomN_op" pick from the other side, and "whole_…"
        /// keys pick from both sides, player units first. An unknown key returns an empty list,
        /// which makes ProcessAction skip the action.
        /// </summary>
        public List<UnitObject> GetTargetUnitObjects(UnitStatus unitStatus, string selectKey)
        {
            bool IsPlayerUnit = unitStatus.IsPlayerUnit;

            // ターゲット対象を選択
            List<UnitObject> targetUnitObjects = new List<UnitObject>();
            if (selectKey == "self")
            {
                UnitObject targetObj = Quest.GetUnitObject(unitStatus);
                targetUnitObjects.Add(targetObj);
            }
            else if (selectKey == "all")
            {
                bool isPlayer = IsPlayerUnit;
                List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(isPlayer);
                targetUnitObjects = Quest.GetUnitObjects(unitStatuses);
            }
            else if (selectKey == "op")
            {
                // isPlayer names the side being targeted, so an enemy actor targets the player
                // side through GetEnemyAttackTarget, and a player actor targets enemies through
                // GetAttackTarget(false).
                bool isPlayer = !IsPlayerUnit;

                UnitStatus targetUnitStatus;
                if (isPlayer)
                    targetUnitStatus = Quest.battle.GetEnemyAttackTarget();
                else
                    targetUnitStatus = Quest.battle.GetAttackTarget(isPlayer);

                // When no target comes back, the list stays empty, and ProcessAction treats that
                // as nothing to do.
                if (targetUnitStatus != null)
                {
                    UnitObject targetObj = Quest.GetUnitObject(targetUnitStatus);
                    targetUnitObjects.Add(targetObj);
                }
            }
            else if (selectKey == "all_op")
            {
                bool isPlayer = !IsPlayerUnit;
                List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(isPlayer);
                targetUnitObjects = Quest.GetUnitObjects(unitStatuses);
            }
            else if (selectKey.StartsWith("all_type"))
            {
                bool isPlayer = IsPlayerUnit;
                // Only the unit's own living units whose card type id is in the list extracted
                // from the key are kept.
                List<string> typeIds = BattleOperationManager.ExtractTypeIds(selectKey);
                List<UnitStatus> targetUnitStatuses = new List<UnitStatus>();
                List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(isPlayer);

                for (int i = 0; i < unitStatuses.Count; i++)
                {
                    string typeId = unitStatuses[i].ucard.Card.Type.Id;
                    if (typeIds.Contains(typeId))
                    {
                        targetUnitStatuses.Add(unitStatuses[i]);
                    }

                }
                targetUnitObjects = Quest.GetUnitObjects(targetUnitStatuses);
            }
            else if (selectKey.StartsWith("random2_op"))
            {
                bool isPlayer = !IsPlayerUnit;
                // The random keys are matched by prefix, so any text after "random2_op" is
                // ignored.
                List<UnitStatus> sampleUnitStatuses = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(isPlayer), 2);
                targetUnitObjects = Quest.GetUnitObjects(sampleUnitStatuses);
            }
            else if (selectKey.StartsWith("random3_op"))
            {
                bool isPlayer = !IsPlayerUnit;
                List<UnitStatus> sampleUnitStatuses = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(isPlayer), 3);
                targetUnitObjects = Quest.GetUnitObjects(sampleUnitStatuses);
            }
            else if (selectKey.StartsWith("random4_op"))
            {
                bool isPlayer = !IsPlayerUnit;
                List<UnitStatus> sampleUnitStatuses = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(isPlayer), 4);
                targetUnitObjects = Quest.GetUnitObjects(sampleUnitStatuses);
            }
            else if (selectKey == "whole_field")
            {
                // Both sides are merged into one list, with the player units first and then the
                // enemies.
                List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(true);
                unitStatuses.AddRange(Quest.battle.GetAliveUnits(false));
                targetUnitObjects = Quest.GetUnitObjects(unitStatuses);
            }
            else if (selectKey.StartsWith("whole_type"))
            {
                List<string> typeIds = BattleOperationManager.ExtractWholeTypeIds(selectKey);
                List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(true);
                unitStatuses.AddRange(Quest.battle.GetAliveUnits(false));

                List<UnitStatus> targetUnitStatuses = new List<UnitStatus>();
                for (int i = 0; i < unitStatuses.Count; i++)
                {
                    string typeId = unitStatuses[i].ucard.Card.Type.Id;
                    if (typeIds.Contains(typeId))
                    {
                        targetUnitStatuses.Add(unitStatuses[i]);
                    }

                }
                targetUnitObjects = Quest.GetUnitObjects(targetUnitStatuses);
            }

            return targetUnitObjects;
        }

        /// <summary>
        /// Returns a run of up to sampleNum targets in a row, starting at a random index and
        /// wrapping once past the end. For example, with 5 targets, rnd 3 and sampleNum 3 it picks
        /// indices 3, 4 and 0.
        /// </summary>
        public List<UnitStatus> GetSampleUnitStatuses(List<UnitStatus> targets, int sampleNum)
        {
            List<UnitStatus> sampleUnitStatuses = new List<UnitStatus>();
            int rnd = G.Instance.RND.Next(0, targets.Count);
            for (int i = 0; i < sampleNum; i++)
            {
                // Asking for more than exist is capped at Count, so no unit appears twice. With 2
                // targets, rnd 1 and sampleNum 3 the result is indices 1 and 0, and an empty list
                // yields an empty result.
                if (i >= targets.Count)
                    continue;

                if (rnd + i >= targets.Count)
                {
                    // rnd + i is below 2 × Count, so one subtraction always brings the index back
                    // into range.
                    int index = ((rnd + i) - targets.Count);
                    sampleUnitStatuses.Add(targets[index]);
                }
                else
                {
                    int index = (rnd + i);
                    sampleUnitStatuses.Add(targets[index]);
                }
            }
            return sampleUnitStatuses;
        }

        /// <summary>
        /// Runs one unit's action from target choice to the end of its animation. It spins frame by
        /// frame on flags that the animation and the cut-in code change.
        /// </summary>
        public IEnumerator ProcessAction(UnitStatus unitStatus, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            Logger.Log("ProcessAction!!!");
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);
            // IsEnd keeps the state alive while any own unit has this set. It is cleared by
            // endAction, or on the early exit below.
            unitObject.IsMoving = true;

            // A normal attack targets "op". A leader skill's key wins over a user skill's key if
            // both are given.
            string targetSelectKey = "op";
            if (uskill != null)
            {
                targetSelectKey = uskill.Skill.TargetSelectKey;
            }

            if (leaderSkill != null)
            {
                targetSelectKey = leaderSkill.TargetSelectKey;
            }


            List<UnitObject> targetUnitObjects = GetTargetUnitObjects(unitStatus, targetSelectKey);
            // Only the first target is swapped, so for multi-target keys NextTarget replaces one
            // of them and the rest stay.
            if (NextTarget != null && targetUnitObjects.Count > 0)
            {
                targetUnitObjects[0] = NextTarget;
                NextTarget = null;
            }


            // With no targets the unit goes back to its wait motion, and beforeAction never runs,
            // so targettingCount stays balanced.
            if (targetUnitObjects.Count <= 0)
            {
                unitObject.IsMoving = false;
                unitObject.moveManager.SetWaitMotion();
                yield break;
            }


            //どのボーンを使うかの判定
            bool isAttackAction = false;
            // A normal attack always uses the attack animation. A skill or leader skill uses it
            // only when its AttackCount is above 0, and otherwise plays the effect animation.
            if (uskill == null && leaderSkill == null)
            {
                isAttackAction = true;
            }
            else if (uskill != null && uskill.Skill.AttackCount > 0)
            {
                isAttackAction = true;
            }
            else if (leaderSkill != null && leaderSkill.AttackCount > 0)
            {
                isAttackAction = true;
            }
            else
            {
                isAttackAction = false;
            }

            float skillActionWaitTime = 0f;
            // Dead units, which only reach here as leader skill dummies, skip the skill display
            // and cut-in and just wait 1.2 s.
            if (!unitStatus.IsDead)
            {
                if (uskill != null || leaderSkill != null)
                {
                    // スキル情報を表示 スキル、リーダースキル
                    yield return Quest.StartCoroutine(Quest.ShowUnitSpecialAction(unitStatus));

                    yield return new WaitForSeconds(0.6f);
                }

                // スキル演出が重なる場合は、重なっている演出が終了後に状態変更する
                while (IsNextCutinWait)
                {
                    // Holds this action while another skill's cut-in is closing or while queued
                    // units wait for one.
                    yield return null;
                }

                // スキル演出
                if (unitStatus.IsPlayerUnit && uskill != null)
                {
                    // Each new player skill action restarts the count. If it is the only one, it
                    // reaches 1 below and shows the cut-in itself.
                    ActionWaitUnitCount = 0;
                    if (Quest.go_SkillCutin != null)
                    {
                        SkillCutin skillCut = Quest.go_SkillCutin.GetComponent<SkillCutin>();
                        // When exactly one unit is already listed in the open cut-in, the cut-in
                        // text is refreshed for the joining unit.
                        if (Quest.SkillCutinUnitStatuses.Count == 1)
                        {
                            skillCut.ChangeTextSkillUnits();
                        }
                        //フリックで終了指示が出た時
                        if (skillCut.IsSkillCutinDestroy || skillCut.IsSingleCutin)
                        {
                            // If the open cut-in is closing or shows a single unit, later actions
                            // are blocked until it is gone rather than joining it.
                            IsNextCutinWait = true;
                            while (Quest.go_SkillCutin != null)
                            {
                                yield return null;
                            }
                        }
                    }

                    // Units are still queued but no cut-in is up yet, so this action waits and
                    // holds IsNextCutinWait so that others wait too.
                    while (Quest.SkillCutinUnitStatuses.Count != 0 
                        && Quest.go_SkillCutin == null)
                    {
                        if (!IsNextCutinWait)
                        {
                            IsNextCutinWait = true;
                        }
                        yield return null;
                    }

                    ActionWaitUnitCount++;

                    // Only the first action to claim a slot while no cut-in is shown opens one.
                    // Later actions just add themselves to the list shown by the open cut-in.
                    if (Quest.go_SkillCutin == null &&  ActionWaitUnitCount == 1)
                    {
                        IsNextCutinWait = false;
                        Quest.SkillCutinUnitStatuses.Add(unitStatus);
                        yield return Quest.StartCoroutine(Quest.ShowSkillCutin(unitStatus, uskill));
                    }
                    else
                    {
                        Quest.SkillCutinUnitStatuses.Add(unitStatus);
                    }

                    // Unless the cut-in is already marked for destruction, the action waits until
                    // it disappears and then pauses 0.05 s before the animation.
                    if (Quest.go_SkillCutin != null)
                    {
                        SkillCutin sc = Quest.go_SkillCutin.GetComponent<SkillCutin>();
                        if (!sc.IsSkillCutinDestroy)
                        {
                            while (Quest.go_SkillCutin != null)
                            {
                                yield return null;
                            }

                            skillActionWaitTime = 0.05f;
                            yield return new WaitForSeconds(skillActionWaitTime);
                        }

                    }
                }

                if (uskill != null || leaderSkill != null)
                {
                    // The skill effect and its 0.6 s pause happen only when background effects are
                    // enabled.
                    if (EnviromentOption.GetInstance().BackEffectActive)
                    {
                        // エフェクトを出す
                        Quest.StartCoroutine(unitObject.showUseSkillEffect());
                        yield return new WaitForSeconds(0.6f);
                    }
                }
            }
            else
            {
                yield return new WaitForSeconds(1.2f);
            }
            

            // Every path past this point reaches endAction, which undoes the targettingCount
            // increment made here.
            beforeAction(unitObject, targetUnitObjects, uskill, leaderSkill, isAttackAction);

            if (isAttackAction)
            {
                unitObject.AttackAnimation(targetUnitObjects, uskill, leaderSkill);

                // The loop count comes from MoveSetting for a normal attack. A leader skill's
                // AttackCount replaces it, and a user skill's replaces both.
                int animationLoopCount = unitObject.MoveSetting.AttackAnimationLoopCount;

                if (leaderSkill != null)
                {
                    animationLoopCount = leaderSkill.AttackCount;
                }

                if (uskill != null)
                {
                    animationLoopCount = uskill.Skill.AttackCount;
                }

                // Each of the loopCount × MoveSetting.AttackCount hits waits for the "attack"
                // state and then calls doAction. With 3 loops of 2, startAction runs once and
                // doAction six times, which equals the actionCount that doAction divides damage
                // by.
                for (int i = 0; i < animationLoopCount; i++)
                {
                    for (int j = 0; j < unitObject.MoveSetting.AttackCount; j++)
                    {
                        if(i == 0 && j == 0)
                        {
                            // start
                            while (unitObject.AttackingState != "start")
                                yield return null;
                                
                            startAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                            yield return null;
                        }

                        // hit
                        while (unitObject.AttackingState != "attack")
                            yield return null;
                        
                        doAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                        yield return null;
                    }
                }

                // end
                while (unitObject.AttackingState != "end")
                    yield return null;

                endAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;
            }
            else
            {
                // エフェクトを出してエフェクトアニメーションを出しておく
                unitObject.EffectAnimation(targetUnitObjects, uskill, leaderSkill);
                // start
                while (unitObject.AttackingState != "start")
                    yield return null;
 
                startAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;

                // hit
                while (unitObject.AttackingState != "effect")
                    yield return null;
 
                doAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;

                // end
                while (unitObject.AttackingState != "end")
                    yield return null;

                endAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;
            }

            // 移動中は待機
            while(unitObject.IsMoving)
                yield return null;
        }

        /// <summary>
        /// Raises targettingCount on every target. endAction lowers it again, so overrides must
        /// keep the pair matched.
        /// </summary>
        public virtual void beforeAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, bool isAttackAction)
        {
            // ターゲットにされているカウント
            for (int i = 0; i < targetUnitObjects.Count; i++)
            {
                targetUnitObjects[i].Structure.targettingCount++;
            }
        }

        /// <summary>
        /// Picks the effect for the action: the normal attack effect, the skill effect, or the
        /// leader skill effect for the one non-dummy leader actor. Dummy leader actors get none.
        /// </summary>
        public virtual void startAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance();
            BattleEffectStructure effectStructure = null;
            if (uskill == null && leaderSkill == null)
            {
                // 通常攻撃
                unitObject.playAttackVoice();
                effectStructure = effectManager.GetNormalAttackEffect(unitObject.Structure);
            }
            else if (uskill != null)
            {
                // スキル攻撃
                unitObject.playAttackVoice();
                effectStructure = effectManager.GetSkillEffect(uskill);
            }
            else if (leaderSkill != null && !unitObject.IsDammyAction )
            {
                // リーダースキル使用
                effectStructure = effectManager.GetLeaderCardSkillEffect(leaderSkill);
            }

            if (effectStructure != null)
            {
                if (!string.IsNullOrEmpty(effectStructure.SoundEffect))
                {
                    SoundManager.Instance.PlaySE(effectStructure.SoundEffect);
                }

                // A "local" effect is spawned at each target. "partial" and other types spawn once
                // for the side of the first target, which exists because ProcessAction exits on an
                // empty list.
                if (effectStructure.EffectType == "local")
                {
                    for (int i = 0; i < targetUnitObjects.Count; i++)
                    {
                        Quest.StartCoroutine(Quest.GenerateEffectNearUnit(effectStructure, targetUnitObjects[i]));
                    }
                }
                else if (effectStructure.EffectType == "partial")
                {
                    Quest.StartCoroutine(Quest.GeneratePartialEffect(effectStructure, targetUnitObjects[0].Structure.IsPlayerUnit));
                }
                else
                {
                    Quest.StartCoroutine(Quest.GenerateGlobalEffect(effectStructure, targetUnitObjects[0].Structure.IsPlayerUnit));
                }
            }
        }

        /// <summary>
        /// Applies the action's battle actions to every target and handles a scripted block. Damage
        /// is set from NextDamages, split evenly over the hits of the animation.
        /// </summary>
        public virtual void doAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            // アクションエフェクトを作成
            List<BattleActionBase> actions = null;
            if (uskill == null && leaderSkill == null)
            {
                actions = BattleActionBase.GetNormalAttackActions(unitObject.Structure);
            }
            else if (uskill != null)
            {
                actions = uskill.Skill.GetActions();
            }
            else if (leaderSkill != null)
            {
                actions = leaderSkill.GetActions(LeaderSkillGameScore);
            }

            if (actions == null)
                return;

            // 一回のアクションでかかる回数を算出
            int actionCount = unitObject.MoveSetting.AttackCount * unitObject.MoveSetting.AttackAnimationLoopCount;
            if (uskill != null)
            {
                actionCount = unitObject.MoveSetting.AttackCount * uskill.Skill.AttackCount;
            }
            if (leaderSkill != null)
            {
                actionCount = unitObject.MoveSetting.AttackCount * leaderSkill.AttackCount;
            }

            for (int n = 0; n < actions.Count; n++)
            {
                if (uskill != null)
                {
                    // Only user skills carry a level factor. Leader and normal actions keep
                    // whatever factorPlus they already had.
                    actions[n].factorPlus = uskill.CurrentLevelFactor;
                }

                actions[n].ActionCount = actionCount;
            }


            UnitStatus atSt = unitObject.Structure;
            for (int i = 0; i < targetUnitObjects.Count; i++)
            {
                UnitObject targetObject = targetUnitObjects[i];

                for (int j = 0; j < actions.Count; j++)
                {
                    // NextDamages is indexed by the target's place in the list, so target 0 takes
                    // NextDamages[0]. With 600 and an actionCount of 6, each hit deals a fixed
                    // 100, for 600 over the action.
                    actions[j].fixedDamageRate = NextDamages[i] / actionCount;
                }


                // The spark flag is set on the target before ProcessAction so the battle logic can
                // read it for this hit.
                targetObject.Structure.IsSparked = targetObject.Structure.IsSparkAttack(unitObject.Structure);

                List<ActionLog> actionLogs = Quest.battle.ProcessAction(atSt, targetObject.Structure, actions);


                   
                // NextBlocked is consumed by the first target processed, so only one target is
                // shown as blocking per setting.
                if (NextBlocked)
                {
                    // ブロックしたときの処理
                    NextBlocked = false;

                    UnitStatus status = targetObject.Structure;
                    status.attackedCount++;

                    BlockingCombo blockingCombo = Quest.go_BlockingCombo.GetComponent<BlockingCombo>();
                    Quest.battle.currentBlockComboCount++;
                    // The block combo never goes above maxBlockComboCount.
                    if (Quest.battle.currentBlockComboCount > Quest.battle.maxBlockComboCount)
                    {
                        Quest.battle.currentBlockComboCount = Quest.battle.maxBlockComboCount;
                    }
                            
                    Quest.StartCoroutine(blockingCombo.UpdateComboText(true, Quest.battle.currentBlockComboCount));
                    Quest.StartCoroutine(targetObject.showBlockPerfectText());


                    MainButtonObject mainButtonObject = Quest.GetMainButtonObject(status);
                    Quest.StartCoroutine(mainButtonObject.ShowBlockingAnimation());

                    Quest.StartCoroutine(targetObject.showBlockShild());

                    // A block feeds the leader skill gauge by UpdateGaugeValue, which is 0 unless
                    // set.
                    Quest.battle.UpdateLeaderSkillGauge(UpdateGaugeValue);

                    status.blockedCount++;
                }
                   
                targetObject.Structure.AfterAttacked(actionLogs, unitObject.Structure);
            }
        }

        /// <summary>
        /// Releases the unit for IsEnd and undoes beforeAction's targettingCount increment on the
        /// same target list.
        /// </summary>
        public virtual void endAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            unitObject.IsMoving = false;

            // ターゲットにされているカウント
            for (int i = 0; i < targetUnitObjects.Count; i++)
            {
                targetUnitObjects[i].Structure.targettingCount--;
            }
        }



        /// <summary>
        /// Reacts to each "attack" log of a hit with the attacker's sound. Outside step
        /// "QuestBattle01" it also drops a reward when IsEnemyAttack is false, and shows critical
        /// and spark texts.
        /// </summary>
        public void OnEnemyAttacked(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
        {
            UnitObject attackerUnitObject = Quest.GetUnitObject(attackerUnitStatus);
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);

            for (int i = 0; i < actionLogs.Count; i++)
            {
                if (actionLogs[i].LogType == "attack")
                {
                    attackerUnitObject.playAttackSE();

                    if (TutorialV2Controller.Instance.CurrentStep.StepName != "QuestBattle01")
                    {
                        if (!IsEnemyAttack)
                        {
                            //ドロップアイテム
                            DroppedObjectStructure droppedObject = Quest.battle.GetAttackReward(unitStatus, actionLogs[i]);
                            if (droppedObject != null)
                            {
                                Quest.AppearDroppedObject(droppedObject, unitObject, actionLogs[i]);
                            }
                        }

                        if (actionLogs[i].IsCritical)
                        {
                            Quest.StartCoroutine(unitObject.showCriticalText());
                        }
                        if (actionLogs[i].IsSparked)
                        {
                            Quest.StartCoroutine(unitObject.showSparkText());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reselects a target after a death and spawns the loot. Once the tutorial is finished, a
        /// secret box wins over a card and the first one found returns early. Otherwise, or when
        /// neither drops, the treasure box is tried.
        /// </summary>
        public void OnEnemyDead(UnitStatus unitStatus)
        {
            Quest.battle.InitTargetEnemy();
            Quest.InvokeChangeTargetEnemy(false);

            if (Quest.user.St.EndTutorial) { 
                // シークレットボックス
                int treasureBoxRank = Quest.battle.GetSecretBox(unitStatus);
                if (treasureBoxRank != -1)
                {
                    GameObject unitGo = Quest.GetUnitGo(unitStatus);
                    Quest.AppearDroppedSecretTreasureBox(treasureBoxRank, unitGo.transform);
                    return;
                }

                UserCardStructure card = Quest.battle.GetRandomCard(unitStatus);
                if (card != null)
                {
                    GameObject unitGo = Quest.GetUnitGo(unitStatus);
                    Quest.AppearDroppedCard(card, unitGo.transform);
                    return;
                }
            }

            // チュートリアル用
            QuestBattleRewardStructure treasureBox = Quest.battle.GetTreasureBox(unitStatus);
            if (treasureBox != null)
            {
                GameObject unitGo = Quest.GetUnitGo(unitStatus);
                Quest.AppearDroppedTreasureBox(treasureBox, unitGo.transform, unitStatus.deckPosition);
            }
        }

        /// <summary>
        ///　オートにするときの処理
        /// </summary>
        /// <param name="currentState">Current state.</param>
        public virtual void onToggleAutoBattle(bool currentState)
        {
            // オートに変更する場合は、次のステートに行くフラグを立てます。
            if (currentState)
            {
                changeToAuto = true;
            }
        }


        /// <summary>
        /// The checks run in a fixed order. The force-stop flag, the turn title, enemies about to
        /// die, moving units and special actions each block the end. After those, CanEnd, auto
        /// mode, every enemy dead or every own unit done ends the state.
        /// </summary>
        public override bool IsEnd()
        {
            // 強制停止フラグがtrueなら状態遷移しない
            if (ForceStopChangeState)
            {
                return false;
            }

            // ターン表示の演出中は抜けない
            if (Quest.go_TurnTitle != null)
            {
                return false;
            }

            // 死亡予定の敵がいたら抜けない
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                if (Quest.battle.EnemyUnitStatuses[i].IsWillDead)
                    return false;
            }

            // 全てのアクションが終わってたら抜ける
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitObject unitObject = Quest.GetUnitObject(Quest.battle.OwnUnitStatuses[i]);
                if (unitObject.IsMoving)
                    return false;
            }

            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                if (Quest.battle.OwnUnitStatuses[i].IsSpecialAction)
                {
                    return false;
                }
            }

            if (CanEnd)
            {
                return true;       
            }


            if (changeToAuto)
            {
                return true;
            }

            if (Quest.battle.AllEnemyDead())
            {
                return true;
            }

            if (Quest.battle.AllOwnEndAction())
            {
                return true;
            }
         
            return false;
        }

        /// <summary>
        /// Undoes Start's wiring so that handlers from this state cannot fire in the next one, then
        /// chooses nextState.
        /// </summary>
        public override void OnEnd()
        {
            Logger.Log("end : TutorialDefaultSceneStateAction");
            Quest.battle.toggleAutoBattleHandler -= onToggleAutoBattle;

            //イベント解除
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus enemyUnitStatus = Quest.battle.EnemyUnitStatuses[i];

                UnitObject unitObject = Quest.GetUnitObject(enemyUnitStatus);
                unitObject.clickHandler -= ToggleShowTargetEnemyIcon;
                enemyUnitStatus.attackedHandler -= OnEnemyAttacked;
                enemyUnitStatus.deadHandler -= OnEnemyDead;
            }


            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!playerUnitStatus.IsActable) //実行不可能なユニット
                    continue;
                // Only actable units had button handlers attached, so the same filter is used
                // here. Their buttons are also disabled.
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.clickHandler -= StartNormalAttack;
                mainButtonObject.flickRightHandler -= StartSkill1;
                mainButtonObject.flickLeftHandler -= StartSkill2;
                mainButtonObject.DisableButton();
            }

            Quest.InvokeHideTargetEnemyIcon();

            Logger.Log("CanEnd: " + CanEnd);
            // プレイヤーフェーズのイベント完了が完了して状態遷移の時はここは通らない
            // ターン表示の演出を行う場合は、「演出アイテムドロップ⇒敵の全滅演出⇒プレイヤーの無効可能状態⇒プレイヤーフェーズのイベント完了」と遷移する
            if (!CanEnd)
            {
                // Pending drops go to gathering first. Otherwise a cleared field moves to the turn
                // update and anything else goes to the enemy attack.
                if (Quest.DroppedObjectCount > 0)
                {
                    nextState = QuestBattleSceneState.GatheringDropItem;
                }
                else if (Quest.battle.AllEnemyDead())
                {
                    nextState = QuestBattleSceneState.UpdateTurn;
                }
                else
                {
                    nextState = QuestBattleSceneState.EnemyAttack;

                }
            }
            else {
                nextState = QuestBattleSceneState.None;
            }
        }


        /// <summary>
        /// Sets or clears the end flag on every own unit, including non-actable ones, which
        /// directly controls AllOwnEndAction in IsEnd.
        /// </summary>
        public void SetEndActions(bool flg)
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                playerUnitStatus.SetEndAction(flg);
            }
        }


        /// <summary>
        /// Unlike the helpers below, this enables the buttons of every own unit, including
        /// non-actable ones.
        /// </summary>
        public void EnableMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus playerUnitStatus = Quest.battle.OwnUnitStatuses[i];
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.EnableButton();
            }
        }

        /// <summary>
        /// Disables the buttons of actable units only.
        /// </summary>
        public void DisableMainButtons()
        {
            foreach (UnitStatus playerUnitStatus in Quest.battle.OwnUnitStatuses)
            {
                if (!playerUnitStatus.IsActable)
                    continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.DisableButton();
            }
        }

        /// <summary>
        /// Used by Start so that the tutorial takes taps only. EnableFlickMainButtons turns flicks
        /// back on.
        /// </summary>
        public void DisableFlickMainButtons()
        {
            foreach (UnitStatus playerUnitStatus in Quest.battle.OwnUnitStatuses)
            {
                if (!playerUnitStatus.IsActable)
                    continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.FlickDisable();
            }
        }

        public void EnableFlickMainButtons()
        {
            foreach (UnitStatus playerUnitStatus in Quest.battle.OwnUnitStatuses)
            {
                if (!playerUnitStatus.IsActable)
                    continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.FlickEnable();
            }
        }

        /// <summary>
        /// Along with the tap input, it clears each actable unit's end flag so that a normal attack
        /// does not already count as the end of its action.
        /// </summary>
        public void EnableClickMainButtons()
        {
            foreach (UnitStatus playerUnitStatus in Quest.battle.OwnUnitStatuses)
            {
                if (!playerUnitStatus.IsActable)
                    continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.EnableClickButton();
                // 通常攻撃もこのステートで終わらないように
                // 通常攻撃で終わった場合 sceneStateのend関数でボタンが反応しなくなる
                playerUnitStatus.IsEndAction = false;
            }
        }

        /// <summary>
        /// Turns off tap input on actable units. Flick input and the end flags are left as they
        /// are.
        /// </summary>
        public void DisableClickMainButtons()
        {
            foreach (UnitStatus playerUnitStatus in Quest.battle.OwnUnitStatuses)
            {
                if (!playerUnitStatus.IsActable)
                    continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(playerUnitStatus);
                mainButtonObject.DisableClickButton();
            }
        }
    }
}
