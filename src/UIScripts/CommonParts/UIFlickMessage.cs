/*
 * Detects flicks on an object that carries a BoxCollider. Awake adds UIButtonMessage components
 * that call OnFlickStart on press and OnFlickEnd on release. If the setup is valid, the press
 * records the world-space start point, enlarges the collider and sends startFunctionName to
 * target. The release restores the collider and compares the drag with CheckVectors in order. It
 * sends the matching name from functionNames, or a click message for a short drag, or
 * cancelFunctionName otherwise. Every match, click or cancel is sent, with no limit per press.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UIScripts.CommonParts
{
    public class UIFlickMessage : C.drataLorBehaviour
    {
        public List<Vector2> CheckVectors;
        public GameObject target;
        public List<string> functionNames;
        public string startFunctionName;
        public string cancelFunctionName;
        /// <summary>
        /// Half-width, in world units, of the click square. A release 0.05 right and 0.1 down from
        /// the press is a click; 0.15 right is not.
        /// </summary>
        private float clickCheckLen = 0.12f;
        public GameObject clickTarget;
        public string clickFunctionName;

        private Vector3 touchPosition;
		
        private UnityEngine.BoxCollider collider;
        private UnityEngine.Vector3 baseColliderSize;
        public bool onFlickStart;


        private UIButtonMessage[] uiButtonMessages = new UIButtonMessage[2];

        public void Awake()
        {
            this.uiButtonMessages[0] = base.gameObject.AddComponent<UIButtonMessage>();
            this.uiButtonMessages[0].trigger = UIButtonMessage.Trigger.OnPress;
            this.uiButtonMessages[0].target = base.gameObject;
            this.uiButtonMessages[0].functionName = "OnFlickStart";
            this.uiButtonMessages[1] = base.gameObject.AddComponent<UIButtonMessage>();
            this.uiButtonMessages[1].trigger = UIButtonMessage.Trigger.OnRelease;
            this.uiButtonMessages[1].target = base.gameObject;
            this.uiButtonMessages[1].functionName = "OnFlickEnd";

            // The lists are created when empty so callers can append flick entries at run time.
            if (this.CheckVectors == null)
            {
                this.CheckVectors = new List<Vector2>();
            }
            if (this.functionNames == null)
            {
                this.functionNames = new List<string>();
            }
            this.collider = base.gameObject.GetComponent<BoxCollider>();
            // The object must carry a BoxCollider. Its size is saved so Reset can restore it after
            // a flick.
            this.baseColliderSize = this.collider.size;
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

        public IEnumerator OnFlickStart(GameObject go)
        {
            // Every path ends in yield break, so the whole method does its work without waiting.
            if(!enabled){
                yield break;
            }
            if (this.onFlickStart)
            {
                // A flick is already being tracked, so a second press before release does not
                // restart it.
                yield break;
            }
            if (this.target == null)
            {
                Logger.Log("flickEvent target not found!");
                yield break;
            }
            if (this.CheckVectors == null || this.functionNames == null)
            {
                Logger.Log("CheckVectors or functionNames is null!");
                yield break;
            }
            // Each vector pairs with the name at the same index, so lists of different lengths
            // turn flicks off entirely.
            if (this.CheckVectors.Count != this.functionNames.Count)
            {
                Logger.Log("CheckVectors.Count != functionNames.Count !");
                yield break;
            }
            var vec = Input.mousePosition;
            // The start point is recorded only once all the checks pass.
            this.touchPosition = Camera.main.ScreenToWorldPoint(vec);

            this.onFlickStart = true;

            // Grows the collider 100 times on each axis, for example 1×1×1 to 100×100×100, until
            // Reset shrinks it on release.
            this.collider.size = new Vector3(this.baseColliderSize.x * 100f, this.baseColliderSize.y * 100f, this.baseColliderSize.z * 100f);
            this.target.SendMessage(this.startFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
            yield break;
        }

        public void OnFlickEnd()
        {
            var vec = Input.mousePosition;
            var xyz = Camera.main.ScreenToWorldPoint(vec);
            var dx = xyz.x - this.touchPosition.x;
            // World-space offsets from the stored press point.
            var dy = xyz.y - this.touchPosition.y;

            // If the press was rejected, this is false and the release goes straight to the cancel
            // message.
            if (this.onFlickStart)
            {
                // The collider is restored before matching, so it is back to size whichever
                // message follows.
                this.Reset();
                // With more than one touch down, direction matching is skipped and only the click
                // test applies.
                if (!this.MultiTouch())
                {
                    // The first matching vector wins. A non-zero component is a threshold, where
                    // positive means at least and negative means at most, and zero ignores that
                    // axis. Example: (0, 0.2) matches dy 0.25 but not dy 0.15.
                    for (int i = 0; i < this.CheckVectors.Count; i++)
                    {
                        if (this.CheckVectors[i].x != 0f)
                        {
                            if (this.CheckVectors[i].x > 0f)
                            {
                                if (dx < this.CheckVectors[i].x)
                                {
                                    continue;
                                }
                            }
                            else if (dx > this.CheckVectors[i].x)
                            {
                                continue;
                            }
                        }
                        if (this.CheckVectors[i].y != 0f)
                        {
                            if (this.CheckVectors[i].y > 0f)
                            {
                                if (dy < this.CheckVectors[i].y)
                                {
                                    continue;
                                }
                            }
                            else if (dy > this.CheckVectors[i].y)
                            {
                                continue;
                            }
                        }
                        this.invokeFlickEvent(this.functionNames[i]);
                        return;
                    }
                }
                // Reached only when no vector matched. A drag under 0.12 on both axes counts as a
                // click.
                if (Math.Abs(dx) < clickCheckLen && Math.Abs(dy) < clickCheckLen)
                {
                    this.invokeClickEvent();
                    return;
                }
            }
            // Also sent when the press never started a flick, provided target is set.
            this.invokeCancelFlickEvent();
        }

        private void invokeFlickEvent(string functionName)
        {
            if (this.target == null)
            {
                return;
            }
            Logger.Log("InvokeFlickEvent " + functionName);
            this.target.SendMessage(functionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeCancelFlickEvent()
        {
            if (this.target == null)
            {
                return;
            }
            Logger.Log("InvokeCancelFlickEvent " + this.cancelFunctionName);
            this.target.SendMessage(this.cancelFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void invokeClickEvent()
        {
            if (clickTarget == null)
            {
                return;
            }
            Logger.Log("InvokeClickEvent " + this.clickFunctionName);
            this.clickTarget.SendMessage(this.clickFunctionName, base.gameObject, SendMessageOptions.DontRequireReceiver);
        }

        public bool MultiTouch()
        {
            // Mouse input reports no touches, so this is false there.
            return Input.touchCount > 1;
        }
    }
}
