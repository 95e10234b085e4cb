/*
 * Server class for upwell finish; Init sets Url to Urls.EXPAND_UPWELL_FINISH.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForExpandUpwellFinish : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.EXPAND_UPWELL_FINISH;
        }
	}
}
