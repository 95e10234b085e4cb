/*
 * Server class for expand cancel; its Init sets Url to Urls.EXPAND_CANCEL.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForExpandCancel : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.EXPAND_CANCEL;
        }
	}
}
