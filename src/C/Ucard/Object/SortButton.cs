/*
 * One sort-option button in a grid, showing a localized label for its sort key and reporting that
 * key to clickHandler subscribers when clicked. Initialize sets the key, index, parent and layout
 * mode and writes the label. Appear then places the button: "Asc" and "Desc" get fixed X
 * positions, and other keys are placed by index. SortCallback forwards to the scene's
 * "SceneController" object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace C.Ucard.Object
{
    public class SortButton : drataLorBehaviour
    {
        public int PositionKey;
        public event ClickSortButtonHandler clickHandler;
        private string sortType;
        private Transform parentTransform;
        private bool dualType;
        private float baseX;
        public float BaseX { get { return baseX; } }
        public string SortType
        {
            get { return this.sortType; }
        }

        public void Initialize(string sortType, int index, Transform baseTransform, bool dualType)
        {
            this.sortType = sortType;
            PositionKey = index;
            parentTransform = baseTransform;
            this.dualType = dualType;
            updateSortImage();
            // Set after the label is written but before Appear, which adds it through PositionX:
            // -50 in the dual layout, -35 otherwise.
            baseX = (dualType) ? -50f : -35f;
        }

        /// <summary>
        /// These keys are the sort types Initialize accepts; any other sortType makes
        /// updateSortImage throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, string> getSelectedSortButtonNameText()
        {
            Dictionary<string, string> typeNameCorrespondTable = new Dictionary<string, string>();
            typeNameCorrespondTable.Add("Get", "入手");
            typeNameCorrespondTable.Add("HP", "HP");
            typeNameCorrespondTable.Add("Power", "攻撃");
            typeNameCorrespondTable.Add("Defence", "防御");
            typeNameCorrespondTable.Add("Heal", "回復");
            typeNameCorrespondTable.Add("Rank", "レア");
            typeNameCorrespondTable.Add("Cost", "コスト");
            typeNameCorrespondTable.Add("Type", "属性");
            typeNameCorrespondTable.Add("Lv", "LV");
            typeNameCorrespondTable.Add("Asc", "昇順");
            typeNameCorrespondTable.Add("Desc", "降順");
            return typeNameCorrespondTable;
        }

        private void updateSortImage()
        {
            Dictionary<string, string> typeNameCorrespondTable = getSelectedSortButtonNameText();
            // NGUI color markup placed in front of the label text.
            string font = "[f0e68c]";

            GameObject selectedTextObject = base.gameObject.transform.FindChild("text").gameObject;
            selectedTextObject.GetComponent<UILabel>().text = font + typeNameCorrespondTable[this.sortType];
        }

        public void OnClicked()
        {
            clickHandler(this, this.sortType);
        }

        public void Appear()
        {
            Vector3 scale = base.transform.localScale;
            base.transform.parent = parentTransform;
            base.transform.localScale = scale;
            base.transform.localPosition = new Vector3(PositionX, PositionY, 0f);
        }

        /// <summary>
        /// Three buttons per row, 40 apart: keys 1 to 3 give -40 and key 4 gives -80. Both layouts
        /// use the same formula.
        /// </summary>
        public float PositionY
        {
            get
            {
                if (this.dualType)
                {
                    return -40f * ((this.PositionKey + 2) / 3);
                }
                else
                {
                    return -40f * ((this.PositionKey + 2) / 3);
                }
            }
        }

        /// <summary>
        /// The dual layout steps columns 72 to the right from -50, so key 4 gives 72 * 1 - 50 = 22.
        /// The single layout steps 85 to the left from -35, so key 2 gives -170 - 35 = -205.
        /// </summary>
        public float PositionX
        {
            get
            {
                if (dualType)
                {
                    if (this.sortType == "Asc")
                    {
                        return -10f;
                    }
                    else if (this.sortType == "Desc")
                    {
                        return 70f;
                    }
                    return (72f * (this.PositionKey % 3)) + BaseX;
                }
                else
                {
                    if (this.sortType == "Asc")
                    {
                        return -165f;
                    }
                    else if (this.sortType == "Desc")
                    {
                        return -80f;
                    }

                    return (-85f * (this.PositionKey % 3)) + BaseX;
                }
            }
        }

        public void SortCallback()
        {
            // Looks the controller up by name on every call instead of keeping a reference.
            GameObject.Find("SceneController").SendMessage("sortCallbackHandler");
        }
    }
}
