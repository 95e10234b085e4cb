/*
 * Runs the phase in which units that can leap at the enemy attack before the normal turn. Start
 * subscribes to the auto-battle toggle and to each enemy's attacked and dead events, resets the
 * target, and launches two coroutines, one for the player side and one for the enemy side. Each
 * coroutine starts its side's jumping attackers one at a time, 0.4 seconds apart. IsEnd polls
 * until no unit is pending death or moving, then ends once a side is wiped out or every jumping
 * attacker has finished. OnEnd removes the same handlers and picks the next state from that
 * outcome.
 */
using System.Collections;
using System.Collections.Generic;
using C.NewQuestBattle.Model;
using UnityEngine;

namespace C.NewQuestBattle.SceneStateAction
{
	public class JumpUnitAttackSceneStateAction : UserAttackSceneStateAction
	{
		/// <summary>
		/// 自動戦闘のオンオフが切り替わったらtrueにする
		/// </summary>
		private bool changeToNormal = false;

		/// <summary>
		/// 終了チェック開始
		/// </summary>
		private bool isInitEnd = false;

		/// <summary>
		/// 使用する助っ人スキルのId
		/// </summary>
		private int evokedId = 0;

		public JumpUnitAttackSceneStateAction(NewQuestBattleMain context) : base(context) { }

		/// <summary>
		/// ステートを実行する前にやりたいこと書く
		/// </summary>
		public override IEnumerator Start()
		{
			Logger.Log("★start : JumpUnitAttackSceneStateAction");
			// OnEnd removes this handler, so the subscription lasts only as long as this state.
			Quest.battle.toggleAutoBattleHandler += onToggleAutoBattle;

			// Null slots are skipped here and again in OnEnd, so the subscribe and unsubscribe
			// loops stay symmetric.
			for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++) {
				var enemyStatus = Quest.battle.EnemyUnitStatuses[i];
				if (enemyStatus == null) continue;
				enemyStatus.attackedHandler += OnEnemyAttacked;
				enemyStatus.deadHandler += OnEnemyDead;
			}

			Quest.battle.InitTargetEnemy();
			Quest.InvokeChangeTargetEnemy(false);

			// Both sides run at once. Start does not wait for either coroutine, so the attacks are
			// still in progress when IsEnd begins polling.
			Quest.StartCoroutine(AttackActions(true));
			Quest.StartCoroutine(AttackActions(false));

			// This is set once the coroutines are launched, not when they finish. Completion is
			// detected later by AllJumpingAttackUnitEndAction in IsEnd.
			isInitEnd = true;

			yield return null;
		}

		/// <summary>
		/// 飛び掛かって攻撃するキャラの攻撃
		/// </summary>
		/// <param name="isPlayer"></param>
		/// <returns></returns>
		public IEnumerator AttackActions(bool isPlayer)
		{
			var attackers = Quest.battle.GetJumpAttackUnits(isPlayer);

			for( int i = 0 ; i < attackers.Count ; ++i ){//飛び掛かって攻撃できるユニット
				var attacker = attackers[i];
				// Each attacker is flagged as started before its PlayerAction coroutine begins.
				// The loop does not wait for that coroutine, so attacks overlap after the 0.4
				// second gap.
				attacker.SetStartAction(true);
				Quest.StartCoroutine(PlayerAction(attacker, null, null));
				Quest.battle.SetLastAction(null, null);

				//すぐに殴りかかったら見えない(仕様)
				yield return new UnityEngine.WaitForSeconds(0.4f);
			}

			yield return null;
		}

		/// <summary>
		/// 自動戦闘のオンオフでの切り替え
		/// (このフラグだけ見て通ってくることもある)
		/// </summary>
		/// <param name="currentState"></param>
		public override void onToggleAutoBattle(bool currentState)
		{
			// Only switching auto battle off sets the flag. Switching it on leaves the flag
			// unchanged.
			if (!currentState) {
				changeToNormal = true;
			}
		}

		public override bool IsEnd()
		{
			//初期化が終わってない
			if (!isInitEnd) return false;

			//HPが終わってる
			//助っ人スキルで位置の移動が終わってない

			for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++) {
				// Any own or enemy unit still flagged IsWillDead keeps the state running. This
				// means a side is not judged dead until pending deaths resolve.
				if (Quest.battle.OwnUnitStatuses[i].IsWillDead) {
					return false;
				}
			}
			for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++) {
				if (Quest.battle.EnemyUnitStatuses[i].IsWillDead) {
					return false;
				}
			}

			// Units still moving on screen also hold the state open. Null statuses are skipped
			// before looking up their objects.
			for (var i = 0; i < Quest.battle.OwnUnitStatuses.Count; i++) {
				var status = Quest.battle.OwnUnitStatuses[i];
				if (status == null) continue;
				var unit = Quest.GetUnitObject(status);
				if (unit.IsMoving) {
					return false;
				}
			}

			for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++) {
				var status = Quest.battle.EnemyUnitStatuses[i];
				if (status == null) continue;
				var unit = Quest.GetUnitObject(status);
				if (unit.IsMoving) {
					return false;
				}
			}

			// These checks only run once nothing is dying or moving. A wipe-out on either side
			// ends the phase before the jumping attackers finish.
			if (Quest.battle.AllEnemyDead()) {
				return true;
			}
			if (Quest.battle.AllOwnDead()) {
				return true;
			}
			if (Quest.battle.AllJumpingAttackUnitEndAction()) {
				return true;
			}
			return false;
		}

		public override void OnEnd()
		{
			Logger.Log("end : JumpUnitAttackSceneStateAction");
			Quest.battle.toggleAutoBattleHandler -= onToggleAutoBattle;

			for (var i = 0; i < Quest.battle.EnemyUnitStatuses.Count; i++) {
				var enemyStatus = Quest.battle.EnemyUnitStatuses[i];
				if (enemyStatus == null) continue;
				enemyStatus.attackedHandler -= OnEnemyAttacked;
				enemyStatus.deadHandler -= OnEnemyDead;
			}


			// If all enemies are dead, the next state is drop gathering when any dropped objects
			// exist, otherwise UpdateTurn. For example, two drops lead to GatheringDropItem and
			// zero drops lead to UpdateTurn.
			if (Quest.battle.AllEnemyDead()) {
				// ドロップアイテムがあったら獲得演出へ
				if (Quest.DroppedObjectCount > 0) {
					nextState = QuestBattleSceneState.GatheringDropItem;
				}
				else {
					nextState = QuestBattleSceneState.UpdateTurn;
				}
			}
			else {
				// If enemies remain and every own unit has acted, play passes to the enemy, after
				// drop gathering if there are drops. Otherwise control returns to the user attack
				// state, either the auto or the manual variant.
				if (Quest.battle.AllOwnEndAction()) {
					// ドロップアイテムがあったら獲得演出へ
					if (Quest.DroppedObjectCount > 0) {
						nextState = QuestBattleSceneState.GatheringDropItem;
					}
					else {
						nextState = QuestBattleSceneState.EnemyAttack;
					}
				}
				else {
					if (Quest.battle.isAutoBattle) {
						nextState = QuestBattleSceneState.AutoUserAttack;
					}
					else {
						nextState = QuestBattleSceneState.UserAttack;
					}
				}
			}
		}
	}
}
