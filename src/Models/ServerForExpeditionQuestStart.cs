/*
 * Server class for expedition start; its Init sets Url to Urls.EXPEDITION_START.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForExpeditionQuestStart : DratalorServerBase
    {
        protected override void Init()
        {
            Url = Urls.EXPEDITION_START;
        }
    }
}
