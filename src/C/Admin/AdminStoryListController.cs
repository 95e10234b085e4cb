/*
 * Lists every story in the order StoryStructure.AllOrdered gives. Tapping a row stores the story
 * id and this scene's name in G.Instance.Storage, then switches to the Story scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


using Models;

using C.Object;
using C.Admin.Object;

using Utility;

namespace C.Admin
{
	public class AdminStoryListController : drataLorSceneBehaviour
	{
		public GameObject UIRoot;

		public GameObject PanelRoot;

		public GameObject btnBack;

		public GameObject AdminStoryPrefab;

		public TableListViewController listViewController;

		public override void AfterInit()
		{
			listViewController = PanelRoot.GetComponent<TableListViewController>();
			SetButtonEvent(btnBack, "OnClick", gameObject, "goBack", true);
			StartCoroutine(setAllStories());
		}

		/// <summary>
		/// 戻るボタン
		/// </summary>
		public void goBack(GameObject go)
		{
			StartCoroutine(ChangeScene("AdminIndex"));
		}

		/// <summary>
		/// Adds one row per frame; the index from AddListGameObject sets each row's position, and
		/// each row's click goes to showStory.
		/// </summary>
		private IEnumerator setAllStories()
		{
			foreach (StoryStructure story in StoryStructure.AllOrdered())
			{
				GameObject go = GetInstantiate(AdminStoryPrefab);
				int index = listViewController.AddListGameObject(go);

				AdminStoryObject so = go.GetComponent<AdminStoryObject>();
				so.SetPosition(index, listViewController);
				so.Init(story);
				so.UpdateView();

				SetButtonEvent(so.gameObject, "OnClick", gameObject, "showStory", true);
				yield return null;
			}
		}

		private void showStory(GameObject go)
		{
			AdminStoryObject so = go.GetComponent<AdminStoryObject>();
			StoryStructure st = so.GetStructure();
			G.Instance.Storage.Set("StoryNextScene", "AdminStoryList");
			G.Instance.Storage.Set("StoryCurrentSelectId", st.Id);
			StartCoroutine(ChangeScene("Story", "default"));
		}
	}
}
