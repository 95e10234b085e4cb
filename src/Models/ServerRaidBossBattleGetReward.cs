/*
 * Pairs RaidBossBattleGetRewardLogStructure with a server class whose Url is
 * Urls.RAID_BB_GET_REWARD. No behaviour is added.
 */
namespace Models
{
    public class ServerForRaidBossBattleGetReward : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_GET_REWARD;
        }
    }

    public class RaidBossBattleGetReward : ApiBase<RaidBossBattleGetRewardLogStructure, ServerForRaidBossBattleGetReward>
    {
    }
}
