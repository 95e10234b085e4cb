/*
 * Log type for SearchUser, holding the searched ID and the found user.
 */
namespace Models
{
    public class SearchUserLogStructure : ApiLogBase
    {
        //検索ユーザーのID
        public string SearchUserId { get; set; }
        //検索したユーザー
        public UserStructure SearchUser { get; set; }
	}
}
