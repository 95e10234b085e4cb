/*
 * Ends the leader-skill minigame and returns to battle. It plays the leader-skill cut-in for
 * GameMain.gameScore and clears out the minigame field. It then fades out and hides the white
 * overlay, restarts the battle music saved in GameMain.battleBGM, and sets turnAction.IsOnEnd.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.LeaderSkillGame
{
	public class Result : Stages
	{
		public Result ()
		{
		}
		
		public override void StageStart ()
		{
			Logger.Log ("show Result!!");
			StageInit ();
			StartCoroutine (StartAnimation ());					
		}

		public IEnumerator StartAnimation() {

			yield return StartCoroutine (NewQuestBattleMain.Instance.ShowLeaderSkillCutin(GameMain.gameScore));

			InitEnd();

			TweenAlpha.Begin(GameMain.go_WhiteOut, 0.3f, 0);				
			yield return new WaitForSeconds(0.3f);
			GameMain.go_WhiteOut.SetActive(false);

			StageEnd();
		}

		public void InitEnd() {

			GameMain.ToggleBattleGo(true);

			// childCount is read into i only once. Destroy takes effect at the end of the frame,
			// so every index stays valid while the loop walks the children.
			for (int i = GameMain.go_GameField.transform.childCount, j = 0; j < i; ++j) {

				GameObject go_child = GameMain.go_GameField.transform.GetChild(j).gameObject;
				GameObject.Destroy(go_child);
				
			}
			
			GameMain.go_GameBackground.SetActive(false);
			GameMain.go_ViewArea.SetActive(false);
			GameMain.go_BoxCollider.GetComponent<BoxCollider>().enabled = false;
		}

		public override void StageEnd() {

			StartCoroutine(SoundManager.Instance.ChangeBGM(GameMain.battleBGM));
			GameMain.turnAction.IsOnEnd = true;

		}
	}
}
