/*
 * State that keeps every base default: empty icon, white tint, normal efficacy.
 */
using UnityEngine;

namespace C.NewQuestBattle.Model
{
	public class DefenceDownSetRateUp : BattleStateBase
	{
		public DefenceDownSetRateUp ()
		{
		}
	}
}
