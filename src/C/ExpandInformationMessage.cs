/*
 * Drives a guide character's message popup. Init caches child parts and starts loading the guide's
 * sprite atlas from an asset bundle; Show becomes usable only once that load ends. setTalkTexts
 * fills two parallel lists of face names and texts, and drawText steps through them one entry per
 * call. After the last entry a tween is started whose finish calls Close, which runs the callback
 * and destroys the object.
 */
namespace C {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Utility.Server;

    public class ExpandInformationMessage : drataLorSceneBehaviour
    {
		public GameObject guideImageUpDown;
		public GameObject guideImage;
		public GameObject dotImage;
		public GameObject MsgBalloon;
		public GameObject TouchEffect;
		public GameObject OverLay;
		public GameObject SkipBtn;

		Story.MessageWindowObject messageObject;
		GameObject guideFace;
		UISprite faceSprite;
		UILabel TalkText;

		Models.User user;
		Models.GuideMessageStructure guideSt;
		Models.GachaStructure gachaSt;

		string faceName;
		string message;
		int msgIndex = 0;

		private bool StartOK = false;
		private bool endOK = false;

		public Action CallBack;

		private List<string> InfoMessageList = new List<string>();
		private List<string> InfoMessageFaceList = new List<string>();

		public bool GetStartOK
		{
			get{
				return StartOK;
			}
		}

		/// <summary>
		/// Must run before Show or drawText, since faceSprite and TalkText are looked up here; the
		/// atlas load continues asynchronously after this returns.
		/// </summary>
		public void Init()
		{
			guideFace = guideImage.transform.FindChild("face").gameObject;
			faceSprite = guideFace.GetComponent<UISprite>();
			TalkText = MsgBalloon.transform.Find("Text").GetComponent<UILabel>();
			StartCoroutine(renderGuideImage());
		}
			
		IEnumerator renderGuideImage()
		{
			GameObject image = guideImage.transform.FindChild("body").gameObject;
			UISprite imageSprite = image.GetComponent<UISprite>();

			string key = "@Sprites@_StoryBase";
			var abInfo = Models.AssetBundleInfoStructure.Get(key);
			// Without bundle info the coroutine stops here and StartOK stays false, so Show keeps
			// returning false.
			if(abInfo == null) yield break;

			var request = new AssetBundleRequestManager<Material>(abInfo);
			StartCoroutine(request.Load(null, false, true));
			while(!request.EndLoading)
			{
				yield return null;
			}
			request.MarkAsUsed ();
			// The atlas on this object gets the loaded material and the bundle's sprite list, and
			// is shared by body and face; the face is drawn at depth 1, above the body at 0.
			UIAtlas atlas = base.gameObject.GetComponent<UIAtlas>();
			atlas.spriteMaterial = request.GetFromCache();
			atlas.spriteList = abInfo.GetSprites();

			imageSprite.atlas = atlas;
			imageSprite.spriteName = "magi_base";
			imageSprite.depth = 0;

			faceSprite.atlas = atlas;
			faceSprite.spriteName = "magi_normal";
			faceSprite.depth = 1;

			StartOK = true;
			yield return null;
		}


		/// <summary>
		/// Each entry is split at its first comma into a face sprite name and a text, so
		/// "magi_normal,Hi, there" gives face "magi_normal" and text "Hi, there". An entry without
		/// a comma gives IndexOf -1, and Substring(0, -1) throws ArgumentOutOfRangeException.
		/// </summary>
		public void setTalkTexts(List<String> msgList){
			InfoMessageList = new List<string> ();
			InfoMessageFaceList = new List<String> ();

			for (int i = 0, max = msgList.Count; i < max; i++) {
				var str = msgList [i];
				var faceEndPos = str.IndexOf (",");
				InfoMessageFaceList.Add (str.Substring (0, faceEndPos));
				InfoMessageList.Add (str.Substring (faceEndPos + 1));
			}

			msgIndex = 0;
		}


		public void SetCallBack(Action callBack)
		{
			CallBack = callBack;
		}

		/// <summary>
		/// Clearing StartOK makes any later call return false until endInfomation sets it again.
		/// </summary>
		public bool Show()
		{
			if(StartOK)
			{
				StartOK = false;
				inDotChara();
				return true;
			}
			return false;
		}

		void inDotChara()
		{
			dotImage.GetComponent<TweenPosition>().enabled = true;
			dotImage.SetActive(true);
		}

		void inCharacter()
		{
			dotImage.transform.Find("effect").GetComponent<NcChangeAlpha>().enabled = true;
			guideImage.transform.Find("effect").GetComponent<NcChangeAlpha>().enabled = true;
			guideImage.transform.Find("effect").gameObject.SetActive(true);
			guideImage.GetComponent<TweenPosition>().enabled = true;
			guideImage.GetComponent<TweenRotation>().enabled = true;
		}

		void BalloonOpen()
		{
			var balloonImg = MsgBalloon.transform.Find("img");
			balloonImg.GetComponent<TweenScale>().enabled = true;
			balloonImg.GetComponent<TweenAlpha>().enabled = true;
		}

		void textView()
		{
			MsgBalloon.transform.Find("Text").gameObject.SetActive(true);
			drawText();

			TouchEffect.SetActive(true);
			SkipBtn.SetActive(true);
		}

		/// <summary>
		/// After the last message, a tap changes the face and hides the text through OffParts;
		/// before that, a tap advances the text only while TouchEffect is active.
		/// </summary>
		void tapAction()
		{
			if(endOK)
			{
				OffParts("magi_normal");
			}
			else if(TouchEffect.activeSelf)
			{
				drawText();
			}
		}

		public void endInfomation()
		{
			base.gameObject.SetActive(false);
			StartOK = true;
		}

		/// <summary>
		/// With three messages, the first three calls show indexes 0, 1 and 2, and the third call
		/// moves msgIndex to 3, reaches Count and starts the closing tween. With an empty list
		/// nothing is shown and the first call already starts it.
		/// </summary>
		void drawText()
		{
			if(!endOK)
			{
				if (InfoMessageList.Count > 0) {

					TalkText.text = InfoMessageList [msgIndex];
					faceSprite.spriteName = InfoMessageFaceList [msgIndex];

				}
				msgIndex++;
				if(msgIndex >= InfoMessageList.Count)
				{
					UIButtonTween tween = base.gameObject.GetComponent<UIButtonTween>();
					tween.eventReceiver = base.gameObject;
					tween.callWhenFinished = "Close";
					tween.enabled = true;
					endOK = true;
				}
			}
		}

		public void Close()
		{
			if(CallBack != null)
			{
				CallBack();
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		/// <summary>
		/// The current millisecond is a multiple of 7 for 143 of its 1000 values, so "magi_angry"
		/// is picked about one time in seven and "magi_sad" otherwise.
		/// </summary>
		void skipInfo()
		{
			var dt   = System.DateTime.Now;
			int idx  = dt.Millisecond;
			string str = "magi_sad";

			if((idx % 7) == 0) str = "magi_angry";

			OffParts(str);
		}

		/// <summary>
		/// Turns off the skip button and this object's own collider and button tween so no further
		/// input reaches them, then shows the given face and hides the text.
		/// </summary>
		void OffParts(string faceName)
		{
			SkipBtn.GetComponent<BoxCollider>().enabled = false;
			SkipBtn.GetComponent<UIButtonTween>().enabled = false;

			SkipBtn.SetActive(false);

			base.gameObject.GetComponent<BoxCollider>().enabled = false;
			base.gameObject.GetComponent<UIButtonTween>().enabled = false;

			faceSprite.spriteName = faceName;

			MsgBalloon.transform.Find("Text").gameObject.SetActive(false);
			endOK = false;
		}
    }
}
