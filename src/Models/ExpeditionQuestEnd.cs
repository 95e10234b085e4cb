using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpeditionQuestEnd : ApiBase<ExpeditionQuestResultStructure, ServerForExpeditionQuestEnd>
    {
        /// <summary>
        /// Error codes this request is answered with.
        /// </summary>
        public static class ErrorId
        {
            // The expedition has not come back yet.
            public const int NOT_DO_YET = 1;
        }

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
