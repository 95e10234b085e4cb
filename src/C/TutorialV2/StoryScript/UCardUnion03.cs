/*
 * Sets all three base-class flags true and plays no dialogue. StartAnimation sets the shared
 * TutorialV2NoChangeScene flag true, yields one frame at a time until other code clears it or sets
 * it false, then calls GoNextScene.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{

    public class UCardUnion03 : TutorialV2StoryBase
    {
        public override void StoryInit ()
        {
            NoNoTapShield = true;
            NoMessageWin = true;
            NoSkipBtn = true;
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
            
            GoNextScene();

        }

        
    }
}
