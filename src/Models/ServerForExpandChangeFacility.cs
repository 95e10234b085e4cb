/*
 * Server class for changing a facility; Init sets Url to Urls.EXPAND_CHANGE_FACILITY.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpandChangeFacility : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPAND_CHANGE_FACILITY;
        }
    }
}
