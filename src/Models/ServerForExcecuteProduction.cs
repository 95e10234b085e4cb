/*
 * Server class for the production request; Init sets Url to Urls.PRODUCTION_PRODUCE.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExcecuteProduction : DratalorServerBase
    {
        protected override void Init() {
            Url = Urls.PRODUCTION_PRODUCE;
        }
    }
}
