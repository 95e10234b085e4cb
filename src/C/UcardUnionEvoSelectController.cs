/*
 * Lists the cards returned by CardEvolutionStructure.GetHaveBaseCards2 for the current sort key,
 * 16 per page, and sends a tapped card to the evolution scene through Storage under
 * SELECT_EVO_BASE_CARD. AfterInit fetches the cards and sets up the pager and flick handling;
 * InitListView then creates the reusable slot objects and asks the pager for a page, and the pager
 * calls setPageItems, which fills each slot through drawItem. Coming back with an evolution log,
 * it shows a limit-break bonus popup, and with no listed cards it shows a popup whose OK leaves
 * for UcardIndex.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C
{
	public class UcardUnionEvoSelectController : UcardListBase
	{
		/// <summary>
		/// Key shared with UcardUnionEvoBaseController, which reads the chosen card under it and
		/// returns here when it is absent.
		/// </summary>
		public static string SELECT_EVO_BASE_CARD = "Select_evo_base_card";
		public GameObject UcardZone;
		public GameObject go_BoxColider;
		public GameObject go_Pager;

		public GameObject goContents;
		public GameObject goBackButton;
		public GameObject goHeadline;
		public GameObject Unit;
		public Object.TableListViewController listViewController;
		public global::UIScripts.CommonParts.ListPager listPager;
		public global::UIScripts.CommonParts.FlickListManager flickListManager;
		/// <summary>
		/// Set once in AfterInit; UpdateViewForSort refetches the list but leaves this count and
		/// the pager's total as they were.
		/// </summary>
		private int maxNum;
		private List<Models.UserCardStructure> evoUserCard;
		/// <summary>
		/// Read once in AfterInit; used to darken listed cards and to refuse taps on them.
		/// </summary>
		private List<string> facilityOwnerUcardIds;

		public override void AfterInit(){
			User = Utility.Singleton<Utility.G>.Instance.User;
			facilityOwnerUcardIds = User.St.GetFacilityOwnerCardIds();
			setButtonEvents();
			setupSortButtonObjects();
			sceneStartAnimation ();
			updateSortSelectImage(SortKey);
			// Evolvable cards are fetched here and again when the sort key changes; the page count
			// and the empty-list popup both come from this count.
			evoUserCard = Models.CardEvolutionStructure.GetHaveBaseCards2(User.St,SortKey);
			maxNum = evoUserCard.Count;
			SetUcardCountLabel(User.St.MaxUcardCount, maxNum);
			listViewController = UcardZone.GetComponent<Object.TableListViewController> ();
			listViewController.OffsetTop = 100;
			listViewController.ObjectHeight = 75;
			listViewController.ObjectWidth = 80f;
			listViewController.BreakCount = 4;
			listPager = go_Pager.GetComponent<global::UIScripts.CommonParts.ListPager> ();
			// 16 per page matches the perPage passed to InitListView, so the pager's pages and the
			// slot objects line up.
			listPager.Init (maxNum, 16);
			// Restores this scene's saved page; setPageItems saves it back after each draw.
			listPager.AssignSavedPage(SceneChangeManager.Instance.GetCurrentSceneName());
			listPager.UpdateView ();
			listPager.updateListViewHandler += this.setPageItems;
			flickListManager = (global::UIScripts.CommonParts.FlickListManager)(base.gameObject.AddComponent<global::UIScripts.CommonParts.FlickListManager> ());
			flickListManager.Init (listPager);
			flickListManager.SetFlickEventTrigger (go_BoxColider);

			// The log left under NewCommerGachaLog after an evolution triggers the bonus popup,
			// whose OK removes it.
			Models.GachaLogStructure evoResultLog = Utility.Singleton<Utility.G>.Instance.Storage.Get<Models.GachaLogStructure>("NewCommerGachaLog");
			if(evoResultLog != null){
				renderEvoResultStatusBonus(evoResultLog);
			}
			
			int perPage= 16;
			StartCoroutine (this.InitListView (perPage));
			StartCoroutine(checkUcardEvoCount());
		}

		/// <summary>
		/// Refetches for the new sort key and redraws from page 1.
		/// </summary>
		public override void UpdateViewForSort(){
			evoUserCard = Models.CardEvolutionStructure.GetHaveBaseCards2(User.St,SortKey);
			StartCoroutine (listPager.UpdatePage(1));
		}
		
		/// <summary>
		/// Creates one hidden slot per item, one per frame, each forwarding clicks to goUnionEvo by
		/// name; only then draws the current page, since drawItem needs the slots.
		/// </summary>
		public IEnumerator InitListView(int perPage){
			for (int i = 0; i < perPage; i++) {
				GameObject go = GetInstantiate (Unit);
				listViewController.AddListGameObject (go);
				global::UIScripts.CommonParts.UIFlickMessage flickMessage = flickListManager.SetFlickEventTrigger(go);
				flickMessage.SetClickEvent(this.gameObject,"goUnionEvo");
				go.SetActive (false);
				yield return null;
			}
			StartCoroutine (listPager.UpdatePage());
			yield break;
		}
		
		/// <summary>
		/// Returns null past the end, which drawItem uses to hide unused slots on the last page.
		/// </summary>
		public Models.UserCardStructure getUcardByIndex(int index){
			List<Models.UserCardStructure> ucards = evoUserCard;
			if( ucards.Count <= index ){
				return null;
			}
			return ucards[index];
		}

		private Models.DoEvolution doEvolution
		{
			get{
				return Utility.Singleton<Utility.G>.Instance.Storage.Get("UcardDoEvolution") as Models.DoEvolution;
			}
			set{
				Utility.Singleton<Utility.G>.Instance.Storage.Set("UcardDoEvolution",value);
			}
		}

		/// <summary>
		/// update 0 redraws in place; any other value first hides every slot and flicks the list
		/// out, then flicks it back in after drawing, passing update to both tweens.
		/// </summary>
		public IEnumerator setPageItems(int update, int page, int perPage)
		{
			if (update != 0) {
				for (int i = 0; i < perPage; i++) {
					GameObject go = listViewController.GetGameObjectByIndex (i);
					Ucard.Object.GeneralCardObject uo = go.GetComponent<Ucard.Object.GeneralCardObject> ();
					StartCoroutine(uo.UpdateHide());
				}
				yield return StartCoroutine (flickListManager.FlickOutTween (UcardZone, update));
			}
			for (int i = 0; i < perPage; i++) {
				yield return StartCoroutine(drawItem (i, page, perPage));
			}
			if (update != 0) {
				yield return StartCoroutine (flickListManager.FlickInTween (UcardZone, update));
			}
			listPager.SavePage(SceneChangeManager.Instance.GetCurrentSceneName(),page);
			yield return null;
		}

		private IEnumerator drawItem(int idx, int page, int perPage){
			GameObject go = listViewController.GetGameObjectByIndex (idx);
			// Page is 1-based: slot 3 on page 2 with 16 per page shows list index 16 * 1 + 3 = 19.
			int beforeDrawIndex = perPage * (page-1) + idx;

			Models.UserCardStructure ucard = getUcardByIndex (beforeDrawIndex);
			if( ucard == null ){
				go.SetActive(false);
			}else{
				go.SetActive(true);
				Ucard.Object.GeneralCardObject uo = go.GetComponent<Ucard.Object.GeneralCardObject>();
				uo.Init(ucard.Card);
				StartCoroutine(uo.UpdateHide());
				uo.UCardStructure = ucard;
				uo.SetPosition(idx, listViewController);
				uo.SortKey = ViewKey;
				uo.UpdateImage();
				uo.UpdateView();
				uo.UpdatePartyImage(false);
				bool isFacilityOwner = facilityOwnerUcardIds.Contains(ucard.Id);
				// Cards on facility duty are drawn behind a black screen and refused by
				// goUnionEvo.
				uo.SetActiveBlackScreen(isFacilityOwner);
			}
			go.GetComponent<BoxCollider> ().enabled = true;
			yield return null;
		}

		private void initItemObj(GameObject go){

		}

		/// <summary>
		/// Ignored while the pager is changing page; stores the chosen card under
		/// SELECT_EVO_BASE_CARD for the evolution scene's AfterInit.
		/// </summary>
		private void goUnionEvo(GameObject go){
			if(listPager.onChange){
				return;
			}
			Ucard.Object.GeneralCardObject ug = go.GetComponent<Ucard.Object.GeneralCardObject>();
			Models.UserCardStructure ucard = ug.UCardStructure;
			if(facilityOwnerUcardIds.Contains(ucard.Id)) {
				PopupArea.Instance.Show(FormatText.UCARD_UNION_ASSIGNED_TO_FACILITY, null);
				return;
			}
			SoundManager.Instance.PlaySE("SE010");
			Utility.Singleton<Utility.G>.Instance.Storage.Set(SELECT_EVO_BASE_CARD,ucard);
			StartCoroutine (this.ChangeScene("UcardUnionEvo", "default"));
		}

		private void showDetail(GameObject go){
			if(listPager.onChange){
				//ページめくり中は DetailView に遷移させないため何もしない
				return;
			}
			
			Ucard.Object.UnitObject uo = go.GetComponent<Ucard.Object.UnitObject>();
			Models.UserCardStructure ucard = uo.GetStructure();
			Utility.Singleton<Utility.G>.Instance.Storage.Set("DetailViewStructure", (Models.UserCardStructure)ucard);
			Utility.Singleton<Utility.G>.Instance.Storage.Set("UcardShowController_detail_back_scene_key","UcardList");
			StartCoroutine (this.ChangeScene("UcardShow", "default"));
		}

		/// <summary>
		/// Slides the headline and contents in only when arriving from UcardIndex.
		/// </summary>
		private void sceneStartAnimation(){
			string preSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
			if( preSceneName == "UcardIndex"){
				MoveFromLeft ( goHeadline,string.Empty,string.Empty,0,0,0.0f, 0.4f );
				MoveFromRight( goContents,string.Empty,string.Empty,0,0,0.0f, 0.4f );
			}
		}

		private void setButtonEvents(){
			SetButtonEvent(goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", true);
		}

		private void onClickgoBackBtn()
		{
			MoveToLeft ( goHeadline,string.Empty,string.Empty,-330,0,0.0f, 0.4f );
			// The contents tween calls changeSceneCall with "UcardIndex" by name when it finishes.
			MoveToRight( goContents,"changeSceneCall","UcardIndex",330,0,0.0f, 0.4f );
		}

		private void changeSceneCall(string sceneName)
		{
			StartCoroutine(base.ChangeScene(sceneName, string.Empty));
		}

		/// <summary>
		/// Waits 0.75 s before the empty-list popup; its OK runs the same exit as the back button.
		/// </summary>
		private IEnumerator checkUcardEvoCount(){
			int count = maxNum;
			if(count <= 0){
				yield return new WaitForSeconds(0.75f);
				PopupArea.Instance.Show(FormatText.UCARD_UNION_EVO_ZERO, "OK", delegate
				{
					onClickgoBackBtn();
				});
			}
			yield return null;
		}

		/// <summary>
		/// Shows nothing without a result key, without the pre-evolution card stored by the
		/// evolution scene, when that card had no limit breaks, or when the result card is not
		/// found.
		/// </summary>
		private void renderEvoResultStatusBonus(Models.GachaLogStructure evoResultLog){
			if(evoResultLog.UcardKeys.Count <= 0){
				return;
			}
			Models.UserCardStructure beforeBaseUcard = Utility.Singleton<Utility.G>.Instance.Storage.Pop<Models.UserCardStructure>("UcardDoEvolutionBaseUcard");
			if(beforeBaseUcard == null){
				return;
			}
			if(beforeBaseUcard.LimitBreakCount <= 0){
				return;
			}
			Models.UserCardStructure resultUcard = Utility.Singleton<Utility.G>.Instance.User.St.GetUcard(evoResultLog.UcardKeys[0]);
			if(resultUcard == null){
				return;
			}
			
			Models.ConstantsStructure constant = Models.ConstantsStructure.Get();
			// Bonus percent is LimitBreakCount times EVO_BONUS_POINT times 100: 3 breaks with a
			// point of 0.05 give 15.
			double evoBonusRate = (beforeBaseUcard.LimitBreakCount * constant.EVO_BONUS_POINT) * 100d; 
			string text = string.Format (
				"{0} 限界突破ボーナス!\n\n全ステータスに[ff2424]{1}[ffffff]%のボーナス!",
				beforeBaseUcard.Card.Name, evoBonusRate
			);
			
			// The popup's message position and visual scale are changed for this popup only and
			// restored in the OK callback.
			Vector3 beforePosition = ImagePopup.Instance.go_message.transform.localPosition;
			Vector3 beforeScale = ImagePopup.Instance.go_visual.transform.localScale;
			ImagePopup.Instance.go_message.transform.localPosition = new Vector3(beforePosition.x, -20, beforePosition.z);
			ImagePopup.Instance.go_visual.transform.localScale = new Vector3(140, 140, 1);
			ImagePopup.Instance.Show(resultUcard.Card.Image480x480AbInfo, text, "OK", delegate(){
				ImagePopup.Instance.go_message.transform.localPosition = beforePosition;
				ImagePopup.Instance.go_visual.transform.localScale = beforeScale;
				Utility.Singleton<Utility.G>.Instance.Storage.Remove("NewCommerGachaLog");
				return;
			}, 300);
		}

	}
	
}
