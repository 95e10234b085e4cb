/*
 * Shows a guide character with a face sprite, a voice and a message drawn at random from the lines
 * the user has unlocked. Init picks the character, falling back to the default when the saved one
 * is missing or its restrictions are not cleared. It then builds that character's regular and
 * special message lists, picks the first message, and starts a coroutine that loads the sprite
 * atlas, positions the face and body, and slides the guide in. The slide-in's completion callback
 * shows that first message. PushShowMessage and PushSpecialShowMessage reuse the same lists, face
 * sprite and message window, so Init must run before either.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using C.Story;

namespace C.Mypage
{
    public class GuideMessageManager : drataLorSceneBehaviour
    {
        private GameObject guideArea;
        private GameObject guideImage;

        private MessageWindowObject messageObject;

        private GameObject guideFace;
        private UISprite faceSprite;

        private User user;

        private GuideMessageStructure guideSt;
        private string faceName;
        private string message;

        private MypageCharacterStructure mypageCharacter;

        private List<GuideMessageStructure> guideMessages;
        private GuideMessageStructure specialGuideMessage;

        /// <summary>
        /// ガイドメッセージの構造体リストを作る
        /// 開放条件を満たしているかチェックしていない
        /// </summary>
        private void BuildGuideMessageStructure()
        {
            // This reads the current character, so Init must set mypageCharacter before calling
            // it.
            string characterKey = this.mypageCharacter.Id;

            ConstantsStructure constants = ConstantsStructure.Get();
            string expandGuideMessageId = constants.EXPAND_GUIDE_MESSAGE_ID;
            string oppaiGuideMessageId = constants.OPPAI_GUIDE_MESSAGE_ID;

            // Expand-type messages go into neither list. The regular list keeps every other
            // non-special type for this character. The special entry is the first oppai-type
            // match, or null when there is none.
            List<GuideMessageStructure> all = GuideMessageStructure.All();

            // 特殊なメッセージ以外
            this.guideMessages = all.FindAll(( message ) =>
                message.MessageType != expandGuideMessageId &&
                message.MessageType != oppaiGuideMessageId &&
                message.GuideCharacter == characterKey
                );

            // 特殊なメッセージ
            this.specialGuideMessage = all.Find(( message ) =>
                message.MessageType == oppaiGuideMessageId &&
                message.GuideCharacter == characterKey
                );
        }

        /// <summary>
        /// ランダムで開放条件を満たした構造体を取得する
        /// </summary>
        /// <returns></returns>
        private GuideMessageStructure GetRandomMessageStructure()
        {
            // The indices are shuffled instead of the messages, so guideMessages keeps its order;
            // for example, three messages start as 0, 1, 2.
            List<int> list = new List<int>(this.guideMessages.Count);
            for (int i = 0; i < this.guideMessages.Count; i++)
            {
                list.Add(i);
            }

            int n = list.Count;
            // n walks down from the end, and each step swaps slot n with the slot drawn from
            // G.Instance.RND.Next(n + 1). With zero or one message the loop is skipped.
            while (n > 1)
            {
                n--;
                int num = G.Instance.RND.Next(n + 1);
                int value = list[num];
                list[num] = list[n];
                list[n] = value;
            }

            // The result is the first shuffled message whose restrictions the user's state clears,
            // which makes it a random pick among unlocked lines. It is null when none is unlocked
            // or the list is empty.
            for (int i = 0; i < list.Count; i++)
            {
                var guideSt = this.guideMessages[list[i]];
                if (!guideSt.AllRestrictionIsCleared(this.user.St))
                {
                    continue;
                }

                return guideSt;
            }

            return null;
        }

        /// <summary>
        /// モチ子の選択画面から戻った際の初期化
        /// </summary>
        /// <param name="area"></param>
        /// <param name="image"></param>
        /// <param name="mo"></param>
        /// <param name="u"></param>
        public void Init(GameObject area, GameObject image, MessageWindowObject mo, Models.User u,Models.QuestStructure quest)
        {
            // The passed user is used for the message unlock checks, while the character
            // restriction check below reads Utility.G.Instance.User.St instead.
            this.user = u;
            this.messageObject = mo;

            this.guideArea = area;
            this.guideImage = image;
            // The image object must have a child named Face that holds a UISprite.
            this.guideFace = this.guideImage.transform.FindChild("Face").gameObject;
            this.faceSprite = this.guideFace.GetComponent<UISprite>();

			// EnviromentOptionから取得する
			EnviromentOption op = EnviromentOption.GetInstance();

            // サーバから取得した値があればデフォルトとして使う
            if (!string.IsNullOrEmpty(G.Instance.DataConstants.St.Constants.DEFAULT_MYPAGE_CHARACTER_ID)) {
                // Whenever the server value is non-empty, it replaces the stored default, so the
                // fallbacks below use it.
                op.DefaultGuideCharacterId =
                    G.Instance.DataConstants.St.Constants.DEFAULT_MYPAGE_CHARACTER_ID;
            }
            // The saved guide id is resolved first; both fallback branches write the default id
            // back into the saved selection.
            this.mypageCharacter = MypageCharacterStructure.Get(op.GuideCharacterId);

			// 見つからない場合はデフォルトに戻す
			if (this.mypageCharacter == null) {

				op.GuideCharacterId = op.DefaultGuideCharacterId;

                this.mypageCharacter = MypageCharacterStructure.Get(op.GuideCharacterId);
            }
            else
            {
                // A character that exists but whose restrictions are not cleared for the user is
                // also replaced by the default.
                RestrictionHandler2 restriction = new RestrictionHandler2(this.mypageCharacter.Restriction);
                if (!restriction.AllRestrictionIsCleared(Utility.G.Instance.User.St))
                {
                    // モチ子変更後ダンジョンから戻ってしまうと、使えないのに使ってしまう不具合があったので変更
                    op.GuideCharacterId = op.DefaultGuideCharacterId;
                    this.mypageCharacter = MypageCharacterStructure.Get(op.GuideCharacterId);
                }
            }

			// 表示するガイドキャラの情報をセットする
			this.BuildGuideMessageStructure ();

			// 開幕のログインボーナスガイド
			setFirstGuideMessage ();

			// 画像フェードイン
			StartCoroutine (renderGuideImage ());
		}

        private GuideMessageStructure detectFirstGuideMessage()
        {
            return this.GetRandomMessageStructure();
        }

        /// <summary>
        /// 最初のガイドメッセージをセット
        /// </summary>
        private void setFirstGuideMessage()
        {
            var guide = detectFirstGuideMessage ();
            this.guideSt = guide;
        }

        /// <summary>
        /// ガイド画像を描画する
        /// </summary>
        /// <returns></returns>
        private IEnumerator renderGuideImage()
        {
            // The area stays hidden until the atlas is ready; guideSlideInAnimation activates it
            // again, and the early exit below leaves it hidden.
            this.guideArea.SetActive (false);
            var image = this.guideImage.transform.FindChild ("Image").gameObject;
            var imageSprite = image.GetComponent<UISprite> ();

            // Atlas取得
            const string key = "@Sprites@_StoryBase";
            // Without bundle info for this key the coroutine ends here, so no character image or
            // slide-in appears.
            var abInfo = AssetBundleInfoStructure.Get	(key);
            if (abInfo == null) {
                yield break;
            }
			var abRequest = new Utility.Server.AssetBundleRequestManager<Material>(abInfo);
            StartCoroutine (abRequest.Load (null, false, true));
			// The coroutine checks once per frame until the request reports that loading has
			// ended.
			while (!abRequest.EndLoading) {
				yield return null;
			}
			abRequest.MarkAsUsed ();
			// The loaded material and the bundle's sprite list go into the UIAtlas on this game
			// object, which the body and face sprites then share.
			UIAtlas atlas = gameObject.GetComponent<UIAtlas> ();
			atlas.spriteMaterial = abRequest.GetFromCache();
			atlas.spriteList = abInfo.GetSprites ();

			// 先にキャラ絵だけ表示しておく
			imageSprite.atlas = atlas;
			imageSprite.spriteName = this.mypageCharacter.Sprite;
			faceSprite.atlas = atlas;
			// guideSt is null when no message is unlocked; the face is then left as it is.
			if (this.guideSt != null) {
				faceSprite.spriteName = this.guideSt.GuideFace;
			}

			// This runs after the sprites are set, so the face, body and touch area match the
			// current character.
			AdjustFaceOffset();

			// ガイドキャラスライドインアニメーション
			guideSlideInAnimation();

			yield return null;
        }

        /// <summary>
        /// ガイドキャラスライドインアニメーション
        /// </summary>
        private void guideSlideInAnimation()
        {
            this.guideArea.SetActive (true);

            GameObject logbonusWindow = this.guideArea.transform.FindChild ("Inner").gameObject;
            // The Inner child slides to local x 0 over one second. iTween then calls
            // guideFirstMessage on this object by name, so renaming that method stops the first
            // message from appearing.
            iTween.MoveTo(logbonusWindow, iTween.Hash(
                "x", 0,
                "islocal", true,
                "easetype", iTween.EaseType.easeOutQuint,
                "oncomplete", "guideFirstMessage",
                "oncompletetarget", this.gameObject,
                "time", 1.0f));
        }

        /// <summary>
        /// 最初のガイドメッセージを表示する
        /// </summary>
        private void guideFirstMessage()
        {
            // Nothing is shown when no unlocked message was picked.
            if (this.guideSt == null) return;
            this.messageObject.Show(this.guideSt.Message);
        }

        /// <summary>
        /// 特別な顔に対応するためFaceのオフセットを推算する必要が出来たのでやる
        /// </summary>
        private void AdjustFaceOffset()
        {
            // 念のためにnullチェック
            if (null == this.guideFace) return;
            if (null == this.guideImage) return;

            // ブツを取り出す
            Transform breastTransform = null;
            // The touch area is looked up as Inner/SpecialBoxCollider under the guide area; if any
            // step of that path is missing, only the face and body are adjusted.
            if (null != this.guideArea)
            {
                Transform tfInner = this.guideArea.transform.FindChild("Inner");
                if (null != tfInner)
                {
                    breastTransform = tfInner.FindChild("SpecialBoxCollider");
                }
            }
            // FaceScale, FacePos, BodyPos, BreastPos and BreastScale are each read at indices 0
            // and 1, so every array needs at least two entries.
            Transform imageTransform = this.guideImage.transform;
            Transform faceTransform = this.guideFace.transform;

            // スケールを調整する
            faceTransform.localScale = new Vector3(this.mypageCharacter.FaceScale[0], this.mypageCharacter.FaceScale[1], 1.0f);

            //顔の位置を調整する
            faceTransform.localPosition = new Vector3(this.mypageCharacter.FacePos[0], this.mypageCharacter.FacePos[1], 0);

            //ボディの位置を調整
            imageTransform.localPosition = new Vector3(this.mypageCharacter.BodyPos[0], this.mypageCharacter.BodyPos[1], -10);

            //いおっばのタッチ領域も同様に
            if (null != breastTransform)
            {
                // The body and the touch area are placed at z -10, while the face stays at z 0.
                breastTransform.localPosition = new Vector3(this.mypageCharacter.BreastPos[0], this.mypageCharacter.BreastPos[1], -10);

                //タッチ領域のスケール調整
                var col = breastTransform.gameObject.GetComponent<BoxCollider>();
                if(null != col)
                {
                    // Only the collider size changes; the touch area's transform scale is left as
                    // it is.
                    col.size = new Vector3(this.mypageCharacter.BreastScale[0], this.mypageCharacter.BreastScale[1], 1.0f);
                }
            }
        }

        /// <summary>
        /// 指定した使用用のガイドメッセージを表示する
        /// </summary>
        public void PushShowMessage()
        {
            // Picks a new random unlocked line each push; nothing is shown when none is unlocked.
            this.guideSt = this.detectFirstGuideMessage();
            if (this.guideSt == null) return;

            // The voice, face sprite, offsets and text are applied in that order;
            // guideFirstMessage then shows the newly picked message.
            this.guideVoice(this.guideSt.StoryVoiceId);
            this.faceSprite.spriteName = this.guideSt.GuideFace;
            this.AdjustFaceOffset();
            this.guideFirstMessage();
        }

        /// <summary>
        /// 特別な使用用のガイドメッセージを表示する
        /// </summary>
        public void PushSpecialShowMessage()
        {
            // This uses the entry cached by BuildGuideMessageStructure without a null check, so a
            // special message must exist for the current character.
            SoundManager.Instance.PlayStoryVoice( this.specialGuideMessage.StoryVoiceId );
            this.faceSprite.spriteName = this.specialGuideMessage.GuideFace;
            this.messageObject.Show(this.specialGuideMessage.Message);
        }

        /// <summary>
        /// ガイドボイスを再生
        /// </summary>
        /// <param name="key">Key.</param>
        private void guideVoice(string key)
        {
			SoundManager.Instance.PlayStoryVoice( key );
        }
    }
}
