using System;
using Models;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 状態異常回復アクションを実行するクラスです。
	/// </summary>
	public class DelStateAction : BattleActionBase
	{
		// ------------------------------------------------------------------

		/// <summary>
		/// 状態異常回復アクションクラスのコンストラクタです。
		/// </summary>
		public DelStateAction() : base()
		{
		}

		// ------------------------------------------------------------------

		/// <summary>
		/// 状態異常型を取得します。
		/// </summary>
		/// <returns>
		/// 状態異常型。
		/// </returns>
		public Type GetStateType()
		{
			// A StateKey with no matching type yields null, which both checks refuse before
			// Process is reached.
			return BattleStateBase.GetStateType(this.StateKey);
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// アクションに必要な情報が設定されているかを確認する。
		/// </summary>
		/// <param name="battle">
		/// 戦闘ロジック。
		/// </param>
		/// <param name="unitStatus">
		/// ユニットステータス。
		/// </param> 
		/// <returns>
		/// アクション可の場合は true を、
		/// アクション不可の場合は false を返します。
		/// </returns>
		public override bool CanProcess(QuestBattle battle, UnitStatus unitStatus = null)
		{
			if (Target == null) {
				return false;
			}
			
			// Skills do not cure dying or dead units, while items check only that the target has
			// the state.
			if (Target.IsWillDead) {
				return false;
			}
			
			if (Target.IsDead) {
				return false;
			}
			
			Type stateType = this.GetStateType();
			if (stateType == null) {
				return false;
			}

			return true;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// アイテムによるアクションが可能かを確認する。
		/// </summary>
		/// <param name="battle">
		/// 戦闘オブジェクト。
		/// </param>
		/// <param name="unitStatus">
		/// ユニットステータスオブジェクト。
		/// </param>
		/// <returns>
		/// アイテムによるアクションが可能な場合は true を、
		/// アイテムによるアクションが不可能な場合は false を返します。
		/// </returns>
		public override bool CanItemProcess(QuestBattle battle, UnitStatus unitStatus = null)
		{
			if (Target == null) {
				return false;
			}
			
			Type stateType = this.GetStateType();
			
			if (stateType == null) {
				return false;
			}
			
			if (Target.HaveState(stateType) == false) {
				return false;
			}
			
			return true;
		}
		
		// ------------------------------------------------------------------
		
		
		/// <summary>
		/// アクション実行を行う
		/// </summary>
		/// <param name="battle">戦闘オブジェクト</param>
		/// <returns>アクションログ情報を返却する</returns>
		public override ActionLog Process(QuestBattle battle, UnitStatus unitStatus = null)
		{
			Type stateType = this.GetStateType();
			
			bool isDelSuccess = false;
			
			// Process does not check the state type for null; it relies on CanProcess having
			// refused that case.
			if (Target.HaveState(stateType))
			{
				// パラメータブースト効果確率補正を足す
				double probability = Probability + probabilityPlus;
				
				// A roll equal to the probability still succeeds; a probability of 1 or more
				// always removes the state, and 0 succeeds only on an exact 0 roll.
				if (GetNextDouble(0, 1) > probability)
				{
					isDelSuccess = false;
					Target.MissAttack();
				}
				else
				{
					// 状態異常解除
					Target.RemoveState(stateType);
					isDelSuccess = true;
				}
			}
			else
			{
				Target.MissAttack();
			}

			return new ActionLog()
			{
				Dt = DateTime.Now,
				LogType = "del_state",
				DelStateKey = StateKey,
				DelStateSuccess = isDelSuccess
			};
		}
	}
}
