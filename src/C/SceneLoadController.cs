/*
 * Drives the title and loading screen: after the player taps to start, the title fades out, and
 * only then does Update start the shared initialisation coroutine and show its progress in a
 * gauge. Once initialisation no longer needs to run, Update starts the scene change a single time.
 * The scene change first runs the terms-of-use popup, then picks the refund info scene, a prompt
 * to resume a suspended quest, an effects prompt for players still in the tutorial, or the default
 * next scene. Setup work runs from Update behind one-shot flags, and a flick menu plays random
 * voice clips from each page's range of AudioSource components.
 */
using UnityEngine;
using System.Collections;
using Models;
using Utility;

namespace C
{
	public class SceneLoadController : drataLorSceneBehaviour
	{

		public GameObject go_Top;
		public GameObject LoadGaugeBar;
		public GameObject LoadGaugeText;
		public GameObject LoadGaugeStep;
		public GameObject FlickMenu;
		public GameObject PageIndicator;

		[SerializeField]
		private int LoadGaugeBarSize = 241;
		/// <summary>
		/// Count of leading AudioSource components that are not voices: index 0 is the BGM and
		/// index 1 the tap sound effect, and each index from this count up is treated as a voice
		/// clip.
		/// </summary>
		[SerializeField]
		private int nonVoiceNum = 3;

		private int LoadGaugeNum;
		private bool startSceneChange;
		private AudioSource[] audios;
		private int voiceMax;
		/// <summary>
		/// Index of the last voice clip played, stopped before the next one starts; 0 means none
		/// has played yet.
		/// </summary>
		private int oldIndex = 0;
		/// <summary>
		/// Not assigned anywhere, so it holds 0: the first flick page gets RINE_VOICE_COUNT clips
		/// and every other page gets OTHER_VOICE_COUNT.
		/// </summary>
		private static int RINE_INDEX;
		private static int RINE_VOICE_COUNT = 5;
		private static int OTHER_VOICE_COUNT = 4;
		private bool checkedFOX;
		private bool startedFiveRocks;

		private FlickMenu flick;
		public int[] VoiceStartIndex;
		private bool dragingFlg;
		/// <summary>
		/// Page where the last flick move ended; delayPlayVoice compares it with the active page
		/// while a drag is under way.
		/// </summary>
		private int OldindexPox = 0;
		/// <summary>
		/// Set only after the title fade finishes; until then Update runs only its one-shot setup.
		/// </summary>
		private bool _startInit = false;
		public GameObject SBToggleButton;
		public GameObject termsOfUsePopup;

		#region Event handlers
		/// <summary>
		/// Wires the tap button and the flick callbacks, syncs the page indicator to the menu's
		/// starting page, and applies the stored volumes: BGM to audios[0] and voice volume to each
		/// AudioSource from nonVoiceNum on.
		/// </summary>
		public void Awake() {
			setButtonEvents();
			//表示するキャラ決定
			flick = this.FlickMenu.GetComponent<FlickMenu>();
			flick.EndMoveCallback += new System.Action( endMoveCallback );
			flick.changeDragStatusCallback += new System.Action<bool, bool>( changeDragStatusCallback );
			this.PageIndicator.transform.GetComponent<BaseScenePageIndicator>().currentIndex( flick.currentIndex );

			// Each entry is the first voice AudioSource index for one flick page; with 4 clips per
			// page, page 1 covers indexes 8 to 11.
			VoiceStartIndex = new int[]{ 3, 8, 12, 16, 20, 24, 28, 32 };
			audios = base.gameObject.GetComponents< AudioSource >();
			voiceMax = audios.Length - nonVoiceNum;
			// BGM有効化
			audios[0].enabled = true;
			audios[0].volume = EnviromentOption.GetInstance().BGMVolume;

			for(int ii = 0; ii < voiceMax; ++ii) {
				audios[ii + nonVoiceNum].volume = EnviromentOption.GetInstance().VoiceVolume;
			}

		}

		// ボタンのイベントを設定する
		private void setButtonEvents() {

			GameObject tapToStart = go_Top.transform.FindChild("TapToStart").gameObject;
			this.SetButtonEvent(tapToStart, "OnClick", gameObject, "startInit", false);
		}

		/// <summary>
		/// Runs on the tap button event: it enables the tap sound and fades the title to
		/// transparent black over 0.5 seconds, matching the wait in hideTitleImg.
		/// </summary>
		private void startInit(GameObject go) {
			NoahUnity.Noah.Instance.CloseBanner();
			GameObject img = go_Top.transform.FindChild("TapToStart/Img").gameObject;
			if( audios!=null && audios.Length > 1){
				audios[1].volume = EnviromentOption.GetInstance().SEVolume;
				audios[1].enabled = true;
			}
			TweenAlpha.Begin( go_Top, 0.5f, 0f );
			TweenColor.Begin( go_Top, 0.5f, new Color( 0, 0, 0 ) );
			TweenAlpha.Begin( img, 0.5f, 0f );
			StartCoroutine( hideTitleImg() );
		}

		private IEnumerator hideTitleImg() {
			yield return new WaitForSeconds(0.5f);
			go_Top.SetActive( false );
			_startInit = true;
		}


		/// <summary>
		/// Requests placement content the first time it runs and shows it once the ready event
		/// fires; OnDestroy removes the handler again.
		/// </summary>
		private void initFiveRocks() {
			if (startedFiveRocks) {
				return;
			}

			FiveRocksUnity.FiveRocks.RequestPlacementContent ("Start");
			FiveRocksUnity.FiveRocks.OnPlacementContentReady += OnPlacementContentReady;
			startedFiveRocks = true;
		}

		void OnPlacementContentReady (string placement) {		
			FiveRocksUnity.FiveRocks.ShowPlacementContent("Start");
		}
		
		public void OnDestroy(){
			FiveRocksUnity.FiveRocks.OnPlacementContentReady -= OnPlacementContentReady;
		}

		/// <summary>
		/// A finished refund sends the player to the Ruin scene before anything else happens in the
		/// frame.
		/// </summary>
		public override void Update() {
			if (Constants.IsRefundFinished()) {
				Application.LoadLevel("Ruin");
				return;
			}

			initFiveRocks();
			initFoxSdk();
			initSoundVolume();

			if (!_startInit) {
				return;
			}

			// ロゴを消して初期処理
			if (go_Top.activeSelf) {
				go_Top.SetActive( false );
			}

			// While initialisation is still needed, the coroutine is started once (guarded by
			// StartInit) and the gauge is redrawn every frame; after that, the scene change is
			// started once.
			if(G.Instance.ShouldInit)
			{
				if(!G.Instance.StartInit)
				{
					G.Instance.StartInit = true;
					StartCoroutine(G.Instance.Init());
				}

				// Example: progress 0.5 with the default size 241 gives an x scale of 120.5, and
				// LoadGaugeNum 50 prints as 050/100% because D3 pads to three digits.
				Vector3 v3 = new Vector3(G.Instance.InitProgress*LoadGaugeBarSize, LoadGaugeBar.transform.localScale.y, LoadGaugeBar.transform.localScale.z);
				LoadGaugeBar.transform.localScale = v3;
				LoadGaugeNum = Mathf.RoundToInt(G.Instance.InitProgress * 100);
				LoadGaugeStep.GetComponent<UILabel>().text = string.Format("{0}", "[ffff99]"+G.Instance.InitConditionTitle);
				LoadGaugeText.GetComponent<UILabel>().text = string.Format("{0:D3}/100%", LoadGaugeNum);
			}
			else
			{
				if(!startSceneChange)
				{	
					startSceneChange = true;
					StartCoroutine(ProcessSceneChange());
				}
			}
		}
		#endregion

		#region Main process
		/// <summary>
		/// Returns an empty string while initialisation is still needed; otherwise it returns the
		/// stored redirect, or Mypage when none is stored.
		/// </summary>
		public string GetNextSceneName()
		{
			if( G.Instance.ShouldInit ) return string.Empty;

			string nextSceneName = G.Instance.Storage.Get("BaseSceneAfterLoadRedirect") as string;

			if (string.IsNullOrEmpty(nextSceneName))
			{
				nextSceneName = "Mypage";	
			}

			return nextSceneName;
		}

		/// <summary>
		/// True only when the tutorial is done, a current stage status exists with fewer retries
		/// than the quest maximum, and both its quest and its stage index resolve.
		/// </summary>
		public bool HaveSuspendedBattle()
		{
			var user = G.Instance.User;

			if( user.St.EndTutorial == false ) return false;
			if( user.St.CurrentStageStatus == null || ( user.St.CurrentStageStatus != null && user.St.CurrentStageStatus.RetryCount >= ConstantsStructure.Get().QUEST_MAX_RETRY )) return false;

			var stageStatus = user.St.CurrentStageStatus;
			var quest = QuestStructure.Get(stageStatus.QuestKey);
			if( quest == null ) return false;
			var stage = quest.GetStageByIndex(stageStatus.StageIndex);
			if( stage == null ) return false;

			return true;
		}

		/// <summary>
		/// Repeats the suspended-battle checks and falls back to goDefaultNext on any failure;
		/// otherwise it stores the stage log and helper for the battle and asks the server to
		/// restart the quest.
		/// </summary>
		public IEnumerator ProcessReturnToBattle()
		{
			var user = G.Instance.User;

			if( user.St.EndTutorial == false ) { goDefaultNext(); yield break; }
			if( user.St.CurrentStageStatus == null || ( user.St.CurrentStageStatus != null && user.St.CurrentStageStatus.RetryCount >= ConstantsStructure.Get().QUEST_MAX_RETRY )) { goDefaultNext(); yield break; }

			var stageStatus = user.St.CurrentStageStatus;
			var quest = QuestStructure.Get(stageStatus.QuestKey);
			if( quest == null ) { goDefaultNext(); yield break; }

			G.Instance.Storage.Set("QuestStageLog", stageStatus);
			// The helper is looked up first on the stage status, then in the friend list, then in
			// the helper list; if none is found, no helper is stored or sent.
			CachedUserStructure friend = stageStatus.HelperUser;
			if (friend == null)
			{
				friend = user.St.GetFriend(stageStatus.HelpUserKey);
			}
			if (friend == null)
			{
				friend = user.St.GetHelper(stageStatus.HelpUserKey);
			}
			if (friend != null)
			{
				G.Instance.Storage.Set("QuestSelectedHeler", friend);
			}


			QuestStartUserCurtailed request = new QuestStartUserCurtailed();
			request.Init();
			request.St.QuestKey = quest.Id;

			if (friend != null)
			request.St.HelpUserKey = friend.Id;

			var requestEnd = false;
			var isFirst = false;
			// For random-stage quests the first-time flag comes from the user's quest record
			// before the request; for other quests it is read from the response.
			if (quest.StageChoiceType == "random")
			{
				var uQuest = user.St.GetUQuest(quest.Id);
				if (uQuest != null)
				{
					isFirst = uQuest.IsNew;
				}
			}

			// requestEnd is set whether or not the request succeeds, so the wait always ends and
			// the Error check below handles failure.
			yield return G.Instance.StartCoroutine(request.Process((result) => {
				requestEnd = true;
				if (!result) {
					PopupArea.Instance.Show(request.St.Error.Message, null);
				}
			}));
			while (!requestEnd) yield return null;

			if (request.St.Error != null) { goDefaultNext(); yield break; }
			var stage = request.GetQuest().GetStageByIndex(request.St.StageIndex);
			if (stage == null) { goDefaultNext(); yield break; }

			if (quest.StageChoiceType != "random")
			{
				isFirst = request.St.IsFirstTime;
			}
			// ステージ開始前のストーリー
			var stageStartStory = stage.StartStory;
			// A stage start story plays only on a first run, with NewQuestBattle stored as the
			// scene to open after it.
			if (stageStartStory != null && isFirst)
			{
				G.Instance.Storage.Set("StoryNextScene", "NewQuestBattle");
				G.Instance.Storage.Set("StoryCurrentSelectId", stageStartStory.Id);
				G.Instance.StartCoroutine(ChangeScene("Story", "default"));
			}
			else
			{
				G.Instance.StartCoroutine(ChangeScene("NewQuestBattle", "showTips"));
			}
		}

		/// <summary>
		/// Shows the popup only when the user has not agreed and the popup has a controller, then
		/// waits until either the agreement request completes or a rejection closes the popup.
		/// </summary>
		public IEnumerator ProcessAgreeToTermsOfUse()
		{
			var user = G.Instance.User;

			if( user.St.AgreedToTermsOfUse == false )
			{
				var termsOfUseController = termsOfUsePopup.GetComponent<TermsOfUsePopupController>();
				if( termsOfUseController != null)
				{
					bool processFinished = false;

					termsOfUseController.SetAgreedCallback((obj) =>
					                                       {
						termsOfUseController.Close();

						var request = new UpdateAgreement();
						request.St.DoesAgreed = true;
						this.StartCoroutine(request.Process((result) => processFinished = true));
					});
					termsOfUseController.SetRejectedCallback((obj) =>
					                                         {
						termsOfUseController.Close();
						processFinished = true;
					});
					this.termsOfUsePopup.SetActive( true );
					termsOfUseController.Open();

					while (!processFinished) yield return null;
				}
			}

			yield return null;
		}
			
		public IEnumerator ProcessSceneChange()
		{
			if (!_startInit) {
				StartCoroutine (this.FadeOutBGM ());
			}

			// A user who still has not agreed after the popup is sent to build index 0 instead of
			// going on.
			yield return StartCoroutine(ProcessAgreeToTermsOfUse());

			var user = G.Instance.User;
			if (!user.St.AgreedToTermsOfUse) {
				var async = Application.LoadLevelAsync( 0 );
				yield return async;
				
				async.allowSceneActivation = true;
				yield break;
			}

			// The refund check comes before the suspended-battle check, so no resume is offered
			// during the refund period.
			if( G.Instance.User.St.GetCloseProgressState() == UserStructure.CloseProgress.RefundPeriod)
			{
				G.Instance.StartCoroutine(ChangeScene("RefundInfo", "default"));
				yield break;
			}
			else
			{
				if( HaveSuspendedBattle() )
				{
					// The chosen callback runs after the player answers: resuming restarts the
					// quest, and declining ends it through resumeCancel.
					NormalPopup.Instance.Confirm(
						"中断されたクエストがあります。",
						"再開する",
						()=> { G.Instance.StartCoroutine(ProcessReturnToBattle()); },
						"再開しない",
						()=> { resumeCancel(); },
						150);
				}
				else
				{
					var env = EnviromentOption.GetInstance();

					// Only players who have not finished the tutorial and have either effect on
					// are asked; choosing OFF turns both effects off before moving on.
					if (G.Instance.User.St.EndTutorial == false)
					{
						if (env.BattleEffectActive == true || env.BackEffectActive == true)
						{
							// The height is 200 only for the Show2 call and is restored right
							// after it.
							var oldDefaultHeight = PopupArea.Instance.DefaultHeight;
							PopupArea.Instance.DefaultHeight = 200;

							PopupArea.Instance.Show2(
								"演出がONの場合、旧端末において動作が不安定になることがございます。\n演出をOFFにしたライト版では、\n旧端末での動作が軽快になります。\n\n[ffff99]※設定は後から変更可能です。",
								"演出ON",
								()=>
								{
									goDefaultNext();
								},
								"演出OFF",
								()=>
								{
									env.BattleEffectActive = false;
									env.BackEffectActive = false;
									goDefaultNext();
								});

							PopupArea.Instance.DefaultHeight = oldDefaultHeight;
						}
						else
						{
							goDefaultNext();
						}
					}
					else
					{
						goDefaultNext();
					}
				}
			}
			yield return null;
		}

		/// <summary>
		/// While the tutorial is unfinished and not skipped, the current tutorial step's scene
		/// replaces the normal target if it has one, and the tutorial controller runs its
		/// pre-change step.
		/// </summary>
		public void goDefaultNext()
		{
			var nextSceneName = this.GetNextSceneName();

			if (G.Instance.User.St.EndTutorial == false && !Constants.SKIP_TUTORIAL)
			{
				var tutorialSceneName = TutorialV2.TutorialV2Controller.Instance.CurrentStep.SceneName;
				if (!string.IsNullOrEmpty(tutorialSceneName))
				{
					nextSceneName = tutorialSceneName;
				}

				TutorialV2.TutorialV2Controller.Instance.ProcessBeforeChangeScene();
			}

			Utility.G.Instance.StartCoroutine( SceneChangeManager.Instance.ChangeScene(nextSceneName, "default"));
		}
		/// <summary>
		/// Reports the suspended stage as not cleared by setting StageClear on the user's own stage
		/// status object; the next scene opens only when the request succeeds.
		/// </summary>
		public void resumeCancel()
		{
			var user = G.Instance.User;
			var stageStatus = user.St.CurrentStageStatus;

			var request = new QuestEnd();
			request.Init();
			request.St.StageLog = stageStatus;
			request.St.StageLog.StageClear = false;
			
			this.StartCoroutine(request.Process((result) =>
			                                    {
				if (result)
				{
					goDefaultNext();
				}
			}));
		}

		private void ShowMessage(string format, params object[] args)
		{
			var message = string.Format(format, args);
			Logger.Log(message);
		}

		public IEnumerator FadeOutBGM ()
		{
			// The step is the stored BGM preference divided by 30, and it is subtracted twice per
			// frame until the volume reaches 0.
			float minusVolumeValue = PlayerPrefs.GetFloat("BGM") / 30;
			while (audios[0].volume > 0) {
				audios [0].volume -= minusVolumeValue;
				audios [0].volume -= minusVolumeValue;
				yield return null;
			}
			yield break;
		}

		#endregion

		private void playVoice()
		{
			// Invokes by method name, so renaming delayPlayVoice would silently stop the voice.
			base.Invoke("delayPlayVoice", 0.5f);
		}
		private void delayPlayVoice()
		{
			// Skipped while a drag is under way that has not left the page where the last move
			// ended.
			if(dragingFlg && OldindexPox == flick.GetActiveIndex()) {
				return ;
			}
			int index = flick.GetActiveIndex();

			int max = OTHER_VOICE_COUNT;
			int start = VoiceStartIndex[ index ];
			if ( index == RINE_INDEX ) {
				max = RINE_VOICE_COUNT;
			}

			if( audios != null) {
				// Random.Range with ints excludes the upper bound: page 0 equals RINE_INDEX and
				// gets 5 clips, indexes 3 to 7.
				int currIndex = UnityEngine.Random.Range(start,start+max);
				if( oldIndex > 0 ) {
					audios[ oldIndex ].Stop();
				}
				oldIndex = currIndex;
				// A disabled clip is only enabled here, not played.
				if( audios[ currIndex ].enabled ){
					audios[ currIndex ].Play();
				}else{
					audios[ currIndex ].enabled = true;
				}

			}
		}
		private void changeDragStatusCallback( bool flg1, bool flg2 ) {
			dragingFlg = true;
		}
		/// <summary>
		/// After each move, all voice clips stop, the indicator follows the new page, and that page
		/// is saved for the drag check.
		/// </summary>
		private void endMoveCallback() {
			int index = flick.GetActiveIndex();
			for(int ii=0;ii <voiceMax ; ++ii) {
				 audios[ii + nonVoiceNum].Stop();
			}
			this.PageIndicator.transform.GetComponent<BaseScenePageIndicator>().currentIndex( index );
			dragingFlg = false;
			OldindexPox = index;
		}

		public bool endInitSoundVolume = false;
		/// <summary>
		/// Keeps returning until the sound manager exists, then pushes the stored BGM, SE and voice
		/// volumes once.
		/// </summary>
		private void initSoundVolume() {
			if (endInitSoundVolume) {
				return;
			}
			if (SoundManager.Instance == null) {
				return ;
			}
			SoundManager.Instance.ChangeSoundVolume(EnviromentOption.GetInstance().BGMVolume, EnviromentOption.GetInstance().SEVolume, EnviromentOption.GetInstance().VoiceVolume );
			endInitSoundVolume = true;
		}

		/// <summary>
		/// Sends the conversion with a server URL (or logs when it comes back empty), then starts a
		/// session; the flag limits this to one run.
		/// </summary>
		void initFoxSdk() {
			if (checkedFOX) {
				return;
			}
			
			string point_com_url = string.Empty;
			point_com_url = Urls.APP_SERVER_BASE("static/thanks_page_android.html");
			
			if (point_com_url != string.Empty) {
				FoxPlugin.sendConversion(point_com_url);
			} else {
				Logger.Log("unknown FOX URL");
			}
			FoxPlugin.sendStartSession();

			checkedFOX = true;
		}
	}
}
