/*
 * A single radio option that remembers a key and a typed value (string, int or float) and writes
 * that value to PlayerPrefs under the key when its checkbox turns on. Init must run first;
 * InfoOptionController attaches OnStateChange as the checkbox's onStateChange.
 */
using UnityEngine;
using UIScripts;

namespace C
{
    /// <summary>
    /// オプションの多選択肢用ラジオボタンコントローラ
    /// </summary>
    public class InfoOptionRadioButtonController : drataLorBehaviour
    {
        public GameObject spriteOn;
        public GameObject spriteOff;
        public GameObject buttonLabel;
        string storageKey = null;
        string stringValue = null;
        int intValue;
        float floatValue;

        enum StorageType
        {
            INT,
            STRING,
            FLOAT
        }
        /// <summary>
        /// storageType chooses which value field OnStateChange writes; the other two are ignored.
        /// </summary>
        StorageType storageType;

        public void Init(string k, string v, string label)
        {
            // Only the string overload adds a UIButtonInteraction component, and only when none is
            // present.
            if (base.gameObject.GetComponent<UIScripts.UIButtonInteraction>() == null) {
                base.gameObject.AddComponent<UIScripts.UIButtonInteraction>();
            }
            this.storageKey = k;
            this.stringValue = v;
            this.storageType = StorageType.STRING;

            var labelObject = this.buttonLabel.GetComponent<UILabel>();
            if (labelObject != null) {
                labelObject.text = label;
            }
        }

        public void Init(string k, int v, string label)
        {
            this.storageKey = k;
            this.intValue = v;
            this.storageType = StorageType.INT;

            var labelObject = this.buttonLabel.GetComponent<UILabel>();
            if (labelObject != null) {
                labelObject.text = label;
            }
        }

        public void Init(string k, float v, string label)
        {
            this.storageKey = k;
            this.floatValue = v;
            this.storageType = StorageType.FLOAT;
            var labelObject = this.buttonLabel.GetComponent<UILabel>();
            if (labelObject != null) {
                labelObject.text = label;
            }
        }


        public void OnStateChange(bool state)
        {
            // Turning off writes nothing, so the stored value changes only when an option turns
            // on.
            if (state)
            {
                switch (storageType)
                {
                    case StorageType.INT:
                        PlayerPrefs.SetInt(storageKey, intValue);
                        break;
                    case StorageType.STRING:
                        PlayerPrefs.SetString(storageKey, stringValue);
                        break;
                    case StorageType.FLOAT:
                        PlayerPrefs.SetFloat(storageKey, floatValue);
                        break;
                }
            }
        }

    }
}
