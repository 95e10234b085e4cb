/*
 * Log type for RemoveFriend, carrying the user ID the request concerns.
 */
namespace Models
{
	public class RemoveFriendLogStructure : ApiLogBase
	{
		/// <summary>
		///	フレンド解除リクエストの関係者を指定するキー
		/// </summary>
		public string RequestUserId { get; set; }

	}
}
