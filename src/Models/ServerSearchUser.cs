/*
 * Pairs SearchUserLogStructure with a server class whose Url is Urls.SEARCH_USER.
 */
namespace Models
{
	public class ServerForSearchUser : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.SEARCH_USER;
		}
	}

    public class SearchUser : ApiBase<SearchUserLogStructure, ServerForSearchUser>
    {
	}
}
