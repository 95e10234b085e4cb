/*
 * Turns a press and release on this object's collider into a flick, click or cancel message sent
 * to target. Awake adds two UIButtonMessage components that route press to OnFlickStart and
 * release to OnFlickEnd. The press records the world touch point and enlarges the BoxCollider
 * tenfold so a drag stays over it. The release restores the collider size, measures the horizontal
 * travel, and sends the first function in functionNames whose paired CheckVectors threshold is
 * reached, or else the click or cancel function. When enable is false, press and release still
 * forward the start and click messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace C.NewQuestBattle.Util
{
    public class UICustomFlickMessage : drataLorBehaviour
    {
        /// <summary>
        /// This list is paired by position with functionNames and only its x value is used: a
        /// positive x needs travel to the right of at least x, and zero or negative x needs travel
        /// of at most x.
        /// </summary>
        public List<Vector2> CheckVectors;
        public GameObject target;
        public List<string> functionNames;
        public string startFunctionName;
        public string cancelFunctionName;
        public string clickFunctionName;
        /// <summary>
        /// Both flags are set on an enabled press and cleared whenever a message is sent.
        /// </summary>
        public bool IsFlick;
        public bool IsClick;

        public Vector3 touchPosition;

        public bool enable = true;

        // uiButtonMessage
        UIButtonMessage[] uiButtonMessages = new UIButtonMessage[2];

        /// <summary>
        /// The collider must be a BoxCollider on this same object; Awake reads its size right away,
        /// so the object must have one.
        /// </summary>
        private BoxCollider collider;
        private Vector3 baseColliderSize;

        public void Awake()
        {
            // These components call OnFlickStart and OnFlickEnd on this same object, so the
            // gesture handling below is driven only by them.
            uiButtonMessages[0] = gameObject.AddComponent<UIButtonMessage>();
            uiButtonMessages[0].trigger = UIButtonMessage.Trigger.OnPress;
            uiButtonMessages[0].target = gameObject;
            uiButtonMessages[0].functionName = "OnFlickStart";

            uiButtonMessages[1] = gameObject.AddComponent<UIButtonMessage>();
            uiButtonMessages[1].trigger = UIButtonMessage.Trigger.OnRelease;
            uiButtonMessages[1].target = gameObject;
            uiButtonMessages[1].functionName = "OnFlickEnd";

            // Empty lists are created so an unset inspector field does not fail the null check on
            // release.
            if(CheckVectors == null)
            {
                CheckVectors = new List<Vector2>();
            }
            if(functionNames == null)
            {
                functionNames = new List<string>();
            }

            collider = gameObject.GetComponent<BoxCollider>();
            baseColliderSize = collider.size;
        }

        public IEnumerator OnFlickStart()
        {
            Vector3 position = Input.mousePosition;
            // Converted through Camera.main, so start and end are measured in that camera's world
            // units.
            touchPosition = Camera.main.ScreenToWorldPoint(position);
            if(enable)
            {
                Logger.Log("OnFlickStart");

                // With two or more touches, no flick is armed, but IsClick is still set below.
                if(Input.touchCount < 2)
                {
                    IsFlick = true;
                    // Each axis is multiplied by ten; for example, a 100 x 40 x 1 collider becomes
                    // 1000 x 400 x 10 until release.
                    collider.size = new Vector3((float)baseColliderSize.x * 10, (float)baseColliderSize.y * 10, (float)baseColliderSize.z * 10);
                }
                IsClick = true;

                target.SendMessage(startFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }
            else {
                // The start message is sent even while disabled; only the flick flags and the
                // collider growth are skipped.
                target.SendMessage(startFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
            }

            yield return null;
        }

        public void OnFlickEnd()
        {
            Vector3 position = Input.mousePosition;
            Vector3 flickEndPosition = Camera.main.ScreenToWorldPoint(position);

            //マルチタップの時はフリック処理しない
            if(Input.touchCount >= 2)
            {
                IsFlick = false;
            }


            // The size is restored before the enable check, so a release while disabled also
            // shrinks the collider back.
            collider.size = new Vector3(baseColliderSize.x, baseColliderSize.y, baseColliderSize.z);

            if (enable)
            {
                Logger.Log("OnFlickEnd");

                collider.size = new Vector3(baseColliderSize.x, baseColliderSize.y, baseColliderSize.z);

                if (target == null)
                {
                    Logger.Log("flickEvent target not found!");
                    return;
                }

                if (CheckVectors == null || functionNames == null)
                {
                    Logger.Log("CheckVectors or functionNames is null!");
                    return;
                }

                // The two lists are matched by index, so a length mismatch sends nothing and
                // leaves both flags set.
                if (CheckVectors.Count != functionNames.Count)
                {
                    Logger.Log("CheckVectors.Count != functionNames.Count !");
                    return;
                }

                if (IsFlick)
                {
                    for (int i = 0; i < CheckVectors.Count; i++)
                    {
                        // Only the horizontal change from press to release counts. For example, a
                        // press at x 1.0 and a release at x 1.7 give a distance of 0.7.
                        float distance = flickEndPosition.x - touchPosition.x;
                        if (CheckVectors[i].x > 0)
                        {
                            if (distance < CheckVectors[i].x)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (distance > CheckVectors[i].x)
                            {
                                continue;
                            }
                        }
                        // The first matching entry wins, so list order matters. With thresholds
                        // 0.5 and -0.5, a distance of 0.7 sends functionNames[0], and -0.2 matches
                        // neither.
                        invokeFlickEvent(functionNames[i]);
                        return;
                    }
                }

                // IsClick is still true after a press, so a drag that matches no threshold sends
                // the click function. Cancel is sent only when no enabled press set IsClick first.
                if (IsClick)
                {
                    invokeFlickEvent(clickFunctionName);
                }
                else
                {
                    invokeFlickEvent(cancelFunctionName);
                }
            }
            else {
                // While disabled, every release becomes a click, whatever the movement.
                invokeFlickEvent(clickFunctionName);
            }
        }


        /// <summary>
        /// Both flags are cleared before sending so the next gesture starts fresh.
        /// DontRequireReceiver lets a target without the named method ignore the message.
        /// </summary>
        private void invokeFlickEvent(string functionName)
        {
            Logger.Log("InvokeFlickEvent " + functionName);
            IsFlick = false;
            IsClick = false;
            target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }

    }
}
