/*
 * Describes a roulette bonus: its roulette id, the reward entries it grants and the restrictions
 * that gate it. Records are found with BinarySearchFromList over All(), which uses the static _all
 * list when it is set and otherwise reads RouletteBouns from
 * Utility.Singleton<Utility.G>.Instance.DataSecond.St. Restriction queries build a new
 * RestrictionHandler from RouletteRestrictions on each call. SameValue compares the reward and
 * restriction lists element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Models
{
	/// <summary>
	/// ルーレットボーナスの設定値
	/// </summary>
    public class RouletteBonusStructure : BaseStructure
    {
        /// <summary>
        /// When non-null, this list takes the place of the DataSecond list as the source for All
        /// and Get.
        /// </summary>
        [LitJson.NoExport]
        public static List<RouletteBonusStructure> _all;

        /// <summary>
        /// ルーレットのID
        /// </summary>
        public string RouletteId { get; set; }

        /// <summary>
        /// ルーレット報酬リスト
        /// </summary>
        public List<RewardData> RouletteRewardDatas { get; set; }

        /// <summary>
        /// 制約情報
        /// </summary>		
        public List<RestrictionData> RouletteRestrictions { get; set; }

        public static bool SameValue(RouletteBonusStructure x, RouletteBonusStructure y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else
            {
                // Two null lists count as equal and a null list against a non-null one as
                // different. Otherwise the counts and then each pair in index order must match, so
                // the same rewards in a different order compare unequal. Id and RouletteId are not
                // part of the comparison.
                if (x.RouletteRewardDatas != null && y.RouletteRewardDatas != null) // both
                {
                    if (x.RouletteRewardDatas.Count != y.RouletteRewardDatas.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < x.RouletteRewardDatas.Count; i++)
                    {
                        if (!RewardData.SameValue(x.RouletteRewardDatas[i], y.RouletteRewardDatas[i]))
                        {
                            return false;
                        }
                    }
                }
                else if (x.RouletteRewardDatas != null || y.RouletteRewardDatas != null)
                {
                    return false;
                }
            }
            // The restriction lists follow the same null and ordering rules. This point is reached
            // only with both records non-null, since a null on either side has already returned.
            if (x.RouletteRestrictions != null && y.RouletteRestrictions != null) // both
            {
                if (x.RouletteRestrictions.Count != y.RouletteRestrictions.Count)
                {
                    return false;
                }
                for (int i = 0; i < x.RouletteRestrictions.Count; i++)
                {
                    if (!RestrictionData.SameValue(x.RouletteRestrictions[i], y.RouletteRestrictions[i]))
                    {
                        return false;
                    }
                }
            }
            else if (x.RouletteRestrictions != null || y.RouletteRestrictions != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 指定の制約クラスを取得
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>指定の制約</returns>
        public T GetRestrictionOf<T>() where T : RestrictionBase
        {
            return new RestrictionHandler(RouletteRestrictions).GetRestrictionOf<T>();
        }

        /// <summary>
        /// すべての制約をクリアしているか
        /// </summary>
        /// <param name="user">UserStructure</param>
        /// <returns>クリアしていたらtrue、していなかったらfalse</returns>
        public bool AllRestrictionIsCleared(UserStructure user)
        {
            return new RestrictionHandler(RouletteRestrictions).AllRestrictionIsCleared(user);
        }

        public static List<RouletteBonusStructure> All()
        {
            if (_all != null) { return _all; }
            return Utility.Singleton<Utility.G>.Instance.DataSecond.St.RouletteBouns;
        }

        public static RouletteBonusStructure Get(string key)
        {
            var allDatas = All();
            var data = BinarySearchFromList(allDatas, key);
            return data;
        }
    }
}
