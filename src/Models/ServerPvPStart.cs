/*
 * Declares the PvP start endpoint and its API class, which uses PvPStageLogStructure as its log.
 * The constructor sets noGiveup and sets showErrorPopup to false. GetQuest resolves the quest from
 * St.QuestKey, and UpdateUser copies the current deck key and nine PvP fields from St.User into
 * the local user.
 */
namespace Models
{
    public class ServerForPvPStart : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.PVP_START;
        }
    }

    public class PvPStart : ApiBase<PvPStageLogStructure, ServerForPvPStart>
    {
        public PvPStart()
            : base()
        {
            noGiveup = true;
            showErrorPopup = false;
        }

        /// <summary>
        /// PVPクエストの情報を返す
        /// </summary>
        /// <returns>情報</returns>
        public QuestStructure GetQuest()
        {
            // QuestKey is inherited from QuestStageLogStructure, and the lookup is the same
            // QuestStructure.Get call QuestStart uses.
            return QuestStructure.Get(St.QuestKey);
        }

        /// <summary>
        /// PvP is updated member by member instead of replacing the whole PvP object. The local PvP
        /// object must already exist, and members not listed here, such as Opponents, keep their
        /// local values. PvPEnd copies the same nine fields.
        /// </summary>
        protected override void UpdateUser()
        {
            //装備デッキキーを更新
            Utility.Singleton<Utility.G>.Instance.User.St.CurrentDeckKey = St.User.CurrentDeckKey;

            //プレイヤーPvPの状態
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.TimerKey = St.User.PvP.TimerKey;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventName = St.User.PvP.EventName;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventDesc = St.User.PvP.EventDesc;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.EventUser = St.User.PvP.EventUser;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.MatchingAchieveMissionKeys = St.User.PvP.MatchingAchieveMissionKeys;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.MissionList = St.User.PvP.MissionList;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.PvPRestriction = St.User.PvP.PvPRestriction;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.PvPCurrentBattleLog = St.User.PvP.PvPCurrentBattleLog;
            Utility.Singleton<Utility.G>.Instance.User.St.PvP.IsNotificationMessage = St.User.PvP.IsNotificationMessage;
        }
    }
}
