/*
 * Runs a screen where the player types a serial number and submits it to claim a reward, with a
 * rotating banner carousel beside it. AfterInit creates the reward request, wires the back and
 * submit buttons, slides the panels in, lays out the banners and sets the input keyboard type.
 * With two or more banners, a gauge shrink tween finishes in RsetAutoChange, which rotates the
 * carousel and restarts the gauge, so the cycle repeats with CenterId as the shared index of the
 * centred banner. Submitting shows a connecting overlay, waits one second, sends the number and,
 * on success, shows a popup that leads to the Present scene.
 */
using UnityEngine;
using System.Collections;
using Models;
using Utility;
using System;
using System.Collections.Generic;

namespace C.Info
{
    public class InfoSerialNumberController : drataLorSceneBehaviour
    {

        /// <summary>
        /// ヘッドラインオブジェクト
        /// </summary>
        public GameObject goHeadline;

        /// <summary>
        /// コンテンツパーツオブジェクト
        /// </summary>
        public GameObject goContents;

        /// <summary>
        /// 戻るボタンオブジェクト
        /// </summary>
        public GameObject goBackButton;

        /// <summary>
        /// 受け取るボタンｵﾌﾞｼﾞｪｸﾄ
        /// </summary>
        public GameObject go_SubmitBtn;

        /// <summary>
        /// シリアルナンバーのインプットラベル
        /// </summary>
        public GameObject go_Label_Input;

        /// <summary>
        /// バナーのプレハブ
        /// </summary>
        public GameObject BannerPrefab;

        /// <summary>
        /// バナーの表示エリア
        /// </summary>
        public GameObject BannerArea;

        /// <summary>
        /// ゲージ
        /// </summary>
        public GameObject Gauge;

        /// <summary>
        /// 最初のオブジェクトの添字（リストの位置がどこにあるか）
        /// </summary>
        private int CenterId;    // 先頭の位置

        // 報酬取得・伝送エンドポイント
        private GetSerialNumberReward getSerialNumberReward;

        public override void AfterInit()
        {
            // The request object is built and initialised first because connect later writes the
            // serial number into its St and runs its Process coroutine.
            getSerialNumberReward = new GetSerialNumberReward();
            getSerialNumberReward.Init();
            // ボタンイベントの情報取得
            this.SetButtonEvents();
            // シーンの演出描画
            sceneStartAnimation();
            setBanner();
            setinputStatus();
        }

        private void setinputStatus()
        {
            // The UIInput sits on the parent of the label object, not on the label itself; Default
            // selects the general text keyboard rather than a numeric one.
            var input = this.go_Label_Input.transform.parent.gameObject.GetComponent<UIInput>();
            input.type = UIInput.KeyboardType.Default;
        }

        /// <summary>
        /// シーンの開始演出を行う
        /// </summary>
        private void sceneStartAnimation()
        {
            string beforeSceneName = SceneChangeManager.Instance.GetBeforeSceneName();
            // The panels slide in only when arriving from a scene other than BaseScene; from
            // BaseScene they are left where they are.
            if (beforeSceneName != @"BaseScene")
            {
                this.MoveFromLeft(this.goHeadline, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
                this.MoveFromRight(this.goContents, string.Empty, string.Empty, 0, 0, 0.0f, 0.4f);
            }
        }

        // Use this for initialization
        private void SetButtonEvents()
        {
            // The handlers are named by string, so renaming onClickgoBackBtn or
            // onClickGetRewardBtn means changing these strings too.
            SetButtonEvent(this.goBackButton, "OnClick", this.gameObject, "onClickgoBackBtn", true);
            SetButtonEvent(this.go_SubmitBtn, "OnClick", this.gameObject, "onClickGetRewardBtn", true);
        }

        private void setBanner()
        {
            if (BannerPrefab != null)
            {
                List<BannerStructure> banners = BannerStructure.FindAvailable(Singleton<G>.Instance.User.St);
                Transform BannerAreaTransform = BannerArea.transform;

                // A null or empty list leaves the banner area empty and the gauge untouched, so no
                // rotation ever starts.
                if (banners != null && banners.Count > 0)
                {
                    for (int i = 0; i < banners.Count; i++)
                    {
                        //場所設定　スケール調整
                        GameObject go = GetInstantiate(BannerPrefab);
                        // CenterId is used as a child index of BannerArea, so it matches
                        // banners[i] only while the banners are its only children and are added in
                        // this order.
                        go.name = i.ToString();
                        go.transform.parent = BannerAreaTransform;
                        // Banners sit 320 units apart (index 0 at 0, 1 at 320, 2 at 640), so only
                        // index 0 starts centred, matching CenterId's initial 0.
                        go.transform.localPosition = new Vector3(320 * i, 0, 0);
                        go.transform.localScale = new Vector3(1, 1, 1);
                        go.SetActive(true);

                        //リスト格納
                        C.Root.Object.BannerObject obj = go.GetComponent<C.Root.Object.BannerObject>();
                        // A click on the banner calls OnClickBanner with this object, which opens
                        // the banner's URL.
                        obj.Initialize(banners[i]);

                        //内容描画
                        obj.UpdateView();

                        //クリックでオープン
                        SetButtonEvent(go, "OnClick", this.gameObject, "OnClickBanner", true);
                    }
                    //バナーが2つ以上ならループアニメーション開始
                    if (banners.Count > 1)
                    {
                        // With a single banner there is nothing to rotate, so the gauge and the
                        // timed loop stay off.
                        Gauge.SetActive(true);
                        AutoChange();
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the countdown gauge by tweening its x scale from 262 to 0 while keeping y and
        /// z; when the tween ends it calls RsetAutoChange on this object.
        /// </summary>
        private void AutoChange()
        {
            var scale = Gauge.GetComponent<TweenScale>();

            Vector3 tempScale = Gauge.transform.localScale;
            tempScale.x = 262;
            Vector3 to = tempScale;
            to.x = 0;

            // An existing TweenScale is disabled, reset, retargeted and re-enabled, so one
            // component is reused every cycle and keeps its earlier duration; otherwise Begin
            // creates one lasting 10 seconds.
            if ((bool)scale)
            {
                scale.enabled = false;

                scale.Reset();
                scale.from = tempScale;
                scale.to = to;

                // This string must match the RsetAutoChange method name exactly.
                scale.callWhenFinished = "RsetAutoChange";
                scale.eventReceiver = this.gameObject;

                scale.enabled = true;
            }
            else
            {
                scale = TweenScale.Begin(Gauge, 10f, to);
                scale.from = tempScale;
                scale.callWhenFinished = "RsetAutoChange";
                scale.eventReceiver = this.gameObject;
            }
        }

        /// <summary>
        /// Called when the gauge finishes; MoveListRight calls AutoChange again, which keeps the
        /// carousel looping.
        /// </summary>
        private void RsetAutoChange()
        {
            MoveListRight();
        }

        /// <summary>
        /// リストを右移動させる
        /// </summary>
        public void MoveListRight()
        {
            // With two or more banners, the centred banner slides from 0 to 320 and CenterId steps
            // down, wrapping from 0 to the last index (with 3 banners, 0 becomes 2). The new
            // centre then slides in from -320, and the gauge restarts so the countdown begins
            // again.
            Transform BannerTransform = BannerArea.transform;
            if (BannerTransform.childCount > 1)
            {
                SoundManager.Instance.PlaySE("SE012");
                //現在中央に位置しているバナーを右に移動
                if (CenterId < BannerTransform.childCount)
                {
                    // The outgoing banner gets hide false, so its tween clears any old finish
                    // callback.
                    setTweenPosition(BannerTransform.GetChild(CenterId).gameObject, new Vector3(0, 0, 0), new Vector3(320, 0, 0), 0.2f, false);
                }
                //中央のを減らす
                if (CenterId - 1 >= 0)
                {
                    CenterId--;
                }
                else
                {
                    //リストの長さ-1
                    CenterId = BannerTransform.childCount - 1;
                }
                //左から中央に移動
                if (CenterId < BannerTransform.childCount)
                {
                    // Only the incoming tween calls HidePicUpWin on arrival, which hides every
                    // banner except the new centre.
                    setTweenPosition(BannerTransform.GetChild(CenterId).gameObject, new Vector3(-320, 0, 0), new Vector3(0, 0, 0), 0.2f, true);
                }

                AutoChange();
            }
        }

        /// <summary>
        /// リストを左移動させる
        /// </summary>
        public void MoveListLeft()
        {
            // Mirror of MoveListRight: the centre slides to -320 and CenterId steps up, wrapping
            // from the last index to 0 (with 3 banners, 2 becomes 0). The next banner slides in
            // from 320, and the gauge restarts.
            Transform BannerTransform = BannerArea.transform;
            if (BannerTransform.childCount > 1)
            {
                SoundManager.Instance.PlaySE("SE012");
                //現在中央に位置しているバナーを左に移動
                if (CenterId < BannerTransform.childCount)
                {
                    setTweenPosition(BannerTransform.GetChild(CenterId).gameObject, new Vector3(0, 0, 0), new Vector3(-320, 0, 0), 0.2f, false);
                }
                //中央のを増やす
                if (CenterId + 1 < BannerTransform.childCount)
                {
                    CenterId++;
                }
                else
                {
                    //リストの最初
                    CenterId = 0;
                }
                //右から中央に移動
                if (CenterId < BannerTransform.childCount)
                {
                    setTweenPosition(BannerTransform.GetChild(CenterId).gameObject, new Vector3(320, 0, 0), new Vector3(0, 0, 0), 0.2f, true);
                }
                AutoChange();
            }
        }

        private void setTweenPosition(GameObject go, Vector3 _from, Vector3 _to, float _duration, bool hide)
        {
            // HidePicUpWin may have turned this banner off, so it is switched back on before it is
            // animated.
            if (!go.activeSelf)
            {
                go.SetActive(true);
            }
            TweenPosition full = go.GetComponent<TweenPosition>();

            // A reused TweenPosition is disabled, given its callback, reset, retargeted and
            // re-enabled, and keeps its earlier duration; _duration applies only when Begin
            // creates the component.
            if ((bool)full)
            {
                full.enabled = false;
                if (hide)
                {
                    full.callWhenFinished = "HidePicUpWin";
                    full.eventReceiver = this.gameObject;
                }
                else
                {
                    // Clearing the callback stops a reused tween from calling HidePicUpWin left
                    // over from an earlier incoming move.
                    full.callWhenFinished = string.Empty;
                    full.eventReceiver = null;
                }
                full.Reset();
                full.from = _from;
                full.to = _to;
                full.enabled = true;
            }
            else
            {
                full = TweenPosition.Begin(go, _duration, _to);
                full.from = _from;
                if (hide)
                {
                    full.callWhenFinished = "HidePicUpWin";
                    full.eventReceiver = this.gameObject;
                }
                else
                {
                    full.callWhenFinished = string.Empty;
                    full.eventReceiver = null;
                }
            }
        }

        /// <summary>
        /// Turns off every banner child except the one at CenterId, so the banners parked at plus
        /// or minus 320 are hidden once the new centre has arrived.
        /// </summary>
        private void HidePicUpWin()
        {
            Transform BannerTransform = BannerArea.transform;
            for (int i = 0; i < BannerTransform.childCount; i++)
            {
                if (i != CenterId)
                {
                    GameObject go = BannerTransform.GetChild(i).gameObject;
                    if (go.activeSelf)
                    {
                        go.SetActive(false);
                    }
                }
            }
        }


        public void OnClickBanner(GameObject go)
        {
            go.GetComponent<C.Root.Object.BannerObject>().OpenUrl();
        }

        public override void OnUpdate()
        {

        }

        /// <summary>
        /// 戻るボタンが押されたときの処理
        /// </summary>
        private void onClickgoBackBtn(GameObject go)
        {
            playSlideAction("InfoIndex");
        }

        //画面スライドするアクションを実行する
        private void playSlideAction(string nextSceneName)
        {
            base.MoveToLeft(this.goHeadline, string.Empty, string.Empty, -330, 0, 0.0f, 0.4f);
            // changeSceneCall is passed by name with the target scene as its argument, alongside
            // the contents sliding right.
            base.MoveToRight(this.goContents, "changeSceneCall", nextSceneName, 330, 0, 0.0f, 0.4f);
        }

        private void changeSceneCall(string sceneName)
        {
            base.StartCoroutine(base.ChangeScene(sceneName, string.Empty));
        }

        /// <summary>
        /// 受取ボタン押下
        /// </summary>
        /// <param name="go"></param>
        private void onClickGetRewardBtn(GameObject go)
        {
            base.StartCoroutine(connect());
        }

        private IEnumerator connect()
        {
            // The serial number is read from the label's displayed text.
            var serialNumber = this.go_Label_Input.GetComponent<UILabel>().text;
            Overlayer.Instance.ConnectOverlayActive(true);
            yield return new WaitForSeconds(1f);
            getSerialNumberReward.St.SerialNumber = serialNumber;
            // Process reports a bool through the callback; only a true result is acted on here,
            // with a popup whose confirmation changes to the Present scene.
            base.StartCoroutine(getSerialNumberReward.Process(result =>
            {
                if (result)
                {
                    PopupArea.Instance.Show(FormatText.SERIAL_REWARD_GET, () =>
                    {
                        // プレゼントボックス画面へ遷移
                        base.StartCoroutine(base.ChangeScene("Present", "default"));
                    });
                }
            }));
        }
    }
}
