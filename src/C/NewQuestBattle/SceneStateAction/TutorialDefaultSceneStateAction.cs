/*
 * Runs one player turn of a battle whose behaviour also depends on the current tutorial step.
 * Start hooks click, attacked and dead handlers on enemy units and click/flick handlers on own
 * main buttons. A button press runs PlayerAction, which waits on ProcessAction; ProcessAction
 * polls the unit's AttackingState and calls beforeAction, startAction, doAction and endAction in
 * that order. The public fields are shared state that outside code sets to steer the turn: forced
 * target, scripted per-target damage, blocks, cut-in waits and end flags. IsEnd is polled until
 * every animation and action has settled, then OnEnd unhooks everything and picks the next scene
 * state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.ViewModel;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.Util;
using Models;
using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
    public class TutorialDefaultSceneStateAction : QuestBattleSceneStateActionBase
    {
        /// <summary>
        /// Set only by onToggleAutoBattle(true) and never cleared here. IsEnd ends the turn on it,
        /// and OnEnd goes to AutoUserAttack only if battle.isAutoBattle is also true.
        /// </summary>
        public bool changeToAuto;
        /// <summary>
        /// Number of skill users still queued behind a cut-in. ProcessAction increments it before
        /// showing or queueing a cut-in, and PlayerAction decrements it, floored at 0. Each skill's
        /// PlayerAction then waits until it is 0 and no cut-in object exists, so all queued skills
        /// finish together.
        /// </summary>
        public int ActionWaitUnitCount;
        /// <summary>
        /// While true, every ProcessAction for a living unit stalls at its start. It is set while a
        /// cut-in is on screen or still pending, and cleared just before a new cut-in is shown.
        /// </summary>
        public bool IsNextCutinWait;
        /// <summary>
        /// One-shot target override. It replaces the first computed target of the next action that
        /// has at least one target, then resets to null.
        /// </summary>
        public UnitObject NextTarget;
        /// <summary>
        /// When true, OnEnemyAttacked skips rolling attack drops but still shows critical and spark
        /// texts.
        /// </summary>
        public bool IsEnemyAttack;
        /// <summary>
        /// One-shot flag consumed by doAction on the first target it processes. That hit is then
        /// counted as a block, raising the block combo and the leader gauge.
        /// </summary>
        public bool NextBlocked;
        /// <summary>
        /// Amount added to the leader skill gauge for each hit that NextBlocked turns into a block.
        /// </summary>
        public int UpdateGaugeValue;
        /// <summary>
        /// Scripted damage per target position: entry i is read for the i-th target in doAction.
        /// The list therefore needs at least as many entries as an action can have targets.
        /// </summary>
        public List<double> NextDamages = new List<double> { // ダミー
        0.0F, 0.0F, 0.0F, 0.0F, 0.0F, 0.0F };
        /// <summary>
        /// Passed to leaderSkill.GetActions in doAction. StartLeaderSkill overwrites it with the
        /// caller's score before any leader action runs.
        /// </summary>
        public int LeaderSkillGameScore = 100;

        /// <summary>
        /// While true, IsEnd returns false before any other check, holding the turn open.
        /// </summary>
        public bool ForceStopChangeState;
        /// <summary>
        /// Lets IsEnd finish the turn once nothing is moving. OnEnd then sets nextState to None
        /// instead of picking a battle state.
        /// </summary>
        public bool CanEnd;

        public TutorialDefaultSceneStateAction(NewQuestBattleMain context) : base(context) { }

        /// <summary>
        /// Turn setup coroutine. It optionally plays the turn-start animation, re-enables the menu
        /// buttons and the leader gauge, clears the enemy target, and wires the event handlers that
        /// OnEnd later removes.
        /// </summary>
        public override IEnumerator Start()
        {
            Logger.Log("start : TutorialDefaultSceneStateAction");

            Quest.disableBattleAutoButton();


            // The start animation plays only with background effects on and when the storage key
            // is absent or holds true; a stored false skips it.
            if (Models.EnviromentOption.GetInstance().BackEffectActive)
            {
                object obj = Singleton<G>.Instance.Storage.Get("TutorialV2NoPlayBattleStartAnimation");
                if (obj == null || (bool)obj)
                {
                    bool firstAttack = true;
                    // Yielding here keeps the buttons and handlers below from going live until the
                    // animation has finished.
                    yield return Quest.StartCoroutine(Quest.ShowStartTurnAnimation(firstAttack));
                }
            }

            Quest.StartCoroutine(Quest.disableItemMenuBtn(false));
            Quest.StartCoroutine(Quest.disableGlobalMenuBtn(false));

            // The gauge component is found by child name under the button area and is only enabled
            // when a leader skill can be used this turn.
            if (Quest.battle.CanUseLeaderSkill)
            {
                MagiaBreakGauge gauge = Quest.go_ButtonArea.transform.FindChild("MagiaBreakGauge").gameObject.GetComponent<MagiaBreakGauge>();
                Quest.StartCoroutine(gauge.enableButton());
            }

            // 攻撃対象をリセットしておく
            Quest.battle.InitTargetEnemy();
            // The false flag matches the reset in OnEnemyDead; a player click in
            // ToggleShowTargetEnemyIcon passes true instead.
            Quest.InvokeChangeTargetEnemy(false);

            // Unitのイベントを設定
            foreach (var unitStatus in Quest.battle.EnemyUnitStatuses)
            {
                // Only living, actable enemies get handlers. OnEnd unsubscribes from every enemy,
                // which is harmless for the skipped ones because removing an absent delegate does
                // nothing in C#.
                if (!unitStatus.IsActable || unitStatus.IsDead) continue;

                UnitObject unitObject = Quest.GetUnitObject(unitStatus);
                unitObject.clickHandler += ToggleShowTargetEnemyIcon;

                unitStatus.attackedHandler += OnEnemyAttacked;
                unitStatus.deadHandler += OnEnemyDead;

                // Clears each hooked enemy's expectedDamage so nothing carries over from an
                // earlier turn.
                unitStatus.expectedDamage = 0;

            }

            // Own units hook their main buttons with the same IsActable filter OnEnd uses to
            // unhook them. Immediately afterwards, DisableFlickMainButtons turns flicks off again,
            // so the turn opens with click only, even where SetMainButtonEvents enabled flicks.
            for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                SetMainButtonEvents(unitStatus);
            }

            // main button
            DisableFlickMainButtons();

            // Yields one frame and ends the coroutine; from here the turn is driven by the hooked
            // handlers.
            yield return null;
        }

        /// <summary>
        /// Makes own units react to being hit with the same SE, critical and spark feedback as
        /// enemies. Each call adds another subscription, so calling it twice without
        /// RemoveEnemyAttackedUnitHandler makes OnEnemyAttacked fire twice per hit.
        /// </summary>
        public void SetEnemyAttackedUnitHandler()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable || unitStatus.IsDead) continue;
                unitStatus.attackedHandler += OnEnemyAttacked;
            }
        }

        /// <summary>
        /// Undoes SetEnemyAttackedUnitHandler using the same alive-and-actable filter. A unit that
        /// died or became non-actable in between keeps its subscription.
        /// </summary>
        public void RemoveEnemyAttackedUnitHandler()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable || unitStatus.IsDead) continue;
                unitStatus.attackedHandler -= OnEnemyAttacked;
            }
        }

        /// <summary>
        /// Wires click to a normal attack, right flick to the first skill and left flick to the
        /// second skill. On step "QuestBattle05" the handlers are still attached, but the button
        /// and flick are left in their current state rather than enabled.
        /// </summary>
        public void SetMainButtonEvents(UnitStatus unitStatus)
        {
            MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);

            // main button
            mainButtonObject.clickHandler += StartNormalAttack;
            mainButtonObject.flickRightHandler += StartSkill1;
            mainButtonObject.flickLeftHandler += StartSkill2;

            if (TutorialV2.TutorialV2Controller.Instance.CurrentStep.StepName != "QuestBattle05")
            {
                mainButtonObject.EnableButton();
                mainButtonObject.FlickEnable();
            }
        }

        /// <summary>
        /// Choosing a different enemy (compared by deckPosition) always shows the icon. Clicking
        /// the current target again only flips icon visibility. For example, clicking enemy 2 twice
        /// in a row shows the icon, then hides it, and enemy 2 stays the target both times.
        /// </summary>
        public void ToggleShowTargetEnemyIcon(UnitStatus target)
        {
            UnitStatus currentTarget = Quest.battle.GetTargetEnemy();

            if (currentTarget == null || currentTarget.deckPosition != target.deckPosition)
            {
                Quest.battle.showTargetEnemyIcon = true;
                Quest.battle.SetTargetEnemy(target);
            }
            else
            {
                Quest.battle.showTargetEnemyIcon = (Quest.battle.showTargetEnemyIcon == false);
                Quest.battle.SetTargetEnemy(target);
            }

            Quest.InvokeChangeTargetEnemy(true);

            SoundManager.Instance.PlaySE("SE041");
        }



        // main button

        public void StartNormalAttack(UnitStatus attacker)
        {
            // Marks the unit as acting and disables its button before the coroutine starts, so a
            // second click cannot start another attack. PlayerAction runs without being awaited,
            // and the last action is recorded as (null, null), which means a normal attack.
            attacker.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(attacker);
            mainButtonGo.GetComponent<MainButtonObject>().DisableButton();
            Quest.StartCoroutine(this.PlayerAction(attacker, null, null));
            Quest.battle.SetLastAction(null, null);
        }

        /// <summary>
        /// Returns silently when there is no first skill or it cannot be used, leaving the button
        /// untouched.
        /// </summary>
        public void StartSkill1(UnitStatus actor)
        {

            if (actor.USkills.Count == 0) {
                return;             // ※ skill #0 無し
            }

            UserCardSkillStructure uskill = actor.USkills[0];

            if (actor.CanUseSkill(uskill) == false)
            {
                return;
            }

            actor.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(actor);
            mainButtonGo.GetComponent<MainButtonObject>().DisableButton();
            // The MP cost is 25 per UseMp point; for example, UseMp 2 calls UpdateMp(-50). MP is
            // deducted before the action coroutine starts.
            actor.UpdateMp(-25 * uskill.UseMp);

            Quest.StartCoroutine(this.PlayerAction(actor, uskill, null));
        }

        /// <summary>
        /// Same flow as StartSkill1 for the second skill, except that it also records the skill as
        /// the last action.
        /// </summary>
        public void StartSkill2(UnitStatus actor)
        {

            if (actor.USkills.Count <= 1) {
                return;             // ※ skill #1 無し
            }

            UserCardSkillStructure uskill = actor.USkills[1];

            if (actor.CanUseSkill(uskill) == false)
            {
                return;
            }

            actor.SetStartAction(true);

            GameObject mainButtonGo = Quest.GetMainButtonGo(actor);
            mainButtonGo.GetComponent<MainButtonObject>().DisableButton();
            actor.UpdateMp(-25 * uskill.UseMp);

            Quest.StartCoroutine(this.PlayerAction(actor, uskill, null));
            Quest.battle.SetLastAction(uskill.Skill, null);
        }

        // leader skill
        public void StartLeaderSkill(UnitStatus actor, int gameScore)
        {
            // A unit without a leader skill does nothing. Otherwise the gauge drops by 100, the
            // block combo resets to 0 and the score is stored for doAction before the actions
            // start.
            LeaderCardSkillStructure leaderSkill = actor.ucard.LeaderSkill;

            if (leaderSkill == null) {
                return;
            }
            LeaderSkillGameScore = gameScore;

            Quest.battle.UpdateLeaderSkillGauge(-100);
            Quest.battle.currentBlockComboCount = 0;

            Quest.StartCoroutine(this.StartLeaderSkillActions(actor, leaderSkill));
            Quest.battle.SetLastAction(null, leaderSkill);
        }

        /// <summary>
        /// Launches one PlayerAction per unit on the actor's side, spaced 0.1 s apart, without
        /// awaiting them. Every living unit except the first, and every dead unit, is flagged
        /// IsDammyAction, so startAction plays the leader effect only for the first living unit.
        /// Dead units run the action too; ProcessAction gives them a 1.2 s wait instead of the
        /// intro.
        /// </summary>
        public IEnumerator StartLeaderSkillActions(UnitStatus actor, LeaderCardSkillStructure leaderSkill)
        {
            List<UnitStatus> unitStatuses = Quest.battle.GetAliveUnits(actor.IsPlayerUnit);

            UnitObject unitObject;
            for (int i = 0; i < unitStatuses.Count; i++)
            {
                if (i != 0)
                {
                    unitObject = Quest.GetUnitObject(unitStatuses[i]);
                    unitObject.IsDammyAction = true;
                }

                Quest.StartCoroutine(this.PlayerAction(unitStatuses[i], null, leaderSkill));
                yield return new WaitForSeconds(0.1f);
            }

            List<UnitStatus> deadUnitStatuses = Quest.battle.GetDeadUnits(actor.IsPlayerUnit);
            for (int i = 0; i < deadUnitStatuses.Count; i++)
            {
                unitObject = Quest.GetUnitObject(deadUnitStatuses[i]);
                unitObject.IsDammyAction = true;

                Quest.StartCoroutine(this.PlayerAction(deadUnitStatuses[i], null, leaderSkill));
                yield return new WaitForSeconds(0.1f);
            }

            yield return null;
        }

        /// <summary>
        /// Awaits the full action, then finishes up by kind. Normal attacks and skills set the
        /// unit's end-action flag. Skills additionally leave the cut-in queue and wait until every
        /// queued skill user is done. Leader actions clear IsDammyAction and set end action on
        /// every actable own unit, and each leader PlayerAction repeats this as it finishes.
        /// </summary>
        public IEnumerator PlayerAction(UnitStatus unitStatus, Models.UserCardSkillStructure uskill, Models.LeaderCardSkillStructure leaderSkill)
        {
            yield return Quest.StartCoroutine(this.ProcessAction(unitStatus, uskill, leaderSkill));

            if (leaderSkill == null)
            {
                unitStatus.SetEndAction(true);
            }

            if (uskill != null)
            {
                // Floors the count at 0 so a decrement without a matching increment cannot leave
                // it negative and block the wait below.
                ActionWaitUnitCount--;
                if (ActionWaitUnitCount <= 0)
                {
                    ActionWaitUnitCount = 0;
                }

                Quest.SkillCutinUnitStatuses.Remove(unitStatus);

                // Holds every skill user here until the cut-in object is gone and no other skill
                // is still waiting, before the special-action display is hidden.
                while (Quest.go_SkillCutin != null || ActionWaitUnitCount > 0)
                {
                    yield return null;
                }

                yield return Quest.StartCoroutine(Quest.HideUnitSpecialAction(unitStatus));
            }

            if (leaderSkill != null)
            {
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
        /// Maps a target-select key to unit objects. Exact keys are compared before the prefix
        /// keys; "all" is an exact match, so "all_type…" and "all_op" never fall into it. An
        /// unrecognised key returns an empty list, which makes ProcessAction end the action without
        /// doing anything.
        /// </summary>
        public List<UnitObject> GetTargetUnitObjects(UnitStatus unitStatus, string selectKey)
        {
            bool isPlayerUnit = unitStatus.IsPlayerUnit;

            List<UnitObject> targetUnitObjects = new List<UnitObject>();

            if (selectKey == "self")
            {
                UnitObject targetUnitObject = Quest.GetUnitObject(unitStatus);
                targetUnitObjects.Add(targetUnitObject);
            }
            else if (selectKey == "all")
            {
                bool targetPlayerUnit = isPlayerUnit;
                List<UnitStatus> targets = Quest.battle.GetAliveUnits(targetPlayerUnit);
                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey == "op")
            {
                // targetPlayerUnit is true when the actor is an enemy. In that case
                // GetEnemyAttackTarget picks the player unit to hit; otherwise the player's attack
                // target is taken from the enemy side with the "default" rule.
                bool targetPlayerUnit = (isPlayerUnit == false);
                UnitStatus targetUnitStatus;
                if (targetPlayerUnit)
                {
                    targetUnitStatus = Quest.battle.GetEnemyAttackTarget();
                }
                else
                {
                    targetUnitStatus = Quest.battle.GetAttackTarget(targetPlayerUnit, "default");
                }

                // When no single opponent is found, the list stays empty.
                if (targetUnitStatus != null)
                {
                    UnitObject targetUnitObject = Quest.GetUnitObject(targetUnitStatus);
                    targetUnitObjects.Add(targetUnitObject);
                }
            }
            else if (selectKey == "all_op")
            {
                bool targetPlayerUnit = (isPlayerUnit == false);
                List<UnitStatus> targets = Quest.battle.GetAliveUnits(targetPlayerUnit);
                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey.StartsWith("all_type"))
            {
                bool targetPlayerUnit = isPlayerUnit;
                // The wanted type ids are parsed from the key's suffix. Each living ally whose
                // card type id is in that list is kept, in the original order.
                List<string> typeIds = BattleOperationManager.ExtractTypeIds(selectKey);
                List<UnitStatus> filteredTargets = new List<UnitStatus>();

                List<UnitStatus> targets = Quest.battle.GetAliveUnits(targetPlayerUnit);
                for (int i = 0; i < targets.Count; i ++) {
                    string typeId = targets[i].ucard.Card.Type.Id;
                    if (typeIds.Contains(typeId)) {
                        filteredTargets.Add(targets[i]);
                    }
                }

                targetUnitObjects = Quest.GetUnitObjects(filteredTargets);
            }
            else if (selectKey.StartsWith("random2_op"))
            {
                bool targetPlayerUnit = (isPlayerUnit == false);
                // The random2/3/4 keys take 2, 3 or 4 consecutive living opponents from a random
                // start; see GetSampleUnitStatuses.
                List<UnitStatus> targets = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(targetPlayerUnit), 2);
                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey.StartsWith("random3_op"))
            {
                bool targetPlayerUnit = (isPlayerUnit == false);
                List<UnitStatus> targets = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(targetPlayerUnit), 3);
                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey.StartsWith("random4_op"))
            {
                bool targetPlayerUnit = (isPlayerUnit == false);
                List<UnitStatus> targets = GetSampleUnitStatuses(Quest.battle.GetAliveUnits(targetPlayerUnit), 4);
                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey == "whole_field")
            {
                // Own living units come first, then enemy living units.
                List<UnitStatus> targets = Quest.battle.GetAliveUnits(true);
                targets.AddRange(Quest.battle.GetAliveUnits(false));

                targetUnitObjects = Quest.GetUnitObjects(targets);
            }
            else if (selectKey.StartsWith("whole_type"))
            {
                // Same type filter as "all_type", but applied to both sides and with the ids
                // parsed by ExtractWholeTypeIds.
                List<string> typeIds = BattleOperationManager.ExtractWholeTypeIds(selectKey);
                List<UnitStatus> targets = Quest.battle.GetAliveUnits(true);
                targets.AddRange(Quest.battle.GetAliveUnits(false));
                List<UnitStatus> filteredTargets = new List<UnitStatus>();

                for (int i = 0; i < targets.Count; i++) {
                    string typeId = targets[i].ucard.Card.Type.Id;
                    if (typeIds.Contains(typeId)) {
                        filteredTargets.Add(targets[i]);
                    }
                }

                targetUnitObjects = Quest.GetUnitObjects(filteredTargets);
            }

            return targetUnitObjects;
        }

        /// <summary>
        /// Takes up to sampleNum consecutive entries starting at the index from RND.Next(0,
        /// targets.Count) and wraps past the end. With 5 targets, start 3 and sampleNum 4, it picks
        /// indices 3, 4, 0 and 1. Iterations with i at or beyond the count are skipped, so 2
        /// targets and sampleNum 3 yield 2 entries with no repeats. Because i stays below the
        /// count, one wrap subtraction is always enough. An empty list gives an empty result.
        /// </summary>
        public List<UnitStatus> GetSampleUnitStatuses(List<UnitStatus> targets, int sampleNum)
        {
            List<UnitStatus> sampledTargets = new List<UnitStatus>();

            int randomIndex = Singleton<G>.Instance.RND.Next (0, targets.Count);
            for (int i = 0; i < sampleNum; i++)
            {
                if (i >= targets.Count)
                {
                    continue;
                }

                if (randomIndex + i >= targets.Count)
                {
                    int index = (randomIndex + i) - targets.Count;
                    sampledTargets.Add(targets[index]);
                }
                else
                {
                    int index = (randomIndex + i);
                    sampledTargets.Add(targets[index]);
                }
            }

            return sampledTargets;
        }

        public IEnumerator ProcessAction(UnitStatus unitStatus, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            Logger.Log("ProcessAction!!!");
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);
            // IsMoving stays true until endAction or the no-target exit clears it. IsEnd refuses
            // to end the turn while any own unit is moving.
            unitObject.IsMoving = true;

            // Normal attacks use "op". If a skill and a leader skill were both passed, the leader
            // skill's key wins.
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

            if (NextTarget != null && targetUnitObjects.Count > 0) {
                targetUnitObjects[0] = NextTarget;
                NextTarget = null;
            }

            // With no targets, the unit is returned to its wait motion and the coroutine exits
            // before beforeAction. targettingCount is therefore left untouched, and PlayerAction
            // still runs its end-action steps.
            if (targetUnitObjects.Count <= 0) 
            {
                unitObject.IsMoving = false;
                unitObject.moveManager.SetWaitMotion(false);
                yield break;
            }

            // A normal attack always animates as an attack. A skill or leader skill does so only
            // when its AttackCount is above 0; otherwise it uses the effect animation path below.
            bool isAttackAction = false;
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

            // start
            if (!unitStatus.IsDead)
            {
                // Skill and leader actions first show the unit's special-action display plus 0.6 s
                // before any cut-in handling.
                if (uskill != null || leaderSkill != null)
                {
                    yield return Quest.StartCoroutine(Quest.ShowUnitSpecialAction(unitStatus));
                    yield return new WaitForSeconds(0.6f);
                }

                // Waits while a cut-in is pending from another unit so that actions do not start
                // under it.
                while (IsNextCutinWait) {
                    yield return null;
                }

                // Only player skills go through the cut-in queue. ActionWaitUnitCount is reset to
                // 0 here, then raised to 1 below for this unit.
                if (unitStatus.IsPlayerUnit && uskill != null)
                {
                    ActionWaitUnitCount = 0;

                    // If a cut-in is already up and listing exactly one unit, its text is switched
                    // to the multi-unit form. A cut-in that is being destroyed or shows a single
                    // unit cannot take more, so this unit waits for it to disappear.
                    if (Quest.go_SkillCutin != null)
                    {
                        SkillCutin skillCutin = Quest.go_SkillCutin.GetComponent<SkillCutin>();
                        if (Quest.SkillCutinUnitStatuses.Count == 1) {
                            skillCutin.ChangeTextSkillUnits();
                        }

                        if (skillCutin.IsSkillCutinDestroy || skillCutin.IsSingleCutin)
                        {
                            IsNextCutinWait = true;
                            while (Quest.go_SkillCutin != null)
                            {
                                yield return null;
                            }
                        }
                    }

                    // Covers the gap in which units are queued but the cut-in object does not
                    // exist yet, holding IsNextCutinWait on so that other actions stall too.
                    while (Quest.SkillCutinUnitStatuses.Count != 0 && Quest.go_SkillCutin == null)
                    {
                        if (IsNextCutinWait == false)
                        {
                            IsNextCutinWait = true;
                        }

                        yield return null;
                    }

                    ActionWaitUnitCount++;

                    // The first unit to arrive with no cut-in on screen shows the cut-in itself.
                    // Later units only join SkillCutinUnitStatuses and are presented by the
                    // existing cut-in.
                    if (Quest.go_SkillCutin == null && ActionWaitUnitCount == 1)
                    {
                        IsNextCutinWait = false;
                        Quest.SkillCutinUnitStatuses.Add(unitStatus);
                        yield return Quest.StartCoroutine(Quest.ShowSkillCutin(unitStatus, uskill));
                    }
                    else
                    {
                        Quest.SkillCutinUnitStatuses.Add(unitStatus);
                    }

                    // If the cut-in is still alive and not being destroyed, the unit waits for it
                    // to close, plus 0.05 s, before playing its own effect.
                    if (Quest.go_SkillCutin != null)
                    {
                        SkillCutin skillCutin = Quest.go_SkillCutin.GetComponent<SkillCutin>();
                        if (skillCutin.IsSkillCutinDestroy == false)
                        {
                            while (Quest.go_SkillCutin != null)
                            {
                                yield return null;
                            }

                            float skillActionWaitTime = 0.05f;
                            yield return new WaitForSeconds(skillActionWaitTime);
                        }

                    }
                }

                // The use-skill effect and its 0.6 s pause are skipped entirely when background
                // effects are off.
                if (uskill != null || leaderSkill != null)
                {
                    if (Models.EnviromentOption.GetInstance().BackEffectActive)
                    {
                        Quest.StartCoroutine(unitObject.showUseSkillEffect());
                        yield return new WaitForSeconds(0.6f);
                    }
                }

            }
            else
            {
                // Dead units, which only reach this point through leader skills, skip the intro
                // and wait 1.2 s instead.
                yield return new WaitForSeconds(1.2f);
            }

            // attack
            beforeAction(unitObject, targetUnitObjects, uskill, leaderSkill, isAttackAction);

            // The loop count defaults to the unit's own AttackAnimationLoopCount and is replaced
            // by the leader skill's or skill's AttackCount. doAction runs once per hit: for
            // example, 2 loops × AttackCount 3 gives 6 calls. startAction runs only once, before
            // the very first hit.
            if (isAttackAction)
            {
                int animationLoopCount = unitObject.AttackAnimationLoopCount;
                if (leaderSkill != null)
                {
                    animationLoopCount = (int)leaderSkill.AttackCount;
                }
                if (uskill != null)
                {
                    animationLoopCount = (int)uskill.Skill.AttackCount;
                }

                unitObject.AttackAnimation(targetUnitObjects, uskill, leaderSkill, animationLoopCount);
                int attackCount = unitObject.AttackCount;
                for (int j = 0; j < animationLoopCount; j++)
                {
                    for (int i = 0; i < attackCount; i++)
                    {
                        if (j == 0 && i == 0)
                        {
                            while (unitObject.AttackingState != "start")
                            {
                                yield return null;
                            }

                            // start action
                            startAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                            // Each step yields a frame before polling AttackingState again;
                            // without it, the next check would run in the same frame against the
                            // same state.
                            yield return null;
                        }

                        while (unitObject.AttackingState != "attack")
                        {
                            yield return null;
                        }

                        // attack
                        doAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                        yield return null;
                    }
                }

                while (unitObject.AttackingState != "end")
                {
                    yield return null;
                }

                // end attack
                endAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;
            }
            else
            {
                // Non-attack skills follow a single start → effect → end sequence, so startAction
                // and doAction each run exactly once.
                unitObject.EffectAnimation(targetUnitObjects, uskill, leaderSkill);

                while (unitObject.AttackingState != "start")
                {
                    yield return null;
                }

                // start action
                startAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;

                while (unitObject.AttackingState != "effect")
                {
                    yield return null;
                }

                // attack
                doAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;

                while (unitObject.AttackingState != "end")
                {
                    yield return null;
                }

                // end attack
                endAction(unitObject, targetUnitObjects, uskill, leaderSkill);
                yield return null;
            }

            // endAction has already cleared IsMoving on both paths, so this normally passes at
            // once. It only holds if something sets IsMoving again before the end.
            while (unitObject.IsMoving)
            {
                yield return null;
            }

        }

        /// <summary>
        /// Raises targettingCount on every target. endAction lowers it again, so the pair keeps the
        /// count balanced across one action; the no-target exit skips both.
        /// </summary>
        public virtual void beforeAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, bool isAttackAction)
        {
            Logger.Log("before action");

            for (var i = 0; i < targetUnitObjects.Count; i++)
            {
                targetUnitObjects[i].Structure.targettingCount++;
            }

        }

        /// <summary>
        /// Chooses the effect by action kind. Normal attacks and skills also play the attack voice.
        /// A leader skill plays its effect only for the unit not flagged IsDammyAction, so one
        /// leader activation shows one effect. Indexing targetUnitObjects[0] relies on
        /// ProcessAction already having exited when there are no targets.
        /// </summary>
        public virtual void startAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            Logger.Log("start action");
            QuestBattleEffectManager effectManager = QuestBattleEffectManager.GetInstance();

            BattleEffectStructure battleEffect = null;
            if (uskill == null && leaderSkill == null)
            {
                unitObject.playAttackVoice();
                battleEffect = effectManager.GetNormalAttackEffect(unitObject.Structure);
            }
            else if (uskill != null)
            {
                unitObject.playAttackVoice();
                battleEffect = effectManager.GetSkillEffect(uskill);
            }
            else if (leaderSkill != null && !unitObject.IsDammyAction)
            {
                battleEffect = effectManager.GetLeaderCardSkillEffect(leaderSkill);
            }

            if (battleEffect != null)
            {
                if (!String.IsNullOrEmpty(battleEffect.SoundEffect))
                {
                    SoundManager.Instance.PlaySE(battleEffect.SoundEffect);
                }

                // "local" spawns one effect at each target. Any other type spawns a single effect,
                // and the side it appears on comes from the first target.
                if (battleEffect.EffectType == "local")
                {
                    for (var i = 0; i < targetUnitObjects.Count; i++)
                    {
                        Quest.StartCoroutine(Quest.GenerateEffectNearUnit(battleEffect, targetUnitObjects[i]));
                    }
                }
                else if (battleEffect.EffectType == "partial")
                {
                    Quest.StartCoroutine(Quest.GeneratePartialEffect(battleEffect, targetUnitObjects[0].Structure.IsPlayerUnit));
                }
                else
                {
                    Quest.StartCoroutine(Quest.GenerateGlobalEffect(battleEffect, targetUnitObjects[0].Structure.IsPlayerUnit));
                }
            }
        }

        /// <summary>
        /// Runs one hit of the action against every target. Skills have their level factor applied
        /// to each action. actionCount is how many hits the action is expected to take: AttackCount
        /// × AttackAnimationLoopCount for a normal attack, or MoveSetting.AttackCount × the skill
        /// or leader AttackCount. For example, 3 × 2 gives 6.
        /// </summary>
        public virtual void doAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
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

            // Nothing happens for this hit when no action list is available.
            if (actions == null)
            {
                return;
            }

            int actionCount = unitObject.AttackCount * unitObject.AttackAnimationLoopCount;
            if (uskill != null)
            {
                actionCount = (unitObject.MoveSetting.AttackCount * (int)uskill.Skill.AttackCount);
            }
            if (leaderSkill != null)
            {
                actionCount = (unitObject.MoveSetting.AttackCount * (int)leaderSkill.AttackCount);
            }

            for (var i = 0; i < actions.Count; i++)
            {
                if (uskill != null)
                {
                    actions[i].factorPlus = uskill.CurrentLevelFactor;
                }

                actions[i].ActionCount = actionCount;
            }

            UnitStatus attacker = unitObject.Structure;
            for (var i = 0; i < targetUnitObjects.Count; i++)
            {
                UnitObject targetUnitObject = targetUnitObjects[i];
                for (var j = 0; j < actions.Count; j++)
                {
                    // The shared action objects are re-stamped before each target's ProcessAction,
                    // so every target gets its own rate, NextDamages[i] / actionCount. For a
                    // normal attack, ProcessAction calls doAction the same AttackCount ×
                    // AttackAnimationLoopCount times, so the rates add up to NextDamages[i]. For
                    // example, 300 over 6 hits is 50 per hit.
                    actions[j].fixedDamageRate = (NextDamages[i] / actionCount);
                }

                // The spark flag is computed before battle.ProcessAction runs, so that call and
                // its action logs can see it.
                targetUnitObject.Structure.IsSparked = targetUnitObject.Structure.IsSparkAttack(unitObject.Structure);
                List<ActionLog> actionLogs = Quest.battle.ProcessAction(attacker, targetUnitObject.Structure, actions);

                Logger.Log("this.NextBlocked: " + NextBlocked);
                if (NextBlocked)
                {
                    NextBlocked = false;

                    var blockingUnitStatus = targetUnitObject.Structure;
                    blockingUnitStatus.attackedCount++;

                    // The combo count is clamped at maxBlockComboCount. With a maximum of 5, a
                    // sixth consecutive block stays at 5.
                    Quest.battle.currentBlockComboCount++;
                    if (Quest.battle.currentBlockComboCount > Quest.battle.maxBlockComboCount)
                    {
                        Quest.battle.currentBlockComboCount = Quest.battle.maxBlockComboCount;
                    }

                    BlockingCombo blockingCombo = Quest.go_BlockingCombo.GetComponent<BlockingCombo>();
                    Quest.StartCoroutine(blockingCombo.UpdateComboText(true, Quest.battle.currentBlockComboCount));
                    Quest.StartCoroutine(targetUnitObject.showBlockPerfectText());

                    MainButtonObject mainButtonObject = Quest.GetMainButtonObject(blockingUnitStatus);
                    Quest.StartCoroutine(mainButtonObject.ShowBlockingAnimation());
                    Quest.StartCoroutine(targetUnitObject.showBlockShild());

                    Quest.battle.UpdateLeaderSkillGauge(UpdateGaugeValue);
                    blockingUnitStatus.blockedCount++;
                }

                targetUnitObject.Structure.AfterAttacked(actionLogs, unitObject.Structure);
            }
        }

        /// <summary>
        /// Clears IsMoving and balances the targettingCount raised in beforeAction.
        /// </summary>
        public virtual void endAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            Logger.Log("end attack");

            unitObject.IsMoving = false;
            for (var i = 0; i < targetUnitObjects.Count; i++)
            {
                targetUnitObjects[i].Structure.targettingCount--;
            }
        }

        /// <summary>
        /// Every "attack" log entry plays the attacker's SE. Except on step "QuestBattle01", each
        /// entry also rolls a drop (unless IsEnemyAttack is set) and shows critical or spark text
        /// as flagged on the log.
        /// </summary>
        public void OnEnemyAttacked(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
        {
            Logger.Log("EnemyIsAttacked");
            UnitObject attackerObject = Quest.GetUnitObject(attackerUnitStatus);
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);

            for (var i = 0; i < actionLogs.Count; i++)
            {
                if (actionLogs[i].LogType == "attack")
                {
                    attackerObject.playAttackSE();

                    if (TutorialV2.TutorialV2Controller.Instance.CurrentStep.StepName != "QuestBattle01") {
                        if (!IsEnemyAttack)
                        {
                            DroppedObjectStructure drop = Quest.battle.GetAttackReward(unitStatus, actionLogs[i]);
                            if (drop != null)
                            {
                                Quest.AppearDroppedObject(drop, unitObject, actionLogs[i]);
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
        /// Clears the target, since the dead enemy may have been the current one.
        /// </summary>
        public void OnEnemyDead(UnitStatus unitStatus)
        {
            Logger.Log("EnemyIsDead");

            Quest.battle.InitTargetEnemy();
            Quest.InvokeChangeTargetEnemy(false);

            // ※ チュートリアル以降・・??
            if (Quest.user.St.EndTutorial)
            {
                int boxId = Quest.battle.GetSecretBox(unitStatus);
                if (boxId != -1)
                {
                    GameObject go = Quest.GetUnitGo(unitStatus);
                    Quest.AppearDroppedSecretTreasureBox(boxId, go.transform);
                    return;
                }

                UserCardStructure randomCard = Quest.battle.GetRandomCard(unitStatus);
                if (randomCard != null)
                {
                    GameObject go = Quest.GetUnitGo(unitStatus);
                    Quest.AppearDroppedCard(randomCard, go.transform);
                    return;
                }

                EnemyCardStructure enemyCard = Quest.battle.GetTreasureBoxEnemy(unitStatus);
                if (enemyCard != null)
                {
                    GameObject go = Quest.GetUnitGo(unitStatus);
                    Quest.AppearDroppedTreasureBoxEnemy(enemyCard, go.transform, unitStatus.deckPosition);
                    return;
                }
            }

            QuestBattleRewardStructure reward = Quest.battle.GetTreasureBox(unitStatus); 
            if (reward != null) 
            {
                GameObject go = Quest.GetUnitGo (unitStatus);
                Quest.AppearDroppedTreasureBox (reward, go.transform, unitStatus.deckPosition);
            }
        }

        /// <summary>
        /// Only switching auto on is recorded. A later false does not clear changeToAuto.
        /// </summary>
        public virtual void onToggleAutoBattle(bool currentState)
        {
            if (currentState)
            {
                changeToAuto = true;
            }

        }

        /// <summary>
        /// Busy checks come first, so the turn never ends while forced open, while the turn title
        /// remains, while an enemy is about to die, or while an own unit is moving or in a special
        /// action. After that, any one of CanEnd, changeToAuto, all enemies dead or all own units
        /// done ends the turn.
        /// </summary>
        public override bool IsEnd()
        {
            if (ForceStopChangeState) {
                return false;
            }

            if (Quest.go_TurnTitle != null) {  // Turnのアニメーション、表示が残ってる(気にはしないかも) 
                return false;
            }

            // 倒される予定の敵がいる
            for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                if (Quest.battle.EnemyUnitStatuses[i].IsWillDead)
                {
                    return false;
                }
            }

            // UnitObjectがActionを終えていない
            for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitObject unitObject = Quest.GetUnitObject(Quest.battle.OwnUnitStatuses[i]);
                if (unitObject.IsMoving)
                {
                    return false;
                }
            }

            for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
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
        /// Unhooks every enemy and own-unit handler and disables the buttons of actable units so no
        /// input reaches this state after it ends.
        /// </summary>
        public override void OnEnd()
        {
            Logger.Log("end : TutorialDefaultSceneStateAction"); 

            Quest.battle.toggleAutoBattleHandler -= onToggleAutoBattle;

            for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
                UnitObject unitObject = Quest.GetUnitObject(unitStatus);
                unitObject.clickHandler -= ToggleShowTargetEnemyIcon;

                unitStatus.attackedHandler -= OnEnemyAttacked;
                unitStatus.deadHandler -= OnEnemyDead;
            }

            for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.clickHandler -= StartNormalAttack;
                mainButtonObject.flickRightHandler -= StartSkill1;
                mainButtonObject.flickLeftHandler -= StartSkill2;

                mainButtonObject.DisableButton();
            }

            Quest.InvokeHideTargetEnemyIcon();

            Logger.Log("CanEnd: " + CanEnd);
            if (!CanEnd)
            {
                // Picks the next state in priority order: auto battle first, then gathering drops,
                // then the turn update if every enemy is dead, otherwise the enemy's attack. For
                // example, all enemies dead with one drop still lying on the field leads to
                // GatheringDropItem.
                if (changeToAuto && Quest.battle.isAutoBattle)
                {
                    // trigger auto battle
                    this.nextState = QuestBattleSceneState.AutoUserAttack;
                }
                else if (Quest.DroppedObjectCount > 0)
                {
                    this.nextState = QuestBattleSceneState.GatheringDropItem;
                }
                else if (Quest.battle.AllEnemyDead())
                {
                    this.nextState = QuestBattleSceneState.UpdateTurn;
                }
                else
                {
                    this.nextState = QuestBattleSceneState.EnemyAttack;
                }
            }
            else
            {
                this.nextState = QuestBattleSceneState.None;
            }
        }

        /// <summary>
        /// Sets the end-action flag on every own unit, with no actable or alive filter.
        /// </summary>
        public void SetEndActions(bool flg)
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                unitStatus.SetEndAction(flg);
            }
        }

        /// <summary>
        /// Unlike the methods below, this enables the button of every own unit, including units
        /// that are not actable.
        /// </summary>
        public void EnableMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                Logger.Log("button on: " + unitStatus.ucard.Card.Name);
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.EnableButton();
            }
        }

        public void DisableMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.DisableButton();
            }
        }

        /// <summary>
        /// Turns off flicks for actable units only; clicks are left as they are.
        /// </summary>
        public void DisableFlickMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.FlickDisable();
            }
        }

        public void EnableFlickMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.FlickEnable();
            }
        }

        /// <summary>
        /// Besides enabling clicks, this clears IsEndAction on actable units so that
        /// AllOwnEndAction, and with it IsEnd, waits for them to act again.
        /// </summary>
        public void EnableClickMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.EnableClickButton();
                unitStatus.IsEndAction = false;
            }
        }

        /// <summary>
        /// Turns off clicks only for actable units; flicks are left as they are.
        /// </summary>
        public void DisableClickMainButtons()
        {
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                if (!unitStatus.IsActable) continue;
                MainButtonObject mainButtonObject = Quest.GetMainButtonObject(unitStatus);
                mainButtonObject.DisableClickButton();
            }
        }
    }
}
