/*
 * Builds the quest list screen for the area chosen earlier, with a tutorial flow that lets the
 * player pick only the main quest. AfterInit takes the user from G.Instance and the area from
 * storage, loads the area's open quests and its closed "card" quests, and pops any battle result.
 * If that result is a stage clear, the cleared quest's row is built first with the result
 * attached. UpdateView then fills the header, the area gacha button, the status window and the
 * list. UpdateQuests skips that already-built row, and before the tutorial ends it lists only
 * "main" quests. Picking a quest checks restrictions and quest points, then stores the quest and
 * slides the panels out before the scene change; a refused pick rebuilds the list through
 * NonExecutable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using C.Object;
using C.Quest.PageObject;
using C.Quest.Object;
using Models;

namespace C
{
    public class TutorialQuestShowController : drataLorSceneBehaviour
    {
        #region define
        // クエストオブジェクト
		public GameObject BtnRight;
        public GameObject ListObjectRoot;
        public GameObject showHeaderInner;
        public GameObject showContentsInner;
        public GameObject showStatusInner;
        public GameObject StatusWindow;
        public GameObject StageClearObj;
        public GameObject MainQuestPrefab;
        public GameObject CardQuestPrefab;
        public GameObject FreeQuestPrefab;
        public GameObject EventQuestPrefab;
        public GameObject CloseduQuestsQuestPrefab;
        /// <summary>
        /// ユーザ情報
        /// </summary>
        public User user ;
        /// <summary>
        /// エリア情報
        /// </summary>
        public AreaStructure area ;
        /// <summary>
        /// クエスト情報リスト
        /// </summary>
        public List<UserQuestStructure> uQuests ;
        /// <summary>
        /// クリア済みのクエスト情報リスト
        /// </summary>
        public List<UserQuestStructure> closeduQuests ;
        /// <summary>
        /// Set by every "main" row that UpdateQuest builds, so it holds the last main quest added.
        /// SelectMainQuest validates this quest; it stays null if no main row was built.
        /// </summary>
        private QuestStructure TutorialMainQuest;
        /// <summary>
        /// クエスト結果データ
        /// </summary>
        public QuestResultLogStructure questResultLog;
        /// <summary>
        /// Taken from ListObjectRoot in AfterInit. Every row, open or closed, is added through it,
        /// and NonExecutable clears it before rebuilding.
        /// </summary>
        public VirticalListViewController listViewController;
        #endregion
        #region AfterOnlyOnceInit
        // 呼ばれるのは一回だけだが、書き方は構わない。掃除できなくなるので、同じ画面で使わないように。
        public override void AfterInit() {
            listViewController = ListObjectRoot.GetComponent<VirticalListViewController>();
            this.user = G.Instance.User;
            
            this.area = G.Instance.Storage.Get("QuestSelectedArea") as AreaStructure;
            // Without an area nothing on this screen can be built, so it returns to QuestIndex and
            // skips every view update.
            if (this.area == null) {
                G.Instance.StartCoroutine (ChangeScene("QuestIndex", string.Empty));
                return;
            }
            
            this.uQuests = user.St.GetUQuests( this.area );
            // Closed quests are fetched for the "card" type only, so closed quests of other types
            // never get a row.
            this.closeduQuests = user.St.GetClosedUQuests( area, "card" );
            
            //戦闘終了
            this.questResultLog = G.Instance.Storage.Pop("QuestResultStructure") as QuestResultLogStructure;
            
            //クリア画面
            if(this.questResultLog != null){
                // The cleared quest's row is built here, before UpdateView, so it carries the
                // result log. UpdateQuests later skips the same quest key so the quest is not
                // listed twice.
                if(this.questResultLog.StageClear){
                    UserQuestStructure updateUQuest = user.St.GetUQuest(this.questResultLog.StageLog.QuestKey);
                    if( updateUQuest != null ){
                        UpdateQuest( updateUQuest, this.questResultLog );
                    }
                }
            }
            
            UpdateView();
        }
        #endregion
        #region Init
        /// <summary>
        /// The list is built last, after the header, the gacha button and the status window. It
        /// appends rows without clearing, so calling this again adds duplicates unless the list is
        /// cleared first, as NonExecutable does.
        /// </summary>
        public void UpdateView() {
            updateHeaderView();
            updateAreaGachaView();
            updateStatusWindowView();

            UpdateQuests();
        }
        
        private void updateHeaderView() {
            GameObject MainName = this.showHeaderInner.transform.FindChild("QuestName/Name").gameObject;
            UpdateText (MainName, this.area.Name);
        }

        private void updateAreaGachaView() {
            
            // The button shows only in gacha areas. When GetAreaGacha returns null, the sprite is
            // grayed to 0.5 and the collider is turned off, so the button shows but can't be
            // tapped.
            if (this.area.IsGachaArea) {
                GachaStructure gacha = this.area.GetAreaGacha(this.user.St);
                
                UISprite btnSprite = this.BtnRight.GetComponent<UISprite>();
                btnSprite.spriteName = "area_summon";
                
                if (gacha == null) {
                    // 拠点未開放
                    btnSprite.color = new Color( 0.5f, 0.5f, 0.5f, 1.0f);
                    this.BtnRight.GetComponent<BoxCollider>().enabled = false;
                }
                else {
                    // 拠点OK
                    btnSprite.color = new Color( 1.0f, 1.0f, 1.0f, 1.0f);
                    this.BtnRight.GetComponent<BoxCollider>().enabled = true;
                }
                this.BtnRight.SetActive( true );
            }
            else {
                this.BtnRight.SetActive( false );
            }
        }
        
        public void onClickBtnRight( GameObject go ){
            // The gacha is fetched again rather than cached, so the tap matches the current state.
            // Its Id goes into storage under "SelectedGachaKey" for the GachaIndex scene.
            GachaStructure gacha = this.area.GetAreaGacha(this.user.St);
            if( gacha == null ){ return ; }
            
            G.Instance.Storage.Set ("SelectedGachaKey", gacha.Id);
            G.Instance.StartCoroutine (ChangeScene("GachaIndex", "default"));
        }

        private void updateStatusWindowView() {
            MinStatusWindowObject statusWin = this.StatusWindow.GetComponent<MinStatusWindowObject>();
            statusWin.Init( this.user.St );
            statusWin.UpdateView();
        }
        #endregion
        #region UpdateList
        /// <summary>
        /// Sorts in ascending SortKey order by subtraction. For SortKey 3 against 5, the result is
        /// -2, so the first quest sorts first.
        /// </summary>
        private static int CheckSortKey( UserQuestStructure a, UserQuestStructure b ){
            int val_a = a.Quest.SortKey;
            int val_b = b.Quest.SortKey;
            return val_a - val_b;
        }
        /// <summary>
        /// リストの更新
        /// （メインリスト部分の更新）
        /// </summary>
        public void UpdateQuests() {
            
            // クエストをソートキー順に並び替え
            this.uQuests.Sort( CheckSortKey );
            
            foreach (UserQuestStructure uQ in this.uQuests) {
                
                QuestStructure quest = uQ.Quest;
                if( quest == null ){ continue; }

                // Skips the quest whose clear was just shown, because AfterInit or NonExecutable
                // has already built its row with the result log.
                if( this.questResultLog != null && this.questResultLog.StageLog != null
                        && this.questResultLog.StageLog.QuestKey == quest.Id
                        && this.questResultLog.StageClear ){
                    continue;
                }
                
                // Until EndTutorial is set, every quest type other than "main" is left out of the
                // list.
                if( !user.St.EndTutorial && quest.QuestType != "main"){
                    continue;
                }
                
                UpdateQuest( uQ );
            }
            
            //クリア済みのクエスト
            foreach (UserQuestStructure uQ in this.closeduQuests) {
                if( uQ.Quest == null ){ continue; }
                
                UpdateQuestNoSelect( uQ );
            }
            
            // If the stage-clear banner is showing, it is hidden after a delay. The coroutine runs
            // on G.Instance rather than on this object.
            if( StageClearObj.activeSelf ){
                G.Instance.StartCoroutine(hideStageClearObj());
            }
        }
        private IEnumerator hideStageClearObj(){
            yield return new WaitForSeconds(2.0f);
            StageClearObj.SetActive(false);
            // After the 2-second wait, the quest key from the result log is looked up again. The
            // "quest advanced" popup shows only when that quest is a "main" quest.
            if( this.questResultLog != null ){
                UserQuestStructure uQuest = user.St.GetUQuest(this.questResultLog.StageLog.QuestKey);
                if( uQuest.Quest.QuestType == "main" ){
                    PopupArea.Instance.Show("クエストが進行しました！先へ進みましょう。", null);
                }
            }
        }
        public GameObject UpdateQuest( UserQuestStructure uQuest ){
            return UpdateQuest( uQuest, null );
        }
        
        /// <summary>
        /// Decides whether a row gets the clear display. The cleared quest is looked up from the
        /// questResultLog field. The row matches when its QuestType begins with the cleared quest's
        /// type and its Key() begins with the cleared key. For example, a cleared key "A1" matches
        /// rows with key "A1" or "A12".
        /// </summary>
        private bool checkClearStage(UserQuestStructure uQuest, QuestResultLogStructure resultLog){
            QuestStructure quest = uQuest.Quest;
            UserQuestStructure upUQuest = user.St.GetUQuest(this.questResultLog.StageLog.QuestKey);
            QuestStructure upQuest = upUQuest.Quest;
            
            if( quest.QuestType.IndexOf(upQuest.QuestType) == 0 && 
                quest.Key().IndexOf(upQuest.Key()) == 0 ){
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// クエストデータを１項目追加して、表示
        /// リストの一番上に追加されます
        /// </summary>
        public GameObject UpdateQuest( UserQuestStructure uQuest, QuestResultLogStructure resultLog ){
            // Each of the four type branches follows the same order. It instantiates the prefab
            // and adds it to the list view. The returned insert position goes back to the row
            // through SetPosition. Then come Init, then SetLog and the clear display when a result
            // is given, and UpdateView last. A QuestType outside "main", "card", "free" and
            // "event" adds nothing and returns null.
            QuestStructure quest = uQuest.Quest;
            GameObject obj = null;
            
            // 引数のクエストデータから画面を生成
            if (quest.QuestType == "main") {
                obj = GetInstantiate (this.MainQuestPrefab);

                int insertPos = listViewController.AddListGameObject(obj);
                MainQuestObject instScript = obj.GetComponent<MainQuestObject>();
                instScript.SetPosition( insertPos, listViewController );
                instScript.Init( uQuest );//[C:MainQuestObject]
                if( resultLog != null ){
                    instScript.SetLog( resultLog );//[C:MainQuestObject]
                    if( checkClearStage(uQuest, resultLog) ){
                        instScript.onClearShowMode();//[C:MainQuestObject]
                    }
                }
                instScript.UpdateView();//[C:MainQuestObject]
                
                // The last main row built decides which quest SelectMainQuest sends onward.
                this.TutorialMainQuest = quest;
                
            }else if (quest.QuestType == "card") {
                obj = GetInstantiate (this.CardQuestPrefab);
                int insertPos = listViewController.AddListGameObject(obj);
                CardQuestObject instScript = obj.GetComponent<CardQuestObject>();
                instScript.SetPosition( insertPos, listViewController );
                instScript.Init( uQuest );//[C:CardQuestObject]
                if( resultLog != null ){
                    instScript.SetLog( resultLog );//[C:CardQuestObject]
                    if( checkClearStage(uQuest, resultLog) ){
                        instScript.onClearShowMode();//[C:CardQuestObject]
                    }
                }
                instScript.UpdateView();//[C:CardQuestObject]
            }else if (quest.QuestType == "free") {
                obj = GetInstantiate (this.FreeQuestPrefab);
                int insertPos = listViewController.AddListGameObject(obj);
                FreeQuestObject instScript = obj.GetComponent<FreeQuestObject>();
                instScript.SetPosition( insertPos, listViewController );
                instScript.Init( uQuest );//[C:FreeQuestObject]
                if( resultLog != null ){
                    instScript.SetLog( resultLog );//[C:FreeQuestObject]
                    if( checkClearStage(uQuest, resultLog) ){
                        instScript.onClearShowMode();//[C:FreeQuestObject]
                    }
                }
                instScript.UpdateView();//[C:FreeQuestObject]
            }else if (quest.QuestType == "event") {
                obj = GetInstantiate (this.EventQuestPrefab);
                int insertPos = listViewController.AddListGameObject(obj);
                EventQuestObject instScript = obj.GetComponent<EventQuestObject>();
                instScript.SetPosition( insertPos, listViewController );
                instScript.Init( uQuest );//[C:EventQuestObject]
                if( resultLog != null ){
                    instScript.SetLog( resultLog );//[C:EventQuestObject]
                    if( checkClearStage(uQuest, resultLog) ){
                        instScript.onClearShowMode();//[C:EventQuestObject]
                    }
                }
                instScript.UpdateView();//[C:EventQuestObject]
            }
            
            return obj;

        }
        
        /// <summary>
        /// Builds a read-only row for a closed quest from CloseduQuestsQuestPrefab, adding it
        /// through the list view in the same way as open rows.
        /// </summary>
        public GameObject UpdateQuestNoSelect( UserQuestStructure uQuest ){
            GameObject obj = null;
            
            obj = GetInstantiate (this.CloseduQuestsQuestPrefab);
            int insertPos = listViewController.AddListGameObject(obj);
            ClosedQuestObject instScript = obj.GetComponent<ClosedQuestObject>();
            instScript.SetPosition( insertPos, listViewController );
            instScript.Init( uQuest );//[C:ClosedQuestObject]
            instScript.UpdateView();//[C:ClosedQuestObject]
            
            //チュートリアル中はクリックさせない（スクロールバーで表示させる）
            if( !User.GetInstance().St.EndTutorial){
                // Along with the row's own collider, the UIDraggablePanel on the row's parent is
                // switched off, so the list can't be dragged either.
                obj.GetComponent<BoxCollider>().enabled = false;
                ((UIDraggablePanel)obj.transform.parent.GetComponent<UIDraggablePanel>()).enabled = false;
            }
            
            if( user.St.EndTutorial ){
                // The click is wired by method name, so the string "showRestriction" must match
                // the method below. Before the tutorial ends, no click is wired at all.
                SetButtonEvent(instScript.gameObject, "OnClick", this.gameObject, "showRestriction", true);
            }
            return obj;
        }
        
        /// <summary>
        /// Shows the quest's restriction summary, with its parts joined by "\n". A row with no
        /// structure or no quest shows nothing.
        /// </summary>
        public void showRestriction(GameObject go){
            ClosedQuestObject clickedQuestObj = go.GetComponent<ClosedQuestObject>();
            UserQuestStructure uQuest = clickedQuestObj.GetStructure();
            if( uQuest != null ){
                QuestStructure quest = uQuest.Quest;
                if( quest != null ){
                    PopupArea.Instance.Show(quest.GetRestrictionSummaryText("\n"), null);
                }
            }
        }
        #endregion
        #region selectQuestAction
        /// <summary>
        /// Plays the tap sound, then sends the stored main quest through the same checks as any
        /// other pick.
        /// </summary>
        private void SelectMainQuest() {
            // タップ音
            SoundManager.Instance.PlaySE("SE010");
            validateAndGoNext( this.TutorialMainQuest );
        }
		
		/// <summary>
		/// The checks run in order: the card count, then the restrictions, then the quest points.
		/// For quest points, a cost above MaxQuestPt is refused outright. A cost within
		/// CurrentQuestPt goes straight on. Otherwise a recovery prompt offers to spend coins. For
		/// example, with a cost of 10, a maximum of 20 and 6 current points, the prompt shows;
		/// accepting goes on and declining calls NonExecutable.
		/// </summary>
		private void validateAndGoNext(QuestStructure quest) {
			// ユーザーカード所持数チェック
            if (!validateUcardCount (this.user))return;
			
	        // 制限チェック
	        if (!quest.AllRestrictionIsCleared (this.user.St)) {
				PopupArea.Instance.Show(FormatText.CAN_NOT_GO_RESTRICTED_QUEST, () => {
					NonExecutable();
				});
	            return;
	        }
	
	        // 休憩時間中は入れない。必要クエストポイント未満はそもそも入れない
	        if (user.St.MaxQuestPt < quest.QuestPt) {
				PopupArea.Instance.Show( FormatText.NOT_ENOUGH_QUEST_PT, () => {
					NonExecutable();
				} );
	
	        } else if (quest.QuestPt <= user.St.CurrentQuestPt) {
	            toNext(quest);
	        } else {
				PopupArea.Instance.ConfRecoveryQuestPt(FormatText.NOT_HAVE_QUEST_PT, user.St.Coin, () => {//入れるクエストポイントだが現在のクエストポイント数が足りなかった時
					toNext(quest);
				}, () => {
					NonExecutable();
				});
	        }
		}
		
		/**
		 * クエスト進行確認 → 進行
		 */
		private void toNext(QuestStructure quest) {
		   	// The chosen quest is left in storage under "QuestSelectedQuest" for the QuestHelper
		   	// scene. The scene changes only once the exit animation finishes.
		   	G.Instance.Storage.Set("QuestSelectedQuest", quest);
		
		   	nextScene_Helper();
	}
	
	/// <summary>
	/// Rebuilds the screen after a refused pick, because points or restrictions may have changed.
	/// Open quests are reloaded from the user state, but closeduQuests keeps the list loaded in
	/// AfterInit.
	/// </summary>
	private void NonExecutable() {
		// クエスト情報の更新
		this.updateStatusWindowView();
		
		// リストをクリア
		this.listViewController.ClearGameObjects();
		
		this.uQuests = this.user.St.GetUQuests( this.area );
		
		// UpdateQuests skips the cleared quest, so its row is rebuilt with the result first.
		if( this.questResultLog != null && this.questResultLog.StageClear ){
			UserQuestStructure updateUQuest = user.St.GetUQuest(this.questResultLog.StageLog.QuestKey);
			if( updateUQuest != null ){
				UpdateQuest( updateUQuest, this.questResultLog );
			}
		}
		
		UpdateQuests();
	}
	
	
	#endregion
	
	#region animation
	/**
	 * クエストヘルプ画面に移動
	 */
    private void nextScene_Helper() {
    	// All three panels slide out over 0.4 seconds. Only the status panel's move names
    	// ChangeSceneQuestHelper, which starts the scene change, so the scene changes when that
    	// move completes.
    	MoveToTop(this.showHeaderInner, string.Empty, string.Empty, 0, 120, 0, 0.4f );
        MoveToRight(this.showContentsInner, string.Empty, string.Empty, 330, 0, 0, 0.4f );
    	MoveToTop(this.showStatusInner, "ChangeSceneQuestHelper", string.Empty, 0, 120, 0, 0.4f );

    }
    
    private void nextScene_Index() {
        // タップ音
        SoundManager.Instance.PlaySE("SE011");

    	// Same exit animation as nextScene_Helper, but the status panel's move names
    	// ChangeSceneQuestIndex, so the screen returns to the quest index instead.
    	MoveToTop(this.showHeaderInner, string.Empty, string.Empty, 0, 120, 0, 0.4f );
        MoveToRight(this.showContentsInner, string.Empty, string.Empty, 330, 0, 0, 0.4f );
    	MoveToTop(this.showStatusInner, "ChangeSceneQuestIndex", string.Empty, 0, 120, 0, 0.4f );
    }

    private void ChangeSceneQuestHelper() {
        G.Instance.StartCoroutine (ChangeScene("QuestHelper", string.Empty));
    }
    
    private void ChangeSceneQuestIndex() {
        G.Instance.StartCoroutine (ChangeScene("QuestIndex", string.Empty));
    }
    #endregion
	}
}
