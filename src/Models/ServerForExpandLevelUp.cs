/*
 * Server class for expand level-up; Init sets Url to Urls.EXPAND_LEVEL_UP.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForExpandLevelUp : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.EXPAND_LEVEL_UP;
        }
	}
}
