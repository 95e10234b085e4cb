/*
 * Runs the tutorial gacha selection screen: it shows the player's coin and gacha point counts,
 * switches between two gacha slots and performs one draw. AfterInit takes the user from
 * G.Instance, creates the DoGacha model, fills the counters and selects the COLOSSEUM slot.
 * changeGachaSlot sets selectGachaStructure, which checkDo and doGacha read later. startDoGacha
 * checks the remaining draw count before running doGacha. A successful Process result saves the
 * draw as the gacha log, tracks analytics events and loads the GachaDo scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Models;
using Utility;

namespace C {
	public class TutorialGachaIndexController : GachaBase {
		public GameObject UseItemParts;
		public GameObject selectSpotIcons;
		public GameObject DevilCatlePicArea;
		public GameObject ColosseumPicArea;
		public GameObject BannerText;
		public GameObject BannerIcon;
		public GameObject CoinGachaButton;
		public GameObject PtGachaButton;
		
		private User User;
		private DoGacha doGachaModel;
		
		/// <summary>
		/// Slot chosen by the latest changeGachaSlot call; checkDo treats null as nothing to draw.
		/// </summary>
		private GachaStructure selectGachaStructure;
		
		/// <summary>
		/// Any value other than COLOSSEUM, MAX included, takes the DEVIL_CASTLE branch in
		/// changeGachaSlot.
		/// </summary>
		private enum GachaKind
		{
			DEVIL_CASTLE,
			COLOSSEUM,
			MAX
		}
		
		private List<GachaStructure> getAvailGachaList ()
		{
			return GachaStructure.FindAvailable (this.User.St);
		}
		
		public void SetSelectedGacha (GachaStructure gacha)
		{
			G.Instance.Storage.Set ("SelectedGachaKey", gacha.Id);
		}
		
		public override void AfterInit ()
		{
			this.User = G.Instance.User;
			this.doGachaModel = new DoGacha ();
			
			this.SetupUseItemParts ();
			
			this.changeGachaSlot( GachaKind.COLOSSEUM );
		}
		
		/// <summary>
		/// Expects FindAvailable to return at least two gachas: index 1 serves COLOSSEUM and index
		/// 0 every other kind, and a shorter list throws on indexing. Child 0 of selectSpotIcons is
		/// the devil castle icon and child 1 the colosseum icon. The chosen icon gets full colour
		/// and the other is dimmed.
		/// </summary>
		private void changeGachaSlot( GachaKind currentGacha ){
			
			List<GachaStructure> gachaList = this.getAvailGachaList();
			
			Vector3 selectedIconSize = new Vector3( 1.1f , 1.1f , 1f );
			
			string spriteName = string.Empty;
			
			switch( currentGacha ){
				case GachaKind.COLOSSEUM:
					this.selectGachaStructure = gachaList[1];
					spriteName = "Gacha_Icon02";
					
					this.DevilCatlePicArea.SetActive( false );
					this.ColosseumPicArea.SetActive( true );
					this.CoinGachaButton.SetActive( true );
					this.PtGachaButton.SetActive( false );
					
					// The colosseum branch snaps the row position and icon scale at once, while
					// the other branch tweens them.
					selectSpotIcons.transform.localPosition = new Vector3( 0f , 0f , 0f ); 
					
					selectSpotIcons.transform.GetChild( 1 ).transform.localScale = selectedIconSize;
					this.changeColor( selectSpotIcons.transform.GetChild( 0).gameObject , false );
					this.changeColor( selectSpotIcons.transform.GetChild( 1 ).gameObject , true );
					break;
				case GachaKind.DEVIL_CASTLE:
				default:
					this.selectGachaStructure = gachaList[0];
					spriteName = "Gacha_Icon01";
					
					this.DevilCatlePicArea.SetActive( true );
					this.ColosseumPicArea.SetActive( false );
					this.CoinGachaButton.SetActive( false );
					this.PtGachaButton.SetActive( true );
					
					this.CoinGachaButton.SetActive( false );
					
					TweenPosition componetTween = selectSpotIcons.GetComponent<TweenPosition>();
					
					// TweenPosition.Begin targets x = 50 over 0.15 s. Its from is then reset to
					// the current position, so the row slides from wherever it sits.
					Vector3 from = new Vector3( 50f , 0f , 0f );
					componetTween = TweenPosition.Begin(selectSpotIcons, 0.15f , from);
					componetTween.from = selectSpotIcons.transform.localPosition;
					
					// The devil castle icon grows to 1.1 and the colosseum icon returns to 1.0,
					// each over 0.05 s after a 0.1 s delay. Both start from their current scales,
					// so the swap also ends at 0.15 s.
					TweenScale devilTween = TweenScale.Begin( selectSpotIcons.transform.GetChild( 0 ).gameObject , 0.05f , selectedIconSize );
					devilTween.from = selectSpotIcons.transform.GetChild( 0 ).transform.localScale;
					devilTween.delay = 0.1f;
					
					// From here on this holds the unselected size rather than the selected one.
					selectedIconSize = new Vector3( 1f , 1f , 1f );
					
					TweenScale colosseumTween = TweenScale.Begin( selectSpotIcons.transform.GetChild( 1 ).gameObject , 0.05f , selectedIconSize );
					colosseumTween.from = selectSpotIcons.transform.GetChild( 1 ).transform.localScale;
					colosseumTween.delay = 0.1f;
					
					
					this.changeColor( selectSpotIcons.transform.GetChild( 0 ).gameObject , true );
					this.changeColor( selectSpotIcons.transform.GetChild( 1 ).gameObject , false );
					break;
			}
			
			UISprite bannerIcon = this.BannerIcon.GetComponent<UISprite>();
			bannerIcon.spriteName = spriteName;
			
			UILabel bannerText = this.BannerText.GetComponent<UILabel>();
			// The banner text comes from the chosen gacha's current description, so it follows the
			// slot.
			bannerText.text = this.selectGachaStructure.GetCurrentDescStr();
			
		}
		
		public void TutorialMode()
		{
			this.changeGachaSlot( GachaKind.COLOSSEUM );
		}
		
		/// <summary>
		/// Switches to the devil castle slot and waits 0.2 s, so a caller that yields on this
		/// resumes after the 0.15 s slide and scale tweens have ended.
		/// </summary>
		public IEnumerator TutorialChangeGachaSlot()
		{
			this.changeGachaSlot( GachaKind.DEVIL_CASTLE );
			yield return new WaitForSeconds( 0.2f );
		}
		
		/// <summary>
		/// Tints the UISprite and UILabel on each direct child white when onColor is true and half
		/// grey (0.5) otherwise. Children with neither component, and deeper descendants, are left
		/// alone.
		/// </summary>
		private void changeColor( GameObject go , bool onColor ){
			
			for( int i = 0 ; i < go.transform.childCount ; i++ ){
				GameObject target = go.transform.GetChild( i ).gameObject;
				Color onColorActive = new Color( 1f , 1f , 1f );
				Color onColorInActive = new Color( 0.5f , 0.5f , 0.5f );
				Color useColor = onColor == true ? onColorActive : onColorInActive;
				
				UISprite sprite = target.GetComponent<UISprite>();
				if( sprite )
				{
					sprite.color = useColor;
				}
				
				UILabel label = target.GetComponent< UILabel >();
				if( label )
				{
					label.color = useColor;
				}
			}
			
		}
		
		/// <summary>
		/// Writes the user's Coin and GachaPt into the StoneNum and PtNum labels found under
		/// UseItemParts/Elements.
		/// </summary>
		public void SetupUseItemParts() {
			var tmpParts = UseItemParts.transform.FindChild ("Elements/StoneNum");
			UILabel lblStone = tmpParts.GetComponent<UILabel> ();
			
			tmpParts = UseItemParts.transform.FindChild ("Elements/PtNum");
			UILabel lblGachaPt = tmpParts.GetComponent<UILabel> ();
			
			lblStone.text = this.User.St.Coin.ToString ();
			lblGachaPt.text = this.User.St.GachaPt.ToString ();
		}
		
		
		public void startDoGacha( ){
			
			if( ! this.checkDo() ){
				return;
			}
			
			StartCoroutine( this.doGacha( ) );
			
		}
		
		/// <summary>
		/// Refuses when no slot is selected, or when the gacha type reports zero or fewer remaining
		/// draws for the user. In the second case it also shows a popup that starts with the type's
		/// text.
		/// </summary>
		private bool checkDo()
		{
			GachaStructure gacha = this.selectGachaStructure;
			
			if( gacha == null ){
				return false;
			}
			
			GachaType gachaType = gacha.GetGachaType();
			
			int restCount = gachaType.GetRestDoCount( this.User.St );

			if( restCount <= 0 ){
				PopupArea.Instance.Show( gachaType.GetText() + "が足りません。" );
				return false;
			}
			
			return true;
		}

		public IEnumerator doGacha()
		{			
			GachaStructure gachaStructure = selectGachaStructure;
			// Passes the current selection to the overload; the remaining-count check happens only
			// in startDoGacha.
			return this.doGacha ( gachaStructure );
		}


		
		/// <summary>
		/// Fills the model's St with a single draw of this gacha and waits on Process. A false
		/// result does nothing further, so the screen stays as it is. A null gacha only yields one
		/// frame.
		/// </summary>
		public IEnumerator doGacha( GachaStructure gacha )
		{
			
			if( gacha != null ){
				
				doGachaModel.St.GachaCount = 1;
				doGachaModel.St.GachaKey = gacha.Id;
				doGachaModel.St.GachaType = gacha.GachaType;
				
				yield return StartCoroutine(this.doGachaModel.Process(delegate(bool result) {
					
					if (result) {
						
						// The same St object is saved as the gacha log and then read by
						// saveGachaEventFiveRocks.
						this.SaveGachaLog (this.doGachaModel.St);
						this.saveGachaEventFiveRocks( this.doGachaModel.St );
						StartCoroutine(this.ChangeScene ("GachaDo", "default"));
					}
					
					
				}));
				
			}
			
			yield return null;
			
		}
		
		/// <summary>
		/// Sends a draw event through FiveRocks.TrackEvent carrying the type text, a key-name label
		/// and the draw count. If the type text equals COIN_NAME, a second event carries the type's
		/// pull value. An unknown gacha key sends nothing.
		/// </summary>
		private void saveGachaEventFiveRocks( GachaLogStructure gachaLog )
		{
			GachaStructure structure = GachaStructure.Get( gachaLog.GachaKey );
			
			if ( structure == null )
			{
				return;
			}
			
			GachaType gachaType = structure.GetGachaType();
			FiveRocksUnity.FiveRocks.TrackEvent("ガチャ","ガチャったLOG",gachaType.GetText(),structure.Key() + "-" + structure.Name,gachaLog.GachaCount);
			if (gachaType.GetText() == ConstantsStructure.Get().COIN_NAME){
				FiveRocksUnity.FiveRocks.TrackEvent("基本機能","石使用","ガチャ",structure.Name,gachaType.GetPullValue());
			}
			
		}
	}

}
