/*
 * Plays a six-line exchange between two speakers, each line with its own voice, then moves the
 * message window off screen and shows an arrow. Tapping the arrow runs MoveNextBtn, which plays a
 * sound effect, hides the arrow and calls GoNextScene. StartAnimation's last loop polls the local
 * arrow each frame and ends once it is null or inactive. The Left and Right slots alternate, and
 * each slot is faded in only the first time it appears.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{

    public class UCardUnion01 : TutorialV2StoryBase
    {

        public override void StoryInit ()
        {
            // Only NoSkipBtn is set; the other two flags keep whatever value the base class gives
            // them.
            NoSkipBtn = true;
        }


        public override IEnumerator StartAnimation ()
        {
            // These six IDs are exactly the ones passed to PlayStoryVoice below, each used once;
            // keep the list in step when a line is added or removed.
            VoiceIds = new System.Collections.Generic.List<string>(){"269","270","5341","5342","5343","5344"};
            
            // The yield makes InitAtlas complete before the Image calls below, which all read
            // Atlas.
            AtlasList = new System.Collections.Generic.List<string>{"StoryBase", string.Empty, string.Empty, string.Empty, string.Empty};
            yield return StartCoroutine(InitAtlas());

            var asmo = Character("アスモデウス", "ffffff");
            var rin = Character("リィネ", "ffffff");

            var bg_size = new Vector2(320, 265);

            var card_size = new Vector2(250, 230);
            var card_size2 = new Vector2(320, 230);

            var card_size3 = new Vector2(240, 240);
            var card_size4 = new Vector2(350, 250);
            var card_size5 = new Vector2(240, 240);
            var face_size = new Vector2(70, 63);
            var face_size2 = new Vector2(60, 50);
            var face_size3 = new Vector2(30, 30);


            // Every portrait image is built before the first Show; bodies use card_size (250x230),
            // and each speaker's faces use a size of their own.
            var asmo_base = Image("asmo_base", card_size, Atlas);
            var asmo_redeye = Image("asmo_redeye", card_size, Atlas);

            var asmo_Normal = Image("asmo_normal", face_size2, Atlas);
            var asmo_angry = Image("asmo_angry", face_size2, Atlas);
            var asmo_lonely = Image("asmo_lonely", face_size2, Atlas);
            var asmo_sad = Image("asmo_sad", face_size2, Atlas);
            var asmo_shy = Image("asmo_shy", face_size2, Atlas);
            var asmo_shyero = Image("asmo_shyero", face_size2, Atlas);
            var asmo_smile = Image("asmo_smile", face_size2, Atlas);
            var asmo_surprise = Image("asmo_surprise", face_size2, Atlas);
            var asmo_zitome = Image("asmo_zitome", face_size2, Atlas);
            var asmo_kiss = Image("asmo_kiss", face_size2, Atlas);


            var magi_base = Image("magi_base", card_size, Atlas);

            var magi_normal = Image("magi_normal", face_size3, Atlas);
            var magi_angry = Image("magi_angry", face_size3, Atlas);
            var magi_kirari = Image("magi_kirari", face_size3, Atlas);
            var magi_komaru = Image("magi_komaru", face_size3, Atlas);
            var magi_niyari = Image("magi_niyari", face_size3, Atlas);
            var magi_sad = Image("magi_sad", face_size3, Atlas);
            var magi_shy = Image("magi_shy", face_size3, Atlas);
            var magi_smile = Image("magi_smile", face_size3, Atlas);
            var magi_surprise = Image("magi_surprise", face_size3, Atlas);
            var magi_zitome = Image("magi_zitome", face_size3, Atlas);
            var magi_ase = Image("magi_ase", face_size3, Atlas);


            var rine_base = Image("rine_base", card_size, Atlas);
            
            var rin_nomal = Image("nomal", face_size, Atlas);
            var rin_angry01 = Image("angry01", face_size, Atlas);
            var rin_angry02 = Image("angry02", face_size, Atlas);
            var rin_ase = Image("ase", face_size, Atlas);
            var rin_kira01 = Image("kira01", face_size, Atlas);
            var rin_kira02 = Image("kira02", face_size, Atlas);
            var rin_komaru01 = Image("komaru01", face_size, Atlas);
            var rin_komaru02 = Image("komaru02", face_size, Atlas);
            var rin_komaru03 = Image("komaru03", face_size, Atlas);
            var rin_other01 = Image("other01", face_size, Atlas);
            var rin_other02 = Image("other02", face_size, Atlas);
            var rin_sad01 = Image("sad01", face_size, Atlas);
            var rin_sad02 = Image("sad02", face_size, Atlas);
            var rin_sad03 = Image("sad03", face_size, Atlas);
            var rin_sad04 = Image("sad04", face_size, Atlas);
            var rin_shock = Image("shock", face_size, Atlas);
            var rin_smile01 = Image("smile01", face_size, Atlas);
            var rin_smile02 = Image("smile02", face_size, Atlas);
            var rin_strong = Image("strong", face_size, Atlas);
            var rin_surprise01 = Image("surprise01", face_size, Atlas);
            var rin_surprise02 = Image("surprise02", face_size, Atlas);
            var rin_tere01 = Image("tere01", face_size, Atlas);
            var rin_tere02 = Image("tere02", face_size, Atlas);
            var rin_tere03 = Image("tere03", face_size, Atlas);


            // Set before the first Show, so every slot below uses this value.
            DefaultOffset = new Vector2(0, -94);
            
            
            // First appearance of each slot fades in over 0.6 s; later lines on the same slot only
            // change the face.
            Show("Left", rine_base, rin_smile02, false);
            yield return Animate("Left", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("269");
            yield return M (rin, "さっきの戦闘で倒した魔獣が\nついてきたのだ。", 15, 0.025f);
            // Same body and face as the Show above, now with true, applied after the line and
            // before the other side speaks.
            Scene("Left", rine_base, rin_smile02, true);
            
            Show("Right", asmo_base, asmo_Normal, false);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("5341");
            yield return M (asmo, "どうします、魔王さま？\n戦力の足しにもなりますが……。", 15, 0.025f);
            Scene("Right", asmo_base, asmo_Normal, true);
            
            // No Animate here, because Left was faded in for the first line and has not been
            // hidden.
            Show("Left", rine_base, rin_surprise02, false);
            SoundManager.Instance.PlayStoryVoice("5342");
            yield return M (rin, "足しにも……って、\n他に何かの役に立つの？", 15, 0.025f);
            Scene("Left", rine_base, rin_surprise02, true);
            
            Show("Right", asmo_base, asmo_smile, false);
            SoundManager.Instance.PlayStoryVoice("5343");
            yield return M (asmo, "悪魔に合成すれば、魔力を強化できます。", 15, 0.025f);
			Scene("Right", asmo_base, asmo_smile, true);
			
            Show("Left", rine_base, rin_smile02, false);
            SoundManager.Instance.PlayStoryVoice("270");
            yield return M (rin, "おぉ！\u3000それはいい！\n早速やってみるのだ！", 15, 0.025f);
            Scene("Left", rine_base, rin_smile02, true);
            
            Show("Right", asmo_base, asmo_Normal, false);
            SoundManager.Instance.PlayStoryVoice("5344");
            yield return M (asmo, "では魔王さま、合成の指示を。", 15, 0.025f);
            
            // The fades run one after the other, 0.6 s each, so 1.2 s pass before both slots are
            // hidden.
            yield return Animate("Left", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Left");
            Hide("Right");
            
            
            // Auto play is stopped before the window moves away and the arrow takes over.
            StopAutoPlay();
            // iTween.Hash builds the tween arguments: move to local y -260 over 0.5 s, then call
            // EndMoveWindow on this object when done.
            HideMessageWindow(iTween.Hash("y", -260.0f, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            // 0.7 s outlasts the 0.5 s tween, so the window has stopped moving before the arrow is
            // shown.
            yield return new WaitForSeconds(0.7f);

            //矢印の追加
            var arrow = ShowArrow(new Vector3 (-74, -61, 0), new Vector3(0,0,0), 1.0f, new Vector3(0f,0.8f,-10f), new Vector3(2.5f,1.2f,0f), "MoveNextBtn", "OnClick");
            
            while(arrow!=null && arrow.activeSelf) yield return null;
        }
        /// <summary>
        /// Arrow handler, named only by the string passed to ShowArrow, so it must keep this name.
        /// If clickedArrow is the arrow returned by ShowArrow, deactivating it also ends the wait
        /// loop in StartAnimation.
        /// </summary>
        private void MoveNextBtn(GameObject clickedArrow){
            SoundManager.Instance.PlaySE("SE010");
            
            clickedArrow.SetActive(false);
            // The arrow is hidden first, so it is already inactive when the scene change begins.
            GoNextScene();
        }
    }
}
