/*
 * Debug scene: when testKey is set, it requests test data for that key, replaces the current
 * user's data with the returned test user, and goes to Mypage. With no key it stays until the back
 * button is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Utility;
using Models;
using UIScripts;

namespace C.Admin
{
	public class AdminTestController : drataLorSceneBehaviour
	{
		public GameObject go_Back;
		public string testKey;

		public override void AfterInit()
		{
            SetButtonEvent(go_Back, "OnClick", gameObject, "goBack", true);
			StartCoroutine(StartTest());
		}

        public void goBack(GameObject go)
        {
			StartCoroutine(ChangeScene("Mypage"));
		}

		public IEnumerator StartTest()
		{
			// Set only when the request succeeds, so after a failed request the loop below keeps
			// waiting.
			bool endRequest = false;
			if(string.IsNullOrEmpty(testKey))
			{
				yield break;
			}

			GetTestData request = new GetTestData();
			request.St.TestKey = testKey;
			yield return StartCoroutine(request.Process( result =>
				{
					if (result)
					{
						endRequest = true;
						G.Instance.User.St = request.St.TestUser;
					}
				}));

			while (!endRequest)
			{
				yield return null;
			}

			StartCoroutine(ChangeScene("Mypage"));
		}
	}
}
