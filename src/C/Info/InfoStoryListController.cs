/*
 * Shows the story archive as a scrolling list with two tabs, main and card stories. The top level
 * lists worlds, plus tutorial and event rows on the main tab. Picking a row clears the list and
 * fills it with that group's stories. Tapping a story saves the current tab, world and scroll
 * index in G.Instance.Storage and switches to the Story scene; on the next AfterInit, UpdateView
 * reads that entry back and rebuilds the same list. The endLoading flag blocks taps while a list
 * coroutine is still filling. setButtonActive records currentStatus, which the back button uses to
 * choose between going up one level and leaving the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C.Object;
using Models;
using UnityEngine;
using Utility;

namespace C.Info
{
    /// <summary>
    /// Scene controller for the story list; the public GameObject fields are scene references, and
    /// the handlers below are bound by method name through SetButtonEvent.
    /// </summary>
    public class InfoStoryListController : drataLorSceneBehaviour
    {
        /// <summary>
        /// Storage key for the dictionary that redirectToShowStory saves and UpdateView restores.
        /// </summary>
        private const string INFO_STORY_LIST_INFO = "info_story_list_info";
        /// <summary>
        /// Storage key that is present only when the scene was entered from Mypage; goBack reads it
        /// to choose the return scene and removes it.
        /// </summary>
        private const string FROM_MYPAGE_FLG      = "from_mypage";
        /// <summary>
        /// Storage key for the list position of the last tapped story, used to scroll back to it on
        /// re-entry.
        /// </summary>
        private const string TAP_STORY_IDX        = "tap_story_idx";

        public GameObject PanelRoot;
        public GameObject go_BoxColider;
        public GameObject BackBtn;
        public GameObject StoryListPrefab;
        public GameObject WorldListPrefab;
        public GameObject TutorialListPrefab;
        public GameObject LiberationExplainPrefab;

        public GameObject MainStoryBtn;
        public GameObject CardStoryBtn;
        public GameObject BackMainStoryBtn;
        public GameObject BackCardStoryBtn;

        public GameObject goHeadline ;
        public GameObject goContents ;

        public GameObject MainPageBase;
        public GameObject CardPageBase;
        public GameObject MainStoryPage1Base;
        public GameObject CardStoryPage1Base;
        public GameObject MainStoryPage2Base;
        public GameObject CardStoryPage2Base;
        public GameObject MainStoryPage3Base;
        public GameObject HelpButton;

        private WorldStructure selectedWorld;
        /// <summary>
        /// Number of worlds, set only by setWorldList; resetAreaBase uses it as the upper bound of
        /// the Area/Caption children it hides.
        /// </summary>
        private int            worldNum;
        /// <summary>
        /// Holds "world_id", "world_struct", "isTutorial" and, once a story is tapped,
        /// "story_type"; this is what gets written to INFO_STORY_LIST_INFO.
        /// </summary>
        private Dictionary<string, object> storyInfoDic;

        public User                               User;
        public VirticalListViewController listViewController;
        private string                            beforeSceneName;

        /// <summary>
        /// "main" or "card"; besides choosing the tab, it is compared directly with QuestType when
        /// filtering stories.
        /// </summary>
        private string selectStoryType;
        /// <summary>
        /// False while a list coroutine is still adding rows; every tap handler returns early until
        /// it is true again.
        /// </summary>
        private bool endLoading;
        /// <summary>
        /// Copied from constants; when true, the user-progress checks that hide quests and stages
        /// are skipped.
        /// </summary>
        private bool isAllStoryOpen;
        /// <summary>
        /// Last status passed to setButtonActive, read by playSlideAction to decide what the back
        /// button does.
        /// </summary>
        private string currentStatus;

        public override void AfterInit()
        {
            this.listViewController = this.PanelRoot.GetComponent<VirticalListViewController>();
            this.listViewController.SetupScrollAreaButtonEvent(this.go_BoxColider);
            this.User = G.Instance.User;
            this.isAllStoryOpen = ConstantsStructure.Get().IS_ALL_STORY_OPEN;

            // A null previous scene triggers neither the Mypage flag nor the entry animation.
            this.beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            if(this.beforeSceneName != null){
                if(this.beforeSceneName == "Mypage"){
                    G.Instance.Storage.Set(FROM_MYPAGE_FLG, "Mypage");
                } else {
                    this.sceneStartAnimation();
                }
            }

            //選択状態の保存
            if(G.Instance.Storage.Get(TAP_STORY_IDX) != null){
                int idx = (int)G.Instance.Storage.Get(TAP_STORY_IDX);
                this.listViewController.movePosition(idx);
            }

            // Defaults to the main tab; UpdateView then overrides this if a saved state exists.
            this.endLoading = false;
            this.selectStoryType = "main";
            this.setButtonActive("mainStory");
            this.setButtonEvents();
            this.UpdateView();
        }

        private void sceneStartAnimation(){
            this.MoveFromLeft (this.goHeadline, string.Empty, string.Empty, 0, 0, 0f, .4f);
            this.MoveFromRight (this.goContents, string.Empty, string.Empty, 0, 0, 0f, .4f);
        }

        public void UpdateView()
        {
            // A saved dictionary means the user is coming back from a story, so the story view for
            // that world or group is rebuilt instead of the world list.
            var storyListInfo = G.Instance.Storage.Get(INFO_STORY_LIST_INFO) as Dictionary<string, object>;
            if(storyListInfo != null){
                this.storyInfoDic   = G.Instance.Storage.Get(INFO_STORY_LIST_INFO) as Dictionary<string, object>;;
                var worldId		    = this.storyInfoDic["world_id"] as string;
                this.selectStoryType = this.storyInfoDic["story_type"] as string;
                // Unboxed with a cast, so every saved dictionary must hold a bool under
                // "isTutorial", including the ones saved for world selections.
                var isTutorial	    = (bool)this.storyInfoDic["isTutorial"];
                this.selectedWorld = this.storyInfoDic["world_struct"] as WorldStructure;

                // Chooses the header state. On the main tab an empty world_id means the tutorial
                // or event group, and a set world_id means a world's area view. The card tab
                // always uses cardAreaStory.
                if(this.selectStoryType == "main"){
                    if(string.IsNullOrEmpty(worldId)){
                        if(isTutorial){
                            this.setButtonActive("tutorialStory");
                        } else {
                            this.setButtonActive("eventStory");
                        }
                    } else {
                        this.setButtonActive("areaStory");
                    }
                } else {
                    this.setButtonActive("cardAreaStory");
                }

                if(string.IsNullOrEmpty(worldId)){
                    this.StartCoroutine(this.renderOtherStoryList(isTutorial));
                } else {
                    this.StartCoroutine(this.renderStoryList(worldId));
                }
            } else {
                this.StartCoroutine(this.setWorldList());
            }
        }

        /// <summary>
        /// Fills the top-level list one row per frame and sets endLoading at the end. On the main
        /// tab the order is tutorial, worlds, event, explanation. With 3 worlds that places the
        /// explanation at position 5. On the card tab it is worlds, then explanation at position 3.
        /// </summary>
        private IEnumerator setWorldList()
        {
            var worlds = WorldStructure.All();
            this.worldNum = worlds.Count;
            var index  = 0;
            int addTutorialCount = 0;
            if(this.selectStoryType == "main"){
                //チュートリアルリストの生成
                var goTutorialList = this.GetInstantiate(this.TutorialListPrefab);
                index = this.listViewController.AddListGameObject(goTutorialList);
                var to = goTutorialList.GetComponent<TutorialObject>();
                to.SetPosition(0, listViewController);
                // The tutorial and event rows use the same prefab and handler; the bool given here
                // becomes the IsTutorial value that SelectTutorial reads.
                to.UpdateView("チュートリアル", true);
                this.SetButtonEvent(goTutorialList, "OnClick", this.gameObject, "SelectTutorial");
                addTutorialCount += 1;
            }

            // Runs one pass more than there are worlds; that last pass appends the trailing event
            // and explanation rows instead of a world.
            for (var i = 0; i < worlds.Count+1; i++)
            {
                if(i == worlds.Count){
                    if(this.selectStoryType == "main"){
                        //イベントリストの生成
                        var goEventList = this.GetInstantiate(this.TutorialListPrefab);
                        index = this.listViewController.AddListGameObject(goEventList);
                        var to = goEventList.GetComponent<TutorialObject>();
                        to.SetPosition(index, listViewController);
                        to.UpdateView("イベント", false);
                        this.SetButtonEvent(goEventList, "OnClick", this.gameObject, "SelectTutorial");
                        addTutorialCount += 1;
                    }

                    //未開放保留枠
                    var go = this.GetInstantiate(this.LiberationExplainPrefab);
                    this.listViewController.AddListGameObject(go);
                    if(this.selectStoryType == "main"){
                        go.transform.FindChild("Label").GetComponent<UILabel>().text = FormatText.MAIN_STORY_LIBERATION_EXPLAIN;
                    } else {
                        go.transform.FindChild("Label").GetComponent<UILabel>().text = FormatText.CARD_STORY_LIBERATION_EXPLAIN;
                    }
                    // Positioned by an explicit count, worlds plus the extra tutorial and event
                    // rows, because this row's index from AddListGameObject is not used.
                    this.listViewController.SetPosition(go, worlds.Count + addTutorialCount);
                } else {
                    //リストを追加
                    var go = this.GetInstantiate(this.WorldListPrefab);
                    index = this.listViewController.AddListGameObject(go);
                    var wo = go.GetComponent<WorldObject>();
                    wo.SetPosition(index, this.listViewController);
                    wo.Initialize(worlds[i]);
                    wo.UpdateView();
                    this.SetButtonEvent(go, "OnClick", this.gameObject, "SelectWorld");
                }
                // Yielding once per row spreads creation over frames; because of this yield,
                // callers that set endLoading to false right after StartCoroutine are not
                // overwritten.
                yield return null;
            }
            this.endLoading = true;
        }

        private void setButtonEvents(){
            this.SetButtonEvent(this.MainStoryBtn, "OnClick", this.gameObject, "ToMainStory");
            this.SetButtonEvent(this.CardStoryBtn, "OnClick", this.gameObject, "ToCardStory");
            this.SetButtonEvent(this.BackMainStoryBtn, "OnClick", this.gameObject, "ToMainStory");
            this.SetButtonEvent(this.BackCardStoryBtn, "OnClick", this.gameObject, "ToCardStory");
            this.SetButtonEvent(this.BackBtn, "OnClick", this.gameObject, "playSlideAction");
            this.SetButtonEvent(HelpButton, "OnClick", this.gameObject, "showHelpWebView");
        }

        /// <summary>
        /// Returns to Mypage only when the flag was stored in AfterInit, removing the flag first so
        /// it does not affect a later visit; otherwise it goes to InfoIndex.
        /// </summary>
        private void goBack()
        {
            var before = G.Instance.Storage.Get(FROM_MYPAGE_FLG) as string;
            if(before != null){
                if(before.Equals("Mypage")){
                    G.Instance.Storage.Remove(FROM_MYPAGE_FLG);
                    this.StartCoroutine(ChangeScene("Mypage", "default"));
                }
            } else {
                this.StartCoroutine(ChangeScene("InfoIndex", string.Empty));
            }
        }

        /// <summary>
        /// Back button handler. From a world's stories or the tutorial list it returns to the main
        /// world list. From a card world it returns to the card world list. Any other status,
        /// including mainStory, cardStory and eventStory, leaves the scene.
        /// </summary>
        private void playSlideAction(){
            if(this.currentStatus.Equals("areaStory") || this.currentStatus.Equals("tutorialStory")){
                this.ToMainStoryWithoutSE();
                return;
            } else if(this.currentStatus.Equals("cardAreaStory")){
                this.ToCardStoryWithoutSE();
                return;
            }
            
            // When the scene was not entered from Mypage, it slides the panels out and passes
            // goBack by name to the move call rather than calling it here; from Mypage it calls
            // goBack directly.
            if(this.beforeSceneName != "Mypage"){
                this.MoveToLeft(this.goHeadline, string.Empty, string.Empty, -330, 0, 0f, .4f);
                this.MoveToRight(this.goContents, "goBack", string.Empty, 330, 0, 0f, .4f);
            } else {
                this.goBack();
            }
        }

        /// <summary>
        /// Called on every tab switch, so that a return from a story does not restore a world the
        /// user has since left.
        /// </summary>
        private void initStoryTypeStateSaveKey(){
            G.Instance.Storage.Set(TAP_STORY_IDX, 0);
            G.Instance.Storage.Remove(INFO_STORY_LIST_INFO);
            this.storyInfoDic = null;
        }

        /// <summary>
        /// Tutorial and event stories are all added as main and cleared, so no card lock state is
        /// applied; the half-second wait runs before endLoading is set.
        /// </summary>
        private IEnumerator renderOtherStoryList(bool isTutorial)
        {
            var storys = new List<StoryStructure>();
            if(isTutorial){
                 storys = this.getTutorialStoryList();
            } else {
                 storys = this.getEventStoryList();
            }

            for (var i = 0; i < storys.Count; i++)
            {
                this.addStory(storys[i], null, true, true, string.Empty);
            }
            yield return new WaitForSeconds(0.5f);
            this.endLoading = true;
        }

        /// <summary>
        /// Builds one world's story rows. Card-quest stories are walked stage by stage, in step
        /// with how getUserUnderGoStoryList added them: one entry per stage, plus one more when
        /// that stage has an EndStory.
        /// </summary>
        private IEnumerator renderStoryList(string worldId)
        {
            var storys = this.getUserUnderGoStoryList(worldId);
            CardStructure card = null;
            bool isAddCard = false;
            bool isCleard = true;
            var addStageCount = 0;
            var questId = string.Empty;
            
            for (var i = 0; i < storys.Count; i++)
            {
                // Reset for each outer entry, so a quest's cleared state does not carry over to
                // the next quest.
                addStageCount = 0;
                isCleard = true;
                var quest = storys[i].Quest;
                if(quest != null){
                    if(quest.QuestType == "card"){
                        isAddCard = true;
                        card = quest.TargetCard;
                        questId = quest.Id;
                        var stages = quest.Stages;
                        for(var s = 0; s < stages.Count; s++){
                            // With IS_ALL_STORY_OPEN every stage counts as cleared. Otherwise the
                            // first uncleared stage sets isCleard to false, and nothing in the
                            // loop sets it back to true, so later stages of the same quest also
                            // show as not cleared.
                            if(!this.User.St.IsCleardStage(quest.Id, s)){
                                if(isAllStoryOpen){
                                    isCleard = true;
                                } else {
                                    isCleard = false;
                                }
                            }
                            this.addStory(storys[i + addStageCount], card, false, isCleard, questId);
                            addStageCount += 1;
                            if(stages[s].EndStory != null){
                                this.addStory(storys[i + addStageCount], card, false, isCleard, questId);
                                addStageCount += 1;
                            }
                        }
                        // Skips the entries this quest has consumed. With 2 stages and an end
                        // story on only the first, addStageCount reaches 3 and i moves forward by
                        // 2; the loop's own increment adds the rest.
                        i += addStageCount - 1;
                    }
                }

                if(!isAddCard){
                    this.addStory(storys[i], null, true, isCleard, string.Empty);
                }

                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
            this.endLoading = true;
        }

        /// <summary>
        /// Adds one story row and binds it to redirectToShowStory. Only non-main rows get a card
        /// and a cleared flag, which redirectToShowStory later checks. The bool given to UpdateView
        /// is true when the story's KlassName contains "Event".
        /// </summary>
        private void addStory(StoryStructure story, CardStructure card, bool isMain, bool isCleard, string questId)
        {
            var go = this.GetInstantiate(this.StoryListPrefab);
            var index = this.listViewController.AddListGameObject(go);
            var so = go.GetComponent<StoryObject>();
            so.SetPosition(index, this.listViewController);
            so.Initialize(story, isMain, questId);
            if(!isMain){
                so.SetCardStoryStatus(card, isCleard);
            }
            so.UpdateView(story.KlassName.IndexOf("Event") > -1);
            this.SetButtonEvent(go, "OnClick", this.gameObject, "redirectToShowStory");
        }

        /// <summary>
        /// Keeps the AllOrdered order and selects by substring, so any KlassName containing
        /// "Tutorial" is included.
        /// </summary>
        private List<StoryStructure> getTutorialStoryList()
        {
            var list = new List<StoryStructure>();
            var stories = StoryStructure.AllOrdered();
            for(var i = 0; i < stories.Count; i++){
                if(stories[i].KlassName.IndexOf("Tutorial") > -1){
                    list.Add(stories[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Collects stage start and end stories from quests behind stories whose KlassName contains
        /// "Event". Unless all stories are open, it requires the user's quest record and includes
        /// only cleared stages. Each included stage adds its start story, then its end story,
        /// skipping nulls.
        /// </summary>
        private List<StoryStructure> getEventStoryList()
        {
            var list = new List<StoryStructure>();
            var stories = StoryStructure.AllOrdered();
            for(var i = 0; i < stories.Count; i++){
                if(stories[i].KlassName.IndexOf("Event") > -1){
                    var quest = stories[i].Quest;
                    if(isAllStoryOpen){
                        if(quest == null){
                            continue;
                        }
                    } else {
                        if(quest == null || this.User.St.GetUQuest(quest.Id) == null){
                            continue;
                        }
                    }

                    var stages = quest.Stages;
                    for(var j = 0; j < stages.Count; j++){
                        if(!this.User.St.IsCleardStage(quest.Id, j) && !isAllStoryOpen){
                            continue;
                        }
                        var start = stages[j].StartStory;
                        if(start != null){
                            list.Add(start);
                        }
                        var end = stages[j].EndStory;
                        if(end != null){
                            list.Add(end);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Collects stage stories for quests in the given world whose QuestType equals the current
        /// tab. On the main tab, unless all stories are open, a quest needs the user's quest record
        /// and only cleared stages are included. On the card tab every stage of every matching
        /// quest is included, and locking is shown later through isCleard.
        /// </summary>
        private List<StoryStructure> getUserUnderGoStoryList(string worldId)
        {
            var list = new List<StoryStructure>();
            var stories = StoryStructure.AllOrdered();
            for(var i = 0; i < stories.Count; i++){
                var quest = stories[i].Quest;
                if(this.selectStoryType == "main"){
                    if(isAllStoryOpen){
                        if(quest == null){
                            continue;
                        }
                    } else {
                        if(quest == null || this.User.St.GetUQuest(quest.Id) == null){
                            continue;
                        }
                    }
                } else {
                    if(quest == null){
                        continue;
                    }
                }

                if(quest.Area.WorldId != worldId){
                    continue;
                }
                if(quest.QuestType != this.selectStoryType){
                    continue;
                }

                var stages = quest.Stages;
                for(var j = 0; j < stages.Count; j++){
                    // The stage filter applies only to main stories, which keeps card lists
                    // complete in the shape that renderStoryList walks.
                    if(!this.User.St.IsCleardStage(quest.Id, j) && this.selectStoryType == "main" && !isAllStoryOpen){
                        continue;
                    }

                    var start = stages[j].StartStory;
                    if(start != null){
                        list.Add(start);
                    }
                    var end = stages[j].EndStory;
                    if(end != null){
                        list.Add(end);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Opens the tutorial or event group chosen by the tapped row. Clearing world_id and
        /// world_struct makes a later UpdateView take the renderOtherStoryList path.
        /// </summary>
        public void SelectTutorial(GameObject go)
        {
            if (!this.endLoading){
                return;
            }
            TutorialObject to = go.GetComponent<TutorialObject>();
           
            // A dictionary that is already present can only have come from a restore, so its saved
            // story type replaces the current one.
            if(this.storyInfoDic != null){
                this.selectStoryType = this.storyInfoDic["story_type"] as string;
            } else {
                this.storyInfoDic = new Dictionary<string, object>();
            }
            SoundManager.Instance.PlaySE("SE010");

            this.storyInfoDic["world_id"] = null;
            this.storyInfoDic["world_struct"] = null;
            this.storyInfoDic["isTutorial"] = to.IsTutorial;
            if(to.IsTutorial){
                this.setButtonActive("tutorialStory");
            } else {
                this.setButtonActive("eventStory");
            }

            this.listViewController.ClearGameObjects();
            this.PanelRoot.GetComponent<UIDraggablePanel>().ResetPosition();
            this.StartCoroutine(this.renderOtherStoryList(to.IsTutorial));
        }

        /// <summary>
        /// Opens the stories of the tapped world and records it in storyInfoDic so the view can be
        /// restored after returning from the Story scene.
        /// </summary>
        public void SelectWorld(GameObject go)
        {
            if (!this.endLoading){
                return;
            }
            if(this.storyInfoDic != null){
                if(this.storyInfoDic["world_struct"] != null){
                    this.selectStoryType = this.storyInfoDic["story_type"] as string;
                }
            } else {
                this.storyInfoDic = new Dictionary<string, object>();
            }
            SoundManager.Instance.PlaySE("SE010");

            // Set before rendering so that further taps are ignored until renderStoryList
            // finishes.
            this.endLoading = false;
            var world = go.GetComponent<WorldObject>().GetStructure();
            // Must be assigned before setButtonActive, because for areaStory setAreaBase reads
            // selectedWorld's SortKey, Name and Info.
            this.selectedWorld = world;
            this.listViewController.ClearGameObjects();
            this.PanelRoot.GetComponent<UIDraggablePanel>().ResetPosition();
            if(this.selectStoryType == "main"){
                this.setButtonActive("areaStory");
            } else {
                this.setButtonActive("cardAreaStory");
            }
            this.storyInfoDic["world_id"]     = world.Id;
            this.storyInfoDic["world_struct"] = world;
            // Set only so that UpdateView's bool cast succeeds; with a non-empty world_id the
            // value does not affect which list is rendered.
            this.storyInfoDic["isTutorial"]   = true;

            this.StartCoroutine(this.renderStoryList(world.Id));
        }

        /// <summary>
        /// Opens the tapped story in the Story scene. A card story that is not cleared and has a
        /// card instead shows a popup and stays on the list.
        /// </summary>
        private void redirectToShowStory(GameObject go)
        {
            if (!this.endLoading){
                return;
            }
            var so = go.GetComponent<StoryObject>();
            var story = so.GetStructure();

            if(this.selectStoryType == "card" && !so.GetIsCleard && so.GetCardStrusture != null){
                // When the card is already in the user's completed list, the block is put down to
                // the quest; the message names the quest's area if the quest can be looked up.
                // Otherwise the message points to the card.
                if(this.User.St.CompleteCardIds.Contains(so.GetCardStrusture.Id)){
                    var quest = QuestStructure.Get(so.GetQuestId);
                    if(quest != null){
                        PopupArea.Instance.Show(string.Format(FormatText.CAN_NOT_GO_RESTRICTED_QUEST_BY_STORY_WITH_AREA_NAME, quest.Area.Name));
                    } else {
                        PopupArea.Instance.Show(FormatText.CAN_NOT_GO_RESTRICTED_QUEST_BY_STORY);
                    }
                } else {
                    PopupArea.Instance.Show(FormatText.CAN_NOT_GO_RESTRICTED_STORY_BY_CARD);
                }
                return;
            }

            // The story type is written only here, right before saving, so the restored dictionary
            // brings back the tab that was showing when the story was tapped.
            this.storyInfoDic["story_type"] = this.selectStoryType;
            G.Instance.Storage.Set(INFO_STORY_LIST_INFO,    this.storyInfoDic);
			G.Instance.Storage.Set("StoryNextScene",        "InfoStoryList");
			G.Instance.Storage.Set("StoryCurrentSelectId",  story.Id);
            // Stores the row's list position so that AfterInit can scroll back to it.
            G.Instance.Storage.Set(TAP_STORY_IDX, go.GetComponent<StoryObject>().Position);
            this.endLoading = false;
			this.StartCoroutine(this.ChangeScene("Story", "default"));
        }

        /// <summary>
        /// Switches to the main tab's world list. The order matters: saved state is cleared, the
        /// header is updated, the panel is reset and emptied, and only then is the list rebuilt.
        /// </summary>
        public void ToMainStory()
        {
            if (!this.endLoading){
                return;
            }
            this.initStoryTypeStateSaveKey();
            SoundManager.Instance.PlaySE("SE010");
            this.selectStoryType = "main";
            this.setButtonActive("mainStory");
            this.resetPanelStatus();
            this.StartCoroutine(this.setWorldList());
            // Setting this after StartCoroutine still holds, because setWorldList always yields at
            // least once before it sets endLoading to true.
            this.endLoading = false;
        }

        /// <summary>
        /// Same as ToMainStory without the sound effect; playSlideAction uses it for the back
        /// button.
        /// </summary>
        public void ToMainStoryWithoutSE()
        {
            if (!this.endLoading){
                return;
            }
            this.initStoryTypeStateSaveKey();
            this.selectStoryType = "main";
            this.setButtonActive("mainStory");
            this.resetPanelStatus();
            this.StartCoroutine(this.setWorldList());
            this.endLoading = false;
        }

        /// <summary>
        /// Switches to the card tab's world list. The world list then omits the tutorial and event
        /// rows and uses the card explanation text.
        /// </summary>
        public void ToCardStory()
        {
            if (!this.endLoading){
                return;
            }
            this.initStoryTypeStateSaveKey();
            SoundManager.Instance.PlaySE("SE010");
            this.selectStoryType = "card";
            this.setButtonActive("cardStory");
            this.resetPanelStatus();
            this.StartCoroutine(this.setWorldList());
            this.endLoading = false;
        }

        /// <summary>
        /// Same as ToCardStory without the sound effect; playSlideAction uses it from
        /// cardAreaStory.
        /// </summary>
        public void ToCardStoryWithoutSE()
        {
            if (!this.endLoading){
                return;
            }
            this.initStoryTypeStateSaveKey();
            this.selectStoryType = "card";
            this.setButtonActive("cardStory");
            this.resetPanelStatus();
            this.StartCoroutine(this.setWorldList());
            this.endLoading = false;
        }

        /// <summary>
        /// Puts the scroll panel back at its starting offset. It sets the local y to -10 and moves
        /// the NGUI clip centre to the origin while keeping its size. Then it empties the list and
        /// resets dragging.
        /// </summary>
        private void resetPanelStatus()
        {
            var vec = this.PanelRoot.transform.localPosition;
            this.PanelRoot.transform.localPosition = new Vector3(vec.x,  -10, vec.z);
            var clip = this.PanelRoot.GetComponent<UIPanel>().clipRange;
            this.PanelRoot.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, clip.z, clip.w);
            this.listViewController.ClearGameObjects();
            this.PanelRoot.GetComponent<UIDraggablePanel>().ResetPosition();
        }

        /// <summary>
        /// Records the status and shows the tab and back buttons for it. Area, tutorial and event
        /// views show the back-to-main button. cardAreaStory shows the back-to-card button. An
        /// unknown status still updates currentStatus but changes no buttons or pages.
        /// </summary>
        private void setButtonActive(string status){
            this.currentStatus = status;
            switch(status){
                case "mainStory":
                    this.BackMainStoryBtn.SetActive(false);
                    this.MainStoryBtn.SetActive(false);
                    this.CardStoryBtn.SetActive(true);
                    this.BackCardStoryBtn.SetActive(false);
                    break;
                case "areaStory":
                    this.BackMainStoryBtn.SetActive(true);
                    this.MainStoryBtn.SetActive(false);
                    this.CardStoryBtn.SetActive(true);
                    this.BackCardStoryBtn.SetActive(false);
                    break;
                case "cardStory":
                    this.BackMainStoryBtn.SetActive(false);
                    this.MainStoryBtn.SetActive(true);
                    this.CardStoryBtn.SetActive(false);
                    this.BackCardStoryBtn.SetActive(false);
                    break;
                case "cardAreaStory":
                    this.BackMainStoryBtn.SetActive(false);
                    this.MainStoryBtn.SetActive(true);
                    this.CardStoryBtn.SetActive(false);
                    this.BackCardStoryBtn.SetActive(true);
                    break;
                case "tutorialStory":
                case "eventStory":
                    this.BackMainStoryBtn.SetActive(true);
                    this.MainStoryBtn.SetActive(false);
                    this.CardStoryBtn.SetActive(true);
                    this.BackCardStoryBtn.SetActive(false);
                    break;
            }
            this.setPageActive(status);
        }

        /// <summary>
        /// Picks the page layout. The main world list and the tutorial list share page 1, a world's
        /// area view uses page 2 with its area details, events use page 3, and the card tab has its
        /// own two pages.
        /// </summary>
        private void setPageActive(string status){
            switch(status){
                case "mainStory":
                    this.MainPageBase.SetActive(true);
                    this.CardPageBase.SetActive(false);
                    this.MainStoryPage1Base.SetActive(true);
                    this.MainStoryPage2Base.SetActive(false);
                    this.MainStoryPage3Base.SetActive(false);
                    this.resetAreaBase();
                    break;
                case "areaStory":
                    this.MainPageBase.SetActive(true);
                    this.CardPageBase.SetActive(false);
                    this.MainStoryPage1Base.SetActive(false);
                    this.MainStoryPage2Base.SetActive(true);
                    this.MainStoryPage3Base.SetActive(false);
                    this.setAreaBase();
                    break;
                case "cardStory":
                    this.MainPageBase.SetActive(false);
                    this.CardPageBase.SetActive(true);
                    this.CardStoryPage1Base.SetActive(true);
                    this.CardStoryPage2Base.SetActive(false);
                    this.resetAreaBase();
                    break;
                case "cardAreaStory":
                    this.MainPageBase.SetActive(false);
                    this.CardPageBase.SetActive(true);
                    this.CardStoryPage1Base.SetActive(false);
                    this.CardStoryPage2Base.SetActive(true);
                    this.resetAreaBase();
                    break;
                case "tutorialStory":
                    this.MainPageBase.SetActive(true);
                    this.CardPageBase.SetActive(false);
                    this.MainStoryPage1Base.SetActive(true);
                    this.MainStoryPage2Base.SetActive(false);
                    this.MainStoryPage3Base.SetActive(false);
                    this.resetAreaBase();
                    break;
                case "eventStory":
                    this.MainPageBase.SetActive(true);
                    this.CardPageBase.SetActive(false);
                    this.MainStoryPage1Base.SetActive(false);
                    this.MainStoryPage2Base.SetActive(false);
                    this.MainStoryPage3Base.SetActive(true);
                    this.resetAreaBase();
                    break;
            }
        }

        /// <summary>
        /// Fills page 2 with the selected world's number, name and caption, and shows only the art
        /// and caption children named after its SortKey; for example, SortKey 2 shows Area2 and
        /// Caption2.
        /// </summary>
        private void setAreaBase(){
            var parent = this.MainStoryPage2Base.transform.FindChild("Left/Title").gameObject;
            parent.transform.FindChild("AreaSubTitle").GetComponent<UILabel>().text = "エリア" + this.selectedWorld.SortKey;
            parent.transform.FindChild("AreaTitle").GetComponent<UILabel>().text = this.selectedWorld.Name;

            // Hides any previously shown world first, so only one Area and one Caption child stays
            // active.
            this.resetAreaBase();
            var areaParent = this.MainStoryPage2Base.transform.FindChild("Left/AreaVisual").gameObject;
            areaParent.transform.FindChild("Area" + this.selectedWorld.SortKey).gameObject.SetActive(true);
            
            var captionParent = this.MainStoryPage2Base.transform.FindChild("Left/Caption").gameObject;
            captionParent.transform.FindChild("Caption" + this.selectedWorld.SortKey).gameObject.SetActive(true);
            captionParent.transform.FindChild("Caption" + this.selectedWorld.SortKey).gameObject.GetComponent<UILabel>().text = this.selectedWorld.Info;
        }

        /// <summary>
        /// Hides the children Area1 through AreaN and Caption1 through CaptionN, where N is
        /// worldNum, skipping names that do not exist. Before setWorldList has run, worldNum is 0
        /// and nothing is hidden.
        /// </summary>
        private void resetAreaBase(){
            var areaParent = this.MainStoryPage2Base.transform.FindChild("Left/AreaVisual").gameObject;
            var captionParent = this.MainStoryPage2Base.transform.FindChild("Left/Caption").gameObject;
            for(var i = 0; i < this.worldNum; i++){
                if(areaParent.transform.FindChild("Area" + (i+1)) != null){
                    areaParent.transform.FindChild("Area" + (i+1)).gameObject.SetActive(false);
                }
                if(captionParent.transform.FindChild("Caption" + (i+1)) != null){
                    captionParent.transform.FindChild("Caption" + (i+1)).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Opens the help web view on a fixed help entry, selected by the key parameter.
        /// </summary>
        private void showHelpWebView(){
            var parameters = new Dictionary<string, string>{
                { "key", "62" }
            };
            Overlayer.Instance.ShowWebView("HelpDetail", parameters);
        }
    }
}
