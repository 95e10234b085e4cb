/*
 * UpType state that shares sprite QuestStatusIcon02 with PowerUp but uses its own tint (1, 1,
 * 0.8).
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class ToughnessUp : BattleStateBase
	{
		public ToughnessUp ()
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
				return new Color(1f, 1f, 0.8f, 1f);
			}
		}
		
		public override BattleStateEfficacyType EfficacyType {
			get {
				return BattleStateEfficacyType.UpType;
			}
		}
	}
}
