/*
 * Pairs RemoveFriendRequestListLogStructure with a server class whose Url is
 * Urls.REMOVE_FRIEND_REQUEST_LIST, adding no behaviour.
 */
namespace Models
{
	public class ServerForRemoveFriendRequestList : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.REMOVE_FRIEND_REQUEST_LIST;
		}
	}

    public class RemoveFriendRequestList : ApiBase<RemoveFriendRequestListLogStructure, ServerForRemoveFriendRequestList>
    {
    }
}
