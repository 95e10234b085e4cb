/*
 * Runs a voiced prompt pointing the player to one menu entry with two lines and one highlighted
 * location, then performs the usual teardown sequence ending in endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class Quest04 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// Holds exactly the three ids played below, each once.
			VoiceIds = new List<string> () {"45","84","104"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("84");
			
			yield return MMiniRine ("魔王さま！\n本格的にアスモの探索を\n開始するのだ！");
			SoundManager.Instance.PlayStoryVoice ("45");
			yield return MMiniRine ("まずは[ff2424]マイページ[000000]で\n準備を整えるのだ！");
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-132, -220, 0));
			
			SoundManager.Instance.PlayStoryVoice ("104");
			
			yield return MMiniRine ("[ff2424]マイページ[000000]はここからいけるぞ。\n覚えておくのだ！");
			// Collapses the highlight in place, matching the 80 by 80 spot opened at the same
			// position above.
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (-132, -220, 0));
			
			// Skip is hidden before the exit animations.
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
