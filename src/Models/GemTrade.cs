/*
 * Gem trade request sent only when its product key names an existing gem product. It forwards the
 * error, user and MelleTorata checks through IDeferredServerApi.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class GemTrade : ApiBase<GemTradeLogStructure, ServerForGemTrade>, IDeferredServerApi
    {
        /// <summary>
        /// A null log, a null key, or a key that GemProductStructure.Get cannot find all give
        /// false.
        /// </summary>
        override public bool ShouldProcess()
        {
            if (St == null || St.ProductKey == null)
            {
                return false;
            }

            if (GemProductStructure.Get(St.ProductKey) == null)
            {
                return false;
            }
            return true;
        }

        ErrorLogStructure IDeferredServerApi.GetServerError()
        {
            return GetServerError();
        }

        UserStructure IDeferredServerApi.GetUser()
        {
            return GetUser();
        }

        bool IDeferredServerApi.ShouldUpdateMelleTorata()
        {
            return ShouldUpdateMelleTorata();
        }
    }
}
