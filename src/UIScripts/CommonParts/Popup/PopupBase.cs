using UnityEngine;
using System.Collections;
using Utility;

namespace UIScripts.CommonParts.Popup
{
  /// <summary>
  /// public void Show(string message, string yesLabel = "OK", System.Action yesCallback = null, int height = DEFAULT_HEIGHT)
  /// public void Confirm(string message, string yesLabel = "OK", System.Action yesCallback = null, string noLabel = "いいえ", System.Action noCallback = null, int height = DEFAULT_HEIGHT)
  /// を定義してるのでこれで呼び出して、
  /// さらに追加する必要がある場合は
  /// BottomButton**.cs/Top**.csのように追記する
  ///
  /// 実体はInitializePopup.cs:NewPopupのスクリプト
  /// </summary>
  public abstract class PopupBase : C.drataLorBehaviour
  {
    #region const
    public const int DEFAULT_HEIGHT = 150;
    public const string DEFAULT_OK_LABEL = "OK";
    public const string DEFAULT_YES_LABEL = "はい";
    public const string DEFAULT_NO_LABEL = "いいえ";
    #endregion

    #region public parameters

    /// <summary> 本文テキスト :Label</summary>
    public GameObject go_message;
    /// <summary> 背景 :Tweenコンポーネントがついている</summary>
    public GameObject go_Background;

    /// <summary> 一般Popup 「OK」表記のボタンラベル:Label</summary>
    public GameObject go_okLabel;
    /// <summary> 一般Popup 「OK」表記のボタン:ButtonScale</summary>
    public GameObject go_okButton;
    /// <summary> 確認Popup 「はい」表記のボタンラベル:Label</summary>
    public GameObject go_yesLabel;
    /// <summary> 確認Popup 「はい」表記のボタン:ButtonScale</summary>
    public GameObject go_yesButton;
    /// <summary> 確認Popup 「いいえ」表記のボタンラベル:Label</summary>
    public GameObject go_noLabel;
    /// <summary> 確認Popup 「いいえ」表記のボタン:ButtonScale</summary>
    public GameObject go_noButton;
    #endregion

    #region member parameters
    /// <summary> 対象の子要素</summary>
    protected Transform beforeBodyParts;
    /// <summary> 対象の子要素</summary>
    protected Transform beforeButtons;

    // init処理を簡略化
    protected bool initUpdateTargetRefFlag = false;

    /// <summary> yesかokが押された場合のコールバック </summary>
    protected System.Action okCallback;
    /// <summary> noが押された場合のコールバック </summary>
    protected System.Action noCallback;

    /// <summary> okボタンを押したかどうか </summary>
    private bool isClickOkBtn = true;
    #endregion

    #region public methods
    /// <summary>
    /// 初期化メソッド (本当はAwakeで初期化したかったけどUnityScriptから呼んでるから仕方ない)
    /// </summary>
    public virtual void initUpdateTargetRef()
    {
      // Child lookup by name returns null when the prefab has no "BodyParts" or "Buttons" child,
      // and fixedWindowPosition would then fail on beforeBodyParts.
      beforeBodyParts = gameObject.transform.FindChild("BodyParts");
      beforeButtons = gameObject.transform.FindChild("Buttons");
      // All three buttons send OnClick to callTapEvent on this object, which tells them apart by
      // comparing the sender with the button fields.
      SetButtonEvent(go_okButton, "OnClick", gameObject, "callTapEvent");
      SetButtonEvent(go_yesButton, "OnClick", gameObject, "callTapEvent");
      SetButtonEvent(go_noButton, "OnClick", gameObject, "callTapEvent");
    }
    #endregion

    #region private method
    protected void fadeInAnimation()
    {
      // This flag stays set until initializePopup clears it at the end of the fade-out, so a later
      // RenderView on any popup waits until then.
      NewPopup.Instance.isRunningPopup = true;

      // A leftover "fadeOut" tween is stopped so that its oncomplete cannot hide and reset the
      // popup just as it opens again.
      var fadeoutFlag = gameObject.GetComponent<iTween>();
      if (fadeoutFlag != null)
      {
        fadeoutFlag.isRunning = false;
        iTween.StopByName(gameObject, "fadeOut");
      }

      // The scale is reset first because a fade-out shrinks the popup to 0.01 and ScaleFrom tweens
      // from the given size back to the current one.
      gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

      TweenAlpha.Begin(go_Background, 0.15f, 0.8f).from = 0f;
      TweenAlpha.Begin(gameObject, 0.15f, 1f).from = 0f;

      // The popup grows from 0.01 to full size over 0.4 s while both alpha tweens take 0.15 s.
      iTween.ScaleFrom(gameObject, iTween.Hash(
                                      "x", 0.01f, "y", 0.01f, "time", 0.4f));

      // Activation comes after the tweens are set, and the NewPopup root is turned on too, since
      // DeActiveAllPopup turns it off on close.
      gameObject.SetActive(true);
      NewPopup.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// The dialog fades out in 0.2 s while the backdrop fades over 0.4 s, the same time as the
    /// scale tween, so initializePopup runs once everything is hidden.
    /// </summary>
    protected void fadeOutAnimation()
    {
      TweenAlpha.Begin(gameObject, 0.2f, 0f).from = 1f;
      TweenAlpha.Begin(go_Background, 0.4f, 0f).from = 0.8f;

      // The name "fadeOut" lets fadeInAnimation stop this tween if the popup is shown again before
      // it ends.
      iTween.ScaleTo(gameObject, iTween.Hash(
                                                "name", "fadeOut",
                                                "x", 0.01f, "y", 0.01f, "time", 0.4f,
                                                "oncomplete", "initializePopup",
                                                "oncompletetarget", gameObject));
    }

    /// <summary>
    /// タップイベント
    /// </summary>
    /// <param name="go">ゲームオブジェクト</param>
    protected virtual void callTapEvent(GameObject go)
    {
      // A click from any other object leaves isClickOkBtn as it was before the popup still fades
      // out.
      if (go == go_yesButton)
      {
        isClickOkBtn = true;
      }

      if (go == go_okButton)
      {
        isClickOkBtn = true;
      }

      if (go == go_noButton)
      {
        isClickOkBtn = false;
      }

      fadeOutAnimation();
    }

    /// <summary>
    /// プレハブを初期化(閉じる時用)
    /// 本当はAwakeで行いたいけどUnityScriptから呼び出しているのでしょうがない…
    /// </summary>
    protected virtual void initializePopup()
    {
      // The flag is cleared before the callbacks run, so a callback can open the next popup
      // without waiting.
      NewPopup.Instance.isRunningPopup = false;

      DeActiveAllPopup();
      destroyTween();
      // The callback runs after every popup is hidden and the old tweens are removed, so a callback
      // that opens a new popup is not hidden or reset straight away.
      callBackAction();
    }

    private void destroyTween()
    {
      // Destroying the TweenAlpha components makes the next TweenAlpha.Begin start from a fresh
      // component.
      var self = gameObject.GetComponent<TweenAlpha>();
      var target = go_Background.GetComponent<TweenAlpha>();

      if (self != null)
      {
        DestroyImmediate(self);
      }
      if (target != null)
      {
        DestroyImmediate(target);
      }
    }

    private void callBackAction()
    {
      // The callbacks are cleared before they run so they cannot fire again when the popup is used
      // a second time, and a popup opened from a callback keeps its own.
      var ok = okCallback;
      var no = noCallback;
      okCallback = null;
      noCallback = null;
      if (isClickOkBtn)
      {
        // RenderView replaces a null callback with an empty action, so neither call here meets
        // null after a normal show.
        ok();
      }
      else
      {
        no();
      }
    }

    /// <summary> 全てのポップアップを非表示にする </summary>
    public void DeActiveAllPopup()
    {
      // This hides all four popups, not only this one, because they share the NewPopup root.
      NewPopup.Instance.gameObject.SetActive(false);
      NormalPopup.Instance.gameObject.SetActive(false);
      ImagePopup.Instance.gameObject.SetActive(false);
      GorgeousPopup.Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// 外部から閉じるメソッド
    /// </summary>
    public void onClose()
    {
      fadeOutAnimation();
    }

    /// <summary>
    /// Show a message
    /// @param message
    /// @param yesLabel default "OK"
    /// @param yesCallback?: () => void
    /// @param options?: {
    ///   height?: number
    /// }
    /// </summary>
    public void Show(string message, string yesLabel = DEFAULT_OK_LABEL, System.Action yesCallback = null, int height = DEFAULT_HEIGHT)
    {
      // The coroutine runs on G.Instance, so it keeps running even while this popup object is
      // inactive.
      G.Instance.StartCoroutine(_Show(message, yesLabel, yesCallback, height));
    }
    protected IEnumerator _Show(string message, string yesLabel, System.Action yesCallback, int height)
    {
      // The callback is stored only once no other popup is running, so a second call made while one
      // is open does not replace its callback.
      while (NewPopup.Instance.isRunningPopup)
      {
        yield return null;
      }
      okCallback = yesCallback;
      yield return G.Instance.StartCoroutine(RenderView(height, message, yesLabel));
    }

    /// <summary>
    /// Confirm an action
    /// @param message
    /// @param yesLabel?: string
    /// @param yesCallback(): void
    /// @param noLabel?: string
    /// @param noCallback(): void
    /// @param options?: {
    ///   height?: number
    /// }
    /// </summary>
    public void Confirm(string message, string yesLabel = DEFAULT_OK_LABEL, System.Action yesCallback = null, string noLabel = DEFAULT_NO_LABEL, System.Action noCallback = null, int height = DEFAULT_HEIGHT)
    {
      G.Instance.StartCoroutine(_Confirm(message, yesLabel, yesCallback, noLabel, noCallback, height));
    }
    protected IEnumerator _Confirm(string message, string yesLabel, System.Action yesCallback, string noLabel, System.Action noCallback, int height)
    {
      while (NewPopup.Instance.isRunningPopup)
      {
        yield return null;
      }
      // The no callback is stored in the field here so that a null value is replaced with an empty
      // action later in RenderView.
      okCallback = yesCallback;
      this.noCallback = noCallback;

      yield return G.Instance.StartCoroutine(RenderView(height, message, yesLabel, noLabel));
    }

    protected virtual IEnumerator RenderView(int height, string message, string yesLabel, string noLabel = null)
    {
      // 親ポップアップが起動中だった場合は処理を抜け出す
      while (NewPopup.Instance.isRunningPopup)
      {
        yield return null;
      }

      // initUpdateTargetRefFlag is never set to true in the code shown, so this branch runs and
      // adds the button events on every render.
      if (!initUpdateTargetRefFlag)
      {
        initUpdateTargetRef();
      }

      // A null or empty noLabel shows the single OK button; any other value shows the yes and no
      // pair.
      if (string.IsNullOrEmpty(noLabel))
      {
        go_okButton.SetActive(true);
        go_yesButton.SetActive(false);
        go_noButton.SetActive(false);
      }
      else
      {
        go_okButton.SetActive(false);
        go_yesButton.SetActive(true);
        go_noButton.SetActive(true);
      }

      if (okCallback == null)
      {
        okCallback = () => { };
      }

      if (noCallback == null)
      {
        noCallback = () => { };
      }

      UpdateText(go_message, message);
      UpdateText(go_okLabel, yesLabel);
      UpdateText(go_yesLabel, yesLabel);
      // The no label is updated even in the single-button case, when noLabel may be null.
      UpdateText(go_noLabel, noLabel);

      fixedWindowPosition(height);
      fadeInAnimation();
      yield return null;
    }

    /// <summary>
    /// 表示位置の修正
    /// </summary>
    /// <param name="height">高さ</param>
    protected virtual void fixedWindowPosition(int height)
    {
      // Integer division comes before the float conversion, e.g. height 150 gives 150/2 - 20 = 55,
      // and height 151 also gives 55.
      float plusMinusPosition = height / 2 - 20;

      // Body
      var body = beforeBodyParts.transform.FindChild("Body");
      // The body is stretched by setting its y scale directly to the height value.
      body.localScale = new Vector3(body.localScale.x, height, body.localScale.z);

      // Top / Bottom
      var top = beforeBodyParts.transform.FindChild("Top");
      // Top and bottom sit symmetrically at +55 and -55 for height 150, and the buttons share the
      // bottom line.
      top.transform.localPosition = new Vector3(top.localPosition.x, plusMinusPosition, top.localPosition.z);
      var bottom = beforeBodyParts.transform.FindChild("Bottom");
      bottom.transform.localPosition = new Vector3(bottom.localPosition.x, -plusMinusPosition, bottom.localPosition.z);

      // ok, yes, no
      var okBtnTransformPos = go_okButton.transform.localPosition;
      go_okButton.transform.localPosition = new Vector3(okBtnTransformPos.x, -plusMinusPosition, okBtnTransformPos.z);

      var yesBtnTransformPos = go_yesButton.transform.localPosition;
      go_yesButton.transform.localPosition = new Vector3(yesBtnTransformPos.x, -plusMinusPosition, yesBtnTransformPos.z);

      var noBtnTransformPos = go_noButton.transform.localPosition;
      go_noButton.transform.localPosition = new Vector3(noBtnTransformPos.x, -plusMinusPosition, noBtnTransformPos.z);
    }
    #endregion
  }
}
