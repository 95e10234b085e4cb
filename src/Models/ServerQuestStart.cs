/*
 * Declares the quest start endpoint and two API classes on it. QuestStart sets noGiveup, sets
 * showErrorPopup to false, resolves its quest from St.QuestKey, and does not override UpdateUser.
 * QuestStartUserCurtailed merges the user from GetUser() into the local user. Quests and friends
 * are matched by Id and then replaced or appended, while stage status, update time, quest points,
 * helpers and deck key are overwritten.
 */
namespace Models
{
    public class ServerForQuestStart : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.QUEST_START;
        }
    }

    public class QuestStart : ApiBase<QuestStageLogStructure, ServerForQuestStart>
    {
        public QuestStart()
            : base()
        {
            noGiveup = true;
            showErrorPopup = false;
        }

        /// <summary>
        /// クエストの情報を返す
        /// </summary>
        /// <returns>クエストの情報</returns>
        public QuestStructure GetQuest()
        {
            return QuestStructure.Get(St.QuestKey);
        }
    }

    public class QuestStartUserCurtailed : QuestStart
    {
        protected override void UpdateUser()
        {
            UserStructure user = GetUser();
            Utility.Singleton<Utility.G>.Instance.User.St.CurrentStageStatus = user.CurrentStageStatus;
            foreach (UserQuestStructure uquest in user.UQuests)
            {
                var reference = uquest;
                var updateTargetIndex = Utility.Singleton<Utility.G>.Instance.User.St.UQuests.FindIndex(x => x.Id == reference.Id);
                // FindIndex returns the first match or -1, and -1 leads to an append. For example,
                // local quests [a, b] merged with response [b, c] give [a, new b, c]. Local
                // entries absent from the response are kept, and only the first of any duplicate
                // Ids is replaced.
                if (updateTargetIndex > -1)
                {
                    Utility.Singleton<Utility.G>.Instance.User.St.UQuests[updateTargetIndex] = uquest;
                }
                else
                {
                    Utility.Singleton<Utility.G>.Instance.User.St.UQuests.Add(uquest);
                }
            }
            Utility.Singleton<Utility.G>.Instance.User.St.UpdateDatetime = user.UpdateDatetime;
            Utility.Singleton<Utility.G>.Instance.User.St.QuestPt = user.QuestPt;
            foreach (UserFriendStructure friend in user.Friends)
            {
                var reference = friend;
                var updateTargetIndex = Utility.Singleton<Utility.G>.Instance.User.St.Friends.FindIndex(x => x.Id == reference.Id);
                if (updateTargetIndex > -1)
                {
                    Utility.Singleton<Utility.G>.Instance.User.St.Friends[updateTargetIndex] = friend;
                }
                else
                {
                    Utility.Singleton<Utility.G>.Instance.User.St.Friends.Add(friend);
                }
            }
            // Helpers is replaced as a whole, unlike the merged UQuests and Friends lists.
            Utility.Singleton<Utility.G>.Instance.User.St.Helpers = user.Helpers;
            Utility.Singleton<Utility.G>.Instance.User.St.CurrentDeckKey = user.CurrentDeckKey;
        }
    }
}
