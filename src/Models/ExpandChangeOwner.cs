/*
 * Request pairing ExpandChangeOwnerStructure with the ServerForExpandChangeOwner server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandChangeOwner : ApiBase<ExpandChangeOwnerStructure, ServerForExpandChangeOwner> {

    }
}
