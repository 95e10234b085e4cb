/*
 * Expedition end result: the stage log, a UcardKeiken value and a list of special rewards.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpeditionQuestResultStructure : ApiLogBase

    {
        public ExpeditionQuestLogStructure StageLog { get; set; }

        public int UcardKeiken { get; set; }
        public List<RewardData> SpecialRewards{ get; set; }
    }
}
