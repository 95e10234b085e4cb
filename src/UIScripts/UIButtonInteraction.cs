/*
 * Gives a button a click sound and, when Animation is set, a press shrink. Awake routes the
 * object's own OnClick to OnClickButtonObject and adds a UIButtonScale that scales the button to
 * 94% in x and y while pressed. A click plays the clip chosen by SE, but only while the required
 * UIButtonMessage is enabled.
 */
using UnityEngine;

namespace UIScripts
{
    [RequireComponent(typeof(UIButtonMessage)), AddComponentMenu("drataLor/UIButtonInteraction")]
    public class UIButtonInteraction : C.drataLorBehaviour
    {
        public string SE = "enter";
        public bool Animation = true;

        public void Awake()
        {
            base.SetButtonEvent(base.gameObject, "OnClick", base.gameObject, "OnClickButtonObject", true);
            if (this.Animation)
            {
                base.gameObject.AddComponent<UIButtonScale>();
                var ins = base.gameObject.GetComponent<UIButtonScale>();
                ins.hover = new Vector3(1f, 1f, 1f);
                ins.pressed = new Vector3(0.94f, 0.94f, 1f);
            }
        }

        public void OnClickButtonObject()
        {
            var uibObj = base.gameObject.GetComponent<UIButtonMessage>();
            // A disabled UIButtonMessage silences the click sound as well.
            if (!uibObj.enabled)
            {
                return;
            }
            this.playSE(this.SE);
        }

        private void playSE(string se)
        {
            // Only enter, cancel and move map to sound ids, so any other SE value plays nothing.
            if (se == "enter")
            {
                SoundManager.Instance.PlaySE("SE010");
            }
            else if (se == "cancel")
            {
                SoundManager.Instance.PlaySE("SE011");
            }
            else if (se == "move")
            {
                SoundManager.Instance.PlaySE("SE012");
            }
        }
    }
}
