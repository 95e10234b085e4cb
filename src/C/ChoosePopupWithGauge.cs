/*
 * A yes/no popup that also shows a progress gauge. Awake makes sure each button has a
 * UIButtonInteraction and adds a UIButtonMessage that sends clicks back to OnClickYes or OnClickNo
 * here. Those handlers disable both buttons and pass the click on to the receiver and function
 * name the caller registered. Open fills in the texts, gauge and callbacks, shows the popup and
 * background with a scale-in, then re-enables the buttons. Close scales the popup out, and when
 * the tween ends Inactivate raises the close event and hides both objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace C {
    public class ChoosePopupWithGauge : drataLorBehaviour {
        #region Vars

        public GameObject buttonYes;
        public GameObject buttonNo;
        public GameObject mainMessage;
        public GameObject subMessage;
        public GameObject gauge;
        public GameObject background;

        /// <summary>
        /// Holds the two click routers added in Awake, so they can be turned off together after a
        /// click and back on by Open.
        /// </summary>
        private List<UIButtonMessage> messageList;

        public delegate void PopupEventHandler(GameObject source);

        /// <summary>
        /// Raised with this popup's GameObject in Inactivate, while the popup is still active.
        /// </summary>
        public event PopupEventHandler RaiseCloseEvent;

        private GameObject yesEventReceiver;
        private GameObject noEventReceiver;
        private string yesFunctionName;
        private string noFunctionName;

        #endregion

        #region Event Handler

        private void OnRaiseCloseEvent() {
            if (RaiseCloseEvent != null) {
                RaiseCloseEvent(gameObject);
            }
        }

        private void OnClickYes() {
            // Turning both buttons off first means a repeated click sends no second callback until
            // Open runs again. The receiver gets this popup's GameObject, and with
            // DontRequireReceiver a missing method is ignored.
            messageList.ForEach(message => message.enabled = false);
            yesEventReceiver.SendMessage(yesFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }

        private void OnClickNo() {
            messageList.ForEach(message => message.enabled = false);
            noEventReceiver.SendMessage(noFunctionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }

        #endregion

        #region Initializer
        private void Awake() {
            PrepareButtonInteraction(buttonYes);
            PrepareButtonInteraction(buttonNo);
            // The list has to exist before SetButtonEvent adds to it, so it is created ahead of
            // those calls.
            this.messageList = new List<UIButtonMessage>();
            this.SetButtonEvent(buttonYes, base.gameObject, "OnClickYes");
            this.SetButtonEvent(buttonNo, base.gameObject, "OnClickNo");
        }

        private void PrepareButtonInteraction(GameObject addTarget) {
            // A component is added only when none exists, so one already set on the button is
            // kept.
            var buttonInteraction = addTarget.GetComponent<UIScripts.UIButtonInteraction>();
            if(buttonInteraction == null) {
                buttonInteraction = addTarget.AddComponent<UIScripts.UIButtonInteraction>();
            }
        }

        private void SetButtonEvent(GameObject addTarget, GameObject target, string functionName) {
            // The router sends functionName to target on click, here always this popup. It is
            // added enabled, and Open enables it again after each click.
            UIButtonMessage message = addTarget.AddComponent<UIButtonMessage>();
            message.target = target;
            message.functionName = functionName;
            message.trigger = UIButtonMessage.Trigger.OnClick;

            this.messageList.Add(message);
        }
        #endregion

        #region Function
        public void SetGaugeInfo(int progress, string label) {
            // The children "Gauge" and "Text" are looked up directly under gauge. A missing child
            // or component is skipped, so whatever parts exist are still updated.
            var Gauge = gauge.transform.FindChild("Gauge");
            if(Gauge != null) {
                var progressBar = Gauge.GetComponent<UIFillProgressBar>();
                if(progressBar != null) {
                    progressBar.SetValueCurrent(progress);
                }
            }

            var progressLabel = gauge.transform.FindChild("Text");
            if(progressLabel != null) {
                var text = progressLabel.GetComponent<UILabel>();
                if(text != null) {
                    text.text = label;
                }
            }
        }

        public void SetMainMessage(string message) {
            UILabel uiMessage = mainMessage.GetComponent<UILabel>();
            if (uiMessage != null) {
                uiMessage.text = message; 
            }
        }

        public void SetSubMessage(string message) {
            UILabel uiMessage = subMessage.GetComponent<UILabel>();
            if (uiMessage != null) {
                uiMessage.text = message;
            }
        }

        public void SetYesButtonCallback(GameObject eventReceiver, string functionName) {
            this.yesEventReceiver = eventReceiver;
            this.yesFunctionName = functionName;
        }

        public void SetNoButtonCallback(GameObject eventReceiver, string functionName) {
            this.noEventReceiver = eventReceiver;
            this.noFunctionName = functionName;
        }

        public void SetYesButtonLabel(string label) {
            var yes = buttonYes.transform.FindChild("Label");
            if (yes != null) {
                var btnLabel = yes.GetComponent<UILabel>();
                if (btnLabel != null) {
                    btnLabel.text = label;
                }
            }
        }

        public void SetNoButtonLabel(string label) {
            var no = buttonNo.transform.FindChild("Label");
            if (no != null) {
                var btnLabel = no.GetComponent<UILabel>();
                if (btnLabel != null) {
                    btnLabel.text = label;
                }
            }
        }

        public void Open(string mainMessage, string subMessage, GameObject eventReceiver, string yesFunctionName, string noFunctionName, string yesButtonLabel, string noButtonLabel, int progress, string progressMessage) {
            // An already open popup ignores this call and keeps its current texts and callbacks.
            if (gameObject.activeSelf == true) {
                return;
            }
            
            SetMainMessage(mainMessage);
            SetSubMessage(subMessage);
            SetGaugeInfo(progress, progressMessage);
            // Both buttons report to the same receiver and differ only by function name.
            SetYesButtonCallback(eventReceiver, yesFunctionName);
            SetNoButtonCallback(eventReceiver, noFunctionName);
            SetYesButtonLabel(yesButtonLabel);
            SetNoButtonLabel(noButtonLabel);

            Open();
        }

        public void Open() {
            if (gameObject.activeSelf == true) {
                return;
            }

            gameObject.SetActive(true);
            background.SetActive(true);

            TweenScale tween = TweenScale.Begin(gameObject, 0.2f, Vector3.one);
            // Begin starts from the current scale, so the start is forced to zero. The popup then
            // grows to full size over 0.2 seconds, even if a close left it part-way.
            tween.from = Vector3.zero;
            tween.method = UITweener.Method.EaseOut;

            messageList.ForEach(message => message.enabled = true);
        }

        public void Close() {
            // The popup stays active while it shrinks. When the tween ends, Inactivate is called
            // by name on this object.
            TweenScale tween = TweenScale.Begin(gameObject, 0.2f, Vector3.zero);
            tween.method = UITweener.Method.EaseOut;
            tween.callWhenFinished = "Inactivate";
            tween.eventReceiver = gameObject;
        }

        private void Inactivate() {
            OnRaiseCloseEvent();
            gameObject.SetActive(false);
            background.SetActive(false);
        }
        #endregion
    }
}
