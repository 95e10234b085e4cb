/*
 * Pairs RemoveFriendLogStructure with a server class whose Url is Urls.REMOVE_FRIEND.
 */
namespace Models
{
	public class ServerForRemoveFriend : Utility.Server.DratalorServerBase
	{
		protected override void Init()
		{
			this.Url = Urls.REMOVE_FRIEND;
		}
	}

    public class RemoveFriend : ApiBase<RemoveFriendLogStructure ,ServerForRemoveFriend>
    {
    }
}
