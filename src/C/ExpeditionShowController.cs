/*
 * Lists the expeditions the user can start now: from the user's expedition quests it keeps those
 * that are not running, whose quest exists and passes every restriction, and sorts them. Each kept
 * quest becomes a list row; tapping a row checks the card count and the restrictions again, stores
 * the quest under "ExpeditionSelectedQuest" in G's Storage, and tweens to ExpeditionConfirm. The
 * back button goes to ExpeditionIndex if any expedition is running, and otherwise straight to
 * Mypage. When nothing can be started, a notice appears unless another popup is already open.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace C
{
	/// <summary>
	/// [クエスト] クエスト一覧.
	/// </summary>
	public class ExpeditionShowController : drataLorSceneBehaviour {
		//-- INSPECTOR -----------------------
		//此處從這裡向右滑動,得到跳轉下一個頁面動畫,其他頁面也類同
		//-- Button -----------
		/// <summary>
		/// 這裡向右滑動,得到跳轉下一個頁面動畫
		/// </summary>
		public GameObject BtnRight;
		//-- Object -----------
		/// <summary>
		/// 滑動屏幕.
		/// </summary> 
		public GameObject ListObjectRoot;
		/// <summary>
		///  Top desplay object
		/// </summary>
		public GameObject showHeaderInner;
		/// <summary>
		/// Main contents desplay window
		/// </summary>
		public GameObject showContentsInner;
		/// <summary>
		/// Right Cover Foler in screen desplay object
		/// </summary>
		public GameObject showStatusInner;
		/// <summary>
		/// 色板顯示窗口對象.
		/// </summary>
		public GameObject StatusWindow;
		/// <summary>
		/// 後退按鈕.
		/// </summary>
		public GameObject goBackBtn;
		/// <summary>
		///  滑動屏幕開關.
		/// </summary>
		public GameObject	go_BoxColider;
		/// <summary>
		/// ステージクリアオブジェクト(完成)
		/// </summary>
		public GameObject	StageClearObj;	
		/// <summary>
		/// クエスト表示オブジェクト
		/// </summary>
		public GameObject QuestShowPrefab;
		public GameObject subTutorialObj;
		public GameObject goAppearanceBoss;

		//-- FIELD -----------------------
		public Models.User user;
        public Models.AreaStructure area;
		public C.Object.VirticalListViewController listViewController;
        /// <summary>
        /// Holds only startable quests, in sorted order; rows are built from it in that order.
        /// </summary>
        public List<Models.UserExpeditionQuestStructure> uQuests = new List<Models.UserExpeditionQuestStructure>();
        public List<Models.UserQuestStructure> closeduQuests = new List<Models.UserQuestStructure>();
		//-- INSPECTOR END -----------------------
		public Models.QuestResultLogStructure questResultLog;

		//-- PUNCTUATION -----------
		Models.UserQuestStructure selectedCardQuest;
		private bool tachOK;
		private bool ShowAllEventQuestOnly;
		private string beforeSceneName;
		private string areaId;

		//-- #Awake# -----------
		private void Awake()
		{
		}

		//-- #Init# -----------
		/// <summary>
		/// UI 面板初始化.
		/// </summary>
		private void initUpdateTargetRef()
		{
			//-- Event Listener -----------
			SetButtonEvent(goBackBtn, "OnClick", this.gameObject, "nextScene_Index", false);
		}
		
		//-- #AfterInit# -----------	
		/// <summary>
		/// UI 初始化之後.
		/// </summary>
		public override void AfterInit()
		{
			listViewController = ListObjectRoot.GetComponent<C.Object.VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);

			user = Singleton<G>.Instance.User;

			//-- Event Listener -----------
			this.initUpdateTargetRef();


            List<Models.UserExpeditionQuestStructure> expeditionUQuests = user.St.ExpeditionUQuests;
            if (expeditionUQuests == null)
            {
                // The broken-data popup is shown only when no other popup is open. The method
                // returns either way, so no rows are built.
                if (!PopupArea.Instance.gameObject.activeSelf)
                {
                    PopupArea.Instance.Show(FormatText.EXPEDITION_DATA_BROKEN, delegate() { Singleton<G>.Instance.StartCoroutine(this.ChangeScene("Mypage", "default")); });
                }
                return;
            }

            foreach (Models.UserExpeditionQuestStructure uQuest in expeditionUQuests)
            {
                if (uQuest == null) continue;

                // Running quests are excluded here; they appear on ExpeditionIndex instead.
                if (uQuest.IsRunning()) continue;

                Models.ExpeditionQuestStructure quest = uQuest.Quest;
                // A null quest or a failed restriction check drops the entry.
                if (quest == null || !quest.AllRestrictionIsCleared(user.St)) continue;

                uQuests.Add(uQuest);
            }

            // レベル順に並べ替える
            uQuests.Sort(Models.UserExpeditionQuestStructure.CompareQuestLevelBaseTimeId);

            this.beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

            this.tachOK = true;

			this.UpdateView();

            // The notice is checked after the rows are drawn, so an empty list comes with an
            // explanation.
            this.NoticeNoExecutableExpedition();
        }

        /// <summary>
        /// 遠征実行可能なクエストがなければ通知
        /// </summary>
        public void NoticeNoExecutableExpedition()
        {
            if (this.uQuests.Count > 0) return;

            // An open popup takes priority, and the notice is then dropped rather than queued.
            if (PopupArea.Instance.gameObject.activeSelf) return;

            PopupArea.Instance.Show(FormatText.NO_EXPEDITION_EXECUTABLE);
        }

		/// <summary>
		/// UI 面板数据更新
		/// </summary>
		public void UpdateView()
		{	
			//-- UpdateView -----------
			//帯
			this.updateHeaderView();
			//ステータス画面を更新
			this.updateStatusWindowView();
			//クエスト情報を更新する
			this.UpdateQuests();
		}

        private void updateHeaderView()
        {
            GameObject QuestNameObj = this.showHeaderInner.transform.FindChild("QuestName/Name").gameObject;
            UpdateText(QuestNameObj, "魔王軍遠征");
        }

		private void updateStatusWindowView()
		{
            var scr = StatusWindow.GetComponent<C.Quest.PageObject.MinStatusWindowObject>();
			scr.Init( user.St );
			scr.UpdateView();
		}

		/// <summary>
		/// クエスト情報を更新する
		/// </summary>
		public void UpdateQuests()
		{
            foreach (Models.UserExpeditionQuestStructure uQuest in uQuests)
            {
				this.UpdateQuest( uQuest );
			}
		}

		/// <summary>
        /// [UI]単独クエスト情報を更新する
		/// </summary>
        /// <param name="uQuest"> [M]更新対象のクエスト</param>
        private GameObject UpdateQuest(Models.UserExpeditionQuestStructure uQuest )
		{
            GameObject go = GetInstantiate( QuestShowPrefab );
            int index = listViewController.AddListGameObject(go);
            var ss = go.GetComponent<Quest.Object.QuestShowObject>();
            // As on the index screen, the prefab's QuestShowObject is replaced by a copied
            // ExpeditionShowObject before the original is destroyed.
            var scr = go.AddComponent<Expedition.Object.ExpeditionShowObject>();
            scr.Copy(ss);
            UnityEngine.Object.Destroy(ss);
            scr.SetPosition(index, listViewController);

            scr.Init(uQuest, true);
            scr.UpdateView();

            SetButtonEvent(scr.gameObject, "OnClick", this.gameObject, "OnQuestClick", true);

			return go;
		}

        private void OnQuestClick(GameObject go)
        {
            Models.UserExpeditionQuestStructure uQuest = go.GetComponent<Expedition.Object.ExpeditionShowObject>().GetStructure();
            // The row's stored quest is used, not a fresh lookup.
            this.CheckForGoQuest( uQuest.Quest );
        }

        private void CheckForGoQuest(Models.ExpeditionQuestStructure quest)
		{
			//## 所持カードを検査します
            if (!this.validateUcardCount(this.user)) return;

			//## 制限の検査をします
            if (!quest.AllRestrictionIsCleared(user.St)) return;

            //## 確認ダイアログの表示
            this.GoConfirm(quest);
		}

        private void GoConfirm(Models.ExpeditionQuestStructure quest)
		{
            // The quest is stored before the tweens start, so it is already in Storage when the
            // scene change runs.
            Singleton<G>.Instance.Storage.Set("ExpeditionSelectedQuest", quest);

			// 元納品遠征にはTweenがあったので追加しておきます
			//-- Animation Complete Next Page Call -----------
			this.MoveToTop(this.showHeaderInner, string.Empty );
			this.MoveToRight(this.showContentsInner, string.Empty );
            // Only the status tween's finish triggers the scene change.
            this.MoveToTop(this.showStatusInner, "ChangeSceneExpeditionConfirm");
		}

        /// <summary>
        /// 遠征実行ページに飛ぶ.
        /// </summary>
        private void ChangeSceneExpeditionConfirm()
        {
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("ExpeditionConfirm", string.Empty));
        }

		/// <summary>
		/// 遠征とか巡回一覧に飛ぶ.
		/// </summary>
		private void nextScene_Index()
		{
            SoundManager.Instance.PlaySE( "SE011" );

            List<Models.UserExpeditionQuestStructure> expeditionUQuests = user.St.ExpeditionUQuests;

            foreach (Models.UserExpeditionQuestStructure uQuest in expeditionUQuests)
            {
                if (uQuest == null) continue;

                // The first running quest found is enough to choose the animated route to
                // ExpeditionIndex.
                if (uQuest.IsRunning())
                {
                    //-- Animation Complete Next Page Call -----------
                    this.MoveToTop(this.showHeaderInner, string.Empty);
                    this.MoveToRight(this.showContentsInner, string.Empty);
                    this.MoveToTop(this.showStatusInner, "ChangeSceneQuestIndex");
                    return;
                }
            }

            // With no running expedition, the scene changes to Mypage at once, without the panel
            // tweens.
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("Mypage", "default"));
		}
        /// <summary>
        /// 遠征中ページに飛ぶ.
        /// </summary>
        private void ChangeSceneQuestIndex()
        {
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("ExpeditionIndex", string.Empty));
        }
	}
}
