/*
 * Shows the cards from the latest gacha pull as a paged grid. AfterInit reads the gacha log and,
 * when there is none, leaves for the next scene. Otherwise it lays out the grid, sets up a pager
 * at 16 per page, builds 16 reusable card cells over several frames and fills them through
 * setPageItems whenever the pager updates. Each log entry becomes either the user's own card,
 * looked up by user-card key, or a card built from master data when that key is empty; cells
 * holding cards without an id are not clickable. Clicking a card with an id opens UcardShow, and
 * the back button returns to GachaIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using JsonMapper = LitJson.JsonMapper;
using Utility;
using Server = Utility.Server;
using Models;

namespace C
{

	public class GachaResultController:GachaBase
	{
		public GameObject UcardZone;
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject go_CardCount;
		public GameObject goContents;
		public GameObject goBackButton;
		public GameObject goHeadline;
		public GameObject Unit;

		public Models.User user;
		public C.Object.TableListViewController listViewController;
		public UIScripts.CommonParts.ListPager listPager;
		private Models.SceneInfoStructure sceneInfo;
		private Models.GachaLogStructure gachaLogStructure{get;set;}
		
		/// <summary>
		/// Returns the scene name stored under "NewCommerNextSceneName", or "GachaIndex" when
		/// nothing is stored.
		/// </summary>
		public string GetNextScene()
		{
			object ret = Singleton<G>.Instance.Storage.Get ("NewCommerNextSceneName");
			if (ret == null) {
				return "GachaIndex";
			} else {
				return (string)ret;
			}
		}

		/// <summary>
		/// Rebuilds the list on each call; it loops over CardKeys and reads UcardKeys at the same
		/// index, so UcardKeys needs at least as many entries.
		/// </summary>
		public List<Models.UserCardStructure> GetUcards() {
			List<Models.UserCardStructure> list = new List<Models.UserCardStructure>();

			for(int i=0;i<gachaLogStructure.CardKeys.Count;i++) {
				string userCardId = gachaLogStructure.UcardKeys[i];
				if(string.IsNullOrEmpty(userCardId)) {
					Models.CardStructure card = Models.CardStructure.Get(gachaLogStructure.CardKeys[i]);
					list.Add(Models.UserCardStructure.Create(card, 1));
				} else {
					list.Add(user.St.GetUcard(userCardId));
				}
			}
			return list;
		}
		
		public override void AfterInit()
		{

			user = Singleton<G>.Instance.User;
			gachaLogStructure = GetGachaLog();

			// Without a log, the scene changes and no list or pager is set up.
			if(gachaLogStructure == null) {
				StartCoroutine(ChangeScene(GetNextScene(), "default"));
				return;
			}

			listViewController = UcardZone.GetComponent<C.Object.TableListViewController>();
			// Four cells per row, each 80 wide and 75 high, below a 100 offset, so a 16-card page
			// fills four rows.
			listViewController.OffsetTop = 100;
			listViewController.ObjectHeight = 75;
			listViewController.ObjectWidth = 80;
			listViewController.BreakCount = 4;

			int totalCount = GetUcards().Count;
			int perPage = 16;

			listPager = go_Pager.GetComponent<UIScripts.CommonParts.ListPager>();
			listPager.haveBtn = false;
			listPager.haveSkipBtn = false;
			listPager.havePageLabel = false;
			listPager.Init(totalCount, perPage);
			// Restores the page saved for this scene; setPageItems saves it back after each fill.
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView();
			listPager.updateListViewHandler += setPageItems;
			// Cells are created one per frame, and the pager's UpdatePage fills them only after
			// all 16 exist.
			StartCoroutine(InitListView(perPage));
			
			UpdateView();
			setButtonEvents();
			
			sceneInfo = SceneInfoStructure.Get(GetCurrentSceneName());
			UpdateText(goHeadline.transform.FindChild("Label").GetComponent<UILabel>(),sceneInfo.HeaderText);
		}

		/// <summary>
		/// Plays the slide-in for the headline and contents unless the previous scene was
		/// BaseScene, UcardList or UcardShow.
		/// </summary>
		private void sceneStartAnimation(){
				
				string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();

				if (beforeSceneName != "BaseScene"
					&& beforeSceneName != "UcardList" 
					&& beforeSceneName != "UcardShow")
				{
					MoveFromLeft(goHeadline, string.Empty, string.Empty, 0,0,0,0.4f);
					MoveFromRight(goContents, string.Empty, string.Empty, 0,0,0,0.4f);
				}
			}

		private void setButtonEvents()
		{
			SetButtonEvent(goBackButton,"OnClick",gameObject,"onClickgoBackBtn", true);
		}
		
		private void onClickgoBackBtn(GameObject go){
			StartCoroutine(ChangeScene("GachaIndex", "default"));
		}

		private void changeSceneCall(string sceneName)
		{
			StartCoroutine(ChangeScene(sceneName, string.Empty));
		}

		public void UpdateView()
		{
			SetUcardCountLabel(user.St.MaxUcardCount, user.St.CurrentUcardCount);
		}

		/// <summary>
		/// Each cell is wired to showDetail and starts hidden, so unfilled slots never show.
		/// </summary>
		public IEnumerator InitListView(int perPage) {
			for(int i=0;i<perPage;i++) {
				GameObject go = GetInstantiate(Unit);
				listViewController.AddListGameObject(go);

				SetButtonEvent(go, "OnClick", gameObject, "showDetail", true);
				go.SetActive(false);

				yield return null;
			}

			StartCoroutine(listPager.UpdatePage());

			yield break;
		}

		public Models.UserCardStructure getUcardByIndex(int index) {
			List<Models.UserCardStructure> ucards = GetUcards();

			if(ucards.Count > index) {
				return ucards[index];
			} else {
				return null;
			}
		}

		public IEnumerator setPageItems(int update, int page, int perPage) {
			for(int i=0;i<perPage;i++) {
				GameObject go = listViewController.GetGameObjectByIndex(i);
				// On page 2 with 16 per page, cell 3 shows card 16 * 1 + 3 = 19; an index past the
				// end yields null and the cell is hidden.
				Models.UserCardStructure ucard = getUcardByIndex(perPage * (page-1) + i);
				
				if(ucard == null) {
					go.SetActive(false);
				} else {
					go.SetActive(true);
					
					C.Ucard.Object.GeneralCardObject cardObject = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
					cardObject.Init(ucard.Card);
					cardObject.UCardStructure = ucard;
					cardObject.SetPosition(i, listViewController);
					cardObject.UpdateImage();

					cardObject.UpdateView();

					// A card without an id is shown in present view with its collider off, so it
					// cannot open the detail scene.
					if(string.IsNullOrEmpty(ucard.Id)) {
						go.GetComponent<BoxCollider>().enabled = false;
						cardObject.OnPresentView();
					} else {
						go.GetComponent<BoxCollider>().enabled = true;
					}
				}
				yield return null;
			}
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(), page);
			yield break;
		}

		private void showDetail(GameObject go) {
			C.Ucard.Object.GeneralCardObject obj = go.GetComponent<C.Ucard.Object.GeneralCardObject>();
			Models.UserCardStructure us = obj.UCardStructure;
			
			// A null id leaves the click without effect.
			if(us.Id == null)
				return;

			// UcardShow reads the chosen card and the scene to go back to from these storage keys.
			Singleton<G>.Instance.Storage.Set("DetailViewStructure",us);
			Singleton<G>.Instance.Storage.Set ("UcardShowController_detail_back_scene_key","GachaResult");
			StartCoroutine(ChangeScene("UcardShow", "default"));
		}

		public void SetUcardCountLabel(int MaxUcardCount, int CurrentUcardCount)
		{
			UILabel CurrentCardCount = go_CardCount.transform.FindChild("CurrentCardCount").gameObject.GetComponent<UILabel>();
			UILabel maxCardCount = go_CardCount.transform.FindChild("MaxCardCount").gameObject.GetComponent<UILabel>();
			
			CurrentCardCount.text = CurrentUcardCount.ToString();
			maxCardCount.text = MaxUcardCount.ToString();
		}
	}
}
