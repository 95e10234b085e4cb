/*
 * Drives the PvP battle result screen as a chain of popup windows shown one after another.
 * AfterInit reads the stored result log, works out the gold bonus figures and fills the nextFunc
 * queue with method names. Textures load before the first window, the experience gauge and deck
 * cards, is drawn. Each window becomes tappable through tapOK, which sets nextOK; NextWindow then
 * dequeues the next name and invokes it by SendMessage, passing the parent of the tapped object.
 * When the queue runs dry or the friend popup ends, GoNextScene calls ProcessFinishPvP, which
 * queues the point reward, rank-up and scene-change steps and starts that second chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Utility;
using Models;
using C.Quest.Object;
using Utility.Server;
using C.Object;

namespace C
{
	/// <summary>
	/// Overrides AfterInit, which starts the screen, and OnUpdate, which settles level-up sprite
	/// animations; helpers such as UpdateText, MoveToLeft, GetInstantiate, SetButtonEvent and
	/// ChangeScene are inherited.
	/// </summary>
	public class PvPResultController : drataLorSceneBehaviour
	{

		#region inspector
		// Text
		public GameObject RewardTexts;

		public GameObject CardPanelRoot;
		public GameObject CardRowPrefab;

		public GameObject ItemPanelRoot;
		public GameObject ItemPrefab;

		/// <summary>
		/// Its GoldNum label shows the gold actually earned, with a colour tag in front when any
		/// mission bonus applies; SetBonusParam writes it.
		/// </summary>
		public GameObject BonusParts;
		/// <summary>
		/// Its GoldNum label starts at the gold before mission bonuses with (+0%), and SetBonusUp
		/// raises it step by step as each cleared mission stamp lands.
		/// </summary>
		public GameObject GoldParts;

		// Windows
		public GameObject BottomWIndow;
		public GameObject ResultIndex;
		public GameObject ResultItem;
		public GameObject ResultCard;
		public GameObject ResultBossReward;
		public GameObject FriendPop;

		/// <summary>
		/// Children are the pixel sprites for deck cards. SetUserDeckCardList fills and centres
		/// them in the order of the non-empty deck slots, and DeckCardUpdateView and outPTDot
		/// address them by child index.
		/// </summary>
		public GameObject Dots;
		public GameObject BattleBg;

		public GameObject TouchEffect;

		public GameObject QuestTitle;
		public GameObject ResultDeckCardPrefab;

		public GameObject ResultCardPrefab;

		public GameObject ResultItemPrefab;

		public GameObject HelperPrefab;

		public GameObject ResultMission;

		/// <summary>
		/// Local x scale of the experience bar at a full gauge; a partial fill is this value times
		/// the experience ratio, so 40 of 100 gives 102.
		/// </summary>
		public float maxGaugeWidth = 255;
		#endregion

		#region 最終報酬
		public GameObject PointRewardWindow;
		public GameObject RankUpWindow;
		/// <summary>
		/// Each cleared mission adds 2 to the bonus, which SetBonusParam and SetBonusUp read as 2
		/// tenths, i.e. +20% gold; three missions give at most 6, or +60%.
		/// </summary>
		private const int addBonusValue = 2;
		#endregion



		public User user;
		public QuestStructure quest;
		public PvPQuestResultLogStructure questResult;
		public ResourceManager resourceManager;
	
		public TableListViewController IndexListViewController;
		public TableListViewController ItemListViewController;
		public TableListViewController CardListViewController;

		private int totalGoldBonus;
		private int normalGold;
		/// <summary>
		/// Set by tapOK once a window's intro delay has passed. NextWindow only advances when it is
		/// true and clears it, so a tap arriving earlier just shows the tapped object again.
		/// </summary>
		private bool nextOK;
		/// <summary>
		/// While true, OnUpdate watches lvupUnit and returns finished attack animations to the wait
		/// loop; LvUpSe sets it, and SceneChangeLoad or an empty list clears it.
		/// </summary>
		private bool isPlaying;
		/// <summary>
		/// Bonus steps queued by PushStamp, one per cleared mission, and consumed one per endpush
		/// call, so the gold label climbs in the same order as the stamps.
		/// </summary>
		private Queue<int> addBonus = new Queue<int>();
		/// <summary>
		/// Names of this component's methods to run in turn, each invoked by SendMessage from
		/// NextWindow; AfterInit queues the result windows and ProcessFinishPvP queues the closing
		/// ones.
		/// </summary>
		private Queue<string> nextFunc = new Queue<string>();
		/// <summary>
		/// Sprite objects of deck units that levelled up and are playing a one-shot attack
		/// animation; OnUpdate drops each entry once its animation stops.
		/// </summary>
		private List<GameObject> lvupUnit = new List<GameObject>();
		/// <summary>
		/// Rank name captured in ProcessFinishPvP before the rank-up window is queued, shown by
		/// renderRankUp as the old rank.
		/// </summary>
		private string oldRankName;

		public override void AfterInit()
		{
			user = G.Instance.User;
			questResult = G.Instance.Storage.Get("QuestResultStructure") as PvPQuestResultLogStructure;
			// Without a result log or its stage log there is nothing to show, so the screen hands
			// straight on to GoNextScene.
			if (questResult == null) {
				StartCoroutine(GoNextScene());
				return;
			}
			if(questResult.StageLog == null){
				StartCoroutine(GoNextScene());
				return;
			}
			quest = QuestStructure.Get(questResult.StageLog.QuestKey);
			// Each result window keeps its list view under the same Contents/ScrollBox/PanelRoot
			// path.
			IndexListViewController = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();
			ItemListViewController = ResultItem.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();
			CardListViewController = ResultCard.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();
			// 取得したクエストの存在を確認する。
			if (quest == null) {
				PopupArea.Instance.Show(FormatText.NO_DATA);
				StartCoroutine(GoNextScene());
				return;
			}
			// Gold figures are set here before any window runs, since SetBonusUp later scales
			// normalGold.
			SetBonusParam();
			// Window order: the mission stamps only after a clear, then the PvP reward window,
			// then the helper friend popup; ProcessFinishPvP appends more names later.
			if(questResult.StageClear)nextFunc.Enqueue("renderResultMission");

			nextFunc.Enqueue("renderResulBossReward");
			nextFunc.Enqueue("renderFriendPop");

			resourceManager = new ResourceManager();
			// The first window is drawn from InitShowItems once the card and item textures have
			// loaded.
			StartCoroutine(InitShowItems());
		}

		/// <summary>
		/// Called with the object the player tapped inside a window; go is hidden either way and is
		/// shown again only when the tap came before tapOK set nextOK.
		/// </summary>
		private void NextWindow(GameObject go)
		{
			go.SetActive(false);
			if(nextOK){
				nextOK = false;
				// The next window receives the tapped object's parent, which the render methods
				// slide away to the left.
				if(nextFunc.Count>0){
					GameObject gb = go.transform.parent.gameObject;
					string next = nextFunc.Dequeue();
					// The friend popup is skipped and the screen closes instead when no helper is
					// stored, the helper is already a friend, or the friend list is full; in that
					// case the tapped object itself goes to SceneChangeLoad's GameObject overload.
					if (next == "renderFriendPop") {
						CachedUserStructure friend = G.Instance.Storage.Get ("QuestSelectedHeler") as CachedUserStructure;
						if (friend == null || friend.IsFriend || user.St.FriendCount >= user.St.MaxFriendCount) {
							next = "SceneChangeLoad";
							gb = go;
							SoundManager.Instance.PlaySE("SE012");
						}
					}
					gameObject.SendMessage(next, gb);
				}else{
					// An empty queue means the last window was tapped, so the scene-change path
					// starts.
					SceneChangeLoad();
				}
			}else{
				go.SetActive(true);
			}
		}
		private IEnumerator InitShowItems()
		{
			ShowBackground();
			List<AssetBundleInfoStructure> abRequests = getAbRequests();
			if (abRequests.Count > 0) {
				// setQuestName and UpdateView run from the load callback, so the first window
				// appears only after the requested card and item images are loaded into
				// resourceManager, which the list objects receive.
				StartCoroutine (resourceManager.LoadTexture2D (abRequests, delegate() {
					setQuestName();
					UpdateView();
				}));
			}
			yield return new WaitForEndOfFrame();
		}
		
		public void setQuestName (){
			GameObject qLabel = QuestTitle.transform.FindChild("QuestLabel").gameObject;
			UpdateText(qLabel,quest.Name);
			AreaStructure Aarea = quest.Area;
			// The area label is left untouched when the quest has no area.
			if(Aarea != null){
			GameObject Alabel = QuestTitle.transform.FindChild("AreaLabel").gameObject;
			UpdateText(Alabel,Aarea.Name);
			}
		}
		public void UpdateView ()
		{
			renderResultIndexContents();
			
			// With a level-up, the index window is made tappable later by hideLevelUpWindow;
			// otherwise it becomes tappable after tapOK's delay.
			if (questResult.UpdateUserLevel >= 1) {
				StartCoroutine (renderUserLevelUpData ());
				}else{
			StartCoroutine(tapOK(ResultIndex,true));
		}
			
			base.UpdateHeaderView();
		}
		
		/// <summary>
		/// Makes a window accept its advancing tap: the touch hint moves, and after 0.35 s the
		/// window's BoxCollider child is switched to actv and nextOK is set. Passing false, as the
		/// friend popup does, leaves the collider off so only that window's own buttons move on.
		/// </summary>
		private IEnumerator tapOK(GameObject go, bool actv)
		{
			Logger.Log(go.name+"."+actv);
			iTween.MoveTo(TouchEffect,iTween.Hash("y",-260f,"time",0.15f,"islocal",true));
			yield return new WaitForSeconds(0.35f);
			go.transform.FindChild("BoxCollider").gameObject.SetActive(actv);
			if(actv){
				iTween.MoveTo(TouchEffect,iTween.Hash("y",-215f,"time",0.15f,"islocal",true));
			}
			nextOK = true;
			yield return null;
		}
		private List<AssetBundleInfoStructure> getAbRequests()
		{
			List<AssetBundleInfoStructure> abRequests = new List<AssetBundleInfoStructure>();
			// Images come from the selected deck, the gathered cards and the deduplicated items;
			// empty entries are skipped.
			foreach (var ucard in user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards()) {
				if (ucard == null) continue;
				abRequests.Add(ucard.Card.Image140x140AbInfo);
			}
			
			foreach (var ucard in getGatherUcardList()) {
				if (ucard == null) continue;
				abRequests.Add(ucard.Card.Image140x140AbInfo);
			} 
			foreach (var item in getGatherItemList()) {
				if (item == null) continue;
				abRequests.Add(item.ImageAssetBundleInfo);
			} 
			return abRequests;
		}
		
		private void SetBonusParam ()
		{
			// totalbonus counts tenths of extra gold: 2 for each of the three missions cleared.
			int totalbonus = 0;
			totalbonus += questResult.ClearBlockedRateMission ? addBonusValue : 0;
			totalbonus += questResult.ClearAllAliveMission ? addBonusValue : 0;
			totalbonus += questResult.ClearFinishLskillMission ? addBonusValue : 0;
			// The stored gold already includes the bonus, so it is divided back out: with all
			// three missions (6) and 1600 gold, baseBonus is 1.6 and normalGold is 1000. With zero
			// gold normalGold stays 0.
			if(questResult.Gold>0){
				float baseBonus = (10 + totalbonus) / 10.0f;
				normalGold =(int)(questResult.Gold / baseBonus);
			}
			// This local gameObject hides the component's own gameObject property inside this
			// method.
			GameObject gameObject = BonusParts.transform.FindChild("GoldNum").gameObject;
			UpdateText (gameObject, string.Format ("{0}{1}", totalbonus > 0 ? "[ffff99]":string.Empty, questResult.Gold));
			gameObject = GoldParts.transform.FindChild("GoldNum").gameObject;
			// Without any bonus both labels show the same gold; with a bonus this one starts at
			// the pre-bonus value.
			UpdateText (gameObject, string.Format ("{0}(+0%)", totalbonus > 0 ? normalGold : questResult.Gold));
		}

		/// <summary>
		/// Shows the gold for UpMag tenths of bonus, called from endpush with the running total 2,
		/// 4, 6. The label prints UpMag followed by a literal 0, so 4 becomes +40%.
		/// </summary>
		private void SetBonusUp (int UpMag)
		{
			int altBonus = 1;
			altBonus += UpMag / 10;
			// Only the ones digit is kept for the multiplier: UpMag 4 gives 1.4, and 1000 normal
			// gold becomes 1400.
			UpMag = UpMag % 10;
			float baseBonus = (UpMag + 10) / 10.0f;
			int Gold = (int)(normalGold * baseBonus);
			int totalbonus = 0;
			totalbonus += questResult.ClearBlockedRateMission ? addBonusValue : 0;
			totalbonus += questResult.ClearAllAliveMission ? addBonusValue : 0;
			totalbonus += questResult.ClearFinishLskillMission ? addBonusValue : 0;
			// Once the full bonus is reached, the stored gold is shown exactly, because truncation
			// can drift: 999 gold with one mission gives normalGold 832, and 832 times 1.2
			// truncates to 998.
			if(totalbonus == UpMag)Gold = questResult.Gold;

			string FF = "[ffff99]";
			// The colour tag switches once the gold reaches the QUEST_MAX_GOLD constant.
			if(Gold >= ConstantsStructure.Get().QUEST_MAX_GOLD)FF = "[fe9948]";
			GameObject gameObject = GoldParts.transform.FindChild("GoldNum").gameObject;
			UpdateText (gameObject, string.Format ("{0}{1}(+{2}0%)", FF, Gold, UpMag ));
			TweenScale tween = gameObject.GetComponent<TweenScale>();
			// Disabling, resetting and re-enabling the scale tween replays its pop on every bonus
			// step.
			if(tween){
				tween.enabled = false;
				tween.Reset();
				tween.enabled = true;
			}
		}

		// アイテム獲得情報表示内容を生成
		private void renderResultIndexContents()
		{
			bool isUp = questResult.UpdateUserLevel >0;
			GameObject indexContents = ResultIndex.transform.FindChild ("Contents").gameObject;
			var ucards = user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards();
			// During the tutorial step named QuestResult01, the card with Id 0164 is left out of
			// the deck list while empty slots are kept.
			if (!user.St.EndTutorial && TutorialV2.TutorialV2Controller.Instance != null && TutorialV2.TutorialV2Controller.Instance.CurrentStep != null) {
				var stepName = TutorialV2.TutorialV2Controller.Instance.CurrentStep.StepName;
				if (stepName == "QuestResult01") {
					ucards = ucards.FindAll(ucard => ucard == null || (ucard != null && ucard.Card.Id != "0164"));
				}
			}
			// isUp tells SetUserDeckCardList to hold back the per-card level-up gauges until the
			// level-up window closes.
			StartCoroutine(SetUserDeckCardList(ucards, IndexListViewController, isUp));
			// Get経験値数表示
			GameObject gameNextObject = indexContents.transform.FindChild ("ExperienceGauge/ExperienceNum").gameObject;
			UpdateText (gameNextObject, questResult.UpdateUserKeiken.ToString ());
			// 次のレベルまでの必要経験値を表示
			gameNextObject = indexContents.transform.FindChild ("ExperienceGauge/NextLevel/ExpLabel").gameObject;
			UpdateText (gameNextObject, G.Instance.User.St.NextKeiken.ToString ());
			// ゲージを描画 エリア限界レベル突破で差し引き結果が0になるので
			GameObject gaugeGameObject = indexContents.transform.FindChild ("ExperienceGauge").gameObject;
			// The ratio stays 0 when current experience is zero or exceeds the requirement.
			float currentExp = 0;
			if (G.Instance.User.St.CurrentKeiken > 0
				&& G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken) {
				currentExp = G.Instance.User.St.CurrentKeiken / (float)G.Instance.User.St.NextKeiken;
			}
			float from = 0;
			float to = 0;
			// Without a level-up, the bar grows from the old to the new share of the same level
			// while the label counts the remaining experience down. With NextKeiken 100,
			// CurrentKeiken 70 and 30 gained, oldKeiken is 40, from is 60, to is 30, and the bar
			// goes from 102 to 178.5.
			if (!isUp) {
				int oldKeiken = G.Instance.User.St.CurrentKeiken - questResult.UpdateUserKeiken;
				from = G.Instance.User.St.NextKeiken - oldKeiken;
				to = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;
				// The clamp only affects the bar width; from was already computed from the
				// unclamped value.
				if (oldKeiken < 0)
					oldKeiken = 0;
				
				
				GameObject objBar = gaugeGameObject.transform.FindChild ("Bar").gameObject;
				var wScale = objBar.transform.localScale;
				float oldvWidth = 0;
				
				if (oldKeiken > 0
					&& oldKeiken <= G.Instance.User.St.NextKeiken) {
					oldvWidth = maxGaugeWidth * (oldKeiken / (float)G.Instance.User.St.NextKeiken);
				}
				
				float currentWidth = maxGaugeWidth * currentExp;
				
				objBar.transform.localScale = new Vector3 (oldvWidth, wScale.y, wScale.z);
				TweenScale tweenScale = TweenScale.Begin (objBar, 1.5f, new Vector3 (currentWidth, wScale.y, wScale.z));
				tweenScale.from = new Vector3 (oldvWidth, wScale.y, wScale.z);
			} else {
				// With a level-up, the bar fills to full width on the old level's scale. subkeiken
				// is the experience spent to reach the new level: with an old requirement of 100,
				// 50 gained and 20 now held, subkeiken is 30 and oldKeiken 70, so the bar runs
				// from 178.5 to 255 and the label from 30 to 0.
				int oldLvl = user.St.Level - questResult.UpdateUserLevel;
				int old_nextkeiken = UserLevelTableStructure.GetByLevel (oldLvl).Keiken;
				
				int subkeiken = questResult.UpdateUserKeiken - user.St.CurrentKeiken;
				int oldKeiken = old_nextkeiken - subkeiken;
				from = old_nextkeiken - oldKeiken;
				to = 0;
				
				if (oldKeiken < 0)
					oldKeiken = 0;
				
				
				GameObject objBar = gaugeGameObject.transform.FindChild ("Bar").gameObject;
				var wScale = objBar.transform.localScale;
				float oldvWidth = 0;
				
				if (oldKeiken > 0
					&& oldKeiken <= old_nextkeiken) {
					oldvWidth = maxGaugeWidth * (oldKeiken / (float)old_nextkeiken);
				}
				
				float currentWidth = maxGaugeWidth;
				
				objBar.transform.localScale = new Vector3 (oldvWidth, wScale.y, wScale.z);
				TweenScale tweenScale = TweenScale.Begin (objBar, 1.5f, new Vector3 (currentWidth, wScale.y, wScale.z));
				tweenScale.from = new Vector3 (oldvWidth, wScale.y, wScale.z);
			}
			// Both branches animate the NextLevel label over 1.5 s, the same length as the bar
			// tween.
			setValueTo (from, to);
		}

		/// <summary>
		/// Second gauge pass after the level-up window closes: the bar restarts from empty and
		/// fills to the new level's ratio while the label counts from NextKeiken down to what is
		/// still needed, e.g. from 100 down to 80 with 20 held.
		/// </summary>
		private void gaugeMovStart()
		{
			//経験値ゲージだけをレベルアップ時動かす
			GameObject indexContents = ResultIndex.transform.FindChild ("Contents").gameObject;
			GameObject gaugeGameObject = indexContents.transform.FindChild ("ExperienceGauge").gameObject;
			GameObject objBar = gaugeGameObject.transform.FindChild ("Bar").gameObject;
			var wScale = objBar.transform.localScale;
			objBar.transform.localScale = new Vector3 (0, wScale.y, wScale.z);
			float currentExp = 0;
			if (G.Instance.User.St.CurrentKeiken > 0
				&& G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken) {
				currentExp = G.Instance.User.St.CurrentKeiken / (float)G.Instance.User.St.NextKeiken;
			}
			Logger.Log("currentExp:"+currentExp);
			float width = 0;
			float currentWidth = maxGaugeWidth * currentExp;
			objBar.transform.localScale = new Vector3 (width, wScale.y, wScale.z);
			TweenScale tweenScale = TweenScale.Begin (objBar, 1.5f, new Vector3 (currentWidth, wScale.y, wScale.z));
			tweenScale.from = new Vector3 (width, wScale.y, wScale.z);
			
			float from = G.Instance.User.St.NextKeiken;
			float to = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;
			setValueTo(from,to);
		}
		
		/// <summary>
		/// iTween calls UpdateNextExpValue on this component with each interpolated value during
		/// the 1.5 s run.
		/// </summary>
		private void setValueTo(float from,float to){
			iTween.ValueTo (gameObject, iTween.Hash ("from", from, "to", to, "time", 1.5f, "onupdate", "UpdateNextExpValue", "onupdatetarget", gameObject));
		}
		/// <summary>
		/// Values are clamped at 0 and truncated to whole points before display.
		/// </summary>
		private void UpdateNextExpValue(float val){
			if (val < 0)
				val = 0;
			GameObject indexContents = ResultIndex.transform.FindChild ("Contents").gameObject;
			GameObject gameObject = indexContents.transform.FindChild ("ExperienceGauge/NextLevel/ExpLabel").gameObject;
			UpdateText (gameObject, (int)val);
		}
		/// <summary>
		/// Like the other render methods, it receives the previous window's root from NextWindow
		/// and slides it left, naming ResultWindow and the root's name as MoveToLeft's callback. It
		/// then shows its own window and arms it with tapOK.
		/// </summary>
		private void renderResultItem(GameObject go)
		{
			StartCoroutine(tapOK(ResultItem,true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go,"ResultWindow",go.name,-330,34,0f,0.4f);
			ResultItem.SetActive(true);
			GameObject indexContents = ResultItem.transform.FindChild ("Contents").gameObject;
			GameObject haveNoItems = indexContents.transform.FindChild ("Empty").gameObject;
			var ghitems = getGatherItemList();
			// The Empty placeholder stays visible when no items were gathered.
			if (ghitems.Count > 0) {
				haveNoItems.SetActive(false);
				StartCoroutine (SetItemList (ghitems,ItemListViewController));
			}
		}

		/// <summary>
		/// Deactivates the child with the given name under the object tagged UIRoot, which hides a
		/// window that has slid out.
		/// </summary>
		private void ResultWindow(string name)
		{
			GameObject parentGameObject = GameObject.FindWithTag ("UIRoot").gameObject;
			GameObject windowGameObject = parentGameObject.transform.FindChild(name).gameObject;
			if(windowGameObject){
				windowGameObject.SetActive(false);
			}
		}

		private void renderResultCard(GameObject go)
		{
			StartCoroutine(tapOK(ResultCard,true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go,"ResultWindow",go.name,-330,34,0f,0.4f);
			ResultCard.SetActive(true);
			GameObject indexContents = ResultCard.transform.FindChild ("Contents").gameObject;
			GameObject haveNoItems = indexContents.transform.FindChild ("Empty").gameObject;
			var ucards = getGatherUcardList();
			// Same layout as the item window; SetUserCardList marks newly obtained cards.
			if (ucards.Count > 0) {
				haveNoItems.SetActive(false);
				StartCoroutine (SetUserCardList (getGatherUcardList(),CardListViewController));
			}
		}

		private void renderFriendPop(GameObject go)
		{
			CachedUserStructure friend = G.Instance.Storage.Get ("QuestSelectedHeler") as CachedUserStructure;
			// NextWindow has already filtered most cases before this runs; the else branch closes
			// the screen when there is still no helper to offer.
			if (friend != null && !friend.IsFriend) {
				// false keeps the tap area off, so this window is left only through its buttons.
				StartCoroutine (tapOK (FriendPop, false));
				// Any of these three cases means no new request is offered: only the Enter button,
				// which ends the popup, is shown. Otherwise Yes sends a request through friendOK
				// and No ends the popup.
				bool canRegisterFriend = false;
				if (user.St.FriendCount >= UserLevelTableStructure.GetByLevel (user.St.Level).MaxFriendCount) {
					canRegisterFriend = true;
				} else if (user.St.IsFriend (friend.Id)) {
					canRegisterFriend = true;
				} else if (user.St.IsFriendRequestFromUser (friend.Id)) {
					canRegisterFriend = true;
				}
				
				SoundManager.Instance.PlaySE ("SE012");
				MoveToLeft (go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
				FriendPop.SetActive (true);
				
				Transform content = FriendPop.transform.FindChild ("Contents");
				GameObject helperObject = GetInstantiate (HelperPrefab);
				helperObject.transform.parent = content.FindChild ("Helper");
				helperObject.transform.localPosition = new Vector3 (1.75f, 1.0f, 1.0f);
				helperObject.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
				HelperObject helper = helperObject.GetComponent<HelperObject> ();
				helper.Init (friend);
				helper.UpdateView ();
				
				GameObject rewardLabel = content.FindChild ("text/pt_reward").gameObject;
				GameObject totalLabel = content.FindChild ("text/pt_total").gameObject;
				// Shows the helper's GachaPt as the reward and the player's current GachaPt as the
				// total.
				UpdateText (rewardLabel, string.Format ("{0}pt", friend.GachaPt));
				UpdateText (totalLabel, string.Format ("{0}pt", user.St.GachaPt));
				
				
				if (canRegisterFriend) {
					GameObject btnOK = content.FindChild ("Buttons/BtnEnter").gameObject;
					GameObject excuse = content.FindChild ("text/Excuse").gameObject;
					SetButtonEvent (btnOK, "OnClick", gameObject, "friendPopEnd");
					btnOK.SetActive (true);
					excuse.SetActive (false);
				} else {
					GameObject btnOK = content.FindChild ("Buttons/BtnYes").gameObject;
					GameObject btnCancel = content.FindChild ("Buttons/BtnNo").gameObject;
					SetButtonEvent (btnOK, "OnClick", gameObject, "friendOK");
					SetButtonEvent (btnCancel, "OnClick", gameObject, "friendPopEnd");
					btnOK.SetActive (true);
					btnCancel.SetActive (true);
				}
			} else {
				StartCoroutine (GoNextScene ());
			}
		}
		
		/// <summary>
		/// Disables the Yes and No button messages so that a second press cannot send another
		/// request or end the popup twice; missing buttons or components are skipped.
		/// </summary>
		private void btnCompOff(){
			Transform content = FriendPop.transform.FindChild ("Contents");
			Transform btnOK = content.FindChild ("Buttons/BtnYes");
			Transform btnCancel = content.FindChild ("Buttons/BtnNo");
			if (btnOK != null) {
				UIButtonMessage btnMsg = btnOK.GetComponent<UIButtonMessage>();
				if(btnMsg != null) {
					btnMsg.enabled = false;
				}
			}
			if (btnCancel != null) {
				UIButtonMessage btnMsg = btnCancel.GetComponent<UIButtonMessage>();
				if(btnMsg != null) {
					btnMsg.enabled = false;
				}
			}
			
		}
		
		private void friendOK(){
			FriendRequest friendRequest = new FriendRequest ();
			CachedUserStructure friend = G.Instance.Storage.Get ("QuestSelectedHeler") as CachedUserStructure;
			if (friend != null) {
				// With no stored helper, nothing happens here. Each branch ends in friendPopEnd,
				// either as the popup's close callback or directly when the request fails.
				string userId = friend.Id;
				// すでに友達の場合処理を終了
				if (user.St.IsFriend (userId)) {
					PopupArea.Instance.Show (FormatText.FRIEND_ALREADY,friendPopEnd);
				} else if (user.St.IsFriendRequestFromUser (userId)) {
					PopupArea.Instance.Show (FormatText.FRIEND_REQUESTED,friendPopEnd);
				} else if (user.St.IsFriendRequestToUser (userId)) {
					// When IsFriendRequestToUser holds, an AddFriend call is sent instead of a new
					// FriendRequest.
					var request = new AddFriend ();
					request.St.RequestUserId = userId;
					
					StartCoroutine (request.Process ((bool result) => {
						if (result) {
							PopupArea.Instance.Show (FormatText.FRIEND_WAS_REQUESTED,friendPopEnd);
							return;
						}
						friendPopEnd();
						return;
					}));
				} else {
					friendRequest.St.RequestUserId = userId;
					StartCoroutine (friendRequest.Process ((bool result) => {
						if (result) {
							PopupArea.Instance.Show (FormatText.FRIEND_SEND_REQUEST,friendPopEnd);
							return;
						}
						friendPopEnd();
						return;
					}));
				}
			}
		}
		
		private void friendPopEnd()
		{
			btnCompOff();
			Transform content = FriendPop.transform.FindChild ("Contents");
			// Only the TweenPosition components on Contents that are in tween group 2 are started;
			// other groups are left alone.
			TweenPosition[]  tps = content.GetComponents<TweenPosition>();
			for (int tweenCnt = 0; tweenCnt < tps.Length; tweenCnt ++) {
				if(tps[tweenCnt].tweenGroup == 2){
					tps[tweenCnt].enabled = true;
				}
			}
			
			// GoNextScene then runs ProcessFinishPvP, which starts the closing windows.
			StartCoroutine (GoNextScene ());
		}
		
		// クエストクリア報酬表示
		private void renderResultMission(GameObject go)
		{
			StartCoroutine(tapOK(ResultMission,true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go,"ResultWindow",go.name,-330,34,0f,0.4f);
			ResultMission.SetActive(true);
			StartCoroutine(SetUpStamp());	// execute animation
		}
		
		private IEnumerator SetUpStamp()
		{
			var MissionBox = ResultMission.transform.FindChild("Contents/MissionBox");
			// (Optimistic) Display mission rewards
			setStampImage(MissionBox.FindChild("MissionParts1/Stamp").gameObject, questResult.ClearBlockedRateMission);
			setStampImage(MissionBox.FindChild("MissionParts2/Stamp").gameObject, questResult.ClearAllAliveMission);
			setStampImage(MissionBox.FindChild("MissionParts3/Stamp").gameObject, questResult.ClearFinishLskillMission);
			
			// Display stamp animation if mission is cleared
			float delay = 0.0f;
			// The first push waits 0.35 s, but only when that mission was cleared. Each later push
			// waits the delay PushStamp returned: 0.2 s after a cleared stamp, none after a failed
			// one. Clearing missions 1 and 3 gives 0.35 s, push, 0.2 s, no push, push, and queues
			// two bonus steps.
			if(questResult.ClearBlockedRateMission)
			{
				yield return new WaitForSeconds(0.35f);
			}
			delay = PushStamp(MissionBox.FindChild("MissionParts1/Stamp").gameObject, questResult.ClearBlockedRateMission, delay);
			yield return new WaitForSeconds(delay);
			
			delay = PushStamp(MissionBox.FindChild("MissionParts2/Stamp").gameObject, questResult.ClearAllAliveMission, delay);
			yield return new WaitForSeconds(delay);
			
			PushStamp(MissionBox.FindChild("MissionParts3/Stamp").gameObject, questResult.ClearFinishLskillMission, delay);
			yield return null;
		}
		
		/// <summary>
		/// Cleared missions get a translucent black tint over mission_stamp; uncleared ones show
		/// mission_stamp_grayout at full white.
		/// </summary>
		private void setStampImage(GameObject stmp, bool Success)
		{
			if(Success){
				// Draw gray out mask if mission is cleared 
				UISprite bg = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				bg.color = new Color(0,0,0,0.7f);
				bg.spriteName = "mission_stamp";
			}else{
				UISprite bg = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				bg.color = new Color(1,1,1,1);
				bg.spriteName = "mission_stamp_grayout";
			}
		}
		/// <summary>
		/// Activates the push animation and queues one addBonusValue step for endpush. The incoming
		/// delay is always replaced: 0.2 for a cleared mission and 0 otherwise.
		/// </summary>
		private float PushStamp(GameObject stmp, bool Success, float delay)
		{
			// Display stamp animation if mission is cleared
			if(Success){
				stmp.transform.FindChild("Stamp_push").gameObject.SetActive(true);
				delay = 0.2f;
				addBonus.Enqueue(addBonusValue);
			}
			else
			{
				delay = 0f;
			}
			return delay;
			
		}
		// Movieplayerから発火
		public void endpush()
		{
			// Each call adds one queued step to totalGoldBonus and redraws, so three cleared
			// missions show +20%, +40% and +60% in turn; a call with an empty queue redraws the
			// same value.
			SoundManager.Instance.PlaySE("SE068");
			if(addBonus.Count > 0)
				totalGoldBonus += addBonus.Dequeue();
			
			SetBonusUp(totalGoldBonus);
		}

		// レベルアップ時レベルアップ画面を描画
		private IEnumerator renderUserLevelUpData()
		{
			int oldLvl = user.St.Level - questResult.UpdateUserLevel;
			int old_nextkeiken = UserLevelTableStructure.GetByLevel (oldLvl).Keiken;
			int subkeiken = questResult.UpdateUserKeiken - user.St.CurrentKeiken;
			
			// The 1.5 s wait matches the gauge tween started in renderResultIndexContents, so the
			// window opens once the bar has filled.
			yield return new WaitForSeconds(1.5f);
			SoundManager.Instance.PlaySE ("Jingle005");
			
			ResultIndex.transform.FindChild ("UserLvup").gameObject.SetActive (true);
			GameObject levelUpData = ResultIndex.transform.FindChild ("UserLvup/LevelupData").gameObject;
			GameObject level = levelUpData.transform.FindChild ("LevelupMessage").gameObject;
			GameObject levelUpNum = level.transform.FindChild ("LevelupNum").gameObject;
			
			UpdateText (levelUpNum, string.Format ("レベルが[33CCFF] {0}→{1} [ffffff]になった", oldLvl, user.St.Level));
			
			// キャラクター上限アップの表示
			
			
			GameObject levelUpInfo = levelUpData.transform.FindChild ("LevelupData").gameObject;
			GameObject physical = levelUpInfo.transform.FindChild ("Physical").gameObject;
			GameObject Data = levelUpInfo.transform.FindChild ("Data").gameObject;
			
			int lv = G.Instance.User.St.Level;
			oldLvl = lv - questResult.UpdateUserLevel;
			
			UserLevelTableStructure userLevelTable = UserLevelTableStructure.GetByLevel (lv);
			int qpt = userLevelTable.MaxQuestPt;
			int fnum = userLevelTable.MaxFriendCount;
			int dcost = userLevelTable.DeckPt;
			
			int subqpt = 0;
			int subfnum = 0;
			int subcost = 0;
			
			// Differences against the old level's table entry decide which raised limits are
			// listed; with oldLvl 0 or less, all three stay 0.
			if (oldLvl > 0) {
				UserLevelTableStructure userOldLevelTable = UserLevelTableStructure.GetByLevel (oldLvl);
				subqpt = qpt - userOldLevelTable.MaxQuestPt;
				subfnum = fnum - userOldLevelTable.MaxFriendCount;
				subcost = dcost - userOldLevelTable.DeckPt;
			}
			
			Vector3 pos = physical.transform.localPosition;
			string text = string.Empty;
			
			// スタミナ回復量
			if (subqpt > 0) {
				text += string.Format (FormatText.QUEST_RESULT_UP_QUEST_PT, qpt);
			}
			
			// Newlines go only between entries, so a single raised limit gives a single line.
			if (subfnum > 0) {
				if (text.Length > 0)
					text += "\n";
				
				text += string.Format (FormatText.QUEST_RESULT_UP_FRIEND_MAX_NUM, fnum);
			}
			
			if (subcost > 0) {
				if (text.Length > 0)
					text += "\n";
				
				text += string.Format (FormatText.QUEST_RESULT_UP_COST_MAX_NUM, dcost);
			}
			
			// When no limit was raised, the Data label keeps its text and LabelMessage moves to y
			// -95.
			if (subqpt < 1 && subfnum < 1 && subcost < 1) {
				GameObject LabelMessage = levelUpInfo.transform.FindChild ("LabelMessage").gameObject;
				pos = LabelMessage.transform.localPosition;
				pos.y = -95f;
				LabelMessage.transform.localPosition = pos;
			} else {
				UpdateText (Data, text);
			}
			
			GameObject lvup = ResultIndex.transform.FindChild ("UserLvup").gameObject;
			// tapOK enables the level-up window's collider and sets nextOK; the index window's own
			// collider is enabled later in hideLevelUpWindow.
			StartCoroutine(tapOK(lvup,true));
			yield return null;
		}
		
		
		
		
		// UserCardStructureのリストを得る 同じidのがあるとおかしくなるので、
		private List<UserCardStructure> getGatherUcardList()
		{
			
			// Keeps one entry per id in UcardIds, repeats included and in their order; each entry
			// is whatever GetUcard returns.
			List<UserCardStructure> uCardList = new List<UserCardStructure> ();
			
			foreach(string ucardId in questResult.UcardIds){
				UserCardStructure uc = user.St.GetUcard(ucardId);
				uCardList.Add (uc);
			}
			return uCardList;
		}
		
		/// <summary>
		/// Deduplicates by item Id so each item appears once, and SetItemList counts the repeats:
		/// ItemIds a, a, b yields a and b, shown with counts 2 and 1.
		/// </summary>
		private List<ItemStructure> getGatherItemList()
		{
			
			List<ItemStructure> ItemList = new List<ItemStructure> ();
			foreach(var itemId in questResult.ItemIds){
				Models.ItemStructure item = Models.ItemStructure.Get(itemId);
				var tgt = ItemList.FindIndex(x=>x.Id==itemId);
				if(tgt != -1)continue;
				ItemList.Add(item);
			}
			return ItemList;
		}
		
		/// <summary>
		/// GetItem情報を生成する
		/// </summary>
		/// <returns>The item list.</returns>
		/// <param name="items">Items.</param>
		public IEnumerator SetItemList(List<ItemStructure> items
		                               ,TableListViewController listViewController)
		{
			// Rows are added one frame apart, starting a frame after the call.
			yield return null;
			for (int i = 0; i < items.Count; i++) {
				var item = items[i];
				if (item == null) continue;
				GameObject gameObject = GetInstantiate(ItemPrefab);
				ResultItemObject itemObject = gameObject.GetComponent<ResultItemObject> ();
				int position = listViewController.AddListGameObject(gameObject);
				itemObject.Init (item,resourceManager);
				itemObject.SetPosition (position, listViewController);
				itemObject.GetItemNum =questResult.ItemIds.FindAll(x=>x == item.Id).Count;
				itemObject.UpdateView ();
				itemObject.Open();
				yield return null;
			}
			// The sound plays 0.5 s after the last row, even when every entry was null.
			yield return new WaitForSeconds(0.5f);
			SoundManager.Instance.PlaySE("SE029");
		}
		
		public IEnumerator SetUserCardList(List<UserCardStructure> ucards
		                                   ,TableListViewController listViewController)
		{
			// ucardが取得出来た時のみ、
			bool newGetFlag =false;
			for (int i = 0; i < ucards.Count; i++) {
				UserCardStructure ucard = ucards[i];
				// エンプティに対応
				if (ucard == null)
				{
					continue;
				}
				// カードを追加
				GameObject gameObject = GetInstantiate(ResultCardPrefab);
				ResultUnitObject unitObject = gameObject.GetComponent<ResultUnitObject> ();
				int position = listViewController.AddListGameObject(gameObject);
				unitObject.Init (ucard, resourceManager);
				unitObject.SetPosition (position, listViewController);
				unitObject.UpdateView ();
				if(checkNewCard(ucard)){
					unitObject.newGetUnit();
					newGetFlag =true;
				}
				
				yield return null;
			}
			// The sound plays only if at least one card was listed in NewUcardIds.
			if(newGetFlag){
				yield return new WaitForSeconds(0.5f);
				SoundManager.Instance.PlaySE("SE026");
			}
		}
		
		/// <summary>
		/// True when the card's Id appears in NewUcardIds.
		/// </summary>
		private bool checkNewCard(UserCardStructure ucard){
			bool newGetFlag = false;
			// NEW!!表示
			if (questResult.NewUcardIds.IndexOf (ucard.Id) > -1) {
				newGetFlag=true;
			}
			return newGetFlag;
		}
		
		public IEnumerator SetUserDeckCardList(List<UserCardStructure> ucards
		                                       ,TableListViewController listViewController,bool lvup)
		{
			yield return null;
			int index = 0;
			int count = 0;
			for (int i = 0; i < ucards.Count; i++) {
				if(ucards[i] == null)continue;
				count ++;
			}
			
			// Dot sprites are centred 64 apart around x 0: with 5 non-empty slots startPos is
			// -128, giving -128, -64, 0, 64 and 128.
			float startPos = (count - 1) * -32;
			for (int i = 0; i < ucards.Count; i++) {
				UserCardStructure ucard = ucards[i];
				// エンプティに対応
				if (ucard == null)
				{
					continue;
				}
				// カードを追加
				GameObject gameObject = GetInstantiate(ResultDeckCardPrefab);
				
				ResultDeckCardObject unitObject = gameObject.GetComponent<ResultDeckCardObject> ();
				int position = listViewController.AddListGameObject(gameObject);
				
				unitObject.Init (ucard, resourceManager);
				// Per-card result data is applied only to cards that have an entry in
				// UpdateUcardData.
				if(questResult.UpdateUcardData.ContainsKey(ucard.Id)){
					unitObject.SetQuestResultLog(questResult.UpdateUcardData[ucard.Id]);
				}
				unitObject.SetPosition (position, listViewController);
				unitObject.UpdateView ();
				
				// index counts non-empty slots only, so Dots needs at least as many children as
				// there are filled slots.
				Transform trans = Dots.transform.GetChild(index);
				GameObject dots = trans.transform.FindChild("Base/sprite").gameObject;
				
				loadImage(dots, ucard);
				
				Vector3 pos = trans.transform.localPosition;
				pos.x = startPos + (index * 64);
				trans.transform.localPosition = pos;
				index++;
				
				yield return null;
			}
			// After a user level-up, the gauges wait for hideLevelUpWindow, which calls
			// DeckCardUpdateView.
			if (! lvup) {
				DeckCardUpdateView ();
			}
		}
		
		
		/// <summary>
		/// After 1 s, plays one sound and switches every levelled unit to a non-looping attack
		/// animation; isPlaying then lets OnUpdate return each one to wait.
		/// </summary>
		private IEnumerator LvUpSe()
		{
			yield return new WaitForSeconds(1f);
			SoundManager.Instance.PlaySE("SE025");
			for(int i=0;i<lvupUnit.Count;i++){
				changeMotion(lvupUnit[i],"attack",false);
			}
			
			isPlaying = true;
			
			
		}
		private void DeckCardUpdateView ()
		{
			// Index//deck//PanelRootからわたしをとってくる
			Transform parent = ResultIndex.transform.FindChild ("Contents/ScrollBox/PanelRoot");
			int childCount = parent.childCount;
			
			bool isLvup = false;
			for (int i = 0; i < childCount; i ++) {
				GameObject g = parent.GetChild (i).gameObject;
				
				ResultDeckCardObject deckCardObject = g.GetComponent<ResultDeckCardObject> ();
				if (deckCardObject) {
					// A true result from renderLvUpGauge marks the card as levelled. The dot
					// sprite is taken by the same child index, which needs the list rows and the
					// Dots children to share one order.
					if(deckCardObject.renderLvUpGauge ()){
						// ドット絵さんのアニメーションも変える
						if(Dots.transform.childCount>i){
							GameObject ps = Dots.transform.GetChild(i).FindChild("Base/sprite").gameObject;
							lvupUnit.Add(ps);
						}
						isLvup =true;
					}
				}
			}
			if(isLvup){
				StartCoroutine(LvUpSe());
			}
		}
		
		/// <summary>
		/// Enlarges the level-up window by 1.2 over 0.5 s while fading it out in 0.4 s, and calls
		/// hideLevelUpWindow when the scaling ends; switching its collider off blocks taps during
		/// the fade.
		/// </summary>
		public void CloseLevelUpWindow()
		{
			SoundManager.Instance.PlaySE("SE010");
			GameObject levelUpData = ResultIndex.transform.FindChild ("UserLvup").gameObject;
			GameObject LevelupData = levelUpData.transform.FindChild ("LevelupData").gameObject;
			GameObject Effects = levelUpData.transform.FindChild ("Effects").gameObject;
			
			Vector3 scale = levelUpData.transform.localScale;
			
			scale.x *= 1.2f;
			scale.y *= 1.2f;
			
			iTween.ScaleTo(levelUpData,
			               iTween.Hash("scale", scale, "time", 0.5f, "oncomplete",
			            "hideLevelUpWindow", "oncompletetarget",
			            gameObject));
			TweenAlpha.Begin(levelUpData,0.4f,0f).from = 1f;
			TweenAlpha.Begin(LevelupData,0.4f,0f).from = 1f;
			Effects.SetActive(false);
			levelUpData.transform.FindChild("BoxCollider").gameObject.SetActive(false);
		}
		/// <summary>
		/// Runs the held-back gauge and deck updates, then enables the index window's collider,
		/// which tapOK did not touch on the level-up path.
		/// </summary>
		public void hideLevelUpWindow()
		{
			gaugeMovStart();
			DeckCardUpdateView();
			
			ResultIndex.transform.FindChild ("BoxCollider").gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Plays a sound and disables the pressed object's UIButtonMessage, so that button sends
		/// nothing on later presses.
		/// </summary>
		public void endResult(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE012");
			UIButtonMessage btn = go.GetComponent<UIButtonMessage>();
			if(btn)
				btn.enabled =false;
		}
		
		private void FinishPvP()
		{
			ProcessFinishPvP();
		}
		
		private void LosePvP()
		{
			ProcessFinishPvP();
		}
		
		private void ProcessFinishPvP()
		{
			// The rank name is read before the closing windows run, and renderRankUp shows it as
			// the old rank.
			oldRankName = G.Instance.User.St.PvP.EventUser.Rank.Name;
			
			// The point reward and rank-up windows are queued only when the result reports them.
			if(questResult != null && questResult.AchievedMissionKeys.Count > 0){
				nextFunc.Enqueue("renderPointReward");
			}
			
			if(questResult != null && !string.IsNullOrEmpty(questResult.AchieveRankupKey)){
				nextFunc.Enqueue("renderRankUp");
			}
			// GoToQuestShow is always queued last, so the chain ends by loading PvPIndex.
			nextFunc.Enqueue("GoToQuestShow");

			if(BottomWIndow.activeSelf)BottomWIndow.SetActive(false);
			if(ResultBossReward.activeSelf)ResultBossReward.SetActive(false);
			// nextOK is forced and NextWindow is called on the reward window's first child, so the
			// reward window becomes the go that the first closing window slides away.
			nextOK =true;
			NextWindow(ResultBossReward.transform.GetChild(0).gameObject);
			
			// The helper and selected-quest entries are removed from storage once the closing
			// chain has started.
			G.Instance.Storage.Remove("QuestSelectedHeler");
			G.Instance.Storage.Remove("QuestSelectedQuest");
		}
		
		public IEnumerator GoNextScene()
		{
			if(quest != null && quest.QuestType == "pvp")
			{
				// Waits one frame before starting the closing chain.
				yield return null;
				
				if(questResult.StageClear)
				{
					FinishPvP();
				}
				else 
				{
					LosePvP();
				}
			}
			else {
				// A missing or non-PvP quest leaves for QuestShow directly.
				Logger.LogWarning("Here is PvPResult. But quest is not a PvP quest.");
				StartCoroutine(ChangeScene("QuestShow"));
			}
			yield return null;
		}
		
		
		
		
		/// <summary>
		/// New印がついてないカードを除去。
		/// 
		/// </summary>
		private void removeNotNewCards()
		{
			if(questResult.CardGetLog != null){
				// i is stepped back after a removal and forward at the end, so the element that
				// moved into slot i is checked next; the three lists must stay the same length.
				for(int i = 0 ; i < questResult.CardGetLog.CardKeys.Count ; )
				{
					if(!questResult.CardGetLog.NewCardFlgs[i]){
						questResult.CardGetLog.NewCardFlgs.RemoveAt(i);
						questResult.CardGetLog.CardKeys.RemoveAt(i);
						questResult.CardGetLog.UcardKeys.RemoveAt(i);
						i--;
					}
					i++;
					Logger.Log(i);
				}
			}
		}
		
		private void loadImage(GameObject cardImage, UserCardStructure ucard){
			var ucardCard = ucard.Card;
			AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
			if (abInfo == null) return;
			
			AssetBundleRequestManager<Material> assetBundleRequestManager = 
				new AssetBundleRequestManager<Material> (abInfo);
			
			// The material loads asynchronously; a null material leaves the sprite untouched.
			assetBundleRequestManager.SetCallback((Material material) => {
				if (material == null) {
					return;
				}
				SetUISpriteAnimation(cardImage, material, abInfo, 5, "wait");
				
				// 移動設定代入
				Vector3 pos = cardImage.transform.parent.localPosition;
				pos.x = ucardCard.MoveSetting.CenterPositionX ;
				pos.y = ucardCard.MoveSetting.CenterPositionY ;
				cardImage.transform.parent.localPosition += pos;
				
				cardImage.transform.parent.localScale = new Vector3(
					(float)ucardCard.MoveSetting.UnitMagnification,
					(float)ucardCard.MoveSetting.UnitMagnification, 1.0f);
				
				// Once set up, the sprite slides in from the right through inPTDot.
				inPTDot(cardImage);
			});
			
			StartCoroutine (assetBundleRequestManager.Load (null, false, true));
		}
		
		public void ShowBackground()
		{
			var targetStage = quest.GetStageByIndex(questResult.StageLog.StageIndex);

			AssetBundleInfoStructure abInfo = targetStage.BgImageAbInfo;
			if (abInfo == null) return;
			AssetBundleRequestManager<Texture2D> assetBundleRequestManager = 
				new AssetBundleRequestManager<Texture2D> (abInfo);
			
			// The background stays inactive until its texture arrives; it is then shown at 320 by
			// 320 and placed at z 100.
			assetBundleRequestManager.SetCallback((Texture2D texture) => {
				if (texture == null) {
					return;
				}
				BattleBg.SetActive(true);
				SetUITexture(BattleBg, texture);
				Transform t = BattleBg.transform;
				t.localScale = new Vector3(320f, 320f, 1f);
				t.localPosition = new Vector3(0f, -112f, 100f);
			});
			
			StartCoroutine (assetBundleRequestManager.Load (null, false, true));
		}
		
		/// <summary>
		/// Switches the sprite animation prefix; attack runs at 10 frames per second and any other
		/// motion at 5. Objects without a UISpriteAnimation are ignored.
		/// </summary>
		private void changeMotion(GameObject go, string type, bool isloop){
			UISpriteAnimation anim = go.GetComponent<UISpriteAnimation>();
			if(anim){
				anim.loop = isloop;
				anim.namePrefix = type;
				if(type != "attack"){
					anim.framesPerSecond = 5;
				}else{
					anim.framesPerSecond = 10;
				}
				anim.Reset();
			}
		}
		public void SceneChangeLoad()
		{
			// Stops OnUpdate's level-up watch before the dots slide out and the closing chain
			// begins.
			isPlaying = false;		// MovieFinishから再取り込み
			StartCoroutine(outPTDot());
			StartCoroutine(GoNextScene());
		}
		/// <summary>
		/// Overload reached by SendMessage from NextWindow, which always passes a GameObject.
		/// </summary>
		public void SceneChangeLoad(GameObject go){
			SceneChangeLoad ();
		}
		/// <summary>
		/// Starts the sprite 340 to the right and, after 0.5 s, moves it back to its place over 1.5
		/// s; dotMoveOK then loops the wait animation.
		/// </summary>
		private void inPTDot(GameObject go){
			float posX = go.transform.localPosition.x +340;
			// 移動設定
			iTween.MoveFrom (go, iTween.Hash ("delay", 0.5f, "islocal", true, "x", posX, "time", 1.5f, "oncompletetarget", gameObject, "oncomplete", "dotMoveOK", "oncompleteparams", go));
		}
		private void dotMoveOK(GameObject go){
			changeMotion(go,"wait",true);
		}
		/// <summary>
		/// Moves each dot sprite 320 to the left over 0.5 s, starting one per frame.
		/// </summary>
		private IEnumerator outPTDot(){
			for (int i = 0; i < Dots.transform.childCount; i++) {
				GameObject tgt = Dots.transform.GetChild(i).gameObject;
				yield return new WaitForEndOfFrame();
				float posX = tgt.transform.localPosition.x - 320;
				iTween.MoveTo (tgt, iTween.Hash ("islocal", true, "x", posX, "time", 0.5f));
				
				yield return null;
			}
			yield return null;
		}
		
		public override void OnUpdate()
		{
			if(isPlaying){
				if(lvupUnit.Count >0){
					int cnt = 0;
					List<int> pls = new List<int>();
					
					// A unit whose animation has stopped, or that has none, is switched to looping
					// wait and marked for removal.
					for(cnt = 0;cnt< lvupUnit.Count;cnt++){
						UISpriteAnimation anim = lvupUnit[cnt].GetComponent<UISpriteAnimation>();
						if(anim == null){
							pls.Add(cnt);
							continue;
						}
						if(!lvupUnit[cnt].GetComponent<UISpriteAnimation>().isPlaying){
							// 次に変更
							UISpriteAnimation in_anm = lvupUnit[cnt].GetComponent<UISpriteAnimation>();
							in_anm.loop = true;
							in_anm.namePrefix = "wait";
							in_anm.framesPerSecond = 5;
							in_anm.Reset();
							pls.Add(cnt);
						}
					}
					
					if(pls.Count>0){
						cnt = pls.Count;
						// Removal runs from the highest marked index down so that earlier indices
						// stay valid: marks 0 and 2 remove 2 first, then 0.
						for(;cnt>0;cnt--){
							lvupUnit.RemoveAt(pls[cnt-1]);
						}
					}
				}else{
					// An empty list ends the watch.
					isPlaying = false;
				}
			}
		}
		private void renderResulBossReward(GameObject go)
		{
			// The bottom window is shown here; ProcessFinishPvP hides it again.
			if(!BottomWIndow.activeSelf)BottomWIndow.SetActive(true);
			StartCoroutine(tapOK(ResultBossReward,true));
			SoundManager.Instance.PlaySE("SE012");
			
			MoveToLeft(go,"ResultWindow",go.name,-330,34,0f,0.4f);
			ResultBossReward.SetActive(true);
			
			setBossResultRewards();
		}
		
		private void setBossResultRewards()
		{
			// After a loss, only the lose title is shown, and the text starts with three blank
			// lines before the current points.
			if(!questResult.StageClear) {
				ResultBossReward.transform.FindChild("Contents/TextParts/TitleEventPt").gameObject.SetActive(false);
				ResultBossReward.transform.FindChild("Contents/TextParts/TitleNextEventPt").gameObject.SetActive(false);
				ResultBossReward.transform.FindChild("Contents/TextParts/TitleStreak").gameObject.SetActive(false);
				ResultBossReward.transform.FindChild("Contents/TextParts/TitleLose").gameObject.SetActive(true);

				// ボスイベント回数データとボスイベントポイントを表示
				int nowPt = G.Instance.User.St.PvP.EventUser.EventPt;
				// ランキングポイントを表示
				string getNextMissionText = string.Empty;
				if(G.Instance.User.St.PvP.EventUser.NextMission != null)
				{
					// Points still needed for the next mission reward, e.g. 500 required and 320
					// held gives 180; the line stays empty when there is no next mission.
					int count = G.Instance.User.St.PvP.EventUser.NextMission.CheckEventPt - G.Instance.User.St.PvP.EventUser.EventPt;
                    getNextMissionText = string.Format("[33ccff]次の報酬まで[ffffff] {0} pt", count);
				}

				UpdateText (RewardTexts, string.Format ("\n\n\n{0} pt\n{1}", nowPt.ToString (), getNextMissionText));
			} else {
				
				// ボスイベント回数データとボスイベントポイントを表示
				int nowPt = G.Instance.User.St.PvP.EventUser.EventPt;
				int prePt = G.Instance.User.St.PvP.EventUser.RewardEventPt;
				// ランキングポイントを表示
				string getNextMissionText = string.Empty;
				if(G.Instance.User.St.PvP.EventUser.NextMission != null)
				{
					int count = G.Instance.User.St.PvP.EventUser.NextMission.CheckEventPt - G.Instance.User.St.PvP.EventUser.EventPt;
                    getNextMissionText = string.Format("[33ccff]次の報酬まで[ffffff] {0} pt", count);
				}
				
				// After a win, the first line shows RewardEventPt and the second the current
				// EventPt.
				UpdateText (RewardTexts, string.Format ("{0} pt\n{1} pt\n{2}", prePt.ToString (), nowPt.ToString (), getNextMissionText));
			}
		}
		
		private void renderPointReward(GameObject go)
		{
			StartCoroutine(tapOK(PointRewardWindow,true));
			SoundManager.Instance.PlaySE("SE012");
			// Unlike the result windows, the previous window slides out at its own current y.
			MoveToLeft(go,"ResultWindow",go.name,-330,(int)go.transform.localPosition.y,0f,0.4f);
			PointRewardWindow.SetActive(true);
			
			// Only the last key in AchievedMissionKeys is shown, however many missions were
			// achieved.
			var newGotMissionKey = questResult.AchievedMissionKeys.Count - 1;
			var questMission = PvPMissionStructure.Get(questResult.AchievedMissionKeys[newGotMissionKey]);
			RewardObject rewards = questMission.RewardObject;
			
			AssetBundleInfoStructure rewardAb = rewards.GetImageAssetBundleInfo();
			setItemImagePic(rewardAb, PointRewardWindow.transform.FindChild("Contents/MissionBox/Icon/Sprite/sprite").gameObject);
			
			string greetingMessage = string.Format(FormatText.PVP_GET_EVENT_PT_REWARD, questMission.Title, rewards.GetSummary());
			UpdateText(PointRewardWindow.transform.FindChild("Contents/MissionBox/text").gameObject, greetingMessage);
		}
		
		private void renderRankUp(GameObject go)
		{
			StartCoroutine(tapOK(RankUpWindow,true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go,"ResultWindow",go.name,-330,(int)go.transform.localPosition.y,0f,0.4f);
			RankUpWindow.SetActive(true);
			
			UserRankStructure NewRankStr = UserRankStructure.Get(questResult.AchieveRankupKey);
			
			// Both rank names are wrapped in their own colour tags.
			string old_r = string.Format ("[ff2211]{0}[ffffff]", oldRankName);
			string new_r = string.Format ("[6699ff]{0}[ffffff]", NewRankStr.Name);
			
			UpdateText(RankUpWindow.transform.FindChild("Contents/MissionBox/OldLabel").gameObject, old_r);
			UpdateText(RankUpWindow.transform.FindChild("Contents/MissionBox/NewLabel").gameObject, new_r);
		}
		
		/// <summary>
		/// Loads the PvPIndex scene, with the coroutine run on G.Instance rather than on this
		/// component.
		/// </summary>
		private void GoToQuestShow(GameObject go)
		{
			G.Instance.StartCoroutine(ChangeScene("PvPIndex"));
		}
		
		/// <summary>
		/// The loading icon is hidden and the sprite shown only after a non-null texture arrives;
		/// this load also runs on G.Instance.
		/// </summary>
		private void setItemImagePic(AssetBundleInfoStructure abInfo, GameObject go)
		{
			if (abInfo == null) return;
			var loadingIcon = PointRewardWindow.transform.FindChild("Contents/MissionBox/Icon/Loading"); 
			var iconImage = PointRewardWindow.transform.FindChild("Contents/MissionBox/Icon/Sprite"); 
			AssetBundleRequestManager<Texture2D> assetBundleRequestManager = 
				new AssetBundleRequestManager<Texture2D> (abInfo);
			assetBundleRequestManager.SetCallback((Texture2D texture) => {
				if (texture == null) {
					return;
				}
				SetUITexture(go, texture);
				if(loadingIcon != null) loadingIcon.gameObject.SetActive(false);
				if(iconImage != null) iconImage.gameObject.SetActive(true);
			});
			
			G.Instance.StartCoroutine (assetBundleRequestManager.Load (null, false, true));
		}
	}
}
