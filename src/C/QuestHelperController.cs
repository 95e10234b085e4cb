/*
 * Drives the helper-selection screen shown before a quest or raid battle starts. AfterInit reads
 * the user, the selected quest and the raid battle from shared storage, and leaves for another
 * scene when neither a quest nor a usable raid battle is present. It also leaves when no helper
 * candidates exist. Otherwise it builds the header, the area-gacha button and one list entry per
 * candidate. A tap stores the chosen helper and slides the panels out toward QuestConfirm. A long
 * tap opens a popup sized to the leader card's skills and abilities. The back buttons return to
 * the remembered earlier scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Models;
using C.Quest.Object;

namespace C {
	public class QuestHelperController : drataLorSceneBehaviour {
		public GameObject BtnRight;
		public GameObject BtnBack;
		public GameObject ListObjectRoot;
		public GameObject go_BoxColider;
		public GameObject Header;
		public GameObject HeaderInner;
	    public GameObject ContentsInner;
		public GameObject StatusWindow;
		public GameObject SkillPopupArea;
		public GameObject BodyParts;
        public GameObject HelperPrefab;
		
		public User User;
		public QuestStructure quest;
		RaidBossBattleStructure raidBb;
        GameObject currentHelperBtn;
        GameObject raidHeader;
		
		public C.Object.VirticalListViewController listViewController;
		public List<CachedUserStructure> cachedUsers;
		
		private HelperObject showHelperObject;
		/// <summary>
		/// Static dictionary, only declared here, with no reads or writes.
		/// </summary>
		private static Dictionary<string, int> bbv = null;
		
		/// <summary>
		/// Scene the back button returns to. It holds "QuestIndex" until AfterInit replaces it with
		/// the real previous scene, and inSlideFrame then narrows it to QuestIndex or QuestShow.
		/// </summary>
		string beforeSceneName = "QuestIndex";
		

		/// <summary>
		/// Prefabs fetched by loadPrefabs at the start of AfterInit, so that getPrefab can hand out
		/// the raid header view later in the same method.
		/// </summary>
		public override List<string> prefabNames {
			get {
				return new List<string>() {
					"Prefab/RaidBoss/CommonParts/RaidBossHeaderView",
				};
			}
		}
		
    	void Awake()
    	{
    	}


	    /// <summary>
	    /// True whenever the storage key exists, whatever it holds. AfterInit instead reads the
	    /// stored bool itself, so a stored false makes this property true while the raid header
	    /// stays off.
	    /// </summary>
	    public bool IsSceneOfRaid {
	        get {
				return Utility.Singleton<Utility.G>.Instance.Storage.Get("IsSceneOfRaid") != null;
			}
		}

		public override void AfterInit ()
		{
			loadPrefabs ();
			
			listViewController = ListObjectRoot.GetComponent<C.Object.VirticalListViewController>();
			listViewController.SetupScrollAreaButtonEvent(go_BoxColider, false );
			
			User = Utility.Singleton<Utility.G>.Instance.User;
			quest = Utility.Singleton<Utility.G>.Instance.Storage.Get ("QuestSelectedQuest") as QuestStructure;			
			raidBb = Utility.Singleton<Utility.G>.Instance.Storage.Get ("SelectedRaidBossBattle") as RaidBossBattleStructure;
			
			// With a raid in progress, a stored raid battle is looked up again by Id and written
			// back, so the screen and later scenes see the current copy rather than the one stored
			// before the formation screen.
			if (User.St.RaidBoss != null){
				//編成から戻ってきたときの処理
				if (raidBb != null) {
					raidBb = User.St.RaidBoss.GetRaidBb (raidBb.Id);
					Utility.Singleton<Utility.G>.Instance.Storage.Set ("SelectedRaidBossBattle", raidBb);
				}
			
				// A raid user with neither a quest nor a raid battle goes back to RaidBossShow. A
				// non-raid user only needs a quest. A raid battle with no quest passes this check,
				// and the header then skips the quest name.
				if (quest == null && raidBb == null){//レイドでもクエストでもない時の処理
					HeaderInner.SetActive (false);
					ContentsInner.SetActive (false);
					StatusWindow.SetActive (false);			
					// Panels are hidden first so nothing half-built shows while the scene change
					// coroutine runs on the global G object.
					Utility.Singleton<Utility.G>.Instance.StartCoroutine(ChangeScene ("RaidBossShow"));//戻る
					return;
				}
	        } else {
				if (quest == null) {	//クエストもレイドもない時の処理
	                HeaderInner.SetActive (false);
	                ContentsInner.SetActive (false);
	                StatusWindow.SetActive (false);	                
					StartCoroutine (ChangeScene ("QuestIndex"));
				    return;
	            }
			}

			initUpdateTargetRef ();
			beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName ();
			
			// Candidates are requested with an argument of 20. The list built below has one entry
			// per returned item.
			cachedUsers = User.St.GetHelperCandidateList (20);

			// With no candidates, a visitor arriving from QuestConfirm is sent on to QuestIndex
			// without a message. Anyone else sees the "no helper" popup and then goes to
			// QuestConfirm.
			if (cachedUsers.Count <= 0) {
				//パーティー編成からきた場合
				if(beforeSceneName == "QuestConfirm"){
	                HeaderInner.SetActive (false);
	                ContentsInner.SetActive (false);
	                StatusWindow.SetActive (false);
	                Utility.Singleton<Utility.G>.Instance.StartCoroutine (ChangeScene("QuestIndex"));
	            } else {
					PopupArea.Instance.Show (FormatText.GET_QUEST_HELPER_NOTHING, delegate () {
						Utility.Singleton<Utility.G>.Instance.StartCoroutine(ChangeScene ("QuestConfirm"));
					});
	            }
				return;			
			}
			
	        bool flag = false;
            // The key may be absent, so the value is cast to bool only after a null check.
            // Otherwise the cast would throw.
            if (Utility.Singleton<Utility.G>.Instance.Storage.Get("IsSceneOfRaid") != null) {
                flag = (bool)Utility.Singleton<Utility.G>.Instance.Storage.Get("IsSceneOfRaid");
            }
            // In raid mode the quest header is replaced by a raid header placed under Header.
            // Local position and scale are reset to the origin and to 1 so the instance sits
            // exactly in the header slot.
            if(flag){
                HeaderInner.SetActive(false);
                GameObject prefab = getPrefab ("Prefab/RaidBoss/CommonParts/RaidBossHeaderView");
                raidHeader = GetInstantiate (prefab);
                raidHeader.transform.parent = Header.transform;
                raidHeader.transform.localPosition = new Vector3 (0f, 0f, 0f);
                raidHeader.transform.localScale = new Vector3 (1f, 1f, 1f);
                initUpdateRaidTargetRef();
            }
			
			// Buttons and the raid back button are wired before the view is built. The slide-in
			// runs last, after every list entry exists.
			UpdateView ();
			
			inSlideFrame ();
		}
		
		void initUpdateTargetRef(){
			SetButtonEvent (BtnRight, "OnClick", gameObject, "onClickBtnRight");
	        SetButtonEvent (BtnBack, "OnClick", gameObject, "BackScene", false);
		}

        void initUpdateRaidTargetRef(){
	        SetButtonEvent (raidHeader.transform.FindChild("BtnBack").gameObject, "OnClick", gameObject, "BackRaidScene");
		}
		
		/// <summary>
		/// Only QuestIndex, QuestShow and QuestConfirm play the slide-in animations. Any other
		/// source is replaced by QuestIndex, and the later check also turns QuestConfirm into
		/// QuestIndex. Example: coming from QuestConfirm, the panels slide in and the back button
		/// then leads to QuestIndex, not back to QuestConfirm.
		/// </summary>
		void inSlideFrame(){		
			switch(beforeSceneName){
			case "QuestIndex":
			case "QuestShow":
			case "QuestConfirm":
				MoveFromTop (Header);
				MoveFromTop (StatusWindow);
				MoveFromRight (ContentsInner);
				break;
			default:
				beforeSceneName = "QuestIndex";
				break;
			}			
			
			if(beforeSceneName != "QuestIndex" && beforeSceneName != "QuestShow"){
				beforeSceneName = "QuestIndex";
			}
		}
		
		public void UpdateView(){
			updateHeaderView ();
			updateAreaGachaView ();  
			UpdateHelperCandidateList();
		}
		
		void updateHeaderView(){
			GameObject localName = HeaderInner.transform.FindChild ("QuestName/local").gameObject;
			GameObject name = HeaderInner.transform.FindChild ("QuestName/Name").gameObject;

			// The place label shows the quest's area name. For a quest without an area it falls
			// back to the world name of the current main quest's area. Without a quest, both
			// labels keep their previous text.
			if(quest != null){
				UpdateText (name, quest.Name);		
				AreaStructure area = quest.Area;			
				if(area != null){
					UpdateText (localName, area.Name);
				}else{
					
					QuestStructure mainQuest = User.St.GetCurrentMainQuest();
					if(mainQuest != null){
						AreaStructure a = mainQuest.Area;
						if(a != null){
							UpdateText (localName, a.World.Name);
						}
					}
				}				
			}

			C.Quest.PageObject.MinStatusWindowObject actPoint = StatusWindow.GetComponent<C.Quest.PageObject.MinStatusWindowObject>();
			actPoint.Init(User.St);
			actPoint.UpdateView();
		}
		
		/// <summary>
		/// The right button appears only for a quest whose area is a gacha area. If that area has
		/// no gacha for this user, the button is greyed to half brightness and its collider is
		/// turned off, so it shows but ignores taps.
		/// </summary>
		void updateAreaGachaView(){
			if(quest != null){
				AreaStructure area = quest.Area;		
				if(area != null){
					if(area.IsGachaArea){
						GachaStructure gacha = area.GetAreaGacha(User.St);
						UISprite sprite = BtnRight.GetComponent<UISprite>();
						sprite.spriteName = "area_summon";
						if(gacha == null){
							sprite.color = new Color(0.5f,0.5f,0.5f,1);
							BtnRight.GetComponent<BoxCollider> ().enabled = false;
						}else{
							sprite.color = new Color(1,1,1,1);
							BtnRight.GetComponent<BoxCollider> ().enabled = true;
						}
						BtnRight.SetActive (true);
					}else{
						BtnRight.SetActive (false);
					}
				}
			}else{
				BtnRight.SetActive (false);
			}
		}

        /// <summary>
        /// Repeats the quest, area and gacha checks from updateAreaGachaView, then stores the gacha
        /// Id for GachaIndex to read.
        /// </summary>
        public void onClickBtnRight(GameObject go)
        {
            if (quest != null)
            {
                AreaStructure area = quest.Area;
                if (area == null)
                {
                    return;
                }
                GachaStructure gacha = area.GetAreaGacha(User.St);
                if (gacha == null)
                {
                    return;
                }
                Utility.Singleton<Utility.G>.Instance.Storage.Set("SelectedGachaKey", gacha.Id);
                StartCoroutine(ChangeScene("GachaIndex", "default"));
            }
        }
		
	    public void UpdateHelperCandidateList(){
			
			// Each candidate gets its own instance of HelperPrefab. The index returned when it is
			// added to the list view decides its position, and short taps and long taps are routed
			// back to this controller.
			foreach(CachedUserStructure userInfo in cachedUsers){
				
				GameObject helperBtn = GetInstantiate(HelperPrefab);
				HelperObject helperObject = helperBtn.GetComponent<HelperObject>();
						
				int index = listViewController.AddListGameObject(helperBtn);
                helperObject.Init(userInfo);
				
				helperObject.SetPosition(index, listViewController);
				helperObject.UpdateView();
				
				SetButtonEvent(helperBtn, "OnClick", gameObject, "SelectHelperObject");					
				SetLongTapButtonEvent(helperBtn, TapRunPressSecond, gameObject, "OnLongTapHelperObject");
			}			
		}
				

		
		public void SelectHelperObject(GameObject sender){
			HelperObject obj = sender.GetComponent<HelperObject>();
			// The storage key is written exactly as shown, so any code that reads the helper must
			// use the same spelling.
			Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedHeler", obj.GetStructure());

			FinishSelectHelperAnimation();
	    }
		
		public void OnLongTapHelperObject(GameObject sender){
			HelperObject obj = sender.GetComponent<HelperObject>();
			// The long-tapped entry is kept so goShowHelper can open that helper's friend page.
			showHelperObject = obj;
			
			setSkillData(showHelperObject.GetStructure().LeaderUcard);
		}

	    void goShowHelper(){
			Utility.Singleton<Utility.G>.Instance.Storage.Set("FriendNextSceneName", "QuestHelper");
			Utility.Singleton<Utility.G>.Instance.Storage.Set("ShowFriendKey", showHelperObject.GetStructure());
			StartCoroutine(ChangeScene ("FriendShow", "default"));
		}
		
		void setSkillData(UserCardStructure leaderUcard){
			List<UserCardSkillStructure> userSkills = leaderUcard.Uskills;
			// Zero skills collapses the popup and shows the "no skill" text. One skill also
			// collapses it. At most two skills fill Skill1 and Skill2, and abilities are listed
			// only when the leader card has at least one skill.
			if(userSkills.Count==0){
				setSingleSkillPopSize();
				SkillPopupArea.transform.FindChild("Popup/NotHaveSkillText").gameObject.SetActive(true);
			} else if(userSkills.Count==1){
				setSingleSkillPopSize();
			}
			
			List<GameObject> hideables = new List<GameObject>();
			
			if(userSkills.Count!=0){
				//create skill items
				for (int i=0; i<userSkills.Count; i++)
				{
					if(i>=2){break;}
					
					string itmstr = "Popup/Skill"+(i+1);
					
					GameObject item = SkillPopupArea.transform.FindChild(itmstr).gameObject;
					
					CardSkillStructure skill = userSkills[i].Skill;
					
					item.transform.FindChild("Data/Desc").GetComponent<UILabel>().text= userSkills[i].Desc;
					item.transform.FindChild("Data/Mp").GetComponent<UILabel>().text = skill.UseMp.ToString();
					item.transform.FindChild("Data/Name").GetComponent<UILabel>().text = skill.Name;
					item.transform.FindChild("Data/Lv").GetComponent<UILabel>().text = userSkills[i].Level.ToString();
                    item.transform.FindChild("skillslot/icon").GetComponent<UISprite>().spriteName = skill.SkillIcon;		                
			        item.SetActive(true);
					
					hideables.Add(item);
				}
				
				//create abilities items
				if(leaderUcard.AbilityIds!=null&&leaderUcard.AbilityIds.Count>0){
					// An ability slot is named by its list index, so an unknown ability is skipped
					// but its slot number is still used up.
					for(int i=0;i<leaderUcard.AbilityIds.Count;i++){
						CardAbilityStructure ability = CardAbilityStructure.Get(leaderUcard.AbilityIds[i]);
						if(ability==null){continue;}
						string itmstr = "Popup/Ability"+(i+1);
						
						GameObject item = SkillPopupArea.transform.FindChild(itmstr).gameObject;
						
						item.transform.FindChild("Data/Desc").GetComponent<UILabel>().text= ability.Desc;
						item.transform.FindChild("Data/Name").GetComponent<UILabel>().text = ability.Name;
						item.SetActive(true);
						
						hideables.Add(item);
					}
				}
			}
			
			//change popup size
			float h = 38f;
			// The popup grows by 38 for each shown item beyond the first. Example: two skills and
			// one ability make three items, so sizeH = 76, the background scale is 230 + 152 =
			// 382, the lines sit at ±191 and the buttons at 82 − 76 = 6. With no items, sizeH =
			// −38 and the background shrinks to 154.
			float sizeH = h*hideables.Count-h;
			
			Vector3 position;
			Vector3 scale;
			GameObject line_top = BodyParts.transform.FindChild("line/top").gameObject;
			GameObject line_bottom = BodyParts.transform.FindChild("line/bottom").gameObject;
			GameObject line_center = BodyParts.transform.FindChild("line/center").gameObject;
			GameObject bg = BodyParts.transform.FindChild("Background").gameObject;
			GameObject buttons = SkillPopupArea.transform.FindChild("Popup/Buttons").gameObject;
			
			scale = bg.transform.localScale;
	        scale.y = 230f+sizeH*2;
	        bg.transform.localScale = scale;
			
			scale = line_center.transform.localScale;
	        scale.y = 230f+sizeH*2;
	        line_center.transform.localScale = scale;
			
			position = line_top.transform.localPosition;
			position.y = 115f+sizeH;
			line_top.transform.localPosition = position;
			
			position = line_bottom.transform.localPosition;
			position.y = -115-sizeH;
			line_bottom.transform.localPosition = position;
			
			position = buttons.transform.localPosition;
			position.y = 82-sizeH;
			buttons.transform.localPosition = position;
			
			
			for(int i=0;i<hideables.Count;i++){
				GameObject toSetPosition = hideables[i];
	            position = toSetPosition.transform.localPosition;
	            // Items are spaced 96 apart, starting from sizeH. In the three-item example they
	            // sit at 76, −20 and −116.
	            position.y = sizeH-(h+10f)*2*i;
	            toSetPosition.transform.localPosition = position;
			}
			
			showSkilPopup();
		}
		
		private void showSkilPopup(){
			// List dragging is turned off while the popup is open, so the list underneath cannot
			// scroll. completeSkillPopClose turns it back on.
			ListObjectRoot.GetComponent<UIDraggablePanel>().enabled=false;
			SkillPopupArea.SetActive(true);
			iTween.MoveTo( SkillPopupArea.transform.FindChild("Popup").gameObject, iTween.Hash("x",0, "easeType", iTween.EaseType.linear , "islocal" , true , "time" , 0.1f));
			
			// A zero-length tween first snaps the alpha to 0, so each opening fades from fully
			// transparent up to 0.8 over 0.1 s.
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0f, 0f);
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0.8f);
			
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0f, 0f);
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Popup").gameObject, 0.1f, 0.8f);
		}
		
		public void CloseSkillPop(){
			TweenAlpha.Begin(SkillPopupArea.transform.FindChild("Bg").gameObject, 0.1f, 0f);
			// The popup slides to x 600, and completeSkillPopClose runs only when that move has
			// finished.
			iTween.MoveTo( SkillPopupArea.transform.FindChild("Popup").gameObject, iTween.Hash("x",600, "easeType", iTween.EaseType.linear , "islocal" , true , "time" , 0.1f,
																						   "oncompletetarget", gameObject, "oncomplete", "completeSkillPopClose"));
		}

		/// <summary>
		/// Every skill and ability slot and the "no skill" text are hidden here, because
		/// setSkillData only switches on the slots it fills. Without this, entries from the
		/// previous helper would show through.
		/// </summary>
		private void completeSkillPopClose(){
			ListObjectRoot.GetComponent<UIDraggablePanel>().enabled=true;
			SkillPopupArea.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Skill1").gameObject.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Skill2").gameObject.SetActive(false);
			
			SkillPopupArea.transform.FindChild("Popup/Ability1").gameObject.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Ability2").gameObject.SetActive(false);

			SkillPopupArea.transform.FindChild("Popup/NotHaveSkillText").gameObject.SetActive(false);			
		}
		
		void setSingleSkillPopSize(){
			// Skill1 is placed at the origin, although the layout loop in setSkillData sets its y
			// again.
			SkillPopupArea.transform.FindChild("Popup/Skill1").transform.localPosition = new Vector3(0f,0f,0f);
			SkillPopupArea.transform.FindChild("Popup/Skill2").gameObject.SetActive(false);
			
			SkillPopupArea.transform.FindChild("Popup/Ability1").gameObject.SetActive(false);
			SkillPopupArea.transform.FindChild("Popup/Ability2").gameObject.SetActive(false);

			SkillPopupArea.transform.FindChild("Popup/NotHaveSkillText").gameObject.SetActive(false);
		}
		
		public void FinishSelectHelperAnimation(){
            nextScene();
		}
		
		/// <summary>
		/// Does nothing unless currentHelperBtn is set. Otherwise it stores the helper and moves on
		/// exactly as a tap does.
		/// </summary>
		public void HelperOK(){
			if(currentHelperBtn != null){
				HelperObject obj = currentHelperBtn.GetComponent<HelperObject>();
				Utility.Singleton<Utility.G>.Instance.Storage.Set("QuestSelectedHeler", obj.GetStructure());
				
				FinishSelectHelperAnimation();
			}
		}
		
		void BackScene(){	
			SoundManager.Instance.PlaySE("SE011");
		    MoveToTop (Header);
		    MoveToTop (StatusWindow);
			// The scene change waits until the right-hand panel has slid out, and ChangeSceneQuest
			// then receives beforeSceneName.
			MoveToRight (ContentsInner, "ChangeSceneQuest", beforeSceneName, x:330);
		}

        void BackRaidScene(){
            // Overwrites the remembered scene, so this back button always leads to RaidBossShow.
            beforeSceneName = "RaidBossShow";
            MoveToTop (Header);
            MoveToTop (StatusWindow);
			MoveToRight (ContentsInner, "ChangeSceneQuest", beforeSceneName, x:330);
		}
		
		void nextScene(){
			MoveToTop (Header);
			MoveToTop (StatusWindow);
	        MoveToRight (ContentsInner, "ChangeSceneQuest", "QuestConfirm", x:330);
		}
		
		/// <summary>
		/// QuestIndex is loaded with the extra "default" argument. Every other scene name is loaded
		/// with the one-argument call.
		/// </summary>
		void ChangeSceneQuest( string sceneName ){
			if(sceneName != "QuestIndex"){
				StartCoroutine(ChangeScene (sceneName));				
			}else{
				StartCoroutine(ChangeScene (sceneName, "default"));
			}
		}
}
}
