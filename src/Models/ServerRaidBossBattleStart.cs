/*
 * Raid battle start API that reuses QuestStageLogStructure, and with it GenerateRequestKey, with
 * Url set to Urls.RAID_BB_START.
 */
namespace Models
{
    public class ServerForRaidBossBattleStart : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_START;
        }
    }

    public class RaidBossBattleStart : ApiBase<QuestStageLogStructure, ServerForRaidBossBattleStart>
    {
    }
}
