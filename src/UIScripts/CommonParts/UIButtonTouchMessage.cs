/*
 * Combines flick, click and long-tap detection on one object that carries a BoxCollider. Awake
 * adds UIButtonMessage components that send a press to OnTouchStart and a release to OnTouchEnd.
 * The press records the world-space start point and marks the long tap as held. If the flick setup
 * is valid, the press also enlarges the collider and sends flickStartFunctionName. On release, the
 * long-tap move check runs first, then the drag is matched against FlickCheckVectors, falling back
 * to a click for a short drag and to the flick cancel otherwise. Flick, click, cancel and long-tap
 * messages pass through a private SendMessage that lets only the first one per press reach its
 * target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIScripts.CommonParts
{
    public class UIButtonTouchMessage : C.drataLorBehaviour
    {
        /// <summary>
        /// Half-width, in world units, of the square around the press point inside which a release
        /// counts as a click. A drag of dx 0.05, dy -0.1 is a click; dx 0.15 is not.
        /// </summary>
        private const float clickCheckLen = 0.12f;
        /// <summary>
        /// Compared with a squared distance, so it means a drift of 0.01 world units.
        /// </summary>
        private const float moveThreshold = 0.0001f;

        private Vector3 touchPosition;

        public float WaitTime = 0.5f;
        public List<Vector2> FlickCheckVectors;
        public GameObject flickFunctionTarget;
        public List<string> flickFunctionNames;
        public string flickStartFunctionName;
        public string flickCancelFunctionName;
        public GameObject clickTarget;
        public string clickFunctionName;
        public bool StartAfterInit = true;

        private UnityEngine.BoxCollider collider;
        private UnityEngine.Vector3 baseColliderSize;
        public bool onFlickStart;

        public GameObject longTapTarget;
        public string longTapFunctionName;
        public string cancelLongTapFunctionName;
        public bool OnTap;
        private bool startLongTap;
        private float timer;

        /// <summary>
        /// Filled in Awake. Index 0 fires on press and index 1 on release.
        /// </summary>
        private UIButtonMessage[] uiButtonMessages = new UIButtonMessage[2];

        /// <summary>
        /// Set by the first gated message of a press and cleared at the end of OnTouchEnd. It keeps
        /// each press to one outgoing message.
        /// </summary>
        private bool alreadyInvoked;

        /// <summary>
        /// Gets or adds the component on go and sets up two flicks toward target. A drag of at
        /// least 0.1 world units left sends onFlickLeft, at least 0.1 right sends onFlickRight, and
        /// any other non-click release sends onCancelFlick. The lists must already exist, as
        /// created in Awake. Each call appends another pair, so both lists grow but stay equal in
        /// length.
        /// </summary>
        public static UIButtonTouchMessage SetFlickEventTrigger(GameObject go, GameObject target)
        {
            var ubtm = go.GetComponent<UIButtonTouchMessage>();
            if (ubtm == null)
            {
                ubtm = go.AddComponent<UIButtonTouchMessage>();
            }
            ubtm.flickFunctionTarget = target;
            ubtm.FlickCheckVectors.Add(new Vector2(-0.1f, 0f));
            ubtm.flickFunctionNames.Add("onFlickLeft");
            ubtm.FlickCheckVectors.Add(new Vector2(0.1f, 0f));
            ubtm.flickFunctionNames.Add("onFlickRight");
            ubtm.flickCancelFunctionName = "onCancelFlick";
            return ubtm;
        }

        /// <summary>
        /// Gets or adds the component and points long taps at target after tapWaitTime seconds.
        /// functionName2 is the cancel message; when it is left null, a cancel only logs.
        /// </summary>
        public static UIButtonTouchMessage SetLongTapButtonEvent(GameObject addTarget, float tapWaitTime, GameObject target, string functionName, string functionName2 = null)
        {
            var tbtm = addTarget.GetComponent<UIButtonTouchMessage>();
            if (tbtm == null)
            {
                tbtm = addTarget.AddComponent<UIButtonTouchMessage>();
            }
            tbtm.longTapTarget = target;
            tbtm.longTapFunctionName = functionName;
            tbtm.cancelLongTapFunctionName = functionName2;
            tbtm.WaitTime = tapWaitTime;

            return tbtm;
        }

        private bool DoesMoveDuringLongTap(Vector3 vec)
        {
            var xyz = Camera.main.ScreenToWorldPoint(vec);
            var length = (this.touchPosition - xyz).sqrMagnitude;
            // 0.0001 squared means more than 0.01 world units from the point stored by
            // OnTouchStart.
            return length > moveThreshold;
        }

        public void OnTapStart()
        {
            // touchPosition is set by OnTouchStart just before this runs, not here.
            this.OnTap = true;
        }

        public void OnTapEnd()
        {
            var vec = Input.mousePosition;
            // This runs before OnFlickEnd. When a cancel message is set up and sent here, it takes
            // the one message allowed per press, so the flick or click result that follows is
            // dropped.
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

        private void longTapUpdate()
        {
            if (!this.startLongTap)
            {
                return;
            }

            if (this.OnTap)
            {
                this.timer += Time.deltaTime;
                if (this.timer >= this.WaitTime)
                {
                    // Because of the one-message gate, the event is repeated every WaitTime only
                    // in the count; after the first one per press, later sends are dropped.
                    this.invokeLongTapEvent();
                    this.timer = 0f;
                }
                else
                {
                    // The move check is skipped on the frame the event fires, and only runs while
                    // the wait is still under WaitTime.
                    var vec = Input.mousePosition;
                    if (this.DoesMoveDuringLongTap(vec))
                    {
                        this.timer = 0f;
                        this.OnTap = false;
                        this.invokeLongTapCancelEvent();
                    }
                }
            }
            else
            {
                // The count is held at zero while not pressed, so each press starts fresh.
                this.timer = 0f;
            }
        }

        public void Awake()
        {
            this.uiButtonMessages[0] = base.gameObject.AddComponent<UIButtonMessage>();
            this.uiButtonMessages[0].trigger = UIButtonMessage.Trigger.OnPress;
            this.uiButtonMessages[0].target = base.gameObject;
            this.uiButtonMessages[0].functionName = "OnTouchStart";
            this.uiButtonMessages[1] = base.gameObject.AddComponent<UIButtonMessage>();
            this.uiButtonMessages[1].trigger = UIButtonMessage.Trigger.OnRelease;
            this.uiButtonMessages[1].target = base.gameObject;
            this.uiButtonMessages[1].functionName = "OnTouchEnd";

            // The lists are created when empty so the static setup helpers can append to them.
            if (this.FlickCheckVectors == null)
            {
                this.FlickCheckVectors = new List<Vector2>();
            }
            if (this.flickFunctionNames == null)
            {
                this.flickFunctionNames = new List<string>();
            }
            // The object must carry a BoxCollider. Its size is saved here so Reset can restore it
            // after OnFlickStart enlarges it.
            this.collider = base.gameObject.GetComponent<BoxCollider>();
            this.baseColliderSize = this.collider.size;

            // When StartAfterInit is cleared, long taps stay off until SetStartLongTap is called.
            if (this.StartAfterInit)
            {
                this.SetStartLongTap();
            }
        }

        public void OnTouchStart()
        {
            var vec = Input.mousePosition;
            // Stored in world space. Both the long-tap move check and OnFlickEnd measure from this
            // point.
            this.touchPosition = Camera.main.ScreenToWorldPoint(vec);

            this.OnTapStart();
            this.OnFlickStart();
        }

        public void OnTouchEnd()
        {
            this.OnTapEnd();
            this.OnFlickEnd();
            // Cleared last so the messages sent during this release still count toward the
            // one-per-press limit.
            this.alreadyInvoked = false;
        }

        public void SetClickEvent(GameObject go, string functionName)
        {
            this.clickTarget = go;
            this.clickFunctionName = functionName;
        }

        public void Reset()
        {
            // Undoes the enlargement from OnFlickStart and allows the next flick to start.
            this.collider.size = new Vector3(this.baseColliderSize.x, this.baseColliderSize.y, this.baseColliderSize.z);
            this.onFlickStart = false;
        }

        public void OnFlickStart()
        {
            if (!enabled)
            {
                return;
            }
            // A flick is already being tracked, so a second press before release does not restart
            // it.
            if (this.onFlickStart)
            {
                return;
            }
            if (this.flickFunctionTarget == null)
            {
                Logger.Log("flickEvent target not found!");
                return;
            }
            if (this.FlickCheckVectors == null || this.flickFunctionNames == null)
            {
                Logger.Log("CheckVectors or functionNames is null!");
                return;
            }
            // Each vector pairs with the name at the same index, so lists of different lengths
            // turn flicks off entirely.
            if (this.FlickCheckVectors.Count != this.flickFunctionNames.Count)
            {
                Logger.Log("CheckVectors.Count != functionNames.Count !");
                return;
            }

            this.onFlickStart = true;

            // Grows the collider 100 times on each axis for the length of the drag. For example, a
            // 2×1×1 collider becomes 200×100×100, and Reset puts it back on release.
            this.collider.size = new Vector3(this.baseColliderSize.x * 100f, this.baseColliderSize.y * 100f, this.baseColliderSize.z * 100f);
            // Sent straight to the target rather than through the private SendMessage, so it does
            // not use up the one message allowed per press.
            this.flickFunctionTarget.SendMessage(this.flickStartFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        public void OnFlickEnd()
        {
            var vec = Input.mousePosition;
            var xyz = Camera.main.ScreenToWorldPoint(vec);
            var dx = xyz.x - this.touchPosition.x;
            // World-space offsets from the press point; positive dx is toward larger world x.
            var dy = xyz.y - this.touchPosition.y;

            // If no flick started, because the component is disabled, the target is missing or the
            // lists differ, the release goes straight to the cancel message.
            if (this.onFlickStart)
            {
                this.Reset();
                // With more than one touch down, direction matching is skipped and only the click
                // test applies.
                if (!this.MultiTouch())
                {
                    // Vectors are tried in list order, and the first match wins. A positive
                    // component needs the drag to reach at least that value, a negative one at
                    // most that value, and zero accepts any drag on that axis. Example: for (-0.1,
                    // 0), a drag of dx -0.3, dy 0.5 matches, but dx -0.05 does not.
                    for (int i = 0; i < this.FlickCheckVectors.Count; i++)
                    {
                        if (this.FlickCheckVectors[i].x != 0f)
                        {
                            if (this.FlickCheckVectors[i].x > 0f)
                            {
                                if (dx < this.FlickCheckVectors[i].x)
                                {
                                    continue;
                                }
                            }
                            else if (dx > this.FlickCheckVectors[i].x)
                            {
                                continue;
                            }
                        }
                        if (this.FlickCheckVectors[i].y != 0f)
                        {
                            if (this.FlickCheckVectors[i].y > 0f)
                            {
                                if (dy < this.FlickCheckVectors[i].y)
                                {
                                    continue;
                                }
                            }
                            else if (dy > this.FlickCheckVectors[i].y)
                            {
                                continue;
                            }
                        }
                        this.invokeFlickEvent(this.flickFunctionNames[i]);
                        return;
                    }
                }
                // Reached when no vector matched. Example: dx 0.05 and dy -0.08 both lie inside
                // 0.12, so the release is a click.
                if (Math.Abs(dx) < clickCheckLen && Math.Abs(dy) < clickCheckLen)
                {
                    this.invokeClickEvent();
                    return;
                }
            }
            // Covers a drag that is neither a flick nor a click, and a release with no flick
            // started.
            this.invokeCancelFlickEvent();
        }

        private void invokeFlickEvent(string functionName)
        {
            if (this.flickFunctionTarget == null)
            {
                return;
            }
            Logger.Log("InvokeFlickEvent " + functionName);
            this.SendMessage(this.flickFunctionTarget, functionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeCancelFlickEvent()
        {
            if (this.flickFunctionTarget == null)
            {
                return;
            }
            Logger.Log("InvokeCancelFlickEvent " + this.flickCancelFunctionName);
            this.SendMessage(this.flickFunctionTarget, this.flickCancelFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeClickEvent()
        {
            if (this.clickTarget == null)
            {
                return;
            }
            Logger.Log("InvokeClickEvent " + this.clickFunctionName);
            this.SendMessage(this.clickTarget, this.clickFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeLongTapEvent()
        {
            if (this.longTapTarget == null)
            {
                Logger.Log("longTapEvent target not found!");
                return;
            }
            if (string.IsNullOrEmpty(this.longTapFunctionName))
            {
                Logger.Log("longTapEvent functionName not found!");
                return;
            }
            this.SendMessage(this.longTapTarget, this.longTapFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeLongTapCancelEvent()
        {
            if (this.longTapTarget == null)
            {
                Logger.Log("longTapEvent target not found!");
                return;
            }
            if (string.IsNullOrEmpty(this.cancelLongTapFunctionName))
            {
                Logger.Log("longTapEvent cancelFunctionName not found!");
                return;
            }
            this.SendMessage(this.longTapTarget, this.cancelLongTapFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void SendMessage(GameObject target, string functionName, GameObject sender, SendMessageOptions option)
        {
            // Every gated send after the first in a press is dropped, even when the earlier
            // message found no receiver.
            if (this.alreadyInvoked)
            {
                return;
            }
            target.SendMessage(functionName, sender, option);
            this.alreadyInvoked = true;
        }

        public bool MultiTouch()
        {
            // Mouse input reports no touches, so this is false there.
            return Input.touchCount > 1;
        }
    }
}
