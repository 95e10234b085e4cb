using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// The root of one full master-data download; each property maps to a table in the server JSON
    /// by name.
    /// </summary>
    public class MelleTorataRootStructure : LogBase
    {
        /// <summary>
        /// アイテムデッキ種別一覧
        /// </summary>
        public List<ItemDeckTypeStructure> ItemDeckTypes { get; set; }

        /// <summary>
        /// アイテム一覧
        /// </summary>
        public List<ItemStructure> Items { get; set; }

        /// <summary>
        /// アイテム種別一覧
        /// </summary>
        public List<ItemObjectStructure> ItemObjects { get; set; }

        /// <summary>
        /// デッキ種別
        /// </summary>
        public List<DeckTypeStructure> DeckTypes { get; set; }

        /// <summary>
        /// カード一覧
        /// </summary>
        public List<CardStructure> Cards { get; set; }

        /// <summary>
        /// カードランク
        /// </summary>
        public List<CardRankStructure> CardRanks { get; set; }

        /// <summary>
        /// カード種別
        /// </summary>
        public List<CardTypeStructure> CardTypes { get; set; }

        /// <summary>
        /// カードスキル一覧
        /// </summary>
        public List<CardSkillStructure> CardSkills { get; set; }

        /// <summary>
        /// カードアビリティ一覧
        /// </summary>
        public List<CardAbilityStructure> CardAbilities { get; set; }

        /// <summary>
        /// 属性一覧
        /// </summary>
        public List<CardAttributeStructure> CardAttributes { get; set; }

        /// <summary>
        /// キャプテンカードスキル
        /// </summary>
        public List<LeaderCardSkillStructure> LeaderCardSkills { get; set; }

        /// <summary>
        /// リミットブレイク
        /// </summary>
        public List<CardEvolutionStructure> CardEvolutions { get; set; }

        /// <summary>
        /// シナリオ
        /// </summary>
        public List<ScenarioStructure> Scenarios { get; set; }

        /// <summary>
        /// チャプター一覧
        /// </summary>
        public List<ChapterStructure> Chapters { get; set; }

        /// <summary>
        /// ストーリー一覧
        /// </summary>
        public List<StoryStructure> Stories { get; set; }

        /// <summary>
        /// ストーリーボイス一覧
        /// </summary>
        public List<StoryVoiceStructure> StoryVoices { get; set; }

        /// <summary>
        /// 世界
        /// </summary>
        public List<WorldStructure> Worlds { get; set; }

        /// <summary>
        /// 世界の名前
        /// </summary>
        public List<WorldsNameStructure> WorldsNames { get; set; }

        /// <summary>
        /// スポット
        /// </summary>
        public List<SpotStructure> Spots { get; set; }

        /// <summary>
        /// エリア
        /// </summary>
        public List<AreaStructure> Areas { get; set; }

        /// <summary>
        /// クエスト
        /// </summary>
        public List<QuestStructure> Quests { get; set; }

        /// <summary>
        /// ステージ
        /// </summary>
        public List<StageStructure> Stages { get; set; }

        /// <summary>
        /// 敵
        /// </summary>
        public List<EnemyStructure> Enemies { get; set; }

        /// <summary>
        /// 敵カード
        /// </summary>
        public List<EnemyCardStructure> EnemyCards { get; set; }

        /// <summary>
        /// 敵カードスキル
        /// </summary>
        public List<EnemyCardSkillStructure> EnemySkills { get; set; }

        /// <summary>
        /// 報酬
        /// </summary>
        public List<QuestBattleRewardStructure> QuestBattleRewards { get; set; }

        /// <summary>
        /// アリーナランク
        /// </summary>
        public List<ArenaRankStructure> Arenas { get; set; }

        /// <summary>
        /// プレゼント
        /// </summary>
        public List<GiftStructure> Gifts { get; set; }

        /// <summary>
        /// シーン情報一覧
        /// </summary>
        public List<SceneInfoStructure> SceneInfos { get; set; }

        /// <summary>
        /// WEBView情報一覧
        /// </summary>
        public List<WebViewInfoStructure> WebViewInfos { get; set; }

        /// <summary>
        /// 課金プロダクト
        /// </summary>
        public List<PurchaseProductStructure> PurchaseProducts { get; set; }

        /// <summary>
        /// アセットバンドル情報一覧
        /// </summary>
        public List<AssetBundleInfoStructure> AssetBundleInfos { get; set; }

        /// <summary>
        /// 各種定数
        /// </summary>
        public ConstantsStructure Constants { get; set; }

        /// <summary>
        /// 豆知識情報
        /// </summary>
        public List<TipsStructure> Tips { get; set; }

        /// <summary>
        /// バトル中の止める文言
        /// </summary>
        public List<BattleGiveupTipsStructure> BattleGiveupTips { get; set; }

        /// <summary>
        /// 一般制約条件
        /// </summary>
        public List<GeneralRestrictionStructure> GeneralRestrictions { get; set; }

        /// <summary>
        /// ユーザレベルテーブル
        /// </summary>
        public List<UserLevelTableStructure> UserLevelTables { get; set; }

        /// <summary>
        /// カードレベルテーブル
        /// </summary>
        public List<UserCardLevelTableStructure> UserCardLevelTables { get; set; }

        /// <summary>
        /// UNION経験値テーブル
        /// </summary>
        public List<UserCardUnionKeikenTableStructure> UserCardUnionKeikenTables { get; set; }

        /// <summary>
        /// 可変スキルレベルテーブル
        /// </summary>
        public List<UserCardSkillLevelTableStructure> UserCardSkillLevelTables { get; set; }

        /// <summary>
        /// Not documented like the others; it holds the union conditions table.
        /// </summary>
        public List<UnionConditionStructure> UnionConditions { get; set; }

        /// <summary>
        /// ショップ
        /// </summary>
        public List<ShopStructure> Shops { get; set; }

        /// <summary>
        /// バトルエフェクトプレハブ
        /// </summary>
        public List<BattleEffectPrefabStructure> BattleEffectPrefabs { get; set; }

        /// <summary>
        /// バトルエフェクトタイミング
        /// </summary>
        public List<BattleEffectStructure> BattleEffects { get; set; }

        /// <summary>
        /// バトルの火花テキストプレハブ
        /// </summary>
        public List<BattleSparkTextPrefabStructure> BattleSparkTextPrefabs { get; set; }

        /// <summary>
        /// しんぴのはこ出現確率種別
        /// </summary>
        public List<SecretBoxAppearRateTypeStructure> SecretBoxAppearRateTypes { get; set; }

        /// <summary>
        /// バトル条件
        /// </summary>
        public List<BattleConditionStructure> BattleConditions { get; set; }

        /// <summary>
        /// キューブ生成ガチャ当選時の貼りつけテキスト・カード数
        /// </summary>
        public CubePushCardStructure CubePushCard { get; set; }

        /// <summary>
        /// キューブ生成のコスト
        /// </summary>
        public List<CubeTradeStructure> CubeTradeData { get; set; }

        /// <summary>
        /// キューブ作成のコストと取得数
        /// </summary>
        public List<CubeSellStructure> CubeSellData { get; set; }

        /// <summary>
        /// キューブの売却額
        /// </summary>
        public List<CubeSellRateStructure> CubeSellRateData { get; set; }

        /// <summary>
        /// サブチュートリアル
        /// </summary>
        public List<SubTutorialStructure> SubTutorials { get; set; }

        /// <summary>
        /// ガイドメッセージ
        /// </summary>
        public List<GuideMessageStructure> GuideMessages { get; set; }
        /// <summary>
        /// ストーンボーナス
        /// </summary>
        public List<StoneBonusRewardStructure> StoneBonusRewards { get; set; }

        /// <summary>
        /// バトルランク
        /// </summary>
        public List<UserRankStructure> BattleRanks { get; set; }

    }
}
