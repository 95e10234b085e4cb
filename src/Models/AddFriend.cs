using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// Request to accept the friend request of RequestUserId.
    /// </summary>
    public class AddFriendLogStructure : ApiLogBase
    {
        public string RequestUserId { get; set; }
    }

    public class ServerForAddFriend : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.ADD_FRIEND;
        }
    }

    public class AddFriend : ApiBase<AddFriendLogStructure, ServerForAddFriend>
    {
    }

    /// <summary>
    /// Request to accept the friend requests of every user in RequestUserIdList; the answer
    /// gives one status per user in CanAddFriendStatusList.
    /// </summary>
    public class AddFriendListLogStructure : ApiLogBase
    {
        public List<string> RequestUserIdList { get; set; }
        public List<string> CanAddFriendStatusList { get; set; }
    }

    public class ServerForAddFriendList : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.ADD_FRIEND_LIST;
        }
    }

    public class AddFriendList : ApiBase<AddFriendListLogStructure, ServerForAddFriendList>
    {
    }
}
