/*
 * Pairs RemoveFriendRequestLogStructure with a server class whose Url is
 * Urls.REMOVE_FRIEND_REQUEST, adding no behaviour.
 */
namespace Models
{
    public class ServerForRemoveFriendRequest : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.REMOVE_FRIEND_REQUEST;
		}
	}

    public class RemoveFriendRequest : ApiBase<RemoveFriendRequestLogStructure ,ServerForRemoveFriendRequest>
    {

    }
}
