/*
 * Server class for expedition end; its Init sets Url to Urls.EXPEDITION_END.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpeditionQuestEnd : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPEDITION_END;
        }
    }
}
