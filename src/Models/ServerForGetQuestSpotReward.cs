/*
 * Server class for spot rewards; its Init sets Url to Urls.QUEST_GET_SPOT_REWARD.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGetQuestSpotReward : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.QUEST_GET_SPOT_REWARD;
        }
    }
}
