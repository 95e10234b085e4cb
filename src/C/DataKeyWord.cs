namespace C
{
    /// <summary>
    /// The Storage keys of StorageKeys under the names the raid screens use.
    /// </summary>
    internal static class DataKeyWord
    {
        public const string SELECTED_RAIDBOSS_BATTLE = StorageKeys.SelectedRaidBossBattle;
        public const string SELECTED_RAIDBOSS_BATTLE_ATTACKPT = StorageKeys.RaidBossBattleUseAttackPt;
        public const string SCENE_OF_RAID = StorageKeys.IsSceneOfRaid;
        public const string SHOW_FRIEND_KEY = StorageKeys.ShowFriendKey;
        public const string FRIEND_NEXT_SCENE_NAME = StorageKeys.FriendNextSceneName;
    }

    /// <summary>
    /// Blackout types of a scene change.
    /// </summary>
    internal static class UseTransitionAnim
    {
        public const string Default = "default";
    }

    /// <summary>
    /// Sound effect names for SoundManager.PlaySE.
    /// </summary>
    internal static class SeType
    {
        public const string SE026 = "SE026";
    }
}
