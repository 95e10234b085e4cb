/*
 * Server class for cached user data; Init sets Url to Urls.EXPAND_CACHED_USER_DATA_GET.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpandGetCachedUserData : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPAND_CACHED_USER_DATA_GET;
        }
    }
}
