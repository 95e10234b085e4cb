/*
 * Request pairing FriendRequestLogStructure with the ServerForFriendReuqst server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class FriendRequest : ApiBase<FriendRequestLogStructure, ServerForFriendReuqst>
    {
    }
}
