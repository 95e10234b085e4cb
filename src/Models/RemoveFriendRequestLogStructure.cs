/*
 * Log type for RemoveFriendRequest, holding a notification type string and a user ID.
 */
using System;

namespace Models
{
	public class RemoveFriendRequestLogStructure : ApiLogBase
	{
		//フレンドキャンセル通知の種類
		public string Type { get; set; }
		//フレンド解除リクエストの関係者を指定するキー
		public string RequestUserId { get; set; }
	}
}
