/*
 * UpType state shown with sprite QuestStatusIcon01 and the same tint as DefenceUp; this class only
 * sets its display.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class HealUp : BattleStateBase
	{
		public HealUp ()
		{
		}
		
		public override string iconSpriteName
		{
			get {
				return "QuestStatusIcon01";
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
