/*
 * Runs one automatic attack turn for the player side. Start subscribes to the auto-battle toggle
 * and to each enemy's attacked and dead events, then launches every actable unit's attack as its
 * own coroutine in a shuffled order, 0.4 seconds apart. IsEnd waits for that launch loop, for
 * dying enemies and for own unit motions, then ends when auto battle is switched off, all enemies
 * are dead or all own units have acted. OnEnd removes the same handlers and chooses between
 * collecting drops, a wave change and the enemy's turn.
 */
using UnityEngine;
using System.Collections.Generic;

using Models;

using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;

using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
	public class AutoUserAttackSceneStateAction : UserAttackSceneStateAction
	{
		/// <summary>
		/// Shuffled indexes into the attackers list built in Start, giving the order in which units
		/// attack.
		/// </summary>
		private List<int> targetIds;
		/// <summary>
		/// Set when auto battle is toggled off, so IsEnd can stop the turn early.
		/// </summary>
		private bool changeToNormal = false;
		/// <summary>
		/// Stays false until Start has launched every attack, so IsEnd can't finish the turn in the
		/// middle of the launch loop.
		/// </summary>
		private bool isInitEnd = false;

		public AutoUserAttackSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		//
		private void shuffleTargetIds()
		{
			// Fisher–Yates shuffle in place: with 3 ids, index 2 swaps with a random index 0–2,
			// then index 1 with 0–1. Lists of 0 or 1 ids are left unchanged.
			int n = this.targetIds.Count;
			while (1 < n) {
				n--;
				int k = G.Instance.RND.Next (n + 1);
				var value = this.targetIds [k];
				this.targetIds [k] = this.targetIds [n];
				this.targetIds [n] = value;
			}
		}

		// virtual
		public override System.Collections.IEnumerator Start ()
		{
			Logger.Log ("start : AutoUserAttackSceneStateAction");

			// 自動バトルを終了させるイベントを設定
			this.Quest.battle.toggleAutoBattleHandler += this.onToggleAutoBattle;

			// 敵・死亡イベント設定
			foreach (UnitStatus unitStatus in this.Quest.battle.EnemyUnitStatuses) {
				if (unitStatus == null) {
					continue;
				}

				// 攻撃判定で消す可能性の為にイベント設定
				unitStatus.attackedHandler += this.OnEnemyAttacked;
				// 死亡判定で消す可能性の為にこの時点で処理追加
				unitStatus.deadHandler += this.OnEnemyDead;
			}

			// 最初にターゲットの敵を決める
			this.Quest.battle.InitTargetEnemy ();
			this.Quest.InvokeChangeTargetEnemy (false);

			// 順番
			List<UnitStatus> attackers = this.Quest.battle.GetActableUnits(true);
			this.targetIds = new List<int> ();
			// targetIds starts as 0..count-1, one entry per actable unit, before it is shuffled.
			for (int cnt = 0; cnt < attackers.Count; cnt++) {
				this.targetIds.Add (cnt);
			}
			this.shuffleTargetIds ();

			// 味方
			for (int cnt = 0; cnt < this.targetIds.Count; cnt++) {
				int targetIndex = this.targetIds [cnt];

				attackers [targetIndex].SetStartAction (true);

				// Get the default battle operation.
				var battleOpMan = attackers[targetIndex].GetBattleOperationManager();
				var battleOperation = battleOpMan.GetOperation("default");
					
				// Each attack runs as its own coroutine on the main object, so attacks overlap:
				// with three attackers they start at 0, 0.4 and 0.8 seconds.
				this.Quest.StartCoroutine (this.PlayerAction (attackers [targetIndex]));
				// バトルデータセットする情報は攻撃判定が終わった時点で送信
				this.Quest.battle.SetLastAction (null, null);

				yield return new WaitForSeconds (0.4f);
			}

			this.isInitEnd = true;

			yield return null;
		}

		// virtual
		public override void onToggleAutoBattle (bool currentState)
		{
			// Only switching auto battle off is recorded. Attacks already launched still play out,
			// since IsEnd first waits for dying enemies and unit motions.
			if (currentState == false) {
				// 自動バトルを終了する
				this.changeToNormal = true;
			}
		}

		// virtual
		public override bool IsEnd ()
		{
			if (isInitEnd == false)
				return false;


			// 敵でHPが0以下があった場合終了せず
			for (int cnt = 0; cnt < this.Quest.battle.EnemyUnitStatuses.Count; cnt++) {
				// Enemies marked as about to die keep the turn open until their deaths are
				// handled.
				if (this.Quest.battle.EnemyUnitStatuses [cnt].IsWillDead) {
					return false;
				}
			}

			// 味方モーション中なら終了せず
			for (int cnt = 0; cnt < this.Quest.battle.OwnUnitStatuses.Count; cnt++) {
				UnitStatus unitStatus = this.Quest.battle.OwnUnitStatuses [cnt];
				if (unitStatus == null) {
					continue;
				}

				UnitObject unitView = this.Quest.GetUnitObject (unitStatus);
				if (unitView.IsMoving) {
					return false;
				}
			}

			// 自動バトル解除
			if (this.changeToNormal == true) {
				return true;
			}

			// 敵がいなくなった
			if (this.Quest.battle.AllEnemyDead()) {
				return true;
			}

			// 味方全行動終了
			if (this.Quest.battle.AllOwnEndAction()) {
				return true;
			}

			return false;
		}
		// virtual
		public override void OnEnd ()
		{
			Logger.Log ("end : AutoUserAttackSceneStateAction");

			this.Quest.battle.toggleAutoBattleHandler -= this.onToggleAutoBattle;

			// 死亡イベント削除
			for (int cnt = 0; cnt < this.Quest.battle.EnemyUnitStatuses.Count; cnt++) {
				UnitStatus unitStatus = this.Quest.battle.EnemyUnitStatuses [cnt];
				if (unitStatus == null) {
					continue;
				}

				unitStatus.attackedHandler -= this.OnEnemyAttacked;
				unitStatus.deadHandler -= this.OnEnemyDead;
			}

			this.targetIds.Clear ();
			this.targetIds = null;

			// Dropped items take priority over both the wave change and the enemy turn. The early
			// auto-battle exit has no branch of its own and is routed the same way.
			if (this.Quest.DroppedObjectCount > 0 )
			{
				nextState = QuestBattleSceneState.GatheringDropItem;
			}
			else if (this.Quest.battle.AllEnemyDead())
			{
				// WAVE遷移
				nextState = QuestBattleSceneState.UpdateTurn;
			}
			else
			{
				nextState = QuestBattleSceneState.EnemyAttack;
			}
		}
	}
}
