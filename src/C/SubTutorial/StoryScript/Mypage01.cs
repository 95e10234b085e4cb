/*
 * Plays a guided tour of one screen, moving a highlight between locations and pairing each spoken
 * line with a voice clip. Each yielded step in StartAnimation finishes before the next begins. The
 * order is setup, then the narrated lines, then teardown in reverse (bubble, character, window,
 * spot) before endSubTutorial.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.SubTutorial.StoryScript
{
	public class Mypage01 : SubTutorialStoryBase
	{
		public override void StoryInit ()
		{
			NoSkipBtn = false;
		}
		
		public override IEnumerator StartAnimation ()
		{
			// Lists exactly the eight ids played below, each used once; keep it in step when a
			// voiced line is added or removed.
			VoiceIds = new List<string> () {"72","84","88","270","626","629","649","5355"};
			yield return StartCoroutine (InitAtlas ());
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (0, 0, 0));
			
			yield return AppearMiniRineMessageWindow ();
			
			yield return MiniRineScript.OpenFukidashi ();
			
			SoundManager.Instance.PlayStoryVoice ("84");
			yield return MMiniRine ("よし！　ここを\n魔王軍再建の拠点とするのだ！\n簡単に説明するぞ！");
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-119, -72, 0));
			SoundManager.Instance.PlayStoryVoice ("270");
			yield return MMiniRine("おぉ！\n[ff2424]魔石[000000]がプレゼントで\n届いているのだ！");
			SoundManager.Instance.PlayStoryVoice ("88");
			yield return MMiniRine ("さっそく受け取って\n[ff2424]悪魔を召喚[000000]するのだ♪");
			
			// The first vector drops to zero x and y at the new position, then the next call
			// widens it to 80 by 80 at that same position.
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (27, -220, 0));
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (27, -220, 0));
			SoundManager.Instance.PlayStoryVoice ("649");
			yield return MMiniRine("『[ff2424]召喚[000000]』では封印された悪魔を\n呼び出せるぞ！\nレア悪魔を手に入れるのだ！");
			
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-26, -220, 0));
			SoundManager.Instance.PlayStoryVoice ("629");
			yield return MMiniRine ("召喚した悪魔は、パーティー\n編成からバトルに参加するように\n配置するのだ！");
			SoundManager.Instance.PlayStoryVoice ("5355");
			yield return MMiniRine ("ここでは[ff2424]強化合成[000000]も出来るぞ！\n悪魔が集まったら\nチャレンジするのだ。");
			
			yield return MoveSpot (new Vector3 (80, 80, 20), new Vector3 (-79, -220, 0));
			SoundManager.Instance.PlayStoryVoice ("626");
			yield return MMiniRine("パーティーを連れて\n『[ff2424]クエスト[000000]』を攻略するのだ！\nどこにいるのだ…アスモ…。");
			
			yield return MoveSpot (new Vector3 (160, 200, 20), new Vector3 (115, -100, 0));
			SoundManager.Instance.PlayStoryVoice ("72");
			yield return MMiniRine ("ち、ちなみに……私もいるから\n話したくなったら会いに来ても\nいいのだぞ。");
			
			yield return MoveSpot (new Vector3 (0, 0, 20), new Vector3 (115, -100, 0));
			
			yield return MiniRineScript.MoveRine (new Vector3 (0, 0, 20));
			// Hiding the skip button here keeps it away for the whole exit sequence that follows.
			SkipBtn.SetActive (false);
			yield return MiniRineScript.CloseFukidashi ();
			
			yield return MiniRineScript.MoveOutLeft ();
			
			DestroyMiniRineMessageWindow ();
			
			yield return EndSpot ();
			endSubTutorial ();
		}
	}
}
