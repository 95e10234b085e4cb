/*
 * Server class for mission receive; its Init sets Url to Urls.EXPAND_MISSION_RECEIVE.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpandMissionReceive : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPAND_MISSION_RECEIVE;
        }
    }
}
