/*
 * Builds the tutorial helper selection screen. AfterInit loads the selected quest from storage,
 * leaving for QuestIndex if there is none, and asks TutorialV2Controller for one tutorial helper,
 * which becomes the only list entry. UpdateView fills the header and status window, sets the area
 * summon button, and adds a list item per helper. Selecting stores the helper under the key the
 * confirm screen reads, then slides the header and status up and the contents right before
 * changing to QuestConfirm.
 */
using System.Collections.Generic;

using UnityEngine;
using Models;
using Utility;
using C.Object;
using C.TutorialV2;
using C.Quest.Object;
using C.Quest.PageObject;

namespace C
{
	public class TutorialQuestHelperController : drataLorSceneBehaviour
	{
		public GameObject BtnRight;
		/// <summary>戻るボタン</summary>
		public GameObject BtnBack;
		/// <summary>リストオブジェクトの親建てるオブジェクト</summary>
		public GameObject ListObjectRoot;
		public GameObject go_BoxColider;
		public GameObject HeaderInner;
		public GameObject ContentsInner;
		public GameObject StatusWindow;
		public GameObject HelperPrefab;
		/// <summary>ユーザー</summary>
		public User User;
		public QuestStructure quest;
		/// <summary>リストビュー（仮想スクロール処理）</summary>
		public VirticalListViewController listViewController;
		public List<CachedUserStructure> cachedUsers;
		private CachedUserStructure TutorialHelper;

		public override void AfterInit()
		{
			listViewController = ListObjectRoot.GetComponent<VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);
			User = Singleton<G>.Instance.User;
			quest = Singleton<G>.Instance.Storage.Get("QuestSelectedQuest") as QuestStructure;
			// Without a quest nothing else is set up, since every view step reads quest.
			if (quest == null) {
				StartCoroutine(ChangeScene("QuestIndex", string.Empty));
				return;
			}
			
			// ヘルパー生成
			CachedUserStructure helper = TutorialV2Controller.Instance.createTutorialHelper();
			// クエストシナリオ中にヘルパーを設定する
			cachedUsers = new List<CachedUserStructure>() {helper};
			
			UpdateView();
		}

		// 画面更新
		public void UpdateView()
		{
			updateHeaderView();
			updateAreaGachaView();
			UpdateHelperCandidateList();
		}

		// ヘッダー部分の画面更新処理
		// ヘッダーにクエスト情報を表示
		private void updateHeaderView()
		{
			GameObject LocalNameStrGo = HeaderInner.transform.FindChild("QuestName/local").gameObject;
			GameObject QuestName_Go = HeaderInner.transform.FindChild("QuestName/Name").gameObject;
			UpdateText(QuestName_Go, quest.Name);
			AreaStructure area = quest.Area;
			if (area != null) {
				UpdateText(LocalNameStrGo, area.Name);
			} else {
				QuestStructure mainQuest = User.St.GetCurrentMainQuest();
				if (mainQuest != null) {
					AreaStructure mainQuestArea = mainQuest.Area;
					if (mainQuestArea != null) {
						UpdateText(LocalNameStrGo, mainQuestArea.World.Name);
					}
				}
			}
			
			MinStatusWindowObject StatusInfo = StatusWindow.GetComponent<MinStatusWindowObject>();
			StatusInfo.Init(User.St);
			StatusInfo.UpdateView();
		}

		// エリアガチャ部分の画面更新処理
		private void updateAreaGachaView()
		{
			// The right button changes only when the quest has an area; a gacha area shows it as
			// the area summon button, dimmed and not clickable when no gacha is available, and any
			// other area hides it.
			AreaStructure area = quest.Area;
			if (area != null) {
				if (area.IsGachaArea) {
					GachaStructure areaGacha = area.GetAreaGacha(User.St);
					UISprite btnSprite = BtnRight.GetComponent<UISprite>();
					btnSprite.spriteName = "area_summon";
					if (areaGacha != null) {
						btnSprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
						BtnRight.GetComponent<BoxCollider>().enabled = true;
					}
					else {
						btnSprite.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
						BtnRight.GetComponent<BoxCollider>().enabled = false;
					}
					BtnRight.SetActive(true);
				} else {
					BtnRight.SetActive(false);
				}
			}
		}

		public void onClickBtnRight(GameObject go)
		{
			AreaStructure area = quest.Area;
			if (area == null){
				return;
			}
			
			// Guards mirror updateAreaGachaView, so a click does nothing without an area or an
			// available gacha; otherwise the gacha id is stored for the GachaIndex scene.
			GachaStructure areaGacha = area.GetAreaGacha(User.St);
			if (areaGacha == null) {
				return;
			}
			Singleton<G>.Instance.Storage.Set("SelectedGachaKey", areaGacha.Id);
			StartCoroutine(ChangeScene("GachaIndex", "default"));
		}
		
		// フレンド候補者の表示（リスト内表示）
		public void UpdateHelperCandidateList()
		{
			foreach (CachedUserStructure helper in cachedUsers)
			{
				GameObject newGameObject = GetInstantiate(HelperPrefab);
				HelperObject helperObject = newGameObject.GetComponent<HelperObject>();
				// AddListGameObject returns the row counter that SetPosition uses to place the
				// item in the scrolling list.
				int scrollCounter = listViewController.AddListGameObject(newGameObject);
				helperObject.Init(helper);
				helperObject.SetPosition(scrollCounter, listViewController);
				
				helperObject.UpdateView();
				
				// After the loop TutorialHelper is the last listed helper, the one SelectHelper
				// stores.
				this.TutorialHelper = helper;
			}
		}

		/// <summary>
		/// フレンド選択
		/// </summary>
		private void SelectHelper()
		{
			SoundManager.Instance.PlaySE("SE010");
			// The storage key is spelled as the confirm screen reads it, so both must match.
			Singleton<G>.Instance.Storage.Set("QuestSelectedHeler", TutorialHelper);
			FinishSelectHelperAnimation();
		}

		/// <summary>
		/// 画面遷移アニメーションと遷移
		/// </summary>
		public void FinishSelectHelperAnimation()
		{
			nextScene();
		}

		// 画面遷移処理
		private void nextScene()
		{
			// UI移動
			MoveToTop(HeaderInner, string.Empty, string.Empty, 0, 120, 0f, 0.4f);
			MoveToTop(StatusWindow, string.Empty, string.Empty, 0, 120, 0f, 0.4f);
			
			MoveToRight(ContentsInner, "ChangeSceneQuest", "QuestConfirm", 330, 0, 0f, 0.4f);
		}
		
		void ChangeSceneQuest(string sceneName)
		{
			// Only QuestIndex is entered with the "default" option; every other scene gets an
			// empty option string.
			if (sceneName != "QuestIndex") {
				StartCoroutine(ChangeScene(sceneName, string.Empty));
				return;
			}
			StartCoroutine(ChangeScene(sceneName, "default"));
		}
	}
}
