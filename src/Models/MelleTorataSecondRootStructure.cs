/*
 * Holds the second data set's lists, from cards and skills through asset bundle infos, roulette
 * bonuses and default gachas, and can sort them by id. SortAllLists sorts the card, skill,
 * ability, leader skill, story, story voice and asset bundle lists and reports whether any order
 * changed. The roulette bonus and default gacha lists are not touched by it and keep their
 * received order.
 */
using System;
using System.Collections.Generic;

namespace Models
{
    public class MelleTorataSecondRootStructure : LogBase
    {
        /// <summary>
        /// カード一覧
        /// </summary>
        public List<CardStructure> Cards { get; set; }

        /// <summary>
        /// カードスキル一覧
        /// </summary>
        public List<CardSkillStructure> CardSkills { get; set; }

        /// <summary>
        /// カードアビリティ一覧
        /// </summary>
        public List<CardAbilityStructure> CardAbilities { get; set; }

        /// <summary>
        /// キャプテンカードスキル
        /// </summary>
        public List<LeaderCardSkillStructure> LeaderCardSkills { get; set; }

        /// <summary>
        /// ストーリー一覧
        /// </summary>
        public List<StoryStructure> Stories { get; set; }

        /// <summary>
        /// ストーリーボイス一覧
        /// </summary>
        public List<StoryVoiceStructure> StoryVoices { get; set; }

        /// <summary>
        /// アセットバンドル情報一覧
        /// </summary>
        public List<AssetBundleInfoStructure> AssetBundleInfos { get; set; }

        /// <summary>
        /// ルーレットボーナスの設定値
        /// </summary>
        public List<RouletteBonusStructure> RouletteBouns { get; set; }

        /// <summary>
        /// デフォルトガチャ
        /// </summary>
        public List<DefaultGachaStructure> DefaultGachas { get; set; }

        public bool SortAllLists()
        {
            bool r = false;
            // Every Sort call runs because bool |= always evaluates its right side. r ends true if
            // any one list was reordered, so a change in Stories alone still yields true.
            r |= BaseStructure.Sort(Cards);
            r |= BaseStructure.Sort(CardSkills);
            r |= BaseStructure.Sort(CardAbilities);
            r |= BaseStructure.Sort(LeaderCardSkills);
            r |= BaseStructure.Sort(Stories);
            r |= BaseStructure.Sort(StoryVoices);
            r |= BaseStructure.Sort(AssetBundleInfos);
            return r;
        }
    }

    public class ServerForDataSecond : ServerForJson
    {
        protected override void Init()
        {
            Url = Urls.GET_ALL_DATA;
        }
    }
}
