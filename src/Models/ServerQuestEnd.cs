/*
 * Declares the quest end endpoint and its API class. The constructor sets noGiveup, and Init is
 * overridden with an empty body that does not call base.Init.
 */
namespace Models
{
    public class ServerForQuestEnd : Utility.Server.DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.QUEST_END;
        }
    }

    public class QuestEnd : ApiBase<QuestResultLogStructure ,ServerForQuestEnd>
    {
        public QuestEnd()
        {
            noGiveup = true;
        }

        public override void Init()
        {
        }
    }
}
