/*
 * Shows the player's cached PvP opponents as a list and sends the chosen one on to QuestConfirm.
 * AfterInit hides the panels and starts RetrieveOpponent, which takes the opponent list from
 * global user state, waits half a second, then calls SetupScene. SetupScene needs a selected quest
 * in shared storage; it then fills the header, status window, area-gacha button and list, or
 * leaves for PvPIndex when there are no opponents. Exits slide the panels out, and ContentsInner's
 * MoveToRight names ChangeSceneQuest along with the target scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using C.Quest.Object;
using C.Quest.PageObject;

namespace C
{
	public class PvPOpponentController : drataLorSceneBehaviour
	{
		public GameObject BtnRight;
		public GameObject BtnBack;
		public GameObject ListObjectRoot;
		public GameObject go_BoxColider;
		public GameObject Header, HeaderInner, ContentsInner, StatusWindow;
		public GameObject HelperPrefab;

		public User User;
		public QuestStructure quest;

		private GameObject currentHelperBtn = null;

		public C.Object.VirticalListViewController listViewController;

		public List<PvPCacheDataOpponentStructure> cachedUsers;

		/// <summary>
		/// Used only if SetupScene never runs; SetupScene overwrites it and inSlideFrame normalizes
		/// it before BackScene uses it.
		/// </summary>
		string beforeSceneName = "QuestIndex";

		/// <summary>
		/// Empty, so loadPrefabs in SetupScene gets no names from this override.
		/// </summary>
		public override List<string> prefabNames {
			get {
				return new List<string> ();
			}
		}

		void Awake ()
		{ 
		}

		public override void AfterInit ()
		{
			// The panels stay hidden until SetupScene has a selected quest to fill them with.
			HeaderInner.SetActive (false);
			ContentsInner.SetActive (false);
			StatusWindow.SetActive (false);

			StartCoroutine (RetrieveOpponent ());
		}

		IEnumerator RetrieveOpponent ()
		{
			// Read before the wait; SetupScene and UpdateHelperCandidateList use this same list
			// afterwards.
			cachedUsers = Utility.Singleton<G>.Instance.User.St.PvP.Opponents;
			yield return new WaitForSeconds (0.5f);

			SetupScene ();
		}

		void SetupScene ()
		{
			Utility.Singleton<G>.Instance.Storage.Remove ("QuestSelectedHeler");

			loadPrefabs ();

			listViewController = ListObjectRoot.GetComponent<C.Object.VirticalListViewController> ();
			listViewController.SetupScrollAreaButtonEvent (go_BoxColider, false);

			User = Singleton<G>.Instance.User;

			quest = Singleton<G>.Instance.Storage.Get ("QuestSelectedQuest") as Models.QuestStructure;

			// Without a selected quest nothing can be filled in, so the panels stay hidden, the
			// scene returns to QuestIndex and the return skips the rest of the setup.
			if (quest == null) {
				HeaderInner.SetActive (false);
				ContentsInner.SetActive (false);
				StatusWindow.SetActive (false);

				StartCoroutine (ChangeScene ("QuestIndex", string.Empty));
				return;
			} else {
				HeaderInner.SetActive (true);
				ContentsInner.SetActive (true);
				StatusWindow.SetActive (true);
			}

			((StatusWindow.transform.FindChild ("TitleParts/Name") as Transform).GetComponent<UILabel> ()).text
				= Singleton<G>.Instance.User.St.PvP.EventName;
			

			initUpdateTargetRef ();

			// Decides both the empty-list branch below and, through inSlideFrame, where BackScene
			// returns.
			beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName ();

			if (cachedUsers != null && cachedUsers.Count > 0) {
				UpdateView ();
				inSlideFrame ();
			} else {
				// Arriving from QuestConfirm with no opponents leaves for PvPIndex without a
				// popup; any other origin shows the popup and changes scene only from its close
				// callback.
				if (beforeSceneName == "QuestConfirm") {
					HeaderInner.SetActive (false);
					ContentsInner.SetActive (false);
					StatusWindow.SetActive (false);

					Singleton<G>.Instance.StartCoroutine (ChangeScene ("PvPIndex", string.Empty));
				} else {
					PopupArea.Instance.Show (FormatText.GET_PVP_OPPONENT_NOTHING, () => {
						Singleton<G>.Instance.StartCoroutine (ChangeScene ("PvPIndex", string.Empty));
					});
				}
			}

		}

		void initUpdateTargetRef ()
		{

			SetButtonEvent (BtnRight, "OnClick", gameObject, "onClickBtnRight", true);
			SetButtonEvent (BtnBack, "OnClick", gameObject, "BackScene", false);

		}

		/// <summary>
		/// Only the four listed origins get the slide-in animation; an unknown origin gets none and
		/// becomes QuestIndex. The second check then maps QuestConfirm to PvPIndex, so from
		/// "QuestConfirm" the panels animate and Back goes to PvPIndex.
		/// </summary>
		void inSlideFrame ()
		{

			switch (beforeSceneName) {
			case "QuestIndex":
			case "QuestShow":
			case "QuestConfirm":
			case "PvPIndex":

				MoveFromTop (Header, "", "", 0, 0, 0.0f, 0.4f);
				MoveFromTop (StatusWindow, "", "", 0, 0, 0.0f, 0.4f);
				MoveFromRight (ContentsInner, "", "", 0, 0, 0.0f, 0.4f);
				break;
			default:
				beforeSceneName = "QuestIndex";
				break;
			}

			if (beforeSceneName != "QuestIndex"
			    && beforeSceneName != "QuestShow"
			    && beforeSceneName != "PvPIndex") {
				beforeSceneName = "PvPIndex";
			}
		}

		public void UpdateView ()
		{
			updateHeaderView ();
			updateAreaGachaView ();

			UpdateHelperCandidateList ();
		}

		void updateHeaderView ()
		{
			// The area label shows the quest's own area name, or, when that area is null, the
			// world name of the user's current main quest area.
			GameObject areaName = HeaderInner.transform.FindChild ("QuestName/local").gameObject;
			GameObject questName = HeaderInner.transform.FindChild ("QuestName/Name").gameObject;

			if (quest != null) {

				UpdateText (questName, quest.Name);

				AreaStructure quest_area = quest.Area;

				if (quest_area != null) {
					UpdateText (areaName, quest_area.Name);
				} else {
					QuestStructure latest_quest = User.St.GetCurrentMainQuest ();

					if (latest_quest != null) {
						AreaStructure lstArea = latest_quest.Area;

						if (lstArea != null) {
							UpdateText (areaName, lstArea.World.Name);
						}
					}
				}

			}

			MinStatusWindowObject window = StatusWindow.GetComponent<MinStatusWindowObject> ();
			window.Init (User.St);
			window.UpdateView ();
		}

		/// <summary>
		/// The button appears only for gacha areas and is greyed out with its collider disabled
		/// when GetAreaGacha returns null. With a quest whose Area is null, BtnRight keeps its
		/// current active state.
		/// </summary>
		void updateAreaGachaView ()
		{
			if (quest != null) {
				AreaStructure quest_area = quest.Area;

				if (quest_area != null) {
					if (quest_area.IsGachaArea) {
						GachaStructure gacha = quest_area.GetAreaGacha (User.St);
						UISprite btnHelper = BtnRight.GetComponent<UISprite> ();
						btnHelper.spriteName = "area_summon";

						if (gacha == null) {
							btnHelper.color = new Color (0.5f, 0.5f, 0.5f, 1);
							BtnRight.GetComponent<BoxCollider> ().enabled = false;
						} else {
							btnHelper.color = new Color (1, 1, 1);
							BtnRight.GetComponent<BoxCollider> ().enabled = true;
						}

						BtnRight.SetActive (true);
					} else {
						BtnRight.SetActive (false);
					}
				}

			} else {
				BtnRight.SetActive (false);
			}
		}

		/// <summary>
		/// Repeats the same area and gacha checks, then stores the gacha id under
		/// "SelectedGachaKey" for GachaIndex.
		/// </summary>
		public void onClickBtnRight (GameObject go)
		{
			if (quest != null) {
				AreaStructure quest_area = quest.Area;

				if (quest_area == null) {
					return;
				}

				GachaStructure gacha = quest_area.GetAreaGacha (User.St);

				if (gacha == null) {
					return;
				}

				Singleton<G>.Instance.Storage.Set ("SelectedGachaKey", gacha.Id);

				StartCoroutine (ChangeScene ("GachaIndex", "default"));
			}
		}

		/// <summary>
		/// SetupScene calls this only with a non-empty list. For each opponent it builds a
		/// HelperPrefab row, copies the HelperObject into a new PvPOpponentObject, and uses the
		/// index from AddListGameObject to position the row.
		/// </summary>
		public void UpdateHelperCandidateList ()
		{
			foreach (PvPCacheDataOpponentStructure st in cachedUsers) {
				
				GameObject instObject = GetInstantiate (HelperPrefab);

				HelperObject helperObj = instObject.GetComponent<HelperObject> ();
				PvPOpponentObject opponentObj = instObject.AddComponent<PvPOpponentObject> ();
				opponentObj.CopyHelperObject (helperObj);
				int itemIdx = listViewController.AddListGameObject (instObject);

				opponentObj.Init (st);
				opponentObj.SetPosition (itemIdx, listViewController);
				opponentObj.UpdateView ();
				SetButtonEvent (instObject, "OnClick", gameObject, "SelectHelperObject", true);
				SetLongTapButtonEvent (instObject, TapRunPressSecond, gameObject, "OnLongTapHelperObject", null);

				// Removed once the copy is made, so only PvPOpponentObject stays on the row.
				Component.Destroy (helperObj);
			}
		}

		/// <summary>
		/// Stores the row's structure under "PvPSelectedOpponent" and slides straight out toward
		/// QuestConfirm.
		/// </summary>
		public void SelectHelperObject (GameObject sender)
		{
			PvPOpponentObject obj = sender.GetComponent<PvPOpponentObject> ();
			Singleton<G>.Instance.Storage.Set ("PvPSelectedOpponent", obj.GetStructure ());
			FinishSelectHelperAnimation ();
		}

		public void OnLongTapHelperObject (GameObject sender)
		{
		}


		public void FinishSelectHelperAnimation ()
		{
			nextScene ();
		}

		void BackScene ()
		{						
			SoundManager.Instance.PlaySE ("SE011");

			// The scene change fires from ContentsInner's move, which carries ChangeSceneQuest and
			// beforeSceneName.
			MoveToTop (Header, "", "", 0, 120, 0.0f, 0.4f);
			MoveToTop (StatusWindow, "", "", 0, 120, 0.0f, 0.4f);
			MoveToRight (ContentsInner, "ChangeSceneQuest", beforeSceneName, 330, 0, 0.0f, 0.4f);
		}

		void BackRaidScene ()
		{			
			// Forces RaidBossShow as the target, whatever origin inSlideFrame chose.
			beforeSceneName = "RaidBossShow";

			MoveToTop (Header, "", "", 0, 120, 0.0f, 0.4f);
			MoveToTop (StatusWindow, "", "", 0, 120, 0.0f, 0.4f);
			MoveToRight (ContentsInner, "ChangeSceneQuest", beforeSceneName, 330, 0, 0.0f, 0.4f);
		}

		void nextScene ()
		{
			MoveToTop (Header, "", "", 0, 120, 0.0f, 0.4f);
			MoveToTop (StatusWindow, "", "", 0, 120, 0.0f, 0.4f);
			MoveToRight (ContentsInner, "ChangeSceneQuest", "QuestConfirm", 330, 0, 0.0f, 0.4f);
		}

		/// <summary>
		/// Only QuestIndex is entered with "default" as the second argument; every other scene gets
		/// an empty string.
		/// </summary>
		void ChangeSceneQuest (string sceneName)
		{
			if (sceneName != "QuestIndex") {

				StartCoroutine (ChangeScene (sceneName, string.Empty));

			} else {

				StartCoroutine (ChangeScene (sceneName, "default"));
			}
		}

	}
}
