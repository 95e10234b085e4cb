/*
 * Runs five voiced lines about making items with the guide shown under a different sprite, then
 * closes the guide and calls endSubTutorial. No area is highlighted: MoveSpot is called once, with
 * zero x and y.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UItemCompoundList01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			VoiceIds = new List<string> () {"5371","5372","5373","5374","5375"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			// The sprite is switched before the window appears, so the changed look is the first
			// one shown.
			MiniRineScript.ChangeRineSprite ("Guide03");
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("5371");
			
			yield return MMiniRine ("魔王さま、\n素材があれば\n[ff2424]アイテムを作れますよ！[000000]");
			
			SoundManager.Instance.PlayStoryVoice ("5372");
			
			yield return MMiniRine ("作ったアイテムは\n編成してクエストに\n持って行きましょう。");
			
			SoundManager.Instance.PlayStoryVoice ("5373");
			
			yield return MMiniRine ("クエストに行かれる際は、\n[ff2424]編成をお忘れなく♪[000000]");
			
			SoundManager.Instance.PlayStoryVoice ("5374");
			
			yield return MMiniRine ("アイテムは戦闘終了時に\n[ff2424]自動補充されます！[000000]\n便利ですね！");
			
			SoundManager.Instance.PlayStoryVoice ("5375");
			
			yield return MMiniRine ("色々な素材を集めて、\n便利なアイテムを\n作っちゃいましょう♪");
			
			// Teardown runs in reverse of setup: bubble, character, window, then spot.
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
