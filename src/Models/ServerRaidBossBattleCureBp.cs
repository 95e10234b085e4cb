/*
 * Pairs RaidBossBattleCureBpLogStructure with a server class whose Url is Urls.RAID_BB_CURE_BP. No
 * behaviour is added.
 */
namespace Models
{
    public class ServerForRaidBossBattleCureBp : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_CURE_BP;
        }
    }

    public class RaidBossBattleCureBp : ApiBase<RaidBossBattleCureBpLogStructure, ServerForRaidBossBattleCureBp>
    {
    }
}
