/*
 * Base type for the states a unit carries in battle. Each state holds its strength, start turn,
 * duration and option, and exposes an icon, a tint and an efficacy category that subclasses
 * override. States are built from a string key through reflection, so each key must match a class
 * name in this namespace, and that class needs a public parameterless constructor.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 戦闘中に付与される状態の基底クラス
	/// </summary>
	public class BattleStateBase
	{
		/// <summary>
		/// Values are numbered in order starting from NormalType = 0.
		/// </summary>
		public enum BattleStateEfficacyType : int 
		{
			NormalType = 0,
			UpType,
			DownType,
			SpecialType,
			RateUpType,
			ExType_Mini,
			ExType_Adversity,
			ExType_Metamo,
			ExType_AutoCounter,
			ExType_Evocation,
		}
		
		public double effectFactor;	// 効果量
		public int startTurn;	// 有効ターン開始
		/// <summary>
		/// The value -1 means the state never expires; see noExpire.
		/// </summary>
		public int effectTurn;	// 効果ターン
		public string effectOption;	// 効果オプション
		/// <summary>
		/// Ability states are hidden from display by showEffect.
		/// </summary>
		public bool isAbility;	// 特性か
		
		/// <summary>
		/// 表示するかどうか
		/// </summary>
		/// <value><c>true</c> if show effect; otherwise, <c>false</c>.</value>
		public bool showEffect {
			get {
				if (isAbility) {
					return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// 有効ターンなし
		/// </summary>
		/// <value><c>true</c> if no expire; otherwise, <c>false</c>.</value>
		public bool noExpire {
			get {
				if (effectTurn == -1) {
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// 有効ターン終了
		/// </summary>
		/// <value>The expired turn.</value>
		public int expiredTurn {
			// For example, startTurn 3 with effectTurn 2 expires at turn 5. For a state that never
			// expires this gives startTurn - 1, so check noExpire first.
			get {
				return startTurn + effectTurn;
			}
		}
		
		public virtual string iconSpriteName
		{
			get {
				return String.Empty;
			}
		}
		
		public virtual Color unitColor
		{
			get {
				return new Color(1f, 1f, 1f, 1f);
			}
		}
		
		public virtual BattleStateEfficacyType EfficacyType {
			get {
				return BattleStateEfficacyType.NormalType;
			}
		}
		
		/// <summary>
		/// The first lookup uses only the namespace-qualified name, which Type.GetType resolves in
		/// the calling assembly or the core library. If that fails, the name is retried qualified
		/// with Assembly-CSharp. The result is null if neither lookup finds the type.
		/// </summary>
		public static Type GetStateType(string stateKey)
		{
			var clsName = "C.NewQuestBattle.Model.";
			var stateType = Type.GetType(clsName + stateKey);
			if (stateType == null) {
				stateType = Type.GetType(string.Format("C.NewQuestBattle.Model.{0},Assembly-CSharp", stateKey));
			}
			
			return stateType;
		}
		
		public static BattleStateBase GetState (string stateKey, double effectFactor, int startTurn, int effectTurn, string effectOption)
		{
			return GetState (stateKey, effectFactor, startTurn, effectTurn, effectOption, false);
		}
		
		/// <summary>
		/// Returns null for an unknown key. CreateInstance needs a public parameterless
		/// constructor, and the cast throws if the key names a type that does not derive from this
		/// one.
		/// </summary>
		public static BattleStateBase GetState (string stateKey, double effectFactor, int startTurn, int effectTurn, string effectOption, bool isAbility)
		{
			var stateType = GetStateType(stateKey);
			if (stateType == null) {
				return null;
			}
			
			var state = (BattleStateBase)Activator.CreateInstance (stateType);
			state.effectFactor = effectFactor;
			state.startTurn = startTurn;
			state.effectTurn = effectTurn;
			state.effectOption = effectOption;
			state.isAbility = isAbility;
			
			return state;
		}
		
		public virtual string getTypeValue(int type)
		{
			return string.Empty;
		}
	}
}
