/*
 * Acts as a clickable PvP info panel. Awake binds the panel's own click to runOfNextAction.
 * Initialize stores the PvP status and user data and hides the panel when the pvp_open restriction
 * is not cleared or the event is not running. UpdateView shows the damage bonus badge and may
 * raise one notification popup, which the coroutines here display through NormalPopup. A click
 * leads to the PvP top scene while the event runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace C
{
    /// <summary>
    /// PvPの情報表示コントローラー(タブのようなもの)
    /// </summary>
    public class PvPInfoViewObject : drataLorBehaviour
    {
        public GameObject go_InfoNum;
        protected Models.UserStructure userStructure;
        protected Models.PvPStatusStructure pvpStructure;

        /// <summary>
        /// 遷移先変更ボタンの設定を行う
        /// </summary>
        /// <returns>なし</returns>
        private void initUpdateTargetRef()
        {
            SetButtonEvent(
                 gameObject,
                "OnClick",
                 gameObject,
                "runOfNextAction",
                 true
             );
        }

        public void Awake()
        {
            initUpdateTargetRef();
        }

        /// <summary>
        /// Must run before UpdateView or a click, since both read the pvpStructure stored here.
        /// </summary>
        public void Initialize(Models.PvPStatusStructure pvp)
        {
            pvpStructure = pvp;
            userStructure = Singleton<G>.Instance.User.St;
            this.validate();
        }

        private void validate()
        {
            var r = Models.PvPRestrictionStructure.Get("pvp_open");
            if (!r.AllRestrictionIsCleared(Singleton<G>.Instance.User.St))
            {
                gameObject.SetActive(false);
                return;
            }
            if (!pvpStructure.IsEventTime)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        public void UpdateView()
        {
            RenderDamageBonusChance();
            this.Notification();
        }

        public void Notification()
        {
            // On the Mypage scene at most one popup is chosen. Nothing is shown until the
            // first_mypage subtutorial is done, or while quest help gacha points are held. After
            // that, mission keys take priority over the win count. Other scenes show nothing here.
            if (!pvpStructure.IsNotificationMessage)
            {
                return;
            }

            string currentSceneName = GetCurrentSceneName();
            LocalStorageManager manager = new LocalStorageManager();
            if (currentSceneName == "Mypage")
            {
                if (!userStructure.CompletedSubtutorialKeys.Contains("first_mypage"))
                {
                return;
                }
                if (Singleton<G>.Instance.User.HaveQuestHelpGachaPt)
                {
                    return;
                }
                if (pvpStructure.MatchingAchieveMissionKeys.Count > 0)
                {
                    Singleton<G>.Instance.StartCoroutine(this.notificationAsMatchingAchieveMission());
                    return;
                }
                if (pvpStructure.EventUser.MatchingWinCount > 0)
                {
                    Singleton<G>.Instance.StartCoroutine(this.notificationAsMatchingWinCount());
                    return;
                }
            }
            else if (currentSceneName == "QuestIndex")
            {
            }

        }

        public void RenderDamageBonusChance()
        {
            var st = Singleton<G>.Instance.User.St;
            if (st == null)
            {
                return;
            }

            if (st.PvP == null)
            {
                return;
            }

            if(st.PvP.EventUser == null) {
                return;
            }

            // A missing piece of status, or a missing AttackBonus child, ends the method without
            // changes.
            var damageBonus = transform.FindChild("Body/AttackBonus");
            if (damageBonus == null)
            {
                return;
            }

            var damageFactorLabel = damageBonus.FindChild("Text2");
            if (damageFactorLabel != null)
            {
                // The damage factor is cut to an int, so 1.5 shows as 1; the badge is visible only
                // while a bonus chance is active.
                UpdateText(damageFactorLabel.gameObject, ((int)st.PvP.EventUser.DamageFactor).ToString());
            }
            damageBonus.gameObject.SetActive(st.PvP.EventUser.IsDamageBonusChance);
        }

        #region notification
        protected IEnumerator notificationAsDamageBonusChance()
        {
            var manager = new LocalStorageManager();
            // Skips only when there is no bonus chance and a PvPDamageBonusChance value is stored.
            // Otherwise it shows the factor and deletes that value when OK is pressed.
            if (!pvpStructure.EventUser.IsDamageBonusChance && manager.HasValue("PvPDamageBonusChance"))
            {
                yield break;
            }
            string message = string.Format(FormatText.PVP_DAMAGE_BONUS_NOTICE, (int)pvpStructure.EventUser.DamageFactor);
            NormalPopup.Instance.Show(message, "OK", () =>
            {
                manager.Delete("PvPDamageBonusChance");
            }, 150);
            yield return null;
        }

        protected IEnumerator notificationAsMatchingAchieveMission()
        {
            if (pvpStructure.MatchingAchieveMissionKeys.Count <= 0)
            {
                yield break;
            }
            NormalPopup.Instance.Show(FormatText.PVP_MATCHING_WIN_MESSAGE, "OK", null, 150);
            yield return null;
        }

        protected IEnumerator notificationAsMatchingWinCount()
        {
            if (pvpStructure.EventUser.MatchingWinCount <= 0)
            {
                yield break;
            }
            string message = string.Format(FormatText.PVP_MATCHING_WIN_COUNT_MESSAGE, pvpStructure.EventUser.MatchingWinCount);
            // The win count is filled into the message format before the popup is shown.
            NormalPopup.Instance.Show(message, "OK", null, 150);
            yield return null;
        }

        #endregion

        private IEnumerator runOfNextAction(GameObject go)
        {

            // Event state is checked when the panel is clicked, not only in Initialize, so a panel
            // still shown after the event ends leads to the popup that returns to the Mypage
            // scene.
            if (!pvpStructure.IsEventTime)
            {
                NormalPopup.Instance.Show(FormatText.EVENT_FINISH, "更新", () =>
                {
                    Singleton<G>.Instance.StartCoroutine(this.ChangeScene("Mypage", string.Empty));
                }, 150);
                yield break;
            }
            Singleton<G>.Instance.StartCoroutine(this.ChangeScene("PvPIndex", "default"));
        }
    }
}
