/*
 * Runs the turn-update phase of a quest battle and then picks the next battle state. Start hooks
 * every unit's attacked event and every enemy's dead event, starts one ProcessConfusionAction
 * coroutine per confused unit, and waits on the shared confusionCount until each of them finishes.
 * It then calls battle.UpdateTurn, destroys own units reserved for removal, and waits for death
 * animations before setting endStart. IsEnd polls endStart, confusionCount and IsWillDead flags,
 * and OnEnd unhooks the events and sets nextState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;
using UnityEngine;

namespace C.NewQuestBattle.SceneStateAction
{
	/// <summary>
	/// UpdateTurn系。
	/// 混乱しているユニットの行動を処理してから battle.UpdateTurn を呼び出し、
	/// 次のステートを決める。
	/// </summary>
	public class UpdateTurnSceneStateAction : QuestBattleSceneStateActionBase
	{
		/// <summary>
		/// 混乱のやつがセットアップしてきた混乱モーションが処理が終わったと判断されるまでの間、
		/// 次に進まんように待たせとくのに使てる
		/// </summary>
		public int confusionCount = 0;

		/// <summary>
		/// Start の処理が終わったかどうか
		/// </summary>
		public bool endStart = false;

		/// <summary> constructor. </summary>
		public UpdateTurnSceneStateAction(NewQuestBattleMain context) : base(context)
		{
		}

		/// <summary> update turn ステートへ遷移したァ </summary>
        public override IEnumerator Start()
		{
			Logger.Log("start : UpdateTurnSceneStateAction");

			for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.OwnUnitStatuses[i];
				var unitObject = Quest.GetUnitObject(unitStatus);

				unitStatus.attackedHandler += this.OnConfusionAttacked;

				if(unitStatus.HaveState<Confusion>())
				{
					// The count is raised before StartCoroutine because the coroutine runs at once
					// up to its first yield. With no attack target it decrements straight away, so
					// the count goes 0 to 1 to 0 and never below zero.
					confusionCount++;

					Quest.StartCoroutine(ProcessConfusionAction(unitStatus));
				}
			}
			for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.EnemyUnitStatuses[i];
				var unitObject = Quest.GetUnitObject(unitStatus);

				unitStatus.attackedHandler += this.OnConfusionAttacked;
				// Only enemies get the dead handler, so target reset and treasure-box drops happen
				// only on enemy deaths.
				unitStatus.deadHandler += this.OnEnemyDead;

				if(unitStatus.HaveState<Confusion>())
				{
					confusionCount++;

					Quest.StartCoroutine(ProcessConfusionAction(unitStatus));
				}
			}

			// 混乱しているユニットの行動が終わるまで待機
			while (confusionCount > 0)
			{
				// Each confusion coroutine decrements the counter exactly once when it ends. With
				// two confused units the loop exits only after both have finished.
				yield return null;
			}

			// The turn is advanced only after every confused attack has been applied.
			Quest.battle.UpdateTurn();

			// Matching game objects are destroyed while their statuses are still in the list. The
			// statuses are then dropped with the same predicate, so both lists stay in step.
			var removeList = Quest.battle.OwnUnitStatuses.FindAll((unitStatus) => unitStatus.IsReservedToRemove());
			foreach (var status in removeList)
			{
				GameObject go = Quest.GetUnitGo(status);
				Quest.go_OwnUnits.Remove(go);
				UnityEngine.Object.Destroy(go);
			}

			Quest.battle.OwnUnitStatuses.RemoveAll((unitStatus) => unitStatus.IsReservedToRemove());

            // 味方が死んだアニメがあがるまで待機
            while (Quest.ShowDeadEndUnit.Count > 0)
            {
                yield return null;
            }

            // This is set only after both waits, so IsEnd stays false for the whole of Start.
            endStart = true;

			yield return null;
		}


		/// <summary> has this state finished ? </summary>
		/// <returns> true, when finished. </returns>
		public override bool IsEnd()
		{
			if (endStart == false)
			{
				return false;
			}

			if (confusionCount > 0)
			{
				return false;
			}
			
			// A unit still flagged IsWillDead holds the state open until its death has been
			// handled.
			for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.OwnUnitStatuses[i];
				if (unitStatus.IsWillDead == true)
				{
					return false;
				}
			}
			
			for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.EnemyUnitStatuses[i];
				if (unitStatus.IsWillDead == true)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary> called when finish this state. </summary>
		public override void OnEnd()
		{
			Logger.Log("end : UpdateTurnSceneStateAction");

			for (int i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.OwnUnitStatuses[i];
				var unitObject = Quest.GetUnitObject(unitStatus);

				unitStatus.attackedHandler -= this.OnConfusionAttacked;
			}

			for (int i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++)
			{
				var unitStatus = Quest.battle.EnemyUnitStatuses[i];
				var unitObject = Quest.GetUnitObject(unitStatus);

				unitStatus.attackedHandler -= this.OnConfusionAttacked;
				unitStatus.deadHandler -= this.OnEnemyDead;
			}

			// Raid checks come before the generic ones. Clearing the last wave goes straight to a
			// box or the next battle. A turn limit of zero starts the time-over coroutine and
			// returns without choosing a state here, because that coroutine sets nextState itself.
			if (Quest.battle.IsRaidBb)
			{
				if (Quest.battle.IsLastEnemy && Quest.battle.AllEnemyDead())
				{
					// すべてのエネミー撃破（最終ウェーブのエネミーが倒された）
					if (Quest.DroppedTreasureBoxCount > 0)
					{
						nextState = QuestBattleSceneState.OpenDroppedBox;
					}
					else
					{
						nextState = QuestBattleSceneState.NextBattle;
					}
					return;
				}
				else if (Quest.battle.GetRaidTurnLimit() == 0)
				{
					Quest.StartCoroutine(ProcessTimeOver());
					return;
				}
			}
            
			// The order gives priority: an own wipe beats an enemy wipe, which beats berserker and
			// jump attacks. Only when none of these apply is the auto or manual user attack
			// chosen.
			if (Quest.battle.AllOwnDead())
			{
				nextState = QuestBattleSceneState.ContinueConfirm;
			}
			else if (Quest.battle.AllEnemyDead())
			{
				// すべてのエネミー撃破

				if (Quest.DroppedTreasureBoxCount > 0)
				{
					nextState = QuestBattleSceneState.OpenDroppedBox;
				}
				else
				{
					nextState = QuestBattleSceneState.NextBattle;
				}
			}
			else if (Quest.battle.NeedToUseBerserkerUserAttack())
			{
                // 狂戦士ユニットの攻撃
				nextState = QuestBattleSceneState.BerserkerUserAttack;
			}
			else if(Quest.battle.NeedToUseJumpUnitAttack())
			{
                // ジャンプユニットの攻撃
                nextState = QuestBattleSceneState.JumpUnitAttack;
            }
			else if (Quest.battle.isAutoBattle)
			{
                // 味方全員生きてる、 オートバトル中
                nextState = QuestBattleSceneState.AutoUserAttack;
			}
			else
			{
                // 味方全員生きてる、 オートバトル中ではない
                nextState = QuestBattleSceneState.UserAttack;
			}

		}

        /// <summary>
        /// Shows the raid time-over object for 2.5 seconds, calls processGiveup, and then sets
        /// nextState to None.
        /// </summary>
        public IEnumerator ProcessTimeOver()
        {
            Quest.go_RaidTimeOver.SetActive(true);
            yield return new WaitForSeconds(2.5f);
            Quest.processGiveup();
            nextState = QuestBattleSceneState.None;
            yield return null;
        }

        public IEnumerator ProcessConfusionAction(UnitStatus unitStatus)
        {
            // IsMoving stays true for the whole confused attack and is cleared on both exit paths,
            // alongside the counter decrement.
            var unitObject = Quest.GetUnitObject(unitStatus);
            unitObject.IsMoving = true;
            // Passing IsPlayerUnit picks the target side for the confused unit.
            var attackTarget = Quest.battle.GetAttackTarget(unitStatus.IsPlayerUnit, "default");
            if (attackTarget == null)
            {
                unitObject.IsMoving = false;
                confusionCount -= 1;
                yield break;
            }
            var targetUnitObjects = new List<UnitObject>();
            targetUnitObjects.Add(Quest.GetUnitObject(attackTarget));
            // The attack animation is started once with the loop count. The nested loops then wait
            // for one hit per loop and attack pair, so 2 loops with 3 attacks gives 6 waits for
            // "attack" and 6 doAction calls.
            int animationLoopCount = unitObject.AttackAnimationLoopCount;
            unitObject.AttackAnimation(targetUnitObjects, null, null, animationLoopCount);
            int attackCount = unitObject.AttackCount;
            for (int i = 0; i < animationLoopCount; i++)
            {
                for (int j = 0; j < attackCount; j++)
                {
                    // Only the very first hit also waits for the animation to report "start", plus
                    // one more frame.
                    if (i == 0 && j == 0)
                    {
                        while (unitObject.AttackingState != "start")
                        {
                            
                            yield return null;
                        }
                        yield return null;
                    }

                    // モーション中は待機
                    while (unitObject.AttackingState != "attack")
                    {
                        
                        yield return null;
                    }

                    
                    // Damage is applied at the moment the animation reaches its "attack" phase.
                    doAction(unitObject, targetUnitObjects);
                    
                    yield return null;
                }
            }

            // モーション中は待機
            while (unitObject.AttackingState != "end")
            {
                
                yield return null;
            }

            yield return null;

            
            unitObject.IsMoving = false;
            // This releases one unit of Start's wait on confusionCount.
            confusionCount -= 1;

            yield break;
        }


        public virtual void doAction(UnitObject unitObject, List<UnitObject> targetUnitObjects)
        {
            // Null objects, empty targets, missing normal attack actions or a lost Confusion state
            // each leave doAction with no effect.
            if (unitObject == null)
            {
                return;
            }

            if (targetUnitObjects == null || targetUnitObjects.Count == 0)
            {
                return;
            }

            var actions = BattleActionBase.GetNormalAttackActions(unitObject.Structure);

            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // 混乱ステートを持っていなければ何もしない
            if (unitObject.Structure.GetState<Confusion>() == null)
            {
                return;
            }

            // ActionCount is set to the total hit count, AttackCount times
            // AttackAnimationLoopCount. That is, for example, 3 × 2 = 6, the same as the number of
            // times ProcessConfusionAction calls this method.
            int attackCount = unitObject.AttackCount * unitObject.AttackAnimationLoopCount; 
            // Confusion's effectFactor is written into factorPlus on every normal attack action
            // before the action is processed.
            double ratio = unitObject.Structure.GetState<Confusion>().effectFactor;
            for (int k = 0; k < actions.Count; k++)
            {
                // 混乱の効果値でダメージ倍率を補正
                actions[k].factorPlus = ratio;
                actions[k].ActionCount = attackCount;
            }

            var attacker = unitObject.Structure;

            for (int i = 0; i < targetUnitObjects.Count; i++)
            {
                var defenseUnitObject = targetUnitObjects[i];
                if (defenseUnitObject == null)
                {
                    continue;
                }

                // アクション
                List<ActionLog> actionLogs = Quest.battle.ProcessAction(attacker, defenseUnitObject.Structure, actions);

                // 被ダメ演出。
                defenseUnitObject.Structure.AfterAttacked(actionLogs, unitObject.Structure );
            }
        }

		/// <summary>
		/// 敵が殺された時に走る処理
		/// </summary>
        public void OnEnemyDead(UnitStatus unitStatus)
        {
            // Clears the current enemy target and announces the change with false before any
            // treasure box is spawned.
            Quest.battle.InitTargetEnemy();
            Quest.InvokeChangeTargetEnemy(false);
            var treasureBox = Quest.battle.GetTreasureBox(unitStatus);
			if (treasureBox != null)
			{
				GameObject go = Quest.GetUnitGo(unitStatus);
				// The box appears at the dead unit's transform and deck position.
				Quest.AppearDroppedTreasureBox(treasureBox, go.transform, unitStatus.deckPosition);
			}
		}

        /// <summary>
        /// 混乱なキャラクタの攻撃を受けた時の演出
        /// </summary>
        public void OnConfusionAttacked(UnitStatus unitStatus, List<ActionLog> actionLogs, UnitStatus attackerUnitStatus)
        {
            // Because every unit is hooked during this state, this runs for any attack logged
            // here, not only confused ones.
            Logger.Log("OwnIsAttacked");

            var attacker = Quest.GetUnitObject(attackerUnitStatus);
            var attackedTarget = Quest.GetUnitObject(unitStatus);
            for (int i = 0; i < actionLogs.Count; i++)
            {
                if (actionLogs[i].LogType == "attack")
                {
                    // Misses are skipped. Each remaining attack log plays the attacker's sound
                    // once, and critical and spark texts run as separate coroutines, so both can
                    // show for one hit.
                    if (actionLogs[i].IsMissAttack == true)
                    {
                        continue;
                    }
                    attacker.playAttackSE();

                    if (actionLogs[i].IsCritical == true)
                    {
                        Quest.StartCoroutine(attackedTarget.showCriticalText());
                    }

                    if(actionLogs[i].IsSparked == true)
                    {
                        Quest.StartCoroutine(attackedTarget.showSparkText());
                    }
                }
            }
        }
    }
}
