/*
 * Runs one shared modal popup root that can show several kinds of popup: a plain or gorgeous
 * message box with OK or Yes/No buttons, a picture-card box, a login bonus panel, a paged tutorial
 * or redirect image viewer, and a slot-extension dialog. Callers get it through Instance and call
 * a Show, ShowG, Show2 or Confirm style method. That method stores the message, labels and
 * callbacks in fields, picks the layout through useID and calls UpdateView, which sizes the box
 * and fades it in. A button press records which button was hit and starts fadeOutAnimation. When
 * its tween ends, clearSetting resets the layout, deactivates the root and then runs the stored
 * delegate or SendMessage target. The fields hold the state of one popup at a time, so opening
 * another popup overwrites it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Models;
using Utility;
using Utility.Server;

/// <summary>
// ポップアップ表示を行うクラス。
/// </summary>
public class PopupArea : C.drataLorBehaviour
{
	/// <summary>
	/// Body height used by every string-based Show and Confirm call, and by the dictionary form
	/// when it has no "height" key. With 150, UpdateView puts the top edge at +55 and the bottom
	/// edge and buttons at -55.
	/// </summary>
	public int DefaultHeight = 150;
	/// <summary>
	/// Read by UpdateView for the normal, gorgeous and login bonus layouts. ShowPicG writes its
	/// message straight to the label and never reads this field.
	/// </summary>
	public string Message;
	/// <summary>
	/// Only the dictionary _Show sets the target and the two method names. clearSetting sends the
	/// chosen name to the target with DontRequireReceiver, so a target without that method is
	/// ignored.
	/// </summary>
	public GameObject CallbackTarget;
	public string OkCallbackMethod;
	public string NgCallbackMethod;
	/// <summary>
	/// When true, UpdateView shows only the single enter button. When false, it shows the Yes/No
	/// pair.
	/// </summary>
	public bool NoNg;
	public int Height;
	/// <summary>
	/// clearSetting copies these delegates and nulls them before invoking them, so each one fires
	/// at most once per opening.
	/// </summary>
	public System.Action okCallback { get; set; }
	public System.Action ngCallback { get; set; }
	/// <summary>
	/// A null or empty label falls back to its default through the matching get…LabelText method.
	/// </summary>
	private string enterBtnLabel { get; set; }
	private string okBtnLabel { get; set; }
	private string ngBtnLabel { get; set; }
	public  GameObject UnitExtensionPopup;
	public GameObject CloseButtonObj;
	/// <summary>
	/// Holds one of the NORMAL…PICPOPUP values. It is set by each public entry point and read later
	/// by UpdateView, fadeInAnimation, fadeOutAnimation and clearSetting.
	/// </summary>
	private int useID;
	private GameObject goBg;
	/// <summary>
	/// Index 0 is the "Popup" child and index 1 is "Popup_gorgeous", matching NORMAL and GORGEOUS.
	/// Every two-element array below uses the same index, so useID can select from all of them
	/// directly.
	/// </summary>
	private GameObject[] goPopup = new GameObject[2]; // 新規用,変化後用
	private GameObject goLBPopup; // ログインボーナス用
	private GameObject LBokBtn; // LB閉じるボタン
	private UILabel LBmessage; // LBメッセージ
	private UILabel[] message = new UILabel[2]; // メッセージ
	private GameObject[] bgBody = new GameObject[2]; // 背景真ん中
	private GameObject[] bgTop = new GameObject[2]; // 背景上
	private GameObject[] bgBottom = new GameObject[2]; // 背景下
	private GameObject[] okBtn = new GameObject[2]; // OKボタン
	private GameObject[] yesBtn = new GameObject[2]; // Yesボタン（システムメッセージ用）
	private GameObject[] ngBtn = new GameObject[2]; // Noボタン（システムメッセージ用）
	private GameObject[] go_enterBtn_Label = new GameObject[2]; // Okボタンラベル（使用はShowの引数に依存）
	private GameObject[] go_okBtn_Label = new GameObject[2]; // Yesボタンラベル（使用はConfirmの引数に依存）
	private GameObject[] go_ngBtn_Label = new GameObject[2]; // Noボタンラベル（使用はConfirmの引数に依存）
	private GameObject goPopupPicG; // 絵カードポップアップ用（キャラ, 衣装, 殿堂入り）
	private GameObject goSubTutorialPopup; //サブチュートリアルポップアップ用
	private GameObject subTutorialOkBtn; //サブチュートリアルポップアップ用のOKボタン
	private GameObject dairyResetBtn; //サブチュートリアルポップアップの機能追加通知のみ表示
	// 横スクロールボタン
	private GameObject leftBtn;
	private GameObject rightBtn;

	/// <summary>
	/// Original layout captured once in initUpdateTargetRef and restored by clearSetting. Because
	/// of this, each resize in UpdateView starts from the scene layout rather than from the
	/// previous popup's size.
	/// </summary>
	private Vector3[] beforeScale = new Vector3[2]; // 初期化用
	private Vector3[] beforeTopPos = new Vector3[2]; // 初期化用
	private Vector3[] beforeBottomPos = new Vector3[2]; // 初期化用
	private Vector3[] beforeOkBtnPos = new Vector3[2]; // 初期化用
	private Vector3[] beforeYesBtnPos = new Vector3[2]; // 初期化用
	private Vector3[] beforeNgBtnPos = new Vector3[2]; // 初期化用

	/// <summary>
	/// Filled lazily by Instance from Overlayer's popup object.
	/// </summary>
	protected static PopupArea instance; // ポップアップシングルトン
	private string enterBtnLabelDefault = "OK"; // Okボタン用ラベルデフォルト
	private string okBtnLabelDefault = "はい"; // Yesボタン用ラベルデフォルト
	private string ngBtnLabelDefault = "いいえ"; // Noボタン用ラベルデフォルト
	/// <summary>
	/// The values 0 and 1 double as indices into the two-element arrays. The values 2–4 select
	/// separate popup objects and must never be used as indices into those arrays.
	/// </summary>
	private int NORMAL = 0; // ノーマルポップアップ
	private int GORGEOUS = 1; // 豪華ポップアップ
	private int LOGINBONUS = 2; // ログインボーナス
	private int SUBTUTORIAL = 3; // サブチュートリアル
	private int PICPOPUP = 4; // 絵カードあり
	/// <summary>
	/// subTutorialId and redirectPopupId are the keys sent to the server when the last page is
	/// confirmed.
	/// </summary>
	private string subTutorialId;	//サブチュートリアルID（サブチュートリアルの完了を確認する用）
	private int subTutorialPage;	//サブチュートリアルの現在の表示名（duelDataの確認フラグ用）
	private int subTutorialPageMax;	//サブチュートリアルページ数
	private bool closeBtnFlg;	// 選択ポップアップ用クリック判定
	private Vector3 touchPosition;	// チュートリアルタッチ開始位置
	private Vector3 touchRemovePosition;	// チュートリアルタッチ終了位置
	/// <summary>
	/// Index of the child under "Sprite" that is currently centred. The children are named "0" to
	/// "n-1" in the order they were created.
	/// </summary>
	private int CenterId;	// 現在表示しているイメージID
	private bool PressBaseIcon;	// ページ遷移中フラグ
	private float moveRange;	// タッチ判定可能範囲
	/// <summary>
	/// Decides whether okClickSubTutorial sends the sub-tutorial update or the redirect update.
	/// </summary>
	private bool isRedirectPopup;   // 別ポップアップからのリダイレクトでの使用の場合はtrue
    private string redirectPopupId;
    private int MaxIconPosX = -150;

	// サブチュートリアル表示の際に使用するOKボタンのポジション
	private Vector3 subTutorialOkBtnDefaultPosition = new Vector3(0.0f, -180.0f, 0.0f);
    private Vector3 subTutorialOkBtnRedirectPosition = new Vector3(-60.0f, -180.0f, 0.0f);

	/// <summary>
	/// Set by the click handlers, read once in clearSetting, and cleared whenever a popup opens.
	/// </summary>
	private bool isOkClick = false;
	private bool isNgClick = false;
	private bool isDairyResetClick = false;

	/// <summary>
	/// Returns false until initUpdateTargetRef has found the login bonus object.
	/// </summary>
	public bool GetLBPopupActive {
		get {
			if (goLBPopup != null) {
				return goLBPopup.activeSelf;
			}
			return false;
		}
	}
	
	// ひとまずシングルトン化する
	public static PopupArea Instance {
		// The component is looked up on first use and cached. If it is missing, an error is logged
		// and null is returned, so callers then fail on their first member access.
		get {
			if (instance == null) {
				instance = Overlayer.Instance.Popup.GetComponent<PopupArea>();
				if (instance == null) {
					Logger.LogError ("PopupArea Instance Error");
				}
			}
			return instance;
		}
	}
	
	// 悪魔枠拡張ポップアップを表示する
	public  void UnitExtension()
	{
		// The root is activated first so that Awake has cached goPopup and goBg before they are
		// used here. Both message popups are hidden so only the extension panel shows.
		this.gameObject.SetActive(true);
		// ポップアップを表示する
		for (int i = 0; i < goPopup.Length; i++) {
			goPopup [i].SetActive (false);
		}
		UnitExtensionPopup.SetActive(true);
		
		// 背景を暗くする（アルファ0ならアニメさせる）
		if (goBg.transform.FindChild("Image").GetComponent<UISprite>().alpha != 0.8f) {
			TweenAlpha.Begin(goBg, 0.15f, 0.8f);
		}
		
	  	var textmsg = UnitExtensionPopup.transform.FindChild("Popup/Label/DataUnit").gameObject;
	  	var textStone = UnitExtensionPopup.transform.FindChild("Popup/Label/DataRainbowStone").gameObject;
	  	// Both labels show the user's current slot limit and stone count at the moment the panel
	  	// opens.
	  	UpdateText(textmsg, "現在の悪魔枠上限：" + User.GetInstance().St.MaxUcardCount);
	  	UpdateText(textStone, "現在の魔石 所持数：" + User.GetInstance().St.Coin);
	  	
	}
	
	// 拡張する
	public  void DoExtendMaxUcardCount()
	{
		UnitExtensionPopup.SetActive(false);
	  // If one stone cannot be consumed, Show replaces the hidden panel with an error message and
	  // no request is made.
	  if(User.GetInstance().St.IsConsumeMagicStone(1) == false){
		Show ("魔石が不足しています。");				  
		return;
	    }
		User.GetInstance().St.ExtendMaxUcardCount();
		
		// ストレージを更新する.
		var mc = new BuyShop();
		mc.St.ShopId = "expand_max_ucard_count";
		G.Instance.StartCoroutine(mc.Process( (bool result) => {
			if (result) {
				FiveRocksUnity.FiveRocks.TrackEvent("基本機能", "石使用", "拡張", "悪魔枠拡張", 1);
				UnitExtensionPopup.SetActive(false);
				SoundManager.Instance.PlaySE("SE027");
				Show("悪魔枠を拡張しました。");
			}
		}));
	}
	
	/// <summary>
	/// Closes the extension panel without buying. It hides the panel, starts fading the background
	/// to 0, and deactivates the root directly, skipping fadeOutAnimation and clearSetting, so no
	/// callback runs.
	/// </summary>
	public  void UnitExtensionCancel()
	{
		UnitExtensionPopup.SetActive(false);
		
		// 背景を暗くする（アルファ0.8ならアニメさせる）
		if (goBg.transform.FindChild("Image").GetComponent<UISprite>().alpha != 0.0f) {
			TweenAlpha.Begin(goBg, 0.15f, 0.0f);
		}
		
		this.gameObject.SetActive(false);
		
	}
	
	// サブチュートリアルポップアップを表示する
	public void SubTutorial(SubTutorialStructure subTutorial) {
		// Runs before activation. The null check inside resetTutorialPopupStatus covers the case
		// where Awake has not cached the OK button yet. It also puts the button back at its
		// default position, undoing a previous redirect layout.
		resetIsClickStatus ();

		this.gameObject.SetActive(true);
		
		// 状態設定
		useID = SUBTUTORIAL;
		subTutorialId = subTutorial.Id;
		subTutorialPage = 0;
		// The page count drives the last-page test in okClickSubTutorial. For example, with 3
		// sprites the tutorial completes only when CenterId is 2.
		subTutorialPageMax = subTutorial.SpriteNames.Count;
        
        isRedirectPopup = false;
		
		// ID
		CenterId = 0;
		
		// DairyReset Buttonを非表示
		this.dairyResetBtn.SetActive(false);

		// 横スクロールボタンを設置（画像が2枚以上の時のみ）
		if (subTutorialPageMax > 1) {
			leftBtn.SetActive(true);
			rightBtn.SetActive(true);		
			// タッチスワイプボタン
			addBtnMsgTouch (goBg);
		} else {
			leftBtn.SetActive(false);
			rightBtn.SetActive(false);
		}

		// ポップアップ用表示画像（ゲージ・カーソル）を生成
		G.Instance.StartCoroutine(setSubTutorialView(subTutorial));
	}

	// サブチュートリアルポップアップを表示する
	public void SubTutorialView()
	{
		// 関連ゲームオブジェクト表示
		goSubTutorialPopup.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		
		// 背景を暗くアニメさせる
		TweenAlpha.Begin(this.goBg, 0.15f, 0.8f).from = 0.0f;
		// ポップアップをフェードイン
		TweenAlpha.Begin(this.goSubTutorialPopup, 0.15f, 1.0f).from = 0.0f;
		// ポップアップをズームイン
		iTween.ScaleFrom(goSubTutorialPopup, iTween.Hash("x", 0.01f , "y", 0.01f, "time", 0.4f));
		goSubTutorialPopup.SetActive(true);
	}
	
	// ポップアップ内表示用画像をシート生成
	private IEnumerator setSubTutorialView(SubTutorialStructure subTutorial) {
		var parent = goSubTutorialPopup.transform.FindChild ("Sprite").gameObject;
		// Sorts the caller's list in place, so pages appear in name order. For example, "p02" and
		// "p01" are shown as "p01" then "p02".
		subTutorial.SpriteNames.Sort ();
		for (int i = 0; i < subTutorial.SpriteNames.Count; i++) {
			// For each page, a request is built for the first asset bundle key and the coroutine
			// waits one frame at a time until loading ends.
			AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get (subTutorial.AbinfoKeys [0]);
			AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material> (abInfo);
			G.Instance.StartCoroutine (abRequest.Load (null, false, true));
			while (!abRequest.EndLoading) {
				yield return null;
			}
			GameObject go = new GameObject();
			if (go.GetComponent<UISprite>() == null) {
				go.AddComponent<UISprite>();
			}
			UISprite us = go.GetComponent<UISprite>();
		
			// マテリアルとアトラス設定
			UIAtlas atlas = goSubTutorialPopup.GetComponent<UIAtlas>();
			atlas.spriteMaterial = abRequest.GetFromCache();
			atlas.spriteList = abInfo.GetSprites();
			
			us.atlas = atlas;
			us.spriteName = subTutorial.SpriteNames [i];
			// The index name is what the destroy loop in okClickSubTutorial looks up with
			// FindChild.
			go.name = i.ToString();
		
			go.transform.parent = parent.transform;
			// Pages sit 25 units apart, at 0, 25 and 50 for three pages. The spacing matches the
			// ±25 offsets used by the MoveList tweens, and the scale is 24.
			go.transform.localPosition = new Vector3(25*i, 0, 0);
			go.transform.localScale = new Vector3(24, 24, 1);
			go.SetActive(true);
		}
		SubTutorialView ();
	}

    //別表示ページからのリダイレクトでの表示を行う
    public void RedirectPopup(RedirectPopupStructure redirectPopup)
    {
		resetIsClickStatus ();

        this.gameObject.SetActive(true);

        // 状態設定
        useID = SUBTUTORIAL;
        // TimerKey becomes the id used for the server flag, the Storage key and the PlayerPrefs
        // key of this redirect.
        redirectPopupId = redirectPopup.TimerKey;
        subTutorialPage = 0;
        subTutorialPageMax = redirectPopup.SpriteNames.Count;

        isRedirectPopup = true;

        // ID
        CenterId = 0;

        //Dairy Reset Buttonの表示
        dairyResetBtn.SetActive(true);

        //OKボタンのポジション調整
        subTutorialOkBtn.transform.localPosition = subTutorialOkBtnRedirectPosition;


        // 横スクロールボタンを設置（画像が2枚以上の時のみ）
        if (subTutorialPageMax > 1)
        {
            leftBtn.SetActive(true);
            rightBtn.SetActive(true);
            // タッチスワイプボタン
            addBtnMsgTouch(goBg);
        }
        else
        {
            leftBtn.SetActive(false);
            rightBtn.SetActive(false);
        }

        // ポップアップ用表示画像（ゲージ・カーソル）を生成
        G.Instance.StartCoroutine(setRedirectPopupView(redirectPopup));
    }

    //別表示機能を使用して画像を表示する
    private IEnumerator setRedirectPopupView(RedirectPopupStructure redirectPopup)
    {
        // Builds the pages the same way as setSubTutorialView, using the redirect structure's
        // sprite names and keys, and then shows the popup.
        var parent = goSubTutorialPopup.transform.FindChild("Sprite").gameObject;
        redirectPopup.SpriteNames.Sort();
        for (int i = 0; i < redirectPopup.SpriteNames.Count; i++)
        {
            AssetBundleInfoStructure abInfo = AssetBundleInfoStructure.Get(redirectPopup.AbinfoKeys[0]);
            AssetBundleRequestManager<Material> abRequest = new AssetBundleRequestManager<Material>(abInfo);
            G.Instance.StartCoroutine(abRequest.Load(null, false, true));
            while (!abRequest.EndLoading)
            {
                yield return null;
            }
            GameObject go = new GameObject();
            if (go.GetComponent<UISprite>() == null)
            {
                go.AddComponent<UISprite>();
            }
            UISprite us = go.GetComponent<UISprite>();

            // マテリアルとアトラス設定
            UIAtlas atlas = goSubTutorialPopup.GetComponent<UIAtlas>();
            atlas.spriteMaterial = abRequest.GetFromCache();
            atlas.spriteList = abInfo.GetSprites();

            us.atlas = atlas;
            us.spriteName = redirectPopup.SpriteNames[i];
            go.name = i.ToString();

            go.transform.parent = parent.transform;
            go.transform.localPosition = new Vector3(25 * i, 0, 0);
            go.transform.localScale = new Vector3(24, 24, 1);
            go.SetActive(true);
        }
        SubTutorialView();
    }

	// ボタンにイベントを追加する
	private void addBtnMsgTouch(GameObject go) {
		
		// ボタンにイベントを追加する
		if(go.GetComponent<UIButtonMessage>() == null) {
			// ボタン押し状態イベント
			var btPress = go.AddComponent<UIButtonMessage>();
			// Added only when the background has no UIButtonMessage yet, so reopening does not
			// stack handlers. Press calls PopupTouchStart, which stores the start point, and
			// release calls PopupTouchRemove.
			btPress.target = this.gameObject;
			btPress.functionName = "PopupTouchStart";
			btPress.trigger = UIButtonMessage.Trigger.OnPress;
			
			// ボタン押し状態解除イベント
			var btRel = go.AddComponent<UIButtonMessage>();
			btRel.target = this.gameObject;
			btRel.functionName = "PopupTouchRemove";
			btRel.trigger = UIButtonMessage.Trigger.OnRelease;
		}
	}
	
	// 位置情報保存
	public void PopupTouchStart() {
		//マウスの位置を取得
		Vector3 backWorldPos = Input.mousePosition;
		
		// 保存
		touchPosition = Camera.main.ScreenToWorldPoint(backWorldPos);
	}

	// 位置情報比較
	public void PopupTouchRemove() {
		//マウスの位置を取得
		Vector3 backWorldPos = Input.mousePosition;
		
		// 保存
		touchRemovePosition = Camera.main.ScreenToWorldPoint(backWorldPos);

		// 左にスワイプした場合
		if((touchPosition.x - 0.2f) > touchRemovePosition.x) {
			// タッチした座標を比較。可能であれば右に移動する
			if(MoveListLeft()) {
				// The threshold is 0.2 world units. For example, a press at x=1.0 and a release at
				// 0.7 gives 0.8 > 0.7, which counts as a left swipe. A release at 0.9 triggers
				// nothing.
				SoundManager.Instance.PlaySE("SE012");
			}
		}
	
		// 右にスワイプした場合
		if((touchPosition.x + 0.2f) < touchRemovePosition.x) {
			// タッチした座標を比較。可能であれば左に移動する
			if(MoveListRight()) {
				// Mirror of the left case: a press at 1.0 and a release at 1.3 gives 1.2 < 1.3,
				// which moves the list right.
				SoundManager.Instance.PlaySE("SE012");
			}
		}
	}

	// 左に移動して新しい画像を右に出現させる.
	public bool MoveListLeft()
	{
		// The centred page slides from 0 to -25 and the next page comes in from +25. It wraps
		// around: with 3 children and CenterId 2, the next centre is 0. The method returns true in
		// every case.
		var parent = goSubTutorialPopup.transform.FindChild ("Sprite");
		// 子要素が2以上の場合のみ移動（子要素が１だと逆に表示が出なくなるから）
		if (parent.transform.childCount > 1) {
			// ひとまず自分の画像だけ非表示にし、ポジションtween反映
			this.setTweenPosition(parent.GetChild(CenterId).gameObject, new Vector3(0f, 0, 0), new Vector3(-25, 0, 0), 0.2f, false);
			
			// 次の画像に表示を切り替える・右に表示している画像は非表示
			if (CenterId + 1 < parent.transform.childCount) {
				CenterId++;
			} else {
				CenterId = 0;
			}
			this.setTweenPosition(parent.GetChild(CenterId).gameObject, new Vector3(25, 0, 0), new Vector3(0f, 0, 0), 0.2f, true);
		}
		// okClickSubTutorial also calls this method to advance a page. The right arrow button is
		// wired to it as well.
		return true;
	}
	
	// 右に移動して新しい画像を左に出現させる.
	public bool MoveListRight()
	{
		// Mirror of MoveListLeft: the centred page leaves to +25 and the previous page enters from
		// -25. With CenterId 0 it wraps to childCount-1, for example 2 for three pages.
		var parent = goSubTutorialPopup.transform.FindChild ("Sprite");
		// 子要素が2以上の場合のみ移動（子要素が１だと逆に表示が出なくなるから）
		if (parent.transform.childCount > 1) {
			// ひとまず自分の画像だけ非表示にする
			setTweenPosition(parent.GetChild(CenterId).gameObject, new Vector3(0f, 0, 0), new Vector3(25, 0, 0), 0.2f, false);
			
			// 次の画像に表示を切り替える・左に表示している画像は非表示
			if (CenterId - 1 >= 0) {
				CenterId--;
			} else {
				CenterId = parent.transform.childCount - 1;
			}
			this.setTweenPosition(parent.GetChild(CenterId).gameObject, new Vector3(-25, 0, 0), new Vector3(0f, 0, 0), 0.2f, true);
		}
		return true;
	}
	
	// それぞれの画像の移動と非表示を行う
	private void setTweenPosition(GameObject go, Vector3 _from, Vector3 _to, float _duration, bool hide) {
		// 非表示の場合でも移動させる 
		if (!go.activeSelf) {
			go.SetActive (true);
		}
		
		// An existing TweenPosition is reused: it is disabled, given new end points after Reset,
		// and re-enabled, which restarts it. In that case it keeps its previous duration and
		// _duration is not applied.
		TweenPosition tp = go.GetComponent<TweenPosition>();
		if (tp) {	//あれば停止後値を変更・アニメ再開
			tp.enabled = false;
			// Only the incoming page passes hide=true. When it finishes, HidePicUpWin deactivates
			// every other page, including the one that just slid out.
			if(hide) {
				tp.callWhenFinished = "HidePicUpWin";
				tp.eventReceiver = this.gameObject;
			}
			else {	//非表示しなければコールバックしない
				tp.callWhenFinished = string.Empty;
				tp.eventReceiver = null;
			}
			tp.Reset();
			tp.from = _from;
			tp.to = _to;
			tp.enabled = true;
		}
		else {	//なければアニメ起動
			tp = TweenPosition.Begin(go, _duration, _to);
			tp.from = _from;
			if(hide) {
				tp.callWhenFinished = "HidePicUpWin";
				tp.eventReceiver = this.gameObject;
			}
			else {	//非表示しなければコールバックしない
				tp.callWhenFinished = string.Empty;
				tp.eventReceiver = null;
			}
		}
	}
	
    /// <summary>
    /// Runs from the tween's finish callback. It keeps only CenterId active, so pages parked at ±25
    /// are not visible behind the popup.
    /// </summary>
    private void HidePicUpWin()
    {
        var parent = goSubTutorialPopup.transform.FindChild("Sprite");
		for (int i = 0; i < parent.childCount; i++) {
			// 今回中央の画像は非表示にしない
			if (i != CenterId) {
				var go = parent.GetChild(i).gameObject;
				if (go.activeSelf) go.SetActive(false);
			}
		}
    }

	// ログインボーナスを表示する
    public void LoginBonus(List<AssetBundleInfoStructure> abInfoList,List<AssetBundleInfoStructure> nextAbInfoList, List<int> loginBonusNumList, List<int> nextLoginBonusNumList,List<string> nextLoginBonusMessages, System.Action okCallback = null)
	{
		// Order matters here. UpdateView writes the message label, and its fadeInAnimation hides
		// the other popups without showing this one. LoginBonusView then shows the panel, and the
		// item icons load asynchronously after that.
		useID = LOGINBONUS;
	
		this.Height = DefaultHeight;
	
		this.NoNg = false;
	
		this.okCallback = okCallback;
	
		this.enterBtnLabel = null;
	
		this.gameObject.SetActive(true);
	
		// 次回のログインボーナスはメッセージの集合で返ってくるのでその対応
		Message = setNextBonusMessages(nextLoginBonusMessages);

		// メッセージ・ログインボーナスを表示するアイテムの取得等
		UpdateView();
		
		// ポップアップをアニメ付きで表示（フラグ立てる）
        LoginBonusView();
     
        setBonusItemView(abInfoList, nextAbInfoList, loginBonusNumList, nextLoginBonusNumList);

        // ログインボーナスの日数を表示
        goLBPopup.transform.FindChild ("Text/LoginCount").gameObject.GetComponent<UILabel>().text = string.Format("連続ログイン{0}日目！", Utility.G.Instance.User.St.CurrentContinuousLogin);
	}
	
	// 次回のログインボーナスはリストで取得するのでそのままのメッセージを表示するメッセージがあれば
	// 改行を行い、複数あれば複数表示する方向性でいる
	private string setNextBonusMessages (List<string> nextLoginBonusMessages) {
		// Joins the messages with a newline between them and none at the end. For example,
		// ["A","B","C"] becomes "A\nB\nC", and an empty list gives an empty string.
		string message = string.Empty;
		for (int k = 0; k < nextLoginBonusMessages.Count; k++) {
			message += nextLoginBonusMessages[k];
			
			// ラストの改行はいらない
			if (k + 1 < nextLoginBonusMessages.Count) {
				message += "\n";
			}
		}
		return message;
	}

	// ユーザーのデータからログインボーナスに表示するアイテムを表示させる
	private void setBonusItemView(List<AssetBundleInfoStructure> abInfoList, List<AssetBundleInfoStructure> nextAbInfoList, List<int> loginBonusNumList, List<int> nextLoginBonusNumList) {
		// gameObject取得する
		var bbg = goLBPopup.transform.FindChild ("Icon/sprite1").gameObject;
		var bbg2 = goLBPopup.transform.FindChild ("Icon/sprite2").gameObject;
		var bbg3 = goLBPopup.transform.FindChild ("Icon/sprite3").gameObject;
		var nbbg = goLBPopup.transform.FindChild ("Icon/nextSprite1").gameObject;
		var nbbg2 = goLBPopup.transform.FindChild ("Icon/nextSprite2").gameObject;
		var nbbg3 = goLBPopup.transform.FindChild ("Icon/nextSprite3").gameObject;
		
		// まずすべてを非表示にし、報酬数に応じて表示を行う
		bbg.SetActive(false);
		bbg2.SetActive(false);
		bbg3.SetActive(false);
		nbbg.SetActive(false);
		nbbg2.SetActive(false);
		nbbg3.SetActive(false);
		
		// Positions are recomputed as each index is handled, so the final layout depends on the
		// count: one item sits at (0,-15), two at x=±45, and three at x=-75, 0 and 75. Items past
		// the third are ignored, and the next-day icons stay hidden.
		for (int i = 0; i < abInfoList.Count ; i++) {
			// 現在のログインボーナス
			if (i == 0) {
				bbg.SetActive(true);
				setItemImage(abInfoList[i], bbg.transform.FindChild("sprite").gameObject);
				// スピン中央に持って来る
				var lv3 = Vector3.zero;
				lv3.y = -15f;
				bbg.transform.localPosition = lv3;
				// アイテムの数（Num）を記載する
				if (loginBonusNumList.Count > 0) {
					// The count label is written only when a matching number exists. Otherwise it
					// keeps its previous text.
					bbg.transform.FindChild("Num").GetComponent<UILabel>().text = string.Format("×{0}", loginBonusNumList[0]);
				}
			}else if (i == 1) {
				bbg2.SetActive(true);
				setItemImage(abInfoList[i], bbg2.transform.FindChild("sprite").gameObject);
				var lv3 = Vector3.zero;
				lv3.x = -45f;
				lv3.y = -15f;
				bbg.transform.localPosition = lv3;
				lv3.x = +45f;
				bbg2.transform.localPosition = lv3;
				// アイテムの数（Num）を記載する
				if (loginBonusNumList.Count > 1) {
					bbg2.transform.FindChild("Num").GetComponent<UILabel>().text = string.Format("×{0}", loginBonusNumList[1]);
				}
			}else if (i == 2) {
				bbg3.SetActive(true);
				setItemImage(abInfoList[i], bbg3.transform.FindChild("sprite").gameObject);
				var lv3 = Vector3.zero;
				lv3.x = -75f;
				lv3.y = -15f;
				bbg.transform.localPosition = lv3;
				lv3.x = 0f;
				bbg2.transform.localPosition = lv3;
				lv3.x = 75f;
				bbg3.transform.localPosition = lv3;
				// アイテムの数（Num）を記載する
				if (loginBonusNumList.Count > 2) {
					bbg3.transform.FindChild("Num").GetComponent<UILabel>().text = string.Format("×{0}", loginBonusNumList[2]);
				}
			}
			// 表示するアイテムが4つ以上のことはないので省く
		}
	}
	
	// ログインボーナスポップアップを表示する
	public void LoginBonusView()
	{
		// 関連ゲームオブジェクト表示
		this.goLBPopup.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		// 背景を暗くアニメさせる
		TweenAlpha.Begin(this.goBg, 0.15f, 0.8f).from = 0.0f;
		// ポップアップをフェードイン
		TweenAlpha.Begin(this.goLBPopup, 0.15f, 1.0f).from = 0.0f;
		// ポップアップをズームイン
		iTween.ScaleFrom(goLBPopup, iTween.Hash("x", 0.01f , "y", 0.01f, "time", 0.4f));
		// The background dims to 0.8, the panel fades in over 0.15 seconds and grows from 0.01
		// over 0.4 seconds.
		goLBPopup.SetActive(true);
	}
	
	
	// ポップアップを表示する
	public void _Show(string message, System.Action okCallback = null)
	{
		// Every field a previous popup may have set is overwritten, so labels fall back to their
		// defaults and no NG callback is left over.
		this.Message = message;
		
		this.Height = DefaultHeight;
		
		this.NoNg = true;
		
		this.okCallback = okCallback;
		
		this.ngCallback = null;
		
		this.enterBtnLabel = null;
		
		this.okBtnLabel = null;
		
		this.ngBtnLabel = null;

		// Activating before UpdateView means the first opening runs Awake, which caches the child
		// references UpdateView needs.
		this.gameObject.SetActive(true);
		
		UpdateView();
	}
	
	// ポップアップを表示する
	public void Show(string message, System.Action okCallback = null)
	{
		// NORMAL selects index 0 ("Popup") for all the layout arrays.
		useID = NORMAL;
		_Show (message, okCallback);
	}
	
	// 豪華ポップアップを表示する
	public void ShowG(string message, System.Action okCallback = null)
	{
		// GORGEOUS selects index 1 ("Popup_gorgeous").
		useID = GORGEOUS;
		_Show (message, okCallback);
	}
	
	// ポップアップを表示する
	public void _Show(string message, string enterLabel, System.Action okCallback)
	{
		this.Message = message;
		
		this.Height = DefaultHeight;
		
		this.NoNg = true;
		
		this.okCallback = okCallback;
		
		this.ngCallback = null;
		
		// Replaces the "OK" text. A null or empty value falls back to the default.
		this.enterBtnLabel = enterLabel;
		
		this.okBtnLabel = null;
		
		this.ngBtnLabel = null;
		
		this.gameObject.SetActive(true);
		
		UpdateView();
	}
	
	// ポップアップを表示する
	public void Show(string message, string enterLabel, System.Action okCallback)
	{
		useID = NORMAL;
		_Show (message, enterLabel, okCallback);
	}
	
	// 豪華ポップアップを表示する
	public void ShowG(string message, string enterLabel, System.Action okCallback)
	{
		useID = GORGEOUS;
		_Show (message, enterLabel, okCallback);
	}
	
	
	// 確認ポップアップを表示する
	public void _Confirm(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback)
	{
		this.Message = message;
		
		this.Height = DefaultHeight;
		
		// NoNg false makes UpdateView show the Yes/No pair. A null or empty label shows はい or いいえ.
		this.NoNg = false;
		
		this.okCallback = okCallback;
		
		this.ngCallback = ngCallback;
		
		this.enterBtnLabel = null;
		
		this.okBtnLabel = okLabel;
		
		this.ngBtnLabel = ngLabel;
	
		this.gameObject.SetActive(true);
		
		UpdateView();
	}

	// 閉じるボタン付きの選択ポップアップを表示する
	public void _Show3(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback)
	{
		this.Message = message;
		
		this.Height = DefaultHeight;
		
		this.NoNg = false;
		
		this.okCallback = okCallback;
		
		this.ngCallback = ngCallback;
		
		this.enterBtnLabel = null;
		
		this.okBtnLabel = okLabel;
		
		this.ngBtnLabel = ngLabel;
		
		// The extra close button is wired to closeClick, which fades out without setting a click
		// flag, so neither callback runs when it is used.
		this.closeBtnFlg = true;

		CloseButtonObj.SetActive(true);

		SetButtonEvent( CloseButtonObj, "OnClick", this.gameObject, "closeClick", true );

		this.gameObject.SetActive(true);

		UpdateView();


	}

	// 確認ポップアップを表示する
	public void Show2(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback = null)
	{
		// ngCallback is optional here. Without it, the No button only closes the popup.
		useID = NORMAL;
		_Confirm (message, okLabel, okCallback, ngLabel, ngCallback);
	}
	// 選択ダイアログを表示する
	public void Show3(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback)
	{
		useID = NORMAL;
		_Show3 (message, okLabel, okCallback, ngLabel, ngCallback);
	}

		// 確認ポップアップを表示する
	public void Show2G(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback)
	{
		useID = GORGEOUS;
		_Confirm (message, okLabel, okCallback, ngLabel, ngCallback);
	}
	
	// 確認ポップアップを表示する
	public void Confirm(string message, string okLabel, System.Action okCallback, string ngLabel, System.Action ngCallback)
	{
		useID = NORMAL;
		_Confirm (message, okLabel, okCallback, ngLabel, ngCallback);
	}

	public void _Show (Dictionary<string, object> data)
	{
		// The "message", "target" and "ok" keys are required: the indexer throws
		// KeyNotFoundException if one is missing, and a value of the wrong type becomes null
		// through "as".
		this.Message = data["message"] as string;
		
		this.CallbackTarget = data["target"] as GameObject;
		
		this.OkCallbackMethod = data["ok"] as string;
		
		if (data.ContainsKey("height")) {
			// The cast needs a boxed int. A long or float stored under "height" throws
			// InvalidCastException.
			this.Height = (int)data["height"];
		} else {
			this.Height = DefaultHeight;
		}
		
		// Without "nong" the popup shows one button. "ng" is read only when two buttons are shown.
		if (!data.ContainsKey("nong")) {
			this.NoNg = true;
		} else {
			this.NoNg = (bool)data["nong"];
		}
		
		if (!this.NoNg) {
			this.NgCallbackMethod = data["ng"] as string;
		}
		this.gameObject.SetActive(true);
		
		UpdateView();
	}
	
	// ポップアップを表示する
	public void Show(Dictionary<string, object> data)
	{
		useID = NORMAL;
		_Show(data);
	}
	
	// 豪華ポップアップを表示する
	public void ShowG(Dictionary<string, object> data)
	{
		useID = GORGEOUS;
		_Show(data);
	}
	
	// 画像つきポップアップを表示する（初めてプレゼントされた時など）
	public void ShowPicG(AssetBundleInfoStructure abInfo, string message, System.Action okCallback = null)
	{
		// Uses the separate picture popup. It writes the message directly and calls
		// fadeInAnimation without UpdateView, so Message, NoNg and the button labels have no
		// effect here.
		useID = PICPOPUP;
		
		this.Height = DefaultHeight;
		
		this.NoNg = false;
		
		this.okCallback = okCallback;
		
		this.enterBtnLabel = null;

		// Called before activation, which is why HideImageSprite checks for null. It shows the
		// loader until the texture arrives.
		HideImageSprite();
	
		this.gameObject.SetActive(true);
		
		// 初回ポップアップではメッセージ・イメージ生成・アルファ調整
		var msgObj = goPopupPicG.transform.FindChild("Message").gameObject;
		UpdateText(msgObj, message);
		// キャラをウィンドウに生成
		setItemImagePic(abInfo, goPopupPicG.transform.FindChild ("BodyParts/Icon/Sprite/sprite").gameObject);
		
		fadeInAnimation ();

		SoundManager.Instance.PlaySE ("SE029");
	}

	public void initUpdateTargetRef () {
		// ポップアップ用文字列
		goBg = this.gameObject.transform.FindChild("Background").gameObject;
		// The child paths are fixed. A missing child causes a NullReferenceException during Awake.
		for (int i = 0; i < 2; i++) {
			if (i == 0) {
				goPopup[i] = this.gameObject.transform.FindChild("Popup").gameObject;
			} else {
				goPopup[i] = this.gameObject.transform.FindChild("Popup_gorgeous").gameObject;
			}
			var pObj = goPopup[i];
			message[i] = pObj.transform.FindChild("Message").GetComponent<UILabel>();
			bgBody[i] = pObj.transform.FindChild("BodyParts/Body").gameObject;
			bgTop[i] = pObj.transform.FindChild("BodyParts/Top").gameObject;
			bgBottom[i] = pObj.transform.FindChild("BodyParts/Bottom").gameObject;
			okBtn[i] = pObj.transform.FindChild("Buttons/BtnEnter").gameObject;
			yesBtn[i] = pObj.transform.FindChild("Buttons/BtnYes").gameObject;
			ngBtn[i] = pObj.transform.FindChild("Buttons/BtnNo").gameObject;
			go_enterBtn_Label[i] = pObj.transform.FindChild("Buttons/BtnEnter/Label").gameObject;
			go_okBtn_Label[i] = pObj.transform.FindChild("Buttons/BtnYes/Label").gameObject;
			go_ngBtn_Label[i] = pObj.transform.FindChild("Buttons/BtnNo/Label").gameObject;
			// The OK and Yes buttons both go to okClick, and No goes to ngClick, so one callback
			// pair serves both layouts.
			SetButtonEvent( okBtn[i], "OnClick", this.gameObject, "okClick", true );
			SetButtonEvent( yesBtn[i], "OnClick", this.gameObject, "okClick", true );
			SetButtonEvent( ngBtn[i], "OnClick", this.gameObject, "ngClick", true );
			// Snapshots of the scene layout, restored by clearSetting after each resize.
			beforeScale[i] = bgBody[i].transform.localScale;
			beforeTopPos[i] = bgTop[i].transform.localPosition;
			beforeBottomPos[i] = bgBottom[i].transform.localPosition;
			beforeOkBtnPos[i] = okBtn[i].transform.localPosition;
			beforeYesBtnPos[i] = yesBtn[i].transform.localPosition;
			beforeNgBtnPos[i] = ngBtn[i].transform.localPosition;
		}
	
		// ログインボーナス
		goLBPopup = this.gameObject.transform.FindChild("LoginBonus").gameObject;
		var lp = goLBPopup;
		LBmessage = lp.transform.FindChild("Text/Message").GetComponent<UILabel>();
		LBokBtn = lp.transform.FindChild("Buttons/BtnEnter").gameObject;
		// The login bonus OK button uses the same okClick → fadeOutAnimation → clearSetting flow.
		SetButtonEvent( LBokBtn, "OnClick", this.gameObject, "okClick", true );
	
		// チュートリアル画像表示用ポップアップを作成	
		goSubTutorialPopup = this.gameObject.transform.FindChild("SubTutorialPopup").gameObject;
	
		subTutorialOkBtn = goSubTutorialPopup.transform.FindChild("Buttons/BtnEnter").gameObject;
		// The tutorial OK button either advances a page or completes the tutorial, handled in
		// okClickSubTutorial.
		SetButtonEvent( subTutorialOkBtn, "OnClick", gameObject, "okClickSubTutorial", true );

		dairyResetBtn = goSubTutorialPopup.transform.FindChild("Buttons/DairyReset").gameObject;
		SetButtonEvent( dairyResetBtn, "OnClick", gameObject, "dairyResetClick", true );
		// Hidden here and shown again only by RedirectPopup.
		dairyResetBtn.SetActive(false);

		// サブチュートリアル横スクロール用
		leftBtn = goSubTutorialPopup.transform.FindChild ("Buttons/Left").gameObject;
		rightBtn = goSubTutorialPopup.transform.FindChild ("Buttons/Right").gameObject;
		leftBtn.SetActive(true);
		rightBtn.SetActive(true);
		// The left arrow calls MoveListRight and the right arrow calls MoveListLeft: the content
		// moves opposite to the arrow, so the left arrow brings back the previous page.
		SetButtonEvent( leftBtn, "OnClick", gameObject, "MoveListRight", true );
		SetButtonEvent( rightBtn, "OnClick",gameObject, "MoveListLeft", true );
		
		goPopupPicG = this.gameObject.transform.FindChild("Popup_gorgeous_pic").gameObject;
		var go_okBtn = goPopupPicG.transform.FindChild("Buttons/BtnEnter").gameObject;
		SetButtonEvent( go_okBtn, "OnClick", this.gameObject, "okClick", true );
	}
	
	public void Awake() {
		// Caches all child references. Every layout and animation method depends on these fields
		// being filled.
		initUpdateTargetRef ();
	}

	// Okボタンに表示させるラベルを返す
	public string getEnterBtnLabelText() {
		// For example, a null or empty enterBtnLabel returns "OK". The other two getters follow
		// the same rule with はい and いいえ.
		if (string.IsNullOrEmpty(this.enterBtnLabel)) {
			return this.enterBtnLabelDefault;
		} else {
			return this.enterBtnLabel;
		}
	}
	// Yesボタンに表示させるラベルを返す
	public string getOkBtnLabelText() {
		if (string.IsNullOrEmpty(this.okBtnLabel)) {
			return this.okBtnLabelDefault;
		} else {
			return this.okBtnLabel;
		}
	}
	// Noボタンに表示させるラベルを返す
	public string getNgBtnLabelText() {
		if (string.IsNullOrEmpty(this.ngBtnLabel)) {
			return this.ngBtnLabelDefault;
		} else {
			return this.ngBtnLabel;
		}
	}
	
	
	// ポップアップを更新する
	public void UpdateView()
	{
		var id = useID;
        
		// Clears the click flags so a flag left from a previous popup cannot fire callbacks in the
		// next clearSetting.
		resetIsClickStatus ();

		// Only NORMAL and GORGEOUS reach the indexed arrays. Login bonus writes only its message,
		// and the picture popup writes nothing here.
		if (id != LOGINBONUS && id != PICPOPUP) {
			this.message[id].text = Message;
			
			if (NoNg) {
				this.okBtn[id].SetActive(true);
				this.yesBtn[id].SetActive(false);
				this.ngBtn[id].SetActive(false);
			} else {
				this.yesBtn[id].SetActive(true);
				this.ngBtn[id].SetActive(true);
				this.okBtn[id].SetActive(false);
			}
			// All three labels are written whether or not their buttons are visible.
			go_enterBtn_Label[id].GetComponent<UILabel>().text = getEnterBtnLabelText();
			go_okBtn_Label[id].GetComponent<UILabel>().text = getOkBtnLabelText();
			go_ngBtn_Label[id].GetComponent<UILabel>().text = getNgBtnLabelText();
			
			// 画像を高さに合わせてスケール
			float buttonSpeseY = Height/2 - 20;
			
			// bgBody
			this.bgBody[id].transform.localScale = new Vector3(beforeScale[id].x, Height, beforeScale[id].z);
		
			// bgTop
			this.bgTop[id].transform.localPosition = new Vector3(beforeTopPos[id].x, buttonSpeseY, beforeTopPos[id].z);
		
			// bgBottom
			this.bgBottom[id].transform.localPosition = new Vector3(beforeBottomPos[id].x, -buttonSpeseY, beforeBottomPos[id].z);
		
			// OkBtn
			this.okBtn[id].transform.localPosition = new Vector3(beforeOkBtnPos[id].x, -buttonSpeseY, beforeOkBtnPos[id].z);
		
			// YesBtn
			this.yesBtn[id].transform.localPosition = new Vector3(beforeYesBtnPos[id].x, -buttonSpeseY, beforeYesBtnPos[id].z);
		
			// NgBtn
			this.ngBtn[id].transform.localPosition = new Vector3(beforeNgBtnPos[id].x, -buttonSpeseY, beforeNgBtnPos[id].z);
		
		}else if(id == LOGINBONUS) {
			// ログインボーナスの場合はOKボタンなので、ラベルは変更しない
			var msgObj = goLBPopup.transform.FindChild("Text/Message").gameObject;
			msgObj.GetComponent<UILabel>().text = Message;
		}
		
		// ポップアップ関連ゲームオブジェクト表示
		fadeInAnimation ();
	}
	
	// アニメ途中でのゲームオブジェクトのアクティブ化を防ぐ
	private void resetPopupView() {
		// Hides the picture popup and both message popups. The login bonus and tutorial popups are
		// not touched here.
		goPopupPicG.SetActive (false);
		this.goPopup[0].SetActive(false);
		this.goPopup[1].SetActive(false);
	}

	// クリック状態はフラグを立てていないと前回のクリック状態が取得されているので初期
	// 化しておく
	private void resetIsClickStatus () {
		isOkClick = false;
		isNgClick = false;
		isDairyResetClick = false;
		resetTutorialPopupStatus ();
	}
	// OKボタン押下時の状態を反映する
	private void setIsOkClickStatus () {
		isOkClick = true;
		isNgClick = false;
	}
	// NGボタン押下時の状態を反映する
	private void setIsNgClickStatus () {
		isOkClick = false;
		isNgClick = true;
	}
	
	// OKボタンのポジション調整
	private void resetTutorialPopupStatus() {
		// The null check is needed because this can run before Awake has cached the button.
		if (subTutorialOkBtn != null) {
			subTutorialOkBtn.transform.localPosition = subTutorialOkBtnDefaultPosition;
		}
	}

	// ポップアップをフェードイン
	private void fadeInAnimation()
	{
		var id = useID;
        
		// Stops any "fadeOut" scale tween still running on these three popups. This keeps a
		// closing tween from shrinking or resetting a popup that is being reopened.
		if (goPopupPicG.GetComponent<iTween> () != null) {
			goPopupPicG.GetComponent<iTween> ().isRunning = false;
			iTween.StopByName (goPopupPicG, "fadeOut");
		}
		if(goPopup[0].GetComponent<iTween>() != null) {
			goPopup[0].GetComponent<iTween>().isRunning = false;
			iTween.StopByName (goPopup[0], "fadeOut");
		}
		if(goPopup[1].GetComponent<iTween>() != null) {
			goPopup[1].GetComponent<iTween>().isRunning = false;
			iTween.StopByName (goPopup[1], "fadeOut");
		}
		
		// アニメ始める前にポップアップ関連ゲームオブジェクトをすべて落とす
		resetPopupView ();
		// The remaining branch indexes goPopup with id, so useID must be 0 or 1 whenever it is
		// reached.
		if(id == PICPOPUP) {
			// 関連ゲームオブジェクト表示
			goPopupPicG.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			// 背景を暗くアニメさせる
			TweenAlpha.Begin(this.goBg, 0.15f, 0.8f).from = 0.0f;
			// ポップアップをフェードイン
			TweenAlpha.Begin(this.goPopupPicG, 0.15f, 1.0f).from = 0.0f;
			// ポップアップをズームイン
			iTween.ScaleFrom(goPopupPicG, iTween.Hash("x", 0.01f , "y", 0.01f, "time", 0.4f));
			goPopupPicG.SetActive(true);
		}else if(id != LOGINBONUS) {
			// 関連ゲームオブジェクト表示
			this.goPopup[id].transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			// 背景を暗くアニメさせる
			TweenAlpha.Begin(this.goBg, 0.15f, 0.8f).from = 0.0f;
			// ポップアップをフェードイン
			TweenAlpha.Begin(this.goPopup[id], 0.15f, 1.0f).from = 0.0f;
			// ポップアップをズームイン
			iTween.ScaleFrom(goPopup[id], iTween.Hash("x", 0.01f , "y", 0.01f, "time", 0.4f));
			goPopup[id].SetActive(true);
		}
	}
	
	// ポップアップをフェードアウト
	private void fadeOutAnimation()
	{
		var id = useID;
		GameObject obj = null;

		if (useID == SUBTUTORIAL) {
			obj = goSubTutorialPopup;
		} else if (id == PICPOPUP) {
			obj = goPopupPicG;
		} else {
			// SUBTUTORIAL is handled first because it has no entry in goPopup.
			obj = id != LOGINBONUS ? goPopup[id] : goLBPopup;
		}
		// 背景をフェードアウト
		TweenAlpha.Begin(goBg, 0.4f, 0f).from = 0.8f;
		// ポップアップをフェードアウト
		TweenAlpha.Begin(obj, 0.2f, 0f).from = 1f;
		// ポップアップを縮小
		iTween.ScaleTo(obj, iTween.Hash("name", "fadeOut", "x", 0.01f , "y", 0.01f, "time", 0.4f, "oncomplete", "clearSetting", "oncompletetarget", gameObject));
	}
	
	// okボタンを押したとき
	private void okClick(GameObject go)
	{
		// The flag is set before fading, but callbacks wait until clearSetting, about 0.4 seconds
		// later.
		setIsOkClickStatus();
		fadeOutAnimation();
	}
    
	// サブチュートリアルポップアップのOKボタンを押した時の処理
	private void okClickSubTutorial(GameObject go)
	{
		// まだ表示する画像のページがある場合
		if (CenterId != (subTutorialPageMax - 1) && isDairyResetClick == false) {
			MoveListLeft();
		}
		// サブチュートリアル表示の時（最後のページに行かないと完了できない
		else if (isRedirectPopup == false) {
			// サーバへ送信
			var usb = new UpdateSubTutorial();
			usb.Init();
			usb.St.SubTutorialCompleteFlgKey = subTutorialId;
			// Only a successful server update closes the popup and removes the pages. On failure
			// the popup stays open on the last page.
			G.Instance.StartCoroutine (usb.Process( (bool result) =>　{
				if (result) {
					setIsOkClickStatus();
					fadeOutAnimation();
					// 表示させた画像及びアトラス消す必要あり・・・
					var parent = goSubTutorialPopup.transform.FindChild ("Sprite").gameObject;
					for (int i = 0; i < parent.transform.childCount; i++) {
						// Destroy takes effect at frame end, so childCount and FindChild still see
						// every page named "0" to "n-1" during the loop.
						Destroy(parent.transform.FindChild (i.ToString ()).gameObject);
					}
				}
			}));
		}
		// リダイレクトポップアップ表示の時
		else {
			// 通信送信
			var usb = new UpdateRedirectPopup();
			usb.Init();
			usb.St.RedirectPopupCompleteFlgKey = redirectPopupId;
			G.Instance.StartCoroutine (usb.Process( (bool result) =>　{
				if (result) {
					// ストレージ生成
					G.Instance.Storage.Set("IsRedirectPopupViewKey" + redirectPopupId, "true");
					setIsOkClickStatus();
					fadeOutAnimation();
					// 表示させた画像及びアトラス消す必要あり・・・
					var parent = goSubTutorialPopup.transform.FindChild ("Sprite").gameObject;
					for (int i = 0; i < parent.transform.childCount; i++) {
						Destroy(parent.transform.FindChild (i.ToString ()).gameObject);
					}
				}
			}));
		}
	}

	// Dairy Resetボタンを押したときの処理 ※リダイレクト時のみ
	private void dairyResetClick(GameObject go) {
		// ストレージに保存　キーはその開いているリダイレクトポップアップのID
		if (PlayerPrefs.HasKey ("RedirectPopupDairyResetFlag" + redirectPopupId) == false) {
			// The PlayerPrefs flag is written once per redirect id. isDairyResetClick then makes
			// okClickSubTutorial close the popup from any page. The next opening clears the flag.
			PlayerPrefs.SetString ("RedirectPopupDairyResetFlag" + redirectPopupId, "true");
		}
		isDairyResetClick = true;
		// OKボタンが押されたときと同じ挙動（スワイプタッチは無効になる
		okClickSubTutorial (go);
	}
	
	// noボタンを押したとき
	private void ngClick(GameObject go)
	{
		// Sets only the NG flag, so clearSetting fires the NG target method or delegate and not
		// the OK ones.
		setIsNgClickStatus();
		fadeOutAnimation();
	}
	
	// クローズボタンが押された時
	private void closeClick()
	{
		// No click flag is set, so clearSetting runs no callback.
		fadeOutAnimation();
	}

	// 設定を初期化
	private void clearSetting()
	{
		// Called when the "fadeOut" scale tween completes. It resets layout and state for
		// whichever popup useID names.
		var id = useID;
		
		this.Message = null;
		
		this.NoNg = false;
		
		this.Height = 0;
		
		this.enterBtnLabel = null;
		
		this.okBtnLabel = null;
		
		this.ngBtnLabel = null;
		
		if (id == PICPOPUP) {
			// Drops the loaded texture so the next picture popup does not show it while loading.
			goPopupPicG.transform.FindChild ("BodyParts/Icon/Sprite/sprite").GetComponent<UITexture> ().mainTexture = null;
			goPopupPicG.SetActive (false);
		}else if(id != LOGINBONUS && id != SUBTUTORIAL) {
			// Restores the scale and snapshot positions changed by UpdateView for the index that
			// was shown.
			this.goPopup[id].transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			
			this.bgBody[id].transform.localScale = beforeScale[id];
			
			this.bgTop[id].transform.localPosition = beforeTopPos[id];
			
			this.bgBottom[id].transform.localPosition = beforeBottomPos[id];
			
			this.okBtn[id].transform.localPosition = beforeOkBtnPos[id];
			
			this.yesBtn[id].transform.localPosition = beforeYesBtnPos[id];
			
			this.ngBtn[id].transform.localPosition = beforeNgBtnPos[id];
			
			this.goPopup[id].SetActive(false);
		}else {
			// LOGINBONUS and SUBTUTORIAL both reach this branch, and only the login bonus panel is
			// reset.
			this.goLBPopup.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			goLBPopup.SetActive(false);
		}
		
		// The root is deactivated before the callbacks run, so a callback that opens another popup
		// re-activates it with its own state; callbacks are taken and nulled before firing, and the
		// target, method names and click flags are cleared last only if no popup was opened.
		this.gameObject.SetActive(false);
		bool okClicked = isOkClick;
		bool ngClicked = isNgClick;
		GameObject target = CallbackTarget;
		string okMethod = OkCallbackMethod;
		string ngMethod = NgCallbackMethod;
		System.Action okAction = okCallback;
		System.Action ngAction = ngCallback;
		okCallback = null;
		ngCallback = null;
		
		// The flags cannot both be true because the setters clear each other. For each flag, the
		// SendMessage target runs first and the delegate second.
		if (okClicked) {
			if (target != null) {
				target.SendMessage(okMethod, null, SendMessageOptions.DontRequireReceiver);
			}
			if (okAction != null) {
				okAction();
			}
		}
		if (ngClicked) {
			if (target != null) {
				target.SendMessage(ngMethod, null, SendMessageOptions.DontRequireReceiver);
			}
			if (ngAction != null) {
				ngAction();
			}
		}
		
		if (!this.gameObject.activeSelf) {
		CallbackTarget = null;
		
		OkCallbackMethod = null;
		
		NgCallbackMethod = null;

		resetIsClickStatus ();
		}
	}
	
	// キャッシュにはマテリアル込みでのキャッシュなのでそれでやるしかない
	private void setItemImage(AssetBundleInfoStructure abInfo, GameObject go) {
		// With a null bundle info the image is left as it was. The texture arrives later through
		// the callback, and a null texture is ignored.
		if(abInfo == null) return;
		
		var abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
		abRequest.SetCallback((texture) => {
			if(texture == null) return;
			
			// テクスチャ参照
			SetUITexture(go, texture);
		});
		
		G.Instance.StartCoroutine(abRequest.Load(null, false, true));
	}

	// キャッシュにはマテリアル込みでのキャッシュなのでそれでやるしかない
	private void setItemImagePic(AssetBundleInfoStructure abInfo, GameObject go) {
		if(abInfo == null) return;

		// The loader and the image are swapped only after a non-null texture is received. Until
		// then the loader set by HideImageSprite stays visible.
		Transform loading = goPopupPicG.transform.FindChild ("BodyParts/Icon/Loading");
		Transform sprite = goPopupPicG.transform.FindChild ("BodyParts/Icon/Sprite");

		var abRequest = new AssetBundleRequestManager<Texture2D>(abInfo);
		abRequest.SetCallback((texture) => {
			if(texture == null) return;


			// テクスチャ参照
			SetUITexture(go, texture);
			Transform ld = goPopupPicG.transform.FindChild ("BodyParts/Icon/Loading");
			Transform spt = goPopupPicG.transform.FindChild ("BodyParts/Icon/Sprite");
			
			// 画像のテクスチャを受け取ったら、ロード中画像を消して画像を表示する
			if (ld != null) loading.gameObject.SetActive(false);
			if (spt != null) sprite.gameObject.SetActive(true);
		});

		G.Instance.StartCoroutine(abRequest.Load(null, false, true));
	}

	private void HideImageSprite() {
		// Shows the loader and hides the image. Before Awake, goPopupPicG is still null and
		// nothing happens.
		if(goPopupPicG != null) {
			Transform loading = goPopupPicG.transform.FindChild ("BodyParts/Icon/Loading");
			Transform sprite = goPopupPicG.transform.FindChild ("BodyParts/Icon/Sprite");
			// ローダを表示し、画像を非表示にする
			if (loading != null) loading.gameObject.SetActive(true);
			if (sprite != null) sprite.gameObject.SetActive(false);
		}
	}

	//
	// クエストポイントを回復する確認
	//
	public void ConfRecoveryQuestPt(string addmsg, int coin, System.Action okCallback, System.Action ngCallback = null) {
		// For example, an empty addmsg leaves msg empty, while "Sale" gives the prefix "Sale\n".
		string msg = addmsg.Length > 0 ? addmsg + "\n" : string.Empty;
		var u = G.Instance.User;
		// With a positive coin cost, Yes starts RecoveryQuestPt and No runs ngCallback. Otherwise
		// the player is offered stones if they can buy them, or just shown the message.
		if (coin > 0) {
			msg += string.Format (C.FormatText.POPUP_CONFIRM_CURE_QUEST_PT, coin, G.Instance.User.St.CurrentQuestPt, G.Instance.User.St.MaxQuestPt);
			Show2(msg, "はい", () => RecoveryQuestPt(okCallback), "いいえ", ngCallback);
		} else if(u.St.CanPurchaseCoin()) {
			msg += C.FormatText.POPUP_SUGGEST_STONE;
			// The first button, labelled 閉じる, runs ngCallback. The second, labelled 魔石購入, starts
			// the scene change to ShopBuy.
			Show2(msg, "閉じる", ngCallback, "魔石購入", () => G.Instance.StartCoroutine(ChangeScene("ShopBuy", "default")));
		} else {
			// If no coin cost applies and stones cannot be bought, only msg is shown, and OK runs
			// ngCallback.
			Show(msg, ngCallback);
		}
	}
	
	//
	// クエストポイント回復
	//
	private void RecoveryQuestPt(System.Action okCallback) {
		var shop = new BuyShop();
		shop.St.ShopId = "cure_quest_pt";
		// On success, okCallback is passed on through Show, so it runs only after the player
		// dismisses the success message. On failure neither callback runs.
		G.Instance.StartCoroutine (shop.Process( (bool result) =>　{
			if(result) {
				Show(C.FormatText.SHOP_CURE_QUEST_PT, okCallback);
			}
		}));
	}

	/// <summary>
	/// Deactivates the root immediately, without a fade, clearSetting or callbacks. The stored
	/// fields stay until the next opening overwrites them.
	/// </summary>
	public void Close() {
		this.gameObject.SetActive(false);
	}

}
