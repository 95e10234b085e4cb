/*
 * Builds the scrollable quest list for one area, or for every event quest, plays the stage-clear
 * sequence after returning from a battle, and routes a tapped quest to the next scene. AfterInit
 * reads shared Storage keys and fills uQuests and closeduQuests. UpdateView then fills the header,
 * the gacha button, the status window and the list rows. Each row's click is wired by method name
 * to a handler, and every selectable handler ends in validateAndGoNext. The clear sequence runs as
 * coroutines on the G singleton: tachOK blocks row taps while it plays, and endShowPopupProcess
 * holds back the raid boss effect until the reward popups are done.
 */
namespace C
{
	using Models;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Utility;
	using C.Quest.Object;
	using C.Quest.PageObject;
	using C.Object;

	/**
	 * クエストShowController
	 */
	public class QuestShowController : drataLorSceneBehaviour
	{
		/// <summary>
		/// Playable quests shown as selectable rows. AfterInit fills this list and UpdateQuests
		/// sorts it in place by SortKey before building rows.
		/// </summary>
		public List<UserQuestStructure> uQuests = new List<UserQuestStructure>();
		
		/// <summary>
		/// Quests shown but not runnable; tapping one shows its restriction text. This list stays
		/// empty in event-only mode because AfterInit only fills it for an area.
		/// </summary>
		public List<UserQuestStructure> closeduQuests = new List<UserQuestStructure>();
		
		//Inspectorから登録するプロパティ
		//-------------------------------------------
		public GameObject BtnRight;
		/// <summary>
		/// Must carry a VirticalListViewController, because AfterInit reads it from here and
		/// overwrites whatever listViewController held.
		/// </summary>
		public GameObject ListObjectRoot;
		public GameObject showHeaderInner;
		public GameObject showContentsInner;
		public GameObject showStatusInner;
		public GameObject StatusWindow;
		public GameObject goBackBtn;
		public GameObject go_BoxColider;
		/// <summary>
		/// Overlay with "ClearText" and "bg" children. ClearStageAnimation shows it and fades it
		/// out, and UpdateQuests schedules hiding it if it is still active.
		/// </summary>
		public GameObject StageClearObj;
		public GameObject QuestShowPrefab;
		public GameObject subTutorialObj;
		/// <summary>
		/// Must carry a RaidBossAppearancePrefab component, which showFindRaidBossAnimation uses to
		/// play the boss entrance.
		/// </summary>
		public GameObject goAppearanceBoss;
		public VirticalListViewController listViewController;
		//-------------------------------------------
		
		//エリアの情報 
		public User user;
		/// <summary>
		/// Comes from Storage "QuestSelectedArea". When it is null outside event-only mode,
		/// AfterInit leaves for QuestIndex before anything reads it.
		/// </summary>
		public AreaStructure area;
		
		//クエストの結果
		public QuestResultLogStructure questResultLog;
		
		//カードクエを選択した時に，どのクエストをアップデートすればいいのかを決定する情報を持つ
		private UserQuestStructure selectedCardQuest;

		/// <summary>
		/// Gate checked first in validateAndGoNext. While it is false, every row tap is ignored. It
		/// becomes true at once when no cleared stage is shown, otherwise only at the end of
		/// ClearStageAnimation when no raid boss appears.
		/// </summary>
		private bool tachOK = false;
		
		/// <summary>
		/// Read from Storage "ShowEventQuestButton". It swaps the area list for all event quests,
		/// hides the gacha button and uses a fixed header title.
		/// </summary>
		private bool ShowAllEventQuestOnly = false;
		
		/// <summary>
		/// Decides whether panels slide in and which scene the back button returns to.
		/// </summary>
		private string beforeSceneName;
		
		private string areaId;
		
		/// <summary>
		/// Set true once the clear popups finish, or when there are none to show.
		/// showFindRaidBossAnimation polls it before playing the boss effect.
		/// </summary>
		public bool endShowPopupProcess = false;
		
		/// <summary>
		/// Set true when showStageClearPopup starts.
		/// </summary>
		public bool startShowPopupProcess = false;

		/* Unity Awake function for the component.
		 * */
		void Awake()
		{
		}

		/// <summary>
		/// Wires the gacha button and the back button by handler name, so renaming onClickBtnRight
		/// or nextScene_Index breaks them silently.
		/// </summary>
		private void initUpdateTargetRef()
		{
			SetButtonEvent(BtnRight, "OnClick", this.gameObject, "onClickBtnRight", true);
			SetButtonEvent(goBackBtn, "OnClick", this.gameObject, "nextScene_Index", false);
		}

		/* This function is called after an initialization.
		 * */
		public override void AfterInit()
		{
			// Must run before any UpdateQuest call, since every row is added through
			// listViewController.
			listViewController = ListObjectRoot.GetComponent<VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false);
			
			//ユーザー情報の取得
			user = Utility.Singleton<G>.Instance.User;
			
			//畑とか，城とかエリア情報も一応
			
			if (Utility.Singleton<G>.Instance.Storage.Get("ShowEventQuestButton") != null)
			{
				// The stored value is unboxed straight to bool, so anything else stored under this
				// key throws here.
				ShowAllEventQuestOnly = (bool)Utility.Singleton<G>.Instance.Storage.Get("ShowEventQuestButton");
			}
			
			//5/29 ５月２５日アップデート
			//エリア情報をとってくるときに，IsEndフラグのチェックをしっかりしないと行けない.
			area = Utility.Singleton<G>.Instance.Storage.Get("QuestSelectedArea") as AreaStructure;
			
			// Neither an area nor event-only mode leaves nothing to list. The header is hidden and
			// the scene returns to QuestIndex, and the early return skips all later setup.
			if (area == null && !ShowAllEventQuestOnly)
			{			
				GameObject go = GameObject.FindWithTag("Header").transform.FindChild("HeaderInner").gameObject as GameObject;
				go.SetActive(false);
				Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("QuestIndex"));
				return;
			}
			
			if (ShowAllEventQuestOnly)
			{
				// Event-only mode rebuilds the list from every quest definition instead of from
				// the area.
				uQuests = new List<UserQuestStructure>();
				
				foreach (var q in QuestStructure.All())
				{
					if (q.QuestType != "event")
					{
						continue;
					}
					
					// May be null when the user has no record for this quest. Such quests are
					// dropped by the checks below.
					var uQuest = user.St.GetUQuest(q.Id);
					
					//If in order quest and cleared
					if (q.StageChoiceType == "inorder" && uQuest != null && uQuest.IsCleared)
					{
						// An in-order event quest that is already cleared is not offered again.
						continue;
					}

					// Only quests with a user record and all restrictions met are added. Quests
					// that fail are dropped entirely here, not moved into closeduQuests.
					if (uQuest != null && uQuest.Quest.AllRestrictionIsCleared(user.St))
					{
						// CanDebugQuestOpen is a further filter. A quest that passes the
						// restriction check can still be skipped here.
						if (! user.St.CanDebugQuestOpen(q))
						{
							continue;
						}
						
						uQuests.Add(uQuest);
					}
				}
			} else {
				//表示可能なクエストの取得
				uQuests = user.St.GetUQuests(area);
			}
			
			//クエスト表示用のボタンイベント表示
			initUpdateTargetRef();
			
			// Closed quests come from the area, so event-only mode never shows locked rows.
			if (! ShowAllEventQuestOnly)
			{
				//表示できないクエスト（制限事項等が表示されているが，実行できないクエスト）
				closeduQuests = user.St.GetClosedUQuests(area, "card");//card以外も取得するようには一応している．
			}
			
			// Read before inSlideFrame and before any back navigation, because both depend on it.
			beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
			
			// fix #178
			if (uQuests.Count <= 0 && closeduQuests.Count <= 0)
			{
				// With no playable and no closed quests, a popup is shown and its OK returns to
				// the index. The return that follows skips the slide-in and the result handling.
				PopupArea.Instance.Show(FormatText.NOT_HAVE_QUEST, "OK", () => {
					nextScene_Index();
				});
				return;
			}
			
			// Plays the slide-in before any rows are created.
			inSlideFrame();
			
			//クエストリザルトの情報の取得
			questResultLog = Utility.Singleton<G>.Instance.Storage.Pop("QuestResultStructure") as QuestResultLogStructure;
			
			// Only a cleared stage starts the clear sequence. Any other result, or no result at
			// all, enables taps right away.
			if (questResultLog != null && questResultLog.StageClear)
			{
				//ここで対象のデータを取得
				var uQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);

				// The cleared quest's row is added here, before UpdateView, so it lands ahead of
				// the sorted rows. UpdateQuests later skips it by matching QuestKey, which keeps
				// it from appearing twice.
				if (uQuest != null)
				{
					// 配置したクエスト情報に追加例外処置まで行っている
					GameObject go = UpdateQuest(uQuest, questResultLog);
					
					//showさせる
					Utility.Singleton<G>.Instance.StartCoroutine(ClearStageAnimation(go));
				}
			} else {
				// fix #174
				tachOK = true;
			}

			//下位クエ表示してたら上位クエ
			selectedCardQuest = Utility.Singleton<G>.Instance.Storage.Pop("QuestSelectedCardQuest") as UserQuestStructure;
			
			// A card quest handed over from another scene is likewise added before the sorted
			// rows. UpdateQuests skips it by Id unless its type is main.
			if (selectedCardQuest != null)
			{
				UpdateQuest(selectedCardQuest);
			}
			
			
			// Builds header, gacha button, status window and list rows, in that order.
			UpdateView();
		}

		/* Show function for page transition.
		 * */
		private void inSlideFrame()
		{
			// Panels slide in only when coming from QuestIndex or QuestHelper. From any other
			// scene they appear in place.
			if (beforeSceneName == "QuestIndex" || beforeSceneName == "QuestHelper")
			{
				MoveFromTop(this.showHeaderInner);
				MoveFromRight(this.showContentsInner);
				MoveFromTop(this.showStatusInner);
			}
		}

		/**
		 * View表示
		 */
		public void UpdateView()
		{
			updateHeaderView();
			updateAreaGachaView();
			updateStatusWindowView();
			
			UpdateQuests();
		}

		/* Update the header component displaying above the scroller.
		 * */
		private void updateHeaderView()
		{
			// Expects a "QuestName/Name" child under showHeaderInner.
			var go = (showHeaderInner.transform.FindChild("QuestName/Name")).gameObject;
			
			if (! this.ShowAllEventQuestOnly)
			{
				UpdateText(go, area.Name);
			} else {
				// Event-only mode may have no area, so a fixed title is used here instead of
				// area.Name.
				UpdateText(go, "イベントクエスト");
			}
		}
		
		/**
		 * ガチャ用のView更新
		 */
		private void updateAreaGachaView()
		{
			// In event-only mode the gacha button is always hidden.
			if (ShowAllEventQuestOnly)
			{
				//イベント限定ではボタンのアップデートは行わない
				BtnRight.SetActive(false);
				return ;
			}
			
			// A gacha area always shows the button. When GetAreaGacha returns null, the button is
			// tinted half grey and its collider is disabled, so it stays visible but cannot be
			// tapped.
			if (area.IsGachaArea)
			{
				// fix #24
				var gacha = area.GetAreaGacha(user.St);

				UISprite button = BtnRight.GetComponent<UISprite>();
				
				button.spriteName = "area_summon";
				
				if (gacha == null)
				{
					button.color = new Color(0.5f, 0.5f, 0.5f, 1);
					BtnRight.GetComponent<BoxCollider>().enabled = false;
				} else {
					button.color = new Color(1, 1, 1, 1);
					BtnRight.GetComponent<BoxCollider>().enabled = true;
				}
				
				BtnRight.SetActive(true);

			} else {
				BtnRight.SetActive(false);
			}
		}
		
		/**
		 * ガチャへ行く用のイベント
		 */
		public void onClickBtnRight(GameObject go)
		{
			// The gacha is looked up again at tap time instead of reusing the lookup from
			// updateAreaGachaView. A null result does nothing.
			var gacha = area.GetAreaGacha(user.St);

			if (gacha == null)
			{
				return ;
			}
			
			// The gacha scene reads "SelectedGachaKey" to know which gacha to open.
			Utility.Singleton<G>.Instance.Storage.Set("SelectedGachaKey", gacha.Id);
			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("GachaIndex", "default"));
		}

		/**
		 * ステータスウィンドウ更新
		 */
		private void updateStatusWindowView()
		{
			// Needs a MinStatusWindowObject on StatusWindow. Init must come before UpdateView.
			var win = StatusWindow.GetComponent<MinStatusWindowObject>();
			
			win.Init(user.St);
			win.UpdateView();
		}
		
		/**
		 * Sort element based on key
		 */
		private static int CheckSortKey(UserQuestStructure a, UserQuestStructure b)
		{
			int keyA = a.Quest.SortKey;
			int keyB = b.Quest.SortKey;

			// The result orders quests by ascending SortKey. For keys 10 and 3 it returns 7, so b
			// comes first. List.Sort is not stable, so quests with equal keys may appear in any
			// order.
			return (keyA - keyB);
		}

		/**
		 * クエストリストの更新処理
		 */
		public void UpdateQuests()
		{
			//Sort by priority
			uQuests.Sort(new Comparison<UserQuestStructure>(CheckSortKey));

			
			//実行可能なクエスト
			foreach (var uQuest in uQuests) 
			{
				var quest = uQuest.Quest;
				
				if (quest != null)
				{
					// The cleared quest's row was already added with its result log in AfterInit.
					if (	questResultLog != null 
					    && 	questResultLog.StageLog != null 
					    && 	questResultLog.StageLog.QuestKey == quest.Id
					    && 	questResultLog.StageClear
					    )
					{
						//クリア演出用に追加済み
						continue;
					}
					
					// The non-main card quest passed in from another scene already has a row.
					if (selectedCardQuest != null && quest.QuestType != "main" && selectedCardQuest.Id == uQuest.Id)
					{
						continue;
					}
					
					// PvP quests from uQuests are never listed here, even though UpdateQuest can
					// build them.
					if (quest.QuestType == "pvp")
					{
						continue;
					}

					UpdateQuest(uQuest);
				}
			}
			
			//実行不可のクエスト
			foreach (var uQuest in closeduQuests) 
			{
				// Closed quests without a definition are skipped. Every other closed quest gets a
				// non-selectable row after all playable rows.
				if (uQuest.Quest != null)
				{
					UpdateQuestNoSelect(uQuest);
				}
			}

			//演出中だったら，途中でオブジェクトをtrueにしておいて全部index終わってからtrueに戻すようにしておこう。
			if (StageClearObj.activeSelf)
			{
				// If the clear overlay is still active once every row exists, it is hidden after a
				// delay by a coroutine on the G singleton.
				Utility.Singleton<G>.Instance.StartCoroutine(hideStageClearObj());
			}
		}
		
		/**
		 * StageClearObj　の音よ消えて演出
		 */
		IEnumerator hideStageClearObj()
		{
			// Waits 2 seconds, then hides the overlay. A main quest also gets a progress popup.
			yield return new WaitForSeconds(2.0f);
			
			StageClearObj.SetActive(false);
			
			if (questResultLog != null)
			{
				var uQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);
				
				if (uQuest.Quest.QuestType == "main")
				{
					PopupArea.Instance.Show("クエストが進行しました！先へ進みましょう。", (Action) null);
				}
			}
		}

		/**
		 * クエストオブジェクトじゃないやつ
		 */
		public GameObject UpdateQuest(UserQuestStructure uQuest)
		{
			//showにするために一応
			return UpdateQuest(uQuest, null);
		}
		
		/**
		 * クリア演出とかのためのクエストの処理かどうか確認するやつ
		 */
		private bool checkClearStage(UserQuestStructure uQuest, QuestResultLogStructure resultLog)
		{
			// Looks up the quest from the field questResultLog; the resultLog parameter is not
			// read in this method.
			UserQuestStructure questResultLogUQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);
			
			//特定まで絞り込み
			//ここにログとの一致条件をかける

			var q = uQuest.Quest;
			var logQ = questResultLogUQuest.Quest;

			// Both checks are prefix tests: the row's type and key must each start with the log
			// quest's type and key. For example, a log key "q1" matches row keys "q1" and "q1_2"
			// but not "p1".
			if (q.QuestType.IndexOf(logQ.QuestType) == 0 && q.Key().IndexOf(logQ.Key()) == 0)
			{
				return true;
			}

			return false;
		}

		/**
		 * クエスト情報の登録
		 * @params Quest resultLog
		 */
		public GameObject UpdateQuest(UserQuestStructure uQuest, QuestResultLogStructure resultLog)
		{
			// Stays null for any quest type not handled below, so such quests get no row and
			// callers receive null.
			GameObject questShowGo = null;
			
			var quest = uQuest.Quest;
			
			//bonus クエストは表示させない
			
			if (quest.QuestType == "main")
			{				
				// Every type branch builds its row the same way: the row index returned by
				// AddListGameObject positions the row, and Init with true marks it selectable.
				// Only the click handler name differs between branches.
				questShowGo = GetInstantiate(QuestShowPrefab);
				var lastNo = listViewController.AddListGameObject(questShowGo);
				var questShowObject = questShowGo.GetComponent<QuestShowObject>();
				
				questShowObject.SetPosition(lastNo, listViewController);
				questShowObject.Init(uQuest, true);
				
				// With a result log, the row receives it. If checkClearStage matches, the row also
				// switches to clear display mode before UpdateView draws it.
				if (resultLog != null)
				{
					questShowObject.SetLog(resultLog);
					
					// if in clear mode
					if (this.checkClearStage(uQuest, resultLog))
					{
						questShowObject.onClearShowMode();
					}
				}
				
				questShowObject.UpdateView();
				
				
				// Clicks are routed by method name, so the handler methods below must keep these
				// exact names.
				SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "goMainQuest", true);
				
			} else if (quest.QuestType == "card")
			{
				questShowGo = GetInstantiate(QuestShowPrefab);
				var lastNo = listViewController.AddListGameObject(questShowGo);
				var questShowObject = questShowGo.GetComponent<QuestShowObject>();
				
				questShowObject.SetPosition(lastNo, listViewController);
				questShowObject.Init(uQuest, true);
				
				if (resultLog != null)
				{
					questShowObject.SetLog(resultLog);
					
					// if in clear mode
					if (this.checkClearStage(uQuest, resultLog))
					{
						questShowObject.onClearShowMode();
					}
				}
				
				questShowObject.UpdateView();
				
				SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "goCardQuest", true);

			} else if (quest.QuestType == "free")
			{
				questShowGo = GetInstantiate(QuestShowPrefab);
				var lastNo = listViewController.AddListGameObject(questShowGo);
				var questShowObject = questShowGo.GetComponent<QuestShowObject>();
				
				questShowObject.SetPosition(lastNo, listViewController);
				questShowObject.Init(uQuest, true);
				
				if (resultLog != null)
				{
					questShowObject.SetLog(resultLog);
					
					// if in clear mode
					if (this.checkClearStage(uQuest, resultLog))
					{
						questShowObject.onClearShowMode();
					}
				}
				
				questShowObject.UpdateView();
				
				SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "goFreeQuest", true);

			}
			else if (quest.QuestType == "event")
			{
				questShowGo = GetInstantiate(QuestShowPrefab);
				var lastNo = listViewController.AddListGameObject(questShowGo);
				var questShowObject = questShowGo.GetComponent<QuestShowObject>();
				
				questShowObject.SetPosition(lastNo, listViewController);
				questShowObject.Init(uQuest, true);
				
				if (resultLog != null)
				{
					questShowObject.SetLog(resultLog);
					
					// if in clear mode
					if (this.checkClearStage(uQuest, resultLog))
					{
						questShowObject.onClearShowMode();
					}
				}
				
				questShowObject.UpdateView();
				
				SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "goEventQuest", true);

			} else if (quest.QuestType == "pvp")
			{
				questShowGo = GetInstantiate(QuestShowPrefab);
				var lastNo = listViewController.AddListGameObject(questShowGo);
				var questShowObject = questShowGo.GetComponent<QuestShowObject>();
				
				questShowObject.SetPosition(lastNo, listViewController);
				questShowObject.Init(uQuest, true);
				
				if (resultLog != null)
				{
					questShowObject.SetLog(resultLog);
					
					// if in clear mode
					if (this.checkClearStage(uQuest, resultLog))
					{
						questShowObject.onClearShowMode();
					}
				}
				
				questShowObject.UpdateView();
				
				SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "goPvPQuest", true);

			}
			
			// Null when the type matched no branch.
			return questShowGo;
		}


		/// <summary>
		/// Builds a row for a locked quest. Init with false makes it non-selectable, and a tap only
		/// shows the restriction popup.
		/// </summary>
		public GameObject UpdateQuestNoSelect(UserQuestStructure uQuest)
		{
			var questShowGo = GetInstantiate(QuestShowPrefab);
			var lastNo = listViewController.AddListGameObject(questShowGo);
			var questShowObject = questShowGo.GetComponent<QuestShowObject>();

			questShowObject.SetPosition(lastNo, listViewController);
			questShowObject.Init(uQuest, false);
			questShowObject.UpdateView();
			
			SetButtonEvent(questShowObject.gameObject, "OnClick", this.gameObject, "showRestriction", true);

			return questShowGo;
		}
		
		//制限事項を閉じているクエストを表示させる
		public void showRestriction(GameObject go)
		{
			var questShowObject = go.GetComponent<QuestShowObject>();
			
			var uQuest = questShowObject.GetStructure();
			
			if (uQuest != null)
			{
				var quest = uQuest.Quest;
				
				if (quest != null)
				{
					// Lists the quest's restrictions, joined with newlines.
					PopupArea.Instance.Show(uQuest.Quest.GetRestrictionSummaryText("\n"), (Action) null);

				}
			}
			
		}


		/// <summary>
		/// The five type handlers do the same thing. They exist separately only because each branch
		/// of UpdateQuest wires its own method name.
		/// </summary>
		private void goMainQuest(GameObject go)
		{
			var uQuest = go.GetComponent<QuestShowObject>().GetStructure();
			
			validateAndGoNext(uQuest.Quest);
		}
		
		private void goCardQuest(GameObject go)
		{
			var uQuest = go.GetComponent<QuestShowObject>().GetStructure();
			
			validateAndGoNext(uQuest.Quest);
		}
		
		private void goFreeQuest(GameObject go)
		{
			var uQuest = go.GetComponent<QuestShowObject>().GetStructure();
			
			validateAndGoNext(uQuest.Quest);
		}
		
		private void goEventQuest(GameObject go)
		{
			var uQuest = go.GetComponent<QuestShowObject>().GetStructure();
			
			validateAndGoNext(uQuest.Quest);
		}
		
		private void goPvPQuest(GameObject go)
		{
			var uQuest = go.GetComponent<QuestShowObject>().GetStructure();
			
			validateAndGoNext(uQuest.Quest);
		}
		
		/// <summary>
		/// Checks run in a fixed order: tap gate, card count, restrictions, maximum quest points,
		/// then current quest points. The first failure stops the chain.
		/// </summary>
		private void validateAndGoNext(QuestStructure quest)
		{
			// Taps are ignored while the clear sequence is still running.
			if (! tachOK)
			{
				return;
			}
			
			//ucard がやばやばのときはbreak
			if (! validateUcardCount(user))
			{
				return;
			}
			
			//条件を満たせていないときは何もしない.
			if (! quest.AllRestrictionIsCleared(user.St))
			{
				// A restricted quest shows a popup, and closing it reloads this scene through
				// NonExecutable.
				PopupArea.Instance.Show(
					FormatText.CAN_NOT_GO_RESTRICTED_QUEST,
					() => {
						//emerge initial state
						NonExecutable();
					}
				);
				return ;
			}
			
			//クエストを選択したときに，
			//最大クエストPTが足りない場合
			//クエストPTが回復可能でも, loginがある程度時間たっていないと加算されないので,
			//あとろグインしてやってくだされっていわなきゃ
			
			if (user.St.MaxQuestPt < quest.QuestPt)
			{
				// The cost is above the maximum, so it can never be paid even when fully
				// recovered. For example, MaxQuestPt 30 and QuestPt 40 shows this popup and then
				// reloads the scene.
				PopupArea.Instance.Show(
					FormatText.NOT_ENOUGH_QUEST_PT,
					() => {
						NonExecutable();
					}
				);
				return ;
			}
			
			//クエストptとかも計算する必要あり
			if (quest.QuestPt <= user.St.CurrentQuestPt)
			{
				//遷移
				toNext(quest);
			} else {
				// Cost within the maximum but above current points offers coin recovery. For
				// example, cost 10 and current 6 opens the recovery prompt, and confirming it
				// proceeds to toNext.
				PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin, () => {
					toNext(quest);
				}, null);
			}
		}
		
		private void toNext(QuestStructure quest)
		{
			// Clears any raid boss selection so the next scene treats this as a quest.
			// showFindRaidBossAnimation does the opposite swap.
			Utility.Singleton<G>.Instance.Storage.Remove("SelectedRaidBossBattle");
			Utility.Singleton<G>.Instance.Storage.Set("QuestSelectedQuest", quest);
			
			// PvP goes through opponent search; every other type goes to the helper scene.
			if (quest.QuestType == "pvp")
			{
				nextScene_Opponent();
			} else {
				nextScene_Helper();
			}
		}

		//実行できないパターン
		private void NonExecutable()
		{
			//改めてシーンの表示をする必要がある．
			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("QuestShow"));
		}
		
		/// <summary>
		/// Slides the panels out. The name passed with the last slide matches
		/// ChangeSceneQuestHelper, where the scene actually changes.
		/// </summary>
		private void nextScene_Helper()
		{
					
			//Show Body disappared
			MoveToTop(showHeaderInner);
			
			MoveToRight(showContentsInner);
			
			MoveToTop(showStatusInner, "ChangeSceneQuestHelper");
		}
		
		private void nextScene_Opponent()
		{
			
			MoveToTop(showHeaderInner);
			
			MoveToRight(showContentsInner);
			
			MoveToTop(showStatusInner, "FindPvPOpponent");
		}
		
		private void nextScene_Index()
		{			
			SoundManager.Instance.PlaySE("SE011");

			//Show Body disappared
			MoveToTop(showHeaderInner);
			
			MoveToRight(showContentsInner);
			
			MoveToTop(showStatusInner, "ChangeSceneQuestIndex");
		}
		
		private void FindPvPOpponent()
		{
			FindOpponent f = new FindOpponent();
			
			// Runs the opponent search on this component. A false result leaves the player on this
			// scene.
			StartCoroutine(f.Process((result) => {
				
				if (result)
				{
					ChangeScenePvPOpponent();
				}				
			}));
			
		}
		
		private void ChangeScenePvPOpponent()
		{
			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("PvPOpponent"));
		}
		
		/**
		 * クエストHelperへの遷移
		 */
		private void ChangeSceneQuestHelper()
		{
			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("QuestHelper"));
		}
		
		private void ChangeSceneQuestIndex()
		{
			// Only a previous scene whose name starts with "AreaSelect" is returned to. For
			// example, "QuestHelper" becomes "QuestIndex".
			if (this.beforeSceneName.IndexOf("AreaSelect") != 0)
			{
				this.beforeSceneName = "QuestIndex";
			}

			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene(this.beforeSceneName));
		}

		/* クエストをクリアしたときの演出用なんで自分の推奨じゃないかも*/
		public IEnumerator ClearStageAnimation(GameObject go)
		{
			// The secret box popups come first. Each one waits for its close callback before the
			// next is shown.
			var uQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);
			
			if (questResultLog.OpenedSecretBoxIndexes != null && uQuest != null)
			{
				var quest = uQuest.Quest;
				//ここでイベントを発生させるんやで
				for (var i = 0; i < questResultLog.OpenedSecretBoxIndexes.Count; i++)
				{
					var index = questResultLog.OpenedSecretBoxIndexes[i];
					
					//ここでデータをとってくる
					RewardObject reward = quest.GetCompleteRewardByIndex(index);
					
					if (reward != null)
					{
						bool checkGetCompReward = false;
						
						//一通りチェック入れる
						AssetBundleInfoStructure abInfo = quest.CompleteRewardDatas[index].ToRewardObject().GetImageAssetBundleInfo();
						
						PopupArea.Instance.ShowPicG(abInfo, string.Format(FormatText.GET_COMP_REWARD, reward.GetSummary()),  () => {
							checkGetCompReward = true;
						});
						
						while (! checkGetCompReward)
						{
							yield return null;
						}
					}
				}
			}
			
			// ClearQuest marks the whole quest as done, not just the stage. Only then does the
			// overlay play: 2 s delay, 3.75 s text, then a 0.25 s fade.
			if (questResultLog.ClearQuest)
			{
				yield return new WaitForSeconds(2.0f);
				
				StageClearObj.SetActive(true);
				StageClearObj.transform.FindChild("ClearText").gameObject.SetActive(true);
				
				SoundManager.Instance.PlaySE("SE013");
				SoundManager.Instance.PlaySE("Jingle006");
				
				//hideしてい息をする
				yield return new WaitForSeconds(3.75f);
				//textのhideをしてあげる

				//Tween Animationで適当になんとかしてきれいに終わられよ
				//並行移にできない
				StageClearObj.transform.FindChild("ClearText").gameObject.SetActive(false);
				
				TweenAlpha ta = StageClearObj.transform.FindChild("bg").GetComponent<TweenAlpha>();
				
				if (ta != null)
				{
					// Disabling the tween, setting from 0.8 to 0, resetting it and enabling it
					// again restarts the fade from the start.
					ta.enabled = false;
					ta.to = 0.0f;
					ta.from = 0.8f;
					ta.Reset();
					ta.enabled = true;
				}

				yield return new WaitForSeconds(0.25f);
				
				
				// An in-order quest's row is removed after it is cleared, because that stage
				// cannot be chosen again.
				if (uQuest != null && uQuest.Quest.StageChoiceType == "inorder")
				{
					listViewController.RemoveListGameObject(go);
				}

				StageClearObj.SetActive(false);
				
				// The clear popups set endShowPopupProcess when they finish, and the damage bonus
				// notice follows them.
				yield return Utility.Singleton<G>.Instance.StartCoroutine(this.showStageClearPopup());
				
				yield return Utility.Singleton<G>.Instance.StartCoroutine(this.PopupDamageBonusNotice());
			} else {
			
				yield return Utility.Singleton<G>.Instance.StartCoroutine(this.PopupDamageBonusNotice());
				
				yield return new WaitForSeconds(2.0f);
				
				// Without a full quest clear there are no clear popups, so this branch sets the
				// flag itself after the notice and a 2 s wait.
				this.endShowPopupProcess = true;
			}
			
			// When a raid boss appears, tachOK stays false and the boss effect leads away from
			// this scene.
			if (user.St.RaidBoss != null && user.St.RaidBoss.FindBb != null)
			{
				//ぼす出現やで
				yield return Utility.Singleton<G>.Instance.StartCoroutine(this.showFindRaidBossAnimation(user.St.RaidBoss.FindBb));
			} else {
				tachOK = true;
			}
			
			yield return null;
		}
		
		/**
		 * ぼす出現を表示するやで
		 */
		private IEnumerator showFindRaidBossAnimation(RaidBossBattleStructure findBb)
		{

			// Waits for the clear popups so the boss effect does not overlap them.
			while (!this.endShowPopupProcess)
			{
				yield return null;
			}
			
			var effect = goAppearanceBoss.GetComponent<RaidBossAppearancePrefab>();
			
			if (user.St.RaidBoss.FindBb != null)
			{
				var bossBattle = user.St.RaidBoss.FindBb;
				
				if (bossBattle.Boss != null)
				{
					var boss = bossBattle.Boss;
					
					effect.Init(user.St.RaidBoss.FindBb);
					
					yield return StartCoroutine(effect.setDatas(boss.Name, bossBattle.BossLevel));
				}
			}
			
			Logger.Log("Boss出現 Id:" + findBb.Id);
			// The raid boss scene reads "SelectedRaidBossBattle", and the quest selection is
			// removed so it is not mistaken for a quest start.
			Utility.Singleton<G>.Instance.Storage.Set("SelectedRaidBossBattle", findBb);
			Utility.Singleton<G>.Instance.Storage.Remove("QuestSelectedQuest");
			
			// The effect is handed this object and the name GoRaidBossShow, which changes to the
			// raid boss scene.
			yield return StartCoroutine(effect.ShowRaidBossEffect(this.gameObject, "GoRaidBossShow"));
			
			yield return null;
		}
		
		public void GoRaidBossShow()
		{
			Utility.Singleton<G>.Instance.StartCoroutine(ChangeScene("RaidBossShow", "default"));
		}
		
		/**
		 * クエスト情報が2近くプレーヤーに効果演出する，などのログをデバッグしたいときに使う
		 */
		public QuestResultLogStructure getDebugLog()
		{
			// Builds a synthetic log with both clear flags set and no secret boxes opened.
			QuestResultLogStructure log = new QuestResultLogStructure();
			
			log.StageClear = true;
			log.ClearQuest = true;
			
			log.OpenedSecretBoxIndexes = new List<int>();
			
			log.StageLog = new QuestStageLogStructure();

			log.StageLog.QuestKey = "C0099_1";
			log.StageLog.StageIndex = 1;			
			
			return log;
		}

		/**
		 * ダメージボーナスチャンスのお知らせ
		 */
		IEnumerator PopupDamageBonusNotice()
		{
			// The notice appears only during a damage bonus chance, and only when no other popup
			// is already open.
			if (user.St.PvP != null && user.St.PvP.EventUser != null && user.St.PvP.EventUser.IsDamageBonusChance && ! PopupArea.Instance.gameObject.activeSelf)
			{
				// The count is kept in PlayerPrefs and set to 1 before the popup opens. After
				// that, the notice never shows again on this device.
				int cnt = PlayerPrefs.GetInt("DamageBonusChanceCount", 0);
				
				if (cnt == 0)
				{
					PlayerPrefs.SetInt("DamageBonusChanceCount", 1);
					
					bool damageBonusNoticeClosed = false;
					
					PopupArea.Instance.Show(
						string.Format(FormatText.PVP_DAMAGE_BONUS_NOTICE, (int) Utility.Singleton<G>.Instance.User.St.PvP.EventUser.DamageFactor),
						() => { damageBonusNoticeClosed = true; }
					);
					
					while (! damageBonusNoticeClosed)
					{
						yield return null;
					}
				}
			}
		}
		
		/**
		 * 何か出す
		 */
		private IEnumerator showStageClearPopup()
		{
			// Marks the popup sequence as started before any early exit.
			this.startShowPopupProcess = true;
			
			// Each early exit still sets endShowPopupProcess, which stops
			// showFindRaidBossAnimation from waiting forever.
			if (questResultLog == null || questResultLog.StageLog == null || ! questResultLog.StageClear)
			{
				this.endShowPopupProcess = true;
				yield break;
			}
			
			//ここで対象のデータを取得
			var uQuest = user.St.GetUQuest(questResultLog.StageLog.QuestKey);
			
			if (uQuest == null)
			{
				this.endShowPopupProcess = true;
				yield break;
			}
			
			//クリア報酬受け取り後求受け渡し完了が true になる
			bool checkGetReward = false;
			bool checkOpenCardAbility = false;
			
			var quest = uQuest.Quest;
			
			//update questClear_report
			AssetBundleInfoStructure abInfo = quest.ClearRewardData.ToRewardObject().GetImageAssetBundleInfo();
			string rewardMessage = string.Format(FormatText.GET_QUEST_CLEAR_REWARD, quest.ClearRewardData.ToRewardObject().GetSummary());
			// Retrieved coins are mentioned only when more than zero.
			if (questResultLog.RetrievedCoin > 0) {
				rewardMessage += string.Format(FormatText.RETRIEVE_COIN_FROM_PRESENT, questResultLog.RetrievedCoin);
			}
			PopupArea.Instance.ShowPicG(abInfo, rewardMessage, () => {
				checkGetReward = true;
			});
			
			
			//クリア報酬受け取りがtrueになるまで待つ
			while (! checkGetReward)
			{
				yield return null;
			}
			
			//Cardのアビリティの表示有無
			CardAbilityStructure cardAbility = quest.CardAbility;
			
			// The ability popup appears only when the quest grants a card ability, and it waits
			// for its own close.
			if (cardAbility != null)
			{
				PopupArea.Instance.ShowG(string.Format(FormatText.GET_ABILITY, quest.TargetCard.Name, cardAbility.Name),
					() => {
						checkOpenCardAbility = true;
					}
				);
			
				//cardアビリティがtrueになるまで待つ
				while (! checkOpenCardAbility)
				{
					yield return null;
				}
			}
			
			//New とかでないくえす取得
			//IsCleared = false && Hidden = false
			var newQuests = user.St.GetNewQuests();
			
			// Shows each newly opened quest one after another, each waiting for its close. Types
			// other than card, main and free keep the generic message. The card message takes
			// quest name before area name.
			for (var i = 0; i < newQuests.Count; i++)
			{
				bool checkNextAreaOpen = false;

				var newQuest = newQuests[i];
				var newQuestArea = newQuest.Area;
				
				//ここで，次エリア開放したよ
				string messages = string.Format(FormatText.OPEN_UNKNOWN_QUEST, newQuestArea.Name, newQuest.Name);
				
				if (newQuest.QuestType == "card")
				{
					messages = string.Format(FormatText.OPEN_CARD_QUEST, newQuest.Name, newQuestArea.Name);
				} else if (newQuest.QuestType == "main")
				{
					messages = string.Format(FormatText.OPEN_MAIN_QUEST, newQuestArea.Name, newQuest.Name);
				} else if (newQuest.QuestType == "free")
				{
					messages = string.Format(FormatText.OPEN_FREE_QUEST, newQuestArea.Name, newQuest.Name);
				}
				
				PopupArea.Instance.ShowG(
					messages,
					() => {
						checkNextAreaOpen = true;
					}
				);
				
				while (! checkNextAreaOpen)
				{
					yield return null;
				}
			}
		
			// Lets a pending raid boss effect start.
			this.endShowPopupProcess = true;
			
			yield return null;
		}
	}
}
