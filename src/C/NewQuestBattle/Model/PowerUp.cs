/*
 * UpType state shown with sprite QuestStatusIcon02 and the same tint as DefenceUp.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class PowerUp : BattleStateBase
	{
		public PowerUp ()
		{
		}
		
		public override string iconSpriteName
		{
			get {
				return "QuestStatusIcon02";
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
