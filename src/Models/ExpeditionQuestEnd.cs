using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpeditionQuestEnd : ApiBase<ExpeditionQuestResultStructure, ServerForExpeditionQuestEnd>
    {
        /// <summary>
        /// Retries without giving up and shows no error popup.
        /// </summary>
        public ExpeditionQuestEnd()
        {
            noGiveup = true;
            showErrorPopup = false;
        }

        /// <summary>
        /// Empty override, so the base Init does nothing here.
        /// </summary>
        public override void Init()
        {
        }
    }
}
