/*
 * Holds a point in time as separate integer components and converts it to and from DateTime.
 * GetDateTime builds the DateTime that the formatting and delta methods use, and ToDeltaString
 * reduces a span to its single largest unit. The two static methods compute countdowns for a value
 * that gains one point every fixed number of seconds.
 */
using System;

/// <summary>
///サーバーからの時間情報
/// </summary>
namespace Models.Util {
    using M = Models;
    using U = Models.Util;

    public class UtilTime {
        public UtilTime() {
        }

        public int year {get;set;}
        public int month {get;set;}
        public int day {get;set;}
        public int hour {get;set;}
        public int minute {get;set;}
        public int second {get;set;}

        /// <summary>
        /// Produces comma-separated components, with the year padded to four digits and the rest to
        /// two.
        /// </summary>
        public string Dump() {
            string dump = String.Format("{0:D4}, {1:D2}, {2:D2}, {3:D2}, {4:D2}, {5:D2}",
                this.year,
                this.month,
                this.day,
                this.hour,
                this.minute,
                this.second);
            return dump;
        }

        public static UtilTime CreateFromDt(DateTime dt) {
            return new UtilTime {
                year = dt.Year,
                month = dt.Month,
                day = dt.Day,
                hour = dt.Hour,
                minute = dt.Minute,
                second = dt.Second,
            };
        }

        /// <summary>
        /// A zero year, month or day becomes 1999, 1 and 1, and these replacements are written back
        /// into the fields before the DateTime is built.
        /// </summary>
        public DateTime GetDateTime() {
            if (this.year == 0) {
                this.year = 1999;
            }
            if (this.month == 0) {
                this.month = 1;
            }
            if (this.day == 0) {
                this.day = 1;
            }
            return new DateTime(this.year, this.month, this.day, this.hour, this.minute, this.second);
        }

        public override string ToString() {
            return this.ToDtString();
        }

        public string ToDeltaString() {
            return this.ToStartDeltaString();
        }

        public string GetLimitDate(int limitDay) {
            return ToDtString(GetDateTime().AddDays(limitDay));
        }

        public string ToStartDeltaString() {
            TimeSpan delta = DateTime.Now - this.GetDateTime();
            return this.ToDeltaString(delta);
        }
        public string ToEndDeltaString() {
            TimeSpan delta = this.GetDateTime() - DateTime.Now;
            return this.ToDeltaString(delta);
        }
        /// <summary>
        /// Reports only the largest non-zero unit, truncated, with a day, hour, minute or second
        /// suffix; a span of 1 day 5 hours gives a day count of 1. Any negative component, as
        /// TimeSpan gives for a past time, yields zero seconds.
        /// </summary>
        public string ToDeltaString(TimeSpan delta) {
            int diffDay = delta.Days;
            int diffHour = delta.Hours;
            int diffMin = delta.Minutes;
            int diffSec = delta.Seconds;
            if (diffDay < 0 || diffHour < 0 || diffMin < 0 || diffSec < 0) {
                return "0秒";
            }
            if (diffDay > 0) {
                return String.Format("{0}日",
                            diffDay);
            }
            if (diffHour > 0) {
                return String.Format("{0}時間",
                            diffHour);
            }
            if (diffMin > 0) {
                return String.Format("{0}分",
                            diffMin);
            }
            if (diffSec > 0) {
                return String.Format("{0}秒",
                            diffSec);
            }
            return "0秒";
        }

        public string ToDtString(DateTime date) {
            string dtstring = String.Format("{0:D2}:{1:D2}",
                    date.Hour,
                    date.Minute
                    );
            string dateString = date.Year + "/" + date.Month + "/" + date.Day + " " + dtstring;
            return dateString;
        }

        /// <summary>
        /// The date parts are not padded, while hour and minute are padded to two digits.
        /// GetDateTime runs first and fills zero date fields with their defaults, which the
        /// year/month/day read then shows.
        /// </summary>
        public string ToDtString() {
            string dtstring = String.Format("{0:D2}:{1:D2}",
                    this.GetDateTime().Hour,
                    this.GetDateTime().Minute
                    );
            string dateString = this.year + "/" + this.month + "/" + this.day + " " + dtstring;
            return dateString;
        }

        /// <summary>
        /// Seconds until cur reaches max when one point is gained every interval seconds, minus
        /// progress already made in the current interval since baseDt. Example: max 10, cur 7,
        /// interval 300 and baseDt 1000 seconds ago give 900 - 1000 % 300 = 800 seconds. interval
        /// must be non-zero for the modulo.
        /// </summary>
        public static TimeSpan GetCurePtMaxDelta(int max, int cur, int interval, DateTime baseDt) {
            if (cur >= max) {
                return TimeSpan.FromSeconds(0);
            }
            int maxDeltaSec = (max - cur) * interval;
            DateTime now = DateTime.Now;
            TimeSpan baseDelta = now - baseDt;
            int baseDeltaSec = (int)baseDelta.TotalSeconds;
            int baseDeltaSecMod = baseDeltaSec % interval;
            maxDeltaSec -= baseDeltaSecMod;
            return TimeSpan.FromSeconds(maxDeltaSec);
        }

        /// <summary>
        /// Time to the next single point: the whole remaining span when it fits within one
        /// interval, otherwise its remainder. Continuing the example, 800 % 300 gives 200 seconds;
        /// a remaining span that is an exact multiple of the interval gives zero.
        /// </summary>
        public static TimeSpan GetCurePtNextDeltaFromSeconds(int intervalBySeconds, TimeSpan maxDelta) {
            int maxDeltaSeconds = (int)maxDelta.TotalSeconds;
            if (intervalBySeconds >= maxDeltaSeconds) {
                return maxDelta;
            }
            return TimeSpan.FromSeconds(maxDeltaSeconds % intervalBySeconds);
        }
    }
}
