/*
 * Runs the enemy turn and the player's blocking. Start hooks attack and death handlers on every
 * own unit, ties actable own units' buttons to StartBlock, then launches one EnemyAction coroutine
 * per actable enemy in shuffled order, half a second apart. beforeAction flags blockable targets
 * and raises their targettingCount, endAction lowers it again, and OnOwnAttacked tallies blocks,
 * combo and leader skill gauge. IsEnd waits for dying units, moving enemies, special actions and
 * every enemy's end flag; OnEnd unhooks everything and moves to UpdateTurn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using C.TutorialBattle.ViewModel;
using C.NewQuestBattle.Model;
using Utility;
using Models;

namespace C.TutorialBattle.SceneStateAction
{
    public class EnemyAttackSceneStateAction: UserAttackSceneStateAction
    {
        /// <summary>
        /// Positions in the attacker list, shuffled so the enemies act in random order.
        /// </summary>
        private List<int> targetIds;
        /// <summary>
        /// Attacker deck position, then target deck position, to a counted flag; an attacker's
        /// inner map is replaced at the start of each of its actions, so each attacker is counted
        /// once per target per action.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> actionedMap;
        /// <summary>
        /// For each attacking unit object, the own statuses whose targettingCount beforeAction
        /// raised, so endAction lowers exactly those.
        /// </summary>
        private Dictionary<UnitObject, List<UnitStatus>> countedTargets = new Dictionary<UnitObject, List<UnitStatus>>();

        public EnemyAttackSceneStateAction(TutorialBattleController context): base(context){}

        /// <summary>
        /// Fisher–Yates shuffle in place: n walks from Count-1 down to 1 and swaps slot n with a
        /// random slot k in 0..n. With three entries, n=2 draws k from 0..2, then n=1 from 0..1.
        /// Lists of zero or one entry are left as they are.
        /// </summary>
        private void shuffleTargetIds()
        {
            int n = targetIds.Count;
            while (n > 1) {
                n--;
                int k = Singleton<G>.Instance.RND.Next(n + 1);
                int value = targetIds[k];
                targetIds[k] = targetIds[n];
                targetIds[n] = value;
            }
        }

        public override IEnumerator Start()
        {
            Logger.Log("start : EnemyAttackSceneStateAction");

            // The turn-start animation is awaited only when the back effect option is on; false is
            // passed for the player flag.
            if (EnviromentOption.GetInstance().BackEffectActive)
            {
                bool player = false;
                yield return Quest.StartCoroutine(Quest.ShowStartTurnAnimation(player));
            }

            actionedMap = new Dictionary<int, Dictionary<int, bool>>();
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                // Handlers go on every own unit, actable or not, and OnEnd removes them from every
                // unit in the same way; only actable units get the block click handler.
                unitStatus.attackedHandler += OnOwnAttacked;
                unitStatus.deadHandler += OnOwnDead;
                if (!unitStatus.IsActable)
                {
                    continue;
                }
                MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                buttonObject.clickHandler += StartBlock;
                buttonObject.FlickDisable();
            }

            List<UnitStatus> attackers = Quest.battle.GetActableUnits(false);
            targetIds = new List<int>();
            for (int i = 0; i < attackers.Count; i++)
            {
                targetIds.Add(i);
            }
            shuffleTargetIds();
            // Each EnemyAction is started without being awaited, so actions overlap and Start can
            // finish while they still run; IsEnd covers this by checking movement and end flags.
            for (int i = 0; i < targetIds.Count; i++)
            {
                int targetIndex = targetIds[i];
                UnitStatus unitStatus = attackers[targetIndex];
                Quest.StartCoroutine(EnemyAction(unitStatus));
                yield return new WaitForSeconds(0.5f);
            }
            yield return null;
        }

        public void resetActionedMap(UnitStatus unitStatus)
        {
            // Called at the start of every action, so hits from an earlier action of the same
            // attacker are counted again.
            actionedMap[unitStatus.deckPosition] = new Dictionary<int, bool>();
        }

        public void setActionedMap(UnitStatus unitStatus, UnitStatus attackedUnitStatus)
        {
            // Expects resetActionedMap to have run for this attacker; otherwise the outer lookup
            // throws KeyNotFoundException.
            actionedMap[unitStatus.deckPosition][attackedUnitStatus.deckPosition] = true;
        }

        public bool haveActionedMap(UnitStatus unitStatus, UnitStatus attackedUnitStatus)
        {
            // Missing attacker or target entries read as false instead of throwing.
            if (!actionedMap.ContainsKey(unitStatus.deckPosition))
            {
                return false;
            }
            if (!actionedMap[unitStatus.deckPosition].ContainsKey(attackedUnitStatus.deckPosition))
            {
                return false;
            }
            return actionedMap[unitStatus.deckPosition][attackedUnitStatus.deckPosition];
        }

        /// <summary>
        /// Runs the unit's GetTurnActionCount actions in turn, each either a random skill or a
        /// plain action. The skill roll passes when GetNextDouble(0, 1) is at or below
        /// SkillTriggerRate: with a rate of 0.3, a roll of 0.25 uses a skill and 0.31 does not. A
        /// unit with no skills always takes the plain action. Both exits set the unit's end flag,
        /// which IsEnd waits on.
        /// </summary>
        public IEnumerator EnemyAction(UnitStatus unitStatus)
        {
            List<UserCardSkillStructure> uskills = unitStatus.ucard.Uskills;
            int actionCount = unitStatus.GetTurnActionCount();
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);
            for (int i = 0; i < actionCount; i++)
            {
                resetActionedMap(unitStatus);
                if (Quest.battle.AllOwnDead())
                {
                    // The end flag is set before leaving early so IsEnd still sees this enemy as
                    // finished.
                    unitObject.Structure.SetEndAction(true);
                    yield break;
                }
                if (uskills.Count > 0 && Quest.battle.GetNextDouble(0, 1) <= unitStatus.ucard.SkillTriggerRate)
                {
                    UserCardSkillStructure uskill = uskills[Singleton<G>.Instance.RND.Next(uskills.Count)];
                    Quest.ShowEnemySkillWindow(uskill);
                    // The skill window stays open for one second before the action runs.
                    yield return new WaitForSeconds(1.0f);
                    Quest.CloseEnemySkillWindow();
                    yield return Quest.StartCoroutine(ProcessAction(unitStatus, uskill, null));
                    yield return Quest.StartCoroutine(Quest.HideUnitSpecialAction(unitStatus, false));
                }
                else
                {
                    yield return Quest.StartCoroutine(ProcessAction(unitStatus, null, null));
                }
            }
            unitObject.Structure.SetEndAction(true);
            yield break;
        }

        public override void beforeAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, bool isAttackAction)
        {
            // The list is stored even for non-attack actions, where it stays empty, so endAction
            // finds an entry for this attacker.
            List<UnitStatus> counted = new List<UnitStatus>();
            countedTargets[unitObject] = counted;
            if (isAttackAction)
            {
                for (int i = 0; i < targetUnitObjects.Count; i++)
                {
                    UnitStatus unitStatus = targetUnitObjects[i].Structure;
                    if (!unitStatus.CanBlock)
                    {
                        continue;
                    }
                    MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                    // The overlay and button are switched on only once; a target already showing
                    // the overlay keeps it, and a missing button skips this step while the target
                    // is still counted.
                    if (buttonObject != null && !buttonObject.transform.FindChild("BlockOverlay").gameObject.activeSelf)
                    {
                        buttonObject.transform.FindChild("BlockOverlay").gameObject.SetActive(true);
                        buttonObject.EnableButton();
                    }
                    unitStatus.SetBlockTarget(unitObject.Structure);
                    // Counts how many current attacks target this unit; endAction subtracts the
                    // same amount.
                    unitStatus.targettingCount++;
                    counted.Add(unitStatus);
                }
            }
        }

        public override void endAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            // IsEnd watches this flag on every enemy unit object.
            unitObject.IsMoving = false;
            List<UnitStatus> counted;
            if (countedTargets.TryGetValue(unitObject, out counted))
            {
                for (int i = 0; i < counted.Count; i++)
                {
                    counted[i].targettingCount--;
                }
                countedTargets.Remove(unitObject);
            }
        }

        // ステータスコールバック
        public void StartBlock(UnitStatus defencer)
        {
            // Click handler for own unit buttons. If the unit is not a block target at the moment
            // of the click, its button is disabled right away.
            defencer.SetBlockStart();
            if (!defencer.IsBlockTarget)
            {
                MainButtonObject buttonObject = Quest.GetMainButtonObject(defencer);
                buttonObject.DisableButton();
            }
        }

        /// <summary>
        /// Handles the logs of one attack on an own unit. Each attack log plays the attack sound
        /// and any critical or spark text, but the hit count, block stats, combo and leader gauge
        /// change only for the first attack log from this attacker on this unit in the current
        /// action.
        /// </summary>
        public void OnOwnAttacked(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
        {
            UnitObject unitObject = Quest.GetUnitObject(attackerUnitStatus);
            UnitObject defenceUnitObject = Quest.GetUnitObject(unitStatus);
            BlockingCombo Combo = Quest.go_BlockingCombo.GetComponent<BlockingCombo>();

            bool IsBlocked = false;
            for (int i = 0; i < actionLogs.Count; i++)
            {
                if (actionLogs[i].LogType != "attack")
                {
                    continue;
                }
                unitObject.playAttackSE();
                if (actionLogs[i].IsCritical)
                {
                    Quest.StartCoroutine(defenceUnitObject.showCriticalText());
                }
                if (actionLogs[i].IsSparked)
                {
                    Quest.StartCoroutine(defenceUnitObject.showSparkText());
                }
                // An attacker landing three hits in one action is counted once; the second and
                // third logs stop here after their effects.
                if (haveActionedMap(attackerUnitStatus, unitStatus))
                {
                    continue;
                }
                unitStatus.attackedCount++;
                setActionedMap(attackerUnitStatus, unitStatus);

                unitStatus.ClearBlockLog(attackerUnitStatus);
                if (actionLogs[i].IsBlocked || actionLogs[i].IsBlockedPerfect)
                {
                    IsBlocked = true;
                    Quest.battle.userQuestHistory["total_blocking_count"] += 1;
                    Quest.battle.currentBlockComboCount += 1;
                    // The combo is capped: with a maximum of 10, a block at 10 keeps the count at
                    // 10.
                    if (Quest.battle.currentBlockComboCount > Quest.battle.maxBlockComboCount)
                    {
                        Quest.battle.currentBlockComboCount = Quest.battle.maxBlockComboCount;
                    }
                    Quest.StartCoroutine(Combo.UpdateComboText(IsBlocked, Quest.battle.currentBlockComboCount));

                    if (actionLogs[i].IsBlockedPerfect)
                    {
                        Quest.StartCoroutine(defenceUnitObject.showBlockPerfectText());
                    }
                    else
                    {
                        Quest.StartCoroutine(defenceUnitObject.showBlockSuccessText());
                    }
                    MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                    Quest.StartCoroutine(buttonObject.ShowBlockingAnimation());
                    Quest.StartCoroutine(defenceUnitObject.showBlockShild());

                    // リーダースキルゲージ加算処理
                    var overlapNum = Quest.battle.GetUpdateLeaderSkillGaugeValue(attackerUnitStatus, actionLogs[i].IsBlockedPerfect, Quest.battle.currentBlockComboCount);
                    // Computed after the combo update, so the gauge gain already includes this
                    // block in the combo count.
                    Quest.battle.UpdateLeaderSkillGauge(overlapNum);

                    unitStatus.blockedCount++;
                    if (actionLogs[i].IsBlockedPerfect)
                    {
                        unitStatus.blockedPerfectCount++;
                    }
                }
                // A counted hit that was not blocked resets a non-zero combo to 0 and refreshes
                // the combo text.
                if (!IsBlocked && Quest.battle.currentBlockComboCount != 0)
                {
                    Quest.battle.currentBlockComboCount = 0;
                    Quest.StartCoroutine(Combo.UpdateComboText(IsBlocked, Quest.battle.currentBlockComboCount));
                }
                unitStatus.ClearBlockTarget(attackerUnitStatus);
                // The button is disabled once no attacker is left targeting this unit.
                if (!unitStatus.IsBlockTarget)
                {
                    MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                    buttonObject.DisableButton();
                }
            }
        }

        /// <summary>
        /// Does nothing; it is hooked in Start and unhooked in OnEnd.
        /// </summary>
        public void OnOwnDead(UnitStatus unitStatus)
        {
        }

        public override bool IsEnd()
        {
            // Checked in order: the turn title still showing, an own unit about to die, a moving
            // enemy unit, an enemy in a special action, or an enemy not yet ended each keep the
            // state running. Once every enemy has ended, both remaining checks lead to true.
            if (Quest.go_TurnTitle != null)
            {
                return false;
            }

            // 攻撃アクションスタート
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                if (Quest.battle.OwnUnitStatuses[i].IsWillDead)
                {
                    return false;
                }
            }
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.EnemyUnitStatuses[i];
                if (unitStatus == null)
                {
                    continue;
                }
                UnitObject unitObject = Quest.GetUnitObject(unitStatus);
                if (unitObject.IsMoving)
                {
                    return false;
                }
            }
            // 攻撃アクション終了
            // 特殊アクションスタート
            for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
            {
                if (Quest.battle.EnemyUnitStatuses[i].IsSpecialAction)
                {
                    return false;
                }
            }
            if (!Quest.battle.AllEnemyEndAction())
            {
                return false;
            }
            // 特殊アクション終了
            if (Quest.battle.AllOwnDead())
            {
                return true;
            }
            if (Quest.battle.AllEnemyEndAction())
            {
                return true;
            }
            return false;
        }

        public override void OnEnd()
        {
            Quest.go_BlockingCombo.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            Quest.go_BlockingCombo.transform.localPosition = new Vector3(105, 30, -500);
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                unitStatus.attackedHandler -= OnOwnAttacked;
                unitStatus.deadHandler -= OnOwnDead;
                // IsStartAction is cleared for every own unit, while block targets and logs are
                // cleared only for actable ones.
                unitStatus.IsStartAction = false;
                if (!unitStatus.IsActable)
                {
                    continue;
                }
                MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                buttonObject.clickHandler -= StartBlock;
                buttonObject.DisableButton();
                Quest.battle.OwnUnitStatuses[i].ClearAllBlockTargets();
                Quest.battle.OwnUnitStatuses[i].ClearBlockLog();
            }

            // Start builds both lists anew, so clearing them here does not affect a later Start.
            targetIds.Clear();
            targetIds = null;
            actionedMap.Clear();
            actionedMap = null;
            nextState = QuestBattleSceneState.UpdateTurn;
        }
    }
}
