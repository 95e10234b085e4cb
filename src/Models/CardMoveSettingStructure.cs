/*
 * Holds per-card movement and attack timing values, compares two sets of them field by field, and
 * turns them into the delay in milliseconds before an attack lands. GetBeforeAttackWaitMillSeconds
 * picks a base delay from AttackMoveType. It then takes the attack count from the leader skill, or
 * else from the card skill, and adds the first inter-attack wait divided by that count.
 */
using UnityEngine;
using LitJson;

namespace Models
{
	public class CardMoveSettingStructure : BaseStructure
	{
		public CardMoveSettingStructure(){}
		
		public int DotSize{ get; set; }
	
		public float UnitHeight{ get; set; }
	
		public float UnitMagnification{ get; set; }
	
		public double UnitPositionX{ get; set; }
	
		public double UnitPositionY{ get; set; }
	
		public float CenterPositionX{ get; set; }
	
		public float CenterPositionY{ get; set; }
	
		public string AttackMoveType{ get; set; }
	
		public int AttackWaitFrame{ get; set; }
	
		public int AttackMoveFrame{ get; set; }
	
		public int AttackFrame{ get; set; }
	
		public double AttackMoveTime{ get; set; }
	
		public double AttackingBeforeWait{ get; set; }
	
		public double EffectWait{ get; set; }
	
		public double AttackDistance{ get; set; }
	
		public float UnitDistance{ get; set; }
	
		public int AttackAnimationLoopCount{ get; set; }
	
		public int AttackCount{ get; set; }
	
		public double AttackingWait0_1{ get; set; }
	
		public double AttackingWait1_2{ get; set; }
	
		public double AttackingWait2_3{ get; set; }
	
		public double AttackingWait3_4{ get; set; }
	
		public double AttackingWait4_5{ get; set; }
	
		public double WaitBeforeBack{ get; set; }
	
		public double AttackBackTime{ get; set; }
	
		public string SkillAttackMotion{ get; set; }
	
		public double SkillSpeedUpFactor{ get; set; }
		
		/// <summary>
		/// Compares Id and then every setting in turn, returning false at the first difference;
		/// floats and doubles are compared exactly. Both arguments are dereferenced without a null
		/// check, so callers must pass two instances.
		/// </summary>
		public static bool SameValue(CardMoveSettingStructure x, CardMoveSettingStructure y)
		{
			if (x.Id != y.Id)
			{
				return false;
			}
			if (x.DotSize != y.DotSize)
			{
				return false;
			}
			if (x.UnitHeight != y.UnitHeight)
			{
				return false;
			}
			if (x.UnitMagnification != y.UnitMagnification)
			{
				return false;
			}
			if (x.UnitPositionX != y.UnitPositionX)
			{
				return false;
			}
			if (x.UnitPositionY != y.UnitPositionY)
			{
				return false;
			}
			if (x.CenterPositionX != y.CenterPositionX)
			{
				return false;
			}
			if (x.CenterPositionY != y.CenterPositionY)
			{
				return false;
			}
			if (x.AttackMoveType != y.AttackMoveType)
			{
				return false;
			}
			if (x.AttackWaitFrame != y.AttackWaitFrame)
			{
				return false;
			}
			if (x.AttackMoveFrame != y.AttackMoveFrame)
			{
				return false;
			}
			if (x.AttackFrame != y.AttackFrame)
			{
				return false;
			}
			if (x.AttackMoveTime != y.AttackMoveTime)
			{
				return false;
			}
			if (x.AttackingBeforeWait != y.AttackingBeforeWait)
			{
				return false;
			}
			if (x.EffectWait != y.EffectWait)
			{
				return false;
			}
			if (x.AttackDistance != y.AttackDistance)
			{
				return false;
			}
			if (x.UnitDistance != y.UnitDistance)
			{
				return false;
			}
			if (x.AttackAnimationLoopCount != y.AttackAnimationLoopCount)
			{
				return false;
			}
			if (x.AttackCount != y.AttackCount)
			{
				return false;
			}
			if (x.AttackingWait0_1 != y.AttackingWait0_1)
			{
				return false;
			}
			if (x.AttackingWait1_2 != y.AttackingWait1_2)
			{
				return false;
			}
			if (x.AttackingWait2_3 != y.AttackingWait2_3)
			{
				return false;
			}
			if (x.AttackingWait3_4 != y.AttackingWait3_4)
			{
				return false;
			}
			if (x.AttackingWait4_5 != y.AttackingWait4_5)
			{
				return false;
			}
			if (x.WaitBeforeBack != y.WaitBeforeBack)
			{
				return false;
			}
			if (x.AttackBackTime != y.AttackBackTime)
			{
				return false;
			}
			if (x.SkillAttackMotion != y.SkillAttackMotion)
			{
				return false;
			}
			if (x.SkillSpeedUpFactor != y.SkillSpeedUpFactor)
			{
				return false;
			}
			return true;
		}
		
		public float GetBeforeAttackWaitMillSeconds(CardSkillStructure skill, LeaderCardSkillStructure leaderSkill)
		{			
		    float ret = 0f;
		    // Any AttackMoveType other than the three handled cases leaves the base delay at 0.
		    switch (this.AttackMoveType)
		    {
	        case "wait":
				ret = (float)this.AttackingBeforeWait * 1000.0f;
				break;
	        case "move":
				ret = (float)this.AttackMoveTime + (float)this.AttackingBeforeWait * 1000.0f;
				break;
	        case "teleport":
				int advanceFrame = 7;
				// For teleport the frame time is a fixed 7 divided by AttackMoveFrame, counted
				// twice. With AttackMoveFrame 14 that gives 7 / 14 = 0.5, so 0.5 * 2 * 1000 =
				// 1000, plus AttackingBeforeWait in milliseconds.
				float timePerFrame = (float)advanceFrame / (float)this.AttackMoveFrame;
				ret = timePerFrame * 2.0f * 1000.0f + (float)this.AttackingBeforeWait * 1000.0f;
				break;
		    }
		    
		    // A leader skill, when given, decides the count even if a card skill is also passed;
		    // with neither, the count stays 1.
		    float attackCount = 1f;
		    if (leaderSkill != null)
		    {
		        attackCount = leaderSkill.AttackCount;
		    }
		    else if (skill != null)
		    {
		        attackCount = skill.AttackCount;
		    }
		    
		    // The two additions below together equal 1000 times the larger of AttackingWait0_1 and
		    // EffectWait, divided by the count. With 0.6 and 0.2 over 2 attacks, 1000 * 0.4 / 2 =
		    // 200 plus 1000 * 0.2 / 2 = 100 gives 300.
		    float notEffectTime = (float)this.AttackingWait0_1;
		    notEffectTime -= (float)this.EffectWait;
		    // Clamping at zero keeps an EffectWait longer than AttackingWait0_1 from lowering the
		    // total.
		    if (notEffectTime < 0f)
		    {
		        notEffectTime = 0f;
		    }
		    ret += 1000.0f * notEffectTime / attackCount;
		    
		    ret += 1000.0f * (float)this.EffectWait / attackCount;
		    
		    return ret;
		}
	}
}
