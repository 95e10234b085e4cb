/*
 * Request pairing ExpandStartStructure with the ServerForExpandStart server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandStart : ApiBase<ExpandStartStructure, ServerForExpandStart> {

    }
}
