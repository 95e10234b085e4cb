/*
 * Runs the enemy side's turn of the quest battle, reusing the user-attack state's action flow with
 * IsUserAttack set to false. Start subscribes to hit, death and block-button events, shuffles the
 * attackers from GetActableUnits(false) and starts one EnemyAction coroutine per attacker, half a
 * second apart; in pvp it may launch the opponent's leader skill instead. beforeAction and
 * endAction wrap each action, raising and then lowering targettingCount through countedTargetsMap.
 * OnOwnAttacked counts blocks, the combo and the leader gauge, using actionedMap so each
 * attacker-target pair counts once per action. IsEnd polls until the enemies have finished and
 * effects have settled, and OnEnd undoes the subscriptions and picks the next state.
 */
using C;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.SceneStateAction;
using C.NewQuestBattle.ViewModel;
using Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
    public class EnemyAttackSceneStateAction : UserAttackSceneStateAction
    {
        /// <summary>
        /// Indices into the attackers list built in Start, shuffled so the attackers act in random
        /// order; OnEnd sets this to null.
        /// </summary>
        private List<int> targetIds;
        /// <summary>
        /// Outer key is the attacker's deckPosition, inner key the target's deckPosition; true once
        /// OnOwnAttacked has counted that pair during the attacker's current action.
        /// </summary>
        private Dictionary<int, Dictionary<int, bool>> actionedMap;
        /// <summary>
        /// Keyed by attacker. Holds the targets whose targettingCount was raised in beforeAction,
        /// so endAction lowers only those.
        /// </summary>
        private Dictionary<UnitStatus, List<UnitStatus>> countedTargetsMap = new Dictionary<UnitStatus, List<UnitStatus>>();

        public EnemyAttackSceneStateAction(NewQuestBattleMain context) : base(context)
        {
        }

        /// <summary>
        /// Fisher–Yates style shuffle: for n from Count-1 down to 1, element n is swapped with
        /// index k from RND.Next(n + 1). With [0, 1, 2], n=2 swaps slot 2 with one of slots 0..2,
        /// then n=1 swaps slot 1 with slot 0 or 1. Lists of zero or one element are left unchanged.
        /// </summary>
        private void shuffleTargetIds()
        {
            int n = targetIds.Count;

            while (n > 1)
            {
                n--;
                int k = Singleton<G>.Instance.RND.Next(n + 1);
                var value = targetIds[k];
                targetIds[k] = targetIds[n];
                targetIds[n] = value;
            }
        }

        public override IEnumerator Start()
        {
            // Marks this run as the enemy side for the inherited members that read IsUserAttack.
            IsUserAttack = false;
            Logger.Log("start : EnemyAttackSceneStateAction");

            //BackEffect がONなら攻略フェイズアニメーションを出す
            if (Models.EnviromentOption.GetInstance().BackEffectActive)
            {
                bool isOwn = false;
                yield return Quest.StartCoroutine(Quest.ShowStartTurnAnimation(isOwn));
            }
            
            // A fresh map each turn; it must exist before EnemyAction or the leader-skill branch
            // calls resetActionedMap.
            actionedMap = new Dictionary<int, Dictionary<int, bool>>();

            // Every own unit gets the hit and death handlers, even one that cannot act, so hits on
            // it are still counted; only actable units have their button wired to StartBlock.
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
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

            // Indices 0..attackers.Count-1; shuffleTargetIds reorders them below.
            targetIds = new List<int>();
            for (int i = 0; i < attackers.Count; i++)
            {
                targetIds.Add(i);
            }

            List<UnitStatus> enemyUnitStatuses = Quest.battle.EnemyUnitStatuses;

            for (int i = 0; i < enemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = enemyUnitStatuses[i];
                // Lets OnDeleteBattleState end an enemy's action when its Palsy or Confusion is
                // removed.
                unitStatus.delBattleStateHandler += OnDeleteBattleState;
            }

            shuffleTargetIds();

            if (Quest.battle.quest.QuestType == "pvp" && attackers.Count > 0)

            {
                EnemyCardStructure leaderCard = null;
                LeaderCardSkillStructure leaderSkill = null;

                var opponent = Singleton<G>.Instance.Storage.Get("PvPSelectedOpponent") as PvPCacheDataOpponentStructure;

                if (opponent != null)
                {
                    leaderCard = opponent.LeaderUcard;
                }

                if (leaderCard != null)
                {
                    leaderSkill = opponent.LeaderUcard.LeaderSkill;
                }
                if (leaderSkill != null)
                {
                    // The interval is redrawn each turn between the leader card's min and max. For
                    // example, with min 3, max 5, last use on turn 2 and current turn 6,
                    // passedTurn is 4, so the skill fires if the draw is 3 or 4. The last-use turn
                    // is read from attackers[0], and the Count > 0 check above guarantees that
                    // element exists.
                    int checkTurn = Singleton<G>.Instance.RND.Next(leaderCard.LeaderSkillIntervalMin, leaderCard.LeaderSkillIntervalMax + 1);
                    int passedTurn = Quest.battle.currentTurn - attackers[0].LastUseLeaderSkillTurn;

                    if (passedTurn >= checkTurn)
                    {

                        // Clears every enemy's actioned map so hits from the leader skill are
                        // counted afresh.
                        foreach (var unit in Quest.battle.EnemyUnitStatuses)
                        {
                            resetActionedMap(unit);
                        }

                        foreach (var unit in Quest.battle.EnemyUnitStatuses)
                        {
                            if (leaderCard.Id == unit.ucard.Id)
                            {
                                // When an enemy matches the leader card, its skill coroutine
                                // starts and Start returns at once, so no normal attacks run this
                                // turn. If no enemy matches, control falls through to the normal
                                // attacks.
                                Quest.StartCoroutine(StartLeaderSkillActions(unit, leaderSkill));
                                yield break;

                            }

                        }
                    }
                }

            }

            if (targetIds == null)
            {
                yield break;
            }
            // targetIds is checked again on every pass because the loop yields between attackers
            // and OnEnd sets targetIds to null.
            for (int i = 0; targetIds != null && i < targetIds.Count; i++)
            {
                int targetIndex = targetIds[i];
                UnitStatus unitStatus = attackers[targetIndex];
                // EnemyAction is started and not awaited, so attacks overlap; only their start
                // times are staggered by 0.5 s.
                Quest.StartCoroutine(EnemyAction(unitStatus));
                yield return new WaitForSeconds(0.5f);
            }
            yield return null;
        }

        /// <summary>
        /// Replaces the attacker's inner map. It must run before setActionedMap for that attacker,
        /// because setActionedMap reads the outer entry with the indexer, which throws
        /// KeyNotFoundException when the key is missing.
        /// </summary>
        public void resetActionedMap(UnitStatus unitStatus)
        {
            actionedMap[unitStatus.deckPosition] = new Dictionary<int, bool>();
        }

        public void setActionedMap(UnitStatus unitStatus, UnitStatus attackedUnitStatus)
        {
            actionedMap[unitStatus.deckPosition][attackedUnitStatus.deckPosition] = true;
        }

        /// <summary>
        /// Returns false when either the attacker or the pair has no entry, so this method is safe
        /// to call before any reset.
        /// </summary>
        public bool haveActionedMap(UnitStatus unitStatus, UnitStatus attackedUnitStatus)
        {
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
        /// Performs GetTurnActionCount actions for one enemy. Each pass gets an operation, clears
        /// the attacker's actioned map and raises actionCount, then runs a skill or a plain action
        /// through ProcessAction. The loop stops early if all own units are dead before acting, or
        /// if the enemy's Toughness falls below 1 after acting. Every exit calls SetEndAction(true)
        /// on the unit.
        /// </summary>
        public IEnumerator EnemyAction(UnitStatus unitStatus)
        {
            BattleOperationManager battleOpManager = unitStatus.GetBattleOperationManager();
            int actionCount = unitStatus.GetTurnActionCount();
            UnitObject unitObject = Quest.GetUnitObject(unitStatus);
            for (int j = 0; j < actionCount; j++)
            {
                string operationType = battleOpManager.GetOperationType();
                BattleOperation battleOperation = battleOpManager.GetOperation(operationType);
                resetActionedMap(unitStatus);
                unitObject.Structure.actionCount++;

                if (Quest.battle.AllOwnDead())
                {
                    unitObject.Structure.SetEndAction(true);
                    yield break;
                }

                // Skill path: the skill window shows for 0.6 s, then the skill action runs to
                // completion before the special-action display is hidden.
                if (battleOperation.uskill != null && battleOperation.ShoudUseSkill(Quest.battle, unitStatus))
                {
                    Quest.ShowEnemySkillWindow(battleOperation.uskill);
                    yield return new WaitForSeconds(0.6f);
                    Quest.CloseEnemySkillWindow();

                    yield return Quest.StartCoroutine(ProcessAction(unitStatus, battleOperation.uskill, null));

                    if (battleOperation.uskill != null && Quest.battle.quest.QuestType == "pvp")
                    {
                        // In pvp the MP cost is 25 times UseMp; for example, UseMp 2 gives
                        // UpdateMp(-50).
                        unitStatus.UpdateMp(-25 * battleOperation.uskill.UseMp);
                    }
                    
                    yield return Quest.StartCoroutine(Quest.HideUnitSpecialAction(unitStatus, false));
                }

                else
                {
                    yield return Quest.StartCoroutine(ProcessAction(unitStatus, null, null));
                }
                // A Toughness of 0 or less ends this enemy's remaining actions.
                if (unitStatus.Toughness < 1)
                {
                    unitObject.Structure.SetEndAction(true);
                    yield break;
                }
            }
            unitObject.Structure.SetEndAction(true);
            yield break;

        }

        /// <summary>
        /// Stores a new counted-target list for the attacker, replacing any earlier one. For an
        /// attack, each target's block log for this attacker is cleared. Each target that can block
        /// gets its BlockOverlay and button enabled, becomes a block target of the attacker, and
        /// has its targettingCount raised and recorded. For a non-attack action, only the block
        /// logs are cleared, and null objects or structures are skipped.
        /// </summary>
        public override void beforeAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill, bool isAttackAction)
        {
            Logger.Log("before enemy action");
            UnitStatus activeUnitStatus = unitObject.Structure;
            activeUnitStatus.ResetAttackReadyTime();
            List<UnitStatus> countedTargets = new List<UnitStatus>();
            countedTargetsMap[activeUnitStatus] = countedTargets;
            if (isAttackAction)
            {
                for (int i = 0; i < targetUnitObjects.Count; i++)
                {
                    var unitStatus = targetUnitObjects[i].Structure;
                    unitStatus.ClearBlockLog(activeUnitStatus);

                    if (!unitStatus.CanBlock)
                    {
                        continue;
                    }
                    //ガード起動
                    var buttonObject = Quest.GetMainButtonObject(unitStatus);
                    // The overlay and button are switched on only when the overlay is not already
                    // active.
                    if (buttonObject != null && !buttonObject.transform.FindChild("BlockOverlay").gameObject.activeSelf)
                    {
                        buttonObject.transform.FindChild("BlockOverlay").gameObject.SetActive(true);
                        buttonObject.EnableButton();
                    }
                    unitStatus.SetBlockTarget(unitObject.Structure);
                    unitStatus.targettingCount++;
                    countedTargets.Add(unitStatus);
                }
            }
            else
            {
                for (int i = 0; i < targetUnitObjects.Count; i++)
                {
                    UnitObject target = targetUnitObjects[i];
                    if (target == null)
                    {
                        continue;
                    }
                    UnitStatus unitStatus = target.Structure;
                    if (unitStatus == null)
                    {
                        continue;
                    }

                    unitStatus.ClearBlockLog(activeUnitStatus);
                }
            }
        }

        /// <summary>
        /// Lowers targettingCount only on the targets recorded by beforeAction for this attacker,
        /// then drops the entry. A second call, or a call with no entry, changes no counts.
        /// </summary>
        public override void endAction(UnitObject unitObject, List<UnitObject> targetUnitObjects, UserCardSkillStructure uskill, LeaderCardSkillStructure leaderSkill)
        {
            Logger.Log("end enemy action");
            unitObject.IsMoving = false;
            List<UnitStatus> countedTargets;
            if (countedTargetsMap.TryGetValue(unitObject.Structure, out countedTargets))
            {
                for (int i = 0; i < countedTargets.Count; i++)
                {
                    countedTargets[i].targettingCount--;
                }
                countedTargetsMap.Remove(unitObject.Structure);
            }
        }

        /// <summary>
        /// Click handler for an own unit's button. It starts the block, and if the unit is no
        /// longer a block target the button is disabled.
        /// </summary>
        public void StartBlock(UnitStatus defencer)
        {
            defencer.SetBlockStart();

            if (!defencer.IsBlockTarget)
            {
                MainButtonObject buttonObject = Quest.GetMainButtonObject(defencer);
                buttonObject.DisableButton();
            }
        }

        /// <summary>
        /// For each "attack" log, plays the hit sound and the critical and spark texts. Only the
        /// first counted hit of an attacker on this unit during the current action updates the
        /// counters; later attack logs in the same action play effects only. A blocked hit raises
        /// total_blocking_count, the combo and the leader gauge. A counted hit that is not blocked
        /// resets a nonzero combo to 0.
        /// </summary>
        public void OnOwnAttacked(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
        {
            Logger.Log("OwnIsAttacked");

            UnitObject attacker = Quest.GetUnitObject(attackerUnitStatus);
            UnitObject defencer = Quest.GetUnitObject(unitStatus);
            BlockingCombo comboGo = Quest.go_BlockingCombo.GetComponent<BlockingCombo>();

            bool isBlockSuccess = false;

            for (int i = 0; i < actionLogs.Count; i++)
            {
                if (actionLogs[i].LogType == "attack")
                {
                    attacker.playAttackSE();
                    if (actionLogs[i].IsCritical)
                    {
                        Quest.StartCoroutine(defencer.showCriticalText());
                    }
                    if (actionLogs[i].IsSparked)
                    {
                        Quest.StartCoroutine(defencer.showSparkText());
                    }
                    if (!haveActionedMap(attackerUnitStatus, unitStatus))
                    {
                        unitStatus.attackedCount++;
                        setActionedMap(attackerUnitStatus, unitStatus);
                        if (actionLogs[i].IsBlocked || actionLogs[i].IsBlockedPerfect)
                        {
                            isBlockSuccess = true;
                            Quest.battle.userQuestHistory["total_blocking_count"]++;
                            Quest.battle.currentBlockComboCount++;
                            // The combo is capped: with a max of 10 and a current count of 10, the
                            // increment gives 11, which is clamped back to 10.
                            if (Quest.battle.currentBlockComboCount > Quest.battle.maxBlockComboCount)
                            {
                                Quest.battle.currentBlockComboCount = Quest.battle.maxBlockComboCount;
                            }
                            Quest.StartCoroutine(comboGo.UpdateComboText(isBlockSuccess, Quest.battle.currentBlockComboCount));

                            if (actionLogs[i].IsBlockedPerfect)
                            {
                                Quest.StartCoroutine(defencer.showBlockPerfectText());
                            }
                            else
                            {
                                Quest.StartCoroutine(defencer.showBlockSuccessText());
                            }

                            MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                            Quest.StartCoroutine(buttonObject.ShowBlockingAnimation());
                            Quest.StartCoroutine(defencer.showBlockShild());

                            // The gauge gain comes from the battle (attacker, perfect flag,
                            // combo), is adjusted by the defender's RaiseGaugeValue, and is then
                            // applied.
                            int updateGaugeValue
                                = Quest.battle.GetUpdateLeaderSkillGaugeValue(attackerUnitStatus,
                                actionLogs[i].IsBlockedPerfect, Quest.battle.currentBlockComboCount);
                            updateGaugeValue = defencer.RaiseGaugeValue(updateGaugeValue);
                            Quest.battle.UpdateLeaderSkillGauge(updateGaugeValue);

                            unitStatus.blockedCount++;


                            if (actionLogs[i].IsBlockedPerfect)
                            {
                                unitStatus.blockedPerfectCount++;
                            }
                        }

                        // An AutoCounter hit may drop a reward at the attacker's position;
                        // GetAttackReward may return null, meaning no drop.
                        if (actionLogs[i].SpecialAttack == "AutoCounter")
                        {
                            DroppedObjectStructure droppedObjectStucture = Quest.battle.GetAttackReward(attackerUnitStatus, actionLogs[i]);
                            if (droppedObjectStucture != null)
                            {
                                Quest.AppearDroppedObject(droppedObjectStucture, attacker, actionLogs[i]);
                            }

                        }

                        // isBlockSuccess stays true once set within this call, so the combo reset
                        // only happens when no counted log in the call was blocked.
                        if (!isBlockSuccess && Quest.battle.currentBlockComboCount != 0)
                        {
                            Quest.battle.currentBlockComboCount = 0;
                            Quest.StartCoroutine(comboGo.UpdateComboText(isBlockSuccess, Quest.battle.currentBlockComboCount));
                        }

                        // Removes this attacker from the defender's block targets, and the button
                        // is disabled once no block targets remain.
                        unitStatus.ClearBlockTarget(attackerUnitStatus);
                        //Block可能数がなくなっているかもしれない
                        if (!unitStatus.IsBlockTarget)
                        {
                            MainButtonObject buttonObject = Quest.GetMainButtonObject(unitStatus);
                            buttonObject.DisableButton();
                        }
                    }
                }
            }
        }

        public void OnOwnDead(UnitStatus unitStatus)
        {
            Logger.Log("OwnIsDead");
        }

        /// <summary>
        /// Ignores a null state. For enemy units only, removing a state whose exact type is Palsy
        /// or Confusion (subclasses do not match) ends that unit's action.
        /// </summary>
        public void OnDeleteBattleState(UnitStatus unitStatus, BattleStateBase battleState)
        {
            if (battleState == null)
            {
                return;
            }
            System.Type type = battleState.GetType();

            if (!unitStatus.IsPlayerUnit)
            {
                if (type == typeof(Palsy) || type == typeof(Confusion))
                {
                    //アクション終了にする
                    unitStatus.SetEndAction(true);
                }
            }
        }

        /// <summary>
        /// Returns false while the turn title exists, any own unit IsWillDead, any enemy object is
        /// moving, any enemy is in a special action, or not all enemies have ended. Once those
        /// checks pass it returns true, whether or not any own unit is still alive.
        /// </summary>
        public override bool IsEnd()
        {
            if (Quest.go_TurnTitle != null)
            {
                return false;
            }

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
            Logger.Log("end : EnemyAttackSceneStateAction");

            // Puts the combo display back to a fixed half scale and position.
            Quest.go_BlockingCombo.transform.localScale = new Vector3(0.5f, 0.5f, 1.0f);
            Quest.go_BlockingCombo.transform.localPosition = new Vector3(105.0f, 30.0f, -500.0f);

            // Mirrors Start: the handlers are removed from every own unit, while the button
            // handler and block cleanup apply only to units that are actable now.
            for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = Quest.battle.OwnUnitStatuses[i];
                unitStatus.attackedHandler -= OnOwnAttacked;
                unitStatus.deadHandler -= OnOwnDead;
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

            List<UnitStatus> enemyUnitStatuses = Quest.battle.EnemyUnitStatuses;

            for (int i = 0; i < enemyUnitStatuses.Count; i++)
            {
                UnitStatus unitStatus = enemyUnitStatuses[i];
                unitStatus.delBattleStateHandler -= OnDeleteBattleState;
            }

            // Nulling targetIds also stops Start's attacker loop if it is still yielding.
            targetIds.Clear();
            targetIds = null;
            actionedMap.Clear();
            actionedMap = null;

            if (Quest.battle.quest.QuestType == "pvp")
            {
                // pvp MP regeneration for alive units that have used a skill (LastUseSkillTurn not
                // 0) and are not at max MP. A NextDouble draw d gives 25 × (0.4 + 0.4d) ×
                // MpHealFactor, truncated. For example, d = 0.5 gives 15, and with a factor of 1.2
                // gives 18.
                List<UnitStatus> aliveUnitStatuses = Quest.battle.GetAliveUnits(false, true);

                foreach (UnitStatus unitStatus in aliveUnitStatuses)
                {
                    if (unitStatus.LastUseSkillTurn == 0)
                    {
                        continue;
                    }

                    if (unitStatus.IsMaxMp)
                    {
                        continue;
                    }
                    double RND_MIN = 0.4;
                    double RND_MAX = 0.8;
                    double RND_FORCE_RECOVER = 25 * (Singleton<G>.Instance.RND.NextDouble() * (RND_MAX - RND_MIN) + RND_MIN);

                    RND_FORCE_RECOVER = RND_FORCE_RECOVER * unitStatus.MpHealFactor;

                    unitStatus.UpdateMp((int)RND_FORCE_RECOVER);
                }
            }

            // Drops go to the gathering state only while some own unit lives.
            // isBeforeStateEnemyAttack tells that state to continue to UpdateTurn afterwards.
            if (!Quest.battle.AllOwnDead() && Quest.DroppedObjectCount > 0)
            {
                Quest.isBeforeStateEnemyAttack = true;
                nextState = QuestBattleSceneState.GatheringDropItem;
            }
            else
            {
                nextState = QuestBattleSceneState.UpdateTurn;
            }
        }
    }

}
