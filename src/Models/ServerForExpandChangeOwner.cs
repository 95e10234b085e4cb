/*
 * Server class for changing an owner; Init sets Url to Urls.EXPAND_CHANGE_OWNER.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpandChangeOwner : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPAND_CHANGE_OWNER;
        }
    }
}
