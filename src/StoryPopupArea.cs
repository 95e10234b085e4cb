/*
 * Runs a two-button yes/no popup for story scenes. Show2 stores the labels and callbacks,
 * activates the object and plays a fade-and-scale-in. A click plays a sound, sends an optional
 * named message to CallbackTarget, then runs and clears the matching delegate. The fade-out that
 * follows ends by calling clearSetting, which resets the per-show settings and deactivates the
 * object. Button references are found once in Awake by child path, so the Popup/Buttons hierarchy
 * must exist.
 */
using System;
using UnityEngine;
using C;
using UIScripts;

public class StoryPopupArea : C.drataLorBehaviour
{
	public System.Action okCallback { get; set; }
	public System.Action ngCallback { get; set; }
	public GameObject CallbackTarget;
	public string OkCallbackMethod;
	public string NgCallbackMethod;

	public bool NoNg = false;	//ボタンが１つの場合
	public int Height = 0;		//fixed height.

	private GameObject goPopup;
	private UILabel message;
	private GameObject okBtn;
	private GameObject ngBtn;
	private GameObject go_okBtn_Label;
	private GameObject go_ngBtn_Label;

	private string okBtnLabel { get; set; }
	private string ngBtnLabel { get; set; }
	/// <summary>
	/// Counts Show2 calls so that okClick can tell whether its callback opened the popup again.
	/// </summary>
	private int showCount = 0;
	

	protected static PopupArea instance;
	/// <summary>
	/// Returns a cached PopupArea taken from the overlay's popup object and fetches it again when
	/// the cache is null; if no component is found, it logs an error and returns null.
	/// </summary>
	public static PopupArea Instance
	{
		get
		{
			//キャッシュが消されていたら取得しなおす
			if (instance == null) {
				instance = Overlayer.Instance.Popup.GetComponent<PopupArea> ();
				if (instance == null) {
					Logger.LogError ("PopupArea Instance Error");
				}
			}
			return instance;
		}
	}


	public int DefaultHeight = 150;

	/**
	 * ボタンのラベルを個別に設定可能なアップデート.
	 */
	public void Show2(string okLabel, 
	                  System.Action okCallback, 
	                  string ngLabel,
	                  System.Action ngCallback) {
		// Every show resets Height to DefaultHeight and NoNg to false, whatever values they held
		// before.
		Height = DefaultHeight;
		NoNg = false;
		showCount++;
		this.okCallback = okCallback;
		this.ngCallback = ngCallback;

		okBtnLabel = okLabel;
		ngBtnLabel = ngLabel;
		
		gameObject.SetActive (true);
		UpdateView ();
	}
	
	public void initUpdateTargetRef ()
	{
		goPopup = gameObject.transform.FindChild("Popup").gameObject;
		okBtn = goPopup.transform.FindChild ("Buttons/BtnYes").gameObject;
		ngBtn = goPopup.transform.FindChild ("Buttons/BtnNo").gameObject;
		go_okBtn_Label = goPopup.transform.FindChild ("Buttons/BtnYes/Label").gameObject;
		go_ngBtn_Label = goPopup.transform.FindChild ("Buttons/BtnNo/Label").gameObject;
		SetButtonEvent (okBtn, "OnClick", gameObject, "okClick", false);
		SetButtonEvent (ngBtn, "OnClick", gameObject, "ngClick", false);

		var okBtnInctn = okBtn.GetComponent<UIButtonInteraction>();
		if (okBtnInctn != null) {
			// Both buttons get an empty SE value, and the click handlers play their own sound.
			okBtnInctn.SE = string.Empty;
		}

		var ngBtnInctn = ngBtn.GetComponent<UIButtonInteraction>();
		if (ngBtnInctn != null) {
			ngBtnInctn.SE = string.Empty;
		}
	}

	public void Awake() {
		initUpdateTargetRef ();
	}

	private string okBtnLabelDefault = "はい";

	private string ngBtnLabelDefault = "いいえ";
		
	/// <summary>
	/// A null or empty label falls back to the default, so Show2(null, ...) shows "はい".
	/// </summary>
	public string getOkBtnLabelText() {
		if (string.IsNullOrEmpty(okBtnLabel)) {
			return okBtnLabelDefault;
		} else {
			return okBtnLabel;
		}
	}
	
	public string getNgBtnLabelText() {
		if (string.IsNullOrEmpty(ngBtnLabel)) {
			return ngBtnLabelDefault;
		} else {
			return ngBtnLabel;
		}
	}

	public void UpdateView ()
	{
		okBtn.SetActive (true);

		ngBtn.SetActive(true);

		go_okBtn_Label.GetComponent<UILabel>().text = getOkBtnLabelText();
		go_ngBtn_Label.GetComponent<UILabel>().text = getNgBtnLabelText();

		fadeInAnimation();
	}

	private void fadeInAnimation () {
		// Scale is set back to 1 first because ScaleFrom animates from 0.01 up to the current
		// scale, which is then the end size.
		goPopup.transform.localScale = new Vector3 (1, 1, 1);
		
		TweenAlpha ta = TweenAlpha.Begin (goPopup, 0.15f, 1);
		ta.from = 0;
		iTween.ScaleFrom (goPopup, iTween.Hash ("x", 0.01f, "y", 0.01f, "time", 0.4f));
		goPopup.SetActive (true);
	}

	private void fadeOutAnimation () {
		TweenAlpha ta = TweenAlpha.Begin (goPopup, 0.2f, 0);
		ta.from = 1;
		// After the 0.4 s scale tween, clearSetting is called by name on this object; the alpha
		// tween has already finished at 0.2 s.
		iTween.ScaleTo(goPopup, iTween.Hash(
			"x", 0.01f, 
			"y", 0.01f, 
			"time", 0.4f, 
			"oncomplete", "clearSetting", 
			"oncompletetarget", this.gameObject
		));
	}

	void okClick (GameObject go)
	{
		SoundManager.Instance.PlaySE ("SE010");
		if (CallbackTarget != null)
		{
			CallbackTarget.SendMessage(OkCallbackMethod, null, SendMessageOptions.DontRequireReceiver);
		}
		int shownBefore = showCount;
		if (okCallback != null)
		{
			// The delegate is copied and cleared before it runs, so a callback that calls Show2
			// and sets a new okCallback keeps that new callback.
			System.Action cb = okCallback;

			// クリックコールバックを毎度初期化
			okCallback = null;
			cb ();
		}
		// If the callback called Show2, showCount has moved on (for example from 3 to 4), so the
		// fade-out is skipped and the new popup stays open.
		if (showCount == shownBefore) {
			fadeOutAnimation ();
		}
	}

	void ngClick (GameObject go)
	{
		SoundManager.Instance.PlaySE ("SE010");
		if (CallbackTarget != null)
		{
			CallbackTarget.SendMessage(NgCallbackMethod, null, SendMessageOptions.DontRequireReceiver);
		}
		if (ngCallback != null)
		{
			// Here the delegate is invoked first and cleared afterwards, and the fade-out below
			// always runs.
			ngCallback ();

			// クリックコールバックを毎度初期化
			ngCallback = null;

		}
		
		//自身を非表示に
		fadeOutAnimation ();
	}

	private void clearSetting () {
		// Restoring scale to 1 means the next fadeInAnimation starts from full size.
		goPopup.transform.localScale = new Vector3 (1, 1, 1);
		CallbackTarget = null;
		OkCallbackMethod = null;
		NgCallbackMethod = null;
		NoNg = false;
		Height = 0;
		okBtnLabel = null;
		ngBtnLabel = null;

		gameObject.SetActive (false);
	}
}
