/*
 * Runs a voiced walk-through of the screen for choosing quest items. The character shifts up while
 * one area is highlighted, then both return before the last line and the usual teardown ending in
 * endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UItemOrganizeList01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			VoiceIds = new List<string> () {"39","104","160"};
			
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 20));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("160");
			
			yield return MMiniRine ("魔王さま、\nここで[ff2424]クエストに持っていく\nアイテムを編成[000000]できるぞ。");
			
			// This voice starts before the character and spot moves, so it plays during them and
			// runs ahead of the line they lead to.
			SoundManager.Instance.PlayStoryVoice ("104");
			
			yield return MiniRineScript.MoveRine (new Vector3 (0, 55, 0));
			
			yield return MoveSpot (new Vector3 (350, 150, 20), new Vector3 (0, -65, 0));
			
			yield return MMiniRine ("今持っているアイテムは\n[ff2424]ここに表示[000000]されるのだ。");
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 100, 0));
			
			// Returns the character to the origin after the highlight collapses.
			yield return MiniRineScript.MoveRine (new Vector3 (0, 0, 0));
			
			
			
			SoundManager.Instance.PlayStoryVoice ("39");
			
			yield return MMiniRine ("あとは編成したいアイテムを\n選んで完了なのだ！\nちゃんと活用するのだぞ！");
			
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
