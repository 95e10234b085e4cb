/*
 * Sets the shared TutorialV2NoChangeScene flag true, then polls it once per frame and calls
 * GoNextScene only after other code clears it or sets it false.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{
	public class TutorialStart01 : TutorialV2StoryBase
	{
		public override void StoryInit ()
		{
			NoNoTapShield = true;
			NoMessageWin = true;
			NoSkipBtn = false;
		}

		public override IEnumerator StartAnimation ()
		{

			Utility.Singleton<Utility.G>.Instance.Storage.Set("TutorialV2NoChangeScene",true);

			bool goNext = false;
			while (!goNext) {
				var cs = Utility.Singleton<Utility.G>.Instance.Storage.Get("TutorialV2NoChangeScene");
				if (cs == null || !(bool)cs) {
					goNext = true;
				}
				yield return null;		
			}

			GoNextScene ();
		}
	}
}
