/*
 * Server class for story scripts; its Init sets Url to Urls.GET_STORY_SCRIPT.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ServerForGetStoryScrip : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.GET_STORY_SCRIPT;
        }
	}
}
