/*
 * Shows the PvP attack-point icons and a countdown to the next point recovery, refreshing both
 * every half second from a coroutine started in AfterInit. The loop runs at least once and stops
 * once the current points reach the event maximum. The recovery base time is read only once, in
 * AfterInit. Nothing starts when the user has no PvP status.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Models;
using Utility;

namespace C
{
    public class PvPAttackPointIndicator : drataLorBehaviour
    {
        private static Color inactiveIcon = new Color(0.5f, 0.5f, 0.5f);
        private static Color activeIcon = new Color(1.0f, 1.0f, 1.0f);
        public GameObject RemainTime;
        public GameObject[] AttackPointIcons;
        private User user;
        private DateTime LastAttackPtUpdateTime;
        private int currentAttackPt;

        public override void AfterInit()
        {
            user = Singleton<G>.Instance.User;
            if (user.St.PvP == null)
            {
                return;
            }
            // -1 differs from any non-negative point count, so the first UpdateAttackPoint
            // repaints the icons.
            currentAttackPt = -1;
            LastAttackPtUpdateTime = user.St.PvP.EventUser.GetLastAttackPtUpdateTime();
            StartCoroutine(UpdateView());
        }

        private IEnumerator UpdateView()
        {
            do
            {
                UpdateRemainTime();
                UpdateAttackPoint();
                yield return new WaitForSeconds(0.5f);
            }
            while (currentAttackPt < user.St.PvP.MaxAttackPt);
            yield return null;
        }

        private void UpdateAttackPoint()
        {
            int newValue = user.St.PvP.EventUser.GetCurrentAttackPt();
            // Skips repainting when the count has not changed since the last tick.
            if (currentAttackPt == newValue)
            {
                return;
            }
            currentAttackPt = newValue;
            for (int i = 0; i < AttackPointIcons.Length; i++) {
                if (AttackPointIcons[i] == null) {
                    continue;
                }

                UISprite sprite = AttackPointIcons[i].GetComponent<UISprite>();
                // Icons below the point count are lit: with 3 points and 5 icons, indices 0 to 2
                // are white and 3 to 4 are grey. Null slots are skipped.
                if (i < currentAttackPt) {
                    sprite.color = activeIcon;
                } else {
                    sprite.color = inactiveIcon;
                }
            }
        }

        private void UpdateRemainTime()
        {
            DateTime now = DateTime.Now;
            TimeSpan addTimeSpan = new TimeSpan(0, 0, user.St.PvP.AttackPtRecoveryInterval);
            // The next recovery is the last update time plus AttackPtRecoveryInterval seconds;
            // once that moment has passed the label shows 00:00.
            var nextRecoveryTime = LastAttackPtUpdateTime + addTimeSpan;
            var d = nextRecoveryTime - now;
            int m = 0;
            int s = 0;
            if (d > TimeSpan.Zero)
            {
                m = d.Minutes;
                s = d.Seconds;
            }

            // Only the Minutes and Seconds parts are shown, each zero-padded: 75 seconds left
            // gives 01:15.
            string text = string.Format("{0}:{1}", m.ToString("D2"), s.ToString("D2"));
            UpdateText(RemainTime, text);
        }
    }
}
