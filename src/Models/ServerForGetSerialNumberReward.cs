/*
 * Server class for serial rewards; its Init sets Url to Urls.GET_SERIAL_NUMBER_REWARD.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGetSerialNumberReward : DratalorServerBase
    {
        protected override void Init() {
            Url = Urls.GET_SERIAL_NUMBER_REWARD;
        }
    }
}
