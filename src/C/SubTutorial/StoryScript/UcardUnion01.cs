/*
 * Runs eight voiced lines about combining units with no highlighted location, then closes the
 * guide and calls endSubTutorial. One line is built at run time from card data rather than fixed
 * text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UcardUnion01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// Holds exactly the eight ids played below, each once.
			VoiceIds = new List<string> () {"31","32","104","175","270","641","5369","5370"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("32");
			
			yield return MMiniRine ("合成で悪魔を強化するのだな！\n[ff2424]スキルの継承[000000]も出来るぞ！");
			
			SoundManager.Instance.PlayStoryVoice ("5369");
			
			yield return MMiniRine ("受け取り側のスキル枠に\n空きがあれば\n継承できるのだ！");
			
			SoundManager.Instance.PlayStoryVoice ("175");
			
			// Looks up the card stored under this id and splices its Name into the next line, so
			// that card must exist when the story runs.
			var nachst = Models.CardStructure.Get ("5109");
			yield return MMiniRine ("継承するとコストが上がるけど、\n" + nachst.Name + "と合成すれば\nスキルを忘れる事もできるぞ！");
			
			SoundManager.Instance.PlayStoryVoice ("641");
			
			yield return MMiniRine ("ところで魔王さま、所持悪魔に\n同じ名前の悪魔はいないか？");
			
			SoundManager.Instance.PlayStoryVoice ("270");
			
			yield return MMiniRine ("同じ悪魔を合成すると、\n[ff2424]限界突破[000000]するぞ！\n最大LVが上昇するのだ！");
			
			SoundManager.Instance.PlayStoryVoice ("104");
			
			yield return MMiniRine ("悪魔毎に突破回数が違うぞ！\nノーマル悪魔は限界突破\n出来ないから注意するのだ。");
			
			SoundManager.Instance.PlayStoryVoice ("5370");
			
			yield return MMiniRine ("スキル継承と限界突破は\n[ff2424]1対1の合成でのみ[000000]可能なのだ。\n複数合成では起きないぞ。");
			
			SoundManager.Instance.PlayStoryVoice ("31");
			
			yield return MMiniRine ("スキル継承と限界突破を駆使して\nお気に入りの悪魔を\nどんどん強くするのだ♪");
			
			// Teardown runs in reverse of setup: bubble, character, window, then spot.
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
