/*
 * Runs the friend menu hub screen. AfterInit wires the back button and every child of goButtons,
 * then replays the slide-in animation only when returning from one of four friend sub-screens. It
 * then clears the stored "FriendNextSceneName" key and draws three figures: the friend count, the
 * pending-request badge and the gift badge. Menu buttons slide the panels out and then change to
 * the scene named by their SceneChange component, while the back button changes to Mypage.
 */
using UnityEngine;
using System.Collections.Generic;
using Models;

namespace C.Friend
{
	public class FriendIndexController : drataLorSceneBehaviour
	{
		public GameObject goHeadlineBack;
		public GameObject goContents;
		public GameObject goBackBtn;
		public GameObject goButtons;
		public GameObject goFriendReqNum;
		public GameObject goGiftCount;
		public GameObject goFriendNum;
	
		private static Dictionary<string,int> avg;
	
		public override void AfterInit() 
		{
	        SetButtonEvents();
			string beforeScenePath = SceneChangeManager.Instance.GetBeforeSceneName();
			// Any other previous scene shows the panels in place, with no slide-in animation.
			switch(beforeScenePath)
			{
			case "FriendList" :
			case "FriendRequestList" :
			case "FriendSearch" :
			case "FriendGift" :
				MoveFromLeft(goHeadlineBack, string.Empty, string.Empty, 0, 0, 0,0.4f);
	        	MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0,0.4f);
				break;
			default :
				break;
			}
			// 遷移を保持していた変数をリセットする
			Utility.Singleton<Utility.G>.Instance.Storage.Remove("FriendNextSceneName");
			UpdateView();
		}
		public void UpdateView()
		{	
			drawFriendNum();
			DrawFriendRequestCount();
			DrawGiftRequestCount();
		}
	
		void SetButtonEvents()
		{
			SetButtonEvent(goBackBtn, "OnClick", this.gameObject, "onClickBtn_Fade", true);
	        // Every child gets the same handler, so adding a menu entry only needs a child
	        // carrying a SceneChange with StepSceneName set.
	        for (int i = 0, iMax = goButtons.transform.childCount; i < iMax; i++)
			{
				GameObject btn = goButtons.transform.GetChild(i).gameObject;
				SetButtonEvent(btn, "OnClick", this.gameObject, "onClickBtn_Slide", true);
			}
		}
		
	    // オリジナル : Mypageへ戻る                   
		void onClickBtn_Fade()
		{
			StartCoroutine(ChangeScene("Mypage", "default"));
		}
		
	    // ボタンに設定された各フレンドメニューのシーンへ
		void onClickBtn_Slide(GameObject button)
		{
			SceneChange sceneChange = button.GetComponent<SceneChange>();
			// A button without a SceneChange, or with an empty StepSceneName, does nothing when
			// clicked.
			if (sceneChange != null && sceneChange.StepSceneName != string.Empty)
			{
				MoveToLeft(goHeadlineBack, string.Empty, string.Empty, -330, 0, 0,0.4f);
				// The method name "ChangeSceneCall" is passed as a string along with the target
				// scene name it takes as its parameter, so renaming that method breaks the link.
				MoveToRight(goContents, "ChangeSceneCall", sceneChange.StepSceneName, 330, 0, 0,0.4f);
			}
		}
		
		void ChangeSceneCall(string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName, string.Empty));
		}
	
		public void DrawFriendRequestCount()
		{
			List<UserFriendStructure> list = Utility.Singleton<Utility.G>.Instance.User.St.GetAllFriendRequestsToUser();
			// With zero requests the badge is hidden; with three it shows "3".
			if(list.Count <= 0)
			{
				goFriendReqNum.SetActive(false);
			}
			else
			{
				goFriendReqNum.SetActive(true);
				goFriendReqNum.transform.FindChild("Num").GetComponent<UILabel>().text = (list.Count).ToString();
			}
		}
	
		public void DrawGiftRequestCount()
		{
			int count = Utility.Singleton<Utility.G>.Instance.User.St.Ugifts.Count;
			if(count <= 0)
			{
				goGiftCount.SetActive(false);
			}
			else
			{
				// The text is written before the badge is activated, so a newly shown badge
				// already carries the current count.
				UpdateText(goGiftCount.transform.FindChild("Num").gameObject, count + "");
				goGiftCount.SetActive(true);
			}
		}
	
		void drawFriendNum()
		{
			// Shows current and maximum friend counts, for example "12/50".
			goFriendNum.transform.FindChild("Value").GetComponent<UILabel>().text = string.Format("{0}/{1}", Utility.Singleton<Utility.G>.Instance.User.St.FriendCount, Utility.Singleton<Utility.G>.Instance.User.St.MaxFriendCount);	
		}
	}
}
