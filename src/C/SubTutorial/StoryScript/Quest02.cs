/*
 * Runs a voiced prompt that nudges toward strengthening units, highlights one location, then
 * closes the guide and calls endSubTutorial. Each yielded step ends before the next, so voices,
 * spot moves and lines play in the written order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class Quest02 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// All five ids here are played below, each once.
			VoiceIds = new List<string> () {"32","53","641","5356","5357"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("641");
			
			yield return MMiniRine ("魔王さま、\n仲間も集まってきたし、");
			SoundManager.Instance.PlayStoryVoice ("5356");
			yield return MMiniRine("そろそろ[ff2424]悪魔を強化[000000]すると\nいいのだ！");
			SoundManager.Instance.PlayStoryVoice ("32");
			yield return MMiniRine ("きっとこれからの戦いも、\nラクになるに違いないのだ♪");
			// This voice starts before the spot move, so it plays while the highlight travels and
			// runs ahead of the line shown at the new spot.
			SoundManager.Instance.PlayStoryVoice ("53");
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-27, -218, 0));
			
			
			yield return MMiniRine("[ff2424]強化合成[000000]は\nここからだぞ！");
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (-27, -218, 0));
			SoundManager.Instance.PlayStoryVoice ("5357");
			
			yield return MMiniRine ("また最強の魔王軍を\nめざすのだ♪");
			
			// Returns the character to the origin before the bubble closes.
			yield return MiniRineScript.MoveRine (new Vector3 (0, 0, 0));
			
			
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
