/*
 * Base behaviour for story scenes. It types messages into a message window and places body and
 * face images in the Bg, Left, Center and Right slots. It loads sprite atlases, card textures and
 * voices from asset bundles, and runs effects such as shakes, jumps, flashes, fades, emoticons and
 * sprite animations. Each subclass writes StartAnimation as a script that yields on the
 * Coroutine-returning helpers here; Play starts it by name. Init must run first, InitAtlas then
 * loads assets while skip is hidden, and Skip or GoNextScene stops the script, resets the slots
 * and changes scene. State shared across calls includes the cached message window, the Atlas
 * fields read by GetAtlas, and single reused emoticon, sprite animation and mini window instances.
 */
using UnityEngine;
using Models;
using System.Collections;
using System.Collections.Generic;
using Utility;
using System;
using Story = C.Story;

namespace C
{
	public abstract class StoryBase : drataLorBehaviour
	{
		/// <summary>
		/// Face anchor positions and sizes that appearFaceImage uses when an explicit face is shown
		/// over a "rine_base", "asmo_base" or "magi_base" body; the anchor is added to the caller's
		/// offset, so Rine with offset (0,0) lands at (-25,102,0) scaled to (70,63,1).
		/// </summary>
		public static Vector3 RineFacePosition = new Vector3( -25f, 102f, 0f );
		public static Vector3 AsmFacePosition = new Vector3( -25f, 120f, 0f );
		public static Vector3 MagiFacePosition = new Vector3( 15f, 140f, 0f );
		public static Vector2 RineFaceSize = new Vector2( 70f, 63f );
		public static Vector2 AsmFaceSize = new Vector2( 60f, 50f );
		public static Vector2 MagiFaceSize = new Vector2( 30f, 30f );
		/// <summary>
		/// Local y of the message window when lowered; _MoveMessageWindow and EndMoveWindow compare
		/// the window's y to this exact value to tell a downward move or a lowered window.
		/// </summary>
		public const float DOWN_WINDOW_POSITION_Y = -260f;
		/// <summary>
		/// Menu keys compared in AddTween to pick the finger pointer animation; any other string
		/// only clears existing tweens.
		/// </summary>
		public const string FINGER_MENU_SKILL = "FingerMenuSkill";
		public const string FINGER_MENU_ITEM = "FingerMenuItem";

		/// <summary>
		/// Rest scale of the finger pointer; fingerSkillScale starts at 1.5 times this and eases
		/// back to it.
		/// </summary>
		public static Vector3 FINGER_DEFAULT_SCALE = new Vector3( 56f, 61.5f, 1f );
		/// <summary>
		/// Result of the last ChoiceMessage: true when the first (OK) button was pressed, false for
		/// the second.
		/// </summary>
		public bool ChoiceFlg = true;
		/// <summary>
		/// True while a choice popup waits for a press; ChoiceMessage yields until a button
		/// callback clears it.
		/// </summary>
		public bool OnShowChoicePopup = false;
		public bool NoNoTapShield = false; // NoTapShield禁止
		public bool NoConfirmBtn = true; // ログイン時にアカウント保護画面を表示するか
		public bool NoMessageWin = false;
		/// <summary>
		/// When true, SkipBtnOff and SkipBtnOn do nothing and EndMoveWindow never reactivates the
		/// skip button.
		/// </summary>
		public bool NoSkipBtn = false; // スキップ禁止
		public Models.User User;
		/// <summary>
		/// Slot names that Show, Scene, Hide and Animate accept; assigned only in Init, so those
		/// calls need Init to have run.
		/// </summary>
		public List<string> AvailTypes { get; set; }
		public List<string> FrontAvailTypes { get; set; }
		public UIAtlas Atlas;
		public UIAtlas Atlas2;
		public UIAtlas Atlas3;
		public UIAtlas Atlas4;
		public UIAtlas Atlas5;
		public UIAtlas Texture1;
		public Material Texture1Material;
		public GameObject UIRoot;
		public GameObject UIParts;
		public GameObject MessageWindow;
		public GameObject MessageWindowMoveParts;
		public GameObject SkipBtn;
		public GameObject StoryPopupArea;
		public GameObject MiniRineMessageWindow;
		public GameObject EmoticonPrefab;
		public GameObject SpriteAnimationPrefab;
		public GameObject Overlay;
		public GameObject FlashObj;

		public GameObject Confirm;
		public GameObject ConfirmBtn;
		public GameObject InfoText;

		public GameObject EfBattleScenePrefab;

		/// <summary>
		/// Backing fields for the lazy lookups below; _mrmw and _mrmwo hold the one mini window,
		/// _emoticon and _spriteAnimation the single reused emoticon and sprite animation
		/// instances.
		/// </summary>
		private Story.MessageWindowObject _mwo;
		private GameObject _mrmw;
		private Story.MiniRineMessageWindowObject _mrmwo;
		private GameObject _emoticon;
		private GameObject _spriteAnimation;

		public string Nickname {
			get{
				return Singleton<G>.Instance.User.St.Nickname;
			}
		}

		/// <summary>
		/// Fetches the message window component on first use and caches it, so MessageWindow must
		/// be assigned before any message call.
		/// </summary>
		private Story.MessageWindowObject mwo{
			get{
				if( _mwo == null ){
					_mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
				}
				return _mwo;
			}
		}

		/// <summary>
		/// Parses a six-digit hex string into an opaque text color, two digits per channel divided
		/// by 255; "ff8000" gives (1, about 0.502, 0). Shorter strings make Substring throw and
		/// non-hex digits make Convert.ToInt32 throw.
		/// </summary>
		public void Color( string colorBase = "ffffff" ){
			float red = System.Convert.ToInt32( colorBase.Substring( 0, 2 ), 16 );
			float green = System.Convert.ToInt32( colorBase.Substring( 2, 2 ), 16 );
			float blue = System.Convert.ToInt32( colorBase.Substring( 4, 2 ), 16 );
			red    = red   > 0 ? red   / 255 : 0;
			green  = green > 0 ? green / 255 : 0;
			blue   = blue  > 0 ? blue  / 255 : 0;
			Color color = new Color( red, green, blue, 1f );
			mwo.ChangeTextColor( color );
		}

		public virtual IEnumerator ShowMessage( StoryCharacter chara, string text, int size, float interval ) {
			return ShowMessage( chara, text, size, interval, false );
		}

		/// <summary>
		/// Runs one message: Init and StartAnimation start the typing, then the loop yields each
		/// frame until the window reports the animation done. Only after that are the labels
		/// cleared (unless noRemoveText) and the story icon hidden, so the text stays on screen
		/// while it types.
		/// </summary>
		public virtual IEnumerator ShowMessage( StoryCharacter chara, string text, int size, float interval, bool noRemoveText ) {
			mwo.Init( chara, text, size, interval );
			mwo.StartAnimation();
			while( mwo.OnMessageAnimation ){
				yield return null;
			}
			if( ! noRemoveText) {
				RemoveText();
			}
			mwo.StoryIcon.SetActive( false );
		}

		public void RemoveText(){
			mwo.NameLabel.text = string.Empty;
			mwo.MessageLabel.text = string.Empty;
		}


		/// <summary>
		/// Overloads without a character pass null as the character to the message window.
		/// </summary>
		public Coroutine MNoRemoveText( string text, int size = 15, float interval = 0.025f ){
			return MNoRemoveText( null, text, size, interval );
		}

		public Coroutine MNoRemoveText( StoryCharacter chara, string text, int size = 15, float interval = 0.025f ){
			return StartCoroutine( ShowMessage( chara, text, size, interval, true ) );
		}

		/// <summary>
		/// Starts a message whose text is cleared when it ends; yield on the returned Coroutine to
		/// wait for it, whereas MNoRemoveText leaves the text on screen for the next step.
		/// </summary>
		public Coroutine M( string text, int size = 15, float interval = 0.025f ){
			return M( null, text, size, interval );
		}

		public Coroutine M( StoryCharacter chara, string text, int size = 15, float interval = 0.025f ){
			return StartCoroutine( ShowMessage( chara, text, size, interval ) );
		}

		/// <summary>
		/// Shows a two-button popup and suspends until a button is pressed. Each callback records
		/// the answer in ChoiceFlg, clears OnShowChoicePopup to end the wait, and tells the message
		/// window the chosen index from the same two-item list: 0 for OK, 1 for NG.
		/// </summary>
		public IEnumerator ChoiceMessage( string OK, string NG ){
			var ChoiceList = new List<string>();
			ChoiceList.Add( OK );
			ChoiceList.Add( NG );
			var mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
			this.StoryPopupArea.GetComponent<StoryPopupArea>().Show2(
				OK,
				() => { ChoiceFlg = true; OnShowChoicePopup = false; mwo.selectChoice(ChoiceList,0); },
				NG,
				() => { ChoiceFlg = false; OnShowChoicePopup = false; mwo.selectChoice(ChoiceList,1); }
			);
			OnShowChoicePopup = true;
			while( OnShowChoicePopup ){
				yield return null;
			}
		}
		public Coroutine Choice( string OK, string NG )
		{
			return StartCoroutine( ChoiceMessage( OK, NG ) );
		}


		/// <summary>
		/// Stores the scene GoNextScene will load; the value lives in shared storage under
		/// "StoryNextScene" rather than on this behaviour.
		/// </summary>
		public void SetNextScene( string sceneName ){
			Singleton<G>.Instance.Storage.Set( "StoryNextScene", sceneName );
		}

		/// <summary>
		/// Ends the story by reading the stored scene name, falling back to "NewQuestBattle" when
		/// it is null or empty, and stopping voice and sound effects. It stops the StartAnimation
		/// coroutine before the resets so the script cannot show characters again after they are
		/// hidden, then starts the scene change.
		/// </summary>
		public virtual Coroutine GoNextScene( ){
			StopAutoPlay();

			string sceneName = ( string ) Singleton<G>.Instance.Storage.Get( "StoryNextScene" );
			if( sceneName == null || sceneName == string.Empty ){
				sceneName = "NewQuestBattle";
			}
			Logger.Log( "sceneName: " + sceneName );
			SoundManager.Instance.ForceStopStoryVoice();
			SoundManager.Instance.StopSE();
			Stop();
			ResetViewStatus();
			ResetAnimation();
			return StartCoroutine( ChangeScene( sceneName, "default" ) );
		}

		/// <summary>
		/// Same stop-and-reset steps as GoNextScene, without loading another scene.
		/// </summary>
		public void SkipNoChangeSceneReset( ){
			Stop();
			ResetViewStatus();
			ResetAnimation();
		}

		/// <summary>
		/// Hides the three character slots but leaves the background slot as it is.
		/// </summary>
		public void ResetAnimation(){
			Hide( "Center" );
			Hide( "Left" );
			Hide( "Right" );
			mwo.EndAnimation();
			mwo.OffNoAutoPlayText();
		}

		public void ResetViewStatus(){
			InfoText.SetActive( false );
			// The "NoSkip" indicator is looked up as a sibling of the skip button; when it is
			// absent, the steps that touch it are skipped.
			Transform NoSkip = SkipBtn.transform.parent.transform.FindChild( "NoSkip" );
			if( NoSkip != null ){
				NoSkip.gameObject.SetActive( false );
			}
		}


		public StoryCharacter Character( string name, string color = "ffffff" ){
			return new StoryCharacter(){ name = name, color = color };
		}

		/// <summary>
		/// Swaps the skip button for the "NoSkip" indicator; SkipBtnOn does the reverse.
		/// </summary>
		public void SkipBtnOff(){
			if( ! NoSkipBtn ) {
				SkipBtn.SetActive( false );
				Transform NoSkip = SkipBtn.transform.parent.transform.FindChild( "NoSkip" );
				if( NoSkip != null ){
					NoSkip.gameObject.SetActive( true );
				}
			}
		}

		public void SkipBtnOn(){
			if( ! NoSkipBtn ) {
				SkipBtn.SetActive( true );
				Transform NoSkip = SkipBtn.transform.parent.transform.FindChild( "NoSkip" );
				if( NoSkip != null ){
					NoSkip.gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Keeps the skip button off until AbRequestCount, the count of pending asset bundle
		/// requests, drops to zero.
		/// </summary>
		public IEnumerator WaitSkipBtnDraw() {
			SkipBtnOff(); while( Singleton<G>.Instance.AbRequestCount > 0 ){ yield return null; }
			SkipBtnOn();
		}

		/// <summary>
		/// Voice ids and atlas sprite names the subclass fills before InitAtlas runs. An entry's
		/// list position is its UIAtlas component index, so an empty entry keeps the entries after
		/// it on their own components.
		/// </summary>
		protected List<string> VoiceIds { get; set; }
		protected List<string> AtlasList { get; set; }

		/// <summary>
		/// Hides skip and loads each non-empty AtlasList entry one after another, then waits for
		/// all outstanding bundle requests and closes the tips. It starts InitVoice without waiting
		/// for it, so the skip button only returns once InitVoice ends.
		/// </summary>
		public IEnumerator InitAtlas(){
			SkipBtnOff();
			if( AtlasList != null ){
				for( int i = 0; i < AtlasList.Count; ++ i ){
					if( string.IsNullOrEmpty( AtlasList[i] ) ){
						continue;
					}
					yield return StartCoroutine( _InitAtlas( i, AtlasList[i] ) );
				}
			}
			while( Singleton<G>.Instance.AbRequestCount > 0 ){ yield return null; }
			BlackOut.Instance.CloseTips(); // ＴＩＰＳを削除
			StartCoroutine( InitVoice() );
		}

		/// <summary>
		/// Loads each voice id's bundle one at a time, skipping ids that are empty or have no voice
		/// or bundle entry; a null load result triggers one more Load from the callback. It then
		/// waits for all bundle requests, ends the loading screen and shows skip again.
		/// </summary>
		public IEnumerator InitVoice()
		{
			if( VoiceIds != null ){
				for( int i = 0; i < VoiceIds.Count ; ++ i ){
					if( string.IsNullOrEmpty( VoiceIds[i] ) )
						continue;
					StoryVoiceStructure st = StoryVoiceStructure.Get( VoiceIds[i] );
					if( st == null )
						continue;
					AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get( st.StoryVoiceInfoKey );
					if( abInfo == null )
						continue;
					var abRequest = new Utility.Server.AssetBundleRequestManager<AudioClip>( abInfo );
					abRequest.SetCallback( ( result ) => {
						if( result == null ){
							StartCoroutine( abRequest.Load( null, true, false ) ); // もう一回
						}
					} );
					StartCoroutine( abRequest.Load( null, true ) );
					while( ! abRequest.EndLoading ){
						yield return null;
					}
				}
			}
			while( Singleton<G>.Instance.AbRequestCount > 0 ){ yield return null; }
			BlackOut.Instance.EndNowLoading();
			SkipBtnOn ();
		}

		public IEnumerator _InitAtlas( int index, string spriteName){
			string key = string.Empty;
			if( spriteName.StartsWith( "@" ) ){
				key = spriteName;
			}
			else {
				key = string.Format( "@Sprites@_{0}", spriteName );
			}
			AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get( key );
			if( abInfo == null ){
				Logger.Log( "ab not found key: " + key );
				yield break;
			}

			var abRequest = new Utility.Server.AssetBundleRequestManager<Material>( abInfo );
			// On a null result the whole coroutine is started again for the same index while this
			// run continues.
			abRequest.SetCallback( ( result ) => {
				if( result == null ){
					StartCoroutine( _InitAtlas( index, spriteName ) ); // もう一回
				}
			} );
			StartCoroutine( abRequest.Load( null, true ) );
			while( ! abRequest.EndLoading ){
				yield return null;
			}
			UIAtlas[] atlas = gameObject.GetComponents<UIAtlas>();
			atlas[ index ].spriteMaterial = abRequest.GetFromCache();
			atlas[ index ].spriteList = abInfo.GetSprites();
			// Only indexes 0 to 4 are mirrored into the Atlas fields that GetAtlas reads; higher
			// indexes fill the component only.
			if( index == 0 ){ Atlas = atlas[ index ]; }
			if( index == 1 ){ Atlas2 = atlas[ index ]; }
			if( index == 2 ){ Atlas3 = atlas[ index ]; }
			if( index == 3 ){ Atlas4 = atlas[ index ]; }
			if( index == 4 ){ Atlas5 = atlas[ index ]; }
			yield return null;
		}

		/// <summary>
		/// Takes a 1-based index: GetAtlas(1) returns Atlas and GetAtlas(5) returns Atlas5, and
		/// anything outside 1 to 5 gives null.
		/// </summary>
		public UIAtlas GetAtlas( int index ){
			index--;
			if( index == 0 ){ return Atlas; }
			if( index == 1 ){ return Atlas2; }
			if( index == 2 ){ return Atlas3; }
			if( index == 3 ){ return Atlas4; }
			if( index == 4 ){ return Atlas5; }
			return null;
		}

		/// <summary>
		/// Also 1-based: InitAtlas(1, name) fills component 0 and Atlas.
		/// </summary>
		public Coroutine InitAtlas( int index, string spriteName ) {
			return StartCoroutine( _InitAtlas( index - 1, spriteName ) );
		}

		/// <summary>
		/// Loads the card's 480x480 image bundle and waits until the cache returns a texture. Only
		/// index 1 turns it into the Texture1 atlas; other indexes just load it.
		/// </summary>
		public IEnumerator _InitCardTexture( int index, Models.UserCardStructure ucard)
		{
			var abInfo = ucard.Card.Image480x480AbInfo; // カード絵はこれだけを使用
			var abRequest = new Utility.Server.AssetBundleRequestManager<Texture2D>( abInfo );
			abRequest.SetCallback( ( result ) => {
				if( result == null ){
					StartCoroutine( abRequest.Load( null, true, false ) ); // もう一回
				}
			} );
			StartCoroutine( abRequest.Load( null, true ) );
			while( ! abRequest.GetFromCache() ){
				yield return null;
			}
			if( index == 1 ){
				Texture1 = texture2Atlas( abRequest.GetFromCache(), abInfo, index );
			}
			yield return null;
		}

		public Coroutine InitCardTexture( int index, Models.UserCardStructure ucard )
		{
			return StartCoroutine( _InitCardTexture( index, ucard ) );
		}

		/// <summary>
		/// Wraps a texture in a new material and a new UIAtlas component holding one 480x480 sprite
		/// named "texture", the name Image(size, atlas) uses by default. Each call adds another
		/// component and replaces Texture1Material; OnDestroy destroys only the current one.
		/// </summary>
		private UIAtlas texture2Atlas( Texture2D texture, AssetBundleInfoStructure abInfo, int index){
			Texture1Material = new Material( Singleton<G>.Instance.transparentShader );
			Texture1Material.mainTexture = texture;
			var atlas = gameObject.AddComponent<UIAtlas>();
			atlas.spriteMaterial = Texture1Material;
			var List = new List<UIAtlas.Sprite>();
			var sprite = new UIAtlas.Sprite();
			sprite.name = "texture";
			sprite.outer = new Rect( 0, 0, 480, 480 );
			sprite.inner = new Rect( 0, 0, 480, 480 );
			List.Add( sprite );
			atlas.spriteList = List;
			return atlas;
		}

		public StoryImage Image( Vector2 size, UIAtlas atlas ){
			return Image( "texture", size, atlas );
		}

		public StoryImage Image( string spriteName, Vector2 size, UIAtlas atlas ){
			return new StoryImage(){ spriteName = spriteName, size = size, atlas = atlas };
		}

		/// <summary>
		/// A full white tint shows a sprite in its own colors; DrawGray tints it to 30% brightness,
		/// keeping alpha at 1.
		/// </summary>
		public UISprite DrawClear( UISprite sprite ){
			sprite.color = new Color( 1f, 1f, 1f, 1f );
			return sprite;
		}

		public UISprite DrawGray( UISprite sprite ){
			sprite.color = new Color( 0.3f, 0.3f, 0.3f, 1f );
			return sprite;
		}

		/// <summary>
		/// Each slot is expected under UIRoot as type/Inner/Image and type/Inner/Face; a missing
		/// child makes the gameObject access throw.
		/// </summary>
		public GameObject GetPositionImageGameObject(string type)
		{
			return UIRoot.transform.FindChild( type + "/Inner/Image" ).gameObject;
		}

		public GameObject GetPositionFaceGameObject(string type)
		{
			return UIRoot.transform.FindChild( type + "/Inner/Face" ).gameObject;
		}

		/// <summary>
		/// A z of -1 puts a slot's object in front of one at z 0; Show uses TakeFront, while Scene
		/// and Hide use PutRear.
		/// </summary>
		public void TakeFront( GameObject go )
		{
			go.transform.localPosition = new Vector3( go.transform.localPosition.x, go.transform.localPosition.y, -1f );
		}

		public void PutRear( GameObject go )
		{
			go.transform.localPosition = new Vector3( go.transform.localPosition.x, go.transform.localPosition.y, 0f );
		}

		private Vector2 _DefaultOffset = new Vector2( 0f, 0f );

		/// <summary>
		/// Offset used by the Show, Scene, Bg and Hide overloads that take none. Setting it also
		/// moves MessageWindowMoveParts to exactly that x,y with z 0, since the base position is
		/// zero.
		/// </summary>
		public Vector2 DefaultOffset{
			get{
				return _DefaultOffset;
			}
			set{
				Vector3 mwpos = Vector3.zero;
				MessageWindowMoveParts.transform.localPosition = new Vector3( mwpos.x + value.x, mwpos.y + value.y, mwpos.z );
				_DefaultOffset = value;
			}
		}

		/// <summary>
		/// A null spriteName keeps the sprite already set on the object and only swaps the atlas.
		/// </summary>
		private void setStoryImage( GameObject go, StoryImage image )
		{
			var tmpSprite = go.GetComponent<UISprite>();
			tmpSprite.atlas = image.atlas;
			if( image.spriteName != null ){
				tmpSprite.spriteName = image.spriteName;
			}
		}

		/// <summary>
		/// The short form uses the object's current position as the base and keeps its current
		/// scale.
		/// </summary>
		private void changeActiveGo( GameObject go, Vector2 offset, bool active, bool toMain )
		{
			changeActiveGo( go, offset, active, toMain, go.transform.localPosition, new Vector2( go.transform.localScale.x, go.transform.localScale.y ), false );
		}

		/// <summary>
		/// Shows or hides an object shifted by offset. Shown with toMain it sits at offset from the
		/// origin, shown otherwise at base plus offset, and hidden at base minus offset: base
		/// (10,20,0) with offset (5,5) gives (15,25,0) shown and (5,15,0) hidden, so a show then a
		/// hide with the same offset returns it. An object already in the requested state is left
		/// alone unless face is set, which forces the move.
		/// </summary>
		private void changeActiveGo( GameObject go, Vector2 offset, bool active, bool toMain, Vector3 basePosition, Vector2 size, bool face )
		{
			if( go.activeSelf == active && ! face ){
				return;
			}
			Vector3 position;
			if( active ){
				if( toMain ){
					position = CalcVector3( new Vector3( 0f, 0f, basePosition.z ), offset);
				} else {
					position = CalcVector3( basePosition, offset );
				}
			} else {
				position = CalcMinusVector3( basePosition, offset );
			}

			go.transform.localPosition = position;
			go.transform.localScale = new Vector3( size.x, size.y, 1f );
			go.SetActive( active );
		}

		public Vector3 CalcVector3( Vector3 v1, Vector2 v2 ){
			return new Vector3( v1.x + v2.x, v1.y + v2.y, v1.z);
		}

		public Vector3 CalcVector3( Vector3 v1, Vector3 v2 ){
			return new Vector3( v1.x + v2.x, v1.y + v2.y, v1.z + v2.z );
		}

		public Vector3 CalcMinusVector3( Vector3 v1, Vector2 v2 ){
			return new Vector3( v1.x - v2.x, v1.y - v2.y, v1.z);
		}

		public Vector3 CalcMinusVector3( Vector3 v1, Vector3 v2 ){
			return new Vector3( v1.x - v2.x, v1.y - v2.y, v1.z - v2.z );
		}

		/// <summary>
		/// The background always goes through Scene on the "Bg" slot with no face and the default
		/// offset.
		/// </summary>
		public void Bg( StoryImage image )
		{
			Scene( "Bg", image, null, DefaultOffset, false );
		}

		/// <summary>
		/// Sets the slot's body sprite, tint and scale, then activates it. Because changeActiveGo
		/// returns early for an object already shown, a second Show on a visible slot changes
		/// sprite and scale but not position. The z set afterwards overrides the z from activation.
		/// Returns the sprite name used to pick the face.
		/// </summary>
		private string appearBodyImage( string type, StoryImage image, Vector2 offset, bool grayFlag, bool setCenter, bool isFront )
		{
			GameObject go = GetPositionImageGameObject( type );
			var sprite = go.GetComponent<UISprite>();
			setStoryImage( go, image );
			if( grayFlag ){
				DrawGray( sprite );
			}else{
				DrawClear( sprite );
			}
			go.transform.localScale = new Vector3( image.size.x, image.size.y, 1f );
			changeActiveGo( go, offset, true, setCenter );
			if( isFront ){
				TakeFront( go );
			}else{
				PutRear( go );
			}
			resetAlpha( go );
			return sprite.spriteName;
		}

		/// <summary>
		/// Places the face layer over the body. With no face given, a default face sprite is picked
		/// from the body's sprite name and the face object is then deactivated. With a face, known
		/// bodies put it at their fixed anchor and size plus offset, even when already shown; for
		/// other bodies it is only activated, at its current position plus offset, when hidden.
		/// </summary>
		private void appearFaceImage( string type, StoryImage image, StoryImage face, string bodySpriteName, Vector2 offset, bool grayFlag, bool setCenter, bool isFront )
		{
			GameObject go = GetPositionFaceGameObject( type );
			var sprite = go.GetComponent<UISprite>();
			if( face != null ){
				sprite.atlas = face.atlas;
				sprite.spriteName = face.spriteName;
			} else if ( bodySpriteName == "rine_base" ){
				sprite.atlas = image.atlas;
				sprite.spriteName = "normal";
			} else if ( bodySpriteName == "asm_base" ){
				sprite.atlas = image.atlas;
				sprite.spriteName = "asmo_normal";
			} else if( bodySpriteName == "magi_base" ){
				sprite.atlas = image.atlas;
				sprite.spriteName = "magi_normal";
			} else if( bodySpriteName == "riline_grayout"){
				sprite.atlas = image.atlas;
				sprite.spriteName = "normal_grayout";
			} else if( bodySpriteName == "asmo_grayout"){
				sprite.atlas = image.atlas;
				sprite.spriteName = "asmo_normal_grayout";
			} else if( bodySpriteName == "magi_grayout"){
				sprite.atlas = image.atlas;
				sprite.spriteName = "magi_normal_grayout";
			}
			if( grayFlag ){
				DrawGray( sprite );
			}else{
				DrawClear( sprite );
			}
			if( face == null ){
				// 他で指定されてたら無視
				changeActiveGo( go, offset, false, false );
			} else if( face != null ){
				if( bodySpriteName == "rine_base" ){
					changeActiveGo( go, offset, true, false,
						RineFacePosition, RineFaceSize, true );
				}else if( bodySpriteName == "asmo_base" ){
					changeActiveGo( go, offset, true, false,
						AsmFacePosition, AsmFaceSize, true );
				} else if( bodySpriteName == "magi_base" ){
					changeActiveGo( go, offset, true, false,
						MagiFacePosition, MagiFaceSize, true );
				} else if( ! go.activeSelf ){
					changeActiveGo( go, offset, true, false );
				}
			}
			if( isFront ){
				TakeFront( go );
			}else{
				PutRear( go );
			}
			resetAlpha( go );
		}

		/// <summary>
		/// Slot types outside AvailTypes are ignored, so Show or Scene with an unknown name does
		/// nothing.
		/// </summary>
		private void appearPositionGameObject( string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag, bool setCenter, bool isFront )
		{
			if( ! AvailTypes.Contains( type ) ){
				return;
			}
			string bodySpriteName = appearBodyImage( type, image, offset, grayFlag, setCenter, isFront );
			appearFaceImage( type, image, face, bodySpriteName, offset, grayFlag, setCenter, isFront );
		}

		/// <summary>
		/// Show centres the image at the offset and brings it to the front; Scene keeps the slot's
		/// position, adds the offset and puts the image behind.
		/// </summary>
		public void Show( string type, StoryImage image, StoryImage face = null, bool grayFlag = false )
		{
			Show( type, image, face, DefaultOffset, grayFlag );
		}

		public void Show( string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag )
		{
			appearPositionGameObject( type, image, face, offset, grayFlag, true, true );
		}

		public void Scene( string type, StoryImage image, StoryImage face = null, bool grayFlag = false )
		{
			Scene( type, image, face, DefaultOffset, grayFlag );
		}

		public void Scene( string type, StoryImage image, StoryImage face, Vector2 offset, bool grayFlag )
		{
			appearPositionGameObject( type, image, face, offset, grayFlag, false, false );
		}

		/// <summary>
		/// Resets the slot root's x to its home column (-75 for Left, 0 for Center, 75 for Right, 0
		/// for any other type), keeping y and z. It then hides body and face, which moves each by
		/// minus the default offset if it was shown.
		/// </summary>
		public void Hide( string type )
		{
			if( ! AvailTypes.Contains( type ) ){
				return;
			}
			GameObject go = UIRoot.transform.FindChild( type ).gameObject;
			GameObject imagego = GetPositionImageGameObject( type );
			GameObject facego = GetPositionFaceGameObject( type );

			float x = 0f;
			if( type == "Left" ){
				x = -75f;
			}
			if( type == "Center" ){
				x = 0f;
			}
			if( type == "Right" ){
				x = 75f;
			}
			go.transform.localPosition = new Vector3( x, go.transform.localPosition.y, go.transform.localPosition.z );

			Vector3 offset = DefaultOffset;
			changeActiveGo( imagego, offset, false, false );
			changeActiveGo( facego, offset, false, false );
			PutRear( imagego );
			PutRear( facego );
		}

		/// <summary>
		/// Shakes the whole UI root. iTween calls shakeResetPosition by name on this object when
		/// the shake ends, passing the position saved beforehand, so no drift remains.
		/// </summary>
		public virtual void Shake( float x = 5f, float y = 5f, float time = 0.6f )
		{
			GameObject go = UIRoot;
			Vector3 beforeLocalPosition = go.transform.localPosition;
			iTween.ShakePosition( UIRoot,
				iTween.Hash(
					"amount", new Vector3( x, y, 0f ),
					"islocal", true,
					"time",  time,
					"oncomplete", "shakeResetPosition",
					"oncompletetarget", gameObject,
					"oncompleteparams", beforeLocalPosition
				)
			);
		}

		private void shakeResetPosition( Vector3 beforeLocalPosition )
		{
			UIRoot.transform.localPosition = beforeLocalPosition;
		}

		/// <summary>
		/// Moves the slot root's local y to height, not by height, over speed seconds. On
		/// completion iTween calls JumpMoveCallBack by name with the packed values, which moves it
		/// to minus height: height 10 goes to y 10, then y -10.
		/// </summary>
		public void Jump( string type, float height = 10f, float speed = 0.1f )
		{
			GameObject go = UIRoot.transform.FindChild( type ).gameObject;
			var data = new Dictionary<string, object>();
			data.Add( "GameObject", go );
			data.Add( "Height", height );
			data.Add( "Speed", speed );
			iTween.MoveTo( go,
				iTween.Hash(
					"y", height,
					"easeType", iTween.EaseType.linear,
					"islocal", true,
					"time",  speed,
					"oncompletetarget", gameObject,
					"oncomplete", "JumpMoveCallBack",
					"oncompleteparams", data
				)
			);
		}

		public void JumpMoveCallBack( Dictionary<string, object> data )
		{
			iTween.MoveTo( (GameObject)data["GameObject"],
				iTween.Hash(
					"y", -(float)data["Height"],
					"easeType", iTween.EaseType.linear,
					"islocal", true,
					"time",  (float)data["Speed"]
				)
			);
		}

		/// <summary>
		/// Brings the blackout object to z -1000, in front of the scene, and fades it to opaque,
		/// returning after time seconds; FadeIn fades it out and then pushes it back to z 1000.
		/// </summary>
		public IEnumerator FadeOut( float time )
		{
			BlackOut.Instance.gameObject.SetActive( true );
			BlackOut.Instance.gameObject.transform.localPosition = new Vector3( BlackOut.Instance.gameObject.transform.localPosition.x, BlackOut.Instance.gameObject.transform.localPosition.y, -1000f );
			iTween.FadeTo(
				BlackOut.Instance.gameObject,
				iTween.Hash(
					"alpha", 1,
					"time",   time
				)
			);
			yield return new WaitForSeconds( time );
		}

		public IEnumerator FadeIn( float time = 0.6f )
		{
			// When the blackout is inactive this waits one frame and then fades anyway.
			if( ! BlackOut.Instance.gameObject.activeInHierarchy ){
				yield return null;
			}
			iTween.FadeTo(
				BlackOut.Instance.gameObject,
				iTween.Hash(
					"alpha", 0,
					"time",   time
				)
			);
			yield return new WaitForSeconds( time );
			BlackOut.Instance.gameObject.transform.localPosition = new Vector3( BlackOut.Instance.gameObject.transform.localPosition.x, BlackOut.Instance.gameObject.transform.localPosition.y, 1000f );
		}

		/// <summary>
		/// Creates the battle transition effect under UIParts at 480 by 480 scale; nothing here
		/// waits for it or removes it.
		/// </summary>
		public void BattleTransition()
		{
			GameObject go = GetInstantiate( EfBattleScenePrefab );
			go.transform.parent = UIParts.transform;
			go.transform.localScale = new Vector3( 480f, 480f, 1f );
		}

		/// <summary>
		/// Returns null for a slot outside AvailTypes or an unknown transition name; yielding on
		/// that null waits only one frame.
		/// </summary>
		public Coroutine Animate( string type, string transition, float time = 0.6f )
		{
			if( ! AvailTypes.Contains( type ) ){
				return null;
			}

			StoryTransition st = GetTransitionByType( transition );
			if( st == null ){
				return null;
			}

			GameObject go = UIRoot.transform.FindChild( type ).gameObject;
			return StartCoroutine( st.Process( go, time ) );
		}

		/// <summary>
		/// Matches exact lowercase names and builds a new transition object on each call; any other
		/// name gives null.
		/// </summary>
		public StoryTransition GetTransitionByType( string transition )
		{
			if( transition == "moveinleft" ){
				return new MoveInLeftTransition();
			}
			if( transition == "moveinright" ){
				return new MoveInRightTransition();
			}
			if( transition == "fadein" ){
				return new FadeInTransition();
			}
			if( transition == "fadeout" ){
				return new FadeOutTransition();
			}
			if( transition == "moveoutleft" ){
				return new MoveOutLeftTransition();
			}
			if( transition == "moveoutright" ){
				return new MoveOutRightTransition();
			}

			if( transition == "moveleft" ){
				return new MoveLeftTransition();
			}
			if( transition == "movecenter" ){
				return new MoveCenterTransition();
			}
			if( transition == "moveright" ){
				return new MoveRightTransition();
			}
			if( transition == "shake" ){
				return new CardShakeTransition();
			}
			return null;
		}


		/// <summary>
		/// Places the info box at the given x,y with z -300 so it draws in front, then sets its
		/// Label text and shows it. Does nothing when InfoText is unset.
		/// </summary>
		public void ShowInfoText(string text, float x, float y)
		{
			if( InfoText == null ){
				return;
			}
			InfoText.transform.localPosition = new Vector3( x, y, -300f );
			this.UpdateText( InfoText.transform.FindChild("Label").gameObject, text);
			InfoText.SetActive(true);
		}

		public void OffInfoText()
		{
			if( InfoText == null ){
				return;
			}
			InfoText.SetActive(false);
		}

		/// <summary>
		/// Makes the object pulse between alpha 1 and 0.3, each leg taking time seconds, reusing an
		/// existing TweenAlpha; resetAlpha stops the pulse.
		/// </summary>
		public void AddFadeInOut( GameObject obj, float time )
		{
			TweenAlpha tweenAlpha = obj.GetComponent<TweenAlpha>();
			if( tweenAlpha == null ){
				tweenAlpha = obj.AddComponent<TweenAlpha>();
			}
			tweenAlpha.style = UITweener.Style.PingPong;
			tweenAlpha.duration = time;
			tweenAlpha.from = 1f;
			tweenAlpha.to = 0.3f;
			tweenAlpha.enabled = true;
		}

		/// <summary>
		/// Holds an object at full opacity: a new zero-length tween to alpha 1, or an existing
		/// tween rewritten to run once from 1 to 1, which cancels an AddFadeInOut pulse.
		/// </summary>
		private void resetAlpha( GameObject obj ){
			TweenAlpha tweenAlpha = obj.GetComponent<TweenAlpha>();
			if( tweenAlpha == null ){
				TweenAlpha.Begin( obj, 0, 1 );
			} else {
				tweenAlpha.style = UITweener.Style.Once;
				tweenAlpha.duration = 0f;
				tweenAlpha.from = 1.0f;
				tweenAlpha.to = 1.0f;
			}
		}

		/// <summary>
		/// Plays one of a card's four voices: num 1 to 4 picks that clip and any other number falls
		/// back to Voice1. Nothing plays if the card or its Voice1 is missing, whatever num is.
		/// Sound effects stop just before the clip plays.
		/// </summary>
		public void Voice( string key, int num )
		{
			CardStructure st = CardStructure.Get( key );
			if( st == null || st.Voice1AbInfo == null ){
				return;
			}
			AssetBundleInfoStructure abInfo = null;
			switch( num ){
			case 1:
				abInfo = st.Voice1AbInfo;
				break;
			case 2:
				abInfo = st.Voice2AbInfo;
				break;
			case 3:
				abInfo = st.Voice3AbInfo;
				break;
			case 4:
				abInfo = st.Voice4AbInfo;
				break;
			default:
				abInfo = st.Voice1AbInfo;
				break;
			}
			var abRequest = new Utility.Server.AssetBundleRequestManager<AudioClip>( abInfo );
			abRequest.SetCallback( ( result ) => {
				if( result == null ){
					return;
				}
				SoundManager.Instance.StopSE();
				SoundManager.Instance.PlayVoice( result );
			});

			StartCoroutine( abRequest.Load( null, false, true ) );
		}

		/// <summary>
		/// The coroutine ends once the flash reaches full brightness after startTime; the fade back
		/// over endTime runs on without being waited for.
		/// </summary>
		public Coroutine Flash( float startTime, float endTime ){
			return StartCoroutine( DoFlash( startTime, endTime ) );
		}

		public IEnumerator DoFlash( float startTime, float endTime ){
			FlashObj.SetActive( true );
			// Snapping alpha to 0 first makes every flash start from clear.
			TweenAlpha.Begin( FlashObj, 0.0f, 0.0f );
			TweenAlpha.Begin( FlashObj, startTime, 1.0f );

			yield return new WaitForSeconds( startTime );
			TweenAlpha.Begin( FlashObj, endTime, 0.0f );
		}


		public void StopAutoPlay(){
		}

		/// <summary>
		/// The raised window sits at y 0 and the lowered one at DOWN_WINDOW_POSITION_Y.
		/// </summary>
		public Coroutine ShowMessageWindow( float y ){
			StopAutoPlay();
			return StartCoroutine( _MoveMessageWindow( y ) );
		}

		public Coroutine ShowMessageWindow()
		{
			StopAutoPlay();
			return ShowMessageWindow( 0f );
		}

		public Coroutine HideMessageWindow( float y ){
			StopAutoPlay();
			return StartCoroutine( _MoveMessageWindow( y ) );
		}

		public Coroutine HideMessageWindow()
		{
			StopAutoPlay();
			return HideMessageWindow( DOWN_WINDOW_POSITION_Y );
		}

		/// <summary>
		/// The caller supplies all iTween arguments; the back log is hidden at once rather than
		/// after the move.
		/// </summary>
		public void HideMessageWindow( Hashtable args )
		{
			iTween.MoveTo(
				MessageWindow,
				args
			);
			var mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
			mwo.BackLogParts.SetActive( false );
		}

		/// <summary>
		/// Does nothing when the window is already at y, compared exactly. Otherwise it tweens over
		/// 0.5 s with EndMoveWindow called on completion, hides the back log at once when moving
		/// down, and returns after 0.6 s so the tween has ended.
		/// </summary>
		private IEnumerator _MoveMessageWindow( float y )
		{
			if( MessageWindow.transform.localPosition.y == y ){
				yield break;
			}
			iTween.MoveTo( MessageWindow,
				iTween.Hash(
					"y", y,
					"time",  0.5f,
					"islocal", true,
					"oncomplete", "EndMoveWindow",
					"oncompletetarget", gameObject
				)
			);
			if( y == DOWN_WINDOW_POSITION_Y ){
				var mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
				mwo.BackLogParts.SetActive( false );
			}
			yield return new WaitForSeconds( 0.6f );
		}

		public void hideBackLog(){
			var mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
			mwo.BackLogParts.SetActive( false );
		}

		/// <summary>
		/// Completion step of a window move. After a move down, the overlay fades out over 0.3 s,
		/// the skip button hides, and the overlay is deactivated with its color reset to alpha 0.6
		/// for the next use. After a move up, the overlay fades from 0 to 0.6, skip returns unless
		/// NoSkipBtn is set, and the back log shows. Both overlay paths destroy the TweenAlpha.
		/// </summary>
		public IEnumerator EndMoveWindow()
		{
			if( MessageWindow.transform.localPosition.y == DOWN_WINDOW_POSITION_Y ){
				if( Overlay != null ){
					TweenAlpha.Begin( Overlay, 0.3f, 0f );
					yield return new WaitForSeconds( 0.3f );
					SkipBtn.SetActive( false );
					Overlay.SetActive( false );
					Overlay.GetComponent<UISprite>().color = new Color( 1f, 1f, 1f, 0.6f );
					var tweenAlpha = Overlay.GetComponent<TweenAlpha>();
					Destroy( tweenAlpha );
				} else {
					yield return new WaitForSeconds( 0.3f );
					SkipBtn.SetActive( false );
				}
			} else {
				if( Overlay != null ){
					Overlay.GetComponent<UISprite>().color = new Color( 1f, 1f, 1f, 0f );
					Overlay.SetActive( true );
					TweenAlpha.Begin( Overlay, 0.3f, 0.6f );
					yield return new WaitForSeconds( 0.3f );
					var tweenAlpha = Overlay.GetComponent<TweenAlpha>();
					Destroy( tweenAlpha );

					if( ! NoSkipBtn ){
						if( ! SkipBtn.activeSelf ){
							SkipBtn.SetActive( true );
						}
					}
				} else {
					yield return new WaitForSeconds( 0.3f );
					if( ! NoSkipBtn ){
						if( ! SkipBtn.activeSelf ){
							SkipBtn.SetActive( true );
						}
					}
				}

				var mwo = MessageWindow.GetComponent<Story.MessageWindowObject>();
				mwo.BackLogParts.SetActive( true );
			}
		}


		/// <summary>
		/// Clears earlier pointer tweens, then starts the animation for the menu key; other keys
		/// leave the pointer still.
		/// </summary>
		public virtual void AddTween( GameObject obj, string menu )
		{
			resetTween( obj );
			if( menu == FINGER_MENU_SKILL ){
				fingerSkillScale( obj );
			} else if( menu == FINGER_MENU_ITEM ){
				fingerItemMove( obj );
			}
		}

		/// <summary>
		/// Removing these components stops any loop left from a previous AddTween, so loops do not
		/// stack.
		/// </summary>
		private void resetTween( GameObject obj )
		{
			if( obj.GetComponent<iTween>() != null ){
				GameObject.Destroy( obj.GetComponent<iTween>() );
			}
			if( obj.GetComponent<TweenScale>() != null ){
				GameObject.Destroy( obj.GetComponent<TweenScale>() );
			}
			if( obj.GetComponent<TweenPosition>() != null ){
				GameObject.Destroy( obj.GetComponent<TweenPosition>() );
			}
			if( obj.GetComponent<UIButtonScale>() != null ){
				GameObject.Destroy( obj.GetComponent<UIButtonScale>() );
			}
		}

		/// <summary>
		/// Half of a looping pointer animation: snaps to 1.5 times rest scale and 40 units left,
		/// then eases back to rest scale over 0.8 s. fingerSkillLeft then moves it 40 right over
		/// 0.8 s and calls this again, so x 100 jumps to 60 and glides back to 100 each cycle. The
		/// chain runs until resetTween removes the iTween.
		/// </summary>
		private void fingerSkillScale( GameObject obj )
		{
			Vector3 pos = obj.transform.localPosition;
			TweenScale.Begin( obj, 0.0f, FINGER_DEFAULT_SCALE * 1.5f );
			TweenPosition.Begin( obj, 0.0f, new Vector3( pos.x - 40f, pos.y, pos.z ) );
			iTween.ScaleTo( obj,
				iTween.Hash(
					"x", FINGER_DEFAULT_SCALE.x,
					"y", FINGER_DEFAULT_SCALE.y,
					"z", FINGER_DEFAULT_SCALE.z,
					"islocal", true,
					"time",  0.8f,
					"easetype", iTween.EaseType.easeOutQuint,
					"oncompletetarget", gameObject,
					"oncomplete", "fingerSkillLeft",
					"oncompleteparams", obj
				)
			);
		}

		private void fingerSkillLeft( GameObject obj )
		{
			Vector3 pos = obj.transform.localPosition;
			iTween.MoveTo( obj,
				iTween.Hash(
					"x", pos.x + 40f,
					"islocal", true,
					"time",  0.8f,
					"oncompletetarget", gameObject,
					"oncomplete", "fingerSkillScale",
					"oncompleteparams", obj
				)
			);
		}

		/// <summary>
		/// Stops a running alpha tween and snaps to opaque, then bobs the pointer 20 units up and
		/// back every 0.4 s using iTween's ping-pong loop.
		/// </summary>
		private void fingerItemMove( GameObject obj )
		{
			if( obj.GetComponent<TweenAlpha>() != null ){
				obj.GetComponent<TweenAlpha>().StopAllCoroutines();
				TweenAlpha.Begin( obj, 0.0f, 1.0f );
			}
			Vector3 pos = obj.transform.localPosition;

			iTween.MoveTo( obj,
				iTween.Hash(
					"y", pos.y + 20f,
					"islocal", true,
					"time",  0.4f,
					"easetype", iTween.EaseType.linear,
					"looptype", iTween.LoopType.pingPong
				)
			);
		}

		/// <summary>
		/// Must run before the slot methods, since it creates AvailTypes; FrontAvailTypes omits
		/// "Bg". The skip handler is attached once, and later calls re-enable the message component
		/// that Skip disables.
		/// </summary>
		public virtual void Init()
		{
			AvailTypes = new List<string>{
				"Bg",
				"Left",
				"Center",
				"Right"
			};
			FrontAvailTypes = new List<string>{
				"Left",
				"Center",
				"Right"
			};

			User = Singleton<G>.Instance.User;
			if( SkipBtn != null ){
				if( SkipBtn.GetComponent<UIButtonMessage>() == null ){
					SetButtonEvent(SkipBtn, "OnClick", gameObject, "Skip", false);
				} else {
					SkipBtn.GetComponent<UIButtonMessage>().enabled = true;
				}
			}

			// The takeover popup is wired only when NoConfirmBtn is false and the user has not
			// finished the tutorial.
			if( ! NoConfirmBtn && ! Singleton<G>.Instance.User.St.EndTutorial ){

				var takeoverInputObj = Confirm.transform.FindChild("Popup/Content/InputTakeoverArea").gameObject.GetComponent<UIInput>();
				var passwordInputObj = Confirm.transform.FindChild("Popup/Content/InputPasswordArea").gameObject.GetComponent<UIInput>();
				takeoverInputObj.type = UIInput.KeyboardType.Default;
				passwordInputObj.type = UIInput.KeyboardType.Default;

				Transform BtnTakeover = Confirm.transform.FindChild("Popup/Content/BtnTakeover");
				Transform BtnClose = Confirm.transform.FindChild("Popup/Content/BtnClose");

				if( BtnTakeover != null && BtnTakeover.gameObject != null ){
					SetButtonEvent(BtnTakeover.gameObject, "OnClick", gameObject, "TakeoverBtnClick", true);
				}
				if( BtnClose != null && BtnClose.gameObject != null ){
					SetButtonEvent(BtnClose.gameObject, "OnClick", gameObject, "OnClickClosePopupBtn", true);
				}

				if( ConfirmBtn != null){
					ConfirmBtn.SetActive(true);
					SetButtonEvent(ConfirmBtn, "OnClick", gameObject, "OnClickConfirmBtn", true);
				}
			}
		}

		#region Event
		/// <summary>
		/// Disabling the button message blocks repeated presses; after 0.3 s the NoSkip indicator
		/// shows and the scene changes.
		/// </summary>
		public virtual void Skip( GameObject go )
		{
			SoundManager.Instance.PlaySE("SE010");
			if( SkipBtn.GetComponent<UIButtonMessage>() != null ){
				SkipBtn.GetComponent<UIButtonMessage>().enabled = false;
			}
			StartCoroutine( SetTimeout( () => {
				Transform NoSkip = SkipBtn.transform.parent.transform.FindChild( "NoSkip" );
				if( NoSkip != null ){
					NoSkip.gameObject.SetActive( true );
				}
				GoNextScene();
			} ,0.3f) );
		}
		#endregion

		#region MiniRine
		/// <summary>
		/// Creates the mini message window from its prefab on first use, activates it and parents
		/// it under UIParts. After DestroyMiniRineMessageWindow, the destroyed object compares
		/// equal to null, so the next access creates a new one.
		/// </summary>
		public GameObject MiniRineDiv {
			get{
				if( _mrmw == null ){
					_mrmw = GetInstantiate( MiniRineMessageWindow );
					if( ! _mrmw.activeSelf ){
						_mrmw.SetActive( true );
					}
					_mrmw.transform.parent = UIParts.transform;
				}
				return _mrmw;
			}
		}

		public Story.MiniRineMessageWindowObject MiniRineScript {
			get{
				if( _mrmwo == null ){
					_mrmwo = MiniRineDiv.GetComponent<Story.MiniRineMessageWindowObject>();
				}
				// Reparented on every access, so the window stays under UIParts.
				_mrmwo.transform.parent = UIParts.transform;
				return _mrmwo;
			}
		}

		public Coroutine AppearMiniRineMessageWindow(){
			return AppearMiniRineMessageWindow( 1f );
		}

		public Coroutine AppearMiniRineMessageWindow( float size ){
			return StartCoroutine( appearMiniRineMessageWindow( size ) );
		}

		/// <summary>
		/// Resets scale to 1 and shrinks Rine only for sizes below 1, then waits for the window to
		/// move to the centre.
		/// </summary>
		private IEnumerator appearMiniRineMessageWindow( float size ){
			MiniRineDiv.transform.parent = UIParts.transform;
			MiniRineDiv.transform.localScale = new Vector3( 1f, 1f, 1f );
			if( size < 1f ){
				MiniRineScript.ChangeRineSize( size );
			}
			yield return StartCoroutine( MiniRineScript.MoveToCenter() );
		}

		public void DestroyMiniRineMessageWindow(){
			Destroy( MiniRineDiv );
			Destroy( MiniRineScript );
		}

		/// <summary>
		/// Same type, wait and clear order as ShowMessage, applied to the mini window.
		/// </summary>
		public IEnumerator ShowMessageMiniRine( string text, int size, float interval, bool noRemoveText ) {
			MiniRineScript.Init( text, size, interval );
			MiniRineScript.StartAnimation();
			while( MiniRineScript.OnMessageAnimation ){
				yield return null;
			}
			if( ! noRemoveText) {
				MiniRineScript.MessageLabel.text = string.Empty;
			}
			MiniRineScript.StoryIcon.SetActive( false );
		}

		public Coroutine MMiniRine( string text, int size = 15, float interval = 0.025f ){
			return StartCoroutine( ShowMessageMiniRine( text, size, interval, false ) );
		}
		#endregion

		#region Emoticon
		public Coroutine Emoticon( string type, Vector3 position ){
			return Emoticon( type, position, 0f, "normal", 0f, 1f);
		}

		public Coroutine Emoticon( string type, Vector3 position, float rotate ){
			return Emoticon( type, position, rotate, "normal", 0f, 1f);
		}

		public Coroutine Emoticon( string type, Vector3 position, float rotate, string animationType, float time ){
			return StartCoroutine( _Emoticon( type, position, rotate, animationType, time, 1f ) );
		}

		public Coroutine Emoticon( string type, Vector3 position, float rotate, string animationType, float time, float size ){
			return StartCoroutine( _Emoticon( type, position, rotate, animationType, time, size ) );
		}

		/// <summary>
		/// Reuses one emoticon instance, hiding it first so it reappears; when the sprite name is
		/// not in its atlas the instance is destroyed and the next call recreates it. Scale is the
		/// sprite size times 0.75 times size, e.g. 64x48 at size 1 gives 48x36, and rotate sets the
		/// world z rotation in degrees.
		/// </summary>
		private IEnumerator _Emoticon( string type, Vector3 position, float rotate, string animationType, float time, float size ){
			if( _emoticon == null ){
				_emoticon = GetInstantiate( EmoticonPrefab );
			}
			if( _emoticon.activeSelf ){
				_emoticon.SetActive( false );
			}
			UISprite sprite = _emoticon.GetComponent<UISprite>();
			UIAtlas.Sprite image = sprite.atlas.GetSprite( type );
			if( image == null ){
				Destroy( _emoticon );
				yield break;
			}
			sprite.spriteName = type;
			_emoticon.transform.parent = UIParts.transform;
			_emoticon.transform.localScale = new Vector3( image.outer.width * 0.75f * size, image.outer.height * 0.75f * size, 1f );
			_emoticon.transform.localPosition = position;
			_emoticon.transform.rotation = Quaternion.Euler( 0f, 0f, rotate );
			if( animationType == "fadein" ){
				_emoticon.SetActive( true );
				iTween.FadeFrom(
					_emoticon,
					iTween.Hash(
						"alpha", 0,
						"time",   time
					)
				);
				yield return new WaitForSeconds( time );
			} else {
				_emoticon.SetActive( true );
			}
		}

		public Coroutine CloseEmoticon(){
			return CloseEmoticon( "normal", 0f );
		}

		public Coroutine CloseEmoticon( string animationType, float time ){
			return StartCoroutine( _CloseEmoticon( animationType, time ) );
		}

		/// <summary>
		/// "fadeout" tweens for time seconds before hiding; any other type hides at once.
		/// </summary>
		private IEnumerator _CloseEmoticon( string animationType, float time ){
			if( animationType == "fadeout" ){
				iTween.FadeTo(
					_emoticon,
					iTween.Hash(
						"alpha", 1,
						"time",   time
					)
				);
				yield return new WaitForSeconds( time );
			}
			_emoticon.SetActive( false );
		}
		#endregion

		#region SpriteAnimation
		/// <summary>
		/// The default position sits at z -111.
		/// </summary>
		public Coroutine SpriteAnimation( string spritePrefix, int framerate, bool loop ){
			return SpriteAnimation( spritePrefix, framerate, loop, new Vector3( 0f, 0f, ( -111f ) ) );
		}
		public Coroutine SpriteAnimation( string spritePrefix, int framerate, bool loop, Vector3 position ){
			return StartCoroutine( _SpriteAnimation( spritePrefix, framerate, loop, position ) );
		}

		/// <summary>
		/// Plays frames named spritePrefix plus a number on the single reused instance, which is
		/// destroyed if frame "01" or the animation component is missing. Scale comes from the
		/// first frame times 0.75. A non-looping animation is waited out and then hidden; a looping
		/// one stays until CloseSpriteAnimation.
		/// </summary>
		private IEnumerator _SpriteAnimation( string spritePrefix, int framerate, bool loop, Vector3 position ){
			if( _spriteAnimation == null ){
				_spriteAnimation = GetInstantiate( SpriteAnimationPrefab );
			}
			UISprite sprite = _spriteAnimation.GetComponent<UISprite>();
			UIAtlas.Sprite image = sprite.atlas.GetSprite( spritePrefix + "01" );
			if( image == null ){
				Destroy( _spriteAnimation );
				yield break;
			}
			UISpriteAnimation spAnime = _spriteAnimation.GetComponent<UISpriteAnimation>();
			if( spAnime == null ){
				Destroy( _spriteAnimation );
				yield break;
			}
			if( _spriteAnimation.activeSelf ){
				_spriteAnimation.SetActive( false );
			}
			spAnime.loop = loop;
			spAnime.namePrefix = spritePrefix;
			spAnime.framesPerSecond = framerate;
			_spriteAnimation.transform.parent = UIParts.transform;
			_spriteAnimation.transform.localPosition = position;
			_spriteAnimation.transform.localScale = new Vector3( image.outer.width * 0.75f, image.outer.height * 0.75f, 1f );
			spAnime.Reset();
			_spriteAnimation.SetActive( true );

			if( ! loop ){
				while( ! loop && spAnime.isPlaying ){
					yield return null;
				}
				CloseSpriteAnimation();
			}
		}

		public void CloseSpriteAnimation(){
			_spriteAnimation.SetActive( false );
		}
		#endregion

		#region Oders
		/// <summary>
		/// Drops the atlas references and destroys the material made by texture2Atlas, since a
		/// material created at runtime is not destroyed along with the object.
		/// </summary>
		public void OnDestroy()
		{
			Atlas = null;
			Atlas2 = null;
			Atlas3 = null;
			Atlas4 = null;
			Atlas5 = null;
			Texture1 = null;
			if( Texture1Material != null ){
				Destroy( Texture1Material );
				Texture1Material = null;
			}
		}


		/// <summary>
		/// Asks for confirmation first; yes opens the takeover popup, and no leaves it closed.
		/// </summary>
		public void OnClickConfirmBtn()
		{
			Confirm.SetActive(false);
			PopupArea.Instance.Show2(
				FormatText.HIKITSUGI_PLAY_DATA,
				"はい",
				() => {
					OnClickOpenPopupBtn();
				},
				"いいえ",
				() => {
					// nothing
				}
			);
		}

		/// <summary>
		/// The pressed button's parent holds the input areas. If either label still shows its
		/// placeholder text, an error popup appears instead of a request. On success the popup
		/// closes and pressing OK sets ShouldInit; a failed result does nothing here.
		/// </summary>
		public void TakeoverBtnClick(GameObject go)
		{
			GameObject popupObj = go.transform.parent.gameObject;
			var takeoverCode = popupObj.transform.FindChild("InputTakeoverArea/TakeoverArea").gameObject.GetComponent<UILabel>().text;
			var password = popupObj.transform.FindChild("InputPasswordArea/PasswordArea").gameObject.GetComponent<UILabel>().text;

			if( takeoverCode=="引き継ぎコードを入力" || password=="パスワードを入力") {
				PopupArea.Instance.Show( FormatText.HIKITSUGI_ERROR, null );
				return;
			}

			var request = new IDTakeOver();
			request.St.TakeoverCode = takeoverCode;
			request.St.TakeoverPassword = password;
			StartCoroutine(
				request.Process( ( result ) => {
					if( result ){
						this.Confirm.SetActive(false);
						PopupArea.Instance.Show(
							FormatText.SUCCESS_HIKITSUGI,
							"OK",
							() => {
								Singleton<G>.Instance.ShouldInit = true;
							}
						);
					}
				})
			);
		}

		/// <summary>
		/// Slides the popup to x 0 over 0.2 s while the background fades from 0 to 0.8 alpha over
		/// 0.4 s and the popup from 0 to 0.8 over 0.1 s.
		/// </summary>
		public void OnClickOpenPopupBtn()
		{
			Confirm.SetActive(true);

			iTween.MoveTo(
				Confirm.transform.FindChild("Popup").gameObject,
				iTween.Hash(
					"x", 0,
					"easeType", iTween.EaseType.linear,
					"islocal", true,
					"time",  0.2f
				)
			);
			TweenAlpha.Begin( Confirm.transform.FindChild("Background").gameObject, 0.0f, 0.0f);
			TweenAlpha.Begin( Confirm.transform.FindChild("Background").gameObject, 0.4f, 0.8f);

			TweenAlpha.Begin( Confirm.transform.FindChild("Popup").gameObject, 0.0f, 0.0f);
			TweenAlpha.Begin( Confirm.transform.FindChild("Popup").gameObject, 0.1f, 0.8f);
		}

		/// <summary>
		/// Slides the popup out to x 600, where the next open starts its slide back, and
		/// deactivates Confirm through CloseConfirmPopup when the slide ends.
		/// </summary>
		public void OnClickClosePopupBtn()
		{
			TweenAlpha.Begin( Confirm.transform.FindChild("Background").gameObject, 0.1f, 0.0f);
			iTween.MoveTo(
				Confirm.transform.FindChild("Popup").gameObject,
				iTween.Hash(
					"x", 600,
					"easeType", iTween.EaseType.linear,
					"islocal", true,
					"time",  0.2f,
					"oncompletetarget", gameObject,
					"oncomplete", "CloseConfirmPopup"
				)
			);
		}

		public void CloseConfirmPopup()
		{
			Confirm.SetActive(false);
		}

		/// <summary>
		/// Started and stopped by name because StopCoroutine with a string only ends coroutines
		/// started with the same string form, so StartAnimation must be launched through Play for
		/// Stop to end it.
		/// </summary>
		public void Play(){
			StartCoroutine( "StartAnimation" );
		}

		public void Stop(){
			StopCoroutine( "StartAnimation" );
		}

		/// <summary>
		/// Starts a coroutine method named StartScriptAnimation on this behaviour, passing the
		/// script list as its single argument.
		/// </summary>
		public void ScriptPlay( List<StoryScriptStructure> scripts )
		{
			StartCoroutine( "StartScriptAnimation", scripts );
		}

		/// <summary>
		/// The story script itself, written by each subclass as a sequence of yields on the helpers
		/// above.
		/// </summary>
		public abstract IEnumerator StartAnimation();
		#endregion
	}
}
