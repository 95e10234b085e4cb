/*
 * Arena opponent search data: the opponent user, a leader card and a list of deck cards.
 */
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
	public class SearchArenaOpponentStructure : ApiLogBase

	{
        public UserStructure Opponent { get; set; }
        public UserCardStructure LeaderCard { get; set; }
        public List<UserCardStructure> DeckCards { get; set; }
	}
}
