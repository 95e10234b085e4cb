/*
 * Declares the raid life-check endpoint and its API class. The API class's Init sets RaidBb to
 * null, so no earlier battle data is carried into a new request.
 */
namespace Models
{
    public class ServerForRaidBossBattleLifeCheck : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.RAID_BB_LIFE_CHECK;
        }
    }

    public class RaidBossBattleLifeCheck : ApiBase<RaidBossBattleLifeCheckStructure, ServerForRaidBossBattleLifeCheck>
    {
        public override void Init()
        {
            St.RaidBb = null;
        }
    }
}
