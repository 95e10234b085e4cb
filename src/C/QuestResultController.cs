/*
 * Runs the screen shown after a quest stage. It reads the quest result log from shared storage and
 * goes straight to the next scene when the log or its stage log is missing, the stage was not
 * cleared, or the quest cannot be found. Otherwise it loads the card and item images, then shows a
 * summary window with the experience gauge and deck cards. Each later window is reached by a tap:
 * NextWindow dequeues a method name from nextFunc and calls it through SendMessage, and tapOK sets
 * nextOK so the following tap is accepted. GoNextScene picks the next scene and leaves hand-off
 * values in storage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;

namespace C
{
	/// <summary>
	/// AfterInit overrides the base hook and starts the whole flow; the public GameObject fields
	/// are the result windows, parts and prefabs that the methods below look up children of by
	/// path.
	/// </summary>
	public class QuestResultController : drataLorSceneBehaviour
	{
		/// <summary>
		/// X scale of a completely full experience bar. Bar widths are this value times a fraction,
		/// so half of NextKeiken gives 127.5.
		/// </summary>
		public float maxGaugeWidth = 255f;
		/// <summary>
		/// Each cleared mission adds this many tenths to the gold rate, so 2 means +20% and all
		/// three missions give +60%.
		/// </summary>
		private const int addBonusValue = 2;
		public GameObject CardPanelRoot;
		public GameObject CardRowPrefab;
		public GameObject ItemPanelRoot;
		public GameObject ItemPrefab;
		public GameObject BonusParts;
		public GameObject GoldParts;

		public GameObject ResultIndex;
		public GameObject ResultItem;
		public GameObject ResultCard;
		public GameObject FriendPop;

		public GameObject Dots;
		public GameObject BattleBg;
		public GameObject TouchEffect;
		public GameObject QuestTitle;

		public GameObject ResultDeckCardPrefab;
		public GameObject ResultCardPrefab;
		public GameObject ResultItemPrefab;
		public GameObject HelperPrefab;

		public GameObject ResultMission;

		public User user;
		public QuestStructure quest;
		public QuestResultLogStructure questResult;
		public ResourceManager resourceManager;

		public C.Object.TableListViewController IndexListViewController;
		public C.Object.TableListViewController ItemListViewController;
		public C.Object.TableListViewController CardListViewController;

		/// <summary>
		/// PushStamp enqueues one addBonusValue for each cleared mission it stamps, and each
		/// endpush call dequeues one of them into totalGoldBonus.
		/// </summary>
		Queue<int> addBonus = new Queue<int>();

		/// <summary>
		/// totalGoldBonus is the bonus so far in tenths, as passed to SetBonusUp; normalGold is the
		/// gold without any mission bonus, as derived in SetBonusParam.
		/// </summary>
		int totalGoldBonus;
		int normalGold;
		/// <summary>
		/// Method names that NextWindow calls in order through SendMessage. Each one receives the
		/// window being left.
		/// </summary>
		Queue<string> nextFunc = new Queue<string>();

		/// <summary>
		/// Set by tapOK once a window's entry delay has passed. NextWindow clears it, so a tap made
		/// during a transition only re-shows the tapped object.
		/// </summary>
		bool nextOK = false;
		/// <summary>
		/// Lets OnUpdate poll lvupUnit only after LvUpSe has started their attack motions.
		/// </summary>
		bool isPlaying = false;

		/// <summary>
		/// Dot sprites of deck cards whose level-up gauge played. They run a one-shot attack motion
		/// until OnUpdate puts each back on a looping wait motion.
		/// </summary>
		List<GameObject> lvupUnit = new List<GameObject>();

		

		/// <summary>
		/// The early exits come in a fixed order. quest is looked up before the clear check so that
		/// GoNextScene, which branches on quest and its Area, still has it for a failed stage.
		/// </summary>
		public override void AfterInit()
		{
			user = G.Instance.User;
			// The as cast yields null when the key holds no QuestResultLogStructure, which the
			// next check sends to GoNextScene.
			questResult = G.Instance.Storage.Get("QuestResultStructure") as QuestResultLogStructure;
			if (questResult == null) {
				StartCoroutine(GoNextScene());
				return;
			}
			if (questResult.StageLog == null) {
				StartCoroutine(GoNextScene());
				return;
			}

			quest = QuestStructure.Get(questResult.StageLog.QuestKey);
			if (!questResult.StageClear) {
				StartCoroutine(GoNextScene());
				return;
			}

			IndexListViewController = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();
			ItemListViewController = ResultItem.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();
			CardListViewController = ResultCard.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();

			// Reached only for a cleared stage whose quest key no longer resolves; a popup is
			// shown before leaving.
			if (quest == null) {
				PopupArea.Instance.Show(FormatText.NO_DATA, null);
				StartCoroutine(GoNextScene());
				return;
			}

			// Sets both gold labels to their starting values before any mission stamp adds to
			// them.
			SetBonusParam();

			// Order of the windows after the summary. NextWindow may replace the last one with a
			// scene change.
			nextFunc.Enqueue("renderResultMission");
			nextFunc.Enqueue("renderResultItem");
			nextFunc.Enqueue("renderResultCard");
			nextFunc.Enqueue("renderFriendPop");

			// A single instance is used to preload the textures and is then passed to every result
			// item, card and deck card object's Init.
			resourceManager = new ResourceManager();
			StartCoroutine(InitShowItems());

			AssignEventData();
		}

		/// <summary>
		/// Tap handler for a window's child object. When nextOK is false it re-activates the
		/// object, so the tap is ignored. Otherwise it dequeues the next method and passes it the
		/// parent of go, which is the window the next method slides out. Once the queue is empty it
		/// loads the next scene instead.
		/// </summary>
		private void NextWindow(GameObject go)
		{
			go.SetActive(false);
			if (nextOK) {
				nextOK = false;

				if (nextFunc.Count > 0) {
					GameObject before = go.transform.parent.gameObject;
					string FuncName = nextFunc.Dequeue();
					// The friend popup is skipped when there is no helper, the helper is already a
					// friend, or the friend count has reached user.St.MaxFriendCount. The tap
					// sound is played here because SceneChangeLoad does not play it.
					if (FuncName.IndexOf("renderFriendPop") == 0) {
						CachedUserStructure helper = G.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
						if (helper == null || helper.IsFriend || user.St.FriendCount >= user.St.MaxFriendCount) {
							FuncName = "SceneChangeLoad";
							before = go;
							SoundManager.Instance.PlaySE("SE012");
						}
					}
					// SendMessage finds the method by name on this GameObject's components, so the
					// strings in nextFunc must match the method names exactly; SceneChangeLoad is
					// received by its GameObject overload.
					base.gameObject.SendMessage(FuncName, before);
				} else {
					this.SceneChangeLoad(null);
				}
			} else {
				go.SetActive(true);
			}
		}


		/// <summary>
		/// The background loads on its own. The title and UpdateView run only from the callback
		/// after every requested card and item texture has loaded, so they are reached only when
		/// getAbRequests returns at least one request.
		/// </summary>
		private IEnumerator InitShowItems()
		{
			ShowBackground();

			List<AssetBundleInfoStructure> abRequests = getAbRequests();
			if (abRequests.Count > 0) {
				StartCoroutine(resourceManager.LoadTexture2D(abRequests, () => {
					setQuestName();
					UpdateView();
				}));
			}
			yield return new WaitForEndOfFrame();
		}

		/// <summary>
		/// The area label keeps its scene text when the quest has no area.
		/// </summary>
		public void setQuestName()
		{
			GameObject QuestLabel = (QuestTitle.transform.FindChild("QuestLabel").gameObject);
			UpdateText(QuestLabel, quest.Name);
			AreaStructure area = quest.Area;
			if (area != null) {
				GameObject AreaLabel = (QuestTitle.transform.FindChild("AreaLabel").gameObject);
				UpdateText(AreaLabel, area.Name);
			}

		}


		/// <summary>
		/// With a level-up, renderUserLevelUpData arms the tap on the level-up window, and
		/// gaugeMovStart and the deck-card level-up gauges wait until hideLevelUpWindow runs.
		/// Otherwise the summary window is armed directly.
		/// </summary>
		public void UpdateView()
		{
			renderResultIndexContents();

			if (questResult.UpdateUserLevel >= 1) {
				StartCoroutine(renderUserLevelUpData());
			} else {
				StartCoroutine(tapOK(ResultIndex, true));
			}

			base.UpdateHeaderView();
		}

		/// <summary>
		/// Lowers the touch effect to y -260 and waits 0.35s. It then shows or hides the window's
		/// BoxCollider child and, when that child is shown, raises the effect to -215. nextOK is
		/// set at the end, so the next tap is only accepted after this delay.
		/// </summary>
		private IEnumerator tapOK(GameObject go, bool actv)
		{
			Logger.Log(go.name + "." + actv);
			iTween.MoveTo(TouchEffect, iTween.Hash(new object[] {"y", -260f, "time", 0.15f, "islocal", true}));
			yield return new WaitForSeconds(0.35f);

			go.transform.FindChild("BoxCollider").gameObject.SetActive(actv);
			if (actv) {
				iTween.MoveTo(TouchEffect, iTween.Hash(new object[] {"y", -215f, "time", 0.15f, "islocal", true}));
			}

			nextOK = true;

			yield return null;
		}

		/// <summary>
		/// Gathers the 140x140 image bundle of every deck card, gathered card and gathered item in
		/// one list. Null deck slots, null gathered cards and null items are skipped.
		/// </summary>
		private List<AssetBundleInfoStructure> getAbRequests()
		{
			List<AssetBundleInfoStructure> abRequests = new List<AssetBundleInfoStructure>();
			foreach (UserCardStructure ucard in user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards()) {
				if (ucard == null) {
					continue;
				}
				abRequests.Add(ucard.Card.Image140x140AbInfo);
			}
			foreach (UserCardStructure ucard in getGatherUcardList()) {
				if (ucard == null) {
					continue;
				}
				abRequests.Add(ucard.Card.Image140x140AbInfo);
			}
			foreach (ItemStructure item in getGatherItemList()) {
				if (item == null) {
					continue;
				}
				abRequests.Add(item.ImageAssetBundleInfo);
			}

			return abRequests;
		}

		/// <summary>
		/// questResult.Gold is treated as already including the mission bonus and is divided back
		/// out. For example, with Gold 1600 and all three missions cleared, bonuscount is 6, the
		/// rate is 1.6 and normalGold is 1000. BonusParts shows the full gold, with a colour tag
		/// prefix when any bonus applies. GoldParts starts at the base amount with +0%, and
		/// SetBonusUp raises it later. When Gold is not positive, normalGold stays 0.
		/// </summary>
		private void SetBonusParam()
		{
			int bonuscount = (questResult.ClearBlockedRateMission) ? addBonusValue : 0;
			bonuscount += (questResult.ClearAllAliveMission) ? addBonusValue : 0;
			bonuscount += (questResult.ClearFinishLskillMission) ? addBonusValue : 0;
			if (questResult.Gold > 0) {
				float rate = (10 + bonuscount) / 10f;
				normalGold = (int)(questResult.Gold / rate);
			}

			GameObject BonusGold = (BonusParts.transform.FindChild("GoldNum").gameObject);
			UpdateText(BonusGold, string.Format("{0}{1}", ((bonuscount > 0) ? "[ffff99]" : string.Empty), questResult.Gold));

			BonusGold = (GoldParts.transform.FindChild("GoldNum").gameObject);
			UpdateText(BonusGold, string.Format("{0}(+0%)", ((bonuscount > 0) ? normalGold : questResult.Gold)));
		}

		/// <summary>
		/// UpMag is the bonus so far in tenths, reduced to 0–9. With normalGold 1000 and UpMag 4,
		/// the rate is 1.4, so the label reads 1400(+40%) because the format appends a literal 0
		/// after UpMag.
		/// </summary>
		private void SetBonusUp(int UpMag)
		{
			int mags = 1;
			mags += UpMag / 10;
			UpMag %= 10;
			float rate = (UpMag + 10) / 10f;
			int newGold = (int)(normalGold * rate);


			// When UpMag reaches the full bonus, the label shows questResult.Gold itself rather
			// than a truncated product. For example, Gold 1001 with bonus 6 gives normalGold 625,
			// and 625 × 1.6 is only 1000.
			int bonuscount = (questResult.ClearBlockedRateMission) ? addBonusValue : 0;
			bonuscount += (questResult.ClearAllAliveMission) ? addBonusValue : 0;
			bonuscount += (questResult.ClearFinishLskillMission) ? addBonusValue : 0;
			if (bonuscount == UpMag ) {
				newGold = questResult.Gold;
			}

			string VipColor = "[ffff99]";
			// The label changes to a different colour tag once the displayed gold reaches the
			// QUEST_MAX_GOLD constant.
			if (newGold >= ConstantsStructure.Get().QUEST_MAX_GOLD) {
				VipColor = "[fe9948]";
			}

			GameObject BonusGold = (GoldParts.transform.FindChild("GoldNum").gameObject);
			UpdateText(BonusGold, string.Format("{0}{1}(+{2}0%)", VipColor, newGold, UpMag));

			// Disabling, resetting and re-enabling restarts the scale tween, so the number pops
			// again on each update.
			TweenScale scale = BonusGold.GetComponent<TweenScale>();
			if (scale) {
				scale.enabled = false;
				scale.Reset();
				scale.enabled = true;				
			}
		}

		/// <summary>
		/// Fills the summary window. It starts the deck card list, shows the experience one deck
		/// card gained, and animates the experience bar and the remaining-experience label. With a
		/// level-up, the bar only fills the old level here, and gaugeMovStart animates the new
		/// level later.
		/// </summary>
		private void renderResultIndexContents()
		{
			bool lvup = questResult.UpdateUserLevel > 0;
			GameObject contens = ResultIndex.transform.FindChild("Contents").gameObject;

			// show deck
			var ucardList = user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards();

			// During that tutorial step, the card with that Id is dropped from the shown deck
			// while null slots are kept.
			if (!user.St.EndTutorial) {
				if (C.TutorialV2.TutorialV2Controller.Instance != null && C.TutorialV2.TutorialV2Controller.Instance.CurrentStep != null) {
					string step = C.TutorialV2.TutorialV2Controller.Instance.CurrentStep.StepName;

					if (step == "QuestResult01") {
						// 貯金箱 デッキから消して表示しない
						ucardList = ucardList.FindAll( ucard => ucard == null || (ucard != null && ucard.Card.Id != "0164") );
					}
				}
			}

			StartCoroutine(this.SetUserDeckCardList(ucardList, IndexListViewController, lvup));
			DisplayDemonExperience(ucardList, contens);

			// show ex gauge
			GameObject obj;
			// ExperienceNum shows the experience gained. ExpLabel first shows NextKeiken, and
			// setValueTo then animates it.
			obj = (contens.transform.FindChild("ExperienceGauge/ExperienceNum").gameObject);
			UpdateText(obj, questResult.UpdateUserKeiken.ToString());

			obj = (contens.transform.FindChild("ExperienceGauge/NextLevel/ExpLabel").gameObject);
			UpdateText(obj, G.Instance.User.St.NextKeiken.ToString());

			obj = (contens.transform.FindChild("ExperienceGauge").gameObject);

			// The fraction of the current level already earned, from 0 to 1. It stays 0 when
			// CurrentKeiken is not positive or is above NextKeiken.
			float currentExp = 0f;
			if (G.Instance.User.St.CurrentKeiken > 0 && G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken) {
				currentExp = (float)G.Instance.User.St.CurrentKeiken / (float)G.Instance.User.St.NextKeiken;
			}

			float toExpValue = 0f;
			float toBarWidth = 0f;

			// subExp is the experience held before the quest. For example, with NextKeiken 100,
			// CurrentKeiken 70 and 30 gained, subExp is 40. The bar tweens from 102 to 178.5, and
			// the label counts the remaining experience from 60 down to 30.
			if (!lvup) {
				int subExp = G.Instance.User.St.CurrentKeiken - questResult.UpdateUserKeiken;
				toExpValue = G.Instance.User.St.NextKeiken - subExp;
				toBarWidth = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;

				if (subExp < 0) subExp = 0;
				GameObject parts = (obj.transform.FindChild("Bar").gameObject);
				Vector3 scale = parts.transform.localScale;

				float barLength = 0;
				// 試合前の経験値ゲージ計算
				if (subExp > 0 && subExp <= G.Instance.User.St.NextKeiken) {
					barLength = maxGaugeWidth * ((float)subExp / (float)G.Instance.User.St.NextKeiken);
				}

				float to = maxGaugeWidth * currentExp;

				parts.transform.localScale = new Vector3(barLength, scale.y, scale.z);
				TweenScale tscl = TweenScale.Begin(parts, 1.5f, new Vector3(to, scale.y, scale.z));
				tscl.from = new Vector3(barLength, scale.y, scale.z);

			} else {
				// subkeiken is the part of the gain spent finishing the old level, and oldcurSexp
				// is what the old level held before the quest. For example, if the old level needs
				// 100, 50 was gained and 20 is held now, subkeiken is 30 and oldcurSexp is 70. The
				// bar fills from 178.5 to the full 255, and the label counts from 30 down to 0.
				int oldLv = user.St.Level - questResult.UpdateUserLevel;
				int old_nextkeiken = UserLevelTableStructure.GetByLevel(oldLv).Keiken;
				int subkeiken = questResult.UpdateUserKeiken - user.St.CurrentKeiken;
				int oldcurSexp = old_nextkeiken - subkeiken;

				toExpValue = old_nextkeiken - oldcurSexp;
				toBarWidth = 0;

				if (oldcurSexp < 0) oldcurSexp = 0;


				GameObject parts = (obj.transform.FindChild("Bar").gameObject);
				Vector3 scale = parts.transform.localScale;
				float barLength = 0;
				// 試合前の経験値ゲージ計算
				if (oldcurSexp > 0 && oldcurSexp <= old_nextkeiken) {
					barLength = maxGaugeWidth * ((float)oldcurSexp / (float)old_nextkeiken);
				}
				float to = maxGaugeWidth;

				parts.transform.localScale = new Vector3(barLength, scale.y, scale.z);
				TweenScale tscl = TweenScale.Begin(parts, 1.5f, new Vector3(to, scale.y, scale.z));
				tscl.from = new  Vector3(barLength, scale.y, scale.z);

			}

			setValueTo(toExpValue, toBarWidth);
		}

		/// <summary>
		/// Takes the first non-null deck card and shows its update_keiken value from
		/// UpdateUcardData in the DemonExperience label. If any lookup fails, the label is left in
		/// its scene state.
		/// </summary>
		private void DisplayDemonExperience(List<UserCardStructure> ucardList, GameObject contents)
		{
			if (ucardList == null) return;
			if (contents == null) return;

			UserCardStructure firstUcard = null;
			foreach (var c in ucardList) {
				if (c != null) {
					firstUcard = c;
					break;
				}
			}
			if (firstUcard == null) {
				return;
			}

			if (!questResult.UpdateUcardData.ContainsKey(firstUcard.Id)) {
				return;
			}

			Dictionary<string, int> d = questResult.UpdateUcardData[firstUcard.Id];
			if (!d.ContainsKey("update_keiken")) {
				return;
			}

			int demonExp = d["update_keiken"];

			var tran = contents.transform.FindChild("ScrollBox/PanelRoot/DemonExperience");
			if (tran == null) return;
			var obj = tran.gameObject;
			if (obj == null) return;

			obj.SetActive(true);

			UILabel label = obj.GetComponent<UILabel>();
			if (label != null) {
				label.text = string.Format("悪魔経験値 {0}獲得", demonExp);
			}
		}

		/// <summary>
		/// Runs after the level-up window closes. It restarts the bar at 0 and tweens it to the new
		/// level's fraction. The label counts down from NextKeiken to the experience still needed.
		/// </summary>
		private void gaugeMovStart()
		{
			GameObject contens = ResultIndex.transform.FindChild("Contents").gameObject;

			GameObject obj;
			obj = (contens.transform.FindChild("ExperienceGauge").gameObject);
			GameObject parts = (obj.transform.FindChild("Bar").gameObject);
			Vector3 scale = parts.transform.localScale;
			parts.transform.localScale = new Vector3(0, scale.y, scale.z);

			float currentExp = 0f;
			if (G.Instance.User.St.CurrentKeiken > 0 && G.Instance.User.St.CurrentKeiken <= G.Instance.User.St.NextKeiken) {
				currentExp = (float)G.Instance.User.St.CurrentKeiken / (float)G.Instance.User.St.NextKeiken;
			}
			Logger.Log("currentExp:" + currentExp);

			float startWidth = 0f;
			float endWidth = maxGaugeWidth * currentExp;

			parts.transform.localScale = new Vector3(startWidth, scale.y, scale.z);
			TweenScale tscl = TweenScale.Begin(parts, 1.5f, new Vector3(endWidth, scale.y, scale.z));
			tscl.from = new Vector3(startWidth, scale.y, scale.z);

			float toExpValue = G.Instance.User.St.NextKeiken;
			float toBarWidth = G.Instance.User.St.NextKeiken - G.Instance.User.St.CurrentKeiken;


			setValueTo(toExpValue, toBarWidth);
		}

		/// <summary>
		/// iTween interpolates from → to over 1.5s, matching the bar tween, and calls
		/// UpdateNextExpValue on this object every frame.
		/// </summary>
		private void setValueTo(float from, float to)
		{
			iTween.ValueTo(base.gameObject, iTween.Hash(new object[] {"from", from, "to", to, "time", 1.5f, "onupdate", "UpdateNextExpValue", "onupdatetarget", base.gameObject}));
		}

		/// <summary>
		/// Negative interpolated values are shown as 0, and fractions are truncated to an int.
		/// </summary>
		private void UpdateNextExpValue(float val)
		{
			if (val < 0) {
				val = 0;
			}
			GameObject contens = ResultIndex.transform.FindChild("Contents").gameObject;

			GameObject parts;
			parts = (contens.transform.FindChild("ExperienceGauge/NextLevel/ExpLabel").gameObject);
			UpdateText(parts, (int)val);
		}

		/// <summary>
		/// go is the window being left. MoveToLeft gets its name and the ResultWindow callback
		/// name, which hides a UIRoot child by name. The Empty placeholder stays visible when no
		/// items were gathered.
		/// </summary>
		private void renderResultItem(GameObject go)
		{
			StartCoroutine(tapOK(ResultItem, true));

			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0.0F, 0.4F);
			ResultItem.SetActive(true);

			GameObject contens = ResultItem.transform.FindChild("Contents").gameObject;
			GameObject obj;
			obj = (contens.transform.FindChild("Empty").gameObject);
			List<ItemStructure> itemList = getGatherItemList();
			if (itemList.Count > 0) {
				obj.SetActive(false);
				StartCoroutine(SetItemList(itemList, ItemListViewController));
			}
		}

		/// <summary>
		/// Looks only among the direct children of the object tagged UIRoot.
		/// </summary>
		private void ResultWindow(string name)
		{
			GameObject parent = GameObject.FindWithTag("UIRoot").gameObject;
			GameObject obj = (parent.transform.FindChild(name).gameObject);
			if (obj) {
				obj.SetActive(false);
			}
		}

		/// <summary>
		/// Same pattern as renderResultItem, but for gathered cards; the Empty placeholder stays
		/// visible when none were gathered.
		/// </summary>
		private void renderResultCard(GameObject go)
		{
			StartCoroutine(tapOK(ResultCard, true));

			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0.0F, 0.4F);
			ResultCard.SetActive(true);

			GameObject contens = ResultCard.transform.FindChild("Contents").gameObject;
			GameObject obj;
			obj = (contens.transform.FindChild("Empty").gameObject);
			List<UserCardStructure> ucardList = getGatherUcardList();
			if (ucardList.Count > 0) {
				obj.SetActive(false);
				StartCoroutine(SetUserCardList(getGatherUcardList(), CardListViewController));
			}
		}

		/// <summary>
		/// Shows the helper and offers a friend request. Passing false to tapOK hides the popup's
		/// collider, so the popup closes through its buttons. When the friend list is full for the
		/// user's level, the helper is already a friend, or the helper has already sent a request,
		/// only an Enter button that closes the popup is shown. Otherwise Yes and No are wired.
		/// Without a non-friend helper, the scene changes at once.
		/// </summary>
		private void renderFriendPop(GameObject go)
		{
			CachedUserStructure helper = G.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			if (helper != null && !helper.IsFriend) {
				StartCoroutine(tapOK(FriendPop, false));

				bool bldisabled = false;

				if (user.St.FriendCount >= UserLevelTableStructure.GetByLevel(user.St.Level).MaxFriendCount) {
					bldisabled = true;
				} else if (user.St.IsFriend(helper.Id)){
					bldisabled = true;
				} else if (user.St.IsFriendRequestFromUser(helper.Id)) {
					bldisabled = true;
				} 

				SoundManager.Instance.PlaySE("SE012");
				MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0.0F, 0.4F);
				FriendPop.SetActive(true);

				Transform conten = FriendPop.transform.FindChild("Contents");

				GameObject prefab, parts, obj;
				// The helper prefab is parented under Helper first, so the position and scale set
				// next are local to that parent.
				prefab = this.GetInstantiate(HelperPrefab);
				prefab.transform.parent = conten.FindChild("Helper");
				prefab.transform.localPosition = new Vector3(1.75f, 1, 1);
				prefab.transform.localScale = new Vector3(1, 1, 1);
				C.Quest.Object.HelperObject locUnit = prefab.GetComponent<C.Quest.Object.HelperObject>();
				locUnit.Init(helper);
				locUnit.UpdateView();

				obj = (conten.FindChild("text/pt_reward").gameObject);
				// The first label shows the helper's GachaPt and the second the user's total
				// GachaPt.
				UpdateText(obj, string.Format("{0}pt", helper.GachaPt));
				obj = (conten.FindChild("text/pt_total").gameObject);
				UpdateText(obj, string.Format("{0}pt", user.St.GachaPt));

				if (bldisabled) {
					obj = (conten.FindChild("Buttons/BtnEnter").gameObject);
					GameObject excuseText = (conten.FindChild("text/Excuse").gameObject);
					SetButtonEvent(obj, "OnClick", this.gameObject, "friendPopEnd", true);
					obj.SetActive(true);
					excuseText.SetActive(false);
				} else {
					GameObject yes, no;
					obj = (conten.FindChild("Buttons/BtnYes").gameObject);
					yes = obj;
					obj = (conten.FindChild("Buttons/BtnNo").gameObject);
					no = obj;
					SetButtonEvent(yes, "OnClick", this.gameObject, "friendOK", true);
					SetButtonEvent(no, "OnClick", this.gameObject, "friendPopEnd", true);
					yes.SetActive(true);
					no.SetActive(true);
				}
			} else {
				StartCoroutine(GoNextScene());
			}
		}

		/// <summary>
		/// Disables the UIButtonMessage on Yes and No, so clicks made while the popup closes send
		/// no further messages.
		/// </summary>
		private void btnCompOff()
		{
			Transform conten = FriendPop.transform.FindChild("Contents");

			Transform yes, no;
			yes = conten.FindChild("Buttons/BtnYes");
			no = conten.FindChild("Buttons/BtnNo");

			if (yes != null) {
				UIButtonMessage btn = yes.GetComponent<UIButtonMessage>();
				if (btn != null) {
					btn.enabled = false;
				}
			}

			if (no != null) {
				UIButtonMessage btn = no.GetComponent<UIButtonMessage>();
				if (btn != null) {
					btn.enabled = false;
				}
			}
		}

		/// <summary>
		/// Already a friend, or a request already existing from that user, only shows a popup. When
		/// IsFriendRequestToUser holds, an AddFriend call is made; otherwise a FriendRequest is
		/// sent. Each server path ends in friendPopEnd, called directly on failure or passed to the
		/// popup on success. With no helper in storage, nothing happens.
		/// </summary>
		private void friendOK()
		{
			FriendRequest friend = new FriendRequest();
			CachedUserStructure helper = G.Instance.Storage.Get("QuestSelectedHeler") as CachedUserStructure;
			if (helper != null) {
				string id = helper.Id;

				if (user.St.IsFriend(id)) {
					PopupArea.Instance.Show(FormatText.FRIEND_ALREADY, new System.Action(this.friendPopEnd));
				} else if (user.St.IsFriendRequestFromUser(id)) {
					PopupArea.Instance.Show(FormatText.FRIEND_REQUESTED, new System.Action(this.friendPopEnd));
				} else if (user.St.IsFriendRequestToUser(id)) {
					AddFriend addFriend = new AddFriend();
					addFriend.St.RequestUserId = id;
					StartCoroutine(addFriend.Process(result => {
						if (result) {
							PopupArea.Instance.Show(FormatText.FRIEND_WAS_REQUESTED, new System.Action(this.friendPopEnd));
						} else {
							this.friendPopEnd();
						}
					}));
				} else {
					friend.St.RequestUserId = id;
					StartCoroutine(friend.Process(result => {
						if (result) {
							PopupArea.Instance.Show(FormatText.FRIEND_SEND_REQUEST, new System.Action(this.friendPopEnd));
						} else {
							this.friendPopEnd();
						}
					}));
				}
			}
		}

		/// <summary>
		/// Starts the popup's exit tweens, which are the TweenPosition components with tweenGroup 2
		/// on Contents, and loads the next scene at the same time.
		/// </summary>
		private void friendPopEnd()
		{
			btnCompOff();

			Transform conten = FriendPop.transform.FindChild("Contents");
			TweenPosition[] tps = conten.GetComponents<TweenPosition>();

			for (int i = 0; i < tps.Length; i++) {
				if (tps[i].tweenGroup == 2) {
					tps[i].enabled = true;
				}
			}
			StartCoroutine(GoNextScene());
		}

		/// <summary>
		/// First of the queued windows; it slides the summary out and then plays the mission
		/// stamps.
		/// </summary>
		private void renderResultMission(GameObject go)
		{
			StartCoroutine(tapOK(ResultMission, true));

			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0.0F, 0.4F);
			ResultMission.SetActive(true);

			StartCoroutine(SetUpStamp());
		}

		/// <summary>
		/// All three stamp sprites are set before any stamp is pushed. It waits 0.35s only when the
		/// first mission was cleared. Each PushStamp returns 0.2 for a cleared mission and 0
		/// otherwise, and that value is the wait before the next stamp. For example, with only
		/// missions 2 and 3 cleared, there is no wait before stamp 2 and a 0.2s wait before stamp
		/// 3.
		/// </summary>
		private IEnumerator SetUpStamp()
		{
			Transform MissionBox = ResultMission.transform.FindChild("Contents/MissionBox");
			setStampImage((MissionBox.FindChild("MissionParts1/Stamp").gameObject), questResult.ClearBlockedRateMission);
			setStampImage((MissionBox.FindChild("MissionParts2/Stamp").gameObject), questResult.ClearAllAliveMission);
			setStampImage((MissionBox.FindChild("MissionParts3/Stamp").gameObject), questResult.ClearFinishLskillMission);

			float delay = 0.0F;
			if (questResult.ClearBlockedRateMission) yield return new WaitForSeconds(0.35f);
			delay = PushStamp((MissionBox.FindChild("MissionParts1/Stamp").gameObject), questResult.ClearBlockedRateMission, delay);
			yield return new WaitForSeconds(delay);
			delay = PushStamp((MissionBox.FindChild("MissionParts2/Stamp").gameObject), questResult.ClearAllAliveMission, delay);
			yield return new WaitForSeconds(delay);
			delay = PushStamp((MissionBox.FindChild("MissionParts3/Stamp").gameObject), questResult.ClearFinishLskillMission, delay);

			yield return null;
		}

		/// <summary>
		/// A cleared mission gets the mission_stamp sprite with a black tint at 70% alpha. An
		/// uncleared mission gets the grayout sprite with no tint.
		/// </summary>
		private void setStampImage(GameObject stmp, bool Success)
		{
			if (Success) {
				UISprite sp = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				sp.color = new Color(0,0,0,0.7f);
				sp.spriteName = "mission_stamp";
			} else {
				UISprite sp = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				sp.color = new Color(1,1,1,1);
				sp.spriteName = "mission_stamp_grayout";
			}
		}

		// Do Push Stamp. and add Gold
		private float PushStamp(GameObject stmp, bool Success , float delay)
		{
			if (Success) {
				stmp.transform.FindChild("Stamp_push").gameObject.SetActive(true);
				delay = 0.2f;
				addBonus.Enqueue(addBonusValue);
			} else {
				delay = 0.0f;
			}
			return delay;
		}

		/// <summary>
		/// Public and not called in this class. Each call adds at most one queued bonus, then
		/// redraws the gold label even if the queue was empty. For example, after two calls with
		/// two missions cleared, the total is 4 and the label shows +40%.
		/// </summary>
		public void endpush()
		{
			SoundManager.Instance.PlaySE("SE068");
			if (addBonus.Count > 0) {
				totalGoldBonus += addBonus.Dequeue();
			}
			SetBonusUp(totalGoldBonus);
		}

		/// <summary>
		/// Waits 1.5s, the length of the bar tween, before showing the level-up window with the old
		/// and new level. Compared with the old level's table row, a line is added for each stat
		/// that increased. If none increased, Data is left alone and LabelMessage moves to y -95.
		/// When oldLv is not positive, no comparison is made and all differences stay 0.
		/// </summary>
		private IEnumerator renderUserLevelUpData()
		{
			int oldLv = user.St.Level - questResult.UpdateUserLevel;
			int old_nextkeiken = UserLevelTableStructure.GetByLevel(oldLv).Keiken;
			int subkeiken = questResult.UpdateUserKeiken - user.St.CurrentKeiken;
			yield return new WaitForSeconds(1.5f);

			SoundManager.Instance.PlaySE("Jingle005");

			ResultIndex.transform.FindChild("UserLvup").gameObject.SetActive(true);

			GameObject obj, obj2;

			GameObject levelUpData = (ResultIndex.transform.FindChild("UserLvup/LevelupData").gameObject);

			obj = (levelUpData.transform.FindChild("LevelupMessage").gameObject);
			GameObject level = obj.gameObject;

			obj = (level.transform.FindChild("LevelupNum").gameObject);
			UpdateText(obj, (string.Format("レベルが[33CCFF] {0}→{1} [ffffff]になった", oldLv, user.St.Level)));

			obj = (levelUpData.transform.FindChild("LevelupData").gameObject);
			GameObject levelUpInfo = obj.gameObject;

			obj = (levelUpInfo.transform.FindChild("Physical").gameObject);
			GameObject physical = obj.gameObject;

			obj = (levelUpInfo.transform.FindChild("Data").gameObject);
			GameObject Data = obj.gameObject;

			int lv = G.Instance.User.St.Level;
			oldLv = lv - questResult.UpdateUserLevel;
			UserLevelTableStructure userLevelTable = UserLevelTableStructure.GetByLevel(lv);
			int qpt = userLevelTable.MaxQuestPt;
			int fnum = userLevelTable.MaxFriendCount;
			int dcost = userLevelTable.DeckPt;

			int subqpt = 0;
			int subfnum = 0;
			int subcost = 0;

			if (oldLv > 0) {
				UserLevelTableStructure userOldLevelTable = UserLevelTableStructure.GetByLevel(oldLv);
				subqpt = qpt - userOldLevelTable.MaxQuestPt;
				subfnum = fnum - userOldLevelTable.MaxFriendCount;
				subcost = dcost - userOldLevelTable.DeckPt;
			}

			Vector3 pos = physical.transform.localPosition;

			string text = string.Empty;

			if (subqpt > 0) {
				text += string.Format(FormatText.QUEST_RESULT_UP_QUEST_PT, qpt);
			}
			if (subfnum > 0) {
				if (text.Length > 0) text += "\n";
				text += string.Format(FormatText.QUEST_RESULT_UP_FRIEND_MAX_NUM, fnum);
			}
			if (subcost > 0) {
				if (text.Length > 0) text += "\n";
				text += string.Format(FormatText.QUEST_RESULT_UP_COST_MAX_NUM, dcost);
			}

			if (subqpt < 1 && subfnum < 1 && subcost < 1) {
				GameObject LabelMessage = (levelUpInfo.transform.FindChild("LabelMessage").gameObject);
				pos = LabelMessage.transform.localPosition;
				pos.y = -95;
				LabelMessage.transform.localPosition = pos;
			} else {
				UpdateText(Data, text);
			}

			// Arming tapOK here lets the tap on the level-up window count; CloseLevelUpWindow then
			// hides it.
			GameObject lvup = (ResultIndex.transform.FindChild("UserLvup").gameObject);

			StartCoroutine(tapOK(lvup, true));
			yield return null;
		}

		/// <summary>
		/// One entry per id in UcardIds, in order, holding whatever GetUcard returns; callers skip
		/// nulls.
		/// </summary>
		private List<UserCardStructure> getGatherUcardList()
		{
			List<UserCardStructure> UcardList = new List<UserCardStructure>();
			List<string> Ucards = questResult.UcardIds;
			foreach (string uid in Ucards) {
				UserCardStructure ucard = user.St.GetUcard(uid);
				UcardList.Add(ucard);
			}
			return UcardList;
		}

		/// <summary>
		/// Removes duplicate item ids, keeping the first occurrence; SetItemList later counts the
		/// repeats. For example, ItemIds [a, b, a] gives [a, b], and a is shown with a count of 2.
		/// Null lookups are not matched by the duplicate check, so each one adds another null.
		/// </summary>
		private List<ItemStructure> getGatherItemList()
		{
			List<ItemStructure> itemStructList = new List<ItemStructure>();
			foreach (string itemId in questResult.ItemIds) {
				ItemStructure item = ItemStructure.Get(itemId);
				int fx = itemStructList.FindIndex(x => x != null && x.Id == itemId);
				if (fx != -1) {
					continue;
				}
				itemStructList.Add(item);
			}
			return itemStructList;
		}

		/// <summary>
		/// Creates one result item object per frame after a one-frame wait. Each object's count is
		/// the number of times its id appears in ItemIds. The sound plays 0.5s after the last item.
		/// </summary>
		public IEnumerator SetItemList(List<ItemStructure> items, C.Object.TableListViewController listViewController)
		{
			yield return null;
			for (int i = 0; i < items.Count; i++) {
				ItemStructure item = items[i];
				if (item == null) {
					continue;
				}
				GameObject go = this.GetInstantiate(ItemPrefab);
				C.Quest.Object.ResultItemObject itemObject = go.GetComponent<C.Quest.Object.ResultItemObject>();

				int position = listViewController.AddListGameObject(go);

				itemObject.Init(item, resourceManager);
				itemObject.SetPosition(position, listViewController);
				itemObject.GetItemNum = questResult.ItemIds.FindAll(x => x == item.Id).Count;
				itemObject.UpdateView();
				itemObject.Open();

				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			SoundManager.Instance.PlaySE("SE029");
		}

		/// <summary>
		/// Creates one card object per frame. Cards whose Id appears in NewUcardIds get the
		/// new-card treatment, and the sound plays 0.5s later only when at least one was new.
		/// </summary>
		public IEnumerator SetUserCardList(List<UserCardStructure> ucards, C.Object.TableListViewController listViewController)
		{
			bool newGetFlag = false;
			for (int i = 0; i < ucards.Count; i++) {
				UserCardStructure ucard = ucards[i];
				if (ucard == null) {
					continue;
				}
				GameObject go = this.GetInstantiate(ResultCardPrefab);
				C.Quest.Object.ResultUnitObject uo = go.GetComponent<C.Quest.Object.ResultUnitObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, resourceManager);
				uo.SetPosition(position, listViewController);
				uo.UpdateView();
				if (checkNewCard(ucard)) {
					uo.newGetUnit();
					newGetFlag = true;
				}
				yield return null;
			}
			if (newGetFlag) {
				yield return new WaitForSeconds(0.5f);
				SoundManager.Instance.PlaySE("SE026");
			}
		}

		private bool checkNewCard(UserCardStructure ucard)
		{
			bool isNew = false;
			if (questResult.NewUcardIds.IndexOf(ucard.Id) > -1) {
				isNew = true;
			}
			return isNew;
		}


		/// <summary>
		/// Only non-null cards are counted, to centre the dots 64 apart. With 3 cards, startPos is
		/// -64, giving x positions -64, 0 and 64. index advances only for non-null cards, so Dots
		/// needs at least that many children, filled in order.
		/// </summary>
		public IEnumerator SetUserDeckCardList(List<UserCardStructure> ucards, C.Object.TableListViewController listViewController, bool lvup)
		{
			yield return null;
			int index = 0;
			int count = 0;
			for (int j = 0; j < ucards.Count; j++) {
                if (ucards[j] == null) {
                    continue;
                }
				count ++;
			}

			float startPos = (count - 1) * -32;
			for (int i = 0; i < ucards.Count; i++) {
				UserCardStructure ucard = ucards[i];
				if (ucard == null) {
                    continue;
                }
				GameObject go = this.GetInstantiate(ResultDeckCardPrefab);
				C.Quest.Object.ResultDeckCardObject uo = go.GetComponent<C.Quest.Object.ResultDeckCardObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, resourceManager);
				// Cards without an entry in UpdateUcardData get no log and show only their plain
				// view.
				if (questResult.UpdateUcardData.ContainsKey(ucard.Id)) {
					uo.SetQuestResultLog(questResult.UpdateUcardData[ucard.Id]);
				}
				uo.SetPosition(position, listViewController);
				uo.UpdateView();
				Transform DotsParent = Dots.transform.GetChild(index);

				GameObject parts, objs;
				objs = ((DotsParent).transform.FindChild("Base/sprite").gameObject);
				loadImage(objs, ucard);

				Vector3 pos = (DotsParent).transform.localPosition;
				pos.x = startPos + index * 64;
				(DotsParent).transform.localPosition = pos;

				index++;

				yield return null;
			}
			// With a user level-up, deck level-up gauges wait for hideLevelUpWindow.
			if (!lvup)
				DeckCardUpdateView();
		}

		/// <summary>
		/// After 1s, plays the level-up sound and starts a one-shot attack motion on each level-up
		/// dot. Setting isPlaying then lets OnUpdate return each dot to a looping wait motion once
		/// it stops.
		/// </summary>
		private IEnumerator LvUpSe()
		{
			yield return new WaitForSeconds(1.0f);
			SoundManager.Instance.PlaySE("SE025");
			for (int i = 0; i < lvupUnit.Count; i++) {
				changeMotion(lvupUnit[i], "attack",false);
			}

			isPlaying = true;
		}

		/// <summary>
		/// For each deck card object under PanelRoot whose renderLvUpGauge returns true, the dot
		/// sprite at the same child index under Dots is added to lvupUnit. LvUpSe starts only if
		/// any card returned true.
		/// </summary>
		private void DeckCardUpdateView()
		{
			
			Transform child = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot");
			int childcount = child.childCount;
			bool bplay = false;
			for (int i = 0; i < childcount; i++) {
				GameObject go = child.GetChild(i).gameObject;
				C.Quest.Object.ResultDeckCardObject deckcard = go.GetComponent<C.Quest.Object.ResultDeckCardObject>();
				if (deckcard && deckcard.renderLvUpGauge()) {
					if (Dots.transform.childCount > i) {
						GameObject cardImage = (Dots.transform.GetChild(i).FindChild("Base/sprite").gameObject);
						lvupUnit.Add(cardImage);
					}
					bplay = true;
				}
			}

			if (bplay) StartCoroutine(LvUpSe());
		}

		/// <summary>
		/// Grows the level-up window to 1.2 times its scale over 0.5s while it fades over 0.4s, and
		/// hides its effects. hideLevelUpWindow runs when the scale tween completes. Hiding the
		/// collider stops another tap from starting this twice.
		/// </summary>
		public void CloseLevelUpWindow()
		{
			SoundManager.Instance.PlaySE("SE010");

			GameObject go = (ResultIndex.transform.FindChild("UserLvup").gameObject);
			GameObject LevelupData = (go.transform.FindChild("LevelupData").gameObject);
			GameObject Effect = (go.transform.FindChild("Effects").gameObject);

			Vector3 scale = go.transform.localScale;
			scale.x *= 1.2f;
			scale.y *= 1.2f;
			iTween.ScaleTo(go, iTween.Hash(new object[] {"scale", scale, "time", 0.5f, "oncomplete", "hideLevelUpWindow", "oncompletetarget", base.gameObject}));
			TweenAlpha tween = TweenAlpha.Begin(go, 0.4f, 0f);
			tween.from = 1f;

			tween = TweenAlpha.Begin(LevelupData, 0.4f, 0f);
			tween.from = 1f;
			Effect.SetActive(false);

			go.transform.FindChild("BoxCollider").gameObject.SetActive(false);
		}

		/// <summary>
		/// Runs the gauge and deck card steps that were held back for the level-up, then re-enables
		/// the summary's collider so the next tap can advance.
		/// </summary>
		public void hideLevelUpWindow()
		{
			gaugeMovStart();
			DeckCardUpdateView();
			ResultIndex.transform.FindChild("BoxCollider").gameObject.SetActive(true);
		}

		/// <summary>
		/// Plays the tap sound and disables the button's UIButtonMessage, so the button sends no
		/// more messages.
		/// </summary>
		public void endResult(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE012");
			UIButtonMessage btnmsg = go.GetComponent<UIButtonMessage>();
			if (btnmsg) {
				btnmsg.enabled = false;
			}
		}

		/// <summary>
		/// The helper and selected quest keys are always cleared first.
		/// </summary>
		public IEnumerator GoNextScene()
		{
			G.Instance.Storage.Remove("QuestSelectedHeler");
			G.Instance.Storage.Remove("QuestSelectedQuest");
			// Fallback when the result data is incomplete: QuestShow by default, or QuestIndex
			// when the quest exists and either has no area or its stage was cleared.
			if (quest == null || questResult == null || questResult.StageLog == null) {
				string nextScene = "QuestShow";
				if (quest != null) {
					if (quest.Area == null) {
						nextScene = "QuestIndex";
					} else if (questResult != null && questResult.StageClear) {
						nextScene = "QuestIndex";
					}
				}
				yield return StartCoroutine(ChangeScene(nextScene, "default"));
			} else {
				StageStructure stage = quest.GetStageByIndex(questResult.StageLog.StageIndex);
				// Stays QuestIndex for an uncleared stage or a quest with no area. A cleared stage
				// goes to QuestShow unless a main quest was fully cleared.
				string nextScene = "QuestIndex";
				if (quest.Area == null) {
					nextScene = "QuestIndex";
				} else if (questResult.StageClear) {
					if (quest.QuestType == "main"
						&& questResult.ClearQuest
					) {
						nextScene = "QuestIndex";
					} else {
						nextScene = "QuestShow";
					}
				}

				bool isStoryStart = false;

				// A stage with an EndStory plays it, except that for random stage choice it plays
				// only on the first run.
				if (stage.EndStory != null) {
					isStoryStart = true;

					if (quest.StageChoiceType == "random") {
						isStoryStart = questResult.StageLog.IsFirstTime;
					}
				}

				// New cards go through the Newcomer scene first. It is told via
				// NewCommerNextSceneName to continue to the story or to nextScene, with non-new
				// entries removed from the card log.
				if (isStoryStart) {
					if (questResult.NewUcardIds.Count > 0) {
						removeNotNewCards();
						G.Instance.Storage.Set("NewCommerNextSceneName", "Story");
						G.Instance.Storage.Set("NewCommerGachaLog", questResult.CardGetLog);
						G.Instance.Storage.Set("StoryNextScene", nextScene);
						G.Instance.Storage.Set("StoryCurrentSelectId", stage.EndStory.Id);
						yield return StartCoroutine(ChangeScene("Newcomer", "default"));
					} else {
						G.Instance.Storage.Set("StoryNextScene", nextScene);
						G.Instance.Storage.Set("StoryCurrentSelectId", stage.EndStory.Id);
						yield return StartCoroutine(ChangeScene("Story", "default"));
					}
				} else {
					if (questResult.NewUcardIds.Count > 0) {
						removeNotNewCards();
						G.Instance.Storage.Set("NewCommerNextSceneName", nextScene);
						G.Instance.Storage.Set("NewCommerGachaLog", questResult.CardGetLog);
						yield return StartCoroutine(ChangeScene("Newcomer", "default"));
					} else {
						yield return StartCoroutine(ChangeScene(nextScene, "default"));
					}
				}
			}
		}

		/// <summary>
		/// Keeps CardKeys, UcardKeys and NewCardFlgs parallel by removing index i from all three.
		/// Stepping i back rechecks the element that shifted into that index. For example, flags
		/// [T, F, F, T] end as [T, T].
		/// </summary>
		private void removeNotNewCards()
		{
			if (questResult.CardGetLog != null) {
				for (int i = 0; i < questResult.CardGetLog.CardKeys.Count; i++) {
					if (!(questResult.CardGetLog.NewCardFlgs[i])) {
						questResult.CardGetLog.NewCardFlgs.RemoveAt(i);
						questResult.CardGetLog.CardKeys.RemoveAt(i);
						questResult.CardGetLog.UcardKeys.RemoveAt(i);
						i--;
					}
					Logger.Log(i + 1);
				}
			}
		}

		/// <summary>
		/// Loads the card's dot animation material. When it arrives, the sprite plays the wait
		/// frames at 5 fps. The parent's x and y are shifted by the card's centre offsets and it is
		/// scaled by UnitMagnification. The dot then slides in.
		/// </summary>
		private void loadImage(GameObject cardImage, UserCardStructure ucard)
		{
			CardStructure ucardCard = ucard.Card;
			AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
			if (abInfo == null) {
				return;
			}

			AssetBundleRequestManager<Material> request = new AssetBundleRequestManager<Material>(abInfo);
			request.SetCallback((material) => {
				if (material == null) {
					return;
				}

				SetUISpriteAnimation(cardImage, material, abInfo, 5, "wait");

				var pos = cardImage.transform.parent.localPosition;
				pos.x = ucardCard.MoveSetting.CenterPositionX;
				pos.y = ucardCard.MoveSetting.CenterPositionY;
				cardImage.transform.parent.localPosition += pos;
				cardImage.transform.parent.localScale = new Vector3(ucardCard.MoveSetting.UnitMagnification, ucardCard.MoveSetting.UnitMagnification, 1);
				inPTDot(cardImage);
			});
			StartCoroutine(request.Load(null, false, true));
		}

		/// <summary>
		/// Loads the stage's background texture, and only when a texture arrives shows it at scale
		/// 320 with z 100.
		/// </summary>
		public void ShowBackground()
		{
			StageStructure stage = quest.GetStageByIndex(questResult.StageLog.StageIndex);
			AssetBundleInfoStructure abInfo = stage.BgImageAbInfo;
			if (abInfo == null) {
				return;
			}

			AssetBundleRequestManager<Texture2D> request = new AssetBundleRequestManager<Texture2D>(abInfo);
			request.SetCallback((texture) => {
				if (texture != null) {
					BattleBg.SetActive(true);
					this.SetUITexture(BattleBg, texture);
					Transform t = BattleBg.transform;
					t.localScale = new Vector3(320f, 320f, 1f);
					t.localPosition = new Vector3(0, -112, 100);
				}
			});
			StartCoroutine(request.Load(null, false, true));
		}

		/// <summary>
		/// namePrefix picks which frames play: attack runs at 10 fps and any other motion at 5.
		/// Reset restarts the animation with the new settings.
		/// </summary>
		private void changeMotion(GameObject go, string type, bool isloop)
		{
			UISpriteAnimation spa = go.GetComponent<UISpriteAnimation>();
			if (spa) {
				spa.loop = isloop;
				spa.namePrefix = type;

				if (type != "attack") {
					spa.framesPerSecond = 5;
				} else {
					spa.framesPerSecond = 10;
				}
				
				spa.Reset();
			}
		}

		/// <summary>
		/// Stops OnUpdate's polling, then slides the dots out while the scene change starts at the
		/// same time.
		/// </summary>
		public void SceneChangeLoad()
		{
			isPlaying = false;
			StartCoroutine(outPTDot());
			StartCoroutine(GoNextScene());
		}

		/// <summary>
		/// Overload with a GameObject parameter, so NextWindow's SendMessage and direct calls both
		/// land here.
		/// </summary>
		public void SceneChangeLoad(GameObject go)
		{
			SceneChangeLoad();
		}
		
		/// <summary>
		/// MoveFrom puts the dot 340 to the right and moves it back to its current x over 1.5s,
		/// after a 0.5s delay. dotMoveOK then receives the same dot.
		/// </summary>
		private void inPTDot(GameObject go)
		{
			float tgtpos = go.transform.localPosition.x + 340;
			iTween.MoveFrom(go, iTween.Hash(new object[] {"delay", 0.5f, "islocal", true, "x", tgtpos, "time", 1.5f, "oncompletetarget", base.gameObject, "oncomplete", "dotMoveOK", "oncompleteparams", go}));
		}

		private void dotMoveOK(GameObject go)
		{
			changeMotion(go, "wait", true);
		}

		/// <summary>
		/// Starts one dot per frame, each moving 320 left over 0.5s.
		/// </summary>
		private IEnumerator outPTDot()
		{
			for (int i=0; i < Dots.transform.childCount; i++) {
				GameObject obj = (Dots.transform.GetChild(i).gameObject);
				yield return new WaitForEndOfFrame();
				float posx = obj.transform.localPosition.x - 320f;
				iTween.MoveTo(obj, iTween.Hash(new object[] {"islocal", true, "x", posx,"time", 0.5f}));
				yield return null;
			}
			yield return null;
		}

		/// <summary>
		/// Each level-up dot whose attack animation has stopped gets a looping 5 fps wait motion
		/// and leaves the list. Dots without a UISpriteAnimation are also dropped. Removal runs
		/// from the highest index down, so the earlier indices stay valid: for [0, 2], index 2 goes
		/// first. An empty list clears isPlaying.
		/// </summary>
		public override void OnUpdate()
		{
			if (isPlaying) {
				if (lvupUnit.Count > 0) {
					int i = 0;
					List<int> removelist = new List<int>();
					for (i = 0 ; i < lvupUnit.Count ; i++) {
						UISpriteAnimation spa = lvupUnit[i].GetComponent<UISpriteAnimation>();
						if (spa == null) {
							removelist.Add(i);
						} else if (!lvupUnit[i].GetComponent<UISpriteAnimation>().isPlaying) {
							UISpriteAnimation spanim = lvupUnit[i].GetComponent<UISpriteAnimation>();
							spanim.loop = true;
							spanim.namePrefix = "wait";
							spanim.framesPerSecond = 5;
							spanim.Reset();
							// Add Remove Number
							removelist.Add(i);
						}
					}
					if (removelist.Count > 0) {
						i = removelist.Count;
						while (i > 0) {
							lvupUnit.RemoveAt(removelist[i-1]);
							i--;
						}
					}
				} else {
					isPlaying = false;
				}
			}
		}

		public void AssignEventData()
		{
			assignRaidEventData();
			assignPvPEventData();
		}

		protected void assignRaidEventData()
		{
			if (user.St.RaidBoss == null) {
				return;
			}
		}

		/// <summary>
		/// Stores 1 under PvPDamageBonusChance when the event user has a damage bonus chance and no
		/// value is stored yet; an existing value is kept.
		/// </summary>
		protected void assignPvPEventData()
		{
			if (user.St.PvP == null) {
				return;
			}

			LocalStorageManager storage = new LocalStorageManager();
			bool isChance = user.St.PvP.EventUser.IsDamageBonusChance;
			if (isChance && !storage.HasValue("PvPDamageBonusChance")) {
				storage.Set("PvPDamageBonusChance", 1);
			}
		}
	}
}
