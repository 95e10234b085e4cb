/*
 * Runs a voiced tour of the party-arranging screen across two highlighted areas, moving the
 * character to a new place for each. After the second area, the spot collapses and the character
 * returns to the origin. A closing line follows, then the usual teardown ending in endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class UcardOrganize01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// All five ids are played below, each once.
			VoiceIds = new List<string> () {"12","22","91","94","641"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			// Each highlight is preceded by a character move, first to y -90 and later to (-13,
			// 50), so the character is placed before the spot opens.
			yield return MiniRineScript.MoveRine (new Vector3 (0, (-90), 0));
			yield return MoveSpot (new Vector3 (350, 150, 20), new Vector3 (0, 100, 0));
			
			SoundManager.Instance.PlayStoryVoice ("641");
			
			yield return MMiniRine ("魔王さま！\n魔王さまのコストと今のパーティはここで見られるのだ！");
			
			SoundManager.Instance.PlayStoryVoice ("22");
			
			yield return MMiniRine ("コストいっぱいまで、\n[ff2424]最大5体[000000]の悪魔を編成できるぞ！");
			yield return MiniRineScript.MoveRine (new Vector3 ((-13), 50, 0));
			yield return MoveSpot (new Vector3 (110, 60, 20), new Vector3 (110, 0, 0));
			
			SoundManager.Instance.PlayStoryVoice ("91");
			
			yield return MMiniRine ("初めての編成なら、\n[ff2424]自動編成[000000]がオススメだぞ！");
			
			SoundManager.Instance.PlayStoryVoice ("94");
			
			yield return MMiniRine ("属性別の最強パーティを\n自動で編成してくれるのだ！\nラクラクだぞ♪");
			
			// Collapses the spot first and recenters the character after, the reverse of the order
			// used to open each area.
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (105, -5, 0));
			yield return MiniRineScript.MoveRine (new Vector3 (0, 0, 0));
			
			SoundManager.Instance.PlayStoryVoice ("12");
			
			yield return MMiniRine ("さあ、編成が終わったら、\nクエストに出発なのだ！");
			
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
