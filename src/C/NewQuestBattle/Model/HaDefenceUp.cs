/*
 * UpType state with sprite QuestStatusIcon03 but its own tint (1, 0.14, 0.18), unlike the other
 * element defence states.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class HaDefenceUp : BattleStateBase
	{
		public HaDefenceUp ()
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
				return new Color(1f, 0.14f, 0.18f, 1f);
			}
		}
		
		public override BattleStateEfficacyType EfficacyType {
			get {
				return BattleStateEfficacyType.UpType;
			}
		}
	}
}
