/*
 * Restores the Target's HP or MP, or revives a dead Target, according to CureTypeKey. CanProcess
 * gates skill use and CanItemProcess gates item use, each with its own rules. Process computes the
 * amount from an effect factor and applies it through the target's update methods. It logs both
 * the planned amount and the amount actually applied.
 */
using System;
using Models;
using Utility;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 回復アクションを実行するためのクラスです
	/// </summary>
	public class CureAction : BattleActionBase
	{
		// -------------------------------------------------------------------

		/// <summary>
		/// 回復アクションのコンストラクタです。
		/// </summary>
		public CureAction() : base()
		{
		}

		// -------------------------------------------------------------------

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
			// For skills, HP and MP cures are refused when the target is dead or will die, and MP
			// cures also when MP is already full. Revival and unknown keys pass whenever a Target
			// is set.
			if (Target == null) {
				return false;
			}

			if (CureTypeKey == "hp")
			{
				if (Target.IsWillDead)
				{
					return false;
				}
				if (Target.IsDead)
				{
					return false;
				}
			}
			else if (CureTypeKey == "mp")
			{
				if (Target.IsMaxMp)
				{
					return false;
				}
				if (Target.IsWillDead)
				{
					return false;
				}
				if (Target.IsDead)
				{
					return false;
				}
			}
			else if (CureTypeKey == "regeneration")
			{
				// 蘇生の場合はenemyにも適応したいので、条件はここでは記入しない
			}

			return true;
		}

		// -------------------------------------------------------------------
		
		/// <summary>
		/// アイテムによるアクションが可能かを確認する。
		/// </summary>
		/// <param name="battle">
		/// 戦闘オブジェクト。
		/// </param>
		/// <param name="unitStatus">
		/// ユニットステータス。
		/// </param>
		/// <returns>
		/// アイテムによるアクションが可能な場合は true をアイテムによるアクションが不可能な場合は false を返します。
		/// </returns>
		public override bool CanItemProcess(QuestBattle battle, UnitStatus unitStatus = null)
		{
			// Item use is stricter about waste: HP items need a target below max HP, MP items need
			// one below max MP, and revival items need a dead target. IsWillDead is not checked
			// here.
			if (Target == null) {
				return false;
			}
			
			if (CureTypeKey == "hp")
			{
				if (Target.IsMaxToughness)
				{
					return false;
				}
				if (Target.IsDead)
				{
					return false;
				}
			}
			else if (CureTypeKey == "mp")
			{
				if (Target.IsMaxMp)
				{
					return false;
				}
				if (Target.IsDead)
				{
					return false;
				}
			}
			else if (CureTypeKey == "regeneration")
			{
				if (!(Target.IsDead))
				{
					return false;
				}
			}

			return true;
		}

		// -------------------------------------------------------------------

		/// <summary>
		/// アクション実行を行う
		/// </summary>
		/// <param name="battle">戦闘オブジェクト</param>
		/// <returns>アクションログ情報を返却する</returns>
		public override ActionLog Process(QuestBattle battle, UnitStatus unitStatus = null)
		{
			double effectFactor = 1;

			// This uses the same leader-score interpolation as AttackAction, and otherwise a
			// uniform roll between the bounds. effectFactorPlus is added before the aptitude
			// factor multiplies, so the bonus is scaled as well.
			if (LeaderSkill != null)
			{
				double leaderSkillBonus = (this.LeaderSkillGameScore * 0.01);
				effectFactor = EffectFactorMax * leaderSkillBonus + EffectFactorMin * (1 - leaderSkillBonus);
			}
			else
			{
				effectFactor = GetNextDouble(EffectFactorMin, EffectFactorMax);
			}

			effectFactor += effectFactorPlus;
			
			if( unitStatus != null && ApitudeCardType != null ){
				CardTypeStructure unitCardType = unitStatus.ucard.Card.Type;
				if(unitCardType.Id == ApitudeCardType.Id){
					effectFactor *= ApitudeCardTypeFactor;
				}
			}
			
			int plusHp = 0;
			int plusHealToughness = 0;
			
			// For an HP cure, the factor is scaled by the caster's Heal stat when a caster is
			// given, then applied to the target's max HP. The target's own Heal then adds a flat
			// amount. Example: factor 0.3 on max HP 2000 gives 600 plus that bonus.
			if (CureTypeKey == "hp")
			{
				// ユニットステータスが設定されている場合
				if( unitStatus != null )
				{
					//　回復力ステータスに補正値を掛けて算出
					effectFactor *= unitStatus.Heal * battle.battleCond.HealUpdateToughnessFactor2;
				}
				
				plusHp = (int)(Target.MaxToughness * effectFactor);

				// キャラクターの持つ回復補正値を回復量に付加
				plusHp += (int)(Target.Heal * battle.battleCond.HealUpdateToughnessFactor);
				
				// メインとなる回復
				plusHealToughness = Target.UpdateToughness(plusHp);
			}
			else if (CureTypeKey == "mp")
			{
				// An MP cure scales by the target's MpHealFactor and max MP, with no flat bonus.
				effectFactor *= Target.MpHealFactor;
				plusHp = (int)(Target.MaxMp * effectFactor);
				plusHealToughness = Target.UpdateMp(plusHp);
			}
			else if(CureTypeKey == "regeneration")
			{
				// Revival clears all states and marks the unit alive before healing. It heals
				// without the target's flat Heal bonus and then calls Regenerate. A living target
				// gets a miss instead.
				if( Target.IsDead)
				{
					// 死亡状態だったら、HPを回復して生存にする

					// すべての状態異常を解除
					Target.RemoveAllState();
					
					// 死亡状態を解除
					Target.SetAsAlive();
					
					// ユニットステータスが設定されている場合
					if( unitStatus != null )
					{
						//　回復力ステータスに補正値を掛けて算出
						effectFactor *= unitStatus.Heal * battle.battleCond.HealUpdateToughnessFactor2;
					}
					
					plusHp = (int)(Target.MaxToughness * effectFactor);

					// メインとなる回復
					plusHealToughness = Target.UpdateToughness(plusHp);
					
					// アビリティを再生成
					this.Target.Regenerate();
				}
				else
				{
					// 死んでなかったら、ミスアタック扱い。
					Target.MissAttack();
				}
			}

			// UpdateValue holds the planned amount and RealUpdateValue holds what the update
			// method returned. Both stay 0 for a missed revival.
			return new ActionLog()
			{
				Dt = DateTime.Now,
				LogType = "cure",
				CureTypeKey = CureTypeKey,
				UpdateValue = plusHp,
				RealUpdateValue = plusHealToughness
			};
		}
	}
}
