/*
 * Declares the quest cure endpoint and its API class, whose constructor only sets noGiveup.
 */
namespace Models
{
    public class ServerForQuestCure : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.QUEST_CURE;
        }
    }

    public class QuestCure : ApiBase<QuestCureLogStructure, ServerForQuestCure>
    {
        public QuestCure()
        {
            noGiveup = true;
        }
    }
}
