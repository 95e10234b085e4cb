/*
 * Shows the user's cards in a paged, flickable grid of pooled slots so a base card and material
 * cards can be picked, and passes taps and drops to a UcardUnionBaseController on Parent through
 * SendMessage. initStart wires the pager, the flick manager and the touch messages, then
 * InitListView builds eight hidden slots over several frames and asks for page 1. On every page
 * change the pager calls setPageItems, which redraws each slot through drawItem using the DoUnion
 * kept under "UcardDoUnion" in G.Instance.Storage to mark the base card, material order and skill
 * hints. changeBase chooses between the full sorted list and a filtered material list, and reinit
 * decides whether slots are fully set up again or only refreshed. initStart must run before any
 * redraw, because it assigns listPager, listViewController and masterController.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Models;
using Utility;
using C.Ucard.Object;
using C.Object;
using UIScripts.CommonParts;

using UnityEngine;

namespace C
{
	/// <summary>
	/// UIButtonMessage components call TouchStart2, TouchRemove2, ViewLiteWindow and swtichMask by
	/// name, so these method names must not change.
	/// </summary>
	public class UcardUnionBuiltInListController : UcardListBase
	{
		public GameObject Parent;
		public GameObject UcardZone;
		public GameObject EjectButton;
		
		private GameObject				Ucard;
		
		public GameObject go_BoxColider;
		public GameObject go_Pager;
		public GameObject goMaskBtn;
		
		public GameObject UnitPrefab;
		
		/// <summary>
		/// When true, ucards returns plainUcards (every card); when false, it returns subPtUcards
		/// (material candidates only). When true, drawItem also hides both skill hint icons.
		/// </summary>
		private bool changeBase;
		private List<UserCardStructure> plainUcards;
		private List<UserCardStructure> subPtUcards;
		
		/// <summary>
		/// Set by unitLongTapEvent once a floating copy exists. OnUpdate follows and drops that
		/// copy only while this is true.
		/// </summary>
		private bool dragAndDropFlag;
		private bool tapState;
		/// <summary>
		/// tapTarget is the floating clone under the pointer; tapObject is the real slot it was
		/// copied from, and it supplies the card on drop.
		/// </summary>
		private GameObject tapTarget;
		private GameObject tapObject;
		
		private TableListViewController listViewController;
		public ListPager listPager;
		public FlickListManager flickListManager;
		
		private Vector3 TouchPos;
		
		/// <summary>
		/// Set on press by TouchStart2 and cleared by TouchRemove2. While it is set, further
		/// presses are ignored.
		/// </summary>
		private bool dragTouch;
		private GameObject TouchObject;
		private Vector3 touchPosition;
		private Vector3 touchRemovePosition;
		
		/// <summary>
		/// While false, slots show the lite window on press and pick a card on a short tap, and
		/// OnUpdate does nothing; true switches to the long-tap drag path.
		/// </summary>
		private bool UseDragFunc = false;
		
		private GameObject TapCardObject;
		private float startTime;
		private float checkTime;
		
		private  void countStart()
		{
			startTime = checkTime = Time.realtimeSinceStartup;
		}
		
		private  void countCheck()
		{
			checkTime = Time.realtimeSinceStartup;
		}
		
		/// <summary>
		/// The parameter hides the field of the same name. Returns true when no more than checkTime
		/// seconds have passed since countStart: a start at 10.0 with a check at 10.15 and a limit
		/// of 0.2 gives true, and a check at 10.3 gives false.
		/// </summary>
		private  bool countEnd(float checkTime)
		{
			if (checkTime >= Time.realtimeSinceStartup - startTime)
			{
				return true;
			}
			return false;
		}
		
		private UpdateDeck updateDeck
		{
			get {
				return G.Instance.Storage.Get("SceneChangeDefferedApi") as UpdateDeck;
			}
			set {
				G.Instance.Storage.Set("SceneChangeDefferedApi",value);
			}
		}
		
		private User getUser
		{
			get {
				return masterController.User;
			}
		}
		
		private bool reinit;
		
		private List<UserCardStructure> ucards
		{
			get {
				if (changeBase)
				{
					return plainUcards;
				}
				return subPtUcards;
			}
		}
		
		private UcardUnionBaseController masterController;
		
		public override void AfterInit()
		{
			
		}
		
		/// <summary>
		/// masterController must be set before getUser is read for the count label. The pager is
		/// sized from ucards, which at this point is the material-only list.
		/// </summary>
		public void initStart()
		{
			User = G.Instance.User;
			masterController = Parent.GetComponent<UcardUnionBaseController>();
			
			EjectBtnAct(false);
			
			changeSortType();
			changeBase = false;
			setUcardList();
			
			setupSortButtonObjects();
			updateSortSelectImage(SortKey);
			
			SetUcardCountLabel(getUser.St.MaxUcardCount, getUser.St.CurrentUcardCount);
			
			listViewController = UcardZone.GetComponent<TableListViewController>();
			
			int maxLen = ucards.Count;
			// Serves as both the pager's page size and the number of pooled slots in InitListView,
			// so the two stay equal.
			int perPage = 8;
			
			listPager = go_Pager.GetComponent<ListPager>();
			listPager.Init(maxLen, perPage);
			// From here on, every page change redraws the slots through setPageItems.
			listPager.updateListViewHandler += this.setPageItems;
			
			flickListManager = this.gameObject.AddComponent<FlickListManager>();
			flickListManager.Init(listPager);
			flickListManager.SetFlickEventTrigger(go_BoxColider);
			// The flick area also gets press and release messages, so TouchRemove2 can restore its
			// collider; TouchStart2 ignores presses on it.
			DragStartFlickEvent(go_BoxColider);
			
			SetButtonEvent(goMaskBtn,"onClick",this.gameObject,"swtichMask",true);
			
			base.StartCoroutine(InitListView(perPage));
		}
		
		/// <summary>
		/// Creates one slot per frame, leaves it inactive, and then shows page 1. The same slots
		/// are reused for every page.
		/// </summary>
		public IEnumerator InitListView(int perPage)
		{
			for (int i = 0; i < perPage;i++)
			{
				GameObject go = GetInstantiate(UnitPrefab);

				listViewController.AddListGameObject(go);
				
				if (UseDragFunc)
				{
					SetLongTapButtonEvent(go,TapRunDragSecond,this.gameObject,"unitLongTapEvent",null);
				} else {
					SetButtonEvent(go,"OnPress",this.gameObject,"ViewLiteWindow",true);
				}
				
				DragStartFlickEvent(go);
				
				var ubi = go.GetComponent<global::UIScripts.UIButtonInteraction>();
				if(ubi != null)
				{
					ubi.SE = string.Empty;
				}
				go.SetActive(false);
				yield return null;
			}
			
			
			base.StartCoroutine(listPager.UpdatePage(1));
			
			yield break;
		}
		
		/// <summary>
		/// Rebuilds both lists with the current SortKey and returns to page 1. Because reinit is
		/// false, every slot is set up again with its new card.
		/// </summary>
		public override void UpdateViewForSort()
		{
			reinit = false;
			setUcardList();
			base.StartCoroutine(listPager.UpdatePage(1));
			
			changeSortType();
		}
		
		/// <summary>
		/// An index past the end gives null, and drawItem hides that slot.
		/// </summary>
		public UserCardStructure getUcardByIndex(int index)
		{
			if (ucards.Count > index)
			{
				return ucards[index];
			}
			return null;
		}
		
		/// <summary>
		/// A nonzero update means an animated page turn: slots are hidden, the zone flicks out,
		/// slots are redrawn, and the zone flicks back in. Zero redraws in place without changing
		/// reinit. Each drawItem runs straight to its only yield inside StartCoroutine, so every
		/// slot is drawn with the current reinit value before reinit turns true.
		/// </summary>
		public IEnumerator setPageItems(int update,int page,int perPage)
		{
			if (update != 0)
			{
				reinit = false;
				
				for (int i = 0; i < perPage; i++)
				{
					GameObject go = listViewController.GetGameObjectByIndex(i);
		
					var uo = go.GetComponent<GeneralCardObject>();
					base.StartCoroutine(uo.UpdateHide());
				}
				
				yield return StartCoroutine(flickListManager.FlickOutTween(UcardZone,update));
			}
			
			for (int i = 0; i < perPage; i++)
			{
				StartCoroutine(drawItem(i,page,perPage));
			}
			
			if (update != 0)
			{
				yield return StartCoroutine(flickListManager.FlickInTween(UcardZone,update));
			}
			
			reinit = true;
		}
		
		private IEnumerator drawItem(int idx,int page,int perPage)
		{
			var g = true;
			
			GameObject go = listViewController.GetGameObjectByIndex(idx);
			
			// Converts the slot into a list index, for example page 3, slot 2, eight per page
			// gives 8 * 2 + 2 = 18.
			UserCardStructure ucard = getUcardByIndex((perPage * (page -1)) + idx);
			
			var union = UnionConditionStructure.GetCurrent();
			var doUnion = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
			
			var mate_cards = doUnion.GetMaterialUcards(false);
			var main = doUnion.GetMainUcard();
			// nonSkillUnit is true when the base card has no skills at all.
			var nonSkillUnit = main.Uskills.Count > 0 ? false : true;
			var MainUseSkill = false;
			
			
			// MainUseSkill becomes true when at least one non-null skill of the base card is below
			// MaxLevel and still has NextKeiken of 1 or more. g is always true.
			for(var l = 0; l < main.Uskills.Count; l++)
             {
                 if (main.Uskills[l] == null) continue;
                 if (main.Uskills[l].Level >= main.Uskills[l].MaxLevel || main.Uskills[l].NextKeiken < 1) continue;
                 MainUseSkill  |= g;
             }
			
			if (ucard == null)
			{
				go.SetActive(false);
			} else {
				
				GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
				var ptInFlag = false;
				
				if (User.St.IsDeckUcard(ucard))
				{
					ptInFlag = true;
				}
				
				// Only a slot that is not yet set up gets its card, position and image. Otherwise
				// the existing setup is refreshed.
				if (!reinit)
				{
					go.SetActive(true);
					uo.Init(ucard.Card);
					
					base.StartCoroutine(uo.UpdateHide());
					
					uo.UCardStructure = ucard;
					uo.SortKey = ViewKey;
					uo.SetPosition(idx,listViewController);
					uo.UpdateImage();
				}
				
				uo.UpdateView();

				uo.UpdatePartyImage(false);
				
				var addVis = false;
				var addExpVis = false;
				
				var visLabel = false;

				// ベースのユニットはセレクトを出す				
				var BaseCard = true;
				if (doUnion.GetMainUcard() != ucard)
				{
					// 合成対象のunion候補はアタッチドスキル上げを出す
					
					var addSkill = union.getUnionCardAddSkill(doUnion.GetMainUcard() , ucard);
					
					if (addSkill != null)
					{
						addVis = true;
					}
					
					BaseCard = false;
					// 素材の場合はユニオンスキルをつけるものはスキルEXP上昇する表示を出す
					if (!nonSkillUnit && MainUseSkill)
					{
						if (union.GetSpUpdateUskillKeiken(ucard) > 0)
						{
							addExpVis = true;
						}
						else if (union.CheckUnionCardUpdateSkill(doUnion.GetMainUcard(), ucard))
						{
							addExpVis = true;
						}
					}
				}
				
				uo.visBaseSelect(BaseCard);
				
				// ind stays -1 unless this slot's card is in the material list, so the label gets
				// 0 for a card that is not a material and a 1-based order otherwise, for example 3
				// for the third material.
				var ind = -1;
				
				for(int checkId = 0; checkId < mate_cards.Count; checkId++)
				{
					if (mate_cards[checkId] != null)
					if (mate_cards[checkId].Id == uo.UCardStructure.Id)
					{
						ind = checkId;
						break;
					}
				}
				
				uo.UpdateCountLabel(ind + 1);
				
				// Both hints are hidden in all-cards mode.
				uo.visAddSkillUnit(addVis && !changeBase);
				
				uo.visAddSelectExpUnit(addExpVis && !changeBase);
			}
		
			// Re-enabled for every slot, hidden ones included.
			go.GetComponent<BoxCollider>().enabled = true;
			yield return null;
		}
		
		private void initItemObj(GameObject go)
		{
			
		}
		
		/// <summary>
		/// plainUcards holds every card sorted by SortKey and IsAsc. subPtUcards keeps that order
		/// but drops deck cards, card ids on the no-material list, the base card (matched by Id)
		/// and locked cards. A base card must already be set in DoUnion.
		/// </summary>
		private void setUcardList()
		{
			var doUnion = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;

			var main = doUnion.GetMainUcard();
			plainUcards = getUser.St.GetSortedUcards(SortKey,IsAsc);

			var NO_SELL_OR_NO_MATERIAL_CARD_IDS = ConstantsStructure.Get().NO_SELL_OR_NO_MATERIAL_CARD_IDS;
			
			// subPt-Ucards 編成に入っているNo memberカードは取り除く
			subPtUcards = new List<UserCardStructure>();
			for (int i = 0; i < plainUcards.Count; i ++)
			{
				var Ucard = plainUcards[i];

				if (getUser.St.IsDeckUcard(Ucard)) continue;				
				if (NO_SELL_OR_NO_MATERIAL_CARD_IDS.Contains(Ucard.Card.Id)) continue;
				if (main.Id.Equals(Ucard.Id)) continue;
				if (Ucard.LockFlag) continue;
				
				subPtUcards.Add(Ucard);
			}
		}
		
		/// <summary>
		/// Each call adds another pair of message components, so a second call on the same object
		/// would send each message twice.
		/// </summary>
		private void DragStartFlickEvent(GameObject go)
		{
			var pressMessage = go.AddComponent<UIButtonMessage>();
			pressMessage.target = this.gameObject;
			pressMessage.functionName = "TouchStart2";
			pressMessage.trigger = UIButtonMessage.Trigger.OnPress;

			var releaseMessage = go.AddComponent<UIButtonMessage>();
			releaseMessage.target = this.gameObject;
			releaseMessage.functionName = "TouchRemove2";
			releaseMessage.trigger = UIButtonMessage.Trigger.OnRelease;
		}
		
		/// <summary>
		/// While drag is off, the flick collider is enlarged (center y 40, z -700, height 540) for
		/// as long as the finger is down. TouchRemove2 puts it back.
		/// </summary>
		public void TouchStart2(GameObject go)
		{
			if (!dragTouch)
			{

				if (go == go_BoxColider) return;

				Vector3 Pos = Input.mousePosition;
				touchPosition = Camera.main.ScreenToWorldPoint(Pos);

				
				dragTouch = true;
				TouchObject = go;
				
				if (!UseDragFunc)
				{
					BoxCollider bc = go_BoxColider.GetComponent<BoxCollider>();
					Vector3 bcPos = bc.center;
					bcPos.y = 40.0f;
					bcPos.z = -700.0f;
					bc.center = bcPos;
					bcPos = bc.size;
					bcPos.y = 540.0f;
					bc.size = bcPos;
				}
				
			}
			
		}
		
		
		/// <summary>
		/// A slot release that arrives while its single touch has not ended returns early, and
		/// dragTouch stays set. Otherwise the release counts as a tap when the pointer moved at
		/// most 0.2 world units on x and no more than 0.2 s passed since ViewLiteWindow. For
		/// example, a press at x 1.0 released at x 1.15 after 0.1 s picks the card.
		/// </summary>
		public void TouchRemove2(GameObject go)
		{
			if (!UseDragFunc)
			{
				
				if (go != go_BoxColider)
					if (Input.touchCount == 1)
					{
						for (int i = 0; i < Input.touchCount;i++)
						{
							if (Input.GetTouch(i).phase != TouchPhase.Ended)
							{
								return;
							}
						}
					}
				
				// Puts the flick collider back to the size it has when no finger is down.
				BoxCollider bc = go_BoxColider.GetComponent<BoxCollider>();
				Vector3 bcPos = bc.center;
				bcPos.y = 0.0f;
				bcPos.z = 0.0f;
				bc.center = bcPos;
				bcPos = bc.size;
				bcPos.y = 330.0f;
				bc.size = bcPos;
				
				
				Parent.SendMessage("HideLiteWindow");
				
				Vector3 Pos = Input.mousePosition;
				touchRemovePosition = Camera.main.ScreenToWorldPoint(Pos);
				if (
					touchPosition.x - 0.2f <= touchRemovePosition.x && touchPosition.x + 0.2f >= touchRemovePosition.x
					&& countEnd(0.2f)
					)
				{
					if (TapCardObject != null) onClickCard(TapCardObject);
				}
				
				TapCardObject = null;
			}
			
			dragTouch = false;
			TouchObject = null;
		}
		
		/// <summary>
		/// Runs on press: it starts the tap timer and remembers the slot so TouchRemove2 can pick
		/// its card on release.
		/// </summary>
		public void ViewLiteWindow(GameObject go)
		{
			UserCardStructure ucard = go.GetComponent<GeneralCardObject>().UCardStructure;
			if (ucard != null) Parent.SendMessage("ShowLiteWindow",ucard);
			
			countStart();
			TapCardObject = go;
		}
		
		public void HideLiteWindow(GameObject go)
		{
			UserCardStructure ucard = go.GetComponent<GeneralCardObject>().UCardStructure;
			if (ucard != null) Parent.SendMessage("HideLiteWindow",ucard);
		}
		
		/// <summary>
		/// Ignored when two or more touches are present. When the ray hits a slot, any earlier
		/// clone is destroyed and a new one is placed under the sibling "DrogAndDrop", with its
		/// message components turned off so the clone sends no events. The flick area is hidden and
		/// the parent's hit guard is switched on until OnUpdate drops the clone.
		/// </summary>
		public void unitLongTapEvent()
		{
			RaycastHit hit;
			GameObject hitObject = null;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			if (Input.touchCount >= 2) return;
			       
			if (Physics.Raycast(ray.origin, ray.direction * 30,out hit))
			{
				if (hit.collider != null)			
				{
					hitObject = hit.collider.gameObject;
					tapObject = null;
					
					if (tapTarget != null)
					{
						UnityEngine.Object.DestroyImmediate(tapTarget);
					}
					tapTarget = null;
					
					if (hitObject && hitObject.name.Contains(UnitPrefab.name))
					{
						tapObject = hitObject;
						GameObject go = UnityEngine.Object.Instantiate(hitObject) as GameObject;
						go.name = "moveItem";
						go.transform.parent = gameObject.transform.parent.transform.Find("DrogAndDrop");
						go.transform.localScale = new Vector3(1,1,1);
						Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,-Camera.main.transform.position.z)) ;
						go.transform.position = new Vector3(pos.x,pos.y,-3);
						
						UIButtonMessage[] components = go.GetComponents<UIButtonMessage>();
						foreach(UIButtonMessage uibm in components)
						{
							uibm.enabled = false;
							
						}
						UILongTapButtonMessage[] longTapMessages = go.GetComponents<UILongTapButtonMessage>();
						foreach(UILongTapButtonMessage uibm in longTapMessages)
						{
							uibm.enabled = false;
						}
						
						tapTarget = go;
						
						dragAndDropFlag = true;
						
						go_BoxColider.SetActive(false);
						Parent.SendMessage("HitGuardOn");
						UserCardStructure ucard = hitObject.GetComponent<GeneralCardObject>().UCardStructure;
						Parent.SendMessage("ShowLiteWindow",ucard);
						
						TouchPos = Input.mousePosition;
						
					} else {
						Parent.SendMessage("HideLiteWindow");
					}
				}
			}
		}
		
		/// <summary>
		/// Runs only with UseDragFunc. A press starts a drag once the pointer moves more than 0.05
		/// world units; only y counts, because x and z are copied from the start point. On mouse
		/// up, a 2D ray decides between the material and leader drop boxes, and the clone is then
		/// destroyed and the screen restored. While the button is held, the clone follows the
		/// pointer and keeps its z.
		/// </summary>
		public override void OnUpdate()
		{
			
			if (!UseDragFunc) return;
			if (Input.touchCount >= 2) return;
			
			if (dragTouch)
				if (TouchObject != null)
				{
					Vector3 Pos = Input.mousePosition;
					touchRemovePosition = Camera.main.ScreenToWorldPoint(Pos);
		
					touchRemovePosition.x = touchPosition.x;
					touchRemovePosition.z = touchPosition.z;
					
					
					float distance = Vector3.Distance(touchPosition,touchRemovePosition);

					if (distance > 0.05f)
					{
						unitLongTapEvent();
						dragTouch = false;
					}
				}
			
			if (!dragAndDropFlag) return;
			if (tapTarget != null) tapState = true;
			
			if (Input.GetMouseButtonUp(0))
			{
				if (tapTarget == null) return;
				if (!dragAndDropFlag) return;

				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit2D cols = Physics2D.GetRayIntersection(ray, Mathf.Infinity);
				
				var drop  = ((gameObject.transform.parent).transform.FindChild("DrogAndDrop/DropCollisionBox")).gameObject;
				var leaderDrop = ((gameObject.transform.parent).transform.FindChild("DrogAndDrop/DropCollisionBox_Leader")).gameObject;
				
				if (cols.collider != null) {
					if (cols.collider.transform == drop.transform)
					{
						onDragMaterialCard(tapObject);

					}
					else if (cols.collider.transform == leaderDrop.transform)
					{
						onDragLeaderCard(tapObject);
						
					}
					
				}
				tapState = false;
				
				Destroy(tapTarget);
				dragAndDropFlag = false;
				
				go_BoxColider.SetActive(true);
				Parent.SendMessage("HideLiteWindow");				
				Parent.SendMessage("HitGuardOff");
			}
			
			if (tapState) 
			{
				if (tapTarget != null) 
				{
					Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,-Camera.main.transform.position.z)) ;
					tapTarget.transform.position = new Vector3(pos.x,pos.y,tapTarget.transform.position.z);
				} else {
					tapState = false;
				}
				
			}
			
		
		}
		
		
		
		private void checkSelectCard(GeneralCardObject uo,UserCardStructure card)
		{
			var mainVis = false;
			var index = -1;
			
			var doUnion = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
						
			if (doUnion.GetMainUcard().Id == card.Id)
			{
				mainVis = true;
			} else if (doUnion.IsMaterialUcard(card)) {
				index = doUnion.GetMaterialUcardIndex(card) + 1;
			}
			uo.AddSpParts.transform.FindChild("Select").gameObject.SetActive(mainVis);

			if (index > -1)
			{
				uo.UpdateCountLabel(index);
			} else {
			  uo.HideCountLabel();
			}
		}
		
		
		/// <summary>
		/// changeBase is set to the opposite of type because swtichMask flips it again, so the list
		/// ends in mode type. For example, changeMask(true, false) from false runs
		/// UpdateView(true). Nothing happens unless manualReload is set or the mode differs.
		/// </summary>
		public void changeMask(bool type,bool manualReload)
		{
			if(manualReload || changeBase != type)
			{
				changeBase = !type;
				swtichMask();
			}
		}
		
		/// <summary>
		/// Also bound to the mask button, where each click flips between the two lists and returns
		/// to page 1. Afterwards the button shows blue while the material-only list is shown and
		/// red while all cards are shown.
		/// </summary>
		private void swtichMask()
		{
			reinit = false;
			
			UpdateView(!changeBase);
			
			var spriteName  = "BtnNaviS_Blue";
			var labelText = "素材可能のみ";
			
			
			if (changeBase)
			{
				spriteName  = "BtnNaviS_Red";
				labelText = "すべて表示";
			}
			goMaskBtn.transform.FindChild("Btn"  ).GetComponent<UISprite>().spriteName = spriteName;
			goMaskBtn.transform.FindChild("name" ).GetComponent<UILabel >().text 	   = labelText;
			
		}
		
		public override void UpdateView()
		{
			UpdateView(changeBase);
		}
		
		/// <summary>
		/// Returns at once when inactive. A change of mode jumps to page 1; otherwise the pager
		/// keeps its page after the item count is updated. reinit is not reset here, so slots are
		/// only refreshed unless the caller reset it first.
		/// </summary>
		public void UpdateView(bool cb)
		{
			if (!this.gameObject.activeSelf) return;

			
			bool bMask = !(changeBase == cb);
			this.changeBase = cb;
			
			IsShowEjectButton();
			
			setUcardList();
			changeSortType();
			
			listPager.UpdateMaxNum(ucards.Count);
			if (bMask)
			{
				base.StartCoroutine(listPager.UpdatePage(1));
			} else {
				base.StartCoroutine(listPager.UpdatePage());
				
			}
			listPager.UpdateView();
		}
		
		/// <summary>
		/// The eject button is enabled only when GetMaterialUcards(true) returns at least one card.
		/// </summary>
		private void IsShowEjectButton()
		{
			var isMaterial = false;
			var doUnion = G.Instance.Storage.Get("UcardDoUnion") as DoUnion;
			var mate_cards = doUnion.GetMaterialUcards(true);
			
			if (mate_cards.Count > 0)
			{
				isMaterial = true;
			}
			
			EjectBtnAct(isMaterial);
		}
		
		/// <summary>
		/// A disabled button loses its collider, shows the gray tab, and draws its label at half
		/// alpha.
		/// </summary>
		public void EjectBtnAct(bool vis)
		{
			EjectButton.GetComponent<BoxCollider>().enabled = vis;
			
			((EjectButton.transform.FindChild("Tab"  )).gameObject.GetComponent<UISprite>()).spriteName = vis ? "UcardTab_On" : "UcardTab_Gray";
			((EjectButton.transform.FindChild("name" )).gameObject.GetComponent<UILabel>()).color = new Color(1.0f,1.0f,1.0f,vis ? 1 : 0.5f);
		}
		
		// Act
		private void onClickEject()
		{
			SoundManager.Instance.PlaySE("SE012");
			Parent.SendMessage("onClickEject");
		}
		
		/// <summary>
		/// Acts only when exactly one touch is present.
		/// </summary>
		private void onClickCard(GameObject go)
		{
			if (Input.touchCount == 1)
			{
				SoundManager.Instance.PlaySE("SE010");
				SMtoParent("onClickCard",go);
			}
		}
		
		private void onDragMaterialCard(GameObject go)
		{
			SMtoParent("onDragMaterialCard",go);
		}
		
		private void onDragLeaderCard(GameObject go)
		{
			SMtoParent("onDragLeaderCard",go);
		}
		/// <summary>
		/// The parent is sent the slot's UserCardStructure, not the GameObject.
		/// </summary>
		private void SMtoParent(string funcName,GameObject go)
		{
			GeneralCardObject uo = go.GetComponent<GeneralCardObject>();
			UserCardStructure card = uo.UCardStructure;
			
			Parent.SendMessage(funcName,card);
		}
		
		/// <summary>
		/// Passes the current SortKey to the parent.
		/// </summary>
		private void changeSortType()
		{
			Parent.SendMessage("changeSortType",SortKey);
		}
	}

}
