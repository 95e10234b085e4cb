/*
 * Request pairing ExpandChangeFacilityStructure with ServerForExpandChangeFacility.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandChangeFacility : ApiBase<ExpandChangeFacilityStructure, ServerForExpandChangeFacility> {

    }
}
