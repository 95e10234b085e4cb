/*
 * Decides, once per frame through OnUpdate, which notice popup to show when the player arrives on
 * the "Mypage" scene. On the first pass after Awake (CheckUpdate true), it copies pending
 * login-bonus rewards, the news flag, the coin count and the quest-help message from the user
 * state into PlayerPrefs. On later passes, each time the scene name differs from sceneNameCache,
 * it reads those keys in priority order (news, login bonus, quest help, PvP damage bonus) and
 * deletes them once shown. OnShow holds back further notices until a popup's close callback clears
 * it. Sub-tutorial and redirect popups are also chosen here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;

public class InfoNoticeManager : C.drataLorBehaviour {
	/// <summary>
	/// Caps how many reward entries per list are written to and read from PlayerPrefs. Entries from
	/// index 3 onward are skipped in both the save loops and the read loops.
	/// </summary>
	public const int MAX_LOGIN_BONUS_NUM = 3;
	/// <summary>
	/// These strings are PlayerPrefs key names. The per-entry keys take a 1-based suffix, such as
	/// "__LoginBonusAbInfo1" to "__LoginBonusAbInfo3".
	/// </summary>
	private string NEWS_CHECK_FLG							= "__NotifyNewsFlg";
	private string LOGINBONUS_CHECK_DTSTR					= "__LoginBonusCheckDtStr";
	private string LOGINBONUS_ABINF							= "__LoginBonusAbInfo";
	private string NEXT_LOGINBONUS_ABINF					= "__NextLoginBonusAbInfo";
	private string LOGINBONUS_COUNT							= "__LoginBonusCount";
	private string NEXT_LOGINBONUS_COUNT					= "__NextLoginBonusCount";
	private string LOGINBONUS_NUM							= "__LoginBonusNum";
	private string NEXT_LOGINBONUS_NUM						= "__NextLoginBonusNum";
	private string NEXT_LOGINBONUS_MESSAGE					= "__NextLoginBonusMessage";
	private string NEXT_LOGINBONUS_MESSAGE_COUNT			= "__NextLoginBonusMessageCount";
	private string QUEST_HELP_MESSAGE						= "__QuestHelpMessage";
	private string RETRIEVED_COIN_NUMBER_FROM_LOGIN_REWARD = "__RetrievedCoinNumberFromLoginReward";
	/// <summary>
	/// Per-reward totals from addBonusNum, filled on the snapshot pass. At display time they are
	/// rebuilt from PlayerPrefs only when the user's matching reward list is empty.
	/// </summary>
	private List<int> loginBonusNumList;
	private List<int> nextLoginBonusNumList;
	/// <summary>
	/// True only during one display pass, and only while the matching total list is being rebuilt
	/// from PlayerPrefs.
	/// </summary>
	private bool isAddLoginBonusNumFlg;
	private bool isAddNextLoginBonusNumFlg;
    public GameObject WebView;

	/// <summary>
	/// Set true in Awake. The first OnUpdate pass past the guards saves the snapshot and sets it
	/// back to false, so setting it true again repeats the snapshot.
	/// </summary>
	public bool CheckUpdate {get; set;}
	/// <summary>
	/// While true, the Mypage notice logic returns early. The close callbacks given to PopupArea
	/// and NormalPopup set it back to false.
	/// </summary>
	public bool OnShow {get; set;}
	/// <summary>
	/// Scene name already handled. OnUpdate returns early while the current scene equals it, so
	/// notice selection runs again only after a scene change.
	/// </summary>
	public string sceneNameCache {get; set;}
	private User user {get; set;}

	protected static InfoNoticeManager instance;
	public static InfoNoticeManager Instance {
		get {
			// Resolved lazily with FindObjectOfType on first access. When no instance exists it
			// logs an error and returns null.
			if( instance == null ) {
				instance = (InfoNoticeManager)FindObjectOfType( typeof( InfoNoticeManager ) );
				if(instance == null) {
		            Logger.LogError( "InfoNoticeManager Instance Error" );
		        }
			}
			return instance;
		}
	}

	private void Awake () {
		CheckUpdate = true;
		OnShow = false;
		isAddLoginBonusNumFlg = false;
		isAddNextLoginBonusNumFlg = false;
		// Cached once; OnUpdate does nothing while this is null.
		user = User.GetInstance();
	}

    private void Start() {
    }

	public void ShowNews () {
		WebView.SetActive(true);
		// Opens the "TopNews" page with the first TopNewsList entry's key as event_key, or the
		// "InfoNotice" page when that list is null or empty.
		if( G.Instance.User.St.TopNewsList != null && G.Instance.User.St.TopNewsList.Count > 0 ) {
			string eventKey = G.Instance.User.St.TopNewsList[0].Key;
			var param = new System.Collections.Generic.Dictionary<string,string>() { {"event_key", eventKey} };
			WebView.GetComponent<WebViewManager>().Show("TopNews", param);
		}
		else {
			WebView.GetComponent<WebViewManager>().Show("InfoNotice");
		}
	}

	//エリア上に表示するポップアップを設定
	public void ShowLoginBonus (
		List<AssetBundleInfoStructure> abInfoList,
		List<AssetBundleInfoStructure> nextAbInfoList,
		List<int> loginBonusNumList, List<int> nextLoginBonusNumList,
		List<string> nextLoginBonusMessages
		)
	{
		// The close callback clears OnShow so the next pending notice can be chosen.
		PopupArea.Instance.LoginBonus(
			abInfoList, nextAbInfoList,
			loginBonusNumList, nextLoginBonusNumList,
			nextLoginBonusMessages,
			() => {OnShow = false;}
		);

	}

	//エリア上に表示するポップアップを設定
	public void ShowQuestHelpLog (string log)
	{
		// As with the login bonus, closing the popup clears OnShow.
		PopupArea.Instance.ShowG(
			log,
			() => {OnShow = false;}
		);

	}

	override public void OnUpdate () {

		// Guards, in order: pending init on G.Instance, no user, a scene change in progress, and
		// the "first_mypage" sub-tutorial not yet completed.
		if(G.Instance.ShouldInit)
			return;

		if(user == null)
			return;

		if(SceneChangeManager.Instance.OnSceneChange)
			return;

		//チュートリアル終了前はリターンする
		if(user.St.CompletedSubtutorialKeys.Contains("first_mypage") == false)
			return;

		// 未完了の画面チュートリアルがあれば1つ表示する
		if(PopupArea.Instance.gameObject.activeSelf == false) {
			// Shows the sub-tutorial whose Id matches the current scene name, unless that Id is
			// already in CompletedSubtutorialKeys.
			List<SubTutorialStructure> tutorials = SubTutorialStructure.All ();

			if(tutorials != null) {

				if(tutorials.FindIndex(x => x.Id == SceneChangeManager.Instance.CurrentSceneName) != -1) {
					int selectedIndex = tutorials.FindIndex(x => x.Id == SceneChangeManager.Instance.CurrentSceneName);
					if(selectedIndex == -1) {
						// nop
					} else if(user.St.CompletedSubtutorialKeys.Contains(tutorials[selectedIndex].Id)) {
						// nop
					} else {
						PopupArea.Instance.SubTutorial(tutorials[selectedIndex]);
					}
				}

			}
		}

		// ログインボーナスの有無確認
		if(CheckUpdate) {
			// Snapshot pass: values go into PlayerPrefs and stay there until a later Mypage visit
			// reads them. This pass returns before any notice is chosen.
			if(user.NewsIsUpdated)	PlayerPrefs.SetString(NEWS_CHECK_FLG, "true");
			if(user.St.RetrievedCoinNumberFromLoginReward > 0)	PlayerPrefs.SetInt(RETRIEVED_COIN_NUMBER_FROM_LOGIN_REWARD, user.St.RetrievedCoinNumberFromLoginReward);

			if(user.HaveLoginBonusLog) {
				// One total per reward, for example gold 100 + coin 0 + item_num 2 + gacha_pt 0 =
				// 102.
				loginBonusNumList = addBonusNum(user.St.LastLoginRewardDataList);
				nextLoginBonusNumList = addBonusNum(user.St.NextLoginRewardDataList);

				PlayerPrefs.SetInt(LOGINBONUS_COUNT, user.St.LastLoginRewardDataList.Count);
				PlayerPrefs.SetInt(NEXT_LOGINBONUS_COUNT, user.St.NextLoginRewardDataList.Count);
				PlayerPrefs.SetInt(NEXT_LOGINBONUS_MESSAGE_COUNT, user.St.NextLoginBonusMessages.Count);
				// This key marks a pending login bonus. The display pass shows it only while it
				// still equals the user's LastLoginDateStr.
				PlayerPrefs.SetString(LOGINBONUS_CHECK_DTSTR, user.St.LastLoginDateStr);
				for (int i = 0; i < user.St.LastLoginRewardDataList.Count; i++) {
					// With five rewards, the counts store 5 but only entries 1 to 3 are written.
					// The display loop skips the same indexes.
					if (i >= MAX_LOGIN_BONUS_NUM) continue;
					PlayerPrefs.SetString(LOGINBONUS_ABINF+(i+1), GetLoginBonusAbInfoKey(i, true));
					PlayerPrefs.SetInt(LOGINBONUS_NUM+(i+1), loginBonusNumList[i]);
				}
				for (int i = 0; i < user.St.NextLoginRewardDataList.Count; i++) {
					if (i >= MAX_LOGIN_BONUS_NUM) continue;
					PlayerPrefs.SetString(NEXT_LOGINBONUS_ABINF+(i+1), GetLoginBonusAbInfoKey(i, false));
					PlayerPrefs.SetInt(NEXT_LOGINBONUS_NUM+(i+1), nextLoginBonusNumList[i]);
				}
				// Messages are not capped at MAX_LOGIN_BONUS_NUM.
				for (int i = 0; i < user.St.NextLoginBonusMessages.Count; i++) {
					PlayerPrefs.SetString(NEXT_LOGINBONUS_MESSAGE+(i+1), user.St.NextLoginBonusMessages[i]);
				}
			}
			if(user.HaveQuestHelpGachaPt) {
				PlayerPrefs.SetString(QUEST_HELP_MESSAGE, GetQuestHelpMessage());
			}
			CheckUpdate = false;
			return;
		// 遷移時にリダイレクトポップアップを表示
		} else if(PopupArea.Instance.gameObject.activeSelf == false && !PlayerPrefs.HasKey(LOGINBONUS_CHECK_DTSTR) && !PlayerPrefs.HasKey(QUEST_HELP_MESSAGE) && user.St.EndTutorial) {
			List<RedirectPopupStructure> openList = RedirectPopupStructure.GetOpenAll();

			if (openList != null) {
				for (int i = 0; i < openList.Count; i++) {
					if (openList[i].Id == SceneChangeManager.Instance.CurrentSceneName) {

						// For a key already completed, the popup is skipped if a daily-reset flag
						// exists in PlayerPrefs or the view key is in G.Instance.Storage;
						// otherwise it is shown. For a key not yet completed, any reset flag is
						// removed and the popup is shown. The break limits this to one popup per
						// pass.
						if(user.St.CompletedRedirectPopupKeys.Contains(openList[i].TimerKey)) {
							if(PlayerPrefs.HasKey("RedirectPopupDairyResetFlag" + openList[i].TimerKey)) {
								continue;
							}
							string result = G.Instance.Storage.Get("IsRedirectPopupViewKey" + openList[i].TimerKey) as string;
							if(result != null) {
								// Dairyリセットはしない
								continue;
							} else {
								PopupArea.Instance.RedirectPopup(openList[i]);
								break;
							}
						}

						if(PlayerPrefs.HasKey("RedirectPopupDairyResetFlag" + openList[i].TimerKey)) {
							// Dairyリセットフラグを削除
							PlayerPrefs.DeleteKey("RedirectPopupDairyResetFlag" + openList[i].TimerKey);
						}

						// リダイレクトポップアップを表示
						PopupArea.Instance.RedirectPopup(openList[i]);
						break;
					}
				}
			}
		}

		// シーン遷移実施済みならリターンする
		// ただし「移動遷移を開始したタイミング」でCurrentSceneNameを更新してしまうので、
		// 実際にシーンを見るまで変数をupdateしないでおくため変数にキャッシュしている
		if(SceneChangeManager.Instance.CurrentSceneName == sceneNameCache)
			return;

		// その他のマイページへの遷移
		if(SceneChangeManager.Instance.CurrentSceneName == "Mypage") {
			// Waits while a notice is open or the WebView's Background child is active.
			if(OnShow)
				return;

			if(WebView.transform.FindChild("Background").gameObject.activeSelf)
				return;

			C.SubTutorial.Settings subTutorialData = new C.SubTutorial.Settings(SceneChangeManager.Instance.CurrentSceneName);

			// When the scene is set up as a sub-tutorial, the name is cached and no notice is
			// shown on this arrival.
			if(!subTutorialData.IsNotSubTutorial) {
				sceneNameCache = SceneChangeManager.Instance.CurrentSceneName;
				return;
			}

			// Each branch returns before sceneNameCache is updated, so later passes can show the
			// next pending notice once the current one closes. The news branch does not set
			// OnShow; the Background check holds later passes back instead.
			if(PlayerPrefs.HasKey(NEWS_CHECK_FLG)) {
				ShowNews();
				PlayerPrefs.DeleteKey(NEWS_CHECK_FLG);
				return;
			} else if(PlayerPrefs.HasKey(LOGINBONUS_CHECK_DTSTR) && user.St.LastLoginDateStr == PlayerPrefs.GetString(LOGINBONUS_CHECK_DTSTR)) {
				// Every count key is read and deleted before the per-entry keys are read.
				PlayerPrefs.DeleteKey(LOGINBONUS_CHECK_DTSTR);
				int loginBonusCount = PlayerPrefs.GetInt(LOGINBONUS_COUNT);
				int nextLoginBonusCount = PlayerPrefs.GetInt(NEXT_LOGINBONUS_COUNT);
				int nextLoginBonusMessageCount = PlayerPrefs.GetInt(NEXT_LOGINBONUS_MESSAGE_COUNT);
				PlayerPrefs.DeleteKey(LOGINBONUS_COUNT);
				PlayerPrefs.DeleteKey(NEXT_LOGINBONUS_COUNT);
				PlayerPrefs.DeleteKey(NEXT_LOGINBONUS_MESSAGE_COUNT);

				// When the user's current reward list is empty, the totals come from PlayerPrefs;
				// otherwise the in-memory lists from the snapshot pass are used.
				if (user.St.LastLoginRewardDataList.Count == 0) {
					loginBonusNumList = new List<int>();
					isAddLoginBonusNumFlg = true;
				}
				if (user.St.NextLoginRewardDataList.Count == 0) {
					nextLoginBonusNumList = new List<int>();
					isAddNextLoginBonusNumFlg = true;
				}
				List<AssetBundleInfoStructure> abInfoList = new List<AssetBundleInfoStructure>();
				// Each per-entry key is deleted right after it is read, so the same data is not
				// shown twice.
				for (int i = 0; i < loginBonusCount; i++) {
					if (i >= MAX_LOGIN_BONUS_NUM) continue;
					abInfoList.Add(AssetBundleInfoStructure.Get(PlayerPrefs.GetString(LOGINBONUS_ABINF+(i+1))));
					PlayerPrefs.DeleteKey(LOGINBONUS_ABINF+(i+1));
					if(isAddLoginBonusNumFlg) {
						loginBonusNumList.Add(PlayerPrefs.GetInt(LOGINBONUS_NUM+(i+1)));
					}
					PlayerPrefs.DeleteKey(LOGINBONUS_NUM+(i+1));
				}
				List<AssetBundleInfoStructure> nextAbInfoList = new List<AssetBundleInfoStructure>();
				for (int i = 0; i < nextLoginBonusCount; i++) {
					if (i >= MAX_LOGIN_BONUS_NUM) continue;
					nextAbInfoList.Add(AssetBundleInfoStructure.Get(PlayerPrefs.GetString(NEXT_LOGINBONUS_ABINF+(i+1))));
					PlayerPrefs.DeleteKey(NEXT_LOGINBONUS_ABINF+(i+1));
					if(isAddNextLoginBonusNumFlg) {
						nextLoginBonusNumList.Add(PlayerPrefs.GetInt(NEXT_LOGINBONUS_NUM+(i+1)));
					}
					PlayerPrefs.DeleteKey(NEXT_LOGINBONUS_NUM+(i+1));
				}
				List<string> nextLoginBonusMessages = new List<string>();
				for (int i = 0; i < nextLoginBonusMessageCount; i++) {
					nextLoginBonusMessages.Add(PlayerPrefs.GetString(NEXT_LOGINBONUS_MESSAGE+(i+1)));
					PlayerPrefs.DeleteKey(NEXT_LOGINBONUS_MESSAGE+(i+1));
				}
				// A stored coin count above zero adds one more formatted message line.
				if (PlayerPrefs.HasKey(RETRIEVED_COIN_NUMBER_FROM_LOGIN_REWARD)) {
					int retrievedCoinNumber = PlayerPrefs.GetInt(RETRIEVED_COIN_NUMBER_FROM_LOGIN_REWARD);
					PlayerPrefs.DeleteKey(RETRIEVED_COIN_NUMBER_FROM_LOGIN_REWARD);
					if (retrievedCoinNumber > 0) {
						nextLoginBonusMessages.Add(string.Format(C.FormatText.RETRIEVE_COIN_FROM_LOGIN, retrievedCoinNumber));
					}
				}
				ShowLoginBonus(abInfoList, nextAbInfoList, loginBonusNumList, nextLoginBonusNumList, nextLoginBonusMessages);
				OnShow = true;
				isAddLoginBonusNumFlg = false;
				isAddNextLoginBonusNumFlg = false;
				return;
			} else if(PlayerPrefs.HasKey(QUEST_HELP_MESSAGE) && !PopupArea.Instance.GetLBPopupActive) {
				ShowQuestHelpLog(PlayerPrefs.GetString(QUEST_HELP_MESSAGE));
				PlayerPrefs.DeleteKey(QUEST_HELP_MESSAGE);
				OnShow = true;
				return;
			} else {
				LocalStorageManager localStorageManager = new LocalStorageManager();

				// PvPイベント中のダメージボーナスチャンスを通知する
				if(user.St.PvP != null && user.St.PvP.EventUser.IsDamageBonusChance && localStorageManager.HasValue("PvPDamageBonusChance")) {

					this.notificationAsDamageBonusChance();

					localStorageManager.Delete("PvPDamageBonusChance");

					OnShow = true;
					return;
				}
			}
		}

		// Reached when no notice was shown. OnShow ends true on Mypage and false elsewhere, and
		// the scene is then marked as handled.
		OnShow = true;
		if(SceneChangeManager.Instance.CurrentSceneName != "Mypage") {
			OnShow = false;
		}
		sceneNameCache = SceneChangeManager.Instance.CurrentSceneName;
	}

	/// <summary>
	/// isToday picks the last-login list; otherwise the next-login list is used.
	/// </summary>
	public string GetLoginBonusAbInfoKey(int index, bool isToday) {
		if(isToday) {
			return getAbInfoKey(index, user.St.LastLoginRewardDataList);
		}
		return getAbInfoKey(index, user.St.NextLoginRewardDataList);
	}

	private string getAbInfoKey(int index, List<RewardData> presents) {
		// An index past the end of the list yields an empty string.
		if (presents.Count <= index) return string.Empty;
		return presents[index].ToRewardObject().GetImageAssetBundleInfo().Id;
	}

	/// <summary>
	/// Returns one summed amount per reward, in the same order as presents.
	/// </summary>
	private List<int> addBonusNum(List<RewardData> presents) {
		List<int> list = new List<int>();
		int num = 0;
		for (int i = 0; i < presents.Count; i++) {
            num = 0;
            num += presents[i].gold;
            num += presents[i].coin;
            num += presents[i].item_num;
            num += presents[i].gacha_pt;
            list.Add(num);
		}
		return list;
	}

	/// <summary>
	/// Fills the fixed message with QuestHelpCount and QuestHelpGachaPt.
	/// </summary>
	public string GetQuestHelpMessage() {
		return string.Format(
			"助っ人に{0}回呼ばれました。\n{1}仲魔ptをGETしました!",
			user.St.QuestHelpCount,
			user.St.QuestHelpGachaPt
		);
	}

	private void notificationAsDamageBonusChance()
	{
		// The cast truncates DamageFactor, for example 1.5 becomes 1.
		string message = string.Format(C.FormatText.PVP_DAMAGE_BONUS_NOTICE, (int)user.St.PvP.EventUser.DamageFactor);
		NormalPopup.Instance.Show(message, "OK", () => OnShow = false, 150);
	}
}
