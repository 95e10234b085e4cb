/*
 * Declares the PvP opponent-search endpoint and its API class, which refreshes the local opponent
 * list and attack points.
 */
namespace Models
{
    public class ServerForFindOpponent : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            this.Url = Urls.PVP_FIND_OPPONENT;
        }
    }

    public class FindOpponent : ApiBase<FindOpponentStructure, ServerForFindOpponent>
    {
        protected override void UpdateUser()
        {
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.Opponents = St.User.PvP.Opponents;

            // Only AttackPt is written into the existing local EventUser, so that object must
            // already exist and its other members stay unchanged.
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventUser.AttackPt = St.User.PvP.EventUser.AttackPt;
        }
    }
}
