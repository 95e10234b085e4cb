/*
 * Static helpers over Unity's Input: the screen positions of all current touches, phase checks on
 * the first touch, a multi-touch test, and a check for any of mouse buttons 0 to 2 being released
 * this frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UIScripts.CommonParts
{
    public class TouchWrapper
    {
        private static bool OnMouseFlag = false;

        public static List<Vector2> Positions()
        {
            // A new list each call; it is empty when there are no touches, as with mouse-only
            // input.
            var result = new List<Vector2>();
            foreach (var touch in Input.touches)
            {
                result.Add(touch.position);
            }

            return result;
        }

        /// <summary>
        /// スマホ状態なら正常に動く（UINiceTouch専用）
        /// </summary>
        public static bool Began()
        {
            // Reads touches[0], so a touch must be present; Moved and Ended have the same
            // requirement.
            return Input.touches[0].phase == TouchPhase.Began;
        }

        public static bool Moved()
        {
            return Input.touches[0].phase == TouchPhase.Moved;
        }

        public static bool Ended()
        {
            return Input.touches[0].phase == TouchPhase.Ended;
        }

        public static bool MultiTouch()
        {
            return Input.touchCount > 1;
        }

        public static bool Stationary()
        {
            // Returns true if any of the first three mouse buttons was released this frame; touch
            // phases are not checked.
            for (int i = 0; i < 3; i++)
            {
                if (Input.GetMouseButtonUp(i))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
