/*
 * Declares the PvP BP cure endpoint and its API class. The API class defines two consume codes and
 * refreshes local items, coin and the PvP event user.
 */
namespace Models
{
    public class ServerForPvPCureBp : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PVP_CURE_BP;
        }
    }

    public class PvPCureBp : ApiBase<PvPCureBpLogStructure, ServerForPvPCureBp>
    {
        public const int CONSUME_COIN = 0;
        public const int CONSUME_ITEM = 1;

        protected override void UpdateUser()
        {
            // Items, coin and EventUser are each replaced as a whole; every other local user field
            // is left untouched.
            Utility.Singleton<Utility.G>.Instance.User.St.Uitems = St.User.Uitems;
            Utility.Singleton<Utility.G>.Instance.User.St.Coin = St.User.Coin;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventUser = St.User.PvP.EventUser;
        }
    }
}
