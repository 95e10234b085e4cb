/*
 * Server class for expedition cancel; its Init sets Url to Urls.EXPEDITION_CANCEL.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpeditionQuestCancel : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPEDITION_CANCEL;
        }
    }
}
