/*
 * Raid battle end API that reuses QuestResultLogStructure as its log type, with Url set to
 * Urls.RAID_BB_END.
 */
namespace Models
{
    public class ServerForRaidBossBattleEnd : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_END;
        }
    }

    public class RaidBossBattleEnd : ApiBase<QuestResultLogStructure, ServerForRaidBossBattleEnd>
    {
    }
}
