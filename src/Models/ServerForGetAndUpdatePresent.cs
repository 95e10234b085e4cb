/*
 * Server class for presents; its Init sets Url to Urls.GET_AND_UPDATE_PRESENT.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGetAndUpdatePresent : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.GET_AND_UPDATE_PRESENT;
        }
    }
}
