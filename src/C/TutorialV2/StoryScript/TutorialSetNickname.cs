/*
 * Sets all three base-class flags true and overrides nothing else, so the base StartAnimation
 * runs.
 */
using UnityEngine;

namespace C.TutorialV2.StoryScript
{
    public class TutorialSetNickname : TutorialV2StoryBase
    {

        public override void StoryInit ()
        {
            NoNoTapShield = true;
            NoMessageWin = true;
            NoSkipBtn = true;
        }
    }
}
