/*
 * Plays a fixed-timing tutorial intro from Awake. One coroutine stops the music, then switches the
 * serialized scene objects on and off and plays sound effects and a music change between
 * hard-coded waits. Every object must be assigned in the inspector, since each is used without a
 * null check.
 */
using UnityEngine;
using System.Collections;
using C;
using Utility;

public class TutorialStartAnimation : drataLorSceneBehaviour {

	//遷移時にスキップを使用しているかを判別するフラグです。
	public enum isSkip{
		None,
		Skip,
		}
		//スキップしているかを判別する変数です。
		public isSkip SKIP = TutorialStartAnimation.isSkip.None;

	//背景エリア All
	public GameObject AreaMap;
	public GameObject CloudL;
	public GameObject CloudR;
	//背景切り換え1
	public GameObject Boss1;
	//背景切り換え2
	public GameObject Boss2;
	public GameObject Flash;
	public GameObject Enemy;
	public GameObject FlashEffect;
	//火の演出
	public GameObject Tutorial_Fire;
	public GameObject BgOver_White;
	public GameObject BgOver_Black;
	public GameObject Castle;
	//背景　雷エリア
	public GameObject Thunder;

	public void Awake(){
		// Starting in Awake runs the sequence as soon as the component loads. The waits add up to
		// 15.1 seconds: 1.0, 3.5, 0.5, 0.7, 0.5, 2.5, 1.5, 0.1, 0.8 and 4.0.
		StartCoroutine(TutorialAnimation());
	}

	//背景演出の終わりを遅らせる
	public IEnumerator AnimationEnd(){
		// The one-second wait postpones the Storage.Pop of "TutorialV2NoChangeScene" until after
		// the effect ends.
		yield return new WaitForSeconds(1.0f);
		G.Instance.Storage.Pop("TutorialV2NoChangeScene");
		yield break;
	}
	//アニメーション開始
	public IEnumerator TutorialAnimation(){
		SoundManager.Instance.StopBGM();
		//演出にかかる待ち時間
		yield return new WaitForSeconds(1.0f);
		SoundManager.Instance.PlaySE("Jingle002");
		//エリアマップ
		AreaMap.SetActive(true);
		//雲表示
		CloudR.SetActive(true);
		CloudL.SetActive(true);
		//演出にかかる待ち時間
		yield return new WaitForSeconds(3.5f);
		SoundManager.Instance.PlaySE("SE017");
		FlashEffect.SetActive(true);
		yield return new WaitForSeconds(0.5f);
		//雲非表示
		CloudR.SetActive(false);
		CloudL.SetActive(false);
		//演出にかかる待ち時間
		yield return new WaitForSeconds(0.7f);
		// ChangeBGM is its own coroutine, started separately. The sequence doesn't wait for it, so
		// the music change overlaps the next 0.5-second wait.
		StartCoroutine(SoundManager.Instance.ChangeBGM("BossBattle"));
		//演出にかかる待ち時間
		yield return new WaitForSeconds(0.5f);
		Boss1.SetActive(true);
		Thunder.SetActive(true);
		Enemy.SetActive(true);
		//演出にかかる待ち時間
		yield return new WaitForSeconds(2.5f);
		SoundManager.Instance.PlaySE("SE038");
		yield return new WaitForSeconds(1.5f);
		Flash.SetActive(true);
		//演出にかかる待ち時間
		yield return new WaitForSeconds(0.1f);
		Flash.SetActive(true);
		BgOver_White.SetActive(true);
		yield return new WaitForSeconds(0.8f);
		// The boss backgrounds are swapped while BgOver_White is already active.
		Boss1.SetActive(false);
		Thunder.SetActive(false);
		Boss2.SetActive(true);
		Castle.SetActive(true);
		Tutorial_Fire.SetActive(true);
		yield return new WaitForSeconds((4.0f));
		// Nothing is switched off afterwards, so every shown object stays active once the
		// coroutine ends.
		BgOver_Black.SetActive(true);
	}

}
