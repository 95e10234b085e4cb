/*
 * Declares the PvP end endpoint and its API class, which uses PvPQuestResultLogStructure as its
 * log. Its UpdateUser copies gold, items, nine PvP fields and held title IDs from St.User into the
 * local user.
 */
namespace Models
{
    public class ServerForPvPEnd : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PVP_END;
        }
    }

    public class PvPEnd : ApiBase<PvPQuestResultLogStructure, ServerForPvPEnd>
    {
        /// <summary>
        /// These are the same nine PvP fields that PvPStart copies. The local PvP object is updated
        /// member by member, so it must already exist, and members not listed here, such as
        /// Opponents, keep their local values.
        /// </summary>
        protected override void UpdateUser()
        {
            //ゴールドを更新
            Utility.Singleton<Utility.G>.Instance.User.St.Gold = St.User.Gold;

            //アイテムを更新
            Utility.Singleton<Utility.G>.Instance.User.St.Uitems = St.User.Uitems;

            //PvPの情報を更新
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.TimerKey = St.User.PvP.TimerKey;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventName = St.User.PvP.EventName;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventDesc = St.User.PvP.EventDesc;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventUser = St.User.PvP.EventUser;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.MatchingAchieveMissionKeys = St.User.PvP.MatchingAchieveMissionKeys;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.MissionList = St.User.PvP.MissionList;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.PvPRestriction = St.User.PvP.PvPRestriction;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.PvPCurrentBattleLog = St.User.PvP.PvPCurrentBattleLog;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.IsNotificationMessage = St.User.PvP.IsNotificationMessage;

            //称号を更新
            Utility.Singleton<Utility.G>.Instance.User.St.HoldingPlayerTitleIds = St.User.HoldingPlayerTitleIds;
        }
    }
}
