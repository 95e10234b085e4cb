/*
 * Quest spot reward request with noGiveup set in its constructor.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GetQuestSpotReward : ApiBase<GetQuestSpotRewardLogStructure, ServerForGetQuestSpotReward>
    {
        public GetQuestSpotReward()
        {
            noGiveup = true;
        }
    }
}
