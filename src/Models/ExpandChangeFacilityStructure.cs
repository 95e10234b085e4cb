/*
 * Change facility data: a facility id, the construction key being changed and the new construction
 * key.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandChangeFacilityStructure : ApiLogBase
    {
        public string FacilityId { get; set; }

        public string ChangeConstructionKey { get; set; }

        public string NewConstructionKey { get; set; }
    }
}
