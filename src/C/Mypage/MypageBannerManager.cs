/*
 * Picks one random available banner, places it under go_UIInner after a one-second delay, and
 * wires its click to RedirectWebView or Redirect depending on its Url. The left and right buttons
 * and a flick area move through go_UIInner's children. bannerIndex marks the shown child, and each
 * move tweens that child out while tweening the next or previous one in, wrapping at both ends.
 * Awake wires the input, and AfterInit starts the banner coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Utility;
using Models;
using C.Mypage.Object;

namespace C.Mypage
{
    public class MypageBannerManager : drataLorSceneBehaviour
    {
        // バナーポジション
        public const float FLICK_MARGIN = 0.2f;

        /// <summary>
        /// go_UIInner is the parent of the banners, and its children are what the left and right
        /// moves cycle through.
        /// </summary>
        public GameObject go_UIInner;
        public GameObject go_FlickArea;
        public GameObject go_FlickBtns;

        public GameObject BannerPrefab;

        /// <summary>
        /// These are world-space points recorded on press and release; only their x values decide a
        /// flick.
        /// </summary>
        private Vector3 touchPosition;
        private Vector3 touchRemovePosition;

        // 表示中のバナーをさしているインデックス
        private int bannerIndex = 0;



        /// <summary>
        /// 更新するターゲットへの参照を初期化
        /// </summary>
        private void initUpdateTargetRef()
        {
            // go_FlickBtns must have children named BtnLeft and BtnRight. The left button advances
            // to the next banner and the right one goes back.
            var leftButton = go_FlickBtns.transform.FindChild("BtnLeft").gameObject;
            var rightButton = go_FlickBtns.transform.FindChild("BtnRight").gameObject;
            SetButtonEvent (leftButton, "OnClick", this.gameObject, "MoveListLeft", true);
            SetButtonEvent (rightButton, "OnClick", this.gameObject, "MoveListRight", true);

            // フリック用のタッチエリア
            this.onFlickAreaEvents( go_FlickArea);

        }

        // Awake is called before OnLoadFinished
        public void Awake()
        {
            // The handlers are wired once here, before AfterInit starts loading banners.
            this.initUpdateTargetRef ();
        }

        public override void AfterInit()
        {
            this.UpdateView ();
        }

        public void UpdateView()
        {
            StartCoroutine (RenderMyPageBanners());
        }

        /// <summary>
        /// バナーのランダム表示
        /// </summary>
        /// <returns></returns>
        public IEnumerator RenderMyPageBanners()
        {
            // The one-second wait comes before FindAvailable, so the banner choice uses the user
            // state at that moment.
            yield return new WaitForSeconds(1);

			List<MypageBannerStructure> banners =
				MypageBannerStructure.FindAvailable (G.Instance.User.St);

			// A null result and an empty result both end the coroutine without creating a banner.
			if (banners == null) {
				yield break;
			}

            int cnt = banners.Count;
            if (cnt <= 0) yield break;

            // 1つランダムで生成
            System.Random rand = new System.Random();
            MypageBannerStructure[] bannerArray = banners.ToArray();
            // System.Random.Next(Length) returns an index from 0 to Length-1, so every available
            // banner is equally likely; for example, four banners give indices 0 to 3.
            MypageBannerStructure bannerStructure = bannerArray[rand.Next(bannerArray.Length)];

            //インスタンスを作成
            GameObject go = GetInstantiate( this.BannerPrefab );

            // The local scale and position are saved first because assigning transform.parent
            // keeps the world transform, which would change the local values under the new parent.
            Vector3 beforeScale = go.transform.localScale;
            Vector3 beforePosition = go.transform.localPosition;

            go.transform.parent = this.go_UIInner.transform;
            go.transform.localScale = beforeScale;
            go.transform.localPosition = beforePosition;

            MypageBanner banner = go.GetComponent<MypageBanner>();
            banner.Initialize( bannerStructure );
            banner.UpdateView();

            //URLが指定されていない時はRedirectを呼ぶ
            if (bannerStructure.Url != null) {
                // Any non-null Url, including an empty string, goes to RedirectWebView.
                this.SetButtonEvent(go, "OnClick", banner.gameObject, "RedirectWebView", true);
            }
            else {
                this.SetButtonEvent(go, "OnClick", banner.gameObject, "Redirect", true);
            }

            yield return null;
        }

        /// <summary>
        /// 指定したタッチ領域のタッチイベントのハンドラを受け取る準備をする
        /// </summary>
        /// <param name="go"></param>
        private void onFlickAreaEvents(GameObject go)
        {
            // OnPressはドラッグ中も呼ばれるので利用しない
            UIButtonMessage ubmp = go.AddComponent<UIButtonMessage>();
            // Two UIButtonMessage components on the same area send onPress and onRelease to this
            // object by name, so those public method names must stay unchanged.
            ubmp.target = this.gameObject;
            ubmp.functionName = "onPress";
            ubmp.trigger = UIButtonMessage.Trigger.OnPress;

            UIButtonMessage ubmr = go.AddComponent<UIButtonMessage>();
            ubmr.target = this.gameObject;
            ubmr.functionName = "onRelease";
            ubmr.trigger = UIButtonMessage.Trigger.OnRelease;
        }

        /// <summary>
        /// ボタン押下時のハンドラ
        /// </summary>
        public void onPress()
        {
            Vector3 mousePosition = Input.mousePosition;
            // Only the press point is stored here; the flick decision waits for onRelease.
            this.touchPosition = Camera.main.ScreenToWorldPoint (mousePosition);
        }

        /// <summary>
        /// どのイベントでも呼ばれる追加ハンドラ
        /// </summary>
        public void onRelease()
        {
            Vector3 mousePosition = Input.mousePosition;
            this.touchRemovePosition = Camera.main.ScreenToWorldPoint (mousePosition);

            // With FLICK_MARGIN at 0.2, a press at x 1.0 and a release at 0.7 is a left move,
            // because 0.8 > 0.7. A release between 0.8 and 1.2 moves nothing, and the two tests
            // can never both pass.
            if ((this.touchPosition.x - FLICK_MARGIN) > this.touchRemovePosition.x )
            {
                this.MoveListLeft();
            }

            if ((this.touchPosition.x + FLICK_MARGIN) < this.touchRemovePosition.x )
            {
                this.MoveListRight();
            }
        }


        /// <summary>
        /// 調査中のリスト要素(プレビューする画像)のゲームオブジェクトを取得
        /// </summary>
        private GameObject bannerIndexObject
        {
            get
            {
                var targetListTransform = this.go_UIInner.transform;
                // This returns null when the list has no children; otherwise it returns the child
                // at bannerIndex, which the moves keep below the child count.
                if (targetListTransform.childCount <= 0) return null;

                var t = targetListTransform.GetChild( this.bannerIndex );
                if (t == null) return null;

                return t.gameObject;
            }
        }

        /// <summary>
        /// 左に并びを移動(tween)
        /// </summary>
        public void MoveListLeft()
        {
            var targetListTransform = this.go_UIInner.transform;
            // A single banner never moves, so bannerIndex stays 0 until there are at least two
            // children.
            if (targetListTransform.childCount > 1)
			{
				var t = targetListTransform.GetChild( this.bannerIndex );
				if (t == null) return;

				SoundManager.Instance.PlaySE("SE012" );

                GameObject targetListObj = t.gameObject;
                if (this.bannerIndex < targetListTransform.childCount)
                {
                    // The current banner slides from the centre to x -320, then the next one
                    // enters from x 320; FLICK_MARGIN also serves as the tween duration.
                    this.setTweenPosition(this.bannerIndexObject, new Vector3(0, 0, 0), new Vector3(-320, 0, 0), FLICK_MARGIN, false);
                }

                // The index advances with wrap-around; with three children, index 2 goes to 0.
                if ((this.bannerIndex + 1) < targetListTransform.childCount)
                {
                    this.bannerIndex++;
                }
                else
                {
                    this.bannerIndex = 0;
                }

                if (this.bannerIndex < targetListTransform.childCount)
                {
                    this.setTweenPosition(this.bannerIndexObject, new Vector3(320, 0, 0), new Vector3(0, 0, 0), FLICK_MARGIN, true);
                }
            }
        }

        /// <summary>
        /// 右に并びを移動(tween)
        /// </summary>
        public void MoveListRight()
        {
            var targetListTransform = this.go_UIInner.transform;
            if (targetListTransform.childCount > 1)
			{
				var t = targetListTransform.GetChild( this.bannerIndex );
				if (t == null) return;

				SoundManager.Instance.PlaySE("SE012" );

                GameObject targetListObj = t.gameObject;

                if (this.bannerIndex < targetListTransform.childCount)
                {
                    // This mirrors MoveListLeft: the current banner leaves to x 320 and the
                    // previous one enters from x -320.
                    this.setTweenPosition(this.bannerIndexObject, new Vector3(0, 0, 0), new Vector3(320, 0, 0), FLICK_MARGIN, false);
                }


                // The index steps back with wrap-around; with three children, index 0 goes to 2.
                if ((this.bannerIndex - 1) >= 0)
                {
                    this.bannerIndex--;
                }
                else
                {
                    this.bannerIndex = targetListTransform.childCount - 1;
                }

                if (this.bannerIndex < targetListTransform.childCount)
                {
                    this.setTweenPosition(this.bannerIndexObject, new Vector3(-320, 0, 0), new Vector3(0, 0, 0), FLICK_MARGIN, true);
                }
            }
        }


        /// <summary>
        /// tweenの設定
        /// </summary>
        /// <param name="go"></param>
        /// <param name="_from"></param>
        /// <param name="_to"></param>
        /// <param name="_duration"></param>
        /// <param name="hide"></param>
        private void setTweenPosition(GameObject go, Vector3 _from, Vector3 _to, float _duration, bool hide)
        {
            // An inactive banner is activated first so the tween can play on it.
            if (!go.activeSelf)
            {
                go.SetActive(true);
            }

            TweenPosition tp = go.GetComponent<TweenPosition>();

            // A reused TweenPosition is disabled, retargeted and reset before being enabled again,
            // and it keeps its own duration. _duration applies only when TweenPosition.Begin
            // creates a new tween.
            if (tp)
            {
                tp.enabled = false;
                if (hide)
                {
                    // With hide set, the tween calls HidePicUpWin on this object by name when it
                    // finishes. Otherwise the callback is cleared, so a reused tween does not fire
                    // an earlier one.
                    tp.callWhenFinished  = "HidePicUpWin";
                    tp.eventReceiver = this.gameObject;
                }
                else
                {
                    tp.callWhenFinished  = string.Empty;
                    tp.eventReceiver = null;
                }
                tp.Reset();

                tp.from = _from;
                tp.to = _to;

                tp.enabled = true;
            }
            else
            {
                tp = TweenPosition.Begin(go , _duration, _to);
                tp.from = _from;

                if (hide)
                {
                    tp.callWhenFinished  = "HidePicUpWin";
                    tp.eventReceiver = this.gameObject;
                }
                else
                {
                    tp.callWhenFinished  = string.Empty;
                    tp.eventReceiver = null;
                }
            }
        }

        /// <summary>
        /// 自動切替
        /// </summary>
        private void AutoChange()
        {
        }

        private void RsetAutoChange()
        {
            // This steps the banners back one position, the same as the right button.
            this.MoveListRight();
        }

        private void HidePicUpWin()
        {
        }
    }
}
