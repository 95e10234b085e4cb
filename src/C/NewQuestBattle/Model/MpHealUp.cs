/*
 * UpType state with sprite QuestStatusIcon14 and the DefenceUp tint. It also exposes effectFactor
 * as MpHealUpFactor, so callers read the strength under that name.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class MpHealUp : BattleStateBase
	{
		public MpHealUp ()
		{
		}
		
		public override string iconSpriteName
		{
			get {
				return "QuestStatusIcon14";
			}
		}
		
		public double MpHealUpFactor
		{
			get {
				return effectFactor;
			}
		}
		
		public override Color unitColor
		{
			get {
				return new Color(1f, 0.47f, 0.24f, 1f);
			}
		}
		
		public override BattleStateEfficacyType EfficacyType {
			get {
				return BattleStateEfficacyType.UpType;
			}
		}
	}
}
