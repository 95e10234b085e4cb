namespace Models
{
	/// <summary>
	/// Names of the scenes that the code changes to by name.
	/// </summary>
	public static class SceneName
	{
		public const string FriendShow = "FriendShow";
		public const string InfoUser = "InfoUser";
		public const string Mypage = "Mypage";
		public const string QuestHelper = "QuestHelper";
		public const string QuestIndex = "QuestIndex";
		public const string RaidBossList = "RaidBossList";
		public const string RaidBossShow = "RaidBossShow";
		public const string ShopBuy = "ShopBuy";
	}
}
