/*
 * Expedition cancel request with noGiveup set and the error popup turned off. GetQuest looks up
 * the quest master for the QuestKey held in the log.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    /// クエストをキャンセル
    public class ExpeditionQuestCancel : ApiBase<ExpeditionQuestCancelLogStructure, ServerForExpeditionQuestCancel>
    {
        public ExpeditionQuestCancel()
        {
            noGiveup = true;
            showErrorPopup = false;
        }

        public ExpeditionQuestStructure GetQuest()
        {
            return ExpeditionQuestStructure.Get(St.QuestKey);
        }
    }
}
