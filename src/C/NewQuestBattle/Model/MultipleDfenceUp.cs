/*
 * UpType state using sprite QuestStatusIcon03 whose tint override returns plain white, the same
 * value the base class already gives.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class MultipleDfenceUp : BattleStateBase
	{
		public MultipleDfenceUp ()
		{
		}
		
		public override string iconSpriteName
		{
			get {
				return "QuestStatusIcon03";
			}
		}
		
		public override Color unitColor
		{
			get {
				return new Color(1f, 1f, 1f, 1f);
			}
		}
		
		public override BattleStateEfficacyType EfficacyType {
			get {
				return BattleStateEfficacyType.UpType;
			}
		}
	}
}
