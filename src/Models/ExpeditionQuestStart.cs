/*
 * Expedition start request with noGiveup set and the error popup off. GetQuest resolves the log's
 * QuestKey to the quest master.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpeditionQuestStart : ApiBase<ExpeditionQuestLogStructure, ServerForExpeditionQuestStart>
    {
        public ExpeditionQuestStart()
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
