/*
 * Lists the user's cards that have at least one hard point, sorted and paged 16 at a time in a
 * four-column grid, so one can be picked for the UcardEquip scene. AfterInit builds the filtered,
 * sorted list, sets up the grid, pager and flick handling, and registers setPageItems as the
 * pager's redraw handler. InitListView then creates 16 reusable cells and asks the pager to draw,
 * and every later page change refills those same cells through drawItem. A tap ends in goUnionEvo,
 * which stores the chosen card under SELECT_EVO_BASE_CARD and changes scene. Taps are refused
 * while a page change is running or when the card is placed in a facility.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using Utility.Server;
using UIScripts.CommonParts;
using C.Object;
using C.Ucard.Object;
using Utility;
using System.Collections.Generic;
using Models;

namespace C
{
	public class UcardEquipCharaSelectController : UcardListBase
	{
		public GameObject UcardZone;
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject goContents;
		public GameObject goBackButton;
		public GameObject goHeadline;
		public GameObject Unit;
		/// <summary>
		/// Storage key under which the chosen card is handed to the UcardEquip scene.
		/// </summary>
		public static string SELECT_EVO_BASE_CARD = "Select_equip_base_card";
		public TableListViewController listViewController;
		public ListPager listPager;
		public FlickListManager flickListManager;

		int maxNum;
		List<UserCardStructure> evoUserCard;
		List<string> facilityOwnerUcardIds;

		public override void AfterInit ()
		{
			User = Singleton<G>.Instance.User;
			// Read once per scene; drawItem uses it to darken cells and goUnionEvo to refuse a
			// selection.
			facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds ();
			setButtonEvents ();
			setupSortButtonObjects();
			sceneStartAnimation ();

			updateSortSelectImage (SortKey);
			// SortKey and IsAsc must already hold their values here, since they decide the order
			// of the list.
			evoUserCard = GetSortedBaseCandidates ();
			maxNum = evoUserCard.Count ;
			this.SetUcardCountLabel (User.St.MaxUcardCount, maxNum);
			listViewController = UcardZone.GetComponent<TableListViewController>();
			listViewController.OffsetTop = 100.0f;
			listViewController.ObjectHeight = 75.0f;
			listViewController.ObjectWidth = 80.0f;
			listViewController.BreakCount = 4;
			listPager = go_Pager.GetComponent<ListPager>();
			// The 16 per page must match the count given to InitListView, because setPageItems
			// addresses cells 0 to perPage-1.
			listPager.Init(maxNum, 16);
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView();
			listPager.updateListViewHandler += this.setPageItems;
			flickListManager = this.gameObject.AddComponent<FlickListManager>();
			flickListManager.Init(listPager);
			flickListManager.SetFlickEventTrigger(go_BoxColider);
			StartCoroutine(InitListView(16));
		}

		List<UserCardStructure> GetBaseCandidates() {
			List<UserCardStructure> originalUcards = User.St.Ucards;
			var ucards = new List<UserCardStructure>();
			foreach(var ut in originalUcards) {
				// Cards with a hard point count of zero or less are left out.
				if (ut.GetHardPointCount() <= 0) continue;
				ucards.Add(ut);
			}

			return ucards;
		}

		List<UserCardStructure> GetSortedBaseCandidates()
		{
			return User.St.GetSortedUcards(GetBaseCandidates(), SortKey, IsAsc);
		}

		public override void UpdateViewForSort()
		{
			evoUserCard = GetSortedBaseCandidates();

			// After a re-sort the list starts again from page 1.
			StartCoroutine (listPager.UpdatePage (1));
		}

		// 適当な数のレイアウトを表示して後は非表示にしていく
		public IEnumerator InitListView(int perPage)
		{
			// Each cell gets a flick trigger whose click goes to goUnionEvo, and starts hidden;
			// one cell is created per frame.
			for(int i = 0; i < perPage; i++) {
				GameObject go = GetInstantiate(Unit);
				listViewController.AddListGameObject(go);
				UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger(go);
				flickMessage.SetClickEvent(this.gameObject, "goUnionEvo");

				go.SetActive(false);
				yield return null;
			}
			// Only after all cells exist is the current page drawn.
			StartCoroutine(listPager.UpdatePage());
		}

		public UserCardStructure getUcardByIndex(int index)
		{
			List<UserCardStructure> ucards = evoUserCard;
			// Only the upper bound is checked; an index at or past the end yields null.
			if (ucards.Count > index) {
				return ucards [index];
			}
			return null;
		}

		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			// A nonzero update means an animated page change: hide the cells, tween them out,
			// redraw, tween them in; zero redraws in place.
			if (update != 0) {
				for (int i = 0; i < perPage; i++) {
					GameObject go = listViewController.GetGameObjectByIndex (i);
					GeneralCardObject uo = go.GetComponent<GeneralCardObject> ();
					StartCoroutine (uo.UpdateHide ());
				}
				yield return StartCoroutine (
					flickListManager.FlickOutTween (UcardZone, update));
			}
			for(int i = 0; i < perPage; i++) {
				yield return StartCoroutine(this.drawItem(i, page, perPage));
			}
			if (update != 0) {
				yield return StartCoroutine (
					flickListManager.FlickInTween (UcardZone, update));
			}
			// The page is saved under the scene name so that AssignSavedPage restores it when the
			// scene is opened again.
			listPager.SavePage (SceneChangeManager.Instance.GetCurrentSceneName (), page);
			yield return null;
		}

		IEnumerator drawItem (int idx, int page, int perPage)
		{
			GameObject go = listViewController.GetGameObjectByIndex(idx);
			// For example, page 2 with 16 per page and idx 3 gives list index 19; past the end the
			// cell is hidden.
			UserCardStructure ucard = getUcardByIndex (perPage * (page - 1) + idx);
			if (ucard == null) {
				go.SetActive(false);
			} else {
				go.SetActive(true);

				GeneralCardObject uo = go.GetComponent<GeneralCardObject> ();
				uo.Init( ucard.Card);
				StartCoroutine( uo.UpdateHide());
				uo.UCardStructure = ucard;
				uo.SetPosition (idx, listViewController);
				uo.SortKey = ViewKey;

				uo.UpdateImage ();
				uo.UpdateView ();
				uo.UpdatePartyImage (false);

				bool isFacilityOwner = facilityOwnerUcardIds.Contains(ucard.Id);
				// Cards placed in a facility stay visible but are darkened.
				uo.SetActiveBlackScreen(isFacilityOwner);
			}
			BoxCollider cl = (BoxCollider)go.GetComponent<BoxCollider>();
			// The collider is switched on for every cell, hidden ones included.
			cl.enabled = true;
			yield return null;
		}

		private void goUnionEvo (GameObject go)
		{
			// Taps arriving during a page change are ignored, so a half-redrawn cell cannot be
			// chosen.
			if (listPager.onChange) {
				// 切り替え中は無効にする
				return;
			}

			GeneralCardObject uo = go.GetComponent<GeneralCardObject> ();
			UserCardStructure st = uo.UCardStructure;
			if (facilityOwnerUcardIds.Contains(st.Id))
			{
				// 設備配置されたユニオンは選択できない
				PopupArea.Instance.Show(FormatText.UCARD_UNION_ASSIGNED_TO_FACILITY, null);
				return;
			}
			SoundManager.Instance.PlaySE ("SE010");
			Singleton<G>.Instance.Storage.Set(SELECT_EVO_BASE_CARD, st);
			// The chosen card is read from storage by the UcardEquip scene.
			StartCoroutine(this.ChangeScene("UcardEquip", "default"));
		}

		void sceneStartAnimation()
		{
			string BeforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
			// The slide-in animation runs only when arriving from UcardIndex, the same scene the
			// back button returns to.
			if (BeforeSceneName == "UcardIndex") {
				MoveFromLeft(goHeadline, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
				MoveFromRight(goContents, string.Empty, string.Empty, 0, 0, 0f, 0.4f);
			}
		}

		void setButtonEvents()
		{
			SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", true);
		}

		void onClickgoBackBtn()
		{
			changeSceneCall("UcardIndex");
		}

		void changeSceneCall(string sceneName)
		{
			StartCoroutine(this.ChangeScene(sceneName, "default"));
		}
	}
}
