/*
 * Plays the tutorial scene that comes after the previous one as a Unity coroutine, built the same
 * way but adding a player choice and the player's last card. StartAnimation sets VoiceIds and
 * AtlasList, awaits InitAtlas and InitCardTexture, creates the speakers and images, and then runs
 * the dialogue step by step. Each yield return holds the script until that message, animation or
 * wait has finished. Partway through, a Choice splits the flow into two branches that each clear
 * the stage and then join again for the rest of the conversation, which ends with GoNextScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace C
{
	/// <summary>
	/// Like the previous scene, this class only overrides StartAnimation and relies on StoryBase
	/// for every helper and field it uses.
	/// </summary>
	public class TutorialV2_6 : StoryBase
	{

		public
		TutorialV2_6()
		{
		}

		public
		override IEnumerator StartAnimation()
		{
			// Lists each of the 33 distinct ids passed to PlayStoryVoice in this scene exactly
			// once; 403 is played three times but appears only once, so a new voiced line needs an
			// entry only if its id is not listed yet.
			VoiceIds = new List<string>(){"94","142","258","260","261","262","263","264","338","383","386","387","390","403","405","407","410","411","421","423","424","436","605","5246","5247","5248","5249","5250","5251","5252","5253","5255","5256"};
			AtlasList = new List<string>(){ "StoryBase" , "" , "" , "StoryBase" , "TutorialV2" };
			yield return StartCoroutine( InitAtlas() );
			StoryCharacter		_character	= Character( "？？？？" , "ffffff" );
			StoryCharacter		_asmodeus	= Character( "アスモデウス" , "ffffff" );
			StoryCharacter		_rine	= Character( "リィネ" , "ffffff" );
			StoryCharacter		_magiCharacter	= Character( "マギ" , "ffffff" );
			// The speaker name is read from Card.Name of GetLastUcard's result when the speaker is
			// created; GetLastUcard is called again for InitCardTexture, so the name and the
			// texture both come from whatever card that call returns at that time.
			StoryCharacter		_cardCharacter	= Character( User.St.GetLastUcard().Card.Name , "ffffff" );
			// Same size table as the previous scene: both backgrounds use _bg_size, the monster
			// uses _card_size6, bodies use _card_size, and each character has its own face size.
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
			// Awaited like InitAtlas, so the card texture is loaded before any image is built or
			// the dialogue starts.
			yield return InitCardTexture( 1 , User.St.GetLastUcard() );
			StoryImage		_bg	= Image( "Tutorial05" , _bg_size , Atlas5 );
			StoryImage		_bg_2	= Image( "Tutorial06" , _bg_size , Atlas5 );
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
			// The BGM change and FadeIn are started without yield, so both run during the
			// one-second wait that follows.
			StartCoroutine( SoundManager.Instance.ChangeBGM("Tujyou") );
			Bg( _bg );
			StartCoroutine( FadeIn(0.1f) );
			yield return new WaitForSeconds( 1f );
			// Asmodeus fades in and out alone at Center before Magi takes that slot; Hide is
			// called only after the fadeout has been awaited.
			Show( "Center" , _asmo , _asmo_smile );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "605" );
			yield return M( _asmodeus , "魔王さま、戦闘お疲れ様でした。" );
			yield return Animate( "Center" , "fadeout" );
			Hide( "Center" );
			Show( "Center" , _magi , _magi_smile );
			yield return Animate( "Center" , "fadein" );
			yield return new WaitForSeconds( 1f );
			SoundManager.Instance.PlayStoryVoice( "407" );
			yield return M( _character , "助かりましたです！\nありがとうございます！" );
			yield return Animate( "Center" , "moveleft" );
			Scene( "Center" , _magi , _magi_smile );
			Show( "Right" , _rin , _rin_strong );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "258" );
			yield return M( _rine , "運が良かったのだ。ええと……" );
			Scene( "Right" , _rin , _rin_strong );
			Show( "Center" , _magi , _magi_normal );
			SoundManager.Instance.PlayStoryVoice( "405" );
			yield return M( _character , "私はマギです！" );
			Scene( "Center" , _magi , _magi_normal );
			Show( "Right" , _rin , _rin_nomal );
			SoundManager.Instance.PlayStoryVoice( "338" );
			yield return M( _rine , "私はリィネ。あっちはアスモデウス。\n\nあと……" );
			// Show is called again on the occupied Right slot with the same body and a new face,
			// and with no Animate, between two of Rine's lines.
			Show( "Right" , _rin , _rin_smile02 );
			SoundManager.Instance.PlayStoryVoice( "94" );
			yield return M( _rine , "こちらが我らが魔王さまなのだ。\nえっへん。" );
			Scene( "Right" , _rin , _rin_smile02 );
			Show( "Center" , _magi , _magi_zitome );
			SoundManager.Instance.PlayStoryVoice( "5246" );
			// From here on Magi's lines use _magiCharacter instead of the unnamed _character that
			// was used until she gave her name.
			yield return M( _magiCharacter , "あはは……魔王さまですか。" );
			// Shake is not awaited; it is called just before the face changes and the surprised
			// line plays.
			Shake( 5f , 5f );
			Show( "Center" , _magi , _magi_surprise );
			SoundManager.Instance.PlayStoryVoice( "421" );
			yield return M( _magiCharacter , "…えぇっ、魔王さまですか！？" );
			Scene( "Center" , _magi , _magi_surprise );
			Show( "Right" , _asmo , _asmo_normal );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "386" );
			yield return M( _asmodeus , "魔王さまに何かご用ですか？" );
			Scene( "Right" , _asmo , _asmo_normal );
			Show( "Center" , _magi , _magi_surprise );
			SoundManager.Instance.PlayStoryVoice( "403" );
			yield return M( _magiCharacter , "はい！　探していました！\n魔王さま、私も仲間に加えてください！" );
			// ChoiceFlg is read only after the Choice coroutine has finished, so it holds the
			// value Choice left for the option just picked.
			yield return Choice( "よかろう" , "今忙しい" );
			// Both branches end with every slot they used faded out and hidden, so the shared
			// script after them starts from an empty stage with Asmodeus fading in at Center.
			if( ChoiceFlg )
			{
			Scene( "Center" , _magi , _magi_surprise );
			Show( "Right" , _asmo , _asmo_smile );
			SoundManager.Instance.PlayStoryVoice( "383" );
			yield return M( _asmodeus , "マギさん、よろしくお願いします。" );
			Scene( "Right" , _asmo , _asmo_smile );
			Show( "Center" , _magi , _magi_smile );
			SoundManager.Instance.PlayStoryVoice( "403" );
			yield return M( _magiCharacter , "はい！" );
			yield return Animate( "Center" , "fadeout" );
			yield return Animate( "Right" , "fadeout" );
			Hide( "Center" );
			Hide( "Right" );
			}
			else
			{
			// In this branch Magi reacts, the stage is cleared, and Rine speaks alone at Center
			// before being hidden; the script after the branch is the same in both cases.
			Show( "Center" , _magi , _magi_sad );
			SoundManager.Instance.PlayStoryVoice( "424" );
			yield return M( _magiCharacter , "あううう……。" );
			yield return Animate( "Center" , "fadeout" );
			yield return Animate( "Right" , "fadeout" );
			Hide( "Center" );
			Hide( "Right" );
			Show( "Center" , _rin , _rin_komaru03 );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5247" );
			yield return M( _rine , "魔王さま、今は一人でも\n多く仲間が欲しいのだ。\nよろしく頼むぞマギ。" );
			yield return Animate( "Center" , "fadeout" );
			Hide( "Center" );
			}
			Show( "Center" , _asmo , _asmo_surprise );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "387" );
			yield return M( _asmodeus , "ところで、どうしてこんな場所に？" );
			// After Asmodeus's Center slot animates moveright, Magi is shown at Left; from here
			// until the background cut, only the Left and Center slots are used.
			yield return Animate( "Center" , "moveright" );
			Scene( "Center" , _asmo , _asmo_surprise );
			Show( "Left" , _magi , _magi_sad );
			yield return Animate( "Left" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "411" );
			yield return M( _magiCharacter , "魔王さまのお城を目指していたのです。\nでも、突然目の前が真っ白に光って……。" );
			Scene( "Left" , _magi , _magi_sad );
			Show( "Center" , _rin , _rin_angry02 );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "142" );
			yield return M( _rine , "こんなところにまで光が届いていたのか？" );
			Scene( "Center" , _rin , _rin_angry02 );
			Show( "Left" , _magi , _magi_sad );
			SoundManager.Instance.PlayStoryVoice( "5248" );
			yield return M( _magiCharacter , "はい。きっと、もっと遠くにもです。\n光が治まった後、魔獣に襲われて……。\nだいぶん逃げてきましたから。" );
			Scene( "Left" , _magi , _magi_sad );
			Show( "Center" , _asmo , _asmo_angry );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "390" );
			yield return M( _asmodeus , "白い光……\n使えない魔法……\n襲ってくる魔獣……" );
			Show( "Center" , _rin , _rin_angry01 );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "260" );
			yield return M( _rine , "アスモ、今考えても答えは出ぬと思うぞ。\nそれより、仲間探しをしないと。" );
			Scene( "Center" , _rin , _rin_angry01 );
			Show( "Left" , _magi , _magi_surprise );
			SoundManager.Instance.PlayStoryVoice( "5249" );
			yield return M( _magiCharacter , "仲間？" );
			Scene( "Left" , _magi , _magi_surprise );
			Show( "Center" , _rin , _rin_angry02 );
			SoundManager.Instance.PlayStoryVoice( "261" );
			yield return M( _rine , "うむ。実はな……。" );
			yield return Animate( "Center" , "fadeout" );
			yield return Animate( "Left" , "fadeout" );
			Hide( "Center" );
			Hide( "Left" );
			// Both characters are hidden before this cut, so only the background fades out, stays
			// out for one second and fades back in; each fade passes an explicit 1f.
			yield return Animate( "Bg" , "fadeout" , 1f );
			yield return new WaitForSeconds( 1f );
			yield return Animate( "Bg" , "fadein" , 1f );
			Show( "Center" , _magi , _magi_surprise );
			yield return Animate( "Center" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5250" );
			yield return M( _magiCharacter , "そんなことが……。" );
			yield return Animate( "Center" , "moveleft" );
			Scene( "Center" , _magi , _magi_surprise );
			Show( "Right" , _asmo , _asmo_smile );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5251" );
			yield return M( _asmodeus , "マギさんに会えて、良かったです。" );
			Scene( "Right" , _asmo , _asmo_smile );
			Show( "Center" , _magi , _magi_shy );
			SoundManager.Instance.PlayStoryVoice( "5252" );
			yield return M( _magiCharacter , "そんな、私なんて……。" );
			yield return new WaitForSeconds( 1f );
			Show( "Center" , _magi , _magi_surprise );
			SoundManager.Instance.PlayStoryVoice( "410" );
			yield return M( _magiCharacter , "あ！" );
			Scene( "Center" , _magi , _magi_surprise );
			Show( "Right" , _rin , _rin_surprise02 );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5253" );
			yield return M( _rine , "どうしたのだ？" );
			Scene( "Right" , _rin , _rin_surprise02 );
			Show( "Center" , _magi , _magi_kirari );
			// The color set here stays in effect for Magi's line and is set back to ffffff before
			// Rine's next message; moving or dropping that reset would leave ffff00 in effect for
			// the messages after it.
			Color( "ffff00" );
			SoundManager.Instance.PlayStoryVoice( "436" );
			yield return M( _magiCharacter , "強い悪魔に会える、いい場所があるです！" );
			Scene( "Center" , _magi , _magi_kirari );
			Show( "Right" , _rin , _rin_angry02 );
			SoundManager.Instance.PlayStoryVoice( "262" );
			Color( "ffffff" );
			yield return M( _rine , "もしかして……。" );
			Show( "Right" , _asmo , _asmo_normal );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5255" );
			yield return M( _rine , "この先の、無限コロシアムですか？" );
			Scene( "Right" , _asmo , _asmo_normal );
			Show( "Center" , _magi , _magi_smile );
			SoundManager.Instance.PlayStoryVoice( "403" );
			yield return M( _magiCharacter , "はい！" );
			Show( "Center" , _magi , _magi_surprise );
			// Jump is not awaited, so it runs while the voice and the message start.
			Jump( "Center" , 10f , 0.1f );
			SoundManager.Instance.PlayStoryVoice( "423" );
			yield return M( _magiCharacter , "……って、ご存知でしたか。" );
			Scene( "Center" , _magi , _magi_surprise );
			Show( "Right" , _rin , _rin_angry02 );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "263" );
			yield return M( _rine , "でも、あそこの番人\nブレイドドラゴンは……。" );
			// Show followed by fadein on the already visible Right slot puts Asmodeus there in
			// place of Rine, and the next speaker change puts Rine back the same way.
			Show( "Right" , _asmo , _asmo_angry );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "5256" );
			yield return M( _asmodeus , "いえ、こんな時ですもの。\n仲間にできれば心強いのは確かです。" );
			Show( "Right" , _rin , _rin_sad04 );
			yield return Animate( "Right" , "fadein" );
			SoundManager.Instance.PlayStoryVoice( "264" );
			yield return M( _rine , "……気が進まないのだ。" );
			// The scene ends directly with GoNextScene, with no BattleTransition or wait before
			// it, unlike the previous scene.
			GoNextScene();
		}
	}
}
