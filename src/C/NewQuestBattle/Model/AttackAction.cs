/*
 * Resolves one attack action of a unit against its Target and returns the ActionLog that describes
 * the hit. Process builds an effect factor from either the leader-skill score or a random roll. It
 * then sends percentage-HP skills to ExAttack and every other attack to Attack. Attack takes a
 * base value from CalcDamage or fixedDamageRate and applies a chain of multipliers read from
 * battle.battleCond and from unit states. It then handles auto counters, instant death, the
 * absolute shield and the HP updates. Several steps act only when LoopCount + 1 equals
 * ActionCount, which marks the final hit of a split action.
 */
using System;
using System.Collections.Generic;
using Models;
using Utility;

namespace C.NewQuestBattle.Model
{
	/// <summary>
	/// 攻撃アクションを実行するためのクラスです
	/// </summary>
	public class AttackAction : BattleActionBase
    {
        // ------------------------------------------------------------------

        /// <summary>
        /// 乱数を使用しないかを格納するフラグです。
        /// </summary>
        public bool NoRandomNess = false;

        // ------------------------------------------------------------------

        /// <summary>
        /// 攻撃アクションのコンストラクタです
        /// </summary>
        public AttackAction()
            : base()
        {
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
        public override bool CanProcess(QuestBattle battle, UnitStatus unitStatus)
        {
            // An attack needs a living target, so a null or dead Target makes the action
            // unavailable.
            if (Target == null) {
                return false;
            }
            
            if (Target.IsDead) {
                return false;
            }
            
            return true;
        }

        // ------------------------------------------------------------------

        /// <summary>
        /// 開始ログを表示します。
        /// </summary>
        /// <param name="unitStatus">ユニットステータス</param>
        private void startProcessLog(UnitStatus unitStatus)
        {
            // Writes a header naming the acting card and the source of the action, and outputs
            // nothing unless showDebugLog is true. The sources are checked in the order leader
            // skill, skill, ability, item, so the first non-null one is the one reported.
            DebugLog("-----------------------------------------");
            DebugLog("Position : " + unitStatus.deckPosition);
            DebugLog("CardId : " + unitStatus.ucard.Card.Id);
            if (LeaderSkill != null)
            {
                DebugLog("leader skill");
                DebugLog("Id : " + this.LeaderSkill.Id);
            }
            else if (Skill != null)
            {
                DebugLog("skill");
                DebugLog("Id : " + this.Skill.Id);
            }
            else if (Ability != null)
            {
                DebugLog("Ability");
                DebugLog("Id : " + this.Ability.Id);
            }
            else if (Item != null)
            {
                DebugLog("Item");
                DebugLog("Id : " + this.Item.Id);
            }
            else
            {
                DebugLog("NormalAttack");
            }
            DebugLog("-----------------------------------------");
        }

        // ------------------------------------------------------------------

        /// <summary>
        /// アクション実行を行う
        /// </summary>
        /// <param name="battle">戦闘オブジェクト</param>
        /// <param name="unitStatus">アクション行動を行うユニットのステータス</param>
        /// <returns>アクションログ情報を返す</returns>
        public override ActionLog Process(QuestBattle battle, UnitStatus unitStatus)
        {
            this.startProcessLog(unitStatus);
            double effectFactor = 1;
            
            if (LeaderSkill != null) {
                // Leader skills interpolate linearly between EffectFactorMin and EffectFactorMax,
                // using the game score as a percentage. For example, score 50 with min 1.0 and max
                // 2.0 gives 0.5 * 2.0 + 0.5 * 1.0 = 1.5.
                double leaderSkillBonus = (this.LeaderSkillGameScore * 0.01);
                effectFactor = EffectFactorMax * leaderSkillBonus + EffectFactorMin * (1 - leaderSkillBonus);
                // The user's leader-skill bonuses, the general one and the one for the attacker's
                // attribute key, are multiplied in only when the target is not a player unit.
                if (!(Target.IsPlayerUnit)) {
                    effectFactor *= Singleton<G>.Instance.User.St.GetEffectiveBonus("leader_skill");
                    effectFactor *= Singleton<G>.Instance.User.St.GetEffectiveAttrTypeBonus("leader_skill", unitStatus.ucard.Card.Type.KeyName);
                }
            } else {
                // Other attacks roll uniformly between the two bounds, both shifted by factorPlus.
                // GetNormalAttackActions sets min and max to 1, so with factorPlus 0 a normal
                // attack gets a factor of exactly 1.
                effectFactor = GetNextDouble(factorPlus + EffectFactorMin, factorPlus + EffectFactorMax);
            }
            
            // For a raid skill used by the user, each special effect that the skill reports as
            // available for "raid" at the current local time multiplies the factor.
            if (IsRaidBbUserAttack && Skill != null) {
                DateTime now = DateTime.Now;
                List<BattleSpEffectSkillStructure> spSkills = Skill.GetAvailSpEffects("raid", now);
                foreach (var spSkill in spSkills) {
                    effectFactor *= spSkill.EffectFactor;
                }
            }
            
            // Percentage-HP skills skip the regular damage pipeline entirely.
            if (Skill != null && Skill.SpecialAttack == "InexorablyPercentDamage") {
                return ExAttack(battle, unitStatus, effectFactor);
            }
            return Attack(battle, unitStatus, effectFactor);
        }

        // ------------------------------------------------------------------
		
		/// <summary>
		/// ダメージを計算します。
		/// </summary>
		/// <returns>
		/// ダメージ計算結果
		/// </returns>
		/// <param name='battle'>
		/// バトルオブジェクト
		/// </param>
		/// <param name='attacker'>
		/// 攻撃者
		/// </param>
		/// <param name='target'>
		/// ターゲット
		/// </param>
		public double CalcDamage(QuestBattle battle, UnitStatus attacker, UnitStatus target)
		{
			// Picks one of four formulas by comparing the attacker's Power with two thresholds
			// built from the target's max HP and Defence, then scales by a random tenth-step
			// multiplier. UnityEngine.Random.Range with int bounds excludes the upper bound, so 6
			// + Range(0, 8) gives 6..13 and a multiplier of 0.6..1.3. With NoRandomNess the call
			// becomes Range(0, 0), which returns 0, so the multiplier is fixed at its lowest
			// value.
			double damage;
	
			double power = attacker.Power;
			double defence = target.Defence;
			double maxToughness = target.MaxToughness;
			double toughness = target.Toughness;
			
			// Example: maxToughness 1000 and Defence 400 give damageS = 50 + 100 = 150 and damageL
			// = 150 + 100 = 250.
			double damageS = maxToughness / 20 + defence / 4;
			double damageL = (maxToughness * 3) / 20 + defence / 4;
			// 雑魚狩り・プレイヤー側のパワーが低い場合（maxToughness / 20 + defence / 4)
			if (power < damageS) {
                int thirCountProc = 8;
                if(NoRandomNess) thirCountProc = 0;
                
                // In the weak-attacker branch, damage grows in proportion to power and reaches 3%
                // of max HP times the multiplier when power equals damageS. With the example
                // thresholds and power 100, 1000 * 0.03 / 150 * 100 = 20, so the hit ranges from
                // 12 to 26.
                damage = (maxToughness * 0.03 / damageS * power * (6 + UnityEngine.Random.Range(0, thirCountProc))) / 10;
			}
			// 神討伐・プレイヤー側のパワーが高い場合(maxToughness * 3 / 20 + defence / 4)
			else if (power > damageL) {
                int thirCountProc = 8;
                if(NoRandomNess) thirCountProc = 0;
                // In the strong-attacker branch, damage is an unrandomized floor of 6% of max HP
                // plus a randomized bonus for the power above damageL. With the example
                // thresholds, power 300 gives 60 + (20 / 150 * 50) * (6..13) / 10, which is about
                // 64 to 68.7.
                damage = maxToughness * 0.06 + (maxToughness * 0.02 / damageS * (power - damageL)) * (6 + UnityEngine.Random.Range(0, thirCountProc)) / 10;
			}
            // 対象の残りHPが最大HPの3%未満の場合
            else if (toughness < maxToughness * 0.03) {
                int thirCountProc = 4;
                if(NoRandomNess) thirCountProc = 0;
                // Between the thresholds, a target below 3% of max HP takes 3% of max HP scaled by
                // 0.8..1.1 (8 + Range(0, 4)), which is 24 to 33 for max HP 1000.
                damage = maxToughness * 0.03 * (8 + UnityEngine.Random.Range(0, thirCountProc)) / 10;
            }
			// 基本ダメージ計算式(power / 2 - defence / 4) 
			else {
                int thirCountProc = 8;
                if(NoRandomNess) thirCountProc = 0;
                // This is the standard formula for the band between the thresholds: half of Power
                // minus a quarter of Defence. In the example, power 200 gives 100 - 100 = 0 before
                // scaling.
                damage = (power / 2 - defence / 4) * (6 + UnityEngine.Random.Range(0, thirCountProc)) / 10;
			}
	
			// Together the two clamps make the result at least 1, so the example's power-200 hit
			// of 0 is returned as 1. Fractions are kept here and truncated later in Attack.
			if (damage < 0) {
				damage = 0;
			}
			
			if (damage <= 0) {
				damage = 1;
			}
	
			return damage;
		}
        
        // ------------------------------------------------------------------
        
        /// <summary>
        /// 単発で与えるダメージが相手に与えた状態異常に依存するかを確認します。
        /// </summary>
        /// <param name="isEffective">
        /// スキルの効果が有効な場合は true を、
        /// スキルの効果が無効な場合は false を格納します。
        /// </param>
        /// <returns>
        /// 単発で与えるダメージが状態異常に依存する場合は true を、
        /// 単発で与えるダメージが状態異常に依存しない場合は false を返します。
        /// </returns>
        private bool IsFollowUpStateSkill(out bool isEffective)
        {
            // Reports whether the skill's SpecialAttack is one of the seven "Pain" kinds, each
            // tied to one state type. Through isEffective it also reports whether the Target
            // currently has that state. A missing skill, SpecialAttack or Target, or any other
            // SpecialAttack value, returns false with isEffective set to false.
            bool ret = false;
            isEffective = false;
            CardSkillStructure skill = this.Skill;
            
            if (skill == null) {
                return ret;
            }
            
            if (skill.SpecialAttack == null) {
                return ret;
            }
            
            UnitStatus unit = this.Target;
            if (unit == null) {
                return ret;
            }
                
            if (skill.SpecialAttack.Equals("PainPalsy")) {
                ret = true;
                isEffective = unit.HaveState<Palsy>();
            } else if (skill.SpecialAttack.Equals("PainPoison")) {
                ret = true;
                isEffective = unit.HaveState<Poison>();
            } else if (skill.SpecialAttack.Equals("PainPowerDown")) {
                ret = true;
                isEffective = unit.HaveState<PowerDown>();
            } else if (skill.SpecialAttack.Equals("PainDefenceDown")) {
                ret = true;
                isEffective = unit.HaveState<DefenceDown>();
            } else if (skill.SpecialAttack.Equals("PainHealDown")) {
                ret = true;
                isEffective = unit.HaveState<HealDown>();
            } else if (skill.SpecialAttack.Equals("PainCurse")) {
                ret = true;
                isEffective = unit.HaveState<Curse>();
            } else if (skill.SpecialAttack.Equals("PainPowerUp"))    
            {
                ret = true;
                isEffective = unit.HaveState<PowerUp>();
            }
                    
            return ret;
        }
        
        // ------------------------------------------------------------------

        /// <summary>
        /// 攻撃を実行します
        /// </summary>
        /// <param name="battle">戦闘オブジェクト</param>
        /// <param name="attacker">攻撃者のステータス</param>
        /// <param name="effectFactor">ダメージに対する補正地</param>
        /// <returns>アクションログ情報を返す</returns>
        public ActionLog Attack(QuestBattle battle, UnitStatus attacker, double effectFactor)
        {
            // The flags gathered below are copied into the ActionLog. isAutoCounter also serves as
            // the miss flag and zeroes the damage dealt to the target.
            UnitStatus target = this.Target;
            
            bool isWeakType = false;
            bool isStrongType = false;
            bool isSparked = false;
            bool isSkill = false;
            bool isLeaderSkill = false;
            bool isAutoCounter = false;
            bool isBlockedPerfect = false;
            bool isBlocked = false;
            bool isCritical = false;
            bool isAutoCounterMiss = false;
            bool isAutoCounterActive = false;
            
            double autoCounterDamage = 0;
			double autoCounterFactor = 1;
            
            // Converts the zero-based LoopCount into a hit number that can be compared with
            // ActionCount. Equality marks the last hit for InstantDeath, ExAttack and
            // AbsoluteShieldCheck.
            int tmpAtkLoopCnt = this.LoopCount + 1;
            
            if (this.Skill != null) {
                isSkill = true;
            }
            
            if (this.LeaderSkill != null) {
                isLeaderSkill = true;
            }
            
            // An auto counter reacts only to plain attacks, not to skills or leader skills. An
            // AutoCounter state with effectFactor 0 turns the hit into a miss with no counter
            // damage. Any other factor arms a counter whose damage is scaled by that factor.
            if (!isSkill && !isLeaderSkill && target.HaveState<AutoCounter>()) {
                // アタックマイラウンド
                isAutoCounter = true;
                
                autoCounterFactor = target.GetState<AutoCounter>().effectFactor;
                
                if (autoCounterFactor == 0) {
                    Target.MissAttack();
                    isAutoCounterMiss = true;
                }
                else {
                    isAutoCounterActive = true;
                }
            }
            
            // The Minimum state gives plain attacks a chance to miss. A draw below
            // MinimumStateAttackEvasionRate sets isAutoCounter, which later zeroes the damage, but
            // no counter is dealt because isAutoCounterActive stays false.
            if (!isSkill && !isLeaderSkill && target.HaveState<Minimum>()) {
                // 最小の状態異常により、敵側にミスアタックが出る
				double minimumStateAttackEvasionRate = battle.battleCond.MinimumStateAttackEvasionRate;
                double rand = Singleton<G>.Instance.RND.NextDouble();
                if (rand < minimumStateAttackEvasionRate) {
                    isAutoCounter = true;
                    Target.MissAttack();
                }
            }
            
            bool isPvp = false;
            double rawDamage = 0;
            
            // A non-zero fixedDamageRate sets damage as a fraction of the target's max HP. It
            // skips every modifier in the else branch, including PvP scaling, criticals, blocks,
            // attribute matchups, damage splitting and elemental defence.
            if (this.fixedDamageRate != 0) {
                rawDamage = target.MaxToughness * this.fixedDamageRate;
            }
            else {
                rawDamage = this.CalcDamage(battle, attacker, target);
                
                // In PvP the player's event bonus applies only while a bonus chance is open with a
                // positive factor. A positive correction ratio applies to both sides. isPvp also
                // enables the damage cap that is applied after truncation.
                if (attacker.battle.quest.QuestType == "pvp") {
                    isPvp = true;
                    if (attacker.IsPlayerUnit && Singleton<G>.Instance.User.St.PvP.EventUser.IsDamageBonusChance &&
                        Singleton<G>.Instance.User.St.PvP.EventUser.DamageFactor > 0) {
                        rawDamage *= Singleton<G>.Instance.User.St.PvP.EventUser.DamageFactor;
                    }
                    
                    if (Singleton<G>.Instance.User.St.PvP.DamageCorrectionRatio > 0) {
                        rawDamage *= Singleton<G>.Instance.User.St.PvP.DamageCorrectionRatio;
                    }
                }
                
                // 状態異常依存スキルの場合、対象が該当の状態異常のときのみ効果係数を掛ける
                bool isEffective = false;
                // For Pain skills the effect factor applies only when the target has the matching
                // state. For any other attack the factor applies only when it is above 1.0, so a
                // factor below 1 never lowers damage here.
                if (this.IsFollowUpStateSkill(out isEffective)) {
                    rawDamage *= (isEffective ? effectFactor : 1.0);
                } else if (effectFactor > 1.0) {
                    rawDamage *= effectFactor;
                }
                
                //クリティカルダメージ
                double criticalRate = Singleton<G>.Instance.RND.NextDouble();
                // A critical hit occurs when a single draw falls below base rate * attacker factor
                // * action factor. For example, 0.05 * 1.0 * 2.0 gives a 10% chance.
                if (criticalRate < (battle.battleCond.CriticalRateBase * attacker.CritialRateFactor * this.CriticalRateFactor)) {
                    rawDamage *= battle.battleCond.CriticalDamageFactor;
                    isCritical = true;
                }
                
                //パーフェクトブロック
                if (target.IsBlockedPerfect(attacker, this.Skill, this.LeaderSkill)) {
                    // A perfect block takes precedence, and an ordinary block is tested only when
                    // it fails, so at most one block factor applies.
                    rawDamage *= battle.battleCond.BlockPerfectDamageFactor;
                    isBlockedPerfect = true;
                }
                //ブロック
                else if (target.IsBlocked(attacker, this.Skill, this.LeaderSkill)) {
                    rawDamage *= battle.battleCond.BlockDamageFactor;
                    isBlocked = true;
                }
                
                if (target.IsSparked) {
                    rawDamage *= battle.battleCond.SparkDamageFactor;
                    isSparked = true;
                }
                
                CardTypeStructure attackerCardType = attacker.ucard.Card.Type;
                CardTypeStructure targetCardType = target.ucard.Card.Type;
                // The aptitude bonus applies when the attacker's own attribute matches
                // ApitudeCardType. Normal attacks from GetNormalAttackActions set it to the
                // attacker's own type with factor 1, which leaves damage unchanged.
                if(ApitudeCardType != null){ 
                    if(ApitudeCardType.Id == attackerCardType.Id){
                        rawDamage *= ApitudeCardTypeFactor;
                    }
                }
                
                bool isAurora = false;
                
                // Targets whose attribute key is "ha" or "ja" ignore the BarrierChange and
                // ManaChange states. For a player target, BarrierChange on the target takes
                // priority over ManaChange on the attacker, and for an enemy target the order is
                // reversed. Either state sets isAurora, which skips the regular matchup below.
                if (!targetCardType.IsKeyName("ha") && !targetCardType.IsKeyName("ja")) {
                    // 属性変化状態による属性相性
                    if (Target.IsPlayerUnit) {
                        if (target.GetState<BarrierChange>() != null) {
                            rawDamage *= battle.battleCond.StrongTypeDamageFactor;
                            isStrongType = true;
                            isAurora = true;
                        }
                        else if (attacker.GetState<ManaChange>() != null) {
                            rawDamage *= battle.battleCond.WeakTypeDamageFactor;
                            isWeakType = true;
                            isAurora = true;
                        }
                    } else {
                        if (attacker.GetState<ManaChange>() != null) {
                            rawDamage *= battle.battleCond.WeakTypeDamageFactor;
                            isWeakType = true;
                            isAurora = true;
                        }
                        else if (target.GetState<BarrierChange>() != null) {
                            rawDamage *= battle.battleCond.StrongTypeDamageFactor;
                            isStrongType = true;
                            isAurora = true;
                        }
                    }
                }
                
                // The matchup uses the skill's attribute for skills and the attacker's attribute
                // for plain attacks. The same key selects the elemental defence state applied at
                // the end. Weak and strong are tested separately, so both factors apply if the
                // battle conditions report both.
                string attributeTypeName = attackerCardType.KeyName;
                if (!isAurora) {
                    if (isSkill) {
                        CardTypeStructure skillCardType = this.Skill.CardType;
                        if (battle.battleCond.IsWeakType(targetCardType, skillCardType)) {
                            rawDamage *= (battle.battleCond.WeakTypeDamageFactor);
                            isWeakType = true;
                        }

                        if (battle.battleCond.IsStrongType(targetCardType, skillCardType)) {
                            rawDamage *= (battle.battleCond.StrongTypeDamageFactor);
                            isStrongType = true;
                        }
                        
                        attributeTypeName = skillCardType.KeyName;
                    } else {
                        if (battle.battleCond.IsWeakType(targetCardType, attackerCardType)) {
                            rawDamage *= (battle.battleCond.WeakTypeDamageFactor);
                            isWeakType = true;
                        }
                        if (battle.battleCond.IsStrongType(targetCardType, attackerCardType)) {
                            rawDamage *= (battle.battleCond.StrongTypeDamageFactor);
                            isStrongType = true;
                        }
                    }
                }
                
                // Leader skills are scaled by the target card's LeaderSkillTolerance and, when the
                // state is present, by the attacker's MagiaBreakDamageUp factor.
                if (this.LeaderSkill != null) {
                    rawDamage *= target.ucard.LeaderSkillTolerance;
                    
                    BattleStateBase magiaBreakDamageUp = attacker.GetState<MagiaBreakDamageUp>();
                    if (magiaBreakDamageUp != null) {
                        rawDamage *= magiaBreakDamageUp.effectFactor;
                    }
                }
                
                // An enemy target's AttributeTolerance applies to strong-typed and neutral hits.
                // It is skipped only when the hit is weak-typed without also being strong-typed.
                if (isStrongType || (!isWeakType && !isStrongType)) {
                    if (!Target.IsPlayerUnit) {
                        rawDamage *= battle.GetEnemyCard(Target).AttributeTolerance;
                    }
                }
                
                // ダメージ分割の対応
                if (this.ActionCount > 1) {
                    // Split actions divide the damage evenly over ActionCount hits, so ActionCount
                    // 3 turns 300 into 100 per hit.
                    rawDamage /= this.ActionCount;
                }
                
                // The elemental defence rate is applied last in the chain, after splitting.
                rawDamage *= ElementsCushioningRate(target, attributeTypeName);
            }
            
            // The counter amount is CalcDamage with attacker and target swapped, multiplied by the
            // AutoCounter factor. For example, factor 0.5 on a base of 200 deals 100 to the
            // attacker. The value left in rawDamage is discarded just below.
            if (isAutoCounterActive || isAutoCounterMiss) {
                //反撃が入る場合は、ここでAttack固有のダメージ乱数を使用してダメージを算出
                rawDamage = this.CalcDamage(battle, target, attacker);	// カウンターをしてもらう相手にダメージを受けてもらうので引数が逆
                autoCounterDamage = rawDamage * autoCounterFactor;
            }
            
            // Every miss path, counters included, deals no damage to the target and cannot be
            // critical.
            if (isAutoCounter) {
                //ミスアタック扱いのため、実ダメージを無効にする
                rawDamage = 0;
                isCritical = false;
            }
            
            ActionLog ret = new ActionLog();
            ret.Dt = DateTime.Now;
            ret.LogType = "attack";
            ret.AttackerId = attacker.ucard.Id;
            ret.IsCritical = isCritical;
            ret.IsSparked = isSparked;
            ret.IsWeakType = isWeakType;
            ret.IsStrongType = isStrongType;
            ret.IsBlockedPerfect = isBlockedPerfect;
            ret.IsBlocked = isBlocked;
            ret.IsSkill = isSkill;
            ret.IsLeaderSkill = isLeaderSkill;
            ret.IsMissAttack = isAutoCounter;
            ret.ActionCount = this.ActionCount;
            ret.SpecialAttack = string.Empty;

            // The cast truncates toward zero, and the PvP cap is then applied to the whole number.
            int damageInt = (int)rawDamage;
            
            // PvP専用ダメージ上限を上回った場合、値を調整する
            if (isPvp) {
                if (damageInt > Singleton<G>.Instance.User.St.PvP.DamageUpperBound) {
                    damageInt = Singleton<G>.Instance.User.St.PvP.DamageUpperBound;
                }
            }

            // InstantDeath resolves only on the last hit; earlier hits return a miss log at once,
            // without touching HP or the damage record. On the last hit, against a target without
            // NoInstantDeath, one draw at or below InstantDeathRate replaces the damage with
            // 999999, or with the target's full HP when that is larger. Otherwise the hit misses
            // with zero damage. This override comes after the PvP cap, so the cap does not limit
            // it.
            if (isSkill) {
                if (this.Skill.SpecialAttack == "InstantDeath") {
                    ret.SpecialAttack = "InstantDeath";
                    ret.IsCritical = false;
                    if (tmpAtkLoopCnt == this.ActionCount) {
                        // 即死無効状態の場合は即死させない
						double RodamIns = Singleton<G>.Instance.RND.NextDouble();
                        if ((!target.HaveState<NoInstantDeath>()) && RodamIns <= battle.battleCond.InstantDeathRate) {
                            damageInt = 999999;
                            // If the target's HP is above 999999, damage is set to the
                            // target's HP instead.
                            if (target.Toughness > 999999) {
                                ret.IsMissAttack = false;
                                damageInt = target.Toughness;
                            }
                        }
                        else
                        {
                            ret.IsMissAttack = true;
                            damageInt = 0;
                            Target.MissAttack();
                        }
                    }
                    else {
                        ret.IsMissAttack = true;
                        return ret;
                    }
                }
                else if (this.Skill.SpecialAttack == "Drain") {
                    ret.SpecialAttack = "Drain";
                }
            }

            // The shield check runs after every damage override, so a shielded target also
            // survives an instant death.
            damageInt = AbsoluteShieldCheck(target,damageInt,tmpAtkLoopCnt);
            
            // 対象のHPの更新
            int realDamageInt = target.UpdateToughness(-1 * damageInt, ret);
            
            //自爆スキルなら自分を殺す。
            if (isSkill && this.Skill.SpecialAttack == "SuicideBombing") {
                // Suicide bombing removes the attacker's entire current HP without a log entry,
                // and the counter handling below is skipped for this skill.
                int damageToAttacker = attacker.Toughness;
                attacker.UpdateToughness((-1 * damageToAttacker), null);
            } else {
                // An active counter leaves the target undamaged and hits the attacker instead,
                // through its own log ret2. ret2 is a single-hit copy of ret with all effect flags
                // cleared. The shield check protects the attacker as well. The returned log then
                // reports the counter damage in Damage and RealDamage, tagged "AutoCounter".
                if (isAutoCounterActive) {
                    ret.SpecialAttack = "AutoCounter";
                    ret.IsMissAttack = false;
                    ActionLog ret2 = new ActionLog();
                    ret2.Dt = ret.Dt;
                    ret2.LogType = ret.LogType;
                    ret2.AttackerId = ret.AttackerId;
                    ret2.IsCritical = false;
                    ret2.IsSparked = false;
                    ret2.IsWeakType = false;
                    ret2.IsStrongType = false;
                    ret2.IsBlockedPerfect = false;
                    ret2.IsBlocked = false;
                    ret2.IsSkill = false;
                    ret2.IsLeaderSkill = false;
                    ret2.IsMissAttack = false;
                    ret2.ActionCount = 1;
                    ret2.SpecialAttack = ret.SpecialAttack;
                    
                    int backDamage = AbsoluteShieldCheck(attacker, (int)autoCounterDamage, tmpAtkLoopCnt);
                    int realBackDamageInt = attacker.UpdateToughness((-1 * backDamage), ret2);
                    
                    damageInt = backDamage;
                    realDamageInt = realBackDamageInt;
                }
                
                // A zero-factor counter reports no damage at all.
                if (isAutoCounterMiss) {
                    damageInt = 0;
                    realDamageInt = 0;
                }
                
                // Both counter outcomes, the zero-factor one included, trigger the target's
                // CounterAttack and the counter sound.
                if (isAutoCounterActive || isAutoCounterMiss) {
                    target.CounterAttack();
                    SoundManager.Instance.PlaySE("SE079");
                }
            }
            
            ret.Damage = damageInt;
            ret.RealDamage = realDamageInt;

            // Instant-death results are kept out of the max_battle_damage record, so 999999 never
            // enters it. Any other hit raises the record when it is larger.
            if(isSkill && this.Skill.SpecialAttack == "InstantDeath"){
                return ret;
            }
            if (battle.userQuestHistory["max_battle_damage"] < damageInt) {
                battle.userQuestHistory["max_battle_damage"] = damageInt;
            }
            return ret;
        }

        // ------------------------------------------------------------------
        
        // 即死状態絶対的な盾の妨害
        private int AbsoluteShieldCheck(UnitStatus unit,int DamegeInt,int tmpAtkLoopCnt){
            // The absolute shield only changes a lethal hit, meaning one at least equal to the
            // unit's current HP. Before the last hit the damage becomes HP / ActionCount with
            // integer division. On the last hit it becomes HP - 1 and the shield is removed.
            // Example: with HP 900 and ActionCount 3, a lethal first hit becomes 300 and a lethal
            // third hit leaves 1 HP. Non-lethal damage passes through unchanged.
            if (unit.HaveState<AbsoluteShield>()) {
                if (DamegeInt >= unit.Toughness && tmpAtkLoopCnt < this.ActionCount) {
                    DamegeInt = unit.Toughness / ActionCount;
                }
                else if (DamegeInt >= unit.Toughness && tmpAtkLoopCnt == this.ActionCount) {
                    DamegeInt = unit.Toughness - 1;
                    unit.RemoveState(typeof(AbsoluteShield));
                }
            }
            
            return DamegeInt;
        }
        
        // ------------------------------------------------------------------
        
        // 状態異常属性耐性付与によるダメージ変化
        public double ElementsCushioningRate(UnitStatus defencer, string typeName){
            // Maps an attribute key to the matching elemental defence state on the defender and
            // returns its effectFactor as a percentage multiplier, so effectFactor 70 gives 0.7.
            // An unknown key or an absent state returns 1, which leaves damage unchanged.
            BattleStateBase elementCushionState = null;
            double elementCushionRate = 1;
            switch(typeName){
                case "fire":
                    elementCushionState = defencer.GetState<FireDefenceUp>();
                    break;
                case "water":
                    elementCushionState = defencer.GetState<WaterDefenceUp>();
                    break;
                case "earth":
                    elementCushionState = defencer.GetState<EarthDefenceUp>();
                    break;
                case "thunder":
                    elementCushionState = defencer.GetState<ThunderDefenceUp>();
                    break;
                case "ha":
                    elementCushionState = defencer.GetState<HaDefenceUp>();
                    break;
                case "ja":
                    elementCushionState = defencer.GetState<JaDefenceUp>();
                    break;
            }
            
            if (elementCushionState != null) {
                elementCushionRate = elementCushionState.effectFactor * 0.01;
            }
            
            return elementCushionRate;
        }
        
        // ------------------------------------------------------------------

        /// <summary>
        /// 特殊な攻撃を実行します。
        /// </summary>
        /// <param name="battle">戦闘オブジェクト</param>
        /// <param name="attacker">攻撃をしてくるユニットのステータス</param>
        /// <param name="effectFactor">ダメージに対する補正地</param>
        /// <returns>アクションログ情報を返す</returns>
        public ActionLog ExAttack(QuestBattle battle, UnitStatus attacker, double effectFactor)
        {
            // Sets the target's HP to a fixed share of its current value instead of running the
            // multiplier chain. No critical, block, attribute or shield step is applied, and all
            // effect flags stay false.
            UnitStatus target = this.Target;
            
            bool isWeakType = false;				//  与えた攻撃が弱点属性だった場合
            bool isStrongType = false;			//  与えた攻撃が得意属性だった場合
            bool isSparked = false;				//  与えたダメージに対して、スパークが発生した場合
            bool isSkill = false;				//  特殊攻撃の場合
            bool isLeaderSkill = false;			//  リーダースキルによる特殊攻撃の場合
            bool isAutoCounter = false;			//  割合ダメージが無効だった場合
            bool isBlockedPerfect = false;		//  ブロック成功(パーフェクトブロック)の場合
            bool isBlocked = false;				//  ブロック成功の場合
            bool isCritical = false;			//  クリティカルが発生した場合

			int tmpAtkLoopCnt = this.LoopCount + 1;
			
            if (this.Skill != null) {
                isSkill = true;
            }
            
            if (this.LeaderSkill != null) {
                isLeaderSkill = true;
            }
            

            ActionLog ret = new ActionLog();
            ret.Dt = DateTime.Now;
            ret.LogType = "attack";
            ret.AttackerId = attacker.ucard.Id;
            ret.IsCritical = isCritical;
            ret.IsSparked = isSparked;
            ret.IsWeakType = isWeakType;
            ret.IsStrongType = isStrongType;
            ret.IsBlockedPerfect = isBlockedPerfect;
            ret.IsBlocked = isBlocked;
            ret.IsSkill = isSkill;
            ret.IsLeaderSkill = isLeaderSkill;
            ret.IsMissAttack = false;
            ret.ActionCount = this.ActionCount;
            ret.SpecialAttack = string.Empty;

            int tmpDmgInt = 0;
            int realTmpDmgInt = 0;
            // Only the last hit of a split action resolves; earlier hits return a miss log. effect
            // is the share of current HP kept after the hit, taken as 100 minus the skill's
            // CardTypeFactor. For example, HP 1000 and CardTypeFactor 30 keep (int)(1000 * 0.7) =
            // 700, so 300 damage is dealt.
            if (isSkill && this.Skill.SpecialAttack == "InexorablyPercentDamage") {
                if (tmpAtkLoopCnt == this.ActionCount) {
                    double effect = (100.0 - this.Skill.CardTypeFactor) * 0.01;
                    // A target with NoInexorablyPercentDamage, or an effect of 0 or less, takes
                    // nothing, and the log records zero damage.
                    if ((!target.HaveState<NoInexorablyPercentDamage>()) && effect > 0) {
                        tmpDmgInt = (int)(float)(target.Toughness * effect);
                        // When the kept share truncates to 0, the target is left at 1 HP instead.
                        // A target already at 1 HP takes 0 damage.
                        if(tmpDmgInt != 0){
                            tmpDmgInt = target.Toughness - tmpDmgInt;
                        }else if(target.Toughness != 1){
                            tmpDmgInt = target.Toughness - 1;
                        }
                        realTmpDmgInt = target.UpdateToughness((-1 * tmpDmgInt), ret);
                    }
                    else
                    {
                        isAutoCounter = true;
                    }
                }
                else {
                    ret.IsMissAttack = true;
                    return ret;
                }
            }
            
            ret.Damage = tmpDmgInt;
            ret.RealDamage = realTmpDmgInt;

            if(isSkill && this.Skill.SpecialAttack == "InstantDeath"){
                return ret;
            }
            // Feeds the same damage record as Attack, using the computed percentage damage.
            if (battle.userQuestHistory["max_battle_damage"] < tmpDmgInt) {
                battle.userQuestHistory["max_battle_damage"] = tmpDmgInt;
            }
            return ret;
        }
    }
}
