/*
 * Server class for expand finish; its Init sets Url to Urls.EXPAND_FINISH.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForExpandFinish : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.EXPAND_FINISH;
        }
	}
}
