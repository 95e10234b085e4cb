/*
 * Runs the result screen shown after a quest stage, then picks the next scene. AfterInit reads the
 * stored result log and leaves at once through GoNextScene when there is no log, no stage log or
 * no clear. Otherwise it queues the names of the window methods in nextFunc. NextWindow takes one
 * name per tap and calls it through SendMessage, but only after tapOK has set nextOK. Mission
 * stamps queue gold steps in addBonus, which endpush adds into totalGoldBonus to redraw the gold
 * label. GoNextScene clears the stored helper and quest entries and routes to a story, newcomer or
 * quest scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace C
{
	public class TutorialQuestResultController : drataLorSceneBehaviour
	{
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
		public Models.User user;
		public Models.QuestStructure quest;
		public Models.QuestResultLogStructure questResult;
		public Utility.ResourceManager resourceManager;
		public C.Object.TableListViewController IndexListViewController;
		public C.Object.TableListViewController ItemListViewController;
		public C.Object.TableListViewController CardListViewController;
		/// <summary>
		/// Gold bonus steps, 2 for each mission PushStamp finds cleared. endpush takes one per
		/// call.
		/// </summary>
		private Queue<int> addBonus = new Queue<int>();
		/// <summary>
		/// Method names that NextWindow calls in order through SendMessage. Each name must match a
		/// method of this class that takes one GameObject.
		/// </summary>
		private Queue<string> nextFunc = new Queue<string>();
		/// <summary>
		/// Running bonus passed to SetBonusUp. It grows 2, 4, 6 as stamps land, so with all three
		/// missions it ends at 6.
		/// </summary>
		private int totalGoldBonus;
		/// <summary>
		/// Gold with the mission bonus taken out, worked out in SetBonusParam. It stays 0 when the
		/// result has no gold.
		/// </summary>
		private int normalGold;
		/// <summary>
		/// Tap gate. tapOK sets it after its delay and NextWindow clears it, so a second quick tap
		/// can't skip a window.
		/// </summary>
		private bool nextOK;
		/// <summary>
		/// Turns on OnUpdate's polling of lvupUnit. LvUpSe sets it; SceneChangeLoad clears it, and
		/// so does OnUpdate once the list is empty.
		/// </summary>
		private bool isPlaying;
		/// <summary>
		/// X scale of the experience bar at 100 percent. The gauge code scales every fraction by
		/// it.
		/// </summary>
		public float maxGaugeWidth = 255f;
		/// <summary>
		/// Dot sprites playing the one-shot attack motion after a card level-up. OnUpdate removes
		/// each one once its animation stops.
		/// </summary>
		private List<GameObject> lvupUnit = new List<GameObject>();

		public override void AfterInit()
		{
			user = Utility.Singleton<Utility.G>.Instance.User;
			questResult = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestResultStructure") as Models.QuestResultLogStructure;
			// A missing log, a missing stage log or an uncleared stage goes straight to
			// GoNextScene. Its first branch handles a null quest or result.
			if (questResult == null)
			{
				StartCoroutine(GoNextScene());
				return;
			}
			if (questResult.StageLog == null)
			{
				StartCoroutine(GoNextScene());
				return;
			}
			// The quest is looked up before the clear check, so GoNextScene can pick a scene from
			// it even for a failed stage.
			this.quest = Models.QuestStructure.Get(questResult.StageLog.QuestKey);
			if (!questResult.StageClear)
			{
				StartCoroutine(GoNextScene());
				return;
			}
			// Each result window needs a Contents/ScrollBox/PanelRoot child. If it is missing,
			// FindChild returns null and reading gameObject throws.
			IndexListViewController = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();
			ItemListViewController = ResultItem.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();
			CardListViewController = ResultCard.transform.FindChild("Contents/ScrollBox/PanelRoot").gameObject.GetComponent<C.Object.TableListViewController>();
			if (quest == null)
			{
				PopupArea.Instance.Show(FormatText.NO_DATA, null);
				StartCoroutine(GoNextScene());
				return;
			}
			// Runs before any window opens, so normalGold is set before the stamps call
			// SetBonusUp.
			SetBonusParam();
			// The queue order sets the window order: missions, items, cards, then the friend
			// offer. NextWindow may swap the friend offer for a scene change.
			nextFunc.Enqueue("renderResultMission");
			nextFunc.Enqueue("renderResultItem");
			nextFunc.Enqueue("renderResultCard");
			nextFunc.Enqueue("renderFriendPop");
			// Must exist before InitShowItems, because the texture load and every list object's
			// Init use it.
			resourceManager = new Utility.ResourceManager();
			StartCoroutine(InitShowItems());
		}

		/// <summary>
		/// Advances the result to the next window. The dequeued name is sent to this object with
		/// root, the parent of the tapped object, so the next render method can slide that window
		/// out. When the queue is empty, the scene changes.
		/// </summary>
		private void NextWindow(GameObject go)
		{
			if (!nextOK)
			{
				return;
			}
			nextOK = false;
			if (nextFunc.Count > 0)
			{
				GameObject root = go.transform.parent.gameObject;
				string item = nextFunc.Dequeue();
				// IndexOf of 0 means the name starts with "renderFriendPop".
				if (item.IndexOf("renderFriendPop") == 0)
				{
					Models.CachedUserStructure cachedUserStructure = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedHeler") as Models.CachedUserStructure;
					// With no stored helper, a helper who is already a friend, or a full friend
					// list, the friend window is skipped. SceneChangeLoad gets the tapped object
					// instead, and only its overload ignores that argument.
					if (cachedUserStructure == null || cachedUserStructure.IsFriend || user.St.FriendCount >= user.St.MaxFriendCount)
					{
						item = "SceneChangeLoad";
						root = go;
						SoundManager.Instance.PlaySE("SE012");
					}
				}
				gameObject.SendMessage(item, root);
			}
			else
			{
				SceneChangeLoad(null);
			}
		}

		private IEnumerator InitShowItems()
		{
			// The background loads on its own request, apart from the card and item textures.
			ShowBackground();
			List<Models.AssetBundleInfoStructure> abRequests = getAbRequests();
			// The title and result view are drawn only in the load callback. If no image is
			// requested, neither setQuestName nor UpdateView is called here.
			if (abRequests.Count > 0)
			{
				StartCoroutine(resourceManager.LoadTexture2D(abRequests, delegate
				{
					this.setQuestName();
					this.UpdateView();
				}));
			}
			yield return new WaitForEndOfFrame();
		}

		public void setQuestName()
		{
			GameObject obj = QuestTitle.transform.FindChild("QuestLabel").gameObject;
			UpdateText(obj, quest.Name);
			// The area label is written only when the quest has an area. Otherwise it keeps its
			// prefab text.
			Models.AreaStructure area = quest.Area;
			if (area != null)
			{
				GameObject areaLabel = QuestTitle.transform.FindChild("AreaLabel").gameObject;
				UpdateText(areaLabel, area.Name);
			}
		}

		/// <summary>
		/// Draws the deck and the experience gauge. After a user level-up it opens the level-up
		/// popup, whose own tapOK arms the next tap. Otherwise it arms a tap on the index window
		/// right away.
		/// </summary>
		public void UpdateView()
		{
			renderResultIndexContents();
			if (questResult.UpdateUserLevel >= 1)
			{
				StartCoroutine(renderUserLevelUpData());
			}
			else
			{
				StartCoroutine(tapOK(ResultIndex, true));
			}
			UpdateHeaderView();
		}

		/// <summary>
		/// Moves TouchEffect down, waits 0.35 s, then sets go's BoxCollider child to actv. When
		/// actv is true it brings the effect back up. nextOK opens only at the end, so taps during
		/// the move are ignored. The friend window passes false, so its own buttons handle input
		/// instead of the collider.
		/// </summary>
		private IEnumerator tapOK(GameObject go, bool actv)
		{
			iTween.MoveTo(TouchEffect, iTween.Hash("y", -260f, "time", 0.15f, "islocal", true));
			yield return new WaitForSeconds(0.35f);
			go.transform.FindChild("BoxCollider").gameObject.SetActive(actv);
			if (actv)
			{
				iTween.MoveTo(TouchEffect, iTween.Hash("y", -215f, "time", 0.15f, "islocal", true));
			}
			nextOK = true;
			yield return null;
		}

		/// <summary>
		/// Gathers the 140x140 images of the deck cards and gathered cards, plus item images, for
		/// one texture load. Null entries are skipped, and duplicates between deck and gathered
		/// cards are kept.
		/// </summary>
		private List<Models.AssetBundleInfoStructure> getAbRequests()
		{
			List<Models.AssetBundleInfoStructure> list = new List<Models.AssetBundleInfoStructure>();
			foreach (Models.UserCardStructure item in user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards())
			{
				if (item != null)
				{
					list.Add(item.Card.Image140x140AbInfo);
				}
			}
			List<Models.UserCardStructure> gatherUcardList = getGatherUcardList();
			foreach (Models.UserCardStructure gatheredUcard in gatherUcardList)
			{
				if (gatheredUcard != null)
				{
					list.Add(gatheredUcard.Card.Image140x140AbInfo);
				}
			}
			List<Models.ItemStructure> gatherItemList = getGatherItemList();
			foreach (Models.ItemStructure gatheredItem in gatherItemList)
			{
				if (gatheredItem != null)
				{
					list.Add(gatheredItem.ImageAssetBundleInfo);
				}
			}
			return list;
		}

		private void SetBonusParam()
		{
			// Each cleared mission adds 2, which means 20 percent more gold, so num runs from 0 to
			// 6.
			int num = questResult.ClearBlockedRateMission ? 2 : 0;
			num += (questResult.ClearAllAliveMission ? 2 : 0);
			num += (questResult.ClearFinishLskillMission ? 2 : 0);
			if (questResult.Gold > 0)
			{
				// Divides the bonus back out of the awarded gold. For example, Gold 150 with two
				// missions gives num 4 and a divisor of 1.4, so normalGold is (int)107.14, which
				// is 107.
				float goldDivisor = (float)(10 + num) / 10f;
				normalGold = (int)((float)questResult.Gold / goldDivisor);
			}
			GameObject obj = BonusParts.transform.FindChild("GoldNum").gameObject;
			// The bonus label shows the full awarded gold, with a colour tag in front when any
			// mission was cleared. The gold label starts at the base amount with +0% and grows as
			// endpush calls SetBonusUp.
			UpdateText(obj, string.Format("{0}{1}", (num > 0) ? "[ffff99]" : string.Empty, questResult.Gold));
			obj = GoldParts.transform.FindChild("GoldNum").gameObject;
			UpdateText(obj, string.Format("{0}(+0%)", (num > 0) ? normalGold : questResult.Gold));
		}

		/// <summary>
		/// Only the ones digit of UpMag is kept, and it is printed before a literal "0%". So UpMag
		/// 4 gives factor 1.4 and "+40%", and normalGold 107 becomes (int)149.8, which is 149.
		/// </summary>
		private void SetBonusUp(int UpMag)
		{
			int num = 1;
			num += UpMag / 10;
			UpMag %= 10;
			float bonusFactor = (float)(UpMag + 10) / 10f;
			int bonusGold = (int)((float)normalGold * bonusFactor);
			GameObject gameObject = GoldParts.transform.FindChild("GoldNum").gameObject;
			UpdateText(gameObject, string.Format("[ffff99]{0}(+{1}0%)", bonusGold, UpMag));
			// Turning the tween off, resetting it and turning it back on replays the scale pulse
			// on every bonus step.
			TweenScale component = gameObject.GetComponent<TweenScale>();
			if ((bool)component)
			{
				component.enabled = false;
				component.Reset();
				component.enabled = true;
			}
		}

		private void renderResultIndexContents()
		{
			bool lvp = questResult.UpdateUserLevel > 0;
			GameObject gameObject = ResultIndex.transform.FindChild("Contents").gameObject;
			List<Models.UserCardStructure> deckList = user.St.GetDeck(questResult.StageLog.SelectDeckKey).Ucards();
			// During tutorial step "QuestResult01", cards with Id "0164" are left out of the shown
			// deck. Null slots stay, and SetUserDeckCardList skips them.
			if ((UnityEngine.Object)TutorialV2.TutorialV2Controller.Instance != (UnityEngine.Object)null && TutorialV2.TutorialV2Controller.Instance.CurrentStep != null)
			{
				string stepName = TutorialV2.TutorialV2Controller.Instance.CurrentStep.StepName;
				if (stepName == "QuestResult01")
				{
					deckList = deckList.FindAll((Models.UserCardStructure ucard) => ucard == null || (ucard != null && ucard.Card.Id != "0164"));
				}
			}
			StartCoroutine(SetUserDeckCardList(deckList, IndexListViewController, lvp));
			GameObject experienceNum = gameObject.transform.FindChild("ExperienceGauge/ExperienceNum").gameObject;
			UpdateText(experienceNum, questResult.UpdateUserKeiken.ToString());
			GameObject nextExpLabel = gameObject.transform.FindChild("ExperienceGauge/NextLevel/ExpLabel").gameObject;
			UpdateText(nextExpLabel, Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken.ToString());
			GameObject experienceGauge = gameObject.transform.FindChild("ExperienceGauge").gameObject;
			float expRatio = 0f;
			// The ratio stays 0 unless current experience lies in (0, NextKeiken]. This keeps the
			// bar between empty and full.
			if (Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken > 0 && Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken <= Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken)
			{
				expRatio = (float)Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken / (float)Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken;
			}
			if (!lvp)
			{
				// Without a level-up, the bar grows from before the gain to now. For example, with
				// NextKeiken 200, CurrentKeiken 150 and a gain of 50, it runs from 127.5 to
				// 191.25.
				int prevKeiken = Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken - questResult.UpdateUserKeiken;
				if (prevKeiken < 0)
				{
					prevKeiken = 0;
				}
				GameObject bar = experienceGauge.transform.FindChild("Bar").gameObject;
				Vector3 localScale = bar.transform.localScale;
				float startWidth = 0f;
				if (prevKeiken > 0 && prevKeiken <= Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken)
				{
					startWidth = maxGaugeWidth * ((float)prevKeiken / (float)Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken);
				}
				float endWidth = maxGaugeWidth * expRatio;
				bar.transform.localScale = new Vector3(startWidth, localScale.y, localScale.z);
				TweenScale begin = TweenScale.Begin(bar, 1.5f, new Vector3(endWidth, localScale.y, localScale.z));
				begin.from = new Vector3(startWidth, localScale.y, localScale.z);
			}
			else
			{
				// num is the level before the quest. Its table Keiken is used as the length of the
				// old bar, which then fills to full width. The new level's progress is drawn later
				// by gaugeMovStart.
				int num = user.St.Level - questResult.UpdateUserLevel;
				int keiken = Models.UserLevelTableStructure.GetByLevel(num).Keiken;
				// overflowKeiken is the experience that spilled into the new level. For example, with keiken
				// 100, UpdateUserKeiken 70 and CurrentKeiken 30, overflowKeiken is 40 and the bar starts at
				// 60/100 of full width.
				int overflowKeiken = questResult.UpdateUserKeiken - user.St.CurrentKeiken;
				int startKeiken = keiken - overflowKeiken;
				if (startKeiken < 0)
				{
					startKeiken = 0;
				}
				GameObject bar = experienceGauge.transform.FindChild("Bar").gameObject;
				Vector3 barScale = bar.transform.localScale;
				float startWidth = 0f;
				if (startKeiken > 0 && startKeiken <= keiken)
				{
					startWidth = maxGaugeWidth * ((float)startKeiken / (float)keiken);
				}
				float endWidth = maxGaugeWidth;
				bar.transform.localScale = new Vector3(startWidth, barScale.y, barScale.z);
				TweenScale barTween = TweenScale.Begin(bar, 1.5f, new Vector3(endWidth, barScale.y, barScale.z));
				barTween.from = new Vector3(startWidth, barScale.y, barScale.z);
			}
		}

		/// <summary>
		/// Runs after the level-up popup closes. It resets the bar to zero and fills it over 1.5 s
		/// to the current ratio within the new level.
		/// </summary>
		private void gaugeMovStart()
		{
			GameObject gameObject = ResultIndex.transform.FindChild("Contents").gameObject;
			GameObject experienceGauge = gameObject.transform.FindChild("ExperienceGauge").gameObject;
			GameObject bar = experienceGauge.transform.FindChild("Bar").gameObject;
			Vector3 localScale = bar.transform.localScale;
			bar.transform.localScale = new Vector3(0f, localScale.y, localScale.z);
			float num = 0f;
			if (Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken > 0 && Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken <= Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken)
			{
				num = (float)Utility.Singleton<Utility.G>.Instance.User.St.CurrentKeiken / (float)Utility.Singleton<Utility.G>.Instance.User.St.NextKeiken;
			}
			float startWidth = 0f;
			float endWidth = maxGaugeWidth * num;
			bar.transform.localScale = new Vector3(startWidth, localScale.y, localScale.z);
			TweenScale begin = TweenScale.Begin(bar, 1.5f, new Vector3(endWidth, localScale.y, localScale.z));
			begin.from = new Vector3(startWidth, localScale.y, localScale.z);
		}

		/// <summary>
		/// Called through SendMessage with the previous window's root. tapOK arms the next tap on
		/// this window. MoveToLeft gets go's name and the ResultWindow method name, and
		/// ResultWindow deactivates a UIRoot child by that name.
		/// </summary>
		private void renderResultItem(GameObject go)
		{
			StartCoroutine(tapOK(ResultItem, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultItem.SetActive(true);
			GameObject gameObject = ResultItem.transform.FindChild("Contents").gameObject;
			GameObject empty = gameObject.transform.FindChild("Empty").gameObject;
			List<Models.ItemStructure> gatherItemList = getGatherItemList();
			// The Empty placeholder is hidden only when there are items to list.
			if (gatherItemList.Count > 0)
			{
				empty.SetActive(false);
				StartCoroutine(SetItemList(gatherItemList, ItemListViewController));
			}
		}

		/// <summary>
		/// Looks up the object tagged UIRoot and deactivates its child named name, if one is found.
		/// </summary>
		private void ResultWindow(string name)
		{
			GameObject gameObject = GameObject.FindWithTag("UIRoot").gameObject;
			GameObject window = gameObject.transform.FindChild(name).gameObject;
			if ((bool)window)
			{
				window.SetActive(false);
			}
		}

		/// <summary>
		/// Same pattern as renderResultItem, but lists the gathered user cards and marks new ones.
		/// </summary>
		private void renderResultCard(GameObject go)
		{
			StartCoroutine(tapOK(ResultCard, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultCard.SetActive(true);
			GameObject gameObject = ResultCard.transform.FindChild("Contents").gameObject;
			GameObject empty = gameObject.transform.FindChild("Empty").gameObject;
			List<Models.UserCardStructure> gatherUcardList = getGatherUcardList();
			if (gatherUcardList.Count > 0)
			{
				empty.SetActive(false);
				StartCoroutine(SetUserCardList(getGatherUcardList(), CardListViewController));
			}
		}

		/// <summary>
		/// Shows the helper used in the quest and offers a friend request, but only when a helper
		/// is stored and is not yet a friend. Otherwise it goes to the next scene.
		/// </summary>
		private void renderFriendPop(GameObject go)
		{
			Models.CachedUserStructure cachedUserStructure = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedHeler") as Models.CachedUserStructure;
			if (cachedUserStructure != null && !cachedUserStructure.IsFriend)
			{
				StartCoroutine(tapOK(FriendPop, false));
				Transform transform = FriendPop.transform.FindChild("Contents");
				bool flag = false;
				// flag means no request can be offered: the friend limit of the user's current
				// level is reached, the helper is already a friend, or IsFriendRequestFromUser is
				// true for the helper. The popup then shows only an OK button.
				if (user.St.FriendCount >= Models.UserLevelTableStructure.GetByLevel(user.St.Level).MaxFriendCount)
				{
					flag = true;
				}
				else if (user.St.IsFriend(cachedUserStructure.Id))
				{
					flag = true;
				}
				else if (user.St.IsFriendRequestFromUser(cachedUserStructure.Id))
				{
					flag = true;
				}
				SoundManager.Instance.PlaySE("SE012");
				MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
				FriendPop.SetActive(true);
				// The helper card is built from HelperPrefab under Contents/Helper and filled from
				// the cached user.
				GameObject gameObject = GetInstantiate(HelperPrefab);
				gameObject.transform.parent = transform.FindChild("Helper");
				gameObject.transform.localPosition = new Vector3(1.75f, 1f, 1f);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				C.Quest.Object.HelperObject component = gameObject.GetComponent<C.Quest.Object.HelperObject>();
				component.Init(cachedUserStructure);
				component.UpdateView();
				GameObject ptReward = transform.FindChild("text/pt_reward").gameObject;
				GameObject ptTotal = transform.FindChild("text/pt_total").gameObject;
				// pt_reward shows the helper's GachaPt value and pt_total the user's.
				UpdateText(ptReward, string.Format("{0}pt", cachedUserStructure.GachaPt));
				UpdateText(ptTotal, string.Format("{0}pt", user.St.GachaPt));
				if (flag)
				{
					GameObject btnEnter = transform.FindChild("Buttons/BtnEnter").gameObject;
					GameObject excuseText = transform.FindChild("text/Excuse").gameObject;
					SetButtonEvent(btnEnter, "OnClick", this.gameObject, "friendPopEnd", true);
					btnEnter.SetActive(true);
					excuseText.SetActive(false);
				}
				else
				{
					GameObject btnYes = transform.FindChild("Buttons/BtnYes").gameObject;
					GameObject btnNo = transform.FindChild("Buttons/BtnNo").gameObject;
					SetButtonEvent(btnYes, "OnClick", this.gameObject, "friendOK", true);
					SetButtonEvent(btnNo, "OnClick", this.gameObject, "friendPopEnd", true);
					btnYes.SetActive(true);
					btnNo.SetActive(true);
				}
			}
			else
			{
				StartCoroutine(GoNextScene());
			}
		}

		/// <summary>
		/// Turns off the click handlers on Yes and No so no second request can be sent while the
		/// window closes. BtnEnter is not touched.
		/// </summary>
		private void btnCompOff()
		{
			Transform transform = FriendPop.transform.FindChild("Contents");
			GameObject gameObject = transform.FindChild("Buttons/BtnYes").gameObject;
			GameObject btnNo = transform.FindChild("Buttons/BtnNo").gameObject;
			UIButtonMessage component = gameObject.GetComponent<UIButtonMessage>();
			if ((bool)component)
			{
				component.enabled = false;
			}
			component = btnNo.GetComponent<UIButtonMessage>();
			if ((bool)component)
			{
				component.enabled = false;
			}
		}

		/// <summary>
		/// Checks the existing friend state before sending. Each refusal popup closes through
		/// friendPopEnd. A request goes out only when no friendship or pending request exists
		/// either way.
		/// </summary>
		private void friendOK()
		{
			Models.FriendRequest friendRequest = new Models.FriendRequest();
			Models.CachedUserStructure cachedUserStructure = Utility.Singleton<Utility.G>.Instance.Storage.Get("QuestSelectedHeler") as Models.CachedUserStructure;
			if (cachedUserStructure != null)
			{
				string id = cachedUserStructure.Id;
				if (user.St.IsFriend(id))
				{
					PopupArea.Instance.Show(FormatText.FRIEND_ALREADY, friendPopEnd);
				}
				else if (user.St.IsFriendRequestFromUser(id))
				{
					PopupArea.Instance.Show(FormatText.FRIEND_REQUESTED, friendPopEnd);
				}
				else if (user.St.IsFriendRequestToUser(id))
				{
					PopupArea.Instance.Show(FormatText.FRIEND_WAS_REQUESTED, friendPopEnd);
				}
				else
				{
					friendRequest.St.RequestUserId = id;
					// A popup with friendPopEnd follows only a true result. On false nothing more
					// happens here, and the window stays open.
					StartCoroutine(friendRequest.Process(delegate(bool result)
					{
						if (result)
						{
							PopupArea.Instance.Show(FormatText.FRIEND_SEND_REQUEST, friendPopEnd);
						}
					}));
				}
			}
		}

		/// <summary>
		/// Starts the TweenPosition components in group 2 on the friend window's Contents, then
		/// changes scene while they play.
		/// </summary>
		private void friendPopEnd()
		{
			btnCompOff();
			Transform transform = FriendPop.transform.FindChild("Contents");
			TweenPosition[] components = transform.GetComponents<TweenPosition>();
			for (int i = 0; i < components.Length; i++)
			{
				if (components[i].tweenGroup == 2)
				{
					components[i].enabled = true;
				}
			}
			StartCoroutine(GoNextScene());
		}

		/// <summary>
		/// Opens the mission window and starts the stamp sequence that drives the gold bonus.
		/// </summary>
		private void renderResultMission(GameObject go)
		{
			StartCoroutine(tapOK(ResultMission, true));
			SoundManager.Instance.PlaySE("SE012");
			MoveToLeft(go, "ResultWindow", go.name, -330, 34, 0f, 0.4f);
			ResultMission.SetActive(true);
			StartCoroutine(SetUpStamp());
		}

		/// <summary>
		/// Sets every stamp's look, then pushes them in order. Each push returns the wait before
		/// the next: 0.2 s for a cleared mission, 0 otherwise. There is an extra 0.35 s lead-in
		/// only when the first mission was cleared. PushStamp overwrites the Delay it is given.
		/// </summary>
		private IEnumerator SetUpStamp()
		{
			Transform MissionBox = ResultMission.transform.FindChild("Contents/MissionBox");
			setStampImage(MissionBox.FindChild("MissionParts1/Stamp").gameObject, questResult.ClearBlockedRateMission);
			setStampImage(MissionBox.FindChild("MissionParts2/Stamp").gameObject, questResult.ClearAllAliveMission);
			setStampImage(MissionBox.FindChild("MissionParts3/Stamp").gameObject, questResult.ClearFinishLskillMission);
			float Delay = 0f;
			if (questResult.ClearBlockedRateMission)
			{
				yield return new WaitForSeconds(0.35f);
			}
			Delay = PushStamp(MissionBox.FindChild("MissionParts1/Stamp").gameObject, questResult.ClearBlockedRateMission, Delay);
			yield return new WaitForSeconds(Delay);
			Delay = PushStamp(MissionBox.FindChild("MissionParts2/Stamp").gameObject, questResult.ClearAllAliveMission, Delay);
			yield return new WaitForSeconds(Delay);
			PushStamp(MissionBox.FindChild("MissionParts3/Stamp").gameObject, questResult.ClearFinishLskillMission, Delay);
			yield return null;
		}

		/// <summary>
		/// A cleared mission gets the mission_stamp sprite tinted black at 0.7 alpha. An uncleared
		/// one gets the grayout sprite in opaque white.
		/// </summary>
		private void setStampImage(GameObject stmp, bool Success)
		{
			if (Success)
			{
				UISprite component = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				component.color = new Color(0f, 0f, 0f, 0.7f);
				component.spriteName = "mission_stamp";
			}
			else
			{
				UISprite stampSprite = stmp.transform.FindChild("Stamp").GetComponent<UISprite>();
				stampSprite.color = new Color(1f, 1f, 1f, 1f);
				stampSprite.spriteName = "mission_stamp_grayout";
			}
		}

		/// <summary>
		/// For a cleared mission, it activates the Stamp_push child and queues one bonus step of 2
		/// for endpush.
		/// </summary>
		private float PushStamp(GameObject stmp, bool Success, float delay)
		{
			if (Success)
			{
				GameObject gameObject = stmp.transform.FindChild("Stamp_push").gameObject;
				gameObject.SetActive(true);
				delay = 0.2f;
				addBonus.Enqueue(2);
			}
			else
			{
				delay = 0f;
			}
			return delay;
		}

		/// <summary>
		/// Each call takes at most one queued step. With all three missions, the label reads +20%,
		/// +40% and +60% in turn. Extra calls redraw the same total.
		/// </summary>
		public void endpush()
		{
			SoundManager.Instance.PlaySE("SE068");
			if (addBonus.Count > 0)
			{
				totalGoldBonus += addBonus.Dequeue();
			}
			SetBonusUp(totalGoldBonus);
		}

		/// <summary>
		/// The 1.5 s wait matches the gauge tween, so the popup appears after the bar fills.
		/// </summary>
		private IEnumerator renderUserLevelUpData()
		{
			int oldLv = user.St.Level - questResult.UpdateUserLevel;
			yield return new WaitForSeconds(1.5f);
			SoundManager.Instance.PlaySE("Jingle005");
			ResultIndex.transform.FindChild("UserLvup").gameObject.SetActive(true);
			GameObject levelUpData = ResultIndex.transform.FindChild("UserLvup/LevelupData").gameObject;
			GameObject level = levelUpData.transform.FindChild("LevelupMessage").gameObject;
			GameObject levelUpNum = level.transform.FindChild("LevelupNum").gameObject;
			UpdateText(levelUpNum, string.Format("レベルが[33CCFF] {0}→{1} [ffffff]になった", oldLv, user.St.Level));
			GameObject levelUpInfo = levelUpData.transform.FindChild("LevelupData").gameObject;
			GameObject physical = levelUpInfo.transform.FindChild("Physical").gameObject;
			GameObject Data = levelUpInfo.transform.FindChild("Data").gameObject;
			int lv = Utility.Singleton<Utility.G>.Instance.User.St.Level;
			oldLv = lv - questResult.UpdateUserLevel;
			Models.UserLevelTableStructure userLevelTable = Models.UserLevelTableStructure.GetByLevel(lv);
			int qpt = userLevelTable.MaxQuestPt;
			int fnum = userLevelTable.MaxFriendCount;
			int dcost = userLevelTable.DeckPt;
			int subqpt = 0;
			int subfnum = 0;
			int subcost = 0;
			// The gains are the differences between the new and old level table rows. When oldLv
			// is 0 or less, they stay 0 and no lines are shown.
			if (oldLv > 0)
			{
				Models.UserLevelTableStructure userOldLevelTable = Models.UserLevelTableStructure.GetByLevel(oldLv);
				subqpt = qpt - userOldLevelTable.MaxQuestPt;
				subfnum = fnum - userOldLevelTable.MaxFriendCount;
				subcost = dcost - userOldLevelTable.DeckPt;
			}
			Vector3 pos = physical.transform.localPosition;
			string text = string.Empty;
			// Only stats that grew get a line, with the new maximum shown. For example, a higher
			// quest point maximum alone gives one line and no newline.
			if (subqpt > 0)
			{
				text += string.Format(FormatText.QUEST_RESULT_UP_QUEST_PT, qpt);
			}
			if (subfnum > 0)
			{
				if (text.Length > 0)
				{
					text += "\n";
				}
				text += string.Format(FormatText.QUEST_RESULT_UP_FRIEND_MAX_NUM, fnum);
			}
			if (subcost > 0)
			{
				if (text.Length > 0)
				{
					text += "\n";
				}
				text += string.Format(FormatText.QUEST_RESULT_UP_COST_MAX_NUM, dcost);
			}
			// With no stat growth, Data keeps its prefab text and LabelMessage moves to y -95.
			if (subqpt < 1 && subfnum < 1 && subcost < 1)
			{
				GameObject LabelMessage = levelUpInfo.transform.FindChild("LabelMessage").gameObject;
				pos = LabelMessage.transform.localPosition;
				pos.y = -95f;
				LabelMessage.transform.localPosition = pos;
			}
			else
			{
				UpdateText(Data, text);
			}
			GameObject lvup = ResultIndex.transform.FindChild("UserLvup").gameObject;
			// Enables the popup's collider and nextOK. CloseLevelUpWindow then closes it and
			// hideLevelUpWindow arms the index window.
			StartCoroutine(tapOK(lvup, true));
			yield return null;
		}

		/// <summary>
		/// Resolves each gathered card id through the user's cards in order. Repeated ids give
		/// repeated entries.
		/// </summary>
		private List<Models.UserCardStructure> getGatherUcardList()
		{
			List<Models.UserCardStructure> list = new List<Models.UserCardStructure>();
			List<string>.Enumerator enumerator = questResult.UcardIds.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				Models.UserCardStructure ucard = user.St.GetUcard(current);
				list.Add(ucard);
			}
			return list;
		}

		/// <summary>
		/// Removes duplicate item ids and keeps the first occurrence. For example, ids a, b, a give
		/// [a, b], and SetItemList shows a count of 2 for a from ItemIds. A lookup that returns
		/// null never matches, so each such id adds another null.
		/// </summary>
		private List<Models.ItemStructure> getGatherItemList()
		{
			List<Models.ItemStructure> list = new List<Models.ItemStructure>();
			foreach (string itemId in questResult.ItemIds)
			{
				Models.ItemStructure item = Models.ItemStructure.Get(itemId);
				int num = list.FindIndex((Models.ItemStructure x) => x != null && x.Id == itemId);
				if (num == -1)
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Waits one frame, then adds one list object per non-null item, one frame apart. The sound
		/// plays 0.5 s after the last item.
		/// </summary>
		public IEnumerator SetItemList(List<Models.ItemStructure> items, C.Object.TableListViewController listViewController)
		{
			yield return null;
			for (int i = 0; i < items.Count; i++)
			{
				Models.ItemStructure item = items[i];
				if (item != null)
				{
					GameObject gameObject = GetInstantiate(ItemPrefab);
					C.Quest.Object.ResultItemObject component = gameObject.GetComponent<C.Quest.Object.ResultItemObject>();
					// AddListGameObject returns the slot that SetPosition uses to place the
					// object.
					int position = listViewController.AddListGameObject(gameObject);
					component.Init(item, resourceManager);
					component.SetPosition(position, listViewController);
					component.GetItemNum = questResult.ItemIds.FindAll((string x) => x == item.Id).Count;
					component.UpdateView();
					component.Open();
					yield return null;
				}
			}
			yield return new WaitForSeconds(0.5f);
			SoundManager.Instance.PlaySE("SE029");
			yield break;
		}

		/// <summary>
		/// Adds one result card per non-null entry, one frame apart. The sound after 0.5 s plays
		/// only when at least one card is new.
		/// </summary>
		public IEnumerator SetUserCardList(List<Models.UserCardStructure> ucards, C.Object.TableListViewController listViewController)
		{
			bool newGetFlag = false;
			int i = 0;
			while (i < ucards.Count)
			{
				Models.UserCardStructure ucard = ucards[i];
				if (ucard == null)
				{
					i++;
					continue;
				}
				GameObject go = GetInstantiate(ResultCardPrefab);
				C.Quest.Object.ResultUnitObject uo = go.GetComponent<C.Quest.Object.ResultUnitObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, resourceManager);
				uo.SetPosition(position, listViewController);
				uo.UpdateView();
				bool GETFlag = checkNewCard(ucard);
				if (GETFlag)
				{
					uo.newGetUnit();
					newGetFlag = true;
				}
				yield return null;
				int num = i + 1;
				i = num;
			}
			if (newGetFlag)
			{
				yield return new WaitForSeconds(0.5f);
				SoundManager.Instance.PlaySE("SE026");
			}
		}

		/// <summary>
		/// A card counts as new when its Id is in NewUcardIds.
		/// </summary>
		private bool checkNewCard(Models.UserCardStructure ucard)
		{
			bool flag = false;
			if (questResult.NewUcardIds.IndexOf(ucard.Id) > -1)
			{
				flag = true;
			}
			return flag;
		}

		/// <summary>
		/// The first pass counts non-null cards so the dots can be centred 64 apart. For example, a
		/// count of 3 gives startPos -64 and dots at -64, 0 and 64. Dots needs at least as many
		/// children as non-null cards.
		/// </summary>
		public IEnumerator SetUserDeckCardList(List<Models.UserCardStructure> ucards, C.Object.TableListViewController listViewController, bool lvup)
		{
			yield return null;
			int index = 0;
			int count = 0;
			int j = 0;
			while (j < ucards.Count)
			{
				if (ucards[j] == null)
				{
					j++;
					continue;
				}
				count++;
				int num = j + 1;
				j = num;
			}
			float startPos = (count - 1) * -32;
			int i = 0;
			while (i < ucards.Count)
			{
				Models.UserCardStructure ucard = ucards[i];
				if (ucard == null)
				{
					i++;
					continue;
				}
				GameObject go = GetInstantiate(ResultDeckCardPrefab);
				C.Quest.Object.ResultDeckCardObject uo = go.GetComponent<C.Quest.Object.ResultDeckCardObject>();
				int position = listViewController.AddListGameObject(go);
				uo.Init(ucard, resourceManager);
				// Per-card result data is applied only when the log has an entry for that card.
				if (questResult.UpdateUcardData.ContainsKey(ucard.Id))
				{
					uo.SetQuestResultLog(questResult.UpdateUcardData[ucard.Id]);
				}
				uo.SetPosition(position, listViewController);
				uo.UpdateView();
				Transform parent = Dots.transform.GetChild(index);
				GameObject gameObject = parent.transform.FindChild("Base/sprite").gameObject;
				loadImage(gameObject, ucard);
				Vector3 localPosition = parent.transform.localPosition;
				localPosition.x = startPos + (float)index * 64f;
				parent.transform.localPosition = localPosition;
				index++;
				yield return null;
				int num = i + 1;
				i = num;
			}
			// With a user level-up, the card level-up display waits for hideLevelUpWindow.
			if (!lvup)
			{
				DeckCardUpdateView();
			}
		}

		/// <summary>
		/// Waits 1 s, then plays every level-up dot's attack motion once. Setting isPlaying
		/// afterwards lets OnUpdate return each dot to its wait loop when done.
		/// </summary>
		private IEnumerator LvUpSe()
		{
			yield return new WaitForSeconds(1f);
			SoundManager.Instance.PlaySE("SE025");
			int i = 0;
			while (i < lvupUnit.Count)
			{
				changeMotion(lvupUnit[i], "attack", false);
				i++;
			}
			isPlaying = true;
		}

		/// <summary>
		/// Pairs the i-th PanelRoot child with the i-th Dots child, the order SetUserDeckCardList
		/// uses. Dots whose card reports a level-up gauge join lvupUnit.
		/// </summary>
		private void DeckCardUpdateView()
		{
			Transform transform = ResultIndex.transform.FindChild("Contents/ScrollBox/PanelRoot");
			int childCount = transform.childCount;
			bool flag = false;
			for (int i = 0; i < childCount; i++)
			{
				GameObject gameObject = transform.GetChild(i).gameObject;
				C.Quest.Object.ResultDeckCardObject component = gameObject.GetComponent<C.Quest.Object.ResultDeckCardObject>();
				if ((bool)component && component.renderLvUpGauge())
				{
					if (Dots.transform.childCount > i)
					{
						GameObject item = Dots.transform.GetChild(i).FindChild("Base/sprite").gameObject;
						lvupUnit.Add(item);
					}
					flag = true;
				}
			}
			if (flag)
			{
				StartCoroutine(LvUpSe());
			}
		}

		/// <summary>
		/// Grows the popup 20 percent over 0.5 s and fades it over 0.4 s. iTween then calls
		/// hideLevelUpWindow on this object. The collider goes off at once to stop repeat taps.
		/// </summary>
		public void CloseLevelUpWindow()
		{
			SoundManager.Instance.PlaySE("SE010");
			GameObject gameObject = ResultIndex.transform.FindChild("UserLvup").gameObject;
			GameObject levelUpData = gameObject.transform.FindChild("LevelupData").gameObject;
			GameObject effects = gameObject.transform.FindChild("Effects").gameObject;
			Vector3 localScale = gameObject.transform.localScale;
			localScale.x *= 1.2f;
			localScale.y *= 1.2f;
			iTween.ScaleTo(gameObject, iTween.Hash("scale", localScale, "time", 0.5f, "oncomplete", "hideLevelUpWindow", "oncompletetarget", this.gameObject));
			TweenAlpha.Begin(gameObject, 0.4f, 0f).from = 1f;
			TweenAlpha.Begin(levelUpData, 0.4f, 0f).from = 1f;
			effects.SetActive(false);
			gameObject.transform.FindChild("BoxCollider").gameObject.SetActive(false);
		}

		/// <summary>
		/// Refills the gauge for the new level, runs the card level-up display, and re-enables the
		/// index collider so the next tap works.
		/// </summary>
		public void hideLevelUpWindow()
		{
			gaugeMovStart();
			DeckCardUpdateView();
			ResultIndex.transform.FindChild("BoxCollider").gameObject.SetActive(true);
		}

		/// <summary>
		/// Turning off the tapped button's handler stops a second press from firing again.
		/// </summary>
		public void endResult(GameObject go)
		{
			SoundManager.Instance.PlaySE("SE012");
			UIButtonMessage component = go.GetComponent<UIButtonMessage>();
			if ((bool)component)
			{
				component.enabled = false;
			}
		}

		public IEnumerator GoNextScene()
		{
			// The stored helper and quest selection are cleared first so they don't carry over
			// into the next quest.
			Utility.Singleton<Utility.G>.Instance.Storage.Remove("QuestSelectedHeler");
			Utility.Singleton<Utility.G>.Instance.Storage.Remove("QuestSelectedQuest");
			if (quest == null || questResult == null || questResult.StageLog == null)
			{
				// Fallback when the result data is incomplete. It goes to QuestShow unless the
				// quest has no area or the stage was cleared, and then to QuestIndex.
				string NextScene = "QuestShow";
				if (quest != null)
				{
					if (quest.Area == null)
					{
						NextScene = "QuestIndex";
					}
					else if (questResult != null && questResult.StageClear)
					{
						NextScene = "QuestIndex";
					}
				}
				yield return StartCoroutine(ChangeScene(NextScene, "default"));
			}
			else
			{
				Models.StageStructure stage = quest.GetStageByIndex(questResult.StageLog.StageIndex);
				string NextScene = "QuestIndex";
				if (quest.Area == null)
				{
					NextScene = "QuestIndex";
				}
				else if (questResult.StageClear)
				{
					if (quest.QuestType == "main" && questResult.ClearQuest)
					{
						NextScene = "QuestIndex";
					}
					else
					{
						NextScene = "QuestShow";
					}
				}
				Models.StoryStructure stageEndStory = stage.EndStory;
				// An end story plays after the Newcomer scene when new cards were gained. The
				// StoryNextScene key carries the routed scene onward.
				if (stageEndStory != null)
				{
					if (questResult.NewUcardIds.Count > 0)
					{
						removeNotNewCards();
						Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerNextSceneName", "Story");
						Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerGachaLog", questResult.CardGetLog);
						Utility.Singleton<Utility.G>.Instance.Storage.Set("StoryNextScene", NextScene);
						Utility.Singleton<Utility.G>.Instance.Storage.Set("StoryCurrentSelectId", stageEndStory.Id);
						yield return StartCoroutine(ChangeScene("Newcomer", "default"));
					}
					else
					{
						Utility.Singleton<Utility.G>.Instance.Storage.Set("StoryNextScene", NextScene);
						Utility.Singleton<Utility.G>.Instance.Storage.Set("StoryCurrentSelectId", stageEndStory.Id);
						yield return StartCoroutine(ChangeScene("Story", "default"));
					}
				}
				else if (questResult.NewUcardIds.Count > 0)
				{
					removeNotNewCards();
					Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerNextSceneName", NextScene);
					Utility.Singleton<Utility.G>.Instance.Storage.Set("NewCommerGachaLog", questResult.CardGetLog);
					yield return StartCoroutine(ChangeScene("Newcomer", "default"));
				}
				else
				{
					yield return StartCoroutine(ChangeScene(NextScene, "default"));
				}
			}
		}

		/// <summary>
		/// Removes every not-new entry from three parallel lists, using the flags list. The
		/// decrement and increment keep the index in place after a removal. For example, flags T,
		/// F, F, T leave two entries. UcardKeys and NewCardFlgs must be at least as long as
		/// CardKeys.
		/// </summary>
		private void removeNotNewCards()
		{
			if (questResult.CardGetLog == null)
			{
				return;
			}
			int num = 0;
			while (num < questResult.CardGetLog.CardKeys.Count)
			{
				if (!questResult.CardGetLog.NewCardFlgs[num])
				{
					questResult.CardGetLog.NewCardFlgs.RemoveAt(num);
					questResult.CardGetLog.CardKeys.RemoveAt(num);
					questResult.CardGetLog.UcardKeys.RemoveAt(num);
					num--;
				}
				num = num + 1;
			}
		}

		/// <summary>
		/// Loads the card's dot material. When it arrives, the dot starts its 5 fps wait animation,
		/// the parent's x and y are shifted by the card's centre position, and the parent is scaled
		/// by UnitMagnification. The dot then slides in.
		/// </summary>
		private void loadImage(GameObject cardImage, Models.UserCardStructure ucard)
		{
			Models.CardStructure ucardCard = ucard.Card;
			Models.AssetBundleInfoStructure abInfo = ucardCard.DotImagesAssetBundleInfo;
			if (abInfo != null)
			{
				Utility.Server.AssetBundleRequestManager<Material> assetBundleRequestManager = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);
				assetBundleRequestManager.SetCallback(delegate(Material material)
				{
					if (!(material == null))
					{
						SetUISpriteAnimation(cardImage, material, abInfo, 5, "wait");
						Vector3 centerOffset = cardImage.transform.parent.localPosition;
						centerOffset.x = ucardCard.MoveSetting.CenterPositionX;
						centerOffset.y = ucardCard.MoveSetting.CenterPositionY;
						Transform dotParent = cardImage.transform.parent;
						dotParent.localPosition += centerOffset;
						cardImage.transform.parent.localScale = new Vector3((float)ucardCard.MoveSetting.UnitMagnification, (float)ucardCard.MoveSetting.UnitMagnification, 1f);
						inPTDot(cardImage);
					}
				});
				StartCoroutine(assetBundleRequestManager.Load(null, false, true));
			}
		}

		/// <summary>
		/// Shows the stage background once its texture loads, at a fixed scale of 320 and a fixed
		/// position. Without bundle info, BattleBg is left as it is.
		/// </summary>
		public void ShowBackground()
		{
			Models.StageStructure stageByIndex = quest.GetStageByIndex(questResult.StageLog.StageIndex);
			Models.AssetBundleInfoStructure bgImageAbInfo = stageByIndex.BgImageAbInfo;
			if (bgImageAbInfo != null)
			{
				Utility.Server.AssetBundleRequestManager<Texture2D> assetBundleRequestManager = new Utility.Server.AssetBundleRequestManager<Texture2D>(bgImageAbInfo);
				assetBundleRequestManager.SetCallback(delegate(Texture2D texture)
				{
					if (!(texture == null))
					{
						BattleBg.SetActive(true);
						SetUITexture(BattleBg, texture);
						Transform transform = BattleBg.transform;
						transform.localScale = new Vector3(320f, 320f, 1f);
						transform.localPosition = new Vector3(0f, -112f, 100f);
					}
				});
				StartCoroutine(assetBundleRequestManager.Load(null, false, true));
			}
		}

		/// <summary>
		/// The attack motion runs at 10 fps and every other motion at 5. Reset restarts the sprite
		/// animation with the new prefix.
		/// </summary>
		private void changeMotion(GameObject go, string type, bool isloop)
		{
			UISpriteAnimation component = go.GetComponent<UISpriteAnimation>();
			if ((bool)component)
			{
				component.loop = isloop;
				component.namePrefix = type;
				if (type != "attack")
				{
					component.framesPerSecond = 5;
				}
				else
				{
					component.framesPerSecond = 10;
				}
				component.Reset();
			}
		}

		/// <summary>
		/// Stops the OnUpdate polling and slides the dots out while the scene change starts
		/// alongside.
		/// </summary>
		public void SceneChangeLoad()
		{
			isPlaying = false;
			StartCoroutine(outPTDot());
			StartCoroutine(GoNextScene());
		}

		/// <summary>
		/// Takes a GameObject so SendMessage and NextWindow can call it with an argument. The
		/// argument is ignored.
		/// </summary>
		public void SceneChangeLoad(GameObject go)
		{
			SceneChangeLoad();
		}

		/// <summary>
		/// MoveFrom starts the dot 340 to the right and brings it back after a 0.5 s delay over 1.5
		/// s. It then calls dotMoveOK with the same dot.
		/// </summary>
		private void inPTDot(GameObject go)
		{
			float num = go.transform.localPosition.x + 340f;
			iTween.MoveFrom(go, iTween.Hash("delay", 0.5f, "islocal", true, "x", num, "time", 1.5f, "oncompletetarget", gameObject, "oncomplete", "dotMoveOK", "oncompleteparams", go));
		}

		private void dotMoveOK(GameObject go)
		{
			changeMotion(go, "wait", true);
		}

		/// <summary>
		/// Each dot moves 320 to the left over 0.5 s. Frame waits between dots stagger their
		/// starts.
		/// </summary>
		private IEnumerator outPTDot()
		{
			for (int i = 0; i < Dots.transform.childCount; i++)
			{
				GameObject tgt = Dots.transform.GetChild(i).gameObject;
				yield return new WaitForEndOfFrame();
				float x = tgt.transform.localPosition.x - 320f;
				iTween.MoveTo(tgt, iTween.Hash("islocal", true, "x", x, "time", 0.5f));
				yield return null;
			}
			yield return null;
		}

		public override void OnUpdate()
		{
			// While isPlaying, dots whose animation has stopped return to a looping wait motion
			// and leave lvupUnit, as do dots without an animation. Once the list is empty, polling
			// stops.
			if (isPlaying)
			{
				if (lvupUnit.Count > 0)
				{
					int num = 0;
					List<int> list = new List<int>();
					num = 0;
					while (num < lvupUnit.Count)
					{
						UISpriteAnimation component = lvupUnit[num].GetComponent<UISpriteAnimation>();
						if (component == null)
						{
							list.Add(num);
						}
						else if (!lvupUnit[num].GetComponent<UISpriteAnimation>().isPlaying)
						{
							UISpriteAnimation spriteAnimation = lvupUnit[num].GetComponent<UISpriteAnimation>();
							spriteAnimation.loop = true;
							spriteAnimation.namePrefix = "wait";
							spriteAnimation.framesPerSecond = 5;
							spriteAnimation.Reset();
							list.Add(num);
						}
						num = num + 1;
					}
					// Indices are collected in ascending order and removed from the end first, so
					// earlier removals don't shift the later indices.
					if (list.Count > 0)
					{
						num = list.Count;
						while (num > 0)
						{
							lvupUnit.RemoveAt(list[num - 1]);
							num--;
						}
					}
				}
				else
				{
					isPlaying = false;
				}
			}
		}
	}
}
