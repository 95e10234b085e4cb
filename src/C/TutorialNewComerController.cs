using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;
using Utility.Server;

namespace C
{
	/// <summary>
	/// Shows one drawn card with its stats, effects and voice; with several cards it reloads itself
	/// for each one via the saved view index.
	/// </summary>
	public class TutorialNewComerController : GachaBase
	{
		public GameObject UIRoot;
		public GameObject go_CardImage;
		public GameObject go_DotImage;
		public GameObject go_Label_CardMessage;
		public GameObject go_Label_Rank;
		public GameObject go_Clickable;
		public GameObject go_CardStatusWindow;
		public GameObject go_Name;
		public GameObject go_Pow;
		public GameObject go_Def;
		public GameObject go_Hp;
		public GameObject go_Heal;
		public GameObject go_Cost;
		public GameObject go_SkillName;
		public GameObject go_Elements;
		public GameObject go_Status;
		public GameObject go_EffectGet;
		public GameObject go_EffectMagic;
		public GameObject go_EffectResult;
		public GameObject go_Newcomer;
		public GameObject go_CardObject;
		public GameObject go_Touch;
		public GameObject go_BG;
		public GameObject go_CardDot;
		public GameObject go_Screen;
		public GameObject go_Flash;
		public GameObject go_LoadImage;
		
		public User User;
		private GachaLogStructure gachaLogStructure { get; set; }
		private CardStructure cardStructure;
		private string voiceAudioName;		
		public bool tweenFinish = false;
		private bool cardLiberationPopFlg = false;
		
		private bool CardLoadOK;
		
		private AssetBundleRequestManager<Material> dotAbRequest;
		private AssetBundleRequestManager<Texture2D> cardAbRequest;
		
		public void Awake() {
		}
		
		public override void AfterInit ()
		{
			this.User = G.Instance.User;
			
			this.gachaLogStructure = this.GetGachaLog();
			
			// With no log or no card to show, it moves straight to the next scene.
			if(gachaLogStructure == null){
				this.changeSceneCoroutine( this.GetNextScene() , "default");
				return;
			}
			
			cardStructure = gachaLogStructure.GetViewCard();
			
			if(cardStructure == null){
				this.changeSceneCoroutine( this.GetNextScene() , "default");
				return;
			}
			
			this.appearCardImage();
			this.appearDotImage();
			
			this.updateView();
			StartCoroutine(this.StartAnimation());
			            		
			this.setButtonEvent();
		}
		
		private void setButtonEvent(){
        	this.SetButtonEvent(this.gameObject,"OnClick",this.gameObject,"OnClicked",false);
		}
		
		private void updateView()
		{
			go_Name.GetComponent<UILabel>().text 			= cardStructure.Name;
			go_Pow.GetComponent<UILabel>().text				= cardStructure.PowerMin.ToString();
			go_Def.GetComponent<UILabel>().text				= cardStructure.DefenceMin.ToString();
			go_Hp.GetComponent<UILabel>().text				= cardStructure.HpMin.ToString();
  			go_Heal.GetComponent<UILabel>().text			= cardStructure.HealMin.ToString();
  			go_Cost.GetComponent<UILabel>().text			= cardStructure.BattlePt.ToString();
  			go_Elements.GetComponent<UISprite>().spriteName	= cardStructure.Type.IconSpriteName;
  			go_Label_Rank.GetComponent<UISprite>().spriteName = cardStructure.Rank.RateIconSpriteName;
		}

		private void appearCardImage()
		{
			AssetBundleInfoStructure abInfo = cardStructure.Image480x480AbInfo;

			if (abInfo == null)
			{
				return;
			}
			
			this.cardAbRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
			
			// Only a loaded texture hides the loading image and sets CardLoadOK; a failed load
			// keeps the loading image visible.
			this.cardAbRequest.SetCallback(delegate (Texture2D texture) {
				if (texture == null)
				{
					return;
				}
				
				this.SetUITexture( go_CardImage , texture );
				this.go_CardImage.SetActive(true);
				UITexture uiTexture = go_CardImage.GetComponent< UITexture >();
				
				uiTexture.color = new Color(1,1,1,1);
				go_LoadImage.SetActive( false );
				
				this.CardLoadOK = true;
			});
			
			StartCoroutine(this.cardAbRequest.Load());
		}

		private void appearDotImage()
		{
			AssetBundleInfoStructure abInfo = cardStructure.DotImagesAssetBundleInfo;
			
			if (abInfo == null)
			{
				return;
			}
			
			this.dotAbRequest = new AssetBundleRequestManager<Material>(abInfo);
			dotAbRequest.SetCallback(delegate (Material material) {
				if (material == null)
				{
					return;
				}
				// Moves and scales the dot sprite's parent to the card's centre and magnification
				// settings.
				this.SetUISpriteAnimation( go_DotImage ,material , abInfo , 5 , "wait");
				Vector3 dotPos = go_DotImage.transform.parent.localPosition;
				dotPos.x = this.cardStructure.MoveSetting.CenterPositionX;
				dotPos.y = this.cardStructure.MoveSetting.CenterPositionY;
				go_DotImage.transform.parent.localPosition = dotPos;
				go_DotImage.transform.parent.localScale = new Vector3( 
					this.cardStructure.MoveSetting.UnitMagnification , 
					this.cardStructure.MoveSetting.UnitMagnification , 
					1f 
				);
			});
			G.Instance.StartCoroutine(dotAbRequest.Load());
		}

		private void startVoice()
		{
			AssetBundleInfoStructure abInfo = this.cardStructure.Voice1AbInfo;
			
			if(abInfo == null){
				return;
			}
			
			AssetBundleRequestManager<AudioClip> abRequest = new AssetBundleRequestManager<AudioClip>(abInfo);
			
			abRequest.SetCallback(delegate(AudioClip audio) {
				if(audio == null){
					return;
				}
				SoundManager.Instance.PlayVoice(audio);
				this.voiceAudioName = audio.name;
			});
			
			G.Instance.StartCoroutine(abRequest.Load());
		}
		
		private void stopVoice()
		{
			if(!string.IsNullOrEmpty(this.voiceAudioName)){
				SoundManager.Instance.StopVoice(this.voiceAudioName);
			}
		}
		
		public IEnumerator StartAnimation(){
			
			// Waits for each started asset load to finish, successful or not, before any effect plays.
			while( ( this.dotAbRequest != null && !this.dotAbRequest.EndLoading ) || ( this.cardAbRequest != null && !this.cardAbRequest.EndLoading ) ){
				yield return null;
			}
			if( this.tweenFinish ){
				yield break;
			}
			
			go_Flash.SetActive(true);

			yield return new WaitForSeconds(0.3f);
			if( this.tweenFinish ){
				yield break;
			}

			go_Screen.SetActive(true);
			go_BG.SetActive(true);
			go_CardDot.SetActive(true);
			// The loading placeholder stays visible if the card image never loaded.
			go_LoadImage.SetActive( ! this.CardLoadOK );
			
			go_CardObject.SetActive(true);
			
			yield return new WaitForSeconds(0.3f);
			if( this.tweenFinish ){
				yield break;
			}
			SoundManager.Instance.PlaySE("Jingle007");

			yield return new WaitForSeconds(1.5f);
			if( this.tweenFinish ){
				yield break;
			}
			
			if( this.gachaLogStructure.IsNewUcard() ){
				go_Newcomer.SetActive(true);
			}
			
			yield return new WaitForSeconds(0.5f);
			if( this.tweenFinish ){
				yield break;
			}
			
			go_EffectMagic.SetActive(true);
			
			this.startVoice();

			this.showCardRankView();
			
			yield return new WaitForSeconds(0.3f);
			if( this.tweenFinish ){
				yield break;
			}
			go_EffectGet.SetActive(true);
			
			yield return new WaitForSeconds(1.8f);
			if( this.tweenFinish ){
				yield break;
			}
			go_Touch.SetActive(true);
			
			// After this point a tap leaves the scene instead of skipping.
			this.tweenFinish = true;
			
			// The flag makes sure the new-quest popup opens only once, whether it is reached here
			// or from a skip.
			if( ! this.cardLiberationPopFlg ){
				G.Instance.StartCoroutine( this.showNewQuests() );
			}

		}
		
		private IEnumerator showNewQuests(){
			
			this.cardLiberationPopFlg = true;
			
			if( this.gachaLogStructure.IsNewUcard() ){

				// Only a newly obtained user card can unlock a quest, and only when that card has
				// one.
				UserCardStructure ucard = this.User.St.GetUcard( this.gachaLogStructure.GetViewUcardKey() );
				
				if( ucard != null ){

					QuestStructure quest = this.User.St.GetNewCardQuest( ucard.Card );

					if( quest != null ){

						string areaName = quest.Area.Name;
						string questName = quest.Name;

						string message = string.Format( FormatText.OPEN_CARD_QUEST , questName , areaName ) ;
						
						PopupArea.Instance.ShowG( message , null );
					}
					
				}
			}
			
			yield return null;
		}
		
		public void showCardRankView(){
			
			// Rank ids 1-2 show only the N magic effect; 3 adds R particles; 4-5 use the SR set; 6
			// uses SR effects with the LGR get effect.
			switch( this.cardStructure.Rank.Id ){
				
				case "1":
					this.go_EffectMagic.transform.FindChild("GachaEffect_MagicN").gameObject.SetActive( true );
					break;
				case "2":
					this.go_EffectMagic.transform.FindChild("GachaEffect_MagicN").gameObject.SetActive( true );
					break;
				case "3":
					this.go_EffectMagic.transform.FindChild("GachaEffect_MagicR").gameObject.SetActive( true );
					this.go_EffectResult.SetActive(true);
					this.go_EffectResult.transform.FindChild("GachaEffect_ParticleR").gameObject.SetActive( true );
					this.go_EffectGet.transform.FindChild("Gacha_GetR_SS_ssa").gameObject.SetActive( true );
					break;
				case "4":
				case "5":
					this.go_EffectResult.SetActive(true);
					this.go_EffectResult.transform.FindChild("GachaEffect_ParticleSR").gameObject.SetActive( true );
					this.go_EffectMagic.transform.FindChild("GachaEffect_MagicSR").gameObject.SetActive( true );
					this.go_EffectGet.transform.FindChild("Gacha_GetSR_SS_ssa").gameObject.SetActive( true );
					break;
				case "6":
					this.go_EffectResult.SetActive(true);
					this.go_EffectResult.transform.FindChild("GachaEffect_ParticleSR").gameObject.SetActive( true );
					this.go_EffectMagic.transform.FindChild("GachaEffect_MagicSR").gameObject.SetActive( true );
					this.go_EffectGet.transform.FindChild("Gacha_GetLGR_SS_ssa").gameObject.SetActive( true );
					break;
			}
			
		}
		
		public void OnClicked()
		{			
			// The first tap during the animation skips to the end state; only a tap after that
			// leaves the scene.
			if( ! this.tweenFinish ){
				this.animationSkip();
				return;
			}
			
			SoundManager.Instance.PlaySE("SE010");
			this.stopVoice();
			
			if( this.gachaLogStructure.HaveNext() )
			{
				this.changeSceneCoroutine( this.GetNextScene() , "default" );
			}
			else if( this.gachaLogStructure.PresentNum > 0 )
			{
				string message = string.Format(FormatText.LIMIT_CARD_NUM_SEND_PRESENT, this.gachaLogStructure.PresentNum);
				PopupArea.Instance.Show( message , delegate( ){
					this.changeSceneCoroutine( this.GetNextScene() , "default" );
				});
			}
			else
			{
				this.changeSceneCoroutine( this.GetNextScene() , "default" );
			}
		}
		
		public string GetNextScene(){
			
			object NewCommerNextSceneName = G.Instance.Storage.Get("NewCommerNextSceneName");

			if( NewCommerNextSceneName == null ){
				return "GachaIndex";
			}
			
			// While cards remain to be shown, the next scene is this reveal scene again.
			if( gachaLogStructure != null && gachaLogStructure.HaveNext() ){
				return "NewComer";
			}
			
			Transform footer = GameObject.FindWithTag("Footer").transform.FindChild("FooterInner");
			
			GameObject fooertInner = footer.gameObject;
			
			C.Footer.FooterController f_controller = fooertInner.GetComponent< C.Footer.FooterController >();
			
			// Refreshes the footer's friend draw point count before leaving the reveal sequence.
			f_controller.drawFriendGachaPtCount();
			
			return (string) NewCommerNextSceneName;
			
		}
		
		public void changeSceneCoroutine (string SceneName,string loadingType)
		{
			//チュートリアル中はガチャ演出シーンを飛ばす
			object tutorialV2NoChange = G.Instance.Storage.Pop("TutorialV2NoChangeScene");
			if( tutorialV2NoChange != null && (bool) tutorialV2NoChange )
			{
				return;
			}
			
			// The index is moved forward and saved before loading, so the reloaded scene shows the
			// next card.
			if (this.gachaLogStructure != null && this.gachaLogStructure.HaveNext())
			{
				//表示位置を移動しなければ
				this.gachaLogStructure.viewIndex++;
				//セーブしなおし
				this.SaveGachaLog(this.gachaLogStructure);
			}
			
			G.Instance.StartCoroutine(this.ChangeScene( SceneName,loadingType ) );
		}
		
		public void animationSkip()
		{			
			// Each tween is set to the same from and to value and reset, so it shows its end state
			// at once, then is turned off.
			tweenFinish = true;
			go_CardStatusWindow.GetComponent<TweenPosition>().enabled = false;
			go_CardStatusWindow.transform.localPosition = new Vector3(0f,-114f,-30f);
			
			this.go_BG.SetActive(true);
			TweenScale BGTween = this.go_BG.transform.GetComponent<TweenScale>();
			BGTween.enabled = true;
			BGTween.from = new Vector3(1f,1f,1f);
			BGTween.to = new Vector3(1f,1f,1f);
			BGTween.Reset();
			BGTween.enabled = false;
            
			go_Flash.SetActive(false);
			go_Screen.SetActive(true);
			TweenAlpha ScreenTween = go_Screen.transform.GetComponent< TweenAlpha >();
			ScreenTween.enabled = true;
			ScreenTween.from = 0.8f;
			ScreenTween.to = 0.8f;
			ScreenTween.Reset();
			ScreenTween.enabled = false;
			
			go_CardDot.SetActive(false);
			go_LoadImage.SetActive( ! this.CardLoadOK );
			go_CardObject.SetActive(true);
			
			TweenAlpha CardObjTween = go_CardObject.transform.GetComponent< TweenAlpha >();
			CardObjTween.enabled = true;
			CardObjTween.from = 1f;
			CardObjTween.to = 1f;
			CardObjTween.Reset();
			CardObjTween.enabled = false;
			
			TweenScale ScaleObjTween = go_CardObject.transform.GetComponent<TweenScale>();
			ScaleObjTween.enabled = true;
			ScaleObjTween.from = new Vector3(1f,1f,1f);
			ScaleObjTween.to = new Vector3(1f,1f,1f);
			ScaleObjTween.Reset();
			ScaleObjTween.enabled = false;
			
			if( gachaLogStructure.IsNewUcard() ){
				go_Newcomer.SetActive(true);
			}
			
			go_EffectMagic.SetActive(true);
			this.showCardRankView();
			
            go_EffectGet.SetActive(true);
            
			go_Touch.SetActive(true);
			
			if( ! this.cardLiberationPopFlg ){
				G.Instance.StartCoroutine( this.showNewQuests() );
			}

		}
		
	}
}
