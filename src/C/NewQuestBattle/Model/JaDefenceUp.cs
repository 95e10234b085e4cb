/*
 * Same display as DefenceUp: UpType efficacy, sprite QuestStatusIcon03 and tint (1, 0.47, 0.24);
 * only the class name, which is its key, differs.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class JaDefenceUp : BattleStateBase
	{
		public JaDefenceUp ()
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
