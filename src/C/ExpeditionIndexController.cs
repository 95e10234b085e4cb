/*
 * Shows the expeditions that are currently running as a scrolling list. Tapping a row either
 * cancels an unfinished expedition after a confirmation or claims the reward of a finished one.
 * AfterInit takes the user from the G singleton, keeps only the running quests, sorts them, and
 * draws the header, the status window and one row per quest. After each server request, ReInit
 * repeats that filtering and sorting and rebuilds the rows, so the list matches the user state
 * that the request changed. The back and "go show" buttons tween the three panels out, and the
 * status panel's tween finish triggers the scene change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

namespace C
{
	/// <summary>
	/// [クエスト] クエスト一覧.
	/// </summary>
	public class ExpeditionIndexController : drataLorSceneBehaviour {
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

		//-- FIELD -----------------------
		public Models.User user;
		/// <summary>
		/// Fetched in AfterInit; UpdateQuest appends rows to it and ReInit clears them.
		/// </summary>
		public C.Object.VirticalListViewController listViewController;
        /// <summary>
        /// Holds only the running quests, in sorted order; the order of its entries is the order of
        /// the rows.
        /// </summary>
        public List<Models.UserExpeditionQuestStructure> uQuests = new List<Models.UserExpeditionQuestStructure>();
        //-- INSPECTOR END -----------------------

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
			SetButtonEvent(goBackBtn, "OnClick", this.gameObject, "nextScene_Mypage", false);

			// GoShow 
			var goShow= this.showContentsInner.transform.FindChild("BtnGoShow");
			// The "go show" button is optional and is wired only when the child exists.
			if (goShow != null)
			{
                SetButtonEvent(goShow.gameObject, "OnClick", this.gameObject, "nextScene_Show", true);
			}
		}
		
		//-- #AfterInit# -----------	
		/// <summary>
		/// UI 初始化之後.
		/// </summary>
		public override void AfterInit()
		{
			// This must happen before UpdateView, because every row is added through this
			// controller.
			listViewController = ListObjectRoot.GetComponent<C.Object.VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);

			user = Singleton<G>.Instance.User;

			//-- Event Listener -----------
			this.initUpdateTargetRef();


            List<Models.UserExpeditionQuestStructure> expeditionUQuests = user.St.ExpeditionUQuests;
            if (expeditionUQuests == null)
            {
                // With no expedition data, no rows are built; closing the popup leads back to
                // Mypage.
                PopupArea.Instance.Show(FormatText.EXPEDITION_DATA_BROKEN, delegate() { this.nextScene_Mypage(); });
                return;
            }

            foreach (Models.UserExpeditionQuestStructure uQuest in expeditionUQuests)
            {
                // Null entries are skipped here and again in ReInit.
                if (uQuest == null) continue;
                if(uQuest.IsRunning())
                {
                    uQuests.Add(uQuest);
                }
            }

            // Sorting before UpdateView fixes each row's list index in this order.
            uQuests.Sort(Models.UserExpeditionQuestStructure.CompareRemainTimeLevelBaseTimeId);

            this.UpdateView();
		}

		private void ReInit()
		{
			// Rows and the list are cleared first, because UpdateQuest only appends; without this,
			// every row would be duplicated.
			listViewController.ClearGameObjects();
            uQuests.Clear();

            List<Models.UserExpeditionQuestStructure> expeditionUQuests = user.St.ExpeditionUQuests;

            foreach (Models.UserExpeditionQuestStructure uQuest in expeditionUQuests)
            {
                if (uQuest == null) continue;
                if (uQuest.IsRunning())
                {
                    uQuests.Add(uQuest);
                }
            }

            uQuests.Sort(Models.UserExpeditionQuestStructure.CompareRemainTimeLevelBaseTimeId);

			this.UpdateView();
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
			// The "QuestName/Name" child must exist under the header, or FindChild yields null and
			// .gameObject throws.
			GameObject QuestNameObj = this.showHeaderInner.transform.FindChild("QuestName/Name").gameObject;
			UpdateText(QuestNameObj, "魔王軍遠征");
		}

		private void updateStatusWindowView()
		{
            var scr = StatusWindow.GetComponent<C.Quest.PageObject.MinStatusWindowObject>();
			// The status window is re-initialised from the current user state on every refresh.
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
		/// 単独クエスト情報を更新する
		/// </summary>
        private GameObject UpdateQuest(Models.UserExpeditionQuestStructure uQuest)
		{
            // Each row starts as a QuestShowPrefab instance. It is appended to the list, which
            // returns its index.
            GameObject go = GetInstantiate(QuestShowPrefab);
            int index = listViewController.AddListGameObject(go);
            var ss = go.GetComponent<Quest.Object.QuestShowObject>();
            // The row's QuestShowObject is swapped for an ExpeditionIndexObject. Copy takes over
            // its references before the original component is destroyed.
            var scr = go.AddComponent<Expedition.Object.ExpeditionIndexObject>();
            scr.Copy(ss);
            UnityEngine.Object.Destroy(ss);
            // The index from AddListGameObject places the row in the list.
            scr.SetPosition(index, listViewController);

            scr.Init(uQuest, true);
            scr.UpdateView();

			// A tap sends the row's GameObject to GetReword, which reads the quest back from its
			// ExpeditionIndexObject.
			SetButtonEvent(scr.gameObject, "OnClick", this.gameObject, "GetReword", true);

			return go;
		}

        private void GetReword(GameObject go)
        {
            Models.UserExpeditionQuestStructure uQuest = go.GetComponent<Expedition.Object.ExpeditionIndexObject>().GetStructure();

            // For an unfinished quest, "中断する" starts the cancel request and "続行する" just closes the
            // dialog.
            if (!uQuest.HasFinished())
            {
                // この場所から離れようとしたらリクエスト
                PopupArea.Instance.Confirm(string.Format(FormatText.EXPEDITION_HAS_NOT_FINISHED, uQuest.SelectDeckKey), "中断する", () =>
                {
                    Singleton<G>.Instance.StartCoroutine(this.RequestCancel(uQuest));
                }, "続行する", null);
                return;
            }

            // リワードを獲得
            Singleton<G>.Instance.StartCoroutine(this.RequestReward(uQuest));
        }

        private IEnumerator RequestCancel(Models.UserExpeditionQuestStructure uQuest)
        {
            //Networkはじめから
            Models.ExpeditionQuestCancel questCancel = new Models.ExpeditionQuestCancel();
            questCancel.Init();
            // The server identifies the expedition to cancel by the quest id and the deck key.
            questCancel.St.QuestKey = uQuest.Quest.Id;
            questCancel.St.SelectDeckKey = uQuest.SelectDeckKey;

            bool requestEnd = false;
            // Process runs as a nested coroutine; the loop below then waits until the callback has
            // set requestEnd, in case the callback fires after that coroutine ends.
            yield return Singleton<G>.Instance.StartCoroutine(questCancel.Process(
                    delegate(bool result)
                    {
                        requestEnd = true;
                        if (!result)
                        {
                            // On failure the server's message is shown, but the list is still
                            // rebuilt below.
                            PopupArea.Instance.Show(questCancel.St.Error.Message);
                        }
                    }
               ));

            while (!requestEnd)
            {
                yield return null; //Wait Response Network
            }


            this.ReInit();
        }

        private IEnumerator RequestReward(Models.UserExpeditionQuestStructure uQuest)
        {
            //Networkはじめから
            Models.ExpeditionQuestEnd questEnd = new Models.ExpeditionQuestEnd();
            // The end request carries a stage log holding the quest key and deck key.
            Models.ExpeditionQuestLogStructure questLog = new Models.ExpeditionQuestLogStructure();
            questEnd.Init();
            //情報入力
            questLog.QuestKey = uQuest.Quest.Id;
            questLog.SelectDeckKey = uQuest.SelectDeckKey;
            questEnd.St.StageLog = questLog;
            bool requestEnd = false;
            yield return Singleton<G>.Instance.StartCoroutine(questEnd.Process(

                    delegate(bool result)
                    {
                        requestEnd = true;
                        if (!result)
                        {
                            switch(questEnd.St.Error.ErrorCode)
                            {
                                // NOT_DO_YET and every other error code take the same branch and
                                // show the server message.
                                case Models.ExpeditionQuestEnd.ErrorId.NOT_DO_YET:
                                default:
                                    PopupArea.Instance.Show(questEnd.St.Error.Message);
                                    break;
                            }
                        }
                    }
               ));

            while (!requestEnd)
            {
                yield return null; //Wait Response Network
            }

            // Success is read as Error being null; on an error no reward popup is shown and the
            // list is not rebuilt.
            if (questEnd.St.Error != null) yield break;

            // The experience line uses the quest's UcardKeiken and is appended to every reward
            // message.
            string expNotice = string.Format(FormatText.CARD_GET_EXPERIENCE, uQuest.Quest.UcardKeiken);
            List<Models.RewardData> specialRewards = questEnd.St.SpecialRewards;
            if (specialRewards != null && specialRewards.Count > 0)
            {
                // Only the first special reward is described. For example, with three rewards the
                // summary is the first reward's summary followed by " など".
                var reward = specialRewards[0];
                string specialRewardSummary = string.Empty;
                Models.AssetBundleInfoStructure abInfo = null;
                if (reward != null)
                {
                    Models.RewardObject rewardObj = reward.ToRewardObject();
                    if (rewardObj != null)
                    {
                        abInfo = rewardObj.GetImageAssetBundleInfo();
                        specialRewardSummary = rewardObj.GetSummary();
                        if (specialRewards.Count > 1) specialRewardSummary += " など";
                    }
                }

                // A picture popup is used only when the reward yields image bundle info; otherwise
                // the same text is shown without a picture.
                if (abInfo != null)
                {
                    PopupArea.Instance.ShowPicG(abInfo, FormatText.EXPEDITION_ACQUIRE_SPECIAL_REWARD + "\n" + specialRewardSummary + "\n" + expNotice);
                }
                else
                {
                    PopupArea.Instance.ShowG(FormatText.EXPEDITION_ACQUIRE_SPECIAL_REWARD + "\n" + specialRewardSummary + "\n" + expNotice);
                }
            }
            else
            {
                // With no special rewards, a generic reward message is shown together with the
                // experience line.
                PopupArea.Instance.Show(FormatText.SERIAL_REWARD_GET + "\n" + expNotice);
            }
            // The rebuild runs right after the popup is shown, without waiting for it to close.
            this.ReInit();
        }

		/// <summary>
		/// マイページに飛ぶ.
		/// </summary>
		private void nextScene_Mypage()
		{
            // Header and status panels move up and the contents panel moves right; only the status
            // tween names a callback, so the scene changes once.
            SoundManager.Instance.PlaySE("SE011");
			//-- Animation Complete Next Page Call -----------
			this.MoveToTop(this.showHeaderInner, string.Empty );
			this.MoveToRight(this.showContentsInner, string.Empty);
            this.MoveToTop(this.showStatusInner, "ChangeSceneMypage");
		}
		/// <summary>
		/// 冒険/巡回一覧に飛ぶ.
		/// </summary>
		private void nextScene_Show()
		{
            SoundManager.Instance.PlaySE("SE011");
			//-- Animation Complete Next Page Call -----------
			this.MoveToTop(this.showHeaderInner, string.Empty);
			this.MoveToRight(this.showContentsInner, string.Empty);
            this.MoveToTop(this.showStatusInner, "ChangeSceneExpeditionShow");
		}

        /// <summary>
        /// マイページに飛ぶ.
        /// </summary>
        private void ChangeSceneMypage()
        {
            // Mypage gets "default" as its second argument, while ExpeditionShow gets an empty
            // string.
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("Mypage", "default"));
        }
        /// <summary>
        /// 冒険/巡回一覧に飛ぶ.
        /// </summary>
        private void ChangeSceneExpeditionShow()
        {
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("ExpeditionShow", string.Empty));
        }
	}
}
