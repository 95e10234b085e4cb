/*
 * Sets up the shared header, footer, scrolling-text background and default background for each
 * scene from per-scene flags. AfterInit finds these objects by tag and caches them in fields, so a
 * later call skips any search whose field is already set. It then shows or hides their inner parts
 * according to the Is...None flags and the tutorial state, and sets the background sprite from
 * BackgroundType. Finally it rewrites the headline text from the scene's info and refreshes the
 * header controller.
 */
using System.Collections.Generic;
using UnityEngine;

using C;
using Utility;
using C.Header;

public class SceneController : C.drataLorBehaviour {
	public enum SelectBg
	{
		None,
		Default,
		QuestStart,
	}
	GameObject Headline;
    // ヘッダ
	GameObject Header;
    // フッター
    GameObject Footer;
    // デフォルト背景
	GameObject BgDefault;
    // カメラオブジェクト
	GameObject MainCamera;

	// ヘッダの中身（背景なしのコンポーネントも含む）
	GameObject HeaderInner;
	// フッターの中身
	GameObject FooterInner;
	// オレンジ色の背景
	GameObject HeadlineBg;
    // 下涯フッターの送り文字列背景
    GameObject MarqueeBg;

    public bool IsHeaderNone = false;
    public bool IsHeaderBgNone = false;
    public bool IsMarqueeBgNone = false;
    public bool IsFooterNone = false;
    public bool IsBgDefaultNone = false;

	private Dictionary<SelectBg, string> BgName;
	public SceneController.SelectBg BackgroundType;
	/// <summary>
	/// Every enum value gets an entry, so the BgName lookup in AfterInit always finds a name; None
	/// maps to an empty sprite name.
	/// </summary>
	public SceneController ()
	{
		Dictionary<SelectBg, string> l = new Dictionary<SelectBg, string>();
		l.Add(SelectBg.None, "");
		l.Add(SelectBg.Default, "BG");
		l.Add(SelectBg.QuestStart, "Bg 1");
		BgName = l;
		BackgroundType = SelectBg.Default;
	}

	public override void AfterInit()
	{
		if (Header == null) {
			Header = GameObject.FindWithTag("Header");
		}
        if (Footer == null) {
			Footer = GameObject.FindWithTag("Footer");
		}
        if (MarqueeBg == null) {
            MarqueeBg = GameObject.FindWithTag("MarqueeBg");
        }
		if (BgDefault == null) {
			BgDefault = GameObject.FindWithTag("BgDefault");
		}

		if (MainCamera == null) {
			MainCamera = GameObject.FindWithTag("MainCamera");
		}
	
		// ヘッダの開始判定
		if (Header != null) {
			if (HeaderInner == null) {
				HeaderInner = Header.transform.FindChild("HeaderInner").gameObject;
			}

			if (HeadlineBg == null) {
				HeadlineBg = HeaderInner.transform.FindChild("HeadlineBg").gameObject;
			}

			if (HeaderInner != null) {
				if (IsHeaderNone) {
					HeaderInner.SetActive(false);
				} else {
					HeaderInner.SetActive(true);
				}

			}

			// 背景は独立して消せるようにする
			if (IsHeaderBgNone) {
				HeadlineBg.SetActive(false);
			} else {
				HeadlineBg.SetActive(true);
			}
		}
	
		// フッター開始判定
		if (Footer != null) {
			if (FooterInner == null) {
				FooterInner = Footer.transform.FindChild("FooterInner").gameObject;
			}
			if (FooterInner != null) {
                // チュートリアル中だったら、
                if (IsFooterNone || Singleton<G>.Instance.User.St.EndTutorial == false && Constants.SKIP_TUTORIAL == false) {
					FooterInner.SetActive(false);

                    MarqueeBg.transform.FindChild ("Image").gameObject.SetActive (false);
				} else {
					FooterInner.SetActive(true);
                    MarqueeBg.transform.FindChild ("Image").gameObject.SetActive (!IsMarqueeBgNone);
				}

			}
		}

		if (BgDefault != null)
		{
			// scene切替時の背景非表示制御.
			var BgImage = BgDefault.transform.FindChild ("Image").gameObject;
			BgImage.SetActive (!IsBgDefaultNone);

			UISprite imageComp = BgImage.GetComponent<UISprite> ();
			// The sprite name is assigned only when it differs from the current one.
			if (imageComp.spriteName != BgName [BackgroundType]) {
				imageComp.spriteName = BgName [BackgroundType];
			}
		}

		setupHeadline();
		UpdateView();
	}


	/// <summary>
	/// The header is refreshed only while its inner object is active, so a scene with IsHeaderNone
	/// set skips the update.
	/// </summary>
	public void UpdateView ()
	{
		// HeaderInner is null when no Header-tagged object exists.
		if (HeaderInner != null && HeaderInner.activeSelf) {
			UpdateHeaderView();
		}
	}

	/**
	 * Head Lineの置き換え
	 */
	public void setupHeadline ()
	{
		var currentScene = GetCurrentSceneName();

		Models.SceneInfoStructure model = Models.SceneInfoStructure.Get (currentScene);
		Headline = GameObject.FindWithTag("Headline");
		// Missing scene info, a missing Headline object or empty HeaderText each leave the label's
		// existing text in place.
		if (model != null && Headline != null) {
			UILabel label = Headline.transform.Find("Label").GetComponent<UILabel>();
			if (!string.IsNullOrEmpty(model.HeaderText)) {
				label.text = model.HeaderText;
			}

		}
	}

	public HeaderController GetHeaderController()
	{
		// This searches by tag on every call and does not use the cached HeaderInner.
		var headerInner = GameObject.FindWithTag("Header").transform.FindChild("HeaderInner").gameObject;
		return headerInner.GetComponent<HeaderController> ();
	}

    public void UpdateHeaderView ()
    {
		GetHeaderController().UpdateView();
	}
}
