/*
 * Collects the string keys that other code uses to store and look up values, in two structs that
 * hold only const strings, so an instance of either carries no data. C# copies const strings into
 * each call site at compile time, so a changed value reaches a caller only once that caller is
 * rebuilt. Within each struct every string is distinct. A new key needs an unused string, or two
 * entries would address the same slot in whatever store reads them.
 */
namespace C
{
    /// <summary>
    /// Holds the first group of keys. The struct is internal, so only code in this assembly can use
    /// these constants.
    /// </summary>
    internal struct LocalStorageKeys
    {
        public const string GuideCharacter = "GuideChara";
        public const string BGM = "BGM";
        public const string SE = "SE";
        public const string Voice = "Voice";
        public const string BattleEffectKey = "BattleEffectKey";
        public const string BackEffectKey = "BackEffectKey";
        /// <summary>
        /// The stored strings AppVersionKey and UserIdKey carry a Key suffix that the constant
        /// names drop. Lookups match the string, so callers should go through the constant rather
        /// than retype the name.
        /// </summary>
        public const string AppVersion = "AppVersionKey";
        public const string UserId = "UserIdKey";
        public const string FirstCubeViewFlag = "FirstCubeViewFlag";
        public const string RedirectPopupDairyResetFlag = "RedirectPopupDairyResetFlag";
        public const string UcardRaidDeckCurrentKey = "UcardRaidDeckCurrentKey";
        public const string UcardDeckCurrentKey = "UcardDeckCurrentKey";
        /// <summary>
        /// PvPDamageBonusChance here and PvPDamageBonusNoticeCount in StorageKeys are different
        /// strings, so the two values never share an entry.
        /// </summary>
        public const string PvPDamageBonusChance = "PvPDamageBonusChance";
        public const string NewGiftItemPopupShowTime = "NewGiftItemPopupShowTime";
    }

    /// <summary>
    /// Holds the second group of keys. Going by the constant names, these cover quest, story,
    /// tutorial, movie, friend, card, gacha, raid, PvP, expedition and facility values.
    /// </summary>
    internal struct StorageKeys
    {
        public const string SceneChangeDefferedApi = "SceneChangeDefferedApi";
        public const string SaveFlickListBeforeIndex = "SaveFlickListBeforeIndex";
        public const string QuestSelectedWorld = "QuestSelectedWorld";
        public const string QuestSelectedArea = "QuestSelectedArea";
        public const string QuestSelectedSpot = "QuestSelectedSpot";
        public const string QuestSelectedQuest = "QuestSelectedQuest";
        /// <summary>
        /// The string QuestSelectedHeler is what gets stored, not the constant's name. Changing it
        /// would leave values written under the old string unreachable through this key.
        /// </summary>
        public const string QuestSelectedHelper = "QuestSelectedHeler";
        public const string QuestSelectedDeck = "QuestSelectedDeck";
        public const string QuestStageLog = "QuestStageLog";
        /// <summary>
        /// QuestAllGold and the two gather keys below store under strings that differ from their
        /// constant names: AllGetGold, QuestResultGatherItem and QuestResultGatherCard. Searching
        /// the code for the name text will not find them.
        /// </summary>
        public const string QuestAllGold = "AllGetGold";
        public const string QuestGatherItem = "QuestResultGatherItem";
        public const string QuestGatherCard = "QuestResultGatherCard";
        public const string QuestSelectDeckKey = "QuestSelectDeckKey";
        public const string QuestSelectFriendKey = "QuestSelectFriendKey";
        public const string QuestSelectedCardQuest = "QuestSelectedCardQuest";
        public const string QuestTapWorldButton = "QuestTapWorldButton";
        public const string ShowEventQuestButton = "ShowEventQuestButton";
        public const string StoryNextScene = "StoryNextScene";
        public const string StoryCurrentSelectId = "StoryCurrentSelectId";
        public const string RegisteredBeforeGoNextSceneMethod = "RegisteredBeforeGoNextSceneMethod";
        public const string BaseSceneAfterLoadRedirect = "BaseSceneAfterLoadRedirect";
        public const string StoryNextTutorialIndex = "StoryNextTutorialIndex";
        public const string CurrentTutorial2Index = "CurrentTutorial2Index";
        public const string TutorialV2NoActionOverray = "TutorialV2NoActionOverray";
        public const string TutorialV2NoChangeScene = "TutorialV2NoChangeScene";
        public const string TutorialV2NoPlayBattleStartAnimation = "TutorialV2NoPlayBattleStartAnimation";
        public const string SubTutorialNoActionOverray = "SubTutorialNoActionOverray";
        public const string SubTutorialOffLoginBonus = "SubTutorialOffLoginBonus";
        public const string SubTutorialBeginEndProcess = "SubTutorialBeginEndProcess";
        public const string SubTutorialSpot = "SubTutorialSpot";
        public const string SubTutorialWorld = "SubTutorialWorld";
        public const string MovieFileName = "MovieFileName";
        public const string MovieNextScene = "MovieNextScene";
        public const string ShowFriendKey = "ShowFriendKey";
        public const string FriendNextSceneName = "FriendNextSceneName";
        public const string FriendListIndex = "FriendListIndex";
        public const string FriendRequestListIndex = "FriendRequestListIndex";
        public const string DeckPtOverDeck = "DeckPtOverDeck";
        public const string UcardDoUnion = "UcardDoUnion";
        public const string UcardDoEvolution = "UcardDoEvolution";
        public const string UcardUnionProgress = "UcardUnionProgress";
        public const string UcardUnionFromShow = "UcardUnionFromShow";
        public const string UcardDoEvolutionBaseUcard = "UcardDoEvolutionBaseUcard";
        public const string SelectedGachaKey = "SelectedGachaKey";
        /// <summary>
        /// GachaAreaKey stores under DoGachaAreaStructure, another key whose string differs from
        /// its constant name.
        /// </summary>
        public const string GachaAreaKey = "DoGachaAreaStructure";
        public const string GachaResultCards = "GachaResultCards";
        public const string GachaResultNewCards = "GachaResultNewCards";
        public const string GachaResultCount = "GachaResultCount";
        public const string GachaPresentNum = "GachaPresentNum";
        public const string GachaIsPresent = "GachaIsPresent";
        public const string QuestResultStructureKey = "QuestResultStructure";
        public const string NewCommerGachaLog = "NewCommerGachaLog";
        public const string NewCommerNextSceneName = "NewCommerNextSceneName";
        public const string ForceStaging = "ForceStaging";
        public const string CurrentAttckCount = "CurrentAttckCount";
        public const string FooterBtnTap = "FooterBtnTap";
        public const string IsRedirectPopupViewKey = "IsRedirectPopupViewKey";
        public const string PresentReceivedIndex = "PresentReceivedIndex";
        public const string SelectedRaidBossBattle = "SelectedRaidBossBattle";
        public const string RaidBossBattleUseAttackPt = "RaidBossBattleUseAttackPt";
        public const string RaidBossBattleGetReward = "RaidBossBattleGetReward";
        public const string IsSceneOfRaid = "IsSceneOfRaid";
        /// <summary>
        /// The constant name says Came and the string says Come. Only the string decides which
        /// entry a lookup reaches.
        /// </summary>
        public const string PlayerCameToShopFromMyPage = "PlayerComeToShopFromMyPage";
        public const string PvPSelectedOpponent = "PvPSelectedOpponent";
        /// <summary>
        /// The string is DamageBonusChanceCount, without the PvP prefix of the constant name.
        /// </summary>
        public const string PvPDamageBonusNoticeCount = "DamageBonusChanceCount";
        public const string ExpeditionSelectedQuest = "ExpeditionSelectedQuest";
        /// <summary>
        /// This is the only key here that starts with a lowercase letter. If the store compares
        /// keys case-sensitively, SelectChangeOwnerFacilityId would name a different entry.
        /// </summary>
        public const string SelectChangeOwnerFacilityId = "selectChangeOwnerFacilityId";
        public const string SelectUserFacilityList = "SelectUserFacilityList";
        public const string ViewMagiInformation = "ViewMagiInformation";
    }
}
