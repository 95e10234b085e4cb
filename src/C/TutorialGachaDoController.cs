/*
 * Plays the tutorial reveal for the latest logged gacha draw and then changes scene. AfterInit
 * loads the log and the card to show, and goes straight to goNextScene if either is missing. It
 * then takes the highest rank among the drawn cards and starts StartAnimation. That coroutine runs
 * the two book stages in order and then calls goNextScene. The box collider is switched on partway
 * through, so a tap can reach redirectToNextScene early. goNextScene records which scene follows
 * the Newcomer scene, chosen by how many UcardKeys the log holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;
using Models;

namespace C
{
	public class TutorialGachaDoController : GachaBase
	{
		public GameObject Card;
		public GameObject CardData;
		public GameObject AnimationGroup01;
		public GameObject AnimationGroup02;
		public GameObject NonAnimationGroup01;
		public GameObject Background;
		public GameObject BookAnimation;
		public GameObject FirstBook;
		public GameObject BookCover;
		public GameObject EnergyEffect;
		public GameObject LeafEffect;
		public GameObject Overlay;
		public GameObject Whiteout;
		public GameObject go_BoxColider;
		
		public User User;
		
		/// <summary>
		/// Set once in AfterInit; a null value here makes goNextScene load GachaIndex directly
		/// instead of Newcomer.
		/// </summary>
		private GachaLogStructure gachaLogStructure { get; set; }
		private CardStructure cardStructure;
		
		/// <summary>
		/// Every delay in ShowBookAnimation2 is divided by this; at 1.0 they run as written, while
		/// 2.0 would turn 0.4 s into 0.2 s.
		/// </summary>
		private float speed = 1.0f;
		/// <summary>
		/// Highest rank IntVal among the logged cards, never below 1; renderBook picks the book
		/// colour from it.
		/// </summary>
		private int highRank = 1;
		/// <summary>
		/// Last voice clip name started by startVoice, passed to SoundManager.StopVoice by
		/// stopVoice.
		/// </summary>
		private string voiceAudioName { get; set; }
		
		public override void AfterInit(){
			

			this.User = G.Instance.User;

			this.gachaLogStructure = this.GetGachaLog();

			if(gachaLogStructure == null){
				this.goNextScene();
				return;
			}

			cardStructure = gachaLogStructure.GetViewCard();

			if(cardStructure == null){
				this.goNextScene();
				return;
			}
			
			this.setHighRank();
			
			// Stays off until ShowBookAnimation1 re-enables it, so taps in the first 1.5 seconds
			// cannot skip the reveal.
			go_BoxColider.GetComponent<BoxCollider>().enabled = false;
			
			// Binds the collider's OnClick to redirectToNextScene on this object, so a tap can
			// leave before the animation ends.
			this.SetButtonEvent(go_BoxColider,"OnClick",this.gameObject,"redirectToNextScene", true);

			StartCoroutine(this.StartAnimation());
		}
		
		/// <summary>
		/// Scans every card key in the log and keeps the largest rank IntVal, skipping keys with no
		/// CardStructure. Because it starts at 1, ranks 2, 4 and 3 give 4, and cards ranked 1 or
		/// lower leave it at 1.
		/// </summary>
		private void setHighRank()
		{
			List<string> cardKeys = this.gachaLogStructure.CardKeys;
			this.highRank = 1; 
			for (int i = 0; i < cardKeys.Count; i++)
			{
				CardStructure structure = CardStructure.Get(cardKeys[i]);

				if (structure != null)
				{
					CardRankStructure cardRank = structure.Rank;
					if (this.highRank < cardRank.IntVal)
					{
						this.highRank = cardRank.IntVal;
					}
				}
			}
		}
		
		/// <summary>
		/// Each nested coroutine is awaited, so the stages run strictly in sequence; at speed 1 the
		/// scene change comes about 6.9 seconds after start (3.5 s plus 3.4 s).
		/// </summary>
		public IEnumerator StartAnimation(){
			yield return StartCoroutine(ShowBookAnimation1());
			yield return StartCoroutine(ShowBookAnimation2());
			goNextScene();
		}
		
		public IEnumerator ShowBookAnimation1()
		{
			// The sprites are chosen while the books are still hidden, one second before they are
			// shown.
			this.renderBook();
			yield return new WaitForSeconds( 1f );
			
			SoundManager.Instance.PlaySE("SE017");
			Background.SetActive( true );
			FirstBook.SetActive( true );
			EnergyEffect.SetActive( true );
			
			yield return new WaitForSeconds( 0.5f );
			
			go_BoxColider.GetComponent<BoxCollider>().enabled = true;

			// Holds the first stage two more seconds with the collider live before the second
			// stage begins.
			yield return new WaitForSeconds( 2f );
		}
		
		/// <summary>
		/// Maps highRank 1 to 6 to a rank icon sprite name; any other value returns the empty
		/// string.
		/// </summary>
		private string detectCardRankIcon()
		{
			string iconName = string.Empty;

			string rankAbbr = this.cardStructure.Rank.Abbr;
			
			switch( this.highRank ){
				case 1:
					iconName = "IconRank01_N";
					break;
				case 2:
					iconName = "IconRank02_N+";
					break;
				case 3:
					iconName = "IconRank03_R";
					break;
				case 4:
					iconName = "IconRank04_SR";
					break;
				case 5:
					iconName = "IconRank05_UR";
					break;
				case 6:
					iconName = "IconRank06_LGR";
					break;
			}
			
			return iconName;
		}
		
		/// <summary>
		/// Sets the closed and open book sprites from highRank: 1 or 2 blue, 3 red, 4 to 6 gold.
		/// Any other value leaves the sprites as they were.
		/// </summary>
		public void renderBook()
		{
			UISprite firstBookSprite = FirstBook.GetComponent<UISprite>();
			UISprite secondBookSprite = BookCover.GetComponent<UISprite>();

			string rankAbbr = this.cardStructure.Rank.Abbr;

			switch( highRank ){
				case 1:
				case 2:
					firstBookSprite.spriteName  		= "book_close_blue";
					secondBookSprite.spriteName 		= "book_open_blue";
					break;
				case 3:
					firstBookSprite.spriteName  		= "book_close_red";
					secondBookSprite.spriteName 		= "book_open_red";
					break;
				case 4:
				case 5:
					firstBookSprite.spriteName  		= "book_close_gold";
					secondBookSprite.spriteName 		= "book_open_gold";
					break;
				case 6:
					firstBookSprite.spriteName  		= "book_close_gold";
					secondBookSprite.spriteName 		= "book_open_gold";
					break;					
			}
			
		}
		
		/// <summary>
		/// Swaps the closed book for the opening animation and turns on the whiteout. Two seconds
		/// later it enables the whiteout's NcChangeAlpha and shows the overlay, then hides the book
		/// animation; at speed 1 this takes 3.4 seconds.
		/// </summary>
		public IEnumerator ShowBookAnimation2()
		{
			yield return new WaitForSeconds( 0.4f / speed );
			SoundManager.Instance.PlaySE("Jingle009");
			EnergyEffect.SetActive( false );
			FirstBook.SetActive( false );
			LeafEffect.SetActive( true );
			BookAnimation.SetActive( true );
			
			yield return new WaitForSeconds( 0.6f / speed );
			Whiteout.SetActive( true );
			
			yield return new WaitForSeconds( 2f / speed );
			Whiteout.GetComponent<NcChangeAlpha>().enabled = true;
			Overlay.SetActive( true );
			
			yield return new WaitForSeconds( 0.4f / speed );
			BookAnimation.SetActive( false );
		}
		
		public void redirectToNextScene()
		{
			// Ignores the tap while SceneChangeManager reports a change in progress, so repeated
			// taps start no further scene loads.
			if (SceneChangeManager.Instance.OnSceneChange)
			{
				return;
			}
			this.goNextScene();
		}

		/// <summary>
		/// A log with more than one UcardKeys entry stores GachaResult as the scene after Newcomer;
		/// one or none stores GachaIndex.
		/// </summary>
		public void goNextScene(){
						
			if( gachaLogStructure == null ){
				this.changeSceneCoroutine( "GachaIndex" , "default" );
				return;
			}
			
			if( this.gachaLogStructure.UcardKeys.Count > 1 ){
				G.Instance.Storage.Set("NewCommerNextSceneName","GachaResult");
			}
			else {
				G.Instance.Storage.Set("NewCommerNextSceneName","GachaIndex");
			}
			
			this.changeSceneCoroutine( "Newcomer" , "default" );
		}
		
		public void changeSceneCoroutine (string SceneName,string loadingType)
		{
			StartCoroutine(this.ChangeScene( SceneName,loadingType ) );
		}
		
		
		
		/// <summary>
		/// Loads the shown card's first voice clip from its asset bundle and plays it in the
		/// callback. Nothing plays when the card has no bundle info or the load returns null.
		/// </summary>
		private void startVoice(){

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
			
			StartCoroutine(abRequest.Load());
		}
		
		private void stopVoice()
		{
			SoundManager.Instance.StopVoice(this.voiceAudioName);
		}


	}

}
