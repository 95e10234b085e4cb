/*
 * Server class for URL lookup; its Init sets Url to Urls.GET_URL.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGetUrl : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.GET_URL;
        }
    }
}
