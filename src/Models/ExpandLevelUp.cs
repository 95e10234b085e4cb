/*
 * Request pairing ExpandLevelUpStructure with the ServerForExpandLevelUp server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandLevelUp : ApiBase<ExpandLevelUpStructure, ServerForExpandLevelUp> {

    }
}
