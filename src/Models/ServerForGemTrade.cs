/*
 * Server class for gem trades; its Init sets Url to Urls.GEM_TRADE.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGemTrade : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.GEM_TRADE;
        }
    }
}
