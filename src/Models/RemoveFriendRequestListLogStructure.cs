/*
 * Log type for RemoveFriendRequestList, holding requests as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace Models
{
	public class RemoveFriendRequestListLogStructure : ApiLogBase
	{
		//リクエスト一覧
		public Dictionary<string, string> RequestList { get; set; }
	}
}
