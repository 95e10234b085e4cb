/*
 * Runs a two-speaker dialogue, then guides two taps in order. The first arrow picks a material
 * through UcardUnionBaseController; after one more voiced line, the second arrow sends
 * processUnionDo to that controller. Before the second arrow appears, the shared
 * TutorialV2NoChangeScene flag is set. Once that arrow is gone, the flag is polled each frame, and
 * GoNextScene is called only after other code clears it or sets it false. The message window is
 * moved off screen before each arrow and brought back in between. Both handlers play a sound
 * effect before acting and deactivate their arrow afterward.
 */
using UnityEngine;
using System.Collections;

namespace C.TutorialV2.StoryScript
{

    public class UCardUnion02 : TutorialV2StoryBase
    {

        public override void StoryInit ()
        {
            NoSkipBtn = true;
        }
        
        public override IEnumerator StartAnimation ()
        {
            // Twelve IDs, each passed to PlayStoryVoice exactly once below; keep the list in step
            // with the lines.
            VoiceIds = new System.Collections.Generic.List<string>(){"271", "272", "273", "274", "5345", "5346", "5347", "5348", "5349", "5350", "5351"
            , "5352"};
            
            // The yield makes InitAtlas finish before any Image call below reads Atlas.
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


            // All bodies and faces are built before the first Show, so any body can be paired with
            // any face in a slot.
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



            // Reads the first entry of the constants' card ID collection; if that collection is
            // empty, this fails before any dialogue plays.
            string needCardId = Models.ConstantsStructure.Get().TUTORIAL_FIRST_NODECK_CARD_IDS[0];
			


            // Set before the first Show, so every slot below uses this value.
            DefaultOffset = new Vector2(0, -94);
            
            
            // Right opens this exchange with a 0.6 s fade; after each line, Scene with true
            // re-applies the same body and face before the other side speaks.
            Show("Right", asmo_base, asmo_smile, false);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("5345");
            yield return M (asmo, "まず強化したい悪魔を選びます。\n召喚で生まれたばかりのこの娘を\n選んでおきましたよ。\n次に素材を……", 15, 0.025f);
			Scene("Right", asmo_base, asmo_smile, true);
			
            Show("Left", rine_base, rin_surprise01, false);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("271");
            
            yield return M (rin, "ちょ、ちょっと待て！\n素材にも悪魔がいるぞ！？", 15, 0.025f);
            Scene("Left", rine_base, rin_surprise01, true);
            
            Show("Right", asmo_base, asmo_Normal, false);
            SoundManager.Instance.PlayStoryVoice("5346");
            yield return M (asmo, "それが何か？", 15, 0.025f);
            Scene("Right", asmo_base, asmo_Normal, true);
            
            // From here both slots are already in use, so each turn only calls Show to set the
            // face, with no Animate.
            Show("Left", rine_base, rin_surprise01, false);
            SoundManager.Instance.PlayStoryVoice("5347");
            yield return M (rin, "合成なんてしたら……", 15, 0.025f);
            Scene("Left", rine_base, rin_surprise01, true);
            
            Show("Right", asmo_base, asmo_smile, false);
            SoundManager.Instance.PlayStoryVoice("5348");
            yield return M (asmo, "ご心配なく。\n素材にされても、命までは奪われません。", 15, 0.025f);
            Scene("Right", asmo_base, asmo_smile, true);
            
            Show("Left", rine_base, rin_smile02, false);
            SoundManager.Instance.PlayStoryVoice("272");
            yield return M (rin, "ほっ……", 15, 0.025f);
            Scene("Left", rine_base, rin_smile02, true);
            
            Show("Right", asmo_base, asmo_zitome, false);
            SoundManager.Instance.PlayStoryVoice("5349");
            yield return M (asmo, "そう、命までは……。", 15, 0.025f);
            Scene("Right", asmo_base, asmo_zitome, true);
            
            Show("Left", rine_base, rin_komaru01, false);
            // A 1 s pause between the face change and the voice and line.
            yield return new WaitForSeconds(1f);
            SoundManager.Instance.PlayStoryVoice("273");
            yield return M (rin, "なんだかアスモが怖いのだ。", 15, 0.025f);
            Scene("Left", rine_base, rin_komaru01, true);
            
            
            Show("Right", asmo_base, asmo_smile, false);
            SoundManager.Instance.PlayStoryVoice("5350");
            yield return M (asmo, "冗談ですよ。\nしかし素材になると魔力を失いますから、\n軍籍からは外れてもらいます。", 15, 0.025f);
            Scene("Right", asmo_base, asmo_smile, true);
            
            Show("Left", rine_base, rin_komaru03, false);
            SoundManager.Instance.PlayStoryVoice("274");
            yield return M (rin, "い、いなくなることには違いないのだな。", 15, 0.025f);
            Scene("Left", rine_base, rin_komaru03, true);
            
            Show("Right", asmo_base, asmo_Normal, false);
            SoundManager.Instance.PlayStoryVoice("5351");
            yield return M (asmo, "えぇ。\n今は一人でも多く悪魔が欲しいところ。\n素材には魔獣をお選びください。", 15, 0.025f);


			
            // The fades run in sequence, 0.6 s each, so 1.2 s pass before both slots are hidden.
            yield return Animate("Left", "fadeout", 0.6f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Left");
            Hide("Right");
            StopAutoPlay();
            // Moves the window to local y -260 over 0.5 s and calls EndMoveWindow on this object
            // when done.
            HideMessageWindow(iTween.Hash("y", -260.0f, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            
            
            
            // 0.7 s outlasts the 0.5 s tween, so the window is still before the material arrow
            // appears.
            yield return new WaitForSeconds(0.7f);

            //矢印の追加
            var arrow = ShowArrow(new Vector3 (-120f, -115.9f, -200), new Vector3(0,0,0), 1.0f, new Vector3(0f,0.8f,-10f), new Vector3(1.3f,1.2f,0f), "ClickUnionMaterial", "OnClick");
            
            while(arrow!=null && arrow.activeSelf) yield return null;

            // Second round begins once the material arrow is gone: auto play is stopped again and
            // the window is tweened to local y -94 over 1 s, the same y as DefaultOffset.
            StopAutoPlay();
            
            HideMessageWindow(iTween.Hash("y", -94.0f, "time", 1f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            
            // The yield holds the next Show and line until ShowMessageWindow's routine ends.
            yield return ShowMessageWindow();
            Show("Right", asmo_base, asmo_angry, false);
            yield return Animate("Right", "fadein", 0.6f);
            SoundManager.Instance.PlayStoryVoice("5352");
            
            yield return M (asmo, "準備がよろしければ、合成の号令を。", 15, 0.025f);
            yield return Animate("Right", "fadeout", 0.6f);
            Hide("Right");
            
            StopAutoPlay();
            // Same tween as before: local y -260 over 0.5 s, then a 0.7 s wait so the movement is
            // done before the second arrow.
            HideMessageWindow(iTween.Hash("y", -260.0f, "time", 0.5f, "islocal", true, "oncomplete", "EndMoveWindow", "oncompletetarget", this.gameObject));
            yield return new WaitForSeconds(0.7f);
            
            // Set before the arrow appears; if it were set after the tap, a clear made during the
            // union processing could be overwritten and the loop below would not end.
            Utility.Singleton<Utility.G>.Instance.Storage.Set("TutorialV2NoChangeScene",true);
            arrow = ShowArrow(new Vector3 (-0.6f, -12f, -200), new Vector3(0,0,0), 1.0f, new Vector3(0f,0.8f,-10f), new Vector3(1.7f,0.8f,0f), "UnionDoBtn", "OnClick");
            
            while(arrow!=null && arrow.activeSelf) yield return null;
            // Polls once per frame; a null value counts as cleared, and any non-null value must be
            // a bool or the cast throws.
            bool goNext = false;
            while (!goNext) {
                var cs = Utility.Singleton<Utility.G>.Instance.Storage.Get("TutorialV2NoChangeScene");
                if (cs == null || !(bool)cs) {
                    goNext = true;
                }
                yield return null;    
            }
            
            // Reached only after the second arrow is gone and the flag is cleared.
            GoNextScene();
        }
        /// <summary>
        /// GetComponent runs on every access, so each handler looks the controller up anew; both
        /// handlers assume the scene controller carries UcardUnionBaseController.
        /// </summary>
        private UcardUnionBaseController ucardUnionScript { get {
				return StoryController.SceneController.GetComponent<UcardUnionBaseController>();
			}
        }
        /// <summary>
        /// Handler for the first arrow, named only by the string passed to ShowArrow. It plays the
        /// sound effect, passes "5021" to TutorialGetListObject, then hides the arrow, which ends
        /// the first wait loop if it is the same object.
        /// </summary>
        private void ClickUnionMaterial(GameObject clickedArrow){
            SoundManager.Instance.PlaySE("SE010");
            ucardUnionScript.TutorialGetListObject("5021");
            clickedArrow.SetActive(false);
        }

        /// <summary>
        /// Handler for the second arrow: SendMessage calls processUnionDo by name on the
        /// controller's GameObject, then the arrow is hidden so StartAnimation moves on to polling
        /// the flag.
        /// </summary>
        private void UnionDoBtn(GameObject clickedArrow){
            SoundManager.Instance.PlaySE("SE010");
            ucardUnionScript.gameObject.SendMessage("processUnionDo");

            clickedArrow.SetActive(false);
        }	        
    }
}
