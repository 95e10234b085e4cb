/*
 * Drives the area selection screen. After init it fills a vertical list with one entry per
 * available world and wires the back, main quest and event quest buttons. Choosing a world, the
 * main quest or the event quests passes the choice to G.Instance.Storage.Set under keys such as
 * QuestSelectedWorld and QuestSelectedArea, then starts a scene change. checkMainQuest sets
 * LastMainQuestArea and BackBaseFlag, which goMainQuest reads, so that check must run before the
 * button can be clicked. A quest button with nothing to offer is greyed out and gets no click
 * handler.
 */
using UnityEngine;
using System;
using Utility;
using Models;
using C.Root.Object;
using System.Collections.Generic;
using System.Linq;
using C.Object;
using UIScripts;

namespace C {
	
	public class AreaSelectController : drataLorSceneBehaviour {
		
		[SerializeField]
		public GameObject ListObjectRoot;
		
		[SerializeField]
		public GameObject go_BoxColider;
		
		[SerializeField]
		public GameObject BtnBack;

		[SerializeField]
		public GameObject MainQuestBtn;
    
		[SerializeField]
		public GameObject EventQuestBtn;
    
		[SerializeField]
		public GameObject WorldSelectPrefab;

		public VirticalListViewController listViewController;
    
    /// <summary>
    /// Cleared on the first world choice so further taps cannot start a second scene change;
    /// nothing here sets it back.
    /// </summary>
    private bool ClickOK = true;
		
		private User user;
		private QuestStructure QuestSt;
		private AreaStructure LastMainQuestArea;
    
    private bool BackBaseFlag = false;
    private bool NowAreaSelect = false;
		
		public void Awake(){
			
			
		}
		
		
		/// <summary>
		/// The list view must be fetched before MakeWorldList adds entries to it, and QuestSt must
		/// be set before setButtonEvents, whose checks read it.
		/// </summary>
		public override void AfterInit(){
			this.listViewController = this.ListObjectRoot.GetComponent<VirticalListViewController>();
			this.listViewController.SetupScrollAreaButtonEvent(this.go_BoxColider, false);
			this.user = G.Instance.User;
			this.QuestSt = this.user.St.GetCurrentMainQuest();
			this.MakeWorldList();
			this.setButtonEvents();
		}
		
		public override void OnUpdate () {
		}
		
		private void setButtonEvents(){
			this.SetButtonEvent(BtnBack, "OnClick", this.gameObject, "BackScene", false);
			if(this.checkMainQuest()){
				// goMainQuest plays SE010 itself, and the button's own SE is set to an empty
				// string.
				this.SetButtonEvent(MainQuestBtn, "OnClick", gameObject, "goMainQuest", true);
				UIButtonInteraction uiInteract = this.MainQuestBtn.GetComponent<UIButtonInteraction>();
				if(uiInteract){
					uiInteract.SE = string.Empty;
				}
			}
			if(this.checkEventQuest()){
				this.SetButtonEvent(EventQuestBtn, "OnClick", gameObject, "ShowEventQuest", true);
				UIButtonInteraction uiInteract = this.EventQuestBtn.GetComponent<UIButtonInteraction>();
				if(uiInteract){
					uiInteract.SE = string.Empty;
				}
			}
		}
		
		/// <summary>
		/// Returns true when there is a main quest to go to. If the current quest's area is not
		/// opened yet, it falls back to the area of the same world whose numeric Id is one lower
		/// and sets BackBaseFlag; for example, an unopened area "3" picks area "2". If the area is
		/// open, the button is enabled only when the user's record for the quest exists and is not
		/// cleared.
		/// </summary>
		private bool checkMainQuest(){
			bool ret = false;
			AreaStructure area = this.QuestSt.Area;
			WorldStructure world = area.World;
			WorldStatusStructure wSt = user.St.GetWorldStatus(world.Id);
			bool isOpenArea = wSt.OpenedAreaIds.Contains(area.MapBase.Id);
			if(!isOpenArea){
				// Area Ids must parse as integers or int.Parse throws; an unopened area "1" gives
				// 0, which fails the next check and leaves the button grey.
				int bfIdNum = int.Parse(area.Id) - 1;
				if(bfIdNum > 0){
					foreach(var ar_st in world.Areas){
						if(int.Parse(ar_st.Id) == bfIdNum){
							this.LastMainQuestArea = ar_st;
							ret = true;
							this.BackBaseFlag = true;
							break;
						}
					}
				}
			} else {
				this.LastMainQuestArea = area;
				UserQuestStructure uqSt = this.user.St.GetUQuest(this.QuestSt.Id);
				if(uqSt != null && !uqSt.IsCleared){
					ret = true;
				}
			}
			if(!ret){ //ボタンをグレー表示
				MainQuestBtn.transform.FindChild("Sprite").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
				MainQuestBtn.transform.FindChild("text").GetComponent<UILabel>().color = new Color(0.5f, 0.5f, 0.5f);
			}
			return ret;
		}
		
		/// <summary>
		/// isAnyQuest is always true, so ret becomes true as soon as any event type quest has a
		/// user record. isNew collects whether any such record is new, which switches on the
		/// NewMarc child.
		/// </summary>
		private bool checkEventQuest(){
			bool isAnyQuest = true;
			bool ret = false;
			bool isNew = false;
			foreach(var quest in QuestStructure.All()) {
				if (quest.QuestType != "event") {
					continue;
				}
				UserQuestStructure uqs = this.user.St.GetUQuest(quest.Id);
				if(uqs != null){
					ret = ret || isAnyQuest;
					isNew = isNew || uqs.IsNew;
				};
			}
			if(!ret){
				EventQuestBtn.transform.FindChild("Sprite").GetComponent<UISprite>().color = new Color(0.5f, 0.5f, 0.5f);
				EventQuestBtn.transform.FindChild("text").GetComponent<UILabel>().color = new Color(0.5f, 0.5f, 0.5f);
			}
			if(isNew){
				EventQuestBtn.transform.FindChild("NewMarc").gameObject.SetActive(true);;
			}
			return ret;
		}
		
		/// <summary>
		/// Each prefab instance is added to the list view first, so the index it returns can be
		/// used to place the entry; each entry then registers SelectWolrds on this object as its
		/// click target.
		/// </summary>
		public void MakeWorldList(){
			var worlds = user.St.GetAvailWorlds();
			foreach(var world in worlds){
				GameObject go = this.GetInstantiate(this.WorldSelectPrefab);
				WolrdSelectObject wolrdSelectObject = go.GetComponent<WolrdSelectObject>();
				int listIndex = this.listViewController.AddListGameObject(go);
				wolrdSelectObject.Init(world);
				wolrdSelectObject.SetPosition(listIndex, this.listViewController);
				wolrdSelectObject.ClickCallbackAction(this.gameObject, "SelectWolrds");
			}
			
		}
		
		private void BackScene(){
			string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
			// With no recorded previous scene, the back button goes to MyPage.
			if(beforeSceneName == null){
				beforeSceneName = "MyPage";
			}
			StartCoroutine(ChangeScene(beforeSceneName, "default"));
		}
		
		private void goMainQuest(){
      SoundManager.Instance.PlaySE("SE010");
      G.Instance.Storage.Set("QuestSelectedWorld", this.LastMainQuestArea.World);
      G.Instance.Storage.Set("QuestSelectedArea", this.LastMainQuestArea);
			// A true ShowEventQuestButton value left by ShowEventQuest is reset to false before
			// going to the main quest; a missing key stays missing.
			if(G.Instance.Storage.Get("ShowEventQuestButton") != null){
				bool fg = (bool)G.Instance.Storage.Get("ShowEventQuestButton");
				if(fg){
					G.Instance.Storage.Set("ShowEventQuestButton", false);
				}
			}
			// BackBaseFlag is set only when checkMainQuest fell back to the previous area, and
			// then the player goes to QuestIndex instead of QuestShow.
			if(this.BackBaseFlag){
				StartCoroutine(ChangeScene("QuestIndex", string.Empty));
			} else {
				StartCoroutine(ChangeScene("QuestShow", string.Empty));
			}
		}
    
		private void ShowEventQuest(){
      SoundManager.Instance.PlaySE("SE010");
      G.Instance.Storage.Set("ShowEventQuestButton", true);
      StartCoroutine(ChangeScene("QuestShow", string.Empty));
		}

    public void SelectWolrds(WorldStructure worldStatus){
			if(ClickOK){
				ClickOK = false;
				// Any area stored by an earlier main quest choice is removed, so only the chosen
				// world is stored.
				G.Instance.Storage.Remove("QuestSelectedArea");
				G.Instance.Storage.Set("QuestSelectedWorld", worldStatus);
				StartCoroutine(ChangeScene("QuestIndex", "default"));
			}
    }


		
		private Vector3 touchPosition;
		private Vector3 touchRemovePosition;
		
		public void TouchStart(){
			Vector3 mousePos = Input.mousePosition;
			touchPosition = Camera.main.ScreenToWorldPoint(mousePos);
		}
		
		public void TouchRemove(){
			Vector3 mousePos = Input.mousePosition;
			touchRemovePosition = Camera.main.ScreenToWorldPoint(mousePos);

			// A swipe counts only when x moves more than 0.1 world units between press and
			// release; from 2.0 to 1.8 calls PageMoveLeft, while from 2.0 to 2.05 calls neither.
			if(touchPosition.x - 0.1f > touchRemovePosition.x){
				this.PageMoveLeft();
			}
			if(touchPosition.x + 0.1f < touchRemovePosition.x){
				this.PageMoveRight();
			}

		}
		
		public void PageMoveLeft(){
			
		}
		
		public void PageMoveRight(){
			
		}
		
	}

}
