/*
 * Expedition cancel data: the quest key and the key of the selected deck.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpeditionQuestCancelLogStructure : ApiLogBase

    {
        public string QuestKey { get; set; }
        public string SelectDeckKey { get; set; }
    }
}
