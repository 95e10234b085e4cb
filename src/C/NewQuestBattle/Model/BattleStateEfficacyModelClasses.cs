/*
 * Defines the concrete battle-state types as subclasses of BattleStateBase. Most differ from one
 * another only in the icon sprite name, unit tint colour and efficacy category they report, and
 * the empty ones inherit everything, so the class itself is what sets them apart. A few also read
 * the inherited effectFactor and effectOption values as typed numbers, card ids or key lists.
 * Minimum, Metamorphose, BadConditionShield and Insusceptible parse effectOption on first access
 * and cache the result, so effectOption must be set before that first read, and later changes to
 * it are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Models;

namespace C.NewQuestBattle.Model
{
    // 各効果に対応したBattleStateクラス.

    #region 上昇効果関連
    public class PalsySetRateUp : BattleStateBase
    {
    }
    public class CurseSetRateUp : BattleStateBase
    {
    }
    public class CriticalRateUp : BattleStateBase
    {
        /// <summary>
        /// Only the category is overridden here, so this state's icon and colour come from
        /// BattleStateBase.
        /// </summary>
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.RateUpType; } }
    }
    #endregion
    #region 低下効果関連
    public class PowerDown : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon06"; } }
        /// <summary>
        /// DefenceDown and HealDown repeat this exact RGBA, so all three down states tint a unit
        /// the same way and differ only by icon.
        /// </summary>
        public override Color unitColor { get { return new Color(0.42f, 0.90f, 0.91f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.DownType; } }
    }

    public class DefenceDown : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon05"; } }
        public override Color unitColor { get { return new Color(0.42f, 0.90f, 0.91f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.DownType; } }
    }

    public class HealDown : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon04"; } }
        public override Color unitColor { get { return new Color(0.42f, 0.90f, 0.91f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.DownType; } }
    }

    /// <summary>
    /// The No* classes declare no members and inherit all of their behaviour from BattleStateBase.
    /// </summary>
    public class NoPowerDown : BattleStateBase
    {
    }
    public class NoDefenceDown : BattleStateBase
    {
    }
    public class NoHealDown : BattleStateBase
    {
    }
    public class NoPalsy : BattleStateBase
    {
    }
    public class NoCurse : BattleStateBase
    {
    }

    #endregion
    #region 状態異常関連
    public class NoPoison : BattleStateBase
    {
    }
    public class NoMinimum : BattleStateBase
    {
    }
    public class NoConfusion : BattleStateBase
    {
    }
    public class NoMetamorphose : BattleStateBase
    {
    }
    public class NoBerserk : BattleStateBase
    {
    }
    public class NoInstantDeath : BattleStateBase
    {
    }
    //カウントダウンゾンビ免疫
    public class NoCountdownDie : BattleStateBase
    {
    }
    //いずれ死を免疫
    public class NoInexorablyPercentDamage : BattleStateBase
    {
    }
    public class NoDebilityContinue : BattleStateBase
    {
    }

    public class Palsy : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon08"; } }
        public override Color unitColor { get { return new Color(1.00f, 0.89f, 0.04f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class Curse : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon07"; } }
        /// <summary>
        /// This is the only status tint in this group with alpha below 1, so a cursed unit is drawn
        /// partly transparent.
        /// </summary>
        public override Color unitColor { get { return new Color(0.45f, 0.45f, 0.45f, 0.75f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class Poison : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon09"; } }
        public override Color unitColor { get { return new Color(0.43f, 1.0f, 0.56f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }

    public class Minimum : BattleStateBase
    {
        /// <summary>
        /// Guards the one-time parse in DefenseFactor; once it is set, defenseFactor is never
        /// recomputed.
        /// </summary>
        bool initialized = false;
        double defenseFactor = 1;

        /// <summary>
        /// Minimum overrides only the category and keeps the inherited icon and colour.
        /// </summary>
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.ExType_Mini; } }
        public double AttackFactor { get { return effectFactor; } }
        /// <summary>
        /// On first read this parses effectOption with the current culture and falls back to
        /// effectFactor when the parse fails. For example, effectOption "0.5" with effectFactor 2
        /// gives AttackFactor 2 and DefenseFactor 0.5. A non-numeric effectOption makes both
        /// factors 2. The value is cached, so later edits to either field are not seen.
        /// </summary>
        public double DefenseFactor {
            get 
            {
                if (!initialized) {
                    initialized = true;
                    if (!Double.TryParse(effectOption, out defenseFactor)) {
                        defenseFactor = effectFactor;
                    }
                }
                return defenseFactor; 
            } 
        }
    }
    public class Confusion : BattleStateBase
    {
        public override string iconSpriteName { get { return string.Empty; } }
        public override Color unitColor { get { return new Color(1.00f, 0.89f, 0.04f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }

    /// <summary>
    /// countdownゾンビ
    /// </summary>
    public class CountdownDie : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon15"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    #endregion
    #region 上昇効果関連
    public class Healing : BattleStateBase
    {
        /// <summary>
        /// MpHealing below uses the same icon, tint and category, so the two healing states look
        /// identical on screen.
        /// </summary>
        public override string iconSpriteName { get { return "QuestStatusIcon10"; } }
        public override Color unitColor { get { return new Color(0.36f, 1.0f, 0.89f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.UpType; } }
    }
    public class MpHealing : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon10"; } }
        public override Color unitColor { get { return new Color(0.36f, 1.0f, 0.89f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.UpType; } }
    }
    public class NormalAttackRush : BattleStateBase
    {
        /// <summary>
        /// Seeds both values with 2, so PowerUpFactor and AnimationLoopUpFactor are both 2 until
        /// something reassigns them. AnimationLoopUpFactor parses effectOption with the invariant
        /// culture on every read, so "2.0" means 2 in any locale. A non-numeric option throws a
        /// FormatException at read time.
        /// </summary>
        public NormalAttackRush()
        {
            effectFactor = 2;
            effectOption = "2.0";
        }

        //パワーアップ倍率
        public double PowerUpFactor { get { return effectFactor; } }
        //アニメーションリプレイ倍率
        public double AnimationLoopUpFactor { get { return Double.Parse(effectOption, System.Globalization.CultureInfo.InvariantCulture); } }

        public override string iconSpriteName { get { return "QuestStatusIcon02"; } }
        public override Color unitColor { get { return new Color(1.00f, 0.47f, 0.24f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.UpType; } }
    }
    #endregion
    #region 展開型
    public class Adversity : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon11"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.ExType_Adversity; } }
    }
    public class AbsoluteShield : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon12"; } }
        public override Color unitColor { get { return new Color(1.00f, 0.47f, 0.24f, 1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class Metamorphose : BattleStateBase
    {
        /// <summary>
        /// Holds the parse result: 0 means not parsed yet, 1 means a 13-character option was parsed
        /// into the fields below, and 2 means any other length. A nonzero value short-circuits
        /// every later valueCheck call.
        /// </summary>
        int checkFlag = 0;
        string cardId = string.Empty;
        float _hp;
        float _power;
        float _defense;
        float _heal;

        /// <summary>
        /// キャラ変身待機中の表示タイプ
        /// </summary>
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.ExType_Metamo; } }

        /// <summary>
        /// 変身スキル使用時の生成先カードマスタ情報
        /// </summary>
        public Models.CardStructure GetChangeCard() { return Models.CardStructure.Get(ChangeCardID()); }


        // type 0:cid/1:hp/2:power/3:def/4:heal
        public override string getTypeValue(int type)
        {
            // This returns the field chosen by type only after a successful parse. A type outside
            // 0 to 4, or an option that is not 13 characters long, yields "1".
            if (valueCheck()==1)
            {
                switch(type){
                case 0:
                    return ChangeCardID();
                case 1:
                    return ChangeCardHp();
                case 2:
                    return ChangeCardPower();
                case 3:
                    return ChangeCardDefense();
                case 4:
                    return ChangeCardHeal();
                }
            }
            return "1";
        }

        /// <summary>
        /// The option is parsed once. Character 0 is skipped, characters 1 to 4 are the card id,
        /// and four two-digit fields follow for hp, power, defense and heal, each divided by 10.
        /// For example, "x123410152005" gives id "1234", hp 1.0, power 1.5, defense 2.0 and heal
        /// 0.5.
        /// </summary>
        private int valueCheck(){
                
            if(checkFlag>0)
            {
                return checkFlag;
            }
            // Only an exact length of 13 is parsed. Any other length sets checkFlag to 2, so every
            // accessor returns its "1" fallback.
            switch (effectOption.Length)
            {
            case 13:
                checkFlag = 1;
                int count = 1;
                // ID解析
                cardId=effectOption.Substring(count,4);
                count+=4;
                // HP解析
                _hp = float.Parse(effectOption.Substring(count,2))/10.0f;
                count+=2;
                // Power解析
                _power = float.Parse(effectOption.Substring(count,2))/10.0f;
                count+=2;
                // def解析
                _defense = float.Parse(effectOption.Substring(count,2))/10.0f;
                count+=2;
                // heal解析
                _heal = float.Parse(effectOption.Substring(count,2))/10.0f;
                break;
            default:
                checkFlag = 2;
                break;
            }
            return checkFlag;
        }

        /// <summary>
        /// These accessors share the "1" fallback, so GetChangeCard looks up card "1" when the
        /// option did not parse. The float fields are formatted with ToString in the current
        /// culture, so 1.5 may appear as "1.5" or "1,5".
        /// </summary>
        public string ChangeCardID()
        {
            return (valueCheck()==1) ? cardId : "1";
        }
        public string ChangeCardHp()
        {
            return (valueCheck()==1) ? _hp.ToString() : "1";
        }
        public string ChangeCardPower()
        {
            return (valueCheck()==1) ? _power.ToString() : "1";
        }
        public string ChangeCardDefense()
        {
            return (valueCheck()==1) ? _defense.ToString() : "1";
        }
        public string ChangeCardHeal()
        {
            return (valueCheck()==1) ? _heal.ToString() : "1";
        }
    }
    public class Evoked : BattleStateBase
    {
    }
    /// <summary>
    /// Unlike Metamorphose, ChangeCard passes the raw effectOption straight to CardStructure.Get on
    /// every read, with no length check or caching.
    /// </summary>
    public class Evocation : BattleStateBase
    {
        /// <summary>
        /// キャラ変身待機中の表示タイプ
        /// </summary>
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.ExType_Evocation; } }

        /// <summary>
        /// 召喚スキル使用時の生成先カードマスタ情報
        /// </summary>
        public Models.CardStructure ChangeCard { get { return Models.CardStructure.Get(this.effectOption); } }
    }
    public class AutoCounter : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon13"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.ExType_AutoCounter; } }
    }

    public class Berserk : BattleStateBase
    {
        /// <summary>
        /// This reuses the NormalAttackRush icon.
        /// </summary>
        public override string iconSpriteName { get { return "QuestStatusIcon02"; } }

        public double PowerUpFactor { get { return effectFactor; } }
        /// <summary>
        /// This is parsed with the current culture on each read, with no fallback, so a non-numeric
        /// effectOption throws here. PowerUpFactor is simply effectFactor.
        /// </summary>
        public double DefenseFactor { get { return Double.Parse(effectOption); } }

        public override Color unitColor { get { return new Color(1.00f, 0.89f, 0.04f, 1.00f); } }

        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class ManaChange : BattleStateBase
    {
        /// <summary>
        /// ManaChange, BarrierChange and Provocations share this icon and the SpecialType category,
        /// so they look the same in the status display.
        /// </summary>
        public override string iconSpriteName { get { return "QuestStatusIcon01"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class BarrierChange : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon01"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class Provocations : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon01"; } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class MpReduce : BattleStateBase
    {
    }
#endregion
#region 便利効果
    public class Reflection : BattleStateBase
    {
    }
    public class Relife : BattleStateBase
    {
    }
    public class Guard : BattleStateBase
    {
    }
    public class BadConditionShield : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon17"; } }
        /// <summary>
        /// Stays null until the first GetTargetStatusKeys call, and is then reused for the life of
        /// the state.
        /// </summary>
        List<string> targetStateKey;

        /// <summary>
        /// This splits effectOption on commas the first time it is called, without trimming, so "a,
        /// b" yields "a" and " b". The same list instance is returned on every call, so a caller
        /// that modifies it changes what later callers see.
        /// </summary>
        public List<string> GetTargetStatusKeys()
        {
            if (targetStateKey == null) {
                string[] tmp = this.effectOption.Split(',');
                targetStateKey = new List<string>(tmp);
            }
            return targetStateKey;
        }
    }
    public class Insusceptible : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon16"; } }
        List<string> targetStateKey;

        /// <summary>
        /// This is the same lazy comma split as in BadConditionShield, with its own cached list.
        /// </summary>
        public List<string> GetTargetStatusKeys()
        {
            if(targetStateKey == null)
            {
                string[] tmp = this.effectOption.Split(',');
                targetStateKey = new List<string>(tmp);
            }
            return targetStateKey;
        }
    }
    public class Inhiding : BattleStateBase
    {
        /// <summary>
        /// A white tint at alpha 0.25 leaves a hidden unit mostly transparent.
        /// </summary>
        public override Color unitColor { get { return new Color(1.00f, 1.00f, 1.00f, 0.25f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }
    }
    public class Jumping : BattleStateBase
    {
        /// <summary>
        /// Starting at 100 keeps IsJumpEnd false until countUp sets a real count.
        /// </summary>
        public Jumping()
        {
            jumpCount = 100;
        }
        int jumpCount;
        /// <summary>
        /// The count is replaced rather than added to. countUp(3) stores 2, and countUp(1) stores
        /// 0, which makes IsJumpEnd true at once.
        /// </summary>
        public void countUp(int count)
        {
            jumpCount = count - 1;
        }

        public int JumpCount { get { return jumpCount; } }
        public bool IsJumpEnd { get { return jumpCount <= 0; } }

        /// <summary>
        /// This flag is independent of jumpCount; it starts false and changes only through the
        /// AttackEnd setter.
        /// </summary>
        bool attackEnd;
        /// <summary>
        /// 攻撃終了をセットする
        /// </summary>
        public bool AttackEnd
        {
            get { return attackEnd; }
            set { attackEnd = value; }
        }

        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.SpecialType; } }

        /// <summary>
        /// This adds one turn to the inherited effectTurn on each call, lengthening how long the
        /// jump state is kept.
        /// </summary>
        public void ExtendEffectTurn()
        {
            this.effectTurn++;
        }
    }
    public class Chivalry : BattleStateBase
    {
        public override Color unitColor { get { return new Color(1.00f,1.00f,0.75f,1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.UpType; } }
    }
    /// <summary>デバフ継続状態。
    /// </summary>
    public class DebilityContinue : BattleStateBase
    {
        public override string iconSpriteName { get { return "QuestStatusIcon17"; } }
        /// <summary>
        /// The icon is shared with BadConditionShield, so the two states are told apart by tint and
        /// category.
        /// </summary>
        public override Color unitColor { get { return new Color(0.80f,0.80f,0.80f,1.00f); } }
        public override BattleStateEfficacyType EfficacyType { get { return BattleStateEfficacyType.DownType; } }
    }

    /// <summary>
    /// ガード表示用
    /// </summary>
    public class AutoBlock : BattleStateBase
    {
    }
    public class AutoBlockPerfect : BattleStateBase
    {
    }
#endregion
}
