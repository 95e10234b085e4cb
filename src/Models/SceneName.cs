namespace Models
{
	/// <summary>
	/// Names of the scenes that the code changes to by name.
	/// </summary>
	public static class SceneName
	{
		public const string Mypage = "Mypage";
		public const string QuestIndex = "QuestIndex";
		public const string RaidBossList = "RaidBossList";
	}
}
