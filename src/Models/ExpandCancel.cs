/*
 * Request pairing ExpandCancelStructure with the ServerForExpandCancel server class.
 */
using UnityEngine;
using Utility;
using Utility.Server;

namespace Models
{
    public class ExpandCancel : ApiBase<ExpandCancelStructure, ServerForExpandCancel> {

    }
}
