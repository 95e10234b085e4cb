/*
 * Picks the story for this scene and starts it. AfterInit pops the selected story ID from shared
 * storage, falls back to a fixed tutorial ID, and looks up the story's structure. For a player
 * past the tutorial, when the story's class name lacks "Tutorial", the script is fetched through
 * GetStoryScript and run by a generic StoryScript component. Otherwise a component named after the
 * story class is added and played directly. On both paths the scene's UI objects are handed to the
 * component before Init and playback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UIScripts;
using Utility;

namespace C
{
	public class StoryManager : drataLorSceneBehaviour {

		// inspecterから設定する
		public GameObject UIRoot;
		public GameObject UIParts;
		public GameObject MessageWindow;
		public GameObject SkipBtn;
		public GameObject StoryPopupArea;
		public GameObject MiniRineMessageWindow;
		public GameObject EmoticonPrefab;
		public GameObject SpriteAnimationPrefab;
		public GameObject FlashObj;
		public GameObject Confirm;
		public GameObject ConfirmBtn;
		public GameObject InfoText;

		// キャッシュ
		StoryBase storyScript;
		Models.StoryStructure story;
	
		public GameObject EfBattleScenePrefab;

		/**
		デバッグ時、ファイル名が「Story%d{3}」の形式でないStoryスクリプトをアサインしたいとき用の変数。
		inspector上から指定できます。
		*/
		public string DebugStoryClassName;

		private bool isStoryDebug;

		public void Awake ()
		{
			MessageWindow.SetActive(true);
			SkipBtn.SetActive(true);
		
			// m_noSkipフラグによってスキップボタンを消す.
			var NoSkip = SkipBtn.transform.parent.transform.FindChild("NoSkip");
			if (NoSkip != null) {
				NoSkip.gameObject.SetActive(false);
			}
		}

		public override void AfterInit ()
		{
			// C# 側でスクリプトを用意して決め打ち.
			string storyId = (string)Singleton<G>.Instance.Storage.Pop("StoryCurrentSelectId");

			// チュートリアル仕様を修正
			if (string.IsNullOrEmpty(storyId)) {
				storyId = "tutorialv2_4";
			}

			Logger.Log("Play storyId: " + storyId);
			story = Models.StoryStructure.Get(storyId);

			// All three conditions must hold for the fetch path: the tutorial has ended, debug is
			// off, and the class name does not contain "Tutorial". For example, class "Story012"
			// with the tutorial finished is fetched, while "TutorialStory" is always added
			// locally.
			if (Singleton<G>.Instance.User.St.EndTutorial == true && isStoryDebug == false && story.KlassName.IndexOf("Tutorial") == -1) {
				var model = new Models.GetStoryScript();
				model.St.StoryScriptKey = story.KlassName;
				StartCoroutine(model.Process(
					(result) => {
						if (result) {
							// A successful request that returns no script list is handled like a
							// failed one: no story component is created and the scene changes
							// instead.
							if (model.St.StoryScrips != null) {
								initStoryScript(model.St.Id, model.St.StoryScrips);
							}
							else {
								Logger.Log("【Warn】Unknown storyId: " + storyId);
								string nextScene = (string)Singleton<G>.Instance.Storage.Get("StoryNextScene");
								// A missing or empty StoryNextScene falls back to Mypage.
								if (string.IsNullOrEmpty(nextScene)) {
									Singleton<G>.Instance.StartCoroutine(ChangeScene ("Mypage"));
								}
								else {
									Singleton<G>.Instance.StartCoroutine(ChangeScene (nextScene));
								}
								return;
							}
						}
						else {
							Logger.Log("【Warn】Unknown storyId: " + storyId);
							string nextScene = (string)Singleton<G>.Instance.Storage.Get("StoryNextScene");
							if (string.IsNullOrEmpty(nextScene)) {
								Singleton<G>.Instance.StartCoroutine(ChangeScene ("Mypage"));
							}
							else {
								Singleton<G>.Instance.StartCoroutine(ChangeScene (nextScene));
							}
							return;
						}
					}
				));
			}
			else {
				string klassName = story.KlassName;
				initStory(klassName);
			}
		}

		/**
		 * ストーリー初期化.
		 */
		private void initStory(string className)
		{
			// The component is fetched again by the same name and cast to StoryBase, so className
			// must name a StoryBase subclass.
			gameObject.AddComponent(className);
			storyScript = gameObject.GetComponent(className) as StoryBase;

			// UIの借り受け
			storyScript.UIRoot = UIRoot;
			storyScript.UIParts = UIParts;
			storyScript.MessageWindow = MessageWindow;
			storyScript.SkipBtn = SkipBtn;
			storyScript.StoryPopupArea = StoryPopupArea;
			storyScript.MiniRineMessageWindow = MiniRineMessageWindow;
			storyScript.EmoticonPrefab = EmoticonPrefab;
			storyScript.SpriteAnimationPrefab = SpriteAnimationPrefab;
			storyScript.EfBattleScenePrefab = EfBattleScenePrefab;
			storyScript.FlashObj = FlashObj;
			storyScript.Confirm = Confirm;
			storyScript.ConfirmBtn = ConfirmBtn;
			storyScript.InfoText = InfoText;

			// Init runs only after every UI reference is assigned, so the story sees the scene's
			// objects, and Play starts after that.
			storyScript.Init();
			storyScript.Play();
		}

		/**
		 * ストーリー初期化.
		 */
		private void initStoryScript(string className, List<Models.StoryScriptStructure> scripts)
		{
			gameObject.AddComponent("StoryScript");
			storyScript = gameObject.GetComponent("StoryScript") as StoryBase;

			// UIの借り受け
			storyScript.UIRoot = UIRoot;
			storyScript.UIParts = UIParts;
			storyScript.MessageWindow = MessageWindow;
			storyScript.SkipBtn = SkipBtn;
			storyScript.StoryPopupArea = StoryPopupArea;
			storyScript.MiniRineMessageWindow = MiniRineMessageWindow;
			storyScript.EmoticonPrefab = EmoticonPrefab;
			storyScript.SpriteAnimationPrefab = SpriteAnimationPrefab;
			storyScript.EfBattleScenePrefab = EfBattleScenePrefab;
			storyScript.FlashObj = FlashObj;
			storyScript.Confirm = Confirm;
			storyScript.ConfirmBtn = ConfirmBtn;
			storyScript.InfoText = InfoText;

			storyScript.Init();
			// Fetched scripts are passed to ScriptPlay, whereas the local path calls Play with no
			// arguments.
			storyScript.ScriptPlay(scripts);
		}
	}
}
