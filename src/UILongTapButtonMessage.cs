/*
 * Turns press and release on this object into long-tap events. AfterInit adds two UIButtonMessage
 * components that call OnTapStart on press and OnTapEnd on release. While OnTap is set, each
 * OnUpdate adds the frame time. When that count reaches WaitTime, functionName is sent to target
 * and the count restarts, so a held press repeats the event every WaitTime seconds. Moving the
 * pointer off the press point clears OnTap and sends cancelFunctionName. Nothing is counted until
 * SetStartLongTap runs, which AfterInit does when StartAfterInit is set.
 */
using UnityEngine;

public class UILongTapButtonMessage : C.drataLorBehaviour
{
    /// <summary>
    /// Compared against a squared world-space distance, so it allows a drift of 0.01 world units.
    /// </summary>
    private const float moveThreshold = 0.0001f;

    public float WaitTime = 0.5f;
    public bool StartAfterInit = true;
    public GameObject target;
    public string functionName;
    public string cancelFunctionName;
    public bool OnTap;
    private bool startLongTap;
    private float timer;

    private UIButtonMessage[] uiButtonMessages = new UIButtonMessage[2];

    private Vector3 touchPosition;

    private bool DoesMoveDuringLongTap(Vector3 vec)
    {
        var xyz = Camera.main.ScreenToWorldPoint(vec);
        var length = (this.touchPosition - xyz).sqrMagnitude;
        return length > moveThreshold;
    }

    public override void AfterInit()
    {
        this.uiButtonMessages[0] = base.gameObject.AddComponent<UIButtonMessage>();
        this.uiButtonMessages[0].trigger = UIButtonMessage.Trigger.OnPress;
        this.uiButtonMessages[0].target = base.gameObject;
        this.uiButtonMessages[0].functionName = "OnTapStart";
        this.uiButtonMessages[1] = base.gameObject.AddComponent<UIButtonMessage>();
        this.uiButtonMessages[1].trigger = UIButtonMessage.Trigger.OnRelease;
        this.uiButtonMessages[1].target = base.gameObject;
        this.uiButtonMessages[1].functionName = "OnTapEnd";

        if (this.StartAfterInit)
        {
            // When this is skipped, a caller must call SetStartLongTap before any long tap is
            // counted.
            this.SetStartLongTap();
        }
    }

    public void OnTapStart()
    {
        var vec = Input.mousePosition;
        // Stored in world space so the move checks compare like with like.
        this.touchPosition = Camera.main.ScreenToWorldPoint(vec);
        this.OnTap = true;
    }

    public void OnTapEnd()
    {
        var vec = Input.mousePosition;
        // A release away from the press point also sends the cancel, even if the long-tap event
        // already fired during this press.
        if (this.DoesMoveDuringLongTap(vec))
        {
            this.invokeLongTapCancelEvent();
        }
        this.OnTap = false;
    }

    public override void OnUpdate()
    {
        this.longTapUpdate();
    }

    public void SetStartLongTap()
    {
        this.startLongTap = true;
    }

    public void SetEndLongTap()
    {
        this.startLongTap = false;
    }

    private void invokeLongTapEvent()
    {
        if (this.target == null)
        {
            Logger.Log("longTapEvent target not found!");
            return;
        }
        if (string.IsNullOrEmpty(this.functionName))
        {
            Logger.Log("longTapEvent functionName not found!");
            return;
        }
        // DontRequireReceiver lets a target that lacks the method ignore the message without an
        // error.
        this.target.SendMessage(this.functionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
    }

    private void invokeLongTapCancelEvent()
    {
        if (this.target == null)
        {
            Logger.Log("longTapEvent target not found!");
            return;
        }
        if (string.IsNullOrEmpty(this.cancelFunctionName))
        {
            Logger.Log("longTapEvent cancelFunctionName not found!");
            return;
        }
        this.target.SendMessage(this.cancelFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
    }

    private void longTapUpdate()
    {
        if (!this.startLongTap)
        {
            return;
        }

        if (this.OnTap)
        {
            this.timer += Time.deltaTime;
            // Example: with WaitTime 0.5 at 60 frames per second, the event fires after about 30
            // frames, then every 30 more while held.
            if (this.timer >= this.WaitTime)
            {
                this.invokeLongTapEvent();
                this.timer = 0f;
            }
            var vec = Input.mousePosition;
            // The move check runs on every held frame, including the frame the event fired.
            if (this.DoesMoveDuringLongTap(vec))
            {
                this.timer = 0f;
                this.OnTap = false;
                this.invokeLongTapCancelEvent();
            }
        }
        else
        {
            // The count is held at zero while not pressed, so each press starts fresh.
            this.timer = 0f;
        }
    }
}
