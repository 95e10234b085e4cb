/*
 * Log type for FindOpponent, carrying a list of PvP opponents.
 */
using System.Collections.Generic;

namespace Models
{
    public class FindOpponentStructure : ApiLogBase
    {
        public List<PvPCacheDataOpponentStructure> Opponents { get; set; }
    }
}
