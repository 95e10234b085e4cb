/*
 * Server class for expand start; its Init sets Url to Urls.EXPAND_START.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForExpandStart : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.EXPAND_START;
        }
	}
}
