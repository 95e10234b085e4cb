/*
 * Shows the local time as two-digit hours and minutes in the UILabel on this object. It writes the
 * label once at Start, then again whenever the time added up in Update passes updateInterval
 * seconds.
 */
using UnityEngine;
using System;



namespace UIScripts.CommonParts
{
    public class UIDateTime : MonoBehaviour
    {
        private UILabel label;
        public float updateInterval = 30f;
        /// <summary>
        /// Starts equal to updateInterval, so the second Update call already passes it and rewrites
        /// the label. After that the count restarts from zero.
        /// </summary>
        public float updateDelta = 30f;
        public void Awake()
        {
            this.label = gameObject.GetComponent<UILabel>();
        }

        public void Start()
        {
            UpdateDtLabel();
        }

        public void UpdateDtLabel()
        {
            // Example: 9:05 in the morning is shown as 09:05.
            label.text = string.Format("{0:D2}:{1:D2}", DateTime.Now.Hour, DateTime.Now.Minute);
        }

        public void Update()
        {
            if (this.updateDelta > this.updateInterval)
            {
                this.updateDelta = 0;
                UpdateDtLabel();
            }
            else
            {
                this.updateDelta += Time.deltaTime;
            }
        }
    }
}
