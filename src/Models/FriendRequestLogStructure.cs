/*
 * Friend request data, which holds only the requesting user's id.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class FriendRequestLogStructure : ApiLogBase

    {
        public string RequestUserId { get; set; }
    }
}
