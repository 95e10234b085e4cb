/*
 * Runs an unvoiced explanation of unit abilities. One opening line plays, then four lines under a
 * wide 500 by 130 highlight, then the spot collapses, skip is hidden and the usual teardown ends
 * in endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UcardShow01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			
			// No PlayStoryVoice call follows, so every line below plays without voice.
			VoiceIds = new List<string> () { string.Empty };
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			yield return MMiniRine ("魔王さま！\n悪魔のアビリティについて説明するのだ！");
			
			yield return MoveSpot (new Vector3 (500, 130, 20), new Vector3 (0, (-210), 0));
			
			yield return MMiniRine ("アビリティには通常とリーダーの2種類があるのだ！");
			yield return MMiniRine ("[通常]はその悪魔にだけ、 \n[リーダー]はパーティ全体に効果があるぞ！");
			yield return MMiniRine ("さらにアビリティは、\nいつでも自動で効果を発揮するのだ！");
			yield return MMiniRine ("忘れずに習得クエストをチェックするのだぞ！");
			
			
			// Collapses the spot at a different position from the highlight above.
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
