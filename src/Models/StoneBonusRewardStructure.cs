/*
 * Describes a stone bonus setting: its bonus coin, limit count, timer key and restriction list.
 * All reads StoneBonusRewards from DataThird's St. Get returns null when that list is null and
 * otherwise looks the key up with BinarySearchFromList. Each restriction method wraps Restrictions
 * in a new RestrictionHandler per call and forwards to it, and Timer resolves TimerKey through
 * TimerSettingStructure.Get on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
    public class StoneBonusRewardStructure : BaseStructure
    {
        public int BonusCoin { get; set; }

        public int LimitCount { get; set; }

        public string TimerKey { get; set; }

        public List<RestrictionData> Restrictions { get; set; }

        /// <summary>
        /// Logs Id twice, once directly and once through a local alias of this, then the bonus
        /// coin, limit count and timer key, all as warnings. Restrictions are not logged.
        /// </summary>
        public void Dump()
        {
            var obj = this;
            UnityEngine.Debug.LogWarning(string.Format("Id(0) = {0}", Id));
            UnityEngine.Debug.LogWarning(string.Format("Id(1) = {0}", obj.Id));
            UnityEngine.Debug.LogWarning(string.Format("BonusCoin = {0}", BonusCoin));
            UnityEngine.Debug.LogWarning(string.Format("LimitCount = {0}", LimitCount));
            UnityEngine.Debug.LogWarning(string.Format("TimerKey = {0}", TimerKey));
        }

        public static bool SameValue(StoneBonusRewardStructure x, StoneBonusRewardStructure y)
        {
            // Unlike the scene and web view versions, this comparison includes Id. Fields are
            // checked in order, and the first difference returns false.
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else if (x.Id != y.Id)
            {
                return false;
            }
            else if (x.BonusCoin != y.BonusCoin)
            {
                return false;
            }
            else if (x.LimitCount != y.LimitCount)
            {
                return false;
            }
            else if (x.TimerKey != y.TimerKey)
            {
                return false;
            }
            else
            {
                // The restriction lists must both be null, or both present with equal counts and
                // matching elements at each index. Order matters, so the same restrictions in a
                // different order compare unequal.
                if (x.Restrictions != null && y.Restrictions != null) // both
                {
                    if (x.Restrictions.Count != y.Restrictions.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < x.Restrictions.Count; i++)
                    {
                        if (!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i]))
                        {
                            return false;
                        }
                    }
                }
                else if (x.Restrictions != null || y.Restrictions != null)
                {
                    return false;
                }
            }
            return true;
        }

        [LitJson.NoExport]
        public TimerSettingStructure Timer
        {
            get
            {
                return TimerSettingStructure.Get(TimerKey);
            }
        }

        /// <summary>
        /// 制約をすべて取得
        /// </summary>
        /// <returns>制約一覧</returns>
        public List<RestrictionBase> GetAllRestrictions()
        {
            return new RestrictionHandler(Restrictions).GetAllRestrictions();
        }

        /// <summary>
        /// すべての制約をクリアしているか
        /// </summary>
        /// <param name="user">UserStructure</param>
        /// <returns>クリアしていたらtrue、していなかったらfalse</returns>
        public bool AllRestrictionIsCleared(UserStructure user)
        {
            return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
        }

        /// <summary>
        /// 指定の制約クラスでクリアしているか
        /// </summary>
        /// <param name="user">UserStructure</param>
        /// <param name="restrictionValue">restrictionValue</param>
        /// <returns>クリアしていたらtrue、していなかったらfalse</returns>
        public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
        {
            // T chooses which restriction type is checked, and restrictionValue is passed to the
            // handler unchanged.
            return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
        }

        /// <summary>
        /// 指定の制約クラスを取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>指定の制約</returns>
        public T GetRestrictionOf<T>() where T : RestrictionBase
        {
            return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
        }

        public static StoneBonusRewardStructure Get(string key)
        {
            var allDatas = All();
            // A null StoneBonusRewards list returns null here instead of being handed to
            // BinarySearchFromList.
            if (allDatas == null)
            {
                return null;
            }
            var data = BinarySearchFromList(allDatas, key);
            return data;
        }

        public static List<StoneBonusRewardStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.DataThird.St.StoneBonusRewards;
        }

    }
}
