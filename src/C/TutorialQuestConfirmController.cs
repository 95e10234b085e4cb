/*
 * Builds the tutorial quest confirmation screen and starts the quest from it. AfterInit reads the
 * user, the selected quest and helper from shared storage, picks a deck, lays out the first deck's
 * five unit slots and both leader-skill panels, then fills the header. onClickBtnSubmit checks
 * quest points and either shows a popup or runs StartQuest. StartQuest rereads quest, helper and
 * deck from storage, sends the start request, plays the departure gauge animation for four seconds
 * and changes scene. Dot images load asynchronously and are positioned in a callback once the
 * material arrives.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Models;
using Utility;
using Utility.Server;
using C.TutorialV2;

namespace C
{
	public class TutorialQuestConfirmController : drataLorSceneBehaviour
	{
		public GameObject UIPager;
		public GameObject UiGrid;
		public GameObject BtnSubmit;
		public GameObject FlickMenuGo;
		public GameObject UIInner;
		public GameObject myMagiaBreakPanel;
		public GameObject friendMagiaBreakPanel;
		public GameObject WaitGaugePop;
		public GameObject UseStamina;
		public GameObject StatusWindow;
		public GameObject QuestName;
		public GameObject TouchGuard;

		public User user;
		private List<UserBattleDeckStructure> allDecks;
		private CachedUserStructure friend;
		private QuestStructure quest;

		/// <summary>
		/// Holds leader cards per party; only slot 0 is written here, by setDecks, and it feeds the
		/// own-party leader-skill panel.
		/// </summary>
		private UserCardStructure[] LeaderUcards = new UserCardStructure[4];
		
		public UserBattleDeckStructure deck;
		public GameObject DeckItemPrefab;
		public GameObject QuestDeckPrefab;
		public GameObject UnitObject;
		private bool FhelperFlag = false;
		
		public C.Object.TableListViewController listViewController;
		public GameObject subTutorialObj;

		/// <summary>
		/// Both this and updateDeck read and write the same storage key, so only one of them holds
		/// a value at a time and the other getter returns null through the as cast.
		/// </summary>
		UpdateDeckItem updateDeckItem {
			get {return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeckItem;}
			set {Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);}
		}
		
		UpdateDeck updateDeck {
			get {return Singleton<G>.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck;}
			set {Singleton<G>.Instance.Storage.Set("SceneChangeDefferedApi", value);}
		}
		
		private void initUpdateTargetRef()
		{
			return;
		}

		public override void AfterInit()
		{
			user = Singleton<G>.Instance.User;
			listViewController = UIInner.GetComponent<C.Object.TableListViewController>();
			friend = Singleton<G>.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			quest = Singleton<G>.Instance.Storage.Get("QuestSelectedQuest") as QuestStructure;
			allDecks = user.St.GetAllDecks();
			// A SelectedDeckIndex above -1 picks that entry of allDecks; otherwise, or with no
			// stored UpdateDeck, the user's current deck is used.
			if (updateDeck != null)
				deck = updateDeck.SelectedDeckIndex > -1 ? allDecks[updateDeck.SelectedDeckIndex] : user.St.GetCurrentDeck(false);
			else
				deck = user.St.GetCurrentDeck(false);

			// setDecks runs before UpdateView, so the unit layout exists before the header is
			// filled.
			setDecks();
			initUpdateTargetRef();
			UpdateView();
			
			// Reset after referring
			if (updateDeck != null) updateDeck.RedirectScene = string.Empty;
		}

		public override void OnUpdate()
		{
			if (deck == null) return;
			detectCurrentDeck();
		}

		public void UpdateView()
		{
			updateHeaderView();
		}
		
		private void initFlickMenu()
		{
			return;
		}
		
		private void detectCurrentDeck()
		{
			return;
		}

		private void updateHeaderView()
		{
			// The area line shows the quest's own area name; without an area it falls back to the
			// world name of the current main quest's area, and stays unchanged if neither exists.
			GameObject LocalNameStrGo = QuestName.transform.FindChild("local").gameObject;
			GameObject QuestName_Go = QuestName.transform.FindChild("Name").gameObject;
			UpdateText(QuestName_Go, quest.Name);
			AreaStructure area = quest.Area;
			if (area != null) {
				UpdateText(LocalNameStrGo, area.Name);
			} else {
				QuestStructure mainQuest = user.St.GetCurrentMainQuest();
				if (mainQuest != null) {
					AreaStructure mainQuestArea = mainQuest.Area;
					if (mainQuestArea != null) {
						UpdateText(LocalNameStrGo, mainQuestArea.World.Name);
					}
				}
			}
			
			GameObject StaminaValGo = UseStamina.transform.FindChild("value").gameObject;
			// Shows the cost as a negative, e.g. a QuestPt of 10 gives "-10".
			UpdateText(StaminaValGo, string.Format("-{0}", quest.QuestPt));
			
			C.Quest.PageObject.MinStatusWindowObject StatusInfo = StatusWindow.GetComponent<C.Quest.PageObject.MinStatusWindowObject>();
			StatusInfo.Init(user.St);
			StatusInfo.UpdateView();
		}
		
		// UIのデッキ配置
		public void setDecks()
		{
			Transform DecksTransform = UiGrid.transform;
			GameObject myMagiaBreakParties = myMagiaBreakPanel.transform.FindChild("Magiabreak/party_no").gameObject;
			UILabel MagiaBreakPartyLabel = myMagiaBreakParties.GetComponent<UILabel>();
			
			// update tutorial.
			MagiaBreakPartyLabel.text = "パーティ1";
			
			Vector3 pos = new Vector3(                                            0,                                         0, 0f);
			Vector3 scale = new Vector3(                                          1f,                                        1f, 1f);
			int n = 0;
			// The layout always uses the first deck, whatever deck was chosen in AfterInit.
			UserBattleDeckStructure tutorialDeck = allDecks[0];
			Transform partyTransform = DecksTransform.GetChild(0);
			Vector3 position = new Vector3(0f, 0f, 0f);
			partyTransform.localPosition = position;
			GameObject go;
			int index = 0;
			LeaderUcards [index] = null;
			// how can you add unit to the party.
			for (int k = 0; k < 5; k++) {
				go = GetInstantiate(UnitObject);

				if (tutorialDeck.IsPositioned(k)) {
					go.SetActive(true);
					go.transform.parent = partyTransform;
					go.transform.localPosition = pos;
					go.transform.localScale = scale;
					UserCardStructure card = tutorialDeck.GetUcardByPosKey(k);
					bool IsLeader = tutorialDeck.IsLeaderUcard(card);
					index = UnitSetting(index, go, card, IsLeader);
					if (IsLeader) LeaderUcards[0] = card;
				} else {
					go.SetActive(true);
					go.transform.parent = partyTransform;
					go.transform.localPosition = pos;
					go.transform.localScale = scale;
					// HP、Level、ドットをグレーアウト表示
					index = UnitSetting(index, go, null, false);
					// Children whose names start with "frame" are dimmed to half grey, and every
					// other child (level, element, dot) is hidden, leaving an empty outline.
					for (int i = 0; i < go.transform.childCount; i++) {
						GameObject Child_Go = go.transform.GetChild(i).gameObject;
						if (Child_Go.name.IndexOf("frame") == 0) {
							UISprite sprite = Child_Go.GetComponent<UISprite>();
							sprite.color = new Color(0.5f, 0.5f, 0.5f);
						} else {
							Child_Go.SetActive(false);
						}
					}
				}
				// n is 0 throughout, so each pass marks the first pager child.
				Transform PagerTransform = UIPager.transform.GetChild(n);
				UISprite StateIconPager = PagerTransform.GetComponent<UISprite>();
				StateIconPager.spriteName = "IconPager_Point";
			}
			
			// デッキマギアブレイクのパラメータセット
			setMagiaBreakParams(myMagiaBreakPanel, LeaderUcards[n], null);
			
			// フレンド枠の描画
			if (friend != null) {
				// フレンド・ヘルパー表示
				setHelperType();
				// フレンド枠表示
				friendMagiaBreakPanel.SetActive(true);
				// ユニットステータスセット
				setUnitParam(UnitObject, friend.LeaderUcard);
				// ドットイメージロード
				LoadDotImage(UnitObject, friend.LeaderUcard);
				// フレンドマギアブレイクのパラメータセット
				setMagiaBreakParams(friendMagiaBreakPanel, friend.LeaderUcard, friend);
			}
			else {
				GrayOutFriendSpace();
			}
		}
		
		// ユニット設定
		private int UnitSetting(int ind, GameObject go, UserCardStructure card, bool IsLeader)
		{
			// The counter advances only for non-leaders, so with the leader at position 0 the
			// other four units get layout slots 0 to 3 in position order.
			if (card != null) {
				// ユニットステータスセット
				setUnitParam(go, card);
			}
			// 場所セット
				setUnitPosition(ind, go, IsLeader);
			// ドットイメージロード
			if (card != null) {
				LoadDotImage(go, card);
			}
			// カウンター処理
			if (!IsLeader) ind++;
			return ind;
		}
		
		// 自パーティ・フレーブパーティのユニットにステータスをセットする
		private void setUnitParam(GameObject go, UserCardStructure card)
		{
			// Lv表記セット
			GameObject lvGo = go.transform.FindChild("value").gameObject;
			UpdateText(lvGo, card.Level.ToString());
			
			// アイコンセット
			GameObject iconGo = go.transform.FindChild("Elements").gameObject;
			UISprite Elements_Sprite = iconGo.GetComponent<UISprite>();
			Elements_Sprite.spriteName = card.Card.Type.IconSpriteName;
		}
		
		// ユニットの配置設定
		private void setUnitPosition(int ind, GameObject go, bool IsLeader)
		{
			Vector3 pos = new Vector3(0f, 0f, 0f);
			
			if (IsLeader) {
				pos.x = -82f;
				pos.y = 74f;
				
				// 上段ユニット処理
				go.name = "Leader";
			}
			else {
				
				// 下段ユニット（positionがは０〜３まで、最後は横方向の下段）
				switch (ind) {
				case 0: // 中央上
					pos.x =   5;
					pos.y =  74;
					break;
				case 1: // 右上
					pos.x =  92;
					pos.y =  74;
					break;
				case 2: // 左下
					pos.x = -82;
					pos.y =  -2;
					break;
				case 3: // 中央下
					pos.x =   5;
					pos.y =  -2;
					break;
				}
			}
			
			go.transform.localPosition = pos;
		}
		
		// フレンド選択なしの時の領域グレーアウト
		private void GrayOutFriendSpace()
		{
			GameObject go = friendMagiaBreakPanel.transform.FindChild("Magiabreak").gameObject;
			// デッキ下のフレンドパーティーの部分のグレーアウト
			for (int i = 0; i < go.transform.childCount; i++) {
				GameObject ChildGo = go.transform.GetChild(i).gameObject;
				if (ChildGo.name.IndexOf("unit") != 0) {
					UISprite sprite = ChildGo.GetComponent<UISprite>();
					if (sprite != null) 
						sprite.color = new Color(0.5f, 0.5f, 0.5f);
					UILabel label = ChildGo.GetComponent<UILabel>();
					if (label != null) 
						label.color = new Color(0.5f, 0.5f, 0.5f);
				}
				else {
					for (int k = 0; k < ChildGo.transform.childCount; k++) {
						GameObject Child_Go = ChildGo.transform.GetChild(k).gameObject;
						if (Child_Go.name.IndexOf("frame") == 0) {
							UISprite sprite = Child_Go.GetComponent<UISprite>();
							sprite.color = new Color(0.5f, 0.5f, 0.5f);
						} else {
							Child_Go.SetActive(false);
						}
					}
				}
				}
			friendMagiaBreakPanel.SetActive(true);
			}
		
		// マギアブレイク下フレームの表記切替
		private void setHelperType()
		{
			UISprite sprite = friendMagiaBreakPanel.transform.FindChild("Magiabreak/friendframe").GetComponent<UISprite>();
			// friend.IsFriend decides the frame sprite, "Friend" for a friend and "Helper"
			// otherwise, and is kept in FhelperFlag.
			FhelperFlag = (friend.IsFriend) ? true : false;
			sprite.spriteName = (FhelperFlag) ? "Friend" : "Helper";
		}

		/// <summary>
		/// ユニットのドットイメージのロード
		/// </summary>
		private void LoadDotImage(GameObject go, UserCardStructure card)
		{
			CardStructure Card = card.Card;
			AssetBundleInfoStructure abInfo = Card.DotImagesAssetBundleInfo;
			// Cards with no dot-image asset bundle info get no dot image and no callback.
			if (abInfo == null) return;
			AssetBundleRequestManager<Material> request = new AssetBundleRequestManager<Material>(abInfo);
			// Runs once the material loads; a null material leaves the dot hidden. The parent of
			// the sprite is shifted by the card's centre offsets and scaled by its magnification
			// in x and y only.
			request.SetCallback(delegate(Material material) {
				if (material == null) return;
				GameObject Parent_Sprite_Go = go.transform.FindChild("dot/Parent/Sprite").gameObject;
				SetUISpriteAnimation(Parent_Sprite_Go, material, abInfo, 5, "wait");
				Vector3 localPosition = Parent_Sprite_Go.transform.parent.localPosition;
			
				// Adjust unit dots before setting adjust values to local position
				localPosition.x += Card.MoveSetting.CenterPositionX;
				localPosition.y += Card.MoveSetting.CenterPositionY;

				Parent_Sprite_Go.transform.parent.localPosition = localPosition;
				Parent_Sprite_Go.SetActive(true);
				Parent_Sprite_Go.transform.parent.localScale = new Vector3(Card.MoveSetting.UnitMagnification, Card.MoveSetting.UnitMagnification, 1f);
			});
			// The load runs as a coroutine on the G singleton rather than on this behaviour.
			Singleton<G>.Instance.StartCoroutine(request.Load(null, false, true));
		}
		
		// マギアブレイクパネルのセットアップ
		// _go: セットするゲームオブジェクト rootを渡せばよい。 card: ユニットカード情報 f: フレンド情報
		// 引数 f が nullでないなら、フレンド情報のセットアップ
		private void setMagiaBreakParams(GameObject go, UserCardStructure card, CachedUserStructure f)
		{
			GameObject MB_Name = go.transform.FindChild("Magiabreak/name").gameObject;
			GameObject MB_Comment = go.transform.FindChild("Magiabreak/comment").gameObject;
			LeaderCardSkillStructure LeaderSkill = card.Card.LeaderSkill;
			if (LeaderSkill != null) {
				// The skill name and text show for the own party (f null) or a real friend; a
				// non-friend helper gets a red notice in the comment label instead, and the name
				// label is left as it was.
				if ((f == null) || (f != null && f.IsFriend)) {
					UpdateText(MB_Name, LeaderSkill.Name);
					UpdateText(MB_Comment, LeaderSkill.Desc);
				}
				else {
					UpdateText(MB_Comment, "[ff0000]フレンドではないため\nマギアブレイクを発動できません");
				}
			}
			else {
				// With no leader skill the name is cleared and the comment shows a red notice; the
				// [ff0000] prefix is the label's colour markup.
				UpdateText(MB_Name, "");
				UpdateText(MB_Comment, "[ff0000]マギアブレイクを所持していません");
			}
		}
		
		public void onClickBtnSubmit()
		{
			// 決定音
			SoundManager.Instance.PlaySE("SE010");
			// フリックボタン無効化
			GameObject flickBtnGo = FlickMenuGo.transform.FindChild("FlickBtns").gameObject;
			flickBtnGo.SetActive(false);
			Singleton<G>.Instance.Storage.Set("QuestSelectedDeck", deck);
			
			// A quest costing more than the maximum can never be paid, so only a notice appears;
			// if it fits the maximum but exceeds current points, a recovery offer is shown with
			// the coin count and the header refreshes afterwards through recRecoveryQuestPt. Both
			// popups hide the touch guard when closed.
			if (user.St.MaxQuestPt < quest.QuestPt)
			{
				PopupArea.Instance.Show(FormatText.NOT_ENOUGH_QUEST_PT, hideTouchGuard);
			}
			else if (quest.QuestPt > user.St.CurrentQuestPt)
			{
				PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin, recRecoveryQuestPt, hideTouchGuard);
			}
			else
			{
				// The touch guard blocks further input while StartQuest runs; it is hidden again
				// only when the request fails.
				TouchGuard.SetActive(true);
				Singleton<G>.Instance.Storage.Set("QuestSelectedDeck", deck);
				Singleton<G>.Instance.StartCoroutine(StartQuest());
			}
		}
		
		private string questSubmitVoice()
		{
			// クエスト開始セリフリスト
			List<string> voices = new List<string>() {"31", "41", "44", "89", "639"};
			// Random.Range with ints excludes the upper bound, so the index is 0 to 4, one of the
			// five voice ids.
			int currentIndex = UnityEngine.Random.Range(0, voices.Count);
			
			return voices[currentIndex];
		}

		private void hideTouchGuard()
		{
			TouchGuard.SetActive(false);
		}
		
		private void recRecoveryQuestPt() {
			updateHeaderView();
		}
		
		/// <summary>
		/// クエスト開始
		/// </summary>
		public IEnumerator StartQuest()
		{
			// These locals shadow the fields and come from storage, so the deck stored by
			// onClickBtnSubmit is what the request uses.
			QuestStructure quest = Singleton<G>.Instance.Storage.Get("QuestSelectedQuest") as QuestStructure;
			CachedUserStructure friend = Singleton<G>.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			UserBattleDeckStructure deck = Singleton<G>.Instance.Storage.Get("QuestSelectedDeck") as UserBattleDeckStructure;
			
			// クエスト開始リクエスト
			QuestStart questStart = new QuestStart();
			questStart.Init();
			questStart.St.QuestKey = quest.Id;
			questStart.St.SelectDeckKey = deck.Id;
			if (friend != null) {
				questStart.St.HelpUserKey = friend.Id;
			}
			
			bool requestSuccess = false;
			
			// クエスト開始リクエスト
			yield return Singleton<G>.Instance.StartCoroutine(questStart.Process((result) =>
			{
				if (result)
				{
					requestSuccess = true;
				}
			}));
			
			// A failed request releases the touch guard and stops; the screen stays as it was.
			if (!requestSuccess) 
			{
				hideTouchGuard();
				yield break;
			}
			
			StageStructure nextStage = questStart.GetQuest().GetStageByIndex(questStart.St.StageIndex);
			// If the returned stage index has no stage, the coroutine stops with the touch guard
			// still shown.
			if (nextStage == null)yield break;
			
			// BGMフェードアウト開始
			Singleton<G>.Instance.StartCoroutine(SoundManager.Instance.FadeOutBGM());
			// クエスト開始ボイス
			SoundManager.Instance.PlayStoryVoice(questSubmitVoice());
			// クエスト開始ファンファーレ
			SoundManager.Instance.PlaySE("Jingle001");
			
			// 出撃中ポップアップ表示
			showWaitPop();
			// The four-second wait covers the gauge animation, whose label tween starts after 1
			// second and runs 1.5 seconds.
			yield return new WaitForSeconds(4.0f);
		
			Singleton<G>.Instance.Storage.Set("QuestStageLog", questStart.St);

			/// ストーリーがあれば見せる
			StoryStructure stageStartStory = nextStage.StartStory;
			// The stage's start story is shown only on the first clear attempt; the story scene
			// then moves on to NewQuestBattle as stored in StoryNextScene.
			if (stageStartStory != null && questStart.St.IsFirstTime)
			{
				/// モーション・遷移リクエストによって変わるので判定
				Singleton<G>.Instance.Storage.Set("StoryNextScene", "NewQuestBattle");
				Singleton<G>.Instance.Storage.Set("StoryCurrentSelectId", stageStartStory.Id);
				yield return Singleton<G>.Instance.StartCoroutine(ChangeScene("Story", "default"));
			}
			else
			{
				/// モーション・遷移リクエストによって変わるので判定
				yield return Singleton<G>.Instance.StartCoroutine(ChangeScene("NewQuestBattle", "showTips"));
			}
		}
						
		private void showWaitPop()
		{
			WaitGaugePop.SetActive(true);
			
			//配置中のパーティのドットイメージ表示処理
			int ind = int.Parse(deck.Id) - 1;
			if (ind >= 0 && ind < 5) {
				Transform partyTransform = UiGrid.transform.GetChild(0).FindChild("Leader");
				GameObject go = GetInstantiate(partyTransform.FindChild("dot/Parent").gameObject);
				Vector3 pos = go.transform.localPosition;
				Vector3 scale = go.transform.localScale;
				go.transform.parent = WaitGaugePop.transform.FindChild("dot");
				go.transform.localPosition = pos;
				go.transform.localScale = scale;
			}
			
			Vector3 oscale = WaitGaugePop.transform.FindChild("Gauge/bar").localScale;
			TweenScale tweenScale = WaitGaugePop.transform.FindChild("Gauge/bar").GetComponent<TweenScale>();
			
			// cquestPt is the point total before this quest's cost, assuming current points were
			// already reduced by the cost.
			float cquestPt = user.St.CurrentQuestPt + quest.QuestPt;
			float mquestPt = user.St.MaxQuestPt;
			float curValQuestPt = user.St.CurrentQuestPt;
			
			// adjust for tutorial
			if (mquestPt == curValQuestPt) curValQuestPt -= quest.QuestPt;
			
			//リクエスト実行前にクエストを選択し、必要スタミナの消費表示を行っているため、残り分を計算
			float mixVal = 145.5f;
			float to = 1;
			
			UILabel questPtLab = WaitGaugePop.transform.FindChild("text/val").GetComponent<UILabel>();
			questPtLab.text = string.Format("{0}/{1}([ff2424]-{2}[ffffff])", (int)(curValQuestPt + quest.QuestPt), (int)mquestPt, quest.QuestPt);
			// 残量表示変化
			iTween.ValueTo(WaitGaugePop.transform.FindChild("text/val").gameObject, iTween.Hash("from", (int)(curValQuestPt + quest.QuestPt), "to", curValQuestPt, "delay", 1.0f, "time", 1.5f, "onupdate", "updateQuestPt", "onupdatetarget", gameObject));
			
			// A total outside 1 to the maximum keeps the start ratio at 1, a full bar; in the
			// 50/50 example cquestPt is 60, so the bar starts full and ends at 40 / 50 × 145.5 =
			// 116.4.
			if (cquestPt > 0 && cquestPt <= mquestPt) {
				to = cquestPt / mquestPt;
			}
			oscale.x = to * mixVal;
			tweenScale.from = oscale;
			WaitGaugePop.transform.FindChild("Gauge/bar").localScale = oscale;
			// With no points left the end scale is 1, a thin sliver rather than zero width.
			oscale.x = (curValQuestPt > 0) ? (curValQuestPt / mquestPt) * mixVal : 1;
			tweenScale.to = oscale;
			
			WaitGaugePop.GetComponent<TweenAlpha>().enabled = true;
			WaitGaugePop.GetComponent<TweenScale>().enabled = true;
			tweenScale.enabled = true;
		}
		
		// クエスト開始画面残量表示
		private void updateQuestPt(float val)
		{
			UILabel questPtLab = WaitGaugePop.transform.FindChild("text/val").GetComponent<UILabel>();
			// The tweened float is rounded to the nearest integer so the label shows whole points.
			int iVal = (int)System.Math.Round(val);
			questPtLab.text = string.Format("{0}/{1}([ff2424]-{2}[ffffff])", iVal, user.St.MaxQuestPt, quest.QuestPt);
		}
		
		void ChangeSceneQuest(string sceneName)
		{
			// Starts the scene change with an empty option string on the G singleton.
			Singleton<G>.Instance.StartCoroutine(this.ChangeScene(sceneName, string.Empty));
		}
		
		public void endStartMove()
		{
			viewNonMainParty(true);
			// Flick buttons come back only once the tutorial has ended; during the tutorial they
			// stay hidden.
			if (user.St.EndTutorial) {
				GameObject flickGo = FlickMenuGo.transform.FindChild("FlickBtns").gameObject;
				flickGo.SetActive(true);
			} else{
				GameObject flickGo = FlickMenuGo.transform.FindChild("FlickBtns").gameObject;
				flickGo.SetActive(false);
			}
		}
		
		// メインパーティ以外のオブジェクト描画・非描画処理
		private void viewNonMainParty(bool view)
		{
			int DecksCount = UiGrid.transform.childCount;
			// The grid child at deck id minus 1 is skipped; every other child is scaled to 1 to
			// show it or 0 to hide it.
			int ind = int.Parse(deck.Id) - 1;
			for (int i = 0; i < DecksCount; i++)
			{
				if (ind != i) {
					Transform transform = UiGrid.transform.GetChild(i);
					if (view) {// View 描画指定
						transform.localScale = new Vector3(1, 1, 1);
					} else {
						transform.localScale = new Vector3(0, 0, 0);
					}
				}
			}
		}
	}
}
