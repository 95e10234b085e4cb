/*
 * Spot reward data: the spot key and the RewardData that was granted.
 */
using System;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetQuestSpotRewardLogStructure : ApiLogBase
    {
        public String SpotKey { get; set; }
        public RewardData RewardData { get; set; }
    }
}
