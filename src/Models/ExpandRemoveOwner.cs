/*
 * Request pairing ExpandRemoveOwnerStructure with the ServerForExpandRemoveOwner server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandRemoveOwner : ApiBase<ExpandRemoveOwnerStructure, ServerForExpandRemoveOwner>
    {
    }
}
