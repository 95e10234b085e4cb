using System;
using System.Collections.Generic;
using Models;
using Utility;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 戦闘アクション基底クラスです。
	/// </summary>
	public class BattleActionBase : BattleActionDataStructure
	{
		// ------------------------------------------------------------------

		/// <summary>
		/// 戦闘アクション基底クラスのコンストラクタです。
		/// </summary>
		public BattleActionBase()
		{
			// ApitudeCardTypeFactor starts at 1 so that an unset affinity leaves damage or healing
			// unchanged; a fixedDamageRate of 0 means the normal damage formula is used.
			this.factorPlus = 0;
			this.ApitudeCardTypeFactor = 1;
			this.fixedDamageRate = 0;
			this.showDebugLog = false;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// カードアビリティ情報を取得または設定します。
		/// </summary>
		/// <value>
		/// カードアビリティ情報。
		/// </value>
		public CardAbilityStructure Ability { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// リーダースキル情報を取得または設定します。
		/// </summary>
		/// <value>
		/// リーダースキル情報。
		/// </value>
		public LeaderCardSkillStructure LeaderSkill { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// カードスキル情報を取得または設定します。
		/// </summary>
		/// <value>
		/// カードスキル情報。
		/// </value>
		public CardSkillStructure Skill { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// アイテムスキル情報を取得または設定します。
		/// </summary>
		/// <value>
		/// アイテムスキル情報。
		/// </value>
		public ItemStructure Item { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// リーダースキルゲームスコアを取得または設定します。
		/// </summary>
		/// <value>
		/// リーダースキルゲームスコア。
		/// </value>
		public int LeaderSkillGameScore { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// ダメージボーナス割合を取得または設定します。
		/// </summary>
		/// <value>
		/// ダメージボーナス割合。
		/// </value>
		public double factorPlus { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// 対象ユニットを取得または設定します。
		/// </summary>
		/// <value>
		/// ユニット状態の参照。
		/// </value>
		public UnitStatus Target { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// カード属性情報を取得または設定します。
		/// </summary>
		/// <value>
		/// カード属性情報。
		/// </value>
		public CardTypeStructure ApitudeCardType { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// カード属性ダメージ補正値を取得または設定します。
		/// </summary>
		/// <value>
		/// カード属性ダメージ補正値。
		/// </value>
		public double ApitudeCardTypeFactor { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// 効果実行回数を取得または設定します。
		/// </summary>
		/// <value>
		/// 効果実行回数。
		/// </value>
		/// <remarks>
		/// 本フィールドは「ダメージ分割」に使用されます。
		/// </remarks>
		public int ActionCount { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// 最大HPに対する固定ダメージ割合を取得または設定します。
		/// </summary>
		/// <value>
		/// 固定ダメージ割合。
		/// </value>
		public double fixedDamageRate { get; set; }

		// ------------------------------------------------------------------

		/// <summary>
		/// デバッグログを表示するかどうかを示す値を取得または設定します。
		/// </summary>
		/// <value>
		/// デバッグログを表示する場合は true を、表示しない場合は false を保持します。
		/// </value>
		public bool showDebugLog { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// ループ次数を取得または設定します
		/// </summary>
		/// <value>
		/// 1から始まった連携攻撃次数
		/// </value>
		public int LoopCount { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// RaidBbユーザー使用スキルかどうかを取得または設定します。
		/// </summary>
		/// <value>
		/// RaidBbユーザー使用スキルの場合は true 、そうでない場合は false を保持します。
		/// </value>
		public bool IsRaidBbUserAttack { get; set; }
		
		// ------------------------------------------------------------------

		/// <summary>
		/// 効果係数ボーナスを取得または設定します。
		/// </summary>
		/// <value>
		/// 効果係数ボーナス。
		/// </value>
		/// <remarks>
		/// 本フィールドは「パラメータブースト」用に使用されます。
		/// </remarks>
		public double effectFactorPlus { get; set; }

		// ------------------------------------------------------------------
		
		/// <summary>
		/// 効果ターンボーナスを取得または設定します。
		/// </summary>
		/// <value>
		/// 効果ターンボーナス。
		/// </value>
		/// <remarks>
		/// 本フィールドは「パラメータブースト」用に使用されます。
		/// </remarks>
		public int effectTurnPlus { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// 効果確率ボーナスを取得または設定します。
		/// </summary>
		/// <value>
		/// 効果確率ボーナス。
		/// </value>
		/// <remarks>
		/// 本フィールドは「パラメータブースト」用に使用されます。
		/// </remarks>
		public double probabilityPlus { get; set; }
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// アクションに必要な情報が設定されているかを確認します。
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
		public virtual bool CanProcess(QuestBattle battle, UnitStatus unitStatus)
		{
			// Subclasses must override this method; the base refuses every action so an unmapped
			// type never runs.
			return false;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// アイテムによるアクションが可能かを確認します。
		/// </summary>
		/// <param name="battle">
		/// 戦闘オブジェクト。
		/// </param>
		/// <param name="unitStatus">
		/// ユニットステータス。
		/// </param>
		/// <returns>
		/// アイテムによるアクションが可能な場合は true を、
		/// アイテムによるアクションが不可能な場合は false を返します。
		/// </returns>
		public virtual bool CanItemProcess(QuestBattle battle, UnitStatus unitStatus)
		{
			return false;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// アクション実行を行います。
		/// </summary>
		/// <param name="battle">戦闘オブジェクト</param>
		/// <param name="unitStatus">アクション行動を行うユニットのステータス</param>
		/// <returns>アクションログ情報を返します。</returns>
		public virtual ActionLog Process(QuestBattle battle, UnitStatus unitStatus)
		{
			// The base produces no log; only the subclasses that override this method perform an
			// action.
			return null;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// 対象ユニットを設定します。
		/// </summary>
		/// <param name="target">
		/// ユニット状態の参照。
		/// </param>
		public void SetTarget(UnitStatus target)
		{
			this.Target = target;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary> 
		/// カード属性情報を設定します。
		/// </summary>
		/// <param name="cardType">
		/// カード属性情報。
		/// </param>
		public void SetApitudeCardType(CardTypeStructure cardType)
		{
			this.ApitudeCardType = cardType;
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// カード属性ダメージ補正値を設定します。
		/// </summary>
		/// <param name="factor">
		/// カード属性ダメージ補正値。
		/// </param>
		public void SetApitudeCardTypeFactor(double factor)
		{
			this.ApitudeCardTypeFactor = factor;
		}

		// ------------------------------------------------------------------

		/// <summary>
		/// 2つの値のランダム値を取得します。
		/// </summary>
		/// <param name="min">
		/// 最小値。
		/// </param>
		/// <param name="max">
		/// 最大値。
		/// </param>
		/// <returns>
		/// 最小値から最大値までの間のランダム値。
		/// </returns>
		public double GetNextDouble(double min, double max)
		{
			// NextDouble is in [0,1), so the result lies in [min,max); for example min 1.2 and max
			// 1.5 with a draw of 0.5 gives 1.35.
			return (Singleton<G>.Instance.RND.NextDouble()) * (max - min) + min;
		}

		// ------------------------------------------------------------------
		
		/// <summary>
		/// 通常攻撃スキルリストを取得します。
		/// </summary>
		/// <param name="unit">
		/// ユニット状態。
		/// </param>
		/// <returns>
		/// 通常攻撃アクション設定リスト。
		/// </returns>
		public static List<BattleActionBase> GetNormalAttackActions(UnitStatus unit)
		{
			// A normal attack uses a fixed factor of 1 with no critical scaling beyond the unit's
			// own, and its affinity type is the attacker's own card type.
			var attackAction = new AttackAction();
			attackAction.ActionType = "attack";
			attackAction.EffectFactorMin = 1;
			attackAction.EffectFactorMax = 1;
			attackAction.CriticalRateFactor = 1;
			// Dereferences unit.ucard.Card, so a unit without a card throws here.
			attackAction.SetApitudeCardType(unit.ucard.Card.Type);
			attackAction.SetApitudeCardTypeFactor(1);
			return (new List<BattleActionBase>() {
				attackAction
			});
		}

		// ------------------------------------------------------------------

		/// <summary>
		/// Double 値のデバッグログを表示します。。
		/// </summary>
		/// <param name="doubleValue">
		/// double 値。
		/// </param>
		public void DebugLog(double doubleValue)
		{
			// Logging is off by default from the constructor and has to be switched on per action.
			if (showDebugLog) {
				Logger.Log(doubleValue);
			}
		}

		// ------------------------------------------------------------------

		/// <summary>
		/// float 値のデバッグログを表示します。。
		/// </summary>
		/// <param name="floatValue">
		/// float 値。
		/// </param>
		public void DebugLog(float floatValue)
		{
			if (showDebugLog) {
				Logger.Log(floatValue);
			}
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// int 値のデバッグログを表示します。。
		/// </summary>
		/// <param name="intValue">
		/// int 値。
		/// </param>
		public void DebugLog(int intValue)
		{
			if (showDebugLog) {
				Logger.Log(intValue);
			}
		}
		
		// ------------------------------------------------------------------
		
		/// <summary>
		/// 文字列のデバッグログを表示します。。
		/// </summary>
		/// <param name="strValue">
		/// 文字列。
		/// </param>
		public void DebugLog(string strValue)
		{
			if (showDebugLog) {
				Logger.Log(strValue);
			}
		}

		// ------------------------------------------------------------------
	}
}
