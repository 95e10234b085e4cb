/*
 * Drives the result screen shown after a raid boss battle. It loads the quest result and reward
 * log from shared storage, fetches the reward from the server when a cleared stage has none yet,
 * preloads textures, then plays the boss win or lose effect and steps through a chain of result
 * windows. Windows advance on tap through NextWindow, which is gated by the nextOK flag that tapOK
 * sets and which calls the next window method by name from the nextFunc queue. Gold bonus,
 * experience gauge and dot animations run as coroutines and tweens that call back into this class
 * by method name. When the queue is empty, reward popups are shown and the scene changes, with the
 * target chosen by NextSceneName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;
using Models;
using C.Object;
using C.Quest.Object;

namespace C
{
	/// <summary>
	/// The base class provides the AfterInit and OnUpdate overrides used here: AfterInit starts the
	/// whole flow, and OnUpdate only drives the level-up dot animations.
	/// </summary>
	public class RaidBossResultController : drataLorSceneBehaviour
	{
		public GameObject ItemPrefab;
		public GameObject BonusParts;
		public GameObject GoldParts;
		public GameObject OverLayBg;
		public GameObject RewardTexts;
		public GameObject ClearStamp;

		private VirticalListViewController listViewController;
		/// <summary>
		/// The three table controllers are looked up in UpdateView under each window's
		/// Contents/ScrollBox/PanelRoot, so they are null before the boss effect has finished.
		/// </summary>
		private TableListViewController IndexListViewController;
		private TableListViewController ItemListViewController;
		private TableListViewController CardListViewController;

		/// <summary>
		/// Sum of the mission bonus steps applied so far, growing by 2 as each stamp finishes;
		/// SetBonusUp reads it as tens of percent.
		/// </summary>
		private int totalGoldBonus;
		/// <summary>
		/// Gold before mission bonuses, worked back from questResult.Gold in SetBonusParam.
		/// </summary>
		private int normalGold;

		/// <summary>
		/// Set by tapOK once a window's tap collider is live and cleared by NextWindow, so a tap
		/// that arrives before the window is ready puts the window back instead of advancing.
		/// </summary>
		private bool nextOK = false;
		
		public GameObject RaidBossMainView;
		public GameObject BossResultEffects;
		public GameObject BossEscapeDelta;
		public GameObject BossLv;
		public GameObject BossName;
		public GameObject BossHpGauge;
		public GameObject BossType;
		public GameObject BossFindUser;
		public GameObject BossImage;
		
		public GameObject BossNormalAttackBtn;
		public GameObject BossBoostAttackBtn;
		public GameObject BossGoMapBtn;
		public GameObject BossCheckLogBtn;
		public GameObject BossHelpBtn;
		
		public GameObject BossNormalBpText;
		public GameObject BossHelperNumText;
		public GameObject BossBpRecoveryTimeText;
		public GameObject BossBpPointParts;
		public GameObject BossBoostAttackRate;
		
		public GameObject RaidMembersView;
		public GameObject go_listObjectRoot;
		
		public GameObject BottomWIndow;
		
		public GameObject ResultIndex;
		public GameObject ResultItem;
		public GameObject ResultCard;
		public GameObject ResultMission;
		public GameObject ResultBossReward;
		public GameObject ResultNextChallenge;
		
		public GameObject Dots;

		public GameObject prefab_attackLogListView;
		public GameObject ResultDeckCardPrefab;
		public GameObject ResultCardPrefab;
		public GameObject ResultItemPrefab;
		public GameObject HelperPrefab;
		
		public User user;
		public RaidBossBattleStructure raidBb;
		public QuestResultLogStructure questResult;
		public ResourceManager resourceManager;
		public RaidBossBattleGetRewardLogStructure rewardLog;
		
		private bool BossDataMakeOK = true;
		
		public GameObject BattleBg;

		/// <summary>
		/// True while level-up dot animations play; OnUpdate only polls lvupUnit while it is set.
		/// </summary>
		private bool isPlaying;
	
		public GameObject TouchEffect;
		
		/// <summary>
		/// Full width of the experience bar as an x scale; every gauge width is this value times a
		/// fraction of experience.
		/// </summary>
		private float maxGaugeWidth = 255;

		/// <summary>
		/// Holds one entry of 2 per cleared mission stamp, consumed one at a time by endpush.
		/// </summary>
		private Queue<int> addBonus = new Queue<int>();
		/// <summary>
		/// Names of window methods invoked with SendMessage, so each string must match a method
		/// name exactly, including renderResulBossReward.
		/// </summary>
		private Queue<string> nextFunc = new Queue<string>();
		/// <summary>
		/// Dot sprites of deck cards that levelled up; they play the attack motion and OnUpdate
		/// drops them once that motion ends.
		/// </summary>
		private List<GameObject> lvupUnit = new List<GameObject>();

		public void assignDebugLog()
		{
		}

		void OnDestroy()
		{
			// The deck key is written back on exit. When the raid flag was not set it is an empty
			// string, and nothing is written.
			if(string.IsNullOrEmpty(currentDeckKey)) return;
			user.St.CurrentDeckKey = currentDeckKey;
			// Uses the same PlayerPrefs key that AfterInit read, so the deck key captured on entry
			// is the one stored on exit.
			PlayerPrefs.SetString("UcardDeckCurrentKey", user.St.CurrentDeckKey);
		}

		/// <summary>
		/// Filled only when the storage flag IsSceneOfRaid is true; OnDestroy writes it back.
		/// </summary>
		private string currentDeckKey = string.Empty;

		public override void AfterInit()
		{
			user = G.Instance.User;
			// The deck key is captured before any early exit below, so OnDestroy can write it back
			// even when the scene is left at once.
			if(G.Instance.Storage.Get<bool>("IsSceneOfRaid", false))
			{
				currentDeckKey = PlayerPrefs.GetString("UcardDeckCurrentKey");
			}
			// With no raid data or the event over, nothing else is set up and the popup leads to
			// the Mypage scene.
			if (user.St.RaidBoss == null || !user.St.RaidBoss.IsEventTime)
			{
				PopupArea.Instance.Show(FormatText.EVENT_FINISH, () =>
				{
					G.Instance.StartCoroutine(this.ChangeScene("Mypage"));
				});
				return;
			}

			this.questResult = G.Instance.Storage.Get("QuestResultStructure") as Models.QuestResultLogStructure;
			this.rewardLog = G.Instance.Storage.Get("RaidBossBattleGetReward") as Models.RaidBossBattleGetRewardLogStructure;
			// With neither log there is nothing to show, so the scene moves on immediately.
			if(questResult == null && this.rewardLog == null)
			{
				StartCoroutine(this.ChangeScene(NextSceneName()));
				return;
			}
			StartCoroutine(this.startProcess());
		}

		/// <summary>
		/// Order matters: the reward log must exist before raidBb is chosen, and textures must be
		/// loaded before UpdateView reads them from resourceManager.
		/// </summary>
		private IEnumerator startProcess()
		{
			this.ShowBackground();
			// A cleared stage earns a reward; when storage held no reward log it is fetched here,
			// so raidBb comes from the reward log whenever one exists.
			if(rewardLog == null && this.questResult.StageClear) {
				yield return StartCoroutine(getBbReward());
			}
			if(rewardLog != null)
			{
				this.raidBb = rewardLog.RaidBb;
			}
			else
			{
				this.raidBb = questResult.RaidBb;
			}
			// With no battle data the popup leads to the next scene and nothing else runs.
			if(this.raidBb == null)
			{
				PopupArea.Instance.Show("処理中に問題が発生しました。", () =>
				{
					G.Instance.StartCoroutine(this.ChangeScene(NextSceneName()));
				});
				yield break;
			}

			resourceManager = new ResourceManager();
			List<AssetBundleInfoStructure> abRequests = this.getResourceAbRequests();
			bool loadEnd = false;
			// getResourceAbRequests always adds the boss image, so this branch is taken; the loop
			// polls each frame until the load callback sets loadEnd.
			if(abRequests.Count > 0)
			{
				StartCoroutine(resourceManager.LoadTexture2D(abRequests, () => loadEnd = true));
				while(!loadEnd)
				{
					yield return null;
				}
			}
			StartCoroutine(UpdateView());
		}

		private IEnumerator getBbReward()
		{
			RaidBossBattleGetReward getRaidBbReward = new RaidBossBattleGetReward();
			// Errors are shown by the callback below instead of by the request itself.
			getRaidBbReward.showErrorPopup = false;
			getRaidBbReward.St.RaidBbKey = this.questResult.RaidBbKey;
			G.Instance.StartCoroutine(
				getRaidBbReward.Process((result) =>
                {
                    if(result)
                    {
                        this.rewardLog = getRaidBbReward.St;
                    }
                    else
                    {
                        PopupArea.Instance.Show(getRaidBbReward.St.Error.Message, () =>
						{
							G.Instance.StartCoroutine(ChangeScene(NextSceneName()));
						});
                     }
                })
			);
			// The coroutine ends only when the success callback sets rewardLog; on failure it
			// keeps waiting while the popup leads to the next scene.
			while(rewardLog == null)
			{
				yield return null;
			}
		}

		private List<AssetBundleInfoStructure> getResourceAbRequests()
		{
			List<AssetBundleInfoStructure> list = new List<AssetBundleInfoStructure>();
			// Deck, gathered card and item images are requested only when a quest result exists,
			// and null entries are skipped.
			if(this.questResult != null)
			{
				UserBattleDeckStructure deck = this.user.St.GetDeck(this.questResult.StageLog.SelectDeckKey);
				foreach(UserCardStructure ucard in deck.Ucards()) 
				{
					if(ucard == null) continue;
					list.Add(ucard.Card.Image140x140AbInfo);
				}
				
				foreach(UserCardStructure ucard in this.getGatherUcardList()) 
				{
					if(ucard == null) continue;
					list.Add(ucard.Card.Image140x140AbInfo);
				}
				
				foreach(ItemStructure item in this.getGatherItemList()) 
				{
					if(item == null) continue;
					list.Add(item.ImageAssetBundleInfo);
				}
			}
			// The boss image is always requested, even with only a reward log, because
			// setTopBossData reads it from resourceManager.
			AssetBundleInfoStructure Bossinfo = raidBb.Boss.RaidImageAssetBundleInfo;
			list.Add(Bossinfo);
			return list;
		}
		
		
		
		/***UpdateView***/
		public IEnumerator UpdateView()
		{
			// The boss effect finishes before the result windows are wired up.
			yield return StartCoroutine(this.UpdateBossView());
			IndexListViewController = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();
			ItemListViewController = ResultItem.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();
			CardListViewController = ResultCard.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<TableListViewController>();

			if(this.questResult != null)
			{
				// Only a cleared stage queues the four later windows, in the order mission, item,
				// card, boss reward; otherwise NextWindow finds the queue empty and goes straight
				// to SceneChangeLoad.
				if(questResult.StageClear)
				{
					nextFunc.Enqueue("renderResultMission");
					nextFunc.Enqueue("renderResultItem");
					nextFunc.Enqueue("renderResultCard");
					nextFunc.Enqueue("renderResulBossReward");
				}
				renderResultIndexContents();
				// On a level up the tap is armed by renderUserLevelUpData on the level-up window
				// instead of on ResultIndex.
				if(this.questResult.UpdateUserLevel >= 1) {
					StartCoroutine(renderUserLevelUpData());
				}else{
					StartCoroutine(tapOK(ResultIndex, true));
				}
			}else{
				StartCoroutine(tapOK(ResultIndex, true));
			}
		}

		private IEnumerator UpdateBossView()
		{
			yield return StartCoroutine(this.UpdateBossStatusView());

			// Cleared: the win effect plays for 2 seconds, then the clear stamp appears and
			// shakes. Lost: the lose effect stays on screen, shrunk to a quarter and moved to a
			// corner position.
			if(this.questResult != null && this.questResult.StageClear)
			{
				GameObject win = this.BossResultEffects.transform.FindChild("win").gameObject;
				win.SetActive(true);
				SoundManager.Instance.PlaySE("SE069");
				yield return new WaitForSeconds(2f);
				win.SetActive(false);
				this.ClearStamp.SetActive(true);
				iTween.ShakePosition(this.ClearStamp, iTween.Hash("z", 1, "amount", Vector3.one * 0.01f));
			}
			else
			{
				this.BossResultEffects.transform.FindChild("lose").gameObject.SetActive(true);
				SoundManager.Instance.PlaySE("SE079");
				yield return new WaitForSeconds(2f);
				this.BossResultEffects.transform.localPosition = new Vector3(-78f, 152f, -10f);
				this.BossResultEffects.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
			}

		}

		private IEnumerator UpdateBossStatusView()
		{
			// Setup UI
			Transform bgImg = null;
			Transform Effect = null;
                

			// Rank defaults to 1, so a missing battle or boss uses the normal background; any
			// other rank uses the rare one.
			int Rank = 1;
			if (raidBb != null)
			{
				RaidBossStructure raidBoss = raidBb.Boss;
				if(raidBoss != null)
				{
					Rank = raidBoss.Rank;
				}
			}

			GameObject bg;
			if(Rank == 1)
			{
				bg = this.RaidBossMainView.transform.FindChild("BackgroundNormal").gameObject;
				bgImg = bg.transform.FindChild("BackgroundNormal");
				Effect = bg.transform.FindChild("Thunder");
			}
			else
			{
				bg = this.RaidBossMainView.transform.FindChild("BackgroundRare").gameObject;
				bgImg = bg.transform.FindChild("BackgroundRare");
				Effect = bg.transform.FindChild("FireEffect01");
			}

			bg.SetActive(true);

			// The chosen background is dimmed to a quarter brightness and its effect object is
			// hidden.
			if (bgImg.GetComponent<UITexture>() != null)
			{
				bgImg.GetComponent<UITexture>().color = new Color(0.25f, 0.25f, 0.25f, 1);
			}
			
			if (Effect != null)
			{
				Effect.gameObject.SetActive(false);
			}
			
			this.setTopBossData();
			
			yield return null;

		}

		private void setTopBossData()
		{
			RaidBossStructure raid_boss = this.raidBb.Boss;
			
			UpdateText(this.BossName, raid_boss.Name);
			UpdateText(this.BossLv, string.Format("LV:[ffff99]{0}", this.raidBb.BossLevel));
			if(this.raidBb.IsFinder(G.Instance.User.St))
			{
				UpdateText(this.BossFindUser, "発見者：[ffff99]自分[ffffff]");
			}
			else
			{
				UpdateText(this.BossFindUser, string.Format("発見者：[ffff99]{0}[ffffff]", this.raidBb.FinderNickname));
			}
			
			UpdateText(this.BossHpGauge.transform.FindChild("LabelBossHp").gameObject,
			           string.Format("{0}/{1}", this.raidBb.BossToughness, this.raidBb.MaxBossToughness));
			// Fraction of toughness left, e.g. 300 of 1200 gives 0.25; with float division a zero
			// maximum yields NaN or infinity instead of throwing.
			this.BossHpGauge.SendMessage("SetValueF", (float)this.raidBb.BossToughness / (float)this.raidBb.MaxBossToughness);

			UISprite sp;

			sp = this.BossType.GetComponent<UISprite>();
			sp.spriteName = raid_boss.BossEnemyCard.Type.IconSpriteName;
			this.BossType.SetActive(true);
			

			/** ボスキャラクター **/
			if (this.BossType.GetComponent<UITexture>() != null)
			{
				this.BossType.GetComponent<UITexture>().color = new Color(1f, 1f, 1f, 1f);
			}
			
			AssetBundleInfoStructure abInfo = raid_boss.RaidImageAssetBundleInfo;
			// Uses the texture loaded in startProcess, so this must run after that load.
			this.SetUITexture(this.BossImage, this.resourceManager.GetTexture(abInfo.Id));
			
			// After a clear the boss image is darkened, the escape label is hidden and the timer
			// text moves down 3 units.
			if(this.questResult != null && this.questResult.StageClear)
			{
				this.BossImage.GetComponent<UITexture>().color = new Color(0.3f, 0.3f, 0.3f);
				
				GameObject bossEscapeDeltaTitle = this.RaidBossMainView.transform.FindChild("RaidBossStatus/FrameParts/LabelBossEscapeDelta").gameObject;
				bossEscapeDeltaTitle.SetActive(false);
				
				Vector3 pos = this.BossEscapeDelta.transform.localPosition;
				this.BossEscapeDelta.transform.localPosition = new Vector3(pos.x, pos.y - 3, pos.z);
			}
			
			// Calls updateBossEscapeDelta by name now and every half second after; nothing in this
			// class cancels it.
			this.InvokeRepeating("updateBossEscapeDelta", 0f, 0.5f);
		}

		public void updateBossEscapeDelta()
		{
			System.TimeSpan time = raidBb.EscapeDelta;
			
			string timeText = string.Empty;
			// With a reward log a fixed label replaces the timer, whatever time is left.
			if(this.rewardLog != null)
			{
				timeText = "討伐";
			}
			else if(time <= System.TimeSpan.Zero)
			{
				timeText = "00:00";
			}
			else if(time.Days > 0)
			{
				timeText = string.Format("{0}日", time.Days);
			}
			else if(time.Hours > 0)
			{
				timeText = string.Format("{0}:{1}", time.Hours.ToString("d2"), time.Minutes.ToString("d2"));
			}
			else
			{
				timeText = string.Format("{0}:{1}", time.Minutes.ToString("d2"), time.Seconds.ToString("d2"));
			}
			
			UpdateText(this.BossEscapeDelta, timeText);
		}

		private void NextWindow(GameObject go)
		{
			// The tapped object is hidden first; if the window is not ready it is shown again, so
			// the tap has no effect.
			go.SetActive(false);
			if(nextOK)
			{
				nextOK = false;
				if(nextFunc.Count > 0)
				{
					// The queued method receives the parent of the tapped object, which it slides
					// away as the previous window.
					GameObject window = go.transform.parent.gameObject;
					string funcName = nextFunc.Dequeue();
					this.gameObject.SendMessage(funcName, window);
				}
				else
				{
					// No windows remain, so the flow moves on to the reward popups or the next
					// scene.
					SceneChangeLoad();
				}
			}else{
				go.SetActive(true);
			}
		}

		private IEnumerator tapOK(GameObject go, bool actv){
			Logger.Log(go.name+"."+actv);
			// The touch effect moves down, the collider is toggled after 0.35 seconds, and only an
			// enabled collider brings the effect back up; nextOK is set either way.
			iTween.MoveTo(TouchEffect,iTween.Hash("y", -260f, "time", 0.15f, "islocal", true));
			yield return new WaitForSeconds(0.35f);
			go.transform.FindChild("BoxCollider").gameObject.SetActive(actv);
			if(actv) iTween.MoveTo(TouchEffect,iTween.Hash("y", -217.5f, "time", 0.15f, "islocal", true));
			nextOK = true;
			yield return null;
		}

		private void SetBonusUp(int UpMag)
		{
			// Worked: UpMag 4 gives coef 1.4, so normalGold 1000 shows 1400 and "(+40%)", as the
			// label appends a literal 0 to the digit. Only the last digit counts, so a value of 12
			// would show +20%.
			int floor = 1;
			floor += UpMag/10;
			UpMag = UpMag % 10;

			float coef = (float)(UpMag + 10)/10;
			int goldValue = (int)(this.normalGold * coef);
			
			GameObject GoldNumObj = this.GoldParts.transform.FindChild("GoldNum").gameObject;			
			UpdateText(GoldNumObj, string.Format("[ffff99]{0}(+{1}0%)", goldValue, UpMag));
			// The scale tween is restarted so the number animates again on each change.
			TweenScale tweenScale = GoldNumObj.GetComponent<TweenScale>();
			if (tweenScale)
			{
				tweenScale.enabled = false;
				tweenScale.Reset();
				tweenScale.enabled = true;
			}

			Logger.Log("this.questResult.Gold:" + this.questResult.Gold + " / this.normalGold:" + this.normalGold);
		}

		private void renderResultIndexContents()
		{
			// An update level of 1 or more means at least one level was gained.
			bool isLvup = (this.questResult.UpdateUserLevel < 1)? false: true;
			GameObject Contents = ResultIndex.transform.FindChild("Contents").gameObject;
			UserBattleDeckStructure deck = this.user.St.GetDeck(this.questResult.StageLog.SelectDeckKey);
			List<UserCardStructure> list = deck.Ucards();
			StartCoroutine(this.SetUserDeckCardList(list, IndexListViewController, isLvup));

			// The gauge is shown when experience was gained, or when neither experience nor level
			// changed; a level gain with no experience gain leaves it hidden.
			if(this.questResult.UpdateUserKeiken > 0 || 
			   (this.questResult.UpdateUserLevel == 0 && this.questResult.UpdateUserKeiken == 0))
			{
				Contents.transform.FindChild("ExperienceGauge").gameObject.SetActive(true);
				
				GameObject currentExp = Contents.transform.FindChild("ExperienceGauge/ExperienceNum").gameObject;
				UpdateText(currentExp, this.questResult.UpdateUserKeiken.ToString());
				
				GameObject nextExp = Contents.transform.FindChild("ExperienceGauge/NextLevel/ExpLabel").gameObject;
				UpdateText(nextExp, G.Instance.User.St.NextKeiken.ToString());
				
				GameObject expGaugeRoot = Contents.transform.FindChild("ExperienceGauge").gameObject;

				float currentExp_Per = 0.0f;
				// The fraction stays 0 for experience outside 1..NextKeiken, so the bar never
				// exceeds maxGaugeWidth.
				if(G.Instance.User.St.CurrentKeiken > 0 && G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken)
				{
					currentExp_Per = (float)G.Instance.User.St.CurrentKeiken/(float)G.Instance.User.St.NextKeiken;
				}

				float fromValue = 0.0f;
				float toValue = 0.0f;
				if(isLvup == false){
					// Worked: NextKeiken 200, CurrentKeiken 150 and 50 gained give 100 held
					// before; the counter runs from 100 down to 50 left and the bar grows from
					// 127.5 to 191.25 of 255.
					int oldKeikenValue = (G.Instance.User.St.CurrentKeiken - this.questResult.UpdateUserKeiken);
					fromValue = G.Instance.User.St.NextKeiken - oldKeikenValue;
					toValue = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;

					if(oldKeikenValue < 0)
					{
						oldKeikenValue = 0;
					}

					GameObject BarObj = expGaugeRoot.transform.FindChild("Bar").gameObject;
					
					Vector3 barpos = BarObj.transform.localScale;
					
					float oldWidth = 0;
					if (oldKeikenValue > 0 && oldKeikenValue <= G.Instance.User.St.NextKeiken) 
					{
						oldWidth = this.maxGaugeWidth * ((float)oldKeikenValue/(float)G.Instance.User.St.NextKeiken);
					}
					
					float newWidth = this.maxGaugeWidth * currentExp_Per;
					
					// Set Old data
					BarObj.transform.localScale = new Vector3(oldWidth, barpos.y, barpos.z);
	
					TweenScale tweenScale = TweenScale.Begin(BarObj, 1.5f, new Vector3(newWidth, barpos.y, barpos.z));
					tweenScale.from = new Vector3(oldWidth, barpos.y, barpos.z);
				}else{

					// User lvup gauge.
					int oldLv = this.user.St.Level - this.questResult.UpdateUserLevel;
					int oldLevelNextKeikenNum = UserLevelTableStructure.GetByLevel(oldLv).Keiken;
					int oldKeikenValue = this.questResult.UpdateUserKeiken - this.user.St.CurrentKeiken;
					int workKeiken = oldLevelNextKeikenNum - oldKeikenValue;
					int subKeiken = workKeiken;

					fromValue = oldLevelNextKeikenNum - subKeiken;
					toValue = 0;
					
					if(workKeiken < 0)
					{
						workKeiken = 0;
					}
					
					GameObject BarObj = expGaugeRoot.transform.FindChild("Bar").gameObject;
					
					Vector3 barpos = BarObj.transform.localScale;
					
					float oldWidth = 0;
					if (workKeiken > 0 && workKeiken <= oldLevelNextKeikenNum) 
					{
						oldWidth = this.maxGaugeWidth * ((float)workKeiken/(float)oldLevelNextKeikenNum);
					}

					// The bar fills completely here; gaugeMovStart redraws it for the new level
					// after the level-up window closes.
					float newWidth = this.maxGaugeWidth;
					
					// Set Old data
					BarObj.transform.localScale = new Vector3(oldWidth, barpos.y, barpos.z);

					TweenScale tweenScale = TweenScale.Begin(BarObj, 1.5f, new Vector3(newWidth, barpos.y, barpos.z));
					tweenScale.from = new Vector3(oldWidth, barpos.y, barpos.z);
				}
				setValueTo(fromValue, toValue);
			}
		}

		/// <summary>
		/// Restarts the gauge for the new level: the bar grows from 0 to Current over Next and the
		/// counter runs from NextKeiken down to what is left.
		/// </summary>
		private void gaugeMovStart()
		{
			GameObject Contents = ResultIndex.transform.FindChild("Contents").gameObject;
			GameObject expGauge = Contents.transform.FindChild("ExperienceGauge").gameObject;
			GameObject core = expGauge.transform.FindChild("Bar").gameObject;
			Vector3 corepos = core.transform.localScale;
			core.transform.localScale = new Vector3(0, corepos.y, corepos.z);
			
			float currentExp_Per = 0.0f;
			if(G.Instance.User.St.CurrentKeiken > 0 && G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken)
			{
				currentExp_Per = (float)G.Instance.User.St.CurrentKeiken/(float)G.Instance.User.St.NextKeiken;
			}
			
			Logger.Log("currentExp:" + currentExp_Per);
			float oldWidth = 0;
			float newWidth = this.maxGaugeWidth * currentExp_Per;
			core.transform.localScale = new Vector3(oldWidth, corepos.y, corepos.z);
			
			TweenScale tweenScale = TweenScale.Begin(core, 1.5f, new Vector3(newWidth, corepos.y, corepos.z));
			tweenScale.from = new Vector3(oldWidth, corepos.y, corepos.z);
			
			float fromValue = G.Instance.User.St.NextKeiken;
			float toValue = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;
			setValueTo(fromValue, toValue);
		}

		private void setValueTo(float from, float to){

			// iTween calls UpdateNextExpValue by name on this object during 1.5 seconds, the same
			// length as the bar tweens.
			iTween.ValueTo(this.gameObject,
                       iTween.Hash("from", from,
									"to", to,
			            "time", 1.5f,
			            "onupdate", "UpdateNextExpValue",
			            "onupdatetarget", this.gameObject));
		}
		
		private void UpdateNextExpValue(float val)
		{
			// Negative values are shown as 0 and the rest are truncated to whole numbers.
			if(val < 0)
			{
				val = 0;
			}
			
			GameObject Contents = ResultIndex.transform.FindChild("Contents").gameObject;
			GameObject currentExp = Contents.transform.FindChild("ExperienceGauge/NextLevel/ExpLabel").gameObject;
			
			UpdateText(currentExp, (int)val);
		}

		/**ResultItem**/
		private void renderResultItem(GameObject go){
			// Each window method shows the bottom window, arms the tap, slides the previous window
			// go off to the left and passes ResultWindow by name together with go's name.
			if(!BottomWIndow.activeSelf) BottomWIndow.SetActive(true);
			StartCoroutine(tapOK(ResultItem, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0.0f, 0.4f);
			ResultItem.SetActive(true);
			
			GameObject Contents = ResultItem.transform.FindChild("Contents").gameObject;
			GameObject emptySprite = Contents.transform.FindChild("Empty").gameObject;
			
			List<Models.ItemStructure> itemList = getGatherItemList();
			// The Empty sprite stays visible when nothing was gathered.
			if(itemList.Count > 0)
			{
				emptySprite.SetActive(false);
				StartCoroutine(this.SetItemList(itemList, ItemListViewController));
			}

		}

		private void ResultWindow(string name)
		{
			// Hides the bottom bar entry whose name matches the window that slid away.
			GameObject uiRoot = GameObject.FindWithTag("UIRoot").gameObject;
			GameObject obj = uiRoot.transform.FindChild("CommonParts/ButtomItems/" + name).gameObject;
			if(obj) obj.SetActive(false);
		}

		/**ResultCard**/
		private void renderResultCard(GameObject go)
		{
			if(!BottomWIndow.activeSelf) BottomWIndow.SetActive(true);
			StartCoroutine(tapOK(ResultCard, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultCard.SetActive(true);
			
			GameObject Contents = ResultCard.transform.FindChild("Contents").gameObject;
			GameObject emptySprite = Contents.transform.FindChild("Empty").gameObject;
			
			// The count includes any null entries from getGatherUcardList, which SetUserCardList
			// skips.
			if(this.getGatherUcardList().Count > 0)
			{
				emptySprite.SetActive(false);
				StartCoroutine(this.SetUserCardList(this.getGatherUcardList(), CardListViewController));
			}
		}

		private void renderResulBossReward(GameObject go)
		{
			if(!BottomWIndow.activeSelf) BottomWIndow.SetActive(true);
			StartCoroutine(tapOK(ResultBossReward, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultBossReward.SetActive(true);
			// Writes the point totals only when a reward log exists.
			this.setBossResultRewards();
		}

		private IEnumerator renderUserLevelUpData()
		{
			int oldLv = user.St.Level - this.questResult.UpdateUserLevel;
			int old_nextkeiken = UserLevelTableStructure.GetByLevel(oldLv).Keiken;
			int subkeiken = this.questResult.UpdateUserKeiken - user.St.CurrentKeiken;

			// The 1.5-second wait equals the length of the gauge tweens started by
			// renderResultIndexContents.
			yield return new WaitForSeconds(1.5f);
			SoundManager.Instance.PlaySE("Jingle005");

			ResultIndex.transform.FindChild("UserLvup").gameObject.SetActive(true);
			
			GameObject levelUpData = ResultIndex.transform.FindChild("UserLvup/LevelupData").gameObject;
			GameObject level = levelUpData.transform.FindChild("LevelupMessage").gameObject;
			GameObject levelUpNum = level.transform.FindChild("LevelupNum").gameObject;
			UpdateText(levelUpNum, string.Format("レベルが[33CCFF] {0}→{1} [ffffff]になった", oldLv, this.user.St.Level));
			
			GameObject levelUpInfo = levelUpData.transform.FindChild("LevelupData").gameObject;
			GameObject physical = levelUpInfo.transform.FindChild("Physical").gameObject;
			GameObject Data = levelUpInfo.transform.FindChild("Data").gameObject;
			
			int lv = G.Instance.User.St.Level;
			oldLv = lv - this.questResult.UpdateUserLevel;
			
			UserLevelTableStructure userLevelTable = UserLevelTableStructure.GetByLevel(lv);
			int qpt = userLevelTable.MaxQuestPt;
			int fnum = userLevelTable.MaxFriendCount;
			int dcost = userLevelTable.DeckPt;
			int subqpt = 0;
			int subfnum = 0;
			int subcost = 0;
			// With oldLv of 0 or below the differences stay 0, so no stat lines are added.
			if(oldLv > 0)
			{
				UserLevelTableStructure userOldLevelTable = UserLevelTableStructure.GetByLevel(oldLv);
				subqpt = qpt - userOldLevelTable.MaxQuestPt;
				subfnum = fnum - userOldLevelTable.MaxFriendCount;
				subcost = dcost - userOldLevelTable.DeckPt;
			}
			
			Vector3 pos = physical.transform.localPosition;
			string text = string.Empty;
			// Only stats that rose since the old level get a line, each showing the new maximum
			// from the level table.
			if(subqpt > 0)
			{
				text += string.Format(FormatText.QUEST_RESULT_UP_QUEST_PT, qpt);
			}
			if(subfnum > 0)
			{
				if(text.Length > 0) text += "\n";
				text += string.Format(FormatText.QUEST_RESULT_UP_FRIEND_MAX_NUM, fnum);
			}
			if(subcost > 0)
			{
				if(text.Length > 0) text += "\n";
				text += string.Format(FormatText.QUEST_RESULT_UP_COST_MAX_NUM, dcost);
			}
			// With no stat gains, the message label moves down to y -95 and Data keeps its text.
			if(subqpt < 1 && subfnum < 1 && subcost < 1)
			{
				GameObject LabelMessage = levelUpInfo.transform.FindChild("LabelMessage").gameObject;
				pos = LabelMessage.transform.localPosition;
				pos.y = -95;
				LabelMessage.transform.localPosition = pos;
			}else{
				UpdateText(Data, text);
			}

			GameObject lvup = ResultIndex.transform.FindChild("UserLvup").gameObject;
			// Arms the level-up window; closing it through CloseLevelUpWindow later re-arms the
			// ResultIndex collider.
			StartCoroutine(tapOK(lvup, true));
			
			yield return null;
		}

		private List<UserCardStructure> getGatherUcardList()
		{
			List<UserCardStructure> list = new List<UserCardStructure>();
			// Every id is looked up and its result added as returned, so the list can hold nulls.
			foreach(string key in this.questResult.UcardIds)
			{
				UserCardStructure ucard = user.St.GetUcard(key);
				list.Add(ucard);
			}
			return list;
		}

		private List<ItemStructure> getGatherItemList()
		{
			List<ItemStructure> list = new List<ItemStructure>();
			// Ids with no item are skipped and repeats are dropped, e.g. ids a, b, a give items a
			// and b.
			foreach(string itemId in this.questResult.ItemIds)
			{
				ItemStructure item = ItemStructure.Get(itemId);
				if(item == null) continue;
				int equalIndex = list.FindIndex((x) => x.Id == itemId);
				if(equalIndex != -1) continue;
				list.Add(item);
			}

			return list;
		}

		/***ResultItemの取得データ表示***/
		public IEnumerator SetItemList(List<ItemStructure> items, TableListViewController listViewController)
		{
			yield return null;
			for(int i = 0; i < items.Count; ++i)
			{
				ItemStructure item = items[i];
				if(item == null) continue;
				GameObject go = GetInstantiate(this.ItemPrefab);
				ResultItemObject itemObject = go.GetComponent<ResultItemObject>();
				int position = listViewController.AddListGameObject(go);
				itemObject.Init(item, this.resourceManager);
				itemObject.SetPosition(position, listViewController);
				// The amount gathered is the count of matching ids in the raw list, so item a
				// above shows 2.
				itemObject.GetItemNum = this.questResult.ItemIds.FindAll((x) => x == item.Id).Count;
				itemObject.UpdateView();
				itemObject.Open();
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			SoundManager.Instance.PlaySE("SE029");
		}
		/***ResultCardの取得データ表示***/
		public IEnumerator SetUserCardList(List<UserCardStructure> ucards, TableListViewController listViewController)
		{
			bool newGetFlag = false;
			for(int i = 0; i < ucards.Count; ++i) 
			{
				UserCardStructure ucard = ucards[i];
				if(ucard == null) continue;
				GameObject go = GetInstantiate(this.ResultCardPrefab);
				go.transform.FindChild("NewImg").gameObject.SetActive(false);
				ResultUnitObject uo = go.GetComponent<ResultUnitObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, this.resourceManager);
				uo.SetPosition(position, listViewController);
				uo.UpdateView();
				// Cards whose id is in NewUcardIds get the new mark; the sound plays once after
				// all cards when any were new.
				if(checkNewCard(ucard) == true){
					uo.newGetUnit();
					newGetFlag = true;
				}
				yield return null;
			}
			if(newGetFlag)
			{
				yield return new WaitForSeconds(0.5f);
				SoundManager.Instance.PlaySE("SE026");
			}
		}

		private bool checkNewCard(UserCardStructure ucard)
		{
			bool flag = false;
			if(this.questResult.NewUcardIds.IndexOf(ucard.Id) > -1){
				flag = true;
			}
			return flag;
		}

		/***セットアップしたデッキの表示***/
		public IEnumerator SetUserDeckCardList(List<UserCardStructure> ucards, TableListViewController listViewController, bool lvup)
		{
			yield return null;
			int index = 0;
			int count = 0;
			// The non-null cards are counted first, because the row is centered on that count.
			for(int i = 0; i < ucards.Count; ++i)
			{
				if(ucards[i] == null) continue;
				count++;
			}
			yield return null;
			
			// Cards are 64 apart and centered: 5 cards give startPos -128 and x positions -128,
			// -64, 0, 64, 128.
			float startPos = (count - 1) * -32;
			
			for(int i = 0; i < ucards.Count; ++i) 
			{
				UserCardStructure ucard = ucards[i];
				if(ucard == null) continue;
				GameObject go = GetInstantiate(this.ResultDeckCardPrefab);
				ResultDeckCardObject uo = go.GetComponent<ResultDeckCardObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, this.resourceManager);
				// Per-card update data comes from the quest result, or from the reward log when
				// there is no quest result; cards without an entry keep their initial view.
				if(this.questResult != null)
				{
					if(this.questResult.UpdateUcardData.ContainsKey(ucard.Id)) 
					{
						uo.SetQuestResultLog(this.questResult.UpdateUcardData[ucard.Id]);
					}
				}
				else if(rewardLog != null) 
				{
					if(this.rewardLog.UpdateUcardData.ContainsKey(ucard.Id))
					{
						uo.SetQuestResultLog(this.rewardLog.UpdateUcardData[ucard.Id]);
					}
				}
				yield return null;
				uo.SetPosition(position, listViewController);
				
				// Reset loading Spinner.
				go.transform.FindChild("CardImage/Loading").gameObject.SetActive(false);
				
				// index counts only placed cards, so Dots needs at least one child per non-null
				// card; the dot and the card get the same x.
				Transform part = this.Dots.transform.GetChild(index);
				GameObject dots = part.transform.FindChild("Base/sprite").gameObject;
				StartCoroutine(this.loadImage(dots, ucard));
				
				Vector3 pos = part.transform.localPosition;
				pos.x = startPos + (index * 64);
				part.transform.localPosition = pos;	
				
				pos.y = go.transform.localPosition.y;
				pos.z = go.transform.localPosition.z;
				
				go.transform.localPosition = pos;
				index++;
				yield return null;
			}
			// With a level up, DeckCardUpdateView waits until the level-up window closes and
			// hideLevelUpWindow calls it.
			if(lvup == false)
			{
				this.DeckCardUpdateView();
			}
		}

		private IEnumerator LvUpSe()
		{
			// After a second, every levelled-up dot plays the attack motion once, and isPlaying
			// lets OnUpdate return each to its wait loop.
			yield return new WaitForSeconds(1f);
			SoundManager.Instance.PlaySE("SE025");
			for(int i=0; i<this.lvupUnit.Count; i++)
			{
				this.changeMotion(this.lvupUnit[i], "attack", false);
			}
			this.isPlaying = true;
		}

		private void DeckCardUpdateView()
		{
			Transform parent = this.ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot");
			int nums = parent.childCount;
			bool isSe = false;
			// The dot for a card is taken by the same child index, which relies on PanelRoot
			// children and Dots children being in the same order.
			for(int num = 0 ; nums > num ; num++ )
			{
				GameObject tgt = parent.GetChild(num).gameObject;
				ResultDeckCardObject cardObj = tgt.GetComponent<ResultDeckCardObject>();
				if(cardObj)
				{
					if(cardObj.renderLvUpGauge())
					{
						if(this.Dots.transform.childCount > num)
						{
							Transform part = this.Dots.transform.GetChild(num);
							GameObject dot = part.transform.FindChild("Base/sprite").gameObject;
							this.lvupUnit.Add(dot);
						}
						isSe = true;
					}
				}
			}
			if(isSe)
			{
				StartCoroutine(this.LvUpSe());
			}
		}

		/***Dotsのレベルアップ演出***/
		public void CloseLevelUpWindow()
		{
			SoundManager.Instance.PlaySE("SE010");
			
			GameObject lvup = ResultIndex.transform.FindChild("UserLvup").gameObject;
			GameObject window = lvup.transform.FindChild("LevelupData").gameObject;
			GameObject effects = lvup.transform.FindChild("Effects").gameObject;
			
			Vector3 scale = lvup.transform.localScale;
			scale.x *= 1.2f;
			scale.y *= 1.2f;
			// On completion iTween calls hideLevelUpWindow by name on this object.
			iTween.ScaleTo(lvup, iTween.Hash("scale", scale, "time", 0.5f, "oncomplete", "hideLevelUpWindow", "oncompletetarget", this.gameObject));
			
			TweenAlpha.Begin(lvup, 0.4f, 0f).from = 1f;
			TweenAlpha.Begin(window, 0.4f, 0f).from = 1f;
			effects.SetActive(false);
			// The level-up collider is disabled so the window cannot be tapped again while it
			// fades.
			lvup.transform.FindChild("BoxCollider").gameObject.SetActive(false);
		}

		public void hideLevelUpWindow(){

			// Order: restart the gauge for the new level, play the deck level-ups, then arm
			// ResultIndex so taps can advance.
			gaugeMovStart();
			this.DeckCardUpdateView();
			this.ResultIndex.transform.FindChild("BoxCollider").gameObject.SetActive(true);
		}

		public void endResult(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE012");
			// Disabling the button message keeps a second tap from sending again.
			UIButtonMessage msg = go.GetComponent<UIButtonMessage>();
			if (msg)
			{
				msg.enabled = false;
			}
		}

		public IEnumerator GoNextScene()
		{
			G.Instance.Storage.Remove("QuestSelectedHeler");
			G.Instance.Storage.Remove("QuestSelectedQuest");
			// NextSceneName runs first and, without a reward log, also stores raidBb for the boss
			// view scene.
			string nextScene = NextSceneName();
			
			if(this.questResult != null)
			{
				// The first clear of a raid with an end story plays that story, passing through
				// the newcomer card scene first when new cards were gained; the storage keys tell
				// those scenes where to go next.
				if(!string.IsNullOrEmpty(this.user.St.RaidBoss.EndStoryId) && this.questResult.StageLog.IsRaidFirstClear && this.questResult.StageClear)
				{
					if(questResult.NewUcardIds.Count > 0)
					{
						this.removeNotNewCards();
						G.Instance.Storage.Set("NewCommerNextSceneName", "Story");
						G.Instance.Storage.Set("NewCommerGachaLog", this.questResult.CardGetLog);
						G.Instance.Storage.Set("StoryNextScene", nextScene);
						G.Instance.Storage.Set("StoryCurrentSelectId", this.user.St.RaidBoss.EndStoryId);
						yield return StartCoroutine(this.ChangeScene("Newcomer", "default"));
					}
					else
					{
						G.Instance.Storage.Set("StoryNextScene", nextScene);
						G.Instance.Storage.Set("StoryCurrentSelectId", this.user.St.RaidBoss.EndStoryId);
						yield return StartCoroutine(this.ChangeScene("Story", "default"));
					}
				}
				else if(questResult.NewUcardIds.Count > 0)
				{
					this.removeNotNewCards();
					G.Instance.Storage.Set("NewCommerNextSceneName", nextScene);
					G.Instance.Storage.Set("NewCommerGachaLog", this.questResult.CardGetLog);
					yield return StartCoroutine(this.ChangeScene("Newcomer", "default"));
				}
				else
				{
					yield return StartCoroutine(this.ChangeScene(nextScene, "default"));
				}
			}
			else
				yield return StartCoroutine(this.ChangeScene(nextScene, "default"));
		}

		private void removeNotNewCards()
		{
			if(this.questResult.CardGetLog != null)
			{
				// Walks three parallel lists and removes entries not flagged new; after a removal
				// i steps back, so the entry that moved into the same index is checked. Flags
				// true, false, false, true keep entries 0 and 3.
				for(int i=0; i < this.questResult.CardGetLog.CardKeys.Count;)
				{
					if(this.questResult.CardGetLog.NewCardFlgs[i] == false)
					{
						this.questResult.CardGetLog.NewCardFlgs.RemoveAt(i);
						this.questResult.CardGetLog.CardKeys.RemoveAt(i);
						this.questResult.CardGetLog.UcardKeys.RemoveAt(i);
						i--;
					}
					i++;
					Logger.Log(i);
				}
			}
		} 

		private IEnumerator loadImage(GameObject cardImage, UserCardStructure ucard)
		{
			CardStructure ucardCard = ucard.Card;
			AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
			// Without dot image info nothing is loaded; the coroutine returns after one frame and
			// does not wait for the load.
			if (abInfo != null)
			{
				AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
				abRequest.SetCallback((Material material) => {
					if(material != null)
					{
						// Starts the wait animation at 5 frames per second, moves the parent by
						// the card's center offsets and scales it by UnitMagnification.
						this.SetUISpriteAnimation(cardImage, material, abInfo, 5, "wait");
						Vector3 pos = cardImage.transform.parent.localPosition;
						pos.x = ucardCard.MoveSetting.CenterPositionX;
						pos.y = ucardCard.MoveSetting.CenterPositionY; 
						cardImage.transform.parent.localPosition += pos;
						
						cardImage.transform.parent.localScale = new Vector3(
							(float)ucardCard.MoveSetting.UnitMagnification,
							(float)ucardCard.MoveSetting.UnitMagnification,
							1.0f
						);
					}
				});
				
				StartCoroutine(abRequest.Load());
			}
			yield return null;
		}

		private void changeMotion(GameObject go, string type, bool isloop)
		{
			UISpriteAnimation anime = go.GetComponent<UISpriteAnimation>();
			if(anime)
			{
				anime.loop = isloop;
				anime.namePrefix = type;
				// The attack motion runs at 10 frames per second, any other motion at 5.
				if(type != "attack")
				{
					anime.framesPerSecond = 5;
				}
				else
				{
					anime.framesPerSecond = 10;
				}
				anime.Reset();
			}
		}

		public void SceneChangeLoad()
		{
			// Stops OnUpdate polling and slides the dots off to the left while the next step
			// starts.
			this.isPlaying = false;
			StartCoroutine(outPTDot());
			// Without a reward log the flow goes straight on; otherwise the reward popups come
			// first and end in GoNextScene.
			if(rewardLog == null)
			{
				StartCoroutine(this.GoNextScene());
			}
			else
			{
				this.ShowGetRandomReward();
			}
		}

		/// <summary>
		/// Same path as above; the GameObject argument is ignored.
		/// </summary>
		public void SceneChangeLoad(GameObject go)
		{
			SceneChangeLoad();
		}

		public void ShowGetRandomReward()
		{
			// Only the first random reward is shown; after its popup closes, the event point
			// reward follows half a second later.
			if(rewardLog == null || rewardLog.RandomRewards.Count == 0)
			{
				this.ShowGetEventPtReward();
				return;
			}

			RewardObject reward = rewardLog.RandomRewards[0].ToRewardObject();
			AssetBundleInfoStructure imageAbInfo = reward.GetImageAssetBundleInfo();
			string message = string.Format(FormatText.RAID_GET_RANDOM_REWARD, raidBb.Boss.Name, raidBb.BossLevel, reward.GetSummary());
			PopupArea.Instance.ShowPicG(imageAbInfo, message, () => {
				G.Instance.StartCoroutine(SetTimeout(() => this.ShowGetEventPtReward(), 0.5f));
			});
		}

		public void ShowGetEventPtReward()
		{
			if(rewardLog == null || rewardLog.AchivedMissionKeys.Count == 0)
			{
				StartCoroutine(this.GoNextScene());
				return;
			}

			// Only the last achieved mission is shown, with a note on retrieved coins when there
			// were any.
			int index = rewardLog.AchivedMissionKeys.Count - 1;
			MissionStructure mission =  MissionStructure.Get(rewardLog.AchivedMissionKeys[index]);
			RewardObject reward = mission.RewardObject;
			AssetBundleInfoStructure imageAbInfo = reward.GetImageAssetBundleInfo();
			string message = string.Format(FormatText.RAID_GET_EVENT_PT_REWARD, mission.Title, reward.GetSummary());
			if(rewardLog.RetrievedCoin > 0)
			{
				message += string.Format(FormatText.RETRIEVE_COIN_FROM_PRESENT, rewardLog.RetrievedCoin);
			}
			PopupArea.Instance.ShowPicG(imageAbInfo, message, () => {
				G.Instance.StartCoroutine(GoNextScene());
			});
		}

		// MVエフェクト
		private void inPTDot(GameObject go)
		{
			// Slides the dot in from 340 units to the right over 1.5 seconds after a 0.5-second
			// delay, then dotMoveOK switches it to the looping wait motion.
			float pos = go.transform.localPosition.x + 340;
			iTween.MoveFrom(go,iTween.Hash("delay",0.5f, "islocal", true, "x", pos, "time", 1.5f, "oncompletetarget", this.gameObject, "oncomplete", "dotMoveOK", "oncompleteparams", go));
		}

		private void dotMoveOK(GameObject go){
			changeMotion(go, "wait", true);
		}

		// MVエフェクト
		private IEnumerator outPTDot()
		{
			// Each dot slides 320 units left over 0.5 seconds, one frame apart.
			for(int i = 0; i < Dots.transform.childCount; i ++)
			{
				GameObject tgt = Dots.transform.GetChild(i).gameObject;
				yield return new WaitForEndOfFrame();
				float movePos = tgt.transform.localPosition.x - 320;
				iTween.MoveTo(tgt, iTween.Hash("islocal", true, "x", movePos, "time", 0.5f));
				yield return null;
			}
			yield return null;
		}

		public override void OnUpdate()
		{
			// Each frame, dots whose attack motion has stopped are switched to the looping wait
			// motion and removed; dots with no animation are dropped too.
			if(isPlaying==true){
				if(this.lvupUnit.Count > 0){
					int i = 0;
					List<int> removeList = new List<int>();
					for(int ii = 0; ii < this.lvupUnit.Count; ii++)
					{
						UISpriteAnimation aniCom = this.lvupUnit[ii].GetComponent<UISpriteAnimation>();
						if(aniCom == null)
						{
							removeList.Add(ii);
						}
						else if(this.lvupUnit[ii].GetComponent<UISpriteAnimation>().isPlaying == false)
						{
							UISpriteAnimation anime = this.lvupUnit[ii].GetComponent<UISpriteAnimation>();
							anime.loop = true;
							anime.namePrefix = "wait";
							anime.framesPerSecond = 5;
							anime.Reset();
							removeList.Add(ii);
						}
					}
					if(removeList.Count > 0)
					{
						// Removal runs from the highest collected index down, so the earlier
						// indexes stay valid.
						i = removeList.Count;
						while(i > 0)
						{
							this.lvupUnit.RemoveAt(removeList[i-1]);
							i--;
						}
					}
				}else{	
					// Every dot is back to wait, so polling stops.
					isPlaying = false;
				}
			}
		}

		private void renderResultMission(GameObject go)
		{
			if(!BottomWIndow.activeSelf) BottomWIndow.SetActive(true);
			// Bonus labels are set before the stamps play, because endpush builds on normalGold.
			this.SetBonusParam();
			StartCoroutine(tapOK(ResultMission, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultMission.SetActive(true);
			StartCoroutine(this.SetUpStamp());
		}

		private IEnumerator SetUpStamp()
		{
			Transform MissionBox = this.ResultMission.transform.FindChild("Contents/MissionBox");

			this.setStampImage(MissionBox.FindChild("MissionParts1/Stamp").gameObject, this.questResult.ClearBlockedRateMission);
			this.setStampImage(MissionBox.FindChild("MissionParts2/Stamp").gameObject, this.questResult.ClearAllAliveMission);
			this.setStampImage(MissionBox.FindChild("MissionParts3/Stamp").gameObject, this.questResult.ClearFinishLskillMission);

			// A cleared first mission waits 0.35 seconds before its push; after each push, a
			// cleared mission adds a 0.2-second wait and a failed one adds none.
			float delay = 0;

			if(this.questResult.ClearBlockedRateMission)
			{
				yield return new WaitForSeconds(0.35f);
			}
			delay = this.PushStamp(MissionBox.FindChild("MissionParts1/Stamp").gameObject, this.questResult.ClearBlockedRateMission, delay);
			yield return new WaitForSeconds(delay);
			delay = this.PushStamp(MissionBox.FindChild("MissionParts2/Stamp").gameObject, this.questResult.ClearAllAliveMission, delay);
			yield return new WaitForSeconds(delay);
			delay = this.PushStamp(MissionBox.FindChild("MissionParts3/Stamp").gameObject, this.questResult.ClearFinishLskillMission, delay);

			yield return null;

		}

		private void setStampImage(GameObject stmp, bool Success)
		{
			// Cleared missions get the dark stamp, failed ones the grayed stamp at full
			// brightness.
			if(Success)
			{
				UISprite stmpImage = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				stmpImage.color = new Color(0f, 0f, 0f, 0.7f);
				stmpImage.spriteName = "mission_stamp";
			}
			else
			{
				UISprite stmpImage = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				stmpImage.color = new Color(1f, 1f, 1f, 1f);
				stmpImage.spriteName = "mission_stamp_grayout";
			}
		}

		private float PushStamp(GameObject stmp, bool Success, float delay)
		{
			if(Success)
			{
				stmp.transform.FindChild("Stamp_push").gameObject.SetActive(true);
				delay = 0.2f;
				// Each pushed stamp queues a 20 percent bonus step for endpush.
				addBonus.Enqueue(2);
			}else{
				delay = 0.0f;
			}
			return delay;
		}

		public void endpush()
		{
			SoundManager.Instance.PlaySE("SE068");
			// Adds one queued step, or nothing when the queue is empty, and redraws the gold:
			// after all three stamps the total is 6 and the shown gold is 1.6 times normalGold.
			if(addBonus.Count > 0)
			{
				totalGoldBonus += addBonus.Dequeue();
			}
			this.SetBonusUp(totalGoldBonus);	
		}

		private void SetBonusParam()
		{
			// Each cleared mission adds 2, for a total of 0 to 6.
			int batteryBonus = (this.questResult.ClearBlockedRateMission)?2:0;
			batteryBonus += (this.questResult.ClearAllAliveMission)?2:0;
			batteryBonus += (this.questResult.ClearFinishLskillMission)?2:0;
			
			// Worked: Gold 1600 with all three missions gives coef 1.6 and normalGold 1000. With
			// Gold of 0, normalGold keeps its previous value, which is 0 at start.
			if(this.questResult.Gold > 0)
			{
				float coef = (float)(10 + batteryBonus)/10;
				this.normalGold = (int)((float)this.questResult.Gold / coef);
			}
			
			GameObject GoldNumObj = this.BonusParts.transform.FindChild("GoldNum").gameObject;			
			// The bonus label shows the full gold, highlighted when any bonus applies; the gold
			// label starts at the base amount at +0% and endpush raises it.
			UpdateText(GoldNumObj, string.Format("{0}{1}", (batteryBonus > 0)? "[ffff99]":string.Empty, this.questResult.Gold));
			
			GoldNumObj = this.GoldParts.transform.FindChild("GoldNum").gameObject;			
			UpdateText(GoldNumObj, string.Format("{0}(+0%)", (batteryBonus > 0)? this.normalGold : this.questResult.Gold));
		}

		public void ShowBackground()
		{
			// The stage background is loaded only for a quest result tied to a raid battle whose
			// quest is known; with no background info nothing is shown.
			if(this.user.St.RaidBoss != null && this.questResult != null && !string.IsNullOrEmpty(this.questResult.StageLog.RaidBbKey))
			{
				RaidBossBattleStructure raidBattle = this.user.St.RaidBoss.GetRaidBb(this.questResult.StageLog.RaidBbKey);
				if(raidBattle != null && raidBattle.Quest != null)
				{
					StageStructure stage = raidBattle.Quest.GetStageByIndex(this.questResult.StageLog.StageIndex);
					AssetBundleInfoStructure bgImageAbInfo = stage.BgImageAbInfo;
					if(bgImageAbInfo == null)
					{
						return;
					}
					AssetBundleRequestManager<Texture2D> abRequest = new AssetBundleRequestManager<Texture2D>(bgImageAbInfo);
					abRequest.SetCallback((Texture2D texture) => {
						if(texture == null) {
							return;
						}
						this.BattleBg.SetActive(true);
						this.SetUITexture(this.BattleBg, texture);
						Transform tf = this.BattleBg.transform;
						// The loaded texture is scaled to 320 by 244 and set back at z 100.
						tf.localScale = new Vector3(320f, 244f, 1f);
						tf.localPosition = new Vector3(0, -150, (float)100);
						
					});
					StartCoroutine(abRequest.Load());
					Logger.Log("(・∀・)");
				}
				Logger.Log("(';')");
			}
			Logger.Log("(^ρ^)");
		}

		private void setBossResultRewards()
		{
			if(this.rewardLog == null)
			{
				return;
			}
			
			// Shows gacha points, event points gained, total event points and the points still
			// needed for the next mission, e.g. 5000 needed with 4200 held gives 800.
			int eventPt = this.user.St.RaidBoss.EventUser.EventPt;
			int activeEventPt = this.rewardLog.TotalEventPt;
			int gachaPt = this.rewardLog.TotalGachaPt;
			int retrieveCoin = 0;
			
			string nextMissionSummary = string.Empty;
			if(user.St.RaidBoss.EventUser.NextMission != null)
			{
				int nextMissionPt = user.St.RaidBoss.EventUser.NextMission.CheckEventPt - user.St.RaidBoss.EventUser.EventPt;
				nextMissionSummary = string.Format("[33ccff]次の報酬まで[ffffff] {0} pt", nextMissionPt);
			}
			
			UpdateText(this.RewardTexts, string.Format("{0} pt\n\n{1} pt\n{2} pt\n{3}", 
			                                           gachaPt.ToString(), activeEventPt.ToString(), eventPt.ToString(), nextMissionSummary));
		}

		private string NextSceneName()
		{
			string nextSceneName = "QuestIndex";
			// No reward log leads back to the boss view, with raidBb stored for it; with a reward
			// log, any found boss, rescue request or rewardable battle leads to the raid list, and
			// otherwise the quest index is used.
			if(this.rewardLog == null)
			{
				G.Instance.Storage.Set("SelectedRaidBossBattle", raidBb);
				nextSceneName = "RaidBossShow";
			}
			else if(user.St.RaidBoss.FindBb != null
					|| user.St.RaidBoss.RescueRequestBbList.Count > 0
			        || user.St.RaidBoss.RewardableBbList.Count > 0)
			{
				nextSceneName = "RaidBossList";
			}
			return nextSceneName;
		}
	}
}
