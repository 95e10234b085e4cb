/*
 * Shows a popup whose image comes from an asset bundle, on top of PopupBase's message, button and
 * sizing logic. Show and Confirm start coroutines on G.Instance that wait until
 * NewPopup.Instance.isRunningPopup is false and then store the callbacks. RenderView loads the
 * image first, through SetAssetBundleImage and a polling loop on abRequestManager. Only then does
 * it hand over to the base RenderView. initializePopup clears the shown texture before the base
 * close handling runs.
 */
using UnityEngine;
using System.Collections;
using Models;
using Utility;
using Utility.Server;

public class ImagePopup : UIScripts.CommonParts.Popup.PopupBase
{
  /// <summary>
  /// Overrides PopupBase's 150, so fixedWindowPosition places top, bottom and buttons at 250 / 2 -
  /// 20 = ±105.
  /// </summary>
  public const int DEFAULT_HEIGHT = 250;

  #region public parameters

  /// <summary>AssetBundleImageを描画するためのGameObject</summary>
  public GameObject go_sprite;
  /// <summary>通常の画像を描画するためにGameObject</summary>
  public GameObject go_visual;
  public GameObject go_loading;
  #endregion

  #region member parameters
  /// <summary>
  /// Replaced on every SetAssetBundleImage call; checkAsssetBundleLoadFinish polls its EndLoading
  /// flag.
  /// </summary>
  protected AssetBundleRequestManager<Texture2D> abRequestManager;
  protected static ImagePopup instance;
  #endregion

  public static ImagePopup Instance
  {
    get
    {
      if (instance == null)
      {
        instance = NewPopup.Instance.ImagePopup.GetComponent<ImagePopup>();

        if (instance == null)
        {
          Logger.LogError("Popup Instance Error");
        }
      }
      return instance;
    }
  }

  public void SetAssetBundleImage(AssetBundleInfoStructure abInfo,GameObject go)
  {
    if (abInfo == null)
    {
      // With null abInfo no manager is created here, and the field is cleared so the later wait
      // does not poll an old abRequestManager.
      abRequestManager = null;
      return;
    }

    abRequestManager = new AssetBundleRequestManager<Texture2D>(abInfo);
    // A null texture leaves go untouched, so no image is shown once initializePopup has cleared
    // the old one.
    abRequestManager.SetCallback((Texture2D texture) =>
    {
      if (texture == null)
      {
        return;
      }
      SetUITexture(go, texture);
    });

    // Started on G.Instance rather than this popup, so the load can run while the popup's own
    // object is still inactive.
    G.Instance.StartCoroutine(abRequestManager.Load());
  }

  protected override void initializePopup()
  {
    //オブジェクトの破棄

    //UITextureの場合
    var visualTexture = go_visual.GetComponent<UITexture>();
    // Unity's implicit bool test skips the reset when go_visual has no UITexture.
    if (visualTexture)
      visualTexture.mainTexture = null;

    base.initializePopup();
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
  public void Show(AssetBundleInfoStructure abInfo, string message, string yesLabel = "OK", System.Action yesCallback = null, int height = DEFAULT_HEIGHT)
  {
    G.Instance.StartCoroutine(_Show(abInfo, message, yesLabel, yesCallback, height));
  }
  protected IEnumerator _Show(AssetBundleInfoStructure abInfo, string message, string yesLabel, System.Action yesCallback, int height)
  {
    // Waits until the open popup closes, so its stored callbacks are not overwritten before they
    // run.
    while (NewPopup.Instance.isRunningPopup)
    {
      yield return null;
    }
    okCallback = yesCallback;

    yield return G.Instance.StartCoroutine(RenderView(abInfo, height, message, yesLabel));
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
  public void Confirm(AssetBundleInfoStructure abInfo, string message, string yesLabel = DEFAULT_OK_LABEL, System.Action yesCallback = null, string noLabel = DEFAULT_NO_LABEL, System.Action noCallback = null, int height = DEFAULT_HEIGHT)
  {
    G.Instance.StartCoroutine(_Confirm(abInfo, message, yesLabel, yesCallback, noLabel, noCallback, height));
  }
  protected IEnumerator _Confirm(AssetBundleInfoStructure abInfo, string message, string yesLabel, System.Action yesCallback, string noLabel, System.Action noCallback, int height)
  {
    while (NewPopup.Instance.isRunningPopup)
    {
      yield return null;
    }
    okCallback = yesCallback;
    // A null here becomes an empty action in the base RenderView, so callBackAction can invoke it
    // safely.
    this.noCallback = noCallback;

    yield return G.Instance.StartCoroutine(RenderView(abInfo, height, message, yesLabel, noLabel));
  }

  /// <summary>
  /// 描画メソッド
  /// </summary>
  protected IEnumerator RenderView(AssetBundleInfoStructure abInfo,int height, string message, string yesLabel, string noLabel = null)
  {
    // The image must finish loading before the base RenderView fills in the text and starts the
    // fade-in.
    yield return G.Instance.StartCoroutine(checkAsssetBundleLoadFinish(abInfo));
    yield return G.Instance.StartCoroutine(base.RenderView(height, message, yesLabel, noLabel));
  }

  /// <summary>
  /// アセットバンドルが読み込まれて来ているかチェック
  /// </summary>
  private IEnumerator checkAsssetBundleLoadFinish(AssetBundleInfoStructure abInfo)
  {
    // While loading, go_sprite is hidden and go_loading shown; the texture itself goes to
    // go_visual.
    go_sprite.SetActive(false);
    go_loading.SetActive(true);
    // AssetBundleからロード
    SetAssetBundleImage(abInfo, go_visual);

    // With a null abInfo the field is null and the loop ends at once; a load that never sets
    // EndLoading keeps this coroutine waiting.
    while (abRequestManager != null && !abRequestManager.EndLoading)
    {
      yield return null;
    }

    go_sprite.SetActive(true);
    go_loading.SetActive(false);
    yield return null;
  }

  protected override void fixedWindowPosition(int height)
  {
    // These tweens start before the base sizes the frame; fadeInAnimation, called next by the base
    // RenderView, starts the same fade and scale tweens again.
    gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

    TweenAlpha.Begin(go_Background, 0.15f, 0.8f).from = 0f;
    TweenAlpha.Begin(gameObject, 0.15f, 1f).from = 0f;

    iTween.ScaleFrom(gameObject, iTween.Hash(
                                    "x", 0.01f, "y", 0.01f, "time", 0.4f));

    base.fixedWindowPosition(height);
  }
}
