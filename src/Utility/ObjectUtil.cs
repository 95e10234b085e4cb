namespace Utility
{
	/// <summary>
	/// Object helpers; RaidBossResultController names it by an alias only and calls no member.
	/// </summary>
	public static class ObjectUtil
	{
	}
}
