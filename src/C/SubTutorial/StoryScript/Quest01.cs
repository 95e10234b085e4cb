/*
 * Shows a short scripted prompt toward party setup with three voiced lines and one highlighted
 * location, then tears the guide down in reverse order and calls endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class Quest01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
			// Of the scripts here, only this one also clears forceEndFlg at setup.
			forceEndFlg = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// Holds exactly the three ids played below, each once.
			VoiceIds = new List<string> () {"28","39","641"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("641");
			
			yield return MMiniRine ("そうだ魔王さま。");
			
			SoundManager.Instance.PlayStoryVoice ("28");
			
			yield return MMiniRine ("新たな戦力も増えたことだし\n[ff2424]パーティ編成[000000]をしてみるのだ！");
			
			yield return MoveSpot (new Vector3 (109, 80, 20), new Vector3 (82, -117, 0));
			
			SoundManager.Instance.PlayStoryVoice ("39");
			
			yield return MMiniRine ("これで戦力アップだぞ♪");
			// Skip is hidden once the last line is done, before the exit animations start.
			SkipBtn.SetActive (false);
			
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
