/*
 * Plays one scripted story scene as a Unity coroutine. StartAnimation fills VoiceIds and
 * AtlasList, waits for InitAtlas, and builds speaker and image handles from the loaded atlases. It
 * then steps through the background, the character slots, the voices and the message lines in a
 * fixed order. Each yield return holds the script until that step (a nested coroutine, a message,
 * an animation or a WaitForSeconds) has finished, while calls passed to StartCoroutine without
 * yield, such as the BGM changes and the opening fade, run alongside the script. The scene ends
 * with BattleTransition, a short wait and GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C
{
	/// <summary>
	/// The helpers called below (Character, Image, Show, Scene, Animate, M and others) and the
	/// VoiceIds, AtlasList and atlas fields all come from StoryBase; this class only overrides the
	/// script.
	/// </summary>
	public class TutorialV2_5 : StoryBase
	{

		public
		TutorialV2_5()
		{
		}

		public
		override IEnumerator StartAnimation()
		{
			// Holds the thirteen ids passed to PlayStoryVoice in this scene, each played once, so
			// a voiced line that is added or removed needs a matching change here.
			VoiceIds = new List<string>(){"256","257","300","365","390","419","421","530","603","604","630","5244","5245"};
			// AtlasList is set before InitAtlas runs, and InitAtlas is awaited before any Image
			// call, because the images below read Atlas, Atlas4 and Atlas5.
			AtlasList = new List<string>(){ "StoryBase" , "" , "" , "StoryBase" , "TutorialV2" };
			yield return StartCoroutine( InitAtlas() );
			StoryCharacter		_character	= Character( "？？？？" , "ffffff" );
			StoryCharacter		_asmodeus	= Character( "アスモデウス" , "ffffff" );
			StoryCharacter		_rine	= Character( "リィネ" , "ffffff" );
			// Sizes passed to Image: the background uses 320 x 265, bodies use _card_size (250 x
			// 230), faces use one size per character (Rine 70 x 63, Asmodeus 60 x 50, Magi 30 x
			// 30), and the monster uses _card_size6 (300 x 230).
			Vector2		_bg_size	= new Vector2( 320f , 265f );
			Vector2		_card_size	= new Vector2( 250f , 230f );
			Vector2		_card_size2	= new Vector2( 320f , 230f );
			Vector2		_card_size3	= new Vector2( 240f , 240f );
			Vector2		_card_size4	= new Vector2( 350f , 250f );
			Vector2		_card_size5	= new Vector2( 240f , 240f );
			Vector2		_card_size6	= new Vector2( 300f , 230f );
			Vector2		_face_size	= new Vector2( 70f , 63f );
			Vector2		_face_size2	= new Vector2( 60f , 50f );
			Vector2		_face_size3	= new Vector2( 30f , 30f );
			// Only the background and the monster come from Atlas5 and Atlas4; every character
			// body and face comes from Atlas.
			StoryImage		_bg	= Image( "Tutorial05" , _bg_size , Atlas5 );
			StoryImage		_monster	= Image( "monster_01" , _card_size6 , Atlas4 );
			StoryImage		_asmo	= Image( "asmo_base" , _card_size , Atlas );
			StoryImage		_asmo_redeye	= Image( "asmo_redeye" , _card_size , Atlas );
			StoryImage		_asmo_normal	= Image( "asmo_normal" , _face_size2 , Atlas );
			StoryImage		_asmo_angry	= Image( "asmo_angry" , _face_size2 , Atlas );
			StoryImage		_asmo_lonely	= Image( "asmo_lonely" , _face_size2 , Atlas );
			StoryImage		_asmo_sad	= Image( "asmo_sad" , _face_size2 , Atlas );
			StoryImage		_asmo_shy	= Image( "asmo_shy" , _face_size2 , Atlas );
			StoryImage		_asmo_shyero	= Image( "asmo_shyero" , _face_size2 , Atlas );
			StoryImage		_asmo_smile	= Image( "asmo_smile" , _face_size2 , Atlas );
			StoryImage		_asmo_surprise	= Image( "asmo_surprise" , _face_size2 , Atlas );
			StoryImage		_asmo_zitome	= Image( "asmo_zitome" , _face_size2 , Atlas );
			StoryImage		_asmo_kiss	= Image( "asmo_kiss" , _face_size2 , Atlas );
			StoryImage		_magi	= Image( "magi_base" , _card_size , Atlas );
			StoryImage		_magi_normal	= Image( "magi_normal" , _face_size3 , Atlas );
			StoryImage		_magi_angry	= Image( "magi_angry" , _face_size3 , Atlas );
			StoryImage		_magi_kirari	= Image( "magi_kirari" , _face_size3 , Atlas );
			StoryImage		_magi_komaru	= Image( "magi_komaru" , _face_size3 , Atlas );
			StoryImage		_magi_niyari	= Image( "magi_niyari" , _face_size3 , Atlas );
			StoryImage		_magi_sad	= Image( "magi_sad" , _face_size3 , Atlas );
			StoryImage		_magi_shy	= Image( "magi_shy" , _face_size3 , Atlas );
			StoryImage		_magi_smile	= Image( "magi_smile" , _face_size3 , Atlas );
			StoryImage		_magi_surprise	= Image( "magi_surprise" , _face_size3 , Atlas );
			StoryImage		_magi_zitome	= Image( "magi_zitome" , _face_size3 , Atlas );
			StoryImage		_magi_ase	= Image( "magi_ase" , _face_size3 , Atlas );
			StoryImage		_rin	= Image( "rine_base" , _card_size , Atlas );
			// Rine's face names have no character prefix, unlike the asmo_ and magi_ entries, so
			// they are requested from Atlas by bare names such as nomal.
			StoryImage		_rin_nomal	= Image( "nomal" , _face_size , Atlas );
			StoryImage		_rin_angry01	= Image( "angry01" , _face_size , Atlas );
			StoryImage		_rin_angry02	= Image( "angry02" , _face_size , Atlas );
			StoryImage		_rin_ase	= Image( "ase" , _face_size , Atlas );
			StoryImage		_rin_kira01	= Image( "kira01" , _face_size , Atlas );
			StoryImage		_rin_kira02	= Image( "kira02" , _face_size , Atlas );
			StoryImage		_rin_komaru01	= Image( "komaru01" , _face_size , Atlas );
			StoryImage		_rin_komaru02	= Image( "komaru02" , _face_size , Atlas );
			StoryImage		_rin_komaru03	= Image( "komaru03" , _face_size , Atlas );
			StoryImage		_rin_other01	= Image( "other01" , _face_size , Atlas );
			StoryImage		_rin_other02	= Image( "other02" , _face_size , Atlas );
			StoryImage		_rin_sad01	= Image( "sad01" , _face_size , Atlas );
			StoryImage		_rin_sad02	= Image( "sad02" , _face_size , Atlas );
			StoryImage		_rin_sad03	= Image( "sad03" , _face_size , Atlas );
			StoryImage		_rin_sad04	= Image( "sad04" , _face_size , Atlas );
			StoryImage		_rin_shock	= Image( "shock" , _face_size , Atlas );
			StoryImage		_rin_smile01	= Image( "smile01" , _face_size , Atlas );
			StoryImage		_rin_smile02	= Image( "smile02" , _face_size , Atlas );
			StoryImage		_rin_strong	= Image( "strong" , _face_size , Atlas );
			StoryImage		_rin_surprise01	= Image( "surprise01" , _face_size , Atlas );
			StoryImage		_rin_surprise02	= Image( "surprise02" , _face_size , Atlas );
			StoryImage		_rin_tere01	= Image( "tere01" , _face_size , Atlas );
			StoryImage		_rin_tere02	= Image( "tere02" , _face_size , Atlas );
			StoryImage		_rin_tere03	= Image( "tere03" , _face_size , Atlas );
			// Started without yield, so the BGM change runs while the background is set.
			StartCoroutine( SoundManager.Instance.ChangeBGM("Kanashii") );
			Bg( _bg );
			// The fade also runs alongside; the one-second wait gives it time before the first
			// character fades in.
			StartCoroutine( FadeIn(0.1f) );
			yield return new WaitForSeconds( 1f );
			// Each speaking turn follows one order: Show fills a slot with a body and a face, the
			// voice starts, and the script waits on M, so every voice starts together with its own
			// line.
			Show( "Center" , _rin , _rin_komaru03 );
			yield return Animate( "Center" , "fadein" );
			yield return new WaitForSeconds( 1f );
			SoundManager.Instance.PlayStoryVoice( "256" );
			yield return M( _rine , "だーれもいないぞ。\nみんな封印されてしまったのではないか？" );
			// After Center animates moveleft, Scene is called on Center with the same images
			// before Right is shown; this Scene-then-Show order repeats whenever the speaker
			// changes slot.
			yield return Animate( "Center" , "moveleft" );
			Scene( "Center" , _rin , _rin_komaru03 );
			Show( "Right" , _asmo , _asmo_angry );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "390" );
			yield return M( _asmodeus , "何者かの気配が\nこの辺りからしたのですが……。" );
			// The fade-out is not awaited, so the next lines play while the music fades; the new
			// BGM only starts after the scream.
			StartCoroutine( SoundManager.Instance.FadeOutBGM() );
			Show( "Right" , _asmo , _asmo_angry );
			SoundManager.Instance.PlayStoryVoice( "5244" );
			yield return M( _asmodeus , "待って！静かに……。" );
			yield return new WaitForSeconds( 1f );
			SoundManager.Instance.PlaySE( "SE139" );
			Show( "Right" , _asmo , _asmo_surprise );
			SoundManager.Instance.PlayStoryVoice( "5245" );
			yield return M( _asmodeus , "！！" , 26 , 0.025f );
			Scene( "Right" , _asmo , _asmo_surprise );
			Show( "Center" , _rin , _rin_surprise01 );
			SoundManager.Instance.PlayStoryVoice( "630" );
			yield return M( _rine , "どうしたアスモ？\nも、もう白い光はごめんなのだ！" );
			Scene( "Center" , _rin , _rin_surprise01 );
			Show( "Right" , _asmo , _asmo_surprise );
			SoundManager.Instance.PlayStoryVoice( "603" );
			yield return M( _asmodeus , "今、何かが聞こえました……。こっち！" );
			SoundManager.Instance.PlayStoryVoice( "421" );
			yield return M( _character , "きゃぁぁ〜〜！！！" , 22 , 0.025f );
			StartCoroutine( SoundManager.Instance.ChangeBGM("ArenaBattle") );
			Scene( "Right" , _asmo , _asmo_surprise );
			Show( "Center" , _rin , _rin_surprise01 );
			SoundManager.Instance.PlayStoryVoice( "300" );
			yield return M( _rine , "悲鳴！" );
			Scene( "Center" , _rin , _rin_surprise01 );
			Show( "Right" , _asmo , _asmo_angry );
			SoundManager.Instance.PlayStoryVoice( "604" );
			yield return M( _asmodeus , "行きましょう、魔王さま！" );
			// Both characters fade out and are hidden before the background fades, so the
			// background fades out, stays out for one second and fades back in with empty slots.
			yield return Animate( "Center" , "fadeout" );
			yield return Animate( "Right" , "fadeout" );
			Hide( "Center" );
			Hide( "Right" );
			yield return Animate( "Bg" , "fadeout" );
			yield return new WaitForSeconds( 1f );
			yield return Animate( "Bg" , "fadein" );
			Show( "Center" , _magi , _magi_surprise );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "419" );
			yield return M( _character , "はわわわわ…！！" );
			yield return Animate( "Center" , "moveleft" );
			Scene( "Center" , _magi , _magi_surprise );
			// Only a body image is passed here, so the monster gets no face image.
			Show( "Right" , _monster );
			yield return Animate( "Right" , "fadein" , 2f );
			Scene( "Right" , _monster );
			Show( "Center" , _magi , _magi_komaru );
			SoundManager.Instance.PlayStoryVoice( "530" );
			yield return M( _character , "私なんて、食べてもおいしくないです〜！" );
			yield return Animate( "Center" , "fadeout" );
			yield return Animate( "Right" , "fadeout" );
			Hide( "Center" );
			Hide( "Right" );
			Show( "Center" , _asmo , _asmo_angry );
			yield return Animate( "Center" , "fadein" );
			yield return new WaitForSeconds( 1f );
			SoundManager.Instance.PlayStoryVoice( "365" );
			yield return M( _asmodeus , "魔獣が、悪魔を襲っている！？" );
			yield return Animate( "Center" , "moveleft" );
			Scene( "Center" , _asmo , _asmo_angry );
			Show( "Right" , _rin , _rin_angry01 );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "257" );
			yield return M( _rine , "とにかく助けるぞ！" );
			// BattleTransition is not awaited; the half-second wait lets it begin before
			// GoNextScene, which is the last step of the script.
			BattleTransition();
			yield return new WaitForSeconds( 0.5f );
			GoNextScene();
		}
	}
}
