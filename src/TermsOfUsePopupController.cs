/*
 * Drives a terms-of-use popup. Callers register agree and reject callbacks, and AfterInit hands
 * each button to the base SetButtonEvent with OnAgreeClicked or OnRejectClicked as its handler.
 * Those handlers pass the clicked object on to the stored callback. Open scales the popup up from
 * zero over 0.25 seconds and fills textArea with the terms text held on the Utility.G user. Close
 * scales it back to zero and deactivates the object once that tween ends.
 */
using System;
using UnityEngine;

internal class TermsOfUsePopupController : C.drataLorBehaviour
{
    public    GameObject		buttonAgree;
    public    GameObject		buttonReject;
    public    GameObject        textArea;
    private Action<GameObject>	agreeCallback;
	private Action<GameObject>	rejectCallback;

    public TermsOfUsePopupController() :
        base()
    {
    }
	
    public void SetAgreedCallback(Action<GameObject> callback)
    {
        this.agreeCallback = callback;
    }

    public void SetRejectedCallback(Action<GameObject> callback)
    {
        this.rejectCallback = callback;
    }
	
	public override void AfterInit()
	{
        base.SetButtonEvent(this.buttonAgree, "OnClick", base.gameObject, "OnAgreeClicked", true);
        base.SetButtonEvent(this.buttonReject, "OnClick", base.gameObject, "OnRejectClicked", true);
	}

    public void OnAgreeClicked(object sender)
    {
        // A sender that is not a GameObject reaches the callback as null.
        var sld = sender as GameObject;
        // SetAgreedCallback must have been called before this runs, because the field is invoked
        // without a null check.
        this.agreeCallback(sld);
    }

    public void OnRejectClicked(object sender)
    {
        var sld = sender as GameObject;
        // SetRejectedCallback must have been called first, for the same reason.
        this.rejectCallback(sld);
    }

    /// <summary>
    /// ポップアップ、オープン
    /// </summary>
    public void Open()
    {
        var tw = TweenScale.Begin(base.gameObject, 0.25f, Vector3.one);
        if (tw != null)
        {
            // from is set after Begin so each opening grows from zero instead of from the current
            // scale.
            tw.from = Vector3.zero;
            tw.callWhenFinished = "OpenCallback";
            tw.eventReceiver = base.gameObject;
        }
		
		// The text is filled at once, while the scale tween is still running.
		this.UpdateText(this.textArea, Utility.Singleton<Utility.G>.Instance.User.St.TermsOfUse);
    }

    /// <summary>
    /// ポップアップ、オープンコールバック
    /// </summary>
    public void OpenCallback(object sender)
    {
    }
	
    /// <summary>
    /// ポップアップ、クローズ
    /// </summary>
    public void Close()
    {
        var tw = TweenScale.Begin(base.gameObject, 0.25f, Vector3.zero);
        if (tw != null)
        {
            tw.from = Vector3.one;
            tw.callWhenFinished = "CloseCallback";
            tw.eventReceiver = base.gameObject;
        }
    }

    /// <summary>
    /// ポップアップ、クローズコールバック
    /// </summary>
    public void CloseCallback(object sender)
    {
        // Reached through the callWhenFinished message set in Close, so the object is hidden only
        // after the shrink ends.
        base.gameObject.SetActive(false);
    }	
}
