using System;
using System.Collections.Generic;
using Models.Util;
using Utility;

namespace Models
{
    /// <summary>
    /// A period from StartDt to EndDt, named by the TimerKey of events, bonuses and restrictions.
    /// The timers come with the user.
    /// </summary>
    public class TimerSettingStructure : BaseStructure
    {
        public UtilTime StartDt { get; set; }
        public UtilTime EndDt { get; set; }

        /// <summary>
        /// True when now lies in the period, both ends included. A missing end leaves that side
        /// open.
        /// </summary>
        public bool CheckInTime(DateTime now)
        {
            if (StartDt != null && now < StartDt.GetDateTime())
            {
                return false;
            }
            if (EndDt != null && now > EndDt.GetDateTime())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan, so the user's list needs no order.
        /// </summary>
        public static TimerSettingStructure Get(string key)
        {
            List<TimerSettingStructure> all = All();
            if (all == null)
            {
                return null;
            }
            return all.Find(x => x.IsKey(key));
        }

        public static List<TimerSettingStructure> All()
        {
            return G.Instance.User.St.TimerSettings;
        }
    }
}
