/*
 * Server class for opponent search; Init sets Url to Urls.SEARCH_OPPONENT.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class ServerForSearchArenaOpponent : DratalorServerBase
	{
        protected override void Init()
        {
            Url = Urls.SEARCH_OPPONENT;
        }

	}
}
