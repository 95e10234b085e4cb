/*
 * Shows a single voiced line pointing to party setup, with the character moved down and one 150 by
 * 100 area highlighted. It then hides skip and tears the guide down before endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UcardIndex01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			VoiceIds = new List<string> () {"5363"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			// Moves the character down first; the spot widens only after this move ends.
			yield return MiniRineScript.MoveRine (new Vector3 (0, (-120), 0));
			
			yield return MoveSpot (new Vector3 (150, 100, 20), new Vector3 (80, 90, 0));
			
			SoundManager.Instance.PlayStoryVoice ("5363");
			
			yield return MMiniRine ("早速、[ff2424]パーティを編成[000000]するのだ！\n\n");
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
