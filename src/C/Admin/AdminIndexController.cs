/*
 * Admin top menu in which three buttons share one click handler; the handler compares the sender
 * with each button field to pick the next scene, and a sender matching none leaves the scene
 * unchanged.
 */
using Models;


namespace C.Admin
{
	using UnityEngine;
	using Utility;
	
	
	using UIScripts;
	using Object;

	public class AdminIndexController : drataLorSceneBehaviour
	{
		public GameObject Btn00;
        public GameObject Btn01;
        public GameObject Btn02;

		public override void AfterInit()
		{
			SetButtonEvent(Btn00, "OnClick", gameObject, "onClickBtn", true);
			SetButtonEvent(Btn01, "OnClick", gameObject, "onClickBtn", true);
			SetButtonEvent(Btn02, "OnClick", gameObject, "onClickBtn", true);
		}

		void onClickBtn(GameObject button)
		{
			string nextScene = string.Empty;

			if (button == Btn00)
			{
				nextScene = "AdminStoryList";
			}
			if (button == Btn01)
			{
				nextScene = "AdminCard";
			}
			if (button == Btn02)
			{
				nextScene = "AdminDodList";
			}

			if (nextScene != string.Empty)
			{
				StartCoroutine(ChangeScene(nextScene));
			}
		}
	}
}
