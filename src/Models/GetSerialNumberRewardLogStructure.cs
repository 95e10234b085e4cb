/*
 * Serial number reward data: the serial number and the list of rewards received.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetSerialNumberRewardLogStructure : ApiLogBase
    {
        public String SerialNumber { get; set; }

        public List<RewardData> ReceiveRewrads { get; set; }
    }
}
