/*
 * Plays a scripted sub-tutorial on sending gifts in one ordered chain of yielded steps. After the
 * atlas loads and the MiniRine window opens, five voiced lines play, with the character and
 * spotlight moved between them to point at parts of the screen. The window and spotlight are then
 * removed before endSubTutorial. StoryInit only sets NoSkipBtn to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
    public class FriendGiftGive01 : SubTutorialStoryBase
    {
    
        public override void StoryInit()
        {
            NoSkipBtn = false;
        }
    
        public override IEnumerator StartAnimation()
        {
            // Holds exactly the ids passed to PlayStoryVoice below (270, 5353, 94, 5354, 638), so
            // add or remove ids together with lines.
            VoiceIds = new List<string>{"94", "270", "638", "5353", "5354"};
            yield return StartCoroutine(InitAtlas());
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(0, 0, 0));
            
            yield return AppearMiniRineMessageWindow(0.5f);
            yield return MiniRineScript.OpenFukidashi();
            SoundManager.Instance.PlayStoryVoice("270");
            yield return MMiniRine("魔王さま、\n[ff2424]ギフト[000000]を送ってみるのだな？", 15, 0.025f);
            // The character is moved down before the spotlight shifts, and moved back to the
            // origin at the later MoveRine call.
            yield return MiniRineScript.MoveRine(new Vector3(0, -110, 0));
            yield return MoveSpot(new Vector3(216, 50, 20), new Vector3(-65, 96, 0));
            SoundManager.Instance.PlayStoryVoice("5353");
            yield return MMiniRine("ギフトを送る時は、\nここをタップして\nチェックを入れると……。", 15, 0.025f);
            yield return MoveSpot(new Vector3(50, 80, 20), new Vector3(135, 110, 0));
            SoundManager.Instance.PlayStoryVoice("94");
            yield return MMiniRine("あとはフリックするだけで\n[ff2424]欲しい人がすぐわかる[000000]のだ！", 15, 0.025f);
            // Keeps the last spotlight position but sets the first vector back to (0,0,20) before
            // the closing two lines.
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(135, 110, 0));
            yield return MiniRineScript.MoveRine(new Vector3(0, 0, 0));
            SoundManager.Instance.PlayStoryVoice("5354");
            yield return MMiniRine("フレンドの\n欲しいギフトを送ってあげると\nきっと喜ぶのだ♪", 15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("638");
            yield return MMiniRine("たくさん送って、\nたくさんギフトを\nもらっちゃうのだ！", 15, 0.025f);
            yield return MiniRineScript.CloseFukidashi();
            
            // Teardown must keep this order, ending with endSubTutorial after EndSpot.
            yield return MiniRineScript.MoveOutLeft();
            DestroyMiniRineMessageWindow();
            
            yield return EndSpot();
            
            endSubTutorial();
        }
    }
}
