/*
 * Runs a voiced introduction to item crafting using the alternate guide sprite. It moves the
 * character and highlights one location before closing the guide and calling endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UItemIndex01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// Holds exactly the three ids played below, in order of play.
			VoiceIds = new List<string> () {"5376","5377","5378"};
			
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			MiniRineScript.ChangeRineSprite ("Guide03");
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("5376");
			
			yield return MMiniRine ("『錬成所』では、素材を集めて\n『[ff2424]アイテム錬成[000000]』ができます。");
			
			// The character is moved aside first, then the 110 by 110 highlight opens at its own
			// position.
			yield return MiniRineScript.MoveRine (new Vector3 (30, 90, 0));
			
			yield return MoveSpot (new Vector3 (110, 110, 20), new Vector3 (-58, 82, 0));
			
			SoundManager.Instance.PlayStoryVoice ("5377");
			
			yield return MMiniRine ("『[ff2424]ファンタズ洞窟[000000]』クリアで\n錬成できるようになりますよ。");
			
			SoundManager.Instance.PlayStoryVoice ("5378");
			yield return MMiniRine ("開放されたらぜひ錬成を\n試してみてくださいね♪");
			
			// The closing call zeroes x and y at a different position from the one opened above.
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (108, 182, 0));
			
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
