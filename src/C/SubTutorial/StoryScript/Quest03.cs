/*
 * Runs a voiced prompt about arranging items before a quest. It plays two lines with no area
 * highlighted and one line at a highlighted location, then tears down in reverse order and calls
 * endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class Quest03 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			VoiceIds = new List<string> () {"17","53","57"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("57");
			
			yield return MMiniRine ("魔王さま、クエストに行く前に\n[ff2424]アイテム編成[000000]をしてみるのだ！");
			
			SoundManager.Instance.PlayStoryVoice ("17");
			
			yield return MMiniRine ("アイテムは編成しないと\nクエストで使えないぞ。");
			
			// Widens the spot to 270 by 80 at this position; the call below shrinks it back to
			// zero x and y at the same place before exit.
			yield return MoveSpot (new Vector3 (270, 80, 20), new Vector3 (0, -161, 0));
			SoundManager.Instance.PlayStoryVoice ("53");
			yield return MMiniRine ("編成はここからできるから、\n早速やってみるのだ！");
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, -161, 0));
			// Skip is hidden before the closing animations start.
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
