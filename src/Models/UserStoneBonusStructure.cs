/*
 * Holds a user's own stone bonus state (coin, timer key, remaining count and a Version marker),
 * read from User.St.UstoneBonus on the singleton. Get walks that list in order and returns the
 * first entry whose IsKey accepts the key, or null when the list is null or nothing matches.
 * StoneBonus fetches the setting record that shares this entry's Id.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    public class UserStoneBonusStructure : BaseStructure
    {
        /// <summary>
        /// ストーンボーナス
        /// </summary>
        public int BonusCoin { get; set; }

        /// <summary>
        /// ストーンボーナスのタイマー
        /// </summary>
        public string TimerKey { get; set; }

        /// <summary>
        /// ストーンボーナスの残り回数
        /// </summary>
        public int LimitCount { get; set; }

        /// <summary>
        /// int.MaxValueを使っている項目をPost時にMAX値に置き換えていたが、
        /// サーバが対応できておらずマイナス値になって送られてくる事象が発生した為
        /// MinValueで置き換えるように変更した際に判別できるようにしておく項目
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// ストーンボーナスの設定値を参照
        /// </summary>
        public StoneBonusRewardStructure StoneBonus
        {
            get
            {
                // Resolved on every read, so it is null whenever StoneBonusRewardStructure.Get
                // returns null, including when the settings list is absent.
                return StoneBonusRewardStructure.Get(this.Id);
            }
        }

        public static UserStoneBonusStructure Get(string key)
        {
            var datas = All();
            if (datas != null)
            {
                for (int i = 0; i < datas.Count; i++)
                {
                    if (datas[i].IsKey(key))
                    {
                        return datas[i];
                    }
                }
            }
            return null;
        }

        public static List<UserStoneBonusStructure> All()
        {
            return Utility.Singleton<Utility.G>.Instance.User.St.UstoneBonus;
        }

    }
}
