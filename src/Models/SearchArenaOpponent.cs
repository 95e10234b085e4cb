/*
 * Request pairing SearchArenaOpponentStructure with ServerForSearchArenaOpponent.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class SearchArenaOpponent : ApiBase<SearchArenaOpponentStructure, ServerForSearchArenaOpponent> {

    }
}
