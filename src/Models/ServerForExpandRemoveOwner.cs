/*
 * Server class for removing an owner; Init sets Url to Urls.EXPAND_REMOVE_OWNER.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpandRemoveOwner : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPAND_REMOVE_OWNER;
        }
    }
}
