/*
 * Shows a small panel with a user card's stats, up to two skills and its name, plus OK and Cancel
 * buttons that forward clicks to subscribers. Callers bind the buttons once with Initialize, then
 * set the card with SetUcard before calling UpdateWindow, which reads the stored card without a
 * null check. EnableClickButton and DisableClickButton switch the colliders of both buttons, so
 * taps can be blocked while the panel stays visible.
 */
#region Using directives
using Models;
using UnityEngine;
#endregion Using directives

namespace C
{
    /// <summary>
    /// Ucardの簡易的な情報を表示するウィンドウ。
    /// </summary>
    public class UcardInfoMiniWindowController : drataLorBehaviour
    {
        #region Public inspector variables
        public GameObject HealthParam;
        public GameObject PowerParam;
        public GameObject DefenseParam;
        public GameObject HealParam;
        public GameObject LevelParam;
        public GameObject CostParam;
        public GameObject TypeParam;
        public GameObject LimitBreakParam;
        public GameObject SkillParam0;
        public GameObject SkillParam1;
        public GameObject NameParam;
        public GameObject ButtonOk;
        public GameObject ButtonCancel;
        #endregion Public inspector variables

        /// <summary>
        /// Set only through SetUcard; UpdateWindow needs it to be non-null.
        /// </summary>
        private UserCardStructure ucard;

        #region Callbacks and events
        /// <summary>
        /// Raised with the button that was clicked; with no subscribers, a click does nothing.
        /// </summary>
        public event System.Action<GameObject> OkClickHandler;
        public event System.Action<GameObject> CancelClickHandler;
        #endregion Callbacks and events

        #region Public methods
        /// <summary>
        /// クリックボタンの操作を切り替えます。
        /// </summary>
        public void EnableClickButton()
        {
            SetEnableClickButton(true);

            return;
        }

        /// <summary>
        /// コライダーを切り、クリックボタンの操作を切り替えます。
        /// </summary>
        public void DisableClickButton()
        {
            SetEnableClickButton(false);

            return;
        }

        public UserCardStructure GetUcard()
        {
            return ucard;
        }
        public void SetUcard(Models.UserCardStructure userCard)
        {
            ucard = userCard;
        }

        public void Initialize()
        {
            // The handlers are named as strings, so renaming OnClickOk or OnClickCancel means
            // changing these strings too.
            SetButtonEvent(ButtonOk, "OnClick", gameObject, "OnClickOk", true);
            SetButtonEvent(ButtonCancel, "OnClick", gameObject, "OnClickCancel", true);
        }

        public void OnClickOk(GameObject go)
        {
            // The check is needed because an event with no subscribers is null, and invoking it
            // would throw.
            if (OkClickHandler != null) {
                OkClickHandler(go);
            }
        }

        public void OnClickCancel(GameObject go)
        {
            if (CancelClickHandler != null) {
                CancelClickHandler(go);
            }
        }

        public void UpdateWindow()
        {
            int health = ucard.Hp;
            int defense = ucard.Defence;
            int power = ucard.Power;
            int heal = ucard.Heal;
            int level = ucard.Level;
            int maxLevel = ucard.MaxLevel;
            int cost = ucard.BattlePt;
            CardAttributeStructure type = ucard.Attribute;
            int limitCount = ucard.LimitBreakCount;
            int maxLimitCount = ucard.MaxLimitBreakCount;
            string fullName = ucard.FullName;

            UpdateText(HealthParam, health);
            UpdateText(DefenseParam, defense);
            UpdateText(PowerParam, power);
            UpdateText(HealParam, heal);
            // Shows the level against its cap, so level 12 of 50 reads "12/50"; the limit-break
            // line below follows the same pattern.
            UpdateText(LevelParam, string.Format("{0}/{1}", level, maxLevel));
            UpdateText(CostParam, cost);
            UpdateText(TypeParam, type.Name);
            UpdateText(LimitBreakParam, string.Format("{0}/{1}", limitCount, maxLimitCount));
            UpdateText(NameParam, fullName);

            // Only the first two skills have slots, so any further skills are not displayed.
            // Uskills must be non-null.
            int skillNum = ucard.Uskills.Count;

            if (skillNum > 0) {
                SkillParam0.SetActive(true);

                UserCardSkillStructure uskill = ucard.Uskills[0];
                CardSkillStructure skill = uskill.Skill;
                Transform t = SkillParam0.transform.FindChild("Name");
                // Missing Name or Lv children are skipped rather than causing an error.
                if (t != null) {
                    UpdateText(t.gameObject, skill.Name);
                }
                t = SkillParam0.transform.FindChild("Lv");
                if (t != null) {
                    UpdateText(t.gameObject, uskill.Level);
                }
            }
            else {
                // With no skills, both slots end up hidden; with one skill, only the second slot
                // is.
                SkillParam0.SetActive(false);
            }

            if (skillNum > 1) {
                SkillParam1.SetActive(true);

                UserCardSkillStructure uskill = ucard.Uskills[1];
                CardSkillStructure skill = uskill.Skill;
                Transform t = SkillParam1.transform.FindChild("Name");
                if (t != null) {
                    UpdateText(t.gameObject, skill.Name);
                }
                t = SkillParam1.transform.FindChild("Lv");
                if (t != null) {
                    UpdateText(t.gameObject, uskill.Level);
                }
            }
            else {
                SkillParam1.SetActive(false);
            }

            return;
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// ボタンのコライダーの有効状態を設定します。
        /// </summary>
        private void SetEnableClickButton(bool isEnabled)
        {
            // Both buttons are switched the same way; a button without a collider is left
            // unchanged.
            Collider collider = ButtonOk.GetComponent<Collider>();
            if (collider != null) {
                collider.enabled = isEnabled;
            }
            collider = ButtonCancel.GetComponent<Collider>();
            if (collider != null) {
                collider.enabled = isEnabled;
            }
        }
        #endregion Private methods
    }
}
