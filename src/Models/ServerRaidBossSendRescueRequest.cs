/*
 * Pairs SendRescueRequestLogStructure with a server class whose Url is
 * Urls.RAID_BB_SEND_RESCUE_REQUEST. No behaviour is added.
 */
namespace Models
{
    public class ServerForRaidBossSendRescueRequest : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.RAID_BB_SEND_RESCUE_REQUEST;
        }
    }

    public class RaidBossSendRescueRequest : ApiBase<SendRescueRequestLogStructure, ServerForRaidBossSendRescueRequest>
    {
    }
}
