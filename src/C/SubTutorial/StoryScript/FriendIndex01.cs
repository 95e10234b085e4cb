/*
 * Plays a scripted sub-tutorial introducing the friend screen, including its list, requests and
 * gifts, in one ordered chain of yielded steps. The MiniRine window opens, and six voiced lines
 * play while the character and spotlight move between highlighted positions. Each voice starts
 * just before its text. The bubble, character, window and spotlight are then removed in turn
 * before endSubTutorial. StoryInit only sets NoSkipBtn to false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
    public class FriendIndex01 : SubTutorialStoryBase
    {
    
        public override void StoryInit()
        {
            NoSkipBtn = false;
        }
    
        public override IEnumerator StartAnimation()
        {
            // Holds exactly the voice ids used below (641, 60, 94, 45, 84, 25); editing lines
            // means editing this list too.
            VoiceIds = new List<string>{"25", "45", "60", "84", "94", "641"};
            yield return StartCoroutine(InitAtlas());
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(0, 0, 0));
            
            yield return AppearMiniRineMessageWindow(0.5f);
            yield return MiniRineScript.OpenFukidashi();
            SoundManager.Instance.PlayStoryVoice("641");
            yield return MMiniRine("魔王さま、\nここでは魔王軍に協力する\n[ff2424]フレンド情報[000000]が見られるのだ！", 15, 0.025f);
            SoundManager.Instance.PlayStoryVoice("60");
            yield return MMiniRine("フレンドを助っ人にすると\nフレンドのマギアブレイクも\n使えるぞ！", 15, 0.025f);
            // Two spotlight positions follow at the same first vector; only the second vector
            // changes between them.
            yield return MiniRineScript.MoveRine(new Vector3(0, -130, 0));
            yield return MoveSpot(new Vector3(160, 80, 20), new Vector3(-76, 85, 0));
            SoundManager.Instance.PlayStoryVoice("94");
            yield return MMiniRine("『[ff2424]フレンドリスト[000000]』は\n現在のフレンドを\n一覧で見れるのだ。", 15, 0.025f);
            yield return MoveSpot(new Vector3(160, 80, 20), new Vector3(76, 85, 0));
            SoundManager.Instance.PlayStoryVoice("45");
            yield return MMiniRine("フレンドに誘われた時は、\n『[ff2424]フレンド申請[000000]』から確認するのだ！", 15, 0.025f);
            // The character moves up before the last highlighted position and returns to the
            // origin for the closing line.
            yield return MiniRineScript.MoveRine(new Vector3(0, 50, 0));
            yield return MoveSpot(new Vector3(160, 80, 20), new Vector3(76, -4, 0));
            SoundManager.Instance.PlayStoryVoice("84");
            yield return MMiniRine("フレンド同士ならタダで[ff2424]ギフトの贈り合い[000000]が出来るぞ！\nオトクだな♪", 15, 0.025f);
            yield return MoveSpot(new Vector3(0, 0, 20), new Vector3(76, -4, 0));
            yield return MiniRineScript.MoveRine(new Vector3(0, 0, 0));
            SoundManager.Instance.PlayStoryVoice("25");
            yield return MMiniRine("フレンドの情報は忘れずチェックだな！", 15, 0.025f);
            yield return MiniRineScript.CloseFukidashi();
            
            // Teardown runs bubble, character, window, spotlight, then endSubTutorial last.
            yield return MiniRineScript.MoveOutLeft();
            DestroyMiniRineMessageWindow();
            
            yield return EndSpot();
            
            endSubTutorial();
        }
    }
}
