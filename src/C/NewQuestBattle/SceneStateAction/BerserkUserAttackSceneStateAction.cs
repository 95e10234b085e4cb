/*
 * Runs the forced attack turn for own units in the Berserk state, followed by one single action
 * from a unit in the Evoked state. Start subscribes to the auto-battle toggle and to enemy
 * attacked and dead events, launches each berserker's attack in shuffled order 0.4 seconds apart,
 * then starts the evoked unit's action. IsEnd waits for dying enemies and own unit motions, and
 * ends once all enemies are dead or every berserk and evoked unit has acted. OnEnd removes the
 * handlers and sends any units that have not acted yet to the jump, auto or manual attack states.
 */
using UnityEngine;
using System.Collections.Generic;

using Models;

using C.NewQuestBattle.Model;
using C.NewQuestBattle.ViewModel;

using Utility;

namespace C.NewQuestBattle.SceneStateAction
{
	public class BerserkUserAttackSceneStateAction : UserAttackSceneStateAction
	{
		/// <summary>
		/// Shuffled indexes into the attackers list, covering only the units in the Berserk state.
		/// </summary>
		private List<int> targetIds;
		private bool changeToNormal = false;
		private bool isInitEnd = false;
		/// <summary>
		/// Index in attackers of the Evoked unit, or -1 when there is none.
		/// </summary>
		private int evokedId;

		public BerserkUserAttackSceneStateAction (NewQuestBattleMain context) : base (context)
		{
		}

		//
		private void shuffleTargetIds()
		{
			// In-place Fisher–Yates shuffle, the same as the one in the auto attack state; lists
			// of 0 or 1 entries are unchanged.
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
			Logger.Log ("start : BerserkUserAttackSceneStateAction");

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
			this.evokedId = -1;
			for (int cnt = 0; cnt < attackers.Count; cnt++) {
				// A unit with both states is treated as a berserker because of the else-if. If
				// several units are Evoked, the last one found overwrites evokedId, so only that
				// one acts here.
				if(attackers[cnt].HaveState<Berserk>())
				{
					this.targetIds.Add (cnt);
				}else if(attackers[cnt].HaveState<Evoked>())
				{
					this.evokedId = cnt;
				}
			}
			this.shuffleTargetIds ();

			// まずは狂化した味方全員
			for (int cnt = 0; cnt < this.targetIds.Count; cnt++) {
				int targetIndex = this.targetIds [cnt];

				attackers [targetIndex].SetStartAction (true);
				this.Quest.StartCoroutine (this.PlayerAction (attackers [targetIndex]));
				// バトルデータセットする情報は攻撃判定が終わった時点で送信
				this.Quest.battle.SetLastAction (null, null);

				yield return new WaitForSeconds (0.4f);
			}

			// 狂化になるより覚醒単発が後に見えるように
			if (this.evokedId >= 0) {
				this.Quest.StartCoroutine (this.EvokedPlayerAction2 (attackers [this.evokedId]));
			}

			this.isInitEnd = true;

			yield return null;
		}

		public System.Collections.IEnumerator EvokedPlayerAction2(UnitStatus unitStatus)
		{
			List<UserCardSkillStructure> skills = unitStatus.USkills;

			// Picks a uniformly random skill, for example index 0–2 out of three skills. With no
			// skills, or when CanUseSkill rejects the pick, the unit acts with a null skill.
			UserCardSkillStructure skill = (skills.Count > 0) ? skills [G.Instance.RND.Next (skills.Count)] : null;
			if (!unitStatus.CanUseSkill (skill)) {
				skill = null;
			}
			unitStatus.SetStartAction (true);
			// The unit is added to PlayUnit before its action coroutine starts.
			this.PlayUnit.Add (unitStatus);

			this.Quest.StartCoroutine (this.PlayerAction (unitStatus, skill));
			// バトルデータセットする情報は攻撃判定が終わった時点で送信
			if (skill != null) {
				// The chosen skill, or null, is stored as the last action to match what
				// PlayerAction was given.
				this.Quest.battle.SetLastAction (skill.Skill, null);
			} else {
				this.Quest.battle.SetLastAction (null, null);
			}

			yield return null;
		}

		// virtual
		public override void onToggleAutoBattle (bool currentState)
		{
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

			// 敵がいなくなった
			if (this.Quest.battle.AllEnemyDead()) {
				return true;
			}

			// 狂化・覚醒の味方が全員行動終了
			if (this.Quest.battle.AllBerserkerPlayerEndAction() && this.Quest.battle.AllEvokedEndAction()) {
				return true;
			}

			return false;
		}
		// virtual
		public override void OnEnd ()
		{
			Logger.Log ("end : BerserkUserAttackSceneStateAction");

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

			// A cleared wave or a fully spent side goes to drop gathering first if drops exist.
			// Otherwise the other own units still act through jump, auto or manual attack, in that
			// priority.
			if (this.Quest.battle.AllEnemyDead ()) {
				// WAVE遷移
				if (this.Quest.DroppedObjectCount > 0) {
					nextState = QuestBattleSceneState.GatheringDropItem;
				} else {
					nextState = QuestBattleSceneState.UpdateTurn;
				}
			} else if (this.Quest.battle.AllOwnEndAction ()) {
				if (this.Quest.DroppedObjectCount > 0) {
					nextState = QuestBattleSceneState.GatheringDropItem;
				} else {
					nextState = QuestBattleSceneState.EnemyAttack;
				}
			} else if (this.Quest.battle.NeedToUseJumpUnitAttack ()) {
				nextState = QuestBattleSceneState.JumpUnitAttack;
			} else if (this.Quest.battle.isAutoBattle) {
				nextState = QuestBattleSceneState.AutoUserAttack;
			} else {
				nextState = QuestBattleSceneState.UserAttack;
			}
		}
	}
}
