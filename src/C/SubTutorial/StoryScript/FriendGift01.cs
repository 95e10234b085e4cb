/*
 * Plays a scripted sub-tutorial in one ordered chain of yielded steps. A MiniRine message window
 * appears, and three voiced lines about exchanging gifts play while the spotlight moves between
 * positions. The window and spotlight are then removed, and endSubTutorial finishes the sequence.
 * StoryInit only sets NoSkipBtn to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
    public class FriendGift01 : SubTutorialStoryBase
    {
    
        public override void StoryInit()
        {
            NoSkipBtn = false;
        }
    
        public override IEnumerator StartAnimation()
        {
            // Holds exactly the voice ids played below (91, 32, 53); keep it in step when lines
            // change. It is set before InitAtlas runs.
            VoiceIds = new List<string>{"32", "53", "91"};
            yield return StartCoroutine(InitAtlas());
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(0, 0, 0));
            
            yield return AppearMiniRineMessageWindow(0.5f);
            yield return MiniRineScript.OpenFukidashi();
            SoundManager.Instance.PlayStoryVoice("91");
            // The [ff2424] and [000000] tags colour the keyword and then restore black text.
            yield return MMiniRine("魔王さま、\nここでフレンドと\n[ff2424]ギフトの送り合い[000000]ができるぞ！", 15, 0.025f);
            yield return MiniRineScript.MoveRine(new Vector3(0, -100, 0));
            yield return MoveSpot(new Vector3(200, 70, 20), new Vector3(-52, 110, 0));
            SoundManager.Instance.PlayStoryVoice("32");
            yield return MMiniRine("魔王さまの欲しいものも\n設定できるのだ！\nたくさんもらえると良いな♪", 15, 0.025f);
            yield return MiniRineScript.MoveRine(new Vector3(0, 0, 0));
            yield return MoveSpot(new Vector3(85, 45, 20), new Vector3(121, 187, 0));
            SoundManager.Instance.PlayStoryVoice("53");
            yield return MMiniRine("ギフトを送る時はここからだぞ、\nさっそく送ってみるのだ！", 15, 0.025f);
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(121, 187, 0));
            yield return MiniRineScript.CloseFukidashi();
            
            // Teardown order: bubble closed, character moved out, window destroyed, spotlight
            // ended, and endSubTutorial last.
            yield return MiniRineScript.MoveOutLeft();
            DestroyMiniRineMessageWindow();
            
            yield return EndSpot();
            
            endSubTutorial();
        }
    }
}
