/*
 * Server class for friend requests; Init sets Url to Urls.FRIEND_REQUEST.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForFriendReuqst : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.FRIEND_REQUEST;
        }
    }
}
