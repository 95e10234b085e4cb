/*
 * Holds the configuration of one battle action, compares two configurations field by field, and
 * turns a configuration into a runnable action. ToObject copies the same data fields that
 * SameValue compares, and it also sets ActionCount.
 */
using Models;
using Utility;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 戦闘アクション用データ構造体です。
	/// </summary>
	public class BattleActionDataStructure : BaseStructure
	{
		// ------------------------------------------------------------------

		/// <summary>
		/// 戦闘アクション用データ構造体のコンストラクタです。
		/// </summary>
		public BattleActionDataStructure()
		{
		}
		
		// ------------------------------------------------------------------
	
		/// <summary>
		/// アクション種別を取得または設定します。
		/// </summary>
		/// <value>
		/// アクション種別。
		/// </value>
		public string ActionType { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// 効果係数(最小)を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果係数(最小)。
		/// </value>
		public double EffectFactorMin { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// 効果係数(最大)を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果係数(最大)。
		/// </value>
		public double EffectFactorMax { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// クリティカル係数を取得または設定します。
		/// </summary>
		/// <value>
		/// クリティカル係数。
		/// </value>
		public double CriticalRateFactor { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 状態名称文字列を取得または設定します。
		/// </summary>
		/// <value>
		/// 状態名称文字列。
		/// </value>
		public string StateKey { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 効果確率を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果確率。
		/// </value>
		public double Probability { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 効果オプション文字列を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果オプション文字列。
		/// </value>
		public string EffectOption { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// 回復区分を取得または設定します。
		/// </summary>
		/// <value>
		/// 回復区分。
		/// </value>
		public string CureTypeKey { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// 持続ターン数を取得または設定します。
		/// </summary>
		/// <value>
		/// 持続ターン数。
		/// </value>
		public int EffectTurn { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 効果対象区分を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果対象区分。
		/// </value>
		public string TargetSelectKey { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// 指定したデータ構造体が等しいかを取得します。
		/// </summary>
		/// <param name="x">
		/// 戦闘アクション用データ構造体。
		/// </param>
		/// <param name="y">
		/// 戦闘アクション用データ構造体。
		/// </param>
		public static bool SameValue(BattleActionDataStructure x, BattleActionDataStructure y)
		{
			// Two nulls count as equal, while a single null counts as different. The ten data
			// fields are then compared in turn: strings by value and doubles by exact equality, so
			// factors that differ only by rounding are treated as different.
			if (x == null && y == null) {
				return true;
			}

			if (x == null || y == null) {
				return false;
			}

			if (x.ActionType != y.ActionType) {
				return false;
			}
			
			if (x.EffectFactorMin != y.EffectFactorMin) {
				return false;
			}
			
			if (x.EffectFactorMax != y.EffectFactorMax) {
				return false;
			}
			
			if (x.CriticalRateFactor != y.CriticalRateFactor) {
				return false;
			}
			
			if (x.StateKey != y.StateKey) {
				return false;
			}
			
			if (x.Probability != y.Probability) {
				return false;
			}
			
			if (x.EffectOption != y.EffectOption) {
				return false;
			}

			if (x.CureTypeKey != y.CureTypeKey) {
				return false;
			}
			
			if (x.EffectTurn != y.EffectTurn) {
				return false;
			}

			if (x.TargetSelectKey != y.TargetSelectKey) {
				return false;
			}
			
			return true;
		}
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 戦闘アクションオブジェクトへ変換します。
		/// </summary>
		/// <returns>
		/// 戦闘アクションオブジェクト。
		/// </returns>
		public BattleActionBase ToObject()
		{
			BattleActionBase obj;
			// Each known ActionType string maps to one action subclass. Any other value, null
			// included, returns null, so an unrecognised type produces no action.
			if (this.ActionType == "attack") {
				obj = new AttackAction();
			}
			else if (this.ActionType == "cure") {
				obj = new CureAction();
			}
			else if (this.ActionType == "del_state") {
				obj = new DelStateAction();
			}
			else if (this.ActionType == "set_state") {
				obj = new SetStateAction();
			}
			else {
				return null;
			}

			// Copies the data fields onto the new action and resets ActionCount to 1, so the
			// action starts unsplit. Target, Skill and the other runtime members of
			// BattleActionBase keep their constructor defaults. AttackAction, CureAction and
			// DelStateAction reject the action in CanProcess until a Target is set.
			obj.ActionType = this.ActionType;
			obj.EffectFactorMin = this.EffectFactorMin;
			obj.EffectFactorMax = this.EffectFactorMax;
			obj.EffectTurn = this.EffectTurn;
			obj.CriticalRateFactor = this.CriticalRateFactor;
			obj.StateKey = this.StateKey;
			obj.Probability = this.Probability;
			obj.EffectOption = this.EffectOption;
			obj.CureTypeKey = this.CureTypeKey;
			obj.ActionCount = 1;
			obj.TargetSelectKey = this.TargetSelectKey;
			return obj;
		}
	}
}
